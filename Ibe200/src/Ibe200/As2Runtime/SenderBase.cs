using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Core;

namespace Ibe200.Database
{
	/// <summary>Firewall (tunnel) settings of a connection.</summary>
	internal class FirewallHandle
	{
		public int FirewallType;
		public string Host = "";
		public int Port;
		public string User = "";
		public string Password = "";
		public bool AutoDetect;
	}

	/// <summary>HTTP proxy settings: requests go to the proxy with the absolute URL.</summary>
	internal class ProxyHandle
	{
		public string Server = "";
		public int Port = 80;
		public string User = "";
		public string Password = "";
		public int AuthScheme;
		public bool AutoDetect;
	}

	/// <summary>
	/// HTTP/1.1 client core of the senders: one request at a time over a socket (TLS for https URLs),
	/// with the request headers the sender gives, a body from bytes or a stream (Content-Length, or
	/// chunked), and the response headers and body kept for the sender. Transfer events go to the
	/// virtual On* members; SSL events to the owner when it takes them (IBaseEvents).
	/// </summary>
	internal partial class SenderBase : As2Component
	{
		protected internal const string DefaultHttpVersion = "1.1";
		protected internal const int DirectionRequest = 0;
		protected internal const int DirectionResponse = 1;

		private readonly object owner;
		private string url = "";
		private string otherHeaders = "";
		private string httpVersion = DefaultHttpVersion;
		private string userAgent = "";
		private string accept = "";
		private string from = "";
		private string referer = "";
		private string pragma = "";
		private string user = "";
		private string password = "";
		private string localHost = "";
		private string attachedFile;
		private int authScheme;
		private int followRedirects;
		private int timeout = 60;
		private int bufferSize = DefaultBufferSize;
		private long startByte;
		private bool useChunkedEncoding;
		private bool expectContinue;
		private bool acceptAnyServerCert;
		private byte[] postData;
		private StreamHelper postDataStream;
		private CertificateHandle sslCert;
		private CertificateHandle sslAcceptServerCert;
		private CertificateHandle sslServerCert;
		private FirewallHandle firewall = new FirewallHandle();
		private ProxyHandle proxy = new ProxyHandle();
		private ObjectList cookies = new ObjectList();
		private string transferredHeaders = "";
		private byte[] transferredData = ProcessorBase.EmptyBytes;
		private int statusCode;
		/// <summary>
		/// This is volatile because Interrupt reads it from another thread to close the socket of
		/// the running transfer.
		/// </summary>
		private volatile TcpClient connection;
		private volatile bool interrupted;

		/// <summary>Separate slot for the accepted server certificate (SSLAcceptServerCertType 1).</summary>
		protected internal CertificateHandle explicitServerCert;

		/// <summary>The thread running the current transfer.</summary>
		protected internal Thread TransferThread;

		/// <summary>Header list the sender parses response and receipt headers into.</summary>
		protected internal ObjectList ParsedHeaders = new ObjectList();

		public SenderBase(object owner, object context) : base(context)
		{
			this.owner = owner;
		}

		// settings

