/*
 * Sends AS3 messages by preparing the message through the AS2 sender base class, writing headers
 * and body to a temporary file, and uploading that file with an FtpEngine. ReceiveMessage
 * downloads a receipt file and stores its bytes as the received MDN. The constructor and Reset
 * create the engine with SSL start mode 2, three retries and the default timeout.
 * InitStandardHeaders swaps in AS3 header names before calling the base version. Two configuration
 * flags shape SendMessage: one adds progress events while the temp file is written, and the other
 * moves the connect step to after writing. Remaining members forward to the engine or pass its
 * callbacks to the optional IListEvents2 sink.
 */
using System;
using System.Threading;
using Core;

namespace Ibe200.Database {
    internal class As3Sender : As2Sender, IDirectoryListingEvents, IBaseEvents {
        /// <summary>
        /// Null until the constructor body assigns it. The overridden SetTimeout and SetOption skip
        /// the engine if they run before that.
        /// </summary>
        private FtpEngine engine;

        /// <summary>
        /// Only the constructor assigns this field, and only when the events object implements
        /// IListEvents2. Otherwise every Fire method and RaiseLog does nothing.
        /// </summary>
        private IListEvents2 eventSink;

        /// <summary>
        /// Cleared by Reset. When true, Disconnect leaves the engine connected.
        /// </summary>
        private bool keepConnection;

        /// <summary>
        /// Set through CalculateProcessingPercentDone. When true, SendMessage measures the message
        /// size and fires start, progress and end events while writing its temp file.
        /// </summary>
        private bool calculatePercentDone;

        /// <summary>
        /// Set through LogonAfterProcessing. When true, SendMessage connects after the temp file is
        /// written instead of before.
        /// </summary>
        private bool logonAfterProcessing;

        /// <summary>
        /// SetTimeout runs after the engine is assigned, so the override passes DefaultTimeout on
        /// to it. Any exception during this engine setup is swallowed.
        /// </summary>
        public As3Sender(object events, object parent) : base(new NullEventSink(), parent) {
            SetAs2Version(DefaultVersion);
            engine = new FtpEngine(this, parent);
            try {
                engine.SetSslStartMode(2);
                engine.SetRetryCount(3);
                SetTimeout(DefaultTimeout);
            } catch (Exception) {
            }
            if (events is IListEvents2) {
                eventSink = (IListEvents2)events;
            }
        }


        /// <summary>
        /// LogonAfterProcessing returns the literal text True or False, which matches what bool
        /// concatenation gives for the other flags. A set on a name handled here returns an empty
        /// string. Unhandled names go to the engine.
        /// </summary>
        protected internal override string HandleConfigProperty(ConfigItem item) {
            if (item.Is("LogFilename")) {
                if (item.IsGet()) {
                    return GetLogFilename();
                }
                SetLogFilename(item.GetValue());
            } else if (item.Is("CalculateProcessingPercentDone")) {
                if (item.IsGet()) {
                    return calculatePercentDone + "";
                }
                calculatePercentDone = item.GetBoolValue();
            } else if (item.Is("LogonAfterProcessing")) {
                if (item.IsGet()) {
                    if (!logonAfterProcessing) {
                        return "False";
                    }
                    return "True";
                }
                logonAfterProcessing = item.GetBoolValue();
            } else if (item.Is("Timeout")) {
                if (item.IsGet()) {
                    return engine.GetTimeout() + "";
                }
                engine.SetTimeout(item.GetIntValue());
            } else if (item.Is("MaskSensitive")) {
                if (item.IsGet()) {
                    return engine.GetMaskSensitive() + "";
                }
                engine.SetMaskSensitive(item.GetBoolValue());
            } else if (item.Is("LogOptions")) {
                return base.HandleConfigProperty(item);
            } else if (item.Is("LogDebug")) {
                return base.HandleConfigProperty(item);
            } else {
                return engine.GetSetProperty(item);
            }
            return "";
        }


        /// <summary>
        /// The AS3 names are assigned before the base call, so the base version already sees them.
        /// </summary>
        protected internal override void InitStandardHeaders() {
            As2FromHeaderName = "AS3-From";
            As2ToHeaderName = "AS3-To";
            As2VersionHeaderName = "AS3-Version";
            base.InitStandardHeaders();
        }


