/*
 * Builds and parses RosettaNet business messages in one of two layouts, chosen by an RNIF version
 * field. Version 0 produces a length-prefixed binary object that wraps a three-part MIME message
 * and an optional detached signature. Version 1 produces nested multipart/related MIME with
 * optional payload encryption, an optional signature and an outer HTTP-level MIME wrapper. The
 * header data lives in three helper objects (preamble, delivery header, service header), which the
 * many accessors read and write; some setters write one value into two helpers so that either
 * version's getter finds it. For version 1, ParseResponse must run before ParseMessage, because
 * ParseHttpBody fills _businessMessage and prepares the signature streams that ParseRnif20Message
 * then uses. One secure-mail object is shared across the sign, encrypt, decrypt and verify steps
 * and keeps certificates and digest state between calls.
 */
using System;
using System.IO;

namespace Ibe200.Database{
  internal partial class RnifMessage : As2Component {
    /// <summary>
    /// Values accepted by SetEncryptionType (0 to 2). BuildRnif20Message and ResetMessage compare
    /// _encryptionType against these names.
    /// </summary>
    private const int EncryptionNone = 0;
    private const int EncryptionPayload = 1;
    private const int EncryptionPayloadContainer = 2;

    /// <summary>
    /// Prefixes passed to CreateContentId. Because the numeric suffix can repeat within one tick, a
    /// distinct prefix per part keeps the Content-IDs of one message apart.
    /// </summary>
    private const string PreamblePrefix = "preamble";
    private const string DeliveryHeaderPrefix = "delivery-header";
    private const string ServiceHeaderPrefix = "service-headers";
    private const string ServiceContentPrefix = "service-content";
    private const string ServiceAttachmentPrefix = "service-attachment";
    /// <summary>
    /// The message and payload boundary literals are also spelled out inside MessageHeaders and
    /// PayloadContainerHeaders, so renaming a boundary here means editing that header text as well.
    /// </summary>
    private const string MessageBoundary = "boundary-IPWRNIF-Msg";
    private const string PayloadBoundary = "boundary-IPWRNIF-Payload";
    private const string HttpBodyBoundary = "boundary-IPWRNIF-HTTP-Body";

    /// <summary>
    /// This and the three following header blocks end in "Content-ID: " with no line break, because
    /// BuildRnif20Message appends a generated ID directly to them.
    /// </summary>
    private const string PreambleHeaders =
      "Content-Type: application/XML\r\nContent-Location: RN-Preamble\r\n" +
      "Content-Description: RosettaNet-Preamble-Header\r\nContent-ID: ";

    private const string ServiceHeaderHeaders =
      "Content-Type: application/XML\r\nContent-Location: RN-Service-Header\r\n" +
      "Content-Description: RosettaNet-Service-Header\r\nContent-ID: ";

    private const string ServiceContentHeaders =
      "Content-Type: application/XML; charset=utf-8\r\n" +
      "Content-Location: RN-Service-Content\r\n" +
      "Content-Description: RosettaNet-Service-Content\r\nContent-ID: ";

    private const string DeliveryHeaderHeaders =
      "Content-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\n" +
      "Content-Description: RosettaNet-Delivery-Header\r\nContent-ID: ";

    /// <summary>
    /// Ends with "start=". BuildRnif20Message appends the quoted Content-ID of the first part in
    /// the encrypted container.
    /// </summary>
    private const string PayloadContainerHeaders =
      "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/XML\";\r\n" +
      "\tboundary=\"boundary-IPWRNIF-Payload\";\r\n\tstart=";

    /// <summary>
    /// Used as the header text of the outer business message, both when it is handed to the signer
    /// and when it is wrapped unsigned as the single HTTP part.
    /// </summary>
    private const string MessageHeaders =
      "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\t" +
      "type=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n";

    /// <summary>
    /// Ends with "type=". BuildRnif20Message appends either "multipart/signed" or
    /// "multipart/related" in quotes, depending on whether a signing certificate is set.
    /// </summary>
    private const string HttpBodyHeaders =
      "Mime-Version: 1.0\r\nContent-Type: multipart/related; " +
      "boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=";

    /// <summary>
    /// Version-0 part headers carry no Content-ID. BuildRnif11Message adds the three parts in the
    /// fixed order preamble, service header, service content.
    /// </summary>
    private const string Rnif11PreambleHeaders =
      "Content-Type: Application/XML; RNSubType=\"preamble-header\"\r\n" +
      "Content-Description: Preamble of business message";

    private const string Rnif11ServiceHeaderHeaders =
      "Content-Type: Application/XML; RNSubType=\"service-header\"\r\n" +
      "Content-Description: Service headr of business message";

    private const string Rnif11ServiceContentHeaders =
      "Content-Type: Application/XML; RNSubType=\"service-content\"\r\n" +
      "Content-Description: Service content of business message";

    private const string Rnif11MessageHeaders =
      "MIME-Version: 1.0\r\nContent-Type: Multipart/Related;\r\n\t" +
      "boundary=\"boundary-IPWRNIF-Msg\";\r\n\ttype=\"Application/x-RosettaNet\"\r\n" +
      "Content-Description: RosettaNet business message";

    /// <summary>
    /// These descriptions are appended after other header text and end in CRLF so they form a
    /// complete header line.
    /// </summary>
    private const string MessageDescription =
      "Content-Description: This is the RosettaNet Business Message.\r\n";

    private const string SignedMessageDescription =
      "Content-Description: This is a Signed RosettaNet Business Message.\r\n";

    private const string PayloadDescription = "Content-Description: This is the payload.\r\n";

    private const string PayloadContainerDescription = "Content-Description: This is the payload container.\r\n";

    /// <summary>
    /// Header helpers. The accessors below forward to them, and the parse methods load them from
    /// received parts.
    /// </summary>
    private RnifPreamble _preamble;
    private DeliveryHeaderDocument _deliveryHeader;
    private ServiceHeaderSection _serviceHeader;
    /// <summary>
    /// Shared signer, encryptor and verifier. Its certificates, digest algorithm and streams
    /// persist between calls until ResetMessage re-initializes it.
    /// </summary>
    private SecureMailMessage _secureMail;
    /// <summary>
    /// Outer HTTP-level MIME for version 1. Its body also serves as the raw payload for that
    /// version.
    /// </summary>
    private RequestContextBase _httpMime;
    /// <summary>
    /// Holds the received business message. _currentMessage points either at it or at the decrypted
    /// inner container while parsing.
    /// </summary>
    private MimeMessage _businessMessage;
    private MimeMessage _currentMessage;

    private bool _useAngleBrackets;
    private bool _prependCrLf;
    private bool _encryptionExpected;
    private bool _signatureExpected;

