// Stand-in for the central web API ("files API") and its identity server (can't be had). A plain HTTP
// responder on HttpListener for the calls of Velderen.Communications (WebApiTools, WebApiMessageHandler,
// MessagingManager.SendFileWebApi) and of the agent's web API download service. Tokens are JWTs signed with a
// key made at start; nodes and their bindings come from the directory web service (DirectoryWS).
// Also stands in for the REST files service of the agent's RestCallActionGetFiles (no token) and for the
// administrative web API that FeDrarimexCheckVATNumberAction asks for a licence's client data (--clients file).
// Usage: mono WebApiServer.exe --port 8090 --store files --directory http://127.0.0.1:8085/DirectoryWS/Service.asmx [--clients clients.json]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Velderen.Common.Helpers;
using Velderen.Communications.DirectoryWS;

namespace Velderen.Stubs.WebApiServer
{
    /// <summary>
    /// One file kept by the files API, with the fields the download side reads (JSON names as its DTO).
    /// </summary>
    public class FileEntry
    {
        public Guid EntryId { get; set; }
        public int StateId { get; set; }
        public Guid? FlowInstanceId { get; set; }
        public Guid? FlowId { get; set; }
        public Guid FileId { get; set; }
        public string LocalPath { get; set; }
        public DateTime? ArrivedWhen { get; set; }
        public DateTime? DeliveredWhen { get; set; }
        public string FileName { get; set; }
        public long? FileSize { get; set; }
        public Guid SenderId { get; set; }
        public Guid RecipientId { get; set; }
        public string RecipientEndPoint { get; set; }
        public string RecipientProtocol { get; set; }
        public string UploadPath { get; set; }
        public bool? SkipTempExtension { get; set; }
        public bool? PreProcess { get; set; }
        public string FileNamePattern { get; set; }
        public string RenamePattern { get; set; }
        public int? FileAction { get; set; }
        public bool? FileNameTempGuidShort { get; set; }
    }

    /// <summary>
    /// One file of the REST files service, as its list gives it (Content only when it is posted).
    /// </summary>
    public class RestFile
    {
        public string Filename { get; set; }
        public string Sha256 { get; set; }
        public string Guid { get; set; }
        public string Type { get; set; }
        public bool DecompressArchive { get; set; }
        [JsonIgnore] public string Node { get; set; }
        [JsonIgnore] public string LocalPath { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public string Content { get; set; }
    }

    /// <summary>
    /// A client of the administrative web API: the VAT number and tax code registered for a licence code.
    /// </summary>
    public class ClientRecord
    {
        public string LicenseCode { get; set; }
        public string PartitaIva { get; set; }
        public string CodiceFiscale { get; set; }
    }

    public class WebApiServer
    {
        /// <summary>
        /// A posted file has Arrived; LocalPath/Change moves it to its node's folder and Marks it for download;
        /// the node then reports it Delivered (Complete) or Erroneous.
        /// </summary>
        public const int Arrived = 0, Marked = 1, Delivered = 2, Erroneous = 3;
        const string Issuer = "velderen-identity-standin", Audience = "datum.api";

