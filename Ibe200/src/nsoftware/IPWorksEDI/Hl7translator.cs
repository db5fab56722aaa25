using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Thin wrapper over SegmentNode2. Each property and method forwards to the engine in obj, and
/// engine failures come back out as IPWorksEDIHl7translatorException. The engine calls back into
/// the public Fire* methods while it parses.
/// </summary>
public class Hl7translator : Component , IEdiComponent6 , IInterchangeEvents {
  private SegmentNode2 obj;

  private object syncObj;
  private String rtk;
  private bool rtk_pass;
  private Object uiContext;

  static private bool IsAndroid;
  static private Assembly UIAssembly;

  public Hl7translator() : this("") { }

  public Hl7translator(Object context) : this("") {
    uiContext = context;
  }
  private string asyncMethodName = "";
  /// <summary>
  /// Every other constructor chains here with an empty key. For those, the license check waits
  /// until the first licensed method call, tracked by rtk_pass.
  /// </summary>
  public Hl7translator(string rtk)
  {
    // An EngineException thrown while building the engine or applying the initial settings is
    // swallowed here, so construction itself never fails for that reason.
    try {
      syncObj = new Object();
      // The engine gets this instance as its event sink and shares syncObj as its initial lock
      // object. SyncRoot can later replace that lock object.
      obj = new SegmentNode2(this, syncObj);
      // These three initial values match the DefaultValue attributes on Overwrite, SchemaFormat
      // (stored through SetPosition) and UseSchemaName (stored through SetUseSchemaId). Keep them
      // in step if either side changes.
      obj.SetOverwriteFiles(false);
      obj.SetPosition(0);
      obj.SetUseSchemaId(false);
    }
    catch(EngineException) {
    }
    // A null or empty key skips the check here, and rtk_pass stays false until a method runs the
    // check.
    if(rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  }

  private void MyDispose() {
      obj.Dispose();
  }

  /// <summary>
  /// The engine is released first. The finally makes sure Component's own disposal still runs if
  /// that release throws.
  /// </summary>
  protected override void Dispose(bool disposing) {
    try {
      MyDispose();
    } finally {
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// A LicenseException is caught and handed to ShowTrialDialog instead of being thrown, so callers
  /// never see it from here. Any other exception type passes through to the caller.
  /// </summary>
  private void DoLicenseCheck() {
    try {
        LicenseManager.CheckLicense(74, typeof(Hl7translator), rtk);
    }
    catch(LicenseException _ex) {
      string title = "IPWorks EDI 2020 (Hl7translator)";
      string error = _ex.Message;
      ShowTrialDialog(error, title);
      rtk_pass = true;
    }
  }

  private void ShowTrialDialog(string error, string title) {
  }

[DefaultValue("")]
    [Category("HL7Translator")]
    [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense
  {
    get {
      // A key that was supplied or already derived is returned without asking LicenseManager
      // again.
      if(rtk != null && rtk.Length > 0) {
        return rtk;
      }
      // Any failure while deriving the key is ignored. The getter then returns an empty string,
      // never null.
      try { int p = 0;
        rtk = LicenseManager.GetRuntimeLicense(74, typeof(Hl7translator), ref p);
      }
      catch(System.Exception) { }
      if(rtk != null)
        return rtk;
      return "";
    }
    set {
      // Null or empty values are ignored and keep the current key. The single value "-" clears it,
      // so the next get derives a key again.
      if(value != null && value.Length > 0) {
        rtk = value;
      }
      if(value == "-") rtk = null;
    }
  }

    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("IPWorks EDI 2020 - www.edi-tools.example")]
	public string About
    {
		get { return "IPWorks EDI 2020 [Build 8162]"; }
		// Writes are accepted and discarded so designers can serialize the property without error.
		set {}
	}

  /// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
  [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
  public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;

  public delegate void OnEndFunctionalGroupHandler(object sender, Hl7translatorEndFunctionalGroupEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment)
  {
    // With no subscriber, no event args are built and the engine is not asked for its charset.
    if(OnEndFunctionalGroup == null) return;

    Hl7translatorEndFunctionalGroupEventArgs e = new Hl7translatorEndFunctionalGroupEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._ControlNumber = controlNumber;
    e._Count = count;
    e._FullSegment = fullSegment;
    // An exception from a user handler does not escape into the parser as it is. It is wrapped
    // with code -1, reported through OnError, and then passed to the engine through SetEventError.
    // The other Fire* methods below follow the same pattern.
    try {
        OnEndFunctionalGroup(this, e);
    } catch(System.Exception _ex) {
      // The handler's own message is appended. For example, a handler throwing "bad tag" produces
      // "An unhandled error occurred in the EndFunctionalGroup event handler: bad tag".
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
  [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
  public event OnEndInterchangeHandler OnEndInterchange;

  public delegate void OnEndInterchangeHandler(object sender, Hl7translatorEndInterchangeEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireEndInterchange(string tag, string controlNumber, string fullSegment)
  {
    if(OnEndInterchange == null) return;

    Hl7translatorEndInterchangeEventArgs e = new Hl7translatorEndInterchangeEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._ControlNumber = controlNumber;
    e._FullSegment = fullSegment;
    try {
        OnEndInterchange(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires when the end of a loop is detected in a transaction set.</summary>
  [Description("Fires when the end of a loop is detected in a transaction set.")]
  public event OnEndLoopHandler OnEndLoop;

  public delegate void OnEndLoopHandler(object sender, Hl7translatorEndLoopEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireEndLoop()
  {
    if(OnEndLoop == null) return;

    Hl7translatorEndLoopEventArgs e = new Hl7translatorEndLoopEventArgs();
    e.Charset = obj.GetCharset();
    try {
        OnEndLoop(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the EndLoop event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
  [Description("Fires whenever a control segment is read that marks the end of a transaction.")]
  public event OnEndTransactionHandler OnEndTransaction;

  public delegate void OnEndTransactionHandler(object sender, Hl7translatorEndTransactionEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment)
  {
    if(OnEndTransaction == null) return;

    Hl7translatorEndTransactionEventArgs e = new Hl7translatorEndTransactionEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._ControlNumber = controlNumber;
    e._Count = count;
    e._FullSegment = fullSegment;
    try {
        OnEndTransaction(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Information about errors during data delivery.</summary>
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;

  public delegate void OnErrorHandler(object sender, Hl7translatorErrorEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireError(int errorCode, string description)
  {
    if(OnError == null) return;

    Hl7translatorErrorEventArgs e = new Hl7translatorErrorEventArgs();
    e.Charset = obj.GetCharset();
    e._ErrorCode = errorCode;
    e._Description = description;
    try {
        OnError(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
  [Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
  public event OnResolveSchemaHandler OnResolveSchema;

  public delegate void OnResolveSchemaHandler(object sender, Hl7translatorResolveSchemaEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireResolveSchema(string transactionCode, string standardVersion)
  {
    // ResolveSchema fires only when the engine finds no schema for a transaction. A handler is
    // expected to supply one, for example through LoadSchema.
    if(OnResolveSchema == null) return;

    Hl7translatorResolveSchemaEventArgs e = new Hl7translatorResolveSchemaEventArgs();
    e.Charset = obj.GetCharset();
    e._TransactionCode = transactionCode;
    e._StandardVersion = standardVersion;
    try {
        OnResolveSchema(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a data segment in a transaction set is read.</summary>
  [Description("Fires whenever a data segment in a transaction set is read.")]
  public event OnSegmentHandler OnSegment;

  public delegate void OnSegmentHandler(object sender, Hl7translatorSegmentEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireSegment(string tag, string name, string loopName, string fullSegment)
  {
    if(OnSegment == null) return;

    Hl7translatorSegmentEventArgs e = new Hl7translatorSegmentEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._Name = name;
    e._LoopName = loopName;
    e._FullSegment = fullSegment;
    try {
        OnSegment(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the Segment event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a control segment is read that marks the start of a functional group.</summary>
  [Description("Fires whenever a control segment is read that marks the start of a functional group.")]
  public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;

  public delegate void OnStartFunctionalGroupHandler(object sender, Hl7translatorStartFunctionalGroupEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment)
  {
    if(OnStartFunctionalGroup == null) return;

    Hl7translatorStartFunctionalGroupEventArgs e = new Hl7translatorStartFunctionalGroupEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._ControlNumber = controlNumber;
    e._FullSegment = fullSegment;
    try {
        OnStartFunctionalGroup(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
  [Description("Fires whenever a control segment is read that marks the start of an interchange.")]
  public event OnStartInterchangeHandler OnStartInterchange;

  public delegate void OnStartInterchangeHandler(object sender, Hl7translatorStartInterchangeEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireStartInterchange(string tag, string controlNumber, string fullSegment)
  {
    if(OnStartInterchange == null) return;

    Hl7translatorStartInterchangeEventArgs e = new Hl7translatorStartInterchangeEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._ControlNumber = controlNumber;
    e._FullSegment = fullSegment;
    try {
        OnStartInterchange(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires when the starting of a loop is detected in a transaction set.</summary>
  [Description("Fires when the starting of a loop is detected in a transaction set.")]
  public event OnStartLoopHandler OnStartLoop;

  public delegate void OnStartLoopHandler(object sender, Hl7translatorStartLoopEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireStartLoop(string name)
  {
    if(OnStartLoop == null) return;

    Hl7translatorStartLoopEventArgs e = new Hl7translatorStartLoopEventArgs();
    e.Charset = obj.GetCharset();
    e._Name = name;
    try {
        OnStartLoop(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the StartLoop event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
  [Description("Fires whenever a control segment is read that marks the start of a transaction.")]
  public event OnStartTransactionHandler OnStartTransaction;

  public delegate void OnStartTransactionHandler(object sender, Hl7translatorStartTransactionEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment)
  {
    if(OnStartTransaction == null) return;

    Hl7translatorStartTransactionEventArgs e = new Hl7translatorStartTransactionEventArgs();
    e.Charset = obj.GetCharset();
    e._Tag = tag;
    e._ControlNumber = controlNumber;
    e._Code = code;
    e._FullSegment = fullSegment;
    try {
        OnStartTransaction(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

  /// <summary>Fires whenever a validation warning is encountered.</summary>
  [Description("Fires whenever a validation warning is encountered.")]
  public event OnWarningHandler OnWarning;

  public delegate void OnWarningHandler(object sender, Hl7translatorWarningEventArgs e);
  [EditorBrowsable( EditorBrowsableState.Never )]
  public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition)
  {
    if(OnWarning == null) return;

    Hl7translatorWarningEventArgs e = new Hl7translatorWarningEventArgs();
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
        OnWarning(this, e);
    } catch(System.Exception _ex) {
      EngineException _cE = new EngineException(_ex, -1, "An unhandled error occurred in the Warning event handler: " + _ex.Message);
      ReportEventError(_cE);
      obj.SetEventError(_cE);
    }
  }

    /// <summary>
    /// Charset is left unset on these args, unlike those built in the Fire* methods. If OnError
    /// itself throws here, the exception leaves the caller's catch block before SetEventError is
    /// reached.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if(OnError != null) {
        Hl7translatorErrorEventArgs e = new Hl7translatorErrorEventArgs();
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetDescription();
        OnError(this, e);
      }
    }

  /// <summary>
  /// Each *Completed event fires from the worker thread of the matching *Async method, after the
  /// operation finishes, whether it succeeded or failed.
  /// </summary>
  public event OnAddRenamingRuleCompletedHandler AddRenamingRuleCompleted;
  public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
  public event OnExportXMLSchemaCompletedHandler ExportXMLSchemaCompleted;
  public event OnGenerateAckCompletedHandler GenerateAckCompleted;
  public event OnLoadRenamingRulesCompletedHandler LoadRenamingRulesCompleted;
  public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
  public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
  public event OnSaveRenamingRulesCompletedHandler SaveRenamingRulesCompleted;
  public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
  public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;
  public event OnTranslateCompletedHandler TranslateCompleted;


    public delegate void OnAddRenamingRuleCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnExportXMLSchemaCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnGenerateAckCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnLoadRenamingRulesCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnLoadSchemaCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnLoadSchemaStreamCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnSaveRenamingRulesCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnSetInputStreamCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnSetOutputStreamCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);
    public delegate void OnTranslateCompletedHandler(object sender, Hl7translatorAsyncCompletedEventArgs e);


  /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public Object SyncRoot {
    get {
      // Reads and writes go straight to the engine. Replacing the lock object while another thread
      // holds the old one means the two threads no longer share a lock.
      return obj.GetSyncRoot();
    }
    set {
      obj.SetSyncRoot(value);
    }
  }
  /// <summary>The data to translate.</summary>

  [DefaultValue("")]
  [Category("HL7Translator")]
  [Description("The data to translate.")]
  public string InputData
  {
    get {
      try {

        // EngineException is rethrown as IPWorksEDIHl7translatorException in both accessors. Every
        // property below does the same.
        return obj.GetInputText();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetInputText(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The file to translate.</summary>

  [DefaultValue("")]
  [Category("HL7Translator")]
  [Description("The file to translate.")]
  public string InputFile
  {
    get {
      try {

        return obj.GetInputFile();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetInputFile(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The format of the input data.</summary>

  [DefaultValue(Hl7translatorInputFormats.hifHL7)]
  [Category("HL7Translator")]
  [Description("The format of the input data.")]
  public Hl7translatorInputFormats InputFormat
  {
    get {
      try {

        // The engine's integer is cast without a range check. An engine value with no matching
        // enum member comes back as an undeclared Hl7translatorInputFormats value.
        return (Hl7translatorInputFormats) obj.GetInputFormat();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        // The enum's underlying integer is what the engine stores. Reordering or renumbering the
        // enum members changes what is sent.
        obj.SetInputFormat((int)value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The translated data.</summary>

  [DefaultValue("")]
  [Category("HL7Translator")]
  [Description("The translated data.")]
  public string OutputData
  {
    get {
      try {

        return obj.GetOutputData();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetOutputData(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The file to which the translated data will be written.</summary>

  [DefaultValue("")]
  [Category("HL7Translator")]
  [Description("The file to which the translated data will be written.")]
  public string OutputFile
  {
    get {
      try {

        return obj.GetOutputFile();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetOutputFile(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The format of the output data.</summary>

  [DefaultValue(Hl7translatorOutputFormats.hofXML)]
  [Category("HL7Translator")]
  [Description("The format of the output data.")]
  public Hl7translatorOutputFormats OutputFormat
  {
    get {
      try {

        return (Hl7translatorOutputFormats) obj.GetOutputFormat();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetOutputFormat((int)value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>Whether to overwrite the file.</summary>

  [DefaultValue(false)]
  [Category("HL7Translator")]
  [Description("Whether to overwrite the file.")]
  public bool Overwrite
  {
    get {
      try {

        return obj.GetOverwriteFiles();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetOverwriteFiles(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The rule defining how EDI elements are renamed when translating to XML or JSON.</summary>

  [DefaultValue("")]
  [Category("HL7Translator")]
  [Description("The rule defining how EDI elements are renamed when translating to XML or JSON.")]
  public string RenamingRule
  {
    get {
      try {

        return obj.GetCurrentRenamingRule();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetCurrentRenamingRule(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The number of renaming rules.</summary>

  [DefaultValue(0)]
  [Category("HL7Translator")]
  [Description("The number of renaming rules.")]
  public int RenamingRuleCount
  {
    // Read-only. The count changes only through AddRenamingRule, LoadRenamingRules and the
    // engine's own state.
    get {
      try {

        return obj.GetRenamingRuleCount();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
  }

  /// <summary>The index of the current renaming rule.</summary>

  [DefaultValue(-1)]
  [Category("HL7Translator")]
  [Description("The index of the current renaming rule.")]
  public int RenamingRuleIndex
  {
    get {
      try {

        // The DefaultValue of -1 means no rule is selected. RenamingRule reads and writes the rule
        // at this index.
        return obj.GetRenamingRuleIndex();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetRenamingRuleIndex(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>The format of the schema file.</summary>

  [DefaultValue(Hl7translatorSchemaFormats.schemaAutomatic)]
  [Category("HL7Translator")]
  [Description("The format of the schema file.")]
  public Hl7translatorSchemaFormats SchemaFormat
  {
    get {
      try {

        // SchemaFormat is stored in the engine's position slot. Whatever else touches SetPosition
        // also changes the schema format.
        return (Hl7translatorSchemaFormats) obj.GetPosition();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetPosition((int)value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>What to append after each segment delimiter.</summary>

  [DefaultValue(Hl7translatorSuffixes.suffixCRLF)]
  [Category("HL7Translator")]
  [Description("What to append after each segment delimiter.")]
  public Hl7translatorSuffixes Suffix
  {
    get {
      try {

        // Suffix is stored in the engine's version slot, with the same cast without a range check
        // as the other enum properties.
        return (Hl7translatorSuffixes) obj.GetVersion();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetVersion((int)value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>Whether the output XML uses element names based on name defined in the schema.</summary>

  [DefaultValue(false)]
  [Category("HL7Translator")]
  [Description("Whether the output XML uses element names based on name defined in the schema.")]
  public bool UseSchemaName
  {
    get {
      try {

        return obj.GetUseSchemaId();
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException (_ex);
      }
    }
    set {
      try {

        obj.SetUseSchemaId(value);
      }
      catch(EngineException _ex) {
        throw new IPWorksEDIHl7translatorException(_ex);
      }
    }
  }

  /// <summary>This method is used along with the RenamingRuleIndex property to define renaming rules.</summary>
  public void AddRenamingRule(string rule)
  {
    // The first licensed call runs the deferred check once. rtk_pass is then set, so later calls
    // skip it. Every public operation below begins the same way.
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.AddRenamingRule(rule);
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    /// <summary>
    /// Asynchronous form of AddRenamingRule. Only one *Async call may be in flight per instance. A
    /// second call fails immediately with InvalidOperationException that names the pending method.
    /// </summary>
    public Task AddRenamingRuleAsync(string rule) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      // The name is recorded before the task is queued, so a call made right after this one
      // returns already sees the operation as pending.
      asyncMethodName = "AddRenamingRuleAsync";
      return Task.Run(() => {
        EngineException ex = null;
        // An EngineException does not fault the returned Task. It is reported only through the
        // Completed event's ErrorCode and Description. On success, ErrorCode stays 0 and
        // Description stays null. Any other exception type faults the Task.
        try {
          
          obj.AddRenamingRule(rule);
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          // The pending name is cleared before the Completed event fires, so a handler may start
          // the next *Async call. It is also cleared when the operation throws, so a failure never
          // blocks later calls.
          asyncMethodName = "";
          if(AddRenamingRuleCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            AddRenamingRuleCompleted(this, e);
          }
        }
      });
    }

    /// <summary>Set or retrieve a configuration setting.</summary>
  public string Config (string configurationString) {
    // These four keys are answered locally, before the license check, and never reach the engine.
    // Every other key goes through the deferred check first and is then passed to the engine.
    if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
    else if (configurationString == "BuildInfo") return "20.0.8162";
    else if (configurationString == "MajorVersion") return "20";
    else if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(74, typeof(Hl7translator), rtk, "");

    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.Config(configurationString);
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException (_ex);
    }
  }

  /// <summary>Displays information about the schema read.</summary>
  public string DisplaySchemaInfo()
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.GetPrintedSchemas();
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    /// <summary>
    /// Same single-call rule as AddRenamingRuleAsync. The result is null when the engine throws an
    /// EngineException, and the error is available only in DisplaySchemaInfoCompleted.
    /// </summary>
    public Task<string> DisplaySchemaInfoAsync() {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "DisplaySchemaInfoAsync";
      // Task.Run picks the overload that returns a value, so the result comes back through the
      // awaited Task<string>.
      return Task<string>.Run(() => {
        EngineException ex = null;
        string result = null;
        try {
          result = obj.GetPrintedSchemas();
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(DisplaySchemaInfoCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            DisplaySchemaInfoCompleted(this, e);
          }
        }
        return result;
      });
    }

  /// <summary>Exports the schema as a series of XML schemas.</summary>
  public void ExportXMLSchema(string schemaFile)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.GenerateSchema(schemaFile);
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    /// <summary>
    /// Same single-call and error-reporting rules as AddRenamingRuleAsync.
    /// </summary>
    public Task ExportXMLSchemaAsync(string schemaFile) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "ExportXMLSchemaAsync";
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.GenerateSchema(schemaFile);
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(ExportXMLSchemaCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            ExportXMLSchemaCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Builds a string that can be used to acknowledge receipt of the transaction.</summary>
  public string GenerateAck()
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // The acknowledgement text comes from the engine's GetUnsupportedFeature call.
      return obj.GetUnsupportedFeature();
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    /// <summary>
    /// The result is null if the engine throws an EngineException. The error is visible only in
    /// GenerateAckCompleted.
    /// </summary>
    public Task<string> GenerateAckAsync() {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "GenerateAckAsync";
      return Task<string>.Run(() => {
        EngineException ex = null;
        string result = null;
        try {
          result = obj.GetUnsupportedFeature();
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(GenerateAckCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            GenerateAckCompleted(this, e);
          }
        }
        return result;
      });
    }

   /// <summary>Loads renaming rules from a file.</summary>
  public void LoadRenamingRules(string ruleFile)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.LoadRenamingRules(ruleFile);
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task LoadRenamingRulesAsync(string ruleFile) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "LoadRenamingRulesAsync";
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.LoadRenamingRules(ruleFile);
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(LoadRenamingRulesCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            LoadRenamingRulesCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Loads the schema file specified in FileName.</summary>
  public void LoadSchema(string fileName)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // The schema file is loaded through the engine's ApplyOptions call.
      obj.ApplyOptions(fileName);
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task LoadSchemaAsync(string fileName) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "LoadSchemaAsync";
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.ApplyOptions(fileName);
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(LoadSchemaCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            LoadSchemaCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Loads the schema from a stream.</summary>
  public void LoadSchemaStream(Stream schemaStream)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // The caller's stream is wrapped for the engine on every call. The component does not
      // dispose the stream here.
      obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task LoadSchemaStreamAsync(Stream schemaStream) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "LoadSchemaStreamAsync";
      // The stream is read on a worker thread. The caller must not use or close it until
      // LoadSchemaStreamCompleted fires or the Task ends.
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(LoadSchemaStreamCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            LoadSchemaStreamCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Resets the transaction to its initial state.</summary>
  public void Reset()
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Clears the engine's state through ResetAll. There is no async form, so this call does not
      // check or change the pending async name.
      obj.ResetAll();
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    /// <summary>Saves current renaming rules to a file.</summary>
  public void SaveRenamingRules(string ruleFile)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SaveRenamingRules(ruleFile);
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task SaveRenamingRulesAsync(string ruleFile) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SaveRenamingRulesAsync";
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.SaveRenamingRules(ruleFile);
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(SaveRenamingRulesCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            SaveRenamingRulesCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Sets the input stream from which to read the data.</summary>
  public void SetInputStream(Stream inputStream)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // As with LoadSchemaStream, the stream stays owned by the caller and is wrapped on each
      // call.
      obj.SetInputStream(StreamHelper.Wrap(inputStream));
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task SetInputStreamAsync(Stream inputStream) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SetInputStreamAsync";
      // The stream is handed over on a worker thread. Do not start a translation until this Task
      // or SetInputStreamCompleted finishes.
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.SetInputStream(StreamHelper.Wrap(inputStream));
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(SetInputStreamCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            SetInputStreamCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Sets the output stream to which to write the data to.</summary>
  public void SetOutputStream(Stream outputStream)
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SetOutputStream(StreamHelper.Wrap(outputStream));
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task SetOutputStreamAsync(Stream outputStream) {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "SetOutputStreamAsync";
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.SetOutputStream(StreamHelper.Wrap(outputStream));
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(SetOutputStreamCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            SetOutputStreamCompleted(this, e);
          }
        }
      });
    }

  /// <summary>Translates data between different EDI formats.</summary>
  public void Translate()
  {
    if(!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Reads from whichever input the caller set and writes to whichever output was chosen. The
      // engine raises the Fire* events synchronously on this thread while it works.
      obj.Translate();
    }
    catch(EngineException _ex) {
      throw new IPWorksEDIHl7translatorException(_ex);
    }
  }

    public Task TranslateAsync() {
      if(!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if(asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "TranslateAsync";
      // The Fire* events run on the worker thread while translation runs. Handlers that touch UI
      // must marshal back themselves.
      return Task.Run(() => {
        EngineException ex = null;
        try {
          
          obj.Translate();
        }
        catch(EngineException _e) {
          ex = _e;
        }
        finally {
          asyncMethodName = "";
          if(TranslateCompleted != null) {
            Hl7translatorAsyncCompletedEventArgs e = new Hl7translatorAsyncCompletedEventArgs();
            if(ex != null) {
              e._ErrorCode = ex.GetCode();
              e._Description = ex.GetDescription();
            }
            TranslateCompleted(this, e);
          }
        }
      });
    }


    static Hl7translator() {
    }
}
}
// The same event args stand in nsoftware.IPWorksEDI's Hl7translator*EventArgs.cs files, which are the copy built.
#if HL7TRANSLATOR_GLOBAL_EVENTARGS
/// <summary>
/// Each event-args class exposes a public field together with an underscore-prefixed property over
/// the same storage. The component fills the property, and handlers may read either one.
/// </summary>
public class Hl7translatorEndFunctionalGroupEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  /// <summary>
  /// The field and the property always hold the same value. Changing one is visible through the
  /// other.
  /// </summary>
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string ControlNumber;
  public string _ControlNumber { get { return ControlNumber; } set { ControlNumber = value; } }
  public int Count;
  public int _Count { get { return Count; } set { Count = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
public class Hl7translatorEndInterchangeEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string ControlNumber;
  public string _ControlNumber { get { return ControlNumber; } set { ControlNumber = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
public class Hl7translatorEndLoopEventArgs : EventArgs {
  public string Charset;
}
public class Hl7translatorEndTransactionEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string ControlNumber;
  public string _ControlNumber { get { return ControlNumber; } set { ControlNumber = value; } }
  public int Count;
  public int _Count { get { return Count; } set { Count = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
/// <summary>
/// Built both by FireError and by ReportEventError. Only FireError fills Charset.
/// </summary>
public class Hl7translatorErrorEventArgs : EventArgs {
  public string Charset;

  public int ErrorCode;
  public int _ErrorCode { get { return ErrorCode; } set { ErrorCode = value; } }
  public string Description;
  public string _Description { get { return Description; } set { Description = value; } }
}
public class Hl7translatorResolveSchemaEventArgs : EventArgs {
  public string Charset;

  public string TransactionCode;
  public string _TransactionCode { get { return TransactionCode; } set { TransactionCode = value; } }
  public string StandardVersion;
  public string _StandardVersion { get { return StandardVersion; } set { StandardVersion = value; } }
}
public class Hl7translatorSegmentEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string Name;
  public string _Name { get { return Name; } set { Name = value; } }
  public string LoopName;
  public string _LoopName { get { return LoopName; } set { LoopName = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
public class Hl7translatorStartFunctionalGroupEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string ControlNumber;
  public string _ControlNumber { get { return ControlNumber; } set { ControlNumber = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
public class Hl7translatorStartInterchangeEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string ControlNumber;
  public string _ControlNumber { get { return ControlNumber; } set { ControlNumber = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
public class Hl7translatorStartLoopEventArgs : EventArgs {
  public string Charset;

  public string Name;
  public string _Name { get { return Name; } set { Name = value; } }
}
public class Hl7translatorStartTransactionEventArgs : EventArgs {
  public string Charset;

  public string Tag;
  public string _Tag { get { return Tag; } set { Tag = value; } }
  public string ControlNumber;
  public string _ControlNumber { get { return ControlNumber; } set { ControlNumber = value; } }
  public string Code;
  public string _Code { get { return Code; } set { Code = value; } }
  public string FullSegment;
  public string _FullSegment { get { return FullSegment; } set { FullSegment = value; } }
}
public class Hl7translatorWarningEventArgs : EventArgs {
  public string Charset;

  public int WarnCode;
  public int _WarnCode { get { return WarnCode; } set { WarnCode = value; } }
  public string Message;
  public string _Message { get { return Message; } set { Message = value; } }
  public int SegmentNumber;
  public int _SegmentNumber { get { return SegmentNumber; } set { SegmentNumber = value; } }
  public string SegmentTag;
  public string _SegmentTag { get { return SegmentTag; } set { SegmentTag = value; } }
  public string TechnicalErrorCode;
  public string _TechnicalErrorCode { get { return TechnicalErrorCode; } set { TechnicalErrorCode = value; } }
  public string SegmentErrorCode;
  public string _SegmentErrorCode { get { return SegmentErrorCode; } set { SegmentErrorCode = value; } }
  public string ElementErrorCode;
  public string _ElementErrorCode { get { return ElementErrorCode; } set { ElementErrorCode = value; } }
  public int ElementPosition;
  public int _ElementPosition { get { return ElementPosition; } set { ElementPosition = value; } }
}

/// <summary>
/// Both fields are left at their defaults, 0 and null, when the async operation succeeded.
/// </summary>
public class Hl7translatorAsyncCompletedEventArgs : EventArgs {
  public int ErrorCode;
  public int _ErrorCode { get { return ErrorCode; } set { ErrorCode = value; } }
  public string Description;
  public string _Description { get { return Description; } set { Description = value; } }
}
#endif