    /// <summary>
    /// Digest bytes captured after signing in BuildRnif20Message, or after verification in the
    /// parse methods.
    /// </summary>
    private byte[] _signedContent = ProcessorBase.EmptyBytes;
    /// <summary>
    /// The initializer gives 2, but the constructor's call to ResetMessage sets 0 unless that call
    /// throws.
    /// </summary>
    private int _encryptionType = 2;

    /// <summary>
    /// Service content text, read and written through GetMessageId and SetMessageId and stored as
    /// the service content part.
    /// </summary>
    private string _serviceContent = "";

    private string _outputFolder = "";
    private string _inputFolder = "";

    /// <summary>
    /// 0 selects the binary layout (BuildRnif11Message and ParseRnif11Message) and 1 selects the
    /// nested MIME layout. ValidateRnifVersion rejects every other value.
    /// </summary>
    private int _rnifVersion = 1;
    /// <summary>
    /// Used only when the version is 0. For version 1 the raw payload lives in _httpMime's body
    /// instead.
    /// </summary>
    private byte[] _rawPayload = ProcessorBase.EmptyBytes;

    private bool _strictMime = true;
    /// <summary>
    /// Service header XML taken from a received version-1 message, exposed by GetPayloadContentType
    /// and cleared by ResetMessage.
    /// </summary>
    private string _serviceHeaderXml = "";

    /// <summary>
    /// Creates the helpers, then enables hashing with SHA-256 on the secure-mail object. Exceptions
    /// from ResetMessage are swallowed so construction always completes.
    /// </summary>
    public RnifMessage(object context) :
      base(context) {
      _serviceHeader = new ServiceHeaderSection(context);
      _deliveryHeader = new DeliveryHeaderDocument(context);
      _preamble = new RnifPreamble(context);
      _secureMail = new SecureMailMessage(null, context);
      _secureMail.SetHashingEnabled(true);
      _secureMail.SetDigestAlgorithm("sha-256");
      _httpMime = new RequestContextBase(null, context);
      _httpMime.SetStoreParts(true);
      _businessMessage = new MimeMessage(context);
      _businessMessage.SetStoreParts(true);
      try {
        ResetMessage();
      } catch (Exception) {
      }
    }

    public Core.ObjectList GetAttachments() {
      return _serviceHeader.GetAttachments();
    }

    public string GetMessageId() {
      return _serviceContent;
    }

    public int GetEncryptionType() {
      return _encryptionType;
    }

    public bool GetUseAngleBrackets() {
      return _useAngleBrackets;
    }

    public void SetUseAngleBrackets(bool value) {
      _useAngleBrackets = value;
    }

    /// <summary>
    /// Returns the preamble's XML-declaration flag. SetDigestEnabled below sets that flag on all
    /// three helpers at once.
    /// </summary>
    public bool IsPreambleValid() {
      return _preamble.IncludeXmlDeclaration();
    }

    public void SetDigestEnabled(bool value) {
      _preamble.IncludeXmlDeclaration(value);
      _serviceHeader.SetWriteXmlDeclaration(value);
      _deliveryHeader.SetWriteXmlDeclaration(value);
    }

    /// <summary>
    /// Validates on every read, so any version-dependent accessor throws EngineException 3004 while
    /// the stored version is out of range.
    /// </summary>
    private int GetValidatedRnifVersion() {
      ValidateRnifVersion();
      return _rnifVersion;
    }

    /// <summary>
    /// The value is stored before validation. An invalid value therefore throws before the helpers
    /// are updated, yet it stays in _rnifVersion and makes later version-dependent calls throw
    /// until a valid version is set.
    /// </summary>
    public void SetRnifVersion(int value) {
      _rnifVersion = value;
      ValidateRnifVersion();
      _preamble.RnifVersion(value);
      _serviceHeader.RnifVersion(value);
      _deliveryHeader.RnifVersion(value);
    }

    public bool GetEncryptionExpected() {
      return _encryptionExpected;
    }

    public void SetEncryptionExpected(bool value) {
      _encryptionExpected = value;
    }

    public bool GetSignatureExpected() {
      return _signatureExpected;
    }

    public void SetSignatureExpected(bool value) {
      _signatureExpected = value;
    }

    public string GetSignerIdentity() {
      return _secureMail.GetContentEncryptionAlgorithm();
    }

    /// <summary>
    /// Returns the first entry of the encryption certificate list, or null when the list is empty
    /// (for example after ReplaceCertificates(null)).
    /// </summary>
    public CertificateHandle GetSignatureCertificate() {
      if (_secureMail.GetEncryptionCertificates().Size() == 0) {
        return null;
      }

      return (CertificateHandle)_secureMail.GetEncryptionCertificates().Get(0);
    }

    public CertificateHandle GetSigningCertificate() {
      return _secureMail.GetSignerCertificate();
    }

    public CertificateHandle GetRecipientCertificate() {
      return _secureMail.GetRecipientCertificate();
    }

    public string GetDigestAlgorithm() {
      return _secureMail.GetDigestAlgorithm();
    }

    public bool IsSigned() {
      return _secureMail.GetApplyBase64Encoding();
    }

    public void SetSignatureDetached(bool value) {
      _secureMail.SetApplyBase64Encoding(value);
    }

    /// <summary>
    /// The null check covers the case where the secure-mail digest returned null.
    /// </summary>
    public byte[] GetSignedContent() {
      if (_signedContent == null) {
        return ProcessorBase.EmptyBytes;
      }

      return _signedContent;
    }

    public string GetPreambleId() {
      return _preamble.GetContent();
    }

    public string GetPreambleProcessCode() {
      return _preamble.AuthorityCode();
    }

    public string GetPreambleInstance() {
      return _preamble.VersionIdentifier();
    }

    public string GetDeliveryId() {
      return _deliveryHeader.GetContent();
    }

    /// <summary>
    /// Version 1 reads the delivery header and version 0 reads the preamble; SetSenderId writes
    /// both. Validation throws for any other version, so the empty-string fallback is not reached.
    /// </summary>
    public string GetSenderIdentifier() {
      if (GetValidatedRnifVersion() == 1) {
        return _deliveryHeader.GetMessageDateTime();
      }

      if (GetValidatedRnifVersion() == 0) {
        return _preamble.DateTimeStamp();
      }

      return "";
    }

    public string GetDeliveryProcessCode() {
      return _deliveryHeader.GetReceiverDomain();
    }

    /// <summary>
    /// The same per-version split as above: the delivery header for version 1, the service header
    /// for version 0.
    /// </summary>
    public string GetActionCode() {
      if (GetValidatedRnifVersion() == 1) {
        return _deliveryHeader.GetReceiverIdentifier();
      }

      if (GetValidatedRnifVersion() == 0) {
        return _serviceHeader.GetActionCode();
      }

      return "";
    }

    public string GetServiceMessageId() {
      return _serviceHeader.GetServiceMessageId();
    }