        private readonly string _store;
        private readonly Service _directory;
        private readonly SymmetricSecurityKey _key;
        private readonly JwtSecurityTokenHandler _tokens = new JwtSecurityTokenHandler();
        private readonly List<FileEntry> _entries = new List<FileEntry>();
        private readonly List<RestFile> _restFiles = new List<RestFile>();
        private readonly List<ClientRecord> _clients;
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        public static int Main(string[] args)
        {
            int port = 8090;
            string store = "files", directory = "http://127.0.0.1:8085/DirectoryWS/Service.asmx", clients = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--store") store = args[i + 1];
                else if (args[i] == "--directory") directory = args[i + 1];
                else if (args[i] == "--clients") clients = args[i + 1];
            }
            WebApiServer server = new WebApiServer(store, directory, clients);
            server.Start(port);
            Console.WriteLine("Web API stand-in listening on http://127.0.0.1:{0}/ with files in {1}", port, Path.GetFullPath(store));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public WebApiServer(string store, string directoryUrl, string clientsFile = null)
        {
            _clients = clientsFile == null ? new List<ClientRecord>() : JsonConvert.DeserializeObject<List<ClientRecord>>(File.ReadAllText(clientsFile));
            _store = System.IO.Directory.CreateDirectory(store).FullName;
            _directory = new Service { Url = directoryUrl };
            byte[] key = new byte[32];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(key);
            _key = new SymmetricSecurityKey(key);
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
            HttpListenerRequest request = ctx.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = string.Join("/", path.Take(3)).ToLowerInvariant();
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.AbsolutePath);
            int status = 200;
            object result;
            try
            {
                string restNode;
                if (request.HttpMethod == "POST" && route == "connect/token")
                    result = Token(HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()), out status);
                else if (request.HttpMethod == "POST" && route == "auth/token")
                    result = ClientToken(JsonConvert.DeserializeObject<Dictionary<string, string>>(new StreamReader(request.InputStream).ReadToEnd()), out status);
                else if ((restNode = RestNode(path)) != null)
                    result = Rest(request, restNode, path.Length == 4 ? path[3] : null, out status);
                else if (!Authorized(request.Headers["Authorization"]))
                    result = Error(401, "invalid_token", out status);
                else if (request.HttpMethod == "POST" && route == "api/files/postfile")
                    result = PostFile(request, out status);
                else if (request.HttpMethod == "POST" && route == "api/files/localpath" && path.Length == 6 && path[3].ToLowerInvariant() == "change")
                    result = Change(path[4], path[5], out status);
                else if (request.HttpMethod == "GET" && route == "api/files/marked" && path.Length == 6 && path[3].ToLowerInvariant() == "list")
                    result = List(new Guid(path[4]), int.Parse(path[5]));
                else if (route == "api/files/marked" && path.Length >= 4)
                    result = Entry(request.HttpMethod, new Guid(path[3]), path.Length == 5 ? path[4].ToLowerInvariant() : string.Empty, out status);
                else if (request.HttpMethod == "GET" && route == "api/flows/getflowinstanceid" && path.Length == 4)
                    result = FlowInstance(new Guid(path[3]), out status);
                else if (request.HttpMethod == "GET" && route == "api/administrative/nodelicense" && path.Length == 4 && path[3].ToLowerInvariant() == "clientinfo")
                    result = ClientInfo(request.QueryString["licenseCode"], out status);
                else
                    result = Error(404, "not_found", out status);
            }
            catch (Exception e)
            {
                result = Error(500, e.Message, out status);
            }
            byte[] bytes = result as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = result is byte[] ? "application/octet-stream" : "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static object Error(int code, string error, out int status)
        {
            status = code;
            return new Dictionary<string, string> { { "error", error } };
        }

        /// <summary>
        /// Identity server token endpoint: client_credentials for a client, password for a node (any password
        /// that is given: this stand-in keeps no accounts). Answers a signed JWT with its expiry.
        /// </summary>
        private object Token(NameValueCollection form, out int status)
        {
            status = 200;
            string grant = form["grant_type"], subject;
            if (grant == "client_credentials" && !string.IsNullOrEmpty(form["client_id"]))
                subject = form["client_id"];
            else if (grant == "password" && !string.IsNullOrEmpty(form["username"]) && !string.IsNullOrEmpty(form["password"]))
                subject = form["username"];
            else
                return Error(400, grant == "password" || grant == "client_credentials" ? "invalid_request" : "unsupported_grant_type", out status);

            const int lifetime = 3600;
            SecurityTokenDescriptor descriptor = new SecurityTokenDescriptor
            {
                Issuer = Issuer,
                Audience = Audience,
                Subject = new ClaimsIdentity(new[] { new Claim("sub", subject), new Claim("client_id", form["client_id"] ?? string.Empty), new Claim("scope", form["scope"] ?? string.Empty) }),
                Expires = DateTime.UtcNow.AddSeconds(lifetime),
                SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256)
            };
            return new Dictionary<string, object>
            {
                { "access_token", _tokens.WriteToken(_tokens.CreateToken(descriptor)) },
                { "expires_in", lifetime },
                { "token_type", "Bearer" },
                { "scope", form["scope"] ?? string.Empty }
            };
        }

        /// <summary>
        /// Token endpoint of the administrative web API: a JSON request with username, password, clientname
        /// and apiname (clientsecret unchecked: no accounts kept here) answered with user, client and a token
        /// that the /api calls accept.
        /// </summary>
        private object ClientToken(Dictionary<string, string> request, out int status)
        {
            Func<string, string> field = name => request != null && request.ContainsKey(name) ? request[name] : null;
            if (string.IsNullOrEmpty(field("username")) || string.IsNullOrEmpty(field("password")) || string.IsNullOrEmpty(field("clientname")))
                return Error(401, "invalid_client", out status);
            NameValueCollection form = new NameValueCollection { { "grant_type", "password" }, { "username", field("username") },
                { "password", field("password") }, { "client_id", field("clientname") }, { "scope", field("apiname") } };
            Dictionary<string, object> token = (Dictionary<string, object>)Token(form, out status);
            return new Dictionary<string, object>
            {
                { "user", new Dictionary<string, string> { { "username", field("username") } } },
                { "requestapi", field("apiname") },
                { "client", new Dictionary<string, string> { { "clientname", field("clientname") } } },
                { "token", token["access_token"] }
            };
        }

