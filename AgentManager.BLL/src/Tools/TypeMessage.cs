namespace AgentManager.BLL.Tools
{
    /// <summary>
    /// Kind of an AddLogMessage.
    /// </summary>
    public enum TypeMessage
    {
        Information,
        Error
    }
}