		public string GetUrl() { return url; }
		public void SetUrl(string value) { url = value ?? ""; }
		public void SetOtherHeaders(string value) { otherHeaders = value ?? ""; }
		/// <summary>
		/// An empty version falls back to 1.1. The value only goes into the request line.
		/// </summary>
		public void SetHttpVersion(string value) { httpVersion = string.IsNullOrEmpty(value) ? DefaultHttpVersion : value; }
		public string GetUserAgent() { return userAgent; }
		public void SetUserAgent(string value) { userAgent = value ?? ""; }
		public void SetAccept(string value) { accept = value ?? ""; }
		public string GetFrom() { return from; }
		public void SetFrom(string value) { from = value ?? ""; }
		public void SetReferer(string value) { referer = value ?? ""; }
		public void SetPragma(string value) { pragma = value ?? ""; }
		public string GetUser() { return user; }
		public void SetUser(string value) { user = value ?? ""; }
		public string GetPassword() { return password; }
		public void SetPassword(string value) { password = value ?? ""; }
		public string GetLocalHost() { return localHost; }
		public void SetLocalHost(string value) { localHost = value ?? ""; }
		public int GetAuthScheme() { return authScheme; }
		public void SetAuthScheme(int value) { authScheme = value; }
		public int GetFollowRedirects() { return followRedirects; }
		public void SetFollowRedirects(int value) { followRedirects = value; }
		public int GetTimeout() { return timeout; }
		public void SetTimeout(int value) { timeout = value; }
		/// <summary>
		/// A size of zero or less falls back to the default. The size sets the write slice, the
		/// chunk size and the read buffer.
		/// </summary>
		public void SetInBufferSize(int value) { bufferSize = value > 0 ? value : DefaultBufferSize; }
		public void SetStartByte(long value) { startByte = value; }
		public bool GetUseChunkedEncoding() { return useChunkedEncoding; }
		public bool GetExpectContinue() { return expectContinue; }
		public void SetExpectContinue(bool value) { expectContinue = value; }
		public void SetAcceptAnyServerCert(bool value) { acceptAnyServerCert = value; }
		/// <summary>
		/// Setting bytes drops a stream set earlier. Setting a stream keeps the bytes, but the
		/// stream wins in ReadPostData.
		/// </summary>
		public void SetPostData(byte[] value) { postData = value; postDataStream = null; }
		public void SetPostDataStream(StreamHelper value) { postDataStream = value; }
		/// <summary>A file whose content is posted when no other post data is set.</summary>
		public void SetAttachedFile(string value) { attachedFile = value; }
		public CertificateHandle GetSslCert() { return sslCert; }
		public void SetSslCert(CertificateHandle value) { sslCert = value; }
		public CertificateHandle GetSslAcceptServerCert() { return sslAcceptServerCert; }
		public void SetSslAcceptServerCert(CertificateHandle value) { sslAcceptServerCert = value; }
		/// <summary>The certificate the server presented on the last TLS connection.</summary>
		public CertificateHandle GetSslServerCert() { return sslServerCert; }
		public FirewallHandle GetFirewall() { return firewall; }
		public void SetFirewall(FirewallHandle value) { firewall = value ?? new FirewallHandle(); }
		public ProxyHandle GetProxy() { return proxy; }
		public void SetProxy(ProxyHandle value) { proxy = value ?? new ProxyHandle(); }
		public ObjectList GetCookies() { return cookies; }
		public string GetTransferredHeaders() { return transferredHeaders; }
		public byte[] GetTransferredData() { return transferredData; }
		public byte[] GetCrLfBytes() { return ProcessorBase.NewLineBytes; }

		/// <summary>Fetches the certificate of an https server (it is then GetSslServerCert).</summary>
		public void FetchServerCertificate(string serverUrl)
		{
			Uri uri = new Uri(serverUrl);
			using (TcpClient client = Connect(uri.Host, uri.Port))
			{
				// This connects directly, never through the proxy. ValidateServer records the
				// certificate before judging it, so it is set even when the handshake is rejected
				// and throws. For an http URL nothing is fetched.
				OpenStream(client, uri).Close();
			}
		}

		/// <summary>Clears the data of the last request and response.</summary>
		public void ClearRequestState()
		{
			otherHeaders = "";
			postData = null;
			postDataStream = null;
			attachedFile = null;
			startByte = 0;
			transferredHeaders = "";
			transferredData = ProcessorBase.EmptyBytes;
			statusCode = 0;
			cookies = new ObjectList();
			PendingError = null;
		}

		/// <summary>
		/// Reset keeps the proxy, firewall, certificates, timeout, user agent and the other
		/// connection settings.
		/// </summary>
		public virtual void Reset()
		{
			ClearRequestState();
			url = "";
			user = "";
			password = "";
			from = "";
			accept = "";
			referer = "";
			pragma = "";
		}

