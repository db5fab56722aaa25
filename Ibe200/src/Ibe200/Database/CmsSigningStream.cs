namespace Ibe200.Database {
	using System;
	using System.IO;
	internal class SignatureRequest {
		public CertificateHandle certificate;
		public byte[] content = ProcessorBase.EmptyBytes;

		public string contentType = "";
		public string signatureAlgorithm = "";
		public string digestAlgorithm = "";
		public string hashAlgorithmOid = "";
	}
	/// <summary>
	/// Emits a CMS SignedData ContentInfo as a stream: a prefix encoded before any content is read,
	/// the content as a series of definite-length OCTET STRING chunks, then a suffix built once the
	/// digest is known.
	/// </summary>
	internal class CmsSigningStream : Core.StreamHelper {
		private const int StateHeader = 0;
		private const int StateContent = 1;
		private const int StateTrailer = 3;
		private const int StateDone = 4;
		/// <summary>
		/// One tag byte, one length byte and up to four long-form length bytes.
		/// </summary>
		private const int MaxLengthPrefix = 6;
		private DigestStream input;
		private int hashAlgorithm;
		private int signatureOptions;
		private bool includeSignedAttributes;
		private bool includeCertificates;
		private bool signerOption;
		private bool includeChain;
		private bool signerOptionExtra;
		private int bufferLength;
		private byte[] buffer;
		private byte[] prefix;
		private byte[] suffix;
		private int bufferPosition;
		private int state;
		private Core.ObjectList certificates;
		private ILogSink log;
		/// <summary>
		/// Replaced in the constructor by the contentType argument.
		/// </summary>
		private string contentTypeOid = "1.2.840.113549.1.7.1";
		internal CmsSigningStream(
			DigestStream input,
			bool includeSignedAttributes,
			bool includeCertificates,
			bool includeChain,
			int hashAlgorithm,
			Core.ObjectList certificates,
			bool signerOption,
			bool signerOptionExtra,
			int signatureOptions,
			string contentType,
			ILogSink log) {
			this.input = input;
			this.includeSignedAttributes = includeSignedAttributes;
			this.includeCertificates = includeCertificates;
			this.includeChain = includeChain;
			this.hashAlgorithm = hashAlgorithm;
			this.certificates = certificates;
			this.signerOption = signerOption;
			this.signerOptionExtra = signerOptionExtra;
			this.signatureOptions = signatureOptions;
			this.contentTypeOid = contentType;
			this.log = log;
			// The placeholder has the digest length for this hash code, so the structure can be
			// encoded before the real digest exists. Codes not listed here leave it null.
			byte[] placeholderDigest = null;
			if (hashAlgorithm == 1) {
				placeholderDigest = new byte[20];
			} else if (hashAlgorithm == 2) {
				placeholderDigest = new byte[16];
			} else if (hashAlgorithm == 4) {
				placeholderDigest = new byte[32];
			} else if (hashAlgorithm == 5) {
				placeholderDigest = new byte[48];
			} else if (hashAlgorithm == 6) {
				placeholderDigest = new byte[64];
			} else if (hashAlgorithm == 3) {
				placeholderDigest = new byte[28];
			}
			// This first build sets prefix, which FillBuffer emits as the header. The real digest
			// is only used when the structure is rebuilt in the trailer step.
			BuildSignedData(placeholderDigest);
		}
		public override int ReadByte()
		{
			// An empty refill means the prefix, content and suffix are all consumed, so -1 marks
			// the end of the stream.
			if (this.bufferPosition >= this.bufferLength) {
				FillBuffer();
				if (this.bufferLength == 0) {
					return -1;
				}
			}
			return this.buffer[this.bufferPosition++];
		}
		public override int Read(byte[] destination)
		{
			return Read(destination, 0, destination.Length);
		}
		public override int Read(byte[] destination, int offset, int count)
		{
			int total = 0;
			while (total < count) {
				if (this.bufferPosition >= this.bufferLength) {
					FillBuffer();
				}
				// After the last state, FillBuffer leaves bufferLength at 0, which ends the loop
				// with a short count.
				if (this.bufferLength <= 0) {
					break;
				}
				int chunk = Math.Min(count - total, this.bufferLength - this.bufferPosition);
				Core.ArrayCopyHelper.Copy(this.buffer, this.bufferPosition, destination, offset + total, chunk);
				total += chunk;
				this.bufferPosition += chunk;
			}
			return total;
		}
		public override int Available()
		{
			// This counts unread raw input but not the chunk headers or the suffix still to come,
			// so it is only an estimate.
			int available = (this.bufferLength - this.bufferPosition) + this.input.Available();
			if (available <= 0) {
				return 0;
			}
			return available;
		}
		public override void Close()
		{
			this.input.Close();
		}
		/// <summary>
		/// Moves through header, content, trailer and done. In the done state the buffer is left
		/// empty.
		/// </summary>
		private void FillBuffer()
		{
			this.bufferPosition = 0;
			this.bufferLength = 0;
			if (this.state == StateHeader) {
				this.buffer = StringUtil.CloneBytes(this.prefix);
				this.bufferLength = this.buffer.Length;
				this.state = StateContent;
				return;
			}
			if (this.state == StateContent) {
				this.buffer = new byte[65536];
				this.bufferLength = this.input.Read(this.buffer);
				if (this.bufferLength > 0) {
					// Each read becomes its own OCTET STRING inside the constructed content. For
					// example, a full 65536-byte read gets the header 04 83 01 00 00.
					byte[] chunk = new byte[this.bufferLength + MaxLengthPrefix];
					int headerLength = WriteOctetStringHeader(chunk, this.bufferLength);
					Core.ArrayCopyHelper.Copy(this.buffer, 0, chunk, headerLength, this.bufferLength);
					this.buffer = chunk;
					this.bufferLength += headerLength;
					return;
				}
				// When input is exhausted, control falls through to the trailer in the same call,
				// so no empty buffer is returned in between.
				this.state = StateTrailer;
			}
			if (this.state == StateTrailer) {
				byte[] digest = null;
				// With hash code 0 there is no digest, and the signer infos are built with null.
				if (this.hashAlgorithm != 0) {
					digest = this.input.GetDigest();
				}
				// The rebuild fills in the real digest. Only its suffix is used because the prefix
				// has already been sent.
				this.BuildSignedData(digest);
				this.buffer = StringUtil.CloneBytes(this.suffix);
				this.bufferLength = this.buffer.Length;
				this.state = StateDone;
				Log(this.log, 1, "Signing complete", "INFO");
			}
		}
		private void BuildSignedData(byte[] digest)
		{
			DigestAlgorithmIdentifier digestAlgorithm = MultipartSignStream.GetDigestAlgorithm(this.hashAlgorithm);
			// prefix is null only on the constructor's first build. That build logs the hash
			// algorithm, and the trailer build logs each signing certificate.
			bool isFinal = this.prefix != null;
			SignedData signedData = new SignedData();
			signedData.Version.Value = 1;
			signedData.DigestAlgorithms.AddChild(digestAlgorithm);
			signedData.EncapContentInfo.ContentType.Value = this.contentTypeOid;
			signedData.EncapContentInfo.Content.InnerValue = new ConstructedOctetString();
			signedData.EncapContentInfo.Content.SetPresent(true);
			signedData.Certificates.SetPresent(this.includeCertificates);
			if (!isFinal) {
				Log(this.log, 1, "Using signature hash algorithm: " + digestAlgorithm.Algorithm.Value + " (" + AlgorithmOids.GetDigestName(digestAlgorithm.Algorithm.Value) + ")", "SIGN");
			}
			ExtendedCertificatesAndCertificates certificateSet = new ExtendedCertificatesAndCertificates();
			for (int i = 0; i < this.certificates.Size(); i++) {
				CertificateHandle handle = (CertificateHandle)this.certificates.Get(i);
				if (isFinal) {
					Log(this.log, 1, "Signing with certificate \"" + KeyIdentifierHelper.FormatName(handle.GetSubject()) + "\"", "SIGN");
				}
				Certificate2 certificate = MultipartSignStream.ToCertificate(handle);
				if (this.includeCertificates) {
					MultipartSignStream.AddCertificates(certificateSet, handle, certificate, this.includeChain);
				}
				signedData.SignerInfos.AddChild(MultipartSignStream.CreateSignerInfo(digest, digestAlgorithm, this.includeSignedAttributes, certificate, handle, this.signerOption, this.signerOptionExtra, this.signatureOptions, ""));
			}
			if (this.includeCertificates) {
				signedData.Certificates = certificateSet;
			}
			MimeSignatureVerifier.LogCertificates(this.log, "SIGN", signedData);
			MimeSignatureVerifier.LogSignerInfos(this.log, "SIGN", signedData);
			EncodedOutput encoded = new ContentInfo { ContentType = { Value = "1.2.840.113549.1.7.2" }, Content = { InnerValue = signedData } }.Encode();
			// The split at ContentOffset puts everything before the encapsulated content in the
			// prefix and everything after it in the suffix.
			this.prefix = StringUtil.SubArray(encoded.Bytes, 0, encoded.ContentOffset);
			this.suffix = StringUtil.SubArray(encoded.Bytes, encoded.ContentOffset, encoded.Bytes.Length - encoded.ContentOffset);
		}
		/// <summary>
		/// Writes a DER OCTET STRING tag and length. For example, 100 gives 04 64, and 300 gives 04
		/// 82 01 2C. The return value is the header size.
		/// </summary>
		private static int WriteOctetStringHeader(byte[] destination, int length)
		{
			int position = 0;
			destination[position++] = 4;
			if (length < 128) {
				destination[position++] = (byte)length;
			} else {
				int lengthBytes = 0;
				// The highest non-zero byte sets how many length bytes are written, with at most
				// 4.
				for (int i = 0; i < 4; i++) {
					if ((length >> (8 * i)) != 0) {
						lengthBytes = i + 1;
					}
				}
				destination[position++] = (byte)(lengthBytes | 0x80);
				for (int i = lengthBytes; i > 0; i--) {
					destination[position++] = (byte)((length >> (8 * i - 8)) & 0xff);
				}
			}
			return position;
		}
		private static void Log(ILogSink sink, int level, string message, string category)
		{
			if (sink != null && sink.GetLogLevel() >= level && sink.IsEnabled()) {
				sink.Log(level, message, category);
			}
		}
	}
	/// <summary>
	/// Decodes quoted-printable text incrementally. Bytes that end in an incomplete escape are kept
	/// in pending and put in front of the next call's input.
	/// </summary>
	internal class QuotedPrintableDecoder {
		internal byte[] pending = new byte[0];

		public QuotedPrintableDecoder() { }

		public byte[] Decode(byte[] source, int offset, int count)
		{
			byte[] single = new byte[1];
			byte[] data = new byte[pending.Length + count];
			Core.ArrayCopyHelper.Copy(pending, 0, data, 0, pending.Length);
			Core.ArrayCopyHelper.Copy(source, offset, data, pending.Length, count);
			ByteBuffer output = new ByteBuffer();
			int position = 0;
			byte[] hex = new byte[2];
			while (position < data.Length) {
				int next = position;
				int current = data[next++];
				if (current == '=') {
					// A lone '=' at the end is kept in pending until more data arrives.
					if (next >= data.Length) {
						break;
					}
					int first = data[next++];
					// Handles "==" followed by CRLF: the byte after the line break becomes the
					// first hex digit. The check needs three more bytes to be present, or the tail
					// is kept in pending.
					if (first == '=') {
						if (next + 2 >= data.Length) {
							break;
						}
						if (data[next++] == '\r') {
							if (data[next++] == '\n') {
								first = data[next++];
							} else {
								throw new EngineException(1, "Protocol error.");
							}
						} else {
							throw new EngineException(1, "Protocol error.");
						}
					}
					hex[0] = (byte)first;
					if (next >= data.Length) {
						break;
					}
					hex[1] = data[next++];
					// "=\r\n" is a soft line break and produces no output.
					if (hex[0] == '\r' && hex[1] == '\n') {
						position = next;
						continue;
					} else if (
						((hex[0] >= '0' && hex[0] <= '9') || (hex[0] >= 'A' && hex[0] <= 'F') || (hex[0] >= 'a' && hex[0] <= 'f')) &&
						((hex[1] >= '0' && hex[1] <= '9') || (hex[1] >= 'A' && hex[1] <= 'F') || (hex[1] >= 'a' && hex[1] <= 'f'))) {
						// 'a' to 'f' subtract 87, 'A' to 'F' subtract 55, and digits subtract 48.
						// For example, "=3D" gives 0x3D and "=af" gives 0xAF.
						int value = (byte)((((hex[0] - (hex[0] > 96 ? 87 : (hex[0] > 64 ? 55 : 48))) << 4) & 0xf0) |
						        ((hex[1] - (hex[1] > 96 ? 87 : (hex[1] > 64 ? 55 : 48))) & 0x0f));
						single[0] = (byte)(value & 0xff);
						output.Write(single, 0, 1);
					} else {
						throw new EngineException(1, "Protocol error.");
					}
				} else {
					output.WriteByte(current);
				}
				position = next;
			}
			// Whatever was left unparsed is carried into the next call. A fully parsed input
			// leaves pending empty.
			pending = StringUtil.SubArray(data, position, data.Length - position);
			return output.ToArray();
		}
	}
	/// <summary>
	/// Encodes a source stream as quoted-printable with CRLF line endings. Encoded lines are built
	/// in line and then moved into buffer.
	/// </summary>
	internal class QuotedPrintableEncoderStream : Core.StreamHelper {
		private const int BufferSize = 16384;
		/// <summary>
		/// This leaves 100 bytes of headroom in buffer, enough for one more flushed line plus an
		/// escaped trailing blank and CRLF.
		/// </summary>
		private const int FlushThreshold = 16284;
		private int readPosition;
		private int available;
		private int lineLength;
		private Core.StreamHelper source;
		private byte[] buffer = new byte[BufferSize];
		private int pendingByte = -1;
		/// <summary>
		/// lineLength reaches at most 79, which is 76 plus one 3-byte escape, before a flush.
		/// </summary>
		private byte[] line = new byte[128];
		private static byte[] HexDigits = new byte[] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69, 70 };
		public QuotedPrintableEncoderStream(Core.StreamHelper source) {
			this.source = source;
		}
		/// <summary>
		/// At end of stream this returns -1, not 0.
		/// </summary>
		public override int Read(byte[] destination, int offset, int count)
		{
			if (this.available == 0) {
				this.readPosition = 0;
				FillBuffer();
				if (this.available == 0) {
					return -1;
				}
			}
			int chunk = this.available > count ? count : this.available;
			Core.ArrayCopyHelper.Copy(this.buffer, this.readPosition, destination, offset, chunk);
			this.readPosition += chunk;
			this.available -= chunk;
			return chunk;
		}
		public override int Read(byte[] destination)
		{
			return Read(destination, 0, destination.Length);
		}
		public override int ReadByte()
		{
			if (this.available == 0) {
				this.readPosition = 0;
				FillBuffer();
				if (this.available == 0) {
					return -1;
				}
			}
			this.available--;
			return this.buffer[this.readPosition++] & 0xff;
		}
		public override void Close()
		{
			source.Close();
		}
		/// <summary>
		/// A line longer than 76 is cut at 75 with a soft '=' break. If an '=' appears from 73 up
		/// to three bytes before the end, the cut is made there instead, so an escape is never
		/// split. The rest of the line stays in line.
		/// </summary>
		private void FlushLine()
		{
			int breakAt = 75;
			if (this.lineLength > 76) {
				for (int i = 73; i < this.lineLength - 2; i++) {
					if (this.line[i] == '=') {
						breakAt = i;
						break;
					}
				}
				Core.ArrayCopyHelper.Copy(this.line, 0, this.buffer, this.available, breakAt);
				this.available += breakAt;
				this.lineLength -= breakAt;
				this.buffer[this.available++] = (byte)'=';
				Core.ArrayCopyHelper.Copy(this.line, breakAt, this.line, 0, this.lineLength);
			} else if (this.lineLength > 0) {
				Core.ArrayCopyHelper.Copy(this.line, 0, this.buffer, this.available, this.lineLength);
				this.available += this.lineLength;
				this.lineLength = 0;
				// A space or tab at the end of a hard line is escaped. For example, a trailing
				// space becomes "=20".
				byte last = this.buffer[this.available - 1];
				if (last == 32 || last == 9) {
					this.buffer[this.available - 1] = (byte)'=';
					this.buffer[this.available++] = HexDigits[(last >> 4) & 0x0f];
					this.buffer[this.available++] = HexDigits[last & 0x0f];
				}
			}
			// Both branches end with CRLF. After a soft break this completes the "=\r\n" sequence.
			this.buffer[this.available++] = 13;
			this.buffer[this.available++] = 10;
		}
		private void FillBuffer()
		{
			int current = -1;
			int lookahead = -1;
			// A byte read before a previous early return is resumed here.
			if (this.pendingByte == -1) {
				current = this.source.ReadByte();
			} else {
				current = this.pendingByte;
				this.pendingByte = -1;
			}
			while (current != -1) {
				if (current == '\r') {
					// If CR is not followed by LF, CR falls through and is escaped as "=0D". The
					// byte after it is kept in lookahead and processed next.
					if ((lookahead = this.source.ReadByte()) == '\n') {
						FlushLine();
						lookahead = -1;
						current = this.source.ReadByte();
						// Stops before buffer can overflow. The byte already read is parked in
						// pendingByte.
						if (this.available > FlushThreshold) {
							this.pendingByte = current;
							break;
						}
						continue;
					}
				}
				// Printable ASCII except '=' (61) and tab pass through unchanged. Everything else,
				// including a bare LF, becomes "=XX".
				if ((current >= 32 && current <= 60) || (current >= 62 && current <= 126) || current == 9) {
					this.line[this.lineLength++] = (byte)current;
				} else {
					this.line[this.lineLength++] = (byte)'=';
					this.line[this.lineLength++] = HexDigits[(current >> 4) & 0x0f];
					this.line[this.lineLength++] = HexDigits[current & 0x0f];
				}
				if (this.lineLength > 76) {
					FlushLine();
				}
				if (lookahead == -1) {
					current = this.source.ReadByte();
				} else {
					current = lookahead;
					lookahead = -1;
				}
				if (this.available > FlushThreshold) {
					this.pendingByte = current;
					break;
				}
			}
			// At end of input, the unfinished last line is emitted without a trailing CRLF. It is
			// not emitted while a byte is still pending.
			if (this.pendingByte == -1 && this.lineLength > 0) {
				Core.ArrayCopyHelper.Copy(this.line, 0, this.buffer, this.available, this.lineLength);
				this.available += this.lineLength;
				this.lineLength = 0;
			}
		}
	}
