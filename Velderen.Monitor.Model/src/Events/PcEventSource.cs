/*
 * Reports performance counter readings as averaged monitor events. Sample adds one counter reading
 * to a running sum and count. SendEvent adds one more reading, divides the sum by the count,
 * clears both and passes a MonitorEventEntry to the Dashboard. Start takes one sample and Check
 * sends. With an Interval of 0, every Sample sends immediately. Stop clears the running totals.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using Velderen.Common.Collections;
using Velderen.Communications.Directory;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using Velderen.Monitor.Common.Logging.Formatters;
using Velderen.Monitor.Common.Utilities;

namespace Velderen.Monitor.Model.Events
{
	public class PcEventSource : EventSource
	{
		private PerformanceCounter performanceCounter;
		/// <summary>
		/// The running sum and the sample count form a pair: both are reset together in SendEvent
		/// and Stop.
		/// </summary>
		private float accumulator = 0;
		private int totalSamples = 0;

		public PcEventSource()
		{
			Message = "Performance counter value: {0}";
		}

		internal PerformanceCounter PerformanceCounter
		{
			set { performanceCounter = value; }
		}

		public override void Start()
		{
			Sample();
		}

		public override void Stop()
		{
			totalSamples = 0;
			accumulator = 0;
		}

		public override void Check()
		{
			SendEvent();
		}

		public void Sample()
		{
			PerformanceCounterData pcData = GetPerformanceCounterData(performanceCounter);
			totalSamples++;
			// Example: readings of 10 and 20 leave accumulator 30 and totalSamples 2 until the
			// next SendEvent.
			accumulator += pcData.CurrentValue;
			if (Interval == 0)
			{
				SendEvent();
			}
		}

		public void SendEvent()
		{
			PerformanceCounterData pcData = GetPerformanceCounterData(performanceCounter);
			totalSamples++;
			accumulator += pcData.CurrentValue;

			if (pcData.Machine == "portal-node.example")
			{
				Velderen.Common.Logging.Logger.WriteInfo("portal-node.example: acc:{0}\tsmp:{1}", accumulator, totalSamples);
			}

			// totalSamples is at least 1 here because it was just incremented, so this division
			// never divides by zero. Example: readings 10 and 20 plus 30 read here give 60 / 3 =
			// 20.
			pcData.CurrentValue = accumulator / totalSamples;
			totalSamples = 0;
			accumulator = 0;


			MonitorEventEntry eventEntry = new MonitorEventEntry(id);
			eventEntry.TimeStamp = DateTime.Now;
			// The directory node name is preferred; the counter's own machine name is used only
			// when the node name is empty.
			eventEntry.MachineName = TextHelper.Coalesce(Velderen.Communications.Directory.Directory.NodeName, pcData.Machine);
			// The averaged value fills the {0} placeholder of the configured message.
			eventEntry.Message = string.Format(this.message, pcData.CurrentValue);
			eventEntry.Severity = severity;
			eventEntry.AppDomainName = pcData.CategoryName;
			eventEntry.EventType = MonitorEventType.PerformanceCounter;
			eventEntry.Title = pcData.CounterName;
			eventEntry.TargetObject = EventHelper.GetEventData(pcData);
			eventEntry.ExtendedProperties.Add("Event Information:", pcData.ToString());

			Dashboard.Instance.OnEventArrived(eventEntry ,this);
		}

		/// <summary>
		/// A null counter yields a data object with nothing filled in. The machine name "." is
		/// replaced by the local machine name so that events carry a real host.
		/// </summary>
		private static PerformanceCounterData GetPerformanceCounterData(PerformanceCounter pc)
		{
			PerformanceCounterData pcd = new PerformanceCounterData();
			if (pc != null)
			{
				if (String.Compare(pc.MachineName, ".") == 0)
					pcd.Machine = Environment.MachineName;
				else
					pcd.Machine = pc.MachineName;
				pcd.CategoryName = pc.CategoryName;
				pcd.CounterName = pc.CounterName;
				pcd.PreviousValue = pcd.CurrentValue;
				pcd.CurrentValue = pc.NextValue();
			}
			return pcd;
		}

	}
}
