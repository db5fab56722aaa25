using System;
using System.IO;
using System.Security.Cryptography;
using Core;

namespace Ibe200.Database
{
#if EDI_TRANSPORT
	internal class PullStreamAdapter : StreamHelper
	{
		public PullStreamAdapter(IStructureSink sink) : base(new PullingInputStream(sink))
		{
		}
	}
#endif

#if EDI_TRANSPORT
	internal class PullingInputStream : Stream
	{
		private int position;

		private int count;

		private IStructureSink sink;

		private TextBuffer pending = new TextBuffer();

		private byte[] buffer = new byte[131072];

		internal PullingInputStream(IStructureSink sink)
		{
			position = 0;
			count = 0;
			this.sink = sink;
		}

		public int ReadNextByte()
		{
			int value = -1;
			if (position >= count)
			{
				RefillBuffer();
				if (count == 0)
				{
					return value;
				}
			}
			value = (buffer[position++] & 0xFF);
			return value;
		}

		/// <summary>
		/// The first byte goes through ReadNextByte so that -1 (end of data) is passed back as it
		/// is. After that the loop copies whole runs from the buffer and stops early with a short
		/// count when the sink has no more data.
		/// </summary>
		public override int Read(byte[] destination, int offset, int length)
		{
			int total = ReadNextByte();
			if (total == -1)
			{
				return total;
			}
			destination[offset] = (byte)total;
			total = 1;
			length--;
			int chunk = 0;
			while (length > 0)
			{
				if (position >= count)
				{
					RefillBuffer();
					if (count == 0)
					{
						return total;
					}
				}
				// Copies the smaller of what the caller still wants and what is left in the
				// buffer, so position never passes count.
				chunk = ((length >= count - position) ? (count - position) : length);
				PgpHelper.CopyBytes(buffer, position, destination, total + offset, chunk);
				length -= chunk;
				position += chunk;
				total += chunk;
			}
			return total;
		}

		public int ReportedLength()
		{
			return 0;
		}

		public override void Flush()
		{
			throw new EngineException(508, "Not implemented");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new EngineException(508, "Not implemented");
		}

		public override void SetLength(long value)
		{
			throw new EngineException(508, "Not implemented");
		}

		public override void Write(byte[] source, int offset, int length)
		{
			throw new EngineException(508, "Not implemented");
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get { return ReportedLength(); }
		}

		public override long Position
		{
			get { return 0L; }
			set { }
		}

		/// <summary>
		/// The sink is only asked for more data when the pending bytes are used up. At most 131072
		/// bytes are moved per refill, and what is left stays pending for the next one. If count is
		/// still 0 after this, the readers treat it as end of data.
		/// </summary>
		internal void RefillBuffer()
		{
			position = 0;
			count = 0;
			if (pending.GetLength() <= 0)
			{
				sink.FillInputFromProgress(pending);
			}
			if (pending.GetLength() > 0)
			{
				count = pending.GetLength();
				if (count >= 131072)
				{
					count = 131072;
				}
				PgpHelper.CopyBytes(pending.GetBytes(), 0, buffer, 0, count);
				pending.Remove(count);
			}
		}
	}
#endif

#if EDI_TRANSPORT
	internal class PushStreamAdapter : StreamHelper
	{
		public PushStreamAdapter(IStructureSink sink) : base(new PushingOutputStream(sink))
		{
		}
	}
#endif

#if EDI_TRANSPORT
	internal class PushingOutputStream : Stream
	{
		private IStructureSink sink;

		private TextBuffer buffer = new TextBuffer();

		internal PushingOutputStream(IStructureSink sink)
		{
			this.sink = sink;
		}

		public void WriteSingleByte(int value)
		{
			buffer.AppendByte((byte)value);
			// Data is handed to the sink in chunks of at least 131072 bytes, with the rest
			// delivered on Flush or Close.
			if (buffer.GetLength() >= 131072)
			{
				Flush();
			}
		}

		public override void Write(byte[] source, int offset, int length)
		{
			buffer.Append(StringUtil.SubArray(source, offset, length), length);
			if (buffer.GetLength() >= 131072)
			{
				Flush();
			}
		}

		public override void Flush()
		{
			if (buffer.GetLength() > 0)
			{
				sink.ReceiveOutputData(buffer);
				buffer.Clear();
			}
		}

		/// <summary>
		/// After the last flush an empty buffer is sent to the sink. This empty delivery is the
		/// only end-of-data signal the sink gets.
		/// </summary>
		public override void Close()
		{
			Flush();
			buffer.Clear();
			sink.ReceiveOutputData(buffer);
		}

		public override int Read(byte[] destination, int offset, int length)
		{
			throw new EngineException(508, "Not implemented");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new EngineException(508, "Not implemented");
		}

		public override void SetLength(long value)
		{
			throw new EngineException(508, "Not implemented");
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return 0L; }
		}

		public override long Position
		{
			get { return 0L; }
			set { }
		}
	}
#endif

