using Velderen.Common.FileSystem;

namespace Velderen.Communications
{
    /// <summary>
    /// SFTP client contract, as SftpMessageHandler and the SFTP task actions use it.
    /// </summary>
    public interface ISFTPClient
    {
        void Login();
        void Close();
        string[] GetFileList(string mask);
        void Download(string remFileName, string locFileName);
        /// <summary>
        /// fileAction carries the binding's overwrite, rename or add-only choice through to the
        /// transfer.
        /// </summary>
        void Upload(string localFilePath, string remoteName, FileAction fileAction);
        void DeleteRemoteFile(string fileName);
        void RenameRemoteFile(string oldFileName, string newFileName);
        bool FileExists(string remoteName);
        /// <summary>
        /// existingFiles is a listing the caller already holds, such as the result of GetFileList.
        /// </summary>
        bool CheckFileNameInList(string[] existingFiles, string fileName);
        string ComputeFileNameForRename(string[] existingFiles, string destFileName);
        string GetFileNameNoExtension(string remoteName);
    }
}
