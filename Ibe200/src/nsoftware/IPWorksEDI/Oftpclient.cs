/*
 * Exposes an OFTP client as a designer-visible component by forwarding every property and method
 * to one OftpClientSession held in obj, converting EngineException into
 * IPWorksEDIOftpclientException. The session is built with this instance as its event sink. It
 * calls back into the public Fire methods, which build event args, invoke subscribers and copy
 * editable fields back into single-element arrays that the session then reads. Each public method
 * except the four built-in Config keys runs the license check until rtk_pass turns true. Each
 * Async method runs the same session call on a thread-pool task, allows one such call at a time
 * through asyncMethodName, and reports EngineException failures through a matching Completed
 * event.
 */
using Core;







namespace nsoftware.IPWorksEDI
{
  using System;
  using System.ComponentModel;
  using Ibe200.Database;

    /// <summary>
    /// Passes itself to OftpClientSession as the callback target, so protocol activity inside the
    /// session reaches user code through the Fire methods below. It implements IVirtualFileEvents
    /// and IBaseEvents, so those Fire methods must stay public with their exact signatures.
    /// </summary>
    public class Oftpclient : Component, IVirtualFileEvents, IBaseEvents
    {
    #region Runtime Licensing

    /// <summary>
    /// The engine that does all protocol work. The key-taking constructor creates it, and MyDispose
    /// disposes it. Every property getter and setter, and every method, forwards to it, so any new
    /// member must also wrap its EngineException the same way.
    /// </summary>
    private OftpClientSession obj;

    /// <summary>
    /// Lock object created before the session and handed to its constructor. The SyncRoot property
    /// reads and replaces the session's own root, not this field.
    /// </summary>
    private object syncObj;

    /// <summary>
    /// Runtime license key. The constructor stores it when given a non-empty string, the
    /// RuntimeLicense setter can replace or clear it, and the getter fills it lazily from
    /// LicenseManager. DoLicenseCheck and the LicenseInfo config key both read it.
    /// </summary>
    private string rtk;

    /// <summary>
    /// Once true, every method skips DoLicenseCheck. It is set after the check returns and also
    /// inside the check's LicenseException handler, so a single check runs per instance unless this
    /// flag is reset.
    /// </summary>
    private bool rtk_pass = false;

    private object uiContext = null;
    private static bool IsAndroid = false;
    private static System.Reflection.Assembly UIAssembly;



        /// <summary>
        /// Chains with an empty key, so no license check runs here; the first method call that
        /// reaches the rtk_pass guard performs it instead.
        /// </summary>
        public Oftpclient() : this("")
        {
        }

        /// <summary>
        /// Chains with an empty key first, then stores the context object. A caller gets the same
        /// defaults as the parameterless constructor plus this stored context.
        /// </summary>
        public Oftpclient(object context) : this("")
        {
          uiContext = context;
        }

        /// <summary>
        /// Name of the Async method whose task is still running; an empty string means none. Each
        /// Async method sets it on the calling thread before Task.Run, and the task's finally block
        /// clears it before the Completed event is raised. A Completed handler can therefore start
        /// another Async call, while a second call made before that point throws
        /// InvalidOperationException.
        /// </summary>
        private string asyncMethodName = "";
        /// <summary>
        /// Builds the session and puts its settings into a known starting state before any license
        /// work. The license step runs only when a key is supplied; otherwise the first method call
        /// performs it.
        /// </summary>
        public Oftpclient(string rtk)
        {
            try
            {
        
          // Must exist before the session is constructed, because the session constructor takes
          // it.
          syncObj = new object();
          
            // Passing this makes the component the session's event sink. The Fire methods
            // dereference obj for the charset, so they rely on this assignment having succeeded.
            obj = new OftpClientSession(this, syncObj);
            // The starting values set here match the DefaultValue attributes on the properties
            // that forward to them: empty strings for the client and server credentials and the
            // host, "./" for DownloadDirectory, 0 for MaxRecordSize, false for Overwrite, 60 for
            // Timeout and "" for VirtualFileDate. Changing one without the other makes the
            // designer treat a fresh value as modified.
            obj.SetRemotePassword("");
            obj.SetRemoteSfid("");
            obj.SetRemoteSsid("");
            obj.SetReceiveDirectory("./");
            obj.SetMaxRecordSize(0);
            obj.SetOverwriteExisting(false);
            obj.SetRemoteHost("");
            obj.SetPasswordValue("");
            obj.SetSfidValue("");
            obj.SetSsidValue("");
            obj.SetTimeout(60);
            // Sets the session's protocol version number, which the Version property reads back by
            // casting it to OftpclientVersions.
            obj.SetProtocolVersion(3);
            obj.SetSendTime("");
      }
            catch (EngineException ex)
            {
            }

            // Only a non-empty key triggers an immediate check. Setting rtk_pass afterwards means
            // later method calls on this instance skip the check entirely.
            if (rtk != null && rtk.Length > 0)
            {
                this.rtk = rtk;

                DoLicenseCheck();
                this.rtk_pass = true;
            }
        }
    