        /// <summary>Administrative/NodeLicense/ClientInfo?licenseCode=: VAT number and tax code of the licence's client.</summary>
        private object ClientInfo(string licenseCode, out int status)
        {
            status = 200;
            ClientRecord client = _clients.FirstOrDefault(c => string.Equals(c.LicenseCode, licenseCode, StringComparison.OrdinalIgnoreCase));
            if (client == null) return Error(404, "unknown licence", out status);
            return new Dictionary<string, string> { { "PartitaIva", client.PartitaIva }, { "CodiceFiscale", client.CodiceFiscale } };
        }

        /// <summary>Flows/GetFlowInstanceId/{flowId}: a new instance of a flow the directory knows, as a JSON string.</summary>
        private object FlowInstance(Guid flowId, out int status)
        {
            status = 200;
            if (_directory.GetDataFlowById(flowId) == null) return Error(404, "unknown flow", out status);
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The node of a REST files call (api/Files/{base64 of the node name}[/{guid}]), or null for other paths.
        /// </summary>
        private static string RestNode(string[] path)
        {
            if ((path.Length != 3 && path.Length != 4) || path[0].ToLowerInvariant() != "api" || path[1].ToLowerInvariant() != "files"
                || new[] { "postfile", "localpath", "marked" }.Contains(path[2].ToLowerInvariant()))
                return null;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(path[2])); }
            catch (FormatException) { return null; }
        }

        /// <summary>
        /// REST files service, by node: GET lists the node's files, POST adds one (JSON with Filename, Type,
        /// DecompressArchive and Content in base64; the SHA-256 is computed here); GET {guid} gives the file,
        /// DELETE {guid} removes it.
        /// </summary>
        private object Rest(HttpListenerRequest request, string node, string id, out int status)
        {
            status = 200;
            lock (_lock)
            {
                if (id == null && request.HttpMethod == "GET")
                    return _restFiles.Where(f => f.Node == node).ToArray();
                if (id == null && request.HttpMethod == "POST")
                {
                    RestFile file = JsonConvert.DeserializeObject<RestFile>(new StreamReader(request.InputStream).ReadToEnd());
                    if (file == null || string.IsNullOrEmpty(file.Filename) || file.Content == null) return Error(400, "Filename and Content needed", out status);
                    byte[] content = Convert.FromBase64String(file.Content);
                    file.Content = null;
                    file.Node = node;
                    file.Guid = System.Guid.NewGuid().ToString();
                    file.Sha256 = HashHelper.SHA256CheckSum(content);
                    file.LocalPath = Path.Combine(System.IO.Directory.CreateDirectory(Path.Combine(_store, "rest")).FullName, file.Guid + ".dat");
                    File.WriteAllBytes(file.LocalPath, content);
                    _restFiles.Add(file);
                    return file;
                }
                RestFile found = _restFiles.FirstOrDefault(f => f.Node == node && string.Equals(f.Guid, id, StringComparison.OrdinalIgnoreCase));
                if (found == null) return Error(404, "unknown file", out status);
                if (request.HttpMethod == "GET") return File.ReadAllBytes(found.LocalPath);
                if (request.HttpMethod == "DELETE")
                {
                    _restFiles.Remove(found);
                    File.Delete(found.LocalPath);
                    return found;
                }
            }
            return Error(405, "method_not_allowed", out status);
        }

        private bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return false;
            try
            {
                SecurityToken token;
                _tokens.ValidateToken(header.Substring(7).Trim(), new TokenValidationParameters { ValidIssuer = Issuer, ValidAudience = Audience, IssuerSigningKey = _key }, out token);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps a file posted as multipart form data (Body, FileName, Sender, Recipient.*, FlowId, CorrelatedId,
        /// TransferId and, when given, FileHash: the SHA-256 of the file as hex, checked here).
        /// </summary>
        private object PostFile(HttpListenerRequest request, out int status)
        {
            status = 200;
            StreamContent body = new StreamContent(request.InputStream);
            body.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            Dictionary<string, HttpContent> parts = body.ReadAsMultipartAsync().Result.Contents
                .ToDictionary(p => p.Headers.ContentDisposition.Name.Trim('"'), StringComparer.OrdinalIgnoreCase);
            Func<string, string> field = name => parts.ContainsKey(name) ? parts[name].ReadAsStringAsync().Result : null;
            if (!parts.ContainsKey("Body")) return Error(400, "no file in Body", out status);
            byte[] content = parts["Body"].ReadAsByteArrayAsync().Result;

            string hash = field("FileHash");
            if (!string.IsNullOrEmpty(hash) && !string.Equals(hash, HashHelper.SHA256CheckSum(content), StringComparison.OrdinalIgnoreCase))
                return Error(400, "file hash mismatch", out status);

            DtoNode recipient = _directory.GetNode(field("Recipient.NodeName"));
            DtoNode sender = _directory.GetNode(field("Sender"));
            if (recipient == null || sender == null) return Error(400, "unknown sender or recipient", out status);

            Guid id;
            FileEntry entry = new FileEntry
            {
                EntryId = Guid.NewGuid(),
                FileId = Guid.NewGuid(),
                StateId = Arrived,
                ArrivedWhen = DateTime.Now,
                FileName = field("FileName") ?? parts["Body"].Headers.ContentDisposition.FileName.Trim('"'),
                FileSize = content.Length,
                SenderId = sender.Id,
                RecipientId = recipient.Id,
                RecipientEndPoint = field("Recipient.EndPoint"),
                RecipientProtocol = field("Recipient.Protocol"),
                FlowId = Guid.TryParse(field("FlowId"), out id) ? id : (Guid?)null,
                FlowInstanceId = Guid.TryParse(field("CorrelatedId"), out id) ? id : (Guid?)null
            };
            entry.LocalPath = Path.Combine(_store, entry.FileId + ".dat");
            File.WriteAllBytes(entry.LocalPath, content);
            lock (_lock) _entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// LocalPath/Change/{fileId}/{node}: moves the kept file into the folder of the node (name or id) and
        /// marks it for that node, with the upload settings of the node's binding for the file's endpoint.
        /// </summary>
        private object Change(string fileId, string nodeName, out int status)
        {
            status = 200;
            DtoNode node = _directory.GetNode(nodeName);
            FileEntry entry;
            lock (_lock) entry = _entries.FirstOrDefault(e => e.FileId.ToString().Equals(fileId, StringComparison.OrdinalIgnoreCase));
            if (entry == null || node == null) return Error(404, "unknown file or node", out status);

            DtoEndpoint endpoint = _directory.GetNodeEndpoints(node.Id.ToString())
                .FirstOrDefault(e => string.Equals(e.Name, entry.RecipientEndPoint ?? node.DefaultEndpoint, StringComparison.OrdinalIgnoreCase));
            DtoBinding binding = endpoint == null ? null : endpoint.Bindings.FirstOrDefault(b => string.Equals(b.Protocol, "webapi", StringComparison.OrdinalIgnoreCase));
            string folder = System.IO.Directory.CreateDirectory(Path.Combine(_store, node.Name)).FullName;
            lock (_lock)
            {
                string moved = Path.Combine(folder, Path.GetFileName(entry.LocalPath));
                if (moved != entry.LocalPath) File.Move(entry.LocalPath, moved);
                entry.LocalPath = moved;
                entry.RecipientId = node.Id;
                entry.StateId = Marked;
                entry.UploadPath = binding == null ? null : binding.UploadPath;
                entry.SkipTempExtension = binding != null && binding.SkipTempExtension;
                entry.PreProcess = binding != null && binding.PreProcess;
                entry.FileNamePattern = binding == null ? null : binding.FileNamePattern;
                entry.RenamePattern = binding == null ? null : binding.RenamePattern;
                entry.FileAction = binding == null ? 0 : (int)binding.FileAction;
                entry.FileNameTempGuidShort = binding != null && binding.FileNameTempGuidShort;
            }
            return entry;
        }

        /// <summary>Marked/List/{nodeId}/{max}: the entry ids marked for the node, oldest first.</summary>
        private object List(Guid nodeId, int max)
        {
            lock (_lock)
                return _entries.Where(e => e.RecipientId == nodeId && e.StateId == Marked).OrderBy(e => e.ArrivedWhen)
                    .Take(max).Select(e => e.EntryId.ToString()).ToArray();
        }

        /// <summary>Marked/{entryId}[/Download|/Complete|/Erroneus|/Delete]: one entry, its file and its state.</summary>
        private object Entry(string method, Guid entryId, string action, out int status)
        {
            status = 200;
            lock (_lock)
            {
                FileEntry entry = _entries.FirstOrDefault(e => e.EntryId == entryId);
                if (entry == null) return Error(404, "unknown entry", out status);
                if (method == "GET" && action == string.Empty) return entry;
                if (method == "GET" && action == "download") return File.ReadAllBytes(entry.LocalPath);
                if (method == "POST" && (action == "complete" || action == "erroneus"))
                {
                    entry.StateId = action == "complete" ? Delivered : Erroneous;
                    entry.DeliveredWhen = action == "complete" ? DateTime.Now : (DateTime?)null;
                    return entry;
                }
                if (method == "DELETE" && action == "delete")
                {
                    _entries.Remove(entry);
                    File.Delete(entry.LocalPath);
                    return entry;
                }
            }
            return Error(404, "not_found", out status);
        }
    }
}
