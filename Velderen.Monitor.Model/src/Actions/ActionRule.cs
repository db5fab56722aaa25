using System.Collections.Generic;
using System.Xml.Serialization;
using Velderen.Monitor.Model.Rules;

namespace Velderen.Monitor.Model.Actions
{
    /// <summary>
    /// Actions run on an event when the rule accepts the event's data; with no rule they run on
    /// every event.
    /// </summary>
    public class ActionRule
    {
        private Rule rule;
        private List<Action> actions = new List<Action>();

        [XmlElement]
        public Rule Rule
        {
            get { return rule; }
            set { rule = value; }
        }

        [XmlArray, XmlArrayItem(ElementName = "Action")]
        public List<Action> Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }
}
