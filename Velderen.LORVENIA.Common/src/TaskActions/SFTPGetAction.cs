/*
 * Downloads files from an SFTP server into a local folder as a scheduled action, then moves or
 * deletes each remote copy. FireAction copies settings from the action context into the public
 * properties and builds one SFTP client from them. It then logs in, lists the remote names
 * matching FileName, and downloads each name under OutPath. After each download it renames the
 * remote file (optionally with a timestamp and into MovePath) when Sposta is true, or deletes it
 * otherwise. Failures at login, listing and close fire an error event through instrumentationUtils
 * and stop the action; each per-file failure also stops the run, through SendExceptionEvent.
 * IsInsideFolder checks every local target path before any download is attempted.
 */
using System;
using System.IO;
using System.Management.Instrumentation;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using System.Collections.Generic;
using System.Diagnostics;

namespace Velderen.LORVENIA.Common.TaskActions {
	/// <summary>
	/// Action di estrazione file via SFTP.
	/// </summary>
	[ActionType(Id = "SFTPGetAction", Name = "DATUM SFTP Get Action")]
	public class SFTPGetAction : IActionHandler
	{
        #region Constants
        private const Char FILE_EXTENSION_SEPARATOR = '.';
        private const String AUTHENTICATION_TYPE_PASSWORD = "Password";
        private const String AUTHENTICATION_TYPE_CERTIFICATE = "Certificato";
        #endregion

        #region Private data members
		/// <summary>
		/// Created anew in every FireAction call from the properties loaded just before it, and
		/// used for every remote operation of that call.
		/// </summary>
		private ISFTPClient sftpClient;

        /// <summary>
        /// Appended to log and event messages; within this class it keeps its initial empty value.
        /// </summary>
        private string taskName = string.Empty;
        #endregion


        #region Internal data members
		/// <summary>
		/// Receives every error event this action fires, both directly in FireAction and through
		/// SendExceptionEvent.
		/// </summary>
		internal IInstrumentationUtils instrumentationUtils;
        #endregion

        #region Public properties
        [ActionProperty]
        public String Hostname { get; set; }

        [ActionProperty]
        public String Username { get; set; }

        [ActionProperty]
        public String TipoAutenticazione { get; set; }

        [ActionProperty]
        public String Certificato { get; set; }

        [ActionProperty]
        public String Password { get; set; }

        [ActionProperty]
        public String InPath { get; set; }

        [ActionProperty]
        public String OutPath { get; set; }

        [ActionProperty]
        public String FileName { get; set; }

        [ActionProperty]
        public Int32 Port { get; set; }

		/// <summary>
		///  Indica se estendere il file scaricato con l'estensione del mittente.
		/// </summary>
        [ActionProperty]
        public Boolean AddExtension { get; set; }

		/// <summary>
		/// Indica se aggiungere ad un file esistente.
		/// </summary>
        [ActionProperty]
        public Boolean AppendToExisting { get; set; }

		/// <summary>
		/// Indica se spostare il file rispetto all'origine.
		/// </summary>
        [ActionProperty]
        public Boolean Sposta { get; set; }
        /// <summary>
        /// Remote folder used only when Sposta is true; when null or empty, the file is renamed in
        /// its current remote folder instead of being moved.
        /// </summary>
        [ActionProperty]
        public String MovePath { get; set; }

        /// <summary>
        /// Takes effect only when Sposta is true, because the timestamped name is used solely as
        /// the target of the remote rename.
        /// </summary>
        [ActionProperty]
        public Boolean RenameWithDateOnSFTPServer { get; set; }
        #endregion



        /// <summary>
        /// Constructor.
        /// </summary>
		public SFTPGetAction()
		{
            // Default instrumentation sink, assigned here so that even the first error path in
            // FireAction has somewhere to fire its event.
            instrumentationUtils = new InstrumentationUtilsProxy();
        }


