/*
 * Wraps a reader engine as a designer component that parses VDA-format EDI input and exposes the
 * engine's state, settings and results through properties, events and methods. The engine is built
 * in the constructor with this instance and a private lock object, and nearly every property and
 * method forwards to it, turning engine exceptions into IPWorksEDIVdareaderException. Parse-time
 * notifications come in through the public Fire methods, which copy their arguments into
 * event-args objects, call any attached handler, and hand a handler's exception back to the
 * engine. Each public method runs the license check once before its first engine call. The Async
 * variants run the same engine call on a thread-pool task, and a shared name field lets only one
 * of them run at a time.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	/// Implements IEdiParserEvents and passes itself to the engine as the first constructor
	/// argument, so this instance is the object holding the Fire methods below.
	/// </summary>
	public class Vdareader : System.ComponentModel.Component, Ibe200.Database.IReaderComponent, Ibe200.Database.IEdiParserEvents {
				/// <summary>
				/// Engine that holds all parser state; each property below reads or writes it, and
				/// Dispose releases it.
				/// </summary>
				private Ibe200.Database.ReaderEngine obj;
		/// <summary>
		/// Lock object created per instance and given to the engine; the SyncRoot property reads
		/// and replaces the engine's sync root instead of this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key, stored only when a non-empty value arrives or when RuntimeLicense
		/// fetches one; it is passed to the license manager calls.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true once the license check has run, so each public method runs DoLicenseCheck
		/// only on the first call; properties never consult it.
		/// </summary>
		private bool rtk_pass;
		private object uiContext;
		private static bool IsAndroid; 
		private static System.Reflection.Assembly UIAssembly; 
		/// <summary>
		/// Chains with an empty key, so no license check runs here and the first method call
		/// performs it instead.
		/// </summary>
		public Vdareader() : this(""){ }
		/// <summary>
		/// The chained constructor runs first, so the engine already exists when the context object
		/// is stored.
		/// </summary>
		public Vdareader(object context) : this(""){
			uiContext = context;
		}
		
/// <summary>
/// Name of the Async method now running, or empty when none is; every Async method checks it and
/// throws if it is non-empty, and the task clears it in its finally block.
/// </summary>
string asyncMethodName = ""; 
/// <summary>
/// Builds the engine and, if a non-empty key is given, runs the license check at once instead of on
/// the first method call.
/// </summary>
public Vdareader(string rtk) {
  try {
    syncObj = new object();
    // The engine gets this component as its event target and the private lock object as its sync
    // root.
    obj = new Ibe200.Database.ReaderEngine(this, syncObj);
    // These four calls use the same engine setters as BuildDOM, InputData, SchemaFormat and XPath,
    // setting them to 0, "", 0 and "" at start.
    obj.SetMode2(0);
    obj.SetExtraData("");
    obj.SetPosition(0);
    obj.ValidatePath("");
  }
  catch (Ibe200.Database.EngineException) {
  }
	
	// A null or empty key leaves rtk null and rtk_pass false, so the check is deferred until a
	// method is first called.
	if ((rtk != null) && (rtk.Length > 0)) {
		this.rtk = rtk;
		DoLicenseCheck();
		rtk_pass = true;
	}
}

		static Vdareader() {
		}
    
    /// <summary>
    /// Releases the engine; after this, any property or method that reaches obj goes to a disposed
    /// engine.
    /// </summary>
    private void MyDispose() {
      obj.Dispose();
					}

    /// <summary>
    /// Runs on both the Dispose() and finalizer paths without testing disposing; the finally block
    /// makes sure the base Component cleanup runs even if releasing the engine throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
			} finally {
        base.Dispose(disposing);
			}
		}
    /// <summary>
    /// Asks the license manager to validate the stored key for this type; a LicenseException is
    /// caught, its message and a fixed title are passed to ShowTrialDialog, and the pass flag is
    /// set, so the exception never reaches the caller.
    /// </summary>
    private void DoLicenseCheck() {
      try {
        Ibe200.Database.LicenseManager.CheckLicense(69, typeof(Vdareader), rtk);
			}
      catch (Ibe200.Database.LicenseException e) {
				string t = "IPWorks EDI 2020 (Vdareader)";
				string m = e.Message;
				ShowTrialDialog(m,t);
        rtk_pass = true;
			}
				}
    private void ShowTrialDialog(string error, string title) {
				}
				/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
				// Returns the stored key when it is non-empty; otherwise it asks the license
				// manager and caches the answer in rtk.
				get {
				if (((rtk != null) && (rtk.Length > 0))) {
					return rtk;
				}
				try {
					int x1 = 0;
          
					// The integer passed by reference is discarded after the call; any exception
					// from the lookup is swallowed and leaves rtk unchanged.
					rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(69, typeof(Vdareader), ref x1);
				} catch (Exception) {}
				// If the lookup produced null, the getter returns an empty string, so callers
				// never get null from this property.
				if (rtk != null) {
					return rtk;
				}
				return "";
			}
			// Null or empty values leave the key unchanged; any other value replaces it.
			set {
				if (((value != null) && (value.Length > 0))) {
					this.rtk = value;
				}
				// The single dash is first stored by the branch above and then cleared to null
				// here, so assigning "-" is the way to drop a stored key; the next get then
				// queries the license manager again.
				if ((value == "-")) {
					this.rtk = null;
				}
			}
		}
		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Returns a fixed product and build string; the setter ignores its value so designer
			// serialization of the attribute default does nothing.
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}
			set {
			}
		}
		
		///    Fires whenever a control segment is read that marks the end of an interchange.
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event  OnEndFunctionalGroupHandler OnEndFunctionalGroup;
		public delegate void  OnEndFunctionalGroupHandler(object sender, VdareaderEndFunctionalGroupEventArgs e);
				
		
		/// <summary>
		/// Each Fire method has the same shape: it builds an args object only if a handler is
		/// attached, stamps it with the engine's current charset, and calls the handler inside a
		/// try block.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
		// Reading the event field and invoking it are separate steps, so a handler removed between
		// them on another thread can still leave a null delegate at the call.
		if (OnEndFunctionalGroup != null) {
			VdareaderEndFunctionalGroupEventArgs e = new VdareaderEndFunctionalGroupEventArgs();
			
			// The charset is copied from the engine at fire time so the args object can work with
			// the string values it carries.
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Count = count;
			e._FullSegment = fullSegment;
			// Handler exceptions do not escape to the engine's caller; they are caught and turned
			// into an engine error below.
			try {
				OnEndFunctionalGroup(this, e);
            
			} catch (Exception ex_) {
				// Wraps the handler's exception with code -1 and a message naming the event,
				// reports it through the Error event, and then records it on the engine with
				// SetEventError.
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a control segment is read that marks the end of an interchange.
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event  OnEndInterchangeHandler OnEndInterchange;
		public delegate void  OnEndInterchangeHandler(object sender, VdareaderEndInterchangeEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
		// Same pattern as EndFunctionalGroup, without a count argument.
		if (OnEndInterchange != null) {
			VdareaderEndInterchangeEventArgs e = new VdareaderEndInterchangeEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;
			try {
				OnEndInterchange(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the EndInterchange event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires when the end of a loop is detected in a transaction set.
		[Description("Fires when the end of a loop is detected in a transaction set.")]
		public event  OnEndLoopHandler OnEndLoop;
		public delegate void  OnEndLoopHandler(object sender, VdareaderEndLoopEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndLoop() {
		// The EndLoop args carry no loop data, only the charset.
		if (OnEndLoop != null) {
			VdareaderEndLoopEventArgs e = new VdareaderEndLoopEventArgs();
			
			e.Charset = obj.GetCharset();
			try {
				OnEndLoop(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the EndLoop event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a control segment is read that marks the end of a transaction.
		[Description("Fires whenever a control segment is read that marks the end of a transaction.")]
		public event  OnEndTransactionHandler OnEndTransaction;
		public delegate void  OnEndTransactionHandler(object sender, VdareaderEndTransactionEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
		// Carries the control number and count from the transaction trailer together with the raw
		// segment text.
		if (OnEndTransaction != null) {
			VdareaderEndTransactionEventArgs e = new VdareaderEndTransactionEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Count = count;
			e._FullSegment = fullSegment;
			try {
				OnEndTransaction(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the EndTransaction event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Information about errors during data delivery.
		[Description("Information about errors during data delivery.")]
		public event  OnErrorHandler OnError;
		public delegate void  OnErrorHandler(object sender, VdareaderErrorEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
		// Raises the Error event with the engine's code and description.
		if (OnError != null) {
			VdareaderErrorEventArgs e = new VdareaderErrorEventArgs();
			
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
            
			} catch (Exception ex_) {
				// Unlike the other Fire methods, this one does not call ReportEventError, so an
				// Error handler that throws is not called again for its own failure; the wrapped
				// exception only goes to SetEventError.
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the Error event handler: " + ex_.Message);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a new transaction set is encountered and no schema is found for it.
		[Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
		public event  OnResolveSchemaHandler OnResolveSchema;
		public delegate void  OnResolveSchemaHandler(object sender, VdareaderResolveSchemaEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResolveSchema(string transactionCode, string standardVersion) {
		// Passes the transaction code and standard version that the engine could not match to a
		// loaded schema.
		if (OnResolveSchema != null) {
			VdareaderResolveSchemaEventArgs e = new VdareaderResolveSchemaEventArgs();
			
			e.Charset = obj.GetCharset();
			e._TransactionCode = transactionCode;
			e._StandardVersion = standardVersion;
			try {
				OnResolveSchema(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the ResolveSchema event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a data segment in a transaction set is read.
		[Description("Fires whenever a data segment in a transaction set is read.")]
		public event  OnSegmentHandler OnSegment;
		public delegate void  OnSegmentHandler(object sender, VdareaderSegmentEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSegment(string tag, string name, string loopName, string fullSegment) {
		// Fired per data segment; the loop name lets a handler see which loop the segment belongs
		// to.
		if (OnSegment != null) {
			VdareaderSegmentEventArgs e = new VdareaderSegmentEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._Name = name;
			e._LoopName = loopName;
			e._FullSegment = fullSegment;
			try {
				OnSegment(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the Segment event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a control segment is read that marks the start of a functional group.
		[Description("Fires whenever a control segment is read that marks the start of a functional group.")]
		public event  OnStartFunctionalGroupHandler OnStartFunctionalGroup;
		public delegate void  OnStartFunctionalGroupHandler(object sender, VdareaderStartFunctionalGroupEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
		if (OnStartFunctionalGroup != null) {
			VdareaderStartFunctionalGroupEventArgs e = new VdareaderStartFunctionalGroupEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;
			try {
				OnStartFunctionalGroup(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a control segment is read that marks the start of an interchange.
		[Description("Fires whenever a control segment is read that marks the start of an interchange.")]
		public event  OnStartInterchangeHandler OnStartInterchange;
		public delegate void  OnStartInterchangeHandler(object sender, VdareaderStartInterchangeEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
		// Same pattern as StartFunctionalGroup, for the interchange header segment.
		if (OnStartInterchange != null) {
			VdareaderStartInterchangeEventArgs e = new VdareaderStartInterchangeEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;
			try {
				OnStartInterchange(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the StartInterchange event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires when the starting of a loop is detected in a transaction set.
		[Description("Fires when the starting of a loop is detected in a transaction set.")]
		public event  OnStartLoopHandler OnStartLoop;
		public delegate void  OnStartLoopHandler(object sender, VdareaderStartLoopEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartLoop(string name) {
		// Only the loop name is passed; the matching EndLoop event carries no name, so a handler
		// that needs to pair them has to track names itself.
		if (OnStartLoop != null) {
			VdareaderStartLoopEventArgs e = new VdareaderStartLoopEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Name = name;
			try {
				OnStartLoop(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the StartLoop event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a control segment is read that marks the start of a transaction.
		[Description("Fires whenever a control segment is read that marks the start of a transaction.")]
		public event  OnStartTransactionHandler OnStartTransaction;
		public delegate void  OnStartTransactionHandler(object sender, VdareaderStartTransactionEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
		// Also passes the transaction code read from the header.
		if (OnStartTransaction != null) {
			VdareaderStartTransactionEventArgs e = new VdareaderStartTransactionEventArgs();
			
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Code = code;
			e._FullSegment = fullSegment;
			try {
				OnStartTransaction(this, e);
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the StartTransaction event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		
		///    Fires whenever a validation warning is encountered.
		[Description("Fires whenever a validation warning is encountered.")]
		public event  OnWarningHandler OnWarning;
		public delegate void  OnWarningHandler(object sender, VdareaderWarningEventArgs e);
				
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
		// Copies all eight validation details into the args object; the segment and element
		// positions arrive as integers, the error codes as strings.
		if (OnWarning != null) {
			VdareaderWarningEventArgs e = new VdareaderWarningEventArgs();
			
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
            
			} catch (Exception ex_) {
				Ibe200.Database.EngineException ibi_ex = new Ibe200.Database.EngineException(ex_, -1, "An unhandled error occurred in the Warning event handler: " + ex_.Message);
				ReportEventError(ibi_ex);
				obj.SetEventError(ibi_ex);
			}
		}
		}
		/// <summary>
		/// Turns a wrapped handler exception into an Error event, taking the code and description
		/// from the exception; this args object gets no charset.
		/// </summary>
		private void ReportEventError(Ibe200.Database.EngineException ce) {
			// The handler call is not inside a try block, so if the Error handler throws here, the
			// exception leaves the Fire method's catch block before SetEventError runs.
			if (OnError != null) {
				VdareaderErrorEventArgs e = new VdareaderErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}
		
		///    Gets or sets an object that can be used to synchronize access to this component.
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot{
			// Both accessors go straight to the engine; replacing the root affects whatever
			// locking the engine does with it.
			get {
				return obj.GetSyncRoot();
			}
			set {
				obj.SetSyncRoot(value);
			}
		}
/// <summary>
/// Each Async method raises its own Completed event, and all of them use
/// VdareaderAsyncCompletedEventArgs; the error code and description are filled only when the engine
/// threw.
/// </summary>
public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;

public delegate void OnCompileSchemaCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;

public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;

public delegate void OnDisplayXMLInfoCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnFlushCompletedHandler FlushCompleted;

public delegate void OnFlushCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnGenerateAckCompletedHandler GenerateAckCompleted;

public delegate void OnGenerateAckCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnHasXPathCompletedHandler HasXPathCompleted;

public delegate void OnHasXPathCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;

public delegate void OnLoadSchemaCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;

public delegate void OnLoadSchemaStreamCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnParseCompletedHandler ParseCompleted;

public delegate void OnParseCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;

public delegate void OnSetInputStreamCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);


public event OnTryXPathCompletedHandler TryXPathCompleted;

public delegate void OnTryXPathCompletedHandler(object sender, VdareaderAsyncCompletedEventArgs e);
		/// <summary>
		/// Stored in the engine as an integer mode, so getter and setter cast between that integer
		/// and the enum.
		/// </summary>
		[DefaultValue(VdareaderBuildDOMs.bdEntireDocument)]
		[Category("VDAReader")]
		[Description("When True, an internal object model of the EDI document is created.")]
		public VdareaderBuildDOMs BuildDOM {
			get {
				try {
					// Any integer the engine holds is cast without a range check, so a value
					// outside the enum's members comes back as an unnamed enum value.
					return (VdareaderBuildDOMs) obj.GetMode2();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
			set {
				try {
					obj.SetMode2((int) value);
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("The version of the EDI specification.")]
		public string EDIStandardVersion {
			get {
				try {
					// Read-only; the version string comes from the engine.
					return obj.GetStrategyName();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("Extra data that has not been parsed by the component.")]
		public string ExtraData {
			get {
				try {
					// Read-only; returns the engine's pending segment text.
					return obj.GetPendingSegmentText();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("The data to parse.")]
		public string InputData {
			get {
				try {
					// Reads and writes the engine's extra-data slot, which the constructor sets to
					// an empty string.
					return obj.GetExtraData();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
			set {
				try {
					obj.SetExtraData(value);
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("The file to parse.")]
		public string InputFile {
			get {
				try {
					return obj.GetInputFilePath();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
			set {
				try {
					// Sets the file path that Parse reads from.
					obj.SetInputFilePath(value);
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue(0L)]
		[Category("VDAReader")]
		[Description("Current offset of the document being parsed.")]
		public long Offset {
			get {
				try {
					// The offset is the engine's count of characters read so far.
					return obj.GetCharactersRead();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue(VdareaderSchemaFormats.schemaAutomatic)]
		[Category("VDAReader")]
		[Description("The format of the schema file.")]
		public VdareaderSchemaFormats SchemaFormat {
			get {
				try {
					// Held in the engine as an integer position, so values are cast to and from
					// the schema-format enum.
					return (VdareaderSchemaFormats) obj.GetPosition();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
			set {
				try {
					obj.SetPosition((int) value);
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue(0)]
		[Category("VDAReader")]
		[Description("Number of child elements of the current segment.")]
		public int XChildren {
			get {
				try {
					// This and the following X properties describe whichever node the engine has
					// selected, as set by the XPath property.
					return obj.GetSelectedNodeChildCount();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[Category("VDAReader")]
		[Description("Collection of elements in the current EDI segment.")]
		public EDIElementList XElements {
			get {
				try {
					// Builds a new EDIElementList around the engine's segment collection on every
					// get, so two reads give two different list objects.
					return new EDIElementList(obj.GetSegmentCollection(), true);
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("Provides a way to point to a specific segment in the document.")]
		public string XPath {
			get {
				try {
					// The getter returns the engine's current path, while the setter passes the
					// new value to ValidatePath, so an invalid path raises an
					// IPWorksEDIVdareaderException from the setter.
					return obj.GetCurrentPath();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
			set {
				try {
					obj.ValidatePath(value);
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("The name of the current segment.")]
		public string XSegment {
			get {
				try {
					return obj.GetSelectedNodeName();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue(0)]
		[Category("VDAReader")]
		[Description("The number of the current segment.")]
		public int XSegmentNumber {
			get {
				try {
					return obj.GetSelectedSegmentIndex();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue(VdareaderXSegmentTypes.stNone)]
		[Category("VDAReader")]
		[Description("Indicates the current segment type.")]
		public VdareaderXSegmentTypes XSegmentType {
			get {
				try {
					return (VdareaderXSegmentTypes) obj.GetSelectedNodeType();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("The tag of the current segment.")]
		public string XTag {
			get {
				try {
					return obj.GetSelectedNodeTag();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		[DefaultValue("")]
		[Category("VDAReader")]
		[Description("The transaction code of the current segment.")]
		public string XTransactionCode {
			get {
				try {
					// Returns the engine's text for the selected node.
					return obj.GetSelectedNodeText();
				} catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
				}
			}
		}
		
		/// <summary>
		///This method takes the name of a text schema file and the name of the binary schema file that you want to create from it.
		/// </summary>
		public void CompileSchema(string xsdSchema, string binSchema) {
      // First call runs the license check and sets the flag, so later calls on this instance skip
      // it; the same three lines open every public method.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Passes the text-schema path and the binary-schema path through unchanged.
				obj.BuildLoopReference(xsdSchema,binSchema);
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
		public System.Threading.Tasks.Task CompileSchemaAsync(string xsdSchema,string binSchema) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
      // The name check runs on the caller's thread before the task starts, so a second Async call
      // made before the first task's finally block has run throws InvalidOperationException; the
      // synchronous methods do not check the name.
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
      asyncMethodName = "CompileSchemaAsync"; 
      // The lambda captures the method's arguments, so the engine call uses the values passed in
      // at the time of this call.
      return System.Threading.Tasks.Task.Run(() => { 
        Ibe200.Database.EngineException ibi_ex = null;
				try {
					obj.BuildLoopReference(xsdSchema,binSchema);
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			// Returning from the catch still runs the finally block, so the name is cleared and
  			// the Completed event fires; the returned Task completes without a fault because the
  			// exception was caught.
  			return;         
			} finally {
				// Cleared before the Completed event is raised, so a Completed handler can start
				// another Async call; an exception other than EngineException also passes through
				// here, leaving the error fields empty and faulting the Task.
				asyncMethodName = ""; 
        if (CompileSchemaCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					CompileSchemaCompleted(this, e); 
				}
			}
      });
		}
		/// Sets or retrieves configuration settings.
		public string Config(string configurationString) {
  		// Matching is exact and case-sensitive; NodeID, BuildInfo, MajorVersion and LicenseInfo
  		// are answered before the license check and without the engine.
  		if (configurationString == "NodeID") {
         return Ibe200.Database.NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
  		// Passes the stored key, which is null if none was set or fetched.
  		if (configurationString == "LicenseInfo") {
				return Ibe200.Database.LicenseManager.GetLicenseInfo(69, typeof(Vdareader), rtk, "");
			}
  	  if (!rtk_pass) {
  	    DoLicenseCheck();
  	    rtk_pass = true;
  		}
			try {
				// Any other string goes to the engine, and an EngineException from it is wrapped.
				return obj.Config(configurationString);
			}
   		catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		/// <summary>
		///This method displays the schema information.
		/// </summary>
		public string DisplaySchemaInfo() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Returns the engine's printed form of the loaded schemas.
				return obj.GetPrintedSchemas();
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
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
        Ibe200.Database.EngineException ibi_ex = null;
        // Starts as null, so if the engine throws, the task finishes successfully with null and
        // the error is reported only through DisplaySchemaInfoCompleted.
        string ret_val = null;
				try {
					ret_val = obj.GetPrintedSchemas();
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			} finally {
				asyncMethodName = ""; 
        if (DisplaySchemaInfoCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					DisplaySchemaInfoCompleted(this, e); 
				}
			}
  		// Runs after the finally block, so the Completed event has already fired by the time the
  		// task's result is set.
  		return ret_val; 
      });
		}
		/// <summary>
		///This method displays the schema information in XML.
		/// </summary>
		public string DisplayXMLInfo() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Returns the engine's document XML.
				return obj.GetDocumentXml();
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
		public System.Threading.Tasks.Task<string> DisplayXMLInfoAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
      asyncMethodName = "DisplayXMLInfoAsync"; 
      return System.Threading.Tasks.Task.Run(() => { 
        Ibe200.Database.EngineException ibi_ex = null;
        string ret_val = null;
				try {
					ret_val = obj.GetDocumentXml();
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			} finally {
				asyncMethodName = ""; 
        if (DisplayXMLInfoCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					DisplayXMLInfoCompleted(this, e); 
				}
			}
  		// Null here means the engine threw; the code and description are in the
  		// DisplayXMLInfoCompleted args.
  		return ret_val; 
      });
		}
		/// <summary>
		///This method is free up all internal structures.
		/// </summary>
		public void Flush() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Flush forwards to the engine's CheckDocumentComplete.
				obj.CheckDocumentComplete();
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
		public System.Threading.Tasks.Task FlushAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
      asyncMethodName = "FlushAsync"; 
      return System.Threading.Tasks.Task.Run(() => { 
        Ibe200.Database.EngineException ibi_ex = null;
				try {
					obj.CheckDocumentComplete();
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			// As in the other void Async methods, the error goes only to FlushCompleted and the
  			// Task still completes normally.
  			return;         
			} finally {
				asyncMethodName = ""; 
        if (FlushCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					FlushCompleted(this, e); 
				}
			}
      });
		}
		/// <summary>
		///This method generates an acknowledgment for the interchange that has been parsed.
		/// </summary>
		public string GenerateAck() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Returns the string from the engine's ThrowNotImplemented call, wrapping any
				// EngineException.
				return obj.ThrowNotImplemented();
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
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
        Ibe200.Database.EngineException ibi_ex = null;
        string ret_val = null;
				try {
					ret_val = obj.ThrowNotImplemented();
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			} finally {
				asyncMethodName = ""; 
        if (GenerateAckCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					GenerateAckCompleted(this, e); 
				}
			}
  		// Null when the engine threw.
  		return ret_val; 
      });
		}
		/// <summary>
		///This method returns true if there is at least one element that can be found at a specified xpath path. 
		/// </summary>
		public bool HasXPath(string XPath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Returns the engine's PathExists result for the given path.
				return obj.PathExists(XPath);
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
		public System.Threading.Tasks.Task<bool> HasXPathAsync(string XPath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
      asyncMethodName = "HasXPathAsync"; 
      return System.Threading.Tasks.Task.Run(() => { 
        Ibe200.Database.EngineException ibi_ex = null;
        // Defaults to false, so a failed lookup and a path that does not exist both yield false
        // from the task; only HasXPathCompleted tells them apart.
        bool ret_val = false;
				try {
					ret_val = obj.PathExists(XPath);
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			} finally {
				asyncMethodName = ""; 
        if (HasXPathCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					HasXPathCompleted(this, e); 
				}
			}
  		return ret_val; 
      });
		}
		/// <summary>
		///This method is used to load a text schema file.
		/// </summary>
		public void LoadSchema(string fileName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// The file name goes to the engine's ApplyOptions.
				obj.ApplyOptions(fileName);
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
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
        Ibe200.Database.EngineException ibi_ex = null;
				try {
					obj.ApplyOptions(fileName);
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			// The schema error surfaces only in LoadSchemaCompleted; the returned Task is not
  			// faulted.
  			return;         
			} finally {
				asyncMethodName = ""; 
        if (LoadSchemaCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					LoadSchemaCompleted(this, e); 
				}
			}
      });
		}
		/// <summary>
		///This method is used to load a text schema file that is provided through a .NET stream.
		/// </summary>
		public void LoadSchemaStream(System.IO.Stream schemaStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// The .NET stream is wrapped by Core.StreamHelper before being handed to the
				// engine.
				obj.ApplyOptionsFromStream(Core.StreamHelper.Wrap(schemaStream));
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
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
        Ibe200.Database.EngineException ibi_ex = null;
				try {
					// The wrap happens on the worker thread, when the task runs.
					obj.ApplyOptionsFromStream(Core.StreamHelper.Wrap(schemaStream));
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			return;         
			} finally {
				asyncMethodName = ""; 
        if (LoadSchemaStreamCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					LoadSchemaStreamCompleted(this, e); 
				}
			}
      });
		}
		/// <summary>
		///This method starts the parsing of the document specified by SetInputStream() or the InputFile configuration setting(s). It can be used to fully parse documents, or part of documents (if an application is transcribing the EDI document into XML for example).
		/// </summary>
		public void Parse() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Parse reads from the input set through InputFile, InputData or SetInputStream,
				// and fires the events above on the calling thread while the engine call is in
				// progress.
				obj.Parse();
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
		public System.Threading.Tasks.Task ParseAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
      asyncMethodName = "ParseAsync"; 
      // The events fired during parsing run on the thread-pool thread that runs this task, not on
      // the caller's thread.
      return System.Threading.Tasks.Task.Run(() => { 
        Ibe200.Database.EngineException ibi_ex = null;
				try {
					obj.Parse();
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			// A parse failure leaves the Task completed successfully; callers that await it must
  			// check ParseCompleted to learn of the error.
  			return;         
			} finally {
				asyncMethodName = ""; 
        if (ParseCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					ParseCompleted(this, e); 
				}
			}
      });
		}
		/// <summary>
		///This method resets all properties to their default values.
		/// </summary>
		public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Reset has no Async variant and does not check for a running Async call.
				obj.Reset();
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		/// <summary>
		///This method takes as a parameter an input stream for parsing.
		/// </summary>
		public void SetInputStream(System.IO.Stream inputStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// The stream is wrapped and given to the engine as its input source for the next
				// Parse.
				obj.SetInputSource(Core.StreamHelper.Wrap(inputStream));
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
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
        Ibe200.Database.EngineException ibi_ex = null;
				try {
					// The wrap and the engine call run on the worker thread, after this method has
					// returned.
					obj.SetInputSource(Core.StreamHelper.Wrap(inputStream));
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			return;         
			} finally {
				asyncMethodName = ""; 
        if (SetInputStreamCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					SetInputStreamCompleted(this, e); 
				}
			}
      });
		}
		/// <summary>
		///This method expects a valid xpath path and returns wether the path can/will match at least one element in the current document. 
		/// </summary>
		public bool TryXPath(string xpath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
			try {
				// Returns the engine's CanNavigateTo result, a check of whether the path can be
				// reached.
				return obj.CanNavigateTo(xpath);
			} catch (Ibe200.Database.EngineException e) {
					throw new IPWorksEDIVdareaderException(e);
			}
		}
		
		public System.Threading.Tasks.Task<bool> TryXPathAsync(string xpath) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
			}
      if (asyncMethodName.Length > 0) {
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
      asyncMethodName = "TryXPathAsync"; 
      return System.Threading.Tasks.Task.Run(() => { 
        Ibe200.Database.EngineException ibi_ex = null;
        // Defaults to false, so an engine error also makes the task return false.
        bool ret_val = false;
				try {
					ret_val = obj.CanNavigateTo(xpath);
				} catch (Ibe200.Database.EngineException e) {
					ibi_ex = e;
  			} finally {
				asyncMethodName = ""; 
        if (TryXPathCompleted != null) {
          var e = new VdareaderAsyncCompletedEventArgs();
          if (ibi_ex != null) {
						e._ErrorCode = ibi_ex.GetCode(); 
						e._Description = ibi_ex.GetDescription(); 
          } 
					TryXPathCompleted(this, e); 
				}
			}
  		// Returned after TryXPathCompleted has fired and the name field has been cleared.
  		return ret_val; 
      });
		}
}
}
