/*
 * Sends files to each configured DICOM address through a web API, building a new MessagingManager
 * for every file and address pair. FireAction loads the addresses from the XML subscription and
 * reads FlowId, Folder and Filter from the context. It then fetches a download token from the
 * identity server and asks the web API for the flow instance id, going on with null if any of
 * these steps fails. The files come from a folder search or from FileNames left by an earlier
 * action. Each existing file goes to each address, and the sent and failed paths are written back
 * to the context.
 */
using Velderen.Communications;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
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
using Velderen.Communications.Properties;

namespace Velderen.LORVENIA.Common.TaskActions
{
    /// <summary>
    /// Sends every matching file in one pass and leaves the files in place; FileNames and
    /// NotProcessedFileNames are set for later actions.
    /// </summary>
    [ActionType(Id = "DicomHandleFileWebapiAction", Name = "Dicom Transfer File via WebApi")]
    public class DicomHandleFileWebapiAction : IActionHandler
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

        /// <summary>
        /// Recreated just before the send loop; they record the sent and failed paths of the
        /// current run.
        /// </summary>
        List<string> processedFiles;
        List<string> notProcessedFiles;

        /// <summary>
        /// Static, so the last token fetched is shared by every instance of this action.
        /// </summary>
        private static TokenInfo _tokenInfo;
        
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
        /// Replaces addresses with the array deserialized from the subscription XML; a null or
        /// empty subscription keeps the current value, which may still be null.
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
                // Malformed XML surfaces from XmlSerializer as InvalidOperationException and ends
                // the action here, before any file is listed.
                throw ex;
            }
        }

        public void FireAction(ActionContext context)
        {
            LoadAddressesFromSubscription(context.Subscription);

            // Get properties values
            this.FlowId = (string)context.Properties["FlowId"];
            this.Folder = (string)context.Properties["Folder"];
            this.Filter = (string)context.Properties["Filter"];


            // Dynamic fields are expanded only when a folder is configured.
            this.Folder = string.IsNullOrEmpty(folder) ? string.Empty : NodeHelper.HandleDynamicFields(this.Folder);

            bool includeSubfolders = false;

            string[] files = new string[0];

            Guid? flowInstanceId = null;
            try
            {
                // Failure here only logs; sending goes on with a null flow instance id.
                _tokenInfo = WebApiTools.GetTokenInfo(
                    WebApiTools.TypeToken.Download,
                    Settings.Default.AuthorityIdentityServerUrl,
                    "", // protocolUserName
                    "" // protocolUserPsw
                );

                // Ottengo il WebClient partendo dal token e utilizzandolo nelle chiamate
                WebClient webClient = WebApiTools.GetWebClientWithToken(_tokenInfo.Access_Token, "application/json");

                // A null FlowId throws at ToString and, like a failed request, is caught below
                // with the id left null.
                string urlRequest = Settings.Default.WebApiProtocolServerUrl + "/api/Flows/GetFlowInstanceId/" + this.FlowId.ToString();
                string stringServerResponse = webClient.DownloadString(urlRequest);

                // The body is a JSON string, so it is deserialized to a string first and then
                // parsed; a value that is not a GUID throws FormatException into the catch.
                flowInstanceId = Guid.Parse(JsonConvert.DeserializeObject<string>(stringServerResponse));
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }

            if (!string.IsNullOrEmpty(this.Folder))
            {
                // A missing or unparsable value leaves the subdirectory search off.
                bool.TryParse((string)context.Properties["IncludeSubdirectories"], out includeSubfolders);
                this.IncludeSubdirectories = includeSubfolders;

                SearchOption searchOption = this.IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // Unlike the atomic action, files are not sorted by write time.
                files = Directory.GetFiles(this.Folder, this.Filter, searchOption);
                // Holds every file found until the end of the run, where the list of sent files
                // replaces it.
                context.Properties["FileNames"] = files;
            }
            else
            {
                // With no folder, the list comes from an earlier action; if that key is null, the
                // empty array takes the no-file exit below.
                if (context.Properties["FileNames"] != null)
                    files = (string[])context.Properties["FileNames"];
            }

            if (files.Length == 0)
            {
                CommunicationEvent e = new CommunicationEvent();
                e.Message = "Data flow started. No file found";
                e.CommDirection = CommunicationDirection.Sending;
                Logger.WriteInfo("Data flow started. No file found.");
                InstrumentationUtils.FireManagementInstrumentation(e);
                return;
            }

            StringBuilder logInfoBuilder = new StringBuilder("Data flow started. Sending files:")
                .Append(Environment.NewLine);

            foreach (var file in files)
            {
                logInfoBuilder.Append(file).Append(Environment.NewLine);
            }

            // Removes only the final character of the trailing newline.
            logInfoBuilder.Remove(logInfoBuilder.Length - 1, 1);
            Logger.WriteInfo(logInfoBuilder.ToString());

            CommunicationEvent e1 = new CommunicationEvent();
            e1.Message = logInfoBuilder.ToString();
            e1.CommDirection = CommunicationDirection.Sending;
            InstrumentationUtils.FireManagementInstrumentation(e1);

            processedFiles = new List<string>();
            notProcessedFiles = new List<string>();
            foreach (var file in files)
            {
                try
                {
                    // Files deleted after listing are skipped and appear in neither output list.
                    if (!File.Exists(file))
                    {
                        Logger.WriteWarning("Cannot send file {0}. It no longer exists.", file);
                        continue;
                    }

                    // A null addresses array or a failed send jumps to the catch, so the remaining
                    // addresses for this file are skipped.
                    foreach (DicomAddress address in addresses)
                    {
                        // Only the name, without its directory, is passed as the file name for the
                        // send.
                        string fileName = Path.GetFileName(file);

                        // Each send gets its own manager, from the local node to this address's
                        // endpoint and protocol.
                        var mm = new MessagingManager(MessagingManager.GetLocalNode(), address.EndPoint, address.Protocol);

                        Logger.WriteInfo("Sending file " + fileName + " to " + address.NodeName);
                        // A new Guid is made for each send, and the web API URL, node name, node
                        // password and identity server URL all come from Settings.
                        mm.SendFileWebApi(address, file, fileName, flowInstanceId, this.FlowId, Guid.NewGuid(), Settings.Default.WebApiProtocolServerUrl, Settings.Default.NodeName, Settings.Default.NodePassword, Settings.Default.AuthorityIdentityServerUrl, string.Empty);
                        // Added once per address, so a file sent to two nodes is listed twice.
                        processedFiles.Add(file);
                    }
                }
                catch (Exception ex)
                {
                    // A file that failed on a later address may also be in processedFiles.
                    notProcessedFiles.Add(file);
                    Logger.WriteError("Error processing {0} \r\n {1}", file, ex);
                }
            }

            // Example: with files a and b and addresses X and Y, if a succeeds on both and b fails
            // on X, FileNames is [a, a] and NotProcessedFileNames is [b].
            context.Properties["FileNames"] = processedFiles.ToArray();
            context.Properties["NotProcessedFileNames"] = notProcessedFiles.ToArray();
        }
    }
}