        /// <summary>
        /// Fire action.
        /// </summary>
        /// <param name="context"></param>
		public void FireAction(ActionContext context)
		{
            // One event object is shared by the login, listing and close error paths; per-file
            // errors build their own in SendExceptionEvent.
            CommunicationEvent communicationEvent = new CommunicationEvent();
            
            Logger.WriteInfo(String.Format("Starting task DATUM SFTP Get Action"));

			/***************************
			 * Fill local properties.  *
			 ***************************/
			if (context.Properties.ContainsKey("Hostname") && context.Properties["Hostname"] != null)
				Hostname = context.Properties["Hostname"].ToString();

			// Each setting is copied only when its key is present and non-null; otherwise the
			// property keeps the value it already had, which matters if the same instance fires
			// more than once.
			if (context.Properties.ContainsKey("Username") && context.Properties["Username"] != null)
				Username = context.Properties["Username"].ToString();

            if (context.Properties.ContainsKey("TipoAutenticazione") && context.Properties["TipoAutenticazione"] != null)
                TipoAutenticazione = context.Properties["TipoAutenticazione"].ToString();

            // The key looked up is the constant's value, which equals the property name, so the
            // context key Certificato fills the Certificato property; the Password lookup below
            // works the same way.
            if (context.Properties.ContainsKey(AUTHENTICATION_TYPE_CERTIFICATE) && context.Properties[AUTHENTICATION_TYPE_CERTIFICATE] != null)
                Certificato = context.Properties[AUTHENTICATION_TYPE_CERTIFICATE].ToString();

            if (context.Properties.ContainsKey(AUTHENTICATION_TYPE_PASSWORD) && context.Properties[AUTHENTICATION_TYPE_PASSWORD] != null)
                Password = context.Properties[AUTHENTICATION_TYPE_PASSWORD].ToString();

			if (context.Properties.ContainsKey("InPath") && context.Properties["InPath"] != null)
				InPath = context.Properties["InPath"].ToString();

			if (context.Properties.ContainsKey("OutPath") && context.Properties["OutPath"] != null)
				OutPath = context.Properties["OutPath"].ToString();

			if (context.Properties.ContainsKey("FileName") && context.Properties["FileName"] != null)
				FileName = context.Properties["FileName"].ToString();

			// Int32.Parse throws on a non-numeric value, and that exception leaves FireAction
			// before any client is built or connection attempted.
			if (context.Properties.ContainsKey("Port") && context.Properties["Port"] != null)
				Port = Int32.Parse(context.Properties["Port"].ToString());

			// AddExtension is the only setting given a default here: with no key it becomes true
			// on every call, while AppendToExisting and Sposta keep their earlier or default false
			// values. Boolean.Parse accepts True or False in any case and throws on other text.
			if (context.Properties.ContainsKey("AddExtension") && context.Properties["AddExtension"] != null)
				AddExtension = Boolean.Parse(context.Properties["AddExtension"].ToString());
			else
				AddExtension = true;

			if (context.Properties.ContainsKey("AppendToExisting") && context.Properties["AppendToExisting"] != null)
				AppendToExisting = Boolean.Parse(context.Properties["AppendToExisting"].ToString());

			// Chooses the step after each download: true renames or moves the remote file, false
			// deletes it.
			if (context.Properties.ContainsKey("Sposta") && context.Properties["Sposta"] != null)
				Sposta = Boolean.Parse(context.Properties["Sposta"].ToString());

            //Jira FIT-242 Forse left empty at execution time for a DATUM Action. The path is the path on the SFTP.
            if (context.Properties.ContainsKey("MovePath") && context.Properties["MovePath"] != null)
                MovePath = context.Properties["MovePath"].ToString();

            // Jira FIT-289
            if (context.Properties.ContainsKey("RenameWithDateOnSFTPServer") && context.Properties["RenameWithDateOnSFTPServer"] != null)
                RenameWithDateOnSFTPServer = Boolean.Parse(context.Properties["RenameWithDateOnSFTPServer"].ToString());

            Logger.WriteInfo("Loading Parameters completed");

            // Built only after all properties are loaded so it receives this call's values;
            // AddExtension and AppendToExisting are not used elsewhere in this class and reach the
            // client only through this constructor.
            sftpClient = new SFTPClientnsoftware(Hostname, Username, Password, InPath, Port, TipoAutenticazione, 10000, Certificato, AddExtension, AppendToExisting, null);

            /*******************
             * CONNECT TO SFTP *
             *******************/
            String resultMessage;
            try
            {
                // If Login throws, the catch returns at once, so neither listing, downloading nor
                // Close runs.
                sftpClient.Login();
                resultMessage = String.Format("Login successful for user [{0}] in to the server [{1}]:[{2}]", Username, Hostname, Port);
                Logger.WriteInfo(resultMessage + " - Task " + taskName);
                Debug.WriteLine(resultMessage + " - Task " + taskName);
            }
            catch (Exception ex)
            {
                resultMessage = String.Format("SFTP Downloads for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error is: [{3}]", Username, Hostname, Port, ex.Message);
                communicationEvent.Message = resultMessage;
                communicationEvent.TraceEventType = TraceEventType.Error;
                instrumentationUtils.FireManagementInstrumentation(communicationEvent);
                Logger.WriteError(communicationEvent.Message + " - Task " + taskName);
                Debug.WriteLine(resultMessage + " - Task " + taskName);
                return;
            }

            // Jira FIT-247 We can only use the list of file and not the single file because we encounter some problem on loading and shared file with lock on MS Windows.
            String[] fileNameList;
            try
            {
                // FileName is handed to the client as the listing argument; each returned name is
                // later used as the remote name for download, rename and delete, and as the local
                // file name under OutPath.
                fileNameList = this.sftpClient.GetFileList(this.FileName);
                Logger.WriteInfo("Recovered the list of files on FTP server. Task " + taskName + ".");
                Debug.WriteLine("Recovered the list of files on FTP server. Task " + taskName + ".");
            }
            catch (Exception ex)
            {
                // A listing failure is reported through the shared event like a login failure and
                // ends the action with no file downloaded.
                resultMessage = String.Format("FTP Downloads for user [{0}] in the server [{1}]:[{2}] not terminate. FTP error in List File Retrive is: [{3}]. Task [{4}].", Username, Hostname, Port, ex.Message, taskName);
                communicationEvent.Message = resultMessage;
                communicationEvent.TraceEventType = TraceEventType.Error;
                instrumentationUtils.FireManagementInstrumentation(communicationEvent);
                Logger.WriteError(communicationEvent.Message + " - Task " + taskName);
                Debug.WriteLine(communicationEvent.Message + " - Task " + taskName);

                return;
            }

            /***************************
             * FOR EACH FILE IN get... *
             ***************************/
            foreach (String fileNamesInReceivingPath in fileNameList)
            {
                 // Path.Combine keeps any path segments inside the remote name, and a rooted name
                 // replaces OutPath entirely, which is why IsInsideFolder checks the result next.
                 String outputFilePath = Path.Combine(OutPath, fileNamesInReceivingPath);
                 Logger.WriteInfo("File " + fileNamesInReceivingPath + " should be downloaded in " + outputFilePath);

                try
                {
                    // Names resolving outside OutPath, such as ..\x.txt, are logged and skipped;
                    // the remote file is left untouched and the loop continues with the next name.
                    if (!IsInsideFolder(OutPath, outputFilePath))
                    {
                        Logger.WriteError("File " + fileNamesInReceivingPath + " resolves outside of " + OutPath + " and is skipped.");
                        continue;
                    }

                    Logger.WriteInfo(String.Format("Starting downloading {0} from SFTP server...", fileNamesInReceivingPath));
                    // The download comes before the remote move or delete, so a remote file is
                    // only removed after its local copy was written without an exception.
                    sftpClient.Download(fileNamesInReceivingPath, outputFilePath);

                    /***************************************************
                        * DOPO IL GET SPOSTA O ELIMINA IL FILE REMOTO  *
                        ***************************************************/
                    // SE SPOSTA LO SPOSTO ALTRIMENTI LO ELIMINO
                    if (this.Sposta)
                    {
                        try
                        {
                            // Jira FIT-289 essembly rename.
                            // Rename file with date only on sftp server.
                            String filenameToRename = fileNamesInReceivingPath;
                            // The timestamp is added only to the new remote name; the local copy
                            // keeps the original name.
                            if (RenameWithDateOnSFTPServer)
                            {
                                String filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filenameToRename);
                                String fileExtension = System.IO.Path.GetExtension(filenameToRename);

                                // For report.csv this gives report_ plus a 17-digit local
                                // timestamp from year down to milliseconds, then .csv; a name
                                // without extension just gets the suffix.
                                filenameToRename = String.Format("{0}_{1:yyyyMMddHHmmssfff}{2}", filenameWithoutExtension, DateTime.Now, fileExtension);
                            }

                            String renamePath = filenameToRename;
                            // MovePath is joined with a forward slash, the SFTP path separator,
                            // rather than Path.Combine; for MovePath archive and report.csv the
                            // target is archive/report.csv.
                            if (MovePath != null && MovePath.Length > 0)
                            {
                                renamePath = MovePath + "/" + filenameToRename;
                            }

                            // Renaming from the original name moves the file into MovePath and
                            // applies the timestamp in one remote operation.
                            sftpClient.RenameRemoteFile(fileNamesInReceivingPath, renamePath);
                        }
                        catch (Exception ex)
                        {
                            // A failed rename stops the whole action, so the remaining names in
                            // the list are not processed in this run.
                            String message = "Error renaming file " + fileNamesInReceivingPath + " on SFTP server: " + ex.Message + ".";
                            SendExceptionEvent(ex, message);
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Without Sposta the remote file is removed once downloaded, so a
                            // later listing no longer returns it.
                            sftpClient.DeleteRemoteFile(fileNamesInReceivingPath);
                        }
                        catch (Exception ex)
                        {
                            // A failed delete ends the action the same way as a failed rename.
                            String message = "Error deleting file " + fileNamesInReceivingPath + " from SFTP server: " + ex.Message + ".";
                            SendExceptionEvent(ex, message);
                            return;
                        }
                    }

                    Logger.WriteInfo("Completed downloading file " + fileNamesInReceivingPath + ".");
                }
                catch (Exception ex)
                {
                    // Reached for failures in path resolution or Download; the inner rename and
                    // delete catches return on their own, so their errors never get here.
                    String message = "Error downloading file " + fileNamesInReceivingPath + " from SFTP server: " + ex.Message + ".";
                    Logger.WriteError(message);
                    SendExceptionEvent(ex, message);
                    return;
                }
            } // </ FOREACH FILE IN THE FILE LIST >

