using System;
using System.Globalization;
using System.IO;

namespace Ibe200.Database
{
	internal class WsSecurityMessageBuilder: ProcessorBase
	{
		public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

		public const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
		public const string Soap12EnvelopeNamespace = "http://www.w3.org/2003/05/soap-envelope";

		public const string WssSecurityNamespace2004 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		public const string WssSecurityNamespace2011 = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";
		public const string WssUtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

		public const string Base64BinaryEncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
		public const string UsernameTokenProfileNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";
		public const string PasswordDigestType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
		public const string PasswordTextType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";
		public const string UsernameTokenValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken";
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
		public const string LogFileExtension = ".log";
		public const string InputFileExtension = ".in";
		public const string OutputFileExtension = ".out";
		public const string InboundEncryptedExtension = ".ieb";
		public const string OutboundEncryptedExtension = ".oeb";
		public const string DecryptedFileExtension = ".decrypted";
		public const string LogAllFilter = "all";
		public const string LogFilter = "log";
		public const string OutgoingDirection = "Outgoing";
		public const string IncomingDirection = "Incoming";
		public const string IncomingMessageFilter = "IncomingMessage";
		public const string OutgoingMessageFilter = "OutgoingMessage";
		public const string Aes128CbcName = "AESCBC128";
		public const string Aes192CbcName = "AESCBC192";
		public const string Aes256CbcName = "AESCBC256";
		public const int SecurityTokenFormatDefault = 0;
		public const int SecurityTokenFormatX509 = 1;
		public const int SecurityTokenFormatSubjectKey = 2;
		public const int SecurityTokenFormatPkiPath = 3;
		private const int ActionNone = 0;
		private const int ActionReset = 1;
		private const int ActionEncode = 2;
		private const int ActionEncodeB = 3;
		private const int ActionEncodeC = 4;
		private const int ActionDecode = 5;
		private const int ActionDecodeB = 6;
		private const int ActionDecodeC = 7;
		private const string DefaultEncoding = "UTF-8";
		private MimeAttachment _bodyPart = null;
		private Core.StreamHelper _sourceStream = null;
		private MimeReader _mimeReader = null;
		private Core.StreamHelper _destinationStream = null;
		private  bool _encryptHeaderPayload = false;
		private  bool _transformHeaderPayload = false;
		private  bool _transformBodyPayload = false;
		private ElementTree _tree = null;
		private SoapXmlWriter _writer = null;
		private bool _contentDecrypted = false;
		private bool _hasSignatures = false;
		private bool _includeUsernameToken = false;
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
		private int _currentAction = 0;

		private int _debugLevel = 1;
		private byte[] _pendingHeaders = ProcessorBase._RGA;
		private ByteBuffer _rootSoap = new ByteBuffer();
		private string _rootEncoding = "UTF-8";
		private Core.ObjectList _parts = new Core.ObjectList();
		private TextBuffer _contentType = new TextBuffer();
		private TextBuffer _startId = new TextBuffer();
		private TextBuffer _boundary = new TextBuffer();
		private ByteBuffer _headerPayload = new ByteBuffer();
		private TextBuffer _signedHeaderId = new TextBuffer();
		private bool _signHeaderPayload = true;
		private ByteBuffer _bodyPayload = new ByteBuffer();
		private string _bodyPayloadChildId = "";
		private bool _encryptBodyPayload = true;
		private TextBuffer _securityPath = new TextBuffer();
		private TextBuffer _usernameTokenPath = new TextBuffer();
		private Core.ObjectList _encryptedKeyIds = new Core.ObjectList();
		private Core.ObjectList _encryptedKeyPaths = new Core.ObjectList();
		private Core.ObjectList _decryptedKeys = new Core.ObjectList();
		private Core.ObjectList _debugKeyIds = new Core.ObjectList();
		private Core.ObjectList _debugKeys = new Core.ObjectList();
		private Core.ObjectList _tokenIds = new Core.ObjectList();
		private Core.ObjectList _tokenValueTypes = new Core.ObjectList();
		private Core.ObjectList _tokenValues = new Core.ObjectList();
		private TextBuffer _signerHeaderXpath = new TextBuffer();
		private int _soapVersion = 2;
		private string _soapPrefix = "soapenv";
		private string _wssePrefix = "wsse";
		private string _wsuPrefix = "wsu";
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
		private Core.ObjectList _signedHeaderPaths = new Core.ObjectList();
		private int _transferChunkSize = 4;
		private Core.ObjectList _signerCaCertificates = new Core.ObjectList();
		private string _requiredElement = "";
		private bool _signerFallbackEnabled = true;
		private Core.ObjectList _encryptionCertificates = new Core.ObjectList();
		private string _debugFilter = LogAllFilter;

		public WsSecurityMessageBuilder(object owner, object context)
			: base(context)
		{
			if (owner is IFileEvents)
			{
				_events = (IFileEvents)owner;
			}
			_tree = new ElementTree(owner, context);
			_writer = new SoapXmlWriter(owner, context);
			_writer._ThA("");
			_writer._eNE("");
		}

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

		public void SetRequiredElement(string path)
		{
			_requiredElement = path;
		}

		public void SetRequireTrustedChain(bool required)
		{
			_requireTrustedChain = required;
		}

		public bool IsTrustedChainRequired()
		{
			return _requireTrustedChain;
		}

		public void SetSignerCaCertificates(Core.ObjectList certificates)
		{
			_signerCaCertificates.Clear();
			_signerCaCertificates._qGC(certificates);
		}

		public int GetTransferChunkSize()
		{
			return _transferChunkSize;
		}

		public void SetTransferChunkSize(int size)
		{
			_transferChunkSize = size;
		}

		public int GetSignedHeaderCount()
		{
			return _signedHeaderPaths._zNE();
		}

		public void SetSignedHeaderCount(int count)
		{
			_signedHeaderPaths._bS(count);
		}

		public string GetSignedHeaderPath(int index)
		{
			if ((index >= 0) && (index < _signedHeaderPaths._zNE()))
			{
				return (string)_signedHeaderPaths._ikd(index);
			}
			return "";
		}

