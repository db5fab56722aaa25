using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Management.Instrumentation;
using System.Threading;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Datum.Encryption;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Newtonsoft.Json;
using Velderen.Common.FileSystem;
using Logger = Velderen.Common.Logging.Logger;
namespace Velderen.Communications
{
    /// <summary>
    /// A messagehandler for communication via Http transparently encapsulating HTTP protocol intricacies 
    /// </summary>
    public class WebApiMessageHandler : IMessageHandler, IDisposable
    {
        /// <summary>
        /// Handler that has an identity server issue a token and then calls a web API to register a
        /// file for a node; it uploads no file contents itself.
        /// </summary>
        private Node node = null;   // Associated node, if any

        static HandlerCapabilites _capabilities;
        static string _urlWebApi;
        /// <summary>
        /// The token is cached in a static field and shared by every instance and thread of this
        /// handler.
        /// </summary>
        static TokenInfo _tokenInfo;

        static WebApiMessageHandler()
        {
            _tokenInfo = null;
            _capabilities = new HandlerCapabilites();
            _capabilities.MaxMessageSize = Int64.MaxValue;
            _capabilities.CanSendFiles = true;

            // The API base URL is read once, when the type is first used, so later changes to the
            // setting do not affect it.
            _urlWebApi = Properties.Settings.Default.WebApiProtocolServerUrl;
        }

		/// <summary>
		/// Capabilities for this messagehandler
		/// </summary>
		public HandlerCapabilites Capabilities
		{
			get { return _capabilities; }
		}

		/// <summary>
		/// The associated node
		/// </summary>
		public Node Node
		{
			get { return node; }
			set { node = value; }
		}

		/// <summary>
		/// The event handler for a received message. Associate this with a delegate of
		/// the form void MessageDelegateName(IMessage message). Messages will be delivered
		/// here if you've called Listen() and/or SetListenerForMessage or SetListenerForFile.
		/// </summary>
		public event MessageReceivedEventHandler MessageReceived;

		public void Dispose()
		{
		}

		/// <summary>
		/// Initialize the messagehandler before use. Must be done before any processing takes place.
		/// </summary>
		/// <param name="config">a NameValueCollection of configuration parameters that tailor the nature
		/// of operation. Each handler defines its own subset of settings which must be present in .config
		/// for applications using it</param>
		public void Initialize(NameValueCollection config)
		{
		}    

        /// <summary>
        /// Wait for an inbound message
        /// </summary>
        public void Listen(Binding binding)
        {
            throw new System.NotSupportedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Return the next queued inbound message, waiting up to the timeout value if none are
        /// available.
        /// </summary>
        /// <param name="timeout">the time to wait before returning</param>
        /// <returns>the received message, or null if the timeout interval elapsed</returns>
        public IMessage Receive(Binding binding, int timeout)
        {
	        throw new System.NotSupportedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Send a message
        /// </summary>
        /// <param name="binding">an object describing connection target</param>
        /// <param name="message">the message to send</param>
        /// <returns>true if send was successful, false otherwise</returns>
        public bool Send(Binding binding, IMessage message)
        {
            Logger.Write("------------------- SEND WebApiMessagehandler");
            throw new NotSupportedException("WebApiMessageHandler: The method or operation is not supported.");
        }

        public bool SendFile(Binding binding, DicomAddress destnode, string localFilePath, string remoteName)
        {
	        Logger.Write("------------------- SENDFILE WebApiMessagehandler");

	        bool result = true;

	        // The API gets the local file name without path or extension; remoteName is never
	        // used.
	        string remoteFileName = Path.GetFileNameWithoutExtension(localFilePath);
			int retry = Math.Max(binding.Retry, 1);

			while (retry > 0)
			{
				try
				{
					// GET TOKEN
					if (_tokenInfo == null || WebApiTools.IsTokenExpired(_tokenInfo.Access_Token))
					{
						Logger.WriteInfo("Get new token");
						_tokenInfo = WebApiTools.GetTokenInfo(WebApiTools.TypeToken.Upload, Properties.Settings.Default.AuthorityIdentityServerUrl, "", "");
						Logger.WriteInfo("DATA TOKEN_INFO " + _tokenInfo.Dump());
					}

									
					// CALL API to promote
					MoveAndChangeLocalFilePath(_urlWebApi, remoteFileName, destnode.NodeName, _tokenInfo.Access_Token);

					retry = -1;
				}
				catch (Exception e)
				{
					// The format items are in a different order: {1} and {2} are the attempt
					// counters and {0} is the exception.
					string errMessage = string.Format("try {1} of {2} - SendFile WebApi Error: {0}", e, binding.Retry - retry + 1, binding.Retry);

					SendExceptionEvent(e, errMessage);

					if (retry > 1)
					{
						LogEntry logEntry = new LogEntry();
						logEntry.Message = errMessage;
						logEntry.Categories.Add("Trace");
						logEntry.Severity = System.Diagnostics.TraceEventType.Warning;
						logEntry.ExtendedProperties.Add("Filename", localFilePath);
						Logger.Write(logEntry);

						retry--;

						if (binding.Delay > 0)
							Thread.Sleep(binding.Delay * 1000);
					}
					else
						throw;
				}
			}

	        return result;
        }

		private void SendExceptionEvent(Exception ex, string message)
		{
			CommunicationEvent instrumentationEvent = new CommunicationEvent();

			Logger.WriteError(message);
			Logger.WriteError(ex);

			instrumentationEvent.Message = message;
			instrumentationEvent.TraceEventType = System.Diagnostics.TraceEventType.Error;

			InstrumentationUtils.FireManagementInstrumentation(instrumentationEvent);

			Logger.WriteInfo(instrumentationEvent.Message);
		}
		
		private void MoveAndChangeLocalFilePath(string url, string localFilePathGuid, string nodeName, string token)
		{
			string apiUrl = url + "/api/Files/LocalPath/Change/" + localFilePathGuid + "/" + nodeName;

			string message = string.Format("Calling ----------> LocalPath change: {0}", apiUrl);
			Logger.WriteInfo(message);

			var client = WebApiTools.GetWebClientWithToken(token);

			// Sends an empty POST body; a non-success HTTP status makes WebClient throw, and
			// SendFile then retries.
			var result = client.UploadString(apiUrl, "");
		}
	}
}
