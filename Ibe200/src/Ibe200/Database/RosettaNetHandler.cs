/*
 * Receives a RosettaNet (RNIF) request over HTTP, parses it, and builds and sends the reply,
 * keeping an HttpMessage for the raw transfer and an RnifMessage for the parsed content. The usual
 * order is ReadRequest, or ReadRequestStream followed by ParseRequestHeaders, then
 * LoadRequestDocument, then SendResponse. ParseRequestHeaders works out the RNIF version and
 * response type and gives the headers and body to the message; LoadRequestDocument parses the
 * document and keeps its signed content as the digest. Most public getters and setters pass
 * straight through to the RnifMessage. ApplyProperty reads and writes the named configuration
 * settings that control parsing and sending.
 */
using System;
using System.IO;
using System.Globalization;

namespace Ibe200.Database
{
    /// <summary>
    /// Handler for one request and its response. The httpMessage and message fields are shared by
    /// every step, so each step depends on what the earlier steps stored there.
    /// </summary>
    internal class RosettaNetHandler : As2Component
    {
        /// <summary>
        /// Value of expectedVersion meaning the version comes from the request headers. Version11
        /// and Version20 force a version, and ParseRequestHeaders turns them into rnifVersion 0 and
        /// 1.
        /// </summary>
        private const int VersionAuto = 0;

        private const int Version11 = 1;

        private const int Version20 = 2;

        /// <summary>
        /// Set by ParseRequestHeaders for RNIF 2.0 requests, or by SetResponseType. For 1.1
        /// requests the previous value stays.
        /// </summary>
        private int responseType;

        /// <summary>
        /// Values allowed for responseType. ResponseTypeLimit is the exclusive upper bound that
        /// SetResponseType checks against.
        /// </summary>
        private const int ResponseTypeSync = 0;

        private const int ResponseTypeAsync = 1;

        private const int ResponseTypeLimit = 2;

        /// <summary>
        /// 0 means RNIF 1.1 and 1 means RNIF 2.0. It starts at 2.0, and SendResponse refuses to run
        /// for 1.1.
        /// </summary>
        private int rnifVersion = 1;

        /// <summary>
        /// Status written by SendResponse. It changes only through the HTTPStatusCode setting and
        /// starts at 200.
        /// </summary>
        private int httpStatusCode = 200;

        /// <summary>
        /// Signed content from the last LoadRequestDocument, returned as a string by the
        /// MessageDigest query. It stays empty until a document has been loaded.
        /// </summary>
        private byte[] messageDigest = ProcessorBase.EmptyBytes;

        /// <summary>
        /// When not empty, SendResponse writes the built response to this path instead of to the
        /// HTTP response.
        /// </summary>
        private string responseToFile = "";

        /// <summary>
        /// Taken from the ambient environment when the object is built. SetHttpContext replaces it,
        /// for the HttpMessage as well.
        /// </summary>
        private HttpWrappers.HttpEnvironment httpEnvironment = HttpWrappers.HttpEnvironment.Current;

        private HttpMessage httpMessage;

        private IErrorEvents errorEvents;

        private RnifMessage message;

        /// <summary>
        /// Passed to httpMessage.Load by ReadRequest, so the NormalizeCRLF setting must be set
        /// before the request is read.
        /// </summary>
        private bool normalizeCrlf;

        /// <summary>
        /// Taken from the ExpectedVersion setting. ParseRequestHeaders accepts only VersionAuto,
        /// Version11 and Version20 and throws on any other value.
        /// </summary>
        private int expectedVersion;

        /// <summary>
        /// When true, SendResponse closes the response after writing it; otherwise it flushes
        /// through the environment. Reset clears it.
        /// </summary>
        private bool closeResponse;

