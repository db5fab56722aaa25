/*
 * Receives a single AS2 message, works out how it was secured, and builds and delivers the MDN
 * receipt for it. ProcessRequest reads the headers and body from the HTTP context, a supplied
 * stream or RequestFile, then usually decodes S/MIME layers in DecodeSecureMessage or stores a
 * plain body in SavePayload, and finally enforces the Require settings and moves attachments in
 * ValidateAndExport. Each failure sets a bit in processingFlags; BuildReceipt turns those bits
 * into the disposition and text, and SendResponse returns the receipt in the HTTP reply, posts or
 * mails it, or answers 200 OK. Process chains ProcessRequest and BuildReceipt.
 */
using System;
using Core;
using HttpWrappers;

namespace Ibe200.Database
{
    /// <summary>
    /// Several helpers are constructed with this instance as owner or callback target: the sender,
    /// SMTP client, output file stream and S/MIME decoder. The interface callbacks below either
    /// ignore the call or forward it to the IEdiInfoEvents sink. That sink may be absent, so each
    /// forwarding method checks events for null first.
    /// </summary>
    internal class As2ReceiverControl : As2Component, IReceiverSettings, IBaseEvents, ISignatureVerifier, IRecordEvents, IBasicEvents
    {
        /// <summary>
        /// DecryptionFailedFlag (1) and DecompressionFailedFlag (2) are the lowest bits of the
        /// processingFlags bitmask that the hex flags below extend. Each flag value must stay a
        /// distinct single bit for the masks in BuildReceiptText, BuildDisposition and the
        /// errorProcessingFlags tests to work.
        /// </summary>
        private const int DecryptionFailedFlag = 1;
        private const int DecompressionFailedFlag = 2;
        /// <summary>
        /// Values of sslAcceptServerCertType. Secondary makes SetTrustedCert and GetTrustedCert use
        /// secondaryTrustedCert; any other value uses trustedCert. FireSSLServerAuthentication
        /// accepts a server certificate that matches either slot.
        /// </summary>
        private const int TrustedCertPrimary = 0;
        private const int TrustedCertSecondary = 1;
        /// <summary>
        /// Results of CheckDuplicate, together with DuplicateDetected and DuplicateCheckFailed
        /// further down. 0 means a new record file was created for this Message-Id, 1 that one
        /// already existed, and 2 that the check could not be completed or nothing was recorded.
        /// </summary>
        private const int DuplicateRecorded = 0;
        /// <summary>
        /// Names the signerCertType value that routes GetEncryptionCert and SetEncryptionCert to
        /// secondarySignerCert; those methods compare against the literal 1.
        /// </summary>
        private const int SecondarySignerCertType = 1;
        /// <summary>
        /// Algorithm ids handed to the decoder's SetDigestAlgorithm by GetDigestId. The ids for the
        /// SHA-2 names (3 to 6) appear there as literals, and 0 is passed when no MIC algorithm
        /// name is chosen.
        /// </summary>
        private const int DigestDefault = 0;
        private const int DigestSha1 = 1;
        private const int DigestMd5 = 2;
        private const int DuplicateDetected = 1;
        private const int DuplicateCheckFailed = 2;

        /// <summary>
        /// Further single-bit processingFlags values, one per failure kind. For several of them
        /// (integrity, authentication, unsupported protocol and MIC, the filename flags and write
        /// failures), setting the same bit in errorProcessingFlags keeps the bit recorded but stops
        /// the failure from raising an exception.
        /// </summary>
        private const int IntegrityFailedFlag = 0x00000004;
        private const int AuthenticationFailedFlag = 0x00000008;
        private const int UnsupportedProtocolFlag = 0x00000010;
        private const int UnsupportedMicFlag = 0x00000020;
        private const int InsufficientSecurityFlag = 0x00000040;
        private const int UnexpectedErrorFlag = 0x00000080;
        private const int DuplicateFilenameFlag = 0x00000100;
        private const int IllegalFilenameFlag = 0x00000200;
        private const int EmptyFilenameFlag = 0x00000400;
        private const int WriteFailedFlag = 0x00000800;

        /// <summary>
        /// NoDataProcessedFlag is the start value of processingFlags and is set again by
        /// SetResponseBody, SetHeadersFromText and ResetState. ProcessRequest replaces it with
        /// NoErrors once the request is read. If it is the only bit left, BuildReceiptText reports
        /// that no EDI data was processed.
        /// </summary>
        private const int NoErrors = 0;
        private const int NoDataProcessedFlag = 0x00008000;

        /// <summary>
        /// Values of certificateType that select which of certificate, signingCert or recipientCert
        /// GetSigningCert and SetSigningCert use. Values outside 0 to 2 fall back to certificate.
        /// </summary>
        private const int CertificateTypeDefault = 0;
        private const int CertificateTypeSigner = 1;
        private const int CertificateTypeRecipient = 2;

        /// <summary>
        /// Values for authScheme. It is passed to the asynchronous sender only when a User is
        /// configured, just before the receipt is posted.
        /// </summary>
        private const int AuthSchemeBasic = 0;
        private const int AuthSchemeDigest = 1;
        private const int AuthSchemeProprietary = 2;
        private const int AuthSchemeNone = 3;
        private const int AuthSchemeNtlm = 4;

        /// <summary>
        /// NotFound marks 'no InSitu spec matched' in FindInSituFile. MissingDataErrorCode is
        /// matched against decoder error codes in DecodeSecureMessage to choose the 'Missing data
        /// (check content-length)' messages.
        /// </summary>
        private const int NotFound = -1;
        private const int MissingDataErrorCode = 447;

        /// <summary>
        /// Policy switches set through ApplyProperty or a partner profile. requireEncrypt and
        /// requireSign also force the decoder path in ProcessRequest and are passed to the
        /// SmimeDecoder constructor. All four are enforced in ValidateAndExport, where each failure
        /// adds InsufficientSecurityFlag and throws 773.
        /// </summary>
        private bool requireSign;
        private bool requireEncrypt;
        private bool requireOaep;
        private bool requirePss;
        /// <summary>
        /// When true, SendOkResponse sends a 200 status with an empty body and Content-Length 0
        /// instead of the six-byte text '200 OK'.
        /// </summary>
        private bool useStatusCodeOnly;
        /// <summary>
        /// Message-ID of the outgoing MDN, kept without angle brackets. Null means BuildMdnHeaders
        /// generates one from As2From; ProcessRequest sets it back to null for each message.
        /// </summary>
        private string mdnMessageId;

        /// <summary>
        /// Source of the message body. EnsureRequestRead fills it from the HTTP context when it is
        /// null. ProcessRequest may replace it with a FileInputStream, a LoggingStream that copies
        /// into the .req log, or a CaptureStream for InSitu, so code must read the field again
        /// after those steps rather than keep an earlier reference.
        /// </summary>
        protected internal StreamHelper RequestStream = null;
        protected internal StreamHelper ResponseStream;
        protected internal bool AsyncMdnFlag;
        private bool asyncMdnClientAuth;
        private int authScheme = 0;
        protected internal bool AssumeEncrypted;
        protected internal bool AssumeSigned;
        /// <summary>
        /// Values of MicAlgorithm as read by GetMicAlgorithmName. The fixed choices (Sha1, Md5,
        /// Sha224 to Sha512, None) win over the sender's requested algorithm. Auto, PreferSha1 and
        /// PreferSha256 first use the algorithm detected in the request's signed-receipt-micalg and
        /// only then fall back.
        /// </summary>
        public const int MicAlgorithmAuto = 0;
        public const int MicAlgorithmPreferSha1 = 1;
        public const int MicAlgorithmSha1 = 2;
        public const int MicAlgorithmMd5 = 3;
        public const int MicAlgorithmNone = 4;
        public const int MicAlgorithmSha256 = 5;
        public const int MicAlgorithmSha384 = 6;
        public const int MicAlgorithmSha512 = 7;
        public const int MicAlgorithmSha224 = 8;
        public const int MicAlgorithmPreferSha256 = 9;
        public int MicAlgorithm = 0;
        /// <summary>
        /// Values of ReceiptSigningProtocol as read by GetReceiptSigningProtocolName. Pkcs7 always
        /// asks for a signed receipt and None never does. AsRequested signs only when the request's
        /// signed-receipt-protocol mentions pkcs7-signature.
        /// </summary>
        public const int ReceiptSigningAsRequested = 0;
        public const int ReceiptSigningPkcs7 = 1;
        public const int ReceiptSigningNone = 2;
        public int ReceiptSigningProtocol = 0;
        /// <summary>
        /// Values of MdnSendingMode. BuildDisposition turns them into the action-mode prefix of the
        /// Disposition field; for example, 0 gives 'automatic-action/MDN-sent-automatically; '.
        /// </summary>
        public const int MdnSendingAutomatic = 0;
        public const int MdnSendingManualAction = 1;
        public const int MdnSendingManual = 2;
        public int MdnSendingMode = 0;
        /// <summary>
        /// CompressionType is an output rather than a setting. ProcessRequest resets it to
        /// CompressionNone, and DecodeSecureMessage sets CompressionZlib when the decoder reported
        /// a compressed layer.
        /// </summary>
        public const int CompressionNone = 0;
        public const int CompressionZlib = 1;
        public int CompressionType = 0;
        /// <summary>
        /// MIC of the received content, stored as text bytes. It can come from the base64 hash of
        /// SavePayload or ReadPayload, the decoder's digest bytes, a record loaded by
        /// CheckDuplicate, or ReceivedFileHash. GetReceivedContentMic and BuildReceipt read it as a
        /// string.
        /// </summary>
        private byte[] receivedMic;

        /// <summary>
        /// Set when the outer or decoded Content-Type is multipart/related. Together with
        /// processMimeHeaders it makes ProcessRequest split the payload into a primary document and
        /// attachments. Only ResetState clears it, so otherwise it carries over between
        /// ProcessRequest calls.
        /// </summary>
        private bool multipleAttachments;
        /// <summary>
        /// True when the content is an application/ediint-cert-exchange+xml document. It suppresses
        /// the invalid-filename handling in OnSecureSessionInfo and skips payload splitting,
        /// ValidateAndExport and duplicate recording.
        /// </summary>
        private bool isCertExchange;
        protected internal LogFileTarget LogWriter = null;
        protected internal MdnMessage Receipt = null;

        /// <summary>
        /// errorProcessingFlags holds failure bits that should be recorded but not thrown.
        /// errorReportingFlags holds bits hidden from the receipt, because BuildReceiptText and
        /// BuildDisposition use processingFlags &amp; ~errorReportingFlags.
        /// </summary>
        private int errorProcessingFlags = 0;
        private int errorReportingFlags = 0;

        private bool processChunkedEncoding = false;

        /// <summary>
        /// When no signer certificate is configured, true makes DecodeSecureMessage accept whatever
        /// certificate verified the signature. False requires that certificate to be issued by one
        /// of the SignerCACert entries.
        /// </summary>
        private bool acceptAnySignerCert = false;
        /// <summary>
        /// Certificate slots. certificate, signingCert and recipientCert are chosen by
        /// certificateType; signerCert and secondarySignerCert by signerCertType; trustedCert and
        /// secondaryTrustedCert by sslAcceptServerCertType. The own-key setters for signing,
        /// rollover, secondary and SSL certificates reject a certificate without a private key.
        /// </summary>
        private CertificateHandle rolloverCert = null;
        private CertificateHandle certificate = null;
        private CertificateHandle secondaryCert = null;
        private CertificateHandle signerCert = null;
        private CertificateHandle secondarySignerCert = null;
        private CertificateHandle signingCert = null;
        private CertificateHandle recipientCert = null;
        private CertificateHandle sslCert = null;
        private CertificateHandle trustedCert = null;
        private CertificateHandle secondaryTrustedCert = null;
        /// <summary>
        /// Slot selectors are read at the moment a getter or setter runs, so a selector must be set
        /// before the certificate it applies to. Changing it afterwards only changes which slot
        /// later calls see.
        /// </summary>
        private int signerCertType = 0;
        private int certificateType = 0;
        private int sslAcceptServerCertType = 0;

        private bool acceptAnyServerCert = false;
        /// <summary>
        /// Makes BuildReceipt sign with secondaryCert. ProcessRequest clears it at the start, so it
        /// only takes effect when set after ProcessRequest and before BuildReceipt.
        /// </summary>
        private bool signWithSecondary = false;
        /// <summary>
        /// Chooses how TryAddTransactionId turns the Message-Id into EncodedMessageId: a SHA1-based
        /// id when true, ProfileManager.EncodePartnerDirectory otherwise. The result names the
        /// duplicate-record files.
        /// </summary>
        private bool hashLogNames = false;
        /// <summary>
        /// Enables CheckDuplicate at two points: before decoding, to stop on a known Message-Id,
        /// and after a successful import, to record it.
        /// </summary>
        private bool detectDuplicates = false;
        /// <summary>
        /// Routes receipt-delivery failures in SendResponse to the .wrn log instead of the error
        /// logs; the failure is still thrown afterwards.
        /// </summary>
        private bool warnOnMdnFailure;
        private string dataDir = null;
        /// <summary>
        /// Set by SendOkResponse even when sending fails, so SendResponse does not try to write a
        /// second 200 reply for the same request.
        /// </summary>
        private bool acknowledged = false;
        private bool useCryptoApi = false;
        /// <summary>
        /// Sender used for asynchronous MDN posts. It also stores the value behind
        /// SetPassword/GetPassword and the ProxyHandle of SetParsedMessage. ResetState replaces it,
        /// which drops any timeout, From or proxy options applied to the old one.
        /// </summary>
        private SenderBase asyncSender = null;
        /// <summary>
        /// Holds the attachment parts parsed from a multipart payload or a certificate-exchange
        /// message. GetAttachments, ValidateAndExport and the InSitu report read them.
        /// </summary>
        private HttpContextWrapper partParser = null;
        /// <summary>
        /// Created per secure message in DecodeSecureMessage and null before that. SetSigningCert
        /// and SetEncryptionCert push new certificates into it only once it exists.
        /// </summary>
        private SmimeDecoder decoder;
        private bool normalizeMic = false;

        /// <summary>
        /// Makes StartRequestLog write the request headers to a separate .headers log and start the
        /// .req log without them.
        /// </summary>
        private bool logHeadersToSeparateFile;
        private IEdiInfoEvents events = null;

        /// <summary>
        /// Values of invalidFilenameAction used by OnSecureSessionInfo. Ignore does nothing, Warn
        /// adds an MDN warning, and Reject sets a filename failure bit and throws.
        /// </summary>
        private const int InvalidFilenameIgnore = 0;
        private const int InvalidFilenameWarn = 1;
        private const int InvalidFilenameReject = 2;
        private int invalidFilenameAction = InvalidFilenameIgnore;

        /// <summary>
        /// Kind of certificate-exchange message seen. ProcessCertExchange sets it from the document
        /// type returned by ParseDocument, and ProcessRequest resets it to None.
        /// </summary>
        private const int RequestTypeNone = 0;
        private const int RequestTypeCemRequest = 1;
        private const int RequestTypeCemResponse = 2;
        private int requestType = RequestTypeNone;
        private bool overwriteCemCerts = false;
        private int filenameSource = 0;
        private bool usePss = false;
        private bool acceptAnyHashAlgorithm = false;
        private bool closeResponseStream = false;
        /// <summary>
        /// Test spec located by CreateTestCase when InSitu is configured. While it is non-null,
        /// ProcessRequest captures the request and writes report files, and SendResponse writes
        /// status files.
        /// </summary>
        protected SpecDefinition InSituRequest = null;
        protected InSituInfo InSituDirs = null;
        private bool decodeQuotedPrintable = true;

        /// <summary>
        /// Directory the decoder or SavePayload writes to before the payload reaches incomingDir.
        /// When it is empty, incomingDir is used directly; when it differs from incomingDir,
        /// ProcessRequest moves the decoded file across.
        /// </summary>
        private string decodeTempDirectory = "";
        private string encryptionAlgorithm = "";
        private string encryptionPadding = "";
        /// <summary>
        /// Directory for imported payloads and attachments, read and written through
        /// GetPartnerSubject/SetPartnerSubject and the profile. An empty value keeps data in memory
        /// and skips the export in ValidateAndExport.
        /// </summary>
        private string incomingDir = "";
        /// <summary>
        /// Extra notes, such as the AsyncMDN warning, that LogSecurityInfo appends to the status
        /// log.
        /// </summary>
        private string logNotes = "";
        private string requiredAs2To = "";
        /// <summary>
        /// Directory for restart (ETag) files used by ProcessRequest and ProcessRestartRequest. It
        /// is separate from LogWriter's log directory.
        /// </summary>
        private string logDir = "";
        private string user = "";
        private string password = "";
        protected internal bool parseResponse = true;
        /// <summary>
        /// When non-empty, ProcessRequest reads the body from this file instead of the HTTP
        /// request. After a restart upload, ProcessRequest stores the restart file's path here, and
        /// it stays set until changed or until ResetState runs.
        /// </summary>
        protected internal string requestFile = "";
        /// <summary>
        /// Text matched by LogEnabled; the default 'all' enables every log level.
        /// </summary>
        private string logOptions = AllLogLevel;
        /// <summary>
        /// Request header values filled by ParseHeaders and read by the receipt builders.
        /// As2Version is the outgoing AS2-Version written into the MDN.
        /// </summary>
        public string As2Version = "1.2";
        public string As2From = "";
        public string As2To = "";
        public string As2VersionIncoming = "";
        /// <summary>
        /// Set as a side effect of TryAddTransactionId with the name MessageId; it can also be set
        /// directly through ApplyProperty.
        /// </summary>
        public string EncodedMessageId = "";
        public string MessageId = "";
        public string DispositionNotificationTo = "";
        public string ReceiptDeliveryOption = "";
        public string Subject = "";
        public string SignatureProtocolHeader = "";
        public string MicHeader = "";
        public string EdiintFeatures = "";

        /// <summary>
        /// Signature algorithm and scheme reported by the decoder for a signed message.
        /// ValidateAndExport compares the scheme with RSASSA-PSS when RequirePSS is on.
        /// </summary>
        public string SenderSignatureAlgorithmValue = "";
        public string SenderSignatureSchemeValue = "";

        /// <summary>
        /// Parallel lists of custom MDN field names and values, matched by index in BuildMdnFields.
        /// A name here replaces the generated field of the same name.
        /// </summary>
        private ObjectList mdnFieldNames = new ObjectList();
        private ObjectList mdnFieldValues = new ObjectList();
        private string mdnWarning = "";
        private string mdnReportingUa = "";

        /// <summary>
        /// When non-empty, this text is used as the Disposition field instead of BuildDisposition's
        /// result, unless a custom Disposition field overrides both.
        /// </summary>
        private string mdnDisposition = "";
        /// <summary>
        /// Failure bitmask of the current message. It is built up during processing and read when
        /// the receipt is built.
        /// </summary>
        private int processingFlags = NoDataProcessedFlag;
        /// <summary>
        /// When false, a multipart/related payload is left whole instead of being split into parts.
        /// </summary>
        private bool processMimeHeaders = true;
        /// <summary>
        /// Wraps EncodedMessageId in braces when TryAddTransactionId appends it, e.g. {abc} instead
        /// of abc.
        /// </summary>
        private bool quoteEncodedMessageId = true;
        /// <summary>
        /// Overrides the resolved log directory as the folder for CheckDuplicate's record files.
        /// </summary>
        private string detectDuplicatesFolder = "";
        private string encryptionType = "";
        private string signatureType = "";
        /// <summary>
        /// Path of the written payload. fileName may later point at the renamed .mime file or at
        /// the Content-Disposition filename, while payloadPath names the primary document.
        /// </summary>
        private string fileName = "";
        private string payloadPath = "";
        /// <summary>
        /// Primary payload: data, content type, file name and description. When its content sink is
        /// set, output goes there instead of to a file, and no attachment splitting happens.
        /// </summary>
        private MimePart2 payloadPart = new MimePart2();
        private CertificateExchangeDocument certExchange = new CertificateExchangeDocument();
        private string contentType = "";
        /// <summary>
        /// Subject header value that BuildMdnHeaders writes into the MDN headers.
        /// </summary>
        private string smtpSubject = "Message Disposition Notification";
        private string smtpServer = "";
        private string smtpFrom = "";
        /// <summary>
        /// Trace text accumulated during reading and InSitu lookup. The debuginfo property returns
        /// it, and SendResponse writes it to .debug when an asynchronous receipt fails.
        /// </summary>
        private string debugInfo = "";
        /// <summary>
        /// InSitu directory settings, copied into InSituDirs at the start of ProcessRequest. A
        /// non-empty inSituMyId also makes ProcessRequest skip ValidateAndExport.
        /// </summary>
        private string inSituMyId = "";
        private string inSituRequestDir = "";
        private string inSituLogDir = "";
        private string inSituStatusDir = "";
        private string inSituArchiveDir = "";
        private string inSituPayloadDir = "";
        /// <summary>
        /// Request headers as KeyValueText entries; ParseHeaders, GetHeaderText and the decoder all
        /// read from this list.
        /// </summary>
        protected internal ObjectList Headers = new ObjectList();
        protected internal byte[] responseBody = ProcessorBase.EmptyBytes;
        /// <summary>
        /// Names of the AS2 headers. An empty As2FromHeader stops ParseHeaders from reading the AS2
        /// headers and makes BuildMdnHeaders emit no headers at all, not even Message-ID.
        /// </summary>
        protected internal string As2FromHeader = "AS2-From";
        protected internal string As2ToHeader = "AS2-To";
        protected internal string As2VersionHeader = "AS2-Version";
        protected internal string EdiintFeaturesHeader = "EDIINT-Features";
        /// <summary>
        /// CA certificate references stored as strings. IsTrustedByCa loads each one when a signer
        /// certificate has to be checked.
        /// </summary>
        private ObjectList signerCaCerts = new ObjectList();
        /// <summary>
        /// When true, DecodeSecureMessage flushes the decoder's output after a successful decode.
        /// </summary>
        protected internal bool closeStreamAfterProcessing = true;
        protected internal bool bufferRequest = true;
        private FirewallHandle proxyConfig = new FirewallHandle();
        private string cemCertDir = "";
        private string customData = "";