        /// <summary>
        /// Connects on demand, downloads remoteFile to a .as3-mdn path from the logger, and reads
        /// it fully into memory. The bytes are then stored as a received MDN built with an empty
        /// first argument. An empty name throws code 901, and a read failure throws code 902.
        /// </summary>
        public void ReceiveMessage(string remoteFile) {
            if (remoteFile.Equals("")) {
                throw new EngineException(901, "You must specify a filename.");
            }
            engine.SetRemoteFile(remoteFile);
            if (!engine.IsConnected()) {
                engine.Connect();
            }
            // An open logger is prepared again. A closed logger is opened only when it is not
            // logging, so a closed logger that is logging stays closed before GetFilePath.
            if (!logger.IsOpen()) {
                if (!logger.IsLogging()) {
                    logger.Open();
                }
            } else {
                logger.Prepare();
            }
            string mdnFile = logger.GetFilePath(".as3-mdn");
            engine.SetTransferFile(mdnFile);
            engine.Download();
            byte[] data = null;
            FileInputStream input = null;
            try {
                FilePath path = new FilePath(mdnFile);
                input = new FileInputStream(path);
                data = new byte[((int)path.Length)];
                input.Read(data, 0, data.Length);
                // Without logging, the downloaded file is removed once its bytes have been read,
                // leaving only the in-memory copy.
                if (!logger.IsLogging()) {
                    new FilePath(mdnFile).Delete();
                }
            } catch (System.IO.IOException) {
                throw new EngineException(902, "Could not read temporary file.");
            } finally {
                try {
                    if (input != null) {
                        input.Close();
                    }
                } catch (System.IO.IOException) {
                }
            }
            SetReceivedMdn(new MdnMessage("", data, false));
        }


        /// <summary>
        /// Prepares the message and ends its headers with a blank line. It optionally measures the
        /// size, connects before or after writing as LogonAfterProcessing says, and writes headers
        /// and body to a .as3 temp file in 64 KB chunks. It then fills in the MIC if missing,
        /// uploads, and deletes the temp file unless logging is on. An empty name throws code 903.
        /// </summary>
        public void SendMessage(string remoteFile) {
            if (remoteFile.Equals("")) {
                throw new EngineException(903, "You must specify the remote filename.");
            }
            StreamHelper source = null;
            try {
                source = PrepareOutgoing();
                // LineEnding is appended until the header text ends with CRLF CRLF, so the body
                // written after it starts past a blank line.
                while (!OutgoingHeaders.EndsWith("\r\n\r\n", StringComparison.Ordinal)) {
                    OutgoingHeaders += LineEnding;
                }

                // -1 means the size is unknown. It stays -1 when progress is off or the size
                // cannot be read, and the loop then reports percent as -1.
                long totalSize = -1;
                if (calculatePercentDone) {
                    try {
                        // A named file with no stream is measured on disk. Otherwise the prepared
                        // source reports its own length.
                        if (OutgoingFile.GetStream() == null && OutgoingFile.GetFileName() != null && OutgoingFile.GetFileName().Length > 0) {
                            totalSize = new FilePath(OutgoingFile.GetFileName()).Length;
                        } else {
                            totalSize = source.GetLength();
                        }
                    } catch (System.IO.IOException) {
                        totalSize = -1;
                    }
                }
                // With LogonAfterProcessing off, a connection failure stops the send before any
                // processing or temp file writing happens.
                if (!engine.IsConnected() && !logonAfterProcessing) {
                    Connect();
                }
                string tempFile = logger.GetFilePath(".as3");
                try {
                    FileOutputStream output = new FileOutputStream(tempFile);
                    output.WriteBytes(StringUtil.GetBytes(OutgoingHeaders));
                    byte[] buffer = new byte[0x10000];
                    int read = 0;
                    long processed = 0;
                    if (calculatePercentDone) {
                        // Progress events use direction 0, and each Transfer event carries the
                        // text Processing Message.
                        FireStartTransfer(0);
                    }
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
                        if (calculatePercentDone) {
                            processed += read;
                            int percent = -1;
                            if (totalSize > 0) {
                                // The product is computed as a long before dividing. For example,
                                // 32768 of 65536 bytes gives 50, and 131072 of 100000 gives 131,
                                // which is capped to 100.
                                percent = (int)(processed * 100 / totalSize);
                                if (percent > 100) {
                                    percent = 100;
                                }
                            }
                            FireTransfer(0, processed, percent, StringUtil.GetBytes("Processing Message"));
                        }

                        output.Write(buffer, 0, read);
                    }
                    output.Close();
                    if (calculatePercentDone) {
                        FireEndTransfer(0);
                    }
                    // The MIC is computed only after the whole body has been read through, and
                    // only if MicDigest has not already been set.
                    if (MicDigest == null) {
                        MicDigest = Security.ComputeMic();
                    }
                    // Setting source to null after closing it keeps the finally block from closing
                    // it a second time.
                    source.Close();
                    source = null;
                } catch (System.IO.IOException) {
                    throw new EngineException(904, "Could not write temporary file.");
                }
                // With LogonAfterProcessing on, the connection is opened only now, once the
                // message is fully written to the temp file.
                if (!engine.IsConnected() && logonAfterProcessing) {
                    Connect();
                }
                engine.SetTransferFile(tempFile);
                engine.SetRemoteFile(remoteFile);
                engine.Upload();
                if (!logger.IsLogging()) {
                    new FilePath(tempFile).Delete();
                }
                return;
            } catch (EngineException ex) {
                DebugInfo = DebugInfo + "[AS3Sender] ERROR: " + ex.GetMessage() + LineEnding;
                if (IsLogEnabled(StatusLogTag)) {
                    logger.Append(".log", "\r\n\r\nFAILURE: " + ex.GetMessage());
                }
                if (IsLogEnabled(ErrorLogTag)) {
                    logger.Append(".err", "FAILURE: " + ex.GetMessage());
                }
                throw ex;
            } finally {
                // Closes a source left open by an exception, and ignores any failure to close it.
                if (source != null) {
                    try {
                        source.Close();
                    } catch (System.IO.IOException) {
                    }
                }
            }
        }


