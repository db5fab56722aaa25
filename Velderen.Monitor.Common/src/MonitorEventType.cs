namespace Velderen.Monitor.Common
{
    /// <summary>
    /// Kind of source an event comes from.
    /// </summary>
    public enum MonitorEventType
    {
        Info,
        Custom,
        WmiEvent,
        WmiPoll,
        PerformanceCounter,
        Database,
        ScriptEventSourceAlert
    }

    /// <summary>
    /// Further event kinds, cast to MonitorEventType by the sources that raise them.
    /// </summary>
    public static class MonitorEventTypes
    {
        public const int ScriptedDBCheckError = 7;
        public const int OracleDB = 8;
    }
}