            /*************************
             * CLOSE CONNECTION SFTP *
             *************************/
            try
            {
                // Close is reached only when every listed name was downloaded or skipped, since
                // each error path above returns first.
                sftpClient.Close();
            }
            catch (Exception ex)
            {
                resultMessage = String.Format("SFTP Downloads for user [{0}] in the server [{1}]:[{2}] " +
                        "not terminate. SFTP error is: [{3}]. Task [{4}].",
                        Username, Hostname, Port, ex.Message, taskName);
                communicationEvent.Message = resultMessage;
                communicationEvent.TraceEventType = TraceEventType.Error;
                instrumentationUtils.FireManagementInstrumentation(communicationEvent);
                Logger.WriteError(communicationEvent.Message + " - Task " + taskName);
                return;
            }
        } // </ FIRE ACTION >

        /// <summary>
        /// Resolves both paths to absolute form and tests containment by prefix. With base C:\out,
        /// sub\a.txt resolves to C:\out\sub\a.txt and is inside, while ..\a.txt resolves to
        /// C:\a.txt and is not.
        /// </summary>
        private static bool IsInsideFolder(String baseFolder, String path)
        {
            // A null or empty base resolves to the current directory, so names are then confined
            // there.
            String fullBase = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // The trailing separator keeps a sibling such as C:\out2\a.txt from passing as inside
            // C:\out.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            String fullPath = Path.GetFullPath(path);
            // Case is ignored, so C:\OUT\a.txt counts as inside C:\out.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Logs the message and the full exception, then fires a fresh error event with the same
        /// message, leaving the shared event of FireAction untouched.
        /// </summary>
        private void SendExceptionEvent(Exception ex, String message)
        {
            CommunicationEvent communicationEvent = new CommunicationEvent();

            Logger.WriteError(message);
            Logger.WriteError(ex);

            communicationEvent.Message = message;
            communicationEvent.TraceEventType = TraceEventType.Error;
            instrumentationUtils.FireManagementInstrumentation(communicationEvent);
            Logger.WriteError(communicationEvent.Message);
        }
    }
}
