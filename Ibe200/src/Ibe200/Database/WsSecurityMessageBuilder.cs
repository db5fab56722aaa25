/*
 * Builds and parses SOAP messages secured with WS-Security, optionally packed into a MIME
 * multipart/related message with attachments. On the encode path, a Start method runs RunAction,
 * which calls Encode: GetContentTypeHeader fixes the boundary and start id, then WriteMimeMessage
 * calls BuildEnvelope. BuildEnvelope first writes an unsigned envelope, then adds timestamp,
 * signature references, encrypted data and a username token to a Security header, and calls itself
 * again to splice in the signature value. On the decode path, ReadIncomingParts pulls the root
 * SOAP part from the source stream into _rootSoap and parses it with LoadRootSoap, and
 * ProcessSecurityHeader checks the UsernameToken, decrypts EncryptedData and verifies signatures
 * against the reparsed tree. The steps share instance fields that each one reads and rewrites, so
 * one message must finish before the next starts, and ResetState clears that per-message state.
 */
using System;
using System.Globalization;
using System.IO;

namespace Ibe200.Database
{
	/// <summary>
	/// Inherits ProcessorBase, which supplies the shared byte constants EmptyBytes, NewLineBytes
	/// and HeaderSeparator, as well as CrLf, ErrorNotImplemented, syncRoot and ReportError, all
	/// used below without being declared here.
	/// </summary>
	internal class WsSecurityMessageBuilder: ProcessorBase
	{
		public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

		/// <summary>
		/// Envelope namespaces for SOAP 1.1 and SOAP 1.2. LoadRootSoap compares the envelope
		/// prefix's namespace with the first to set _soapVersion, and BuildEnvelope writes the
		/// second when _soapVersion is 2.
		/// </summary>
		public const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		public const string Soap12EnvelopeNamespace = "http://www.w3.org/2003/05/soap-envelope";

		/// <summary>
		/// Two WS-Security extension namespaces. Most readers try the 2004 one first and fall back
		/// to the 1.1 one, but GetKeyIdentifier tries the 1.1 one first. Outgoing Security headers
		/// are always declared with the 2004 one.
		/// </summary>
		public const string WssSecurityNamespace2004 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		public const string WssSecurityNamespace2011 = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";
		public const string WssUtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

		/// <summary>
		/// This is the only Nonce and KeyIdentifier encoding accepted when decoding. It is also the
		/// encoding written for outgoing BinarySecurityTokens and Nonce elements.
		/// </summary>
		public const string Base64BinaryEncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
		public const string UsernameTokenProfileNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";
		/// <summary>
		/// VerifyUsernameToken compares a token's Type with PasswordDigest ignoring case. Any other
		/// type is accepted only if the event handler accepts it.
		/// </summary>
		public const string PasswordDigestType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
		public const string PasswordTextType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";
		public const string UsernameTokenValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken";
		/// <summary>
		/// These are the only token ValueTypes that ResolveTokenCertificate accepts. BuildEnvelope
		/// writes X509v3 or PKIPath tokens for token format 1 or 3.
		/// </summary>
		public const string X509Cert3ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
		public const string X509SubjectKeyIdentifierType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier";
		public const string X509PkiPathValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1";

		public const string XmlSchemaNamespace = "http://www.w3.org/1999/XMLSchema";
		public const string XmlSchemaInstanceNamespace = "http://www.w3.org/1999/XMLSchema-instance";
		public const string XmlDsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		public const string XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";
		public const string XmlEnc11Namespace = "http://www.w3.org/2009/xmlenc11#";
		public const string XmlEncContentType = "http://www.w3.org/2001/04/xmlenc#Content";
		public const string ExclusiveC14nNamespace = "http://www.w3.org/2001/10/xml-exc-c14n#";
		public const string C14nNamespace = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		public const string DefaultSoapPrefix = "soapenv";

		public const int DefaultSigningTokenFormat = 1;
		public const int AlternateSigningTokenFormat = 2;
		public const int DefaultEncryptionTokenFormat = 1;
		public const int NoneTokenFormat = 0;
		public const int ThirdTokenFormat = 2;
		public const int AlternateEncryptionTokenFormat = 1;
		public const int DefaultTokenMode = 0;
		/// <summary>
		/// File extensions passed to the debug log: .log for log lines, .in and .out for the raw
		/// MIME streams, .ieb for the envelope as read, .oeb for the envelope as sent, and
		/// .decrypted for the envelope after decryption.
		/// </summary>
		public const string LogFileExtension = ".log";
		public const string InputFileExtension = ".in";
		public const string OutputFileExtension = ".out";
		public const string InboundEncryptedExtension = ".ieb";
		public const string OutboundEncryptedExtension = ".oeb";
		public const string DecryptedFileExtension = ".decrypted";
		/// <summary>
		/// Words that IsDebugDirectionEnabled searches for in _debugFilter.
		/// </summary>
		public const string LogAllFilter = "all";
		public const string LogFilter = "log";
		public const string OutgoingDirection = "Outgoing";
		public const string IncomingDirection = "Incoming";
		public const string IncomingMessageFilter = "IncomingMessage";
		public const string OutgoingMessageFilter = "OutgoingMessage";
		/// <summary>
		/// Short names that SetEncryptionAlgorithm recognises after upper-casing its input.
		/// </summary>
		public const string Aes128CbcName = "AESCBC128";
		public const string Aes192CbcName = "AESCBC192";
		public const string Aes256CbcName = "AESCBC256";
		/// <summary>
		/// BuildEnvelope tests the signing and encryption token formats against the literal values
		/// 1 and 3 to decide whether to add a BinarySecurityToken. Any value is then passed on to
		/// XmlSecurityUtil.BuildKeyInfo.
		/// </summary>
		public const int SecurityTokenFormatDefault = 0;
		public const int SecurityTokenFormatX509 = 1;
		public const int SecurityTokenFormatSubjectKey = 2;
		public const int SecurityTokenFormatPkiPath = 3;
		/// <summary>
		/// Action codes for RunAction. The Start methods pass the same values as literals: 1
		/// resets, 2 to 4 encode, 5 to 7 decode, and 0 means idle.
		/// </summary>
		private const int ActionNone = 0;
		private const int ActionReset = 1;
		private const int ActionEncode = 2;
		private const int ActionEncodeB = 3;
		private const int ActionEncodeC = 4;
		private const int ActionDecode = 5;
		private const int ActionDecodeB = 6;
		private const int ActionDecodeC = 7;
		private const string DefaultEncoding = "UTF-8";
		/// <summary>
		/// MIME part holding the root SOAP envelope. WriteMimeMessage or CreateOutputStream creates
		/// it when encoding, ReadIncomingParts finds it by the start id when decoding, and
		/// FindPartById checks it first.
		/// </summary>
		private MimeAttachment _bodyPart = null;
		private Core.StreamHelper _sourceStream = null;
		private MimeReader _mimeReader = null;
		private Core.StreamHelper _destinationStream = null;
		/// <summary>
		/// Read through IsSignatureRequired, which BuildEnvelope uses to decide whether the extra
		/// header payload is encrypted. ResetState sets it back to false.
		/// </summary>
		private  bool _encryptHeaderPayload = false;
		private  bool _transformHeaderPayload = false;
		private  bool _transformBodyPayload = false;
		private ElementTree _tree = null;
		private SoapXmlWriter _writer = null;
		private bool _contentDecrypted = false;
		private bool _hasSignatures = false;
		private bool _includeUsernameToken = false;
		/// <summary>
		/// With 0, WriteUsernameToken sends a PasswordDigest with Created and an optional Nonce.
		/// Any other value sends the password as PasswordText.
		/// </summary>
		private int _passwordType = 0;
		private  int _signingTokenFormat = 0;
		private  int _encryptionTokenFormat = 0;
		private bool _normalizeIssuerSubject = false;
		private bool _requireTrustedChain = false;
		private  int _timestampTtl = 0;
		private bool _signTimestamp = false;
		private bool _excludeBodyIdForUnsigned = false;
		private bool _soapSendingEnabled = false;
		private bool _skipHeadingEmptyLines = false;
		private CertificateHandle _signingCertificate = null;
		private CertificateHandle _decryptionCertificate = null;
		private CertificateHandle _fallbackCertificate = null;
		private LogFileTarget _debugLog = null;
		private IFileEvents _events = null;
		/// <summary>
		/// Non-zero while RunAction is working. A second Start call during that time fails with
		/// code 1243.
		/// </summary>
		private int _currentAction = 0;

		/// <summary>
		/// Logging threshold. LogDebug needs 2 or more, LogInfo 1 or more, LogError 0 or more.
		/// Level 2 also enables dumps of keys and of the decrypted message.
		/// </summary>
		private int _debugLevel = 1;
		/// <summary>
		/// Raw MIME header bytes of the part about to be read. ParseMimeContentType sets them from
		/// the Content-Type, ReadIncomingParts reads them from the stream, and ReadNextPartHeaders
		/// sets them for each part. ApplyPartHeaders then consumes them.
		/// </summary>
		private byte[] _pendingHeaders = ProcessorBase.EmptyBytes;
		/// <summary>
		/// Text of the envelope being processed. Decryption rewrites it and LoadRootSoap reparses
		/// it into _tree, so node offsets in _tree only match the current text.
		/// </summary>
		private ByteBuffer _rootSoap = new ByteBuffer();
		private string _rootEncoding = "UTF-8";
		/// <summary>
		/// Attachments other than the root part, in stream order when decoding. When encoding, each
		/// is written after the root part, and strict ones also get a signature reference.
		/// </summary>
		private Core.ObjectList _parts = new Core.ObjectList();
		private TextBuffer _contentType = new TextBuffer();
		private TextBuffer _startId = new TextBuffer();
		private TextBuffer _boundary = new TextBuffer();
		/// <summary>
		/// A single extra SOAP Header element. AddExtraHeader replaces it, so only the last element
		/// stored is kept.
		/// </summary>
		private ByteBuffer _headerPayload = new ByteBuffer();
		/// <summary>
		/// wsu:Id of the extra header. BuildEnvelope uses it as the reference id when it signs the
		/// header payload.
		/// </summary>
		private TextBuffer _signedHeaderId = new TextBuffer();
		private bool _signHeaderPayload = true;
		private ByteBuffer _bodyPayload = new ByteBuffer();
		/// <summary>
		/// When set, the body signature reference points at this id instead of the Body element's
		/// own wsu:Id.
		/// </summary>
		private string _bodyPayloadChildId = "";
		private bool _encryptBodyPayload = true;
		/// <summary>
		/// XPath of the Security header that holds signatures, keys and tokens, as chosen by
		/// LoadRootSoap. When it is empty, ProcessSecurityHeader stops after the username token
		/// check.
		/// </summary>
		private TextBuffer _securityPath = new TextBuffer();
		private TextBuffer _usernameTokenPath = new TextBuffer();
		/// <summary>
		/// Parallel lists with the same index: the Id of each EncryptedKey, its XPath, and its
		/// decrypted symmetric key. The key stays null until DecryptEncryptedData first needs it.
		/// </summary>
		private Core.ObjectList _encryptedKeyIds = new Core.ObjectList();
		private Core.ObjectList _encryptedKeyPaths = new Core.ObjectList();
		private Core.ObjectList _decryptedKeys = new Core.ObjectList();
		/// <summary>
		/// Parallel lists of key ids and hex keys from the DebugSymmetricKey setting. They are used
		/// only when no decryption certificate is set and the debug level is at least 2.
		/// </summary>
		private Core.ObjectList _debugKeyIds = new Core.ObjectList();
		private Core.ObjectList _debugKeys = new Core.ObjectList();
		/// <summary>
		/// Parallel lists describing BinarySecurityTokens: ids, ValueType URIs and base64 values.
		/// They are filled from the incoming Security header, or by AddBinaryToken while building
		/// an outgoing one.
		/// </summary>
		private Core.ObjectList _tokenIds = new Core.ObjectList();
		private Core.ObjectList _tokenValueTypes = new Core.ObjectList();
		private Core.ObjectList _tokenValues = new Core.ObjectList();
		private TextBuffer _signerHeaderXpath = new TextBuffer();
		/// <summary>
		/// 1 selects SOAP 1.1 and 2 selects SOAP 1.2. LoadRootSoap sets it from the parsed
		/// envelope, and BuildEnvelope uses it for the envelope namespace, the actor or role
		/// attribute, and the mustUnderstand value.
		/// </summary>
		private int _soapVersion = 2;
		private string _soapPrefix = "soapenv";
		private string _wssePrefix = "wsse";
		private string _wsuPrefix = "wsu";
		/// <summary>
		/// Default algorithm URIs and names. The setters below accept short names and map them to
		/// URIs.
		/// </summary>
		private string _encryptionAlgorithm = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
		private string _keyEncryptionAlgorithm = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
		private string _digestAlgorithmName = "SHA256";
		private string _signatureDigestName = "SHA1";
		private string _oaepParams = "";
		private string _referenceDigestUri = "http://www.w3.org/2001/04/xmlenc#sha256";
		private string _signatureAlgorithmUri = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
		private TextBuffer _mimeRootId = new TextBuffer();
		private string _username = "";
		private string _password = "";
		private string _securityActor = "";
		private bool _nonceEnabled = true;
		private TextBuffer _contentTypeHeader = new TextBuffer();
		private string _inclusiveNamespacesPrefixes = "";
		private bool _buildInclusiveNamespaces = true;
		/// <summary>
		/// Despite the name, the entries are XML source text of header elements, not paths.
		/// ProcessSecurityHeader stores the markup of extra Security children, and BuildEnvelope
		/// signs each entry and copies it into the outgoing Security header.
		/// </summary>
		private Core.ObjectList _signedHeaderPaths = new Core.ObjectList();
		/// <summary>
		/// Passed unchanged to SetTransferEncoding of the root part when encoding.
		/// </summary>
		private int _transferChunkSize = 4;
		/// <summary>
		/// CA certificates as strings. ValidateSignerChain loads each one, and the SignerCACert
		/// setting appends to the list with a leading + or replaces it otherwise.
		/// </summary>
		private Core.ObjectList _signerCaCertificates = new Core.ObjectList();
		private string _requiredElement = "";
		private bool _signerFallbackEnabled = true;
		private Core.ObjectList _encryptionCertificates = new Core.ObjectList();
		/// <summary>
		/// Words that IsDebugDirectionEnabled matches ignoring case. The default, all, enables
		/// every direction.
		/// </summary>
		private string _debugFilter = LogAllFilter;

		public WsSecurityMessageBuilder(object owner, object context)
			: base(context)
		{
			// The owner becomes the event sink only if it implements IFileEvents. Otherwise
			// _events stays null and every credential, status and log event is skipped.
			if (owner is IFileEvents)
			{
				_events = (IFileEvents)owner;
			}
			_tree = new ElementTree(owner, context);
			_writer = new SoapXmlWriter(owner, context);
			_writer.SetIndent("");
			_writer.SetNewLine("");
		}

		/// <summary>
		/// When enabled and there are no attachments, IsMultipart is false and a bare envelope is
		/// written without MIME framing.
		/// </summary>
		public void SetSoapSendingEnabled(bool enabled)
		{
			_soapSendingEnabled = enabled;
		}

		public bool IsSoapSendingEnabled()
		{
			return _soapSendingEnabled;
		}

		public void SetExcludeBodyIdForUnsigned(bool exclude)
		{
			_excludeBodyIdForUnsigned = exclude;
		}

		/// <summary>
		/// An XPath into the decoded envelope. ProcessSecurityHeader decrypts content until this
		/// element exists, or fails with 1201.
		/// </summary>
		public void SetRequiredElement(string path)
		{
			_requiredElement = path;
		}

		/// <summary>
		/// When true, ValidateSignerChain runs even if no CA certificate is configured.
		/// </summary>
		public void SetRequireTrustedChain(bool required)
		{
			_requireTrustedChain = required;
		}

		public bool IsTrustedChainRequired()
		{
			return _requireTrustedChain;
		}

		/// <summary>
		/// Copies the entries into the existing list instead of keeping the caller's list.
		/// </summary>
		public void SetSignerCaCertificates(Core.ObjectList certificates)
		{
			_signerCaCertificates.Clear();
			_signerCaCertificates.AddAll(certificates);
		}

		public int GetTransferChunkSize()
		{
			return _transferChunkSize;
		}

		public void SetTransferChunkSize(int size)
		{
			_transferChunkSize = size;
		}

		/// <summary>
		/// The count and indices refer to _signedHeaderPaths. SetSignedHeaderCount resizes the list
		/// so that entries can then be filled with SetSignedHeaderPath.
		/// </summary>
		public int GetSignedHeaderCount()
		{
			return _signedHeaderPaths.Size();
		}

		public void SetSignedHeaderCount(int count)
		{
			_signedHeaderPaths.SetSize(count);
		}

		/// <summary>
		/// An index outside the list returns an empty string instead of throwing;
		/// SetSignedHeaderPath likewise ignores such indices.
		/// </summary>
		public string GetSignedHeaderPath(int index)
		{
			if ((index >= 0) && (index < _signedHeaderPaths.Size()))
			{
				return (string)_signedHeaderPaths.Get(index);
			}
			return "";
		}

		public void SetSignedHeaderPath(int index, string value)
		{
			if ((index >= 0) && (index < _signedHeaderPaths.Size()))
			{
				_signedHeaderPaths.SetAt(value, index);
			}
		}

		public  bool IsNormalizeIssuerSubject()
		{
			return _normalizeIssuerSubject;
		}

		public  void SetNormalizeIssuerSubject(bool normalize)
		{
			_normalizeIssuerSubject = normalize;
		}

		public  bool IsInclusiveNamespacesBuilt()
		{
			return _buildInclusiveNamespaces;
		}

		public  void SetBuildInclusiveNamespaces(bool build)
		{
			_buildInclusiveNamespaces = build;
		}

		public  int GetSigningTokenFormat()
		{
			return _signingTokenFormat;
		}

		public  void SetSigningTokenFormat(int format)
		{
			_signingTokenFormat = format;
		}

