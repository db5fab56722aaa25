/*
 * Runs the server side of one OFTP connection accepted by an OftpListener. It rebuilds
 * length-prefixed packets from the socket, dispatches each one by its command byte, and drives the
 * sending and receiving of virtual files, end-to-end responses and secure authentication. Incoming
 * bytes flow from OnDataReceived into ProcessPacket, while host-started work (SendFile,
 * BeginSendRequest, RunReceiveLoop, SendTerminate) goes through ChangeState, which runs one action
 * under a lock on Component and busy-waits with DoEvents on flags that packet handlers set. Every
 * sent or received packet passes through TrackPacket, which keeps _clientState current and flips
 * _canSpeak on each change-direction packet. Outgoing files are signed, compressed and encrypted
 * into temporary files, and received files are decrypted, decompressed and verified in reverse
 * order, with host decisions returned through single-element arrays given to listener events.
 */
using System;
using System.IO;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	///   Objects of this class are used as the Clients when acting as an OFTP server.
	/// </summary>
	internal class OftpSession : MllpConnectionBase
	{
		/// <summary>
		/// Public error codes raised through EngineException and FireError throughout the session.
		/// </summary>
		public const int ProtocolErrorCode = 671;
		public const int SessionErrorCode = 672;
		public const int DataErrorCode = 673;
		public const int FrameErrorCode = 674;
		public const int SsidErrorCode = 675;
		public const int TimeoutErrorCode = 676;
		public const int PasswordErrorCode = 677;
		public const int SendPacketErrorCode = 678;
		public const int FileIoErrorCode = 679;
		public const int ResourceErrorCode = 680;
		public const int LocalFileExistsErrorCode = 681;
		public const int InvalidAlgorithmErrorCode = 682;
		public const int HashVerifyErrorCode = 683;
		public const int ReservedErrorCodeOne = 684;
		public const int MissingEncryptCertErrorCode = 685;
		public const int MissingCertErrorCode = 686;
		public const int NotReadyErrorCode = 687;
		public const int UnsupportedVersionErrorCode = 688;
		public const int CertificateRequiredErrorCode = 689;
		public const int ReservedErrorCodeTwo = 690;
		public const int ReservedErrorCodeThree = 691;

		/// <summary>
		/// Actions accepted by ChangeState. ApplyState stores the running action in _activeState
		/// and restores the previous value when it finishes, so the value 0 (ActionClose) is also
		/// what IsActiveStateIdle reads as idle.
		/// </summary>
		private const int ActionClose = 0;
		private const int ActionStartFile = 2;
		private const int ActionWaitTransfer = 3;
		private const int ActionSendEndResponse = 4;
		private const int ActionIdle = 5;
		private const int ActionInterrupt = 6;
		private const int ActionSendFile = 7;
		private const int ActionEndSession = 8;

		/// <summary>
		/// Command values compared with _packet[4], the first byte after the 4-byte stream header,
		/// in ProcessPacket, ApplyState and TrackPacket; SendPacket also takes them as selectors.
		/// </summary>
		private const int PacketReady = 22;
		private const int PacketStartFilePositive = 50;
		private const int PacketStartFileNegative = 51;
		private const int PacketEndFilePositive = 52;
		private const int PacketEndFileNegative = 53;
		private const int PacketAuthChallenge = 65;
		private const int PacketSetCredit = 67;
		private const int PacketData = 68;
		private const int PacketEndToEndResponse = 69;
		private const int PacketEndSession = 70;
		private const int PacketStartFile = 72;
		private const int PacketReadyMessage = 73;
		private const int PacketSecurityChangeDirection = 74;
		private const int PacketNegativeEndResponse = 78;
		private const int PacketReadyToReceive = 80;
		private const int PacketChangeDirection = 82;
		private const int PacketAuthResponse = 83;
		private const int PacketEndFile = 84;
		private const int PacketStartSession = 88;

		public const int RecordNone = 0;
		public const int RecordFixed = 1;
		public const int RecordVariable = 2;
		public const int RecordUnknown = 3;
		/// <summary>
		/// The range 0 to 2 is what SetReceiptHashAlgorithm and SetFileHashAlgorithm accept, and
		/// what GetHashAlgorithmName turns into digest names.
		/// </summary>
		public const int HashSha1 = 0;
		public const int HashSha256 = 1;
		public const int HashSha512 = 2;
		/// <summary>
		/// SetSecureBuffering picks one of these ports together with the matching SSL start mode.
		/// </summary>
		private const int DefaultPort = 3305;
		private const int SecurePort = 6619;
		private const int SecureAuthNone = 0;
		private const int SecureAuthRequired = 1;
		private const int SecureAuthAny = 2;
		public const int FormatUnstructured = 0;
		public const int FormatText = 1;
		public const int FormatFixed = 2;
		public const int FormatVariable = 3;
		public const int DirectionSend = 0;
		public const int DirectionReceive = 1;
		public const int SecurityNone = 0;
		public const int SecurityEncrypt = 1;
		public const int SecuritySign = 2;

		public const int StateUnset = 0;
		public const int StateOpen = 1;
		public const int StateClosing = 2;
		public const int StateClosed = 3;

		/// <summary>
		/// Upper bound on the credit a peer may announce in its start-session packet;
		/// ReadStartSession rejects anything larger before applying it.
		/// </summary>
		public const int MaxCreditLimit = 999;

		/// <summary>
		/// Combined level that both UseSigning and UseEncryption accept alongside their
		/// single-purpose levels.
		/// </summary>
		private const int SecuritySignAndEncrypt = 3;

		/// <summary>
		/// Peer progress as derived by TrackPacket. IsReadyToTransfer needs ClientStateReady, which
		/// TrackPacket, SwitchSpeaker, SendPacket and ProcessEndFilePositive can set.
		/// </summary>
		private const int ClientStateNone = 0;
		private const int ClientStateConnected = 1;
		private const int ClientStateReady = 2;
		private const int ClientStateFileStarting = 3;
		private const int ClientStateTransferring = 4;
		private const int ClientStateFileEnded = 5;
		private const int ClientStateFileAnswered = 6;
		private const int ClientStateResponded = 7;
		private const int ClientStateSessionEnded = 8;
		private const int ClientStateFileRefused = 9;

		/// <summary>
		/// Slots chosen by _certKind for the SetLocalCert* setters and passed to GetCertificate;
		/// the default slot fans out to several slots at once.
		/// </summary>
		private const int CertKindDefault = 0;
		private const int CertKindLocal = 1;
		private const int CertKindDecryption = 2;
		private const int CertKindSigning = 3;
		private const int CertKindReceipt = 4;
		private const int CertKindAuthentication = 10;

		/// <summary>
		/// Values of the listener's recipient certificate type, which select the slot that
		/// GetCertificateForRole reads and SetCertificate writes.
		/// </summary>
		private const int RecipientDefault = 0;
		private const int RecipientSession = 1;
		private const int RecipientEncryption = 2;
		private const int RecipientSigner = 3;
		private const int RecipientReceipt = 4;
		private const int RecipientAuthentication = 10;
		private const int RecipientPartner = 11;

		private const int CipherTripleDes = 0;
		private const int CipherAes256 = 1;

		/// <summary>
		/// The Use* helpers compare the version index against 3, the value of ProtocolVersion20, so
		/// file security, compression and signed receipts need version 2.0.
		/// </summary>
		private const int ProtocolVersion14 = 2;
		private const int ProtocolVersion20 = 3;

		private const int SslImplicit = 1;
		private const int SslNone = 3;

		private const int TransferIncoming = 0;
		private const int TransferOutgoing = 1;

		private const int RequirementSession = 0;
		private const int RequirementFile = 1;

		/// <summary>
		/// Phases of OnDataReceived: first collect the 4-byte header, then the rest of the packet
		/// whose length that header carries.
		/// </summary>
		private const int ReadHeaderPhase = 0;
		private const int ReadBodyPhase = 1;

		/// <summary>
		/// Reason codes carried in end-session packets; ProcessEndSession maps each one to a
		/// message and an error code.
		/// </summary>
		private const int RefuseCommandNotRecognized = 1;
		private const int RefuseProtocolViolation = 2;
		private const int RefuseInvalidSsid = 3;
		private const int RefuseInvalidPassword = 4;
		private const int RefuseEmergencyCloseDown = 5;
		private const int RefuseInvalidCommand = 6;
		private const int RefuseExchangeBufferError = 7;
		private const int RefuseResourceNotAvailable = 8;
		private const int RefuseTimeout = 9;
		private const int RefuseCapabilitiesIncompatible = 10;
		private const int RefuseInvalidChallengeResponse = 11;
		private const int RefuseSecurityIncompatible = 12;
		private const int RefuseUnspecified = 99;

		/// <summary>
		/// Start-file answer code used both for a local refusal when the target file exists and to
		/// replace the message when a peer refuses with the same code.
		/// </summary>
		private const int AnswerFileExists = 13;

		/// <summary>
		/// End-response reasons that DecodeReceivedFile records when one of its stages fails.
		/// </summary>
		private const int ReasonVerifyFailed = 31;
		private const int ReasonUncompressFailed = 32;
		private const int ReasonDecryptFailed = 33;

		/// <summary>
		/// Timeout error code: ApplyState shuts the socket down when the recorded error carries it,
		/// and ProcessEndSession reports a peer timeout with it.
		/// </summary>
		private const int ConnectionTimeoutCode = 201;

		//Instance variables.
		private OftpListener _listener;
		/// <summary>
		/// Write position inside _packet during ReadBodyPhase; it starts at 4 because the header is
		/// copied in first.
		/// </summary>
		private int _packetOffset;
		/// <summary>
		/// Number of bytes of the 4-byte header collected so far.
		/// </summary>
		private int _headerOffset;
		private int _readPhase;
		private int _activeState;
		private int _encryptionType;
		private int _receiptHashAlgorithm;
		private int _securityLevel;
		private bool _compressFile;
		private bool _overwriteFile;
		/// <summary>
		/// Set by RunReceiveLoop and cleared by packet handlers (file finished, end session,
		/// negative end file) to end its busy-wait.
		/// </summary>
		private bool _waitingTransfer = false;
		/// <summary>
		/// True once FinishReceivedFile has closed a received file, until its end-to-end response
		/// is sent, either by RunReceiveLoop or by the change-direction handler.
		/// </summary>
		private bool _fileReceived;
		private bool _signedReceipt;
		/// <summary>
		/// Whether this side currently holds the turn to send commands. SwitchSpeaker toggles it on
		/// every change-direction packet, whether sent or received.
		/// </summary>
		private bool _canSpeak = false;
		private bool _receivingFile;
		private bool _sendingFile;
		/// <summary>
		/// Set when a ready-to-receive packet arrives; BeginSendRequest spins until it becomes
		/// true.
		/// </summary>
		private bool _responseAcknowledged;
		/// <summary>
		/// Data packets received since the last credit packet was sent; ProcessData sends new
		/// credit once this reaches the negotiated credit count.
		/// </summary>
		private int _buffersSinceCredit;
		private int _maxRecordSize;
		private int _recordCount;
		private int _restartPosition;
		private int _sfidFormat;
		private long _bytesSent;
		private long _bytesReceived;
		private StreamHelper _outputStream;
		private CertificateHandle _encryptRecipientCert;
		private CertificateHandle _signerCert;
		private CertificateHandle _receiptSignerCert;
		private CertificateHandle _sessionRecipientCert;
		private CertificateHandle _authRecipientCert;
		private CertificateHandle _partnerSignerCert;
		private string _decryptCertStore;
		private int _decryptCertStoreType;
		private string _decryptCertSubject;
		private string _decryptCertSerial;
		private string _authCertStore;
		private int _authCertStoreType;
		private string _authCertSubject;
		private string _authCertSerial;
		private string _receiptCertStore;
		private int _receiptCertStoreType;
		private string _receiptCertSubject;
		private string _receiptCertSerial;
		private string _signingCertStore;
		private int _signingCertStoreType;
		private string _signingCertSubject;
		private string _signingCertSerial;
		private string _localCertStore;
		private int _localCertStoreType;
		private string _localCertSubject;
		private string _localCertSerial;
		/// <summary>
		/// Slot selector consulted by the SetLocalCert* setters; it is read and written through
		/// GetStateCode and SetStateCode.
		/// </summary>
		private int _certKind;
		private DateStamper _sendingDateTime;
		private bool _answerAccepted;
		private bool _restartRequested;
		/// <summary>
		/// Holds the whole packet, header included, so the command byte always sits at index 4.
		/// </summary>
		private byte[] _packet = ProcessorBase.EmptyBytes; //Buffer to hold received data.
		private byte[] _header = new byte[4];
		/// <summary>
		/// Random bytes sent encrypted in the authentication challenge; the peer's authentication
		/// response must echo them exactly.
		/// </summary>
		private byte[] _challenge = ProcessorBase.EmptyBytes;
		/// <summary>
		/// A single-element array so the accept-file event can replace the target path in place.
		/// </summary>
		private string[] _receivedPaths = new string[1];
		/// <summary>
		/// Path of the still-encoded temporary file when an incoming file needs decoding after
		/// receipt; empty when data goes straight to the target.
		/// </summary>
		private string _tempReceivePath = "";
		private string _fileDescription = "";
		private string _sendFilePath = "";
		private string _virtualFileName = "";
		private string _sendingFileDateTime = "";
		/// <summary>
		/// Starts at 3, the version 2.0 index, until the peer's start-session packet or the host
		/// sets another value.
		/// </summary>
		private int _protocolVersion = 3;
		/// <summary>
		/// Whether an end-to-end response follows a received file. FinishReceivedFile sets it back
		/// to true for each file and then lets the host's completion event change it.
		/// </summary>
		private bool _sendEndResponse = true;
		private bool _endAckEnabled = true;
		private string _encodedFileName = "";
		private string _processedTempPath = "";
		private string _senderFileName = "";
		private string _senderPath = "";
		private string _tempDirectory = "";
		private string _downloadDirectory = ".";
		private FileHeader _outgoingHeader = new FileHeader();
		private FileHeader _incomingHeader = new FileHeader();
		private ExchangeHeader _localSession = new ExchangeHeader();
		private ExchangeHeader _remoteSession = new ExchangeHeader();
		/// <summary>
		/// Latest peer state as derived by TrackPacket from packets in either direction.
		/// </summary>
		private int _clientState;
		/// <summary>
		/// _outgoingResponse is the end-to-end or negative response this side sends;
		/// _incomingResponse holds the last one received from the peer.
		/// </summary>
		private MessageEnvelope _outgoingResponse = new MessageEnvelope();
		private MessageEnvelope _incomingResponse = new MessageEnvelope();
		/// <summary>
		/// Reused for refusals and end-session packets, and reset after each write, so a later
		/// end-session carries default values.
		/// </summary>
		private FailureRecord _failure = new FailureRecord();
		private StreamHelper _uploadStream;
		private byte[] _uploadBytes;
		private StreamHelper _downloadStream;
		private int _certificateKind;
		private string _localIdentityCode = "";
		private string _remoteIdentityCode = "";
		private string _fileNameTemplate;
		private string _answerReasonCode = "";
		private string _answerReasonText = "";
		private int _fileHashAlgorithm = 1;
		private byte[] _receiptData = ProcessorBase.EmptyBytes;
		private string _receiptFileName = "";
		private string _receiptPath = "";

		/// <summary>
		/// One session is created per accepted socket. It asks the base for the first 4 bytes, so
		/// OnDataReceived starts in the header phase.
		/// </summary>
		internal OftpSession(OftpListener listener, System.Net.Sockets.Socket socket, object owner, string connectionId)
			: base(listener, socket, owner, connectionId)
		{
			_listener = listener;

			ExpectBytes(4);

			SetDefaultPort(DefaultPort);

			ResetState();
		}

		public override void SetUploadStream(StreamHelper value)
		{
			_uploadStream = value;
		}

		public void SetDownloadStream(StreamHelper value)
		{
			_downloadStream = value;
		}

		public void SetUploadBytes(byte[] value)
		{
			_uploadBytes = StringUtil.CloneBytes(value);
		}

		public FileHeader GetReceiveParams()
		{
			return _incomingHeader;
		}

		public ExchangeHeader GetLocalSession()
		{
			return _localSession;
		}

		public ExchangeHeader GetRemoteSession()
		{
			return _remoteSession;
		}

		/// <summary>
		/// Returns _certKind, the slot selector that the SetLocalCert* setters consult.
		/// </summary>
		public int GetStateCode()
		{
			return _certKind;
		}

		public void SetStateCode(int value)
		{
			_certKind = value;
		}

		/// <summary>
		/// Builds a handle from the stored store type, store, subject and serial of the requested
		/// slot when its store was set; kinds 0 and 1 read the same local fields. With a listener,
		/// a built handle is validated by it and a missing one is taken from the listener's slot of
		/// the same kind, so values set on the session take precedence over listener ones.
		/// </summary>
		public CertificateHandle GetCertificate(int kind)
		{
			CertificateHandle certificate = null;
			switch (kind)
			{
				case CertKindDefault:
					if (_localCertStore != null)
						certificate = new CertificateHandle(_localCertStoreType, _localCertStore, _localCertSubject, _localCertSerial);
					break;
				case CertKindLocal:
					if (_localCertStore != null)
						certificate = new CertificateHandle(_localCertStoreType, _localCertStore, _localCertSubject, _localCertSerial);
					break;
				case CertKindDecryption:
					if (_decryptCertStore != null)
						certificate = new CertificateHandle(_decryptCertStoreType, _decryptCertStore, _decryptCertSubject, _decryptCertSerial);
					break;
				case CertKindSigning:
					if (_signingCertStore != null)
						certificate = new CertificateHandle(_signingCertStoreType, _signingCertStore, _signingCertSubject, _signingCertSerial);
					break;
				case CertKindReceipt:
					if (_receiptCertStore != null)
						certificate = new CertificateHandle(_receiptCertStoreType, _receiptCertStore, _receiptCertSubject, _receiptCertSerial);
					break;
				case CertKindAuthentication:
					if (_authCertStore != null)
						certificate = new CertificateHandle(_authCertStoreType, _authCertStore, _authCertSubject, _authCertSerial);
					break;
			}

			if (_listener != null)
			{
				if (certificate == null)
					certificate = _listener.GetCertificateBySlot(kind);
				else
					_listener.ValidateCertificate(certificate);
			}

			return certificate;
		}

		/// <summary>
		/// Writes the store of the slot chosen by _certKind. The default slot sets the local,
		/// decryption, signing and receipt stores together and clears the authentication store, so
		/// setting it after a specific slot overwrites that slot.
		/// </summary>
		public void SetLocalCertIdentity(string value)
		{
			switch (_certKind)
			{
				case CertKindDefault:
					_localCertStore = _decryptCertStore = _signingCertStore = _receiptCertStore = value;
					_authCertStore = null;
					break;
				case CertKindLocal:
					_localCertStore = value;
					break;
				case CertKindDecryption:
					_decryptCertStore = value;
					break;
				case CertKindSigning:
					_signingCertStore = value;
					break;
				case CertKindReceipt:
					_receiptCertStore = value;
					break;
				case CertKindAuthentication:
					_authCertStore = value;
					break;
			}
		}

		/// <summary>
		/// Same slot rules as SetLocalCertIdentity, applied to the store type; the default slot
		/// resets the authentication store type to 0.
		/// </summary>
		public void SetLocalCertKind(int value)
		{
			switch (_certKind)
			{
				case CertKindDefault:
					_localCertStoreType = _decryptCertStoreType = _signingCertStoreType = _receiptCertStoreType = value;
					_authCertStoreType = 0;
					break;
				case CertKindLocal:
					_localCertStoreType = value;
					break;
				case CertKindDecryption:
					_decryptCertStoreType = value;
					break;
				case CertKindSigning:
					_signingCertStoreType = value;
					break;
				case CertKindReceipt:
					_receiptCertStoreType = value;
					break;
				case CertKindAuthentication:
					_authCertStoreType = value;
					break;
			}
		}

		/// <summary>
		/// Same slot rules for the subject; the default slot clears the authentication subject.
		/// </summary>
		public void SetLocalCertSubject(string value)
		{
			switch (_certKind)
			{
				case CertKindDefault:
					_localCertSubject = _decryptCertSubject = _signingCertSubject = _receiptCertSubject = value;
					_authCertSubject = null;
					break;
				case CertKindLocal:
					_localCertSubject = value;
					break;
				case CertKindDecryption:
					_decryptCertSubject = value;
					break;
				case CertKindSigning:
					_signingCertSubject = value;
					break;
				case CertKindReceipt:
					_receiptCertSubject = value;
					break;
				case CertKindAuthentication:
					_authCertSubject = value;
					break;
			}
		}

		/// <summary>
		/// Same slot rules for the serial; the default slot clears the authentication serial.
		/// </summary>
		public void SetLocalCertSerial(string value)
		{
			switch (_certKind)
			{
				case CertKindDefault:
					_localCertSerial = _decryptCertSerial = _signingCertSerial = _receiptCertSerial = value;
					_authCertSerial = null;
					break;
				case CertKindLocal:
					_localCertSerial = value;
					break;
				case CertKindDecryption:
					_decryptCertSerial = value;
					break;
				case CertKindSigning:
					_signingCertSerial = value;
					break;
				case CertKindReceipt:
					_receiptCertSerial = value;
					break;
				case CertKindAuthentication:
					_authCertSerial = value;
					break;
			}
		}

		public bool IsCompressFile()
		{
			return _compressFile;
		}

		public void SetCompressFile(bool value)
		{
			_compressFile = value;
		}

		public string GetDownloadDirectory()
		{
			return _downloadDirectory;
		}

		public void SetDownloadDirectory(string value)
		{
			if (value == null)
				value = "";
			_downloadDirectory = value;
		}

		public int GetEncryptionType()
		{
			return _encryptionType;
		}

		public void SetEncryptionType(int value)
		{
			_encryptionType = value;
		}

		public int GetReceiptHashAlgorithm()
		{
			return _receiptHashAlgorithm;
		}

		public void SetReceiptHashAlgorithm(int value)
		{
			// BuildOutgoingHeader combines this value with the cipher to choose the header's
			// cipher suite.
			if (value < 0 || value > 2)
				throw new EngineException(InvalidAlgorithmErrorCode, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			_receiptHashAlgorithm = value;
		}

		public int GetFileHashAlgorithm()
		{
			return _fileHashAlgorithm;
		}

		public void SetFileHashAlgorithm(int value)
		{
			// Names the digest used when ProcessOutgoingFile signs an outgoing file.
			if (value < 0 || value > 2)
				throw new EngineException(InvalidAlgorithmErrorCode, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			_fileHashAlgorithm = value;
		}

		/// <summary>
		/// Returns empty for values outside 0 to 2; the setters reject such values and the field
		/// starts at 1, so only direct callers can reach that branch.
		/// </summary>
		private string GetHashAlgorithmName(int value)
		{
			if (value == HashSha1)
				return "SHA1";
			else if (value == HashSha256)
				return "SHA256";
			else if (value == HashSha512)
				return "SHA512";
			else
				return "";
		}

		/// <summary>
		/// True only while no ChangeState action is running, because ApplyState restores the
		/// previous value, which starts at 0, when it ends.
		/// </summary>
		public bool IsActiveStateIdle()
		{
			return _activeState == 0;
		}

		public int GetMaxRecordSize()
		{
			return _maxRecordSize;
		}

		public void SetMaxRecordSize(int value)
		{
			_maxRecordSize = value;
		}

		public bool IsOverwriteFile()
		{
			return _overwriteFile;
		}

		public void SetOverwriteFile(bool value)
		{
			_overwriteFile = value;
		}

		public string GetFileDescription()
		{
			return _fileDescription;
		}

		public void SetFileDescription(string value)
		{
			_fileDescription = value;
		}

		/// <summary>
		/// A file can start only while this side may speak and the peer has been brought back to
		/// the ready state.
		/// </summary>
		public bool IsReadyToTransfer()
		{
			return _canSpeak && _clientState == ClientStateReady;
		}

		/// <summary>
		/// Returns the recipient slot named by the listener's current recipient type, with the
		/// default type reading the session slot; returns null without a listener.
		/// </summary>
		public CertificateHandle GetCertificateForRole()
		{
			if (_listener == null)
				return null;

			switch (_listener.GetRecipientCertificateType())
			{
				case RecipientDefault:
					return _sessionRecipientCert;
				case RecipientSession:
					return _sessionRecipientCert;
				case RecipientEncryption:
					return _encryptRecipientCert;
				case RecipientSigner:
					return _signerCert;
				case RecipientReceipt:
					return _receiptSignerCert;
				case RecipientAuthentication:
					return _authRecipientCert;
				case RecipientPartner:
					return _partnerSignerCert;
				default:
					return null;
			}
		}

		/// <summary>
		/// The listener validates the handle before it is stored. The default recipient type fills
		/// the session, encryption, signer and receipt slots at once and clears the partner and
		/// authentication slots; without a listener nothing is stored.
		/// </summary>
		public void SetCertificate(CertificateHandle value)
		{
			if (_listener == null)
				return;

			_listener.ValidateCertificate(value);

			switch (_listener.GetRecipientCertificateType())
			{
				case RecipientDefault:
					_sessionRecipientCert = _encryptRecipientCert = _signerCert = _receiptSignerCert = value;
					_partnerSignerCert = _authRecipientCert = null;
					break;
				case RecipientSession:
					_sessionRecipientCert = value;
					break;
				case RecipientEncryption:
					_encryptRecipientCert = value;
					break;
				case RecipientSigner:
					_signerCert = value;
					break;
				case RecipientReceipt:
					_receiptSignerCert = value;
					break;
				case RecipientAuthentication:
					_authRecipientCert = value;
					break;
				case RecipientPartner:
					_partnerSignerCert = value;
					break;
			}
		}

		public string GetReceiptPath()
		{
			return _receiptPath;
		}

		/// <summary>
		/// Builds a handle from the current certificate kind, receipt data, receipt file name and
		/// the new path, and stores it through SetCertificate under the listener's recipient type.
		/// _receiptPath is then replaced by the handle's subject, so the kind, data and file name
		/// take effect only if they were set before this call.
		/// </summary>
		public void SetReceiptPath(string value)
		{
			_receiptPath = value;
			CertificateHandle certificate = new CertificateHandle(_certificateKind, _receiptData, _receiptFileName, _receiptPath);
			SetCertificate(certificate);
			_receiptPath = certificate.GetSubject();
		}

		public byte[] GetReceiptData()
		{
			return _receiptData;
		}

		public void SetReceiptData(byte[] value)
		{
			_receiptData = StringUtil.CloneBytes(value);
		}

		public void SetReceiptDataRange(byte[] value, int offset, int count)
		{
			_receiptData = StringUtil.Slice(value, offset, count);
		}

		public int GetCertificateKind()
		{
			return _certificateKind;
		}

		public void SetCertificateKind(int value)
		{
			_certificateKind = value;
		}

		public string GetReceiptFileName()
		{
			return _receiptFileName;
		}

		public void SetReceiptFileName(string value)
		{
			_receiptFileName = value;
		}

		public bool IsEndAckEnabled()
		{
			return _endAckEnabled;
		}

		public void SetEndAckEnabled(bool value)
		{
			_endAckEnabled = value;
		}

		public bool IsAnswerAccepted()
		{
			return _answerAccepted;
		}

		public void SetAnswerAccepted(bool value)
		{
			_answerAccepted = value;
		}

		public bool IsRestartRequested()
		{
			return _restartRequested;
		}

		public void SetRestartRequested(bool value)
		{
			_restartRequested = value;
		}

		/// <summary>
		/// Sends a change-direction packet; TrackPacket then flips _canSpeak for this side.
		/// </summary>
		public void SendReadyToSend()
		{
			SendPacket(PacketChangeDirection);
		}

		/// <summary>
		/// Secure authentication is kept in the local session header's compression flag, which
		/// ReadStartSession copies from the peer for version 2.0.
		/// </summary>
		public bool IsSecureAuthentication()
		{
			return _localSession.IsCompressionEnabled();
		}

		public void SetSecureAuthentication(bool value)
		{
			_localSession.SetCompressionEnabled(value);
		}

		/// <summary>
		/// Local identity is stored in the local session header's password field, and remote
		/// identity below in its SSID field.
		/// </summary>
		public string GetLocalIdentity()
		{
			return _localSession.GetRemotePassword();
		}

		public void SetLocalIdentity(string value)
		{
			_localSession.SetRemotePassword(value);
		}

		public string GetSenderPath()
		{
			return _senderPath;
		}

		public void SetSenderPath(string value)
		{
			_senderPath = value;
		}

		public string GetRemoteIdentity()
		{
			return _localSession.GetRemoteSsid();
		}

		public void SetRemoteIdentity(string value)
		{
			_localSession.SetRemoteSsid(value);
		}

		public bool IsSignedReceipt()
		{
			return _signedReceipt;
		}

		public void SetSignedReceipt(bool value)
		{
			_signedReceipt = value;
		}

		public string GetTempDirectory()
		{
			return _tempDirectory;
		}

		public void SetTempDirectory(string value)
		{
			_tempDirectory = value;
		}

		public string GetRemoteIdentityCode()
		{
			return _remoteIdentityCode;
		}

		public void SetRemoteIdentityCode(string value)
		{
			_remoteIdentityCode = value;
		}

		public string GetSenderFileName()
		{
			return ReadSenderFileName();
		}

		public void SetSenderFileName(string value)
		{
			WriteSenderFileName(value);
		}

		public string ReadSenderFileName()
		{
			return _senderFileName;
		}

		public void WriteSenderFileName(string value)
		{
			_senderFileName = value;
		}

		public string GetLocalIdentityCode()
		{
			return _localIdentityCode;
		}

		public void SetLocalIdentityCode(string value)
		{
			_localIdentityCode = value;
		}

		/// <summary>
		/// Credit lives in the local session header. ReadStartSession sets it from the peer, and
		/// ProcessData and SendFileData count against it.
		/// </summary>
		public int GetCreditCount()
		{
			return _localSession.GetCredit();
		}

		public void SetCreditCount(int value)
		{
			_localSession.SetCredit(value);
		}

		public void SetSessionId(string value)
		{
			_localSession.SetUserInfo(value);
		}

		/// <summary>
		/// True while an SSL start mode other than none is configured; EndConnection stops SSL only
		/// in that case.
		/// </summary>
		public bool HasNotEnded()
		{
			return (GetSslStartMode() != SslNone);
		}

		/// <summary>
		/// Switches the default port (6619 or 3305) and implicit SSL as a pair.
		/// </summary>
		public void SetSecureBuffering(bool value)
		{
			SetDefaultPort(value ? SecurePort : DefaultPort);
			SetSslStartMode(value ? SslImplicit : SslNone);
		}

		public int GetProtocolVersion()
		{
			return _protocolVersion;
		}

		/// <summary>
		/// Keeps the field and the local session header's version index in step: SendPacket reads
		/// the field, while the start-session reply is written from the header.
		/// </summary>
		public void SetProtocolVersion(int value)
		{
			_protocolVersion = value;
			_localSession.SetProtocolVersionIndex(value);
		}

		/// <summary>
		/// Returns empty when no time was set. Before version 1.4 the stamp is first round-tripped
		/// through a seconds-precision text form; either way it is formatted with the listener's
		/// virtual file date format.
		/// </summary>
		public string GetSendingDateTime()
		{
			if (_sendingDateTime == null)
				return "";

			if (_protocolVersion < ProtocolVersion14)
				return (new DateStamper(DateStamper.Parse(_sendingDateTime.Format("MM/dd/yyyy HH:mm:ss"), false)).Format(_listener.GetVirtualFileDateFormat()));
			else
				return _sendingDateTime.Format(_listener.GetVirtualFileDateFormat());
		}

		public void SetSendingDateTime(string value)
		{
			// Empty text clears the stamp, and SendFile later fills in the current time.
			_sendingDateTime = value.Length == 0 ? null : new DateStamper(DateStamper.Parse(value, false));
		}

		public int GetSfidFormat()
		{
			return _sfidFormat;
		}

		public void SetSfidFormat(int value)
		{
			// Values outside 0 to 3 fall back to 0, the unstructured format.
			if (value < 0 || value > 3)
				value = 0;
			_sfidFormat = value;
		}

		public int GetSecurityLevel()
		{
			return _securityLevel;
		}

		public void SetSecurityLevel(int value)
		{
			_securityLevel = value;
		}

		/// <summary>
		/// The flag is kept in the include-creator setting of both response envelopes, so outgoing
		/// and incoming envelopes agree.
		/// </summary>
		public bool HasOutgoingRequest()
		{
			return _outgoingResponse.GetIncludeCreator();
		}

		public void SetOutgoingRequest(bool value)
		{
			_outgoingResponse.SetIncludeCreator(value);
			_incomingResponse.SetIncludeCreator(value);
		}

		public string GetFirstReceivedPath()
		{
			if (_receivedPaths.Length == 0)
				return "";
			return _receivedPaths[0];
		}

		public string GetFileNameTemplate()
		{
			return _fileNameTemplate;
		}

		public void SetFileNameTemplate(string value)
		{
			_fileNameTemplate = value;
		}

		/// <summary>
		/// Stored as the outgoing response's reason code, so a nonzero value makes
		/// ActionSendEndResponse send a negative end response.
		/// </summary>
		public int GetOutgoingRecordCount()
		{
			return _outgoingResponse.GetReasonCode();
		}

		public void SetOutgoingRecordCount(int value)
		{
			if (_outgoingResponse != null)
				_outgoingResponse.SetReasonCode(value);
		}

		/// <summary>
		/// Stored as the outgoing response's reason text.
		/// </summary>
		public string GetOutgoingSignature()
		{
			return _outgoingResponse.GetReasonText();
		}

		public void SetOutgoingSignature(string value)
		{
			if (_outgoingResponse != null)
				_outgoingResponse.SetReasonText(value);
		}

		/// <summary>
		/// Session stage: secure authentication needs version 2.0, a local or authentication
		/// certificate, and a session recipient certificate. File stage: a non-routed signed
		/// receipt needs version 2.0 and a receipt signer; a non-routed security level needs
		/// version 2.0, a signing certificate when signing, and an encryption or authentication
		/// recipient when encrypting. Each failure throws with UnsupportedVersionErrorCode or
		/// CertificateRequiredErrorCode.
		/// </summary>
		private void CheckRequirements(int stage)
		{
			if (stage == RequirementSession)
			{
				if (IsSecureAuthentication())
				{
					if (_protocolVersion < ProtocolVersion20)
						throw new EngineException(UnsupportedVersionErrorCode, "SecureAuthentication is only supported when using OFTP version 2.0.");

					if (GetCertificate(CertKindLocal) == null && GetCertificate(CertKindAuthentication) == null)
						throw new EngineException(CertificateRequiredErrorCode, "Certificate must be set for secure authentication.");

					if (_sessionRecipientCert == null)
						throw new EngineException(CertificateRequiredErrorCode, "RecipientCert must be set for secure authentication.");
				}
			}
			if (stage == RequirementFile)
			{
				if (_signedReceipt && !IsRouted())
				{
					if (_protocolVersion < ProtocolVersion20)
						throw new EngineException(UnsupportedVersionErrorCode, "SignedReceipt is only supported when using OFTP version 2.0.");

					if (_receiptSignerCert == null)
						throw new EngineException(CertificateRequiredErrorCode, "RecipientCert must be set for receipt signature verification.");
				}

				if ((_securityLevel != SecurityNone) && !IsRouted())
				{
					if (_protocolVersion < ProtocolVersion20)
						throw new EngineException(UnsupportedVersionErrorCode, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");

					if (UseSigning())
					{
						if (GetCertificate(CertKindSigning) == null)
							throw new EngineException(CertificateRequiredErrorCode, "Certificate must be set in order to sign the file.");
					}

					if (UseEncryption())
					{
						if (_encryptRecipientCert == null && _authRecipientCert == null)
							throw new EngineException(CertificateRequiredErrorCode, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}

		/// <summary>
		/// Checks file requirements and asks for the turn to speak if the session is past its
		/// start. It then requires the peer to be ready and runs ActionSendFile, which sends the
		/// start-file packet and waits. The virtual name falls back to the name FilePath reports
		/// for filePath, and an unset sending time is stamped with the current time.
		/// </summary>
		public void SendFile(string senderFileName, string filePath, string virtualFileName)
		{
			CheckRequirements(RequirementFile);

			if (!_canSpeak && _clientState != ClientStateNone)
				RequestSpeakerChange();

			if (!IsReadyToTransfer())
				throw new EngineException(NotReadyErrorCode, "The client is not ready to receive files.");

			_senderFileName = senderFileName;
			_sendFilePath = filePath == null ? ("") : filePath;
			string fileName = (filePath == null || filePath.Length == 0) ? "" : new FilePath(filePath).GetName();
			_virtualFileName = (virtualFileName.Length) == 0 ? (fileName) : virtualFileName;
			if (_sendingDateTime == null)
				_sendingDateTime = new DateStamper();
			// Cleared so that a restart request seen in an earlier refusal does not carry over to
			// this file.
			_restartRequested = false;
			ChangeState(ActionSendFile);
		}

		/// <summary>
		/// Fills the outgoing response. Reason code and text are applied only if not already set,
		/// so values from SetOutgoingRecordCount, SetOutgoingSignature or a failed decode take
		/// precedence. It then sends the response and blocks, pumping events, until the peer's
		/// ready-to-receive packet sets _responseAcknowledged.
		/// </summary>
		public void BeginSendRequest(string virtualFileName, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string primaryData, string secondaryData)
		{
			_outgoingResponse.SetVirtualFileName(virtualFileName);
			_outgoingResponse.SetDateAndTime(dateTime, _protocolVersion);
			_outgoingResponse.SetDestination(destination);
			_outgoingResponse.SetOriginator(originator);
			_outgoingResponse.SetCreator(creator);
			_outgoingResponse.SetReasonCodeIfUnset(reasonCode);
			_outgoingResponse.SetReasonTextIfEmpty(reasonText);
			_outgoingResponse.SetPrimaryDataFromBase64(primaryData);
			_outgoingResponse.SetSecondaryDataFromBase64(secondaryData);

			_responseAcknowledged = false;
			ChangeState(ActionSendEndResponse);
			while (!_responseAcknowledged)
				DoEvents();
		}

		/// <summary>
		/// If this side can speak it sends end-session and may disconnect, depending on the
		/// listener; otherwise it only sends change-direction to get the turn first.
		/// </summary>
		public void SendTerminate()
		{
			ChangeState(ActionEndSession);
		}

		/// <summary>
		/// Repeats two steps: hand the turn to the peer and wait for a file, then reply with an
		/// end-to-end response. The loop ends when a wait finishes without _fileReceived, as after
		/// an end-session or negative end-file packet, or when ActionWaitTransfer finds the peer's
		/// change-direction already in hand.
		/// </summary>
		public void RunReceiveLoop()
		{
			for(;;)
			{
				_waitingTransfer = true;
				_fileReceived = false;
				ChangeState(ActionWaitTransfer);
				SetWaiting(true);

				while (_waitingTransfer)
					DoEvents();

				SetWaiting(false);

				if (!_fileReceived)
					break;

				// the EFPA was already sent by ProcessPacket when the EFID came in

				if (_sendEndResponse)
				{
					_fileReceived = false; // the loop sends this EERP; the CD handler in ProcessPacket must not send it again
					_outgoingResponse.CopyFromReader(_incomingHeader);
					ChangeState(ActionSendEndResponse);
				}
			}
		}

		/// <summary>
		/// Clears only per-file send values; certificates, directories and negotiated session
		/// values stay.
		/// </summary>
		public override void ResetState()
		{
			_sendFilePath = _virtualFileName = "";
			_sendingDateTime = null;
			_sendingFileDateTime = "";
		}

		/// <summary>
		/// Closing from the base interrupts any transfer in progress through ActionInterrupt.
		/// </summary>
		internal override void CloseSession()
		{
			ChangeState(ActionInterrupt);
		}

		/// <summary>
		/// For set requests it updates the field and returns empty; for get requests it returns the
		/// value as text. Unknown names go to the base, except a get of ReceivedFileDateTime, which
		/// joins the incoming header's date and time.
		/// </summary>
		protected internal override string HandleSessionProperty(ConfigItem item)
		{
			if (item.Is("SFIDFormat"))
			{
				if (item.IsGet())
				{
					switch (_sfidFormat)
					{
						case 0:
							return "U";
						case 1:
							return "T";
						case 2:
							return "F";
						case 3:
							return "V";
					}
				}

				// Letters map U to 0, T to 1, F to 2 and V to 3; any other letter leaves the
				// format unchanged.
				string format = item.GetValue();
				if (format.Equals("U"))
					SetSfidFormat(0);
				else if (format.Equals("T"))
					SetSfidFormat(1);
				else if (format.Equals("V"))
					SetSfidFormat(3);
				else if (format.Equals("F"))
					SetSfidFormat(2);
			}
			else if (item.Is("RestartSupported"))
			{
				// Restart support is kept in the local session header's confirmation flag, which
				// ReadStartSession also copies from the peer.
				if (item.IsGet())
					return _localSession.GetConfirmationFlag();
				else
					_localSession.SetConfirmationFlag(item.GetValue());
			}
			else if (item.Is("RestartPosition"))
			{
				if (item.IsGet())
					return (_restartPosition).ToString();
				else
					_restartPosition = item.GetInt();
			}
			else if (item.Is("MaxRecordSize"))
			{
				if (item.IsGet())
					return (_maxRecordSize).ToString();
				else
					_maxRecordSize = item.GetInt();
			}
			else if (item.Is("RecordCount"))
			{
				if (item.IsGet())
					return (_recordCount).ToString();
				else
					_recordCount = item.GetInt();
			}
			else if (item.Is("CreditCount"))
			{
				if (item.IsGet())
					return GetCreditCount().ToString();
				else
					SetCreditCount(item.GetInt());
			}
			else if (item.Is("FileDescription"))
			{
				if (item.IsGet())
					return _fileDescription;
				else
					_fileDescription = item.GetText();
			}
			else if (item.Is("TempPath"))
			{
				if (item.IsGet())
					return _tempDirectory;
				else
					_tempDirectory = item.GetText();
			}
			else if (item.Is("EncodeFile"))
			{
				// EncodeFile runs the outgoing sign, compress and encrypt pipeline on a local file
				// and returns the path of the resulting .processed file; failures are rethrown
				// with FileIoErrorCode.
				if (!item.IsGet())
				{
					string path = item.GetText();

					StreamHelper input = null;
					try
					{
						input = new FileInputStream(path);
						ProcessOutgoingFile(input, path, true);
					}
					catch (Exception ex)
					{
						throw new EngineException(FileIoErrorCode, "Error encoding file: " + EngineException.GetMessage(ex));
					}
					finally
					{
						if (input != null)
						{
							//Have to close the stream, otherwise exception may occur if the file is used again.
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

					return _encodedFileName;
				}
			}
			else if (item.Is("DecodeFile"))
			{
				// DecodeFile decodes the given file in place with the current security and
				// compression settings and returns its path.
				if (!item.IsGet())
				{
					string path = item.GetText();
					return DecodeReceivedFile(path, path);
				}
			}
			else if (item.Is("ConnectionType"))
			{
				// ConnectionType reads and writes the local session header's capability code.
				if (item.IsGet())
					return _localSession.GetCapabilityCode().ToString();
				else
					_localSession.SetCapabilityCode(item.GetInt());
			}
			else if (item.Is("SendingFileDateTime"))
			{
				if (item.IsGet())
					return _sendingFileDateTime;
				else
					_sendingFileDateTime = item.GetValue();
			}
			else
			{
				if (item.Is("ReceivedFileDateTime") && item.IsGet())
					return _incomingHeader.GetFileDate() + _incomingHeader.GetFileTime();
				return base.HandleSessionProperty(item);
			}
			return "";
		}

		/// <summary>
		/// Public entry for actions; the action runs synchronously on the caller's thread.
		/// </summary>
		public void ChangeState(int action)
		{
			ApplyState(action);
		}

		/// <summary>
		/// Runs one action under a lock on Component. ActionClose is handled first; any other
		/// action returns silently when the connection is not up. EngineExceptions from the action
		/// go to HandleError. The finally block restores _activeState and raises the state-changed
		/// notification even when cleanup throws.
		/// </summary>
		private void ApplyState(int action)
		{
			int previousState = _activeState;

			lock (Component)
			{
				// CloseSession re-enters this method with ActionInterrupt; lock is reentrant for
				// the same thread, so this does not deadlock.
				if (action == ActionClose)
				{
					CloseSession();
					return;
				}

				ValidateConnection();
				if (!IsConnected())
					return;

				_activeState = action;

				try
				{
					switch (action)
					{
						case ActionIdle:
							SendPacket(PacketReady);
							break;

						case ActionStartFile:
							BuildOutgoingHeader();
							SendPacket(PacketStartFile);

							// _packet holds the most recently received packet, so this inspects
							// the reply's command byte. A positive answer starts streaming, a
							// negative one becomes an exception in ProcessStartFileNegative, and
							// anything else is dispatched normally.
							switch (_packet[4])
							{
								case PacketStartFilePositive:
									ReadDataPayload();
									SendFileData();
									break;
								case PacketStartFileNegative:
									ProcessStartFileNegative();
									ChangeState(ActionStartFile);
									break;
								default:
									ProcessPacket();
									break;
							}
							break;

						// Gives the turn to the peer if this side holds it. The wait stays pending
						// unless the connection dropped or the last packet was a change-direction,
						// in which case the caller's loop is released at once.
						case ActionWaitTransfer:
							if (_canSpeak)
								SendPacket(PacketChangeDirection);

							if (IsConnected() && (_packet[4] != PacketChangeDirection))
								break;

							_waitingTransfer = false;
							break;

						// Blocks until this side may speak. A nonzero reason code selects the
						// negative response, and the optional event reports the response as
						// outgoing.
						case ActionSendEndResponse:
							while (!_canSpeak)
								DoEvents();

							if (_outgoingResponse.GetReasonCode() != 0)
								SendPacket(PacketNegativeEndResponse);
							else
								SendPacket(PacketEndToEndResponse);

							if (_listener != null && _listener.GetFireEndResponseOnSend())
							{
								NotifyCertificateRequest(_outgoingResponse.GetVirtualFileName(), _outgoingResponse.ComposeKey(_listener.GetVirtualFileDateFormat()),
									_outgoingResponse.GetDestination(), _outgoingResponse.GetOriginator(), _outgoingResponse.GetCreator(),
									_outgoingResponse.GetReasonCode(), _outgoingResponse.GetReasonText(), new string[] { _outgoingResponse.GetPrimaryDataBase64() },
									_outgoingResponse.GetSecondaryDataBase64(), TransferOutgoing);
							}
							break;

						// Interrupting a receive refuses it with the unspecified reason.
						// Interrupting a send clears _sendingFile, which SendFileData checks
						// between chunks and ActionSendFile checks after its wait.
						case ActionInterrupt:
							if (_receivingFile)
							{
								SendRefusal(RefuseUnspecified, "Server interrupt.");
								_receivingFile = false;
							}
							else if (_sendingFile)
							{
								_sendingFile = false;
							}
							break;

						// Sends the start-file packet, then pumps events. ProcessPacket handles
						// the peer's positive answer and streams the data. The wait ends once
						// TrackPacket and SwitchSpeaker bring the peer back to ready with this
						// side speaking.
						case ActionSendFile:
							_sendingFile = true;

							BuildOutgoingHeader();
							SendPacket(PacketStartFile);

							try
							{
								while (!IsReadyToTransfer())
									DoEvents();

								// ActionInterrupt clears the flag during the wait, so the send is
								// reported as a protocol error.
								if (!_sendingFile)
									throw new EngineException(ProtocolErrorCode, "Unspecified OFTP protocol error. (Server interrupt.)");
							}
							finally
							{
								// Cleared on every exit, so a later ActionInterrupt does not treat
								// this file as still being sent.
								_sendingFile = false;
							}
							break;

						case ActionEndSession:
							if (_canSpeak)
							{
								SendPacket(PacketEndSession);

								if (_listener != null && _listener.GetDisconnectAfterEndSession())
									EndConnection();
							}
							else
							{
								SendPacket(PacketChangeDirection);
							}
							break;
					}
				}
				catch (EngineException ex)
				{
					HandleError(ex);
				}

				try
				{
					// When an error is recorded on the connection, a timeout (code 201) first
					// shuts the socket down, ignoring failures, and Cleanup then runs.
					if (LastError != null)
					{
						if (LastError.GetCode() == ConnectionTimeoutCode)
						{
							try
							{
								Shutdown(false, true);
							}
							catch (EngineException)
							{
							}
						}

						Cleanup();
					}
				}
				finally
				{
					_activeState = previousState;
					NotifyStateChanged();
				}
			}
		}

		/// <summary>
		/// Handlers may send replies, change flags that busy-waiting callers poll, or throw;
		/// exceptions reach the caller, OnDataReceived or ApplyState. Command bytes not listed here
		/// are ignored.
		/// </summary>
		private void ProcessPacket()
		{
			switch(_packet[4])
			{
				case PacketStartSession:
					ReadStartSession();

					// For version 2.0 under a listener policy other than 'any', the
					// secure-authentication flag the peer asked for must match the policy exactly.
					// For example, a peer asking for it under a 'none' policy is refused with
					// reason 12.
					if ((_protocolVersion == ProtocolVersion20) && (_listener.GetSecureAuthentication() != SecureAuthAny))
					{
						if (((IsSecureAuthentication()) ? (SecureAuthRequired) : (SecureAuthNone)) != _listener.GetSecureAuthentication())
						{
							SendRefusal(RefuseSecurityIncompatible, "Secure authentication requirements incompatible");
							break;
						}
					}

					// Single-element arrays act as out parameters for the accept-connection event:
					// the host may change the version, refuse the session and give a reason.
					int[] versions = { GetProtocolVersion() };
					bool[] accepted = { true };
					int[] reasonCodes = new int[1] { 0 };
					string[] reasonTexts = new string[1] { "" };
					RequestConfirmation(_localIdentityCode, _remoteIdentityCode, GetProtocolVersion(), versions, accepted, reasonCodes, reasonTexts);
					// Applied before answering, so the start-session reply carries the version the
					// host chose.
					SetProtocolVersion(versions[0]);

					if (!accepted[0])
					{
						SendRefusal(reasonCodes[0], reasonTexts[0]);
						break;
					}

					SendPacket(PacketStartSession);
					break;

				case PacketStartFile:
					ProcessStartFile();
					break;

				case PacketStartFilePositive:
					ReadDataPayload();
					SendFileData();
					break;

				case PacketStartFileNegative:
					ProcessStartFileNegative();
					break;

				case PacketEndFilePositive:
					ProcessEndFilePositive();
					break;

				case PacketEndFileNegative:
					// The session is closed locally before the reason is parsed;
					// ProcessEndFileNegative then fires the error and releases any pending wait.
					_waitingTransfer = false;
					if (IsConnected())
					{
						if (_canSpeak)
							SendPacket(PacketEndSession);
						EndConnection();
					}

					ProcessEndFileNegative();
					break;

				case PacketAuthChallenge:
					ProcessAuthChallenge();
					break;

				// A positive or negative end response is acknowledged with a ready-to-receive
				// packet.
				case PacketEndToEndResponse:
					ProcessEndToEndResponse();
					SendPacket(PacketReadyToReceive);
					break;

				// The peer handed over the security turn. It gets a fresh 20-byte challenge
				// encrypted for the session recipient certificate, sent as 'A', a two-byte
				// big-endian length and the encrypted bytes; for example, 300 encrypted bytes give
				// length bytes 1 and 44. The plain challenge is kept in _challenge for checking
				// the authentication response.
				case PacketSecurityChangeDirection:
					if (_sessionRecipientCert == null)
						throw new EngineException(ProtocolErrorCode, "Authentication failed: session authentication certificate is not set.");

					byte[] challenge = new byte[20];
					CipherFactory.FillRandom(challenge);

					SecureMailMessage message = new SecureMailMessage(new SmimeLogger(this), new object());
					message.SetApplyBase64Encoding(false);
					//these headers are not needed for this message.
					message.Config("IncludeHeaders=false");
					message.Config("IncludeInternalHeaders=false");
					message.SetInputBytes(challenge);
					message.GetEncryptionCertificates().Add(_sessionRecipientCert);

					// Cipher values other than these two set no algorithm here.
					switch (_encryptionType)
					{
						case CipherTripleDes:
							message.SetContentEncryptionAlgorithm("3DES");
							break;

						case CipherAes256:
							message.SetContentEncryptionAlgorithm("AESCBC256");
							break;
					}

					message.Encrypt();
					byte[] encrypted = message.GetOutputBytes();

					PacketBuffer buffer = new PacketBuffer(true);
					buffer.WriteString("A");
					buffer.WriteSmallInt((encrypted.Length >> 8) & 255);
					buffer.WriteSmallInt((encrypted.Length & 255));
					buffer.WriteBytes(encrypted);

					SendBuffer(buffer);

					_challenge = challenge;
					break;

				case PacketNegativeEndResponse:
					ProcessNegativeEndResponse();
					SendPacket(PacketReadyToReceive);
					break;

				// If a received file is still unanswered, the peer's change-direction gives this
				// side the turn to send its end-to-end response; clearing _fileReceived keeps
				// RunReceiveLoop from sending it twice.
				case PacketChangeDirection:
					if (_fileReceived)
					{
						if (_sendEndResponse)
						{
							_outgoingResponse.CopyFromReader(_incomingHeader);
							ChangeState(ActionSendEndResponse);
						}
						_fileReceived = false;
					}
					break;

				// Acknowledges a response this side sent; with end acknowledgement enabled, the
				// turn goes back to the peer.
				case PacketReadyToReceive:
					if (_canSpeak && _endAckEnabled)
						SendPacket(PacketChangeDirection);
					_responseAcknowledged = true;
					break;

				// The peer ended the session: waits are released and the connection closed before
				// its reason is reported.
				case PacketEndSession:
					_waitingTransfer = false;
					EndConnection();
					ProcessEndSession();
					break;

				// End of an incoming file: it is closed, decoded and reported, then confirmed with
				// a positive end-file answer.
				case PacketEndFile:
					FinishReceivedFile();
					SendPacket(PacketEndFilePositive);
					break;

				case PacketData:
					ProcessData();
					break;

				// The 20 bytes after the command byte must equal the challenge sent earlier; a
				// match completes this step and hands the security turn back.
				case PacketAuthResponse:
					if (!ByteBuffer.AreEqual(StringUtil.Slice(_packet, 5, 20), _challenge))
						throw new EngineException(ProtocolErrorCode, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");

					SendPacket(PacketSecurityChangeDirection);
					break;
			}
		}

		/// <summary>
		/// Called for each change-direction packet in either direction. Besides toggling _canSpeak,
		/// it returns the peer to ready after a response, after a refused file, or after an
		/// answered file when no end-to-end response is due, and it tells the host when a new file
		/// can be sent.
		/// </summary>
		private void SwitchSpeaker()
		{
			_canSpeak = !_canSpeak;

			if (_clientState == ClientStateResponded)
				_clientState = ClientStateReady;

			if ((_clientState == ClientStateFileAnswered && _sendEndResponse == false) || (_clientState == ClientStateFileRefused))
				_clientState = ClientStateReady;

			if (IsReadyToTransfer())
				NotifyHostState();
		}

		/// <summary>
		/// Each Use* helper requires version index 3 (2.0) or above, so earlier versions always
		/// send plain files.
		/// </summary>
		private bool UseCompression()
		{
			return ((_compressFile) && (_protocolVersion >= 3));
		}

		private bool UseSignedReceipt()
		{
			return ((_signedReceipt) && (_protocolVersion >= 3));
		}

		private bool UseSigning()
		{
			return (((_securityLevel == SecuritySign) || (_securityLevel == SecuritySignAndEncrypt)) && (_protocolVersion >= 3));
		}

		private bool UseEncryption()
		{
			return (((_securityLevel == SecurityEncrypt) || (_securityLevel == SecuritySignAndEncrypt)) && (_protocolVersion >= 3));
		}

		private bool UseFileSecurity()
		{
			return ((_securityLevel != SecurityNone) && (_protocolVersion >= 3));
		}

		/// <summary>
		/// Routing applies when the listener allows it and the remote identity differs from the
		/// sender path; routed files skip local hashing, encoding, decoding and receipt checks.
		/// </summary>
		private bool IsRouted()
		{
			return _listener != null && _listener.GetAllowRouting() && !GetRemoteIdentity().Equals(GetSenderPath());
		}

		private bool UseSimpleTransferEvents()
		{
			return (_listener != null) && _listener.GetSimplifyTransferEvent();
		}

		/// <summary>
		/// Size in whole kilobytes, truncated, taken from the upload stream if one is set and
		/// otherwise from the file at _sendFilePath. For example, 2500 bytes gives 2, which
		/// BuildOutgoingHeader reports as 3. Failures are reported through FireError and count as
		/// 0.
		/// </summary>
		private int GetFileSizeKb()
		{
			int size;
			if (_uploadStream != null)
			{
				try
				{
					size = (System.Convert.ToInt32(_uploadStream.GetLength() / 1024));
				}
				catch (Exception ex)
				{
					FireError(UnsupportedVersionErrorCode, "Failed to get the size of upload stream.(" + EngineException.GetMessage(ex) + ")");
					size = 0;
				}
				return size;
			}
			try
			{
				return (int)(new FilePath(_sendFilePath).Length / 1024L);
			}
			catch (Exception ex)
			{
				FireError(UnsupportedVersionErrorCode, "Failed to get the size of sending file.(" + EngineException.GetMessage(ex) + ")");
				return 0;
			}
		}

		/// <summary>
		/// Fills the start-file header for the pending send. Files that go through security or
		/// compression are declared with format 0 whatever _sfidFormat says. Versions other than
		/// 2.0 stop after size and restart position; 2.0 adds the security level, cipher suite,
		/// compression, enveloping, signed-receipt request and description.
		/// </summary>
		private void BuildOutgoingHeader()
		{
			_outgoingHeader.Reset();
			_outgoingHeader.SetVirtualFileName(_virtualFileName);
			_outgoingHeader.SetDateFromDateTime(_sendingDateTime, _protocolVersion);
			_outgoingHeader.SetOriginator(_senderPath);
			_outgoingHeader.SetDestination(_senderFileName);
			if (UseFileSecurity() || (UseCompression()))
				_outgoingHeader.SetFileFormatIndex(0);
			else
				_outgoingHeader.SetFileFormatIndex(_sfidFormat);
			_outgoingHeader.SetMaxRecordSize(NumberFormatter.GetRecordBufferSize(_sfidFormat, (UseCompression() || UseFileSecurity()), _maxRecordSize));
			if (_sendingFileDateTime.Length > 0)
				_outgoingHeader.SetDateFromText(_sendingFileDateTime, _protocolVersion);

			if (_protocolVersion != ProtocolVersion20)
			{
				_outgoingHeader.SetFileSize(GetFileSizeKb() + 1);
				_outgoingHeader.SetRestartPosition(_restartPosition);
				return;
			}
			_outgoingHeader.SetFileSize(GetFileSizeKb() + 1);
			_outgoingHeader.SetOriginalFileSize(GetFileSizeKb() + 1);
			_outgoingHeader.SetRestartPosition(_restartPosition);
			_outgoingHeader.SetSecurityLevel(_securityLevel);

			// The cipher suite combines the cipher with the receipt hash: 3DES gives 1, 3 or 5 and
			// AES-256 gives 2, 4 or 6 for SHA1, SHA256 or SHA512. An unknown cipher leaves the
			// suite as Reset left it.
			if (UseFileSecurity() || UseSignedReceipt())
			{
				switch (_encryptionType)
				{
					case CipherTripleDes:
						if (_receiptHashAlgorithm == HashSha1)
							_outgoingHeader.SetCipherSuite(1);
						else if (_receiptHashAlgorithm == HashSha256)
							_outgoingHeader.SetCipherSuite(3);
						else if (_receiptHashAlgorithm == HashSha512)
							_outgoingHeader.SetCipherSuite(5);
						else
							throw new EngineException(InvalidAlgorithmErrorCode, "Invalid receipt hash algorithm.");
						break;
					case CipherAes256:
						if (_receiptHashAlgorithm == HashSha1)
							_outgoingHeader.SetCipherSuite(2);
						else if (_receiptHashAlgorithm == HashSha256)
							_outgoingHeader.SetCipherSuite(4);
						else if (_receiptHashAlgorithm == HashSha512)
							_outgoingHeader.SetCipherSuite(6);
						else
							throw new EngineException(InvalidAlgorithmErrorCode, "Invalid receipt hash algorithm.");
						break;
				}
			}
			else
			{
				_outgoingHeader.SetCipherSuite(0);
			}
			_outgoingHeader.SetCompressionAlgorithm((UseCompression()) ? 1 : 0);
			if (!UseFileSecurity() && !UseCompression())
				_outgoingHeader.SetEnvelopingFormat(0);
			else
				_outgoingHeader.SetEnvelopingFormat(1);
			_outgoingHeader.SetSignedRequest(UseSignedReceipt() ? "Y" : "N");
			_outgoingHeader.SetFileDescription(_fileDescription);
		}

		/// <summary>
		/// Adds the length prefix, sends, then tracks the packet, so client state and speaker turn
		/// change only after the bytes are handed to Send.
		/// </summary>
		private void SendBuffer(PacketBuffer buffer)
		{
			buffer.WriteLengthPrefix();
			Send(buffer.GetData(), 1);
			TrackPacket(TransferOutgoing, buffer.GetData());
		}

		/// <summary>
		/// Routed files are sent unchanged. Other files pass through ProcessOutgoingFile with no
		/// name and no kept result, which records the temporary file to remove after sending.
		/// </summary>
		private StreamHelper PrepareUploadStream(StreamHelper input)
		{
			if (IsRouted())
				return input;
			else
				return ProcessOutgoingFile(input, "", false);
		}

		/// <summary>
		/// Applies signing, compression and encryption in that order. Each stage writes basePath
		/// plus a suffix, closes its input, deletes the previous stage's file and reopens its own
		/// output as the next input, and DecodeReceivedFile undoes the stages in reverse. With
		/// keepResult, the final file is moved to fileName plus .processed, combined with the
		/// temporary file's directory, and its path is stored in _encodedFileName and null
		/// returned; otherwise the final temporary path is kept for deletion and the open stream
		/// returned. With no stage active, the input comes back unchanged.
		/// </summary>
		private StreamHelper ProcessOutgoingFile(StreamHelper input, string fileName, bool keepResult)
		{
			string basePath = "";
			string currentPath = "";
			if (UseFileSecurity() || UseCompression())
				basePath = NumberFormatter.CreateTempFileName(_tempDirectory, fileName, Component);

			if (UseSigning())
			{
				if (GetCertificate(CertKindSigning) == null)
					throw new EngineException(MissingCertErrorCode, "No certificate was specified.");

				FileOutputStream signedOutput = new FileOutputStream(basePath + ".signed");
				SecureMailMessage signer = new SecureMailMessage(new SmimeLogger(this), new object());

				signer.SetDigestAlgorithm(GetHashAlgorithmName(_fileHashAlgorithm));
				signer.SetApplyBase64Encoding(false);
				signer.Config("IncludeHeaders=false");
				signer.Config("IncludeInternalHeaders=false");
				signer.SetApplyContentHeaders(false);
				signer.SetSignerCertificate(GetCertificate(CertKindSigning));
				signer.SetInputStream(input);
				signer.SetOutputStream(signedOutput);
				signer.Sign();

				input.Close();
				signedOutput.Close();
				if (currentPath.Length > 0)
					new FilePath(currentPath).Delete();

				currentPath = basePath + ".signed";
				input = new FileInputStream(currentPath);
			}

			if (UseCompression())
			{
				StreamHelper compressedOutput = new FileOutputStream(basePath + ".compressed");
				input = new CompressStream(input, "", null);
				int read = 0;
				const int bufferSize = 65536;
				byte[] buffer = new byte[bufferSize];
				while ((read = input.Read(buffer, 0, bufferSize)) > 0)
					compressedOutput.Write(buffer, 0, read);
				input.Close();
				compressedOutput.Close();
				if (currentPath.Length > 0)
					new FilePath(currentPath).Delete();

				currentPath = basePath + ".compressed";
				input = new FileInputStream(currentPath);
			}

			if (UseEncryption())
			{
				if (_encryptRecipientCert == null && _authRecipientCert == null)
					throw new EngineException(MissingEncryptCertErrorCode, "No certificate was specified.");
				FileOutputStream encryptedOutput = new FileOutputStream(basePath + ".encrypted");
				SecureMailMessage encryptor = new SecureMailMessage(new SmimeLogger(this), new object());
				encryptor.SetApplyBase64Encoding(false);
				encryptor.Config("IncludeHeaders=false");
				encryptor.Config("IncludeInternalHeaders=false");
				encryptor.SetInputStream(input);
				encryptor.SetOutputStream(encryptedOutput);
				if(_encryptRecipientCert != null)
					encryptor.GetEncryptionCertificates().Add(_encryptRecipientCert);
				if(_authRecipientCert != null)
					encryptor.GetEncryptionCertificates().Add(_authRecipientCert);
				switch (_encryptionType)
				{
					case CipherTripleDes:
						encryptor.SetContentEncryptionAlgorithm("3DES");
						break;

					case CipherAes256:
						encryptor.SetContentEncryptionAlgorithm("AESCBC256");
						break;
				}
				encryptor.Encrypt();

				input.Close();
				encryptedOutput.Close();
				if (currentPath.Length > 0)
					new FilePath(currentPath).Delete();

				currentPath = basePath + ".encrypted";
				input = new FileInputStream(currentPath);
			}

			if (keepResult)
			{
				input.Close();
				FilePath result = new FilePath(currentPath);
				string processedPath = System.IO.Path.Combine(result.GetParent(), fileName + ".processed");
				HashtableHelper.MoveFile(currentPath, processedPath);
				_encodedFileName = processedPath;
				input = null;
			}
			else
			{
				_processedTempPath = currentPath;
			}
			return input;
		}

		/// <summary>
		/// Streams the outgoing file after the peer accepted it, reading from the upload stream,
		/// else the upload bytes, else the file. With a signed receipt the hash covers the bytes as
		/// sent, after encoding. Each packet is 'D' followed by records, each made of a one-byte
		/// header and up to 63 data bytes, and is flushed once it reaches the exchange buffer size.
		/// Errors are rethrown with FileIoErrorCode.
		/// </summary>
		private void SendFileData()
		{
			_bytesSent = 0;
			String dateTime = GetSendingDateTime();
			NotifyFileSessionStart(TransferOutgoing, new String[] { _sendFilePath }, _virtualFileName, dateTime, _outgoingHeader.GetDestination(), _outgoingHeader.GetOriginator());

			StreamHelper input = null;

			try
			{
				if (_uploadStream != null)
					input = _uploadStream;
				else if (_uploadBytes != null)
					input = new MemoryReadStream(_uploadBytes);
				else if (_uploadStream == null && _uploadBytes == null)
					input = new FileInputStream(_sendFilePath);

				if (UseSignedReceipt() && !IsRouted())
					_outgoingHeader.InitHasher();

				_processedTempPath = "";
				input = PrepareUploadStream(input);

				string sourcePath = (_processedTempPath.Length > 0) ? _processedTempPath : _sendFilePath;

				// Position within the current credit window, cycling from 1 to the credit count.
				int creditIndex = 1;
				int read = 0;

				_bytesSent = _recordCount = 0;

				int recordSize = NumberFormatter.GetRecordBufferSize(_sfidFormat, (UseCompression() || UseFileSecurity()), _maxRecordSize);
				// When no record size applies, blocks are read 4096 bytes at a time.
				byte[] buffer = (recordSize > 0) ? new byte[recordSize] : new byte[4096];

				input = new DecodingStream(input);

				PacketBuffer packet = new PacketBuffer(true);
				packet.WriteString("D");

				// Loops until ReadBlock returns a negative value; with a record size, each block
				// is one record.
				while((read = input.ReadBlock(buffer)) >= 0)
				{
					int offset = 0;
					int bufferSize = _localSession.GetBufferSize();
					_bytesSent += read;

					while(offset < read)
					{
						// An interrupt ends the transfer early with an end-file packet carrying
						// the counts sent so far.
						if (!_sendingFile)
						{
							SendPacket(PacketEndFile);
							return;
						}

						//make sure the packet can hold 63 more. +1 for the D packet code.
						int chunk = System.Math.Min(63, read - offset);
						//make sure we still don't overrun the max packet size. +1 for D code.
						chunk = System.Math.Min(chunk, bufferSize - (packet.ContentLength() + 1));

						// Example: a 100-byte record, a 256-byte buffer and an empty 'D' packet
						// give chunks of 63 and 37. Only the 37-byte chunk ends the record, so
						// _recordCount rises once. Without a record size, the flag marks the end
						// of the block only when the decoding stream has nothing pending.
						bool endOfRecord = (recordSize != 0) && !((offset + chunk) < read);
						if (endOfRecord)
						{
							_recordCount++;
						}

						if (recordSize == 0)
						{
							endOfRecord = ((offset + chunk) >= read) && !(input is DecodingStream && ((DecodingStream)input).HasPendingData());
						}

						// Header byte layout: 128 marks end of record, 64 compression, and the low
						// six bits the length, so a 37-byte chunk that ends a record gives 165.
						packet.WriteByte(MakeRecordHeader(endOfRecord, false, chunk));

						if (UseSignedReceipt() && !IsRouted())
							_outgoingHeader.HashUpdate(StringUtil.Slice(buffer, offset, chunk));

						packet.WriteRange(buffer, offset, chunk);
						offset += chunk;

						// Full packets are sent under the lock on Component, which serialises them
						// with ApplyState's actions. The progress value leaves out the bytes of
						// the block not yet packed.
						if (packet.ContentLength() >= bufferSize)
						{
							lock (Component)
							{
								SendBuffer(packet);
							}
							int remaining = read - offset;
							NotifyFileProgress(TransferOutgoing, sourcePath, _virtualFileName, dateTime, _outgoingHeader.GetDestination(), _outgoingHeader.GetOriginator(), _bytesSent - remaining, ProcessorBase.EmptyBytes);

							if (creditIndex == GetCreditCount())
								creditIndex = 1;
							else
								creditIndex++;

							packet = new PacketBuffer(true);
							packet.WriteString("D");
						}
					}
				}

				// Send anything left over in the buffer
				if (packet.ContentLength() > 1)
				{
					SendBuffer(packet);

					NotifyFileProgress(TransferOutgoing, sourcePath, _virtualFileName, dateTime, _outgoingHeader.GetDestination(), _outgoingHeader.GetOriginator(), _bytesSent, ProcessorBase.EmptyBytes);

					if (creditIndex == GetCreditCount())
						creditIndex = 1;
					else
						creditIndex++;
				}
			}
			catch (Exception ex)
			{
				throw new EngineException(FileIoErrorCode,
					   "Error sending files specified: " + EngineException.GetMessage(ex));
			}
			finally
			{
				// Temporary processed files are removed only when the listener is set to close the
				// upload stream.
				if (input != null && _listener.GetCloseUploadStream())
				{
					try
					{
						input.Close();
						if (SafeLength(_processedTempPath) > 0)
							new FilePath(_processedTempPath).Delete();
					}
					catch (IOException)
					{
						//Not going to worry about cleaning temp files we created.
					}

					input = null;
				}

				// Placed in the finally block, so the hash is finished after a failure too.
				if (UseSignedReceipt() && !IsRouted())
					_outgoingHeader.FinishHash();
			}

			// The completion event reports the hash text with reason 0; the end-file packet
			// follows and carries the final record and byte counts.
			NotifyFileCompleted(TransferOutgoing, _sendFilePath, _virtualFileName, dateTime, _outgoingHeader.GetDestination(), _outgoingHeader.GetOriginator(), 0, "", _bytesSent, _outgoingHeader.GetHashText(), new bool[] { true });

			SendPacket(PacketEndFile);
		}

		/// <summary>
		/// The length is masked to six bits, so callers must keep chunks at 63 bytes or less.
		/// </summary>
		private byte MakeRecordHeader(bool endOfRecord, bool compressed, int length)
		{
			return (byte)(0 + (endOfRecord ? 128 : 0)
				+ (compressed ? 64 : 0) + (length & 63));
		}

		/// <summary>
		/// Sends the given reason in the same record format used for end-session packets, then
		/// resets the record.
		/// </summary>
		private void SendRefusal(int reasonCode, string reasonText)
		{
			PacketBuffer buffer = new PacketBuffer(true);
			_failure.SetReasonCode(reasonCode);
			_failure.SetReasonText(reasonText);
			_failure.WriteRecord(buffer, _protocolVersion);
			SendBuffer(buffer);
			_failure.Reset();
		}

		/// <summary>
		/// Builds a packet for the given command from current session state and sends it through
		/// SendBuffer; unlisted types send an empty body. Negative end responses need version index
		/// 2 or above, and any build or send failure is rethrown with SendPacketErrorCode.
		/// </summary>
		private void SendPacket(int packetType)
		{
			if (packetType == PacketNegativeEndResponse && _protocolVersion < 2)
				throw new EngineException(UnsupportedVersionErrorCode, "NERPs are unsupported in protocol version 1.2 and 1.3.");

			PacketBuffer buffer = new PacketBuffer(true);

			try
			{
				switch (packetType)
				{
					case PacketReady:
						buffer.WriteString("IODETTE FTP READY ");
						buffer.WriteBytes(ProcessorBase.ReadySuffix);
						buffer.WriteLengthPrefix();
						break;
					case PacketStartSession:
						_localSession.WriteHeader(buffer);
						break;
					case PacketStartFile:
						_outgoingHeader.WriteHeader(buffer, _protocolVersion);
						break;
					case PacketChangeDirection:
						buffer.WriteString("R");
						break;
					case PacketSetCredit:
						buffer.WriteString("C");
						buffer.WriteFixedString("", 2, "Reserved");
						break;
					// Positive answer: '2' and the number 0, padded to 17 digits for version 2.0
					// or 9 digits otherwise.
					case PacketStartFilePositive:
						if (_protocolVersion == ProtocolVersion20)
						{
							buffer.WriteString("2");
							buffer.WriteFixedNumber(0, 17, "");
						}
						else
						{
							buffer.WriteString("2");
							buffer.WriteFixedNumber(0, 9, "");
						}
						break;
					// Negative answer: '3', the reason code from ProcessStartFile and the Y/N flag
					// from _answerAccepted; version 2.0 adds a three-digit text length and the
					// text, for example 042 for the 42-character file-exists text.
					case PacketStartFileNegative:
						buffer.WriteString("3");
						buffer.WriteString(this._answerReasonCode);
						buffer.WriteString(this._answerAccepted ? "Y" : "N");
						if (_protocolVersion == ProtocolVersion20)
						{
							buffer.WriteFixedNumber(this._answerReasonText.Length, 3, "Answer Reason Length");
							buffer.WriteString(this._answerReasonText);
						}
						break;
					case PacketEndFileNegative:
						buffer.WriteString("5");
						buffer.WriteFixedNumber(99, 2, "");
						break;
					// '4' plus Y or N, telling the peer whether an end-to-end response will
					// follow. N also returns the peer to ready, since nothing more is owed.
					case PacketEndFilePositive:
						buffer.WriteString("4");
						buffer.WriteString(_sendEndResponse ? "Y" : "N");
						if (!_sendEndResponse)
						{
							_clientState = ClientStateReady;
						}
						break;
					// End-file: 'T', then the record count and total bytes sent, 17 and 17 digits
					// wide in version 2.0 or 9 and 12 digits before.
					case PacketEndFile:
						if (_protocolVersion == ProtocolVersion20) {
							buffer.WriteString("T");
							buffer.WriteFixedNumber(_recordCount, 17, "");
							buffer.WriteFixedNumber(_bytesSent, 17, "Total Sent");
						}
						else {
							buffer.WriteString("T");
							buffer.WriteFixedNumber(_recordCount, 9, "");
							buffer.WriteFixedNumber(_bytesSent, 12, "Total Sent");
						}
						break;
					case PacketReadyToReceive:
						buffer.WriteString("P");
						break;
					// Sends whatever the failure record holds, which is its default after the last
					// reset.
					case PacketEndSession:
						_failure.WriteRecord(buffer, _protocolVersion);
						_failure.Reset();
						break;

					// A receipt certificate is passed only when signed receipts apply.
					case PacketEndToEndResponse:
						CertificateHandle receiptCert = UseSignedReceipt() ? GetCertificate(CertKindReceipt) : null;
						_outgoingResponse.WriteEnvelopeRecord(buffer, _protocolVersion, receiptCert, Component, IsRouted());
						break;

					case PacketNegativeEndResponse:
						CertificateHandle negativeReceiptCert = UseSignedReceipt() ? GetCertificate(CertKindReceipt) : null;
						_outgoingResponse.WriteNotificationRecord(buffer, _protocolVersion, negativeReceiptCert, Component, IsRouted());
						break;

					case PacketSecurityChangeDirection:
						buffer.WriteString("J");
						break;
				}
				SendBuffer(buffer);
			}
			catch (Exception ex)
			{
				throw new EngineException(SendPacketErrorCode,
					   "Error building packet to send: " + EngineException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Stops SSL before closing when an SSL start mode is configured.
		/// </summary>
		private void EndConnection()
		{
			if (HasNotEnded())
				StopSsl();

			base.CloseConnection();
		}

		/// <summary>
		/// Parses the peer's start-session packet and adopts its version, buffer size, restart flag
		/// and credit. Its SSID and password become the local and remote identity codes that go to
		/// the accept-connection event. A credit above 999 aborts with a protocol error before it
		/// is applied.
		/// </summary>
		private void ReadStartSession()
		{
			_remoteSession.ReadHeader(_packet, 4);
			SetProtocolVersion(_remoteSession.GetProtocolVersionIndex());

			_localIdentityCode = _remoteSession.GetRemoteSsid();
			_remoteIdentityCode = _remoteSession.GetRemotePassword();
			_localSession.SetBufferSize(_remoteSession.GetBufferSize());
			_localSession.SetConfirmationFlag(_remoteSession.GetConfirmationFlag());
			if (_remoteSession.GetCredit() > MaxCreditLimit)
				throw new EngineException(ProtocolErrorCode, "OFTP protocol error.");
			SetCreditCount(_remoteSession.GetCredit());

			if (_protocolVersion == ProtocolVersion20)
				SetSecureAuthentication(_remoteSession.IsCompressionEnabled());
		}

		/// <summary>
		/// The encrypted bytes follow a two-byte length at offsets 5 and 6. Verify runs with the
		/// local certificate and, as trusted, the authentication certificate. On failure the
		/// session is refused with reason 12 and an error fired; otherwise the message output goes
		/// back after 'S'.
		/// </summary>
		private void ProcessAuthChallenge()
		{
			int length = PacketBuffer.MakeWord(_packet[5], _packet[6]);
			byte[] encrypted = StringUtil.Slice(_packet, 7, length);

			SecureMailMessage message = new SecureMailMessage(new SmimeLogger(this), new object());
			try
			{
				message.SetInputBytes(encrypted);
				message.SetSignerCertificate(GetCertificate(CertKindLocal));
				message.SetTrustedCertificate(GetCertificate(CertKindAuthentication));
				message.Config("parseInternalHeaders=false");
				message.Verify();
			}
			catch (Exception ex)
			{
				string reason = "Authentication failed: " + EngineException.GetMessage(ex);
				SendRefusal(RefuseSecurityIncompatible, reason);
				FireError(ProtocolErrorCode, reason);
				return;
			}

			//if we've got to here we're authenticated
			PacketBuffer buffer = new PacketBuffer(true);
			buffer.WriteString("S");
			buffer.WriteBytes(message.GetOutputBytes());

			SendBuffer(buffer);
		}

		/// <summary>
		/// Parses the incoming start-file header and adopts its format, record size and restart
		/// position, plus the security, compression, signed-receipt and description settings for
		/// version 2.0. It then asks the host whether to accept. A refusal, or an existing file
		/// without overwrite, is answered negatively; otherwise the transfer start is reported and
		/// a positive answer sent.
		/// </summary>
		private void ProcessStartFile()
		{
			_receivingFile = true;
			_fileReceived = false;
			_incomingHeader.ReadHeader(_packet, 4, _protocolVersion);
			_senderFileName = _incomingHeader.GetOriginator();
			_senderPath = _incomingHeader.GetDestination();
			_sfidFormat = _incomingHeader.GetFileFormatIndex();
			// Variable and unknown formats count records as they arrive, so the count starts again
			// at 0.
			if (_sfidFormat == RecordVariable
				|| _sfidFormat == RecordUnknown)
				_recordCount = 0;
			_maxRecordSize = _incomingHeader.GetMaxRecordSize();
			if (_protocolVersion == ProtocolVersion20)
			{
				_restartPosition = _incomingHeader.GetRestartPosition();
				_securityLevel = _incomingHeader.GetSecurityLevel();
				_compressFile = (_incomingHeader.GetCompressionAlgorithm() == 1);
				_signedReceipt = StringUtil.EqualsIgnoreCase(_incomingHeader.GetSignedRequest(), "Y");
				_fileDescription = _incomingHeader.GetFileDescription();
			}
			else
			{
				_restartPosition = _incomingHeader.GetRestartPosition();
			}

			// The target is the download directory joined with the expanded file name template and
			// must stay inside that directory; an empty download directory leaves the path empty
			// for the host to fill.
			_receivedPaths[0] = ((_downloadDirectory.Length > 0) ? CombineWithinDirectory(_downloadDirectory, _incomingHeader.ExpandTemplate(_fileNameTemplate)) : "");

			// Single-element arrays let the host change acceptance, target path, overwrite and
			// reason.
			bool[] accepted = {true};
			bool[] overwrite = { _overwriteFile };
			int[] reasonCodes = new int[1] { 0 };
			string[] reasonTexts = new string[1] { "" };
			RequestFileAccept(_incomingHeader.GetVirtualFileName(), _incomingHeader.FormatDate(_listener.GetVirtualFileDateFormat()), _incomingHeader.GetDestination(), _incomingHeader.GetOriginator(), accepted, _receivedPaths, overwrite, reasonCodes, reasonTexts);

			// Hashing of incoming bytes starts before any data arrives.
			if (UseSignedReceipt() && !IsRouted())
				_incomingHeader.InitHasher();

			_overwriteFile = overwrite[0];
			_answerReasonCode = "";
			if (!accepted[0])
			{
				_answerReasonCode = NumberFormatter.FormatAnswerCode(reasonCodes[0]);
				_answerReasonText = reasonTexts[0];
				if (_answerReasonText == null || _answerReasonText.Length == 0)
					_answerReasonText = NumberFormatter.GetAnswerReasonText(_answerReasonCode);
			}
			else if (_downloadStream != null)
			{
				// Data written to a download stream needs no file path.
				_receivedPaths[0] = "";
			}
			else if (!overwrite[0] && (new FilePath(_receivedPaths[0]).Exists()))
			{
				// An existing target without overwrite is refused with answer code 13, even when
				// the host accepted the file.
				_answerReasonCode = (AnswerFileExists).ToString();
				_answerReasonText = "File exists and overwrite is set to false.";
			}

			if (_answerReasonCode.Length > 0)
			{
				SendPacket(PacketStartFileNegative);
				return;
			}
			NotifyFileSessionStart(TransferIncoming, _receivedPaths, _incomingHeader.GetVirtualFileName(),
				_incomingHeader.FormatDate(_listener.GetVirtualFileDateFormat()), _incomingHeader.GetDestination(), _incomingHeader.GetOriginator());
			// The credit window starts empty for each file.
			_buffersSinceCredit = 0;

			SendPacket(PacketStartFilePositive);
		}

		/// <summary>
		/// Joins name onto directory and rejects results that resolve outside it. A separator is
		/// appended to the base so that a sibling such as /in2 is not taken as inside /in. Example:
		/// directory /in with name ../x resolves to /x, which does not start with /in/, and throws;
		/// name a.txt passes and is returned in its unresolved combined form.
		/// </summary>
		private static string CombineWithinDirectory(string directory, string name)
		{
			string combined = System.IO.Path.Combine(directory, name);
			string basePath = System.IO.Path.GetFullPath(directory);
			if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
				basePath += System.IO.Path.DirectorySeparatorChar;
			string fullPath = System.IO.Path.GetFullPath(combined);
			if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
				throw new EngineException(FileIoErrorCode, "Invalid file name: the resulting path is outside the download directory.");
			return combined;
		}

		private void ReadDataPayload()
		{
			StringUtil.GetString(_packet, 5, (_packet.Length - 5));
		}

		/// <summary>
		/// Reads the peer's refusal: a two-digit reason at offset 5, a retry flag at 7 (Y sets
		/// _restartRequested), and for version 2.0 a three-digit text length at 8 with the text
		/// from 11. Every path ends in an exception: with peer text the message is the code and
		/// that text, otherwise the table text for the code, with a fixed text for code 13.
		/// </summary>
		private void ProcessStartFileNegative()
		{
			int reasonCode = System.Int32.Parse(StringUtil.GetString(_packet, 5, 2));

			if (StringUtil.EqualsIgnoreCase(StringUtil.GetString(_packet, 7, 1), "y"))
				_restartRequested = true;

			if (_protocolVersion == ProtocolVersion20)
			{
				int textLength = System.Int32.Parse(StringUtil.GetString(_packet, 8, 3));
				if (textLength > 0)
				{
					string reasonText;
					if (textLength > 0)
						reasonText = StringUtil.GetString(_packet, 11, textLength);
					else
						reasonText = "";

					throw new EngineException(ProtocolErrorCode, reasonCode + ": " + reasonText);
				}
			}

			string message = NumberFormatter.GetStartFileReasonText(reasonCode);
			//Overwrite unspecified error message.
			if (reasonCode == AnswerFileExists)
				message = "File exists and overwrite is set to false.";
			throw new EngineException(ProtocolErrorCode, message);
		}

		/// <summary>
		/// A Y at offset 5 means the peer will send an end-to-end response, so the turn is handed
		/// to it; the listener can force this. Otherwise the peer counts as ready for the next file
		/// at once.
		/// </summary>
		private void ProcessEndFilePositive()
		{
			string changeDirection = StringUtil.GetString(_packet, 5, 1);

			bool alwaysChange = (_listener != null) && _listener.GetSendCdAfterEfpa();

			if ((changeDirection.Equals("Y")) | alwaysChange)
				SendPacket(PacketChangeDirection);
			else
				_clientState = ClientStateReady;  //if resend is not allowed be considered ready
		}

		/// <summary>
		/// Loads the peer's end-to-end response, takes its destination and originator as sender
		/// path and file name, and reports it to the host. Unless routed, and when the hash decoded
		/// from the event's array element (which the host may replace) is not empty, it is compared
		/// with the response's data and the detached signature is verified against the receipt
		/// signer certificate. Mismatches and failures are fired as errors without stopping the
		/// session.
		/// </summary>
		private void ProcessEndToEndResponse()
		{
			_incomingResponse.LoadEnvelopeRecord(_packet, 4, _protocolVersion);
			SetSenderPath(_incomingResponse.GetDestination());
			WriteSenderFileName(_incomingResponse.GetOriginator());

			string[] primaryData = {_incomingResponse.GetPrimaryDataBase64()};
			NotifyCertificateRequest(_incomingResponse.GetVirtualFileName(), _incomingResponse.ComposeKey(_listener.GetVirtualFileDateFormat()),
				   _incomingResponse.GetDestination(), _incomingResponse.GetOriginator(), _incomingResponse.GetCreator(),
				   _incomingResponse.GetReasonCode(), _incomingResponse.GetReasonText(), primaryData, _incomingResponse.GetSecondaryDataBase64(), TransferIncoming);

			byte[] expectedHash = StringUtil.DecodeBase64(primaryData[0]);

			byte[] signature = _incomingResponse.GetSecondaryData();

			if ((expectedHash.Length != 0) && !(IsRouted()))
			{
				if (!ByteBuffer.AreEqual(expectedHash, _incomingResponse.GetPrimaryData()))
				{
					FireError(InvalidAlgorithmErrorCode, "Invalid hash.");
				}

				try
				{
					SecureMailMessage verifier = new SecureMailMessage(new SmimeLogger(this), new object());
					verifier.SetApplyBase64Encoding(false);
					verifier.SetInputBytes(signature);
					verifier.SetRecipientCertificate(_receiptSignerCert);
					verifier.Config("parseInternalHeaders=false");
					verifier.VerifyDetached();
				}
				catch (Exception ex)
				{
					FireError(HashVerifyErrorCode, EngineException.GetMessage(ex));
				}
			}
		}

		/// <summary>
		/// Handles a negative response the same way as ProcessEndToEndResponse; when not routed, it
		/// also fires an error with the text for the peer's reason code.
		/// </summary>
		private void ProcessNegativeEndResponse()
		{
			_incomingResponse.LoadNotificationRecord(_packet, 4, _protocolVersion);
			SetSenderPath(_incomingResponse.GetDestination());
			WriteSenderFileName(_incomingResponse.GetOriginator());

			string[] primaryData = { _incomingResponse.GetPrimaryDataBase64() };
			NotifyCertificateRequest(_incomingResponse.GetVirtualFileName(), _incomingResponse.ComposeKey(_listener.GetVirtualFileDateFormat()),
				   _incomingResponse.GetDestination(), _incomingResponse.GetOriginator(), _incomingResponse.GetCreator(),
				   _incomingResponse.GetReasonCode(), _incomingResponse.GetReasonText(), primaryData, _incomingResponse.GetSecondaryDataBase64(), TransferIncoming);

			byte[] expectedHash = StringUtil.DecodeBase64(primaryData[0]);

			byte[] signature = _incomingResponse.GetSecondaryData();

			if ((expectedHash.Length != 0) && !(IsRouted()))
			{
				if (!ByteBuffer.AreEqual(expectedHash, _incomingResponse.GetPrimaryData()))
				{
					FireError(InvalidAlgorithmErrorCode, "Invalid hash.");
				}
				try
				{
					SecureMailMessage verifier = new SecureMailMessage(new SmimeLogger(this), new object());
					verifier.SetApplyBase64Encoding(false);
					verifier.SetInputBytes(signature);
					verifier.SetRecipientCertificate(_receiptSignerCert);
					verifier.Config("parseInternalHeaders=false");
					verifier.VerifyDetached();
				}
				catch (Exception ex)
				{
					FireError(HashVerifyErrorCode, EngineException.GetMessage(ex));
				}
			}

			if (!IsRouted())
			{
				//Format the text.
				String message = NumberFormatter.GetEndResponseReasonText(_incomingResponse.GetReasonCode());

				FireError(ProtocolErrorCode, message);
			}
		}

		/// <summary>
		/// Builds a message from the two-digit reason at offset 5 and, for version 2.0 packets
		/// longer than 10 bytes, the reason text whose three-digit length sits at offset 7.
		/// Example: reason 04 gives 'Invalid client password.', fired with PasswordErrorCode.
		/// Unknown codes fire nothing, and the pending wait is released at the end.
		/// </summary>
		private void ProcessEndSession()
		{
			int reasonCode = System.Int32.Parse(StringUtil.GetString(_packet, 5, 2));
			string message = "";

			switch (reasonCode)
			{
				case RefuseCommandNotRecognized:
					message = message + "Command not recognized.";
					break;

				case RefuseProtocolViolation:
					message = message + "Protocol violation.";
					break;

				case RefuseInvalidSsid:
					message = message + "Invalid client SSID code.";
					break;

				case RefuseInvalidPassword:
					message = message + "Invalid client password.";
					break;

				case RefuseEmergencyCloseDown:
					message = message + "Local site emergency close down.";
					break;

				case RefuseInvalidCommand:
					message = message + "Command contained invalid data.";
					break;

				case RefuseExchangeBufferError:
					message = message + "Exchange Buffer size error.";
					break;

				case RefuseResourceNotAvailable:
					message = message + "Resources not available.";
					break;

				case RefuseTimeout:
					message = message + "Timeout.";
					break;

				case RefuseCapabilitiesIncompatible:
					message = message + "Mode or capabilities incompatible.";
					break;

				case RefuseInvalidChallengeResponse:
					message = message + "Invalid challenge response.";
					break;

				case RefuseSecurityIncompatible:
					message = message + "Secure authentication requirements incompatible";
					break;

				case RefuseUnspecified:
					message = message + "Unspecified OFTP protocol error.";
					break;
			}

			if (_protocolVersion == ProtocolVersion20 && _packet.Length > 10)
			{
				int textLength = System.Int32.Parse(StringUtil.GetString(_packet, 7, 3));
				string reasonText = StringUtil.GetString(_packet, 10, textLength);

				if (reasonText.Length > 0)
					message = message + " (" + reasonText + ")";
			}

			switch (reasonCode)
			{
				case RefuseCommandNotRecognized:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseProtocolViolation:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseInvalidSsid:
					FireError(SsidErrorCode, message);
					break;

				case RefuseInvalidPassword:
					FireError(PasswordErrorCode, message);
					break;

				case RefuseEmergencyCloseDown:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseInvalidCommand:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseExchangeBufferError:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseResourceNotAvailable:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseTimeout:
					// A peer timeout is reported with the connection timeout code, so ApplyState
					// shuts the socket down if it sees it recorded.
					FireError(ConnectionTimeoutCode, message);
					break;

				case RefuseCapabilitiesIncompatible:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseInvalidChallengeResponse:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseSecurityIncompatible:
					FireError(ProtocolErrorCode, message);
					break;

				case RefuseUnspecified:
					FireError(ProtocolErrorCode, message);
					break;
			}

			_waitingTransfer = false;
		}

		private void ProcessEndFileNegative()
		{
			int reasonCode = System.Int32.Parse(StringUtil.GetString(_packet, 5, 2));
			// The reason is printed as a plain integer, so code 03 gives '[EFNA:3] ' before the
			// table text and any version 2.0 text.
			string message = "[EFNA:" + reasonCode + "] ";
			message = message + NumberFormatter.GetEndFileReasonText(reasonCode);

			if (_protocolVersion == ProtocolVersion20 && _packet.Length > 10)
			{
				int textLength = System.Int32.Parse(StringUtil.GetString(_packet, 7, 3));
				string reasonText = StringUtil.GetString(_packet, 10, textLength);

				if (reasonText.Length > 0)
					message = message + " (" + reasonText + ")";
			}
			FireError(ProtocolErrorCode, message);
			_waitingTransfer = false;
		}

		/// <summary>
		/// Only the low six bits hold the length; the end-of-record and compression flags are
		/// ignored here, so header 165 gives 37.
		/// </summary>
		private static int GetRecordLength(byte[] data)
		{
			byte header = data[0];
			return (header & 0xFF) & 63;
		}

		/// <summary>
		/// After the command byte, a data packet repeats a one-byte record header and that many
		/// data bytes until the packet ends; each record is hashed and written. Once the number of
		/// data packets since the last credit reaches the credit count, a credit packet ('C' and
		/// two reserved characters) is sent. For example, a credit of 5 sends one after every fifth
		/// data packet.
		/// </summary>
		private void ProcessData()
		{
			// Data arriving after the transfer was interrupted closes out the file instead of
			// being written.
			if (!_receivingFile)
			{
				if (!_fileReceived)
					FinishReceivedFile();
				return;
			}

			// Nothing is open yet and overwrite is off, so an existing target stops the write
			// before the file is created.
			if (_outputStream == null && _downloadStream == null && _outputStream == null && !_overwriteFile && _receivedPaths[0].Length > 0 && (new FilePath(_receivedPaths[0]).Exists()))
				throw new EngineException(LocalFileExistsErrorCode, "Local file exists and overwrite is set to false.");

			_buffersSinceCredit++;

			int position = 5;

			while (position < _packet.Length)
			{
				if (!_receivingFile)
				{
					if (!_fileReceived)
						FinishReceivedFile();
					return;
				}

				int recordLength = GetRecordLength(StringUtil.Slice(_packet, position, 1));
				position++;
				if (UseSignedReceipt() && !IsRouted())
					_incomingHeader.HashUpdate(StringUtil.Slice(_packet, position, recordLength));
				WriteReceivedData(_packet, position, recordLength);
				position += recordLength;

				// Records are counted only for variable or unknown formats without security or
				// compression.
				if (!UseFileSecurity() && !UseCompression())
				{
					if (_sfidFormat == RecordVariable
						|| _sfidFormat == RecordUnknown)
						_recordCount++;
				}
			}

			if (UseSimpleTransferEvents())
			{
				NotifyFileProgress(TransferIncoming, _receivedPaths[0], _incomingHeader.GetVirtualFileName(),
					   _incomingHeader.FormatDate(_listener.GetVirtualFileDateFormat()), _incomingHeader.GetDestination(), _incomingHeader.GetOriginator(), _bytesReceived, ProcessorBase.EmptyBytes);
			}

			if (_buffersSinceCredit >= GetCreditCount())
			{
				try
				{
					PacketBuffer buffer = new PacketBuffer(true);
					buffer.WriteString("C");
					buffer.WriteFixedString("", 2, "Reserved");
					SendBuffer(buffer);

					_buffersSinceCredit = 0;
				}
				catch (Exception ex)
				{
					throw new EngineException(SendPacketErrorCode,
						   "Error sending packet: " + EngineException.GetMessage(ex));
				}
			}
		}

		/// <summary>
		/// Finishes the hash, closes the file or download stream, and decodes a temporary encoded
		/// file into the target. It then fires the completion event, whose sendResponse element
		/// decides whether an end-to-end response follows, and reports a saved file index when the
		/// header's destination is the session's remote SSID. Finally it sets _fileReceived and
		/// releases the receive wait.
		/// </summary>
		private void FinishReceivedFile()
		{
			// we need to close the stream and verify the signature/etc.
			if (UseSignedReceipt() && !IsRouted())
				_incomingHeader.FinishHash();
			bool[] sendResponse;

			try
			{
				if (_outputStream != null)
					_outputStream.Close();
				else if (_downloadStream != null && CloseDownloadStream)
					_downloadStream.Close();
				_outputStream = null;

				if (_tempReceivePath.Length > 0)
					DecodeReceivedFile(_receivedPaths[0], _tempReceivePath);
			}
			catch (Exception ex)
			{
				FireError(FileIoErrorCode, "Error closing file: " + EngineException.GetMessage(ex));
				throw new EngineException(FileIoErrorCode, "Error closing file: " + EngineException.GetMessage(ex));
			}

			_sendEndResponse = true;
			sendResponse = new bool[] { _sendEndResponse };

			NotifyFileCompleted(TransferIncoming, _receivedPaths[0], _incomingHeader.GetVirtualFileName(),
				_incomingHeader.FormatDate(_listener.GetVirtualFileDateFormat()), _incomingHeader.GetDestination(), _incomingHeader.GetOriginator(),
				_outgoingResponse.GetReasonCode(), _outgoingResponse.GetReasonText(), _bytesReceived, _incomingHeader.GetHashText(), sendResponse);

			_sendEndResponse = sendResponse[0];

			if (_incomingHeader.HasFileIndex() && _incomingHeader.GetDestination().Equals(_localSession.GetRemoteSsid()))
				NotifyFileSaved(_receivedPaths[0], _incomingHeader.GetFileIndex());

			_fileReceived = true;
			_waitingTransfer = false;

			HashtableHelper.ProcessPending(Component);
		}

		/// <summary>
		/// Undoes outgoing processing in reverse: decrypt, decompress, verify. Each stage writes a
		/// new temporary file in the temp directory, deletes its source on success and passes the
		/// new file on, and a failed stage's file is deleted in its finally block. The first
		/// failure records its reason on the outgoing response, fires an error and skips later
		/// stages. The result is moved to targetPath, or deleted on failure when the listener asks;
		/// other errors are fired and rethrown with FileIoErrorCode.
		/// </summary>
		private string DecodeReceivedFile(string targetPath, string sourcePath)
		{
			FileInputStream input = null;
			FileOutputStream output = null;
			bool failed = false;
			string decryptedPath = "";
			string decompressedPath = "";
			string verifiedPath = "";
			try
			{
				if (UseEncryption())
				{
					try
					{
						decryptedPath = NumberFormatter.CreateTempFileName(_tempDirectory, targetPath + ".decrypted", Component);
						SecureMailMessage decryptor = new SecureMailMessage(new SmimeLogger(this), new object());
						decryptor.SetSignerCertificate(GetCertificate(CertKindDecryption));
						decryptor.SetTrustedCertificate(GetCertificate(CertKindAuthentication));
						decryptor.Config("parseInternalHeaders=false");
						decryptor.SetInputFileName(sourcePath);
						decryptor.SetOutputFileName(decryptedPath);
						// Decryption runs through Verify, with the decryption certificate and, as
						// trusted, the authentication certificate.
						decryptor.Verify();

						//sourcePath is not needed at this point, let's delete it ASAP
						//to preserve disk space.
						new FilePath(sourcePath).Delete();
						sourcePath = decryptedPath;
					}
					catch (Exception ex)
					{
						// SetReasonCodeIfUnset keeps an earlier reason, so the first failure is
						// the one the end response carries.
						_outgoingResponse.SetReasonCodeIfUnset(ReasonDecryptFailed);
						_outgoingResponse.SetReasonTextIfEmpty(NumberFormatter.GetEndResponseReasonText(ReasonDecryptFailed));
						FireError(ProtocolErrorCode, (ReasonDecryptFailed + ":" + NumberFormatter.GetEndResponseReasonText(ReasonDecryptFailed) + " (" + EngineException.GetMessage(ex) + ")"));
						failed = true;
					}
					finally
					{
						if (!sourcePath.Equals(decryptedPath))
							NumberFormatter.DeleteFile(decryptedPath);
					}
				}

				if (!failed && UseCompression())
				{
					try
					{
						decompressedPath = NumberFormatter.CreateTempFileName(_tempDirectory, targetPath + ".decompressed", Component);
						input = new FileInputStream(sourcePath);
						output = new FileOutputStream(decompressedPath);
						// Compressed data is decoded by feeding it to the decoder as a
						// compressed-data MIME body, with decryption and signature checks turned
						// off.
						SmimeDecoder decoder = new SmimeDecoder((IBasicEvents)null, Component, (StreamHelper) output);
						decoder.ApplySettings(GetSettings());
						decoder.SetDecryptionEnabled(false);
						decoder.SetSignatureDetected(false);
						decoder.SetCheckNextStage(false);
						decoder.ProcessMessage("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", input);

						input.Close();
						input = null;
						output.Close();
						output = null;

						//sourcePath is not needed at this point, let's delete it ASAP
						//to preserve disk space.
						new FilePath(sourcePath).Delete();
						sourcePath = decompressedPath;
					}
					catch (Exception ex)
					{
						_outgoingResponse.SetReasonCodeIfUnset(ReasonUncompressFailed);
						_outgoingResponse.SetReasonTextIfEmpty(NumberFormatter.GetEndResponseReasonText(ReasonUncompressFailed));
						FireError(ProtocolErrorCode, (ReasonUncompressFailed + ":" + NumberFormatter.GetEndResponseReasonText(ReasonUncompressFailed) + " (" + EngineException.GetMessage(ex) + ")"));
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
						if (!sourcePath.Equals(decompressedPath))
							NumberFormatter.DeleteFile(decompressedPath);
					}
				}

				if (!failed && UseSigning())
				{
					//we need to close the stream and verify the signature/etc.
					try
					{
						verifiedPath = NumberFormatter.CreateTempFileName(_tempDirectory, targetPath + ".verified", Component);
						input = new FileInputStream(sourcePath);
						output = new FileOutputStream(verifiedPath);
						SecureMailMessage verifier = new SecureMailMessage(new SmimeLogger(this), new object());

						if(_partnerSignerCert != null)
							verifier.GetExtraCertificates().Add(_partnerSignerCert);

						if(_signerCert != null)
							verifier.GetExtraCertificates().Add(_signerCert);

						verifier.SetInputStream(input);
						verifier.SetOutputStream(output);
						verifier.Config("parseInternalHeaders=false");
						verifier.VerifyDetached();

						input.Close();
						input = null;
						output.Close();
						output = null;

						//sourcePath is not needed at this point, let's delete it ASAP
						//to preserve disk space.
						new FilePath(sourcePath).Delete();
						sourcePath = verifiedPath;
					}
					catch (Exception ex)
					{
						_outgoingResponse.SetReasonCodeIfUnset(ReasonVerifyFailed);
						_outgoingResponse.SetReasonTextIfEmpty(NumberFormatter.GetEndResponseReasonText(ReasonVerifyFailed));
						FireError(ProtocolErrorCode,
							ReasonVerifyFailed + ":" + NumberFormatter.GetEndResponseReasonText(ReasonVerifyFailed) +
							" (" + EngineException.GetMessage(ex) + ")");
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
						if (!sourcePath.Equals(verifiedPath))
							NumberFormatter.DeleteFile(verifiedPath);
					}
				}

				// Only processed files went through a temporary file; plain ones were written
				// straight to the target.
				if (UseFileSecurity() || UseCompression())
				{
					if (failed)
					{
						if (_listener.GetDeleteOnError())
							new FilePath(sourcePath).Delete(); //Delete the output file since there occurs an error.
					}
					else
					{
						//Overwrite is not checked until this point.
						if (_overwriteFile)
							new FilePath(targetPath).Delete();

						if (!HashtableHelper.MoveFile(sourcePath, targetPath))
						{
							FireError(FileIoErrorCode, "Error processing file: Failed to move the result file from '" + sourcePath + "' to '" + targetPath + "'.");
							throw new EngineException(FileIoErrorCode,
								   "Error processing file: Failed to move the result file from '" + sourcePath + "' to '" + targetPath + "'.");
						}
					}
				}
			}
			catch (Exception ex)
			{
				FireError(FileIoErrorCode, "Error processing file: " + EngineException.GetMessage(ex));
				throw new EngineException(FileIoErrorCode,
					   "Error processing file: " + EngineException.GetMessage(ex));
			}
			return targetPath;
		}

		/// <summary>
		/// Writes one record's bytes and opens the output on the first call. With a download
		/// stream, data goes through a decoder that decrypts, decompresses and checks signatures as
		/// it streams, unless the file is routed. Otherwise a file is opened: a temporary .tmp path
		/// when the file needs decoding later and is not routed, else the target path. Progress is
		/// reported per record, with its bytes, unless simplified events are on.
		/// </summary>
		private void WriteReceivedData(byte[] data, int offset, int count)
		{
			try
			{
				if (_outputStream == null && _downloadStream != null)
				{
					SmimeDecoder decoder = new SmimeDecoder((IBasicEvents)new SmimeLogger(this), Component, _downloadStream);
					decoder.ApplySettings(GetSettings());
					decoder.SetDecryptionEnabled(!IsRouted() && UseEncryption());
					decoder.SetCompressWithoutHeaders(!IsRouted() && UseCompression());
					decoder.SetSignatureDetected(!IsRouted() && UseSigning());
					decoder.SetRecipientCertificate(GetCertificate(CertKindDecryption));
					decoder.SetRolloverCertificate(GetCertificate(CertKindAuthentication));
					if(_partnerSignerCert != null)
						decoder.AddCertificate(_partnerSignerCert);
					if(_signerCert != null)
						decoder.AddCertificate(_signerCert);
					decoder.SetCheckNextStage(false);
					_outputStream = new ChunkedStreamWriter(decoder, CloseDownloadStream);
				}

				if (_outputStream == null && _receivedPaths[0].Length > 0)
				{
					// _bytesReceived restarts only when a file output is opened.
					_bytesReceived = 0;
					string path = _receivedPaths[0];
					if (UseFileSecurity() || (UseCompression()))
					{
						if (!IsRouted())
						{
							path = NumberFormatter.CreateTempFileName(_tempDirectory, path + ".tmp", Component);
							_tempReceivePath = path;
						}
						else
							_tempReceivePath = "";
					}
					else
					{
						_tempReceivePath = "";
					}

					_outputStream = new FileOutputStream(path);
				}

				_bytesReceived += count;

				string reportedPath = (_tempReceivePath.Length > 0) ? _tempReceivePath : _receivedPaths[0];

				if(!UseSimpleTransferEvents())
					NotifyFileProgress(TransferIncoming, reportedPath, _incomingHeader.GetVirtualFileName(),
						_incomingHeader.FormatDate(_listener.GetVirtualFileDateFormat()), _incomingHeader.GetDestination(),
						_incomingHeader.GetOriginator(), _bytesReceived, StringUtil.Slice(data, offset, count));

				if (_outputStream != null)
					_outputStream.Write(data, offset, count);
			}
			catch (Exception ex)
			{
				FireError(FileIoErrorCode,
					   "Error writing data to file: " + EngineException.GetMessage(ex));
				throw new EngineException(FileIoErrorCode,
					   "Error writing data to file: " + EngineException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Rebuilds packets from the base's reads. In the header phase it collects 4 bytes and
		/// reads the length from bytes 1 to 3; a length of 4 means an empty packet, while anything
		/// larger allocates the packet, copies the header in and asks for the rest. For example,
		/// length 10 asks for 6 more bytes, written from offset 4.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool endOfData)
		{
			try
			{
				switch (_readPhase)
				{
					case ReadHeaderPhase:
						ArrayCopyHelper.Copy(data, 0, _header, _headerOffset, data.Length);
						_headerOffset += data.Length;

						if (_headerOffset < _header.Length)
						{
							ExpectBytes(_header.Length - _headerOffset);
						}
						else
						{
							int packetLength = StringUtil.ReadInt(_header, 1, 3);
							if (packetLength - _headerOffset == 0)
							{
								ExpectBytes(4);
								_headerOffset = 0;
							}
							else
							{
								_packet = new byte[packetLength];

								//Need to copy the first chunk of data to the data buffer
								ArrayCopyHelper.Copy(_header, 0, _packet, 0, _header.Length);

								ExpectBytes(packetLength - _headerOffset);

								_packetOffset = 4;
								_readPhase = ReadBodyPhase;
							}
						}
						break;

					case ReadBodyPhase:
						ArrayCopyHelper.Copy(data, 0, _packet, _packetOffset, data.Length);

						_packetOffset += data.Length;

						if (_packetOffset < _packet.Length)
						{
							ExpectBytes(_packet.Length - _packetOffset);
						}
						else
						{
							// Tracking before dispatch lets TrackPacket update client state and
							// speaker turn before the handlers read them.
							TrackPacket(TransferIncoming, _packet);

							// Reset before dispatch, so the next header is expected even if the
							// handler throws.
							ExpectBytes(4);
							_readPhase = ReadHeaderPhase;
							_headerOffset = 0;

							ProcessPacket();
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// Any failure is recorded and answered with an unspecified-reason refusal; a
				// failure to send that refusal is ignored, and pending work still runs.
				HandleError(ex is EngineException ? (EngineException)ex : new EngineException(ex));

				string reason = ex.Message;
				try
				{
					SendRefusal(RefuseUnspecified, reason);
				}
				catch (Exception)
				{
				}
			}

			HashtableHelper.ProcessPending(Component);

			base.OnDataReceived(data, endOfData);
		}

		/// <summary>
		/// The output is closed and a partly received temporary file deleted before the base is
		/// told; close failures are fired and rethrown.
		/// </summary>
		public override void OnDisconnected(int code, string description)
		{
			try
			{
				if (_outputStream != null)
					_outputStream.Close();
				else if(_downloadStream != null && CloseDownloadStream)
					_downloadStream.Close();
				_outputStream = null;

				if (_tempReceivePath.Length > 0)
					new FilePath(_tempReceivePath).Delete();
			}
			catch (Exception ex)
			{
				FireError(FileIoErrorCode, "Error closing file: " + EngineException.GetMessage(ex));
				throw new EngineException(FileIoErrorCode, "Error closing file: " + EngineException.GetMessage(ex));
			}

			base.OnDisconnected(code, description);
		}

		/// <summary>
		/// Runs for every packet sent or received. It sets _clientState from the command byte and
		/// fires errors for refused files, failed end files and incoming negative responses. It
		/// passes the packet to the trail event after optional masking and log compaction, and last
		/// flips the speaker turn on change-direction packets. A sent start-session moves the peer
		/// to ready; a received one does not.
		/// </summary>
		private void TrackPacket(int direction, byte[] data)
		{
			int packetType = data[4];
			bool incoming = (direction == TransferIncoming);

			switch (packetType)
			{
				case PacketReadyMessage:
					_clientState = ClientStateConnected;
					break;

				case PacketStartSession:
					if (!incoming)
						_clientState = ClientStateReady;
					break;

				case PacketStartFile:
					_clientState = ClientStateFileStarting;
					break;

				case PacketStartFilePositive:
					_clientState = ClientStateTransferring;
					break;

				case PacketStartFileNegative:
					_clientState = ClientStateFileRefused;
					FireError(NotReadyErrorCode, "File was not accepted by the destination.");
					break;

				case PacketEndFile:
					_clientState = ClientStateFileEnded;
					break;

				case PacketEndFilePositive:
					_clientState = ClientStateFileAnswered;
					break;

				case PacketEndFileNegative:
					_clientState = ClientStateFileAnswered;
					FireError(NotReadyErrorCode, "File was not successfully received by the destination.");
					break;

				case PacketEndSession:
					_clientState = ClientStateSessionEnded;
					break;

				case PacketEndToEndResponse:
					_clientState = ClientStateResponded;
					break;

				case PacketNegativeEndResponse:
					_clientState = ClientStateResponded;
					if (incoming)
						FireError(NotReadyErrorCode, "The file was not processed successfully by the destination.");
					break;

				default:
					break;
			}

			// Masking and compaction change only the data given to the trail event.
			if (_listener.GetMaskSsidPassword() && packetType == PacketStartSession)
				data = OftpClientSession.ApplyTrailer(data);

			if (_listener != null && _listener.GetFriendlyLogFormat())
				data = OftpClientSession.CompressPayload(data);

			NotifyPacket(direction, data, packetType, NumberFormatter.GetPacketName(packetType));

			if (packetType == PacketChangeDirection)
				SwitchSpeaker();
		}

		/// <summary>
		/// A new connection expects a 4-byte header and opens with the ready message.
		/// </summary>
		public override void OnConnected()
		{
			ExpectBytes(4);
			SendPacket(PacketReady);
		}

		/// <summary>
		/// The Notify and Request methods below forward to the listener's events with this
		/// connection's id. They are virtual, so a subclass can intercept them, and their array
		/// parameters carry the host's answers back.
		/// </summary>
		public virtual void NotifyHostState()
		{
			_listener.RaiseReadyToSend(ConnectionId);
		}

		public virtual void RequestConfirmation(string localCode, string remoteCode, int version, int[] versions, bool[] accepted, int[] reasonCodes, string[] reasonTexts)
		{
			_listener.RaiseAcceptConnection(ConnectionId, localCode, remoteCode, version, versions, accepted, reasonCodes, reasonTexts);
		}

		/// <summary>
		/// The paths array passed here is _receivedPaths itself, so a path the host sets becomes
		/// the target.
		/// </summary>
		public virtual void RequestFileAccept(string virtualFileName, string dateTime, string destination, string originator, bool[] accepted, string[] paths, bool[] overwrite, int[] reasonCodes, string[] reasonTexts)
		{
			_listener.RaiseAcceptFile(ConnectionId, virtualFileName, dateTime, destination, originator, accepted, paths, overwrite, reasonCodes, reasonTexts);
		}

		public void NotifyPacket(int direction, byte[] data, int packetType, string packetName)
		{
			_listener.RaisePiTrail(ConnectionId, direction, data, packetType, packetName);
		}

		public virtual void NotifyFileSessionStart(int direction, string[] paths, string virtualFileName, string dateTime, string destination, string originator)
		{
			_listener.RaiseStartTransfer(ConnectionId, direction, paths, virtualFileName, dateTime, destination, originator);
		}

		public virtual void NotifyFileProgress(int direction, string path, string virtualFileName, string dateTime, string destination, string originator, long bytesTransferred, byte[] data)
		{
			_listener.RaiseTransfer(ConnectionId, direction, path, virtualFileName, dateTime, destination, originator, bytesTransferred, data);
		}

		/// <summary>
		/// The sendResponse element, initially true for received files, is read back by
		/// FinishReceivedFile.
		/// </summary>
		public virtual void NotifyFileCompleted(int direction, string path, string virtualFileName, string dateTime, string destination, string originator, int reasonCode, string reasonText, long bytesTransferred, string hash, bool[] sendResponse)
		{
			_listener.RaiseEndTransfer(ConnectionId, direction, path, virtualFileName, dateTime, destination, originator, reasonCode, reasonText, bytesTransferred, hash, sendResponse);
		}

		public virtual void NotifyCertificateRequest(string virtualFileName, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string[] primaryData, string secondaryData, int direction)
		{
			_listener.RaiseEndResponse(ConnectionId, virtualFileName, dateTime, destination, originator, creator, reasonCode, reasonText, primaryData, secondaryData, direction);
		}

		public virtual void NotifyFileSaved(string path, int fileIndex)
		{
			_listener.RaiseCertificateReceived(ConnectionId, path, fileIndex);
		}
	}
}
