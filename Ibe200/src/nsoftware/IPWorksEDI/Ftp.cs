/*
 * Exposes an FTP client as a component whose members forward to one FtpEngine instance, created in
 * the constructor with this object and a private lock. Each method in the Methods region runs a
 * once-per-instance license gate through rtk_pass, calls the matching engine method, and rethrows
 * any EngineException as IPWorksEDIFtpException. The public Fire* methods raise the component's
 * events; exceptions thrown by handlers are wrapped, reported to OnError and stored back on the
 * engine with SetEventError. Each *Async method runs the same engine call on a Task.Run worker,
 * allows one such call at a time through asyncMethodName, and reports the outcome through a
 * matching *Completed event. Properties forward straight to engine getters and setters without the
 * license gate.
 */
namespace nsoftware.IPWorksEDI {
using System;
using System.ComponentModel;
using System.Security.Authentication;
using System.Reflection;
using Ibe200.Database;
using Core;

///<summary>
/// The FTP component is used to upload/download files.
///</summary>
public class Ftp : Component, IDirectoryListingEvents, IBaseEvents
{
  /// <summary>
  /// Thirteen delegates in this list take FtpAsyncCompletedEventArgs and back the *Completed events
  /// of the async methods; the other nine carry the argument types built by the Fire* methods
  /// below.
  /// </summary>
  public delegate void OnAbortCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnAppendCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnConnectionStatusHandler(object sender, FtpConnectionStatusEventArgs e);
  public delegate void OnDeleteFileCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnDirListHandler(object sender, FtpDirListEventArgs e);
  public delegate void OnDownloadCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnEndTransferHandler(object sender, FtpEndTransferEventArgs e);
  public delegate void OnErrorHandler(object sender, FtpErrorEventArgs e);
  public delegate void OnListDirectoryCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnListDirectoryLongCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnLogoffCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnLogonCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnMakeDirectoryCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnPITrailHandler(object sender, FtpPITrailEventArgs e);
  public delegate void OnRemoveDirectoryCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnRenameFileCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnSSLServerAuthenticationHandler(object sender, FtpSSLServerAuthenticationEventArgs e);
  public delegate void OnSSLStatusHandler(object sender, FtpSSLStatusEventArgs e);
  public delegate void OnStartTransferHandler(object sender, FtpStartTransferEventArgs e);
  public delegate void OnStoreUniqueCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);
  public delegate void OnTransferHandler(object sender, FtpTransferEventArgs e);
  public delegate void OnUploadCompletedHandler(object sender, FtpAsyncCompletedEventArgs e);

  #region Protected/Private fields

  /// <summary>
  /// Engine that every method and property forwards to; it is created in the constructor and
  /// released in MyDispose.
  /// </summary>
  private FtpEngine obj;
  /// <summary>
  /// License key; it stays null until the constructor or the RuntimeLicense setter supplies a
  /// non-empty value, or the RuntimeLicense getter fetches one.
  /// </summary>
  private string rtk;
  /// <summary>
  /// Set to true once a gated method has run DoLicenseCheck, so later calls on the same instance
  /// skip the check.
  /// </summary>
  private bool rtk_pass = false;
  
  /// <summary>
  /// Lock object given to the engine at construction; the SyncRoot property reads and replaces the
  /// engine's value, not this field.
  /// </summary>
  private object syncObj = new object();
  #region UIControl

  /// <summary>
  /// Name of the *Async method whose worker task is still running, or empty when none is; it is set
  /// on the caller's thread and cleared in the worker's finally block.
  /// </summary>
  private string asyncMethodName = "";

  #endregion

  #endregion

  #region Construction

  /// <summary>
  /// Chains with an empty key, so the key constructor skips the license check and rtk_pass stays
  /// false until the first gated call.
  /// </summary>
  public Ftp() : this("")
  { }

  /// <summary>
  /// Creates an instance of Ftp with design-time UI if applicable as specified by the a UI class context
  /// </summary>
  public Ftp(object context) : this("") { uiContext = context; }

