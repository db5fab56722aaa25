/*
 * Lets a script act as an event source. Check runs Script inside a scripting scope in which this
 * object is visible as EventSource, and the script reports by calling SendEvent. SendEvent turns
 * the script's target object into EventData and attaches it both as the entry's TargetObject and
 * as extended properties. It then hands the entry to the dashboard. The scope is created on first
 * use and then reused, so values the script stores survive between checks.
 * ScriptEventSourceConfiguration builds a source from the configured script and settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

using Castle.Core;
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.Scripting;
using Velderen.Communications.Directory;
using Velderen.Monitor.Common;

namespace Velderen.Monitor.Model.Events.Script
{
    public class ScriptEventSource : EventSource
    {
        #region Properties
        private string _script;
        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }

        private Microsoft.Scripting.Hosting.ScriptScope _scope;
        protected Microsoft.Scripting.Hosting.ScriptScope Scope
        {
            get
            {
                // Created lazily, once per source. Registering this object as EventSource is what
                // lets the script call SendEvent.
                if (_scope == null)
                {

                    _scope = ScriptingManager.Engine.CreateScope();
                    _scope.SetVariable("EventSource", this);
                }

                return _scope;
            }
        }
        #endregion Properties

        public ScriptEventSource(string script)
        {
            Script = script;
        }

        public override void Check()
        {
            try
            {
                ScriptingManager.ExecuteStringOrFile(Script, Scope);
            }
            catch (Exception ex)
            {
                // Script errors are logged with their full text and not rethrown, so Check does
                // not throw.
                Logger.WriteError(ex.ToString());
            }
        }

        public void SendEvent(string message, string title, TraceEventType eventseverity, object targetObject)
        {
            MonitorEventEntry logentry = new MonitorEventEntry(id);
            logentry.TimeStamp = DateTime.Now;
            // A null message or title falls back to the source's own Message or Description.
            logentry.Message = message ?? Message;
            logentry.Title = title ?? Description;
            logentry.Severity = eventseverity;
            // Unlike the network checks, AppDomainName carries this source's Id.
            logentry.AppDomainName = Id;
            logentry.EventType = MonitorEventType.ScriptEventSourceAlert;

            IronPython.Runtime.PythonDictionary dict = GetPythonDictionary(targetObject);

            //write it as an event data for consistency sake.
            Velderen.Monitor.Common.EventData.EventData eventData = GetEventData(dict);

            logentry.TargetObject = eventData;
            foreach (DictionaryEntry entry in eventData)
            {
                // Keys are strings here because GetEventData converted each one with ToString.
                logentry.ExtendedProperties.Add((string)entry.Key, entry.Value);
            }


            // Always the local node name, since script events have no server-side branch.
            logentry.MachineName = Velderen.Communications.Directory.Directory.NodeName;

            Dashboard.Instance.OnEventArrived(logentry, this);

           
            
        }


        /// <summary>
        /// Accepts a PythonDictionary as it is. Any other object is read through its non-public
        /// instance property named Dictionary, which must hold a PythonDictionary or the cast
        /// throws.
        /// </summary>
        private IronPython.Runtime.PythonDictionary GetPythonDictionary(object targetObject)
        {
            if (targetObject is IronPython.Runtime.PythonDictionary)
                return (IronPython.Runtime.PythonDictionary)targetObject;

            //is an Event Dictionary - read its underlying dictionary
            System.Reflection.PropertyInfo pInfo = targetObject.GetType().GetProperty("Dictionary", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return (IronPython.Runtime.PythonDictionary)pInfo.GetValue(targetObject, null);
           
            

        }


        private  Velderen.Monitor.Common.EventData.EventData GetEventData(IronPython.Runtime.PythonDictionary dict)
        {

            Velderen.Monitor.Common.EventData.EventData eventData = new Monitor.Common.EventData.EventData();
            foreach (KeyValuePair<object,object> kp in dict)
            {
                eventData.Add(kp.Key.ToString(),kp.Value);
            }

            return eventData;
        }
    }

    public class ScriptEventSourceConfiguration : EventSourceConfiguration
    {
        string _script;
        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }

        #region IEventSourceConfiguration Members

        /// <summary>
        /// Also copies Enabled and Description, and SendEvent uses Description as its default
        /// title. There is no try/catch, so a failure here reaches the caller rather than yielding
        /// null.
        /// </summary>
        public override IEventSource GetEventSource()
        {
            Logger.WriteInfo("Script Event Source Creation");
            ScriptEventSource source = new ScriptEventSource(Script);
            source.Id = Id;
            source.ActionRules = ActionRules;
            source.Enabled = Enabled;
            source.Severity = Severity;
            source.Description = Description;
            source.Tag = Tag;
            source.Interval = Interval;
            return source;
        }

        #endregion
    }




}
