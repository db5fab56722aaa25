/*
 * Sends files to each configured DICOM address over a single MessagingManager that is created
 * after the file list is built. FireAction loads the addresses from the XML subscription and reads
 * FlowId, Folder and Filter from the context. It then asks the DICOM server node for a flow
 * instance id, going on with null if that fails. The files come from a fresh folder search or,
 * when no folder is set, from FileNames left in the context by an earlier action. Each existing
 * file goes to each address, and the sent and failed paths are written back to the context for
 * later actions.
 */
using Velderen.Communications;
using Velderen.Communications.Directory;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using Velderen.MultipleNotificationMaker;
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
using Velderen.Communications.Properties;

namespace Velderen.LORVENIA.Common.TaskActions
{
    /// <summary>
    /// Sends files through the DICOM service instead of the web API, reusing one MessagingManager
    /// for all files and addresses.
    /// </summary>
    [ActionType(Id = "DicomHandleFileAction", Name = "Dicom Transfer File")]
    public class DicomHandleFileAction : IActionHandler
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
        /// Rebuilt on each FireAction run; they hold the sent and failed paths of the latest run.
        /// </summary>
        List<string> processedFiles;
        List<string> notProcessedFiles;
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
        /// Replaces the address array with the one deserialized from the subscription XML; a null
        /// or empty subscription keeps the current value, which may still be null.
        /// </summary>
        public void LoadAddressesFromSubscription(string subscription)
        {
            if (string.IsNullOrEmpty(subscription))
                return;

            try
            {
                // Shared Configuration Subscriptions
                XmlSerializer serializer = new XmlSerializer(typeof(DicomAddress[]));
                // XmlSerializer reports malformed XML as InvalidOperationException, which is
                // rethrown here and ends the action before anything is sent.
                this.addresses = (DicomAddress[])serializer.Deserialize(new StringReader(subscription));
            }
            catch (InvalidOperationException ex)
            {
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


            // A null folder becomes empty, which sends control to the branch below that reuses
            // FileNames from the context.
            this.Folder = string.IsNullOrEmpty(folder) ? string.Empty : NodeHelper.HandleDynamicFields(this.Folder);

            bool includeSubfolders = false;

            string[] files = new string[0];

            Guid? flowInstanceId = null;
            try
            {
                //DICOM Server
                string dicomServer = Settings.Default.DicomServer;
                // The flow instance id comes from the configured DICOM server node; a null proxy
                // leaves it null.
                IDicomService dicomService = RuntimeService.GetNodeProxy(Velderen.Communications.Directory.Directory.GetNode(dicomServer));

                if (dicomService != null)
                {
                    flowInstanceId = dicomService.GetFlowInstanceId(FlowId);
                }

            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, and the files are still sent with a null flow
                // instance id.
                Logger.WriteError(ex);
                //continue operation
            }

            if (!string.IsNullOrEmpty(this.Folder))
            {
                // The flag is read only when a folder is searched; a missing or unparsable value
                // leaves it false.
                bool.TryParse((string)context.Properties["IncludeSubdirectories"], out includeSubfolders);
                this.IncludeSubdirectories = includeSubfolders;

                SearchOption searchOption = this.IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // Filter must be set when Folder is, since Directory.GetFiles throws on a null
                // pattern and this call sits outside any catch.
                files = System.IO.Directory.GetFiles(this.Folder, this.Filter, searchOption);
                // Publishes every file found now; the list of sent files replaces it at the end.
                context.Properties["FileNames"] = files;
            }
            else
            {
                // Without a folder, the list comes from an earlier action; if that key is null,
                // the empty array leads to the no-file exit.
                if (context.Properties["FileNames"] != null)
                    files = (string[])context.Properties["FileNames"];
            }

            // The client is disposed even on the early return when no file is found.
            using (MessagingManager dicomClient = new MessagingManager())
            {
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

                // Trims one character, the last of the final newline, before the list is logged
                // and raised as an event.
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
                        // A file removed between listing and sending is skipped and goes into
                        // neither result list.
                        if (!File.Exists(file))
                        {
                            Logger.WriteWarning("Cannot send file {0}. It no longer exists.", file);
                            continue;
                        }

                        // addresses must already be set by the subscription or the Addresses
                        // property; any exception here moves on to the next file, so the remaining
                        // addresses are not tried for this one.
                        foreach (DicomAddress address in addresses)
                        {
                            // Null here is the file name argument; the callee decides the name.
                            dicomClient.SendFile(address, file, null, flowInstanceId, this.FlowId);
                            // One entry per address, so files repeat when several nodes are
                            // configured.
                            processedFiles.Add(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        notProcessedFiles.Add(file);
                        Logger.WriteError("Error processing {0} \r\n {1}", file, ex);
                    }
                }

                // Example: with files a and b and two addresses, if a is sent and b is missing,
                // FileNames becomes [a, a] and NotProcessedFileNames is empty.
                context.Properties["FileNames"] = processedFiles.ToArray();
                context.Properties["NotProcessedFileNames"] = notProcessedFiles.ToArray();
            }
        }
    }
}
