/*
 * Implements the shared ebMS 3.0 messaging core: it holds the configuration and per-message state,
 * writes outgoing Messaging headers, and parses and checks incoming ones. Sending goes through
 * BuildSoapRequest, which writes the UserMessage and signal XML and returns a
 * WsSecurityMessageBuilder set up from the security properties held here. Receiving runs in stages
 * tracked by ReceiveState: ReadSoapResponse reads the MIME parts and parses the header (1),
 * ParseRequest processes the security header and enforces policy (2), and ProcessPayloadParts
 * copies payloads out and builds the automatic receipt (3). Failures met while receiving are
 * recorded in Errors as ebMS error records, which an error signal can later send back or
 * ThrowOnReceiveErrors can raise. SaveReceiptInfo at send time and ValidateReceipt on an
 * asynchronous receipt share stored originals in AsyncReceiptInfoDir.
 */
#pragma warning disable 1591

using System;
using System.Runtime.InteropServices;
using System.Text;
using Core;

namespace Ibe200.Database {
  internal abstract partial class EbmsEdiComponent : SenderBase, IFileEvents, ISignatureVerifier {
  /// <summary>
  /// Severity codes stored in ErrorInfo records. ParseSeverity maps incoming text to these values
  /// and SeverityName maps them back to "WARNING" and "FAILURE". ThrowOnReceiveErrors compares
  /// against SeverityWarning when AllowWarnings is on, and AddProcessingError writes every local
  /// error with SeverityFailure.
  /// </summary>
  private const int SeverityWarning=0; 
  private const int SeverityFailure=1; 
  /// <summary>
  /// These values are also used for ReplyMode and compression mode. ReplyMode TransportFile
  /// suppresses the automatic receipt and tolerates an unreadable reply, ReplyMode TransportSmtp
  /// tolerates a bare "200 OK" reply, and compression mode TransportSmtp (1) makes BuildUserMessage
  /// gzip payloads.
  /// </summary>
  public const int TransportHttp = 0;
  public const int TransportSmtp = 1;
  public const int TransportFile = 2;
  /// <summary>
  /// Log levels are ordered by verbosity. LogMessage writes a message when its level is at or below
  /// logLevel, so with the default level 1 both ERROR (0) and INFO (1) lines appear and DEBUG (2)
  /// lines are dropped.
  /// </summary>
  public const int LogLevelDebug = 2;
  public const int LogLevelInfo = 1;
  public const int LogLevelError = 0;
  /// <summary>
  /// ChunkModeNone, ChunkModeSmall and ChunkModeMedium double as profile numbers 0, 1 and 2 in
  /// SetProfile and BuildUserMessage. ChunkModeSmall is also the value ReadSoapResponse stores in
  /// ReceiveState after reading a message.
  /// </summary>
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
  /// <summary>
  /// The prefix is written on every ebMS element built here. Incoming messages are parsed with
  /// prefixes ignored, and ParseMessagingHeader replaces ebPrefix with the prefix the peer used, so
  /// replies echo it.
  /// </summary>
  public const string DefaultEbPrefix = "eb3";
  public const string EbmsNamespaceUri = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
  public const string BusinessProcessPrefix = "ebbp";
  public const string BusinessProcessSignalsNamespaceUri = "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0";
  /// <summary>
  /// Bits combined in messageFlags with |= as header elements are parsed. For example, a message
  /// holding a UserMessage and a Receipt signal reports 2 | 4 = 6. ParseRequest tests the
  /// UserMessage bit to decide whether RequireSignature and RequireEncryption apply.
  /// </summary>
  public const int MessageFlagNone = 0;
  public const int MessageFlagPullRequest = 1;
  public const int MessageFlagUserMessage = 2;
  public const int MessageFlagReceipt = 4;
  public const int MessageFlagError = 8;
  /// <summary>
  /// Value 1 makes BuildUserMessage gzip dirty payloads. SetProfile sets it to 1 for profiles 1 and
  /// 2, and ResetState returns it to 0.
  /// </summary>
  private int compressionMode;
  /// <summary>
  /// When true, ParseRequest looks for existing id marker files under the log directory and
  /// ProcessPayloadParts creates them after a successful parse. Profile 1 turns it on, the
  /// DetectDuplicates property sets it directly, and ResetState turns it off.
  /// </summary>
  private bool detectDuplicates;

  /// <summary>
  /// Compared with the Transport constants: TransportFile disables the automatic receipt, and
  /// TransportFile or TransportSmtp relax the handling of unreadable replies in ReadSoapResponse.
  /// </summary>
  protected internal int ReplyMode;
  protected internal int Profile;
  /// <summary>
  /// Set by SetMessageId and cleared when a UserMessage is parsed or the state is reset. While
  /// true, BuildUserMessage keeps MessageId and UpdateMessageId skips renaming log files.
  /// </summary>
  protected internal bool messageIdAssigned;
  /// <summary>
  /// When true, ReadSoapResponse (on a read failure) or ParseRequest (in its finally block) closes
  /// InputStream and then clears both the stream and this flag.
  /// </summary>
  protected internal bool ownsInputStream;
  /// <summary>
  /// Passed to the outgoing builder as its fallback certificate in BuildSoapRequest.
  /// </summary>
  private CertificateHandle signingCredential;
  /// <summary>
  /// Used as the decryption certificate both on outgoing builders and on SoapMessage when parsing,
  /// and handed out again by OnEncryptionCredentialNeeded.
  /// </summary>
  private CertificateHandle encryptionCredential;
  /// <summary>
  /// Passed as the signing certificate to the builder and to SoapMessage. When it is null after
  /// parsing, ParseRequest fills it with the certificate found in the incoming signature.
  /// </summary>
  private CertificateHandle verificationCredential;
  /// <summary>
  /// Set by ParseUserMessage and cleared by ResetReceiveState. ProcessPayloadParts copies payloads
  /// and builds a receipt only while it is true.
  /// </summary>
  private bool userMessageReceived;
  /// <summary>
  /// Log file target shared with SoapMessage and every outgoing builder as their debug log. Its
  /// directory and file name templates drive log renaming in UpdateMessageId and
  /// UpdateLogForFromParty.
  /// </summary>
  protected internal LogFileTarget Transport;

  /// <summary>
  /// Source stream for the next incoming message. SetData replaces it with an in-memory stream, and
  /// ReadSoapResponse hands it to SoapMessage.
  /// </summary>
  protected internal StreamHelper InputStream;

  /// <summary>
  /// Read and written through the UseStatusCodeOnly property in ApplyProperty.
  /// </summary>
  protected internal bool UseStatusCodeOnly;

  /// <summary>
  /// Read and written through the WarnOnReceiptFailure property in ApplyProperty.
  /// </summary>
  protected internal bool WarnOnReceiptFailure;
  /// <summary>
  /// Enforced by ParseRequest for UserMessages: an undecrypted message then fails with 1240.
  /// Profile 2 turns it on.
  /// </summary>
  private bool requireEncryption;
  /// <summary>
  /// Enforced by ParseRequest for UserMessages: an unsigned message then fails with 1239. Profile 2
  /// turns it on.
  /// </summary>
  private bool requireSignature;
  /// <summary>
  /// Passed to the builder as the username token password type.
  /// </summary>
  private int referenceIdMode;
  private int messageFlags;
  private bool allowWarnings;
  /// <summary>
  /// 0 means nothing read, 1 read, 2 parsed and 3 receipt created. ParseRequest returns early from
  /// 2 on and CreateReceiptWithSecurity from 3 on, so repeated calls do no repeated work.
  /// </summary>
  protected internal int ReceiveState;
  /// <summary>
  /// Parser for incoming messages, created once in the constructor and reset in ReadSoapResponse
  /// and ResetState. Outgoing messages get a new builder from BuildSoapRequest instead.
  /// </summary>
  protected internal WsSecurityMessageBuilder SoapMessage;
  /// <summary>
  /// Holds a 1201 error from the first header parse in ReadSoapResponse. ParseRequest parses the
  /// header again after the security header is processed and then clears it.
  /// </summary>
  protected internal EngineException PendingError;
  /// <summary>
  /// Token format passed to the outgoing builder. Profile 2 sets it to 1 and ResetState sets it to
  /// 0.
  /// </summary>
  private int signingTokenFormat;
  private int encryptionTokenFormat;
  private bool verifySignerCertChain;
  /// <summary>
  /// Timestamp lifetime passed to the builder. Set through the TTL property, and signTimestamp
  /// through signTTL.
  /// </summary>
  private int timestampTtl;
  private bool signTimestamp;
  private bool enableSendingSoap;
  /// <summary>
  /// When true, RaiseLog forwards data as hex to WriteLogLine, and ReportTransportStatus suppresses
  /// the transport even without a log directory.
  /// </summary>
  private bool writeLogToEvent;

  /// <summary>
  /// Written in brackets in front of every message LogMessage passes to WriteLogLine.
  /// </summary>
  private string componentName = "";
  /// <summary>
  /// Directory for stored originals named "&lt;MessageId&gt;.msg". Empty disables storing, loading
  /// and deleting them.
  /// </summary>
  private string asyncReceiptInfoDir = "";
  /// <summary>
  /// When set, ProcessPayloadParts writes received payloads to files in this directory instead of
  /// memory, unless a part has its own alternate stream.
  /// </summary>
  private string tempDataDir = "";
  /// <summary>
  /// When false, compression mode 1 leaves XML payloads uncompressed and gzips only the others.
  /// </summary>
  private bool compressXmlPayloads = true;
  private string encryptionAlgorithm = "AES128GCM";
  private string keyEncryptionAlgorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
  private string rsaHashAlgorithm = "SHA256";
  private string referenceHashAlgorithm = "SHA256";
  private string mgf1HashAlgorithm = "SHA256";
  private string oaepParams = "";
  /// <summary>
  /// Text after "@" in generated message ids and content ids.
  /// </summary>
  private string idRight = "nsoftware";
  private string soapPrefix = "soapenv";
  private string ebPrefix = "eb3";
  /// <summary>
  /// Current UserMessage id. It is set from a parsed message, from SetMessageId, or generated by
  /// BuildUserMessage or TryAddTransactionId when empty.
  /// </summary>
  protected internal string MessageId = "";
  protected internal string UserMessageId = "";
  protected internal string Timestamp = "";
  protected internal string RefToMessageId = "";
  /// <summary>
  /// Id and timestamp of a pull request signal, either generated when one is sent or read from a
  /// received one. The pull fields below are both the outgoing request content and the values
  /// parsed from an incoming PullRequest.
  /// </summary>
  protected internal string PullMessageId = "";
  protected internal string PullTimestamp = "";
  protected internal string PullRefToMessageId = "";
  protected internal string PullConversationId = "";
  protected internal string PullAgreementRef = "";
  protected internal string PullService = "";
  protected internal string PullServiceType = "";
  protected internal string PullAction = "";
  /// <summary>
  /// Ids of the receipt and error signals, generated when sent or read from a received message.
  /// ResetReceiveState clears them before each header parse.
  /// </summary>
  protected internal string ReceiptMessageId = "";
  protected internal string ReceiptTimestamp = "";
  protected internal string ErrorMessageId = "";
  protected internal string ErrorTimestamp = "";
  /// <summary>
  /// The sent message that an incoming receipt is checked against. ValidateReceipt can reload it
  /// from AsyncReceiptInfoDir when it or OriginalMessageId is empty.
  /// </summary>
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
  /// <summary>
  /// Outgoing MessageProperties, and the parsed ones after receiving. Each entry is a NamedProperty
  /// whose prefix holds the type attribute.
  /// </summary>
  protected internal ObjectList MessageProperties = new ObjectList();
  /// <summary>
  /// Payload descriptors as MimeAttachment2 objects. Dirty parts are sent by BuildUserMessage, and
  /// parts parsed from a received PayloadInfo are marked clean.
  /// </summary>
  protected internal ObjectList PartInfos = new ObjectList();
  /// <summary>
  /// Pending ebMS errors. Local failures are added by AddProcessingError, and received errors by
  /// ParseSignalMessage already disabled. RemoveNonReportableErrors drops disabled ones before an
  /// error signal is written.
  /// </summary>
  protected internal ObjectList Errors = new ObjectList();
  /// <summary>
  /// Code holds the receipt XML and Qualifier the message id it answers. ProcessPayloadParts builds
  /// an automatic receipt only while this is null or empty.
  /// </summary>
  protected internal IdentifierPair ReceiptMessage = new IdentifierPair();
  /// <summary>
  /// The receipt found in the most recently parsed Receipt element, set by BuildReceiptSignal.
  /// ParseSignalMessage then sets its Qualifier to the signal's RefToMessageId.
  /// </summary>
  protected internal IdentifierPair SignalResponse = new IdentifierPair();
  private string signatureHashAlgorithm = "SHA256";
  /// <summary>
  /// When non-empty, the list is given to the outgoing builder as encryption certificates and marks
  /// every outgoing attachment as verified. The getter returns the live list, so callers fill it in
  /// place.
  /// </summary>
  private ObjectList extraCertificates = new ObjectList();
  private bool closeStreamAfterProcessing = true;
  private string logOptions = "all";
  private int logLevel = 1;
  /// <summary>
  /// Returned by GetDataBytes. ResetState sets it back to the empty array.
  /// </summary>
  private byte[] dataBytes = ProcessorBase.EmptyBytes;
  /// <summary>
  /// Header lines of the incoming message. GetTextData serialises them so ReadSoapResponse can
  /// parse the MIME content type. ClearUserMessage empties them.
  /// </summary>
  protected internal ObjectList TextData = new ObjectList();
  /// <summary>
  /// Read and written through the BufferRequest property.
  /// </summary>
  protected internal bool BufferRequest = true;
  /// <summary>
  /// Passed to SetMimeRootId on SoapMessage and the builders, and also to attachment Initialize
  /// calls and compression buffers. ResetState clears it.
  /// </summary>
  protected internal string TempPath = "";
  /// <summary>
  /// With a non-empty thumbprint, BuildSoapRequest adds a username token whose value is the
  /// thumbprint and whose password is this subject.
  /// </summary>
  private string certificateSubject = "";
  private string certificateThumbprint = "";
  private bool useNonce = true;
  /// <summary>
  /// Name of the PartProperties entry holding a payload's file name. Empty means no file name
  /// property is written on send or recognised on receive.
  /// </summary>
  private string filenameProperty = "";
  private bool attachXmlFiles = true;
  /// <summary>
  /// Settings passed straight to the outgoing builder. TransformReceipt instead controls whether
  /// receipts use exclusive canonical XML or raw source text.
  /// </summary>
  private bool buildInclusiveNamespaces = true;
  private bool transformReceipt = true;
  private bool normalizeIssuerSubject = true;
  private bool forceSigningCert = true;
  /// <summary>
  /// Controls whether attachment names are quoted in outgoing MIME headers.
  /// </summary>
  private bool quoteFilename = true;
  /// <summary>
  /// XPaths of extra headers to sign when sending. After parsing, ParseRequest replaces them with
  /// the signed header paths found in the incoming message.
  /// </summary>
  private ObjectList wsseHeaderPayloadNodes = new ObjectList();
  /// <summary>
  /// Passed to the builder as its transfer chunk size and to every outgoing attachment as its
  /// transfer encoding. Defaults to 4.
  /// </summary>
  private int contentTransferEncoding = 4;
  /// <summary>
  /// CA certificates given to SoapMessage for signer chain checks. The SignerCACert property
  /// appends with a "+" prefix and replaces the list otherwise.
  /// </summary>
  private ObjectList signerCaCertificates = new ObjectList();
  /// <summary>
  /// Config strings such as "DebugSymmetricKey=..." replayed on SoapMessage by ReadSoapResponse
  /// before each read. ResetState clears them.
  /// </summary>
  private ObjectList debugOptions = new ObjectList();

