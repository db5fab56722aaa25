#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Text;
using Core;

namespace Ibe200.Database {
  internal abstract class EbmsEdiComponent : SenderBase, IFileEvents, ISignatureVerifier {
  private const int SeverityWarning=0; 
  private const int SeverityFailure=1; 
  public const int TransportHttp = 0;
  public const int TransportSmtp = 1;
  public const int TransportFile = 2;
  public const int LogLevelDebug = 2;
  public const int LogLevelInfo = 1;
  public const int LogLevelError = 0;
  public const int ChunkModeNone = 0;
  public const int ChunkModeSmall = 1;
  public const int ChunkModeMedium = 2;
  public const int ChunkModeLarge = 3;
  public const int ChunkModeHuge = 4;
  public const int ChunkModeMax = 5;
  public const int EncodingBinary = 0;
  public const int EncodingText = 1;
  public const int SigningOff = 0;
  public const int SigningOn = 1;
  public const int SigningRequired = 2;
  public const string DefaultEbPrefix = "eb3";
  public const string EbmsNamespaceUri = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
  public const string BusinessProcessPrefix = "ebbp";
  public const string BusinessProcessSignalsNamespaceUri = "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0";
  public const int MessageFlagNone = 0;
  public const int MessageFlagPullRequest = 1;
  public const int MessageFlagUserMessage = 2;
  public const int MessageFlagReceipt = 4;
  public const int MessageFlagError = 8;
  private int compressionMode;
  private bool detectDuplicates;

  protected internal int ReplyMode;
  protected internal int Profile;
  protected internal bool messageIdAssigned;
  protected internal bool ownsInputStream;
  private CertificateHandle signingCredential;
  private CertificateHandle encryptionCredential;
  private CertificateHandle verificationCredential;
  private bool userMessageReceived;
  protected internal LogFileTarget Transport;

  protected internal StreamHelper InputStream;

  protected internal bool UseStatusCodeOnly;

  protected internal bool WarnOnReceiptFailure;
  private bool requireEncryption;
  private bool requireSignature;
  private int referenceIdMode;
  private int messageFlags;
  private bool allowWarnings;
  protected internal int ReceiveState;
  protected internal WsSecurityMessageBuilder SoapMessage;
  protected internal EngineException PendingError;
  private int signingTokenFormat;
  private int encryptionTokenFormat;
  private bool verifySignerCertChain;
  private int timestampTtl;
  private bool signTimestamp;
  private bool enableSendingSoap;
  private bool writeLogToEvent;

  private string componentName = "";
  private string asyncReceiptInfoDir = "";
  private string tempDataDir = "";
  private bool compressXmlPayloads = true;
  private string encryptionAlgorithm = "AES128GCM";
  private string keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
  private string rsaHashAlgorithm = "SHA256";
  private string referenceHashAlgorithm = "SHA256";
  private string mgf1HashAlgorithm = "SHA256";
  private string oaepParams = "";
  private string idRight = "nsoftware";
  private string soapPrefix = "soapenv";
  private string ebPrefix = "eb3";
  protected internal string MessageId = "";
  protected internal string UserMessageId = "";
  protected internal string Timestamp = "";
  protected internal string RefToMessageId = "";
  protected internal string PullMessageId = "";
  protected internal string PullTimestamp = "";
  protected internal string PullRefToMessageId = "";
  protected internal string PullConversationId = "";
  protected internal string PullAgreementRef = "";
  protected internal string PullService = "";
  protected internal string PullServiceType = "";
  protected internal string PullAction = "";
  protected internal string ReceiptMessageId = "";
  protected internal string ReceiptTimestamp = "";
  protected internal string ErrorMessageId = "";
  protected internal string ErrorTimestamp = "";
  protected internal string OriginalSoapMessage = "";
  protected internal string OriginalMessageId = "";
  protected internal PartyInfo FromParty = new PartyInfo(true);
  protected internal PartyInfo ToParty = new PartyInfo(false);
  protected internal string AgreementRef = "";
  protected internal string AgreementRefType = "";
  protected internal string AgreementRefPmode = "";
  protected internal string ServiceName = "";
  protected internal string ServiceType = "";
  protected internal string Action = "";
  protected internal string ConversationId = "";
  protected internal string Mpc = "";
  protected internal ObjectList MessageProperties = new ObjectList();
  protected internal ObjectList PartInfos = new ObjectList();
  protected internal ObjectList Errors = new ObjectList();
  protected internal IdentifierPair ReceiptMessage = new IdentifierPair();
  protected internal IdentifierPair SignalResponse = new IdentifierPair();
  private string signatureHashAlgorithm = "SHA256";
  private ObjectList extraCertificates = new ObjectList();
  private bool closeStreamAfterProcessing = true;
  private string logOptions = "all";
  private int logLevel = 1;
  private byte[] dataBytes = ProcessorBase._RGA;
  protected internal ObjectList TextData = new ObjectList();
  protected internal bool BufferRequest = true;
  protected internal string TempPath = "";
  private string certificateSubject = "";
  private string certificateThumbprint = "";
  private bool useNonce = true;
  private string filenameProperty = "";
  private bool attachXmlFiles = true;
  private bool buildInclusiveNamespaces = true;
  private bool transformReceipt = true;
  private bool normalizeIssuerSubject = true;
  private bool forceSigningCert = true;
  private bool quoteFilename = true;
  private ObjectList wsseHeaderPayloadNodes = new ObjectList();
  private int contentTransferEncoding = 4;
  private ObjectList signerCaCertificates = new ObjectList();
  private ObjectList debugOptions = new ObjectList();

  public EbmsEdiComponent(string name, object owner, object context) : base(owner, context) {
    componentName = name;
    Transport = new LogFileTarget(this);
    SoapMessage = new WsSecurityMessageBuilder(this, context);
    SoapMessage.SetDebugLog(Transport);
    _PQB(_kq);
    _ugb("IPWorks EDI " + name + " Component - www.nsoftware.com");
    Profile = 0;
    ebPrefix = DefaultEbPrefix;
    soapPrefix = "soapenv";
    enableSendingSoap = false;
  }

  public int GetContentTransferEncoding() {
    return contentTransferEncoding;
  }

  public void SetContentTransferEncoding(int value) {
    contentTransferEncoding = value;
  }

  public string GetPullRefToMessageId() {
    return PullRefToMessageId;
  }

  public void SetPullRefToMessageId(string value) {
    PullRefToMessageId = value;
  }

  public string GetPullConversationId() {
    return PullConversationId;
  }

  public void SetPullConversationId(string value) {
    PullConversationId = value;
  }

  public string GetPullAgreementRef() {
    return PullAgreementRef;
  }

  public void SetPullAgreementRef(string value) {
    PullAgreementRef = value;
  }

  public string GetPullService() {
    return PullService;
  }

  public void SetPullService(string value) {
    PullService = value;
  }

  public string GetPullServiceType() {
    return PullServiceType;
  }

  public void SetPullServiceType(string value) {
    PullServiceType = value;
  }

  public string GetPullAction() {
    return PullAction;
  }

  public void SetPullAction(string value) {
    PullAction = value;
  }

  public int GetWsseHeaderPayloadNodesCount() {
    return wsseHeaderPayloadNodes._zNE();
  }

  public void SetWsseHeaderPayloadNodesCount(int value) {
    wsseHeaderPayloadNodes._bS(value);
  }

  public string GetWsseHeaderPayloadNode(int index) {
    if (index >= 0 && index < wsseHeaderPayloadNodes._zNE()) {
      return (string)wsseHeaderPayloadNodes._ikd(index);
    }
    return "";
  }

  public void SetWsseHeaderPayloadNode(int index, string value) {
    if (index >= 0 && index < wsseHeaderPayloadNodes._zNE()) {
      wsseHeaderPayloadNodes._tNb(value, index);
    }
  }

  public void SetQuoteFilename(bool value) {
    quoteFilename = value;
  }

  public bool GetQuoteFilename() {
    return quoteFilename;
  }

  public bool GetNormalizeIssuerSubject() {
    return normalizeIssuerSubject;
  }

  public void SetNormalizeIssuerSubject(bool value) {
    normalizeIssuerSubject = value;
  }

  public bool GetTransformReceipt() {
    return transformReceipt;
  }

  public void SetTransformReceipt(bool value) {
    transformReceipt = value;
  }

  public bool GetBuildInclusiveNamespaces() {
    return buildInclusiveNamespaces;
  }

  public void SetBuildInclusiveNamespaces(bool value) {
    buildInclusiveNamespaces = value;
  }

  public int GetSigningTokenFormat() {
    return signingTokenFormat;
  }

  public void SetSigningTokenFormat(int value) {
    signingTokenFormat = value;
  }

  public int GetEncryptionTokenFormat() {
    return encryptionTokenFormat;
  }

  public void SetEncryptionTokenFormat(int value) {
    encryptionTokenFormat = value;
  }

  public string GetLogOptions() {
    return logOptions;
  }

  public void SetLogOptions(string value) {
    logOptions = value;
    if (SoapMessage != null) {
      SoapMessage.SetDebugFilter(value);
    }
  }

  public string GetTransportOptions() {
    return Transport.GetFileNameTemplate();
  }

  public void SetTransportOptions(string value) {
    Transport.SetFileNameTemplate(value);
  }

  public void SetAsyncReceiptInfoDir(string value) {
    asyncReceiptInfoDir = value;
  }

  public string GetAsyncReceiptInfoDir() {
    return asyncReceiptInfoDir;
  }

  public void SetMpc(string value) {
    Mpc = value;
  }

  public string GetMpc() {
    return Mpc;
  }

  public int GetCompressionMode() {
    return compressionMode;
  }

  public void SetCompressionMode(int value) {
    compressionMode = value;
  }

  public string GetEncryptionAlgorithm() {
    return encryptionAlgorithm;
  }

  public void SetEncryptionAlgorithm(string value) {
    encryptionAlgorithm = value;
  }

  public void SetRsaHashAlgorithm(string value) {
    rsaHashAlgorithm = value;
  }

  public string GetRsaHashAlgorithm() {
    return rsaHashAlgorithm;
  }

  public string GetMgf1HashAlgorithm() {
    return mgf1HashAlgorithm;
  }

  public void SetMgf1HashAlgorithm(string value) {
    mgf1HashAlgorithm = value;
  }

  public void SetOaepParams(string value) {
    oaepParams = value;
  }

  public string GetOaepParams() {
    return oaepParams;
  }

  public ObjectList GetExtraCertificates() {
    return extraCertificates;
  }

  public CertificateHandle GetSigningCredential() {
    return signingCredential;
  }

  public void SetSigningCredential(CertificateHandle value) {
    signingCredential = value;
  }

  public string GetOriginalSoapMessage() {
    return OriginalSoapMessage;
  }

  public void SetOriginalSoapMessage(string value) {
    OriginalSoapMessage = value;
    // Setting the original message also extracts its UserMessage MessageId. Receipt validation
    // needs that id.
    ElementTree tree = new ElementTree(null, _eRe());
    tree._eBA(true);
    tree._H5e(OriginalSoapMessage);
    if (tree._dMC("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId")) {
      tree._2qd("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId");
      SetOriginalMessageId(tree._qtA());
    }
  }

  public string GetOriginalMessageId() {
    return OriginalMessageId;
  }

  public void SetOriginalMessageId(string value) {
    OriginalMessageId = value;
  }

  public int GetReplyMode() {
    return ReplyMode;
  }

  public void SetReplyMode(int value) {
    ReplyMode = value;
  }

  public PartyInfo GetFromParty() {
    return FromParty;
  }

  public void SetFromParty(PartyInfo value) {
    FromParty = value;
  }

  public PartyInfo GetToParty() {
    return ToParty;
  }

  public void SetToParty(PartyInfo value) {
    ToParty = value;
  }

  public CertificateHandle GetEncryptionCredential() {
    return encryptionCredential;
  }

  public void SetEncryptionCredential(CertificateHandle value) {
    encryptionCredential = value;
  }

  public string GetConversationId() {
    return ConversationId;
  }

  public void SetConversationId(string value) {
    ConversationId = value;
  }

  public void SetProfile(int value) {
    // Only profiles 0, 1 and 2 are accepted. Profile 1 turns on gzip, attachments, AES128-GCM,
    // SHA-256 and duplicate detection. Profile 2 adds required signing and encryption and token
    // format 1.
    if (value != ChunkModeNone && value != ChunkModeSmall && value != ChunkModeMedium) {
      throw new EngineException(1219, "Invalid profile value: " + value);
    }
    Profile = value;
    if (value == ChunkModeSmall) {
      SetCompressionMode(TransportSmtp);
      SetAttachXmlFiles(true);
      SetEncryptionAlgorithm("AES128GCM");
      detectDuplicates = true;
      SetSignatureHashAlgorithm("SHA256");
      SetRsaHashAlgorithm("SHA256");
      SetReferenceHashAlgorithm("SHA256");
      SetMgf1HashAlgorithm("SHA256");
    }
    if (value == ChunkModeMedium) {
      SetCompressionMode(TransportSmtp);
      SetAttachXmlFiles(true);
      SetEncryptionAlgorithm("AES128GCM");
      SetRequireEncryption(true);
      SetRequireSignature(true);
      SetSignatureHashAlgorithm("SHA256");
      SetRsaHashAlgorithm("SHA256");
      SetReferenceHashAlgorithm("SHA256");
      SetMgf1HashAlgorithm("SHA256");
      SetEncryptionTokenFormat(LogLevelInfo);
      SetSigningTokenFormat(LogLevelInfo);
    }
  }

  public int GetProfile() {
    return Profile;
  }

  public ObjectList GetPartInfos() {
    return PartInfos;
  }

  public ObjectList GetErrors() {
    return Errors;
  }

  public string GetMessageId() {
    return MessageId;
  }

  public void SetMessageId(string value) {
    MessageId = value;
    messageIdAssigned = true;
  }

  public string GetRefToMessageId() {
    return RefToMessageId;
  }

  public void SetRefToMessageId(string value) {
    RefToMessageId = value;
  }

  public ObjectList GetMessageProperties() {
    return MessageProperties;
  }

  public IdentifierPair GetSignalResponse() {
    return SignalResponse;
  }

  public IdentifierPair GetReceiptMessage() {
    return ReceiptMessage;
  }

  public void SetReceiptMessage(IdentifierPair value) {
    ReceiptMessage = value;
  }

  public string GetServiceName() {
    return ServiceName;
  }

  public void SetServiceName(string value) {
    ServiceName = value;
  }

  public string GetServiceType() {
    return ServiceType;
  }

  public void SetServiceType(string value) {
    ServiceType = value;
  }

  public string GetAction() {
    return Action;
  }

  public void SetAction(string value) {
    Action = value;
  }

  public string GetAgreementRef() {
    return AgreementRef;
  }

  public void SetAgreementRef(string value) {
    AgreementRef = value;
  }

