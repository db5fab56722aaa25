/*
 * Wraps one ResettableNode so that EDIFACT translation can be driven through properties, methods
 * and events on a .NET component. Each property and method hands its work to the node and turns an
 * EngineException into an IPWorksEDIEdifacttranslatorException. The node is created in the
 * constructor with this instance and a lock object. A license check runs once per instance, either
 * in the constructor when a key is given or on the first gated call. Async variants run the same
 * node call on the thread pool, one at a time, guarded by asyncMethodName, and report through a
 * matching Completed event.
 */
using System;
using System.Runtime.CompilerServices; 
using Ibe200.Database;
using Core;
using System.ComponentModel;
namespace nsoftware.IPWorksEDI {
/// <summary>
/// The public Fire methods build an event-args object, copy the current charset from the node, call
/// any subscribed handler and capture handler failures. They are hidden from editors but stay
/// callable by any code that holds this instance.
/// </summary>
public class Edifacttranslator : System.ComponentModel.Component, IEdiTranslator, IInterchangeEvents {
  /// <summary>
  /// The node that does all the work; every property getter and setter and every method below
  /// forwards to it, and MyDispose releases it.
  /// </summary>
  private ResettableNode obj;
  /// <summary>
  /// The lock object passed to the node when it is built; the SyncRoot property reads and writes
  /// through the node, not through this field.
  /// </summary>
  private System.Object syncObj;
  /// <summary>
  /// Runtime license key; stays null until a non-empty key comes from the constructor, the
  /// RuntimeLicense setter or the RuntimeLicense getter's lookup.
  /// </summary>
  private string rtk;
  /// <summary>
  /// False until a license check has returned; each gated method tests it first, so a check that
  /// returns normally runs at most once for this instance.
  /// </summary>
  private bool rtk_pass;
  private object uiContext;
  private static bool IsAndroid;
  private static System.Reflection.Assembly UIAssembly;

  /// <summary>
  /// Passes an empty key, so no license check runs here; the first gated method call runs it
  /// instead.
  /// </summary>
  public Edifacttranslator() : this(""){}

  /// <summary>
  /// Chains to the key constructor with an empty key first, so the node and its defaults are set
  /// before the context object is stored.
  /// </summary>
  public Edifacttranslator(System.Object context) : this("") {
    this.uiContext = context;
  }

  /// <summary>
  /// Empty while no async call is running; otherwise holds the name of the running Async method,
  /// which the other Async methods report when they refuse to start.
  /// </summary>
  private string asyncMethodName = "";

  /// <summary>
  /// Sets up the node and its defaults, then, if a key is given, stores it and runs the license
  /// check at once.
  /// </summary>
  public Edifacttranslator(string rtk) {
    try {
      // The lock object has to exist before the node is built, because the node receives it.
      this.syncObj = new System.Object();
      this.obj = new ResettableNode(this, this.syncObj);
      // Overwrite, SchemaFormat and UseSchemaName start from these three values, because their
      // properties read back the same node settings.
      obj.SetOverwriteFiles(false);
      obj.SetPosition(0);
      obj.SetUseSchemaId(false);
    }
    catch (EngineException) {
    }
    // Both null and "" skip this block, which leaves rtk null and rtk_pass false; an
    // EngineException during node setup has already been swallowed above, so construction still
    // reaches this point.
    if ((rtk != null) && (rtk.Length > 0)) {
      this.rtk = rtk;
      DoLicenseCheck();
      // Set after the check returns, so later gated methods skip the check; an exception other
      // than LicenseException leaves this false and propagates out of the constructor.
      rtk_pass = true;
    }
  }

  /// <summary>
  /// Releases the node; called only from Dispose.
  /// </summary>
  private void MyDispose() { 
    obj.Dispose();
  }

  /// <summary>
  /// The node is disposed inside try so base.Dispose still runs in finally even if the node's
  /// Dispose throws; that exception then continues to the caller.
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
  /// Asks the license manager to validate this type with the stored key; a LicenseException is
  /// caught, turned into a title and message for ShowTrialDialog, and does not reach the caller.
  /// </summary>
  private void DoLicenseCheck() {
    try {
      // rtk may be null here when no key was given; 65 and the type are passed as they stand.
      Ibe200.Database.LicenseManager.CheckLicense(65, typeof(Edifacttranslator), this.rtk);
    }
    catch (Ibe200.Database.LicenseException e) {
      // The title and the exception message are the only data passed on from the failed check.
      string title = "IPWorks EDI 2020 (Edifacttranslator)";
      string message = e.Message;
      ShowTrialDialog(message, title);
      // Marks the check done inside the catch as well, so callers that reach this point do not
      // repeat the check.
      rtk_pass = true;
    }
  }

