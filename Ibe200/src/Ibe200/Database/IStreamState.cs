/*
 * Internal state surface for a stream processor: log level and logging, a long position beside int
 * start and end positions, progress reporting, option flags and input settings. The three progress
 * methods each take a cancel array the handler can set, so callers can read that request after the
 * call returns.
 */
using Core;

namespace Ibe200.Database
{
    internal interface IStreamState
    {
        int GetLogLevel();
        void LogMessage(string message, int level);
        long GetPosition();
        void SetPosition(long position);
        int GetStartPosition();
        void SetStartPosition(int position);
        int GetEndPosition();
        void SetEndPosition(int position);
        void UpdateProgress(long bytesProcessed, int segmentCount, int transactionCount, int groupCount, int percentDone, bool[] cancel);
        void ReportProgress(int current, int total, bool[] cancel);
        void ReportPosition(long position, int percentDone, bool[] cancel);
        bool GetReadFromProgressEvent();
        bool GetWriteToProgressEvent();
        void SetIncludeComments(bool value);
        bool GetIncludeComments();
        bool GetSecureValidation();
        void SetSecureValidation(bool value);
        void SetInputFile(string fileName);
        string GetInputXml();
        void SetInputXml(string xml);
    }
}
