namespace AgentsDashboard.EventAggregator
{
    /// <summary>
    /// 002's callers name the aggregator here; it hands them 001's single instance, so their messages
    /// reach the same subscribers.
    /// </summary>
    public static class EventAggregator
    {
        public static AgentManager.BLL.EventAggregator.EventAggregator GetInstance()
        {
            return AgentManager.BLL.EventAggregator.EventAggregator.GetInstance();
        }
    }
}