    public string GetServiceTimestamp() {
      return _serviceHeader.GetServiceTimestamp();
    }

    public string GetServiceVersion() {
      return _serviceHeader.GetServiceVersion();
    }

    public string GetServiceSender() {
      return _serviceHeader.GetServiceSender();
    }

    public string GetServiceReceiver() {
      return _serviceHeader.GetServiceReceiver();
    }

    public string GetServiceRequest() {
      return _serviceHeader.GetServiceRequest();
    }

    public string GetDeliveryTimestamp() {
      return _deliveryHeader.GetReceiverLocation();
    }

    public string GetDeliveryVersion() {
      return _deliveryHeader.GetSenderDomain();
    }

    /// <summary>
    /// Reads back what SetSenderLocation stores: the delivery header's sender identifier for
    /// version 1, or the service header's sender location for version 0.
    /// </summary>
    public string GetSenderLocation() {
      if (GetValidatedRnifVersion() == 1) {
        return _deliveryHeader.GetSenderIdentifier();
      }

      if (GetValidatedRnifVersion() == 0) {
        return _serviceHeader.GetSenderLocation();
      }

      return "";
    }

    public string GetServiceTrace() {
      return _serviceHeader.GetServiceTrace();
    }

    public string GetDeliveryTrace() {
      return _deliveryHeader.GetSenderLocation();
    }

    /// <summary>
    /// Reads back what SetRecipientLocation stores: the delivery tracking ID for version 1, or the
    /// service header's recipient location for version 0.
    /// </summary>
    public string GetRecipientLocation() {
      if (GetValidatedRnifVersion() == 1) {
        return _deliveryHeader.GetMessageTrackingId();
      }

      if (GetValidatedRnifVersion() == 0) {
        return _serviceHeader.GetRecipientLocation();
      }

      return "";
    }

    public bool IsDeliveryEnabled() {
      return _deliveryHeader.IsSecureTransportRequired();
    }

    public string GetServiceStatus() {
      return _serviceHeader.GetContent();
    }

    public bool IsServiceAcknowledged() {
      return _serviceHeader.IsServiceAcknowledged();
    }

    public string GetServiceDetail() {
      return _serviceHeader.GetServiceDetail();
    }

    public string GetServiceReason() {
      return _serviceHeader.GetServiceReason();
    }

    public string GetServiceCode() {
      return _serviceHeader.GetServiceCode();
    }

    public string GetServiceLocation() {
      return _serviceHeader.GetServiceLocation();
    }

    public bool IsServiceRetry() {
      return _serviceHeader.IsServiceRetry();
    }

    public string GetServiceChannel() {
      return _serviceHeader.GetServiceChannel();
    }

    public string GetServiceRoute() {
      return _serviceHeader.GetServiceRoute();
    }

    public string GetServiceHost() {
      return _serviceHeader.GetServiceHost();
    }

    public string GetServiceMode() {
      return _serviceHeader.GetServiceMode();
    }

    public bool IsServiceSecure() {
      return _serviceHeader.IsServiceSecure();
    }

    public string GetServiceAuth() {
      return _serviceHeader.GetServiceAuth();
    }

    public string GetServiceCredential() {
      return _serviceHeader.GetServiceCredential();
    }

    public string GetServiceKeyword() {
      return _serviceHeader.GetServiceKeyword();
    }

    public string GetServiceLanguage() {
      return _serviceHeader.GetServiceLanguage();
    }

    public string GetServiceRegion() {
      return _serviceHeader.GetServiceRegion();
    }

    public string GetServiceZone() {
      return _serviceHeader.GetServiceZone();
    }

    /// <summary>
    /// Returns the service header's document version for version 1, or the preamble's usage code
    /// for version 0; SetDocumentVersion writes both. The -1 fallback is not reached because
    /// validation throws first.
    /// </summary>
    public int GetRnifDocumentVersion() {
      if (GetValidatedRnifVersion() == 1) {
        return _serviceHeader.GetDocumentVersion();
      }

      if (GetValidatedRnifVersion() == 0) {
        return _preamble.UsageCode();
      }

      return -1;
    }

    public string GetServiceToken() {
      return _serviceHeader.GetServiceToken();
    }

    public string GetServiceSignature() {
      return _serviceHeader.GetServiceSignature();
    }

    public string GetServiceNonce() {
      return _serviceHeader.GetServiceNonce();
    }

    public string GetServiceDigest() {
      return _serviceHeader.GetServiceDigest();
    }

    public string GetServiceSalt() {
      return _serviceHeader.GetServiceSalt();
    }

    public Core.ObjectList GetServiceAttachmentList() {
      return _serviceHeader.GetServiceAttachmentList();
    }

    public bool IsServiceStored() {
      return _serviceHeader.IsServiceStored();
    }

    public string GetServiceUri() {
      return _serviceHeader.GetServiceUri();
    }

    public string GetServiceEndpoint() {
      return _serviceHeader.GetServiceEndpoint();
    }

    public string GetServicePort() {
      return _serviceHeader.GetServicePort();
    }

    public string GetServiceProtocol() {
      return _serviceHeader.GetServiceProtocol();
    }

    public void SetServiceAttachments(Core.ObjectList value) {
      _serviceHeader.SetServiceAttachments(value);
    }

    public void SetMessageId(string value) {
      _serviceContent = value;
    }

    /// <summary>
    /// Accepts only 0, 1 or 2 and throws EngineException 3004 for any other value, leaving the
    /// current type unchanged.
    /// </summary>
    public void SetEncryptionType(int value) {
      if (value < 0 || value >= 3) {
        throw new EngineException(3004, "Invalid encryption type value.");
      }

      _encryptionType = value;
    }

    public void SetSignatureAlgorithm(string value) {
      _secureMail.SetContentEncryptionAlgorithm(value);
    }

    /// <summary>
    /// Clears the list first, so at most one certificate remains. Passing null leaves the list
    /// empty.
    /// </summary>
    public void ReplaceCertificates(CertificateHandle value) {
      _secureMail.GetEncryptionCertificates().Clear();
      if (value != null) {
        _secureMail.GetEncryptionCertificates().Add(value);
      }
    }

    /// <summary>
    /// Null is allowed and clears the signer; BuildRnif20Message and BuildRnif11Message skip
    /// signing when no signing certificate is set. A non-null certificate without a private key is
    /// rejected with no change made.
    /// </summary>
    public void SetSigningKeyCertificate(CertificateHandle value) {
      if ((value != null) && !value.HasPrivateKey()) {
        throw new EngineException(ErrorCodes.ErrorCode223, "Certificate must have a private key.");
      }

      _secureMail.SetSignerCertificate(value);
    }

    public void SetRecipientCertificate(CertificateHandle value) {
      _secureMail.SetRecipientCertificate(value);
    }

    public void SetDigestAlgorithmName(string value) {
      _secureMail.SetDigestAlgorithm(value);
    }

