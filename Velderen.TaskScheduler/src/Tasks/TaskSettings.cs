/*
 * Holds a task's settings block and maps it to XML through XmlSerializer's attribute conventions.
 * Boolean and sbyte settings keep a value field plus a flag. Each public value setter also raises
 * the flag, and the serializer reads that flag through the matching Specified property to decide
 * whether to write the element. TimeSpan settings stay in memory as TimeSpan and pass through
 * string properties that XmlConvert turns into xs:duration text; these, like the enum, carry no
 * flag and are written on every serialization. Nested settings objects and the profile name are
 * references, written only when not null. Reading XML runs the same setters, so elements that were
 * read are written again.
 */
namespace Velderen.TaskScheduler.Tasks {
    using System;
    using System.Xml.Serialization;
    
    /// <summary>
    /// Task settings in the task schema namespace. Each optional value type is paired with a
    /// "Specified" flag, and XmlSerializer writes the element only when that flag is true.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="settingsType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class TaskSettings {
        
        /// <summary>
        /// Value half of the first flag pair. The constructor sets it to true, while its flag below
        /// starts false.
        /// </summary>
        private bool allowStartOnDemandField;

        /// <summary>
        /// The serializer sees this flag only through the public Specified property. Nothing in the
        /// class clears it, so once a setter runs, the element stays in the output until a caller
        /// sets the Specified property back to false.
        /// </summary>
        private bool allowStartOnDemandFieldSpecified;
        
        /// <summary>
        /// Null until assigned, and a null reference is left out of the XML, so a new instance has
        /// no RestartOnFailure element.
        /// </summary>
        private RestartType restartOnFailureField;
        
        /// <summary>
        /// Has no flag pair, so the enum's current value is written on every serialization. For a
        /// new instance that is the enum's zero value.
        /// </summary>
        private Velderen.TaskScheduler.Enumerations.MultipleInstancesPolicy multipleInstancesPolicyField;
        
        private bool disallowStartIfOnBatteriesField;

        private bool disallowStartIfOnBatteriesFieldSpecified;
        
        private bool stopIfGoingOnBatteriesField;

        private bool stopIfGoingOnBatteriesFieldSpecified;
        
        private bool allowHardTerminateField;

        private bool allowHardTerminateFieldSpecified;
        
        private bool startWhenAvailableField;

        private bool startWhenAvailableFieldSpecified;
        
        private string networkProfileNameField;
        
        private bool runOnlyIfNetworkAvailableField;

        private bool runOnlyIfNetworkAvailableFieldSpecified;
        
        private bool wakeToRunField;

        private bool wakeToRunFieldSpecified;
        
        private bool enabledField;

        private bool enabledFieldSpecified;
        
        private bool hiddenField;

        private bool hiddenFieldSpecified;
        
        /// <summary>
        /// No flag pair. Its string twin is never null, so this element appears in the output even
        /// when the value was never set.
        /// </summary>
        private System.TimeSpan deleteExpiredTaskAfterField;
        
        private IdleSettings idleSettingsField;
        
        private NetworkSettings networkSettingsField;
        
        private System.TimeSpan executionTimeLimitField;
        
        private sbyte priorityField;

        private bool priorityFieldSpecified;
        
        private bool runOnlyIfIdleField;

        private bool runOnlyIfIdleFieldSpecified;