#if EDI_TRANSPORT
	internal class StringToKeySpecifier : CloneableBase
	{
		private const int SimpleType = 0;

		private const int SaltedType = 1;

		private const int IteratedSaltedType = 3;

		private int specifierType;

		private int hashAlgorithmCode;

		private int encodedCount;

		private TextBuffer salt = new TextBuffer();

		private TextBuffer description = new TextBuffer();

		/// <summary>
		/// The default is iterated and salted, hash code 2, count byte 96 and a fresh random 8-byte
		/// salt, so every new instance derives a different key from the same passphrase.
		/// </summary>
		public StringToKeySpecifier()
		{
			specifierType = 3;
			hashAlgorithmCode = 2;
			encodedCount = 96;
			salt.Clear();
			PgpHelper.AppendRandomBytes(salt, 8);
		}

		/// <summary>
		/// Returns how many bytes the specifier took: 2 for simple, 10 for salted, 11 for iterated
		/// and salted. Only the first byte is range-checked; a short buffer for the salt or count
		/// fails inside the array access.
		/// </summary>
		public int ParseFrom(byte[] data, int offset)
		{
			if (data == null || data.Length <= offset)
			{
				throw new EngineException(105, PgpHelper.GetErrorDescription(105));
			}
			int consumed = 1;
			specifierType = (data[offset++] & 0xFF);
			// specifierType comes from a masked byte, so it is never negative and the hash code
			// byte is always read. Types 1 and above add an 8-byte salt, and only type 3 adds the
			// count byte.
			if (specifierType >= 0)
			{
				consumed++;
				hashAlgorithmCode = (data[offset++] & 0xFF);
			}
			if (specifierType >= 1)
			{
				consumed += 8;
				salt.SetBytes(StringUtil.SubArray(data, offset, 8), 8);
				offset += 8;
			}
			if (specifierType == 3)
			{
				consumed++;
				encodedCount = (data[offset] & 0xFF);
			}
			return consumed;
		}

		/// <summary>
		/// Writes the same layout that ParseFrom reads, so bytes written here parse back to the
		/// same type, hash, salt and count.
		/// </summary>
		public void WriteTo(TextBuffer output)
		{
			output.AppendByte((byte)(specifierType & 0xFF));
			if (specifierType >= 0)
			{
				output.AppendByte((byte)(hashAlgorithmCode & 0xFF));
			}
			if (specifierType >= 1)
			{
				output.Append(salt.GetBytes(), salt.GetLength());
			}
			if (specifierType == 3)
			{
				output.AppendByte((byte)(encodedCount & 0xFF));
			}
		}

		public void DeriveKey(TextBuffer output, string passphrase, int keyBits)
		{
			TextBuffer data = new TextBuffer();
			if (specifierType >= 1)
			{
				data.AppendBuffer(salt);
			}
			PgpHelper.AppendStringBytes(data, passphrase);
			TextBuffer digest = new TextBuffer();
			int round = 0;
			while (digest.GetLength() * 8 < keyBits)
			{
				HashAlgorithm hash = null;
				// Each round after the first starts its hash with that many zero bytes (none, then
				// one, then two), so rounds that would otherwise be identical give different
				// digests. Their outputs are joined until at least keyBits bits are there.
				byte[] preload = new byte[round];
				hash = PgpHelper.CreateHashAlgorithm(hashAlgorithmCode);
				PgpHelper.UpdateHash(hash, preload, round);
				PgpHelper.UpdateHash(hash, data.GetBytes(), data.GetLength());
				if (specifierType == 3)
				{
					// The iteration count is decoded from one byte as (16 + low nibble) << (high
					// nibble + 6); the default 96 (0x60) gives 16 << 12 = 65536 bytes. The first
					// copy of salt+passphrase is already hashed, so only the rest is counted here.
					int remaining = ((16 + (encodedCount & 0xF)) << ((encodedCount >> 4) + 6)) - data.GetLength();
					while (remaining > 0)
					{
						// The last pass may hash only a prefix of salt+passphrase, so exactly the
						// decoded count of bytes goes into the hash. If that count is less than
						// one copy, nothing more is added.
						PgpHelper.UpdateHashRange(hash, data.GetBytes(), 0, (data.GetLength() > remaining) ? remaining : data.GetLength());
						remaining -= data.GetLength();
					}
				}
				PgpHelper.FinalizeHash(hash, ReferenceBase.EmptyBytes, 0);
				PgpHelper.AppendHashResult(hash, digest);
				round++;
			}
			// Only the first (keyBits + 7) / 8 bytes are kept; for example 192 bits keeps 24 bytes
			// even when the joined digests are longer.
			output.Append(digest.GetBytes(), (keyBits + 7) / 8);
		}

		public override string ToString()
		{
			description.Clear();
			description.SetValue("Type: ");
			if (specifierType == 0)
			{
				description.Append("Simple S2K");
			}
			else if (specifierType == 1)
			{
				description.Append("Salted S2K");
			}
			else if (specifierType == 3)
			{
				description.Append("Iterated and Salted S2K");
			}
			else
			{
				return "Unknown S2K!!!";
			}
			if (specifierType >= 0)
			{
				description.Append(", Hash: ");
				description.Append(PgpHelper.GetHashAlgorithmName(hashAlgorithmCode));
			}
			if (specifierType >= 1)
			{
				description.Append(", Salt: ");
				PgpHelper.AppendKeyId(salt.GetBytes(), salt.GetLength(), description);
			}
			if (specifierType == 3)
			{
				description.Append(", Count: ");
				description.AppendInt(encodedCount);
				description.Append(", real is: ");
				// Shows the decoded byte count next to the raw count byte, using the same formula
				// as DeriveKey.
				description.AppendInt((16 + (encodedCount & 0xF)) << ((encodedCount >> 4) + 6));
			}
			return description.GetText();
		}
	}
