/*
 * Runs a listener that configures and drives OftpSession connections. It keeps listener-wide
 * defaults (server identifiers, temp path, flags, receipt hash algorithm, received file name
 * format) and copies them into each session in CreateSession. Commands such as sending a file,
 * changing direction, terminating or sending a request are passed to the OftpSession obtained from
 * _jK for a connection id. Named settings arrive at ProcessSetting, which reads or writes either a
 * listener field or, for a given connection, a per-session value, and hands anything else to the
 * base class. Certificates sit in slots picked by _certificateType and are checked against the
 * list ImportTrustedCertificates fills. Session events leave through the Raise methods to the
 * owner when it implements IConnectionEvents2.
 */
using System.Collections;
using System;
using System.Net.Sockets;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
namespace Ibe200.Database
{
    internal class OftpListener : SessionBase
    {
        /// <summary>
        /// Set only when the owner passed to the constructor implements IConnectionEvents2. While
        /// it is null, every Raise method returns without doing anything.
        /// </summary>
        private IConnectionEvents2 _events = null;

        private string _serverSfid = "";
        private string _serverSsid = "";
        private string _serverPassword = "";
        private string _tempPath = "";
        /// <summary>
        /// Source passed to ImportTrustedCertificates; the TrustedCertsData setting can replace it.
        /// </summary>
        private string _trustedCertsData = @"http://www.odette.org/TSL/TSL_OFTP2.XML";
        private bool _friendlyLogFormat = true;
        private bool _deleteOnError = true;
        /// <summary>
        /// When true, ValidateCertificate throws EngineException 690 for a certificate that fails
        /// the trust check. When false, the failure goes to _NNA and the call returns normally.
        /// </summary>
        private bool _failOnUntrustedCert = true;
        private bool _signNerpCreator = true;
        private bool _fireEndResponseOnSend = true;
        private bool _disconnectAfterEndSession = true;
        private bool _allowRouting = true;
        private bool _simplifyTransferEvent = false;
        private bool _sendCdAfterEfpa = false;
        private string _virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";
        /// <summary>
        /// Listener-wide default that CreateSession copies into each new session; the
        /// DefaultReceiptHashAlgorithm setting accepts only 0, 1 or 2.
        /// </summary>
        private int _defaultReceiptHashAlgorithm = 0;
        /// <summary>
        /// Selects which slot GetCurrentCertificate reads and SetCurrentCertificate writes.
        /// </summary>
        private int _certificateType = 0;
        /// <summary>
        /// Store type that ConfigureEncryptedFile passes to
        /// TrustServiceStatusList.ExportCertificate, together with _exchangeCertSubject.
        /// </summary>
        private int _exchangeCertStoreType = 8;
        private string _exchangeCertSubject = "*";
        private int _recipientCertificateType = 0;
        private int _followRedirects = 0;
        /// <summary>
        /// Default template that CreateSession copies into each new session; changing it on the
        /// listener leaves existing sessions as they are.
        /// </summary>
        private string _receivedFileNameFormat = "%VirtualFileName%";
        private int _secureAuthentication = 2;
        /// <summary>
        /// Trusted certificate list filled by ImportTrustedCertificates and checked by
        /// ValidateCertificate. GetSettings returns this same instance, so changes made through it
        /// affect later validation.
        /// </summary>
        private Core.ObjectList _trustedCertificates = new Core.ObjectList();

        // CERTS
        private CertificateHandle _certificateSlot2 = null;
        /// <summary>
        /// Slot 10 is written only when _certificateType is 10, and a SetCurrentCertificate call
        /// under type 0 clears it.
        /// </summary>
        private CertificateHandle _certificateSlot10 = null;
        private CertificateHandle _certificateSlot4 = null;
        private CertificateHandle _certificateSlot3 = null;
        private CertificateHandle _certificateSlot1 = null;

        /// <summary>
        /// The owner becomes the event sink only if it implements IConnectionEvents2.
        /// ApplyDefaultTimeouts runs at the end of construction, after the base constructor.
        /// </summary>
        public OftpListener(object owner, object context) : base(owner, context)
        {
            if (owner is IConnectionEvents2)
            {
                _events = (IConnectionEvents2)owner;
            }
            ApplyDefaultTimeouts();
        }

        /// <summary>
        /// Calls _b6C and _vDb with fixed values. It is an override and also runs from this class's
        /// constructor.
        /// </summary>
        public override void ApplyDefaultTimeouts()
        {
            _b6C(60);
            _vDb(3305);
        }

