/*
 * Receives AS3 messages through an FtpEngine and sends receipts back through it, reusing the AS2
 * receiver processing of its base class. The constructor and ResetState each build a fresh engine
 * with SSL on and SSL start mode 2. They then change the base class's identity header names to
 * AS3-From, AS3-To and AS3-Version. SendFile downloads a remote file into a log-writer path and
 * loads it as the request. Process runs the base processing and then clears the requestFromFile
 * flag that IsHttpMode reports. SendFileWithReceipt writes the receipt to a temp file and uploads
 * it over a connection that must already be open. Most other members forward to the engine, or
 * pass engine callbacks to the optional event sink.
 */
using System;
using Core;

namespace Ibe200.Database {
    /// <summary>
    /// Implementing both event interfaces lets the engine call back into this object. Each Fire
    /// method then passes the call on to eventSink when one exists, and drops it otherwise.
    /// </summary>
    internal class As3Client : As2ReceiverControl, IDirectoryListingEvents, IBaseEvents {
        /// <summary>
        /// ResetState replaces this instance. A reference taken before a reset keeps pointing at
        /// the old engine and its settings.
        /// </summary>
        internal FtpEngine Engine;

        /// <summary>
        /// When true, Disconnect returns without asking the engine to disconnect.
        /// </summary>
        private bool keepConnection;

        /// <summary>
        /// SendFile sets this only when it had to open the log writer itself. IsHttpMode reports
        /// it, and Process clears it after the base processing finishes.
        /// </summary>
        private bool requestFromFile;

        /// <summary>
        /// Stays null when the events object given to the constructor or SetEvents does not
        /// implement IDirListEvents. Every Fire method then returns without doing anything.
        /// </summary>
        private IDirListEvents eventSink;

        /// <summary>
        /// The base class is handed a NullEventSink instead of the caller's object. Events reach
        /// the caller only through eventSink and the Fire and RaiseLog members of this class.
        /// </summary>
        public As3Client(object events, object parent) : base(new NullEventSink(), parent) {
            if (events is IDirListEvents) {
                eventSink = (IDirListEvents)events;
            }
            Engine = new FtpEngine(this, parent);
            // An EngineException from either SSL setter is swallowed, so construction still
            // succeeds with whatever SSL settings the engine accepted.
            try {
                Engine.SetUseSsl(true);
                Engine.SetSslStartMode(2);
            } catch (EngineException) {
            }
            // Replaces the header names the shared base-class processing uses with their AS3
            // forms. ResetState repeats the same three assignments.
            As2FromHeader = "AS3-From";
            As2ToHeader = "AS3-To";
            As2VersionHeader = "AS3-Version";
        }

        /// <summary>
        /// eventSink changes only when the new object is an IDirListEvents; otherwise the previous
        /// sink stays in place. The base class receives the new object in either case.
        /// </summary>
        public override void SetEvents(object events) {
            if (events is IDirListEvents) {
                eventSink = (IDirListEvents)events;
            }
            base.SetEvents(events);
        }


        /// <summary>
        /// True only between a SendFile call that opened the log writer itself and the next Process
        /// call.
        /// </summary>
        protected internal override bool IsHttpMode() {
            return requestFromFile;
        }


        /// <summary>
        /// This is the password of the engine's SSL certificate. The FTP login password goes
        /// through SetPassword2 and GetPassword2 instead.
        /// </summary>
        public override void SetPassword(string password) {
            Engine.SetSslCertPassword(password);
        }


        public override string GetPassword() {
            return Engine.GetSslCertPassword();
        }


        public void SetRequestFileName(string fileName) {
            DispositionNotificationTo = fileName;
        }


