namespace Velderen.Monitor.Common
{
    /// <summary>
    /// Queue of events pending for the dashboard. Nothing in the repo fills one; the dashboard
    /// only stops it when it is disposed.
    /// </summary>
    public class EventsQueue
    {
        public void Stop()
        {
        }
    }
}
