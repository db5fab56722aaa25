using System;
using System.ComponentModel;
using System.Reflection;
using Ibe200.Database;
namespace nsoftware.IPWorksEDI {
    /// <summary>
    ///   Processes data sent via MLLP (minimum lower-level protocol).
    /// </summary>
    ///
    /// <remarks>
    ///   The Mllpserver class provides the properties and methods required to receive messages via MLLP.
    /// <para>
    /// <b>Listening for MLLP Connections</b></para>
    /// <para>
    /// To begin, set LocalPort and set Listening to True. A connection request comes in whenever a remote host attempts to connect to the specified LocalPort,
    /// firing the OnConnectionRequest event. When the connection actually occurs, the OnConnected event is fired.
    /// </para>
    /// <para>
    /// <b>Sending Data</b>
    /// </para>
    /// <para>
    /// Call Send to send a message to a particular client.
    /// </para>
    /// <para>
    /// <b>Receiving Data</b>
    /// </para>
    /// <para>
    /// Incoming data fires the OnStartTransfer, OnTransfer and OnEndTransfer events. Acknowledgements fire OnAckIn and OnAckOut.
    /// </para>
    /// <para>
    /// <b>Terminating the Connection</b>
    /// </para>
    /// <para>
    /// To stop listening for connections, set Listening to False.  To close a particular connection, use Disconnect.
    /// </para>
    /// </remarks>
    public class Mllpserver : Component, IConnectionRequestEvents, ISslEvents {
        /// <summary>
        /// Engine object that every property and method forwards to. Its EngineException is
        /// rethrown to callers as IPWorksEDIMllpserverException.
        /// </summary>
        private BlockServer obj;
        /// <summary>
        /// Lock object passed to the engine at construction. SyncRoot can later point the engine at
        /// a different object.
        /// </summary>
        private object syncObj;
        /// <summary>
        /// Context passed to the Mllpserver(Object) constructor. It stays null for the other
        /// constructors.
        /// </summary>
        private System.Object uiContext;
        /// <summary>
        ///   Creates an instance of Mllpserver.
        /// </summary>
        ///
        /// <remarks>
        ///   This form of the constructor uses the development license.
        /// </remarks>
        public Mllpserver()
            : this("") {
        }
        /// <summary>
        ///   Creates an instance of Mllpserver.
        /// </summary>
        ///
        /// <remarks>
        ///   This form of the constructor uses the development license.
        /// </remarks>
        ///<param name='context'>An object that the control should marshal events to.</param>
        public Mllpserver(Object context)
            : this("") {
            // The chained constructor runs first with an empty key, so no license check happens
            // here. The check is deferred to the first method or Config call.
            uiContext = context;
        }

        // name of the pending asynchronous call
        private String asyncMethodName = "";

        /// <summary>
        ///   Creates an instance of Mllpserver.
        /// </summary>
        /// <remarks>
        /// This form of the constructor uses a runtime key.
        /// </remarks>
        ///
        ///<param name='rtk'> A runtime key created using a valid development key.</param>
        public Mllpserver(String rtk) {
            // These initial values match the DefaultValue attributes on DefaultTimeout, KeepAlive,
            // LocalPort and SSLAuthenticateClients. An EngineException thrown during this setup is
            // swallowed, so construction itself never fails on it.
            try {
                this.syncObj = new Object();
                this.obj = new BlockServer(this, syncObj);
                this.obj.SetDefaultTimeout(0);
                this.obj.SetKeepAlive(false);
                this.obj.SetLocalPort(0);
                this.obj.SetSSLAuthenticateClients(false);
            }
            catch (EngineException ex) {}
            // A null or empty key skips the check here and leaves rtk_pass false. In that case the
            // first call that tests rtk_pass runs DoLicenseCheck instead.
            if ((rtk != null) && (rtk.Length > 0)) {
                this.rtk = rtk;
                DoLicenseCheck();
                rtk_pass = true;
            }
        }