#if EDI_TRANSPORT
	internal class SignerWrapper : PgpSignerBase {
		internal SecureMailMessage signer;
		
		private string outputHeaders = "";
		public SignerWrapper(
			object owner,
			object settings) : base(owner, settings) {
			signer = new SecureMailMessage(owner, settings);
		}
		protected internal override bool UsesTempFile()
		{
			return false;
		}
		public void SetCertificate(CertificateHandle value)
		{
			signer.SetSignerCertificate(value);
		}
		public CertificateHandle GetCertificate()
		{
			return signer.GetSignerCertificate();
		}
		public void SetContent(byte[] value)
		{
			signer.AddEncryptionCertificate(value);
		}
		public void SetDetached(bool value)
		{
			signer.SetIncludeSignerCertChain(value);
		}
		public bool IsDetached()
		{
			return signer.GetIncludeSignerCertChain();
		}
		public void SetHashAlgorithm(string value)
		{
			signer.SetContentEncryptionAlgorithm(value);
		}
		public string GetHashAlgorithm()
		{
			return signer.GetContentEncryptionAlgorithm();
		}
		public void SetContentType(string value)
		{
			signer.SetDigestAlgorithm(value);
		}
		public string GetContentType()
		{
			return signer.GetDigestAlgorithm();
		}
		public void SetIncludeChain(bool value)
		{
			signer.SetAddSignerCerts(value);
		}
		public bool GetIncludeChain()
		{
			return signer.GetAddSignerCerts();
		}
		public void SetSignatureAlgorithm(string value)
		{
			signer.SetMimeHeaderText(value);
		}
		public string GetSignatureAlgorithm()
		{
			return signer.GetMimeHeaderText();
		}
		public override string GetText()
		{
			// Until a signing call has stored output headers, the text is the base text.
			if (this.outputHeaders.Length <= 0) {
				return base.GetText();
			}
			return GetHeaderText() + this.outputHeaders;
		}
		private Core.ObjectList ParseHeaderLines(string text)
		{
			string[] lines = StringUtil.Split(StringUtil.Unfold(text), LineSeparators);
			Core.ObjectList headers = new Core.ObjectList();
			for (int i = 0; i < lines.Length; i++) {
				if (lines[i].IndexOf(":", StringComparison.Ordinal) > -1) {
					string name = lines[i].Substring(0, lines[i].IndexOf(":", StringComparison.Ordinal));
					string value = lines[i].Substring(lines[i].IndexOf(":", StringComparison.Ordinal) + 1);
					headers.Add(new KeyValueText(name, value));
				} else {
					headers.Add(new KeyValueText("", lines[i]));
				}
			}
			return headers;
		}
		/// <summary>
		/// Each SignWith method loads the current data and headers into signer, runs one operation,
		/// then replaces data and headers with the output. The operation here is Encrypt.
		/// </summary>
		public void SignWithSha1()
		{
			this.PrepareOutput();
			this.signer.SetInputBytes(this.GetData());
			this.signer.ParseInputContentHeaders(base.GetText());
			this.signer.Encrypt();
			this.SetData(this.signer.GetOutputBytes());
			this.outputHeaders = this.signer.GetOutputHeaderText();
		}
		/// <summary>
		/// Runs signer.Sign.
		/// </summary>
		public void SignWithSha256()
		{
			this.PrepareOutput();
			this.signer.SetInputBytes(this.GetData());
			this.signer.ParseInputContentHeaders(base.GetText());
			this.signer.Sign();
			this.SetData(this.signer.GetOutputBytes());
			this.outputHeaders = this.signer.GetOutputHeaderText();
		}
		/// <summary>
		/// Runs signer.EncryptAndSign.
		/// </summary>
		public void SignWithSha512()
		{
			this.PrepareOutput();
			this.signer.SetInputBytes(this.GetData());
			this.signer.ParseInputContentHeaders(base.GetText());
			this.signer.EncryptAndSign();
			this.SetData(this.signer.GetOutputBytes());
			this.outputHeaders = this.signer.GetOutputHeaderText();
		}
		protected internal override string GetOption(ConfigItem item)
		{
			// Setting UseCryptoAPI or UseInternalSecurityAPI is applied both to signer and to this
			// object's base settings. Queries for them go to signer only.
			if (!item.IsQuery()) {
				if (item.NameIs("UseCryptoAPI") || item.NameIs("UseInternalSecurityAPI")) {
					this.signer.GetProperty(item);
					return base.GetOption(item);
				}
			}
			if (item.NameIs("UseCryptoAPI") ||
			    item.NameIs("UseInternalSecurityAPI") ||
			    item.NameIs("UsePSS") ||
			    item.NameIs("UseOAEP") ||
			    item.NameIs("RequirePSS") ||
			    item.NameIs("RequireOAEP") ||
			    item.NameIs("OAEPRSAHashAlgorithm") ||
			    item.NameIs("OAEPMGF1HashAlgorithm") ||
			    item.NameIs("OAEPParams")) {
				return this.signer.GetProperty(item);
			}
			return base.GetOption(item);
		}
	}
