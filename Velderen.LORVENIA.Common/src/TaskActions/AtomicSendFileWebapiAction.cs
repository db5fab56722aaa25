/*
 * Sends files to every subscribed address through the messaging web API, then moves or deletes
 * each file whose sends all succeeded. FireAction reads its settings from the action context and
 * asks the protocol server for a flow instance id. It takes the files either from a folder scan
 * ordered oldest first or from the context's FileNames entry. Files go out in batches of
 * NumFilesAtOnce, and after each batch the files sent without error are handed to MoveFile, which
 * builds a backup path or deletes them. At the end the context receives the lists of sent and
 * failed files.
 */
using Velderen.Communications;
using Velderen.Communications.Properties;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.Common.FileSystem;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Text;
using System.Xml.Serialization;
using Velderen.Communications.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Net;
using Newtonsoft.Json;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "AtomicSendFileWebapiAction", Name = "Atomic Send File via WebApi")]
    public class AtomicSendFileWebapiAction : IActionHandler
    {
        // Configuration Subscription
        DicomAddress[] addresses;

        // Configuration Parameter
        string flowId;

        // Configuration Parameter
        string folder;

        // Configuration Parameter
        string filter;

        // Configuration Parameter
        bool includeSubdirectories;

        // Configuration Parameter
        int? numFilesAtOnce;

        // Configuration Parameter
        string backupFolder;

        // Configuration Parameter
        FileAction moveAction;

        [ActionSubscription]
        public DicomAddress[] Addresses
        {
            get { return addresses; }
            set { addresses = value; }
        }

        [ActionProperty]
        public string FlowId
        {
            get { return flowId; }
            set { flowId = value; }
        }

        [ActionProperty]
        public string Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        [ActionProperty]
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        [ActionProperty]
        public bool IncludeSubdirectories
        {
            get { return includeSubdirectories; }
            set { includeSubdirectories = value; }
        }

        /// <summary>
        /// FireAction always overwrites this before the send loop: an unparsable, zero or negative
        /// setting becomes 1, so the loop's .Value reads and index steps are never null or zero.
        /// </summary>
        [ActionProperty]
        public int? NumFilesAtOnce
        {
            get { return numFilesAtOnce; }
            set { numFilesAtOnce = value; }
        }

        /// <summary>
        /// A value with no ':' and not starting with "\\" is resolved per file against that file's
        /// own directory; an empty value means sent files are deleted.
        /// </summary>
        [ActionProperty]
        public string BackupFolder
        {
            get { return backupFolder; }
            set { backupFolder = value; }
        }

        [ActionProperty]
        public FileAction MoveAction
        {
            get { return moveAction; }
            set { moveAction = value; }
        }

        /// <summary>
        /// Replaces addresses with a DicomAddress array serialized as XML; a null or empty
        /// subscription leaves the current addresses as they are.
        /// </summary>
        public void LoadAddressesFromSubscription(string subscription)
        {
            if (string.IsNullOrEmpty(subscription))
                return;

            try
            {
                // Shared Configuration Subscriptions
                XmlSerializer serializer = new XmlSerializer(typeof(DicomAddress[]));
                this.addresses = (DicomAddress[])serializer.Deserialize(new StringReader(subscription));
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException; passing it on
                // stops FireAction before any file is read, sent or moved.
                throw ex;
            }
        }

        public void FireAction(ActionContext context)
        {
            // Must run first so the address list is in place before any send.
            LoadAddressesFromSubscription(context.Subscription);

            // Get properties values
            this.FlowId = (string)context.Properties["FlowId"];
            this.Folder = (string)context.Properties["Folder"];
            this.Filter = (string)context.Properties["Filter"];
            this.BackupFolder = (string)context.Properties["BackupFolder"];

            int numFilesAtOnceValue = 0;
            // Example: "5" gives batches of 5; "abc", "0" or "-3" all give batches of 1.
            if (!int.TryParse(context.Properties["NumFilesAtOnce"].ToString(), out numFilesAtOnceValue) || numFilesAtOnceValue <= 0)
                this.numFilesAtOnce = 1;
            else
                this.numFilesAtOnce = numFilesAtOnceValue;

            // A missing setting means Delete; a name that is not a FileAction member makes
            // Enum.Parse throw and ends the action.
            if (context.Properties["MoveAction"] == null)
                this.MoveAction = FileAction.Delete;
            else
                this.MoveAction = (FileAction)Enum.Parse(typeof(FileAction), (string)context.Properties["MoveAction"]);

            string[] files = new string[0];

            // Fetched once and shared by every send in this run; null when the server request
            // failed.
            Guid? flowInstanceId = this.GetFlowInstanceId();

            if (!string.IsNullOrEmpty(this.Folder))
            {
                bool includeSubfolders = false;
                // Unparsable or null text leaves includeSubfolders false, so only the top
                // directory is scanned.
                bool.TryParse((string)context.Properties["IncludeSubdirectories"], out includeSubfolders);
                this.IncludeSubdirectories = includeSubfolders;

                files = GetFilesFromFolderOrderByLastWriteTimeAsc();
                // Published before sending; replaced at the end with the list of files actually
                // sent.
                context.Properties["FileNames"] = files;
            }
            else
            {
                // Without a folder, the files come from a FileNames array already in the context,
                // or the list stays empty.
                if (context.Properties["FileNames"] != null)
                    files = (string[])context.Properties["FileNames"];
            }


            // With nothing to send, only an event is raised; no batch runs and
            // NotProcessedFileNames is not written.
            if (files.Length == 0)
            {
                CommunicationEvent e = new CommunicationEvent();
                e.Message = "Data flow started. No file found";
                e.CommDirection = CommunicationDirection.Sending;
                Logger.WriteInfo("Data flow started. No file found.");
                InstrumentationUtils.FireManagementInstrumentation(e);
                return;
            }
            List<string> processedFiles = new List<string>();
            List<string> notProcessedFiles = new List<string>();
            List<string> processedFilesInIteration;

            int idx = 0;
            while (idx < files.Count())
            {
                processedFilesInIteration = new List<string>();

                // Example: 12 files with batch size 5 give idx 0, 5 and 10, and batches of 5, 5
                // and 2 files.
                string[] currentFiles = files.Skip(idx).Take(numFilesAtOnce.Value).ToArray();

                WriteLog(currentFiles);

                foreach (var file in currentFiles.ToList())
                {
                    try
                    {
                        // A vanished file is skipped and ends up in neither processedFiles nor
                        // notProcessedFiles.
                        if (!File.Exists(file))
                        {
                            Logger.WriteWarning("Cannot send file {0}. It no longer exists.", file);
                            continue;
                        }

                        // processedFiles gains one entry per address, so a file sent to three
                        // addresses appears three times.
                        foreach (DicomAddress address in addresses)
                        {
                            string fileName = Path.GetFileName(file);

                            var mm = GetMessagingManager(address);

                            Logger.WriteInfo("Sending file " + fileName + " to " + address.NodeName);
                            SendFileWebApi(mm, address, file, fileName, flowInstanceId);

                            processedFiles.Add(file);
                            processedFilesInIteration.Add(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on any address removes every entry of the file from the batch
                        // list, so it is neither moved nor deleted, while entries added for
                        // earlier addresses stay in processedFiles.
                        notProcessedFiles.Add(file);
                        processedFilesInIteration.RemoveAll(f => f == file);
                        Logger.WriteError("Error processing {0} \r\n {1}", file, ex);
                    }
                }

                // Runs once per batch, after all its sends, so a file is moved or deleted only
                // after every address has received it.
                this.MoveFile(processedFilesInIteration);

                idx += numFilesAtOnce.Value;
            }

            context.Properties["FileNames"] = processedFiles.ToArray();
            context.Properties["NotProcessedFileNames"] = notProcessedFiles.ToArray();
        }

        internal string[] GetFilesFromFolderOrderByLastWriteTimeAsc()
        {
            // Files are ordered by last write time ascending so the oldest are sent first; Filter
            // is the wildcard pattern passed to Directory.EnumerateFiles.
            SearchOption searchOption = this.IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            return Directory.EnumerateFiles(this.Folder, this.Filter, searchOption)
                .Select(file => new FileInfo(file))
                .OrderBy(fileInfo => fileInfo.LastWriteTime)
                .Select(x => x.FullName).ToArray();
        }

        /// <summary>
        /// Writes the batch's file list to the log and raises the same text as a management event;
        /// virtual, like the other internal steps, so it can be replaced in a subclass.
        /// </summary>
        internal virtual void WriteLog(string[] files)
        {
            StringBuilder logInfoBuilder = new StringBuilder("Data flow started. Sending files:")
                .Append(Environment.NewLine);
            
            foreach (var file in files)
                logInfoBuilder.Append(file).Append(Environment.NewLine);

            // Drops the last character of the final line break before the text is logged.
            logInfoBuilder.Remove(logInfoBuilder.Length - 1, 1);
            Logger.WriteInfo(logInfoBuilder.ToString());

            CommunicationEvent e = new CommunicationEvent();
            e.Message = logInfoBuilder.ToString();
            e.CommDirection = CommunicationDirection.Sending;
            InstrumentationUtils.FireManagementInstrumentation(e);
        }

        /// <summary>
        /// Each call passes a new Guid along with the flow ids and the node and server values from
        /// Settings.
        /// </summary>
        internal virtual void SendFileWebApi(MessagingManager mm, DicomAddress address, string file, string fileName, Guid? flowInstanceId)
        {            
            mm.SendFileWebApi(address, 
                file, 
                fileName,
                flowInstanceId, 
                this.FlowId,
                Guid.NewGuid(),
                Settings.Default.WebApiProtocolServerUrl,
                Settings.Default.NodeName,
                Settings.Default.NodePassword, 
                Settings.Default.AuthorityIdentityServerUrl,
                string.Empty);
        }

        internal virtual MessagingManager GetMessagingManager(DicomAddress address)
        {
            // Rejects a null entry in the address list; the ArgumentNullException is caught per
            // file in FireAction.
            if (address == null)
                throw new ArgumentNullException("address");

            return new MessagingManager(MessagingManager.GetLocalNode(), address.EndPoint, address.Protocol);
        }
        
        /// <summary>
        /// Gets a download token from the identity server, calls the flows endpoint with FlowId and
        /// parses the reply; any failure is logged and yields null instead of stopping the action.
        /// </summary>
        internal virtual Guid? GetFlowInstanceId()
        {
            TokenInfo tokenInfo = null;

            try
            {
                // Ottengo il token dell'utente in questione
                tokenInfo = WebApiTools.GetTokenInfo(
                    WebApiTools.TypeToken.Download,
                    Settings.Default.AuthorityIdentityServerUrl,
                    "", // protocolUserName
                    "" // protocolUserPsw
                );

                // Ottengo il WebClient partendo dal token e utilizzandolo nelle chiamate
                WebClient webClient = WebApiTools.GetWebClientWithToken(tokenInfo.Access_Token, "application/json");

                // A null FlowId makes ToString throw here, and the catch turns that into a null
                // result.
                string urlRequest = Settings.Default.WebApiProtocolServerUrl + "/api/Flows/GetFlowInstanceId/" + this.FlowId.ToString();
                string stringServerResponse = webClient.DownloadString(urlRequest);

                // The body is a JSON string holding the Guid text; a bad JSON or Guid format goes
                // to the catch.
                return Guid.Parse(JsonConvert.DeserializeObject<string>(stringServerResponse));
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }

            return null;
        }

        private void MoveFile(List<string> processedBlocFiles)
        {
            if (processedBlocFiles.Count > 0)
            {
                foreach (var file in processedBlocFiles)
                {
                    string targetFolder = this.BackupFolder;

                    if (!string.IsNullOrEmpty(this.backupFolder))
                    {
                        // Example: BackupFolder "sent" and file C:\in\a.dcm give target folder
                        // C:\in\sent; values like D:\bak or \\srv\bak are used as they stand.
                        if (!this.backupFolder.Contains(":") && !this.backupFolder.StartsWith(@"\\"))
                        {
                            // Spostamento relativo 
                            targetFolder = Path.Combine(Path.GetDirectoryName(file), this.backupFolder);
                        }
                        else
                        {
                            // Spostamento assoluto in ambito di rete: non faccio nulla. 
                        }
                    }

                    // With no backup folder the file is deleted whatever MoveAction says.
                    if (string.IsNullOrEmpty(targetFolder))
                    {
                        this.MoveFile(file, string.Empty);
                    }
                    else
                    {
                        string newPath = Path.Combine(targetFolder, new FileInfo(file).Name);
                        this.MoveFile(file, newPath);
                    }
                }
            }
        }

        protected void MoveFile(string from, string to)
        {
            MoveFile(from, to, this.MoveAction);
        }

        /// <summary>
        /// An empty destination deletes the source; otherwise FileSystemHelper performs the move
        /// with the given FileAction.
        /// </summary>
        internal static void MoveFile(string from, string to, FileAction moveAction)
        {
            if (string.IsNullOrEmpty(to))
            {
                Logger.WriteInfo(string.Format("Deleting file {0}.", from));
                File.Delete(from);
            }
            else
            {
                Logger.WriteInfo(string.Format("Moving file {0} to {1}", from, to));
                FileSystemHelper.MoveFile(from, to, moveAction);
            }
        }
    }
}
