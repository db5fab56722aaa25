/*
 * Runs the client side of an OFTP session over the inherited connection: it opens and optionally
 * authenticates a session, sends a virtual file as credit-limited data packets, receives files and
 * exchanges end-to-end responses. Public calls such as Connect, BeginSend, ProcessSession and
 * SendNerpData go through RunState, which connects first when needed and then drives one exchange
 * by sending a command with SendCommand and blocking in WaitForResponse. Incoming bytes arrive
 * through ReceiveBytes, which rebuilds length-prefixed packets into the shared packet field,
 * handles data and end-of-file packets at once, and clears waitingForResponse so the waiting
 * caller can go on to HandlePacket. Outgoing files may be signed, compressed and encrypted by
 * EncodeStream, and received ones are undone in reverse order by a streaming decoder or by
 * DecodeReceivedFile. TracePacket sees every packet in both directions, records protocolState and
 * flips the speaker role whenever a change-direction packet passes.
 */
using Core;
using System;
using System.IO;
using System.Text;

namespace Ibe200.Database
{
	internal class OftpClientSession : HeaderEncoder
	{

		/// <summary>
		/// Error codes carried by EngineException: 671 for protocol failures, 672 to 677 for
		/// mismatched or refused identities and passwords, 678 for packet building, 679 for file
		/// handling, 681 for an existing file, 682 for hash problems, 685 to 690 for certificate
		/// and version problems, and 687 for FireError reports of a file the peer rejected.
		/// </summary>
		public const int ErrorProtocol = 671;

		public const int ErrorInvalidSsid = 672;

		public const int ErrorInvalidSfid = 673;

		public const int ErrorInvalidPassword = 674;

		public const int ErrorInvalidClientSsid = 675;

		public const int ErrorInvalidClientSfid = 676;

		public const int ErrorClientPassword = 677;

		public const int ErrorBuildingPacket = 678;

		public const int ErrorFileProcessing = 679;

		public const int ErrorReserved680 = 680;

		public const int ErrorFileExists = 681;

		public const int ErrorInvalidHash = 682;

		public const int ErrorReserved683 = 683;

		public const int ErrorReserved684 = 684;

		public const int ErrorNoEncryptCert = 685;

		public const int ErrorNoSignCert = 686;

		public const int ErrorFileRejected = 687;

		public const int ErrorUnsupportedVersion = 688;

		public const int ErrorCertificateMissing = 689;

		public const int ErrorTrustedCert = 690;

		public const int ErrorReserved691 = 691;

		/// <summary>
		/// True when the platform separator is '/'; IsWithinReceiveDirectory then compares paths
		/// ordinally with case, otherwise it ignores case.
		/// </summary>
		private static bool unixPathSeparator = '/' == FilePath.SeparatorChar;

		/// <summary>
		/// Same value TracePacket stores in protocolState after an 'E' or 'N' end-to-end response
		/// passes; ToggleSpeaker turns it back into 2.
		/// </summary>
		public const int StateEndResponse = 7;

		/// <summary>
		/// Record formats for sfidFormat; HandleSetting maps them to the letters U, T, F and V, and
		/// formats 2 and 3 are the ones whose records are counted on receive.
		/// </summary>
		public const int SfidFormatUnstructured = 0;

		public const int SfidFormatText = 1;

		public const int SfidFormatFixed = 2;

		public const int SfidFormatVariable = 3;

		/// <summary>
		/// Values for fileHashAlgorithm; only 0 to 2 are accepted, and GetHashAlgorithmName turns
		/// them into the digest name given to the signer.
		/// </summary>
		public const int FileHashSha1 = 0;

		public const int FileHashSha256 = 1;

		public const int FileHashSha512 = 2;

		/// <summary>
		/// Bit 0 of the level selects encryption and bit 1 signing, so UseEncryption tests for 1 or
		/// 3 and UseSigning for 2 or 3.
		/// </summary>
		public const int SecurityLevelNone = 0;

		public const int SecurityLevelEncrypted = 1;

		public const int SecurityLevelSigned = 2;

		public const int SecurityLevelEncryptedAndSigned = 3;

		/// <summary>
		/// Wherever encryption is set up, 0 selects "3DES" and 1 selects "AESCBC256".
		/// </summary>
		public const int Cipher3Des = 0;

		public const int CipherAes256 = 1;

		/// <summary>
		/// Values for receiptHashAlgorithm, limited to 0 to 2 by its setter; PrepareSendHeader
		/// combines it with cipher to pick the cipher suite.
		/// </summary>
		public const int ReceiptHashSha1 = 0;

		public const int ReceiptHashSha256 = 1;

		public const int ReceiptHashSha512 = 2;

		/// <summary>
		/// Cipher suite numbers written by PrepareSendHeader: odd values pair 3DES and even values
		/// AES with SHA1, SHA256 or SHA512 as receiptHashAlgorithm goes 0, 1, 2; for example cipher
		/// 1 with hash 1 gives 4.
		/// </summary>
		public const int CipherSuite3DesSha1 = 1;

		public const int CipherSuiteAesSha1 = 2;

		public const int CipherSuite3DesSha256 = 3;

		public const int CipherSuiteAesSha256 = 4;

		public const int CipherSuite3DesSha512 = 5;

		public const int CipherSuiteAesSha512 = 6;

		public const int SessionModeNone = 0;

		public const int SessionModeSender = 1;

		public const int SessionModeReceiver = 2;

		public const int SessionModeBoth = 3;

		/// <summary>
		/// Selectors for certificateType; GetCertificate and SetCertificate use them to pick a
		/// field, and 0 covers the session, decryption, file signing and receipt signing roles at
		/// once.
		/// </summary>
		public const int CertTypeAll = 0;

		public const int CertTypeSessionAuth = 1;

		public const int CertTypeFileDecryption = 2;

		public const int CertTypeFileSigning = 3;

		public const int CertTypeReceiptSigning = 4;

		public const int CertTypeRollover = 10;

		/// <summary>
		/// Selectors for recipientCertificateType, used the same way by GetRecipientCertificate and
		/// SetRecipientCertificate.
		/// </summary>
		public const int RecipientCertTypeAll = 0;

		public const int RecipientCertTypeSessionAuth = 1;

		public const int RecipientCertTypeFileEncryption = 2;

		public const int RecipientCertTypeFileVerification = 3;

		public const int RecipientCertTypeReceiptVerification = 4;

		public const int RecipientCertTypeAltEncryption = 10;

		public const int RecipientCertTypeAltVerification = 11;

		/// <summary>
		/// Reassembly state for ReceiveBytes: headerOffset counts bytes of the 4-byte header
		/// collected so far, packetOffset counts payload bytes, and readState is 0 while reading a
		/// header and 1 while reading a payload.
		/// </summary>
		private int packetOffset;

		private int headerOffset;

		private int readState;

		/// <summary>
		/// Payload of the last complete incoming packet without its header; packet[0] is the
		/// command byte every caller of WaitForResponse inspects, so each new packet replaces what
		/// they read.
		/// </summary>
		private byte[] packet = ProcessorBase.EmptyBytes;

		private byte[] header = new byte[4];

		/// <summary>
		/// Requested state while RunState is running; RunState puts back the previous value when it
		/// ends, which is what IsPlainSession reads.
		/// </summary>
		private int currentState;

		private int certificateType;

		private int cipher;

		private int receiptHashAlgorithm;

		private int recipientCertificateType;

		private int virtualFileSecurityLevel;

		/// <summary>
		/// Version index; the error messages call 3 OFTP 2.0, the only level where compression,
		/// file security, signed receipts and secure authentication apply, and values below 2
		/// refuse 'N' responses.
		/// </summary>
		private int protocolVersion = 3;

		private int followRedirects;

		private bool compressFiles;

		private bool overwriteExisting;

		/// <summary>
		/// Receive loops pump events while this is true; HandleEndFile, HandleEndSession,
		/// HandleEndFileNegative, a refusal in HandleStartFile or state 20 clear it, and
		/// fileReceived then tells the loop whether a whole file arrived.
		/// </summary>
		private bool receiving;

		private bool fileReceived;

		private bool signedReceipt;

		/// <summary>
		/// Set by WaitForResponse and cleared by ReceiveBytes once a full packet is stored.
		/// </summary>
		private bool waitingForResponse;

		/// <summary>
		/// Set at the start of a send or receive state; while set, an incoming 'F' packet is
		/// handled from inside ReceiveBytes by dropping the connection.
		/// </summary>
		private bool inTransfer;

		private bool sendCdAfterEfpa;

		private bool enforceProtocolVersion;

		private bool acceptAnySfidCode;

		/// <summary>
		/// Whether this side may send commands; TracePacket flips it whenever an 'R' packet is sent
		/// or received, and state 21 waits for it to be true.
		/// </summary>
		private bool isSpeaker = true;

		private bool friendlyLogFormat = true;

		/// <summary>
		/// Decides whether DecodeReceivedFile deletes the partly decoded file after a failed stage.
		/// </summary>
		private bool deleteOnError = true;

		private bool failOnUntrustedCert = true;

		/// <summary>
		/// Gives the 'Y' or 'N' of the '4' end-of-file answer; HandleEndFile resets it to true
		/// before letting the EndTransfer handler change it.
		/// </summary>
		private bool acceptReceivedFile = true;

		/// <summary>
		/// When set, state 21 also raises EndResponse, with direction 1, for the response this side
		/// sends.
		/// </summary>
		private bool fireEndResponseOnSend = true;

		private bool disconnectAfterEndSession = true;

		/// <summary>
		/// When false, IsRouted is always false, so local encoding, decoding and receipt hashing
		/// apply even when the remote SSID and SFID differ.
		/// </summary>
		private bool allowRouting = true;

		private string virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";

		private string remoteSfid = "";

		/// <summary>
		/// Path of the encoded copy made by the EncodeFile setting.
		/// </summary>
		private string encodedFileName = "";

		/// <summary>
		/// Temporary encoded file being sent; SendFileData deletes it afterwards when it has
		/// content and streams are closed.
		/// </summary>
		private string processedFileName = "";

		private string sfidValue = "";

		private string tempPath = "";

		private string trustedCertsUrl = "http://www.odette.org/TSL/TSL_OFTP2.XML";

		private string receiveDirectory = ".";

		/// <summary>
		/// One-element array handed to AcceptFile and StartTransfer so a handler can replace the
		/// local file name in place; element 0 is the receive target and is empty when data goes to
		/// ReceiveStream.
		/// </summary>
		private string[] receivedFileNames = new string[1];

		/// <summary>
		/// Non-empty when received data was written still encoded; HandleEndFile then decodes this
		/// file into receivedFileNames[0].
		/// </summary>
		private string tempReceiveFile = "";

		private string fileDescription = "";

		private string sendFileName = "";

		private string virtualFileName = "";

		private string sendingFileDateTime = "";

		/// <summary>
		/// DATA packets received since the last 'C' credit packet was sent.
		/// </summary>
		private int receivedCreditCount;

		private int maxRecordSize;

		private int recordCount;

		private int restartPosition;

		private int sfidFormat;

		private long bytesSent;

		private long bytesReceived;

		/// <summary>
		/// Sink for received data, opened by WriteReceivedData on the first subrecord and closed by
		/// HandleEndFile or OnClose.
		/// </summary>
		private StreamHelper receiveOutput;

		private CertificateHandle decryptionCert;

		private CertificateHandle rolloverCert;

		private CertificateHandle receiptSigningCert;

		private CertificateHandle fileSigningCert;

		private CertificateHandle sessionAuthCert;

		private CertificateHandle fileEncryptionCert;

		private CertificateHandle fileVerificationCert;

		private CertificateHandle receiptVerificationCert;

		private CertificateHandle recipientSessionAuthCert;

		private CertificateHandle altEncryptionCert;

		private CertificateHandle altVerificationCert;

		private DateStamper sendTime;

		/// <summary>
		/// Progress marker set by TracePacket from each command seen; SendCommand sets 2 after
		/// refusing a file and ToggleSpeaker turns 7 into 2.
		/// </summary>
		private int protocolState;

		/// <summary>
		/// Set when a '3' rejection from the peer carries 'Y'; allowRetry is the flag this side
		/// puts in its own rejections.
		/// </summary>
		private bool retry;

		private bool allowRetry;

		private IVirtualFileEvents eventSink;

		private FileHeader sendHeader = new FileHeader();

		private FileHeader receivedHeader = new FileHeader();

		private ExchangeHeader localExchange = new ExchangeHeader();

		private ExchangeHeader remoteExchange = new ExchangeHeader();

		private MessageEnvelope outgoingResponse = new MessageEnvelope();

		private MessageEnvelope incomingResponse = new MessageEnvelope();

		/// <summary>
		/// Reason written into the next 'F' packet; SendCommand resets it right after writing.
		/// </summary>
		private FailureRecord failure = new FailureRecord();

		private ObjectList certStore = new ObjectList();

		private string ssidValue = "";

		private string passwordValue = "";

		/// <summary>
		/// Store type and subject that SendFile passes to ExportCertificate to find the certificate
		/// to send.
		/// </summary>
		private int exchangeCertStoreType = 8;

		private string exchangeCertSubject = "*";

		/// <summary>
		/// Template the received header expands into the local file name, which is joined to
		/// receiveDirectory.
		/// </summary>
		private string receivedFileNameFormat = "%VirtualFileName%";

		/// <summary>
		/// Reason placed in an outgoing '3' rejection; the text is only sent at version 3.
		/// </summary>
		private string answerReasonCode = "";

		private string answerReasonText = "";

		private int fileHashAlgorithm = 1;


		/// <summary>
		/// Keeps the event object as the typed sink only when it implements IVirtualFileEvents,
		/// otherwise the Fire methods here skip their events; ResetState then sets every listed
		/// field to its default.
		/// </summary>
		public OftpClientSession(object events, object owner) : base(events, owner)
		{
			if (events is IVirtualFileEvents)
			{
				this.eventSink = (IVirtualFileEvents)events;
			}
			this.ResetState();
		}


		/// <summary>
		/// Replaces the typed sink only when the new object implements IVirtualFileEvents, then
		/// lets the base class attach it too.
		/// </summary>
		public override void AttachEventSink(object sink)
		{
			if (sink is IVirtualFileEvents)
			{
				this.eventSink = (IVirtualFileEvents)sink;
			}
			base.AttachEventSink(sink);
		}


		/// <summary>
		/// Returns the local certificate chosen by certificateType; types 0 and 1 both give the
		/// session authentication certificate and unknown types give null.
		/// </summary>
		public CertificateHandle GetCertificate()
		{
			switch (this.certificateType)
			{
				case 0: return this.sessionAuthCert;
				case 1: return this.sessionAuthCert;
				case 2: return this.decryptionCert;
				case 3: return this.fileSigningCert;
				case 4: return this.receiptSigningCert;
				case 10: return this.rolloverCert;
				default: return null;
			}
		}


