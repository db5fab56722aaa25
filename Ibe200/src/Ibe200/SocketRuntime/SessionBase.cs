using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Ibe200.Database
{
	/// <summary>
	/// TCP server of the socket components: listens on LocalHost/LocalPort, and on DoEvents asks the
	/// subclass (OnConnectionRequest) about each new connection, makes it with CreateClient (TLS when
	/// SSLEnabled), keeps it under its connection id and hands its data on. An accept thread only
	/// queues the sockets; everything else runs on the thread that calls DoEvents.
	/// </summary>
	internal abstract partial class SessionBase : As2Component
	{
		protected internal const int ErrorInvalidConnection = 126;
		protected internal const int ErrorListenFailed = 1065;

		private readonly object owner;
		private readonly Hashtable connections = new Hashtable();
		private readonly Queue<Socket> accepted = new Queue<Socket>();
		private readonly object wakeup = new object();
		private Socket listener;
		private int nextConnectionId;
		private int defaultTimeout;
		private bool keepAlive;
		private string localHost = "";
		private int localPort;
		private bool sslAuthenticateClients;
		private bool sslEnabled;

		public SessionBase(object owner, object context) : base(context)
		{
			this.owner = owner;
		}

		/// <summary>The lock object the connections share with the session.</summary>
		protected internal object CertStore
		{
			get { return syncRoot; }
		}

		/// <summary>The object the connections' reader threads wake DoEvents with.</summary>
		protected internal object Wakeup
		{
			get { return wakeup; }
		}

		public int GetDefaultTimeout()
		{
			return defaultTimeout;
		}

		public void SetDefaultTimeout(int value)
		{
			defaultTimeout = value;
		}

		public bool GetKeepAlive()
		{
			return keepAlive;
		}

		public void SetKeepAlive(bool value)
		{
			keepAlive = value;
		}

		public string GetLocalHost()
		{
			return localHost;
		}

		public void SetLocalHost(string value)
		{
			localHost = value ?? "";
		}

		/// <summary>While listening, the port actually bound (so 0 reads back as the port chosen).</summary>
		public int GetLocalPort()
		{
			Socket open = listener;
			return open != null ? ((IPEndPoint)open.LocalEndPoint).Port : localPort;
		}

		public void SetLocalPort(int value)
		{
			localPort = value;
		}

		public bool GetSSLAuthenticateClients()
		{
			return sslAuthenticateClients;
		}

		public void SetSSLAuthenticateClients(bool value)
		{
			sslAuthenticateClients = value;
		}

		public bool GetSSLEnabled()
		{
			return sslEnabled;
		}

		public void SetSSLEnabled(bool value)
		{
			sslEnabled = value;
		}

		public bool GetListening()
		{
			return listener != null;
		}

		/// <summary>True starts listening; false stops it (open connections stay).</summary>
		public void SetListening(bool value)
		{
			if (!value)
			{
				Socket open = listener;
				listener = null;
				if (open != null)
				{
					open.Close();
				}
				return;
			}
			if (listener != null)
			{
				return;
			}
			if (sslEnabled && (sslCert == null || sslCert.GetX509() == null))
			{
				throw new EngineException(ConnectionBase.ErrorSslFailed, "No SSL certificate set for the server.");
			}
			Socket socket = null;
			try
			{
				IPAddress address = localHost.Length > 0 ? Dns.GetHostAddresses(localHost)[0] : IPAddress.Any;
				socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				socket.Bind(new IPEndPoint(address, localPort));
				socket.Listen(100);
			}
			catch (Exception ex)
			{
				if (socket != null)
				{
					socket.Close();
				}
				throw new EngineException(ex, ErrorListenFailed, "Cannot listen on " + (localHost.Length > 0 ? localHost : "*") + ":" + localPort + ": " + ex.Message);
			}
			listener = socket;
			Thread acceptor = new Thread(AcceptLoop);
			acceptor.IsBackground = true;
			acceptor.Start(socket);
		}

		private void AcceptLoop(object state)
		{
			Socket server = (Socket)state;
			try
			{
				while (true)
				{
					Socket client = server.Accept();
					lock (accepted)
					{
						accepted.Enqueue(client);
					}
					lock (wakeup)
					{
						Monitor.PulseAll(wakeup);
					}
				}
			}
			catch (Exception)
			{
				// The listening socket was closed.
			}
		}

		/// <summary>The open connections by connection id.</summary>
		public Hashtable GetConnections()
		{
			return connections;
		}

		public ConnectionBase GetConnection(string connectionId)
		{
			return connectionId == null ? null : (ConnectionBase)connections[connectionId];
		}

		private ConnectionBase FindConnection(string connectionId)
		{
			ConnectionBase connection = GetConnection(connectionId);
			if (connection == null)
			{
				throw new EngineException(ErrorInvalidConnection, "Invalid connection Id.");
			}
			return connection;
		}

		internal void RemoveConnection(string connectionId)
		{
			lock (connections)
			{
				connections.Remove(connectionId);
			}
		}

		private ArrayList OpenConnections()
		{
			lock (connections)
			{
				return new ArrayList(connections.Values);
			}
		}

		public void Disconnect(string connectionId)
		{
			lock (syncRoot)
			{
				FindConnection(connectionId).Disconnect();
			}
		}

		public void Interrupt(string connectionId)
		{
			FindConnection(connectionId).Interrupt();
		}

		/// <summary>Stops listening and closes every connection.</summary>
		public void Shutdown()
		{
			SetListening(false);
			lock (syncRoot)
			{
				foreach (ConnectionBase connection in OpenConnections())
				{
					connection.Disconnect();
				}
			}
		}

		/// <summary>Forgets connections whose socket is already closed; open ones are not touched.</summary>
		public void ResetSessionDefaults()
		{
			foreach (ConnectionBase connection in OpenConnections())
			{
				if (!connection.IsConnected())
				{
					RemoveConnection(connection.GetConnectionId());
				}
			}
		}

		public override void Dispose()
		{
			Shutdown();
		}

		private bool HasPending()
		{
			lock (accepted)
			{
				if (accepted.Count > 0)
				{
					return true;
				}
			}
			foreach (ConnectionBase connection in OpenConnections())
			{
				if (connection.HasPending())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Takes new connections, hands on what arrived on each connection (waiting briefly when
		/// nothing has), checks the timeouts, then raises an error an event handler left behind.
		/// </summary>
		public new void DoEvents()
		{
			ConnectionBase.WaitForEvents(wakeup, HasPending, ConnectionBase.EventWait);
			lock (syncRoot)
			{
				AcceptPending();
				foreach (ConnectionBase connection in OpenConnections())
				{
					connection.DispatchPending();
				}
				CheckTimeouts(ConnectionBase.EventWait);
			}
			DoEvents(0);
		}

		private void AcceptPending()
		{
			while (true)
			{
				Socket socket;
				lock (accepted)
				{
					if (accepted.Count == 0)
					{
						return;
					}
					socket = accepted.Dequeue();
				}
				IPEndPoint remote = (IPEndPoint)socket.RemoteEndPoint;
				bool[] accept = new bool[] { true };
				OnConnectionRequest(remote.Address.ToString(), remote.Port, accept);
				if (!accept[0])
				{
					socket.Close();
					continue;
				}
				string connectionId = (++nextConnectionId).ToString();
				ConnectionBase connection = CreateClient(socket, connectionId);
				connection.SetTimeout(defaultTimeout);
				connection.SetKeepAlive(keepAlive);
				try
				{
					if (sslEnabled)
					{
						connection.SetSSLCert(sslCert);
						connection.StartServerTls(sslAuthenticateClients, (sender, peer, chain, errors) => ValidateClient(connectionId, peer, errors));
						ISslEvents events = owner as ISslEvents;
						if (events != null)
						{
							events.FireSSLStatus(connectionId, "SSL handshake complete.");
						}
					}
					connection.StartAccepted();
				}
				catch (EngineException ex)
				{
					socket.Close();
					OnError(connectionId, ex.GetCode(), ex.GetDescription());
					continue;
				}
				lock (connections)
				{
					connections[connectionId] = connection;
				}
				OnConnected(connectionId, 0, "OK");
			}
		}

		private bool ValidateClient(string connectionId, X509Certificate peer, SslPolicyErrors errors)
		{
			if (!sslAuthenticateClients)
			{
				return true;
			}
			if (peer == null)
			{
				return false;
			}
			bool[] accept = new bool[] { errors == SslPolicyErrors.None };
			ISslEvents events = owner as ISslEvents;
			if (events != null)
			{
				events.FireSSLClientAuthentication(connectionId, peer.GetRawCertData(), peer.Subject, peer.Issuer, errors.ToString(), accept);
			}
			return accept[0];
		}

		/// <summary>Timeout hook, called from DoEvents: each connection checks its own.</summary>
		internal virtual void CheckTimeouts(int interval)
		{
			foreach (ConnectionBase connection in OpenConnections())
			{
				connection.CheckTimeout(interval);
			}
		}

		/// <summary>Makes the connection object for an accepted socket.</summary>
		protected internal abstract ConnectionBase CreateClient(Socket socket, string connectionId);

		protected internal virtual void OnConnected(string connectionId, int statusCode, string description)
		{
		}

		/// <summary>accept[0] starts true; setting it false refuses the connection.</summary>
		protected internal virtual void OnConnectionRequest(string address, int port, bool[] accept)
		{
		}

		protected internal virtual void OnDisconnected(string connectionId, int statusCode, string description)
		{
		}

		/// <summary>Errors of a connection go to the owner's Error event.</summary>
		protected internal virtual void OnError(string connectionId, int errorCode, string description)
		{
			IConnectionRequestEvents events = owner as IConnectionRequestEvents;
			if (events != null)
			{
				events.FireError(connectionId, errorCode, description);
			}
		}
	}

	/// <summary>
	/// A connection accepted by a SessionBase: its errors and its close go to the session, and
	/// its Timeout closes it after that many idle seconds.
	/// </summary>
	internal class MllpConnectionBase : ConnectionBase
	{
		private readonly SessionBase session;

		protected internal MllpConnectionBase(SessionBase session, Socket socket, object context, string connectionId) : base(session, socket, context, connectionId, session.Wakeup)
		{
			this.session = session;
		}

		internal override void CheckTimeout(int elapsed)
		{
			if (IsConnected() && GetTimeout() > 0 && IdleTime() > GetTimeout() * 1000L)
			{
				OnError(ErrorConnectionDropped, "Connection timed out after " + GetTimeout() + " idle seconds.");
				Disconnect();
			}
		}

		public override void OnError(int code, string description)
		{
			session.OnError(GetConnectionId(), code, description);
		}

		public override void OnDisconnected(int code, string description)
		{
			session.RemoveConnection(GetConnectionId());
			session.OnDisconnected(GetConnectionId(), code, description);
		}
	}
}
