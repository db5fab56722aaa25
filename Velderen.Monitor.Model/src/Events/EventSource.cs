/*
 * Abstract base holding the settings every event source shares: id, description, message, tag,
 * enabled flag, interval, severity and action rules. Start, Stop and Check are empty virtual hooks
 * that subclasses override. Identity is by Id alone, because Equals and GetHashCode both use it,
 * so two sources with the same Id count as the same key in hashed collections.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Velderen.Monitor.Model.Actions;

namespace Velderen.Monitor.Model.Events
{
    public abstract class EventSource : IEventSource
    {
        protected string id = String.Empty;
        protected string description = String.Empty;
        protected string message = String.Empty;
        protected string tag = String.Empty;
        protected bool enabled = true;
        protected long interval = 0;
        protected System.Diagnostics.TraceEventType severity = System.Diagnostics.TraceEventType.Information;
        /// <summary>
        /// Unlike the string fields, this starts null until a list is assigned.
        /// </summary>
        protected List<ActionRule> actionRules;

        public List<ActionRule> ActionRules
        {
            get { return actionRules; }
            set { actionRules = value; }
        }

        public string Id
        {
            get {
                return id;
  }
            set { id = value; }
        }

        public string Description
        {
            get {
                return description;
  }
            set { description = value; }
        }

        public string Message
        {
            get {
                return message;
  }
            set { message = value; }
        }


        public bool Enabled
        {
            get {
                return enabled;
  }
            set { enabled = value; }
        }

        public TraceEventType Severity
        {
            get {
                return severity;
  }
            set { severity = value; }
        }

        public virtual void Start()
        {
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// Backed by the field interval, which starts at zero.
        /// </summary>
        public Int64 Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>
        /// Event source tag
        /// </summary>
        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public override bool Equals(object obj)
        {
            // obj must be a non-null EventSource; any other argument makes the cast or member
            // access throw instead of returning false.
            return this.Id == ((EventSource) obj).Id;
        }

        public override int GetHashCode()
        {
            // Id starts as String.Empty, so hashing works unless null has been assigned to Id.
            return Id.GetHashCode();
        }

        public virtual void Check()
        {
        }
    }
}
