using System;
using System.IO;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Encoder component: decoded data in, encoded data out (action 2) or back (action 1). Formats:
	/// 1 base64, 2 quoted-printable, 3 URL (percent) encoding, 4 hex.
	/// </summary>
	internal partial class Base64Encoder : As2Component
	{
		public const int ActionDecode = 1;
		public const int ActionEncode = 2;
		public const int FormatBase64 = 1;
		public const int FormatQuotedPrintable = 2;
		public const int FormatUrl = 3;
		public const int FormatHex = 4;

		private byte[] decodedData = ProcessorBase.EmptyBytes;
		private byte[] encodedData = ProcessorBase.EmptyBytes;
		private int format = FormatBase64;
		private StreamHelper input;
		private StreamHelper output;

		public Base64Encoder(object owner, object context) : base(context)
		{
		}

		/// <summary>The value of the two hex digits at data[offset].</summary>
		public static byte DecodeHex(byte[] data, int offset)
		{
			// Reads data[offset] and data[offset + 1], so the caller must ensure both exist. The
			// first byte is the high nibble, so "4F" gives 0x4F (79).
			return (byte)((HexValue(data[offset]) << 4) | HexValue(data[offset + 1]));
		}

		private static int HexValue(byte c)
		{
			if (c >= '0' && c <= '9')
			{
				return c - '0';
			}
			if (c >= 'a' && c <= 'f')
			{
				return c - 'a' + 10;
			}
			if (c >= 'A' && c <= 'F')
			{
				return c - 'A' + 10;
			}
			// Any byte outside 0-9, a-f and A-F throws, so a single bad escape fails the whole
			// decode rather than being copied through.
			throw new EngineException(0, "Invalid hex digit.");
		}

		public void SetDecodedData(byte[] data)
		{
			decodedData = data ?? ProcessorBase.EmptyBytes;
		}

		public byte[] GetDecodedData()
		{
			return decodedData;
		}

		public void SetEncodedData(byte[] data)
		{
			encodedData = data ?? ProcessorBase.EmptyBytes;
		}

		public byte[] GetEncodedData()
		{
			return encodedData;
		}

		public void SetFormat(int value)
		{
			format = value;
		}

		public void SetInput(StreamHelper stream)
		{
			input = stream;
		}

		public void SetOutput(StreamHelper stream)
		{
			output = stream;
		}

		/// <summary>Runs the action: 2 encodes the decoded data, 1 decodes the encoded data.</summary>
		public void SetAction(int action)
		{
			if (action == ActionEncode)
			{
				Encode();
			}
			else if (action == ActionDecode)
			{
				Decode();
			}
		}

		public void Encode()
		{
			if (input != null)
			{
				decodedData = StreamHelper.ReadAll(input);
			}
			switch (format)
			{
				case FormatBase64:
					// Convert.ToBase64String adds no line breaks, so the result is one unbroken
					// ASCII line. Every 3 input bytes become 4 characters.
					encodedData = Encoding.ASCII.GetBytes(Convert.ToBase64String(decodedData));
					break;
				case FormatQuotedPrintable:
					encodedData = EncodeQuotedPrintable(decodedData);
					break;
				case FormatUrl:
					encodedData = EncodeUrl(decodedData);
					break;
				case FormatHex:
					encodedData = Encoding.ASCII.GetBytes(StringUtil.ToHexString(decodedData));
					break;
				default:
					throw new EngineException(0, "Unsupported encoding format: " + format);
			}
			if (output != null)
			{
				output.Write(encodedData, 0, encodedData.Length);
			}
		}

		public void Decode()
		{
			if (input != null)
			{
				encodedData = StreamHelper.ReadAll(input);
			}
			switch (format)
			{
				case FormatBase64:
					decodedData = StringUtil.DecodeBase64(encodedData);
					break;
				case FormatQuotedPrintable:
					decodedData = new QuotedPrintableDecoder().Decode(encodedData, 0, encodedData.Length);
					break;
				case FormatUrl:
					decodedData = DecodeUrl(encodedData);
					break;
				case FormatHex:
					decodedData = StringUtil.HexToBytes(StringUtil.GetString(encodedData));
					break;
				default:
					throw new EngineException(0, "Unsupported encoding format: " + format);
			}
			if (output != null)
			{
				output.Write(decodedData, 0, decodedData.Length);
			}
		}

		private static byte[] EncodeUrl(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in data)
			{
				// Letters, digits and "-_.*" pass through unchanged. Space is written as "%20" and
				// never as '+', and every other byte becomes %XX in upper case: "a b&" gives
				// "a%20b%26".
				if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '-' || b == '_' || b == '.' || b == '*')
				{
					text.Append((char)b);
				}
				else if (b == ' ')
				{
					text.Append("%20");
				}
				else
				{
					text.Append('%').Append(b.ToString("X2"));
				}
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		private static byte[] DecodeUrl(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			for (int i = 0; i < data.Length; i++)
			{
				// An escape is taken only when both hex digits exist. A '%' in either of the last
				// two positions is copied as a literal byte.
				if (data[i] == '%' && i + 2 < data.Length)
				{
					result.WriteByte(DecodeHex(data, i + 1));
					// Skips the two hex digits; the loop's own i++ then moves past the escape.
					i += 2;
				}
				else if (data[i] == '+')
				{
					result.WriteByte((byte)' ');
				}
				else
				{
					result.WriteByte(data[i]);
				}
			}
			return result.ToArray();
		}

		private static byte[] EncodeQuotedPrintable(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			int lineLength = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				string piece;
				// Only a CR immediately followed by LF is kept as a hard line break, and it resets
				// the line count. A lone CR or LF is not printable here and is written as =0D or
				// =0A.
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					text.Append("\r\n");
					i++;
					lineLength = 0;
					continue;
				}
				// Printable ASCII (33-126) other than '=' is written as is, and so are space and
				// tab. '=' itself becomes "=3D".
				if ((b >= 33 && b <= 126 && b != '=') || b == ' ' || b == '\t')
				{
					piece = ((char)b).ToString();
				}
				else
				{
					piece = "=" + b.ToString("X2");
				}
				// A soft break "=\r\n" goes in before a piece that would pass 75 characters, so no
				// line exceeds 76 with the '='. A three-character escape such as "=3D" is never
				// split across lines.
				if (lineLength + piece.Length > 75)
				{
					text.Append("=\r\n");
					lineLength = 0;
				}
				text.Append(piece);
				lineLength += piece.Length;
			}
			return Encoding.ASCII.GetBytes(text.ToString());
		}
	}

	/// <summary>Pull stream giving the input base64-encoded in lines of 76 characters.</summary>
	internal class Base64EncodeStream : StreamHelper
	{
		private readonly StreamHelper input;
		private byte[] buffer = new byte[0];
		private int position;
		private bool done;

		public Base64EncodeStream(StreamHelper input)
		{
			this.input = input;
		}

		public override int Read(byte[] destination, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (position >= buffer.Length)
				{
					// Once the input has ended, Fill is not called again.
					if (done || !Fill())
					{
						break;
					}
					// Goes round again to copy from the buffer that Fill just produced.
					continue;
				}
				int chunk = Math.Min(count - total, buffer.Length - position);
				Array.Copy(buffer, position, destination, offset + total, chunk);
				position += chunk;
				total += chunk;
			}
			// Returns -1 only when nothing was copied. A partial read returns the number of bytes
			// copied.
			return total == 0 ? -1 : total;
		}

		private bool Fill()
		{
			// 57 input bytes make one 76-character line.
			byte[] raw = new byte[57 * 512];
			int filled = 0;
			// Fills the whole 29,184-byte block (512 lines of 57 bytes) before encoding. Every
			// block except the last is then a multiple of 3 bytes, so no '=' padding appears
			// mid-stream and lines stay aligned across blocks.
			while (filled < raw.Length)
			{
				int n = input.Read(raw, filled, raw.Length - filled);
				if (n <= 0)
				{
					// The first zero or negative read marks the end, and the partial block is
					// still encoded below.
					done = true;
					break;
				}
				filled += n;
			}
			if (filled == 0)
			{
				buffer = new byte[0];
				position = 0;
				return false;
			}
			buffer = StringUtil.Base64Lines(StringUtil.SubArray(raw, 0, filled));
			position = 0;
			return true;
		}

		public override int Available()
		{
			// The buffered encoded bytes plus the raw input bytes still unencoded; the latter are
			// not scaled to their encoded size.
			return Math.Max(0, buffer.Length - position) + input.Available();
		}

		public override void Close()
		{
			input.Close();
		}
	}

	/// <summary>
	/// Pull stream giving a CMS CompressedData (zlib) of the headers passed in followed by the input.
	/// </summary>
	internal class CompressStream : StreamHelper
	{
		private readonly StreamHelper input;
		private readonly string headers;
		private readonly ILogSink logger;
		private byte[] buffer;
		private int position;

		public CompressStream(StreamHelper input, string headers, ILogSink logger)
		{
			this.input = input;
			this.headers = headers ?? "";
			this.logger = logger;
		}

		/// <summary>
		/// Runs on the first Read. The headers are prepended as part of the compressed content, and
		/// the whole input is held in memory twice, once plain and once compressed.
		/// </summary>
		private void Build()
		{
			MemoryStream plain = new MemoryStream();
			byte[] headerBytes = StringUtil.GetBytes(headers);
			plain.Write(headerBytes, 0, headerBytes.Length);
			byte[] content = StreamHelper.ReadAll(input);
			plain.Write(content, 0, content.Length);
			MemoryStream compressed = new MemoryStream();
			ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(compressed, new ICSharpCode.SharpZipLib.Zip.Compression.Deflater());
			// Keeps `compressed` open when the deflater is disposed. Finish comes before Dispose
			// so that the last deflate block and the zlib trailer are written.
			deflater.IsStreamOwner = false;
			byte[] data = plain.ToArray();
			deflater.Write(data, 0, data.Length);
			deflater.Finish();
			deflater.Dispose();
			CompressedData compressedData = new CompressedData();
			compressedData.Version.Value = 0;
			// The OIDs follow RFC 3274: the algorithm is the zlib compression OID with parameters
			// absent, the inner content type is id-data, and the outer ContentInfo type is
			// id-ct-compressedData.
			compressedData.CompressionAlgorithm.Algorithm.Value = "1.2.840.113549.1.9.16.3.8";
			compressedData.CompressionAlgorithm.Parameters.SetPresent(false);
			compressedData.EncapsulatedContent.ContentType.Value = "1.2.840.113549.1.7.1";
			compressedData.EncapsulatedContent.Content.InnerValue = new Asn1OctetString(compressed.ToArray());
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.ContentType.Value = "1.2.840.113549.1.9.16.1.9";
			contentInfo.Content.InnerValue = compressedData;
			buffer = contentInfo.GetEncoded();
			position = 0;
		}

		public override int Read(byte[] destination, int offset, int count)
		{
			if (buffer == null)
			{
				Build();
			}
			int chunk = Math.Min(count, buffer.Length - position);
			// A count of 0 also returns -1, the same as the end of the data.
			if (chunk <= 0)
			{
				return -1;
			}
			Array.Copy(buffer, position, destination, offset, chunk);
			position += chunk;
			return chunk;
		}

		public override void Close()
		{
			// Closes the input whether or not Build ran.
			input.Close();
		}
	}

	/// <summary>zlib (RFC 1950) inflater fed piece by piece, over SharpZipLib.</summary>
	internal class Inflater
	{
		private readonly ICSharpCode.SharpZipLib.Zip.Compression.Inflater inflater;

		public Inflater() : this(false)
		{
		}

		public Inflater(bool noHeader)
		{
			inflater = new ICSharpCode.SharpZipLib.Zip.Compression.Inflater(noHeader);
		}

		public void SetInput(byte[] data, int offset, int count)
		{
			inflater.SetInput(data, offset, count);
		}

		/// <summary>Inflated bytes written to the buffer; 0 when more input is needed or the data ended.</summary>
		public int Inflate(byte[] buffer, int offset, int count)
		{
			try
			{
				// Returns 0 when more input is needed or when the stream has finished. SharpZipLib
				// format errors become EngineException 102.
				return inflater.Inflate(buffer, offset, count);
			}
			catch (ICSharpCode.SharpZipLib.SharpZipBaseException ex)
			{
				throw new EngineException(102, "Decompression failed: " + ex.Message);
			}
		}

		/// <summary>Unused input left after the end of the compressed data, or still to be read.</summary>
		public int GetRemaining()
		{
			// Once the inflater has finished, this returns 0 even if bytes follow the compressed
			// data.
			return inflater.IsFinished ? 0 : inflater.RemainingInput;
		}

		public void End()
		{
			// Resets the inflater so the instance can take a new stream.
			inflater.Reset();
		}
	}

	/// <summary>Raw deflate inflater (the HTTP gzip and deflate content encodings).</summary>
	internal class Inflater2 : Inflater
	{
		/// <summary>
		/// noHeader = true means raw deflate, with no zlib header or Adler-32 trailer expected.
		/// </summary>
		public Inflater2() : base(true)
		{
		}
	}

	/// <summary>
	/// Pull stream that passes its input on and copies what is read to a log file (after the header
	/// text, when given).
	/// </summary>
	internal class LoggingStream : StreamHelper
	{
		private readonly StreamHelper input;
		private readonly LogFileTarget logger;
		private readonly string extension;
		private string headers;
		private readonly bool closeInput;

		public LoggingStream(StreamHelper input, LogFileTarget logger, string extension) : this(input, logger, extension, null, true)
		{
		}

		public LoggingStream(StreamHelper input, LogFileTarget logger, string extension, string headers, bool closeInput)
		{
			this.input = input;
			this.logger = logger;
			this.extension = extension;
			this.headers = headers;
			this.closeInput = closeInput;
		}

		private void LogHeaders()
		{
			if (headers != null)
			{
				logger.WriteString(extension, headers);
				// Cleared so the header text is logged once, before the first byte, even when that
				// read returns nothing.
				headers = null;
			}
		}

		public override int ReadByte()
		{
			LogHeaders();
			int b = input.ReadByte();
			if (b >= 0)
			{
				// Each byte read this way is logged as its own one-byte write.
				logger.WriteBytes(extension, new byte[] { (byte)b });
			}
			return b;
		}

		public override int Read(byte[] destination, int offset, int count)
		{
			LogHeaders();
			int n = input.Read(destination, offset, count);
			if (n > 0)
			{
				logger.WriteBytesRange(extension, destination, offset, n);
			}
			return n;
		}

		public override int Available()
		{
			return input.Available();
		}

		public override void Close()
		{
			// With closeInput false, the caller keeps ownership of the input. The three-argument
			// constructor always closes it.
			if (closeInput)
			{
				input.Close();
			}
		}
	}

	/// <summary>
	/// Sink for a decoded payload. With a directory it writes a file there, named from the
	/// Content-Disposition filename of the headers (made unique when taken, with the owner told);
	/// otherwise the bytes are kept in memory. Writes are also passed to the sink and the log stream.
	/// </summary>
	internal class OutputFileStream : StreamHelper
	{
		private readonly string headers;
		private readonly StreamHelper logStream;
		private readonly StreamHelper sink;
		private readonly object events;
		private readonly string contentType = "";
		private readonly string charset = "";
		private readonly string originalFileName = "";
		private readonly MemoryStream memory = new MemoryStream();
		private string filePath = "";
		private FileStream file;
		private bool closed;

		public OutputFileStream(string directory, string headers, bool createFile, StreamHelper logStream, StreamHelper sink, object events)
			: this(directory, headers, createFile, logStream, sink, events, headers, 0)
		{
		}

		/// <summary>target is a directory when one exists by that name, else a file path ("" keeps the data in memory).</summary>
		public OutputFileStream(string target, string headers, bool createFile, StreamHelper logStream, StreamHelper sink, object events, string originalHeaders, int bufferSize)
		{
			this.headers = headers ?? "";
			this.logStream = logStream;
			this.sink = sink;
			this.events = events;
			ObjectList fields = new ObjectList();
			HeaderEncoder2.ParseHeaders(fields, this.headers);
			string type = HeaderEncoder2.DecodeValue(HeaderEncoder2.FindHeader(fields, "Content-Type"));
			contentType = HeaderEncoder2.GetMainValue(type);
			charset = HeaderEncoder2.GetParameter(type, "charset");
			originalFileName = StringUtilities.GetDispositionFileName(HeaderEncoder2.DecodeValue(HeaderEncoder2.FindHeader(fields, "Content-Disposition")));
			// When Content-Disposition gives no filename, the Content-Type "name" parameter is
			// used instead.
			if (originalFileName.Length == 0)
			{
				originalFileName = HeaderEncoder2.GetParameter(type, "name");
			}
			// A null or empty target leaves `file` null, and the data stays in `memory`.
			if (!string.IsNullOrEmpty(target))
			{
				OpenFile(target, createFile);
			}
		}

		private void OpenFile(string target, bool createFile)
		{
			bool isDirectory = Directory.Exists(target);
			// A target that is not a directory, with createFile false, is used as the file path
			// itself. It is opened with FileMode.Create, so an existing file there is truncated.
			if (!isDirectory && !createFile)
			{
				filePath = target;
			}
			else
			{
				// Backslashes are turned into '/' first, so that GetFileName drops any directory
				// part of the sender's name: "..\x\a.edi" becomes "a.edi".
				string name = Path.GetFileName(originalFileName.Replace('\\', '/'));
				bool empty = name.Length == 0;
				bool illegal = !empty && name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
				if (empty || illegal)
				{
					// A sender name that is empty or holds invalid characters is replaced by a
					// name stamped to the millisecond.
					name = "edi_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".dat";
				}
				string path = Path.Combine(isDirectory ? target : Path.GetDirectoryName(Path.GetFullPath(target)), name);
				bool duplicate = File.Exists(path);
				// The events object is told before any suffix is added. The `duplicate` flag
				// refers to the first candidate path.
				if (events is IRecordEvents)
				{
					((IRecordEvents)events).OnSecureSessionInfo(originalFileName, contentType, empty, illegal, duplicate);
				}
				int counter = 1;
				while (File.Exists(path))
				{
					// The suffix is built from the base name each time, so a taken "a.edi" becomes
					// "a_1.edi", then "a_2.edi".
					path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(name) + "_" + counter++ + Path.GetExtension(name));
				}
				filePath = path;
			}
			try
			{
				file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			}
			catch (Exception ex)
			{
				throw new EngineException(ex, As2Component.ErrorWriteFailed, "Unable to create file " + filePath + ": " + EngineException.GetMessage(ex));
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// A count of zero or less writes nothing anywhere.
			if (count <= 0)
			{
				return;
			}
			if (file != null)
			{
				file.Write(buffer, offset, count);
			}
			else
			{
				memory.Write(buffer, offset, count);
			}
			// The sink and the log get the same bytes only after the file or memory write. If that
			// write throws, neither of them sees the bytes.
			if (sink != null)
			{
				sink.Write(buffer, offset, count);
			}
			if (logStream != null)
			{
				logStream.Write(buffer, offset, count);
			}
		}

		public override void WriteByte(int value)
		{
			Write(new byte[] { (byte)value }, 0, 1);
		}

		public override void Flush()
		{
			if (file != null && !closed)
			{
				file.Flush();
			}
			if (sink != null && !closed)
			{
				sink.Flush();
			}
		}

		public override void Close()
		{
			// Close runs only once. The sink is flushed but not closed, while the log stream is
			// closed.
			if (closed)
			{
				return;
			}
			closed = true;
			if (file != null)
			{
				file.Close();
			}
			if (sink != null)
			{
				sink.Flush();
			}
			if (logStream != null)
			{
				logStream.Close();
			}
		}

		/// <summary>The payload: from memory, or read back from the written file.</summary>
		public byte[] GetBytes()
		{
			if (file != null)
			{
				// A file-backed payload reads as empty until Close. After that, the whole file is
				// read back into memory.
				return closed && File.Exists(filePath) ? File.ReadAllBytes(filePath) : ProcessorBase.EmptyBytes;
			}
			return memory.ToArray();
		}

		public string GetText()
		{
			return StringUtil.GetString(GetBytes());
		}

		/// <summary>The content type of the payload's headers.</summary>
		public string GetFormat()
		{
			return contentType;
		}

		public string GetContentType()
		{
			return contentType;
		}

		public string GetCharset()
		{
			return charset;
		}

		/// <summary>The file written ("" when the data stayed in memory).</summary>
		public string GetFileName()
		{
			return filePath;
		}

		/// <summary>The file name the sender gave in the headers.</summary>
		public string GetOriginalFileName()
		{
			return originalFileName;
		}
	}

	/// <summary>Buffered reading of a stream.</summary>
	internal class BufferedStreamReader : Stream
	{
		private readonly BufferedStream inner;

		public BufferedStreamReader(Stream stream)
		{
			inner = new BufferedStream(stream);
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return inner.Length; } }
		/// <summary>
		/// Position can be read but not set, in keeping with CanSeek being false.
		/// </summary>
		public override long Position { get { return inner.Position; } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		/// <summary>
		/// Closing the BufferedStream also closes the stream it wraps.
		/// </summary>
		public override void Close() { inner.Close(); base.Close(); }
	}

	/// <summary>Buffered writing to a stream.</summary>
	internal class FileWriterWrapper : Stream
	{
		private readonly BufferedStream inner;

		public FileWriterWrapper(Stream stream)
		{
			inner = new BufferedStream(stream);
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { inner.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
		/// <summary>
		/// BufferedStream.Close flushes the pending bytes before it closes the wrapped stream.
		/// </summary>
		public override void Close() { inner.Close(); base.Close(); }
	}

	/// <summary>A file opened for random access ("r" or "rw"), as the restart log uses it.</summary>
	internal class ByteArraySource
	{
		private readonly FileStream file;

		public ByteArraySource(FilePath path, string mode) : this(path.GetPath(), mode)
		{
		}

		public ByteArraySource(string path, string mode)
		{
			// A "w" anywhere in the mode opens the file for read/write and creates it if missing.
			// Any other mode opens it read-only, and the file must already exist.
			file = mode.Contains("w") ? new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite) : new FileStream(path, FileMode.Open, FileAccess.Read);
		}

		public long Length
		{
			get { return file.Length; }
		}

		public void Seek(long position)
		{
			file.Position = position;
		}

		public void SetLength(long length)
		{
			file.SetLength(length);
		}

		public int ReadByte()
		{
			return file.ReadByte();
		}

		public void WriteByte(int value)
		{
			// Only the low 8 bits of the value are written.
			file.WriteByte((byte)value);
		}

		public void Write(byte[] data, int offset, int count)
		{
			file.Write(data, offset, count);
		}

		public void Close()
		{
			file.Close();
		}
	}

	/// <summary>ASN.1 NULL (05 00), the parameters of RSA and digest algorithm identifiers.</summary>
	internal class NullParameters : Asn1Element
	{
		public NullParameters()
		{
			Tag = 5;
		}

		public override void Encode(Asn1Writer writer)
		{
			// A zero-length primitive with tag 5 encodes as 05 00.
			writer.WritePrimitive(new byte[0], 5);
		}
	}

	/// <summary>
	/// An encoding made for streaming: every element around the content still to come has an
	/// indefinite length, and ContentOffset (also HeaderLength) is where that content goes.
	/// </summary>
	internal class EncodedOutput
	{
		public byte[] Bytes;
		public int ContentOffset;

		public int HeaderLength
		{
			get { return ContentOffset; }
		}
	}
}
