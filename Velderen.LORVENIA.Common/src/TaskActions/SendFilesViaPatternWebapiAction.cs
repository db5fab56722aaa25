/*
 * Sends local files to recipients whose address is taken from each file's name by a regular
 * expression, over the web API. FireAction reads its settings from the context and loads
 * subscribed addresses from the subscription XML. It then requests a download token and fetches
 * the flow instance id with an authenticated GET, falling back to a random id on any failure.
 * Files come from a folder search or from the FileNames array in the context. CanHandleFile checks
 * that each file exists and that its derived address takes part in the flow. HandleFile uploads
 * each accepted file through MessagingManager.SendFileWebApi to every subscribed endpoint, or to
 * Endpoint, and the names that were sent are written back to FileNames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Instrumentation;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Actions;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Interfaces;
using Velderen.Communications.Directory;
using Velderen.Communications;

namespace Velderen.LORVENIA.Common.TaskActions
{
    /// <summary>
    /// Esegue la send dei file specificati nel ActionContext usando il pattern sull'endpoint
    /// - Architettura WebApi
    /// </summary>
    [ActionType(Id = "SendFilesViaPatternWebapiAction", Name = "Send Files Via Pattern WebApi Action")]
    public class SendFilesViaPatternWebapiAction : IActionHandler
    {
        /// <summary>
        /// Static, so all instances share it; each FireAction call overwrites it with a fresh token
        /// before the flow-instance request.
        /// </summary>
        private static TokenInfo _tokenInfo;

        #region Action Parameters

        /// <summary>
        /// Filled from the subscription XML in FireAction; when it holds entries, each file is sent
        /// once to every entry's endpoint instead of to Endpoint.
        /// </summary>
        private DicomAddress[] addresses;
        [ActionSubscriptionAttribute]
        public DicomAddress[] Addresses
        {
            get { return addresses; }
            set { addresses = value; }

        }

        private string flowId;
        [ActionProperty]
        public string FlowId
        {
            get { return flowId; }
            set { flowId = value; }
        }

        private string folder;
        [ActionProperty]
        public string Folder
        {
            get { return folder; }
            set { folder = value; }
        }

        private string filter;
        [ActionProperty]
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        /// <summary>
        /// FireAction never assigns this property; search depth comes from a local parse of the
        /// same context key.
        /// </summary>
        private bool includeSubdirectories;
        [ActionProperty]
        public bool IncludeSubdirectories
        {
            get { return includeSubdirectories; }
            set { includeSubdirectories = value; }
        }

        private string recipientPattern;
        [ActionProperty]
        public string RecipientPattern
        {
            get { return recipientPattern; }
            set { recipientPattern = value; }
        }

        /// <summary>
        /// Changed by FireAction only when the context value parses as a boolean, otherwise it
        /// keeps its earlier value, false for a new instance.
        /// </summary>
        private bool matchFullPath;
        [ActionProperty]
        public bool MatchFullPath
        {
            get { return matchFullPath; }
            set { matchFullPath = value; }
        }

        /// <summary>
        /// Fallback endpoint, used only when the subscription yields no addresses.
        /// </summary>
        private string endpoint;
        [ActionProperty]
        public string Endpoint
        {
            get { return endpoint; }
            set { endpoint = value; }
        }

        #endregion Action Parameters

        /// <summary>
        /// Replaces addresses when a subscription string is given; a null or empty one leaves the
        /// previous array in place, possibly from an earlier call.
        /// </summary>
        public void LoadAddressesFromSubscription(string subscription)
        {
            if (String.IsNullOrEmpty(subscription))
                return;

            // On error throw exception
            try
            {
                // deserialize the subscription string into an array of DicomAddress elements
                addresses = (DicomAddress[])new XmlSerializer(typeof(DicomAddress[])).Deserialize(new StringReader(subscription));
            }
            catch (InvalidOperationException ex)
            {
                // Malformed XML surfaces from XmlSerializer as InvalidOperationException and is
                // rethrown, so FireAction stops before reading any setting.
                throw ex;
            }
        }

        public void FireAction(ActionContext context)
        {
            LoadAddressesFromSubscription(context.Subscription);

            // lettura dei parametri: FlowId, Folder, Filter, Endpoint, RecipientPattern
            FlowId = (string)context.Properties["FlowId"];
            Folder = (string)context.Properties["Folder"];
            Filter = (string)context.Properties["Filter"];
            Endpoint = (string)context.Properties["Endpoint"];
            RecipientPattern = (string)context.Properties["RecipientPattern"];

            // lettura di: Folder, Filter
            string folderInput = (string)context.Properties["Folder"];
            // Read again into locals; these locals, not the properties, decide where the files
            // come from.
            string filterInput = (string)context.Properties["Filter"];
            string[] files = new string[0];

            bool tempIncludeSubdirectories = false;
            // A missing or unparsable value leaves the flag false, giving a search of the top
            // folder only.
            bool.TryParse((string)context.Properties["IncludeSubdirectories"], out tempIncludeSubdirectories);
            SearchOption searchParameter = tempIncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            bool tempMatchFullPath;
            if (bool.TryParse((string)context.Properties["MatchFullPath"], out tempMatchFullPath))
            {
                MatchFullPath = tempMatchFullPath;
            }

            // Any failure in the token request, the GET, the JSON parse or Guid.Parse falls back
            // to a random id, and so does a null FlowId, which throws at ToString.
            Guid? flowInstanceId = null;
            try
            {
                // Request Token
                _tokenInfo = WebApiTools.GetTokenInfo(WebApiTools.TypeToken.Download,
                                                        Velderen.Communications.Properties.Settings.Default.AuthorityIdentityServerUrl,
                                                        String.Empty,
                                                        String.Empty);

                // Get flow instance id - GET
                // Instance web client object.
                var wc = WebApiTools.GetWebClientWithToken(_tokenInfo.Access_Token, "application/json");
                // For FlowId abc the request goes to the protocol server URL followed by
                // /api/Flows/GetFlowInstanceId/abc.
                var endPoint = Velderen.Communications.Properties.Settings.Default.WebApiProtocolServerUrl + "/api/Flows/GetFlowInstanceId/" + FlowId.ToString();

                // Invoke the GET to protocol easily on server.
                var result = wc.DownloadString(endPoint);

                // Map the return in Guid.
                flowInstanceId = Guid.Parse(JsonConvert.DeserializeObject<string>(result));
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                flowInstanceId = Guid.NewGuid();
            }

            // With no Folder the list comes from the FileNames array in the context; if that is
            // null too, files stays empty and the no-file branch runs.
            if (String.IsNullOrEmpty(folderInput))
            {
                // if there is not a folder defined, take the file specified by FileNames
                if (context.Properties["FileNames"] != null)
                {
                    files = (string[])context.Properties["FileNames"];
                }
            }
            else
            {
                // search the folder for the files
                files = System.IO.Directory.GetFiles(folderInput, filterInput, searchParameter);
            }

            // With no files an inbound event is fired and the action returns, leaving FileNames in
            // the context untouched.
            if (files.Length == 0)
            {
                // Firing receive event.
                var receiveEvent = new CommunicationEvent();
                receiveEvent.Message = "Data flow started. No file found";
                receiveEvent.CommDirection = CommunicationDirection.Inbound;
                Logger.WriteInfo("Data flow started. No file found.");
                
                // Fire receive event.
                InstrumentationUtils.FireManagementInstrumentation(receiveEvent);
                return;
            }
            else
            {
                // Every candidate file goes on its own line, for both the log entry and the
                // inbound event.
                StringBuilder sbEvent = new StringBuilder("Send using pattern - File names from context:").Append(Environment.NewLine);
                foreach (string file in files)
                {
                    sbEvent.Append(file).Append(Environment.NewLine);
                }
                sbEvent.Remove(sbEvent.Length - 1, 1);
                Logger.WriteInfo(sbEvent.ToString());

                // Firing receive event.
                var receiveEvent = new CommunicationEvent();
                receiveEvent.Message = sbEvent.ToString();
                receiveEvent.CommDirection = CommunicationDirection.Inbound;
                InstrumentationUtils.FireManagementInstrumentation(receiveEvent);
                
                string address;
                MessagingManager com = new MessagingManager();
                // Rebuilt on each call and written back as FileNames once all files are tried; a
                // file is added once per endpoint it was sent to, so with two subscribed addresses
                // it appears twice.
                processedFiles = new List<string>();
                // foreach file
                foreach (string file in files)
                {
                    try
                    {
                        // Missing files and files whose address is not in the flow are skipped
                        // here, after CanHandleFile has fired its own error event.
                        if (CanHandleFile(file, out address))
                        {
                            // handle file against address retrieved from pattern matching over the file name
                            if (addresses != null && addresses.Length > 0)
                            {
                                foreach (DicomAddress dicomAddress in addresses)
                                {
                                    HandleFile(com, address, dicomAddress.EndPoint, file, flowInstanceId);
                                    processedFiles.Add(file);
                                }
                            }
                            else
                            {
                                HandleFile(com, address, Endpoint, file, flowInstanceId);
                                processedFiles.Add(file);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception for one file, such as a FlowId not in GUID form or a
                        // failed upload, is logged and the loop goes on with the next file.
                        Logger.WriteError("Error processing {0} \r\n {1}", file, ex);
                    }
                }

                // impostazione del parametro del context FileNames
                context.Properties["FileNames"] = processedFiles.ToArray();
            }
        }

        // metodo che applica il send di una estensione di DataFlow (non del tipo standard)
        // ma trasformato da un CollectingAction. E' quindi non standard :)
        private void HandleFile(MessagingManager com, string address, string endpoint, string file, Guid? flowInstanceId)
        {
            // Called once per target endpoint; the target pairs the address taken from the file
            // name with that endpoint.
            Logger.WriteInfo("Sending data file {0} to {1}", file, address);

            // The name without folder is sent as the file name, and a new Guid is generated on
            // every call, so each endpoint send of the same file gets its own. Node credentials
            // and server URLs come from the communication settings, not from the token fetched in
            // FireAction.
            com.SendFileWebApi(new DicomAddress(address, endpoint), file, Path.GetFileName(file), flowInstanceId, FlowId, Guid.NewGuid(),
                                            Communications.Properties.Settings.Default.WebApiProtocolServerUrl,
                                            Communications.Properties.Settings.Default.NodeName,
                                            Communications.Properties.Settings.Default.NodePassword,
                                            Communications.Properties.Settings.Default.AuthorityIdentityServerUrl,
                                            String.Empty);
        }

        // metodo che verifica se esiste il file prima di gestirlo
        private bool CanHandleFile(string fileName, out string address)
        {
            // Cleared first so the error event for a missing file carries an empty address.
            address = string.Empty;
            if (!File.Exists(fileName))
            {
                Logger.WriteError("File {0} is not present.", fileName);
                var errorEvent = new CommunicationErrorEvent(CommunicationDirection.Inbound,
                    Velderen.Communications.Properties.Settings.Default.NodeName, address, string.Empty, string.Empty,
                    fileName, Thread.GetData(InstrumentationUtils.dataSlot).ToString(),
                    string.Format("File {0} is not present.", fileName), string.Empty);
                InstrumentationUtils.FireManagementInstrumentation(errorEvent);
                return false;
            }

            // An address is derived even when the pattern does not match; it is then empty and
            // still goes through the flow check below.
            address = GetAddressFromFileName(fileName, MatchFullPath);
            // Without FlowId no directory check is made and any derived address, even an empty
            // one, is accepted.
            if (!string.IsNullOrEmpty(FlowId))
            {
                // new Guid throws FormatException when FlowId is not in GUID form, and
                // FireAction's per-file catch logs it; the membership check goes through the
                // directory class, not the web API.
                if (!Velderen.Communications.Directory.Directory.IsNodeParticipantInFlow(address, new Guid(FlowId)))
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat("Address {0} cannot be resolved in directory. File {1}", address, fileName);
                    Logger.WriteWarning(sb.ToString());

                    // fire error event
                    var errorEvent = new CommunicationErrorEvent(CommunicationDirection.Inbound,
                        Velderen.Communications.Properties.Settings.Default.NodeName, address, string.Empty, string.Empty,
                        fileName, Thread.GetData(InstrumentationUtils.dataSlot).ToString(),
                        string.Format(sb.ToString()), string.Empty);
                    InstrumentationUtils.FireManagementInstrumentation(errorEvent);
                    return false;
                }
            }
            return true;
        } // </ METODI AUSILIARI DELL'ACTION  >

        private List<string> processedFiles;

        #region Servizi Utilizzati
        /// <summary>
        /// Estrae l'address dal filename a seconda della regola di matching specificata
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="matchFullPath"></param>
        /// <returns></returns>
        private string GetAddressFromFileName(string fileName, bool matchFullPath)
        {
            // A null or empty name throws here, before any pattern is applied.
            if (string.IsNullOrEmpty(fileName))
                throw new ApplicationException(string.Format("Cannot read address from file: {0}", fileName));

            string temp;
            // With matchFullPath the pattern sees the whole path, otherwise only the part after
            // the last separator.
            if (matchFullPath)
                temp = fileName;
            else
                temp = Path.GetFileName(fileName);

            // A null RecipientPattern makes Regex.Match throw. Pattern ^(\w+)_ on
            // C:\in\NODE1_data.xml is applied to NODE1_data.xml and yields NODE1 from group 1.
            Match match = Regex.Match(temp, this.RecipientPattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // If the pattern has no capturing group, group 1 is empty and so is the returned
                // address.
                string address = match.Groups[1].Value;
                return address;
            }
            return string.Empty;
        }
        #endregion Servizi Utilizzati
    }
}