        /// <summary>
        /// Releases the engine. Dispose calls this before the base Component dispose.
        /// </summary>
        private void MyDispose() {
            this.obj.Dispose();
        }

        protected override void Dispose(bool disposing) {
            // The finally block makes base.Dispose run even if releasing the engine throws.
            try {
                MyDispose();
            }
            finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// rtk is null until a key is passed in, read through RuntimeLicense or set. rtk_pass
        /// records that the check has already run, so later calls skip it.
        /// </summary>
        private string rtk = null;
        private bool rtk_pass = false;
        /// <summary>
        /// Checks the license under product id 82 with the current key. A LicenseException goes to
        /// ShowTrialDialog and then marks the check as done, so it is not repeated on each call.
        /// </summary>
        private void DoLicenseCheck() {
            try {
                LicenseManager.CheckLicense(82, typeof(Mllpserver), rtk);
            }
            catch (LicenseException ex) {
                String title = "IPWorks EDI 2020 (Mllpserver)";
                String message = ex.Message;
                ShowTrialDialog(message, title);
                rtk_pass = true;
            }
        }
        private static System.Reflection.Assembly UIAssembly;
        private static bool IsAndroid;
        /// <summary>
        /// The body is empty, so no dialog is shown on this target.
        /// </summary>
        private void ShowTrialDialog(string error, string title) {}

        /// <summary>
        ///   Runtime license key (derived automatically from the development license).
        /// </summary>
        [DefaultValue("")]
        [Category("MLLPServer")]
        [Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense {
            // A key that is already held is returned as is. Otherwise the getter tries to derive
            // one and caches the result in rtk.
            get {
                if (rtk != null && rtk.Length > 0) return rtk;
                try {
                    int nr = 0;
                    // Any failure here is ignored, so the getter returns "" rather than throwing
                    // when no key can be derived.
                    rtk = LicenseManager.GetRuntimeLicense(82, typeof(Mllpserver), ref nr);
                }
                catch (Exception e) {
                    //ignore potential issues in grabbing the rtk
                }
                if (rtk != null) return rtk;
                return "";
            }
            set {
                // Null or empty values leave the current key unchanged. Only "-" clears it, which
                // makes the next get try to derive a key again.
                if (value != null && value.Length > 0) rtk = value;
                if (value == "-") rtk = null;
            }
        }
        /// <summary>
        ///   Information about the component. Click to visit the product web page.
        /// </summary>
        [Description("Information about the component. Click to visit the product web page.")]
        [DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
        public string About {
            get {
                // The setter below discards its value, so this text is fixed. The DefaultValue
                // attribute is for designers only.
                return "IPWorks EDI 2020 [Build 8162]";
            }
            set {}
        }

        public delegate void OnAckInHandler(object sender, MllpserverAckInEventArgs e);
        /// <summary>
        ///   Fires immediately after receiving an acknowledgement from a client.
        /// </summary>
        [Description("Fires immediately after receiving an acknowledgement from a client.")]
        public event OnAckInHandler OnAckIn;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireAckIn(string connectionId, bool accepted) {
            // Each Fire method builds its event args only when a handler is attached. An exception
            // thrown by the handler is wrapped with code -1, reported through OnError and passed
            // to the engine. It never reaches the engine's calling thread as a raw exception.
            if (OnAckIn != null) {
                MllpserverAckInEventArgs e = new MllpserverAckInEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._Accepted = accepted;

                try {
                    OnAckIn(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the AckIn event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnAckOutHandler(object sender, MllpserverAckOutEventArgs e);
        /// <summary>
        ///   Fires immediately before sending an acknowledgement to a client.
        /// </summary>
        [Description("Fires immediately before sending an acknowledgement to a client.")]
        public event OnAckOutHandler OnAckOut;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireAckOut(string connectionId, bool[] accept) {
            // accept is a one-element array used as an in/out slot. The engine's value is shown to
            // the handler, and the handler's choice is written back into accept[0].
            if (OnAckOut != null) {
                MllpserverAckOutEventArgs e = new MllpserverAckOutEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._Accept = accept[0];

                try {
                    OnAckOut(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the AckOut event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}

                // This runs even when the handler threw. Whatever the handler set on e before the
                // exception is still written back.
                accept[0] = e._Accept;
            }
        }

        public delegate void OnConnectedHandler(object sender, MllpserverConnectedEventArgs e);
        /// <summary>
        ///   Fired immediately after a connection completes (or fails).
        /// </summary>
        [Description("Fired immediately after a connection completes (or fails).")]
        public event OnConnectedHandler OnConnected;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireConnected(string connectionId, int statusCode, string description) {
            if (OnConnected != null) {
                MllpserverConnectedEventArgs e = new MllpserverConnectedEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._StatusCode = statusCode;
                e._Description = description;

                try {
                    OnConnected(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnConnectionRequestHandler(object sender, MllpserverConnectionRequestEventArgs e);
        /// <summary>
        ///   Fired when a request for connection comes from a remote host.
        /// </summary>
        ///
        /// <remarks>
        ///   This event is fired when an incoming connection is attempted with the peer.
        /// </remarks>
        [Description("Fired when a request for connection comes from a remote host.")]
        public event OnConnectionRequestHandler OnConnectionRequest;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireConnectionRequest(string address, int port, bool[] accept) {
            // Same in/out pattern as FireAckOut. If no handler is attached, accept[0] keeps the
            // engine's own value.
            if (OnConnectionRequest != null) {
                MllpserverConnectionRequestEventArgs e = new MllpserverConnectionRequestEventArgs();
                e.Charset = this.obj.GetCharset();
                e._Address = address;
                e._Port = port;
                e._Accept = accept[0];

                try {
                    OnConnectionRequest(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the ConnectionRequest event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}

                accept[0] = e._Accept;
            }
        }

        public delegate void OnDisconnectedHandler(object sender, MllpserverDisconnectedEventArgs e);
        /// <summary>
        ///   Fired when a connection is closed.
        /// </summary>
        ///
        /// <remarks>
        ///   This event is fired when a connection is closed.
        /// </remarks>
        [Description("Fired when a connection is closed.")]
        public event OnDisconnectedHandler OnDisconnected;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireDisconnected(string connectionId, int statusCode, string description) {
            if (OnDisconnected != null) {
                MllpserverDisconnectedEventArgs e = new MllpserverDisconnectedEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._StatusCode = statusCode;
                e._Description = description;

                try {
                    OnDisconnected(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnEndTransferHandler(object sender, MllpserverEndTransferEventArgs e);
        /// <summary>
        ///   Fires after incoming HL7 data finishes transferring.
        /// </summary>
        [Description("Fires after incoming HL7 data finishes transferring.")]
        public event OnEndTransferHandler OnEndTransfer;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireEndTransfer(string connectionId) {
            if (OnEndTransfer != null) {
                MllpserverEndTransferEventArgs e = new MllpserverEndTransferEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;

                try {
                    OnEndTransfer(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnErrorHandler(object sender, MllpserverErrorEventArgs e);
        /// <summary>
        ///   Information about errors during data delivery.
        /// </summary>
        ///
        /// <remarks>
        ///   The component will throw this event whenever an exception occurs inside the class. If the <i>ErrorCode</i> is non-zero the programmer should
        /// take action to ensure proper functioning of the component. Most <i>ErrorCode</i> values are informational only and do not affect the usability of
        /// the component. If <i>ErrorCode</i> is zero, the implementer may ignore the error condition.
        /// </remarks>
        [Description("Information about errors during data delivery.")]
        public event OnErrorHandler OnError;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireError(string connectionId, int errorCode, string description) {
            // Unlike the other Fire methods, this one does not call ReportEventError when its
            // handler throws. That avoids re-entering OnError from inside OnError; the error goes
            // only to the engine.
            if (OnError != null) {
                MllpserverErrorEventArgs e = new MllpserverErrorEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._ErrorCode = errorCode;
                e._Description = description;

                try {
                    OnError(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
                    obj.SetEventError(ex_);}}}

        public delegate void OnLogHandler(object sender, MllpserverLogEventArgs e);
        /// <summary>
        ///   Provides logging information.
        /// </summary>
        ///
        /// <remarks>
        ///   The event enables you to log the progress of communication with the server.
        /// </remarks>
        [Description("Provides logging information.")]
        public event OnLogHandler OnLog;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireLog(string connectionId, int logLevel, string message, string logType) {
            if (OnLog != null) {
                MllpserverLogEventArgs e = new MllpserverLogEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._LogLevel = logLevel;
                e._Message = message;
                e._LogType = logType;

                try {
                    OnLog(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnSSLClientAuthenticationHandler(object sender, MllpserverSSLClientAuthenticationEventArgs e);
        /// <summary>
        ///   Fired when the client presents its credentials to the server.
        /// </summary>
        ///
        /// <remarks>
        ///   For the SSL and TLS protocols, the server can request the client to authenticate itself.  If the property <i>SSLAuthenticateClients</i> is
        /// set to true, this event will fire.  This event fires once per authentication.
        /// </remarks>
        [Description("Fired when the client presents its credentials to the server.")]
        public event OnSSLClientAuthenticationHandler OnSSLClientAuthentication;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
            // The certificate is passed in as raw bytes. Only the accept decision flows back to
            // the engine through accept[0].
            if (OnSSLClientAuthentication != null) {
                MllpserverSSLClientAuthenticationEventArgs e = new MllpserverSSLClientAuthenticationEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._CertEncodedB = certEncoded;
                e._CertSubject = certSubject;
                e._CertIssuer = certIssuer;
                e._Status = status;
                e._Accept = accept[0];

                try {
                    OnSSLClientAuthentication(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the SSLClientAuthentication event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}

                accept[0] = e._Accept;
            }
        }

        public delegate void OnSSLConnectionRequestHandler(object sender, MllpserverSSLConnectionRequestEventArgs e);
        /// <summary>
        ///   Fires when an SSL connection is requested.
        /// </summary>
        ///
        /// <remarks>
        ///   This event fires when a request for connection is received during an SSL negotiation (after the socket connection has already been accepted).
        /// <para>
        /// During an SSL connection the server will check the client's encryption algorithm(s). If there is an acceptable algorithm, the server will send
        /// back one of its certificates and the encryption key. The event parameters can be used to enable the appropriate encryption module for the chosen
        /// certificate.
        /// </para>
        /// </remarks>
        [Description("Fires when an SSL connection is requested.")]
        public event OnSSLConnectionRequestHandler OnSSLConnectionRequest;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLConnectionRequest(string connectionId, string supportedCipherSuites, string supportedSignatureAlgs, int[] certStoreType, string[] certStore, string[] certPassword, string[] certSubject) {
            // Each array is a one-element in/out slot. A handler may choose the certificate store
            // type, store, password and subject for this connection, and all four are copied back
            // after the handler returns, even if it threw.
            if (OnSSLConnectionRequest != null) {
                MllpserverSSLConnectionRequestEventArgs e = new MllpserverSSLConnectionRequestEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._SupportedCipherSuites = supportedCipherSuites;
                e._SupportedSignatureAlgs = supportedSignatureAlgs;
                e._CertStoreType = certStoreType[0];
                e._CertStore = certStore[0];
                e._CertPassword = certPassword[0];
                e._CertSubject = certSubject[0];

                try {
                    OnSSLConnectionRequest(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the SSLConnectionRequest event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}

                certStoreType[0] = e._CertStoreType;
                certStore[0] = e._CertStore;
                certPassword[0] = e._CertPassword;
                certSubject[0] = e._CertSubject;
            }
        }

        public delegate void OnSSLStatusHandler(object sender, MllpserverSSLStatusEventArgs e);
        /// <summary>
        ///   Shows the progress of the secure connection.
        /// </summary>
        ///
        /// <remarks>
        ///   This event is fired to show the progress of the secure connection. It only includes fatal or other important alerts, and for this reason logging
        /// should be done through the OnLog event.
        /// </remarks>
        [Description("Shows the progress of the secure connection.")]
        public event OnSSLStatusHandler OnSSLStatus;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLStatus(string connectionId, string message) {
            if (OnSSLStatus != null) {
                MllpserverSSLStatusEventArgs e = new MllpserverSSLStatusEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._Message = message;

                try {
                    OnSSLStatus(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnStartTransferHandler(object sender, MllpserverStartTransferEventArgs e);
        /// <summary>
        ///   Fires before incoming HL7 data begins transferring.
        /// </summary>
        [Description("Fires before incoming HL7 data begins transferring.")]
        public event OnStartTransferHandler OnStartTransfer;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireStartTransfer(string connectionId) {
            if (OnStartTransfer != null) {
                MllpserverStartTransferEventArgs e = new MllpserverStartTransferEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;

                try {
                    OnStartTransfer(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        public delegate void OnTransferHandler(object sender, MllpserverTransferEventArgs e);
        /// <summary>
        ///   Fires during incoming data transfer.
        /// </summary>
        [Description("Fires during incoming data transfer.")]
        public event OnTransferHandler OnTransfer;
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireTransfer(string connectionId, long bytesTransferred, byte[] data) {
            // bytesTransferred and data are passed through unchanged. The data array is handed to
            // the handler without copying.
            if (OnTransfer != null) {
                MllpserverTransferEventArgs e = new MllpserverTransferEventArgs();
                e.Charset = this.obj.GetCharset();
                e._ConnectionId = connectionId;
                e._BytesTransferred = bytesTransferred;
                e._dataB = data;

                try {
                    OnTransfer(this, e);
                }
                catch(Exception ex) {
                    EngineException ex_ = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
                    ReportEventError(ex_);
                    obj.SetEventError(ex_);}}}

        /// <summary>
        /// The OnError args built here carry only the code and description. Charset and
        /// ConnectionId are left unset because no connection context is available at this point.
        /// </summary>
        private void ReportEventError(EngineException ce) {
            if(OnError!=null) {
                MllpserverErrorEventArgs e = new MllpserverErrorEventArgs();
                e._ErrorCode = ce.GetCode();
                e._Description = ce.GetDescription();
                this.OnError(this, e);
            }
        }

        /// <summary>
        /// These completion events are raised only by the matching *Async methods. ErrorCode stays
        /// at its default when the operation succeeds.
        /// </summary>
        public delegate void OnDisconnectCompletedHandler(object sender, MllpserverAsyncCompletedEventArgs e);
        public event OnDisconnectCompletedHandler DisconnectCompleted;
        public delegate void OnSendCompletedHandler(object sender, MllpserverAsyncCompletedEventArgs e);
        public event OnSendCompletedHandler SendCompleted;
        public delegate void OnShutdownCompletedHandler(object sender, MllpserverAsyncCompletedEventArgs e);
        public event OnShutdownCompletedHandler ShutdownCompleted;

        /// <summary>
        ///   Gets or sets an object that can be used to synchronize access to this component.
        /// </summary>
        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public object SyncRoot {
            // Reads and writes the engine's lock object. Replacing it changes what the engine
            // locks on.
            get {
                return this.obj.GetSyncRoot();
            }
            set {
                this.obj.SetSyncRoot(value);
            }
        }

        /// <summary>
        ///   A map of connected clients.
        /// </summary>
        ///
        /// <remarks>
        ///   This is the collection of connected clients. Use this property to inspect client attributes and call the <i>Disconnect</i> method.
        /// </remarks>
        [Category("MLLPServer")]
        [Description("A map of connected clients.")]
        public MLLPConnectionMap Connections {
            get {
                try {
                    // Each get returns a new wrapper around the engine's current connection map.
                    return new MLLPConnectionMap(this.obj.GetConnections());
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   An initial timeout value to be used by incoming connections.
        /// </summary>
        ///
        /// <remarks>
        ///   When the component is being used to listen for incoming MLLP connections, an initial timeout value is assigned to the connection object.
        /// <para>
        /// If DefaultTimeout is 0, the connection will not automatically be terminated.
        /// </para>
        /// </remarks>
        [DefaultValue(0)]
        [Category("MLLPServer")]
        [Description("An initial timeout value to be used by incoming connections.")]
        public int DefaultTimeout {
            get {
                try {
                    return this.obj.GetDefaultTimeout();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetDefaultTimeout(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   When True, KEEPALIVE packets are enabled (for long connections).
        /// </summary>
        [DefaultValue(false)]
        [Category("MLLPServer")]
        [Description("When True, KEEPALIVE packets are enabled (for long connections).")]
        public bool KeepAlive {
            get {
                try {
                    return this.obj.GetKeepAlive();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetKeepAlive(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   If True, the component accepts incoming connections on LocalPort.
        /// </summary>
        ///
        /// <remarks>
        ///   If True, the component accepts incoming connections on LocalPort. Incoming connections fire the OnConnectionRequest event.
        /// </remarks>
        [DefaultValue(false)]
        [Category("MLLPServer")]
        [Description("If True, the component accepts incoming connections on LocalPort.")]
        public bool Listening {
            get {
                try {
                    return this.obj.GetListening();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetListening(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
        /// </summary>
        ///
        /// <remarks>
        ///   This property is used to indicate a specific network interface (local host) on which connections are established or accepted.
        /// <para>
        /// An IP host can be assigned more than one IP address, but sockets can only be bound to one IP address at a time. With this field, the user can set
        /// the specific local IP interface where the connection should be established (or accepted).
        /// </para>
        /// <para>
        /// For each connection established, the wildcard \"ANY\" local host can be specified to the OS to select the local host.  This is also the default
        /// action if <i>LocalHost</i> is not assigned. If an empty string (\"\") is assigned to this property, then the \"ANY\" local host is assigned
        /// instead.
        /// </para>
        /// <para>
        /// Although the \"ANY\" local host can be reasserted through the <i>LocalHost</i> property, once a specific IP interface is assigned it does not
        /// automatically revert back to \"ANY\" unless it is assigned an empty string (\"\").
        /// </para>
        /// </remarks>
        [DefaultValue("")]
        [Category("MLLPServer")]
        [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
        public string LocalHost {
            get {
                try {
                    return this.obj.GetLocalHost();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetLocalHost(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   The TCP port in the local host where the component listens.
        /// </summary>
        ///
        /// <remarks>
        ///   The TCP port to listen on. This port will be bound and incoming connections received on this port will fire the OnConnectionRequest event.
        /// </remarks>
        [DefaultValue(0)]
        [Category("MLLPServer")]
        [Description("The TCP port in the local host where the component listens.")]
        public int LocalPort {
            get {
                try {
                    return this.obj.GetLocalPort();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetLocalPort(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   If true, the server asks the client(s) for a certificate.
        /// </summary>
        ///
        /// <remarks>
        ///   This property determines whether server applications should request that the client provide its own certificate.
        /// <para>
        /// If SSLAuthenticateClients is true, the server asks the client(s) to provide a certificate that authenticates them. If SSLAuthenticateClients is false, the client is anonymous.
        /// </para>
        /// <para>
        /// When the client presents its certificate credentials, the component fires the OnSSLClientAuthentication event.
        /// </para>
        /// </remarks>
        [DefaultValue(false)]
        [Category("MLLPServer")]
        [Description("If true, the server asks the client(s) for a certificate.")]
        public bool SSLAuthenticateClients {
            get {
                try {
                    return this.obj.GetSSLAuthenticateClients();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetSSLAuthenticateClients(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   The certificate to be used during SSL negotiation.
        /// </summary>
        ///
        /// <remarks>
        ///   This property includes information on the certificate to be used if SSL is enabled.
        /// <para>
        /// For a comprehensive list of the certificate properties please see the Certificate type.
        /// </para>
        /// </remarks>
        [Category("MLLPServer")]
        [Description("The certificate to be used during SSL negotiation.")]
        public Certificate SSLCert {
            get {
                try {
                    // A null engine handle comes back as null, and setting null clears the
                    // certificate in the engine.
                    CertificateHandle value = this.obj.GetSSLCert(); return (value == null) ? null : new Certificate(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetSSLCert(value != null ? value.Unwrap() : null);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }
        /// <summary>
        ///   This method only exists in order to signal to certain tools that the property should default to not persisting.
        /// </summary>
        /// <remarks>
        ///   This method is not meant for programmatic use.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert() {
            // Used by designers so the certificate is persisted only when one is set.
            return this.SSLCert != null;
        }

        /// <summary>
        ///   Whether TLS/SSL is enabled.
        /// </summary>
        ///
        /// <remarks>
        ///   This property indicates whether or not SSL/TLS is enabled.
        /// </remarks>
        [DefaultValue(false)]
        [Category("MLLPServer")]
        [Description("Whether TLS/SSL is enabled.")]
        public bool SSLEnabled {
            get {
                try {
                    return this.obj.GetSSLEnabled();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetSSLEnabled(value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        /// <summary>
        ///   The MLLP version to use.
        /// </summary>
        ///
        /// <remarks>
        ///   This property controls the variant of the MLLP protocol.
        /// </remarks>
        [DefaultValue(MllpserverVersions.mvVersion2)]
        [Category("MLLPServer")]
        [Description("The MLLP version to use.")]
        public MllpserverVersions Version {
            get {
                try {
                    // The enum maps directly to the engine's integer value in both directions.
                    return (MllpserverVersions) this.obj.GetVersion();
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
            set {
                try {
                    this.obj.SetVersion((int) value);
                }
                catch (EngineException ex) {
                    throw new IPWorksEDIMllpserverException(ex);
                }
            }
        }

        ///<exclude/>
        public string Config(string configurationString) {
            // These four keys are answered locally before the license check, so reading them never
            // triggers DoLicenseCheck.
            if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
            if (configurationString == "BuildInfo") return "20.0.8162";
            if (configurationString == "MajorVersion") return "20";
            if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(82, typeof(Mllpserver), rtk, "");
            // Any other key runs the deferred license check once and is then passed to the engine.
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            string retval;
            try {
                retval = this.obj.Config(configurationString);
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
            return retval;
        }

        /// <summary>
        /// Drops the connection with a particular client.
        /// </summary>
        ///
        /// <remarks>
        /// Drops the connection with the client.
        ///
        /// In cases where OnDisconnected does not fire after Disconnect is invoked, Reset may be used to force the removal of any remaining client state information.
        /// </remarks>
        public void Disconnect(string connectionId) {
            // Every public method runs the deferred license check once before calling the engine.
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            try {
                this.obj.Disconnect(connectionId);
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
        }
        ///<exclude/>
        public System.Threading.Tasks.Task DisconnectAsync(string connectionId) {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            // Only one *Async call may be pending on an instance at a time. The name is shared by
            // DisconnectAsync, SendAsync and ShutdownAsync, so a second async call throws until
            // the first has finished.
            if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "DisconnectAsync";
            return System.Threading.Tasks.Task.Run(
            () => {
                EngineException exception = null;
                try {
                    this.obj.Disconnect(connectionId);
                }
                catch (EngineException ex) {
                    exception = ex;
                    // The return still runs the finally block. The EngineException is not
                    // rethrown, so the Task completes normally and the failure is reported only
                    // through the error code and description in DisconnectCompleted.
                    return;
                }
                finally {
                    // The pending name is cleared before the completion handler runs, so that
                    // handler may start another async call.
                    asyncMethodName = "";
                    if(DisconnectCompleted != null) {
                        MllpserverAsyncCompletedEventArgs e = new MllpserverAsyncCompletedEventArgs();
                        if (exception != null) {
                            e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription();
                        }
                        this.DisconnectCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        /// Processes events from the internal message queue.
        /// </summary>
        ///
        /// <remarks>
        /// This method processes events in the internal queue. All the events will be returned to your application through their regular event handlers.
        /// </remarks>
        public void DoEvents() {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            try {
                this.obj.DoEvents();
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
        }

        /// <summary>
        /// Interrupts the current data transfer.
        /// </summary>
        public void Interrupt(string connectionId) {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            try {
                this.obj.Interrupt(connectionId);
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
        }

        /// <summary>
        /// Cancels any event related connection state information.
        /// </summary>
        ///
        /// <remarks>
        /// In cases where closing a connection drops the socket connection without triggering <i>OnDisconnected</i>, <i>Reset</i> may be used to remove any associated connection state information. This method will not affect the underlying socket connection, as this should already be closed.
        /// </remarks>
        public void Reset() {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            try {
                // Reset only forgets connections whose socket is already closed; the settings stay.
                this.obj.ResetSessionDefaults();
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
        }

        /// <summary>
        /// Sends data to a particular client.
        /// </summary>
        ///
        /// <remarks>
        /// Sends a message to a particular client.
        /// </remarks>
        public void Send(string connectionId) {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            try {
                this.obj.Send(connectionId);
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
        }
        ///<exclude/>
        public System.Threading.Tasks.Task SendAsync(string connectionId) {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "SendAsync";
            // Runs on the thread pool and follows the same pattern as DisconnectAsync. Engine
            // errors surface in SendCompleted, not in the Task.
            return System.Threading.Tasks.Task.Run(
            () => {
                EngineException exception = null;
                try {
                    this.obj.Send(connectionId);
                }
                catch (EngineException ex) {
                    exception = ex;
                    return;
                }
                finally {
                    asyncMethodName = "";
                    if(SendCompleted != null) {
                        MllpserverAsyncCompletedEventArgs e = new MllpserverAsyncCompletedEventArgs();
                        if (exception != null) {
                            e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription();
                        }
                        this.SendCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        /// Disconnects all active connections and cancels any pending reads or writes.
        /// </summary>
        ///
        /// <remarks>
        /// This method imediatelly cancels any pending reads/writes of all connected clients if <i>Listening</i> is True.
        /// If <i>Listening</i> is True, it will disconnect all active clients.
        /// </remarks>
        public void Shutdown() {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            try {
                this.obj.Shutdown();
            }
            catch (EngineException ex) {
                throw new IPWorksEDIMllpserverException(ex);
            }
        }
        ///<exclude/>
        public System.Threading.Tasks.Task ShutdownAsync() {
            if (!rtk_pass) { DoLicenseCheck(); rtk_pass=true; }
            if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "ShutdownAsync";
            // Runs on the thread pool. The pending name is cleared in finally before
            // ShutdownCompleted fires, and engine errors appear only in that event's args.
            return System.Threading.Tasks.Task.Run(
            () => {
                EngineException exception = null;
                try {
                    this.obj.Shutdown();
                }
                catch (EngineException ex) {
                    exception = ex;
                    return;
                }
                finally {
                    asyncMethodName = "";
                    if(ShutdownCompleted != null) {
                        MllpserverAsyncCompletedEventArgs e = new MllpserverAsyncCompletedEventArgs();
                        if (exception != null) {
                            e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription();
                        }
                        this.ShutdownCompleted(this, e);
                    }
                }
            });
        }
    }
}