#endif

	internal class ReservedPacket : ModeStreamBase
	{
		public ReservedPacket(object owner, object context) : base(owner, context, 0)
		{
		}
	}

#if EDI_TRANSPORT
	internal class EncryptedSessionKeyPacket : ModeStreamBase
	{
		public EncryptedSessionKeyPacket(object owner, object context) : base(owner, context, 1)
		{
			SetFlags(448);
		}
	}
#endif

#if EDI_TRANSPORT
	internal class SignaturePacket2 : ModeStreamBase
	{
		public SignaturePacket2(object owner, object context) : base(owner, context, 2)
		{
		}
	}
#endif

#if EDI_TRANSPORT
	internal class LiteralDataPacket : ModeStreamBase
	{
		private TextBuffer content = new TextBuffer();

		public LiteralDataPacket(object owner, object context) : base(owner, context, 11)
		{
		}

		/// <summary>
		/// When discarding, the collected bytes are dropped and nothing goes to the base packet.
		/// Otherwise text mode passes the content on as text and binary mode passes the raw bytes
		/// to the base WriteBytes.
		/// </summary>
		protected internal override void FinishPacket(bool discard)
		{
			if (discard)
			{
				content.Clear();
			}
			else if (IsTextMode())
			{
				SetTextContent(content.GetText());
			}
			else
			{
				base.WriteBytes(content.GetBytes());
			}
		}

		public override void Reset()
		{
			base.Reset();
			content.Clear();
		}

		/// <summary>
		/// Bytes are held here, replacing earlier content rather than adding to it, until
		/// FinishPacket passes them on.
		/// </summary>
		public override void WriteBytes(byte[] data)
		{
			content.SetBytes(data);
		}

		/// <summary>
		/// Collected content comes first. If there is none, text mode returns the text content as
		/// bytes, and only after that does the base packet supply the bytes.
		/// </summary>
		public override byte[] GetPacketBytes()
		{
			if (content.GetLength() > 0)
			{
				return content.GetBytes();
			}
			if (IsTextMode())
			{
				return StringUtil.ToBytes(GetTextContent());
			}
			return base.GetPacketBytes();
		}
	}
#endif

	internal class SymmetricSessionKeyPacket : ModeStreamBase
	{
		public SymmetricSessionKeyPacket(object owner, object context) : base(owner, context, 3)
		{
		}
	}

