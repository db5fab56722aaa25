using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Writes XML element by element (the SOAP envelope and the ebMS headers). A namespace given
	/// with an element or attribute is declared on it unless its prefix is already bound to it.
	/// Text goes to the output stream, or to memory (ToArray) when none is set.
	/// </summary>
	internal class SoapXmlWriter : As2Component
	{
		private StreamHelper output;
		private MemoryStream memory = new MemoryStream();
		private string indent = "";
		private string newLine = "";
		private bool startTagOpen;
		private bool hasContent;
		private readonly Stack<string> open = new Stack<string>();
		private readonly Stack<Dictionary<string, string>> scopes = new Stack<Dictionary<string, string>>();

		public SoapXmlWriter(object owner, object syncRoot) : base(syncRoot)
		{
		}

		public void SetIndent(string value)
		{
			indent = value ?? "";
		}

		public void SetNewLine(string value)
		{
			newLine = value ?? "";
		}

		/// <summary>Writes to stream from now on (and starts a new document).</summary>
		public void SetOutputStream(StreamHelper stream)
		{
			output = stream;
			memory = new MemoryStream();
			open.Clear();
			scopes.Clear();
			startTagOpen = false;
		}

		private void Put(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			if (output != null)
			{
				output.Write(bytes, 0, bytes.Length);
			}
			else
			{
				memory.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>The XML declaration: version, with the UTF-8 encoding when withEncoding, standalone="yes" when standalone.</summary>
		public void WriteProlog(string version, bool withEncoding, bool standalone)
		{
			Put("<?xml version=\"" + version + "\"" + (withEncoding ? " encoding=\"UTF-8\"" : "") + (standalone ? " standalone=\"yes\"" : "") + "?>" + newLine);
		}

		private void CloseStartTag()
		{
			if (startTagOpen)
			{
				Put(">");
				startTagOpen = false;
			}
		}

		private static string PrefixOf(string name)
		{
			int colon = name.IndexOf(':');
			return colon > 0 ? name.Substring(0, colon) : "";
		}

		private bool IsBound(string prefix, string namespaceUri)
		{
			string bound;
			return scopes.Count > 0 && scopes.Peek().TryGetValue(prefix, out bound) && bound == namespaceUri;
		}

		private void Bind(string prefix, string namespaceUri)
		{
			scopes.Peek()[prefix] = namespaceUri;
		}

		public void StartElement(string name, string namespaceUri)
		{
			CloseStartTag();
			if (open.Count > 0 || hasContent)
			{
				Put(newLine + new StringBuilder().Insert(0, indent, open.Count));
			}
			Put("<" + name);
			open.Push(name);
			scopes.Push(scopes.Count > 0 ? new Dictionary<string, string>(scopes.Peek()) : new Dictionary<string, string>());
			startTagOpen = true;
			hasContent = true;
			string prefix = PrefixOf(name);
			if (!string.IsNullOrEmpty(namespaceUri) && !IsBound(prefix, namespaceUri))
			{
				Put(prefix.Length > 0 ? " xmlns:" + prefix + "=\"" + Escape(namespaceUri) + "\"" : " xmlns=\"" + Escape(namespaceUri) + "\"");
				Bind(prefix, namespaceUri);
			}
		}

		/// <summary>An attribute of the element just started; a namespace declaration ("xmlns:p") is remembered as one.</summary>
		public void WriteAttribute(string name, string namespaceUri, string value)
		{
			string prefix = PrefixOf(name);
			if (name == "xmlns" || prefix == "xmlns")
			{
				string declared = prefix == "xmlns" ? name.Substring(6) : "";
				if (IsBound(declared, value))
				{
					return;
				}
				Bind(declared, value);
			}
			else if (!string.IsNullOrEmpty(namespaceUri) && prefix.Length > 0 && !IsBound(prefix, namespaceUri))
			{
				Put(" xmlns:" + prefix + "=\"" + Escape(namespaceUri) + "\"");
				Bind(prefix, namespaceUri);
			}
			Put(" " + name + "=\"" + Escape(value) + "\"");
		}

		public void WriteText(string text)
		{
			CloseStartTag();
			Put(Escape(text));
		}

		/// <summary>Markup written as it is.</summary>
		public void WriteRaw(string xml)
		{
			CloseStartTag();
			Put(xml ?? "");
		}

		public void WriteElement(string name, string namespaceUri, string text)
		{
			StartElement(name, namespaceUri);
			WriteText(text);
			EndElement();
		}

		public void EndElement()
		{
			CloseStartTag();
			Put("</" + open.Pop() + ">");
			scopes.Pop();
		}

		public void Flush()
		{
			if (output != null)
			{
				output.Flush();
			}
		}

		/// <summary>Ends the elements still open and flushes the output.</summary>
		public void Close()
		{
			while (open.Count > 0)
			{
				EndElement();
			}
			Flush();
		}

		/// <summary>What was written to memory (no output stream set).</summary>
		public byte[] ToArray()
		{
			return memory.ToArray();
		}

		private static string Escape(string text)
		{
			return SecurityElement.Escape(text ?? "");
		}
	}

	/// <summary>
	/// Reads a MIME message from a stream up to a delimiter (the header end, or a boundary line):
	/// Read stops at the delimiter (when delimited) and then returns 0, ReadToDelimiter returns
	/// everything before it. The delimiter itself is consumed.
	/// </summary>
	internal class MimeReader
	{
		private readonly StreamHelper input;
		private byte[] delimiter;
		private bool delimited = true;
		private bool atDelimiter;
		private readonly List<byte> lookahead = new List<byte>();
		private bool ended;

		public MimeReader(StreamHelper input, byte[] delimiter)
		{
			this.input = input;
			this.delimiter = delimiter ?? ProcessorBase.EmptyBytes;
		}

		/// <summary>A reader whose delimiter is the end of a header block.</summary>
		public MimeReader(StreamHelper input, string charset) : this(input, ProcessorBase.HeaderSeparator)
		{
		}

		public void SetDelimiter(byte[] value)
		{
			delimiter = value ?? ProcessorBase.EmptyBytes;
			atDelimiter = false;
		}

		/// <summary>When false, Read goes to the end of the input whatever the delimiter.</summary>
		public void SetDelimited(bool value)
		{
			delimited = value;
			atDelimiter = false;
		}

		public void SetStrictParsing(bool value)
		{
		}

		public void SetCharset(string value)
		{
		}

		/// <summary>Skips what comes before the first delimiter (a multipart preamble) and the delimiter.</summary>
		public void SkipPreamble(StringUtilities decoder)
		{
			ReadToDelimiter();
		}

		private int Next()
		{
			if (lookahead.Count > 0)
			{
				int b = lookahead[0];
				lookahead.RemoveAt(0);
				return b;
			}
			if (ended)
			{
				return -1;
			}
			int value = input.ReadByte();
			if (value < 0)
			{
				ended = true;
			}
			return value;
		}

		private int Peek(int index)
		{
			while (lookahead.Count <= index)
			{
				if (ended)
				{
					return -1;
				}
				int value = input.ReadByte();
				if (value < 0)
				{
					ended = true;
					return -1;
				}
				lookahead.Add((byte)value);
			}
			return lookahead[index];
		}

		/// <summary>True when the delimiter starts here; it is then consumed.</summary>
		private bool MatchDelimiter()
		{
			if (delimiter.Length == 0)
			{
				return false;
			}
			for (int i = 0; i < delimiter.Length; i++)
			{
				if (Peek(i) != delimiter[i])
				{
					return false;
				}
			}
			lookahead.RemoveRange(0, delimiter.Length);
			return true;
		}

		public int ReadByte()
		{
			return Next();
		}

		public int Read(byte[] buffer)
		{
			if (atDelimiter)
			{
				return 0;
			}
			int count = 0;
			while (count < buffer.Length)
			{
				if (delimited && MatchDelimiter())
				{
					atDelimiter = true;
					break;
				}
				int b = Next();
				if (b < 0)
				{
					break;
				}
				buffer[count++] = (byte)b;
			}
			return count;
		}

		/// <summary>The bytes up to the delimiter (all that is left when there is none).</summary>
		public byte[] ReadToDelimiter()
		{
			MemoryStream data = new MemoryStream();
			while (!MatchDelimiter())
			{
				int b = Next();
				if (b < 0)
				{
					break;
				}
				data.WriteByte((byte)b);
			}
			atDelimiter = false;
			return data.ToArray();
		}
	}

	/// <summary>Reads the gzip-compressed data of another stream, uncompressed.</summary>
	internal class GzipStream : StreamHelper
	{
		private string fileName = "";

		public GzipStream(StreamHelper compressed) : base(new GZipStream(StreamHelper.ToStream(compressed), CompressionMode.Decompress))
		{
		}

		/// <summary>Name kept for the gzip header (not read back).</summary>
		public void SetFileName(string value)
		{
			fileName = value ?? "";
		}
	}

	/// <summary>Writes data gzip-compressed to another stream.</summary>
	internal class CompressionWriter : StreamHelper
	{
		public CompressionWriter(StreamHelper target) : base(new GZipStream(StreamHelper.ToStream(target), CompressionMode.Compress))
		{
		}
	}
}
