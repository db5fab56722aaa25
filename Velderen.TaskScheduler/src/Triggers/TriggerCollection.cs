using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Triggers
{
	/// <summary>
	/// The Triggers element of a task; the element name of each trigger decides its type.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "triggersType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
	public class TriggerCollection
	{
		private List<TriggerBase> triggers;

		/// <summary>
		/// XmlSerializer picks the trigger type from the element name on reading, and the element
		/// name from the runtime type on writing. Writing a TriggerBase subclass that is not listed
		/// here throws.
		/// </summary>
		[XmlElement(Type = typeof(BootTrigger), ElementName = "BootTrigger", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(TimeTrigger), ElementName = "TimeTrigger", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(CalendarTrigger), ElementName = "CalendarTrigger", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		[XmlElement(Type = typeof(SessionStateChangeTrigger), ElementName = "SessionStateChangeTrigger", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
		public List<TriggerBase> Triggers
		{
			// The list is created on first read, so XmlSerializer and callers can add to it
			// without a null check. A null set is replaced by a new empty list on the next get.
			get { return triggers ?? (triggers = new List<TriggerBase>()); }
			set { triggers = value; }
		}
	}
}
