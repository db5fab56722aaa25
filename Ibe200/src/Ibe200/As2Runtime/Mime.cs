using System;
using System.Globalization;
using System.IO;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Header blocks as lists of KeyValueText: parsing (with folded lines), lookup and writing. An
	/// instance parses one block and gives the fields by index.
	/// </summary>
	internal partial class HeaderEncoder2
	{
		private string text = "";
		private ObjectList fields = new ObjectList();

		/// <summary>Replaces the list with the fields of the header text (up to the first blank line).</summary>
		public static void ParseHeaders(ObjectList headers, string text)
		{
			headers.Clear();
			ParseInto(headers, text);
		}

		/// <summary>As ParseHeaders; error[0] tells of a line that is no header field.</summary>
		public static void ParseHeaders(ObjectList headers, string text, string[] error)
		{
			headers.Clear();
			Parse(headers, text, error);
		}

		/// <summary>Adds the fields of the header text to the list.</summary>
		public static void ParseInto(ObjectList headers, string text)
		{
			Parse(headers, text, null);
		}

		private static void Parse(ObjectList headers, string text, string[] error)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			KeyValueText last = null;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].TrimEnd('\r');
				if (line.Length == 0)
				{
					if (last != null || i > 0)
					{
						break;
					}
					continue;
				}
				if ((line[0] == ' ' || line[0] == '\t') && last != null)
				{
					last.SetValue(last.GetValue() + " " + line.Trim());
					continue;
				}
				int colon = line.IndexOf(':');
				if (colon <= 0)
				{
					if (error != null && error.Length > 0 && error[0] == null)
					{
						error[0] = "Invalid header line: " + line;
					}
					last = new KeyValueText("", line.Trim());
					headers.Add(last);
					continue;
				}
				last = new KeyValueText(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
				headers.Add(last);
			}
		}

		/// <summary>The first field of that name (case does not matter), or null.</summary>
		public static KeyValueText FindHeader(ObjectList headers, string name)
		{
			for (int i = 0; headers != null && i < headers.Size(); i++)
			{
				KeyValueText field = (KeyValueText)headers.Get(i);
				if (StringUtil.EqualsIgnoreCase(field.GetKey(), name))
				{
					return field;
				}
			}
			return null;
		}

		public static bool HasHeader(ObjectList headers, string name)
		{
			return FindHeader(headers, name) != null;
		}

		/// <summary>The value of a field; "" for none.</summary>
		public static string DecodeValue(KeyValueText field)
		{
			return field == null ? "" : (field.GetValue() ?? "");
		}

		/// <summary>The fields as header text, one "Name: value" line each.</summary>
		public static string BuildHeaders(ObjectList headers)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; headers != null && i < headers.Size(); i++)
			{
				KeyValueText field = (KeyValueText)headers.Get(i);
				if (field.GetKey().Length > 0)
				{
					text.Append(field.GetKey()).Append(": ");
				}
				text.Append(field.GetValue()).Append("\r\n");
			}
			return text.ToString();
		}

		public void SetText(string value)
		{
			text = value ?? "";
		}

		public void Parse()
		{
			ParseHeaders(fields, text);
		}

		public int GetCount()
		{
			return fields.Size();
		}

		public string GetName(int index)
		{
			return ((KeyValueText)fields.Get(index)).GetKey();
		}

		public string GetValue(int index)
		{
			return ((KeyValueText)fields.Get(index)).GetValue();
		}

		/// <summary>A parameter of a header value: GetParameter("a/b; boundary=\"x\"", "boundary") gives x.</summary>
		public static string GetParameter(string value, string name)
		{
			if (value == null)
			{
				return "";
			}
			string[] parts = value.Split(';');
			for (int i = 1; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				int eq = part.IndexOf('=');
				if (eq > 0 && StringUtil.EqualsIgnoreCase(part.Substring(0, eq).Trim(), name))
				{
					return StringUtilities.TrimQuotes(part.Substring(eq + 1).Trim());
				}
			}
			return "";
		}

		/// <summary>The value before the first ';', lower case: "multipart/signed".</summary>
		public static string GetMainValue(string value)
		{
			if (value == null)
			{
				return "";
			}
			int semicolon = value.IndexOf(';');
			return (semicolon < 0 ? value : value.Substring(0, semicolon)).Trim();
		}
	}

	/// <summary>Small text helpers for header values.</summary>
	internal partial class StringUtilities
	{
		/// <summary>Drops one pair of surrounding double quotes.</summary>
		public static string TrimQuotes(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}

		/// <summary>
		/// prefix + value, folded onto continuation lines (CRLF + space) where a line would pass
		/// maxLength; breaks are made at spaces only.
		/// </summary>
		public static string FoldLine(string prefix, string value, int maxLength, string indent)
		{
			string line = prefix + value;
			if (maxLength <= 0 || line.Length <= maxLength)
			{
				return line;
			}
			StringBuilder result = new StringBuilder();
			string rest = line;
			while (rest.Length > maxLength)
			{
				int cut = rest.LastIndexOf(' ', maxLength);
				if (cut <= 0)
				{
					break;
				}
				result.Append(rest.Substring(0, cut)).Append("\r\n ").Append(indent);
				rest = rest.Substring(cut + 1);
			}
			result.Append(rest);
			return result.ToString();
		}

		/// <summary>The filename parameter of a Content-Disposition value ("" when it has none).</summary>
		public static string GetDispositionFileName(string disposition)
		{
			string name = HeaderEncoder2.GetParameter(disposition, "filename");
			if (name.Length == 0)
			{
				name = HeaderEncoder2.GetParameter(disposition, "name");
			}
			return name;
		}
	}

	/// <summary>
	/// One MIME body part: its header fields (Content-Type, Content-Transfer-Encoding, Content-ID,
	/// Content-Disposition ...) and its content, held in memory, in a file or read from a stream.
	/// Transfer encodings: 0 7bit, 1 quoted-printable, 2 base64, 3 8bit, 4 binary, -1 none written.
	/// </summary>
	internal partial class ContentTypeParser
	{
		public const int Encoding7Bit = 0;
		public const int EncodingQuotedPrintable = 1;
		public const int EncodingBase64 = 2;
		public const int Encoding8Bit = 3;
		public const int EncodingBinary = 4;

		protected RequestContextBase context;
		private string headers = "";
		private string contentType = "";
		private string contentTypeHeader = "";
		private string contentId = "";
		private string disposition = "";
		private string description = "";
		protected internal string fileName = "";
		private string name = "";
		private string charset = "";
		private string transferEncodingName = "";
		private string dataFile = "";
		private int encoding = -1;
		private byte[] body = ProcessorBase.EmptyBytes;
		private StreamHelper contentStream;
		private StreamHelper outputStream;

		public ContentTypeParser()
		{
		}

		public ContentTypeParser(bool flag, RequestContextBase context)
		{
			this.context = context;
		}

		public ContentTypeParser(StreamHelper content)
		{
			contentStream = content;
		}

		public ContentTypeParser(string headers, byte[] body) : this(headers, -1, body)
		{
		}

		public ContentTypeParser(string headers, int encoding, byte[] body)
		{
			SetHeaders(headers);
			this.encoding = encoding;
			this.body = body ?? ProcessorBase.EmptyBytes;
		}

		/// <summary>Content type and transfer encoding for a file name, from its extension.</summary>
		public static string[] FromFileName(string path)
		{
			string extension = Path.GetExtension(path ?? "").ToLowerInvariant();
			switch (extension)
			{
				case ".txt": case ".edi": case ".x12": case ".csv": return new string[] { "text/plain", "7bit" };
				case ".xml": return new string[] { "application/xml", "7bit" };
				case ".htm": case ".html": return new string[] { "text/html", "7bit" };
				case ".gif": return new string[] { "image/gif", "base64" };
				case ".jpg": case ".jpeg": return new string[] { "image/jpeg", "base64" };
				case ".pdf": return new string[] { "application/pdf", "base64" };
				case ".zip": return new string[] { "application/zip", "base64" };
			}
			return null;
		}

		/// <summary>Sets the header text of the part and takes the known fields from it.</summary>
		public void SetHeaders(string text)
		{
			headers = text ?? "";
			ObjectList fields = new ObjectList();
			HeaderEncoder2.ParseHeaders(fields, headers);
			KeyValueText field = HeaderEncoder2.FindHeader(fields, "Content-Type");
			if (field != null)
			{
				contentTypeHeader = field.GetValue();
				contentType = HeaderEncoder2.GetMainValue(contentTypeHeader);
				charset = HeaderEncoder2.GetParameter(contentTypeHeader, "charset");
				name = HeaderEncoder2.GetParameter(contentTypeHeader, "name");
			}
			field = HeaderEncoder2.FindHeader(fields, "Content-Transfer-Encoding");
			if (field != null)
			{
				transferEncodingName = field.GetValue().Trim();
				encoding = EncodingFromName(transferEncodingName);
			}
			field = HeaderEncoder2.FindHeader(fields, "Content-ID");
			if (field != null)
			{
				contentId = field.GetValue();
			}
			field = HeaderEncoder2.FindHeader(fields, "Content-Description");
			if (field != null)
			{
				description = field.GetValue();
			}
			field = HeaderEncoder2.FindHeader(fields, "Content-Disposition");
			if (field != null)
			{
				disposition = field.GetValue();
				string dispositionName = StringUtilities.GetDispositionFileName(disposition);
				if (dispositionName.Length > 0)
				{
					fileName = dispositionName;
				}
			}
			if (fileName.Length == 0)
			{
				fileName = name;
			}
		}

		private static int EncodingFromName(string value)
		{
			switch ((value ?? "").Trim().ToLowerInvariant())
			{
				case "7bit": return Encoding7Bit;
				case "quoted-printable": return EncodingQuotedPrintable;
				case "base64": return EncodingBase64;
				case "8bit": return Encoding8Bit;
				case "binary": return EncodingBinary;
			}
			return -1;
		}

		private static string EncodingName(int value)
		{
			switch (value)
			{
				case Encoding7Bit: return "7bit";
				case EncodingQuotedPrintable: return "quoted-printable";
				case EncodingBase64: return "base64";
				case Encoding8Bit: return "8bit";
				case EncodingBinary: return "binary";
			}
			return "";
		}

		public string GetHeaders()
		{
			return headers;
		}

		/// <summary>The header lines written for the part when a message is built.</summary>
		public string BuildHeaders()
		{
			StringBuilder text = new StringBuilder();
			ObjectList fields = new ObjectList();
			HeaderEncoder2.ParseHeaders(fields, headers);
			bool hasType = false;
			for (int i = 0; i < fields.Size(); i++)
			{
				KeyValueText field = (KeyValueText)fields.Get(i);
				string key = field.GetKey();
				if (StringUtil.EqualsIgnoreCase(key, "Content-Type"))
				{
					hasType = true;
					text.Append("Content-Type: ").Append(GetContentTypeHeader()).Append("\r\n");
				}
				else if (!StringUtil.EqualsIgnoreCase(key, "Content-Transfer-Encoding") && !StringUtil.EqualsIgnoreCase(key, "Content-ID") && !StringUtil.EqualsIgnoreCase(key, "Content-Disposition") && !StringUtil.EqualsIgnoreCase(key, "Content-Description"))
				{
					text.Append(key).Append(": ").Append(field.GetValue()).Append("\r\n");
				}
			}
			if (!hasType && contentType.Length > 0)
			{
				text.Append("Content-Type: ").Append(GetContentTypeHeader()).Append("\r\n");
			}
			if (encoding >= 0)
			{
				text.Append("Content-Transfer-Encoding: ").Append(EncodingName(encoding)).Append("\r\n");
			}
			if (contentId.Length > 0)
			{
				text.Append("Content-ID: ").Append(contentId).Append("\r\n");
			}
			if (description.Length > 0)
			{
				text.Append("Content-Description: ").Append(description).Append("\r\n");
			}
			if (disposition.Length > 0)
			{
				text.Append("Content-Disposition: ").Append(disposition).Append("\r\n");
			}
			return text.ToString();
		}

		/// <summary>The content, read from the stream or the data file when it is not in memory.</summary>
		public byte[] GetBody()
		{
			if (contentStream != null)
			{
				body = StreamHelper.ReadAll(contentStream);
				contentStream.Close();
				contentStream = null;
			}
			else if (body.Length == 0 && dataFile.Length > 0 && File.Exists(dataFile))
			{
				body = File.ReadAllBytes(dataFile);
			}
			return body;
		}

		public byte[] GetContent()
		{
			return GetBody();
		}

		public void SetBody(byte[] data)
		{
			body = data ?? ProcessorBase.EmptyBytes;
			contentStream = null;
		}

		/// <summary>Writes the content to a new temporary file and returns its path.</summary>
		protected internal string WriteTempFile()
		{
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, GetBody());
			return path;
		}

		public void SetBodyRange(byte[] data, int offset, int count)
		{
			SetBody(StringUtil.CopyRange(data, offset, count));
		}

		/// <summary>The content as it is written into a message: transfer-encoded.</summary>
		public byte[] GetEncodedBody()
		{
			byte[] data = GetBody();
			return encoding == EncodingBase64 ? StringUtil.Base64Lines(data) : data;
		}

		/// <summary>Undoes the transfer encoding of content read from a message.</summary>
		public void DecodeBody()
		{
			if (encoding == EncodingBase64)
			{
				body = StringUtil.DecodeBase64(body);
			}
			else if (encoding == EncodingQuotedPrintable)
			{
				body = new QuotedPrintableDecoder().Decode(body, 0, body.Length);
			}
		}

		public string GetContentType()
		{
			return contentType;
		}

		public void SetContentType(string value)
		{
			contentTypeHeader = value ?? "";
			contentType = HeaderEncoder2.GetMainValue(contentTypeHeader);
		}

		/// <summary>The whole Content-Type value with its parameters.</summary>
		public string GetContentTypeHeader()
		{
			return contentTypeHeader.Length > 0 ? contentTypeHeader : contentType;
		}

		public void SetContentTypeHeader(string value)
		{
			SetContentType(value);
		}

		public string GetContentId()
		{
			return contentId;
		}

		public void SetContentId(string value)
		{
			contentId = value ?? "";
		}

		public string GetDisposition()
		{
			return disposition;
		}

		public void SetDisposition(string value)
		{
			disposition = value ?? "";
		}

		public void SetContentDescription(string value)
		{
			description = value ?? "";
		}

		public string GetFileName()
		{
			return fileName;
		}

		public virtual void SetFileName(string value)
		{
			fileName = value ?? "";
		}

		public string GetName()
		{
			return name;
		}

		/// <summary>The parameters of the Content-Type header ("boundary=...; start=..."), as MimeAttachment reads them.</summary>
		public string GetNote()
		{
			int semicolon = contentTypeHeader.IndexOf(';');
			return semicolon < 0 ? "" : contentTypeHeader.Substring(semicolon + 1).Trim();
		}

		public string GetCharset()
		{
			return charset;
		}

		public int GetTransferEncoding()
		{
			return encoding;
		}

		public void SetEncoding(int value)
		{
			encoding = value;
		}

		public string GetTransferEncodingName()
		{
			return transferEncodingName;
		}

		public void SetTransferEncodingName(string value)
		{
			transferEncodingName = value ?? "";
		}

		/// <summary>Uses a transfer encoding given by name ("base64", "quoted-printable" ...).</summary>
		public void ApplyTransferEncoding(string value)
		{
			transferEncodingName = value ?? "";
			encoding = EncodingFromName(transferEncodingName);
		}

		public StreamHelper GetContentStream()
		{
			return contentStream;
		}

		public void SetContentStream(StreamHelper stream)
		{
			contentStream = stream;
		}

		/// <summary>Where decoded content goes instead of memory, when set.</summary>
		public StreamHelper GetOutputStream()
		{
			return outputStream;
		}

		public void SetOutputStream(StreamHelper stream)
		{
			outputStream = stream;
			if (stream != null && body.Length > 0)
			{
				stream.Write(body, 0, body.Length);
			}
		}

		/// <summary>The file that holds the content (read from a file or parsed into one).</summary>
		public string GetDataFile()
		{
			return dataFile;
		}

		public void SetDataFile(string path)
		{
			dataFile = path ?? "";
			if (fileName.Length == 0)
			{
				fileName = Path.GetFileName(dataFile);
			}
		}

		public virtual string ResolveFilePath()
		{
			return dataFile.Length > 0 ? dataFile : fileName;
		}
	}

	/// <summary>
	/// A MIME message made of body parts: builds multipart content from its parts (with a boundary
	/// it makes or is given), or parses multipart content into parts.
	/// </summary>
	internal class RequestContextBase
	{
		protected object owner;
		protected object context;
		private ObjectList parts = new ObjectList();
		private ObjectList headerList = new ObjectList();
		private string headers = "";
		private string contentType = "multipart/mixed";
		private string boundary = "";
		private byte[] message = ProcessorBase.EmptyBytes;
		private bool headersEnabled = true;
		private bool plainBoundary;
		private bool noHeaderFolding;
		private bool noPreamble;
		private bool prependCrLf = true;
		private bool storeParts;
		private bool enabled = true;
		private int maxParts;

		public RequestContextBase(object owner, object context)
		{
			this.owner = owner;
			this.context = context;
		}

		/// <summary>Makes the part objects a parse fills; subclasses make their own kind.</summary>
		protected internal virtual ContentTypeParser CreateContext()
		{
			return new ContentTypeParser(false, this);
		}

		public ObjectList GetParts()
		{
			return parts;
		}

		public ContentTypeParser GetPart(int index)
		{
			return (ContentTypeParser)parts.Get(index);
		}

		public void ClearParts()
		{
			parts.Clear();
		}

		public void Reset()
		{
			parts = new ObjectList();
			headerList = new ObjectList();
			headers = "";
			boundary = "";
			message = ProcessorBase.EmptyBytes;
		}

		public void SetHeaders(string text)
		{
			headers = text ?? "";
			HeaderEncoder2.ParseHeaders(headerList, headers);
			KeyValueText type = HeaderEncoder2.FindHeader(headerList, "Content-Type");
			if (type != null)
			{
				string found = HeaderEncoder2.GetParameter(type.GetValue(), "boundary");
				if (found.Length > 0)
				{
					boundary = found;
				}
			}
		}

		public void SetHeaderText(string text)
		{
			SetHeaders(text);
		}

		public string GetHeaders()
		{
			return headers;
		}

		public string GetHeaderText()
		{
			return headers;
		}

		public ObjectList GetHeaderList()
		{
			return headerList;
		}

		public void SetBody(byte[] data)
		{
			message = data ?? ProcessorBase.EmptyBytes;
		}

		public void SetMessage(byte[] data)
		{
			SetBody(data);
		}

		public byte[] GetMessage()
		{
			return message;
		}

		public byte[] GetBody()
		{
			return message;
		}

		public string GetContentType()
		{
			return contentType;
		}

		public void SetContentType(string value)
		{
			contentType = value ?? "";
		}

		/// <summary>The Content-Type value of a built message, with its boundary.</summary>
		public string GetContentTypeHeader()
		{
			return contentType + "; boundary=" + (plainBoundary ? boundary : "\"" + boundary + "\"");
		}

		public string GetBoundary()
		{
			return boundary;
		}

		public void SetBoundary(string value)
		{
			boundary = value ?? "";
		}

		public void SetHeadersEnabled(bool value)
		{
			headersEnabled = value;
		}

		public void SetPlainBoundary(bool value)
		{
			plainBoundary = value;
		}

		public void SetNoHeaderFolding(bool value)
		{
			noHeaderFolding = value;
		}

		public void SetNoPreamble(bool value)
		{
			noPreamble = value;
		}

		public void SetPrependCrLf(bool value)
		{
			prependCrLf = value;
		}

		public void SetStoreParts(bool value)
		{
			storeParts = value;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		public int GetMaxParts()
		{
			return maxParts;
		}

		public void SetMaxParts(int value)
		{
			maxParts = value;
		}

		/// <summary>
		/// Builds the multipart content of the parts into GetMessage (CRLF, then each part after a
		/// boundary line, then the closing boundary) and its Content-Type into GetHeaders.
		/// </summary>
		public void Build()
		{
			if (boundary.Length == 0)
			{
				byte[] random = new byte[12];
				CipherFactory.FillRandom(random);
				boundary = "----=_Part_" + StringUtil.ToHexString(random);
			}
			MemoryStream output = new MemoryStream();
			for (int i = 0; i < parts.Size(); i++)
			{
				ContentTypeParser part = (ContentTypeParser)parts.Get(i);
				string delimiter = ((i == 0 && (noPreamble || !prependCrLf)) ? "" : "\r\n") + "--" + boundary + "\r\n";
				Write(output, delimiter);
				Write(output, part.BuildHeaders() + "\r\n");
				byte[] data = part.GetEncodedBody();
				output.Write(data, 0, data.Length);
			}
			Write(output, "\r\n--" + boundary + "--\r\n");
			message = output.ToArray();
			headers = headersEnabled ? "Content-Type: " + GetContentTypeHeader() + "\r\n" : "";
		}

		/// <summary>
		/// Writes the message to the stream: a single part as itself (its headers in GetHeaders,
		/// its transfer-encoded content written), several parts as multipart content.
		/// </summary>
		public void BuildTo(StreamHelper output)
		{
			byte[] data;
			if (parts.Size() == 1)
			{
				ContentTypeParser part = (ContentTypeParser)parts.Get(0);
				data = part.GetEncodedBody();
				headers = part.BuildHeaders();
			}
			else
			{
				Build();
				data = message;
			}
			output.Write(data, 0, data.Length);
		}

		private static void Write(MemoryStream output, string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(text);
			output.Write(data, 0, data.Length);
		}

		/// <summary>The message bytes name a file: reads it, then parses like Parse.</summary>
		public void ParseFile()
		{
			string path = StringUtil.GetString(message);
			message = File.ReadAllBytes(path);
			storeParts = true;
			Parse();
		}

		/// <summary>
		/// Splits the message into parts by the boundary of the Content-Type header; content that is
		/// not multipart becomes one part. Transfer encodings are undone.
		/// </summary>
		public void Parse()
		{
			parts = new ObjectList();
			KeyValueText type = HeaderEncoder2.FindHeader(headerList, "Content-Type");
			string typeValue = type == null ? "" : type.GetValue();
			if (type == null || !HeaderEncoder2.GetMainValue(typeValue).ToLowerInvariant().StartsWith("multipart/", StringComparison.Ordinal) || boundary.Length == 0)
			{
				ContentTypeParser single = CreateContext();
				single.SetHeaders(headers);
				single.SetBody(message);
				single.DecodeBody();
				AddParsedPart(single);
				return;
			}
			contentType = HeaderEncoder2.GetMainValue(typeValue);
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			int position = FindLineStart(message, delimiter, 0);
			while (position >= 0)
			{
				int lineEnd = ByteBuffer.Find(message, ReferenceBase.NewLine, position);
				int afterDelimiter = position + delimiter.Length;
				if (afterDelimiter + 1 < message.Length && message[afterDelimiter] == '-' && message[afterDelimiter + 1] == '-')
				{
					break;
				}
				if (lineEnd < 0)
				{
					break;
				}
				int start = lineEnd + 2;
				int next = FindLineStart(message, delimiter, start);
				int end = next < 0 ? message.Length : next;
				// The CRLF before the next delimiter belongs to the delimiter.
				if (next >= 2 && message[end - 2] == '\r' && message[end - 1] == '\n')
				{
					end -= 2;
				}
				else if (next >= 1 && message[end - 1] == '\n')
				{
					end -= 1;
				}
				if (end < start)
				{
					end = start;
				}
				AddParsedPart(ParsePart(StringUtil.SubArray(message, start, end - start)));
				if (maxParts > 0 && parts.Size() >= maxParts)
				{
					break;
				}
				position = next;
			}
		}

		private ContentTypeParser ParsePart(byte[] data)
		{
			ContentTypeParser part = CreateContext();
			int split = ByteBuffer.Find(data, ReferenceBase.HeaderEnd, 0);
			int bodyStart;
			string partHeaders;
			if (data.Length >= 2 && data[0] == '\r' && data[1] == '\n')
			{
				partHeaders = "";
				bodyStart = 2;
			}
			else if (split >= 0)
			{
				partHeaders = Encoding.GetEncoding("ISO-8859-1").GetString(data, 0, split + 2);
				bodyStart = split + 4;
			}
			else
			{
				partHeaders = Encoding.GetEncoding("ISO-8859-1").GetString(data);
				bodyStart = data.Length;
			}
			part.SetHeaders(partHeaders);
			part.SetBody(StringUtil.SubArray(data, bodyStart, data.Length - bodyStart));
			part.DecodeBody();
			return part;
		}

		private void AddParsedPart(ContentTypeParser part)
		{
			if (storeParts)
			{
				part.SetDataFile(part.WriteTempFile());
			}
			parts.Add(part);
		}

		/// <summary>The next position at or after start where a line begins with the delimiter.</summary>
		private static int FindLineStart(byte[] data, byte[] delimiter, int start)
		{
			int position = start;
			while (true)
			{
				position = ByteBuffer.Find(data, delimiter, position);
				if (position < 0)
				{
					return -1;
				}
				if (position == 0 || data[position - 1] == '\n')
				{
					return position;
				}
				position++;
			}
		}
	}
}
