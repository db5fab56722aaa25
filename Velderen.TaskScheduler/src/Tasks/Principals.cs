/*
 * Wraps a single Principal in the principals element of the task XML, so a task's principal
 * serializes as Principals/Principal in the task namespace.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Velderen.TaskScheduler.Enumerations;


namespace Velderen.TaskScheduler.Tasks
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = false,
        TypeName = "principalsType", Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
    [Serializable]
    public class Principals
    {
        private Principal principal;

        /// <summary>
        /// Only one Principal is held, and since IsNullable is false, a null value writes no
        /// Principal child.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified,
            Type = typeof(Principal), ElementName = "Principal", IsNullable = false,
            Namespace = "http://schemas.microsoft.com/windows/2004/02/mit/task")]
        public Principal Principal
        {
            get { return this.principal; }
            set { this.principal = value; }
        }
    }
}
