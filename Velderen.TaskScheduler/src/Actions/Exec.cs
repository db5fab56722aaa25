using System;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Actions
{
	/// <summary>
	/// An Exec action of the task schema (read and written; TaskWorker runs ManagedHandlers only).
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "execType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class Exec : ActionBase
	{
		/// <summary>
		/// With IsNullable = false, a null property is left out of the XML rather than written as
		/// nil.
		/// </summary>
		private string command;
		private string arguments;
		private string workingDirectory;

		[XmlElement(ElementName = "Command", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Command
		{
			get { return command; }
			set { command = value; }
		}

		[XmlElement(ElementName = "Arguments", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string Arguments
		{
			get { return arguments; }
			set { arguments = value; }
		}

		[XmlElement(ElementName = "WorkingDirectory", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public string WorkingDirectory
		{
			get { return workingDirectory; }
			set { workingDirectory = value; }
		}
	}
}
