/*
 * Wraps a ProfileManager engine as a component that holds AS2 profile settings and saves, loads,
 * lists and deletes profiles under a data directory. Most properties and methods forward straight
 * to the engine held in obj and rewrap EngineException as IPWorksEDIAs2profilemgrException for
 * synchronous callers. The engine is given this instance at construction and calls back through
 * the public Fire methods, which build event args and raise OnError, OnPartner, OnPartnerDirectory
 * and OnProperty; a handler exception is stored back on the engine with SetEventError. Public
 * methods run a one-time license check gated by rtk_pass. Each Async variant runs the same engine
 * call on a thread-pool task, refuses to start while another Async task is marked busy in
 * asyncMethodName, and reports failure through a Completed event instead of an exception.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Threading.Tasks;

using Ibe200.Database;

// <summary>
//   The As2profilemgr component is used to manage saved AS2 profile settngs.
// </summary>
namespace nsoftware.IPWorksEDI {
/// <summary>
/// The constructor passes this instance to the engine, so the Fire methods below are where engine
/// callbacks enter; they are hidden from editors by EditorBrowsable(Never) but are still public.
/// </summary>
public class As2profilemgr : System.ComponentModel.Component, Ibe200.Database.IPartnerDirectoryEvents  {
  /// <summary>
  /// Holds all profile state: every property getter and setter reads or writes the engine directly,
  /// so this class keeps no copy of the settings.
  /// </summary>
  private Ibe200.Database.ProfileManager obj;
  /// <summary>
  /// Created once in the string constructor and handed to the engine; SyncRoot goes through the
  /// engine's getter and setter and never reads or updates this field.
  /// </summary>
  private object syncObj;
  /// <summary>
  /// Runtime key, set by the string constructor or the RuntimeLicense setter, and filled lazily by
  /// the RuntimeLicense getter when it is null or empty.
  /// </summary>
  private string rtk;
  /// <summary>
  /// Set true after the first DoLicenseCheck call, including when that call ended in its
  /// LicenseException catch, so later calls skip the check; if CheckLicense throws any other
  /// exception type it escapes before the flag is set and the check runs again on the next call.
  /// </summary>
  private bool rtk_pass;

  static As2profilemgr(){
  }

  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnDeleteProfileCompleted"]/*' />
  public delegate void OnDeleteProfileCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnError"]/*' />
  public delegate void OnErrorHandler(object sender, As2profilemgrErrorEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnGetPropertyCompleted"]/*' />
  public delegate void OnGetPropertyCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnGetTPInfoCompleted"]/*' />
  public delegate void OnGetTPInfoCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnListPartnersCompleted"]/*' />
  public delegate void OnListPartnersCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnListPropertiesCompleted"]/*' />
  public delegate void OnListPropertiesCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnLoadProfileCompleted"]/*' />
  public delegate void OnLoadProfileCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnPartnerDirectory"]/*' />
  public delegate void OnPartnerDirectoryHandler(object sender, As2profilemgrPartnerDirectoryEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnPartner"]/*' />
  public delegate void OnPartnerHandler(object sender, As2profilemgrPartnerEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnProperty"]/*' />
  public delegate void OnPropertyHandler(object sender, As2profilemgrPropertyEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnSaveProfileCompleted"]/*' />
  public delegate void OnSaveProfileCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);
  /// <include file='AS2ProfileMgr.xml' path='//Events/event[@name="OnSetPropertyCompleted"]/*' />
  public delegate void OnSetPropertyCompletedHandler(object sender, As2profilemgrAsyncCompletedEventArgs e);

  private object uiContext;

  /// <summary>Creates an instance of As2profilemgr.</summary>
  public As2profilemgr() : this("") {
  }

  /// <summary>Creates an instance of As2profilemgr.</summary>
  public As2profilemgr(
    System.Object context) : this("") {
    // Stored only after the chained constructor has built the engine and applied defaults.
    this.uiContext = context;
  }

  /// <summary>Creates an instance of As2profilemgr.</summary>
  public As2profilemgr(
    System.String rtk) {
    // The defaults pushed into the engine match the DefaultValue attributes on the properties:
    // CreateDirStruct, RequestMDNSigned and RequestMDNSynchronous start true, the other flags
    // start false and the strings start empty.
    try {
      this.syncObj = new System.Object();
      // The engine must exist before any setter below runs, since each setter call goes through
      // obj.
      this.obj = new Ibe200.Database.ProfileManager(this, this.syncObj);
      this.obj.SetAsyncMdnUrl("");
      this.obj.SetCreateDirectories(true);
      this.obj.SetDataDirectory("");
      this.obj.SetEmail("");
      this.obj.SetOptionCompress(false);
      this.obj.SetOptionEncrypt(false);
      this.obj.SetOptionSign(false);
      this.obj.SetOrganization("");
      this.obj.SetRequestMdn(false);
      this.obj.SetRequestMdnSigned(true);
      this.obj.SetRequestMdnSynchronous(true);
      this.obj.SetRequireEncrypt(false);
      this.obj.SetRequireSign(false);
      this.obj.SetUrl("");
    }
    catch (Ibe200.Database.EngineException) {
    }
    // An EngineException from any default setter above is swallowed, so construction continues
    // with whatever defaults were applied before it. A non-empty key runs the license check
    // immediately; null or "" leaves rtk_pass false so the first method call does it instead.
    if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  } // As2profilemgr

  /// <summary>
  /// Releases the engine; Component's finalizer calls Dispose(false), so this runs on both the
  /// explicit and the finalizer path.
  /// </summary>
  private void MyDispose() {
    this.obj.Dispose();
  }

  /// <summary>
  /// The finally block makes base.Dispose run even if disposing the engine throws; the engine's
  /// exception still propagates after it.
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
  /// Validates rtk through LicenseManager; a LicenseException is turned into a ShowTrialDialog call
  /// with its message and a fixed title and is not rethrown. Callers set rtk_pass themselves after
  /// this returns.
  /// </summary>
  private void DoLicenseCheck() {
    try {
      LicenseManager.CheckLicense(99, typeof(As2profilemgr), this.rtk);
    }
    catch (Ibe200.Database.LicenseException e) {
      string lic_title = @"IPWorks EDI 2020 (As2profilemgr)";
      string lic_error = e.Message;
      ShowTrialDialog(lic_error, lic_title);
      rtk_pass = true;
     }
  } // DoLicenseCheck

  /// <summary>
  /// Receives the license error text and title from DoLicenseCheck.
  /// </summary>
  private void ShowTrialDialog(string error, string title) {
  }

  [
  System.ComponentModel.Category("AS2ProfileMgr"),
  System.ComponentModel.DefaultValue(""),
  System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")
  ]
  public string RuntimeLicense {
    // Returns the cached key when non-empty; otherwise asks LicenseManager for one and caches it
    // in rtk. Any exception from that lookup is ignored, and a null result is returned as "" so
    // reading this property does not throw.
    get {
      if (this.rtk != null && this.rtk.Length > 0)
        return this.rtk;
      try {
        System.Int32 statRet = 0;
        this.rtk = LicenseManager.GetRuntimeLicense(99, typeof(As2profilemgr), ref statRet);
      } catch (System.Exception) {}
      
      if (this.rtk != null) return this.rtk;
      return "";

    }
    // Null and empty values are ignored and keep the current key. The value "-" passes the length
    // test and is stored, then the second test sets rtk to null, so the next get derives a key
    // again.
    set {
      if (value != null && value.Length > 0) {
        this.rtk = value;
      }
      if (value == "-") {
        this.rtk = null;
      }
    }
  }

  /// <summary>Information about the component. Click to visit the product web page.</summary>
  [
  System.ComponentModel.Description(@"Information about the component. Click to visit the product web page."),
  System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.nsoftware.example")
  ]
  public string About {
    // Fixed text; the setter discards any assignment.
    get {
      return "IPWorks EDI 2020 [Build 8162]";
    }
    set {}
  }

  /// <summary>Information about errors during data delivery.</summary>
  [System.ComponentModel.Description(@"Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  /// <summary>
  /// Returns at once when no handler is attached. A handler exception is recorded on the engine
  /// with SetEventError but, unlike the other Fire methods, is not passed to ReportEventError,
  /// which would raise OnError again.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(
    System.Int32 errorCode, 
    System.String description) {
    if (OnError == null) return;

    As2profilemgrErrorEventArgs e = new As2profilemgrErrorEventArgs();
    // Each args object takes the engine's current Charset before its string fields are filled.
    e.Charset = this.obj.GetCharset();
    e._ErrorCode = errorCode;
    e._Description = description;
    
    try {
      OnError(this, e);
    }
    catch (System.Exception ex) {
      EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
      this.obj.SetEventError(err);
    }
  }

  /// <summary>Fired when ListPartners is invoked.</summary>
  [System.ComponentModel.Description(@"Fired when ListPartners is invoked.")]
  public event OnPartnerHandler OnPartner;
  /// <summary>
  /// Receives a partner identifier and URL from the engine. A handler exception is first reported
  /// through OnError via ReportEventError, then stored on the engine with SetEventError.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePartner(
    System.String partnerIdentifier, 
    System.String partnerURL) {
    if (OnPartner == null) return;

    As2profilemgrPartnerEventArgs e = new As2profilemgrPartnerEventArgs();
    e.Charset = this.obj.GetCharset();
    e._partnerIdentifier = partnerIdentifier;
    e._partnerURL = partnerURL;
    
    try {
      OnPartner(this, e);
    }
    catch (System.Exception ex) {
      EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Partner event handler: " + ex.Message);
      ReportEventError(err);
      this.obj.SetEventError(err);
    }
  }

  /// <summary>Fired before accessing partner.cfg of a trading partner.</summary>
  [System.ComponentModel.Description(@"Fired before accessing partner.cfg of a trading partner.")]
  public event OnPartnerDirectoryHandler OnPartnerDirectory;
  /// <summary>
  /// directory is a one-element in/out array: element 0 goes into the args and whatever the args
  /// hold afterwards is written back. For example, if the engine passes {"/data/p1"} and the
  /// handler changes the directory to "/alt/p1", the engine reads "/alt/p1" after the call. A null
  /// or empty array throws before any handler runs, but only when a handler is attached.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FirePartnerDirectory(
    System.String name, 
    System.String[] directory) {
    if (OnPartnerDirectory == null) return;

    As2profilemgrPartnerDirectoryEventArgs e = new As2profilemgrPartnerDirectoryEventArgs();
    e.Charset = this.obj.GetCharset();
    e._Name = name;
    e._Directory = directory[0];
    
    try {
      OnPartnerDirectory(this, e);
    }
    catch (System.Exception ex) {
      EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the PartnerDirectory event handler: " + ex.Message);
      ReportEventError(err);
      this.obj.SetEventError(err);
    }
    // Sits outside the try, so a handler that changed the directory and then threw still has its
    // change written back.
    directory[0] = e._Directory;
  }

  /// <summary>Fired when ListProperties is invoked.</summary>
  [System.ComponentModel.Description(@"Fired when ListProperties is invoked.")]
  public event OnPropertyHandler OnProperty;
  /// <summary>
  /// Receives one property name and value from the engine; handler failures are handled the same
  /// way as in FirePartner.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProperty(
    System.String propName, 
    System.String propValue) {
    if (OnProperty == null) return;

    As2profilemgrPropertyEventArgs e = new As2profilemgrPropertyEventArgs();
    e.Charset = this.obj.GetCharset();
    e._propName = propName;
    e._propValue = propValue;
    
    try {
      OnProperty(this, e);
    }
    catch (System.Exception ex) {
      EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Property event handler: " + ex.Message);
      ReportEventError(err);
      this.obj.SetEventError(err);
    }
  }

  /// <summary>
  /// Converts a handler failure into an OnError call with the exception's code and description. If
  /// an OnError handler throws here, that exception leaves the caller's catch block before
  /// SetEventError runs.
  /// </summary>
  private void ReportEventError(EngineException ce) {
    if (OnError == null) return;

    As2profilemgrErrorEventArgs e = new As2profilemgrErrorEventArgs();
    e._ErrorCode = ce.GetCode();
    e._Description = ce.GetDescription();
    OnError(this, e);
  }

  /// The event is fired when the DeleteProfileAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnDeleteProfileCompletedHandler DeleteProfileCompleted;

  /// The event is fired when the GetPropertyAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnGetPropertyCompletedHandler GetPropertyCompleted;

  /// The event is fired when the GetTPInfoAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnGetTPInfoCompletedHandler GetTPInfoCompleted;

  /// The event is fired when the ListPartnersAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnListPartnersCompletedHandler ListPartnersCompleted;

  /// The event is fired when the ListPropertiesAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnListPropertiesCompletedHandler ListPropertiesCompleted;

  /// The event is fired when the LoadProfileAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnLoadProfileCompletedHandler LoadProfileCompleted;

  /// The event is fired when the SaveProfileAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnSaveProfileCompletedHandler SaveProfileCompleted;

  /// The event is fired when the SetPropertyAsync operation is completed; when this event is fired you can check the Error property to determine if any error was encountered during the operation.
  public event OnSetPropertyCompletedHandler SetPropertyCompleted;

  /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
  [System.ComponentModel.Description(@"Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
    // Both accessors go to the engine; the syncObj field is neither read nor updated here.
    get {
      return obj.GetSyncRoot();
    }
    set {
      obj.SetSyncRoot(value);
    }
  }

  /// <summary>The URL for posting Async MDNs.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The URL for posting Async MDNs.")]
  [System.ComponentModel.DefaultValue("")]
  public string AsyncMDNURL {
    // Like the other engine-backed properties, each accessor forwards to obj and rewraps
    // EngineException, so engine failures reach callers as IPWorksEDIAs2profilemgrException.
    get {
      try {
        return this.obj.GetAsyncMdnUrl();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetAsyncMdnUrl(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Option to create file management directories.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Option to create file management directories.")]
  [System.ComponentModel.DefaultValue(true)]
  public bool CreateDirStruct {
    // Maps to the engine's CreateDirectories setting, which the constructor sets to true.
    get {
      try {
        return this.obj.GetCreateDirectories();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetCreateDirectories(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory that the AS2ProfileMgr uses to store self and trading partner profiles.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory that the AS2ProfileMgr uses to store self and trading partner profiles.")]
  [System.ComponentModel.DefaultValue("")]
  public string DataDir {
    // Changing this affects which profiles LoadProfile, SaveProfile, DeleteProfile and
    // PartnerCount work with only insofar as the engine uses it; this class just passes it
    // through.
    get {
      try {
        return this.obj.GetDataDirectory();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetDataDirectory(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store deleted files.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store deleted files.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirDeleted {
    // Read-only here: this and the other six Dir properties only query the engine's path getters
    // and have no setter.
    get {
      try {
        return this.obj.GetDeletedPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store incoming files.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store incoming files.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirIncoming {
    get {
      try {
        return this.obj.GetIncomingPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store log files.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store log files.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirLogs {
    get {
      try {
        return this.obj.GetLogsPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store outgoing files.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store outgoing files.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirOutgoing {
    get {
      try {
        return this.obj.GetOutgoingPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store files waiting for Async MDN.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store files waiting for Async MDN.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirPending {
    get {
      try {
        return this.obj.GetPendingPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store files containing data to verify Async MDN.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store files containing data to verify Async MDN.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirPendingInfo {
    get {
      try {
        return this.obj.GetPendingInfoPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The directory used to store sent files.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The directory used to store sent files.")]
  [System.ComponentModel.DefaultValue("")]
  public string DirSent {
    get {
      try {
        return this.obj.GetSentPath();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Your email address.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Your email address.")]
  [System.ComponentModel.DefaultValue("")]
  public string Email {
    get {
      try {
        return this.obj.GetEmail();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetEmail(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Certificate used for encryption or decryption.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Certificate used for encryption or decryption.")]
  public Certificate EncryptionCert {
    // Each get wraps the engine's handle in a new Certificate object, so two reads return distinct
    // wrapper objects; a null handle yields null.
    get {
      try {
        CertificateHandle ret = this.obj.GetEncryptionCert();
        return (ret == null) ? null : new Certificate(ret);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    // Unwrap gives the engine the underlying handle; assigning null passes null to the engine.
    set {
      try {
        this.obj.SetEncryptionCert((value == null) ? null : value.Unwrap());
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }
  
  /// <summary>
  /// Found by the designer through the ShouldSerialize naming convention: the certificate is
  /// written to designer code only when the engine currently holds one. Each call builds a
  /// temporary wrapper through the getter.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeEncryptionCert() {
    return this.EncryptionCert != null;
  }

  /// <summary>Preference to compress outgoing data.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to compress outgoing data.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool OptionCompress {
    // Default false, matching the value the constructor sets.
    get {
      try {
        return this.obj.GetOptionCompress();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetOptionCompress(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to encrypt outgoing data.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to encrypt outgoing data.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool OptionEncrypt {
    get {
      try {
        return this.obj.GetOptionEncrypt();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetOptionEncrypt(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to sign outgoing data.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to sign outgoing data.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool OptionSign {
    get {
      try {
        return this.obj.GetOptionSign();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetOptionSign(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The name of your, or your trading partner's organization.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The name of your, or your trading partner's organization.")]
  [System.ComponentModel.DefaultValue("")]
  public string Organization {
    get {
      try {
        return this.obj.GetOrganization();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetOrganization(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>The number of partners found in DataDir .</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The number of partners found in DataDir .")]
  [System.ComponentModel.DefaultValue(0)]
  public int PartnerCount {
    // No cached count: every read calls LoadAllPartners and returns its result, so each access
    // repeats that engine call and can throw if it fails.
    get {
      try {
        return this.obj.LoadAllPartners();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to receive MDNs from trading partner.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to receive MDNs from trading partner.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool RequestMDN {
    // Default false in both the constructor and the DefaultValue attribute.
    get {
      try {
        return this.obj.GetRequestMdn();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetRequestMdn(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to request for signed MDNs.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to request for signed MDNs.")]
  [System.ComponentModel.DefaultValue(true)]
  public bool RequestMDNSigned {
    // Default true in both the constructor and the DefaultValue attribute.
    get {
      try {
        return this.obj.GetRequestMdnSigned();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetRequestMdnSigned(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to request for synchronous MDNs.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to request for synchronous MDNs.")]
  [System.ComponentModel.DefaultValue(true)]
  public bool RequestMDNSynchronous {
    // Default true in both the constructor and the DefaultValue attribute.
    get {
      try {
        return this.obj.GetRequestMdnSynchronous();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetRequestMdnSynchronous(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to receive encrypted messages.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to receive encrypted messages.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool RequireEncrypt {
    get {
      try {
        return this.obj.GetRequireEncrypt();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetRequireEncrypt(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Preference to receive signed messages.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Preference to receive signed messages.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool RequireSign {
    get {
      try {
        return this.obj.GetRequireSign();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetRequireSign(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }

  /// <summary>Certificate used for signing or signature validation.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Certificate used for signing or signature validation.")]
  public Certificate SigningCert {
    // Same wrapping as EncryptionCert: a new Certificate per read, null when the engine has no
    // handle.
    get {
      try {
        CertificateHandle ret = this.obj.GetSigningCert();
        return (ret == null) ? null : new Certificate(ret);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetSigningCert((value == null) ? null : value.Unwrap());
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }
  
  /// <summary>
  /// Serialized only when the engine holds a signing certificate.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSigningCert() {
    return this.SigningCert != null;
  }

  /// <summary>Certificate used for secure communication over SSL.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("Certificate used for secure communication over SSL.")]
  public Certificate SSLCert {
    // Same wrapping as EncryptionCert, over the engine's SSL certificate handle.
    get {
      try {
        CertificateHandle ret = this.obj.GetSslCert();
        return (ret == null) ? null : new Certificate(ret);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetSslCert((value == null) ? null : value.Unwrap());
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }
  
  /// <summary>
  /// Serialized only when the engine holds an SSL certificate.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
    return this.SSLCert != null;
  }

  /// <summary>The URL for posting EDI data.</summary>
  [System.ComponentModel.Category("AS2ProfileMgr")]
  [System.ComponentModel.Description("The URL for posting EDI data.")]
  [System.ComponentModel.DefaultValue("")]
  public string URL {
    get {
      try {
        return this.obj.GetUrl();
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
    set {
      try {
        this.obj.SetUrl(value);
      }
      catch (EngineException e) {
        throw new IPWorksEDIAs2profilemgrException(e);
      }
    }
  }


/// :nodoc:
  public string Config(System.String configurationString) {
    // The keys NodeID, BuildInfo, MajorVersion and LicenseInfo are answered locally, before and
    // without the license check; matching is exact and case-sensitive, so "nodeid" falls through
    // to the engine. Any other string triggers the one-time check and is forwarded to the engine's
    // Config.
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
      // Uses the current rtk value, which is still null if no key was given and RuntimeLicense was
      // never read.
      return LicenseManager.GetLicenseInfo(99, typeof(As2profilemgr), this.rtk, "");
    }

    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      return this.obj.Config(configurationString);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  }

  /// <summary>
  /// Name of the Async method whose task is still running, or "" when none. Every Async method
  /// throws InvalidOperationException while it is non-empty; synchronous methods never look at it.
  /// </summary>
  private string asyncMethodName = "";

  /// <summary>Deletes partner profile in DataDir.</summary>
  public void DeleteProfile(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.DeleteProfile(partnerOrganization);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // DeleteProfile async methods.
  
  /// <summary>
  /// The license check and the busy test run on the caller's thread, so their exceptions are thrown
  /// directly rather than stored in the returned Task. For example, calling this while
  /// LoadProfileAsync is running throws "The previous call to 'LoadProfileAsync' has not yet
  /// completed."
  /// </summary>
  public Task DeleteProfileAsync(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "DeleteProfileAsync";
    // Engine failures are caught, not rethrown, so the Task completes normally and the error
    // reaches callers only through DeleteProfileCompleted; a caller that only awaits the Task sees
    // no error.
    return Task.Run(() => {
      EngineException exception = null;
      try {
        this.obj.DeleteProfile(partnerOrganization);
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        // Cleared in finally before the completed event, so a handler can start another Async
        // call. An exception other than EngineException also clears it, raises the event with no
        // error fields, and then faults the Task.
        asyncMethodName = "";
        if (DeleteProfileCompleted != null) {
          // Error fields are filled only when the engine threw; on success they keep their
          // defaults.
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          // Runs on the thread-pool thread that ran the task, not on the thread that called
          // DeleteProfileAsync.
          DeleteProfileCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Returns the given property.</summary>
  public string GetProperty(System.String propName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      return this.obj.GetProperty(propName);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // GetProperty async methods.
  
  /// <summary>
  /// On an engine error the Task still completes, with a null result, and the error is reported
  /// only through GetPropertyCompleted. The event is raised before the lambda returns, and its args
  /// carry no value field, so the value comes only from the Task.
  /// </summary>
  public Task<string> GetPropertyAsync(System.String propName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "GetPropertyAsync";
    return Task.Run<string>(() => {
      EngineException exception = null;
      string ret = null;
      try {
        ret = this.obj.GetProperty(propName);
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (GetPropertyCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          GetPropertyCompleted(this, e);
        }
      }
      // Still null when the engine threw.
      return ret;
    });
  }

  /// <summary>Gets summary information about a trading partner.</summary>
  public string GetTPInfo(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      return this.obj.ExportProfileXml(partnerOrganization);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // GetTPInfo async methods.
  
  /// <summary>
  /// Same result and error handling as GetPropertyAsync, reporting through GetTPInfoCompleted.
  /// </summary>
  public Task<string> GetTPInfoAsync(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "GetTPInfoAsync";
    return Task.Run<string>(() => {
      EngineException exception = null;
      string ret = null;
      try {
        ret = this.obj.ExportProfileXml(partnerOrganization);
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (GetTPInfoCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          GetTPInfoCompleted(this, e);
        }
      }
      return ret;
    });
  }

  /// <summary>Creates OnPartner events for each file in the data directory.</summary>
  public void ListPartners() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.FirePartnerEvents();
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // ListPartners async methods.
  
  /// <summary>
  /// Any OnPartner or OnPartnerDirectory events raised during the engine call run on the task's
  /// thread-pool thread, before ListPartnersCompleted fires.
  /// </summary>
  public Task ListPartnersAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "ListPartnersAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        this.obj.FirePartnerEvents();
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (ListPartnersCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListPartnersCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Creates OnProperty events for each profile property.</summary>
  public void ListProperties() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.FireAllProperties();
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // ListProperties async methods.
  
  /// <summary>
  /// Any OnProperty events raised during the engine call run on the task's thread-pool thread,
  /// before ListPropertiesCompleted fires.
  /// </summary>
  public Task ListPropertiesAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "ListPropertiesAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        this.obj.FireAllProperties();
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (ListPropertiesCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          ListPropertiesCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Loads partner profile from DataDir.</summary>
  public void LoadProfile(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.SelectPartner(partnerOrganization);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // LoadProfile async methods.
  
  /// <summary>
  /// Wait for the Task or LoadProfileCompleted before reading properties, since getters go straight
  /// to the engine while SelectPartner may still be running.
  /// </summary>
  public Task LoadProfileAsync(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "LoadProfileAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        this.obj.SelectPartner(partnerOrganization);
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (LoadProfileCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          LoadProfileCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Resets the value all properties.</summary>
  public void Reset() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.ResetState();
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  }

  /// <summary>Saves partner profile to DataDir.</summary>
  public void SaveProfile(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.SaveProfile(partnerOrganization);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // SaveProfile async methods.
  
  /// <summary>
  /// Same pattern as DeleteProfileAsync, reporting through SaveProfileCompleted.
  /// </summary>
  public Task SaveProfileAsync(System.String partnerOrganization) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "SaveProfileAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        this.obj.SaveProfile(partnerOrganization);
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (SaveProfileCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          SaveProfileCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Sets the value of a property.</summary>
  public void SetProperty(System.String propName, System.String propValue) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    try {
      this.obj.SetProperty(propName, propValue);
    }
    catch (EngineException e) {
      throw new IPWorksEDIAs2profilemgrException(e);
    }
  } // SetProperty async methods.
  
  /// <summary>
  /// propName and propValue are captured by the lambda at call time and applied on the task's
  /// thread; completion is reported through SetPropertyCompleted.
  /// </summary>
  public Task SetPropertyAsync(System.String propName, System.String propValue) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }

    if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
    asyncMethodName = "SetPropertyAsync";
    return Task.Run(() => {
      EngineException exception = null;
      try {
        this.obj.SetProperty(propName, propValue);
      }
      catch (EngineException e) {
        exception = e;
      }
      finally {
        asyncMethodName = "";
        if (SetPropertyCompleted != null) {
          As2profilemgrAsyncCompletedEventArgs e = new As2profilemgrAsyncCompletedEventArgs();
          if (exception != null) {
            e._ErrorCode = exception.GetCode();
            e._Description = exception.GetDescription();
          }
          SetPropertyCompleted(this, e);
        }
      }
    });
  }

  private static bool IsAndroid = false;
  private static Assembly UIAssembly = null;
}
}
