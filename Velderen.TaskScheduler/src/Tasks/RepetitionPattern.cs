/*
 * Holds the repetition and restart settings of a task as XML-serializable types in the task schema
 * namespace. TimeSpan values are kept in fields and marked XmlIgnore, while paired string
 * properties carry them as xs:duration text through XmlConvert, so XmlSerializer reads and writes
 * the strings and the TimeSpan properties see the same value. Optional elements follow the
 * XmlSerializer Specified convention: a bool property named after the element decides whether it
 * is written, and the value setters switch it on.
 */
namespace Velderen.TaskScheduler.Tasks {
    using System;
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="repetitionType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class RepetitionPattern {
        
        private System.TimeSpan intervalField;
        private System.TimeSpan durationField;
        private bool stopAtDurationEndField;

        /// <summary>
        /// Read by XmlSerializer as the StopAtDurationEndSpecified flag; while false, the
        /// StopAtDurationEnd element is left out of the output.
        /// </summary>
        private bool stopAtDurationEndFieldSpecified;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Interval {
            get {
                return this.intervalField;
            }
            set {
                this.intervalField = value;
            }
        }
        
        /// <summary>
        /// Formats Interval as an xs:duration, e.g. 1 hour 30 minutes becomes PT1H30M, and parsing
        /// throws FormatException on text that is not a valid duration. There is no Specified flag
        /// for it, so a zero Interval is still written, as PT0S.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Interval", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="duration")]
        public string IntervalString {
            get {
                return System.Xml.XmlConvert.ToString(this.Interval);
            }
            set {
                this.Interval = System.Xml.XmlConvert.ToTimeSpan(value);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Duration {
            get {
                return this.durationField;
            }
            set {
                this.durationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="Duration", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="duration")]
        public string DurationString {
            get {
                return System.Xml.XmlConvert.ToString(this.Duration);
            }
            set {
                this.Duration = System.Xml.XmlConvert.ToTimeSpan(value);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="StopAtDurationEnd", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool StopAtDurationEnd {
            get {
                return this.stopAtDurationEndField;
            }
            set {
                this.stopAtDurationEndField = value;
                // Setting the value through this property, including during deserialization, marks
                // the element as present so it is written out again.
                this.StopAtDurationEndSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopAtDurationEndSpecified {
            get {
                return this.stopAtDurationEndFieldSpecified;
            }
            set {
                this.stopAtDurationEndFieldSpecified = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="restartType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class RestartType {

        private System.TimeSpan intervalField;
        
        private byte countField;

        private bool countFieldSpecified;

        /// <summary>
        /// Defaults to one attempt after one minute, but CountSpecified stays false, so Count is
        /// omitted from XML until it is assigned.
        /// </summary>
        public RestartType() {
            intervalField = TimeSpan.FromMinutes(1);
            countField = 1;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan Interval {
            get {
                return this.intervalField;
            }
            set {
                // Accepts 1 minute through 31 days inclusive; anything outside, e.g. 30 seconds,
                // throws ArgumentOutOfRangeException and leaves the old value.
                if ((value < System.TimeSpan.FromMinutes(1)) ||
                    (value > TimeSpan.FromDays(31)))
                    throw new System.ArgumentOutOfRangeException("value should be between 1 minute and 31 days");
                this.intervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Interval", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="duration")]
        public string IntervalString {
            get {
                return System.Xml.XmlConvert.ToString(this.Interval);
            }
            set {
                // Assigns the field directly rather than through Interval, so values read from XML
                // are not checked against the 1-minute-to-31-day range.
                this.intervalField = System.Xml.XmlConvert.ToTimeSpan(value);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Count", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="unsignedByte")]
        public byte Count {
            get {
                return this.countField;
            }
            set {
                // Count is a byte, so 0 is the only value rejected here; 1 to 255 are stored and
                // mark Count as present.
                if (value < 1)
                    throw new System.ArgumentOutOfRangeException("value cannot be less than 1");

                this.countField = value;
                this.CountSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
    }
}