  public string GetAgreementRefPmode() {
    return AgreementRefPmode;
  }

  public void SetAgreementRefPmode(string value) {
    AgreementRefPmode = value;
  }

  public string GetAgreementRefType() {
    return AgreementRefType;
  }

  public void SetAgreementRefType(string value) {
    AgreementRefType = value;
  }

  public string GetSignatureHashAlgorithm() {
    return signatureHashAlgorithm;
  }

  public void SetSignatureHashAlgorithm(string value) {
    if (value == null) {
      value = "";
    }
    // Names and object ids are matched case-insensitively, and an empty value clears the
    // algorithm.
    value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
    if (value.Equals(""))
    {
      signatureHashAlgorithm = "";
    }
    else if (value.Equals("sha1") || value.Equals("sha-1") || value.Equals("1.3.14.3.2.26"))
    {
      signatureHashAlgorithm = "SHA1";
    }
    else if (value.Equals("md5") || value.Equals("1.2.840.113549.2.5"))
    {
      signatureHashAlgorithm = "MD5";
    }
    else if (value.Equals("sha-256") || value.Equals("sha256") || value.Equals("1.3.14.3.2.26"))
    {
      signatureHashAlgorithm = "SHA256";
    }
    else if (value.Equals("sha-384") || value.Equals("sha384") || value.Equals("1.3.14.3.2.26"))
    {
      signatureHashAlgorithm = "SHA384";
    }
    else if (value.Equals("sha-512") || value.Equals("sha512") || value.Equals("1.3.14.3.2.26"))
    {
      signatureHashAlgorithm = "SHA512";
    }
    else if (value.Equals("sha-224") || value.Equals("sha224") || value.Equals("1.3.14.3.2.26"))
    {
      signatureHashAlgorithm = "SHA224";
    }
    else
    {
      throw new EngineException(601, "Unsupported signature algorithm.");
    }
  }

  public void SetVerificationCredential(CertificateHandle value) {
    verificationCredential = value;
  }

  public CertificateHandle GetVerificationCredential() {
    return verificationCredential;
  }

  public byte[] GetDataBytes() {
    return dataBytes;
  }

  public void SetDataRange(byte[] data, int offset, int length) {
    SetData(StringUtil._UGD(data, offset, length));
  }

  /// <summary>
  /// A null or empty array clears the input, so no stream is left over from a previous message.
  /// </summary>
  public void SetData(byte[] data) {
    InputStream = null;
    data = data != null ? data : ProcessorBase._RGA;
    if (data.Length != 0) {
      InputStream = new MemoryReadStream(data);
    }
  }

  public string GetTextData() {
    return HeaderEncoder2._UuE(TextData);
  }

  public void SetTextData(string value) {
    HeaderEncoder2._tkE(TextData, value);
  }

  public int GetMessageFlags() {
    return messageFlags;
  }

  public bool GetAttachXmlFiles() {
    return attachXmlFiles;
  }

  public void SetAttachXmlFiles(bool value) {
    attachXmlFiles = value;
  }

  public bool GetAllowWarnings() {
    return allowWarnings;
  }

  public void SetAllowWarnings(bool value) {
    allowWarnings = value;
  }

  public bool GetForceSigningCert() {
    return forceSigningCert;
  }

  public void SetForceSigningCert(bool value) {
    forceSigningCert = value;
  }

  public string GetReferenceHashAlgorithm() {
    return referenceHashAlgorithm;
  }

  public void SetReferenceHashAlgorithm(string value) {
    referenceHashAlgorithm = value;
  }

  public string GetKeyEncryptionAlgorithm() {
    return keyEncryptionAlgorithm;
  }

  public void SetKeyEncryptionAlgorithm(string value) {
    // Short names are turned into XML Encryption algorithm URIs. Any other value, such as a full
    // URI, is stored unchanged.
    if (StringUtil._YKe(value, "RSA-v1.5")) {
      value = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
    }
    else if (StringUtil._YKe(value, "RSA-OAEP")) {
      value = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
    }
    else if (StringUtil._YKe(value, "RSA-OAEP-XMLENC11")) {
      value = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
    }
    keyEncryptionAlgorithm = value;
  }

  public override void ResetComponent() {
    ResetState();
  }

  public void CreateReceipt(string refToMessageId, string originalMessage) {
    CreateReceiptWithSecurity(refToMessageId, originalMessage, "");
  }

  public void CreateReceiptWithSecurity(string refToMessageId, string originalMessage, string securityPath) {
    if (ReceiveState >= 3) {
      LogMessage(2, "The receipt is already created and will not be re-created.");
      return;
    }
    LogMessage(1, "Creating receipt.");
    BuildReceipt(refToMessageId, originalMessage, securityPath);
    ReceiveState = 3;
    LogMessage(1, "Finished creating receipt.");
  }

