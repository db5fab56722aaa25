/*
 * Log and validation-error callbacks.
 */
namespace Ibe200.Database
{
    public interface IReplyEvents
    {
        void OnLog(string logType, string message);
        /// <summary>
        /// Segment number, element position, line and column are strings here, whereas IEdiEvents
        /// passes them as ints.
        /// </summary>
        void OnValidationError(int errorCode, string message, string segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, string elementPosition, string line, string column);
    }
}
