using System;
using System.ComponentModel;
using System.IO;
namespace nsoftware.IPWorksEDI{
using Ibe200.Database;
using Core;
	
 
/// <summary>
/// Wraps an IntegerFieldNode engine: every property and method forwards to it, and every
/// EngineException it raises is rethrown as IPWorksEDIEdifactreaderException. The engine calls back
/// through the Fire* methods, which raise the public events.
/// </summary>
public class Edifactreader : System.ComponentModel.Component , IEdifactEngineHost, IEdiParserEvents {
	private IntegerFieldNode obj;
	private object syncObj;
	private object uiContext;
	private string rtk;
	private bool rtk_pass;
	private string asyncMethodName = "";

	private static bool IsAndroid;
	private static System.Reflection.Assembly UIAssembly;
	
	
	/// <summary>
	///  Instantiates a new Edifactreader with a given UI control as a parent/owner.
	/// </summary>
	/// <param name="context">The UI control that will be the parent of the component.</param>
	public Edifactreader(object context) : this("") {
		this.uiContext = context;
	}
	
	/// <summary> Instantiates a new Edifactreader. </summary>
	public Edifactreader() : this("") {
		
	}
	
	/// <summary>
	/// All public constructors chain here. The engine is created first so that its defaults (DOM
	/// mode 0, empty input data, schema format 0, empty XPath) are in place before any property is
	/// touched.
	/// </summary>
	public Edifactreader(string rtk) {
		try {
			syncObj = new object();
			obj = new IntegerFieldNode(this, syncObj);
			obj.SetMode2(0);
			obj.SetExtraData("");
			obj.SetPosition(0);
			obj.ValidatePath("");
		} catch (EngineException ex) {
		}
		
		// A null or empty key skips the check here. The check then runs lazily on the first method
		// call, through the rtk_pass test.
		if ((rtk != null) && (rtk.Length > 0)) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}
	
	void MyDispose() {
		obj.Dispose();

	}
	
	/// <summary>
	/// base.Dispose runs even if disposing the engine throws. The exception still propagates after
	/// that.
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
	
	void DoLicenseCheck() {
		try {

			LicenseManager.CheckLicense(63, typeof(Edifactreader), rtk);
		} catch (LicenseException ex) {
			string component = "IPWorks EDI 2020 (Edifactreader)";
			string error = ex.Message;
			ShowTrialDialog(error, component);
			rtk_pass = true;
		}
	}

	
	private void ShowTrialDialog(string error, string title) {
	}
	
	#region Properties
	#region RuntimeLicense
	/// <summary>
	/// Runtime license key (derived automatically from the development license).
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Runtime license key (derived automatically from the development license)."),
		DefaultValue("")
	]
	public string RuntimeLicense {
		// Returns an explicitly set key first. Otherwise asks LicenseManager and caches whatever
		// it returns in rtk. Any exception from that lookup is ignored, and "" is returned when
		// nothing is found.
		get {
			if ((rtk != null) && (rtk.Length > 0)) {
				return rtk;
			}
			try {
				int len = 0;
				rtk = LicenseManager.GetRuntimeLicense(63, typeof(Edifactreader), ref len);
			}
			catch (Exception) {}
			if (rtk != null) {
				return rtk;
			}
			return "";
		}
		set {
			// Null or empty values are ignored and keep the current key. The special value "-"
			// clears the stored key so the getter derives it again.
			if ((value != null) && (value.Length > 0)) this.rtk = value;
			if (value == "-") this.rtk = null;
		}
	}
	#endregion
	
	
	
	[
		Description("Information about the component. Click to visit the product web page."),
		DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")
	]
	public string About {
		// Fixed text, and the setter discards assignments. It exists so designers can show the
		// property.
		get { return "IPWorks EDI 2020 [Build 8162]"; }
		set { }
	}
	
	#endregion
	
	#region Events
	
	/// <summary>Fires whenever a control segment is read that marks the end of a functional group.</summary>
	[
		Description("Fires whenever a control segment is read that marks the end of an interchange."),
	]
	public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
	