		public  int GetEncryptionTokenFormat()
		{
			return _encryptionTokenFormat;
		}

		public  void SetEncryptionTokenFormat(int format)
		{
			_encryptionTokenFormat = format;
		}

		public  CertificateHandle GetDecryptionCertificate()
		{
			return _decryptionCertificate;
		}

		/// <summary>
		/// DecryptEncryptedData needs this certificate to unwrap EncryptedKeys. Its issuer and
		/// serial number appear in the error message when unwrapping fails.
		/// </summary>
		public  void SetDecryptionCertificate(CertificateHandle certificate)
		{
			_decryptionCertificate = certificate;
		}

		public  CertificateHandle GetSigningCertificate()
		{
			return _signingCertificate;
		}

		/// <summary>
		/// Used to verify incoming signatures. When it is null, NotifySignerKey may fill it from a
		/// token in the message. Outgoing signatures use GetSignerCertificate instead.
		/// </summary>
		public  void SetSigningCertificate(CertificateHandle certificate)
		{
			_signingCertificate = certificate;
		}

		public  Core.ObjectList GetEncryptionCertificates()
		{
			return _encryptionCertificates;
		}

		/// <summary>
		/// Keeps the caller's list itself. BuildEnvelope encrypts only for the first entry, and
		/// skips encryption when the list is null or empty.
		/// </summary>
		public  void SetEncryptionCertificates(Core.ObjectList certificates)
		{
			_encryptionCertificates = certificates;
		}

		public  string GetEncryptionAlgorithmUri()
		{
			return _encryptionAlgorithm;
		}

		public  void SetEncryptionAlgorithm(string algorithm)
		{
			if (algorithm.StartsWith("http://", StringComparison.Ordinal))
			{
				_encryptionAlgorithm = algorithm;
				return;
			}
			// Example: aes256gcm becomes AES256GCM and maps to the xmlenc11 aes256-gcm URI, while
			// AES alone selects AES-128-CBC.
			string normalized = algorithm.ToUpper(CultureInfo.InvariantCulture);
			normalized = StringUtil.Normalize(normalized);
			if (normalized.Equals(Aes128CbcName) || normalized.Equals("AES") || normalized.Equals("2.16.840.1.101.3.4.1.2"))
			{
				normalized = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
			}
			else
			{
				if (normalized.Equals(Aes192CbcName) || normalized.Equals("2.16.840.1.101.3.4.1.22"))
				{
					normalized = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
				}
				else
				{
					if (normalized.Equals(Aes256CbcName) || normalized.Equals("2.16.840.1.101.3.4.1.42"))
					{
						normalized = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
					}
					else
					{
						if (normalized.Equals("3DES"))
						{
							normalized = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
						}
						else
						{
							if (normalized.Equals("DES"))
							{
								normalized = "http://www.w3.org/2001/04/xmlenc#des-cbc";
							}
							else
							{
								if (normalized.Equals("AESGCM128") || normalized.Equals("AES128GCM") || normalized.Equals("2.16.840.1.101.3.4.1.6"))
								{
									normalized = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
								}
								else
								{
									if (normalized.Equals("AESGCM192") || normalized.Equals("AES192GCM") || normalized.Equals("2.16.840.1.101.3.4.1.26"))
									{
										normalized = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
									}
									else
									{
										if (normalized.Equals("AESGCM256") || normalized.Equals("AES256GCM") || normalized.Equals("2.16.840.1.101.3.4.1.46"))
										{
											normalized = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
										}
										else
										{
											// An unrecognised name selects triple DES instead of
											// raising an error.
											normalized = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
										}
									}
								}
							}
						}
					}
				}
			}
			_encryptionAlgorithm = normalized;
		}

		public  string GetDigestAlgorithmName()
		{
			return _digestAlgorithmName;
		}

		/// <summary>
		/// BuildEnvelope turns this name into the digest URI for the EncryptedKey's key transport,
		/// and falls back to SHA-1 when the name has no URI.
		/// </summary>
		public  void SetDigestAlgorithmName(string name)
		{
			_digestAlgorithmName = name;
		}

		public  string GetSignatureDigestName()
		{
			return _signatureDigestName;
		}

		/// <summary>
		/// Passed to EncryptKeyToBase64 and BuildEncryptedKey when a symmetric key is wrapped for
		/// the recipient.
		/// </summary>
		public  void SetOaepParams(string oaepParams)
		{
			_oaepParams = oaepParams;
		}

		public  string GetOaepParams()
		{
			return _oaepParams;
		}

		public  void SetSignatureDigestName(string name)
		{
			_signatureDigestName = name;
		}

		public  Core.ObjectList GetPartList()
		{
			return _parts;
		}

		public  void SetPartList(Core.ObjectList parts)
		{
			_parts = parts;
		}

		/// <summary>
		/// Both accessors always throw EngineException with ErrorNotImplemented.
		/// </summary>
		public  int ReadUnsupportedValue()
		{
			throw new EngineException(ErrorNotImplemented, "Not implemented.");
		}

		public  void WriteUnsupportedValue(int value)
		{
			throw new EngineException(ErrorNotImplemented, "Not implemented.");
		}

		/// <summary>
		/// The getters always return an empty string, and the setters discard their value.
		/// </summary>
		public  string GetReservedText()
		{
			return "";
		}

		public  void SetReservedText(string value)
		{
		}

		public  string GetPlaceholderText()
		{
			return "";
		}

		public  void SetPlaceholderText(string value)
		{
		}

		/// <summary>
		/// Builds the header on first use and caches it in _contentTypeHeader. WriteContentType
		/// also creates the start id and boundary, so this first call fixes both for the message. A
		/// header set through SetContentTypeHeader skips WriteContentType and leaves the start id
		/// and boundary as they are.
		/// </summary>
		public  string GetContentTypeHeader()
		{
			if (_contentTypeHeader.GetLength() == 0)
			{
				WriteContentType(_contentTypeHeader);
			}
			return _contentTypeHeader.ToString();
		}

		public  void SetContentTypeHeader(string header)
		{
			_contentTypeHeader.SetValue(header);
		}

		public bool IsSignerFallbackEnabled()
		{
			return _signerFallbackEnabled;
		}

		public void SetSignerFallbackEnabled(bool enabled)
		{
			_signerFallbackEnabled = enabled;
		}

		public  string GetKeyEncryptionAlgorithm()
		{
			return _keyEncryptionAlgorithm;
		}