#endif
#if EDI_TRANSPORT
	/// <summary>
	/// Same as SignerWrapper, but when UseTempFile is on, input and output go through files instead
	/// of memory.
	/// </summary>
	internal class TempFileSignerWrapper : MailerEngine {
		internal SecureMailMessage signer;
		private bool useTempFile;
		private string outputHeaders = "";
		public TempFileSignerWrapper(
			object owner,
			object settings) : base(owner, settings) {
			signer = new SecureMailMessage(owner, settings);
		}
		protected internal override bool UsesTempFile()
		{
			return this.useTempFile;
		}
		public void SetCertificate(CertificateHandle value)
		{
			this.signer.SetSignerCertificate(value);
		}
		public CertificateHandle GetCertificate()
		{
			return this.signer.GetSignerCertificate();
		}
		public void SetContent(byte[] value)
		{
			this.signer.AddEncryptionCertificate(value);
		}
		public void SetDetached(bool value)
		{
			this.signer.SetIncludeSignerCertChain(value);
		}
		public bool IsDetached()
		{
			return this.signer.GetIncludeSignerCertChain();
		}
		public void SetHashAlgorithm(string value)
		{
			this.signer.SetContentEncryptionAlgorithm(value);
		}
		public string GetHashAlgorithm()
		{
			return this.signer.GetContentEncryptionAlgorithm();
		}
		public void SetContentType(string value)
		{
			this.signer.SetDigestAlgorithm(value);
		}
		public string GetContentType()
		{
			return this.signer.GetDigestAlgorithm();
		}
		public void SetIncludeChain(bool value)
		{
			this.signer.SetAddSignerCerts(value);
		}
		public bool GetIncludeChain()
		{
			return this.signer.GetAddSignerCerts();
		}
		public void SetSignatureAlgorithm(string value)
		{
			this.signer.SetMimeHeaderText(value);
		}
		public string GetSignatureAlgorithm()
		{
			return this.signer.GetMimeHeaderText();
		}
		public override string GetText()
		{
			if (this.outputHeaders.Length <= 0) {
				return base.GetText();
			}
			return GetHeaderText() + this.outputHeaders;
		}
		private Core.ObjectList ParseHeaderLines(string text)
		{
			string[] lines = StringUtil.Split(StringUtil.Unfold(text), LineSeparators);
			Core.ObjectList headers = new Core.ObjectList();
			for (int i = 0; i < lines.Length; i++) {
				if (lines[i].IndexOf(":", StringComparison.Ordinal) > -1) {
					string name = lines[i].Substring(0, lines[i].IndexOf(":", StringComparison.Ordinal));
					string value = lines[i].Substring(lines[i].IndexOf(":", StringComparison.Ordinal) + 1);
					headers.Add(new KeyValueText(name, value));
				} else {
					headers.Add(new KeyValueText("", lines[i]));
				}
			}
			return headers;
		}
		/// <summary>
		/// With useTempFile set, the result is written to a new temp file, which replaces dataFile.
		/// The previous data file is deleted only once the operation has completed.
		/// </summary>
		public void SignWithSha1ViaTempFile()
		{
			this.PrepareOutput();
			if (this.useTempFile) {
				Core.FilePath tempFile = null;
				Core.StreamHelper input = null;
				Core.StreamHelper output = null;
				bool completed = false;
				try {
					tempFile = Core.FilePath.CreateTemp("ipw", "tmp");
					try {
						input = new Core.FileInputStream(this.CopyDataToTempFile());
						output = new Core.FileOutputStream(tempFile);
					} catch (IOException ex) {
						throw new EngineException(ErrorCreateTempFile, "Error creating temporary file (" + EngineException.GetMessage(ex, true) + ").");
					}
					this.signer.SetInputStream(input);
					this.signer.SetOutputStream(output);
					this.signer.ParseInputContentHeaders(base.GetText());
					this.signer.Encrypt();
					completed = true;
				} finally {
					try {
						if (input != null) {
							input.Close();
						}
						if (output != null) {
							output.Close();
						}
					} catch (IOException) {
					}
					// The data file is only replaced after the operation completed, so a failure
					// keeps the current data file.
					if (completed) {
						if (this.dataFile.Exists()) {
							this.dataFile.Delete();
						}
						this.dataFile = tempFile;
						this.SetDataFileName(this.dataFile.GetPath());
					}
				}
			} else {
				this.signer.SetInputBytes(this.GetData());
				this.signer.ParseInputContentHeaders(base.GetText());
				this.signer.Encrypt();
				this.SetData(this.signer.GetOutputBytes());
			}
			this.outputHeaders = this.signer.GetOutputHeaderText();
		}
		/// <summary>
		/// Same as SignWithSha1ViaTempFile, but runs signer.Sign.
		/// </summary>
		public void SignWithSha256ViaTempFile()
		{
			this.PrepareOutput();
			if (this.useTempFile) {
				Core.FilePath tempFile = null;
				Core.StreamHelper input = null;
				Core.StreamHelper output = null;
				bool completed = false;
				try {
					tempFile = Core.FilePath.CreateTemp("ipw", "tmp");
					try {
						input = new Core.FileInputStream(this.CopyDataToTempFile());
						output = new Core.FileOutputStream(tempFile);
					} catch (IOException ex) {
						throw new EngineException(ErrorCreateTempFile, "Error creating temporary file (" + EngineException.GetMessage(ex, true) + ").");
					}
					this.signer.SetInputStream(input);
					this.signer.SetOutputStream(output);
					this.signer.ParseInputContentHeaders(base.GetText());
					this.signer.Sign();
					completed = true;
				} finally {
					try {
						if (input != null) {
							input.Close();
						}
						if (output != null) {
							output.Close();
						}
					} catch (IOException) {
					}
					if (completed) {
						if (this.dataFile.Exists()) {
							this.dataFile.Delete();
						}
						this.dataFile = tempFile;
						this.SetDataFileName(this.dataFile.GetPath());
					}
				}
			} else {
				this.signer.SetInputBytes(this.GetData());
				this.signer.ParseInputContentHeaders(base.GetText());
				this.signer.Sign();
				this.SetData(this.signer.GetOutputBytes());
			}
			this.outputHeaders = this.signer.GetOutputHeaderText();
		}
		/// <summary>
		/// Same as SignWithSha1ViaTempFile, but runs signer.EncryptAndSign.
		/// </summary>
		public void SignWithSha512ViaTempFile()
		{
			this.PrepareOutput();
			if (this.useTempFile) {
				Core.FilePath tempFile = null;
				Core.StreamHelper input = null;
				Core.StreamHelper output = null;
				bool completed = false;
				try {
					tempFile = Core.FilePath.CreateTemp("ipw", "tmp");
					try {
						input = new Core.FileInputStream(this.CopyDataToTempFile());
						output = new Core.FileOutputStream(tempFile);
					} catch (IOException ex) {
						throw new EngineException(ErrorCreateTempFile, "Error creating temporary file (" + EngineException.GetMessage(ex, true) + ").");
					}
					this.signer.SetInputStream(input);
					this.signer.SetOutputStream(output);
					this.signer.ParseInputContentHeaders(base.GetText());
					this.signer.EncryptAndSign();
					completed = true;
				} finally {
					try {
						if (input != null) {
							input.Close();
						}
						if (output != null) {
							output.Close();
						}
					} catch (IOException) {
					}
					if (completed) {
						if (this.dataFile.Exists()) {
							this.dataFile.Delete();
						}
						this.dataFile = tempFile;
						this.SetDataFileName(this.dataFile.GetPath());
					}
				}
			} else {
				this.signer.SetInputBytes(this.GetData());
				this.signer.ParseInputContentHeaders(base.GetText());
				this.signer.EncryptAndSign();
				this.SetData(this.signer.GetOutputBytes());
			}
			this.outputHeaders = this.signer.GetOutputHeaderText();
		}
		/// <summary>
		/// Merges the data into one temp file, with the in-memory bytes first followed by the
		/// current data file's contents. Once the copy is complete, the in-memory data is cleared
		/// and the old file is deleted; a failed copy keeps both. The new file becomes dataFile and
		/// is returned.
		/// </summary>
		private Core.FilePath CopyDataToTempFile()
		{
			Core.FilePath tempFile = null;
			bool completed = false;
			byte[] data = this.GetData();
			this.SetData(ProcessorBase.EmptyBytes);
			Core.StreamHelper input = null;
			Core.StreamHelper output = null;
			try {
				tempFile = Core.FilePath.CreateTemp("ipw", "tmp");
				try {
					input = new Core.FileInputStream(this.dataFile);
					output = new Core.FileOutputStream(tempFile);
				} catch (IOException ex) {
					throw new EngineException(ErrorCreateTempFile, "Error creating temporary file (" + EngineException.GetMessage(ex, true) + ").");
				}
				output.Write(data);
				byte[] chunk = new byte[65536];
				int count = 0;
				while ((count = input.Read(chunk)) > 0) {
					output.Write(chunk, 0, count);
				}
				completed = true;
			} catch (IOException ex) {
				throw new EngineException(ErrorWriteTempFile, "Error writing to temporary file (" + EngineException.GetMessage(ex, true) + ").");
			} finally {
				try {
					if (input != null) {
						input.Close();
					}
					if (output != null) {
						output.Close();
					}
				} catch (IOException) {
				}
				if (completed) {
					if (this.dataFile.Exists()) {
						this.dataFile.Delete();
					}
					this.dataFile = tempFile;
				} else {
					this.SetData(data);
				}
			}
			return this.dataFile;
		}
		protected internal override string GetOption(ConfigItem item)
		{
			if (!item.IsQuery()) {
				if (item.NameIs("UseCryptoAPI") || item.NameIs("UseInternalSecurityAPI")) {
					this.signer.GetProperty(item);
					return base.GetOption(item);
				}
			}
			if (item.NameIs("UseCryptoAPI") ||
			    item.NameIs("UseInternalSecurityAPI") ||
			    item.NameIs("UsePSS") ||
			    item.NameIs("UseOAEP") ||
			    item.NameIs("RequirePSS") ||
			    item.NameIs("RequireOAEP") ||
			    item.NameIs("SMIMECapabilities") ||
			    item.NameIs("OAEPRSAHashAlgorithm") ||
			    item.NameIs("OAEPMGF1HashAlgorithm") ||
			    item.NameIs("OAEPParams")) {
				return this.signer.GetProperty(item);
			}
			// UseTempFile is kept on this object and not passed to signer. A query returns "True"
			// or "False".
			if (item.NameIs("UseTempFile")) {
				if (!item.IsQuery()) {
					this.useTempFile = item.GetBoolValue();
					return "";
				}
				return this.useTempFile.ToString();
			}
			return base.GetOption(item);
		}
	}
