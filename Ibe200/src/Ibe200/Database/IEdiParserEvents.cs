namespace Ibe200.Database
{
    /// <summary>
    /// Directory listing events. Unlike IFtpClientEvents.FireDirList, the listing callback here has
    /// no symlink flag.
    /// </summary>
    public interface IDirListEvents : IBaseEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FirePITrail(int direction, string message);
        void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
        void FireLog(string logType, byte[] logMessage);
    }
#if EDI_TRANSPORT
    interface ICertificateProcessor
    {
        /// <summary>
        /// The result array receives a value that the caller reads after the call returns.
        /// </summary>
        void ProcessBatch(string store, int type, string[] names, string[] values, int[] result);
        void ProcessCertificates(string store, bool machine, int type, ICertificateStore certificates, int[] result);
        void ProcessStore(string store, bool machine, ICertificateStore certificates, int[] result);
        void ProcessStoreEntries(string store, ICertificateStore certificates, int[] result);
        void ProcessIds(string store, int[] result);
        void ProcessNames(string store, string[] names, int[] result);
        void ProcessNamedStore(string store, string[] names, ICertificateStore certificates, int[] result);
        void ProcessWindow(string store, int start, int count, ICertificateStore certificates, string[] names, int[] result);
        void ProcessCodes(string store, int[] result);
        /// <summary>
        /// Returns an int and also writes into the result array. Callers may need to check both.
        /// </summary>
        int ComputeDigest(string algorithm, long offset, int length, byte[] data, int[] result);
        void SignBlock(string key, byte[] data, long length, int[] result);
        void VerifyBlock(string key, string signature, int flags, int[] result);
        void ProcessLimits(string store, int[] result);
        void ApplyProfile(SftpPacket packet, bool enable);
    }
#endif
    /// <summary>
    /// SSL callbacks shared by the client event interfaces. Setting accept to true in
    /// FireSSLServerAuthentication is how a handler answers the authentication.
    /// </summary>
    public interface IBaseEvents
    {
        void FireSSLStatus(string message);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
    }
    public interface IEdiParserEvents
    {
        void FireError(int errorCode, string description);
        /// <summary>
        /// Carries the segment number, the tag, the element position and three separate error
        /// codes, so one warning can locate a fault down to the element.
        /// </summary>
        void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition);
        void FireResolveSchema(string transactionCode, string standardVersion);
        /// <summary>
        /// The Start and End callbacks are raised in nesting order: interchange, functional group,
        /// transaction, loop. Each End closes the most recent matching Start.
        /// </summary>
        void FireStartInterchange(string tag, string controlNumber, string fullSegment);
        void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment);
        void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment);
        void FireStartLoop(string name);
        void FireEndLoop();
        /// <summary>
        /// count is the number reported for the closed transaction or group, given with the closing
        /// segment.
        /// </summary>
        void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment);
        void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment);
        void FireEndInterchange(string tag, string controlNumber, string fullSegment);
        void FireSegment(string tag, string name, string loopName, string fullSegment);
    }
}
