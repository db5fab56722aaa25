/*
 * Wraps an IPWorks SFTP client so callers can list, download, upload, rename and delete files and
 * manage directories on one remote host. The full constructor stores the connection settings,
 * creates the client and hooks its host-key and directory-listing events. Each public operation
 * logs in on demand when the client is not connected, and Login in turn changes into RemotePath.
 * Most operations set the shared client's RemoteFile, LocalFile or Overwrite properties before
 * calling the library method, so calls on one instance share state. Library errors are logged with
 * the task label and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velderen.Common.Logging;
using nsoftware.IPWorksSFTP;
using System.Configuration;
using Velderen.Common.FileSystem;
using Velderen.Licence;

namespace Velderen.Communications
{
    public class SFTPClientnsoftware : ISFTPClient
    {
        public string RemoteHost
        {
            get;
            set;
        }

        public string RemoteUser
        {
            get;
            set;
        }

        public string RemotePass
        {
            get;
            set;
        }

        public string RemoteCertificato
        {
            get;
            set;
        }

        public string RemotePath
        {
            get;
            set;
        }

        public string RemoteTipoAuth
        {
            get;
            set;
        }

        public bool RemoteAddExtension
        {
            get;
            set;
        }

        public bool RemoteAppendToExisting
        {
            get;
            set;
        }

        /// <summary>
        /// The standard SSH port; the full constructor keeps it when it is passed 0.
        /// </summary>
        public int RemotePort
        {
            get;
            set;
        }=22;

        /// <summary>
        /// Copied to the client's Timeout in Login; the full constructor keeps this value when it
        /// is passed 0.
        /// </summary>
        public int RemoteTimeOut
        {
            get;
            set;
        }=10000;

        private const char FILE_EXTENSION_SEPARATOR = '.';
        private const string AUTHENTICATION_TYPE_PASSWORD = "Password";
        private const string AUTHENTICATION_TYPE_CERTIFICATE = "Certificato";
        /// <summary>
        /// Name of the appSettings key holding the expected server host-key fingerprint, read in
        /// ClientSFTPOnSSHServerAuthentication.
        /// </summary>
        private const string HOST_KEY_FINGERPRINT_SETTING = "SFTPHostKeyFingerprint";
        /// <summary>
        /// Suffix added to log messages; it stays empty when no task name is given.
        /// </summary>
        private string logTask = "";
        private string taskName = string.Empty;
        /// <summary>
        /// Filled by ClientSFTPOnDirList while ListDirectory runs, and cleared at the start of each
        /// GetFileList call.
        /// </summary>
        private List<string> listFile = new List<string>();
        private string logMsg;
        private static int BLOCK_SIZE = 512;
        private string[] listFileread;
        /// <summary>
        /// One library client used by every operation; the RemoteFile, LocalFile and Overwrite
        /// values set by one call remain set for the next.
        /// </summary>
        private Sftp clientsftp;

        public SFTPClientnsoftware()
        {
            RemotePort = 22;
            RemoteTimeOut = 10000;
        }

        public SFTPClientnsoftware(string remotehost, string remoteuser, string remotepass, string remotepath,
            int remoteport, string remotetipoauth, int remotetimeout, string remoteCertificato,
            bool remoteAddExtension, bool remoteAppendToExisting, string taskName = null)
        {
            // Null or empty strings and zero numbers leave the property at its default (null, 22
            // or 10000), so this constructor cannot set the port or timeout to 0. The two flags
            // are always copied, and the password is not written to the log.
            if (!String.IsNullOrEmpty(remotehost))
            {
                RemoteHost = remotehost;
            }
            if (!String.IsNullOrEmpty(remoteuser))
            {
                RemoteUser = remoteuser;
            }
            if (!String.IsNullOrEmpty(remotepass))
            {
                RemotePass = remotepass;
            }
            if (!String.IsNullOrEmpty(remotepath))
            {
                RemotePath = remotepath;
            }
            if (!String.IsNullOrEmpty(remotetipoauth))
            {
                RemoteTipoAuth = remotetipoauth;
            }
            if (remoteport !=
            0)
            {
                RemotePort = remoteport;
            }
            if (remotetimeout !=
            0)
            {
                RemoteTimeOut = remotetimeout;
            }
            if (taskName != null)
            {
                this.taskName = taskName;
                this.logTask = "Task [" + taskName + "].";
            }
            this.RemoteAppendToExisting = remoteAppendToExisting;
            this.RemoteAddExtension = remoteAddExtension;
            Logger.WriteInfo(String.Format("SFTP object created with the following parameters: RemoteHost: [{0}],RemoteUser: [{1}], RemotePort: [{2}], RemoteTipoAuth: [{3}], Task [{4}]", new object[]{
                RemoteHost, RemoteUser, RemotePort, RemoteTipoAuth, taskName}));
            // Only this constructor creates the client and subscribes the event handlers that the
            // operations rely on.
            this.clientsftp = new Sftp();
            this.clientsftp.RuntimeLicense = nSoftwareLicence.GetnSoftwareLicenceIPWorksSFTP();
            this.clientsftp.OnSSHServerAuthentication += new Sftp.OnSSHServerAuthenticationHandler(this.ClientSFTPOnSSHServerAuthentication);
            this.clientsftp.OnDirList += new Sftp.OnDirListHandler(this.ClientSFTPOnDirList);
        }
        private void ClientSFTPOnDirList(object sender, SftpDirListEventArgs e)
        {
            // Directory entries are skipped, so GetFileList returns only the names of
            // non-directory entries.
            if (e.IsDir)
            {
            }
            else
            {
                this.listFile.Add(e.FileName);
            }
        }

        private void ClientSFTPOnSSHServerAuthentication(object sender, SftpSSHServerAuthenticationEventArgs e)
        {
            string expectedFingerprint = ConfigurationManager.AppSettings[HOST_KEY_FINGERPRINT_SETTING];
            // When the setting is missing or empty, Accept keeps the value the library gave it.
            // Otherwise the server is accepted only if its fingerprint equals the trimmed setting,
            // ignoring case.
            if (string.IsNullOrEmpty(expectedFingerprint))
            {
                return;
            }
            e.Accept = string.Equals(expectedFingerprint.Trim(), e.Fingerprint, StringComparison.OrdinalIgnoreCase);
        }

        private void ClientSFTPOnSSHStatus(object sender, SftpSSHStatusEventArgs e)
        {
        }

        public string[] GetFileList(string mask)
        {
            this.logMsg = "Start request the list file to the server. " + this.logTask;
            Logger.WriteInfo(this.logMsg);
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            // The mask is passed through RemoteFile as the listing filter. ListDirectory raises
            // OnDirList once for each entry, and those events fill listFile.
            this.clientsftp.RemoteFile = mask;
            // Cleared first because the event handler only ever appends.
            this.listFile.Clear();
            try
            {
                this.clientsftp.ListDirectory();
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Error in the request the list file to the server: Error {0} {1}. {2}", ex.Code, ex.Message, this.logTask);
                Logger.WriteError(this.logMsg);
                // On a library error nothing is returned; an IOException carrying only the library
                // message is thrown instead.
                throw new IOException(ex.Message);
            }
            this.listFileread = this.listFile.ToArray();
            this.logMsg = string.Format("List of files received from the server. [{0}] files for [{1}]. {2}", this.listFileread.GetLength(0), mask, this.logTask);
            Logger.WriteInfo(this.logMsg);
            this.logMsg = "End of file list request to the server. " + this.logTask;
            Logger.WriteInfo(this.logMsg);
            return this.listFileread;
        }

        //required to initialize the object sftp. Once it is called, the user is directed to the directory specified in "RemotePath" variable.
        public void Login()
        {
            // The authentication mode is chosen by an exact, case-sensitive match on
            // RemoteTipoAuth. "Password" sets password mode, "Certificato" throws before
            // connecting, and any other value logs on without setting a mode or password.
            this.logMsg = "Start Login to the Server. " + this.logTask;
            Logger.WriteInfo(this.logMsg);
            this.clientsftp.SSHUser = this.RemoteUser;
            this.clientsftp.Timeout = this.RemoteTimeOut;
            if (this.RemoteTipoAuth == AUTHENTICATION_TYPE_PASSWORD)
            {
                this.clientsftp.SSHAuthMode = SftpSSHAuthModes.amPassword;
                this.clientsftp.SSHPassword = this.RemotePass;
            }
            else
            {
                if (this.RemoteTipoAuth == AUTHENTICATION_TYPE_CERTIFICATE)
                {
                    throw new NotSupportedException("Certificate authentication is not supported.");
                }
            }
            try
            {
                // A logon failure is logged with its code and rethrown as an IOException.
                this.clientsftp.SSHLogon(this.RemoteHost, this.RemotePort);
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Couldn't connect to remote server. {0} Error {1} {2}.", this.logTask, ex.Code, ex.Message);
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
            this.logMsg = "Connect to remote server: [" + this.RemoteHost + "]:[" + this.RemotePort.ToString() + "]. " + this.logTask;
            Logger.WriteInfo(this.logMsg);
            // ChDir finds the client connected after SSHLogon, so it does not call Login again.
            // RemotePath must be non-null because ChDir calls Equals on it, and "." keeps the
            // server's starting directory.
            this.ChDir(this.RemotePath);
        }


        /// <summary>
        /// Download remote file with the same name
        /// </summary>
        public void Download(string remFileName)
        {
            // The empty local name makes the two-argument overload reuse the remote name as the
            // local path.
            Download(remFileName, "");
        }

        /// <summary>
        /// Download remote file
        /// </summary>
        public void Download(string remFileName, string locFileName)
        {
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            this.clientsftp.RemoteFile = remFileName;
            // locFileName must not be null, since Equals is called on it.
            if(locFileName.Equals(""))
            {
                locFileName = remFileName;
            }
            bool existsLocFile = File.Exists(locFileName);
            // Overwrite is set so the library replaces any file already at LocalFile.
            this.clientsftp.Overwrite = true;
            string downloadFileName;
            // When the local file already exists, RemoteAddExtension wins and the download goes
            // under a fresh name from FileSystemHelper. Otherwise RemoteAppendToExisting sends it
            // to a random name in the current directory, and failing both the existing file is
            // overwritten. Example: a.txt exists, AddExtension is false and Append is true, so the
            // data lands in a random file that is then appended to a.txt.
            if (existsLocFile && this.RemoteAddExtension)
            {
                downloadFileName = FileSystemHelper.ComputeFileNameForRename(locFileName);
                this.logMsg = "Existing [" + locFileName + "] File, new file name generated [" + downloadFileName + "]. " + this.logTask;
                Logger.WriteInfo(this.logMsg);
            }
            else if (existsLocFile && this.RemoteAppendToExisting)
            {
                downloadFileName = Path.GetRandomFileName();
            }
            else
            {
                downloadFileName = locFileName;
            }
            this.clientsftp.LocalFile = downloadFileName;
            try
            {
                this.clientsftp.Download();
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Error in download: [{0}]. {1} Error {2} {3}.", new object[]
                {
                    remFileName,
                    this.logTask,
                    ex.Code,
                    ex.Message
                });
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
            this.logMsg = "Download [" + remFileName + "] in [" + downloadFileName + "]. " + this.logTask;
            Logger.WriteInfo(this.logMsg);
            // The append runs only after a successful download. A failure to delete the temporary
            // file is logged and not thrown.
            if (existsLocFile && this.RemoteAppendToExisting)
            {
                FileSystemHelper.AppendToFile(downloadFileName, locFileName);
                this.logMsg = "Append contents of [" + remFileName + "] to [" + locFileName + "]. " + this.logTask;
                Logger.WriteInfo(this.logMsg);
                if (File.Exists(downloadFileName))
                {
                    try
                    {
                        File.Delete(downloadFileName);
                    }
                    catch (Exception ex)
                    {
                        this.logMsg = "Error deleting temporary file [" + downloadFileName + "] - Error " + ex.Message + ". " + this.logTask;
                        Logger.WriteError(this.logMsg);
                    }
                    this.logMsg = "Deleted temporary file [" + downloadFileName + "]. " + this.logTask;
                    Logger.WriteInfo(this.logMsg);
                }
            }
        }

        /// <summary>
        /// Delete file 
        /// </summary>
        public void DeleteRemoteFile(string fileName)
        {
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            try
            {
                // The name goes straight to DeleteFile; RemoteFile is left unchanged here.
                clientsftp.DeleteFile(fileName);
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Error in Delete File: [{0}]. {1} Error {2} {3}.", new object[]
                {
                    fileName,
                    this.logTask,
                    ex.Code,
                    ex.Message
                });
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
        }

        /// <summary>
        /// Rename file
        /// </summary>
        public void RenameRemoteFile(string oldFileName, string newFileName)
        {
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            // RemoteFile first points at the target name so that CheckFileExists tests it. An
            // existing target is deleted before renaming, so the rename replaces it.
            this.clientsftp.RemoteFile = newFileName;
            if (this.clientsftp.CheckFileExists())
            {
                try
                {
                    clientsftp.DeleteFile(newFileName);
                }
                catch (IPWorksSFTPException ex)
                {
                    this.logMsg = string.Format("Error in Delete File: [{0}]. {1} Error {2} {3}.", new object[]
                    {
                        newFileName,
                        this.logTask,
                        ex.Code,
                        ex.Message
                    });
                    Logger.WriteError(this.logMsg);
                    throw new IOException(ex.Message);
                }
            }
            // RemoteFile must be reset to the source name before RenameFile, which acts on the
            // file named by RemoteFile.
            this.clientsftp.RemoteFile = oldFileName;
            try
            {
                clientsftp.RenameFile(newFileName);
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Error in Rename Remote File: [{0}]. {1} Error {2} {3}.", new object[]
                {
                    oldFileName,
                    this.logTask,
                    ex.Code,
                    ex.Message
                });
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
        }

        /// <summary>
        /// Create new directory on the server
        /// </summary>
        public void MkDir(string dirName)
        {
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            try
            {
                clientsftp.MakeDirectory(dirName);
            }
            catch (IPWorksSFTPException ex)
            {
                // The directory name goes into the log, and the error is rethrown as an
                // IOException.
                this.logMsg = string.Format("Error in MkDir: [{0}]. {1} Error {2} {3}.", new object[]
                {
                    dirName,
                    this.logTask,
                    ex.Code,
                    ex.Message
                });
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
        }
        
        /// <summary>
        /// Remove directory on the server 
        /// </summary>
        public void RmDir(string dirName)
        {
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            try
            {
                clientsftp.RemoveDirectory(dirName);
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Error in rmDir: [{0}]. {1} Error {2} {3}.", new object[]
                {
                    dirName,
                    this.logTask,
                    ex.Code,
                    ex.Message
                });
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
        }

        //Go to the directory [dirName] (Login passes [RemotePath]), unless it is ".".
        public void ChDir(string dirName)
        {
            // For "." the method returns without connecting or logging.
            if(dirName.Equals("."))
            { }
            else { 
                if (!this.clientsftp.Connected)
                {
                    this.Login();
                }
                try
                {
                    clientsftp.ChangeRemotePath(dirName);
                }
                catch (IPWorksSFTPException ex)
                {
                    this.logMsg = string.Format("Error in ChDir: [{0}]. {1} Error {2} {3}.", new object[]
                    {
                        dirName,
                        this.logTask,
                        ex.Code,
                        ex.Message
                    });
                    Logger.WriteError(this.logMsg);
                    throw new IOException(ex.Message);
                }
                this.logMsg = "Current directory is " + dirName + ". " + this.logTask;
                Logger.WriteInfo(this.logMsg);
            }
        }

        /// <summary>
        /// file exists
        /// </summary>
        public bool FileExists(string remoteName)
        {
            if (!this.clientsftp.Connected)
            {
                this.Login();
            }
            try
            {
                // Sets the shared RemoteFile as a side effect; Upload, Download and
                // RenameRemoteFile set it again before they use it.
                this.clientsftp.RemoteFile = remoteName;
                if (clientsftp.CheckFileExists())
                    return true;
                else
                    return false;
            }
            catch (IPWorksSFTPException ex)
            {
                this.logMsg = string.Format("Error in verify existing file: [{0}]. {1} Error {2} {3}.", new object[]
                {
                    remoteName,
                    this.logTask,
                    ex.Code,
                    ex.Message
                });
                Logger.WriteError(this.logMsg);
                throw new IOException(ex.Message);
            }
        }

        /// <summary>
        /// Check in an array if exist specific file name
        /// </summary>
        public bool CheckFileNameInList(string[] existingFiles, string fileName)
        {
            // Both sides are lowercased with the invariant culture, so "A.TXT" matches "a.txt"; an
            // empty array gives false.
            for (int i = 0; i <= existingFiles.Length - 1; i++)
            {
                if (existingFiles[i].ToLowerInvariant() == fileName.ToLowerInvariant())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Check the file that exists already and add the extension .000 to the name.If also exists an extension exists incremented of 1
        /// </summary>
        public string ComputeFileNameForRename(string[] existingFiles, string destFileName)
        {
            int val = 0;
            int numOfDigits = 3;
            string newFileName = destFileName;
            string nameNoExtension = destFileName;
            // The base name is cut at the first dot, so "a.b.txt" gives "a" and the candidates
            // look like "a.000".
            if (destFileName.Contains("."))
                nameNoExtension = destFileName.Substring(0, destFileName.IndexOf('.'));

            // Example: with existing files {"a.txt","a.000"} and destFileName "a.txt", the outer
            // loop sets maxValue to 999. The inner loop tries "a.000" (taken), then "a.001"
            // (free), and stops with val at 2. The outer check then finds "a.001" free and returns
            // it. A name that is not in the list at the start comes back unchanged.
            while (CheckFileNameInList(existingFiles, destFileName))
            {
                StringBuilder s = new StringBuilder();
                for (int i = 0; i < numOfDigits; i++)
                {
                    s.Append('9');
                }
                var maxValue = Int32.Parse(s.ToString());
                while (CheckFileNameInList(existingFiles, destFileName) && !(val > maxValue))
                {
                    string savePad = val.ToString().PadLeft(numOfDigits, '0');
                    newFileName = nameNoExtension + FILE_EXTENSION_SEPARATOR + savePad;
                    destFileName = newFileName;
                    val = val + 1;
                }
                // If all 1000 three-digit suffixes are taken, val is 1000 when the inner loop
                // stops. The next pass widens to four digits and continues from "a.1000" up to
                // 9999.
                numOfDigits = numOfDigits + 1;
            }
            return newFileName;
        }

        public string GetFileNameNoExtension(string remoteName)
        {
            string clipedName = remoteName;
            int lastIndexOfDot = remoteName.LastIndexOf(FILE_EXTENSION_SEPARATOR);

            // Unlike ComputeFileNameForRename, this cuts at the last dot, so "a.b.txt" gives
            // "a.b". A dot at position 0 is ignored, so ".profile" and "noext" come back whole.
            if (lastIndexOfDot > 0)
                clipedName = remoteName.Substring(0, lastIndexOfDot);
            return clipedName;
        }

        /// <summary>
        /// Upload file
        /// </summary>
        public void Upload(string localFilePath, string remoteName, FileAction fileAction)
        {
            string debugMsg = string.Format("fileAction: {0} (SFTPClientnSoftware.Upload)", fileAction);
            Logger.WriteInfo(debugMsg);

            if (!this.clientsftp.Connected)
            {
                this.Login();
            }

            clientsftp.LocalFile = localFilePath;
            clientsftp.RemoteFile = remoteName;

            // Append adds the local file's content to the end of the remote file, and any other
            // FileAction overwrites it. Here library errors are rethrown as IPWorksSFTPException,
            // not wrapped in IOException.
            if (fileAction == FileAction.Append)
            {
                try
                {
                    debugMsg = "Append clientsftp.LocalFile " + localFilePath + ", clientsftp.RemoteFile " + remoteName + " (SFTPClientnSoftware.Upload)";
                    Logger.WriteInfo(debugMsg);

                    clientsftp.Append();
                }
                catch (IPWorksSFTPException ex)
                {
                    this.logMsg = string.Format("Error append files in folder on remote server. {0} Error {1} {2}.", this.logTask, ex.Code, ex.Message);
                    Logger.WriteError(this.logMsg);
                    throw;
                }
            }
            else
            {
                try
                {
                    debugMsg = "Overwrite clientsftp.LocalFile " + localFilePath + ", clientsftp.RemoteFile " + remoteName + " (SFTPClientnSoftware.Upload)";
                    Logger.WriteInfo(debugMsg);
                    this.clientsftp.Overwrite = true;
                    this.clientsftp.Upload();
                }
                catch (IPWorksSFTPException ex)
                {
                    this.logMsg = string.Format("Error upload files in folder on remote server. {0} Error {1} {2}.", this.logTask, ex.Code, ex.Message);
                    Logger.WriteError(this.logMsg);
                    throw;
                }
            }
        }


        public void Close()
        {
            // Logs off without checking Connected. Later operations call Login again whenever the
            // client reports it is not connected.
            this.clientsftp.SSHLogoff();
            this.logMsg = "Closing... " + this.logTask;
            Logger.WriteInfo(this.logMsg);
        }
    }
}
