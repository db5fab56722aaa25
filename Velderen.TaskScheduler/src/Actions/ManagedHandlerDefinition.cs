using System;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Collections;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// A ManagedHandler action: the handler type to create (assembly-qualified), its display name,
	/// its named values and its subscription XML.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "managedHandlerType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class ManagedHandlerDefinition : ActionBase
	{
		/// <summary>
		/// TypeName is what the handler instance is created from. ReflectionUtil fills it as
		/// "FullName, AssemblyName", with no version or key.
		/// </summary>
		private string name;
		private string typeName;
		private NameValueCollection properties;
		private string subscription;

		[XmlElement(ElementName = "Name", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlElement(ElementName = "TypeName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		/// <summary>
		/// Written as &lt;Properties&gt;&lt;Value .../&gt;&lt;/Properties&gt;, one Value element
		/// per NamedValue.
		/// </summary>
		[XmlArray(ElementName = "Properties", Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlArrayItem(ElementName = "Value", Type = typeof(NamedValue), Form = System.Xml.Schema.XmlSchemaForm.Qualified, IsNullable = false, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public NameValueCollection Properties
		{
			// Created on first read, so ReflectionUtil can index into it directly.
			get
			{
				if (properties == null)
					properties = new NameValueCollection();
				return properties;
			}
			set { properties = value; }
		}

		/// <summary>
		/// Holds an XML fragment serialized without a declaration, stored as the element's text.
		/// </summary>
		[XmlElement(ElementName = "Subscription", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Subscription
		{
			get { return subscription; }
			set { subscription = value; }
		}
	}
}