		/// <summary>
		/// Accepts only the RSA 1.5, RSA-OAEP MGF1P and xmlenc11 RSA-OAEP URIs, compared ignoring
		/// case, and stores the value as passed. Any other value fails with code 1235 before
		/// anything is assigned.
		/// </summary>
		public  void SetKeyEncryptionAlgorithm(string algorithm)
		{
			if (!StringUtil.EqualsIgnoreCase(algorithm, "http://www.w3.org/2001/04/xmlenc#rsa-1_5") && !StringUtil.EqualsIgnoreCase(algorithm, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") 
				&& !StringUtil.EqualsIgnoreCase(algorithm,"http://www.w3.org/2009/xmlenc11#rsa-oaep"))
			{
				Fail(1235, "Invalid KeyEncryptionAlgorithm: " + algorithm);
			}
			_keyEncryptionAlgorithm = algorithm;
		}

		public  int GetTimestampTtl()
		{
			return _timestampTtl;
		}

		/// <summary>
		/// A positive value makes BuildEnvelope add a wsu Timestamp with this TTL. Zero or less
		/// adds none.
		/// </summary>
		public  void SetTimestampTtl(int ttl)
		{
			_timestampTtl = ttl;
		}

		public  bool IsSignTimestamp()
		{
			return _signTimestamp;
		}

		public  void SetSignTimestamp(bool sign)
		{
			_signTimestamp = sign;
		}

		/// <summary>
		/// Each Start method only chooses an action code. All encode variants share one path inside
		/// RunAction, and so do all decode variants.
		/// </summary>
		public void StartDecodeA()
		{
			RunAction(5);
		}

		public void StartDecodeC()
		{
			RunAction(7);
		}

		public void StartEncodeA()
		{
			RunAction(2);
		}

		public void StartReset()
		{
			RunAction(1);
		}

		/// <summary>
		/// ReadIncomingParts reads this stream. ResetState drops both stream references, so they
		/// must be set again after every reset.
		/// </summary>
		public void SetSourceStream(Core.StreamHelper stream)
		{
			_sourceStream = stream;
		}

		public void SetDestinationStream(Core.StreamHelper stream)
		{
			_destinationStream = stream;
		}

		public void StartEncodeB()
		{
			RunAction(3);
		}

		public void StartEncodeC2()
		{
			RunAction(4);
		}

		public void StartDecodeB()
		{
			RunAction(6);
		}

		/// <summary>
		/// Handles named configuration settings. A query returns the current value as text;
		/// otherwise the value is stored and an empty string is returned. Names not listed here go
		/// to the base class.
		/// </summary>
		protected internal override string ApplyProperty(ConfigItem setting)
		{
			if (setting.Is("SOAPPrefix"))
			{
				if (setting.IsQuery())
				{
					return GetSoapPrefix() ?? "";
				}
				SetSoapPrefix(setting.GetValue());
			}
			else
			{
				if (setting.Is("SignerCACert"))
				{
					if (setting.IsQuery())
					{
						return "";
					}
					string value = setting.GetValue();
					// A leading + appends the certificate text that follows it. Any other value
					// replaces the whole list with this one entry.
					if (value.StartsWith("+", StringComparison.Ordinal))
					{
						_signerCaCertificates.Add(StringUtil.Substring(value, 1));
					}
					else
					{
						_signerCaCertificates.Clear();
						_signerCaCertificates.Add(value);
					}
				}
				else
				{
					if (setting.Is("DebugSymmetricKey"))
					{
						if (setting.IsQuery())
						{
							return "";
						}
						// The value is a key id, a vertical bar, then the key in hex, such as
						// id1|A1B2. The hex is only decoded in DecryptEncryptedData when a key is
						// needed.
						string entry = setting.GetValue();
						int separator = entry.IndexOf("|", StringComparison.Ordinal);
						string keyId = StringUtil.Substring(entry, 0, separator);
						string keyValue = StringUtil.Substring(entry, separator+1);
						_debugKeyIds.Add(keyId);
						_debugKeys.Add(keyValue);
					}
					else
					{
						if (setting.Is("TransformSoapHeaderPayload"))
						{
							if (setting.IsQuery())
							{
								return _transformHeaderPayload.ToString() ?? "";
							}
							_transformHeaderPayload = setting.GetBool();
						}
						else
						{
							if (setting.Is("TransformSoapBodyPayload"))
							{
								if (setting.IsQuery())
								{
									return _transformBodyPayload.ToString() ?? "";
								}
								_transformBodyPayload = setting.GetBool();
							}
							else
							{
								if (setting.Is("SignSoapHeaderPayload"))
								{
									if (setting.IsQuery())
									{
										return _signHeaderPayload.ToString() ?? "";
									}
									_signHeaderPayload = setting.GetBool();
								}
								else
								{
									if (setting.Is("EncryptSoapBodyPayload"))
									{
										if (setting.IsQuery())
										{
											return _encryptBodyPayload.ToString() ?? "";
										}
										_encryptBodyPayload = setting.GetBool();
									}
									else
									{
										if (setting.Is("NormalizeIssuerSubject"))
										{
											if (setting.IsQuery())
											{
												return IsNormalizeIssuerSubject().ToString() ?? "";
											}
											SetNormalizeIssuerSubject(setting.GetBool());
										}
										else
										{
											// RootSoapContent and rootSoapEncoding can only be
											// queried. Setting them stores nothing and returns an
											// empty string.
											if (setting.Is("RootSoapContent"))
											{
												if (setting.IsQuery())
												{
													return GetRootSoapText() ?? "";
												}
											}
											else
											{
												if (setting.Is("rootSoapEncoding"))
												{
													if (setting.IsQuery())
													{
														return _rootEncoding ?? "";
													}
												}
												else
												{
													if (setting.Is("requiredElement"))
													{
														if (setting.IsQuery())
														{
															return _requiredElement ?? "";
														}
														_requiredElement = setting.GetValue();
													}
													else
													{
														if (setting.Is("SigningSecurityTokenFormat"))
														{
															if (setting.IsQuery())
															{
																// string.Concat with a single int gives its decimal
																// text, so format 3 is returned as "3".
																return string.Concat(GetSigningTokenFormat()) ?? "";
															}
															SetSigningTokenFormat(setting.GetInt());
														}
														else
														{
															if (setting.Is("EncryptionSecurityTokenFormat"))
															{
																if (setting.IsQuery())
																{
																	return string.Concat(GetEncryptionTokenFormat()) ?? "";
																}
																SetEncryptionTokenFormat(setting.GetInt());
															}
															else
															{
																if (setting.Is("SoapVer"))
																{
																	if (setting.IsQuery())
																	{
																		return string.Concat(GetSoapVersion()) ?? "";
																	}
																	SetSoapVersion(setting.GetInt());
																}
																else
																{
																	if (setting.Is("UsePasswordNonce"))
																	{
																		if (setting.IsQuery())
																		{
																			return IsNonceEnabled().ToString() ?? "";
																		}
																		SetNonceEnabled(setting.GetBool());
																	}
																	else
																	{
																		if (setting.Is("SigningSoapBodyPayloadChildId"))
																		{
																			if (setting.IsQuery())
																			{
																				return _bodyPayloadChildId ?? "";
																			}
																			_bodyPayloadChildId = setting.GetValue();
																		}
																		else
																		{
																			// signTTL controls whether the timestamp gets a
																			// signature reference, not how long it lives;
																			// SetTimestampTtl sets the lifetime.
																			if (setting.Is("signTTL"))
																			{
																				if (setting.IsQuery())
																				{
																					return _signTimestamp.ToString() ?? "";
																				}
																				_signTimestamp = setting.GetBool();
																			}
																			else
																			{
																				if (setting.Is("buildInclusiveNamespaces"))
																				{
																					if (setting.IsQuery())
																					{
																						return _buildInclusiveNamespaces.ToString() ?? "";
																					}
																					_buildInclusiveNamespaces = setting.GetBool();
																				}
																				else
																				{
																					if (setting.Is("ExcludeBodyIdForUnsignedMsg"))
																					{
																						if (setting.IsQuery())
																						{
																							return _excludeBodyIdForUnsigned.ToString() ?? "";
																						}
																						_excludeBodyIdForUnsigned = setting.GetBool();
																					}
																					else
																					{
																						if (setting.Is("EnableSendingSoap"))
																						{
																							if (setting.IsQuery())
																							{
																								return _soapSendingEnabled.ToString() ?? "";
																							}
																							_soapSendingEnabled = setting.GetBool();
																						}
																						else
																						{
																							if (setting.Is("SkipHeadingEmptyLines"))
																							{
																								if (setting.IsQuery())
																								{
																									return _skipHeadingEmptyLines.ToString() ?? "";
																								}
																								_skipHeadingEmptyLines = setting.GetBool();
																							}
																							else
																							{
																								return base.ApplyProperty(setting);
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// GetContentTypeHeader must run first so that the start id and boundary exist before
		/// WriteMimeMessage uses them for the root part's Content-ID and for the separators.
		/// IOExceptions become code 1224.
		/// </summary>
		private void Encode()
		{
			GetContentTypeHeader();
			try
			{
				WriteMimeMessage();
			}
			catch (IOException ex)
			{
				FailWith(1224, ex);
			}
		}

		/// <summary>
		/// Parsing must come first, because ProcessSecurityHeader relies on the tree and the paths
		/// that LoadRootSoap sets during ReadIncomingParts.
		/// </summary>
		private void Decode()
		{
			ReadIncomingParts();
			ProcessSecurityHeader();
		}

		private void BeforeAction()
		{
		}

		private void AfterAction()
		{
		}

		private void BeforeDecode()
		{
		}

		private void BeforeEncode()
		{
		}


		/// <summary>
		/// Runs one action at a time. An EngineException is reported through OnError and then
		/// rethrown to the caller. The finally block clears the action code, so the instance can be
		/// used again even after other exception types, which skip OnError.
		/// </summary>
		private void RunAction(int action)
		{
			if (_currentAction != 0)
			{
				throw new EngineException(1243, "Component is busy.");
			}
			EngineException error = null;
			try
			{
				_currentAction = action;
				// BeforeAction and AfterAction run only for encode and decode actions, never for a
				// reset.
				if (_currentAction != 0 && _currentAction != 1)
				{
					BeforeAction();
				}
				switch (_currentAction)
				{
					case 0:
					case 1:
					{
						ResetState();
						break;
					}
					case 2:
					case 3:
					case 4:
					{
						LogInfo("Starting SOAP encoding");
						BeforeEncode();
						Encode();
						LogInfo("Finished SOAP encoding");
						break;
					}
					case 5:
					case 6:
					case 7:
					{
						LogInfo("Starting SOAP decoding");
						BeforeDecode();
						Decode();
						LogInfo("Finished SOAP decoding");
						break;
					}
				}
			} 
			catch (EngineException ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					OnError(error.GetCode(), error.GetDescription());
				}
				if (_currentAction != 0 && _currentAction != 1)
				{
					AfterAction();
				}
				_currentAction = 0;
			}
			if (error != null)
			{
				throw error;
			}
		}

		public  Core.ObjectList GetAllParts()
		{
			return _parts;
		}

		public  string GetMimeBoundary()
		{
			return _boundary.GetValue();
		}

		public  string GetDebugFilter()
		{
			return _debugFilter;
		}

		public  void SetDebugFilter(string filter)
		{
			_debugFilter = filter;
		}

		/// <summary>
		/// Clears per-message state so the next message starts fresh. It closes and drops all
		/// attachments and the root part, empties buffers, paths and key and token lists, and
		/// restores defaults for prefixes, flags, token formats and the debug level and filter.
		/// Certificates, algorithms, the password, the MIME root id, the signed header list, the
		/// required element, the body child id and the stored signer actor keep their values.
		/// </summary>
		public  void ResetState()
		{
			_currentAction = 0;
			for (int i = 0; i < _parts.Size();i++)
			{
				((MimeAttachment)_parts.Get(i)).Close();
			}
			_parts.Clear();
			if (_bodyPart != null)
			{
				_bodyPart.Close();
				_bodyPart = null;
			}
			_pendingHeaders = ProcessorBase.EmptyBytes;
			_rootSoap.Clear();
			_rootEncoding = DefaultEncoding;
			_sourceStream = null;
			_mimeReader = null;
			_destinationStream = null;
			_contentType.Clear();
			_startId.Clear();
			_boundary.Clear();
			_headerPayload.Clear();
			_signedHeaderId.Clear();
			_encryptHeaderPayload = false;
			_signHeaderPayload = true;
			_bodyPayload.Clear();
			_encryptBodyPayload = true;
			_securityPath.Clear();
			_usernameTokenPath.Clear();
			_encryptedKeyIds.Clear();
			_encryptedKeyPaths.Clear();
			_decryptedKeys.Clear();
			_tokenIds.Clear();
			_tokenValueTypes.Clear();
			_tokenValues.Clear();
			_tree.Reset();
			_debugLevel = 1;
			_debugFilter = LogAllFilter;
			_contentDecrypted = false;
			_hasSignatures = false;
			_username = "";
			_securityActor = "";
			_inclusiveNamespacesPrefixes = "";
			_includeUsernameToken = false;
			_nonceEnabled = true;
			_wssePrefix = "wsse";
			_wsuPrefix = "wsu";
			_contentTypeHeader.Clear();
			_signingTokenFormat = 0;
			_encryptionTokenFormat = 0;
			SetSoapPrefix(DefaultSoapPrefix);
			_buildInclusiveNamespaces = true;
			_debugKeyIds.Clear();
			_debugKeys.Clear();
			_transformHeaderPayload = false;
			_transformBodyPayload = false;
			_excludeBodyIdForUnsigned = false;
			_timestampTtl = 0;
			_signTimestamp = false;
		}

		public string GetRootSoapText()
		{
			return _rootSoap.ToText();
		}

		public Core.ObjectList GetParts()
		{
			return _parts;
		}

		public  void SetDebugLog(LogFileTarget log)
		{
			_debugLog = log;
		}

		/// <summary>
		/// Gives the pending header bytes and HeaderDecoder to
		/// XmlSecurityUtil.ApplyReferenceEncryption for this part. FindPartById treats a false
		/// result as the end of the parts.
		/// </summary>
		private bool ApplyPartHeaders(MimeAttachment part)
		{
			return XmlSecurityUtil.ApplyReferenceEncryption(part, _pendingHeaders, HeaderDecoder);
		}

		/// <summary>
		/// Stores the Content-Type as the pending headers and parses it through a throwaway
		/// MimeAttachment, taking the start and boundary parameters from its note. The finally
		/// block closes the part even if parsing fails. Because _pendingHeaders is now non-empty,
		/// ReadIncomingParts does not read a header block from the stream.
		/// </summary>
		public void ParseMimeContentType(string contentType)
		{
			_contentType.SetValue(contentType);
			_pendingHeaders = _contentType.GetBytes();
			MimeAttachment part = null;
			try
			{
				try
				{
					part = new MimeAttachment();
					part.Initialize(_mimeRootId.GetValue());
				}
				catch (IOException ex)
				{
					FailWith(1224, ex);
				}
				ApplyPartHeaders(part);
				TextBuffer note = new TextBuffer();
				part.CopyNoteTo(note);
				Core.ObjectList facts = Fact.ParseFacts(note.GetValue());
				for (int i = 0; i < facts.Size(); i++)
				{
					Fact fact = (Fact) facts.Get(i);
					if (fact.KeyMatches("start"))
					{
						_startId.SetValue(StringUtilities.TrimQuotes(fact.GetValue()));
						// Surrounding angle brackets are removed, so start="<root1>" leaves root1,
						// which FindPartById then matches as a content id.
						if (_startId.StartsWith("<") && _startId.EndsWith(">"))
						{
							_startId.RemoveFirst(1);
							_startId.SetLength(_startId.GetLength() - 1);
						}
					}
					else
					{
						if (fact.KeyMatches("boundary"))
						{
							_boundary.SetValue(fact.GetValue());
						}
					}
				}
			}
			finally
			{
				if (part != null)
				{
					part.Close();
				}
			}
		}

		/// <summary>
		/// Fills _rootSoap from the source stream in one of three ways. A header block that begins
		/// with '&lt;' is the envelope itself. A message without a boundary is read to its end as
		/// one part. A multipart message is scanned for the part whose content id equals the start
		/// id. LoadRootSoap then parses the result.
		/// </summary>
		public void ReadIncomingParts()
		{
			Core.StreamHelper input = _sourceStream;
			// With incoming debug output enabled, reads go through SmimeLogStream together with
			// the debug log, the .in extension and the content type.
			if (IsDebugDirectionEnabled(IncomingDirection))
			{
				input = new SmimeLogStream(input, _debugLog, InputFileExtension, _contentType.GetValue());
			}
			_mimeReader = new MimeReader(input, ProcessorBase.HeaderSeparator);
			MimeReader reader = _mimeReader;
			// No Content-Type was given through ParseMimeContentType, so the header block is read
			// from the stream up to ProcessorBase.HeaderSeparator, and a CRLF is appended.
			if (_pendingHeaders.Length == 0)
			{
				ByteBuffer headers = new ByteBuffer();
				headers.Append(reader.ReadToDelimiter());
				if (_skipHeadingEmptyLines)
				{
					// With SkipHeadingEmptyLines, leading CRLF pairs are removed two bytes at a
					// time, so "\r\n\r\n<soap:Envelope" starts at the '<'.
					while (headers.StartsWith(ProcessorBase.NewLineBytes))
					{
						headers.Remove(0, 2);
					}
				}
				headers.Append(ProcessorBase.NewLineBytes);
				_pendingHeaders = headers.ToArray();
			}
			_rootSoap.SetEncoding(_rootEncoding);
			// 60 is the ASCII code of '<'. Such a block is XML rather than MIME headers, so it is
			// taken directly as the root SOAP text.
			if (_pendingHeaders[0] == 60)
			{
				_rootSoap.Append(_pendingHeaders);
			}
			else
			{
				// Without a boundary the message has a single part. Everything left on the stream
				// is appended 1024 bytes at a time until Read returns zero or less.
				if (_boundary.GetLength() == 0)
				{
					reader.SetDelimited(false);
					reader.SetDelimiter(ProcessorBase.EmptyBytes);
					byte[] buffer = new byte[1024];
					while (true)
					{
						try
						{
							int count = reader.Read(buffer);
							if (count <= 0)
							{
								break;
							}
							_rootSoap.Append(buffer, 0, count);
						}
						catch (IOException ex)
						{
							FailWith(1224, ex);
						}
					}
					LogInfo("Read Only one part:");
					LogInfo(_rootSoap.ToText());
				}
				else
				{
					// For multipart input the delimiter becomes "--" plus the boundary and the
					// preamble is skipped. FindPartById then reads parts until the start id
					// matches, and the message fails with 1225 if the parts run out first.
					reader.SetDelimited(true);
					reader.SetDelimiter(StringUtil.GetBytes("--" + _boundary.GetValue()));
					reader.SkipPreamble(HeaderDecoder);
					_bodyPart = FindPartById(_startId.GetValue());
					if (_bodyPart == null)
					{
						Fail(1225, "Cannot find body part.");
					}
					// A root part found earlier may not have had its content read yet, so it is
					// decoded here before its content is copied into _rootSoap.
					if (!_bodyPart.IsBuffered())
					{
						try
						{
							DecodePartContent(_bodyPart, _mimeReader, _boundary);
						}
						catch (IOException ex)
						{
							FailWith(1224, ex);
						}
					}
					try
					{
						_bodyPart.WriteContentFrom(_rootSoap);
					}
					catch (IOException ex)
					{
						FailWith(1224, ex);
					}
				}
			}
			LoadRootSoap();
			// The .ieb dump holds the envelope as read, before ProcessSecurityHeader decrypts
			// anything.
			if (IsDebugDirectionEnabled(IncomingMessageFilter))
			{
				_debugLog.WriteBytes(InboundEncryptedExtension, _rootSoap.ToArray());
			}
		}

		/// <summary>
		/// Reparses _rootSoap into _tree with prefixes ignored, then derives state from it: the
		/// SOAP version, the path of the Security header holding the UsernameToken, the path of the
		/// Security header used for signatures and keys, the extra header payload, and the body
		/// payload. It runs after reading and again after every decryption, so each value is found
		/// again from the current text.
		/// </summary>
		private void LoadRootSoap()
        {
			_tree.Reset();
			_tree.SetIgnorePrefixes(true);
			try
			{
				if (_debugLevel >= 2)
				{
					LogDebug("Loading root soap:" + _rootSoap.ToText());
				}
				_tree.SetInputData(_rootSoap.ToText());
			}
			catch (Exception ex)
			{
				FailWith(1226, ex);
			}
			_tree.SetXPath("/Envelope");
			SetSoapPrefix(_tree.GetPrefix());
			// The version is only re-derived when the envelope has a prefix and that prefix's
			// declaration is found; otherwise _soapVersion keeps its earlier value. Any namespace
			// other than SOAP 1.1 gives version 2.
			if (!StringUtil.IsNullOrEmpty(_soapPrefix))
			{
				for (int i = 0; i < _tree.GetNamespaces().Size(); i++)
				{
					NamespaceDecl declaration = (NamespaceDecl)_tree.GetNamespaces().Get(i);
					if (declaration.GetPrefix().Equals(_soapPrefix))
					{
						if (declaration.GetNamespaceUri().Equals(SoapEnvelopeNamespace))
						{
							_soapVersion = 1;
							break;
						}
						_soapVersion = 2;
						break;
					}
				}
			}
			if (_tree.Exists("/Envelope/Header"))
			{
				_tree.SetXPath("/Envelope/Header");
				string actorAttribute = (_soapVersion == 1) ? "actor" : "role";
				_securityPath.Clear();
				_usernameTokenPath.Clear();
				// A configured actor comes first. Its Security header is used for the username
				// token only if it actually contains one.
				if (_securityActor.Length > 0)
				{
					string actorPath = "/Envelope/Header/Security[@" + actorAttribute + "=\"" + _securityActor + "\"]";
					if (_tree.Exists(actorPath + "/UsernameToken"))
					{
						_usernameTokenPath.SetValue(actorPath);
					}
				}
				// Otherwise the parent of the first Security/UsernameToken is used, which is that
				// Security element's own path.
				if (_usernameTokenPath.GetLength() <= 0)
				{
					string tokenPath = "/Envelope/Header/Security/UsernameToken";
					if (_tree.Exists(tokenPath))
					{
						_usernameTokenPath.SetValue(_tree.SelectNode(tokenPath).GetParent().GetPath());
					}
				}
				bool hasSecurity = false;
				// A stored signer actor selects the signature Security header directly by its
				// actor or role attribute. No scan runs in that case, so no extra header payload
				// is collected and hasSecurity stays false, which skips the 1201 check below.
				if (_signerHeaderXpath.GetLength() > 0)
				{
					string signerPath = "/Envelope/Header/Security[@" + actorAttribute + "=\"" + _signerHeaderXpath.GetValue() + "\"]";
					if (_tree.Exists(signerPath))
					{
						_securityPath.SetValue(signerPath);
					}
				}
				else
				{
					// Otherwise the Header children are scanned in document order.
					string path = "/Envelope/Header";
					_tree.SetXPath(path);
					Core.ObjectList children = _tree.GetChildren();
					int securityCount = 0;
					bool found = false;
					for (int i = 0; i < children.Size(); i++)
					{
						XmlNode child = (XmlNode) children.Get(i);
						if (child.IsNamed("Security"))
						{
							hasSecurity = true;
							securityCount++;
							// Only Security headers without a UsernameToken are candidates, and
							// only until one without an actor has been chosen.
							if (!found && child.SelectChild("UsernameToken") == null)
							{
								string actor = null;
								for (int j = 0; j < child.Attributes.Size(); j++)
								{
									AtomLink attribute = (AtomLink) child.Attributes.Get(j);
									if (attribute.IsNamed(actorAttribute))
									{
										actor = attribute.GetValue();
										_signerHeaderXpath.SetValue(actor);
										break;
									}
								}
								// A header without an actor attribute is chosen by position. For
								// example, the second Security child gives
								// /Envelope/Header/Security[2], because the counter counts only
								// Security siblings, as XPath positions do.
								if (StringUtil.IsNullOrEmpty(actor))
								{
									found = true;
									path = path + "/Security[" + securityCount + "]";
									_securityPath.SetValue(path);
								}
								else
								{
									if (_usernameTokenPath.GetLength() <= 0)
									{
										path = "/Envelope/Header/Security[@" + actorAttribute + "=\"" + _signerHeaderXpath.GetValue() + "\"]";
										if (_tree.Exists(path))
										{
											_securityPath.SetValue(path);
										}
									}
								}
							}
						}
						else
						{
							// Each non-Security header child becomes the extra header payload,
							// first canonicalized with exclusive C14N when
							// TransformSoapHeaderPayload is set. Since AddExtraHeader replaces the
							// payload, the last such child wins, and its wsu:Id is kept as the
							// signed header id.
							if (_transformHeaderPayload)
							{
								string transformed = XmlSecurityUtil.TransformXmlSigned(_rootSoap.ToText(), _tree.GetXPath(), ExclusiveC14nNamespace, "", true);
								ElementTree headerTree = new ElementTree(null, new object());
								headerTree.SetIgnorePrefixes(true);
								headerTree.SetInputData(transformed);
								headerTree.SetXPath("/Header/");
								AddExtraHeader(headerTree.GetInnerXml());
							}
							else
							{
								AddExtraHeader(_tree.GetSourceText(child.StartOffset, child.EndOffset));
							}
							_signedHeaderId.SetValue(XmlSecurityUtil.GetQualifiedAttributeValue(child, "Id", WssUtilityNamespace));
						}
						// Scanning stops once a signature header has been chosen and a header
						// payload exists; later children are not examined.
						if (found && _headerPayload.Length() > 0)
						{
							break;
						}
					}
				}
				// A message that has Security headers but no usable one is rejected with code
				// 1201.
				if (hasSecurity && _usernameTokenPath.GetLength() <= 0 && _securityPath.GetLength() <= 0)
				{
					Fail(1201, "Cannot find valid Securty node or UsernameToken.");
				}
			}
			if (_tree.Exists("/Envelope/Body"))
			{
				_tree.SetXPath("/Envelope/Body");
				// The Body's inner XML becomes the body payload. With TransformSoapBodyPayload,
				// the Body is canonicalized with exclusive C14N first and the inner XML is taken
				// from that form.
				if (_transformBodyPayload)
				{
					string transformed = XmlSecurityUtil.TransformXmlSigned(_rootSoap.ToText(), _tree.GetXPath(), ExclusiveC14nNamespace, "", true);
					ElementTree bodyTree = new ElementTree(null, new object());
					bodyTree.SetIgnorePrefixes(true);
					bodyTree.SetInputData(transformed);
					bodyTree.SetXPath("/Body/");
					SetBodyXml(bodyTree.GetInnerXml());
				}
				else
				{
					SetBodyXml(_tree.GetInnerXml());
				}
			}
		}

		/// <summary>
		/// Copies one MIME part's body from the reader into part up to the next boundary delimiter,
		/// then marks the part buffered and encodes it. A CRLF at the end of a chunk is held back
		/// and written only if more data follows, so the line break before the boundary line never
		/// becomes content. It always returns true; read failures surface as IOException.
		/// </summary>
		public static bool DecodePartContent(MimeAttachment part, MimeReader reader, TextBuffer boundary)
		{
			reader.SetDelimited(false);
			reader.SetDelimiter(ProcessorBase.HeaderSeparator);
			reader.SetDelimited(true);
			reader.SetDelimiter(StringUtil.GetBytes("--" + boundary.GetValue()));
			byte[] buffer = new byte[4096];
			byte[] pendingLineEnd = null;
			while (true)
			{
				int count = reader.Read(buffer);
				if (count <= 0)
				{
					break;
				}
				if (pendingLineEnd != null)
				{
					part.WriteEncoded(pendingLineEnd, 0, pendingLineEnd.Length);
					pendingLineEnd = null;
				}
				// Example: a last chunk ending in "...data\r\n" is written as "...data", and the
				// held CRLF is dropped because no further chunk arrives.
				if (count > 1 && buffer[count - 2] == 13 && buffer[count - 1] == 10)
				{
					pendingLineEnd = ProcessorBase.NewLineBytes;
					count -= 2;
				}
				else
				{
					// A full 4096-byte chunk that ends in CR may have its LF in the next chunk, so
					// one more byte is read. LF turns the pair into a held-back CRLF; any other
					// byte is appended and all 4097 bytes are written; end of stream, a negative
					// value, leaves the chunk to be written as it is.
					if (count == buffer.Length && buffer[count - 1] == 13)
					{
						int next = reader.ReadByte();
						if (next == 10)
						{
							pendingLineEnd = ProcessorBase.NewLineBytes;
							count--;
						}
						else
						{
							if (next >= 0)
							{
								byte[] extended = new byte[count + 1];
								Core.ArrayCopyHelper.Copy(buffer, 0, extended, 0, count);
								extended[count] = (byte)(next & 255);
								part.WriteEncoded(extended, 0, count + 1);
								continue;
							}
						}
					}
				}
				part.WriteEncoded(buffer, 0, count);
			}
			part.SetBuffered(true);
			part.EncodeToContentBuffer();
			return true;
		}

		private bool AllowMissingSeparator()
		{
			return false;
		}

		/// <summary>
		/// Signing certificate for outgoing messages. It is the fallback certificate, or the
		/// decryption certificate when no fallback is set and signer fallback is disabled. Null
		/// means BuildEnvelope writes no signature.
		/// </summary>
		private CertificateHandle GetSignerCertificate()
		{
			CertificateHandle certificate = GetFallbackCertificate();
			if (certificate == null && !IsSignerFallbackEnabled())
			{
				certificate = GetDecryptionCertificate();
			}
			return certificate;
		}

		/// <summary>
		/// Reads the next part's headers after a boundary delimiter into _pendingHeaders and
		/// reports whether any were found. A leading "--" marks the closing delimiter and ends the
		/// parts. A leading CRLF is the end of the delimiter line; it is stripped and a CRLF is
		/// appended to the header block.
		/// </summary>
		private bool ReadNextPartHeaders()
		{
			MimeReader reader = _mimeReader;
			reader.SetDelimited(false);
			reader.SetDelimiter(ProcessorBase.HeaderSeparator);
			byte[] line = reader.ReadToDelimiter();
			if (line.Length == 0 && AllowMissingSeparator())
			{
				line = reader.ReadToDelimiter();
				if (line.Length != 0 && !ByteBuffer.StartsWith(line, StringUtil.GetBytes("--")) && !ByteBuffer.StartsWith(line, ProcessorBase.NewLineBytes))
				{
					ByteBuffer prefixed = new ByteBuffer(ProcessorBase.NewLineBytes);
					prefixed.Append(line);
					line = prefixed.ToArray();
				}
			}
			// The closing delimiter is "--boundary--", so after the delimiter itself the remaining
			// text begins with "--".
			if (ByteBuffer.StartsWith(line, StringUtil.GetBytes("--")))
			{
				return false;
			}
			if (ByteBuffer.StartsWith(line, ProcessorBase.NewLineBytes))
			{
				ByteBuffer headers = new ByteBuffer();
				headers.Append(line, 2, line.Length-2);
				headers.Append(ProcessorBase.NewLineBytes);
				_pendingHeaders = headers.ToArray();
			}
			else
			{
				_pendingHeaders = ProcessorBase.EmptyBytes;
			}
			return _pendingHeaders.Length > 0;
		}

		/// <summary>
		/// Verifies one ds:Signature. It reads the key from KeyInfo, which may set the signing
		/// certificate, and canonicalizes the SignedInfo at signaturePath with the declared
		/// algorithm and prefix list. It then checks the RSA signature value and recomputes and
		/// compares every Reference digest. Every failure throws EngineException, so a normal
		/// return means all checks passed.
		/// </summary>
		private void VerifySignature(XmlNode signature, string signaturePath)
		{
			XmlNode canonicalization = XmlSecurityUtil.FindFirstElement(signature, "CanonicalizationMethod", XmlDsigNamespace);
			string canonicalizationAlgorithm = XmlSecurityUtil.GetAttributeValue(canonicalization, "Algorithm");
			string signatureMethod = XmlSecurityUtil.GetUniqueAttributeValue(signature, "SignatureMethod", XmlDsigNamespace, "Algorithm");
			string signatureValue = XmlSecurityUtil.GetUniqueElementText(signature, "SignatureValue", XmlDsigNamespace);
			string prefixList = XmlSecurityUtil.GetUniqueAttributeValue(canonicalization, "InclusiveNamespaces", ExclusiveC14nNamespace, "PrefixList");
			XmlNode keyInfo = XmlSecurityUtil.FindFirstElement(signature, "KeyInfo", XmlDsigNamespace);
			// Captured before NotifySignerKey because that call may fill the signing certificate
			// from the message. Only a certificate obtained that way gets its chain validated.
			bool signerUnknown = (GetSigningCertificate() == null);
			NotifySignerKey(keyInfo);
			string transformed = TransformSignature(canonicalizationAlgorithm, prefixList, signaturePath, "", null);
			try
			{
				XmlSecurityUtil.VerifyRsaSignature(transformed, GetSigningCertificate(), signatureMethod, signatureValue);
				if (signerUnknown && GetSigningCertificate() != null)
				{
					ValidateSignerChain();
				}
			}
			catch (Exception ex)
			{
				// Any exception from verification or chain validation, including the
				// EngineException from ValidateSignerChain, is raised again as code 1227 with the
				// original message.
				FailWith(1227, ex);
			}
			XmlNode envelope = _tree.SelectNode("/Envelope");
			Core.ObjectList references = XmlSecurityUtil.FindElementsByName(signature, "Reference", XmlDsigNamespace);
			for (int i = 0; i < references.Size(); i++)
			{
				XmlNode reference = (XmlNode) references.Get(i);
				string uri = XmlSecurityUtil.GetAttributeValue(reference, "URI");
				LogDebug("Verify ref uri=" + uri);
				string digestMethod = XmlSecurityUtil.GetUniqueAttributeValue(reference, "DigestMethod", XmlDsigNamespace, "Algorithm");
				string expectedDigest = XmlSecurityUtil.GetUniqueElementText(reference, "DigestValue", XmlDsigNamespace);
				string transform = XmlSecurityUtil.GetUniqueAttributeValue(reference, "Transform", XmlDsigNamespace, "Algorithm");
				string referencePrefixList = XmlSecurityUtil.GetUniqueAttributeValue(reference, "InclusiveNamespaces", ExclusiveC14nNamespace, "PrefixList");
				MimeAttachment part = null;
				string actualDigest = "";
				TextBuffer rawDigest = new TextBuffer();
				// A "#id" reference is digested over the current _rootSoap text, which has already
				// been decrypted at this point.
				if (uri.StartsWith("#", StringComparison.Ordinal))
				{
					string referenceId = StringUtil.Substring(uri, 1);
					actualDigest = ComputeReferenceDigest(_rootSoap.ToText(), referenceId, transform, referencePrefixList, digestMethod, envelope.GetPrefix(), envelope.GetNamespaceUri());
				}
				else
				{
					// A cid: reference points at an attachment. The digest name is the text after
					// # in DigestMethod, so ...xmlenc#sha256 gives sha256.
					if (uri.StartsWith("cid:", StringComparison.Ordinal))
					{
						string contentId = StringUtil.Substring(uri, 4);
						part = FindPartById(contentId);
						if (part == null)
						{
							Fail(1225, "Cannot find part with id: " + contentId + " to verify.");
						}
						else
						{
							string digestName = StringUtil.Substring(digestMethod, digestMethod.IndexOf('#')+1);
							part.SetDigestAlgorithm(digestName);
							part.SetSignatureTransform(transform);
							TextBuffer digest = new TextBuffer();
							try
							{
								part.ComputeDigests(digest, false, rawDigest);
							}
							catch (IOException ex)
							{
								FailWith(1224, ex);
							}
							actualDigest = StringUtil.ToHexString(digest.GetBytes());
						}
					}
					else
					{
						Fail(1228, "Unknown reference: " + uri);
					}
				}
				LogDebug("Verify ref DigestValue=" + expectedDigest);
				LogDebug("Verify ref ActualDigest=" + actualDigest);
				bool matches = expectedDigest.Equals(actualDigest);
				// rawDigest is only filled for attachments, where ComputeDigests also produces a
				// digest of the content without canonicalization; that digest is tried second.
				if(!matches && rawDigest.GetLength() > 0)
                {
					LogError("ExcC14n digest match failed. Checking digest with no canonicalization.");
					matches = expectedDigest.Equals(StringUtil.ToHexString(rawDigest.GetBytes()));
				}
				if (!matches)
				{
					// For an attachment, the transform, the headers and the transformed content
					// are logged before the check fails with code 1229.
					if (part != null)
					{
						LogError("Attachment Uri:" + uri);
						LogError("Attachment transform:" + part.GetSignatureTransform());
						TextBuffer headers = new TextBuffer();
						part.WriteHeaders(headers);
						LogError("Attachment transformed headers:" + headers.GetValue());
						LogError("Attachment transformed content:");
						try
						{
							ByteBuffer content = new ByteBuffer();
							LogErrorStream(part.PrepareSignedContent(false, content));
						}
						catch (IOException ex)
						{
							LogError("Not able to read transformed content." + EngineException.GetMessage(ex));
						}
					}
					Fail(1229, "Digest verification failed for: " + uri + ", Expected: " + expectedDigest + ", but was: " + actualDigest);
				}
			}
		}

		/// <summary>
		/// Checks the signing certificate's chain against the CAs in _signerCaCertificates, loading
		/// each with the same constructor arguments that ResolveTokenCertificate uses for PKIPath
		/// tokens. Validation only runs when a trusted chain is required or at least one CA is
		/// configured. A non-zero validator result becomes the exception code.
		/// </summary>
		private void ValidateSignerChain()
		{
			Core.ObjectList caCertificates = new Core.ObjectList();
			for (int i = 0; i < _signerCaCertificates.Size(); i++)
			{
				string caCertificate = (string) _signerCaCertificates.Get(i);
				CertificateHandle certificate = new CertificateHandle(7, caCertificate, "", "*");
				caCertificates.Add(certificate);
			}
			if (_requireTrustedChain || caCertificates.Size() > 0)
			{
				CertChainValidator validator = new CertChainValidator();
				validator.SetCaCertificates(caCertificates);
				int result = validator.Validate(GetSigningCertificate());
				if (result != 0)
				{
					throw new EngineException(result, "The signature value is ok, but the signer cert chain is not trusted. Code: " + result);
				}
			}
		}

		/// <summary>
		/// Decrypts one xenc:EncryptedData. It finds the symmetric key through the KeyInfo
		/// reference id, unwrapping and caching the matching EncryptedKey on first use. A cid:
		/// CipherReference decrypts an attachment in place and returns an empty string; an inline
		/// CipherValue returns its plaintext as text in the root encoding.
		/// </summary>
		private string DecryptEncryptedData(XmlNode encryptedData)
		{
			string dataId = XmlSecurityUtil.GetAttributeValue(encryptedData, "Id");
			string mimeType = XmlSecurityUtil.GetAttributeValue(encryptedData, "MimeType");
			string dataType = XmlSecurityUtil.GetAttributeValue(encryptedData, "Type");
			string algorithm = XmlSecurityUtil.GetUniqueAttributeValue(encryptedData, "EncryptionMethod", XmlEncNamespace, "Algorithm");
			string keyId = "";
			XmlNode keyInfo = XmlSecurityUtil.FindFirstElement(encryptedData, "KeyInfo", XmlDsigNamespace);
			// The key id is the URI of a Reference in either WS-Security namespace, with its
			// leading # removed. Without KeyInfo, keyId stays empty.
			if (keyInfo != null)
			{
				keyId = XmlSecurityUtil.GetUniqueAttributeValue(keyInfo, "Reference", WssSecurityNamespace2004, "URI");
				if (StringUtil.IsNullOrEmpty(keyId))
				{
					keyId = XmlSecurityUtil.GetUniqueAttributeValue(keyInfo, "Reference", WssSecurityNamespace2011, "URI");
				}
				if (StringUtil.IsNullOrEmpty(keyId))
				{
					Fail(1230, "Could not find key id for: " + dataId);
				}
				if (!keyId.StartsWith("#", StringComparison.Ordinal))
				{
					Fail(1230, "Invalid key reference id: " + keyId);
				}
				keyId = StringUtil.Substring(keyId, 1);
			}
			ByteBuffer2 key = new ByteBuffer2();
			int keyIndex = -1;
			// With a key id, the loop stops at the EncryptedKey whose Id matches. Without one,
			// keyIndex is never set, so every listed key is unwrapped and cached, and the first
			// key is chosen after the loop.
			for (int i = 0; i < _encryptedKeyIds.Size(); i++)
			{
				if (StringUtil.IsNullOrEmpty(keyId) || _encryptedKeyIds.Get(i).Equals(keyId))
				{
					if (_encryptedKeyIds.Get(i).Equals(keyId))
					{
						keyIndex = i;
					}
					key = (ByteBuffer2)_decryptedKeys.Get(i);
					// null here means not yet unwrapped. Later EncryptedData elements that refer
					// to the same key reuse the cached value.
					if (key == null)
					{
						LogDebug("Decrypting Key: " + keyId);
						XmlNode encryptedKey = _tree.SelectNode(_encryptedKeyPaths.Get(i).ToString());
						XmlNode method = XmlSecurityUtil.FindFirstElement(encryptedKey, "EncryptionMethod", XmlEncNamespace);
						string keyAlgorithm = XmlSecurityUtil.GetAttributeValue(method, "Algorithm");
						LogDebug("Algorithm: " + keyAlgorithm);
						string oaepText = XmlSecurityUtil.GetUniqueElementText(method, "OAEPparams", XmlEncNamespace);
						TextBuffer oaepParams = new TextBuffer();
						if (!StringUtil.IsNullOrEmpty(oaepText))
						{
							LogDebug("OAEPparaams: "+oaepText);
							oaepParams.SetValue(oaepText);
							oaepParams.Trim();
							oaepParams.DecodeBase64();
						}
						string mgf = XmlSecurityUtil.GetUniqueAttributeValue(method, "MGF", XmlEnc11Namespace, "Algorithm");
						// For RSA-OAEP key transport a missing MGF defaults to MGF1 with SHA-1.
						if (keyAlgorithm.Equals("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") || keyAlgorithm.Equals("http://www.w3.org/2009/xmlenc11#rsa-oaep"))
						{
							if (StringUtil.IsNullOrEmpty(mgf))
                            {
								mgf = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
							}
							LogDebug("MGF:" + mgf);
						}
						string digestMethod = XmlSecurityUtil.GetUniqueAttributeValue(method, "DigestMethod", XmlDsigNamespace, "Algorithm");
						LogDebug("DigestMethod: " + digestMethod);
						string cipherValue = XmlSecurityUtil.GetUniqueElementText(XmlSecurityUtil.FindFirstElement(encryptedKey, "CipherValue", XmlEncNamespace), "CipherValue", XmlEncNamespace);
						LogDebug("CipherValue: " + cipherValue);
						// The credential event is raised before the decryption certificate is
						// read, so a certificate set during that event is the one used.
						NotifyRecipientKey(i, algorithm);
						if (GetDecryptionCertificate() == null)
						{
							if (_debugLevel >= 2 && _debugKeys.Size() > 0)
							{
								LogDebug("It seems that we are debugging, Certificate is null, but we have debug symmetric key, let's continue.");
							}
							else
							{
								Fail(1238, "Cannot decrypt key. No certificate is specified.");
							}
						}
						key = new ByteBuffer2();
						try
						{
							LogDebug("doDecryptKey now");
							// In debug mode a single debug key is used whatever its id, while
							// several keys are matched by id ignoring case. If none matches, the
							// key stays empty and the certificate path below runs.
							if (GetDecryptionCertificate() == null && _debugLevel >= 2 && _debugKeys.Size() > 0)
							{
								LogDebug("It seems that we are debugging, Certificate is null, try use debug symmetric key");
								if (_debugKeys.Size() == 1)
								{
									LogDebug("There is only one debug symmetric key, just use it: " + _debugKeys.Get(0));
									if(_debugKeyIds.Size() == 1)
                                    {
										LogDebug("There is only one debug symmetric key, its key id is: "+_debugKeyIds.Get(0));
									}
									key.SetBytes(StringUtil.HexToBytes(_debugKeys.Get(0).ToString()));
								}
								else
								{
									LogDebug("Try to find debug symmetric key, by key id: " + keyId);
									for (int j = 0; j < _debugKeyIds.Size(); j++)
									{
										if(StringUtil.EqualsIgnoreCase(_debugKeyIds.Get(j).ToString(), keyId))
                                        {
											string debugKey = _debugKeys.Get(j).ToString();
											LogDebug("OK, found debug symmetric key: " + debugKey);
											key.SetBytes(StringUtil.HexToBytes(debugKey));
											break;
										}
									}
								}
							}
							// An empty key means no debug key applied.
							// XmlSecurityUtil.WrapSymmetricKey then gets the cipher value, digest
							// method, MGF, OAEP parameters and the decryption certificate, and
							// writes the result into key.
							if (key.GetLength() == 0)
							{
								XmlSecurityUtil.WrapSymmetricKey(cipherValue, digestMethod, GetDecryptionCertificate(), mgf, oaepParams.GetValue(), key);
							}
							// At level 2 the key is also logged in the id|hex form that the
							// DebugSymmetricKey setting accepts, so a later run can reuse it
							// without the certificate.
							if (_debugLevel >= 2)
							{
								LogDebug("decrypted symmetric key:" + StringUtil.ToHexString(key.ToArray()));
							    LogDebug("DebugSymmetricKey=" + keyId + "|" + StringUtil.ToHexString(key.ToArray()));
							}
							_decryptedKeys.SetAt(key, i);
						}
						catch (EngineException ex)
						{
							string requiredIssuer = XmlSecurityUtil.GetUniqueElementText(encryptedKey, "X509IssuerName", XmlDsigNamespace);
							string requiredSerial = XmlSecurityUtil.GetUniqueElementText(encryptedKey, "X509SerialNumber", XmlDsigNamespace);
							string message = "Cannot decrypt key. This may indicate the incorrect certificate is specified.";
							if (!StringUtil.IsNullOrEmpty(requiredIssuer))
							{
								CertificateHandle certificate = GetDecryptionCertificate();
								if (!requiredIssuer.Equals(certificate.GetIssuer()))
								{
									message = message + " The required certificate's issuer is: '" + requiredIssuer + "' but the specified certificate's issuer is '"
										+ certificate.GetIssuer() + "'.";
								}
								if (!requiredSerial.Equals(certificate.GetSerialNumber()))
								{
									string serialHex = certificate.GetSerialNumber();
									string serialDecimal = TradingPartnerCertificate.HexToDecimalString(serialHex);
										message = message + " The required certificate's serial number is: '" + requiredSerial + "' but the specified certificate's serial number is '" + serialDecimal + "' (Hex:'" + serialHex + "').";
								}
							}
							message = message + " Inner Exception: " + ex.GetDescription();
							Fail(1238, message);
						}
					}
					if (keyIndex >= 0)
					{
						break;
					}
				}
			}
			// Without a key id the first cached key is used. A named key that was never found
			// fails with code 1230.
			if (keyIndex < 0)
			{
				if (StringUtil.IsNullOrEmpty(keyId) && _decryptedKeys.Size() > 0)
				{
					keyIndex = 0;
					key = (ByteBuffer2)_decryptedKeys.Get(0);
				}
				else
				{
					Fail(1230, "Cannot find key for id: " + keyId);
				}
			}
			XmlNode cipherData = XmlSecurityUtil.FindFirstElement(encryptedData, "CipherData", XmlEncNamespace);
			XmlNode cipherReference = XmlSecurityUtil.FindFirstElement(cipherData, "CipherReference", XmlEncNamespace);
			string cipherText = XmlSecurityUtil.GetUniqueElementText(cipherData, "CipherValue", XmlEncNamespace);
			if (cipherReference == null && StringUtil.IsNullOrEmpty(cipherText))
			{
				Fail(1231, "No CipherReference or CipherValue node found in: " + dataId);
			}
			// A CipherReference must be a cid: URI. The attachment is marked verified, given the
			// EncryptedData Type as its security mode, processed in place with the key, and given
			// the MimeType as its content type when one is present.
			if (cipherReference != null)
			{
				string referenceUri = XmlSecurityUtil.GetAttributeValue(cipherReference, "URI");
				if (!referenceUri.StartsWith("cid:", StringComparison.Ordinal))
				{
					Fail(1232, "Only cid references are supported.");
				}
				string contentId = StringUtil.Substring(referenceUri, 4);
				if (StringUtil.IsNullOrEmpty(contentId))
				{
					Fail(1226, "Bad format, the cid is empty.");
				}
				XmlSecurityUtil.GetUniqueAttributeValue(cipherReference, "Transform", XmlDsigNamespace, "Algorithm");
				MimeAttachment part = FindPartById(contentId);
				if (part == null)
				{
					Fail(1225, "Cannot find part with id: " + contentId);
				}
				try
				{
					part.SetVerified(true);
					part.SetSecurityMode(dataType);
					part.ApplySecurity(key, algorithm, _boundary);
				}
				catch (IOException ex)
				{
					FailWith(1236, ex);
				}
				if (!StringUtil.IsNullOrEmpty(mimeType))
				{
					part.SetContentType(mimeType);
				}
			}
			else
			{
				// Inline CipherValue: the bytes that XmlSecurityUtil.EncryptSymmetric returns for
				// the cipher text, algorithm and key become text in the root encoding, which the
				// caller splices into the envelope.
				return StringUtil.GetString(XmlSecurityUtil.EncryptSymmetric(cipherText, algorithm, key), _rootEncoding);
			}
			return "";
		}

		/// <summary>
		/// Checks the UsernameToken at _usernameTokenPath. The event handler gets the username, a
		/// one-element password array and an accepted flag. For PasswordDigest the digest is
		/// recomputed from Nonce, Created and passwords[0] and compared with the received value,
		/// replacing the handler's flag. For other types only the handler's flag decides, so
		/// without a handler they always fail with 1242.
		/// </summary>
		private void VerifyUsernameToken()
		{
			if (_usernameTokenPath.GetLength() <= 0)
			{
				return;
			}
			string securityNamespace = WssSecurityNamespace2004;
			XmlNode token = XmlSecurityUtil.FindFirstElement(_tree.SelectNode(_usernameTokenPath.GetValue()), "UsernameToken", securityNamespace);
			if (token == null)
			{
				securityNamespace = WssSecurityNamespace2011;
				token = XmlSecurityUtil.FindFirstElement(_tree.SelectNode(_usernameTokenPath.GetValue()), "UsernameToken", securityNamespace);
			}
			if (token == null)
			{
				Fail(1201, "UsernameToken not found.");
			}
			string username = XmlSecurityUtil.GetUniqueElementText(token, "Username", securityNamespace);
			XmlNode passwordNode = XmlSecurityUtil.FindFirstElement(token, "Password", securityNamespace);
			if (passwordNode == null)
			{
				Fail(1201, "Password node not found.");
			}
			XmlNode nonceNode = XmlSecurityUtil.FindFirstElement(token, "Nonce", securityNamespace);
			byte[] nonce = ProcessorBase.EmptyBytes;
			// The Nonce is decoded only when its EncodingType is Base64Binary; any other encoding
			// fails with 1201. A missing or empty Nonce leaves the nonce bytes empty.
			if (nonceNode != null)
			{
				string nonceText = XmlSecurityUtil.GetUniqueElementText(token, "Nonce", securityNamespace);
				if (!StringUtil.IsNullOrEmpty(nonceText))
				{
					string encodingType = XmlSecurityUtil.GetAttributeValue(nonceNode, "EncodingType");
					if (StringUtil.EqualsIgnoreCase(encodingType, Base64BinaryEncodingType))
					{
						nonce = StringUtil.DecodeBase64(nonceText);
					}
					else
					{
						Fail(1201, "Not supported nonce encoding type:" + encodingType);
					}
				}
			}
			string passwordType = XmlSecurityUtil.GetAttributeValue(passwordNode, "Type");
			string password = XmlSecurityUtil.GetUniqueElementText(token, "Password", securityNamespace);
			string[] passwords = new[] {password};
			bool[] accepted = new bool[1];
			NotifyUsernameToken(username, passwords, passwordType, accepted);
			string failure = "UsernameToken not accepted.";
			if (StringUtil.EqualsIgnoreCase(passwordType, PasswordDigestType))
			{
				string created = XmlSecurityUtil.GetUniqueElementText(token, "Created", WssUtilityNamespace);
				TextBuffer digest = new TextBuffer();
				try
				{
					ComputePasswordDigest(nonce, created, passwords[0], digest);
				}
				catch (CryptoException)
				{
					Fail(1237, "Cannot calculate password digest.");
				}
				// Example: the handler puts the stored clear password into passwords[0], and the
				// digest of the nonce bytes, the Created text and that password must equal the
				// received Password text.
				accepted[0] = digest.EqualsText(password);
				failure = "Password digest does not match, probably the password is incorrect.";
			}
			if (!accepted[0])
			{
				Fail(1242, failure);
			}
		}

		/// <summary>
		/// Decrypts every EncryptedData at any depth under path. It returns path's outer XML if
		/// anything was decrypted, or an empty string otherwise. Each decryption rewrites _rootSoap
		/// and reparses it, which invalidates child lists and offsets, so the scan restarts from
		/// the first child until a full pass finds nothing.
		/// </summary>
		private string DecryptUnder(string path)
		{
			if (!_tree.Exists(path))
			{
				return "";
			}
			bool decrypted = false;
			bool retry;
			do
			{
				retry = false;
				_tree.SetXPath(path);
				for (int i = 0; i < _tree.GetChildCount(); i++)
				{
					XmlNode child = (XmlNode) _tree.GetChildren().Get(i);
					if (child.IsNamed("EncryptedData"))
					{
						if (_debugLevel >= 2)
						{
							LogDebug("Found:" + child.GetPath());
						}
						int start = child.StartOffset;
						int end = child.EndOffset;
						if (_debugLevel >= 2)
						{
							LogDebug("Before decrypt:" + child.GetPath() + ":" + _tree.GetSourceText(start, end));
						}
						// The plaintext replaces the EncryptedData's exact source text.
						// string.Replace replaces every identical occurrence of that text in the
						// envelope.
						string plain = DecryptEncryptedData(child);
						if (_debugLevel >= 2)
						{
							LogDebug("After decrypt:" + child.GetPath() + ":" + plain);
						}
						string soap = _rootSoap.ToText();
						soap = soap.Replace(_tree.GetSourceText(start, end), plain);
						_rootSoap.SetText(soap);
						_contentDecrypted = true;
						LoadRootSoap();
						retry = true;
						decrypted = true;
						break;
					}
					// Recurses into children that are not encrypted. A non-empty result means the
					// tree was reparsed, so this level restarts as well.
					if (!StringUtil.IsNullOrEmpty(DecryptUnder(child.GetPath())))
					{
						_contentDecrypted = true;
						retry = true;
						decrypted = true;
						break;
					}
					// Recursive calls move the tree's current XPath, so it is restored before the
					// next child is read.
					_tree.SetXPath(path);
				}
			} while (retry);
			if (decrypted)
			{
				_tree.SetXPath(path);
				return _tree.GetOuterXml();
			}
			return "";
		}

		/// <summary>
		/// Decrypts the first node matching path, splices the result into _rootSoap and reparses,
		/// and repeats while path still matches. Each round must remove a match for the loop to
		/// end; plaintext that again holds EncryptedData at the same path is decrypted in the next
		/// round.
		/// </summary>
		private void DecryptAll(string path)
		{
			while (true)
			{
				if (!_tree.Exists(path))
				{
					break;
				}
				XmlNode encryptedData = _tree.SelectNode(path);
				LogDebug("Decrypt " + encryptedData.GetPath());
				string plain = DecryptEncryptedData(encryptedData);
				string soap = _rootSoap.ToText().Replace(_tree.GetSourceText(encryptedData.StartOffset, encryptedData.EndOffset), plain);
				_rootSoap.SetText(soap);
				_contentDecrypted = true;
				LoadRootSoap();
			}
		}

        /// <summary>
        /// Processes the incoming Security header. It verifies the username token, indexes
        /// BinarySecurityTokens and EncryptedKeys, decrypts encrypted content, and then verifies
        /// each Signature. Tokens are indexed first because ResolveTokenCertificate looks
        /// references up among them. Decryption runs before verification, so reference digests are
        /// computed over the decrypted text.
        /// </summary>
        public void ProcessSecurityHeader()
		{
			if (_usernameTokenPath.GetLength() > 0)
			{
				VerifyUsernameToken();
			}
			if (_securityPath.GetLength() <= 0)
			{
				return;
			}
			_tokenIds.Clear();
			_tokenValueTypes.Clear();
			_tokenValues.Clear();
			Core.ObjectList tokens = XmlSecurityUtil.FindElementsByName(_tree.SelectNode(_securityPath.GetValue()), "BinarySecurityToken", WssSecurityNamespace2004);
			for (int i = 0; i < tokens.Size(); i++)
			{
				XmlNode token = (XmlNode) tokens.Get(i);
				_tokenIds.Add(XmlSecurityUtil.GetQualifiedAttributeValue(token, "Id", WssUtilityNamespace));
				_tokenValueTypes.Add(XmlSecurityUtil.GetAttributeValue(token, "ValueType"));
				_tokenValues.Add(token.GetText());
			}
			_encryptedKeyIds.Clear();
			_decryptedKeys.Clear();
			_encryptedKeyPaths.Clear();
			// Paths are built from each key's position in the list that FindElementsByName
			// returns, and a null entry marks the key as not yet unwrapped.
			Core.ObjectList encryptedKeys = XmlSecurityUtil.FindElementsByName(_tree.SelectNode(_securityPath.GetValue()), "EncryptedKey", XmlEncNamespace);
			for (int i = 0; i < encryptedKeys.Size(); i++)
			{
				XmlNode encryptedKey = (XmlNode) encryptedKeys.Get(i);
				string keyPath = _securityPath.GetValue() + "/EncryptedKey[" + (i + 1) + "]";
				_encryptedKeyPaths.Add(keyPath);
				_encryptedKeyIds.Add(XmlSecurityUtil.GetAttributeValue(encryptedKey, "Id"));
				_decryptedKeys.Add(null);
			}
			// When the required element is missing, trailing slashes are stripped and all
			// EncryptedData directly under its parent are decrypted; for example,
			// /Envelope/Body/Order/ leads to /Envelope/Body/EncryptedData. If the element is still
			// missing, decoding fails with 1201.
			if (!StringUtil.IsNullOrEmpty(_requiredElement))
			{
				if (!_tree.Exists(_requiredElement))
				{
					LogDebug("The " + _requiredElement + "is not found, let's try decrypt it");
					string trimmed = _requiredElement;
					int slash = trimmed.LastIndexOf("/", StringComparison.Ordinal);
					for (; slash == trimmed.Length - 1; trimmed = StringUtil.Substring(trimmed, 0, slash), slash = trimmed.LastIndexOf("/", StringComparison.Ordinal))
					{
						
					}
					string parentPath = "";
					if (slash >= 0)
					{
						parentPath = StringUtil.Substring(trimmed, 0, slash);
					}
					if (!StringUtil.IsNullOrEmpty(parentPath))
					{
						DecryptAll(parentPath + "/EncryptedData");
						if (!_tree.Exists(_requiredElement))
						{
							LogDebug("Cannot decrypt for " + _requiredElement + " node");
							throw new EngineException(1201, "There is no " + _requiredElement + " element.");
						}
					}
				}
				// Anything still encrypted below the required element itself is then decrypted.
				string decryptedHeader = DecryptUnder(_requiredElement);
				if (_debugLevel >= 2)
				{
					LogDebug("decryptedHeader:" + decryptedHeader);
				}
			}
			// Remaining encrypted content is decrypted in this order: directly under Envelope,
			// under Body, then inside the Security header.
			DecryptAll("/Envelope/EncryptedData");
			DecryptAll("/Envelope/Body/EncryptedData");
			DecryptAll(_securityPath.GetValue() + "/EncryptedData");
			if (_debugLevel >= 2 && _debugLog != null)
			{
				_debugLog.WriteBytes(DecryptedFileExtension, _rootSoap.ToArray());
			}
			// Signatures are counted among the Security children, so each gets a positional path
			// such as .../Signature[1]. Children other than signatures, tokens, keys and encrypted
			// data, such as a Timestamp, are kept as source text in _signedHeaderPaths.
			_tree.SetXPath(_securityPath.GetValue());
			_signedHeaderPaths.Clear();
			int signatureCount = 0;
			for (int i = 0; i < _tree.GetChildCount(); i++)
			{
				XmlNode child = (XmlNode) _tree.GetChildren().Get(i);
				if (child.IsNamed("Signature"))
				{
					signatureCount++;
					string signaturePath = _securityPath.GetValue() + "/Signature[" + signatureCount + "]";
					VerifySignature(child, signaturePath);
					_hasSignatures = true;
				}
				else if(!child.IsNamed("BinarySecurityToken") && !child.IsNamed("EncryptedKey") && !child.IsNamed("EncryptedData"))
				{
					_signedHeaderPaths.Add(_tree.GetSourceText(child.StartOffset, child.EndOffset));
				}
			}
		}

		/// <summary>
		/// Finds a MIME part by content id. It checks the root part first, then parts already read,
		/// then reads new parts from the stream until one matches. Unbuffered parts are decoded on
		/// the way, which moves the reader past them so ReadNextPartHeaders starts at the next
		/// delimiter. Returns null when the stream has no more parts.
		/// </summary>
		public MimeAttachment FindPartById(string id)
		{
			if (_bodyPart != null && _bodyPart.MatchesContentId(id))
			{
				return _bodyPart;
			}
			int index;
			for (index = 0; index < _parts.Size(); index++)
			{
				MimeAttachment part = (MimeAttachment) _parts.Get(index);
				if (part.MatchesContentId(id))
				{
					return part;
				}
				if (!part.IsBuffered())
				{
					try
					{
						DecodePartContent(part, _mimeReader, _boundary);
					}
					catch (IOException ex)
					{
						FailWith(1224, ex);
					}
				}
			}
			MimeAttachment next;
			do
			{
				next = null;
				try
				{
					next = new MimeAttachment();
					next.Initialize(_mimeRootId.GetValue());
				}
				catch (IOException ex)
				{
					FailWith(1224, ex);
				}
				if (!ReadNextPartHeaders() || !ApplyPartHeaders(next))
				{
					return null;
				}
				try
				{
					DecodePartContent(next, _mimeReader, _boundary);
				}
				catch (IOException ex)
				{
					FailWith(1224, ex);
				}
				// While ReadIncomingParts runs, _bodyPart is still null, so the part matching the
				// start id is left out of _parts. Every other part is kept in stream order.
				if (_bodyPart != null || !next.MatchesContentId(_startId.GetValue()))
				{
					_parts.Add(next);
				}
			} while (!next.MatchesContentId(id));
			return next;
		}

        public void ReportProgress(long bytes, int percent, int total, bool[] cancel)
		{
		}

        public string GetExtraHeaderXml()
		{
			return _headerPayload.ToText();
		}

        /// <summary>
        /// Replaces the extra header payload and records its identifier, trying the attributes Id,
        /// ID and id on the root element in that order. An empty header clears the payload but
        /// keeps the previous signed header id.
        /// </summary>
        public void AddExtraHeader(string header)
		{
			_headerPayload.SetEncoding(_rootEncoding);
			_headerPayload.SetText(header);
			if (!StringUtil.IsNullOrEmpty(header))
			{
				ElementTree headerTree = new ElementTree(null, new object());
				headerTree.SetIgnorePrefixes(true);
				headerTree.SetInputData(header);
				string headerId = XmlSecurityUtil.GetAttributeValue(headerTree.SelectNode("/"), "Id");
				if (StringUtil.IsNullOrEmpty(headerId))
				{
					headerId = XmlSecurityUtil.GetAttributeValue(headerTree.SelectNode("/"), "ID");
				}
				if (StringUtil.IsNullOrEmpty(headerId))
				{
					headerId = XmlSecurityUtil.GetAttributeValue(headerTree.SelectNode("/"), "id");
				}
				AddSignedHeaderId(headerId);
			}
		}

		public string GetBodyXml()
		{
			return _bodyPayload.ToText();
		}

        public byte[] GetBodyBytes()
		{
			return _bodyPayload.ToArray();
		}

        public void SetBodyXml(string body)
		{
			_bodyPayload.SetEncoding(_rootEncoding);
			_bodyPayload.SetText(body);
		}

        /// <summary>
        /// Unlike SetBodyXml, this appends to the existing body bytes instead of replacing them.
        /// </summary>
        public void SetBodyBytes(byte[] body)
		{
			_bodyPayload.SetEncoding(_rootEncoding);
			_bodyPayload.Append(body);
		}

        /// <summary>
        /// Writes the outer XML of the Security header chosen while decoding. Output is left as it
        /// was when no header was chosen.
        /// </summary>
        public void AppendSecurityHeader(TextBuffer output)
		{
			if (_securityPath.GetLength() > 0)
			{
				_tree.SetXPath(_securityPath.GetValue());
				output.SetValue(_tree.GetOuterXml());
			}
		}

        public void CopySecurityHeaderXpaths(TextBuffer output)
		{
			output.CopyFrom(_securityPath);
		}

        /// <summary>
        /// Passed to every MimeAttachment.Initialize call and to the temporary buffer in
        /// BuildEnvelope.
        /// </summary>
        public string GetMimeRootId()
		{
			return _mimeRootId.GetValue();
		}

        public void SetMimeRootId(string id)
		{
			_mimeRootId.SetValue(id);
		}

        public void CopySignerHeaderXpaths(TextBuffer output)
		{
			output.CopyFrom(_signerHeaderXpath);
		}

        /// <summary>
        /// Stores an actor or role value. LoadRootSoap uses it to choose which Security header to
        /// process.
        /// </summary>
        public void AddSignerHeaderXpath(string xpath)
		{
			_signerHeaderXpath.SetValue(xpath);
		}

        public Core.StreamHelper GetDestinationStream()
		{
			return _destinationStream;
		}

        public string GetSignedHeaderId()
		{
			return _signedHeaderId.GetValue();
		}

        /// <summary>
        /// Replaces the stored id rather than adding one, so only one signed header id is kept.
        /// </summary>
        public void AddSignedHeaderId(string id)
		{
			_signedHeaderId.SetValue(id);
		}

        public string GetSoapPrefix()
		{
			return _soapPrefix;
		}

        public  void SetSoapPrefix(string prefix)
		{
			_soapPrefix = prefix;
		}

        public  int GetSoapVersion()
		{
			return _soapVersion;
		}

        public  void SetSoapVersion(int version)
		{
			_soapVersion = version;
		}

        public  void SetReferenceDigestUri(string digest)
		{
			if (digest.StartsWith("http://", StringComparison.Ordinal))
			{
				_referenceDigestUri = digest;
				return;
			}
			TextBuffer uri = new TextBuffer();
			SignatureAlgorithmBase algorithm = new SignatureAlgorithmBase(null,new object());
			algorithm.GetDigestUri(digest, uri);
			_referenceDigestUri = uri.GetValue();
		}

        public  string GetReferenceDigestUri()
		{
			return _referenceDigestUri;
		}

        public  string GetSignatureAlgorithmUri()
		{
			return _signatureAlgorithmUri;
		}

        /// <summary>
        /// Accepts a full URI or a digest name such as sha256 or SHA-1, matched after lower-casing.
        /// The name is mapped to an upper-case form like SHA256, and SignatureAlgorithmBase builds
        /// the signature method URI from it. Unknown names throw code 601, and an empty string is
        /// passed on as it is.
        /// </summary>
        public  void SetSignatureAlgorithm(string algorithm)
		{
			if (algorithm.StartsWith("http://", StringComparison.Ordinal))
			{
				_signatureAlgorithmUri = algorithm;
				return;
			}
			algorithm = algorithm.ToLower(CultureInfo.InvariantCulture);
			if (algorithm.Equals(""))
			{
				algorithm = "";
			}
			else
			{
				if (algorithm.Equals("sha1") || algorithm.Equals("sha-1") || algorithm.Equals("1.3.14.3.2.26"))
				{
					algorithm = "SHA1";
				}
				else
				{
					if (algorithm.Equals("md5") || algorithm.Equals("1.2.840.113549.2.5"))
					{
						algorithm = "MD5";
					}
					else
					{
						if (algorithm.Equals("sha-256") || algorithm.Equals("sha256") || algorithm.Equals("1.3.14.3.2.26"))
						{
							algorithm = "SHA256";
						}
						else
						{
							if (algorithm.Equals("sha-384") || algorithm.Equals("sha384") || algorithm.Equals("1.3.14.3.2.26"))
							{
								algorithm = "SHA384";
							}
							else
							{
								if (algorithm.Equals("sha-512") || algorithm.Equals("sha512") || algorithm.Equals("1.3.14.3.2.26"))
								{
									algorithm = "SHA512";
								}
								else
								{
									if (algorithm.Equals("sha-224") || algorithm.Equals("sha224") || algorithm.Equals("1.3.14.3.2.26"))
									{
										algorithm = "SHA224";
									}
									else
									{
										throw new EngineException(601, "Unsupported signature algorithm.");
									}
								}
							}
						}
					}
				}
			}
			TextBuffer uri = new TextBuffer();
			SignatureAlgorithmBase signatureAlgorithm = new SignatureAlgorithmBase(null,new object());
			signatureAlgorithm.GetSignatureMethodUri(algorithm, uri);
			_signatureAlgorithmUri = uri.GetValue();
		}

        /// <summary>
        /// The certificate GetSignerCertificate returns first when outgoing messages are signed.
        /// </summary>
        public  CertificateHandle GetFallbackCertificate()
		{
			return _fallbackCertificate;
		}

        public  void SetFallbackCertificate(CertificateHandle certificate)
		{
			_fallbackCertificate = certificate;
		}

        /// <summary>
        /// Despite its name, this reports the header encryption flag. BuildEnvelope encrypts the
        /// extra header only when it is true.
        /// </summary>
        public  bool IsSignatureRequired()
		{
			return _encryptHeaderPayload;
		}

        public  bool IsEncryptSoapBody()
		{
			return _encryptBodyPayload;
		}
		/// <summary>
		/// Digests the element of soap whose Id attribute equals referenceId after applying the
		/// transform and prefix list, and retries with a lowercase id attribute when nothing is
		/// found. The digest name is the text after # in digestUri, and the hash is computed over
		/// the text's bytes in the root encoding.
		/// </summary>
		private string ComputeReferenceDigest(string soap, string referenceId, string transform, string prefixList, string digestUri, string prefix, string namespaceUri)
		{
			LogDebug("RefDigest, rid=" + referenceId);
			LogDebug("RefDigest, transform=" + transform);
			LogDebug("RefDigest, pref=" + prefixList);
			string transformed = XmlSecurityUtil.TransformXmlEnvelope(soap, "@Id=" + referenceId, transform, prefixList);
			if (StringUtil.IsNullOrEmpty(transformed))
			{
				transformed = XmlSecurityUtil.TransformXmlEnvelope(soap, "@id=" + referenceId, transform, prefixList);
			}
			LogDebug("RefDigest, transformedref=" + transformed);
			string hash = null;
			try
			{
				hash = XmlSecurityUtil.ComputeHashHex(StringUtil.GetBytes(transformed, _rootEncoding), StringUtil.Substring(digestUri, digestUri.IndexOf('#')+1));
			}
			catch (CryptoException ex)
			{
				FailWith(1237, ex);
			}
			LogDebug("RefDigest, hash=" + hash);
			return hash;
		}

		/// <summary>
		/// Canonicalizes the SignedInfo under signaturePath in _rootSoap. With an empty signMethod,
		/// as in verification, the canonical text is returned. With a method, as in signing, the
		/// RSA signature over that text is returned, and failures become code 1233.
		/// </summary>
		private string TransformSignature(string transform, string prefixList, string signaturePath, string signMethod, CertificateHandle certificate)
		{
			LogDebug("TransformSignature, transform=" + transform);
			LogDebug("TransformSignature, pref=" + prefixList);
			string transformed = null;
			LogDebug("TransformSignature, path2Signature=" + signaturePath);
			LogDebug("TransformSignature, signMethod=" + signMethod);
			transformed = XmlSecurityUtil.TransformXmlEnvelope(_rootSoap.ToText(), signaturePath + "/SignedInfo", transform, prefixList);
			LogDebug("TransformSignature, tranformedSig=" + transformed);
			if (StringUtil.IsNullOrEmpty(signMethod))
			{
				return transformed;
			}
			try
			{
				return XmlSecurityUtil.ComputeRsaSignature(transformed, certificate, signMethod);
			}
			catch (Exception ex)
			{
				FailWith(1233, ex);
				return "";
			}
		}

		/// <summary>
		/// Concatenates the nonce bytes, the Created text and the password in that order, and
		/// stores XmlSecurityUtil.ComputeHashHex of them with SHA1. WriteUsernameToken and
		/// VerifyUsernameToken both rely on this same order.
		/// </summary>
		private static void ComputePasswordDigest(byte[] nonce, string created, string password, TextBuffer output)
		{
			TextBuffer input = new TextBuffer();
			input.AppendBytes(nonce);
			input.AppendBytes(StringUtil.GetBytes(created));
			input.AppendBytes(StringUtil.GetBytes(password));
			output.SetValue(XmlSecurityUtil.ComputeHashHex(input.GetBytes(), "SHA1"));
		}

		/// <summary>
		/// Writes a UsernameToken with a fresh wsu:Id, leaving out Username when it is empty. For
		/// password type 0 the password is replaced by the digest of a 16-byte random nonce (when
		/// nonces are enabled), the current UTC Created time and the password, and Nonce and
		/// Created are written before it. Otherwise the plain password is written as PasswordText.
		/// </summary>
		private void WriteUsernameToken(TextBuffer output)
		{
			output.Append(XmlSecurityUtil.FillTemplate3("<{0}:UsernameToken {1}:Id=\"{2}\">", _wssePrefix, _wsuPrefix, XmlSecurityUtil.GenerateIdentifier()));
			if (!StringUtil.IsNullOrEmpty(GetUsernameValue()))
			{
				output.Append(XmlSecurityUtil.FillTemplate2("<{0}:Username>{1}</{0}:Username>", _wssePrefix, GetUsernameValue()));
			}
			string password = GetUsernamePassword();
			string passwordType = PasswordTextType;
			if (_passwordType == 0)
			{
				passwordType = PasswordDigestType;
				byte[] nonce = ProcessorBase.EmptyBytes;
				if (_nonceEnabled)
				{
					nonce = CipherFactory.RandomBytes(16);
					string encodedNonce = StringUtil.ToHexString(nonce);
					string encodingType = Base64BinaryEncodingType;
					output.Append(XmlSecurityUtil.FillTemplate3("<{0}:Nonce EncodingType=\"{1}\">{2}</{0}:Nonce>", _wssePrefix, encodingType, encodedNonce));
				}
				string created = XmlSecurityUtil.GetCurrentUtcTimestamp();
				output.Append(XmlSecurityUtil.FillTemplate2("<{0}:Created>{1}</{0}:Created>", _wsuPrefix, created));
				try
				{
					TextBuffer digest = new TextBuffer();
					ComputePasswordDigest(nonce, created, password, digest);
					password = digest.GetValue();
				}
				catch (CryptoException ex)
				{
					FailWith(1237, ex);
				}
			}
			output.Append(XmlSecurityUtil.FillTemplate3("<{0}:Password Type=\"{1}\">{2}</{0}:Password>", _wssePrefix, passwordType, password));
			output.Append(XmlSecurityUtil.FillTemplate1("</{0}:UsernameToken>", _wssePrefix));
		}

		/// <summary>
		/// Builds the envelope in two passes. With a null body id it writes a plain envelope with
		/// generated header and body ids, computes digests on that text, builds the timestamp,
		/// signature, encryption and username sections, and calls itself with the same ids and the
		/// finished Security header. The second pass reparses the result, signs SignedInfo and
		/// splices the value into SignatureValue. Passing the same ids lets the references from the
		/// first pass name the elements written in the second.
		/// </summary>
		private void BuildEnvelope(string securityHeader, string encryptedHeader, string encryptedBody, string headerId, string bodyId)
		{
			// The envelope is written into a temporary buffer and then copied into _rootSoap,
			// replacing its earlier text.
			TempBackedBuffer buffer = new TempBackedBuffer(_mimeRootId.GetValue(), "");
			_writer.SetOutputStream(buffer.OpenWriteStream());
			_writer.WriteProlog("1.0", true, false);
			if (StringUtil.IsNullOrEmpty(_soapPrefix))
			{
				SetSoapPrefix(DefaultSoapPrefix);
			}
			// mustUnderstand is "1" for SOAP 1.1 and "true" otherwise.
			string mustUnderstand = "true";
			if (_soapVersion == 1)
			{
				mustUnderstand = "1";
			}
			string usernameSecurityOpen;
			// Only the username token's Security header carries the configured actor or role; the
			// main Security header never does.
			if (!StringUtil.IsNullOrEmpty(_securityActor))
			{
				usernameSecurityOpen = XmlSecurityUtil.FillTemplate6("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" {2}:" + ((_soapVersion == 1) ? "actor" : "role") + "=\"" + _securityActor + "\">", WssSecurityNamespace2004, WssUtilityNamespace, _soapPrefix, _wssePrefix, _wsuPrefix, mustUnderstand);
			}
			else
			{
				usernameSecurityOpen = XmlSecurityUtil.FillTemplate6("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" >", WssSecurityNamespace2004, WssUtilityNamespace, _soapPrefix, _wssePrefix, _wsuPrefix, mustUnderstand);
			}
			string securityOpen = XmlSecurityUtil.FillTemplate6("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\">", WssSecurityNamespace2004, WssUtilityNamespace, _soapPrefix, _wssePrefix, _wsuPrefix, mustUnderstand);
			string securityClose = "</" + _wssePrefix + ":Security>";
			string envelopeNamespace = (_soapVersion == 2) ? Soap12EnvelopeNamespace : SoapEnvelopeNamespace;
			_writer.StartElement(_soapPrefix + ":Envelope", envelopeNamespace);
			_writer.WriteAttribute("xmlns:xsd", "", XmlSchemaNamespace);
			_writer.WriteAttribute("xmlns:xsi", "", XmlSchemaInstanceNamespace);
			_writer.WriteAttribute("xmlns:ds", "", XmlDsigNamespace);
			_writer.WriteAttribute("xmlns:xenc", "", XmlEncNamespace);
			_writer.StartElement(_soapPrefix + ":Header", envelopeNamespace);
			// A generated header id is stored back in headerId and passed to the second pass, so
			// both passes use the same value.
			if (StringUtil.IsNullOrEmpty(headerId))
			{
				headerId = XmlSecurityUtil.GenerateIdentifier();
			}
			_writer.WriteAttribute(_wsuPrefix + ":Id", WssUtilityNamespace, headerId);
			if (!StringUtil.IsNullOrEmpty(securityHeader))
			{
				_writer.WriteRaw(securityHeader);
			}
			if (!StringUtil.IsNullOrEmpty(encryptedHeader))
			{
				_writer.WriteRaw(encryptedHeader);
			}
			else
			{
				// Encrypted header data, when present, replaces the plain extra header payload.
				// The body below follows the same rule.
				if (_headerPayload.Length() > 0)
				{
					_writer.WriteRaw(XmlSecurityUtil.TryTransformString(_headerPayload.ToText(), "/", true));
				}
			}
			_writer.EndElement();
			_writer.StartElement(_soapPrefix + ":Body", envelopeNamespace);
			bool generatedBodyId = false;
			if (StringUtil.IsNullOrEmpty(bodyId))
			{
				bodyId = XmlSecurityUtil.GenerateIdentifier();
				generatedBodyId = true;
			}
			CertificateHandle signer = GetSignerCertificate();
			bool hasBodyChildId = !StringUtil.IsNullOrEmpty(_bodyPayloadChildId);
			bool writeBodyId = true;
			// With ExcludeBodyIdForUnsignedMsg, Body gets no wsu:Id when a payload child id is
			// configured or when there is no signer.
			if (_excludeBodyIdForUnsigned)
			{
				if (hasBodyChildId || signer == null)
				{
					writeBodyId = false;
				}
			}
			if (writeBodyId)
			{
				_writer.WriteAttribute(_wsuPrefix + ":Id", WssUtilityNamespace, bodyId);
			}
			if (!StringUtil.IsNullOrEmpty(encryptedBody))
			{
				_writer.WriteRaw(encryptedBody);
			}
			else
			{
				if (_bodyPayload.Length() > 0)
				{
					_writer.WriteRaw(XmlSecurityUtil.TryTransformString(_bodyPayload.ToText(), "/", true));
				}
			}
			_writer.EndElement();
			_writer.EndElement();
			_writer.Close();
			_rootSoap.Clear();
			_rootSoap.SetEncoding(_rootEncoding);
			buffer.CopyTo(_rootSoap);
			buffer.Discard();
			// Second pass: the signature value is computed over SignedInfo and replaces the
			// content of SignatureValue.
			if (!generatedBodyId)
			{
				_tree.Reset();
				_tree.SetIgnorePrefixes(true);
				_tree.SetInputData(_rootSoap.ToText());
				LogDebug("WSSE Header:");
				LogDebug(securityHeader);
				string signaturePath = "/Envelope/Header/Security/Signature";
				if (_tree.Exists(signaturePath))
				{
					// Example: inclusive prefixes ns1 and SOAP prefix soapenv give "ns1 soapenv
					// xsd xsi", and BuildInclusiveNamespaces false gives an empty list. This list
					// must match the one written into the signature's canonicalization in the
					// first pass, which uses the same formula.
					string prefixes = (StringUtil.IsNullOrEmpty(_inclusiveNamespacesPrefixes) ? "" : _inclusiveNamespacesPrefixes + " ") + _soapPrefix + " xsd xsi";
					if (!_buildInclusiveNamespaces)
					{
						prefixes = "";
					}
					string signatureValue = TransformSignature(ExclusiveC14nNamespace, prefixes, signaturePath, _signatureAlgorithmUri, signer);
					XmlNode valueNode = _tree.SelectNode(signaturePath + "/SignatureValue");
					ByteBuffer signedSoap = new ByteBuffer();
					signedSoap.SetEncoding(_rootEncoding);
					// The text before SignatureValue's content, the new value, and the text after
					// it form a new buffer, which replaces _rootSoap and is parsed again.
					signedSoap.SetText(_tree.GetSourceText(0, valueNode.ContentStart));
					signedSoap.AppendText(signatureValue);
					signedSoap.AppendText(_tree.GetSourceText(valueNode.ContentEnd, _rootSoap.ToText().Length));
					_rootSoap = signedSoap;
					_tree.Reset();
					_tree.SetIgnorePrefixes(true);
					_tree.SetInputData(_rootSoap.ToText());
				}
				LogInfo("Root Soap:");
				LogInfo(_rootSoap.ToText());
				if (IsDebugDirectionEnabled(OutgoingMessageFilter))
				{
					_debugLog.WriteBytes(OutboundEncryptedExtension, _rootSoap.ToArray());
				}
			}
			else
			{
				LogDebug("Raw soap content:");
				LogDebug(_rootSoap.ToText());
				// First pass: token lists are cleared so they hold only this message's tokens.
				_tokenIds.Clear();
				_tokenValueTypes.Clear();
				_tokenValues.Clear();
				string timestamp = "";
				string timestampId = "";
				if (_timestampTtl > 0)
				{
					timestampId = XmlSecurityUtil.GenerateIdentifier();
					timestamp = XmlSecurityUtil.BuildTimestamp(_timestampTtl, _wsuPrefix, timestampId);
				}
				string signatureXml = null;
				Core.ObjectList references = new Core.ObjectList();
				int signingTokenIndex = -1;
				if (signer != null)
				{
					string c14n = ExclusiveC14nNamespace;
					// The timestamp is not in the envelope yet, so its digest is taken from a copy
					// in which ReplaceNodeText puts a Security header holding only the timestamp
					// at /Envelope/Header.
					if (!StringUtil.IsNullOrEmpty(timestamp) && _signTimestamp)
					{
						string timestampPrefixes = "xsd xsi";
						if (!_buildInclusiveNamespaces)
						{
							timestampPrefixes = "";
						}
						string timestampRefId = timestampId;
						string headerWithTimestamp = securityOpen + timestamp + securityClose;
						string soapWithTimestamp = XmlSecurityUtil.ReplaceNodeText(_rootSoap.ToText(), "/Envelope/Header", headerWithTimestamp);
						string timestampDigest = ComputeReferenceDigest(soapWithTimestamp, timestampRefId, c14n, timestampPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
						string timestampReference = XmlSecurityUtil.BuildSignatureReference("#" + timestampRefId, c14n, timestampPrefixes, _referenceDigestUri, timestampDigest);
						references.Add(timestampReference);
					}
					// The extra header payload is referenced by its stored signed header id when
					// SignSoapHeaderPayload is on.
					if (_signHeaderPayload && _headerPayload.Length() > 0)
					{
						string headerPrefixes = "xsd xsi";
						if (!_buildInclusiveNamespaces)
						{
							headerPrefixes = "";
						}
						string headerRefId = GetSignedHeaderId();
						string headerDigest = ComputeReferenceDigest(_rootSoap.ToText(), headerRefId, c14n, headerPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
						string headerReference = XmlSecurityUtil.BuildSignatureReference("#" + headerRefId, c14n, headerPrefixes, _referenceDigestUri, headerDigest);
						references.Add(headerReference);
					}
					string bodyPrefixes = (StringUtil.IsNullOrEmpty(_inclusiveNamespacesPrefixes) ? "" : (_inclusiveNamespacesPrefixes + " ")) + "xsd xsi";
					if (!_buildInclusiveNamespaces)
					{
						bodyPrefixes = "";
					}
					// The body reference uses the configured child id when one is set, and the
					// Body's own id otherwise.
					string bodyRefId = _bodyPayloadChildId;
					if (!hasBodyChildId)
					{
						bodyRefId = bodyId;
					}
					string bodyDigest = ComputeReferenceDigest(_rootSoap.ToText(), bodyRefId, c14n, bodyPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
					string bodyReference = XmlSecurityUtil.BuildSignatureReference("#" + bodyRefId, c14n, bodyPrefixes, _referenceDigestUri, bodyDigest);
					references.Add(bodyReference);
					for (int i = 0; i < _parts.Size(); i++)
					{
						MimeAttachment part = (MimeAttachment) _parts.Get(i);
						// Only strict attachments get a cid: reference. Each is re-initialized
						// before its digest is computed and is then marked as requiring encoding.
						if (part.IsStrict())
						{
							TextBuffer contentId = new TextBuffer();
							part.CopyContentIdTo(contentId);
							part.SetDigestAlgorithm(StringUtil.Substring(_referenceDigestUri, _referenceDigestUri.IndexOf("#", StringComparison.Ordinal)+1));
							TextBuffer partDigest = new TextBuffer();
							try
							{
								part.Initialize(_mimeRootId.GetValue());
								part.ComputeDigests(partDigest, true, null);
							}
							catch (IOException ex)
							{
								FailWith(1224, ex);
							}
							string partReference = XmlSecurityUtil.BuildSignatureReference("cid:" + contentId.GetValue(), part.GetSignatureTransform(),
							                        "", _referenceDigestUri, StringUtil.ToHexString(partDigest.GetBytes()));
							references.Add(partReference);
							part.SetRequiresEncoding(true);
						}
					}
					for (int i = 0; i < _signedHeaderPaths.Size(); i++)
					{
						string headerXml = (string) _signedHeaderPaths.Get(i);
						// A header element without an Id gets a generated wsu:Id, and the new
						// markup is stored back so the Security header below contains the element
						// with that id.
						if (!StringUtil.IsNullOrEmpty(headerXml))
						{
							ElementTree headerTree = new ElementTree(null, syncRoot);
							headerTree.SetIgnorePrefixes(true);
							headerTree.SetInputData(headerXml);
							string elementId = XmlSecurityUtil.GetAttributeValue(headerTree.SelectNode("/"), "Id");
							if (StringUtil.IsNullOrEmpty(elementId))
							{
								elementId = XmlSecurityUtil.GenerateIdentifier();
								headerXml = XmlSecurityUtil.AddNamespaceAttribute(headerXml, "/", "Id", WssUtilityNamespace, "wsu", elementId);
								_signedHeaderPaths.SetAt(headerXml, i);
							}
							string elementPrefixes = "xsd xsi";
							if (!_buildInclusiveNamespaces)
							{
								elementPrefixes = "";
							}
							string elementDigest = ComputeReferenceDigest(headerXml, elementId, c14n, elementPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
							string elementReference = XmlSecurityUtil.BuildSignatureReference("#" + elementId, c14n, elementPrefixes, _referenceDigestUri, elementDigest);
							references.Add(elementReference);
						}
					}
				}
				else
				{
					// Without a signer nothing is signed, and no attachment is marked as requiring
					// encoding.
					for (int i = 0; i < _parts.Size(); i++)
					{
						((MimeAttachment) _parts.Get(i)).SetRequiresEncoding(false);
					}
				}
				if (references.Size() > 0)
				{
					string keyInfoId = XmlSecurityUtil.GenerateIdentifier();
					string tokenReferenceId = "STR-" + XmlSecurityUtil.GenerateIdentifier();
					string tokenId = "";
					// Signing token format 1 adds an X509v3 BinarySecurityToken and format 3 adds
					// a PKIPath one, and the index lets that token be written just before the
					// signature. Other formats add no token and rely only on BuildKeyInfo.
					if (GetSigningTokenFormat() == 1)
					{
						tokenId = XmlSecurityUtil.GenerateIdentifier();
						AddBinaryToken(tokenId, X509Cert3ValueType, signer);
						signingTokenIndex = _tokenIds.Size()-1;
					}
					else if (GetSigningTokenFormat() == 3)
					{
						tokenId = XmlSecurityUtil.GenerateIdentifier();
						AddBinaryToken(tokenId, X509PkiPathValueType, signer);
						signingTokenIndex = _tokenIds.Size()-1;
					}
					string signingKeyInfo = XmlSecurityUtil.BuildKeyInfo(GetSigningTokenFormat(), keyInfoId, tokenReferenceId, _wssePrefix, _wsuPrefix, signer, "#" + tokenId, _normalizeIssuerSubject);
					string signatureId = XmlSecurityUtil.GenerateIdentifier();
					string signaturePrefixes = (StringUtil.IsNullOrEmpty(_inclusiveNamespacesPrefixes) ? "" : (_inclusiveNamespacesPrefixes + " ")) + _soapPrefix + " xsd xsi";
					if (!_buildInclusiveNamespaces)
					{
						signaturePrefixes = "";
					}
					signatureXml = XmlSecurityUtil.BuildSignatureDocument(signatureId, ExclusiveC14nNamespace, signaturePrefixes, _signatureAlgorithmUri, references, "", signingKeyInfo);
				}
				Core.ObjectList encryptedParts = new Core.ObjectList();
				Core.ObjectList encryptedKeys = new Core.ObjectList();
				Core.ObjectList encryptionTokenIndexes = new Core.ObjectList();
				string encryptedHeaderXml = null;
				string encryptedBodyXml = null;
				// Encryption uses one fresh symmetric key for the header, the body and the
				// attachments. That key is wrapped only for the first certificate in
				// _encryptionCertificates.
				if (_encryptionCertificates != null && _encryptionCertificates.Size() > 0)
				{
					bool encrypted = false;
					ByteBuffer2 symmetricKey = new ByteBuffer2();
					try
					{
						XmlSecurityUtil.GenerateSymmetricKey(_encryptionAlgorithm, symmetricKey);
						if (_debugLevel >= 2)
						{
							LogDebug("Generated symmetric key:" + StringUtil.ToHexString(symmetricKey.ToArray()));
						}
					}
					catch (System.Exception ex)
					{
						FailWith(1235, ex);
					}
					if (IsSignatureRequired() && _headerPayload.Length() > 0)
					{
						// Header and body text pass through TryTransformString and then
						// XmlSecurityUtil.DecryptSymmetric with the generated key. The results
						// become the content of EncryptedData elements built below.
						encryptedHeaderXml = XmlSecurityUtil.DecryptSymmetric(StringUtil.GetBytes(XmlSecurityUtil.TryTransformString(_headerPayload.ToText(), "/", true), _rootEncoding), _encryptionAlgorithm, symmetricKey);
						encrypted = true;
					}
					if (IsEncryptSoapBody() && _bodyPayload.Length() > 0)
					{
						encryptedBodyXml = XmlSecurityUtil.DecryptSymmetric(StringUtil.GetBytes(XmlSecurityUtil.TryTransformString(_bodyPayload.ToText(), "/", true), _rootEncoding), _encryptionAlgorithm, symmetricKey);
						encrypted = true;
					}
					for (int i = 0; i < _parts.Size(); i++)
					{
						// Attachments for which IsVerified2 is true are processed with the same
						// key and later described by MIME EncryptedData entries, and their content
						// type becomes application/octet-stream.
						MimeAttachment part = (MimeAttachment) _parts.Get(i);
						if (part.IsVerified2())
						{
							try
							{
								part.DecryptWith(symmetricKey, _encryptionAlgorithm);
							}
							catch (IOException ex)
							{
								FailWith(1224, ex);
							}
							encrypted = true;
						}
					}
					if (encrypted)
					{
						// Every EncryptedData refers to the single EncryptedKey through
						// #encryptedKeyId, and that key lists all of them as data references.
						string encryptedKeyId = XmlSecurityUtil.GenerateIdentifier();
						Core.ObjectList dataReferences = new Core.ObjectList();
						if (!StringUtil.IsNullOrEmpty(encryptedHeaderXml))
						{
							string headerDataId = XmlSecurityUtil.GenerateIdentifier();
							encryptedHeaderXml = XmlSecurityUtil.BuildEncryptedDataElement(headerDataId, _encryptionAlgorithm, "#" + encryptedKeyId, encryptedHeaderXml, _wssePrefix);
							dataReferences.Add("#" + headerDataId);
						}
						if (!StringUtil.IsNullOrEmpty(encryptedBodyXml))
						{
							string bodyDataId = XmlSecurityUtil.GenerateIdentifier();
							encryptedBodyXml = XmlSecurityUtil.BuildEncryptedDataElement(bodyDataId, _encryptionAlgorithm, "#" + encryptedKeyId, encryptedBodyXml, _wssePrefix);
							dataReferences.Add("#" + bodyDataId);
						}
						for (int i = 0; i < _parts.Size(); i++)
						{
							MimeAttachment part = (MimeAttachment) _parts.Get(i);
							if (part.IsVerified2())
							{
								TextBuffer contentId = new TextBuffer();
								part.CopyContentIdTo(contentId);
								string partDataId = XmlSecurityUtil.GenerateIdentifier();
								TextBuffer partContentType = new TextBuffer();
								part.CopyContentTypeTo(partContentType);
								string partData = XmlSecurityUtil.BuildMimeEncryptedData(partDataId, _encryptionAlgorithm, "#" + encryptedKeyId, partContentType.GetValue(), "cid:" + contentId.GetValue(), "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform", _wssePrefix);
								part.SetContentType("application/octet-stream");
								encryptedParts.Add(partData);
								dataReferences.Add("#" + partDataId);
							}
						}
						CertificateHandle recipient = (CertificateHandle)_encryptionCertificates.Get(0);
						TextBuffer digestUri = new TextBuffer();
						new CipherEncryptor().GetDigestUri(_digestAlgorithmName, digestUri);
						// Falls back to the SHA-1 digest URI when the configured digest name has
						// no URI.
						if (digestUri.GetLength() == 0)
						{
							digestUri.SetValue("http://www.w3.org/2000/09/xmldsig#sha1");
						}
						string encryptedKeyValue = XmlSecurityUtil.EncryptKeyToBase64(symmetricKey, _keyEncryptionAlgorithm, digestUri.GetValue(), _signatureDigestName, recipient, _oaepParams);
						string keyReferenceId = "STR-" + XmlSecurityUtil.GenerateIdentifier();
						string keyTokenId = "";
						if (GetEncryptionTokenFormat() == 1)
						{
							keyTokenId = XmlSecurityUtil.GenerateIdentifier();
							AddBinaryToken(keyTokenId, X509Cert3ValueType, recipient);
							encryptionTokenIndexes.Add(_tokenIds.Size() - 1);
						}
						else if (GetEncryptionTokenFormat() == 3)
						{
							keyTokenId = XmlSecurityUtil.GenerateIdentifier();
							AddBinaryToken(keyTokenId, X509PkiPathValueType, recipient);
							encryptionTokenIndexes.Add(_tokenIds.Size() - 1);
						}
						string recipientKeyInfoId = XmlSecurityUtil.GenerateIdentifier();
						string recipientKeyInfo = XmlSecurityUtil.BuildKeyInfo(GetEncryptionTokenFormat(), recipientKeyInfoId, keyReferenceId, _wssePrefix, _wsuPrefix, recipient, "#" + keyTokenId, _normalizeIssuerSubject);
						string encryptedKey = XmlSecurityUtil.BuildEncryptedKey(encryptedKeyId, _keyEncryptionAlgorithm, digestUri.GetValue(), _signatureDigestName, encryptedKeyValue, dataReferences, _oaepParams, recipientKeyInfo);
						encryptedKeys.Add(encryptedKey);
					}
				}
				TextBuffer usernameSection = new TextBuffer();
				// A username token is added when it is requested or when a username is set. An
				// empty password then fails with 1241.
				if (IncludeUsernameToken() || !StringUtil.IsNullOrEmpty(GetUsernameValue()))
				{
					if (StringUtil.IsNullOrEmpty(GetUsernamePassword()))
					{
						Fail(1241, "Password is empty.");
					}
					TextBuffer usernameToken = new TextBuffer();
					WriteUsernameToken(usernameToken);
					if (usernameToken.GetLength() > 0)
					{
						usernameSection.Append(usernameSecurityOpen);
						usernameSection.Append(usernameToken.GetValue());
						usernameSection.Append(securityClose);
					}
				}
				// Security header order: timestamp, signed header elements, encryption tokens with
				// their EncryptedKeys, encrypted attachment data, then the signing token and the
				// Signature.
				TextBuffer security = new TextBuffer();
				bool hasSecurityContent = false;
				security.Append(securityOpen);
				if (!StringUtil.IsNullOrEmpty(timestamp))
				{
					security.Append(timestamp);
				}
				for (int i = 0; i < _signedHeaderPaths.Size(); i++)
				{
					string extraHeader = (string) _signedHeaderPaths.Get(i);
					if (!StringUtil.IsNullOrEmpty(extraHeader))
					{
						security.Append(extraHeader);
					}
				}
				if (encryptedKeys.Size() > 0)
				{
					for (int i = 0; i < encryptedKeys.Size(); i++)
					{
						if (encryptionTokenIndexes.Size() > 0)
						{
							int tokenIndex = 0;
							if (i < encryptionTokenIndexes.Size())
							{
								tokenIndex = (int)encryptionTokenIndexes.Get(i);
							}
							if (tokenIndex >= 0 && tokenIndex < _tokenIds.Size())
							{
								security.Append(XmlSecurityUtil.BuildBinarySecurityToken((string) _tokenIds.Get(tokenIndex),
								                   _wssePrefix, _wsuPrefix, Base64BinaryEncodingType, (string) _tokenValueTypes.Get(tokenIndex),
								                   (string) _tokenValues.Get(tokenIndex)));
							}
						}
						security.Append(encryptedKeys.Get(i).ToString());
						hasSecurityContent = true;
					}
				}
				if (encryptedParts.Size() > 0)
				{
					for (int i = 0; i < encryptedParts.Size(); i++)
					{
						security.Append(encryptedParts.Get(i).ToString());
						hasSecurityContent = true;
					}
				}
				if (!StringUtil.IsNullOrEmpty(signatureXml))
				{
					if (signingTokenIndex >= 0 && signingTokenIndex < _tokenIds.Size())
					{
						security.Append(XmlSecurityUtil.BuildBinarySecurityToken((string) _tokenIds.Get(signingTokenIndex), _wssePrefix, _wsuPrefix, Base64BinaryEncodingType,
						                   (string) _tokenValueTypes.Get(signingTokenIndex), (string) _tokenValues.Get(signingTokenIndex)));
					}
					security.Append(signatureXml);
					hasSecurityContent = true;
				}
				security.Append(securityClose);
				// If no key, encrypted data or signature was added, the whole block is dropped,
				// including any timestamp and header elements already written into it. The
				// username token's Security header is appended either way.
				if (!hasSecurityContent)
				{
					security.Clear();
				}
				security.Append(usernameSection.GetValue());
				BuildEnvelope(security.ToString(), encryptedHeaderXml, encryptedBodyXml, headerId, bodyId);
			}
		}
		/// <summary>
		/// Adds a BinarySecurityToken entry to the parallel token lists. The value is the
		/// certificate's encoded form, or KeyIdentifierHelper's encoding for PKIPath, stored as
		/// base64 text.
		/// </summary>
		private void AddBinaryToken(string tokenId, string valueType, CertificateHandle certificate)
		{
			_tokenIds.Add(tokenId);
			_tokenValueTypes.Add(valueType);
			byte[] encoded = certificate.GetEncoded();
			if (valueType.Equals(X509PkiPathValueType))
			{
				encoded = KeyIdentifierHelper.GetEncoded(certificate);
			}
			_tokenValues.Add(StringUtil.GetString(StringUtil.Base64Encode(encoded, false)));
		}

        /// <summary>
        /// For multipart output, a new start id is generated on every call and a boundary only when
        /// none exists. The result, of the form multipart/related; boundary="...";
        /// type="application/soap+xml"; start="&lt;id&gt;", is appended to output and also copied
        /// into _contentType for the debug streams. Otherwise output is set to a fixed
        /// application/soap+xml header.
        /// </summary>
        public void WriteContentType(TextBuffer output)
		{
			if (IsMultipart())
			{
				_startId.SetValue(XmlSecurityUtil.GenerateIdentifier());
				if (_boundary.GetLength() == 0)
				{
					_boundary.SetValue("NSMIMEBoundary_" + XmlSecurityUtil.GenerateIdentifier());
				}
				output.Append("Content-Type: multipart/related; boundary=\"");
				output.Append(_boundary.GetValue());
				output.Append("\"; type=\"application/soap+xml\"; start=\"<");
				output.Append(_startId.GetValue());
				output.Append(">\"");
				_contentType.CopyFrom(output);
				return;
			}
			output.SetValue("Content-Type: application/soap+xml; charset=UTF-8");
		}

        /// <summary>
        /// MIME framing is used whenever there are attachments or SOAP sending is disabled. Only
        /// enabled sending with no attachments produces a bare envelope.
        /// </summary>
        private bool IsMultipart()
		{
			return _parts.Size() > 0 || _soapSendingEnabled == false;
		}

        /// <summary>
        /// Builds the envelope, stores it in a new root part with Content-ID &lt;startId&gt;, and
        /// writes it to the destination stream. A non-multipart message is written as bare bytes;
        /// otherwise each part gets a "--boundary" section and the closing "--boundary--" follows.
        /// The start id and boundary must already exist, as Encode ensures.
        /// </summary>
        public void WriteMimeMessage()
		{
			_bodyPart = new MimeAttachment();
			_bodyPart.Initialize(_mimeRootId.GetValue());
			_bodyPart.SetContentId("<" + _startId.GetValue() + ">");
			_bodyPart.SetContentType("application/soap+xml; charset=UTF-8");
			_bodyPart.SetTransferEncoding(GetTransferChunkSize());
			BuildEnvelope(null, null, null, null, null);
			_bodyPart.AppendContent(_rootSoap.ToArray());
			string separator = "--" + _boundary.GetValue();
			Core.StreamHelper output = _destinationStream;
			if (IsDebugDirectionEnabled(OutgoingDirection))
			{
				output = Core.StreamHelper.Wrap(new LoggingOutputStream(output, _debugLog, OutputFileExtension, _contentType.GetValue()));
			}
			if (!IsMultipart())
			{
				output.Write(_rootSoap.ToArray());
				return;
			}
			output.Write(StringUtil.GetBytes(separator));
			output.Write(ProcessorBase.NewLineBytes);
			// Parts are re-initialized before CopyEncodedTo, which includes attachments that were
			// digested during signing.
			_bodyPart.Initialize(_mimeRootId.GetValue());
			_bodyPart.CopyEncodedTo(output);
			output.Write(ProcessorBase.NewLineBytes);
			for (int i = 0; i < _parts.Size(); i++)
			{
				MimeAttachment part = (MimeAttachment) _parts.Get(i);
				output.Write(StringUtil.GetBytes(separator));
				output.Write(ProcessorBase.NewLineBytes);
				part.Initialize(_mimeRootId.GetValue());
				part.CopyEncodedTo(output);
				output.Write(ProcessorBase.NewLineBytes);
			}
			output.Write(StringUtil.GetBytes(separator));
			output.Write(StringUtil.GetBytes("--"));
			output.Write(ProcessorBase.NewLineBytes);
		}
        /// <summary>
        /// Prepares the root part and envelope as WriteMimeMessage does, but returns a stream built
        /// on MessageStreamSource over this instance instead of writing. The stream is wrapped in
        /// SmimeLogStream when outgoing debug output is enabled.
        /// </summary>
        public Core.StreamHelper CreateOutputStream()
        {
			_bodyPart = new MimeAttachment();
			_bodyPart.Initialize(_mimeRootId.GetValue());
			_bodyPart.SetContentId("<" + _startId.GetValue() + ">");
			_bodyPart.SetContentType("application/soap+xml; charset=UTF-8");
			_bodyPart.SetTransferEncoding(GetTransferChunkSize());
			BuildEnvelope(null, null, null, null, null);
			_bodyPart.AppendContent(_rootSoap.ToArray());
			if (IsDebugDirectionEnabled(OutgoingDirection))
            {
				return new SmimeLogStream(Core.StreamHelper.Wrap(new MessageStreamSource(this)), _debugLog, OutputFileExtension, _contentType.GetValue());
			}
			else
            {
				return Core.StreamHelper.Wrap(new MessageStreamSource(this));
			}
        }

		/// <summary>
		/// True when a debug log is set and the filter contains all or the given word, ignoring
		/// case. This is a substring search of the filter, so the filter IncomingMessage enables
		/// both IncomingMessage and Incoming, while the filter Incoming does not enable
		/// IncomingMessage.
		/// </summary>
		public bool IsDebugDirectionEnabled(string direction)
		{
			if (_debugLog == null)
			{
				return false;
			}
			if ((_debugFilter.ToLower(CultureInfo.InvariantCulture).IndexOf(LogAllFilter.ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal) == -1) && (_debugFilter.ToLower(CultureInfo.InvariantCulture).IndexOf(direction.ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal) == -1))
			{
				return false;
			}
			return true;
		}

        public void SetInclusiveNamespacesPrefixes(string prefixes)
		{
			_inclusiveNamespacesPrefixes = prefixes;
		}

        public  int GetDebugLevel()
		{
			return _debugLevel;
		}

        public  void SetDebugLevel(int level)
		{
			_debugLevel = level;
		}

        public bool HasSignatures()
		{
			return _hasSignatures;
		}

		public bool IsContentDecrypted()
		{
			return _contentDecrypted;
		}

		public MimeAttachment GetCurrentBodyPart()
		{
			return _bodyPart;
		}

		public string GetUsernameValue()
		{
			return _username;
		}

		public void SetUsernameValue(string username)
		{
			_username = username;
		}

		public string GetUsernamePassword()
		{
			return _password;
		}

		public void SetUsernamePassword(string password)
		{
			_password = password;
		}

		public string GetSecurityActor()
		{
			return _securityActor;
		}

		public void SetSecurityActor(string actor)
		{
			_securityActor = actor;
		}

		public bool IncludeUsernameToken()
		{
			return _includeUsernameToken;
		}

		public void SetIncludeUsernameToken(bool include)
		{
			_includeUsernameToken = include;
		}

        public  int GetPasswordType()
		{
			return _passwordType;
		}

        public  void SetPasswordType(int type)
		{
			_passwordType = type;
		}

        public  bool IsNonceEnabled()
		{
			return _nonceEnabled;
		}

		public void SetNonceEnabled(bool enabled)
		{
			_nonceEnabled = enabled;
		}

		/// <summary>
		/// Writes to the log file when the filter enables log, and always forwards to the event
		/// handler once the level threshold is met; LogInfo and LogError follow the same pattern.
		/// </summary>
		private void LogDebug(string message)
		{
			if (_debugLevel < 2)
			{
				return;
			}
			if (IsDebugDirectionEnabled(LogFilter))
			{
				_debugLog.WriteString(LogFileExtension, "[DEBUG]" + message + CrLf);
			}
			WriteEventLog("DEBUG", message);
		}

		private void LogInfo(string message)
		{
			if (_debugLevel < 1)
			{
				return;
			}
			if (IsDebugDirectionEnabled(LogFilter))
			{
				_debugLog.WriteString(LogFileExtension, "[INFO]" + message + CrLf);
			}
			WriteEventLog("INFO", message);
		}

		private void LogError(string message)
		{
			if (_debugLevel < 0)
			{
				return;
			}
			if (IsDebugDirectionEnabled(LogFilter))
			{
				_debugLog.WriteString(LogFileExtension, "[ERROR]" + message + CrLf);
			}
			WriteEventLog("ERROR", message);
		}

		/// <summary>
		/// Reads the stream in 3072-byte blocks while data is available and logs them as hex, to
		/// the file and to the event handler.
		/// </summary>
		private void LogErrorStream(Core.StreamHelper stream)
		{
			if (_debugLevel < 0)
			{
				return;
			}
			string content = "";
			if (stream != null)
			{
				byte[] buffer = new byte[3072];
				do
				{
					if (stream.Read(buffer) <= 0)
					{
						break;
					}
					content += StringUtil.ToHexString(buffer);
				} while (stream.Available() > 0);
			}
			if (IsDebugDirectionEnabled(LogFilter))
			{
				_debugLog.WriteString(LogFileExtension, "[ERROR]\r\n" + content + CrLf);
			}
			WriteEventLog("ERROR", content);
		}

		/// <summary>
		/// Every failure path goes through here, logging at error level and then throwing
		/// EngineException with the code. Callers rely on it never returning.
		/// </summary>
		private void Fail(int code, string message)
		{
			LogError(message);
			throw new EngineException(code, message);
		}

		/// <summary>
		/// Only the exception's message is kept; the exception itself is not attached.
		/// </summary>
		private void FailWith(int code, Exception ex)
		{
			Fail(code, ex.Message);
		}

		/// <summary>
		/// Virtual, so a subclass can change error reporting. It logs the code and message at info
		/// level and passes them to ReportError.
		/// </summary>
		public virtual void OnError(int code, string message)
		{
			TextBuffer text = new TextBuffer();
			text.SetValue("Error[");
			text.AppendInt(code);
			text.Append("]: ");
			text.Append(message);
			LogInfo(text.GetValue());
			ReportError(code, message);
		}

		/// <summary>
		/// Returns the KeyIdentifier text from KeyInfo after decoding it from base64 and encoding
		/// it again with Base64Encoder. It returns an empty string when KeyInfo or KeyIdentifier is
		/// absent, and fails with 1244 for any encoding other than Base64Binary.
		/// </summary>
		private string GetKeyIdentifier(XmlNode keyInfo)
		{
			string result = "";
			if (keyInfo == null)
			{
				return result;
			}
			XmlNode identifier = XmlSecurityUtil.FindFirstElement(keyInfo, "KeyIdentifier", WssSecurityNamespace2011);
			if(identifier == null)
            {
				identifier = XmlSecurityUtil.FindFirstElement(keyInfo, "KeyIdentifier", WssSecurityNamespace2004);
			}
			if (identifier != null)
			{
				string value = identifier.GetText();
				string encodingType = XmlSecurityUtil.GetAttributeValue(identifier, "EncodingType");
				if (!encodingType.Equals(Base64BinaryEncodingType))
				{
					Fail(1244, "KeyIdentifier encoding type not supported:" + encodingType);
				}
				TextBuffer output = new TextBuffer();
				byte[] decoded = StringUtil.DecodeBase64(value);
				Base64Encoder.EncodeBytes(decoded, decoded.Length, output);
				return output.GetValue();
			}
			return result;
		}

		/// <summary>
		/// Resolves a SecurityTokenReference that points by #id at a BinarySecurityToken of this
		/// message. It returns null when KeyInfo has no 2004-namespace Reference. Reference and
		/// token value types must be X509v3 or PKIPath, must agree when both are given, and at
		/// least one must be present; any violation fails with 1238.
		/// </summary>
		private CertificateHandle ResolveTokenCertificate(XmlNode keyInfo)
		{
			XmlNode reference = XmlSecurityUtil.FindFirstElement(keyInfo, "Reference", WssSecurityNamespace2004);
			if (reference == null)
			{
				return null;
			}
			string uri = XmlSecurityUtil.GetAttributeValue(reference, "URI");
			string valueType = XmlSecurityUtil.GetAttributeValue(reference, "ValueType");
			if (!uri.StartsWith("#", StringComparison.Ordinal))
			{
				Fail(1238, "The key reference URI is not supported: " + uri);
			}
			if (!StringUtil.IsNullOrEmpty(valueType) && !X509Cert3ValueType.Equals(valueType) && !X509PkiPathValueType.Equals(valueType))
			{
				Fail(1238, "The key reference type is not supported: " + valueType);
			}
			string tokenValue = null;
			string tokenValueType = "";
			string tokenId = StringUtil.Substring(uri, 1);
			// Looks the id up among the tokens collected by ProcessSecurityHeader, so it only
			// finds tokens after that step has run.
			for (int i = 0; i < _tokenIds.Size(); i++)
			{
				if (_tokenIds.Get(i).Equals(tokenId))
				{
					tokenValue = (string) _tokenValues.Get(i);
					tokenValueType = (string) _tokenValueTypes.Get(i);
					break;
				}
			}
			if (StringUtil.IsNullOrEmpty(tokenValue))
			{
				Fail(1238, "Cannot find the binary token for id: " + tokenId);
			}
			if (!StringUtil.IsNullOrEmpty(tokenValueType) && !X509Cert3ValueType.Equals(tokenValueType) && !X509PkiPathValueType.Equals(tokenValueType))
			{
				Fail(1238, "The key reference type is not supported: " + tokenValueType);
			}
			if (!StringUtil.IsNullOrEmpty(valueType) && !valueType.Equals(tokenValueType))
			{
				Fail(1238, "The binary token value type is not correct, expected:" + valueType + ", but was: " + tokenValueType);
			}
			if (StringUtil.IsNullOrEmpty(valueType) && StringUtil.IsNullOrEmpty(tokenValueType))
			{
				Fail(1238, "The key reference type is not specified.");
			}
			byte[] encoded = StringUtil.DecodeBase64(tokenValue);
			if (X509PkiPathValueType.Equals(tokenValueType))
			{
				return new CertificateHandle(7, KeyIdentifierHelper.ToPem(encoded), "", "*");
			}
			return new CertificateHandle(encoded);
		}

		/// <summary>
		/// Raises OnEncryptionCredentialNeeded for the EncryptedKey at keyIndex. Issuer and serial
		/// come from a referenced token certificate when there is one, otherwise from
		/// X509IssuerName and X509SerialNumber in KeyInfo, and the key identifier and data
		/// algorithm are passed too. The token is resolved even without a handler, so a bad
		/// reference still fails with 1238.
		/// </summary>
		private void NotifyRecipientKey(int keyIndex, string algorithm)
		{
			XmlNode keyInfo = XmlSecurityUtil.FindFirstElement(_tree.SelectNode((string)_encryptedKeyPaths.Get(keyIndex)), "KeyInfo", XmlDsigNamespace);
			LogDebug("Recipient Key info:");
			LogDebug(_tree.GetSourceText(keyInfo.StartOffset, keyInfo.EndOffset));
			CertificateHandle certificate = ResolveTokenCertificate(keyInfo);
			if (_events != null)
			{
				string issuer = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509IssuerName", XmlDsigNamespace);
				string serial = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509SerialNumber", XmlDsigNamespace);
				if (certificate != null)
				{
					issuer = certificate.GetIssuer();
					serial = certificate.GetSerialNumber();
				}
				_events.OnEncryptionCredentialNeeded(issuer, serial, GetKeyIdentifier(keyInfo), algorithm);
			}
		}

		/// <summary>
		/// Does the same lookup for a signature's KeyInfo and also passes the certificate bytes.
		/// Only when a handler is attached does a token certificate become the signing certificate,
		/// and only if none was set by then.
		/// </summary>
		private void NotifySignerKey(XmlNode keyInfo)
		{
			LogDebug("Signer Key info:");
			LogDebug(_tree.GetSourceText(keyInfo.StartOffset, keyInfo.EndOffset));
			CertificateHandle certificate = ResolveTokenCertificate(keyInfo);
			if (_events != null)
			{
				string issuer = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509IssuerName", XmlDsigNamespace);
				string serial = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509SerialNumber", XmlDsigNamespace);
				byte[] encoded = ProcessorBase.EmptyBytes;
				if (certificate != null)
				{
					issuer = certificate.GetIssuer();
					serial = certificate.GetSerialNumber();
					encoded = certificate.GetEncoded();
				}
				_events.OnVerificationCredentialNeeded(issuer, serial, GetKeyIdentifier(keyInfo), encoded);
				if (GetSigningCertificate() == null)
				{
					SetSigningCertificate(certificate);
				}
			}
		}

		/// <summary>
		/// The handler receives the arrays themselves, so values it stores in passwords[0] and
		/// accepted[0] are what VerifyUsernameToken reads back.
		/// </summary>
		private void NotifyUsernameToken(string username, string[] passwords, string passwordType, bool[] accepted)
		{
			if (_events != null)
			{
				_events.OnMessageStatus(username, passwords, passwordType, accepted);
			}
		}

		/// <summary>
		/// All log levels reach the event handler here, independent of the debug file filter.
		/// </summary>
		private void WriteEventLog(string level, string message)
		{
			if (_events != null)
			{
				_events.WriteLogLine(level, message);
			}
		}
	}
}
