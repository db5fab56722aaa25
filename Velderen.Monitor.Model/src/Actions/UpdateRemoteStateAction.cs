/*
 * Sends node state updates to the central server over remoting instead of applying them locally.
 * The state overload sends the whole NodeStateEntry. If that throws a SerializationException, it
 * resends the event's fields separately, with a severity recomputed from the error and warning
 * rules. The event overload sends the configured MainPropertyName with the given value and
 * severity. Other failures are logged and not rethrown.
 */
using System.Collections;
using System.Diagnostics;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Remoting;
using System;
using Velderen.Common.Logging;
using System.Data.OracleClient;
using Velderen.Communications.Directory;
using Velderen.Monitor.Common.EventData;
using System.Collections.Generic;
using Velderen.Monitor.Common.Utilities;

namespace Velderen.Monitor.Model.Actions
{
    /// <summary>
    /// State updates that are sent to the central server instead of being applied locally.
    /// </summary>
    public class UpdateRemoteStateAction : UpdateStateAction
    {
        #region UpdateStateAction Member

        protected override void UpdateOrCreateState(NodeStateEntry nodeState)
        {
            try
            {
                IRemoteServer remObject = RemotingHelper.GetWellKnownObject<IRemoteServer>();
                IDictionary dictionary = System.Runtime.Remoting.Channels.ChannelServices.GetChannelSinkProperties(remObject);
                try { dictionary["timeout"] = 120000; } catch (NotSupportedException) { } //mseconds; Mono's sink properties are read-only
                // A SerializationException from this call switches to the field-by-field fallback
                // below, while any other exception is only logged.
                remObject.UpdateOrCreateState(nodeState);
                Logger.WriteInfo(string.Format("{0} updated server.", nodeState.EventEntry.EventType));
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                // The fallback gets a new proxy and does not set the 120000 ms timeout on it. It
                // runs inside the catch block, so an exception here propagates to the caller
                // instead of being logged.
                IRemoteServer remObject = RemotingHelper.GetWellKnownObject<IRemoteServer>();
                // The fallback overload takes an explicit severity, so it is recomputed here from
                // the rules; an event matching both rules gets Error.
                TraceEventType severity = EvaluateRules(nodeState.EventEntry);
                remObject.UpdateOrCreateState(
                    nodeState.EventEntry,
                    nodeState.StateObject,
                    nodeState.MainPropertyName,
                    nodeState.MainPropertyValue,
                    severity);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
        }

        /// <summary>
        /// Uses the configured MainPropertyName, not a value taken from the event. Failures are
        /// logged only.
        /// </summary>
        protected override void UpdateOrCreateState(MonitorEventEntry args, string stateObject, object mainProp, TraceEventType severity)
        {
            try
            {
                IRemoteServer remObject = RemotingHelper.GetWellKnownObject<IRemoteServer>();
                remObject.UpdateOrCreateState(
                    args, 
                    stateObject,
                    MainPropertyName,
                    mainProp,
                    severity);

                Logger.WriteInfo(String.Format("{0} updated server.", args.EventType));
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Error takes priority over Warning. When neither rule matches or is configured, the
        /// event's own severity is kept.
        /// </summary>
        private TraceEventType EvaluateRules(MonitorEventEntry args)
        {
            // A null rule is simply skipped; with only WarningRule set and matching, the result is
            // Warning.
            if (ErrorRule != null)
            {
                if (ErrorRule.Apply(args))
                {
                    return TraceEventType.Error;
                }
            }
            if (WarningRule != null)
            {
                if (WarningRule.Apply(args))
                {
                    return TraceEventType.Warning;
                }
            }

            return args.Severity;
        }
    }
}
