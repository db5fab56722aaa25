namespace AgentManager.BLL.ViewModels
{
    /// <summary>
    /// State of an agent row; NotCompleted until it is filled from disk.
    /// </summary>
    public enum StatusAgent
    {
        NotCompleted
    }
}