		/// <summary>
		/// Validates first, so with failOnUntrustedCert set an untrusted certificate throws 690
		/// before any field changes; type 0 stores it in four roles and clears the rollover
		/// certificate, other known types set one field, and unknown types store nothing.
		/// </summary>
		public void SetCertificate(CertificateHandle certificate)
		{
			this.CheckCertificate(certificate);
			switch (this.certificateType)
			{
				case 0:
				{
					this.sessionAuthCert = (this.decryptionCert = (this.fileSigningCert = (this.receiptSigningCert = certificate)));
					this.rolloverCert = null;
					return;
				}
				case 1:
				{
					this.sessionAuthCert = certificate;
					return;
				}
				case 2:
				{
					this.decryptionCert = certificate;
					return;
				}
				case 3:
				{
					this.fileSigningCert = certificate;
					return;
				}
				case 4:
				{
					this.receiptSigningCert = certificate;
					return;
				}
				case 10:
				{
					this.rolloverCert = certificate;
					return;
				}
				default:
				{
					return;
				}
			}
		}


		public int GetCertificateType()
		{
			return this.certificateType;
		}


		public void SetCertificateType(int value)
		{
			this.certificateType = value;
		}


		/// <summary>
		/// The SSID and password announced to the server live in localExchange, which writes the
		/// outgoing 'X' packet; the values expected back are ssidValue and passwordValue.
		/// </summary>
		public string GetRemotePassword()
		{
			return this.localExchange.GetRemotePassword();
		}


		public void SetRemotePassword(string value)
		{
			this.localExchange.SetRemotePassword(value);
		}


		/// <summary>
		/// Used as the originator of sent files and checked against the destination of received
		/// ones; IsRouted compares it with the remote SSID.
		/// </summary>
		public string GetRemoteSfid()
		{
			return this.remoteSfid;
		}


		public void SetRemoteSfid(string value)
		{
			this.remoteSfid = value;
		}


		public string GetRemoteSsid()
		{
			return this.localExchange.GetRemoteSsid();
		}


		public void SetRemoteSsid(string value)
		{
			this.localExchange.SetRemoteSsid(value);
		}


		public bool GetCompressFiles()
		{
			return this.compressFiles;
		}


		public void SetCompressFiles(bool value)
		{
			this.compressFiles = value;
		}


		public string GetReceiveDirectory()
		{
			return this.receiveDirectory;
		}


		/// <summary>
		/// Null becomes empty, and with an empty directory HandleStartFile builds no default file
		/// path.
		/// </summary>
		public void SetReceiveDirectory(string value)
		{
			if (value == null)
			{
				value = "";
			}
			this.receiveDirectory = value;
		}


		public int GetCipher()
		{
			return this.cipher;
		}


		public void SetCipher(int value)
		{
			this.cipher = value;
		}


		public int GetReceiptHashAlgorithm()
		{
			return this.receiptHashAlgorithm;
		}


