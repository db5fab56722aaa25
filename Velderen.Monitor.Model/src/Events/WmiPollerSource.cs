/*
 * Polls WMI with a stored ManagementObjectSearcher and reports every returned object as its own
 * monitor event. Check runs the query, flattens each object's properties into EventData and sends
 * an entry with the configured id, severity and the local node name to the Dashboard. Any failure
 * during a check is logged and that check ends.
 */
using System;
using System.Management;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Common.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Threading;

using Velderen.Communications.Directory;
using Velderen.Common.Logging;
using System.IO;

namespace Velderen.Monitor.Model.Events
{
	public class WmiPollerSource : EventSource
	{
		private ManagementObjectSearcher objectSearcher = null;

		public ManagementObjectSearcher ObjectSearcher
		{
			get { return objectSearcher; }
			set { objectSearcher = value; }
		}

		public override void  Start()
		{
			if(objectSearcher != null)
			{
				
			}
		}


		public override void  Check()
		{
			try 
			{
				// A missing searcher or a failing query throws here, and the catch below logs it.
				ManagementObjectCollection objectCollection = objectSearcher.Get ();
				// A result with zero objects sends nothing.
				if (objectCollection.Count == 0)
					return;
				foreach (ManagementObject mObj in objectCollection)
				{
					MonitorEventEntry eventEntry = new MonitorEventEntry(this.id);

                    Velderen.Monitor.Common.EventData.EventData eventData = GetWmiEventData(mObj);
			

					// Title precedence is the configured id, then the description.
					eventEntry.Title = TextHelper.Coalesce(this.id , this.description , this.description);
					
					eventEntry.TargetObject = eventData;


				    eventEntry.Severity = this.severity;
				    eventEntry.AppDomainName = "WmiCheck";
					
					eventEntry.EventType = MonitorEventType.WmiPoll;

				    // Reduces any path held in ProcessName to its file name alone.
				    eventEntry.ProcessName = Path.GetFileName(eventEntry.ProcessName);
					eventEntry.MachineName = Velderen.Communications.Directory.Directory.NodeName  ;
					Dashboard.Instance.OnEventArrived(eventEntry, this);
				}
			}
			catch(Exception exc)
			{
				Velderen.Common.Logging.Logger.WriteError(exc);
			}
		}

		/// <summary>
		/// Works like WmiEventSource's flattening: embedded objects become nested EventData, CIM
		/// DateTime strings become DateTime, and null DateTimes are skipped. TIME_CREATED gets no
		/// special handling here, and failures for one property go to the application logger before
		/// moving on.
		/// </summary>
		private static Velderen.Monitor.Common.EventData.EventData GetWmiEventData(ManagementBaseObject wmiob)
		{
			Velderen.Monitor.Common.EventData.EventData eventData = new Velderen.Monitor.Common.EventData.EventData();
			if (wmiob != null)
			{
				foreach(PropertyData pd in wmiob.Properties)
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
							eventData.Add(pd.Name, pd.Value);
						}
					}
					catch(Exception ex)
					{
					    Velderen.Common.Logging.Logger.WriteError(String.Format("WMIEventSource: Could Not Read Property {0}.", pd.Name), "Error");
					    Velderen.Common.Logging.Logger.WriteError(ex.ToString());
					}
				}
			}
			return eventData;
		}
	}
}
