/*
 * Contract for a file-transfer client. It covers write-only connection options, login, directory
 * changes, listing, four Download overloads, two Upload overloads, remote delete and rename, a
 * wait for a file's deletion, and close. Its helpers take a listing and compute names from it,
 * such as checking whether a name is present or choosing a name for a rename.
 */
using System.IO;
using Velderen.Common.Logging;

namespace Velderen.Communications
{
    public interface IFTPClient
    {
        /// <summary>
        /// The Local* options can only be set, so callers cannot read back the values they set.
        /// </summary>
        bool LocalUseSSL { set; }
        bool LocalPassiveMode { set; }
        int LocalSocketTimeout { set; }
        int LocalTransferTimeout { set; }
        bool LocalBinaryMode { set; }

        bool LocalUseListDirectoryLong { set; }
        string[] GetFileList(string mask);
        void Upload(Stream ms, string locFileName);
        long GetFileSize(string fileName);
        bool CheckFileNameInList(string[] existingFiles, string fileName);
        string ComputeFileNameForRename(string[] existingFiles, string destFileName);
        string GetFileNameNoExtension(string remoteName);
		void Login();
		void SetBinaryMode(bool mode);
		void SetOverwrite(bool mode);
		void Download(string remFileName);
		void Download(string remFileName, bool resume);
		void Download(string remFileName, string locFileName, bool resume);
        void Download(string remFileName, string locFileName, bool resume, bool binary);
        void Upload(string localFilePath, string remoteName, Velderen.Common.FileSystem.FileAction fileAction);
        void DeleteRemoteFile(string fileName);
        void RenameRemoteFile(string oldFileName, string newFileName);
        
        void MkDir(string dirName);
        void RmDir(string dirName);
        void ChDir(string dirName);
        void Close();
        void WaitForDeletion(string fileName, int timeout, int sleep);
    }
}
