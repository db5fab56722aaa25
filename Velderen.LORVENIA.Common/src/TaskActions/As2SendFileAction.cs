/*
 * Sends files to the configured AS2 listener, with one post per file for each subscribed address.
 * FireAction loads the shared AS2 configuration once, reads the addresses from the XML
 * subscription and its other settings from the context, then takes files from a listing of Folder
 * or from the FileNames left by an earlier action. Each post carries the file through EDIData,
 * plus a JSON DicomMessage in the Message header that names the recipient, flow and correlation
 * id. Afterwards FileNames holds the posted files and NotProcessedFileNames the failed ones, for
 * the next action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velderen.Communications;
using Velderen.Communications.Helpers;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Interfaces;
using Velderen.TaskScheduler.Reflection;
using nsoftware.IPWorksEDI;
using Velderen.Communications.Directory;
using Velderen.Communications.Properties;
using Velderen.Common.Logging;
using Velderen.Common.Instrumentation;

namespace Velderen.LORVENIA.Common.TaskActions
{
	[ActionType(Id = "As2SendFileAction", Name = "As2 Transfer File")]
	public class As2SendFileAction : IActionHandler
	{
		/// <summary>
		/// Shared by every instance and fetched from the directory only on the first FireAction;
		/// later runs reuse it even if the directory's AS2 settings change.
		/// </summary>
		static As2Configuration as2Configuration;
		DicomAddress[] addresses;
		string flowId;
		string folder;
		string filter;
		bool includeSubdirectories;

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
		/// An empty or null subscription leaves addresses as it was. Otherwise the XML must be a
		/// serialized DicomAddress array, and a malformed document reaches the caller as
		/// InvalidOperationException.
		/// </summary>
		public void LoadAddressesFromSubscription(string subscription)
		{
			if (string.IsNullOrEmpty(subscription))
				return;
			try
			{
				this.addresses = (DicomAddress[])
										new System.Xml.Serialization.XmlSerializer(typeof(DicomAddress[])).Deserialize(new StringReader(subscription));
			}
			catch (System.InvalidOperationException e)
			{
				throw e;
			}
		}
		List<string> processedFiles;
		List<string> notProcessedFiles;

		public void FireAction(ActionContext context)
		{
			string nodeName = Settings.Default.NodeName;
			if (as2Configuration == null)
				as2Configuration = Velderen.Communications.Directory.Directory.GetAs2Configuration();

			LoadAddressesFromSubscription(context.Subscription);

            // Context values replace whatever was set through the properties, so each run is
            // driven by the context alone.
            FlowId = (string)context.Properties["FlowId"];
            Folder = (string)context.Properties["Folder"];
            Filter = (string)context.Properties["Filter"];

			Folder = NodeHelper.HandleDynamicFields(Folder);
			string[] fileNames = new string[0];

			Guid? correlationid = null;
			string dicomServerName = Settings.Default.DicomServer;
			Node node = Velderen.Communications.Directory.Directory.GetNode(dicomServerName);
			// The flow instance id is optional: if the proxy can't be reached, the error is
			// logged, correlationid stays null and sending goes on.
			try
			{
				var s = RuntimeService.GetNodeProxy(node);
				if (s != null)
				{
                    correlationid = s.GetFlowInstanceId(FlowId);
				}
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }

			if (!string.IsNullOrEmpty(this.Folder))
			{
				bool includeSubdirectoriesValue;
				// A missing or unparsable value leaves includeSubdirectoriesValue false, so only
				// the top folder is searched.
				bool.TryParse((string)context.Properties["IncludeSubdirectories"], out includeSubdirectoriesValue);
				this.IncludeSubdirectories = includeSubdirectoriesValue;
				SearchOption searchOption = this.IncludeSubdirectories ?
					SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

				fileNames = System.IO.Directory.GetFiles(this.Folder,
					this.Filter,
					searchOption);

				// When no file matches, this empty array is what later actions see, since the send
				// branch below is skipped.
				context.Properties["FileNames"] = fileNames;
            }
			else
			{
				// With no Folder, the file list comes from an earlier action in the chain; if none
				// was left, the list stays empty.
				if (context.Properties["FileNames"] != null)
					fileNames = (string[])context.Properties["FileNames"];
			}

			if (fileNames.Length == 0)
			{
				CommunicationEvent commEventNoFiles = new CommunicationEvent();
				commEventNoFiles.Message = "Data flow started. No file found";
				commEventNoFiles.CommDirection = CommunicationDirection.Outbound;

			   Logger.WriteInfo("Data flow started. No file found.");
			   InstrumentationUtils.FireManagementInstrumentation(commEventNoFiles);
			}
			else
			{
				StringBuilder files = new StringBuilder("Data flow started. Sending files:").Append(Environment.NewLine);
				foreach (string s in fileNames)
				{
					files.Append(s).Append(Environment.NewLine);
				}
				files.Remove(files.Length-1, 1);
				Logger.WriteInfo(files.ToString());

				CommunicationEvent commEvent = new CommunicationEvent();
				commEvent.Message = files.ToString();
				commEvent.CommDirection = CommunicationDirection.Outbound;
				InstrumentationUtils.FireManagementInstrumentation(commEvent);

				// One sender is configured once and reused for every file and address; only the
				// request header and EDIData change per post.
				As2sender post = new As2sender();
				post.AS2From = Settings.Default.As2From;
				post.AS2To = as2Configuration.ListenerTo;
				post.MDNTo = "as2@nsoftware.com";
				post.MDNOptions = "";
				post.MDNDeliveryOption = "";
				post.URL = as2Configuration.ListenerUrl;
				post.Timeout = 1000000;

				processedFiles = new List<string>();
				notProcessedFiles = new List<string>();

				foreach (string fileName in fileNames)
				{
					try
					{
						// Files listed earlier may be gone by now; they are skipped with a warning
						// and land in neither result list.
						if (!System.IO.File.Exists(fileName))
						{
							Logger.WriteWarning("Cannot send file {0}. It no longer exists.", fileName);
							continue;
						}
						FileInfo fileInfo = new FileInfo(fileName);
						foreach (DicomAddress dicomAddress in addresses)
						{
							DicomMessage<byte[]> message = new DicomMessage<byte[]>();
							// The body stays empty because the file content travels through
							// EDIData. The chunk info describes the whole file as a single chunk
							// at offset 0, with a fresh correlation id per message.
							message.Body = new byte[0];

							message.ChunkInfo.IsChunk = true;
							message.ChunkInfo.TotalSize = fileInfo.Length;
							message.ChunkInfo.ChunkOffset = 0;
							message.ChunkInfo.CorrelationId = Guid.NewGuid();

							message.FileName = fileInfo.Name;
							message.Recipient = dicomAddress;
							message.CorrelatedId = correlationid;
							message.Properties["FlowId"] = flowId;
							message.Sender =  nodeName;

							string jsonmessage = JsonHelper.DicomMessageToJson(message);

							post.SetRequestHeader("Message", jsonmessage);
							post.EDIData = new EDIData();
							post.EDIData.Filename = fileName;
							post.Post();
							// Added once per address, so a file sent to two addresses appears
							// twice; if a later address fails, the file is in both lists.
							processedFiles.Add(fileName);
						}
					}
					catch (IPWorksEDIException e)
					{
						notProcessedFiles.Add(fileName);
						Logger.WriteError("Transmission was unsuccessful: " + e.Message);
						if (post.MDNReceipt != null)
						{
							Logger.WriteError("####### MDN Receipt errors:\r\n" +
								"####### Headers\r\n" +
								post.MDNReceipt.Headers +
								"\r\n\r\n####### Content\r\n" +
								post.MDNReceipt.Content +
								"\r\n\r\n####### Message \r\n" +
								post.MDNReceipt.Message +
								"\r\n\r\n####### MDN\r\n" +
								post.MDNReceipt.MDN +
								"\r\n\r\n####### END MDN Receipt errors\r\n");
						}

					}
					catch (Exception e)
					{
						notProcessedFiles.Add(fileName);
						Logger.WriteError("Error processing {0} \r\n {1}", fileName, e);
					}
					finally
					{
					}
				}
				// Later actions receive only the posted files in FileNames.
				context.Properties["FileNames"] = processedFiles.ToArray();
				context.Properties["NotProcessedFileNames"] = notProcessedFiles.ToArray();
			}
		}
	}
}
