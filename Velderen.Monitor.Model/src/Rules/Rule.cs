using System.Xml.Serialization;

namespace Velderen.Monitor.Model.Rules
{
    /// <summary>
    /// A test on an event's data. Each concrete rule must be listed here, or XmlSerializer cannot
    /// read it through the base type.
    /// </summary>
    [XmlInclude(typeof(ScriptRule))]
    public abstract class Rule
    {
        public abstract bool Apply(object obj);
    }
}
