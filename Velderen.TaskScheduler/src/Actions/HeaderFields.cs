using System;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Collections;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// The HeaderFields element of a SendEmail action: one HeaderField element per field.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "headerFieldsType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class HeaderFields
	{
		/// <summary>
		/// Created on first read, so callers and the serializer can add to it without a null check.
		/// An empty collection writes no HeaderField elements.
		/// </summary>
		private HeaderFieldCollection headerField;

		[XmlElement(ElementName = "HeaderField", Type = typeof(HeaderField), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public HeaderFieldCollection HeaderField
		{
			get
			{
				if (headerField == null)
					headerField = new HeaderFieldCollection();
				return headerField;
			}
			set { headerField = value; }
		}
	}
}
