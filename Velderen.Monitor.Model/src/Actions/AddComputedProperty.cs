/*
 * Evaluates a script expression against an event's data and stores the result under a configured
 * property name. The result goes both into the event data and into the entry's extended
 * properties.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Logger = Velderen.Common.Logging.Logger;
using Velderen.Common.Logging;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Model.ScriptProviders;

namespace Velderen.Monitor.Model.Actions
{
    public class AddComputedProperty : Action
    {
        private string _propertyName;
        private string _expression;

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        public string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        

        public override bool Execute(MonitorEventEntry args)
        {
            // Only entries whose target object is EventData are handled; any other target,
            // including null, falls through to return false.
            EventData ev = args.TargetObject as EventData;

            if (ev != null)
            {
                try
                {
                    // The expression sees the event data under the name "EventData". Any exception
                    // in this block, from evaluation or from either Add call, is logged and turns
                    // into a false result.
                    object computed = ScriptHelper.Evaluate<object>("EventData", ev, this.Expression);
                    computed = ScriptHelper.AvoidUnserializable(computed);
                    ev.Add(this.PropertyName, computed);
                    args.ExtendedProperties.Add(this.PropertyName, computed);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.WriteError(ex);
                    return false;
                }
            }

            return false;
        }
    }
}
