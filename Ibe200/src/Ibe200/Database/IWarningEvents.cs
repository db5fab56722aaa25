/*
 * Warning, output and error callbacks; FireWarning carries segment and element location but,
 * unlike IInterchangeEvents, no technical error code.
 */
namespace Ibe200.Database
{
    public interface IWarningEvents
    {
        void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition);
        void FireOutput(byte[] outputData);
        void FireError(int errorCode, string description);
    }
}
