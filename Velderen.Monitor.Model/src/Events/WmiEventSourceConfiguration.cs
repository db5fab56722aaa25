/*
 * Describes a WMI event subscription in XML and turns it into a WmiEventSource. QuerySection holds
 * the parts of a WQL event query. GetEventSource builds the query, connects to the scope path with
 * privileges enabled and hands the source an unstarted ManagementEventWatcher for that scope and
 * query. The watcher begins delivering events only when the source's Start is called.
 */
using System;
using System.Collections.Specialized;
using System.Management;
using System.Xml.Serialization;

using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Common;
using Velderen.Common.Logging;

namespace Velderen.Monitor.Model.Events
{
	[Serializable]
	public class WmiEventSourceConfiguration : EventSourceConfiguration
	{
		private QuerySection	m_queryProperties;
		private string			m_scopePath;
		/// <summary>
		/// SubObject and EntityProperty are passed to WmiEventSource unchanged; there they pick the
		/// embedded payload property and the field used as the entity.
		/// </summary>
		private string			m_SubObject;
		private string			m_EntityProperty;

		[XmlElement]
		public string ScopePath
		{
			get 
			{
				return m_scopePath; 
			}
			set 
			{
				m_scopePath = value;
			}
		}

		[XmlElement]
		public QuerySection QueryProperties
		{
			get 
			{
				return m_queryProperties; 
			}
			set 
			{
				m_queryProperties = value;
			}
		}

		[XmlElement]
		public string SubObject
		{
			get{ return m_SubObject; 	}
			set { m_SubObject = value;	}
		}

		[XmlElement]
		public string EntityProperty
		{
			get { return m_EntityProperty;	}
			set { m_EntityProperty = value;	}
		}


		/// <summary>
		/// The interval values are whole seconds; GetEventSource converts them with
		/// TimeSpan.FromSeconds.
		/// </summary>
		public class QuerySection
		{
			private string			m_condition;
			private string			m_eventClassName;
			private StringCollection	m_groupByPropertyList;
			private long			m_groupWithinInterval;
			private string			m_havingCondition;
			private long			m_withinInterval;

			[XmlElement]
			public long WithinInterval
			{
				get 
				{
					return m_withinInterval; 
				}
				set 
				{
					m_withinInterval = value;
				}
			}

			[XmlElement]
			public string HavingCondition
			{
				get 
				{
					return m_havingCondition; 
				}
				set 
				{
					m_havingCondition = value;
				}
			}

			[XmlElement]
			public long GroupWithinInterval
			{
				get 
				{
					return m_groupWithinInterval; 
				}
				set 
				{
					m_groupWithinInterval = value;
				}
			}

			[XmlArray, XmlArrayItem(ElementName="Property")]
			public StringCollection GroupByPropertyList
			{
				get 
				{
					// Created on first read, so the serializer and the query always receive a
					// collection, possibly empty.
					if( m_groupByPropertyList == null )
						m_groupByPropertyList = new StringCollection();
					return m_groupByPropertyList; 
				}
				set 
				{
					m_groupByPropertyList = value;
				}
			}

			[XmlElement]
			public string EventClassName
			{
				get 
				{
					return m_eventClassName; 
				}
				set 
				{
					m_eventClassName = value;
				}
			}

			[XmlElement]
			public string Condition
			{
				get 
				{
					return m_condition; 
				}
				set 
				{
					m_condition = value;
				}
			}
		}

		#region IEventSourceConfiguration Members

		public override IEventSource GetEventSource()
		{
			WmiEventSource evSrc = null;

			// QueryProperties must be set: these lines run before the try, so a missing section
			// throws to the caller instead of being logged and returning null.
			WqlEventQuery query = new WqlEventQuery();
			query.Condition = m_queryProperties.Condition;
			query.EventClassName = m_queryProperties.EventClassName;
			query.HavingCondition = m_queryProperties.HavingCondition;
			// Example: WithinInterval 5 gives a five-second WITHIN clause; 0 gives TimeSpan.Zero.
			query.WithinInterval = TimeSpan.FromSeconds(m_queryProperties.WithinInterval);
			query.GroupByPropertyList = m_queryProperties.GroupByPropertyList;
			query.GroupWithinInterval = TimeSpan.FromSeconds(m_queryProperties.GroupWithinInterval);

			ManagementOperationObserver observer = new ManagementOperationObserver();

			ConnectionOptions options = new ConnectionOptions ();
			// EnablePrivileges is set on the connection options before connecting, so the session
			// is opened with privileges enabled.
			options.EnablePrivileges = true;

			ManagementScope scope = null;
				
			try
			{
				scope = new ManagementScope(m_scopePath, options);
				// Connecting inside the try means an unreachable scope or a bad path is logged and
				// yields null.
				scope.Connect();
				
				evSrc	= new WmiEventSource();
				evSrc.Id				= this.Id;
				evSrc.Description		= this.Description;
				evSrc.Severity			= this.Severity;
				evSrc.Message			= this.Message;
				evSrc.ActionRules		= this.ActionRules;
				// The watcher is created but not started; WmiEventSource.Start attaches the
				// handler and starts it.
				evSrc.EventWatcher = new ManagementEventWatcher (scope, query);
				evSrc.Enabled = this.Enabled;
				evSrc.SubObject		= this.SubObject;
				evSrc.Tag = this.Tag;
				evSrc.EntityProperty = this.EntityProperty;
			}
			catch(Exception ex)
			{
				Logger.WriteWarning(String.Format("Cannot configure Wmi Event Source {0}.", this.Id ));
				Logger.WriteError(ex);
				evSrc = null;
			}
			return evSrc;
		}

		#endregion
	}
}
