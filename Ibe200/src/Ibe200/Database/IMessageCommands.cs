/*
 * Callbacks built on IClientEventsBase for command replies, raw data in and out, directory
 * entries, and one callback per file operation: open, path resolution, transfer, close, rename,
 * attribute get and set, directory create, remove and list, file remove and write, and links.
 * Apart from OnError, OnConnectionStatus and OnDisconnected, each member names its connection by
 * connectionId. The file-operation callbacks from OnFileOpen onward also carry an int handle.
 */
namespace Ibe200.Database
{
    public interface IMessageCommands : IClientEventsBase
    {
        void OnError(int errorCode, string description);
        void OnConnectionStatus(string connectionEvent, int statusCode, string description);
        void OnDisconnected(int statusCode, string description);
        void OnCommand(string connectionId, int commandId, string command, string arguments, string reply);
        void OnDataIn(string connectionId, byte[] data);
        void OnDataOut(string connectionId, byte[] data);
        void OnDirEntry(string connectionId, string entry, string fileName, bool isDirectory, long fileSize, string fileTime, bool isLast);
        void OnFileOpen(string connectionId, int handle, string path, string mode, string attributes);
        /// <summary>
        /// realPath is an array the handler can fill, which gives the caller a resolved path back.
        /// </summary>
        void OnResolvePath(string connectionId, int handle, string path, string relativeTo, string control, string[] realPath);
        /// <summary>
        /// The handler can set cancel; bytesTransferred is a long, so large files fit.
        /// </summary>
        void OnTransfer(string connectionId, int handle, string path, string remoteFile, string localFile, long bytesTransferred, int percentDone, byte[] data, bool[] cancel);
        /// <summary>
        /// Reports an int statusCode, while the other file-operation callbacks report status as a
        /// string.
        /// </summary>
        void OnFileClose(string connectionId, int handle, string path, int statusCode);
        void OnRename(string connectionId, int handle, string path, string newPath, string flags, string status);
        void OnSetAttributes(string connectionId, int handle, string path, string attributes, string flags, string status);
        void OnGetAttributes(string connectionId, int handle, string path, string attributes, string flags, string status);
        void OnDirCreate(string connectionId, int handle, string path, string attributes, string status);
        void OnDirRemove(string connectionId, int handle, string path, string attributes, string status);
        void OnFileRemove(string connectionId, int handle, string path, string status);
        void OnDirList(string connectionId, int handle, string path, string status);
        void OnFileWrite(string connectionId, int handle, string path, string data, string status);
        void OnLink(string connectionId, int handle, string linkPath, string targetPath, string flags, string status);
        void OnReadLink(string connectionId, int handle, string path, string target, string status);
    }
}