  /// <summary>
  /// Builds the engine first and then pushes starting values into it, before any license work.
  /// Properties read afterwards return whatever the engine holds.
  /// </summary>
  public Ftp(string rtk)
  {
    try
    {
      // The engine receives this component, which implements IDirectoryListingEvents and
      // IBaseEvents, together with the shared lock object.
      obj = new FtpEngine(this, syncObj);
      {
        // Overwrite false, Passive true, Timeout 60 and TransferMode 0 match the DefaultValue
        // attributes on those properties. RemotePort is not set here, so its starting value is
        // whatever the engine holds.
        obj.SetAccount("");
        obj.SetLocalFile("");
        obj.SetOverwrite(false);
        obj.SetPassive(true);
        obj.SetPassword("");
        obj.SetRemoteFile("");
        obj.SetRemoteHost("");
        obj.SetRemotePath("");
        obj.SetSSLStartMode(3);
        obj.SetTimeout(60);
        obj.SetTransferMode(0);
        obj.SetUser("");
      }
    }
    catch (EngineException ex)
    {
     
    }
    // Only a non-empty key triggers an immediate check. For null or "" the check is deferred to
    // the first gated method, which runs it with rtk still null.
    if (rtk != null && rtk.Length > 0)
    {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  }

  
  static Ftp()
  {
  }

  #endregion

  #region Private Methods
  

  #region Destructor

  /// <summary>
  /// Releases the engine. Dispose(bool) calls this whatever the disposing flag is, so the finalizer
  /// path of Component also reaches it.
  /// </summary>
  private void MyDispose()
  {
    obj.Dispose();
  }

 
  /// <summary>
  /// The finally block makes base.Dispose run even when engine disposal throws, so the Component
  /// site removal and the Disposed event still happen.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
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
  /// Checks rtk against the license data using the fixed id 17, the same id that RuntimeLicense and
  /// Config("LicenseInfo") pass.
  /// </summary>
  void DoLicenseCheck()
  {
    try
    {
      LicenseManager.CheckLicense(17, typeof(Ftp), rtk);
    }
    catch (LicenseException ex)
    {
      String msg = "IPWorks EDI 2020 (Ftp)";
      String err = ex.Message;
      ShowTrialDialog(err, msg);
      rtk_pass = true;
    }
  }

  void ShowTrialDialog(String error, String title)
  {
  }

  #endregion
  #endregion

  #region Properties

  [DefaultValue("")]
  [Category("FTP")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense
  {
    // Returns a cached non-empty key at once. Otherwise it asks LicenseManager for a runtime key
    // and caches the result in rtk, so a later successful lookup is not repeated.
    get
    {
      if (rtk != null && rtk.Length > 0)
        return rtk;
      try
      {
        int sid = 0;
        // sid exists only to satisfy the ref parameter; the value written back is not used.
        rtk = LicenseManager.GetRuntimeLicense(17, typeof(Ftp), ref sid);
      }
      catch (Exception e) { }
      // A failed lookup leaves rtk null, and the getter then returns "" instead of null.
      if (rtk != null)
        return rtk;
      return "";
    }
    // Null or empty values leave the key unchanged. For "-", the length test first stores "-" and
    // the next test replaces it with null, so the next get runs the lookup again.
    set
    {
      if (value != null && value.Length > 0)
        rtk = value;
      if (value == "-")
        rtk = null;
    }
  }

  /// <summary>
  /// The setter discards every assignment, so the getter returns the same fixed text no matter what
  /// a designer or caller writes.
  /// </summary>
  [DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About
  { get{ return "IPWorks EDI 2020 [Build 8162]"; } set{} }

  #endregion

  #region Events

  [Description("Fired to indicate changes in connection state.")]
  public event Ftp.OnConnectionStatusHandler OnConnectionStatus;
  /// <summary>
  /// Hidden from IntelliSense but public. It builds FtpConnectionStatusEventArgs from the three
  /// values and invokes OnConnectionStatus on the calling thread.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
  {
    // With no subscribers no args object is built and the engine's charset is not read.
    if (OnConnectionStatus != null)
    {
      FtpConnectionStatusEventArgs e = new FtpConnectionStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._ConnectionEvent = connectionEvent; e._StatusCode = statusCode; e._Description = description; 
      try {
        OnConnectionStatus(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
          // ReportEventError invokes OnError without a try block. An exception from an OnError
          // handler therefore leaves this catch block before SetEventError runs.
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Fired when a directory entry is received.")]
  public event Ftp.OnDirListHandler OnDirList;
  /// <summary>
  /// Raised once per directory entry. isDir, fileSize and fileTime are copied into the args as
  /// given; fileTime stays a string and is not parsed here.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime)
  {
    if (OnDirList != null)
    {
      FtpDirListEventArgs e = new FtpDirListEventArgs();
      e.Charset = obj.GetCharset();
      e._DirEntry = dirEntry; e._FileName = fileName; e._IsDir = isDir; e._FileSize = fileSize; e._FileTime = fileTime; 
      try {
        OnDirList(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the DirList event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Fired when a file completes downloading/uploading.")]
  public event Ftp.OnEndTransferHandler OnEndTransfer;
  /// <summary>
  /// direction is copied into the args without checking its range; the matching FireStartTransfer
  /// call uses the same integer.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndTransfer(int direction)
  {
    if (OnEndTransfer != null)
    {
      FtpEndTransferEventArgs e = new FtpEndTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        OnEndTransfer(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Information about errors during data delivery.")]
  public event Ftp.OnErrorHandler OnError;
  /// <summary>
  /// A failing OnError handler is not sent through ReportEventError. Doing so would call the same
  /// handlers again from inside their own failure. The error is only stored on the engine.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description)
  {
    if (OnError != null)
    {
      FtpErrorEventArgs e = new FtpErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode; e._Description = description; 
      try {
        OnError(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Traces the commands sent to the server, and the respective replies.")]
  public event Ftp.OnPITrailHandler OnPITrail;
  /// <summary>
  /// Carries one protocol line per call. direction tells whether the message was sent or received,
  /// and the message text passes through unchanged.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePITrail(int direction, string message)
  {
    if (OnPITrail != null)
    {
      FtpPITrailEventArgs e = new FtpPITrailEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction; e._Message = message; 
      try {
        OnPITrail(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Fired after the server presents its certificate to the client.")]
  public event Ftp.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
  {
    if (OnSSLServerAuthentication != null)
    {
      FtpSSLServerAuthenticationEventArgs e = new FtpSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      // Only accept[0] is read, so the caller must pass an array with at least one element, or an
      // IndexOutOfRangeException is thrown once a subscriber exists.
      e._CertEncodedB = certEncoded; e._CertSubject = certSubject; e._CertIssuer = certIssuer; e._Status = status; e._Accept = accept[0]; 
      try {
        OnSSLServerAuthentication(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
      // Runs after the catch, so the handler's Accept value is copied back even if the handler
      // threw partway. With no subscriber, accept[0] keeps the caller's value.
      accept[0] = e._Accept;
    }

  }

  [Description("Shows the progress of the secure connection.")]
  public event Ftp.OnSSLStatusHandler OnSSLStatus;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSSLStatus(string message)
  {
    if (OnSSLStatus != null)
    {
      FtpSSLStatusEventArgs e = new FtpSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message; 
      try {
        OnSSLStatus(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Fired when a file starts downloading/uploading.")]
  public event Ftp.OnStartTransferHandler OnStartTransfer;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartTransfer(int direction)
  {
    if (OnStartTransfer != null)
    {
      FtpStartTransferEventArgs e = new FtpStartTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        OnStartTransfer(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

  [Description("Fired during file download/upload.")]
  public event Ftp.OnTransferHandler OnTransfer;
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
  {
    if (OnTransfer != null)
    {
      FtpTransferEventArgs e = new FtpTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction; e._BytesTransferred = bytesTransferred; e._PercentDone = percentDone; e._TextB = text; 
      try {
        OnTransfer(this, e);
      }
      catch (Exception ex) {
          EngineException rex = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(rex);
          obj.SetEventError(rex);
      }
     
    }

  }

 
  #region Event Implementation

  /// <summary>
  /// Builds error args from the wrapped exception's code and description but sets no Charset,
  /// unlike the Fire methods. It is called only from the catch blocks of Fire methods other than
  /// FireError.
  /// </summary>
  private void ReportEventError(EngineException ce)
  {
    if (OnError != null)
    {
      FtpErrorEventArgs e = new FtpErrorEventArgs();
      e._ErrorCode = ce.GetCode(); e._Description = ce.GetDescription();
      OnError(this, e);
    }
  }

  
  #endregion
  #endregion

  #region MethodCompletedEvents

  /// <summary>
  /// Each *Completed event is raised on the worker thread from the task's finally block, after
  /// asyncMethodName has been cleared. ErrorCode and Description are filled only when the engine
  /// threw an EngineException.
  /// </summary>
  public event OnAbortCompletedHandler AbortCompleted;
  public event OnAppendCompletedHandler AppendCompleted;
  public event OnDeleteFileCompletedHandler DeleteFileCompleted;
  public event OnDownloadCompletedHandler DownloadCompleted;
  public event OnListDirectoryCompletedHandler ListDirectoryCompleted;
  public event OnListDirectoryLongCompletedHandler ListDirectoryLongCompleted;
  public event OnLogoffCompletedHandler LogoffCompleted;
  public event OnLogonCompletedHandler LogonCompleted;
  public event OnMakeDirectoryCompletedHandler MakeDirectoryCompleted;
  public event OnRemoveDirectoryCompletedHandler RemoveDirectoryCompleted;
  public event OnRenameFileCompletedHandler RenameFileCompleted;
  public event OnStoreUniqueCompletedHandler StoreUniqueCompleted;
  public event OnUploadCompletedHandler UploadCompleted;
    
  #endregion

  #region UIControl-specific
   
  /// <summary>
  /// Set only by the Ftp(object) constructor, after the chained constructor has finished.
  /// </summary>
  private object uiContext;
  private static bool IsAndroid = false;
    
  private static Assembly UIAssembly;
  #endregion
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot
  {
    // Returns the engine's sync root, which the engine was given as syncObj at construction unless
    // the setter has replaced it.
    get
    {
      return obj.GetSyncRoot();
    }
    // Replacing the sync root changes what the engine locks on; callers that still lock the old
    // object are no longer coordinated with it.
    set
    {
      obj.SetSyncRoot(value);
    }
  }

  #region Methods
  ///<summary>
  /// Aborts the current data transfer.
  ///</summary>
  public void Abort()
  {
    // License gate shared by every method in this region. The first call runs DoLicenseCheck,
    // which returns normally on a LicenseException, and then sets rtk_pass so the check is skipped
    // from then on.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Runs on the caller's thread. Abort has no guard against asyncMethodName, so it can be
      // called while an async transfer is in progress.
      obj.Abort();
    }
    catch (EngineException ex)
    {
      // Engine failures reach callers as IPWorksEDIFtpException built from the original; other
      // exception types pass through unwrapped.
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of Abort. 
  ///</summary>
  public System.Threading.Tasks.Task AbortAsync()
  {
    // The license gate runs on the caller's thread before the task starts, so it never runs
    // concurrently with the engine call.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // Only one async call may be pending per instance. Calling LogonAsync while DownloadAsync runs
    // throws InvalidOperationException naming "DownloadAsync"; the synchronous methods do not
    // check this field.
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    // Set before Task.Run, so a second async call made right after this one returns already sees
    // the name and throws.
    asyncMethodName = "AbortAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        obj.Abort();
      }
      catch (EngineException _ex) {
        // Only EngineException is captured. Any other exception still runs the finally block with
        // ex null, so AbortCompleted reports no error, and the exception then faults the returned
        // Task.
        ex = _ex; 
      } finally {
        // Cleared before the completion event is raised, so a handler may start the next async
        // call from inside the event.
        asyncMethodName = "";
        if (AbortCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          // A successful call leaves ErrorCode and Description at the defaults of
          // FtpAsyncCompletedEventArgs, and subscribers tell success from failure by them.
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          AbortCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Appends the local file to the remote file.
  ///</summary>
  public void Append()
  {
    // Same gate and EngineException translation as Abort; the engine decides which local source
    // and remote target to use from its current properties.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      obj.Append();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of Append. 
  ///</summary>
  public System.Threading.Tasks.Task AppendAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // Fails fast with the name of the pending method. For example, after AppendAsync a second
    // AppendAsync throws until the first worker reaches its finally block.
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "AppendAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        obj.Append();
      }
      catch (EngineException _ex) {
        // The exception is kept rather than rethrown, so the returned Task completes normally for
        // engine errors. Failure is visible only through AppendCompleted.
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (AppendCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          // Raised on the thread-pool worker, not the caller's thread; UI code must marshal back
          // itself.
          AppendCompleted(this, comp_args);
        }
      }
    });
  }

  /// <summary>
  ///   Sets or retrieves a configuration setting.
  /// </summary>
  /// <param name="configurationString">Which configuration string to process.</param>
  public string Config(string configurationString)
  {
    // Four keys are answered here before the license gate and never reach the engine. The
    // comparison is exact and case-sensitive, so "majorversion" falls through to obj.Config.
    if (configurationString == "NodeID")
    {
      return NodeIdentity.GetNodeId();
    }
    if (configurationString == "BuildInfo")
    {
      // BuildInfo and MajorVersion return fixed literals, so they do not reflect the engine
      // actually loaded.
      return "20.0.8162";
    }
    if (configurationString == "MajorVersion")
    {
      return "20";
    }
    if (configurationString == "LicenseInfo")
    {
      // LicenseInfo uses rtk as it stands, which may still be null if no key has been supplied or
      // fetched.
      return LicenseManager.GetLicenseInfo(17, typeof(Ftp), rtk, "");
    }
    // Any other configuration string passes the license gate and goes to the engine unchanged; its
    // return value is passed back as is.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
       return obj.Config(configurationString);
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  ///<summary>
  /// Deletes a file from the remote server.
  ///</summary>
  public void DeleteFile(string fileName)
  {
    // fileName is handed to the engine as given; this wrapper adds no null or empty check.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      obj.DeleteFile(fileName);
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of DeleteFile. 
  ///</summary>
  public System.Threading.Tasks.Task DeleteFileAsync(string fileName)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // The guard is shared by all async methods, so a pending UploadAsync also blocks
    // DeleteFileAsync.
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DeleteFileAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // The lambda captures fileName, so the worker uses the value passed to this call even if
        // the caller later reuses its variable.
        obj.DeleteFile(fileName);
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (DeleteFileCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          // Handlers receive the component as sender and no file name, so a caller that needs it
          // must keep its own copy.
          DeleteFileCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Processes events from the internal message queue.
  ///</summary>
  public void DoEvents()
  {
    // No async variant exists. This gated call forwards to the engine's event processing on the
    // caller's thread.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      obj.DoEvents();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }
  ///<summary>
  /// Downloads a file from the FTP server.
  ///</summary>
  public void Download()
  {
    // Synchronous download on the caller's thread. Progress events fire through the Fire methods
    // on whatever thread the engine uses, and errors arrive as IPWorksEDIFtpException.
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      obj.Download();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of Download. 
  ///</summary>
  public System.Threading.Tasks.Task DownloadAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DownloadAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // The same engine Download call as the synchronous method; only the threading and error
        // reporting differ.
        obj.Download();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (DownloadCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          // DownloadCompleted is raised whether or not the download succeeded, so handlers must
          // check ErrorCode.
          DownloadCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Interrupts the current data transfer.
  ///</summary>
  public void Interrupt()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Runs on the caller's thread and ignores asyncMethodName, so it can target a transfer
      // started by an async method.
      obj.Interrupt();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }
  ///<summary>
  /// List a directory with the file name, size and modification time.
  ///</summary>
  public void ListDirectory()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Entries are reported through FireDirList during the call and can be read afterwards
      // through DirList.
      obj.ListDirectory();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of ListDirectory. 
  ///</summary>
  public System.Threading.Tasks.Task ListDirectoryAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // The guard rejects the call if any async method, not only a listing, is still pending.
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ListDirectoryAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        obj.ListDirectory();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (ListDirectoryCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          ListDirectoryCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// List a directory with all information about a the file.
  ///</summary>
  public void ListDirectoryLong()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Same as ListDirectory but forwards to the engine's long listing; both feed the same
      // DirList property.
      obj.ListDirectoryLong();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of ListDirectoryLong. 
  ///</summary>
  public System.Threading.Tasks.Task ListDirectoryLongAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ListDirectoryLongAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // The worker runs the long listing, so FireDirList events for this call arrive on the
        // worker thread.
        obj.ListDirectoryLong();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (ListDirectoryLongCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          ListDirectoryLongCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Logs off from the FTP server.
  ///</summary>
  public void Logoff()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Synchronous logoff; engine errors surface as IPWorksEDIFtpException like the other
      // methods.
      obj.Logoff();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of Logoff. 
  ///</summary>
  public System.Threading.Tasks.Task LogoffAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "LogoffAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // Runs the engine logoff on the worker; LogoffCompleted then reports whether it succeeded.
        obj.Logoff();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (LogoffCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          LogoffCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Logs on to the FTP server.
  ///</summary>
  public void Logon()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Uses the RemoteHost, RemotePort, User, Password and Account values already pushed into the
      // engine through the properties, so set those first.
      obj.Logon();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of Logon. 
  ///</summary>
  public System.Threading.Tasks.Task LogonAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // A pending async operation blocks LogonAsync as well, so a logon cannot overlap an async
    // transfer started on the same instance.
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "LogonAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        obj.Logon();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (LogonCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          LogonCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Creates a new directory on the remote FTP server.
  ///</summary>
  public void MakeDirectory(string newDir)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // newDir is forwarded unchanged; whether it is relative to RemotePath is decided by the
      // engine.
      obj.MakeDirectory(newDir);
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of MakeDirectory. 
  ///</summary>
  public System.Threading.Tasks.Task MakeDirectoryAsync(string newDir)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "MakeDirectoryAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        obj.MakeDirectory(newDir);
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (MakeDirectoryCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          MakeDirectoryCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Removes a directory on the remote FTP server.
  ///</summary>
  public void RemoveDirectory(string dirName)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // dirName goes to the engine unchanged.
      obj.RemoveDirectory(dirName);
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of RemoveDirectory. 
  ///</summary>
  public System.Threading.Tasks.Task RemoveDirectoryAsync(string dirName)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "RemoveDirectoryAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // dirName is captured by the lambda, like fileName in DeleteFileAsync.
        obj.RemoveDirectory(dirName);
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (RemoveDirectoryCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          RemoveDirectoryCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Renames a remote file.
  ///</summary>
  public void RenameFile(string newName)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Only the new name is passed in; the file being renamed is taken from engine state rather
      // than from an argument.
      obj.RenameFile(newName);
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of RenameFile. 
  ///</summary>
  public System.Threading.Tasks.Task RenameFileAsync(string newName)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "RenameFileAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // The captured newName is used on the worker thread; RemoteFile should not be changed
        // until RenameFileCompleted fires.
        obj.RenameFile(newName);
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (RenameFileCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          RenameFileCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Resets all settings to their default after a transfer has been finalized.
  ///</summary>
  public void Reset()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Forwards to the engine's reset. This wrapper does not clear asyncMethodName, so a pending
      // async call still blocks new ones.
      obj.Reset();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }
  ///<summary>
  /// Set a stream for the download method to write to.
  ///</summary>
  public void SetDownloadStream(System.IO.Stream downloadStream)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // The caller's stream is wrapped by StreamHelper before the engine receives it; a null
      // stream goes to Wrap as is.
      obj.SetDownloadStream(StreamHelper.Wrap(downloadStream));
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }
  ///<summary>
  /// Sets a stream from which the upload method reads data.
  ///</summary>
  public void SetUploadStream(System.IO.Stream uploadStream)
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Same wrapping as SetDownloadStream, for the stream the upload reads from.
      obj.SetUploadStream(StreamHelper.Wrap(uploadStream));
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }
  ///<summary>
  /// Transfers a file to the server, which then assigns the file a name and stores it in the current directory.
  ///</summary>
  public void StoreUnique()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // The server chooses the stored name; it is not returned by this method.
      obj.StoreUnique();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of StoreUnique. 
  ///</summary>
  public System.Threading.Tasks.Task StoreUniqueAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "StoreUniqueAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // The worker runs the same unique store; StoreUniqueCompleted fires afterwards with any
        // engine error.
        obj.StoreUnique();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (StoreUniqueCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          StoreUniqueCompleted(this, comp_args);
        }
      }
    });
  }
  ///<summary>
  /// Uploads a file to the FTP server.
  ///</summary>
  public void Upload()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try
    {
      // Synchronous upload; the Overwrite and StartByte values already set on the engine apply to
      // it.
      obj.Upload();
    }
    catch (EngineException ex)
    {
      throw new IPWorksEDIFtpException(ex);
    }
  }

  /// <summary>
  ///   The asynchronous version of Upload. 
  ///</summary>
  public System.Threading.Tasks.Task UploadAsync()
  {
    if (!rtk_pass)
    {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "UploadAsync";
    return System.Threading.Tasks.Task.Run(() =>
    {
      EngineException ex = null;
      try
      {
        // The engine upload runs on the worker thread, so the Fire methods for its progress events
        // run there as well.
        obj.Upload();
      }
      catch (EngineException _ex) {
        ex = _ex; 
      } finally {
        asyncMethodName = "";
        if (UploadCompleted != null)
        {
          FtpAsyncCompletedEventArgs comp_args = new FtpAsyncCompletedEventArgs();
          if (ex != null)
          {
            comp_args._ErrorCode = ex.GetCode(); comp_args._Description = ex.GetDescription(); 
          }
          UploadCompleted(this, comp_args);
        }
      }
    });
  }
#endregion
#region Properties

  [Category("FTP")]
  [Description("The user account to login with.")]
  [DefaultValue("")]
  public string Account
  {
    // Property accessors skip the license gate; they only forward to the engine and translate
    // EngineException.
    get {
      try
      {
        return obj.GetAccount();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        obj.SetAccount(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///Used to send additional commands directly to the server.
  ///</summary>
  [Category("FTP")]
  [Description("Used to send additional commands directly to the server.")]
  [DefaultValue("")]
  public string Command
  {
    // The getter always returns an empty string. A value written by the setter goes to the engine
    // and cannot be read back through this property.
    get {
      try
      {
        return "";
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        obj.SetCommand(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///Shows whether the component is connected.
  ///</summary>
  [Category("FTP")]
  [Description("Shows whether the component is connected.")]
  [DefaultValue(false)]
  public bool Connected
  {
    get {
      try
      {
        return obj.GetConnected();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Writing true or false asks the engine to change the connection state, so this setter may
        // block or throw like a method call.
        obj.SetConnected( value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///Collection of entries resulting in the last directory listing.
  ///</summary>
  [Category("FTP")]
  [Description("Collection of entries resulting in the last directory listing.")]
  public DirEntryList DirList
  {
    get {
      try
      {
        // A new DirEntryList wrapper is built on every read, so two reads return different
        // objects.
        return new DirEntryList(obj.GetDirList(), true);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///Returns True if the file specified by RemoteFile exists on the remote server.
  ///</summary>
  [Category("FTP")]
  [Description("Returns True if the file specified by RemoteFile exists on the remote server.")]
  [DefaultValue(false)]
  public bool FileExists
  {
    get {
      try
      {
        // Computed by the engine from its current RemoteFile value; the getter has no setter and
        // no local cache.
        return obj.GetFileExists();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The size of the file pointed to by RemoteFile .
  ///</summary>
  [Category("FTP")]
  [Description("The size of the file pointed to by RemoteFile .")]
  [DefaultValue(0L)]
  public long FileSize
  {
    get {
      try
      {
        // Returned as a long, so sizes above 2 GB are not truncated here.
        return obj.GetFileSize();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The last modification time of the file pointed to by RemoteFile .
  ///</summary>
  [Category("FTP")]
  [Description("The last modification time of the file pointed to by RemoteFile .")]
  [DefaultValue("")]
  public string FileTime
  {
    get {
      try
      {
        // Returned as the engine's string, not as a DateTime; callers parse it themselves.
        return obj.GetFileTime();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///A set of properties related to firewall access.
  ///</summary>
  [Category("FTP")]
  [Description("A set of properties related to firewall access.")]
  public Firewall Firewall
  {
    get {
      try
      {
        FirewallHandle retval_firewall;
        retval_firewall = obj.GetFirewall();
        // A null handle from the engine becomes a null Firewall; otherwise a new wrapper is made
        // on each read.
        return (retval_firewall != null ? new Firewall(retval_firewall) : null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Null passes through as null; otherwise the underlying handle is extracted with Unwrap.
        obj.SetFirewall(value!=null? value.Unwrap(): null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }

  /// <summary>
  /// Picked up by the designer serializer by name; the Firewall property has no DefaultValue, and
  /// this method decides whether it is written.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() { return this.Firewall != null; }
  ///<summary>
  ///The current status of the component.
  ///</summary>
  [Category("FTP")]
  [Description("The current status of the component.")]
  [DefaultValue(true)]
  public bool Idle
  {
    get {
      try
      {
        // Read straight from the engine on each access. The DefaultValue of true describes the
        // state before any operation has started.
        return obj.GetIdle();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The last reply from the server.
  ///</summary>
  [Category("FTP")]
  [Description("The last reply from the server.")]
  [DefaultValue("")]
  public string LastReply
  {
    get {
      try
      {
        // Holds only the most recent server reply; earlier replies are available through OnPITrail
        // as they arrive.
        return obj.GetLastReply();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The path to a local file for download/upload.  If the file exists, it is overwritten.
  ///</summary>
  [Category("FTP")]
  [Description("The path to a local file for download/upload.  If the file exists, it is overwritten.")]
  [DefaultValue("")]
  public string LocalFile
  {
    get {
      try
      {
        return obj.GetLocalFile();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // The path is stored in the engine as given, with no existence or format check here.
        obj.SetLocalFile(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
  ///</summary>
  [Category("FTP")]
  [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  [DefaultValue("")]
  public string LocalHost
  {
    get {
      try
      {
        return obj.GetLocalHost();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Forwarded unchanged; an empty string is the default.
        obj.SetLocalHost(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  [Category("FTP")]
  [Description("Indicates whether or not the component should overwrite files during transfer.")]
  [DefaultValue(false)]
  public bool Overwrite
  {
    get {
      try
      {
        return obj.GetOverwrite();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Stored in the engine; its effect applies to later transfers.
        obj.SetOverwrite( value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///Controls whether to direct the server into passive mode.  Recommended if behind a firewall.
  ///</summary>
  [Category("FTP")]
  [Description("Controls whether to direct the server into passive mode.  Recommended if behind a firewall.")]
  [DefaultValue(true)]
  public bool Passive
  {
    get {
      try
      {
        return obj.GetPassive();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Starts as true because the constructor sets it, matching the DefaultValue attribute.
        obj.SetPassive( value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The password to log in.
  ///</summary>
  [Category("FTP")]
  [Description("The password to log in.")]
  [DefaultValue("")]
  public string Password
  {
    get {
      try
      {
        // The getter returns the stored password from the engine as plain text.
        return obj.GetPassword();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        obj.SetPassword(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The name of the remote file for uploading, downloading, etc.
  ///</summary>
  [Category("FTP")]
  [Description("The name of the remote file for uploading, downloading, etc.")]
  [DefaultValue("")]
  public string RemoteFile
  {
    get {
      try
      {
        return obj.GetRemoteFile();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // RemoteFile is read by the engine for Download, Upload, Append, RenameFile, FileExists,
        // FileSize and FileTime.
        obj.SetRemoteFile(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The domain name or IP address of the FTP server.
  ///</summary>
  [Category("FTP")]
  [Description("The domain name or IP address of the FTP server.")]
  [DefaultValue("")]
  public string RemoteHost
  {
    get {
      try
      {
        return obj.GetRemoteHost();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Only stored here; the host is used at the next logon or connection.
        obj.SetRemoteHost(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The current path in the FTP server.
  ///</summary>
  [Category("FTP")]
  [Description("The current path in the FTP server.")]
  [DefaultValue("")]
  public string RemotePath
  {
    get {
      try
      {
        return obj.GetRemotePath();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Forwarded to the engine, which decides whether setting it changes the server directory
        // immediately.
        obj.SetRemotePath(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The port for the FTP service (default is 21).
  ///</summary>
  [Category("FTP")]
  [Description("The port for the FTP service (default is 21).")]
  [DefaultValue(21)]
  public int RemotePort
  {
    get {
      try
      {
        return obj.GetRemotePort();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // The constructor does not set the port, so the 21 in DefaultValue depends on the engine's
        // own initial value.
        obj.SetRemotePort( value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
  ///</summary>
  [Category("FTP")]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
  public Certificate SSLAcceptServerCert
  {
    get {
      try
      {
        CertificateHandle retval_cert;
        retval_cert = obj.GetSSLAcceptServerCert();
        // Each read wraps the engine handle in a new Certificate, or returns null when none is
        // set.
        return (retval_cert != null ? new Certificate(retval_cert) : null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Assigning null clears the certificate in the engine by passing a null handle.
        obj.SetSSLAcceptServerCert(value!=null? value.Unwrap(): null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }

  /// <summary>
  /// Writes the property only when a certificate is set, since Certificate has no DefaultValue
  /// here.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
  ///<summary>
  ///The certificate to be used during SSL negotiation.
  ///</summary>
  [Category("FTP")]
  [Description("The certificate to be used during SSL negotiation.")]
  public Certificate SSLCert
  {
    get {
      try
      {
        CertificateHandle retval_cert;
        retval_cert = obj.GetSSLCert();
        // Same null-or-new-wrapper pattern as SSLAcceptServerCert.
        return (retval_cert != null ? new Certificate(retval_cert) : null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        obj.SetSSLCert(value!=null? value.Unwrap(): null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }

  /// <summary>
  /// Serialized only when a client certificate is present.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() { return SSLCert != null; }
  ///<summary>
  ///Whether TLS/SSL is enabled.
  ///</summary>
  [Category("FTP")]
  [Description("Whether TLS/SSL is enabled.")]
  [DefaultValue(false)]
  public bool SSLEnabled
  {
    get {
      try
      {
        return obj.GetSSLEnabled();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Forwarded as a plain bool; interaction with SSLStartMode is handled by the engine.
        obj.SetSSLEnabled( value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The server certificate for the last established connection.
  ///</summary>
  [Category("FTP")]
  [Description("The server certificate for the last established connection.")]
  public Certificate SSLServerCert
  {
    get {
      try
      {
        CertificateHandle retval_cert;
        retval_cert = obj.GetSSLServerCert();
        // Read-only; the engine supplies the certificate from the last connection, or null when
        // there is none.
        return (retval_cert != null ? new Certificate(retval_cert) : null);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }

  /// <summary>
  /// Always false, so the read-only server certificate is never written by the designer serializer.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() { return false; }
  ///<summary>
  ///Determines how the component starts the SSL negotiation.
  ///</summary>
  [Category("FTP")]
  [Description("Determines how the component starts the SSL negotiation.")]
  [DefaultValue(FtpSSLStartModes.sslNone)]
  public FtpSSLStartModes SSLStartMode
  {
    get {
      try
      {
        // The engine's int is cast straight to the enum with no range check, so an unlisted number
        // comes back as an undeclared enum value.
        return (FtpSSLStartModes)obj.GetSSLStartMode();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // The enum's underlying int is passed unchecked; the constructor stores 3 through the same
        // setter path on the engine.
        obj.SetSSLStartMode( (int)value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The byte index in RemoteFile and LocalFile from which to start the transmission.
  ///</summary>
  [Category("FTP")]
  [Description("The byte index in RemoteFile and LocalFile from which to start the transmission.")]
  [DefaultValue("0")]
  public string StartByte
  {
    get {
      try
      {
        // Exchanged as a string in both directions; the DefaultValue is the string "0", not a
        // number.
        return obj.GetStartByte();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        obj.SetStartByte(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///A timeout for the component.
  ///</summary>
  [Category("FTP")]
  [Description("A timeout for the component.")]
  [DefaultValue(60)]
  public int Timeout
  {
    get {
      try
      {
        return obj.GetTimeout();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Stored in the engine; the constructor sets 60, matching DefaultValue.
        obj.SetTimeout( value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The transfer mode (ASCII or Binary).  If the value is 0 (default), the initial server mode will be used.
  ///</summary>
  [Category("FTP")]
  [Description("The transfer mode (ASCII or Binary).  If the value is 0 (default), the initial server mode will be used.")]
  [DefaultValue(FtpTransferModes.tmDefault)]
  public FtpTransferModes TransferMode
  {
    get {
      try
      {
        // Same unchecked int-to-enum cast as SSLStartMode; 0 corresponds to tmDefault, the value
        // the constructor sets.
        return (FtpTransferModes)obj.GetTransferMode();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        obj.SetTransferMode( (int)value );
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }
  ///<summary>
  ///The user identifier to use for login.
  ///</summary>
  [Category("FTP")]
  [Description("The user identifier to use for login.")]
  [DefaultValue("")]
  public string User
  {
    get {
      try
      {
        return obj.GetUser();
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
    set {
      try
      {
        // Stored in the engine and used together with Password and Account at logon.
        obj.SetUser(value);
      }
      catch (EngineException ex)
      {
        throw new IPWorksEDIFtpException(ex);
      }
    }
  }

  #endregion
}

}
