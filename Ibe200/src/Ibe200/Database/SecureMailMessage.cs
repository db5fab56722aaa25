/*
 * Performs S/MIME-style encrypt, sign, verify and decrypt work on one message. Input comes from a
 * caller stream, a file or a byte array, and output goes to a stream, a file or an in-memory
 * buffer. Callers set certificates, algorithms and options through setters or ApplyProperty, then
 * call a public operation method; that method goes through RunOperation, which clears the digest,
 * opens the streams, dispatches to a Core method and closes the streams again. When the internal
 * security API is switched off, each Core method hands the work to a lazily created
 * StreamTransform; otherwise it builds an SmimeSession (producing) or SmimeDecoder (consuming)
 * from the current fields and copies the result. Header text moves between ObjectList collections
 * and flat strings through the Format and Parse helpers, and results such as output headers,
 * verified certificates and the digest stay in fields for the caller to read.
 */
using Core;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// The fields below are shared by every operation. RunOperation resets only the digest and
	/// CurrentOperation, so settings and results from one call carry into the next unless
	/// ResetDefaults runs through Initialize or operation 0.
	/// </summary>
	internal class SecureMailMessage : ProcessorBase
	{
		/// <summary>
		/// The Mode values use their own numbering, which differs from the Op values below. For
		/// example, ModeDecrypt is 6, while RunOperation's switch treats 6 as detached
		/// verification.
		/// </summary>
		public const int ModeNone = 0;
		public const int ModeReset = 1;
		public const int ModeEncrypt = 2;
		public const int ModeSign = 3;
		public const int ModeEncryptSign = 4;
		public const int ModeVerify = 5;
		public const int ModeDecrypt = 6;
		/// <summary>
		/// RunOperation switches on these codes. The public Encrypt, Sign and similar methods pass
		/// the same numbers as literals, so a change here has to be matched in those literals.
		/// </summary>
		internal const int OpReset = 0;
		internal const int OpInitialize = 1;
		internal const int OpEncrypt = 2;
		internal const int OpSign = 3;
		internal const int OpEncryptAndSign = 4;
		internal const int OpVerify = 5;
		internal const int OpVerifyDetached = 6;
		internal const int OpDecrypt = 7;
		internal const int OpExportCertificates = 8;
		internal const int OpSignDetached = 9;
		public const int EncodingNone = 0;
		public const int EncodingBase64 = 1;
		/// <summary>
		/// These are candidate values for recipientInfoType and signerInfoType. ApplyProperty
		/// stores whatever integer it is given and does not check it against these.
		/// </summary>
		public const int InfoTypeIssuerSerial = 0;
		public const int InfoTypeSubjectKeyId = 1;
		/// <summary>
		/// RunOperation sets this for the length of an operation and returns it to 0 after success.
		/// OpenStreams and CloseStreams read it to skip the StreamTransform hooks and the output
		/// capture for operation 8.
		/// </summary>
		protected internal int CurrentOperation;
		/// <summary>
		/// SetContentEncryptionAlgorithm derives this from the cipher name; it is 0 when the name
		/// carries no size.
		/// </summary>
		protected internal int KeySize;
		protected internal bool SkipBase64Encoding;
		protected internal int HashAlgorithmId;
		/// <summary>
		/// These are true when OpenStreams created the active stream itself (file or memory) rather
		/// than taking InputStream or OutputStream. CloseStreams and the error path in RunOperation
		/// close only owned streams, unless the close-after-process options extend closing to
		/// caller streams.
		/// </summary>
		protected internal bool OwnsInputStream;
		protected internal bool OwnsOutputStream;
		protected internal bool ApplyContentHeaders;
		protected internal bool AddSignerCerts;
		protected internal bool IncludeSignerCertChain;
		protected internal bool IncludeHeaders;
		protected internal bool UseOaep;
		protected internal bool UsePss;
		protected internal bool RequireOaep;
		protected internal bool RequirePss;
		private bool useAlgorithmOids;
		private bool verifyCertChain;
		private bool normalizeMic;
		private bool decodeInputTransfer;
		private int signerInfoType;
		private int recipientInfoType;
		/// <summary>
		/// These are caller-supplied streams. When one is null, OpenStreams falls back to the file
		/// name and then to the byte array.
		/// </summary>
		protected internal StreamHelper InputStream;
		protected internal StreamHelper OutputStream;
		protected internal RequestContextBase HashingStream;
		/// <summary>
		/// SignerCertificate also serves as the recipient certificate handed to the decoders in
		/// VerifyCore, DecryptCore and VerifySignatureCore. RecipientCertificate is overwritten
		/// with the verifier certificate by the detached-verify, decrypt and signature-verify
		/// paths.
		/// </summary>
		protected internal CertificateHandle SignerCertificate;
		protected internal CertificateHandle RecipientCertificate;
		protected internal CertificateHandle TrustedCertificate;
		protected internal CertificateHandle DecryptionCertificate;
		/// <summary>
		/// GetStreamTransform creates this on first use; it is typed as object and cast back on
		/// each access.
		/// </summary>
		private object streamTransform;
		private IBasicEvents events;
		private string inputFileName;
		private byte[] inputBytes;
		private string outputFileName;
		private byte[] outputBytes;
		/// <summary>
		/// These are the streams actually used during one operation. DetectMimeSignature may
		/// replace activeInput with a read-ahead wrapper, and CloseStreams sets both to null after
		/// closing them.
		/// </summary>
		private StreamHelper activeInput;
		private StreamHelper activeOutput;
		/// <summary>
		/// These flags make CloseStreams also close caller-supplied streams at the end of a
		/// successful operation.
		/// </summary>
		private bool closeInputStreamAfterProcess;
		private bool closeOutputStreamAfterProcess;
		protected internal bool ApplyBase64Encoding = true;
		protected internal bool SignatureTimestampEnabled = true;
		protected internal bool IncludeInternalHeaders = true;
		protected internal bool ParseInternalHeaders = true;
		protected internal bool UseRandomFilling = true;
		protected internal bool WrapDigestInfo = true;
		private bool overwrite = true;
		private string oaepRsaHashAlgorithm = "sha256";
		private string oaepMgf1HashAlgorithm = "";
		private string oaepParams = "";
		protected internal ObjectList InputContentHeaders = new ObjectList();
		protected internal ObjectList OutputContentHeaders = new ObjectList();
		protected internal string InputContentType = "";
		protected internal string InputContentTransferEncoding = "";
		/// <summary>
		/// VerifyCore and DecryptCore pass this to the decoder's SetTransferDecoding.
		/// </summary>
		private bool processTransferEncodingForResult = true;
		protected internal ObjectList EncryptionCertificates = new ObjectList();
		protected internal ObjectList VerifiedCertificates = new ObjectList();
		protected internal string SignatureAlgorithm = "";
		protected internal string ContentDescription = "";
		protected internal string RecipientCertificateText = "";
		protected internal string EncryptionAlgorithmOid = "";
		protected internal string DigestAlgorithm = "";
		/// <summary>
		/// This is the header block handed to the session as the inner MIME headers. PrepareHeaders
		/// regenerates it on every encrypt or sign through the internal path.
		/// </summary>
		protected internal string MimeHeaderText = "";
		protected internal string CspName = "";
		protected internal string RecipientCertificateBase64 = "";
		protected internal string RecipientCertificateFile = "";
		protected internal string SmimeCapabilities = "";
		protected internal string SignatureScheme = "";
		protected internal string EncryptionPaddingScheme = "";
		/// <summary>
		/// RunOperation clears this at the start of each operation. ComputeDigest,
		/// VerifyDetachedSignature or VerifySignatureCore fill it.
		/// </summary>
		protected internal byte[] DigestValue = ProcessorBase.EmptyBytes;
		protected internal ObjectList ExtraCertificates = new ObjectList();
		/// <summary>
		/// Maps the attribute OIDs added in the constructor to their short names. ResetDefaults
		/// does not clear it, so the entries survive Initialize.
		/// </summary>
		protected internal Hashtable OidNames = new Hashtable();
		/// <summary>
		/// This is non-null only while VerifyDetachedCore runs, which lets SetRecipientCertificate
		/// push a new certificate list into the decoder in progress.
		/// </summary>
		private SmimeDecoder activeVerifier;
		/// <summary>
		/// An events argument of any other type is ignored, leaving events null so that ReportError
		/// does nothing. HashingStream is created before ResetDefaults runs.
		/// </summary>
		public SecureMailMessage(object events, object owner) : base(owner)
		{
			if (events is IBasicEvents) {
				this.events = (IBasicEvents) events;
			}
			HashingStream = new RequestContextBase(null, owner);
			ResetDefaults();
			HashtableHelper.Put(OidNames, "1.2.840.113549.1.9.1", "E");
			HashtableHelper.Put(OidNames, "2.5.4.3", "CN");
			HashtableHelper.Put(OidNames, "2.5.4.6", "C");
			HashtableHelper.Put(OidNames, "2.5.4.7", "L");
			HashtableHelper.Put(OidNames, "2.5.4.8", "S");
			HashtableHelper.Put(OidNames, "2.5.4.9", "STREET");
			HashtableHelper.Put(OidNames, "2.5.4.10", "O");
			HashtableHelper.Put(OidNames, "2.5.4.11", "OU");
			HashtableHelper.Put(OidNames, "2.5.4.12", "T");
			HashtableHelper.Put(OidNames, "2.5.4.17", "PostalCode");
		}
		/// <summary>
		/// Queries and sets share one path, so a non-query item passed here also changes state and
		/// returns an empty string.
		/// </summary>
		public string GetProperty(ConfigItem item)
		{
			return ApplyProperty(item);
		}
		/// <summary>
		/// Each recognized name follows one pattern: a query returns the current value as text
		/// (bool.ToString gives True or False), and a set stores the parsed value and returns an
		/// empty string. Unmatched names, and query-only or set-only names used the other way, fall
		/// through to base.ApplyProperty at the end.
		/// </summary>
		protected internal override string ApplyProperty(ConfigItem item)
		{
			if (item.Is("GenerateSignatureTimestamp")) {
				// The timestamp option exists only for the internal security API, so both get and
				// set throw ErrorCode204 when the Crypto API is selected.
				if (!IsInternalSecurityApi()) {
					throw new EngineException(ErrorCodes.ErrorCode204, "Generating timestamps is not configurable when using the Crypto API.");
				}
				if (!item.IsQuery()) {
					SignatureTimestampEnabled = item.GetBool();
					return "";
				}
				return SignatureTimestampEnabled.ToString();
			}
			if (item.Is("IncludeHeaders")) {
				if (!item.IsQuery()) {
					IncludeHeaders = item.GetBool();
					return "";
				}
				return IncludeHeaders.ToString();
			}
			if (item.Is("UseRandomFilling")) {
				if (!item.IsQuery()) {
					UseRandomFilling = item.GetBool();
					return "";
				}
				return UseRandomFilling.ToString();
			}
			if (item.Is("RecipientCert")) {
				if (!item.IsQuery()) {
					RecipientCertificateBase64 = item.GetValue();
					return "";
				}
				return RecipientCertificateBase64;
			}
			if (item.Is("RecipientCertFile")) {
				if (!item.IsQuery()) {
					RecipientCertificateFile = item.GetValue();
					return "";
				}
				return RecipientCertificateFile;
			}
			// Keeps SkipBase64Encoding as the inverse of ApplyBase64Encoding.
			// SetApplyBase64Encoding and SetSkipBase64Encoding each change only one of the pair.
			if (item.Is("ApplyB64Encoding")) {
				if (!item.IsQuery()) {
					ApplyBase64Encoding = item.GetBool();
					SkipBase64Encoding = !ApplyBase64Encoding;
					return "";
				}
				return ApplyBase64Encoding.ToString();
			}
			if (item.Is("ParseInternalHeaders")) {
				if (!item.IsQuery()) {
					ParseInternalHeaders = item.GetBool();
					return "";
				}
				return ParseInternalHeaders.ToString();
			}
			if (item.Is("IncludeInternalHeaders")) {
				if (!item.IsQuery()) {
					IncludeInternalHeaders = item.GetBool();
					return "";
				}
				return IncludeInternalHeaders.ToString();
			}
			if (item.Is("InputMessageSigned") && item.IsQuery()) {
				return IsInputSignedContent().ToString();
			}
			if (item.Is("InputMessageEncrypted") && item.IsQuery()) {
				return IsInputEncryptedContent().ToString();
			}
			if (item.Is("useOAEP")) {
				if (!item.IsQuery()) {
					UseOaep = item.GetBool();
					return "";
				}
				return UseOaep.ToString();
			}
			// For the three OAEP names, a set has no return of its own. After storing the value,
			// control reaches base.ApplyProperty at the end of the method, and that result is
			// returned.
			if (item.Is("OAEPRSAHashAlgorithm")) {
				if (item.IsQuery()) {
					return GetOaepRsaHashAlgorithm();
				}
				SetOaepRsaHashAlgorithm(item.GetValue());
			} else if (item.Is("OAEPMGF1HashAlgorithm")) {
				if (item.IsQuery()) {
					return GetOaepMgf1HashAlgorithm();
				}
				SetOaepMgf1HashAlgorithm(item.GetValue());
			} else if (item.Is("OAEPParams")) {
				if (item.IsQuery()) {
					return GetOaepParams();
				}
				SetOaepParams(item.GetValue());
			} else {
				if (item.Is("NormalizeMIC")) {
					if (item.IsQuery()) {
						return normalizeMic.ToString();
					}
					normalizeMic = item.GetBool();
					return "";
				}
				if (item.Is("UsePSS")) {
					if (!item.IsQuery()) {
						UsePss = item.GetBool();
						return "";
					}
					return UsePss.ToString();
				}
				if (item.Is("RequireOAEP")) {
					if (!item.IsQuery()) {
						RequireOaep = item.GetBool();
						return "";
					}
					return RequireOaep.ToString();
				}
				if (item.Is("RequirePSS")) {
					if (!item.IsQuery()) {
						RequirePss = item.GetBool();
						return "";
					}
					return RequirePss.ToString();
				}
				if (item.Is("WrapDigestInfo")) {
					if (item.IsQuery()) {
						return GetWrapDigestInfo().ToString();
					}
					SetWrapDigestInfo(item.GetBool());
					return "";
				}
				if (item.Is("CloseInputStreamAfterProcess")) {
					if (item.IsQuery()) {
						return closeInputStreamAfterProcess.ToString();
					}
					closeInputStreamAfterProcess = item.GetBool();
					return "";
				}
				if (item.Is("CloseOutputStreamAfterProcess")) {
					if (item.IsQuery()) {
						return closeOutputStreamAfterProcess.ToString();
					}
					closeOutputStreamAfterProcess = item.GetBool();
					return "";
				}
				if (item.Is("SMIMECapabilities")) {
					if (item.IsQuery()) {
						return SmimeCapabilities;
					}
					SmimeCapabilities = item.GetRawValue();
					return "";
				}
				// SignatureScheme is filled by VerifyDetachedSignature and EncryptionPaddingScheme
				// by VerifyCore. Setting either falls through to the base class.
				if (item.Is("SignatureScheme") && item.IsQuery()) {
					return SignatureScheme;
				}
				if (item.Is("EncryptionPaddingScheme") && item.IsQuery()) {
					return EncryptionPaddingScheme;
				}
				if (item.Is("InputContentType")) {
					if (item.IsQuery()) {
						return InputContentType;
					}
					InputContentType = item.GetValue();
					return "";
				}
				if (item.Is("InputContentTransferEncoding")) {
					if (item.IsQuery()) {
						return InputContentTransferEncoding;
					}
					InputContentTransferEncoding = item.GetValue();
					return "";
				}
				// string.Concat on an int yields its decimal text; for example, 1 gives "1".
				if (item.Is("RecipientInfoType")) {
					if (item.IsQuery()) {
						return string.Concat(recipientInfoType);
					}
					recipientInfoType = item.GetInt();
					return "";
				}
				if (item.Is("SignerInfoType")) {
					if (item.IsQuery()) {
						return string.Concat(signerInfoType);
					}
					signerInfoType = item.GetInt();
					return "";
				}
				if (item.Is("UseAlgorithmOIDS")) {
					if (item.IsQuery()) {
						return useAlgorithmOids.ToString();
					}
					useAlgorithmOids = item.GetBool();
					return "";
				}
				if (item.Is("VerifyCertChain")) {
					if (item.IsQuery()) {
						return verifyCertChain.ToString();
					}
					verifyCertChain = item.GetBool();
					return "";
				}
				// The raw value must hold two comma-separated encoded parts, content first and
				// signature second. Any other count, such as three parts, throws code 0 before
				// anything is decoded.
				if (item.Is("VerifyMessageSignature") && !item.IsQuery()) {
					string[] parts = StringUtil.Split(item.GetRawValue(), ",", true);
					if (parts.Length != 2) {
						throw new EngineException(0, "Invalid input parameters.");
					}
					byte[] content = StringUtil.DecodeBytes(parts[0]);
					byte[] signature = StringUtil.DecodeBytes(parts[1]);
					VerifyDetachedSignature(content, signature);
					return "";
				}
				// This is handled as a set, not a query. The value is the encoded signed message,
				// and the newline-separated thumbprints of its embedded certificates are returned.
				if (item.Is("SignerCertsThumbprint") && !item.IsQuery()) {
					byte[] data = StringUtil.DecodeBytes(item.GetRawValue());
					return GetSignerCertificateThumbprints(data);
				}
				if (item.Is("ProcessTransferEncodingForResult")) {
					if (item.IsQuery()) {
						return processTransferEncodingForResult.ToString();
					}
					processTransferEncodingForResult = item.GetBool();
					return "";
				}
				// The setting lives on the ErrorCodes type rather than on this instance.
				if (item.Is("UseNewErrorCodes")) {
					if (item.IsQuery()) {
						return ErrorCodes.IsOffsetEnabled().ToString();
					}
					ErrorCodes.SetOffsetEnabled(item.GetBool());
					return "";
				}
				// UseCryptoAPI and UseInternalSecurityAPI are two views of one switch. Setting
				// UseCryptoAPI to True selects the path on which UsesCryptoApi returns true.
				if (item.Is("UseCryptoAPI")) {
					if (!item.IsQuery()) {
						SetInternalSecurityApi(!item.GetBool());
						return "";
					}
					return (!IsInternalSecurityApi()).ToString();
				}
				// The CSP name can be read or written only when the Crypto API is selected;
				// otherwise ErrorCode204 is thrown.
				if (item.Is("CSP")) {
					if (IsInternalSecurityApi()) {
						throw new EngineException(ErrorCodes.ErrorCode204, "Getting the CSP is not available when not using the Crypto API.");
					}
					if (!item.IsQuery()) {
						SetCspName(item.GetRawValue());
						return "";
					}
					return GetCspName();
				}
				if (item.Is("UseInternalSecurityAPI")) {
					if (!item.IsQuery()) {
						SetInternalSecurityApi(item.GetBool());
						return "";
					}
					return IsInternalSecurityApi().ToString();
				}
				// A set is delegated to the base class, while a query reads FipsCompliant
				// directly.
				if (item.Is("UseFIPSCompliantAPI")) {
					if (!item.IsQuery()) {
						return base.ApplyProperty(item);
					}
					return FipsCompliant.ToString();
				}
			}
			return base.ApplyProperty(item);
		}
		public void SetInputStream(StreamHelper stream)
		{
			InputStream = stream;
		}
		public void SetOutputStream(StreamHelper stream)
		{
			OutputStream = stream;
		}
		/// <summary>
		/// Appends, so repeated calls build up the recipient list; ResetDefaults clears it.
		/// </summary>
		public void AddEncryptionCertificate(byte[] encoded)
		{
			CertificateHandle certificate = new CertificateHandle(encoded);
			EncryptionCertificates.Add(certificate);
		}
		/// <summary>
		/// Encrypt through Initialize are thin wrappers whose literals match the Op constants. All
		/// of them go through RunOperation's stream handling.
		/// </summary>
		public void Encrypt()
		{
			RunOperation(2);
		}
		public void Sign()
		{
			RunOperation(3);
		}
		public void EncryptAndSign()
		{
			RunOperation(4);
		}
		public void Verify()
		{
			RunOperation(5);
		}
		public void VerifyDetached()
		{
			RunOperation(6);
		}
		public void Decrypt()
		{
			RunOperation(7);
		}
		public void Initialize()
		{
			RunOperation(1);
		}
		public void SetHashAlgorithm(int algorithm)
		{
			HashAlgorithmId = algorithm;
		}
		/// <summary>
		/// A null certificate is accepted and clears the signer. A certificate from a SecurityKey
		/// store throws ErrorCodeUnsupported.
		/// </summary>
		public void SetSignerCertificate(CertificateHandle certificate)
		{
			if (certificate != null && certificate.IsSecurityKeyStore()) {
				throw new EngineException(ErrorCodeUnsupported, "The SecurityKey store type is not supported for this operation.");
			}
			SignerCertificate = certificate;
		}
		public CertificateHandle GetSignerCertificate()
		{
			return SignerCertificate;
		}
		public void SetDecryptionCertificate(CertificateHandle certificate)
		{
			DecryptionCertificate = certificate;
		}
		public CertificateHandle GetDecryptionCertificate()
		{
			return DecryptionCertificate;
		}
		public void SetTrustedCertificate(CertificateHandle certificate)
		{
			TrustedCertificate = certificate;
		}
		/// <summary>
		/// During VerifyDetachedCore (the only place activeVerifier is set), the running decoder's
		/// certificate list is rebuilt from ExtraCertificates plus the new certificate.
		/// </summary>
		public void SetRecipientCertificate(CertificateHandle certificate)
		{
			RecipientCertificate = certificate;
			if (activeVerifier != null) {
				activeVerifier.SetCertificates(GetVerificationCertificates());
			}
		}
		public CertificateHandle GetRecipientCertificate()
		{
			return RecipientCertificate;
		}
		/// <summary>
		/// Returns the live list, so changes the caller makes show up in the next
		/// GetVerificationCertificates call.
		/// </summary>
		public ObjectList GetExtraCertificates()
		{
			return ExtraCertificates;
		}
		public void SetSkipBase64Encoding(bool value)
		{
			SkipBase64Encoding = value;
		}
		public bool GetSkipBase64Encoding()
		{
			return SkipBase64Encoding;
		}
		public void SetApplyContentHeaders(bool value)
		{
			ApplyContentHeaders = value;
		}
		public bool GetApplyContentHeaders()
		{
			return ApplyContentHeaders;
		}
		public void SetWrapDigestInfo(bool value)
		{
			WrapDigestInfo = value;
		}
		public bool GetWrapDigestInfo()
		{
			return WrapDigestInfo;
		}
		/// <summary>
		/// KeySize is derived from the upper-cased, normalized name before OidMap turns the name
		/// into an OID. The RC2-CBC and AES-128-CBC identifiers then get 128 bits when no size was
		/// found. For example, "aescbc192" becomes "AESCBC192" (if normalizing keeps it) and sets
		/// KeySize to 192. The ResetDefaults value "3DES" matches no name, so KeySize stays 0.
		/// </summary>
		public void SetContentEncryptionAlgorithm(string algorithm)
		{
			algorithm = algorithm.ToUpper(CultureInfo.InvariantCulture);
			EncryptionAlgorithmOid = StringUtil.Normalize(algorithm);
			if (EncryptionAlgorithmOid.Equals("RC2CBC40")) {
				KeySize = 40;
			} else if (EncryptionAlgorithmOid.Equals("RC2CBC64")) {
				KeySize = 64;
			} else if (EncryptionAlgorithmOid.Equals("RC2CBC128")) {
				KeySize = 128;
			} else if (EncryptionAlgorithmOid.Equals("AESCBC128")) {
				KeySize = 128;
			} else if (EncryptionAlgorithmOid.Equals("AESCBC192")) {
				KeySize = 192;
			} else if (EncryptionAlgorithmOid.Equals("AESCBC256")) {
				KeySize = 256;
			} else {
				KeySize = 0;
			}
			// Replaces the name with its OID, so GetContentEncryptionAlgorithm returns the OID
			// form rather than the name that was set.
			EncryptionAlgorithmOid = OidMap.ToOid(EncryptionAlgorithmOid);
			if (EncryptionAlgorithmOid.Equals("1.2.840.113549.3.2") || EncryptionAlgorithmOid.Equals("2.16.840.1.101.3.4.1.2")) {
				if (KeySize == 0) {
					KeySize = 128;
				}
			}
		}
		public string GetContentEncryptionAlgorithm()
		{
			return EncryptionAlgorithmOid;
		}
		public void SetAddSignerCerts(bool value)
		{
			AddSignerCerts = value;
		}
		public bool GetAddSignerCerts()
		{
			return AddSignerCerts;
		}
		public void SetMimeHeaderText(string text)
		{
			MimeHeaderText = StringUtil.Normalize(text);
		}
		public string GetMimeHeaderText()
		{
			return MimeHeaderText;
		}
		public void SetIncludeSignerCertChain(bool value)
		{
			IncludeSignerCertChain = value;
		}
		public bool GetIncludeSignerCertChain()
		{
			return IncludeSignerCertChain;
		}
		public void SetIncludeHeaders(bool value)
		{
			IncludeHeaders = value;
		}
		public bool GetIncludeHeaders()
		{
			return IncludeHeaders;
		}
		public void SetAllowOverwrite(bool value)
		{
			overwrite = value;
		}
		public bool GetAllowOverwrite()
		{
			return overwrite;
		}
		public ObjectList GetInputContentHeaders()
		{
			return InputContentHeaders;
		}
		/// <summary>
		/// Uses the compact form, in which keyless entries become lines starting with a space.
		/// </summary>
		public string GetInputContentHeadersText()
		{
			return FormatHeaderListCompact(InputContentHeaders);
		}
		public void SetInputContentHeaders(ObjectList headers)
		{
			InputContentHeaders = headers;
		}
		/// <summary>
		/// Parses into the current InputContentHeaders object; ReadHeaders also uses this.
		/// </summary>
		public void ParseInputContentHeaders(string text)
		{
			HeaderEncoder2.ParseInto(InputContentHeaders, text);
		}
		public ObjectList GetOutputContentHeaders()
		{
			return OutputContentHeaders;
		}
		/// <summary>
		/// Builds one line per entry: a keyed entry gives "Key: value" and a keyless entry gives "
		/// value", with a leading space. For example, (Content-Type, text/plain) and ("",
		/// charset=us-ascii) give "Content-Type: text/plain" + Newline + " charset=us-ascii" +
		/// Newline. An empty list gives "". Every entry must be a KeyValueText, or the cast throws.
		/// </summary>
		public string FormatHeaderListCompact(ObjectList headers)
		{
			string result = "";
			for (int i = 0; i < headers.Size(); i++) {
				if (((KeyValueText) headers.Get(i)).GetKey().Length > 0) {
					result = result + ((KeyValueText) headers.Get(i)).GetKey() + ":";
				}
				result = result + " " + ((KeyValueText) headers.Get(i)).GetValue() + Newline;
			}
			return result;
		}
		public void SetOutputContentHeaders(ObjectList headers)
		{
			OutputContentHeaders = headers;
		}
		public void SetOutputHeadersFromText(string text)
		{
			HeaderEncoder2.ParseInto(OutputContentHeaders, text);
		}
		public string GetOutputHeadersText()
		{
			return FormatHeaderListCompact(OutputContentHeaders);
		}
		/// <summary>
		/// Searches the lowercased header text for any of three markers anywhere, values included.
		/// A multipart/signed header whose protocol parameter names application/pkcs7-signature
		/// therefore also matches.
		/// </summary>
		public bool IsOutputSignedContent()
		{
			string text = FormatHeaderListCompact(OutputContentHeaders).ToLower(CultureInfo.InvariantCulture);
			if (text.IndexOf("application/pkcs7-signature", StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("application/x-pkcs7-signature", StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("signed-data", StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only the enveloped-data marker counts here.
		/// </summary>
		public bool IsOutputEnvelopedData()
		{
			if (FormatHeaderListCompact(OutputContentHeaders).ToLower(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture).IndexOf("enveloped-data", StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Applies the same test as IsOutputSignedContent to the input headers. An
		/// application/pkcs7-mime header with smime-type=signed-data makes both this and
		/// IsInputEncryptedContent return true.
		/// </summary>
		public bool IsInputSignedContent()
		{
			string text = FormatHeaderListCompact(InputContentHeaders).ToLower(CultureInfo.InvariantCulture);
			if (text.IndexOf("application/pkcs7-signature", StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("application/x-pkcs7-signature", StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("signed-data", StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Any pkcs7-mime type counts regardless of smime-type, and only header text is examined,
		/// never the body.
		/// </summary>
		public bool IsInputEncryptedContent()
		{
			string text = FormatHeaderListCompact(InputContentHeaders).ToLower(CultureInfo.InvariantCulture);
			if (text.IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.IndexOf("application/x-pkcs7-mime", StringComparison.Ordinal) != -1) {
				return true;
			}
			if (text.ToLower(CultureInfo.InvariantCulture).IndexOf("enveloped-data", StringComparison.Ordinal) != -1) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Replaces the list object, so later AddEncryptionCertificate calls append to the caller's
		/// list.
		/// </summary>
		public void SetEncryptionCertificates(ObjectList certificates)
		{
			EncryptionCertificates = certificates;
		}
		public ObjectList GetEncryptionCertificates()
		{
			return EncryptionCertificates;
		}
		public ObjectList GetVerifiedCertificates()
		{
			return VerifiedCertificates;
		}
		public string GetDigestAlgorithm()
		{
			return DigestAlgorithm;
		}
		/// <summary>
		/// Upper-cases and normalizes the name, then stores its OID. The ResetDefaults value
		/// "SHA256" is therefore kept as whatever OidMap returns for it, and GetDigestAlgorithm
		/// yields that text.
		/// </summary>
		public void SetDigestAlgorithm(string algorithm)
		{
			algorithm = algorithm.ToUpper(CultureInfo.InvariantCulture);
			DigestAlgorithm = OidMap.ToOid(StringUtil.Normalize(algorithm));
		}
		public string GetSignatureAlgorithm()
		{
			return SignatureAlgorithm;
		}
		public void SetSignatureAlgorithm(string algorithm)
		{
			SignatureAlgorithm = algorithm;
		}
		public string GetContentDescription()
		{
			return ContentDescription;
		}
		public void SetContentDescription(string description)
		{
			ContentDescription = description;
		}
		public string GetRecipientCertificateText()
		{
			return RecipientCertificateText;
		}
		public void SetRecipientCertificateText(string text)
		{
			RecipientCertificateText = text;
		}
		/// <summary>
		/// Encodes DigestValue through StringUtil.Encode with the flag set to false. Any exception
		/// becomes a null result, so callers must handle null.
		/// </summary>
		public byte[] GetDigestBytes()
		{
			try {
				return StringUtil.Encode(DigestValue, false);
			} catch (Exception) {
				return null;
			}
		}
		public bool GetApplyBase64Encoding()
		{
			return ApplyBase64Encoding;
		}
		public void SetApplyBase64Encoding(bool value)
		{
			ApplyBase64Encoding = value;
		}
		/// <summary>
		/// Forwards to HashingStream, the request context created in the constructor.
		/// </summary>
		public void SetHashingEnabled(bool value)
		{
			HashingStream.SetEnabled(value);
		}
		protected internal string GetCspName()
		{
			return CspName;
		}
		protected internal void SetCspName(string name)
		{
			CspName = name;
		}
		/// <summary>
		/// Works like FormatHeaderListCompact, except that keyless entries get no leading space:
		/// (Content-Type, text/plain) and ("", x) give "Content-Type: text/plain" + Newline + "x" +
		/// Newline. PrepareHeaders builds MimeHeaderText in this form, and DecryptCore,
		/// WriteCertificates and VerifySignatureCore hand it to their decoders.
		/// </summary>
		public string FormatHeaderList(ObjectList headers)
		{
			string result = "";
			for (int i = 0; i < headers.Size(); i++) {
				KeyValueText header = (KeyValueText) headers.Get(i);
				if (header.GetKey().Length > 0) {
					result = result + header.GetKey() + ": ";
				}
				result = result + header.GetValue() + Newline;
			}
			return result;
		}
		public string GetOutputHeaderText()
		{
			return FormatHeaderList(OutputContentHeaders);
		}
		public bool GetUsePss()
		{
			return UsePss;
		}
		public void SetUsePss(bool value)
		{
			UsePss = value;
		}
		public bool GetUseOaep()
		{
			return UseOaep;
		}
		public void SetUseOaep(bool value)
		{
			UseOaep = value;
		}
		public void SetOaepRsaHashAlgorithm(string algorithm)
		{
			oaepRsaHashAlgorithm = algorithm;
		}
		public string GetOaepRsaHashAlgorithm()
		{
			return oaepRsaHashAlgorithm;
		}
		public string GetOaepMgf1HashAlgorithm()
		{
			return oaepMgf1HashAlgorithm;
		}
		public void SetOaepMgf1HashAlgorithm(string algorithm)
		{
			oaepMgf1HashAlgorithm = algorithm;
		}
		public void SetOaepParams(string value)
		{
			oaepParams = value;
		}
		public string GetOaepParams()
		{
			return oaepParams;
		}
		/// <summary>
		/// Creates one StreamTransform per instance on first use, so OnBegin, the operation call
		/// and OnEnd all reach the same object.
		/// </summary>
		private StreamTransform GetStreamTransform()
		{
			if (streamTransform == null) {
				streamTransform = new StreamTransform(this);
			}
			return (StreamTransform) streamTransform;
		}
		/// <summary>
		/// Maps HashAlgorithmId to a hash name; for example, 4 gives "sha-256". A value of 0, or
		/// any value outside 1 to 6, returns without touching DigestValue. SignCore and
		/// EncryptAndSignCore set HashAlgorithmId to 0, so after them this does nothing until
		/// SetHashAlgorithm is called again.
		/// </summary>
		protected internal void ComputeDigest(byte[] data)
		{
			string algorithm = "";
			if (HashAlgorithmId == 2) {
				algorithm = "md5";
			} else if (HashAlgorithmId == 1) {
				algorithm = "sha1";
			} else if (HashAlgorithmId == 4) {
				algorithm = "sha-256";
			} else if (HashAlgorithmId == 5) {
				algorithm = "sha-384";
			} else if (HashAlgorithmId == 6) {
				algorithm = "sha-512";
			} else if (HashAlgorithmId == 3) {
				algorithm = "sha-224";
			} else {
				return;
			}
			try {
				DigestValue = HashProvider.Compute(algorithm, data);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
		}
		internal void ClearDigest()
		{
			DigestValue = ProcessorBase.EmptyBytes;
		}
		/// <summary>
		/// Restores the per-message defaults. Signer, decryption and trusted certificates, the OAEP
		/// and PSS flags, ExtraCertificates and the caller stream fields are not touched and keep
		/// their values. SetInternalSecurityApi(true) selects the SmimeSession and SmimeDecoder
		/// path. The cipher and digest go through their setters, so KeySize and the OID fields are
		/// recomputed.
		/// </summary>
		public void ResetDefaults()
		{
			CurrentOperation = 0;
			AddSignerCerts = true;
			ApplyContentHeaders = true;
			inputBytes = ProcessorBase.EmptyBytes;
			outputBytes = ProcessorBase.EmptyBytes;
			InputContentHeaders.Clear();
			OutputContentHeaders.Clear();
			EncryptionCertificates.Clear();
			SetInternalSecurityApi(true);
			SetContentEncryptionAlgorithm("3DES");
			SetDigestAlgorithm("SHA256");
			MimeHeaderText = "Content-Type: text/plain\r\n";
			inputFileName = "";
			outputFileName = "";
			closeInputStreamAfterProcess = false;
			closeOutputStreamAfterProcess = false;
			UseRandomFilling = true;
			InputContentType = "";
			InputContentTransferEncoding = "";
			RecipientCertificate = null;
			overwrite = true;
			IncludeHeaders = false;
		}
		/// <summary>
		/// For example, Sign calls this with 3: the digest is cleared, CurrentOperation becomes 3,
		/// OpenStreams resolves input and output, and SignCore runs. On success, CloseStreams
		/// captures outputBytes before CurrentOperation returns to 0. An unlisted code opens and
		/// closes the streams and does nothing else.
		/// </summary>
		internal void RunOperation(int operation)
		{
			ClearDigest();
			CurrentOperation = operation;
			if (operation != 0 && operation != 1) {
				OpenStreams();
			}
			try {
				switch (operation) {
					case 0:
					case 1:
						// Returns before CloseStreams, matching the skipped OpenStreams;
						// ResetDefaults itself sets CurrentOperation back to 0.
						ResetDefaults();
						return;
					case 2:
						EncryptCore();
						break;
					case 3:
						SignCore();
						break;
					case 4:
						EncryptAndSignCore();
						break;
					case 5:
						VerifyCore();
						break;
					case 6:
						VerifyDetachedCore();
						break;
					case 7:
						DecryptCore();
						break;
					case 8:
						WriteCertificates();
						break;
					case 9:
						WriteSignedDetached();
						break;
				}
			} catch (EngineException ex) {
				// On the Crypto API path, the transform is ended instead of the streams being
				// closed.
				if (UsesCryptoApi()) {
					GetStreamTransform().OnEnd();
				} else {
					try {
						if (OwnsInputStream) {
							activeInput.Close();
							activeInput = null;
						}
						if (OwnsOutputStream) {
							activeOutput.Close();
							activeOutput = null;
						}
					} catch (Exception) {
					}
				}
				throw ex;
			}
			CloseStreams();
			CurrentOperation = 0;
		}
		public void ExportCertificates()
		{
			RunOperation(8);
		}
		public void SignDetached()
		{
			RunOperation(9);
		}
		/// <summary>
		/// Operation 8 hands the input headers and stream to an EnvelopedDataDecoder. The decoder
		/// is not given activeOutput, and CloseStreams skips output capture for this code.
		/// </summary>
		public void WriteCertificates()
		{
			EnvelopedDataDecoder decoder = new EnvelopedDataDecoder(events);
			decoder.SetUseRawIdentifiers(useAlgorithmOids);
			decoder.DecryptStream(FormatHeaderList(InputContentHeaders), activeInput);
		}
		/// <summary>
		/// Operation 9 reads leading headers when IncludeHeaders is set or the input starts with a
		/// header block. It then runs a strict SmimeDecoder with signature detection on, writing to
		/// activeOutput.
		/// </summary>
		public void WriteSignedDetached()
		{
			if (IncludeHeaders || DetectMimeSignature()) {
				ReadHeaders();
			}
			SmimeDecoder decoder = new SmimeDecoder(events, CertStore, activeOutput);
			decoder.SetSignatureDetected(true);
			decoder.SetStrictVerification(true);
			decoder.ProcessMessage(GetInputContentHeadersText(), activeInput);
		}
		/// <summary>
		/// On the internal path the order matters: PrepareHeaders builds MimeHeaderText before the
		/// session stream is created, and CheckEncryptionCertificates throws ErrorCode199 before
		/// any output is produced. The session's content headers then go either into the output
		/// ahead of the body (IncludeHeaders) or into OutputContentHeaders. Finally the encrypted
		/// stream is copied in 64 KiB chunks until Read returns 0.
		/// </summary>
		public void EncryptCore()
		{
			if (UsesCryptoApi()) {
				GetStreamTransform().Initialize(activeInput, activeOutput, InputContentHeaders, OutputContentHeaders);
				return;
			}
			PrepareHeaders(2);
			CheckEncryptionCertificates();
			SmimeSession session = new SmimeSession(CertStore);
			session.SetCipherName(EncryptionAlgorithmOid);
			session.SetRecipients(EncryptionCertificates);
			session.SetPadding(UseOaep);
			session.SetHashName(GetOaepRsaHashAlgorithm());
			session.SetKeyIdentifier(GetOaepMgf1HashAlgorithm());
			session.SetRecipientKey(GetOaepParams());
			session.SetEncryptionFlags(recipientInfoType);
			// MimeHeaderText becomes part of the content only when IncludeInternalHeaders is set;
			// otherwise an empty header block is passed.
			StreamHelper result = session.CreateOutputStream(activeInput, true, false, false, IncludeInternalHeaders ? MimeHeaderText : "", ApplyBase64Encoding, 0);
			try {
				if (IncludeHeaders) {
					activeOutput.Write(StringUtil.GetBytes(session.GetContentHeaders()));
				} else {
					SetOutputHeadersFromText(session.GetContentHeaders());
				}
				int count = 0;
				byte[] buffer = new byte[65536];
				while ((count = result.Read(buffer)) > 0) {
					activeOutput.Write(buffer, 0, count);
				}
			} catch (IOException ex) {
				throw new EngineException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + EngineException.GetMessage(ex, true) + ").");
			}
		}
		/// <summary>
		/// Requires a signer certificate with a private key. The session is configured from this
		/// instance's fields, and the output is copied as in EncryptCore; an IOException while
		/// copying becomes ErrorCode220.
		/// </summary>
		public void SignCore()
		{
			if (UsesCryptoApi()) {
				GetStreamTransform().Compute(activeInput, activeOutput, InputContentHeaders, OutputContentHeaders);
				return;
			}
			PrepareHeaders(3);
			CheckDigitalIdSpecified();
			// Resets HashAlgorithmId, so a later ComputeDigest call does nothing until a new
			// algorithm is set.
			HashAlgorithmId = 0;
			SmimeSession session = new SmimeSession(CertStore);
			session.SetIncludeSignerCert(SkipBase64Encoding);
			session.SetSigner(SignerCertificate);
			session.SetDigestMode(signerInfoType);
			session.SetSecondSigner(DecryptionCertificate);
			session.SetDetachedSignature(ApplyContentHeaders);
			session.SetSignHeaders(SignatureTimestampEnabled);
			session.SetDigestName(DigestAlgorithm);
			session.SetIncludeBodyHash(AddSignerCerts);
			session.SetVerifyCertificates(IncludeSignerCertChain);
			session.SetValidateChain(WrapDigestInfo);
			session.SetSuppressErrors(UsePss);
			session.SetDecodeTransfer(decodeInputTransfer);
			session.SetSigningDigest(SmimeCapabilities);
			StreamHelper result = session.CreateOutputStream(activeInput, false, false, true, IncludeInternalHeaders ? MimeHeaderText : "", ApplyBase64Encoding, 0);
			try {
				if (IncludeHeaders) {
					activeOutput.Write(StringUtil.GetBytes(session.GetContentHeaders()));
				} else {
					SetOutputHeadersFromText(session.GetContentHeaders());
				}
				int count = 0;
				byte[] buffer = new byte[65536];
				while ((count = result.Read(buffer)) > 0) {
					activeOutput.Write(buffer, 0, count);
				}
			} catch (IOException ex) {
				throw new EngineException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + EngineException.GetMessage(ex, true) + ").");
			}
		}
		/// <summary>
		/// Checks for at least one usable encryption certificate, then configures one session with
		/// both the encryption and the signing settings. It asks that session for a stream that
		/// both encrypts and signs, and copies it as the other Core methods do.
		/// </summary>
		public void EncryptAndSignCore()
		{
			if (UsesCryptoApi()) {
				GetStreamTransform().Update(activeInput, activeOutput, InputContentHeaders, OutputContentHeaders);
				return;
			}
			PrepareHeaders(4);
			CheckEncryptionCertificates();
			HashAlgorithmId = 0;
			SmimeSession session = new SmimeSession(CertStore);
			session.SetIncludeSignerCert(SkipBase64Encoding);
			session.SetSigner(SignerCertificate);
			session.SetSecondSigner(DecryptionCertificate);
			session.SetDetachedSignature(ApplyContentHeaders);
			session.SetCipherName(EncryptionAlgorithmOid);
			session.SetSignHeaders(SignatureTimestampEnabled);
			session.SetDigestName(DigestAlgorithm);
			session.SetIncludeBodyHash(AddSignerCerts);
			session.SetVerifyCertificates(IncludeSignerCertChain);
			session.SetRecipients(EncryptionCertificates);
			session.SetPadding(UseOaep);
			session.SetHashName(GetOaepRsaHashAlgorithm());
			session.SetKeyIdentifier(GetOaepMgf1HashAlgorithm());
			session.SetRecipientKey(GetOaepParams());
			session.SetValidateChain(WrapDigestInfo);
			session.SetSuppressErrors(UsePss);
			session.SetDecodeTransfer(decodeInputTransfer);
			session.SetEncryptionFlags(recipientInfoType);
			session.SetDigestMode(signerInfoType);
			session.SetSigningDigest(SmimeCapabilities);
			StreamHelper result = session.CreateOutputStream(activeInput, true, false, true, MimeHeaderText, ApplyBase64Encoding, 0);
			try {
				if (IncludeHeaders) {
					activeOutput.Write(StringUtil.GetBytes(session.GetContentHeaders()));
				} else {
					SetOutputHeadersFromText(session.GetContentHeaders());
				}
				int count = 0;
				byte[] buffer = new byte[65536];
				while ((count = result.Read(buffer)) > 0) {
					activeOutput.Write(buffer, 0, count);
				}
			} catch (IOException ex) {
				throw new EngineException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + EngineException.GetMessage(ex, true) + ").");
			}
		}
		/// <summary>
		/// Header detection and ReadHeaders come first, so both the Crypto API path and the
		/// internal path see the parsed InputContentHeaders and a stream positioned at the body.
		/// With IncludeHeaders true, the short-circuit || means DetectMimeSignature is never
		/// called. After ProcessMessage, the decoder's headers, cipher OID and cipher parameters
		/// are copied into fields. If the decoder used a fallback key, the call fails with
		/// ErrorCode192 after its output has been written.
		/// </summary>
		public void VerifyCore()
		{
			if (IncludeHeaders || DetectMimeSignature()) {
				ReadHeaders();
			}
			if (UsesCryptoApi()) {
				GetStreamTransform().Prepare(activeInput, activeOutput, InputContentHeaders, OutputContentHeaders);
				return;
			}
			SmimeDecoder decoder = new SmimeDecoder(events, CertStore, activeOutput);
			decoder.SetStrictDecryption(UseRandomFilling);
			decoder.SetDecryptionEnabled(true);
			decoder.SetProcessAllRecipients(RequireOaep);
			decoder.SetVerifyChain(RequirePss);
			decoder.SetRecipientCertificate(SignerCertificate);
			decoder.SetRolloverCertificate(TrustedCertificate);
			decoder.SetRecipientCertName(RecipientCertificateBase64);
			decoder.SetRecipientCertFile(RecipientCertificateFile);
			decoder.SetTransferDecoding(processTransferEncodingForResult);
			decoder.SetCheckNextStage(ParseInternalHeaders);
			decoder.ProcessMessage(GetInputContentHeadersText(), activeInput);
			SetOutputHeadersFromText(decoder.GetCurrentHeaders());
			// Passing the OID back through the setter also recomputes KeySize from the returned
			// text.
			SetContentEncryptionAlgorithm(decoder.GetCipherOid());
			EncryptionPaddingScheme = decoder.GetCipherParameters();
			if (decoder.IsUsingFallbackKey()) {
				throw new EngineException(ErrorCodes.ErrorCode192, "Unable to decrypt message.");
			}
		}
		/// <summary>
		/// Keeps the decoder in activeVerifier during ProcessMessage so SetRecipientCertificate can
		/// update it; the finally block clears it whether or not verification succeeds. Any failure
		/// is rethrown as DbConnectionException: an EngineException keeps code ErrorCode201, and
		/// every other code becomes ErrorCode196. Non-engine exceptions also get ErrorCode196.
		/// </summary>
		public void VerifyDetachedCore()
		{
			if (IncludeHeaders || DetectMimeSignature()) {
				ReadHeaders();
			}
			if (UsesCryptoApi()) {
				GetStreamTransform().Finish(activeInput, activeOutput, InputContentHeaders, OutputContentHeaders);
				return;
			}
			try {
				activeVerifier = new SmimeDecoder(events, CertStore, activeOutput);
				activeVerifier.SetSignatureDetected(true);
				activeVerifier.SetProcessAllRecipients(RequireOaep);
				activeVerifier.SetVerifyChain(RequirePss);
				activeVerifier.SetCertificates(GetVerificationCertificates());
				activeVerifier.SetCheckNextStage(ParseInternalHeaders);
				activeVerifier.SetIgnoreSigningTime(verifyCertChain);
				activeVerifier.SetRequireCertificate(normalizeMic);
				activeVerifier.ProcessMessage(GetInputContentHeadersText(), activeInput);
				SetOutputHeadersFromText(activeVerifier.GetCurrentHeaders());
				RecipientCertificate = activeVerifier.GetVerifierCertificate();
				// Replaces the verified list with the decoder's list, unlike
				// VerifyDetachedSignature, which appends.
				VerifiedCertificates = activeVerifier.GetSignerCertificates();
				SmimeCapabilities = activeVerifier.GetSignedHeaders();
				return;
			} catch (Exception ex) {
				if (ex is EngineException) {
					int code = ((EngineException) ex).GetCode();
					if (code != ErrorCodes.ErrorCode201) {
						code = ErrorCodes.ErrorCode196;
					}
					throw new DbConnectionException(ex, code, "Unable to verify signature: " + EngineException.GetMessage(ex));
				}
				throw new DbConnectionException(ex, ErrorCodes.ErrorCode196, "Unable to verify signature: " + EngineException.GetMessage(ex));
			} finally {
				activeVerifier = null;
			}
		}
		/// <summary>
		/// Verifies a signature over content held in memory, without opening streams; it is reached
		/// through the VerifyMessageSignature property. Results go into RecipientCertificate,
		/// DigestAlgorithm (set from result.contentType through SetDigestAlgorithm), DigestValue,
		/// SmimeCapabilities and SignatureScheme. Error codes map as in VerifyDetachedCore.
		/// </summary>
		public void VerifyDetachedSignature(byte[] content, byte[] signature)
		{
			try {
				MimeSignatureVerifier verifier = new MimeSignatureVerifier(null, null, GetVerificationCertificates(), "");
				verifier.SetRequireRsaPss(RequirePss);
				SignatureRequest result = verifier.VerifyDetached(content, signature);
				// Appends to the existing list, so certificates from earlier calls remain.
				VerifiedCertificates.AddAll(verifier.GetAdditionalCertificates());
				RecipientCertificate = result.certificate;
				SetDigestAlgorithm(result.contentType);
				DigestValue = result.content;
				SmimeCapabilities = result.signatureAlgorithm;
				SignatureScheme = result.digestAlgorithm;
			} catch (Exception ex) {
				if (ex is EngineException) {
					int code = ((EngineException) ex).GetCode();
					if (code != ErrorCodes.ErrorCode201) {
						code = ErrorCodes.ErrorCode196;
					}
					throw new DbConnectionException(ex, code, "Unable to verify signature: " + EngineException.GetMessage(ex));
				}
				throw new DbConnectionException(ex, ErrorCodes.ErrorCode196, "Unable to verify signature: " + EngineException.GetMessage(ex));
			}
		}
		/// <summary>
		/// Decodes a ContentInfo whose content must be SignedData, or the cast throws
		/// InvalidCastException. Each certificate entry, plain or wrapped in an extended
		/// certificate, contributes one thumbprint, and entries with neither are skipped.
		/// Thumbprints are joined with Newline and no trailing separator; for example, two
		/// certificates give "t1" + Newline + "t2".
		/// </summary>
		public string GetSignerCertificateThumbprints(byte[] data)
		{
			ContentInfo info = new ContentInfo();
			info.Decode(data);
			SignedData signedData = (SignedData) info.Content.InnerValue;
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < signedData.Certificates.GetChildCount(); i++) {
				ExtendedCertificateOrCertificate entry = (ExtendedCertificateOrCertificate) signedData.Certificates.GetChild(i);
				CertificateHandle certificate = null;
				if (entry.Certificate != null) {
					certificate = new CertificateHandle(entry.Certificate.GetEncoded());
				} else if (entry.ExtendedCertificate != null) {
					certificate = new CertificateHandle(entry.ExtendedCertificate.Info.Certificate.GetEncoded());
				}
				if (certificate != null) {
					if (builder.Length > 0) {
						builder.Append(Newline);
					}
					builder.Append(certificate.GetThumbprint());
				}
			}
			return builder.Build();
		}
		/// <summary>
		/// Builds a fresh list on each call, with ExtraCertificates first and RecipientCertificate
		/// last; with neither set, the list is empty. Because it is a new list, later changes to
		/// ExtraCertificates do not reach a decoder that was already given it.
		/// </summary>
		private ObjectList GetVerificationCertificates()
		{
			ObjectList certificates = new ObjectList();
			if (ExtraCertificates != null && ExtraCertificates.Size() > 0) {
				certificates.AddAll(ExtraCertificates);
			}
			if (RecipientCertificate != null) {
				certificates.Add(RecipientCertificate);
			}
			return certificates;
		}
		/// <summary>
		/// Works like VerifyCore, with three differences: it requires a signer certificate with a
		/// private key, gives the decoder the verification certificates, and passes the headers in
		/// FormatHeaderList form rather than the compact form. Afterwards, the verifier certificate
		/// and signer list are taken from the decoder, and use of a fallback key still fails with
		/// ErrorCode192.
		/// </summary>
		public void DecryptCore()
		{
			if (IncludeHeaders || DetectMimeSignature()) {
				ReadHeaders();
			}
			if (UsesCryptoApi()) {
				GetStreamTransform().Execute(activeInput, activeOutput, InputContentHeaders, OutputContentHeaders);
				return;
			}
			CheckDigitalIdSpecified();
			SmimeDecoder decoder = new SmimeDecoder(events, CertStore, activeOutput);
			decoder.SetStrictDecryption(UseRandomFilling);
			decoder.SetDecryptionEnabled(true);
			decoder.SetSignatureDetected(true);
			decoder.SetTransferDecoding(processTransferEncodingForResult);
			decoder.SetProcessAllRecipients(RequireOaep);
			decoder.SetVerifyChain(RequirePss);
			decoder.SetRecipientCertificate(SignerCertificate);
			decoder.SetRecipientCertName(RecipientCertificateBase64);
			decoder.SetRecipientCertFile(RecipientCertificateFile);
			decoder.SetCertificates(GetVerificationCertificates());
			decoder.SetIgnoreSigningTime(verifyCertChain);
			decoder.ProcessMessage(FormatHeaderList(InputContentHeaders), activeInput);
			SetOutputHeadersFromText(decoder.GetCurrentHeaders());
			RecipientCertificate = decoder.GetVerifierCertificate();
			VerifiedCertificates = decoder.GetSignerCertificates();
			if (decoder.IsUsingFallbackKey()) {
				throw new EngineException(ErrorCodes.ErrorCode192, "Unable to decrypt message.");
			}
		}
		/// <summary>
		/// Peeks at the start of the input with one Read of up to 8192 bytes, then applies a
		/// header-shape test to the bytes before the header separator. The bytes are pushed back
		/// with Unread, and activeInput is replaced by the read-ahead wrapper so later readers see
		/// the whole input. The wrapper is installed even when nothing was read.
		/// </summary>
		public bool DetectMimeSignature()
		{
			try {
				bool found = false;
				ReadAheadStream stream = new ReadAheadStream(activeInput);
				byte[] buffer = new byte[8192];
				int count = stream.Read(buffer);
				if (count > 0) {
					ByteBuffer data = new ByteBuffer(buffer, 0, count);
					// If a single Read returns fewer bytes than the header block, no separator is
					// found and the result is false.
					int headerEnd = data.IndexOf(ProcessorBase.HeaderSeparator);
					if (headerEnd >= 0 && SmimeDecoder.LooksLikeHeaders(data.SubArray(0, headerEnd), true)) {
						found = true;
					}
					stream.Unread(data.ToArray());
				}
				activeInput = stream;
				return found;
			} catch (IOException ex) {
				throw new EngineException(0, "Error reading data:" + EngineException.GetMessage(ex));
			}
		}
		/// <summary>
		/// Consumes bytes one at a time up to and including the first blank line, accepting LF LF
		/// or LF CR LF as the end, then parses them into InputContentHeaders. For example, "A:
		/// b\r\n\r\nbody" stops after the second LF and leaves "body" unread. The loop also ends
		/// when ReadByte returns -1 at its top.
		/// </summary>
		public void ReadHeaders()
		{
			try {
				ByteBuffer headers = new ByteBuffer();
				int value = 0;
				while ((value = activeInput.ReadByte()) > -1) {
					headers.Append((byte) value);
					if (value == 10) {
						value = activeInput.ReadByte();
						headers.Append((byte) value);
						// A CR after a newline marks the end only when another LF follows it;
						// otherwise scanning continues.
						if (value == 13) {
							value = activeInput.ReadByte();
							headers.Append((byte) value);
							if (value != 10) {
								continue;
							}
							break;
						}
						if (value == 10) {
							break;
						}
					}
				}
				ParseInputContentHeaders(headers.ToText());
			} catch (IOException ex) {
				throw new EngineException(0, "Error reading data:" + EngineException.GetMessage(ex));
			}
		}
		/// <summary>
		/// True when the internal security API is switched off, which sends the Core methods to
		/// StreamTransform.
		/// </summary>
		private bool UsesCryptoApi()
		{
			if (!IsInternalSecurityApi()) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Each side is resolved in order: caller stream, then named file, then the in-memory bytes
		/// for input or a new memory buffer for output. The Owns flags mark which streams were
		/// created here. The overwrite check applies only when an output file would be opened: with
		/// outputFileName set, overwrite false and the file present, code 10289 is thrown before
		/// either stream opens.
		/// </summary>
		protected internal void OpenStreams()
		{
			if (UsesCryptoApi() && CurrentOperation != 8) {
				GetStreamTransform().OnBegin();
			}
			if (OutputStream == null && outputFileName.Length > 0 && !overwrite && new FilePath(outputFileName).Exists()) {
				throw new EngineException(10289, "OutputFile already exists and Overwrite is False.");
			}
			// Both flags are reset here, so values left from a previous run cannot make
			// CloseStreams close a caller's stream.
			OwnsInputStream = OwnsOutputStream = false;
			activeInput = InputStream;
			if (activeInput == null) {
				if (!StringUtil.IsNullOrEmpty(inputFileName)) {
					try {
						activeInput = StreamHelper.Wrap(new BufferedStreamReader(StreamHelper.Adapt(new FileInputStream(inputFileName))));
					} catch (FileNotFoundException ex) {
						throw new EngineException(ex);
					}
				} else {
					activeInput = new MemoryReadStream(inputBytes);
				}
				OwnsInputStream = true;
			}
			activeOutput = OutputStream;
			if (activeOutput == null) {
				if (!StringUtil.IsNullOrEmpty(outputFileName)) {
					try {
						activeOutput = StreamHelper.Wrap(new FileWriterWrapper(StreamHelper.Adapt(new FileOutputStream(outputFileName))));
					} catch (FileNotFoundException ex) {
						throw new EngineException(ex);
					}
				} else {
					activeOutput = new MemoryOutputStream();
				}
				OwnsOutputStream = true;
			}
		}
		/// <summary>
		/// Closes owned streams, and caller streams when the close-after-process options are set.
		/// For owned output, the bytes are captured into outputBytes before closing; file output
		/// leaves outputBytes as it was. Operation 8 skips both the transform end and the capture.
		/// An IOException during close becomes an EngineException with code 0.
		/// </summary>
		protected internal void CloseStreams()
		{
			if (UsesCryptoApi() && CurrentOperation != 8) {
				GetStreamTransform().OnEnd();
			}
			try {
				if (OwnsInputStream || closeInputStreamAfterProcess) {
					activeInput.Close();
					activeInput = null;
				}
				if (OwnsOutputStream && CurrentOperation != 8) {
					if (activeOutput != null) {
						Stream stream = activeOutput.BaseStream;
						// BaseStream is checked first and the MemoryOutputStream type second; when
						// both apply, the second capture wins.
						if (stream is MemoryStream) {
							outputBytes = ((MemoryStream) stream).ToArray();
						}
					}
					if (activeOutput is MemoryOutputStream) {
						outputBytes = ((MemoryOutputStream) activeOutput).ToArray();
					}
				}
				if (OwnsOutputStream || closeOutputStreamAfterProcess) {
					activeOutput.Close();
					activeOutput = null;
				}
			} catch (IOException ex) {
				throw new EngineException(0, "Error writing data (" + EngineException.GetMessage(ex, true) + ").");
			}
		}
		/// <summary>
		/// A missing signer and a signer without a private key both throw ErrorCode222.
		/// </summary>
		protected internal void CheckDigitalIdSpecified()
		{
			if (SignerCertificate == null || !SignerCertificate.HasPrivateKey()) {
				throw new EngineException(ErrorCodes.ErrorCode222, "No digital id was specified.");
			}
		}
		/// <summary>
		/// Runs a session outside RunOperation: it opens and closes the streams itself, does not
		/// clear DigestValue and does not change CurrentOperation. The encrypt, sign, detached and
		/// flags arguments decide what the session produces. Output headers are stored only after
		/// the body has been copied and are never written into the output.
		/// </summary>
		public void EncryptToStream(bool encrypt, bool sign, bool detached, int flags)
		{
			OpenStreams();
			try {
				SmimeSession session = new SmimeSession(CertStore);
				session.SetIncludeSignerCert(SkipBase64Encoding);
				session.SetSigner(SignerCertificate);
				session.SetSecondSigner(DecryptionCertificate);
				session.SetDetachedSignature(ApplyContentHeaders);
				session.SetCipherName(EncryptionAlgorithmOid);
				session.SetDigestName(DigestAlgorithm);
				session.SetRecipients(EncryptionCertificates);
				session.SetPadding(UseOaep);
				session.SetHashName(GetOaepRsaHashAlgorithm());
				session.SetKeyIdentifier(GetOaepMgf1HashAlgorithm());
				session.SetRecipientKey(GetOaepParams());
				session.SetValidateChain(WrapDigestInfo);
				session.SetSuppressErrors(UsePss);
				StreamHelper result = session.CreateOutputStream(activeInput, detached, encrypt, sign, MimeHeaderText, ApplyBase64Encoding, flags);
				try {
					int count = 0;
					byte[] buffer = new byte[65536];
					while ((count = result.Read(buffer)) > 0) {
						activeOutput.Write(buffer, 0, count);
					}
					// The result stream and output are closed here, before CloseStreams runs in
					// the finally block.
					result.Close();
					activeOutput.Close();
					SetOutputHeadersFromText(session.GetContentHeaders());
					return;
				} catch (IOException ex) {
					throw new EngineException(ErrorCodes.ErrorCode220, "Unable to encrypt stream(" + EngineException.GetMessage(ex, true) + ").");
				}
			} finally {
				CloseStreams();
			}
		}
		/// <summary>
		/// Configures a session from the current fields and returns what its Verify call produces
		/// for data. No streams are opened and no headers are stored.
		/// </summary>
		public byte[] EncryptBytes(byte[] data)
		{
			SmimeSession session = new SmimeSession(CertStore);
			session.SetIncludeSignerCert(SkipBase64Encoding);
			session.SetSigner(SignerCertificate);
			session.SetSecondSigner(DecryptionCertificate);
			session.SetDetachedSignature(ApplyContentHeaders);
			session.SetCipherName(EncryptionAlgorithmOid);
			session.SetDigestName(DigestAlgorithm);
			session.SetRecipients(EncryptionCertificates);
			session.SetValidateChain(WrapDigestInfo);
			session.SetSuppressErrors(UsePss);
			return session.Verify(data);
		}
		public void VerifySignature(bool decrypt, bool signatureDetected)
		{
			VerifySignatureCore(decrypt, signatureDetected, false, false);
		}
		/// <summary>
		/// Decodes from the streams, with its own OpenStreams and CloseStreams pair. decrypt and
		/// signatureDetected switch the decoder's stages, and the two options go to its
		/// constructor. Afterwards DigestValue holds the base64-decoded unhashed bytes from the
		/// decoder, and CloseStreams runs even when decoding throws.
		/// </summary>
		public void VerifySignatureCore(bool decrypt, bool signatureDetected, bool firstOption, bool secondOption)
		{
			OpenStreams();
			try {
				SmimeDecoder decoder = new SmimeDecoder(events, CertStore, activeOutput, false, firstOption, secondOption);
				decoder.SetDecryptionEnabled(decrypt);
				decoder.SetSignatureDetected(signatureDetected);
				decoder.SetProcessAllRecipients(RequireOaep);
				decoder.SetVerifyChain(RequirePss);
				decoder.SetRecipientCertificate(SignerCertificate);
				decoder.SetCertificates(GetVerificationCertificates());
				decoder.ProcessMessage(FormatHeaderList(InputContentHeaders), activeInput);
				SetOutputHeadersFromText(decoder.GetCurrentHeaders());
				RecipientCertificate = decoder.GetVerifierCertificate();
				VerifiedCertificates = decoder.GetSignerCertificates();
				DigestValue = StringUtil.DecodeBase64(decoder.GetUnhashedBytes());
			} finally {
				CloseStreams();
			}
		}
		/// <summary>
		/// Counts the entries whose encoding is non-empty. An empty list, or one holding only empty
		/// certificates, throws ErrorCode199; every entry must be a CertificateHandle.
		/// </summary>
		protected internal void CheckEncryptionCertificates()
		{
			int count = 0;
			for (int i = 0; i < EncryptionCertificates.Size(); i++) {
				if (((CertificateHandle) EncryptionCertificates.Get(i)).GetEncoded().Length != 0) {
					count++;
				}
			}
			if (count == 0) {
				throw new EngineException(ErrorCodes.ErrorCode199, "An encryption certificate was not specified.");
			}
		}
		public override void ReportError(int percent, string message)
		{
			if (events != null) {
				events.ReportError(percent, message);
			}
		}
		/// <summary>
		/// An empty name or value gives an empty string, so absent headers drop out. Otherwise
		/// "name: " plus the value is folded at maxLength and ends with Newline. A null value
		/// throws when Equals is called on it.
		/// </summary>
		public static string FormatHeaderLine(string name, string value, int maxLength)
		{
			if (!value.Equals("") && !name.Equals("")) {
				return StringUtilities.FoldLine(name + ": ", value, maxLength, "") + Newline;
			}
			return "";
		}
		/// <summary>
		/// Passes int.MaxValue as the folding limit.
		/// </summary>
		public static string FormatHeaderLineFull(string name, string value)
		{
			return FormatHeaderLine(name, value, int.MaxValue);
		}
		/// <summary>
		/// Finds the named header, decodes its value and strips the surrounding quotes.
		/// </summary>
		public static string FindHeaderValue(ObjectList headers, string name)
		{
			return StringUtilities.TrimQuotes(HeaderEncoder2.DecodeValue(HeaderEncoder2.FindHeader(headers, name)));
		}
		public void SetInputFileName(string fileName)
		{
			inputFileName = fileName;
		}
		public string GetInputFileName()
		{
			return inputFileName;
		}
		/// <summary>
		/// OpenStreams uses this only when neither InputStream nor an input file name is set.
		/// </summary>
		public void SetInputBytes(byte[] data)
		{
			inputBytes = data;
		}
		public byte[] GetInputBytes()
		{
			return inputBytes;
		}
		public void SetOutputFileName(string fileName)
		{
			outputFileName = fileName;
		}
		public string GetOutputFileName()
		{
			return outputFileName;
		}
		public void SetOutputBytes(byte[] data)
		{
			outputBytes = data;
		}
		/// <summary>
		/// CloseStreams fills this from owned in-memory output. It stays as before when output went
		/// to a file or a caller stream.
		/// </summary>
		public byte[] GetOutputBytes()
		{
			return outputBytes;
		}
		/// <summary>
		/// Works on a clone, so InputContentHeaders is left unchanged, and writes its result only
		/// to MimeHeaderText, replacing anything set earlier. For encryption (2), an empty list
		/// gets text/plain in iso-8859-1 with 8bit, and a non-empty list is used as it is. For
		/// signing (3 and 4), defaults, file-name detection and the InputContentType and
		/// InputContentTransferEncoding overrides are applied in that order, so the overrides
		/// prevail.
		/// </summary>
		private void PrepareHeaders(int operation)
		{
			decodeInputTransfer = false;
			ObjectList headers = (ObjectList) InputContentHeaders.Clone();
			if (operation == 2) {
				if (headers.Size() == 0) {
					headers.Add(new KeyValueText("Content-Type", "text/plain; charset=\"iso-8859-1\""));
					headers.Add(new KeyValueText("Content-Transfer-Encoding", "8bit"));
				}
			} else if (operation == 3 || operation == 4) {
				string[] detected = null;
				// File-name detection runs only when content headers are applied, no caller stream
				// is set and an input file is named. detected then holds a content type followed
				// by a transfer encoding.
				if (ApplyContentHeaders && InputStream == null && !StringUtil.IsNullOrEmpty(inputFileName)) {
					detected = ContentTypeParser.FromFileName(inputFileName);
				}
				if (ApplyContentHeaders) {
					// decodeInputTransfer is passed to the session's SetDecodeTransfer. It is set
					// when a transfer encoding is known from detection, from the override or from
					// an existing header.
					if (detected != null || !StringUtil.IsNullOrEmpty(InputContentTransferEncoding) || IndexOfHeader(headers, "Content-Transfer-Encoding") >= 0) {
						decodeInputTransfer = true;
					}
				}
				// For example, signing with no headers, no file and no overrides yields
				// Content-Type text/plain with charset iso-8859-1 and 7bit, unlike the 8bit chosen
				// for encryption.
				if (headers.Size() == 0) {
					headers.Add(new KeyValueText("Content-Type", (detected == null) ? "text/plain; charset=\"iso-8859-1\"" : detected[0]));
					headers.Add(new KeyValueText("Content-Transfer-Encoding", (detected == null) ? "7bit" : detected[1]));
				} else {
					// When headers exist, only a missing transfer encoding is filled in (8bit
					// unless one was detected), and a detected content type is added only if none
					// is present.
					if (IndexOfHeader(headers, "Content-Transfer-Encoding") < 0) {
						headers.Add(new KeyValueText("Content-Transfer-Encoding", (detected == null) ? "8bit" : detected[1]));
					}
					if (detected != null && IndexOfHeader(headers, "Content-Type") < 0) {
						headers.Add(new KeyValueText("Content-Type", detected[0]));
					}
				}
				if (!StringUtil.IsNullOrEmpty(InputContentType)) {
					int index = IndexOfHeader(headers, "Content-Type");
					if (index < 0) {
						headers.Add(new KeyValueText("Content-Type", InputContentType));
					} else {
						((KeyValueText) headers.Get(index)).SetValue(InputContentType);
					}
				}
				if (!StringUtil.IsNullOrEmpty(InputContentTransferEncoding)) {
					int index = IndexOfHeader(headers, "Content-Transfer-Encoding");
					if (index < 0) {
						headers.Add(new KeyValueText("Content-Transfer-Encoding", InputContentTransferEncoding));
					} else {
						((KeyValueText) headers.Get(index)).SetValue(InputContentTransferEncoding);
					}
				}
			}
			MimeHeaderText = FormatHeaderList(headers);
		}
		/// <summary>
		/// Compares names case-insensitively through invariant lowercasing and returns the first
		/// match; for example, "content-type" finds "Content-Type". Null entries are skipped, and
		/// -1 means the header is absent.
		/// </summary>
		private int IndexOfHeader(ObjectList headers, string name)
		{
			for (int i = 0; i < headers.Size(); i++) {
				KeyValueText header = (KeyValueText) headers.Get(i);
				if (header != null && StringUtil.Compare(header.GetKey().ToLower(CultureInfo.InvariantCulture), name.ToLower(CultureInfo.InvariantCulture)) == 0) {
					return i;
				}
			}
			return -1;
		}
	}
}