  protected internal void ValidateReceipt(IdentifierPair receipt) {
    if (StringUtil._DRA(receipt.GetCode())) {
      return;
    }
    if (StringUtil._DRA(receipt.GetQualifier())) {
      AddProcessingError(1214);
      throw new EngineException(1214, "RefToMessageId of the receipt is empty.");
    }
    if (StringUtil._DRA(OriginalMessageId) || StringUtil._DRA(OriginalSoapMessage)) {
      // The original is recovered from the "<RefToMessageId>.msg" file that SaveReceiptInfo wrote
      // when the message was sent. It is used only when one of the two original values is not
      // already set.
      if (!StringUtil._DRA(asyncReceiptInfoDir)) {
        string receiptRef = receipt.GetQualifier();
        if (!StringUtil._DRA(receiptRef)) {
          OriginalSoapMessage = LoadOriginalMessage(receiptRef);
          if (StringUtil._DRA(OriginalSoapMessage)) {
            LogMessage(0, "Original message was not found in the AsyncReceiptInfoDir: " + GetAsyncReceiptInfoDir());
            AddProcessingError(1214);
            throw new EngineException(1214, "Original message was not found in the AsyncReceiptInfoDir.");
          }
          ElementTree storedTree = new ElementTree(null, new object());
          storedTree._eBA(true);
          storedTree._H5e(OriginalSoapMessage);
          string userMessagePath = "/Envelope/Header/Messaging/UserMessage";
          if (storedTree._dMC(userMessagePath)) {
            XmlNode userMessageNode = storedTree._8wd(userMessagePath);
            OriginalMessageId = XmlSecurityUtil.GetUniqueElementText(userMessageNode, "MessageId", EbmsNamespaceUri);
          }
        }
      }
      // This is checked again because the directory may be unset or the stored file may lack a
      // UserMessage MessageId.
      if (StringUtil._DRA(OriginalMessageId) || StringUtil._DRA(OriginalSoapMessage)) {
        AddProcessingError(1214);
        throw new EngineException(1214, "OriginalSOAPMessage is empty.");
      }
    }
    // This check runs only after the original message was recovered, either from the set
    // properties or from AsyncReceiptInfoDir. The receipt's RefToMessageId must equal the original
    // UserMessage MessageId exactly, with an ordinal, case-sensitive comparison.
    if (!OriginalMessageId.Equals(receipt.GetQualifier())) {
      AddProcessingError(1214);
      throw new EngineException(1214, "The message Id in the receipt does not match the original message Id.");
    }
    ElementTree receiptTree = new ElementTree(this, _Pd);
    receiptTree._eBA(true);
    receiptTree._H5e(receipt.GetCode());
    ElementTree originalTree = new ElementTree(this, _Pd);
    originalTree._eBA(true);
    originalTree._H5e(OriginalSoapMessage);
    // A NonRepudiationInformation receipt is checked reference by reference against the original
    // signature. Every Reference in the original SignedInfo must appear in the receipt with the
    // same URI and an identical DigestValue text. Receipt parts that match no original reference
    // are ignored.
    if (receiptTree._dMC("/Receipt/NonRepudiationInformation")) {
      XmlNode nrInformation = receiptTree._8wd("/Receipt/NonRepudiationInformation");
      XmlNode signedInfo = originalTree._8wd("/Envelope/Header/Security/Signature/SignedInfo");
      // A signed receipt can only be checked against a signed original, because the digests come
      // from the original's SignedInfo.
      if (signedInfo == null) {
        AddProcessingError(1214);
        throw new EngineException(1214, "The original message was not signed, but the receipt is signed.");
      }
      for (int i = 0; i < signedInfo._k6b(); i++) {
        XmlNode reference = signedInfo._u1b(i);
        if (reference._Adb("Reference")) {
          string uri = GetAttributeValue(reference, "URI", true);
          bool found = false;
          for (int j = 0; j < nrInformation._k6b(); j++) {
            XmlNode partInformation = nrInformation._u1b(j);
            if (partInformation._Adb("MessagePartNRInformation")) {
              XmlNode partReference = GetChildElement(partInformation, "Reference", true);
              string partUri = GetAttributeValue(partReference, "URI", true);
              if (uri.Equals(partUri)) {
                found = true;
                if (!GetElementText(reference, "DigestValue", true).Equals(GetElementText(partReference, "DigestValue", true))) {
                  AddProcessingError(1214);
                  throw new EngineException(1214, "Receipt digest does not match (part " + uri + ").");
                }
              }
            }
          }
          // A reference of the original signature that is missing from the receipt fails the same
          // way as a digest mismatch.
          if (!found) {
            AddProcessingError(1214);
            throw new EngineException(1214, "Receipt digest does not match (part " + uri + ").");
          }
        }
      }
    }
    else {
      // A receipt without NonRepudiationInformation must carry a copy of the original UserMessage.
      // Several comparisons are tried from cheapest to most tolerant, and the receipt fails only
      // if all of them differ: raw text, raw text with the original's line breaks turned into
      // "\n", exclusive-c14n of the whole envelope, basic exclusive-c14n, and finally structural
      // XML equivalence.
      XmlNode userMessage = GetChildElement(originalTree._8wd("/Envelope/Header/Messaging"), "UserMessage", true);
      string receiptXml = XmlSecurityUtil.TransformXmlEnvelope(receipt.GetCode(), "/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
      string originalXml = originalTree._WLD(userMessage._29B, userMessage._pTD);
      if (!receiptXml.Equals(originalXml) && !receiptXml.Equals(originalXml.Replace(_yNb, "\n"))) {
        string canonicalOriginal = XmlSecurityUtil.TransformXmlEnvelope(OriginalSoapMessage, "/Envelope/Header/Messaging/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
        if (!receiptXml.Equals(canonicalOriginal)) {
          receiptXml = XmlSecurityUtil.TransformXmlBasic(receipt.GetCode(), "/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "", false, false);
          canonicalOriginal = XmlSecurityUtil.TransformXmlBasic(OriginalSoapMessage, "/Envelope/Header/Messaging/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "", false, false);
          if (!receiptXml.Equals(canonicalOriginal) && !XmlSecurityUtil.XmlStringsEquivalent(canonicalOriginal, receiptXml)) {
            AddProcessingError(1214);
            throw new EngineException(1214, "The UserMessage in the receipt does not match the original message.");
          }
        }
      }
    }
    // The stored original is removed only after the receipt fully matches. Every failing path
    // above throws before this point, so the file stays available for a retry.
    DeleteAsyncReceiptInfo(OriginalMessageId);
  }

  protected internal override string ProcessOption(ConfigItem option) {
    if (option._Kxc("BufferRequest")) {
      if (option._ahB()) {
        return BufferRequest.ToString() ?? "";
      }
      BufferRequest = option._wBB();
    }
    else if (option._Kxc("UseStatusCodeOnly")) {
      if (option._ahB()) {
        return UseStatusCodeOnly.ToString() ?? "";
      }
      UseStatusCodeOnly = option._wBB();
    }
    else if (option._Kxc("WarnOnReceiptFailure")) {
      if (option._ahB()) {
        return WarnOnReceiptFailure.ToString() ?? "";
      }
      WarnOnReceiptFailure = option._wBB();
    }
    else if (option._Kxc("TempPath")) {
      if (option._ahB()) {
        return TempPath ?? "";
      }
      TempPath = option._nGB();
    }
    else if (option._Kxc("LogOptions")) {
      if (option._ahB()) {
        return GetLogOptions();
      }
      SetLogOptions(option._nGB().ToLower(System.Globalization.CultureInfo.InvariantCulture));
    }
    else if (option._Kxc("PullMessageId")) {
      if (option._ahB()) {
        return GetPullMessageId();
      }
    }
    else if (option._Kxc("CompressXmlPayloads")) {
      if (option._ahB()) {
        return GetCompressXmlPayloads().ToString() ?? "";
      }
      SetCompressXmlPayloads(option._wBB());
    }
    else if (option._Kxc("DetectDuplicates")) {
      if (option._ahB()) {
        return detectDuplicates.ToString() ?? "";
      }
      detectDuplicates = option._wBB();
    }
    else if (option._Kxc("CloseStreamAfterProcessing")) {
      if (option._ahB()) {
        return closeStreamAfterProcessing.ToString() ?? "";
      }
      closeStreamAfterProcessing = option._wBB();
    }
    else if (option._Kxc("IdRight")) {
      if (option._ahB()) {
        return idRight ?? "";
      }
      idRight = option._nGB();
    }
    else if (option._Kxc("LogLevel")) {
      if (option._ahB()) {
        return string.Concat((object)logLevel) ?? "";
      }
      SetLogLevel(option._6iD());
    }
    else if (option._Kxc("RequireEncryption")) {
      if (option._ahB()) {
        return requireEncryption.ToString() ?? "";
      }
      SetRequireEncryption(option._wBB());
    }
    else if (option._Kxc("RequireSignature")) {
      if (option._ahB()) {
        return requireSignature.ToString() ?? "";
      }
      SetRequireSignature(option._wBB());
    }
    else if (option._Kxc("UseNonce")) {
      if (option._ahB()) {
        return useNonce.ToString() ?? "";
      }
      SetUseNonce(option._wBB());
    }
    else if (option._Kxc("FilenameProperty")) {
      if (option._ahB()) {
        return filenameProperty ?? "";
      }
      filenameProperty = option._eb();
    }
    else if (option._Kxc("MessageType")) {
      if (option._ahB()) {
        return string.Concat((object)messageFlags) ?? "";
      }
    }
    else if (option._Kxc("AttachXMLFiles")) {
      if (option._ahB()) {
        return GetAttachXmlFiles().ToString() ?? "";
      }
      SetAttachXmlFiles(option._wBB());
    }
    else if (option._Kxc("AllowWarnings")) {
      if (option._ahB()) {
        return GetAllowWarnings().ToString() ?? "";
      }
      SetAllowWarnings(option._wBB());
    }
    else if (option._Kxc("FromIdCount")) {
      if (option._ahB()) {
        return string.Concat((object)GetFromParty().GetPartyIdCount()) ?? "";
      }
      GetFromParty().RemovePartyId(option._6iD());
    }
    else if (option._Kxc("FromId")) {
      int index = option._rAb();
      if (option._ahB()) {
        return GetFromParty().GetPartyIdAt(index) ?? "";
      }
      GetFromParty().SetPartyIdAt(index, option._nGB());
    }
    else if (option._Kxc("FromIdType")) {
      int index = option._rAb();
      if (option._ahB()) {
        return GetFromParty().GetPartyTypeAt(index) ?? "";
      }
      GetFromParty().SetPartyTypeAt(index, option._nGB());
    }
    else if (option._Kxc("ToIdCount")) {
      if (option._ahB()) {
        return string.Concat((object)GetToParty().GetPartyIdCount()) ?? "";
      }
      GetToParty().RemovePartyId(option._6iD());
    }
    else if (option._Kxc("ToId")) {
      int index = option._rAb();
      if (option._ahB()) {
        return GetToParty().GetPartyIdAt(index) ?? "";
      }
      GetToParty().SetPartyIdAt(index, option._nGB());
    }
    else if (option._Kxc("ToIdType")) {
      int index = option._rAb();
      if (option._ahB()) {
        return GetToParty().GetPartyTypeAt(index) ?? "";
      }
      GetToParty().SetPartyTypeAt(index, option._nGB());
    }
    else if (option._Kxc("agreementRefPMode")) {
      if (option._ahB()) {
        return GetAgreementRefPmode() ?? "";
      }
      SetAgreementRefPmode(option._nGB());
    }
    else if (option._Kxc("agreementRefType")) {
      if (option._ahB()) {
        return GetAgreementRefType() ?? "";
      }
      SetAgreementRefType(option._nGB());
    }
    else if (option._Kxc("RSAHashAlgorithm") || option._Kxc("OAEPRSAHashAlgorithm")) {
      if (option._ahB()) {
        return GetRsaHashAlgorithm() ?? "";
      }
      SetRsaHashAlgorithm(option._nGB());
    }
    else if (option._Kxc("MGF1HashAlgorithm") || option._Kxc("OAEPMGF1HashAlgorithm")) {
      if (option._ahB()) {
        return GetMgf1HashAlgorithm() ?? "";
      }
      SetMgf1HashAlgorithm(option._nGB());
    }
    else if (option._Kxc("OAEPParams")) {
      if (option._ahB()) {
        return GetOaepParams() ?? "";
      }
      SetOaepParams(option._nGB());
    }
    else if (option._Kxc("SigningSecurityTokenFormat")) {
      if (option._ahB()) {
        return string.Concat((object)GetSigningTokenFormat()) ?? "";
      }
      SetSigningTokenFormat(option._6iD());
    }
    else if (option._Kxc("EncryptionSecurityTokenFormat")) {
      if (option._ahB()) {
        return string.Concat((object)GetEncryptionTokenFormat()) ?? "";
      }
      SetEncryptionTokenFormat(option._6iD());
    }
    else if (option._Kxc("BuildInclusiveNamespaces")) {
      if (option._ahB()) {
        return GetBuildInclusiveNamespaces().ToString() ?? "";
      }
      SetBuildInclusiveNamespaces(option._wBB());
    }
    else if (option._Kxc("TransformReceipt")) {
      if (option._ahB()) {
        return GetTransformReceipt().ToString() ?? "";
      }
      SetTransformReceipt(option._wBB());
    }
    else if (option._Kxc("EBPrefix")) {
      if (option._ahB()) {
        return GetEbPrefix() ?? "";
      }
      SetEbPrefix(option._nGB());
    }
    else if (option._Kxc("SOAPPrefix")) {
      if (option._ahB()) {
        return GetSoapPrefix() ?? "";
      }
      SetSoapPrefix(option._nGB());
    }
    else if (option._Kxc("normalizeIssuerSubject")) {
      if (option._ahB()) {
        return GetNormalizeIssuerSubject().ToString() ?? "";
      }
      SetNormalizeIssuerSubject(option._wBB());
    }
    else if (option._Kxc("EDIDataPartId")) {
      int index = option._rAb();
      MimeAttachment2 part = (MimeAttachment2)PartInfos._ikd(index);
      if (part != null) {
        if (option._ahB()) {
          return part.GetContentId();
        }
        part.SetContentId(option._eb());
      }
    }
    else if (option._Kxc("ForceSigningCert")) {
      if (option._ahB()) {
        return GetForceSigningCert().ToString() ?? "";
      }
      SetForceSigningCert(option._wBB());
    }
    else if (option._Kxc("ReferenceHashAlgorithm")) {
      if (option._ahB()) {
        return GetReferenceHashAlgorithm() ?? "";
      }
      SetReferenceHashAlgorithm(option._nGB());
    }
    else if (option._Kxc("KeyEncryptionAlgorithm")) {
      if (option._ahB()) {
        return GetKeyEncryptionAlgorithm() ?? "";
      }
      SetKeyEncryptionAlgorithm(option._nGB());
    }
    else if (option._Kxc("QuoteFilename")) {
      if (option._ahB()) {
        return GetQuoteFilename().ToString() ?? "";
      }
      SetQuoteFilename(option._wBB());
    }
    else if (option._Kxc("WsseHeaderPayloadNodesCount")) {
      if (option._ahB()) {
        return string.Concat((object)GetWsseHeaderPayloadNodesCount()) ?? "";
      }
      SetWsseHeaderPayloadNodesCount(option._6iD());
    }
    else if (option._Kxc("WsseHeaderPayloadNode")) {
      int index = option._rAb();
      if (option._ahB()) {
        return GetWsseHeaderPayloadNode(index) ?? "";
      }
      SetWsseHeaderPayloadNode(index, option._nGB());
    }
    else if (option._Kxc("PullRefToMessageId")) {
      if (option._ahB()) {
        return GetPullRefToMessageId() ?? "";
      }
      SetPullRefToMessageId(option._nGB());
    }
    else if (option._Kxc("PullConversationId")) {
      if (option._ahB()) {
        return GetPullConversationId() ?? "";
      }
      SetPullConversationId(option._nGB());
    }
    else if (option._Kxc("PullAgreementRef")) {
      if (option._ahB()) {
        return GetPullAgreementRef() ?? "";
      }
      SetPullAgreementRef(option._nGB());
    }
    else if (option._Kxc("PullService")) {
      if (option._ahB()) {
        return GetPullService() ?? "";
      }
      SetPullService(option._nGB());
    }
    else if (option._Kxc("PullServiceType")) {
      if (option._ahB()) {
        return GetPullServiceType() ?? "";
      }
      SetPullServiceType(option._nGB());
    }
    else if (option._Kxc("PullAction")) {
      if (option._ahB()) {
        return GetPullAction() ?? "";
      }
      SetPullAction(option._nGB());
    }
    else if (option._Kxc("ContentTransferEncoding")) {
      if (option._ahB()) {
        return string.Concat((object)GetContentTransferEncoding()) ?? "";
      }
      SetContentTransferEncoding(option._6iD());
    }
    else if (option._Kxc("SignerCACert")) {
      if (option._ahB()) {
        return "";
      }
      string certificate = option._eb();
      // A "+" prefix appends a CA certificate. Any other value replaces the whole list with that
      // certificate.
      if (certificate.StartsWith("+", StringComparison.Ordinal))
      {
        signerCaCertificates.Add((object)StringUtil._3VA(certificate, 1));
      }
      else
      {
        signerCaCertificates.Clear();
        signerCaCertificates.Add((object)certificate);
      }
    }
    else if (option._Kxc("VerifySignerCertChain")) {
      if (option._ahB()) {
        return verifySignerCertChain.ToString() ?? "";
      }
      verifySignerCertChain = option._wBB();
    }
    else if (option._Kxc("TTL")) {
      if (option._ahB()) {
        return string.Concat((object)timestampTtl) ?? "";
      }
      timestampTtl = option._6iD();
    }
    else if (option._Kxc("signTTL")) {
      if (option._ahB()) {
        return signTimestamp.ToString() ?? "";
      }
      signTimestamp = option._wBB();
    }
    else if (option._Kxc("DebugSymmetricKey"))
    {
      debugOptions.Add((object)("DebugSymmetricKey=" + option._nGB()));
    }
    else if (option._Kxc("EnableSendingSoap")) {
      if (option._ahB()) {
        return enableSendingSoap.ToString() ?? "";
      }
      enableSendingSoap = option._wBB();
    }
    else if (option._Kxc("FireEDILogInEvent") || option._Kxc("WriteLogFilesToEvent")) {
      if (option._ahB()) {
        return writeLogToEvent.ToString() ?? "";
      }
      writeLogToEvent = option._wBB();
    }
    else {
      return base.ProcessOption(option);
    }
    return "";
  }

  private void ThrowBadGzip() {
    string message = "Bad GZIP format.";
    LogMessage(0, message);
    throw new EngineException(1220, message);
  }

  protected internal virtual void ProcessPayloadParts() {
    // Payloads are copied out only when this parse actually found a UserMessage. Signal-only
    // messages skip the loop, but still go through duplicate tracking below.
    for (int i = 0; userMessageReceived && i < PartInfos._zNE(); i++) {
      MimeAttachment2 part = (MimeAttachment2)PartInfos._ikd(i);
      // Copying content into the part marks it dirty. The earlier flag is restored afterwards so
      // received parts are not treated as outgoing payloads by BuildUserMessage.
      bool wasDirty = part.IsDirty();
      bool ownsOutput = false;
      StreamHelper output = part.GetAlternateContent();
      try {
        // Target choice: a caller-supplied alternate stream wins, then a file in TempDataDir, then
        // memory. Only streams opened here are closed in the finally block.
        if (output == null && !StringUtil._DRA(GetTempDataDir()))
        {
          FilePath directory = new FilePath(tempDataDir);
          directory._NmE();
          string path = As2ReceiverControl.ResolveFilePath(tempDataDir, part.GetFileName(), "edi.data");
          part.SetContentTypeHeaderOnly(path);
          output = new FileOutputStream(path);
          ownsOutput = true;
        }

        bool inMemory = false;
        if (output == null) {
          output = new MemoryOutputStream();
          ownsOutput = true;
          inMemory = true;
        }
        string contentId = part.GetContentId();
        // An empty href or a "#" fragment means the payload is the SOAP body itself. A "cid:" href
        // points at a MIME attachment, with the 4-character prefix stripped before lookup. Any
        // other form is rejected.
        if (StringUtil._DRA(contentId) || contentId.StartsWith("#", StringComparison.Ordinal)) {
          byte[] body = SoapMessage.GetBodyBytes();
          output._Pxd(body);
        }
        else if (contentId.StartsWith("cid:", StringComparison.Ordinal)) {
          TempBackedBuffer buffer = SoapMessage.FindPartById(StringUtil._3VA(contentId, 4)).GetContentBuffer();
          buffer.Rewind();
          StreamHelper input = buffer.OpenReadStream();
          if (!StringUtil._DRA(part.GetContentBase())) {
            // Only gzip is accepted as CompressionType, and a compressed part must also declare
            // its MimeType property (stored in ContentLocation by ParseUserMessage).
            if (StringUtil._YKe(part.GetContentBase(), "application/gzip")) {
              if (StringUtil._DRA(part.GetContentLocation())) {
                throw new EngineException(1245, "MIME type of the payload is required.");
              }
              try {
                GzipStream gzip = new GzipStream(input);
                gzip._6b("");
                input = gzip;
              }
              catch (System.Exception) {
                ThrowBadGzip();
              }
            }
            else {
              throw new EngineException(1220, "Unsupported compression type: " + part.GetContentBase());
            }
          }
          byte[] chunk = new byte[4096];
          while (true) {
            int read = 0;
            try {
              read = input._SKE(chunk);
            }
            catch (EngineException readError) {
              // Read errors with codes 101 and 102 from the decompressing stream are reported as
              // bad gzip (code 1220). Other read errors propagate unchanged.
              if (readError._55A() == 102 || readError._55A() == 101) {
                ThrowBadGzip();
              }
              else {
                throw readError;
              }
            }
            if (read <= 0) {
              break;
            }
            output._qZd(chunk, 0, read);
          }
        }
        else {
          throw new EngineException(1204, "Invalid part href: " + contentId);
        }
        if (inMemory) {
          part.SetBytes(((MemoryOutputStream)output)._FsB());
        }
        part.SetDirty(wasDirty);
      }
      catch (System.IO.IOException writeError) {
        LogMessage(0, "Error writing to stream: " + EngineException._jNc(writeError));
        throw new EngineException(774, "Error writing to stream: " + EngineException._jNc(writeError));
      }
      finally {
        if (ownsOutput && output != null) {
          try {
            output._lH();
          }
          catch (System.IO.IOException closeError) {
            LogMessage(0, "Error closing stream: " + EngineException._jNc(closeError));
          }
        }
      }
    }
    // After a successful parse the id files are created, so a later ParseRequest for the same id
    // finds them and logs a duplicate. A creation failure (result other than 0) is only logged.
    if (detectDuplicates) {
      if (!StringUtil._DRA(MessageId) && CheckDuplicateFile(true, "messageId", SoapMessage.GetRootSoapText()) != 0) {
        LogMessage(0, "Creation of message id file failed for: " + MessageId);
      }
      if (!StringUtil._DRA(PullMessageId) && CheckDuplicateFile(true, "pullMessageId", SoapMessage.GetRootSoapText()) != 0) {
        LogMessage(0, "Creation of message id file failed for: " + PullMessageId);
      }
      if (!StringUtil._DRA(ReceiptMessageId) && CheckDuplicateFile(true, "receiptMessageId", SoapMessage.GetRootSoapText()) != 0) {
        LogMessage(0, "Creation of message id file failed for: " + ReceiptMessageId);
      }
    }

    // A receipt is built automatically for a received UserMessage unless ReplyMode is
    // TransportFile or a receipt already exists. The security header XPaths let the receipt
    // reference the signature of the message actually received.
    if (userMessageReceived && ReplyMode != TransportFile)
    {
      if (ReceiptMessage == null || ReceiptMessage.IsEmpty())
      {
        string soapText = SoapMessage.GetRootSoapText();
        TextBuffer securityPaths = new TextBuffer();
        SoapMessage.CopySecurityHeaderXpaths(securityPaths);
        CreateReceiptWithSecurity(MessageId, soapText, securityPaths._Aac());
      }
    }

    for (int i = 0; i < Errors._zNE(); i++) {
      LogMessage(0, Errors._ikd(i).ToString());
    }
  }

  protected internal virtual void ResetReceiveState() {
    ReceiptMessageId = "";
    ReceiptTimestamp = "";
    ErrorMessageId = "";
    ErrorTimestamp = "";
    Errors.Clear();
    ReceiptMessage.Clear();
    SignalResponse.Clear();
    userMessageReceived = false;
  }

  protected internal void ThrowOnReceiveErrors(string refToMessageId) {
    if (Errors != null && Errors._zNE() > 0) {
      string message = "";
      for (int i = 0; i < Errors._zNE(); i++) {
        ErrorInfo error = (ErrorInfo)Errors._ikd(i);
        string text = error.ToString();
        ReportError(1213, text);
        LogMessage(0, "Receive error: " + text);
        // An error counts toward the thrown message when no reference id is given, when the error
        // refers to that id, or when it is the only error. Every error is still reported and
        // logged whether or not it counts.
        if (StringUtil._DRA(refToMessageId) || refToMessageId.Equals(error.GetDetail()) || Errors._zNE() == 1) {
          // With AllowWarnings set, warning-severity errors are reported but do not cause the
          // exception.
          if (!allowWarnings || error.GetSeverity() != SeverityWarning) {
            if (!StringUtil._DRA(message)) {
              message += _yNb;
            }
            message += text;
          }
        }
      }
      if (!StringUtil._DRA(message)) {
        throw new EngineException(1213, message);
      }
    }
  }

  protected internal override void ResetState() {
    base.ResetState();
    ReceiveState = 0;
    InputStream = null;
    dataBytes = ProcessorBase._RGA;
    MessageId = "";
    UserMessageId = "";
    messageIdAssigned = false;
    Timestamp = "";
    RefToMessageId = "";
    FromParty.Reset();
    ToParty.Reset();
    AgreementRef = "";
    AgreementRefType = "";
    AgreementRefPmode = "";
    ServiceName = "";
    ServiceType = "";
    Action = "";
    ConversationId = "";
    MessageProperties.Clear();
    PartInfos.Clear();
    PullMessageId = "";
    PullTimestamp = "";
    PullRefToMessageId = "";
    PullConversationId = "";
    PullAgreementRef = "";
    PullService = "";
    PullServiceType = "";
    PullAction = "";
    ReceiptMessageId = "";
    ReceiptTimestamp = "";
    ErrorMessageId = "";
    ErrorTimestamp = "";
    TempPath = "";
    Profile = 0;
    Errors.Clear();
    ReceiptMessage.Clear();
    SignalResponse.Clear();
    SoapMessage.ResetState();
    ReplyMode = 0;
    compressionMode = 0;
    encryptionAlgorithm = "AES128GCM";
    keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
    rsaHashAlgorithm = "SHA256";
    referenceHashAlgorithm = "SHA256";
    mgf1HashAlgorithm = "SHA256";
    OriginalSoapMessage = "";
    OriginalMessageId = "";
    Mpc = "";
    asyncReceiptInfoDir = "";
    tempDataDir = "";
    compressXmlPayloads = true;
    detectDuplicates = false;
    closeStreamAfterProcessing = true;
    logLevel = LogLevelInfo;
    requireEncryption = false;
    requireSignature = false;
    certificateSubject = "";
    referenceIdMode = 0;
    certificateThumbprint = "";
    useNonce = true;
    filenameProperty = "";
    messageFlags = 0;
    attachXmlFiles = true;
    allowWarnings = false;
    ebPrefix = DefaultEbPrefix;
    soapPrefix = "soapenv";
    signingTokenFormat = 0;
    encryptionTokenFormat = 0;
    buildInclusiveNamespaces = true;
    transformReceipt = true;
    normalizeIssuerSubject = true;
    forceSigningCert = true;
    debugOptions.Clear();
  }

  /// <summary>
  /// Builds the ebMS Messaging header and the WS-Security builder for an outgoing message. Up to
  /// four parts go into one Messaging element, in this order: the UserMessage, a receipt signal, a
  /// pull request signal, and an error signal. The Messaging element gets a wsu:Id so it can be
  /// added as a signed header at the end.
  /// </summary>
  protected internal WsSecurityMessageBuilder BuildSoapRequest(string userRefToMessageId, string receiptRefToMessageId, string receiptXml, bool includePullRequest, bool includeUserMessage) {
    SoapXmlWriter writer = new SoapXmlWriter(this, _Pd);
    writer._ThA("");
    writer._eNE("");
    writer._QBE(ebPrefix + ":Messaging", EbmsNamespaceUri);
    string messagingId = XmlSecurityUtil.GenerateIdentifier();
    writer._5bE("wsu:Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", messagingId);
    if (StringUtil._DRA(soapPrefix)) {
      SetSoapPrefix("soapenv");
    }
    // The mustUnderstand attribute and the builder always use SOAP 1.2, whatever the configured
    // prefix.
    int soapVersion = 2;
    string soapNamespace = "http://www.w3.org/2003/05/soap-envelope";
    writer._5bE(soapPrefix + ":mustUnderstand", soapNamespace, "true");
    WsSecurityMessageBuilder builder = new WsSecurityMessageBuilder(this, _Pd);
    builder.SetInclusiveNamespacesPrefixes(ebPrefix);
    builder.SetSecurityActor("ebms");
    builder.SetDebugLog(Transport);
    builder.SetDebugFilter(GetLogOptions());
    builder.SetDebugLevel(GetLogLevel());
    builder.SetMimeRootId(TempPath);
    builder.SetSoapPrefix(soapPrefix);
    builder.SetSoapVersion(soapVersion);
    builder.SetFallbackCertificate(GetSigningCredential());
    builder.SetSignatureAlgorithm(GetSignatureHashAlgorithm());
    builder.SetDecryptionCertificate(GetEncryptionCredential());
    // The naming is crossed here. The verification credential is passed as the builder's signing
    // certificate, and the encryption credential as its decryption certificate. The same pairing
    // is used in ParseRequest.
    builder.SetSigningCertificate(GetVerificationCredential());
    builder.SetEncryptionAlgorithm(GetEncryptionAlgorithm());
    builder.SetKeyEncryptionAlgorithm(GetKeyEncryptionAlgorithm());
    builder.SetDigestAlgorithmName(GetRsaHashAlgorithm());
    builder.SetReferenceDigestUri(GetReferenceHashAlgorithm());
    builder.SetSignatureDigestName(GetMgf1HashAlgorithm());
    builder.SetOaepParams(GetOaepParams());
    builder.SetEncryptionTokenFormat(GetEncryptionTokenFormat());
    builder.SetSigningTokenFormat(GetSigningTokenFormat());
    builder.SetBuildInclusiveNamespaces(GetBuildInclusiveNamespaces());
    builder.SetNormalizeIssuerSubject(GetNormalizeIssuerSubject());
    builder.SetSignerFallbackEnabled(GetForceSigningCert());
    if (extraCertificates != null && extraCertificates._zNE() > 0) {
      builder.SetEncryptionCertificates(extraCertificates);
    }
    builder.SetIncludeUsernameToken(!StringUtil._DRA(GetCertificateThumbprint()));
    builder.SetUsernameValue(GetCertificateThumbprint());
    builder.SetUsernamePassword(GetCertificateSubject());
    builder.SetPasswordType(GetReferenceIdMode());
    builder.SetNonceEnabled(GetUseNonce());
    builder.SetSignedHeaderCount(GetWsseHeaderPayloadNodesCount());
    for (int i = 0; i < GetWsseHeaderPayloadNodesCount(); i++) {
      builder.SetSignedHeaderPath(i, GetWsseHeaderPayloadNode(i));
    }
    builder.SetTransferChunkSize(GetContentTransferEncoding());
    builder.SetTimestampTtl(timestampTtl);
    builder.SetSignTimestamp(signTimestamp);
    builder.SetSoapSendingEnabled(enableSendingSoap);
    if (includeUserMessage) {
      try {
        BuildUserMessage(writer, builder, userRefToMessageId);
      }
      catch (System.Exception ex) {
        string message = "Could not build user message: " + EngineException._jNc(ex);
        LogMessage(0, message);
        throw new EngineException(1206, message);
      }
    }
    // A receipt signal gets its own fresh MessageId and timestamp. The UserMessage id is not
    // reused.
    if (!StringUtil._DRA(receiptXml)) {
      ReceiptMessageId = GenerateMessageId();
      ReceiptTimestamp = GenerateTimestamp();
      WriteSignalMessage(writer, receiptXml, ReceiptMessageId, ReceiptTimestamp, receiptRefToMessageId, false);
    }
    if (includePullRequest) {
      // The pull request element is serialised separately and then embedded as the content of its
      // own SignalMessage. Only non-empty pull fields are written, and the type attribute of
      // Service only when a service is present.
      SoapXmlWriter pullWriter = new SoapXmlWriter(null, new object());
      pullWriter._eNE("");
      pullWriter._ThA("");
      MemoryOutputStream pullOutput = new MemoryOutputStream();
      pullWriter._nzB(pullOutput);
      pullWriter._QBE(ebPrefix + ":PullRequest", EbmsNamespaceUri);
      if (!StringUtil._DRA(Mpc)) {
        pullWriter._5bE("mpc", "", Mpc);
      }
      if (!StringUtil._DRA(PullRefToMessageId)) {
        pullWriter._QBE(ebPrefix + ":RefToMessageId", EbmsNamespaceUri);
        pullWriter._jhe(PullRefToMessageId);
        pullWriter._CqD();
      }
      if (!StringUtil._DRA(PullConversationId)) {
        pullWriter._QBE(ebPrefix + ":ConversationId", EbmsNamespaceUri);
        pullWriter._jhe(PullConversationId);
        pullWriter._CqD();
      }
      if (!StringUtil._DRA(PullAgreementRef)) {
        pullWriter._QBE(ebPrefix + ":AgreementRef", EbmsNamespaceUri);
        pullWriter._jhe(PullAgreementRef);
        pullWriter._CqD();
      }
      if (!StringUtil._DRA(PullService)) {
        pullWriter._QBE(ebPrefix + ":Service", EbmsNamespaceUri);
        if (!StringUtil._DRA(PullServiceType)) {
          pullWriter._5bE("type", "", PullServiceType);
        }
        pullWriter._jhe(PullService);
        pullWriter._CqD();
      }
      if (!StringUtil._DRA(PullAction)) {
        pullWriter._QBE(ebPrefix + ":Action", EbmsNamespaceUri);
        pullWriter._jhe(PullAction);
        pullWriter._CqD();
      }
      pullWriter._CqD();
      pullWriter._UWC();
      pullWriter._Bie();
      PullMessageId = GenerateMessageId();
      PullTimestamp = GenerateTimestamp();
      string pullXml = StringUtil._X1e(pullOutput._FsB());
      WriteSignalMessage(writer, pullXml, PullMessageId, PullTimestamp, "", false);
    }
    // Errors that were already written or that came from parsing are disabled, so they are dropped
    // here and never echoed back to the peer.
    RemoveNonReportableErrors();
    if (Errors._zNE() > 0) {
      ErrorMessageId = GenerateMessageId();
      ErrorTimestamp = GenerateTimestamp();
      // The error signal's RefToMessageId is set only when every error names the same non-empty
      // message. One blank or differing detail clears it. For example, details "A","A" give "A",
      // while "A","B" give an empty value.
      string errorRef = ((ErrorInfo)Errors._ikd(0)).GetDetail();
      for (int i = 1; i < Errors._zNE(); i++) {
        string detail = ((ErrorInfo)Errors._ikd(i)).GetDetail();
        if (StringUtil._DRA(detail) || !detail.Equals(errorRef)) {
          errorRef = "";
          break;
        }
      }
      WriteSignalMessage(writer, "", ErrorMessageId, ErrorTimestamp, errorRef, true);
    }
    writer._Bie();
    string header = StringUtil._TIe(writer._qL());
    builder.AddExtraHeader(header);
    // The Messaging header is registered by its wsu:Id so the builder covers it with the
    // signature.
    builder.AddSignedHeaderId(messagingId);
    return builder;
  }

  protected internal void ReadSoapResponse() {
    SoapMessage.ResetState();
    SoapMessage.SetMimeRootId(TempPath);
    SoapMessage.SetSecurityActor("ebms");
    SoapMessage.SetDebugFilter(GetLogOptions());
    SoapMessage.SetDebugLevel(GetLogLevel());
    if (debugOptions._zNE() > 0) {
      for (int i = 0; i < debugOptions._zNE(); i++) {
        string option = debugOptions._dCD(i).ToString();
        SoapMessage._s5E(option);
      }
    }
    SoapMessage.ParseMimeContentType(GetTextData());
    SoapMessage.SetSourceStream(InputStream);
    LogMessage(2, "Csoapsa: Starting to read message.");
    try {
      SoapMessage.ReadIncomingParts();
    }
    catch (System.Exception ex) {
      if (ownsInputStream && InputStream != null) {
        try {
          InputStream._lH();
        }
        catch (System.Exception) {
        }
        InputStream = null;
        ownsInputStream = false;
      }
      // A failure to read the incoming parts is fatal unless ReplyMode is TransportFile. With
      // TransportSmtp it is fatal only when there is a root text that is not an "200 OK" reply. A
      // plain acknowledgement without an ebMS message is therefore tolerated.
      bool invalid = true;
      if (ReplyMode == TransportFile) {
        invalid = false;
      }
      else if (ReplyMode == TransportSmtp) {
        invalid = SoapMessage.GetRootSoapText().Length > 0 && !StringUtil._YKe(SoapMessage.GetRootSoapText(), "200 OK");
      }
      if (invalid) {
        LogMessage(0, "Invalid eb message (Unexpected data). " + EngineException._jNc(ex));
        AddProcessingError(1201);
        throw new EngineException(1201, "Invalid eb message (Unexpected data). " + EngineException._jNc(ex));
      }
    }
    // A 1201 error from the header parse is deferred. The state still advances so ParseRequest can
    // process the security header first, which may decrypt the header, and then parse again.
    // Duplicate-element errors 1246 and 1247 are turned into 1201 but thrown at once.
    try {
      ParseMessagingHeader();
      ReceiveState = ChunkModeSmall;
    }
    catch (EngineException error) {
      if (error._55A() == 1201) {
        ReceiveState = ChunkModeSmall;
        PendingError = error;
      }
      else {
        if (error._55A() == 1246 || error._55A() == 1247) {
          throw new EngineException(1201, error._WZD());
        }
        throw error;
      }
    }
  }

  private void ParseMessagingHeader() {
    SetSoapPrefix(SoapMessage.GetSoapPrefix());
    string headerXml = SoapMessage.GetExtraHeaderXml();
    if (headerXml.Length > 0) {
      // Receive results from an earlier message are cleared only when a header is present. A
      // response with no extra header keeps the previous values.
      ResetReceiveState();
      ElementTree tree = new ElementTree(this, _Pd);
      tree._eBA(true);
      // The extra headers are wrapped in a synthetic root so that /Header/Messaging can be
      // addressed. If Messaging is not among them, the full envelope is searched instead.
      tree._H5e("<Header>" + headerXml + "</Header>");
      if (!tree._dMC("/Header/Messaging")) {
        tree._8yc();
        tree._H5e(SoapMessage.GetRootSoapText());
        if (tree._dMC("/Envelope/Header/Messaging")) {
          tree._2qd("/Envelope/Header/Messaging");
        }
        else {
          throw new EngineException(1201, "There is no ebXML Messaging element.");
        }
      }
      else {
        tree._2qd("/Header/Messaging");
      }
      // The prefix actually used by the peer is adopted for replies, falling back to the default
      // "eb3" when the element has none.
      ebPrefix = tree._o4c();
      if (StringUtil._DRA(ebPrefix)) {
        ebPrefix = DefaultEbPrefix;
      }
      ObjectList children = tree._Jac();
      // Signal indices are 1-based and count only SignalMessage siblings, which matches the XPath
      // positional predicate used in BuildReceiptSignal.
      int signalIndex = 0;
      for (int i = 0; i < children._zNE(); i++) {
        XmlNode child = (XmlNode)children._ikd(i);
        if (child._Adb("UserMessage")) {
          ParseUserMessage(tree, child);
        }
        else if (child._Adb("SignalMessage")) {
          signalIndex++;
          ParseSignalMessage(tree, child, signalIndex);
        }
      }
    }
  }

  protected internal void ParseRequest() {
    // The state values are ordered: 1 means read, 2 means parsed, 3 means receipt created. Calling
    // this method again after parsing does nothing.
    if (ReceiveState >= 2) {
      LogMessage(2, "The request is already parsed and will not be re-parsed.");
      return;
    }
    if (detectDuplicates) {
      if (StringUtil._DRA(GetLogDirectory())) {
        string message = "LogDirectory must be set if DetectDuplicates is enabled.";
        LogMessage(0, message);
        AddProcessingError(1218);
        throw new EngineException(1218, message);
      }
      // Duplicates are detected here but only logged. Processing continues, and no error signal is
      // added.
      if (!StringUtil._DRA(MessageId) && CheckDuplicateFile(false, "messageId", SoapMessage.GetRootSoapText()) == 1) {
        string duplicateMessage = "Duplicate message detected with Id: " + MessageId;
        LogMessage(0, duplicateMessage);
      }
      if (!StringUtil._DRA(PullMessageId) && CheckDuplicateFile(false, "pullMessageId", SoapMessage.GetRootSoapText()) == 1) {
        string duplicatePull = "Duplicate message detected with Id: " + PullMessageId;
        LogMessage(0, duplicatePull);
      }
      if (!StringUtil._DRA(ReceiptMessageId) && CheckDuplicateFile(false, "receiptMessageId", SoapMessage.GetRootSoapText()) == 1) {
        string duplicateReceipt = "Duplicate message detected with Id: " + ReceiptMessageId;
        LogMessage(0, duplicateReceipt);
      }
    }
    LogMessage(1, "Parsing eb message.");
    SoapMessage.SetMimeRootId(TempPath);
    SoapMessage.SetDecryptionCertificate(GetEncryptionCredential());
    SoapMessage.SetSigningCertificate(GetVerificationCredential());
    SoapMessage.SetSignerCaCertificates(signerCaCertificates);
    SoapMessage.SetRequireTrustedChain(verifySignerCertChain);
    SoapMessage.SetRequiredElement("/Envelope/Header/Messaging");
    try {
      SoapMessage.ProcessSecurityHeader();
      SetWsseHeaderPayloadNodesCount(SoapMessage.GetSignedHeaderCount());
      for (int i = 0; i < GetWsseHeaderPayloadNodesCount(); i++) {
        SetWsseHeaderPayloadNode(i, SoapMessage.GetSignedHeaderPath(i));
      }
      // This is the second half of the deferred parse from ReadSoapResponse, run now that the
      // security header has been processed.
      if (PendingError != null) {
        ParseMessagingHeader();
        PendingError = null;
      }
    }
    catch (EngineException error) {
      AddProcessingError(error._55A());
      throw error;
    }
    finally {
      if (ownsInputStream && InputStream != null) {
        try {
          InputStream._lH();
        }
        catch (System.Exception) {
        }
        InputStream = null;
        ownsInputStream = false;
      }
      // When no verification credential was configured, the certificate found in the incoming
      // signature is kept for later use.
      if (GetVerificationCredential() == null) {
        SetVerificationCredential(SoapMessage.GetSigningCertificate());
      }
    }
    // RequireSignature and RequireEncryption are enforced only for UserMessages. Signals are
    // accepted unsigned and unencrypted.
    if ((GetMessageFlags() & MessageFlagUserMessage) == MessageFlagUserMessage) {
      if (requireSignature && !SoapMessage.HasSignatures()) {
        string message = "RequireSignature is set to 'True', but the message is not signed.";
        LogMessage(0, message);
        AddProcessingError(1239);
        throw new EngineException(1239, message);
      }
      if (requireEncryption && !SoapMessage.IsContentDecrypted()) {
        string message = "RequireEncryption is set to 'True', but the message is not encrypted.";
        LogMessage(0, message);
        AddProcessingError(1240);
        throw new EngineException(1240, message);
      }
    }
    // The parsed state is set before payload processing. The receipt created inside that
    // processing then advances the state to 3.
    ReceiveState = 2;
    try {
      ProcessPayloadParts();
    }
    catch (EngineException error) {
      AddProcessingError(error._55A());
      throw error;
    }
    LogMessage(1, "Finished parsing eb message.");
  }

  protected internal void ReportTransportStatus() {
    Transport.ResetLogFilePath();
    if (!Transport.IsDirectoryEmpty()) {
      Transport.CreateLogFile();
      Transport.SetSuppressed(true);
      SoapMessage.SetDebugFilter(GetLogOptions());
      SoapMessage.SetDebugLevel(GetLogLevel());
      return;
    }
    Transport.ResetLogFilePath();
    if (writeLogToEvent) {
      Transport.SetSuppressed(true);
      SoapMessage.SetDebugFilter(GetLogOptions());
      SoapMessage.SetDebugLevel(GetLogLevel());
    }
  }

  private void ParseUserMessage(ElementTree tree, XmlNode userMessage) {
    if (userMessage == null) {
      return;
    }
    ClearUserMessage();
    userMessageReceived = true;
    LogMessage(2, "Found UserMessage element.");
    messageFlags |= MessageFlagUserMessage;
    if (!StringUtil._DRA(Mpc)) {
      string mpc = GetAttributeValue(userMessage, "mpc", true);
      // A differing MPC in the response is logged, and the received value replaces the configured
      // one.
      if (!StringUtil._YKe(Mpc, mpc)) {
        string message = "The MPC in the response does not match the MPC in the request: expected: " + Mpc + ", but was: " + mpc;
        LogMessage(0, message);
        SetMpc(mpc);
      }
    }
    XmlNode partyInfo = null;
    XmlNode messageInfo = null;
    XmlNode collaborationInfo = null;
    for (int i = 0; i < userMessage._k6b(); i++) {
      XmlNode child = userMessage._u1b(i);
      if (child._Adb("MessageInfo")) {
        LogMessage(2, "Found MessageInfo element.");
        if (messageInfo != null) {
          string message = "Invalid eb message (MessageInfo element can only occur once).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        messageInfo = child;
        string messageId = GetElementText(child, "MessageId", true);
        // The flag is cleared so that UpdateMessageId may rename log files to the received id.
        messageIdAssigned = false;
        UpdateMessageId(messageId);
        UserMessageId = messageId;
        Timestamp = GetElementText(child, "Timestamp", true);
        RefToMessageId = GetElementText(child, "RefToMessageId", false);
        LogMessage(2, "\tMessageId: " + MessageId + ", Timestamp: " + Timestamp);
        if (!StringUtil._DRA(RefToMessageId)) {
          LogMessage(2, "\tRefToMessageId: " + RefToMessageId);
        }
      }
      else if (child._Adb("PartyInfo")) {
        LogMessage(2, "Found PartyInfo element.");
        if (partyInfo != null) {
          string message = "Invalid eb message (PartyInfo element can only occur once).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        partyInfo = child;
        XmlNode from = null;
        XmlNode to = null;
        for (int j = 0; j < partyInfo._k6b(); j++) {
          XmlNode party = partyInfo._u1b(j);
          if (party._Adb("From")) {
            if (from != null) {
              string message = "Invalid eb message (From element can only occur once).";
              LogMessage(0, message);
              AddProcessingError(1201);
              // A repeated From throws 1246 and a repeated To throws 1247, not 1201.
              // ReadSoapResponse rethrows both as 1201 at once instead of deferring them.
              throw new EngineException(1246, message);
            }
            from = party;
            LogMessage(2, "Found From element in PartyInfo.");
            FromParty.SetRole(GetElementText(from, "Role", true));
            for (int k = 0; k < from._k6b(); k++) {
              XmlNode partyId = from._u1b(k);
              if (partyId._Adb("PartyId")) {
                FromParty.AddPartyId(partyId._eQC(), GetAttributeValue(partyId, "type", false));
              }
            }
            LogMessage(2, "\tPartyId: " + FromParty.GetPrimaryPartyId() + ", Role: " + FromParty.GetRole() + ", @type: " + FromParty.GetPrimaryPartyType());
          }
          else if (party._Adb("To")) {
            if (to != null) {
              string message = "Invalid eb message (To element can only occur once).";
              LogMessage(0, message);
              AddProcessingError(1201);
              throw new EngineException(1247, message);
            }
            to = party;
            LogMessage(2, "Found To element in PartyInfo.");
            ToParty.SetRole(GetElementText(to, "Role", true));
            for (int k = 0; k < to._k6b(); k++) {
              XmlNode partyId = to._u1b(k);
              if (partyId._Adb("PartyId")) {
                ToParty.AddPartyId(partyId._eQC(), GetAttributeValue(partyId, "type", false));
              }
            }
            LogMessage(2, "\tPartyId: " + ToParty.GetPrimaryPartyId() + ", Role: " + ToParty.GetRole() + ", @type: " + ToParty.GetPrimaryPartyType());
          }
          else {
            string message = "Invalid eb message (unexpected element: " + party._GnA() + ").";
            LogMessage(0, message);
            AddProcessingError(1201);
            throw new EngineException(1201, message);
          }
        }
        if (from == null) {
          string message = "Invalid eb message (Cannot find From element).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        if (to == null) {
          string message = "Invalid eb message (Cannot find To element).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        UpdateLogForFromParty();
      }
      else if (child._Adb("CollaborationInfo")) {
        LogMessage(2, "Found CollaborationInfo element.");
        if (collaborationInfo != null) {
          string message = "Invalid eb message (CollaborationInfo element can only occur once).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        collaborationInfo = child;
        XmlNode agreementRef = GetChildElement(collaborationInfo, "AgreementRef", false);
        if (agreementRef != null) {
          LogMessage(2, "Found AgreementRef element.");
          AgreementRef = agreementRef._eQC();
          AgreementRefType = GetAttributeValue(agreementRef, "type", false);
          AgreementRefPmode = GetAttributeValue(agreementRef, "pmode", false);
          LogMessage(2, "\tAgreementRef: " + AgreementRef + ", @type: " + AgreementRefType + ", @pmode: " + AgreementRefPmode);
        }
        XmlNode service = GetChildElement(child, "Service", true);
        LogMessage(2, "Found Service element.");
        ServiceName = service._eQC();
        ServiceType = GetAttributeValue(service, "type", false);
        LogMessage(2, "\tService: " + ServiceName + ", @type: " + ServiceType);
        Action = GetElementText(child, "Action", true);
        LogMessage(2, "Found Action element.");
        LogMessage(2, "\tAction: " + Action);
        ConversationId = GetElementText(child, "ConversationId", true);
        LogMessage(2, "Found ConversationId element.");
        LogMessage(2, "\tConversationId: " + ConversationId);
      }
      else if (child._Adb("MessageProperties")) {
        LogMessage(2, "Found MessageProperties element.");
        for (int j = 0; j < child._k6b(); j++) {
          XmlNode property = child._u1b(j);
          if (property._Adb("Property")) {
            LogMessage(2, "Found Property element.");
            NamedProperty namedProperty = new NamedProperty(GetAttributeValue(property, "name", true), property._eQC(), GetAttributeValue(property, "type", false));
            MessageProperties.Add((object)namedProperty);
            LogMessage(2, "\tName: " + namedProperty.GetName() + ", Value: " + namedProperty.GetValue() + ", @type: " + namedProperty.GetPrefix());
          }
        }
      }
      else if (child._Adb("PayloadInfo")) {
        LogMessage(2, "Found PayloadInfo element.");
        for (int j = 0; j < child._k6b(); j++) {
          XmlNode partInfo = child._u1b(j);
          if (partInfo._Adb("PartInfo")) {
            LogMessage(2, "Found PartInfo element.");
            MimeAttachment2 part = new MimeAttachment2();
            string href = GetAttributeValue(partInfo, "href", false);
            part.SetContentId(href);
            PartInfos.Add((object)part);
            bool hasMimeType = false;
            bool hasFileName = false;
            XmlNode partProperties = GetChildElement(partInfo, "PartProperties", false);
            if (partProperties != null) {
              LogMessage(2, "Found PartProperties element.");
              for (int k = 0; k < partProperties._k6b(); k++) {
                XmlNode property = partProperties._u1b(k);
                if (property._Adb("Property")) {
                  LogMessage(2, "Found Property element.");
                  string name = GetAttributeValue(property, "name", true);
                  string value = property._eQC();
                  LogMessage(2, "\tName: " + name + ", Value: " + value);
                  // MimeType is stored both as the media type and in ContentLocation, which the
                  // gzip check in ProcessPayloadParts relies on. The property whose name matches
                  // FilenameProperty becomes the file name. Unrecognised properties are kept on
                  // the part.
                  if (Hl7Utilities.EqualsIgnoreCase(name, "MimeType")) {
                    part.SetMediaType(value);
                    part.SetContentLocation(value);
                    hasMimeType = true;
                  }
                  else if (Hl7Utilities.EqualsIgnoreCase(name, "CompressionType")) {
                    part.SetContentBase(value);
                  }
                  else if (Hl7Utilities.EqualsIgnoreCase(name, filenameProperty)) {
                    part.SetContentTypeHeader(value);
                    part.SetContentName(value);
                    hasFileName = true;
                  }
                  else {
                    NamedProperty namedProperty = new NamedProperty(name, value);
                    part.AddSegment(namedProperty);
                  }
                }
              }
            }
            MimeAttachment mimePart = null;
            if (StringUtil._DRA(href) || href.StartsWith("#", StringComparison.Ordinal)) {
              mimePart = SoapMessage.GetCurrentBodyPart();
            }
            else if (part.GetContentId().StartsWith("cid:", StringComparison.Ordinal)) {
              mimePart = SoapMessage.FindPartById(part.GetContentId().Substring(4));
            }
            // MIME headers are only a fallback. An explicit MimeType or file-name property takes
            // precedence.
            if (mimePart != null) {
              if (!hasMimeType) {
                TextBuffer contentType = new TextBuffer();
                mimePart.CopyContentTypeTo(contentType);
                if (contentType._MYd() > 0) {
                  part.SetMediaType(contentType._Aac());
                }
              }
              if (!hasFileName) {
                TextBuffer attachmentName = new TextBuffer();
                mimePart.CopyAttachmentNameTo(attachmentName);
                TextBuffer fileName = new TextBuffer();
                mimePart.CopyFileNameTo(fileName);
                // The attachment name is preferred. The MIME file name is used only when there is
                // no attachment name.
                if (attachmentName._MYd() <= 0) {
                  attachmentName = fileName;
                }
                if (attachmentName._MYd() > 0) {
                  part.SetFileName(attachmentName._Aac());
                  part.SetContentName(fileName._Aac());
                  part.SetContentTypeHeaderOnly(fileName._Aac());
                }
              }
            }
            // A freshly parsed part is marked clean so it is not resent as an outgoing payload.
            part.SetDirty(false);
          }
        }
      }
      else {
        LogMessage(2, "Unknown element " + child._GnA());
      }
    }
    if (partyInfo == null) {
      string message = "Invalid eb message (Cannot find PartyInfo element).";
      LogMessage(0, message);
      AddProcessingError(1201);
      throw new EngineException(1201, message);
    }
    if (messageInfo == null) {
      string message = "Invalid eb message (Cannot find MessageInfo element).";
      LogMessage(0, message);
      AddProcessingError(1201);
      throw new EngineException(1201, message);
    }
    if (collaborationInfo == null) {
      string message = "Invalid eb message (Cannot find CollaborationInfo element).";
      LogMessage(0, message);
      AddProcessingError(1201);
      throw new EngineException(1201, message);
    }
  }

  private void ParsePullRequest(ElementTree tree, XmlNode pullRequest) {
    Mpc = XmlSecurityUtil.GetAttributeValue(pullRequest, "mpc");
    for (int i = 0; i < pullRequest._k6b(); i++) {
      XmlNode child = pullRequest._u1b(i);
      if (child._Adb("RefToMessageId")) {
        PullRefToMessageId = child._eQC();
      }
      else if (child._Adb("ConversationId")) {
        PullConversationId = child._eQC();
      }
      else if (child._Adb("AgreementRef")) {
        PullAgreementRef = child._eQC();
      }
      else if (child._Adb("Service")) {
        PullService = child._eQC();
        PullServiceType = XmlSecurityUtil.GetAttributeValue(child, "type");
      }
      else if (child._Adb("Action")) {
        PullAction = child._eQC();
      }
    }
  }

  /// <summary>
  /// With TransformReceipt set, the receipt is exclusive-c14n of the nth Receipt of the given
  /// signal, taken from the root SOAP text. Both indices are 1-based. Otherwise the raw source text
  /// of the node is used.
  /// </summary>
  protected internal virtual IdentifierPair BuildReceiptSignal(ElementTree tree, XmlNode receipt, int signalIndex, int receiptIndex) {
    SignalResponse = new IdentifierPair();
    if (GetTransformReceipt()) {
      SignalResponse.SetCode(XmlSecurityUtil.TransformXmlEnvelope(SoapMessage.GetRootSoapText(), "/Envelope/Header/Messaging/SignalMessage[" + signalIndex + "]/Receipt[" + receiptIndex + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
    }
    else {
      SignalResponse.SetCode(tree._WLD(receipt._29B, receipt._pTD));
    }
    return SignalResponse;
  }

  private ErrorInfo ParseError(XmlNode errorNode) {
    ErrorInfo error = new ErrorInfo();
    error.SetProtocol(GetAttributeValue(errorNode, "origin", false));
    error.SetCategory(GetAttributeValue(errorNode, "category", false));
    error.SetErrorCode(GetAttributeValue(errorNode, "errorCode", true));
    error.SetSeverity(ParseSeverity(GetAttributeValue(errorNode, "severity", true)));
    error.SetDetail(GetAttributeValue(errorNode, "refToMessageInError", false));
    error.SetDescription(GetElementText(errorNode, "Description", false));
    error.SetOrigin(GetElementText(errorNode, "ErrorDetail", false));
    error.SetShortDescription(GetAttributeValue(errorNode, "shortDescription", false));
    return error;
  }

  private void AddProcessingError(int code) {
    string errorCode = "";
    string description = "";
    string shortDescription = "";
    string refToMessageInError = "";
    string category = "Communication";
    int severity = SeverityFailure;
    // Maps internal error codes to ebMS error codes. Invalid header codes map to EBMS:0009,
    // authentication codes to EBMS:0101, decryption codes to EBMS:0102, decompression to
    // EBMS:0303, policy codes to EBMS:0103, receipt codes to EBMS:0302, payload reference errors
    // to EBMS:0011, and everything else to EBMS:0004 "Other". All are written with failure
    // severity.
    if (code == 1225 || code == 1201 || code == 1226 || code == 1231 || code == 1232) {
      errorCode = "EBMS:0009";
      shortDescription = "InvalidHeader";
      category = "Unpackaging";
      refToMessageInError = GetMessageId();
    }
    else if (code == 1242) {
      errorCode = "EBMS:0101";
      shortDescription = "FailedAuthentication";
      category = "Processing";
      // Authentication code 1242 refers to the pull request id rather than the user message id.
      refToMessageInError = GetPullMessageId();
    }
    else if (code == 1230 || code == 1227 || code == 1229) {
      errorCode = "EBMS:0101";
      shortDescription = "FailedAuthentication";
      category = "Processing";
      refToMessageInError = GetMessageId();
    }
    else if (code == 1238 || code == 1236) {
      errorCode = "EBMS:0102";
      shortDescription = "FailedDecryption";
      category = "Processing";
      refToMessageInError = GetMessageId();
    }
    else if (code == 1220) {
      errorCode = "EBMS:0303";
      shortDescription = "DecompressionFailure";
      category = "Communication";
      refToMessageInError = GetMessageId();
    }
    else if (code == 1239 || code == 1240) {
      errorCode = "EBMS:0103";
      shortDescription = "PolicyNoncompliance";
      category = "Processing";
      refToMessageInError = GetMessageId();
    }
    else if (code == 1214 || code == 1240) {
      errorCode = "EBMS:0302";
      shortDescription = "InvalidReceipt";
      category = "Communication";
      refToMessageInError = GetMessageId();
    }
    else if (code == 1204) {
      errorCode = "EBMS:0011";
      shortDescription = "ExternalPayloadError";
      category = "Content";
      refToMessageInError = GetMessageId();
    }
    else {
      errorCode = "EBMS:0004";
      shortDescription = "Other";
      category = "Content";
      refToMessageInError = GetMessageId();
    }
    ErrorInfo error = new ErrorInfo(errorCode, severity, description, shortDescription);
    error.SetDetail(refToMessageInError);
    error.SetCategory(category);
    Errors.Add((object)error);
  }

  private void WriteError(SoapXmlWriter writer, ErrorInfo error) {
    writer._QBE(ebPrefix + ":Error", EbmsNamespaceUri);
    writer._5bE("errorCode", "", error.GetErrorCode());
    writer._5bE("severity", "", SeverityName(error.GetSeverity()));
    if (!StringUtil._DRA(error.GetProtocol())) {
      writer._5bE("origin", "", error.GetProtocol());
    }
    if (!StringUtil._DRA(error.GetCategory())) {
      writer._5bE("category", "", error.GetCategory());
    }
    if (!StringUtil._DRA(error.GetDetail())) {
      writer._5bE("refToMessageInError", "", error.GetDetail());
    }
    if (!StringUtil._DRA(error.GetShortDescription())) {
      writer._5bE("shortDescription", "", error.GetShortDescription());
    }
    if (!StringUtil._DRA(error.GetDescription10())) {
      writer._npE(ebPrefix + ":Description", EbmsNamespaceUri, error.GetDescription10());
    }
    if (!StringUtil._DRA(error.GetOrigin())) {
      writer._npE(ebPrefix + ":ErrorDetail", EbmsNamespaceUri, error.GetOrigin());
    }
    // Each error is disabled once written, so RemoveNonReportableErrors drops it before the next
    // signal is built.
    error.SetEnabled(false);
    writer._CqD();
  }

  private void WriteSignalMessage(SoapXmlWriter writer, string content, string messageId, string timestamp, string refToMessageId, bool includeErrors) {
    // Nothing is written when there is no content and no errors. Note that the pending errors
    // count here even for a receipt or pull signal, whose content is what gets written in that
    // case.
    if (StringUtil._DRA(content) && Errors._zNE() == 0) {
      return;
    }
    writer._QBE(ebPrefix + ":SignalMessage", EbmsNamespaceUri);
    writer._QBE(ebPrefix + ":MessageInfo", EbmsNamespaceUri);
    writer._npE(ebPrefix + ":Timestamp", EbmsNamespaceUri, timestamp);
    writer._npE(ebPrefix + ":MessageId", EbmsNamespaceUri, messageId);
    if (!StringUtil._DRA(refToMessageId)) {
      writer._npE(ebPrefix + ":RefToMessageId", EbmsNamespaceUri, refToMessageId);
    }
    writer._CqD();
    if (includeErrors) {
      for (int i = 0; i < Errors._zNE(); i++) {
        WriteError(writer, (ErrorInfo)Errors._ikd(i));
      }
    }
    else {
      writer._9ad(content);
    }
    writer._CqD();
  }

  private void BuildUserMessage(SoapXmlWriter writer, WsSecurityMessageBuilder builder, string refToMessageId) {
    LogMessage(1, "Started building user message.");
    // Without any payload parts no UserMessage element is written at all. The header then carries
    // only signals.
    if (PartInfos == null || PartInfos._zNE() <= 0) {
      return;
    }
    if (FromParty == null || FromParty.GetPartyIdCount() == 0 || StringUtil._DRA(FromParty.GetRole())) {
      throw new EngineException(1210, "Id and Role of AS4From are required.");
    }
    if (ToParty == null || ToParty.GetPartyIdCount() == 0 || StringUtil._DRA(ToParty.GetRole())) {
      throw new EngineException(1210, "Id and Role of AS4To are required.");
    }
    if (StringUtil._DRA(ServiceName)) {
      throw new EngineException(1210, "Service is required.");
    }
    if (StringUtil._DRA(Action)) {
      throw new EngineException(1210, "ServiceAction is required.");
    }
    writer._QBE(ebPrefix + ":UserMessage", EbmsNamespaceUri);
    if (!StringUtil._DRA(Mpc)) {
      writer._5bE("mpc", "", Mpc);
    }
    // A MessageId set through SetMessageId is kept. Any other value is replaced with a newly
    // generated id.
    if (StringUtil._DRA(MessageId) || !messageIdAssigned) {
      string newMessageId = GenerateMessageId();
      UpdateMessageId(newMessageId);
    }
    LogMessage(2, "Building UserMessage at id: " + MessageId);
    LogMessage(2, "Building MessageInfo element.");
    writer._QBE(ebPrefix + ":MessageInfo", EbmsNamespaceUri);
    writer._npE(ebPrefix + ":Timestamp", EbmsNamespaceUri, GenerateTimestamp());
    writer._npE(ebPrefix + ":MessageId", EbmsNamespaceUri, MessageId);
    // Profile ChunkModeSmall never writes RefToMessageId and always writes an empty
    // ConversationId. Other profiles fall back to the MessageId when no ConversationId is set.
    if (Profile != ChunkModeSmall && !StringUtil._DRA(refToMessageId)) {
      writer._npE(ebPrefix + ":RefToMessageId", EbmsNamespaceUri, refToMessageId);
    }
    LogMessage(2, "Building UserMessage with RefToMessageId: " + refToMessageId);
    writer._CqD();
    LogMessage(2, "Building PartyInfo element.");
    writer._QBE(ebPrefix + ":PartyInfo", EbmsNamespaceUri);
    writer._QBE(ebPrefix + ":From", EbmsNamespaceUri);
    for (int i = 0; i < FromParty.GetPartyIdCount(); i++) {
      writer._QBE(ebPrefix + ":PartyId", EbmsNamespaceUri);
      if (!StringUtil._DRA(FromParty.GetPartyTypeAt(i))) {
        writer._5bE("type", "", FromParty.GetPartyTypeAt(i));
      }
      writer._jhe(FromParty.GetPartyIdAt(i));
      writer._CqD();
    }
    writer._npE(ebPrefix + ":Role", EbmsNamespaceUri, FromParty.GetRole());
    writer._CqD();
    writer._QBE(ebPrefix + ":To", EbmsNamespaceUri);
    for (int i = 0; i < ToParty.GetPartyIdCount(); i++) {
      writer._QBE(ebPrefix + ":PartyId", EbmsNamespaceUri);
      if (!StringUtil._DRA(ToParty.GetPartyTypeAt(i))) {
        writer._5bE("type", "", ToParty.GetPartyTypeAt(i));
      }
      writer._jhe(ToParty.GetPartyIdAt(i));
      writer._CqD();
    }
    writer._npE(ebPrefix + ":Role", EbmsNamespaceUri, ToParty.GetRole());
    writer._CqD();
    writer._CqD();
    UpdateLogForFromParty();
    LogMessage(2, "Building CollaborationInfo element.");
    writer._QBE(ebPrefix + ":CollaborationInfo", EbmsNamespaceUri);
    if (!StringUtil._DRA(AgreementRef)) {
      writer._QBE(ebPrefix + ":AgreementRef", EbmsNamespaceUri);
      if (!StringUtil._DRA(AgreementRefType)) {
        writer._5bE("type", "", AgreementRefType);
      }
      if (!StringUtil._DRA(AgreementRefPmode)) {
        writer._5bE("pmode", "", AgreementRefPmode);
      }
      writer._jhe(AgreementRef);
      writer._CqD();
    }
    writer._QBE(ebPrefix + ":Service", EbmsNamespaceUri);
    if (!StringUtil._DRA(ServiceType)) {
      writer._5bE("type", "", ServiceType);
    }
    writer._jhe(ServiceName);
    writer._CqD();
    writer._npE(ebPrefix + ":Action", EbmsNamespaceUri, Action);
    if (Profile == ChunkModeSmall) {
      writer._npE(ebPrefix + ":ConversationId", EbmsNamespaceUri, "");
    }
    else {
      writer._npE(ebPrefix + ":ConversationId", EbmsNamespaceUri, StringUtil._DRA(ConversationId) ? MessageId : ConversationId);
    }
    writer._CqD();
    if (MessageProperties != null && MessageProperties._zNE() > 0) {
      LogMessage(2, "Building MessageProperties element.");
      writer._QBE(ebPrefix + ":MessageProperties", EbmsNamespaceUri);
      for (int i = 0; i < MessageProperties._zNE(); i++) {
        NamedProperty property = (NamedProperty)MessageProperties._ikd(i);
        writer._QBE(ebPrefix + ":Property", EbmsNamespaceUri);
        writer._5bE("name", "", property.GetName());
        if (!StringUtil._DRA(property.GetPrefix())) {
          writer._5bE("type", "", property.GetPrefix());
        }
        writer._jhe(property.GetValue());
        writer._CqD();
      }
      writer._CqD();
    }
    LogMessage(2, "Building PayloadInfo element.");
    writer._QBE(ebPrefix + ":PayloadInfo", EbmsNamespaceUri);
    MimeAttachment2 bodyPart = null;
    // Only the first dirty XML part without a content id may travel as the SOAP body, and only
    // when neither AttachXMLFiles nor profile ChunkModeSmall forces attachments. All other parts
    // without an id get a generated "cid:" reference.
    bool attachAll = attachXmlFiles || Profile == ChunkModeSmall;
    for (int i = 0; i < PartInfos._zNE(); i++) {
      MimeAttachment2 part = (MimeAttachment2)PartInfos._ikd(i);
      if (part.IsDirty()) {
        if (StringUtil._DRA(part.GetContentId())) {
          if (!attachAll && bodyPart == null && MimeAttachment.IsXmlType(part.GetMediaType())) {
            part.SetContentId("");
            bodyPart = part;
          }
          else {
            part.SetContentId(GenerateContentId());
          }
        }
        writer._QBE(ebPrefix + ":PartInfo", EbmsNamespaceUri);
        if (!StringUtil._DRA(part.GetContentId())) {
          writer._5bE("href", "", "cid:" + part.GetContentId());
        }
        writer._QBE(ebPrefix + ":PartProperties", EbmsNamespaceUri);
        ObjectList properties = new ObjectList();
        // Compression mode 1 gzips every payload, except XML payloads when CompressXmlPayloads is
        // off. The part is marked pending and later streamed through the compressor.
        if (GetCompressionMode() == TransportSmtp) {
          if (!MimeAttachment.IsXmlType(part.GetMediaType()) || compressXmlPayloads) {
            properties.Add((object)new NamedProperty("CompressionType", "application/gzip"));
            part.SetPending(true);
            part.SetContentBase("application/gzip");
          }
        }
        if (!StringUtil._DRA(part.GetMediaType())) {
          properties.Add((object)new NamedProperty("MimeType", part.GetMediaType()));
        }
        if (part.GetSegmentCount() > 0) {
          properties._qGC(part.GetSegments());
        }
        for (int j = 0; j < properties._zNE(); j++) {
          NamedProperty property = (NamedProperty)properties._ikd(j);
          writer._QBE(ebPrefix + ":Property", EbmsNamespaceUri);
          writer._5bE("name", "", property.GetName());
          writer._jhe(property.GetValue());
          writer._CqD();
        }
        if (!StringUtil._DRA(filenameProperty)) {
          writer._QBE(ebPrefix + ":Property", EbmsNamespaceUri);
          writer._5bE("name", "", filenameProperty);
          writer._jhe(part.GetFileName());
          writer._CqD();
        }
        writer._CqD();
        writer._CqD();
      }
    }
    writer._CqD();
    writer._CqD();
    LogMessage(2, "UserMessage XML is ready. Starting to build SOAP message");
    for (int i = 0; i < PartInfos._zNE(); i++) {
      MimeAttachment2 part = (MimeAttachment2)PartInfos._ikd(i);
      if (part.IsDirty()) {
        MimeAttachment attachment = null;
        StreamHelper input = null;
        bool ownsInput = false;
        // A non-empty ContentTypeHeader is used as a file path. Pending parts open it for
        // compression, and the others are attached from the file directly.
        if (!StringUtil._DRA(part.GetContentTypeHeader())) {
          if (part.IsPending()) {
            attachment = new MimeAttachment();
            attachment.Initialize(TempPath);
            attachment.SetTransferEncoding(GetContentTransferEncoding());
            ownsInput = true;
            try {
              input = new FileInputStream(part.GetContentTypeHeader());
            }
            catch (System.IO.FileNotFoundException) {
              LogMessage(0, "Error opening file to compress.");
              throw new EngineException(1221, "Input file not found: " + part.GetContentTypeHeader());
            }
          }
          else {
            attachment = new MimeAttachment(part.GetContentTypeHeader());
            attachment.Initialize(TempPath);
            attachment.SetTransferEncoding(GetContentTransferEncoding());
            string contentId = part.GetContentId();
            if (StringUtil._DRA(contentId)) {
              contentId = XmlSecurityUtil.GenerateIdentifier();
            }
            attachment.SetContentId(contentId);
          }
        }
        else {
          attachment = new MimeAttachment();
          attachment.Initialize(TempPath);
          attachment.SetTransferEncoding(GetContentTransferEncoding());
          input = part.GetContent();
          if (input != null) {
            attachment.SetInputStream(input);
          }
          else {
            try {
              attachment.AppendContent(part.GetBytes());
            }
            catch (EngineException) {
              throw new EngineException(1224, "Error setting content for data at index " + i + " .");
            }
          }
        }
        attachment.SetAutoClose(closeStreamAfterProcessing);
        attachment.SetContentId(part.GetContentId());
        attachment.SetContentType(part.GetMediaType());
        attachment.SetVerified((extraCertificates._zNE() > 0));
        // The body part is serialised into the SOAP body bytes instead of being added as a MIME
        // part.
        if ((object)part == (object)bodyPart) {
          ByteBuffer buffer = new ByteBuffer();
          attachment.WriteTo(buffer);
          builder.SetBodyBytes(buffer._B6C());
          if ((ownsInput || closeStreamAfterProcessing) && input != null) {
            try {
              input._lH();
            }
            catch (System.IO.IOException) {
              LogMessage(0, "Error closing file stream.");
            }
          }
        }
        else {
          attachment.SetQuoteNames(GetQuoteFilename());
          attachment.SetAttachmentName(part.GetFileName());
          attachment.SetFileName(part.GetFileName());
          if (part.IsPending()) {
            TempBackedBuffer compressed = new TempBackedBuffer(TempPath, "");
            CompressionWriter compressor;
            if (input == null) {
              input = new MemoryReadStream(part.GetBytes());
            }
            compressor = new CompressionWriter(compressed.OpenWriteStream());
            try {
              byte[] chunk = new byte[4096];
              while (true) {
                int read = input._SKE(chunk);
                if (read <= 0) {
                  compressor._lH();
                  break;
                }
                compressor._qZd(chunk, 0, read);
              }
            }
            catch (System.IO.IOException) {
              LogMessage(0, "Error compressing file.");
              throw new EngineException(1222, "Error compressing file.");
            }
            finally {
              if (ownsInput && input != null) {
                try {
                  input._lH();
                }
                catch (System.IO.IOException) {
                  LogMessage(0, "Error closing file stream.");
                }
              }
            }
            // The compressed buffer replaces the original input, and the attachment's content type
            // becomes "application/gzip". The real type stays in the MimeType property.
            compressed.Rewind();
            if (closeStreamAfterProcessing) {
              attachment.CloseInputStream();
            }
            else {
              attachment.SetInputStream(null);
            }
            attachment.SetContentBuffer(compressed);
            attachment.SetContentType(part.GetContentBase());
          }
          builder.GetParts().Add((object)attachment);
        }
      }
    }
    LogMessage(1, "Finished building user message.");
  }

  private void BuildReceipt(string refToMessageId, string originalMessage, string securityPath) {
    ReceiptMessage = new IdentifierPair();
    ReceiptMessage.SetQualifier(refToMessageId);
    SoapXmlWriter writer = new SoapXmlWriter(this, _Pd);
    writer._ThA("");
    writer._eNE("");
    writer._QBE(ebPrefix + ":Receipt", EbmsNamespaceUri);
    ElementTree tree = new ElementTree(this, _Pd);
    tree._eBA(true);
    tree._H5e(originalMessage);
    // With no explicit security path, the envelope's own Security header is used if present. A
    // signed original gets a NonRepudiationInformation receipt with one entry per Reference. An
    // unsigned original gets a copy of its UserMessage.
    if (StringUtil._DRA(securityPath) && tree._dMC("/Envelope/Header/Security")) {
      securityPath = "/Envelope/Header/Security";
    }
    string referencePath = securityPath + "/Signature/SignedInfo/Reference";
    if (!StringUtil._DRA(securityPath) && tree._dMC(referencePath)) {
      XmlNode reference = tree._8wd(referencePath);
      writer._QBE("ebbp:NonRepudiationInformation", BusinessProcessSignalsNamespaceUri);
      XmlNode signedInfo = reference._hmB();
      int referenceIndex = 0;
      for (int i = 0; i < signedInfo._k6b(); i++) {
        reference = signedInfo._u1b(i);
        if (reference._Adb("Reference")) {
          // XPath positions are 1-based, so the counter is increased before it is used in
          // "Reference[n]".
          referenceIndex++;
          writer._QBE("ebbp:MessagePartNRInformation", BusinessProcessSignalsNamespaceUri);
          if (GetTransformReceipt()) {
            writer._9ad(XmlSecurityUtil.TransformXmlBasic(originalMessage, referencePath + "[" + referenceIndex + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", "", true, false));
          }
          else {
            writer._9ad(tree._WLD(reference._29B, reference._pTD));
          }
          writer._CqD();
        }
      }
      writer._CqD();
    }
    else {
      XmlNode userMessage = tree._8wd("/Envelope/Header/Messaging/UserMessage");
      if (userMessage == null) {
        LogMessage(0, "Unknown orginal message.");
        throw new EngineException(1205, "Unknown original message.");
      }
      if (GetTransformReceipt()) {
        writer._9ad(XmlSecurityUtil.TransformXmlEnvelope(originalMessage, userMessage._YJc(), "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
      }
      else {
        writer._9ad(tree._WLD(userMessage._29B, userMessage._pTD));
      }
    }
    writer._Bie();
    ReceiptMessage.SetCode(StringUtil._TIe(writer._qL()));
  }

  /// <summary>
  /// Returns 1 when the id file already exists, 0 when it was created, and 2 on any failure or when
  /// no id is available. An existing file is never overwritten.
  /// </summary>
  private int CheckDuplicateFile(bool create, string idType, string content) {
    try {
      string directory = GetLogDirectory().Trim();
      // One trailing separator is removed so the platform separator is not doubled. For example,
      // "logs/" becomes "logs" plus the separator.
      if (directory.EndsWith("\\", StringComparison.Ordinal) || directory.EndsWith("/", StringComparison.Ordinal)) {
        directory = StringUtil._hyB(directory, 0, directory.Length - 1);
      }
      TextBuilder path = new TextBuilder();
      path._hOb(directory + FilePath._zTe);
      if (TryAddTransactionId(path, idType)) {
        FilePath file = new FilePath(path._ISB());
        if (file._UpC()) {
          return 1;
        }
        if (create && file._ZXC()) {
          StreamHelper stream = null;
          try {
            // The file's own name is written as its content, and only when the content text is
            // non-empty. Otherwise the file is just created empty.
            if (content != null && content.Length > 0) {
              stream = new FileOutputStream(file);
              stream._Pxd(StringUtil._XFA(file._1d()));
              stream._Uzd();
              stream._lH();
              stream = null;
            }
          }
          catch (System.Exception) {
            if (stream != null) {
              stream._lH();
            }
            file._Ntb();
            return 2;
          }
          return 0;
        }
      }
    }
    catch (System.Exception ex) {
      LogMessage(2, EngineException._jNc(ex));
    }
    return 2;
  }

  private string GenerateContentId() {
    return XmlSecurityUtil.GenerateIdentifier() + "@" + GetIdRight();
  }

  private string GenerateMessageId() {
    return XmlSecurityUtil.GenerateIdentifier() + "@" + GetIdRight();
  }

  private string GenerateTimestamp() {
    return XmlSecurityUtil.GetCurrentUtcTimestamp();
  }

  private void UpdateMessageId(string messageId) {
    // Renaming happens only when the id changes, when the directory or file template contains
    // %messageid%, and when the id was not explicitly assigned.
    if (messageId.Equals(MessageId) || Transport == null) {
      return;
    }
    MessageId = messageId;
    if (!Transport.GetDirectoryTemplate().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%messageid%") && !GetTransportOptions().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%messageid%")) {
      return;
    }
    if (messageIdAssigned) {
      return;
    }
    RenameLogFiles();
  }

  private void RenameLogFiles() {
    string oldDirectory = GetLogDirectory();
    string oldLogPath = GetCurrentLogPath();
    Transport.ResetLogFilePath();
    Transport.CreateLogFile();
    // Every file in the old directory is renamed to the new base name with its extension kept.
    // Existing targets are replaced. The old directory is removed if the template moved the logs
    // elsewhere.
    if (!oldLogPath.Equals(GetCurrentLogPath())) {
      FilePath newLog = new FilePath(GetCurrentLogPath());
      string newBaseName = newLog._1d();
      FilePath oldDir = new FilePath(oldDirectory);
      FilePath[] files = oldDir._gcd();
      for (int i = 0; i < files.Length; i++) {
        string fileName = files[i]._1d();
        // The extension starts at the first dot, so "a.b.log" keeps ".b.log".
        string extension = StringUtil._3VA(fileName, fileName.IndexOf('.'));
        FilePath target = new FilePath(GetLogDirectory(), newBaseName + extension);
        if (!target._1d().Equals(fileName)) {
          if (target._UpC()) {
            target._Ntb();
          }
          HashtableHelper._d8b(files[i], target);
        }
      }
      if (!GetLogDirectory().Equals(oldDirectory)) {
        oldDir._Ntb();
      }
    }
  }

  private void UpdateLogForFromParty() {
    if (!Transport.GetDirectoryTemplate().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%as4from%") && !GetTransportOptions().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%as4from%")) {
      return;
    }
    RenameLogFiles();
  }

  private void ParseSignalMessage(ElementTree tree, XmlNode signal, int signalIndex) {
    if (signal == null) {
      return;
    }
    LogMessage(2, "Found SignalMessage element.");
    string messageId = "";
    string timestamp = "";
    string refToMessageId = "";
    bool isError = false;
    bool isPullRequest = false;
    int receiptIndex = 0;
    IdentifierPair receipt = null;
    for (int i = 0; i < signal._k6b(); i++) {
      XmlNode child = signal._u1b(i);
      if (child._Adb("MessageInfo")) {
        LogMessage(2, "Found MessageInfo element.");
        messageId = GetElementText(child, "MessageId", true);
        timestamp = GetElementText(child, "Timestamp", true);
        refToMessageId = GetElementText(child, "RefToMessageId", false);
        LogMessage(2, "\tMessageId: " + messageId + ", Timestamp: " + timestamp);
        if (!StringUtil._DRA(refToMessageId)) {
          LogMessage(2, "\tRefToMessageId: " + refToMessageId);
        }
      }
      else if (child._Adb("Error")) {
        messageFlags |= MessageFlagError;
        isError = true;
        LogMessage(2, "Found Error element.");
        ErrorInfo error = ParseError(child);
        error.SetDetail(refToMessageId);
        string errorRef = GetAttributeValue(child, "refToMessageInError", false);
        if (!StringUtil._DRA(errorRef)) {
          error.SetDetail(errorRef);
        }
        Errors.Add((object)error);
        error.SetEnabled(false);
        LogMessage(2, "\t@errorCode: " + error.GetErrorCode() + ", @severity: " + SeverityName(error.GetSeverity()) + ", Description: " + error.GetDescription10());
      }
      else if (child._Adb("PullRequest")) {
        messageFlags |= MessageFlagPullRequest;
        isPullRequest = true;
        ParsePullRequest(tree, child);
      }
      else if (child._Adb("Receipt")) {
        receiptIndex++;
        messageFlags |= MessageFlagReceipt;
        receipt = BuildReceiptSignal(tree, child, signalIndex, receiptIndex);
      }
      else {
        LogMessage(2, "Unknown element " + child._GnA());
      }
    }
    // Precedence is error, then pull request, then receipt. A signal containing an error records
    // only the error's ids, even if it also holds other children.
    if (isError) {
      ErrorMessageId = messageId;
      ErrorTimestamp = timestamp;
      return;
    }
    if (isPullRequest) {
      PullMessageId = messageId;
      PullTimestamp = timestamp;
      return;
    }
    ReceiptMessageId = messageId;
    ReceiptTimestamp = timestamp;
    receipt.SetQualifier(refToMessageId);
  }

  private void ClearUserMessage() {
    MessageId = "";
    UserMessageId = "";
    Timestamp = "";
    RefToMessageId = "";
    FromParty.Reset();
    ToParty.Reset();
    AgreementRef = "";
    AgreementRefType = "";
    AgreementRefPmode = "";
    ServiceName = "";
    ServiceType = "";
    Action = "";
    ConversationId = "";
    MessageProperties.Clear();
    PartInfos.Clear();
    TextData.Clear();
  }

  private void WriteAsyncReceiptInfo(string fileName, string content) {
    if (StringUtil._DRA(asyncReceiptInfoDir)) {
      return;
    }
    FilePath directory = new FilePath(asyncReceiptInfoDir);
    if (!directory._hWd()) {
      directory._NmE();
    }
    // The name comes from a MessageId that may have been supplied by the peer, so it is confined
    // to the configured directory before anything is written.
    if (!IsWithinAsyncReceiptInfoDir(fileName)) {
      LogMessage(0, "Error saving data to AsyncReceiptInfoDir.");
      throw new EngineException(1215, "Error saving data to AsyncReceiptInfoDir.");
    }
    FilePath file = new FilePath(directory._9CE(), fileName);
    FileOutputStream stream = null;
    try {
      stream = new FileOutputStream(file, false);
      stream._Pxd(StringUtil._XFA(content));
      stream._Uzd();
      stream._lH();
      return;
    }
    catch (System.IO.FileNotFoundException) {
      LogMessage(0, "Error saving data to AsyncReceiptInfoDir (File not found).");
      throw new EngineException(1215, "Error saving data to AsyncReceiptInfoDir (File not found).");
    }
    catch (System.IO.IOException) {
      LogMessage(0, "Error saving data to AsyncReceiptInfoDir.");
      throw new EngineException(1215, "Error saving data to AsyncReceiptInfoDir.");
    }
    finally {
      if (stream != null) {
        try {
          stream._lH();
        }
        catch (System.IO.IOException) {
        }
      }
    }
  }

  private string ReadAsyncReceiptInfo(string fileName) {
    if (StringUtil._DRA(asyncReceiptInfoDir)) {
      return "";
    }
    FilePath directory = new FilePath(asyncReceiptInfoDir);
    if (!directory._hWd()) {
      return "";
    }
    if (!IsWithinAsyncReceiptInfoDir(fileName)) {
      return "";
    }
    FilePath file = new FilePath(directory._9CE(), fileName);
    if (!file._70()) {
      return "";
    }
    FileInputStream stream = null;
    try {
      stream = new FileInputStream(file);
      byte[] chunk = new byte[4096];
      TextBuffer text = new TextBuffer();
      // Reading stops when no more bytes are available or a read returns nothing.
      while (stream._dZe() > 0) {
        int read = stream._SKE(chunk);
        if (read <= 0) {
          break;
        }
        text._D1C(chunk, read);
      }
      return text._Aac();
    }
    catch (System.IO.FileNotFoundException) {
      LogMessage(0, "Error reading data from AsyncReceiptInfoDir (File not found).");
      throw new EngineException(1216, "Error reading data from AsyncReceiptInfoDir (File not found).");
    }
    catch (System.IO.IOException) {
      LogMessage(0, "Error reading data from AsyncReceiptInfoDir.");
      throw new EngineException(1216, "Error reading data from AsyncReceiptInfoDir.");
    }
    finally {
      if (stream != null) {
        try {
          stream._lH();
        }
        catch (System.IO.IOException) {
        }
      }
    }
  }

  private string LoadOriginalMessage(string messageId) {
    return ReadAsyncReceiptInfo(messageId + ".msg");
  }

  private bool IsWithinAsyncReceiptInfoDir(string fileName) {
    try {
      string basePath = System.IO.Path.GetFullPath(asyncReceiptInfoDir);
      // A trailing separator is appended so the prefix test compares whole directory names. For
      // example, base "C:\rcpt" becomes "C:\rcpt\", so a resolved "C:\rcpt2\x.msg" does not match.
      if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
        basePath += System.IO.Path.DirectorySeparatorChar;
      }
      string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
      // The resolved path must start with the base path and be strictly longer than it. A file
      // name that climbs out with "..", or one that resolves to the directory itself, is rejected.
      // Because the base path always ends in a separator, a sibling directory whose name merely
      // begins with the same text cannot pass the prefix test.
      return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
    }
    catch (System.Exception) {
      return false;
    }
  }

  private void DeleteAsyncReceiptInfo(string messageId) {
    string fileName = messageId + ".msg";
    if (StringUtil._DRA(asyncReceiptInfoDir)) {
      return;
    }
    FilePath directory = new FilePath(asyncReceiptInfoDir);
    if (!directory._hWd()) {
      return;
    }
    if (!IsWithinAsyncReceiptInfoDir(fileName)) {
      return;
    }
    FilePath file = new FilePath(directory._9CE(), fileName);
    if (!file._70()) {
      return;
    }
    file._Ntb();
  }

  protected internal void RemoveNonReportableErrors() {
    // The loop runs backwards so removing an entry does not shift the elements still to be
    // visited.
    for (int i = Errors._zNE() - 1; i >= 0; i--) {
      if (!((ErrorInfo)Errors._ikd(i)).IsEnabled()) {
        Errors.Remove(Errors._ikd(i));
      }
    }
  }

  protected internal void SaveReceiptInfo(string soapMessage) {
    if (!StringUtil._DRA(GetAsyncReceiptInfoDir())) {
      ElementTree tree = new ElementTree(null, new object());
      tree._eBA(true);
      tree._H5e(soapMessage);
      string userMessagePath = "/Envelope/Header/Messaging/UserMessage";
      if (tree._dMC(userMessagePath)) {
        string messageId = XmlSecurityUtil.GetUniqueElementText(tree._8wd(userMessagePath), "MessageId", EbmsNamespaceUri);
        WriteAsyncReceiptInfo(messageId + ".msg", soapMessage);
      }
    }
  }

  protected internal void LogMessage(int level, string message) {
    // Levels are ordered: 0 is error, 1 is info, 2 is debug. A message is written when its level
    // is at or below the configured one.
    if (level <= GetLogLevel()) {
      if (Transport != null && SoapMessage.IsDebugDirectionEnabled("log")) {
        Transport.WriteString(".log", "[" + GetLogLevelName(level) + "]" + message + _yNb);
      }
      WriteLogLine(GetLogLevelName(level), "[" + componentName + "]" + message);
    }
  }

  protected internal string GetElementText(XmlNode parent, string name, bool required) {
    XmlNode element = GetChildElement(parent, name, required);
    if (element == null) {
      return "";
    }
    return element._eQC();
  }

  protected internal XmlNode GetChildElement(XmlNode parent, string name, bool required) {
    XmlNode element = parent._NCe(name);
    // A missing required element or attribute raises 1201, which AddProcessingError maps to
    // EBMS:0009 InvalidHeader.
    if (element == null & required) {
      throw new EngineException(1201, "The " + name + " element is REQUIRED.");
    }
    return element;
  }

  protected internal string GetAttributeValue(XmlNode node, string name, bool required) {
    AtomLink attribute = null;
    for (int i = 0; i < node._35e._zNE(); i++) {
      if (((AtomLink)node._35e._dCD(i))._vTC(name)) {
        attribute = (AtomLink)node._35e._dCD(i);
        break;
      }
    }
    if (attribute == null & required) {
      throw new EngineException(1201, "The " + name + " attribute is REQUIRED.");
    }
    if (attribute == null) {
      return "";
    }
    return attribute._2bc();
  }

  public static string GetLogLevelName(int level) {
    switch (level) {
    case LogLevelDebug:
      return "DEBUG";
    case LogLevelInfo:
      return "INFO";
    case LogLevelError:
      return "ERROR";
    default:
      return "";
    }
  }

  public static int ParseSeverity(string severity) {
    if (Hl7Utilities.EqualsIgnoreCase(severity, "warning")) {
      return SeverityWarning;
    }
    if (Hl7Utilities.EqualsIgnoreCase(severity, "failure")) {
      return SeverityFailure;
    }
    // Any severity other than "failure", including an empty or unknown value, is treated as a
    // warning.
    return SeverityWarning;
  }

  public static string SeverityName(int severity) {
    switch (severity) {
    case SeverityWarning:
      return "WARNING";
    case SeverityFailure:
      return "FAILURE";
    default:
      return "";
    }
  }

  protected internal static string ReadLine(StreamHelper stream) {
    StringBuilder line = new StringBuilder();
    for (int c = stream._J9(); c >= 0; c = stream._J9()) {
      // A carriage return ends the line, and the following character is also consumed, assumed to
      // be a line feed.
      if (c == '\r') {
        stream._J9();
        break;
      }
      if (c == '\n') {
        break;
      }
      line.Append((char)c);
    }
    return line.ToString();
  }

  public virtual void WriteLogLine(string level, string message) {
  }

  public void RaiseLog(string level, byte[] data) {
    if (writeLogToEvent) {
      WriteLogLine(level, StringUtil._bIc(data));
    }
  }

  public virtual void OnEncryptionCredentialNeeded(string certSubject, string certIssuer, string certSerial, string keyId) {
    SoapMessage.SetDecryptionCertificate(GetEncryptionCredential());
  }

  public virtual void OnVerificationCredentialNeeded(string certSubject, string certIssuer, string certSerial, byte[] certData) {
    SoapMessage.SetSigningCertificate(GetVerificationCredential());
  }

  public virtual void OnMessageStatus(string messageId, string[] statuses, string text, bool[] flags) {
  }

  public void SetEbPrefix(string value) {
    ebPrefix = value;
  }

  public string GetEbPrefix() {
    return ebPrefix;
  }

  public void SetSoapPrefix(string value) {
    soapPrefix = value;
  }

  public string GetSoapPrefix() {
    return soapPrefix;
  }

  public void SetTransportConfig(string value) {
    Transport.SetDirectoryTemplate(value);
  }

  public string GetLogDirectory() {
    return Transport.GetResolvedDirectory();
  }

  public string GetCurrentLogPath() {
    return Transport.GetLogFilePath();
  }


  public virtual bool TryAddTransactionId(TextBuilder path, string idType) {
    // The first AS4From party id is used with ":" replaced by "_", so it is usable as a path
    // segment. A random identifier is used when there is no party id.
    if (StringUtil._YKe(idType, "AS4From")) {
      if (FromParty.GetPartyIdCount() > 0) {
        string partyId = FromParty.GetPartyIdAt(0);
        partyId = partyId.Replace(":", "_");
        path._hOb(partyId);
      }
      else {
        path._hOb(XmlSecurityUtil.GenerateIdentifier());
      }
      return true;
    }
    string id = null;
    if (StringUtil._YKe(idType, "MessageId")) {
      if (StringUtil._DRA(MessageId)) {
        MessageId = GenerateMessageId();
      }
      id = MessageId;
    }
    if (StringUtil._YKe(idType, "receiptMessageId")) {
      id = ReceiptMessageId;
    }

    if (!StringUtil._DRA(id)) {
      int start = 0;
      // One leading "<" and one trailing ">" are removed. For example, "<id@host>" becomes
      // "id@host", which is then encoded and wrapped in braces.
      if (id.Length > '\0' && id[0] == '<') {
        start++;
      }
      int end = id.Length;
      if (id[end - 1] == '>') {
        end--;
      }
      id = StringUtil._hyB(id, start, end);
      path._hOb("{" + ProfileManager.EncodePartnerDirectory(id) + "}");
      return true;
    }
    return false;
  }

  public string GetTempDataDir() {
    return tempDataDir;
  }

  public void SetTempDataDir(string value) {
    tempDataDir = value;
  }

  public string GetPullMessageId() {
    return PullMessageId;
  }

  public void SetPullMessageId(string value) {
    PullMessageId = value;
  }

  public bool GetCompressXmlPayloads() {
    return compressXmlPayloads;
  }

  public void SetCompressXmlPayloads(bool value) {
    compressXmlPayloads = value;
  }

  public bool GetCloseStreamAfterProcessing() {
    return closeStreamAfterProcessing;
  }

  public void SetCloseStreamAfterProcessing(bool value) {
    closeStreamAfterProcessing = value;
  }

  public string GetIdRight() {
    return idRight;
  }

  public void SetIdRight(string value) {
    idRight = value;
  }

  public int GetLogLevel() {
    return logLevel;
  }

  public void SetLogLevel(int value) {
    // Only 0, 1 and 2 are accepted. The level is passed on to the SOAP message so its debug output
    // follows the same setting.
    if (value < LogLevelError || value > LogLevelDebug) {
      throw new EngineException(1223, "Only 0, 1 or 2 is valid for log level.");
    }
    logLevel = value;
    if (SoapMessage != null) {
      SoapMessage.SetDebugLevel(value);
    }
  }

  public bool GetRequireEncryption() {
    return requireEncryption;
  }

  public void SetRequireEncryption(bool value) {
    requireEncryption = value;
  }

  public bool GetRequireSignature() {
    return requireSignature;
  }

  public void SetRequireSignature(bool value) {
    requireSignature = value;
  }
  public void SetCertificateSubject(string value) {
    certificateSubject = value;
  }
  public string GetCertificateSubject() {
    return certificateSubject;
  }
  public void SetReferenceIdMode(int value) {
    referenceIdMode = value;
  }
  public int GetReferenceIdMode() {
    return referenceIdMode;
  }
  public void SetCertificateThumbprint(string value) {
    certificateThumbprint = value;
  }
  public string GetCertificateThumbprint() {
    return certificateThumbprint;
  }
  public bool GetUseNonce() {
    return useNonce;
  }
  public void SetUseNonce(bool value) {
    useNonce = value;
  }
}
}
