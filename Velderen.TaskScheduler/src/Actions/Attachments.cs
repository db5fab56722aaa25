using System;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Collections;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// The Attachments element of a SendEmail action: one File element per attached path.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "attachmentsType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class Attachments
	{
		private FileCollection file;

		[XmlElement(ElementName = "File", Type = typeof(string), IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public FileCollection File
		{
			get
			{
				if (file == null)
					file = new FileCollection();
				return file;
			}
			set { file = value; }
		}
	}
}
