/*
 * Sends pairs of data and envelope files to a DICOM address with MessagingManager. FireAction
 * reads its settings from the context, asks the DICOM service for a flow instance id, and collects
 * candidate files from a folder scan or from the FileNames left by an earlier action. For each
 * candidate, CanHandleFile derives the partner file by swapping the two prefixes, checks that both
 * files exist, reads the target address from the envelope and checks that the address takes part
 * in the flow. HandleFile then sends the pair, and the pairs handled are written back to
 * FileNames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Communications;
using Velderen.Communications.Directory;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "DicomHandleEnvelopeAction", Name = "Dicom Transfer File (envelope)")]
    public class HostAdapterAction : IActionHandler
    {
        private string flowId;
        private string dataFilePrefix;
        private string envelopeFilePrefix;
        private string addressPrefix;
        private string endpoint;
        private bool sendWithEnvelope;
        /// <summary>
        /// Filled during FireAction with the data and envelope path of each pair sent. It is used
        /// both to skip the partner of a pair already handled and as the new FileNames.
        /// </summary>
        private List<string> processedFiles;

        [ActionProperty]
        public string FlowId
        {
            get { return flowId; }
            set { flowId = value; }
        }

        [ActionProperty]
        public string DataFilePrefix
        {
            get { return dataFilePrefix; }
            set { dataFilePrefix = value; }
        }

        [ActionProperty]
        public string EnvelopeFilePrefix
        {
            get { return envelopeFilePrefix; }
            set { envelopeFilePrefix = value; }
        }

        [ActionProperty]
        public string AddressPrefix
        {
            get { return addressPrefix; }
            set { addressPrefix = value; }
        }

        [ActionProperty]
        public string Endpoint
        {
            get { return endpoint; }
            set { endpoint = value; }
        }

        [ActionProperty]
        public bool SendWithEnvelope
        {
            get { return sendWithEnvelope; }
            set { sendWithEnvelope = value; }
        }

        public void FireAction(ActionContext context)
        {
            // The direct casts need string values; any other type throws InvalidCastException.
            // TryParse leaves a flag false when its value is null or not "true"/"false".
            FlowId = (string)context.Properties["FlowId"];
            EnvelopeFilePrefix = (string)context.Properties["EnvelopeFilePrefix"];
            DataFilePrefix = (string)context.Properties["DataFilePrefix"];
            AddressPrefix = (string)context.Properties["AddressPrefix"];
            Endpoint = (string)context.Properties["Endpoint"];
            bool sendEnvelopes = false;
            bool.TryParse((string)context.Properties["SendWithEnvelope"], out sendEnvelopes);
            SendWithEnvelope = sendEnvelopes;

            string[] files = new string[0];
            bool filesPresent = false;
            string folder = (string)context.Properties["Folder"];
            string filter = (string)context.Properties["Filter"];
            bool includeSubdirectories = false;
            bool.TryParse((string)context.Properties["IncludeSubdirectories"], out includeSubdirectories);
            SearchOption searchOption = includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            // The flow instance id stays null if no proxy is returned, and becomes a fresh Guid if
            // the lookup throws, so sending goes ahead in both cases.
            Guid? flowInstanceId = null;
            try
            {
                string dicomServer = Velderen.Communications.Properties.Settings.Default.DicomServer;
                IDicomService dicomService = RuntimeService.GetNodeProxy(Velderen.Communications.Directory.Directory.GetNode(dicomServer));
                if (dicomService != null)
                {
                    flowInstanceId = dicomService.GetFlowInstanceId(FlowId);
                }
            }
            catch (Exception exc)
            {
                Logger.WriteError(exc);
                flowInstanceId = Guid.NewGuid();
            }

            // FileNames from the context is used only when Folder is empty; those entries bypass
            // the DataFilePrefix test below because filesPresent is set.
            if (string.IsNullOrEmpty(folder))
            {
                if (context.Properties["FileNames"] != null)
                {
                    files = (string[])context.Properties["FileNames"];
                    filesPresent = true;
                }
            }
            else
            {
                // The folder scan applies filter and recurses only when IncludeSubdirectories
                // parsed as true.
                files = System.IO.Directory.GetFiles(folder, filter, searchOption);
            }
            // With no Folder and no FileNames, files is still the empty array and the action ends
            // here, leaving the context's FileNames as it was.
            if (files.Length == 0)
            {
                CommunicationEvent newEvent = new CommunicationEvent();
                newEvent.Message = "Data flow started. No file found";
                newEvent.CommDirection = CommunicationDirection.Outbound;
                Logger.WriteInfo("Data flow started. No file found.");
                InstrumentationUtils.FireManagementInstrumentation(newEvent);
                return;
            }

            StringBuilder sb = new StringBuilder("Send using Envelope - File names from context:").Append(Environment.NewLine);

            foreach (string file in files)
            {
                sb.Append(file).Append(Environment.NewLine);
            }
            sb.Remove(sb.Length - 1, 1);
            Logger.WriteInfo(sb.ToString());

            CommunicationEvent newEvent2 = new CommunicationEvent();
            newEvent2.Message = sb.ToString();
            newEvent2.CommDirection = CommunicationDirection.Outbound;
            InstrumentationUtils.FireManagementInstrumentation(newEvent2);

            MessagingManager com = new MessagingManager();
            processedFiles = new List<string>();
            foreach (string file in files)
            {
                try
                {
                    // A scanned file must start with DataFilePrefix, so envelopes are reached only
                    // through their data file. The processedFiles check keeps a pair from being
                    // sent twice when both halves are listed: FileNames holding D_1 and E_1 sends
                    // once, and E_1 is then skipped.
                    if ((Path.GetFileName(file).StartsWith(DataFilePrefix, StringComparison.InvariantCultureIgnoreCase) || filesPresent)
                        && !processedFiles.Exists(p => string.Equals(p, file, StringComparison.OrdinalIgnoreCase)))
                    {
                        string address;
                        string envelopeFile;
                        string dataFile;
                        // A pair that fails any check has already raised its own error event; only
                        // pairs that are sent reach processedFiles.
                        if (CanHandleFile(file, out address, out envelopeFile, out dataFile))
                        {
                            HandleFile(com, address, envelopeFile, dataFile, flowInstanceId);
                            // Both halves are recorded even when SendWithEnvelope is false and
                            // only the data file was sent.
                            processedFiles.Add(dataFile);
                            processedFiles.Add(envelopeFile);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // An exception for one file, such as an empty envelope or a FlowId that is not
                    // a GUID, is logged and the loop moves on.
                    Logger.WriteError("Error processing {0} \r\n {1}", file, exc);
                }
            }
            context.Properties["FileNames"] = processedFiles.ToArray();
        }

        /// <summary>
        /// Builds a new DicomAddress from the envelope's address and Endpoint for each send; the
        /// data file always goes first.
        /// </summary>
        private void HandleFile(MessagingManager com, string address, string envelopeFile, string dataFile, Guid? flowInstanceId)
        {
            Logger.WriteInfo("Sending data file {0} to {1}", dataFile, address);
            com.SendFile(new DicomAddress(address, Endpoint), dataFile, null, flowInstanceId, FlowId);
            if (SendWithEnvelope)
            {
                Logger.WriteInfo("Sending envelope file {0} to {1}", envelopeFile, address);
                com.SendFile(new DicomAddress(address, Endpoint), envelopeFile, null, flowInstanceId, FlowId);
            }
        }

        /// <summary>
        /// Derives the pair from the file name: with prefixes "D_" and "E_", data file D_7.txt
        /// gives envelope E_7.txt in the same folder, and an envelope gives its data file the other
        /// way round. The data prefix matches case-insensitively and the envelope prefix
        /// case-sensitively; if both match, the envelope branch wins because it runs second.
        /// Returns false, after logging and firing a CommunicationErrorEvent, when neither prefix
        /// matches, either file is missing or the address is not in the flow.
        /// </summary>
        private bool CanHandleFile(string fileName, out string address, out string envelopeFile, out string dataFile)
        {
            envelopeFile = string.Empty;
            dataFile = string.Empty;
            address = string.Empty;
            if (Path.GetFileName(fileName).StartsWith(DataFilePrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                dataFile = fileName;
                string newName = ReplaceFirstOccurrence(Path.GetFileName(fileName), DataFilePrefix, EnvelopeFilePrefix);
                envelopeFile = Path.Combine(Path.GetDirectoryName(fileName), newName);
            }
            if (Path.GetFileName(fileName).StartsWith(EnvelopeFilePrefix, StringComparison.InvariantCulture))
            {
                envelopeFile = fileName;
                string newName = ReplaceFirstOccurrence(Path.GetFileName(fileName), EnvelopeFilePrefix, DataFilePrefix);
                dataFile = Path.Combine(Path.GetDirectoryName(fileName), newName);
            }
            if (dataFile == string.Empty && envelopeFile == string.Empty)
            {
                Logger.WriteError("File {0} doesn't match the prefix {1} or {2}.", fileName, DataFilePrefix, EnvelopeFilePrefix);

                // address is still empty at this point, so the event's destination is blank in
                // this and the next two error events.
                CommunicationErrorEvent errorEvent = new CommunicationErrorEvent(
                    CommunicationDirection.Outbound,
                    Velderen.Communications.Properties.Settings.Default.NodeName, // from
                    address, // to
                    string.Empty, //messageId
                    string.Empty, // fromProgram
                    dataFile, // xactionType
                    System.Threading.Thread.GetData(InstrumentationUtils.dataSlot).ToString(), // xactionContext
                    String.Format("File {0} doesn't match the prefix {1} or {2}.", fileName, DataFilePrefix, EnvelopeFilePrefix), // message
                    string.Empty);
                InstrumentationUtils.FireManagementInstrumentation(errorEvent);
                return false;
            }
            else if (!File.Exists(dataFile))
            {
                Logger.WriteError("Data file {0} is not present.", dataFile);
                CommunicationErrorEvent errorEvent = new CommunicationErrorEvent(
                    CommunicationDirection.Outbound,
                    Velderen.Communications.Properties.Settings.Default.NodeName, // from
                    address, // to
                    string.Empty, //messageId
                    string.Empty, // fromProgram
                    dataFile, // xactionType
                    System.Threading.Thread.GetData(InstrumentationUtils.dataSlot).ToString(), // xactionContext
                    String.Format("Data file {0} is not present.", dataFile), // message
                    string.Empty);
                InstrumentationUtils.FireManagementInstrumentation(errorEvent);
                return false;
            }
            else if (!File.Exists(envelopeFile))
            {
                Logger.WriteError("Envelope file {0} is not present.", envelopeFile);
                CommunicationErrorEvent errorEvent = new CommunicationErrorEvent(
                    CommunicationDirection.Outbound,
                    Velderen.Communications.Properties.Settings.Default.NodeName, // from
                    address, // to
                    string.Empty, //messageId
                    string.Empty, // fromProgram
                    dataFile, // xactionType
                    System.Threading.Thread.GetData(InstrumentationUtils.dataSlot).ToString(), // xactionContext
                    String.Format("Envelope file {0} is not present.", envelopeFile), // message
                    string.Empty);
                InstrumentationUtils.FireManagementInstrumentation(errorEvent);
                return false;
            }

            // The address is read only once both files are known to exist. new Guid(FlowId) throws
            // FormatException for a non-GUID FlowId, and that exception goes to FireAction's
            // per-file catch.
            address = GetAddressFromEnvelope(envelopeFile);
            if (!Velderen.Communications.Directory.Directory.IsNodeParticipantInFlow(address, new Guid(FlowId)))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Address {0} cannot be resolved in directory. File {1}", address, dataFile);
                if (SendWithEnvelope)
                {
                    sb.AppendFormat(" and {0}", envelopeFile);
                }
                sb.Append(" will not be processed.");
                Logger.WriteWarning(sb.ToString());
                CommunicationErrorEvent errorEvent = new CommunicationErrorEvent(
                    CommunicationDirection.Outbound,
                    Velderen.Communications.Properties.Settings.Default.NodeName, // from
                    address, // to
                    string.Empty, //messageId
                    string.Empty, // fromProgram
                    dataFile, // xactionType
                    System.Threading.Thread.GetData(InstrumentationUtils.dataSlot).ToString(), // xactionContext
                    String.Format(sb.ToString()), // message
                    string.Empty);
                InstrumentationUtils.FireManagementInstrumentation(errorEvent);
                return false;
            }
            return true;	
        }

        /// <summary>
        /// Reads only the first line and removes every occurrence of AddressPrefix from it: with
        /// prefix "ADDR=", the line "ADDR=NODE01" gives "NODE01". An empty envelope makes ReadLine
        /// return null, so Replace throws and the caller's catch skips the pair.
        /// </summary>
        private string GetAddressFromEnvelope(string envelopeFile)
        {
            if (string.IsNullOrEmpty(envelopeFile))
                throw new ApplicationException(String.Format("Cannot read address from envelope file: {0}", envelopeFile));
            string line = string.Empty;
            using (StreamReader reader = File.OpenText(envelopeFile))
            {
                line = reader.ReadLine();
            }

            return line.Replace(AddressPrefix, "");
        }

        /// <summary>
        /// Finds oldValue by comparing upper-cased copies, then removes oldValue.Length characters
        /// at that position and inserts newValue, keeping the rest of the original casing:
        /// ("d_7.txt", "D_", "E_") gives "E_7.txt". When oldValue is absent it returns an empty
        /// string, not the original.
        /// </summary>
        public static string ReplaceFirstOccurrence(string original, string oldValue, string newValue)
        {
            int pos = original.ToUpper().IndexOf(oldValue.ToUpper());
            if (pos >= 0)
                return original.Remove(pos, oldValue.Length).Insert(pos, newValue);
            else
            {
                return string.Empty;
            }
        }
    }
}