        /// <summary>
        /// e is kept as the error sink only if it implements IErrorEvents. o goes to both the base
        /// component and the RnifMessage. The HttpMessage is bound to the ambient environment at
        /// once, so a handler built outside a request needs SetHttpContext before it can send.
        /// </summary>
        public RosettaNetHandler(object e, object o) : base(o)
        {
            httpMessage = new HttpMessage();
            httpMessage.SetContext(httpEnvironment);
            message = new RnifMessage(o);
            if (e is IErrorEvents)
            {
                errorEvents = (IErrorEvents)e;
            }
        }

        /// <summary>
        /// Like most accessors below, this reads straight from the wrapped RnifMessage; the handler
        /// keeps no copy of these values.
        /// </summary>
        public Core.ObjectList GetServiceHeader()
        {
            return message.GetAttachments();
        }

        public string GetSenderIdentifier()
        {
            return message.GetMessageId();
        }

        public int GetTransactionSequence()
        {
            return message.GetEncryptionType();
        }

        public int GetResponseType()
        {
            return responseType;
        }

        public int GetRnifVersion()
        {
            return rnifVersion;
        }

        public string GetReceiverIdentifier()
        {
            return message.GetSignerIdentity();
        }

        public CertificateHandle GetSenderRole()
        {
            return message.GetRecipientCertificate();
        }

        /// <summary>
        /// The message holds an algorithm identifier, and OidMap turns it into a name. The
        /// SignatureAlgorithm setting returns this same name.
        /// </summary>
        public string GetSignatureAlgorithm()
        {
            return OidMap.ToAlgorithmName(message.GetDigestAlgorithm());
        }

        public CertificateHandle GetReceiverRole()
        {
            return message.GetSigningCertificate();
        }

        public CertificateHandle GetDocumentRole()
        {
            return message.GetSignatureCertificate();
        }

        public string GetGlobalProcessCode()
        {
            return message.GetPreambleId();
        }

        public string GetFromPartnerClassification()
        {
            return message.GetPreambleProcessCode();
        }

        public string GetToPartnerClassification()
        {
            return message.GetPreambleInstance();
        }

        public string GetTransactionCode()
        {
            return message.GetDeliveryId();
        }

        public string GetTransactionId()
        {
            return message.GetSenderIdentifier();
        }

        public string GetExpectedVersionName()
        {
            return message.GetDeliveryProcessCode();
        }

        public string GetContentId()
        {
            return message.GetActionCode();
        }

        public string GetProcessInstanceId()
        {
            return message.GetDeliveryTimestamp();
        }

        public string GetDocumentType()
        {
            return message.GetDeliveryVersion();
        }

        public string GetDocumentVersion()
        {
            return message.GetSenderLocation();
        }

        public string GetMessageDigestValue()
        {
            return message.GetDeliveryTrace();
        }

        public string GetPartnerName()
        {
            return message.GetRecipientLocation();
        }

        public bool IsEncryptionRequired()
        {
            return message.IsDeliveryEnabled();
        }

        public string GetStatusMessage()
        {
            return message.GetServiceLocation();
        }

        public string GetConversationId()
        {
            return message.GetServiceStatus();
        }

        public bool IsSignatureRequired()
        {
            return message.IsServiceAcknowledged();
        }

        public string GetBusinessActivity()
        {
            return message.GetServiceDetail();
        }
        public string GetAction()
        {
            return message.GetServiceReason();
        }

        public string GetComment()
        {
            return message.GetServiceCode();
        }

        public bool IsPrologueIncluded()
        {
            return message.IsServiceRetry();
        }

        public string GetContentType()
        {
            return message.GetServiceChannel();
        }

        public string GetErrorCode()
        {
            return message.GetServiceRoute();
        }

        public string GetTimestamp()
        {
            return message.GetServiceHost();
        }

        public string GetFrom()
        {
            return message.GetServiceMode();
        }

        public bool IsNormalizeCrlf()
        {
            return message.IsServiceSecure();
        }

        public string GetFileName()
        {
            return message.GetServiceAuth();
        }

        public string GetAttachmentName()
        {
            return message.GetServiceCredential();
        }
        public string GetNamespace()
        {
            return message.GetServiceKeyword();
        }