	public delegate void OnEndFunctionalGroupHandler(object sender, EdifactreaderEndFunctionalGroupEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
		// Event args are built only when a handler is attached, so events with no subscribers cost
		// nothing. Charset is copied from the engine on every raise.
		if (OnEndFunctionalGroup != null)
		{
			EdifactreaderEndFunctionalGroupEventArgs e = new EdifactreaderEndFunctionalGroupEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._ControlNumber = controlNumber;
			 e._Count = count;
			 e._FullSegment = fullSegment;

		// Exceptions from user handlers are wrapped with code -1 and the message prefixed with the
		// event name. They are reported through OnError first, then handed to the engine by SetEventError,
		// so parsing sees them as engine errors.
		try
			{
				 OnEndFunctionalGroup(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
	[
		Description("Fires whenever a control segment is read that marks the end of an interchange."),
	]
	public event OnEndInterchangeHandler OnEndInterchange;
	
	public delegate void OnEndInterchangeHandler(object sender, EdifactreaderEndInterchangeEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
		if (OnEndInterchange != null)
		{
			EdifactreaderEndInterchangeEventArgs e = new EdifactreaderEndInterchangeEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._ControlNumber = controlNumber;
			 e._FullSegment = fullSegment;

		try
			{
				 OnEndInterchange(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires when the end of a loop is detected in a transaction set.</summary>
	[
		Description("Fires when the end of a loop is detected in a transaction set."),
	]
	public event OnEndLoopHandler OnEndLoop;
	
	public delegate void OnEndLoopHandler(object sender, EdifactreaderEndLoopEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndLoop() {
		if (OnEndLoop != null)
		{
			EdifactreaderEndLoopEventArgs e = new EdifactreaderEndLoopEventArgs();
			e.Charset = obj.GetCharset();


		try
			{
				 OnEndLoop(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the EndLoop event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
	[
		Description("Fires whenever a control segment is read that marks the end of a transaction."),
	]
	public event OnEndTransactionHandler OnEndTransaction;
	
	public delegate void OnEndTransactionHandler(object sender, EdifactreaderEndTransactionEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
		if (OnEndTransaction != null)
		{
			EdifactreaderEndTransactionEventArgs e = new EdifactreaderEndTransactionEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._ControlNumber = controlNumber;
			 e._Count = count;
			 e._FullSegment = fullSegment;

		try
			{
				 OnEndTransaction(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Information about errors during data delivery.</summary>
	[
		Description("Information about errors during data delivery."),
	]
	public event OnErrorHandler OnError;
	
	public delegate void OnErrorHandler(object sender, EdifactreaderErrorEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		if (OnError != null)
		{
			EdifactreaderErrorEventArgs e = new EdifactreaderErrorEventArgs();
			e.Charset = obj.GetCharset();
			 e._ErrorCode = errorCode;
			 e._Description = description;

		// Unlike the other Fire methods, this one does not call ReportEventError. An exception
		// thrown by an OnError handler is passed straight to the engine, so OnError is never
		// re-raised for its own failure.
		try
			{
				 OnError(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
	[
		Description("Fires whenever a new transaction set is encountered and no schema is found for it."),
	]
	public event OnResolveSchemaHandler OnResolveSchema;
	
	public delegate void OnResolveSchemaHandler(object sender, EdifactreaderResolveSchemaEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireResolveSchema(string transactionCode, string standardVersion) {
		if (OnResolveSchema != null)
		{
			EdifactreaderResolveSchemaEventArgs e = new EdifactreaderResolveSchemaEventArgs();
			e.Charset = obj.GetCharset();
			 e._TransactionCode = transactionCode;
			 e._StandardVersion = standardVersion;

		try
			{
				 OnResolveSchema(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a data segment in a transaction set is read.</summary>
	[
		Description("Fires whenever a data segment in a transaction set is read."),
	]
	public event OnSegmentHandler OnSegment;
	
	public delegate void OnSegmentHandler(object sender, EdifactreaderSegmentEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSegment(string tag, string name, string loopName, string fullSegment) {
		if (OnSegment != null)
		{
			EdifactreaderSegmentEventArgs e = new EdifactreaderSegmentEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._Name = name;
			 e._LoopName = loopName;
			 e._FullSegment = fullSegment;

		try
			{
				 OnSegment(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the Segment event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a control segment is read that marks the start of a functional group.</summary>
	[
		Description("Fires whenever a control segment is read that marks the start of a functional group."),
	]
	public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
	
	public delegate void OnStartFunctionalGroupHandler(object sender, EdifactreaderStartFunctionalGroupEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
		if (OnStartFunctionalGroup != null)
		{
			EdifactreaderStartFunctionalGroupEventArgs e = new EdifactreaderStartFunctionalGroupEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._ControlNumber = controlNumber;
			 e._FullSegment = fullSegment;

		try
			{
				 OnStartFunctionalGroup(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
	[
		Description("Fires whenever a control segment is read that marks the start of an interchange."),
	]
	public event OnStartInterchangeHandler OnStartInterchange;
	
	public delegate void OnStartInterchangeHandler(object sender, EdifactreaderStartInterchangeEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
		if (OnStartInterchange != null)
		{
			EdifactreaderStartInterchangeEventArgs e = new EdifactreaderStartInterchangeEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._ControlNumber = controlNumber;
			 e._FullSegment = fullSegment;

		try
			{
				 OnStartInterchange(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires when the starting of a loop is detected in a transaction set.</summary>
	[
		Description("Fires when the starting of a loop is detected in a transaction set."),
	]
	public event OnStartLoopHandler OnStartLoop;
	
	public delegate void OnStartLoopHandler(object sender, EdifactreaderStartLoopEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartLoop(string name) {
		if (OnStartLoop != null)
		{
			EdifactreaderStartLoopEventArgs e = new EdifactreaderStartLoopEventArgs();
			e.Charset = obj.GetCharset();
			 e._Name = name;

		try
			{
				 OnStartLoop(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the StartLoop event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
	[
		Description("Fires whenever a control segment is read that marks the start of a transaction."),
	]
	public event OnStartTransactionHandler OnStartTransaction;
	
	public delegate void OnStartTransactionHandler(object sender, EdifactreaderStartTransactionEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
		if (OnStartTransaction != null)
		{
			EdifactreaderStartTransactionEventArgs e = new EdifactreaderStartTransactionEventArgs();
			e.Charset = obj.GetCharset();
			 e._Tag = tag;
			 e._ControlNumber = controlNumber;
			 e._Code = code;
			 e._FullSegment = fullSegment;

		try
			{
				 OnStartTransaction(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires whenever a validation warning is encountered.</summary>
	[
		Description("Fires whenever a validation warning is encountered."),
	]
	public event OnWarningHandler OnWarning;
	
	public delegate void OnWarningHandler(object sender, EdifactreaderWarningEventArgs e);
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
		if (OnWarning != null)
		{
			EdifactreaderWarningEventArgs e = new EdifactreaderWarningEventArgs();
			e.Charset = obj.GetCharset();
			 e._WarnCode = warnCode;
			 e._Message = message;
			 e._SegmentNumber = segmentNumber;
			 e._SegmentTag = segmentTag;
			 e._TechnicalErrorCode = technicalErrorCode;
			 e._SegmentErrorCode = segmentErrorCode;
			 e._ElementErrorCode = elementErrorCode;
			 e._ElementPosition = elementPosition;

		try
			{
				 OnWarning(this, e);
			}catch (Exception _ex)
			{
				//error in user code
EngineException cex = new EngineException(_ex, -1, "An unhandled error occurred in the Warning event handler: " + _ex.Message);
				ReportEventError(cex);
				obj.SetEventError(cex);
			}
		}
	}
	
	/// <summary>Fires when a CompileSchemaAsync operation completes.</summary>
	public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
	
	public delegate void OnCompileSchemaCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a DisplaySchemaInfoAsync operation completes.</summary>
	public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
	
	public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a DisplayXMLInfoAsync operation completes.</summary>
	public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
	
	public delegate void OnDisplayXMLInfoCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a FlushAsync operation completes.</summary>
	public event OnFlushCompletedHandler FlushCompleted;
	
	public delegate void OnFlushCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a GenerateAckAsync operation completes.</summary>
	public event OnGenerateAckCompletedHandler GenerateAckCompleted;
	
	public delegate void OnGenerateAckCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a HasXPathAsync operation completes.</summary>
	public event OnHasXPathCompletedHandler HasXPathCompleted;
	
	public delegate void OnHasXPathCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a LoadSchemaAsync operation completes.</summary>
	public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
	
	public delegate void OnLoadSchemaCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a LoadSchemaStreamAsync operation completes.</summary>
	public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
	
	public delegate void OnLoadSchemaStreamCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a ParseAsync operation completes.</summary>
	public event OnParseCompletedHandler ParseCompleted;
	
	public delegate void OnParseCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a SetInputStreamAsync operation completes.</summary>
	public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
	
	public delegate void OnSetInputStreamCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>Fires when a TryXPathAsync operation completes.</summary>
	public event OnTryXPathCompletedHandler TryXPathCompleted;
	
	public delegate void OnTryXPathCompletedHandler(object sender, EdifactreaderAsyncCompletedEventArgs e);

	/// <summary>
	/// Raises OnError for an exception thrown in another event's handler. Charset is not set here,
	/// unlike in FireError. The OnError call is not guarded, so an exception from that handler
	/// escapes this catch path.
	/// </summary>
	void ReportEventError(EngineException cex)
	{
		if (OnError != null) {
			EdifactreaderErrorEventArgs e = new EdifactreaderErrorEventArgs();
			e._ErrorCode = cex.GetCode();
			e._Description = cex.GetDescription();
			 OnError(this, e);
		}
	}
	#endregion
		
	#region Methods
	
	/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
	[
		Description("Gets or sets an object that can be used to synchronize access to this component.")
	]
	public object SyncRoot {
		// Both the getter and setter go to the engine, so the lock object it uses can be replaced
		// by the caller.
		get { return obj.GetSyncRoot(); }
		set { obj.SetSyncRoot(value); }
	}
	
	
	#endregion
	#region Configuration Properties
	#region BuildDOM
	/// <summary>
	/// Indicates the various levels of DOM build.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("When True, an internal object model of the EDI document is created."),
		DefaultValue(EdifactreaderBuildDOMs.bdEntireDocument)
	]
	public EdifactreaderBuildDOMs BuildDOM {
		get {
			try {
				// BuildDOM is stored in the engine as Mode2, and the int is cast straight to the
				// enum. Values outside the enum pass through unchanged.
				return (EdifactreaderBuildDOMs) obj.GetMode2();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
		set {
			try {
				obj.SetMode2((int) value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region EDIStandardVersion
	/// <summary>
	/// The version of the EDI specification.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The version of the EDI specification."),
		DefaultValue("")
	]
	public string EDIStandardVersion {
		get {
			try {
				return obj.GetStrategyName();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region ExtraData
	/// <summary>
	/// Extra data that has not been parsed by the component.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Extra data that has not been parsed by the component."),
		DefaultValue("")
	]
	public string ExtraData {
		get {
			try {
				// Returns text the engine has buffered but not yet turned into a segment.
				return obj.GetPendingSegmentText();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region InputData
	/// <summary>
	/// The data to parse.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The data to parse."),
		DefaultValue("")
	]
	public string InputData {
		get {
			try {
				// InputData maps to the engine's ExtraData slot. It is not the same value as the
				// ExtraData property below, which reads pending segment text.
				return obj.GetExtraData();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
		set {
			try {
				obj.SetExtraData(value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region InputFile
	/// <summary>
	/// The file to parse.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The file to parse."),
		DefaultValue("")
	]
	public string InputFile {
		get {
			try {
				return obj.GetInputFilePath();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
		set {
			try {
				obj.SetInputFilePath(value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region Offset
	/// <summary>
	/// Current offset of the document being parsed.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Current offset of the document being parsed."),
		DefaultValue(typeof(long), "0")
	]
	public long Offset {
		get {
			try {
				// Characters read so far, widened to long for the public API.
				return obj.GetCharactersRead();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region SchemaFormat
	/// <summary>
	/// Indicates the schema file format.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The format of the schema file."),
		DefaultValue(EdifactreaderSchemaFormats.schemaAutomatic)
	]
	public EdifactreaderSchemaFormats SchemaFormat {
		get {
			try {
				// SchemaFormat is stored in the engine under its Position slot. The constructor's
				// SetPosition(0) therefore sets the default schema format.
				return (EdifactreaderSchemaFormats) obj.GetPosition();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
		set {
			try {
				obj.SetPosition((int) value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XChildren
	/// <summary>
	/// Number of child elements of the current segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Number of child elements of the current segment."),
		DefaultValue(0)
	]
	public int XChildren {
		get {
			try {
				// Counts apply to the segment currently selected by XPath, not to the last segment
				// raised in an event.
				return obj.GetSelectedNodeChildCount();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XElements[]
	/// <summary>
	/// Collection of elements in the current EDI segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Collection of elements in the current EDI segment.")
	]
	public EDIElementList XElements {
		get {
			try {
			// A new list wrapper is built on every get, so each read reflects the currently
			// selected segment.
			return new EDIElementList(obj.GetSegmentCollection(), true);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XPath
	/// <summary>
	/// Indicates the XPath formatted segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Provides a way to point to a specific segment in the document."),
		DefaultValue("")
	]
	public string XPath {
		get {
			try {
				// Returns the path of the current selection, which may differ from the string last
				// assigned.
				return obj.GetCurrentPath();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
		set {
			try {
				// Setting XPath validates and selects the path in one call. An invalid path
				// surfaces as IPWorksEDIEdifactreaderException.
				obj.ValidatePath(value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XSegment
	/// <summary>
	/// Name of the current segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The name of the current segment."),
		DefaultValue("")
	]
	public string XSegment {
		get {
			try {
				return obj.GetSelectedNodeName();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XSegmentNumber
	/// <summary>
	/// The number of the current segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The number of the current segment."),
		DefaultValue(0)
	]
	public int XSegmentNumber {
		get {
			try {
				return obj.GetSelectedSegmentIndex();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XSegmentType
	/// <summary>
	/// Current segment type.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("Indicates the current segment type."),
		DefaultValue(EdifactreaderXSegmentTypes.stNone)
	]
	public EdifactreaderXSegmentTypes XSegmentType {
		get {
			try {
				return (EdifactreaderXSegmentTypes) obj.GetSelectedNodeType();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XTag
	/// <summary>
	/// Tag of the current segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The tag of the current segment."),
		DefaultValue("")
	]
	public string XTag {
		get {
			try {
				return obj.GetSelectedNodeTag();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#region XTransactionCode
	/// <summary>
	/// Transaction code of the current segment.
	/// </summary>
	[
		Category("EDIFACTReader"),
		Description("The transaction code of the current segment."),
		DefaultValue("")
	]
	public string XTransactionCode {
		get {
			try {
				return obj.GetSelectedNodeText();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDIEdifactreaderException(__ex);
			}
		}
	}
	#endregion
	#endregion
	#region Methods
		
	/// <summary>
	/// Compiles the file.
	/// </summary>
	public void CompileSchema(string xsdSchema, string binSchema) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Compiles xsdSchema into binSchema. Both are passed to the engine unchanged.
			obj.BuildLoopReference(xsdSchema, binSchema);
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of CompileSchema. Call this method to start an
	/// asynchronous compileschema job. When the job completes, the compileSchemaCompleted event
	/// will fire.
	/// </summary>
	public System.Threading.Tasks.Task CompileSchemaAsync(string xsdSchema, string binSchema) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// Only one async operation may be pending per instance, whichever method started it. The
		// name stays set until the worker's finally block runs.
		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		
		asyncMethodName = "CompileSchemaAsync";
		
		// Runs on a thread-pool thread. The Completed event is raised on that thread, never
		// through uiContext, so handlers that touch UI must marshal the call themselves.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;

			// Only EngineException is caught. It does not fault the returned Task; it is reported
			// only through the Completed event's error fields. Any other exception faults the
			// Task, and finally still clears asyncMethodName and raises the event with no error
			// set.
			try {
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				// Cleared in finally before the Completed event is raised, so a Completed handler
				// can start the next async call without tripping the "not yet completed" guard.
				asyncMethodName = "";
				if (CompileSchemaCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					// Error fields are set only on failure. On success the args keep their default
					// values, and that is how handlers tell the two cases apart.
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					CompileSchemaCompleted(this, args);
				}
			}
		});
	}
	
	/// <summary>Sets or retrieves configuration settings.</summary>
	public string Config(string configurationString) {
		// These four keys are answered locally, before the license check and without touching the
		// engine. Every other key is forwarded to the engine's configuration handler.
		if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
		if (configurationString == "BuildInfo") return "20.0.8162";
		if (configurationString == "MajorVersion") return "20";
		if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(63, typeof(Edifactreader), rtk, "");
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.Config(configurationString);
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// Gets schema information, if any, in a human readable form.
	/// </summary>
	public string DisplaySchemaInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Returns the loaded schemas as readable text.
			return obj.GetPrintedSchemas();
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of DisplaySchemaInfo. Call this method to start an
	/// asynchronous displayschemainfo job. When the job completes, the displaySchemaInfoCompleted event
	/// will fire.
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
		
		// On an EngineException, retvalue stays null. The Task still completes normally with that
		// null, so callers must check the Completed event or the result.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;
			string retvalue = null;

			try {
				retvalue = obj.GetPrintedSchemas();
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (DisplaySchemaInfoCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					DisplaySchemaInfoCompleted(this, args);
				}
			}
			return retvalue;
		});
	}
	
	/// <summary>
	/// Displays the preparsed file.
	/// </summary>
	public string DisplayXMLInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Returns the parsed document as XML, which needs a DOM built according to BuildDOM.
			return obj.GetDocumentXml();
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of DisplayXMLInfo. Call this method to start an
	/// asynchronous displayxmlinfo job. When the job completes, the displayXMLInfoCompleted event
	/// will fire.
	/// </summary>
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
			EngineException exception = null;
			string retvalue = null;

			try {
				retvalue = obj.GetDocumentXml();
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (DisplayXMLInfoCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					DisplayXMLInfoCompleted(this, args);
				}
			}
			return retvalue;
		});
	}
	
	/// <summary>
	/// Clears buffers and resets internal states of the component.
	/// </summary>
	public void Flush() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Flush asks the engine to verify that the document is complete, so unterminated
			// structures in buffered input can raise an error here.
			obj.CheckDocumentComplete();
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of Flush. Call this method to start an
	/// asynchronous flush job. When the job completes, the flushCompleted event
	/// will fire.
	/// </summary>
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
			EngineException exception = null;

			try {
				obj.CheckDocumentComplete();
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (FlushCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					FlushCompleted(this, args);
				}
			}
		});
	}
	
	/// <summary>
	/// Generates a functional acknowledgment of the currently processed interchange.
	/// </summary>
	public string GenerateAck() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.ThrowNotImplemented();
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of GenerateAck. Call this method to start an
	/// asynchronous generateack job. When the job completes, the generateAckCompleted event
	/// will fire.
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
			EngineException exception = null;
			string retvalue = null;

			try {
				retvalue = obj.ThrowNotImplemented();
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (GenerateAckCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					GenerateAckCompleted(this, args);
				}
			}
			return retvalue;
		});
	}
	
	/// <summary>
	/// Indicates whether the XPath exists or not.
	/// </summary>
	public bool HasXPath(string XPath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Only tests whether the path exists. Unlike TryXPath, it leaves the current selection
			// unchanged.
			return obj.PathExists(XPath);
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of HasXPath. Call this method to start an
	/// asynchronous hasxpath job. When the job completes, the hasXPathCompleted event
	/// will fire.
	/// </summary>
	public System.Threading.Tasks.Task<bool> HasXPathAsync(string XPath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		
		asyncMethodName = "HasXPathAsync";
		
		// On an EngineException the Task completes with false, the same as "path not found". Only
		// the Completed event's error fields tell the two apart.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;
			bool retvalue = false;

			try {
				retvalue = obj.PathExists(XPath);
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (HasXPathCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					HasXPathCompleted(this, args);
				}
			}
			return retvalue;
		});
	}
	
	/// <summary>
	/// Loads the file into the component.
	/// </summary>
	public void LoadSchema(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Loads a schema file. The stored SchemaFormat value applies to it, and the default is
			// automatic detection.
			obj.ApplyOptions(fileName);
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of LoadSchema. Call this method to start an
	/// asynchronous loadschema job. When the job completes, the loadSchemaCompleted event
	/// will fire.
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
			EngineException exception = null;

			try {
				obj.ApplyOptions(fileName);
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (LoadSchemaCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					LoadSchemaCompleted(this, args);
				}
			}
		});
	}

	/// <summary>
	/// Loads the schema from the given stream.
	/// </summary>
	public void LoadSchemaStream(Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// The stream is adapted to the engine's stream type by StreamHelper before loading the
			// schema.
			obj.ApplyOptionsFromStream(StreamHelper.Wrap (schemaStream));
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of LoadSchemaStream. Call this method to start an
	/// asynchronous loadschemastream job. When the job completes, the loadSchemaStreamCompleted event
	/// will fire.
	/// </summary>
	public System.Threading.Tasks.Task LoadSchemaStreamAsync(Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		
		asyncMethodName = "LoadSchemaStreamAsync";
		
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;

			try {
				obj.ApplyOptionsFromStream(StreamHelper.Wrap (schemaStream));
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (LoadSchemaStreamCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					LoadSchemaStreamCompleted(this, args);
				}
			}
		});
	}

	/// <summary>
	/// Parse the document contained in InputFile (filename), InputData (string), or InputStream (stream).
	/// </summary>
	public void Parse() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Reads whichever input the engine has: InputFile, InputData or the stream set by
			// SetInputStream. Events fire synchronously on the calling thread.
			obj.Parse();
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of Parse. Call this method to start an
	/// asynchronous parse job. When the job completes, the parseCompleted event
	/// will fire.
	/// </summary>
	public System.Threading.Tasks.Task ParseAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		
		asyncMethodName = "ParseAsync";
		
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;

			try {
				obj.Parse();
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (ParseCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					ParseCompleted(this, args);
				}
			}
		});
	}
	
	/// <summary>
	/// Resets the component to its initial state.
	/// </summary>
	public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Returns the engine to its initial state.
			obj.Reset();
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// Sets the input stream for a parse operation.
	/// </summary>
	public void SetInputStream(Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Only the source is set here. Parsing happens when Parse is called.
			obj.SetInputSource(StreamHelper.Wrap (inputStream));
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of SetInputStream. Call this method to start an
	/// asynchronous setinputstream job. When the job completes, the setInputStreamCompleted event
	/// will fire.
	/// </summary>
	public System.Threading.Tasks.Task SetInputStreamAsync(Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		
		asyncMethodName = "SetInputStreamAsync";
		
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;

			try {
				obj.SetInputSource(StreamHelper.Wrap (inputStream));
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (SetInputStreamCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					SetInputStreamCompleted(this, args);
				}
			}
		});
	}

	/// <summary>
	/// Indicates whether the XPath exists and sets the current element to the XPath.
	/// </summary>
	public bool TryXPath(string xpath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			// Returns whether the path exists and moves the current selection to it, so the X*
			// properties then describe that segment.
			return obj.CanNavigateTo(xpath);
		} catch (EngineException __ex) {
			throw new IPWorksEDIEdifactreaderException(__ex);
		}
	}
	
	/// <summary>
	/// This method is the asynchronous version of TryXPath. Call this method to start an
	/// asynchronous tryxpath job. When the job completes, the tryXPathCompleted event
	/// will fire.
	/// </summary>
	public System.Threading.Tasks.Task<bool> TryXPathAsync(string xpath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		
		asyncMethodName = "TryXPathAsync";
		
		// Same rule as HasXPathAsync: false can mean "no such path" or a failed call. Only the
		// Completed event's error fields tell them apart.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException exception = null;
			bool retvalue = false;

			try {
				retvalue = obj.CanNavigateTo(xpath);
			}
			catch(EngineException ex) {
				exception = ex;
			}
			finally {
				asyncMethodName = "";
				if (TryXPathCompleted != null) {
					EdifactreaderAsyncCompletedEventArgs args = new EdifactreaderAsyncCompletedEventArgs();
					if (exception != null) {
						args._ErrorCode = exception.GetCode();
						args._Description = exception.GetDescription();
					}
					
					TryXPathCompleted(this, args);
				}
			}
			return retvalue;
		});
	}

	
	#endregion
}
	
}
