/*
 * Declares two interfaces over IBaseEvents: one reports remote file status, metadata and payload
 * chunks, and the other moves raw bytes through a stream.
 */
namespace Ibe200.Database
{
    public interface ISftpResponder : IBaseEvents
    {
        void ReportRemoteStatus(string path, int code, string text);
        void ReportRangeAck(string path, long offset, long length, bool accepted);
        void ReportFileMetadata(long id, string name, string longName, string owner, string group, string permissions, long size, long modified, string type);
        void ReportSizeName(long size, string name);
        void ReportPathPair(string source, string destination);
        void ReportErrorCode(int code, string text);
        void ReportResultCode(int code);
        /// <summary>
        /// last marks the final chunk of a payload, and offset and length place the chunk within
        /// it.
        /// </summary>
        void ReportPayloadChunk(int direction, long offset, int length, byte[] data, bool last);
        void ReportEndCode(int code);
        void ReportNoticeText(int code, string text);
    }
    public interface IBufferedStream : IBaseEvents
    {
        void ReceiveBytes(byte[] buffer, int offset, int count);
        void SendBytes(byte[] buffer, int offset, int count);
        void CloseStream();
        void OpenStream();
        void ReportLineCode(int code, string line);
        /// <summary>
        /// accept is an array, so the handler can write a reply into it.
        /// </summary>
        void ReportPayloadWithName(byte[] data, string name, string type, string encoding, bool[] accept);
    }
}
