/*
 * Sends AS2 messages over HTTP or into a file and verifies the MDN receipts that answer them, from
 * the HTTP reply, a later incoming request or a saved file. BuildTransmission turns OutgoingFile,
 * attachments or a certificate-exchange document into a body with headers and pipes it through
 * SmimeSession; SendTransmission posts it and hands the reply to CheckReceipt. The MessageId,
 * MicDigest, micAlgorithm and MDN settings recorded when sending are what the receipt checks
 * compare against, so an asynchronous receipt needs them restored first. RestartVerifyMdn keeps a
 * request on disk under an ETag and resends only the missing range.
 */
using System;
using System.Globalization;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Every transmission and receipt check reads and overwrites the same instance fields, such as
	/// MessageId, MicDigest and ReceivedMdn. A receipt must therefore be checked on the instance
	/// whose state matches the message it answers, or that state must be restored first.
	/// </summary>
	internal class As2Sender : SenderBase, ISignatureVerifier, IRecordEvents, IBasicEvents
	{
		/// <summary>
		/// Only these two values pass SetCompressionFormat, and BuildTransmission compresses only
		/// when the format equals CompressionGzip.
		/// </summary>
		public const int CompressionNone = 0;
		public const int CompressionGzip = 1;
		/// <summary>
		/// sendMode holds one of these. The CEM values make BuildTransmission send a
		/// certificate-exchange body instead of OutgoingFile, and every path that sets them puts
		/// SendModeNormal back in a finally block.
		/// </summary>
		public const int SendModeNormal = 0;
		public const int SendModeCemRequest = 1;
		public const int SendModeCemResponse = 2;
		/// <summary>
		/// When receiptSignerCertType or sslAcceptServerCertType equals CertTypeExplicit, the
		/// matching accessors use the separately held certificate instead of PartnerCert or the
		/// base accept-server certificate.
		/// </summary>
		private const int CertTypeDefault = 0;
		private const int CertTypeExplicit = 1;
		private const int HeaderModeInline = 0;
		private const int HeaderModeSeparate = 1;
		private const int TransferNone = 0;
		private const int TransferRequest = 1;
		private const int TransferResponse = 2;
		/// <summary>
		/// With these options DetectHashAlgorithm finds "sha-256" before "sha1", so sha-256 becomes
		/// the default signature algorithm.
		/// </summary>
		private const string DefaultMdnOptions = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256, sha1";
		public const string ProtocolVersion = "1.2";
		/// <summary>
		/// Text bytes of the MIC of the sent content, which CheckMdn compares against
		/// Received-Content-MIC. BuildTransmission clears it, and it is refilled in one of three
		/// ways: from Security after the body has been read out, from the base64 digest in the
		/// unsecured base64 path, or through SetOriginalMic.
		/// </summary>
		protected internal byte[] MicDigest;
		/// <summary>
		/// Stays null until a reply is posted, an MDN is handed to SetReceivedMdn or an MDN file is
		/// loaded; until then GetReceivedMdn falls back to DefaultMdnMessage.
		/// </summary>
		protected internal MdnMessage ReceivedMdn;
		/// <summary>
		/// When true, request headers are logged to a ".headers" file and the ".req" log holds only
		/// the body.
		/// </summary>
		private bool logHeadersToSeparateFile;
		protected internal LogFileTarget logger;
		public int CompressionFormat;
		/// <summary>
		/// Used to verify signed receipts. CheckReceipt overwrites it with the certificate the
		/// decoder verified with, so after a signed receipt it holds that certificate or null.
		/// </summary>
		public CertificateHandle PartnerCert;
		private CertificateHandle receiptSignerCert;
		private int receiptSignerCertType;
		/// <summary>
		/// When true, message ids used as file names (EncodedMessageId and the async MDN info file
		/// name) are replaced by ComputeSha1Id of the id.
		/// </summary>
		private bool hashLogNames;
		/// <summary>
		/// True only after SetMessageId received an id without a leading "@"; generated ids leave
		/// it false.
		/// </summary>
		protected internal bool UserSetMessageId;
		private bool binarySignature;
		/// <summary>
		/// Selects encoding code 2 instead of 4 for multipart parts. It also routes an unsigned,
		/// unencrypted, uncompressed send through the MIME builder with a digest.
		/// </summary>
		protected internal bool applyB64Encoding;
		private bool acceptAnySignerCert;
		private int sslAcceptServerCertType;
		/// <summary>
		/// Reused for every attachment body: BuildAttachmentsBody fills its parts, builds, and
		/// clears the parts again in a finally block.
		/// </summary>
		private RequestContextBase mimeBuilder;
		protected internal SmimeSession Security;
		/// <summary>
		/// Set by BufferContent when encodeToTempDir is used. The caller that consumed the stream
		/// deletes the file and sets this back to null.
		/// </summary>
		private Core.FilePath tempFile;
		/// <summary>
		/// Byte count from the last BufferContent call, used for Content-Length when PostToFile
		/// writes request headers.
		/// </summary>
		private long contentLength;
		private int sendMode;
		/// <summary>
		/// When false, CheckMdn turns any "processed/warning" disposition except duplicate-document
		/// into an error.
		/// </summary>
		private bool allowMdnWarnings;
		private bool normalizeMic;
		private bool acceptAnyHashAlgorithm;
		private ITransferEvents transferEvents;
		/// <summary>
		/// MIC algorithm code shared by SetOriginalMic, GetOriginalMic, SetMicAlgorithm and
		/// CheckMdn: 0 none, 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512.
		/// </summary>
		private int micAlgorithm;
		private const int LogContentOriginal = 0;
		private const int LogContentUploaded = 1;
		private const int LogContentReceived = 2;
		/// <summary>
		/// OnReceivedData and OnSentData fill these buffers. SendTransmission creates SentData for
		/// every send but ReceivedData only for InSitu runs, and WriteInSituFile reads both.
		/// </summary>
		protected internal ByteBuffer ReceivedData;
		protected internal ByteBuffer SentData;
		/// <summary>
		/// The InSitu test for the current exchange. A non-null value turns on the InSitu file
		/// writing in BuildTransmission, SendTransmission and CheckReceipt.
		/// </summary>
		protected SpecDefinition CurrentInSitu;
		protected InSituInfo InSituSettings;
		/// <summary>
		/// True only while CheckReceipt runs for an asynchronous receipt; WriteInSituFile uses it
		/// to choose which MDN bytes to copy.
		/// </summary>
		private bool verifyingAsyncMdn;
		public MimePart2 OutgoingFile = new MimePart2();
		/// <summary>
		/// Holds the request id and certificate details for CEM sends. GetCemDetails exposes its
		/// list, and both CEM send methods validate every entry in it.
		/// </summary>
		private CertificateExchangeDocument certExchange = new CertificateExchangeDocument();
		/// <summary>
		/// ApplyPartnerProfiles does nothing until both the self and the partner profile strings
		/// are set.
		/// </summary>
		private string selfProfile = "";
		private string partnerProfile = "";
		protected internal bool ShowHeaders = true;
		/// <summary>
		/// The AS2 identities sent in the AS2-From and AS2-To headers. BuildTransmission requires
		/// both unless the matching header name is blank.
		/// </summary>
		public string As2From = "";
		public string As2To = "";
		public string As2Version = ProtocolVersion;
		public string MdnTo = "";
		public string MdnOptions = DefaultMdnOptions;
		public string ReceiptDeliveryOption = "";
		public string ContentTypeHeader = "";
		protected internal MdnMessage DefaultMdnMessage = new MdnMessage();
		private string logOptions = AllLogOptions;
		public string SignatureAlgorithm = "";
		public string AsyncMdnInfoDirectory = "";
		public string RestartDirectory = "";
		/// <summary>
		/// Any entry makes BuildTransmission wrap the main content into a multipart/related body,
		/// with each attachment as a further part.
		/// </summary>
		private Core.ObjectList attachments = new Core.ObjectList();
		/// <summary>
		/// The MessageId used by the previous build. A build that finds the same id again replaces
		/// the id's local part, so a resend never reuses an id.
		/// </summary>
		private string lastMessageId = "";
		/// <summary>
		/// File-name form of a message id. It is filled by TryAddTransactionId, the async MDN
		/// lookups and BuildTransmission, and it can also be read or set through the
		/// EncodedMessageId property.
		/// </summary>
		public string EncodedMessageId = "";
		public string MessageId = "";
		/// <summary>
		/// When true, TryAddTransactionId writes EncodedMessageId inside braces.
		/// </summary>
		private bool quoteEncodedMessageId = true;
		/// <summary>
		/// Parallel lists: the value at index i in customHeaderValues belongs to the name at index
		/// i in customHeaderNames.
		/// </summary>
		private Core.ObjectList customHeaderNames = new Core.ObjectList();
		private Core.ObjectList customHeaderValues = new Core.ObjectList();
		public string Subject = "";
		protected internal string DebugInfo = "";
		/// <summary>
		/// Setting As2ToHeaderName to "" drops the AS2 header block from BuildMessageHeaders and
		/// lifts the AS2To requirement in BuildTransmission. An empty As2FromHeaderName lifts the
		/// AS2From requirement.
		/// </summary>
		protected internal string As2FromHeaderName = "AS2-From";
		protected internal string As2ToHeaderName = "AS2-To";
		protected internal string As2VersionHeaderName = "AS2-Version";
		protected internal string EdiintFeaturesHeaderName = "EDIINT-Features";
		protected internal string EdiintFeatures = "CEM, multiple-attachments, AS2-Reliability";
		/// <summary>
		/// Holds the 16 names written by InitStandardHeaders. Custom headers with any of these
		/// names are skipped by the generic loop in BuildMessageHeaders.
		/// </summary>
		private string[] protectedHeaders = new string[16];
		/// <summary>
		/// Headers for the HTTP request. BuildTransmission rebuilds them, and RestartVerifyMdn
		/// replaces them with the range and ETag headers.
		/// </summary>
		protected internal string OutgoingHeaders = "";
		/// <summary>
		/// Key of the stored restart files; an empty value means RestartVerifyMdn must build and
		/// store a new request.
		/// </summary>
		private string restartETag = "";
		/// <summary>
		/// When empty, buffered content stays in memory; otherwise BufferContent spools it to a
		/// temporary file in this directory.
		/// </summary>
		private string encodeToTempDir = "";
		private bool sendContentTransferEncoding = true;
		/// <summary>
		/// When true, PostToFile writes the full HTTP request header lines before the body. When
		/// false it writes only the body and saves the header text in messageHeaders.
		/// </summary>
		private bool includeHeaders = true;
		private string messageHeaders = "";
		private string customData = "";
		private bool useQuotesInHeaders = true;
		private string requiredSignatureAlgorithms = "";
		/// <summary>
		/// Before each build, these three values are passed to Security as its hash name, key
		/// identifier and recipient key.
		/// </summary>
		private string rsaHashAlgorithm = "sha256";
		private string mgf1HashAlgorithm = "";
		private string oaepParams = "";

		/// <summary>
		/// Each new sender starts with a random message id, the standard protected header list and
		/// the "%Timestamp%-sent" log file name template. transferEvents stays null unless owner
		/// implements ITransferEvents, and in that case the event overrides below forward nothing.
		/// </summary>
		public As2Sender(object owner, object context)
			: base(owner, context)
		{
			if (owner is ITransferEvents)
			{
				transferEvents = (ITransferEvents)owner;
			}
			logger = new LogFileTarget(this);
			mimeBuilder = new RequestContextBase(null, context);
			Security = new SmimeSession(context);
			SetDefaultMessageId();
			InitStandardHeaders();
			SetHttpVersion(DefaultHttpVersion);
			SetUserAgent("EDI AS2Sender Component - www.vendor.example");
			SetInBufferSize(DefaultBufferSize);
			logger.SetFileNameTemplate("%Timestamp%-sent");
		}

		/// <summary>
		/// Fills all 16 slots of protectedHeaders from the current header-name fields, so renaming
		/// one of those fields later is not reflected until this runs again. Adding a name needs a
		/// larger array, or the last assignment throws IndexOutOfRangeException.
		/// </summary>
		internal protected virtual void InitStandardHeaders()
		{
			int index = 0;
			protectedHeaders[index++] = "Accept";
			protectedHeaders[index++] = "From";
			protectedHeaders[index++] = "Referer";
			protectedHeaders[index++] = "Pragma";
			protectedHeaders[index++] = "Date";
			protectedHeaders[index++] = As2ToHeaderName;
			protectedHeaders[index++] = As2FromHeaderName;
			protectedHeaders[index++] = As2VersionHeaderName;
			protectedHeaders[index++] = EdiintFeaturesHeaderName;
			protectedHeaders[index++] = "Subject";
			protectedHeaders[index++] = "Message-Id";
			protectedHeaders[index++] = "Disposition-Notification-To";
			protectedHeaders[index++] = "Disposition-Notification-Options";
			protectedHeaders[index++] = "Receipt-Delivery-Option";
			protectedHeaders[index++] = "Host";
			protectedHeaders[index++] = "Content-Length";
		}

		/// <summary>
		/// Returns the message settings to their starting values and draws a new random message id.
		/// The attachment list, PartnerCert, the log options and flags set through ApplyProperty,
		/// such as hashLogNames, keep their values.
		/// </summary>
		public override void Reset()
		{
			ClearRequestState();
			CurrentInSitu = null;
			MicDigest = null;
			OutgoingFile = new MimePart2();
			As2From = "";
			As2To = "";
			As2Version = ProtocolVersion;
			MdnTo = "";
			MdnOptions = DefaultMdnOptions;
			ReceiptDeliveryOption = "";
			CompressionFormat = 0;
			ReceivedMdn = null;
			lastMessageId = "";
			SignatureAlgorithm = "";
			MessageId = "";
			UserSetMessageId = false;
			Subject = "";
			restartETag = "";
			encodeToTempDir = "";
			SetAttachedFile(null);
			selfProfile = "";
			partnerProfile = "";
			customHeaderNames = new Core.ObjectList();
			customHeaderValues = new Core.ObjectList();
			// Clears the builder's own state; its parts are already cleared after each attachment
			// build.
			mimeBuilder.Reset();
			sendContentTransferEncoding = false;
			includeHeaders = true;
			messageHeaders = "";
			// MessageId was blanked above, so a fresh id is needed before the next send.
			SetDefaultMessageId();
			logger.SetFileNameTemplate("%Timestamp%-sent");
			Security.Reset();
		}

		public string GetAs2From()
		{
			return As2From;
		}

		public void SetAs2From(string value)
		{
			As2From = value;
		}

		public string GetAs2To()
		{
			return As2To;
		}

		public void SetAs2To(string value)
		{
			As2To = value;
		}

		public string GetAs2Version()
		{
			return As2Version;
		}

		public void SetAs2Version(string value)
		{
			As2Version = value;
		}

		public int GetCompressionFormat()
		{
			return CompressionFormat;
		}

		/// <summary>
		/// Any value other than CompressionNone or CompressionGzip throws and leaves the current
		/// format unchanged.
		/// </summary>
		public void SetCompressionFormat(int value)
		{
			if ((value != CompressionNone) && (value != CompressionGzip))
			{
				throw new EngineException(511,
					"Unsupported compression format.");
			}
			CompressionFormat = value;
		}

		public MimePart2 GetOutgoingFile()
		{
			return OutgoingFile;
		}

		public void SetOutgoingFile(MimePart2 value)
		{
			OutgoingFile = value;
		}

		public string GetEncryptionAlgorithm()
		{
			return Security.GetCipherName();
		}

		public void SetEncryptionAlgorithm(string value)
		{
			Security.SetCipherName(value);
		}

		/// <summary>
		/// Returns the logger's current log file path, not the log's content.
		/// </summary>
		public string GetLogContent()
		{
			return logger.GetLogFilePath();
		}

		/// <summary>
		/// Returns the resolved log directory, not a file name.
		/// </summary>
		public string GetLogFileName()
		{
			return logger.GetResolvedDirectory();
		}

		public void SetLogPath(string value)
		{
			logger.SetDirectoryTemplate(value);
		}

		public string GetLogOptions()
		{
			return logOptions;
		}

		public void SetLogOptions(string value)
		{
			logOptions = value;
		}

		/// <summary>
		/// Plain substring tests on logOptions: "all" anywhere enables every tag, and otherwise the
		/// tag text must occur. For logOptions "status,mdn", StatusLogTag is enabled and
		/// RequestLogTag is not. The search is case-sensitive, which is why ApplyProperty
		/// lowercases LogOptions.
		/// </summary>
		protected internal bool IsLogEnabled(string option)
		{
			return logOptions.IndexOf(AllLogOptions, StringComparison.Ordinal) != -1 ||
				(logOptions.IndexOf(option, StringComparison.Ordinal) != -1);
		}

		public string GetAsyncMdnInfoDirectory()
		{
			return AsyncMdnInfoDirectory;
		}

		/// <summary>
		/// The field is cleared first, so an empty argument disables async MDN info files and a
		/// failure leaves it empty. On success the stored path is absolute, ends in the separator,
		/// and the directory exists; any error is rethrown with code 614.
		/// </summary>
		public void SetAsyncMdnInfoDirectory(string directory)
		{
			AsyncMdnInfoDirectory = "";
			if (directory.Equals(""))
			{
				return;
			}
			try
			{
				AsyncMdnInfoDirectory = new Core.FilePath(directory).GetAbsolutePath();
				if (!AsyncMdnInfoDirectory.EndsWith(Core.FilePath.SeparatorChar.ToString(), StringComparison.Ordinal))
				{
					AsyncMdnInfoDirectory += Core.FilePath.SeparatorChar.ToString();
				}
				if (!new Core.FilePath(AsyncMdnInfoDirectory).Exists())
				{
					new Core.FilePath(AsyncMdnInfoDirectory).MakeDirectories();
				}
			}
			catch (Exception ex)
			{
				throw new EngineException(614,
					EngineException.GetMessage(ex));
			}
		}

		public string GetReceiptDeliveryOption()
		{
			return ReceiptDeliveryOption;
		}

		public void SetReceiptDeliveryOption(string value)
		{
			ReceiptDeliveryOption = value;
		}

		public string GetMdnOptions()
		{
			return MdnOptions;
		}

		/// <summary>
		/// Expands a bare hash name, matched case-insensitively, into a full options string that
		/// asks for a pkcs7-signed receipt with that single micalg. For example, "SHA-256" becomes
		/// "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional,
		/// sha-256". Any other text, including "sha256" without the dash, is stored unchanged, and
		/// an empty value means CheckReceipt expects no signed receipt.
		/// </summary>
		public void SetMdnOptions(string value)
		{
			if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha1") ||
				value.ToLower(CultureInfo.InvariantCulture).Equals("sha-1"))
			{
				value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1";
			}
			else if (value.ToLower(CultureInfo.InvariantCulture).Equals("md5"))
			{
				value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, md5";
			}
			else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-256"))
			{
				value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256";
			}
			else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-384"))
			{
				value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-384";
			}
			else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-512"))
			{
				value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-512";
			}
			else if (value.ToLower(CultureInfo.InvariantCulture).Equals("sha-224"))
			{
				value = "signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-224";
			}
			MdnOptions = value;
		}

		public string GetMdnTo()
		{
			return MdnTo;
		}

		public void SetMdnTo(string value)
		{
			MdnTo = value;
		}

		public virtual string GetMessageId()
		{
			return MessageId;
		}

		public void SetMessageId(string value)
		{
			// If empty, use random message id.
			UserSetMessageId = false;
			if (value.Equals(""))
			{
				ResetMessageId();
				return;
			}
			if (value.StartsWith("@", StringComparison.Ordinal))
			{
				value = StringUtil.Substring(value, 1);
				char[] invalidChars = new[] { '"', '(', ')', '<', '>', '[', ']', ':', ';', '@', ',', '.', ' ', '\t', '\r', '\n' };
				for (int i = 0; i < invalidChars.Length; i++)
				{
					value = value.Replace(invalidChars[i], '_');
				}
				MessageId = "x@" + value;
				ResetMessageId();
			}
			else
			{
				MessageId = value;
				UserSetMessageId = true;
			}
		}

		/// <summary>
		/// Each CRLF-separated token must end with ", " and a known algorithm name, matched
		/// case-sensitively; the text before it becomes MicDigest and the name sets micAlgorithm.
		/// For example, "abc=, sha-256" gives MicDigest bytes of "abc=" and micAlgorithm 4. With
		/// several tokens the last one wins, and an unknown suffix throws 524.
		/// </summary>
		public void SetOriginalMic(string value)
		{
			// An empty value clears MicDigest but leaves micAlgorithm as it was.
			if (value.Equals(""))
			{
				MicDigest = null;
				return;
			}
			// The tokens are split on CrLf, the same line terminator used elsewhere in this class.
			EdiPathStep tokens = new EdiPathStep(value, CrLf);
			while (tokens.HasMoreTokens())
			{
				string token = tokens.NextToken();
				if (token.EndsWith(", sha1", StringComparison.Ordinal))
				{
					micAlgorithm = 1;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha1", StringComparison.Ordinal)));
				}
				else if (token.EndsWith(", sha-1", StringComparison.Ordinal))
				{
					micAlgorithm = 1;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-1", StringComparison.Ordinal)));
				}
				else if (token.EndsWith(", md5", StringComparison.Ordinal))
				{
					micAlgorithm = 2;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", md5", StringComparison.Ordinal)));
				}
				else if (token.EndsWith(", sha-256", StringComparison.Ordinal))
				{
					micAlgorithm = 4;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-256", StringComparison.Ordinal)));
				}
				else if (token.EndsWith(", sha-384", StringComparison.Ordinal))
				{
					micAlgorithm = 5;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-384", StringComparison.Ordinal)));
				}
				else if (token.EndsWith(", sha-512", StringComparison.Ordinal))
				{
					micAlgorithm = 6;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-512", StringComparison.Ordinal)));
				}
				else if (token.EndsWith(", sha-224", StringComparison.Ordinal))
				{
					micAlgorithm = 3;
					MicDigest = StringUtil.GetBytes(StringUtil.Substring(token, 0, token.ToLower(CultureInfo.InvariantCulture).IndexOf(", sha-224", StringComparison.Ordinal)));
				}
				else
				{
					string message = "Unrecognized or absent hashing algorithm name in MIC value " + token;
					throw new EngineException(524, message);
				}
			}
		}

		/// <summary>
		/// Rebuilds the form that SetOriginalMic reads, e.g. "abc=, sha-256" followed by CRLF. With
		/// no MicDigest the result is "", and with micAlgorithm 0 only the digest text is returned,
		/// with no suffix or line break.
		/// </summary>
		public string GetOriginalMic()
		{
			string result = "";
			if (MicDigest != null)
			{
				result += StringUtil.GetString(MicDigest);
				if (micAlgorithm == 2)
				{
					result += ", md5\r\n";
				}
				else if (micAlgorithm == 1)
				{
					result += ", sha1\r\n";
				}
				else if (micAlgorithm == 4)
				{
					result += ", sha-256\r\n";
				}
				else if (micAlgorithm == 5)
				{
					result += ", sha-384\r\n";
				}
				else if (micAlgorithm == 6)
				{
					result += ", sha-512\r\n";
				}
				else if (micAlgorithm == 3)
				{
					result += ", sha-224\r\n";
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a certificate, not a type: receiptSignerCert when the receipt signer type is
		/// explicit, otherwise PartnerCert.
		/// </summary>
		public CertificateHandle GetSigningCertType()
		{
			if (receiptSignerCertType == CertTypeExplicit)
			{
				return receiptSignerCert;
			}
			return PartnerCert;
		}

		/// <summary>
		/// Writes to the same slot that GetSigningCertType reads, so where the certificate lands
		/// depends on receiptSignerCertType at the time of the call.
		/// </summary>
		public void SetSigningCert(CertificateHandle cert)
		{
			if (receiptSignerCertType == CertTypeExplicit)
			{
				receiptSignerCert = cert;
				return;
			}
			PartnerCert = cert;
		}

		/// <summary>
		/// Sets the certificate accepted for the SSL server: explicitServerCert when
		/// sslAcceptServerCertType is explicit, otherwise the base accept-server certificate.
		/// ApplyPartnerProfiles passes the partner's SSL certificate here.
		/// </summary>
		public void SetEncryptionCert(CertificateHandle cert)
		{
			if (sslAcceptServerCertType == CertTypeExplicit)
			{
				explicitServerCert = cert;
				return;
			}
			SetSslAcceptServerCert(cert);
		}

		public CertificateHandle GetEncryptionCert()
		{
			if (sslAcceptServerCertType == CertTypeExplicit)
			{
				return explicitServerCert;
			}
			return GetSslAcceptServerCert();
		}

		public MdnMessage GetReceivedMdn()
		{
			if (ReceivedMdn != null)
			{
				return ReceivedMdn;
			}
			return DefaultMdnMessage;
		}

		/// <summary>
		/// The MDN comes from the partner, so its AS2-From header becomes As2To and its AS2-To
		/// becomes As2From. MessageId is replaced by the MDN's original message id, so the receipt
		/// checks and the async info lookup work on the message the MDN answers.
		/// </summary>
		public void SetReceivedMdn(MdnMessage mdn)
		{
			ReceivedMdn = mdn;
			try
			{
				Core.ObjectList headers = new Core.ObjectList();
				HeaderEncoder2.ParseHeaders(headers, ReceivedMdn.GetContentType());

				As2To = UnquoteHeaderValue(SecureMailMessage.FindHeaderValue(headers, As2FromHeaderName));
				As2From = UnquoteHeaderValue(SecureMailMessage.FindHeaderValue(headers, As2ToHeaderName));
				// The InSitu lookup runs only when an InSitu id is configured, and it uses the
				// As2To and As2From just swapped in.
				if ((InSituMyId != null) && (InSituMyId.Length > 0))
				{
					InitInSitu();
				}
				MessageId = ReceivedMdn.GetOriginalMessageId();
				if (hashLogNames)
				{
					EncodedMessageId = ComputeSha1Id(MessageId);
				}
			}
			catch (Exception ex)
			{
				// Parse failures are logged to the status, error and mdn logs as enabled, creating
				// the log file first when a log directory is set, and are rethrown as code 611
				// with a fixed message.
				if (!logger.IsDirectoryEmpty() && !logger.HasLogFilePath())
				{
					logger.CreateLogFile();
				}
				string logText = "Could not parse incoming message as an MDN: " +
					EngineException.GetMessage(ex);
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log", logText);
				}
				if (IsLogEnabled(ErrorLogTag))
				{
					logger.WriteString(".err", logText);
				}
				if (IsLogEnabled(MdnLogTag))
				{
					logger.WriteBytes(".mdn", StringUtil.GetBytes(
						ReceivedMdn.GetContentType() + CrLf));
					logger.WriteBytes(".mdn", ReceivedMdn.GetData());
				}
				string message = "Message was not a valid Message Disposition Notification.";
				throw new EngineException(611, message);
			}
			// An MDN without an original message id is logged the same way and also rejected with
			// code 611.
			if ((MessageId == null) || MessageId.Equals(""))
			{
				string logText = "Could not parse Message Id in MDN.";
				if (!logger.IsDirectoryEmpty() && !logger.HasLogFilePath())
				{
					logger.CreateLogFile();
				}
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log", logText);
				}
				if (IsLogEnabled(ErrorLogTag))
				{
					logger.WriteString(".err", logText);
				}
				if (IsLogEnabled(MdnLogTag))
				{
					logger.WriteBytes(".mdn", StringUtil.GetBytes(
						ReceivedMdn.GetContentType() + CrLf));
					logger.WriteBytes(".mdn", ReceivedMdn.GetData());
				}
				string message = "Was not able to find a MessageId.";
				throw new EngineException(611, message);
			}
		}

		public Core.ObjectList GetEncryptionCerts()
		{
			return Security.GetRecipients();
		}

		public string GetSignatureAlgorithm()
		{
			return SignatureAlgorithm;
		}

		/// <summary>
		/// The name is normalised first; an unknown name throws 601 and leaves SignatureAlgorithm
		/// unchanged. A non-empty result is also passed to SetMdnOptions, so the requested receipt
		/// micalg follows the signature algorithm and any earlier MdnOptions value is replaced.
		/// </summary>
		public void SetSignatureAlgorithm(string value)
		{
			try
			{
				SignatureAlgorithm = Hl7Utilities.NormalizeHashAlgorithmName(value);
			}
			catch (EngineException)
			{
				throw new EngineException(601, "Unsupported signature algorithm.");
			}
			if (SignatureAlgorithm.Length > 0)
			{
				SetMdnOptions(SignatureAlgorithm);
			}
		}

		public CertificateHandle GetSigningCertificate()
		{
			return Security.GetSigner();
		}

		public CertificateHandle GetRolloverSigningCert()
		{
			return Security.GetSecondSigner();
		}

		/// <summary>
		/// A certificate without a private key is refused. Null is accepted and means
		/// BuildTransmission will not sign.
		/// </summary>
		public void SetSigningCertificate(CertificateHandle cert)
		{
			if ((cert != null) && !cert.HasPrivateKey())
			{
				throw new EngineException(ErrorCodes.ErrorCode223,
					"SigningCert must have a private key.");
			}
			Security.SetSigner(cert);
		}

		/// <summary>
		/// Follows the same private-key rule as SetSigningCertificate; the certificate goes to
		/// Security as its second signer.
		/// </summary>
		public void SetRolloverSigningCert(CertificateHandle cert)
		{
			if ((cert != null) && !cert.HasPrivateKey())
			{
				throw new EngineException(ErrorCodes.ErrorCode223,
					"RolloverSigningCert must have a private key.");
			}
			Security.SetSecondSigner(cert);
		}

		public bool GetAcceptAnySignerCert()
		{
			return acceptAnySignerCert;
		}

		public void SetAcceptAnySignerCert(bool value)
		{
			acceptAnySignerCert = value;
		}

		/// <summary>
		/// Reads Security's SuppressErrors setting, which ApplyProperty's UsePSS item also reads
		/// and writes.
		/// </summary>
		public bool GetUsePss()
		{
			return Security.GetSuppressErrors();
		}

		public void SetUsePss(bool value)
		{
			Security.SetSuppressErrors(value);
		}

		public bool GetUseOaep()
		{
			return Security.GetPadding();
		}

		public void SetUseOaep(bool value)
		{
			Security.SetPadding(value);
		}

		public string GetSubject()
		{
			return Subject;
		}

		public void SetSubject(string value)
		{
			Subject = value;
		}

		public Core.ObjectList GetAttachments()
		{
			return attachments;
		}

		public Core.ObjectList GetCemDetails()
		{
			return certExchange.GetCertificates();
		}

		public void SetAttachments(Core.ObjectList value)
		{
			attachments = value;
		}

		public string GetRestartKey()
		{
			return restartETag;
		}

		public void SetRestartKey(string value)
		{
			restartETag = value;
		}

		public string GetRestartDirectory()
		{
			return RestartDirectory;
		}

		public void SetRestartDirectory(string value)
		{
			RestartDirectory = value;
		}

		public string GetLogFilename()
		{
			return logger.GetFileNameTemplate();
		}

		public void SetLogFilename(string value)
		{
			logger.SetFileNameTemplate(value);
		}

		public bool GetNormalizeMic()
		{
			return normalizeMic;
		}

		public void SetNormalizeMic(bool value)
		{
			normalizeMic = value;
		}

		public void SetRsaHashAlgorithm(string value)
		{
			rsaHashAlgorithm = value;
		}

		public string GetRsaHashAlgorithm()
		{
			return rsaHashAlgorithm;
		}

		public string GetMgf1HashAlgorithm()
		{
			return mgf1HashAlgorithm;
		}

		public void SetMgf1HashAlgorithm(string value)
		{
			mgf1HashAlgorithm = value;
		}

		public void SetOaepParams(string value)
		{
			oaepParams = value;
		}

		public string GetOaepParams()
		{
			return oaepParams;
		}

		private HttpWrappers.HttpEnvironment httpContext = HttpWrappers.HttpEnvironment.Current;

		/// <summary>
		/// Only an ASP.NET Core HttpContext replaces the environment. Any other object, or null,
		/// keeps the environment captured from HttpEnvironment.Current when the sender was created,
		/// and SendFromHttpContext reads the request from it.
		/// </summary>
		public void SetHttpContext(object context)
		{
			if ((context != null) && (context is Microsoft.AspNetCore.Http.HttpContext))
			{
				httpContext = new HttpWrappers.HttpEnvironment((Microsoft.AspNetCore.Http.HttpContext)context);
			}
		}
		/// <summary>
		/// InitInSitu and the InSitu-File property copy these directory settings into a new
		/// InSituInfo, so they must be set before either runs.
		/// </summary>
		protected internal string InSituMyId = "";
		protected internal string DataDirectory = "";
		protected internal string InSituRequestDir = "";
		protected internal string InSituLogDir = "";
		protected internal string InSituStatusDir = "";
		protected internal string InSituArchiveDir = "";
		protected internal string InSituPayloadDir = "";

		/// <summary>
		/// A profile whose current partner is "self" is kept as the own profile, and any other as
		/// the partner profile. Call order does not matter, because ApplyPartnerProfiles acts only
		/// once both are present and each later call applies both again.
		/// </summary>
		public void SetPartnerConfig(string value)
		{
			ProfileManager profile = new ProfileManager(null, this);
			profile.LoadAggregate(value);
			if (profile.GetCurrentPartner().Equals("self"))
			{
				selfProfile = value;
			}
			else
			{
				partnerProfile = value;
			}
			ApplyPartnerProfiles();
		}

		/// <summary>
		/// Both halves are new unique ids, joined as "&lt;id1&gt;@&lt;id2&gt;".
		/// </summary>
		private void SetDefaultMessageId()
		{
			string localPart = StringUtil.NewUniqueId();
			string domainPart = StringUtil.NewUniqueId();
			MessageId = localPart + "@" + domainPart;
			UserSetMessageId = false;
		}

		private void ResetMessageId()
		{
			// Keep the trailing random string, but reset the
			// preceding random string.
			try
			{
				string localPart = StringUtil.NewUniqueId();
				MessageId = localPart + StringUtil.Substring(
					MessageId, MessageId.IndexOf('@'));
				UserSetMessageId = false;
			}
			catch (Exception)
			{
				SetDefaultMessageId();
			}
		}


		/// <summary>
		/// Each transfer notification below is passed to the owner only when the owner implements
		/// ITransferEvents; otherwise it is dropped.
		/// </summary>
		public override void OnConnected(int code, string description)
		{
			if (transferEvents != null)
			{
				transferEvents.FireConnected(code, description);
			}
		}

		public override void OnDisconnected(int code, string description)
		{
			if (transferEvents != null)
			{
				transferEvents.FireDisconnected(code, description);
			}
		}

		public override void OnError(int code, string description)
		{
			if (transferEvents != null)
			{
				transferEvents.FireError(code, description);
			}
		}

		public override void OnHeader(string field, string value)
		{
			if (transferEvents != null)
			{
				transferEvents.FireHeader(field, value);
			}
		}

		public override void OnStartTransfer(int direction)
		{
			if (transferEvents != null)
			{
				transferEvents.FireStartTransfer(direction);
			}
		}

		public override void OnEndTransfer(int direction)
		{
			if (transferEvents != null)
			{
				transferEvents.FireEndTransfer(direction);
			}
		}

		public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (transferEvents != null)
			{
				transferEvents.FireTransfer(direction, bytesTransferred, percentDone, text);
			}
		}

		public virtual void RaiseLog(string level, byte[] message)
		{
			if (transferEvents != null)
			{
				transferEvents.FireLog(level, message);
			}
		}

		/// <summary>
		/// After the base handling, and only on the transfer thread with status logging enabled,
		/// the text from "Negotiated SSL parameters" onward is written to ".log" between blank
		/// lines. Other status messages are not logged here.
		/// </summary>
		public override void FireSSLStatus(string message)
		{
			base.FireSSLStatus(message);
			if ((TransferThread != null) && ReferenceEquals(HashtableHelper.CurrentThread(), TransferThread)
				&& IsLogEnabled(StatusLogTag))
			{
				if (message.Contains("Negotiated SSL parameters"))
				{
					int index = message.IndexOf("Negotiated SSL parameters", StringComparison.Ordinal);
					message = StringUtil.Substring(message, index);
					logger.WriteString(".log", CrLf + message + CrLf);
				}
			}
		}

		/// <summary>
		/// The sender takes no action on these notifications.
		/// </summary>
		public void OnSecureSessionInfo(string name, string value, bool flag1, bool flag2, bool flag3)
		{
		}

		public void OnHeaderAdded(string name, string value, string part, string extra)
		{
		}

		public void OnBinaryPartAdded(string name, string value, string part, byte[] data)
		{
		}


		/// <summary>
		/// During SendTransmission, SentData keeps every chunk sent, with CRLF added when asked,
		/// for the InSitu status files. The base class still gets the call.
		/// </summary>
		public override void OnSentData(byte[] data, bool appendNewline)
		{
			if (SentData != null)
			{
				SentData.Append(data);
				if (appendNewline)
				{
					SentData.Append(GetCrLfBytes());
				}
			}
			base.OnSentData(data, appendNewline);
		}

		/// <summary>
		/// ReceivedData exists only for InSitu runs, so outside them the reply is not kept here.
		/// </summary>
		public override void OnReceivedData(int code, byte[] data)
		{
			if (ReceivedData != null)
			{
				ReceivedData.Append(data);
			}
			base.OnReceivedData(code, data);
		}


		/// <summary>
		/// Names are matched with StringUtil.EqualsIgnoreCase, the same comparison used for protected header
		/// names.
		/// </summary>
		public int FindCustomHeaderIndex(string name)
		{
			for (int i = 0; i < customHeaderNames.Size(); i++)
			{
				// The first matching name wins, and -1 means the header was never set.
				if (StringUtil.EqualsIgnoreCase(name, (string)customHeaderNames.Get(i)))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Compared case-insensitively with all 16 names, so "content-length" is protected as well
		/// as "Content-Length".
		/// </summary>
		private bool IsProtectedHeader(string name)
		{
			for (int i = 0; i < protectedHeaders.Length; i++)
			{
				if (StringUtil.EqualsIgnoreCase(name, protectedHeaders[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Applies the pair of profiles stored by SetPartnerConfig: identities, SSL client
		/// certificate, log folder, MDN request options, encryption recipient and cipher, receipt
		/// and own signing certificates, server certificate, compression, URL and async info
		/// folder. A missing required piece throws 618 partway through, and the settings applied
		/// before it stay in place.
		/// </summary>
		private void ApplyPartnerProfiles()
		{
			ProfileManager self = new ProfileManager(null, this);
			ProfileManager partner = new ProfileManager(null, this);
			// Both profiles are required; until then nothing is applied.
			if (selfProfile.Equals("") || partnerProfile.Equals(""))
			{
				return;
			}
			self.LoadAggregate(selfProfile);
			partner.LoadAggregate(partnerProfile);
			if (self.GetOrganization() != null)
			{
				SetAs2From(self.GetOrganization());
			}
			if (partner.GetOrganization() != null)
			{
				SetAs2To(partner.GetOrganization());
			}
			CertificateHandle partnerEncryptionCert;
			if (self.GetSslCert() != null)
			{
				// An SSL client certificate without a password in the profile is rejected before
				// it is set.
				if (self.GetSslCertPassword() == null)
				{
					string message = "SSL cert specified, but SSL cert password omitted.";
					throw new EngineException(618, message);
				}
				SetSslCert(self.GetSslCert());
			}
			if (partner.GetLogsPath() != null)
			{
				// Logs go to a "Sent" folder under the partner's log path. Any failure to create
				// or use that folder is ignored, and the previous log path stays.
				try
				{
					Core.FilePath sentDir = new Core.FilePath(partner.GetLogsPath(), "Sent");
					if (!sentDir.Exists())
					{
						sentDir.MakeDirectories();
					}
					if (sentDir.Exists() && sentDir.IsDirectory())
					{
						SetLogPath(sentDir.GetAbsolutePath());
					}
				}
				catch (Exception)
				{
				}
			}
			// A requested MDN is addressed to the own email, or to a fixed address when none is
			// set. A non-empty MdnTo is what turns on the MDN headers and the receipt checks.
			if (partner.GetRequestMdn())
			{
				if ((self.GetEmail() != null) && !self.GetEmail().Equals(""))
				{
					SetMdnTo(self.GetEmail());
				}
				else
				{
					SetMdnTo("request-mdn@none.org");
				}
			}
			if (!MdnTo.Equals(""))
			{
				// A partner that does not ask for signed receipts gets empty MdnOptions, so
				// CheckReceipt expects no signature. Without a synchronous MDN, the own async URL
				// becomes the Receipt-Delivery-Option and must be present.
				if (!partner.GetRequestMdnSigned())
				{
					MdnOptions = "";
				}
				if (!partner.GetRequestMdnSynchronous())
				{
					if (self.GetAsyncMdnUrl() == null)
					{
						string message = "Async MDN requested, but url for Async MDN not specified.";
						throw new EngineException(618, message);
					}
					SetReceiptDeliveryOption(self.GetAsyncMdnUrl());
				}
			}
			partnerEncryptionCert = partner.GetEncryptionCert();
			if (partnerEncryptionCert != null)
			{
				// The partner's encryption certificate replaces every earlier recipient.
				Security.GetRecipients().Clear();
				Security.GetRecipients().Add(partnerEncryptionCert);
			}
			// Encryption uses the fixed "3DES" cipher name. The else branch's empty cipher makes
			// BuildTransmission skip encryption even when recipients are set.
			if (partner.GetOptionEncrypt())
			{
				if (partnerEncryptionCert == null)
				{
					string message = "Encryption preferred, but partner's encryption cert not specified.";
					throw new EngineException(618, message);
				}
				SetEncryptionAlgorithm("3DES");
			}
			else
			{
				SetEncryptionAlgorithm("");
			}
			// Signed receipts are verified with the partner's signing certificate, or with its
			// encryption certificate when no signing certificate is given.
			if (partner.GetRequestMdnSigned())
			{
				CertificateHandle partnerSigningCert = partner.GetSigningCert();
				if (partnerSigningCert != null)
				{
					SetSigningCert(partnerSigningCert);
				}
				else if (partnerEncryptionCert != null)
				{
					SetSigningCert(partnerEncryptionCert);
				}
				else
				{
					string message = "Requesting signed MDN, but partner's signing cert unknown.";
					throw new EngineException(618, message);
				}
			}
			// Outgoing data is signed with the own signing certificate, with the own encryption
			// certificate as a fallback; SetSigningCertificate still demands a private key.
			if (partner.GetOptionSign())
			{
				CertificateHandle ownSigningCert = self.GetSigningCert();
				CertificateHandle ownEncryptionCert = self.GetEncryptionCert();
				if (ownSigningCert != null)
				{
					SetSigningCertificate(ownSigningCert);
				}
				else if (ownEncryptionCert != null)
				{
					SetSigningCertificate(ownEncryptionCert);
				}
				else
				{
					string message = "Preference to sign outgoing data, but neither signing nor encryption " +
						"cert(is also used for signing if a separate signing cert is not configured) is specified.";
					throw new EngineException(618, message);
				}
			}
			if (partner.GetSslCert() != null)
			{
				SetEncryptionCert(partner.GetSslCert());
			}
			// Compression is only switched on here, never off, so an earlier gzip setting survives
			// a profile without the option.
			if (partner.GetOptionCompress())
			{
				SetCompressionFormat(1);
			}
			if (partner.GetUrl() != null)
			{
				SetUrl(partner.GetUrl());
			}
			if (partner.GetPendingInfoPath() != null)
			{
				SetAsyncMdnInfoDirectory(partner.GetPendingInfoPath());
			}
		}

		// Set ProtocolBase Headers property.
		private void ApplyCustomHeaders()
		{
			// Of the protected names, only these four map to HTTP properties of the base class.
			// "Date" is handled in BuildMessageHeaders, and the other protected names are never
			// emitted from custom headers.
			int index;
			if ((index = FindCustomHeaderIndex("Accept")) != -1)
			{
				SetAccept((string)customHeaderValues.Get(index));
			}
			if ((index = FindCustomHeaderIndex("From")) != -1)
			{
				SetFrom((string)customHeaderValues.Get(index));
			}
			if ((index = FindCustomHeaderIndex("Referer")) != -1)
			{
				SetReferer((string)customHeaderValues.Get(index));
			}
			if ((index = FindCustomHeaderIndex("Pragma")) != -1)
			{
				SetPragma((string)customHeaderValues.Get(index));
			}
		}

		/// <summary>
		/// Produces the AS2 header block as formatted lines in this order: AS2-To, AS2-From,
		/// AS2-Version, EDIINT-Features, Date, Subject and Message-Id, then the
		/// Disposition-Notification headers, then every unprotected custom header in the order
		/// first set. Identities are quoted by QuoteHeaderValue when they contain a space,
		/// backslash or quote, so My Co goes out as "My Co".
		/// </summary>
		public string BuildMessageHeaders()
		{

			string headers = "";
			if (!As2ToHeaderName.Equals(""))
			{
				headers += SecureMailMessage.FormatHeaderLineFull(
					As2ToHeaderName, QuoteHeaderValue(As2To));
				headers += SecureMailMessage.FormatHeaderLineFull(As2FromHeaderName, QuoteHeaderValue(As2From));
				headers += SecureMailMessage.FormatHeaderLineFull(As2VersionHeaderName, As2Version);
				headers += SecureMailMessage.FormatHeaderLineFull(EdiintFeaturesHeaderName, EdiintFeatures);
				int index;
				// A custom "Date" header overrides the generated UTC date.
				index = FindCustomHeaderIndex("Date");
				if (index == -1)
				{
					headers += SecureMailMessage.FormatHeaderLineFull(
						"Date", GetUtcDateHeader());
				}
				else
				{
					headers += SecureMailMessage.FormatHeaderLineFull(
						"Date", (string)customHeaderValues.Get(index));
				}
				headers += SecureMailMessage.FormatHeaderLineFull("Subject", Subject);
				// MessageId is stored without angle brackets, so they are added here.
				headers += SecureMailMessage.FormatHeaderLineFull("Message-Id", "<" + MessageId + ">");
			}
			// Disposition-Notification-To is formatted even when MdnTo is empty; the options and
			// delivery-option headers follow only when an MDN is requested.
			headers += SecureMailMessage.FormatHeaderLineFull("Disposition-Notification-To", MdnTo);
			if (!MdnTo.Equals(""))
			{
				headers += SecureMailMessage.FormatHeaderLineFull(
					"Disposition-Notification-Options", MdnOptions);
				headers += SecureMailMessage.FormatHeaderLineFull(
					"Receipt-delivery-option", ReceiptDeliveryOption);
			}
			for (int i = 0; i < customHeaderNames.Size(); i++)
			{
				if (!IsProtectedHeader((string)customHeaderNames.Get(i)))
				{
					headers += SecureMailMessage.FormatHeaderLineFull(
						(string)customHeaderNames.Get(i), (string)customHeaderValues.Get(i));
				}
			}
			return headers;
		}

		/// <summary>
		/// Only an empty SignatureAlgorithm is derived here, from the first hash name in MdnOptions
		/// with sha-256 as the default, so the default MdnOptions gives "sha-256". The result is
		/// always lowercased for SetMicAlgorithm.
		/// </summary>
		private void SetDefaultSignatureAlgorithm()
		{
			if (SignatureAlgorithm.Equals(""))
			{
				SignatureAlgorithm = DetectHashAlgorithm(MdnOptions, "sha-256");
			}
			SignatureAlgorithm = SignatureAlgorithm.ToLower(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the canonical name of whichever supported hash name occurs first in the options,
		/// matched case-insensitively with or without the dash. In "signed-receipt-micalg=optional,
		/// sha1, sha-256", sha1 starts earlier, so "sha1" is returned. Null or empty options, or
		/// options naming no supported hash, give defaultAlgorithm.
		/// </summary>
		public static string DetectHashAlgorithm(string options, string defaultAlgorithm)
		{
			if ((options == null) || (options.Length <= 0))
			{
				return defaultAlgorithm;
			}
			options = options.ToLower(CultureInfo.InvariantCulture);
			int sha1Index, md5Index;
			int sha256Index, sha384Index, sha512Index, sha224Index;
			sha1Index = options.IndexOf("sha1", StringComparison.Ordinal);
			if (sha1Index < 0)
			{
				sha1Index = options.IndexOf("sha-1", StringComparison.Ordinal);
			}
			md5Index = options.IndexOf("md5", StringComparison.Ordinal);
			sha256Index = options.IndexOf("sha-256", StringComparison.Ordinal);
			if (sha256Index == -1)
			{
				sha256Index = options.IndexOf("sha256", StringComparison.Ordinal);
			}
			sha384Index = options.IndexOf("sha-384", StringComparison.Ordinal);
			if (sha384Index == -1)
			{
				sha384Index = options.IndexOf("sha384", StringComparison.Ordinal);
			}
			sha512Index = options.IndexOf("sha-512", StringComparison.Ordinal);
			if (sha512Index == -1)
			{
				sha512Index = options.IndexOf("sha512", StringComparison.Ordinal);
			}
			sha224Index = options.IndexOf("sha-224", StringComparison.Ordinal);
			if (sha224Index == -1)
			{
				sha224Index = options.IndexOf("sha224", StringComparison.Ordinal);
			}
			// Absent names (-1) are left out of the minimum. If none is found, firstIndex stays
			// int.MaxValue, matches no index below, and the default is returned at the end.
			int firstIndex;
			firstIndex = sha1Index;
			if (firstIndex == -1)
			{
				firstIndex = int.MaxValue;
			}
			if (md5Index != -1)
			{
				firstIndex = Math.Min(firstIndex, md5Index);
			}
			if (sha256Index != -1)
			{
				firstIndex = Math.Min(firstIndex, sha256Index);
			}
			if (sha384Index != -1)
			{
				firstIndex = Math.Min(firstIndex, sha384Index);
			}
			if (sha512Index != -1)
			{
				firstIndex = Math.Min(firstIndex, sha512Index);
			}
			if (sha224Index != -1)
			{
				firstIndex = Math.Min(firstIndex, sha224Index);
			}
			if (firstIndex == -1)
			{
				return defaultAlgorithm;
			}
			if (firstIndex == sha1Index)
			{
				return "sha1";
			}
			if (firstIndex == md5Index)
			{
				return "md5";
			}
			if (firstIndex == sha256Index)
			{
				return "sha-256";
			}
			if (firstIndex == sha384Index)
			{
				return "sha-384";
			}
			if (firstIndex == sha512Index)
			{
				return "sha-512";
			}
			if (firstIndex == sha224Index)
			{
				return "sha-224";
			}
			return defaultAlgorithm;
		}

		/// <summary>
		/// micAlgorithm is set only when a signer is present, or when an MDN is requested with
		/// non-empty options. It follows SignatureAlgorithm, and any name outside the six listed
		/// leaves it at 0.
		/// </summary>
		private void SetMicAlgorithm()
		{
			micAlgorithm = 0;
			if ((GetSigningCertificate() != null) ||
				(!MdnTo.Equals("") && !MdnOptions.Equals("")))
			{
				string algorithm = SignatureAlgorithm.ToLower(CultureInfo.InvariantCulture);
				if (algorithm.Equals("sha1"))
				{
					micAlgorithm = 1;
					return;
				}
				if (algorithm.Equals("md5"))
				{
					micAlgorithm = 2;
					return;
				}
				if (algorithm.Equals("sha-256"))
				{
					micAlgorithm = 4;
					return;
				}
				if (algorithm.Equals("sha-384"))
				{
					micAlgorithm = 5;
					return;
				}
				if (algorithm.Equals("sha-512"))
				{
					micAlgorithm = 6;
					return;
				}
				if (algorithm.Equals("sha-224"))
				{
					micAlgorithm = 3;
				}
			}
		}

		/// <summary>
		/// Produces a log separator of the form "---TIMESTAMP &lt;day, date, time and offset&gt;
		/// [&lt;thread id&gt;]---" plus CRLF, written before each logged receipt.
		/// </summary>
		internal static string BuildTimestampLine()
		{
			string line = "";
			line += "---TIMESTAMP " +
				DateStamper.FormatNow("ddd, d MMM yyyy HH:mm:ss zzz") +
				" [" +
				Core.ArrayCopyHelper.CurrentThreadId() +
				"]---\r\n";
			return line;
		}

		/// <summary>
		/// The invariant "r" format gives fixed English day and month names with the time in GMT,
		/// the form used for the Date header.
		/// </summary>
		internal static string GetUtcDateHeader()
		{
			return
				DateTime.UtcNow.ToString("r", DateTimeFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Checks the disposition-notification headers of ReceivedMdn and throws on the first
		/// problem; returning normally means the MDN is accepted. The Disposition value is stored
		/// as ReceivedMdn's tag first, so MDNDisposition can report it even when a check fails.
		/// </summary>
		private void CheckMdn(bool checkMic, bool checkMessageId)
		{
			Core.ObjectList headers = new Core.ObjectList();
			HeaderEncoder2.ParseHeaders(headers, ReceivedMdn.GetDispositionMessage());
			string disposition = SecureMailMessage.FindHeaderValue(headers, "Disposition");
			ReceivedMdn.SetTag(disposition);
			// Failure, error and non-processed dispositions are checked before the MIC and the id,
			// so a negative MDN reports its disposition rather than a MIC mismatch.
			string lowerDisposition = disposition.ToLower(CultureInfo.InvariantCulture);
			// The MDN signifies failure.
			int failedIndex = lowerDisposition.IndexOf("failed/", StringComparison.Ordinal);
			if (failedIndex != -1)
			{
				// Adding 7, the length of "failed/", keeps the text after it; "failed/Failure:
				// unsupported format" leaves "Failure: unsupported format".
				string failure = StringUtil.Substring(disposition, failedIndex + 7);
				if (StringUtil.EqualsIgnoreCase(failure, "Failure: unsupported format"))
				{
					throw new EngineException(600,
						"MDN Error: Unsupported signing protocol");
				}
				else if (StringUtil.EqualsIgnoreCase(failure, "Failure: unsupported MIC-algorithms"))
				{
					throw new EngineException(601,
						"MDN Error: Unsupported MIC algorithms");
				}
				else
				{
					throw new EngineException(602,
						"MDN Error: " + failure);
				}
			}
			int errorIndex = lowerDisposition.IndexOf(
				"processed/error", StringComparison.Ordinal);
			if (errorIndex != -1)
			{
				// Adding 10, the length of "processed/", keeps the modifier text:
				// "processed/Error: decryption-failed" leaves "Error: decryption-failed", which
				// maps to code 611.
				string errorText = StringUtil.Substring(disposition, errorIndex + 10);
				if (StringUtil.EqualsIgnoreCase(errorText, "Error: decryption-failed"))
				{
					throw new EngineException(611,
						"MDN Error: Decryption failed.");
				}
				else if (StringUtil.EqualsIgnoreCase(errorText, "Error: authentication-failed"))
				{
					throw new EngineException(612,
						"MDN Error: Authentication failed.");
				}
				else if (StringUtil.EqualsIgnoreCase(errorText, "Error: integrity-check-failed"))
				{
					throw new EngineException(613,
						"MDN Error: Could not verify content integrity.");
				}
				else if (StringUtil.EqualsIgnoreCase(errorText, "Error: unexpected-processing-error"))
				{
					throw new EngineException(614,
						"MDN Error: Unexpected processing error.");
				}
				else
				{
					throw new EngineException(615,
						"MDN Error: " + errorText);
				}
			}
			int failureIndex = lowerDisposition.IndexOf(
				"processed/failure", StringComparison.Ordinal);
			if (failureIndex != -1)
			{
				string failureText = StringUtil.Substring(disposition, failureIndex + 10);
				throw new EngineException(602,
					"MDN Error: " + failureText);
			}
			// A disposition without "processed" anywhere cannot be accepted.
			if (lowerDisposition.IndexOf("processed", StringComparison.Ordinal) == -1)
			{
				throw new EngineException(611,
					"Unable to parse MDN. Disposition: " + disposition);
			}
			if (checkMic)
			{
				string micHeader = SecureMailMessage.FindHeaderValue(headers, "Received-Content-MIC");
				if (micHeader.Equals(""))
				{
					string message = "A Message Integrity Check was requested, but not provided in the MDN.";
					throw new EngineException(521,
						message);
				}
				// The header holds "<mic>, <algorithm>". The MIC text is compared exactly after
				// trimming, and the algorithm must match the micAlgorithm recorded when sending.
				int commaIndex = micHeader.IndexOf(',');
				if (commaIndex == -1)
				{
					throw new EngineException(523,
						"Unable to parse Message Integrity Check.");
				}
				string micAlgName = StringUtil.Substring(micHeader,
					commaIndex + 1).Trim().ToLower(CultureInfo.InvariantCulture);
				string receivedMic = StringUtil.Substring(micHeader, 0, commaIndex).Trim();
				string expectedMic = "<not calculated for this algorithm>";
				// Eight-character names such as "sha2_256" are rewritten to "sha-256" before they
				// are compared.
				if ((micAlgName.Length == 8) &&
					micAlgName.StartsWith("sha2_", StringComparison.Ordinal))
				{
					micAlgName = micAlgName.Replace("sha2_", "sha-");
				}
				if (StringUtil.EqualsIgnoreCase(micAlgName, "sha1") || StringUtil.EqualsIgnoreCase(micAlgName, "sha-1"))
				{
					// A MIC reported with an algorithm other than the recorded micAlgorithm, or
					// when no MIC was recorded at all, is rejected with 524.
					if ((MicDigest == null) || (micAlgorithm != 1))
					{
						string message = "Unexpected SHA1 hashing algorithm used. (Check MDNOptions.)";
						throw new EngineException(524,
							message);
					}
					expectedMic = StringUtil.GetString(MicDigest);
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgName, "md5"))
				{
					if ((MicDigest == null) || (micAlgorithm != 2))
					{
						string message = "Unexpected MD5 hashing algorithm used. (Check MDNOptions.)";
						throw new EngineException(524,
							message);
					}
					expectedMic = StringUtil.GetString(MicDigest);
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgName, "sha-256") || StringUtil.EqualsIgnoreCase(micAlgName, "sha256"))
				{
					if ((MicDigest == null) || (micAlgorithm != 4))
					{
						string message = "Unexpected SHA-256 hashing algorithm used. (Check MDNOptions.)";
						throw new EngineException(524,
							message);
					}
					expectedMic = StringUtil.GetString(MicDigest);
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgName, "sha-384") || StringUtil.EqualsIgnoreCase(micAlgName, "sha384"))
				{
					if ((MicDigest == null) || (micAlgorithm != 5))
					{
						string message = "Unexpected SHA-384 hashing algorithm used. (Check MDNOptions.)";
						throw new EngineException(524,
							message);
					}
					expectedMic = StringUtil.GetString(MicDigest);
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgName, "sha-512") || StringUtil.EqualsIgnoreCase(micAlgName, "sha512"))
				{
					if ((MicDigest == null) || (micAlgorithm != 6))
					{
						string message = "Unexpected SHA-512 hashing algorithm used. (Check MDNOptions.)";
						throw new EngineException(524,
							message);
					}
					expectedMic = StringUtil.GetString(MicDigest);
				}
				else if (StringUtil.EqualsIgnoreCase(micAlgName, "sha-224") || StringUtil.EqualsIgnoreCase(micAlgName, "sha224"))
				{
					if ((MicDigest == null) || (micAlgorithm != 3))
					{
						string message = "Unexpected SHA-224 hashing algorithm used. (Check MDNOptions.)";
						throw new EngineException(524,
							message);
					}
					expectedMic = StringUtil.GetString(MicDigest);
				}
				else
				{
					string message = "Unsupported " + micAlgName + " hashing algorithm used.";
					throw new EngineException(524,
						message);
				}
				if (!expectedMic.Equals(receivedMic))
				{
					string message = "The Message Integrity Check returned by the " +
						"server is incorrect. Expected: " +
						expectedMic +
						"; Received : " +
						receivedMic;
					throw new EngineException(522,
						message);
				}
			}
			if (checkMessageId)
			{
				// Angle brackets around Original-Message-ID are removed, since MessageId is stored
				// without them, and the rest must equal MessageId exactly.
				string originalId = SecureMailMessage.FindHeaderValue(headers, "Original-Message-ID");
				if (originalId.StartsWith("<", StringComparison.Ordinal))
				{
					originalId = StringUtil.Substring(originalId, 1);
				}
				if (originalId.EndsWith(">", StringComparison.Ordinal))
				{
					originalId = StringUtil.Substring(originalId, 0, originalId.Length - 1);
				}
				if (!originalId.Equals(MessageId))
				{
					string message = "The Message ID returned by the server does not match. Expected: " +
						MessageId +
						"; Received: " +
						originalId;
					throw new EngineException(522,
						message);
				}
			}
			// Warnings are checked last, so they surface only for an otherwise valid MDN.
			// "duplicate-document" is always let through, and other warnings throw 621 or 622
			// unless allowMdnWarnings is set.
			if (!allowMdnWarnings)
			{
				int warningIndex = lowerDisposition.IndexOf(
					"processed/warning", StringComparison.Ordinal);
				if (warningIndex != -1)
				{
					string warning = StringUtil.Substring(disposition,
						warningIndex + 10);
					if (!StringUtil.EqualsIgnoreCase(warning, "Warning: duplicate-document"))
					{
						if (StringUtil.EqualsIgnoreCase(warning, "Warning: authentication-failed, " +
							"processing continued"))
						{
							string message = "MDN Warning: Authentication failed, processing continued by receiver.";
							throw new EngineException(
								621, message);
						}
						throw new EngineException(622,
							"MDN Warning: " + warning);
					}
				}
			}
		}

		/// <summary>
		/// Reads the whole file, splits it at the first header separator into headers and body, and
		/// passes both to SetReceivedMdn; verification is a separate step. A file whose separator
		/// is missing or sits at offset 0 is rejected with ErrorReadFailed.
		/// </summary>
		private void LoadMdnFile(string fileName)
		{
			Core.StreamHelper input = null;
			ByteBuffer buffer = new ByteBuffer();
			int separatorIndex;
			try
			{
				// MDN file format: headers, CRLFCRLF, content
				input = new Core.FileInputStream(fileName);
				byte[] chunk = new byte[4096];
				int read = input.Read(chunk);
				while (read > 0)
				{
					buffer.Append(chunk, 0, read);
					read = input.Read(chunk);
				}
			}
			catch (EngineException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new EngineException(ErrorReadFailed,
					"Failed to process MDN file (" +
					EngineException.GetMessage(ex) +
					").");
			}
			finally
			{
				if (input != null)
				{
					try { input.Close(); input = null; } catch (Exception) { }
				}
			}
			separatorIndex = buffer.IndexOf(ProcessorBase.HeaderSeparator);
			if (separatorIndex > 0)
			{
				string headers = StringUtil.GetString(
					buffer.Slice(
						0, separatorIndex));
				byte[] body =
					buffer.GetFrom(
						separatorIndex + ProcessorBase.HeaderSeparator.Length);
				SetReceivedMdn(new MdnMessage(headers, body, false));
			}
			else
			{
				throw new EngineException(
					ErrorReadFailed,
					"Cannot find headers separator(CRLFCRLF) of MDN file.");
			}
		}

		private void CheckReceipt(bool asyncReceipt)
		{
			CheckReceipt(asyncReceipt, false);
		}

		/// <summary>
		/// Verifies the signature of ReceivedMdn against what the request asked for, then runs
		/// CheckMdn, and throws the first error only after the InSitu status files are written.
		/// Take a synchronous MDN with MdnTo set, no delivery option and the default MdnOptions: an
		/// MDN and a signature are both expected, and the MIC is checked for a multipart/signed
		/// reply.
		/// </summary>
		private void CheckReceipt(bool asyncReceipt, bool skipMicCheck)
		{
			EngineException error = null;
			verifyingAsyncMdn = asyncReceipt;
			if (IsLogEnabled(MdnLogTag))
			{
				logger.WriteString(".log",
					BuildTimestampLine());
				logger.WriteBytes(".mdn", StringUtil.GetBytes(
					ReceivedMdn.GetContentType() + CrLf));
				logger.WriteBytes(".mdn", ReceivedMdn.GetData());
			}
			// This reads as asyncReceipt || (MdnTo set && no Receipt-Delivery-Option), because &&
			// binds tighter. So for the HTTP reply to an asynchronous-MDN request, no MDN is
			// expected.
			bool mdnExpected = asyncReceipt || !MdnTo.Equals("") && ReceiptDeliveryOption.Equals("");
			bool signedExpected = mdnExpected && !(MdnOptions.ToLower(CultureInfo.InvariantCulture).
				IndexOf("signed-receipt-protocol", StringComparison.Ordinal) == -1);
			// skipMicCheck lets VerifyAsyncMdnAndGetMic return the received MIC without comparing
			// it.
			bool verifyMic = !skipMicCheck && ReceivedMdn.IsMultipartSigned() && signedExpected &&
				!(MdnOptions.ToLower(CultureInfo.InvariantCulture).
					IndexOf("signed-receipt-micalg", StringComparison.Ordinal) == -1);
			if (ReceivedMdn.IsMultipartSigned())
			{
				string protocol = ReceivedMdn.GetProtocol();
				if (!StringUtil.EqualsIgnoreCase(protocol, "application/pkcs7-signature") &&
					!StringUtil.EqualsIgnoreCase(protocol,
						"application/x-pkcs7-signature"))
				{
					string message = "The receipt is signed with an unsupported signature format: " +
						ReceivedMdn.GetProtocol();
					throw new EngineException(502, message);
				}
				try
				{
					// The decoder's output goes to a memory stream that is not kept; only its
					// verification results are used.
					SmimeDecoder decoder = new SmimeDecoder(this, syncRoot,
						new Core.MemoryOutputStream(), true);
					decoder.SetCharset(GetCharset());
					// normalizeMic and acceptAnyHashAlgorithm reach the decoder as
					// SetRequireCertificate and SetAllowMissingCerts.
					decoder.SetRequireCertificate(normalizeMic);
					decoder.SetAllowMissingCerts(acceptAnyHashAlgorithm);
					decoder.SetRequiredSignatureAlgorithms(requiredSignatureAlgorithms);
					Core.ObjectList certs;
					certs = new Core.ObjectList();
					// Both configured receipt certificates are offered to the decoder; only when
					// neither is set is the first encryption recipient tried.
					if ((PartnerCert != null) || (receiptSignerCert != null))
					{
						if (PartnerCert != null)
						{
							certs.Add(PartnerCert);
						}
						if (receiptSignerCert != null)
						{
							certs.Add(receiptSignerCert);
						}
					}
					else if (Security.GetRecipients().Size() > 0)
					{
						certs.Add(Security.GetRecipients().Get(0));
					}
					decoder.SetCertificates(
						certs);
					decoder.ProcessMessage(
						ReceivedMdn.GetContentType(),
						new Core.MemoryReadStream(ReceivedMdn.GetData()));
					// With no configured certificate, no certificate reported by the decoder and
					// acceptAnySignerCert off, the receipt is refused with 532.
					if ((PartnerCert == null) && (receiptSignerCert == null)
						&& (decoder.GetVerifierCertificate() == null) && !acceptAnySignerCert)
					{
						string message = "Signature could be verified using the certificate included " +
							"in the response, but authenticity could not be established.";
						error = new EngineException(532, message);
					}
					PartnerCert = decoder.GetVerifierCertificate();
				}
				catch (EngineException ex)
				{
					string message = "The receipt signature could not be verified: " +
						ex.GetDescription();
					// Decoder failures are kept as 532 with the decoder's description appended.
					error = new EngineException(ex,
						532, message);
				}
			}
			else if (signedExpected)
			{
				// An unsigned reply fails with 531 only when a signed receipt was expected.
				string message = "The receipt was unsigned, and a signed receipt was expected.";
				error = new EngineException(531, message);
			}
			// A signature failure skips the disposition checks.
			if (error == null)
			{
				if (ReceivedMdn.GetDispositionMessage().Length > 0)
				{
					// The non-short-circuit | still evaluates both sides. The disposition is
					// checked only when an MDN was requested or this is an asynchronous receipt,
					// and the message id is always compared.
					if (!MdnTo.Equals("") | asyncReceipt)
					{
						try
						{
							CheckMdn(verifyMic, true);
						}
						catch (EngineException ex)
						{
							error = ex;
						}
					}
				}
				else if (mdnExpected)
				{
					// A reply without a disposition passes when the MDN was requested
					// asynchronously or not at all.
					string message = "An MDN was expected in the HTTP reply, but was not returned.";
					error = new EngineException(533, message);
				}
			}
			DebugInfo = DebugInfo + "[AS2Sender] Doing InSitu? " +
				(CurrentInSitu == null).ToString() + CrLf;
			string responseText = error == null ? "" : error.GetDescription();
			// InSitu MDN files are written only when an MDN was expected.
			if ((CurrentInSitu != null) & mdnExpected)
			{
				WriteInSituFile(responseText, CurrentInSitu.endComposite.sizeSpec, true);
				WriteInSituFile(responseText, CurrentInSitu.endComposite.primaryChild, true);
				if (CurrentInSitu.endComposite.secondaryChild != null)
				{
					WriteInSituFile(responseText, CurrentInSitu.endComposite.secondaryChild, false);
				}
			}
			if (CurrentInSitu != null)
			{
				// For an HTTP reply, the request is archived only when no Receipt-Delivery-Option
				// or no MDN options were set; an asynchronous receipt always archives it.
				if (asyncReceipt || ReceiptDeliveryOption.Equals("") || MdnOptions.Equals(""))
				{
					WriteInSituFile(responseText, CurrentInSitu.child, false);
					DebugInfo = DebugInfo + "[AS2Sender, InSitu] Results of moving file: " +
						InSituSettings.ArchiveRequest(CurrentInSitu);
				}
			}
			// Reset before rethrowing, so later WriteInSituFile calls are not treated as
			// asynchronous.
			verifyingAsyncMdn = false;
			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>
		/// The names list is searched with its own IndexOf rather than FindCustomHeaderIndex. A
		/// name already present keeps its position and gets the new value.
		/// </summary>
		public void SetCustomHeader(string name, string value)
		{
			// See if this header is already in the list.
			int index = customHeaderNames.IndexOf(name);
			if (index == -1)
			{
				// It isn't, add it.
				customHeaderNames.Add(name);
				customHeaderValues.Add(value);
			}
			else
			{
				// It is, set the new value.
				customHeaderValues.SetAt(value, index);
			}
		}

		/// <summary>
		/// Verifies an MDN received on its own, after SetReceivedMdn, SendFromHttpContext or the
		/// MDNFile property has stored it. When AsyncMdnInfoDirectory is set, the info file named
		/// by the original message id, hashed if configured, supplies the original MIC, MDN options
		/// and custom data before CheckReceipt(true) runs. Otherwise SetOriginalMic and
		/// SetMdnOptions must have been called beforehand.
		/// </summary>
		public void VerifyAsyncReceipt()
		{
			if (ReceivedMdn == null)
			{
				throw new EngineException(533,
					"No MDN was specified.");
			}
			if (!AsyncMdnInfoDirectory.Equals(""))
			{
				try
				{
					EncodedMessageId = ReceivedMdn.GetOriginalMessageId();
					if (hashLogNames)
					{
						EncodedMessageId = ComputeSha1Id(EncodedMessageId);
					}
					// Before any file is opened, IsFileInDirectory rejects ids whose combined path
					// leaves the info directory, such as one holding ".." segments.
					if (!IsFileInDirectory(AsyncMdnInfoDirectory, EncodedMessageId))
					{
						throw new EngineException(615,
							"The original message id in the MDN does not name a file in AsyncMDNInfoDir.");
					}
					Core.FilePath infoFile = new Core.FilePath(AsyncMdnInfoDirectory,
						EncodedMessageId);
					if (infoFile.Exists())
					{
						ElementTree reader = new ElementTree(null, this);
						reader.SetIgnorePrefixes(true);
						reader.SetInputFile(
							infoFile.GetAbsolutePath());
						// CustomData is optional in the info file; the two other elements are read
						// whenever the file exists.
						if (reader.TrySelectXPath("/AsyncMDNVerificationData/CustomData"))
						{
							customData = reader.GetXText();
						}
						reader.SetXPath("/AsyncMDNVerificationData/OriginalContentMIC");
						string originalMic = reader.GetXText();
						if (originalMic != null)
						{
							// SetOriginalMic also restores micAlgorithm, which CheckMdn needs to
							// accept the returned MIC.
							SetOriginalMic(originalMic);
						}
						reader.SetXPath("/AsyncMDNVerificationData/OriginalMDNOptions");
						string originalOptions = reader.GetXText();
						if (originalOptions != null)
						{
							SetMdnOptions(originalOptions);
						}
					}
					else
					{
						string message = "The AysncMDNInfoDir was set, but the file corresponding to the incoming message " +
							"could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
						throw new EngineException(615, message);
					}
				}
				catch (Exception ex)
				{
					throw new EngineException(614,
						EngineException.GetMessage(
							ex));
				}
			}
			DebugInfo += "[AS2Sender] VerifyReceipt called.\r\n";
			DebugInfo = DebugInfo + "[AS2Sender] AS2From: " +
				As2From + CrLf;
			DebugInfo = DebugInfo + "[AS2Sender] AS2To: " +
				As2To + CrLf;
			if (CurrentInSitu != null)
			{
				DebugInfo += "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
			}
			else
			{
				DebugInfo += "[AS2Sender] There is not a current InSitu test.\r\n";
			}
			// The log file is created here on demand when a log directory is configured.
			if (!logger.IsDirectoryEmpty() && !logger.HasLogFilePath())
			{
				logger.CreateLogFile();
			}
			if (IsLogEnabled(StatusLogTag))
			{
				logger.WriteString(".log",
					"MDN verification requested.\r\n");
				logger.WriteString(".log",
					"Original message Id: " + ReceivedMdn.GetOriginalMessageId() + CrLf);
				if ((GetOriginalMic() != null) && !GetOriginalMic().Equals(""))
				{
					logger.WriteString(".log",
						"Original message MIC: " + GetOriginalMic() + CrLf);
				}
				logger.WriteString(".log", "MDN Options: " + MdnOptions + CrLf);
			}
			try
			{
				CheckReceipt(true);
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log",
						"The receipt was successfully verified.");
				}
			}
			catch (Exception ex)
			{
				// Failures are logged to the error and status logs, then rethrown.
				if (IsLogEnabled(ErrorLogTag))
				{
					logger.WriteString(".err",
						"FAILURE: " +
						EngineException.GetMessage(ex));
				}
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log",
						"FAILURE: " +
						EngineException.GetMessage(ex));
				}
				// Errors that are not engine errors are logged and rethrown as engine errors.
				if (ex is EngineException)
				{
					throw (EngineException)ex;
				}
				throw new EngineException(ex);
			}
		}

		/// <summary>
		/// Sends a certificate-exchange request whose XML lists the details from GetCemDetails.
		/// Every detail must carry a valid certificate, since each one is also sent as a certs-only
		/// part. sendMode is set back to normal even when building or posting fails.
		/// </summary>
		public void SendCemRequest(string requestId)
		{
			// Requesting party.
			sendMode = SendModeCemRequest;
			try
			{
				certExchange.SetRequestId(requestId);
				Core.ObjectList details = certExchange.GetCertificates();
				Core.StreamHelper content;
				for (int i = 0; i < details.Size(); i++)
				{
					if (!((TradingPartnerCertificate)details.Get(i)).HasValidCertificate())
					{
						throw new EngineException(0,
							"Missing certificate information for the CEMDetail object at index "
								+ i + ".");
					}
				}
				content = PrepareOutgoing();
				SendTransmission(
					content);
			}
			finally
			{
				sendMode = SendModeNormal;
			}
		}

		/// <summary>
		/// Sends a certificate-exchange response. The request id must be non-empty, and each detail
		/// needs only certificate information, because a response carries no certificate parts.
		/// </summary>
		public void SendCemResponse(string requestId)
		{
			if (StringUtil.IsNullOrEmpty(requestId))
			{
				throw new EngineException(619, "Invalid request id.");
			}
			// Responding party.
			sendMode = SendModeCemResponse;
			try
			{
				certExchange.SetRequestId(requestId);
				Core.ObjectList details =
					certExchange.GetCertificates();
				Core.StreamHelper content;
				for (int i = 0; i < details.Size(); i++)
				{
					if (!((TradingPartnerCertificate)details.Get(i)).HasCertificateInfo())
					{
						throw new EngineException(0,
							"Missing certificate information for the CEMDetail object at index "
								+ i + ".");
					}
				}
				content = PrepareOutgoing();
				SendTransmission(
					content);
			}
			finally
			{
				sendMode = SendModeNormal;
			}
		}
		// Asynchronous MDN handling.
		internal string VerifyAsyncMdnAndGetMic()
		{
			// Behaves as VerifyAsyncReceipt except that CheckReceipt skips the MIC comparison;
			// afterwards the received MIC digest text is returned. A Received-Content-MIC of
			// "abc=, sha-256" returns "abc=", and a missing header or one without a comma throws
			// 521 or 523.
			if (ReceivedMdn == null)
			{
				throw new EngineException(533,
					"No MDN was specified.");
			}
			int commaIndex;
			if (!AsyncMdnInfoDirectory.Equals(""))
			{
				try
				{
					EncodedMessageId = ReceivedMdn.GetOriginalMessageId();
					if (hashLogNames)
					{
						EncodedMessageId = ComputeSha1Id(EncodedMessageId);
					}
					if (!IsFileInDirectory(AsyncMdnInfoDirectory, EncodedMessageId))
					{
						throw new EngineException(615,
							"The original message id in the MDN does not name a file in AsyncMDNInfoDir.");
					}
					Core.FilePath infoFile = new Core.FilePath(AsyncMdnInfoDirectory,
					EncodedMessageId);
					if (infoFile.Exists())
					{
						ElementTree reader = new ElementTree(null, this);
						reader.SetIgnorePrefixes(true);
						reader.SetInputFile(
							infoFile.GetAbsolutePath());
						if (reader.TrySelectXPath("/AsyncMDNVerificationData/CustomData"))
						{
							customData = reader.GetXText();
						}
						reader.SetXPath(
							"/AsyncMDNVerificationData/OriginalContentMIC");
						string originalMic = reader.GetXText();
						if (originalMic != null)
						{
							SetOriginalMic(originalMic);
						}
						reader.SetXPath(
							"/AsyncMDNVerificationData/OriginalMDNOptions");
						string originalOptions = reader.GetXText();
						if (originalOptions != null)
						{
							SetMdnOptions(originalOptions);
						}
					}
					else
					{
						string message =
							"The AysncMDNInfoDir was set, but the file corresponding to the incoming message " +
							"could not be found. Please set the OriginalContentMIC and OriginalMDNOptions and try again.";
						throw new EngineException(615, message);
					}
				}
				catch (Exception ex)
				{
					throw new EngineException(614,
						EngineException.GetMessage(
							ex));
				}
			}
			DebugInfo += "[AS2Sender] VerifyReceipt called.\r\n";
			DebugInfo = DebugInfo + "[AS2Sender] AS2From: " +
				As2From + CrLf;
			DebugInfo = DebugInfo + "[AS2Sender] AS2To: " +
				As2To + CrLf;
			if (CurrentInSitu != null)
			{
				DebugInfo += "[AS2Sender, InSitu] There is a current InSitu test. \r\n";
			}
			else
			{
				DebugInfo += "[AS2Sender] There is not a current InSitu test.\r\n";
			}
			if (!logger.IsDirectoryEmpty() && !logger.HasLogFilePath())
			{
				logger.CreateLogFile();
			}
			if (IsLogEnabled(StatusLogTag))
			{
				logger.WriteString(".log",
					"MDN verification requested.\r\n");
				logger.WriteString(".log",
					"Original message Id: " + ReceivedMdn.GetOriginalMessageId() + CrLf);
				if ((GetOriginalMic() != null) && !GetOriginalMic().Equals(""))
				{
					logger.WriteString(".log",
						"Original message MIC: " + GetOriginalMic() + CrLf);
				}
				logger.WriteString(".log", "MDN Options: " + MdnOptions + CrLf);
			}
			try
			{
				CheckReceipt(true, true);
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log",
						"The receipt was successfully verified.");
				}
			}
			catch (Exception ex)
			{
				if (IsLogEnabled(ErrorLogTag))
				{
					logger.WriteString(".err",
						"FAILURE: " +
						EngineException.GetMessage(ex));
				}
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log",
						"FAILURE: " +
						EngineException.GetMessage(ex));
				}
				if (ex is EngineException)
				{
					throw (EngineException)ex;
				}
				throw new EngineException(ex);
			}
			// The disposition headers are parsed into the base-class list ParsedHeaders. The MIC header
			// must still be present and hold a comma. The part before the comma is returned.
			HeaderEncoder2.ParseHeaders(ParsedHeaders, ReceivedMdn.GetDispositionMessage());
			string micHeader = SecureMailMessage.FindHeaderValue(ParsedHeaders, "Received-Content-MIC");
			if (micHeader.Equals(""))
			{
				string message = "A Message Integrity Check was requested, but not provided in the MDN.";
				throw new EngineException(521,
					message);
			}
			commaIndex = micHeader.IndexOf(',');
			if (commaIndex == -1)
			{
				throw new EngineException(523,
					"Unable to parse Message Integrity Check.");
			}
			return StringUtil.Substring(micHeader, 0, commaIndex).Trim();
		}

		/// <summary>
		/// Finds the InSitu test whose recipient and originator match As2To and As2From; DebugInfo
		/// collects the lookup's messages.
		/// </summary>
		protected internal virtual SpecDefinition GetInSituTest()
		{
			return CreateInSituTest(As2To, As2From);
		}

		internal SpecDefinition CreateInSituTest(string recipient, string originator)
		{
			return As2ReceiverControl.FindInSituFile(recipient, originator, false, InSituSettings, ref DebugInfo);
		}

		/// <summary>
		/// Creates the InSitu settings from the directory fields and looks up a test. A test with a
		/// source file makes that file, under the request directory, the PartnerCert used to verify
		/// receipts.
		/// </summary>
		private void InitInSitu()
		{
			InSituSettings = new InSituInfo();
			InSituSettings.SetDataDirectory(DataDirectory);
			InSituSettings.SetRequestDirectory(InSituRequestDir);
			InSituSettings.SetPayloadDirectory(InSituPayloadDir);
			InSituSettings.SetStatusDirectory(InSituStatusDir);
			InSituSettings.SetArchiveDirectory(InSituArchiveDir);
			InSituSettings.SetLogDirectory(InSituLogDir);
			InSituSettings.SetMyId(InSituMyId);
			CurrentInSitu = GetInSituTest();
			if (CurrentInSitu != null)
			{
				DebugInfo += "[AS2Sender, InSitu] Found an InSitu test request.\r\n";
				if (CurrentInSitu.source != null && CurrentInSitu.source != "")
				{
					PartnerCert = new CertificateHandle(
						System.IO.Path.Combine(InSituRequestDir,
							CurrentInSitu.source));
				}
			}
		}

		/// <summary>
		/// Reads the current HTTP request's headers and body as an MDN and stores it through
		/// SetReceivedMdn; verification is left to VerifyAsyncReceipt.
		/// </summary>
		public virtual void SendFromHttpContext()
		{
			HttpRequestReader reader = new HttpRequestReader(httpContext);
			SetReceivedMdn(new MdnMessage(
				reader.GetHeaderText(),
				reader.GetBody(),
				false));
		}

		public static string ReplaceText(string text, string oldValue, string newValue)
		{
			return text.Replace(oldValue, newValue);
		}

		/// <summary>
		/// Unfolds continuation lines: "a\r\n b" becomes "a b" and "a\r\n\tb" becomes "a\tb".
		/// </summary>
		public static string UnfoldHeader(string value)
		{
			return ReplaceText(ReplaceText(value, "\r\n ", " "),
				"\r\n\t", "\t");
		}

		/// <summary>
		/// Values without a space, backslash or quote pass unchanged. Otherwise backslashes are
		/// doubled before quotes are escaped, so the added escape backslashes are not doubled, and
		/// the result is wrapped in quotes: My "Co" becomes "My \"Co\"". Null and "" are returned
		/// as given.
		/// </summary>
		public static string QuoteHeaderValue(string value)
		{
			if ((value == null) || (value.Length == 0))
			{
				return value;
			}
			int spaceIndex = value.IndexOf(" ", StringComparison.Ordinal);
			int backslashIndex = value.IndexOf("\\", StringComparison.Ordinal);
			int quoteIndex = value.IndexOf("\"", StringComparison.Ordinal);
			if ((spaceIndex == -1) && (backslashIndex == -1) && (quoteIndex == -1))
			{
				return value;
			}
			string escaped = ReplaceText(value, "\\",
				"\\\\");
			escaped = ReplaceText(escaped, "\"",
			"\\\"");
			return "\"" + escaped + "\"";
		}

		/// <summary>
		/// Reverses QuoteHeaderValue for values that start with a quote: the surrounding quotes are
		/// removed, then \" becomes " and \\ becomes \. A value without a closing quote loses only
		/// the opening one, and values not starting with a quote are returned as given.
		/// </summary>
		public static string UnquoteHeaderValue(string value)
		{
			if ((value == null) || (value.Length == 0))
			{
				return value;
			}
			if (value[0] != '"')
			{
				return value; // No quotes.
			}
			string result = value.Trim();
			if (value[value.Length - 1] == '"')
			{
				result = StringUtil.Substring(result, 1, result.Length - 1);
			} // Missing trailing quote, strip the leading quote only.
			else
			{
				result = StringUtil.Substring(result, 1, result.Length);
			}
			result = ReplaceText(result, "\\\"", "\"");
			result = ReplaceText(result, "\\\\", "\\");
			return result;
		}

		protected internal virtual string GetOriginatorId()
		{
			return As2From;
		}

		protected internal virtual string GetRecipientId()
		{
			return As2To;
		}

		/// <summary>
		/// Handles named configuration items: a query returns the current value as text and a set
		/// returns "". Unmatched names go to the base class, including the query-only names
		/// MessageHeaders, CEMRequestId and MDNDisposition when used as sets. GetSSLUrl,
		/// PostToFile, MDNFile and InSitu-Start perform an action instead of storing a value.
		/// </summary>
		protected internal override string ApplyProperty(ConfigItem item)
		{
			if (item.Is("AS2Version"))
			{
				if (item.IsQuery())
				{
					return GetAs2Version();
				}
				SetAs2Version(item.GetValue());
			}
			else if (item.Is("AuthScheme"))
			{
				if (item.IsQuery())
				{
					return GetAuthScheme() + "";
				}
				SetAuthScheme(item.GetInt());
			}
			else if (item.Is("BinarySignature"))
			{
				if (item.IsQuery())
				{
					return binarySignature + "";
				}
				binarySignature = item.GetBool();
			}
			else if (item.Is("Data-Dir"))
			{
				// Data-Dir and the InSitu directory items have no query branch.
				DataDirectory = item.GetValue();
			}
			else if (item.Is("DebugInfo"))
			{
				// DebugInfo returns the accumulated text for sets as well as queries.
				return DebugInfo;
			}
			else if (item.Is("AcceptAnySignerCert"))
			{
				if (item.IsQuery())
				{
					return GetAcceptAnySignerCert() + "";
				}
				SetAcceptAnySignerCert(item.GetBool());
			}
			else if (item.Is("FollowRedirects"))
			{
				if (item.IsQuery())
				{
					return GetFollowRedirects() + "";
				}
				SetFollowRedirects(item.GetInt());
			}
			else if (item.Is("From"))
			{
				if (item.IsQuery())
				{
					return GetFrom();
				}
				SetFrom(item.GetValue());
			}
			else if (item.Is("GetSSLUrl"))
			{
				if (item.IsQuery())
				{
					return "";
				}
				// Fetches the server certificate for the URL given as the value; the query form
				// returns "".
				FetchServerCertificate(item.GetValue());
			}
			else if (item.Is("InSitu-Archive-Dir"))
			{
				InSituArchiveDir = item.GetValue();
			}
			else if (item.Is("InSitu-File"))
			{
				// The directories and InSitu-MyId must already be set, because their current
				// values are copied before the file is loaded.
				InSituSettings = new InSituInfo();
				InSituSettings.SetMyId(InSituMyId);
				InSituSettings.SetDataDirectory(DataDirectory);
				InSituSettings.SetRequestDirectory(InSituRequestDir);
				InSituSettings.SetPayloadDirectory(InSituPayloadDir);
				InSituSettings.SetStatusDirectory(InSituStatusDir);
				InSituSettings.SetArchiveDirectory(InSituArchiveDir);
				InSituSettings.SetLogDirectory(InSituLogDir);
				InSituSettings.LoadFile(item.GetValue());
				DebugInfo = DebugInfo + "[AS2Sender, InSitu] -- InSitu log info from parsing test: \r\n" +
					InSituSettings.DebugInfo;
			}
			else if (item.Is("InSitu-Log-Dir"))
			{
				InSituLogDir = item.GetValue();
			}
			else if (item.Is("InSitu-MyId"))
			{
				InSituMyId = item.GetValue();
			}
			else if (item.Is("InSitu-Originator"))
			{
				// Needs InSituSettings from InSitu-File or SetInSituInfo; the recipient item below
				// has the same need.
				return InSituSettings.GetOriginator();
			}
			else if (item.Is("InSitu-Payload-Dir"))
			{
				InSituPayloadDir = item.GetValue();
			}
			else if (item.Is("InSitu-Recipient"))
			{
				return InSituSettings.GetRecipient();
			}
			else if (item.Is("InSitu-Request-Dir"))
			{
				InSituRequestDir = item.GetValue();
			}
			else if (item.Is("InSitu-Start"))
			{
				DebugInfo += "[AS2Sender, InSitu] Starting InSitu test.";
				// InSitu-Start needs settings from InSitu-File or SetInSituInfo.
				if (InSituSettings == null)
				{
					throw new EngineException(0,
						"InSituInfo is null.");
				}
				return InSituSettings.Start(this);
			}
			else if (item.Is("InSitu-Status-Dir"))
			{
				InSituStatusDir = item.GetValue();
			}
			else if (item.Is("LogOptions"))
			{
				if (item.IsQuery())
				{
					return GetLogOptions();
				}
				// Lowercased so that IsLogEnabled's case-sensitive search matches the lowercase
				// tag names.
				SetLogOptions(item.GetValue().ToLower(CultureInfo.InvariantCulture));
			}
			else if (item.Is("Password"))
			{
				if (item.IsQuery())
				{
					return GetPassword();
				}
				SetPassword(item.GetValue());
			}
			else if (item.Is("PostToFile"))
			{
				if (item.IsQuery())
				{
					return "";
				}
				// The value is "<path>" or "<path>;<mode>". For example, "out.bin;cemreq" writes a
				// certificate-exchange request into out.bin, and sendMode is restored afterwards.
				string target = item.GetValue();
				string mode = "";
				int separator = target.IndexOf(";", StringComparison.Ordinal);
				if (separator > 0)
				{
					mode = StringUtil.Substring(target, separator + 1);
					target = StringUtil.Substring(target, 0, separator);
				}
				if (StringUtil.EqualsIgnoreCase(mode, "cemreq"))
				{
					sendMode = SendModeCemRequest;
				}
				else if (StringUtil.EqualsIgnoreCase(mode, "cemres"))
				{
					sendMode = SendModeCemResponse;
				}
				try
				{
					PostToFile(target);
				}
				finally
				{
					sendMode = SendModeNormal;
				}
			}
			else if (item.Is("IncludeHeaders"))
			{
				if (item.IsQuery())
				{
					if (!includeHeaders)
					{
						return "False";
					}
					return "True";
				}
				includeHeaders = item.GetBool();
			}
			else if (item.Is("MDNFile"))
			{
				if (item.IsQuery())
				{
					return "";
				}
				// Only loads the MDN; VerifyAsyncReceipt must be called to check it.
				LoadMdnFile(item.GetValue());
			}
			else if (item.Is("MessageHeaders") && item.IsQuery())
			{
				// PostToFile fills this when IncludeHeaders is false.
				return messageHeaders;
			}
			else if (item.Is("Subject"))
			{
				if (item.IsQuery())
				{
					return GetSubject();
				}
				SetSubject(item.GetValue());
			}
			else if (item.Is("User"))
			{
				if (item.IsQuery())
				{
					return GetUser();
				}
				SetUser(item.GetValue());
			}
			else if (item.Is("UserAgent"))
			{
				if (item.IsQuery())
				{
					return GetUserAgent();
				}
				SetUserAgent(item.GetValue());
			}
			else if (item.Is("EncodedMessageId"))
			{
				if (item.IsQuery())
				{
					return EncodedMessageId;
				}
				EncodedMessageId = item.GetValue();
			}
			else if (item.Is("HashLogNames"))
			{
				if (item.IsQuery())
				{
					return hashLogNames + "";
				}
				hashLogNames = item.GetBool();
			}
			else if (item.Is("QuoteEncodedMessageId"))
			{
				if (item.IsQuery())
				{
					return quoteEncodedMessageId + "";
				}
				quoteEncodedMessageId = item.GetBool();
			}
			else if (item.Is("EncodeToTempDir"))
			{
				if (item.IsQuery())
				{
					return encodeToTempDir;
				}
				encodeToTempDir = item.GetValue();
			}
			else if (item.Is("LogFilename"))
			{
				if (item.IsQuery())
				{
					return GetLogFilename();
				}
				SetLogFilename(item.GetValue());
			}
			else if (item.Is("SendContentTransferEncoding"))
			{
				if (item.IsQuery())
				{
					return sendContentTransferEncoding + "";
				}
				sendContentTransferEncoding = item.GetBool();
			}
			else if (item.Is("CompressFirst"))
			{
				if (item.IsQuery())
				{
					return Security.GetCompressFirst() + "";
				}
				Security.SetCompressFirst(
					item.GetBool());
			}
			else if (item.Is("UsePSS"))
			{
				if (item.IsQuery())
				{
					return Security.GetSuppressErrors() + "";
				}
				Security.SetSuppressErrors(item.GetBool());
			}
			else if (item.Is("LogDebug"))
			{
				if (item.IsQuery())
				{
					return logger.IsEnabled() + "";
				}
				logger.SetSuppressed(item.GetBool());
			}
			else if (item.Is("LogHeadersToSeparateFile"))
			{
				if (item.IsQuery())
				{
					return logHeadersToSeparateFile + "";
				}
				logHeadersToSeparateFile = item.GetBool();
			}
			// CEM Parameters
			else if (item.Is("CEMRequestId") && item.IsQuery())
			{
				return certExchange.GetRequestId();
			}
			else if (item.Is("CEMNormalizeIssuer"))
			{
				if (item.IsQuery())
				{
					return certExchange.GetIncludeDetails() + "";
				}
				certExchange.SetIncludeDetails(item.GetBool());
			}
			else if (item.Is("SSLAcceptServerCertType"))
			{
				if (item.IsQuery())
				{
					return sslAcceptServerCertType + "";
				}
				sslAcceptServerCertType = item.GetInt();
			}
			else if (item.Is("ReceiptSignerCertType"))
			{
				if (item.IsQuery())
				{
					return receiptSignerCertType + "";
				}
				receiptSignerCertType = item.GetInt();
			}
			else if (item.Is("CustomData"))
			{
				if (item.IsQuery())
				{
					return customData;
				}
				customData = item.GetValue();
			}
			else if (item.Is("MDNDisposition") && item.IsQuery())
			{
				if (ReceivedMdn != null)
				{
					return ReceivedMdn.GetTag();
				}
				return "";
			}
			else if (item.Is("AllowMDNWarnings"))
			{
				if (item.IsQuery())
				{
					return allowMdnWarnings + "";
				}
				allowMdnWarnings = item.GetBool();
			}
			else if (item.Is("WrapDigestInfo"))
			{
				if (item.IsQuery())
				{
					return Security.GetValidateChain() + "";
				}
				Security.SetValidateChain(
					item.GetBool());
			}
			else if (item.Is("UseOAEP"))
			{
				if (item.IsQuery())
				{
					return Security.GetPadding() + "";
				}
				Security.SetPadding(item.GetBool());
			}
			else if (item.Is("NormalizeMIC"))
			{
				if (item.IsQuery())
				{
					return normalizeMic + "";
				}
				normalizeMic = item.GetBool();
			}
			else if (item.Is("RSAHashAlgorithm") ||
				item.Is("OAEPRSAHashAlgorithm"))
			{
				if (item.IsQuery())
				{
					return GetRsaHashAlgorithm() ?? "";
				}
				SetRsaHashAlgorithm(item.GetValue());
			}
			else if (item.Is("MGF1HashAlgorithm") ||
				item.Is("OAEPMGF1HashAlgorithm"))
			{
				if (item.IsQuery())
				{
					return GetMgf1HashAlgorithm() ?? "";
				}
				SetMgf1HashAlgorithm(item.GetValue());
			}
			else if (item.Is("OAEPParams"))
			{
				if (item.IsQuery())
				{
					return GetOaepParams() ?? "";
				}
				SetOaepParams(item.GetValue());
			}
			else if (item.Is("ApplyB64Encoding"))
			{
				if (item.IsQuery())
				{
					return applyB64Encoding + "";
				}
				applyB64Encoding = item.GetBool();
			}
			else if (item.Is("AcceptAnyHashAlgorithm"))
			{
				if (item.IsQuery())
				{
					return acceptAnyHashAlgorithm + "";
				}
				acceptAnyHashAlgorithm = item.GetBool();
			}
			else if (item.Is("RequiredSignatureAlgorithms"))
			{
				if (item.IsQuery())
				{
					return requiredSignatureAlgorithms;
				}
				requiredSignatureAlgorithms = item.GetValue();
			}
			else if (item.Is("UseQuotesInHeaders"))
			{
				if (item.IsQuery())
				{
					return useQuotesInHeaders + "";
				}
				useQuotesInHeaders = item.GetBool();
			}
			else if (item.Is("UseNewSMIMEErrorCodes"))
			{
				if (item.IsQuery())
				{
					return ErrorCodes.IsOffsetEnabled() + "";
				}
				// This changes ErrorCodes' setting rather than a field of this sender, and the set
				// form returns at once.
				ErrorCodes.SetOffsetEnabled(
					item.GetBool());
				return "";
			}
			else if (item.Is("LazyCreateLogFile"))
			{
				if (item.IsQuery())
				{
					return logger.IsAppending() + "";
				}
				logger.SetCreateOnOpen(item.GetBool());
				return "";
			}
			else
			{
				return base.ApplyProperty(item);
			}
			return "";
		}

		/// <summary>
		/// Reads input to its end, closes it, and returns a new stream over the same bytes, with
		/// contentLength set to the byte count. Without encodeToTempDir the bytes stay in memory;
		/// otherwise they go to a new temporary file, and tempFile leaves its deletion to the
		/// caller. An IOException becomes code 751.
		/// </summary>
		private Core.StreamHelper BufferContent(Core.StreamHelper input)
		{
			// Cleared first so that a memory-buffered send does not delete a file left from an
			// earlier call.
			tempFile = null;
			Core.FileOutputStream output = null;
			int read;
			read = 0;
			contentLength = 0L;
			try
			{
				if ((encodeToTempDir == null) ||
					(encodeToTempDir.Length == 0))
				{
					// Don't use temp files.
					ByteBuffer buffer = new ByteBuffer();
					byte[] chunk = new byte[65536];
					while ((read = input.Read(chunk, 0, chunk.Length)) > 0)
					{
						buffer.Append(chunk, 0, read);
						contentLength += read;
					}
					return new Core.MemoryReadStream(buffer.ToArray(),
						0, buffer.Length());
				}
				else // Use temp files.
				{
					tempFile =
						Core.FilePath.CreateTempFile(
							encodeToTempDir);
					output = new Core.FileOutputStream(tempFile, false);
					byte[] chunk = new byte[4096];
					while ((read = input.Read(chunk, 0, chunk.Length)) > 0)
					{
						output.Write(chunk, 0, read);
						contentLength += read;
					}
					output.Flush();
					output.Close();
					return new Core.FileInputStream(tempFile);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(751,
					EngineException.GetMessage(ex));
			}
			finally
			{
				if (output != null)
				{
					try { output.Close(); output = null; }
					catch (System.IO.IOException) { }
				}
				if (input != null)
				{
					try { input.Close(); input = null; }
					catch (System.IO.IOException) { }
				}
			}
		}

		/// <summary>
		/// Builds a multipart/related body with the main content as part 0 and each attachment
		/// after it, and stores the matching Content-Type in ContentTypeHeader for
		/// BuildTransmission. With two attachments the parts get Content-IDs &lt;mime-part-0&gt; to
		/// &lt;mime-part-2&gt;, and the header's start parameter names &lt;mime-part-0&gt;. The
		/// content stream is closed and the shared builder's parts are cleared whether or not the
		/// build succeeds.
		/// </summary>
		private Core.StreamHelper BuildAttachmentsBody(
			Core.StreamHelper content)
		{
			if (content == null)
			{
				throw new EngineException(613, "EDI Data not specified.");
			}
			byte[] encoded = null;
			int offset;
			try
			{
				ContentTypeParser mainPart = new ContentTypeParser(content);

				// useQuotesInHeaders decides whether the name and filename parameters are quoted.
				if (useQuotesInHeaders)
				{
					mainPart.SetDisposition(
						"attachment; name=\"" + OutgoingFile.GetFileName() +
						"\"; filename=\"" + OutgoingFile.GetFileName() + "\"");
				}
				else
				{
					mainPart.SetDisposition(
						"attachment; name=" + OutgoingFile.GetFileName() +
						"; filename=" + OutgoingFile.GetFileName());
				}
				// A main part without a content type goes out as application/octet-stream.
				if ((OutgoingFile.GetContentType() != null) &&
					!OutgoingFile.GetContentType().Equals(""))
				{
					mainPart.SetContentType(OutgoingFile.GetContentType());
				}
				else
				{
					mainPart.SetContentType("application/octet-stream");
				}
				Core.ObjectList parts =
					mimeBuilder.GetParts();
				parts.Clear();
				parts.Add(mainPart);
				for (int i = 0; i < attachments.Size(); i++)
				{
					MessageContent attachment = (MessageContent)attachments.Get(i);
					ContentTypeParser part = new ContentTypeParser();
					// An attachment with a stream is sent from that stream, with its file name and
					// an "attachment" disposition. Otherwise its file name is read as a data file
					// path.
					if (attachment.GetContentStream() != null)
					{
						part.SetContentStream(attachment.GetContentStream());
						part.SetFileName(attachment.GetFileName());
						part.SetDisposition("attachment");
					}
					else
					{
						part.SetDataFile(attachment.GetFileName());
					}
					// When the attachment names a transfer encoding and the part has no file name
					// yet, the encoding name is used as its file name.
					if (!StringUtil.IsNullOrEmpty(attachment.GetTransferEncodingName()))
					{
						// If attribute specifies a transfer encoding, apply it.
						part.ApplyTransferEncoding(attachment.GetTransferEncodingName());
						if (StringUtil.IsNullOrEmpty(part.GetFileName()))
						{
							part.SetFileName(attachment.GetTransferEncodingName());
						}
					}
					string contentType = attachment.GetContentType();
					if (contentType != null && contentType.Length > 0)
					{
						part.SetContentType(attachment.GetContentType());
					}
					parts.Add(part);
				}
				for (int i = 0;
					i < parts.Size();
					i++)
				{
					ContentTypeParser part =
						(ContentTypeParser)parts.Get(i);
					// Part headers are reset, and each part gets a positional Content-ID plus
					// encoding code 2 with applyB64Encoding, otherwise 4.
					part.SetHeaders("");
					part.SetContentId("<mime-part-" + i + ">");
					if (applyB64Encoding)
					{
						part.SetEncoding(2);
					}
					else
					{
						part.SetEncoding(4);
					}
				}
				mimeBuilder.Build();
				if (useQuotesInHeaders)
				{
					ContentTypeHeader = "multipart/related;  boundary=\"" + mimeBuilder.GetBoundary() + "\";  start=\"" + mainPart.GetContentId() + "\";  type=\"" +
						mainPart.GetContentType() + "\"";
				}
				else
				{
					ContentTypeHeader = "multipart/related;  boundary=" + mimeBuilder.GetBoundary() + ";  start=" + mainPart.GetContentId() + ";  type=" +
					mainPart.GetContentType();
				}
				encoded = mimeBuilder.GetMessage();
			}
			finally
			{
				try { content.Close(); } catch (System.IO.IOException) { }
				mimeBuilder.ClearParts();
			}
			offset = 0;
			// A leading CRLF from the builder is skipped, so the body starts at the first boundary
			// line.
			if ((encoded[0] == '\r') &&
				(encoded[1] == '\n'))
			{
				offset = 2;
			}
			return new Core.MemoryReadStream(encoded, offset, encoded.Length - offset);
		}

		/// <summary>
		/// Builds the certificate-exchange body: an application/ediint-cert-exchange+xml part with
		/// the XML and, for a request only, one certs-only pkcs7-mime part per detail. The boundary
		/// is handed back through boundaryHolder[0], a one-element array used as an output slot,
		/// because BuildTransmission needs it for the Content-Type header.
		/// </summary>
		private Core.StreamHelper BuildCemBody(string[] boundaryHolder)
		{
			bool isRequest = sendMode == SendModeCemRequest;
			Core.ObjectList details = certExchange.GetCertificates();
			// The document names As2From as the partner.
			certExchange.SetPartnerName(As2From);
			string xml = isRequest ? certExchange.BuildRequestXml() : certExchange.BuildResponseXml();
			RequestContextBase builder = new RequestContextBase(null, new object());
			Core.ObjectList parts =
				builder.GetParts();
			builder.SetHeadersEnabled(false);
			//
			// Add XML part.
			//
			ContentTypeParser xmlPart = new ContentTypeParser();
			xmlPart.SetBody(
				StringUtil.GetBytes(
					xml));
			xmlPart.SetContentType("application/ediint-cert-exchange+xml");
			xmlPart.SetContentId("<" + CertificateExchangeDocument.GenerateRequestId() + ".xml>");
			xmlPart.SetContentDescription("");
			parts.Add(xmlPart);
			//
			// Add X.509 parts.
			//
			for (int i = 0; isRequest && (i < details.Size()); i++)
			{
				TradingPartnerCertificate detail = (TradingPartnerCertificate)details.Get(
					i);
				ContentTypeParser certPart = new ContentTypeParser();
				certPart.SetBody(detail.GetRawP7b());
				certPart.SetContentType(
					"application/pkcs7-mime; smime-type=certs-only");
				certPart.SetContentId("<" + detail.GetContentId() + ">");
				certPart.SetContentDescription("");
				parts.Add(certPart);
			}

			builder.Build();
			boundaryHolder[0] = builder.GetBoundary();
			return new Core.MemoryReadStream(builder.GetMessage());
		}

		/// <summary>
		/// Resolves a named token into builder: "AS2To", "MessageId" and "CustomData"
		/// (case-insensitive) append their value and return true, and any other name returns false.
		/// For MessageId "&lt;abc@host&gt;" the brackets are dropped; with hashLogNames off,
		/// EncodePartnerDirectory("abc@host") is appended, in braces when quoteEncodedMessageId is
		/// set. EncodedMessageId keeps the result, or "NULL" for an empty id.
		/// </summary>
		public virtual bool TryAddTransactionId(Core.TextBuilder builder, string name)
		{
			if (StringUtil.EqualsIgnoreCase(name, "AS2To"))
			{
				builder.Append(As2To);
			}
			else if (StringUtil.EqualsIgnoreCase(name, "MessageId"))
			{
				string id = MessageId;
				if ((id == null) || (id.Length == 0))
				{
					EncodedMessageId = "NULL";
				}
				else
				{
					int start = 0;
					if (id.Length > 0 && id[0] == '<')
					{ start++; }
					int end = id.Length;
					if (id[end - 1] == '>')
					{ end--; }
					id = StringUtil.Substring(id, start, end);
					if (hashLogNames)
					{
						EncodedMessageId = ComputeSha1Id(id);
					}
					else
					{
						EncodedMessageId =
							ProfileManager.EncodePartnerDirectory(id);
					}
				}
				if (quoteEncodedMessageId)
				{
					builder.Append("{" + EncodedMessageId + "}");
				}
				else
				{
					builder.Append(EncodedMessageId);
				}
			}
			else if (StringUtil.EqualsIgnoreCase(name, "CustomData"))
			{
				builder.Append(customData);
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Both paths are made absolute, and the directory gets a trailing separator so that a
		/// sibling such as "info2" does not pass as inside "info". With directory "/data/info", the
		/// name "../x" resolves to "/data/x" and returns false, while "abc" returns true. An empty
		/// name returns false.
		/// </summary>
		private static bool IsFileInDirectory(string directory, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}
			string basePath = System.IO.Path.GetFullPath(directory);
			string separator = System.IO.Path.DirectorySeparatorChar.ToString();
			if (!basePath.EndsWith(separator, StringComparison.Ordinal))
			{
				basePath += separator;
			}
			string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, name));
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}

		/// <summary>
		/// The file-name form of an id is a SHA-1 digest of its bytes, encoded by StringUtil.Encode
		/// with format 8.
		/// </summary>
		public static string ComputeSha1Id(string value)
		{
			// Any failure while hashing or encoding is rethrown wrapped in an EngineException, so
			// callers see only that type.
			try
			{
				byte[] hash = CipherFactory.CreateHash("sha1").ComputeHash(
					StringUtil.GetBytes(value));
				value = StringUtil.GetString(StringUtil.Encode(8, hash));
			}
			catch (Exception ex)
			{
				throw new EngineException(ex);
			}
			return value;
		}

		/// <summary>
		/// Builds the outgoing request with request logging on. Callers post the returned stream
		/// themselves, as SendCemRequest and ResendLastMessage do, or write it to a file, as
		/// PostToFile does.
		/// </summary>
		public Core.StreamHelper PrepareOutgoing()
		{
			return BuildTransmission(true);
		}

		/// <summary>
		/// Assembles the outgoing body and headers and returns the stream to send, piped through
		/// Security when signing, encryption or compression is on. Callers read Security.GetDigest
		/// only after consuming that stream. logRequest is false only for RestartVerifyMdn, which
		/// stores the body in files and logs it when it is sent.
		/// </summary>
		private Core.StreamHelper BuildTransmission(bool logRequest)
		{
			// MicDigest starts empty so that a MIC from a previous send is not reused.
			MicDigest = null;
			SetAttachedFile(null);
			DebugInfo += "[ --- CAS2Sender --- ]\r\n";
			DebugInfo = DebugInfo + " AS2From = " +
				As2From + CrLf;
			DebugInfo = DebugInfo + " AS2To = " +
				As2To + CrLf;
			DebugInfo = DebugInfo + " URL: " +
				GetUrl() + CrLf;
			// Each build opens a new log file when a log directory is set.
			if (!logger.IsDirectoryEmpty())
			{
				logger.CreateLogFile();
			}
			else
			{
				logger.ResetLogFilePath();
			}
			if (!As2FromHeaderName.Equals("") && As2From.Equals(""))
			{
				throw new EngineException(651,
					"You must set AS2From before posting.");
			}
			if (!As2ToHeaderName.Equals("") && As2To.Equals(""))
			{
				throw new EngineException(651,
					"You must set AS2To before posting.");
			}
			Core.StreamHelper content;
			string[] boundaryHolder;
			// InSitu item files are written with an empty response before the send.
			if (CurrentInSitu != null && CurrentInSitu.leftGroup.items != null)
			{
				for (int i = 0; i < CurrentInSitu.leftGroup.items.Count; i++)
				{
					SizedElement log = (SizedElement)CurrentInSitu.leftGroup.items[i];
					WriteInSituFile("", log, false);
				}
			}
			content = null;
			boundaryHolder = new string[] { "" };
			if (sendMode == SendModeNormal)
			{
				// Content comes from OutgoingFile's data source first, then from the file path
				// held in its content id, then from its in-memory data. If none of these is
				// present, content stays null, and an attachment build rejects that.
				content = OutgoingFile.GetDataSource();
				if (content == null)
				{
					if ((OutgoingFile.GetContentId() != null) &&
						(OutgoingFile.GetContentId().Length > 0))
					{
						try
						{
							content = new Core.FileInputStream(OutgoingFile.GetContentId());
						}
						catch (System.IO.IOException ex)
						{
							string message = "Could not open EDI data file: " +
								EngineException.GetMessage(ex);
							throw new EngineException(ex, ErrorReadFailed, message);
						}
					}
					else if (OutgoingFile.GetData() != null)
					{
						content = new Core.MemoryReadStream(OutgoingFile.GetData());
					}
				}
				if (attachments.Size() > 0)
				{
					content = BuildAttachmentsBody(content);
				}
			}
			else
			{
				content = BuildCemBody(boundaryHolder);
			}
			// The signature algorithm must be settled before SetMicAlgorithm reads it.
			SetDefaultSignatureAlgorithm();
			SetMicAlgorithm();
			// The base post data and start byte are reset, so nothing from an earlier request
			// carries over into this stream-based send.
			SetPostData(null);
			SetStartByte(0L);
			if (lastMessageId.Equals(MessageId))
			{
				ResetMessageId();
			}
			lastMessageId = MessageId;
			ApplyCustomHeaders();
			OutgoingHeaders = BuildMessageHeaders();
			// Encryption needs both a recipient and a cipher name, while signing needs only a
			// signer certificate.
			bool encrypt = GetEncryptionCerts().Size() > 0 && !GetEncryptionAlgorithm().Equals("");
			bool sign = GetSigningCertificate() != null;
			bool compress = GetCompressionFormat() == CompressionGzip;
			DebugInfo = DebugInfo + "[AS2Sender] Sign: " + sign.ToString() +
			" Encrypt: " + encrypt.ToString() +
			" Compress: " + compress.ToString() + CrLf;
			if (IsLogEnabled(StatusLogTag))
			{
				if (!GetUrl().Equals(""))
				{
					logger.WriteString(".log", "OUTGOING TRANSMISSION TO " +
						GetUrl() + CrLf);
				}
				logger.WriteString(".log", "Originator: " + GetOriginatorId() + CrLf);
				logger.WriteString(".log", "Recipient: " + GetRecipientId() + CrLf);
				logger.WriteString(".log", "Signature: " +
					(sign ? "on (" + GetSignatureAlgorithm() + ")" : "off") +
					CrLf);
				logger.WriteString(".log", "Encryption: " +
					(encrypt ? "on (" + GetEncryptionAlgorithm() + ")" : "off") +
					CrLf);
				logger.WriteString(".log", "Compression: " +
					(compress ? "on" : "off") + CrLf);
				logger.WriteString(".log", "Filename: " +
					OutgoingFile.GetFileName() + CrLf);
				logger.WriteString(".log", "MDN Requested: ");
				if (!MdnTo.Equals("") &&
					ReceiptDeliveryOption.Equals(""))
				{
					logger.WriteString(".log", "Synchronous\r\n");
				}
				else if (!MdnTo.Equals(""))
				{
					logger.WriteString(".log", "Asynchronous: " + ReceiptDeliveryOption + CrLf);
				}
				else
				{
					logger.WriteString(".log", "None\r\n");
				}
				if (!MdnTo.Equals(""))
				{
					logger.WriteString(".log", "MDN Signature: " +
						(MdnOptions.ToLower(CultureInfo.InvariantCulture).
							IndexOf("signed-receipt-protocol", StringComparison.Ordinal) != -1 ? "on"
							: "off"));
				}
			}
			// Security gets the logger only when payload logging is on.
			Security.SetLogger(
				IsLogEnabled(PayloadLogTag) ? logger : null);
			Security.SetHashName(GetRsaHashAlgorithm());
			Security.SetKeyIdentifier(GetMgf1HashAlgorithm());
			Security.SetRecipientKey(GetOaepParams());
			// The ".dat" log records the content as it is read, before any signing or encryption.
			if (IsLogEnabled(PayloadLogTag))
			{
				content = new LoggingStream(content, logger, ".dat");
			}
			if (!sign && !encrypt && !compress)
			{
				// No signing, no encryption, no compression.
				if (applyB64Encoding)
				{
					// With base64 but no security, the body is built as a MIME part over a
					// DigestStream. micAlgorithm is forced to 1, so the MIC is reported and
					// checked as sha1 whatever SignatureAlgorithm says, and MicDigest is the
					// base64 text of that digest. The whole body is then held in memory.
					DigestStream digestStream =
						new DigestStream(content, "", 1);
					Core.MemoryOutputStream output =
						new Core.MemoryOutputStream();
					RequestContextBase builder = new RequestContextBase(null, syncRoot);
					ContentTypeParser part =
						new ContentTypeParser();
					part.SetEncoding(
						2);
					if (ContentTypeHeader.Equals(""))
					{
						part.SetContentType(
							OutgoingFile
								.GetContentType());
					}
					else
					{
						part.SetContentType(
							ContentTypeHeader);
					}
					part.SetContentStream(digestStream);
					builder.GetParts().Add(part);
					builder.BuildTo(output);
					OutgoingHeaders += builder.GetHeaders();
					micAlgorithm = 1;
					MicDigest = StringUtil.Base64Encode(
						digestStream.GetDigest(),
						false);
					content =
						ReadStreamBytes(
							output);
				}
				else
				{ // Standard, unsigned, raw data.
					// Raw data still passes through Security with every option off, and
					// Security.GetDigest later provides the MIC from it; the Content-Disposition
					// and Content-Type headers are added here instead.
					content = Security.CreateOutputStream(content, false, false, false, "",
						false, micAlgorithm);
					if (sendMode == SendModeNormal)
					{
						if (!OutgoingFile.GetFileName().Equals(""))
						{
							if (useQuotesInHeaders)
							{
								OutgoingHeaders += SecureMailMessage.FormatHeaderLineFull(
									"Content-Disposition",
									"Attachment; filename=\"" + OutgoingFile.GetFileName() +
									"\"");
							}
							else
							{
								OutgoingHeaders += SecureMailMessage.FormatHeaderLineFull(
									"Content-Disposition",
									"Attachment; filename=" +
									OutgoingFile.GetFileName());
							}
						}
						// A ContentTypeHeader, set by BuildAttachmentsBody or by hand, overrides
						// the file's own content type.
						if (ContentTypeHeader.Equals(""))
						{
							OutgoingHeaders += SecureMailMessage.FormatHeaderLineFull("Content-Type",
								OutgoingFile.GetContentType());
						}
						else
						{
							OutgoingHeaders += SecureMailMessage.FormatHeaderLineFull("Content-Type",
								ContentTypeHeader);
						}
					}
					else
					{
						// CEM bodies are sent as multipart/related, with the boundary from
						// BuildCemBody.
						if (useQuotesInHeaders)
						{
							OutgoingHeaders += SecureMailMessage.FormatHeaderLineFull(
								"Content-Type",
								"multipart/related; type=\"application/ediint-cert-exchange+xml\"; " +
								"boundary=\"" +
								boundaryHolder[0]
								+ "\"");
						}
						else
						{
							OutgoingHeaders += SecureMailMessage.FormatHeaderLineFull(
								"Content-Type",
								"multipart/related; type=application/ediint-cert-exchange+xml; " +
								"boundary=" +
								boundaryHolder[0]);
						}
					}
				}
			}
			else
			{
				// mimeHeader holds the headers of the inner MIME entity that Security signs,
				// encrypts or compresses; the outer headers come back from
				// Security.GetContentHeaders.
				string mimeHeader = "";
				if (sendMode == SendModeNormal)
				{
					if (ContentTypeHeader.Equals(""))
					{
						if (useQuotesInHeaders)
						{
							mimeHeader =
								SecureMailMessage.FormatHeaderLineFull(
									"Content-Type",
									OutgoingFile.GetContentType());
							if (sendContentTransferEncoding)
							{
								mimeHeader +=
									SecureMailMessage.FormatHeaderLineFull(
										"Content-Transfer-Encoding",
										"binary");
							}
							mimeHeader += SecureMailMessage.FormatHeaderLineFull(
								"Content-Disposition",
								"Attachment; filename=\"" + OutgoingFile.GetFileName() +
								"\"");
						}
						else
						{
							mimeHeader =
								SecureMailMessage.FormatHeaderLineFull(
									"Content-Type",
									OutgoingFile.GetContentType());
							if (sendContentTransferEncoding)
							{
								mimeHeader +=
									SecureMailMessage.FormatHeaderLineFull(
										"Content-Transfer-Encoding",
										"binary");
							}
							mimeHeader += SecureMailMessage.FormatHeaderLineFull(
								"Content-Disposition",
								"Attachment; filename=" +
								OutgoingFile.GetFileName());
						}
					}
					else
					{
						// A custom ContentTypeHeader gets an extra CRLF here; the other branches
						// add none.
						mimeHeader =
							SecureMailMessage.FormatHeaderLineFull(
								"Content-Type",
								ContentTypeHeader);
						mimeHeader += CrLf;
					}
				}
				else
				{
					if (useQuotesInHeaders)
					{
						mimeHeader += SecureMailMessage.FormatHeaderLineFull(
							"Content-Type",
							"multipart/related; type=\"application/ediint-cert-exchange+xml\"; " +
							"boundary=\"" +
							boundaryHolder[0]
							+ "\"");
					}
					else
					{
						mimeHeader += SecureMailMessage.FormatHeaderLineFull(
							"Content-Type",
							"multipart/related; type=application/ediint-cert-exchange+xml; " +
							"boundary=" +
							boundaryHolder[0]);
					}
				}
				// binarySignature only ever turns IncludeSignerCert on, so a later send with it
				// off keeps whatever Security already holds.
				if (binarySignature)
				{
					Security.SetIncludeSignerCert(true);
				}
				Security.SetDigestName(
					SignatureAlgorithm);
				content = Security.CreateOutputStream(content, encrypt, compress, sign, mimeHeader, applyB64Encoding, micAlgorithm);
				string contentHeaders =
					Security.GetContentHeaders();
				// When useQuotesInHeaders is off, every double quote is stripped from Security's
				// header text; the text is then unfolded into single lines for HTTP.
				if (!useQuotesInHeaders)
				{
					contentHeaders = contentHeaders.Replace("\"", "");
				}
				OutgoingHeaders +=
					UnfoldHeader(
						contentHeaders);
			}
			// For an asynchronous MDN with an info directory, Security gets the directory, the MDN
			// options, the encoded message id and the custom data. VerifyAsyncReceipt later looks
			// for a file named by the same encoded id there, so hashLogNames must have the same
			// value at both times.
			if (!GetAsyncMdnInfoDirectory().Equals("") && !GetReceiptDeliveryOption().Equals(""))
			{
				EncodedMessageId = MessageId;
				if (hashLogNames)
				{
					EncodedMessageId = ComputeSha1Id(EncodedMessageId);
				}
				Security.SetMessageHeaders(
					GetAsyncMdnInfoDirectory(),
					GetMdnOptions(),
					EncodedMessageId,
					customData);
			}
			if (logRequest && IsLogEnabled(RequestLogTag))
			{
				// The logged header text is padded with CRLFs until it ends in a blank line, which
				// separates it from the body in the ".req" log.
				string loggedHeaders = OutgoingHeaders;
				while (!loggedHeaders.EndsWith("\r\n\r\n",
					StringComparison.Ordinal))
				{
					loggedHeaders += CrLf;
				}
				if (logHeadersToSeparateFile)
				{
					logger.WriteString(".headers", loggedHeaders);
				}
				content = new LoggingStream(content, logger, ".req", logHeadersToSeparateFile ? null : loggedHeaders, true);
			}
			return content;
		}

		/// <summary>
		/// Writes the request into a file instead of posting it. With includeHeaders, the body is
		/// buffered first so the HTTP request header lines can carry its Content-Length ahead of
		/// it. Otherwise only the body is written, and the header text, with the length counted
		/// while copying, is kept in messageHeaders. Errors are rethrown as 614.
		/// </summary>
		private void PostToFile(
			string filePath)
		{
			Core.StreamHelper content = PrepareOutgoing();
			Core.FileOutputStream output = null;
			try
			{
				output =
					new Core.FileOutputStream(new Core.FilePath(
						filePath));
				if (includeHeaders)
				{
					content = BufferContent(content);
					SetOtherHeaders("Content-Length: " + contentLength + CrLf +
					OutgoingHeaders);
					output.Write(
						BuildRequestHeaders(
							"POST"));
					byte[] buffer = new byte[4096];
					int read = 0;
					while ((read = content.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
					}
				}
				else
				{
					// Then we need to get length ourselves.
					byte[] buffer = new byte[4096];
					int read = 0;
					long length = 0L;
					while ((read = content.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
						length += read;
					}
					SetOtherHeaders("Content-Length: " + length + CrLf + OutgoingHeaders);
					messageHeaders = BuildRequestHeaderText("POST");
				}
				return;
			}
			catch (Exception ex)
			{
				throw new EngineException(614, EngineException.GetMessage(ex));
			}
			finally
			{
				try
				{
					// The digest is taken only after the stream has been fully read, and the temp
					// file from BufferContent is deleted here.
					if (MicDigest == null)
					{
						MicDigest = Security.GetDigest();
					}
					content.Close();
					if (tempFile != null)
					{
						try { tempFile.Delete(); tempFile = null; }
						catch (Exception) { }
					}
				}
				catch (System.IO.IOException) { }
				try { if (output != null) { output.Close(); } }
				catch (System.IO.IOException) { }
			}
		}

		/// <summary>
		/// With a RestartDirectory, the ETag is cleared so RestartVerifyMdn builds and stores a
		/// fresh request; otherwise the message is rebuilt and posted. The rebuild finds
		/// lastMessageId equal to MessageId, so the resend goes out with a new local part in its
		/// message id.
		/// </summary>
		public void ResendLastMessage()
		{
			if (RestartDirectory.Length > 0)
			{
				restartETag = "";
				RestartVerifyMdn();
				return;
			}
			Core.StreamHelper content = PrepareOutgoing();
			SendTransmission(
				content);
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, so {0x0A, 0xFF} gives "0aff".
		/// </summary>
		private string ToHex(byte[] data)
		{
			System.Text.StringBuilder builder =
				new System.Text.StringBuilder(data.Length * 2);
			foreach (byte value in data)
			{
				builder.AppendFormat("{0:x2}", value);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Sends a request that can be resumed. Without an ETag it builds the request and stores
		/// its body, headers, URL and verification info as "&lt;etag&gt;.body", ".headers", ".url"
		/// and ".info" in RestartDirectory; with an ETag it reloads them. Either way it sends a
		/// HEAD with the ETag, treats the reply's Content-Length as the bytes the server already
		/// holds, posts the rest with a Content-Range header, and returns the ETag.
		/// </summary>
		public string RestartVerifyMdn()
		{
			string headers = "";
			bool respondingSeparately;
			long rangeStart;
			string lengthHeader;
			Core.StreamHelper body;
			if (restartETag.Length == 0)
			{
				Core.FilePath restartDir = new Core.FilePath(RestartDirectory);
				if (!restartDir.Exists())
				{
					restartDir.MakeDirectories();
				}
				Core.FilePath urlFile =
					Core.FilePath.CreateTempFile(
						RestartDirectory);
				Core.FilePath headersFile =
					Core.FilePath.CreateTempFile(
						RestartDirectory);
				Core.FilePath bodyFile =
					Core.FilePath.CreateTempFile(
						RestartDirectory);
				Core.FilePath infoFile =
					Core.FilePath.CreateTempFile(
						RestartDirectory);
				// Request logging is off while building, because the stored body is logged when it
				// is sent below.
				Core.StreamHelper source = BuildTransmission(false);
				Core.FileOutputStream bodyOut = null;
				Core.FileOutputStream headersOut = null;
				Core.FileOutputStream urlOut = null;
				Core.FileOutputStream infoOut = null;
				try
				{
					bodyOut = new Core.FileOutputStream(bodyFile);
					byte[] buffer = new byte[4096];
					int read = 0;
					while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
					{
						bodyOut.Write(buffer, 0, read);
					}

					// Headers
					headersOut = new Core.FileOutputStream(headersFile);
					headers = OutgoingHeaders;
					headersOut.Write(
						StringUtil.GetBytes(headers));

					// URL
					urlOut = new Core.FileOutputStream(urlFile);
					urlOut.Write(
						StringUtil.GetBytes(
							GetUrl()));

					// MIC
					if (MicDigest == null)
					{
						MicDigest = Security.GetDigest();
					}

					// Info
					Core.TextBuilder info = new Core.TextBuilder();
					// The info file keeps what an MDN check needs after a restart: the message id,
					// MDN address, original MIC, MDN options, and custom data when set.
					info.Append("<RestartMDNVerificationData>\n");
					info.Append("<MessageId>" + MessageId + "</MessageId>\n");
					info.Append("<MDNTo>" + MdnTo + "</MDNTo>\n");
					info.Append("<OriginalContentMIC>" +
						GetOriginalMic() + "</OriginalContentMIC>\n");
					info.Append("<OriginalMDNOptions>" + GetMdnOptions() +
						"</OriginalMDNOptions>\n");
					if (!StringUtil.IsNullOrEmpty(customData))
					{
						info.Append("<CustomData>" + customData + "</CustomData>\n");
					}
					info.Append("</RestartMDNVerificationData>\n");
					infoOut = new Core.FileOutputStream(infoFile);
					infoOut.Write(StringUtil.GetBytes(info.ToText()));
				}
				catch (Exception ex)
				{
					// On failure the temporary files are deleted before the error is rethrown as
					// 614.
					headersFile.Delete();
					bodyFile.Delete();
					urlFile.Delete();
					infoFile.Delete();
					throw new EngineException(614, EngineException.GetMessage(ex));
				}
				finally
				{
					// When Security gives no digest, the SHA-1 of a new unique id is used instead,
					// so ToHex always has bytes to format.
					if (MicDigest == null)
					{
						MicDigest = Security.GetDigest();
						if (MicDigest == null)
						{
							string randomText = StringUtil.NewUniqueId();
							MicDigest =
								HashProvider.ComputeSha1(
									StringUtil.GetBytes(randomText));
						}
					}
					try { if (source != null) { source.Close(); } }
					catch (System.IO.IOException) { }
					try { if (urlOut != null) { urlOut.Close(); } }
					catch (System.IO.IOException) { }
					try { if (bodyOut != null) { bodyOut.Close(); } }
					catch (System.IO.IOException) { }
					try { if (headersOut != null) { headersOut.Close(); } }
					catch (System.IO.IOException) { }
					try { if (infoOut != null) { infoOut.Close(); } }
					catch (System.IO.IOException) { }
					// The ETag is StringUtil.ToHexString of the AS2-To bytes, then "_" and the MIC in
					// lower-case hex, so the same body to the same partner gives the same key.
					// Saved files are moved to "<etag>.url", ".headers", ".body" and ".info",
					// replacing older ones.
					restartETag =
						StringUtil.ToHexString(
							StringUtil.GetBytes(As2To)) + "_" +
						ToHex(MicDigest);
					if (IsLogEnabled(EtagLogTag))
					{
						logger.WriteBytes(".etag", StringUtil.GetBytes(restartETag));
					}
					string basePath = System.IO.Path.Combine(
						RestartDirectory,
						restartETag);
					Core.FilePath urlTarget =
						new Core.FilePath(basePath + ".url");
					// Older files for the same ETag are deleted before each move.
					if (urlTarget.Exists())
					{
						urlTarget.Delete();
					}
					HashtableHelper.MoveFile(
						urlFile,
						urlTarget);
					Core.FilePath headersTarget =
						new Core.FilePath(
							basePath + ".headers");
					if (headersTarget.Exists())
					{
						headersTarget.Delete();
					}
					HashtableHelper.MoveFile(
						headersFile,
						headersTarget);
					Core.FilePath bodyTarget =
						new Core.FilePath(
							basePath + ".body");
					if (bodyTarget.Exists())
					{
						bodyTarget.Delete();
					}
					HashtableHelper.MoveFile(
						bodyFile,
						bodyTarget);
					Core.FilePath infoTarget =
						new Core.FilePath(
							basePath + ".info");
					if (infoTarget.Exists())
					{
						infoTarget.Delete();
					}
					HashtableHelper.MoveFile(
						infoFile,
						infoTarget);
				}
			}
			else
			{
				// Check to see if there is an info file.
				Core.FilePath savedInfo =
					new Core.FilePath(
						System.IO.Path.Combine(
							RestartDirectory,
							restartETag + ".info"));
				// Errors while reading the info file are ignored, so the current message id, MIC
				// and MDN settings stay in place.
				try
				{
					if (savedInfo.Exists())
					{
						ElementTree reader = new ElementTree(null, this);
						reader.SetIgnorePrefixes(true);
						reader.SetInputFile(
							savedInfo.GetAbsolutePath());
						if (reader.TrySelectXPath("/RestartMDNVerificationData/CustomData"))
						{
							customData = reader.GetXText();
						}
						reader.SetXPath("/RestartMDNVerificationData/OriginalContentMIC");
						string originalMic = reader.GetXText();
						if (originalMic != null)
						{
							SetOriginalMic(originalMic);
						}
						reader.SetXPath(
							"/RestartMDNVerificationData/OriginalMDNOptions");
						string originalOptions =
							reader.GetXText();
						if (originalOptions != null)
						{
							SetMdnOptions(originalOptions);
						}
						reader.SetXPath("/RestartMDNVerificationData/MDNTo");
						string mdnTo = reader.GetXText();
						if (mdnTo != null)
						{
							SetMdnTo(mdnTo);
						}
						reader.SetXPath("/RestartMDNVerificationData/MessageId");
						string messageId =
							reader.GetXText();
						if (messageId != null)
						{
							// SetMessageId marks a restored id as user-set unless it starts with
							// "@".
							SetMessageId(messageId);
						}
					}
				}
				catch (Exception) { }
				if (!logger.IsDirectoryEmpty())
				{
					logger.CreateLogFile();
				}
				else
				{
					logger.ResetLogFilePath();
				}
				Core.FileInputStream headersIn = null;
				Core.FileInputStream urlIn = null;
				try
				{
					headersIn = new Core.FileInputStream(
						System.IO.Path.Combine(
							RestartDirectory,
							restartETag + ".headers"));
					ByteBuffer buffer = new ByteBuffer();
					byte[] chunk = new byte[4096];
					int read = 0;
					while ((read = headersIn.Read(chunk)) > 0)
					{
						buffer.Append(
							chunk,
							0,
							read);
					}
					headers = buffer.ToText();
					// The stored URL is used only when no URL is set now.
					if (GetUrl().Length == 0)
					{
						urlIn =
							new Core.FileInputStream(
								System.IO.Path.Combine(
									RestartDirectory,
									restartETag + ".url"));
						buffer.Clear();
						while ((read = urlIn.Read(chunk)) > 0)
						{
							buffer.Append(
								chunk,
								0,
								read);
						}
						SetUrl(buffer.ToText());
					}
				}
				catch (Exception ex)
				{
					throw new EngineException(ErrorReadFailed, EngineException.GetMessage(ex));
				}
				finally
				{
					try { if (headersIn != null) { headersIn.Close(); } }
					catch (System.IO.IOException) { }
					try { if (urlIn != null) { urlIn.Close(); } }
					catch (System.IO.IOException) { }
				}
			}
			// The quoted Etag header goes first, ahead of the stored headers.
			headers = SecureMailMessage.FormatHeaderLineFull("Etag", "\"" + restartETag + "\"") + headers;
			SetOtherHeaders(headers);
			// Expect-Continue is switched off for the HEAD request and restored afterwards, even
			// when the request fails.
			respondingSeparately = GetExpectContinue();
			SetExpectContinue(
				false);
			try
			{
				Head(
					GetUrl());
			}
			finally
			{
				SetExpectContinue(
					respondingSeparately);
			}
			Core.ObjectList responseHeaders = new Core.ObjectList();
			HeaderEncoder2.ParseHeaders(
				responseHeaders, GetTransferredHeaders());
			// A missing or negative Content-Length in the HEAD reply makes the send start from
			// byte 0.
			rangeStart = 0L;
			lengthHeader = SecureMailMessage.FindHeaderValue(
				responseHeaders, "Content-Length");
			if ((lengthHeader != null) && !lengthHeader.Equals(""))
			{
				rangeStart = StringUtil.ParseLong(lengthHeader);
			}
			if (rangeStart < 0L)
			{
				rangeStart = 0L;
			}
			body = null;
			try
			{
				Core.FilePath bodyFile = new Core.FilePath(
					System.IO.Path.Combine(
						RestartDirectory,
						restartETag + ".body"));
				// For a 1000-byte body with 400 bytes reported, the header reads "bytes
				// 400-999/1000" and 400 bytes are skipped. A report of 1000 or more resends only
				// the last byte (999), and an empty body sends "bytes 0-0/0".
				long length = bodyFile.Length;
				long rangeEnd =
					length - 1L;
				if (rangeStart >= length)
				{
					rangeStart = rangeEnd;
				}
				if (length == 0L)
				{
					rangeStart = 0L;
					rangeEnd = 0L;
				}
				body = new Core.FileInputStream(bodyFile);
				headers = SecureMailMessage.FormatHeaderLineFull("Content-Range", "bytes " + rangeStart + "-" +
					rangeEnd + "/" + length) +
					headers;
				if (rangeStart > 0L)
				{
					body.Skip(rangeStart);
				}
				OutgoingHeaders = headers;
				if (IsLogEnabled(RequestLogTag))
				{
					if (logHeadersToSeparateFile)
					{
						logger.WriteString(".headers", OutgoingHeaders);
					}
					body = new LoggingStream(body, logger, ".req", logHeadersToSeparateFile ? null : OutgoingHeaders, true);
				}
				SendTransmission(body);
			}
			catch (EngineException ex) { throw ex; }
			catch (Exception ex)
			{
				throw new EngineException(ErrorReadFailed, EngineException.GetMessage(ex));
			}
			finally
			{
				try { body.Close(); }
				catch (Exception) { }
			}
			return restartETag;
		}

		/// <summary>
		/// Posts the body, then treats the HTTP reply as the receipt and checks it with
		/// CheckReceipt(false). Any failure, including an error raised by an event handler, is
		/// logged and written to InSitu files if the request file was not yet written. It is then
		/// rethrown as an EngineException after the stream is closed and any temp file deleted.
		/// </summary>
		private void SendTransmission(
			Core.StreamHelper content)
		{
			bool sentRequestFile = false;
			if (CurrentInSitu != null)
			{
				ReceivedData = new ByteBuffer();
			}
			SentData = new ByteBuffer();
			EngineException error = null;
			try
			{
				// When GetUseChunkedEncoding() is false, the content is buffered first, which also gives it a known
				// length.
				if (GetUseChunkedEncoding())
				{
					SetPostDataStream(content);
				}
				else
				{
					content = BufferContent(content);
					SetPostDataStream(content);
				}
				SetOtherHeaders(OutgoingHeaders);
				Post(GetUrl());
				// In restart mode RestartVerifyMdn has already set MicDigest while storing or
				// reloading the request; CEM sends still take it here.
				if ((RestartDirectory.Length == 0) ||
					(sendMode == SendModeCemRequest) ||
					(sendMode == SendModeCemResponse))
				{
					if (MicDigest == null)
					{
						MicDigest =
							Security.GetDigest();
					}
				}
				if (IsLogEnabled(StatusLogTag))
				{
					logger.WriteString(".log", "\r\nTransmission was successful.\r\n");
				}

				// InSitu data handling.

				if (CurrentInSitu != null)
				{
					// Once the request files are written after a successful post, sentRequestFile
					// keeps the failure path from writing its own InSitu files.
					sentRequestFile = true;
					WriteInSituFile("", CurrentInSitu.leftGroup.head, false);
					if (CurrentInSitu.leftGroup.sizeSpec != null)
					{
						WriteInSituFile("", CurrentInSitu.leftGroup.sizeSpec, false);
					}
				}
				// The reply headers and data become ReceivedMdn even when no MDN was requested;
				// CheckReceipt decides whether anything was expected.
				ReceivedMdn =
					new MdnMessage(
						GetTransferredHeaders(),
						GetTransferredData(),
						false);
				CheckReceipt(false);
				if (IsLogEnabled(StatusLogTag))
				{
					if (!MdnTo.Equals("") && ReceiptDeliveryOption.Equals(""))
					{
						if (MdnOptions.ToLower(CultureInfo.InvariantCulture).
							IndexOf("signed-receipt-protocol", StringComparison.Ordinal) != -1)
						{
							logger.WriteString(".log",
								"The MDN was signed and was successfully verified.");
						}
						else
						{
							logger.WriteString(".log",
								"The MDN was successfully verified.");
						}
					}
					else if (!ReceiptDeliveryOption.Equals(""))
					{
						logger.WriteString(".log",
							"Verification of receipt is pending an asynchronous MDN.");
					}
				}
			}
			catch (Exception ex)
			{
				error = new EngineException(ex);
			}
			finally
			{
				SetPostDataStream(null);
				if (content != null)
				{
					try { content.Close(); content = null; }
					catch (System.IO.IOException) { }
				}
				if (tempFile != null)
				{
					try { tempFile.Delete(); tempFile = null; }
					catch (Exception) { }
				}
				// An event handler's error (PendingError) takes precedence over any error caught here.
				if (PendingError != null)
				{
					error = PendingError;
					PendingError = null;
				}
				if (error != null)
				{
					string message = error.GetDescription();
					DebugInfo = DebugInfo + "[AS2Sender] ERROR: " + message + CrLf;
					if (IsLogEnabled(StatusLogTag))
					{
						logger.WriteString(".log", "\r\n\r\nFAILURE: " + message);
					}
					if (IsLogEnabled(ErrorLogTag))
					{
						logger.WriteString(".err", "FAILURE: " + message);
					}
					// After a failure before the post completed, the InSitu item, size and child
					// files get the error text and the request is archived.
					if ((CurrentInSitu != null) && !sentRequestFile)
					{
						if (CurrentInSitu.leftGroup.items != null)
						{
							for (int i = 0; i < CurrentInSitu.leftGroup.items.Count; i++)
							{
								SizedElement log = (SizedElement)CurrentInSitu.leftGroup.items[i];
								WriteInSituFile(message, log, false);
							}
						}
						if (CurrentInSitu.leftGroup.sizeSpec != null)
						{
							WriteInSituFile(message, CurrentInSitu.leftGroup.sizeSpec, false);
						}
						WriteInSituFile(message, CurrentInSitu.child, false);
						DebugInfo = DebugInfo + "[AS2Sender, InSitu] Results of moving file: " +
							InSituSettings.ArchiveRequest(CurrentInSitu);
					}
				}
				if (error != null)
				{
					throw error;
				}
			}
		}

		/// <summary>
		/// Returns a read stream over the bytes written so far; an IOException while flushing
		/// becomes code 751.
		/// </summary>
		public Core.StreamHelper ReadStreamBytes(
			Core.MemoryOutputStream output)
		{
			try
			{
				output.Flush();
				return
					new Core.MemoryReadStream(output.ToArray());
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex, 751,
					"Error reading stream.");
			}
		}

		/// <summary>
		/// Inflates a gzip or deflate body into output and returns true. It returns false and
		/// writes nothing when the data or the encoding is empty, or when the encoding names
		/// neither format. For gzip the header is parsed and skipped first; for deflate, inflation
		/// starts at byte 0.
		/// </summary>
		public static bool DecompressGzipDeflate(
			byte[] data,
			string contentEncoding,
			Core.MemoryOutputStream output)
		{
			if ((data == null) || (data.Length == 0) || StringUtil.IsNullOrEmpty(contentEncoding))
			{
				return false;
			}
			contentEncoding = contentEncoding.ToLower(CultureInfo.InvariantCulture);
			if (!contentEncoding.Contains("gzip") && !contentEncoding.Contains("deflate"))
			{
				return false;
			}
			int index = 0;
			if (contentEncoding.Contains("gzip"))
			{
				byte[] header = data;
				// The gzip header must start with bytes 0x1F and 0x8B and compression method 8;
				// reserved flag bits (0xE0) also fail with code 102.
				if (header[index++] != 0x1F ||
					header[index++] != 0x8B ||
					header[index++] != 8)
				{
					throw new EngineException(102, "The GZIP header is invalid.");
				}
				int flags = header[index++];
				if ((flags & 0xE0) != 0)
				{
					// Reserved flags are set, meaning this header has been corrupted
					throw new EngineException(102,
						"The GZIP header is invalid.");
				}
				// The next six bytes (modification time, extra flags and OS) are skipped, which
				// leaves index at 10.
				index += 6;
				// Flag 0x04 is followed by a two-byte little-endian length of extra data, and that
				// many bytes are skipped.
				if ((flags & 0x04) != 0)
				{
					int lengthLow = header[index++] & 0xff;
					int lengthHigh = header[index++] & 0xff;
					int extraLength = lengthLow + (lengthHigh << 8);
					for (int i = 0; i < extraLength; i++)
					{
						index++;
					}
				}
				// Skip file name, if any
				if ((flags & 0x08) != 0)
				{
					// Flags 0x08 (file name) and 0x10 (comment) mark zero-terminated strings. For
					// a file name "a.edi", index moves from 10 to 16, just past the terminator.
					do
					{
						if (index >= header.Length)
						{
							break; // Invalid gzip file, treat as EOF
						}
					} while (header[index++] != 0);
				}
				// Skip comments, if any
				if ((flags & 0x10) != 0)
				{
					do
					{
						if (index >= header.Length)
						{
							break; // Invalid gzip file, treat as EOF
						}
					} while (header[index++] != 0);
				}
				// Skip 2 byte header CRC if present. We don't check it.
				if ((flags & 0x2) != 0)
				{
					index += 2;
				}
			}
			Inflater2 inflater = new Inflater2();
			byte[] buffer = new byte[65536];
			inflater.SetInput(data, index, data.Length - index);
			int count = 0;
			// Inflation repeats until the inflater reports no remaining input, and each pass
			// writes what it produced, which may be 0 bytes.
			do
			{
				count = inflater.Inflate(buffer, 0, buffer.Length);
				output.Write(buffer, 0, count);
			} while (inflater.GetRemaining() > 0);
			return true;
		}

		public void SetInSituTest(SpecDefinition test)
		{
			CurrentInSitu = test;
		}

		public void SetInSituInfo(InSituInfo info)
		{
			InSituSettings = info;
		}

		/// <summary>
		/// Writes one InSitu result file for element. The name is built from the log prefix, the
		/// element name, "_send" when As2From equals a non-empty As2To, and an extension: ".uld"
		/// for a SizedElement, ".sts" for an MDN request, otherwise "_P.sts" for an empty response
		/// or "_N.sts" for a failure. A prefix "p/" and element "t1" with an error and no MDN
		/// request give "p/t1_N.sts". An existing file is overwritten, and null contents write
		/// nothing.
		/// </summary>
		protected void WriteInSituFile(
			string response,
			ElementBase element,
			bool isMdnRequest)
		{
			string logName = InSituSettings.GetLogPrefix();
			// A composite element gets a file only when there is a failure message.
			if ((element.kind == ElementKinds.KindComposite) && response.Equals(""))
			{
				return;
			}
			logName += element.name;
			if (As2From.Equals(As2To) && !As2From.Equals(""))
			{
				logName += "_send";
			}
			if (element is SizedElement)
			{
				logName += ".uld";
			}
			else if (isMdnRequest)
			{
				logName += ".sts";
			}
			else
			{
				logName += response.Equals("") ? "_P.sts" : "_N.sts";
			}

			byte[] contents;
			// For a sent SizedElement, LevelOne copies the received reply. Otherwise the payload
			// file at entries[maxLength - 1] is copied when there are several entries, or else the
			// outgoing data or the file named by its content id.
			if ((element is SizedElement) && !isMdnRequest)
			{
				if (((SizedElement)element).minLength == ElementKinds.LevelOne)
					contents = ReceivedData.ToArray();
				else if (CurrentInSitu.entries.Count > 1)
				{
					// A payload file that cannot be read leaves contents null, so no file is
					// written.
					try
					{
						int copyIndex = ((SizedElement)element).maxLength - 1;
						string fileName =
							(string)CurrentInSitu.entries[copyIndex];
						System.IO.FileStream copyStream =
							new System.IO.FileStream(
								System.IO.Path.Combine(
									InSituPayloadDir, fileName),
								System.IO.FileMode.Open,
								System.IO.FileAccess.Read);
						contents =
							new byte[copyStream
								.Length];
						copyStream.Read(contents, 0, (int)copyStream.Length);
						copyStream.Close();
					}
					catch { contents = null; }
				}
				else if ((OutgoingFile.GetData() != null) && (OutgoingFile.GetData().Length != 0))
				{
					contents = OutgoingFile.GetData();
				}
				else if (OutgoingFile.GetContentId() != null)
				{
					System.IO.FileStream sourceStream =
						new System.IO.FileStream(
							OutgoingFile.GetContentId(),
							System.IO.FileMode.Open,
							System.IO.FileAccess.Read);
					contents = new byte[sourceStream.Length];
					sourceStream.Read(contents, 0, (int)sourceStream.Length);
					sourceStream.Close();
				}
				else
				{
					contents = null;
				}
			}
			else if ((element is SizedElement) & isMdnRequest && !verifyingAsyncMdn)
			{
				// For a synchronous MDN, LevelOne copies the sent request bytes and other levels
				// copy the disposition text. For an asynchronous MDN, the content-type line
				// (LevelOne only) and the MDN data are copied.
				if (((SizedElement)element).minLength == ElementKinds.LevelOne)
				{
					contents = SentData.ToArray();
				}
				else
				{
					contents = StringUtil.GetBytes(
						ReceivedMdn.GetDispositionMessage());
				}
			}
			else if ((element is SizedElement) & isMdnRequest && verifyingAsyncMdn)
			{
				ByteBuffer buffer = new ByteBuffer();
				if (((SizedElement)element).minLength == ElementKinds.LevelOne)
				{
					buffer.Append(
						StringUtil.GetBytes(
							ReceivedMdn.GetContentType() + CrLf));
				}
				buffer.Append(
					ReceivedMdn.GetData());
				contents = buffer.ToArray();
			}
			else
			{
				// Elements that are not sized get the response text, which is empty on success.
				contents = StringUtil.GetBytes(response);
			}
			if (contents != null)
			{
				System.IO.FileStream outputStream =
					new System.IO.FileStream(
						logName,
						System.IO.FileMode.Create,
						System.IO.FileAccess.Write,
						System.IO.FileShare.None);
				outputStream.Write(contents, 0, contents.Length);
				outputStream.Close();
			}
		}
		/// <summary>
		/// IsLogEnabled matches these tags as substrings of logOptions, and "all" turns every one
		/// of them on.
		/// </summary>
		protected internal static string AllLogOptions
		= "all";
		protected internal static string StatusLogTag
		= "status";
		protected internal static string ErrorLogTag
		= "errors";
		protected internal static string RequestLogTag
		= "request";
		protected internal static string PayloadLogTag
		= "payload";
		protected internal static string MdnLogTag
		= "mdn";
		protected internal static string EtagLogTag
		= "etag";
	}
}
