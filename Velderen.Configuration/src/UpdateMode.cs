namespace Velderen.Configuration
{
    /// <summary>
    /// Specifies how often to check for updates.
    /// </summary>
    public enum UpdateMode
    {
        /// <summary>
        /// No automatic update.
        /// </summary>
        Manually = 0,

        /// <summary>
        /// Check for updates daily.
        /// </summary>
        Daily = 1,

        /// <summary>
        /// Check for updates weekly.
        /// </summary>
        Weekly = 2,

        /// <summary>
        /// Check for updates monthly.
        /// </summary>
        Monthly = 3
    }
}
