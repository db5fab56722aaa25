/*
 * An IRecordSink that ignores every detail of a reported error and only counts the calls;
 * NodeCursor creates a fresh one per trial validation so the count covers that one check.
 */
namespace Ibe200.Database
{
	internal class ErrorCounter : IRecordSink
	{
		private int errorCount;
		public ErrorCounter()
		{
			errorCount = 0;
		}
        public void ReportError(int code, string message, int position, string segment, string element, string errorCode, string value, int component, int line, int offset)
        {
            errorCount++;
        }
		public int GetErrorCount()
		{
			return errorCount;
		}
	}
}