    /// <summary>
    /// A null or empty value is ignored, leaving the previously loaded preamble content in place.
    /// The same pattern applies to SetDeliveryIdentifier and SetServiceStatus.
    /// </summary>
    public void SetPreambleIdentifier(string value) {
      if (!StringUtil.IsNullOrEmpty(value)) {
        _preamble.LoadContent(value, true);
      }
    }

    public void SetPreambleProcessCode(string value) {
      _preamble.AuthorityCode(value);
    }

    public void SetPreambleVersion(string value) {
      _preamble.VersionIdentifier(value);
    }

    public void SetDeliveryIdentifier(string value) {
      if (!StringUtil.IsNullOrEmpty(value)) {
        _deliveryHeader.LoadContent(value, true);
      }
    }

    /// <summary>
    /// Version 0 keeps the bytes in _rawPayload, where ParseRnif11Message reads them and
    /// BuildRnif11Message writes them. Version 1 uses the body of _httpMime instead.
    /// </summary>
    public byte[] GetRawPayload() {
      if (GetValidatedRnifVersion() == 0) {
        return _rawPayload;
      }

      return _httpMime.GetBody();
    }

    public void SetRawPayload(byte[] value) {
      if (GetValidatedRnifVersion() == 0) {
        _rawPayload = value;
        return;
      }

      _httpMime.SetBody(value);
    }

    public void ApplySignature() {
      _secureMail.VerifyDetachedCore();
    }

    public void ClearSignature() {
      _secureMail.Verify();
    }

    /// <summary>
    /// Only version 1 has HTTP-level header text. For version 0 the getter returns an empty string
    /// and the setter does nothing.
    /// </summary>
    public string GetHttpBodyText() {
      if (GetValidatedRnifVersion() == 1) {
        return _httpMime.GetHeaderText();
      }

      return "";
    }

    public void SetHttpBodyText(string value) {
      if (GetValidatedRnifVersion() == 1) {
        _httpMime.SetHeaderText(value);
      }
    }

    /// <summary>
    /// Writes to both helpers so that GetSenderIdentifier finds the value under either version.
    /// </summary>
    public void SetSenderId(string value) {
      _deliveryHeader.SetMessageDateTime(value);
      _preamble.DateTimeStamp(value);
    }

    public void SetDeliveryProcessCode(string value) {
      _deliveryHeader.SetReceiverDomain(value);
    }

    /// <summary>
    /// Writes both the delivery header's receiver identifier and the service header's routing ID.
    /// GetActionCode reads the former for version 1.
    /// </summary>
    public void SetRoutingId(string value) {
      _deliveryHeader.SetReceiverIdentifier(value);
      _serviceHeader.SetRoutingId(value);
    }

    public void SetServiceSender(string value) {
      _serviceHeader.SetServiceSender(value);
    }

    public void SetServiceReceiver(string value) {
      _serviceHeader.SetServiceReceiver(value);
    }

    public void SetServiceRequest(string value) {
      _serviceHeader.SetServiceRequest(value);
    }

    public void SetDeliveryTimestamp(string value) {
      _deliveryHeader.SetReceiverLocation(value);
    }

    public void SetDeliveryVersion(string value) {
      _deliveryHeader.SetSenderDomain(value);
    }

    public void SetSenderLocation(string value) {
      _deliveryHeader.SetSenderIdentifier(value);
      _serviceHeader.SetSenderLocation(value);
    }

    public void SetServiceTrace(string value) {
      _serviceHeader.SetServiceTrace(value);
    }

    public void SetDeliveryTrace(string value) {
      _deliveryHeader.SetSenderLocation(value);
    }

    public void SetRecipientLocation(string value) {
      _deliveryHeader.SetMessageTrackingId(value);
      _serviceHeader.SetRecipientLocation(value);
    }

    public void SetDeliveryEnabled(bool value) {
      _deliveryHeader.SetSecureTransportRequired(value);
    }

    public void SetServiceStatus(string value) {
      if (!StringUtil.IsNullOrEmpty(value)) {
        _serviceHeader.LoadContent(value, true);
      }
    }

    public void SetServiceAcknowledged(bool value) {
      _serviceHeader.SetServiceAcknowledged(value);
    }

    public void SetServiceDetail(string value) {
      _serviceHeader.SetServiceDetail(value);
    }

    public void SetServiceReason(string value) {
      _serviceHeader.SetServiceReason(value);
    }

    public void SetServiceCode(string value) {
      _serviceHeader.SetServiceCode(value);
    }

    public void SetServiceLocation(string value) {
      _serviceHeader.SetServiceLocation(value);
    }

    public void SetServiceRetry(bool value) {
      _serviceHeader.SetServiceRetry(value);
    }

    public void SetServiceChannel(string value) {
      _serviceHeader.SetServiceChannel(value);
    }

    public void SetServiceRoute(string value) {
      _serviceHeader.SetServiceRoute(value);
    }

    public void SetServiceHost(string value) {
      _serviceHeader.SetServiceHost(value);
    }

    public void SetServiceMode(string value) {
      _serviceHeader.SetServiceMode(value);
    }

    public void SetServiceSecure(bool value) {
      _serviceHeader.SetServiceSecure(value);
    }

    public void SetServiceAuth(string value) {
      _serviceHeader.SetServiceAuth(value);
    }

    public void SetServiceCredential(string value) {
      _serviceHeader.SetServiceCredential(value);
    }

    public void SetServiceKeyword(string value) {
      _serviceHeader.SetServiceKeyword(value);
    }

    public void SetServiceLanguage(string value) {
      _serviceHeader.SetServiceLanguage(value);
    }

    public void SetServiceRegion(string value) {
      _serviceHeader.SetServiceRegion(value);
    }

    public void SetServiceZone(string value) {
      _serviceHeader.SetServiceZone(value);
    }

    /// <summary>
    /// Writes to both helpers so that GetRnifDocumentVersion returns the value under either
    /// version.
    /// </summary>
    public void SetDocumentVersion(int value) {
      _serviceHeader.SetDocumentVersion(value);
      _preamble.UsageCode(value);
    }

    public void SetServiceToken(string value) {
      _serviceHeader.SetServiceToken(value);
    }

    public void SetServiceSignature(string value) {
      _serviceHeader.SetServiceSignature(value);
    }

    public void SetServiceNonce(string value) {
      _serviceHeader.SetServiceNonce(value);
    }

    public void SetServiceDigest(string value) {
      _serviceHeader.SetServiceDigest(value);
    }

    public void SetServiceSalt(string value) {
      _serviceHeader.SetServiceSalt(value);
    }

    public void SetServiceAttachmentList(Core.ObjectList value) {
      _serviceHeader.SetServiceAttachmentList(value);
    }

    public void SetServiceStored(bool value) {
      _serviceHeader.SetServiceStored(value);
    }

