/*
 * Interchange callbacks: matching start and end events for interchange, functional group,
 * transaction and loop, a segment event, schema resolution, errors and warnings. FireWarning
 * locates a problem by segment number, tag, codes and element position. Unlike
 * IEdiEvents.FireValidationError, it carries no line or column.
 */
namespace Ibe200.Database
{
    public interface IInterchangeEvents
    {
        void FireError(int errorCode, string description);
        void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition);
        void FireResolveSchema(string transactionCode, string standardVersion);
        void FireStartInterchange(string tag, string controlNumber, string fullSegment);
        void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment);
        void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment);
        void FireStartLoop(string name);
        void FireEndLoop();
        void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment);
        void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment);
        void FireEndInterchange(string tag, string controlNumber, string fullSegment);
        void FireSegment(string tag, string name, string loop, string fullSegment);
    }
}
