/*
 * Sends and receives messages for a local node. The constructors, or InitializeDefault, pick the
 * local node, endpoint and binding. Listen and Receive build one incoming handler through
 * MessageHandlerFactory on first use. Received messages are decompressed and passed to the
 * instance event and to the static event. Outbound paths resolve a destination binding from the
 * directory, create a handler for each call and go through SendMessage, which stamps the sender,
 * may compress the message and retries. A file goes whole when the handler can send files;
 * otherwise it is split into chunks that share a correlation id. A separate path posts the file as
 * a multipart HTTP form, with instrumentation events around file sends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Management.Instrumentation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Velderen.Common.FileSystem;
using Velderen.Common.Helpers;
using Velderen.Common.Instrumentation;
using Velderen.Common.Logging;
using Velderen.Communications.Directory;
using Velderen.Communications.Properties;
namespace Velderen.Communications
{
    public class MessagingManager : IDisposable
    {
        /// <summary>
        /// Created once by EnsureIncoming, with the binding of whichever call comes first (Listen
        /// or Receive). Later calls reuse it even if they would pick a different binding. Dispose
        /// releases it.
        /// </summary>
        private IMessageHandler _incoming;

        /// <summary>
        /// A null value means the instance is not initialized, and Listen and Receive then throw.
        /// The send paths read its Name for the Sender field, so they also need it set.
        /// </summary>
        private Node localNode;
        private Binding _localBinding;

        public Binding LocalBinding { get { return _localBinding; } set { _localBinding = value; } }

        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Static, so every instance and HandleMessageReceived share one subscriber list.
        /// ClearHandlers empties it for all of them.
        /// </summary>
        public static event MessageHandler MessageReceivedEvent;

        public string NodeName { get { return localNode == null ? string.Empty : localNode.Name; } }

        /// <summary>
        /// Chains to Initialize with a null endpoint and protocol. The node named by
        /// Settings.Default.NodeName is then used with its default endpoint and binding.
        /// </summary>
        public MessagingManager()
            : this(null, null)
        { }

        public MessagingManager(string endpoint)
            : this(endpoint, null)
        { }

        public MessagingManager(string endpoint, string protocol)
            : this(null, endpoint, protocol) { }

        /// <summary>
        /// A node passed in is kept. Initialize loads one by the configured name only when this
        /// argument is null.
        /// </summary>
        public MessagingManager(Node node, string endpoint, string protocol)
        {
            localNode = node;
            Initialize(Settings.Default.NodeName, endpoint, protocol);
        }

        /// <summary>
        /// Skips Initialize, so LocalBinding stays null until the caller sets it, as
        /// InitializeDefault does.
        /// </summary>
        public MessagingManager(Node node)
        {
            localNode = node;
        }
        /// <summary>
        /// When the node has no default endpoint, builds one named "DicomMessaging" with a
        /// "remoting" binding on the node's IP address, and links binding, endpoint and node back
        /// to each other. An existing default endpoint is used as it is, so LocalBinding may end up
        /// null when that endpoint has no DefaultBinding.
        /// </summary>
        public static MessagingManager InitializeDefault(Node node)
        {
            MessagingManager listener = null;

            if (node.DefaultEndpoint == null)
            {
                node.DefaultEndpoint = new EndPoint();
                node.DefaultEndpoint.Name = "DicomMessaging";
                node.DefaultEndpoint.Node = node;
                if (node.DefaultEndpoint.DefaultBinding == null)
                {
                    node.DefaultEndpoint.DefaultBinding = new Binding(node.IPAddress, "remoting");
                    node.DefaultEndpoint.DefaultBinding.EndPoint = node.DefaultEndpoint;
                }
            }
            Logger.Write("Initializing Messaging Manager using default configuration. Node: [{0}]", node.Name);
            listener = new MessagingManager(node);
            listener.LocalBinding = node.DefaultEndpoint.DefaultBinding;
            return listener;
        }

        /// <summary>
        /// Failures do not throw: a missing node, endpoint or binding is logged and the method
        /// returns, leaving LocalBinding null. With no protocol, the DefaultBinding property is
        /// read directly rather than GetDefaultBinding, so an endpoint with a single non-default
        /// binding still yields null here.
        /// </summary>
        private void Initialize(string nodename, string endpoint, string protocol)
        {
            Logger.Write("Initializing Messaging Manager. Node: {0}, Endpoint: {1}, Protocol: {2}", nodename ?? "<default>", endpoint ?? "<default>", protocol ?? "<default>");

            if (localNode == null) localNode = Directory.Directory.GetNode(nodename);

            if (localNode == null)
            {
                Logger.WriteError("Cannot obtain node \"{0}\" configuration.", nodename);
                return;
            }
            EndPoint endpt;
            if (!string.IsNullOrEmpty(endpoint))
            {
                endpt = localNode.GetEndpoint(endpoint);
            }
            else
            {
                endpt = localNode.DefaultEndpoint;
            }

            if (endpt == null)
            {
                Logger.WriteInfo("Null endpoint for node [{0}]", nodename);
                return;
            }

            if (!string.IsNullOrEmpty(protocol))
            {
                LocalBinding = endpt.GetBinding(protocol);
            }
            else
            {
                LocalBinding = endpt.DefaultBinding;
            }

            if (LocalBinding == null)
            {
                Logger.WriteWarning("No default binding configured for node {0}", nodename);
            }
            return;
        }

        /// <summary>
        /// The handler must exist before its Node and event can be set. The subscription is made
        /// before Listen starts, so a message that arrives early still reaches OnIncomingMessage.
        /// </summary>
        public void Listen()
        {
            if (localNode == null) throw new ApplicationException("Not Initialized");
            EnsureIncoming(_localBinding);
            _incoming.Node = localNode;
            _incoming.MessageReceived += OnIncomingMessage;
            _incoming.Listen(_localBinding);
        }

        /// <summary>
        /// A message taken by the listening handler goes to this manager's MessageReceived
        /// subscribers and, when there are any, to the static MessageReceivedEvent ones.
        /// </summary>
        private void OnIncomingMessage(object sender, MessageReceivedEventArgs e)
        {
            if (e.Message.Compressed) MessageCompressor.Decompress(e.Message);
            if (MessageReceived != null) MessageReceived(this, e);
            // The endpoint name passed to static subscribers comes from LocalBinding.EndPoint, so
            // LocalBinding and its EndPoint must both be set while listening.
            if (MessageReceivedEvent != null) HandleMessageReceived(_localBinding.EndPoint.Name, e.Message);
        }

        public static void ClearHandlers()
        {
            MessageReceivedEvent = null;
        }
        /// <summary>
        /// Dispatches to the static event shared by every instance. With no subscriber it throws
        /// rather than dropping the message, and compressed messages go through
        /// MessageCompressor.Decompress before subscribers see them. Errors are logged and rethrown.
        /// </summary>
        internal static void HandleMessageReceived(string endpointName, IMessage message)
        {
            try
            {
                if (MessageReceivedEvent == null)
                {
                    throw new InvalidOperationException("There is no message interceptor created. Message cannot be handled.");
                }
                if (message.Compressed)
                {
                    MessageCompressor.Decompress(message);
                }
                MessageReceivedEvent(endpointName, message);
            }
            catch (Exception exc)
            {
                Logger.WriteError("MessagingManager Exception\r\n: " + exc.ToString());
                throw;
            }

        }
        /// <summary>
        /// Receives on the node's default endpoint and its default binding, not on LocalBinding. If
        /// no handler exists yet, that binding also decides what kind of handler is created.
        /// </summary>
        public IMessage Receive(int timeout)
        {
            if (localNode == null) throw new ApplicationException("Not Initialized");
            Binding b = localNode.GetDefaultEndPoint().GetDefaultBinding();
            EnsureIncoming(b);
            return ReceiveMessage(b, timeout);
        }
        /// <summary>
        /// A timeout of -1 makes ReceiveMessage fall back to the binding's own Timeout.
        /// </summary>
        public IMessage Receive()
        {
            return Receive(-1);
        }

        private void EnsureIncoming(Binding binding)
        {
            if (_incoming == null) _incoming = MessageHandlerFactory.Create(binding);
        }

        /// <summary>
        /// Any negative timeout is replaced by binding.Timeout; for example, Receive() passes -1
        /// and so waits binding.Timeout. Compressed messages are decompressed before they are
        /// returned.
        /// </summary>
        protected virtual IMessage ReceiveMessage(Binding binding, int timeout)
        {
            if (timeout < 0) timeout = binding.Timeout;
            IMessage message = _incoming.Receive(binding, timeout);
            if (message.Compressed)
            {
                MessageCompressor.Decompress(message);
            }
            return message;
        }

        /// <summary>
        /// The shorter overloads fill the missing flow instance id, flow id and transfer id with
        /// null.
        /// </summary>
        public void SendFile(DicomAddress destnode, string filepath, string filename)
        {
            SendFile(destnode, filepath, filename, null);
        }

        public void SendFile(DicomAddress destnode, string filepath, string filename, string flowId)
        {
            SendFile(destnode, filepath, filename, null, flowId);
        }

        public void SendFile(DicomAddress destnode, string filepath, string filename, Guid? flowInstanceId, string flowId)
        {
            SendFile(destnode, filepath, filename, flowInstanceId, flowId, null);
        }

        /// <summary>
        /// Picks the binding in this order: the one passed in; otherwise the configured DicomServer
        /// and DicomEndpoint, which ignores destnode for routing; otherwise destnode's node,
        /// endpoint and protocol. The instrumentation event still records destnode's values. A
        /// start event is fired before sending and a finish event after. On failure an error event
        /// is fired and the exception is rethrown.
        /// </summary>
        public void SendFile(DicomAddress destnode, string filepath, string filename, Guid? flowInstanceId, string flowId, Guid? transferId, Binding bind = null)
        {
            if (bind == null)
            {
                if (!string.IsNullOrEmpty(Settings.Default.DicomServer))
                {
                    bind = GetBinding(Settings.Default.DicomServer, Settings.Default.DicomEndpoint);
                }
                else
                {
                    bind = GetBinding(destnode.NodeName, destnode.EndPoint, destnode.Protocol);
                }
            }

            var evt = new CommunicationEvent();
            evt.CommDirection = CommunicationDirection.Outbound;
            evt.Sender = localNode.Name;
            evt.Recipient = destnode.NodeName;
            evt.Endpoint = destnode.EndPoint;
            evt.Protocol = destnode.Protocol;
            evt.Filename = filename;
            // The event carries a correlated id only when a transfer id is supplied.
            if (transferId.HasValue)
            {
                evt.CorrelatedId = transferId.ToString();
            }
            InstrumentationUtils.FireManagementInstrumentation(new CommunicationStartEvent(evt));

            try
            {
                SendFile(bind, destnode, filepath, filename, flowInstanceId, flowId, transferId);
                InstrumentationUtils.FireManagementInstrumentation(new CommunicationFinishEvent(evt));
            }
            catch (Exception exc)
            {
                InstrumentationUtils.FireManagementInstrumentation(new CommunicationErrorEvent(evt, exc.Message, exc.ToString()));
                throw;
            }
        }
        #region Upload File by integration api Datum web api 
        /// <summary>
        /// Gets a bearer token first, then asks the directory web service (directoryWS, or the URL
        /// in settings when that is empty) for the data flow. The flow decides whether a file hash
        /// is sent. flowId must parse as a Guid. The token request, directory lookup, hashing and
        /// file read happen outside the try, so their exceptions propagate without a
        /// CommunicationErrorEvent, even though the start event may already have fired.
        /// </summary>
        public void SendFileWebApi(DicomAddress destnode, string filePath, string fileName, Guid? flowInstanceId, string flowId, Guid transferId, string urlDatumFilesWebApi, string nodeName, string nodePassword, string authorityIdentityServerUrl, string directoryWS = "")
        {
            // create token              
            TokenInfo _tokenInfo = WebApiTools.GetTokenInfo(WebApiTools.TypeToken.UploadFromNode, authorityIdentityServerUrl, nodeName, nodePassword);
            #region fire Instrumentation communication
            var evt = new CommunicationEvent();
            evt.CommDirection = CommunicationDirection.Outbound;
            evt.Sender = localNode.Name;
            evt.Recipient = destnode.NodeName;
            evt.Endpoint = destnode.EndPoint;
            evt.Protocol = destnode.Protocol;
            evt.Filename = fileName;
            evt.CorrelatedId = transferId.ToString();
            InstrumentationUtils.FireManagementInstrumentation(new CommunicationStartEvent(evt));
            #endregion
            #region create HttpClient
            WSDirectoryProvider directory = new WSDirectoryProvider();
            NameValueCollection initializationParameters = new NameValueCollection {
                    {
                        "WSUrl",
                        string.IsNullOrEmpty(directoryWS) ? Settings.Default.it_velderen_dicom_DirectoryWS_DirectoryWS : directoryWS
                    }
            };
            directory.Initialize(destnode.NodeName, initializationParameters);
            DataFlow dataFlowById = directory.GetDataFlowById(Guid.Parse(flowId));
            string fileHash = null;
            if (dataFlowById.VerifyFileHash)
            {
                fileHash = HashHelper.ComputeFileHash(filePath);
            }
            using (var client = new HttpClient())
            {
                var form = new MultipartFormDataContent();
                using (var fs = File.OpenRead(filePath))
                {
                    using (var streamContent = new StreamContent(fs))
                    {
                        // The whole file is read into memory before the form is built, and the
                        // file stream is closed before the request is sent.
                        var fileContent = new ByteArrayContent(streamContent.ReadAsByteArrayAsync().Result);
                        fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                        form.Add(fileContent, "Body", fileName);
                    }
                }
                var fileNameContent = new StringContent(fileName, Encoding.UTF8);
                form.Add(fileNameContent, "FileName");
                // For a null flowInstanceId, Nullable ToString yields an empty string, so the
                // CorrelatedId part is then sent empty.
                var correlatedIdContent = new StringContent(flowInstanceId.ToString(), Encoding.UTF8);
                form.Add(correlatedIdContent, "CorrelatedId");
                var senderContent = new StringContent(localNode.Name, Encoding.UTF8);
                form.Add(senderContent, "Sender");
                var recipientNodeNameContent = new StringContent(destnode.NodeName, Encoding.UTF8);
                form.Add(recipientNodeNameContent, "Recipient.NodeName");
                var recipientEndPointContent = new StringContent(destnode.EndPoint, Encoding.UTF8);
                form.Add(recipientEndPointContent, "Recipient.EndPoint");
                var recipientProtocolContent = new StringContent(destnode.Protocol, Encoding.UTF8);
                form.Add(recipientProtocolContent, "Recipient.Protocol");

                var flowIdContent = new StringContent(flowId, Encoding.UTF8);
                form.Add(flowIdContent, "FlowId");

                var transferIdContent = new StringContent(transferId.ToString(), Encoding.UTF8);
                form.Add(transferIdContent, "TransferId");
                // The FileHash part is added only when the data flow asked for hash verification.
                if (!String.IsNullOrEmpty(fileHash))
                {
                    var fileHashContent = new StringContent(fileHash, Encoding.UTF8);
                    form.Add(fileHashContent, "FileHash");
                }
                try
                {
                    // The await chain runs on a thread-pool task and Wait blocks until it
                    // finishes, so failures reach the catch wrapped in an AggregateException. The
                    // body is read before EnsureSuccessStatusCode, and a non-success status then
                    // throws.
                    var task = System.Threading.Tasks.Task.Run(async () =>
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _tokenInfo.Access_Token);
                        HttpResponseMessage response = await client.PostAsync(
                            $"{urlDatumFilesWebApi}/api/Files/PostFile", form);

                        string jsonResponse = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();
                    });
                    task.Wait();
                    InstrumentationUtils.FireManagementInstrumentation(new CommunicationFinishEvent(evt));
                }
                catch (Exception exc)
                {
                    InstrumentationUtils.FireManagementInstrumentation(new CommunicationErrorEvent(evt, exc.Message, exc.ToString()));
                    throw;
                }
            }
            #endregion

        }
        #endregion
        /// <summary>
        /// Creates a new handler for this binding. The whole file is handed over when the transport
        /// can send files; otherwise it is split into chunk messages.
        /// </summary>
        private void SendFile(Binding binding, DicomAddress destnode, string filepath, string filename, Guid? flowInstanceId, string flowId, Guid? transferId)
        {
            IMessageHandler mh = MessageHandlerFactory.Create(binding);
            if (mh.Capabilities.CanSendFiles)
            {
                mh.SendFile(binding, destnode, filepath, filename);
            }
            else
            {
                // If it is not a file transfer capable transport, send the file in chunks
                SendFileChunked(binding, destnode, filepath, filename, flowInstanceId, flowId, transferId, mh);
            }
        }

        /// <summary>
        /// Chunk length is the larger of the handler's MaxMessageSize and 1% of the file, capped by
        /// PacketSize when that is positive. Example: a 10,000,000-byte file with MaxMessageSize
        /// 65536 gives 100000, and PacketSize 32768 caps it to 32768. nchunks (305 here) is floor
        /// division used only for the log line; the loop sends 306 chunks, the last one 5,760
        /// bytes.
        /// </summary>
        private void SendFileChunked(Binding binding, DicomAddress destnode, string filepath, string fileName, Guid? flowInstanceId, string flowId, Guid? transferId, IMessageHandler messageHandler)
        {
            FileInfo fi = new FileInfo(filepath);
            if (!fi.Exists) throw new FileNotFoundException("File not found", filepath);

            int timeOutOpenFile = Convert.ToInt32(TimeSpan.FromSeconds(30).TotalMilliseconds);

            using (FileStream fs = FileSystemHelper.TryToOpenFile(filepath, FileAccess.Read, timeOutOpenFile))
            {
                if (fs == null)
                    throw new ApplicationException(string.Format("Cannot open file [{0}]", filepath));

                // A fresh id for each file, shared by all of its chunks. The separate SendChunk
                // path takes this id from transferId instead.
                Guid correlationId = Guid.NewGuid();

                var chunklength = Math.Max(messageHandler.Capabilities.MaxMessageSize, fi.Length / 100);
                if (binding.PacketSize > 0)
                {
                    chunklength = Math.Min(chunklength, binding.PacketSize);
                }
                long nchunks = 0;
                if (chunklength > 0)
                    nchunks = fi.Length / chunklength;
                if (nchunks == 0)
                    nchunks = 1;
                byte[] buffer = new byte[chunklength];
                Logger.WriteInfo("Sending {0} chunks with a buffer of {1}, for correlationId {2}.", nchunks, chunklength, correlationId);

                long offset = 0;
                string fileHash = null;
                WSDirectoryProvider directory = new WSDirectoryProvider();
                NameValueCollection initializationParameters = new NameValueCollection {
                    {
                        "WSUrl",
                        Settings.Default.it_velderen_dicom_DirectoryWS_DirectoryWS
                    }
                };
                directory.Initialize(destnode.NodeName, initializationParameters);
                // Without a flowId no directory lookup is made and no hash is sent. With one, the
                // flow returned by the directory decides.
                DataFlow dataFlowById = new DataFlow();
                dataFlowById.VerifyFileHash = false;
                if (!String.IsNullOrEmpty(flowId))
                    dataFlowById =directory.GetDataFlowById(Guid.Parse(flowId));
                // The hash is computed once over the whole file and attached to every chunk.
                if (dataFlowById.VerifyFileHash)
                {
                    fileHash = HashHelper.ComputeFileHash(filepath);
                }
                while (true)
                {
                    // The buffer is shrunk to the bytes actually read, so a short final read sends
                    // exactly the remainder. An empty file sends one zero-length chunk and the
                    // loop then stops, since offset 0 already equals the length 0.
                    int read = fs.Read(buffer, 0, buffer.Length);
                    if (read < buffer.Length)
                    {
                        Array.Resize(ref buffer, read);
                    }
                    DicomMessage<byte[]> chunk = new DicomMessage<byte[]>(buffer);
                    chunk.ChunkInfo.IsChunk = true;
                    chunk.ChunkInfo.TotalSize = fs.Length;
                    chunk.ChunkInfo.ChunkOffset = offset;
                    chunk.ChunkInfo.CorrelationId = correlationId;
                    chunk.FileName = fi.Name;
                    // The fileName argument, when given, replaces the name of the file on disk.
                    if (!string.IsNullOrEmpty(fileName))
                        chunk.FileName = fileName;
                    chunk.Recipient = new DicomAddress(destnode.NodeName, destnode.EndPoint, destnode.Protocol);
                    chunk.CorrelatedId = flowInstanceId;
                    chunk.Properties["FlowId"] = flowId;
                    if (transferId.HasValue)
                    {
                        chunk.Properties["TransferId"] = transferId.ToString();
                    }
                    if (dataFlowById.VerifyFileHash)
                    {
                        chunk.Properties["FileHash"] = fileHash;
                    }                    

                    SendMessage(binding, chunk, messageHandler);
                    offset += read;
                    Logger.WriteInfo("offset: {0} length:{1} correlationId: {2}", offset, fs.Length, correlationId);
                    // The loop ends once the bytes sent reach the stream length.
                    if (offset >= fs.Length) break;
                }
            }
        }

        /// <summary>
        /// Safe method for sending a chunk of a file, when the end point doesn't support file transfers.
        /// </summary>
        /// <param name="destnode">Destination Node.</param>
        /// <param name="buffer">The chunk of the file to be transfered.</param>
        /// <param name="fileName">The optional file name for the file.</param>
        /// <param name="flowInstanceId">The flow instance id, if exists.</param>
        public void SendChunk(Binding binding, DicomAddress destnode, string fileName, Guid? flowInstanceId, string flowId, Guid? transferId, byte[] buffer, IMessageHandler messageHandler)
        {
            // Sends the buffer as a complete file: its total size is the buffer length and its
            // offset is 0.
            SendChunk(binding, destnode, fileName, flowInstanceId, flowId, transferId, buffer, messageHandler, buffer.Length, 0);
        }

        /// <summary>
        /// Unlike SendFileChunked, the chunk correlation id is the transferId, left unset when none
        /// is given, and no file hash is attached. Callers choose the offset and total size.
        /// </summary>
        public void SendChunk(Binding binding, DicomAddress destnode, string fileName, Guid? flowInstanceId, string flowId,
            Guid? transferId, byte[] buffer, IMessageHandler messageHandler, long FileTotalSize, long offset)
        {
            Logger.WriteInfo(string.Format("FileTotalSize={0} buffer length={1}", FileTotalSize, buffer?.Length ?? 0));
            DicomMessage<byte[]> msg = new DicomMessage<byte[]>(buffer);
            msg.ChunkInfo.IsChunk = true;
            msg.ChunkInfo.TotalSize = FileTotalSize;
            msg.ChunkInfo.ChunkOffset = offset;
            if (transferId.HasValue)
            {
                msg.ChunkInfo.CorrelationId = transferId.Value;
            }
            msg.FileName = fileName;
            msg.Recipient = new DicomAddress(destnode.NodeName, destnode.EndPoint, destnode.Protocol);
            msg.CorrelatedId = flowInstanceId;
            msg.Properties["FlowId"] = flowId;
            if (transferId.HasValue)
            {
                msg.Properties["TransferId"] = transferId.ToString();
            }

            SendMessage(binding, msg, messageHandler);
        }

        /// <summary>
        /// Resolves the destination through a web-service directory at localNode.WsUrl, scoped by
        /// localNode.DatumId. An empty endpoint or protocol falls back to the DefaultEndpoint or
        /// DefaultBinding property. A missing endpoint logs the destination's endpoint names before
        /// throwing, and a missing binding throws.
        /// </summary>
        public Binding GetBindingdVice(DicomAddress destnode)
        {
            WSDirectoryProvider directory = new WSDirectoryProvider();
            NameValueCollection initializationParameters = new NameValueCollection();
            initializationParameters.Add("WSUrl", localNode.WsUrl);
            directory.Initialize(destnode.NodeName, initializationParameters);

            Node node = directory.GetNode(destnode.NodeName, localNode.DatumId);

            EndPoint endpoint;
            if (!string.IsNullOrEmpty(destnode.EndPoint))
                endpoint = node.GetEndpoint(destnode.EndPoint);
            else
                endpoint = node.DefaultEndpoint;

            if (endpoint == null)
            {
                List<EndPoint> listEndpoints = node.EndPoints;
                if (listEndpoints != null)
                {
                    Logger.WriteInfo(string.Format("Destination total endpoints: {0}. Endpoints list:", listEndpoints.Count));
                    foreach (var item in listEndpoints)
                    {
                        Logger.WriteInfo(string.Format("{0}", item.Name));
                    }
                }

                throw new ApplicationException(string.Format("Endpoint Not Found. Endpoint to resolve: {0}.", destnode.EndPoint ?? string.Empty));
            }

            Binding bind;
            if (!string.IsNullOrEmpty(destnode.Protocol))
                bind = endpoint.GetBinding(destnode.Protocol);
            else
                bind = endpoint.DefaultBinding;

            if (bind == null)
                throw new ApplicationException("Binding Not Found!");

            return bind;
        }
        /// <summary>
        /// Safe method for sending a chunk of a file, when the end point doesn't support file transfers.
        /// </summary>
        /// <param name="destnode">Destination Node.</param>
        /// <param name="buffer">The chunk of the file to be transfered.</param>
        /// <param name="fileName">The optional file name for the file.</param>
        /// <param name="flowInstanceId">The flow instance id, if exists.</param>
        public void SendChunkdVice(Binding binding, DicomAddress destnode, string fileName, Guid? flowInstanceId, string flowId, Guid? transferId, byte[] buffer, long FileTotalSize, long offset)
        {
            // A new handler is created for every chunk sent through this method.
            IMessageHandler mh = MessageHandlerFactory.Create(binding);
            SendChunk(binding, destnode, fileName, flowInstanceId, flowId, transferId, buffer, mh, FileTotalSize, offset);
        }

        /// <summary>
        /// With no DicomServer configured, the message is only logged and dropped. A null recipient
        /// is addressed to that server. Compress is set to false because SendMessage reads it from
        /// the binding just before sending.
        /// </summary>
        public void Send(IMessage message)
        {
            if (string.IsNullOrEmpty(Settings.Default.DicomServer))
            {
                Logger.WriteError("MessagingManager: No server configured. Message cannot be sent.");
                return;
            }
            if (message.Recipient == null)
            {
                message.Recipient = new DicomAddress(Settings.Default.DicomServer);
            }
            Binding b = GetBinding(message.Recipient.NodeName);
            IMessageHandler mh = MessageHandlerFactory.Create(b);
            b.Compress = false; // From here we send the message. We shouldn't compress it.
            SendMessage(b, message, mh);
        }

        /// <summary>
        /// Wraps the object in a DicomMessage and sends it on the destination's default endpoint
        /// and default binding.
        /// </summary>
        public void Send(string destnode, object message)
        {
            Binding b = GetBinding(destnode);
            DicomMessage<object> dmsg = new DicomMessage<object>(message);
            IMessageHandler mh = MessageHandlerFactory.Create(b);
            SendMessage(b, dmsg, mh);
        }

        /// <summary>
        /// Like the overload above, but on the named endpoint, still using that endpoint's default
        /// binding.
        /// </summary>
        public void Send(string destnode, string endpoint, object message)
        {
            Binding b = GetBinding(destnode, endpoint);
            DicomMessage<object> dmsg = new DicomMessage<object>(message);
            IMessageHandler mh = MessageHandlerFactory.Create(b);
            SendMessage(b, dmsg, mh);
        }

        /// <summary>
        /// Only a null endpoint or protocol selects the defaults, through GetDefaultEndPoint and
        /// GetDefaultBinding, so a lone binding is accepted. An empty string is passed to the
        /// lookups as a name. Either lookup failing throws.
        /// </summary>
        public void Send(string destnode, string endpoint, string protocol, IMessage message)
        {
            Node node = Directory.Directory.GetNode(destnode);
            EndPoint ep;
            if (endpoint != null) ep = node.GetEndpoint(endpoint); else ep = node.GetDefaultEndPoint();

            if (ep == null) throw new ApplicationException(string.Format("Unable to find Endpoint for node {0}", destnode));

            Binding b;
            if (protocol != null) b = ep.GetBinding(protocol); else b = ep.GetDefaultBinding();
            if (b == null) throw new ApplicationException(string.Format("Unable to find binding for Node {0} endpoint {1}", destnode, endpoint));
            IMessageHandler mh = MessageHandlerFactory.Create(b);
            SendMessage(b, message, mh);
        }

        /// <summary>
        /// Compression happens once, before any attempt, so retries resend the same compressed
        /// message. Example with Retry 3 and Delay 2: a failure logs "Send failed on 1 of 3." plus
        /// the exception text, then waits 2 seconds; the second failure logs "2 of 3"; the third
        /// failure waits again and then rethrows. A success on any attempt leaves the loop.
        /// </summary>
        protected virtual void SendMessage(Binding binding, IMessage message, IMessageHandler messageHandler)
        {
            message.Sender = localNode.Name;
            if (binding.Compress) MessageCompressor.Compress(message);

            // Retry is the total number of attempts, not extra ones. A Retry of zero or less makes
            // one attempt.
            int n = Math.Max(binding.Retry, 1);

            while (n > 0)
            {
                try
                {
                    messageHandler.Send(binding, message);
                }
                catch (Exception ex)
                {
                    CommunicationException fex = ex as CommunicationException;
                    // A fatal CommunicationException is logged and thrown at once, with no further
                    // attempts or delay.
                    if (fex != null && fex.IsFatal)
                    {
                        Logger.WriteError(fex);
                        throw fex;
                    }

                    if (binding.Retry > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("MessagingManager: Send failed on {0} of {1}.", binding.Retry - n + 1, binding.Retry);
                        // The exception text is added only to the first failure's log line, when n
                        // still equals Retry.
                        if (binding.Retry == n) sb.Append(" ").Append(ex.Message).Append(".");
                        Logger.WriteError(sb.ToString());
                    }

                    if (n > 0)
                    {
                        n--;
                        // Delay is in seconds. The wait also happens after the last failed
                        // attempt, just before the exception is rethrown.
                        if (binding.Delay > 0) System.Threading.Thread.Sleep(binding.Delay * 1000);
                        if (n == 0) throw;
                    }
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// When the NodeName setting is empty, the machine name is used as the node name, with a
        /// warning.
        /// </summary>
        public static Node GetLocalNode()
        {
            string nodeName = Settings.Default.NodeName;
            if (String.IsNullOrEmpty(nodeName))
            {
                nodeName = System.Environment.MachineName;
                Logger.WriteWarning("NodeName key not found in configuration file. Trying to configure node using machine name ({0})", nodeName);
            }
            return Directory.Directory.GetNode(nodeName);
        }

        /// <summary>
        /// Throws when the node has no default endpoint. It can still return null when that
        /// endpoint has no DefaultBinding and does not hold exactly one binding.
        /// </summary>
        private static Binding GetBinding(string destnode)
        {
            Node dest = Directory.Directory.GetNode(destnode);
            EndPoint ep = dest.GetDefaultEndPoint();
            if (ep == null) throw new ApplicationException(string.Format("Cannot Retrieve Default Endpoint for node [{0}]", destnode));
            Binding bind = ep.GetDefaultBinding();
            return bind;
        }

        /// <summary>
        /// The endpoint name is matched case-insensitively against the node's endpoints. A missing
        /// endpoint throws, but the returned binding may be null.
        /// </summary>
        public static Binding GetBinding(string destnode, string endpoint)
        {
            Node dest = Directory.Directory.GetNode(destnode);
            EndPoint ep = dest.EndPoints.Find(p => p.Name.ToLower() == endpoint.ToLower());
            if (ep == null) throw new ApplicationException("Endpoint Not Found");
            Binding bind = ep.GetDefaultBinding();
            return bind;
        }

        /// <summary>
        /// An empty endpoint or protocol reads the DefaultEndpoint or DefaultBinding property
        /// directly, so a single non-default binding is not picked. When the endpoint is missing,
        /// the node's endpoint names are logged before the throw.
        /// </summary>
        public static Binding GetBinding(string destnode, string endpoint, string protocol)
        {
            Node dest = Directory.Directory.GetNode(destnode);

            EndPoint ep;
            if (!string.IsNullOrEmpty(endpoint))
                ep = dest.GetEndpoint(endpoint);
            else
                ep = dest.DefaultEndpoint;

            Binding bind;
            if (ep == null)
            {
                List<EndPoint> listEndpoints = dest.EndPoints;
                if (listEndpoints != null)
                {
                    Logger.WriteInfo(string.Format("Destination total endpoints: {0}. Endpoints list:", listEndpoints.Count));
                    foreach (var item in listEndpoints)
                    {
                        Logger.WriteInfo(string.Format("{0}", item.Name));
                    }
                }

                throw new ApplicationException(string.Format("Endpoint Not Found. Endpoint to resolve: {0}.", endpoint ?? string.Empty));
            }

            if (!string.IsNullOrEmpty(protocol))
                bind = ep.GetBinding(protocol);
            else
                bind = ep.DefaultBinding;

            if (bind == null)
                throw new ApplicationException("Binding Not Found!");

            return bind;
        }

        /// <summary>
        /// Passes a newly constructed NodeStatus to Directory.UpdateNodeStatus.
        /// </summary>
        public static void PingNode(Node node)
        {
            NodeStatus status = new NodeStatus();
            Directory.Directory.UpdateNodeStatus(status);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes only the incoming handler created by Listen or Receive, when one exists.
        /// </summary>
        public void Dispose()
        {
            if (_incoming != null)
                _incoming.Dispose();
        }

        #endregion
    }
}
