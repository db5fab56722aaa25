/*
 * Wraps an engine object of type Ibe200.Database.GisbSender in a designer-friendly Component. Most
 * public properties forward to a matching getter or setter on that object and rethrow any
 * EngineException as an IPWorksEDIGisbsenderException. The engine receives this instance at
 * construction and calls back into the public Fire* methods, which package the values into
 * event-args objects and raise the matching events. Before the first call to Config (for keys it
 * does not answer itself), DoEvents, Post, Reset, SetPGPParam or SetUploadStream, a one-time
 * license check runs unless the string constructor already ran it. PostAsync and SetPGPParamAsync
 * run the engine call on a thread-pool task, allow only one of the two at a time, and report the
 * outcome through PostCompleted or SetPGPParamCompleted.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Builds and posts GISB/NAESB EDI messages over HTTP, with optional PGP signing and encryption.
    /// </summary>
    public class Gisbsender : Component, Ibe200.Database.ISessionLifecycleEvents, Ibe200.Database.IBaseEvents
    {
        /// <summary>
        /// Engine instance that holds all protocol state; the properties and methods below read and
        /// change it, and MyDispose releases it. It is created with a reference to this wrapper so
        /// that it can invoke the Fire* callbacks.
        /// </summary>
        private Ibe200.Database.GisbSender obj;
        /// <summary>
        /// Lock object handed to the engine at construction; the SyncRoot property reads the
        /// engine's current sync root, which the SyncRoot setter can later replace.
        /// </summary>
        private object syncObj;
        /// <summary>
        /// Runtime license key, set by the string constructor or the RuntimeLicense setter and
        /// filled lazily by the RuntimeLicense getter; DoLicenseCheck and the "LicenseInfo" branch
        /// of Config pass it to the license manager.
        /// </summary>
        private string rtk;
        /// <summary>
        /// Becomes true once the license check has run; it is set to true after DoLicenseCheck
        /// returns, whether or not the LicenseException branch was taken, so the check happens at
        /// most once per instance along these paths.
        /// </summary>
        private bool rtk_pass;
        /// <summary>
        /// Context object given to the object constructor; it is only stored here.
        /// </summary>
        private object uiContext;
        private static bool IsAndroid;
        private static System.Reflection.Assembly UIAssembly;

        /// <summary>
        /// Gisbsender class constructor.
        /// </summary>
        public Gisbsender() : this("")
        {
        }

        /// <summary>
        /// Chains to the string constructor with an empty key, so no license check runs during
        /// construction; it is deferred to the first gated method call, and the context is stored
        /// only after the engine is set up.
        /// </summary>
        public Gisbsender(object context) : this("")
        {
            uiContext = context;
        }

        /// <summary>
        /// Name of the async method whose task is still running, or empty when none is. PostAsync
        /// and SetPGPParamAsync share this one field, so one of them blocks the other until its
        /// task's finally block clears it.
        /// </summary>
        private string asyncMethodName = "";

        /// <summary>
        /// Gisbsender class constructor with license key.
        /// </summary>
        public Gisbsender(string rtk)
        {
            // An EngineException thrown while the engine is created or while defaults are applied
            // is swallowed so that construction still completes; the setters after the failing one
            // are then skipped and keep the engine's own values.
            try
            {
                syncObj = new object();
                // Passing this lets the engine raise the Fire* callbacks on this wrapper; syncObj
                // becomes the engine's initial sync root.
                obj = new Ibe200.Database.GisbSender(this, syncObj);
                // The defaults applied here match the DefaultValue attributes on the corresponding
                // properties, for example "1.6" for GISBVersion and 60 for Timeout, so designer
                // reset and serialization agree with a freshly built instance.
                obj.SetDataFrom("");
                obj.SetDataTo("");
                obj.SetEncrypted(false);
                obj.SetVersion("1.6");
                obj.SetLogFilePattern("");
                // Initial value of ReceiptSecurity; the same literal appears in that property's
                // DefaultValue attribute and must be changed in both places together.
                obj.SetSecuritySelection("signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5");
                obj.SetReceiptTo("");
                obj.SetReceiptReportType("gisb-acknowledgement-receipt");
                obj.SetSigned(false);
                obj.SetSubject("");
                obj.SetTimeout(60);
                obj.SetUrl("");
                // Initial UserAgent header value; it matches the UserAgent property's DefaultValue
                // attribute.
                obj.SetUserAgent("IPWorks EDI GISBSender Component - www.vendor.example");
            }
            catch (Ibe200.Database.EngineException)
            {
            }
            // With a null or empty key no check happens here and rtk_pass stays false, so the
            // first gated method call performs the check instead; with a non-empty key the check
            // runs now and later calls skip it.
            if (rtk != null && rtk.Length > 0)
            {
                this.rtk = rtk;
                DoLicenseCheck();
                rtk_pass = true;
            }
        }

        /// <summary>
        /// Called from Dispose; frees the engine's resources.
        /// </summary>
        private void MyDispose()
        {
            obj.Dispose();
        }

        /// <summary>
        /// Dispose removes the component and its resources from memory.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The finally block guarantees base.Dispose runs even if disposing the engine throws,
            // so Component cleanup such as removal from its container still happens.
            try
            {
                MyDispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Asks the license manager to validate rtk for this type. Only LicenseException is caught:
        /// its message and a title go to ShowTrialDialog and rtk_pass is set, while any other
        /// exception type propagates to the caller of the gated method.
        /// </summary>
        private void DoLicenseCheck()
        {
            try
            {
                Ibe200.Database.LicenseManager.CheckLicense(97, typeof(Gisbsender), rtk);
            }
            catch (Ibe200.Database.LicenseException licenseError)
            {
                string s = "IPWorks EDI 2020 (Gisbsender)";
                string s1 = licenseError.Message;
                ShowTrialDialog(s1, s);
                rtk_pass = true;
            }
        }

        /// <summary>
        /// Receives the error message and title from DoLicenseCheck's LicenseException handler; its
        /// body is empty, so nothing is displayed and execution continues.
        /// </summary>
        private void ShowTrialDialog(string error, string title)
        {
        }

        /// <summary>
        /// The license key for the runtime version (will be blank if this is a development version).
        /// </summary>
        [DefaultValue("")]
        [Category("GISBSender")]
        [Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense
        {
            // Returns the stored key when it is non-empty. Otherwise it queries the license
            // manager and caches the result in rtk, ignoring any exception from that call. If rtk
            // is still null afterwards the getter returns "" instead of null, so callers never
            // receive null.
            get
            {
                if (rtk != null && rtk.Length > 0)
                {
                    return rtk;
                }
                try
                {
                    // Required ref argument for GetRuntimeLicense; only the returned string is
                    // used.
                    int integer1 = 0;
                    rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(97, typeof(Gisbsender), ref integer1);
                }
                catch (Exception)
                {
                }
                if (rtk != null)
                {
                    return rtk;
                }
                return "";
            }
            // Null or empty values leave rtk unchanged. The value "-" clears the key: it is first
            // stored because it is non-empty, then replaced by null, so the next RuntimeLicense
            // get queries the license manager again.
            set
            {
                if (value != null && value.Length > 0)
                {
                    rtk = value;
                }
                if (value == "-")
                {
                    rtk = null;
                }
            }
        }

        /// <summary>
        /// Information about the component.
        /// </summary>
        [Description("Information about the component. Click to visit the product web page.")]
        [DefaultValue("IPWorks EDI 2020 - www.vendor.example")]
        public string About
        {
            // Returns a fixed build string; the setter below discards any value assigned to it.
            get
            {
                return "IPWorks EDI 2020 [Build 8162]";
            }
            set
            {
            }
        }

        /// <summary>
        /// Fired immediately after a connection completes (or fails).
        /// </summary>
        [Description("Fired immediately after a connection completes (or fails).")]
        public event Gisbsender.OnConnectedHandler OnConnected;

        /// <summary>
        /// Engine callback. When no handler is attached it returns without building arguments. A
        /// handler exception is wrapped with code -1, reported to OnError subscribers through
        /// ReportEventError, and then handed to obj.RaiseError so that the engine receives the
        /// failure too. All the Fire* methods except FireError follow this pattern.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireConnected(int statusCode, string description)
        {
            if (OnConnected != null)
            {
                // Each event-args object gets the engine's current charset so that any string
                // views it offers can decode its byte fields consistently.
                GisbsenderConnectedEventArgs e = new GisbsenderConnectedEventArgs();
                e.Charset = obj.GetCharset();
                e._StatusCode = statusCode;
                e._Description = description;
                try
                {
                    OnConnected.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Connected event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired when a connection is closed.
        /// </summary>
        [Description("Fired when a connection is closed.")]
        public event Gisbsender.OnDisconnectedHandler OnDisconnected;

        /// <summary>
        /// Engine callback raised when the connection closes; the status code and description are
        /// passed through unchanged, and handler exceptions are treated as in FireConnected.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireDisconnected(int statusCode, string description)
        {
            if (OnDisconnected != null)
            {
                GisbsenderDisconnectedEventArgs e = new GisbsenderDisconnectedEventArgs();
                e.Charset = obj.GetCharset();
                e._StatusCode = statusCode;
                e._Description = description;
                try
                {
                    OnDisconnected.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Disconnected event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired when a document finishes transferring.
        /// </summary>
        [Description("Fired when a document finishes transferring.")]
        public event Gisbsender.OnEndTransferHandler OnEndTransfer;

        /// <summary>
        /// Engine callback marking the end of a transfer; the direction value from the engine is
        /// passed through unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireEndTransfer(int direction)
        {
            if (OnEndTransfer != null)
            {
                GisbsenderEndTransferEventArgs e = new GisbsenderEndTransferEventArgs();
                e.Charset = obj.GetCharset();
                e._Direction = direction;
                try
                {
                    OnEndTransfer.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Information about errors during data delivery.
        /// </summary>
        [Description("Information about errors during data delivery.")]
        public event Gisbsender.OnErrorHandler OnError;

        /// <summary>
        /// Engine callback for delivery errors. Unlike the other Fire methods, a handler exception
        /// goes only to obj.RaiseError and not to ReportEventError, because ReportEventError would
        /// invoke the same OnError handler that just threw.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireError(int errorCode, string description)
        {
            if (OnError != null)
            {
                GisbsenderErrorEventArgs e = new GisbsenderErrorEventArgs();
                e.Charset = obj.GetCharset();
                e._ErrorCode = errorCode;
                e._Description = description;
                try
                {
                    OnError.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired every time a header line comes in.
        /// </summary>
        [Description("Fired every time a header line comes in.")]
        public event Gisbsender.OnHeaderHandler OnHeader;

        /// <summary>
        /// Engine callback invoked once for each header line, with the field name and value kept as
        /// separate strings.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireHeader(string field, string value)
        {
            if (OnHeader != null)
            {
                GisbsenderHeaderEventArgs e = new GisbsenderHeaderEventArgs();
                e.Charset = obj.GetCharset();
                e._Field = field;
                e._Value = value;
                try
                {
                    OnHeader.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Header event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired with log information while processing a message.
        /// </summary>
        [Description("Fired with log information while processing a message.")]
        public event Gisbsender.OnLogHandler OnLog;

        /// <summary>
        /// Engine callback for log output; the message is kept as raw bytes in _LogMessageB, and
        /// the charset set on the args goes with them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireLog(string logType, byte[] logMessage)
        {
            if (OnLog != null)
            {
                GisbsenderLogEventArgs e = new GisbsenderLogEventArgs();
                e.Charset = obj.GetCharset();
                e._LogType = logType;
                e._LogMessageB = logMessage;
                try
                {
                    OnLog.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Log event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired for every cookie set by the server.
        /// </summary>
        [Description("Fired for every cookie set by the server.")]
        public event Gisbsender.OnSetCookieHandler OnSetCookie;

        /// <summary>
        /// Engine callback invoked once for each cookie the server sets; all six cookie attributes
        /// are copied onto the args before the handler runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (OnSetCookie != null)
            {
                GisbsenderSetCookieEventArgs e = new GisbsenderSetCookieEventArgs();
                e.Charset = obj.GetCharset();
                e._Name = name;
                e._Value = value;
                e._Expires = expires;
                e._Domain = domain;
                e._Path = path;
                e._Secure = secure;
                try
                {
                    OnSetCookie.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SetCookie event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired after the server presents its certificate to the client.
        /// </summary>
        [Description("Fired after the server presents its certificate to the client.")]
        public event Gisbsender.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

        /// <summary>
        /// The accept argument is a one-element array used as an in/out flag. Its current value
        /// seeds e._Accept, the handler may change it, and the result is written back for the
        /// engine. For example, if the engine passes {false} and the handler sets Accept to true,
        /// accept[0] is true when this method returns.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            if (OnSSLServerAuthentication != null)
            {
                GisbsenderSSLServerAuthenticationEventArgs e = new GisbsenderSSLServerAuthenticationEventArgs();
                e.Charset = obj.GetCharset();
                e._CertEncodedB = certEncoded;
                e._CertSubject = certSubject;
                e._CertIssuer = certIssuer;
                e._Status = status;
                e._Accept = accept[0];
                try
                {
                    OnSSLServerAuthentication.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
                // The write-back sits after the try/catch, so a decision a handler made before
                // throwing is still returned to the engine.
                accept[0] = e._Accept;
            }
        }

        /// <summary>
        /// Shows the progress of the secure connection.
        /// </summary>
        [Description("Shows the progress of the secure connection.")]
        public event Gisbsender.OnSSLStatusHandler OnSSLStatus;

        /// <summary>
        /// Engine callback carrying one progress message about the secure connection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLStatus(string message)
        {
            if (OnSSLStatus != null)
            {
                GisbsenderSSLStatusEventArgs e = new GisbsenderSSLStatusEventArgs();
                e.Charset = obj.GetCharset();
                e._Message = message;
                try
                {
                    OnSSLStatus.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired when a document starts transferring (after the headers).
        /// </summary>
        [Description("Fired when a document starts transferring (after the headers).")]
        public event Gisbsender.OnStartTransferHandler OnStartTransfer;

        /// <summary>
        /// Engine callback raised once the headers have been handled and the body transfer begins;
        /// the direction is passed through unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireStartTransfer(int direction)
        {
            if (OnStartTransfer != null)
            {
                GisbsenderStartTransferEventArgs e = new GisbsenderStartTransferEventArgs();
                e.Charset = obj.GetCharset();
                e._Direction = direction;
                try
                {
                    OnStartTransfer.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Fired while a document transfers (delivers document).
        /// </summary>
        [Description("Fired while a document transfers (delivers document).")]
        public event Gisbsender.OnTransferHandler OnTransfer;

        /// <summary>
        /// Engine callback raised repeatedly during a transfer with the running byte count, percent
        /// complete and the current chunk of data as raw bytes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (OnTransfer != null)
            {
                GisbsenderTransferEventArgs e = new GisbsenderTransferEventArgs();
                e.Charset = obj.GetCharset();
                e._Direction = direction;
                e._BytesTransferred = bytesTransferred;
                e._PercentDone = percentDone;
                e._TextB = text;
                try
                {
                    OnTransfer.Invoke(this, e);
                }
                catch (Exception _ex)
                {
                    Ibe200.Database.EngineException ce = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
                    ReportEventError(ce);
                    obj.RaiseError(ce);
                }
            }
        }

        /// <summary>
        /// Turns a wrapped handler exception into an error notification by copying its code and
        /// description into new error args and invoking OnError directly. There is no try/catch
        /// here, so an exception thrown by the OnError handler escapes from the calling Fire
        /// method's catch block.
        /// </summary>
        private void ReportEventError(Ibe200.Database.EngineException ce)
        {
            if (OnError != null)
            {
                GisbsenderErrorEventArgs e = new GisbsenderErrorEventArgs();
                e._ErrorCode = ce.GetCode();
                e._Description = ce.GetDescription();
                OnError.Invoke(this, e);
            }
        }

        /// <summary>
        /// Raised from the PostAsync worker thread, never from the caller's thread, after the post
        /// finishes with or without an error.
        /// </summary>
        public event Gisbsender.OnPostCompletedHandler PostCompleted;

        /// <summary>
        /// Raised from the SetPGPParamAsync worker thread after the engine call returns or fails.
        /// </summary>
        public event Gisbsender.OnSetPGPParamCompletedHandler SetPGPParamCompleted;

        /// <summary>
        /// Gets or sets an object that can be used to synchronize access to this component.
        /// </summary>
        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public object SyncRoot
        {
            // Reads and replaces the engine's sync root; the initial value is the syncObj created
            // in the constructor.
            get
            {
                return obj.GetSyncRoot();
            }
            set
            {
                obj.SetSyncRoot(value);
            }
        }

        /// <summary>
        /// Collection of cookies.
        /// </summary>
        [Category("GISBSender")]
        [Description("Collection of cookies.")]
        public HTTPCookieList Cookies
        {
            // Each get builds a new HTTPCookieList over the engine's cookie collection, so
            // separate reads return separate wrapper objects over the same underlying data.
            get
            {
                try
                {
                    return new HTTPCookieList(obj.GetCookies(), false);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Collection of extra data elements for the outgoing request.
        /// </summary>
        [Category("GISBSender")]
        [Description("Collection of extra data elements for the outgoing request.")]
        public GISBElementList DataElements
        {
            get
            {
                try
                {
                    // Backed by the engine's custom-header collection; a new GISBElementList
                    // wrapper is created on every read.
                    return new GISBElementList(obj.GetCustomHeaders(), false);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The identity of the sending system.
        /// </summary>
        [Category("GISBSender")]
        [Description("The identity of the sending system.")]
        [DefaultValue("")]
        public string DataFrom
        {
            // Sending-side identity, stored in the engine by SetDataFrom; the constructor
            // initializes it to "".
            get
            {
                try
                {
                    return obj.GetDataFrom();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetDataFrom(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The identity of the receiving system.
        /// </summary>
        [Category("GISBSender")]
        [Description("The identity of the receiving system.")]
        [DefaultValue("")]
        public string DataTo
        {
            // Receiving-side identity, stored in the engine by SetDataTo; the constructor
            // initializes it to "".
            get
            {
                try
                {
                    return obj.GetDataTo();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetDataTo(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Whether or not to encrypt the data.
        /// </summary>
        [Category("GISBSender")]
        [Description("Whether or not to encrypt the data.")]
        [DefaultValue(false)]
        public bool EncryptData
        {
            // Maps to the engine's encrypted flag, which the constructor sets to false.
            get
            {
                try
                {
                    return obj.GetEncrypted();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetEncrypted(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// A set of properties related to firewall access.
        /// </summary>
        [Category("GISBSender")]
        [Description("A set of properties related to firewall access.")]
        public Firewall Firewall
        {
            // A null engine handle is returned as null; otherwise a fresh Firewall wrapper is
            // created on each read. The setter unwraps the given object, or passes null through
            // when it receives null.
            get
            {
                try
                {
                    Ibe200.Database.FirewallHandle _gx = obj.GetFirewall();
                    return _gx == null ? null : new Firewall(_gx);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetFirewall(value == null ? null : value.Unwrap());
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern that designer serialization looks for; it
        /// reads the Firewall property, so it builds a wrapper each time it is asked.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeFirewall()
        {
            return this.Firewall != null;
        }

        /// <summary>
        /// The EDI Payload of the message.
        /// </summary>
        [Category("GISBSender")]
        [Description("The EDI Payload of the message.")]
        public GISBData GISBData
        {
            get
            {
                try
                {
                    // Wraps the engine's EdiFile handle. As with Firewall, null stays null in both
                    // directions and each get returns a new wrapper.
                    Ibe200.Database.EdiFile _gx = obj.GetEdiData();
                    return _gx == null ? null : new GISBData(_gx);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetEdiData(value == null ? null : value.Unwrap());
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Designer serialization includes GISBData only when the engine currently holds a payload
        /// handle.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeGISBData()
        {
            return this.GISBData != null;
        }

        /// <summary>
        /// The version of GISB/NAESB being used.
        /// </summary>
        [Category("GISBSender")]
        [Description("The version of GISB/NAESB being used.")]
        [DefaultValue("1.6")]
        public string GISBVersion
        {
            // Maps to the engine's version string, which the constructor sets to "1.6".
            get
            {
                try
                {
                    return obj.GetVersion();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetVersion(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
        /// </summary>
        [Category("GISBSender")]
        [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
        [DefaultValue("")]
        public string LocalHost
        {
            // Local interface used for outgoing connections; the value is forwarded to the engine
            // as given.
            get
            {
                try
                {
                    return obj.GetLocalHost();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetLocalHost(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The path to a directory for logging.
        /// </summary>
        [Category("GISBSender")]
        [Description("The path to a directory for logging.")]
        [DefaultValue("")]
        public string LogDirectory
        {
            // Reads and writes the engine's log file pattern value.
            get
            {
                try
                {
                    return obj.GetLogFilePattern();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetLogFilePattern(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The log file written.
        /// </summary>
        [Category("GISBSender")]
        [Description("The log file written.")]
        [DefaultValue("")]
        public string LogFile
        {
            // Read-only; the value comes from the engine's GetLogDirectory.
            get
            {
                try
                {
                    return obj.GetLogDirectory();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// A set of properties related to proxy access.
        /// </summary>
        [Category("GISBSender")]
        [Description("A set of properties related to proxy access.")]
        public Proxy Proxy
        {
            get
            {
                try
                {
                    // Same wrapping rule as Firewall: a null handle gives null, otherwise a new
                    // Proxy wrapper is created on each read.
                    Ibe200.Database.ProxyHandle _gx = obj.GetProxy();
                    return _gx == null ? null : new Proxy(_gx);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetProxy(value == null ? null : value.Unwrap());
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Lets designer serialization skip Proxy when the engine has no proxy handle.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeProxy()
        {
            return this.Proxy != null;
        }

        /// <summary>
        /// [1.6] Used to indicate the security options requested for the receipt.
        /// </summary>
        [Category("GISBSender")]
        [Description("[1.6] Used to indicate the security options requested for the receipt.")]
        [DefaultValue("signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5")]
        public string ReceiptSecurity
        {
            // Maps to the engine's security-selection string; it starts as the value set in the
            // constructor.
            get
            {
                try
                {
                    return obj.GetSecuritySelection();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetSecuritySelection(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// [1.6] Indicates the protocol used to sign the receipt.
        /// </summary>
        [Category("GISBSender")]
        [Description("[1.6] Indicates the protocol used to sign the receipt.")]
        [DefaultValue("")]
        public string ReceiptSigningProtocol
        {
            // Read-only; the value comes from the engine's receipt content type.
            get
            {
                try
                {
                    return obj.GetReceiptContentType();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// [1.6] Used to request a receipt.
        /// </summary>
        [Category("GISBSender")]
        [Description("[1.6] Used to request a receipt.")]
        [DefaultValue("")]
        public string ReceiptTo
        {
            // Forwarded to the engine's receipt-to setting; the constructor sets it to "".
            get
            {
                try
                {
                    return obj.GetReceiptTo();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetReceiptTo(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// [1.6] The type of receipt requested.
        /// </summary>
        [Category("GISBSender")]
        [Description("[1.6] The type of receipt requested.")]
        [DefaultValue("gisb-acknowledgement-receipt")]
        public string ReceiptType
        {
            // Maps to the engine's receipt report type, which the constructor sets to
            // "gisb-acknowledgement-receipt".
            get
            {
                try
                {
                    return obj.GetReceiptReportType();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetReceiptReportType(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The HTTP headers provided for the Response.
        /// </summary>
        [Category("GISBSender")]
        [Description("The HTTP headers provided for the Response .")]
        [DefaultValue("")]
        public string ReplyHeaders
        {
            // Read-only; returns the response header text the engine currently holds.
            get
            {
                try
                {
                    return obj.GetResponseHeaders();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The status of the request.
        /// </summary>
        [Category("GISBSender")]
        [Description("The status of the request.")]
        [DefaultValue("ok")]
        public string RequestStatus
        {
            // Read-only status text taken from the engine.
            get
            {
                try
                {
                    return obj.GetRequestStatus();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The response returned from the server.
        /// </summary>
        [Category("GISBSender")]
        [Description("The response returned from the server.")]
        public byte[] ResponseContentB
        {
            // Raw response body exactly as the engine holds it; ResponseContent below decodes the
            // same bytes.
            get
            {
                try
                {
                    return obj.GetResponseBody();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The response returned from the server.
        /// </summary>
        [Description("The response returned from the server.")]
        [Category("GISBSender")]
        [DefaultValue("")]
        public string ResponseContent
        {
            // Decodes the engine's response body with the engine's current charset, so changing
            // the charset through Config changes the text returned here without changing
            // ResponseContentB.
            get
            {
                try
                {
                    return Core.TextConverter.Decode(obj.GetResponseBody(), obj.GetCharset());
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Whether or not to sign the data.
        /// </summary>
        [Category("GISBSender")]
        [Description("Whether or not to sign the data.")]
        [DefaultValue(false)]
        public bool SignData
        {
            // Maps to the engine's signed flag, which the constructor sets to false.
            get
            {
                try
                {
                    return obj.GetSigned();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetSigned(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
        /// </summary>
        [Category("GISBSender")]
        [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
        public Certificate SSLAcceptServerCert
        {
            // Same null-preserving wrapping as the other handle properties, around the certificate
            // the engine will accept unconditionally.
            get
            {
                try
                {
                    Ibe200.Database.CertificateHandle _gx = obj.GetSslAcceptServerCert();
                    return _gx == null ? null : new Certificate(_gx);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetSslAcceptServerCert(value == null ? null : value.Unwrap());
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Designer serialization includes this property only when a certificate is set; the check
        /// goes through the getter, which builds a wrapper.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLAcceptServerCert()
        {
            return SSLAcceptServerCert != null;
        }

        /// <summary>
        /// The certificate to be used during SSL negotiation.
        /// </summary>
        [Category("GISBSender")]
        [Description("The certificate to be used during SSL negotiation.")]
        public Certificate SSLCert
        {
            // Client certificate handle, wrapped on read and unwrapped on write; null passes
            // through unchanged in both directions.
            get
            {
                try
                {
                    Ibe200.Database.CertificateHandle _gx = obj.GetSslCert();
                    return _gx == null ? null : new Certificate(_gx);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetSslCert(value == null ? null : value.Unwrap());
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLCert()
        {
            return SSLCert != null;
        }

        /// <summary>
        /// The server certificate for the last established connection.
        /// </summary>
        [Category("GISBSender")]
        [Description("The server certificate for the last established connection.")]
        public Certificate SSLServerCert
        {
            // Read-only view of the engine's server certificate handle; null when the engine has
            // none.
            get
            {
                try
                {
                    Ibe200.Database.CertificateHandle _gx = obj.GetSslServerCert();
                    return _gx == null ? null : new Certificate(_gx);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Always false, so this read-only runtime value is never written out by designer
        /// serialization.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        private bool ShouldSerializeSSLServerCert()
        {
            return false;
        }

        /// <summary>
        /// The subject of the message.
        /// </summary>
        [Category("GISBSender")]
        [Description("The subject of the message.")]
        [DefaultValue("")]
        public string Subject
        {
            // Message subject, forwarded to the engine; the constructor sets it to "".
            get
            {
                try
                {
                    return obj.GetSubject();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetSubject(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// A timeout for the component.
        /// </summary>
        [Category("GISBSender")]
        [Description("A timeout for the component.")]
        [DefaultValue(60)]
        public int Timeout
        {
            // Forwarded to the engine unchanged; the constructor sets it to 60, and this wrapper
            // does not validate the range.
            get
            {
                try
                {
                    return obj.GetTimeout();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetTimeout(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The transaction ID of the message.
        /// </summary>
        [Category("GISBSender")]
        [Description("The transaction ID of the message.")]
        [DefaultValue("")]
        public string TransactionId
        {
            // Read-only; the transaction id is whatever the engine currently holds.
            get
            {
                try
                {
                    return obj.GetTransactionId();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// The URL to post to.
        /// </summary>
        [Category("GISBSender")]
        [Description("The URL to post to.")]
        [DefaultValue("")]
        public string URL
        {
            // Target address for Post, forwarded to the engine; the constructor sets it to "".
            get
            {
                try
                {
                    return obj.GetUrl();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetUrl(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Information about the user agent.
        /// </summary>
        [Category("GISBSender")]
        [Description("Information about the user agent.")]
        [DefaultValue("IPWorks EDI GISBSender Component - www.vendor.example")]
        public string UserAgent
        {
            // Value forwarded to the engine; the constructor sets the default text.
            get
            {
                try
                {
                    return obj.GetUserAgent();
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
            set
            {
                try
                {
                    obj.SetUserAgent(value);
                }
                catch (Ibe200.Database.EngineException _ex)
                {
                    throw new IPWorksEDIGisbsenderException(_ex);
                }
            }
        }

        /// <summary>
        /// Four exact, case-sensitive keys are answered here without a license check or engine
        /// call: NodeID, BuildInfo, MajorVersion and LicenseInfo. For example,
        /// Config("MajorVersion") returns "20" even on an unlicensed instance, while
        /// Config("majorversion") falls through to the license check and the engine. Every other
        /// string goes to obj.Config.
        /// </summary>
        public string Config(string configurationString)
        {
            if (configurationString == "NodeID")
            {
                return Ibe200.Database.NodeIdentity.GetNodeId();
            }
            else if (configurationString == "BuildInfo")
            {
                return "20.0.8162";
            }
            else if (configurationString == "MajorVersion")
            {
                return "20";
            }
            else if (configurationString == "LicenseInfo")
            {
                return Ibe200.Database.LicenseManager.GetLicenseInfo(97, typeof(Gisbsender), rtk, "");
            }
            // Lazy license check, run only once because rtk_pass stays true afterwards; the same
            // guard appears at the start of each gated method below.
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            try
            {
                return obj.Config(configurationString);
            }
            catch (Ibe200.Database.EngineException _ax)
            {
                throw new IPWorksEDIGisbsenderException(_ax);
            }
        }

        /// <summary>
        /// Processes events from the internal message queue.
        /// </summary>
        public void DoEvents()
        {
            // Forwards to the engine's DoEvents after the one-time license check; engine errors
            // are rethrown as the wrapper exception type.
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            try
            {
                obj.DoEvents();
            }
            catch (Ibe200.Database.EngineException _ex)
            {
                throw new IPWorksEDIGisbsenderException(_ex);
            }
        }

        /// <summary>
        /// This method is used to send a document.
        /// </summary>
        public void Post()
        {
            // Synchronous send on the caller's thread; the Fire* callbacks raised during the post
            // therefore also arrive on this thread.
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            try
            {
                obj.Post();
            }
            catch (Ibe200.Database.EngineException _ex)
            {
                throw new IPWorksEDIGisbsenderException(_ex);
            }
        }

        /// <summary>
        /// This method is used to send a document.
        /// </summary>
        public System.Threading.Tasks.Task PostAsync()
        {
            // The license check and the busy guard both run on the caller's thread before any task
            // starts, so their failures are thrown directly instead of appearing as a faulted
            // Task.
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            if (asyncMethodName.Length > 0)
            {
                // Thrown while either async method is still running, for example calling PostAsync
                // again before the first PostAsync task has reached its finally block.
                throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }

            // The name is recorded before Task.Run, so a second call made immediately afterwards
            // already sees the method as busy.
            asyncMethodName = "PostAsync";
            return System.Threading.Tasks.Task.Run(new Action(() =>
            {
                // An EngineException is captured instead of rethrown, so the task completes
                // normally and the failure is reported only through PostCompleted's error code and
                // description.
                Ibe200.Database.EngineException ce = null;
                try
                {
                    obj.Post();
                }
                catch (Ibe200.Database.EngineException _cx)
                {
                    ce = _cx;
                }
                finally
                {
                    // The busy marker is cleared before PostCompleted runs, so a completion
                    // handler can start another async call without hitting the guard.
                    asyncMethodName = "";
                    if (PostCompleted != null)
                    {
                        GisbsenderAsyncCompletedEventArgs _ex = new GisbsenderAsyncCompletedEventArgs();
                        // On success the completion args keep their default error fields; only a
                        // captured EngineException fills in the code and description.
                        if (ce != null)
                        {
                            _ex._ErrorCode = ce.GetCode();
                            _ex._Description = ce.GetDescription();
                        }
                        PostCompleted.Invoke(this, _ex);
                    }
                }
            }));
        }

        /// <summary>
        /// This method resets all properties.
        /// </summary>
        public void Reset()
        {
            // Clears the engine state after the one-time license check; engine errors are rethrown
            // as the wrapper exception type.
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            try
            {
                obj.ClearState();
            }
            catch (Ibe200.Database.EngineException _ex)
            {
                throw new IPWorksEDIGisbsenderException(_ex);
            }
        }

        /// <summary>
        /// Passes the name and value pair to the engine's AddPgpKey.
        /// </summary>
        public void SetPGPParam(string name, string value)
        {
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            try
            {
                obj.AddPgpKey(name, value);
            }
            catch (Ibe200.Database.EngineException _ex)
            {
                throw new IPWorksEDIGisbsenderException(_ex);
            }
        }

        /// <summary>
        /// Follows the same pattern as PostAsync around AddPgpKey and shares the same
        /// asyncMethodName guard; if PostAsync is still running, this call throws an
        /// InvalidOperationException naming 'PostAsync'.
        /// </summary>
        public System.Threading.Tasks.Task SetPGPParamAsync(string name, string value)
        {
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            if (asyncMethodName.Length > 0)
            {
                throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }

            asyncMethodName = "SetPGPParamAsync";
            return System.Threading.Tasks.Task.Run(new Action(() =>
            {
                Ibe200.Database.EngineException ce = null;
                try
                {
                    // The name and value are captured by the lambda and used when the task runs,
                    // not at the moment of the call.
                    obj.AddPgpKey(name, value);
                }
                catch (Ibe200.Database.EngineException _cx)
                {
                    ce = _cx;
                }
                finally
                {
                    // Cleared before SetPGPParamCompleted is raised, so its handler can
                    // immediately start another async call.
                    asyncMethodName = "";
                    if (SetPGPParamCompleted != null)
                    {
                        GisbsenderAsyncCompletedEventArgs _ex = new GisbsenderAsyncCompletedEventArgs();
                        if (ce != null)
                        {
                            _ex._ErrorCode = ce.GetCode();
                            _ex._Description = ce.GetDescription();
                        }
                        SetPGPParamCompleted.Invoke(this, _ex);
                    }
                }
            }));
        }

        /// <summary>
        /// Sets the stream to post from during Post.
        /// </summary>
        /// <param name="uploadStream">A stream containing the data to post to the server.</param>
        public void SetUploadStream(System.IO.Stream uploadStream)
        {
            // Wraps the caller's stream with Core.StreamHelper before handing it to the engine;
            // the caller still supplies and owns the Stream object.
            if (!rtk_pass)
            {
                DoLicenseCheck();
                rtk_pass = true;
            }

            try
            {
                obj.SetUploadStream(Core.StreamHelper.Wrap(uploadStream));
            }
            catch (Ibe200.Database.EngineException _ex)
            {
                throw new IPWorksEDIGisbsenderException(_ex);
            }
        }

        static Gisbsender()
        {
        }

        /// <summary>
        /// Signature for OnConnected; the sender is the Gisbsender raising the event.
        /// </summary>
        public delegate void OnConnectedHandler(object sender, GisbsenderConnectedEventArgs e);

        public delegate void OnDisconnectedHandler(object sender, GisbsenderDisconnectedEventArgs e);

        public delegate void OnEndTransferHandler(object sender, GisbsenderEndTransferEventArgs e);

        public delegate void OnErrorHandler(object sender, GisbsenderErrorEventArgs e);

        public delegate void OnHeaderHandler(object sender, GisbsenderHeaderEventArgs e);

        public delegate void OnLogHandler(object sender, GisbsenderLogEventArgs e);

        /// <summary>
        /// PostCompleted and SetPGPParamCompleted both use GisbsenderAsyncCompletedEventArgs; a
        /// nonzero error code and a description are present only when an EngineException was
        /// captured.
        /// </summary>
        public delegate void OnPostCompletedHandler(object sender, GisbsenderAsyncCompletedEventArgs e);

        /// <summary>
        /// Handlers of this delegate may change the Accept value on the args;
        /// FireSSLServerAuthentication copies that value back to the engine.
        /// </summary>
        public delegate void OnSSLServerAuthenticationHandler(object sender, GisbsenderSSLServerAuthenticationEventArgs e);

        public delegate void OnSSLStatusHandler(object sender, GisbsenderSSLStatusEventArgs e);

        public delegate void OnSetCookieHandler(object sender, GisbsenderSetCookieEventArgs e);

        public delegate void OnSetPGPParamCompletedHandler(object sender, GisbsenderAsyncCompletedEventArgs e);

        public delegate void OnStartTransferHandler(object sender, GisbsenderStartTransferEventArgs e);

        public delegate void OnTransferHandler(object sender, GisbsenderTransferEventArgs e);
    }
}
