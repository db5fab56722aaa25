/*
 * Turns WMI event notifications into monitor events. Start subscribes OnEventArrived to the
 * ManagementEventWatcher and starts it. Each arriving event is optionally unwrapped from a named
 * sub-object and flattened by GetWmiEventData into an EventData dictionary. Fields of that
 * dictionary decide the entry's title, severity, tag, entity, machine and message, falling back to
 * configured values. One static mutex serializes this handling across every WmiEventSource in the
 * process, and the finished entry goes to the Dashboard.
 */
using System;
using System.Xml.Serialization;
using System.Management;
using System.Diagnostics; 

using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Common.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using System.Threading;

using Velderen.Communications.Directory;
using System.Collections;

namespace Velderen.Monitor.Model.Events
{
	public class WmiEventSource : EventSource
	{
		private ManagementEventWatcher eventWatcher = null;

		/// <summary>
		/// Static, so events from all WmiEventSource instances are handled one at a time, not
		/// merely the events of one source.
		/// </summary>
		private static Mutex mutex = new Mutex();
		public WmiEventSource()
		{
		}

		/// <summary>
		/// Does nothing when no watcher was supplied. Because Stop sets the watcher to null, Start
		/// after Stop does nothing either.
		/// </summary>
		public override void Start()
		{
			if (eventWatcher != null)
			{
				try
				{
					// The handler is attached before Start so that no notification arrives
					// unhandled. A start failure is logged rather than thrown.
					eventWatcher.EventArrived += new EventArrivedEventHandler(OnEventArrived);
					eventWatcher.Start();
					Velderen.Common.Logging.Logger.WriteInfo(String.Format("Started watcher for {0} event.", this.id));
				}
				catch (Exception ex)
				{
					Velderen.Common.Logging.Logger.WriteError("Unable to start Event watcher for {0}.\r\nReason: {1}", this.id, ex);
				}
			}
		}

		public override void Stop()
		{
			if (eventWatcher != null)
			{
				eventWatcher.Stop();
				eventWatcher = null;
				Velderen.Common.Logging.Logger.WriteInfo(String.Format("Stopped watcher for {0} event.", this.id));
			}
		}

		internal ManagementEventWatcher EventWatcher
		{
			set { eventWatcher = value; }
		}

		internal string SubObject
		{
			get { return _subObject; }
			set { _subObject = value; }
		}

		internal string EntityProperty
		{
			get { return _entityProperty; }
			set { _entityProperty = value; }
		}