        private bool wrapDigestInfo = true;
        /// <summary>
        /// List of 'name:charset' entries separated by ';' that DecodeSecureMessage uses to
        /// override the payload charset.
        /// </summary>
        private string alternateCharsetNames = "";
        private string requiredSignatureAlgorithms = "";
        private bool usePrintWriter = true;
        private HttpEnvironment httpEnvironment = HttpEnvironment.Current;
        private string inSituErrors = "";

        /// <summary>
        /// The owner is passed to the base class and used as context for the part parser and
        /// sender; ResetState later rebuilds those two with syncRoot. An eventSink that is not an
        /// IEdiInfoEvents leaves events null, so events are then dropped.
        /// </summary>
        public As2ReceiverControl(object eventSink, object owner) : base(owner)
        {
            LogWriter = new LogFileTarget(this);
            partParser = new HttpContextWrapper(owner);
            asyncSender = CreateSender(this, owner);
            if (eventSink is IEdiInfoEvents) {
                events = (IEdiInfoEvents)eventSink;
            }
        }

        /// <summary>
        /// Replaces the sink only with an IEdiInfoEvents. Any other object, null included, keeps
        /// the current sink.
        /// </summary>
        public virtual void SetEventSink(object eventSink)
        {
            if (eventSink is IEdiInfoEvents) {
                events = (IEdiInfoEvents)eventSink;
            }
        }

        /// <summary>
        /// Stored on the asynchronous sender through SetLocalHost and read back by GetPassword, so
        /// the new sender that ResetState creates no longer holds it.
        /// </summary>
        public virtual void SetPassword(string value) {
            asyncSender.SetLocalHost(value);
        }

        public virtual string GetPassword() {
            return asyncSender.GetLocalHost();
        }

        /// <summary>
        /// Returns the id wrapped in angle brackets; with no id set, the concatenation yields
        /// '&lt;&gt;'.
        /// </summary>
        public string GetMdnMessageId() {
            return "<" + mdnMessageId + ">";
        }

        public void SetMdnMessageId(string value) {
            if (StringUtil.IsNullOrEmpty(value)) {
                return;
            }

            if (value.StartsWith("<", StringComparison.Ordinal)) {
                value = StringUtil.Substring(value, 1);
            }
            if (value.EndsWith(">", StringComparison.Ordinal)) {
                value = StringUtil.Substring(value, 0, value.Length - 1);
            }
            if (value.StartsWith("@", StringComparison.Ordinal)) {
                char[] c = {'"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n'};
                for (int i = 0; i < c.Length; i++) {
                    value = value.Replace(c[i], '_');
                }
                // If generating the unique part throws, the id is cleared to null, and a later
                // BuildMdnHeaders call generates a new one.
                try {
                    string uniqueHostPart = StringUtil.NewUniqueId();
                    mdnMessageId = uniqueHostPart + "@" + StringUtil.Substring(value, 1);
                }
                catch (Exception) {
                    mdnMessageId = null;
                }
            }
            else {
                // Any other value is stored as given, already stripped of brackets.
                mdnMessageId = value;
            }
        }

        public string GetAs2From() {
            return As2From;
        }

        public string GetAs2To() {
            return As2To;
        }

        public string GetAs2VersionIncoming() {
            return As2VersionIncoming;
        }

        public string GetAs2Version() {
            return As2Version;
        }

        public void SetAs2Version(string value) {
            As2Version = value;
        }

        public int GetErrorProcessingFlags() {
            return errorProcessingFlags;
        }

        public void SetErrorProcessingFlags(int value) {
            errorProcessingFlags = value;
        }

        public int GetErrorReportingFlags() {
            return errorReportingFlags;
        }

        public void SetErrorReportingFlags(int value) {
            errorReportingFlags = value;
        }

        /// <summary>
        /// Returns the own-certificate slot chosen by certificateType: 1 gives signingCert, 2 gives
        /// recipientCert, and 0 or any other value gives certificate.
        /// </summary>
        public CertificateHandle GetSigningCert() {
            if (certificateType == 0)
                return certificate;
            else if (certificateType == 1)
                return signingCert;
            else if (certificateType == 2)
                return recipientCert;
            else
                return certificate;
        }

        /// <summary>
        /// Rejects certificates without a private key and stores the value in the slot chosen by
        /// certificateType. It then refreshes an existing decoder with certificate (slot 0),
        /// whichever slot was written.
        /// </summary>
        public void SetSigningCert(CertificateHandle value) {
            if (value != null && !value.HasPrivateKey()) {
                throw new EngineException(ErrorCodes.ErrorCode223, "Certificate must have a private key.");
            }
            if (certificateType == 0) {
                certificate = value;
            }
            else if (certificateType == 1) {
                signingCert = value;
            } else if (certificateType == 2) {
                recipientCert = value;
            } else {
                certificate = value;
            }
            if (decoder != null) {
                decoder.SetRecipientCertificate(certificate);
            }
        }

        public CertificateHandle GetRolloverCert() {
            return rolloverCert;
        }

        /// <summary>
        /// Rollover key. The decoder gets it as its rollover certificate, and the receipt signer
        /// gets it as decryption certificate when recipientCert is unset.
        /// </summary>
        public void SetRolloverCert(CertificateHandle value) {
            if (value != null && !value.HasPrivateKey()) {
                throw new EngineException(ErrorCodes.ErrorCode223, "RolloverCertificate must have a private key.");
            }
            rolloverCert = value;
        }

        public CertificateHandle GetSecondaryCert() {
            return secondaryCert;
        }

        /// <summary>
        /// secondaryCert signs the receipt when SignWithSecondary is on; like the other own keys,
        /// it must carry a private key.
        /// </summary>
        public void SetSecondaryCert(CertificateHandle value) {
            if (value != null && !value.HasPrivateKey()) {
                throw new EngineException(ErrorCodes.ErrorCode223, "SecondaryCertificate must have a private key.");
            }
            secondaryCert = value;
        }

        public CertificateHandle GetSslCert() {
            return sslCert;
        }

        /// <summary>
        /// Client certificate handed to the asynchronous sender for receipt posts.
        /// </summary>
        public void SetSslCert(CertificateHandle value) {
            if (value != null && !value.HasPrivateKey()) {
                throw new EngineException(ErrorCodes.ErrorCode223, "SSLCert must have a private key.");
            }
            sslCert = value;
        }

        public int GetCompressionType() {
            return CompressionType;
        }

        public bool GetDetectDuplicates() {
            return detectDuplicates;
        }

        public void SetDetectDuplicates(bool value) {
            detectDuplicates = value;
        }

        public MimePart2 GetSettingsStore() {
            return payloadPart;
        }

        public void SetSettingsStore(MimePart2 value) {
            payloadPart = value;
        }

        public string GetEncryptionType() {
            return encryptionType;
        }

        public string GetEncryptionAlgorithm() {
            return encryptionAlgorithm;
        }

        public string GetEncryptionPadding() {
            return encryptionPadding;
        }

        public string GetLogText() {
            return LogWriter.GetLogFilePath();
        }

        /// <summary>
        /// GetLogText gives LogWriter's current file path, and this method gives its resolved
        /// directory. CheckDuplicate uses the directory as the default folder for record files.
        /// </summary>
        public string GetLogFileText() {
            return LogWriter.GetResolvedDirectory();
        }

        /// <summary>
        /// Sets LogWriter's directory template; StartLog writes nothing while the directory is
        /// empty.
        /// </summary>
        public void SetLogDirectory(string value) {
            LogWriter.SetDirectoryTemplate(value);
        }

        public string GetLogOptions() {
            return logOptions;
        }

        public void SetLogOptions(string value) {
            logOptions = value;
        }

        /// <summary>
        /// A level is enabled when the options contain 'all' or the level name, found by an ordinal
        /// substring search. Example: 'status,errors' enables status and errors logging but not
        /// 'mdn' or 'request'.
        /// </summary>
        protected internal bool LogEnabled(string level) {
            return logOptions.IndexOf(AllLogLevel, StringComparison.Ordinal) != -1 || !(logOptions.IndexOf(level, StringComparison.Ordinal) == -1);
        }

        public string GetPartnerSubject() {
            return incomingDir;
        }

        public void SetPartnerSubject(string value) {
            incomingDir = value;
        }

        public string GetCemCertDir() {
            return cemCertDir;
        }

        public void SetCemCertDir(string value) {
            cemCertDir = value;
        }

        public int GetMdnMicAlgorithm() {
            return MicAlgorithm;
        }

        public void SetMdnMicAlgorithm(int value) {
            MicAlgorithm = value;
        }

        /// <summary>
        /// Builds the 'value, algorithm' text of the Received-Content-MIC field. The algorithm
        /// label comes from the character length of the stored MIC text; for example, 32 characters
        /// give 'sha-256'. Any other length uses GetMicAlgorithmName when that returns one of the
        /// six known names, and 'sha1' otherwise. An empty or null MIC returns an empty string.
        /// </summary>
        public string GetReceivedContentMic() {
            if (receivedMic == null || receivedMic.Length == 0) {
                return "";
            }
            string ret = StringUtil.GetString(receivedMic) + ", ";
            int ln = StringUtil.GetString(receivedMic).Length;

            switch (ln) {
                case 16: ret += "md5"; break;
                case 20: ret += "sha1"; break;
                case 28: ret += "sha-224"; break;
                case 32: ret += "sha-256"; break;
                case 48: ret += "sha-384"; break;
                case 64: ret += "sha-512"; break;
                default:
                    string userExplicitMIC = GetMicAlgorithmName();
                    if (StringUtil.EqualsIgnoreCase(userExplicitMIC, "sha1")
                        || StringUtil.EqualsIgnoreCase(userExplicitMIC, "md5")
                        || StringUtil.EqualsIgnoreCase(userExplicitMIC, "sha-256")
                        || StringUtil.EqualsIgnoreCase(userExplicitMIC, "sha-384")
                        || StringUtil.EqualsIgnoreCase(userExplicitMIC, "sha-512")
                        || StringUtil.EqualsIgnoreCase(userExplicitMIC, "sha-224")) {
                        ret += userExplicitMIC.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    } else {
                        ret += "sha1";
                    }
                    break;
            }

            // The trailing CRLF ends the field line when BuildReceivedMicField inserts this text
            // into the MDN fields.
            return ret + CrLf;
        }

        public MdnMessage GetReceipt() {
            return Receipt;
        }

        public void SetReceipt(MdnMessage value) {
            Receipt = value;
        }

        public string GetMdnReportingUa() {
            return mdnReportingUa;
        }

        public void SetMdnReportingUa(string value) {
            mdnReportingUa = value;
        }

        public int GetMdnSendingMode() {
            return MdnSendingMode;
        }

        public void SetMdnSendingMode(int value) {
            MdnSendingMode = value;
        }

        public string GetSmtpSubjectPlaceholder() {
            return DispositionNotificationTo;
        }

        public string GetMdnWarning() {
            return mdnWarning;
        }

        public void SetMdnWarning(string value) {
            mdnWarning = value;
        }

        public string GetMessageIdHeader() {
            return MessageId;
        }

        public string GetReceiptDeliveryOption() {
            return ReceiptDeliveryOption;
        }

        public void SetSenderSignatureAlgorithm(string value) {
            SenderSignatureAlgorithmValue = value;
        }

        public string GetSenderSignatureAlgorithm() {
            return SenderSignatureAlgorithmValue;
        }

        public string GetSenderSignatureScheme() {
            return SenderSignatureSchemeValue;
        }

        /// <summary>
        /// Reads the partner signer slot chosen by signerCertType: 1 gives secondarySignerCert, any
        /// other value gives signerCert.
        /// </summary>
        public CertificateHandle GetEncryptionCert() {
            if (signerCertType == 1) {
                return secondarySignerCert;
            }
            return signerCert;
        }

        /// <summary>
        /// Writes the slot chosen by signerCertType. Once a decoder exists, it hands the decoder
        /// both non-null signer certificates, primary first, so verification can use either.
        /// </summary>
        public void SetEncryptionCert(CertificateHandle value) {
            if (signerCertType == 1) {
                secondarySignerCert = value;
            }
            else {
                signerCert = value;
            }
            if (decoder != null) {
                ObjectList parameters = new ObjectList();
                if (signerCert != null) {
                    parameters.Add(signerCert);
                }
                if (secondarySignerCert != null) {
                    parameters.Add(secondarySignerCert);
                }
                decoder.SetCertificates(parameters);
            }
        }

        public bool GetAcceptAnySignerCert() {
            return acceptAnySignerCert;
        }

        public void SetAcceptAnySignerCert(bool value) {
            acceptAnySignerCert = value;
        }

        public int GetReceiptSigningProtocol() {
            return ReceiptSigningProtocol;
        }

        public void SetReceiptSigningProtocol(int value) {
            ReceiptSigningProtocol = value;
        }

        public byte[] GetResponseBody() {
            return responseBody;
        }

        /// <summary>
        /// Takes length bytes starting at offset and delegates to the single-array overload.
        /// </summary>
        public void SetResponseBody(byte[] data, int offset, int length) {
            SetResponseBody(StringUtil.CopyRange(data, offset, length));
        }

        /// <summary>
        /// Stores the body and, when it is non-empty, also exposes the same bytes as the request
        /// stream. A null or empty array leaves RequestStream null, so EnsureRequestRead will read
        /// from the HTTP context. processingFlags goes back to NoDataProcessedFlag.
        /// </summary>
        public void SetResponseBody(byte[] data) {
            processingFlags = NoDataProcessedFlag;
            RequestStream = null;
            responseBody = data ?? ProcessorBase.EmptyBytes;
            if (responseBody.Length != 0)
                RequestStream = new MemoryReadStream(data);
        }

        public ObjectList GetHeaders() {
            return Headers;
        }

        /// <summary>
        /// Replaces the header list and re-parses the known headers. Unlike SetHeadersFromText, it
        /// leaves processingFlags as they are.
        /// </summary>
        public void SetHeaders(ObjectList value) {
            Headers = value;
            ParseHeaders();
        }

        public string GetHeaderText() {
            return HeaderEncoder2.BuildHeaders(Headers);
        }

        /// <summary>
        /// Parses header text into the existing list, marks the message as not yet processed, and
        /// refreshes the parsed header fields. EnsureRequestRead uses this for headers read from
        /// the stream.
        /// </summary>
        public void SetHeadersFromText(string value) {
            HeaderEncoder2.ParseHeaders(Headers, value);
            processingFlags = NoDataProcessedFlag;
            ParseHeaders();
        }

        public string GetRequestedMicAlgorithms() {
            return MicHeader;
        }

        public string GetRequestedSignatureProtocol() {
            return SignatureProtocolHeader;
        }

        public int GetProcessingFlags() {
            return processingFlags;
        }

        public string GetSignatureType() {
            return signatureType;
        }

        public ObjectList GetAttachments() {
            return partParser.GetParts();
        }

        public ObjectList GetRecipients() {
            return certExchange.GetCertificates();
        }

        public void SetProxyConfig(FirewallHandle value) {
            proxyConfig = value;
        }

        public FirewallHandle GetProxyConfig() {
            return proxyConfig;
        }

        public void SetParsedMessage(ProxyHandle value) {
            asyncSender.SetProxy(value);
        }

        public ProxyHandle GetParsedMessage() {
            return asyncSender.GetProxy();
        }

        public string GetLogFilename() {
            return LogWriter.GetFileNameTemplate();
        }

        public void SetLogFilename(string value) {
            LogWriter.SetFileNameTemplate(value);
        }

        public bool GetUsePss() {
            return usePss;
        }

        public void SetUsePss(bool value) {
            usePss = value;
        }

        /// <summary>
        /// Only an ASP.NET Core HttpContext replaces the environment. Other objects and null keep
        /// the current one, which starts as HttpEnvironment.Current.
        /// </summary>
        public void SetHttpContext(object context) {
            if (context != null && context is Microsoft.AspNetCore.Http.HttpContext) {
                httpEnvironment = new HttpEnvironment((Microsoft.AspNetCore.Http.HttpContext)context);
            }
        }

        /// <summary>
        /// StartLog creates a new log file when this returns false, and only resets the log path
        /// when a subclass returns true.
        /// </summary>
        protected internal virtual bool IsHttpMode() {
            return false;
        }