  /// <summary>
  /// The body is empty, so the call returns at once and nothing is shown.
  /// </summary>
  private void ShowTrialDialog(string error, string title) {

  }


  /// <summary>
  /// Runtime license key (derived automatically from the development license).
  /// </summary>
  [DefaultValue("")]
  [Category("EDIFACTTranslator")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense { 
    // A stored non-empty key is returned at once without asking the license manager.
    get {
      if ((this.rtk != null) && (this.rtk.Length > 0)) {
        return this.rtk;
      }

      // Asks the license manager for a key and caches it in rtk; any exception is swallowed, so a
      // failed lookup leaves rtk as it was.
      try {
      int len = 0;
      // len is passed by reference only because the call needs it; its value is not read
      // afterwards.
      this.rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(65, typeof(Edifacttranslator), ref len);
      }
      catch (Exception) {
      }

      // When the lookup gave no key, the getter returns "" rather than null; the lookup is then
      // tried again on each later read.
      if (this.rtk != null) {
        return this.rtk;
      }

      return "";
    }
    // Null and "" leave the stored key unchanged, and any other value is stored; for example,
    // setting "ABC" stores "ABC", and setting "" afterwards keeps "ABC".
    set { 
      if ((value != null) && (value.Length > 0)) {
        this.rtk = value;
      }

      // "-" is non-empty, so the line above has stored it first; this step then clears the key to
      // null, which makes the next getter read ask the license manager again.
      if (value == "-") {
        this.rtk = null;
      }
    } 
  }

  /// <summary>
  /// Information about the component. Click to visit the product web page.
  /// </summary>
  [DefaultValue("IPWorks EDI 2020 - www.product-vendor.example")]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About { 
    // A fixed string, independent of the node and the license state.
    get { 
      return "IPWorks EDI 2020 [Build 8162]";
    }
    // Assignments are accepted and ignored, so designers that write the property back do not fail.
    set { }
  }

  /// <summary>
  /// Fires whenever a control segment is read that marks the end of an interchange.
  /// </summary>
  [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
  public event Edifacttranslator.OnEndFunctionalGroupHandler OnEndFunctionalGroup; 

    /// <summary>
    /// Reports the end of a functional group with its tag, control number, count and raw segment
    /// text.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
    // Args are built only when a handler is attached; with no subscribers the call does nothing.
    if (OnEndFunctionalGroup != null) {
      EdifacttranslatorEndFunctionalGroupEventArgs e = new EdifacttranslatorEndFunctionalGroupEventArgs();
      // Charset is read from the node at fire time, so it reflects the node's current setting
      // rather than one fixed at construction.
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._ControlNumber = controlNumber;
      e._Count = count;
      e._FullSegment = fullSegment;
      try {
        // Handlers run on the calling thread, synchronously, before this method returns.
        this.OnEndFunctionalGroup(this, e);
      }catch(Exception ex_1) {
        // The handler's exception is wrapped with code -1 and its message is prefixed with the
        // event name, so the report shows which handler failed.
        EngineException target_1 = new EngineException(ex_1, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + ex_1.Message);
        // Reports through OnError first; an exception thrown by an OnError handler here leaves
        // this catch before the next line runs.
        ReportEventError(target_1);
        // Hands the wrapped error to the node so it can act on the handler failure.
        obj.SetEventError(target_1);
      }
    }
  } /* OnEndFunctionalGroup */

  /// <summary>
  /// Fires whenever a control segment is read that marks the end of an interchange.
  /// </summary>
  [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
  public event Edifacttranslator.OnEndInterchangeHandler OnEndInterchange; 

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
    // Same flow as the functional-group event, but with no count value.
    if (OnEndInterchange != null) {
      EdifacttranslatorEndInterchangeEventArgs e = new EdifacttranslatorEndInterchangeEventArgs();
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._ControlNumber = controlNumber;
      e._FullSegment = fullSegment;
      try {
        // Handler exceptions are caught below instead of escaping into whatever code raised the
        // event.
        this.OnEndInterchange(this, e);
      }catch(Exception ex_2) {
        EngineException target_2 = new EngineException(ex_2, -1, "An unhandled error occurred in the EndInterchange event handler: " + ex_2.Message);
        ReportEventError(target_2);
        obj.SetEventError(target_2);
      }
    }
  } /* OnEndInterchange */

  /// <summary>
  /// Fires when the end of a loop is detected in a transaction set.
  /// </summary>
  [Description("Fires when the end of a loop is detected in a transaction set.")]
  public event Edifacttranslator.OnEndLoopHandler OnEndLoop; 

    /// <summary>
    /// The end-of-loop event carries no values of its own; only Charset is set on the args.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndLoop() {
    // Without subscribers nothing is allocated or called.
    if (OnEndLoop != null) {
      EdifacttranslatorEndLoopEventArgs e = new EdifacttranslatorEndLoopEventArgs();
      e.Charset = obj.GetCharset();
      try {
        this.OnEndLoop(this, e);
      }catch(Exception ex_3) {
        // Wrapped with code -1 like the other handler failures.
        EngineException target_3 = new EngineException(ex_3, -1, "An unhandled error occurred in the EndLoop event handler: " + ex_3.Message);
        ReportEventError(target_3);
        obj.SetEventError(target_3);
      }
    }
  } /* OnEndLoop */

