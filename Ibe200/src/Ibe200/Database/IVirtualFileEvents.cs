/*
 * Declares a progress reporter and the per-file transfer callbacks of IVirtualFileEvents. These
 * have the same parameter lists as the matching IConnectionEvents2 callbacks, minus the leading
 * connectionId.
 */
namespace Ibe200.Database
{
    public interface IProgressReporter2
    {
        void ReportProgressText(int code, string text);
        void ReportProgressCount(long count, int percent);
    }
    public interface IVirtualFileEvents : IBaseEvents
    {
        void FireEndResponse(string virtualFileName, string virtualFileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int direction);
        void FireError(int errorCode, string description);
        void FireEndTransfer(int direction, string localFile, string virtualFileName, string virtualFileDateTime, string destination, string originator, int reasonCode, string reasonText, long fileSize, string fileHash, bool[] sendEndResp);
        /// <summary>
        /// localFile is a string array, so the handler can write the local path for the transfer
        /// into it.
        /// </summary>
        void FireStartTransfer(int direction, string[] localFile, string virtualFileName, string virtualFileDateTime, string destination, string originator);
        void FireCertificateReceived(string certFileName, int certExchangeType);
        void FireTransfer(int direction, string localFile, string virtualFileName, string virtualFileDateTime, string destination, string originator, long bytesTransferred, byte[] text);
        /// <summary>
        /// Five output arrays let the handler accept or refuse the file, choose the file name and
        /// whether to overwrite, and return an error code and text.
        /// </summary>
        void FireAcceptFile(string virtualFileName, string dateTimeStamp, string destination, string originator, bool[] accept, string[] filename, bool[] overwrite, int[] errorCode, string[] errorDescription);
        void FirePITrail(int direction, byte[] data, int commandId, string commandDescription);
    }
}