        /// <summary>
        /// Appends the value for one transaction-id name and returns true, or returns false and
        /// leaves the builder untouched. Example for MessageId '&lt;a1@host&gt;': the brackets are
        /// stripped to 'a1@host', which is encoded or hashed into EncodedMessageId and appended as
        /// '{encoded}' when quoting is on. AS2From and CustomData are appended as stored.
        /// </summary>
        public virtual bool TryAddTransactionId(TextBuilder builder, string name) {
            if (StringUtil.EqualsIgnoreCase(name, "AS2From")) {
                builder.Append(As2From);
            } else if (StringUtil.EqualsIgnoreCase(name, "MessageId")) {
                string messageid = MessageId;
                // A missing Message-Id still yields a usable name: EncodedMessageId becomes
                // 'NULL', appended as '{NULL}' when quoting is on.
                if (messageid == null || messageid.Length == 0) {
                    EncodedMessageId = "NULL";
                }
                else {
                    int x = 0;
                    if (messageid.Length > 0 && messageid[0] == '<') {
                        x++;
                    }
                    int ln = messageid.Length;
                    if (messageid[ln - 1] == '>') {
                        ln--;
                    }
                    messageid = StringUtil.Substring(messageid, x, ln);
                    if (hashLogNames) {
                        EncodedMessageId = As2Sender.ComputeSha1Id(messageid);
                    } else {
                        EncodedMessageId = ProfileManager.EncodePartnerDirectory(messageid);
                    }
                }

                if (quoteEncodedMessageId) {
                    builder.Append("{" + EncodedMessageId + "}");
                }
                else {
                    builder.Append(EncodedMessageId);
                }
            } else if (StringUtil.EqualsIgnoreCase(name, "CustomData")) {
                builder.Append(customData);
            } else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing when LogWriter has no directory. Otherwise it opens the log for this
        /// message and, with status logging, writes a timestamp line and the client's remote
        /// address when an HTTP request is available.
        /// </summary>
        private void StartLog() {
            if (!LogWriter.IsDirectoryEmpty()) {
                if (!IsHttpMode()) {
                    LogWriter.CreateLogFile();
                }
                else {
                    LogWriter.ResetLogFilePath();
                }
                if (LogEnabled(StatusLogLevel)) {
                    LogWriter.WriteString(".log", As2Sender.BuildTimestampLine());

                    HttpEnvironment httpContext = httpEnvironment;
                    if (httpContext != null)
                    {
                        HttpRequestData httpSession = httpContext.Request;
                        if (httpSession != null)
                        {
                            LogWriter.WriteString(".log", "IP: " + httpSession.RemoteAddress + CrLf);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes what processing found out to the status log: signature and encryption types,
        /// compression, payload file name, attachment count and notes. ProcessRequest calls it in
        /// its finally block, so it also runs after failures.
        /// </summary>
        private void LogSecurityInfo()
        {
            if (LogEnabled(StatusLogLevel))
            {
                if (signatureType != null && signatureType.Length > 0)
                    LogWriter.WriteString(".log", "\r\nSignature: " + signatureType + CrLf);
                if (encryptionType != null && encryptionType.Length > 0)
                    LogWriter.WriteString(".log", "\r\nEncryption: " + encryptionType + CrLf);

                if (CompressionType == CompressionZlib)
                    LogWriter.WriteString(".log", "\r\nCompression: Zlib\r\n");

                if (fileName != null && fileName.Length > 0)
                    LogWriter.WriteString(".log", "\r\nFilename: " + fileName + CrLf);

                if (partParser.GetParts().Size() > 0)
                    LogWriter.WriteString(".log", "\r\n\tWith " + partParser.GetParts().Size() + " attachments.\r\n");
                LogWriter.WriteString(".log", logNotes);
            }
        }

        /// <summary>
        /// Writes the message to .err when errors logging is on and to .log when status logging is
        /// on; both, one or neither may apply.
        /// </summary>
        private void LogError(string message)
        {
            if (LogEnabled(ErrorsLogLevel))
            {
                LogWriter.WriteString(".err", "\r\nERROR: " + message + CrLf);
            }

            if (LogEnabled(StatusLogLevel))
            {
                LogWriter.WriteString(".log", "\r\nERROR: " + message + CrLf);
            }
        }

        private void LogMdn()
        {
            WriteMdnLog();
        }

        /// <summary>
        /// Logs the built receipt to .mdn as its header text, a newline and the body. Nothing is
        /// written before BuildReceipt has set Receipt.
        /// </summary>
        public void WriteMdnLog()
        {
            if (LogEnabled(MdnLogLevel) && Receipt != null)
            {
                LogWriter.WriteString(".mdn", Receipt.GetContentType());
                LogWriter.WriteBytes(".mdn", ProcessorBase.NewLineBytes);
                LogWriter.WriteBytes(".mdn", Receipt.GetData());
            }
        }

        public void SetRequestStream(StreamHelper value) {
            RequestStream = value;
        }

        /// <summary>
        /// Takes the body stream and headers from the current HTTP request, replacing earlier
        /// headers, then parses the known header fields. A missing context or request throws 704,
        /// and failures while copying are wrapped as 703.
        /// </summary>
        public virtual void ReadHttpRequest() {
            HttpEnvironment httpContext = httpEnvironment;
            if (httpContext == null) {
                throw new EngineException(704, "There is not a current HTTP Context.");
            }
            HttpRequestData httpSession = httpContext.Request;
            if (httpSession == null) {
                throw new EngineException(704, "There is no valid HTTP session from which to read a request.");
            }
            debugInfo += "[AS2Receiver] Reading request.\r\n";
            try {
                RequestStream = StreamHelper.Wrap(httpSession.Body);
                Headers.Clear();
                System.Collections.Specialized.NameValueCollection headers = httpSession.Headers;
                foreach (string key in headers.AllKeys) {
                    string val = headers.Get(key);
                    Headers.Add(new KeyValueText(key, val));
                }
            }
            catch (Exception ex) {
                throw new EngineException(ex, 703, EngineException.GetMessage(ex));
            }
            ParseHeaders();
            debugInfo += "[AS2Receiver] Finished reading request.\r\n";
        }

        private string GetHeader(string name) {
            return SecureMailMessage.FindHeaderValue(Headers, name);
        }

        private bool HasHeader(string name) {
            return HeaderEncoder2.HasHeader(Headers, name);
        }

        /// <summary>
        /// Refreshes the header-derived fields from Headers. ExtractParameter splits the
        /// Disposition-Notification-Options value. Example: 'signed-receipt-protocol=optional,
        /// pkcs7-signature; signed-receipt-micalg=optional, sha-256' gives SignatureProtocolHeader
        /// 'optional, pkcs7-signature' and MicHeader 'optional, sha-256'.
        /// </summary>
        protected internal void ParseHeaders() {
            // An empty As2FromHeader leaves As2From, As2To and As2VersionIncoming at their
            // previous values.
            if (!As2FromHeader.Equals(""))
            {
                As2From = As2Sender.UnquoteHeaderValue(GetHeader(As2FromHeader));
                As2To = As2Sender.UnquoteHeaderValue(GetHeader(As2ToHeader));
                As2VersionIncoming = GetHeader(As2VersionHeader);
            }
            MessageId = GetHeader("Message-Id");
            DispositionNotificationTo = GetHeader("Disposition-Notification-To");
            ReceiptDeliveryOption = GetHeader("Receipt-delivery-option");
            Subject = GetHeader("Subject");
            contentType = GetHeader("Content-Type");
            string dispositionNotificationOptions = GetHeader("Disposition-Notification-Options");
            SignatureProtocolHeader = ExtractParameter(dispositionNotificationOptions, 0, "signed-receipt-protocol=", ";\r");
            MicHeader = ExtractParameter(dispositionNotificationOptions, 0, "signed-receipt-micalg=", ";\r");
            EdiintFeatures = GetHeader("EDIINT-Features");
        }

        /// <summary>
        /// Dispatches one named configuration item. A query returns the current value as text;
        /// anything else stores the new value and returns an empty string. Items written as name
        /// &amp;&amp; IsQuery are read-only, so setting them fails that test and falls through to
        /// base.ApplyProperty, as does any unknown name.
        /// </summary>
        protected internal override string ApplyProperty(ConfigItem e)
        {
            if (e.Is("AcceptAnySignerCert"))
            {
                if (e.IsQuery())
                    return GetAcceptAnySignerCert().ToString() ?? "";
                SetAcceptAnySignerCert(e.GetBool());
            } else if (e.Is("AcceptAnySSLServerCert") || e.Is("AcceptAnyServerCert")) {
                if (e.IsQuery())
                    return acceptAnyServerCert.ToString() ?? "";
                acceptAnyServerCert = e.GetBool();
            } else if (e.Is("AssumeEncrypted")) {
                if (e.IsQuery())
                    return AssumeEncrypted.ToString() ?? "";
                AssumeEncrypted = e.GetBool();
            } else if (e.Is("AssumeSigned")) {
                if (e.IsQuery())
                    return AssumeSigned.ToString() ?? "";
                AssumeSigned = e.GetBool();
            } else if (e.Is("AsyncMDNClientAuth")) {
                if (e.IsQuery())
                    return (asyncMdnClientAuth.ToString() ?? "");
                asyncMdnClientAuth = e.GetBool();
            } else if (e.Is("User")) {
                if (e.IsQuery())
                    return user;
                user = e.GetValue();
            } else if (e.Is("Password")) {
                if (e.IsQuery())
                    return password;
                password = e.GetValue();
            } else if (e.Is("AuthScheme")) {
                if (e.IsQuery())
                    return (authScheme.ToString() ?? "");
                authScheme = e.GetInt();
            } else if (e.Is("MaxParts")) {
                if (e.IsQuery())
                    return (partParser.GetMaxParts().ToString() ?? "");
                partParser.SetMaxParts(e.GetInt());
            } else if (e.Is("AS2Version") || e.Is("AS2VersionOutgoing")) {
                if (e.IsQuery())
                    return GetAs2Version();
                SetAs2Version(e.GetValue());
            } else if (e.Is("AS2VersionIncoming") && e.IsQuery()) {
                return GetAs2VersionIncoming();
            } else if (e.Is("data-dir")) {
                dataDir = e.GetValue();
            } else if (e.Is("debuginfo")) {
                return debugInfo;
            } else if (e.Is("DecodeQuotedPrintable")) {
                if (e.IsQuery())
                    return (decodeQuotedPrintable.ToString() ?? "");
                decodeQuotedPrintable = e.GetBool();
            } else if (e.Is("EncryptionAlgorithm") && e.IsQuery()) {
                return OidMap.ToAlgorithmName(GetEncryptionAlgorithm());
            } else if (e.Is("EncryptionPaddingScheme") && e.IsQuery()) {
                return GetEncryptionPadding();
            } else if (e.Is("EncryptionType") && e.IsQuery()) {
                return GetEncryptionType();
            } else if (e.Is("ErrorProcessingFlags")) {
                if (e.IsQuery())
                    return (GetErrorProcessingFlags().ToString() ?? "");
                SetErrorProcessingFlags(e.GetInt());
            } else if (e.Is("ErrorReportingFlags")) {
                if (e.IsQuery())
                    return (GetErrorReportingFlags().ToString() ?? "");
                SetErrorReportingFlags(e.GetInt());
            } else if (e.Is("FileName") && e.IsQuery()) {
                return fileName;
            } else if (e.Is("InSitu-Archive-Dir")) {
                inSituArchiveDir = e.GetValue();
            } else if (e.Is("InSitu-Log-Dir")) {
                inSituLogDir = e.GetValue();
            } else if (e.Is("InSitu-MyId")) {
                inSituMyId = e.GetValue();
            } else if (e.Is("InSitu-Payload-Dir")) {
                inSituPayloadDir = e.GetValue();
            } else if (e.Is("InSitu-Request-Dir")) {
                // Setting the request directory also creates a fresh InSituInfo, which turns on
                // the InSitu lookup in ProcessRequest. The other InSitu directories are copied
                // into it only then, so the order in which they are set relative to this item does
                // not matter.
                inSituRequestDir = e.GetValue();
                InSituDirs = new InSituInfo();
            } else if (e.Is("InSitu-Status-Dir")) {
                inSituStatusDir = e.GetValue();
            } else if (e.Is("LogOptions")) {
                if (e.IsQuery())
                    return GetLogOptions();
                // Stored in lower case, so LogEnabled's ordinal search matches the lower-case
                // level names.
                SetLogOptions(e.GetValue().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            } else if (e.Is("MDNMessageId")) {
                if (e.IsQuery())
                    return GetMdnMessageId();
                SetMdnMessageId(e.GetValue());
            } else if (e.Is("MDNMICAlgorithm")) {
                if (e.IsQuery())
                    return (GetMdnMicAlgorithm().ToString() ?? "");
                SetMdnMicAlgorithm(e.GetInt());
            } else if (e.Is("MDNReportingUA")) {
                if (e.IsQuery())
                    return GetMdnReportingUa();
                SetMdnReportingUa(e.GetValue());
            } else if (e.Is("MDNSendingMode")) {
                if (e.IsQuery())
                    return (GetMdnSendingMode().ToString() ?? "");
                SetMdnSendingMode(e.GetInt());
            } else if (e.Is("MDNWarning")) {
                if (e.IsQuery())
                    return GetMdnWarning();
                SetMdnWarning(e.GetValue());
            } else if (e.Is("ProcessingError")) {
                if (e.IsQuery())
                    return ((processingFlags != 0).ToString() ?? "");
                if (e.GetBool())
                    processingFlags |= UnexpectedErrorFlag;
                else
                    processingFlags = NoErrors;
            } else if (e.Is("ProcessMIMEHeaders")) {
                if (e.IsQuery())
                    return (processMimeHeaders.ToString() ?? "");
                processMimeHeaders = e.GetBool();
            } else if (e.Is("RequireAS2To")) {
                if (e.IsQuery())
                    return requiredAs2To;
                requiredAs2To = e.GetValue();
            } else if (e.Is("ReceiptSigningProtocol")) {
                if (e.IsQuery())
                    return (GetReceiptSigningProtocol().ToString() ?? "");
                SetReceiptSigningProtocol(e.GetInt());
            } else if (e.Is("RequestFile")) {
                if (e.IsQuery())
                    return (requestFile ?? "");
                requestFile = e.GetValue();
            } else if (e.Is("RequestedMICAlgorithms") && e.IsQuery()) {
                return GetRequestedMicAlgorithms();
            } else if (e.Is("RequestedSignatureProtocol") && e.IsQuery()) {
                return GetRequestedSignatureProtocol();
            } else if (e.Is("RequireEncrypt")) {
                if (e.IsQuery())
                    return requireEncrypt.ToString() ?? "";
                requireEncrypt = e.GetBool();
            } else if (e.Is("RequireSign")) {
                if (e.IsQuery())
                    return requireSign.ToString() ?? "";
                requireSign = e.GetBool();
            } else if (e.Is("RequireOAEP")) {
                if (e.IsQuery())
                    return requireOaep.ToString() ?? "";
                requireOaep = e.GetBool();
            } else if (e.Is("RequirePSS")) {
                if (e.IsQuery())
                    return requirePss.ToString() ?? "";
                requirePss = e.GetBool();
            } else if (e.Is("SenderSignatureAlgorithm")) {
                if (e.IsQuery())
                    return GetSenderSignatureAlgorithm();
                SetSenderSignatureAlgorithm(e.GetValue());
            } else if (e.Is("SenderSignatureScheme") && e.IsQuery()) {
                return GetSenderSignatureScheme();
            } else if (e.Is("SignatureType") && e.IsQuery()) {
                return GetSignatureType();
            } else if (e.Is("SignWithSecondary")) {
                if (e.IsQuery())
                    return signWithSecondary.ToString() ?? "";
                signWithSecondary = e.GetBool();
            } else if (e.Is("SMTPFrom")) {
                if (e.IsQuery())
                    return smtpFrom;
                smtpFrom = e.GetValue();
            } else if (e.Is("SMTPServer")) {
                if (e.IsQuery())
                    return smtpServer;
                smtpServer = e.GetValue();
            } else if (e.Is("SMTPSubject") || e.Is("ResponseSubject")) {
                if (e.IsQuery())
                    return smtpSubject;
                smtpSubject = e.GetValue();
            } else if (e.Is("UseCryptoAPI")) {
                if (e.IsQuery())
                    return useCryptoApi.ToString() ?? "";
                useCryptoApi = e.GetBool();
            } else if (e.Is("UseStatusCodeOnly")) {
                if (e.IsQuery())
                    return useStatusCodeOnly.ToString() ?? "";
                useStatusCodeOnly = e.GetBool();
            } else if (e.Is("DecodeTempDirectory")) {
                if (e.IsQuery())
                    return decodeTempDirectory;
                decodeTempDirectory = e.GetValue();
            } else if (e.Is("CloseStreamAfterProcessing")) {
                if (e.IsQuery())
                    return closeStreamAfterProcessing.ToString() ?? "";
                closeStreamAfterProcessing = e.GetBool();
            } else if (e.Is("BufferRequest")) {
                if (e.IsQuery())
                    return bufferRequest.ToString() ?? "";
                bufferRequest = e.GetBool();
            } else if (e.Is("EncodedMessageId")) {
                if (e.IsQuery())
                    return (EncodedMessageId ?? "");
                EncodedMessageId = e.GetValue();
            } else if (e.Is("HashLogNames")) {
                if (e.IsQuery())
                    return hashLogNames.ToString() ?? "";
                hashLogNames = e.GetBool();
            } else if (e.Is("QuoteEncodedMessageId")) {
                if (e.IsQuery())
                    return quoteEncodedMessageId.ToString() ?? "";
                quoteEncodedMessageId = e.GetBool();
            } else if (e.Is("DetectDuplicates")) {
                if (e.IsQuery())
                    return detectDuplicates.ToString() ?? "";
                detectDuplicates = e.GetBool();
            } else if (e.Is("DetectDuplicatesFolder")) {
                if (e.IsQuery())
                    return detectDuplicatesFolder;
                detectDuplicatesFolder = e.GetValue();
            } else if (e.Is("WarnOnMDNFailure")) {
                if (e.IsQuery())
                    return warnOnMdnFailure.ToString() ?? "";
                warnOnMdnFailure = e.GetBool();
            } else if (e.Is("NormalizeMIC")) {
                if (e.IsQuery())
                    return normalizeMic.ToString() ?? "";
                normalizeMic = e.GetBool();
            } else if (e.Is("LogDebug")) {
                if (e.IsQuery())
                    return LogWriter.IsEnabled().ToString() ?? "";
                LogWriter.SetSuppressed(e.GetBool());
            } else if (e.Is("LogHeadersToSeparateFile")) {
                if (e.IsQuery())
                    return logHeadersToSeparateFile.ToString() ?? "";
                logHeadersToSeparateFile = e.GetBool();
            } else if (e.Is("LogFilename")) {
                if (e.IsQuery())
                    return GetLogFilename();
                SetLogFilename(e.GetValue());
            } else if (e.Is("ETag") && e.IsQuery()) {
                string result = GetEtag();
                if (result != null) {
                    return result;
                }
                return "";
            } else if (e.Is("CEMCertDir")) {
                if (e.IsQuery())
                    return GetCemCertDir();
                SetCemCertDir(e.GetValue());
            } else if (e.Is("InvalidFilenameMDNAction")) {
                if (e.IsQuery())
                    return (invalidFilenameAction.ToString() ?? "");
                invalidFilenameAction = e.GetInt();
            } else if (e.Is("SignerCertType")) {
                if (e.IsQuery())
                    return (signerCertType.ToString() ?? "");
                signerCertType = e.GetInt();
            } else if (e.Is("CertificateType")) {
                if (e.IsQuery())
                    return (certificateType.ToString() ?? "");
                certificateType = e.GetInt();
            } else if (e.Is("SSLAcceptServerCertType")) {
                if (e.IsQuery())
                    return (sslAcceptServerCertType.ToString() ?? "");
                sslAcceptServerCertType = e.GetInt();
            } else if (e.Is("RequestType") && e.IsQuery()) {
                return (requestType.ToString() ?? "");
            } else if (e.Is("CEMRequestId") && e.IsQuery()) {
                return certExchange.GetRequestId();
            } else if (e.Is("CustomData")) {
                if (e.IsQuery())
                    return customData;
                customData = e.GetValue();
            } else if (e.Is("OverwriteCEMCerts")) {
                if (e.IsQuery()) {
                    return overwriteCemCerts.ToString() ?? "";
                }
                overwriteCemCerts = e.GetBool();
            } else if (e.Is("MDNDisposition")) {
                if (e.IsQuery())
                    return mdnDisposition;
                mdnDisposition = e.GetValue();
            } else if (e.Is("FilenameSource")) {
                if (e.IsQuery())
                    return (filenameSource.ToString() ?? "");
                // Proxy, TLS and HTTP client items belong to the asynchronous MDN sender and are
                // handled there, queries included.
                filenameSource = e.GetInt();
            } else if (e.Is("ProxyAuthorization") || e.Is("ProxyAuthScheme") || e.Is("ProxyPassword") || e.Is("ProxyPort") || e.Is("ProxyServer") || e.Is("ProxySSL") || e.Is("ProxyUser") || e.Is("FirewallData") || e.Is("InBufferSize") || e.Is("OutBufferSize") || e.Is("SSLEnabledProtocols") || e.Is("UseIPv6") || e.Is("FollowRedirects") || e.Is("UserAgent") || e.Is("UsePlatformHTTPClient") || e.Is("HttpVersion") || e.Is("ReuseSSLSession") || e.Is("SSLCipherStrength") || e.Is("SSLIncludeCertChain") || e.Is("SSLSecurityFlags") || e.Is("SSLEnabledCipherSuites") || e.Is("TLS12SignatureAlgorithms") || e.Is("TLS12SupportedGroups") || e.Is("TLS13SupportedGroups") || e.Is("TLS13KeyShareGroups") || e.Is("TLS13SignatureAlgorithms")) {
                asyncSender.ApplyProperty(e);
            } else if (e.Is("AsyncMDNTimeout")) {
                if (e.IsQuery())
                    return (asyncSender.GetTimeout().ToString() ?? "");
                asyncSender.SetTimeout(e.GetInt());
            } else if (e.Is("From")) {
                if (e.IsQuery())
                    return asyncSender.GetFrom();
                asyncSender.SetFrom(e.GetValue());
            } else if (e.Is("WrapDigestInfo")) {
                if (e.IsQuery())
                    return wrapDigestInfo.ToString() ?? "";
                wrapDigestInfo = e.GetBool();
            } else if (e.Is("UsePSS")) {
                if (e.IsQuery())
                    return usePss.ToString() ?? "";
                usePss = e.GetBool();
            } else if (e.Is("AlternateCharsetNames")) {
                if (e.IsQuery())
                    return alternateCharsetNames ?? "";
                alternateCharsetNames = e.GetValue();
            } else if (e.Is("UsePrintWriter")) {
                if (e.IsQuery())
                    return usePrintWriter.ToString() ?? "";
                usePrintWriter = e.GetBool();
            } else if (e.Is("AcceptAnyHashAlgorithm")) {
                if (e.IsQuery())
                    return acceptAnyHashAlgorithm.ToString() ?? "";
                acceptAnyHashAlgorithm = e.GetBool();
            } else if (e.Is("RequiredSignatureAlgorithms")) {
                if (e.IsQuery())
                    return requiredSignatureAlgorithms ?? "";
                requiredSignatureAlgorithms = e.GetValue();
            } else if (e.Is("ProcessChunkedEncoding")) {
                if (e.IsQuery())
                    return processChunkedEncoding.ToString() ?? "";
                processChunkedEncoding = e.GetBool();
            } else if (e.Is("ReceivedFileHash")) {
                // Lets the caller read or replace the MIC text that goes into the receipt.
                if (e.IsQuery())
                    return StringUtil.GetString(receivedMic);
                receivedMic = StringUtil.GetBytes(e.GetValue());
            } else if (e.Is("SignerCACert")) {
                if (e.IsQuery())
                    return "";
                string value = e.GetValue();
                if (value.StartsWith("+", StringComparison.Ordinal)) {
                    signerCaCerts.Add(StringUtil.Substring(value, 1));
                } else {
                    signerCaCerts.Clear();
                    signerCaCerts.Add(value);
                }
            } else if (e.Is("LazyCreateLogFile")) {
                if (e.IsQuery())
                    return (LogWriter.IsAppending().ToString() ?? "");
                LogWriter.SetCreateOnOpen(e.GetBool());
                return "";
            } else {
                return base.ApplyProperty(e);
            }
            return "";
        }

        /// <summary>
        /// Writes trustedCert, or secondaryTrustedCert when sslAcceptServerCertType is Secondary.
        /// SendAsyncMdn always passes trustedCert to the sender.
        /// </summary>
        public void SetTrustedCert(CertificateHandle value) {
            if (sslAcceptServerCertType == TrustedCertSecondary) {
                secondaryTrustedCert = value;
                return;
            }
            trustedCert = value;
        }

        public CertificateHandle GetTrustedCert() {
            if (sslAcceptServerCertType == TrustedCertSecondary) {
                return secondaryTrustedCert;
            }
            return trustedCert;
        }

        public string GetLogDir() {
            return logDir;
        }

        public void SetLogDir(string value) {
            logDir = value;
        }

        /// <summary>
        /// Loads a partner profile from the given path and applies it through ApplyProfile.
        /// </summary>
        public void ProcessMessageFile(string path) {
            ProfileManager profile = new ProfileManager(null, this);
            profile.LoadAggregate(path);
            ApplyProfile(profile);
        }

        /// <summary>
        /// Interface callbacks this receiver does not act on.
        /// </summary>
        public void NoOpEvent1(int e, string o) {
        }

        public void NoOpEvent2(string e, int o, string text) {
        }

        public void NoOpEvent3(int e, string o) {
        }

        public void FireEndTransfer(int direction)
        {
        }

        /// <summary>
        /// Forwards to the sink's Error event when a sink exists. ProcessCertExchange uses this for
        /// certificate-file problems it does not treat as fatal.
        /// </summary>
        public override void ReportError(int code, string description)
        {
            if (events != null) {
                events.FireError(code, description);
            }
        }

        public void FireCemRequest(string requestId, string from)
        {
            if (events != null)
            {
                events.FireCEMRequest(requestId, from);
            }
        }

        public void FireCemResponse(string requestId, string from)
        {
            if (events != null)
            {
                events.FireCEMResponse(requestId, from);
            }
        }

        /// <summary>
        /// Handles a filename notice for the payload. The sink sees it first through
        /// FireEdiDataInfo; then invalidFilenameAction decides what happens. Only the first
        /// matching condition counts, in the order duplicate, illegal, empty.
        /// </summary>
        public void OnSecureSessionInfo(string name, string value, bool isEmpty, bool isIllegal, bool isDuplicate)
        {
            // The one-element array is how the sink can write back a changed duplicate flag.
            bool[] duplicate = { isDuplicate };
            FireEdiDataInfo(name, value, duplicate);
            isDuplicate = duplicate[0];
            // Certificate-exchange messages and the Ignore action skip the filename checks.
            if (isCertExchange || invalidFilenameAction == InvalidFilenameIgnore) {
                return;
            }
            if (invalidFilenameAction == InvalidFilenameWarn) {
                if (isDuplicate) {
                    SetMdnWarning("Duplicate-filename-encountered, unique filename generated");
                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".log", "Duplicate document detected, unique filename generated.\r\n");
                    }
                }
                else if (isIllegal) {
                    SetMdnWarning("Illegal filename, unique filename generated");
                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".log", "Illegal filename, unique filename generated.\r\n");
                    }
                }
                else if (isEmpty) {
                    SetMdnWarning("Filename for payload not provided, unique filename generated");
                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".log", "Filename for payload not provided, unique filename generated.\r\n");
                    }
                }
            }
            else if (invalidFilenameAction == InvalidFilenameReject) {
                // Reject records the bit and throws InvalidFilenameException, unless
                // errorProcessingFlags contains the same bit; then processing continues with only
                // the recorded failure. DecodeSecureMessage passes this exception through
                // unchanged.
                if (isDuplicate) {
                    processingFlags |= DuplicateFilenameFlag;
                    if ((errorProcessingFlags & DuplicateFilenameFlag) == NoErrors) {
                        string id = "Duplicate filename.";
                        throw new InvalidFilenameException(776, id);
                    }
                }
                else if (isIllegal) {
                    processingFlags |= IllegalFilenameFlag;
                    if ((errorProcessingFlags & IllegalFilenameFlag) == NoErrors) {
                        string id = "Do not accept illegal filename.";
                        throw new InvalidFilenameException(777, id);
                    }
                }
                else if (isEmpty) {
                    processingFlags |= EmptyFilenameFlag;
                    if ((errorProcessingFlags & EmptyFilenameFlag) == NoErrors) {
                        string id = "Do not accept empty filename.";
                        throw new InvalidFilenameException(778, id);
                    }
                }
            }
        }

        public void FireEdiDataInfo(string name, string value, bool[] overwrite)
        {
            if (events != null)
            {
                events.FireEDIDataInfo(name, value, overwrite);
            }
        }

        public void OnHeaderAdded(string certIssuer, string certSerialNumber, string certSubject, string certEncoded)
        {
            if (events != null)
            {
                events.FireRecipientInfo(certIssuer, certSerialNumber, certSubject, certEncoded);
            }
        }

        /// <summary>
        /// Forwards the signer certificate details, then re-sends the signer certificate slots to
        /// the decoder so that it holds the current slot values after the event. This step needs a
        /// decoder and runs only when a sink exists.
        /// </summary>
        public void OnBinaryPartAdded(string certIssuer, string certSerialNumber, string certSubject, byte[] certEncoded)
        {
            if (events != null)
            {
                events.FireSignerCertInfo(certIssuer, certSerialNumber, certSubject, certEncoded);
                UpdateSignerCerts();
            }
        }

        public void NoOpEvent4(string e, string o)
        {
        }

        public void NoOpEvent5(int e, string o, string text)
        {
        }

        public void NoOpEvent6(string e, bool[] o)
        {
        }

        public void NoOpEvent7(string e, string o, string text, string value, string extra, bool flag)
        {
        }

        public void FireStartTransfer(int direction)
        {
        }

        public void NoOpEvent8(string e, int o, string text)
        {
        }

        public void NoOpEvent9(int e, long o, int length, byte[] data)
        {
        }

        public void FireSSLStatus(string status)
        {
            if (events != null)
            {
                events.FireSSLStatus(status);
            }
        }

        /// <summary>
        /// Pre-accepts the server certificate when its encoded bytes equal trustedCert or
        /// secondaryTrustedCert. The sink then sees the decision and can override it through
        /// accept[0].
        /// </summary>
        public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
        {
            if (trustedCert != null && StringUtil.BytesEqual(certEncoded, trustedCert.GetEncoded())) {
                accept[0] = true;
            }
            if (!accept[0] && secondaryTrustedCert != null && StringUtil.BytesEqual(certEncoded, secondaryTrustedCert.GetEncoded())) {
                accept[0] = true;
            }

            if (events != null)
            {
                events.FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
            }
        }

        public virtual void RaiseLog(string name, byte[] data)
        {
            if (events != null)
            {
                events.FireLog(name, data);
            }
        }

        /// <summary>
        /// Delivers a receipt to the ReceiptDeliveryOption URL. A null url, or a null or empty
        /// receipt or header text, throws 772. A url starting with 'http' in any letter case is
        /// posted with the sender, and one starting with exactly 'mailto:' is mailed through SMTP.
        /// Anything else throws an error that names ReceiptDeliveryOption.
        /// </summary>
        public void SendAsyncMdn(string url, byte[] receipt, string receiptHeaders)
        {
            if (url == null)
            {
                string id = "Could not send Async MDN: you must specify the URL.";
                throw new EngineException(772, id);
            }
            if (receipt == null || receipt.Length == 0)
            {
                string id = "Could not send Async MDN: you must specify the receipt to be sent.";
                throw new EngineException(772, id);
            }
            if (receiptHeaders == null || receiptHeaders.Length == 0)
            {
                string id = "Could not send Async MDN: you must specify the receipt headers to be sent.";
                throw new EngineException(772, id);
            }
            if (url.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("http", StringComparison.Ordinal))
            {
                try
                {
                    if (asyncSender == null)
                        asyncSender = CreateSender(this, syncRoot);
                    // The sender takes over this instance's RecordToFile setting for the post.
                    asyncSender.Config("RecordToFile=" + Config("RecordToFile"));
                    // Credentials and authScheme are applied only when a User is configured.
                    if (user != null && !StringUtil.EqualsIgnoreCase(user, ""))
                    {
                        asyncSender.SetAuthScheme(authScheme);
                        asyncSender.SetUser(user);
                        asyncSender.SetPassword(password);
                    }
                    asyncSender.SetAcceptAnyServerCert(acceptAnyServerCert);
                    asyncSender.SetSslAcceptServerCert(trustedCert);
                    asyncSender.SetSslCert(sslCert);
                    asyncSender.SetFirewall(proxyConfig);
                    try
                    {
                        // A Date header is appended to the receipt headers; if building it fails,
                        // the headers are sent without it.
                        receiptHeaders = receiptHeaders + "Date: " + As2Sender.GetUtcDateHeader() + CrLf;
                    }
                    catch (Exception)
                    {
                    }
                    asyncSender.SetOtherHeaders(receiptHeaders);
                    asyncSender.SetPostData(receipt);
                }
                catch (Exception configEx)
                {
                    string id = "Could not configure asynchronous post: " + EngineException.GetMessage(configEx);
                    throw new EngineException(762, id);
                }
                try
                {
                    // A URL containing '%' is decoded before posting.
                    if (url.Contains("%"))
                    {
                        url = StringUtil.UrlDecode(3, url);
                    }
                    asyncSender.Post(url);
                }
                catch (Exception postEx)
                {
                    string id = "Unable to post asynchronous receipt: " + EngineException.GetMessage(postEx);
                    throw new EngineException(762, id);
                }
            }
            else if (url.StartsWith("mailto:", StringComparison.Ordinal)) {
                // Mail delivery needs both SMTPServer and SMTPFrom; if either is missing, 761 is
                // thrown before anything is sent.
                if (smtpServer.Equals("")) {
                    string id = "Could not mail asynchronous receipt: you must specify a mail server.";
                    throw new EngineException(761, id);
                }
                if (smtpFrom.Equals("")) {
                    string id = "Could not mail asynchronous receipt: you must specify smtpFrom.";
                    throw new EngineException(761, id);
                }
                try {
                    // Drops the seven-character 'mailto:' prefix to get the recipient address.
                    string address = StringUtil.Substring(url, 7);
                    SmtpClient smtp = new SmtpClient(null, this);
                    smtp.SetMailServer(smtpServer);
                    smtp.SetFrom(smtpFrom);
                    smtp.SetHeaders(receiptHeaders);
                    smtp.SetMessage(receipt);
                    smtp.SetSendTo(address);
                    smtp.Send();
                }
                catch (EngineException mailEx) {
                    string id = "Could not mail asynchronous receipt: " + mailEx.GetDescription();
                    throw new EngineException(761, id);
                }
            } else {
                string id = "Unrecognized value for ReceiptDeliveryOption: " + ReceiptDeliveryOption;
                throw new EngineException(ErrorNotImplemented, id);
            }
        }

        /// <summary>
        /// Completes the exchange after BuildReceipt. Without Disposition-Notification-To, only a
        /// 200 OK is sent. With ReceiptDeliveryOption, a 200 OK is sent and then the receipt is
        /// posted or mailed. With Disposition-Notification-To and no ReceiptDeliveryOption, the
        /// receipt itself is the HTTP reply. No 200 is sent if one already was. Delivery errors are
        /// logged, InSitu status files are written, and only then is the error thrown.
        /// </summary>
        public virtual void SendResponse()
        {
            EngineException error = null;
            bool send200message = false;
            if (StringUtil.IsNullOrEmpty(DispositionNotificationTo)) {
                if (LogEnabled(StatusLogLevel)) {
                    if (acknowledged) {
                        LogWriter.WriteString(".log", "Request was already acknowledged. No response to send.\r\n");
                    } else {
                        LogWriter.WriteString(".log", "200 OK returned to client (no receipt requested).\r\n");
                    }
                }
                send200message = !acknowledged;
            }
            if (!ReceiptDeliveryOption.Equals("")) {
                if (LogEnabled(StatusLogLevel)) {
                    if (acknowledged) {
                        LogWriter.WriteString(".log", "200 OK already returned to client.\r\nAsynchronous receipt to " + ReceiptDeliveryOption + " requested.\r\n");
                    } else {
                        LogWriter.WriteString(".log", "200 OK returned to client.\r\nAsynchronous receipt to " + ReceiptDeliveryOption + " requested.\r\n");
                    }
                }
                send200message = !acknowledged;
            }
            if (send200message) {
                SendOkResponse();
            }
            // The receipt is logged before delivery, so it is on record even when sending fails.
            LogMdn();
            if (!DispositionNotificationTo.Equals("") && ReceiptDeliveryOption.Equals(""))
            {
                HttpEnvironment httpContext = httpEnvironment;
                if (httpContext == null) {
                    throw new EngineException(721, "There is no HTTP environment in which to send a response.");
                }
                HttpResponse httpResponse = httpContext.Response;
                if (httpResponse == null) {
                    throw new EngineException(721, "There is no HTTP session in which to send a response.");
                }
                // A synchronous reply needs a built receipt, so BuildReceipt must run first.
                if (Receipt == null) {
                    throw new EngineException(705, "There is no receipt to send.");
                }
                try {
                    // The receipt's header text is split into name/value pairs, each added as an
                    // HTTP response header, and Content-Length is set from the body bytes.
                    HeaderEncoder2 mimeHelper = new HeaderEncoder2();
                    mimeHelper.SetText(Receipt.GetContentType());
                    mimeHelper.Parse();
                    for (int i = 0; i < mimeHelper.GetCount(); i++) {
                        httpResponse.AddHeader(mimeHelper.GetName(i), mimeHelper.GetValue(i));
                    }
                    httpResponse.AddHeader("Content-Length", (Receipt.GetData().Length.ToString() ?? ""));
                    httpResponse.WriteBytes(Receipt.GetData());
                    httpResponse.Flush();
                    // A failure while closing or flushing is only logged, since the receipt has
                    // already been written.
                    try {
                        if (closeResponseStream) {
                            httpResponse.Close();
                        }
                        else {
                            httpContext.Flusher.Flush();
                        }
                    }
                    catch (Exception closeEx) {
                        if (warnOnMdnFailure) {
                            LogWriter.WriteString(".wrn", "Error in closing response: " + closeEx.Message);
                        }
                        else {
                            LogError("Error in closing response: " + closeEx.Message);
                        }
                    }
                }
                catch (Exception sendEx) {
                    if (warnOnMdnFailure) {
                        if (LogEnabled(ErrorsLogLevel)) {
                            LogWriter.WriteString(".wrn", EngineException.GetMessage(sendEx));
                        }
                    }
                    else {
                        LogError(EngineException.GetMessage(sendEx));
                    }
                    if (sendEx is EngineException) {
                        error = (EngineException)sendEx;
                    }
                    else {
                        string id = "Cannot send response: " + EngineException.GetMessage(sendEx);
                        error = new EngineException(sendEx, 771, id);
                    }
                }
            }
            else if (!DispositionNotificationTo.Equals("") && !ReceiptDeliveryOption.Equals(""))
            {
                try {
                    SendAsyncMdn(ReceiptDeliveryOption, Receipt.GetData(), Receipt.GetContentType());
                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".log", "Asynchronous receipt delivered successfully.\r\n");
                    }
                }
                catch (Exception asyncEx) {
                    // A delivery failure writes the debug trace and stack trace to .debug and the
                    // message to .log, and also writes the message to .wrn or .err depending on
                    // WarnOnMDNFailure.
                    string logMessage = "FAILURE delivering asynchronous receipt: " + EngineException.GetMessage(asyncEx);

                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".debug", debugInfo);
                    }

                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".debug", asyncEx.StackTrace);
                    }

                    if (LogEnabled(StatusLogLevel)) {
                        LogWriter.WriteString(".log", logMessage);
                    }

                    if (LogEnabled(ErrorsLogLevel)) {
                        LogWriter.WriteString(warnOnMdnFailure ? ".wrn" : ".err", logMessage);
                    }

                    if (asyncEx is EngineException) {
                        error = (EngineException)asyncEx;
                    }
                    else {
                        string id = "Exception: " + EngineException.GetMessage(asyncEx);
                        error = new EngineException(asyncEx, 771, id);
                    }
                }
            }
            if (InSituRequest != null) {
                WriteStatusFiles(error);
            }
            else {
                debugInfo += "[AS2Receiver] Not doing InSitu currently.\r\n";
            }
            if (error != null) {
                throw error;
            }
        }

        /// <summary>
        /// Returns the text after the first case-insensitive occurrence of name at or after start,
        /// up to the nearest terminator character or the end; if name is absent, the result is an
        /// empty string. Example: name 'protocol="' and terminator '"' applied to
        /// 'multipart/signed; protocol="application/pkcs7-signature"' give
        /// 'application/pkcs7-signature'.
        /// </summary>
        private static string ExtractParameter(string text, int start, string name, string terminators)
        {
            int i = text.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(name.ToLower(System.Globalization.CultureInfo.InvariantCulture), start, StringComparison.Ordinal);
            if (i == -1)
            {
                return "";
            }
            int x = i + name.Length;
            int z = text.Length;
            for (int y = 0; y < terminators.Length; y++)
            {
                // Terminators are searched case-sensitively from just after the name, and the
                // smallest position found wins.
                int i2 = text.IndexOf(terminators[y], x);
                if (i2 != -1 && z > i2)
                {
                    z = i2;
                }
            }
            return StringUtil.Substring(text, x, z);
        }

        private bool HasCertificate()
        {
            return certificate != null;
        }

        /// <summary>
        /// Answers a restart query with status 200 and a Content-Length equal to the bytes already
        /// stored for the ETag; no body is written.
        /// </summary>
        private void SendRestartResponse(long length)
        {
            HttpEnvironment httpContext = httpEnvironment;
            if (httpContext == null) {
                throw new EngineException(721, "There is no HTTP environment in which to send a response.");
            }
            // Accept-Encoding is removed from the request headers first; if the collection
            // refuses, the error is ignored.
            try
            {
                httpContext.Request.Headers.Remove("Accept-Encoding");
            }
            catch { }
            HttpResponse httpResponse = httpContext.Response;
            if (httpResponse == null) {
                throw new EngineException(721, "There is no HTTP session in which to send a response.");
            }
            try {
                httpResponse.StatusCode = 200;
                httpResponse.AddHeader("Content-Length", (length.ToString() ?? ""));
                try {
                    if (closeResponseStream) {
                        httpResponse.Close();
                    }
                    else {
                        httpContext.Flusher.Flush();
                    }
                }
                catch (Exception closeEx) {
                    LogError("Error in closing response: " + closeEx.Message);
                }
            }
            catch (Exception sendEx) {
                throw new EngineException(771, EngineException.GetMessage(sendEx));
            }
        }

        /// <summary>
        /// Restores per-message fields and many settings to their defaults, and recreates the
        /// sender and part parser with syncRoot. It leaves alone the event sink, the HTTP
        /// environment, the InSitu spec and info, rolloverCert, the certificate slot selectors,
        /// invalidFilenameAction, mdnDisposition, customData and several decoder options.
        /// </summary>
        public virtual void ResetState() {
            requireSign = false;
            requireEncrypt = false;
            requirePss = false;
            requireOaep = false;
            useStatusCodeOnly = false;
            decodeQuotedPrintable = true;

            decodeTempDirectory = "";
            encryptionAlgorithm = "";
            encryptionPadding = "";
            incomingDir = "";
            logNotes = "";
            mdnMessageId = null;
            requiredAs2To = "";
            logDir = "";
            RequestStream = null;
            ResponseStream = null;
            AsyncMdnFlag = false;
            asyncMdnClientAuth = false;
            user = "";
            password = "";
            authScheme = AuthSchemeBasic;
            parseResponse = true;
            AssumeEncrypted = false;
            AssumeSigned = false;
            requestFile = "";
            logOptions = AllLogLevel;
            MicAlgorithm = MicAlgorithmAuto;
            ReceiptSigningProtocol = ReceiptSigningAsRequested;
            MdnSendingMode = MdnSendingAutomatic;
            CompressionType = CompressionNone;
            receivedMic = null;

            multipleAttachments = false;
            As2Version = "1.2";
            As2From = "";
            As2To = "";
            As2VersionIncoming = "";
            EncodedMessageId = "";
            MessageId = "";
            DispositionNotificationTo = "";
            ReceiptDeliveryOption = "";
            Subject = "";
            SignatureProtocolHeader = "";
            MicHeader = "";
            SenderSignatureAlgorithmValue = "";
            SenderSignatureSchemeValue = "";

            // Clears LogWriter's path and directories, which disables StartLog until a new log
            // directory is set.
            LogWriter.ResetLogFilePath();
            LogWriter.SetDirectoryTemplate("");
            LogWriter.SetResolvedDirectory("");
            Receipt = null;

            mdnFieldNames = new ObjectList();
            mdnFieldValues = new ObjectList();

            mdnWarning = "";
            mdnReportingUa = "";
            errorProcessingFlags = 0;
            errorReportingFlags = 0;
            processingFlags = NoDataProcessedFlag;
            acceptAnySignerCert = false;
            certificate = null;
            signingCert = null;
            recipientCert = null;
            secondaryCert = null;
            signerCert = null;
            secondarySignerCert = null;
            sslCert = null;
            trustedCert = null;
            secondaryTrustedCert = null;
            acceptAnyServerCert = false;
            signWithSecondary = false;
            processMimeHeaders = true;
            hashLogNames = false;
            detectDuplicates = false;
            warnOnMdnFailure = false;
            encryptionType = "";
            signatureType = "";
            fileName = "";
            payloadPath = "";
            payloadPart = new MimePart2();
            dataDir = null;
            contentType = "";
            smtpSubject = "Message Disposition Notification";
            smtpServer = "";
            smtpFrom = "";
            debugInfo = "";
            inSituMyId = "";
            inSituRequestDir = "";
            inSituLogDir = "";
            inSituStatusDir = "";
            inSituArchiveDir = "";
            inSituPayloadDir = "";

            Headers = new ObjectList();
            responseBody = ProcessorBase.EmptyBytes;
            acknowledged = false;
            useCryptoApi = false;
            As2FromHeader = "AS2-From";
            As2ToHeader = "AS2-To";
            As2VersionHeader = "AS2-Version";
            EdiintFeaturesHeader = "EDIINT-Features";
            closeStreamAfterProcessing = true;
            bufferRequest = true;
            proxyConfig = new FirewallHandle();
            asyncSender = null;
            partParser = null;
            decoder = null;
            normalizeMic = false;
            closeResponseStream = false;
            // The new helpers start without the options applied to the old ones, such as MaxParts,
            // AsyncMDNTimeout, From and the proxy items.
            partParser = new HttpContextWrapper(syncRoot);
            asyncSender = CreateSender(this, syncRoot);
            signerCaCerts.Clear();
        }

        /// <summary>
        /// Sends a plain 200 OK. When a synchronous receipt is expected
        /// (Disposition-Notification-To set and no ReceiptDeliveryOption), it returns without
        /// writing so the receipt can be the reply. acknowledged is set in the finally block, even
        /// when writing fails.
        /// </summary>
        public void SendOkResponse() {
            if (DispositionNotificationTo != null && DispositionNotificationTo.Length > 0 && ReceiptDeliveryOption.Equals("")) {
                return;
            }
            HttpEnvironment httpContext = httpEnvironment;
            if (httpContext == null) {
                throw new EngineException(721, "There is no HTTP environment in which to send a response.");
            }
            HttpResponse httpResponse = httpContext.Response;
            if (httpResponse == null) {
                throw new EngineException(721, "There is no HTTP session in which to send a response.");
            }
            if (LogEnabled(StatusLogLevel)) {
                if (StringUtil.IsNullOrEmpty(DispositionNotificationTo)) {
                    LogWriter.WriteString(".log", "200 OK returned to client (no receipt requested).\r\n");
                }
                else if (!ReceiptDeliveryOption.Equals("")) {
                    LogWriter.WriteString(".log", "200 OK returned to client.\r\nAsynchronous receipt to " + ReceiptDeliveryOption + " requested.");
                }
            }
            try {
                httpResponse.StatusCode = 200;
                // The Content-Length of 6 matches the six characters of '200 OK'.
                if (!useStatusCodeOnly) {
                    httpResponse.AddHeader("Content-Length", "6");
                    httpResponse.WriteText("200 OK");
                }
                else {
                    httpResponse.AddHeader("Content-Length", "0");
                }
                httpResponse.Flush();
                try {
                    if (closeResponseStream) {
                        httpResponse.Close();
                    }
                    else {
                        httpContext.Flusher.Flush();
                    }
                }
                catch (Exception closeEx) {
                    LogError("Error in closing response: " + closeEx.Message);
                }
                return;
            }
            catch (Exception sendEx) {
                throw new EngineException(771, EngineException.GetMessage(sendEx));
            }
            finally {
                acknowledged = true;
            }
        }

        /// <summary>
        /// Gives the decoder each non-null signer slot, primary first; callers must already have
        /// created the decoder.
        /// </summary>
        private void UpdateSignerCerts()
        {
            ObjectList parameterList = new ObjectList();
            if (signerCert != null) {
                parameterList.Add(signerCert);
            }
            if (secondarySignerCert != null) {
                parameterList.Add(secondarySignerCert);
            }
            decoder.SetCertificates(parameterList);
        }

        /// <summary>
        /// Decodes the secure layers of the body into sink or a file. It configures a fresh
        /// SmimeDecoder from the settings, runs it, and copies the payload details into
        /// payloadPart. A decoder exception is mapped to processingFlags bits and an
        /// EngineException. That error is thrown only after the encryption, compression and
        /// signature details are recorded, so the receipt and logs can describe a failed message.
        /// </summary>
        private void DecodeSecureMessage(StreamHelper sink)
        {
            decoder = new SmimeDecoder(this, syncRoot, sink, true, requireEncrypt, requireSign);
            decoder.SetCharset(GetCharset());
            // When no MIC algorithm name is chosen, the decoder gets DigestDefault (0).
            string messageDigest = GetMicAlgorithmName();
            bool messageDigestSpecified = !messageDigest.Equals("");
            decoder.SetOutputPending(true);
            decoder.SetDigestAlgorithm(messageDigestSpecified ? GetDigestId(messageDigest) : DigestDefault);
            decoder.SetRecipientCertificate(certificate);
            decoder.SetRolloverCertificate(rolloverCert);
            UpdateSignerCerts();
            decoder.SetCreateOutputFile(decodeQuotedPrintable);
            // Output goes to DecodeTempDirectory when it is set, and to incomingDir otherwise.
            decoder.SetOutputFileName(decodeTempDirectory.Length > 0 ? decodeTempDirectory : incomingDir);
            decoder.SetRequireCertificate(normalizeMic);
            decoder.SetOutputBufferSize(filenameSource);
            // The decoder gets LogWriter only when payload logging is enabled.
            decoder.SetLogger(LogEnabled(PayloadLogLevel) ? LogWriter : null);
            decoder.SetAllowMissingCerts(acceptAnyHashAlgorithm);
            decoder.SetRequiredSignatureAlgorithms(requiredSignatureAlgorithms);
            decoder.SetUnchunkTransfer(processChunkedEncoding);
            EngineException error = null;
            try {
                decoder.ProcessMessage(GetHeaderText(), RequestStream);
                // With CloseStreamAfterProcessing on, the decoded output is flushed after a
                // successful run.
                if (closeStreamAfterProcessing) {
                    decoder.FlushOutput();
                }
                // A certificate-exchange document is recognised from the decoded headers. In that
                // case the payload fields are not filled, and ProcessCertExchange runs at the end.
                isCertExchange = (decoder.GetCurrentHeaders().IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0);
                if (!isCertExchange) {
                    // The decoder's GetOutputCharset value is used as the path of the written
                    // payload, and GetOutputFormat as the file name.
                    payloadPath = fileName = decoder.GetOutputCharset();
                    payloadPart.SetData(decoder.GetOutputBytes());
                    payloadPart.SetContentType(decoder.GetOutputText());
                    payloadPart.SetFileName(decoder.GetOutputFormat());
                    payloadPart.SetDescription(payloadPath);
                    payloadPart.SetContentIdValue(fileName);
                    // AlternateCharsetNames maps a payload description, here the payload path, to
                    // a charset. Both are lower-cased; when the list contains the description, the
                    // ';'-separated entry starting with 'description:' supplies the charset.
                    // Example: description 'in/a.edi' with the list 'in/a.edi:windows-1252' sets
                    // the charset to windows-1252.
                    if (!StringUtil.IsNullOrEmpty(alternateCharsetNames) && !StringUtil.IsNullOrEmpty(payloadPart.GetDescription())) {
                        string cs = alternateCharsetNames.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        string csn = payloadPart.GetDescription().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        if (cs.Contains(csn)) {
                            string [] paramValue = StringUtil.Split(cs, ";", true);
                            for (int i = 0; i < paramValue.Length; i++) {
                                if (paramValue[i].StartsWith(csn+":", StringComparison.Ordinal)) {
                                    payloadPart.SetCharset(paramValue[i].Substring(csn.Length+1));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (EngineException decodeEx) {
                // After a failure, the rest of a logging stream is read and discarded so the .req
                // log still holds the complete request.
                if (RequestStream is LoggingStream) {
                    try {
                        byte[] b = new byte[DefaultBufferSize];
                        while (RequestStream.Read(b) > 0) { }
                    }
                    catch (Exception) { }
                }
                try {
                    decoder.FlushOutput();
                }
                catch (Exception) { }
                // When output went to a directory, a partially written output file is deleted.
                if (decodeTempDirectory.Length > 0 || incomingDir.Length > 0) {
                    if (decoder.GetOutputCharset().Length > 0) {
                        new FilePath(decoder.GetOutputCharset()).Delete();
                    }
                }
                string errorMessage = decodeEx.GetDescription();
                int errorCode = decodeEx.GetCode();
                // The exception type chooses the failure kind. DbOperationException means
                // decryption, DbAccessException decompression, and DbConnectionException
                // authentication, integrity or write failure by error code.
                // InvalidFilenameException passes through unchanged; anything else is unexpected.
                // Decryption failures other than missing data, and all decompression failures,
                // produce an error regardless of errorProcessingFlags.
                if (decodeEx is DbOperationException) {
                    if (errorCode == MissingDataErrorCode) {
                        processingFlags |= DecryptionFailedFlag;
                        if ((errorProcessingFlags & DecryptionFailedFlag) == NoErrors) {
                            error = new EngineException(decodeEx, 712, "Unable to decrypt data: Missing data (check content-length).");
                        }
                    }
                    else {
                        processingFlags |= DecryptionFailedFlag;
                        error = new EngineException(decodeEx, 712, errorMessage);
                    }
                }
                else if (decodeEx is DbAccessException) {
                    processingFlags |= DecompressionFailedFlag;
                    error = new EngineException(decodeEx, 712, errorMessage);
                }
                else if (decodeEx is DbConnectionException) {
                    if (errorCode == ErrorCodes.ErrorCode201) {
                        processingFlags |= AuthenticationFailedFlag;
                        if ((errorProcessingFlags & AuthenticationFailedFlag) == NoErrors) {
                            error = new EngineException(decodeEx, 731, "Unable to authenticate signature: " + errorMessage);
                        }
                    }
                    else if (errorCode == MissingDataErrorCode) {
                        processingFlags |= IntegrityFailedFlag;
                        if ((errorProcessingFlags & IntegrityFailedFlag) == NoErrors) {
                            error = new EngineException(decodeEx, 732, "Unable to verify content integrity: Missing data (check content-length).");
                        }
                    }
                    else if (errorCode == ErrorWriteFailed) {
                        processingFlags |= WriteFailedFlag;
                        if ((errorProcessingFlags & WriteFailedFlag) == NoErrors) {
                            error = new EngineException(decodeEx, ErrorWriteFailed, "Unable to write incoming file: " + errorMessage);
                        }
                    }
                    else {
                        processingFlags |= IntegrityFailedFlag;
                        if ((errorProcessingFlags & IntegrityFailedFlag) == NoErrors) {
                            error = new EngineException(decodeEx, 732, "Unable to verify content integrity: " + errorMessage);
                        }
                    }
                }
                else if (decodeEx is InvalidFilenameException) {
                    error = decodeEx;
                }
                else {
                    processingFlags |= UnexpectedErrorFlag;
                    error = new EngineException(decodeEx);
                }
            }
            // Security details are recorded even after a failure, so the receipt, logs and InSitu
            // checks describe what was received.
            if (decoder.GetEncryptedHeaderBlock().Length > 0) {
                encryptionAlgorithm = decoder.GetCipherOid();
                encryptionPadding = decoder.GetCipherParameters();
                encryptionType = "application/pkcs7-mime";
            }
            if (decoder.GetCompressedHeaders().Length > 0) {
                CompressionType = CompressionZlib;
            }
            string signatureHeaders = decoder.GetSignatureHeaders();
            if (signatureHeaders.Length > 0) {
                SenderSignatureAlgorithmValue = decoder.GetSignatureAlgorithm();
                SenderSignatureSchemeValue = decoder.GetSignerCertFile();
                // signatureType is set only when 'multipart/signed' occurs after the start of the
                // signature headers.
                int found = signatureHeaders.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal);
                if (found > 0) {
                    signatureType = ExtractParameter(signatureHeaders, found, "protocol=\"", "\"");
                    // With no signer certificate configured, the verifying certificate is adopted
                    // outright under AcceptAnySignerCert, or otherwise only when one of the
                    // SignerCACert entries issued it. If neither applies, UnexpectedErrorFlag is
                    // set and a 731 error is raised, unless an earlier error is already pending.
                    if (signerCert == null && secondarySignerCert == null && acceptAnySignerCert) {
                        signerCert = decoder.GetVerifierCertificate();
                    } else if (signerCert == null && secondarySignerCert == null && !acceptAnySignerCert) {
                        if (IsTrustedByCa(decoder.GetVerifierCertificate())) {
                            signerCert = decoder.GetVerifierCertificate();
                        }
                        else {
                            processingFlags |= UnexpectedErrorFlag;
                            if (error == null) {
                                string errorMessage = "Unable to authenticate signature: a signature was found in the request and SignerCert was not specified.";
                                error = new EngineException(731, errorMessage);
                            }
                        }
                    }
                }
            }
            if (error != null) {
                throw error;
            }
            // Reached only without an error; the MIC comes from the decoder.
            receivedMic = decoder.GetDigestBytes();
            ObjectList headerList = new ObjectList();
            HeaderEncoder2.ParseHeaders(headerList, decoder.GetCurrentHeaders());
            string strContentType = SecureMailMessage.FindHeaderValue(headerList, "Content-Type");
            // The decoded Content-Type decides whether the payload holds several parts and whether
            // it looks like an MDN sent to the wrong address.
            if (strContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/related", StringComparison.Ordinal) != -1) {
                multipleAttachments = true;
            }
            if (strContentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("disposition-notification", StringComparison.Ordinal) != -1) {
                logNotes += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
            }
            if (isCertExchange) {
                ProcessCertExchange(decoder.GetOutputBytes(), decoder.GetCurrentHeaders());
            }
        }

        /// <summary>
        /// Returns true when any configured CA string loads to a certificate that signed cert. A CA
        /// that fails to load or compare is skipped, and a null cert or list gives false.
        /// </summary>
        private bool IsTrustedByCa(CertificateHandle cert)
        {
            if (signerCaCerts == null || cert == null)
                return false;
            for (int i = 0; i < signerCaCerts.Size(); i++)
            {
                string str = (string)signerCaCerts.Get(i);
                CertificateHandle caCert = new CertificateHandle(7, str, "", "*");
                try
                {
                    if (KeyIdentifierHelper.IsSignedBy(cert.GetEncoded(), caCert.GetEncoded()))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a MIC algorithm name to the decoder's id by exact lower-case match: sha1 1, md5 2,
        /// sha-224 3, sha-256 4, sha-384 5, sha-512 6. Other spellings, such as 'sha256', get
        /// DigestDefault (0).
        /// </summary>
        private int GetDigestId(string name)
        {
            if (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha1"))
            {
                return DigestSha1;
            }
            if (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("md5"))
            {
                return DigestMd5;
            }
            if (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-256"))
            {
                return 4;
            }
            if (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-384"))
            {
                return 5;
            }
            if (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-512"))
            {
                return 6;
            }
            if (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("sha-224"))
            {
                return 3;
            }
            return DigestDefault;
        }

        /// <summary>
        /// Makes sure a body stream and headers exist before processing. It reads from the HTTP
        /// request when no stream was set, and throws 704 when none is present. With an empty
        /// header list, the headers are read from the stream itself, and the header fields are
        /// parsed again if Message-Id is still empty.
        /// </summary>
        protected internal void EnsureRequestRead()
        {
            if (RequestStream == null) {
                ReadHttpRequest();
            }
            if (RequestStream == null) {
                throw new EngineException(704, "No request present.");
            }
            if (Headers.Size() == 0)
            {
                ByteBuffer tempHeaders = new ByteBuffer();
                try
                {
                    // Reads byte by byte until two CRLF pairs follow each other, which ends the
                    // header block; the body then starts at the next byte of the stream. Example:
                    // 'A: b' CRLF 'X: y' CRLF CRLF stops after the final LF. End of stream, or
                    // more than 5000 header bytes, throws.
                    bool firstCRLFread = false;
                    while (true)
                    {
                        int c = RequestStream.ReadByte();
                        if (c == -1 || tempHeaders.Length() > 5000)
                        {
                            throw new EngineException(ErrorNotImplemented, "Invalid headers: no message headers.");
                        }
                        tempHeaders.AppendByte(c);

                        if (c == '\r')
                        {
                            c = RequestStream.ReadByte();
                            tempHeaders.AppendByte(c);
                            if (c == '\n')
                            {
                                if (firstCRLFread) {
                                    break;
                                }
                                firstCRLFread = true;
                                continue;
                            }
                        }
                        // Any byte that does not complete a CRLF breaks the run, so the next CRLF
                        // counts as a first one again.
                        firstCRLFread = false;
                    }
                }
                catch (System.IO.IOException ex)
                {
                    string id = "Cannot read request stream: " + EngineException.GetMessage(ex);
                    throw new EngineException(703, id);
                }
                SetHeadersFromText(tempHeaders.ToText());
            }
            if (StringUtil.IsNullOrEmpty(MessageId)) {
                ParseHeaders();
            }
        }

        /// <summary>
        /// Removes the first '-duplicate-' and the digits after it, undoing the suffix
        /// GetUniqueFileName adds. Example: 'edi-duplicate-12.dat' gives 'edi.dat'; names without
        /// the marker are returned unchanged.
        /// </summary>
        private string RemoveDuplicateSuffix(string name)
        {
            int i = name.IndexOf("-duplicate-", StringComparison.Ordinal);
            if (i >= 0)
            {
                int x = i + TextLength("-duplicate-");
                int z = 0;
                for (; x + z < TextLength(name) && Char.IsDigit(name[x + z]); z++) { }
                return StringUtil.Substring(name, 0, i) + StringUtil.Substring(name, x + z);
            }
            return name;
        }

        /// <summary>
        /// Builds a path in directory that does not exist yet for an incoming name. The name is
        /// reduced to its leaf, and an empty, '.' or '..' name becomes defaultName. The name is
        /// split at the first '.', so 'order.x12.txt' in 'in' gives base 'in/order' and extension
        /// '.x12.txt'; if that file exists, the result is 'in/order-duplicate-1.x12.txt'. If
        /// finding a free name throws, the plain combined path is returned.
        /// </summary>
        public static string ResolveFilePath(string directory, string name, string defaultName)
        {
            string filenameWithoutExtension = "";
            string filenameExtension = "";
            if (StringUtil.IsNullOrEmpty(name))
            {
                name = defaultName;
            }
            name = GetLeafName(name);
            if (StringUtil.IsNullOrEmpty(name) || name.Equals(".") || name.Equals(".."))
            {
                name = defaultName;
            }
            int period = name.IndexOf(".", StringComparison.Ordinal);
            if (period > -1)
            {
                filenameWithoutExtension = System.IO.Path.Combine(directory, StringUtil.Substring(name, 0, period));
                filenameExtension = StringUtil.Substring(name, period);
            }
            else
            {
                filenameWithoutExtension = System.IO.Path.Combine(directory, name);
                filenameExtension = "";
            }
            string dir = filenameWithoutExtension + filenameExtension;
            try
            {
                dir = GetUniqueFileName(filenameWithoutExtension, filenameExtension);
            }
            catch (Exception) { }
            return dir;
        }

        /// <summary>
        /// Keeps only the text after the last '/' or '\'. If what remains still counts as a rooted
        /// path on this platform, Path.GetFileName trims it further.
        /// </summary>
        private static string GetLeafName(string name)
        {
            string leaf = name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            if (leaf.Length > 0 && System.IO.Path.IsPathRooted(leaf))
            {
                leaf = System.IO.Path.GetFileName(leaf);
            }
            return leaf;
        }

        /// <summary>
        /// Tries baseName plus extension, then baseName-duplicate-1 plus extension, then -2 and so
        /// on, until a name does not exist. Call sites hold FileLock so the name stays free until
        /// the file is moved there.
        /// </summary>
        private static string GetUniqueFileName(string baseName, string extension)
        {
            string sz = baseName + extension;
            FilePath zk = new FilePath(sz);
            for (int i = 1; zk.Exists() && i <= Int32.MaxValue; i++)
            {
                sz = baseName + "-duplicate-" + i + extension;
                zk = new FilePath(sz);
            }
            return sz;
        }

        /// <summary>
        /// Final checks after a successful parse. RequireAS2To must equal AS2-To exactly; then
        /// signature, encryption, the PSS scheme and the OAEP padding are checked in that order,
        /// and the first failure throws 773. When incomingDir is set, each attachment is then moved
        /// there.
        /// </summary>
        private void ValidateAndExport()
        {
            if (!requiredAs2To.Equals("") && !As2To.Equals(requiredAs2To))
            {
                string id = "Post to unkown trading partner " + As2To + ". Post was from " + As2From + ".";
                throw new EngineException(773, id);
            }
            if (requireSign && GetSignatureType().Equals(""))
            {
                processingFlags |= InsufficientSecurityFlag;
                string id = "A signature was expected and not provided.";
                throw new EngineException(773, id);
            }
            if (requireEncrypt && GetEncryptionType().Equals(""))
            {
                processingFlags |= InsufficientSecurityFlag;
                string id = "Encryption was expected, and an unencrypted message was received.";
                throw new EngineException(773, id);
            }
            if (requirePss && !"RSASSA-PSS".Equals(SenderSignatureSchemeValue))
            {
                processingFlags |= InsufficientSecurityFlag;
                string id = "RSASSA-PSS signature scheme was expected, and an " + (StringUtil.IsNullOrEmpty(SenderSignatureSchemeValue) ? "unsigned" : SenderSignatureSchemeValue + " scheme") + " message was received.";
                throw new EngineException(773, id);
            }
            if (requireOaep && !"RSAES-OAEP".Equals(encryptionPadding))
            {
                processingFlags |= InsufficientSecurityFlag;
                string id = "RSAES-OAEP encryption padding scheme was expected, and an " + (StringUtil.IsNullOrEmpty(encryptionPadding) ? "unencrypted" : encryptionPadding + " scheme") + " message was received.";
                throw new EngineException(773, id);
            }
            if (!incomingDir.Equals(""))
            {
                // Each attachment is moved under FileLock to a unique name (default
                // '_attachment.dat'), and the part is given its new path. A failed move is
                // skipped, but if not every part was written, the method throws 774.
                int written = 0;
                payloadPart.GetContentId();
                try
                {
                    ObjectList attachments = partParser.GetParts();
                    for (int i = 0; i < attachments.Size(); i++)
                    {
                        ContentTypeParser part = (ContentTypeParser)attachments.Get(i);
                        string tempFile = part.GetDataFile();
                        string partName = part.GetFileName();
                        try
                        {
                            // FileLock is static, so concurrent receivers in the process cannot
                            // pick the same free name between the existence check and the move.
                            lock (FileLock)
                            {
                                string targetFile = ResolveFilePath(incomingDir, partName, "_attachment.dat");
                                FilePath src = new FilePath(tempFile);
                                FilePath dest = new FilePath(targetFile);
                                part.SetFileName(dest.GetAbsolutePath());
                                HashtableHelper.MoveFile(src, dest);
                            }
                            written++;
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception ex)
                {
                    string id = "Unable to write the incoming data to the directory specified in partner profile:" + EngineException.GetMessage(ex);
                    throw new EngineException(ex, 774, id);
                }
                if (written != partParser.GetParts().Size())
                {
                    string id = "Unable to write incoming data.";
                    throw new EngineException(774, id);
                }
                // In the multipart flow, fileName names the .mime file the parts were parsed from,
                // which is no longer needed once they are exported.
                new FilePath(fileName).Delete();
            }
        }

        /// <summary>
        /// Applies a partner profile. The 'self' profile supplies this receiver's own key and the
        /// expected AS2-To. Any other profile supplies the partner's certificates (unless InSitu is
        /// active, where any server certificate is accepted instead), a 'Received' log folder, the
        /// require flags and the incoming directory.
        /// </summary>
        private void ApplyProfile(ProfileManager profile)
        {
            if (profile.GetCurrentPartner().Equals("self"))
            {
                if (profile.GetEncryptionCert() != null)
                {
                    SetSigningCert(profile.GetEncryptionCert());
                }
                if (profile.GetOrganization() != null)
                {
                    requiredAs2To = profile.GetOrganization();
                    return;
                }
            }
            else
            {
                if (!StringUtil.IsNullOrEmpty(inSituRequestDir))
                {
                    acceptAnyServerCert = true;
                }
                else
                {
                    // For verification, the partner's signing certificate is preferred and its
                    // encryption certificate is the fallback. For the trusted server certificate,
                    // the SSL certificate is preferred the same way.
                    if (profile.GetSigningCert() != null)
                    {
                        SetEncryptionCert(profile.GetSigningCert());
                    }
                    else if (profile.GetEncryptionCert() != null)
                    {
                        SetEncryptionCert(profile.GetEncryptionCert());
                    }
                    if (profile.GetSslCert() != null)
                    {
                        SetTrustedCert(profile.GetSslCert());
                    }
                    else if (profile.GetEncryptionCert() != null)
                    {
                        SetTrustedCert(profile.GetEncryptionCert());
                    }
                }
                if (profile.GetLogsPath() != null)
                {
                    try
                    {
                        // Logs go to a 'Received' subfolder of the profile's log path, created on
                        // demand; an IO failure throws 701.
                        FilePath file = new FilePath(profile.GetLogsPath(), "Received");
                        if (!file.Exists())
                        {
                            file.MakeDirectories();
                        }
                        if (file.Exists() && file.IsDirectory())
                        {
                            SetLogDirectory(file.GetAbsolutePath());
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        string id = "Uanble to access the log directory " + profile.GetLogsPath() + FilePath.Separator + "Received.";
                        throw new EngineException(701, id);
                    }
                }
                // Profile requirements only switch checks on; a false value leaves an earlier true
                // setting in place.
                if (profile.GetRequireEncrypt())
                {
                    requireEncrypt = true;
                }
                if (profile.GetRequireSign())
                {
                    requireSign = true;
                }
                if (profile.GetIncomingPath() != null)
                {
                    incomingDir = profile.GetIncomingPath();
                }
            }
        }

        /// <summary>
        /// Answers a restart query. After reading the headers and opening the log, it reports the
        /// size of the file stored for the request's ETag; without an ETag it sends nothing.
        /// </summary>
        public void ProcessRestartRequest()
        {
            EnsureRequestRead();

            StartLog();
            string etag = GetEtag();
            if (etag.Length > 0)
            {
                FilePath file = new FilePath(System.IO.Path.Combine(logDir, SanitizeName(etag, false)));
                long fileLength = 0;
                if (file.Exists())
                {
                    fileLength = file.Length;
                }
                SendRestartResponse(fileLength);
            }
        }

        /// <summary>
        /// After UnquoteHeaderValue, a leading '&lt;' and a trailing '&gt;' are removed, so
        /// '&lt;id-1&gt;' becomes 'id-1'.
        /// </summary>
        private string GetEtag()
        {
            string etag = As2Sender.UnquoteHeaderValue(GetHeader("Etag"));
            if (etag.StartsWith("<", StringComparison.Ordinal))
            {
                etag = StringUtil.Substring(etag, 1);
            }
            if (etag.EndsWith(">", StringComparison.Ordinal))
            {
                etag = StringUtil.Substring(etag, 0, etag.Length - 1);
            }
            return etag;
        }

        /// <summary>
        /// Processes one incoming message. It clears per-message results, reads the request, then
        /// takes one of three routes. A restart upload is stored under logDir and re-read from
        /// there; a known duplicate returns early; otherwise the body is checked, decoded or saved,
        /// and split into parts. Errors are logged, the InSitu report and security log are written,
        /// and the error is rethrown. Only a successful non-certificate message is then validated,
        /// exported and recorded.
        /// </summary>
        public void ProcessRequest() {
            signWithSecondary = false;
            encryptionType = "";
            signatureType = "";
            CompressionType = CompressionNone;
            mdnMessageId = null;
            requestType = RequestTypeNone;

            if (!useCryptoApi)
            {
                SenderSignatureAlgorithmValue = "";
            }
            SenderSignatureSchemeValue = "";
            bool isSpecifiedRequest = false;
            EngineException error = null;
            bool logRequest = true;
            string ediDocument;
            // A configured RequestFile becomes the body stream, and this method closes it
            // afterwards.
            if (!StringUtil.IsNullOrEmpty(requestFile))
            {
                try
                {
                    RequestStream = new FileInputStream(requestFile);
                    isSpecifiedRequest = true;
                }
                catch (System.IO.IOException openEx)
                {
                    throw new EngineException(751, EngineException.GetMessage(openEx));
                }
            }
            EnsureRequestRead();
            // From here on NoDataProcessedFlag is cleared, so the receipt reflects the real
            // outcome.
            processingFlags = NoErrors;

            StartLog();
            logRequest = true;
            ediDocument = GetHeaderText();
            // Restart handling needs an empty RequestFile, a logDir and an ETag header.
            // Content-Range 'bytes 1000-1999/5000' yields fileLength 1000: the body is appended at
            // that offset in the file named after the sanitized ETag, and the whole file then
            // becomes the request.
            if (StringUtil.IsNullOrEmpty(requestFile) && logDir.Length > 0 && HasHeader("etag"))
            {
                string etag = GetEtag();
                string range = GetHeader("Content-Range");
                long fileLength = 0;
                if (range.Length > 0)
                {
                    int pos = range.IndexOf("bytes", StringComparison.Ordinal) + "bytes".Length;
                    int pos2 = range.LastIndexOf("-", StringComparison.Ordinal);
                    int pos3 = range.IndexOf("/", StringComparison.Ordinal);
                    fileLength = StringUtil.ParseLong(StringUtil.Substring(range, pos, pos2).Trim());
                    StringUtil.ParseLong(StringUtil.Substring(range, pos2 + 1, pos3).Trim());
                    StringUtil.ParseLong(StringUtil.Substring(range, pos3 + 1).Trim());
                }
                FilePath dest = new FilePath(System.IO.Path.Combine(logDir, SanitizeName(etag, false)));
                ByteArraySource file = null;
                try
                {
                    FilePath dir = new FilePath(logDir);
                    if (!dir.Exists())
                    {
                        dir.MakeDirectories();
                    }
                    // The request log is started here, before the stream is copied, and setting
                    // logRequest to false keeps it from being started a second time later.
                    if (LogEnabled(RequestLogLevel))
                    {
                        StartRequestLog(isSpecifiedRequest);
                    }
                    logRequest = false;
                    try
                    {
                        file = new ByteArraySource(dest, "rw");
                        // Without a range, or with an offset of 0, writing starts at the beginning
                        // of the file.
                        if (range.Length > 0 && fileLength > 0)
                        {
                            file.Seek(fileLength);
                        }
                    }
                    catch (System.IO.IOException restartEx)
                    {
                        string id2 = "Unable to open restart log file " + dest.GetAbsolutePath() + ": " + EngineException.GetMessage(restartEx);
                        throw new EngineException(775, id2);
                    }
                    int len = 0;
                    byte[] block = new byte[65536];
                    while ((len = RequestStream.Read(block, 0, block.Length)) > 0)
                    {
                        file.Write(block, 0, len);
                    }
                }
                catch (System.IO.IOException writeEx)
                {
                    string id2 = "Unable to write log file " + dest.GetAbsolutePath() + ": " + EngineException.GetMessage(writeEx);
                    throw new EngineException(701, id2);
                }
                finally
                {
                    // The original stream is closed when this method opened it or when it is a
                    // logging wrapper, which completes the .req log.
                    if (isSpecifiedRequest || RequestStream is LoggingStream) {
                        try {
                            RequestStream.Close();
                        }
                        catch (Exception) {
                            throw new EngineException(ErrorWriteFailed, "Logging file failed to close.");
                        }
                    }
                    if (file != null)
                    {
                        try { file.Close(); }
                        catch (Exception) { }
                    }
                }
                // The stored restart file replaces the request body, and requestFile keeps its
                // path after this call.
                requestFile = dest.GetAbsolutePath();
                try
                {
                    RequestStream = new FileInputStream(requestFile);
                    isSpecifiedRequest = true;
                }
                catch (System.IO.IOException reopenEx)
                {
                    throw new EngineException(751, EngineException.GetMessage(reopenEx));
                }
            }
            else if (detectDuplicates && CheckDuplicate(false) == DuplicateDetected)
            {
                SetMdnWarning("duplicate-document");
                if (LogEnabled(StatusLogLevel))
                {
                    LogWriter.WriteString(".log", "Duplicate document detected.\r\n");
                }
                return;
            }
            try {
                // InSitu testing. The directories are copied in and a matching spec is looked up.
                // If one is found, the request is captured, and a signer certificate file named in
                // the spec's note is loaded from the request directory.
                if (InSituDirs != null) {
                    InSituDirs.SetRequestDirectory(inSituRequestDir);
                    InSituDirs.SetPayloadDirectory(inSituPayloadDir);
                    InSituDirs.SetStatusDirectory(inSituStatusDir);
                    InSituDirs.SetArchiveDirectory(inSituArchiveDir);
                    InSituDirs.SetLogDirectory(inSituLogDir);
                    InSituDirs.SetMyId(inSituMyId);
                    InSituRequest = CreateTestCase();
                    if (InSituRequest != null) {
                        StartInSituCapture(isSpecifiedRequest);
                        if (InSituRequest.note != null && InSituRequest.note != "") {
                            signerCert = new CertificateHandle(System.IO.Path.Combine(inSituRequestDir, InSituRequest.note));
                        }
                    }
                }
                // If a signed receipt is requested with a protocol other than pkcs7-signature,
                // UnsupportedProtocolFlag is set and 733 is thrown, unless that bit is in
                // errorProcessingFlags.
                if (!StringUtil.IsNullOrEmpty(SignatureProtocolHeader) && SignatureProtocolHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pkcs7-signature", StringComparison.Ordinal) == -1)
                {
                    processingFlags |= UnsupportedProtocolFlag;
                    if ((errorProcessingFlags & UnsupportedProtocolFlag) == NoErrors)
                    {
                        string id = "Unsupported signature protocol " + SignatureProtocolHeader + " requested.";
                        throw new EngineException(733, id);
                    }
                }
                // A signed-receipt-micalg is accepted when it mentions sha1 or sha-1, md5, or
                // sha224, sha256, sha384 or sha512 with or without the dash. Otherwise
                // UnsupportedMicFlag is set and 734 is thrown, unless errorProcessingFlags
                // contains that bit.
                if (!StringUtil.IsNullOrEmpty(MicHeader) &&
                    MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha1", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-1", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("md5", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-256", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha256", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-384", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha384", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-512", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha512", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha-224", StringComparison.Ordinal) == -1
                         && MicHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("sha224", StringComparison.Ordinal) == -1
                         )
                {
                    processingFlags |= UnsupportedMicFlag;
                    if ((errorProcessingFlags & UnsupportedMicFlag) == NoErrors)
                    {
                        string id = "Unsupported MIC algorithm(s) requested.";
                        throw new EngineException(734, id);
                    }
                }
                string mimeType = contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                if (logRequest && LogEnabled(RequestLogLevel))
                {
                    StartRequestLog(isSpecifiedRequest);
                }
                // multipart/encrypted is rejected with 711; encrypted content reaches the decoder
                // only as application/pkcs7-mime.
                if (mimeType.StartsWith("multipart/encrypted", StringComparison.Ordinal))
                {
                    string id = "The AS2 message was encrypted with an unknown protocol.";
                    throw new EngineException(711, id);
                }
                // RequireEncrypt or RequireSign sends even a plain body through the decoder, which
                // receives those flags and can reject it.
                if (mimeType.StartsWith("multipart/signed", StringComparison.Ordinal) || mimeType.StartsWith("application/pkcs7-mime", StringComparison.Ordinal)
                         || requireEncrypt || requireSign)
                {
                    DecodeSecureMessage(payloadPart.GetContentSink());
                    // From here on, ediDocument holds the decoded inner headers, which are used
                    // for part splitting and for the Content-Disposition filename.
                    ediDocument = decoder.GetCurrentHeaders();
                }
                else
                {
                    if (mimeType.IndexOf("multipart/related", StringComparison.Ordinal) != -1)
                    {
                        multipleAttachments = true;
                    }
                    isCertExchange = mimeType.IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0;
                    // An unsecured multipart certificate-exchange message is read into memory and
                    // handed to ProcessCertExchange without being saved as a payload.
                    if (multipleAttachments && isCertExchange)
                    {
                        byte[] bytes = ReadPayload(RequestStream);
                        ProcessCertExchange(bytes, GetHeaderText());
                    }
                    else
                    {
                        if (mimeType.IndexOf("disposition-notification", StringComparison.Ordinal) != -1)
                        {
                            logNotes += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
                        }
                        SavePayload();
                    }
                }
                responseBody = ProcessorBase.EmptyBytes;
                if (!isCertExchange)
                {
                    partParser.Reset();
                    // Splitting happens only for multipart/related with ProcessMIMEHeaders on and
                    // no content sink. A payload on disk is renamed to '<name>.mime' and parsed
                    // from the file; an in-memory payload is parsed from its bytes. The first part
                    // becomes the primary payload, and the rest stay in partParser as attachments
                    // for ValidateAndExport.
                    if (processMimeHeaders && multipleAttachments && payloadPart.GetContentSink() == null) {
                        partParser.SetHeaders(ediDocument);
                        if (payloadPath.Length > 0)
                        {
                            FilePath unparsedFile = new FilePath(fileName);
                            FilePath mimeParsedFile = new FilePath(fileName + ".mime");
                            HashtableHelper.MoveFile(unparsedFile, mimeParsedFile);
                            fileName = mimeParsedFile.GetAbsolutePath();
                            // The parser receives the file name as bytes and reads the file itself
                            // through ParseFile.
                            partParser.SetMessage(StringUtil.GetBytes(fileName));
                            partParser.ParseFile();
                        }
                        else
                        {
                            partParser.SetMessage(payloadPart.GetData());
                            partParser.Parse();
                        }
                        ObjectList attachmentsList = partParser.GetParts();
                        if (attachmentsList.Size() > 0) {
                            MessageContent adoc = (MessageContent)attachmentsList.Get(0);
                            attachmentsList.RemoveAt(0);
                            payloadPart.SetContentType(adoc.GetContentType());
                            payloadPath = System.IO.Path.Combine(incomingDir, adoc.GetFileName());
                            payloadPart.SetContentIdFromText(payloadPath);
                            payloadPart.SetDescription(payloadPath);
                            // The primary part goes to the content sink if one is set. Otherwise,
                            // when incomingDir is set, it is moved there under a unique name
                            // (default 'edi.data'); failing both, its bytes and charset stay in
                            // payloadPart.
                            if (payloadPart.GetContentSink() != null)
                            {
                                adoc.SetOutputStream(payloadPart.GetContentSink());
                            }
                            else if (incomingDir.Length > 0)
                            {
                                try
                                {
                                    string tempFile = adoc.GetDataFile();
                                    string partName = adoc.GetFileName();
                                    try
                                    {
                                        lock (FileLock)
                                        {
                                            string targetFile = ResolveFilePath(incomingDir, partName, "edi.data");
                                            FilePath src = new FilePath(tempFile);
                                            FilePath dest = new FilePath(targetFile);
                                            payloadPart.SetContentIdFromText(targetFile);
                                            HashtableHelper.MoveFile(src, dest);
                                        }
                                    }
                                    catch (Exception) { throw; }
                                }
                                catch (Exception copyEx)
                                {
                                    string id = "Unable to write the incoming data to the directory specified in partner profile:" + EngineException.GetMessage(copyEx);
                                    throw new EngineException(copyEx, 774, id);
                                }
                            }
                            else
                            {
                                payloadPart.SetData(adoc.GetBody());
                                payloadPart.SetCharset(adoc.GetCharset());
                            }
                        }
                    } else {
                        // For a single-part payload decoded into a separate temp directory, the
                        // file is moved into incomingDir under a unique name, after any
                        // '-duplicate-N' suffix the temp directory added has been stripped.
                        if (decodeTempDirectory.Length > 0 && !decodeTempDirectory.Equals(incomingDir))
                        {
                            lock (FileLock)
                            {
                                FilePath decodedFile = new FilePath(fileName);
                                if (!StringUtil.IsNullOrEmpty(fileName)) {
                                    string filename2 = RemoveDuplicateSuffix(decodedFile.GetAbsolutePath());
                                    FilePath anotherFile = new FilePath(ResolveFilePath(incomingDir, filename2, "edi.data"));
                                    payloadPart.SetContentIdFromText(anotherFile.GetAbsolutePath());
                                    HashtableHelper.MoveFile(decodedFile, anotherFile);
                                }
                            }
                        }
                        // fileName and payloadPath then take the filename parameter of the decoded
                        // Content-Disposition; for example, 'attachment; filename="po.edi"' gives
                        // po.edi.
                        fileName = GetDispositionFileName(StringUtilities.DecodeHeaderValue(StringUtil.GetHeaderValue(ediDocument, "content-disposition")));
                        payloadPath = fileName;
                    }
                }
            }
            catch (EngineException ew) {
                LogError(EngineException.GetMessage(ew));
                error = ew;
            }
            finally {
                if (InSituRequest != null) {
                    WriteInSituReport(error);
                }
                else {
                    debugInfo += "[AS2Receiver] Finished with ParseRequest. ";
                }
                if (isSpecifiedRequest || RequestStream is LoggingStream) {
                    try {
                        RequestStream.Close();
                    }
                    catch (Exception) {
                        if (error != null) {
                           throw new EngineException(ErrorWriteFailed, "Logging file failed to close.");
                        }
                    }
                }
                LogSecurityInfo();
            }
            if (error != null)
            {
                throw error;
            }
            // Validation and export run only for non-certificate messages, and are skipped while
            // InSitu-MyId is set. The duplicate record is written last, after the import has
            // succeeded.
            if (!isCertExchange)
            {
                if (inSituMyId.Equals(""))
                {
                    ValidateAndExport();
                }
                if (detectDuplicates)
                {
                    CheckDuplicate(true);
                }
            }
        }

        /// <summary>
        /// Looks up the record file for the current Message-Id in the duplicates folder:
        /// DetectDuplicatesFolder, else the resolved log directory, with one trailing separator
        /// removed. An existing file marks a duplicate, and its content is loaded into receivedMic;
        /// if it cannot be read, it is deleted and the check fails. A missing file is created and
        /// filled with the current MIC only when record is true. Other exceptions give
        /// DuplicateCheckFailed.
        /// </summary>
        private int CheckDuplicate(bool record)
        {
            try
            {
                string folder = GetLogFileText().Trim();
                if (!StringUtil.IsNullOrEmpty(detectDuplicatesFolder))
                {
                    folder = detectDuplicatesFolder;
                }
                if (folder.EndsWith("\\", StringComparison.Ordinal) || folder.EndsWith("/", StringComparison.Ordinal))
                {
                    folder = StringUtil.Substring(folder, 0, folder.Length - 1);
                }
                TextBuilder sb = new TextBuilder();
                sb.Append(folder + FilePath.Separator);
                // The file name is the quoted or plain EncodedMessageId, e.g. the folder, a
                // separator, and '{encoded}'.
                if (TryAddTransactionId(sb, "MessageId"))
                {
                    FilePath file = new FilePath(sb.ToText());
                    if (file.Exists())
                    {
                        StreamHelper reader = null;
                        try
                        {
                            reader = new FileInputStream(file);
                            byte[] b = new byte[256];
                            ByteBuffer data = new ByteBuffer();
                            int len = reader.Read(b, 0, b.Length);
                            while (len > 0)
                            {
                                data.Append(b, 0, len);
                                len = reader.Read(b, 0, b.Length);
                            }
                            receivedMic = data.ToArray();
                            reader.Close();
                            reader = null;
                        }
                        catch (Exception)
                        {
                            if (reader != null)
                            {
                                reader.Close();
                            }
                            file.Delete();
                            return DuplicateCheckFailed;
                        }
                        return DuplicateDetected;
                    }
                    // When record is false or the file cannot be created, the method ends with
                    // DuplicateCheckFailed. With no MIC, the record is left as an empty file.
                    if (record && file.CreateNewFile())
                    {
                        StreamHelper fos = null;
                        try
                        {
                            if (receivedMic != null && receivedMic.Length != 0)
                            {
                                fos = new FileOutputStream(file);
                                fos.Write(receivedMic);
                                fos.Flush();
                                fos.Close();
                                fos = null;
                            }
                        }
                        catch (Exception)
                        {
                            if (fos != null)
                            {
                                fos.Close();
                            }
                            file.Delete();
                            return DuplicateCheckFailed;
                        }
                        return DuplicateRecorded;
                    }
                }
            }
            catch (Exception) { }
            return DuplicateCheckFailed;
        }

        /// <summary>
        /// Starts the .req log. The header text is padded with CRLFs until it ends with a blank
        /// line. Then RequestStream is wrapped so each body byte read is also logged, preceded by
        /// the headers unless they go to .headers.
        /// </summary>
        private void StartRequestLog(bool closeOnFinish)
        {
            string d = GetHeaderText();
            // Example: 'A: b' gets two CRLFs, while 'A: b' followed by one CRLF gets one more.
            while (!d.EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                d += CrLf;
            }

            if (logHeadersToSeparateFile)
            {
                LogWriter.WriteString(".headers", d);
            }
            RequestStream = new LoggingStream(RequestStream, LogWriter, ".req", logHeadersToSeparateFile ? null : d, closeOnFinish);
        }

        /// <summary>
        /// Drops the disposition type before the first ';' and returns the filename parameter; for
        /// example, 'attachment; filename=po.edi' gives 'po.edi'.
        /// </summary>
        private string GetDispositionFileName(string disposition)
        {
            int y = disposition.IndexOf(";", StringComparison.Ordinal);
            if (y > 0)
            {
                disposition = StringUtil.Substring(disposition, y + 1);
            }
            return Fact.GetValueByKey(Fact.ParseFacts(disposition), "filename");
        }

        /// <summary>
        /// Stores an unsecured body. Bytes from RequestStream pass through a HashingStream into an
        /// OutputFileStream (temp directory, else incomingDir, or the content sink), optionally
        /// copied into the .dat log. The hash uses the chosen MIC algorithm, or sha1 when none is
        /// chosen, and is kept base64-encoded as receivedMic.
        /// </summary>
        private void SavePayload()
        {
            try
            {
                StreamHelper logger = null;
                if (LogEnabled(PayloadLogLevel))
                {
                    logger = new TeeStream(null, LogWriter, ".dat");
                }

                OutputFileStream wfile = new OutputFileStream(decodeTempDirectory.Length > 0 ? decodeTempDirectory : incomingDir, GetHeaderText(), false, logger, payloadPart.GetContentSink(), this);
                HashingStream md = null;
                string digestFirst = GetMicAlgorithmName();
                if (StringUtil.IsNullOrEmpty(digestFirst))
                {
                    digestFirst = "sha1";
                }
                try
                {
                    md = new HashingStream(digestFirst, wfile);
                    int len = 0;
                    byte[] b = new byte[4096];
                    while ((len = RequestStream.Read(b)) > 0)
                    {
                        md.WriteRange(b, 0, len);
                    }
                    md.Close();
                }
                catch (Exception micEx)
                {
                    string id = "Cannot calculate MIC: " + EngineException.GetMessage(micEx);
                    throw new EngineException(micEx, 751, id);
                }
                receivedMic = StringUtil.Base64Encode(md.GetHash(), false);
                fileName = wfile.GetFileName();
                payloadPath = fileName;
                payloadPart.SetData(wfile.GetBytes());
                payloadPart.SetContentType(wfile.GetContentType());
                payloadPart.SetFileName(wfile.GetOriginalFileName());
                payloadPart.SetDescription(payloadPath);
                payloadPart.SetContentIdValue(fileName);
            }
            catch (Exception ex)
            {
                // A write failure sets WriteFailedFlag. Any other error sets UnexpectedErrorFlag
                // only if no bit is set yet, so a more specific earlier flag is kept.
                if (ex is EngineException && ((EngineException)ex).GetCode() == ErrorWriteFailed)
                {
                    processingFlags |= WriteFailedFlag;
                }
                else if (processingFlags == 0) {
                    processingFlags |= UnexpectedErrorFlag;
                }
                throw new EngineException(ex, EngineException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Reads a whole body into memory, with no output directory, and hashes it with SHA1 for
        /// receivedMic; used for unsecured certificate-exchange messages.
        /// </summary>
        private byte[] ReadPayload(StreamHelper source)
        {
            StreamHelper logger = null;
            if (LogEnabled(PayloadLogLevel))
            {
                logger = new TeeStream(null, LogWriter, ".dat");
            }
            OutputFileStream wfile = new OutputFileStream("", GetHeaderText(), false, logger, null, this);
            HashingStream md = null;
            try
            {
                md = new HashingStream("SHA1", wfile);
                int len = 0;
                byte[] b = new byte[4096];
                while ((len = source.Read(b)) > 0)
                {
                    md.WriteRange(b, 0, len);
                }
                md.Close();
            }
            catch (Exception ex)
            {
                string id = "Cannot calculate MIC: " + EngineException.GetMessage(ex);
                throw new EngineException(ex, 751, id);
            }
            receivedMic = StringUtil.Base64Encode(md.GetHash(), false);
            return wfile.GetBytes();
        }

        /// <summary>
        /// Handles a certificate-exchange message. It parses the parts, reads the first
        /// cert-exchange XML part to learn the document type, stores each certs-only PKCS#7 part,
        /// and then raises the CEM request or response event.
        /// </summary>
        private void ProcessCertExchange(byte[] data, string headers)
        {
            partParser.Reset();
            partParser.SetHeaders(headers);
            partParser.SetMessage(data);
            partParser.Parse();

            ObjectList attachments = partParser.GetParts();
            int documentType = 0;
            for (int i = 0; i < attachments.Size(); i++)
            {
                MessageContent attachment = (MessageContent)attachments.Get(i);
                if (attachment.GetContentType().IndexOf("application/ediint-cert-exchange+xml", StringComparison.Ordinal) >= 0)
                {
                    documentType = certExchange.ParseDocument(StringUtil.GetString(attachment.GetBody()));
                    break;
                }
            }
            for (int i = 0; i < attachments.Size(); i++)
            {
                MessageContent attachment = (MessageContent)attachments.Get(i);
                if (attachment.GetContentType().IndexOf("application/pkcs7-mime", StringComparison.Ordinal) >= 0 && attachment.GetContentTypeHeader().IndexOf("certs-only", StringComparison.Ordinal) >= 0)
                {
                    // With a CEMCertDir set, the certificate is saved as a .cer file named from
                    // the request id and content id. Problems creating that file are reported
                    // through ReportError, and the certificate is then applied without a file.
                    string newFileName = "";
                    if (cemCertDir.Length > 0)
                    {
                        string certFileName = SanitizeName(certExchange.GetRequestId() + "_" + attachment.GetContentId(), true) + ".cer";
                        newFileName = System.IO.Path.Combine(cemCertDir, certFileName);
                        try
                        {
                            FilePath newly = new FilePath(newFileName);
                            try
                            {
                                newFileName = newly.GetAbsolutePath();
                            }
                            catch (Exception)
                            {
                            }
                            if (newly.Exists())
                            {
                                // An existing file is reused only when OverwriteCEMCerts is on.
                                if (!overwriteCemCerts)
                                {
                                    ReportError(ErrorWriteFailed, "Failed to create local certificate file \"" + newFileName + "\": It already exists.");
                                    newFileName = "";
                                }
                            }
                            else if (!newly.CreateNewFile())
                            {
                                ReportError(ErrorWriteFailed, "Failed to create local certificate file \"" + newFileName + "\".");
                                newFileName = "";
                            }
                        }
                        catch (System.IO.IOException ex)
                        {
                            ReportError(ErrorWriteFailed, "Failed to create local certificate file \"" + newFileName + "\": " + EngineException.GetMessage(ex));
                            newFileName = "";
                        }
                    }
                    try
                    {
                        certExchange.ApplyCertificateByContentId(attachment.GetContentId(), attachment.GetBody(), newFileName);
                    }
                    catch (EngineException ex)
                    {
                        if (newFileName.Length > 0)
                        {
                            try
                            {
                                new FilePath(newFileName).Delete();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        throw ex;
                    }
                }
            }
            // documentType is compared with the request-type constants to choose the event.
            if (documentType == RequestTypeCemRequest)
            {
                requestType = RequestTypeCemRequest;
                FireCemRequest(certExchange.GetRequestId(), As2From);
            }
            else if (documentType == RequestTypeCemResponse)
            {
                requestType = RequestTypeCemResponse;
                FireCemResponse(certExchange.GetRequestId(), As2From);
            }
        }

        /// <summary>
        /// Appends the custom value for name if there is one, and marks its index in found so
        /// BuildMdnFields does not append it again later.
        /// </summary>
        private bool AppendMdnField(string name, TextBuilder buff, bool[] found)
        {
            int i = mdnFieldNames.IndexOf(name);
            if (i != -1)
            {
                buff.Append(name + ": " + (string)mdnFieldValues.Get(i) + CrLf);
                found[i] = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps letters, digits, '_' and '-' and drops other characters; with stopAtPeriod, the
        /// first '.' ends the name. Example: 'a.b-c' gives 'ab-c', or just 'a' with stopAtPeriod.
        /// </summary>
        private static string SanitizeName(string name, bool stopAtPeriod)
        {
            string f = "";
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '.' && stopAtPeriod)
                {
                    break;
                }
                if (c == '_' || c == '-' || Char.IsLetterOrDigit(c))
                {
                    f += c.ToString();
                }
            }
            return f;
        }

        /// <summary>
        /// Chooses the MIC algorithm name. The algorithm detected in the request's micalg is
        /// computed first, but fixed MicAlgorithm values return their own name regardless (None
        /// returns empty). Otherwise the detected name wins; failing that, PreferSha1 gives 'sha1',
        /// PreferSha256 gives 'sha256', and Auto gives ''. An empty result leaves the MIC out of
        /// the receipt.
        /// </summary>
        private string GetMicAlgorithmName() {
            string md = null;
            if (!MicHeader.Equals(""))
            {
                md = As2Sender.DetectHashAlgorithm(MicHeader, null);
            }
            if (MicAlgorithm == MicAlgorithmMd5)
            {
                return "md5";
            }
            if (MicAlgorithm == MicAlgorithmSha1)
            {
                return "sha1";
            }
            if (MicAlgorithm == MicAlgorithmSha256)
            {
                return "sha-256";
            }
            if (MicAlgorithm == MicAlgorithmSha384)
            {
                return "sha-384";
            }
            if (MicAlgorithm == MicAlgorithmSha512)
            {
                return "sha-512";
            }
            if (MicAlgorithm == MicAlgorithmSha224)
            {
                return "sha-224";
            }
            if (MicAlgorithm == MicAlgorithmNone)
            {
                return "";
            }

            if (md != null)
            {
                return md;
            }

            if (MicAlgorithm == MicAlgorithmPreferSha1)
            {
                return "sha1";
            }
            if (MicAlgorithm == MicAlgorithmPreferSha256)
            {
                return "sha256";
            }
            return "";
        }

        /// <summary>
        /// ReceiptSigningProtocol decides first. Only AsRequested, or any unknown value, falls back
        /// to whether the request asked for pkcs7-signature.
        /// </summary>
        private string GetReceiptSigningProtocolName() {
            bool signatureRequested = false;
            if (SignatureProtocolHeader.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("pkcs7-signature", StringComparison.Ordinal) != -1)
            {
                signatureRequested = true;
            }
            if (ReceiptSigningProtocol == ReceiptSigningPkcs7)
            {
                return "pkcs7-signature";
            }
            if (ReceiptSigningProtocol == ReceiptSigningNone)
            {
                return "";
            }
            if (signatureRequested)
            {
                return "pkcs7-signature";
            }
            return "";
        }

        /// <summary>
        /// Builds the human-readable part of the receipt from processingFlags minus
        /// errorReportingFlags. Example: bits 0x0C with reporting flags 0x08 leave 0x04, giving the
        /// failure text with only the integrity line. InsufficientSecurityFlag and the filename
        /// flags add no line of their own.
        /// </summary>
        private string BuildReceiptText()
        {
            long actualError = processingFlags & ~errorReportingFlags;
            string txt = "";
            if (actualError == NoErrors)
            {
                // The success text uses the virtual GetRecipientAddress and GetSenderAddress,
                // while the failure text uses As2From and As2To directly.
                txt = "The incoming message from " + GetRecipientAddress() + " to " + GetSenderAddress() + " with Id " + MessageId + " was received successfully. This is not a guarantee that the message has been processed by the receiving translator.\r\n";
                if (!mdnWarning.Equals(""))
                {
                    txt += "\r\nA warning has occurred: " + mdnWarning;
                }
                return txt;
            }
            // Only NoDataProcessedFlag is set when BuildReceipt runs without a processed request.
            if (actualError == NoDataProcessedFlag)
            {
                return "No EDI data has been processed.";
            }
            txt = "The incoming message from " + As2From + " to " + As2To + " with Id " + MessageId + " was NOT processed successfully. The following error(s) have occurred:\r\n";
            if ((actualError & UnsupportedProtocolFlag) != 0)
            {
                txt += "\r\nAn unsupported signature protocol was requested.";
            }
            if ((actualError & UnsupportedMicFlag) != 0)
            {
                txt += "\r\nUnsupported MIC algorithms were requested.";
            }
            if ((actualError & DecryptionFailedFlag) != 0)
            {
                txt += "\r\nThe message could not be decrypted.";
            }
            if ((actualError & AuthenticationFailedFlag) != 0)
            {
                txt += "\r\nThe sender could not be authenticated.";
            }
            if ((actualError & IntegrityFailedFlag) != 0)
            {
                txt += "\r\nThe message integrity check failed.";
            }
            if ((actualError & DecompressionFailedFlag) != 0)
            {
                txt += "\r\nThe message could not be decompressed.";
            }
            if ((actualError & WriteFailedFlag) != 0) {
                txt += "\r\nUnable to write incoming file.";
            }
            if ((actualError & UnexpectedErrorFlag) != 0)
            {
                txt += "\r\nUnexpected processing error.";
            }
            txt += CrLf;
            return txt;
        }

        /// <summary>
        /// Builds the Disposition field from two pieces: the action-mode prefix from MdnSendingMode
        /// (none for unknown values) and one outcome chosen by a fixed priority over the visible
        /// bits. Example: 0x44 (integrity plus insufficient security) yields 'processed/Error:
        /// integrity-check-failed'. A remaining unlisted bit, such as NoDataProcessedFlag alone,
        /// ends in the unexpected-processing-error fallback.
        /// </summary>
        private string BuildDisposition()
        {
            string xvf = "";
            if (MdnSendingMode == MdnSendingAutomatic)
            {
                xvf += "automatic-action/MDN-sent-automatically; ";
            }
            else if (MdnSendingMode == MdnSendingManualAction)
            {
                xvf += "manual-action/MDN-sent-automatically; ";
            }
            else if (MdnSendingMode == MdnSendingManual)
            {
                xvf += "manual-action/MDN-sent-manually; ";
            }
            long actualError = processingFlags & ~errorReportingFlags;
            if (actualError == NoErrors && StringUtil.IsNullOrEmpty(mdnWarning))
            {
                return xvf + "processed";
            }
            if (actualError == NoErrors)
            {
                return xvf + "processed/Warning: " + mdnWarning;
            }
            if ((actualError & UnsupportedProtocolFlag) != 0)
            {
                return xvf + "failed/Failure: unsupported format";
            }
            if ((actualError & UnsupportedMicFlag) != 0)
            {
                return xvf + "failed/Failure: unsupported MIC-algorithms";
            }
            if ((actualError & DecryptionFailedFlag) != 0)
            {
                return xvf + "processed/Error: decryption-failed";
            }
            if ((actualError & AuthenticationFailedFlag) != 0)
            {
                return xvf + "processed/Error: authentication-failed";
            }
            if ((actualError & IntegrityFailedFlag) != 0)
            {
                return xvf + "processed/Error: integrity-check-failed";
            }
            if ((actualError & DecompressionFailedFlag) != 0)
            {
                return xvf + "processed/Error: decompression-failed";
            }
            if ((actualError & InsufficientSecurityFlag) != 0)
            {
                return xvf + "processed/Error: insufficient-message-security";
            }
            if ((actualError & UnexpectedErrorFlag) != 0)
            {
                return xvf + "processed/Error: unexpected-processing-error";
            }
            if ((actualError & DuplicateFilenameFlag) != 0) {
                return xvf + "failed/Failure: Duplicate-filename-encountered, payload rejected";
            }
            if ((actualError & IllegalFilenameFlag) != 0) {
                return xvf + "failed/Failure: Illegal filename, payload rejected";
            }
            if ((actualError & EmptyFilenameFlag) != 0) {
                return xvf + "failed/Failure: Filename for payload not provided, payload rejected";
            }
            if ((actualError & WriteFailedFlag) != 0) {
                return xvf + "failed/Failure: Unable to write incoming file";
            }
            return xvf + "processed/Error: unexpected-processing-error";
        }

        /// <summary>
        /// Returns the full Received-Content-MIC line, or nothing when no MIC algorithm is chosen
        /// or no MIC is stored.
        /// </summary>
        private string BuildReceivedMicField()
        {
            if (GetMicAlgorithmName().Equals(""))
            {
                return "";
            }
            string md = GetReceivedContentMic();
            if (!StringUtil.IsNullOrEmpty(md))
            {
                return "Received-Content-MIC: " + md;
            }
            return "";
        }

        /// <summary>
        /// Addresses used in the receipt; subclasses can override them.
        /// </summary>
        protected internal virtual string GetRecipientAddress()
        {
            return As2From;
        }

        protected internal virtual string GetSenderAddress()
        {
            return As2To;
        }

        /// <summary>
        /// Builds the machine-readable MDN fields in a fixed order: Reporting-UA, MDN-Gateway,
        /// Original-Recipient, Final-Recipient, Original-Message-ID, Disposition,
        /// Received-Content-MIC. Each is taken from the custom field list when present, and custom
        /// fields not yet used are appended at the end.
        /// </summary>
        private string BuildMdnFields()
        {
            TextBuilder buff = new TextBuilder();
            // keyfound[i] records that custom field i has been written, so each custom field
            // appears once.
            bool[] keyfound = new bool[mdnFieldNames.Size()];
            for (int i = 0; i < keyfound.Length; i++)
            {
                keyfound[i] = false;
            }
            if (!AppendMdnField("Reporting-UA", buff, keyfound) && mdnReportingUa != null && !mdnReportingUa.Equals(""))
            {
                buff.Append("Reporting-UA: " + mdnReportingUa + CrLf);
            }
            AppendMdnField("Reporting-UA", buff, keyfound);
            AppendMdnField("MDN-Gateway", buff, keyfound);
            if (!AppendMdnField("Original-Recipient", buff, keyfound))
            {
                // The recipient fields name the AS2-To of the incoming message, quoted as needed.
                buff.Append("Original-Recipient: rfc822;" + As2Sender.QuoteHeaderValue(GetSenderAddress()) + CrLf);
            }
            if (!AppendMdnField("Final-Recipient", buff, keyfound))
            {
                buff.Append("Final-Recipient: rfc822;" + As2Sender.QuoteHeaderValue(GetSenderAddress()) + CrLf);
            }
            if (!AppendMdnField("Original-Message-ID", buff, keyfound))
            {
                buff.Append("Original-Message-ID: " + MessageId + CrLf);
            }
            if (!AppendMdnField("Disposition", buff, keyfound))
            {
                buff.Append("Disposition: " + (StringUtil.IsNullOrEmpty(mdnDisposition) ? BuildDisposition() : mdnDisposition) + CrLf);
            }
            if (!AppendMdnField("Received-Content-MIC", buff, keyfound))
            {
                buff.Append(BuildReceivedMicField());
            }
            for (int i = 0; i < keyfound.Length; i++)
            {
                if (!keyfound[i])
                {
                    buff.Append(mdnFieldNames.Get(i) + ": " + mdnFieldValues.Get(i) + CrLf);
                }
            }
            return buff.ToText();
        }

        /// <summary>
        /// Builds the AS2 headers of the receipt with From and To swapped, since the receipt goes
        /// back to the sender, and makes sure a Message-ID exists. When no id is set, a new one is
        /// generated from a unique id, '@' and the sanitized As2From.
        /// </summary>
        private string BuildMdnHeaders()
        {
            string preString = "";
            if (As2FromHeader != null && As2FromHeader.Length > 0)
            {
                preString += As2FromHeader + ": " + As2Sender.QuoteHeaderValue(As2To) + CrLf;
                preString += As2ToHeader + ": " + As2Sender.QuoteHeaderValue(As2From) + CrLf;
                preString += As2VersionHeader + ": " + As2Version + CrLf;
                preString += EdiintFeaturesHeader + ": " + SupportedFeatures + CrLf;
                preString += "Subject: " + smtpSubject + CrLf;
                preString += "Content-Description: MIME Message\r\n";
                if (mdnMessageId == null) {
                    SetMdnMessageId("@" + As2From);
                }
                else {
                    // An existing id passes through the setter again, which leaves an id without a
                    // leading '@' unchanged.
                    SetMdnMessageId(mdnMessageId);
                }
                preString += "Message-ID: " + GetMdnMessageId() + CrLf;
            }
            return preString;
        }

        /// <summary>
        /// Builds the MDN and stores it in Receipt. mdnFields starting with '@' replaces the
        /// generated fields (without the '@'); other text is appended to them. Empty text uses
        /// BuildReceiptText. The body is a multipart/report with a text/plain part and a
        /// disposition-notification part, signed when a PKCS#7 receipt is wanted and an own
        /// certificate is set. Caller headers follow the generated ones.
        /// </summary>
        public virtual void BuildReceipt(string headers, string mdnFields, string text)
        {
            if (mdnFields != null && mdnFields.StartsWith("@", StringComparison.Ordinal))
            {
                mdnFields = StringUtil.Substring(mdnFields, 1);
            }
            else
            {
                string simpleMdn = BuildMdnFields();
                if (mdnFields != null && mdnFields.Length > 0)
                {
                    simpleMdn += mdnFields;
                }
                mdnFields = simpleMdn;
            }
            if (text == null || text.Length == 0)
            {
                text = BuildReceiptText();
            }
            if (headers == null)
            {
                headers = "";
            }
            RequestContextBase multiPartMime = new RequestContextBase(null, syncRoot);

            multiPartMime.SetNoHeaderFolding(true);
            multiPartMime.GetParts().Add(new ContentTypeParser("Content-Type: text/plain", StringUtil.GetBytes(text)));
            multiPartMime.GetParts().Add(new ContentTypeParser("Content-Type: message/disposition-notification", StringUtil.GetBytes(mdnFields)));
            multiPartMime.SetBoundary("MDNBoundary");
            multiPartMime.Build();
            // This header describes the unsigned report; signing replaces it with the signer's
            // output headers.
            string contentMdnHeader = "Content-Type: multipart/report; report-type=disposition-notification; boundary=\"" + multiPartMime.GetBoundary() + "\"\r\n";
            string signingProtocol = GetReceiptSigningProtocolName();
            byte[] body = ProcessorBase.EmptyBytes;
            if (StringUtil.EqualsIgnoreCase(signingProtocol, "pkcs7-signature"))
            {
                // Signing needs certificate or signingCert. Without either, the unsigned report is
                // used, and the error is raised only after Receipt is stored.
                if (certificate != null || signingCert != null)
                {
                    SecureMailMessage mimeMachine = new SecureMailMessage(null, syncRoot);
                    if (useCryptoApi) {
                        mimeMachine.Config("UseCryptoAPI=true");
                    }
                    mimeMachine.SetUsePss(usePss);
                    // signingCert is preferred over certificate, and recipientCert, else
                    // rolloverCert, is set as the decryption certificate. SignWithSecondary uses
                    // secondaryCert alone.
                    if (!signWithSecondary)
                    {
                        if (signingCert == null)
                        {
                            mimeMachine.SetSignerCertificate(certificate);
                        }
                        else
                        {
                            mimeMachine.SetSignerCertificate(signingCert);
                        }
                        if (recipientCert == null)
                        {
                            mimeMachine.SetDecryptionCertificate(rolloverCert);
                        }
                        else
                        {
                            mimeMachine.SetDecryptionCertificate(recipientCert);
                        }
                    }
                    else
                    {
                        mimeMachine.SetSignerCertificate(secondaryCert);
                    }
                    mimeMachine.SetInputBytes(multiPartMime.GetMessage());
                    mimeMachine.ParseInputContentHeaders(contentMdnHeader);
                    // The digest name is upper-cased, e.g. 'SHA-256', and is empty when no MIC
                    // algorithm is chosen.
                    mimeMachine.SetDigestAlgorithm(GetMicAlgorithmName().ToUpper(System.Globalization.CultureInfo.InvariantCulture));
                    mimeMachine.SetWrapDigestInfo(wrapDigestInfo);
                    mimeMachine.Sign();
                    contentMdnHeader = mimeMachine.GetOutputHeadersText();
                    body = mimeMachine.GetOutputBytes();
                }
                else
                {
                    body = multiPartMime.GetMessage();
                }
            }
            else
            {
                body = multiPartMime.GetMessage();
            }
            // Header order: AS2 headers first, then the content header, then the caller's headers.
            headers = BuildMdnHeaders() + contentMdnHeader + headers;

            string digest = "";
            if (receivedMic != null && receivedMic.Length != 0)
            {
                digest = StringUtil.GetString(receivedMic);
            }
            Receipt = new MdnMessage(As2Sender.UnfoldHeader(headers), body, mdnFields, text, digest);
            // Raised after Receipt is set, so an unsigned receipt is still available when no
            // signing certificate exists.
            if (StringUtil.EqualsIgnoreCase(GetReceiptSigningProtocolName(), "pkcs7-signature") && certificate == null && signingCert == null)
            {
                string id = "The control has been configured to create a signed receipt, but a cert was not specified, or was not found.";
                throw new EngineException(741, id);
            }
        }

        /// <summary>
        /// Runs ProcessRequest and then BuildReceipt, reporting each failure through SetEventError.
        /// The receipt is built even after a processing failure so it can describe that failure.
        /// Sending is left to SendResponse.
        /// </summary>
        public virtual void Process()
        {
            try
            {
                ProcessRequest();
            }
            catch (EngineException f)
            {
                SetEventError(f);
            }
            try
            {
                BuildReceipt("", "", "");
            }
            catch (Exception f)
            {
                if (f is EngineException)
                {
                    SetEventError(f);
                }
                else
                {
                    SetEventError(new EngineException(801, EngineException.GetMessage(f)));
                }
            }
            DoEvents();
        }

        /// <summary>
        /// Creates the asynchronous MDN sender with HTTP/1.1 and a fixed User-Agent.
        /// </summary>
        private static SenderBase CreateSender(As2ReceiverControl owner, object context)
        {
            SenderBase ret = new SenderBase(owner, context);
            ret.SetHttpVersion("1.1");
            ret.SetUserAgent("IPWorks EDI AS2Receiver Component - www.componentvendor.example");
            return ret;
        }

        /// <summary>
        /// Looks up the InSitu spec for this message's AS2 identifiers; subclasses can override it.
        /// </summary>
        protected internal virtual SpecDefinition CreateTestCase() {
            return LookupInSituFile(As2From, As2To);
        }

        internal SpecDefinition LookupInSituFile(string from, string to)
        {
            return FindInSituFile(from, to, true, InSituDirs, ref debugInfo);
        }

        /// <summary>
        /// Scans the request directory's *.xml specs and picks the newest one whose sender and
        /// receiver values occur inside from and to. For incoming messages, the spec's format field
        /// is the sender and prefix the receiver; for outgoing messages it is the other way round.
        /// The chosen file is copied to the archive and deleted, so it is used once. Specs that
        /// fail to load are noted in debug and skipped.
        /// </summary>
        internal static SpecDefinition FindInSituFile(string from, string to, bool incoming, InSituInfo dirs, ref string debug) {
            debug += "[AS2Receiver, InSitu] Looking for InSitu File from " + from + ".\r\n";
            System.IO.DirectoryInfo xd = new System.IO.DirectoryInfo(dirs.GetRequestDirectory());
            System.IO.FileInfo[] fis = xd.GetFiles("*.xml");
            long mostRecentXml = 0;
            int mostRecentIndex = NotFound;
            SpecDefinition result = null;
            for (int i = 0; i < fis.Length; i++)
            {
                System.IO.FileInfo fi = fis[i];
                try
                {
                    debug += "[AS2Receiver, InSitu] Examining file in directory : " + fi.FullName + CrLf;
                    SpecDefinition xml = dirs.LoadSpec(fi.FullName);
                    string xml_from = incoming ? xml.format : xml.prefix;
                    string xml_to = incoming ? xml.prefix : xml.format;
                    debug += "[AS2Receiver, InSitu] Looking for " + from + "; this file from " + xml_from + " to " + xml_to + ".\r\n";

                    // The match is containment, not equality: a spec value 'PARTNER' matches from
                    // 'PARTNER-A', and an empty value matches anything.
                    if (from.IndexOf(xml_from, StringComparison.Ordinal) > -1 && to.IndexOf(xml_to, StringComparison.Ordinal) > -1)
                    {
                        debug += "[AS2Receiver, InSitu] Timestamp is " + fi.LastWriteTime.ToString("r", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".\r\n";
                        long lastMod = fi.LastWriteTime.Ticks;
                        // On a tie the earlier file is kept, since only a strictly newer time
                        // replaces the choice.
                        if (lastMod > mostRecentXml)
                        {
                            mostRecentXml = lastMod;
                            mostRecentIndex = i;
                            result = xml;
                        }
                    }
                }
                catch (Exception ex)
                {
                    debug += "[AS2Receiver, InSitu] An InSitu error has occured. " + ex.Message + "\r\n\r\nDebug info: \r\n" + dirs.DebugInfo;
                }
            }

            if (mostRecentIndex == NotFound)
            {
                return null;
            }
            System.IO.FileInfo fi2 = fis[mostRecentIndex];
            debug += "[AS2Receiver, InSitu] Returning the file " + fi2.FullName + ".\r\n";
            System.IO.File.Copy(fi2.FullName, dirs.GetArchivePrefix() + fi2.Name, true);
            System.IO.File.Delete(fi2.FullName);
            return result;
        }

        private void WriteTextFile(string path, string text)
        {
            WriteBinaryFile(path, StringUtil.GetBytes(text));
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file.
        /// </summary>
        private void WriteBinaryFile(string path, byte[] data)
        {
            System.IO.FileStream x = new System.IO.FileStream(path, System.IO.FileMode.Create);
            x.Write(data, 0, data.Length);
            x.Close();
        }

        /// <summary>
        /// A missing element is never written, and a composite element is written only when the
        /// step failed.
        /// </summary>
        private bool ShouldWrite(ElementBase element, bool succeeded)
        {
            if (element == null)
            {
                return false;
            }
            if (succeeded && element.kind == ElementKinds.KindComposite)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts capturing the raw request for InSitu. The headers and a blank line go into
        /// '&lt;name&gt;.uld' in the log directory, and RequestStream is wrapped so the body is
        /// copied there as it is read.
        /// </summary>
        private void StartInSituCapture(bool closeOnFinish)
        {
            string dir = InSituDirs.GetLogPrefix();

            CompositeElement what = InSituRequest.startComposite;

            System.IO.FileStream wip = new System.IO.FileStream(dir + what.sizeSpec.name + ".uld", System.IO.FileMode.Create);

            string headers = GetHeaderText();
            byte[] rawHeaders = StringUtil.GetBytes(headers);
            wip.Write(rawHeaders, 0, rawHeaders.Length);
            wip.Write(ProcessorBase.NewLineBytes, 0, 2);

            RequestStream = new CaptureStream(RequestStream, StreamHelper.Wrap(wip), closeOnFinish);
        }

        /// <summary>
        /// Writes the InSitu results of receiving: a status file for the primary child, the payload
        /// and attachments as .uld files, and pass/fail (_P/_N) status files for decryption,
        /// signature, compression and each expected file name.
        /// </summary>
        private void WriteInSituReport(EngineException error)
        {
            string errorMessage = "";
            if (error != null)
            {
                errorMessage = error.GetDescription();
                inSituErrors = errorMessage;
            }
            debugInfo += "[AS2Receiver, InSitu] After-parse report. Message: " + errorMessage + CrLf;
            CompositeElement flags = InSituRequest.startComposite;
            if (flags == null)
            {
                return;
            }
            string dir = InSituDirs.GetLogPrefix();
            if (ShouldWrite(flags.primaryChild, true))
            {
                string statusFilename = dir + flags.primaryChild.name + ".sts";
                WriteTextFile(statusFilename, "");
            }
            // msgDigestOK here just means processing ended without an error.
            bool msgDigestOK = (error == null);
            if (ShouldWrite((SizedElement)flags.components[0], msgDigestOK))
            {
                string finalFile = dir + ((SizedElement)flags.components[0]).name + ".uld";
                string wipFile = dir + ((SizedElement)flags.components[0]).name + ".wip";
                // An in-memory payload is written to .wip and renamed to .uld; otherwise the file
                // named by the content id is moved from incomingDir.
                if (payloadPart != null)
                {
                    byte[] parsedMessageInMemory = payloadPart.GetData();
                    if (parsedMessageInMemory != null && parsedMessageInMemory.Length != 0)
                    {
                        WriteBinaryFile(wipFile, payloadPart.GetData());
                        System.IO.File.Move(wipFile, finalFile);
                    }
                    else if (payloadPart.GetContentId().Length > 0)
                    {
                        System.IO.File.Move(System.IO.Path.Combine(incomingDir, payloadPart.GetContentId()), finalFile);
                    }
                }
            }

            // Attachments are moved only when their count equals the number of the spec's extra
            // components.
            if (flags.components.Count > 1 && partParser.GetParts().Size() == (flags.components.Count - 1))
            {
                for (int i = 1; i < flags.components.Count; i++)
                {
                    SizedElement extra = (SizedElement)flags.components[i];
                    if (ShouldWrite(extra, msgDigestOK))
                    {
                        string extraFinalFile = dir + extra.name + ".uld";
                        System.IO.File.Move(((MessageContent)partParser.GetParts().Get(i - 1)).GetDataFile(), extraFinalFile);
                    }
                }
            }

            // Security checks are reported only for layers that were present: decryption when
            // encrypted, signature when signed, decompression when compressed. Failure bits choose
            // _N and the error text.
            if (ShouldWrite(flags.secondaryChild, msgDigestOK) && !encryptionType.Equals(""))
            {
                bool match = (processingFlags & DecryptionFailedFlag) == 0;
                string decryptFilename = dir + flags.secondaryChild.name + (match ? "_P" : "_N") + ".sts";
                WriteTextFile(decryptFilename, match ? "" : errorMessage);
            }
            if (ShouldWrite(flags.tertiaryChild, msgDigestOK) && !signatureType.Equals(""))
            {
                bool match = (processingFlags & (IntegrityFailedFlag | AuthenticationFailedFlag)) == 0;
                string signedFilename = dir + flags.tertiaryChild.name + (match ? "_P" : "_N") + ".sts";
                WriteTextFile(signedFilename, match ? "" : errorMessage);
            }
            if (ShouldWrite(flags.quaternaryChild, msgDigestOK) && CompressionType != CompressionNone)
            {
                bool match = (processingFlags & DecompressionFailedFlag) == 0;
                string decompressFilename = dir + flags.quaternaryChild.name + (match ? "_P" : "_N") + ".sts";
                WriteTextFile(decompressFilename, match ? "" : errorMessage);
            }
            // Each expected name is compared with the actual one after quotes and spaces are
            // trimmed: index 0 with payloadPath, index i with attachment i-1.
            for (int i = 0; i < flags.elements.Count; i++)
            {
                ElementBase expected = (ElementBase)flags.elements[i];
                if (ShouldWrite(expected, msgDigestOK))
                {
                    string expectedUrl = (string)InSituRequest.entries[i];
                    string actualUrl;
                    if (i == 0)
                    {
                        actualUrl = payloadPath.ToString().Trim(new char[] { '"', ' ' });
                    }
                    else
                    {
                        actualUrl = ((MessageContent)partParser.GetParts().Get(i - 1)).GetFileName().Trim(new char[] { '"', ' ' });
                    }
                    bool urlMatch = expectedUrl.Equals(actualUrl);
                    string filterCheckFile = dir + expected.name + (urlMatch ? "_P" : "_N") + ".sts";
                    WriteTextFile(filterCheckFile, urlMatch ? "" : "Expected " + expectedUrl + "; received " + actualUrl);
                }
            }
        }

        /// <summary>
        /// Compares the spec's expectations with what was received and appends each mismatch to
        /// inSituErrors. isFixed is checked against encryption, isNumeric against signature,
        /// isRepeatable against compression, isHidden against an MDN request and isDeprecated
        /// against a signed-MDN request. For sampleValue 'AS2', isNullable is checked against a
        /// synchronous MDN and isSigned against an https delivery URL.
        /// </summary>
        private bool VerifyInSituExpectations() {
            bool result = true;

            if (InSituRequest.isFixed != !encryptionType.Equals("")) {
                result = false;
                inSituErrors = inSituErrors + "\r\nEncryption mismatch. Expected: " + InSituRequest.isFixed.ToString() + "; Received: " + (!encryptionType.Equals("")).ToString();
            }
            if (InSituRequest.isNumeric != !signatureType.Equals("")) {
                result = false;
                inSituErrors = inSituErrors + "\r\nSignature mismatch. Expected: " + InSituRequest.isNumeric.ToString() + "; Received: " + (!signatureType.Equals("")).ToString();
            }
            if (InSituRequest.isRepeatable != CompressionType.Equals(1)) {
                result = false;
                inSituErrors = inSituErrors + "\r\nCompression mismatch. Expected: " + InSituRequest.isRepeatable.ToString() + "; Received: " + CompressionType.Equals(1).ToString();
            }
            if (InSituRequest.isHidden != !DispositionNotificationTo.Equals("")) {
                result = false;
                inSituErrors = inSituErrors + "\r\nMDN request mismatch. Expected: " + InSituRequest.isHidden.ToString() + "; Received: " + (!DispositionNotificationTo.Equals("")).ToString();
            }
            if (InSituRequest.isDeprecated != !SignatureProtocolHeader.Equals("")) {
                result = false;
                inSituErrors = inSituErrors + "\r\nMDN signature request mismatch. Expected: " + InSituRequest.isDeprecated.ToString() + "; Received: " + (!SignatureProtocolHeader.Equals("")).ToString();
            }
            if (InSituRequest.sampleValue == "AS2") {
                if (InSituRequest.isNullable != ReceiptDeliveryOption.Equals("")) {
                    result = false;
                    inSituErrors = inSituErrors + "\r\nMDN sync request mismatch. Expected: " + InSituRequest.isNullable.ToString() + "; Received: " + ReceiptDeliveryOption.Equals("").ToString();
                }
                if (!InSituRequest.isNullable && InSituRequest.isSigned != !(ReceiptDeliveryOption.ToLower().IndexOf("https", StringComparison.Ordinal) == -1)) {
                    result = false;
                    inSituErrors = inSituErrors + "\r\nMDN async SSL request mismatch. Expected: " + InSituRequest.isSigned.ToString() + "; Received: " + ReceiptDeliveryOption;
                }
            }
            if (InSituRequest.startComposite != null && InSituRequest.startComposite.elements.Count > 0) {
                // File-name expectations follow the same index rule as in WriteInSituReport.
                for (int i = 0; i < InSituRequest.entries.Count; i++) {
                    string expectedUrl = (string)InSituRequest.entries[i];
                    string actualUrl;
                    if (i == 0) {
                        actualUrl = payloadPath.ToString().Trim(new char[] { '"', ' ' });
                    }
                    else {
                        actualUrl = ((MessageContent)partParser.GetParts().Get(i - 1)).GetFileName().Trim(new char[] { '"', ' ' });
                    }
                    if (!expectedUrl.Equals(actualUrl)) {
                        result = false;
                        inSituErrors = inSituErrors + "\r\nExpected " + expectedUrl + "; received " + actualUrl;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the InSitu status after the receipt step: the response status, the receipt as
        /// .uld files, and the overall MDN result. Receipt must be set whenever response files are
        /// due. The overall result passes only with no delivery error, no processing bits and all
        /// expectations met.
        /// </summary>
        protected void WriteStatusFiles(EngineException error) {
            bool msgDigestOK = (error == null);
            string errorMessage = (msgDigestOK ? "" : error.GetDescription());
            bool parseSuccess = processingFlags == 0;
            if (parseSuccess) {
                parseSuccess = VerifyInSituExpectations();
            }
            string dir = InSituDirs.GetLogPrefix();
            ElementGroup responseGroup = InSituRequest.rightGroup;
            ElementBase mdnsent = InSituRequest.child;
            if (responseGroup != null) {
                if (responseGroup.head != null) {
                    // Composite response elements are written only when delivery failed.
                    if (responseGroup.head.kind != ElementKinds.KindComposite || error != null)
                    {
                        string okFile = dir + responseGroup.head.name + (msgDigestOK ? "_P" : "_N") + ".sts";
                        WriteTextFile(okFile, msgDigestOK ? "" : errorMessage);
                    }
                }
                if (responseGroup.sizeSpec != null) {
                    if (responseGroup.sizeSpec.kind != ElementKinds.KindComposite || error != null) {
                        System.IO.FileStream tempFile = new System.IO.FileStream(dir + responseGroup.sizeSpec.name + ".uld", System.IO.FileMode.Create);
                        byte[] temp = StringUtil.GetBytes(Receipt.GetContentType() + CrLf);
                        tempFile.Write(temp, 0, temp.Length);
                        temp = Receipt.GetData();
                        tempFile.Write(temp, 0, temp.Length);
                        tempFile.Close();
                    }
                }
                if (responseGroup.items != null) {
                    for (int i = 0; i < responseGroup.items.Count; i++) {
                        SizedElement expected = (SizedElement)responseGroup.items[i];
                        if (expected.kind != ElementKinds.KindComposite || error != null) {
                            string savedFilename = dir + expected.name + ".uld";
                            WriteBinaryFile(savedFilename, Receipt.GetData());
                        }
                    }
                }
            }
            if (mdnsent != null) {
                bool success = msgDigestOK & parseSuccess;
                string mdnerror = "";

                if (!success) {
                    if (!parseSuccess) {
                        mdnerror = mdnerror + "Receive failed: " + inSituErrors + CrLf;
                    }
                    if (!msgDigestOK) {
                        mdnerror = mdnerror + "Send MDN failed: " + errorMessage + CrLf;
                    }
                }
                string mdnsentFile = dir + mdnsent.name + (success ? "_P" : "_N") + ".sts";
                WriteTextFile(mdnsentFile, success ? "" : mdnerror);
            }
        }

        /// <summary>
        /// Shared lock for choosing unique file names and moving files into them.
        /// </summary>
        private static object FileLock = new object();
        /// <summary>
        /// Lower-case level names matched by LogEnabled; 'all' enables every level.
        /// </summary>
        protected internal static string AllLogLevel = "all";
        protected internal static string StatusLogLevel = "status";
        protected internal static string ErrorsLogLevel = "errors";
        protected internal static string RequestLogLevel = "request";
        protected internal static string PayloadLogLevel = "payload";
        protected internal static string MdnLogLevel = "mdn";
        /// <summary>
        /// Sent as the EDIINT-Features value in receipt headers.
        /// </summary>
        private static string SupportedFeatures = "CEM, multiple-attachments";
    }
}
