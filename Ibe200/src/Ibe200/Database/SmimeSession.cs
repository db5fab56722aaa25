/*
 * Holds S/MIME settings (cipher, digest, signers, recipients, flags) and, in CreateOutputStream,
 * chains stream wrappers over an input. They compress (before or after signing, per
 * _compressFirst), sign, encrypt and Base64-encode the message as enabled, and log each stage when
 * a sink is enabled. Each stage writes the MIME headers for its own output into _contentHeaders,
 * which the next stage receives and callers read through GetContentHeaders afterwards. The
 * DigestStream built there is kept for GetDigest, GetSignatureBytes and SetMessageHeaders, so
 * those need CreateOutputStream to have run first. Setters take effect only on the next
 * CreateOutputStream, which reads their values when building the chain.
 */
using System;
using System.Globalization;

namespace Ibe200.Database
{
	internal class SmimeSession : As2Component
	{
		internal SmimeSession(object owner) : base(owner)
		{
		}

		/// <summary>
		/// Restores defaults for reuse. _signers is cleared in place, so a list handed in through
		/// SetSigners is emptied as well, while recipients get a new list. _decodeTransfer,
		/// _digestMode, both flag fields, the signature OID and the signing digest keep their
		/// current values.
		/// </summary>
		public void Reset()
		{
			_includeSignerCert = false;
			_compress = false;
			_detachedSignature = true;
			_encrypt = false;
			_padding = false;
			_signHeaders = true;
			_includeBodyHash = true;
			_verifyCertificates = false;
			_sign = false;
			_compressFirst = false;
			_validateChain = true;
			_hashName = "sha256";
			_keyIdentifier = "";
			_recipientKey = "";
			_suppressErrors = false;
			_contentHeaders = "";
			_cipher = "";
			_keyLength = 0;
			_digestName = "";
			_recipients = new Core.ObjectList();
			_signers.Clear();
			_digestStream = null;
			_logger = null;
		}

		/// <summary>
		/// Both digest getters read the DigestStream most recently built by CreateOutputStream.
		/// With compress-first, that is the one over the compressed layer, not the raw input.
		/// </summary>
		public byte[] GetDigest()
		{
			return _digestStream.GetDigestCopy();
		}

		public byte[] GetSignatureBytes()
		{
			return _digestStream.GetDigest();
		}

		public Core.ObjectList GetRecipients()
		{
			return _recipients;
		}

		public void SetRecipients(Core.ObjectList recipients)
		{
			_recipients = recipients;
		}

		/// <summary>
		/// Slot 0 of _signers is the primary signer and slot 1 the second; each getter returns null
		/// when its slot does not exist yet.
		/// </summary>
		public CertificateHandle GetSigner()
		{
			if (_signers.Size() <= 0)
			{
				return null;
			}
			return (CertificateHandle) _signers.Get(0);
		}

		public CertificateHandle GetSecondSigner()
		{
			if (_signers.Size() <= 1)
			{
				return null;
			}
			return (CertificateHandle) _signers.Get(1);
		}

		public void SetSecondSigner(CertificateHandle certificate)
		{
			// Null is ignored. The list is padded with nulls so index 1 exists, which leaves slot
			// 0 null until SetSigner fills it.
			if (certificate != null)
			{
				while (_signers.Size() < 2)
				{
					_signers.Add(null);
				}
				_signers.SetAt(certificate, 1);
			}
		}

		public void SetSigner(CertificateHandle certificate)
		{
			if (certificate != null)
			{
				// Null is ignored; an empty list gains its first entry, otherwise slot 0 is
				// replaced and any second signer stays.
				if (_signers.Size() == 0)
				{
					_signers.Add(certificate);
				}
				else
				{
					_signers.SetAt(certificate, 0);
				}
			}
		}

		public void SetSigners(Core.ObjectList signers)
		{
			// Stores the caller's list object itself, so later SetSigner calls and Reset change
			// that same list.
			_signers = signers;
		}

		public Core.ObjectList GetSigners()
		{
			return _signers;
		}

		public int GetDigestMode()
		{
			return _digestMode;
		}

		public void SetDigestMode(int mode)
		{
			_digestMode = mode;
		}

		public int GetEncryptionFlags()
		{
			return _encryptionFlags;
		}

