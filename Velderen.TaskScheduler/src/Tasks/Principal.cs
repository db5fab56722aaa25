/*
 * Maps the principal of a task definition to and from XML with XmlSerializer. Each property
 * becomes a qualified element in the task namespace, except Id, which is an attribute. The two
 * enum properties pair with XxxSpecified flags: XmlSerializer reads a flag to decide whether to
 * write the element, and sets it when it reads one. Their setters raise the flag, so assigning a
 * value is enough to have it written. The string properties have no flag and are left out when
 * null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Velderen.TaskScheduler.Enumerations;


namespace Velderen.TaskScheduler.Tasks
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false,
        TypeName = "principalType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    [Serializable]
    public class Principal
    {
        private string id;

        private string userId;

        private Logon logonType;

        /// <summary>
        /// Stays false until LogonType is assigned or read from XML, so a new principal writes no
        /// LogonType element even though logonType already holds the enum's default value.
        /// </summary>
        private bool logonTypeSpecified;

        private string groupId;

        private string displayName;

        private RunLevel runLevel;

        private bool runLevelSpecified;

        /// <summary>
        /// Written as the id attribute of the principal element, declared with the schema type ID
        /// rather than plain string.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "id", DataType = "ID")]
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Because IsNullable is false, a null UserId produces no element at all rather than an
        /// element marked xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "UserId", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string UserId
        {
            get { return this.userId; }
            set { this.userId = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LogonType", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified,
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public Logon LogonType
        {
            get { return this.logonType; }
            set
            {
                this.logonType = value;
                // Setting the flag here means callers need not touch LogonTypeSpecified; clearing
                // it afterwards drops the element again while the stored value is kept.
                this.logonTypeSpecified = true;
            }
        }

        /// <summary>
        /// Ignored as an element of its own; XmlSerializer finds it only through the Specified
        /// naming rule for LogonType.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LogonTypeSpecified
        {
            get { return this.logonTypeSpecified; }
            set { this.logonTypeSpecified = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "GroupId", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string GroupId
        {
            get { return this.groupId; }
            set { this.groupId = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "DisplayName", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, DataType = "string",
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "RunLevel", IsNullable = false,
            Form = System.Xml.Schema.XmlSchemaForm.Qualified,
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public RunLevel RunLevel
        {
            get { return this.runLevel; }
            set
            {
                this.runLevel = value;
                // Same rule as LogonType: any assignment, including the enum's default value,
                // makes the RunLevel element appear in the output.
                this.runLevelSpecified = true;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RunLevelSpecified
        {
            get { return this.runLevelSpecified; }
            set { this.runLevelSpecified = value; }
        }
    }
}
