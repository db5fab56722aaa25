// Stand-in for the central directory web service: the data file it answers from.
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Velderen.Communications.DirectoryWS;

namespace Velderen.Stubs.DirectoryWS
{
    /// <summary>
    /// Contents of the data file (XmlSerializer, root element DirectoryData in the service namespace):
    /// nodes with their endpoints, groups of nodes and groups, configurations, data flows, parameters.
    /// </summary>
    [XmlRoot(Namespace = Service.Namespace)]
    public class DirectoryData
    {
        [XmlArrayItem("Node")] public List<DataNode> Nodes = new List<DataNode>();
        [XmlArrayItem("Group")] public List<DataGroup> Groups = new List<DataGroup>();
        public List<DtoDataFlow> DataFlows = new List<DtoDataFlow>();
        public List<DtoParameter> Parameters = new List<DtoParameter>();
        public DtoAs2Configuration As2Configuration;
    }

    public class DataNode
    {
        public DtoNode Node;
        public DtoEndpoint[] Endpoints;
        [XmlArrayItem("Alias")] public string[] Aliases;
        [XmlArrayItem("Configuration")] public DataConfiguration[] Configurations;
    }

    /// <summary>
    /// A group holds nodes and other groups, by name, and passes its configurations on to them.
    /// </summary>
    public class DataGroup
    {
        [XmlAttribute] public string Name;
        [XmlElement("Member")] public string[] Members;
        [XmlArrayItem("Configuration")] public DataConfiguration[] Configurations;
    }

    public class DataConfiguration
    {
        [XmlAttribute] public string Key;
        [XmlAnyElement] public XmlElement Content;
    }
}