        public string GetSchemaLocation()
        {
            return message.GetServiceLanguage();
        }

        public string GetSoftwareVersion()
        {
            return message.GetServiceRegion();
        }

        public string GetDigestAlgorithm()
        {
            return message.GetServiceZone();
        }

        /// <summary>
        /// Reads from the message, not from the httpStatusCode field that SendResponse puts on the
        /// reply.
        /// </summary>
        public int GetHttpStatusCode()
        {
            return message.GetRnifDocumentVersion();
        }

        public string GetContentHeader()
        {
            return message.GetServiceToken();
        }

        public string GetUserAgent()
        {
            return message.GetServiceSignature();
        }

        public string GetSessionToken()
        {
            return message.GetServiceNonce();
        }

        public string GetPayloadText()
        {
            return message.GetServiceDigest();
        }

        public Core.ObjectList GetResponseEnvelope()
        {
            return message.GetServiceAttachmentList();
        }

        public bool IsResponseRequired()
        {
            return message.IsServiceStored();
        }

        public string GetCorrelationId()
        {
            return message.GetServiceUri();
        }

        public string GetRequestUri()
        {
            return message.GetServiceEndpoint();
        }

        public string GetResponseUri()
        {
            return message.GetServicePort();
        }
        public string GetDispatchQueue()
        {
            return message.GetServiceProtocol();
        }
        public void SetServiceHeader(Core.ObjectList e)
        {
            message.SetServiceAttachments(e);
        }

        public void SetSenderIdentifier(string e)
        {
            message.SetMessageId(e);
        }

        public void SetTransactionSequence(int e)
        {
            message.SetEncryptionType(e);
        }

        /// <summary>
        /// Only 0 (sync) and 1 (async) are accepted; 2 or any negative value throws error 3004 and
        /// leaves the old value.
        /// </summary>
        public void SetResponseType(int e)
        {
            if (e < 0 || e >= ResponseTypeLimit)
            {
                throw new EngineException(3004, "Invalid response type value.");
            }
            responseType = e;
        }

        /// <summary>
        /// Accepts 0 (RNIF 1.1) or 1 (RNIF 2.0) and keeps the handler field and the message in
        /// step. ParseRequestHeaders may later overwrite both from the request.
        /// </summary>
        public void SetRnifVersion(int e)
        {
            if (e < 0 || e >= 2)
            {
                throw new EngineException(3004, "Invalid RNIF version value.");
            }
            rnifVersion = e;
            message.SetRnifVersion(e);
        }

        public void SetSignatureAlgorithm(string e)
        {
            message.SetSignatureAlgorithm(e);
        }

        public void SetSenderRole(CertificateHandle e)
        {
            message.SetRecipientCertificate(e);
        }

        public void SetReceiverRole(CertificateHandle e)
        {
            message.SetSigningKeyCertificate(e);
        }

        public void SetDocumentRole(CertificateHandle e)
        {
            message.ReplaceCertificates(e);
        }

        public void SetGlobalProcessCode(string e)
        {
            message.SetPreambleIdentifier(e);
        }

        public void SetFromPartnerClassification(string e)
        {
            message.SetPreambleProcessCode(e);
        }

        public void SetToPartnerClassification(string e)
        {
            message.SetPreambleVersion(e);
        }

        public void SetTransactionCode(string e)
        {
            message.SetDeliveryIdentifier(e);
        }

        public void SetTransactionId(string e)
        {
            message.SetSenderId(e);
        }

        public void SetContentId(string e)
        {
            message.SetDeliveryProcessCode(e);
        }

        public void SetProcessInstanceId(string e)
        {
            message.SetRoutingId(e);
        }

        public void SetDocumentType(string e)
        {
            message.SetDeliveryTimestamp(e);
        }

        public void SetDocumentVersion(string e)
        {
            message.SetDeliveryVersion(e);
        }

        public void SetMessageDigestValue(string e)
        {
            message.SetSenderLocation(e);
        }