        /// <summary>
        /// Downloads remoteFile into a log-writer path with the .as3 extension and loads it as the
        /// request. An empty name throws code 1001, and a null name fails in the Equals call.
        /// </summary>
        public void SendFile(string remoteFile) {
            if (remoteFile.Equals("")) {
                throw new EngineException(1001, "You must set the request filename first.");
            }
            Engine.SetRemoteFile(remoteFile);
            // If the log writer is not open yet, it is prepared and opened here, so that the
            // following GetFilePath call runs against an open writer. requestFromFile records that
            // this call was the one that opened it.
            if (!LogWriter.IsOpen()) {
                LogWriter.Prepare();
                LogWriter.Open();
                requestFromFile = true;
            }
            // The download target comes from the log writer with the .as3 extension, and the
            // engine writes the remote file to that path.
            string localFile = LogWriter.GetFilePath(".as3");
            Engine.SetTransferFile(localFile);
            Engine.Download();
            try {
                // The downloaded file becomes the request. Its path and an open stream are stored,
                // EnsureRequestRead consumes them, and Headers is emptied afterwards. An
                // IOException along the way becomes an EngineException with ReadErrorCode.
                RequestFileName = Engine.GetTransferFile();
                RequestStream = new FileInputStream(Engine.GetTransferFile());
                EnsureRequestRead();
                Headers.Clear();
                return;
            } catch (System.IO.IOException) {
                throw new EngineException(ReadErrorCode, "Could not read file.");
            } finally {
                // The stream is closed and set to null whether or not reading succeeded, so no
                // open request stream outlives the call. A failure to close is reported with
                // IoErrorCode.
                if (RequestStream != null) {
                    try {
                        RequestStream.Close();
                        RequestStream = (null);
                    } catch (Exception) {
                        throw new EngineException(IoErrorCode, "Request file stream failed to close.");
                    }
                }
            }
        }


        /// <summary>
        /// requestFromFile is cleared after base processing. IsHttpMode is therefore true only
        /// during the Process call that follows a SendFile that opened the log writer.
        /// </summary>
        public override void Process() {
            base.Process();
            requestFromFile = false;
        }


        /// <summary>
        /// Runs in this order: open logging if needed, write the MDN log, and write the receipt to
        /// a .as3-mdn file. It then checks that a response was requested and the engine is
        /// connected, uploads, and deletes the file unless logging is on. Because the file is
        /// written before the checks, it exists on disk even when a check throws. An empty
        /// remoteFile throws code 903.
        /// </summary>
        public void SendFileWithReceipt(string remoteFile) {
            if (remoteFile.Equals("")) {
                throw new EngineException(903, "You must specify a remote file.");
            }

            // The writer is opened only when it is neither logging nor open, so an already active
            // log is reused as it is.
            if (!LogWriter.IsLogging() && !LogWriter.IsOpen()) {
                LogWriter.Prepare();
                LogWriter.Open();
            }

            WriteMdnLog();
            string mdnFile = "";
            FileOutputStream output = null;
            try {
                mdnFile = LogWriter.GetFilePath(".as3-mdn");
                output = new FileOutputStream(mdnFile);
                // The file holds the receipt's content type, a single CRLF, and then the receipt
                // bytes, with nothing else around them.
                byte[] bytes = StringUtil.GetBytes(Receipt.GetContentType());
                output.Write(bytes, 0, bytes.Length);

                output.Write(ProcessorBase.CrLf, 0, ProcessorBase.CrLf.Length);

                bytes = Receipt.GetData();
                output.Write(bytes, 0, bytes.Length);
            } catch (System.IO.IOException) {
                throw new EngineException(IoErrorCode, "Could not write file.");
            } finally {
                // A failure while closing the output stream is ignored, so only write errors reach
                // the caller.
                try {
                    if (output != null) {
                        output.Close();
                    }
                } catch (System.IO.IOException) {
                }
            }

            // A null and an empty placeholder both count as no response requested and throw code
            // 1002.
            if (GetSmtpSubjectPlaceholder() == null || GetSmtpSubjectPlaceholder().Equals("")) {
                throw new EngineException(1002, "A response was not requested or MDNTo was not specified.");
            }
            // Unlike the sender's ReceiveMessage, this method does not connect on its own. Connect
            // must have been called, otherwise code 0 is thrown.
            if (!Engine.IsConnected()) {
                throw new EngineException(0, "You must connect before.");
            }
            Engine.SetTransferFile(mdnFile);
            Engine.SetRemoteFile(remoteFile);
            Engine.Upload();
            // Without logging, the receipt file exists only for the upload and is removed
            // afterwards. With logging, it stays on disk.
            if (!LogWriter.IsLogging()) {
                new FilePath(mdnFile).Delete();
            }
        }


        public string GetFromName() {
            return GetAs2VersionIncoming();
        }


        public string GetToName() {
            return GetAs2Version();
        }


        public void SetVersion(string version) {
            SetAs2Version(version);
        }

        #region ConnectionStatus Event (In As3Client)

        /// <summary>
        /// Each Fire method below returns silently when there is no sink, so engine callbacks are
        /// lost unless an IDirListEvents was supplied.
        /// </summary>
        public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
        }

        #endregion

        #region Error Event (In As3Client)

