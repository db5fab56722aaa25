using System;
using System.Xml.Serialization;

namespace Velderen.Communications.DirectoryWS
{
    // Data contracts of the central directory web service, as WSDirectoryProvider reads them.

    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoNode
    {
        /// <summary>
        /// Each property binds by name to an element of the service's response, so names and types
        /// must stay as the service sends them.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public bool IsDisabled { get; set; }
        public DtoNodeStatus NodeStatus { get; set; }
        public string DefaultEndpoint { get; set; }
    }

    /// <summary>
    /// The node's endpoints as GetNodeEndpoints returns them. XmlSerializer matches elements by
    /// property name within Service.Namespace, so a renamed property reads as its default and
    /// raises no error.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoEndpoint
    {
        public string Name { get; set; }
        public string DefaultProtocol { get; set; }
        public DtoBinding[] Bindings { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoBinding
    {
        public string Protocol { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool Compression { get; set; }
        public bool DecompressZipFiles { get; set; }
        public bool Encrypt { get; set; }
        public bool WrapMessage { get; set; }
        public int Retry { get; set; }
        public int Timeout { get; set; }
        public int Delay { get; set; }
        public string UploadPath { get; set; }
        public string DownloadPath { get; set; }
        public Velderen.Common.FileSystem.FileAction FileAction { get; set; }
        public string FileNamePattern { get; set; }
        public string RenamePattern { get; set; }
        public bool PreProcess { get; set; }
        public int PacketSize { get; set; }
        /// <summary>
        /// This name is the element name on the wire and must stay exactly as written to keep
        /// receiving the value.
        /// </summary>
        public string CartificatePath { get; set; }
        public bool SkipTempExtension { get; set; }
        public int ListenTimeout { get; set; }
        public int SocketTimeout { get; set; }
        public int TransferTimeout { get; set; }
        public bool PassiveMode { get; set; }
        public bool UseSSL { get; set; }
        public bool FileNameTempGuidShort { get; set; }
        public DtoConfigData[] ConfigData { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoConfigData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Also sent back to the service through UpdateNodeStatus, so changing a property changes both
    /// the request and the response.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoNodeStatus
    {
        public Guid Id { get; set; }
        public DateTime LastChecked { get; set; }
        /// <summary>
        /// The nullable status flags and times read as null when the element is absent, not as
        /// false or MinValue.
        /// </summary>
        public bool? IcmpStatus { get; set; }
        public long IcmpTime { get; set; }
        public bool? DicomStatus { get; set; }
        public bool? CustomPortStatus { get; set; }
        public DateTime? ICMPDownTime { get; set; }
        public DateTime? DicomDownTime { get; set; }
        public DateTime? CustomDownTime { get; set; }
        public DateTime? NextCheck { get; set; }
        public long CheckDuration { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoDataFlow
    {
        public Guid FlowID { get; set; }
        public string Name { get; set; }
        public Guid SenderID { get; set; }
        public Guid RecipientID { get; set; }
        public bool VerifyFileHash { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoAs2Configuration
    {
        public string ListenerUrl { get; set; }
        public string ListenerTo { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Service.Namespace)]
    public class DtoParameter
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A node with its endpoints, as kept in the local cache file (Node.xml). The node's fields
    /// are read through this object; without a node they read as empty.
    /// </summary>
    [Serializable]
    public class DtoNodeEx
    {
        public DtoNode Node { get; set; }
        public DtoEndpoint[] EndPoints { get; set; }
        public DtoEndpoint DefaultEndpoint { get; set; }

        /// <summary>
        /// XmlIgnore keeps these out of Node.xml so the node's values are stored once, under Node.
        /// Without a node Id is Guid.Empty, which can't be told apart from a node whose id is
        /// empty.
        /// </summary>
        [XmlIgnore] public Guid Id { get { return Node == null ? Guid.Empty : Node.Id; } }
        [XmlIgnore] public string Name { get { return Node == null ? null : Node.Name; } }
        [XmlIgnore] public string HostName { get { return Node == null ? null : Node.HostName; } }
        [XmlIgnore] public string IPAddress { get { return Node == null ? null : Node.IPAddress; } }
        [XmlIgnore] public int Port { get { return Node == null ? 0 : Node.Port; } }
        /// <summary>
        /// Reads as false when there is no node.
        /// </summary>
        [XmlIgnore] public bool IsDisabled { get { return Node != null && Node.IsDisabled; } }
        [XmlIgnore] public DtoNodeStatus NodeStatus { get { return Node == null ? null : Node.NodeStatus; } }
    }
}