		public void SetEncryptionFlags(int flags)
		{
			_encryptionFlags = flags;
		}

		public void SetSignatureOid(string oid)
		{
			_signatureOid = oid;
		}

		public string GetSignatureOid()
		{
			return _signatureOid;
		}

		public int GetSigningFlags()
		{
			return _signingFlags;
		}

		public void SetSigningFlags(int flags)
		{
			_signingFlags = flags;
		}

		public string GetCipherName()
		{
			// Builds a name from the stored OID: when OidMap names it AES or RC2, the key length
			// is appended, so AES with _keyLength 192 becomes "AESCBC192". Other names are
			// returned as OidMap gives them.
			string name = OidMap.ToAlgorithmName(_cipher);
			if (!StringUtil.IsNullOrEmpty(name))
			{
				if (StringUtil.EqualsIgnoreCase(name, "AES") || StringUtil.EqualsIgnoreCase(name, "RC2"))
				{
					name = name + "CBC" + _keyLength;
				}
			}
			return name;
		}

		public void SetCipherName(string name)
		{
			// Accepts a name such as "aescbc256", upper-cased to "AESCBC256" before matching, or a
			// dotted OID. The key length comes from the first matching branch, and the stored
			// value is then turned into an OID.
			name = name.ToUpper(CultureInfo.InvariantCulture);
			_cipher = StringUtil.Normalize(name);
			if (_cipher.Equals("RC2CBC40") || _cipher.Equals("1.2.840.113549.3.2"))
			{
				_keyLength = 40;
			}
			else if (_cipher.Equals("RC2CBC64") || _cipher.Equals("1.2.840.113549.3.2"))
			{
				_keyLength = 64;
			}
			else if (_cipher.Equals("RC2CBC128") || _cipher.Equals("1.2.840.113549.3.2"))
			{
				_keyLength = 128;
			}
			else if (_cipher.Equals("AESCBC128") || _cipher.Equals("2.16.840.1.101.3.4.1.2"))
			{
				_keyLength = 128;
			}
			else if (_cipher.Equals("AESCBC192") || _cipher.Equals("2.16.840.1.101.3.4.1.22"))
			{
				_keyLength = 192;
			}
			else if (_cipher.Equals("AESCBC256") || _cipher.Equals("2.16.840.1.101.3.4.1.42"))
			{
				_keyLength = 256;
			}
			else
			{
				_keyLength = 0;
			}
			_cipher = OidMap.ToOid(_cipher);
			// If the cipher resolved to either of these two OIDs with no length set above, 128 is
			// used.
			if (_cipher.Equals("1.2.840.113549.3.2") || _cipher.Equals("2.16.840.1.101.3.4.1.2"))
			{
				if (_keyLength == 0)
				{
					_keyLength = 128;
				}
			}
		}

		public bool GetPadding()
		{
			return _padding;
		}

		public void SetPadding(bool value)
		{
			_padding = value;
		}

		public void SetDecodeTransfer(bool value)
		{
			_decodeTransfer = value;
		}

		public void SetHashName(string name)
		{
			_hashName = name;
		}

		public string GetHashName()
		{
			return _hashName;
		}

		public string GetKeyIdentifier()
		{
			return _keyIdentifier;
		}

		public void SetKeyIdentifier(string value)
		{
			_keyIdentifier = value;
		}

		public void SetRecipientKey(string value)
		{
			_recipientKey = value;
		}

		public string GetRecipientKey()
		{
			return _recipientKey;
		}

		public bool GetIncludeSignerCert()
		{
			return _includeSignerCert;
		}

		public void SetIncludeSignerCert(bool value)
		{
			_includeSignerCert = value;
		}

		public void SetDetachedSignature(bool value)
		{
			_detachedSignature = value;
		}

		public void SetSignHeaders(bool value)
		{
			_signHeaders = value;
		}

		public void SetIncludeBodyHash(bool value)
		{
			_includeBodyHash = value;
		}

		public void SetVerifyCertificates(bool value)
		{
			_verifyCertificates = value;
		}

		public string GetDigestName()
		{
			return _digestName;
		}

		public void SetDigestName(string name)
		{
			_digestName = name;
		}