        /// <summary>
        /// Returns the slot chosen by _certificateType. Types 0 and 1 both read slot 1, and a type
        /// with no slot, such as 5, gives null.
        /// </summary>
        public CertificateHandle GetCurrentCertificate() {
            return GetCertificateBySlot(_certificateType);
        }

        public CertificateHandle GetCertificateBySlot(int slot) {
            switch (slot) {
                case 0:
                case 1:
                    return _certificateSlot1;
                case 2:
                    return _certificateSlot2;
                case 3:
                    return _certificateSlot3;
                case 4:
                    return _certificateSlot4;
                case 10:
                    return _certificateSlot10;
            }
            return null;
        }

        /// <summary>
        /// Validation runs before anything is stored, so when _failOnUntrustedCert is true an
        /// untrusted certificate throws and all slots stay as they were. Type 0 writes the
        /// certificate into slots 1 to 4 and clears slot 10. Types 1, 2, 3, 4 and 10 replace only
        /// their own slot, and any other type stores nothing. For example, under type 0, setting C
        /// makes GetCertificateBySlot(3) return C and GetCertificateBySlot(10) return null.
        /// </summary>
        public void SetCurrentCertificate(CertificateHandle certificate) {
            ValidateCertificate(certificate);
            switch (_certificateType) {
                case 0:
                    _certificateSlot1 = _certificateSlot2 = _certificateSlot3 = _certificateSlot4 = certificate;
                    _certificateSlot10 = null;
                    break;
                case 1:
                    _certificateSlot1 = certificate;
                    break;
                case 2:
                    _certificateSlot2 = certificate;
                    break;
                case 3:
                    _certificateSlot3 = certificate;
                    break;
                case 4:
                    _certificateSlot4 = certificate;
                    break;
                case 10:
                    _certificateSlot10 = certificate;
                    break;
            }
        }

        public string GetServerSfid() {
            return _serverSfid;
        }

        public void SetServerSfid(string value) {
            _serverSfid = value;
        }

        public string GetServerSsid() {
            return _serverSsid;
        }

        public void SetServerSsid(string value) {
            _serverSsid = value;
        }

        public string GetServerPassword() {
            return _serverPassword;
        }

        public void SetServerPassword(string value) {
            _serverPassword = value;
        }

        public bool IsIdle() {
            return (_LFb() != 3);
        }

        /// <summary>
        /// Returns the trusted certificate list itself, not a copy, so callers share it with
        /// ValidateCertificate and ImportTrustedCertificates.
        /// </summary>
        public Core.ObjectList GetSettings()
        {
            return _trustedCertificates;
        }

        /// <summary>
        /// Maps true to 1 and false to 3 before passing the value to _5WA; 3 is the same value
        /// IsIdle compares _LFb() against.
        /// </summary>
        public void SetConnectionEnabled(bool value) {
            _5WA(value ? 1 : 3);
        }

        public int GetCertificateType() {
            return _certificateType;
        }

        public string GetVirtualFileDateFormat() {
            return _virtualFileDateFormat;
        }

        public string GetReceivedFileNameFormat() {
            return _receivedFileNameFormat;
        }

        public void SetCertificateType(int value) {
            _certificateType = value;
        }

        public int GetRecipientCertificateType() {
            return _recipientCertificateType;
        }

        public void SetRecipientCertificateType(int value) {
            _recipientCertificateType = value;
        }

        public bool GetSignNerpCreator() {
            return _signNerpCreator;
        }

        public bool GetFireEndResponseOnSend() {
            return _fireEndResponseOnSend;
        }

        public bool GetDisconnectAfterEndSession() {
            return _disconnectAfterEndSession;
        }

        public bool GetAllowRouting() {
            return _allowRouting;
        }

        public bool GetSimplifyTransferEvent() {
            return _simplifyTransferEvent;
        }

        public bool GetSendCdAfterEfpa() {
            return _sendCdAfterEfpa;
        }

        /// <summary>
        /// Stores the flag for sessions that CreateSession makes later. It also passes each key of
        /// _BzD through _jK and calls SetOutgoingRequest on the resulting OftpSession, so sessions
        /// reached that way get the new value at once.
        /// </summary>
        public void SetSignNerpCreator(bool value) {
            _signNerpCreator = value;
            IEnumerator me = HashtableHelper._rTB(_BzD);
            while (me.MoveNext()) {
                object connectionKey = me.Current;
                ((OftpSession)_jK(connectionKey)).SetOutgoingRequest(value);
            }
        }