        /// <summary>
        /// Releases the session. Any member used after this forwards to a disposed session.
        /// </summary>
        private void MyDispose() {
        
           obj.Dispose();
      }
    
    /// <summary>
    /// The session is disposed first inside try, so base.Dispose in finally still runs if the
    /// session's Dispose throws; that exception then propagates after base cleanup.
    /// </summary>
    protected override void Dispose(bool disposing) {
        try {
            MyDispose();
        }
        finally {
            base.Dispose(disposing);
        }
    }


    /// <summary>
    /// Checks the key against LicenseManager using the component id and type that GetRuntimeLicense
    /// and GetLicenseInfo also use. A LicenseException is caught: its message and the product title
    /// go to ShowTrialDialog, and rtk_pass is set, so the failure does not reach the caller.
    /// Callers also set rtk_pass themselves after this returns.
    /// </summary>
    private void DoLicenseCheck()
    {
        try
        {

                LicenseManager.CheckLicense(88, typeof(nsoftware.IPWorksEDI.Oftpclient), rtk);
        }
        catch (LicenseException ex)
        {
            string productName = "IPWorks EDI 2020 (Oftpclient)";
            String msg = ex.Message;

            ShowTrialDialog(msg, productName);
            rtk_pass = true;
        }
    }


    private void ShowTrialDialog(String error, String title) {
    }

    /// <summary>
    /// The getter returns the stored key when it is non-empty. Otherwise it asks LicenseManager for
    /// a runtime key, caches the result in rtk, and returns "" if that lookup throws or yields
    /// null. The setter ignores null and empty values. The value "-" clears the key: it is first
    /// stored, then replaced with null, so the next get derives a fresh key.
    /// </summary>
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense
    {
        get
        {
            if (rtk != null && rtk.Length > 0)
                return rtk;

            try
            {
                int result_size = 0;
                rtk = LicenseManager.GetRuntimeLicense(88, typeof(nsoftware.IPWorksEDI.Oftpclient), ref result_size);
            }
            catch (Exception ex)
            {
            }

            return rtk ?? "";
        }

        set
        {
            if (value != null && value.Length > 0)
                rtk = value;

            if (value == "-")
                rtk = null;
        }
    }

    #endregion

    #region About

    /// <summary>
    /// Read-only information in practice: the getter always returns the same constant, and the
    /// setter discards whatever is assigned.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue(@"IPWorks EDI 2020 - www.nsoftware.example")]
    public string About
    {
        get { return @"IPWorks EDI 2020 [Build 8162]"; }
        set { }
    }
    #endregion


    #region Events


    /// <summary>
    /// Raised through FireAcceptFile when the session offers an incoming file. Handlers decide
    /// acceptance, the local file name, overwrite behaviour and an error code and description.
    /// </summary>
    [Description("Fired when the client receives a file.")]
    public event OnAcceptFileHandler OnAcceptFile;

