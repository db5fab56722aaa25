using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// One TCP connection (optionally TLS) of a socket component: the client side opened with
	/// Connect, or a connection a SessionBase accepted. A reader thread only receives and queues;
	/// the queued data and the close are handed to the On* members on the thread that calls
	/// DoEvents, under the lock object of the component.
	/// </summary>
	internal partial class ConnectionBase : As2Component
	{
		/// <summary>Error codes of the socket layer (values chosen for this library).</summary>
		protected internal const int ErrorNotConnected = 1060;
		protected internal const int ErrorConnectionDropped = 1061;
		protected internal const int ErrorConnectFailed = 1062;
		protected internal const int ErrorInterrupted = 1063;
		protected internal const int ErrorSslFailed = 1064;
		/// <summary>Longest wait of one DoEvents call when nothing is queued, in milliseconds.</summary>
		protected internal const int EventWait = 50;

		private readonly object owner;
		private readonly Queue<Received> queue = new Queue<Received>();
		private object wakeup;
		private Socket socket;
		private Stream stream;
		private Thread reader;
		private volatile bool connected;
		private volatile bool closing;
		private volatile bool interrupted;
		private string connectionId = "";
		private bool keepAlive;
		private string localHost = "";
		private int localPort;
		private string remoteHost = "";
		private int remotePort;
		private int timeout = 60;
		private bool sslEnabled;
		private X509Certificate2 localCertificate;
		private X509Certificate2 serverCertificate;
		private X509Certificate2 acceptServerCertificate;
		private long lastActivity;

		public ConnectionBase(object owner, object context) : base(context)
		{
			this.owner = owner;
			wakeup = queue;
		}

		/// <summary>A connection a session accepted: it takes the session's wake-up object.</summary>
		protected internal ConnectionBase(object owner, Socket socket, object context, string connectionId, object wakeup) : this(owner, context)
		{
			this.socket = socket;
			this.connectionId = connectionId;
			this.wakeup = wakeup;
			IPEndPoint remote = socket.RemoteEndPoint as IPEndPoint;
			if (remote != null)
			{
				remoteHost = remote.Address.ToString();
				remotePort = remote.Port;
			}
		}

		protected internal object SyncRoot
		{
			get { return syncRoot; }
		}

		public string GetConnectionId()
		{
			return connectionId;
		}

		public bool IsConnected()
		{
			return connected;
		}

		public bool GetConnected()
		{
			return connected;
		}

		public void SetConnected(bool value)
		{
			if (value)
			{
				Connect(remoteHost, remotePort);
			}
			else
			{
				Disconnect();
			}
		}

		public bool GetKeepAlive()
		{
			return keepAlive;
		}

		public void SetKeepAlive(bool value)
		{
			keepAlive = value;
			if (socket != null && connected)
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value);
			}
		}

		/// <summary>The address the connection is bound to once connected, else the one set.</summary>
		public string GetLocalHost()
		{
			IPEndPoint local = connected && socket != null ? socket.LocalEndPoint as IPEndPoint : null;
			return localHost.Length == 0 && local != null ? local.Address.ToString() : localHost;
		}

		public void SetLocalHost(string value)
		{
			localHost = value ?? "";
		}

		public int GetLocalPort()
		{
			IPEndPoint local = connected && socket != null ? socket.LocalEndPoint as IPEndPoint : null;
			return local != null ? local.Port : localPort;
		}

		public void SetLocalPort(int value)
		{
			localPort = value;
		}

		public string GetRemoteHost()
		{
			return remoteHost;
		}

		public void SetRemoteHost(string value)
		{
			remoteHost = value ?? "";
		}

		public int GetRemotePort()
		{
			return remotePort;
		}

		public void SetRemotePort(int value)
		{
			remotePort = value;
		}

		/// <summary>
		/// Seconds: how long Connect and a write may take. On an accepted connection it is the idle
		/// time after which the connection is closed; 0 means no limit.
		/// </summary>
		public int GetTimeout()
		{
			return timeout;
		}

		public void SetTimeout(int value)
		{
			timeout = value;
		}

		public bool GetSSLEnabled()
		{
			return sslEnabled;
		}

		public void SetSSLEnabled(bool value)
		{
			sslEnabled = value;
		}

		/// <summary>The certificate of this side of a TLS connection (a server needs one).</summary>
		protected internal X509Certificate2 LocalCertificate
		{
			get { return localCertificate; }
			set { localCertificate = value; }
		}

		/// <summary>The certificate the server showed in the last TLS handshake.</summary>
		protected internal X509Certificate2 ServerCertificate
		{
			get { return serverCertificate; }
		}

		/// <summary>A server certificate taken even when it does not verify.</summary>
		protected internal X509Certificate2 AcceptServerCertificate
		{
			get { return acceptServerCertificate; }
			set { acceptServerCertificate = value; }
		}

		/// <summary>
		/// Opens the connection (and the TLS session when SSLEnabled), then raises OnRemoteConnected;
		/// a failure raises it with the error too, and throws.
		/// </summary>
		public void Connect(string host, int port)
		{
			if (connected)
			{
				Disconnect();
			}
			remoteHost = host ?? "";
			remotePort = port;
			Socket opened = null;
			try
			{
				IPAddress[] addresses = Dns.GetHostAddresses(remoteHost);
				if (addresses.Length == 0)
				{
					throw new EngineException(ErrorConnectFailed, "Cannot resolve host " + remoteHost + ".");
				}
				IPAddress address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
				opened = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				if (localHost.Length > 0 || localPort > 0)
				{
					IPAddress bind = localHost.Length > 0 ? Dns.GetHostAddresses(localHost)[0] : (address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any);
					opened.Bind(new IPEndPoint(bind, localPort));
				}
				opened.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
				IAsyncResult pending = opened.BeginConnect(new IPEndPoint(address, port), null, null);
				if (!pending.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout * 1000 : Timeout.Infinite))
				{
					throw new EngineException(ErrorConnectFailed, "Timeout while connecting to " + remoteHost + ":" + port + ".");
				}
				opened.EndConnect(pending);
				OnConnectionStatus("RemoteConnected", 0, "Connected to " + remoteHost + ":" + port + ".", "");
				socket = opened;
				closing = false;
				stream = sslEnabled ? OpenClientTls(new NetworkStream(opened, true)) : new NetworkStream(opened, true);
				connected = true;
			}
			catch (Exception ex)
			{
				if (opened != null)
				{
					opened.Close();
				}
				socket = null;
				stream = null;
				EngineException error = ex as EngineException ?? new EngineException(ex, ErrorConnectFailed, "Cannot connect to " + remoteHost + ":" + port + ": " + ex.Message);
				OnRemoteConnected(error.GetCode(), error.GetDescription());
				throw error;
			}
			StartReading();
			OnRemoteConnected(0, "OK");
		}

		private Stream OpenClientTls(NetworkStream plain)
		{
			SslStream tls = new SslStream(plain, false, ValidateServerCertificate, null);
			X509CertificateCollection certificates = new X509CertificateCollection();
			if (localCertificate != null)
			{
				certificates.Add(localCertificate);
			}
			try
			{
				tls.AuthenticateAsClient(remoteHost, certificates, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			}
			catch (Exception ex)
			{
				throw new EngineException(ex, ErrorSslFailed, "SSL handshake failed: " + ex.Message);
			}
			IBaseEvents events = owner as IBaseEvents;
			if (events != null)
			{
				events.FireSSLStatus("Negotiated " + tls.SslProtocol + ", " + tls.CipherAlgorithm + " " + tls.CipherStrength + ".");
			}
			return tls;
		}

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (certificate == null)
			{
				return false;
			}
			serverCertificate = new X509Certificate2(certificate);
			byte[] encoded = certificate.GetRawCertData();
			bool[] accept = new bool[] { errors == SslPolicyErrors.None || (acceptServerCertificate != null && StringUtil.BytesEqual(acceptServerCertificate.RawData, encoded)) };
			IBaseEvents events = owner as IBaseEvents;
			if (events != null)
			{
				events.FireSSLServerAuthentication(encoded, certificate.Subject, certificate.Issuer, errors.ToString(), accept);
			}
			return accept[0];
		}

		/// <summary>Server side of the TLS handshake on an accepted connection.</summary>
		protected internal void StartServerTls(bool requireClientCertificate, RemoteCertificateValidationCallback validate)
		{
			if (localCertificate == null)
			{
				throw new EngineException(ErrorSslFailed, "No SSL certificate set for the server.");
			}
			SslStream tls = new SslStream(new NetworkStream(socket, true), false, validate);
			try
			{
				tls.AuthenticateAsServer(localCertificate, requireClientCertificate, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			}
			catch (Exception ex)
			{
				throw new EngineException(ex, ErrorSslFailed, "SSL handshake failed: " + ex.Message);
			}
			stream = tls;
		}

		/// <summary>Marks an accepted connection open and starts receiving.</summary>
		protected internal void StartAccepted()
		{
			if (stream == null)
			{
				stream = new NetworkStream(socket, true);
			}
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
			connected = true;
			StartReading();
		}

		private void StartReading()
		{
			lastActivity = ArrayCopyHelper.CurrentTimeMillis();
			reader = new Thread(ReadLoop);
			reader.IsBackground = true;
			reader.Start();
		}

		private void ReadLoop()
		{
			Stream input = stream;
			byte[] buffer = new byte[65536];
			try
			{
				while (true)
				{
					int count = input.Read(buffer, 0, buffer.Length);
					if (count <= 0)
					{
						Enqueue(new Received(null, 0, "Connection closed by remote host."));
						return;
					}
					Enqueue(new Received(StringUtil.CopyRange(buffer, 0, count), 0, null));
				}
			}
			catch (Exception ex)
			{
				if (!closing)
				{
					Enqueue(new Received(null, ErrorConnectionDropped, "Connection dropped: " + ex.Message));
				}
			}
		}

		private void Enqueue(Received item)
		{
			lock (queue)
			{
				queue.Enqueue(item);
			}
			lock (wakeup)
			{
				Monitor.PulseAll(wakeup);
			}
		}

		/// <summary>True when received data or a close waits for DoEvents.</summary>
		internal bool HasPending()
		{
			lock (queue)
			{
				return queue.Count > 0;
			}
		}

		/// <summary>
		/// Waits up to the given milliseconds for something to arrive on the connections sharing the
		/// wake-up object, unless ready says there already is.
		/// </summary>
		internal static void WaitForEvents(object wakeup, Func<bool> ready, int milliseconds)
		{
			lock (wakeup)
			{
				if (!ready())
				{
					Monitor.Wait(wakeup, milliseconds);
				}
			}
		}

		/// <summary>
		/// Hands queued data to OnDataReceived and a queued close to OnDisconnected, in the order
		/// they arrived.
		/// </summary>
		internal void DispatchPending()
		{
			while (true)
			{
				Received item;
				lock (queue)
				{
					if (queue.Count == 0)
					{
						return;
					}
					item = queue.Dequeue();
				}
				if (item.Data != null)
				{
					lastActivity = ArrayCopyHelper.CurrentTimeMillis();
					OnDataReceived(item.Data, false);
				}
				else if (connected)
				{
					CloseSocket();
					OnDisconnected(item.Code, item.Description);
				}
			}
		}

		/// <summary>
		/// Handles what arrived (waiting briefly when nothing has), checks the timeouts, then raises
		/// an error an event handler left behind.
		/// </summary>
		public new void DoEvents()
		{
			WaitForEvents(wakeup, HasPending, EventWait);
			lock (syncRoot)
			{
				DispatchPending();
				CheckTimeout(EventWait);
			}
			DoEvents(0);
		}

		/// <summary>Milliseconds since data last arrived.</summary>
		protected internal long IdleTime()
		{
			return ArrayCopyHelper.CurrentTimeMillis() - lastActivity;
		}

		/// <summary>Timeout hook, called from DoEvents; elapsed is the longest wait in milliseconds.</summary>
		internal virtual void CheckTimeout(int elapsed)
		{
		}

		/// <summary>Closes the connection from this side; OnDisconnected follows.</summary>
		public void Disconnect()
		{
			if (!connected)
			{
				CloseSocket();
				return;
			}
			CloseSocket();
			OnDisconnected(0, "Disconnected.");
		}

		private void CloseSocket()
		{
			connected = false;
			closing = true;
			try
			{
				if (stream != null)
				{
					stream.Close();
				}
				if (socket != null)
				{
					socket.Close();
				}
			}
			catch (Exception)
			{
			}
			stream = null;
			socket = null;
		}

		/// <summary>Stops a transfer in progress: the next block written fails.</summary>
		public void Interrupt()
		{
			interrupted = true;
		}

		/// <summary>Called before an outgoing transfer: clears an earlier Interrupt.</summary>
		protected internal void PrepareSend()
		{
			interrupted = false;
		}

		/// <summary>Writes bytes of a transfer; fails once Interrupt was called.</summary>
		protected internal void SendBytes(byte[] data)
		{
			if (interrupted)
			{
				throw new EngineException(ErrorInterrupted, "Transfer interrupted.");
			}
			SendImmediate(data);
		}

		/// <summary>Writes bytes at once (acknowledgements), whatever the transfer state.</summary>
		protected internal void SendImmediate(byte[] data)
		{
			Stream output = stream;
			if (!connected || output == null)
			{
				throw new EngineException(ErrorNotConnected, "Action impossible while not connected.");
			}
			if (socket != null && timeout > 0)
			{
				socket.SendTimeout = timeout * 1000;
			}
			try
			{
				output.Write(data, 0, data.Length);
				output.Flush();
			}
			catch (Exception ex)
			{
				throw new EngineException(ex, ErrorWriteFailed, "Cannot send data: " + ex.Message);
			}
		}

		/// <summary>Writes the rest of the stream.</summary>
		protected internal void SendStream(StreamHelper input)
		{
			byte[] buffer = new byte[65536];
			int count;
			while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				SendBytes(StringUtil.CopyRange(buffer, 0, count));
			}
		}

		protected internal void SendFile(string fileName)
		{
			StreamHelper input = new FileInputStream(fileName);
			try
			{
				SendStream(input);
			}
			finally
			{
				input.Close();
			}
		}

		/// <summary>Reports an exception of the receive path as an error (OnError).</summary>
		protected internal void HandleException(Exception ex)
		{
			EngineException error = ex as EngineException;
			OnError(error != null ? error.GetCode() : -1, error != null ? error.GetDescription() : ex.Message);
		}

		/// <summary>Closes the connection and restores the connection settings.</summary>
		public void Reset()
		{
			Disconnect();
			keepAlive = false;
			localHost = "";
			localPort = 0;
			remoteHost = "";
			remotePort = 0;
			timeout = 60;
			sslEnabled = false;
			interrupted = false;
		}

		public override void Dispose()
		{
			CloseSocket();
		}

		public virtual void OnDataReceived(byte[] data, bool isLast)
		{
		}

		public virtual void OnRemoteConnected(int code, string description)
		{
		}

		public virtual void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
		{
		}

		public virtual void OnError(int code, string description)
		{
		}

		public virtual void OnDisconnected(int code, string description)
		{
		}

		/// <summary>What the reader thread queued: data, or (Data null) the close of the connection.</summary>
		private class Received
		{
			public readonly byte[] Data;
			public readonly int Code;
			public readonly string Description;

			public Received(byte[] data, int code, string description)
			{
				Data = data;
				Code = code;
				Description = description;
			}
		}
	}
}
