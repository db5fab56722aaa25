using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	public class MllpTests
	{
		private const string Adt = "MSH|^~\\&|SENDAPP|SENDFAC|RECAPP|RECFAC|20200101120000||ADT^A01|MSG00001|P|2.5\rPID|1||123456^^^HOSP^MR||DOE^JOHN\r";
		private const string Ack = "MSH|^~\\&|RECAPP|RECFAC|SENDAPP|SENDFAC|20200101120001||ACK^A01|ACK00001|P|2.5\rMSA|AA|MSG00001\r";

		/// <summary>An Mllpserver listening on 127.0.0.1 (a port the system picks), its events pumped on a background thread.</summary>
		private sealed class Server : IDisposable
		{
			public readonly Mllpserver Component = new Mllpserver();
			public volatile string ConnectionId;
			public readonly StringBuilder Received = new StringBuilder();
			private volatile bool stop;
			private readonly Thread pump;

			public Server()
			{
				Component.LocalHost = "127.0.0.1";
				Component.OnConnected += (s, e) => ConnectionId = e.ConnectionId;
				Component.OnTransfer += (s, e) => { lock (Received) Received.Append(e.data); };
				Component.Listening = true;
				pump = new Thread(() => { while (!stop) Component.DoEvents(); });
				pump.IsBackground = true;
				pump.Start();
			}

			public void Dispose()
			{
				stop = true;
				pump.Join(5000);
				Component.Shutdown();
			}
		}

		[Fact]
		public void ClientSendsHl7MessageServerReceivesItAndRepliesWithAnAck()
		{
			using (Server server = new Server())
			{
				Mllpclient client = new Mllpclient();
				bool? committed = null;
				client.OnAckIn += (s, e) => committed = e.Accepted;
				client.Connect("127.0.0.1", server.Component.LocalPort);
				client.InputData = Adt;
				client.Send();

				// Version 2: Send returns once the server's commit acknowledgement has come in.
				Assert.True(committed);
				lock (server.Received) Assert.Equal(Adt, server.Received.ToString());
				MLLPConnection connection = server.Component.Connections[server.ConnectionId];
				Assert.Equal(Adt, connection.OutputData);

				// The HL7 reply goes the other way on the same connection; the client acknowledges it.
				connection.InputData = Ack;
				System.Threading.Tasks.Task reply = server.Component.SendAsync(server.ConnectionId);
				while (!reply.IsCompleted)
				{
					client.DoEvents();
				}
				Assert.Equal(Ack, client.OutputData);
				client.Disconnect();
			}
		}

		// A block cut off by the receive timeout is dropped; the next block still reaches the output file.
		[Fact]
		public void BlockAfterAReceiveTimeoutIsWrittenToTheOutputFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "ibe200-mllp-" + Guid.NewGuid().ToString("N") + ".hl7");
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				Mllpclient client = new Mllpclient();
				client.Config("ReceiveTimeout=1");
				client.OutputFilename = file;
				client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
				using (TcpClient peer = listener.AcceptTcpClient())
				{
					NetworkStream stream = peer.GetStream();
					byte[] partial = Encoding.ASCII.GetBytes("\x0bMSH|partial");
					stream.Write(partial, 0, partial.Length);
					DateTime until = DateTime.Now.AddSeconds(2.5);
					while (DateTime.Now < until)
					{
						client.DoEvents();
					}
					byte[] block = Encoding.ASCII.GetBytes("\x0b" + Ack + "\x1c\r");
					stream.Write(block, 0, block.Length);
					System.Threading.Tasks.Task<int> commit = stream.ReadAsync(new byte[4], 0, 4);
					until = DateTime.Now.AddSeconds(5);
					while (!commit.IsCompleted && DateTime.Now < until)
					{
						client.DoEvents();
					}
					client.Disconnect();
				}
				Assert.Equal(Ack, File.ReadAllText(file));
			}
			finally
			{
				listener.Stop();
				File.Delete(file);
			}
		}

		// Reset clears only stale connection state; the server's settings are kept.
		[Fact]
		public void ResetKeepsTheServerSettings()
		{
			Mllpserver server = new Mllpserver();
			server.Version = MllpserverVersions.mvVersion1;
			server.Reset();
			Assert.Equal(MllpserverVersions.mvVersion1, server.Version);
		}

		[Fact]
		public void RefusedMessageGetsANakAndSendFails()
		{
			using (Server server = new Server())
			{
				server.Component.OnAckOut += (s, e) => e.Accept = false;
				Mllpclient client = new Mllpclient();
				client.Connect("127.0.0.1", server.Component.LocalPort);
				client.InputData = Adt;
				IPWorksEDIMllpclientException error = Assert.Throws<IPWorksEDIMllpclientException>(() => client.Send());
				Assert.Equal(670, error.Code);
				client.Disconnect();
			}
		}
	}
}
