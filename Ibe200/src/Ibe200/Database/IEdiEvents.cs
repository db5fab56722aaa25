/*
 * Structural callbacks for an interchange: matching start and end events for interchange,
 * functional group, transaction and loop, one event per segment, plus schema resolution, errors
 * and validation errors. End events for groups and transactions also carry an int count.
 */
namespace Ibe200.Database
{
    public interface IEdiEvents
    {
        void FireResolveSchema(string transactionCode, string standardVersion);
        void FireStartInterchange(string tag, string controlNumber, string fullSegment);
        void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment);
        void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment);
        void FireStartLoop(string name);
        /// <summary>
        /// Carries no name, so a listener that needs the loop name must remember it from
        /// FireStartLoop.
        /// </summary>
        void FireEndLoop();
        void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment);
        void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment);
        void FireEndInterchange(string tag, string controlNumber, string fullSegment);
        void FireSegment(string tag, string name, string loopName, string fullSegment);
        void FireError(int errorCode, string description);
        /// <summary>
        /// Locates a problem by segment number and tag, three code strings, element position, line
        /// and column.
        /// </summary>
        void FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column);
    }
}