  /// <summary>
  /// The log target is created first because the SOAP message takes it as its debug log. The
  /// constructor then applies the HTTP defaults, profile 0 and the default prefixes.
  /// </summary>
  public EbmsEdiComponent(string name, object owner, object context) : base(owner, context) {
    componentName = name;
    Transport = new LogFileTarget(this);
    SoapMessage = new WsSecurityMessageBuilder(this, context);
    SoapMessage.SetDebugLog(Transport);
    SetHttpVersion(DefaultHttpVersion);
    SetUserAgent("IPWorks EDI " + name + " Component - www.nsoftware.com");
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
    return wsseHeaderPayloadNodes.Size();
  }

  /// <summary>
  /// Resizes the list. Entries must exist before SetWsseHeaderPayloadNode can fill them, because
  /// out-of-range writes are ignored.
  /// </summary>
  public void SetWsseHeaderPayloadNodesCount(int value) {
    wsseHeaderPayloadNodes.SetSize(value);
  }

  /// <summary>
  /// An out-of-range index returns an empty string instead of throwing, so BuildSoapRequest can
  /// loop up to the count without extra checks.
  /// </summary>
  public string GetWsseHeaderPayloadNode(int index) {
    if (index >= 0 && index < wsseHeaderPayloadNodes.Size()) {
      return (string)wsseHeaderPayloadNodes.Get(index);
    }
    return "";
  }