    /// <summary>
    /// The array parameters act as by-reference slots: element 0 of each is copied into the args,
    /// the handler may change them, and the values are written back so the session sees the
    /// decision. With no subscriber, the arrays are left exactly as the session passed them. For
    /// example, a handler that sets Accept to false and ErrorCode to 5 leaves accept[0] false and
    /// errorCode[0] 5.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAcceptFile(String virtualFileName, String virtualFileDate, String destination, String originator, bool[] accept, String[] filename, bool[] overwrite, int[] errorCode, String[] errorDescription) {
      if (OnAcceptFile != null) {
          var e = new OftpclientAcceptFileEventArgs();
          // Each args object carries the session's current charset, read at the moment the event
          // fires.
          e.Charset = obj.GetCharset();
          e._VirtualFileName = virtualFileName;
          e._VirtualFileDate = virtualFileDate;
          e._Destination = destination;
          e._Originator = originator;
          e._Accept = accept[0];
          e._Filename = filename[0];
          e._Overwrite = overwrite[0];
          e._ErrorCode = errorCode[0];
          e._ErrorDescription = errorDescription[0];
        
          try
          {
            OnAcceptFile(this, e);
          }
          catch (Exception ex)
          {
            // Any exception from user code is wrapped with code -1. It is reported through OnError
            // first and then stored in the session with SetEventError. If an OnError handler
            // itself throws inside ReportEventError, that exception escapes this catch block and
            // SetEventError is not reached.
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the AcceptFile event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        // The copy-back runs even after a handler exception, so field changes the handler made
        // before throwing are still handed to the session.
        accept[0] = e._Accept;
filename[0] = e._Filename;
overwrite[0] = e._Overwrite;
errorCode[0] = e._ErrorCode;
errorDescription[0] = e._ErrorDescription;
}
    }
    /// <summary>
    /// Informs handlers of a received certificate file and its exchange type. Nothing is written
    /// back, so handlers cannot influence the session from here.
    /// </summary>
    [Description("Fired when a certificate is received from the remote host.")]
    public event OnCertificateReceivedHandler OnCertificateReceived;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireCertificateReceived(String certificateFileName, int certificateExchangeType) {
      if (OnCertificateReceived != null) {
          var e = new OftpclientCertificateReceivedEventArgs();
          e.Charset = obj.GetCharset();
          e._CertificateFileName = certificateFileName;
          e._CertificateExchangeType = certificateExchangeType;
        
          try
          {
            OnCertificateReceived(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the CertificateReceived event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        
}
    }
    [Description("Fired every time an end response is received from the server.")]
    public event OnEndResponseHandler OnEndResponse;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndResponse(String virtualFileName, String virtualFileDate, String destination, String originator, String creator, int reasonCode, String reasonText, String[] fileHash, String signature, int direction) {
      if (OnEndResponse != null) {
          var e = new OftpclientEndResponseEventArgs();
          e.Charset = obj.GetCharset();
          e._VirtualFileName = virtualFileName;
          e._VirtualFileDate = virtualFileDate;
          e._Destination = destination;
          e._Originator = originator;
          e._Creator = creator;
          e._ReasonCode = reasonCode;
          e._ReasonText = reasonText;
          e._FileHash = fileHash[0];
          e._Signature = signature;
          e._Direction = direction;
        
          try
          {
            OnEndResponse(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the EndResponse event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        fileHash[0] = e._FileHash;
}
    }
    [Description("Fired when a file finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction, String localFile, String virtualFileName, String virtualFileDate, String destination, String originator, int reasonCode, String reasonText, long fileSize, String fileHash, bool[] sendEndResponse) {
      if (OnEndTransfer != null) {
          var e = new OftpclientEndTransferEventArgs();
          e.Charset = obj.GetCharset();
          e._Direction = direction;
          e._LocalFile = localFile;
          e._VirtualFileName = virtualFileName;
          e._VirtualFileDate = virtualFileDate;
          e._Destination = destination;
          e._Originator = originator;
          e._ReasonCode = reasonCode;
          e._ReasonText = reasonText;
          e._FileSize = fileSize;
          e._FileHash = fileHash;
          e._SendEndResponse = sendEndResponse[0];
        
          try
          {
            OnEndTransfer(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        sendEndResponse[0] = e._SendEndResponse;
}
    }
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    /// <summary>
    /// Unlike the other Fire methods, a handler exception here is not passed to ReportEventError,
    /// which would call the same OnError handler that just threw. It is only stored in the session
    /// with SetEventError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, String description) {
      if (OnError != null) {
          var e = new OftpclientErrorEventArgs();
          e.Charset = obj.GetCharset();
          e._ErrorCode = errorCode;
          e._Description = description;
        
          try
          {
            OnError(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);

                    obj.SetEventError(ce);
          }
        
        
}
    }
    [Description("Fired when any protocol level communication occurs.")]
    public event OnPITrailHandler OnPITrail;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePITrail(int direction, byte[] data, int commandId, String commandDescription) {
      if (OnPITrail != null) {
          var e = new OftpclientPITrailEventArgs();
          e.Charset = obj.GetCharset();
          e._Direction = direction;
          e._DataB = data;
          e._CommandId = commandId;
          e._CommandDescription = commandDescription;
        
          try
          {
            OnPITrail(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        
}
    }
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
          var e = new OftpclientSSLServerAuthenticationEventArgs();
          e.Charset = obj.GetCharset();
          e._CertEncodedB = certEncoded;
          e._CertSubject = certSubject;
          e._CertIssuer = certIssuer;
          e._Status = status;
          e._Accept = accept[0];
        
          try
          {
            OnSSLServerAuthentication(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        accept[0] = e._Accept;
}
    }
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(String message) {
      if (OnSSLStatus != null) {
          var e = new OftpclientSSLStatusEventArgs();
          e.Charset = obj.GetCharset();
          e._Message = message;
        
          try
          {
            OnSSLStatus(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        
}
    }
    [Description("Fired when a document starts transferring.")]
    public event OnStartTransferHandler OnStartTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction, String[] localFile, String virtualFileName, String virtualFileDate, String destination, String originator) {
      if (OnStartTransfer != null) {
          var e = new OftpclientStartTransferEventArgs();
          e.Charset = obj.GetCharset();
          e._Direction = direction;
          e._LocalFile = localFile[0];
          e._VirtualFileName = virtualFileName;
          e._VirtualFileDate = virtualFileDate;
          e._Destination = destination;
          e._Originator = originator;
        
          try
          {
            OnStartTransfer(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        localFile[0] = e._LocalFile;
}
    }
    [Description("Fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, String localFile, String virtualFileName, String virtualFileDate, String destination, String originator, long bytesTransferred, byte[] text) {
      if (OnTransfer != null) {
          var e = new OftpclientTransferEventArgs();
          e.Charset = obj.GetCharset();
          e._Direction = direction;
          e._LocalFile = localFile;
          e._VirtualFileName = virtualFileName;
          e._VirtualFileDate = virtualFileDate;
          e._Destination = destination;
          e._Originator = originator;
          e._BytesTransferred = bytesTransferred;
          e._TextB = text;
        
          try
          {
            OnTransfer(this, e);
          }
          catch (Exception ex)
          {
            EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);

          ReportEventError(ce);
                    obj.SetEventError(ce);
          }
        
        
}
    }
    /// <summary>
    /// Raises OnError for an exception caught in another event's handler, using the wrapped
    /// exception's code and description. Unlike the Fire methods, it does not set Charset on the
    /// args, and it has no try/catch, so an exception thrown by the OnError handler escapes to the
    /// Fire method's caller.
    /// </summary>
    private void ReportEventError(EngineException ce) {
        if (OnError != null) {
            var e = new OftpclientErrorEventArgs();
            e._ErrorCode = ce.GetCode();
            e._Description = ce.GetDescription();
            OnError(this, e);
        }
    }

    /// <summary>
    /// Raised only from the matching Async method's task, on a thread-pool thread rather than the
    /// caller's thread, once the session call has ended successfully or with an EngineException.
    /// </summary>
    public event OnChangeDirectionCompletedHandler ChangeDirectionCompleted;
    public event OnExchangeCertificateCompletedHandler ExchangeCertificateCompleted;
    public event OnImportTrustedCertsCompletedHandler ImportTrustedCertsCompleted;
    public event OnLogoffCompletedHandler LogoffCompleted;
    public event OnLogonCompletedHandler LogonCompleted;
    public event OnReceiveFilesCompletedHandler ReceiveFilesCompleted;
    public event OnSendEndResponseCompletedHandler SendEndResponseCompleted;
    public event OnSendFileCompletedHandler SendFileCompleted;

    #endregion

        #region Properties

    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot 
                    {
      // Reads and replaces the session's synchronization root, not the syncObj field the session
      // was built with.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }
    
    [Category("OFTPClient")]
    [Description("The current selected certificate.")]
    public Certificate Certificate 
                    {
      // A non-null session handle is wrapped in a new Certificate object on every read, so two
      // reads return distinct wrappers; a null handle yields null.
      get { 
try {
CertificateHandle ret = obj.GetCertificate();
 return (ret == null) ? null : new Certificate(ret);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
// Assigning null passes null to the session; otherwise the wrapper's underlying handle is passed
// through Unwrap.
obj.SetCertificate(value == null ? null : value.Unwrap());
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }

    /// <summary>
    /// Lets the designer serialize Certificate only when one is set. It calls the getter, so a
    /// session error here surfaces as IPWorksEDIOftpclientException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeCertificate() {
      return Certificate != null;
    }

    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The client's password.")]
    public string ClientPassword 
                    {
      get { 
try {
// The Client credential properties read and write the session's Remote slots (RemotePassword,
// RemoteSfid, RemoteSsid), while the Server properties use the Value slots (PasswordValue,
// SfidValue, SsidValue). Keep these pairings when adding or renaming members.
return obj.GetRemotePassword();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetRemotePassword(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("Client's SFID code.")]
    public string ClientSFIDCode 
                    {
      get { 
try {
return obj.GetRemoteSfid();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetRemoteSfid(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The client's SSID code.")]
    public string ClientSSIDCode 
                    {
      get { 
try {
return obj.GetRemoteSsid();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetRemoteSsid(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(false)]
    [Category("OFTPClient")]
    [Description("Whether or not to compress the outgoing file.")]
    public bool Compress 
                    {
      get { 
try {
return obj.GetCompressFiles();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetCompressFiles(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(false)]
    [Category("OFTPClient")]
    [Description("Shows whether the component is connected.")]
    public bool Connected 
                    {
      get { 
try {
// The getter asks the session for its live connection state, and the setter calls SetConnected
// with whatever value is assigned.
return obj.IsConnected();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetConnected(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("./")]
    [Category("OFTPClient")]
    [Description("Download directory.")]
    public string DownloadDirectory 
                    {
      get { 
try {
return obj.GetReceiveDirectory();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetReceiveDirectory(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(OftpclientEncryptionAlgorithms.encra3DES)]
    [Category("OFTPClient")]
    [Description("The encryption algorithm.")]
    public OftpclientEncryptionAlgorithms EncryptionAlgorithm 
                    {
      get { 
try {
// The session's integer is cast straight to the enum without range checking, so an undefined
// session value comes back as an unnamed enum value. The setter casts the enum back to int the
// same way.
return (OftpclientEncryptionAlgorithms) obj.GetCipher();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetCipher((int) value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [Category("OFTPClient")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall 
                    {
      get { 
try {
// Same handle-wrapping rule as Certificate: a fresh Firewall wrapper on each read, null when the
// session has none.
FirewallHandle ret = obj.GetFirewall();
 return (ret == null) ? null : new Firewall(ret);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetFirewall(value == null ? null : value.Unwrap());
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeFirewall() {
      return Firewall != null;
    }

    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost 
                    {
      get { 
try {
return obj.GetLocalHost();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetLocalHost(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(0)]
    [Category("OFTPClient")]
    [Description("The maximum length of a given record.")]
    public int MaxRecordSize 
                    {
      get { 
try {
return obj.GetMaxRecordSize();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetMaxRecordSize(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(false)]
    [Category("OFTPClient")]
    [Description("Whether or not the component should overwrite files during transfer.")]
    public bool Overwrite 
                    {
      get { 
try {
return obj.GetOverwriteExisting();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetOverwriteExisting(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [Category("OFTPClient")]
    [Description("The recipient certificate of the message.")]
    public Certificate RecipientCert 
                    {
      get { 
try {
// The recipient certificate uses the same get-wrap and set-unwrap handling as Certificate and is
// stored in a separate session slot.
CertificateHandle ret = obj.GetRecipientCertificate();
 return (ret == null) ? null : new Certificate(ret);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetRecipientCertificate(value == null ? null : value.Unwrap());
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeRecipientCert() {
      return RecipientCert != null;
    }

    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The domain name or IP address of the OFTP server.")]
    public string RemoteHost 
                    {
      get { 
try {
return obj.GetRemoteHost();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetRemoteHost(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(3305)]
    [Category("OFTPClient")]
    [Description("The port for the OFTP service (default is 3305).")]
    public int RemotePort 
                    {
      get { 
try {
return obj.GetRemotePort();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetRemotePort(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(false)]
    [Category("OFTPClient")]
    [Description("Whether or not the component should perform secure Odette authentication.")]
    public bool SecureAuthentication 
                    {
      get { 
try {
return obj.IsSecureAuthentication();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSecureAuthentication(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The server's password.")]
    public string ServerPassword 
                    {
      get { 
try {
return obj.GetPasswordValue();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetPasswordValue(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("Server's SFID code.")]
    public string ServerSFIDCode 
                    {
      get { 
try {
return obj.GetSfidValue();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSfidValue(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The server's SSID code.")]
    public string ServerSSIDCode 
                    {
      get { 
try {
return obj.GetSsidValue();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSsidValue(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(false)]
    [Category("OFTPClient")]
    [Description("Whether or not to require signed receipts.")]
    public bool SignedReceipt 
                    {
      get { 
try {
return obj.GetSignedReceipt();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSignedReceipt(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [Category("OFTPClient")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert 
                    {
      get { 
try {
// Stored in its own session slot, separate from SSLCert, and wrapped and unwrapped like the other
// certificate properties.
CertificateHandle ret = obj.GetAcceptServerCert();
 return (ret == null) ? null : new Certificate(ret);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetAcceptServerCert(value == null ? null : value.Unwrap());
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLAcceptServerCert() {
      return SSLAcceptServerCert != null;
    }

    [Category("OFTPClient")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert 
                    {
      get { 
try {
CertificateHandle ret = obj.GetSslCert();
 return (ret == null) ? null : new Certificate(ret);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSslCert(value == null ? null : value.Unwrap());
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLCert() {
      return SSLCert != null;
    }

    [DefaultValue(60)]
    [Category("OFTPClient")]
    [Description("A timeout for the component.")]
    public int Timeout 
                    {
      get { 
try {
return obj.GetTimeout();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetTimeout(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [Category("OFTPClient")]
    [Description("A collection of trusted CA certificates.")]
    public CertificateList TrustedCerts 
                    {
      get { 
try {
// Builds a new CertificateList over the session's certificate store on every read, passing false
// as its second argument. There is no setter; callers change the trusted set through the returned
// list or ImportTrustedCerts.
return new CertificateList(obj.GetCertStore(), false);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(false)]
    [Category("OFTPClient")]
    [Description("Use SSL to access the RemoteHost .")]
    public bool UseSSL 
                    {
      get { 
try {
return obj.IsNotRestricted();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSecureMode(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(OftpclientVersions.oftpVer20)]
    [Category("OFTPClient")]
    [Description("Which version of the OFTP protocol the component is using.")]
    public OftpclientVersions Version 
                    {
      get { 
try {
return (OftpclientVersions) obj.GetProtocolVersion();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetProtocolVersion((int) value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue("")]
    [Category("OFTPClient")]
    [Description("The date/time stamp for the virtual file.")]
    public string VirtualFileDate 
                    {
      get { 
try {
// The getter returns the session's formatted send time, while the setter hands the raw string to
// SetSendTime. Both go through different session calls.
return obj.GetFormattedSendTime();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSendTime(value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(OftpclientVirtualFileFormats.ffUnstructured)]
    [Category("OFTPClient")]
    [Description("The structure of the outgoing file.")]
    public OftpclientVirtualFileFormats VirtualFileFormat 
                    {
      get { 
try {
// VirtualFileFormat is stored in the session's SfidFormat slot and converted by a plain int cast
// in both directions.
return (OftpclientVirtualFileFormats) obj.GetSfidFormat();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetSfidFormat((int) value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    
    [DefaultValue(OftpclientVirtualFileSecurityLevels.slNone)]
    [Category("OFTPClient")]
    [Description("The level of security for the file.")]
    public OftpclientVirtualFileSecurityLevels VirtualFileSecurityLevel 
                    {
      get { 
try {
// The security level is converted by a plain int cast in both directions, with no range check
// here.
return (OftpclientVirtualFileSecurityLevels) obj.GetVirtualFileSecurityLevel();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
      set {
try {
obj.SetVirtualFileSecurityLevel((int) value);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    }
    #endregion


        #region Methods

    /// <summary>
    /// All synchronous methods follow this shape: run the license check once, call one session
    /// method, and rethrow EngineException as IPWorksEDIOftpclientException. This one forwards to
    /// the session's ChangeDirection.
    /// </summary>
    public void ChangeDirection() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.ChangeDirection();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    /// <summary>
    /// All Async methods follow this shape. The license check and the asyncMethodName guard run on
    /// the calling thread, so a busy component throws InvalidOperationException synchronously
    /// instead of returning a task. The task catches only EngineException: it is recorded rather
    /// than rethrown, so the task completes normally, and the error code and description are set on
    /// the Completed args only when err is non-null.
    /// </summary>
    public System.Threading.Tasks.Task ChangeDirectionAsync() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "ChangeDirectionAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.ChangeDirection();
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                // Cleared before the Completed event is raised, so a handler can start the next
                // Async call. If no handler is attached, the error is dropped with no other
                // signal.
                asyncMethodName = "";
                if (ChangeDirectionCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    ChangeDirectionCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Four keys are answered locally, before the license check: NodeID from NodeIdentity, two
    /// constant build strings, and LicenseInfo from LicenseManager using the current key. These
    /// never reach the session and work before any license check. Every other string is passed to
    /// the session's Config after the check, and the session's return value is returned.
    /// </summary>
    public string Config(string configurationString) {
      if (configurationString == "NodeID") {
        return NodeIdentity.GetNodeId();
      }
      if (configurationString == "BuildInfo") {
        return "20.0.8162";
      }
      if (configurationString == "MajorVersion") {
        return "20";
      }
      if (configurationString == "LicenseInfo") {
// Passes rtk as it stands, which may be null if no key was supplied and RuntimeLicense was never
// read.
return LicenseManager.GetLicenseInfo(88, typeof(nsoftware.IPWorksEDI.Oftpclient), rtk, "");      }

        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
return obj.Config(configurationString);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    /// <summary>
    /// Forwards to the session's DoEvents after the license check and has no Async variant.
    /// </summary>
    public void DoEvents() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.DoEvents();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    /// <summary>
    /// Passes the certificate store and exchange type to the session's SendFile. The public
    /// SendFile method below uses the session's BeginSend instead, so these two similarly named
    /// calls must not be swapped.
    /// </summary>
    public void ExchangeCertificate(string certificateStore, int certificateExchangeType) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.SendFile(certificateStore, certificateExchangeType);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task ExchangeCertificateAsync(string certificateStore, int certificateExchangeType) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "ExchangeCertificateAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.SendFile(certificateStore, certificateExchangeType);
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (ExchangeCertificateCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    ExchangeCertificateCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Forwards to the session's RefreshTrustedCerts, which fills the store that TrustedCerts
    /// exposes.
    /// </summary>
    public void ImportTrustedCerts() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.RefreshTrustedCerts();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task ImportTrustedCertsAsync() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "ImportTrustedCertsAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.RefreshTrustedCerts();
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (ImportTrustedCertsCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    ImportTrustedCertsCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Forwards to the session's Abort. It does not consult asyncMethodName, so it can be called
    /// while an Async task is running; that task then ends through its own catch and finally path.
    /// </summary>
    public void Interrupt() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.Abort();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    /// <summary>
    /// Forwards to the session's EndSession; LogoffAsync runs the same call on a task.
    /// </summary>
    public void Logoff() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.EndSession();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task LogoffAsync() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "LogoffAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.EndSession();
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (LogoffCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    LogoffCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Forwards to the session's Connect, which uses the host, port, credential and SSL settings
    /// already stored in the session.
    /// </summary>
    public void Logon() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.Connect();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task LogonAsync() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "LogonAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.Connect();
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (LogonCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    LogonCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Forwards to the session's ProcessSession. The accept and transfer decisions made in the
    /// event handlers come back to the session through the array write-backs in the Fire methods.
    /// </summary>
    public void ReceiveFiles() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.ProcessSession();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task ReceiveFilesAsync() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "ReceiveFilesAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.ProcessSession();
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (ReceiveFilesCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    ReceiveFilesCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Forwards to the session's ResetState. It leaves rtk, rtk_pass and asyncMethodName unchanged.
    /// </summary>
    public void Reset() {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.ResetState();
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    /// <summary>
    /// Passes the nine arguments, in the same order, to the session's SendNerpData. The names match
    /// the EndResponse event fields, so a received response's values can be sent back field for
    /// field.
    /// </summary>
    public void SendEndResponse(string virtualFileName, string virtualFileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string fileHash, string signature) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.SendNerpData(virtualFileName, virtualFileDate, destination, originator, creator, reasonCode, reasonText, fileHash, signature);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task SendEndResponseAsync(string virtualFileName, string virtualFileDate, string destination, string originator, string creator, int reasonCode, string reasonText, string fileHash, string signature) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "SendEndResponseAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.SendNerpData(virtualFileName, virtualFileDate, destination, originator, creator, reasonCode, reasonText, fileHash, signature);
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (SendEndResponseCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    SendEndResponseCompleted(this, e);
                }
            }
        });
    }

    /// <summary>
    /// Forwards the local path and virtual file name to the session's BeginSend. The file is
    /// described by the properties already set, such as VirtualFileFormat, Compress and
    /// VirtualFileSecurityLevel.
    /// </summary>
    public void SendFile(string localFile, string virtualFileName) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.BeginSend(localFile, virtualFileName);
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
    
    public System.Threading.Tasks.Task SendFileAsync(string localFile, string virtualFileName) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }

        if (asyncMethodName.Length > 0)
        {
            throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
        }
        asyncMethodName = "SendFileAsync";

        return System.Threading.Tasks.Task.Run(
        () =>
        {
            EngineException err = null;
            try
            {
                obj.BeginSend(localFile, virtualFileName);
            }
            catch (EngineException ex)
            {
                err = ex;
            }
            finally
            {
                asyncMethodName = "";
                if (SendFileCompleted != null)
                {
                   var e = new OftpclientAsyncCompletedEventArgs();
                    if (err != null)
                    {
                        e._ErrorCode = err.GetCode();
                        e._Description = err.GetDescription();
                    }
                    SendFileCompleted(this, e);
                }
            }
        });
    }

    static Oftpclient() {
    }

    /// <summary>
    /// Adapts the .NET stream with StreamHelper.Wrap and hands the wrapper to the session as its
    /// receive target.
    /// </summary>
    public void SetDownloadStream(System.IO.Stream downloadStream) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.SetReceiveStream(StreamHelper.Wrap(downloadStream));
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}

    /// <summary>
    /// Adapts the .NET stream with StreamHelper.Wrap and hands the wrapper to the session as its
    /// send source.
    /// </summary>
    public void SetUploadStream(System.IO.Stream uploadStream) {
        if (!rtk_pass)
        {
            DoLicenseCheck();
            rtk_pass = true;
        }
try {
obj.SetSendStream(StreamHelper.Wrap(uploadStream));
}
catch (EngineException __ex) {
throw new IPWorksEDIOftpclientException(__ex); 
}}
  #endregion

  #region Delegates

  /// <summary>
  /// These delegates are declared inside the class, so outside code refers to them as
  /// Oftpclient.OnAcceptFileHandler and so on. Every Completed delegate takes
  /// OftpclientAsyncCompletedEventArgs, while each other event has its own args type.
  /// </summary>
  public delegate void OnAcceptFileHandler(object sender, OftpclientAcceptFileEventArgs e);
  public delegate void OnCertificateReceivedHandler(object sender, OftpclientCertificateReceivedEventArgs e);
  public delegate void OnChangeDirectionCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnEndResponseHandler(object sender, OftpclientEndResponseEventArgs e);
  public delegate void OnEndTransferHandler(object sender, OftpclientEndTransferEventArgs e);
  public delegate void OnErrorHandler(object sender, OftpclientErrorEventArgs e);
  public delegate void OnExchangeCertificateCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnImportTrustedCertsCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnLogoffCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnLogonCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnPITrailHandler(object sender, OftpclientPITrailEventArgs e);
  public delegate void OnReceiveFilesCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnSSLServerAuthenticationHandler(object sender, OftpclientSSLServerAuthenticationEventArgs e);
  public delegate void OnSSLStatusHandler(object sender, OftpclientSSLStatusEventArgs e);
  public delegate void OnSendEndResponseCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnSendFileCompletedHandler(object sender, OftpclientAsyncCompletedEventArgs e);
  public delegate void OnStartTransferHandler(object sender, OftpclientStartTransferEventArgs e);
  public delegate void OnTransferHandler(object sender, OftpclientTransferEventArgs e);
  #endregion
}

}
