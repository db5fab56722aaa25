/*
 * Answers node, configuration, data-flow, status and parameter queries through a web-service proxy
 * and maps the service's DTOs into the Node, EndPoint and Binding types. Initialize must run
 * first: it reads the enabled, WSUrl and localfile entries, resolves the cache path under the
 * application base directory and creates the proxy. GetNode keeps an offline copy of what it
 * fetches: this program's own node is saved to the shared cache file, and a node requested with a
 * datumId is saved to that datum's own file. When the service call throws, GetNode reads the node
 * back from the matching file. The node, child and descendant lists, parent groups, AS2
 * configuration and parameter lookups log errors and return null, while the other calls let
 * exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using Velderen.Communications.DirectoryWS;
using Velderen.Common.Logging;


namespace Velderen.Communications.Directory
{
	public class WSDirectoryProvider : DirectoryProvider
	{
        /// <summary>
        /// Static, so cache file reads and writes are serialized across every instance in the
        /// process.
        /// </summary>
        private static object _lock = new object();

		string _applicationName;

        string _wsUrl;
        /// <summary>
        /// Absolute path of the shared cache file after Initialize has run.
        /// </summary>
        string localFile;
        
        /// <summary>
        /// Null until Initialize creates it, so any service call made earlier throws a
        /// NullReferenceException.
        /// </summary>
        Service _ws;
		public override string ApplicationName
		{
			get {return _applicationName;}
			set {_applicationName = value;}
		}

        public override void Initialize(string name, NameValueCollection config)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			if (string.IsNullOrEmpty(name))
				name = "WSDirectoryProvider";

			// Remove comes before Add because NameValueCollection.Add appends to an existing key,
			// which would leave an empty description combined with the new one.
			if (string.IsNullOrEmpty(config["description"]))
			{
				config.Remove("description");
				config.Add("description", "WSDirectoryProvider provider");
			}

			// Initialize the abstract base class.
			Enabled = true;
			base.Initialize(name, config);

			if(!string.IsNullOrEmpty(config["enabled"]))
			{
				// Only a case-insensitive match with "False" disables the provider; "FALSE"
				// disables it, but "0" or "no" leave it enabled.
				if(string.Compare(config["enabled"], bool.FalseString, true) == 0)
				{
                    Enabled = false;
				}
				config.Remove("enabled");
			}

            _wsUrl = config["WSUrl"];
            config.Remove("WSUrl");

            localFile = config["localfile"];
            config.Remove("localfile");
            // Defaults to "Node.xml" when no localfile entry is given.
            if (string.IsNullOrEmpty(localFile))
                localFile = "Node.xml";

            // makes the path absolute
            localFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localFile);


            _ws = new Service();
            // With no WSUrl, the proxy keeps its built-in default URL.
            if (!string.IsNullOrEmpty(_wsUrl))
                _ws.Url = _wsUrl;
		}

        /// <summary>
        /// Replaces the whole shared cache file with the given list. A null or empty list writes
        /// nothing, so the previous file stays in place.
        /// </summary>
        private void StoreToLocalFile(List<DtoNodeEx> ret)
        {
            if (string.IsNullOrEmpty(localFile))
                return;

            if (ret == null || ret.Count == 0)
                return;
            lock (_lock)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<DtoNodeEx>));

                // Writing the file requires a TextWriter.
                using (StreamWriter writer = new StreamWriter(localFile))
                {
                    serializer.Serialize(writer, ret);
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but writes to the datum's own file; the local localFile
        /// hides the field.
        /// </summary>
        private void StoreToLocalFile(List<DtoNodeEx> ret, string datumId)
        {
            string localFile = GetLocalFilenameDatum(datumId);

            if (ret == null || ret.Count == 0)
                return;
            lock (_lock)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<DtoNodeEx>));
                using (StreamWriter writer = new StreamWriter(localFile))
                {
                    serializer.Serialize(writer, ret);
                    writer.Close();
                }
            }
        }

        private string GetLocalFilenameDatum(string datumId)
        {
            // For example, datumId "7" gives "ServerDatum7_Node.xml" in the application base
            // directory.
            string localFilename = "ServerDatum" + datumId + "_Node.xml";
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localFilename);
        }

        /// <summary>
        /// Returns null when no path is set. Otherwise it deserializes the shared cache file and
        /// maps each entry while holding the lock, and a missing file makes the StreamReader throw.
        /// </summary>
        private List<Node> LoadFromLocalFile()
        {
            if (string.IsNullOrEmpty(localFile))
                return null;
            lock (_lock)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<DtoNodeEx>));

                List<DtoNodeEx> dtoNodeExs;

                using (StreamReader reader = new StreamReader(localFile))
                {
                    dtoNodeExs = serializer.Deserialize(reader) as List<DtoNodeEx>;
                    reader.Close();
                }

                List<Node> ret = new List<Node>();
                foreach (DtoNodeEx dtoNodeEx in dtoNodeExs)
                {
                    Node node = MapNode(dtoNodeEx);
                    ret.Add(node);
                }

                return ret;
            }
        }

        /// <summary>
        /// Reads the datum's own file. GetNode does not check that the file exists first, so a
        /// missing file throws out of GetNode's catch block.
        /// </summary>
        private List<Node> LoadFromLocalFile(string datumId)
        {
            string localFile = GetLocalFilenameDatum(datumId);

            XmlSerializer serializer = new XmlSerializer(typeof(List<DtoNodeEx>));

            List<DtoNodeEx> dtoNodeExs;
            lock (_lock)
            {
                using (StreamReader reader = new StreamReader(localFile))
                {
                    dtoNodeExs = serializer.Deserialize(reader) as List<DtoNodeEx>;
                    reader.Close();
                }
            }

            List<Node> ret = new List<Node>();
            foreach (DtoNodeEx dtoNodeEx in dtoNodeExs)
            {
                Node node = MapNode(dtoNodeEx);
                ret.Add(node);
            }

            return ret;
        }

        public override Node GetNode(string name, string datumId = null)
		{
            // A disabled provider logs a warning and returns null without calling the service or
            // touching any cache file.
            if (!Enabled)
            {
                Logger.WriteWarning("WSDirectoryProvider provider disabled!");
                return null;
            }

            Node node = null;

            try
            {
                DtoNode dtoNode = _ws.GetNode(name);
                // The wrapper collects the endpoints and default endpoint alongside the node, so
                // the cache file holds everything MapNode(DtoNodeEx) needs to rebuild it.
                DtoNodeEx dtoNodeEx = new DtoNodeEx { Node = dtoNode };
                if (dtoNode == null)
                {
                    Logger.Write("Node [{0}] does not exists.", name);
                }
                else
                {
                    node = MapNode(dtoNode);
                    node.DatumId = datumId;

                    // A second service call, keyed by the node's Id as a string, supplies the
                    // endpoints.
                    DtoEndpoint[] endpoints = _ws.GetNodeEndpoints(dtoNode.Id.ToString());
                    node.EndPoints = MapEndPoints(endpoints);
                    dtoNodeEx.EndPoints = endpoints;

                    // Each endpoint gets a back-reference to its node. The default is chosen by
                    // matching names: if several endpoints share the name the last one wins, and
                    // if none matches, DefaultEndpoint stays unset.
                    foreach (EndPoint endpoint in node.EndPoints)
                    {
                        endpoint.Node = node;
                        if (endpoint.Name == dtoNode.DefaultEndpoint)
                        {
                            node.DefaultEndpoint = endpoint;
                        }
                    }
                    // Makes the same default choice on the DTO side so the cached copy records it
                    // too.
                    foreach (DtoEndpoint dtoEndpoint in endpoints)
                    {
                        if (dtoEndpoint.Name == dtoNode.DefaultEndpoint)
                        {
                            dtoNodeEx.DefaultEndpoint = dtoEndpoint;
                        }
                    }
                }

                // This program's own node (exact, case-sensitive name match) goes to the shared
                // file even when a datumId is also given.
                if (Properties.Settings.Default.NodeName == name)
                {
                    List<DtoNodeEx> dtoNodes = new List<DtoNodeEx>();
                    dtoNodes.Add(dtoNodeEx);

                    StoreToLocalFile(dtoNodes);
                }
                else if (!string.IsNullOrEmpty(datumId))
                {
                    List<DtoNodeEx> dtoNodes = new List<DtoNodeEx>();
                    dtoNodes.Add(dtoNodeEx);

                    StoreToLocalFile(dtoNodes, datumId);
                }
            }
            catch (Exception e)
            {
                Logger.WriteInfo("Loading from local file. Reason: {0}", e.Message);
                // A datumId selects that node's own cache file, and the shared file is used only
                // without one. Each file holds a single node, used only when it is the one asked for.
                if (!string.IsNullOrEmpty(datumId))
                {
                    List<Node> nodeList = LoadFromLocalFile(datumId);
                    // Find returns null when the cached node matches neither the requested name
                    // nor the requested Id.
                    node = nodeList.Find(n => IsNamed(n, name));
                }
                else if (File.Exists(localFile))
                {
                    List<Node> nodeList = LoadFromLocalFile();
                    node = nodeList.Find(n => IsNamed(n, name));
                }
                else
                {
                    // With no datumId and no shared file, the failure is only logged and null is
                    // returned.
                    Logger.WriteError("WSTaskServiceProvider - Local File not Found");
                }
            }
            return node;
		}

        private static bool IsNamed(Node node, string nodeIdOrName)
        {
            // Names match case-insensitively and Ids match by exact string; for example, "ct01"
            // matches a node named "CT01", and "42" matches the node whose Id is 42.
            return string.Equals(node.Name, nodeIdOrName, StringComparison.OrdinalIgnoreCase) || node.Id.ToString() == nodeIdOrName;
        }

		public override Node[] GetNodes(string parentGroup)
		{
			// A null or empty group asks for all nodes; anything else asks for that group's direct
			// children.
			if(string.IsNullOrEmpty(parentGroup))
			{
				return GetNodes();
			}
			else
			{
				return GetChildNodes(parentGroup);
			}
		}

        public override string[] GetItemAliases(string itemIdOrName)
        {
            string[] aliases = _ws.GetItemAliases(itemIdOrName);
            return aliases;
        }

		/// <summary>
		/// Returns null on failure, not an empty array.
		/// </summary>
		private Node[] GetNodes()
		{
			Node[] nodes = null;

			try
			{
				DtoNode[] dtoNodes = _ws.GetAllNodes();
				nodes = new Node[dtoNodes.Length];
				for(int i = 0; i < dtoNodes.Length; i++)
				{
					nodes[i] = MapNode(dtoNodes[i]);
				}
			}
			catch (Exception e)
			{
				Logger.WriteError(e);
			}
			return nodes;
		}

		private Node[] GetChildNodes(string parentGroup)
		{
			Node[] nodes = null;
			try
			{
				DtoNode[] dtoNodes = _ws.GetChildNodes(parentGroup);
				nodes = new Node[dtoNodes.Length];
				for(int i = 0; i < dtoNodes.Length; i++)
				{
					nodes[i] = MapNode(dtoNodes[i]);
				}
			}
			catch (Exception e)
			{
				Logger.WriteError(e);
			}
			return nodes;
		}
		
		/// <summary>
		/// Copies only the node's own fields and status; GetNode adds the endpoints afterwards.
		/// </summary>
		private static Node MapNode(DtoNode n)
		{
			Node node = new Node();
			node.Name = n.Name;
			node.Id = n.Id;
			node.HostName= n.HostName;
			node.IPAddress = n.IPAddress;
			node.Port = n.Port;
			node.IsDisabled = n.IsDisabled;

			if(n.NodeStatus!=null)
			{
				node.NodeStatus = new NodeStatus(n.NodeStatus);
			}

			return node;
		}

        /// <summary>
        /// Rebuilds a cached node. Unlike the live path in GetNode, these endpoints get no Node
        /// back-reference, and DefaultEndpoint is a separate object from the matching entry in
        /// EndPoints.
        /// </summary>
        private static Node MapNode(DtoNodeEx n)
        {
            Node node = new Node();
            node.Name = n.Name;
            node.Id = n.Id;
            node.HostName = n.HostName;
            node.IPAddress = n.IPAddress;
            node.Port = n.Port;
            node.IsDisabled = n.IsDisabled;

            if (n.DefaultEndpoint != null)
            {
                node.DefaultEndpoint = MapEndPoint(n.DefaultEndpoint);
            }

            if (n.EndPoints != null)
            {
                node.EndPoints = MapEndPoints(n.EndPoints);
            }

            if (n.NodeStatus != null)
            {
                node.NodeStatus = new NodeStatus(n.NodeStatus);
            }

            return node;
        }

        /// <summary>
        /// Maps each DTO endpoint and each of its bindings. DefaultBinding is the binding whose
        /// Protocol equals the endpoint's DefaultProtocol; if several match the last one wins, and
        /// if none match it stays unset.
        /// </summary>
        private static List<EndPoint> MapEndPoints(DtoEndpoint[] dtoEndpoints)
        {
            List<EndPoint> endPoints = new List<EndPoint>();

            foreach (var dtoEndpoint in dtoEndpoints)
            {
                EndPoint endpoint = new EndPoint();
                endpoint.Name = dtoEndpoint.Name;
                endPoints.Add(endpoint);
                    
                foreach (var dtoBinding in dtoEndpoint.Bindings)
                {
                    Binding binding = new Binding();
                    binding.Address = dtoBinding.Address;
                    binding.Compress = dtoBinding.Compression;
                    binding.DecompressZipFiles = dtoBinding.DecompressZipFiles;
                    binding.Encrypt = dtoBinding.Encrypt;
                    binding.Password = dtoBinding.Password;
                    binding.Protocol = dtoBinding.Protocol;
                    binding.Retry = dtoBinding.Retry;
                    binding.Timeout = dtoBinding.Timeout;
                    binding.Username = dtoBinding.UserName;
                    binding.Delay = dtoBinding.Delay;
                    binding.Domain = dtoBinding.Domain;
                    binding.DownloadPath = dtoBinding.DownloadPath;
                    binding.Port = dtoBinding.Port;
                    binding.UploadPath = dtoBinding.UploadPath;
                    binding.EndPoint = endpoint;
                    // Converts between the two enum types by member name, so both must share
                    // names; a name the target enum lacks makes Enum.Parse throw an
                    // ArgumentException.
                    binding.FileAction = (Velderen.Common.FileSystem.FileAction)Enum.Parse(typeof(Velderen.Common.FileSystem.FileAction), dtoBinding.FileAction.ToString());
                    binding.FileNamePattern = dtoBinding.FileNamePattern;
                    binding.RenamePattern = dtoBinding.RenamePattern;
                    binding.PreProcess = dtoBinding.PreProcess;
                    binding.PacketSize = dtoBinding.PacketSize;
                    binding.CertificatePath = dtoBinding.CartificatePath;
                    binding.SkipTempExtension = dtoBinding.SkipTempExtension;
                    binding.ListenTimeout = dtoBinding.ListenTimeout;
                    binding.SocketTimeout = dtoBinding.SocketTimeout;
                    binding.TransferTimeout = dtoBinding.TransferTimeout;
                    binding.PassiveMode = dtoBinding.PassiveMode;
                    binding.UseSSL = dtoBinding.UseSSL;
                    binding.FileNameTempGuidShort = dtoBinding.FileNameTempGuidShort;

                    if (dtoBinding.ConfigData != null)
                    {
                        foreach (var conf in dtoBinding.ConfigData)
                        {
                            binding.ConfigData.Add(conf.Name, conf.Value);
                        }
                    }
                    
                    binding.WrapMessage = dtoBinding.WrapMessage;

                    endpoint.Bindings.Add(binding);
                    if (dtoEndpoint.DefaultProtocol == dtoBinding.Protocol)
                    {
                        endpoint.DefaultBinding = binding;
                    }
                }
            }

            return endPoints;
        }

        /// <summary>
        /// Does for a single endpoint what one pass of the loop in MapEndPoints does.
        /// </summary>
        private static EndPoint MapEndPoint(DtoEndpoint dtoEndpoint)
        {
            EndPoint endpoint = new EndPoint();
            endpoint.Name = dtoEndpoint.Name;

            foreach (var dtoBinding in dtoEndpoint.Bindings)
            {
                Binding binding = new Binding();
                binding.Address = dtoBinding.Address;
                binding.Compress = dtoBinding.Compression;
                binding.DecompressZipFiles = dtoBinding.DecompressZipFiles;
                binding.Encrypt = dtoBinding.Encrypt;
                binding.Password = dtoBinding.Password;
                binding.Protocol = dtoBinding.Protocol;
                binding.Retry = dtoBinding.Retry;
                binding.Timeout = dtoBinding.Timeout;
                binding.Username = dtoBinding.UserName;
                binding.Delay = dtoBinding.Delay;
                binding.Domain = dtoBinding.Domain;
                binding.DownloadPath = dtoBinding.DownloadPath;
                binding.Port = dtoBinding.Port;
                binding.UploadPath = dtoBinding.UploadPath;
                binding.EndPoint = endpoint;
                binding.FileAction = (Velderen.Common.FileSystem.FileAction)Enum.Parse(typeof(Velderen.Common.FileSystem.FileAction), dtoBinding.FileAction.ToString());
                binding.FileNamePattern = dtoBinding.FileNamePattern;
                binding.RenamePattern = dtoBinding.RenamePattern;
                binding.PreProcess = dtoBinding.PreProcess;
                binding.PacketSize = dtoBinding.PacketSize;
                binding.CertificatePath = dtoBinding.CartificatePath;
                binding.SkipTempExtension = dtoBinding.SkipTempExtension;
                binding.ListenTimeout = dtoBinding.ListenTimeout;
                binding.SocketTimeout = dtoBinding.SocketTimeout;
                binding.TransferTimeout = dtoBinding.TransferTimeout;
                binding.PassiveMode = dtoBinding.PassiveMode;
                binding.UseSSL = dtoBinding.UseSSL;
                binding.FileNameTempGuidShort = dtoBinding.FileNameTempGuidShort;

                if (dtoBinding.ConfigData != null)
                {
                    foreach (var conf in dtoBinding.ConfigData)
                    {
                        binding.ConfigData.Add(conf.Name, conf.Value);
                    }
                }
                
                binding.WrapMessage = dtoBinding.WrapMessage;

                endpoint.Bindings.Add(binding);
                if (dtoEndpoint.DefaultProtocol == dtoBinding.Protocol)
                {
                    endpoint.DefaultBinding = binding;
                }
            }

            return endpoint;
        }

		/// <summary>
		/// Indexes the nodes by Name; a null array gives null rather than an empty index.
		/// </summary>
		private static NodeIndex CreateNodesIndex(Node[] nodes)
		{
			if(nodes!=null)
			{
				NodeIndex index = new NodeIndex();
				foreach(Node node in nodes)
				{
					index.Add(node.Name, node);
				}
				return index;
			}
			return null;
		}

        public override XmlNode GetConfiguration(string configkey, bool inherit)
        {
            // Always asks for this program's own node name from settings, whatever node the caller
            // is working with.
            string nodeName = Properties.Settings.Default.NodeName;
            
            XmlNode doc = _ws.GetItemConfiguration(nodeName, configkey, inherit);

            if (doc == null)
                Logger.WriteInfo("ConfigKey not found " + configkey);

            // Only the xmlns attribute node is removed. Elements that were already parsed keep
            // their namespace URI, and if the attribute is absent, the call does nothing.
            if (doc != null && doc.Attributes != null)
                doc.Attributes.RemoveNamedItem("xmlns");
            
            return doc;
        }

        public override XmlNode[] GetAllConfigurations(string configkey)
        {
            // Like GetConfiguration, this queries on behalf of the node name configured for this
            // program.
            string nodeName = Properties.Settings.Default.NodeName;

            XmlNode[] doc = _ws.GetAllConfigurations(nodeName, configkey);

            return doc;
        }

        /// <summary>
        /// Uses a proxy of its own pointed at directoryUrl, so the shared proxy keeps its URL.
        /// </summary>
        public override XmlNode[] GetAllConfigurations(string configKey, string directoryUrl, string nodeName)
        {
            using (Service ws = new Service())
            {
                ws.Url = directoryUrl;

                // Uses the nodeName passed in by the caller, not the one from settings.
                XmlNode[] doc = ws.GetAllConfigurations(nodeName, configKey);

                return doc;
            }
        }

        public override DataFlow GetDataFlowById(Guid flowID)
        {
            DataFlow df = null;
            // Exceptions from the service propagate, and a null reply gives a null DataFlow.
            DtoDataFlow dfWs = _ws.GetDataFlowById(flowID);

            if (dfWs != null)
            {
                df = new DataFlow();
                df.FlowID = dfWs.FlowID;
                df.Name = dfWs.Name;
                df.SenderID = dfWs.SenderID;
                df.RecipientID = dfWs.RecipientID;
                df.VerifyFileHash = dfWs.VerifyFileHash;
            }

            return df;
        }        

        public override bool UpdateNodeStatus(NodeStatus nodeStatus)
		{
            DtoNodeStatus dtoNodeStatus = new DtoNodeStatus();
            
            dtoNodeStatus.Id = nodeStatus.Id;
            dtoNodeStatus.LastChecked = nodeStatus.LastChecked;
            dtoNodeStatus.IcmpStatus = nodeStatus.IcmpStatus;
            dtoNodeStatus.IcmpTime = nodeStatus.IcmpTime;
            dtoNodeStatus.DicomStatus = nodeStatus.DicomStatus;
            dtoNodeStatus.CustomPortStatus = nodeStatus.CustomPortStatus;
            dtoNodeStatus.ICMPDownTime = nodeStatus.ICMPDownTime;
            dtoNodeStatus.DicomDownTime = nodeStatus.DicomDownTime;
            dtoNodeStatus.CustomDownTime = nodeStatus.CustomDownTime;
            dtoNodeStatus.NextCheck = nodeStatus.NextCheck;
            dtoNodeStatus.CheckDuration = nodeStatus.CheckDuration;

            // Returns whatever result the service reports for the update.
            return _ws.UpdateNodeStatus(dtoNodeStatus);
		}

        public override bool IsNodeParticipantInFlow(string nodeIdOrName, Guid flowId)
        {
            return _ws.IsNodeParticipantInFlow(nodeIdOrName, flowId);
        }

        public override Node[] GetDescendantNodes(string parentGroup)
        {
            Node[] node = null;

            try
            {
                // Returns null on failure, as GetNodes and GetChildNodes do.
                DtoNode[] dtoNodes = _ws.GetDescendantNodes(parentGroup);
                node = new Node[dtoNodes.Length];
                for (int i = 0; i < dtoNodes.Length; i++)
                {
                    node[i] = MapNode(dtoNodes[i]);
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }

            return node;
        }

        public override string[] GetNodeParentGroups(string nodeName)
        {
            string[] groups = null;

            try
            {
                groups = _ws.GetNodeParentGroups(nodeName);
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }

            return groups;
        }

        public override As2Configuration GetAs2Configuration()
        {
            As2Configuration conf = null;

            try
            {
                DtoAs2Configuration dtoConf = _ws.GetAs2Configuration();
                // A null reply from the service throws here and is caught, so the method returns
                // null.
                conf = new As2Configuration { ListenerUrl = dtoConf.ListenerUrl, ListenerTo = dtoConf.ListenerTo };

            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }

            return conf;
        }

        public override DtoParameter GetParameter(string code)
        {
            DtoParameter parameter = null;

            try
            {
                DtoParameter param = _ws.GetParameter(code);
                // Only Id, Code and Value are copied into the new object, and a null reply gives
                // null through the catch.
                parameter = new DtoParameter { Id = param.Id, Code = param.Code, Value = param.Value };
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }

            return parameter;
        }

        public override int CreateInstallCampaign(string installerFile, string group)
        {
            // Returns the recipient count reported by the service, and exceptions propagate.
            int recipientCount = _ws.CreateInstallCampaign(installerFile, group);
            return recipientCount;
        }
    }
}
