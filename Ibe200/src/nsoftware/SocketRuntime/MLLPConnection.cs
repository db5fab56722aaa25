using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// The clients connected to an Mllpserver, by connection id (Mllpserver.Connections). It is a
	/// view of the server's current connections.
	/// </summary>
	public class MLLPConnectionMap : IEnumerable<KeyValuePair<string, MLLPConnection>>
	{
		private readonly Hashtable connections;

		internal MLLPConnectionMap(Hashtable connections)
		{
			this.connections = connections;
		}

		public int Count
		{
			get { return connections.Count; }
		}

		public ICollection<string> Keys
		{
			get
			{
				lock (connections)
				{
					return new List<string>(connections.Keys.Cast<string>());
				}
			}
		}

		public bool ContainsKey(string connectionId)
		{
			return connectionId != null && connections.ContainsKey(connectionId);
		}

		/// <summary>The connection with this id; an unknown id throws (error 126).</summary>
		public MLLPConnection this[string connectionId]
		{
			get
			{
				MllpServerConnection connection = connectionId == null ? null : (MllpServerConnection)connections[connectionId];
				if (connection == null)
				{
					throw new IPWorksEDIMllpserverException(new EngineException(126, "Invalid connection Id."));
				}
				return new MLLPConnection(connection);
			}
		}

		public IEnumerator<KeyValuePair<string, MLLPConnection>> GetEnumerator()
		{
			foreach (string connectionId in Keys)
			{
				MllpServerConnection connection = (MllpServerConnection)connections[connectionId];
				if (connection != null)
				{
					yield return new KeyValuePair<string, MLLPConnection>(connectionId, new MLLPConnection(connection));
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// One client connected to an Mllpserver: what it sent (OutputData, or OutputFile / the output
	/// stream) and what Mllpserver.Send sends to it (InputData, InputFile or the input stream).
	/// </summary>
	public class MLLPConnection
	{
		private readonly MllpServerConnection connection;

		internal MLLPConnection(MllpServerConnection connection)
		{
			this.connection = connection;
		}

		public string ConnectionId
		{
			get { return connection.GetConnectionId(); }
		}

		public bool Connected
		{
			get { return connection.IsConnected(); }
		}

		public string RemoteHost
		{
			get { return connection.GetRemoteHost(); }
		}

		public int RemotePort
		{
			get { return connection.GetRemotePort(); }
		}

		/// <summary>Idle seconds after which the connection is closed (0: never); starts as DefaultTimeout.</summary>
		public int Timeout
		{
			get { return connection.GetTimeout(); }
			set { connection.SetTimeout(value); }
		}

		public string InputData
		{
			get { return TextConverter.BytesToString(connection.GetInputData(), connection.GetCharset()); }
			set { connection.SetInputData(TextConverter.StringToBytes(value, connection.GetCharset())); }
		}

		public byte[] InputDataB
		{
			get { return connection.GetInputData(); }
			set { connection.SetInputData(value != null ? (byte[])value.Clone() : null); }
		}

		public void SetInputData(byte[] value, int offset, int length)
		{
			connection.SetInputDataRange(value, offset, length);
		}

		public string InputFile
		{
			get { return connection.GetInputFileName(); }
			set { connection.SetInputFileName(value); }
		}

		public void SetInputStream(System.IO.Stream inputStream)
		{
			connection.SetInputStream(StreamHelper.Wrap(inputStream));
		}

		public string OutputData
		{
			get { return TextConverter.BytesToString(connection.GetOutputData(), connection.GetCharset()); }
		}

		public byte[] OutputDataB
		{
			get { return connection.GetOutputData(); }
		}

		public string OutputFile
		{
			get { return connection.GetOutputFileName(); }
			set { connection.SetOutputFileName(value); }
		}

		public void SetOutputStream(System.IO.Stream outputStream)
		{
			connection.SetOutputStream(StreamHelper.Wrap(outputStream));
		}
	}
}