    public void SetServiceUri(string value) {
      _serviceHeader.SetServiceUri(value);
    }

    public void SetServiceEndpoint(string value) {
      _serviceHeader.SetServiceEndpoint(value);
    }

    public void SetServicePort(string value) {
      _serviceHeader.SetServicePort(value);
    }

    public void SetServiceProtocol(string value) {
      _serviceHeader.SetServiceProtocol(value);
    }

    public void SetServiceFormat(string value) {
      _serviceHeader.SetServiceFormat(value);
    }

    public void SetServiceEncoding(string value) {
      _serviceHeader.SetServiceEncoding(value);
    }

    public void SetServiceFlag(string value) {
      _serviceHeader.SetServiceFlag(value);
    }

    public string GetServiceFlag() {
      return _serviceHeader.GetServiceFlag();
    }

    /// <summary>
    /// Writes the delivery header's free text and the service header's routing sender, covering
    /// both versions.
    /// </summary>
    public void SetRoutingSender(string value) {
      _deliveryHeader.SetDomainFreeText(value);
      _serviceHeader.SetRoutingSender(value);
    }

    public bool IsStrictMime() {
      return _strictMime;
    }

    public void SetStrictMime(bool value) {
      _strictMime = value;
    }

    public string GetPayloadContentType() {
      return _serviceHeaderXml;
    }

    /// <summary>
    /// The suffix is the current tick count modulo 100000, giving at most 5 digits. Two IDs created
    /// within the same tick are therefore identical unless their prefixes differ, so each part of
    /// one message, each attachment included, gets its own prefix. For example, with the prefix
    /// "preamble", a tick count of 1234567 gives "preamble.BribeNexRNIF.34567.cid".
    /// </summary>
    private string CreateContentId(string prefix) {
      // The suffix is cast to int after the modulo, so it stays between 0 and 99999 and the cast
      // cannot overflow.
      string suffix = StringUtil.FromInt((int)(Core.ArrayCopyHelper.CurrentTimeMillis() % 100000));
      // The same ID string becomes the Content-ID header and, for the first container part, the
      // start parameter. With brackets on, both carry the brackets.
      if (_useAngleBrackets) {
        return "<" + prefix + ".BribeNexRNIF." + suffix + ".cid>";
      } else {
        return prefix + ".BribeNexRNIF." + suffix + ".cid";
      }
    }

    /// <summary>
    /// Only 0 and 1 are valid. Anything else throws EngineException 3004.
    /// </summary>
    private void ValidateRnifVersion() {
      if (_rnifVersion < 0 || _rnifVersion >= 2) {
        throw new EngineException(3004, "Invalid RNIF version value.");
      }
    }

    /// <summary>
    /// Builds an RNIF 2.0 message. The preamble and delivery header always go in the outer message.
    /// The service content and attachments either go in the outer message or, when encryption is
    /// on, into an inner container that is encrypted as one part; the service header joins them
    /// there only when the payload container is encrypted, else it stays outside. The whole message
    /// is then optionally signed and wrapped in the HTTP-level MIME.
    /// </summary>
    private void BuildRnif20Message() {
      // Outer multipart/related container. Its parts end up as preamble, delivery header, then
      // either the clear service parts or one encrypted payload part.
      RequestContextBase message = new RequestContextBase(null, syncRoot);

      // These two IDs are made before the parts because one of them later becomes the start
      // parameter of the encrypted container.
      string serviceHeaderId = CreateContentId(ServiceHeaderPrefix);
      string serviceContentId = CreateContentId(ServiceContentPrefix);

      // Give each service attachment without a Content-ID a generated one.
      Core.ObjectList attachments = _serviceHeader.GetAttachments();

      // The attachment's TransferEncoding value serves as the stored ID string: it is read here,
      // filled in when empty and copied into the Content-ID header later.
      for (int i = 0; i < attachments.Size(); i++) {
        MimeAttachment3 attachment = (MimeAttachment3)attachments.Get(i);
        string contentId = attachment.TransferEncoding();

        if (StringUtil.IsNullOrEmpty(contentId)) {
          // The index keeps attachment IDs distinct even within one tick: the third attachment
          // gets the prefix "service-attachment-2".
          contentId = CreateContentId(ServiceAttachmentPrefix + "-" + StringUtil.FromInt(i));
          attachment.TransferEncoding(contentId);
        }
      }

      // Preamble.
      ContentTypeParser preamblePart = new ContentTypeParser(PreambleHeaders + CreateContentId(PreamblePrefix), 3, _preamble.GetContentBytes());

      // Delivery Header.
      ContentTypeParser deliveryHeaderPart = new ContentTypeParser(DeliveryHeaderHeaders + CreateContentId(DeliveryHeaderPrefix), 3, _deliveryHeader.GetContentBytes());

      // Service Header.
      ContentTypeParser serviceHeaderPart = new ContentTypeParser(ServiceHeaderHeaders + serviceHeaderId, 3, _serviceHeader.GetContentBytes());

      // Service Content.
      ContentTypeParser serviceContentPart = new ContentTypeParser(ServiceContentHeaders + serviceContentId, 3, StringUtil.GetBytes(_serviceContent));

      // Add to main MIME container.
      message.GetParts().Add(preamblePart);
      // Preamble and delivery header always come first, because ParseHttpBody loads them from
      // parts 0 and 1 and ParseRnif20Message starts reading at part 2.
      message.GetParts().Add(deliveryHeaderPart);

      string startId = "";
      string containerDescription = "";

      // Without encryption the container is the outer message itself, so the service parts and
      // attachments are added straight to it and the encryption block below is skipped.
      RequestContextBase container = message;

      if (_encryptionType != EncryptionNone) {
        // Create service content container.
        container = new RequestContextBase(null, syncRoot);
      }

      // Put service header and service content together.
      if (_encryptionType == EncryptionPayloadContainer) {
        // With type 2 the service header goes inside the encrypted container as its first part, so
        // start names it. With type 1 the header stays in the outer message and start names the
        // service content; with type 0 startId and the description go unused.
        startId = serviceHeaderId;
        containerDescription = PayloadContainerDescription;
        container.GetParts().Add(serviceHeaderPart);
      }
      else {
        startId = serviceContentId;
        containerDescription = PayloadDescription;
        message.GetParts().Add(serviceHeaderPart);
      }

      // The service content follows the service header in whichever container received the header.
      // ParseRnif20Message relies on this order.
      container.GetParts().Add(serviceContentPart);

      // Move service attachment parts into service content.
      for (int i = 0; i < attachments.Size(); i++) {
        MimeAttachment3 attachment = (MimeAttachment3)attachments.Get(i);

        // Enclose the Content-Id in <> only if explicitly requested.
        if (_useAngleBrackets) {
          attachment.SetContentId("<" + attachment.TransferEncoding() + ">");
        }
        else {
          attachment.SetContentId(attachment.TransferEncoding());
        }

        // Attachment bytes already present take precedence. The file is read only when there are
        // no bytes and a file path resolves.
        if ((attachment.GetBytes().Length == 0) && (attachment.ResolveFilePath().Length > 0)) {
          attachment.LoadFile(attachment.ResolveFilePath(), true);
        }

        container.GetParts().Add(attachment);
      }

      // The inner container is built with its own boundary, and its body is fed through
      // _secureMail with containerHeaders as the MIME header of the entity being encrypted.
      if (_encryptionType != EncryptionNone) {
        container.SetBoundary(PayloadBoundary);
        container.Build();

        // With startId "service-header.X.123.cid", the header text ends with
        // start="service-header.X.123.cid".
        string containerHeaders = PayloadContainerHeaders + "\"" + startId + "\"";

        Core.MemoryReadStream input = new Core.MemoryReadStream(container.GetBody());
        Core.MemoryOutputStream output = new Core.MemoryOutputStream();

        _secureMail.SetMimeHeaderText(containerHeaders);
        _secureMail.SetInputStream(input);
        _secureMail.SetOutputStream(output);
        _secureMail.EncryptToStream(false, false, true, 0);

        // The encrypted part's headers are the secure-mail output headers followed by the payload
        // or payload-container description chosen above.
        ContentTypeParser payloadPart = new ContentTypeParser(_secureMail.GetOutputHeadersText() + containerDescription, 3, output.ToArray());

        // Insert the payload container into the main container.
        message.GetParts().Add(payloadPart);
      }

      // The outer message is built only after every part has been added, because its body is what
      // gets signed or wrapped next.
      message.SetBoundary(MessageBoundary);
      message.Build();

      // HTTP level MIME.
      _httpMime.ClearParts();
      _httpMime.SetBoundary(HttpBodyBoundary);

      _httpMime.SetContentType("multipart/related");

      // A signing certificate switches the HTTP wrapper to multipart/signed. ParseHttpBody detects
      // the same type on the received part and routes that part to the verifier.
      if (GetSigningCertificate() != null) {
        _secureMail.SetApplyContentHeaders(true);

        Core.MemoryReadStream input = new Core.MemoryReadStream(message.GetBody());
        Core.MemoryOutputStream output = new Core.MemoryOutputStream();

        _secureMail.SetMimeHeaderText(MessageHeaders);
        _secureMail.SetInputStream(input);
        _secureMail.SetOutputStream(output);
        _secureMail.EncryptToStream(false, true, false, 0);

        // The digest from signing is kept so GetSignedContent can return it after the build.
        _signedContent = _secureMail.GetDigestBytes();

        _httpMime.GetParts().Add(new ContentTypeParser(_secureMail.GetOutputHeadersText() + SignedMessageDescription, 3, output.ToArray()));

        _httpMime.SetHeaderText(HttpBodyHeaders + "\"multipart/signed\"");
      }
      else {
        _httpMime.GetParts().Add(new ContentTypeParser(MessageHeaders + MessageDescription, 3, message.GetBody()));
        _httpMime.SetHeaderText(HttpBodyHeaders + "\"multipart/related\"");
      }

      // The value is set through the PrependMessageWithCRLF property handled in ApplyProperty.
      _httpMime.SetPrependCrLf(_prependCrLf);
      _httpMime.Build();
    }

