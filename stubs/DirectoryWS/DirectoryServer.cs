// Stand-in for the central directory web service (can't be had). A plain SOAP 1.1 responder on
// HttpListener that answers the calls of Velderen.Communications.DirectoryWS.Service from a data file.
// Usage: mono DirectoryServer.exe --port 8085 --data directory.xml
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Velderen.Communications.DirectoryWS;

namespace Velderen.Stubs.DirectoryWS
{
    public class DirectoryServer
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly DirectoryData _data;
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        public static int Main(string[] args)
        {
            int port = 8085;
            string data = "directory.xml";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
            }
            DirectoryServer server = new DirectoryServer(data);
            server.Start(port);
            Console.WriteLine("Directory stand-in listening on http://127.0.0.1:{0}/ with {1}", port, Path.GetFullPath(data));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public DirectoryServer(string dataFile)
        {
            using (StreamReader reader = new StreamReader(dataFile))
            {
                _data = (DirectoryData)new XmlSerializer(typeof(DirectoryData)).Deserialize(reader);
            }
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        private void Answer(HttpListenerContext ctx)
        {
            string body;
            int status = 200;
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(ctx.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", SoapNs);
                XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
                Console.WriteLine("{0}({1})", call.LocalName, string.Join(", ", call.ChildNodes.Cast<XmlNode>().Select(a => a.InnerText)));
                string result;
                lock (_lock)
                {
                    result = Call(call);
                }
                body = Envelope(string.Format("<{0}Response xmlns=\"{1}\">{2}</{0}Response>", call.LocalName, Service.Namespace, result));
            }
            catch (Exception e)
            {
                status = 500;
                body = Envelope(string.Format("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{0}</faultstring></soap:Fault>",
                    SecurityElementEscape(e.Message)));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// Runs one call and gives the XML of its result element (empty for a null result).
        /// </summary>
        private string Call(XmlElement call)
        {
            string method = call.LocalName;
            string result = method + "Result";
            switch (method)
            {
                case "GetNode":
                    DataNode node = FindNode(Arg(call, "name"));
                    return Xml(result, node == null ? null : node.Node);
                case "GetNodeEndpoints":
                    DataNode owner = FindNode(Arg(call, "nodeId"));
                    return Xml(result, owner == null ? new DtoEndpoint[0] : owner.Endpoints ?? new DtoEndpoint[0]);
                case "GetItemAliases":
                    DataNode aliased = FindNode(Arg(call, "itemIdOrName"));
                    return Xml(result, aliased == null ? new string[0] : aliased.Aliases ?? new string[0]);
                case "GetAllNodes":
                    return Xml(result, _data.Nodes.Select(n => n.Node).ToArray());
                case "GetChildNodes":
                    return Xml(result, Members(Arg(call, "parentGroup")).Select(FindNode).Where(n => n != null).Select(n => n.Node).ToArray());
                case "GetDescendantNodes":
                    return Xml(result, Descendants(Arg(call, "parentGroup")).Select(n => n.Node).ToArray());
                case "GetNodeParentGroups":
                    return Xml(result, ParentGroups(ItemName(Arg(call, "nodeName"))).Select(g => g.Name).ToArray());
                case "GetItemConfiguration":
                    bool inherit = XmlConvert.ToBoolean(Arg(call, "inherit"));
                    XmlElement[] found = Configurations(Arg(call, "itemIdOrName"), Arg(call, "configKey"), inherit);
                    return found.Length == 0 ? string.Empty : Element(result, found[0].OuterXml);
                case "GetAllConfigurations":
                    XmlElement[] all = Configurations(Arg(call, "itemIdOrName"), Arg(call, "configKey"), true);
                    return Element(result, string.Concat(all.Select(c => Element("XmlNode", c.OuterXml))));
                case "GetDataFlowById":
                    Guid flowId = new Guid(Arg(call, "flowId"));
                    return Xml(result, _data.DataFlows.FirstOrDefault(f => f.FlowID == flowId));
                case "IsNodeParticipantInFlow":
                    DataNode participant = FindNode(Arg(call, "nodeIdOrName"));
                    Guid flow = new Guid(Arg(call, "flowId"));
                    bool member = participant != null && _data.DataFlows.Any(f => f.FlowID == flow && (f.SenderID == participant.Node.Id || f.RecipientID == participant.Node.Id));
                    return Element(result, XmlConvert.ToString(member));
                case "UpdateNodeStatus":
                    XmlElement arg = (XmlElement)call.SelectSingleNode("*[local-name()='nodeStatus']");
                    DtoNodeStatus status = (DtoNodeStatus)new XmlSerializer(typeof(DtoNodeStatus), new XmlRootAttribute("nodeStatus") { Namespace = Service.Namespace })
                        .Deserialize(new XmlNodeReader(arg));
                    DataNode checkedNode = _data.Nodes.FirstOrDefault(n => n.Node.Id == status.Id);
                    if (checkedNode != null) checkedNode.Node.NodeStatus = status;
                    return Element(result, XmlConvert.ToString(checkedNode != null));
                case "GetAs2Configuration":
                    return Xml(result, _data.As2Configuration);
                case "GetParameter":
                    string code = Arg(call, "code");
                    return Xml(result, _data.Parameters.FirstOrDefault(p => p.Code == code));
                case "CreateInstallCampaign":
                    int recipients = Descendants(Arg(call, "group")).Count();
                    Console.WriteLine("Install campaign for {0}: {1} recipients", Arg(call, "installerFile"), recipients);
                    return Element(result, XmlConvert.ToString(recipients));
            }
            throw new InvalidOperationException("Unknown method " + method);
        }

        private static string Arg(XmlElement call, string name)
        {
            XmlNode arg = call.SelectSingleNode("*[local-name()='" + name + "']");
            return arg == null ? null : arg.InnerText;
        }

        private DataNode FindNode(string idOrName)
        {
            return _data.Nodes.FirstOrDefault(n => string.Equals(n.Node.Name, idOrName, StringComparison.OrdinalIgnoreCase)
                                                || n.Node.Id.ToString().Equals(idOrName, StringComparison.OrdinalIgnoreCase));
        }

        private DataGroup FindGroup(string name)
        {
            return _data.Groups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private string ItemName(string idOrName)
        {
            DataNode node = FindNode(idOrName);
            return node == null ? idOrName : node.Node.Name;
        }

        private IEnumerable<string> Members(string group)
        {
            DataGroup g = FindGroup(group);
            return g == null || g.Members == null ? Enumerable.Empty<string>() : g.Members;
        }

        /// <summary>
        /// Every node in the group and, through member groups, below it.
        /// </summary>
        private IEnumerable<DataNode> Descendants(string group)
        {
            List<DataNode> nodes = new List<DataNode>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Queue<string> pending = new Queue<string>(new[] { group });
            while (pending.Count > 0)
            {
                foreach (string member in Members(pending.Dequeue()))
                {
                    if (!seen.Add(member)) continue;
                    DataNode node = FindNode(member);
                    if (node != null) nodes.Add(node);
                    else pending.Enqueue(member);
                }
            }
            return nodes;
        }

        /// <summary>
        /// The groups holding the item, nearest first, then their own parents.
        /// </summary>
        private List<DataGroup> ParentGroups(string item)
        {
            List<DataGroup> groups = new List<DataGroup>();
            Queue<string> pending = new Queue<string>(new[] { item });
            while (pending.Count > 0)
            {
                string name = pending.Dequeue();
                foreach (DataGroup g in _data.Groups.Where(g => g.Members != null && g.Members.Contains(name, StringComparer.OrdinalIgnoreCase)))
                {
                    if (groups.Contains(g)) continue;
                    groups.Add(g);
                    pending.Enqueue(g.Name);
                }
            }
            return groups;
        }

        /// <summary>
        /// The item's own configurations under the key, then (with inherit) its groups' ones, nearest first.
        /// </summary>
        private XmlElement[] Configurations(string item, string key, bool inherit)
        {
            List<DataConfiguration[]> sources = new List<DataConfiguration[]>();
            DataNode node = FindNode(item);
            if (node != null) sources.Add(node.Configurations);
            else if (FindGroup(item) != null) sources.Add(FindGroup(item).Configurations);
            if (inherit) sources.AddRange(ParentGroups(ItemName(item)).Select(g => g.Configurations));
            return sources.Where(s => s != null).SelectMany(s => s)
                .Where(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase) && c.Content != null)
                .Select(c => c.Content).ToArray();
        }

        private static string Xml(string element, object value)
        {
            if (value == null) return string.Empty;
            XmlSerializer serializer = new XmlSerializer(value.GetType(), new XmlRootAttribute(element) { Namespace = Service.Namespace });
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                XmlSerializerNamespaces names = new XmlSerializerNamespaces();
                names.Add(string.Empty, Service.Namespace);
                serializer.Serialize(writer, value, names);
            }
            return sb.ToString();
        }

        private static string Element(string element, string innerXml)
        {
            return string.Format("<{0}>{1}</{0}>", element, innerXml);
        }

        private static string Envelope(string content)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + content + "</soap:Body></soap:Envelope>";
        }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
