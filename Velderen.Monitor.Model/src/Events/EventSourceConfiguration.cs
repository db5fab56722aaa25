/*
 * Defines the abstract, XML-serializable base for event-source configurations. It holds the
 * settings the sources share: identifier, description, message, tag, enabled flag, severity,
 * action rules and interval. It declares GetEventSource, which each concrete subclass overrides to
 * build a live IEventSource and copy some of these values onto it.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

using Velderen.Monitor.Common;
using Velderen.Monitor.Model.Actions;
using System.Collections.Generic;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Model.Events.Database;
using Velderen.Monitor.Model.Events.Script;
using Velderen.Monitor.Model.Events.Network;

namespace Velderen.Monitor.Model.Events
{
	/// <summary>
	/// The XmlInclude list lets XmlSerializer accept any of these derived types where an
	/// EventSourceConfiguration is declared. A new subclass must be added here, or serializing it
	/// through the base type fails.
	/// </summary>
	[XmlInclude(typeof(PcEventSourceConfiguration)),
		XmlInclude(typeof(WmiEventSourceConfiguration)),
		XmlInclude(typeof(RemoteEventSourceConfiguration)),
		XmlInclude(typeof(EventLogSourceConfiguration)),
		XmlInclude(typeof(DBEventSourceConfiguration)),
		XmlInclude(typeof(OracleSpaceMonitorConfiguration)),
		XmlInclude(typeof(WmiPollerSourceConfiguration)),
		XmlInclude(typeof(DBMonitorEventSourceConfiguration)),
		XmlInclude(typeof(GenericEventSourceConfiguration)),
		XmlInclude(typeof(ScriptEventSourceConfiguration)),
		XmlInclude(typeof(WebCheckConfiguration)),
		XmlInclude(typeof(PingCheckConfiguration)),
		XmlInclude(typeof(DatumCheckConfiguration)),
		XmlInclude(typeof(CustomPortCheckConfiguration)),
		XmlInclude(typeof(DBQueryEventSourceConfiguration))]
	public abstract class EventSourceConfiguration
	{
		private string			id = String.Empty;
		private string			description = String.Empty;
		private string			message = String.Empty;
		private string			tag = String.Empty;
		private bool			enabled = true;
		private TraceEventType	severity = TraceEventType.Information;
		/// <summary>
		/// There is no initializer, so ActionRules stays null unless the XML or a caller supplies a
		/// list; the factories pass this reference on unchanged.
		/// </summary>
		private List<ActionRule> actionRules;
		/// <summary>
		/// Zero is the default. PcEventSource treats an Interval of 0 as "send an event on every
		/// sample".
		/// </summary>
		private long			_interval = 0;

		protected EventSourceConfiguration() { }
		/// <summary>
		/// Returns the runtime source built from this configuration; the implementations shown
		/// return null when construction fails, so callers must check for null.
		/// </summary>
		public abstract IEventSource GetEventSource();

		#region Properties

		[XmlElement]
		public TraceEventType Severity
		{
			get { return this.severity; }
			set { this.severity = value; }
		}

		[XmlAttribute]
		public bool Enabled
		{
			get { return this.enabled; }
			set { this.enabled = value; }
		}

		[XmlElement]
		public string Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		[XmlElement]
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		[XmlElement]
		public string Message
		{
			get { return this.message; }
			set { this.message = value; }
		}

		[XmlArray, XmlArrayItem(ElementName = "ActionRule")]
		public List<ActionRule> ActionRules
		{
			get { return this.actionRules; }
			set { this.actionRules = value; }
		}
		#endregion


		[XmlElement]
		public string Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		[XmlElement]
		public long Interval 
		{
			get { return _interval; }
			set { _interval = value; }
		}

	}
}
