namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// The service manager's SC_ACTION_TYPE values (SC_ACTION_NONE 0 to SC_ACTION_RUN_COMMAND 3).
    /// </summary>
    public enum ActionType : uint
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }
}