		public void SetSignedHeaderPath(int index, string value)
		{
			if ((index >= 0) && (index < _signedHeaderPaths._zNE()))
			{
				_signedHeaderPaths._tNb(value, index);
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

		public  void SetDecryptionCertificate(CertificateHandle certificate)
		{
			_decryptionCertificate = certificate;
		}

		public  CertificateHandle GetSigningCertificate()
		{
			return _signingCertificate;
		}

		public  void SetSigningCertificate(CertificateHandle certificate)
		{
			_signingCertificate = certificate;
		}

		public  Core.ObjectList GetEncryptionCertificates()
		{
			return _encryptionCertificates;
		}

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
			string normalized = algorithm.ToUpper(CultureInfo.InvariantCulture);
			normalized = StringUtil._ypE(normalized);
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

		public  void SetDigestAlgorithmName(string name)
		{
			_digestAlgorithmName = name;
		}

		public  string GetSignatureDigestName()
		{
			return _signatureDigestName;
		}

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

		public  int ReadUnsupportedValue()
		{
			throw new EngineException(_2kE, "Not implemented.");
		}

		public  void WriteUnsupportedValue(int value)
		{
			throw new EngineException(_2kE, "Not implemented.");
		}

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

		public  string GetContentTypeHeader()
		{
			if (_contentTypeHeader._MYd() == 0)
			{
				WriteContentType(_contentTypeHeader);
			}
			return _contentTypeHeader.ToString();
		}

		public  void SetContentTypeHeader(string header)
		{
			_contentTypeHeader._ogD(header);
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

		public  void SetKeyEncryptionAlgorithm(string algorithm)
		{
			if (!StringUtil._YKe(algorithm, "http://www.w3.org/2001/04/xmlenc#rsa-1_5") && !StringUtil._YKe(algorithm, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") 
				&& !StringUtil._YKe(algorithm,"http://www.w3.org/2009/xmlenc11#rsa-oaep"))
			{
				Fail(1235, "Invalid KeyEncryptionAlgorithm: " + algorithm);
			}
			_keyEncryptionAlgorithm = algorithm;
		}

		public  int GetTimestampTtl()
		{
			return _timestampTtl;
		}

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

		protected internal override string AccessSetting(ConfigItem setting)
		{
			if (setting._Kxc("SOAPPrefix"))
			{
				if (setting._ahB())
				{
					return GetSoapPrefix() ?? "";
				}
				SetSoapPrefix(setting._nGB());
			}
			else
			{
				if (setting._Kxc("SignerCACert"))
				{
					if (setting._ahB())
					{
						return "";
					}
					string value = setting._eb();
					if (value.StartsWith("+", StringComparison.Ordinal))
					{
						_signerCaCertificates.Add(StringUtil._3VA(value, 1));
					}
					else
					{
						_signerCaCertificates.Clear();
						_signerCaCertificates.Add(value);
					}
				}
				else
				{
					if (setting._Kxc("DebugSymmetricKey"))
					{
						if (setting._ahB())
						{
							return "";
						}
						string entry = setting._eb();
						int separator = entry.IndexOf("|", StringComparison.Ordinal);
						string keyId = StringUtil._hyB(entry, 0, separator);
						string keyValue = StringUtil._3VA(entry, separator+1);
						_debugKeyIds.Add(keyId);
						_debugKeys.Add(keyValue);
					}
					else
					{
						if (setting._Kxc("TransformSoapHeaderPayload"))
						{
							if (setting._ahB())
							{
								return _transformHeaderPayload.ToString() ?? "";
							}
							_transformHeaderPayload = setting._wBB();
						}
						else
						{
							if (setting._Kxc("TransformSoapBodyPayload"))
							{
								if (setting._ahB())
								{
									return _transformBodyPayload.ToString() ?? "";
								}
								_transformBodyPayload = setting._wBB();
							}
							else
							{
								if (setting._Kxc("SignSoapHeaderPayload"))
								{
									if (setting._ahB())
									{
										return _signHeaderPayload.ToString() ?? "";
									}
									_signHeaderPayload = setting._wBB();
								}
								else
								{
									if (setting._Kxc("EncryptSoapBodyPayload"))
									{
										if (setting._ahB())
										{
											return _encryptBodyPayload.ToString() ?? "";
										}
										_encryptBodyPayload = setting._wBB();
									}
									else
									{
										if (setting._Kxc("NormalizeIssuerSubject"))
										{
											if (setting._ahB())
											{
												return IsNormalizeIssuerSubject().ToString() ?? "";
											}
											SetNormalizeIssuerSubject(setting._wBB());
										}
										else
										{
											if (setting._Kxc("RootSoapContent"))
											{
												if (setting._ahB())
												{
													return GetRootSoapText() ?? "";
												}
											}
											else
											{
												if (setting._Kxc("rootSoapEncoding"))
												{
													if (setting._ahB())
													{
														return _rootEncoding ?? "";
													}
												}
												else
												{
													if (setting._Kxc("requiredElement"))
													{
														if (setting._ahB())
														{
															return _requiredElement ?? "";
														}
														_requiredElement = setting._nGB();
													}
													else
													{
														if (setting._Kxc("SigningSecurityTokenFormat"))
														{
															if (setting._ahB())
															{
																return string.Concat(GetSigningTokenFormat()) ?? "";
															}
															SetSigningTokenFormat(setting._6iD());
														}
														else
														{
															if (setting._Kxc("EncryptionSecurityTokenFormat"))
															{
																if (setting._ahB())
																{
																	return string.Concat(GetEncryptionTokenFormat()) ?? "";
																}
																SetEncryptionTokenFormat(setting._6iD());
															}
															else
															{
																if (setting._Kxc("SoapVer"))
																{
																	if (setting._ahB())
																	{
																		return string.Concat(GetSoapVersion()) ?? "";
																	}
																	SetSoapVersion(setting._6iD());
																}
																else
																{
																	if (setting._Kxc("UsePasswordNonce"))
																	{
																		if (setting._ahB())
																		{
																			return IsNonceEnabled().ToString() ?? "";
																		}
																		SetNonceEnabled(setting._wBB());
																	}
																	else
																	{
																		if (setting._Kxc("SigningSoapBodyPayloadChildId"))
																		{
																			if (setting._ahB())
																			{
																				return _bodyPayloadChildId ?? "";
																			}
																			_bodyPayloadChildId = setting._nGB();
																		}
																		else
																		{
																			if (setting._Kxc("signTTL"))
																			{
																				if (setting._ahB())
																				{
																					return _signTimestamp.ToString() ?? "";
																				}
																				_signTimestamp = setting._wBB();
																			}
																			else
																			{
																				if (setting._Kxc("buildInclusiveNamespaces"))
																				{
																					if (setting._ahB())
																					{
																						return _buildInclusiveNamespaces.ToString() ?? "";
																					}
																					_buildInclusiveNamespaces = setting._wBB();
																				}
																				else
																				{
																					if (setting._Kxc("ExcludeBodyIdForUnsignedMsg"))
																					{
																						if (setting._ahB())
																						{
																							return _excludeBodyIdForUnsigned.ToString() ?? "";
																						}
																						_excludeBodyIdForUnsigned = setting._wBB();
																					}
																					else
																					{
																						if (setting._Kxc("EnableSendingSoap"))
																						{
																							if (setting._ahB())
																							{
																								return _soapSendingEnabled.ToString() ?? "";
																							}
																							_soapSendingEnabled = setting._wBB();
																						}
																						else
																						{
																							if (setting._Kxc("SkipHeadingEmptyLines"))
																							{
																								if (setting._ahB())
																								{
																									return _skipHeadingEmptyLines.ToString() ?? "";
																								}
																								_skipHeadingEmptyLines = setting._wBB();
																							}
																							else
																							{
																								return base.AccessSetting(setting);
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
					OnError(error._55A(), error._WZD());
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
			return _boundary._Aac();
		}

		public  string GetDebugFilter()
		{
			return _debugFilter;
		}

		public  void SetDebugFilter(string filter)
		{
			_debugFilter = filter;
		}

		public  void ResetState()
		{
			_currentAction = 0;
			for (int i = 0; i < _parts._zNE();i++)
			{
				((MimeAttachment)_parts._ikd(i)).Close();
			}
			_parts.Clear();
			if (_bodyPart != null)
			{
				_bodyPart.Close();
				_bodyPart = null;
			}
			_pendingHeaders = ProcessorBase._RGA;
			_rootSoap._oBf();
			_rootEncoding = DefaultEncoding;
			_sourceStream = null;
			_mimeReader = null;
			_destinationStream = null;
			_contentType._nyB();
			_startId._nyB();
			_boundary._nyB();
			_headerPayload._oBf();
			_signedHeaderId._nyB();
			_encryptHeaderPayload = false;
			_signHeaderPayload = true;
			_bodyPayload._oBf();
			_encryptBodyPayload = true;
			_securityPath._nyB();
			_usernameTokenPath._nyB();
			_encryptedKeyIds.Clear();
			_encryptedKeyPaths.Clear();
			_decryptedKeys.Clear();
			_tokenIds.Clear();
			_tokenValueTypes.Clear();
			_tokenValues.Clear();
			_tree._8yc();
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
			_contentTypeHeader._nyB();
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
			return _rootSoap._PFe();
		}

		public Core.ObjectList GetParts()
		{
			return _parts;
		}

		public  void SetDebugLog(LogFileTarget log)
		{
			_debugLog = log;
		}

		private bool ApplyPartHeaders(MimeAttachment part)
		{
			return XmlSecurityUtil.ApplyReferenceEncryption(part, _pendingHeaders, _qpE);
		}

		public void ParseMimeContentType(string contentType)
		{
			_contentType._ogD(contentType);
			_pendingHeaders = _contentType._J3E();
			MimeAttachment part = null;
			try
			{
				try
				{
					part = new MimeAttachment();
					part.Initialize(_mimeRootId._Aac());
				}
				catch (IOException ex)
				{
					FailWith(1224, ex);
				}
				ApplyPartHeaders(part);
				TextBuffer note = new TextBuffer();
				part.CopyNoteTo(note);
				Core.ObjectList facts = Fact.ParseFacts(note._Aac());
				for (int i = 0; i < facts._zNE(); i++)
				{
					Fact fact = (Fact) facts._dCD(i);
					if (fact.KeyMatches("start"))
					{
						_startId._ogD(HeaderEncoder2._EFD(fact.GetValue()));
						if (_startId._k0B("<") && _startId._wN(">"))
						{
							_startId._xHA(1);
							_startId._mgB(_startId._MYd() - 1);
						}
					}
					else
					{
						if (fact.KeyMatches("boundary"))
						{
							_boundary._ogD(fact.GetValue());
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

		public void ReadIncomingParts()
		{
			Core.StreamHelper input = _sourceStream;
			if (IsDebugDirectionEnabled(IncomingDirection))
			{
				input = new SmimeLogStream(input, _debugLog, InputFileExtension, _contentType._Aac());
			}
			_mimeReader = new MimeReader(input, ProcessorBase._E2b);
			MimeReader reader = _mimeReader;
			if (_pendingHeaders.Length == 0)
			{
				ByteBuffer headers = new ByteBuffer();
				headers._eDA(reader._Djc());
				if (_skipHeadingEmptyLines)
				{
					while (headers._n3c(ProcessorBase._tM))
					{
						headers._eOb(0, 2);
					}
				}
				headers._NO(ProcessorBase._tM);
				_pendingHeaders = headers._B6C();
			}
			_rootSoap._dzD(_rootEncoding);
			if (_pendingHeaders[0] == 60)
			{
				_rootSoap._eDA(_pendingHeaders);
			}
			else
			{
				if (_boundary._MYd() == 0)
				{
					reader._lYC(false);
					reader._2SE(ProcessorBase._RGA);
					byte[] buffer = new byte[1024];
					while (true)
					{
						try
						{
							int count = reader._SKE(buffer);
							if (count <= 0)
							{
								break;
							}
							_rootSoap._kJb(buffer, 0, count);
						}
						catch (IOException ex)
						{
							FailWith(1224, ex);
						}
					}
					LogInfo("Read Only one part:");
					LogInfo(_rootSoap._PFe());
				}
				else
				{
					reader._lYC(true);
					reader._2SE(StringUtil._D3E("--" + _boundary._Aac()));
					reader._OYD(_qpE);
					_bodyPart = FindPartById(_startId._Aac());
					if (_bodyPart == null)
					{
						Fail(1225, "Cannot find body part.");
					}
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
			if (IsDebugDirectionEnabled(IncomingMessageFilter))
			{
				_debugLog.WriteBytes(InboundEncryptedExtension, _rootSoap._B6C());
			}
		}

		private void LoadRootSoap()
        {
			_tree._8yc();
			_tree._eBA(true);
			try
			{
				if (_debugLevel >= 2)
				{
					LogDebug("Loading root soap:" + _rootSoap._PFe());
				}
				_tree._H5e(_rootSoap._PFe());
			}
			catch (Exception ex)
			{
				FailWith(1226, ex);
			}
			_tree._2qd("/Envelope");
			SetSoapPrefix(_tree._o4c());
			if (!StringUtil._DRA(_soapPrefix))
			{
				for (int i = 0; i < _tree._iZd()._zNE(); i++)
				{
					NamespaceDecl declaration = (NamespaceDecl)_tree._iZd()._ikd(i);
					if (declaration._Wo().Equals(_soapPrefix))
					{
						if (declaration._hjd().Equals(SoapEnvelopeNamespace))
						{
							_soapVersion = 1;
							break;
						}
						_soapVersion = 2;
						break;
					}
				}
			}
			if (_tree._dMC("/Envelope/Header"))
			{
				_tree._2qd("/Envelope/Header");
				string actorAttribute = (_soapVersion == 1) ? "actor" : "role";
				_securityPath._nyB();
				_usernameTokenPath._nyB();
				if (_securityActor.Length > 0)
				{
					string actorPath = "/Envelope/Header/Security[@" + actorAttribute + "=\"" + _securityActor + "\"]";
					if (_tree._dMC(actorPath + "/UsernameToken"))
					{
						_usernameTokenPath._ogD(actorPath);
					}
				}
				if (_usernameTokenPath._MYd() <= 0)
				{
					string tokenPath = "/Envelope/Header/Security/UsernameToken";
					if (_tree._dMC(tokenPath))
					{
						_usernameTokenPath._ogD(_tree._8wd(tokenPath)._hmB()._YJc());
					}
				}
				bool hasSecurity = false;
				if (_signerHeaderXpath._MYd() > 0)
				{
					string signerPath = "/Envelope/Header/Security[@" + actorAttribute + "=\"" + _signerHeaderXpath._Aac() + "\"]";
					if (_tree._dMC(signerPath))
					{
						_securityPath._ogD(signerPath);
					}
				}
				else
				{
					string path = "/Envelope/Header";
					_tree._2qd(path);
					Core.ObjectList children = _tree._Jac();
					int securityCount = 0;
					bool found = false;
					for (int i = 0; i < children._zNE(); i++)
					{
						XmlNode child = (XmlNode) children._ikd(i);
						if (child._Adb("Security"))
						{
							hasSecurity = true;
							securityCount++;
							if (!found && child._NCe("UsernameToken") == null)
							{
								string actor = null;
								for (int j = 0; j < child._35e._zNE(); j++)
								{
									AtomLink attribute = (AtomLink) child._35e._ikd(j);
									if (attribute._vTC(actorAttribute))
									{
										actor = attribute._2bc();
										_signerHeaderXpath._ogD(actor);
										break;
									}
								}
								if (StringUtil._DRA(actor))
								{
									found = true;
									path = path + "/Security[" + securityCount + "]";
									_securityPath._ogD(path);
								}
								else
								{
									if (_usernameTokenPath._MYd() <= 0)
									{
										path = "/Envelope/Header/Security[@" + actorAttribute + "=\"" + _signerHeaderXpath._Aac() + "\"]";
										if (_tree._dMC(path))
										{
											_securityPath._ogD(path);
										}
									}
								}
							}
						}
						else
						{
							if (_transformHeaderPayload)
							{
								string transformed = XmlSecurityUtil.TransformXmlSigned(_rootSoap._PFe(), _tree._jRb(), ExclusiveC14nNamespace, "", true);
								ElementTree headerTree = new ElementTree(null, new object());
								headerTree._eBA(true);
								headerTree._H5e(transformed);
								headerTree._2qd("/Header/");
								AddExtraHeader(headerTree._aqb());
							}
							else
							{
								AddExtraHeader(_tree._WLD(child._29B, child._pTD));
							}
							_signedHeaderId._ogD(XmlSecurityUtil.GetQualifiedAttributeValue(child, "Id", WssUtilityNamespace));
						}
						if (found && _headerPayload._Afe() > 0)
						{
							break;
						}
					}
				}
				if (hasSecurity && _usernameTokenPath._MYd() <= 0 && _securityPath._MYd() <= 0)
				{
					Fail(1201, "Cannot find valid Securty node or UsernameToken.");
				}
			}
			if (_tree._dMC("/Envelope/Body"))
			{
				_tree._2qd("/Envelope/Body");
				if (_transformBodyPayload)
				{
					string transformed = XmlSecurityUtil.TransformXmlSigned(_rootSoap._PFe(), _tree._jRb(), ExclusiveC14nNamespace, "", true);
					ElementTree bodyTree = new ElementTree(null, new object());
					bodyTree._eBA(true);
					bodyTree._H5e(transformed);
					bodyTree._2qd("/Body/");
					SetBodyXml(bodyTree._aqb());
				}
				else
				{
					SetBodyXml(_tree._aqb());
				}
			}
		}

		public static bool DecodePartContent(MimeAttachment part, MimeReader reader, TextBuffer boundary)
		{
			reader._lYC(false);
			reader._2SE(ProcessorBase._E2b);
			reader._lYC(true);
			reader._2SE(StringUtil._D3E("--" + boundary._Aac()));
			byte[] buffer = new byte[4096];
			byte[] pendingLineEnd = null;
			while (true)
			{
				int count = reader._SKE(buffer);
				if (count <= 0)
				{
					break;
				}
				if (pendingLineEnd != null)
				{
					part.WriteEncoded(pendingLineEnd, 0, pendingLineEnd.Length);
					pendingLineEnd = null;
				}
				if (count > 1 && buffer[count - 2] == 13 && buffer[count - 1] == 10)
				{
					pendingLineEnd = ProcessorBase._tM;
					count -= 2;
				}
				else
				{
					if (count == buffer.Length && buffer[count - 1] == 13)
					{
						int next = reader._J9();
						if (next == 10)
						{
							pendingLineEnd = ProcessorBase._tM;
							count--;
						}
						else
						{
							if (next >= 0)
							{
								byte[] extended = new byte[count + 1];
								Core.ArrayCopyHelper._0de(buffer, 0, extended, 0, count);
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

		private CertificateHandle GetSignerCertificate()
		{
			CertificateHandle certificate = GetFallbackCertificate();
			if (certificate == null && !IsSignerFallbackEnabled())
			{
				certificate = GetDecryptionCertificate();
			}
			return certificate;
		}

		private bool ReadNextPartHeaders()
		{
			MimeReader reader = _mimeReader;
			reader._lYC(false);
			reader._2SE(ProcessorBase._E2b);
			byte[] line = reader._Djc();
			if (line.Length == 0 && AllowMissingSeparator())
			{
				line = reader._Djc();
				if (line.Length != 0 && !ByteBuffer._4Cf(line, StringUtil._D3E("--")) && !ByteBuffer._4Cf(line, ProcessorBase._tM))
				{
					ByteBuffer prefixed = new ByteBuffer(ProcessorBase._tM);
					prefixed._NO(line);
					line = prefixed._B6C();
				}
			}
			if (ByteBuffer._4Cf(line, StringUtil._D3E("--")))
			{
				return false;
			}
			if (ByteBuffer._4Cf(line, ProcessorBase._tM))
			{
				ByteBuffer headers = new ByteBuffer();
				headers._Omd(line, 2, line.Length-2);
				headers._NO(ProcessorBase._tM);
				_pendingHeaders = headers._B6C();
			}
			else
			{
				_pendingHeaders = ProcessorBase._RGA;
			}
			return _pendingHeaders.Length > 0;
		}

		private void VerifySignature(XmlNode signature, string signaturePath)
		{
			XmlNode canonicalization = XmlSecurityUtil.FindFirstElement(signature, "CanonicalizationMethod", XmlDsigNamespace);
			string canonicalizationAlgorithm = XmlSecurityUtil.GetAttributeValue(canonicalization, "Algorithm");
			string signatureMethod = XmlSecurityUtil.GetUniqueAttributeValue(signature, "SignatureMethod", XmlDsigNamespace, "Algorithm");
			string signatureValue = XmlSecurityUtil.GetUniqueElementText(signature, "SignatureValue", XmlDsigNamespace);
			string prefixList = XmlSecurityUtil.GetUniqueAttributeValue(canonicalization, "InclusiveNamespaces", ExclusiveC14nNamespace, "PrefixList");
			XmlNode keyInfo = XmlSecurityUtil.FindFirstElement(signature, "KeyInfo", XmlDsigNamespace);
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
				FailWith(1227, ex);
			}
			XmlNode envelope = _tree._8wd("/Envelope");
			Core.ObjectList references = XmlSecurityUtil.FindElementsByName(signature, "Reference", XmlDsigNamespace);
			for (int i = 0; i < references._zNE(); i++)
			{
				XmlNode reference = (XmlNode) references._ikd(i);
				string uri = XmlSecurityUtil.GetAttributeValue(reference, "URI");
				LogDebug("Verify ref uri=" + uri);
				string digestMethod = XmlSecurityUtil.GetUniqueAttributeValue(reference, "DigestMethod", XmlDsigNamespace, "Algorithm");
				string expectedDigest = XmlSecurityUtil.GetUniqueElementText(reference, "DigestValue", XmlDsigNamespace);
				string transform = XmlSecurityUtil.GetUniqueAttributeValue(reference, "Transform", XmlDsigNamespace, "Algorithm");
				string referencePrefixList = XmlSecurityUtil.GetUniqueAttributeValue(reference, "InclusiveNamespaces", ExclusiveC14nNamespace, "PrefixList");
				MimeAttachment part = null;
				string actualDigest = "";
				TextBuffer rawDigest = new TextBuffer();
				if (uri.StartsWith("#", StringComparison.Ordinal))
				{
					string referenceId = StringUtil._3VA(uri, 1);
					actualDigest = ComputeReferenceDigest(_rootSoap._PFe(), referenceId, transform, referencePrefixList, digestMethod, envelope._7pe(), envelope._Wx());
				}
				else
				{
					if (uri.StartsWith("cid:", StringComparison.Ordinal))
					{
						string contentId = StringUtil._3VA(uri, 4);
						part = FindPartById(contentId);
						if (part == null)
						{
							Fail(1225, "Cannot find part with id: " + contentId + " to verify.");
						}
						else
						{
							string digestName = StringUtil._3VA(digestMethod, digestMethod.IndexOf('#')+1);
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
							actualDigest = StringUtil._maf(digest._J3E());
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
				if(!matches && rawDigest._MYd() > 0)
                {
					LogError("ExcC14n digest match failed. Checking digest with no canonicalization.");
					matches = expectedDigest.Equals(StringUtil._maf(rawDigest._J3E()));
				}
				if (!matches)
				{
					if (part != null)
					{
						LogError("Attachment Uri:" + uri);
						LogError("Attachment transform:" + part.GetSignatureTransform());
						TextBuffer headers = new TextBuffer();
						part.WriteHeaders(headers);
						LogError("Attachment transformed headers:" + headers._Aac());
						LogError("Attachment transformed content:");
						try
						{
							ByteBuffer content = new ByteBuffer();
							LogErrorStream(part.PrepareSignedContent(false, content));
						}
						catch (IOException ex)
						{
							LogError("Not able to read transformed content." + EngineException._jNc(ex));
						}
					}
					Fail(1229, "Digest verification failed for: " + uri + ", Expected: " + expectedDigest + ", but was: " + actualDigest);
				}
			}
		}

		private void ValidateSignerChain()
		{
			Core.ObjectList caCertificates = new Core.ObjectList();
			for (int i = 0; i < _signerCaCertificates._zNE(); i++)
			{
				string caCertificate = (string) _signerCaCertificates._ikd(i);
				CertificateHandle certificate = new CertificateHandle(7, caCertificate, "", "*");
				caCertificates.Add(certificate);
			}
			if (_requireTrustedChain || caCertificates._zNE() > 0)
			{
				CertChainValidator validator = new CertChainValidator();
				validator._CL(caCertificates);
				int result = validator._dRA(GetSigningCertificate());
				if (result != 0)
				{
					throw new EngineException(result, "The signature value is ok, but the signer cert chain is not trusted. Code: " + result);
				}
			}
		}

		private string DecryptEncryptedData(XmlNode encryptedData)
		{
			string dataId = XmlSecurityUtil.GetAttributeValue(encryptedData, "Id");
			string mimeType = XmlSecurityUtil.GetAttributeValue(encryptedData, "MimeType");
			string dataType = XmlSecurityUtil.GetAttributeValue(encryptedData, "Type");
			string algorithm = XmlSecurityUtil.GetUniqueAttributeValue(encryptedData, "EncryptionMethod", XmlEncNamespace, "Algorithm");
			string keyId = "";
			XmlNode keyInfo = XmlSecurityUtil.FindFirstElement(encryptedData, "KeyInfo", XmlDsigNamespace);
			if (keyInfo != null)
			{
				keyId = XmlSecurityUtil.GetUniqueAttributeValue(keyInfo, "Reference", WssSecurityNamespace2004, "URI");
				if (StringUtil._DRA(keyId))
				{
					keyId = XmlSecurityUtil.GetUniqueAttributeValue(keyInfo, "Reference", WssSecurityNamespace2011, "URI");
				}
				if (StringUtil._DRA(keyId))
				{
					Fail(1230, "Could not find key id for: " + dataId);
				}
				if (!keyId.StartsWith("#", StringComparison.Ordinal))
				{
					Fail(1230, "Invalid key reference id: " + keyId);
				}
				keyId = StringUtil._3VA(keyId, 1);
			}
			ByteBuffer2 key = new ByteBuffer2();
			int keyIndex = -1;
			for (int i = 0; i < _encryptedKeyIds._zNE(); i++)
			{
				if (StringUtil._DRA(keyId) || _encryptedKeyIds._ikd(i).Equals(keyId))
				{
					if (_encryptedKeyIds._ikd(i).Equals(keyId))
					{
						keyIndex = i;
					}
					key = (ByteBuffer2)_decryptedKeys._ikd(i);
					if (key == null)
					{
						LogDebug("Decrypting Key: " + keyId);
						XmlNode encryptedKey = _tree._8wd(_encryptedKeyPaths._ikd(i).ToString());
						XmlNode method = XmlSecurityUtil.FindFirstElement(encryptedKey, "EncryptionMethod", XmlEncNamespace);
						string keyAlgorithm = XmlSecurityUtil.GetAttributeValue(method, "Algorithm");
						LogDebug("Algorithm: " + keyAlgorithm);
						string oaepText = XmlSecurityUtil.GetUniqueElementText(method, "OAEPparams", XmlEncNamespace);
						TextBuffer oaepParams = new TextBuffer();
						if (!StringUtil._DRA(oaepText))
						{
							LogDebug("OAEPparaams: "+oaepText);
							oaepParams._ogD(oaepText);
							oaepParams._fFf();
							oaepParams._0TB();
						}
						string mgf = XmlSecurityUtil.GetUniqueAttributeValue(method, "MGF", XmlEnc11Namespace, "Algorithm");
						if (keyAlgorithm.Equals("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") || keyAlgorithm.Equals("http://www.w3.org/2009/xmlenc11#rsa-oaep"))
						{
							if (StringUtil._DRA(mgf))
                            {
								mgf = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
							}
							LogDebug("MGF:" + mgf);
						}
						string digestMethod = XmlSecurityUtil.GetUniqueAttributeValue(method, "DigestMethod", XmlDsigNamespace, "Algorithm");
						LogDebug("DigestMethod: " + digestMethod);
						string cipherValue = XmlSecurityUtil.GetUniqueElementText(XmlSecurityUtil.FindFirstElement(encryptedKey, "CipherValue", XmlEncNamespace), "CipherValue", XmlEncNamespace);
						LogDebug("CipherValue: " + cipherValue);
						NotifyRecipientKey(i, algorithm);
						if (GetDecryptionCertificate() == null)
						{
							if (_debugLevel >= 2 && _debugKeys._zNE() > 0)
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
							if (GetDecryptionCertificate() == null && _debugLevel >= 2 && _debugKeys._zNE() > 0)
							{
								LogDebug("It seems that we are debugging, Certificate is null, try use debug symmetric key");
								if (_debugKeys._zNE() == 1)
								{
									LogDebug("There is only one debug symmetric key, just use it: " + _debugKeys._dCD(0));
									if(_debugKeyIds._zNE() == 1)
                                    {
										LogDebug("There is only one debug symmetric key, its key id is: "+_debugKeyIds._dCD(0));
									}
									key._cqe(StringUtil._oR(_debugKeys._dCD(0).ToString()));
								}
								else
								{
									LogDebug("Try to find debug symmetric key, by key id: " + keyId);
									for (int j = 0; j < _debugKeyIds._zNE(); j++)
									{
										if(StringUtil._YKe(_debugKeyIds._dCD(j).ToString(), keyId))
                                        {
											string debugKey = _debugKeys._dCD(j).ToString();
											LogDebug("OK, found debug symmetric key: " + debugKey);
											key._cqe(StringUtil._oR(debugKey));
											break;
										}
									}
								}
							}
							if (key._Xwd() == 0)
							{
								XmlSecurityUtil.WrapSymmetricKey(cipherValue, digestMethod, GetDecryptionCertificate(), mgf, oaepParams._Aac(), key);
							}
							if (_debugLevel >= 2)
							{
								LogDebug("decrypted symmetric key:" + StringUtil._bIc(key._itc()));
							    LogDebug("DebugSymmetricKey=" + keyId + "|" + StringUtil._bIc(key._itc()));
							}
							_decryptedKeys._tNb(key, i);
						}
						catch (EngineException ex)
						{
							string requiredIssuer = XmlSecurityUtil.GetUniqueElementText(encryptedKey, "X509IssuerName", XmlDsigNamespace);
							string requiredSerial = XmlSecurityUtil.GetUniqueElementText(encryptedKey, "X509SerialNumber", XmlDsigNamespace);
							string message = "Cannot decrypt key. This may indicate the incorrect certificate is specified.";
							if (!StringUtil._DRA(requiredIssuer))
							{
								CertificateHandle certificate = GetDecryptionCertificate();
								if (!requiredIssuer.Equals(certificate._FlD()))
								{
									message = message + " The required certificate's issuer is: '" + requiredIssuer + "' but the specified certificate's issuer is '"
										+ certificate._FlD() + "'.";
								}
								if (!requiredSerial.Equals(certificate._L7e()))
								{
									string serialHex = certificate._L7e();
									string serialDecimal = TradingPartnerCertificate.HexToDecimalString(serialHex);
										message = message + " The required certificate's serial number is: '" + requiredSerial + "' but the specified certificate's serial number is '" + serialDecimal + "' (Hex:'" + serialHex + "').";
								}
							}
							message = message + " Inner Exception: " + ex._WZD();
							Fail(1238, message);
						}
					}
					if (keyIndex >= 0)
					{
						break;
					}
				}
			}
			if (keyIndex < 0)
			{
				if (StringUtil._DRA(keyId) && _decryptedKeys._zNE() > 0)
				{
					keyIndex = 0;
					key = (ByteBuffer2)_decryptedKeys._ikd(0);
				}
				else
				{
					Fail(1230, "Cannot find key for id: " + keyId);
				}
			}
			XmlNode cipherData = XmlSecurityUtil.FindFirstElement(encryptedData, "CipherData", XmlEncNamespace);
			XmlNode cipherReference = XmlSecurityUtil.FindFirstElement(cipherData, "CipherReference", XmlEncNamespace);
			string cipherText = XmlSecurityUtil.GetUniqueElementText(cipherData, "CipherValue", XmlEncNamespace);
			if (cipherReference == null && StringUtil._DRA(cipherText))
			{
				Fail(1231, "No CipherReference or CipherValue node found in: " + dataId);
			}
			if (cipherReference != null)
			{
				string referenceUri = XmlSecurityUtil.GetAttributeValue(cipherReference, "URI");
				if (!referenceUri.StartsWith("cid:", StringComparison.Ordinal))
				{
					Fail(1232, "Only cid references are supported.");
				}
				string contentId = StringUtil._3VA(referenceUri, 4);
				if (StringUtil._DRA(contentId))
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
				if (!StringUtil._DRA(mimeType))
				{
					part.SetContentType(mimeType);
				}
			}
			else
			{
				return StringUtil._cHe(XmlSecurityUtil.EncryptSymmetric(cipherText, algorithm, key), _rootEncoding);
			}
			return "";
		}

		private void VerifyUsernameToken()
		{
			if (_usernameTokenPath._MYd() <= 0)
			{
				return;
			}
			string securityNamespace = WssSecurityNamespace2004;
			XmlNode token = XmlSecurityUtil.FindFirstElement(_tree._8wd(_usernameTokenPath._Aac()), "UsernameToken", securityNamespace);
			if (token == null)
			{
				securityNamespace = WssSecurityNamespace2011;
				token = XmlSecurityUtil.FindFirstElement(_tree._8wd(_usernameTokenPath._Aac()), "UsernameToken", securityNamespace);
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
			byte[] nonce = ProcessorBase._RGA;
			if (nonceNode != null)
			{
				string nonceText = XmlSecurityUtil.GetUniqueElementText(token, "Nonce", securityNamespace);
				if (!StringUtil._DRA(nonceText))
				{
					string encodingType = XmlSecurityUtil.GetAttributeValue(nonceNode, "EncodingType");
					if (StringUtil._YKe(encodingType, Base64BinaryEncodingType))
					{
						nonce = StringUtil._HJD(nonceText);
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
			if (StringUtil._YKe(passwordType, PasswordDigestType))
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
				accepted[0] = digest._mZC(password);
				failure = "Password digest does not match, probably the password is incorrect.";
			}
			if (!accepted[0])
			{
				Fail(1242, failure);
			}
		}

		private string DecryptUnder(string path)
		{
			if (!_tree._dMC(path))
			{
				return "";
			}
			bool decrypted = false;
			bool retry;
			do
			{
				retry = false;
				_tree._2qd(path);
				for (int i = 0; i < _tree._kHD(); i++)
				{
					XmlNode child = (XmlNode) _tree._Jac()._ikd(i);
					if (child._Adb("EncryptedData"))
					{
						if (_debugLevel >= 2)
						{
							LogDebug("Found:" + child._YJc());
						}
						int start = child._29B;
						int end = child._pTD;
						if (_debugLevel >= 2)
						{
							LogDebug("Before decrypt:" + child._YJc() + ":" + _tree._WLD(start, end));
						}
						string plain = DecryptEncryptedData(child);
						if (_debugLevel >= 2)
						{
							LogDebug("After decrypt:" + child._YJc() + ":" + plain);
						}
						string soap = _rootSoap._PFe();
						soap = soap.Replace(_tree._WLD(start, end), plain);
						_rootSoap._rrB(soap);
						_contentDecrypted = true;
						LoadRootSoap();
						retry = true;
						decrypted = true;
						break;
					}
					if (!StringUtil._DRA(DecryptUnder(child._YJc())))
					{
						_contentDecrypted = true;
						retry = true;
						decrypted = true;
						break;
					}
					_tree._2qd(path);
				}
			} while (retry);
			if (decrypted)
			{
				_tree._2qd(path);
				return _tree._K2();
			}
			return "";
		}

		private void DecryptAll(string path)
		{
			while (true)
			{
				if (!_tree._dMC(path))
				{
					break;
				}
				XmlNode encryptedData = _tree._8wd(path);
				LogDebug("Decrypt " + encryptedData._YJc());
				string plain = DecryptEncryptedData(encryptedData);
				string soap = _rootSoap._PFe().Replace(_tree._WLD(encryptedData._29B, encryptedData._pTD), plain);
				_rootSoap._rrB(soap);
				_contentDecrypted = true;
				LoadRootSoap();
			}
		}

        public void ProcessSecurityHeader()
		{
			if (_usernameTokenPath._MYd() > 0)
			{
				VerifyUsernameToken();
			}
			if (_securityPath._MYd() <= 0)
			{
				return;
			}
			_tokenIds.Clear();
			_tokenValueTypes.Clear();
			_tokenValues.Clear();
			Core.ObjectList tokens = XmlSecurityUtil.FindElementsByName(_tree._8wd(_securityPath._Aac()), "BinarySecurityToken", WssSecurityNamespace2004);
			for (int i = 0; i < tokens._zNE(); i++)
			{
				XmlNode token = (XmlNode) tokens._ikd(i);
				_tokenIds.Add(XmlSecurityUtil.GetQualifiedAttributeValue(token, "Id", WssUtilityNamespace));
				_tokenValueTypes.Add(XmlSecurityUtil.GetAttributeValue(token, "ValueType"));
				_tokenValues.Add(token._eQC());
			}
			_encryptedKeyIds.Clear();
			_decryptedKeys.Clear();
			_encryptedKeyPaths.Clear();
			Core.ObjectList encryptedKeys = XmlSecurityUtil.FindElementsByName(_tree._8wd(_securityPath._Aac()), "EncryptedKey", XmlEncNamespace);
			for (int i = 0; i < encryptedKeys._zNE(); i++)
			{
				XmlNode encryptedKey = (XmlNode) encryptedKeys._ikd(i);
				string keyPath = _securityPath._Aac() + "/EncryptedKey[" + (i + 1) + "]";
				_encryptedKeyPaths.Add(keyPath);
				_encryptedKeyIds.Add(XmlSecurityUtil.GetAttributeValue(encryptedKey, "Id"));
				_decryptedKeys.Add(null);
			}
			if (!StringUtil._DRA(_requiredElement))
			{
				if (!_tree._dMC(_requiredElement))
				{
					LogDebug("The " + _requiredElement + "is not found, let's try decrypt it");
					string trimmed = _requiredElement;
					int slash = trimmed.LastIndexOf("/", StringComparison.Ordinal);
					for (; slash == trimmed.Length - 1; trimmed = StringUtil._hyB(trimmed, 0, slash), slash = trimmed.LastIndexOf("/", StringComparison.Ordinal))
					{
						
					}
					string parentPath = "";
					if (slash >= 0)
					{
						parentPath = StringUtil._hyB(trimmed, 0, slash);
					}
					if (!StringUtil._DRA(parentPath))
					{
						DecryptAll(parentPath + "/EncryptedData");
						if (!_tree._dMC(_requiredElement))
						{
							LogDebug("Cannot decrypt for " + _requiredElement + " node");
							throw new EngineException(1201, "There is no " + _requiredElement + " element.");
						}
					}
				}
				string decryptedHeader = DecryptUnder(_requiredElement);
				if (_debugLevel >= 2)
				{
					LogDebug("decryptedHeader:" + decryptedHeader);
				}
			}
			DecryptAll("/Envelope/EncryptedData");
			DecryptAll("/Envelope/Body/EncryptedData");
			DecryptAll(_securityPath._Aac() + "/EncryptedData");
			if (_debugLevel >= 2 && _debugLog != null)
			{
				_debugLog.WriteBytes(DecryptedFileExtension, _rootSoap._B6C());
			}
			_tree._2qd(_securityPath._Aac());
			_signedHeaderPaths.Clear();
			int signatureCount = 0;
			for (int i = 0; i < _tree._kHD(); i++)
			{
				XmlNode child = (XmlNode) _tree._Jac()._ikd(i);
				if (child._Adb("Signature"))
				{
					signatureCount++;
					string signaturePath = _securityPath._Aac() + "/Signature[" + signatureCount + "]";
					VerifySignature(child, signaturePath);
					_hasSignatures = true;
				}
				else if(!child._Adb("BinarySecurityToken") && !child._Adb("EncryptedKey") && !child._Adb("EncryptedData"))
				{
					_signedHeaderPaths.Add(_tree._WLD(child._29B, child._pTD));
				}
			}
		}

		public MimeAttachment FindPartById(string id)
		{
			if (_bodyPart != null && _bodyPart.MatchesContentId(id))
			{
				return _bodyPart;
			}
			int index;
			for (index = 0; index < _parts._zNE(); index++)
			{
				MimeAttachment part = (MimeAttachment) _parts._ikd(index);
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
					next.Initialize(_mimeRootId._Aac());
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
				if (_bodyPart != null || !next.MatchesContentId(_startId._Aac()))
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
			return _headerPayload._PFe();
		}

        public void AddExtraHeader(string header)
		{
			_headerPayload._dzD(_rootEncoding);
			_headerPayload._rrB(header);
			if (!StringUtil._DRA(header))
			{
				ElementTree headerTree = new ElementTree(null, new object());
				headerTree._eBA(true);
				headerTree._H5e(header);
				string headerId = XmlSecurityUtil.GetAttributeValue(headerTree._8wd("/"), "Id");
				if (StringUtil._DRA(headerId))
				{
					headerId = XmlSecurityUtil.GetAttributeValue(headerTree._8wd("/"), "ID");
				}
				if (StringUtil._DRA(headerId))
				{
					headerId = XmlSecurityUtil.GetAttributeValue(headerTree._8wd("/"), "id");
				}
				AddSignedHeaderId(headerId);
			}
		}

		public string GetBodyXml()
		{
			return _bodyPayload._PFe();
		}

        public byte[] GetBodyBytes()
		{
			return _bodyPayload._B6C();
		}

        public void SetBodyXml(string body)
		{
			_bodyPayload._dzD(_rootEncoding);
			_bodyPayload._rrB(body);
		}

        public void SetBodyBytes(byte[] body)
		{
			_bodyPayload._dzD(_rootEncoding);
			_bodyPayload._eDA(body);
		}

        public void AppendSecurityHeader(TextBuffer output)
		{
			if (_securityPath._MYd() > 0)
			{
				_tree._2qd(_securityPath._Aac());
				output._ogD(_tree._K2());
			}
		}

        public void CopySecurityHeaderXpaths(TextBuffer output)
		{
			output._Arc(_securityPath);
		}

        public string GetMimeRootId()
		{
			return _mimeRootId._Aac();
		}

        public void SetMimeRootId(string id)
		{
			_mimeRootId._ogD(id);
		}

        public void CopySignerHeaderXpaths(TextBuffer output)
		{
			output._Arc(_signerHeaderXpath);
		}

        public void AddSignerHeaderXpath(string xpath)
		{
			_signerHeaderXpath._ogD(xpath);
		}

        public Core.StreamHelper GetDestinationStream()
		{
			return _destinationStream;
		}

        public string GetSignedHeaderId()
		{
			return _signedHeaderId._Aac();
		}

        public void AddSignedHeaderId(string id)
		{
			_signedHeaderId._ogD(id);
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
			SignatureAlgorithmBase algorithm = new SignatureAlgorithmBase((object) null,new object());
			algorithm._gAf(digest, uri);
			_referenceDigestUri = uri._Aac();
		}

        public  string GetReferenceDigestUri()
		{
			return _referenceDigestUri;
		}

        public  string GetSignatureAlgorithmUri()
		{
			return _signatureAlgorithmUri;
		}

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
			SignatureAlgorithmBase signatureAlgorithm = new SignatureAlgorithmBase((object) null,new object());
			signatureAlgorithm._1Bd(algorithm, uri);
			_signatureAlgorithmUri = uri._Aac();
		}

        public  CertificateHandle GetFallbackCertificate()
		{
			return _fallbackCertificate;
		}

        public  void SetFallbackCertificate(CertificateHandle certificate)
		{
			_fallbackCertificate = certificate;
		}

        public  bool IsSignatureRequired()
		{
			return _encryptHeaderPayload;
		}

        public  bool IsEncryptSoapBody()
		{
			return _encryptBodyPayload;
		}
		private string ComputeReferenceDigest(string soap, string referenceId, string transform, string prefixList, string digestUri, string prefix, string namespaceUri)
		{
			LogDebug("RefDigest, rid=" + referenceId);
			LogDebug("RefDigest, transform=" + transform);
			LogDebug("RefDigest, pref=" + prefixList);
			string transformed = XmlSecurityUtil.TransformXmlEnvelope(soap, "@Id=" + referenceId, transform, prefixList);
			if (StringUtil._DRA(transformed))
			{
				transformed = XmlSecurityUtil.TransformXmlEnvelope(soap, "@id=" + referenceId, transform, prefixList);
			}
			LogDebug("RefDigest, transformedref=" + transformed);
			string hash = null;
			try
			{
				hash = XmlSecurityUtil.ComputeHashHex(StringUtil._7fD(transformed, _rootEncoding), StringUtil._3VA(digestUri, digestUri.IndexOf('#')+1));
			}
			catch (CryptoException ex)
			{
				FailWith(1237, ex);
			}
			LogDebug("RefDigest, hash=" + hash);
			return hash;
		}

		private string TransformSignature(string transform, string prefixList, string signaturePath, string signMethod, CertificateHandle certificate)
		{
			LogDebug("TransformSignature, transform=" + transform);
			LogDebug("TransformSignature, pref=" + prefixList);
			string transformed = null;
			LogDebug("TransformSignature, path2Signature=" + signaturePath);
			LogDebug("TransformSignature, signMethod=" + signMethod);
			transformed = XmlSecurityUtil.TransformXmlEnvelope(_rootSoap._PFe(), signaturePath + "/SignedInfo", transform, prefixList);
			LogDebug("TransformSignature, tranformedSig=" + transformed);
			if (StringUtil._DRA(signMethod))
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

		private static void ComputePasswordDigest(byte[] nonce, string created, string password, TextBuffer output)
		{
			TextBuffer input = new TextBuffer();
			input._81E(nonce);
			input._81E(StringUtil._XFA(created));
			input._81E(StringUtil._XFA(password));
			output._ogD(XmlSecurityUtil.ComputeHashHex(input._J3E(), "SHA1"));
		}

		private void WriteUsernameToken(TextBuffer output)
		{
			output._ENd(XmlSecurityUtil.FillTemplate3("<{0}:UsernameToken {1}:Id=\"{2}\">", _wssePrefix, _wsuPrefix, XmlSecurityUtil.GenerateIdentifier()));
			if (!StringUtil._DRA(GetUsernameValue()))
			{
				output._ENd(XmlSecurityUtil.FillTemplate2("<{0}:Username>{1}</{0}:Username>", _wssePrefix, GetUsernameValue()));
			}
			string password = GetUsernamePassword();
			string passwordType = PasswordTextType;
			if (_passwordType == 0)
			{
				passwordType = PasswordDigestType;
				byte[] nonce = ProcessorBase._RGA;
				if (_nonceEnabled)
				{
					nonce = CipherFactory._vL(16);
					string encodedNonce = StringUtil._maf(nonce);
					string encodingType = Base64BinaryEncodingType;
					output._ENd(XmlSecurityUtil.FillTemplate3("<{0}:Nonce EncodingType=\"{1}\">{2}</{0}:Nonce>", _wssePrefix, encodingType, encodedNonce));
				}
				string created = XmlSecurityUtil.GetCurrentUtcTimestamp();
				output._ENd(XmlSecurityUtil.FillTemplate2("<{0}:Created>{1}</{0}:Created>", _wsuPrefix, created));
				try
				{
					TextBuffer digest = new TextBuffer();
					ComputePasswordDigest(nonce, created, password, digest);
					password = digest._Aac();
				}
				catch (CryptoException ex)
				{
					FailWith(1237, ex);
				}
			}
			output._ENd(XmlSecurityUtil.FillTemplate3("<{0}:Password Type=\"{1}\">{2}</{0}:Password>", _wssePrefix, passwordType, password));
			output._ENd(XmlSecurityUtil.FillTemplate1("</{0}:UsernameToken>", _wssePrefix));
		}

		private void BuildEnvelope(string securityHeader, string encryptedHeader, string encryptedBody, string headerId, string bodyId)
		{
			TempBackedBuffer buffer = new TempBackedBuffer(_mimeRootId._Aac(), "");
			_writer._nzB(buffer.OpenWriteStream());
			_writer._CZc("1.0", true, false);
			if (StringUtil._DRA(_soapPrefix))
			{
				SetSoapPrefix(DefaultSoapPrefix);
			}
			string mustUnderstand = "true";
			if (_soapVersion == 1)
			{
				mustUnderstand = "1";
			}
			string usernameSecurityOpen;
			if (!StringUtil._DRA(_securityActor))
			{
				usernameSecurityOpen = XmlSecurityUtil.FillTemplate6("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" {2}:role=\"" + _securityActor + "\">", WssSecurityNamespace2004, WssUtilityNamespace, _soapPrefix, _wssePrefix, _wsuPrefix, mustUnderstand);
			}
			else
			{
				usernameSecurityOpen = XmlSecurityUtil.FillTemplate6("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" >", WssSecurityNamespace2004, WssUtilityNamespace, _soapPrefix, _wssePrefix, _wsuPrefix, mustUnderstand);
			}
			string securityOpen = XmlSecurityUtil.FillTemplate6("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\">", WssSecurityNamespace2004, WssUtilityNamespace, _soapPrefix, _wssePrefix, _wsuPrefix, mustUnderstand);
			string securityClose = "</" + _wssePrefix + ":Security>";
			string envelopeNamespace = (_soapVersion == 2) ? Soap12EnvelopeNamespace : SoapEnvelopeNamespace;
			_writer._QBE(_soapPrefix + ":Envelope", envelopeNamespace);
			_writer._5bE("xmlns:xsd", "", XmlSchemaNamespace);
			_writer._5bE("xmlns:xsi", "", XmlSchemaInstanceNamespace);
			_writer._5bE("xmlns:ds", "", XmlDsigNamespace);
			_writer._5bE("xmlns:xenc", "", XmlEncNamespace);
			_writer._QBE(_soapPrefix + ":Header", envelopeNamespace);
			if (StringUtil._DRA(headerId))
			{
				headerId = XmlSecurityUtil.GenerateIdentifier();
			}
			_writer._5bE(_wsuPrefix + ":Id", WssUtilityNamespace, headerId);
			if (!StringUtil._DRA(securityHeader))
			{
				_writer._9ad(securityHeader);
			}
			if (!StringUtil._DRA(encryptedHeader))
			{
				_writer._9ad(encryptedHeader);
			}
			else
			{
				if (_headerPayload._Afe() > 0)
				{
					_writer._9ad(XmlSecurityUtil.TryTransformString(_headerPayload._PFe(), "/", true));
				}
			}
			_writer._CqD();
			_writer._QBE(_soapPrefix + ":Body", envelopeNamespace);
			bool generatedBodyId = false;
			if (StringUtil._DRA(bodyId))
			{
				bodyId = XmlSecurityUtil.GenerateIdentifier();
				generatedBodyId = true;
			}
			CertificateHandle signer = GetSignerCertificate();
			bool hasBodyChildId = !StringUtil._DRA(_bodyPayloadChildId);
			bool writeBodyId = true;
			if (_excludeBodyIdForUnsigned)
			{
				if (hasBodyChildId || signer == null)
				{
					writeBodyId = false;
				}
			}
			if (writeBodyId)
			{
				_writer._5bE(_wsuPrefix + ":Id", WssUtilityNamespace, bodyId);
			}
			if (!StringUtil._DRA(encryptedBody))
			{
				_writer._9ad(encryptedBody);
			}
			else
			{
				if (_bodyPayload._Afe() > 0)
				{
					_writer._9ad(XmlSecurityUtil.TryTransformString(_bodyPayload._PFe(), "/", true));
				}
			}
			_writer._CqD();
			_writer._CqD();
			_writer._Bie();
			_rootSoap._oBf();
			_rootSoap._dzD(_rootEncoding);
			buffer.CopyTo(_rootSoap);
			buffer.Discard();
			if (!generatedBodyId)
			{
				_tree._8yc();
				_tree._eBA(true);
				_tree._tN(_rootSoap._PFe());
				LogDebug("WSSE Header:");
				LogDebug(securityHeader);
				string signaturePath = "/Envelope/Header/Security/Signature";
				if (_tree._dMC(signaturePath))
				{
					string prefixes = (StringUtil._DRA(_inclusiveNamespacesPrefixes) ? "" : _inclusiveNamespacesPrefixes + " ") + _soapPrefix + " xsd xsi";
					if (!_buildInclusiveNamespaces)
					{
						prefixes = "";
					}
					string signatureValue = TransformSignature(ExclusiveC14nNamespace, prefixes, signaturePath, _signatureAlgorithmUri, signer);
					XmlNode valueNode = _tree._8wd(signaturePath + "/SignatureValue");
					ByteBuffer signedSoap = new ByteBuffer();
					signedSoap._dzD(_rootEncoding);
					signedSoap._rrB(_tree._WLD(0, valueNode._9aC));
					signedSoap._6SE(signatureValue);
					signedSoap._6SE(_tree._WLD(valueNode._xLB, _rootSoap._PFe().Length));
					_rootSoap = signedSoap;
					_tree._8yc();
					_tree._eBA(true);
					_tree._tN(_rootSoap._PFe());
				}
				LogInfo("Root Soap:");
				LogInfo(_rootSoap._PFe());
				if (IsDebugDirectionEnabled(OutgoingMessageFilter))
				{
					_debugLog.WriteBytes(OutboundEncryptedExtension, _rootSoap._B6C());
				}
			}
			else
			{
				LogDebug("Raw soap content:");
				LogDebug(_rootSoap._PFe());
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
					if (!StringUtil._DRA(timestamp) && _signTimestamp)
					{
						string timestampPrefixes = "xsd xsi";
						if (!_buildInclusiveNamespaces)
						{
							timestampPrefixes = "";
						}
						string timestampRefId = timestampId;
						string headerWithTimestamp = securityOpen + timestamp + securityClose;
						string soapWithTimestamp = XmlSecurityUtil.ReplaceNodeText(_rootSoap._4oB(), "/Envelope/Header", headerWithTimestamp);
						string timestampDigest = ComputeReferenceDigest(soapWithTimestamp, timestampRefId, c14n, timestampPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
						string timestampReference = XmlSecurityUtil.BuildSignatureReference("#" + timestampRefId, c14n, timestampPrefixes, _referenceDigestUri, timestampDigest);
						references.Add(timestampReference);
					}
					if (_signHeaderPayload && _headerPayload._Afe() > 0)
					{
						string headerPrefixes = "xsd xsi";
						if (!_buildInclusiveNamespaces)
						{
							headerPrefixes = "";
						}
						string headerRefId = GetSignedHeaderId();
						string headerDigest = ComputeReferenceDigest(_rootSoap._PFe(), headerRefId, c14n, headerPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
						string headerReference = XmlSecurityUtil.BuildSignatureReference("#" + headerRefId, c14n, headerPrefixes, _referenceDigestUri, headerDigest);
						references.Add(headerReference);
					}
					string bodyPrefixes = (StringUtil._DRA(_inclusiveNamespacesPrefixes) ? "" : (_inclusiveNamespacesPrefixes + " ")) + "xsd xsi";
					if (!_buildInclusiveNamespaces)
					{
						bodyPrefixes = "";
					}
					string bodyRefId = _bodyPayloadChildId;
					if (!hasBodyChildId)
					{
						bodyRefId = bodyId;
					}
					string bodyDigest = ComputeReferenceDigest(_rootSoap._PFe(), bodyRefId, c14n, bodyPrefixes, _referenceDigestUri, _soapPrefix, envelopeNamespace);
					string bodyReference = XmlSecurityUtil.BuildSignatureReference("#" + bodyRefId, c14n, bodyPrefixes, _referenceDigestUri, bodyDigest);
					references.Add(bodyReference);
					for (int i = 0; i < _parts._zNE(); i++)
					{
						MimeAttachment part = (MimeAttachment) _parts._ikd(i);
						if (part.IsStrict())
						{
							TextBuffer contentId = new TextBuffer();
							part.CopyContentIdTo(contentId);
							part.SetDigestAlgorithm(StringUtil._3VA(_referenceDigestUri, _referenceDigestUri.IndexOf("#", StringComparison.Ordinal)+1));
							TextBuffer partDigest = new TextBuffer();
							try
							{
								part.Initialize(_mimeRootId._Aac());
								part.ComputeDigests(partDigest, true, null);
							}
							catch (IOException ex)
							{
								FailWith(1224, ex);
							}
							string partReference = XmlSecurityUtil.BuildSignatureReference("cid:" + contentId._Aac(), part.GetSignatureTransform(),
							                        "", _referenceDigestUri, StringUtil._maf(partDigest._J3E()));
							references.Add(partReference);
							part.SetRequiresEncoding(true);
						}
					}
					for (int i = 0; i < _signedHeaderPaths._zNE(); i++)
					{
						string headerXml = (string) _signedHeaderPaths._ikd(i);
						if (!StringUtil._DRA(headerXml))
						{
							ElementTree headerTree = new ElementTree(null, _Pd);
							headerTree._eBA(true);
							headerTree._H5e(headerXml);
							string elementId = XmlSecurityUtil.GetAttributeValue(headerTree._8wd("/"), "Id");
							if (StringUtil._DRA(elementId))
							{
								elementId = XmlSecurityUtil.GenerateIdentifier();
								headerXml = XmlSecurityUtil.AddNamespaceAttribute(headerXml, "/", "Id", WssUtilityNamespace, "wsu", elementId);
								_signedHeaderPaths._tNb(headerXml, i);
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
					for (int i = 0; i < _parts._zNE(); i++)
					{
						((MimeAttachment) _parts._ikd(i)).SetRequiresEncoding(false);
					}
				}
				if (references._zNE() > 0)
				{
					string keyInfoId = XmlSecurityUtil.GenerateIdentifier();
					string tokenReferenceId = "STR-" + XmlSecurityUtil.GenerateIdentifier();
					string tokenId = "";
					if (GetSigningTokenFormat() == 1)
					{
						tokenId = XmlSecurityUtil.GenerateIdentifier();
						AddBinaryToken(tokenId, X509Cert3ValueType, signer);
						signingTokenIndex = _tokenIds._zNE()-1;
					}
					else if (GetSigningTokenFormat() == 3)
					{
						tokenId = XmlSecurityUtil.GenerateIdentifier();
						AddBinaryToken(tokenId, X509PkiPathValueType, signer);
						signingTokenIndex = _tokenIds._zNE()-1;
					}
					string signingKeyInfo = XmlSecurityUtil.BuildKeyInfo(GetSigningTokenFormat(), keyInfoId, tokenReferenceId, _wssePrefix, _wsuPrefix, signer, "#" + tokenId, _normalizeIssuerSubject);
					string signatureId = XmlSecurityUtil.GenerateIdentifier();
					string signaturePrefixes = (StringUtil._DRA(_inclusiveNamespacesPrefixes) ? "" : (_inclusiveNamespacesPrefixes + " ")) + _soapPrefix + " xsd xsi";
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
				if (_encryptionCertificates != null && _encryptionCertificates._zNE() > 0)
				{
					bool encrypted = false;
					ByteBuffer2 symmetricKey = new ByteBuffer2();
					try
					{
						XmlSecurityUtil.GenerateSymmetricKey(_encryptionAlgorithm, symmetricKey);
						if (_debugLevel >= 2)
						{
							LogDebug("Generated symmetric key:" + StringUtil._bIc(symmetricKey._itc()));
						}
					}
					catch (System.Exception ex)
					{
						FailWith(1235, ex);
					}
					if (IsSignatureRequired() && _headerPayload._Afe() > 0)
					{
						encryptedHeaderXml = XmlSecurityUtil.DecryptSymmetric(StringUtil._7fD(XmlSecurityUtil.TryTransformString(_headerPayload._PFe(), "/", true), _rootEncoding), _encryptionAlgorithm, symmetricKey);
						encrypted = true;
					}
					if (IsEncryptSoapBody() && _bodyPayload._Afe() > 0)
					{
						encryptedBodyXml = XmlSecurityUtil.DecryptSymmetric(StringUtil._7fD(XmlSecurityUtil.TryTransformString(_bodyPayload._PFe(), "/", true), _rootEncoding), _encryptionAlgorithm, symmetricKey);
						encrypted = true;
					}
					for (int i = 0; i < _parts._zNE(); i++)
					{
						MimeAttachment part = (MimeAttachment) _parts._ikd(i);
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
						string encryptedKeyId = XmlSecurityUtil.GenerateIdentifier();
						Core.ObjectList dataReferences = new Core.ObjectList();
						if (!StringUtil._DRA(encryptedHeaderXml))
						{
							string headerDataId = XmlSecurityUtil.GenerateIdentifier();
							encryptedHeaderXml = XmlSecurityUtil.BuildEncryptedDataElement(headerDataId, _encryptionAlgorithm, "#" + encryptedKeyId, encryptedHeaderXml, _wssePrefix);
							dataReferences.Add("#" + headerDataId);
						}
						if (!StringUtil._DRA(encryptedBodyXml))
						{
							string bodyDataId = XmlSecurityUtil.GenerateIdentifier();
							encryptedBodyXml = XmlSecurityUtil.BuildEncryptedDataElement(bodyDataId, _encryptionAlgorithm, "#" + encryptedKeyId, encryptedBodyXml, _wssePrefix);
							dataReferences.Add("#" + bodyDataId);
						}
						for (int i = 0; i < _parts._zNE(); i++)
						{
							MimeAttachment part = (MimeAttachment) _parts._ikd(i);
							if (part.IsVerified2())
							{
								TextBuffer contentId = new TextBuffer();
								part.CopyContentIdTo(contentId);
								string partDataId = XmlSecurityUtil.GenerateIdentifier();
								TextBuffer partContentType = new TextBuffer();
								part.CopyContentTypeTo(partContentType);
								string partData = XmlSecurityUtil.BuildMimeEncryptedData(partDataId, _encryptionAlgorithm, "#" + encryptedKeyId, partContentType._Aac(), "cid:" + contentId._Aac(), "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform", _wssePrefix);
								part.SetContentType("application/octet-stream");
								encryptedParts.Add(partData);
								dataReferences.Add("#" + partDataId);
							}
						}
						CertificateHandle recipient = (CertificateHandle)_encryptionCertificates._ikd(0);
						TextBuffer digestUri = new TextBuffer();
						new CipherEncryptor()._gAf(_digestAlgorithmName, digestUri);
						if (digestUri._MYd() == 0)
						{
							digestUri._ogD("http://www.w3.org/2000/09/xmldsig#sha1");
						}
						string encryptedKeyValue = XmlSecurityUtil.EncryptKeyToBase64(symmetricKey, _keyEncryptionAlgorithm, digestUri._Aac(), _signatureDigestName, recipient, _oaepParams);
						string keyReferenceId = "STR-" + XmlSecurityUtil.GenerateIdentifier();
						string keyTokenId = "";
						if (GetEncryptionTokenFormat() == 1)
						{
							keyTokenId = XmlSecurityUtil.GenerateIdentifier();
							AddBinaryToken(keyTokenId, X509Cert3ValueType, recipient);
							encryptionTokenIndexes.Add(_tokenIds._zNE() - 1);
						}
						else if (GetEncryptionTokenFormat() == 3)
						{
							keyTokenId = XmlSecurityUtil.GenerateIdentifier();
							AddBinaryToken(keyTokenId, X509PkiPathValueType, recipient);
							encryptionTokenIndexes.Add(_tokenIds._zNE() - 1);
						}
						string recipientKeyInfoId = XmlSecurityUtil.GenerateIdentifier();
						string recipientKeyInfo = XmlSecurityUtil.BuildKeyInfo(GetEncryptionTokenFormat(), recipientKeyInfoId, keyReferenceId, _wssePrefix, _wsuPrefix, recipient, "#" + keyTokenId, _normalizeIssuerSubject);
						string encryptedKey = XmlSecurityUtil.BuildEncryptedKey(encryptedKeyId, _keyEncryptionAlgorithm, digestUri._Aac(), _signatureDigestName, encryptedKeyValue, dataReferences, _oaepParams, recipientKeyInfo);
						encryptedKeys.Add(encryptedKey);
					}
				}
				TextBuffer usernameSection = new TextBuffer();
				if (IncludeUsernameToken() || !StringUtil._DRA(GetUsernameValue()))
				{
					if (StringUtil._DRA(GetUsernamePassword()))
					{
						Fail(1241, "Password is empty.");
					}
					TextBuffer usernameToken = new TextBuffer();
					WriteUsernameToken(usernameToken);
					if (usernameToken._MYd() > 0)
					{
						usernameSection._ENd(usernameSecurityOpen);
						usernameSection._ENd(usernameToken._Aac());
						usernameSection._ENd(securityClose);
					}
				}
				TextBuffer security = new TextBuffer();
				bool hasSecurityContent = false;
				security._ENd(securityOpen);
				if (!StringUtil._DRA(timestamp))
				{
					security._ENd(timestamp);
				}
				for (int i = 0; i < _signedHeaderPaths._zNE(); i++)
				{
					string extraHeader = (string) _signedHeaderPaths._ikd(i);
					if (!StringUtil._DRA(extraHeader))
					{
						security._ENd(extraHeader);
					}
				}
				if (encryptedKeys._zNE() > 0)
				{
					for (int i = 0; i < encryptedKeys._zNE(); i++)
					{
						if (encryptionTokenIndexes._zNE() > 0)
						{
							int tokenIndex = 0;
							if (i < encryptionTokenIndexes._zNE())
							{
								tokenIndex = (int)encryptionTokenIndexes._ikd(i);
							}
							if (tokenIndex >= 0 && tokenIndex < _tokenIds._zNE())
							{
								security._ENd(XmlSecurityUtil.BuildBinarySecurityToken((string) _tokenIds._ikd(tokenIndex),
								                   _wssePrefix, _wsuPrefix, Base64BinaryEncodingType, (string) _tokenValueTypes._ikd(tokenIndex),
								                   (string) _tokenValues._ikd(tokenIndex)));
							}
						}
						security._ENd(encryptedKeys._ikd(i).ToString());
						hasSecurityContent = true;
					}
				}
				if (encryptedParts._zNE() > 0)
				{
					for (int i = 0; i < encryptedParts._zNE(); i++)
					{
						security._ENd(encryptedParts._ikd(i).ToString());
						hasSecurityContent = true;
					}
				}
				if (!StringUtil._DRA(signatureXml))
				{
					if (signingTokenIndex >= 0 && signingTokenIndex < _tokenIds._zNE())
					{
						security._ENd(XmlSecurityUtil.BuildBinarySecurityToken((string) _tokenIds._ikd(signingTokenIndex), _wssePrefix, _wsuPrefix, Base64BinaryEncodingType,
						                   (string) _tokenValueTypes._ikd(signingTokenIndex), (string) _tokenValues._ikd(signingTokenIndex)));
					}
					security._ENd(signatureXml);
					hasSecurityContent = true;
				}
				security._ENd(securityClose);
				if (!hasSecurityContent)
				{
					security._nyB();
				}
				security._ENd(usernameSection._Aac());
				BuildEnvelope(security.ToString(), encryptedHeaderXml, encryptedBodyXml, headerId, bodyId);
			}
		}
		private void AddBinaryToken(string tokenId, string valueType, CertificateHandle certificate)
		{
			_tokenIds.Add(tokenId);
			_tokenValueTypes.Add(valueType);
			byte[] encoded = certificate._uUA();
			if (valueType.Equals(X509PkiPathValueType))
			{
				encoded = KeyIdentifierHelper._KLb(certificate);
			}
			_tokenValues.Add(StringUtil._YEf(StringUtil._TH(encoded, false)));
		}

        public void WriteContentType(TextBuffer output)
		{
			if (IsMultipart())
			{
				_startId._ogD(XmlSecurityUtil.GenerateIdentifier());
				if (_boundary._MYd() == 0)
				{
					_boundary._ogD("NSMIMEBoundary_" + XmlSecurityUtil.GenerateIdentifier());
				}
				output._ENd("Content-Type: multipart/related; boundary=\"");
				output._ENd(_boundary._Aac());
				output._ENd("\"; type=\"application/soap+xml\"; start=\"<");
				output._ENd(_startId._Aac());
				output._ENd(">\"");
				_contentType._Arc(output);
				return;
			}
			output._ogD("Content-Type: application/soap+xml; charset=UTF-8");
		}

        private bool IsMultipart()
		{
			return _parts._zNE() > 0 || _soapSendingEnabled == false;
		}

        public void WriteMimeMessage()
		{
			_bodyPart = new MimeAttachment();
			_bodyPart.Initialize(_mimeRootId._Aac());
			_bodyPart.SetContentId("<" + _startId._Aac() + ">");
			_bodyPart.SetContentType("application/soap+xml; charset=UTF-8");
			_bodyPart.SetTransferEncoding(GetTransferChunkSize());
			BuildEnvelope(null, null, null, null, null);
			_bodyPart.AppendContent(_rootSoap._B6C());
			string separator = "--" + _boundary._Aac();
			Core.StreamHelper output = _destinationStream;
			if (IsDebugDirectionEnabled(OutgoingDirection))
			{
				output = Core.StreamHelper._snb(new LoggingOutputStream(output, _debugLog, OutputFileExtension, _contentType._Aac()));
			}
			if (!IsMultipart())
			{
				output._Pxd(_rootSoap._B6C());
				return;
			}
			output._Pxd(StringUtil._D3E(separator));
			output._Pxd(ProcessorBase._tM);
			_bodyPart.Initialize(_mimeRootId._Aac());
			_bodyPart.CopyEncodedTo(output);
			output._Pxd(ProcessorBase._tM);
			for (int i = 0; i < _parts._zNE(); i++)
			{
				MimeAttachment part = (MimeAttachment) _parts._ikd(i);
				output._Pxd(StringUtil._D3E(separator));
				output._Pxd(ProcessorBase._tM);
				part.Initialize(_mimeRootId._Aac());
				part.CopyEncodedTo(output);
				output._Pxd(ProcessorBase._tM);
			}
			output._Pxd(StringUtil._D3E(separator));
			output._Pxd(StringUtil._D3E("--"));
			output._Pxd(ProcessorBase._tM);
		}
        public Core.StreamHelper CreateOutputStream()
        {
			_bodyPart = new MimeAttachment();
			_bodyPart.Initialize(_mimeRootId._Aac());
			_bodyPart.SetContentId("<" + _startId._Aac() + ">");
			_bodyPart.SetContentType("application/soap+xml; charset=UTF-8");
			_bodyPart.SetTransferEncoding(GetTransferChunkSize());
			BuildEnvelope(null, null, null, null, null);
			_bodyPart.AppendContent(_rootSoap._B6C());
			if (IsDebugDirectionEnabled(OutgoingDirection))
            {
				return new SmimeLogStream(Core.StreamHelper._snb(new MessageStreamSource(this)), _debugLog, OutputFileExtension, _contentType._Aac());
			}
			else
            {
				return Core.StreamHelper._snb(new MessageStreamSource(this));
			}
        }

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

		private void LogDebug(string message)
		{
			if (_debugLevel < 2)
			{
				return;
			}
			if (IsDebugDirectionEnabled(LogFilter))
			{
				_debugLog.WriteString(LogFileExtension, "[DEBUG]" + message + _yNb);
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
				_debugLog.WriteString(LogFileExtension, "[INFO]" + message + _yNb);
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
				_debugLog.WriteString(LogFileExtension, "[ERROR]" + message + _yNb);
			}
			WriteEventLog("ERROR", message);
		}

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
					if (stream._SKE(buffer) <= 0)
					{
						break;
					}
					content += StringUtil._maf(buffer);
				} while (stream._dZe() > 0);
			}
			if (IsDebugDirectionEnabled(LogFilter))
			{
				_debugLog.WriteString(LogFileExtension, "[ERROR]\r\n" + content + _yNb);
			}
			WriteEventLog("ERROR", content);
		}

		private void Fail(int code, string message)
		{
			LogError(message);
			throw new EngineException(code, message);
		}

		private void FailWith(int code, Exception ex)
		{
			Fail(code, ex.Message);
		}

		public virtual void OnError(int code, string message)
		{
			TextBuffer text = new TextBuffer();
			text._ogD("Error[");
			text._NvB(code);
			text._ENd("]: ");
			text._ENd(message);
			LogInfo(text._Aac());
			_NNA(code, message);
		}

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
				string value = identifier._eQC();
				string encodingType = XmlSecurityUtil.GetAttributeValue(identifier, "EncodingType");
				if (!encodingType.Equals(Base64BinaryEncodingType))
				{
					Fail(1244, "KeyIdentifier encoding type not supported:" + encodingType);
				}
				TextBuffer output = new TextBuffer();
				byte[] decoded = StringUtil._HJD(value);
				Base64Encoder._ZnC(decoded, decoded.Length, output);
				return output._Aac();
			}
			return result;
		}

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
			if (!StringUtil._DRA(valueType) && !X509Cert3ValueType.Equals(valueType) && !X509PkiPathValueType.Equals(valueType))
			{
				Fail(1238, "The key reference type is not supported: " + valueType);
			}
			string tokenValue = null;
			string tokenValueType = "";
			string tokenId = StringUtil._3VA(uri, 1);
			for (int i = 0; i < _tokenIds._zNE(); i++)
			{
				if (_tokenIds._ikd(i).Equals(tokenId))
				{
					tokenValue = (string) _tokenValues._ikd(i);
					tokenValueType = (string) _tokenValueTypes._ikd(i);
					break;
				}
			}
			if (StringUtil._DRA(tokenValue))
			{
				Fail(1238, "Cannot find the binary token for id: " + tokenId);
			}
			if (!StringUtil._DRA(tokenValueType) && !X509Cert3ValueType.Equals(tokenValueType) && !X509PkiPathValueType.Equals(tokenValueType))
			{
				Fail(1238, "The key reference type is not supported: " + tokenValueType);
			}
			if (!StringUtil._DRA(valueType) && !valueType.Equals(tokenValueType))
			{
				Fail(1238, "The binary token value type is not correct, expected:" + valueType + ", but was: " + tokenValueType);
			}
			if (StringUtil._DRA(valueType) && StringUtil._DRA(tokenValueType))
			{
				Fail(1238, "The key reference type is not specified.");
			}
			byte[] encoded = StringUtil._HJD(tokenValue);
			if (X509PkiPathValueType.Equals(valueType))
			{
				return new CertificateHandle(7, KeyIdentifierHelper._UKb(encoded), "", "*");
			}
			return new CertificateHandle(encoded);
		}

		private void NotifyRecipientKey(int keyIndex, string algorithm)
		{
			XmlNode keyInfo = XmlSecurityUtil.FindFirstElement(_tree._8wd((string)_encryptedKeyPaths._ikd(keyIndex)), "KeyInfo", XmlDsigNamespace);
			LogDebug("Recipient Key info:");
			LogDebug(_tree._WLD(keyInfo._29B, keyInfo._pTD));
			CertificateHandle certificate = ResolveTokenCertificate(keyInfo);
			if (_events != null)
			{
				string issuer = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509IssuerName", XmlDsigNamespace);
				string serial = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509SerialNumber", XmlDsigNamespace);
				if (certificate != null)
				{
					issuer = certificate._FlD();
					serial = certificate._L7e();
				}
				_events.OnEncryptionCredentialNeeded(issuer, serial, GetKeyIdentifier(keyInfo), algorithm);
			}
		}

		private void NotifySignerKey(XmlNode keyInfo)
		{
			LogDebug("Signer Key info:");
			LogDebug(_tree._WLD(keyInfo._29B, keyInfo._pTD));
			CertificateHandle certificate = ResolveTokenCertificate(keyInfo);
			if (_events != null)
			{
				string issuer = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509IssuerName", XmlDsigNamespace);
				string serial = XmlSecurityUtil.GetUniqueElementText(keyInfo, "X509SerialNumber", XmlDsigNamespace);
				byte[] encoded = ProcessorBase._RGA;
				if (certificate != null)
				{
					issuer = certificate._FlD();
					serial = certificate._L7e();
					encoded = certificate._cjb();
				}
				_events.OnVerificationCredentialNeeded(issuer, serial, GetKeyIdentifier(keyInfo), encoded);
				if (GetSigningCertificate() == null)
				{
					SetSigningCertificate(certificate);
				}
			}
		}

		private void NotifyUsernameToken(string username, string[] passwords, string passwordType, bool[] accepted)
		{
			if (_events != null)
			{
				_events.OnMessageStatus(username, passwords, passwordType, accepted);
			}
		}

		private void WriteEventLog(string level, string message)
		{
			if (_events != null)
			{
				_events.WriteLogLine(level, message);
			}
		}
	}
}
