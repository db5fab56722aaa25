/*
 * Declares three result kinds as named integer values.
 */
namespace Velderen.LORVENIA.Common.Models
{
    public enum FeResultType
    {
        /// <summary>
        /// Zero, so an unassigned field of this type reads as None.
        /// </summary>
        None = 0,
        Notification = 1,
        Export = 2
    }
}
