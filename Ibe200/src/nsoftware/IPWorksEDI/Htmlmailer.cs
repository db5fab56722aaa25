/*
 * Exposes a mail-sending engine as a designer-friendly Component. Every property getter and setter
 * forwards to the single MailerEngine held in obj and rethrows any EngineException as the
 * component's own exception type. The engine gets this instance at construction and calls back
 * through the public Fire methods, which build event-argument objects, invoke subscribers, and
 * hand handler failures back to the engine. Operation methods first pass a once-per-instance
 * license gate kept in rtk_pass. Async variants then run the same engine call on the thread pool
 * and report the outcome through a matching Completed event, with asyncMethodName allowing only
 * one async call at a time.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	using System.IO;
	using System.Threading.Tasks;
	using Ibe200.Database;
	using Core;

	/// <summary>
	///   The Htmlmailer component is used for formatting and sending MIME encoded mail messages with HTML content.
	/// </summary>
	/// <remarks>
	///  <para><b>Connecting</b></para>
	///
	///  <para> The Htmlmailer component connects to a mail server specified by the MailServer property, using the port number specified by the MailPort property.</para>
	///  
	///  <para>Connect and Disconnect are used to establish or cancel the connection to the host. Connected indicates the current
	///  connection state.</para>
	///  
	///   <para><b>Message Headers</b></para>
	///  
	///  <para>The main message headers are set through the MessageDate, MessageText, MessageHTML, SendTo, From and Subject properties.
	///  To specify additional headers, use the OtherHeaders property and set it to a valid RFC822 header.</para>
	/// 
	///
	///  <para><b>Sending a message</b></para>
	///
	///  <para>Set MailServer and MailPort, set SendTo to the email address to which you want to send a message, and then call the Send method.</para>
	/// 
	///
	///   <para><b>Message Attachments</b></para>
	///
	///   <para>The Attachments property is a collection of files to attach to the message. Files are added with the AddAttachment method.</para>
	///    
	///   <para><b>Queuing messages</b></para>
	///
	///   <para>The Queue method saves the message to the given directory instead of sending it. When you are ready to send
	///   the queued messages, call the ProcessQueue method.</para>
	///
	/// </remarks>
	public class Htmlmailer : System.ComponentModel.Component ,ITransferStatusEvents ,IBaseEvents {

	/// <summary>
	/// All property reads and writes and all operations go to this engine. It is created in the
	/// string constructor with this instance, so the engine can raise the Fire callbacks below, and
	/// it is disposed in MyDispose.
	/// </summary>
	private MailerEngine obj;

	/// <summary>
	/// Lock object created before the engine and passed to it. The SyncRoot property asks the
	/// engine rather than this field, so after SyncRoot is assigned the two need not refer to the
	/// same object.
	/// </summary>
	private object syncObj;

    // Constructor
    public Htmlmailer() : this("") { }

	/// <summary>
	/// Chains to the string constructor with an empty key, so the engine is built and defaulted
	/// first. The license check is then left to the first gated method call, and the context is
	/// stored only afterwards.
	/// </summary>
	public Htmlmailer(Object context) :	this("") 
	{
		this.uiContext = context;
	}

  /// <summary>
  /// An empty string means no async call is pending. Each async method sets this to its own name on
  /// the caller's thread before starting the task, and the task's finally block sets it back to
  /// empty. While it is non-empty, any other async method throws InvalidOperationException. The
  /// synchronous methods never look at it.
  /// </summary>
  string asyncMethodName = "";

  /// <summary>
  /// Builds the lock and engine, then pushes starting values into the engine. The integer arguments
  /// are the engine-level codes behind the enum properties, for example 0 for AuthMechanism,
  /// Importance, Priority and Sensitivity. Timeout gets 60 and ParseHTML gets true, matching their
  /// DefaultValue attributes.
  /// </summary>
  public Htmlmailer(string rtk) {
    // If the engine throws an EngineException during this block, the remaining defaults are
    // skipped. The exception is swallowed, so construction still goes on to the key handling
    // below.
    try {
      this.syncObj = new object();
      this.obj = new MailerEngine(this, this.syncObj);
      this.obj.SetAuthMechanism(0);
      this.obj.SetBCc("");
      this.obj.SetCc("");
      this.obj.SetDeliveryNotificationTo("");
      this.obj.SetFrom("");
      this.obj.SetImportance(0);
      this.obj.SetMailServer("");
      this.obj.SetMessageHTML("");
      this.obj.SetMessageText("");
      this.obj.SetParseHTML(true);
      this.obj.SetPriority(0);
      this.obj.SetReadReceiptTo("");
      this.obj.SetReplyTo("");
      this.obj.SetSendTo("");
      this.obj.SetSensitivity(0);
      this.obj.SetSSLStartMode(3);
      this.obj.SetSubject("");
      this.obj.SetTimeout(60);
    }
    catch (EngineException e) {
    }

    // A non-empty key is stored and checked at once, and rtk_pass is then set so later calls skip
    // the gate. With a null or empty key, rtk_pass stays false and the first gated method runs the
    // check instead.
    if ((rtk != null) && (rtk.Length > 0)) {
      this.rtk = rtk;
      DoLicenseCheck ();
      rtk_pass = true;
    }
  }
  

  /// <summary>
  /// Releases the engine. It is called only from Dispose, which runs it before the base class
  /// cleanup.
  /// </summary>
  private void MyDispose() {
    this.obj.Dispose();
  }

  /// <summary>
  /// The try/finally makes sure base.Dispose runs even if disposing the engine throws. The
  /// disposing flag is not used for the engine step, so the engine is released on both the explicit
  /// path and the finalizer path.
  /// </summary>
  protected override void Dispose(bool disposing){
    try {
      this.MyDispose();
    }
    finally {
      base.Dispose(disposing);
    }
  }
  
  /// <summary>
  /// Key set by the string constructor or by the RuntimeLicense setter. The RuntimeLicense getter
  /// also fills it in with a fetched value when it is empty.
  /// </summary>
  string rtk;
  /// <summary>
  /// Once true, it is never set back to false anywhere in this class, so the license check runs at
  /// most once per instance after it succeeds.
  /// </summary>
  bool rtk_pass;
  object uiContext;
  /// <summary>
  /// Asks LicenseManager to validate rtk for this component type, using the same fixed product code
  /// as RuntimeLicense and Config. A LicenseException is caught: its message goes to
  /// ShowTrialDialog and rtk_pass is set to true. Any other exception type propagates to the
  /// caller, which then never reaches its own rtk_pass assignment, so the check is retried on the
  /// next gated call.
  /// </summary>
  private void DoLicenseCheck()
  {
    try {
      LicenseManager.
        CheckLicense(42, typeof(Htmlmailer), rtk);
    } catch (LicenseException e) {
      string title = "IPWorks EDI 2020 (Htmlmailer)";
      string msg = e.Message;
      ShowTrialDialog(msg,  title);
      rtk_pass = true;
    }
  }

  private void ShowTrialDialog(string error, string title)
  {
  }

  /// <summary>Runtime license key (derived automatically from the development license).</summary>
  [System.ComponentModel.DefaultValue("")]
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    // If a non-empty key is already held, it is returned unchanged.
    get { 
      if ((rtk != null) && (rtk.Length > 0)) {
        return rtk;
      }

      // Otherwise a runtime key is requested from LicenseManager and cached in rtk, so the getter
      // has a side effect. Any exception is swallowed and the error code written to rtk_err is
      // ignored.
      try {
        int rtk_err = 0;
        this.rtk = LicenseManager.
          GetRuntimeLicense(42, typeof(Htmlmailer), ref rtk_err);
      }
      catch (Exception e) {
      }

      // A null result is reported as an empty string, so callers never see null from this
      // property.
      if (rtk != null) {
        return rtk; 
      } else {
        return "";
      }
    }
    // Null or empty values are ignored and leave the current key in place. The value "-" first
    // passes the non-empty test and is stored, then the second test replaces it with null. The key
    // is therefore cleared, and the next get fetches a fresh one.
    set {
      if ((value != null) && (value.Length > 0)) {
        this.rtk = value;
      }

      if (value == "-") {
        this.rtk = null;
      }
    }
  }
  

  /// <summary>Information about the component. Click to visit the product web page.</summary>
  [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
  [System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.vendor.example")]
  	public string About
  	{
    // Returns a fixed identification string.
    get {
      return "IPWorks EDI 2020 [Build 8162]";
    }
    // Discards the assigned value, so the property can be assigned but always reads back the same
    // string.
    set { }
  }
  

  /// <summary>Fired to indicate changes in connection state.</summary>
  [System.ComponentModel.Description("Fired to indicate changes in connection state.")]
  public event OnConnectionStatusHandler OnConnectionStatus;
  /// <summary>
  /// This is the shape shared by every Fire method below. It returns at once when nobody is
  /// subscribed, so no arguments are built. It stamps the engine's current Charset onto the
  /// arguments and copies the engine values into the backing fields, then invokes the subscribers.
  /// </summary>
  public delegate void OnConnectionStatusHandler(object sender, HtmlmailerConnectionStatusEventArgs e);
  /// <summary>
  /// The engine calls this to raise the event. It is public so the engine can reach it, but
  /// EditorBrowsable hides it from IntelliSense.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
    if (OnConnectionStatus == null) return;

    HtmlmailerConnectionStatusEventArgs e = new HtmlmailerConnectionStatusEventArgs();

    e.Charset = this.obj.GetCharset();
    e._ConnectionEvent = connectionEvent;
    e._StatusCode = statusCode;
    e._Description = description;

    // An exception from a subscriber is not allowed to escape into the engine. It is wrapped with
    // code -1 and its message, reported first through OnError, and then passed to the engine with
    // SetEventError.
    try {
      OnConnectionStatus(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>Fired when the message text completes transferring.</summary>
  [System.ComponentModel.Description("Fired when the message text completes transferring.")]
  public event OnEndTransferHandler OnEndTransfer;
  public delegate void OnEndTransferHandler(object sender, HtmlmailerEndTransferEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireEndTransfer(int direction) {
    if (OnEndTransfer == null) return;

    // Only the direction value is carried, so subscribers learn which way a transfer ended, not
    // how many bytes moved.
    HtmlmailerEndTransferEventArgs e = new HtmlmailerEndTransferEventArgs();

    e.Charset = this.obj.GetCharset();
    e._Direction = direction;

    try {
      OnEndTransfer(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>Information about errors during data delivery.</summary>
  [System.ComponentModel.Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, HtmlmailerErrorEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    // Unlike the other Fire methods, a failing handler here is passed only to SetEventError. Going
    // through ReportEventError would call the same OnError handler that just threw.
    if (OnError == null) return;

    HtmlmailerErrorEventArgs e = new HtmlmailerErrorEventArgs();

    e.Charset = this.obj.GetCharset();
    e._ErrorCode = errorCode;
    e._Description = description;

    try {
      OnError(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>Traces the commands sent to the mail server, and the respective replies.</summary>
  [System.ComponentModel.Description("Traces the commands sent to the mail server, and the respective replies.")]
  public event OnPITrailHandler OnPITrail;
  public delegate void OnPITrailHandler(object sender, HtmlmailerPITrailEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FirePITrail(int direction, string message) {
    if (OnPITrail == null) return;

    // The arguments carry each protocol line with its direction, so a subscriber can log the full
    // command and reply exchange.
    HtmlmailerPITrailEventArgs e = new HtmlmailerPITrailEventArgs();

    e.Charset = this.obj.GetCharset();
    e._Direction = direction;
    e._Message = message;

    try {
      OnPITrail(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the PITrail event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>Fired after the server presents its certificate to the client.</summary>
  [System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
  public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLServerAuthenticationHandler(object sender, HtmlmailerSSLServerAuthenticationEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
    // The accept parameter is a one-element array used as an in/out value. Its first slot seeds
    // Accept and receives the subscriber's decision afterwards. With no subscriber the method
    // returns before touching the array, so the engine keeps whatever value it placed there.
    if (OnSSLServerAuthentication == null) return;

    HtmlmailerSSLServerAuthenticationEventArgs e = new HtmlmailerSSLServerAuthenticationEventArgs();

    e.Charset = this.obj.GetCharset();
    e._CertEncodedB = certEncoded;
    e._CertSubject = certSubject;
    e._CertIssuer = certIssuer;
    e._Status = status;
    // With a subscriber present, this indexing requires a non-null array of at least one element.
    e._Accept = accept[0];

    try {
      OnSSLServerAuthentication(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
    // Runs after the try/catch, so the Accept value is written back even when the handler threw,
    // whatever it held at that moment.
    accept[0] = e._Accept;
  }

  /// <summary>Shows the progress of the secure connection.</summary>
  [System.ComponentModel.Description("Shows the progress of the secure connection.")]
  public event OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSSLStatusHandler(object sender, HtmlmailerSSLStatusEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireSSLStatus(string message) {
    if (OnSSLStatus == null) return;

    // Only the progress message is passed, and a handler exception is routed through OnError and
    // SetEventError as in the other Fire methods.
    HtmlmailerSSLStatusEventArgs e = new HtmlmailerSSLStatusEventArgs();

    e.Charset = this.obj.GetCharset();
    e._Message = message;

    try {
      OnSSLStatus(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>Fired when the message text starts transferring.</summary>
  [System.ComponentModel.Description("Fired when the message text starts transferring.")]
  public event OnStartTransferHandler OnStartTransfer;
  public delegate void OnStartTransferHandler(object sender, HtmlmailerStartTransferEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireStartTransfer(int direction) {
    if (OnStartTransfer == null) return;

    // The arguments carry only the direction, as FireEndTransfer does, so matching start and end
    // events have the same shape.
    HtmlmailerStartTransferEventArgs e = new HtmlmailerStartTransferEventArgs();

    e.Charset = this.obj.GetCharset();
    e._Direction = direction;

    try {
      OnStartTransfer(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>Fired while the message text gets transferred to MailServer .</summary>
  [System.ComponentModel.Description("Fired while the message text gets transferred to MailServer .")]
  public event OnTransferHandler OnTransfer;
  public delegate void OnTransferHandler(object sender, HtmlmailerTransferEventArgs e);
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireTransfer(int direction, long bytesTransferred, int percentDone) {
    if (OnTransfer == null) return;

    // Byte count and percentage are copied exactly as the engine supplies them. No range check is
    // done here, so any clamping of percentDone is up to the engine.
    HtmlmailerTransferEventArgs e = new HtmlmailerTransferEventArgs();

    e.Charset = this.obj.GetCharset();
    e._Direction = direction;
    e._BytesTransferred = bytesTransferred;
    e._PercentDone = percentDone;

    try {
      OnTransfer(this, e);
    }catch(Exception _ex){
      EngineException _ax = new EngineException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
      ReportEventError(_ax);
      this.obj.SetEventError(_ax);
    }
  
  }

  /// <summary>
  /// Converts a wrapped handler failure into an Error event using the exception's code and
  /// description. Unlike the Fire methods, it sets no Charset. The call is not inside try/catch, so
  /// if the OnError handler throws here, the exception leaves the caller's catch block before
  /// SetEventError runs.
  /// </summary>
  void ReportEventError(EngineException ce){
    if (OnError != null){
      HtmlmailerErrorEventArgs e = new HtmlmailerErrorEventArgs();
      e._ErrorCode = ce.GetCode();
      e._Description = ce.GetDescription();
      OnError(this, e);
    }
  }  

    // delegates
    public delegate void OnAddAttachmentCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
    /// <summary>
    /// Every Completed delegate uses the same argument type. The error code and description are
    /// filled only when the engine call failed, so on success they keep their default values.
    /// </summary>
    public delegate void OnConnectCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
    public delegate void OnDisconnectCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
    public delegate void OnProcessQueueCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
    public delegate void OnQueueCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
    public delegate void OnSendCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
    public delegate void OnSetMessageHTMLStreamCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);

    /// <summary>Fired when AddAttachment finishes.</summary>
    public event OnAddAttachmentCompletedHandler AddAttachmentCompleted;
    
    /// <summary>Fired when Connect finishes.</summary> 
    public event OnConnectCompletedHandler ConnectCompleted;
    
    /// <summary>Fired when Disconnect finishes.</summary> 
    public event OnDisconnectCompletedHandler DisconnectCompleted;

    /// <summary>Fired when ProcessQueue finishes.</summary>
    public event OnProcessQueueCompletedHandler ProcessQueueCompleted;

    /// <summary>Fired when Queue finishes.</summary>
    public event OnQueueCompletedHandler QueueCompleted;
    
    /// <summary>Fired when Send finishes.</summary> 
    public event OnSendCompletedHandler SendCompleted;
    
    /// <summary>Fired when SetMessageHTMLStream finishes.</summary> 
    public event OnSetMessageHTMLStreamCompletedHandler SetMessageHTMLStreamCompleted;

    /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
    [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
    	public object SyncRoot{
      // Both accessors go straight to the engine. The syncObj field given at construction is the
      // starting value only as far as the engine keeps it.
      get{ return this.obj.GetSyncRoot(); }
      set{ this.obj.SetSyncRoot(value); }
    }
    

  /// <summary>The paths of files to attach to the message.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The paths of files to attach to the message.")]
  	public FileAttachmentList Attachments{
    // Each read builds a new FileAttachmentList around the engine's list. Two reads therefore
    // return different wrapper objects, and they should be compared by content, not by reference.
    get {
      try {
        return new FileAttachmentList(this.obj.GetAttachments(), false);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Used when connecting to the mail server.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Used when connecting to the mail server.")]
  [System.ComponentModel.DefaultValue(HtmlmailerAuthMechanisms.amUserPassword)]
  	public HtmlmailerAuthMechanisms AuthMechanism{
    // The enum value is converted to and from the engine's integer code with a plain cast, so an
    // integer the enum does not define passes through without a check.
    get {
      try {
        return (HtmlmailerAuthMechanisms) this.obj.GetAuthMechanism();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetAuthMechanism((int) value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A comma separated list of addresses for blind carbon copies (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A comma separated list of addresses for blind carbon copies (optional).")]
  [System.ComponentModel.DefaultValue("")]
  	public string BCc{
    get {
      try {
        // The cast only types the engine result. Like every wrapper here, an EngineException is
        // rethrown as the component exception with the same details.
        return (string) this.obj.GetBCc();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetBCc(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A comma separated list of addresses for carbon copies (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A comma separated list of addresses for carbon copies (optional).")]
  [System.ComponentModel.DefaultValue("")]
  	public string Cc{
    get {
      try {
        return (string) this.obj.GetCc();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetCc(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Used to send additional commands directly to the server.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Used to send additional commands directly to the server.")]
  [System.ComponentModel.DefaultValue("")]
  	public string Command{
    // The getter always returns an empty string without asking the engine. A command can be sent
    // by assigning it, but it cannot be read back.
    get {
      try {
        return (string) "";
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetCommand(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Shows whether the component is connected.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Shows whether the component is connected.")]
  [System.ComponentModel.DefaultValue(false)]
  	public bool Connected{
    get {
      try {
        // Reads the live state from the engine. Assigning to the setter forwards the flag to the
        // engine, which makes assignment a second route besides Connect and Disconnect.
        return (bool) this.obj.GetConnected();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetConnected(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Email address to which to send a delivery notification.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Email address to which to send a delivery notification.")]
  [System.ComponentModel.DefaultValue("")]
  	public string DeliveryNotificationTo{
    get {
      try {
        return (string) this.obj.GetDeliveryNotificationTo();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetDeliveryNotificationTo(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A set of properties related to firewall access.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A set of properties related to firewall access.")]
  	public Firewall Firewall{
    get {
      try {
// A null engine handle becomes null. Otherwise each read wraps the handle in a new Firewall
// object.
FirewallHandle firewallHandle = this.obj.GetFirewall();
return (firewallHandle==null) ? null : new Firewall(firewallHandle);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        // A null value is passed as a null handle, and a non-null value is unwrapped to its handle
        // before the engine sees it.
        this.obj.SetFirewall(value!=null ? value.Unwrap() : null);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }    
  /// <summary>
  /// The designer uses ShouldSerialize methods by naming convention. Firewall settings are written
  /// out only when the property is non-null.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {return this.Firewall!=null;}
  

  /// <summary>The email address of the sender (required).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The email address of the sender (required).")]
  [System.ComponentModel.DefaultValue("")]
  	public string From{
    get {
      try {
        return (string) this.obj.GetFrom();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetFrom(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The path to a local HTML file.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The path to a local HTML file.")]
  [System.ComponentModel.DefaultValue("")]
  	public string HTMLFile{
    get {
      try {
        // Forwards the path string as given. Whether the file exists is not checked here, so any
        // error comes from the engine.
        return (string) this.obj.GetHTMLFile();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetHTMLFile(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The current status of the component.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The current status of the component.")]
  [System.ComponentModel.DefaultValue(true)]
  	public bool Idle{
    get {
      try {
        // Read-only view of engine state. No setter exists, so only the engine changes it.
        return (bool) this.obj.GetIdle();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The embedded images in the HTML message.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The embedded images in the HTML message.")]
  	public HTMLImageList Images{
    get {
      try {
        // Like Attachments, each read gives a new HTMLImageList wrapper over the engine's
        // collection.
        return new HTMLImageList(this.obj.GetImages(), false);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Importance of the mail message (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Importance of the mail message (optional).")]
  [System.ComponentModel.DefaultValue(HtmlmailerImportances.miUnspecified)]
  	public HtmlmailerImportances Importance{
    get {
      try {
        return (HtmlmailerImportances) this.obj.GetImportance();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetImportance((int) value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The last reply from the server.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The last reply from the server.")]
  [System.ComponentModel.DefaultValue("")]
  	public string LastReply{
    get {
      try {
        // Read-only. The value is whatever the engine kept from its most recent server exchange,
        // read when the getter runs.
        return (string) this.obj.GetLastReply();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  [System.ComponentModel.DefaultValue("")]
  	public string LocalHost{
    get {
      try {
        return (string) this.obj.GetLocalHost();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetLocalHost(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The server port for SMTP (default 25).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The server port for SMTP (default 25).")]
  [System.ComponentModel.DefaultValue(25)]
  	public int MailPort{
    get {
      try {
        // The constructor does not set this value, so its starting value comes from the engine and
        // not from the DefaultValue attribute.
        return (int) this.obj.GetMailPort();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetMailPort(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The name or address of a mail server (mail relay).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The name or address of a mail server (mail relay).")]
  [System.ComponentModel.DefaultValue("")]
  	public string MailServer{
    get {
      try {
        return (string) this.obj.GetMailServer();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetMailServer(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Date of the mail message (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Date of the mail message (optional).")]
  [System.ComponentModel.DefaultValue("*")]
  	public string MessageDate{
    get {
      try {
        // The DefaultValue attribute gives "*", but the constructor never sets this property, so
        // the starting value comes from the engine.
        return (string) this.obj.GetMessageDate();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetMessageDate(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The HTML version of the message.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The HTML version of the message.")]
  [System.ComponentModel.DefaultValue("")]
  	public string MessageHTML{
    get {
      try {
        return (string) this.obj.GetMessageHTML();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetMessageHTML(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The Message Identifier for the message.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The Message Identifier for the message.")]
  [System.ComponentModel.DefaultValue("*")]
  	public string MessageId{
    get {
      try {
        // Like MessageDate, its "*" DefaultValue is not applied by the constructor, and the
        // starting value comes from the engine.
        return (string) this.obj.GetMessageId();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetMessageId(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The collection of recipients of the message.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The collection of recipients of the message.")]
  	public MessageRecipientList MessageRecipients{
    get {
      try {
        // Each read gives a new MessageRecipientList wrapper over the engine's recipient
        // collection.
        return new MessageRecipientList(this.obj.GetMessageRecipients(), false);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The plain text version of the message.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The plain text version of the message.")]
  [System.ComponentModel.DefaultValue("")]
  	public string MessageText{
    get {
      try {
        return (string) this.obj.GetMessageText();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetMessageText(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>An RFC 822 compliant string consisting of extra headers.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("An RFC 822 compliant string consisting of extra headers.")]
  [System.ComponentModel.DefaultValue("")]
  	public string OtherHeaders{
    get {
      try {
        return (string) this.obj.GetOtherHeaders();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetOtherHeaders(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Controls the behavior of the MessageHTML property.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Controls the behavior of the MessageHTML property.")]
  [System.ComponentModel.DefaultValue(true)]
  	public bool ParseHTML{
    get {
      try {
        // The constructor sets this to true, in line with its DefaultValue attribute.
        return (bool) this.obj.GetParseHTML();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetParseHTML(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A password for logon to the MailServer .</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A password for logon to the MailServer .")]
  [System.ComponentModel.DefaultValue("")]
  	public string Password{
    get {
      try {
        return (string) this.obj.GetPassword();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetPassword(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Priority of the mail message (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Priority of the mail message (optional).")]
  [System.ComponentModel.DefaultValue(HtmlmailerPriorities.epUnspecified)]
  	public HtmlmailerPriorities Priority{
    get {
      try {
        return (HtmlmailerPriorities) this.obj.GetPriority();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetPriority((int) value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Email address to send a read receipt to.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Email address to send a read receipt to.")]
  [System.ComponentModel.DefaultValue("")]
  	public string ReadReceiptTo{
    get {
      try {
        return (string) this.obj.GetReadReceiptTo();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetReadReceiptTo(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A mail address to which to reply (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A mail address to which to reply (optional).")]
  [System.ComponentModel.DefaultValue("")]
  	public string ReplyTo{
    get {
      try {
        return (string) this.obj.GetReplyTo();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetReplyTo(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A comma separated list of addresses for destinations (required).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A comma separated list of addresses for destinations (required).")]
  [System.ComponentModel.DefaultValue("")]
  	public string SendTo{
    get {
      try {
        // Passed through as a single string. Splitting on commas is up to the engine, not this
        // wrapper.
        return (string) this.obj.GetSendTo();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSendTo(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Sensitivity of the mail message (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Sensitivity of the mail message (optional).")]
  [System.ComponentModel.DefaultValue(HtmlmailerSensitivities.esUnspecified)]
  	public HtmlmailerSensitivities Sensitivity{
    get {
      try {
        return (HtmlmailerSensitivities) this.obj.GetSensitivity();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSensitivity((int) value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  	public Certificate SSLAcceptServerCert{
    get {
      try {
// Null handles map to null, and each non-null read wraps the handle in a new Certificate.
CertificateHandle certHandle = this.obj.GetSSLAcceptServerCert();
return (certHandle==null) ? null : new Certificate(certHandle);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSSLAcceptServerCert(value!=null ? value.Unwrap() : null);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }    
  /// <summary>
  /// Serialized by the designer only when a certificate is assigned.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {return SSLAcceptServerCert!=null;}
  

  /// <summary>The certificate to be used during SSL negotiation.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
  	public Certificate SSLCert{
    get {
      try {
CertificateHandle certHandle = this.obj.GetSSLCert();
return (certHandle==null) ? null : new Certificate(certHandle);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSSLCert(value!=null ? value.Unwrap() : null);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }    
  /// <summary>
  /// Same rule as SSLAcceptServerCert: written out only when non-null.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {return SSLCert!=null;}
  

  /// <summary>Whether TLS/SSL is enabled.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Whether TLS/SSL is enabled.")]
  [System.ComponentModel.DefaultValue(false)]
  	public bool SSLEnabled{
    get {
      try {
        return (bool) this.obj.GetSSLEnabled();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSSLEnabled(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The server certificate for the last established connection.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The server certificate for the last established connection.")]
  	public Certificate SSLServerCert{
    get {
      try {
// Read-only. It reflects the certificate the engine recorded for the last connection, wrapped in a
// new Certificate on each read.
CertificateHandle certHandle = this.obj.GetSSLServerCert();
return (certHandle==null) ? null : new Certificate(certHandle);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }   
  /// <summary>
  /// Always false, so the designer never writes out this read-only, connection-dependent value.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {return false;}
  

  /// <summary>Determines how the component starts the SSL negotiation.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("Determines how the component starts the SSL negotiation.")]
  [System.ComponentModel.DefaultValue(HtmlmailerSSLStartModes.sslNone)]
  	public HtmlmailerSSLStartModes SSLStartMode{
    get {
      try {
        // The constructor pushes engine code 3 for this property, while the attribute names
        // sslNone. Check how the engine maps codes before relying on the attribute.
        return (HtmlmailerSSLStartModes) this.obj.GetSSLStartMode();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSSLStartMode((int) value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>The subject of the mail message (optional).</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("The subject of the mail message (optional).")]
  [System.ComponentModel.DefaultValue("")]
  	public string Subject{
    get {
      try {
        return (string) this.obj.GetSubject();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetSubject(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A timeout for the component.</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A timeout for the component.")]
  [System.ComponentModel.DefaultValue(60)]
  	public int Timeout{
    get {
      try {
        // The value is in the engine's units. The constructor sets 60 to match the DefaultValue
        // attribute.
        return (int) this.obj.GetTimeout();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetTimeout(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>A user identifier to login as in the MailServer .</summary>
  [System.ComponentModel.Category("HTMLMailer")]
  [System.ComponentModel.Description("A user identifier to login as in the MailServer .")]
  [System.ComponentModel.DefaultValue("")]
  	public string User{
    get {
      try {
        return (string) this.obj.GetUser();
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
    set {
      try {
        this.obj.SetUser(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIHtmlmailerException(e);
      }
    }
  }
  

  /// <summary>Adds a file to the Attachments collection.</summary>
  	public void AddAttachment(string fileName){
    // The license gate used by every operation method. It runs DoLicenseCheck only while rtk_pass
    // is false and sets the flag afterwards, so each instance pays for the check once unless the
    // check throws something other than a LicenseException.
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      this.obj.AddAttachment(fileName);
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.AddAttachment.</summary>
  public Task AddAttachmentAsync(string fileName){
    // The gate runs before the pending-call test, so a license problem shows up even when another
    // async call is in progress.
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    // The pending-call test and the assignment below are two separate steps on the caller's
    // thread. The guard stops only a later async call that starts after the name has been written.
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "AddAttachmentAsync";
    // An engine failure is caught inside the task and reported only through
    // AddAttachmentCompleted, so the returned Task completes normally even when the engine failed.
    // Exceptions of other types escape and fault the Task instead.
    return Task.Run(() => {
      EngineException caughtError = null;
      try {
        this.obj.AddAttachment(fileName);
        return;
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        // The name is cleared before the Completed event fires, so a handler may start another
        // async call right away.
        this.asyncMethodName = "";

        // Raised on the thread-pool thread that ran the task, not on the caller's thread.
        if (this.AddAttachmentCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          AddAttachmentCompleted(this, e);
        }
      }
    });
  }
  

  /// <summary>This method sets or retrieves a configuration setting.</summary>
	public string Config(string configurationString){
    // Four keys are answered locally, without the license gate and without the engine. The
    // comparison is exact and case-sensitive, so "nodeid" goes to the engine instead.
    if (configurationString == "NodeID") {
      return NodeIdentity.GetNodeId();
    }

    if (configurationString == "BuildInfo") {
      return "20.0.8162";
    } 

    if (configurationString == "MajorVersion") {
      return "20";
    } 

    // Passes the current rtk, which may be null when no key has been set or fetched.
    if (configurationString == "LicenseInfo") {
      return LicenseManager.
        GetLicenseInfo(42, typeof(Htmlmailer), rtk, "");
    }

    // Every other configuration string passes the license gate before the engine reads or applies
    // it.
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }

    try {
      return (string) this.obj.Config(configurationString);
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Connects to the MailServer .</summary>
  	public void Connect(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Connection failures come back as EngineException and are rethrown as the component
      // exception. Connection progress appears through FireConnectionStatus while the call runs.
      this.obj.Connect();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.Connect.</summary>
  public Task ConnectAsync(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "ConnectAsync";
    // Follows the same pattern as AddAttachmentAsync. A failed connection completes the Task
    // normally and shows up only in the error fields of ConnectCompleted.
    return Task.Run(() => {
      EngineException caughtError = null;
      try {
        this.obj.Connect();
        return;
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        this.asyncMethodName = "";

        // Subscribers that care about failure must check the error code in the arguments, since
        // the Task itself gives no sign of an engine error.
        if (this.ConnectCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          ConnectCompleted(this, e);
        }
      }
    });
  }
  

  /// <summary>Disconnects from the MailServer .</summary>
  	public void Disconnect(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      this.obj.Disconnect();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.Disconnect.</summary>
  public Task DisconnectAsync(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "DisconnectAsync";
    // Runs Disconnect on the thread pool. Because asyncMethodName is shared, a disconnect cannot
    // be started while any other async method, such as SendAsync, is still pending.
    return Task.Run(() => {
      EngineException caughtError = null;
      try {
        this.obj.Disconnect();
        return;
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        this.asyncMethodName = "";

        if (this.DisconnectCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          DisconnectCompleted(this, e);
        }
      }
    });
  }
  

  /// <summary>Processes pending events.</summary>
  	public void DoEvents(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Forwards directly to the engine. It is gated like every other operation, so the first call
      // may run the license check.
      this.obj.DoEvents();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Interrupts the current action.</summary>
  	public void Interrupt(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Not covered by the async guard, so it can be called while an async operation is pending,
      // which lets a caller stop it from another thread.
      this.obj.Interrupt();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Sends all queued messages in the directory.</summary>
  	public void ProcessQueue(string queueDir){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Whether queueDir exists and holds valid files is left to the engine. Failures arrive as
      // EngineException and are rethrown as the component exception.
      this.obj.ProcessQueue(queueDir);
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.ProcessQueue.</summary>
  public Task ProcessQueueAsync(string queueDir){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "ProcessQueueAsync";
    // A failure reaches the caller only through ProcessQueueCompleted, because the Task completes
    // normally after an engine error.
    return Task.Run(() => {
      EngineException caughtError = null;
      try {
        this.obj.ProcessQueue(queueDir);
        return;
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        this.asyncMethodName = "";

        if (this.ProcessQueueCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          ProcessQueueCompleted(this, e);
        }
      }
    });
  }
  

  /// <summary>Queues the message to the specified directory.</summary>
  	public string Queue(string queueDir){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Returns the engine's string result for the queued message.
      return (string) this.obj.Queue(queueDir);
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.Queue.</summary>
  public Task<string> QueueAsync(string queueDir){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "QueueAsync";
    // Unlike the other async methods, this task produces a value. On engine failure, result stays
    // null and the Task still completes normally, so a null result together with an error code in
    // QueueCompleted marks failure.
    return Task.Run(() => {
      EngineException caughtError = null;
      string result = null;
      try {
        result = this.obj.Queue(queueDir);
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        this.asyncMethodName = "";

        // The event arguments do not carry the queued result, so subscribers who need it must read
        // it from the returned Task.
        if (this.QueueCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          QueueCompleted(this, e);
        }
      }
      // Reached on both success and handled failure, because the catch block swallows the
      // EngineException instead of rethrowing it.
      return result;
    });
  }
  

  /// <summary>Resets the component.</summary>
  	public void Reset(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Not guarded by asyncMethodName, so calling it while an async operation is still running
      // leaves both acting on the same engine at once.
      this.obj.Reset();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Clears the set message headers from the component's current state.</summary>
  	public void ResetHeaders(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // Forwards to the engine's own header reset. Which properties count as headers is decided
      // there, not in this wrapper.
      this.obj.ResetHeaders();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Sends the message to the MailServer .</summary>
  	public void Send(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // The message is built from whatever engine state is current when Send runs, so every
      // property must be set before this call.
      this.obj.Send();
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.Send.</summary>
  public Task SendAsync(){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "SendAsync";
    // Engine errors surface only in SendCompleted's arguments, and the Task completes normally
    // after a failed send.
    return Task.Run(() => {
      EngineException caughtError = null;
      try {
        this.obj.Send();
        return;
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        this.asyncMethodName = "";

        if (this.SendCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          SendCompleted(this, e);
        }
      }
    });
  }
  

  /// <summary>Sets the MessageHTML property to the specified stream.</summary>
  	public void SetMessageHTMLStream(Stream messageStream){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    try {
      // The .NET Stream is converted with StreamHelper.FromStream before the engine receives it. A
      // null stream is passed to that helper unchanged.
      this.obj.SetMessageHTMLStream(StreamHelper.FromStream(messageStream));
    }
    catch (EngineException e) {
      throw new IPWorksEDIHtmlmailerException(e);
    }
  }

  /// <summary>Asynchronous version of Htmlmailer.SetMessageHTMLStream.</summary>
  public Task SetMessageHTMLStreamAsync(Stream messageStream){
    if (!this.rtk_pass) {
      this.DoLicenseCheck();
      this.rtk_pass = true;
    }
    if (this.asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
    }
    this.asyncMethodName = "SetMessageHTMLStreamAsync";
    // The conversion happens inside the task, so the stream is first touched on a thread-pool
    // thread. The caller should keep the stream open until the Task or
    // SetMessageHTMLStreamCompleted signals completion.
    return Task.Run(() => {
      EngineException caughtError = null;
      try {
        this.obj.SetMessageHTMLStream(StreamHelper.FromStream(messageStream));
        return;
      }
      catch (EngineException e) {
        caughtError = e;
      }
      finally {
        this.asyncMethodName = "";

        // As in the other async methods, the Completed event fires after asyncMethodName is
        // cleared. A failed conversion or engine call appears only in the error fields of the
        // arguments.
        if (this.SetMessageHTMLStreamCompleted != null) {
          HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
          if (caughtError != null) {
            e._ErrorCode = caughtError.GetCode();
            e._Description = caughtError.GetDescription();
          }
          SetMessageHTMLStreamCompleted(this, e);
        }
      }
    });
  }
  
  }
}