		/// <summary>
		/// Values outside 0 to 2 throw 682 and leave the stored algorithm unchanged.
		/// </summary>
		public void SetReceiptHashAlgorithm(int value)
		{
			if (value < 0 || value > 2)
			{
				throw new EngineException(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			this.receiptHashAlgorithm = value;
		}


		public int GetFileHashAlgorithm()
		{
			return this.fileHashAlgorithm;
		}


		public void SetFileHashAlgorithm(int value)
		{
			if (value < 0 || value > 2)
			{
				throw new EngineException(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			this.fileHashAlgorithm = value;
		}


		/// <summary>
		/// Names the digest for the signer; any value outside 0 to 2 gives an empty name.
		/// </summary>
		private string GetHashAlgorithmName(int algorithm)
		{
			if (algorithm == 0)
			{
				return "SHA1";
			}
			if (algorithm == 1)
			{
				return "SHA256";
			}
			if (algorithm == 2)
			{
				return "SHA512";
			}
			return "";
		}


		/// <summary>
		/// True only while no RunState call has a state in force.
		/// </summary>
		public bool IsPlainSession()
		{
			return this.currentState == 0;
		}


		public int GetMaxRecordSize()
		{
			return this.maxRecordSize;
		}


		public void SetMaxRecordSize(int value)
		{
			this.maxRecordSize = value;
		}


		public bool GetOverwriteExisting()
		{
			return this.overwriteExisting;
		}


		public void SetOverwriteExisting(bool value)
		{
			this.overwriteExisting = value;
		}


		/// <summary>
		/// Returns the peer certificate chosen by recipientCertificateType; 0 and 1 both give the
		/// session authentication certificate and unknown types give null.
		/// </summary>
		public CertificateHandle GetRecipientCertificate()
		{
			switch (this.recipientCertificateType)
			{
				case 0: return this.recipientSessionAuthCert;
				case 1: return this.recipientSessionAuthCert;
				case 2: return this.fileEncryptionCert;
				case 3: return this.fileVerificationCert;
				case 4: return this.receiptVerificationCert;
				case 10: return this.altEncryptionCert;
				case 11: return this.altVerificationCert;
				default: return null;
			}
		}


		/// <summary>
		/// Validates like SetCertificate; type 0 fills the session, encryption, verification and
		/// receipt roles and clears both alternate certificates, unknown types store nothing.
		/// </summary>
		public void SetRecipientCertificate(CertificateHandle certificate)
		{
			this.CheckCertificate(certificate);
			switch (this.recipientCertificateType)
			{
				case 0:
				{
					this.recipientSessionAuthCert = (this.fileEncryptionCert = (this.fileVerificationCert = (this.receiptVerificationCert = certificate)));
					this.altEncryptionCert = null;
					this.altVerificationCert = null;
					return;
				}
				case 1:
				{
					this.recipientSessionAuthCert = certificate;
					return;
				}
				case 2:
				{
					this.fileEncryptionCert = certificate;
					return;
				}
				case 3:
				{
					this.fileVerificationCert = certificate;
					return;
				}
				case 4:
				{
					this.receiptVerificationCert = certificate;
					return;
				}
				case 10:
				{
					this.altEncryptionCert = certificate;
					return;
				}
				case 11:
				{
					this.altVerificationCert = certificate;
					return;
				}
				default:
				{
					return;
				}
			}
		}


		public int GetRecipientCertificateType()
		{
			return this.recipientCertificateType;
		}


		public void SetRecipientCertificateType(int value)
		{
			this.recipientCertificateType = value;
		}


		/// <summary>
		/// The secure authentication flag is held in localExchange through its compression-enabled
		/// accessor, so it travels in the outgoing 'X' packet and HandleStartSession compares it
		/// with the server's same flag.
		/// </summary>
		public bool IsSecureAuthentication()
		{
			return this.localExchange.IsCompressionEnabled();
		}


		public void SetSecureAuthentication(bool value)
		{
			this.localExchange.SetCompressionEnabled(value);
		}


		public string GetPasswordValue()
		{
			return this.passwordValue;
		}


		public void SetPasswordValue(string value)
		{
			this.passwordValue = value;
		}


		public string GetSfidValue()
		{
			return this.sfidValue;
		}


		public void SetSfidValue(string value)
		{
			this.sfidValue = value;
		}


		public string GetSsidValue()
		{
			return this.ssidValue;
		}


		public void SetSsidValue(string value)
		{
			this.ssidValue = value;
		}


		public bool GetSignedReceipt()
		{
			return this.signedReceipt;
		}


		public void SetSignedReceipt(bool value)
		{
			this.signedReceipt = value;
		}


		public string GetTempPath()
		{
			return this.tempPath;
		}


		public void SetTempPath(string value)
		{
			this.tempPath = value;
		}


		/// <summary>
		/// Number of DATA packets that may be sent before waiting for a 'C' packet;
		/// HandleStartSession lowers it to the server's value.
		/// </summary>
		public int GetCreditCount()
		{
			return this.localExchange.GetCredit();
		}


		public void SetCreditCount(int value)
		{
			this.localExchange.SetCredit(value);
		}


		public string GetPasswordCode()
		{
			return this.localExchange.GetUserInfo();
		}


		public void SetPasswordCode(string value)
		{
			this.localExchange.SetUserInfo(value);
		}


		/// <summary>
		/// True unless the SSL start mode is 3, the mode SetSecureMode(false) selects;
		/// DropConnection shuts down the secure channel only when this is true.
		/// </summary>
		public bool IsNotRestricted()
		{
			return this.GetSslStartMode() != 3;
		}


		/// <summary>
		/// Pairs port and start mode: secure uses port 6619 with mode 1, plain uses 3305 with mode
		/// 3.
		/// </summary>
		public void SetSecureMode(bool secure)
		{
			this.SetRemotePort((!secure) ? 3305 : 6619);
			this.SetSslStartMode((!secure) ? 3 : 1);
		}


		public int GetProtocolVersion()
		{
			return this.protocolVersion;
		}


		/// <summary>
		/// Also stored in localExchange so the next 'X' packet announces it; HandleStartSession
		/// then replaces it with the server's version.
		/// </summary>
		public void SetProtocolVersion(int value)
		{
			this.protocolVersion = value;
			this.localExchange.SetProtocolVersionIndex(value);
		}


		/// <summary>
		/// Below version 2 the time is first formatted and reparsed with the fixed pattern, so
		/// anything finer than seconds is dropped before virtualFileDateFormat is applied; with no
		/// time set the result is empty.
		/// </summary>
		public string GetFormattedSendTime()
		{
			if (this.sendTime == null)
			{
				return "";
			}
			if (this.protocolVersion < 2)
			{
				return new DateStamper(DateStamper.Parse(this.sendTime.Format("MM/dd/yyyy HH:mm:ss"), false)).Format(this.virtualFileDateFormat);
			}
			return this.sendTime.Format(this.virtualFileDateFormat);
		}


		/// <summary>
		/// Empty text clears the time, so BeginSend creates a new DateStamper; other text goes
		/// through DateStamper.Parse.
		/// </summary>
		public void SetSendTime(string value)
		{
			this.sendTime = ((value.Length == 0) ? null : new DateStamper(DateStamper.Parse(value, false)));
		}


		public int GetSfidFormat()
		{
			return this.sfidFormat;
		}


		/// <summary>
		/// Out-of-range values fall back to 0; for example 7 becomes the unstructured format.
		/// </summary>
		public void SetSfidFormat(int value)
		{
			if (value < 0 || value > 3)
			{
				value = 0;
			}
			this.sfidFormat = value;
		}


		public int GetVirtualFileSecurityLevel()
		{
			return this.virtualFileSecurityLevel;
		}


		public void SetVirtualFileSecurityLevel(int value)
		{
			this.virtualFileSecurityLevel = value;
		}


		public ObjectList GetCertStore()
		{
			return this.certStore;
		}


		public bool GetSignNerpCreator()
		{
			return this.outgoingResponse.GetIncludeCreator();
		}


		/// <summary>
		/// Both envelopes share the flag, so sent and received responses are treated alike.
		/// </summary>
		public void SetSignNerpCreator(bool value)
		{
			this.outgoingResponse.SetIncludeCreator(value);
			this.incomingResponse.SetIncludeCreator(value);
		}


		/// <summary>
		/// Operation 0 is Connect: with secure authentication it needs version 3 and both session
		/// certificates. Operation 1 is a send: unless the file is routed, signed receipts and file
		/// security need version 3 and their certificates, and encryption is satisfied by either
		/// the primary or the alternate recipient certificate.
		/// </summary>
		private void ValidateSettings(int operation)
		{
			if (operation == 0 && this.IsSecureAuthentication())
			{
				if (this.protocolVersion < 3)
				{
					throw new EngineException(688, "SecureAuthentication is only supported when using OFTP version 2.0.");
				}
				if (this.sessionAuthCert == null)
				{
					throw new EngineException(689, "Certificate must be set for secure authentication.");
				}
				if (this.recipientSessionAuthCert == null)
				{
					throw new EngineException(689, "RecipientCert must be set for secure authentication.");
				}
			}
			if (operation == 1)
			{
				if (this.signedReceipt && !this.IsRouted())
				{
					if (this.protocolVersion < 3)
					{
						throw new EngineException(688, "SignedReceipt is only supported when using OFTP version 2.0.");
					}
					if (this.receiptVerificationCert == null)
					{
						throw new EngineException(689, "RecipientCert must be set for receipt signature verification.");
					}
				}
				if (this.virtualFileSecurityLevel != 0 && !this.IsRouted())
				{
					if (this.protocolVersion < 3)
					{
						throw new EngineException(688, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
					}
					if (this.UseSigning() && this.fileSigningCert == null)
					{
						throw new EngineException(689, "Certificate must be set in order to sign the file.");
					}
					if (this.UseEncryption() && this.fileEncryptionCert == null && this.altEncryptionCert == null)
					{
						throw new EngineException(689, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}


		public void ChangeDirection()
		{
			// Sent without waiting; TracePacket flips isSpeaker as the 'R' goes out.
			this.SendCommand(82, false);
		}


		public void SetSendStream(StreamHelper stream)
		{
			this.SendStream = stream;
		}


		public void SetReceiveStream(StreamHelper stream)
		{
			this.ReceiveStream = stream;
		}


		/// <summary>
		/// Validates, stores the local file and virtual name, and runs state 19, which performs the
		/// whole send before returning. An empty virtual name defaults to the file's name part, so
		/// "dir/a.txt" gives "a.txt"; virtualName itself must not be null because its Length is
		/// read.
		/// </summary>
		public void BeginSend(string fileName, string virtualName)
		{
			this.ValidateSettings(1);
			this.sendFileName = ((fileName == null) ? "" : fileName);
			string defaultName = (fileName == null || fileName.Length == 0) ? "" : new FilePath(fileName).GetName();
			this.virtualFileName = ((virtualName.Length != 0) ? virtualName : defaultName);
			// A preset send time is kept; otherwise the header date comes from a new DateStamper.
			if (this.sendTime == null)
			{
				this.sendTime = new DateStamper();
			}
			this.retry = false;
			this.SetState(19);
		}


		/// <summary>
		/// Exports the certificate to a temporary file, sends it under a virtual name built from
		/// certificateIndex, and deletes the file in the finally block; the delete is skipped when
		/// the export itself failed.
		/// </summary>
		public void SendFile(string certificateSource, int certificateIndex)
		{
			bool exported = false;
			try
			{
				certificateSource = TrustServiceStatusList.ExportCertificate(certificateSource, this.exchangeCertStoreType, this.exchangeCertSubject, this.tempPath, this.Owner);
				exported = true;
				this.BeginSend(certificateSource, NumberFormatter.GetCertificateFileName(certificateIndex));
			}
			finally
			{
				if (exported)
				{
					new FilePath(certificateSource).Delete();
				}
			}
		}


		/// <summary>
		/// Fills outgoingResponse and runs state 21, which sends 'N' if the reason code is non-zero
		/// and 'E' otherwise; code and text are only applied when not already set, and both data
		/// fields arrive as Base64. It then waits for the peer's reply.
		/// </summary>
		public void SendNerpData(string virtualName, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string primaryData, string secondaryData)
		{
			this.outgoingResponse.SetVirtualFileName(virtualName);
			this.outgoingResponse.SetDateAndTime(dateTime, this.protocolVersion);
			this.outgoingResponse.SetDestination(destination);
			this.outgoingResponse.SetOriginator(originator);
			this.outgoingResponse.SetCreator(creator);
			this.outgoingResponse.SetReasonCodeIfUnset(reasonCode);
			this.outgoingResponse.SetReasonTextIfEmpty(reasonText);
			this.outgoingResponse.SetPrimaryDataFromBase64(primaryData);
			this.outgoingResponse.SetSecondaryDataFromBase64(secondaryData);
			this.SetState(21);
			this.WaitForResponse();
		}


		/// <summary>
		/// Fills certStore, the list CheckCertificate validates certificates against.
		/// </summary>
		public void RefreshTrustedCerts()
		{
			TrustServiceStatusList.ImportTrustedCertificates(this.trustedCertsUrl, this.certStore, this.GetProxySettings(), this.followRedirects);
		}


		public void Connect()
		{
			// Checks secure authentication settings before state 2 opens and logs in.
			this.ValidateSettings(0);
			this.SetState(2);
		}


		/// <summary>
		/// The speaker sends 'F', then either drops the connection or pumps events until the peer
		/// closes it; a non-speaker sends nothing and only drops when disconnectAfterEndSession is
		/// set.
		/// </summary>
		public void EndSession()
		{
			if (this.IsConnected())
			{
				if (this.isSpeaker)
				{
					this.SendCommand(70, false);
					if (this.disconnectAfterEndSession)
					{
						this.DropConnection();
						return;
					}
					while (this.IsConnected())
					{
						this.DoEvents();
					}
					return;
				}
				if (this.disconnectAfterEndSession)
				{
					this.DropConnection();
				}
			}
		}


		/// <summary>
		/// Receives files until the peer has nothing left: each pass runs state 20 and pumps events
		/// until the file ends. A complete file is answered with '4', then, if accepted, with an
		/// end-to-end response; a following 'R' ends the method, any other packet starts the next
		/// pass. For a refused file, an 'R' or 'F' reply ends the loop.
		/// </summary>
		public void ProcessSession()
		{
			for (; ; )
			{
				this.receiving = true;
				this.fileReceived = false;
				this.SetState(20);
				this.SetProcessing(true);
				while (this.receiving)
				{
					this.DoEvents();
				}
				this.SetProcessing(false);
				// No complete file arrived, for example because the peer handed the turn back or
				// ended the session.
				if (!this.fileReceived)
				{
					break;
				}
				this.SendCommandAndWait(52);
				if (this.acceptReceivedFile)
				{
					// The response echoes the received file's header, and any reason code set
					// while decoding makes state 21 send 'N'.
					this.outgoingResponse.CopyFromReader(this.receivedHeader);
					this.SetState(21);
					this.WaitForResponse();
					if (this.packet[0] != 82)
					{
						continue;
					}
					return;
				}
				if (this.packet[0] == 82 || this.packet[0] == 70)
				{
					break;
				}
			}
		}


		/// <summary>
		/// Restores defaults, including plain mode on port 3305 and new header and envelope
		/// objects, so credit, buffer size and secure authentication stored in localExchange are
		/// lost too. fireEndResponseOnSend, disconnectAfterEndSession, allowRouting,
		/// acceptAnySfidCode, enforceProtocolVersion, sendCdAfterEfpa, followRedirects, retry,
		/// allowRetry, fileHashAlgorithm, receivedFileNameFormat, tempReceiveFile and the exchange
		/// certificate settings keep their values.
		/// </summary>
		public override void ResetState()
		{
			// Reading always starts by asking the transport for the 4-byte header that carries the
			// packet length.
			this.RequestBytes(4);
			this.SetRemotePort(3305);
			this.SetSecureMode(false);
			this.packet = ProcessorBase.EmptyBytes;
			this.header = new byte[4];
			this.packetOffset = 0;
			this.headerOffset = 0;
			this.readState = 0;
			this.currentState = 0;
			this.certificateType = 0;
			this.cipher = 0;
			this.receiptHashAlgorithm = 0;
			this.recipientCertificateType = 0;
			this.virtualFileSecurityLevel = 0;
			this.protocolVersion = 3;
			this.compressFiles = false;
			this.overwriteExisting = false;
			this.receiving = false;
			this.fileReceived = false;
			this.signedReceipt = false;
			this.waitingForResponse = false;
			this.inTransfer = false;
			this.isSpeaker = true;
			this.friendlyLogFormat = true;
			this.deleteOnError = true;
			this.failOnUntrustedCert = true;
			this.acceptReceivedFile = true;
			this.virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";
			this.remoteSfid = "";
			this.encodedFileName = "";
			this.processedFileName = "";
			this.sfidValue = "";
			this.tempPath = "";
			this.trustedCertsUrl = "http://www.odette.org/TSL/TSL_OFTP2.XML";
			this.receiveDirectory = ".";
			this.receivedFileNames = new string[1];
			this.ReceiveStream = null;
			this.fileDescription = "";
			this.sendFileName = "";
			this.virtualFileName = "";
			this.receivedCreditCount = 0;
			this.maxRecordSize = 0;
			this.recordCount = 0;
			this.restartPosition = 0;
			this.sfidFormat = 0;
			this.bytesSent = 0L;
			this.bytesReceived = 0L;
			this.receiveOutput = null;
			this.decryptionCert = null;
			this.rolloverCert = null;
			this.receiptSigningCert = null;
			this.fileSigningCert = null;
			this.sessionAuthCert = null;
			this.fileEncryptionCert = null;
			this.fileVerificationCert = null;
			this.receiptVerificationCert = null;
			this.recipientSessionAuthCert = null;
			this.altVerificationCert = null;
			this.altEncryptionCert = null;
			this.sendTime = null;
			this.sendingFileDateTime = "";
			this.sendHeader = new FileHeader();
			this.receivedHeader = new FileHeader();
			this.localExchange = new ExchangeHeader();
			this.remoteExchange = new ExchangeHeader();
			this.outgoingResponse = new MessageEnvelope();
			this.incomingResponse = new MessageEnvelope();
			this.certStore = new ObjectList();
			this.ssidValue = "";
			this.passwordValue = "";
			this.protocolState = 0;
		}


		public override void Abort()
		{
			this.SetState(0);
		}


		/// <summary>
		/// Handles named configuration items: a query returns the current value as text and a set
		/// changes it and returns an empty string; numbers are turned into decimal text and
		/// booleans into "True" or "False", and names not matched here go to the base class.
		/// </summary>
		protected internal override string HandleSetting(ConfigItem item)
		{
			if (item.Is("SFIDFormat"))
			{
				if (item.IsQuery())
				{
					switch (this.sfidFormat)
					{
						case 0: return "U";
						case 1: return "T";
						case 2: return "F";
						case 3: return "V";
					}
				}
				// Letters other than U, T, V and F leave the format unchanged.
				string text = item.GetValue();
				if (text.Equals("U"))
				{
					this.SetSfidFormat(0);
				}
				else if (text.Equals("T"))
				{
					this.SetSfidFormat(1);
				}
				else if (text.Equals("V"))
				{
					this.SetSfidFormat(3);
				}
				else if (text.Equals("F"))
				{
					this.SetSfidFormat(2);
				}
			}
			else if (item.Is("RestartSupported"))
			{
				if (item.IsQuery())
				{
					return this.localExchange.GetConfirmationFlag();
				}
				this.localExchange.SetConfirmationFlag(item.GetValue());
			}
			else if (item.Is("RestartPosition"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.restartPosition) ?? "";
				}
				this.restartPosition = item.GetInt();
			}
			else if (item.Is("MaxRecordSize"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.maxRecordSize) ?? "";
				}
				this.maxRecordSize = item.GetInt();
			}
			else if (item.Is("RecordCount"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.recordCount) ?? "";
				}
				this.recordCount = item.GetInt();
			}
			else if (item.Is("CreditCount"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.GetCreditCount()) ?? "";
				}
				this.SetCreditCount(item.GetInt());
			}
			else if (item.Is("FileDescription"))
			{
				if (item.IsQuery())
				{
					return this.fileDescription;
				}
				this.fileDescription = item.GetRawValue();
			}
			else if (item.Is("TempPath"))
			{
				if (item.IsQuery())
				{
					return this.tempPath;
				}
				this.tempPath = item.GetRawValue();
			}
			else if (item.Is("TrustedCertsData"))
			{
				if (item.IsQuery())
				{
					return this.trustedCertsUrl;
				}
				this.trustedCertsUrl = item.GetRawValue();
			}
			else if (item.Is("EncodeFile"))
			{
				// Set-only action: runs the named file through EncodeStream with the current
				// security and compression settings and returns the encoded copy's path, which
				// ends in ".processed"; any failure is reported as 679.
				if (!item.IsQuery())
				{
					string fileName = item.GetRawValue();
					StreamHelper input = null;
					try
					{
						input = new FileInputStream(fileName);
						this.EncodeStream(input, fileName, true);
					}
					catch (Exception ex)
					{
						throw new EngineException(679, "Error encoding file: " + EngineException.GetMessage(ex));
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Close();
							}
							catch (Exception)
							{
							}
							input = null;
						}
					}
					return this.encodedFileName;
				}
			}
			else if (item.Is("DecodeFile"))
			{
				// Set-only action: decodes the named file in place, using the same path as source
				// and target, by the current security settings.
				if (!item.IsQuery())
				{
					string fileName = item.GetRawValue();
					return this.DecodeReceivedFile(fileName, fileName);
				}
			}
			else if (item.Is("ConnectionType"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.localExchange.GetCapabilityCode()) ?? "";
				}
				this.localExchange.SetCapabilityCode(item.GetInt());
			}
			else if (item.Is("ReceivedConnectionType"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.remoteExchange.GetCapabilityCode()) ?? "";
				}
				this.remoteExchange.SetCapabilityCode(item.GetInt());
			}
			else if (item.Is("FriendlyLogFormat"))
			{
				if (item.IsQuery())
				{
					return (!this.friendlyLogFormat) ? "False" : "True";
				}
				this.friendlyLogFormat = item.GetBool();
			}
			else if (item.Is("DeleteOnError"))
			{
				if (item.IsQuery())
				{
					return (!this.deleteOnError) ? "False" : "True";
				}
				this.deleteOnError = item.GetBool();
			}
			else if (item.Is("FollowRedirects"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.followRedirects) ?? "";
				}
				this.followRedirects = item.GetInt();
			}
			else if (item.Is("CertificateType"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.GetCertificateType()) ?? "";
				}
				this.SetCertificateType(item.GetInt());
			}
			else if (item.Is("RecipientCertificateType"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.GetRecipientCertificateType()) ?? "";
				}
				this.SetRecipientCertificateType(item.GetInt());
			}
			else if (item.Is("FailOnUntrustedCert"))
			{
				if (item.IsQuery())
				{
					return (!this.failOnUntrustedCert) ? "False" : "True";
				}
				this.failOnUntrustedCert = item.GetBool();
			}
			else if (item.Is("AllowRouting"))
			{
				if (item.IsQuery())
				{
					return (!this.allowRouting) ? "False" : "True";
				}
				this.allowRouting = item.GetBool();
			}
			else if (item.Is("AcceptAnySFIDCode"))
			{
				if (item.IsQuery())
				{
					return (!this.acceptAnySfidCode) ? "False" : "True";
				}
				this.acceptAnySfidCode = item.GetBool();
			}
			else if (item.Is("VirtualFileDateFormat"))
			{
				if (item.IsQuery())
				{
					return this.virtualFileDateFormat;
				}
				this.virtualFileDateFormat = item.GetValue();
			}
			else if (item.Is("ChangeDirection") && item.IsQuery())
			{
				// The query form triggers the action.
				this.ChangeDirection();
			}
			else if (item.Is("SignNERPCreator"))
			{
				if (item.IsQuery())
				{
					return (!this.GetSignNerpCreator()) ? "False" : "True";
				}
				this.SetSignNerpCreator(item.GetBool());
			}
			else if (item.Is("FireEndResponseOnSend"))
			{
				if (item.IsQuery())
				{
					return (!this.fireEndResponseOnSend) ? "False" : "True";
				}
				this.fireEndResponseOnSend = item.GetBool();
			}
			else if (item.Is("DisconnectAfterEndSession"))
			{
				if (item.IsQuery())
				{
					return (!this.disconnectAfterEndSession) ? "False" : "True";
				}
				this.disconnectAfterEndSession = item.GetBool();
			}
			else if (item.Is("EnforceProtocolVersion"))
			{
				if (item.IsQuery())
				{
					return (!this.enforceProtocolVersion) ? "False" : "True";
				}
				this.enforceProtocolVersion = item.GetBool();
			}
			else if (item.Is("ExchangeBufferSize"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.localExchange.GetBufferSize()) ?? "";
				}
				this.localExchange.SetBufferSize(item.GetInt());
			}
			else if (item.Is("ExchangeCertStoreType"))
			{
				if (item.IsQuery())
				{
					return string.Concat(this.exchangeCertStoreType) ?? "";
				}
				this.exchangeCertStoreType = item.GetInt();
			}
			else if (item.Is("ExchangeCertSubject"))
			{
				if (item.IsQuery())
				{
					return this.exchangeCertSubject;
				}
				this.exchangeCertSubject = item.GetValue();
			}
			else
			{
				if (item.Is("ReceivedFileDescription") && item.IsQuery())
				{
					return this.receivedHeader.GetFileDescription();
				}
				if (item.Is("ReceivedFileEncryptionAlg") && item.IsQuery())
				{
					return string.Concat(this.receivedHeader.GetCipherSuite()) ?? "";
				}
				if (item.Is("ReceivedFileNameFormat"))
				{
					if (item.IsQuery())
					{
						return this.receivedFileNameFormat;
					}
					this.receivedFileNameFormat = item.GetValue();
				}
				else
				{
					if (item.Is("ReceivedFileName") && item.IsQuery())
					{
						if (this.receivedFileNames.Length == 0)
						{
							return "";
						}
						return this.receivedFileNames[0];
					}
					if (item.Is("SendingFileDateTime"))
					{
						if (item.IsQuery())
						{
							return this.sendingFileDateTime;
						}
						this.sendingFileDateTime = item.GetValue();
					}
					else
					{
						if (item.Is("ReceivedFileDateTime") && item.IsQuery())
						{
							// Returns the received date and time fields joined with no separator.
							return this.receivedHeader.GetFileDate() + this.receivedHeader.GetFileTime();
						}
						if (item.Is("SendCDAfterEFPA"))
						{
							if (item.IsQuery())
							{
								return this.sendCdAfterEfpa.ToString() ?? "";
							}
							this.sendCdAfterEfpa = item.GetBool();
						}
						else if (item.Is("Retry"))
						{
							if (item.IsQuery())
							{
								return this.retry.ToString() ?? "";
							}
							this.retry = item.GetBool();
						}
						else if (item.Is("AllowRetry"))
						{
							if (item.IsQuery())
							{
								return this.allowRetry.ToString() ?? "";
							}
							this.allowRetry = item.GetBool();
						}
						else if (item.Is("OutgoingERPReasonCode"))
						{
							if (item.IsQuery())
							{
								return string.Concat(this.outgoingResponse.GetReasonCode()) ?? "";
							}
							if (this.outgoingResponse != null)
							{
								this.outgoingResponse.SetReasonCode(item.GetInt());
							}
						}
						else if (item.Is("OutgoingERPReasonText"))
						{
							if (item.IsQuery())
							{
								return this.outgoingResponse.GetReasonText();
							}
							if (this.outgoingResponse != null)
							{
								this.outgoingResponse.SetReasonText(item.GetValue());
							}
						}
						else if (item.Is("ReceiptHashAlgorithm"))
						{
							if (item.IsQuery())
							{
								return string.Concat(this.GetReceiptHashAlgorithm()) ?? "";
							}
							this.SetReceiptHashAlgorithm(item.GetInt());
						}
						else if (item.Is("FileHashAlgorithm"))
						{
							if (item.IsQuery())
							{
								return string.Concat(this.GetFileHashAlgorithm()) ?? "";
							}
							this.SetFileHashAlgorithm(item.GetInt());
						}
						else
						{
							return base.HandleSetting(item);
						}
					}
				}
			}
			return "";
		}


		public void SetState(int state)
		{
			this.RunState(state);
		}


		/// <summary>
		/// Runs one protocol state under the Owner lock: 0 interrupts, 2 connects and logs in, 19
		/// sends a file, 20 receives and 21 sends an end-to-end response. EngineExceptions from the
		/// state, and any error ReceiveBytes stored meanwhile, are rethrown by ThrowLastError after
		/// currentState is put back.
		/// </summary>
		private void RunState(int state)
		{
			int previousState = this.currentState;
			lock (this.Owner)
			{
				if (state == 0)
				{
					this.Interrupt();
				}
				else
				{
					this.BeginOperation();
					// With no connection, state 2 runs first; currentState is then left at its old
					// value, though the switch below still runs the requested state.
					if (state != 2 && !this.IsConnected())
					{
						this.SetState(2);
					}
					else
					{
						this.currentState = state;
					}
					try
					{
						switch (state)
						{
							case 2:
								{
									// The side that opens the connection starts as speaker.
									if (!this.IsConnected())
									{
										this.ConnectToServer();
										this.isSpeaker = true;
									}
									// Waits for the server's first packet, then sends 'X' and lets
									// HandlePacket pass the server's 'X' to HandleStartSession.
									this.WaitForResponse();
									this.SendCommandAndWait(88);
									if (!this.UseSecureAuthentication())
									{
										break;
									}
									// With secure authentication, 'J' is sent and the server's
									// reply, handled in HandlePacket, runs the challenge exchange.
									this.SendCommandAndWait(74);
									break;
								}
							case 19:
								{
									this.inTransfer = true;
									this.PrepareSendHeader();
									this.SendCommand(72, false);
									this.WaitForResponse();
									// '2' accepts the file and the data is streamed; '3' refuses
									// it and HandleStartFileNegative raises the reason as an
									// exception; any other packet goes to HandlePacket.
									switch (this.packet[0])
									{
										case 50:
											this.HandleStartFilePositive();
											this.SendFileData();
											break;
										case 51:
											this.HandleStartFileNegative();
											this.SetState(19);
											break;
										default:
											this.HandlePacket();
											break;
									}
									break;
								}
							case 20:
								{
									this.inTransfer = true;
									// As speaker, this side hands the turn over with 'R' and
									// handles the reply; the receive loop keeps running while
									// connected and the last packet is not an 'R', which is the
									// peer handing the turn straight back.
									if (this.isSpeaker)
									{
										this.SendCommandAndWait(82);
									}
									if (this.IsConnected() && this.packet[0] != 82)
									{
										break;
									}
									this.receiving = false;
									break;
								}
							case 21:
								// Only the speaker may send a response, so this pumps events until
								// an incoming 'R' makes this side the speaker.
								while (!this.isSpeaker)
								{
									this.DoEvents();
								}
								// A non-zero reason code, such as 33 set by DecodeReceivedFile
								// after a failed decryption, turns the positive 'E' into a
								// negative 'N'.
								if (this.outgoingResponse.GetReasonCode() != 0)
								{
									this.SendCommand(78, false);
								}
								else
								{
									this.SendCommand(69, false);
								}
								if (this.fireEndResponseOnSend)
								{
									this.FireEndResponse(this.outgoingResponse.GetVirtualFileName(), this.outgoingResponse.ComposeKey(this.virtualFileDateFormat), this.outgoingResponse.GetDestination(), this.outgoingResponse.GetOriginator(), this.outgoingResponse.GetCreator(), this.outgoingResponse.GetReasonCode(), this.outgoingResponse.GetReasonText(), new string[] { this.outgoingResponse.GetPrimaryDataBase64() }, this.outgoingResponse.GetSecondaryDataBase64(), 1);
								}
								break;
						}
					}
					catch (EngineException ex)
					{
						this.inTransfer = false;
						this.SetLastError(ex);
					}
					try
					{
						if (this.LastError != null)
						{
							// 201 is the code HandleEndSession gives a timeout close; the socket
							// is closed before the error is rethrown, and errors from that close
							// are ignored.
							if (this.LastError.GetCode() == 201)
							{
								try
								{
									this.CloseSocket(false, true);
								}
								catch (EngineException)
								{
								}
							}
							this.ThrowLastError();
						}
					}
					finally
					{
						this.currentState = previousState;
						this.EndOperation();
					}
				}
			}
		}


		/// <summary>
		/// Blocks until ReceiveBytes stores a complete packet and clears waitingForResponse,
		/// pumping events and restarting the timer; a lost connection throws ErrorConnectionLost.
		/// The flag is cleared and waiters on Owner are notified even when it throws, and callers
		/// read the result from packet.
		/// </summary>
		protected internal void WaitForResponse()
		{
			this.waitingForResponse = true;
			this.SetProcessing(true);
			this.ResetTimer(0);
			lock (this.Owner)
			{
				try
				{
					while (this.waitingForResponse)
					{
						if (!this.IsConnected())
						{
							throw new EngineException(ErrorConnectionLost, "Connection dropped by remote host.");
						}
						this.DoEvents();
					}
				}
				finally
				{
					this.waitingForResponse = false;
					HashtableHelper.NotifyAll(this.Owner);
				}
			}
		}


		/// <summary>
		/// Sends bytes that already carry their length prefix and traces them as outgoing; used for
		/// packets built outside SendCommand.
		/// </summary>
		private void SendPacket(byte[] data)
		{
			this.SendRaw(data);
			this.TracePacket(0, data);
		}


		/// <summary>
		/// Dispatches on the command byte of the last received packet; command bytes are ASCII
		/// characters such as 72 for 'H' and 82 for 'R', and commands not listed are ignored.
		/// </summary>
		private void HandlePacket()
		{
			int command = this.packet[0];
			switch (command)
			{
				case 50:
					{
						this.HandleStartFilePositive();
						return;
					}
				case 51:
					{
						this.HandleStartFileNegative();
						return;
					}
				case 52:
					{
						this.HandleEndFilePositive();
						return;
					}
				case 53:
					{
						// A '5' means the peer failed to take the file: the speaker ends the
						// session with 'F', the connection is dropped and HandleEndFileNegative
						// throws the reason.
						if (this.IsConnected())
						{
							if (this.isSpeaker)
							{
								this.SendCommand(70, false);
							}
							this.DropConnection();
						}
						this.HandleEndFileNegative();
						return;
					}
				case 65:
					{
						this.HandleAuthChallenge();
						return;
					}
				case 69:
					{
						// After the response is consumed this side sends 'P', letting the peer
						// send the next file.
						this.HandleEndToEndResponse();
						this.SendReadyToReceive();
						return;
					}
				case 70:
					{
						this.DropConnection();
						this.HandleEndSession();
						return;
					}
				case 72:
					{
						// An 'H' arriving while this side listens outside a receive loop starts
						// one through ReceiveFiles; inside a loop it is handled directly.
						if (!this.isSpeaker && !this.receiving)
						{
							this.ReceiveFiles();
							return;
						}
						this.HandleStartFile();
						return;
					}
				case 74:
					{
						// Challenges the server: 20 random bytes are encrypted for the peer's
						// session authentication certificate, and the server must return them
						// unchanged in an 'S' packet.
						byte[] challenge = new byte[20];
						CipherFactory.GetRandomBytes(challenge);
						SecureMailMessage message = new SecureMailMessage(new SmimeLogger(this), new object());
						message.SetApplyBase64Encoding(false);
						message.Config("IncludeHeaders=false");
						message.Config("IncludeInternalHeaders=false");
						message.SetInputBytes(challenge);
						message.GetEncryptionCertificates().Add(this.recipientSessionAuthCert);
						// Cipher 0 picks 3DES and 1 AES-256 CBC; other values leave the library's
						// default algorithm.
						int selectedCipher = this.cipher;
						if (selectedCipher != 0)
						{
							if (selectedCipher == 1)
							{
								message.SetContentEncryptionAlgorithm("AESCBC256");
							}
						}
						else
						{
							message.SetContentEncryptionAlgorithm("3DES");
						}
						message.Encrypt();
						byte[] encrypted = message.GetOutputBytes();
						PacketBuffer buffer = new PacketBuffer(true);
						buffer.WriteString("A");
						// The encrypted length goes out as two bytes, high byte first; for example
						// 1234 is sent as 4 and 210.
						buffer.WriteSmallInt(encrypted.Length >> 8 & 255);
						buffer.WriteSmallInt(encrypted.Length & 255);
						buffer.WriteBytes(encrypted);
						buffer.WriteLengthPrefix();
						this.SendPacket(buffer.GetData());
						this.WaitForResponse();
						// An 'F' instead of 'S' is the server ending the session, and
						// HandleEndSession turns its reason into an exception.
						if (this.packet[0] == 70)
						{
							this.HandleEndSession();
							return;
						}
						if (this.packet[0] != 83)
						{
							throw new EngineException(671, "Authentication failed: Incorrect response packet type (" + NumberFormatter.GetCommandName(this.packet[0]) + ").");
						}
						// Bytes 1 to 20 of the 'S' packet must equal the challenge exactly.
						if (ByteBuffer.AreEqual(StringUtil.SubArray(this.packet, 1, 20), challenge))
						{
							return;
						}
						throw new EngineException(671, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
					}
				case 78:
					{
						this.HandleNegativeEndResponse();
						this.SendReadyToReceive();
						return;
					}
				case 88:
					{
						this.HandleStartSession();
						return;
					}
			}
		}


		/// <summary>
		/// Sends 'P' and waits; an 'H' reply starts the receive loop, any other reply goes to
		/// HandlePacket.
		/// </summary>
		private void SendReadyToReceive()
		{
			this.SendCommand(80, false);
			this.WaitForResponse();
			if (this.packet[0] == 72)
			{
				this.ReceiveFiles();
				return;
			}
			this.HandlePacket();
		}


		/// <summary>
		/// Same loop as ProcessSession, except that the first pass handles the 'H' already held in
		/// packet instead of running state 20; later passes run state 20 to ask for more.
		/// </summary>
		private void ReceiveFiles()
		{
			bool firstPacket = true;
			for (; ; )
			{
				this.receiving = true;
				this.fileReceived = false;
				if (firstPacket)
				{
					this.HandlePacket();
					firstPacket = false;
				}
				else
				{
					this.SetState(20);
				}
				while (this.receiving)
				{
					this.DoEvents();
				}
				if (!this.fileReceived)
				{
					break;
				}
				this.SendCommandAndWait(52);
				if (this.acceptReceivedFile)
				{
					this.outgoingResponse.CopyFromReader(this.receivedHeader);
					this.SetState(21);
					this.WaitForResponse();
					if (this.packet[0] != 82)
					{
						continue;
					}
					return;
				}
				if (this.packet[0] == 82 || this.packet[0] == 70)
				{
					break;
				}
			}
		}


		/// <summary>
		/// Called for every 'R' traced in either direction; a state of 7, recorded after an
		/// end-to-end response, goes back to 2.
		/// </summary>
		private void ToggleSpeaker()
		{
			this.isSpeaker = !this.isSpeaker;
			if (this.protocolState == 7)
			{
				this.protocolState = 2;
			}
		}


		/// <summary>
		/// Each feature helper below applies its setting only at protocol version 3.
		/// </summary>
		private bool UseCompression()
		{
			return this.compressFiles && this.protocolVersion >= 3;
		}


		private bool UseSecureAuthentication()
		{
			return this.IsSecureAuthentication() && this.protocolVersion >= 3;
		}


		private bool UseSignedReceipt()
		{
			return this.signedReceipt && this.protocolVersion >= 3;
		}


		private bool UseSigning()
		{
			return (this.virtualFileSecurityLevel == 2 || this.virtualFileSecurityLevel == 3) && this.protocolVersion >= 3;
		}


		private bool UseEncryption()
		{
			return (this.virtualFileSecurityLevel == 1 || this.virtualFileSecurityLevel == 3) && this.protocolVersion >= 3;
		}


		/// <summary>
		/// Routed when routing is allowed and the remote SSID differs from the remote SFID, for
		/// example SSID "A" and SFID "B"; routed files skip local encoding, decoding, receipt
		/// hashing and hash checks.
		/// </summary>
		private bool IsRouted()
		{
			return this.allowRouting && !this.GetRemoteSsid().Equals(this.GetRemoteSfid());
		}


		private bool UseFileSecurity()
		{
			return this.virtualFileSecurityLevel != 0 && this.protocolVersion >= 3;
		}


		/// <summary>
		/// Size in whole kilobytes, rounded down: 2500 bytes give 2, which PrepareSendHeader sends
		/// as 3. A failure to read the size raises error 688 through FireError and counts as 0.
		/// </summary>
		private int GetSendFileSizeKb()
		{
			int result;
			if (this.SendStream != null)
			{
				try
				{
					result = (int)(this.SendStream.GetLength() / 1024L);
					return result;
				}
				catch (Exception ex)
				{
					this.FireError(688, "Failed to get the size of upload stream.(" + EngineException.GetMessage(ex) + ")");
					result = 0;
					return result;
				}
			}
			try
			{
				result = (int)(new FilePath(this.sendFileName).Length / 1024L);
			}
			catch (Exception ex2)
			{
				this.FireError(688, "Failed to get the size of sending file.(" + EngineException.GetMessage(ex2) + ")");
				result = 0;
			}
			return result;
		}


		/// <summary>
		/// Fills sendHeader for the next 'H' packet from the current settings.
		/// </summary>
		private void PrepareSendHeader()
		{
			this.sendHeader.Reset();
			this.sendHeader.SetVirtualFileName(this.virtualFileName);
			this.sendHeader.SetDateFromDateTime(this.sendTime, this.protocolVersion);
			this.sendHeader.SetOriginator(this.remoteSfid);
			this.sendHeader.SetDestination(this.sfidValue);
			// Encoded data is sent as format 0, whatever sfidFormat says.
			this.sendHeader.SetFileFormatIndex((this.UseFileSecurity() || this.UseCompression()) ? 0 : this.sfidFormat);
			this.sendHeader.SetMaxRecordSize(NumberFormatter.GetRecordSize(this.sfidFormat, this.UseCompression() || this.UseFileSecurity(), this.maxRecordSize));
			if (this.sendingFileDateTime.Length > 0)
			{
				this.sendHeader.SetDateFromText(this.sendingFileDateTime, this.protocolVersion);
			}
			// Below version 3 the header carries only the size and restart position in addition to
			// the common fields.
			if (this.protocolVersion != 3)
			{
				this.sendHeader.SetFileSize(this.GetSendFileSizeKb() + 1);
				this.sendHeader.SetRestartPosition(this.restartPosition);
				return;
			}
			this.sendHeader.SetFileSize(this.GetSendFileSizeKb() + 1);
			this.sendHeader.SetOriginalFileSize(this.GetSendFileSizeKb() + 1);
			this.sendHeader.SetRestartPosition(this.restartPosition);
			this.sendHeader.SetSecurityLevel(this.virtualFileSecurityLevel);
			// A cipher suite is only named when file security or a signed receipt is in use;
			// cipher values other than 0 and 1 leave the suite as Reset left it.
			if (this.UseFileSecurity() || this.UseSignedReceipt())
			{
				int selectedCipher = this.cipher;
				if (selectedCipher != 0)
				{
					if (selectedCipher == 1)
					{
						switch (this.receiptHashAlgorithm)
						{
							case 0:
								this.sendHeader.SetCipherSuite(2);
								break;
							case 1:
								this.sendHeader.SetCipherSuite(4);
								break;
							case 2:
								this.sendHeader.SetCipherSuite(6);
								break;
							default:
								throw new EngineException(682, "Invalid receipt hash algorithm.");
						}
					}
				}
				else
				{
					switch (this.receiptHashAlgorithm)
					{
						case 0:
							this.sendHeader.SetCipherSuite(1);
							break;
						case 1:
							this.sendHeader.SetCipherSuite(3);
							break;
						case 2:
							this.sendHeader.SetCipherSuite(5);
							break;
						default:
							throw new EngineException(682, "Invalid receipt hash algorithm.");
					}
				}
			}
			else
			{
				this.sendHeader.SetCipherSuite(0);
			}
			this.sendHeader.SetCompressionAlgorithm(this.UseCompression() ? 1 : 0);
			// Enveloping format 1 marks encoded data, 0 plain data.
			if (this.UseFileSecurity() || this.UseCompression())
			{
				this.sendHeader.SetEnvelopingFormat(1);
			}
			else
			{
				this.sendHeader.SetEnvelopingFormat(0);
			}
			this.sendHeader.SetSignedRequest((!this.UseSignedReceipt()) ? "N" : "Y");
			this.sendHeader.SetFileDescription(this.fileDescription);
		}


		/// <summary>
		/// Validation failures throw 690 when failOnUntrustedCert is set; otherwise they are only
		/// reported through FireError and the caller goes on.
		/// </summary>
		private void CheckCertificate(CertificateHandle certificate)
		{
			try
			{
				TrustServiceStatusList.ValidateCertificate(certificate, this.certStore);
			}
			catch (Exception ex)
			{
				string text = EngineException.GetMessage(ex);
				if (this.failOnUntrustedCert)
				{
					throw new EngineException(690, text);
				}
				this.FireError(690, text);
			}
		}


		/// <summary>
		/// Routed files are sent as they are; others go through EncodeStream without keeping the
		/// result.
		/// </summary>
		private StreamHelper PrepareSendStream(StreamHelper input)
		{
			if (this.IsRouted())
			{
				return input;
			}
			return this.EncodeStream(input, "", false);
		}


		/// <summary>
		/// Encodes in a fixed order, sign, then compress, then encrypt, each stage writing a
		/// temporary file named tempBase plus a suffix and deleting the intermediate it consumed.
		/// With keepResult the final file is moved next to the temporary files as the input name
		/// plus ".processed" and null is returned; otherwise processedFileName records it and an
		/// open stream on it is returned. With no stage active the input comes back unchanged.
		/// </summary>
		private StreamHelper EncodeStream(StreamHelper input, string fileName, bool keepResult)
		{
			string tempBase = "";
			string currentFile = "";
			if (this.UseFileSecurity() || this.UseCompression())
			{
				// A temporary base name is only made when some stage will run.
				tempBase = NumberFormatter.CreateTempFileName(this.tempPath, fileName, this.Owner);
			}
			if (this.UseSigning())
			{
				if (this.fileSigningCert == null)
				{
					throw new EngineException(686, "No certificate was specified.");
				}
				FileOutputStream signedOutput = new FileOutputStream(tempBase + ".signed");
				SecureMailMessage signer = new SecureMailMessage(new SmimeLogger(this), new object());
				signer.SetDigestAlgorithm(this.GetHashAlgorithmName(this.fileHashAlgorithm));
				signer.SetApplyBase64Encoding(false);
				signer.Config("IncludeHeaders=false");
				signer.Config("IncludeInternalHeaders=false");
				signer.SetApplyContentHeaders(false);
				signer.SetSignerCertificate(this.fileSigningCert);
				signer.SetInputStream(input);
				signer.SetOutputStream(signedOutput);
				signer.Sign();
				input.Close();
				signedOutput.Close();
				if (currentFile.Length > 0)
				{
					new FilePath(currentFile).Delete();
				}
				currentFile = tempBase + ".signed";
				input = new FileInputStream(currentFile);
			}
			if (this.UseCompression())
			{
				FileOutputStream compressedOutput = new FileOutputStream(tempBase + ".compressed");
				// Reads the signed file, or the original input, through a compressing stream in 64
				// KB blocks.
				input = new CompressStream(input, "", null);
				int count = 0;
				byte[] block = new byte[65536];
				while ((count = input.Read(block, 0, block.Length)) > 0)
				{
					compressedOutput.Write(block, 0, count);
				}
				input.Close();
				compressedOutput.Close();
				if (currentFile.Length > 0)
				{
					new FilePath(currentFile).Delete();
				}
				currentFile = tempBase + ".compressed";
				input = new FileInputStream(currentFile);
			}
			if (this.UseEncryption())
			{
				// Either recipient certificate is enough, and both are added as recipients when
				// both are set.
				if (this.fileEncryptionCert == null && this.altEncryptionCert == null)
				{
					throw new EngineException(685, "No certificate was specified.");
				}
				FileOutputStream encryptedOutput = new FileOutputStream(tempBase + ".encrypted");
				SecureMailMessage encryptor = new SecureMailMessage(new SmimeLogger(this), new object());
				encryptor.SetApplyBase64Encoding(false);
				encryptor.Config("IncludeHeaders=false");
				encryptor.Config("IncludeInternalHeaders=false");
				encryptor.SetInputStream(input);
				encryptor.SetOutputStream(encryptedOutput);
				if (this.fileEncryptionCert != null)
				{
					encryptor.GetEncryptionCertificates().Add(this.fileEncryptionCert);
				}
				if (this.altEncryptionCert != null)
				{
					encryptor.GetEncryptionCertificates().Add(this.altEncryptionCert);
				}
				int selectedCipher = this.cipher;
				if (selectedCipher != 0)
				{
					if (selectedCipher == 1)
					{
						encryptor.SetContentEncryptionAlgorithm("AESCBC256");
					}
				}
				else
				{
					encryptor.SetContentEncryptionAlgorithm("3DES");
				}
				encryptor.Encrypt();
				input.Close();
				encryptedOutput.Close();
				if (currentFile.Length > 0)
				{
					new FilePath(currentFile).Delete();
				}
				currentFile = tempBase + ".encrypted";
				input = new FileInputStream(currentFile);
			}
			if (keepResult)
			{
				input.Close();
				FilePath resultPath = new FilePath(currentFile);
				string processedPath = Path.Combine(resultPath.GetParent(), fileName + ".processed");
				HashtableHelper.MoveFile(currentFile, processedPath);
				this.encodedFileName = processedPath;
				input = null;
			}
			else
			{
				this.processedFileName = currentFile;
			}
			return input;
		}


		/// <summary>
		/// Streams the file as 'D' packets: each block read is cut into subrecords of at most 63
		/// bytes, each after a one-byte header, and a packet is flushed when it reaches the
		/// exchange buffer size. After every credit-count packets the sender waits for the peer's
		/// 'C'. The end is signalled with EndTransfer and a 'T' packet carrying the record and byte
		/// counts.
		/// </summary>
		private void SendFileData()
		{
			this.bytesSent = 0L;
			string dateText = this.GetFormattedSendTime();
			this.FireStartTransfer(0, new string[] { this.sendFileName }, this.virtualFileName, dateText, this.sendHeader.GetDestination(), this.sendHeader.GetOriginator());
			StreamHelper input = this.SendStream;
			try
			{
				if (input == null)
				{
					input = new FileInputStream(this.sendFileName);
				}
				// With a signed receipt, the hash covers exactly the bytes put into subrecords, so
				// it matches what the receiver hashes.
				if (this.UseSignedReceipt() && !this.IsRouted())
				{
					this.sendHeader.InitHasher();
				}
				this.processedFileName = "";
				input = this.PrepareSendStream(input);
				// Progress events name the temporary encoded file when one exists.
				string transferName = (this.processedFileName.Length > 0) ? this.processedFileName : this.sendFileName;
				int credit = 1;
				int bytesRead = 0;
				this.bytesSent = (long)(this.recordCount = 0);
				int recordSize = NumberFormatter.GetRecordSize(this.sfidFormat, this.UseCompression() || this.UseFileSecurity(), this.maxRecordSize);
				// A record size of 0 means unstructured data, read in 4096-byte blocks.
				byte[] block = (recordSize <= 0) ? new byte[4096] : new byte[recordSize];
				input = new DecodingStream(input);
				PacketBuffer buffer = new PacketBuffer(true);
				buffer.WriteString("D");
				while ((bytesRead = input.Read(block)) >= 0)
				{
					int offset = 0;
					int bufferSize = this.localExchange.GetBufferSize();
					this.bytesSent += (long)bytesRead;
					while (offset < bytesRead)
					{
						// Each subrecord is capped by 63, the bytes left in the block and the
						// space left before the buffer limit, counting its header byte. For
						// example, with buffer size 100 and 95 bytes already in the packet, only 4
						// bytes fit.
						int length = Math.Min(63, bytesRead - offset);
						length = Math.Min(length, bufferSize - (buffer.ContentLength() + 1));
						// For record formats the last subrecord of each block ends a record and
						// counts it; for unstructured data only the very last subrecord of the
						// stream is flagged.
						bool endOfRecord = recordSize != 0 && offset + length >= bytesRead;
						if (endOfRecord)
						{
							this.recordCount++;
						}
						if (recordSize == 0)
						{
							endOfRecord = (offset + length >= bytesRead && !((DecodingStream)input).HasMoreData());
						}
						buffer.WriteByte(this.MakeSubrecordHeader(endOfRecord, false, length));
						if (this.UseSignedReceipt() && !this.IsRouted())
						{
							this.sendHeader.HashUpdate(StringUtil.SubArray(block, offset, length));
						}
						buffer.WriteRange(block, offset, length);
						offset += length;
						if (buffer.ContentLength() >= bufferSize)
						{
							buffer.WriteLengthPrefix();
							lock (this.Owner)
							{
								this.SendPacket(buffer.GetData());
							}
							int remaining = bytesRead - offset;
							this.FireTransfer(0, transferName, this.virtualFileName, dateText, this.sendHeader.GetDestination(), this.sendHeader.GetOriginator(), this.bytesSent - (long)remaining, ProcessorBase.EmptyBytes);
							// credit counts packets sent since the last wait; with a credit count
							// of 3, the third packet waits for the response and resets the count
							// to 1.
							if (credit == this.GetCreditCount())
							{
								this.WaitForResponse();
								credit = 1;
							}
							else
							{
								credit++;
							}
							buffer = new PacketBuffer(true);
							buffer.WriteString("D");
						}
					}
				}
				// More than the leading 'D' is pending, so a final short packet is sent under the
				// same credit rule.
				if (buffer.ContentLength() > 1)
				{
					buffer.WriteLengthPrefix();
					this.SendPacket(buffer.GetData());
					this.FireTransfer(0, transferName, this.virtualFileName, dateText, this.sendHeader.GetDestination(), this.sendHeader.GetOriginator(), this.bytesSent, ProcessorBase.EmptyBytes);
					if (credit == this.GetCreditCount())
					{
						this.WaitForResponse();
						credit = 1;
					}
					else
					{
						credit++;
					}
				}
				this.DoEvents();
			}
			catch (Exception ex)
			{
				throw new EngineException(679, "Error sending files specified: " + EngineException.GetMessage(ex));
			}
			finally
			{
				// Closes the stream and deletes the temporary encoded file only when CloseStreams
				// is set.
				if (input != null && this.CloseStreams)
				{
					try
					{
						input.Close();
						if (this.GetFileLength(this.processedFileName) > 0L)
						{
							new FilePath(this.processedFileName).Delete();
						}
					}
					catch (IOException)
					{
					}
					input = null;
				}
				if (this.UseSignedReceipt() && !this.IsRouted())
				{
					this.sendHeader.FinishHash();
				}
			}
			this.FireEndTransfer(0, this.sendFileName, this.virtualFileName, dateText, this.sendHeader.GetDestination(), this.sendHeader.GetOriginator(), 0, "", this.bytesSent, this.sendHeader.GetHashText(), new bool[]
			{
				true
			});
			this.SendCommandAndWait(84);
		}


		/// <summary>
		/// Bit 7 marks end of record, bit 6 compression and the low six bits the length; end of
		/// record with length 40 gives 128 + 40 = 168.
		/// </summary>
		private byte MakeSubrecordHeader(bool endOfRecord, bool compressed, int length)
		{
			return (byte)(0 + (endOfRecord ? 128 : 0) + (compressed ? 64 : 0) + (length & 63));
		}


		private void SendCommandAndWait(int command)
		{
			this.SendCommand(command, true);
		}


		/// <summary>
		/// Builds one command packet, adds the length prefix, sends and traces it; any failure
		/// while building or sending becomes 678. With waitForReply it then waits for the next
		/// packet and dispatches it through HandlePacket.
		/// </summary>
		private void SendCommand(int command, bool waitForReply)
		{
			// 'N' responses need version 2 or higher.
			if (command == 78 && this.protocolVersion < 2)
			{
				throw new EngineException(688, "NERPs are unsupported in protocol version 1.2 and 1.3.");
			}
			PacketBuffer buffer = new PacketBuffer(true);
			try
			{
				switch (command)
				{
					case 88:
						this.localExchange.WriteHeader(buffer);
						break;
					case 72:
						this.sendHeader.WriteHeader(buffer, this.protocolVersion);
						break;
					case 82:
						buffer.WriteString("R");
						break;
					case 67:
						buffer.WriteString("C");
						buffer.WriteFixedString("", 2, "Reserved");
						break;
					// '2' is followed by a zero number, 17 digits wide at version 3 and 9 digits
					// otherwise.
					case 50:
						if (this.protocolVersion == 3)
						{
							buffer.WriteString("2");
							buffer.WriteFixedNumber(0L, 17, "");
						}
						else
						{
							buffer.WriteString("2");
							buffer.WriteFixedNumber(0L, 9, "");
						}
						break;
					// '3' carries the reason code and the retry flag, and at version 3 a
					// three-digit text length followed by the text.
					case 51:
						buffer.WriteString("3");
						buffer.WriteString(this.answerReasonCode);
						buffer.WriteString(this.allowRetry ? "Y" : "N");
						if (this.protocolVersion == 3)
						{
							buffer.WriteFixedNumber((long)this.answerReasonText.Length, 3, "Answer Reason Length");
							buffer.WriteString(this.answerReasonText);
						}
						break;
					// '5' always carries reason 99.
					case 53:
						buffer.WriteString("5");
						buffer.WriteFixedNumber(99L, 2, "");
						break;
					// '4' answers with 'Y' or 'N' from acceptReceivedFile; a refusal also resets
					// protocolState to 2.
					case 52:
						buffer.WriteString("4");
						buffer.WriteString(this.acceptReceivedFile ? "Y" : "N");
						if (!this.acceptReceivedFile)
						{
							this.protocolState = 2;
						}
						break;
					// 'T' carries the record count and bytes sent, 17 and 17 digits wide at
					// version 3, 9 and 12 otherwise.
					case 84:
						if (this.protocolVersion == 3)
						{
							buffer.WriteString("T");
							buffer.WriteFixedNumber((long)this.recordCount, 17, "");
							buffer.WriteFixedNumber(this.bytesSent, 17, "Total Sent");
						}
						else
						{
							buffer.WriteString("T");
							buffer.WriteFixedNumber((long)this.recordCount, 9, "");
							buffer.WriteFixedNumber(this.bytesSent, 12, "Total Sent");
						}
						break;
					case 80:
						buffer.WriteString("P");
						break;
					case 70:
						this.failure.WriteRecord(buffer, this.protocolVersion);
						this.failure.Reset();
						break;
					case 69:
						// With a signed receipt the response is signed with the receipt signing
						// certificate; routing is passed on as well.
						this.outgoingResponse.WriteEnvelopeRecord(buffer, this.protocolVersion, this.UseSignedReceipt() ? this.receiptSigningCert : null, this.Owner, this.IsRouted());
						break;
					case 78:
						this.outgoingResponse.WriteNotificationRecord(buffer, this.protocolVersion, this.UseSignedReceipt() ? this.receiptSigningCert : null, this.Owner, this.IsRouted());
						break;
					case 74:
						buffer.WriteString("J");
						break;
				}
				buffer.WriteLengthPrefix();
				this.Send(buffer.GetData());
				this.TracePacket(0, buffer.GetData());
			}
			catch (Exception ex)
			{
				throw new EngineException(678, "Error building packet to send: " + EngineException.GetMessage(ex));
			}
			if (waitForReply)
			{
				this.WaitForResponse();
				this.HandlePacket();
			}
		}


		/// <summary>
		/// Shuts down the secure channel first when one is in use, then disconnects.
		/// </summary>
		private void DropConnection()
		{
			if (this.IsNotRestricted())
			{
				this.ShutdownSecureChannel();
			}
			base.Disconnect();
		}


		/// <summary>
		/// Checks the server's 'X' packet: a different version is refused with reason 10 only when
		/// enforceProtocolVersion is set, otherwise the server's version is adopted. SSID and
		/// password must equal ssidValue and passwordValue, and the session then uses the smaller
		/// buffer size and the server's credit.
		/// </summary>
		private void HandleStartSession()
		{
			this.remoteExchange.ReadHeader(this.packet, 0);
			if (this.remoteExchange.GetProtocolVersionIndex() != this.GetProtocolVersion() && this.enforceProtocolVersion)
			{
				this.failure.SetReasonCode(10);
				this.SendCommand(70, false);
				throw new EngineException(671, "Server does not support current OFTP version.");
			}
			this.SetProtocolVersion(this.remoteExchange.GetProtocolVersionIndex());
			if (!this.remoteExchange.GetRemoteSsid().Equals(this.ssidValue))
			{
				throw new EngineException(672, "Server supplied an invalid SSID code.");
			}
			if (!this.remoteExchange.GetRemotePassword().Equals(this.passwordValue))
			{
				throw new EngineException(674, "Server supplied an invalid password.");
			}
			// The server may not grant more credit than offered: local 99 and remote 64 gives 64,
			// while remote 128 throws.
			if (this.GetCreditCount() < this.remoteExchange.GetCredit())
			{
				throw new EngineException(671, "OFTP protocol error.");
			}
			this.SetCreditCount(this.remoteExchange.GetCredit());
			if (this.remoteExchange.GetBufferSize() < this.localExchange.GetBufferSize())
			{
				this.localExchange.SetBufferSize(this.remoteExchange.GetBufferSize());
			}
			// At version 3 both sides must agree on secure authentication; the message tells which
			// side lacks it.
			if (this.protocolVersion == 3 && this.IsSecureAuthentication() != this.remoteExchange.IsCompressionEnabled())
			{
				if (this.UseSecureAuthentication())
				{
					throw new EngineException(671, "Server does not support secure authorization.");
				}
				throw new EngineException(671, "Server requires secure authorization.");
			}
		}


		/// <summary>
		/// Answers the server's 'A' challenge: the two bytes after the command give the length of
		/// the data, which is processed with the session authentication and rollover certificates
		/// and returned in an 'S' packet. A failure ends the session with reason 12 before throwing
		/// 671.
		/// </summary>
		private void HandleAuthChallenge()
		{
			int length = PacketBuffer.MakeWord(this.packet[1], this.packet[2]);
			byte[] challenge = StringUtil.SubArray(this.packet, 3, length);
			SecureMailMessage message = new SecureMailMessage(new SmimeLogger(this), new object());
			try
			{
				message.SetInputBytes(challenge);
				message.SetSignerCertificate(this.sessionAuthCert);
				message.SetTrustedCertificate(this.rolloverCert);
				message.Verify();
			}
			catch (Exception ex)
			{
				string text = "Authentication failed: " + EngineException.GetMessage(ex);
				this.failure.SetReasonCode(12);
				this.failure.SetReasonText(text);
				this.SendCommand(70, false);
				throw new EngineException(671, text);
			}
			PacketBuffer buffer = new PacketBuffer(true);
			buffer.WriteString("S");
			buffer.WriteBytes(message.GetOutputBytes());
			buffer.WriteLengthPrefix();
			this.SendPacket(buffer.GetData());
			this.WaitForResponse();
			// The packet after 'S' is handled like any other reply.
			this.HandlePacket();
		}


		/// <summary>
		/// Handles an incoming 'H'. Identity checks come first, then the header's format, record
		/// size and, at version 3, security, compression and receipt settings are adopted so later
		/// decoding follows the sender's choices. The AcceptFile handler may then refuse the file,
		/// rename it or change overwrite, and a '3' or '2' answer is sent.
		/// </summary>
		private void HandleStartFile()
		{
			this.receivedHeader.ReadHeader(this.packet, 0, this.protocolVersion);
			this.answerReasonCode = "";
			this.answerReasonText = "";
			// A client set to send only refuses every file with reason "14" and stops receiving.
			if (!this.localExchange.CanReceive())
			{
				this.answerReasonCode = string.Concat(14) ?? "";
				this.answerReasonText = "The client cannot receive files (SSIDSR=S).";
				this.SendCommand(51, true);
				this.receiving = false;
				return;
			}
			// Accepts any identity by taking the destination as the remote SFID and the originator
			// as the expected SFID for the rest of the session.
			if (this.acceptAnySfidCode)
			{
				this.remoteSfid = this.receivedHeader.GetDestination();
				this.sfidValue = this.receivedHeader.GetOriginator();
			}
			else
			{
				// The destination must match the remote SFID or the remote SSID; otherwise the
				// file is refused with reason "02", the session is ended and 676 is thrown.
				if (!this.remoteSfid.Equals(this.receivedHeader.GetDestination()) && !this.localExchange.GetRemoteSsid().Equals(this.receivedHeader.GetDestination()))
				{
					this.answerReasonCode = string.Concat("0", 2);
					this.answerReasonText = "Unexpected destination.";
					this.SendCommand(51, true);
					this.EndSession();
					throw new EngineException(676, "Server returned an invalid client SFID code.");
				}
				if (!this.sfidValue.Equals(this.receivedHeader.GetOriginator()))
				{
					throw new EngineException(673, "Server supplied an invalid SFID code.");
				}
			}
			this.sfidFormat = this.receivedHeader.GetFileFormatIndex();
			if (this.sfidFormat == 2 || this.sfidFormat == 3)
			{
				this.recordCount = 0;
			}
			this.maxRecordSize = this.receivedHeader.GetMaxRecordSize();
			if (this.protocolVersion == 3)
			{
				this.restartPosition = this.receivedHeader.GetRestartPosition();
				this.virtualFileSecurityLevel = this.receivedHeader.GetSecurityLevel();
				this.compressFiles = (this.receivedHeader.GetCompressionAlgorithm() == 1);
				this.signedReceipt = StringUtil.EqualsIgnoreCase(this.receivedHeader.GetSignedRequest(), "Y");
				this.fileDescription = this.receivedHeader.GetFileDescription();
			}
			else
			{
				this.restartPosition = this.receivedHeader.GetRestartPosition();
			}
			// The default local name is the template expanded under receiveDirectory, or empty
			// when no directory is set.
			string expandedFileName = ((this.receiveDirectory.Length > 0) ? Path.Combine(this.receiveDirectory, this.receivedHeader.ExpandTemplate(this.receivedFileNameFormat)) : "");
			this.receivedFileNames[0] = expandedFileName;
			bool outsideReceiveDirectory = expandedFileName.Length > 0 && !this.IsWithinReceiveDirectory(expandedFileName);
			bool[] accept = new bool[]
			{
				true
			};
			bool[] overwrite = new bool[]
			{
				this.overwriteExisting
			};
			int[] reasonCodes = new int[1];
			string[] reasonTexts = new string[]
			{
				""
			};
			this.FireAcceptFile(this.receivedHeader.GetVirtualFileName(), this.receivedHeader.FormatDate(this.virtualFileDateFormat), this.receivedHeader.GetDestination(), this.receivedHeader.GetOriginator(), accept, this.receivedFileNames, overwrite, reasonCodes, reasonTexts);
			if (this.UseSignedReceipt() && !this.IsRouted())
			{
				this.receivedHeader.InitHasher();
			}
			this.answerReasonCode = "";
			// Decisions in order: the handler's refusal with its reason, or a default text when
			// none is given; data bound for ReceiveStream, which needs no file name; the default
			// name escaping the receive directory, refused with reason 1 unless the handler chose
			// another name; an existing file without overwrite, refused with "13"; otherwise an
			// existing file is deleted when overwrite is set.
			if (!accept[0])
			{
				this.answerReasonCode = NumberFormatter.FormatReasonCode(reasonCodes[0]);
				this.answerReasonText = reasonTexts[0];
				if (this.answerReasonText == null || this.answerReasonText.Length == 0)
				{
					this.answerReasonText = NumberFormatter.GetAnswerReasonText(this.answerReasonCode);
				}
			}
			else if (this.ReceiveStream != null)
			{
				this.receivedFileNames[0] = "";
			}
			else if (outsideReceiveDirectory && string.Equals(this.receivedFileNames[0], expandedFileName))
			{
				this.answerReasonCode = NumberFormatter.FormatReasonCode(1);
				this.answerReasonText = NumberFormatter.GetAnswerReasonText(this.answerReasonCode);
			}
			else if (!overwrite[0] && new FilePath(this.receivedFileNames[0]).Exists())
			{
				this.answerReasonCode = string.Concat(13) ?? "";
				this.answerReasonText = "File exists and overwrite is set to false.";
			}
			else
			{
				if (overwrite[0] && new FilePath(this.receivedFileNames[0]).Exists())
				{
					new FilePath(this.receivedFileNames[0]).Delete();
				}
			}
			// Any reason code means refusal, answered with '3' and a wait for the peer's next
			// packet.
			if (this.answerReasonCode.Length > 0)
			{
				this.SendCommandAndWait(51);
				return;
			}
			this.FireStartTransfer(1, this.receivedFileNames, this.receivedHeader.GetVirtualFileName(), this.receivedHeader.FormatDate(this.virtualFileDateFormat), this.receivedHeader.GetDestination(), this.receivedHeader.GetOriginator());
			// The credit count for acknowledgements starts over for each file.
			this.receivedCreditCount = 0;
			this.SendCommand(50, false);
		}


		/// <summary>
		/// Compares full paths after making sure the base ends with a separator, so with base "/in"
		/// the path "/in/a.txt" passes and "/inbox/a.txt" fails. Any exception while resolving
		/// paths counts as outside.
		/// </summary>
		private bool IsWithinReceiveDirectory(string path)
		{
			try
			{
				string baseDir = Path.GetFullPath(this.receiveDirectory);
				char last = baseDir[baseDir.Length - 1];
				if (last != Path.DirectorySeparatorChar && last != Path.AltDirectorySeparatorChar)
				{
					baseDir += Path.DirectorySeparatorChar;
				}
				string fullPath = Path.GetFullPath(path);
				return fullPath.StartsWith(baseDir, unixPathSeparator ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}


		private void HandleStartFilePositive()
		{
			StringUtil.GetString(this.packet, 1, this.packet.Length - 2);
		}


		/// <summary>
		/// Turns a '3' refusal into an exception: two digits of reason code at offset 1, the retry
		/// flag at 3, and at version 3 a three-digit text length at 4 with the text from 7. A
		/// non-empty text gives "code: text"; otherwise a standard text for the code is used, with
		/// a fixed message for 13.
		/// </summary>
		private void HandleStartFileNegative()
		{
			int reasonCode = int.Parse(StringUtil.GetString(this.packet, 1, 2));
			if (StringUtil.EqualsIgnoreCase(StringUtil.GetString(this.packet, 3, 1), "y"))
			{
				this.retry = true;
			}
			if (this.protocolVersion == 3)
			{
				int textLength = int.Parse(StringUtil.GetString(this.packet, 4, 3));
				if (textLength > 0)
				{
					string reasonText = string.Empty;
					if (textLength > 0)
					{
						reasonText = StringUtil.GetString(this.packet, 7, textLength);
					}
					throw new EngineException(671, reasonCode + ": " + reasonText);
				}
			}
			string message = NumberFormatter.GetRejectReasonText(reasonCode);
			if (reasonCode == 13)
			{
				message = "File exists and overwrite is set to false.";
			}
			throw new EngineException(671, message);
		}


		/// <summary>
		/// A 'Y' in the '4' answer, or sendCdAfterEfpa, makes this side send 'R' and handle the
		/// reply.
		/// </summary>
		private void HandleEndFilePositive()
		{
			if (StringUtil.GetString(this.packet, 1, 1).Equals("Y") || this.sendCdAfterEfpa)
			{
				this.SendCommandAndWait(82);
			}
		}


		/// <summary>
		/// Loads an incoming 'E', adopts its destination and originator as remote SFID and expected
		/// SFID, and raises EndResponse before checking. The handler may replace the hash in
		/// hashValues; a non-empty hash on a file not routed must match the received one, or 682 is
		/// thrown, and the detached signature is then verified with the receipt verification
		/// certificate.
		/// </summary>
		private void HandleEndToEndResponse()
		{
			this.incomingResponse.LoadEnvelopeRecord(this.packet, 0, this.protocolVersion);
			this.SetRemoteSfid(this.incomingResponse.GetDestination());
			this.SetSfidValue(this.incomingResponse.GetOriginator());
			string[] hashValues = new string[]
			{
				this.incomingResponse.GetPrimaryDataBase64()
			};
			this.FireEndResponse(this.incomingResponse.GetVirtualFileName(), this.incomingResponse.ComposeKey(this.virtualFileDateFormat), this.incomingResponse.GetDestination(), this.incomingResponse.GetOriginator(), this.incomingResponse.GetCreator(), this.incomingResponse.GetReasonCode(), this.incomingResponse.GetReasonText(), hashValues, this.incomingResponse.GetSecondaryDataBase64(), 0);
			byte[] hash = StringUtil.DecodeBase64(hashValues[0]);
			byte[] signature = this.incomingResponse.GetSecondaryData();
			if (hash.Length != 0 && !this.IsRouted())
			{
				if (!ByteBuffer.AreEqual(hash, this.incomingResponse.GetPrimaryData()))
				{
					throw new EngineException(682, "Received hash did not match original hash.");
				}
				SecureMailMessage message = new SecureMailMessage(new SmimeLogger(this), new object());
				message.SetApplyBase64Encoding(false);
				message.SetInputBytes(signature);
				message.SetRecipientCertificate(this.receiptVerificationCert);
				message.VerifyDetached();
			}
		}


		/// <summary>
		/// Same handling as for 'E' but for an 'N' record; unless routed, the negative reason is
		/// also reported through FireError as 671.
		/// </summary>
		private void HandleNegativeEndResponse()
		{
			this.incomingResponse.LoadNotificationRecord(this.packet, 0, this.protocolVersion);
			this.SetRemoteSfid(this.incomingResponse.GetDestination());
			this.SetSfidValue(this.incomingResponse.GetOriginator());
			string[] hashValues = new string[]
			{
				this.incomingResponse.GetPrimaryDataBase64()
			};
			this.FireEndResponse(this.incomingResponse.GetVirtualFileName(), this.incomingResponse.ComposeKey(this.virtualFileDateFormat), this.incomingResponse.GetDestination(), this.incomingResponse.GetOriginator(), this.incomingResponse.GetCreator(), this.incomingResponse.GetReasonCode(), this.incomingResponse.GetReasonText(), hashValues, this.incomingResponse.GetSecondaryDataBase64(), 0);
			byte[] hash = StringUtil.DecodeBase64(hashValues[0]);
			byte[] signature = this.incomingResponse.GetSecondaryData();
			if (hash.Length != 0 && !this.IsRouted())
			{
				if (!ByteBuffer.AreEqual(hash, this.incomingResponse.GetPrimaryData()))
				{
					throw new EngineException(682, "Received hash did not match original hash.");
				}
				SecureMailMessage message = new SecureMailMessage(new SmimeLogger(this), new object());
				message.SetApplyBase64Encoding(false);
				message.SetInputBytes(signature);
				message.SetRecipientCertificate(this.receiptVerificationCert);
				message.VerifyDetached();
			}
			if (!this.IsRouted())
			{
				string msg = NumberFormatter.GetNegativeResponseText(this.incomingResponse.GetReasonCode());
				this.FireError(671, msg);
			}
		}


		/// <summary>
		/// Turns an 'F' packet into an exception: the two-digit reason selects a text, version 3
		/// appends any reason text after a three-digit length at offset 3, and reasons 3, 4 and 9
		/// map to 675, 677 and 201, other listed reasons to 671.
		/// </summary>
		private void HandleEndSession()
		{
			int reasonCode = int.Parse(StringUtil.GetString(this.packet, 1, 2));
			string text = "";
			switch (reasonCode)
			{
				case 1:
					text += "Command not recognized.";
					break;
				case 2:
					text += "Protocol violation.";
					break;
				case 3:
					text += "Invalid client SSID code.";
					break;
				case 4:
					text += "Invalid client password.";
					break;
				case 5:
					text += "Local site emergency close down.";
					break;
				case 6:
					text += "Command contained invalid data.";
					break;
				case 7:
					text += "Exchange Buffer size error.";
					break;
				case 8:
					text += "Resources not available.";
					break;
				case 9:
					text += "Timeout.";
					break;
				case 10:
					text += "Mode or capabilities incompatible.";
					break;
				case 11:
					text += "Invalid challenge response.";
					break;
				case 12:
					text += "Secure authentication requirements incompatible";
					break;
				case 99:
					text += "Unspecified OFTP protocol error.";
					break;
			}
			if (this.protocolVersion == 3 && this.packet.Length > 6)
			{
				int textLength = int.Parse(StringUtil.GetString(this.packet, 3, 3));
				string reasonText = StringUtil.GetString(this.packet, 6, textLength);
				if (reasonText.Length > 0)
				{
					text = text + " (" + reasonText + ")";
				}
			}
			switch (reasonCode)
			{
				case 1:
					throw new EngineException(671, text);
				case 2:
					throw new EngineException(671, text);
				case 3:
					throw new EngineException(675, text);
				case 4:
					throw new EngineException(677, text);
				case 5:
					throw new EngineException(671, text);
				case 6:
					throw new EngineException(671, text);
				case 7:
					throw new EngineException(671, text);
				case 8:
					throw new EngineException(671, text);
				case 9:
					throw new EngineException(201, text);
				case 10:
					throw new EngineException(671, text);
				case 11:
					throw new EngineException(671, text);
				case 12:
					throw new EngineException(671, text);
				// Reasons not listed, other than 99, end the receive loop without an error.
				default:
					if (reasonCode != 99)
					{
						this.receiving = false;
						return;
					}
					throw new EngineException(671, text);
			}
		}


		/// <summary>
		/// Always throws 671, with text like "[EFNA:12] " followed by the standard text and any
		/// version 3 reason text, after stopping the receive loop.
		/// </summary>
		private void HandleEndFileNegative()
		{
			int reasonCode = int.Parse(StringUtil.GetString(this.packet, 1, 2));
			string message = "[EFNA:" + reasonCode + "] ";
			message += NumberFormatter.GetEfnaReasonText(reasonCode);
			if (this.protocolVersion == 3 && this.packet.Length > 6)
			{
				int textLength = int.Parse(StringUtil.GetString(this.packet, 3, 3));
				string reasonText = StringUtil.GetString(this.packet, 6, textLength);
				if (reasonText.Length > 0)
				{
					message = message + " (" + reasonText + ")";
				}
			}
			this.receiving = false;
			throw new EngineException(671, message);
		}


		/// <summary>
		/// Reads the low six bits of a subrecord header, the length MakeSubrecordHeader wrote.
		/// </summary>
		private static int GetSubrecordLength(byte[] data)
		{
			return (int)data[0] & 63;
		}


		private static bool IsEndOfRecord(byte[] data)
		{
			return ((int)data[0] & 128) == 128;
		}


		private static bool IsCompressedSubrecord(byte[] data)
		{
			return ((int)data[0] & 64) == 64;
		}


		/// <summary>
		/// Handles a 'D' packet: walks its subrecords from offset 1, hashing each for a signed
		/// receipt and passing it to WriteReceivedData. After every credit-count packets it sends a
		/// 'C' so the sender may continue.
		/// </summary>
		private void HandleData()
		{
			if (this.receiveOutput == null && this.ReceiveStream == null && this.receiveOutput == null && !this.overwriteExisting && this.receivedFileNames[0].Length > 0 && new FilePath(this.receivedFileNames[0]).Exists())
			{
				throw new EngineException(681, "Local file exists and overwrite is set to false.");
			}
			this.receivedCreditCount++;
			int offset = 1;
			while (offset < this.packet.Length)
			{
				int length = OftpClientSession.GetSubrecordLength(StringUtil.SubArray(this.packet, offset, 1));
				offset++;
				if (this.UseSignedReceipt() && !this.IsRouted())
				{
					this.receivedHeader.HashUpdate(StringUtil.SubArray(this.packet, offset, length));
				}
				this.WriteReceivedData(this.packet, offset, length);
				offset += length;
				// Records are counted per subrecord only for plain record formats 2 and 3.
				if (!this.UseFileSecurity() && !this.UseCompression() && (this.sfidFormat == 2 || this.sfidFormat == 3))
				{
					this.recordCount++;
				}
			}
			// With a credit count of 5, the fifth packet triggers the 'C' and the count starts
			// again from 0.
			if (this.receivedCreditCount >= this.GetCreditCount())
			{
				try
				{
					PacketBuffer buffer = new PacketBuffer(true);
					buffer.WriteString("C");
					buffer.WriteFixedString("", 2, "Reserved");
					buffer.WriteLengthPrefix();
					this.SendPacket(buffer.GetData());
					this.receivedCreditCount = 0;
				}
				catch (Exception ex)
				{
					throw new EngineException(678, "Error sending packet: " + EngineException.GetMessage(ex));
				}
			}
		}


		/// <summary>
		/// Handles the 'T' packet: finishes the receipt hash, closes the output, decodes a
		/// temporary file into the final name, and raises EndTransfer, whose handler may refuse the
		/// file. A certificate received for the local SSID is also announced. Setting fileReceived
		/// before receiving is cleared tells the receive loop a complete file arrived.
		/// </summary>
		private void HandleEndFile()
		{
			if (this.UseSignedReceipt() && !this.IsRouted())
			{
				this.receivedHeader.FinishHash();
			}
			try
			{
				if (this.receiveOutput != null)
				{
					this.receiveOutput.Close();
				}
				else if (this.ReceiveStream != null && this.CloseStreams)
				{
					this.ReceiveStream.Close();
				}
				this.receiveOutput = null;
				if (this.tempReceiveFile.Length > 0)
				{
					this.DecodeReceivedFile(this.receivedFileNames[0], this.tempReceiveFile);
				}
			}
			catch (Exception ex)
			{
				this.FireError(679, "Error closing file: " + EngineException.GetMessage(ex));
				throw new EngineException(679, "Error closing file: " + EngineException.GetMessage(ex));
			}
			this.acceptReceivedFile = true;
			bool[] accept = new bool[]
			{
				this.acceptReceivedFile
			};
			this.FireEndTransfer(1, this.receivedFileNames[0], this.receivedHeader.GetVirtualFileName(), this.receivedHeader.FormatDate(this.virtualFileDateFormat), this.receivedHeader.GetDestination(), this.receivedHeader.GetOriginator(), this.outgoingResponse.GetReasonCode(), this.outgoingResponse.GetReasonText(), this.bytesReceived, this.receivedHeader.GetHashText(), accept);
			this.acceptReceivedFile = accept[0];
			if (this.receivedHeader.HasFileIndex() && this.receivedHeader.GetDestination().Equals(this.localExchange.GetRemoteSsid()))
			{
				this.FireCertificateReceived(this.receivedFileNames[0], this.receivedHeader.GetFileIndex());
			}
			this.fileReceived = true;
			this.receiving = false;
			HashtableHelper.NotifyAll(this.Owner);
		}


		/// <summary>
		/// Undoes EncodeStream in reverse order: decrypt, decompress, then verify, each stage
		/// writing a new temporary file and deleting its input on success. A failing stage sets
		/// reason 33, 32 or 31 on outgoingResponse, unless one is already set, reports it and skips
		/// the later stages; the result then goes out as an 'N'. Without file security or
		/// compression nothing is moved and targetFile is returned as given.
		/// </summary>
		private string DecodeReceivedFile(string targetFile, string sourceFile)
		{
			FileInputStream input = null;
			FileOutputStream output = null;
			bool failed = false;
			string decryptedFile = "";
			string decompressedFile = "";
			string verifiedFile = "";
			try
			{
				if (this.UseEncryption())
				{
					try
					{
						decryptedFile = NumberFormatter.CreateTempFileName(this.tempPath, targetFile + ".decrypted", this.Owner);
						SecureMailMessage decryptor = new SecureMailMessage(new SmimeLogger(this), new object());
						decryptor.SetSignerCertificate(this.decryptionCert);
						decryptor.SetTrustedCertificate(this.rolloverCert);
						decryptor.SetInputFileName(sourceFile);
						decryptor.SetOutputFileName(decryptedFile);
						decryptor.Verify();
						new FilePath(sourceFile).Delete();
						sourceFile = decryptedFile;
					}
					catch (Exception ex)
					{
						this.outgoingResponse.SetReasonCodeIfUnset(33);
						this.outgoingResponse.SetReasonTextIfEmpty(NumberFormatter.GetNegativeResponseText(33));
						this.FireError(671, 33 + ":" + NumberFormatter.GetNegativeResponseText(33) + " (" + EngineException.GetMessage(ex) + ")");
						failed = true;
					}
					finally
					{
						// The decrypted temporary file is deleted when the stage failed, since
						// sourceFile was then not switched to it.
						if (!sourceFile.Equals(decryptedFile))
						{
							NumberFormatter.DeleteFile(decryptedFile);
						}
					}
				}
				if (!failed && this.UseCompression())
				{
					try
					{
						decompressedFile = NumberFormatter.CreateTempFileName(this.tempPath, targetFile + ".decompressed", this.Owner);
						input = new FileInputStream(sourceFile);
						output = new FileOutputStream(decompressedFile);
						SmimeDecoder decoder = new SmimeDecoder((IBasicEvents)null, this.Owner, output, true);
						decoder.SetOptions(this.GetDecoderOptions());
						decoder.SetDecryptionEnabled(false);
						decoder.SetSignatureDetected(false);
						decoder.ProcessMessage("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", input);
						input.Close();
						input = null;
						output.Close();
						output = null;
						new FilePath(sourceFile).Delete();
						sourceFile = decompressedFile;
					}
					catch (Exception ex2)
					{
						this.outgoingResponse.SetReasonCodeIfUnset(32);
						this.outgoingResponse.SetReasonTextIfEmpty(NumberFormatter.GetNegativeResponseText(32));
						this.FireError(671, 32 + ":" + NumberFormatter.GetNegativeResponseText(32) + " (" + EngineException.GetMessage(ex2) + ")");
						failed = true;
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Close();
								input = null;
							}
							catch (IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.Close();
								output = null;
							}
							catch (IOException)
							{
							}
						}
						if (!sourceFile.Equals(decompressedFile))
						{
							NumberFormatter.DeleteFile(decompressedFile);
						}
					}
				}
				if (!failed && this.UseSigning())
				{
					try
					{
						verifiedFile = NumberFormatter.CreateTempFileName(this.tempPath, targetFile + ".verified", this.Owner);
						input = new FileInputStream(sourceFile);
						output = new FileOutputStream(verifiedFile);
						SecureMailMessage verifier = new SecureMailMessage(new SmimeLogger(this), new object());
						if (this.altVerificationCert != null)
						{
							verifier.GetExtraCertificates().Add(this.altVerificationCert);
						}
						if (this.fileVerificationCert != null)
						{
							verifier.GetExtraCertificates().Add(this.fileVerificationCert);
						}
						verifier.SetInputStream(input);
						verifier.SetOutputStream(output);
						verifier.VerifyDetached();
						input.Close();
						input = null;
						output.Close();
						output = null;
						new FilePath(sourceFile).Delete();
						sourceFile = verifiedFile;
					}
					catch (Exception ex5)
					{
						this.outgoingResponse.SetReasonCodeIfUnset(31);
						this.outgoingResponse.SetReasonTextIfEmpty(NumberFormatter.GetNegativeResponseText(31));
						this.FireError(671, 31 + ":" + NumberFormatter.GetNegativeResponseText(31) + " (" + EngineException.GetMessage(ex5) + ")");
						failed = true;
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Close();
								input = null;
							}
							catch (IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.Close();
								output = null;
							}
							catch (IOException)
							{
							}
						}
						if (!sourceFile.Equals(verifiedFile))
						{
							NumberFormatter.DeleteFile(verifiedFile);
						}
					}
				}
				// On failure the leftover file is deleted only when deleteOnError is set; on
				// success the result replaces targetFile, and a failed move throws 679.
				if (this.UseFileSecurity() || this.UseCompression())
				{
					if (failed)
					{
						if (this.deleteOnError)
						{
							new FilePath(sourceFile).Delete();
						}
					}
					else
					{
						if (this.overwriteExisting)
						{
							new FilePath(targetFile).Delete();
						}
						if (!HashtableHelper.MoveFile(sourceFile, targetFile))
						{
							this.FireError(679, "Error processing file: Failed to move the result file from '" + sourceFile + "' to '" + targetFile + "'.");
							throw new EngineException(679, "Error processing file: Failed to move the result file from '" + sourceFile + "' to '" + targetFile + "'.");
						}
					}
				}
			}
			catch (Exception ex8)
			{
				this.FireError(679, "Error processing file: " + EngineException.GetMessage(ex8));
				throw new EngineException(679, "Error processing file: " + EngineException.GetMessage(ex8));
			}
			return targetFile;
		}


		/// <summary>
		/// Writes one subrecord. The first call opens the sink: with a ReceiveStream, a decoder
		/// that decrypts, decompresses and verifies as data arrives unless routed; otherwise a
		/// file, which is a temporary one when the data is still encoded. Every call raises
		/// Transfer with the bytes, and any failure is reported and thrown as 679.
		/// </summary>
		private void WriteReceivedData(byte[] data, int offset, int length)
		{
			try
			{
				if (this.receiveOutput == null && this.ReceiveStream != null)
				{
					SmimeDecoder decoder = new SmimeDecoder(new SmimeLogger(this), this.Owner, this.ReceiveStream);
					decoder.SetOptions(this.GetDecoderOptions());
					decoder.SetDecryptionEnabled(!this.IsRouted() && this.UseEncryption());
					decoder.SetCompressWithoutHeaders(!this.IsRouted() && this.UseCompression());
					decoder.SetSignatureDetected(!this.IsRouted() && this.UseSigning());
					decoder.SetRecipientCertificate(this.decryptionCert);
					decoder.SetRolloverCertificate(this.rolloverCert);
					if (this.altVerificationCert != null)
					{
						decoder.AddCertificate(this.altVerificationCert);
					}
					if (this.fileVerificationCert != null)
					{
						decoder.AddCertificate(this.fileVerificationCert);
					}
					decoder.SetCheckNextStage(false);
					this.receiveOutput = new ChunkedStreamWriter(decoder, this.CloseStreams);
				}
				if (this.receiveOutput == null && this.receivedFileNames[0].Length > 0)
				{
					this.bytesReceived = 0L;
					string fileName = this.receivedFileNames[0];
					// Encoded data goes to a temporary file that HandleEndFile later decodes into
					// the final name.
					if ((this.UseFileSecurity() || this.UseCompression()) && !this.IsRouted())
					{
						fileName = NumberFormatter.CreateTempFileName(this.tempPath, fileName + ".tmp", this.Owner);
						this.tempReceiveFile = fileName;
					}
					else
					{
						this.tempReceiveFile = "";
					}
					this.receiveOutput = new FileOutputStream(fileName);
				}
				this.bytesReceived += (long)length;
				string transferName = (this.tempReceiveFile.Length > 0) ? this.tempReceiveFile : this.receivedFileNames[0];
				this.FireTransfer(1, transferName, this.receivedHeader.GetVirtualFileName(), this.receivedHeader.FormatDate(this.virtualFileDateFormat), this.receivedHeader.GetDestination(), this.receivedHeader.GetOriginator(), this.bytesReceived, StringUtil.SubArray(data, offset, length));
				if (this.receiveOutput != null)
				{
					this.receiveOutput.Write(data, offset, length);
				}
			}
			catch (Exception ex)
			{
				this.FireError(679, "Error writing data to file: " + EngineException.GetMessage(ex));
				throw new EngineException(679, "Error writing data to file: " + EngineException.GetMessage(ex));
			}
		}


		/// <summary>
		/// Rebuilds packets from transport chunks: the 4-byte header's last three bytes give the
		/// total length including the header, so a length of 10 asks for 6 payload bytes and a
		/// length of 4 asks straight for the next header. Errors are stored with SetLastError
		/// rather than thrown, and waiters on Owner are notified after every chunk.
		/// </summary>
		public override void ReceiveBytes(byte[] data, bool lastChunk)
		{
			try
			{
				switch (this.readState)
				{
					case 0:
						ArrayCopyHelper.Copy(data, 0, this.header, this.headerOffset, data.Length);
						this.headerOffset += data.Length;
						if (this.headerOffset < this.header.Length)
						{
							this.RequestBytes(this.header.Length - this.headerOffset);
						}
						else
						{
							int packetLength = StringUtil.ReadInt(this.header, 1, 3);
							if (packetLength - this.headerOffset == 0)
							{
								this.RequestBytes(4);
								this.headerOffset = 0;
							}
							else
							{
								this.packet = new byte[packetLength - this.headerOffset];
								this.RequestBytes(packetLength - this.headerOffset);
								this.packetOffset = 0;
								this.readState = 1;
							}
						}
						break;
					case 1:
						ArrayCopyHelper.Copy(data, 0, this.packet, this.packetOffset, data.Length);
						this.packetOffset += data.Length;
						if (this.packetOffset < this.packet.Length)
						{
							this.RequestBytes(this.packet.Length - this.packetOffset);
						}
						else
						{
							// 'D' packets are handled before tracing and 'T' packets after it;
							// waitingForResponse is cleared only once the packet has been handled.
							if (this.packet[0] == 68)
							{
								this.HandleData();
							}
							this.RequestBytes(4);
							this.readState = 0;
							this.TracePacket(1, this.packet);
							if (this.packet[0] == 84)
							{
								this.HandleEndFile();
							}
							this.headerOffset = 0;
							this.waitingForResponse = false;
							// During a transfer an 'F' is acted on here at once, since no caller
							// may be waiting for it.
							if (this.inTransfer && this.packet[0] == 70)
							{
								this.DropConnection();
								this.HandleEndSession();
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				this.SetLastError((ex is EngineException) ? ((EngineException)ex) : new EngineException(ex));
			}
			HashtableHelper.NotifyAll(this.Owner);
		}


		/// <summary>
		/// Closes whichever receive sink is open, ignoring errors; a caller's ReceiveStream is
		/// closed only when CloseStreams is set.
		/// </summary>
		public override void OnClose(int code, string description)
		{
			if (this.receiveOutput != null)
			{
				try
				{
					this.receiveOutput.Close();
				}
				catch (Exception)
				{
				}
				this.receiveOutput = null;
			}
			else if (this.ReceiveStream != null && this.CloseStreams)
			{
				try
				{
					this.ReceiveStream.Close();
				}
				catch (Exception)
				{
				}
			}
			base.OnClose(code, description);
		}


		/// <summary>
		/// Records protocolState from each packet's command and passes the packet to PITrail;
		/// commands it does not list are neither traced nor change state. Outgoing data still holds
		/// its 4-byte prefix, so the command is at index 4, while incoming data is the bare
		/// payload.
		/// </summary>
		private void TracePacket(int direction, byte[] data)
		{
			int command = (direction == 0) ? ((int)data[4]) : ((int)data[0]);
			bool incoming = direction == 1;
			switch (command)
			{
				case 50:
					this.protocolState = 4;
					break;
				case 51:
					this.protocolState = 9;
					this.FireError(687, "File was not accepted by the destination.");
					break;
				case 52:
					this.protocolState = 6;
					break;
				case 53:
					this.protocolState = 6;
					this.FireError(687, "File was not successfully received by the destination.");
					break;
				case 69:
					this.protocolState = 7;
					break;
				case 70:
					this.protocolState = 8;
					break;
				case 72:
					this.protocolState = 3;
					break;
				case 73:
					this.protocolState = 1;
					break;
				case 78:
					this.protocolState = 7;
					if (incoming)
					{
						this.FireError(687, "The file was not processed successfully by the destination.");
					}
					break;
				case 84:
					this.protocolState = 5;
					break;
				case 88:
					if (incoming)
					{
						this.protocolState = 2;
					}
					break;
				case 65:
				case 67:
				case 68:
				case 74:
				case 80:
				case 82:
				case 83:
					break;
				default:
					return;
			}
			byte[] trace = data;
			// Incoming payloads get the saved header put back so both directions are traced in the
			// same framed form.
			if (direction == 1)
			{
				trace = new byte[data.Length + this.header.Length];
				ArrayCopyHelper.Copy(this.header, 0, trace, 0, this.header.Length);
				ArrayCopyHelper.Copy(data, 0, trace, this.header.Length, data.Length);
			}
			if (this.HideSensitiveData() && command == 88)
			{
				trace = OftpClientSession.ApplyTrailer(trace);
			}
			if (this.friendlyLogFormat)
			{
				trace = OftpClientSession.CompressPayload(trace);
			}
			this.FirePITrail(direction, trace, command, NumberFormatter.GetCommandName(command));
			// Every 'R', sent or received, flips the speaker role.
			if (command == 82)
			{
				this.ToggleSpeaker();
			}
		}


		/// <summary>
		/// Events go to the sink only while no error is stored, so nothing more is reported after a
		/// failure.
		/// </summary>
		public virtual void FireEndResponse(string virtualName, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string[] hashValues, string signature, int direction)
		{
			if (this.LastError == null && this.eventSink != null)
			{
				this.eventSink.FireEndResponse(virtualName, dateTime, destination, originator, creator, reasonCode, reasonText, hashValues, signature, direction);
			}
		}


		public override void FireError(int code, string message)
		{
			if (this.LastError == null && this.eventSink != null)
			{
				this.eventSink.FireError(code, message);
			}
		}


		public virtual void FireEndTransfer(int direction, string localFile, string virtualName, string dateTime, string destination, string originator, int reasonCode, string reasonText, long bytesTransferred, string hash, bool[] accept)
		{
			if (this.LastError == null && this.eventSink != null)
			{
				this.eventSink.FireEndTransfer(direction, localFile, virtualName, dateTime, destination, originator, reasonCode, reasonText, bytesTransferred, hash, accept);
			}
		}


		public virtual void FireStartTransfer(int direction, string[] localFiles, string virtualName, string dateTime, string destination, string originator)
		{
			if (this.LastError == null && this.eventSink != null)
			{
				this.eventSink.FireStartTransfer(direction, localFiles, virtualName, dateTime, destination, originator);
			}
		}


		public virtual void FireTransfer(int direction, string localFile, string virtualName, string dateTime, string destination, string originator, long bytesTransferred, byte[] text)
		{
			if (this.LastError == null && this.eventSink != null)
			{
				this.eventSink.FireTransfer(direction, localFile, virtualName, dateTime, destination, originator, bytesTransferred, text);
			}
		}


		/// <summary>
		/// Certificate, accept and trace events are forwarded whether or not an error is stored.
		/// </summary>
		public void FireCertificateReceived(string fileName, int index)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireCertificateReceived(fileName, index);
			}
		}


		public void FireAcceptFile(string virtualName, string dateTime, string destination, string originator, bool[] accept, string[] fileNames, bool[] overwrite, int[] reasonCodes, string[] reasonTexts)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FireAcceptFile(virtualName, dateTime, destination, originator, accept, fileNames, overwrite, reasonCodes, reasonTexts);
			}
		}


		public void FirePITrail(int direction, byte[] data, int command, string commandName)
		{
			if (this.eventSink != null)
			{
				this.eventSink.FirePITrail(direction, data, command, commandName);
			}
		}


		/// <summary>
		/// Returns a copy with the eight bytes at indexes 31 to 38 set to '*', leaving the input
		/// unchanged; used only on 'X' packets when HideSensitiveData is set, and the input must be
		/// at least 39 bytes long.
		/// </summary>
		public static byte[] ApplyTrailer(byte[] data)
		{
			byte[] masked = new byte[data.Length];
			ArrayCopyHelper.Copy(data, 0, masked, 0, masked.Length);
			for (int i = 0; i < 8; i++)
			{
				masked[31 + i] = 42;
			}
			return masked;
		}


		/// <summary>
		/// Returns the bytes as rebuilt by TextBuffer, the form used when friendlyLogFormat is on.
		/// </summary>
		public static byte[] CompressPayload(byte[] data)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append(data);
			return buffer.ToArray();
		}

	}
}
