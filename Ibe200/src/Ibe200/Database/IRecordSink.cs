/*
 * Internal validation-error receiver that locates a problem by segment, codes, element position,
 * line and column.
 */
namespace Ibe200.Database
{
    internal interface IRecordSink
    {
        void ReportError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column);
    }
}
