using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Ibe200.Database;
using Core;
using System.Threading.Tasks;
namespace nsoftware.IPWorksEDI {
///<summary>
///    The X12translator component provides methods to parse, read, and translate ASC X12 data.
///</summary>
///<remarks>
///<h3>Translating to and from X12</h3> To convert an X12 file to XML/JSON, set InputFormat to "X12", OutputFormat to "XML" or "JSON", InputFile to the source X12 file, and OutputFile to the destination XML/JSON file. Call Translate to complete the conversion.
///
///<h3>Using the event model</h3>
///    <p>
///    Parsing the data uses an event model, firing events for each read segment. To handle the events, assign handlers to the OnStartInterchange, OnStartTransaction, OnSegment, OnEndTransaction, OnEndInterchange, and the other events.
///    </p>
///</remarks>
public class X12translator : Component, IEventSink, IInterchangeEvents {
	private DepthOneOverrideNode obj;
	private object syncObj;
	private string rtk;
	private bool rtk_pass;
	private object uiContext;

	private static bool IsAndroid;
	private static System.Reflection.Assembly UIAssembly;

	///<summary>X12translator constructor</summary>
	public X12translator() {
		// Passing an empty key defers the license check until the first operation.
		this.init("");
	}

	/// <summary>X12translator constructor</summary>
	/// <param name="context">A UI thread context object used to construct an EventExecutor.</param>
	public X12translator(object context) {
		// The context is stored after init, so nothing in init can see it.
		this.init("");
		uiContext = context;
	}

	private string asyncMethodName = "";

	///<summary>X12translator initializer</summary>
	///<param name="rtk">Runtime license key</param>
	public X12translator(string rtk) {
		// A non-empty key triggers the license check at construction instead of on first use.
		init(rtk);
		return;
	}

