using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Component facade over EngineCore2. Every property and method forwards to the engine and rethrows
/// EngineException as IPWorksEDITradacomstranslatorException, so callers only ever see the
/// component's own exception type from synchronous calls.
/// </summary>
public class Tradacomstranslator : System.ComponentModel.Component, ILicensedComponent, IInterchangeEvents {
/// <summary>
/// Created in the constructor and released in Dispose. Every member goes through it, so using the
/// component after Dispose reaches a disposed engine.
/// </summary>
private EngineCore2 obj;
/// <summary>
/// Lock object handed to the engine when it is created. SyncRoot reads and replaces the engine's
/// copy, not this field.
/// </summary>
private object syncObj;

/// <summary>
/// Runtime key. It is set by the string constructor or the RuntimeLicense setter, or filled in
/// lazily by the RuntimeLicense getter.
/// </summary>
private string rtk;
/// <summary>
/// Once true, public methods skip the license check. The constructor, DoLicenseCheck and every
/// method's own check set it to true, so the check runs at most once per instance in the normal
/// path.
/// </summary>
private bool rtk_pass;
private object uiContext;
private static bool IsAndroid;
private static System.Reflection.Assembly UIAssembly;

/// <summary>
/// Passing an empty key leaves rtk_pass false, so the license check is deferred to the first method
/// call.
/// </summary>
public Tradacomstranslator() : this("") {
}

/// <summary>
/// Same as the parameterless constructor, but it also records the caller's context object.
/// </summary>
public Tradacomstranslator(object context) : this("") {
   uiContext = context;
}

/// <summary>
/// Name of the async method now running, or empty when none is. It is the only guard against
/// overlapping async calls on one instance.
/// </summary>
private string asyncMethodName = "";

/// <summary>
/// Engine setup runs before the key is examined, so the engine exists even when the license check
/// later fails.
/// </summary>
public Tradacomstranslator (string rtk) {
   try {
      syncObj = new System.Object();
      // The engine receives this instance as its event sink (IInterchangeEvents) and shares
      // syncObj as its lock.
      obj = new EngineCore2(this, syncObj);
      // These three calls reach the same engine setters as Overwrite, SchemaFormat and
      // UseSchemaName. They set false, 0 and false, which match those properties' DefaultValue
      // attributes.
      obj.SetOverwriteFiles(false);
      obj.SetPosition(0);
      obj.SetUseSchemaId(false);
   } catch (EngineException) {}

   // A null or empty key does nothing here. A non-empty key is checked at once, and rtk_pass is
   // set afterwards whatever the check found.
   if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
   }
}

/// <summary>
/// Disposes only the engine. Event subscriptions and the cached key stay on the instance.
/// </summary>
private void MyDispose() {
   obj.Dispose();
}

/// <summary>
/// The finally block makes sure base.Dispose runs even if disposing the engine throws.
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
/// A LicenseException is caught here and never reaches the caller. Any other exception type from
/// the check propagates.
/// </summary>
private void DoLicenseCheck() {
   try {
      LicenseManager.CheckLicense(68, typeof(Tradacomstranslator), rtk);
   }
   catch (LicenseException exc) {
      string s1 = "IPWorks EDI 2020 (Tradacomstranslator)";
      string s2 = exc.Message;
      // ShowTrialDialog has an empty body, so this call has no visible effect.
      ShowTrialDialog(s2, s1);
      // Set even after a failed check, so later calls do not repeat it.
      rtk_pass = true;
   }
}

private void ShowTrialDialog(string error, string title) {
}

[System.ComponentModel.DefaultValue("")]
[System.ComponentModel.Category("TRADACOMSTranslator")]
[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]

public string RuntimeLicense {
   // An explicit key wins. Otherwise a key is derived and cached in rtk, so later reads return it
   // without deriving it again.
   get { 
      if (rtk != null && rtk.Length > 0) {
         return rtk;
      }
      try {
         // One-element array used only to pass a ref int to the derivation call. Its result is not
         // read.
         int[] arr = new int[1];
         rtk = LicenseManager.GetRuntimeLicense(68, typeof(Tradacomstranslator), ref arr[0]);
      } catch (Exception) {}
      // Never returns null. When no key could be found or derived, the result is "".
      if (rtk != null) return rtk;
      return "";
   }
   set { 
      // A null or empty value is ignored and keeps the current key.
      if (value != null && value.Length > 0) {
         rtk = value;
      }
      // "-" is the one value that clears the key. The next get then derives a key again.
      if (value == "-") rtk = null;
   }
}