		/// <summary>Stops a transfer in progress (its connection is closed).</summary>
		public void Interrupt()
		{
			// The flag is set before the socket is closed, so the failure this causes in Send is
			// reported as an interruption (302). Errors from closing are ignored.
			interrupted = true;
			TcpClient current = connection;
			if (current != null)
			{
				try
				{
					current.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		protected internal override string ApplyProperty(ConfigItem item)
		{
			// Queries return early. Every setting also reaches base.ApplyProperty, whose result is
			// returned.
			if (item.Is("UserAgent"))
			{
				if (item.IsQuery())
				{
					return userAgent;
				}
				userAgent = item.GetValue();
			}
			else if (item.Is("FollowRedirects"))
			{
				if (item.IsQuery())
				{
					return followRedirects.ToString(CultureInfo.InvariantCulture);
				}
				followRedirects = item.GetInt();
			}
			else if (item.Is("InBufferSize"))
			{
				if (item.IsQuery())
				{
					return bufferSize.ToString(CultureInfo.InvariantCulture);
				}
				SetInBufferSize(item.GetInt());
			}
			else if (item.Is("HttpVersion"))
			{
				if (item.IsQuery())
				{
					return httpVersion;
				}
				SetHttpVersion(item.GetValue());
			}
			else if (item.Is("UseChunkedEncoding"))
			{
				if (item.IsQuery())
				{
					// This gives "True" or "False".
					return useChunkedEncoding.ToString();
				}
				useChunkedEncoding = item.GetBool();
			}
			return base.ApplyProperty(item);
		}

		// events: overridden by the senders

		public virtual void OnConnected(int code, string description) { }
		public virtual void OnDisconnected(int code, string description) { }
		public virtual void OnError(int code, string description) { }
		public virtual void OnHeader(string field, string value) { }
		public virtual void OnStartTransfer(int direction) { }
		public virtual void OnEndTransfer(int direction) { }
		public virtual void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
		public virtual void OnSentData(byte[] data, bool appendNewline) { }
		public virtual void OnReceivedData(int code, byte[] data) { }

		public virtual void FireSSLStatus(string message)
		{
			if (owner is IBaseEvents)
			{
				((IBaseEvents)owner).FireSSLStatus(message);
			}
		}

		protected virtual bool FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool accept)
		{
			// This is an array so the owner's handler can overwrite the decision. Without an
			// IBaseEvents owner, the given default stands.
			bool[] result = { accept };
			if (owner is IBaseEvents)
			{
				((IBaseEvents)owner).FireSSLServerAuthentication(certEncoded, subject, issuer, status, result);
			}
			return result[0];
		}

		// requests

		/// <summary>The request line and headers of a request of the given method, as bytes.</summary>
		public byte[] BuildRequestHeaders(string method)
		{
			return Encoding.GetEncoding("ISO-8859-1").GetBytes(BuildRequestHeaderText(method));
		}

		/// <summary>The request line and headers of a request of the given method (ends with a blank line).</summary>
		public string BuildRequestHeaderText(string method)
		{
			Uri uri = new Uri(url);
			// The proxy is used only for plain http; https always connects directly to the host.
			bool viaProxy = proxy != null && proxy.Server.Length > 0 && uri.Scheme == "http";
			StringBuilder head = new StringBuilder();
			// Through a proxy the request target is the absolute URL; otherwise it is the path and
			// query.
			head.Append(method).Append(' ').Append(viaProxy ? uri.AbsoluteUri : uri.PathAndQuery).Append(" HTTP/").Append(httpVersion).Append("\r\n");
			// The port is named only when it is not the scheme's default.
			head.Append("Host: ").Append(uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port).Append("\r\n");
			AppendHeader(head, "Accept", accept);
			AppendHeader(head, "User-Agent", userAgent);
			AppendHeader(head, "From", from);
			AppendHeader(head, "Referer", referer);
			AppendHeader(head, "Pragma", pragma);
			if (user.Length > 0)
			{
				// Basic credentials are sent whenever a user is set; authScheme is not read here.
				head.Append("Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password))).Append("\r\n");
			}
			if (viaProxy && proxy.User.Length > 0)
			{
				head.Append("Proxy-Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(proxy.User + ":" + proxy.Password))).Append("\r\n");
			}
			if (startByte > 0)
			{
				// This is an open-ended range from startByte to the end. Zero sends no Range
				// header.
				head.Append("Range: bytes=").Append(startByte.ToString(CultureInfo.InvariantCulture)).Append("-\r\n");
			}
			// Line endings are normalized to CRLF and blank lines are dropped, so extra headers
			// cannot end the header block early.
			string other = otherHeaders.Replace("\r\n", "\n").Replace("\n", "\r\n");
			foreach (string line in other.Split(new string[] { "\r\n" }, StringSplitOptions.None))
			{
				if (line.Length > 0)
				{
					head.Append(line).Append("\r\n");
				}
			}
			// The block ends with a blank line. Send strips these last two characters to insert
			// its own headers.
			head.Append("\r\n");
			return head.ToString();
		}

		private static void AppendHeader(StringBuilder head, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				head.Append(name).Append(": ").Append(value).Append("\r\n");
			}
		}

		/// <summary>Posts the post data (stream, bytes or attached file) to the URL and reads the response.</summary>
		public void Post(string targetUrl)
		{
			if (!string.IsNullOrEmpty(targetUrl))
			{
				url = targetUrl;
			}
			Send("POST", true);
		}

		/// <summary>Sends a HEAD request (headers only) to the URL.</summary>
		public void Head(string targetUrl)
		{
			if (!string.IsNullOrEmpty(targetUrl))
			{
				url = targetUrl;
			}
			Send("HEAD", false);
		}

		private TcpClient Connect(string host, int port)
		{
			TcpClient client;
			if (localHost.Length > 0)
			{
				// localHost must be an IP literal; IPAddress.Parse throws on a host name. Port 0
				// lets the system pick the local port.
				client = new TcpClient(new IPEndPoint(IPAddress.Parse(localHost), 0));
			}
			else
			{
				client = new TcpClient();
			}
			// timeout is in seconds: 60 gives 60000 ms. Zero or less means no limit for connect,
			// send and receive.
			int milliseconds = timeout > 0 ? timeout * 1000 : Timeout.Infinite;
			client.ReceiveTimeout = milliseconds;
			client.SendTimeout = milliseconds;
			IAsyncResult pending = client.BeginConnect(host, port, null, null);
			if (!pending.AsyncWaitHandle.WaitOne(milliseconds))
			{
				client.Close();
				throw new EngineException(301, "Timeout while connecting to " + host + ":" + port + ".");
			}
			// EndConnect raises any connection error from the attempt.
			client.EndConnect(pending);
			return client;
		}

		private Stream OpenStream(TcpClient client, Uri uri)
		{
			Stream stream = client.GetStream();
			if (uri.Scheme != "https")
			{
				return stream;
			}
			SslStream ssl = new SslStream(stream, false, ValidateServer, SelectClientCertificate);
			X509CertificateCollection clientCertificates = new X509CertificateCollection();
			if (sslCert != null && sslCert.GetX509() != null)
			{
				clientCertificates.Add(sslCert.GetX509());
			}
			// Only TLS 1.0 to 1.2 are offered, and revocation is not checked.
			ssl.AuthenticateAsClient(uri.Host, clientCertificates, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			FireSSLStatus("Negotiated SSL parameters: " + ssl.SslProtocol + ", " + ssl.CipherAlgorithm + " " + ssl.CipherStrength);
			return ssl;
		}

		private X509Certificate SelectClientCertificate(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
		{
			// The first configured certificate is offered whatever issuers the server asks for.
			return localCertificates.Count > 0 ? localCertificates[0] : null;
		}

		private bool ValidateServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (certificate == null)
			{
				// Without a certificate the connection is refused and no event is raised.
				return false;
			}
			byte[] encoded = certificate.GetRawCertData();
			// The certificate is recorded before the decision, so GetSslServerCert shows a
			// rejected certificate too.
			sslServerCert = new CertificateHandle(encoded);
			bool accept = errors == SslPolicyErrors.None || acceptAnyServerCert;
			// explicitServerCert, when set, replaces sslAcceptServerCert. A certificate byte-equal
			// to it is accepted despite policy errors.
			CertificateHandle trusted = explicitServerCert ?? sslAcceptServerCert;
			if (!accept && trusted != null && StringUtil.BytesEqual(trusted.GetEncoded(), encoded))
			{
				accept = true;
			}
			// The owner's event has the final say: it can reject an accepted certificate or accept
			// a failing one.
			return FireSSLServerAuthentication(encoded, certificate.Subject, certificate.Issuer, errors.ToString(), accept);
		}

		private byte[] ReadPostData()
		{
			// Null tells Send the body comes from the stream. Precedence is stream, bytes,
			// attached file, then an empty body.
			if (postDataStream != null)
			{
				return null;
			}
			if (postData != null)
			{
				return postData;
			}
			if (!string.IsNullOrEmpty(attachedFile))
			{
				return File.ReadAllBytes(attachedFile);
			}
			return ProcessorBase.EmptyBytes;
		}

		private void Send(string method, bool withBody)
		{
			if (url.Length == 0)
			{
				throw new EngineException(300, "No URL specified.");
			}
			Uri uri;
			try
			{
				uri = new Uri(url);
			}
			catch (UriFormatException ex)
			{
				throw new EngineException(ex, 300, "Invalid URL: " + url);
			}
			// The flag is reset per request, so an Interrupt left over from an earlier transfer
			// does not fail this one.
			interrupted = false;
			TransferThread = Thread.CurrentThread;
			transferredHeaders = "";
			transferredData = ProcessorBase.EmptyBytes;
			statusCode = 0;
			bool viaProxy = proxy != null && proxy.Server.Length > 0 && uri.Scheme == "http";
			TcpClient client = null;
			try
			{
				// Through a proxy the socket goes to the proxy, but the event below names the
				// target host.
				client = Connect(viaProxy ? proxy.Server : uri.Host, viaProxy ? proxy.Port : uri.Port);
				// The socket is published only once it exists, so Interrupt has something to
				// close.
				connection = client;
				OnConnected(0, "Connected to " + uri.Host + ":" + uri.Port + ".");
				Stream stream = OpenStream(client, uri);
				byte[] body = withBody ? ReadPostData() : null;
				// Chunked encoding is used only when the body comes from a stream and the setting
				// is on. Otherwise the stream is read fully into memory to know its length.
				bool chunked = withBody && body == null && useChunkedEncoding;
				string head = BuildRequestHeaderText(method);
				string extra = "";
				if (withBody)
				{
					if (chunked)
					{
						extra = "Transfer-Encoding: chunked\r\n";
					}
					else if (body == null)
					{
						body = StreamHelper.ReadAll(postDataStream);
					}
					// The search starts with CRLF because the request line comes first. A
					// Content-Length given in OtherHeaders is kept and not repeated.
					if (!chunked && head.IndexOf("\r\nContent-Length:", StringComparison.OrdinalIgnoreCase) < 0)
					{
						extra = "Content-Length: " + body.Length.ToString(CultureInfo.InvariantCulture) + "\r\n";
					}
				}
				if (expectContinue && withBody)
				{
					extra += "Expect: 100-continue\r\n";
				}
				// This drops the final blank line, appends the extra headers and closes the block
				// again.
				head = head.Substring(0, head.Length - 2) + extra + "\r\n";
				byte[] headBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(head);
				OnSentData(headBytes, false);
				stream.Write(headBytes, 0, headBytes.Length);
				if (withBody)
				{
					OnStartTransfer(DirectionRequest);
					long sent = 0;
					if (chunked)
					{
						byte[] chunk = new byte[bufferSize];
						int n;
						while ((n = postDataStream.Read(chunk, 0, chunk.Length)) > 0)
						{
							CheckInterrupted();
							// Each chunk is its size in hex, CRLF, the data, then CRLF; 300 bytes
							// gives "12C". A 0 chunk and a blank line end the body.
							byte[] size = Encoding.ASCII.GetBytes(n.ToString("X", CultureInfo.InvariantCulture) + "\r\n");
							stream.Write(size, 0, size.Length);
							stream.Write(chunk, 0, n);
							stream.Write(ProcessorBase.NewLineBytes, 0, 2);
							sent += n;
							OnSentData(StringUtil.SubArray(chunk, 0, n), false);
							// Percent stays 0 because the total is unknown.
							OnTransfer(DirectionRequest, sent, 0, StringUtil.SubArray(chunk, 0, n));
						}
						byte[] end = Encoding.ASCII.GetBytes("0\r\n\r\n");
						stream.Write(end, 0, end.Length);
					}
					else
					{
						for (int offset = 0; offset < body.Length; offset += bufferSize)
						{
							CheckInterrupted();
							int n = Math.Min(bufferSize, body.Length - offset);
							stream.Write(body, offset, n);
							sent += n;
							// sent is a long, so sent * 100 does not overflow for large bodies.
							OnTransfer(DirectionRequest, sent, body.Length == 0 ? 100 : (int)(sent * 100 / body.Length), StringUtil.SubArray(body, offset, n));
						}
						OnSentData(body, false);
					}
					stream.Flush();
					OnEndTransfer(DirectionRequest);
				}
				ReadResponse(stream, method == "HEAD");
				stream.Close();
				OnDisconnected(0, "Disconnected.");
			}
			catch (EngineException)
			{
				// Engine errors pass through without OnError, including Interrupted from
				// CheckInterrupted and connect timeouts.
				throw;
			}
			catch (Exception ex)
			{
				// Closing the socket from Interrupt surfaces here as an I/O or disposed-object
				// error and is reported as 302.
				if (interrupted)
				{
					throw new EngineException(ex, 302, "Interrupted.");
				}
				OnError(303, EngineException.GetMessage(ex));
				throw new EngineException(ex, 303, "HTTP transfer failed: " + EngineException.GetMessage(ex));
			}
			finally
			{
				// The field is cleared before closing, so a late Interrupt has no socket to reach.
				connection = null;
				if (client != null)
				{
					client.Close();
				}
			}
			// This is checked after the response is kept, so the headers and body of a failing
			// status stay available. Any status outside 200-299 raises an error with the status as
			// its code, redirects included.
			if (statusCode < 200 || statusCode >= 300)
			{
				string line = transferredHeaders.Length > 0 ? transferredHeaders.Split('\r')[0] : "";
				throw new EngineException(statusCode, "HTTP protocol error. " + line);
			}
		}

		private void CheckInterrupted()
		{
			if (interrupted)
			{
				throw new EngineException(302, "Interrupted.");
			}
		}

		private static string ReadLine(Stream stream)
		{
			// Reading byte by byte takes nothing past the line from the stream, where the body
			// follows. CR bytes are dropped wherever they occur, and each byte becomes one char.
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0)
			{
				if (b == '\n')
				{
					break;
				}
				if (b != '\r')
				{
					line.Append((char)b);
				}
			}
			// Null comes only at end of stream with nothing read. A last line without LF is
			// returned.
			if (b < 0 && line.Length == 0)
			{
				return null;
			}
			return line.ToString();
		}

		private void ReadResponse(Stream stream, bool headOnly)
		{
			string statusLine;
			StringBuilder headerText;
			ObjectList fields = new ObjectList();
			while (true)
			{
				// Interim 100 responses are read and discarded until a final status arrives. Only
				// the final response's headers are kept.
				statusLine = ReadLine(stream);
				if (statusLine == null)
				{
					throw new EngineException(304, "The server closed the connection without a response.");
				}
				// Splitting into at most three parts keeps a reason phrase with spaces whole. The
				// parsed code goes straight into statusCode.
				string[] status = statusLine.Split(new char[] { ' ' }, 3);
				if (status.Length < 2 || !status[0].StartsWith("HTTP/", StringComparison.Ordinal) || !int.TryParse(status[1], out statusCode))
				{
					throw new EngineException(304, "Invalid HTTP response: " + statusLine);
				}
				headerText = new StringBuilder(statusLine + "\r\n");
				string line;
				// Headers end at a blank line or at end of stream.
				while ((line = ReadLine(stream)) != null && line.Length > 0)
				{
					headerText.Append(line).Append("\r\n");
				}
				if (statusCode != 100)
				{
					break;
				}
			}
			transferredHeaders = headerText.ToString();
			// The status line is cut off before the header fields are parsed.
			HeaderEncoder2.ParseHeaders(fields, transferredHeaders.Substring(transferredHeaders.IndexOf("\r\n", StringComparison.Ordinal) + 2));
			for (int i = 0; i < fields.Size(); i++)
			{
				KeyValueText field = (KeyValueText)fields.Get(i);
				OnHeader(field.GetKey(), field.GetValue());
				if (StringUtil.EqualsIgnoreCase(field.GetKey(), "Set-Cookie"))
				{
					string cookie = field.GetValue();
					// Only the name=value before the first ';' is stored. A pair without '=' or
					// with an empty name is skipped.
					int semicolon = cookie.IndexOf(';');
					string pair = semicolon < 0 ? cookie : cookie.Substring(0, semicolon);
					int eq = pair.IndexOf('=');
					if (eq > 0)
					{
						cookies.Add(new KeyValueText(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim()));
						// "secure" is matched anywhere in the header, ignoring case.
						OnSetCookie(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim(), HeaderEncoder2.GetParameter(cookie, "expires"), HeaderEncoder2.GetParameter(cookie, "domain"), HeaderEncoder2.GetParameter(cookie, "path"), cookie.IndexOf("secure", StringComparison.OrdinalIgnoreCase) >= 0);
					}
				}
			}
			// These responses carry no body.
			if (headOnly || statusCode == 204 || statusCode == 304)
			{
				return;
			}
			OnStartTransfer(DirectionResponse);
			MemoryStream body = new MemoryStream();
			string transferEncoding = HeaderEncoder2.DecodeValue(HeaderEncoder2.FindHeader(fields, "Transfer-Encoding"));
			string lengthText = HeaderEncoder2.DecodeValue(HeaderEncoder2.FindHeader(fields, "Content-Length"));
			long length;
			// Chunked takes precedence over Content-Length. With neither, the body runs until the
			// connection closes.
			if (transferEncoding.ToLowerInvariant().Contains("chunked"))
			{
				while (true)
				{
					string sizeLine = ReadLine(stream);
					// End of stream before a size line keeps what has arrived so far.
					if (sizeLine == null)
					{
						break;
					}
					int semicolon = sizeLine.IndexOf(';');
					// Chunk extensions after ';' are ignored. A size that is not hex throws
					// FormatException, reported as 303.
					int size = int.Parse((semicolon < 0 ? sizeLine : sizeLine.Substring(0, semicolon)).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					if (size == 0)
					{
						// Trailer lines after the last chunk are read and discarded up to the
						// blank line.
						while (!string.IsNullOrEmpty(ReadLine(stream)))
						{
						}
						break;
					}
					CopyExactly(stream, body, size);
					// This consumes the CRLF after each chunk's data.
					ReadLine(stream);
				}
			}
			else if (long.TryParse(lengthText.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out length))
			{
				CopyExactly(stream, body, length);
			}
			else
			{
				byte[] buffer = new byte[bufferSize];
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					body.Write(buffer, 0, n);
					OnTransfer(DirectionResponse, body.Length, 0, StringUtil.SubArray(buffer, 0, n));
				}
			}
			transferredData = body.ToArray();
			OnReceivedData(statusCode, transferredData);
			OnEndTransfer(DirectionResponse);
		}

		private void CopyExactly(Stream stream, MemoryStream body, long count)
		{
			byte[] buffer = new byte[bufferSize];
			long left = count;
			while (left > 0)
			{
				// This never asks for more than is left, so bytes after this part stay in the
				// stream.
				int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
				// An early end of stream is an error, not a short body.
				if (n <= 0)
				{
					throw new EngineException(304, "The server closed the connection before the whole response arrived.");
				}
				body.Write(buffer, 0, n);
				left -= n;
				OnTransfer(DirectionResponse, body.Length, count == 0 ? 100 : (int)(body.Length * 100 / count), StringUtil.SubArray(buffer, 0, n));
			}
		}
	}
}
