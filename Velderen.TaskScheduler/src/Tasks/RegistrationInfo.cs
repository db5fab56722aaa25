/*
 * Holds a task's registration metadata in the Task Scheduler task XML namespace, so that
 * XmlSerializer can read and write it as a registrationInfoType element. Each public property maps
 * to one namespace-qualified child element. Date is paired with DateSpecified, which decides
 * whether the Date element is written at all. DateUtc gives a UTC view of the same stored value,
 * so Date and DateUtc read and write one field.
 */
namespace Velderen.TaskScheduler.Tasks
{
    using System;
    using System.Xml.Serialization;
    
    [Serializable()]
    [XmlType(TypeName="registrationInfoType", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
    public class RegistrationInfo {
        private string nameField;
        private string uRIField;
        private string securityDescriptorField;
        private string sourceField;
        /// <summary>
        /// Starts as DateTime.MinValue. It reaches the XML only once DateSpecified is true.
        /// </summary>
        private DateTime dateField;
        /// <summary>
        /// Follows the XmlSerializer convention of a companion Specified flag, because a DateTime
        /// value type cannot be null to show that it is absent.
        /// </summary>
        private bool dateFieldSpecified;
        private string authorField;
        private string versionField;
        private string descriptionField;
        private string documentationField;
        
        /// <summary>
        /// IsNullable=false means a null string is left out of the output instead of being written
        /// as an xsi:nil element. The same holds for every string element here.
        /// </summary>
        [XmlElement(ElementName="Name", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string Name {
            get {
                return nameField;
            }
            set {
                nameField = value;
            }
        }
        
        /// <summary>
        /// The value is still kept as a plain string. anyURI only sets the schema type named for
        /// the element.
        /// </summary>
        [XmlElement(ElementName="URI", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="anyURI", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string URI {
            get {
                return uRIField;
            }
            set {
                uRIField = value;
            }
        }
        
        [XmlElement(ElementName="SecurityDescriptor", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string SecurityDescriptor {
            get {
                return securityDescriptorField;
            }
            set {
                securityDescriptorField = value;
            }
        }
        
        [XmlElement(ElementName="Source", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string Source {
            get {
                return sourceField;
            }
            set {
                sourceField = value;
            }
        }

        
        [XmlElement(ElementName="Date", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="dateTime", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public DateTime Date {
            get {
                return dateField;
            }
            set {
                dateField = value;
                // Any assignment marks the date as present, including the one XmlSerializer makes
                // when it reads a Date element, so it will be written back on serialization.
                DateSpecified = true;
            }
        }
        
        /// <summary>
        /// Kept out of the XML as an element of its own. XmlSerializer still uses it by name to
        /// decide whether to emit Date.
        /// </summary>
        [XmlIgnore()]
        public bool DateSpecified
        {
            get
            {
                return dateFieldSpecified;
            }
            set
            {
                dateFieldSpecified = value;
            }
        }

        [XmlIgnore()]
        public DateTime DateUtc
        {
            get
            {
                // A value whose Kind is Unspecified is treated as local here. For example, a
                // stored 14:00 in a UTC+2 zone is returned as 12:00 UTC.
                return dateField.ToUniversalTime();
            }
            set
            {
                // Stored in local time, so Date and the serialized element show local time. A
                // value whose Kind is already Local is kept unchanged.
                dateField = value.ToLocalTime();
                // Setting through this UTC view also makes the date count as present.
                DateSpecified = true;
            }
        }
        
        [XmlElement(ElementName="Author", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string Author {
            get {
                return authorField;
            }
            set {
                authorField = value;
            }
        }
        
        [XmlElement(ElementName="Version", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string Version {
            get {
                return versionField;
            }
            set {
                versionField = value;
            }
        }
        
        [XmlElement(ElementName="Description", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string Description {
            get {
                return descriptionField;
            }
            set {
                descriptionField = value;
            }
        }
        
        /// <summary>
        /// Like the other string properties, leaving this null keeps the element out of the output
        /// entirely.
        /// </summary>
        [XmlElement(ElementName="Documentation", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="string", Namespace="http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string Documentation {
            get {
                return documentationField;
            }
            set {
                documentationField = value;
            }
        }
    }
}
