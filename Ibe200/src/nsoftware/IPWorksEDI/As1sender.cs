/*
 * Wraps an InSituTestSender engine as a .NET component, so each property and method forwards to
 * the engine and turns any EngineException into IPWorksEDIAs1senderException. The public,
 * editor-hidden Fire methods raise the component's events from the values passed to them.
 * Licensing is lazy: a non-empty key given to the constructor is checked at once, otherwise
 * rtk_pass stays false and the first action method, or Config with an ordinary key, runs
 * DoLicenseCheck. Every action method except Config and Reset has a Task-returning twin that runs
 * the same engine call on the thread pool and reports the outcome through a matching Completed
 * event instead of throwing. The shared asyncMethodName field allows only one such twin to be
 * pending per instance.
 */
using System;
using System.Collections.Generic;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
  /// <summary>
  /// The instance passes itself to the engine constructor together with syncObj, so the engine is
  /// tied to this component for its whole life.
  /// </summary>
  public class As1sender : System.ComponentModel.Component, IConnectionEvents, IBaseEvents {
    /// <summary>
    /// Engine that holds all protocol and message state. Every property and method delegates to it,
    /// and Dispose releases it.
    /// </summary>
    private InSituTestSender obj;
    /// <summary>
    /// Lock object created once and handed to the engine at construction. The SyncRoot property
    /// reads and replaces the sync root through the engine, not through this field.
    /// </summary>
    private System.Object syncObj;
    /// <summary>
    /// Runtime license key. Null or empty means none was supplied, and in that case the
    /// RuntimeLicense getter tries to derive one.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Becomes true once a license check has run. Each action method tests it first, so the check
    /// happens on the first call and not on every call.
    /// </summary>
    private bool rtk_pass;
    private System.Object uiContext;
    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;
    /// <summary>
    /// The parameterless constructor passes an empty key, so no license check runs here and it is
    /// deferred to the first method call.
    /// </summary>
    public As1sender() : this("") {
    }

    /// <summary>
    /// Same deferred-license construction as the parameterless form; the context object is only
    /// stored.
    /// </summary>
    public As1sender(object context) : this("") {
      uiContext = context;
    }

    /// <summary>
    /// Name of the Task-returning method now running, or empty when none is. Each Async method
    /// refuses to start while it is non-empty, and its task clears it in a finally block before
    /// raising the Completed event.
    /// </summary>
    private string asyncMethodName = "";
    /// <summary>
    /// Builds the engine and applies defaults that match the DefaultValue attributes on the
    /// properties below, for example EncryptionAlgorithm "3DES", SignatureAlgorithm "sha-256",
    /// Subject "AS1 Message" and the MDNOptions string.
    /// </summary>
    public As1sender(String rtk) {
      // An EngineException while applying these defaults is caught and dropped, so construction
      // still completes and the key handling below still runs.
      try {
        syncObj = new System.Object();
        obj = new InSituTestSender(this, syncObj);
        // Passed as a raw int, the same cast the CompressionFormat setter applies to its enum
        // value.
        obj.SetCompressionFormat(0);
        obj.SetEncryptionAlgorithm("3DES");
        obj.SetSenderAddress("");
        obj.SetLogPath("");
        obj.SetDefaultHost("");
        // This default must stay identical to the DefaultValue on MDNOptions, or the designer will
        // treat a fresh instance as changed and serialize the string.
        obj.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
        obj.SetMdnTo("");
        obj.SetOriginalMic("");
        obj.SetPopPath("");
        obj.SetRecipientAddress("");
        obj.SetSignatureAlgorithm("sha-256");
        // SetTimeouts is the engine call the SSLStartMode setter also uses, so this initial value
        // travels the same path as an assignment to SSLStartMode.
        obj.SetTimeouts((int) 3);
        obj.SetSubject("AS1 Message");
        obj.SetPopFilter("");
      }
      catch (EngineException ex) {
      }
      // Only a non-empty key triggers an immediate check. Null or "" leaves rtk_pass false, and
      // the check then runs on first use.
      if ((rtk != null)) {
        if ((rtk.Length > 0)) {
          this.rtk = rtk;
          DoLicenseCheck();
          // DoLicenseCheck catches LicenseException itself, so this line is reached even when the
          // key is rejected by that check.
          rtk_pass = true;
        }
      }
    }

    /// <summary>
    /// Releases the engine. It is called only from Dispose.
    /// </summary>
    private void MyDispose() {
      obj.Dispose();
    }

    /// <summary>
    /// Engine disposal sits in try so that base.Dispose in finally still runs if it throws. The
    /// engine is released whether disposing is true or false.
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
    /// Passes 95, this type and rtk to LicenseManager.CheckLicense. The same 95 appears in
    /// RuntimeLicense and in Config("LicenseInfo"). A LicenseException is caught: its message and a
    /// fixed title go to ShowTrialDialog and rtk_pass is set, so the calling method carries on.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(95, typeof(As1sender), rtk);
      }
      catch (LicenseException ex) {
        String title = "IPWorks EDI 2020 (As1sender)";
        String message = ex.Message;
        ShowTrialDialog(message, title);
        rtk_pass = true;
      }
    }

    private void ShowTrialDialog(String error, String title) {
    }

    /// <summary>
    /// The getter returns the cached key when one is set and otherwise asks LicenseManager for one.
    /// The setter accepts a new key or the "-" reset value.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
    public String RuntimeLicense {
      get {

        // A non-empty key, whether supplied or derived earlier, is returned without any further
        // LicenseManager call.
        if ((rtk != null)) {
          if ((rtk.Length > 0)) {
            return rtk;
          }

        }
        // Any exception while deriving is swallowed and leaves rtk as it was. The status value
        // filled in by reference is not inspected.
        try {
          int status = 0;
          rtk = LicenseManager.GetRuntimeLicense(95, typeof(As1sender), ref status);
        }
        catch (System.Exception ex) {
        }

        // A derived key is cached in rtk, so later reads return it directly. If the result is null
        // the getter returns "" and the next read tries again.
        if ((rtk != null)) {
          return rtk;
        }

        return "";
      }
      // Null and "" are ignored, leaving the current key in place. "-" clears the key: being
      // non-empty it is first stored, then reset to null. Example: assigning "-" makes rtk "-",
      // then null, so the next get calls GetRuntimeLicense again.
      set {

        if ((value != null)) {
          if ((value.Length > 0)) {
            rtk = value;
          }

        }
        if ((value == "-")) {
          rtk = null;
        }

      }
    }

    [System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.edi-toolkit.example")]
    [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
    public String About {
      // Returns a fixed build string; the setter below discards whatever is assigned.
      get {
        return "IPWorks EDI 2020 [Build 8162]";
      }
      set {
      }
    }

    /// <summary>
    /// Each event below follows one pattern: a delegate type, a public event, and a hidden Fire
    /// method that fills an args object and raises the event.
    /// </summary>
    public delegate void OnConnectionStatusHandler(object sender, As1senderConnectionStatusEventArgs e);
    [System.ComponentModel.Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;

    /// <summary>
    /// Raises OnConnectionStatus only when it has subscribers, so nothing is read from the engine
    /// otherwise. A handler exception is wrapped as an EngineException with code -1 and the
    /// handler's message. It is reported to OnError subscribers and then passed to obj.RaiseError.
    /// Every Fire method below follows this path except FireError.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      if ((OnConnectionStatus != null)) {
        As1senderConnectionStatusEventArgs e = new As1senderConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try {
          this.OnConnectionStatus(this, e);
        }
        catch (Exception ex) {
          // Every handler failure uses code -1 and puts the event name in front of the handler's
          // own message, so the source is visible in the description.
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
          // Order matters here: OnError subscribers hear about the failure before the engine
          // receives it through RaiseError.
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnEndTransferHandler(object sender, As1senderEndTransferEventArgs e);
    [System.ComponentModel.Description("Fired when the message text completes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;

    /// <summary>
    /// The args object carries only Charset; this method uses the same subscriber check and
    /// handler-error path as FireConnectionStatus.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireEndTransfer() {
      if ((OnEndTransfer != null)) {
        As1senderEndTransferEventArgs e = new As1senderEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        try {
          this.OnEndTransfer(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnErrorHandler(object sender, As1senderErrorEventArgs e);
    [System.ComponentModel.Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    /// <summary>
    /// A failing OnError handler is not routed through ReportEventError, since that would call the
    /// same OnError handlers again and could make the same handler throw a second time. The wrapped
    /// error goes straight to obj.RaiseError.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if ((OnError != null)) {
        As1senderErrorEventArgs e = new As1senderErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          this.OnError(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnHeaderHandler(object sender, As1senderHeaderEventArgs e);
    [System.ComponentModel.Description("Fired for every message header being retrieved.")]
    public event OnHeaderHandler OnHeader;

    /// <summary>
    /// Raised once for each header field and value pair it is given, with the common handler-error
    /// path.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if ((OnHeader != null)) {
        As1senderHeaderEventArgs e = new As1senderHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          this.OnHeader(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnLogHandler(object sender, As1senderLogEventArgs e);
    [System.ComponentModel.Description("Fired with log information while processing a message.")]
    public event OnLogHandler OnLog;

    /// <summary>
    /// The logMessage array reference is stored in the args object, not copied, so a handler that
    /// changes its bytes changes the caller's array.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireLog(string logType, byte[] logMessage) {
      if ((OnLog != null)) {
        As1senderLogEventArgs e = new As1senderLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogType = logType;
        e._LogMessageB = logMessage;
        try {
          this.OnLog(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnPITrailHandler(object sender, As1senderPITrailEventArgs e);
    [System.ComponentModel.Description("Traces the commands sent to the mail server, and the respective replies.")]
    public event OnPITrailHandler OnPITrail;

    /// <summary>
    /// direction and message are passed to handlers unchanged.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FirePITrail(int direction, string message) {
      if ((OnPITrail != null)) {
        As1senderPITrailEventArgs e = new As1senderPITrailEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._Message = message;
        try {
          this.OnPITrail(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnSSLServerAuthenticationHandler(object sender, As1senderSSLServerAuthenticationEventArgs e);
    [System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    /// <summary>
    /// accept is an in/out flag held in a one-element array. accept[0] seeds e._Accept, and the
    /// value the handler leaves is written back into the same slot, which is how the decision
    /// reaches the caller. Because the element is read only when there are subscribers, an empty
    /// array fails only in that case.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if ((OnSSLServerAuthentication != null)) {
        As1senderSSLServerAuthenticationEventArgs e = new As1senderSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          this.OnSSLServerAuthentication(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
        // Copies the handler's final Accept value back into the caller's array.
        accept[0] = e._Accept;
      }
    }

    public delegate void OnSSLStatusHandler(object sender, As1senderSSLStatusEventArgs e);
    [System.ComponentModel.Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    /// <summary>
    /// Forwards a progress message for the secure connection, using the common handler-error path.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if ((OnSSLStatus != null)) {
        As1senderSSLStatusEventArgs e = new As1senderSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          this.OnSSLStatus(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnStartTransferHandler(object sender, As1senderStartTransferEventArgs e);
    [System.ComponentModel.Description("Fired when the message text starts transferring (on either a send or receive).")]
    public event OnStartTransferHandler OnStartTransfer;

    /// <summary>
    /// The args object carries only Charset; this is the counterpart of FireEndTransfer.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireStartTransfer() {
      if ((OnStartTransfer != null)) {
        As1senderStartTransferEventArgs e = new As1senderStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        try {
          this.OnStartTransfer(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }

    public delegate void OnTransferHandler(object sender, As1senderTransferEventArgs e);
    [System.ComponentModel.Description("Fired while the message text gets transferred to or from MailServer .")]
    public event OnTransferHandler OnTransfer;

    /// <summary>
    /// bytesTransferred is forwarded as given. This wrapper does no accumulation or range checking.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public void FireTransfer(long bytesTransferred) {
      if ((OnTransfer != null)) {
        As1senderTransferEventArgs e = new As1senderTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._BytesTransferred = bytesTransferred;
        try {
          this.OnTransfer(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          this.ReportEventError(ce);
          this.obj.RaiseError(ce);
        }
      }
    }


    /// <summary>
    /// Raises OnError with the wrapped error's code and description, so subscribers see handler
    /// failures as ordinary errors. It does nothing when there are no subscribers, and it does not
    /// catch exceptions thrown by those subscribers.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if (OnError != null) {
        As1senderErrorEventArgs e = new As1senderErrorEventArgs();
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

    /// <summary>
    /// Completion events for the Task-returning methods. Each is raised on the worker thread once
    /// the engine call ends. _ErrorCode and _Description are set only when an EngineException
    /// occurred.
    /// </summary>
    public delegate void OnConnectCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnConnectCompletedHandler ConnectCompleted;
    public delegate void OnDeleteMessageCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnDeleteMessageCompletedHandler DeleteMessageCompleted;
    public delegate void OnDisconnectCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnDisconnectCompletedHandler DisconnectCompleted;
    public delegate void OnProcessQueueCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnProcessQueueCompletedHandler ProcessQueueCompleted;
    public delegate void OnQueueCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnQueueCompletedHandler QueueCompleted;
    public delegate void OnReadReceiptCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnReadReceiptCompletedHandler ReadReceiptCompleted;
    public delegate void OnSendCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnSendCompletedHandler SendCompleted;
    public delegate void OnSetRequestHeaderCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnSetRequestHeaderCompletedHandler SetRequestHeaderCompleted;
    public delegate void OnVerifyReceiptCompletedHandler(object sender, As1senderAsyncCompletedEventArgs e);
    public event OnVerifyReceiptCompletedHandler VerifyReceiptCompleted;

    /// <summary>
    /// Forwards to the engine in both directions; the syncObj field is not consulted here.
    /// </summary>
    [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public System.Object SyncRoot {
      get {
        return obj.GetSyncRoot();
      } set {
        obj.SetSyncRoot(value);
      }
    }

    #region Properties Methods

    /// <summary>
    /// Each read wraps the engine's current attachment collection in a new EDIAttachmentList. The
    /// property has no setter.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Collection of files attached to the current message.")]
    public EDIAttachmentList Attachments {
      get {
        try {
          return (new EDIAttachmentList(this.obj.GetAttachments(), (false)));
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Stored in the engine as an int and cast both ways. By C# cast rules an int with no matching
    /// enum name still comes back as an enum value.
    /// </summary>
    [System.ComponentModel.DefaultValue(As1senderCompressionFormats.cfNone)]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The compression format (if any) to use.")]
    public As1senderCompressionFormats CompressionFormat {
      get {
        try {
          return (As1senderCompressionFormats) obj.GetCompressionFormat();
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetCompressionFormat((int) value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Reading asks the engine whether the mailbox connection is up. Writing passes the value to
    /// SetPopFlag instead of calling Connect or Disconnect.
    /// </summary>
    [System.ComponentModel.DefaultValue(false)]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Shows whether the component is connected.")]
    public Boolean Connected {
      get {
        try {
          return obj.IsPopConnected();
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetPopFlag(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Object-valued properties like this one wrap an engine handle. A null handle reads as null,
    /// and assigning null passes null to the engine without calling Unwrap.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The EDI or other data to be sent.")]
    public EDIData EDIData {
      get {
        try {
          MimePart2 v = this.obj.GetOutgoingFile();
          return (v == null) ? null : new EDIData(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetOutgoingFile((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Follows the ComponentModel ShouldSerialize naming convention, so designer code for EDIData
    /// is emitted only when a value is present. Each call reads the property, which builds a
    /// wrapper and can throw the wrapped exception.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeEDIData() {
      return this.EDIData != null;
    }

    /// <summary>
    /// Passed to the engine as given. The constructor sets "3DES", so a new instance matches the
    /// DefaultValue.
    /// </summary>
    [System.ComponentModel.DefaultValue("3DES")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The algorithm used to encrypt the EDI data.")]
    public string EncryptionAlgorithm {
      get {
        try {
          return Convert.ToString(obj.GetEncryptionAlgorithm());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetEncryptionAlgorithm(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Backed by the engine's GetSslSettings and SetSslSettings handle calls, with the same null
    /// handling as EDIData.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          FirewallHandle v = this.obj.GetSslSettings();
          return (v == null) ? null : new Firewall(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetSslSettings((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }

    /// <summary>
    /// Read through ReadSenderAddress and written through SetSenderAddress; the constructor starts
    /// it empty.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The sender of the original message.")]
    public string From {
      get {
        try {
          return Convert.ToString(obj.ReadSenderAddress());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetSenderAddress(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Both directions go straight to the engine with no validation in this wrapper.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost {
      get {
        try {
          return Convert.ToString(obj.GetLocalHost());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetLocalHost(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// The constructor sets it to "", matching the DefaultValue.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The path to a directory for logging.")]
    public string LogDirectory {
      get {
        try {
          return Convert.ToString(obj.GetLogFileName());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetLogPath(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Read-only: the text comes from GetLogContent on each read.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The log file written.")]
    public string LogFile {
      get {
        try {
          return Convert.ToString(obj.GetLogContent());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// The MailMessage properties are read-only views of engine state. Each getter makes a single
    /// engine call and returns its result as a string or int.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The value of the Cc header of the mail message.")]
    public string MailMessageCc {
      get {
        try {
          return Convert.ToString(obj.GetPopStatus());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// An int count from the engine, with 0 as the designer default.
    /// </summary>
    [System.ComponentModel.DefaultValue(0)]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The number of messages waiting in the mailbox.")]
    public int MailMessageCount {
      get {
        try {
          return obj.GetPopMessageCount();
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The message date for the currently selected message.")]
    public string MailMessageDate {
      get {
        try {
          return Convert.ToString(obj.GetPopLastLine());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The sender of the mail message.")]
    public string MailMessageFrom {
      get {
        try {
          return Convert.ToString(obj.GetPopSenderHeader());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The message headers for the currently selected message.")]
    public string MailMessageHeaders {
      get {
        try {
          return Convert.ToString(obj.GetPopMailboxName());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Assigning a number calls RetrievePopMessage with it, so a set makes an engine call instead
    /// of only storing a value. Reading calls GetPopMessageSize.
    /// </summary>
    [System.ComponentModel.DefaultValue(0)]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The message number on the incoming mail server.")]
    public int MailMessageNumber {
      get {
        try {
          return obj.GetPopMessageSize();
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.RetrievePopMessage(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The value of the ReplyTo header of the mail message.")]
    public string MailMessageReplyTo {
      get {
        try {
          return Convert.ToString(obj.GetPopMessageUid());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue(0)]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The size of the mail message.")]
    public int MailMessageSize {
      get {
        try {
          return obj.GetPopMessageOctets();
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The subject of the mail message.")]
    public string MailMessageSubject {
      get {
        try {
          return Convert.ToString(obj.GetPopMessageId());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The text of the mail message.")]
    public string MailMessageText {
      get {
        try {
          return Convert.ToString(obj.GetPopMessageText());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The recipient of the mail message.")]
    public string MailMessageTo {
      get {
        try {
          return Convert.ToString(obj.GetPopFromHeader());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The unique id of the mail message.")]
    public string MailMessageUID {
      get {
        try {
          return Convert.ToString(obj.GetPopSubject());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Held in the engine as its default host; the constructor starts it empty.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The address of your mail server.")]
    public string MailServer {
      get {
        try {
          return Convert.ToString(obj.GetDefaultHost());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetDefaultHost(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// The options string goes to the engine unparsed by this wrapper.
    /// </summary>
    [System.ComponentModel.DefaultValue("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Used to indicate the options requested for the MDN receipt.")]
    public string MDNOptions {
      get {
        try {
          return Convert.ToString(obj.GetMdnOptions());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetMdnOptions(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Readable and writable. Null is passed through as null, and a non-null receipt is unwrapped
    /// to its engine handle.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The MDN receipt returned from the server.")]
    public MDNReceipt MDNReceipt {
      get {
        try {
          MdnMessage v = this.obj.GetReceivedMdn();
          return (v == null) ? null : new MDNReceipt(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetReceivedMdn((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Emits designer code only when a receipt is present.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeMDNReceipt() {
      return this.MDNReceipt != null;
    }

    /// <summary>
    /// The constructor starts it empty, matching the DefaultValue.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The system to which an MDN should be directed.")]
    public string MDNTo {
      get {
        try {
          return Convert.ToString(obj.GetMdnTo());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetMdnTo(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Has no constructor default; its initial value comes from the engine.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The Id of the message.")]
    public string MessageId {
      get {
        try {
          return Convert.ToString(obj.GetMessageId());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetMessageId(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Starts empty from the constructor and can be set before a call that needs a stored MIC
    /// value.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The Message Integrity Check(s) (one-way hash) of the outgoing message.")]
    public string OriginalContentMIC {
      get {
        try {
          return Convert.ToString(obj.GetOriginalMic());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetOriginalMic(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Kept in the engine through GetPopPath and SetPopPath; the constructor starts it empty.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The password for your incoming mail server.")]
    public string Password {
      get {
        try {
          return Convert.ToString(obj.GetPopPath());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetPopPath(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Certificate properties use the handle pattern: a null CertificateHandle reads as null, and
    /// assigning null sends null.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The public key certificate for the MDN receipt signature.")]
    public Certificate ReceiptSignerCert {
      get {
        try {
          CertificateHandle v = this.obj.GetSigningCertType();
          return (v == null) ? null : new Certificate(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetSigningCert((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Reading the property here builds a Certificate wrapper each time the designer asks.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeReceiptSignerCert() {
      return ReceiptSignerCert != null;
    }

    /// <summary>
    /// Each read wraps the engine's encryption certificate collection in a new CertificateList. The
    /// property has no setter.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The public key certificates of the recipients for this message.")]
    public CertificateList RecipientCerts {
      get {
        try {
          return (new CertificateList(this.obj.GetEncryptionCerts(), (false)));
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Read through ReadRecipientAddress and written through SetRecipientAddress; the constructor
    /// starts it empty.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The recipient of the message.")]
    public string SendTo {
      get {
        try {
          return Convert.ToString(obj.ReadRecipientAddress());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetRecipientAddress(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// The constructor sets "sha-256" so a new instance matches the DefaultValue.
    /// </summary>
    [System.ComponentModel.DefaultValue("sha-256")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Signature algorithm to be used in outgoing messages.")]
    public string SignatureAlgorithm {
      get {
        try {
          return Convert.ToString(obj.GetSignatureAlgorithm());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetSignatureAlgorithm(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Backed by GetSigningCertificate and SetSigningCertificate, with the same null handling as
    /// the other certificate properties.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Contains the certificate to use when signing messages.")]
    public Certificate SigningCert {
      get {
        try {
          CertificateHandle v = this.obj.GetSigningCertificate();
          return (v == null) ? null : new Certificate(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetSigningCertificate((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeSigningCert() {
      return SigningCert != null;
    }

    /// <summary>
    /// Backed by the engine's GetAttachment and SetAttachment handle calls.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          CertificateHandle v = this.obj.GetAttachment();
          return (v == null) ? null : new Certificate(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetAttachment((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return SSLAcceptServerCert != null;
    }

    /// <summary>
    /// Backed by GetSecondaryAttachment and SetSecondaryAttachment.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          CertificateHandle v = this.obj.GetSecondaryAttachment();
          return (v == null) ? null : new Certificate(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          this.obj.SetSecondaryAttachment((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return SSLCert != null;
    }

    /// <summary>
    /// Read-only: there is no setter, and each read wraps the engine's current handle.
    /// </summary>
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          CertificateHandle v = this.obj.GetPrimaryAttachment();
          return (v == null) ? null : new Certificate(v);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Always false because the property has no setter, so the designer must never emit an
    /// assignment for it.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      return false;
    }

    /// <summary>
    /// The setter passes the enum's int value to SetTimeouts, the same call the constructor makes
    /// with 3. Reading uses GetSslStartMode.
    /// </summary>
    [System.ComponentModel.DefaultValue(As1senderSSLStartModes.sslNone)]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("Determines how the component starts the SSL negotiation. By default, SSL will not be used.")]
    public As1senderSSLStartModes SSLStartMode {
      get {
        try {
          return (As1senderSSLStartModes) obj.GetSslStartMode();
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetTimeouts((int) value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// The constructor sets "AS1 Message" so a new instance matches the DefaultValue.
    /// </summary>
    [System.ComponentModel.DefaultValue("AS1 Message")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The subject of the message.")]
    public string Subject {
      get {
        try {
          return Convert.ToString(obj.GetSubject());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetSubject(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    /// <summary>
    /// Held through GetPopFilter and SetPopFilter; the constructor starts it empty.
    /// </summary>
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("AS1Sender")]
    [System.ComponentModel.Description("The username for your incoming mail server.")]
    public string User {
      get {
        try {
          return Convert.ToString(obj.GetPopFilter());
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }

      set {
        try {
          obj.SetPopFilter(value);
        }
        catch (EngineException e) {
          throw new IPWorksEDIAs1senderException(e);
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Four keys are answered here without the engine and before any license check: NodeID,
    /// BuildInfo, MajorVersion and LicenseInfo. Example: Config("MajorVersion") returns "20" and
    /// never touches obj. Any other string is forwarded to obj.Config, and the result is returned
    /// as a string.
    /// </summary>
    public String Config(String configurationString) {
      if (configurationString == "NodeID") {
        return NodeIdentity.GetNodeId();
      }

      if (configurationString == "BuildInfo") {
        return "20.0.8162";
      }

      if (configurationString == "MajorVersion") {
        return "20";
      }

      // Uses the same 95 and type as DoLicenseCheck, with the current rtk, which may be null.
      if (configurationString == "LicenseInfo") {
        return LicenseManager.GetLicenseInfo(95, typeof(As1sender), rtk, "");
      }

      // Ordinary keys need a completed license check before the engine sees them.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        return Convert.ToString(this.obj.Config(configurationString));
      }
      catch (EngineException ce) {
        throw new IPWorksEDIAs1senderException(ce);
      }
    }

    /// <summary>
    /// Runs the lazy license check, then opens the mailbox connection through ConnectPop. Engine
    /// errors are rethrown as IPWorksEDIAs1senderException.
    /// </summary>
    public void Connect() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.ConnectPop();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Task-returning twin of Connect. Errors do not fault the task. They arrive through
    /// ConnectCompleted, so a caller that only awaits sees success either way. The other Async
    /// methods below repeat this shape with their own engine call and Completed event.
    /// </summary>
    public System.Threading.Tasks.Task ConnectAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      // Only one Task-returning call may be pending per instance. Example: calling SendAsync while
      // ConnectAsync runs throws "The previous call to 'ConnectAsync' has not yet completed."
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "ConnectAsync";

      // Runs the engine call on a thread-pool thread. Only EngineException is caught; any other
      // exception type faults the returned task instead.
      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.ConnectPop();
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        // Cleared before the event fires, so a ConnectCompleted handler may start another async
        // call.
        asyncMethodName = "";
        if (ConnectCompleted != null) {
          // On success the args keep their default code and description.
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          ConnectCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// DisposePop is the engine call behind deleting the current message.
    /// </summary>
    public void DeleteMessage() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.DisposePop();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Same shape as ConnectAsync; the outcome is reported through DeleteMessageCompleted.
    /// </summary>
    public System.Threading.Tasks.Task DeleteMessageAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "DeleteMessageAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.DisposePop();
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (DeleteMessageCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          DeleteMessageCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// ClearPopState is the engine call behind disconnecting.
    /// </summary>
    public void Disconnect() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.ClearPopState();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Same shape as ConnectAsync; the outcome is reported through DisconnectCompleted.
    /// </summary>
    public System.Threading.Tasks.Task DisconnectAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "DisconnectAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.ClearPopState();
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (DisconnectCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          DisconnectCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// directory is passed unchanged to the engine's SendText; no path checking happens in this
    /// wrapper.
    /// </summary>
    public void ProcessQueue(string directory) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.SendText(directory);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// directory is captured by the lambda, so the task uses the value passed at call time. The
    /// outcome is reported through ProcessQueueCompleted.
    /// </summary>
    public System.Threading.Tasks.Task ProcessQueueAsync(string directory) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "ProcessQueueAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.SendText(directory);
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (ProcessQueueCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          ProcessQueueCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// directory is passed unchanged to the engine's SendData.
    /// </summary>
    public void Queue(string directory) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.SendData(directory);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Same shape as ProcessQueueAsync; the outcome is reported through QueueCompleted.
    /// </summary>
    public System.Threading.Tasks.Task QueueAsync(string directory) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "QueueAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.SendData(directory);
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (QueueCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          QueueCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// LoadSenderHeaders is the engine call behind reading a receipt.
    /// </summary>
    public void ReadReceipt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.LoadSenderHeaders();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Same shape as ConnectAsync; the outcome is reported through ReadReceiptCompleted.
    /// </summary>
    public System.Threading.Tasks.Task ReadReceiptAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "ReadReceiptAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.LoadSenderHeaders();
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (ReadReceiptCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          ReadReceiptCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// Has no Task-returning twin. It runs the lazy license check, then resets the engine's state.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.Reset();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// SendMessage does the work in the engine. Transfer, log and SSL events may fire through the
    /// Fire methods while it runs.
    /// </summary>
    public void Send() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.SendMessage();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Same shape as ConnectAsync. Events fired during sending run on the worker thread, and the
    /// outcome is reported through SendCompleted.
    /// </summary>
    public System.Threading.Tasks.Task SendAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "SendAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.SendMessage();
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (SendCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          SendCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// The header name and value go to SetCustomHeader unchanged.
    /// </summary>
    public void SetRequestHeader(string headerName, string headerValue) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.SetCustomHeader(headerName, headerValue);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Both arguments are captured by the lambda. Even this quick call takes the async slot and
    /// blocks other Async calls until it finishes.
    /// </summary>
    public System.Threading.Tasks.Task SetRequestHeaderAsync(string headerName, string headerValue) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "SetRequestHeaderAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.SetCustomHeader(headerName, headerValue);
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (SetRequestHeaderCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          SetRequestHeaderCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    /// VerifyAsyncReceipt is the engine call behind verifying a receipt.
    /// </summary>
    public void VerifyReceipt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        this.obj.VerifyAsyncReceipt();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs1senderException(e);
      }
    }

    /// <summary>
    /// Same shape as ConnectAsync; the outcome is reported through VerifyReceiptCompleted.
    /// </summary>
    public System.Threading.Tasks.Task VerifyReceiptAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }

      asyncMethodName = "VerifyReceiptAsync";

      return System.Threading.Tasks.Task.Run(() => {
      EngineException asyncMethodException = null;
      try {
        this.obj.VerifyAsyncReceipt();
      }
      catch (EngineException e) {
        asyncMethodException = e;
      }
      finally {
        asyncMethodName = "";
        if (VerifyReceiptCompleted != null) {
          As1senderAsyncCompletedEventArgs e = new As1senderAsyncCompletedEventArgs();
          if (asyncMethodException != null) {
            e._ErrorCode = asyncMethodException.GetCode();
            e._Description = asyncMethodException.GetDescription();
          }
          VerifyReceiptCompleted(this, e);
        }
      }
      });
    }

    #endregion
  }
}