	/// <summary>
	/// This is shared by all constructors. The engine defaults set here are not overwriting output,
	/// schema format 0, and schema names off. They are applied before any license handling.
	/// </summary>
	private void init(string rtk) {
		try {
			// The same lock object goes to the engine and backs SyncRoot until a caller replaces
			// it.
			syncObj = new Object();
			obj = new DepthOneOverrideNode(this, syncObj);
			obj.SetOverwriteFiles(false);
			obj.SetPosition(0);
			obj.SetUseSchemaId(false);
		}
		catch(EngineException) {
		}

		// A null or empty key skips the check at construction. It is deferred to the first method
		// call that tests rtk_pass.
		if (rtk != null && rtk.Length > 0)
		{
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}

	/// <summary>
	/// This assumes obj was created. It is only reached through Dispose.
	/// </summary>
	private void MyDispose()
	{
		//free internal resources here
		obj.Dispose();
	}

	/// <summary>Disposes the component.</summary>
	/// <param name='disposing'>Whether the object is being disposed.</param>
	protected override void Dispose(bool disposing) {
		// base.Dispose runs even when disposing the engine throws, so the component's own disposal
		// always completes.
		try {
			MyDispose();
		}
		finally {
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Product id 62 must match the value used by RuntimeLicense and Config("LicenseInfo"), or
	/// those queries would refer to a different product.
	/// </summary>
	private void DoLicenseCheck() {
		try {
			LicenseManager.CheckLicense(62, typeof(X12translator), rtk);
		}catch(LicenseException ex) {
			String componentName = "IPWorks EDI 2020 (X12translator)";
			String message = ex.Message;
			ShowTrialDialog(message, componentName);
			// rtk_pass becomes true even after a LicenseException, so the check and dialog run at
			// most once per instance on this path.
			rtk_pass = true;
		}
	}

	private void ShowTrialDialog(string error, string title) {
	}

	///<summary>Runtime license key (derived automatically from the development license).</summary>
	[ DefaultValue("")
	, Category("X12Translator")
	, Description("Runtime license key (derived automatically from the development license).")
	]
	public string RuntimeLicense {
		// A cached non-empty key is returned without asking the license manager again.
		get {
			if (rtk != null && rtk.Length > 0) return rtk;
			try {
				int currentAction = 0;
				// The result is stored in rtk, so later calls and the license check reuse it.
				rtk = LicenseManager.GetRuntimeLicense(62, typeof(X12translator), ref currentAction);
			}
			catch(Exception) {
			}
			if (rtk != null) return rtk;
			// The getter never returns null; an unset key reads as "".
			return "";
		}
		set {
			// Null or empty values are ignored and leave the current key in place.
			if (value != null && value.Length > 0) rtk = value;
			// "-" first becomes the key on the line above, then is replaced by null here. It is
			// the only way to clear a key that has been set.
			if (value == "-") rtk = null;
		}
	}

	/// <summary>
	/// Information about the component. Click to visit the product web page.
	/// </summary>
	[ DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")
	, Description("Information about the component. Click to visit the product web page.")
	]
	public string About {
		get {
			// The setter ignores values, so About is effectively read-only while still showing in
			// designers.
			return "IPWorks EDI 2020 [Build 8162]";
		}
		// This setter exists only so designers treat About as a settable property; the value is
		// discarded.
		set { }
	}

	///<summary>Fires when a functional group ends.</summary>
	public delegate void OnEndFunctionalGroupHandler(object sender, X12translatorEndFunctionalGroupEventArgs e);

	///<summary>Fires when a functional group ends.</summary>
	[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
	public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;

	/// <summary>This method is called internally to fire the OnEndFunctionalGroup event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
		// Arguments are built only when a handler is attached, so an unobserved event costs no
		// allocation or charset lookup.
		if (OnEndFunctionalGroup != null) {
			X12translatorEndFunctionalGroupEventArgs e = new X12translatorEndFunctionalGroupEventArgs();
			// Charset is set through the public setter, which also sets CharsetUsed. Every Fire
			// method does this before the handler runs.
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Count = count;
			e._FullSegment = fullSegment;
			try {
				OnEndFunctionalGroup(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires when the end of an Interchange is  detected in an x12 source file.</summary>
	public delegate void OnEndInterchangeHandler(object sender, X12translatorEndInterchangeEventArgs e);

	///<summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
	[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
	public event OnEndInterchangeHandler OnEndInterchange;

	/// <summary>This method is called internally to fire the OnEndInterchange event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
		if (OnEndInterchange != null) {
			X12translatorEndInterchangeEventArgs e = new X12translatorEndInterchangeEventArgs();
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;
			try {
				OnEndInterchange(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires when the end of a loop is detected in a transaction set.</summary>
	public delegate void OnEndLoopHandler(object sender, X12translatorEndLoopEventArgs e);

	///<summary>Fires when the end of a loop is detected in a transaction set.</summary>
	[Description("Fires when the end of a loop is detected in a transaction set.")]
	public event OnEndLoopHandler OnEndLoop;

	/// <summary>This method is called internally to fire the OnEndLoop event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndLoop() {
		if (OnEndLoop != null) {
			X12translatorEndLoopEventArgs e = new X12translatorEndLoopEventArgs();
			e.Charset = obj.GetCharset();
			try {
				OnEndLoop(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the EndLoop event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
	public delegate void OnEndTransactionHandler(object sender, X12translatorEndTransactionEventArgs e);

	///<summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
	[Description("Fires whenever a control segment is read that marks the end of a transaction.")]
	public event OnEndTransactionHandler OnEndTransaction;

	/// <summary>This method is called internally to fire the OnEndTransaction event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
		if (OnEndTransaction != null) {
			X12translatorEndTransactionEventArgs e = new X12translatorEndTransactionEventArgs();
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Count = count;
			e._FullSegment = fullSegment;
			try {
				OnEndTransaction(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Information about errors during data delivery.</summary>
	public delegate void OnErrorHandler(object sender, X12translatorErrorEventArgs e);

	///<summary>Information about errors during data delivery.</summary>
	[Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;

	/// <summary>This method is called internally to fire the OnError event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		if (OnError != null) {
			X12translatorErrorEventArgs e = new X12translatorErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the Error event handler: " + __ex.Message);
				// A handler's exception is passed to the engine instead of escaping into the
				// parser, so one faulty handler does not unwind the translation midway.
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
	public delegate void OnResolveSchemaHandler(object sender, X12translatorResolveSchemaEventArgs e);

	///<summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
	[Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
	public event OnResolveSchemaHandler OnResolveSchema;

	/// <summary>This method is called internally to fire the OnResolveSchema event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireResolveSchema(string transactionCode, string standardVersion) {
		if (OnResolveSchema != null) {
			X12translatorResolveSchemaEventArgs e = new X12translatorResolveSchemaEventArgs();
			e.Charset = obj.GetCharset();
			e._TransactionCode = transactionCode;
			e._StandardVersion = standardVersion;
			try {
				OnResolveSchema(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires whenever a data segment in a transaction set is read.</summary>
	public delegate void OnSegmentHandler(object sender, X12translatorSegmentEventArgs e);

	///<summary>Fires whenever a data segment in a transaction set is read.</summary>
	[Description("Fires whenever a data segment in a transaction set is read.")]
	public event OnSegmentHandler OnSegment;

	/// <summary>This method is called internally to fire the OnSegment event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSegment(string tag, string name, string loopName, string fullSegment) {
		if (OnSegment != null) {
			X12translatorSegmentEventArgs e = new X12translatorSegmentEventArgs();
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._Name = name;
			e._LoopName = loopName;
			e._FullSegment = fullSegment;
			try {
				OnSegment(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the Segment event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires when the beginning of a Functional Group is detected in an ASC X12 Interchange.</summary>
	public delegate void OnStartFunctionalGroupHandler(object sender, X12translatorStartFunctionalGroupEventArgs e);

	///<summary>Fires whenever a control segment is read that marks the start of a functional group.</summary>
	[Description("Fires whenever a control segment is read that marks the start of a functional group.")]
	public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;

	/// <summary>This method is called internally to fire the OnStartFunctionalGroup event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
		if (OnStartFunctionalGroup != null) {
			X12translatorStartFunctionalGroupEventArgs e = new X12translatorStartFunctionalGroupEventArgs();
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;
			try {
				OnStartFunctionalGroup(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
	public delegate void OnStartInterchangeHandler(object sender, X12translatorStartInterchangeEventArgs e);

	///<summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
	[Description("Fires whenever a control segment is read that marks the start of an interchange.")]
	public event OnStartInterchangeHandler OnStartInterchange;

	/// <summary>This method is called internally to fire the OnStartInterchange event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
		if (OnStartInterchange != null) {
			X12translatorStartInterchangeEventArgs e = new X12translatorStartInterchangeEventArgs();
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;
			try {
				OnStartInterchange(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires when the starting of a loop is detected in a transaction set.</summary>
	public delegate void OnStartLoopHandler(object sender, X12translatorStartLoopEventArgs e);

	///<summary>Fires when the starting of a loop is detected in a transaction set.</summary>
	[Description("Fires when the starting of a loop is detected in a transaction set.")]
	public event OnStartLoopHandler OnStartLoop;

	/// <summary>This method is called internally to fire the OnStartLoop event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartLoop(string name) {
		if (OnStartLoop != null) {
			X12translatorStartLoopEventArgs e = new X12translatorStartLoopEventArgs();
			e.Charset = obj.GetCharset();
			e._Name = name;
			try {
				OnStartLoop(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the StartLoop event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
	public delegate void OnStartTransactionHandler(object sender, X12translatorStartTransactionEventArgs e);

	///<summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
	[Description("Fires whenever a control segment is read that marks the start of a transaction.")]
	public event OnStartTransactionHandler OnStartTransaction;

	/// <summary>This method is called internally to fire the OnStartTransaction event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
		if (OnStartTransaction != null) {
			X12translatorStartTransactionEventArgs e = new X12translatorStartTransactionEventArgs();
			e.Charset = obj.GetCharset();
			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Code = code;
			e._FullSegment = fullSegment;
			try {
				OnStartTransaction(this, e);
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>Fires whenever a validation warning is encountered.</summary>
	public delegate void OnWarningHandler(object sender, X12translatorWarningEventArgs e);

	///<summary>Fires whenever a validation warning is encountered.</summary>
	[Description("Fires whenever a validation warning is encountered.")]
	public event OnWarningHandler OnWarning;

	/// <summary>This method is called internally to fire the OnWarning event.</summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
		if (OnWarning != null) {
			X12translatorWarningEventArgs e = new X12translatorWarningEventArgs();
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
			}catch(Exception __ex) {
				EngineException handlerError = new EngineException(__ex, -1, "An unhandled error occurred in the Warning event handler: " + __ex.Message);
				ReportEventError(handlerError);
				obj.SetEventError(handlerError);
			}
		}
	}

	///<summary>This method is called after an exception is thrown from within an event handler.</summary>
	private void ReportEventError(EngineException ce) {
		// Unlike the Fire methods, this does not set Charset on the arguments, so Error handlers
		// called from here see a null Charset.
		if (OnError != null) {
			X12translatorErrorEventArgs e = new X12translatorErrorEventArgs();
			e._ErrorCode = ce.GetCode();
			e._Description = ce.GetDescription();
			OnError(this, e);
		}
	}

	///<summary>Fires when AddRenamingRuleAsync completes.</summary>
	public delegate void OnAddRenamingRuleCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when AddRenamingRuleAsync completes.</summary>
	public event OnAddRenamingRuleCompletedHandler AddRenamingRuleCompleted;

	///<summary>Fires when DisplaySchemaInfoAsync completes.</summary>
	public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when DisplaySchemaInfoAsync completes.</summary>
	public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;

	///<summary>Fires when ExportXMLSchemaAsync completes.</summary>
	public delegate void OnExportXMLSchemaCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when ExportXMLSchemaAsync completes.</summary>
	public event OnExportXMLSchemaCompletedHandler ExportXMLSchemaCompleted;

	///<summary>Fires when GenerateAckAsync completes.</summary>
	public delegate void OnGenerateAckCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when GenerateAckAsync completes.</summary>
	public event OnGenerateAckCompletedHandler GenerateAckCompleted;

	///<summary>Fires when LoadRenamingRulesAsync completes.</summary>
	public delegate void OnLoadRenamingRulesCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when LoadRenamingRulesAsync completes.</summary>
	public event OnLoadRenamingRulesCompletedHandler LoadRenamingRulesCompleted;

	///<summary>Fires when LoadSchemaAsync completes.</summary>
	public delegate void OnLoadSchemaCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when LoadSchemaAsync completes.</summary>
	public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;

	///<summary>Fires when LoadSchemaStreamAsync completes.</summary>
	public delegate void OnLoadSchemaStreamCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when LoadSchemaStreamAsync completes.</summary>
	public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;

	///<summary>Fires when SaveRenamingRulesAsync completes.</summary>
	public delegate void OnSaveRenamingRulesCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when SaveRenamingRulesAsync completes.</summary>
	public event OnSaveRenamingRulesCompletedHandler SaveRenamingRulesCompleted;

	///<summary>Fires when SetInputStreamAsync completes.</summary>
	public delegate void OnSetInputStreamCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when SetInputStreamAsync completes.</summary>
	public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;

	///<summary>Fires when SetOutputStreamAsync completes.</summary>
	public delegate void OnSetOutputStreamCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when SetOutputStreamAsync completes.</summary>
	public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;

	///<summary>Fires when TranslateAsync completes.</summary>
	public delegate void OnTranslateCompletedHandler(object sender, X12translatorAsyncCompletedEventArgs e);

	///<summary>Fires when TranslateAsync completes.</summary>
	public event OnTranslateCompletedHandler TranslateCompleted;

	/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
	[ Description("Gets or sets an object that can be used to synchronize access to this component.")
	]
	public object SyncRoot {
		// This forwards to the engine. Replacing it changes which object the engine locks on, so
		// callers that want to coordinate with the component should lock on this value rather than
		// on the component.
		get { return obj.GetSyncRoot(); }
		set { obj.SetSyncRoot(value); }
	}



	///<summary>
	///The data to translate.
	///</summary>
	[ DefaultValue("")
	, Category("X12Translator")
	, Description("The data to translate.")
	]
	public string InputData {
		get {
			// Engine exceptions are rewrapped as the component's public exception type, so callers
			// never see EngineException. Every property below does the same.
			try { return obj.GetInputText(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetInputText(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}



	///<summary>
	///The file to translate.
	///</summary>
	[ DefaultValue("")
	, Category("X12Translator")
	, Description("The file to translate.")
	]
	public string InputFile {
		get {
			try { return obj.GetInputFile(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetInputFile(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}

	///<summary>The format of the input data.</summary>
	[ DefaultValue(X12translatorInputFormats.xifX12)
	, Category("X12Translator")
	, Description("The format of the input data.")
	]
	public X12translatorInputFormats InputFormat {
		get {
			// The cast assumes the engine's integer matches an enum member. An unknown value still
			// casts and shows as a bare number.
			try { return (X12translatorInputFormats) obj.GetInputFormat(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			// The enum is passed as its underlying integer. Reordering X12translatorInputFormats
			// members would change what the engine receives.
			try { obj.SetInputFormat((int) value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}
	///<summary>
	///The translated data.
	///</summary>
	[ DefaultValue("")
	, Category("X12Translator")
	, Description("The translated data.")
	]
	public string OutputData {
		get {
			try { return obj.GetOutputData(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetOutputData(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}



	///<summary>
	///The file to which the translated data will be written.
	///</summary>
	[ DefaultValue("")
	, Category("X12Translator")
	, Description("The file to which the translated data will be written.")
	]
	public string OutputFile {
		get {
			try { return obj.GetOutputFile(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetOutputFile(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}

	///<summary>The format of the output data.</summary>
	[ DefaultValue(X12translatorOutputFormats.xofXML)
	, Category("X12Translator")
	, Description("The format of the output data.")
	]
	public X12translatorOutputFormats OutputFormat {
		get {
			try { return (X12translatorOutputFormats) obj.GetOutputFormat(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			// The enum's underlying integer is sent as-is, so member order in
			// X12translatorOutputFormats is part of the contract with the engine.
			try { obj.SetOutputFormat((int) value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}



	///<summary>
	///Whether to overwrite the file.
	///</summary>
	[ DefaultValue(false)
	, Category("X12Translator")
	, Description("Whether to overwrite the file.")
	]
	public bool Overwrite {
		get {
			try { return obj.GetOverwriteFiles(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetOverwriteFiles(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}



	///<summary>
	///The rule defining how EDI elements are renamed when translating to XML or JSON.
	///</summary>
	[ DefaultValue("")
	, Category("X12Translator")
	, Description("The rule defining how EDI elements are renamed when translating to XML or JSON.")
	]
	public string RenamingRule {
		get {
			try { return obj.GetCurrentRenamingRule(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetCurrentRenamingRule(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}



	///<summary>
	///The number of renaming rules.
	///</summary>
	[ DefaultValue(0)
	, Category("X12Translator")
	, Description("The number of renaming rules.")
	]
	public int RenamingRuleCount {
		// This is read-only here. It changes only through AddRenamingRule, LoadRenamingRules or
		// Reset.
		get {
			try { return obj.GetRenamingRuleCount(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}

	///<summary>
	///The index of the current renaming rule.
	///</summary>
	[ DefaultValue(-1)
	, Category("X12Translator")
	, Description("The index of the current renaming rule.")
	]
	public int RenamingRuleIndex {
		// -1 is the declared default, meaning no rule is selected. RenamingRule reads and writes
		// whichever rule this index points at.
		get {
			try { return obj.GetRenamingRuleIndex(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetRenamingRuleIndex(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}

	///<summary>The format of the schema file.</summary>
	[ DefaultValue(X12translatorSchemaFormats.schemaAutomatic)
	, Category("X12Translator")
	, Description("The format of the schema file.")
	]
	public X12translatorSchemaFormats SchemaFormat {
		get {
			try { return (X12translatorSchemaFormats) obj.GetPosition(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			// init sets this to 0 before any caller can, so that value is the starting schema
			// format.
			try { obj.SetPosition((int) value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}

	///<summary>What to append after each segment delimiter.</summary>
	[ DefaultValue(X12translatorSuffixes.suffixCRLF)
	, Category("X12Translator")
	, Description("What to append after each segment delimiter.")
	]
	public X12translatorSuffixes Suffix {
		get {
			try { return (X12translatorSuffixes) obj.GetVersion(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			// The enum's integer value crosses to the engine unchanged.
			try { obj.SetVersion((int) value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}



	///<summary>
	///Whether the output XML uses element names based on name defined in the schema.
	///</summary>
	[ DefaultValue(false)
	, Category("X12Translator")
	, Description("Whether the output XML uses element names based on name defined in the schema.")
	]
	public bool UseSchemaName {
		get {
			try { return obj.GetUseSchemaId(); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
		set {
			try { obj.SetUseSchemaId(value); }
			catch(EngineException __ex) {
				throw new IPWorksEDIX12translatorException(__ex);
			}
		}
	}




	///<summary>
	///    Adds a rule to the internal collection of rules.
	///</summary>
	///<remarks>
	///    <p>
	///    This method adds a renaming rule to the internal collection of rules. The rule passed as parameter must be a name-value  pair. The name corresponds to the element name that needs to be renamed, and the value holds the new (renamed  to) name you want to assign to the element.
	///    </p>
	///<p></p><p>Supported in all editions.</p></remarks>
	public void AddRenamingRule(string rule) {
		// The deferred license check runs on the first call of any licensed method, and then never
		// again for this instance.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// A rule is a single name=value pair; the engine rejects malformed input through
		// EngineException, which surfaces here as the component exception.
		try { obj.AddRenamingRule(rule); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Adds a rule to the internal collection of rules.
	///</summary>
	public System.Threading.Tasks.Task AddRenamingRuleAsync(string rule) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// Only one asynchronous operation may be pending per instance; a second call before the
		// first finishes throws InvalidOperationException and names the pending method.
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "AddRenamingRuleAsync";

		// The work runs on a thread-pool thread, so the completion event and any parsing events
		// raised during it fire off the caller's thread. The stored UI context is not used here.
		return System.Threading.Tasks.Task.Run(() => {
			// Engine errors are caught rather than rethrown, so the returned task completes
			// normally; callers see the failure only through the completion event's error code and
			// description.
			EngineException __ex = null;
			try { obj.AddRenamingRule(rule); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				// The busy marker is cleared before the completion event fires, so a completion
				// handler may start the next asynchronous call.
				asyncMethodName = "";
				if (AddRenamingRuleCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					// With no engine error, the completion arguments keep their default error code
					// and description, which is how handlers tell success from failure.
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					// The completion event is raised on the worker thread before the task
					// completes. A handler that blocks here delays anyone awaiting the task.
					AddRenamingRuleCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///  Sets or retrieves a component configuration setting.
	///</summary>
	///<remarks>
	///  The Config method is a generic method available in every IPWorks class. It is used to query the
	///  underlying implementation of the class, or to set various configuration options.
	///<p></p><p>Supported in all editions.</p></remarks>
	public string Config(string configurationString) {
		// These four keys are answered locally. They need no license check and never reach the
		// engine, so they work even before licensing has run.
		if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
		// The build string must stay in step with the About text and MajorVersion.
		if (configurationString == "BuildInfo") return "20.0.8162";
		if (configurationString == "MajorVersion") return "20";
		// The license info query reuses product id 62 and the current key, which may be null if
		// none was set.
		if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(62, typeof(X12translator), rtk, "");
		// Every other configuration key counts as a licensed operation and triggers the deferred
		// check.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// Unknown keys are left to the engine, which decides whether to return a value or throw.
		try { return obj.Config(configurationString); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}



	///<summary>
	///    Displays information regarding the currently loaded schema to the user in a textual format.
	///</summary>
	///<remarks>
	///    The generated output is dependant on how the schema is constructed.
	///<p></p><p>Supported in all editions.</p></remarks>
	public string DisplaySchemaInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The output is whatever the engine reports for the loaded schema. With no schema loaded,
		// the result depends on the engine.
		try { 	return obj.GetPrintedSchemas();}
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}



	///<summary>    Displays information regarding the currently loaded schema to the user in a textual format.
	///</summary>
	public System.Threading.Tasks.Task<string> DisplaySchemaInfoAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "DisplaySchemaInfoAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			// The result stays null when the engine throws, so awaiting callers get null rather
			// than an exception.
			string result = null;
			try { result = obj.GetPrintedSchemas(); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (DisplaySchemaInfoCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					DisplaySchemaInfoCompleted(this, e);
				}
			}
			return result;
		});
	}



	///<summary>
	///    Exports the current schema to an XML Schema file.
	///</summary>
	///<remarks>
	///    <p>
	///    This method exports the loaded schema to an XML Schema (.XSD) file.
	///    </p>
	///<p></p><p>Supported in all editions.</p></remarks>
	public void ExportXMLSchema(string schemaFile) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// An XML Schema is written from whatever schema is currently loaded, so LoadSchema or
		// LoadSchemaStream must come first.
		try { obj.GenerateSchema(schemaFile); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Exports the current schema to an XML Schema file.
	///</summary>
	public System.Threading.Tasks.Task ExportXMLSchemaAsync(string schemaFile) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "ExportXMLSchemaAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			try { obj.GenerateSchema(schemaFile); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (ExportXMLSchemaCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					ExportXMLSchemaCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///    Generates an Acknowledgment information for use in 997/999 transaction sets.
	///</summary>
	///<remarks>
	///    <p>
	///    This method parses the input data, and retrieves all the necessary X12 elements that are to be placed in 997/999 Acknowledgments.
	///    </p>
	///<p></p><p>Supported in all editions.</p></remarks>
	public string GenerateAck() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// This parses the current input to build the 997/999 elements, so InputData, InputFile or
		// an input stream must be set first.
		try { return obj.GetUnsupportedFeature(); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}



	///<summary>    Generates an Acknowledgment information for use in 997/999 transaction sets.
	///</summary>
	public System.Threading.Tasks.Task<string> GenerateAckAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "GenerateAckAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			// The result stays null when the engine throws, so awaiting callers get null rather
			// than an exception.
			string result = null;
			try { result = obj.GetUnsupportedFeature(); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (GenerateAckCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					GenerateAckCompleted(this, e);
				}
			}
			return result;
		});
	}



	///<summary>
	///    Loads renaming rules from a file.
	///</summary>
	///<remarks>
	///    This method loads renaming rules from a file. Once they are loaded, you can add further rules by using the AddRenamingRule.
	///<p></p><p>Supported in all editions.</p></remarks>
	public void LoadRenamingRules(string ruleFile) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// Loaded rules join the existing collection; AddRenamingRule can extend them afterwards.
		try { obj.LoadRenamingRules(ruleFile); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Loads renaming rules from a file.
	///</summary>
	public System.Threading.Tasks.Task LoadRenamingRulesAsync(string ruleFile) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "LoadRenamingRulesAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			try { obj.LoadRenamingRules(ruleFile); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (LoadRenamingRulesCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					LoadRenamingRulesCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///    Loads a schema from a file.
	///</summary>
	///<remarks>
	///    <p>
	///    This method loads a schema into the internal buffer. The SchemaFormat property specifies the type of schema to be loaded.
	///    </p>
	///<p></p><p>Supported in all editions.</p></remarks>
	public void LoadSchema(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The file is read according to SchemaFormat, so set the format before loading. The
		// automatic default leaves detection to the engine.
		try { obj.ApplyOptions(fileName); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Loads a schema from a file.
	///</summary>
	public System.Threading.Tasks.Task LoadSchemaAsync(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "LoadSchemaAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			try { obj.ApplyOptions(fileName); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (LoadSchemaCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					LoadSchemaCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///    Loads a schema from a stream.
	///</summary>
	///<remarks>
	///    <p>
	///    This method loads the schema from schemaStream. The SchemaFormat property specifies the incoming schema format.
	///    </p>
	///<p></p><p>Supported in all editions.</p></remarks>
	public void LoadSchemaStream(System.IO.Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The caller's stream is wrapped for the engine. This call does not close or dispose the
		// stream.
		try { obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream)); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Loads a schema from a stream.
	///</summary>
	public System.Threading.Tasks.Task LoadSchemaStreamAsync(System.IO.Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "LoadSchemaStreamAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			// The stream is wrapped on the worker thread, so the caller must not read, write or
			// dispose it until the task completes.
			try { obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream)); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (LoadSchemaStreamCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					LoadSchemaStreamCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	/// Reset the component.
	///</summary>
	///<remarks>
	/// If reset is called, the component takes on default values again.
	///<p></p><p>Supported in all editions.</p></remarks>
	public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The engine returns to its defaults. The license state and the busy marker for
		// asynchronous calls are kept on this wrapper and are not touched.
		try { obj.ResetAll(); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}



	///<summary>
	///    Saves renaming rules to a file.
	///</summary>
	///<remarks>
	///    This method saves loaded renaming rules to a file.
	///<p></p><p>Supported in all editions.</p></remarks>
	public void SaveRenamingRules(string ruleFile) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try { obj.SaveRenamingRules(ruleFile); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Saves renaming rules to a file.
	///</summary>
	public System.Threading.Tasks.Task SaveRenamingRulesAsync(string ruleFile) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "SaveRenamingRulesAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			try { obj.SaveRenamingRules(ruleFile); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (SaveRenamingRulesCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					SaveRenamingRulesCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///    Sets a stream to translate.
	///</summary>
	///<remarks>
	///    This method sets the input stream to inputStream.
	///<p></p><p>Supported in all editions.</p></remarks>
	public void SetInputStream(System.IO.Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The stream is wrapped, not copied; it has to stay open and readable until Translate has
		// consumed it.
		try { obj.SetInputStream(StreamHelper.Wrap(inputStream)); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Sets a stream to translate.
	///</summary>
	public System.Threading.Tasks.Task SetInputStreamAsync(System.IO.Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "SetInputStreamAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			// The stream is used from a worker thread; the caller must keep it open and not use it
			// until the task ends.
			try { obj.SetInputStream(StreamHelper.Wrap(inputStream)); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (SetInputStreamCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					SetInputStreamCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///    Sets an output stream to put translated data into.
	///</summary>
	///<remarks>
	///    This method sets the output stream to outputStream.
	///<p></p><p>Supported in all editions.</p></remarks>
	public void SetOutputStream(System.IO.Stream outputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// The output stream is wrapped, not copied; it must stay writable until Translate
		// finishes.
		try { obj.SetOutputStream(StreamHelper.Wrap(outputStream)); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Sets an output stream to put translated data into.
	///</summary>
	public System.Threading.Tasks.Task SetOutputStreamAsync(System.IO.Stream outputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "SetOutputStreamAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			// The stream is wrapped on a worker thread, so the caller must leave it alone until
			// the task completes.
			try { obj.SetOutputStream(StreamHelper.Wrap(outputStream)); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (SetOutputStreamCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					SetOutputStreamCompleted(this, e);
				}
			}
		});
	}



	///<summary>
	///    Translates the input data into the specified format.
	///</summary>
	///<remarks>
	///    This method takes InputFile or InputData as input, and translates it into the format specified by OutputFormat. Before calling this method, you must specify the InputFormat.
	///<p></p><p>Supported in all editions.</p></remarks>
	public void Translate() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// Translation drives the segment, loop and control events synchronously on this thread. A
		// handler exception is reported through Error instead of stopping the call.
		try { obj.Translate(); }
		catch(EngineException __ex) {
			throw new IPWorksEDIX12translatorException(__ex);
		}
	}

	///<summary>    Translates the input data into the specified format.
	///</summary>
	public System.Threading.Tasks.Task TranslateAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		asyncMethodName = "TranslateAsync";

		return System.Threading.Tasks.Task.Run(() => {
			EngineException __ex = null;
			// Parsing events raised during this translation run on the worker thread, not on the
			// thread that called TranslateAsync.
			try { obj.Translate(); }
			catch(EngineException caught){
				__ex = caught;
			}
			finally {
				asyncMethodName = "";
				if (TranslateCompleted != null) {
					X12translatorAsyncCompletedEventArgs e = new X12translatorAsyncCompletedEventArgs();
					if (__ex != null) {
						e._ErrorCode = __ex.GetCode();
						e._Description = __ex.GetDescription();
					}
					TranslateCompleted(this, e);
				}
			}
		});
	}

		/// <summary>
		/// The empty static constructor leaves IsAndroid and UIAssembly at their defaults of false
		/// and null.
		/// </summary>
		static X12translator() {
		}
}

// The same event args stand in X12translatorEventArgs.cs, which is the copy built.
#if X12TRANSLATOR_INFILE_EVENTARGS
///<summary>Arguments to the EndFunctionalGroup event of the X12translator class.</summary>
public class X12translatorEndFunctionalGroupEventArgs : EventArgs {
	/// <summary>
	/// This stays false until Charset is assigned and cannot be reset afterwards.
	/// </summary>
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		// Any assignment marks the charset as used, including the one the component itself makes
		// before raising the event. CharsetUsed therefore reads true even when a handler never
		// touches it.
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _ControlNumber;
	public string ControlNumber { get { return _ControlNumber; } }

	/// <summary>
	/// This value is passed through exactly as the engine supplied it in FireEndFunctionalGroup.
	/// </summary>
	internal int _Count;
	public int Count { get { return _Count; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the EndInterchange event of the X12translator class.</summary>
public class X12translatorEndInterchangeEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _ControlNumber;
	public string ControlNumber { get { return _ControlNumber; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the EndLoop event of the X12translator class.</summary>
public class X12translatorEndLoopEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
}

///<summary>Arguments to the EndTransaction event of the X12translator class.</summary>
public class X12translatorEndTransactionEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _ControlNumber;
	public string ControlNumber { get { return _ControlNumber; } }

	/// <summary>
	/// This value is passed through exactly as the engine supplied it in FireEndTransaction.
	/// </summary>
	internal int _Count;
	public int Count { get { return _Count; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the Error event of the X12translator class.</summary>
public class X12translatorErrorEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal int _ErrorCode;
	public int ErrorCode { get { return _ErrorCode; } }

	internal string _Description;
	public string Description { get { return _Description; } }

}

///<summary>Arguments to the ResolveSchema event of the X12translator class.</summary>
public class X12translatorResolveSchemaEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _TransactionCode;
	public string TransactionCode { get { return _TransactionCode; } }

	internal string _StandardVersion;
	public string StandardVersion { get { return _StandardVersion; } }

}

///<summary>Arguments to the Segment event of the X12translator class.</summary>
public class X12translatorSegmentEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _Name;
	public string Name { get { return _Name; } }

	internal string _LoopName;
	public string LoopName { get { return _LoopName; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the StartFunctionalGroup event of the X12translator class.</summary>
public class X12translatorStartFunctionalGroupEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _ControlNumber;
	public string ControlNumber { get { return _ControlNumber; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the StartInterchange event of the X12translator class.</summary>
public class X12translatorStartInterchangeEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _ControlNumber;
	public string ControlNumber { get { return _ControlNumber; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the StartLoop event of the X12translator class.</summary>
public class X12translatorStartLoopEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Name;
	public string Name { get { return _Name; } }

}

///<summary>Arguments to the StartTransaction event of the X12translator class.</summary>
public class X12translatorStartTransactionEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal string _Tag;
	public string Tag { get { return _Tag; } }

	internal string _ControlNumber;
	public string ControlNumber { get { return _ControlNumber; } }

	internal string _Code;
	public string Code { get { return _Code; } }

	internal string _FullSegment;
	public string FullSegment { get { return _FullSegment; } }

}

///<summary>Arguments to the Warning event of the X12translator class.</summary>
public class X12translatorWarningEventArgs : EventArgs {
	private bool _charsetUsed;
	internal bool CharsetUsed { get { return _charsetUsed; } }

	private string _charset;
	public string Charset {
		get { return _charset; }
		set { _charset = value; _charsetUsed = true; }
	}
	internal int _WarnCode;
	public int WarnCode { get { return _WarnCode; } }

	internal string _Message;
	public string Message { get { return _Message; } }

	/// <summary>
	/// These values come straight from the engine's validation report; this class does not check or
	/// adjust them.
	/// </summary>
	internal int _SegmentNumber;
	public int SegmentNumber { get { return _SegmentNumber; } }

	internal string _SegmentTag;
	public string SegmentTag { get { return _SegmentTag; } }

	internal string _TechnicalErrorCode;
	public string TechnicalErrorCode { get { return _TechnicalErrorCode; } }

	internal string _SegmentErrorCode;
	public string SegmentErrorCode { get { return _SegmentErrorCode; } }

	internal string _ElementErrorCode;
	public string ElementErrorCode { get { return _ElementErrorCode; } }

	/// <summary>
	/// The position is passed through as an integer from the engine, without checking.
	/// </summary>
	internal int _ElementPosition;
	public int ElementPosition { get { return _ElementPosition; } }

}
#endif
}
