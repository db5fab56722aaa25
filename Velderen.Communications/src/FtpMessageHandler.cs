/*
 * Delivers messages and files to a remote FTP server through an IFTPClient wrapper. Send
 * serializes a single message into memory, uploads it, then waits on the remote file before
 * closing. SendFile sets up the client from the binding's timeouts and flags, then retries login
 * and upload as a whole. A zip file can be expanded first, with each entry sent separately. Upload
 * and HandleZipFile use the client held in the ftpClient field, so they only work after SendFile
 * or Send has created and logged it in. Failures are logged, raised as a management
 * instrumentation event, and rethrown.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Compilation;
using System.Management.Instrumentation;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Common.FileSystem;
using Velderen.Common.Helpers;

using nsoftware.IPWorks;

using Logger = Velderen.Common.Logging.Logger;

namespace Velderen.Communications
{
    internal class FtpMessageHandler : IMessageHandler, IDisposable
    {
        /// <summary>
        /// Replaced on every Send and SendFile call; the private helpers below use whichever client
        /// the current call created.
        /// </summary>
        private IFTPClient ftpClient;

        private Node node = null;

        /// <summary>
        /// Shared by all instances and filled once by the static constructor, so changing it
        /// affects every handler.
        /// </summary>
        private static HandlerCapabilites _capabilities;
        static FtpMessageHandler()
        {
            _capabilities = new HandlerCapabilites();
            _capabilities.MaxMessageSize = Int64.MaxValue;
            _capabilities.CanSendFiles = true;
        }

        #region IMessageHandler Members
        public bool Send(Binding binding, IMessage message)
        {
            // With no file name, a random GUID name with a .bin suffix is used; otherwise only the
            // last path segment is kept, so any local directory is never sent as part of the
            // remote name.
            if (string.IsNullOrEmpty(message.FileName))
            {
                //Used for generic file binding
                message.FileName = String.Format("{0}.bin", Guid.NewGuid());
            }
            else
            {
                FileInfo fi = new FileInfo(message.FileName);
                message.FileName = fi.Name;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                IFormatter formatter = new BinaryFormatter();
                // WrapMessage sends the whole serialized IMessage. Otherwise a byte[] body is
                // written as is, and any other body type is binary-serialized on its own.
                if (binding.WrapMessage)
                {
                    formatter.Serialize(stream, message);
                }
                else
                {
                    byte[] bytes = message.Body as byte[];
                    if (bytes == null)
                    {
                        formatter.Serialize(stream, message.Body);
                    }
                    else
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                // Rewinds the stream so the upload reads from the first byte rather than from the
                // end left by writing.
                stream.Seek(0, SeekOrigin.Begin);

                // The IP address wins when set; the host name is only the fallback for a null
                // address.
                string server = binding.EndPoint.Node.IPAddress ?? binding.EndPoint.Node.HostName;
                string path = binding.Address;
                ftpClient = new FTPClientnsoftware(server, path, binding.Username, binding.Password, binding.Port, binding.ListenTimeout, null);
                if (binding.Protocol.ToLower() == "ftpascii") ftpClient.LocalBinaryMode = false;


                try
                {
                    ftpClient.Login();
                    Logger.WriteInfo("Connected to FTP server");
                    ftpClient.Upload(stream, message.FileName);
                }
                catch (Exception ex)
                {
                    // Close errors are ignored so that the original upload exception is the one
                    // reported and rethrown.
                    try { ftpClient.Close(); } catch { }
                    SendExceptionEvent(ex, String.Format("FTP Error: {0}", ex));
                    throw;
                }
            }

            // Runs after the memory stream is disposed but while the client is still logged in. An
            // ApplicationException from the wait is swallowed and Send still reports success;
            // Close runs in every case.
            try
            {
                ftpClient.WaitForDeletion(message.FileName, 30, 2000);
            }
            catch (ApplicationException)
            {
                return true;
            }
            finally
            {
                ftpClient.Close();
            }

            return true;
        }

        public void Listen(Binding binding)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IMessage Receive(Binding binding, int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Initialize(NameValueCollection config)
        {

        }

        public event MessageReceivedEventHandler MessageReceived;
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }
        #endregion

        #region IMessageHandler Members

        public bool SendFile(Binding binding, DicomAddress destnode, string file, string filename)
        {
            // The local path is kept for reading; filename is only the remote name and may be
            // rewritten below.
            FileInfo fi = new FileInfo(file);
            if (binding.PreProcess)
            {
                // Renaming needs PreProcess and both patterns set. An empty computed name leaves
                // the given name unchanged.
                if (!string.IsNullOrEmpty(binding.FileNamePattern) && !string.IsNullOrEmpty(binding.RenamePattern))
                {
                    string fileNameNormalized = FileSystemHelper.ComputeFileNameOnPattern(filename, binding.FileNamePattern, binding.RenamePattern);
                    if (!string.IsNullOrEmpty(fileNameNormalized))
                    {
                        filename = fileNameNormalized;
                    }
                }
            }

            // With no remote name supplied, the local file's own name is used.
            string remoteFileName = string.IsNullOrEmpty(filename) ? fi.Name : filename;
            string server = binding.EndPoint.Node.IPAddress ?? binding.EndPoint.Node.HostName;
            string destFolder = binding.UploadPath;
            int destPort = binding.Port;
            int destTimeout;
            // Binding timeouts are in seconds and converted to milliseconds; for example 30
            // becomes 30000. Zero or negative values fall back to 600000 ms, and socket and
            // transfer timeouts fall back to 1200000 ms.
            if (binding.ListenTimeout > 0)
                destTimeout = binding.ListenTimeout * 1000;  // timeout in ms   
            else destTimeout = 600000;
            ftpClient = new FTPClientnsoftware(server, destFolder, binding.Username, binding.Password, destPort, destTimeout, null);
            if (binding.UseSSL)
                ftpClient.LocalUseSSL = binding.UseSSL;
            else ftpClient.LocalUseSSL = false;
            if (binding.SocketTimeout > 0)
                ftpClient.LocalSocketTimeout = binding.SocketTimeout * 1000;  // timeout in ms   
            else ftpClient.LocalSocketTimeout = 1200000;
            if (binding.TransferTimeout > 0)
                ftpClient.LocalTransferTimeout = binding.TransferTimeout * 1000;  // timeout in ms   
            else ftpClient.LocalTransferTimeout = 1200000;
            if (binding.PassiveMode)
                ftpClient.LocalPassiveMode = binding.PassiveMode;
            else ftpClient.LocalPassiveMode = false;
            if (binding.Protocol.ToLower() == "ftpascii") ftpClient.LocalBinaryMode = false;

            // At least one attempt is made even when Retry is zero or negative. Login runs again
            // on each attempt, because a failed attempt closes the client.
            int retry = Math.Max(binding.Retry, 1);
            // A successful attempt sets retry to -1 to leave the loop. With Retry 3, failures log
            // "try 1 of 3" and "try 2 of 3", each followed by a Delay-second pause. The third
            // failure finds retry equal to 1 and rethrows.
            while (retry > 0)
            {
                try
                {
                    ftpClient.Login();
                    Logger.WriteInfo("Connected to FTP server");
                    // The .zip test is on the remote name, which may differ from the local file
                    // after pattern renaming. The local file is what gets decompressed.
                    if (binding.DecompressZipFiles && Path.GetExtension(remoteFileName).Equals(".zip", StringComparison.OrdinalIgnoreCase))
                    {
                        HandleZipFile(file, binding);
                    }
                    else
                        Upload(binding, file, remoteFileName);

                    ftpClient.Close();
                    retry = -1;
                }
                catch (Exception ex)
                {
                    try { ftpClient.Close(); } catch { }
                    string errMessage = String.Format("try {0} of {1} - FTP Error: {2}", binding.Retry - retry + 1, binding.Retry, ex);
                    SendExceptionEvent(ex, errMessage);

                    if (retry > 1)
                    {
                        LogEntry log = new LogEntry();
                        log.Message = errMessage;
                        log.Categories.Add("Trace");
                        log.Severity = System.Diagnostics.TraceEventType.Warning;
                        log.ExtendedProperties.Add("Filename", file);
                        log.ExtendedProperties.Add("RemotePath", remoteFileName);
                        Logger.Write(log);
                        --retry;
                        //Adds delay between retries
                        if (binding.Delay > 0) System.Threading.Thread.Sleep(binding.Delay * 1000);
                    }
                    else throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Expands the archive into a temporary directory and uploads each extracted file under its
        /// own file name, using the transfer rules of Upload. The directory is disposed when the
        /// loop ends or when an upload throws.
        /// </summary>
        private void HandleZipFile(string zipFile, Binding binding)
        {
            using (TempDirectory tempDir = new TempDirectory())
            {
                string[] decompressedFiles = ZipFileHelper.DecompressWithObFileSupport(zipFile, tempDir.DirectoryPath, FileAction.Overwrite);
                foreach (string decompressedFile in decompressedFiles)
                {
                    Upload(binding, decompressedFile, Path.GetFileName(decompressedFile));
                }
            }
        }

        #endregion
        #region IMessageHandler Members

        public Velderen.Communications.HandlerCapabilites Capabilities
        {
            get { return _capabilities; }
        }

        #endregion

        #region IMessageHandler Members

        public Node Node
        {
            get
            {
                return node;
            }
            set
            {
                node = value;
            }
        }

        #endregion

        /// <summary>
        /// Upload single file
        /// </summary>
        /// <param name="binding">Binding</param>
        /// <param name="localFilePath">Local file path (POSIX notation)</param>
        /// <param name="remoteName">Remote name</param>
        private void Upload(Binding binding, string localFilePath, string remoteName)
        {
            // Uploads one local file. It can choose a non-clashing remote name first, and it can
            // upload under a .tmp name and then rename, so a reader never sees a partly written
            // file under the final name.
            string temporaryFileName = null;
            bool skipTempFileExtension = binding.SkipTempExtension;
            FileInfo srcFile = new FileInfo(localFilePath);
            // Fails before any remote work if the local file is missing.
            if (!srcFile.Exists)
            {
                throw new ApplicationException("Impossibile trovare il file temporaneo " + localFilePath);
            }
            //Check for existing file, in this case transfer file will be renamed without overwrite
            if (binding.FileAction == FileAction.Rename)
            {
                // For FileAction.Rename, lists remote files sharing the base name with any
                // extension. If the exact name is already taken, the wrapper computes a new name
                // from that list. A listing failure is logged and stops the upload.
                string[] filesWithSameNameNoExtension;
                try
                {
                    string remoteFileNameNoExt = ftpClient.GetFileNameNoExtension(remoteName);
                    filesWithSameNameNoExtension = ftpClient.GetFileList(remoteFileNameNoExt + ".*");
                }
                catch (Exception e)
                {
                    Logger.WriteInfo("Error retrieving files in folder on remote server: " + e.Message);
                    throw;
                }
                if (filesWithSameNameNoExtension != null)
                {
                    if (ftpClient.CheckFileNameInList(filesWithSameNameNoExtension, remoteName))
                    {
                        string newName = ftpClient.ComputeFileNameForRename(filesWithSameNameNoExtension, remoteName);
                        remoteName = newName;
                    }
                }
            }
            try
            {
                Logger.WriteInfo("Starting uploading file " + remoteName + " on FTP server...");
                // AddOnly always uploads straight to the final name, overriding SkipTempExtension.
                if (binding.FileAction == FileAction.AddOnly) skipTempFileExtension = true; //Transfer file *.pkg, *.complete...
                if (!skipTempFileExtension)
                {
                    temporaryFileName = remoteName + ".tmp";
                    ftpClient.Upload(srcFile.FullName, temporaryFileName, binding.FileAction);
                }
                else ftpClient.Upload(srcFile.FullName, remoteName, binding.FileAction);

                if (!skipTempFileExtension)
                {
                    // Up to four rename passes with 5-second pauses between them. After each
                    // rename, listing the final name must return an entry. An empty list counts as
                    // a failed pass; on the fourth it throws. Any exception from renaming or
                    // listing lands in the outer catch. That catch retries while rename_attempt is
                    // below 3 and rethrows after that.
                    int rename_attempt = 0;
                    // These full paths only appear in the error log text; the rename itself uses
                    // names relative to the client's folder.
                    String sourceFileComplete = binding.UploadPath + "/" + temporaryFileName;
                    String destFileComplete = binding.UploadPath + "/" + remoteName;
                    while (rename_attempt < 4)
                    {
                        try
                        {
                            ftpClient.RenameRemoteFile(temporaryFileName, remoteName);
                            try
                            {
                                // An exception from the listing is logged and rethrown here, so it
                                // is counted as a rename failure by the catch below.
                                string[] entries = ftpClient.GetFileList(remoteName);
                                if (entries.GetLength(0) == 0)
                                {
                                    Logger.WriteInfo("File rename did not succeed. Rename is retried");
                                    System.Threading.Thread.Sleep(5000);
                                    rename_attempt++;
                                    if (rename_attempt < 4)
                                        continue;
                                    throw new ApplicationException("File rename did not succeed: " + remoteName);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.WriteInfo("Error connecting to FTP server " + e.Message);
                                throw;
                            }
                            break;
                        }
                        catch (Exception e)
                        {
                            Logger.WriteError(string.Format("Cannot rename files {0} to {1} - Retry {2} of 3\r\n{3}", sourceFileComplete, destFileComplete, rename_attempt, e));
                            if (rename_attempt < 3)
                            {
                                System.Threading.Thread.Sleep(5000);
                                rename_attempt++;
                            }
                            else throw;
                        }
                    }
                }
                Logger.WriteInfo("Completed uploading file " + remoteName + " to FTP server.");
            }
            catch (Exception e)
            {
                // Logs the local file name with the cause, then rethrows, so SendFile's retry loop
                // sees the failure.
                string message = "Error uploading file " + srcFile.Name + " to FTP server: " + e.Message + ".";
                Logger.WriteError(message);
                throw e;
            }
        }

        /// <summary>
        /// Reports a failure three ways: it writes the message and the full exception to the error
        /// log, fires a management instrumentation event of type Error carrying the message, and
        /// writes the message again at info level.
        /// </summary>
        private void SendExceptionEvent(Exception ex, string message)
        {
            CommunicationEvent ev = new CommunicationEvent();

            Velderen.Common.Logging.Logger.WriteError(message);
            Velderen.Common.Logging.Logger.WriteError(ex);
            ev.Message = message;
            ev.TraceEventType = System.Diagnostics.TraceEventType.Error;
            InstrumentationUtils.FireManagementInstrumentation(ev);
            Velderen.Common.Logging.Logger.WriteInfo(ev.Message);
        }
    }
}
