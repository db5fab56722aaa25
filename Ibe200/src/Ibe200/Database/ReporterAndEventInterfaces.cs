using System;

namespace Ibe200.Database
{
    /// <summary>
    /// Two raw pointers and a flags value. The struct does not manage their lifetime.
    /// </summary>
    struct NativeHandleInfo
    {
        public IntPtr Handle;
        public int Flags;
        public IntPtr Cookie;
    }
    public interface IAddressReporter
    {
        void ReportAddress(int code, string address);
        void ReportAddressList(string host, string name, String[] addresses);
        void ReportHostPair(string host, string alias);
        /// <summary>
        /// The password is passed as plain text. Avoid logging this argument.
        /// </summary>
        void ReportCredentials(string host, string user, string password);
        void ReportHostPort(string host, int port);
        void ReportHost(string host);
        /// <summary>
        /// The cancel array lets the handler stop the operation while a range is being reported.
        /// </summary>
        void ReportRange(long offset, int length, int percent, bool[] cancel);
    }
    public interface IDiagnosticEvents2 : IBaseEvents
    {
        void ReportDiagnostic(int code, string text);
        void ReportNamedDiagnostic(string name, int code, string text);
        void ReportEventCode(int code, string text);
        void ReportPathName(string path, string name);
        void ReportFlag(string name, bool[] flags);
        void ReportEnvelopeState(string first, string second, string third, string fourth, string fifth, bool flag);
        void ReportLinkedCode(string name, int code, string text);
        void ReportRequestCode(int code);
        void ReportProgressSize(int direction, long bytes, int percent);
        void ReportAbort(int code);
        void ReportFailureText(int code, string text);
        void ReportFailureDetail(int code, string text, string detail);
    }
    interface ISizeReporter
    {
        void ReportSizeCount(long size, int count);
    }
    public interface IMessageReporter
    {
        void ReportMessage(int code, string message);
    }
    public interface IPartnerDirectoryEvents
    {
        void FireError(int errorCode, string description);
        void FirePartner(string orgName, string url);
        void FireProperty(string propName, string propValue);
        void FirePartnerDirectory(string partnerName, string[] partnerDirectory);
    }
    public interface IResponseSender : IBaseEvents
    {
        void SendCommand(string command);
        void SendFourFieldCommand(string first, string second, string third, string fourth);
        void SendFlaggedCommand(string command, string argument, bool flag);
        void ReportPartnerCode(int code, string text);
        void ReportPartnerText(int code, string text);
        void ReportPartnerCount(int count);
        void ReportResponse(int code, string text);
        void ReportResponseText(string name, string text);
        void ReportResponseEnvelope(string first, string second, string third, string fourth, string fifth, bool flag);
        void ReportResponseCode(int code);
        void ReportResponseNamed(string name, int code, string text);
        void ReportResponseDetail(int code, string text, string detail);
        void ReportResponseChunk(int direction, long offset, int length, byte[] data);
    }
    public interface ISocketEvents2 : IBaseEvents
    {
        void ReportSocketCode(int code, string text);
        void ReportSocketNamed(string name, int code, string text);
        void SendSocketBlock(byte[] data, bool last);
        void ReportSocketText(int code, string text);
        void ReportSocketNotice(int code, string text);
        void CloseSocket();
    }
#if EDI_TRANSPORT
    interface INodeFactory : IResolver, IWriterBase, IByteSource
    {
        BigDecimalText CreateNode();
    }
#endif
    /// <summary>
    /// Inherits IBaseEvents both directly and through ITransferStatusEvents. C# merges these into
    /// one set of SSL callbacks.
    /// </summary>
    public interface ISessionListEvents : ITransferStatusEvents, IBaseEvents
    {
        void ReportSessionList(string directory, string pattern, string[] names);
        void ReportSessionName(string name);
        void ReportSessionSize(long size, int percent);
    }
    public interface ISslEvents
    {
        void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string connectionId, string message);
        /// <summary>
        /// The store type, store, password and subject are single-element style arrays that the
        /// handler fills in to choose a certificate for this connection.
        /// </summary>
        void FireSSLConnectionRequest(string connectionId, string supportedCipherSuites, string supportedSignatureAlgs, int[] certStoreType, string[] certStore, string[] certPassword, string[] certSubject);
    }
    public interface IPeerEvents : IBaseEvents
    {
        void ReportPeerCode(int code, string text);
        void ReportPeerNamed(string name, int code, string text);
        void ReportPeerText(int code, string text);
        void ReportPeerPair(string name, string value);
        void ReportPeerFlags(string name, bool[] flags);
        void ReportPeerEnvelope(string first, string second, string third, string fourth, string fifth, bool flag);
        void ReportPeerDetail(string name, int code, string text);
        void ReportPeerTriple(int code, string text, string detail);
        void ReportPeerCount(int count);
        void ReportPeerChunk(int direction, long offset, int length, byte[] data);
        void ReportPeerStatus(int status);
        void ReportPeerMessage(int code, string message);
        void ReportPeerPath(string source, string destination);
        /// <summary>
        /// Nine positional string fields follow the code. Implementations must keep this order.
        /// </summary>
        void ReportPeerRecord(int code, string first, string second, string third, string fourth, string fifth, string sixth, string seventh, string eighth, string ninth);
    }
    public interface IRecordReporter
    {
        void ReportRecordCode(int code, string text);
    }
}
