using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Model.Rules;

namespace Velderen.Monitor.Model.Actions
{
    /// <summary>
    /// Keeps the state of a node's property from the event: the value of MainPropertyName in the
    /// event data, with the severity Error when ErrorRule accepts the event data, else Warning
    /// when WarningRule does, else the event's own. The state is stored by the dashboard of this
    /// process (the monitor server).
    /// </summary>
    public class UpdateStateAction : Action
    {
        private string mainPropertyName;
        private Rule errorRule;
        private Rule warningRule;

        public string MainPropertyName
        {
            get { return mainPropertyName; }
            set { mainPropertyName = value; }
        }

        [XmlElement]
        public Rule ErrorRule
        {
            get { return errorRule; }
            set { errorRule = value; }
        }

        [XmlElement]
        public Rule WarningRule
        {
            get { return warningRule; }
            set { warningRule = value; }
        }

        public override bool Execute(MonitorEventEntry args)
        {
            EventData eventData = args.TargetObject as EventData;

            TraceEventType severity = args.Severity;
            if (ErrorRule != null && ErrorRule.Apply(args.TargetObject))
                severity = TraceEventType.Error;
            else if (WarningRule != null && WarningRule.Apply(args.TargetObject))
                severity = TraceEventType.Warning;

            NodeStateEntry nodeState = new NodeStateEntry();
            nodeState.EventEntry = args;
            nodeState.MachineName = args.MachineName;
            nodeState.Timestamp = args.TimeStamp;
            nodeState.Category = args.Id;
            nodeState.Severity = severity.ToString();
            nodeState.Description = args.Message;
            nodeState.MainPropertyName = MainPropertyName;
            nodeState.MainPropertyValue = eventData != null && MainPropertyName != null ? eventData[MainPropertyName] : null;
            nodeState.EventData = eventData;
            nodeState.Tag = args.Tag;
            nodeState.CorrelatedId = args.CorrelatedId;
            nodeState.Alerted = args.Alerted;

            UpdateOrCreateState(nodeState);
            return true;
        }

        protected virtual void UpdateOrCreateState(NodeStateEntry nodeState)
        {
            Dashboard.Instance.UpdateOrCreateState(nodeState, null);
        }

        protected virtual void UpdateOrCreateState(MonitorEventEntry args, string stateObject, object mainProp, TraceEventType severity)
        {
            Dashboard.Instance.UpdateOrCreateState(args, stateObject, MainPropertyName, mainProp, severity, null);
        }
    }
}
