/*
 * Holds one MIME attachment part: its header fields, its body in temporary-file-backed buffers,
 * and the steps to hash, encrypt, decode and stream it. The body lives in contentBuffer, created
 * in Initialize or lazily, and is filled on demand from an input stream when one is set.
 * plainBuffer holds the plaintext side of encryption and decryption, and encodedBuffer holds the
 * transfer-encoded body. EnsureEncodedHeaders builds the header block once and caches it until
 * SetContentType clears it. CopyEncodedTo and ReadEncodedByte both emit that block followed by the
 * encoded body.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ibe200.Database
{
	/// <summary>
	/// Every header field is a TextBuffer created at construction, so each one exists as an object
	/// even before a value is set.
	/// </summary>
	internal class MimeAttachment : CloneableBase
	{
		public const string ContentSignatureTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Signature-Transform";
		public const string CompleteSignatureTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete-Signature-Transform";
		public const string CiphertextTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform";
		/// <summary>
		/// Values returned by GetSignatureIndex and accepted by SetSignatureMode: 0 selects the
		/// content signature transform and 1 the complete one.
		/// </summary>
		public const int ContentSignatureIndex = 0;
		public const int CompleteSignatureIndex = 1;
		public const string ContentOnlyTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only";
		public const string CompleteTransform = "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Complete";
		public const string TextXmlType = "text/xml";
		public const string ApplicationXmlType = "application/xml";
		public const string OctetStreamType = "application/octet-stream";
		public const string GzipType = "application/gzip";
		/// <summary>
		/// Only stored and returned by SetBuffered and IsBuffered; no other member of this class
		/// reads it.
		/// </summary>
		private bool buffered = false;
		private TempBackedBuffer contentBuffer;
		private TempBackedBuffer plainBuffer;
		/// <summary>
		/// Transfer-encoded body, created and filled lazily by GetEncodedBuffer(true);
		/// ApplySecurity swaps it out for a while and then restores it.
		/// </summary>
		private TempBackedBuffer encodedBuffer;
		private Core.StreamHelper inputStream;
		private Core.StreamHelper rawStream;
		private bool verified = false;
		private bool requiresEncoding = false;
		/// <summary>
		/// Cursor for ReadEncodedByte: it first walks the cached header bytes, then counts bytes
		/// taken from the encoded body.
		/// </summary>
		private long readPosition = 0;
		private Core.StreamHelper encodedReadStream;
		private bool initialized = false;
		private TextBuffer description = new TextBuffer();
		private TextBuffer disposition = new TextBuffer();
		private TextBuffer contentId = new TextBuffer();
		private TextBuffer location = new TextBuffer();
		private TextBuffer contentType = new TextBuffer();
		private TextBuffer attachmentName = new TextBuffer();
		private TextBuffer fileName = new TextBuffer();
		private TextBuffer note = new TextBuffer();
		/// <summary>
		/// Stays -1 until set. The value 2 selects base64 in EnsureEncodedHeaders, EncodeContent
		/// and EncodeToContentBuffer; any other value is treated as binary and copied unchanged.
		/// </summary>
		private int transferEncoding = -1;
		private TextBuffer digestAlgorithm = new TextBuffer();
		private TextBuffer signatureTransform = new TextBuffer();
		private TextBuffer securityMode = new TextBuffer();
		/// <summary>
		/// Directory passed to every TempBackedBuffer created lazily; it is empty until Initialize
		/// sets it.
		/// </summary>
		private TextBuffer tempDirectory = new TextBuffer();
		private bool autoClose = true;
		private bool strict = true;
		private TextBuffer prefix = new TextBuffer();
		/// <summary>
		/// Cached header block written ahead of the encoded body; a zero length means it must be
		/// rebuilt.
		/// </summary>
		private TextBuffer encodedHeaders = new TextBuffer();
		private TextBuffer suffix = new TextBuffer();
		private bool quoteNames = true;

		/// <summary>
		/// Defaults: content signature transform, content-only security mode and a sha256 digest.
		/// </summary>
		public MimeAttachment()
		{
			this.SetSignatureMode(0);
			this.securityMode.SetValue(ContentOnlyTransform);
			this.digestAlgorithm.SetValue("sha256");
		}

		public MimeAttachment(string prefix) : this()
		{
			this.prefix.SetValue(prefix);
		}

		public MimeAttachment(string prefix, string contentType) : this(prefix)
		{
			this.SetContentType(contentType);
		}

		public MimeAttachment(string prefix, string contentType, string suffix) : this(prefix, contentType)
		{
			this.suffix.SetValue(suffix);
		}

		/// <summary>
		/// Runs once only; later calls return at once, even when they pass another directory. With
		/// a prefix, the content buffer is named from the prefix and then pointed at the directory;
		/// otherwise it is built from the directory alone.
		/// </summary>
		public void Initialize(string directory)
		{
			if (this.initialized)
			{
				return;
			}
			this.initialized = true;
			this.tempDirectory.SetValue(directory);
			if (this.prefix.GetLength() > 0)
			{
				this.contentBuffer = new TempBackedBuffer(this.prefix.ToString());
				this.contentBuffer.SetDirectory(this.tempDirectory.GetText());
			}
			else
			{
				this.contentBuffer = new TempBackedBuffer(this.tempDirectory.GetText(), "");
			}
		}

		public Core.StreamHelper GetRawStream()
		{
			return this.rawStream;
		}

		public void SetRawStream(Core.StreamHelper stream)
		{
			this.rawStream = stream;
		}

		public void SetQuoteNames(bool value)
		{
			this.quoteNames = value;
		}

		public void CopyDescriptionTo(TextBuffer target)
		{
			target.CopyFrom(this.description);
		}

		public void SetDescription(string value)
		{
			this.description.SetValue(value);
		}

		public void CopyDispositionTo(TextBuffer target)
		{
			target.CopyFrom(this.disposition);
		}

		public string GetDisposition()
		{
			return this.disposition.GetText();
		}

		public void SetDisposition(string value)
		{
			this.disposition.SetValue(value);
		}

		public void CopyLocationTo(TextBuffer target)
		{
			target.CopyFrom(this.location);
		}

		public string GetLocation()
		{
			return this.location.GetText();
		}

		public void SetLocation(string value)
		{
			this.location.SetValue(value);
		}

		public void CopyContentIdTo(TextBuffer target)
		{
			target.CopyFrom(this.contentId);
		}

		public string GetContentId()
		{
			return this.contentId.GetText();
		}

		public void SetContentId(string value)
		{
			this.contentId.SetValue(value);
		}

		public void CopyContentTypeTo(TextBuffer target)
		{
			target.CopyFrom(this.contentType);
		}

		public string GetContentType()
		{
			return this.contentType.GetText();
		}

		public void SetContentType(string value)
		{
			this.contentType.SetValue(value);
			// Clears the cached header block so the next EnsureEncodedHeaders call rebuilds it
			// with the new Content-Type.
			this.encodedHeaders.Clear();
		}

		public void SetPrefix(string value)
		{
			this.prefix.SetValue(value);
		}

		public string GetPrefix()
		{
			return this.prefix.GetText();
		}

		/// <summary>
		/// A live input stream takes precedence over buffered content. Only IOExceptions from the
		/// buffer path are wrapped in EngineException here.
		/// </summary>
		public void WriteTo(ByteBuffer target)
		{
			if (this.inputStream != null)
			{
				XmlSecurityUtil.CopyStreamTo(this.inputStream, target);
			}
			else
			{
				try
				{
					this.GetContentBuffer().CopyTo(target);
				}
				catch (IOException ex)
				{
					throw new EngineException(ex);
				}
			}
		}

		/// <summary>
		/// Gathers the same bytes WriteTo emits into a fresh ByteBuffer and returns them as an
		/// array.
		/// </summary>
		public byte[] ToBytes()
		{
			ByteBuffer buffer = new ByteBuffer();
			this.WriteTo(buffer);
			return buffer.ToArray();
		}

		public void Write(byte[] data)
		{
			this.WriteRange(data, 0, data.Length);
		}

		/// <summary>
		/// Creates the content buffer on first use and wraps any IOException from the write in
		/// EngineException.
		/// </summary>
		public void WriteRange(byte[] data, int offset, int count)
		{
			try
			{
				this.GetContentBuffer().Write2(data, offset, count);
			}
			catch (IOException ex)
			{
				throw new EngineException(ex);
			}
		}

		public void SetSuffix(string value)
		{
			this.suffix.SetValue(value);
		}

		public string GetSuffix()
		{
			return this.suffix.GetText();
		}

		/// <summary>
		/// Uses GetEncodedBuffer(false), so writing here never triggers encoding of the current
		/// content.
		/// </summary>
		public void WriteEncoded(byte[] data, int offset, int count)
		{
			this.GetEncodedBuffer(false).OpenWriteStream().Write(data, offset, count);
		}

		/// <summary>
		/// A null or empty id matches every attachment. Both sides gain angle brackets unless they
		/// already start with "&lt;", and they are compared ignoring case: a stored "part1@x" and
		/// an id "&lt;PART1@X&gt;" become "&lt;part1@x&gt;" and "&lt;PART1@X&gt;" and match.
		/// </summary>
		public bool MatchesContentId(string id)
		{
			if (StringUtil.IsNullOrEmpty(id))
			{
				return true;
			}
			string str = this.contentId.GetText();
			if (!str.StartsWith("<", StringComparison.Ordinal))
			{
				str = string.Concat("<", str, ">");
			}
			if (!id.StartsWith("<", StringComparison.Ordinal))
			{
				id = string.Concat("<", id, ">");
			}
			return StringUtil.EqualsIgnoreCase(str, id);
		}

		/// <summary>
		/// Appends the headers in a fixed order (Description, Disposition, ID, Location, Type),
		/// each ended by ReferenceBase.NewLine, and skips any field that is empty. ComputeDigests
		/// hashes this output, so changing the order changes the digests.
		/// </summary>
		public void WriteHeaders(TextBuffer target)
		{
			TextBuffer descriptionText = new TextBuffer();
			this.CopyDescriptionTo(descriptionText);
			// The description is encoded before its length is checked, so the length test applies
			// to the encoded text.
			descriptionText.SetValue(HeaderEncoder2.EncodeHeader(descriptionText.GetText()));
			if (descriptionText.GetLength() > 0)
			{
				target.Append("Content-Description: ");
				target.AppendBytes(descriptionText.GetBytes());
				target.AppendBytes(ReferenceBase.NewLine);
			}
			TextBuffer dispositionText = new TextBuffer();
			this.CopyDispositionTo(dispositionText);
			if (dispositionText.GetLength() > 0)
			{
				target.Append("Content-Disposition: ");
				target.AppendBytes(dispositionText.GetBytes());
				target.AppendBytes(ReferenceBase.NewLine);
			}
			TextBuffer idText = new TextBuffer();
			this.CopyContentIdTo(idText);
			if (idText.GetLength() > 0)
			{
				// Brackets are added only when the id neither starts with "<" nor ends with ">":
				// "abc" becomes "<abc>", while "<abc" is left as it is.
				if (!idText.StartsWith("<") && !idText.EndsWith(">"))
				{
					TextBuffer bracketed = new TextBuffer();
					bracketed.Append("<");
					bracketed.Append(idText.GetText());
					bracketed.Append(">");
					idText.CopyFrom(bracketed);
				}
				target.Append("Content-ID: ");
				target.AppendBytes(idText.GetBytes());
				target.AppendBytes(ReferenceBase.NewLine);
			}
			TextBuffer locationText = new TextBuffer();
			this.CopyLocationTo(locationText);
			if (locationText.GetLength() > 0)
			{
				// Location is header-encoded only when it is non-empty, after the length check.
				locationText.SetValue(HeaderEncoder2.EncodeHeader(locationText.GetText()));
				target.Append("Content-Location: ");
				target.AppendBytes(locationText.GetBytes());
				target.AppendBytes(ReferenceBase.NewLine);
			}
			TextBuffer typeText = new TextBuffer();
			this.CopyContentTypeTo(typeText);
			if (typeText.GetLength() > 0)
			{
				target.Append("Content-Type: ");
				target.AppendBytes(typeText.GetBytes());
				target.AppendBytes(ReferenceBase.NewLine);
			}
		}

		public bool IsBuffered()
		{
			return this.buffered;
		}

		public void SetBuffered(bool value)
		{
			this.buffered = value;
		}

		public void SetDigestAlgorithm(string value)
		{
			this.digestAlgorithm.SetValue(value);
		}

		public void SetSignatureTransform(string value)
		{
			this.signatureTransform.SetValue(value);
		}

		public string GetSignatureTransform()
		{
			return this.signatureTransform.GetText();
		}

		/// <summary>
		/// Any transform other than the two known ones falls back to index 0.
		/// </summary>
		public int GetSignatureIndex()
		{
			if (this.signatureTransform.EqualsText(MimeAttachment.ContentSignatureTransform))
			{
				return 0;
			}
			if (this.signatureTransform.EqualsText(MimeAttachment.CompleteSignatureTransform))
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Unknown modes fall back to the content signature transform, as mode 0 does.
		/// </summary>
		public void SetSignatureMode(int mode)
		{
			switch (mode)
			{
				case 0:
				{
					this.signatureTransform.SetValue(MimeAttachment.ContentSignatureTransform);
					break;
				}
				case 1:
				{
					this.signatureTransform.SetValue(MimeAttachment.CompleteSignatureTransform);
					break;
				}
				default:
				{
					this.signatureTransform.SetValue(MimeAttachment.ContentSignatureTransform);
					break;
				}
			}
		}

		public void SetSecurityMode(string value)
		{
			this.securityMode.SetValue(value);
		}

		/// <summary>
		/// Returns a read stream over the body that is to be signed. When loadInput is set, an
		/// input stream is present and the buffer is empty, the input is copied in first. For XML
		/// content types the body is also copied into canonical, run through exclusive XML
		/// canonicalization, written back and reopened. canonical therefore gets bytes only for XML
		/// types, and ComputeDigests uses that to decide whether to make a second hash.
		/// </summary>
		public Core.StreamHelper PrepareSignedContent(bool loadInput, ByteBuffer canonical)
		{
			Core.StreamHelper item = null;
			TempBackedBuffer buffer = this.GetContentBuffer();
			if (loadInput && this.GetInputStream() != null && this.contentBuffer.IsEmpty())
			{
				this.LoadInputIntoContent();
			}
			item = buffer.OpenReadStream();
			buffer.Rewind();
			if (MimeAttachment.IsXmlType(this.contentType.GetText()))
			{
				XmlSecurityUtil.CopyStreamTo(item, canonical);
				string str = XmlSecurityUtil.TransformXmlEnvelope(canonical.GetString(), "", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
				buffer.Write3(StringUtil.GetBytes(str));
				buffer.Rewind();
				item = buffer.OpenReadStream();
			}
			else
			{
				this.contentType.EqualsText("text/plain");
			}
			return item;
		}

		/// <summary>
		/// Builds one hash over the content stream and, for XML bodies, a second over the canonical
		/// bytes, both using digestAlgorithm. The complete flag first builds the encoded headers
		/// and lets input be loaded. Returns false, leaving digest untouched, when hash setup
		/// raises CryptoException or when hashing fails in any way.
		/// </summary>
		public bool ComputeDigests(TextBuffer digest, bool complete, TextBuffer canonicalDigest)
		{
			if (complete)
			{
				this.EnsureEncodedHeaders();
			}
			ByteBuffer canonical = new ByteBuffer();
			Core.StreamHelper content = this.PrepareSignedContent(complete, canonical);
			HashAlgorithm hashAlgorithm = null;
			HashAlgorithm hashAlgorithm1 = null;
			try
			{
				hashAlgorithm = CipherFactory.CreateHash(this.digestAlgorithm.GetText());
				if (canonical.Length() > 0)
				{
					hashAlgorithm1 = CipherFactory.CreateHash(this.digestAlgorithm.GetText());
				}
				// Under the complete signature transform, both hashes absorb the WriteHeaders
				// output and one newline before the body.
				if (this.signatureTransform.EqualsText(MimeAttachment.CompleteSignatureTransform))
				{
					TextBuffer headers = new TextBuffer();
					this.WriteHeaders(headers);
					byte[] headerBytes = headers.GetBytes();
					hashAlgorithm.TransformBlock(headerBytes, 0, headerBytes.Length, null, 0);
					hashAlgorithm.TransformBlock(ProcessorBase.NewLineBytes, 0, ProcessorBase.NewLineBytes.Length, null, 0);
					if (hashAlgorithm1 != null)
					{
						hashAlgorithm1.TransformBlock(headerBytes, 0, headerBytes.Length, null, 0);
						hashAlgorithm1.TransformBlock(ProcessorBase.NewLineBytes, 0, ProcessorBase.NewLineBytes.Length, null, 0);
					}
				}
			}
			catch (CryptoException)
			{
				return false;
			}
			try
			{
				// Reads the whole content into memory before the final hash block.
				byte[] contentBytes = Core.StreamHelper.ReadAll(content);
				hashAlgorithm.TransformFinalBlock(contentBytes, 0, contentBytes.Length);
				if (hashAlgorithm1 != null)
				{
					hashAlgorithm1.TransformFinalBlock(canonical.ToArray(), 0, canonical.Length());
				}
			}
			catch (Exception)
			{
				return false;
			}
			digest.SetBytes(CipherFactory.GetHashValue(hashAlgorithm));
			// The canonical digest is written only when the second hash exists and the caller
			// supplied a target.
			if (hashAlgorithm1 != null && canonicalDigest != null)
			{
				canonicalDigest.SetBytes(CipherFactory.GetHashValue(hashAlgorithm1));
			}
			return true;
		}

		/// <summary>
		/// Copies the fields of a parsed part into this attachment. Header names are matched
		/// exactly against "Content-Location" and "Content-Description"; when a header repeats, the
		/// last occurrence wins.
		/// </summary>
		public void LoadFrom(ContentTypeParser part)
		{
			this.contentType.SetValue(part.GetContentType());
			this.contentId.SetValue(part.GetContentId());
			this.disposition.SetValue(part.GetDisposition());
			for (int i = 0; i < part.GetHeaderFields().Size(); i++)
			{
				KeyValueText header = (KeyValueText)part.GetHeaderFields().Get(i);
				if (header.GetKey().Equals("Content-Location"))
				{
					this.location.SetValue(header.GetValue());
				}
				else if (header.GetKey().Equals("Content-Description"))
				{
					this.description.SetValue(header.GetValue());
				}
			}
			this.note.SetValue(part.GetNote());
			this.transferEncoding = part.GetTransferEncoding();
			this.attachmentName.SetValue(part.GetName());
			this.fileName.SetValue(part.GetFileName());
		}

		public void CopyNoteTo(TextBuffer target)
		{
			target.CopyFrom(this.note);
		}

		public string GetNote()
		{
			return this.note.GetText();
		}

		public void SetTransferEncoding(int value)
		{
			this.transferEncoding = value;
		}

		public int GetTransferEncoding()
		{
			return this.transferEncoding;
		}

		/// <summary>
		/// Creates the buffer lazily in tempDirectory, which is empty if Initialize was never
		/// called.
		/// </summary>
		public TempBackedBuffer GetContentBuffer()
		{
			if (this.contentBuffer == null)
			{
				this.contentBuffer = new TempBackedBuffer(this.tempDirectory.GetText(), "");
			}
			return this.contentBuffer;
		}

		/// <summary>
		/// Discards the previous buffer unless the caller passes back that same instance.
		/// </summary>
		public void SetContentBuffer(TempBackedBuffer buffer)
		{
			if (this.contentBuffer != null && this.contentBuffer != buffer)
			{
				this.contentBuffer.Discard();
			}
			this.contentBuffer = buffer;
		}

		/// <summary>
		/// Reads the entire input into memory and writes it to contentBuffer through the field.
		/// Callers therefore call GetContentBuffer first so that the field is not null.
		/// </summary>
		private void LoadInputIntoContent()
		{
			ByteBuffer buffer = new ByteBuffer();
			XmlSecurityUtil.CopyStreamTo(this.GetInputStream(), buffer);
			this.contentBuffer.Write3(buffer.ToArray());
		}

		private TempBackedBuffer GetPlainBuffer()
		{
			if (this.plainBuffer == null)
			{
				this.plainBuffer = new TempBackedBuffer(this.tempDirectory.GetText(), "");
			}
			return this.plainBuffer;
		}

		/// <summary>
		/// Uses plainBuffer as the source when it holds data, such as after DecryptWith; otherwise
		/// it uses the content buffer, loading the input if that buffer is empty. Transfer encoding
		/// 2 produces base64 in format 1; any other value copies raw bytes in 4096-byte chunks. It
		/// is reached only through GetEncodedBuffer, which ensures encodedBuffer exists.
		/// </summary>
		private void EncodeContent()
		{
			Core.StreamHelper item = null;
			TempBackedBuffer plain = this.GetPlainBuffer();
			if (!plain.IsEmpty())
			{
				plain.Rewind();
				item = plain.OpenReadStream();
			}
			if (item == null)
			{
				if (this.GetInputStream() != null && this.GetContentBuffer().IsEmpty())
				{
					this.LoadInputIntoContent();
				}
				this.contentBuffer.Rewind();
				item = this.contentBuffer.OpenReadStream();
			}
			Core.StreamHelper output = this.encodedBuffer.OpenWriteStream();
			this.encodedBuffer.Reset();
			Base64Encoder encoder = new Base64Encoder(null, new object());
			encoder.SetInput(item);
			encoder.SetOutput(output);
			if (this.transferEncoding == 2)
			{
				encoder.SetFormat(1);
				encoder.Encode();
				return;
			}
			byte[] numArray = new byte[4096];
			while (true)
			{
				int num = item.Read(numArray);
				if (num <= 0)
				{
					break;
				}
				output.Write(numArray, 0, num);
			}
		}

		/// <summary>
		/// Works in the direction opposite to EncodeContent: it reads encodedBuffer into the
		/// content buffer, base64-decoding when the transfer encoding is 2 and copying otherwise.
		/// encodedBuffer is not created here, so it must already exist.
		/// </summary>
		public void EncodeToContentBuffer()
		{
			this.encodedBuffer.Rewind();
			Core.StreamHelper item = this.encodedBuffer.OpenReadStream();
			Core.StreamHelper output = this.GetContentBuffer().OpenWriteStream();
			this.contentBuffer.Reset();
			Base64Encoder encoder = new Base64Encoder(null, new object());
			encoder.SetInput(item);
			encoder.SetOutput(output);
			if (this.transferEncoding == 2)
			{
				encoder.SetFormat(1);
				encoder.Decode();
				return;
			}
			byte[] numArray = new byte[4096];
			while (true)
			{
				int num = item.Read(numArray);
				if (num <= 0)
				{
					break;
				}
				output.Write(numArray, 0, num);
			}
		}

		/// <summary>
		/// Replaces the disposition only when a name or file name is set; otherwise the existing
		/// value stays. With the name "a", the file name "b.txt" and quoting on, the result is:
		/// attachment; name="a"; filename="b.txt".
		/// </summary>
		private void BuildDisposition()
		{
			if (this.attachmentName.GetLength() > 0 || this.fileName.GetLength() > 0)
			{
				this.disposition.SetValue("attachment");
				if (this.attachmentName.GetLength() > 0)
				{
					if (this.quoteNames)
					{
						this.disposition.Append(string.Concat("; name=\"", this.attachmentName.GetText(), "\""));
					}
					else
					{
						this.disposition.Append(string.Concat("; name=", this.attachmentName.GetText()));
					}
				}
				if (this.fileName.GetLength() > 0)
				{
					if (this.quoteNames)
					{
						this.disposition.Append(string.Concat("; filename=\"", this.fileName.GetText(), "\""));
						return;
					}
					this.disposition.Append(string.Concat("; filename=", this.fileName.GetText()));
				}
			}
		}

		/// <summary>
		/// Builds the block only while the cache is empty: the disposition from names, the
		/// WriteHeaders output, a Content-Transfer-Encoding line, then two newlines, which end the
		/// header block with a blank line.
		/// </summary>
		private void EnsureEncodedHeaders()
		{
			if (this.encodedHeaders.GetLength() == 0)
			{
				this.BuildDisposition();
				this.WriteHeaders(this.encodedHeaders);
				this.encodedHeaders.AppendBytes(StringUtil.GetBytes("Content-Transfer-Encoding: "));
				if (this.transferEncoding == 2)
				{
					this.encodedHeaders.AppendBytes(StringUtil.GetBytes("base64"));
				}
				else
				{
					this.encodedHeaders.AppendBytes(StringUtil.GetBytes("binary"));
				}
				this.encodedHeaders.AppendBytes(ReferenceBase.NewLine);
				this.encodedHeaders.AppendBytes(ReferenceBase.NewLine);
			}
		}

		/// <summary>
		/// The fill flag triggers EncodeContent only while the buffer is empty, so an existing
		/// encoding is reused.
		/// </summary>
		private TempBackedBuffer GetEncodedBuffer(bool fill)
		{
			if (this.encodedBuffer == null)
			{
				this.encodedBuffer = new TempBackedBuffer(this.tempDirectory.GetText(), "");
			}
			if (fill && this.encodedBuffer.IsEmpty())
			{
				this.EncodeContent();
			}
			return this.encodedBuffer;
		}

		/// <summary>
		/// Writes the header block, then the encoded body in 4096-byte chunks, and discards the
		/// encoded buffer once it has been written.
		/// </summary>
		public void CopyEncodedTo(Core.StreamHelper target)
		{
			this.EnsureEncodedHeaders();
			target.Write(this.encodedHeaders.GetBytes());
			TempBackedBuffer encoded = this.GetEncodedBuffer(true);
			byte[] numArray = new byte[4096];
			encoded.Rewind();
			Core.StreamHelper item = encoded.OpenReadStream();
			while (true)
			{
				int num = item.Read(numArray);
				if (num <= 0)
				{
					break;
				}
				target.Write(numArray, 0, num);
			}
			encoded.Discard();
		}

		/// <summary>
		/// Returns one byte per call, first from the header block and then from the encoded body,
		/// and -1 when no body stream was opened. With a 40-byte header, positions 0 to 39 return
		/// header bytes; the call at position 40 opens the body stream and returns its first byte.
		/// </summary>
		public int ReadEncodedByte()
		{
			this.EnsureEncodedHeaders();
			if (this.readPosition >= 0 && this.readPosition < this.encodedHeaders.GetLength())
			{
				byte item = this.encodedHeaders.GetBytes()[(int)this.readPosition];
				this.readPosition++;
				return item;
			}
			if (this.readPosition == this.encodedHeaders.GetLength())
			{
				TempBackedBuffer encoded = this.GetEncodedBuffer(true);
				encoded.Rewind();
				this.encodedReadStream = encoded.OpenReadStream();
			}
			this.readPosition++;
			if (this.encodedReadStream != null)
			{
				return this.encodedReadStream.ReadByte();
			}
			return -1;
		}

		/// <summary>
		/// Moves the current content into plainBuffer, discarding any previous plain data, and
		/// encrypts it into a new temporary buffer. If encryption fails, that buffer is discarded
		/// and the error is wrapped in EngineException. contentBuffer must exist beforehand,
		/// because it is rewound without a null check.
		/// </summary>
		public void ApplySecurity(ByteBuffer2 key, string algorithm, TextBuffer target)
		{
			if (this.plainBuffer != null)
			{
				this.plainBuffer.Discard();
			}
			this.plainBuffer = this.contentBuffer;
			this.plainBuffer.Rewind();
			TempBackedBuffer result = new TempBackedBuffer(this.tempDirectory.GetText(), "");
			try
			{
				XmlSecurityUtil.EncryptToStream(this.plainBuffer.OpenReadStream(), result.OpenWriteStream(), algorithm, key);
			}
			catch (Exception exception)
			{
				result.Discard();
				throw new EngineException(exception);
			}
			// In complete mode the output is read as a MIME part: its headers are applied back to
			// this attachment, and its body is decoded into a temporary encodedBuffer, which
			// becomes the content. The earlier encodedBuffer is then restored, and the
			// intermediate buffer is always discarded.
			if (this.securityMode.EqualsText(MimeAttachment.CompleteTransform))
			{
				result.Rewind();
				try
				{
					MimeReader reader = new MimeReader(result.OpenReadStream(), ReferenceBase.DefaultCharset);
					reader.SetStrictParsing(false);
					reader.SetCharset(ReferenceBase.DefaultCharset);
					byte[] headers = reader.ReadToDelimiter();
					StringUtilities parsed = new StringUtilities(false);
					if (headers == null || !XmlSecurityUtil.ApplyReferenceEncryption(this, headers, parsed))
					{
						throw new EngineException(1224, "Cannot parse the decrypted attachment heaaders.");
					}
					try
					{
						TempBackedBuffer previousEncoded = this.encodedBuffer;
						this.encodedBuffer = new TempBackedBuffer(this.tempDirectory.GetText(), "");
						WsSecurityMessageBuilder.DecodePartContent(this, reader, target);
						this.contentBuffer = this.encodedBuffer;
						this.encodedBuffer = previousEncoded;
					}
					catch (IOException)
					{
						throw new EngineException(1224, "Cannot parse the decrypted attachment content.");
					}
				}
				finally
				{
					result.Discard();
				}
			}
			else
			{
				// In other modes the encrypted bytes become the content directly.
				this.contentBuffer = result;
			}
		}

		/// <summary>
		/// Loads the input when the content is empty, then decrypts the content into plainBuffer,
		/// which EncodeContent later prefers as its source.
		/// </summary>
		public void DecryptWith(ByteBuffer2 key, string algorithm)
		{
			if (this.GetInputStream() != null && this.GetContentBuffer().IsEmpty())
			{
				this.LoadInputIntoContent();
			}
			this.contentBuffer.Rewind();
			Core.StreamHelper input = this.contentBuffer.OpenReadStream();
			Core.StreamHelper output = this.GetPlainBuffer().OpenWriteStream();
			XmlSecurityUtil.DecryptToStream(input, output, algorithm, key);
		}

		public bool IsVerified2()
		{
			return this.verified;
		}

		public void SetVerified(bool value)
		{
			this.verified = value;
		}

		public bool IsStrict()
		{
			return this.strict;
		}

		public void SetStrict(bool value)
		{
			this.strict = value;
		}

		public void SetRequiresEncoding(bool value)
		{
			this.requiresEncoding = value;
		}

		public Core.StreamHelper GetInputStream()
		{
			return this.inputStream;
		}

		public void SetInputStream(Core.StreamHelper stream)
		{
			this.inputStream = stream;
		}

		public void AppendContent(byte[] data)
		{
			this.GetContentBuffer().Write3(data);
		}

		public void WriteContentFrom(ByteBuffer target)
		{
			this.GetContentBuffer().CopyTo(target);
		}

		/// <summary>
		/// Does nothing when autoClose is off. IOExceptions from closing are ignored, and the
		/// reference is cleared so that WriteTo falls back to the buffered content.
		/// </summary>
		public void CloseInputStream()
		{
			if (!this.autoClose)
			{
				return;
			}
			if (this.inputStream != null)
			{
				try
				{
					this.inputStream.Close();
				}
				catch (IOException)
				{
				}
				this.inputStream = null;
			}
		}

		/// <summary>
		/// Formats as "contentId:contentType", for example "a@b:text/xml".
		/// </summary>
		public override string ToString()
		{
			return string.Concat(this.contentId.GetText(), ":", this.contentType.GetText());
		}

		/// <summary>
		/// Discards all three buffers, then closes the input stream only if autoClose allows it.
		/// </summary>
		public void Close()
		{
			if (this.contentBuffer != null)
			{
				this.contentBuffer.Discard();
			}
			if (this.plainBuffer != null)
			{
				this.plainBuffer.Discard();
			}
			if (this.encodedBuffer != null)
			{
				this.encodedBuffer.Discard();
			}
			this.CloseInputStream();
		}

		public void CopyAttachmentNameTo(TextBuffer target)
		{
			target.CopyFrom(this.attachmentName);
		}

		public string GetAttachmentName()
		{
			return this.attachmentName.GetText();
		}

		public void SetAttachmentName(string value)
		{
			this.attachmentName.SetValue(value);
		}

		public void CopyFileNameTo(TextBuffer target)
		{
			target.CopyFrom(this.fileName);
		}

		public string GetFileName()
		{
			return this.fileName.GetText();
		}

		public void SetFileName(string value)
		{
			this.fileName.SetValue(value);
		}

		/// <summary>
		/// Compares the whole value ignoring case, so a type that carries parameters, such as
		/// "text/xml; charset=utf-8", is not treated as XML.
		/// </summary>
		public static bool IsXmlType(string type)
		{
			if (StringUtil.EqualsIgnoreCase(type, "text/xml"))
			{
				return true;
			}
			return StringUtil.EqualsIgnoreCase(type, "application/xml");
		}

		public bool IsAutoClose()
		{
			return this.autoClose;
		}

		public void SetAutoClose(bool value)
		{
			this.autoClose = value;
		}
	}
}
