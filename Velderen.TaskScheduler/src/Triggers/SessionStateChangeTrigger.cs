namespace Velderen.TaskScheduler.Triggers
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Velderen.TaskScheduler.Enumerations;

    /// <summary>
    /// Represents a trigger based on a Terminal Server session
    /// </summary>
    [Serializable()]
    [XmlType(TypeName = "sessionStateChangeTriggerType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class SessionStateChangeTrigger : TriggerBase
    {
        #region Fields

        /// <summary>
        /// Stays null unless set or read from XML; with IsNullable false a null value leaves the
        /// UserId element out.
        /// </summary>
        private string userId;
        /// <summary>
        /// Holds the delay in both its TimeSpan and duration-string forms, so the two properties
        /// always agree.
        /// </summary>
        private TimeSpan delay;
        private SessionStateChange stateChange;
        private bool stateChangeSpecified;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new SessionStateChangeTrigger
        /// </summary>
        public SessionStateChangeTrigger()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the user for whom a particular session state change will start this task.
        /// This setting may be Administrative account or NetworkService.
        /// </summary>
        [XmlElement(ElementName = "UserId", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }

        /// <summary>
        /// Gets or sets how long to wait after the session state change to start the task.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Delay
        {
            get
            {
                return this.delay;
            }
            set
            {
                this.delay = value;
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
                // The delay is written as an xs:duration, for example a 90 second delay becomes
                // "PT1M30S"; a zero delay still produces an element.
                return XmlConvert.ToString(this.Delay);
            }

            set
            {
                // XmlConvert.ToTimeSpan throws a FormatException on text that is not an
                // xs:duration, and on null, so a bad Delay element fails deserialization.
                this.delay = XmlConvert.ToTimeSpan(value);
            }
        }

        /// <summary>
        /// Gets or sets the type of session change that will start this task.
        /// </summary>
        [XmlElement(ElementName = "StateChange", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public SessionStateChange StateChange
        {
            get
            {
                return this.stateChange;
            }

            set
            {
                this.stateChange = value;
                // Assigning a state change marks it as specified so the serializer writes the
                // StateChange element; a default value would otherwise be left out.
                this.stateChangeSpecified = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the StateChange property is specified. 
        /// </summary>
        [XmlIgnore]
        public bool StateChangeSpecified
        {
            get
            {
                return this.stateChangeSpecified;
            }

            // The serializer reads this flag to decide whether StateChange appears in the XML and
            // sets it when the element is read.
            set
            {
                this.stateChangeSpecified = value;
            }
        }

        #endregion
    }
}