    /// <summary>
    /// Expects _httpMime's header text and body to be set beforehand, for example through
    /// SetHttpBodyText and SetRawPayload. It copies the single business-message part into
    /// _businessMessage, peeling off a multipart/signed layer first. When validate is false, the
    /// preamble and delivery header keep their previous content.
    /// </summary>
    private void ParseHttpBody(bool validate) {
      _httpMime.Parse();

      string contentTypeHeader = _httpMime.GetContentTypeHeader();

      if (validate && !StringUtil.StartsWithIgnoreCase(contentTypeHeader, "multipart/related")) {
        throw new EngineException(3005, "Unable to parse response: Invalid MIME content type header.");
      }

      string contentType = _httpMime.GetContentType();

      // More than one part throws EngineException 3005.
      if (_httpMime.GetParts().Size() > 1) {
        throw new EngineException(3005, "Too many parts in MIME entity.");
      }

      // For a signed message, the part's headers and body go to _secureMail now, but verification
      // happens later in ParseRnif20Message. That is why the two calls must run in this order.
      if (StringUtil.StartsWithIgnoreCase(_httpMime.GetPart(0).GetContentType(), "multipart/signed")) {
        // When _strictMime is false, the outer content type must also name multipart/signed,
        // otherwise the method throws EngineException 3005.
        if (!_strictMime && (contentType.IndexOf("multipart/signed", StringComparison.Ordinal) < 0)) {
          throw new EngineException(3005, "Unable to parse response: Invalid MIME content type header.");
        }

        _secureMail.ParseInputContentHeaders(_httpMime.GetPart(0).GetHeaders());

        Core.MemoryReadStream input = new Core.MemoryReadStream(_httpMime.GetPart(0).GetBody());
        Core.MemoryOutputStream output = new Core.MemoryOutputStream();

        _secureMail.SetInputStream(input);
        _secureMail.SetOutputStream(output);

        // Re-initialize the HTTP container.
        _httpMime.SetHeaderText(_httpMime.GetPart(0).GetHeaders());
        _httpMime.SetBody(_httpMime.GetPart(0).GetBody());
        _httpMime.Parse();
      }

      // Replace the contents of the business message with that of our HTTP container.
      _businessMessage.SetHeaderText(_httpMime.GetPart(0).GetHeaders());
      _businessMessage.SetBody(_httpMime.GetPart(0).GetBody());
      _businessMessage.Parse();

      contentTypeHeader = _businessMessage.GetContentTypeHeader();

      // Validation requires a multipart/related business message, then loads the preamble from
      // part 0 and the delivery header from part 1, matching the order BuildRnif20Message writes
      // them in.
      if (validate) {
        if (!StringUtil.StartsWithIgnoreCase(contentTypeHeader, "multipart/related")) {
          throw new EngineException(3005, "Unable to parse response: Invalid MIME content type header.");
        }

        _preamble.LoadContent(StringUtil.GetString(_businessMessage.GetPart(0).GetBody()), false);
        _deliveryHeader.LoadContent(StringUtil.GetString(_businessMessage.GetPart(1).GetBody()), false);
      }
    }