        /// <summary>
        /// Because this overrides the base method, errors raised during the base class's processing
        /// also go to eventSink.
        /// </summary>
        public override void FireError(int errorCode, string description) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireError(errorCode, description);
        }

        #endregion

        public string GetLocalFileName() {
            return GetAs2From();
        }


        public string GetRemoteFileName() {
            return GetAs2To();
        }


        public void SetRemoteHost(string host) {
            Engine.SetRemoteHost(host);
        }


        public ObjectList GetProtocolInfo() {
            return Engine.GetListing();
        }


        /// <summary>
        /// The remote file is selected on the engine first, and that selection stays in place
        /// afterwards. It also affects later engine calls such as Upload, Download, DeleteFile and
        /// RenameFile.
        /// </summary>
        public long GetFileSize(string remoteFile) {
            Engine.SetRemoteFile(remoteFile);
            return Engine.GetFileSize();
        }


        public string GetFileInfo(string remoteFile) {
            Engine.SetRemoteFile(remoteFile);
            return Engine.GetFileInfo();
        }


        public string GetLastError() {
            return Engine.GetLastError();
        }


        public string GetStatus() {
            return Engine.GetStatus();
        }


        public void SelectFile(string remoteFile) {
            Engine.SetRemoteFile(remoteFile);
        }


        public string GetLocalFile() {
            return Engine.GetLocalFile();
        }


        public void SetLocalFile(string localFile) {
            Engine.SetLocalFile(localFile);
        }

        #region ResetState Method (In As3Client)

        /// <summary>
        /// Replaces the engine rather than resetting it, so connection, credential, proxy,
        /// certificate, firewall and retry settings made on the old engine are no longer used. SSL
        /// and the AS3 header names are then set again as in the constructor, with SSL errors
        /// swallowed.
        /// </summary>
        public override void ResetState() {
            base.ResetState();
            Engine = new FtpEngine(this, Parent);
            try {
                Engine.SetUseSsl(true);
                Engine.SetSslStartMode(2);
            } catch (EngineException) {
            }
            As2FromHeader = "AS3-From";
            As2ToHeader = "AS3-To";
            As2VersionHeader = "AS3-Version";
        }

        #endregion


        public void Disconnect() {
            if (keepConnection) {
                return;
            }
            Engine.Disconnect();
        }


        public void SetLogFile(string logFile) {
            Engine.SetLogFile(logFile);
        }


        public void DeleteRemoteFile(string remoteFile) {
            Engine.SetRemoteFile(remoteFile);
            Engine.DeleteFile();
        }


        public void RenameRemoteFile(string remoteFile) {
            Engine.SetRemoteFile(remoteFile);
            Engine.RenameFile();
        }


        public void Connect() {
            Engine.Connect();
        }


        public void Close() {
            Engine.Close();
        }


        /// <summary>
        /// Handles a fixed set of names locally and sends four names (LogOptions, LogDebug,
        /// RequireEncrypt, RequireSign) to the base class. Every other name goes to the engine. A
        /// set on a locally handled name falls through and returns an empty string. SignatureType
        /// and EncryptionType only answer gets, so setting them does nothing.
        /// </summary>
        protected internal override string GetSetProperty(ConfigItem item) {
            if (item.Is("SignatureType")) {
                if (item.IsGet()) {
                    return GetSignatureType();
                }
            } else if (item.Is("EncryptionType")) {
                if (item.IsGet()) {
                    return GetEncryptionType();
                }
            } else if (item.Is("UseIPv6")) {
                if (item.IsGet()) {
                    // Booleans and integers are turned into text by concatenation, so gets return
                    // text such as True or 30.
                    return Engine.GetUseIPv6() + "";
                }
                Engine.SetUseIPv6(item.GetBoolValue());
            } else if (item.Is("LogFilename")) {
                if (item.IsGet()) {
                    return GetLogFilename();
                }
                SetLogFilename(item.GetValue());
            } else if (item.Is("Timeout")) {
                if (item.IsGet()) {
                    return Engine.GetTimeout() + "";
                }
                Engine.SetTimeout(item.GetIntValue());
            } else if (item.Is("MaskSensitive")) {
                if (item.IsGet()) {
                    return Engine.GetMaskSensitive() + "";
                }
                Engine.SetMaskSensitive(item.GetBoolValue());
            } else if (item.Is("LogOptions")) {
                return base.GetSetProperty(item);
            } else if (item.Is("LogDebug")) {
                return base.GetSetProperty(item);
            } else if (item.Is("RequireEncrypt")) {
                return base.GetSetProperty(item);
            } else if (item.Is("RequireSign")) {
                return base.GetSetProperty(item);
            } else {
                return Engine.GetSetProperty(item);
            }
            return "";
        }


        /// <summary>
        /// Resets the existing engine in place, unlike ResetState, which also resets the base state
        /// and builds a new engine.
        /// </summary>
        public void Reset() {
            Engine.Reset();
        }


        internal override void Abort() {
            Engine.Abort();
        }


        public bool IsConnected() {
            return Engine.IsConnected();
        }


        public void SetBlocking(bool blocking) {
            Engine.SetBlocking(blocking);
        }


        public string GetRemoteHost() {
            return Engine.GetRemoteHost();
        }


        public void SetUserName(string userName) {
            Engine.SetUserName(userName);
        }


        public string GetUserName() {
            return Engine.GetUserName();
        }


        /// <summary>
        /// This is the engine's FTP login password, separate from the certificate password handled
        /// by SetPassword and GetPassword.
        /// </summary>
        public void SetPassword2(string password) {
            Engine.SetPassword(password);
        }


        public string GetPassword2() {
            return Engine.GetPassword();
        }


        public void SetProxyHost(string host) {
            Engine.SetProxyHost(host);
        }


        public int GetProxyPort() {
            return Engine.GetProxyPort();
        }


        public void SetProxyPort(int port) {
            Engine.SetProxyPort(port);
        }


        public int GetTimeout() {
            return Engine.GetTimeout();
        }


        public void SetTimeout(int timeout) {
            Engine.SetTimeout(timeout);
        }

        #region DirList Event (In As3Client)

        public void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireDirList(dirEntry, fileName, isDir, fileSize, fileTime);
        }

        #endregion

        #region EndTransfer Event (In As3Client)

        public void FireEndTransfer(int direction) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireEndTransfer(direction);
        }

        #endregion

        #region Log Event (In As3Client)

        public override void RaiseLog(string message, byte[] data) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireLog(message, data);
        }

        #endregion

        #region PITrail Event (In As3Client)

        public void FirePITrail(int direction, string message) {
            if (eventSink == null) {
                return;
            }
            eventSink.FirePITrail(direction, message);
        }

        #endregion

        #region StartTransfer Event (In As3Client)

        public void FireStartTransfer(int direction) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireStartTransfer(direction);
        }

        #endregion

        #region Transfer Event (In As3Client)

        public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireTransfer(direction, bytesTransferred, percentDone, text);
        }

        #endregion

        #region SSLStatus Event (In As3Client)

        public void FireSSLStatus(string status) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireSSLStatus(status);
        }

        #endregion

        #region SSLServerAuthentication Event (In As3Client)

        public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status,
            bool[] accept) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
        }

        #endregion

        #region COMMON_METHODS

        #region SETTERS

        /// <summary>
        /// Does nothing if Engine is null.
        /// </summary>
        public void SetCredentials(FirewallHandle firewall) {
            if (Engine != null) {
                Engine.SetFirewall(firewall);
            }
        }

        #endregion

        #region GETTERS

        public FirewallHandle GetCredentials() {
            return Engine.GetFirewall();
        }

        #endregion

        public void SetUseSsl(bool useSsl) {
            if (Engine != null) {
                Engine.SetUseSsl(useSsl);
            }
        }


        public bool IsSslEnabled() {
            return Engine.GetUseSsl();
        }

        #endregion

        #region CoAS3Sender methods

        #region SETTERS

        /// <summary>
        /// SetProxy and GetProxy both use the engine's SslCert setting, so GetProxy returns what
        /// was last set here.
        /// </summary>
        public void SetProxy(CertificateHandle certificate) {
            Engine.SetSslCert(certificate);
        }

        #endregion

        #region GETTERS

        public CertificateHandle GetProxy() {
            return Engine.GetSslCert();
        }

        #endregion

        #endregion

        #region CoAS3Receiver methods

        #region SETTERS

        /// <summary>
        /// Stored as the engine's SslAcceptCert, which GetAltProxy reads back.
        /// </summary>
        public void SetAltProxy(CertificateHandle certificate) {
            Engine.SetSslAcceptCert(certificate);
        }

        #endregion

        #region GETTERS

        public CertificateHandle GetAltProxy() {
            return Engine.GetSslAcceptCert();
        }

        #endregion

        #endregion

        #region CoFTPClient methods

        /// <summary>
        /// The retry count lives only on the engine, so ResetState, which builds a new engine,
        /// discards a value set here.
        /// </summary>
        public int GetRetryCount() {
            return Engine.GetRetryCount();
        }


        public void SetRetryCount(int count) {
            Engine.SetRetryCount(count);
        }

        #endregion
    }
}