#endif
#if EDI_TRANSPORT
	internal class SignedDataVerifier : PgpDecryptorBase {
		internal SecureMailMessage verifier;
		public SignedDataVerifier(
			object owner,
			object settings) : base(owner, settings) {
			verifier = new SecureMailMessage(owner, settings);
		}
		public void SetCertificate(CertificateHandle value)
		{
			verifier.SetSignerCertificate(value);
		}
		public CertificateHandle GetCertificate()
		{
			return verifier.GetSignerCertificate();
		}
		public void SetSignerCertificate(CertificateHandle value)
		{
			verifier.SetRecipientCertificate(value);
		}
		public CertificateHandle GetSignerCertificate()
		{
			return verifier.GetRecipientCertificate();
		}
		public Core.ObjectList GetCertificates()
		{
			return verifier.GetVerifiedCertificates();
		}
		public void SetHashAlgorithm(string value)
		{
			verifier.SetDigestAlgorithm(value);
		}
		public string GetHashAlgorithm()
		{
			return verifier.GetDigestAlgorithm();
		}
		public void SetContentType(string value)
		{
			verifier.SetMimeHeaderText(value);
		}
		public string GetContentType()
		{
			return verifier.GetMimeHeaderText();
		}
		/// <summary>
		/// If no header text is held yet, headers are read first. Engine errors are reported and
		/// give false instead of throwing.
		/// </summary>
		public bool VerifySignature()
		{
			try {
				string headers = this.GetHeaderText();
				if (headers.Length == 0) {
					this.ReadHeaders();
					headers = this.GetHeaderText();
				}
				verifier.SetOutputHeadersFromText(headers);
				return verifier.IsOutputEnvelopedData();
			} catch (EngineException ex) {
				ReportError(ex);
				return false;
			}
		}
		public bool VerifyContentSignature()
		{
			try {
				string headers = this.GetHeaderText();
				if (headers.Length == 0) {
					this.ReadHeaders();
					headers = this.GetHeaderText();
				}
				verifier.SetOutputHeadersFromText(headers);
				return verifier.IsOutputSignedContent();
			} catch (EngineException ex) {
				ReportError(ex);
				return false;
			}
		}
		/// <summary>
		/// Each of these methods runs one verifier operation on the current data and headers, then
		/// replaces both with the verifier output. The operation here is Verify.
		/// </summary>
		public void SignWithSha1()
		{
			this.verifier.SetInputBytes(this.GetData());
			this.verifier.ParseInputContentHeaders(this.GetHeaderText());
			this.verifier.Verify();
			this.SetData(this.verifier.GetOutputBytes());
			this.SetHeaderText(this.verifier.GetOutputHeadersText());
		}
		/// <summary>
		/// Runs verifier.VerifyDetached.
		/// </summary>
		public void SignWithSha256()
		{
			this.verifier.SetInputBytes(this.GetData());
			this.verifier.ParseInputContentHeaders(this.GetHeaderText());
			this.verifier.VerifyDetached();
			this.SetData(this.verifier.GetOutputBytes());
			this.SetHeaderText(this.verifier.GetOutputHeadersText());
		}
		/// <summary>
		/// Runs verifier.Decrypt.
		/// </summary>
		public void SignWithSha512()
		{
			this.verifier.SetInputBytes(this.GetData());
			this.verifier.ParseInputContentHeaders(this.GetHeaderText());
			this.verifier.Decrypt();
			this.SetData(this.verifier.GetOutputBytes());
			this.SetHeaderText(this.verifier.GetOutputHeadersText());
		}
		protected internal override string GetOption(ConfigItem item)
		{
			if (!item.IsQuery()) {
				if (item.NameIs("UseCryptoAPI") || item.NameIs("UseInternalSecurityAPI")) {
					this.verifier.GetProperty(item);
					return base.GetOption(item);
				}
			}
			// NormalizeMIC is passed on only by this class.
			if (item.NameIs("UseCryptoAPI") ||
			    item.NameIs("UseInternalSecurityAPI") ||
			    item.NameIs("UsePSS") ||
			    item.NameIs("UseOAEP") ||
			    item.NameIs("RequirePSS") ||
			    item.NameIs("RequireOAEP") ||
			    item.NameIs("OAEPRSAHashAlgorithm") ||
			    item.NameIs("OAEPMGF1HashAlgorithm") ||
			    item.NameIs("OAEPParams") ||
			    item.NameIs("NormalizeMIC")) {
				return this.verifier.GetProperty(item);
			}
			return base.GetOption(item);
		}
	}
#endif
}