    /// <summary>
    /// Reading starts at part 2, just after the preamble and delivery header.
    /// </summary>
    private void ParseRnif20Message() {
      int partIndex = 2;

      _currentMessage = _businessMessage;
      _serviceHeaderXml = "";

      string contentType = _currentMessage.GetPart(partIndex).GetContentType();
      // Verifies through the streams ParseHttpBody set up. An unsigned message throws
      // EngineException 1240 only when _signatureExpected is set.
      if (StringUtil.StartsWithIgnoreCase(_httpMime.GetContentTypeHeader(), "multipart/signed")) {
        _secureMail.VerifySignatureCore(false, true, false, _signatureExpected);
      } else if (_signatureExpected) {
        throw new EngineException(1240, "A signature was expected and not provided.");
      }

      // Runs whether or not the message was signed, so for an unsigned message this holds whatever
      // digest _secureMail currently reports.
      _signedContent = _secureMail.GetDigestBytes();

      bool serviceHeaderRead = false;

      // An XML part at index 2 means the service header travelled in the clear (encryption type 0
      // or 1). If encryption was expected, the message is rejected with EngineException 1240.
      if (StringUtil.StartsWithIgnoreCase(contentType, "application/XML")) {
        if (_encryptionExpected) {
          throw new EngineException(1240, "Encryption was expected, and an unencrypted message was received.");
        }

        _serviceHeaderXml = StringUtil.GetString(_currentMessage.GetPart(partIndex++).GetBody());

        contentType = _currentMessage.GetPart(partIndex).GetContentType();

        serviceHeaderRead = true;
      }

      // A PKCS#7 part is decrypted into a new MimeMessage and reading restarts at its part 0. With
      // encryption type 2 that part is the service header; with type 1 the header was already read
      // outside, so part 0 is the service content.
      if (StringUtil.StartsWithIgnoreCase(contentType, "application/pkcs7-mime")) {
        _secureMail.ParseInputContentHeaders(_businessMessage.GetPart(partIndex).GetHeaders());

        Core.MemoryReadStream input = new Core.MemoryReadStream(_businessMessage.GetPart(partIndex).GetBody());
        Core.MemoryOutputStream output = new Core.MemoryOutputStream();

        _secureMail.SetInputStream(input);
        _secureMail.SetOutputStream(output);

        _secureMail.VerifySignatureCore(true, false, _encryptionExpected, false);

        _currentMessage = new MimeMessage(syncRoot);
        _currentMessage.SetHeaders(_secureMail.GetOutputHeadersText());
        _currentMessage.SetBody(output.ToArray());
        _currentMessage.Parse();

        partIndex = 0;

        if (!serviceHeaderRead) {
          _serviceHeaderXml = StringUtil.GetString(_currentMessage.GetPart(partIndex++).GetBody());

          contentType = _currentMessage.GetPart(partIndex).GetContentType();
        } else {
          contentType = _currentMessage.GetPart(partIndex).GetContentType();
        }

        // Inside the decrypted container, the part at partIndex must be XML, otherwise
        // EngineException 3003 reports the content type actually found.
        if (!StringUtil.StartsWithIgnoreCase(contentType, "application/XML")) {
          throw new EngineException(3003, "Cannot find service header. The expected content type is: application/XML" +
            "  but was: " + contentType);
        }
      }

      // On every path the part at partIndex must be the XML service content. Anything else throws
      // EngineException 3005.
      if (!StringUtil.StartsWithIgnoreCase(contentType, "application/XML")) {
        throw new EngineException(3005, "Unable to parse response: Invalid MIME content type header.");
      }

      // Stores the service content and advances the index, so every part from partIndex onward is
      // treated as an attachment.
      SetMessageId(StringUtil.GetString(_currentMessage.GetPart(partIndex++).GetBody()));

      try {
        // Gives the service header the message, the first attachment index and a folder.
        // Path.Combine("in\\", "out\\") yields "in\\out\\", and a rooted output folder replaces
        // the input folder outright.
        _serviceHeader.SetAttachmentSource(_currentMessage, partIndex, Path.Combine(_inputFolder, _outputFolder));

        _serviceHeader.LoadContent(_serviceHeaderXml, false);
      } finally {
        // Clearing in finally means the service header keeps no reference to the message, even
        // when LoadContent throws.
        _serviceHeader.SetAttachmentSource(null, 0, "");
      }
    }

    /// <summary>
    /// Reads the layout BuildRnif11Message writes: a 4-byte marker at offset 0, the content length
    /// at offset 4, the content at offset 8, then the signature length followed by the signature.
    /// </summary>
    private void ParseRnif11Message() {
      // The first four bytes must equal the constant BuildRnif11Message writes. Fewer than four
      // bytes or a null payload throws EngineException 3009.
      if ((_rawPayload == null) || (_rawPayload.Length < 4) || (StringUtil.ReadInt32(_rawPayload, 0) != 65792)) {
        throw new EngineException(3009, "Invalid version number.");
      }

      if (_rawPayload.Length < 8) {
        throw new EngineException(3010, "Unable get content length: Bad RosettaNet Object format.");
      }

      int contentLength = StringUtil.ReadInt32(_rawPayload, 4);

      // With contentLength 100, the payload must hold at least 108 bytes.
      if (_rawPayload.Length < contentLength + 8) {
        throw new EngineException(3010, "Invalid content length: Bad RosettaNet Object format.");
      }

      // The content is MIME header text plus body, split at the first blank line. headerEnd + 4
      // skips the CRLFCRLF separator.
      string mimeText = TextEncoding.GetString(_rawPayload, 8, contentLength);

      int headerEnd = mimeText.IndexOf("\r\n\r\n", StringComparison.Ordinal);

      if (headerEnd < 0) {
        throw new EngineException(3005, "Cannot find mime header: Invalid MIME.");
      }

      RequestContextBase mime = new RequestContextBase(null, syncRoot);

      mime.SetHeaderText(StringUtil.Substring(mimeText, 0, headerEnd));
      mime.SetBody(StringUtil.GetBytes(StringUtil.Substring(mimeText, headerEnd + 4), TextEncoding.GetDefault()));
      mime.Parse();

      // Parts 0, 1 and 2 are the preamble, service header and service content, in the order
      // BuildRnif11Message adds them.
      _preamble.LoadContent(TextEncoding.GetString(mime.GetPart(0).GetBody()), false);
      _serviceHeader.LoadContent(TextEncoding.GetString(mime.GetPart(1).GetBody()), false);
      SetMessageId(TextEncoding.GetString(mime.GetPart(2).GetBody()));

      // With contentLength 100, the signature length is read at offset 108, so the payload needs
      // at least 112 bytes.
      if (_rawPayload.Length < contentLength + 12) {
        throw new EngineException(3010, "Unable get signature length: Bad RosettaNet Object format.");
      }

      int signatureLength = StringUtil.ReadInt32(_rawPayload, contentLength + 8);

      if (_rawPayload.Length < signatureLength + contentLength + 12) {
        throw new EngineException(3010, "Invalid signature length: Bad RosettaNet Object format.");
      }

      // A zero length means the object is unsigned, and _signedContent is left unchanged.
      // Otherwise the signature, stored at offset contentLength + 12, is verified against the same
      // content bytes the builder signed.
      if (signatureLength > 0) {
        _secureMail.VerifyDetachedSignature(StringUtil.CopyRange(_rawPayload, 8, contentLength), StringUtil.CopyRange(_rawPayload, contentLength + 12, signatureLength));
        _signedContent = _secureMail.GetDigestBytes();
      }
    }

