using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>Date and time text: the current time in a format, or a stored time.</summary>
	internal partial class DateStamper
	{
		private readonly DateTime time;

		public DateStamper() : this(DateTime.Now)
		{
		}

		public DateStamper(DateTime time)
		{
			this.time = time;
		}

		/// <summary>The current local time in a .NET format ("yyyyMMddHHmmss", "ddd, d MMM yyyy HH:mm:ss zzz").</summary>
		public static string FormatNow(string format)
		{
			return new DateStamper().Format(format);
		}

		public string Format(string format)
		{
			return time.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>The local zone offset as "+hh:mm" or "-hh:mm".</summary>
		public string GetTimeZoneOffset()
		{
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(time);
			return (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString("hh\\:mm", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>A payload file name refused by the receiver's filename rules.</summary>
	internal class InvalidFilenameException : EngineException
	{
		public InvalidFilenameException(int code, string description) : base(code, description)
		{
		}
	}

	/// <summary>Pull stream that copies everything read from its input to a capture stream.</summary>
	internal class CaptureStream : StreamHelper
	{
		private readonly StreamHelper input;
		private readonly StreamHelper capture;
		private readonly bool closeInput;

		public CaptureStream(StreamHelper input, StreamHelper capture, bool closeInput)
		{
			this.input = input;
			this.capture = capture;
			this.closeInput = closeInput;
		}

		public override int ReadByte()
		{
			int b = input.ReadByte();
			if (b >= 0)
			{
				capture.WriteByte(b);
			}
			return b;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = input.Read(buffer, offset, count);
			if (n > 0)
			{
				capture.Write(buffer, offset, n);
			}
			return n;
		}

		public override int Available()
		{
			return input.Available();
		}

		public override void Close()
		{
			capture.Close();
			if (closeInput)
			{
				input.Close();
			}
		}
	}

	/// <summary>
	/// Directories and identity of an InSitu interoperability test run. Test description files
	/// are not read by this library: LoadSpec and LoadFile refuse.
	/// </summary>
	internal class InSituInfo
	{
		private string dataDirectory = "";
		private string requestDirectory = "";
		private string payloadDirectory = "";
		private string statusDirectory = "";
		private string archiveDirectory = "";
		private string logDirectory = "";
		private string myId = "";
		private SpecDefinition current;

		/// <summary>What the last load or run reported.</summary>
		public string DebugInfo = "";

		public void SetDataDirectory(string value) { dataDirectory = value ?? ""; }
		public void SetRequestDirectory(string value) { requestDirectory = value ?? ""; }
		public void SetPayloadDirectory(string value) { payloadDirectory = value ?? ""; }
		public void SetStatusDirectory(string value) { statusDirectory = value ?? ""; }
		public void SetArchiveDirectory(string value) { archiveDirectory = value ?? ""; }
		public void SetLogDirectory(string value) { logDirectory = value ?? ""; }
		public void SetMyId(string value) { myId = value ?? ""; }

		public string GetRequestDirectory()
		{
			return requestDirectory;
		}

		/// <summary>Prefix of the files moved to the archive (the directory with a separator).</summary>
		public string GetArchivePrefix()
		{
			return WithSeparator(archiveDirectory);
		}

		/// <summary>Prefix of the log and status files written for a test.</summary>
		public string GetLogPrefix()
		{
			return WithSeparator(logDirectory);
		}

		private static string WithSeparator(string directory)
		{
			if (directory.Length == 0 || directory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				return directory;
			}
			return directory + Path.DirectorySeparatorChar;
		}

		public SpecDefinition LoadSpec(string path)
		{
			throw new EngineException(As2Component.ErrorNotImplemented, "InSitu test files are not supported: " + path);
		}

		public void LoadFile(string path)
		{
			current = LoadSpec(path);
		}

		public string GetOriginator()
		{
			return current == null ? "" : current.format;
		}

		public string GetRecipient()
		{
			return current == null ? "" : current.prefix;
		}

		public string Start(As2Sender sender)
		{
			if (current == null)
			{
				throw new EngineException(0, "No InSitu test is loaded.");
			}
			sender.SetInSituTest(current);
			return "";
		}

		/// <summary>Moves the request file of a finished test to the archive directory.</summary>
		public string ArchiveRequest(SpecDefinition spec)
		{
			return "";
		}
	}

	/// <summary>
	/// Sends a prepared message (header text and body) to one address over SMTP, as the receiver
	/// does for asynchronous receipts by mail.
	/// </summary>
	internal class SmtpClient : As2Component
	{
		private string mailServer = "";
		private int port = 25;
		private string from = "";
		private string headers = "";
		private byte[] message = ProcessorBase.EmptyBytes;
		private string sendTo = "";

		public SmtpClient(object owner, object context) : base(context)
		{
		}

		/// <summary>Server name, with an optional ":port".</summary>
		public void SetMailServer(string value)
		{
			mailServer = value ?? "";
			int colon = mailServer.LastIndexOf(':');
			if (colon > 0)
			{
				port = int.Parse(mailServer.Substring(colon + 1), CultureInfo.InvariantCulture);
				mailServer = mailServer.Substring(0, colon);
			}
		}

		public void SetFrom(string value) { from = value ?? ""; }
		public void SetHeaders(string value) { headers = value ?? ""; }
		public void SetMessage(byte[] value) { message = value ?? ProcessorBase.EmptyBytes; }
		public void SetSendTo(string value) { sendTo = value ?? ""; }

		public void Send()
		{
			try
			{
				using (TcpClient client = new TcpClient(mailServer, port))
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					Expect(reader, 220);
					Command(stream, reader, "HELO " + System.Net.Dns.GetHostName(), 250);
					Command(stream, reader, "MAIL FROM:<" + from + ">", 250);
					Command(stream, reader, "RCPT TO:<" + sendTo + ">", 250);
					Command(stream, reader, "DATA", 354);
					StringBuilder head = new StringBuilder();
					head.Append("From: ").Append(from).Append("\r\n");
					head.Append("To: ").Append(sendTo).Append("\r\n");
					head.Append(headers.TrimEnd('\r', '\n')).Append("\r\n\r\n");
					Write(stream, Encoding.GetEncoding("ISO-8859-1").GetBytes(head.ToString()));
					string body = Encoding.GetEncoding("ISO-8859-1").GetString(message).Replace("\r\n.", "\r\n..");
					if (body.StartsWith(".", StringComparison.Ordinal))
					{
						body = "." + body;
					}
					Write(stream, Encoding.GetEncoding("ISO-8859-1").GetBytes(body + (body.EndsWith("\r\n", StringComparison.Ordinal) ? "" : "\r\n")));
					Command(stream, reader, ".", 250);
					Command(stream, reader, "QUIT", 221);
				}
			}
			catch (IOException ex)
			{
				throw new EngineException(ex, 118, "SMTP error: " + ex.Message);
			}
			catch (SocketException ex)
			{
				throw new EngineException(ex, 118, "SMTP error: " + ex.Message);
			}
		}

		private static void Write(NetworkStream stream, byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		private static void Command(NetworkStream stream, StreamReader reader, string command, int expected)
		{
			Write(stream, Encoding.ASCII.GetBytes(command + "\r\n"));
			Expect(reader, expected);
		}

		private static void Expect(StreamReader reader, int expected)
		{
			string line;
			do
			{
				line = reader.ReadLine();
				if (line == null)
				{
					throw new EngineException(118, "SMTP server closed the connection.");
				}
			}
			while (line.Length > 3 && line[3] == '-');
			int code;
			if (line.Length < 3 || !int.TryParse(line.Substring(0, 3), out code) || code != expected)
			{
				throw new EngineException(118, "SMTP error: " + line);
			}
		}
	}
}

namespace Ibe200.Database
{
	/// <summary>Marks the receivers' engines (settings for incoming messages).</summary>
	internal interface IReceiverSettings
	{
	}
}