#if EDI_TRANSPORT
	internal class DsaSigningEngine : ProcessorBase
	{
		private DsaAlgorithmAdapter dsa;

		private int hashAlgorithmCode;

		private bool armorOutput;

		private CertificateHandle keyCertificate;

		private CertificateHandle signerCertificate;

		private ILengthEvents events;

		protected internal StreamHelper dataStream;

		private long totalLength;

		private long processedLength;

		private int keySize;

		private int signatureFormat;

		private bool closeStream;

		private bool closeInputStreamAfterProcessing;

		private DsaKeyMaterial signingKey = new DsaKeyMaterial();

		private DsaKeyMaterial verifyingKey = new DsaKeyMaterial();

		private TextBuffer signature = new TextBuffer();

		private TextBuffer digest = new TextBuffer();

		protected internal TextBuffer inputFileName = new TextBuffer();

		protected internal ByteBuffer2 hashState = new ByteBuffer2();

		public DsaSigningEngine(object listener, object context) : base(context)
		{
			if (listener is ILengthEvents)
			{
				events = (ILengthEvents)listener;
			}
			keySize = 1024;
			signatureFormat = 0;
			closeInputStreamAfterProcessing = true;
			dsa = new DsaAlgorithmAdapter(Base64Encoder.CreateAlgorithm("dsa"), keySize);
			ResetState();
		}

		public byte[] GetInputBytes()
		{
			return digest.GetBytes();
		}

		public void SetInput(byte[] value)
		{
			dataStream = null;
			hashState.Clear();
			inputFileName.Clear();
			digest.SetBytes(value);
		}

		public byte[] GetSignatureBytes()
		{
			return signature.GetBytes();
		}

		public void SetSignatureBytes(byte[] value)
		{
			signature.SetBytes(value);
		}

		public int GetHashAlgorithmCode()
		{
			return hashAlgorithmCode;
		}

		public void SetHashAlgorithmCode(int value)
		{
			hashAlgorithmCode = value;
		}

		public byte[] GetHashValue()
		{
			return hashState.GetBytes();
		}

		public void SetHashValue(byte[] value)
		{
			digest.Clear();
			hashState.SetBytes(value);
		}

		public string GetInputFileName()
		{
			return inputFileName.GetText();
		}

		public void SetInputFileName(string value)
		{
			digest.Clear();
			inputFileName.SetText(value);
		}

		public bool IsArmorOutput()
		{
			return armorOutput;
		}

		public void SetArmorOutput(bool value)
		{
			armorOutput = value;
		}

		public DsaKeyMaterial GetSigningKey()
		{
			return signingKey;
		}

		public void SetSigningKey(DsaKeyMaterial value)
		{
			signingKey = value;
		}

		public DsaKeyMaterial GetVerifyingKey()
		{
			return verifyingKey;
		}

		public void SetVerifyingKey(DsaKeyMaterial value)
		{
			verifyingKey = value;
		}

		public void SetKeyCertificate(CertificateHandle value)
		{
			keyCertificate = value;
		}

		public CertificateHandle GetKeyCertificate()
		{
			return keyCertificate;
		}

		public void SetSignerCertificate(CertificateHandle value)
		{
			signerCertificate = value;
		}

		public CertificateHandle GetSignerCertificate()
		{
			return signerCertificate;
		}

		protected internal override string ApplySetting(ConfigItem setting)
		{
			if (setting.Is("ExchangeAlgorithm"))
			{
				setting.IsQuery();
				return "";
			}
			if (setting.Is("KeySize"))
			{
				if (setting.IsQuery())
				{
					return keySize + "";
				}
				keySize = setting.GetInt();
			}
			else if (setting.Is("SignatureAlgorithm"))
			{
				if (setting.IsQuery())
				{
					return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
				}
			}
			else if (setting.Is("CloseInputStreamAfterProcessing"))
			{
				if (setting.IsQuery())
				{
					return closeInputStreamAfterProcessing + "";
				}
				closeInputStreamAfterProcessing = setting.GetBool();
			}
			else if (setting.Is("KeyFormat"))
			{
				if (setting.IsQuery())
				{
					return signingKey.GetKeyFormat() + "";
				}
				// KeyFormat is set on both the signing key and the verifying key, but a query
				// reads it only from the signing key.
				signingKey.SetKeyFormat(setting.GetInt());
				verifyingKey.SetKeyFormat(setting.GetInt());
			}
			else if (setting.Is("UseFIPSCompliantAPI"))
			{
				if (setting.IsQuery())
				{
					return base.ApplySetting(setting);
				}
				// The DSA adapter is only created again when the FIPS setting really changes. Any
				// key loaded into it is lost at that point.
				if (ProcessorBase.UseFipsCompliantApi != setting.GetBool())
				{
					base.ApplySetting(setting);
					dsa = new DsaAlgorithmAdapter(Base64Encoder.CreateAlgorithm("dsa"), keySize);
				}
			}
			else if (setting.Is("HashSignatureFormat"))
			{
				if (setting.IsQuery())
				{
					return signatureFormat + "";
				}
				signatureFormat = setting.GetInt();
			}
			else
			{
				return base.ApplySetting(setting);
			}
			return "";
		}

		public void GenerateKey()
		{
			try
			{
				SetKeySize(keySize);
				dsa.GenerateKeyPair();
				System.Security.Cryptography.DSAParameters parameters = dsa.ExportKeyParameters(true, false);
				signingKey.ImportParameters(parameters);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		public void Restart()
		{
			ResetState();
		}

		public void Sign()
		{
			PrepareHash();
			CreateSignature();
		}

		public bool Verify()
		{
			PrepareHash();
			return VerifySignature();
		}

		public void SetDataStream(StreamHelper stream)
		{
			digest.Clear();
			dataStream = stream;
		}

		/// <summary>
		/// A new key pair is generated in dsa on every reset, so the adapter holds a valid key even
		/// before LoadSigningKey or LoadVerifyingKey imports one. The hash algorithm code goes back
		/// to 2.
		/// </summary>
		protected internal virtual void ResetState()
		{
			dsa.GenerateKeyPair();
			signingKey.Clear();
			verifyingKey.Clear();
			digest.Clear();
			signature.Clear();
			hashState.Clear();
			inputFileName.Clear();
			CloseInput();
			hashAlgorithmCode = 2;
			totalLength = (processedLength = 0L);
			armorOutput = false;
		}

		/// <summary>
		/// A key set directly wins over the certificate; the certificate is used only when the key
		/// is empty. keySize is then taken from the key that was imported.
		/// </summary>
		private void LoadSigningKey()
		{
			bool hasCertificate = keyCertificate != null;
			if (signingKey.IsEmpty() && !hasCertificate)
			{
				throw new EngineException(102, "No Key specified.");
			}
			System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);
			if (hasCertificate && signingKey.IsEmpty())
			{
				parameters = GetCertificateParameters(keyCertificate);
			}
			else
			{
				signingKey.FillParameters(ref parameters);
			}
			try
			{
				dsa.ImportParameters(parameters);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
			keySize = dsa.GetKeySizeBits();
		}

		private void LoadVerifyingKey()
		{
			bool hasCertificate = signerCertificate != null;
			if (verifyingKey.IsEmpty() && !hasCertificate)
			{
				throw new EngineException(102, "No SignerKey specified.");
			}
			System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);
			if (hasCertificate && verifyingKey.IsEmpty())
			{
				parameters = GetCertificateParameters(signerCertificate);
			}
			else
			{
				verifyingKey.FillParameters(ref parameters);
			}
			try
			{
				dsa.ImportParameters(parameters);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
			keySize = dsa.GetKeySizeBits();
		}

		/// <summary>
		/// File name, hashValue bytes or a data stream take priority, and the digest is computed
		/// from them. Only when none of these is set is a digest given through SetInput used
		/// directly. With armorOutput the stored digest is Base64 text, which CreateSignature and
		/// VerifySignature decode again.
		/// </summary>
		private void PrepareHash()
		{
			if (inputFileName.GetLength() > 0 || hashState.GetLength() > 0 || dataStream != null)
			{
				ComputeHash(digest);
				if (armorOutput)
				{
					TextBuffer encoded = new TextBuffer();
					Base64Encoder.Encode(digest.GetBytes(), digest.GetLength(), encoded);
					digest.Set(encoded.GetBytes(), encoded.GetLength());
				}
			}
			else if (digest.GetLength() <= 0)
			{
				throw new EngineException(113, "Input data or HashValue must be specified.");
			}
		}

		/// <summary>
		/// The hash must be at least as long as the subprime q without its leading zero bytes, and
		/// a longer hash is cut down to that length. For example, a 20-byte q rejects a 16-byte
		/// hash and cuts a 32-byte hash to its first 20 bytes. The public parameters of the key
		/// currently loaded in dsa are used, so a key must be loaded before this is called.
		/// </summary>
		private void CheckHashSize(TextBuffer hash, int hashLength)
		{
			System.Security.Cryptography.DSAParameters parameters;
			DsaKeyMaterial key = new DsaKeyMaterial();
			try
			{
				parameters = dsa.ExportPublicParameters(false);
				key.ImportParameters(parameters);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
			int size = 0;
			byte[] subPrime = key.GetSubPrime();
			size = subPrime.Length;
			int index = 0;
			// Leading zero bytes of q are not counted, so a sign-padding byte does not raise the
			// required hash size.
			while (size > 0 && subPrime[index] == 0)
			{
				size--;
				index++;
			}
			if (size > hashLength)
			{
				TextBuffer message = new TextBuffer();
				message.SetText("Incorrect hash size for DSA.  Requires a ");
				message.AppendInt(size * 8);
				message.AppendText(" bit or larger hash.");
				throw new EngineException(106, message.GetText());
			}
			if (size < hashLength)
			{
				hash.Slice(0, size);
			}
		}

		private void SetKeySize(int bits)
		{
			dsa.SetKeySizeBits(bits);
		}

		private int GetKeySize()
		{
			return dsa.GetKeySizeBits();
		}

		private System.Security.Cryptography.DSAParameters GetCertificateParameters(CertificateHandle certificate)
		{
			try
			{
				System.Security.Cryptography.DSAParameters parameters = (System.Security.Cryptography.DSAParameters)KeyIdentifierHelper.GetPublicKeyParameters(certificate);
				CipherFactory.NormalizeParameters(ref parameters);
				return parameters;
			}
			catch (Exception)
			{
				throw new EngineException(121, "The specified certificate is not suitable for this operation.");
			}
		}

		/// <summary>
		/// Streams opened here (from a file or from the hashValue bytes) are always closed
		/// afterwards. A stream given by the caller is closed only if
		/// CloseInputStreamAfterProcessing is set. A length that cannot be read becomes -1, which
		/// turns off percent reporting.
		/// </summary>
		private void OpenInput()
		{
			totalLength = (processedLength = 0L);
			closeStream = false;
			if (dataStream == null)
			{
				closeStream = true;
				if (inputFileName.GetLength() > 0)
				{
					try
					{
						dataStream = new FileInputStream(inputFileName.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new EngineException(FileOpenErrorCode, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
					}
				}
				else
				{
					dataStream = new MemoryReadStream(hashState.GetBytes());
				}
			}
			else
			{
				closeStream = closeInputStreamAfterProcessing;
			}
			try
			{
				totalLength = dataStream.GetStreamLength();
			}
			catch (Exception)
			{
				totalLength = -1L;
			}
		}

		private void CloseInput()
		{
			try
			{
				if (closeStream && dataStream != null)
				{
					dataStream.CloseStream();
					dataStream = null;
				}
				return;
			}
			catch (IOException)
			{
				throw new EngineException(StreamCloseErrorCode, "Error writing data.");
			}
		}

		private void ComputeHash(TextBuffer output)
		{
			string hashName = Base64Encoder.GetHashName(hashAlgorithmCode);
			byte[] block = new byte[BufferSize];
			int read = 0;
			OpenInput();
			try
			{
				HashAlgorithm hash = CipherFactory.CreateHash(hashName);
				do
				{
					read = dataStream.ReadBlock(block);
					if (read > 0)
					{
						Base64Encoder.HashBlock(hash, block, read, false, output);
					}
					ReportProgress(read);
				}
				while (read > 0);
				// The final call with an empty block finishes the hash and writes the digest into
				// output.
				Base64Encoder.HashBlock(hash, ProcessorBase.EmptyBuffer, 0, true, output);
				return;
			}
			catch (IOException ex)
			{
				throw new EngineException(104, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
			}
			catch (CryptoException ex)
			{
				throw new EngineException(106, EngineException.GetMessage(ex));
			}
			finally
			{
				CloseInput();
			}
		}

		private void CreateSignature()
		{
			string hashName = Base64Encoder.GetHashName(hashAlgorithmCode);
			TextBuffer hash = new TextBuffer();
			LoadSigningKey();
			if (armorOutput)
			{
				Base64Encoder.Decode(digest.GetText(), hash);
			}
			else
			{
				hash.Set(digest.GetBytes(), digest.GetLength());
			}
			signature.Clear();
			CheckHashSize(hash, hash.GetLength());
			try
			{
				if (armorOutput)
				{
					TextBuffer raw = new TextBuffer();
					raw.SetBytes(dsa.CreateSignature(hash.GetBytes(), hashName, signatureFormat));
					Base64Encoder.Encode(raw.GetBytes(), raw.GetLength(), signature);
				}
				else
				{
					signature.SetBytes(dsa.CreateSignature(hash.GetBytes(), hashName, signatureFormat));
				}
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		private bool VerifySignature()
		{
			string hashName = Base64Encoder.GetHashName(hashAlgorithmCode);
			TextBuffer hash = new TextBuffer();
			TextBuffer signatureData = new TextBuffer();
			LoadVerifyingKey();
			if (signature.GetLength() <= 0)
			{
				throw new EngineException(124, "HashSignature must be specified.");
			}
			if (armorOutput)
			{
				Base64Encoder.Decode(digest.GetText(), hash);
				Base64Encoder.Decode(signature.GetText(), signatureData);
			}
			else
			{
				hash.Set(digest.GetBytes(), digest.GetLength());
				signatureData.Set(signature.GetBytes(), signature.GetLength());
			}
			CheckHashSize(hash, hash.GetLength());
			try
			{
				return dsa.VerifySignatureData(hash.GetBytes(), hashName, signatureData.GetBytes());
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		/// <summary>
		/// Zero or negative reads are ignored. The percent is -1 when the total length is unknown
		/// and is capped at 100; for example 150 of 100 reported bytes gives 100.
		/// </summary>
		public virtual void ReportProgress(long bytesRead)
		{
			if (bytesRead <= 0)
			{
				return;
			}
			processedLength += bytesRead;
			int percent = -1;
			if (totalLength > 0)
			{
				percent = (int)(processedLength * 100 / totalLength);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			NotifyProgress(processedLength, percent);
		}

		public override void NotifyStatus(int code, string message)
		{
			if (events != null)
			{
				events.OnStatus(code, message);
			}
		}

		public virtual void NotifyProgress(long processed, int percent)
		{
			if (events != null)
			{
				events.OnProgress(processed, percent);
			}
		}
	}
#endif

#if EDI_TRANSPORT
	internal class DsaAlgorithmAdapter
	{
		private AsymmetricAlgorithm algorithm;

		private int keySizeBits;

		internal DsaAlgorithmAdapter(AsymmetricAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		internal DsaAlgorithmAdapter(AsymmetricAlgorithm algorithm, int keySizeBits)
		{
			this.algorithm = algorithm;
			this.keySizeBits = keySizeBits;
		}

		protected internal AsymmetricAlgorithm GetAlgorithm()
		{
			return algorithm;
		}

		public int GetKeySizeBits()
		{
			try
			{
				return CipherFactory.GetKeySize(algorithm);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		public void SetKeySizeBits(int bits)
		{
			try
			{
				CipherFactory.SetKeySize(algorithm, bits);
				keySizeBits = bits;
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		public void GenerateKeyPair()
		{
			((IDsaProvider)(object)algorithm).GenerateKey();
		}

		public void ImportParameters(System.Security.Cryptography.DSAParameters parameters)
		{
			((IDsaProvider)(object)algorithm).ImportParameters(parameters);
		}

		public System.Security.Cryptography.DSAParameters ExportPublicParameters(bool includePrivate)
		{
			return ExportKeyParameters(includePrivate, true);
		}

		public System.Security.Cryptography.DSAParameters ExportKeyParameters(bool includePrivate, bool publicOnly)
		{
			return ((IDsaProvider)(object)algorithm).ExportParameters(includePrivate, publicOnly);
		}

		public byte[] CreateSignature(byte[] hash, string hashName, int format)
		{
			((IDsaProvider)(object)algorithm).SetSignatureFormat(format);
			return ((IDsaProvider)(object)algorithm).SignHash(hash, hashName);
		}

		public bool VerifySignatureData(byte[] hash, string hashName, byte[] signature)
		{
			return ((IDsaProvider)(object)algorithm).VerifyHash(hash, hashName, signature);
		}
	}
#endif

#if EDI_TRANSPORT
	internal class DsaKeyMaterial : CloneableBase
	{
		private int keyFormat;

		private TextBuffer prime = new TextBuffer();

		private TextBuffer subPrime = new TextBuffer();

		private TextBuffer generator = new TextBuffer();

		private TextBuffer publicY = new TextBuffer();

		private TextBuffer privateX = new TextBuffer();

		private TextBuffer publicKeyText = new TextBuffer();

		private TextBuffer privateKeyText = new TextBuffer();

		public DsaKeyMaterial()
		{
			Clear();
			keyFormat = 2;
		}

		public DsaKeyMaterial(byte[] p, byte[] q, byte[] g, byte[] y) : this()
		{
			prime.SetBytes(p);
			subPrime.SetBytes(q);
			generator.SetBytes(g);
			publicY.SetBytes(y);
		}

		public DsaKeyMaterial(byte[] p, byte[] q, byte[] g, byte[] y, byte[] x) : this()
		{
			prime.SetBytes(p);
			subPrime.SetBytes(q);
			generator.SetBytes(g);
			publicY.SetBytes(y);
			privateX.SetBytes(x);
		}

		public byte[] GetGenerator()
		{
			return GetBufferBytes(generator);
		}

		public void SetGenerator(byte[] value)
		{
			SetBuffer(generator, value, 0, (value != null) ? value.Length : 0);
		}

		public void SetGeneratorRange(byte[] value, int offset, int length)
		{
			SetBuffer(generator, value, offset, length);
		}

		public byte[] GetPrime()
		{
			return GetBufferBytes(prime);
		}

		public void SetPrime(byte[] value)
		{
			SetBuffer(prime, value, 0, (value != null) ? value.Length : 0);
		}

		public void SetPrimeRange(byte[] value, int offset, int length)
		{
			SetBuffer(prime, value, offset, length);
		}

		public byte[] GetSubPrime()
		{
			return GetBufferBytes(subPrime);
		}

		public void SetSubPrime(byte[] value)
		{
			SetBuffer(subPrime, value, 0, (value != null) ? value.Length : 0);
		}

		public void SetSubPrimeRange(byte[] value, int offset, int length)
		{
			SetBuffer(subPrime, value, offset, length);
		}

		public byte[] GetPrivateX()
		{
			return GetBufferBytes(privateX);
		}

		public void SetPrivateX(byte[] value)
		{
			SetBuffer(privateX, value, 0, (value != null) ? value.Length : 0);
		}

		public void SetPrivateXRange(byte[] value, int offset, int length)
		{
			SetBuffer(privateX, value, offset, length);
		}

		public byte[] GetPublicY()
		{
			return GetBufferBytes(publicY);
		}

		public void SetPublicY(byte[] value)
		{
			SetBuffer(publicY, value, 0, (value != null) ? value.Length : 0);
		}

		public void SetPublicYRange(byte[] value, int offset, int length)
		{
			SetBuffer(publicY, value, offset, length);
		}

		public int GetKeyFormat()
		{
			return keyFormat;
		}

		public void SetKeyFormat(int value)
		{
			keyFormat = value;
		}

		/// <summary>
		/// Formats 0 and 2 both write the encoded public key, while other values write XML. An
		/// empty key gives an empty string.
		/// </summary>
		public string ExportPublicKey()
		{
			if (IsEmpty())
			{
				return "";
			}
			publicKeyText.Clear();
			if (keyFormat == 0 || keyFormat == 2)
			{
				WriteEncodedKey(false, false, publicKeyText);
			}
			else
			{
				WriteXmlKey(false, publicKeyText);
			}
			return publicKeyText.GetText();
		}

		/// <summary>
		/// An empty or null string leaves the key unchanged. Text without a recognized PEM or XML
		/// header is rejected before any parsing.
		/// </summary>
		public void ImportPublicKey(string key)
		{
			if (key == null || key.Length <= 0)
			{
				return;
			}
			ValidateKeyText(key, false);
			if (Base64Encoder.IsXml(key))
			{
				ImportFromXml(key, false);
			}
			else
			{
				ImportEncodedKey(key, false);
			}
		}

		/// <summary>
		/// keyFormat 0 writes PKCS1, 2 writes PKCS8, and any other value writes XML. A key without
		/// X gives an empty string.
		/// </summary>
		public string ExportPrivateKey()
		{
			if (IsPublicOnly())
			{
				return "";
			}
			privateKeyText.Clear();
			if (keyFormat == 0)
			{
				WriteEncodedKey(true, true, privateKeyText);
			}
			else if (keyFormat == 2)
			{
				WriteEncodedKey(true, false, privateKeyText);
			}
			else
			{
				WriteXmlKey(true, privateKeyText);
			}
			return privateKeyText.GetText();
		}

		public void ImportPrivateKey(string key)
		{
			if (key == null || key.Length <= 0)
			{
				return;
			}
			ValidateKeyText(key, true);
			if (Base64Encoder.IsXml(key))
			{
				ImportFromXml(key, true);
			}
			else
			{
				ImportEncodedKey(key, true);
			}
		}

		public void ImportParameters(System.Security.Cryptography.DSAParameters parameters)
		{
			LoadParameters(parameters, true);
		}

		/// <summary>
		/// Leading zero bytes are removed from every part after loading, so the stored values are
		/// minimal big-endian numbers. X keeps its earlier value when includePrivate is false.
		/// </summary>
		public void LoadParameters(System.Security.Cryptography.DSAParameters parameters, bool includePrivate)
		{
			SetPrime(parameters.P);
			SetSubPrime(parameters.Q);
			SetGenerator(parameters.G);
			SetPublicY(parameters.Y);
			if (includePrivate)
			{
				SetPrivateX(parameters.X);
			}
			Base64Encoder.TrimLeadingZeros(prime);
			Base64Encoder.TrimLeadingZeros(subPrime);
			Base64Encoder.TrimLeadingZeros(generator);
			Base64Encoder.TrimLeadingZeros(publicY);
			Base64Encoder.TrimLeadingZeros(privateX);
		}

		public void FillParameters(ref System.Security.Cryptography.DSAParameters parameters)
		{
			FillParametersInto(ref parameters, true);
		}

		/// <summary>
		/// Empty parts leave the matching parameter field as it was, so the caller's values stay in
		/// place.
		/// </summary>
		public void FillParametersInto(ref System.Security.Cryptography.DSAParameters parameters, bool includePrivate)
		{
			if (prime.GetLength() > 0)
			{
				parameters.P = GetPrime();
			}
			if (subPrime.GetLength() > 0)
			{
				parameters.Q = GetSubPrime();
			}
			if (generator.GetLength() > 0)
			{
				parameters.G = GetGenerator();
			}
			if (publicY.GetLength() > 0)
			{
				parameters.Y = GetPublicY();
			}
			if (includePrivate && privateX.GetLength() > 0)
			{
				parameters.X = GetPrivateX();
			}
			CipherFactory.NormalizeParameters(ref parameters);
		}

		public void Clear()
		{
			prime.Clear();
			subPrime.Clear();
			generator.Clear();
			publicY.Clear();
			privateX.Clear();
			publicKeyText.Clear();
			privateKeyText.Clear();
		}

		public bool IsEmpty()
		{
			if (prime.GetLength() <= 0 && subPrime.GetLength() <= 0 && generator.GetLength() <= 0 && publicY.GetLength() <= 0 && privateX.GetLength() <= 0)
			{
				return true;
			}
			return false;
		}

		public bool IsPublicOnly()
		{
			if (IsEmpty() || privateX.GetLength() <= 0)
			{
				return true;
			}
			return false;
		}

		public void CopyPublicFrom(DsaKeyMaterial other)
		{
			prime.Set(other.prime.GetBytes(), other.prime.GetLength());
			generator.Set(other.generator.GetBytes(), other.generator.GetLength());
			subPrime.Set(other.subPrime.GetBytes(), other.subPrime.GetLength());
			publicY.Set(other.publicY.GetBytes(), other.publicY.GetLength());
		}

		/// <summary>
		/// MemberwiseClone copies only the references, so the clone and the original share the same
		/// part buffers.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		private byte[] GetBufferBytes(TextBuffer buffer)
		{
			return buffer.GetBytes();
		}

		/// <summary>
		/// A null array or a length of zero or less clears the part instead of throwing an error. A
		/// range past the end of the array is rejected.
		/// </summary>
		private void SetBuffer(TextBuffer buffer, byte[] value, int offset, int length)
		{
			if (value == null || length <= 0)
			{
				buffer.Clear();
			}
			else
			{
				if (offset + length > value.Length)
				{
					throw new EngineException(105, "DSA key parameters incorrect.");
				}
				buffer.SetBytes(StringUtil.SubArray(value, offset, length));
			}
		}

		private void WriteEncodedKey(bool includePrivate, bool pkcs1, TextBuffer output)
		{
			KeyEncodingInfo info = new KeyEncodingInfo();
			FillParametersInto(ref info.DsaParameters, includePrivate);
			info.KeyType = 2;
			output.SetText(KeyIdentifierHelper.EncodeKey(info, pkcs1 ? "PKCS1" : "PKCS8"));
		}

		private void ImportEncodedKey(string key, bool includePrivate)
		{
			KeyEncodingInfo info = new KeyEncodingInfo();
			KeyIdentifierHelper.DecodeKey(info, key);
			if (info.KeyType != 2)
			{
				throw new EngineException(122, "The specified key is invalid.");
			}
			LoadParameters(info.DsaParameters, includePrivate);
		}

		public void WriteXmlKey(bool includePrivate, TextBuffer output)
		{
			if (IsEmpty())
			{
				throw new EngineException(102, "No Key specified.");
			}
			System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);
			FillParametersInto(ref parameters, includePrivate);
			output.SetText(KeyIdentifierHelper.ToXml(parameters, includePrivate));
		}

		public void ImportFromXml(string xml, bool includePrivate)
		{
			System.Security.Cryptography.DSAParameters parameters = (System.Security.Cryptography.DSAParameters)KeyIdentifierHelper.GetPublicKeyParameters(new CertificateHandle(17, xml, "", "*"));
			LoadParameters(parameters, includePrivate);
		}

		/// <summary>
		/// Only the leading header is checked. Private XML must also contain an X element after the
		/// start, in either case.
		/// </summary>
		private void ValidateKeyText(string key, bool isPrivate)
		{
			bool valid = false;
			TextBuffer text = new TextBuffer();
			text.SetText(key);
			text.Trim();
			if (isPrivate)
			{
				string dsaPrivateHeader = "-----BEGIN DSA PRIVATE";
				string privateHeader = "-----BEGIN PRIVATE";
				string xmlHeader = "<DSAKeyValue>";
				valid = (text.StartsWith(dsaPrivateHeader) || text.StartsWith(privateHeader));
				if (!valid && text.StartsWith(xmlHeader))
				{
					valid = (text.IndexOf("<X>") > 0 || text.IndexOf("<x>") > 0);
				}
			}
			else
			{
				string dsaHeader = "-----BEGIN DSA";
				string publicHeader = "-----BEGIN PUBLIC";
				string xmlHeader = "<DSAKeyValue>";
				valid = (text.StartsWith(dsaHeader) || text.StartsWith(publicHeader) || text.StartsWith(xmlHeader));
			}
			if (!valid)
			{
				throw new EngineException(122, "The specified key is invalid.");
			}
		}
	}
#endif
}