    /// <summary>
    /// Assembles the three-part MIME message and writes the marker, the content length, the header
    /// text and body, then either the signature's length and bytes or a zero length. The result
    /// goes into _rawPayload.
    /// </summary>
    private void BuildRnif11Message() {
      ByteBuffer buffer = new ByteBuffer();
      RequestContextBase message = new RequestContextBase(null, syncRoot);
      ContentTypeParser preamblePart = new ContentTypeParser(Rnif11PreambleHeaders, 3, _preamble.GetContentBytes());
      ContentTypeParser serviceHeaderPart = new ContentTypeParser(Rnif11ServiceHeaderHeaders, 3, _serviceHeader.GetContentBytes());
      ContentTypeParser serviceContentPart = new ContentTypeParser(Rnif11ServiceContentHeaders, 3, StringUtil.GetBytes(_serviceContent));

      message.GetParts().Add(preamblePart);
      message.GetParts().Add(serviceHeaderPart);
      message.GetParts().Add(serviceContentPart);

      message.SetHeaderText(Rnif11MessageHeaders);
      message.SetBoundary(MessageBoundary);
      message.Build();

      // The same marker ParseRnif11Message checks at offset 0.
      buffer.WriteInt(65792, 4);

      // Size of preamble plus service header and content combined.
      buffer.WriteInt(message.GetHeaderText().Length + message.GetBody().Length, 4);

      // Mime header of main boundary.
      buffer.WriteString(message.GetHeaderText());

      // Mime body of main boundary.
      buffer.WriteBytes(message.GetBody());

      // The signature covers exactly the header text and body written above, which are the bytes
      // the parser slices from offset 8 for verification.
      if (GetSigningCertificate() != null) {
        // The payload.
        ByteBuffer signedData = new ByteBuffer();

        // For computing the digital signature.
        signedData.WriteString(message.GetHeaderText());
        signedData.WriteBytes(message.GetBody());

        // Sign it.
        byte[] signature = _secureMail.EncryptBytes(signedData.ToArray());

        // Put length of signature into final message.
        buffer.WriteInt(signature.Length, 4);

        // Put signature into final message.
        buffer.WriteBytes(signature);
      }
      else {
        // Length of blank signature.
        buffer.WriteInt(0, 4);
      }

      // The result is read back through GetRawPayload while the version is 0.
      _rawPayload = buffer.ToArray();
    }

    /// <summary>
    /// Handles only PrependMessageWithCRLF. A query returns the flag as "True" or "False", a set
    /// stores it and returns an empty string, and any other name goes to the base class.
    /// </summary>
    protected internal override string ApplyProperty(ConfigItem item) {
      if (item.Is("PrependMessageWithCRLF")) {
        if (item.IsQuery()) {
          return _prependCrLf.ToString() ?? "";
        }

        _prependCrLf = item.GetBool();
      }
      else {
        return base.ApplyProperty(item); // Default implementation.
      }

      return "";
    }

    /// <summary>
    /// Dispatches on the validated version. Version 0 writes _rawPayload, and version 1 builds into
    /// _httpMime.
    /// </summary>
    public void BuildMessage() {
      if (GetValidatedRnifVersion() == 0) {
        BuildRnif11Message();
        return;
      }

      if (GetValidatedRnifVersion() == 1) {
        BuildRnif20Message();
      }
    }

    /// <summary>
    /// Version 0 has no HTTP layer, since ParseMessage reads its whole binary object from
    /// _rawPayload. Version 1 first unwraps the HTTP MIME here.
    /// </summary>
    public void ParseResponse(bool validate) {
      if (GetValidatedRnifVersion() == 0) {
        // Do nothing.
      }
      else if (GetValidatedRnifVersion() == 1) {
        ParseHttpBody(validate);
      }
    }

    /// <summary>
    /// For version 1 this depends on ParseResponse having already filled _businessMessage and
    /// prepared the signature streams.
    /// </summary>
    public void ParseMessage() {
      if (GetValidatedRnifVersion() == 0) {
        ParseRnif11Message();
        return;
      }

      if (GetValidatedRnifVersion() == 1) {
        ParseRnif20Message();
      }
    }

    /// <summary>
    /// Null becomes an empty string, and a value ending in "/" or "\\" is kept as is. Otherwise a
    /// backslash is appended, so "out" becomes "out\\". SetInputFolder below follows the same
    /// rules.
    /// </summary>
    public void SetOutputFolder(string value) {
      if (string.IsNullOrEmpty(value) ||
        value.EndsWith("/", StringComparison.Ordinal) ||
        value.EndsWith("\\", StringComparison.Ordinal)) {
        _outputFolder = value ?? "";
        return;
      }

      _outputFolder = value + "\\";
    }

    public string GetOutputFolder() {
      return _outputFolder;
    }

    public void SetInputFolder(string value) {
      if (string.IsNullOrEmpty(value) ||
        value.EndsWith("/", StringComparison.Ordinal) ||
        value.EndsWith("\\", StringComparison.Ordinal)) {
        _inputFolder = value ?? "";
        return;
      }

      _inputFolder = value + "\\";
    }

    public string GetInputFolder() {
      return _inputFolder;
    }

    /// <summary>
    /// Resets encryption, the MIME containers, the secure-mail state, all certificates and the
    /// helper fields, and clears the attachment list. The RNIF version, folders, angle-bracket and
    /// CRLF flags, service content, signed content and raw payload are left as they are.
    /// </summary>
    public void ResetMessage() {
      SetEncryptionType(EncryptionNone);

      _httpMime.Reset();
      _businessMessage.Reset();
      _secureMail.Initialize();

      // Null passes the private-key check, so this clears the signer without throwing.
      SetSigningKeyCertificate(null);
      SetRecipientCertificate(null);
      ReplaceCertificates(null);

      _preamble.ResetFields();
      _deliveryHeader.InitializeDefaults();
      _serviceHeader.ResetFields();
      _serviceHeader.GetAttachments().Clear();

      _serviceHeaderXml = "";
    }
  }

  /// <summary>
  /// A MIME message whose factory override returns MimeAttachment3 instances. This is the same type
  /// BuildRnif20Message casts service attachments to, and _businessMessage and decrypted containers
  /// use this class.
  /// </summary>
  internal class MimeMessage : RequestContextBase {
    public MimeMessage(object context) :
      base(null, context){
    }

    protected internal override ContentTypeParser CreateContext() {
      return new MimeAttachment3(false, this);
    }
  }
}