#region Events

[Description("Information about the component. Click to visit the product web page.")]
[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
public string About {
   get { return "IPWorks EDI 2020 [Build 8162]"; }
   set {}
}


    /// <summary>
    /// Fires whenever a control segment is read that marks the end of an interchange.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
    public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
    /// <summary>
    /// Called by the engine, not by users, hence hidden from IntelliSense. With no subscriber, no
    /// event args are built.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
      if (OnEndFunctionalGroup != null) {
        TradacomstranslatorEndFunctionalGroupEventArgs e = new TradacomstranslatorEndFunctionalGroupEventArgs();
        // Charset comes from the engine so handlers decode the string fields the same way the
        // engine does.
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Count = count;
        e._FullSegment = fullSegment;

        // A handler exception is turned into an EngineException with code -1. It is reported
        // through OnError and then given to the engine, so it does not unwind through the engine's
        // parsing code.
        try {
          OnEndFunctionalGroup(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a control segment is read that marks the end of an interchange.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
    public event OnEndInterchangeHandler OnEndInterchange;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
      if (OnEndInterchange != null) {
        TradacomstranslatorEndInterchangeEventArgs e = new TradacomstranslatorEndInterchangeEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;

        try {
          OnEndInterchange(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires when the end of a loop is detected in a transaction set.
    /// </summary>
    [Description("Fires when the end of a loop is detected in a transaction set.")]
    public event OnEndLoopHandler OnEndLoop;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndLoop() {
      if (OnEndLoop != null) {
        TradacomstranslatorEndLoopEventArgs e = new TradacomstranslatorEndLoopEventArgs();
        e.Charset = obj.GetCharset();

        try {
          OnEndLoop(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the EndLoop event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a control segment is read that marks the end of a transaction.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the end of a transaction.")]
    public event OnEndTransactionHandler OnEndTransaction;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
      if (OnEndTransaction != null) {
        TradacomstranslatorEndTransactionEventArgs e = new TradacomstranslatorEndTransactionEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Count = count;
        e._FullSegment = fullSegment;

        try {
          OnEndTransaction(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Information about errors during data delivery.
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        TradacomstranslatorErrorEventArgs e = new TradacomstranslatorErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;

        try {
          OnError(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
            
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a new transaction set is encountered and no schema is found for it.
    /// </summary>
    [Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
    public event OnResolveSchemaHandler OnResolveSchema;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResolveSchema(string transactionCode, string standardVersion) {
      if (OnResolveSchema != null) {
        TradacomstranslatorResolveSchemaEventArgs e = new TradacomstranslatorResolveSchemaEventArgs();
        e.Charset = obj.GetCharset();
        e._TransactionCode = transactionCode;
        e._StandardVersion = standardVersion;

        try {
          OnResolveSchema(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a data segment in a transaction set is read.
    /// </summary>
    [Description("Fires whenever a data segment in a transaction set is read.")]
    public event OnSegmentHandler OnSegment;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSegment(string tag, string name, string loopName, string fullSegment) {
      if (OnSegment != null) {
        TradacomstranslatorSegmentEventArgs e = new TradacomstranslatorSegmentEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._Name = name;
        e._LoopName = loopName;
        e._FullSegment = fullSegment;

        try {
          OnSegment(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the Segment event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a control segment is read that marks the start of a functional group.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the start of a functional group.")]
    public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
      if (OnStartFunctionalGroup != null) {
        TradacomstranslatorStartFunctionalGroupEventArgs e = new TradacomstranslatorStartFunctionalGroupEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;

        try {
          OnStartFunctionalGroup(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a control segment is read that marks the start of an interchange.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the start of an interchange.")]
    public event OnStartInterchangeHandler OnStartInterchange;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
      if (OnStartInterchange != null) {
        TradacomstranslatorStartInterchangeEventArgs e = new TradacomstranslatorStartInterchangeEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;

        try {
          OnStartInterchange(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires when the starting of a loop is detected in a transaction set.
    /// </summary>
    [Description("Fires when the starting of a loop is detected in a transaction set.")]
    public event OnStartLoopHandler OnStartLoop;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartLoop(string name) {
      if (OnStartLoop != null) {
        TradacomstranslatorStartLoopEventArgs e = new TradacomstranslatorStartLoopEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;

        try {
          OnStartLoop(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the StartLoop event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a control segment is read that marks the start of a transaction.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the start of a transaction.")]
    public event OnStartTransactionHandler OnStartTransaction;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
      if (OnStartTransaction != null) {
        TradacomstranslatorStartTransactionEventArgs e = new TradacomstranslatorStartTransactionEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Code = code;
        e._FullSegment = fullSegment;

        try {
          OnStartTransaction(this, e);

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }
    /// <summary>
    /// Fires whenever a validation warning is encountered.
    /// </summary>
    [Description("Fires whenever a validation warning is encountered.")]
    public event OnWarningHandler OnWarning;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
      if (OnWarning != null) {
        TradacomstranslatorWarningEventArgs e = new TradacomstranslatorWarningEventArgs();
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

        }catch (Exception ex) {
            EngineException handlerError = new EngineException(ex, -1, "An unhandled error occurred in the Warning event handler: " + ex.Message);
            ReportEventError(handlerError);
            obj.SetEventError(handlerError);
        }
      }
    }

/// <summary>
/// Invokes OnError directly with the wrapped code and description, outside any try block, so an
/// exception from the Error handler here propagates to the Fire method's caller. Charset is not set
/// on these args.
/// </summary>
private void ReportEventError(EngineException ce) {
   if (OnError != null) {
      TradacomstranslatorErrorEventArgs e1 = new TradacomstranslatorErrorEventArgs();
      e1._ErrorCode = ce.GetCode();
      e1._Description = ce.GetDescription();
      OnError(this, e1);
   }
}

   #endregion

   #region NonEvents


    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      // Reads and writes the engine's lock object. Replacing it changes what the engine locks on,
      // not the syncObj field.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }
#region TradacomstranslatorEventArgs

/// <summary>
/// The EndFunctionalGroup event is fired whenever a control segment is read that marks the end of an interchange.
/// </summary>
public delegate void OnEndFunctionalGroupHandler(object sender, TradacomstranslatorEndFunctionalGroupEventArgs e);

/// <summary>
/// The EndInterchange event is fired whenever a control segment is read that marks the end of an interchange.
/// </summary>
public delegate void OnEndInterchangeHandler(object sender, TradacomstranslatorEndInterchangeEventArgs e);

/// <summary>
/// The EndLoop event is fired when the end of a loop is detected in a transaction set.
/// </summary>
public delegate void OnEndLoopHandler(object sender, TradacomstranslatorEndLoopEventArgs e);

/// <summary>
/// The EndTransaction event is fired whenever a control segment is read that marks the end of a transaction.
/// </summary>
public delegate void OnEndTransactionHandler(object sender, TradacomstranslatorEndTransactionEventArgs e);

/// <summary>
/// The Error event is fired with error information if an exception occurs during the normal operation of the Tradacomstranslator control.
/// </summary>
public delegate void OnErrorHandler(object sender, TradacomstranslatorErrorEventArgs e);


/// <summary>
/// The ResolveSchema event is fired whenever a new transaction set is encountered and no schema is found for it.
/// </summary>
public delegate void OnResolveSchemaHandler(object sender, TradacomstranslatorResolveSchemaEventArgs e);

/// <summary>
/// The Segment event is fired whenever a data segment in a transaction set is read.
/// </summary>
public delegate void OnSegmentHandler(object sender, TradacomstranslatorSegmentEventArgs e);

/// <summary>
/// The StartFunctionalGroup event is fired whenever a control segment is read that marks the start of a functional group.
/// </summary>
public delegate void OnStartFunctionalGroupHandler(object sender, TradacomstranslatorStartFunctionalGroupEventArgs e);

/// <summary>
/// The StartInterchange event is fired whenever a control segment is read that marks the start of an interchange.
/// </summary>
public delegate void OnStartInterchangeHandler(object sender, TradacomstranslatorStartInterchangeEventArgs e);

/// <summary>
/// The StartLoop event is fired when the starting of a loop is detected in a transaction set.
/// </summary>
public delegate void OnStartLoopHandler(object sender, TradacomstranslatorStartLoopEventArgs e);

/// <summary>
/// The StartTransaction event is fired whenever a control segment is read that marks the start of a transaction.
/// </summary>
public delegate void OnStartTransactionHandler(object sender, TradacomstranslatorStartTransactionEventArgs e);

/// <summary>
/// The Warning event is fired whenever a validation warning is encountered.
/// </summary>
public delegate void OnWarningHandler(object sender, TradacomstranslatorWarningEventArgs e);
 
#endregion

#region TradacomstranslatorAsync*Events

/// <summary>
/// The AddRenamingRuleCompleted event is fired when AddRenamingRuleAsync completes.
/// </summary>
public delegate void OnAddRenamingRuleCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The DisplaySchemaInfoCompleted event is fired when DisplaySchemaInfoAsync completes.
/// </summary>
public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The ExportXMLSchemaCompleted event is fired when ExportXMLSchemaAsync completes.
/// </summary>
public delegate void OnExportXMLSchemaCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The GenerateAckCompleted event is fired when GenerateAckAsync completes.
/// </summary>
public delegate void OnGenerateAckCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The LoadRenamingRulesCompleted event is fired when LoadRenamingRulesAsync completes.
/// </summary>
public delegate void OnLoadRenamingRulesCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The LoadSchemaCompleted event is fired when LoadSchemaAsync completes.
/// </summary>
public delegate void OnLoadSchemaCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The LoadSchemaStreamCompleted event is fired when LoadSchemaStreamAsync completes.
/// </summary>
public delegate void OnLoadSchemaStreamCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// Completion events for the async methods. They are raised on the thread-pool thread that ran the
/// work, not on the caller's thread or uiContext.
/// </summary>
public event OnAddRenamingRuleCompletedHandler AddRenamingRuleCompleted;
public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
public event OnExportXMLSchemaCompletedHandler ExportXMLSchemaCompleted;
public event OnGenerateAckCompletedHandler GenerateAckCompleted;
public event OnLoadRenamingRulesCompletedHandler LoadRenamingRulesCompleted;
public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;

/// <summary>
/// The SaveRenamingRulesCompleted event is fired when SaveRenamingRulesAsync completes.
/// </summary>
public delegate void OnSaveRenamingRulesCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The SetInputStreamCompleted event is fired when SetInputStreamAsync completes.
/// </summary>
public delegate void OnSetInputStreamCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// The SetOutputStreamCompleted event is fired when SetOutputStreamAsync completes.
/// </summary>
public delegate void OnSetOutputStreamCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// These follow the same rule: raised on the worker thread after asyncMethodName has been cleared.
/// </summary>
public event OnSaveRenamingRulesCompletedHandler SaveRenamingRulesCompleted;
public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;
/// <summary>
/// The TranslateCompleted event is fired when TranslateAsync completes.
/// </summary>
public delegate void OnTranslateCompletedHandler(object sender, TradacomstranslatorAsyncCompletedEventArgs e);

/// <summary>
/// Raised when TranslateAsync finishes, with or without an error. The error is carried only in the
/// event args' code and description.
/// </summary>
public event OnTranslateCompletedHandler TranslateCompleted;
#endregion
#region Fields
    /// <summary>
    /// The data to translate.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The data to translate.")]
    [System.ComponentModel.DefaultValue("")]
    public string InputData {
      // The raw input text held by the engine.
      get {
        try {
          return obj.GetInputText();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      // The engine decides how this interacts with InputFile and a set input stream. An engine
      // rejection comes back as the component exception.
      set {
        try {
          obj.SetInputText(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The file to translate.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The file to translate.")]
    [System.ComponentModel.DefaultValue("")]
    public string InputFile {
      get {
        try {
          return obj.GetInputFile();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetInputFile(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The format of the input data.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The format of the input data.")]
    [System.ComponentModel.DefaultValue(TradacomstranslatorInputFormats.tifTRADACOMS)]
    public TradacomstranslatorInputFormats InputFormat {
      get {
        try {
          // The engine's int is cast to the enum without a range check, so an unknown engine value
          // becomes an undefined enum member instead of an error.
          return (TradacomstranslatorInputFormats) obj.GetInputFormat();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          // The enum is passed as its underlying int. The engine does the validation, and a
          // rejected value surfaces as IPWorksEDITradacomstranslatorException.
          obj.SetInputFormat(((int)value));
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The translated data.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The translated data.")]
    [System.ComponentModel.DefaultValue("")]
    public string OutputData {
      // After a translation, this holds the result when no output file or stream was set.
      get {
        try {
          return obj.GetOutputData();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetOutputData(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The file to which the translated data will be written.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The file to which the translated data will be written.")]
    [System.ComponentModel.DefaultValue("")]
    public string OutputFile {
      get {
        try {
          return obj.GetOutputFile();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetOutputFile(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The format of the output data.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The format of the output data.")]
    [System.ComponentModel.DefaultValue(TradacomstranslatorOutputFormats.tofXML)]
    public TradacomstranslatorOutputFormats OutputFormat {
      get {
        try {
          // The engine's int is cast without a range check, the same as InputFormat.
          return (TradacomstranslatorOutputFormats) obj.GetOutputFormat();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetOutputFormat(((int)value));
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// Whether to overwrite the file.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("Whether to overwrite the file.")]
    [System.ComponentModel.DefaultValue(false)]
    public bool Overwrite {
      // Starts as false because the constructor sets it through the same engine setter.
      get {
        try {
          return obj.GetOverwriteFiles();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetOverwriteFiles(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The rule defining how EDI elements are renamed when translating to XML or JSON.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The rule defining how EDI elements are renamed when translating to XML or JSON.")]
    [System.ComponentModel.DefaultValue("")]
    public string RenamingRule {
      // The rule at RenamingRuleIndex. Reading or writing it depends on that index being valid in
      // the engine.
      get {
        try {
          return obj.GetCurrentRenamingRule();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetCurrentRenamingRule(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The number of renaming rules.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The number of renaming rules.")]
    [System.ComponentModel.DefaultValue(0)]
    public int RenamingRuleCount {
      // Read-only. It grows through AddRenamingRule and LoadRenamingRules.
      get {
        try {
          return obj.GetRenamingRuleCount();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The index of the current renaming rule.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The index of the current renaming rule.")]
    [System.ComponentModel.DefaultValue(-1)]
    public int RenamingRuleIndex {
      // Default -1 means no rule is selected. Set an index in the range 0 to RenamingRuleCount - 1
      // before using RenamingRule.
      get {
        try {
          return obj.GetRenamingRuleIndex();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetRenamingRuleIndex(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// The format of the schema file.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("The format of the schema file.")]
    [System.ComponentModel.DefaultValue(TradacomstranslatorSchemaFormats.schemaAutomatic)]
    public TradacomstranslatorSchemaFormats SchemaFormat {
      get {
        try {
          // Starts at 0 through the constructor, which matches the schemaAutomatic default
          // declared on the property.
          return (TradacomstranslatorSchemaFormats) obj.GetPosition();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetPosition(((int)value));
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// What to append after each segment delimiter.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("What to append after each segment delimiter.")]
    [System.ComponentModel.DefaultValue(TradacomstranslatorSuffixes.suffixCRLF)]
    public TradacomstranslatorSuffixes Suffix {
      get {
        try {
          // Defaults to CRLF. Only the separator written after each segment delimiter changes.
          return (TradacomstranslatorSuffixes) obj.GetVersion();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetVersion(((int)value));
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }

    /// <summary>
    /// Whether the output XML uses element names based on name defined in the schema.
    /// </summary>
    [System.ComponentModel.Category("TRADACOMSTranslator")]
    [System.ComponentModel.Description("Whether the output XML uses element names based on name defined in the schema.")]
    [System.ComponentModel.DefaultValue(false)]
    public bool UseSchemaName {
      get {
        try {
          // Starts as false through the constructor.
          return obj.GetUseSchemaId();
        }
        catch (EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
      set {
        try {
          obj.SetUseSchemaId(value);
        }
        catch(EngineException ex) {
          throw new IPWorksEDITradacomstranslatorException(ex);
        }
      }
    }
    #endregion
    #region Methods
/// <summary>
///Adds a renaming rule to the internal list of renaming rules.
/// </summary>
    public void AddRenamingRule(string rule) {
      
      // This is the lazy license check every method does first. It runs only when no key reached
      // the constructor, and rtk_pass is set afterwards whatever the result.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // The rule text goes to the engine as is, and the engine parses it. A parse failure
        // surfaces as the component exception.
        obj.AddRenamingRule(rule);
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of AddRenamingRule.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the AddRenamingRuleCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task AddRenamingRuleAsync(string rule) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      // Only one async operation may run at a time per instance. A second call throws before any
      // work is queued, and the first call's name is reported in the message.
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      // The name is set on the calling thread before Task.Run, so a back-to-back call on the same
      // thread is already blocked.
      this.asyncMethodName = "AddRenamingRuleAsync";
      // The lambda catches only EngineException. Any other exception fails the returned Task, but
      // the finally block still clears the name and raises the completed event.
      return Task.Run(() => {
      EngineException ex = null;
      try {
          obj.AddRenamingRule(rule);
      }
      catch(EngineException _ex) {
        // An engine failure is kept for the event args, not rethrown, so the returned Task
        // completes successfully even when the operation failed.
        ex = _ex;
      }
      finally {
        // The name is cleared before the completed event runs, so a handler may start the next
        // async call from inside the event.
        this.asyncMethodName = "";
        if (AddRenamingRuleCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          // On success, ErrorCode and Description keep their defaults. Only an engine failure
          // fills them in.
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          AddRenamingRuleCompleted(this, e);
        }
      }
      });
    }

    /// <summary>
    ///Returns the value of a configuration setting.
    ///NodeID, BuildInfo, MajorVersion and LicenseInfo are answered by the component itself; all other settings are passed on to the translator.
    /// </summary>
    public string Config(string configurationString) {
      // These four keys are answered before the license check, so they work even on an unlicensed
      // instance. NodeID is computed, and BuildInfo and MajorVersion are constants.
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
        // Reports license state using the key held in rtk, which may be null when no key was given
        // or derived.
        return LicenseManager.GetLicenseInfo(68, typeof(Tradacomstranslator), this.rtk, "");
      }
       // Every other setting requires the license check and is then resolved by the engine.
       if (!rtk_pass) {
         DoLicenseCheck();
         rtk_pass = true;
       }

      try {
        return obj.Config(configurationString);
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

/// <summary>
///Returns information about the loaded schema.
/// </summary>
    public string DisplaySchemaInfo() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.GetPrintedSchemas();
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of DisplaySchemaInfo.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the DisplaySchemaInfoCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task<string> DisplaySchemaInfoAsync() {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "DisplaySchemaInfoAsync";
      return Task.Run(() => {
      EngineException ex = null;
      // Stays null when the engine fails, so awaiting the Task yields null, not an exception. The
      // failure shows only in the completed event.
      string s = null;
      try {
          s = obj.GetPrintedSchemas();
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (DisplaySchemaInfoCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          DisplaySchemaInfoCompleted(this, e);
        }
      }
      // Runs after the finally block, so the completed event has already fired when the Task's
      // result becomes available.
      return s;
      });
    }

/// <summary>
///Exports the current schema as an XML schema (XSD) file.
/// </summary>
    public void ExportXMLSchema(string schemaFile) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // The engine writes the XSD for the currently loaded schema to the given path.
        obj.GenerateSchema(schemaFile);
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of ExportXMLSchema.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the ExportXMLSchemaCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task ExportXMLSchemaAsync(string schemaFile) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "ExportXMLSchemaAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          obj.GenerateSchema(schemaFile);
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (ExportXMLSchemaCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          ExportXMLSchemaCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Generates an acknowledgement based on the last incoming interchange and returns it.
/// </summary>
    public string GenerateAck() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Built from the last interchange the engine processed, so it should follow a Translate
        // call.
        return obj.GetUnsupportedFeature();
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of GenerateAck.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the GenerateAckCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task<string> GenerateAckAsync() {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "GenerateAckAsync";
      return Task.Run(() => {
      EngineException ex = null;
      // Null on failure, as in DisplaySchemaInfoAsync. Check the completed event's ErrorCode to
      // tell a failure from an empty acknowledgement.
      string s = null;
      try {
          s = obj.GetUnsupportedFeature();
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (GenerateAckCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          GenerateAckCompleted(this, e);
        }
      }
      // The completed event has already fired when this value is returned.
      return s;
      });
    }

/// <summary>
///Loads a collection of renaming rules from a file.
/// </summary>
    public void LoadRenamingRules(string ruleFile) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.LoadRenamingRules(ruleFile);
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of LoadRenamingRules.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the LoadRenamingRulesCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task LoadRenamingRulesAsync(string ruleFile) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "LoadRenamingRulesAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          obj.LoadRenamingRules(ruleFile);
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (LoadRenamingRulesCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          LoadRenamingRulesCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Loads a schema from a file. Schemas are used to validate and parse the data.
/// </summary>
    public void LoadSchema(string fileName) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Schemas are kept by the engine and picked per transaction. If none matches,
        // ResolveSchema fires during translation.
        obj.ApplyOptions(fileName);
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of LoadSchema.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the LoadSchemaCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task LoadSchemaAsync(string fileName) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "LoadSchemaAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          obj.ApplyOptions(fileName);
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (LoadSchemaCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          LoadSchemaCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Loads a schema from a stream. Schemas are used to validate and parse the data.
/// </summary>
    public void LoadSchemaStream(System.IO.Stream schemaStream) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // The stream is wrapped for the engine. Read timing and ownership of the stream are
        // decided by the engine, not here.
        obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of LoadSchemaStream.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the LoadSchemaStreamCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task LoadSchemaStreamAsync(System.IO.Stream schemaStream) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "LoadSchemaStreamAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          // The stream is wrapped on the worker thread, so the caller must not touch it until the
          // completed event fires.
          obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (LoadSchemaStreamCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          LoadSchemaStreamCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Resets the translator to its initial state.
/// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Returns the engine to its starting state. The license flag, the async guard and event
        // subscriptions live on this class and are untouched.
        obj.ResetAll();
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

/// <summary>
///Saves the current collection of renaming rules to a file.
/// </summary>
    public void SaveRenamingRules(string ruleFile) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        obj.SaveRenamingRules(ruleFile);
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of SaveRenamingRules.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the SaveRenamingRulesCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task SaveRenamingRulesAsync(string ruleFile) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "SaveRenamingRulesAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          obj.SaveRenamingRules(ruleFile);
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (SaveRenamingRulesCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          SaveRenamingRulesCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Sets the component to read the data to translate from a Stream.
/// </summary>
    public void SetInputStream(System.IO.Stream inputStream) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Only the wrapper is handed to the engine here. The stream is read later, when Translate
        // runs.
        obj.SetInputStream(StreamHelper.Wrap(inputStream));
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of SetInputStream.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the SetInputStreamCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task SetInputStreamAsync(System.IO.Stream inputStream) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "SetInputStreamAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          // Keep the stream open and unused by other code until translation has finished, since
          // the engine reads it later.
          obj.SetInputStream(StreamHelper.Wrap(inputStream));
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (SetInputStreamCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          SetInputStreamCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Sets the component to write translated data to a Stream.
/// </summary>
    public void SetOutputStream(System.IO.Stream outputStream) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Translated output goes to this stream when Translate runs. The caller must keep it open
        // until then.
        obj.SetOutputStream(StreamHelper.Wrap(outputStream));
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of SetOutputStream.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the SetOutputStreamCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task SetOutputStreamAsync(System.IO.Stream outputStream) {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "SetOutputStreamAsync";
      return Task.Run(() => {
      EngineException ex = null;
      try {
          // The wrapper is created on the worker thread, so the stream must not be disposed before
          // the completed event fires.
          obj.SetOutputStream(StreamHelper.Wrap(outputStream));
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (SetOutputStreamCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          SetOutputStreamCompleted(this, e);
        }
      }
      });
    }

/// <summary>
///Translates the input data and writes the result to the configured output.
/// </summary>
    public void Translate() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        // Runs the whole translation on the calling thread. The interchange, group, transaction,
        // loop, segment and warning events all fire synchronously during this call.
        obj.Translate();
      }
      catch(EngineException ex) {
        throw new IPWorksEDITradacomstranslatorException(ex);
      }
    }

///Asynchronous version of Translate.  
///<para> This version of the method will return immediately, but the work
///will not be complete until the TranslateCompleted event
///has fired.  Note that if an exception occurred it will be passed back in
///the ErrorCode and Description fields.</para>
///  
    public System.Threading.Tasks.Task TranslateAsync() {
      
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      if (this.asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
      }
      this.asyncMethodName = "TranslateAsync";
      // The translation runs on a thread-pool thread, so every parsing event and
      // TranslateCompleted are raised on that thread, not on the caller's.
      return Task.Run(() => {
      EngineException ex = null;
      try {
          obj.Translate();
      }
      catch(EngineException _ex) {
        ex = _ex;
      }
      finally {
        this.asyncMethodName = "";
        if (TranslateCompleted != null) {
          TradacomstranslatorAsyncCompletedEventArgs e = new TradacomstranslatorAsyncCompletedEventArgs();
          if (ex != null) {
            e._ErrorCode = ex.GetCode();
            e._Description = ex.GetDescription();
          }
          TranslateCompleted(this, e);
        }
      }
      });
    }

 
    #endregion
#endregion

}
}
