/*
 * Scheduler action that uploads every local file matching a mask to an SFTP server over one login,
 * then optionally moves each uploaded file into a backup folder. FireAction copies settings from
 * the action context into the properties, builds the client from them and calls Upload, so the
 * client reflects the current context. Upload picks one file action for the whole run and resolves
 * remote name clashes when extensions are to be added. It stops at the first failure; every
 * failure is logged, raised as an instrumentation event and rethrown to the scheduler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management.Instrumentation;
using Velderen.Common.FileSystem;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Communications;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "SFTPUploadAction", Name = "DATUM SFTP Upload Action")]
    public class SFTPUploadAction : IActionHandler
    {
        #region Constants
        private const string AUTHENTICATION_TYPE_PASSWORD = "Password";
        private const string AUTHENTICATION_TYPE_CERTIFICATE = "Certificato";
        private const char FILE_EXTENSION_SEPARATOR = '.';
        #endregion

        [ActionProperty]
        public string Hostname { get; set; }
        [ActionProperty]
        public string Username { get; set; }
        [ActionProperty]
        public string TipoAutenticazione { get; set; }
        [ActionProperty]
        public string Certificato { get; set; }
        [ActionProperty]
        public string Password { get; set; }
        [ActionProperty]
        public string LocalPath { get; set; }
        [ActionProperty]
        public string RemotePath { get; set; }
        [ActionProperty]
        public string LocalMask { get; set; }
        [ActionProperty]
        public int Port { get; set; }
        [ActionProperty]
        public bool AddExtension { get; set; }
        [ActionProperty]
        public bool AppendToExisting { get; set; }
        [ActionProperty]
        public bool Sposta { get; set; }
        [ActionProperty]
        public string MovePath { get; set; }
        [ActionProperty]
        public bool MoveWithDate { get; set; }

        internal IInstrumentationUtils instrumentationUtils;

        private ISFTPClient sftpClient;
        private string taskName = string.Empty;
        public SFTPUploadAction()
        {
            instrumentationUtils = new InstrumentationUtilsProxy();
        }
        /// <summary>
        /// A context value that is present and non-null overrides the property; otherwise the
        /// property keeps its current value, except AddExtension, which falls back to true. Port
        /// and the boolean flags go through int.Parse and bool.Parse, so text such as "yes" throws
        /// FormatException. That happens before Upload starts, so no instrumentation event is
        /// raised.
        /// </summary>
        public void FireAction(ActionContext context)
        {
            Logger.WriteInfo(string.Format("Starting task DATUM SFTP Upload Action"));

            if (context.Properties.ContainsKey("Hostname") && context.Properties["Hostname"] != null)
                Hostname = context.Properties["Hostname"].ToString();
            if (context.Properties.ContainsKey("Username") && context.Properties["Username"] != null)
                Username = context.Properties["Username"].ToString();
            if (context.Properties.ContainsKey("TipoAutenticazione") && context.Properties["TipoAutenticazione"] != null)
                TipoAutenticazione = context.Properties["TipoAutenticazione"].ToString();
            if (context.Properties.ContainsKey("Certificato") && context.Properties["Certificato"] != null)
                Certificato = context.Properties["Certificato"].ToString();
            if (context.Properties.ContainsKey("Password") && context.Properties["Password"] != null)
                Password = context.Properties["Password"].ToString();
            if (context.Properties.ContainsKey("LocalPath") && context.Properties["LocalPath"] != null)
                LocalPath = context.Properties["LocalPath"].ToString();
            if (context.Properties.ContainsKey("RemotePath") && context.Properties["RemotePath"] != null)
                RemotePath = context.Properties["RemotePath"].ToString();
            if (context.Properties.ContainsKey("LocalMask") && context.Properties["LocalMask"] != null)
                LocalMask = context.Properties["LocalMask"].ToString();
            if (context.Properties.ContainsKey("Port") && context.Properties["Port"] != null)
                Port = int.Parse(context.Properties["Port"].ToString());
            // Because of this default, AppendToExisting only takes effect when the context sets
            // AddExtension to false explicitly.
            if (context.Properties.ContainsKey("AddExtension") && context.Properties["AddExtension"] != null)
                AddExtension = bool.Parse(context.Properties["AddExtension"].ToString());
            else
                AddExtension = true;
            if (context.Properties.ContainsKey("AppendToExisting") && context.Properties["AppendToExisting"] != null)
                AppendToExisting = bool.Parse(context.Properties["AppendToExisting"].ToString());
            if (context.Properties.ContainsKey("Sposta") && context.Properties["Sposta"] != null)
                Sposta = bool.Parse(context.Properties["Sposta"].ToString());
            if (context.Properties.ContainsKey("MovePath") && context.Properties["MovePath"] != null)
                MovePath = context.Properties["MovePath"].ToString();
            if (context.Properties.ContainsKey("MoveWithDate") && context.Properties["MoveWithDate"] != null)
                MoveWithDate = bool.Parse(context.Properties["MoveWithDate"].ToString());
            if (context.Properties.ContainsKey("DatumTaskName") && context.Properties["DatumTaskName"] != null)
                taskName = context.Properties["DatumTaskName"].ToString();

            Logger.WriteInfo("Loading Parameters completed");
            // The client is rebuilt on every firing from the values just loaded, and Upload relies
            // on this field being set.
            sftpClient = new SFTPClientnsoftware(Hostname,
                                                        Username,
                                                        Password,
                                                        RemotePath,
                                                        Port,
                                                        TipoAutenticazione,
                                                        10000,
                                                        Certificato,
                                                        AddExtension,
                                                        AppendToExisting,
                                                        null);
            Upload();
        }
        private void Upload()
        {
            try
            {
                // AddExtension takes priority over AppendToExisting, and Move is used only when
                // both are false. For example, AddExtension true with AppendToExisting true still
                // yields AddExtension.
                FileAction fileAction = FileAction.Move;
                if (AddExtension)
                    fileAction = FileAction.AddExtension;
                else if (AppendToExisting)
                    fileAction = FileAction.AppendToExisting;

                // A missing or unreadable LocalPath throws here and is reported by the outer
                // catch. With no matching files, the server is never contacted.
                string[] localFiles = Directory.GetFiles(LocalPath, LocalMask);
                if (localFiles != null && localFiles.Length > 0)
                {
                    Logger.WriteInfo($"Found {localFiles.Length} files to upload on SFTP server");

                    try
                    {
                        // A login failure is reported here and again by the outer catch, so it
                        // produces two error events.
                        sftpClient.Login();
                        Logger.WriteInfo("Connected to SFTP server");
                    }
                    catch (Exception ex)
                    {
                        string message = "Error connecting to SFTP server: " + ex.Message;
                        Logger.WriteError(message);
                        SendExceptionEvent(new Exception(message), message);
                        throw;
                    }

                    // The first failing file ends the whole run: later files are not attempted and
                    // the Close step below is skipped. Each nested catch logs, raises its event
                    // and rethrows to the next level.
                    foreach (string localFile in localFiles)
                    {
                        FileInfo localFileInfo = new FileInfo(localFile);
                        string fileName = localFileInfo.Name;
                        try
                        {
                            Logger.WriteInfo("Starting uploading file " + fileName + " to SFTP server...");
                            // In AddExtension mode the server is searched for files with the same
                            // base name and any extension. If the exact name is among them,
                            // ComputeFileNameForRename supplies the upload name instead. For
                            // example, uploading a.xml when a.xml already exists remotely sends it
                            // under the name that method returns.
                            if (fileAction == FileAction.AddExtension)
                            {
                                string[] listFiles;
                                try
                                {
                                    string fileNameNoExtension = sftpClient.GetFileNameNoExtension(fileName);
                                    listFiles = sftpClient.GetFileList(fileNameNoExtension + ".*");
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteError("Error retrieving files in folder on remote server: " + ex.Message);
                                    throw;
                                }
                                if (listFiles != null)
                                {

                                    if (sftpClient.CheckFileNameInList(listFiles, fileName))
                                    {
                                        string newFileName = sftpClient.ComputeFileNameForRename(listFiles, fileName);
                                        // From here on, fileName holds the remote name, which
                                        // drives the log line and the dated backup name.
                                        fileName = newFileName;
                                    }
                                }
                            }
                            sftpClient.Upload(localFileInfo.FullName, fileName, fileAction);
                            Logger.WriteInfo("Completed uploading file " + fileName + " to SFTP server.");

                            // Moving happens only after the upload call returns, so a file is not
                            // moved away before it has been sent.
                            if (Sposta)
                            {
                                try
                                {
                                    // Without MoveWithDate the file keeps its local name under
                                    // MovePath, and FileSystemHelper.MoveFile receives the
                                    // AddExtension action for a clash.
                                    if (!MoveWithDate)
                                        FileSystemHelper.MoveFile(localFile, Path.Combine(MovePath, localFileInfo.Name), FileAction.AddExtension);
                                    else
                                    {
                                        // The dated name is built from the remote name: a.xml
                                        // becomes a_ followed by the 17-digit timestamp and .xml.
                                        // MovePath is combined onto the local file's own
                                        // directory, so a relative MovePath resolves next to the
                                        // source and a rooted one is used as given.
                                        var nomeFile = System.IO.Path.GetFileNameWithoutExtension(fileName);
                                        var extension = System.IO.Path.GetExtension(fileName);
                                        var nomeFileModificato = nomeFile + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + extension;
                                        System.IO.File.Move(localFile, System.IO.Path.Combine(System.IO.Path.GetDirectoryName(localFileInfo.FullName), MovePath, nomeFileModificato));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed move is reported three times, by this catch, the
                                    // per-file catch and the outer catch, even though the upload
                                    // itself succeeded.
                                    string message = "Error moving file " + localFileInfo.Name + " to backup folder: " + ex.Message + ".";
                                    Logger.WriteError(message);
                                    SendExceptionEvent(ex, message);
                                    throw;

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string message = "Error uploading file " + localFileInfo.Name + " to SFTP server: " + ex.Message + ".";
                            Logger.WriteError(message);
                            SendExceptionEvent(ex, message);
                            throw;
                        }
                    }
                    try
                    {
                        // Reached only when every file was uploaded and moved. A close failure is
                        // still reported and rethrown after all uploads have completed.
                        sftpClient.Close();
                        Logger.WriteInfo("Disconnected from SFTP server");
                    }
                    catch (Exception ex)
                    {
                        string message = "Error closing connection to SFTP server " + ex.Message;
                        Logger.WriteError(message);
                        SendExceptionEvent(ex, message);
                        throw;
                    }
                }
                else
                    Logger.WriteInfo("No file to upload.");
            }
            catch (Exception ex)
            {
                string message = "Error uploading files to SFTP server: " + ex.Message + ".";
                Logger.WriteError(message);
                SendExceptionEvent(ex, message);
                throw;
            }
        }

        /// <summary>
        /// Logs the message and the exception, raises a CommunicationEvent of type Error through
        /// InstrumentationUtils, then logs the message again. Callers have usually logged it once
        /// already.
        /// </summary>
        private void SendExceptionEvent(Exception ex, string message)
        {
            CommunicationEvent communicationEvent = new CommunicationEvent();
            Logger.WriteError(message);
            Logger.WriteError(ex);
            communicationEvent.Message = message;
            communicationEvent.TraceEventType = TraceEventType.Error;
            InstrumentationUtils.FireManagementInstrumentation(communicationEvent);
            Logger.WriteError(communicationEvent.Message);
        }
    }
}