        public bool GetFriendlyLogFormat() {
            return _friendlyLogFormat;
        }

        public bool GetDeleteOnError() {
            return _deleteOnError;
        }

        /// <summary>
        /// Casts the result of _jK(connectionId) to OftpSession and asks it to send fileName to
        /// destination with the given record format string.
        /// </summary>
        public void ConfigureConnection(string connectionId, string destination, string fileName, string recordFormat) {
            ((OftpSession)_jK(connectionId)).SendFile(destination, fileName, recordFormat);
        }

        /// <summary>
        /// Does nothing when _jK gives null for the id, so an unknown connection raises no error
        /// here. A read of the ChangeDirection setting also reaches this method.
        /// </summary>
        public void InvokeChangeDirection(string connectionId) {
            OftpSession session = (OftpSession)_jK(connectionId);
            if (session != null) {
                session.SendReadyToSend();
            }
        }

        /// <summary>
        /// ExportCertificate returns the path that is then sent, so the caller's fileName is
        /// replaced before ConfigureConnection runs. The integer record format is first turned into
        /// a string by NumberFormatter._AKD.
        /// </summary>
        public void ConfigureEncryptedFile(string connectionId, string destination, string fileName, int recordFormat) {
            bool exported = false;
            try {
                fileName = TrustServiceStatusList.ExportCertificate(fileName, _exchangeCertStoreType, _exchangeCertSubject, _tempPath, _Pd);
                exported = true;
                ConfigureConnection(connectionId, destination, fileName, NumberFormatter._AKD(recordFormat));
            } finally {
                // The flag is set only after export succeeds. So _Ntb runs on the exported path
                // even when the send throws, but never on the caller's original path if the export
                // itself fails.
                if (exported) {
                    new Core.FilePath(fileName)._Ntb();
                }
            }
        }

        public void CompleteConnection(string connectionId) {
            ((OftpSession)_jK(connectionId)).SendTerminate();
        }

        public void ConfigureFileTransfer(string connectionId, string virtualFileName, string virtualFileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string fileHash, string signature) {
            ((OftpSession)_jK(connectionId)).BeginSendRequest(virtualFileName, virtualFileDate, destination, originator, creator, reasonCode, reasonText, fileHash, signature);
        }

        /// <summary>
        /// Fills _trustedCertificates from _trustedCertsData, honoring _followRedirects.
        /// ValidateCertificate and the CheckCertTrusted setting check against the list this fills.
        /// </summary>
        public void ImportTrustedCertificates() {
            TrustServiceStatusList.ImportTrustedCertificates(_trustedCertsData, _trustedCertificates, _AUc(), _followRedirects);
        }

        /// <summary>
        /// Any exception from the trust check becomes a message through EngineException._jNc and is
        /// reported under code 690. It is thrown as a new EngineException when _failOnUntrustedCert
        /// is true, and otherwise passed to _NNA so the caller goes on.
        /// </summary>
        public void ValidateCertificate(CertificateHandle certificate) {
            try {
                TrustServiceStatusList.ValidateCertificate(certificate, _trustedCertificates);
            } catch (Exception ex) {
                string message = EngineException._jNc(ex);
                if (_failOnUntrustedCert) {
                    throw new EngineException(690, message);
                } else {
                    _NNA(690, message);
                }
            }
        }

        public override void SetListening(bool value) {
            // Only turning listening on is guarded. It throws EngineException 672 when the server
            // SSID is empty or only whitespace, so "  " trims to length 0 and fails. Turning it
            // off always reaches the base.
            if (value && GetServerSsid().Trim().Length == 0) {
                throw new EngineException(672, "ServerSSID must be set before Listening is set to true.");
            }
            base.SetListening(value);
        }

