/*
 * Holds a pair of string values, Name and Id, that serialize as the networkSettingsType XML type
 * in the task schema namespace.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Velderen.TaskScheduler.Tasks
{
    [XmlType(TypeName = "networkSettingsType", Namespace = Task.SchemaVersion)]
    [Serializable]
	public class NetworkSettings
	{
		private string name;
        private string id;

        /// <summary>
        /// Both properties are qualified elements with IsNullable false, so a null value is left
        /// out rather than written as nil.
        /// </summary>
        [XmlElement(ElementName = "Name", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "string", Namespace = Task.SchemaVersion)]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }


        [XmlElement(ElementName = "Id", IsNullable = false, Form = XmlSchemaForm.Qualified, DataType = "string", Namespace = Task.SchemaVersion)]
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }
    }
}
