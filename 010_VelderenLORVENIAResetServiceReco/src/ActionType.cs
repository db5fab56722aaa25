namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// Underlying values 0 to 3 are compared as uint when checking for empty options.
    /// </summary>
    public enum ActionType : uint
    {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }
}