  /// <summary>
  /// Fires whenever a control segment is read that marks the end of a transaction.
  /// </summary>
  [Description("Fires whenever a control segment is read that marks the end of a transaction.")]
  public event Edifacttranslator.OnEndTransactionHandler OnEndTransaction; 

    /// <summary>
    /// Same payload shape as the functional-group end event: tag, control number, count and full
    /// segment.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
    if (OnEndTransaction != null) {
      EdifacttranslatorEndTransactionEventArgs e = new EdifacttranslatorEndTransactionEventArgs();
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._ControlNumber = controlNumber;
      e._Count = count;
      e._FullSegment = fullSegment;
      try {
        // The count is passed through unchanged.
        this.OnEndTransaction(this, e);
      }catch(Exception ex_4) {
        EngineException target_4 = new EngineException(ex_4, -1, "An unhandled error occurred in the EndTransaction event handler: " + ex_4.Message);
        ReportEventError(target_4);
        obj.SetEventError(target_4);
      }
    }
  } /* OnEndTransaction */

  /// <summary>
  /// Information about errors during data delivery.
  /// </summary>
  [Description("Information about errors during data delivery.")]
  public event Edifacttranslator.OnErrorHandler OnError; 

    /// <summary>
    /// Raises OnError with a code and description supplied by the caller.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
    if (OnError != null) {
      EdifacttranslatorErrorEventArgs e = new EdifacttranslatorErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        this.OnError(this, e);
      }catch(Exception ex_5) {
        // Unlike the other Fire methods, this one does not call ReportEventError, because that
        // would invoke the same OnError handler that has just thrown; the failure goes only to the
        // node.
        EngineException target_5 = new EngineException(ex_5, -1, "An unhandled error occurred in the Error event handler: " + ex_5.Message);
        obj.SetEventError(target_5);
      }
    }
  } /* OnError */

  /// <summary>
  /// Fires whenever a new transaction set is encountered and no schema is found for it.
  /// </summary>
  [Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
  public event Edifacttranslator.OnResolveSchemaHandler OnResolveSchema; 

    /// <summary>
    /// Carries the transaction code and standard version so a handler can supply a schema for them;
    /// this method reads nothing back from the args.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResolveSchema(string transactionCode, string standardVersion) {
    if (OnResolveSchema != null) {
      EdifacttranslatorResolveSchemaEventArgs e = new EdifacttranslatorResolveSchemaEventArgs();
      e.Charset = obj.GetCharset();
      e._TransactionCode = transactionCode;
      e._StandardVersion = standardVersion;
      try {
        // Anything the handler sets on e is visible only through the args object; this method
        // returns nothing.
        this.OnResolveSchema(this, e);
      }catch(Exception ex_6) {
        EngineException target_6 = new EngineException(ex_6, -1, "An unhandled error occurred in the ResolveSchema event handler: " + ex_6.Message);
        ReportEventError(target_6);
        obj.SetEventError(target_6);
      }
    }
  } /* OnResolveSchema */

  /// <summary>
  /// Fires whenever a data segment in a transaction set is read.
  /// </summary>
  [Description("Fires whenever a data segment in a transaction set is read.")]
  public event Edifacttranslator.OnSegmentHandler OnSegment; 

    /// <summary>
    /// Carries the segment tag, name, enclosing loop name and raw segment text for each data
    /// segment.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSegment(string tag, string name, string loopName, string fullSegment) {
    if (OnSegment != null) {
      EdifacttranslatorSegmentEventArgs e = new EdifacttranslatorSegmentEventArgs();
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._Name = name;
      e._LoopName = loopName;
      e._FullSegment = fullSegment;
      try {
        // This may run once per segment, so a slow handler delays the caller by that much for
        // every segment.
        this.OnSegment(this, e);
      }catch(Exception ex_7) {
        EngineException target_7 = new EngineException(ex_7, -1, "An unhandled error occurred in the Segment event handler: " + ex_7.Message);
        ReportEventError(target_7);
        obj.SetEventError(target_7);
      }
    }
  } /* OnSegment */

  /// <summary>
  /// Fires whenever a control segment is read that marks the start of a functional group.
  /// </summary>
  [Description("Fires whenever a control segment is read that marks the start of a functional group.")]
  public event Edifacttranslator.OnStartFunctionalGroupHandler OnStartFunctionalGroup; 

    /// <summary>
    /// Same three values as the interchange start event: tag, control number and full segment.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
    if (OnStartFunctionalGroup != null) {
      EdifacttranslatorStartFunctionalGroupEventArgs e = new EdifacttranslatorStartFunctionalGroupEventArgs();
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._ControlNumber = controlNumber;
      e._FullSegment = fullSegment;
      try {
        this.OnStartFunctionalGroup(this, e);
      }catch(Exception ex_8) {
        EngineException target_8 = new EngineException(ex_8, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + ex_8.Message);
        ReportEventError(target_8);
        obj.SetEventError(target_8);
      }
    }
  } /* OnStartFunctionalGroup */

  /// <summary>
  /// Fires whenever a control segment is read that marks the start of an interchange.
  /// </summary>
  [Description("Fires whenever a control segment is read that marks the start of an interchange.")]
  public event Edifacttranslator.OnStartInterchangeHandler OnStartInterchange; 

    /// <summary>
    /// Reports the start of an interchange with its tag, control number and raw segment text.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
    if (OnStartInterchange != null) {
      EdifacttranslatorStartInterchangeEventArgs e = new EdifacttranslatorStartInterchangeEventArgs();
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._ControlNumber = controlNumber;
      e._FullSegment = fullSegment;
      try {
        this.OnStartInterchange(this, e);
      }catch(Exception ex_9) {
        EngineException target_9 = new EngineException(ex_9, -1, "An unhandled error occurred in the StartInterchange event handler: " + ex_9.Message);
        ReportEventError(target_9);
        obj.SetEventError(target_9);
      }
    }
  } /* OnStartInterchange */

  /// <summary>
  /// Fires when the starting of a loop is detected in a transaction set.
  /// </summary>
  [Description("Fires when the starting of a loop is detected in a transaction set.")]
  public event Edifacttranslator.OnStartLoopHandler OnStartLoop; 

    /// <summary>
    /// Carries only the loop name.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartLoop(string name) {
    if (OnStartLoop != null) {
      EdifacttranslatorStartLoopEventArgs e = new EdifacttranslatorStartLoopEventArgs();
      e.Charset = obj.GetCharset();
      e._Name = name;
      try {
        this.OnStartLoop(this, e);
      }catch(Exception ex_10) {
        EngineException target_10 = new EngineException(ex_10, -1, "An unhandled error occurred in the StartLoop event handler: " + ex_10.Message);
        ReportEventError(target_10);
        obj.SetEventError(target_10);
      }
    }
  } /* OnStartLoop */

  /// <summary>
  /// Fires whenever a control segment is read that marks the start of a transaction.
  /// </summary>
  [Description("Fires whenever a control segment is read that marks the start of a transaction.")]
  public event Edifacttranslator.OnStartTransactionHandler OnStartTransaction; 

    /// <summary>
    /// Adds the transaction code to the tag, control number and segment values.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
    if (OnStartTransaction != null) {
      EdifacttranslatorStartTransactionEventArgs e = new EdifacttranslatorStartTransactionEventArgs();
      e.Charset = obj.GetCharset();
      e._Tag = tag;
      e._ControlNumber = controlNumber;
      e._Code = code;
      e._FullSegment = fullSegment;
      try {
        this.OnStartTransaction(this, e);
      }catch(Exception ex_11) {
        EngineException target_11 = new EngineException(ex_11, -1, "An unhandled error occurred in the StartTransaction event handler: " + ex_11.Message);
        ReportEventError(target_11);
        obj.SetEventError(target_11);
      }
    }
  } /* OnStartTransaction */

  /// <summary>
  /// Fires whenever a validation warning is encountered.
  /// </summary>
  [Description("Fires whenever a validation warning is encountered.")]
  public event Edifacttranslator.OnWarningHandler OnWarning; 

    /// <summary>
    /// Carries eight values from the caller: a numeric code, a message, segment number and tag,
    /// three code strings and an element position.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
    if (OnWarning != null) {
      EdifacttranslatorWarningEventArgs e = new EdifacttranslatorWarningEventArgs();
      e.Charset = obj.GetCharset();
      e._WarnCode = warnCode;
      e._Message = message;
      e._SegmentNumber = segmentNumber;
      e._SegmentTag = segmentTag;
      e._TechnicalErrorCode = technicalErrorCode;
      e._SegmentErrorCode = segmentErrorCode;
      e._ElementErrorCode = elementErrorCode;
      e._ElementPosition = elementPosition;
      try {
        // The args are filled field by field before the call, so a handler sees all eight values
        // at once.
        this.OnWarning(this, e);
      }catch(Exception ex_12) {
        EngineException target_12 = new EngineException(ex_12, -1, "An unhandled error occurred in the Warning event handler: " + ex_12.Message);
        ReportEventError(target_12);
        obj.SetEventError(target_12);
      }
    }
  } /* OnWarning */

  /// <summary>
  /// Turns a wrapped handler failure into an OnError call, copying the code and description from
  /// the EngineException.
  /// </summary>
  private void ReportEventError(EngineException ce) {
    // With no OnError subscriber the failure is reported only through the node's SetEventError.
    if (OnError != null) {
      // Charset is not set on these args, unlike in FireError.
      EdifacttranslatorErrorEventArgs e = new EdifacttranslatorErrorEventArgs();
      e._ErrorCode = ce.GetCode();
      e._Description = ce.GetDescription();
      // Not wrapped in try, so an exception from the OnError handler escapes to the Fire method
      // that called this.
      OnError(this, e);
    }
  }

  /// <summary>
  /// Each Completed event below is raised from the thread-pool thread that ran the matching Async
  /// method, after asyncMethodName has been cleared.
  /// </summary>
  public event Edifacttranslator.OnAddRenamingRuleCompletedHandler AddRenamingRuleCompleted;

  public event Edifacttranslator.OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;

  public event Edifacttranslator.OnExportXMLSchemaCompletedHandler ExportXMLSchemaCompleted;

  public event Edifacttranslator.OnGenerateAckCompletedHandler GenerateAckCompleted;

  public event Edifacttranslator.OnLoadRenamingRulesCompletedHandler LoadRenamingRulesCompleted;

  public event Edifacttranslator.OnLoadSchemaCompletedHandler LoadSchemaCompleted;

  public event Edifacttranslator.OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;

  public event Edifacttranslator.OnSaveRenamingRulesCompletedHandler SaveRenamingRulesCompleted;

  public event Edifacttranslator.OnSetInputStreamCompletedHandler SetInputStreamCompleted;

  public event Edifacttranslator.OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;

  public event Edifacttranslator.OnTranslateCompletedHandler TranslateCompleted;

  /// <summary>
  /// All the Completed delegates share EdifacttranslatorAsyncCompletedEventArgs; its error fields
  /// are filled only when the node call threw an EngineException.
  /// </summary>
  public delegate void OnAddRenamingRuleCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  /// <summary>
  /// Each parsing event has its own args type, so handlers receive only the values their Fire
  /// method sets.
  /// </summary>
  public delegate void OnEndFunctionalGroupHandler(object sender, EdifacttranslatorEndFunctionalGroupEventArgs e);

  public delegate void OnEndInterchangeHandler(object sender, EdifacttranslatorEndInterchangeEventArgs e);

  public delegate void OnEndLoopHandler(object sender, EdifacttranslatorEndLoopEventArgs e);

  public delegate void OnEndTransactionHandler(object sender, EdifacttranslatorEndTransactionEventArgs e);

  public delegate void OnErrorHandler(object sender, EdifacttranslatorErrorEventArgs e);

  public delegate void OnExportXMLSchemaCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnGenerateAckCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnLoadRenamingRulesCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnLoadSchemaCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnLoadSchemaStreamCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnResolveSchemaHandler(object sender, EdifacttranslatorResolveSchemaEventArgs e);

  public delegate void OnSaveRenamingRulesCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnSegmentHandler(object sender, EdifacttranslatorSegmentEventArgs e);

  public delegate void OnSetInputStreamCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnSetOutputStreamCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnStartFunctionalGroupHandler(object sender, EdifacttranslatorStartFunctionalGroupEventArgs e);

  public delegate void OnStartInterchangeHandler(object sender, EdifacttranslatorStartInterchangeEventArgs e);

  public delegate void OnStartLoopHandler(object sender, EdifacttranslatorStartLoopEventArgs e);

  public delegate void OnStartTransactionHandler(object sender, EdifacttranslatorStartTransactionEventArgs e);

  public delegate void OnTranslateCompletedHandler(object sender, EdifacttranslatorAsyncCompletedEventArgs e);

  public delegate void OnWarningHandler(object sender, EdifacttranslatorWarningEventArgs e);

  /// <summary>
  ///  Gets or sets an object that can be used to synchronize access to this component.
  /// </summary>
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot 
    { get { return obj.GetSyncRoot(); }
      // Both accessors go to the node; assigning a new root here does not change the syncObj
      // field.
      set { obj.SetSyncRoot(value); } }


  /// <summary>
  /// The data to translate.
  /// </summary>
  [DefaultValue("")]
  [Category("EDIFACTTranslator")]
  [Description("The data to translate.")]
  public string InputData { 
      // Like every property below, this passes the node's value through and rethrows an
      // EngineException as the component's own exception type, leaving the inner exception for the
      // caller.
      get {
        try {
          return obj.GetInputText();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // The text is handed to the node as it is; this setter performs no license check.
          obj.SetInputText(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The file to translate.
  /// </summary>
  [DefaultValue("")]
  [Category("EDIFACTTranslator")]
  [Description("The file to translate.")]
  public string InputFile { 
      get {
        try {
          // Reads the node's input file setting.
          return obj.GetInputFile();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Stores the path in the node; the file is opened only by later node calls.
          obj.SetInputFile(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The format of the input data.
  /// </summary>
  [DefaultValue(EdifacttranslatorInputFormats.eifEDIFACT)]
  [Category("EDIFACTTranslator")]
  [Description("The format of the input data.")]
  public EdifacttranslatorInputFormats InputFormat { 
      get {
        try {
          // The node's int is cast to the enum without a range check, so a value with no named
          // member is returned as that number.
          return (EdifacttranslatorInputFormats) obj.GetInputFormat();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // The enum goes to the node as its underlying int.
          obj.SetInputFormat((int) value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The translated data.
  /// </summary>
  [DefaultValue("")]
  [Category("EDIFACTTranslator")]
  [Description("The translated data.")]
  public string OutputData { 
      get {
        try {
          // Returns whatever the node holds as output text.
          return obj.GetOutputData();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Lets a caller replace the node's output text directly.
          obj.SetOutputData(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The file to which the translated data will be written.
  /// </summary>
  [DefaultValue("")]
  [Category("EDIFACTTranslator")]
  [Description("The file to which the translated data will be written.")]
  public string OutputFile { 
      get {
        try {
          // Reads the node's output file setting.
          return obj.GetOutputFile();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Stores the output path in the node.
          obj.SetOutputFile(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The format of the output data.
  /// </summary>
  [DefaultValue(EdifacttranslatorOutputFormats.eofXML)]
  [Category("EDIFACTTranslator")]
  [Description("The format of the output data.")]
  public EdifacttranslatorOutputFormats OutputFormat { 
      get {
        try {
          // Cast without range checking, like InputFormat.
          return (EdifacttranslatorOutputFormats) obj.GetOutputFormat();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          obj.SetOutputFormat((int) value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// Whether to overwrite the file.
  /// </summary>
  [DefaultValue(false)]
  [Category("EDIFACTTranslator")]
  [Description("Whether to overwrite the file.")]
  public bool Overwrite { 
      get {
        try {
          // Reads the node's overwrite flag; the constructor sets it to false.
          return obj.GetOverwriteFiles();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Changes only the node flag; files already written are not affected.
          obj.SetOverwriteFiles(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The rule defining how EDI elements are renamed when translating to XML or JSON.
  /// </summary>
  [DefaultValue("")]
  [Category("EDIFACTTranslator")]
  [Description("The rule defining how EDI elements are renamed when translating to XML or JSON.")]
  public string RenamingRule { 
      get {
        try {
          // Reads the rule the node treats as current, which RenamingRuleIndex selects.
          return obj.GetCurrentRenamingRule();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Writes the current rule in the node.
          obj.SetCurrentRenamingRule(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The number of renaming rules.
  /// </summary>
  [DefaultValue(0)]
  [Category("EDIFACTTranslator")]
  [Description("The number of renaming rules.")]
  public int RenamingRuleCount { 
      get {
        try {
          // Read-only; the count changes through AddRenamingRule and LoadRenamingRules.
          return obj.GetRenamingRuleCount();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The index of the current renaming rule.
  /// </summary>
  [DefaultValue(-1)]
  [Category("EDIFACTTranslator")]
  [Description("The index of the current renaming rule.")]
  public int RenamingRuleIndex { 
      get {
        try {
          // Reads which rule the node treats as current.
          return obj.GetRenamingRuleIndex();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Selects which rule RenamingRule reads and writes.
          obj.SetRenamingRuleIndex(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// The format of the schema file.
  /// </summary>
  [DefaultValue(EdifacttranslatorSchemaFormats.schemaAutomatic)]
  [Category("EDIFACTTranslator")]
  [Description("The format of the schema file.")]
  public EdifacttranslatorSchemaFormats SchemaFormat { 
      get {
        try {
          // Backed by the node's GetPosition and SetPosition; the constructor stores 0 there
          // before any caller sets it.
          return (EdifacttranslatorSchemaFormats) obj.GetPosition();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // The enum is stored as its underlying int through SetPosition.
          obj.SetPosition((int) value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// What to append after each segment delimiter.
  /// </summary>
  [DefaultValue(EdifacttranslatorSuffixes.suffixCRLF)]
  [Category("EDIFACTTranslator")]
  [Description("What to append after each segment delimiter.")]
  public EdifacttranslatorSuffixes Suffix { 
      get {
        try {
          // Backed by the node's GetVersion and SetVersion, with the int cast to the enum.
          return (EdifacttranslatorSuffixes) obj.GetVersion();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Stored as the enum's underlying int.
          obj.SetVersion((int) value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// Whether the output XML uses element names based on name defined in the schema.
  /// </summary>
  [DefaultValue(false)]
  [Category("EDIFACTTranslator")]
  [Description("Whether the output XML uses element names based on name defined in the schema.")]
  public bool UseSchemaName { 
      get {
        try {
          // Backed by the node's schema-id flag, which the constructor sets to false.
          return obj.GetUseSchemaId();
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
      set {
        try {
          // Changes the same node flag that the getter reads.
          obj.SetUseSchemaId(value);
        }
        catch(EngineException __ex) {
          throw new IPWorksEDIEdifacttranslatorException(__ex);
        }
      }
    }

  /// <summary>
  /// Every method from here on passes the license gate first, then calls the node and rethrows an
  /// EngineException as the component's exception.
  /// </summary>
  public void AddRenamingRule(string rule) {
    // The gate runs DoLicenseCheck only while rtk_pass is false; a check that returns normally
    // sets it, so later calls skip it.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AddRenamingRule(rule);
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Runs AddRenamingRule on the thread pool and reports success or failure through
  /// AddRenamingRuleCompleted instead of throwing.
  /// </summary>
  public System.Threading.Tasks.Task AddRenamingRuleAsync(string rule) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // Only one Async method may run at a time; for example, calling this while TranslateAsync runs
    // throws "The previous call to 'TranslateAsync' has not yet completed." The synchronous
    // methods do not consult this field.
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    // Set before the task starts, so another Async call made before the worker runs is still
    // refused.
    asyncMethodName = "AddRenamingRuleAsync";
    // The node call runs on a thread-pool thread, so handlers fired during it run there too.
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.AddRenamingRule(rule);
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        // Cleared before the Completed event fires, so a handler may start another Async call; it
        // is cleared even when an exception other than EngineException escapes.
        asyncMethodName = "";
        if (AddRenamingRuleCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          // On success the error fields keep their defaults; on an EngineException they hold its
          // code and description.
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          // An exception thrown by this handler, or any exception the catch does not take, escapes
          // finally and faults the returned task.
          AddRenamingRuleCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Answers four keys locally, without the license gate; any other string passes the gate and goes
  /// to the node.
  /// </summary>
  public string Config(string configurationString) {
    if (configurationString == "NodeID") {
      // NodeID comes from NodeIdentity rather than the node.
      return NodeIdentity.GetNodeId();
    }
    if (configurationString == "BuildInfo") {
      return "20.0.8162";
    }
    if (configurationString == "MajorVersion") {
      return "20";
    }
    if (configurationString == "LicenseInfo") {
      // LicenseInfo is answered from the license manager with the stored key, which may be null.
      return Ibe200.Database.LicenseManager.GetLicenseInfo(65, typeof(Edifacttranslator), this.rtk, "");
    }

    // Reached for any key other than the four above, so the license gate runs only for strings the
    // node handles.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.Config(configurationString);
    }
    catch (EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Returns the node's printed schema text as a string.
  /// </summary>
  public string DisplaySchemaInfo() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.GetPrintedSchemas();
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// The returned task yields the node's string on success and null on an EngineException, because
  /// the catch swallows it and execution falls through to the return null after the finally block.
  /// </summary>
  public System.Threading.Tasks.Task<string> DisplaySchemaInfoAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DisplaySchemaInfoAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        // Returning here still runs finally first, so DisplaySchemaInfoCompleted fires before the
        // task receives the string.
        return obj.GetPrintedSchemas();
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (DisplaySchemaInfoCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          DisplaySchemaInfoCompleted(this, ar);
        }
      }
      // Reached only after a captured EngineException; the task then yields null instead of
      // faulting.
      return null;
    });
  }

  /// <summary>
  /// Hands the file name to the node's GenerateSchema.
  /// </summary>
  public void ExportXMLSchema(string schemaFile) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.GenerateSchema(schemaFile);
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Same pattern as AddRenamingRuleAsync, around GenerateSchema.
  /// </summary>
  public System.Threading.Tasks.Task ExportXMLSchemaAsync(string schemaFile) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "ExportXMLSchemaAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.GenerateSchema(schemaFile);
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (ExportXMLSchemaCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          ExportXMLSchemaCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Returns the string from the node's GetUnsupportedFeature as the result.
  /// </summary>
  public string GenerateAck() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.GetUnsupportedFeature();
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// On success the task yields the node's string; after an EngineException it yields null, and the
  /// error appears only in GenerateAckCompleted.
  /// </summary>
  public System.Threading.Tasks.Task<string> GenerateAckAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "GenerateAckAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        return obj.GetUnsupportedFeature();
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (GenerateAckCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          GenerateAckCompleted(this, ar);
        }
      }
      // Reached only when the try above did not return.
      return null;
    });
  }

  /// <summary>
  /// Passes the rule file name to the node; the node sets RenamingRuleCount from it.
  /// </summary>
  public void LoadRenamingRules(string ruleFile) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.LoadRenamingRules(ruleFile);
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Same queue-free, one-at-a-time pattern as the other Async methods.
  /// </summary>
  public System.Threading.Tasks.Task LoadRenamingRulesAsync(string ruleFile) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "LoadRenamingRulesAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.LoadRenamingRules(ruleFile);
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (LoadRenamingRulesCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          LoadRenamingRulesCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Loading a schema by file name calls the node's ApplyOptions with that name.
  /// </summary>
  public void LoadSchema(string fileName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ApplyOptions(fileName);
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Runs ApplyOptions on the thread pool and reports through LoadSchemaCompleted.
  /// </summary>
  public System.Threading.Tasks.Task LoadSchemaAsync(string fileName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "LoadSchemaAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.ApplyOptions(fileName);
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (LoadSchemaCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          LoadSchemaCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// The stream is wrapped by StreamHelper before the node sees it; this method neither closes nor
  /// disposes the caller's stream.
  /// </summary>
  public void LoadSchemaStream(System.IO.Stream schemaStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// The stream is wrapped inside the task, on the worker thread, so the caller must not close it
  /// before LoadSchemaStreamCompleted fires.
  /// </summary>
  public System.Threading.Tasks.Task LoadSchemaStreamAsync(System.IO.Stream schemaStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "LoadSchemaStreamAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (LoadSchemaStreamCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          LoadSchemaStreamCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Resets the node through ResetAll; there is no Async variant, so this call does not consult or
  /// change asyncMethodName.
  /// </summary>
  public void Reset() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.ResetAll();
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Writes the node's renaming rules to the given file.
  /// </summary>
  public void SaveRenamingRules(string ruleFile) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SaveRenamingRules(ruleFile);
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Same pattern around SaveRenamingRules.
  /// </summary>
  public System.Threading.Tasks.Task SaveRenamingRulesAsync(string ruleFile) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SaveRenamingRulesAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.SaveRenamingRules(ruleFile);
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (SaveRenamingRulesCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          SaveRenamingRulesCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Wraps the caller's stream and gives it to the node as the input source.
  /// </summary>
  public void SetInputStream(System.IO.Stream inputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetInputStream(StreamHelper.Wrap(inputStream));
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Wraps the stream on the worker thread like LoadSchemaStreamAsync.
  /// </summary>
  public System.Threading.Tasks.Task SetInputStreamAsync(System.IO.Stream inputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SetInputStreamAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.SetInputStream(StreamHelper.Wrap(inputStream));
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (SetInputStreamCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          SetInputStreamCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Wraps the caller's stream and gives it to the node as the output target.
  /// </summary>
  public void SetOutputStream(System.IO.Stream outputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetOutputStream(StreamHelper.Wrap(outputStream));
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// The stream stays owned by the caller, who should keep it open until SetOutputStreamCompleted
  /// fires.
  /// </summary>
  public System.Threading.Tasks.Task SetOutputStreamAsync(System.IO.Stream outputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "SetOutputStreamAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        obj.SetOutputStream(StreamHelper.Wrap(outputStream));
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (SetOutputStreamCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          SetOutputStreamCompleted(this, ar);
        }
      }
      return;
    });
  }

  /// <summary>
  /// Runs the node's translation with whatever input, output and schema settings were made
  /// beforehand; the parsing events fire on the calling thread while it runs.
  /// </summary>
  public void Translate() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.Translate();
    }
    catch(EngineException __ex) {
      throw new IPWorksEDIEdifacttranslatorException(__ex);
    }
  }

  /// <summary>
  /// Runs translation on the thread pool; the parsing events then fire on that worker thread, and
  /// TranslateCompleted fires after they have all run.
  /// </summary>
  public System.Threading.Tasks.Task TranslateAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "TranslateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      EngineException __ex = null;
      try {
        // An EngineException from the translation is captured below rather than faulting the task.
        obj.Translate();
      }
      catch(EngineException __ex_) {
        __ex = __ex_;
      }
      finally {
        asyncMethodName = "";
        if (TranslateCompleted != null) {
          EdifacttranslatorAsyncCompletedEventArgs ar = new EdifacttranslatorAsyncCompletedEventArgs();
          if (__ex != null) {
            ar._ErrorCode = __ex.GetCode();
            ar._Description = __ex.GetDescription();
          }
          // Fires once per call, with error fields set only on an EngineException.
          TranslateCompleted(this, ar);
        }
      }
      return;
    });
  }
} /* class Edifacttranslator */
} /* namespace */