        public void SetPartnerName(string e)
        {
            message.SetDeliveryTrace(e);
        }

        public void SetStatusMessage(string e)
        {
            message.SetRecipientLocation(e);
        }

        public void SetEncryptionRequired(bool e)
        {
            message.SetDeliveryEnabled(e);
        }

        public void SetConversationId(string e)
        {
            message.SetServiceStatus(e);
        }

        public void SetBusinessActivity(string e)
        {
            message.SetServiceLocation(e);
        }

        public void SetSignatureRequired(bool e)
        {
            message.SetServiceAcknowledged(e);
        }

        public void SetAction(string e)
        {
            message.SetServiceDetail(e);
        }

        public void SetComment(string e)
        {
            message.SetServiceReason(e);
        }

        public void SetContentType(string e)
        {
            message.SetServiceCode(e);
        }

        public void SetAllowDifferentContentType(bool e)
        {
            message.SetServiceRetry(e);
        }

        public void SetErrorCode(string e)
        {
            message.SetServiceChannel(e);
        }

        public void SetTimestamp(string e)
        {
            message.SetServiceRoute(e);
        }

        public void SetFrom(string e)
        {
            message.SetServiceHost(e);
        }

        public void SetRecipient(string e)
        {
            message.SetServiceMode(e);
        }

        public void SetNormalizeCrlf(bool e)
        {
            message.SetServiceSecure(e);
        }

        public void SetFileName(string e)
        {
            message.SetServiceAuth(e);
        }

        public void SetAttachmentName(string e)
        {
            message.SetServiceCredential(e);
        }

        public void SetNamespace(string e)
        {
            message.SetServiceKeyword(e);
        }

        public void SetSchemaLocation(string e)
        {
            message.SetServiceLanguage(e);
        }

        public void SetSoftwareVersion(string e)
        {
            message.SetServiceRegion(e);
        }

        public void SetDigestAlgorithm(string e)
        {
            message.SetServiceZone(e);
        }

        /// <summary>
        /// Writes to the message; the httpStatusCode field used by SendResponse is changed only
        /// through the HTTPStatusCode setting.
        /// </summary>
        public void SetHttpStatusCode(int e)
        {
            message.SetDocumentVersion(e);
        }

        public void SetContentHeader(string e)
        {
            message.SetServiceToken(e);
        }

        public void SetUserAgent(string e)
        {
            message.SetServiceSignature(e);
        }

        public void SetSessionToken(string e)
        {
            message.SetServiceNonce(e);
        }

        public void SetPayloadText(string e)
        {
            message.SetServiceDigest(e);
        }

        public void SetResponseEnvelope(Core.ObjectList e)
        {
            message.SetServiceAttachmentList(e);
        }

        public void SetResponseRequired(bool e)
        {
            message.SetServiceStored(e);
        }

        public void SetCorrelationId(string e)
        {
            message.SetServiceUri(e);
        }

        public void SetRequestUri(string e)

        {
            message.SetServiceEndpoint(e);
        }

        public void SetResponseUri(string e)

        {
            message.SetServicePort(e);
        }

        public void SetDispatchQueue(string e)

        {
            message.SetServiceProtocol(e);
        }

        /// <summary>
        /// Sets the raw HTTP body. ReadRequestStream fills it the same way, and ParseRequestHeaders
        /// and LoadRequestDocument need a body to be present.
        /// </summary>
        public void SetPayload(byte[] e)

        {
            httpMessage.SetBodyBytes(e);
        }

        public byte[] GetPayload()
        {
            return httpMessage.GetBodyBytes();
        }

        public void SetHttpEnvelope(Core.ObjectList e)
        {
            httpMessage.SetHeaders(e);
        }

        public Core.ObjectList GetHttpEnvelope()
        {
            return httpMessage.ExportHeaders();
        }

