using System.Collections;

namespace Ibe200.Database
{
    /// <summary>
    /// Writes coded output in three forms: a code alone, a code with a text line, and a code with a
    /// named binary block.
    /// </summary>
    public interface IChunkWriter
    {
        void WriteCode(int code);
        void WriteLine(int code, string line);
        void WriteBlock(int code, string name, byte[] data);
    }
    /// <summary>
    /// Error and log callbacks. It does not inherit IBaseEvents, so it carries no SSL callbacks.
    /// </summary>
    public interface ILogEvents
    {
        void FireError(int errorCode, string description);
        void FireLog(string logType, byte[] logMessage);
    }
#if EDI_TRANSPORT
    /// <summary>
    /// Segment parse callbacks. Every callback carries the same id and index first, so a handler
    /// can tie open, data and close calls for one element together.
    /// </summary>
    interface ISegmentCallbacks
    {
        bool IsConnected();
        string GetCurrentState();
        void OnSegmentOpen(string id, int index, string tag, string name, string segment);
        /// <summary>
        /// The handler can set the cancel array, and the caller reads it after the call to stop
        /// processing.
        /// </summary>
        void OnSegmentData(string id, int index, string tag, string name, string segment, long offset, int length, byte[] data, bool[] cancel);
        void OnSegmentList(string id, int index, string tag, string name, string segment, string[] values);
        void OnSegmentClose(string id, int index, string tag, string name, string segment);
        void OnEnvelope(string id, DirectoryEntry entry);
        void OnTransactionStart(string id, int index, string tag, string controlNumber, string code, string segment);
        void OnTransactionEnd(string id, int index, string tag, string controlNumber, string code, string segment);
        void OnLoopStart(string id, int index, string tag, string name, string loopName, string segment);
        void OnLoopEnd(string id, int index, string tag, string name, string loopName);
        void OnGroupOpen(string id, int index, string tag, string controlNumber, string segment);
        void OnGroupClose(string id, int index, string tag, string controlNumber);
        void OnInterchangeOpen(string id, int index, string tag, string controlNumber);
        void OnInterchangeClose(string id, int index, string tag, string controlNumber, string segment);
        void OnMessageHeader(string id, int index, string tag, string controlNumber, string code, string segment);
        void OnMessageFooter(string id, int index, string tag, string controlNumber, string segment);
    }
#endif
#if EDI_TRANSPORT
    /// <summary>
    /// A byte stream combined with connection settings. The Set calls configure it and the read and
    /// write calls move data.
    /// </summary>
    interface IByteStream
    {
        bool IsReadable();
        int ReadBytes(byte[] buffer, int offset, int count);
        void WriteBytes(byte[] buffer, int offset, int count);
        /// <summary>
        /// Like WriteBytes, but also takes a target position, so data can be written at an explicit
        /// place in the stream.
        /// </summary>
        void WriteBytesAt(byte[] buffer, int offset, int count, int position);
        object GetRawValue();
        /// <summary>
        /// Separate from GetRawValue, which has no copy in its name. Callers that need to modify
        /// the result should use this one.
        /// </summary>
        object GetValueCopy();
        Hashtable GetAttributes();
        void ApplySocketOptions(IStreamOps options);
        void SetHostName(string hostName);
        void SetUserName(string userName);
        void SetSecure(bool secure);
        void SetCertificateSelector(CertificateHandle certificate);
        void SetRawValue(object value);
        void SetPort(int port);
        void SetEncodingOptions(IEncodingOptions options);
        void SetCompressed(bool compressed);
        void SetEnabled(bool enabled);
        void SetPassword(string password);
        void SetTag(object tag);
        void Flush();
        void SetDirty(bool dirty);
    }
#endif
#if EDI_TRANSPORT
    /// <summary>
    /// A file sink that can report progress. The cancel array lets the handler stop the chunked
    /// write.
    /// </summary>
    public interface IFileSink : IFileBaseSink
    {
        void SetFileName(string fileName);
        void ReportFileChunk(long offset, int length, int percent, bool[] cancel);
    }
#endif
    /// <summary>
    /// The last flag on each write tells the receiver that no further data follows for that unit.
    /// </summary>
    public interface IBlockWriter
    {
        void WriteSegment(byte[] buffer, int offset, int count, bool last);
        void WriteChunk(byte[] buffer, int offset, int count, bool last);
        void WriteRecord(byte[] buffer, int offset, int count, bool last);
        void WriteFrame(byte[] buffer, int offset, int count, bool last);
        void WriteText(string text);
    }
    /// <summary>
    /// Partner events. Reporting only, except for the flags array, which the handler can write back
    /// to.
    /// </summary>
    public interface IPartnerEvents : IBaseEvents
    {
        void ReportStatusText(int code, string text);
        void ReportNamedCode(string name, int code, string text);
        void ReportMessageCode(int code, string message);
        void ReportStatusCode(int code);
        void ReportErrorText(int code, string text);
        void ReportNamePair(string name, string value);
        void ReportTripleCode(int code, string text, string detail);
        void ReportFlagSet(string name, bool[] flags);
        void ReportRecipientInfo(string first, string second, string third, string fourth, string fifth, bool flag);
        void ReportCounter(int count);
        void ReportPathCode(string path, int code, string text);
        void ReportDataChunk(int direction, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Transfer events carrying a direction. FireTransfer also includes a percentDone value next to
    /// the byte count.
    /// </summary>
    public interface ITransferStatusEvents : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireError(int errorCode, string description);
        void FirePITrail(int direction, string message);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone);
        void FireEndTransfer(int direction);
    }
    public interface IMessageEvents2 : IBaseEvents
    {
        void ReportKeyBlob(string name, string type, byte[] data);
        void ReportCodeText(int code, string text);
        void ReportCodeDetail(int code, string text, string detail);
        void ReportTriple(string first, string second, string third);
        void ReportSixFieldRecord(string first, string second, string third, string fourth, string fifth, string sixth);
        void ReportFlagged(string name, bool[] flags);
        void ReportSignedBlock(string issuer, string serialNumber, string keyId, byte[] data);
    }
#if EDI_TRANSPORT
    /// <summary>
    /// Receive-state control. Start and Stop bracket the period in which ConsumeBytes is fed data.
    /// </summary>
    interface IReceiveState
    {
        void SetState(int state);
        void SetBlocking(bool blocking);
        void AttachSink(ISegmentSink sink);
        void Reset();
        void SetActive(bool active);
        void ConsumeBytes(byte[] buffer, int offset, int count);
        void SetLimit(int limit);
        void Start();
        void Stop();
        void SetLabel(string label);
        void SetOffset(long offset);
    }
#endif
#if EDI_TRANSPORT
    /// <summary>
    /// FTP client events. Each transfer callback carries both the local and remote file names, so
    /// concurrent transfers can be told apart.
    /// </summary>
    public interface IFtpClientEvents : IClientEventsBase
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime, bool isSymlink);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction, string localFile, string remoteFile);
        void FireError(int errorCode, string description, string localFile, string remoteFile);
        void FireStartTransfer(int direction, string localFile, string remoteFile);
        /// <summary>
        /// The cancel array lets the handler stop an FTP transfer from inside a progress callback.
        /// </summary>
        void FireTransfer(int direction, string localFile, string remoteFile, long bytesTransferred, int percentDone, byte[] text, bool[] cancel);
    }
#endif
    public interface IMessageWriter
    {
        void WriteStatus(int code, string text);
        void WriteFourFields(string first, string second, string third, string fourth);
        void WriteBinaryPart(string name, string type, string encoding, byte[] data);
        void WriteCodeAndText(int code, string text, string detail);
    }
}