		private string	_subObject;
		private string _entityProperty;
        private void OnEventArrived(Object sender, EventArrivedEventArgs e)
        {
            // The mutex is released in the finally block, so an exception cannot
            // leave it held.
            mutex.WaitOne();
            try
            {
            // for logging.
            MonitorEventEntry eventEntry = new MonitorEventEntry(id);
            // filling WMI noticed property.
            ManagementBaseObject dataObject = e.NewEvent;
            //If Provider was tunelled, data is placed in subobject of the root.
            if (!string.IsNullOrEmpty(SubObject))
            {
                // For a tunnelled provider the payload is an embedded object held in the named
                // property. The cast throws if that property holds something else, and the finally
                // block still releases the mutex.
                dataObject = (ManagementBaseObject)dataObject.Properties[SubObject].Value;
            }
            // retrieving additional Properties from the past notified WMI property.
            Velderen.Monitor.Common.EventData.EventData eventData = GetWmiEventData(dataObject);
            // title of event
            eventEntry.Title = TextHelper.Coalesce(
                eventData["Title"] as string // optionally the title will be return in the wmi event
                , this.description   // from config.
                , this.id);  // from config.
            if (eventData["CorrelatedId"] != null)
            {
                try
                {
                    // An unparsable CorrelatedId is ignored and the entry keeps its default value.
                    eventEntry.CorrelatedId = new Guid(eventData["CorrelatedId"] as string);
                }
                catch { }
            }
            // EventType must be a TraceEventType name. "Information" defers to the configured
            // severity, so with Warning configured, Warning is used; any other name, such as
            // "Error", is used as is. A missing or unknown name leaves Severity untouched.
            if (eventData["EventType"] != null && Enum.IsDefined(typeof(TraceEventType), (string)eventData["EventType"]))
            {
                TraceEventType type = (TraceEventType)Enum.Parse(typeof(TraceEventType), (string)eventData["EventType"]);
                if (type == TraceEventType.Information)
                {
                    if (Enum.IsDefined(typeof(TraceEventType), severity))
                    {
                        eventEntry.Severity = severity;
                    }
                    else
                    {
                        eventEntry.Severity = TraceEventType.Information;
                    }
                }
                else
                {
                    eventEntry.Severity = type;
                }
            }
            // A Tag sent with the event wins over the configured Tag; if neither exists, the
            // entry's Tag is not set.
            if (eventData["Tag"] != null)
            {
                eventEntry.Tag = eventData["Tag"].ToString();
            }
            else if (!string.IsNullOrEmpty(this.Tag))
            {
                eventEntry.Tag = this.Tag;
            }
            // EntityProperty names which event field becomes the entry's Entity; nothing is set
            // when it is unset or the field is absent.
            if (!string.IsNullOrEmpty(EntityProperty) && eventData[EntityProperty] != null)
            {
                eventEntry.Entity = eventData[EntityProperty].ToString();
            }
            eventEntry.AppDomainName = TextHelper.Coalesce(
                eventData["AppDomainName"] as string // optionally the app_name of wmi will be return in the wmi event
                , eventEntry.AppDomainName // previously defined in the DirectoryWatcher
                );
            eventEntry.ProcessName = TextHelper.Coalesce(
                eventData["ProcessName"] as string // optionally the process_name of wmi will be return in the wmi event
                , eventEntry.ProcessName );

            eventEntry.AppDomainName = e.NewEvent.ClassPath.ClassName;

            // define evet type
            eventEntry.EventType = MonitorEventType.WmiEvent;
            // setting the source of the WMIEvent
            eventEntry.EventId = 4;
            // putting the generic event data  in the target object
            eventEntry.TargetObject = eventData;
            // setting the origin machine name.
            eventEntry.MachineName = TextHelper.Coalesce(
                eventData["DicomItemName"] as string // optionally the item_name of wmi will be return in the wmi event
                , Velderen.Communications.Directory.Directory.NodeName // default local host.
                , eventEntry.MachineName);

            // Every flattened field, nested EventData included, is also exposed as an extended
            // property under its WMI name.
            foreach (DictionaryEntry pi in eventData)
            {
                eventEntry.ExtendedProperties.Add(pi.Key.ToString(), pi.Value);
            }

            // A configured message acts as a template for MonitorEventFormatter over the whole
            // entry. Without one, the event's own Message field is used, then the description or
            // id.
            if (!string.IsNullOrEmpty(message))
            {
                ILogFormatter formatter = new MonitorEventFormatter(message);
                // letting to customize the origin event message.
                eventEntry.Message = (formatter != null) ? formatter.Format(eventEntry) : TextHelper.Coalesce(message, this.description, this.id);
            }
            else
            {
                if (eventData["Message"] != null)
                {
                    eventEntry.Message = eventData["Message"] as string;
                }
                else
                {
                    eventEntry.Message = TextHelper.Coalesce(message, this.description, this.id);
                }
            }

            Dashboard.Instance.OnEventArrived(eventEntry, this);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

		/// <summary>
		/// Recursively copies WMI properties into EventData. Embedded objects become nested
		/// EventData, CIM DateTime strings become DateTime values, and null DateTimes are skipped.
		/// TIME_CREATED is converted from a tick count when it is a ulong; if that cast fails, the
		/// raw value is kept. A property that throws is written to the debug output and skipped, so
		/// one bad property does not lose the rest.
		/// </summary>
		private static Velderen.Monitor.Common.EventData.EventData GetWmiEventData(ManagementBaseObject wmiob)
		{
			Velderen.Monitor.Common.EventData.EventData eventData = new Velderen.Monitor.Common.EventData.EventData();
			if (wmiob != null)
			{
				foreach (PropertyData pd in wmiob.Properties)
				{
					try
					{
						if (pd.Value is ManagementBaseObject)
						{
							eventData.Add(pd.Name, GetWmiEventData(pd.Value as ManagementBaseObject));
						}
						else if (pd.Type == CimType.DateTime)
						{
							if (pd.Value != null)
							{
								DateTime dtime = ManagementDateTimeConverter.ToDateTime(pd.Value.ToString());
								eventData.Add(pd.Name, dtime);
							}
						}
						else
						{
							bool added = false;
							if (pd.Name == "TIME_CREATED")
							{
								try
								{
									eventData.Add(pd.Name, ExtractDateFromInt64((ulong)pd.Value));
									added = true;
								}
								catch { }
							}
							if (!added)
							{
								eventData.Add(pd.Name, pd.Value);
							}
						}
					}
					catch (Exception ex)
					{
						Debug.WriteLine(String.Format("WMIEventSource: Could Not Read Property {0}.", pd.Name), "Error");
						Debug.WriteLine(ex.ToString());
					}
				}
			}
			return eventData;
		}

		/// <summary>
		/// The ticks count from year 1 and are shifted by 1600 years, so 0 becomes 1 January 1601
		/// and 864000000000 (one day) becomes 2 January 1601.
		/// </summary>
		private static DateTime ExtractDateFromInt64(ulong ticks)
		{
			DateTime date = new DateTime((long)ticks);
			date = date.AddYears(1600);
			return date;
		}
	}
}
