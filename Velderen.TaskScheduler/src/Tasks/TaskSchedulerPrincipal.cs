/*
 * Holds two XmlSerializer mappings for the task XML: TaskData, which keeps an element of arbitrary
 * content as raw XML, and IdleSettings, which carries idle-wait options. IdleSettings stores its
 * two time spans as TimeSpan values checked against a one-minute minimum. It exposes them to the
 * serializer only through string properties in xs:duration form, so both writing and reading pass
 * through the same checked setters. Its two booleans use the XxxSpecified pattern, raised by their
 * setters, to control whether they are written.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Velderen.TaskScheduler.Enumerations;


namespace Velderen.TaskScheduler.Tasks
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false,
        TypeName = "dataType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    [Serializable]
    public class TaskData
    {
        /// <summary>
        /// Whatever element appears here is kept as an untyped XmlElement rather than mapped to a
        /// class, so its content round-trips as raw XML.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public XmlElement Any;

        public TaskData() { }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false,
        TypeName = "idleSettingsType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    [Serializable]
    public class IdleSettings
    {
        /// <summary>
        /// New instances start at 10 minutes and 1 hour, so both elements are written with these
        /// values unless changed. The fields are assigned directly, bypassing the setters' checks.
        /// </summary>
        public IdleSettings()
        {
            duration = TimeSpan.FromMinutes(10);
            waitTimeout = TimeSpan.FromHours(1);
        }


        private TimeSpan duration;

        /// <summary>
        /// The TimeSpan form is hidden from the serializer; DurationString carries the value in the
        /// XML instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan Duration
        {
            get { return this.duration; }
            set
            {
                // Exactly one minute is accepted; anything shorter, including zero or a negative
                // span, throws. This also fires when the value arrives from XML through
                // DurationString.
                if (value < TimeSpan.FromMinutes(1))
                    throw new ArgumentOutOfRangeException("value cannot be less that 1 minute");
                this.duration = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Duration", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "duration",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string DurationString
        {
            // XmlConvert writes the xs:duration form, e.g. 10 minutes gives PT10M. Reading parses
            // that form back, so PT30S reaches the setter as 30 seconds and is rejected.
            get { return XmlConvert.ToString(Duration); }
            set { Duration = XmlConvert.ToTimeSpan(value); }
        }

        private TimeSpan waitTimeout;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TimeSpan WaitTimeout
        {
            get { return this.waitTimeout; }
            set
            {
                if (value < TimeSpan.FromMinutes(1))
                    throw new ArgumentOutOfRangeException("value cannot be less that 1 minute");
                waitTimeout = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "WaitTimeout", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "duration",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string WaitTimeoutString
        {
            // Same conversion as DurationString: the default of one hour is written as PT1H.
            get { return XmlConvert.ToString(WaitTimeout); }
            set { WaitTimeout = XmlConvert.ToTimeSpan(value); }
        }

        private bool stopOnIdleEnd;

        /// <summary>
        /// False until StopOnIdleEnd is assigned or read from XML, so by default the element is
        /// omitted.
        /// </summary>
        private bool stopOnIdleEndSpecified;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "StopOnIdleEnd", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public bool StopOnIdleEnd
        {
            get { return this.stopOnIdleEnd; }
            set
            {
                this.stopOnIdleEnd = value;
                this.stopOnIdleEndSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopOnIdleEndSpecified
        {
            get { return this.stopOnIdleEndSpecified; }
            set { this.stopOnIdleEndSpecified = value; }
        }

        private bool restartOnIdle;

        private bool restartOnIdleSpecified;

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "RestartOnIdle", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "boolean",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public bool RestartOnIdle
        {
            get { return this.restartOnIdle; }
            set
            {
                this.restartOnIdle = value;
                // Raising the flag makes even an assignment of false write an explicit
                // RestartOnIdle element.
                this.restartOnIdleSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RestartOnIdleSpecified
        {
            get { return this.restartOnIdleSpecified; }
            set { this.restartOnIdleSpecified = value; }
        }
    }
}
