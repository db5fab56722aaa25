using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;

using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Tasks;

namespace Velderen.TaskScheduler.Triggers
{
	/// <summary>
	/// Common part of every trigger: id, Enabled, the start and end boundaries and the repetition.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "triggerBaseType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public abstract class TriggerBase : ITrigger
	{
		private string id;
		/// <summary>
		/// Starts true, so a trigger read from XML without an Enabled element stays enabled.
		/// </summary>
		private bool enabled = true;
		private DateTime startBoundary;
		private bool startBoundarySpecified;
		private DateTime endBoundary;
		private bool endBoundarySpecified;
		private RepetitionPattern repetition;

		[XmlAttribute(AttributeName = "id", DataType = "string")]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// A disabled trigger never fires. True unless the XML says otherwise.
		/// </summary>
		[DefaultValue(true)]
		[XmlElement(ElementName = "Enabled", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "boolean", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		[XmlElement(ElementName = "StartBoundary", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "dateTime", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public DateTime StartBoundary
		{
			get { return startBoundary; }
			set
			{
				startBoundary = value;
				// Any assignment, including the one made while deserializing, marks the boundary
				// as present so it is written back.
				startBoundarySpecified = true;
			}
		}

		/// <summary>
		/// XmlSerializer writes StartBoundary only while this is true. Setting it false hides the
		/// value without clearing it.
		/// </summary>
		[XmlIgnore]
		public bool StartBoundarySpecified
		{
			get { return startBoundarySpecified; }
			set { startBoundarySpecified = value; }
		}

		[XmlElement(ElementName = "EndBoundary", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "dateTime", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public DateTime EndBoundary
		{
			get { return endBoundary; }
			set
			{
				endBoundary = value;
				// Same rule as StartBoundary: assigning marks it as present.
				endBoundarySpecified = true;
			}
		}

		/// <summary>
		/// Controls whether EndBoundary is serialized; the stored value stays either way.
		/// </summary>
		[XmlIgnore]
		public bool EndBoundarySpecified
		{
			get { return endBoundarySpecified; }
			set { endBoundarySpecified = value; }
		}

		/// <summary>
		/// Null leaves the Repetition element out.
		/// </summary>
		[XmlElement(ElementName = "Repetition", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public RepetitionPattern Repetition
		{
			get { return repetition; }
			set { repetition = value; }
		}

		/// <summary>
		/// The explicit interface member forwards to the protected virtual one, so subclasses
		/// override Initialize, not the interface.
		/// </summary>
		void ITrigger.Initialize(long ticks, Task task)
		{
			Initialize(ticks, task);
		}

		/// <summary>
		/// Called by Task.Initialize before the task is scheduled; nothing to do for plain triggers.
		/// </summary>
		protected virtual void Initialize(long ticks, Task task)
		{
		}
	}
}