		public void SetMessageHeaders(string value1, string value2, string value3, string value4)
		{
			_digestStream.SetVerificationData(value1, value2, value3, value4);
		}

		public string GetContentHeaders()
		{
			return _contentHeaders;
		}

		public bool GetCompressFirst()
		{
			return _compressFirst;
		}

		public void SetCompressFirst(bool value)
		{
			_compressFirst = value;
		}

		public void SetLogger(ILogSink logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// True only when a sink is set and reports itself enabled; every logging wrapper in the
		/// chain depends on this.
		/// </summary>
		public bool LoggerEnabled()
		{
			return _logger != null && _logger.IsEnabled();
		}

		public bool GetValidateChain()
		{
			return _validateChain;
		}

		public void SetValidateChain(bool value)
		{
			_validateChain = value;
		}

		public void SetSuppressErrors(bool value)
		{
			_suppressErrors = value;
		}

		public bool GetSuppressErrors()
		{
			return _suppressErrors;
		}

		public void SetSigningDigest(string value)
		{
			_signingDigest = value;
		}

		public Core.StreamHelper CreateOutputStream(Core.StreamHelper input, bool encrypt, bool compress, bool sign, string headers, bool encode, int digestId)
		{
			// digestId 0 with sign set means "use _digestName", which throws for unrecognized
			// names. encode asks for Base64 output, but only the outermost layer gets encoded;
			// base64 is recomputed per stage for that.
			if (!StringUtil.IsNullOrEmpty(headers))
			{
				Log(_logger, 2, "Input headers: " + headers);
			}
			bool base64 = encode;
			_encrypt = encrypt;
			_compress = compress;
			_sign = sign;
			if (sign && digestId == 0)
			{
				digestId = ParseDigestAlgorithm(_digestName);
			}
			if (LoggerEnabled())
			{
				// Logging wraps the raw input first, so the log shows the content before any
				// change, under the ".input" name.
				input = new SmimeLogStream(input, _logger, InputSuffix, headers);
			}
			// headers must be non-null when transfer decoding is on, since it is lowercased here
			// without a check.
			if (_decodeTransfer)
			{
				if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64"))
				{
					input = new Base64EncodeStream(input);
				}
				else if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable"))
				{
					input = new QuotedPrintableEncoderStream(input);
				}
			}
			// The digest covers the input, with any logging or transfer wrapper, together with its
			// headers.
			_digestStream = new DigestStream(input, headers, digestId);
			Core.StreamHelper output = _digestStream;
			_contentHeaders = "";
			// Compress-first path. CompressStream receives the empty _contentHeaders set just
			// above. This layer is Base64-encoded only when nothing will wrap it: encode with sign
			// true gives base64 false and "binary" in its header.
			if (compress && _compressFirst)
			{
				Log(_logger, 2, "Compression enabled");
				Log(_logger, 1, "Beginning compression");
				output = new CompressStream(output, _contentHeaders, _logger);
				base64 = encode && !sign && !encrypt;
				_contentHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				_contentHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				_contentHeaders = _contentHeaders + "Content-Transfer-Encoding: " + (base64 ? "base64" : "binary") + "\r\n\r\n";
				if (base64)
				{
					output = new Base64EncodeStream(output);
				}
				if (LoggerEnabled())
				{
					output = new SmimeLogStream(output, _logger, CompressSuffix, _contentHeaders);
				}
				// The digest stream is rebuilt over the compressed layer, so signing below reads
				// the compressed data.
				_digestStream = new DigestStream(output, _contentHeaders, digestId);
			}
			if (sign)
			{
				string micAlgorithm = GetMicAlgorithm(digestId);
				// Signed output is Base64-encoded only if it will be the outermost layer: no
				// encryption and no later compression. Encode with compress but not compress-first
				// gives false, because compression still follows.
				base64 = encode && !encrypt && (!compress || _compressFirst);
				Log(_logger, 1, "Beginning signing");
				if (_detachedSignature)
				{
					Log(_logger, 2, "Signature detached");
					// Detached mode yields multipart/signed; its micalg comes from GetMicAlgorithm
					// and is empty for an unknown digestId. These headers carry no transfer
					// encoding, and no Base64 wrapper is added on this path.
					string boundary = GenerateBoundary();
					Log(_logger, 2, "Generated boundary: " + boundary);
					// Any nonzero _signingFlags value turns canonicalization on; _signingDigest is
					// passed as the capabilities value.
					output = new MultipartSignStream(_digestStream, boundary, _includeSignerCert, _signHeaders, _includeBodyHash, _verifyCertificates, digestId, _signers, _validateChain, _suppressErrors, _digestMode);
					((MultipartSignStream)output).SetContentType(_signatureOid);
					((MultipartSignStream)output).SetCanonicalize(_signingFlags != 0);
					((MultipartSignStream)output).SetSmimeCapabilities(_signingDigest);
					_contentHeaders = "MIME-Version: 1.0\r\n";
					_contentHeaders = _contentHeaders + "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + micAlgorithm + "; boundary=\"" + boundary + "\"\r\n\r\n";
				}
				else
				{
					Log(_logger, 2, "Signature non-detached");
					output = new CmsSigningStream(_digestStream, _signHeaders, _includeBodyHash, _verifyCertificates, digestId, _signers, _validateChain, _suppressErrors, _digestMode, _signatureOid, _logger);
					_contentHeaders = "Mime-Version: 1.0\r\n";
					_contentHeaders += "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
					if (base64)
					{
						_contentHeaders += "Content-Transfer-Encoding: base64\r\n";
					}
					_contentHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
					if (base64)
					{
						output = new Base64EncodeStream(output);
					}
				}
				if (LoggerEnabled())
				{
					output = new SmimeLogStream(output, _logger, SignSuffix, _contentHeaders);
				}
			}
			// Compress-after path wraps the signed or plain output, and its CompressStream
			// receives the previous layer's headers. Base64 applies here only when encryption will
			// not follow.
			if (compress && !_compressFirst)
			{
				Log(_logger, 2, "Compression enabled");
				Log(_logger, 1, "Beginning compression");
				output = new CompressStream(output, _contentHeaders, _logger);
				base64 = encode && !encrypt;
				_contentHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				_contentHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				_contentHeaders = _contentHeaders + "Content-Transfer-Encoding: " + (base64 ? "base64" : "binary") + "\r\n\r\n";
				if (base64)
				{
					output = new Base64EncodeStream(output);
				}
				if (LoggerEnabled())
				{
					output = new SmimeLogStream(output, _logger, CompressSuffix, _contentHeaders);
				}
			}
			if (encrypt)
			{
				Log(_logger, 1, "Beginning encryption");
				// The headers of the layer being encrypted are passed in, and the recipient count
				// is taken from the list at this moment.
				output = new CmsEncryptStream(output, _contentHeaders, _recipients, _recipients.Size(), _cipher, _keyLength, _padding, _hashName, _keyIdentifier, _recipientKey, _encryptionFlags, _logger);
				_contentHeaders = "Mime-Version: 1.0\r\n";
				_contentHeaders += "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n";
				// Encrypted output is always outermost, so encode applies to it directly.
				if (encode)
				{
					_contentHeaders += "Content-Transfer-Encoding: base64\r\n";
				}
				_contentHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
				if (encode)
				{
					output = new Base64EncodeStream(output);
				}
				if (LoggerEnabled())
				{
					output = new SmimeLogStream(output, _logger, EncryptSuffix, _contentHeaders);
				}
			}
			return output;
		}

		public byte[] Verify(byte[] data)
		{
			try
			{
				// Hashes data with the algorithm named by _digestName and builds a detached
				// signature from that hash and the configured signers. An unrecognized name throws
				// EngineException uncaught here, and CryptoException is rewrapped as
				// EngineException.
				int digestId = ParseDigestAlgorithm(_digestName);
				return MultipartSignStream.CreateDetachedSignature(HashProvider.ComputeHash(GetMicAlgorithm(digestId), data), _signers, digestId, _signHeaders, _includeBodyHash, _verifyCertificates, _validateChain, _suppressErrors, _digestMode, _signatureOid, _logger, "");
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		private static int ParseDigestAlgorithm(string name)
		{
			int result = 0;
			// Maps a name or dotted OID to the numeric digest id used by the stream classes; names
			// ignore case, OIDs must match exactly. Only the hyphenated SHA-2 spellings match, so
			// "sha256" (unlike "sha-256") throws, as does an empty name.
			if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha1") || name.ToLower(CultureInfo.InvariantCulture).Equals("sha-1") || name.Equals("1.3.14.3.2.26"))
			{
				result = 1;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("md5") || name.Equals("1.2.840.113549.2.5"))
			{
				result = 2;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-256") || name.Equals("2.16.840.1.101.3.4.2.1"))
			{
				result = 4;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-384") || name.Equals("2.16.840.1.101.3.4.2.2"))
			{
				result = 5;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-512") || name.Equals("2.16.840.1.101.3.4.2.3"))
			{
				result = 6;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-224") || name.Equals("2.16.840.1.101.3.4.2.4"))
			{
				result = 3;
			}
			else
			{
				throw new EngineException(ErrorCodes.ErrorCode194, "Unrecognized hash algorithm.");
			}
			return result;
		}

		private static string GetMicAlgorithm(int digestId)
		{
			// Reverse of ParseDigestAlgorithm, giving the micalg spelling; any other id, including
			// 0, yields an empty string.
			string result = "";
			if (digestId == 1)
			{
				result = "sha1";
			}
			else if (digestId == 2)
			{
				result = "md5";
			}
			else if (digestId == 4)
			{
				result = "sha-256";
			}
			else if (digestId == 5)
			{
				result = "sha-384";
			}
			else if (digestId == 6)
			{
				result = "sha-512";
			}
			else if (digestId == 3)
			{
				result = "sha-224";
			}
			return result;
		}

		private string GenerateBoundary()
		{
			// The boundary is "boundary" plus the encoder's text for this object's hash-code
			// bytes. Errors from SetFormat or SetAction are ignored, which leaves the encoder as
			// constructed.
			byte[] seed = StringUtil.IntToBytes(GetHashCode());
			Base64Encoder encoder = new Base64Encoder(null, new object());
			encoder.SetDecodedData(seed);
			try
			{
				encoder.SetFormat(1);
				encoder.SetAction(2);
			}
			catch (EngineException)
			{
			}
			return "boundary" + StringUtil.GetString(encoder.GetEncodedData());
		}

		private static void Log(ILogSink logger, int level, string message)
		{
			// A message passes when the sink's level is at least its level: Detail (2) needs level
			// 2, while Info (1) needs 1 or more. Every message is tagged "INFO".
			if (logger != null && logger.GetLogLevel() >= level && logger.IsEnabled())
			{
				logger.Log(level, message, "INFO");
			}
		}

		/// <summary>
		/// Set by CreateOutputStream; null before the first call and after Reset.
		/// </summary>
		private DigestStream _digestStream;

		private ILogSink _logger;

		private bool _includeSignerCert;

		private bool _compress;

		private bool _encrypt;

		private bool _padding;

		private bool _verifyCertificates;

		private bool _sign;

		private bool _compressFirst;

		private bool _decodeTransfer;

		private bool _suppressErrors;

		private bool _detachedSignature = true;

		private bool _signHeaders = true;

		private bool _includeBodyHash = true;

		private bool _validateChain = true;

		private int _keyLength;

		private int _digestMode;

		private int _encryptionFlags;

		private int _signingFlags;

		private string _hashName = "sha256";

		private string _keyIdentifier = "";

		private string _recipientKey = "";

		private string _signatureOid = "1.2.840.113549.1.7.1";

		private string _signingDigest = "";

		/// <summary>
		/// Headers describing the outermost layer built so far; rewritten by each stage of
		/// CreateOutputStream.
		/// </summary>
		private string _contentHeaders = "";

		private string _cipher = "";

		private string _digestName = "";

		private Core.ObjectList _recipients = new Core.ObjectList();

		private Core.ObjectList _signers = new Core.ObjectList();

		/// <summary>
		/// Suffixes name the log entries for each stage of the chain built by CreateOutputStream.
		/// </summary>
		public const string InputSuffix = ".input";

		public const string EncryptSuffix = ".encrypt";

		public const string CompressSuffix = ".compress";

		public const string SignSuffix = ".sign";

		public const int LevelNone = 0;

		public const int LevelInfo = 1;

		public const int LevelDetail = 2;
	}
}
