/*
 * Describes a WMI poll in XML and turns it into a WmiPollerSource. GetEventSource connects to the
 * scope path with privileges enabled. It then builds a ManagementObjectSearcher for the query
 * string and attaches the configured context properties as WMI context values. On any failure it
 * logs and returns null.
 */
using System;
using System.Management;
using System.Xml.Serialization;

using Velderen.Common.Logging;
using Velderen.Monitor.Model.Collections;

namespace Velderen.Monitor.Model.Events
{
	public class WmiPollerSourceConfiguration : EventSourceConfiguration
	{
		private string queryString;
		private string scopePath;
		private NameValueCollection contextProperties;

		
		[XmlElement(Type=typeof(NameValueCollection), ElementName="ContextProperties", IsNullable = true)]
		public NameValueCollection ContextProperties
		{
			get 
			{ 
				// Created on first read, so the loop in GetEventSource always has a collection to
				// enumerate.
				if( contextProperties == null )
					contextProperties = new NameValueCollection();
				return contextProperties;
			}
			set { contextProperties = value; }
		}

		[XmlElement]
		public string ScopePath
		{
			get { return scopePath; }
			set { scopePath = value; }
		}

		[XmlElement]
		public string QueryString
		{
			get { return queryString; }
			set { queryString = value; }
		}
		#region IEventSourceConfiguration Members

		public override IEventSource GetEventSource()
		{
			WmiPollerSource evSrc = null;
			ConnectionOptions options = new ConnectionOptions ();
			options.EnablePrivileges = true;
			ManagementScope scope = null;
			try
			{
				scope = new ManagementScope(this.scopePath, options);
				scope.Connect();
				
				evSrc	= new WmiPollerSource();
				evSrc.Id				= this.Id;
				evSrc.Description		= this.Description;
				evSrc.Severity			= this.Severity;
				evSrc.Message			= this.Message;
				evSrc.ActionRules		= this.ActionRules;
				// The query text is used as given; a malformed query is not rejected here and
				// surfaces when the source polls.
				evSrc.ObjectSearcher = new ManagementObjectSearcher(scope, new ObjectQuery(this.queryString));
				ManagementNamedValueCollection col = new ManagementNamedValueCollection();
				// Each name and value pair becomes a WMI context value sent with every poll of
				// this searcher.
				foreach (Velderen.Monitor.Model.Collections.NamedValue nv in this.ContextProperties)
				{
					col.Add(nv.Name, nv.Value);
				}
				evSrc.ObjectSearcher.Options.Context = col;
				evSrc.Enabled = this.Enabled;
				evSrc.Tag = this.Tag;
				evSrc.Interval = this.Interval;
			}
			catch(Exception ex)
			{
				// A connection failure, a bad scope path or any other exception above is logged,
				// and null is returned.
				Logger.WriteWarning(String.Format("Cannot configure Wmi Poller Source {0}.", this.Id ));
				Logger.WriteError(ex);
				evSrc = null;
			}
			return evSrc;
		}

		#endregion
	}
}
