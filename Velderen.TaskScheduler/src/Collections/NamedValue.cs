using System;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Collections
{
	/// <summary>
	/// One named value of an action definition, written as &lt;Value name="..."&gt;text&lt;/Value&gt;.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "namedValueType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class NamedValue
	{
		private string name;
		private string value;

		[XmlAttribute(AttributeName = "name", DataType = "string")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlText(DataType = "string")]
		public string Value
		{
			get { return this.value; }
			set { this.value = value; }
		}
	}
}