        public void SetLogFolder(string folder) {
            SetAs2Version(folder);
        }


        public string GetLogFolder() {
            return GetAs2Version();
        }


        public void SetMessageId2(string messageId) {
            SetAs2From(messageId);
        }


        public void SetCharset(string charset) {
            SetAs2To(charset);
        }

        #region ConnectionStatus Event (In As3Sender)

        public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
        }

        #endregion

        #region Error Event (In As3Sender)

        public override void FireError(int errorCode, string description) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireError(errorCode, description);
        }

        #endregion

        public string GetDocumentName() {
            return GetAs2From();
        }


        public string GetSenderName() {
            return GetAs2To();
        }


        public ObjectList GetProtocolInfo() {
            return engine.GetListing();
        }


        public void SetRemoteName(string host) {
            engine.SetRemoteHost(host);
        }


        /// <summary>
        /// Selecting a remote file changes the engine's remote file setting, which later engine
        /// calls also use.
        /// </summary>
        public long GetSizeOf(string remoteFile) {
            engine.SetRemoteFile(remoteFile);
            return engine.GetFileSize();
        }


        public string GetFileStatus(string remoteFile) {
            engine.SetRemoteFile(remoteFile);
            return engine.GetFileInfo();
        }


        public string GetLastError() {
            return engine.GetLastError();
        }


        public string GetStatus() {
            return engine.GetStatus();
        }


        public void SelectFile(string remoteFile) {
            engine.SetRemoteFile(remoteFile);
        }


        public string GetLocalFile() {
            return engine.GetLocalFile();
        }


        public void SetLocalFile(string localFile) {
            engine.SetLocalFile(localFile);
        }

        #region Reset Method (In As3Sender)

        /// <summary>
        /// Runs the base reset first and then replaces the engine. Engine settings return to a new
        /// engine's initial values, except for SSL start mode 2, three retries and DefaultTimeout.
        /// keepConnection is cleared as well.
        /// </summary>
        public override void Reset() {
            base.Reset();
            SetAs2Version(DefaultVersion);
            keepConnection = false;
            engine = new FtpEngine(this, Parent);
            try {
                engine.SetSslStartMode(2);
                engine.SetRetryCount(3);
                SetTimeout(DefaultTimeout);
            } catch (Exception) {
            }
        }

        #endregion


        public void Disconnect() {
            if (keepConnection) {
                return;
            }
            engine.Disconnect();
        }


        public void SetLogFile(string logFile) {
            engine.SetLogFile(logFile);
        }


        public void DeleteRemoteFile(string remoteFile) {
            engine.SetRemoteFile(remoteFile);
            engine.DeleteFile();
        }


        public void RenameRemoteFile(string remoteFile) {
            engine.SetRemoteFile(remoteFile);
            engine.RenameFile();
        }


        public void Connect() {
            engine.Connect();
        }


        public void Close() {
            engine.Close();
        }


        /// <summary>
        /// Calls Reset on the existing engine and keeps the same instance, unlike Reset, which
        /// builds a new one.
        /// </summary>
        public void ResetEngine() {
            engine.Reset();
        }


        public void ClearState() {
            engine.ClearState();
        }


        public bool IsConnected() {
            return engine.IsConnected();
        }


        public void SetBlocking(bool blocking) {
            engine.SetBlocking(blocking);
        }


        public string GetRemoteHost() {
            return engine.GetRemoteHost();
        }


        public void SetUserName(string userName) {
            engine.SetUserName(userName);
        }


        public string GetUserName() {
            return engine.GetUserName();
        }


        /// <summary>
        /// This is the engine's FTP login password. The receiver uses SetPassword2 for the same
        /// engine setting.
        /// </summary>
        public void SetPassword(string password) {
            engine.SetPassword(password);
        }


        public string GetPassword() {
            return engine.GetPassword();
        }


        public void SetProxyHost(string host) {
            engine.SetProxyHost(host);
        }


        public int GetProxyPort() {
            return engine.GetProxyPort();
        }


        public void SetProxyPort(int port) {
            engine.SetProxyPort(port);
        }


        public int GetTimeout() {
            return engine.GetTimeout();
        }

        #region SetTimeout Method (In As3Sender)

        /// <summary>
        /// When the engine does not exist yet, the timeout is dropped rather than stored for later.
        /// </summary>
        public override void SetTimeout(int timeout) {
            if (engine == null) {
                return;
            }
            engine.SetTimeout(timeout);
        }

        #endregion

        #region SetOption Method (In As3Sender)

        /// <summary>
        /// The base always gets the value. The engine gets it too once it exists.
        /// </summary>
        public override void SetOption(bool value) {
            base.SetOption(value);
            if (engine != null) {
                engine.SetOption(value);
            }
        }

        #endregion

        #region DirList Event (In As3Sender)

        /// <summary>
        /// Each engine callback below is forwarded only when the constructor received an
        /// IListEvents2; otherwise it is dropped.
        /// </summary>
        public void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireDirList(dirEntry, fileName, isDir, fileSize, fileTime);
        }

        #endregion

        #region EndTransfer Event (In As3Sender)

        public void FireEndTransfer(int direction) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireEndTransfer(direction);
        }

        #endregion

        #region PITrail Event (In As3Sender)

        public void FirePITrail(int direction, string message) {
            if (eventSink == null) {
                return;
            }
            eventSink.FirePITrail(direction, message);
        }

        #endregion

        #region StartTransfer Event (In As3Sender)

        public void FireStartTransfer(int direction) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireStartTransfer(direction);
        }

        #endregion

        #region Transfer Event (In As3Sender)

        public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireTransfer(direction, bytesTransferred, percentDone, text);
        }

        #endregion

        #region SSLStatus Event (In As3Sender)

        public void FireSSLStatus(string status) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireSSLStatus(status);
        }

        #endregion

        #region SSLServerAuthentication Event (In As3Sender)

        public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status,
            bool[] accept) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
        }

        #endregion

        #region Log Event (In As3Sender)

        /// <summary>
        /// Overriding routes the base class's log output to the sink's FireLog.
        /// </summary>
        public override void RaiseLog(string message, byte[] data) {
            if (eventSink == null) {
                return;
            }
            eventSink.FireLog(message, data);
        }

        #endregion

        #region COMMON_METHODS

        #region SETTERS

        public void SetCredentials(FirewallHandle firewall) {
            if (engine != null) {
                engine.SetFirewall(firewall);
            }
        }

        #endregion

        #region GETTERS

        /// <summary>
        /// Returns null when there is no engine.
        /// </summary>
        public FirewallHandle GetCredentials() {
            if (engine == null) {
                return null;
            }
            return engine.GetFirewall();
        }

        #endregion

        public void SetUseSsl(bool useSsl) {
            if (engine != null) {
                engine.SetUseSsl(useSsl);
            }
        }


        public bool IsSslEnabled() {
            return engine.GetUseSsl();
        }

        #endregion

        #region CoAS3Sender methods

        #region SETTERS

        public void SetProxy(CertificateHandle certificate) {
            engine.SetSslCert(certificate);
        }

        #endregion

        #region GETTERS

        public CertificateHandle GetProxy() {
            return engine.GetSslCert();
        }

        #endregion

        #endregion

        #region CoAS3Receiver methods

        #region SETTERS

        public void SetAltProxy(CertificateHandle certificate) {
            engine.SetSslAcceptCert(certificate);
        }

        #endregion

        #region GETTERS

        public CertificateHandle GetAltProxy() {
            return engine.GetSslServerCert();
        }

        #endregion

        #endregion

        #region CoFTPClient methods

        /// <summary>
        /// Starts at 3, set by the constructor and again by Reset.
        /// </summary>
        public int GetRetryCount() {
            return engine.GetRetryCount();
        }


        public void SetRetryCount(int count) {
            engine.SetRetryCount(count);
        }

        #endregion
    }
}