  /// <summary>
  /// A write to an index outside the current size is silently ignored.
  /// </summary>
  public void SetWsseHeaderPayloadNode(int index, string value) {
    if (index >= 0 && index < wsseHeaderPayloadNodes.Size()) {
      wsseHeaderPayloadNodes.SetAt(value, index);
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

  /// <summary>
  /// The filter is also forwarded to SoapMessage, so its debug output follows the same options.
  /// ApplyProperty lower-cases the value first.
  /// </summary>
  public void SetLogOptions(string value) {
    logOptions = value;
    if (SoapMessage != null) {
      SoapMessage.SetDebugFilter(value);
    }
  }

  /// <summary>
  /// The transport's file name template. UpdateMessageId and UpdateLogForFromParty search it for
  /// "%messageid%" and "%as4from%".
  /// </summary>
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
    ElementTree tree = new ElementTree(null, GetSyncRoot());
    tree.SetIgnorePrefixes(true);
    tree.SetInputData(OriginalSoapMessage);
    // When the envelope has no UserMessage MessageId, OriginalMessageId keeps its earlier value,
    // which ValidateReceipt then compares with the receipt.
    if (tree.Exists("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId")) {
      tree.SetXPath("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId");
      SetOriginalMessageId(tree.GetXText());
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
    // Profile 0 only records the number. Settings changed by an earlier profile stay in place
    // until ResetState or explicit setters change them.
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
    // Profile 2 differs from profile 1 by requiring signing and encryption and using token format
    // 1 for both. It leaves detectDuplicates unchanged.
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

  /// <summary>
  /// Marking the id as assigned makes BuildUserMessage send it unchanged instead of generating a
  /// new one.
  /// </summary>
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
      // An unrecognised name throws 601 and leaves the previous algorithm in place.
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

  /// <summary>
  /// The slice is copied first, so later changes to the caller's array do not affect the queued
  /// input.
  /// </summary>
  public void SetDataRange(byte[] data, int offset, int length) {
    SetData(StringUtil.CopyRange(data, offset, length));
  }

  /// <summary>
  /// A null or empty array clears the input, so no stream is left over from a previous message.
  /// </summary>
  public void SetData(byte[] data) {
    InputStream = null;
    data = data != null ? data : ProcessorBase.EmptyBytes;
    if (data.Length != 0) {
      InputStream = new MemoryReadStream(data);
    }
  }

  /// <summary>
  /// TextData holds header lines. Reading joins them into header text, and setting parses header
  /// text back into the list.
  /// </summary>
  public string GetTextData() {
    return HeaderEncoder2.BuildHeaders(TextData);
  }

  public void SetTextData(string value) {
    HeaderEncoder2.ParseHeaders(TextData, value);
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
    if (StringUtil.EqualsIgnoreCase(value, "RSA-v1.5")) {
      value = "http://www.w3.org/2001/04/xmlenc#rsa-1_5";
    }
    else if (StringUtil.EqualsIgnoreCase(value, "RSA-OAEP")) {
      value = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
    }
    else if (StringUtil.EqualsIgnoreCase(value, "RSA-OAEP-XMLENC11")) {
      value = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
    }
    keyEncryptionAlgorithm = value;
  }

  /// <summary>
  /// Delegates to ResetState, which also runs the base class reset.
  /// </summary>
  public override void Reset() {
    ResetState();
  }

  /// <summary>
  /// No security path is given, so BuildReceipt looks for a Security header in the original
  /// envelope itself.
  /// </summary>
  public void CreateReceipt(string refToMessageId, string originalMessage) {
    CreateReceiptWithSecurity(refToMessageId, originalMessage, "");
  }

  /// <summary>
  /// securityPath is an XPath to the Security header of the original. ProcessPayloadParts passes
  /// the paths recorded while parsing, and an empty string lets BuildReceipt search the envelope.
  /// </summary>
  public void CreateReceiptWithSecurity(string refToMessageId, string originalMessage, string securityPath) {
    // A receipt built earlier, manually or by ProcessPayloadParts, stays in ReceiptMessage, and a
    // second call only logs at debug level.
    if (ReceiveState >= 3) {
      LogMessage(2, "The receipt is already created and will not be re-created.");
      return;
    }
    LogMessage(1, "Creating receipt.");
    BuildReceipt(refToMessageId, originalMessage, securityPath);
    ReceiveState = 3;
    LogMessage(1, "Finished creating receipt.");
  }

  /// <summary>
  /// Checks an incoming receipt against the original message and deletes the stored original when
  /// they match. Code is the receipt XML and Qualifier the RefToMessageId it answers. Each failure
  /// adds an EBMS:0302 error via code 1214 and throws 1214.
  /// </summary>
  protected internal void ValidateReceipt(IdentifierPair receipt) {
    // A receipt without XML is accepted without any check.
    if (StringUtil.IsNullOrEmpty(receipt.GetCode())) {
      return;
    }
    if (StringUtil.IsNullOrEmpty(receipt.GetQualifier())) {
      AddProcessingError(1214);
      throw new EngineException(1214, "RefToMessageId of the receipt is empty.");
    }
    if (StringUtil.IsNullOrEmpty(OriginalMessageId) || StringUtil.IsNullOrEmpty(OriginalSoapMessage)) {
      // The original is recovered from the "<RefToMessageId>.msg" file that SaveReceiptInfo wrote
      // when the message was sent. It is used only when one of the two original values is not
      // already set.
      if (!StringUtil.IsNullOrEmpty(asyncReceiptInfoDir)) {
        string receiptRef = receipt.GetQualifier();
        if (!StringUtil.IsNullOrEmpty(receiptRef)) {
          OriginalSoapMessage = LoadOriginalMessage(receiptRef);
          if (StringUtil.IsNullOrEmpty(OriginalSoapMessage)) {
            LogMessage(0, "Original message was not found in the AsyncReceiptInfoDir: " + GetAsyncReceiptInfoDir());
            AddProcessingError(1214);
            throw new EngineException(1214, "Original message was not found in the AsyncReceiptInfoDir.");
          }
          // The stored text is parsed in a separate tree with prefixes ignored, and MessageId is
          // looked up in the ebMS namespace under the UserMessage.
          ElementTree storedTree = new ElementTree(null, new object());
          storedTree.SetIgnorePrefixes(true);
          storedTree.SetInputData(OriginalSoapMessage);
          string userMessagePath = "/Envelope/Header/Messaging/UserMessage";
          if (storedTree.Exists(userMessagePath)) {
            XmlNode userMessageNode = storedTree.SelectNode(userMessagePath);
            OriginalMessageId = XmlSecurityUtil.GetUniqueElementText(userMessageNode, "MessageId", EbmsNamespaceUri);
          }
        }
      }
      // This is checked again because the directory may be unset or the stored file may lack a
      // UserMessage MessageId.
      if (StringUtil.IsNullOrEmpty(OriginalMessageId) || StringUtil.IsNullOrEmpty(OriginalSoapMessage)) {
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
    // Both documents are parsed with prefixes ignored, so the path lookups below match whatever
    // prefixes each side used.
    ElementTree receiptTree = new ElementTree(this, syncRoot);
    receiptTree.SetIgnorePrefixes(true);
    receiptTree.SetInputData(receipt.GetCode());
    ElementTree originalTree = new ElementTree(this, syncRoot);
    originalTree.SetIgnorePrefixes(true);
    originalTree.SetInputData(OriginalSoapMessage);
    // A NonRepudiationInformation receipt is checked reference by reference against the original
    // signature. Every Reference in the original SignedInfo must appear in the receipt with the
    // same URI and an identical DigestValue text. Receipt parts that match no original reference
    // are ignored.
    if (receiptTree.Exists("/Receipt/NonRepudiationInformation")) {
      XmlNode nrInformation = receiptTree.SelectNode("/Receipt/NonRepudiationInformation");
      XmlNode signedInfo = originalTree.SelectNode("/Envelope/Header/Security/Signature/SignedInfo");
      // A signed receipt can only be checked against a signed original, because the digests come
      // from the original's SignedInfo.
      if (signedInfo == null) {
        AddProcessingError(1214);
        throw new EngineException(1214, "The original message was not signed, but the receipt is signed.");
      }
      // Only Reference children of SignedInfo are checked. Siblings such as the canonicalization
      // and signature method elements are skipped.
      for (int i = 0; i < signedInfo.GetChildCount(); i++) {
        XmlNode reference = signedInfo.GetChild(i);
        if (reference.IsNamed("Reference")) {
          string uri = GetAttributeValue(reference, "URI", true);
          bool found = false;
          for (int j = 0; j < nrInformation.GetChildCount(); j++) {
            XmlNode partInformation = nrInformation.GetChild(j);
            if (partInformation.IsNamed("MessagePartNRInformation")) {
              XmlNode partReference = GetChildElement(partInformation, "Reference", true);
              string partUri = GetAttributeValue(partReference, "URI", true);
              // URIs are compared exactly. If several receipt parts share a URI, each is checked,
              // and any digest mismatch fails.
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
      XmlNode userMessage = GetChildElement(originalTree.SelectNode("/Envelope/Header/Messaging"), "UserMessage", true);
      string receiptXml = XmlSecurityUtil.TransformXmlEnvelope(receipt.GetCode(), "/Receipt/UserMessage", "http://www.w3.org/2001/10/xml-exc-c14n#", "");
      // GetSourceText returns the original's element text as received, so the first comparison
      // succeeds only when the peer echoed the UserMessage unchanged apart from canonicalisation.
      string originalXml = originalTree.GetSourceText(userMessage.StartOffset, userMessage.EndOffset);
      if (!receiptXml.Equals(originalXml) && !receiptXml.Equals(originalXml.Replace(CrLf, "\n"))) {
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

  /// <summary>
  /// Each branch handles one named setting. A query returns the current value as text, and
  /// otherwise the value is applied and "" is returned. Booleans are returned through .NET
  /// ToString, so as "True" or "False". Unrecognised names fall through to the base class.
  /// </summary>
  protected internal override string ApplyProperty(ConfigItem option) {
    if (option.Is("BufferRequest")) {
      if (option.IsQuery()) {
        return BufferRequest.ToString() ?? "";
      }
      BufferRequest = option.GetBool();
    }
    else if (option.Is("UseStatusCodeOnly")) {
      if (option.IsQuery()) {
        return UseStatusCodeOnly.ToString() ?? "";
      }
      UseStatusCodeOnly = option.GetBool();
    }
    else if (option.Is("WarnOnReceiptFailure")) {
      if (option.IsQuery()) {
        return WarnOnReceiptFailure.ToString() ?? "";
      }
      WarnOnReceiptFailure = option.GetBool();
    }
    else if (option.Is("TempPath")) {
      if (option.IsQuery()) {
        return TempPath ?? "";
      }
      TempPath = option.GetValue();
    }
    else if (option.Is("LogOptions")) {
      if (option.IsQuery()) {
        return GetLogOptions();
      }
      // The options are lower-cased before storage, so a query returns the lower-case form.
      SetLogOptions(option.GetValue().ToLower(System.Globalization.CultureInfo.InvariantCulture));
    }
    else if (option.Is("PullMessageId")) {
      if (option.IsQuery()) {
        return GetPullMessageId();
      }
    }
    else if (option.Is("CompressXmlPayloads")) {
      if (option.IsQuery()) {
        return GetCompressXmlPayloads().ToString() ?? "";
      }
      SetCompressXmlPayloads(option.GetBool());
    }
    else if (option.Is("DetectDuplicates")) {
      if (option.IsQuery()) {
        return detectDuplicates.ToString() ?? "";
      }
      detectDuplicates = option.GetBool();
    }
    else if (option.Is("CloseStreamAfterProcessing")) {
      if (option.IsQuery()) {
        return closeStreamAfterProcessing.ToString() ?? "";
      }
      closeStreamAfterProcessing = option.GetBool();
    }
    else if (option.Is("IdRight")) {
      if (option.IsQuery()) {
        return idRight ?? "";
      }
      idRight = option.GetValue();
    }
    else if (option.Is("LogLevel")) {
      if (option.IsQuery()) {
        return string.Concat(logLevel) ?? "";
      }
      // Goes through SetLogLevel, so values outside 0 to 2 throw 1223 and SoapMessage's debug
      // level follows.
      SetLogLevel(option.GetInt());
    }
    else if (option.Is("RequireEncryption")) {
      if (option.IsQuery()) {
        return requireEncryption.ToString() ?? "";
      }
      SetRequireEncryption(option.GetBool());
    }
    else if (option.Is("RequireSignature")) {
      if (option.IsQuery()) {
        return requireSignature.ToString() ?? "";
      }
      SetRequireSignature(option.GetBool());
    }
    else if (option.Is("UseNonce")) {
      if (option.IsQuery()) {
        return useNonce.ToString() ?? "";
      }
      SetUseNonce(option.GetBool());
    }
    else if (option.Is("FilenameProperty")) {
      if (option.IsQuery()) {
        return filenameProperty ?? "";
      }
      filenameProperty = option.GetValue();
    }
    else if (option.Is("MessageType")) {
      if (option.IsQuery()) {
        return string.Concat(messageFlags) ?? "";
      }
    }
    else if (option.Is("AttachXMLFiles")) {
      if (option.IsQuery()) {
        return GetAttachXmlFiles().ToString() ?? "";
      }
      SetAttachXmlFiles(option.GetBool());
    }
    else if (option.Is("AllowWarnings")) {
      if (option.IsQuery()) {
        return GetAllowWarnings().ToString() ?? "";
      }
      SetAllowWarnings(option.GetBool());
    }
    else if (option.Is("FromIdCount")) {
      if (option.IsQuery()) {
        return string.Concat(GetFromParty().GetPartyIdCount()) ?? "";
      }
      GetFromParty().RemovePartyId(option.GetInt());
    }
    else if (option.Is("FromId")) {
      // Indexed options carry their index in the option itself. For example, a FromId option with
      // index 1 reads or writes the second party id of FromParty.
      int index = option.GetIndex();
      if (option.IsQuery()) {
        return GetFromParty().GetPartyIdAt(index) ?? "";
      }
      GetFromParty().SetPartyIdAt(index, option.GetValue());
    }
    else if (option.Is("FromIdType")) {
      int index = option.GetIndex();
      if (option.IsQuery()) {
        return GetFromParty().GetPartyTypeAt(index) ?? "";
      }
      GetFromParty().SetPartyTypeAt(index, option.GetValue());
    }
    else if (option.Is("ToIdCount")) {
      if (option.IsQuery()) {
        return string.Concat(GetToParty().GetPartyIdCount()) ?? "";
      }
      GetToParty().RemovePartyId(option.GetInt());
    }
    else if (option.Is("ToId")) {
      int index = option.GetIndex();
      if (option.IsQuery()) {
        return GetToParty().GetPartyIdAt(index) ?? "";
      }
      GetToParty().SetPartyIdAt(index, option.GetValue());
    }
    else if (option.Is("ToIdType")) {
      int index = option.GetIndex();
      if (option.IsQuery()) {
        return GetToParty().GetPartyTypeAt(index) ?? "";
      }
      GetToParty().SetPartyTypeAt(index, option.GetValue());
    }
    else if (option.Is("agreementRefPMode")) {
      if (option.IsQuery()) {
        return GetAgreementRefPmode() ?? "";
      }
      SetAgreementRefPmode(option.GetValue());
    }
    else if (option.Is("agreementRefType")) {
      if (option.IsQuery()) {
        return GetAgreementRefType() ?? "";
      }
      SetAgreementRefType(option.GetValue());
    }
    else if (option.Is("RSAHashAlgorithm") || option.Is("OAEPRSAHashAlgorithm")) {
      if (option.IsQuery()) {
        return GetRsaHashAlgorithm() ?? "";
      }
      SetRsaHashAlgorithm(option.GetValue());
    }
    else if (option.Is("MGF1HashAlgorithm") || option.Is("OAEPMGF1HashAlgorithm")) {
      if (option.IsQuery()) {
        return GetMgf1HashAlgorithm() ?? "";
      }
      SetMgf1HashAlgorithm(option.GetValue());
    }
    else if (option.Is("OAEPParams")) {
      if (option.IsQuery()) {
        return GetOaepParams() ?? "";
      }
      SetOaepParams(option.GetValue());
    }
    else if (option.Is("SigningSecurityTokenFormat")) {
      if (option.IsQuery()) {
        return string.Concat(GetSigningTokenFormat()) ?? "";
      }
      SetSigningTokenFormat(option.GetInt());
    }
    else if (option.Is("EncryptionSecurityTokenFormat")) {
      if (option.IsQuery()) {
        return string.Concat(GetEncryptionTokenFormat()) ?? "";
      }
      SetEncryptionTokenFormat(option.GetInt());
    }
    else if (option.Is("BuildInclusiveNamespaces")) {
      if (option.IsQuery()) {
        return GetBuildInclusiveNamespaces().ToString() ?? "";
      }
      SetBuildInclusiveNamespaces(option.GetBool());
    }
    else if (option.Is("TransformReceipt")) {
      if (option.IsQuery()) {
        return GetTransformReceipt().ToString() ?? "";
      }
      SetTransformReceipt(option.GetBool());
    }
    else if (option.Is("EBPrefix")) {
      if (option.IsQuery()) {
        return GetEbPrefix() ?? "";
      }
      SetEbPrefix(option.GetValue());
    }
    else if (option.Is("SOAPPrefix")) {
      if (option.IsQuery()) {
        return GetSoapPrefix() ?? "";
      }
      SetSoapPrefix(option.GetValue());
    }
    else if (option.Is("normalizeIssuerSubject")) {
      if (option.IsQuery()) {
        return GetNormalizeIssuerSubject().ToString() ?? "";
      }
      SetNormalizeIssuerSubject(option.GetBool());
    }
    else if (option.Is("EDIDataPartId")) {
      // When PartInfos yields null for the index, both query and set do nothing and "" is
      // returned.
      int index = option.GetIndex();
      MimeAttachment2 part = (MimeAttachment2)PartInfos.Get(index);
      if (part != null) {
        if (option.IsQuery()) {
          return part.GetContentId();
        }
        part.SetContentId(option.GetValue());
      }
    }
    else if (option.Is("ForceSigningCert")) {
      if (option.IsQuery()) {
        return GetForceSigningCert().ToString() ?? "";
      }
      SetForceSigningCert(option.GetBool());
    }
    else if (option.Is("ReferenceHashAlgorithm")) {
      if (option.IsQuery()) {
        return GetReferenceHashAlgorithm() ?? "";
      }
      SetReferenceHashAlgorithm(option.GetValue());
    }
    else if (option.Is("KeyEncryptionAlgorithm")) {
      if (option.IsQuery()) {
        return GetKeyEncryptionAlgorithm() ?? "";
      }
      SetKeyEncryptionAlgorithm(option.GetValue());
    }
    else if (option.Is("QuoteFilename")) {
      if (option.IsQuery()) {
        return GetQuoteFilename().ToString() ?? "";
      }
      SetQuoteFilename(option.GetBool());
    }
    else if (option.Is("WsseHeaderPayloadNodesCount")) {
      if (option.IsQuery()) {
        return string.Concat(GetWsseHeaderPayloadNodesCount()) ?? "";
      }
      SetWsseHeaderPayloadNodesCount(option.GetInt());
    }
    else if (option.Is("WsseHeaderPayloadNode")) {
      int index = option.GetIndex();
      if (option.IsQuery()) {
        return GetWsseHeaderPayloadNode(index) ?? "";
      }
      SetWsseHeaderPayloadNode(index, option.GetValue());
    }
    else if (option.Is("PullRefToMessageId")) {
      if (option.IsQuery()) {
        return GetPullRefToMessageId() ?? "";
      }
      SetPullRefToMessageId(option.GetValue());
    }
    else if (option.Is("PullConversationId")) {
      if (option.IsQuery()) {
        return GetPullConversationId() ?? "";
      }
      SetPullConversationId(option.GetValue());
    }
    else if (option.Is("PullAgreementRef")) {
      if (option.IsQuery()) {
        return GetPullAgreementRef() ?? "";
      }
      SetPullAgreementRef(option.GetValue());
    }
    else if (option.Is("PullService")) {
      if (option.IsQuery()) {
        return GetPullService() ?? "";
      }
      SetPullService(option.GetValue());
    }
    else if (option.Is("PullServiceType")) {
      if (option.IsQuery()) {
        return GetPullServiceType() ?? "";
      }
      SetPullServiceType(option.GetValue());
    }
    else if (option.Is("PullAction")) {
      if (option.IsQuery()) {
        return GetPullAction() ?? "";
      }
      SetPullAction(option.GetValue());
    }
    else if (option.Is("ContentTransferEncoding")) {
      if (option.IsQuery()) {
        return string.Concat(GetContentTransferEncoding()) ?? "";
      }
      SetContentTransferEncoding(option.GetInt());
    }
    else if (option.Is("SignerCACert")) {
      // The CA list cannot be read back. A query returns an empty string.
      if (option.IsQuery()) {
        return "";
      }
      string certificate = option.GetValue();
      // A "+" prefix appends a CA certificate. Any other value replaces the whole list with that
      // certificate.
      if (certificate.StartsWith("+", StringComparison.Ordinal))
      {
        signerCaCertificates.Add(StringUtil.Substring(certificate, 1));
      }
      else
      {
        signerCaCertificates.Clear();
        signerCaCertificates.Add(certificate);
      }
    }
    else if (option.Is("VerifySignerCertChain")) {
      if (option.IsQuery()) {
        return verifySignerCertChain.ToString() ?? "";
      }
      verifySignerCertChain = option.GetBool();
    }
    else if (option.Is("TTL")) {
      if (option.IsQuery()) {
        return string.Concat(timestampTtl) ?? "";
      }
      timestampTtl = option.GetInt();
    }
    else if (option.Is("signTTL")) {
      if (option.IsQuery()) {
        return signTimestamp.ToString() ?? "";
      }
      signTimestamp = option.GetBool();
    }
    else if (option.Is("DebugSymmetricKey"))
    {
      debugOptions.Add("DebugSymmetricKey=" + option.GetValue());
    }
    else if (option.Is("EnableSendingSoap")) {
      if (option.IsQuery()) {
        return enableSendingSoap.ToString() ?? "";
      }
      enableSendingSoap = option.GetBool();
    }
    else if (option.Is("FireEDILogInEvent") || option.Is("WriteLogFilesToEvent")) {
      if (option.IsQuery()) {
        return writeLogToEvent.ToString() ?? "";
      }
      writeLogToEvent = option.GetBool();
    }
    else {
      return base.ApplyProperty(option);
    }
    return "";
  }

  /// <summary>
  /// Logs the message at error level and throws 1220, which AddProcessingError maps to EBMS:0303
  /// DecompressionFailure.
  /// </summary>
  private void ThrowBadGzip() {
    string message = "Bad GZIP format.";
    LogMessage(0, message);
    throw new EngineException(1220, message);
  }

  /// <summary>
  /// Final receive stage, run by ParseRequest after it sets ReceiveState to 2. It writes each
  /// received payload to a caller stream, a TempDataDir file or memory, records duplicate ids,
  /// builds the automatic receipt and logs the collected errors. Subclasses may override it.
  /// </summary>
  protected internal virtual void ProcessPayloadParts() {
    // Payloads are copied out only when this parse actually found a UserMessage. Signal-only
    // messages skip the loop, but still go through duplicate tracking below.
    for (int i = 0; userMessageReceived && i < PartInfos.Size(); i++) {
      MimeAttachment2 part = (MimeAttachment2)PartInfos.Get(i);
      // Copying content into the part marks it dirty. The earlier flag is restored afterwards so
      // received parts are not treated as outgoing payloads by BuildUserMessage.
      bool wasDirty = part.IsDirty();
      bool ownsOutput = false;
      StreamHelper output = part.GetAlternateContent();
      try {
        // Target choice: a caller-supplied alternate stream wins, then a file in TempDataDir, then
        // memory. Only streams opened here are closed in the finally block.
        if (output == null && !StringUtil.IsNullOrEmpty(GetTempDataDir()))
        {
          // The directory is created on demand, and the part's file name is resolved inside it
          // with "edi.data" passed as the default name.
          FilePath directory = new FilePath(tempDataDir);
          directory.MakeDirectories();
          string path = As2ReceiverControl.ResolveFilePath(tempDataDir, part.GetFileName(), "edi.data");
          // The output path is stored in the part's ContentTypeHeader, the same field
          // BuildUserMessage reads as a payload file path.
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
        if (StringUtil.IsNullOrEmpty(contentId) || contentId.StartsWith("#", StringComparison.Ordinal)) {
          // The body bytes are written whole, without the gzip handling that attachments get.
          byte[] body = SoapMessage.GetBodyBytes();
          output.Write(body);
        }
        else if (contentId.StartsWith("cid:", StringComparison.Ordinal)) {
          // The stored buffer is rewound so reading starts at its first byte, even if it was read
          // before.
          TempBackedBuffer buffer = SoapMessage.FindPartById(StringUtil.Substring(contentId, 4)).GetContentBuffer();
          buffer.Rewind();
          StreamHelper input = buffer.OpenReadStream();
          if (!StringUtil.IsNullOrEmpty(part.GetContentBase())) {
            // Only gzip is accepted as CompressionType, and a compressed part must also declare
            // its MimeType property (stored in ContentLocation by ParseUserMessage).
            if (StringUtil.EqualsIgnoreCase(part.GetContentBase(), "application/gzip")) {
              if (StringUtil.IsNullOrEmpty(part.GetContentLocation())) {
                throw new EngineException(1245, "MIME type of the payload is required.");
              }
              try {
                GzipStream gzip = new GzipStream(input);
                // The gzip wrapper replaces the raw input, so the copy loop below reads
                // decompressed bytes.
                gzip.SetFileName("");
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
          // Data is copied in 4096-byte chunks until a read returns zero or less.
          byte[] chunk = new byte[4096];
          while (true) {
            int read = 0;
            try {
              read = input.Read(chunk);
            }
            catch (EngineException readError) {
              // Read errors with codes 101 and 102 from the decompressing stream are reported as
              // bad gzip (code 1220). Other read errors propagate unchanged.
              if (readError.GetCode() == 102 || readError.GetCode() == 101) {
                ThrowBadGzip();
              }
              else {
                throw readError;
              }
            }
            if (read <= 0) {
              break;
            }
            output.Write(chunk, 0, read);
          }
        }
        else {
          throw new EngineException(1204, "Invalid part href: " + contentId);
        }
        // Only memory output is copied into the part. File and caller streams already hold the
        // data.
        if (inMemory) {
          part.SetBytes(((MemoryOutputStream)output).ToArray());
        }
        part.SetDirty(wasDirty);
      }
      catch (System.IO.IOException writeError) {
        LogMessage(0, "Error writing to stream: " + EngineException.GetMessage(writeError));
        throw new EngineException(774, "Error writing to stream: " + EngineException.GetMessage(writeError));
      }
      finally {
        // Caller-supplied alternate streams are left open for the caller to close.
        if (ownsOutput && output != null) {
          try {
            output.Close();
          }
          catch (System.IO.IOException closeError) {
            LogMessage(0, "Error closing stream: " + EngineException.GetMessage(closeError));
          }
        }
      }
    }
    // After a successful parse the id files are created, so a later ParseRequest for the same id
    // finds them and logs a duplicate. A creation failure (result other than 0) is only logged.
    if (detectDuplicates) {
      if (!StringUtil.IsNullOrEmpty(MessageId) && CheckDuplicateFile(true, "messageId", SoapMessage.GetRootSoapText()) != 0) {
        LogMessage(0, "Creation of message id file failed for: " + MessageId);
      }
      if (!StringUtil.IsNullOrEmpty(PullMessageId) && CheckDuplicateFile(true, "pullMessageId", SoapMessage.GetRootSoapText()) != 0) {
        LogMessage(0, "Creation of message id file failed for: " + PullMessageId);
      }
      if (!StringUtil.IsNullOrEmpty(ReceiptMessageId) && CheckDuplicateFile(true, "receiptMessageId", SoapMessage.GetRootSoapText()) != 0) {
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
        // The received SOAP text becomes the original that the receipt answers, and its MessageId
        // becomes the receipt's RefToMessageId.
        string soapText = SoapMessage.GetRootSoapText();
        TextBuffer securityPaths = new TextBuffer();
        SoapMessage.CopySecurityHeaderXpaths(securityPaths);
        CreateReceiptWithSecurity(MessageId, soapText, securityPaths.GetValue());
      }
    }

    // Errors are only logged here. Raising them is left to ThrowOnReceiveErrors.
    for (int i = 0; i < Errors.Size(); i++) {
      LogMessage(0, Errors.Get(i).ToString());
    }
  }

  /// <summary>
  /// Clears only the results of an earlier receive: signal ids, errors, receipts and the
  /// UserMessage flag. Configuration stays, and the UserMessage fields are cleared separately by
  /// ClearUserMessage.
  /// </summary>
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

  /// <summary>
  /// Every error is reported with ReportError code 1213 and logged. The counted texts are joined
  /// with CRLF into one thrown 1213. For example, with refToMessageId "A" and two failures whose
  /// details are "A" and "B", only the first error's text is thrown.
  /// </summary>
  protected internal void ThrowOnReceiveErrors(string refToMessageId) {
    if (Errors != null && Errors.Size() > 0) {
      string message = "";
      for (int i = 0; i < Errors.Size(); i++) {
        ErrorInfo error = (ErrorInfo)Errors.Get(i);
        string text = error.ToString();
        ReportError(1213, text);
        LogMessage(0, "Receive error: " + text);
        // An error counts toward the thrown message when no reference id is given, when the error
        // refers to that id, or when it is the only error. Every error is still reported and
        // logged whether or not it counts.
        if (StringUtil.IsNullOrEmpty(refToMessageId) || refToMessageId.Equals(error.GetDetail()) || Errors.Size() == 1) {
          // With AllowWarnings set, warning-severity errors are reported but do not cause the
          // exception.
          if (!allowWarnings || error.GetSeverity() != SeverityWarning) {
            if (!StringUtil.IsNullOrEmpty(message)) {
              message += CrLf;
            }
            message += text;
          }
        }
      }
      // An empty message means no error counted, so the method returns normally even when Errors
      // is not empty.
      if (!StringUtil.IsNullOrEmpty(message)) {
        throw new EngineException(1213, message);
      }
    }
  }

  /// <summary>
  /// Returns the per-message values and the settings listed here to their defaults, including those
  /// SetProfile changes. The base class and SoapMessage are reset too, and ReceiveState goes back
  /// to 0.
  /// </summary>
  protected internal virtual void ResetState() {
    base.Reset();
    ReceiveState = 0;
    InputStream = null;
    dataBytes = ProcessorBase.EmptyBytes;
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
    SoapXmlWriter writer = new SoapXmlWriter(this, syncRoot);
    // No indentation or line breaks are written, so the serialised header has no whitespace
    // between elements.
    writer.SetIndent("");
    writer.SetNewLine("");
    writer.StartElement(ebPrefix + ":Messaging", EbmsNamespaceUri);
    // A generated identifier becomes the Messaging element's wsu:Id and is registered as a signed
    // header at the end of this method.
    string messagingId = XmlSecurityUtil.GenerateIdentifier();
    writer.WriteAttribute("wsu:Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", messagingId);
    // An empty prefix is restored to "soapenv" before the mustUnderstand attribute is written with
    // it.
    if (StringUtil.IsNullOrEmpty(soapPrefix)) {
      SetSoapPrefix("soapenv");
    }
    // The mustUnderstand attribute and the builder always use SOAP 1.2, whatever the configured
    // prefix.
    int soapVersion = 2;
    string soapNamespace = "http://www.w3.org/2003/05/soap-envelope";
    writer.WriteAttribute(soapPrefix + ":mustUnderstand", soapNamespace, "true");
    // Each call creates a new builder with this component's security, logging and MIME settings.
    // The SoapMessage used for parsing is not touched.
    WsSecurityMessageBuilder builder = new WsSecurityMessageBuilder(this, syncRoot);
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
    // The builder setters take their values from differently named properties: the RSA hash feeds
    // SetDigestAlgorithmName, the reference hash SetReferenceDigestUri, and the MGF1 hash
    // SetSignatureDigestName.
    builder.SetDigestAlgorithmName(GetRsaHashAlgorithm());
    builder.SetReferenceDigestUri(GetReferenceHashAlgorithm());
    builder.SetSignatureDigestName(GetMgf1HashAlgorithm());
    builder.SetOaepParams(GetOaepParams());
    builder.SetEncryptionTokenFormat(GetEncryptionTokenFormat());
    builder.SetSigningTokenFormat(GetSigningTokenFormat());
    builder.SetBuildInclusiveNamespaces(GetBuildInclusiveNamespaces());
    builder.SetNormalizeIssuerSubject(GetNormalizeIssuerSubject());
    builder.SetSignerFallbackEnabled(GetForceSigningCert());
    // Extra certificates replace the builder's encryption certificate list only when at least one
    // is present.
    if (extraCertificates != null && extraCertificates.Size() > 0) {
      builder.SetEncryptionCertificates(extraCertificates);
    }
    // A non-empty thumbprint adds a username token. The thumbprint is the username, the
    // certificate subject the password, and ReferenceIdMode the password type.
    builder.SetIncludeUsernameToken(!StringUtil.IsNullOrEmpty(GetCertificateThumbprint()));
    builder.SetUsernameValue(GetCertificateThumbprint());
    builder.SetUsernamePassword(GetCertificateSubject());
    builder.SetPasswordType(GetReferenceIdMode());
    builder.SetNonceEnabled(GetUseNonce());
    // The configured header XPaths are copied by index, so the count must match the filled
    // entries.
    builder.SetSignedHeaderCount(GetWsseHeaderPayloadNodesCount());
    for (int i = 0; i < GetWsseHeaderPayloadNodesCount(); i++) {
      builder.SetSignedHeaderPath(i, GetWsseHeaderPayloadNode(i));
    }
    // The content transfer encoding setting is what the builder receives as its transfer chunk
    // size.
    builder.SetTransferChunkSize(GetContentTransferEncoding());
    builder.SetTimestampTtl(timestampTtl);
    builder.SetSignTimestamp(signTimestamp);
    builder.SetSoapSendingEnabled(enableSendingSoap);
    // Any exception while writing the UserMessage, including the 1210 validation errors, is logged
    // and rethrown as 1206 with the original message appended.
    if (includeUserMessage) {
      try {
        BuildUserMessage(writer, builder, userRefToMessageId);
      }
      catch (System.Exception ex) {
        string message = "Could not build user message: " + EngineException.GetMessage(ex);
        LogMessage(0, message);
        throw new EngineException(1206, message);
      }
    }
    // A receipt signal gets its own fresh MessageId and timestamp. The UserMessage id is not
    // reused.
    if (!StringUtil.IsNullOrEmpty(receiptXml)) {
      ReceiptMessageId = GenerateMessageId();
      ReceiptTimestamp = GenerateTimestamp();
      WriteSignalMessage(writer, receiptXml, ReceiptMessageId, ReceiptTimestamp, receiptRefToMessageId, false);
    }
    if (includePullRequest) {
      // The pull request element is serialised separately and then embedded as the content of its
      // own SignalMessage. Only non-empty pull fields are written, and the type attribute of
      // Service only when a service is present.
      SoapXmlWriter pullWriter = new SoapXmlWriter(null, new object());
      pullWriter.SetNewLine("");
      pullWriter.SetIndent("");
      MemoryOutputStream pullOutput = new MemoryOutputStream();
      pullWriter.SetOutputStream(pullOutput);
      pullWriter.StartElement(ebPrefix + ":PullRequest", EbmsNamespaceUri);
      if (!StringUtil.IsNullOrEmpty(Mpc)) {
        pullWriter.WriteAttribute("mpc", "", Mpc);
      }
      if (!StringUtil.IsNullOrEmpty(PullRefToMessageId)) {
        pullWriter.StartElement(ebPrefix + ":RefToMessageId", EbmsNamespaceUri);
        pullWriter.WriteText(PullRefToMessageId);
        pullWriter.EndElement();
      }
      if (!StringUtil.IsNullOrEmpty(PullConversationId)) {
        pullWriter.StartElement(ebPrefix + ":ConversationId", EbmsNamespaceUri);
        pullWriter.WriteText(PullConversationId);
        pullWriter.EndElement();
      }
      if (!StringUtil.IsNullOrEmpty(PullAgreementRef)) {
        pullWriter.StartElement(ebPrefix + ":AgreementRef", EbmsNamespaceUri);
        pullWriter.WriteText(PullAgreementRef);
        pullWriter.EndElement();
      }
      if (!StringUtil.IsNullOrEmpty(PullService)) {
        pullWriter.StartElement(ebPrefix + ":Service", EbmsNamespaceUri);
        if (!StringUtil.IsNullOrEmpty(PullServiceType)) {
          pullWriter.WriteAttribute("type", "", PullServiceType);
        }
        pullWriter.WriteText(PullService);
        pullWriter.EndElement();
      }
      if (!StringUtil.IsNullOrEmpty(PullAction)) {
        pullWriter.StartElement(ebPrefix + ":Action", EbmsNamespaceUri);
        pullWriter.WriteText(PullAction);
        pullWriter.EndElement();
      }
      pullWriter.EndElement();
      pullWriter.Flush();
      pullWriter.Close();
      // The pull signal gets its own new id and timestamp, stored in PullMessageId and
      // PullTimestamp.
      PullMessageId = GenerateMessageId();
      PullTimestamp = GenerateTimestamp();
      string pullXml = StringUtil.GetString(pullOutput.ToArray());
      WriteSignalMessage(writer, pullXml, PullMessageId, PullTimestamp, "", false);
    }
    // Errors that were already written or that came from parsing are disabled, so they are dropped
    // here and never echoed back to the peer.
    RemoveNonReportableErrors();
    // An error signal is written only if reportable errors remain after the removal above.
    if (Errors.Size() > 0) {
      ErrorMessageId = GenerateMessageId();
      ErrorTimestamp = GenerateTimestamp();
      // The error signal's RefToMessageId is set only when every error names the same non-empty
      // message. One blank or differing detail clears it. For example, details "A","A" give "A",
      // while "A","B" give an empty value.
      string errorRef = ((ErrorInfo)Errors.Get(0)).GetDetail();
      for (int i = 1; i < Errors.Size(); i++) {
        string detail = ((ErrorInfo)Errors.Get(i)).GetDetail();
        if (StringUtil.IsNullOrEmpty(detail) || !detail.Equals(errorRef)) {
          errorRef = "";
          break;
        }
      }
      // The content is empty and includeErrors is true, so the signal body consists of the Error
      // elements.
      WriteSignalMessage(writer, "", ErrorMessageId, ErrorTimestamp, errorRef, true);
    }
    // The writer is closed before its bytes are taken, so every open element is ended in the
    // header text.
    writer.Close();
    string header = StringUtil.GetString(writer.ToArray());
    builder.AddExtraHeader(header);
    // The Messaging header is registered by its wsu:Id so the builder covers it with the
    // signature.
    builder.AddSignedHeaderId(messagingId);
    return builder;
  }

  /// <summary>
  /// First receive stage. It resets SoapMessage, applies the log and debug settings, takes the MIME
  /// content type from TextData, reads InputStream, then parses the Messaging header and sets
  /// ReceiveState to 1.
  /// </summary>
  protected internal void ReadSoapResponse() {
    SoapMessage.ResetState();
    SoapMessage.SetMimeRootId(TempPath);
    SoapMessage.SetSecurityActor("ebms");
    SoapMessage.SetDebugFilter(GetLogOptions());
    SoapMessage.SetDebugLevel(GetLogLevel());
    // Debug options are replayed on SoapMessage because ResetState above starts it fresh.
    if (debugOptions.Size() > 0) {
      for (int i = 0; i < debugOptions.Size(); i++) {
        string option = debugOptions.Get(i).ToString();
        SoapMessage.Config(option);
      }
    }
    SoapMessage.ParseMimeContentType(GetTextData());
    SoapMessage.SetSourceStream(InputStream);
    LogMessage(2, "Csoapsa: Starting to read message.");
    try {
      SoapMessage.ReadIncomingParts();
    }
    catch (System.Exception ex) {
      // An owned stream is closed before deciding whether the failure is fatal, so it is released
      // in both cases.
      if (ownsInputStream && InputStream != null) {
        try {
          InputStream.Close();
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
        invalid = SoapMessage.GetRootSoapText().Length > 0 && !StringUtil.EqualsIgnoreCase(SoapMessage.GetRootSoapText(), "200 OK");
      }
      if (invalid) {
        LogMessage(0, "Invalid eb message (Unexpected data). " + EngineException.GetMessage(ex));
        AddProcessingError(1201);
        throw new EngineException(1201, "Invalid eb message (Unexpected data). " + EngineException.GetMessage(ex));
      }
    }
    // A 1201 error from the header parse is deferred. The state still advances so ParseRequest can
    // process the security header first, which may decrypt the header, and then parse again.
    // Duplicate-element errors 1246 and 1247 are turned into 1201 but thrown at once.
    try {
      ParseMessagingHeader();
      // ChunkModeSmall has the value 1, the "read" state.
      ReceiveState = ChunkModeSmall;
    }
    catch (EngineException error) {
      if (error.GetCode() == 1201) {
        ReceiveState = ChunkModeSmall;
        PendingError = error;
      }
      else {
        if (error.GetCode() == 1246 || error.GetCode() == 1247) {
          throw new EngineException(1201, error.GetDescription());
        }
        throw error;
      }
    }
  }

  /// <summary>
  /// Reads the Messaging header and dispatches each UserMessage and SignalMessage child to its
  /// parser. Other children are ignored here.
  /// </summary>
  private void ParseMessagingHeader() {
    // The SOAP prefix used by the received envelope is adopted for later replies.
    SetSoapPrefix(SoapMessage.GetSoapPrefix());
    string headerXml = SoapMessage.GetExtraHeaderXml();
    if (headerXml.Length > 0) {
      // Receive results from an earlier message are cleared only when a header is present. A
      // response with no extra header keeps the previous values.
      ResetReceiveState();
      ElementTree tree = new ElementTree(this, syncRoot);
      tree.SetIgnorePrefixes(true);
      // The extra headers are wrapped in a synthetic root so that /Header/Messaging can be
      // addressed. If Messaging is not among them, the full envelope is searched instead.
      tree.SetInputData("<Header>" + headerXml + "</Header>");
      if (!tree.Exists("/Header/Messaging")) {
        tree.Reset();
        tree.SetInputData(SoapMessage.GetRootSoapText());
        if (tree.Exists("/Envelope/Header/Messaging")) {
          tree.SetXPath("/Envelope/Header/Messaging");
        }
        else {
          throw new EngineException(1201, "There is no ebXML Messaging element.");
        }
      }
      else {
        tree.SetXPath("/Header/Messaging");
      }
      // The prefix actually used by the peer is adopted for replies, falling back to the default
      // "eb3" when the element has none.
      ebPrefix = tree.GetPrefix();
      if (StringUtil.IsNullOrEmpty(ebPrefix)) {
        ebPrefix = DefaultEbPrefix;
      }
      // Children are handled in document order. A second UserMessage starts by clearing the fields
      // the first one filled, through ClearUserMessage.
      ObjectList children = tree.GetChildren();
      // Signal indices are 1-based and count only SignalMessage siblings, which matches the XPath
      // positional predicate used in BuildReceiptSignal.
      int signalIndex = 0;
      for (int i = 0; i < children.Size(); i++) {
        XmlNode child = (XmlNode)children.Get(i);
        if (child.IsNamed("UserMessage")) {
          ParseUserMessage(tree, child);
        }
        else if (child.IsNamed("SignalMessage")) {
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
    // Duplicate detection needs a log directory for its marker files. Without one it fails with
    // 1218, recorded as EBMS:0004.
    if (detectDuplicates) {
      if (StringUtil.IsNullOrEmpty(GetLogDirectory())) {
        string message = "LogDirectory must be set if DetectDuplicates is enabled.";
        LogMessage(0, message);
        AddProcessingError(1218);
        throw new EngineException(1218, message);
      }
      // Duplicates are detected here but only logged. Processing continues, and no error signal is
      // added.
      if (!StringUtil.IsNullOrEmpty(MessageId) && CheckDuplicateFile(false, "messageId", SoapMessage.GetRootSoapText()) == 1) {
        string duplicateMessage = "Duplicate message detected with Id: " + MessageId;
        LogMessage(0, duplicateMessage);
      }
      if (!StringUtil.IsNullOrEmpty(PullMessageId) && CheckDuplicateFile(false, "pullMessageId", SoapMessage.GetRootSoapText()) == 1) {
        string duplicatePull = "Duplicate message detected with Id: " + PullMessageId;
        LogMessage(0, duplicatePull);
      }
      if (!StringUtil.IsNullOrEmpty(ReceiptMessageId) && CheckDuplicateFile(false, "receiptMessageId", SoapMessage.GetRootSoapText()) == 1) {
        string duplicateReceipt = "Duplicate message detected with Id: " + ReceiptMessageId;
        LogMessage(0, duplicateReceipt);
      }
    }
    LogMessage(1, "Parsing eb message.");
    // The encryption credential becomes the decryption certificate and the verification credential
    // the signing certificate, matching BuildSoapRequest. The Messaging header is marked as
    // required.
    SoapMessage.SetMimeRootId(TempPath);
    SoapMessage.SetDecryptionCertificate(GetEncryptionCredential());
    SoapMessage.SetSigningCertificate(GetVerificationCredential());
    SoapMessage.SetSignerCaCertificates(signerCaCertificates);
    SoapMessage.SetRequireTrustedChain(verifySignerCertChain);
    SoapMessage.SetRequiredElement("/Envelope/Header/Messaging");
    try {
      // After the security header is processed, the signed header paths found in the message
      // replace the WsseHeaderPayloadNode list.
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
      AddProcessingError(error.GetCode());
      throw error;
    }
    finally {
      if (ownsInputStream && InputStream != null) {
        try {
          InputStream.Close();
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
      // SoapMessage reports whether signatures were present and whether content was decrypted.
      // These results are checked only after processing succeeded.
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
      AddProcessingError(error.GetCode());
      throw error;
    }
    LogMessage(1, "Finished parsing eb message.");
  }

  /// <summary>
  /// When the transport reports a non-empty directory, a log file is created, the transport is
  /// marked suppressed and SoapMessage's debug filter and level are refreshed. Otherwise the same
  /// suppression and refresh happen only when writing to the event is on.
  /// </summary>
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

  /// <summary>
  /// Fills the UserMessage fields from one UserMessage element, replacing earlier values.
  /// MessageInfo, PartyInfo and CollaborationInfo must each occur exactly once, and a violation
  /// throws 1201 (1246 or 1247 for a repeated From or To). Each violation also records an EBMS:0009
  /// error.
  /// </summary>
  private void ParseUserMessage(ElementTree tree, XmlNode userMessage) {
    if (userMessage == null) {
      return;
    }
    ClearUserMessage();
    userMessageReceived = true;
    LogMessage(2, "Found UserMessage element.");
    messageFlags |= MessageFlagUserMessage;
    // The MPC is compared only when one was configured. With no configured MPC the attribute is
    // not read.
    if (!StringUtil.IsNullOrEmpty(Mpc)) {
      string mpc = GetAttributeValue(userMessage, "mpc", true);
      // A differing MPC in the response is logged, and the received value replaces the configured
      // one.
      if (!StringUtil.EqualsIgnoreCase(Mpc, mpc)) {
        string message = "The MPC in the response does not match the MPC in the request: expected: " + Mpc + ", but was: " + mpc;
        LogMessage(0, message);
        SetMpc(mpc);
      }
    }
    XmlNode partyInfo = null;
    XmlNode messageInfo = null;
    XmlNode collaborationInfo = null;
    for (int i = 0; i < userMessage.GetChildCount(); i++) {
      XmlNode child = userMessage.GetChild(i);
      if (child.IsNamed("MessageInfo")) {
        LogMessage(2, "Found MessageInfo element.");
        if (messageInfo != null) {
          string message = "Invalid eb message (MessageInfo element can only occur once).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        messageInfo = child;
        // MessageId and Timestamp are required, so a missing one throws 1201 from GetChildElement.
        // RefToMessageId is optional.
        string messageId = GetElementText(child, "MessageId", true);
        // The flag is cleared so that UpdateMessageId may rename log files to the received id.
        messageIdAssigned = false;
        UpdateMessageId(messageId);
        UserMessageId = messageId;
        Timestamp = GetElementText(child, "Timestamp", true);
        RefToMessageId = GetElementText(child, "RefToMessageId", false);
        LogMessage(2, "\tMessageId: " + MessageId + ", Timestamp: " + Timestamp);
        if (!StringUtil.IsNullOrEmpty(RefToMessageId)) {
          LogMessage(2, "\tRefToMessageId: " + RefToMessageId);
        }
      }
      else if (child.IsNamed("PartyInfo")) {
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
        for (int j = 0; j < partyInfo.GetChildCount(); j++) {
          XmlNode party = partyInfo.GetChild(j);
          if (party.IsNamed("From")) {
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
            // Role is required. Every PartyId child is appended in document order with its
            // optional type, so the first one becomes the primary id.
            FromParty.SetRole(GetElementText(from, "Role", true));
            for (int k = 0; k < from.GetChildCount(); k++) {
              XmlNode partyId = from.GetChild(k);
              if (partyId.IsNamed("PartyId")) {
                FromParty.AddPartyId(partyId.GetText(), GetAttributeValue(partyId, "type", false));
              }
            }
            LogMessage(2, "\tPartyId: " + FromParty.GetPrimaryPartyId() + ", Role: " + FromParty.GetRole() + ", @type: " + FromParty.GetPrimaryPartyType());
          }
          else if (party.IsNamed("To")) {
            if (to != null) {
              string message = "Invalid eb message (To element can only occur once).";
              LogMessage(0, message);
              AddProcessingError(1201);
              throw new EngineException(1247, message);
            }
            to = party;
            LogMessage(2, "Found To element in PartyInfo.");
            ToParty.SetRole(GetElementText(to, "Role", true));
            for (int k = 0; k < to.GetChildCount(); k++) {
              XmlNode partyId = to.GetChild(k);
              if (partyId.IsNamed("PartyId")) {
                ToParty.AddPartyId(partyId.GetText(), GetAttributeValue(partyId, "type", false));
              }
            }
            LogMessage(2, "\tPartyId: " + ToParty.GetPrimaryPartyId() + ", Role: " + ToParty.GetRole() + ", @type: " + ToParty.GetPrimaryPartyType());
          }
          else {
            string message = "Invalid eb message (unexpected element: " + party.GetName() + ").";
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
        // With "%as4from%" in the log templates, the log files are renamed once the sender is
        // known.
        UpdateLogForFromParty();
      }
      else if (child.IsNamed("CollaborationInfo")) {
        LogMessage(2, "Found CollaborationInfo element.");
        if (collaborationInfo != null) {
          string message = "Invalid eb message (CollaborationInfo element can only occur once).";
          LogMessage(0, message);
          AddProcessingError(1201);
          throw new EngineException(1201, message);
        }
        collaborationInfo = child;
        // AgreementRef is optional. Service, Action and ConversationId are required and throw 1201
        // when missing.
        XmlNode agreementRef = GetChildElement(collaborationInfo, "AgreementRef", false);
        if (agreementRef != null) {
          LogMessage(2, "Found AgreementRef element.");
          AgreementRef = agreementRef.GetText();
          AgreementRefType = GetAttributeValue(agreementRef, "type", false);
          AgreementRefPmode = GetAttributeValue(agreementRef, "pmode", false);
          LogMessage(2, "\tAgreementRef: " + AgreementRef + ", @type: " + AgreementRefType + ", @pmode: " + AgreementRefPmode);
        }
        XmlNode service = GetChildElement(child, "Service", true);
        LogMessage(2, "Found Service element.");
        ServiceName = service.GetText();
        ServiceType = GetAttributeValue(service, "type", false);
        LogMessage(2, "\tService: " + ServiceName + ", @type: " + ServiceType);
        Action = GetElementText(child, "Action", true);
        LogMessage(2, "Found Action element.");
        LogMessage(2, "\tAction: " + Action);
        ConversationId = GetElementText(child, "ConversationId", true);
        LogMessage(2, "Found ConversationId element.");
        LogMessage(2, "\tConversationId: " + ConversationId);
      }
      else if (child.IsNamed("MessageProperties")) {
        LogMessage(2, "Found MessageProperties element.");
        for (int j = 0; j < child.GetChildCount(); j++) {
          XmlNode property = child.GetChild(j);
          if (property.IsNamed("Property")) {
            LogMessage(2, "Found Property element.");
            // The property name is required. The type attribute is stored as the NamedProperty's
            // third argument and read back through GetPrefix.
            NamedProperty namedProperty = new NamedProperty(GetAttributeValue(property, "name", true), property.GetText(), GetAttributeValue(property, "type", false));
            MessageProperties.Add(namedProperty);
            LogMessage(2, "\tName: " + namedProperty.GetName() + ", Value: " + namedProperty.GetValue() + ", @type: " + namedProperty.GetPrefix());
          }
        }
      }
      else if (child.IsNamed("PayloadInfo")) {
        LogMessage(2, "Found PayloadInfo element.");
        for (int j = 0; j < child.GetChildCount(); j++) {
          XmlNode partInfo = child.GetChild(j);
          if (partInfo.IsNamed("PartInfo")) {
            LogMessage(2, "Found PartInfo element.");
            // The raw href, including any "cid:" prefix, is stored as the content id.
            // ProcessPayloadParts strips the prefix again before looking up the MIME part.
            MimeAttachment2 part = new MimeAttachment2();
            string href = GetAttributeValue(partInfo, "href", false);
            part.SetContentId(href);
            PartInfos.Add(part);
            bool hasMimeType = false;
            bool hasFileName = false;
            XmlNode partProperties = GetChildElement(partInfo, "PartProperties", false);
            if (partProperties != null) {
              LogMessage(2, "Found PartProperties element.");
              for (int k = 0; k < partProperties.GetChildCount(); k++) {
                XmlNode property = partProperties.GetChild(k);
                if (property.IsNamed("Property")) {
                  LogMessage(2, "Found Property element.");
                  string name = GetAttributeValue(property, "name", true);
                  string value = property.GetText();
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
            // The matching MIME part is found the same way ProcessPayloadParts reads it: the
            // current body for an empty or "#" href, the part with that id for "cid:". Other hrefs
            // have no MIME fallback.
            if (StringUtil.IsNullOrEmpty(href) || href.StartsWith("#", StringComparison.Ordinal)) {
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
                if (contentType.GetLength() > 0) {
                  part.SetMediaType(contentType.GetValue());
                }
              }
              if (!hasFileName) {
                TextBuffer attachmentName = new TextBuffer();
                mimePart.CopyAttachmentNameTo(attachmentName);
                TextBuffer fileName = new TextBuffer();
                mimePart.CopyFileNameTo(fileName);
                // The attachment name is preferred. The MIME file name is used only when there is
                // no attachment name.
                if (attachmentName.GetLength() <= 0) {
                  attachmentName = fileName;
                }
                if (attachmentName.GetLength() > 0) {
                  part.SetFileName(attachmentName.GetValue());
                  part.SetContentName(fileName.GetValue());
                  part.SetContentTypeHeaderOnly(fileName.GetValue());
                }
              }
            }
            // A freshly parsed part is marked clean so it is not resent as an outgoing payload.
            part.SetDirty(false);
          }
        }
      }
      else {
        LogMessage(2, "Unknown element " + child.GetName());
      }
    }
    // The required-element checks run after the loop, so a missing element is reported only once
    // all children are read.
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

  /// <summary>
  /// Copies the pull request's mpc attribute and recognised children into the Pull fields. Unknown
  /// children are ignored, and absent ones keep their previous values.
  /// </summary>
  private void ParsePullRequest(ElementTree tree, XmlNode pullRequest) {
    Mpc = XmlSecurityUtil.GetAttributeValue(pullRequest, "mpc");
    for (int i = 0; i < pullRequest.GetChildCount(); i++) {
      XmlNode child = pullRequest.GetChild(i);
      if (child.IsNamed("RefToMessageId")) {
        PullRefToMessageId = child.GetText();
      }
      else if (child.IsNamed("ConversationId")) {
        PullConversationId = child.GetText();
      }
      else if (child.IsNamed("AgreementRef")) {
        PullAgreementRef = child.GetText();
      }
      else if (child.IsNamed("Service")) {
        PullService = child.GetText();
        PullServiceType = XmlSecurityUtil.GetAttributeValue(child, "type");
      }
      else if (child.IsNamed("Action")) {
        PullAction = child.GetText();
      }
    }
  }

  /// <summary>
  /// With TransformReceipt set, the receipt is exclusive-c14n of the nth Receipt of the given
  /// signal, taken from the root SOAP text. Both indices are 1-based. Otherwise the raw source text
  /// of the node is used.
  /// </summary>
  protected internal virtual IdentifierPair BuildReceiptSignal(ElementTree tree, XmlNode receipt, int signalIndex, int receiptIndex) {
    // A new pair replaces SignalResponse on each call, so when a message holds several receipts
    // only the last remains.
    SignalResponse = new IdentifierPair();
    if (GetTransformReceipt()) {
      SignalResponse.SetCode(XmlSecurityUtil.TransformXmlEnvelope(SoapMessage.GetRootSoapText(), "/Envelope/Header/Messaging/SignalMessage[" + signalIndex + "]/Receipt[" + receiptIndex + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
    }
    else {
      SignalResponse.SetCode(tree.GetSourceText(receipt.StartOffset, receipt.EndOffset));
    }
    return SignalResponse;
  }

  /// <summary>
  /// Maps the received error attributes onto an ErrorInfo. errorCode and severity are required
  /// (1201 if missing). refToMessageInError goes to Detail, the origin attribute to Protocol, and
  /// ErrorDetail text to Origin, mirroring WriteError.
  /// </summary>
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

  /// <summary>
  /// Turns an internal failure code into an ebMS error record so it can go back to the peer in an
  /// error signal. The description is left empty, and the short description and category come from
  /// the mapping below.
  /// </summary>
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
    // Detail holds the refToMessageInError value that WriteError writes as an attribute.
    ErrorInfo error = new ErrorInfo(errorCode, severity, description, shortDescription);
    error.SetDetail(refToMessageInError);
    error.SetCategory(category);
    Errors.Add(error);
  }

  /// <summary>
  /// Writes one Error element. errorCode and severity are always written, and the other attributes
  /// and child elements only when non-empty, using the same field mapping as ParseError.
  /// </summary>
  private void WriteError(SoapXmlWriter writer, ErrorInfo error) {
    writer.StartElement(ebPrefix + ":Error", EbmsNamespaceUri);
    writer.WriteAttribute("errorCode", "", error.GetErrorCode());
    writer.WriteAttribute("severity", "", SeverityName(error.GetSeverity()));
    if (!StringUtil.IsNullOrEmpty(error.GetProtocol())) {
      writer.WriteAttribute("origin", "", error.GetProtocol());
    }
    if (!StringUtil.IsNullOrEmpty(error.GetCategory())) {
      writer.WriteAttribute("category", "", error.GetCategory());
    }
    if (!StringUtil.IsNullOrEmpty(error.GetDetail())) {
      writer.WriteAttribute("refToMessageInError", "", error.GetDetail());
    }
    if (!StringUtil.IsNullOrEmpty(error.GetShortDescription())) {
      writer.WriteAttribute("shortDescription", "", error.GetShortDescription());
    }
    if (!StringUtil.IsNullOrEmpty(error.GetDescription10())) {
      writer.WriteElement(ebPrefix + ":Description", EbmsNamespaceUri, error.GetDescription10());
    }
    if (!StringUtil.IsNullOrEmpty(error.GetOrigin())) {
      writer.WriteElement(ebPrefix + ":ErrorDetail", EbmsNamespaceUri, error.GetOrigin());
    }
    // Each error is disabled once written, so RemoveNonReportableErrors drops it before the next
    // signal is built.
    error.SetEnabled(false);
    writer.EndElement();
  }

  private void WriteSignalMessage(SoapXmlWriter writer, string content, string messageId, string timestamp, string refToMessageId, bool includeErrors) {
    // Nothing is written when there is no content and no errors. Note that the pending errors
    // count here even for a receipt or pull signal, whose content is what gets written in that
    // case.
    if (StringUtil.IsNullOrEmpty(content) && Errors.Size() == 0) {
      return;
    }
    // MessageInfo is written with Timestamp before MessageId, and RefToMessageId only when
    // supplied.
    writer.StartElement(ebPrefix + ":SignalMessage", EbmsNamespaceUri);
    writer.StartElement(ebPrefix + ":MessageInfo", EbmsNamespaceUri);
    writer.WriteElement(ebPrefix + ":Timestamp", EbmsNamespaceUri, timestamp);
    writer.WriteElement(ebPrefix + ":MessageId", EbmsNamespaceUri, messageId);
    if (!StringUtil.IsNullOrEmpty(refToMessageId)) {
      writer.WriteElement(ebPrefix + ":RefToMessageId", EbmsNamespaceUri, refToMessageId);
    }
    writer.EndElement();
    // With includeErrors, the content argument is ignored and every remaining error is written.
    // Otherwise the content is inserted raw.
    if (includeErrors) {
      for (int i = 0; i < Errors.Size(); i++) {
        WriteError(writer, (ErrorInfo)Errors.Get(i));
      }
    }
    else {
      writer.WriteRaw(content);
    }
    writer.EndElement();
  }

  private void BuildUserMessage(SoapXmlWriter writer, WsSecurityMessageBuilder builder, string refToMessageId) {
    LogMessage(1, "Started building user message.");
    // Without any payload parts no UserMessage element is written at all. The header then carries
    // only signals.
    if (PartInfos == null || PartInfos.Size() <= 0) {
      return;
    }
    // Parties, service and action are validated before anything is written. Failures throw 1210,
    // which BuildSoapRequest rethrows as 1206.
    if (FromParty == null || FromParty.GetPartyIdCount() == 0 || StringUtil.IsNullOrEmpty(FromParty.GetRole())) {
      throw new EngineException(1210, "Id and Role of AS4From are required.");
    }
    if (ToParty == null || ToParty.GetPartyIdCount() == 0 || StringUtil.IsNullOrEmpty(ToParty.GetRole())) {
      throw new EngineException(1210, "Id and Role of AS4To are required.");
    }
    if (StringUtil.IsNullOrEmpty(ServiceName)) {
      throw new EngineException(1210, "Service is required.");
    }
    if (StringUtil.IsNullOrEmpty(Action)) {
      throw new EngineException(1210, "ServiceAction is required.");
    }
    writer.StartElement(ebPrefix + ":UserMessage", EbmsNamespaceUri);
    if (!StringUtil.IsNullOrEmpty(Mpc)) {
      writer.WriteAttribute("mpc", "", Mpc);
    }
    // A MessageId set through SetMessageId is kept. Any other value is replaced with a newly
    // generated id.
    if (StringUtil.IsNullOrEmpty(MessageId) || !messageIdAssigned) {
      string newMessageId = GenerateMessageId();
      UpdateMessageId(newMessageId);
    }
    LogMessage(2, "Building UserMessage at id: " + MessageId);
    LogMessage(2, "Building MessageInfo element.");
    writer.StartElement(ebPrefix + ":MessageInfo", EbmsNamespaceUri);
    writer.WriteElement(ebPrefix + ":Timestamp", EbmsNamespaceUri, GenerateTimestamp());
    writer.WriteElement(ebPrefix + ":MessageId", EbmsNamespaceUri, MessageId);
    // Profile ChunkModeSmall never writes RefToMessageId and always writes an empty
    // ConversationId. Other profiles fall back to the MessageId when no ConversationId is set.
    if (Profile != ChunkModeSmall && !StringUtil.IsNullOrEmpty(refToMessageId)) {
      writer.WriteElement(ebPrefix + ":RefToMessageId", EbmsNamespaceUri, refToMessageId);
    }
    LogMessage(2, "Building UserMessage with RefToMessageId: " + refToMessageId);
    writer.EndElement();
    LogMessage(2, "Building PartyInfo element.");
    writer.StartElement(ebPrefix + ":PartyInfo", EbmsNamespaceUri);
    writer.StartElement(ebPrefix + ":From", EbmsNamespaceUri);
    for (int i = 0; i < FromParty.GetPartyIdCount(); i++) {
      writer.StartElement(ebPrefix + ":PartyId", EbmsNamespaceUri);
      if (!StringUtil.IsNullOrEmpty(FromParty.GetPartyTypeAt(i))) {
        writer.WriteAttribute("type", "", FromParty.GetPartyTypeAt(i));
      }
      writer.WriteText(FromParty.GetPartyIdAt(i));
      writer.EndElement();
    }
    // Role follows the PartyId elements inside From, and the same layout is used for To.
    writer.WriteElement(ebPrefix + ":Role", EbmsNamespaceUri, FromParty.GetRole());
    writer.EndElement();
    writer.StartElement(ebPrefix + ":To", EbmsNamespaceUri);
    for (int i = 0; i < ToParty.GetPartyIdCount(); i++) {
      writer.StartElement(ebPrefix + ":PartyId", EbmsNamespaceUri);
      if (!StringUtil.IsNullOrEmpty(ToParty.GetPartyTypeAt(i))) {
        writer.WriteAttribute("type", "", ToParty.GetPartyTypeAt(i));
      }
      writer.WriteText(ToParty.GetPartyIdAt(i));
      writer.EndElement();
    }
    writer.WriteElement(ebPrefix + ":Role", EbmsNamespaceUri, ToParty.GetRole());
    writer.EndElement();
    writer.EndElement();
    // The log files can be renamed now that FromParty is known, as on the receiving side.
    UpdateLogForFromParty();
    LogMessage(2, "Building CollaborationInfo element.");
    writer.StartElement(ebPrefix + ":CollaborationInfo", EbmsNamespaceUri);
    // AgreementRef is written only when set, and its type and pmode attributes only when
    // non-empty.
    if (!StringUtil.IsNullOrEmpty(AgreementRef)) {
      writer.StartElement(ebPrefix + ":AgreementRef", EbmsNamespaceUri);
      if (!StringUtil.IsNullOrEmpty(AgreementRefType)) {
        writer.WriteAttribute("type", "", AgreementRefType);
      }
      if (!StringUtil.IsNullOrEmpty(AgreementRefPmode)) {
        writer.WriteAttribute("pmode", "", AgreementRefPmode);
      }
      writer.WriteText(AgreementRef);
      writer.EndElement();
    }
    writer.StartElement(ebPrefix + ":Service", EbmsNamespaceUri);
    if (!StringUtil.IsNullOrEmpty(ServiceType)) {
      writer.WriteAttribute("type", "", ServiceType);
    }
    writer.WriteText(ServiceName);
    writer.EndElement();
    writer.WriteElement(ebPrefix + ":Action", EbmsNamespaceUri, Action);
    if (Profile == ChunkModeSmall) {
      writer.WriteElement(ebPrefix + ":ConversationId", EbmsNamespaceUri, "");
    }
    else {
      writer.WriteElement(ebPrefix + ":ConversationId", EbmsNamespaceUri, StringUtil.IsNullOrEmpty(ConversationId) ? MessageId : ConversationId);
    }
    writer.EndElement();
    if (MessageProperties != null && MessageProperties.Size() > 0) {
      LogMessage(2, "Building MessageProperties element.");
      writer.StartElement(ebPrefix + ":MessageProperties", EbmsNamespaceUri);
      for (int i = 0; i < MessageProperties.Size(); i++) {
        NamedProperty property = (NamedProperty)MessageProperties.Get(i);
        writer.StartElement(ebPrefix + ":Property", EbmsNamespaceUri);
        writer.WriteAttribute("name", "", property.GetName());
        if (!StringUtil.IsNullOrEmpty(property.GetPrefix())) {
          writer.WriteAttribute("type", "", property.GetPrefix());
        }
        writer.WriteText(property.GetValue());
        writer.EndElement();
      }
      writer.EndElement();
    }
    LogMessage(2, "Building PayloadInfo element.");
    writer.StartElement(ebPrefix + ":PayloadInfo", EbmsNamespaceUri);
    MimeAttachment2 bodyPart = null;
    // Only the first dirty XML part without a content id may travel as the SOAP body, and only
    // when neither AttachXMLFiles nor profile ChunkModeSmall forces attachments. All other parts
    // without an id get a generated "cid:" reference.
    bool attachAll = attachXmlFiles || Profile == ChunkModeSmall;
    for (int i = 0; i < PartInfos.Size(); i++) {
      MimeAttachment2 part = (MimeAttachment2)PartInfos.Get(i);
      // Only dirty parts are sent. Parts parsed from a received message are marked clean and are
      // skipped.
      if (part.IsDirty()) {
        if (StringUtil.IsNullOrEmpty(part.GetContentId())) {
          if (!attachAll && bodyPart == null && MimeAttachment.IsXmlType(part.GetMediaType())) {
            part.SetContentId("");
            bodyPart = part;
          }
          else {
            // Generated content ids take the form "<identifier>@<IdRight>" and are written below
            // with a "cid:" prefix.
            part.SetContentId(GenerateContentId());
          }
        }
        writer.StartElement(ebPrefix + ":PartInfo", EbmsNamespaceUri);
        if (!StringUtil.IsNullOrEmpty(part.GetContentId())) {
          writer.WriteAttribute("href", "", "cid:" + part.GetContentId());
        }
        writer.StartElement(ebPrefix + ":PartProperties", EbmsNamespaceUri);
        ObjectList properties = new ObjectList();
        // Compression mode 1 gzips every payload, except XML payloads when CompressXmlPayloads is
        // off. The part is marked pending and later streamed through the compressor.
        if (GetCompressionMode() == TransportSmtp) {
          if (!MimeAttachment.IsXmlType(part.GetMediaType()) || compressXmlPayloads) {
            properties.Add(new NamedProperty("CompressionType", "application/gzip"));
            part.SetPending(true);
            part.SetContentBase("application/gzip");
          }
        }
        // Properties are written as CompressionType, then MimeType, then the part's extra
        // segments, followed by the file name property when configured.
        if (!StringUtil.IsNullOrEmpty(part.GetMediaType())) {
          properties.Add(new NamedProperty("MimeType", part.GetMediaType()));
        }
        if (part.GetSegmentCount() > 0) {
          properties.AddAll(part.GetSegments());
        }
        for (int j = 0; j < properties.Size(); j++) {
          NamedProperty property = (NamedProperty)properties.Get(j);
          writer.StartElement(ebPrefix + ":Property", EbmsNamespaceUri);
          writer.WriteAttribute("name", "", property.GetName());
          writer.WriteText(property.GetValue());
          writer.EndElement();
        }
        if (!StringUtil.IsNullOrEmpty(filenameProperty)) {
          writer.StartElement(ebPrefix + ":Property", EbmsNamespaceUri);
          writer.WriteAttribute("name", "", filenameProperty);
          writer.WriteText(part.GetFileName());
          writer.EndElement();
        }
        writer.EndElement();
        writer.EndElement();
      }
    }
    writer.EndElement();
    writer.EndElement();
    LogMessage(2, "UserMessage XML is ready. Starting to build SOAP message");
    // The second pass turns each dirty part into a MIME attachment, or into the SOAP body for the
    // chosen body part, from a file, a stream or bytes.
    for (int i = 0; i < PartInfos.Size(); i++) {
      MimeAttachment2 part = (MimeAttachment2)PartInfos.Get(i);
      if (part.IsDirty()) {
        MimeAttachment attachment = null;
        StreamHelper input = null;
        bool ownsInput = false;
        // A non-empty ContentTypeHeader is used as a file path. Pending parts open it for
        // compression, and the others are attached from the file directly.
        if (!StringUtil.IsNullOrEmpty(part.GetContentTypeHeader())) {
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
            // A non-pending part with a file path is attached from that file. A missing content id
            // is replaced with a generated identifier, though the part's own id is applied again
            // below.
            attachment = new MimeAttachment(part.GetContentTypeHeader());
            attachment.Initialize(TempPath);
            attachment.SetTransferEncoding(GetContentTransferEncoding());
            string contentId = part.GetContentId();
            if (StringUtil.IsNullOrEmpty(contentId)) {
              contentId = XmlSecurityUtil.GenerateIdentifier();
            }
            attachment.SetContentId(contentId);
          }
        }
        else {
          // Parts without a file path are sent from their content stream when present, otherwise
          // from their bytes. A failure while appending the bytes throws 1224 with the part's
          // index.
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
        // With CloseStreamAfterProcessing on, the attachment closes its input after use.
        attachment.SetAutoClose(closeStreamAfterProcessing);
        attachment.SetContentId(part.GetContentId());
        attachment.SetContentType(part.GetMediaType());
        // Attachments are marked verified whenever extra certificates are configured.
        attachment.SetVerified((extraCertificates.Size() > 0));
        // The body part is serialised into the SOAP body bytes instead of being added as a MIME
        // part.
        if ((object)part == (object)bodyPart) {
          ByteBuffer buffer = new ByteBuffer();
          attachment.WriteTo(buffer);
          builder.SetBodyBytes(buffer.ToArray());
          // The body part's input is closed right away after serialisation, when it was opened
          // here or when CloseStreamAfterProcessing is on.
          if ((ownsInput || closeStreamAfterProcessing) && input != null) {
            try {
              input.Close();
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
          // Pending parts are compressed into a temporary buffer. Input comes from the opened file
          // or, failing that, from the part's bytes.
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
                int read = input.Read(chunk);
                if (read <= 0) {
                  // The compressor is closed at end of input, which completes the gzip stream in
                  // the buffer.
                  compressor.Close();
                  break;
                }
                compressor.Write(chunk, 0, read);
              }
            }
            catch (System.IO.IOException) {
              LogMessage(0, "Error compressing file.");
              throw new EngineException(1222, "Error compressing file.");
            }
            finally {
              if (ownsInput && input != null) {
                try {
                  input.Close();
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
          // The finished attachment is added to the builder's MIME parts in PartInfos order.
          builder.GetParts().Add(attachment);
        }
      }
    }
    LogMessage(1, "Finished building user message.");
  }

  /// <summary>
  /// Builds the receipt XML into ReceiptMessage, with refToMessageId as its Qualifier. A signed
  /// original produces NonRepudiationInformation. An unsigned one produces a copy of its
  /// UserMessage, and without a UserMessage it fails with 1205.
  /// </summary>
  private void BuildReceipt(string refToMessageId, string originalMessage, string securityPath) {
    ReceiptMessage = new IdentifierPair();
    ReceiptMessage.SetQualifier(refToMessageId);
    SoapXmlWriter writer = new SoapXmlWriter(this, syncRoot);
    writer.SetIndent("");
    writer.SetNewLine("");
    writer.StartElement(ebPrefix + ":Receipt", EbmsNamespaceUri);
    ElementTree tree = new ElementTree(this, syncRoot);
    tree.SetIgnorePrefixes(true);
    tree.SetInputData(originalMessage);
    // With no explicit security path, the envelope's own Security header is used if present. A
    // signed original gets a NonRepudiationInformation receipt with one entry per Reference. An
    // unsigned original gets a copy of its UserMessage.
    if (StringUtil.IsNullOrEmpty(securityPath) && tree.Exists("/Envelope/Header/Security")) {
      securityPath = "/Envelope/Header/Security";
    }
    string referencePath = securityPath + "/Signature/SignedInfo/Reference";
    if (!StringUtil.IsNullOrEmpty(securityPath) && tree.Exists(referencePath)) {
      XmlNode reference = tree.SelectNode(referencePath);
      writer.StartElement("ebbp:NonRepudiationInformation", BusinessProcessSignalsNamespaceUri);
      XmlNode signedInfo = reference.GetParent();
      int referenceIndex = 0;
      for (int i = 0; i < signedInfo.GetChildCount(); i++) {
        reference = signedInfo.GetChild(i);
        if (reference.IsNamed("Reference")) {
          // XPath positions are 1-based, so the counter is increased before it is used in
          // "Reference[n]".
          referenceIndex++;
          writer.StartElement("ebbp:MessagePartNRInformation", BusinessProcessSignalsNamespaceUri);
          // With TransformReceipt, each Reference is canonicalised with exclusive canonical XML.
          // Otherwise its source text is copied raw, matching the choice ValidateReceipt must
          // accept.
          if (GetTransformReceipt()) {
            writer.WriteRaw(XmlSecurityUtil.TransformXmlBasic(originalMessage, referencePath + "[" + referenceIndex + "]", "http://www.w3.org/2001/10/xml-exc-c14n#", "", true, false));
          }
          else {
            writer.WriteRaw(tree.GetSourceText(reference.StartOffset, reference.EndOffset));
          }
          writer.EndElement();
        }
      }
      writer.EndElement();
    }
    else {
      // Without usable signature references the receipt carries the original UserMessage,
      // canonicalised or raw depending on TransformReceipt.
      XmlNode userMessage = tree.SelectNode("/Envelope/Header/Messaging/UserMessage");
      if (userMessage == null) {
        LogMessage(0, "Unknown orginal message.");
        throw new EngineException(1205, "Unknown original message.");
      }
      if (GetTransformReceipt()) {
        writer.WriteRaw(XmlSecurityUtil.TransformXmlEnvelope(originalMessage, userMessage.GetPath(), "http://www.w3.org/2001/10/xml-exc-c14n#", ""));
      }
      else {
        writer.WriteRaw(tree.GetSourceText(userMessage.StartOffset, userMessage.EndOffset));
      }
    }
    writer.Close();
    // The writer is closed so the Receipt element is complete before its text is stored.
    ReceiptMessage.SetCode(StringUtil.GetString(writer.ToArray()));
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
        directory = StringUtil.Substring(directory, 0, directory.Length - 1);
      }
      TextBuilder path = new TextBuilder();
      path.Append(directory + FilePath.Separator);
      // TryAddTransactionId appends an id-based file name and returns false when there is no id
      // for this type, which leads to the result 2.
      if (TryAddTransactionId(path, idType)) {
        FilePath file = new FilePath(path.ToText());
        if (file.Exists()) {
          return 1;
        }
        // CreateNewFile returning false, for example when another process made the file first,
        // falls through to the result 2.
        if (create && file.CreateNewFile()) {
          StreamHelper stream = null;
          try {
            // The file's own name is written as its content, and only when the content text is
            // non-empty. Otherwise the file is just created empty.
            if (content != null && content.Length > 0) {
              stream = new FileOutputStream(file);
              stream.Write(StringUtil.GetBytes(file.GetAbsolutePath()));
              stream.Flush();
              stream.Close();
              stream = null;
            }
          }
          catch (System.Exception) {
            if (stream != null) {
              stream.Close();
            }
            file.Delete();
            return 2;
          }
          return 0;
        }
      }
    }
    catch (System.Exception ex) {
      LogMessage(2, EngineException.GetMessage(ex));
    }
    return 2;
  }

  /// <summary>
  /// Content ids and message ids use the same form: a generated identifier, "@", and IdRight.
  /// </summary>
  private string GenerateContentId() {
    return XmlSecurityUtil.GenerateIdentifier() + "@" + GetIdRight();
  }

  private string GenerateMessageId() {
    return XmlSecurityUtil.GenerateIdentifier() + "@" + GetIdRight();
  }

  /// <summary>
  /// Timestamps come from the shared helper as current UTC time.
  /// </summary>
  private string GenerateTimestamp() {
    return XmlSecurityUtil.GetCurrentUtcTimestamp();
  }

  private void UpdateMessageId(string messageId) {
    // Renaming happens only when the id changes, when the directory or file template contains
    // %messageid%, and when the id was not explicitly assigned.
    if (messageId.Equals(MessageId) || Transport == null) {
      return;
    }
    // MessageId is updated even when no renaming follows.
    MessageId = messageId;
    if (!Transport.GetDirectoryTemplate().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%messageid%") && !GetTransportOptions().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%messageid%")) {
      return;
    }
    if (messageIdAssigned) {
      return;
    }
    RenameLogFiles();
  }

  /// <summary>
  /// Moves the log files to the names produced by the transport's current templates, which may now
  /// contain a new message id or sender.
  /// </summary>
  private void RenameLogFiles() {
    // The old directory and log path are read before the transport recomputes them, so both the
    // old and new locations are known.
    string oldDirectory = GetLogDirectory();
    string oldLogPath = GetCurrentLogPath();
    Transport.ResetLogFilePath();
    Transport.CreateLogFile();
    // Every file in the old directory is renamed to the new base name with its extension kept.
    // Existing targets are replaced. The old directory is removed if the template moved the logs
    // elsewhere.
    if (!oldLogPath.Equals(GetCurrentLogPath())) {
      FilePath newLog = new FilePath(GetCurrentLogPath());
      string newBaseName = newLog.GetAbsolutePath();
      FilePath oldDir = new FilePath(oldDirectory);
      FilePath[] files = oldDir.ListFiles();
      for (int i = 0; i < files.Length; i++) {
        string fileName = files[i].GetAbsolutePath();
        // The extension starts at the first dot, so "a.b.log" keeps ".b.log".
        string extension = StringUtil.Substring(fileName, fileName.IndexOf('.'));
        FilePath target = new FilePath(GetLogDirectory(), newBaseName + extension);
        if (!target.GetAbsolutePath().Equals(fileName)) {
          if (target.Exists()) {
            target.Delete();
          }
          HashtableHelper.MoveFile(files[i], target);
        }
      }
      if (!GetLogDirectory().Equals(oldDirectory)) {
        oldDir.Delete();
      }
    }
  }

  /// <summary>
  /// Renames the logs only when a directory or file template uses "%as4from%".
  /// </summary>
  private void UpdateLogForFromParty() {
    if (!Transport.GetDirectoryTemplate().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%as4from%") && !GetTransportOptions().ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains("%as4from%")) {
      return;
    }
    RenameLogFiles();
  }

  /// <summary>
  /// Parses one SignalMessage. It collects any Error, PullRequest and Receipt children, sets the
  /// matching messageFlags bits, and records the signal's id and timestamp under one kind by the
  /// precedence below. signalIndex is the 1-based position among SignalMessage siblings.
  /// </summary>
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
    for (int i = 0; i < signal.GetChildCount(); i++) {
      XmlNode child = signal.GetChild(i);
      if (child.IsNamed("MessageInfo")) {
        LogMessage(2, "Found MessageInfo element.");
        messageId = GetElementText(child, "MessageId", true);
        timestamp = GetElementText(child, "Timestamp", true);
        refToMessageId = GetElementText(child, "RefToMessageId", false);
        LogMessage(2, "\tMessageId: " + messageId + ", Timestamp: " + timestamp);
        if (!StringUtil.IsNullOrEmpty(refToMessageId)) {
          LogMessage(2, "\tRefToMessageId: " + refToMessageId);
        }
      }
      else if (child.IsNamed("Error")) {
        messageFlags |= MessageFlagError;
        isError = true;
        LogMessage(2, "Found Error element.");
        ErrorInfo error = ParseError(child);
        // The error's detail defaults to the signal's RefToMessageId when MessageInfo came
        // earlier. Its own refToMessageInError attribute overrides that.
        error.SetDetail(refToMessageId);
        string errorRef = GetAttributeValue(child, "refToMessageInError", false);
        if (!StringUtil.IsNullOrEmpty(errorRef)) {
          error.SetDetail(errorRef);
        }
        Errors.Add(error);
        // Received errors are disabled at once, so RemoveNonReportableErrors drops them before any
        // reply and they are not sent back.
        error.SetEnabled(false);
        LogMessage(2, "\t@errorCode: " + error.GetErrorCode() + ", @severity: " + SeverityName(error.GetSeverity()) + ", Description: " + error.GetDescription10());
      }
      else if (child.IsNamed("PullRequest")) {
        messageFlags |= MessageFlagPullRequest;
        isPullRequest = true;
        ParsePullRequest(tree, child);
      }
      else if (child.IsNamed("Receipt")) {
        // Receipts are counted per signal, giving the 1-based position BuildReceiptSignal uses in
        // its XPath.
        receiptIndex++;
        messageFlags |= MessageFlagReceipt;
        receipt = BuildReceiptSignal(tree, child, signalIndex, receiptIndex);
      }
      else {
        LogMessage(2, "Unknown element " + child.GetName());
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

  /// <summary>
  /// Clears the UserMessage fields, parties, properties, parts and TextData before a new
  /// UserMessage is parsed. Receive results and configuration are left alone.
  /// </summary>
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

  /// <summary>
  /// Stores text under the given file name in AsyncReceiptInfoDir, creating the directory if
  /// needed. Nothing happens without a directory. Write failures throw 1215.
  /// </summary>
  private void WriteAsyncReceiptInfo(string fileName, string content) {
    if (StringUtil.IsNullOrEmpty(asyncReceiptInfoDir)) {
      return;
    }
    FilePath directory = new FilePath(asyncReceiptInfoDir);
    if (!directory.IsDirectory()) {
      directory.MakeDirectories();
    }
    // The name comes from a MessageId that may have been supplied by the peer, so it is confined
    // to the configured directory before anything is written.
    if (!IsWithinAsyncReceiptInfoDir(fileName)) {
      LogMessage(0, "Error saving data to AsyncReceiptInfoDir.");
      throw new EngineException(1215, "Error saving data to AsyncReceiptInfoDir.");
    }
    FilePath file = new FilePath(directory.GetAbsolutePath(), fileName);
    FileOutputStream stream = null;
    try {
      // The file is opened without append, so an existing file with the same name is overwritten.
      stream = new FileOutputStream(file, false);
      stream.Write(StringUtil.GetBytes(content));
      stream.Flush();
      stream.Close();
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
          stream.Close();
        }
        catch (System.IO.IOException) {
        }
      }
    }
  }

  /// <summary>
  /// Returns the stored text, or "" when there is no directory, the name would leave it, or the
  /// file is missing. Read failures throw 1216.
  /// </summary>
  private string ReadAsyncReceiptInfo(string fileName) {
    if (StringUtil.IsNullOrEmpty(asyncReceiptInfoDir)) {
      return "";
    }
    FilePath directory = new FilePath(asyncReceiptInfoDir);
    if (!directory.IsDirectory()) {
      return "";
    }
    if (!IsWithinAsyncReceiptInfoDir(fileName)) {
      return "";
    }
    FilePath file = new FilePath(directory.GetAbsolutePath(), fileName);
    if (!file.Exists()) {
      return "";
    }
    FileInputStream stream = null;
    try {
      stream = new FileInputStream(file);
      byte[] chunk = new byte[4096];
      TextBuffer text = new TextBuffer();
      // Reading stops when no more bytes are available or a read returns nothing.
      while (stream.Available() > 0) {
        int read = stream.Read(chunk);
        if (read <= 0) {
          break;
        }
        text.AppendBytes(chunk, read);
      }
      return text.GetValue();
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
          stream.Close();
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

  /// <summary>
  /// Removes a stored original after a matching receipt. A missing directory, an out-of-directory
  /// name or a missing file makes it return without doing anything.
  /// </summary>
  private void DeleteAsyncReceiptInfo(string messageId) {
    string fileName = messageId + ".msg";
    if (StringUtil.IsNullOrEmpty(asyncReceiptInfoDir)) {
      return;
    }
    FilePath directory = new FilePath(asyncReceiptInfoDir);
    if (!directory.IsDirectory()) {
      return;
    }
    if (!IsWithinAsyncReceiptInfoDir(fileName)) {
      return;
    }
    FilePath file = new FilePath(directory.GetAbsolutePath(), fileName);
    if (!file.Exists()) {
      return;
    }
    file.Delete();
  }

  protected internal void RemoveNonReportableErrors() {
    // The loop runs backwards so removing an entry does not shift the elements still to be
    // visited.
    for (int i = Errors.Size() - 1; i >= 0; i--) {
      if (!((ErrorInfo)Errors.Get(i)).IsEnabled()) {
        Errors.Remove(Errors.Get(i));
      }
    }
  }

  /// <summary>
  /// Stores the outgoing SOAP text as "&lt;MessageId&gt;.msg" so ValidateReceipt can recover it
  /// when only the receipt arrives. Nothing is stored without a directory or a UserMessage.
  /// </summary>
  protected internal void SaveReceiptInfo(string soapMessage) {
    if (!StringUtil.IsNullOrEmpty(GetAsyncReceiptInfoDir())) {
      ElementTree tree = new ElementTree(null, new object());
      tree.SetIgnorePrefixes(true);
      tree.SetInputData(soapMessage);
      string userMessagePath = "/Envelope/Header/Messaging/UserMessage";
      if (tree.Exists(userMessagePath)) {
        string messageId = XmlSecurityUtil.GetUniqueElementText(tree.SelectNode(userMessagePath), "MessageId", EbmsNamespaceUri);
        WriteAsyncReceiptInfo(messageId + ".msg", soapMessage);
      }
    }
  }

  protected internal void LogMessage(int level, string message) {
    // Levels are ordered: 0 is error, 1 is info, 2 is debug. A message is written when its level
    // is at or below the configured one.
    if (level <= GetLogLevel()) {
      // The .log transport file is written only when SoapMessage's debug filter enables "log".
      // WriteLogLine is called for every message that passes the level check.
      if (Transport != null && SoapMessage.IsDebugDirectionEnabled("log")) {
        Transport.WriteString(".log", "[" + GetLogLevelName(level) + "]" + message + CrLf);
      }
      WriteLogLine(GetLogLevelName(level), "[" + componentName + "]" + message);
    }
  }

  /// <summary>
  /// A missing optional element yields "". A missing required one throws 1201 from GetChildElement.
  /// </summary>
  protected internal string GetElementText(XmlNode parent, string name, bool required) {
    XmlNode element = GetChildElement(parent, name, required);
    if (element == null) {
      return "";
    }
    return element.GetText();
  }

  protected internal XmlNode GetChildElement(XmlNode parent, string name, bool required) {
    XmlNode element = parent.SelectChild(name);
    // A missing required element or attribute raises 1201, which AddProcessingError maps to
    // EBMS:0009 InvalidHeader.
    if (element == null & required) {
      throw new EngineException(1201, "The " + name + " element is REQUIRED.");
    }
    return element;
  }

  /// <summary>
  /// The first attribute with a matching name wins. A missing required attribute throws 1201, and a
  /// missing optional one yields "".
  /// </summary>
  protected internal string GetAttributeValue(XmlNode node, string name, bool required) {
    AtomLink attribute = null;
    for (int i = 0; i < node.Attributes.Size(); i++) {
      if (((AtomLink)node.Attributes.Get(i)).IsNamed(name)) {
        attribute = (AtomLink)node.Attributes.Get(i);
        break;
      }
    }
    if (attribute == null & required) {
      throw new EngineException(1201, "The " + name + " attribute is REQUIRED.");
    }
    if (attribute == null) {
      return "";
    }
    return attribute.GetValue();
  }

  /// <summary>
  /// Unknown levels map to an empty name.
  /// </summary>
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

  /// <summary>
  /// Unknown severities map to an empty name, which WriteError would then write as an empty
  /// attribute.
  /// </summary>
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

  /// <summary>
  /// Returns "" at end of stream. Each byte becomes one char, so multi-byte UTF-8 sequences are not
  /// decoded.
  /// </summary>
  protected internal static string ReadLine(StreamHelper stream) {
    StringBuilder line = new StringBuilder();
    for (int c = stream.ReadByte(); c >= 0; c = stream.ReadByte()) {
      // A carriage return ends the line, and the following character is also consumed, assumed to
      // be a line feed.
      if (c == '\r') {
        stream.ReadByte();
        break;
      }
      if (c == '\n') {
        break;
      }
      line.Append((char)c);
    }
    return line.ToString();
  }

  /// <summary>
  /// Empty hook. Subclasses override it to receive the log lines from LogMessage and RaiseLog.
  /// </summary>
  public virtual void WriteLogLine(string level, string message) {
  }

  /// <summary>
  /// Log data goes to WriteLogLine as a hex string, and only when writing to the event is on.
  /// </summary>
  public void RaiseLog(string level, byte[] data) {
    if (writeLogToEvent) {
      WriteLogLine(level, StringUtil.ToHexString(data));
    }
  }

  /// <summary>
  /// Callbacks from signature and encryption processing that hand SoapMessage the configured
  /// credentials. The certificate details passed in are not used here.
  /// </summary>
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

  /// <summary>
  /// Sets the transport's directory template, which GetLogDirectory resolves and the rename logic
  /// searches for placeholders.
  /// </summary>
  public void SetTransportConfig(string value) {
    Transport.SetDirectoryTemplate(value);
  }

  public string GetLogDirectory() {
    return Transport.GetResolvedDirectory();
  }

  public string GetCurrentLogPath() {
    return Transport.GetLogFilePath();
  }


  /// <summary>
  /// Appends a file name for the id type to path and returns whether one was added. "AS4From"
  /// always succeeds, "MessageId" and "receiptMessageId" need an id, and other types return false.
  /// </summary>
  public virtual bool TryAddTransactionId(TextBuilder path, string idType) {
    // The first AS4From party id is used with ":" replaced by "_", so it is usable as a path
    // segment. A random identifier is used when there is no party id.
    if (StringUtil.EqualsIgnoreCase(idType, "AS4From")) {
      if (FromParty.GetPartyIdCount() > 0) {
        string partyId = FromParty.GetPartyIdAt(0);
        partyId = partyId.Replace(":", "_");
        path.Append(partyId);
      }
      else {
        path.Append(XmlSecurityUtil.GenerateIdentifier());
      }
      return true;
    }
    // When the MessageId type is asked for and MessageId is empty, one is generated and stored, so
    // the call changes state.
    string id = null;
    if (StringUtil.EqualsIgnoreCase(idType, "MessageId")) {
      if (StringUtil.IsNullOrEmpty(MessageId)) {
        MessageId = GenerateMessageId();
      }
      id = MessageId;
    }
    if (StringUtil.EqualsIgnoreCase(idType, "receiptMessageId")) {
      id = ReceiptMessageId;
    }

    if (!StringUtil.IsNullOrEmpty(id)) {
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
      // Substring takes start and end positions. For example, "<ab>" gives start 1 and end 3, and
      // so "ab".
      id = StringUtil.Substring(id, start, end);
      path.Append("{" + ProfileManager.EncodePartnerDirectory(id) + "}");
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