        /// <summary>
        /// Defaults that differ from the zero values: the task may start on demand and has a
        /// one-hour execution limit. AllowStartOnDemandSpecified stays false, so the default true
        /// is not serialized.
        /// </summary>
        public TaskSettings() {
            allowStartOnDemandField = true;
            // Written back as "PT1H" through ExecutionTimeLimitString, because that element has no
            // flag and is always emitted.
            executionTimeLimitField = System.TimeSpan.FromHours(1.0D);
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="AllowStartOnDemand", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool AllowStartOnDemand {
            get {
                return this.allowStartOnDemandField;
            }
            set {
                // Any set marks the value as specified, so an explicit false is written rather
                // than dropped.
                this.allowStartOnDemandField = value;
                this.allowStartOnDemandFieldSpecified = true;
            }
        }
        
        /// <summary>
        /// Setting this to false drops the element from the output but leaves AllowStartOnDemand's
        /// value unchanged, so a new instance still reads true.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowStartOnDemandSpecified {
            get {
                return this.allowStartOnDemandFieldSpecified;
            }
            set {
                this.allowStartOnDemandFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="RestartOnFailure", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public RestartType RestartOnFailure {
            get {
                return this.restartOnFailureField;
            }
            set {
                // The object is stored by reference, so later changes made through the caller's
                // reference show up in this settings object.
                this.restartOnFailureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="MultipleInstancesPolicy", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public Velderen.TaskScheduler.Enumerations.MultipleInstancesPolicy MultipleInstancesPolicy {
            get {
                return this.multipleInstancesPolicyField;
            }
            set {
                // No validation here. Any value of the enum type, including a numeric value cast
                // to it, is stored as given.
                this.multipleInstancesPolicyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DisallowStartIfOnBatteries", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool DisallowStartIfOnBatteries {
            get {
                return this.disallowStartIfOnBatteriesField;
            }
            set {
                this.disallowStartIfOnBatteriesField = value;
                // Assigning false still produces a DisallowStartIfOnBatteries element with the
                // text false, because the flag rises on every set.
                this.disallowStartIfOnBatteriesFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisallowStartIfOnBatteriesSpecified {
            get {
                return this.disallowStartIfOnBatteriesFieldSpecified;
            }
            set {
                this.disallowStartIfOnBatteriesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="StopIfGoingOnBatteries", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool StopIfGoingOnBatteries {
            get {
                return this.stopIfGoingOnBatteriesField;
            }
            set {
                this.stopIfGoingOnBatteriesField = value;
                this.stopIfGoingOnBatteriesFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopIfGoingOnBatteriesSpecified {
            get {
                return this.stopIfGoingOnBatteriesFieldSpecified;
            }
            set {
                // A caller can clear this flag after setting the value, which keeps the element
                // out of the XML without losing the in-memory value.
                this.stopIfGoingOnBatteriesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="AllowHardTerminate", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool AllowHardTerminate {
            get {
                return this.allowHardTerminateField;
            }
            set {
                this.allowHardTerminateField = value;
                // Any set marks the value as specified, so an explicit false is written rather
                // than dropped.
                this.allowHardTerminateFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowHardTerminateSpecified {
            get {
                return this.allowHardTerminateFieldSpecified;
            }
            set {
                this.allowHardTerminateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="StartWhenAvailable", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool StartWhenAvailable {
            get {
                return this.startWhenAvailableField;
            }
            set {
                this.startWhenAvailableField = value;
                this.startWhenAvailableFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartWhenAvailableSpecified {
            get {
                return this.startWhenAvailableFieldSpecified;
            }
            set {
                this.startWhenAvailableFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// A null reference element is simply omitted. No specified flag is needed.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="NetworkProfileName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string")]
        public string NetworkProfileName {
            get {
                return this.networkProfileNameField;
            }
            set {
                // An empty string is not null, so it is still written, as an empty element.
                this.networkProfileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="RunOnlyIfNetworkAvailable", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool RunOnlyIfNetworkAvailable {
            get {
                return this.runOnlyIfNetworkAvailableField;
            }
            set {
                this.runOnlyIfNetworkAvailableField = value;
                // For example, assigning false leaves the value equal to its default but still
                // makes the element appear with false.
                this.runOnlyIfNetworkAvailableFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RunOnlyIfNetworkAvailableSpecified {
            get {
                return this.runOnlyIfNetworkAvailableFieldSpecified;
            }
            set {
                this.runOnlyIfNetworkAvailableFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="WakeToRun", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool WakeToRun {
            get {
                return this.wakeToRunField;
            }
            set {
                this.wakeToRunField = value;
                this.wakeToRunFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WakeToRunSpecified {
            get {
                return this.wakeToRunFieldSpecified;
            }
            set {
                this.wakeToRunFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Enabled", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool Enabled {
            get {
                return this.enabledField;
            }
            set {
                this.enabledField = value;
                // A new instance reads Enabled as false with EnabledSpecified false, so no Enabled
                // element is written. A consumer that reads only the property cannot tell an
                // explicit false from an absent element.
                this.enabledFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledSpecified {
            get {
                return this.enabledFieldSpecified;
            }
            set {
                this.enabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Hidden", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool Hidden {
            get {
                return this.hiddenField;
            }
            set {
                this.hiddenField = value;
                this.hiddenFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenSpecified {
            get {
                return this.hiddenFieldSpecified;
            }
            set {
                this.hiddenFieldSpecified = value;
            }
        }
        
        /// <summary>
        /// Serialized only through DeleteExpiredTaskAfterString. A zero value is written as "PT0S".
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan DeleteExpiredTaskAfter {
            get {
                return this.deleteExpiredTaskAfterField;
            }
            set {
                // No range check. A negative value is accepted and written with a leading minus
                // sign; for example, minus one hour becomes "-PT1H".
                this.deleteExpiredTaskAfterField = value;
            }
        }

        /// <summary>
        /// Holds the value as an xs:duration string. For example, 30 days becomes "P30D".
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeleteExpiredTaskAfter", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="duration")]
        public string DeleteExpiredTaskAfterString {
            get {
                return System.Xml.XmlConvert.ToString(this.DeleteExpiredTaskAfter);
            }
            set {
                // Routes through the DeleteExpiredTaskAfter property setter. A string XmlConvert
                // cannot parse throws FormatException and stops deserialization.
                this.DeleteExpiredTaskAfter = System.Xml.XmlConvert.ToTimeSpan(value);
            }
        }
        
        /// <summary>
        /// Null for a new instance, so neither this element nor NetworkSettings below is written
        /// until a caller assigns an object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="IdleSettings", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public IdleSettings IdleSettings {
            get {
                return this.idleSettingsField;
            }
            set {
                this.idleSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="NetworkSettings", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        public NetworkSettings NetworkSettings {
            get {
                return this.networkSettingsField;
            }
            set {
                this.networkSettingsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.TimeSpan ExecutionTimeLimit {
            get {
                return this.executionTimeLimitField;
            }
            set {
                // Any TimeSpan is stored, including zero and negative values. A zero value is
                // written as "PT0S".
                this.executionTimeLimitField = value;
            }
        }

        /// <summary>
        /// The setter writes the field directly. A value read from XML replaces the one-hour
        /// default.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ExecutionTimeLimit", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="duration")]
        public string ExecutionTimeLimitString {
            get {
                // For example, 2.5 hours becomes "PT2H30M".
                return System.Xml.XmlConvert.ToString(this.ExecutionTimeLimit);
            }
            set {
                this.executionTimeLimitField = System.Xml.XmlConvert.ToTimeSpan(value);
            }
        }
        
        /// <summary>
        /// xs:byte is signed, from -128 to 127, which matches sbyte. Any set marks the value as
        /// specified.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Priority", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="byte")]
        public sbyte Priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
                // A new instance holds 0 with the flag false, so Priority is absent from the
                // output. Assigning 0 explicitly makes it appear with the text 0.
                this.priorityFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrioritySpecified {
            get {
                return this.priorityFieldSpecified;
            }
            set {
                this.priorityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="RunOnlyIfIdle", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean")]
        public bool RunOnlyIfIdle {
            get {
                return this.runOnlyIfIdleField;
            }
            set {
                this.runOnlyIfIdleField = value;
                // When the XML contains RunOnlyIfIdle, deserialization runs this setter. The flag
                // is then true, so the element survives a read-then-write round trip.
                this.runOnlyIfIdleFieldSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RunOnlyIfIdleSpecified {
            get {
                return this.runOnlyIfIdleFieldSpecified;
            }
            set {
                this.runOnlyIfIdleFieldSpecified = value;
            }
        }
    }
}