        /// <summary>
        /// Parses header text into a fresh list and replaces the HTTP headers with it.
        /// GetEnvelopeText turns headers back into text with the same HeaderEncoder2, so the two
        /// can be used as a round trip.
        /// </summary>
        public void SetEnvelopeFromText(string e)
        {
            Core.ObjectList headers = new Core.ObjectList();
            HeaderEncoder2.ParseHeaders(headers, e);
            SetHttpEnvelope(headers);
        }

        public string GetEnvelopeText()
        {
            return HeaderEncoder2.BuildHeaders(GetHttpEnvelope());
        }

        /// <summary>
        /// Only an ASP.NET Core HttpContext replaces the environment; null or any other object is
        /// ignored without error. The HttpMessage is rebound as well, so that reading and sending
        /// both use the new context.
        /// </summary>
        public void SetHttpContext(object e)
        {
            if (e != null && e is Microsoft.AspNetCore.Http.HttpContext)
            {
                httpEnvironment = new HttpWrappers.HttpEnvironment((Microsoft.AspNetCore.Http.HttpContext)e);
                httpMessage.SetContext(httpEnvironment);
            }
        }

        /// <summary>
        /// A query returns the current value as a string. A set stores the value and then falls
        /// through to the final empty return. Names not matched here are passed on to the base
        /// component.
        /// </summary>
        protected internal override string ApplyProperty(ConfigItem e)
        {
            if (e.Is("AttachmentOutputPath"))
            {
                if (e.IsQuery())
                {
                    return message.GetOutputFolder();
                }
                message.SetOutputFolder(e.GetValue());
            }
            else
            {
                // Only the query is handled; a set of MessageDigest goes on down the chain and
                // reaches the base component.
                if (e.Is("MessageDigest") && e.IsQuery())
                {
                    return StringUtil.BytesToString(messageDigest);
                }
                else
                {
                    if (e.Is("SignatureAlgorithm"))
                    {
                        if (e.IsQuery())
                        {
                            return GetSignatureAlgorithm();
                        }
                        message.SetDigestAlgorithmName(e.GetValue());
                    }
                    else
                    {
                        // Stored only on the handler, and used only when ReadRequest loads the
                        // request.
                        if (e.Is("NormalizeCRLF"))
                        {
                            if (e.IsQuery())
                            {
                                return normalizeCrlf.ToString() ?? "";
                            }
                            normalizeCrlf = e.GetBool();
                        }
                        else
                        {
                            if (e.Is("ContentIdWithBrackets"))
                            {
                                if (e.IsQuery())
                                {
                                    return message.GetUseAngleBrackets().ToString() ?? "";
                                }
                                message.SetUseAngleBrackets(e.GetBool());
                            }
                            else
                            {
                                if (e.Is("IncludePrologueAndDTD"))
                                {
                                    if (e.IsQuery())
                                    {
                                        return message.IsPreambleValid().ToString() ?? "";
                                    }
                                    message.SetDigestEnabled(e.GetBool());
                                }
                                else
                                {
                                    // Read-only here: a set matches the name but does nothing, and
                                    // ends at the final empty return.
                                    if (e.Is("TransferredHeaders"))
                                    {
                                        if (e.IsQuery())
                                        {
                                            return httpMessage.GetHeaderCollection().ToString();
                                        }
                                    }
                                    else
                                    {
                                        if (e.Is("TransferredData"))
                                        {
                                            if (e.IsQuery())
                                            {
                                                return StringUtil.BytesToString(httpMessage.GetBodyBytes());
                                            }
                                        }
                                        else
                                        {
                                            // Sets the status that SendResponse will send. A query
                                            // returns the stored number, which is 200 until it is
                                            // set.
                                            if (e.Is("HTTPStatusCode"))
                                            {
                                                if (e.IsQuery())
                                                {
                                                    return "" + httpStatusCode;
                                                }
                                                httpStatusCode = e.GetIntValue();
                                            }
                                            else
                                            {
                                                if (e.Is("GlobalProcessCode"))
                                                {
                                                    if (e.IsQuery())
                                                    {
                                                        return message.GetServiceSalt();
                                                    }
                                                    message.SetServiceSalt(e.GetValue());
                                                }
                                                else
                                                {
                                                    if (e.Is("FromPartnerClassificationCode"))
                                                    {
                                                        if (e.IsQuery())
                                                        {
                                                            return message.GetServiceTrace();
                                                        }
                                                        message.SetServiceTrace(e.GetValue());
                                                    }
                                                    else
                                                    {
                                                        if (e.Is("ToPartnerClassificationCode"))
                                                        {
                                                            if (e.IsQuery())
                                                            {
                                                                return message.GetServiceMessageId();
                                                            }
                                                            message.SetServiceSender(e.GetValue());
                                                        }
                                                        else
                                                        {
                                                            if (e.Is("TransactionCode"))
                                                            {
                                                                if (e.IsQuery())
                                                                {
                                                                    return message.GetServiceTimestamp();
                                                                }
                                                                message.SetServiceReceiver(e.GetValue());
                                                            }
                                                            else
                                                            {
                                                                if (e.Is("TransactionId"))
                                                                {
                                                                    if (e.IsQuery())
                                                                    {
                                                                        return message.GetServiceVersion();
                                                                    }
                                                                    message.SetServiceRequest(e.GetValue());
                                                                }
                                                                else
                                                                {
                                                                    // Any integer is stored. Values other than 0, 1 or 2
                                                                    // fail only later, inside ParseRequestHeaders.
                                                                    if (e.Is("ExpectedVersion"))
                                                                    {
                                                                        if (e.IsQuery())
                                                                        {
                                                                            return "" + expectedVersion;
                                                                        }
                                                                        expectedVersion = e.GetIntValue();
                                                                    }
                                                                    else
                                                                    {
                                                                        if (e.Is("AllowDifferentContentType"))
                                                                        {
                                                                            if (e.IsQuery())
                                                                            {
                                                                                return message.IsStrictMime().ToString() ?? "";
                                                                            }
                                                                            message.SetStrictMime(e.GetBool());
                                                                        }
                                                                        else
                                                                        {
                                                                            if (e.Is("RequireEncryption"))
                                                                            {
                                                                                if (e.IsQuery())
                                                                                {
                                                                                    return message.GetEncryptionExpected().ToString() ?? "";
                                                                                }
                                                                                message.SetEncryptionExpected(e.GetBool());
                                                                            }
                                                                            else
                                                                            {
                                                                                if (e.Is("RequireSignature"))
                                                                                {
                                                                                    if (e.IsQuery())
                                                                                    {
                                                                                        return message.GetSignatureExpected().ToString() ?? "";
                                                                                    }
                                                                                    message.SetSignatureExpected(e.GetBool());
                                                                                }
                                                                                else
                                                                                {
                                                                                    // GetRawValue is stored as given. An empty value
                                                                                    // sends the next response over HTTP.
                                                                                    if (e.Is("responseToFile"))
                                                                                    {
                                                                                        if (e.IsQuery())
                                                                                        {
                                                                                            return responseToFile ?? "";
                                                                                        }
                                                                                        responseToFile = e.GetRawValue();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Query only; a set returns an empty string and
                                                                                        // stores nothing.
                                                                                        if (e.Is("ParsedServiceHeader"))
                                                                                        {
                                                                                            if (e.IsQuery())
                                                                                            {
                                                                                                return message.GetPayloadContentType() ?? "";
                                                                                            }
                                                                                            return "";
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The index comes from the config item. A null entry
                                                                                            // returns an empty string, and a set of this name
                                                                                            // goes to the base component.
                                                                                            if (e.Is("AttachmentFilename") && e.IsQuery())
                                                                                            {
                                                                                                MimeAttachment3 attachment = (MimeAttachment3)message.GetAttachments().Get(e.GetIndex());
                                                                                                if (attachment != null)
                                                                                                {
                                                                                                    return attachment.GetBaseFilePath();
                                                                                                }
                                                                                                return "";
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                return base.ApplyProperty(e);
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
        /// Reads the stream in 4096-byte chunks until Read returns 0 and appends each chunk, so a
        /// stream of any length ends up as one payload. An empty stream gives an empty payload.
        /// IOException is wrapped as engine error 751.
        /// </summary>
        public void ReadRequestStream(Core.StreamHelper e)
        {
            try
            {
                ByteBuffer buffer = new ByteBuffer();
                byte[] chunk = new byte[4096];
                int count = 0;
                while ((count = e.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.Append(chunk, 0, count);
                }
                SetPayload(buffer.ToArray());
            }
            catch (IOException ex)
            {
                throw new EngineException(751, EngineException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Requires a loaded body and clears earlier parse state first. The input folder comes from
        /// the HTTP working directory.
        /// </summary>
        public void ParseRequestHeaders()
        {
            if (!httpMessage.HasBody())
            {
                throw new EngineException(3001, "Must read HTTP request first.");
            }
            message.ResetMessage();
            message.SetInputFolder(httpMessage.GetWorkingDirectory());
            HeaderCollection headers = httpMessage.GetHeaderCollection();
            // With auto detection, x-RN-Version picks the version: "RosettaNet/V01.01" gives 0 and
            // "RosettaNet/V02.00" gives 1. If the header is missing, a Content-type that contains
            // application/x-rosettanet-agent in any case, for example
            // "Application/X-RosettaNet-Agent; charset=utf-8", gives 1.1. Otherwise error 3003 is
            // thrown.
            if (expectedVersion == VersionAuto)
            {
                string version = headers.GetFirstValue("x-RN-Version");
                if (version == null || version.Equals(""))
                {
                    bool missing = true;
                    string contentType = headers.GetFirstValue("Content-type");
                    if (contentType != null && contentType.Length > 0)
                    {
                        contentType = contentType.ToLower(CultureInfo.InvariantCulture);
                        if (contentType.IndexOf("application/x-rosettanet-agent", StringComparison.Ordinal) >= 0)
                        {
                            rnifVersion = 0;
                            missing = false;
                        }
                    }
                    if (missing)
                    {
                        throw new EngineException(3003, "Missing x-RN-Version header in HTTP request.");
                    }
                }
                else
                {
                    if (version.Equals("RosettaNet/V01.01"))
                    {
                        rnifVersion = 0;
                    }
                    else
                    {
                        if (version.Equals("RosettaNet/V02.00"))
                        {
                            rnifVersion = 1;
                        }
                        else
                        {
                            throw new EngineException(3004, "Unknown x-RN-Version header value.");
                        }
                    }
                }
            }
            else
            {
                if (expectedVersion == Version11)
                {
                    rnifVersion = 0;
                }
                else
                {
                    if (expectedVersion == Version20)
                    {
                        rnifVersion = 1;
                    }
                    else
                    {
                        throw new EngineException(3004, "Unknown ExpectedVersion config value.");
                    }
                }
            }
            message.SetRnifVersion(rnifVersion);
            // Only RNIF 2.0 needs x-RN-Response-Type. It must be exactly "sync" or "async", which
            // give 0 or 1; a missing header throws 3003 and any other value throws 3004.
            if (rnifVersion == 1)
            {
                string type = headers.GetFirstValue("x-RN-Response-Type");
                if (type == null || type.Equals(""))
                {
                    throw new EngineException(3003, "Missing x-RN-Response-Type header in HTTP request.");
                }
                if (type.Equals("sync"))
                {
                    responseType = ResponseTypeSync;
                }
                else
                {
                    if (type.Equals("async"))
                    {
                        responseType = ResponseTypeAsync;
                    }
                    else
                    {
                        throw new EngineException(3004, "Unknown x-RN-Response-Type header value.");
                    }
                }
            }
            // The header text and raw body are given to the message before ParseResponse, which
            // needs both.
            message.SetHttpBodyText(httpMessage.GetHeaderCollection().ToString());
            message.SetRawPayload(httpMessage.GetBodyBytes());
            message.ParseResponse(true);
        }

        /// <summary>
        /// Needs the body, so it must run after the request has been read. The default text
        /// encoding is set before ParseMessage, and the signed content is captured afterwards for
        /// the MessageDigest query.
        /// </summary>
        public void LoadRequestDocument()
        {
            if (!httpMessage.HasBody())
            {
                throw new EngineException(3001, "Must read HTTP request first.");
            }
            message.GetMimeSettings().SetEncoding(TextEncoding.GetDefault());
            message.ParseMessage();
            messageDigest = message.GetSignedContent();
        }

        /// <summary>
        /// The body is loaded with the current normalizeCrlf value and then parsed at once, so
        /// header errors show up here.
        /// </summary>
        public void ReadRequest()
        {
            httpMessage.Load(normalizeCrlf);
            ParseRequestHeaders();
        }

        /// <summary>
        /// Returns the first value of the named header in the loaded request.
        /// </summary>
        public string GetHeader(string e)
        {
            return httpMessage.GetHeaderCollection().GetFirstValue(e);
        }

        /// <summary>
        /// Clears the message state and the response settings. The rnifVersion, responseType,
        /// httpStatusCode and messageDigest fields keep their values.
        /// </summary>
        public void Reset()
        {
            message.ResetMessage();
            responseToFile = "";
            closeResponse = false;
        }

        /// <summary>
        /// Throws for RNIF 1.1 (rnifVersion 0). The message is built first, because both the file
        /// and the HTTP paths send its header text and raw payload.
        /// </summary>
        public void SendResponse()
        {
            if (rnifVersion == 0)
            {
                throw new EngineException(ErrorNotImplemented, "This method is unavailable for version 1.1.");
            }
            message.BuildMessage();
            if (!StringUtil.IsNullOrEmpty(responseToFile))
            {
                Hl7Utilities.WriteHttpContent(message.GetHttpBodyText(), message.GetRawPayload(), responseToFile);
                return;
            }
            else
            {
                // Without an environment there is nowhere to write, so error 721 is thrown. That
                // can happen only if the ambient environment was null and SetHttpContext was never
                // given a usable context.
                HttpWrappers.HttpEnvironment environment = httpEnvironment;
                string error;
                if (environment == null)
                {
                    error = "There is no HTTP environment in which to send a response.";
                    throw new EngineException(721, error);
                }
                else
                {
                    HttpWrappers.HttpResponse response = environment.Response;
                    response.StatusCode = httpStatusCode;
                    HeaderEncoder2 encoder = new HeaderEncoder2();
                    encoder.SetText(message.GetHttpBodyText());
                    encoder.Parse();
                    byte[] body;
                    // The built header text is split into name and value pairs and added one by
                    // one. Content-Length is then worked out from the payload, for example "512"
                    // for a 512-byte body.
                    for (int i = 0; i < encoder.GetCount(); i++)
                    {
                        response.AddHeader(encoder.GetName(i), encoder.GetValue(i));
                    }
                    body = message.GetRawPayload();
                    response.AddHeader("Content-Length", "" + body.Length);
                    response.WriteBytes(body);
                    response.Flush();
                    // After the body is written and flushed, the response is either closed or
                    // pushed out through the environment's flusher, depending on closeResponse.
                    if (closeResponse)
                    {
                        response.Close();
                    }
                    else
                    {
                        environment.Flusher.Flush();
                    }
                }
            }
        }

        public void Abort()
        {
            throw new EngineException(ErrorNotImplemented, "Not yet implemented.");
        }

        /// <summary>
        /// Passes errors on to the sink given to the constructor. If no sink was given, the error
        /// is dropped.
        /// </summary>
        public override void ReportError(int e, string o)
        {
            if (errorEvents != null)
            {
                errorEvents.FireError(e, o);
            }
        }

    }

}
