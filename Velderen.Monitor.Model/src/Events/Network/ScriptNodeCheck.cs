/*
 * Runs a user script against each node being checked and lets that script raise monitor events.
 * The script scope is created once per instance with this object bound as EventSource; CheckNode
 * binds the current node as Node and executes Script, and the script calls back into SendEvent.
 * SendEvent flattens the script's data, a Python dictionary or an object wrapping one, into
 * EventData and the entry's extended properties before handing the entry to the dashboard.
 */
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Scripting;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Velderen.Monitor.Model.Events.Network
{
    public class ScriptNodeCheck : BaseNodeCheck
    {
        #region Fields
        private String _script;
        private ScriptScope _scope = null;
        /// <summary>
        /// Created lazily on first use and reused, so variables the script sets remain in the scope
        /// between checks and nodes.
        /// </summary>
        protected ScriptScope Scope
        {
            get
            {
                if (_scope == null)
                {
                    _scope = ScriptingManager.Engine.CreateScope();
                    _scope.SetVariable("EventSource", this);
                }
                return _scope;
            }
        }
        #endregion

        #region Public properties
        public String Script
        {
            get { return _script; }
            set { _script = value; }
        }
        #endregion

        #region Constructors
        public ScriptNodeCheck()
        { }
        #endregion

        #region Protected methods
        protected override void CheckNode(Node node)
        {
            try
            {
                // Rebinding Node on each call replaces the previous node in the shared scope.
                Scope.SetVariable("Node", node);
                ScriptingManager.ExecuteStringOrFile(this.Script, Scope);
            }
            catch (Exception ex)
            {
                // Script errors are logged and swallowed, so a failing script raises no event for
                // that node.
                Logger.WriteError(ex.ToString());
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Null message or title fall back to the source's Message and Description; a null node
        /// reports the local node name as the machine.
        /// </summary>
        public void SendEvent(Node node, String message, String title, TraceEventType eventseverity, Object targetObject)
        {
            // Create a new Event and assign all relevant perperties
            MonitorEventEntry entry = new MonitorEventEntry(this.id);
            entry.TimeStamp = DateTime.Now;
            entry.Message = message ?? this.Message;
            entry.Title = title ?? this.Description;
            entry.Severity = eventseverity;
            entry.AppDomainName = this.Id;
            entry.EventType = MonitorEventType.Custom;
            PythonDictionary dict = GetPythonDictionary(targetObject);
            EventData eventData = GetEventData(dict);
            entry.TargetObject = eventData;
            foreach (DictionaryEntry kvp in eventData)
            {
                entry.ExtendedProperties.Add(kvp.Key.ToString(), kvp.Value);
            }
            entry.MachineName = (node != null ? node.Name : Velderen.Communications.Directory.Directory.NodeName);
            Dashboard.Instance.OnEventArrived(entry, this);
        }

        /// <summary>
        /// Objects other than a PythonDictionary must expose a non-public instance property named
        /// Dictionary holding one; otherwise GetProperty returns null and the call throws.
        /// </summary>
        private PythonDictionary GetPythonDictionary(Object targetObject)
        {
            if (targetObject is PythonDictionary)
            {
                return targetObject as PythonDictionary;
            }
            else
            {
                // easier to access than taking ScriptScope -> Variables -> EventData
                PropertyInfo dictInfo = targetObject.GetType().GetProperty("Dictionary", BindingFlags.NonPublic | BindingFlags.Instance);
                return dictInfo.GetValue(targetObject, null) as PythonDictionary;
            }
        }

        private EventData GetEventData(PythonDictionary dict)
        {
            EventData data = new EventData();
            // Keys are stored by their string form in both EventData and the extended properties.
            foreach (KeyValuePair<object, object> item in dict)
            {
                data.Add(item.Key.ToString(), item.Value);
            }

            return data;
        }
        #endregion
    }
}