        /// <summary>
        /// Handles one named setting. For most names, a true setting._ahB() returns the current
        /// value as a string and a false one stores the converted value. Names handled in only one
        /// mode send the other mode on to base.ProcessSetting. Per-session names act on the
        /// OftpSession from _jK(setting._EPb()); if that is null, most branches change nothing and
        /// return "". Booleans are reported as "True" or "False".
        /// </summary>
        protected internal override string ProcessSetting(ConfigItem setting) {
            if (setting._Kxc("TempPath")) {
                // When StringUtil._DRA accepts setting._EPb(), TempPath is listener-wide: the new
                // value is stored and then pushed to the sessions in _KcB() by
                // UpdateSessionTempPaths. Otherwise only the named session's directory is read or
                // set.
                if (StringUtil._DRA(setting._EPb())) {
                    if (setting._ahB()) {
                        return _tempPath;
                    }
                    _tempPath = setting._nGB();
                    UpdateSessionTempPaths();
                }
                else {
                    OftpSession session = (OftpSession)_jK(setting._EPb());
                    if (setting._ahB()) {
                        return session.GetTempDirectory();
                    }
                    session.SetTempDirectory(setting._nGB());
                }
            } else if (setting._Kxc("TrustedCertsData")) {
                if (setting._ahB()) {
                    return _trustedCertsData;
                }
                _trustedCertsData = setting._nGB();
            } else if (setting._Kxc("FriendlyLogFormat")) {
                if (setting._ahB()) {
                    if (!_friendlyLogFormat) {
                        return "False";
                    }
                    return "True";
                }
                _friendlyLogFormat = setting._wBB();
            } else if (setting._Kxc("DeleteOnError")) {
                if (setting._ahB()) {
                    if (!_deleteOnError) {
                        return "False";
                    }
                    return "True";
                }
                _deleteOnError = setting._wBB();
            } else if (setting._Kxc("FollowRedirects")) {
                if (setting._ahB()) {
                    return string.Concat(_followRedirects);
                }
                _followRedirects = setting._6iD();
            } else if (setting._Kxc("CertificateType")) {
                // A non-empty setting._EPb() targets that session's state code instead of the
                // listener-wide certificate type. When no session matches, the read returns "".
                if (setting._EPb().Length > 0) {
                    OftpSession session = (OftpSession)_jK(setting._EPb());
                    if (session != null) {
                        if (setting._ahB()) {
                            return string.Concat(session.GetStateCode());
                        }
                        session.SetStateCode(setting._6iD());
                    }
                } else {
                    if (setting._ahB()) {
                        return string.Concat(GetCertificateType());
                    }
                    SetCertificateType(setting._6iD());
                }
            } else if (setting._Kxc("CertificateStore") && !setting._ahB()) {
                // This setting and the three certificate settings after it are write-only here and
                // change only the matching session. Reading any of them falls through to
                // base.ProcessSetting.
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    session.SetLocalCertIdentity(setting._eb());
                }
            } else if (setting._Kxc("CertificateStoreType") && !setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    session.SetLocalCertKind(setting._6iD());
                }
            } else if (setting._Kxc("CertificatePassword") && !setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    session.SetLocalCertSubject(setting._eb());
                }
            } else if (setting._Kxc("CertificateSubject") && !setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    session.SetLocalCertSerial(setting._eb());
                }
            } else if (setting._Kxc("RecipientCertificateType")) {
                if (setting._ahB()) {
                    return string.Concat(GetRecipientCertificateType());
                }
                SetRecipientCertificateType(setting._6iD());
            } else if (setting._Kxc("FailOnUntrustedCert")) {
                if (setting._ahB()) {
                    if (!_failOnUntrustedCert) {
                        return "False";
                    }
                    return "True";
                }
                _failOnUntrustedCert = setting._wBB();
            } else if (setting._Kxc("AllowRouting")) {
                if (setting._ahB()) {
                    if (!_allowRouting) {
                        return "False";
                    }
                    return "True";
                }
                _allowRouting = setting._wBB();
            } else if (setting._Kxc("SimplifyTransferEvent")) {
                if (setting._ahB()) {
                    if (!_simplifyTransferEvent) {
                        return "False";
                    }
                    return "True";
                }
                _simplifyTransferEvent = setting._wBB();
            } else if (setting._Kxc("VirtualFileDateFormat")) {
                if (setting._ahB()) {
                    return _virtualFileDateFormat;
                }
                _virtualFileDateFormat = setting._eb();
            } else if (setting._Kxc("ReceivedFileDescription") && setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    return session.GetReceiveParams()._GPB();
                }
                return "";
            } else if (setting._Kxc("ReceivedFileEncryptionAlg") && setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    return string.Concat(session.GetReceiveParams()._uKD());
                }
                return "0";
            } else if (setting._Kxc("SignNERPCreator")) {
                if (setting._ahB()) {
                    if (!GetSignNerpCreator()) {
                        return "False";
                    }
                    return "True";
                }
                SetSignNerpCreator(setting._wBB());
            } else if (setting._Kxc("FireEndResponseOnSend")) {
                if (setting._ahB()) {
                    if (!_fireEndResponseOnSend) {
                        return "False";
                    }
                    return "True";
                }
                _fireEndResponseOnSend = setting._wBB();
            } else if (setting._Kxc("DisconnectAfterEndSession")) {
                if (setting._ahB()) {
                    if (!_disconnectAfterEndSession) {
                        return "False";
                    }
                    return "True";
                }
                _disconnectAfterEndSession = setting._wBB();
            } else if (setting._Kxc("ExchangeBufferSize")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return string.Concat(session.GetLocalSession()._hrd());
                    }
                    session.GetLocalSession()._K2D(setting._6iD());
                }
            } else if (setting._Kxc("CreditCount")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return string.Concat(session.GetCreditCount());
                    }
                    session.SetCreditCount(setting._6iD());
                }
            } else if (setting._Kxc("ConnectionType")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return string.Concat(session.GetLocalSession()._42c());
                    }
                    session.GetLocalSession()._6Cc(setting._6iD());
                }
            } else if (setting._Kxc("ReceivedConnectionType")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return string.Concat(session.GetRemoteSession()._42c());
                    }
                    session.GetRemoteSession()._6Cc(setting._6iD());
                }
            } else if (setting._Kxc("FileDescription")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.GetFileDescription();
                    }
                    session.SetFileDescription(setting._eb());
                }
            } else if (setting._Kxc("ServerSFIDCode")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.GetSenderPath();
                    }
                    session.SetSenderPath(setting._eb());
                }
            } else if (setting._Kxc("ServerSSIDCode")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.GetRemoteIdentity();
                    }
                    session.SetRemoteIdentity(setting._eb());
                }
            } else if (setting._Kxc("ServerPassword")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.GetLocalIdentity();
                    }
                    session.SetLocalIdentity(setting._eb());
                }
            } else if (setting._Kxc("SendingFileDateTime")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session._s5E("SendingFileDateTime");
                    }
                    session._s5E("SendingFileDateTime=" + setting._eb());
                }
            } else if (setting._Kxc("ReceivedFileDateTime") && setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    return session._s5E("ReceivedFileDateTime");
                }
            } else if (setting._Kxc("CheckCertTrusted") && !setting._ahB()) {
                // Builds a certificate handle of type 8 from the setting value and validates it.
                // The write returns the error text on failure and "" on success. With
                // _failOnUntrustedCert false, ValidateCertificate does not throw, so "" comes back
                // even for an untrusted certificate.
                try {
                    CertificateHandle certificate = new CertificateHandle(8, setting._eb(), "", "*");
                    ValidateCertificate(certificate);
                } catch (Exception ex) {
                    return EngineException._jNc(ex);
                }
                return "";
            } else if (setting._Kxc("CDAfterSendEndResponse")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.IsEndAckEnabled().ToString();
                    }
                    session.SetEndAckEnabled(setting._wBB());
                }
            } else if (setting._Kxc("ChangeDirection") && setting._ahB()) {
                InvokeChangeDirection(setting._EPb());
            } else if (setting._Kxc("AllowRetry")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.IsAnswerAccepted().ToString();
                    }
                    session.SetAnswerAccepted(setting._wBB());
                }
            } else if (setting._Kxc("Retry")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    if (setting._ahB()) {
                        return session.IsRestartRequested().ToString();
                    }
                    session.SetRestartRequested(setting._wBB());
                }
            } else if (setting._Kxc("ExchangeCertStoreType")) {
                if (setting._ahB()) {
                    return string.Concat(_exchangeCertStoreType);
                }
                _exchangeCertStoreType = setting._6iD();
            } else if (setting._Kxc("ExchangeCertSubject")) {
                if (setting._ahB()) {
                    return _exchangeCertSubject;
                }
                _exchangeCertSubject = setting._eb();
            } else if (setting._Kxc("ReceivedFileNameFormat")) {
                // As with TempPath, an id accepted by StringUtil._DRA addresses the listener
                // default, which only sessions created afterwards receive through CreateSession.
                // Otherwise the named session's template is read, with null reported as "", or
                // replaced.
                if (StringUtil._DRA(setting._EPb())) {
                    if (setting._ahB()) {
                        return _receivedFileNameFormat;
                    }
                    _receivedFileNameFormat = setting._eb();
                } else {
                    OftpSession session = (OftpSession)_jK(setting._EPb());
                    if (session != null) {
                        if (setting._ahB()) {
                            return session.GetFileNameTemplate() ?? "";
                        }
                        session.SetFileNameTemplate(setting._eb());
                    }
                }
            } else if (setting._Kxc("ReceivedFileName") && setting._ahB()) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (session != null) {
                    return session.GetFirstReceivedPath();
                }
                return "";
            } else if (setting._Kxc("SendCDAfterEFPA")) {
                if (setting._ahB()) {
                    return _sendCdAfterEfpa.ToString();
                }
                _sendCdAfterEfpa = setting._wBB();
            } else if (setting._Kxc("OutgoingERPReasonCode")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (setting._ahB()) {
                    if (session != null) {
                        return string.Concat(session.GetOutgoingRecordCount());
                    }
                    return "";
                }
                if (session != null) {
                    session.SetOutgoingRecordCount(setting._6iD());
                }
            } else if (setting._Kxc("OutgoingERPReasonText")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (setting._ahB()) {
                    if (session != null) {
                        return session.GetOutgoingSignature();
                    }
                    return "";
                }
                if (session != null) {
                    session.SetOutgoingSignature(setting._eb());
                }
            } else if (setting._Kxc("SecureAuthentication")) {
                if (setting._ahB()) {
                    return string.Concat(_secureAuthentication);
                }
                _secureAuthentication = setting._6iD();
            } else if (setting._Kxc("DefaultReceiptHashAlgorithm")) {
                if (setting._ahB()) {
                    return string.Concat(_defaultReceiptHashAlgorithm);
                }
                int iv = setting._6iD();
                if (iv < 0 || iv > 2) {
                    throw new EngineException(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
                }
                _defaultReceiptHashAlgorithm = iv;
            } else if (setting._Kxc("FileHashAlgorithm")) {
                OftpSession session = (OftpSession)_jK(setting._EPb());
                if (setting._ahB()) {
                    if (session != null) {
                        return string.Concat(session.GetFileHashAlgorithm());
                    }
                    return "";
                } else {
                    // Validation comes before the session check, so an out-of-range value throws
                    // 682 even when no session matches the id.
                    int iv = setting._6iD();
                    if (iv < 0 || iv > 2) {
                        throw new EngineException(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
                    }
                    if (session != null) {
                        session.SetFileHashAlgorithm(iv);
                    }
                }
            } else {
                // Any name not matched above, including a mode that a branch does not accept, is
                // passed to the base class.
                return base.ProcessSetting(setting);
            }

            // Writes, and reads whose branch found no session, end here with an empty string.
            return "";
        }

        public int GetSecureAuthentication() {
            return _secureAuthentication;
        }

        /// <summary>
        /// Snapshots the listener defaults into the new session: identifiers, temp path, the
        /// SignNERPCreator flag, the received file name format and the receipt hash algorithm.
        /// Within this class, only the temp path and the SignNERPCreator flag are pushed to
        /// sessions after creation, each by its own loop.
        /// </summary>
        protected internal override ConnectionBase CreateSession(Socket socket, string connectionId) {
            OftpSession session = new OftpSession(this, socket, _Pd, connectionId);
            session.SetSenderPath(_serverSfid);
            session.SetRemoteIdentity(_serverSsid);
            session.SetLocalIdentity(_serverPassword);
            session.SetTempDirectory(_tempPath);
            session.SetOutgoingRequest(_signNerpCreator);
            session.SetFileNameTemplate(_receivedFileNameFormat);
            session.SetReceiptHashAlgorithm(_defaultReceiptHashAlgorithm);
            return session;
        }

        /// <summary>
        /// Holds the lock on _Pd while walking the keys of _KcB(), so the walk cannot overlap other
        /// code that locks _Pd. Each entry is fetched with HashtableHelper._trD and given the
        /// current _tempPath. An exception ends the walk without propagating, so entries after it
        /// keep their old directory.
        /// </summary>
        private void UpdateSessionTempPaths() {

            lock (_Pd) {

                IEnumerator me = HashtableHelper._rTB(_KcB());
                try {
                    while (me.MoveNext()) {
                        String connectionKey = (String)me.Current;
                        ((OftpSession)HashtableHelper._trD(_KcB(), connectionKey)).SetTempDirectory(_tempPath);
                    }
                } catch (Exception) {
                }
            }
        }
        /// <summary>
        /// Array parameters are shared with the handler, so it can write its decision into them,
        /// for example accept[0], and the caller sees those writes after the call.
        /// </summary>
        public void RaiseAcceptConnection(string connectionId, string clientSsid, string clientPassword, int version, int[] errorCode, bool[] accept, int[] reasonCode, string[] reasonText) {
            if (_events != null) {
                _events.FireAcceptConnection(connectionId, clientSsid, clientPassword, version, errorCode, accept, reasonCode, reasonText);
            }
        }

        public void RaiseAcceptFile(string connectionId, string virtualFileName, string virtualFileDate, string destination, string originator, bool[] accept, string[] fileName, bool[] overwrite, int[] errorCode, string[] errorText) {
            if (_events != null) {
                _events.FireAcceptFile(connectionId, virtualFileName, virtualFileDate, destination, originator, accept, fileName, overwrite, errorCode, errorText);
            }
        }

        /// <summary>
        /// These overrides of base-class hooks forward their arguments unchanged to the same event
        /// sink.
        /// </summary>
        protected internal override void RaiseConnectionRequest(string address, int port, bool[] accept) {
            if (_events != null) {
                _events.FireConnectionRequest(address, port, accept);
            }
        }

        protected internal override void RaiseConnected(string connectionId, int statusCode, string description) {
            if (_events != null) {
                _events.FireConnected(connectionId, statusCode, description);
            }
        }

        protected internal override void RaiseDisconnected(string connectionId, int statusCode, string description) {
            if (_events != null) {
                _events.FireDisconnected(connectionId, statusCode, description);
            }
        }

        protected internal override void RaiseError(string connectionId, int errorCode, string description) {
            if (_events != null) {
                _events.FireError(connectionId, errorCode, description);
            }
        }

        /// <summary>
        /// sendAnswer is shared with the handler in the same way, so after the call it holds
        /// whatever the handler wrote.
        /// </summary>
        public void RaiseEndTransfer(string connectionId, int direction, string localFile, string virtualFileName, string virtualFileDate, string destination, string originator, int reasonCode, string reasonText, long fileSize, string creator, bool[] sendAnswer) {
            if (_events != null) {
                _events.FireEndTransfer(connectionId, direction, localFile, virtualFileName, virtualFileDate, destination, originator, reasonCode, reasonText, fileSize, creator, sendAnswer);
            }
        }

        public void RaisePiTrail(string connectionId, int direction, byte[] packet, int commandId, string commandDescription) {
            if (_events != null) {
                _events.FirePITrail(connectionId, direction, packet, commandId, commandDescription);
            }
        }

        public override void RaiseReadyToSend(string connectionId) {
            if (_events != null) {
                _events.FireReadyToSend(connectionId);
            }
        }

        public void RaiseStartTransfer(string connectionId, int direction, string[] localFile, string virtualFileName, string virtualFileDate, string destination, string originator) {
            if (_events != null) {
                _events.FireStartTransfer(connectionId, direction, localFile, virtualFileName, virtualFileDate, destination, originator);
            }
        }

        public void RaiseTransfer(string connectionId, int direction, string localFile, string virtualFileName, string virtualFileDate, string destination, string originator, long bytesTransferred, byte[] text) {
            if (_events != null) {
                _events.FireTransfer(connectionId, direction, localFile, virtualFileName, virtualFileDate, destination, originator, bytesTransferred, text);
            }
        }

        public void RaiseCertificateReceived(string connectionId, string certificate, int certificateType) {
            if (_events != null) {
                _events.FireCertificateReceived(connectionId, certificate, certificateType);
            }
        }


        /// <summary>
        /// Fires only when _ZmE is null and an event sink is present; otherwise the end response is
        /// dropped without notice.
        /// </summary>
        public void RaiseEndResponse(string connectionId, string virtualFileName, string virtualFileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int receiptHashAlgorithm)
        {
            if (_ZmE == null && _events != null)
            {
                _events.FireEndResponse(connectionId, virtualFileName, virtualFileDate, destination, originator, creator, reasonCode, reasonText, fileHash, signature, receiptHashAlgorithm);
            }
        }
    }
}
