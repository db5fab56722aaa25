using System;
using System.Diagnostics;
using System.Management.Instrumentation;
using System.Reflection;

using Velderen.Common.Logging;
using Velderen.Common.Reflection;

[assembly: Instrumented("root/Velderen")]

namespace Velderen.Common.Instrumentation
{
    /// <summary>
    /// Raises the WMI events of the product. Mono has no WMI (firing throws
    /// NotImplementedException there), so on Mono each event is written to the log instead.
    /// </summary>
    public static class InstrumentationUtils
    {
        /// <summary>
        /// Thread slot holding the ThreadData of a worker thread; allocated by the first worker.
        /// </summary>
        public static LocalDataStoreSlot dataSlot;

        private static readonly bool wmiAvailable = Type.GetType("Mono.Runtime") == null;

        public static void FireManagementInstrumentation(BaseEvent wmiEvent)
        {
            if (wmiAvailable)
                wmiEvent.Fire();
            else
                LogEvent(wmiEvent);
        }

        /// <summary>
        /// Fires the event and logs, rather than throws, any failure.
        /// </summary>
        public static void TryFire(BaseEvent wmiEvent)
        {
            try
            {
                FireManagementInstrumentation(wmiEvent);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex, "Unable to fire event {0}", wmiEvent.GetType().Name);
            }
        }

        /// <summary>
        /// Registers the WMI schema of the assembly holding the type.
        /// </summary>
        public static void Install(Type type)
        {
            if (wmiAvailable)
                System.Management.Instrumentation.Instrumentation.RegisterAssembly(type.Assembly);
            else
                Logger.WriteWarning("WMI is not available here: events of {0} are written to the log.", type.Assembly.GetName().Name);
        }

        private static void LogEvent(BaseEvent wmiEvent)
        {
            TraceEventType severity = TraceEventType.Information;
            PropertyInfo property = wmiEvent.GetType().GetProperty("TraceEventType");
            if (property != null)
                severity = (TraceEventType)property.GetValue(wmiEvent, null);

            string text = "WMI event " + ObjectDumper3.Dump(wmiEvent);
            if (severity == TraceEventType.Critical || severity == TraceEventType.Error)
                Logger.WriteError(text);
            else if (severity == TraceEventType.Warning)
                Logger.WriteWarning(text);
            else
                Logger.WriteInfo(text);
        }
    }

    /// <summary>
    /// Instance form of InstrumentationUtils, for code that holds an IInstrumentationUtils.
    /// </summary>
    public class InstrumentationUtilsProxy : IInstrumentationUtils
    {
        public void FireManagementInstrumentation(BaseEvent wmiEvent)
        {
            InstrumentationUtils.FireManagementInstrumentation(wmiEvent);
        }

        public void TryFire(BaseEvent wmiEvent)
        {
            InstrumentationUtils.TryFire(wmiEvent);
        }

        public void Install(Type type)
        {
            InstrumentationUtils.Install(type);
        }
    }
}
