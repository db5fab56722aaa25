namespace Velderen.TaskScheduler.Triggers
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a trigger that starts a task when the system is started
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "bootTriggerType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class BootTrigger : TriggerBase
    {
        #region Fields
        /// <summary>
        /// Only DelayString is serialized; Delay is the typed view of the same value.
        /// </summary>
        private TimeSpan delay;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets how long to wait after the computer has started to start the task.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Delay
        {
            get
            {
                return delay;
            }
            set
            {
                delay = value;
            }
        }

        /// <summary>
        /// Gets or sets a string representation of how long to wait after the trigger conditions are met to start the task.
        /// </summary>
        [XmlElement(ElementName = "Delay", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "duration", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string DelayString
        {
            get
            {
                // The delay is written as an xs:duration, so five minutes becomes "PT5M"; the
                // default zero delay is still written as an element.
                return XmlConvert.ToString(Delay);
            }

            set
            {
                // Parses the xs:duration text through the Delay property; text that is not a valid
                // duration, or null, throws.
                Delay = XmlConvert.ToTimeSpan(value);
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a BootTrigger instance
        /// </summary>
        public BootTrigger()
        {   
        }
        #endregion
    }
}
