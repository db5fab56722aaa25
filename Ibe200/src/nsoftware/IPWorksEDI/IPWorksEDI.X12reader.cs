/*
 * Wraps an EdiReaderCore in a Component and exposes its parsing, schema and path calls, and its
 * callbacks, as .NET events. The constructor hands the core this object as host plus a lock
 * object. Each Fire method builds a fresh args object carrying the core's current charset, and a
 * subscriber's exception becomes an EngineException with code -1 that is handed back to the core
 * through SetEventError. Most members forward to one core call and rethrow EngineException as
 * IPWorksEDIX12readerException. Each Async method runs that call through Task.Run, allows one such
 * call at a time, and reports an EngineException through its Completed event instead of faulting
 * the task.
 */
using Ibe200.Database;
using Core;
using System;
using System.IO;
using System.ComponentModel;
using System.Security;
using System.Threading.Tasks;
using System.Reflection;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// A component that reads X12 data and delivers it via events.
	///
	/// <para><b>Input</b></para>
	/// 
	/// <para> To read EDI data from a file, set the <see cref="InputFile"/> property
	/// to the full path of the file.</para>
	/// 
	/// <para> To read EDI data from a stream, call the <see cref="SetInputStream"/> method to
	/// configure the component with the input EDI data, then call the <see cref="Parse"/> method.</para>
	/// 
	/// <para> To load a schema use the <see cref="LoadSchema"/> method.</para>
	/// 
	/// <para><b>Handling Events</b></para>
	/// 
	/// <para> As the data is parsed, the component fires events for the start and end of interchanges,
	///   functional groups, transactions and loops, for each segment, and for warnings and errors.</para>
	/// 
	/// <para><b>Getting the parsed data</b></para>
	/// 
	/// <para>Segment-level data can be accessed via the properties of the component. The <see cref="XSegment"/> property identifies
	/// the current segment.</para>
	/// </summary>
	public class X12reader : Component , IEdiReaderHost, IEdiParserEvents{

		    #region Fields
			
		/// <summary>
		/// The engine that every property and method forwards to. It is built once in the
		/// constructor, receives this object as its host and the lock below, and MyDispose disposes
		/// it.
		/// </summary>
		private EdiReaderCore obj;
		/// <summary>
		/// Lock object created before the core and passed to it in the constructor; SyncRoot reads
		/// and writes the core's sync root rather than this field directly.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime key. Null or empty means none was supplied, and in that case the RuntimeLicense
		/// getter asks LicenseManager for one and caches the answer here.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true once the license check has run, so each public method calls DoLicenseCheck
		/// only when nothing has run it yet. The constructor sets it right away when given a
		/// non-empty key.
		/// </summary>
		private bool rtk_pass = false;
		private Object uiContext; //ui form object, possibly null
        private static bool IsAndroid; //android platform detected
        private static Assembly UIAssembly; //UIAssembly to use in managed callbacks from native code
		#endregion
		#region Constructors
		/// <summary>
		/// Passes an empty key, so no license check runs during construction; it is deferred to the
		/// first public method call.
		/// </summary>
		public X12reader() : this(""){
		}
		
		/// <summary>
		/// Chains to the key constructor first, so the core already exists when uiContext is
		/// stored.
		/// </summary>
		public X12reader(Object context): this(""){
			this.uiContext = context;
		}
		
		/// <summary>
		/// Name of the Async method now running, or empty when none is. Every Async method throws
		/// InvalidOperationException while it is non-empty. Its task clears it in a finally block
		/// before raising the Completed event, so a Completed handler may start another Async call.
		/// </summary>
		private string asyncMethodName = "";
		/// <summary>
		/// Puts the core into its starting state in this order: mode 0, empty input data, schema
		/// format 0 and an empty path. An EngineException from any step is swallowed, and the steps
		/// after the failing one do not run.
		/// </summary>
		public X12reader(string rtk) {
			try {
				this.syncObj = new object();
				this.obj = new EdiReaderCore(this, this.syncObj);
				this.obj.SetMode2(0);
				this.obj.SetExtraData("");
				this.obj.SetPosition(0);
				this.obj.ValidatePath("");
			}
			catch (EngineException e) {
			}
			// A null or empty key leaves the check to the first method call. A non-empty key is
			// stored and checked here, and the flag is then set.
			if(rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}
		#endregion
		private void MyDispose() {
			this.obj.Dispose();
		}

		/// <summary>
		/// Disposes the core before the Component base; the finally block makes base.Dispose run
		/// even when the core's Dispose throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// Checks the stored key through LicenseManager for this type. A LicenseException is not
		/// rethrown; its message and a title go to ShowTrialDialog, and the flag is set so the
		/// check is not repeated.
		/// </summary>
		private void DoLicenseCheck()
		{
			try {
				LicenseManager.CheckLicense(((Int32) 60),typeof(X12reader),this.rtk);
			} catch (LicenseException e) {
				string title = "IPWorks EDI 2020 (X12reader)" ;
				string error = e.Message;
				ShowTrialDialog(error, title);
				rtk_pass = true;
			}
		}
		private void ShowTrialDialog(string error, string title)
		{
		}
		#region Properties
		[ DefaultValue("")]
		[ Category("X12Reader")]
		[ Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense{
			// Returns a stored non-empty key as is. Otherwise it queries LicenseManager and caches
			// the result in rtk, and an exception or a null result both come back as an empty
			// string.
			get {
				if (this.rtk != null && this.rtk.Length > 0) { 
					return this.rtk;
				}
				try {
					int ret_code = 0;
					this.rtk = LicenseManager.GetRuntimeLicense(((Int32) 60),typeof(X12reader),ref ret_code);
				}
				catch (Exception e) {
				}
				return ( this.rtk != null ) ? this.rtk : "";
			}
			// Null or empty values leave the key unchanged, so setting "ABC" and then "" keeps
			// "ABC". The value "-" is first stored and then cleared to null, so the next get
			// queries LicenseManager again.
			set{
				if (value != null && value.Length > 0) {
					this.rtk = value;
				}
				if ( value == "-" ) {
					this.rtk = null;
				}
			}
		}
		
		/// <summary>
		/// Information about the component. Click to visit the product web page.
		/// </summary>
		
		[ DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
		[ Description("Information about the component. Click to visit the product web page.")]
		public string About{
			// Returns a fixed build string; the setter discards whatever is assigned.
			get{ return "IPWorks EDI 2020 [Build 8162]";}
			set{}
		}
		
		#endregion  		
		#region Events
		
		/// <summary>
		/// Fires whenever a control segment is read that marks the end of a functional group.
		/// </summary>
		
		[ Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
		/// <summary>
		/// Raises OnEndFunctionalGroup. No args object is built when there are no subscribers. The
		/// charset is captured now, so FullSegment is converted with it when the handler reads it.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndFunctionalGroup != null) {
				X12readerEndFunctionalGroupEventArgs e = new X12readerEndFunctionalGroupEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;
				try {
					OnEndFunctionalGroup(this, e);
				}
				catch (Exception exc) {
					// The subscriber's exception is not rethrown here. It is wrapped with code -1
					// and its message, reported to OnError subscribers, and passed to the core
					// with SetEventError.
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		
		[ Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndInterchangeHandler OnEndInterchange;
		/// <summary>
		/// Same pattern as FireEndFunctionalGroup but without a count. Tag and ControlNumber reach
		/// the handler unconverted; FullSegment is converted when read.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnEndInterchange != null) {
				X12readerEndInterchangeEventArgs e = new X12readerEndInterchangeEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;
				try {
					OnEndInterchange(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the EndInterchange event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires when the end of a loop is detected in a transaction set.
		/// </summary>
		
		[ Description("Fires when the end of a loop is detected in a transaction set.")]
		public event OnEndLoopHandler OnEndLoop;
		/// <summary>
		/// Takes no parameters, so the args it builds carry only the captured charset.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireEndLoop() {
			if (OnEndLoop != null) {
				X12readerEndLoopEventArgs e = new X12readerEndLoopEventArgs(); 
				e.Charset = this.obj.GetCharset();
				try {
					OnEndLoop(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the EndLoop event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a control segment is read that marks the end of a transaction.
		/// </summary>
		
		[ Description("Fires whenever a control segment is read that marks the end of a transaction.")]
		public event OnEndTransactionHandler OnEndTransaction;
		/// <summary>
		/// Count is copied as received. As in the other Fire methods, a handler exception ends up
		/// both in OnError and in the core through SetEventError.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndTransaction != null) {
				X12readerEndTransactionEventArgs e = new X12readerEndTransactionEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;
				try {
					OnEndTransaction(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the EndTransaction event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		
		[ Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire methods, a handler exception here goes to SetEventError without
		/// passing through ReportEventError, so OnError is not invoked again for a failure in its
		/// own handler.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				X12readerErrorEventArgs e = new X12readerErrorEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the Error event handler: " + exc.Message);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a new transaction set is encountered and no schema is found for it. 
		/// </summary>
		
		[ Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
		public event OnResolveSchemaHandler OnResolveSchema;
		/// <summary>
		/// Raises OnResolveSchema with the transaction code and standard version. Neither value
		/// goes through charset conversion on the args.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireResolveSchema(string transactionCode, string standardVersion) {
			if (OnResolveSchema != null) {
				X12readerResolveSchemaEventArgs e = new X12readerResolveSchemaEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._TransactionCode = transactionCode;
				e._StandardVersion = standardVersion;
				try {
					OnResolveSchema(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the ResolveSchema event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a data segment in a transaction set is read.
		/// </summary>
		
		[ Description("Fires whenever a data segment in a transaction set is read.")]
		public event OnSegmentHandler OnSegment;
		/// <summary>
		/// Tag, Name and LoopName are handed over as received; only FullSegment is re-encoded, and
		/// that happens when the handler reads it.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireSegment(string tag, string name, string loopName, string fullSegment) {
			if (OnSegment != null) {
				X12readerSegmentEventArgs e = new X12readerSegmentEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._Name = name;
				e._LoopName = loopName;
				e._FullSegment = fullSegment;
				try {
					OnSegment(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the Segment event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a control segment is read that marks the start of a functional group.
		/// </summary>
		
		[ Description("Fires whenever a control segment is read that marks the start of a functional group.")]
		public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
		/// <summary>
		/// Mirrors FireEndFunctionalGroup without the count argument. An empty subscriber list
		/// means no args are built and nothing is reported.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
			if (OnStartFunctionalGroup != null) {
				X12readerStartFunctionalGroupEventArgs e = new X12readerStartFunctionalGroupEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;
				try {
					OnStartFunctionalGroup(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a control segment is read that marks the start of an interchange.
		/// </summary>
		
		[ Description("Fires whenever a control segment is read that marks the start of an interchange.")]
		public event OnStartInterchangeHandler OnStartInterchange;
		/// <summary>
		/// Carries the interchange's tag, control number and full segment text. Only FullSegment
		/// passes through the args' charset conversion.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnStartInterchange != null) {
				X12readerStartInterchangeEventArgs e = new X12readerStartInterchangeEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;
				try {
					OnStartInterchange(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the StartInterchange event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires when the starting of a loop is detected in a transaction set.
		/// </summary>
		
		[ Description("Fires when the starting of a loop is detected in a transaction set.")]
		public event OnStartLoopHandler OnStartLoop;
		/// <summary>
		/// The loop name is converted with the captured charset each time the handler reads Name.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireStartLoop(string name) {
			if (OnStartLoop != null) {
				X12readerStartLoopEventArgs e = new X12readerStartLoopEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Name = name;
				try {
					OnStartLoop(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the StartLoop event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a control segment is read that marks the start of a transaction.
		/// </summary>
		
		[ Description("Fires whenever a control segment is read that marks the start of a transaction.")]
		public event OnStartTransactionHandler OnStartTransaction;
		/// <summary>
		/// Code and FullSegment are both charset-converted on read; Tag and ControlNumber are not.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
			if (OnStartTransaction != null) {
				X12readerStartTransactionEventArgs e = new X12readerStartTransactionEventArgs(); 
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Code = code;
				e._FullSegment = fullSegment;
				try {
					OnStartTransaction(this, e);
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the StartTransaction event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Fires whenever a validation warning is encountered.
		/// </summary>
		
		[ Description("Fires whenever a validation warning is encountered.")]
		public event OnWarningHandler OnWarning;
		/// <summary>
		/// Copies all eight warning values onto the args, and only Message is charset-converted
		/// when read.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Never)]
		public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
			if (OnWarning != null) {
				X12readerWarningEventArgs e = new X12readerWarningEventArgs(); 
				e.Charset = this.obj.GetCharset();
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
				}
				catch (Exception exc) {
					EngineException ce = new EngineException(exc, -1, "An unhandled error occurred in the Warning event handler: " + exc.Message);
					ReportEventError(ce);
obj.SetEventError(ce);
				}
			}
		}
		/// <summary>
		/// Builds its own error args from the EngineException's code and description and invokes
		/// OnError directly, outside any try block.
		/// </summary>
		private void ReportEventError(EngineException ce)
		{
			if (OnError != null)
			{
				X12readerErrorEventArgs e = new X12readerErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>
		/// Each Completed event is raised on the worker thread of its Async method after
		/// asyncMethodName has been cleared. ErrorCode and Description are set only when an
		/// EngineException was caught.
		/// </summary>
		public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
		public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
		public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
		public event OnFlushCompletedHandler FlushCompleted;
		public event OnGenerateAckCompletedHandler GenerateAckCompleted;
		public event OnHasXPathCompletedHandler HasXPathCompleted;
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
		public event OnParseCompletedHandler ParseCompleted;
		public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
		public event OnTryXPathCompletedHandler TryXPathCompleted;

		#endregion
		#region Runtime Properties

		/// <summary>
		/// An object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot
		{
			// Reads the core's sync root, which the constructor seeded with syncObj through the
			// core's constructor.
			get
			{
				return this.obj.GetSyncRoot();
			}
			// Replaces the core's sync root; nothing here prevents assigning null.
			set
			{
				this.obj.SetSyncRoot(value);
			}
		}
		
		/// <summary>
		/// When True, an internal object model of the EDI document is created.
		/// </summary>
		[Category("X12Reader")]
		[Description("When True, an internal object model of the EDI document is created.")]
		[DefaultValue(X12readerBuildDOMs.bdEntireDocument)]
		public X12readerBuildDOMs BuildDOM {
			// Casts the core's mode integer to X12readerBuildDOMs without a range check, so a
			// value outside the enum comes back as an unnamed enum value. The constructor writes
			// 0.
			get {
				try {
					return (X12readerBuildDOMs)(this.obj.GetMode2());
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
			// Writes the enum's integer value into the core's mode slot.
			set {
				try {
					this.obj.SetMode2((Int32) value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The version of the EDI specification.
		/// </summary>
		[Category("X12Reader")]
		[Description("The version of the EDI specification.")]
		[DefaultValue("")]
		public string EDIStandardVersion {
			// Read-only; the value comes from the core's GetStrategyName.
			get {
				try {
					return this.obj.GetStrategyName();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// Extra data that has not been parsed by the component.
		/// </summary>
		[Category("X12Reader")]
		[Description("Extra data that has not been parsed by the component.")]
		[DefaultValue("")]
		public string ExtraData {
			// Read-only; returns the core's GetPendingSegmentText.
			get {
				try {
					return this.obj.GetPendingSegmentText();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The data to parse.
		/// </summary>
		[Category("X12Reader")]
		[Description("The data to parse.")]
		[DefaultValue("")]
		public string InputData {
			// Kept in the core as its extra-data string, which the constructor sets to empty.
			get {
				try {
					return this.obj.GetExtraData();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
			// The value goes to the core's SetExtraData unchanged. Null is passed through, since
			// no check happens here.
			set {
				try {
					this.obj.SetExtraData(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The file to parse.
		/// </summary>
		[Category("X12Reader")]
		[Description("The file to parse.")]
		[DefaultValue("")]
		public string InputFile {
			// The path is stored in the core and read back from it, not kept in a field of this
			// class.
			get {
				try {
					return this.obj.GetInputFilePath();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
			// Passes the path to the core unchanged. An EngineException from the core surfaces as
			// IPWorksEDIX12readerException.
			set {
				try {
					this.obj.SetInputFilePath(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// Current offset of the document being parsed.
		/// </summary>
		[Category("X12Reader")]
		[Description("Current offset of the document being parsed.")]
		[DefaultValue(0L)]
		public long Offset {
			// Count of characters the core has read so far, returned as a 64-bit value.
			get {
				try {
					return this.obj.GetCharactersRead();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The format of the schema file.
		/// </summary>
		[Category("X12Reader")]
		[Description("The format of the schema file.")]
		[DefaultValue(X12readerSchemaFormats.schemaAutomatic)]
		public X12readerSchemaFormats SchemaFormat {
			// Held in the core's position slot as the enum's integer value, which the constructor
			// sets to 0. The getter casts it back without a range check.
			get {
				try {
					return (X12readerSchemaFormats)(this.obj.GetPosition());
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
			set {
				try {
					this.obj.SetPosition((Int32) value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// Number of child elements of the current segment.
		/// </summary>
		[Category("X12Reader")]
		[Description("Number of child elements of the current segment.")]
		[DefaultValue(0)]
		public int XChildren {
			// Child count of the node the core currently has selected.
			get {
				try {
					return this.obj.GetSelectedNodeChildCount();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// Collection of elements in the current EDI segment.
		/// </summary>
		[Category("X12Reader")]
		[Description("Collection of elements in the current EDI segment.")]
		public EDIElementList XElements {
			// Builds a new EDIElementList around the core's segment collection on every read.
			get {
				try {
					return new EDIElementList(this.obj.GetSegmentCollection(), true);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// Provides a way to point to a specific segment in the document.
		/// </summary>
		[Category("X12Reader")]
		[Description("Provides a way to point to a specific segment in the document.")]
		[DefaultValue("")]
		public string XPath {
			// Reading returns the core's current path.
			get {
				try {
					return this.obj.GetCurrentPath();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
			// Writing calls the core's ValidatePath with the new value; the constructor writes an
			// empty path the same way.
			set {
				try {
					this.obj.ValidatePath(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The name of the current segment.
		/// </summary>
		[Category("X12Reader")]
		[Description("The name of the current segment.")]
		[DefaultValue("")]
		public string XSegment {
			// Name of the node the core has selected.
			get {
				try {
					return this.obj.GetSelectedNodeName();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The number of the current segment.
		/// </summary>
		[Category("X12Reader")]
		[Description("The number of the current segment.")]
		[DefaultValue(0)]
		public int XSegmentNumber {
			// Index of the segment the core has selected.
			get {
				try {
					return this.obj.GetSelectedSegmentIndex();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// Indicates the current segment type.
		/// </summary>
		[Category("X12Reader")]
		[Description("Indicates the current segment type.")]
		[DefaultValue(X12readerXSegmentTypes.stNone)]
		public X12readerXSegmentTypes XSegmentType {
			// The core's node-type integer is cast to X12readerXSegmentTypes without a range
			// check.
			get {
				try {
					return (X12readerXSegmentTypes)(this.obj.GetSelectedNodeType());
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The tag of the current segment.
		/// </summary>
		[Category("X12Reader")]
		[Description("The tag of the current segment.")]
		[DefaultValue("")]
		public string XTag {
			// Tag of the node the core has selected.
			get {
				try {
					return this.obj.GetSelectedNodeTag();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		/// <summary>
		/// The transaction code of the current segment.
		/// </summary>
		[Category("X12Reader")]
		[Description("The transaction code of the current segment.")]
		[DefaultValue("")]
		public string XTransactionCode {
			// Taken from the core's selected-node text.
			get {
				try {
					return this.obj.GetSelectedNodeText();
				}
				catch (EngineException ex) {
					throw new IPWorksEDIX12readerException(ex);
				}
			}
		}
		
		#endregion
		#region Methods
		/// <summary>
		/// Compiles a schema into binary format.
		/// </summary>
		public void CompileSchema(string xsdSchema, string binSchema)  {
			// Runs the license check only if nothing has run it yet; every later call skips it.
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Passes both paths to the core unchanged; neither is checked for null or empty
				// here.
				this.obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Compiles a schema into binary format.
		/// </summary>
		public Task CompileSchemaAsync(string xsdSchema, string binSchema)
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			// The check and the assignment below run on the caller's thread, so the name is set
			// before the worker starts. A second call made before the task clears it throws at
			// once.
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "CompileSchemaAsync";
			// EngineException is caught inside the task, so awaiting it succeeds even when
			// compiling failed. The failure shows only in CompileSchemaCompleted's ErrorCode and
			// Description. Other exception types still fault the task.
			return Task.Run(
			() => {
				EngineException ex = null;
				try {
					this.obj.BuildLoopReference(xsdSchema, binSchema);
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (CompileSchemaCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						CompileSchemaCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Returns or applies the given configuration.
		/// </summary>
		public string Config(string configurationString) {
				// These four keys are matched exactly and case-sensitively and answered without
				// the license check or the core. For example, "buildinfo" falls through to the
				// core.
				if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
				if (configurationString == "BuildInfo") return "20.0.8162";
				if (configurationString == "MajorVersion") return "20";
				if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(((Int32) 60),typeof(X12reader),rtk,"");
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Any other string goes to the core after the license check.
				return this.obj.Config(configurationString);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Displays an XML representation of the schema in use.
		/// </summary>
		public string DisplaySchemaInfo()  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Returns the core's printed schema text.
				return this.obj.GetPrintedSchemas();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Displays an XML representation of the schema in use.
		/// </summary>
		public Task<string> DisplaySchemaInfoAsync()
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "DisplaySchemaInfoAsync";
			// The task's result is null when the core threw an EngineException, because ret keeps
			// its initial value.
			return Task.Run<string>(
			() => {
				string ret = null;
				EngineException ex = null;
				try {
					ret = this.obj.GetPrintedSchemas();
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (DisplaySchemaInfoCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DisplaySchemaInfoCompleted(this, e);
					}
				}
				return ret;
			});
		}
		
		/// <summary>
		/// Displays an XML representation of the parsed data.
		/// </summary>
		public string DisplayXMLInfo()  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Returns the core's XML rendering of the parsed document.
				return this.obj.GetDocumentXml();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Displays an XML representation of the parsed data.
		/// </summary>
		public Task<string> DisplayXMLInfoAsync()
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "DisplayXMLInfoAsync";
			// As in DisplaySchemaInfoAsync, a failure gives a null result, with the error code
			// carried only by DisplayXMLInfoCompleted.
			return Task.Run<string>(
			() => {
				string ret = null;
				EngineException ex = null;
				try {
					ret = this.obj.GetDocumentXml();
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (DisplayXMLInfoCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						DisplayXMLInfoCompleted(this, e);
					}
				}
				return ret;
			});
		}
		
		/// <summary>
		/// Flushes accumulated ExtraData.
		/// </summary>
		public void Flush()  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Delegates to the core's CheckDocumentComplete, and an EngineException it raises
				// is rethrown as IPWorksEDIX12readerException.
				this.obj.CheckDocumentComplete();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Flushes accumulated ExtraData.
		/// </summary>
		public Task FlushAsync()
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "FlushAsync";
			// Has no result value, so a caught EngineException shows only in FlushCompleted.
			return Task.Run(
			() => {
				EngineException ex = null;
				try {
					this.obj.CheckDocumentComplete();
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (FlushCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						FlushCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Generates an acknowledgment for the most recently parsed transaction.
		/// </summary>
		public string GenerateAck()  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return this.obj.ThrowNotImplemented();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Generates an acknowledgment for the most recently parsed transaction.
		/// </summary>
		public Task<string> GenerateAckAsync()
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "GenerateAckAsync";
			return Task.Run<string>(
			() => {
				string ret = null;
				EngineException ex = null;
				try {
					ret = this.obj.ThrowNotImplemented();
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (GenerateAckCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						GenerateAckCompleted(this, e);
					}
				}
				return ret;
			});
		}
		/// <summary>
		/// Returns true if the current object has the specified XPath.
		/// </summary>
		/// <param name="XPath">The XPath to test.</param>
		public bool HasXPath(string XPath)  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The parameter shares its name with the XPath property, so XPath inside this
				// method means the argument, not the property.
				return this.obj.PathExists(XPath);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Returns true if the current object has the specified XPath.
		/// </summary>
		/// <param name="XPath">The XPath to test.</param>
		public Task<bool> HasXPathAsync(string XPath)
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "HasXPathAsync";
			return Task.Run<bool>(
			() => {
				// A failed check and a path that does not exist both give false as the task
				// result. Only HasXPathCompleted's ErrorCode tells them apart.
				bool ret = false;
				EngineException ex = null;
				try {
					ret = this.obj.PathExists(XPath);
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (HasXPathCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						HasXPathCompleted(this, e);
					}
				}
				return ret;
			});
		}
		/// <summary>
		/// Loads the specified schema into memory.
		/// </summary>
		public void LoadSchema(string fileName)  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Hands the file name to the core's ApplyOptions.
				this.obj.ApplyOptions(fileName);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Loads the specified schema into memory.
		/// </summary>
		public Task LoadSchemaAsync(string fileName)
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "LoadSchemaAsync";
			// Runs ApplyOptions on a pool thread; the file name is captured by the lambda and read
			// when the task runs.
			return Task.Run(
			() => {
				EngineException ex = null;
				try {
					this.obj.ApplyOptions(fileName);
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (LoadSchemaCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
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
		/// Loads the specified schema from a stream.
		/// </summary>
		public void LoadSchemaStream(Stream schemaStream)  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Wraps the .NET stream with StreamHelper before handing it to the core.
				this.obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Loads the specified schema from a stream.
		/// </summary>
		public Task LoadSchemaStreamAsync(Stream schemaStream)
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "LoadSchemaStreamAsync";
			return Task.Run(
			() => {
				EngineException ex = null;
				try {
					// The stream is wrapped only when the task runs, which may be after this
					// method has returned, so it must still be open then.
					this.obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (LoadSchemaStreamCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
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
		/// Parses the input data.
		/// </summary>
		public void Parse()  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the core's Parse, and an EngineException becomes
				// IPWorksEDIX12readerException.
				this.obj.Parse();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Parses the input data.
		/// </summary>
		public Task ParseAsync()
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "ParseAsync";
			// Any event the core raises during this Parse call is raised on the pool thread
			// running the task, not on the caller's thread.
			return Task.Run(
			() => {
				EngineException ex = null;
				try {
					this.obj.Parse();
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (ParseCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						ParseCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Resets the state of the component.
		/// </summary>
		public void Reset()  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Has no Async counterpart and does not consult asyncMethodName.
				this.obj.Reset();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		/// <summary>
		/// Sets the input stream to be parsed.
		/// </summary>
		public void SetInputStream(Stream inputStream)  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Wraps the stream with StreamHelper and sets it as the core's input source.
				this.obj.SetInputSource(StreamHelper.Wrap(inputStream));
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Sets the input stream to be parsed.
		/// </summary>
		public Task SetInputStreamAsync(Stream inputStream)
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "SetInputStreamAsync";
			// As with LoadSchemaStreamAsync, the stream is wrapped on the worker thread when the
			// task runs.
			return Task.Run(
			() => {
				EngineException ex = null;
				try {
					this.obj.SetInputSource(StreamHelper.Wrap(inputStream));
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (SetInputStreamCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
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
		/// Tests validity of an XPath to the current document.
		/// </summary>
		public bool TryXPath(string xpath)  {
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Asks the core's CanNavigateTo whether the path can be reached in the current
				// document.
				return this.obj.CanNavigateTo(xpath);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIX12readerException(ex);
			}
		}
		
		/// <summary>
		/// Tests validity of an XPath to the current document.
		/// </summary>
		public Task<bool> TryXPathAsync(string xpath)
		{
			if (!this.rtk_pass)
			{
				DoLicenseCheck();
				this.rtk_pass = true;
			}
			if (this.asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to \'" + this.asyncMethodName + "\' has not yet completed.");
			}
			this.asyncMethodName = "TryXPathAsync";
			return Task.Run<bool>(
			() => {
				// false is also the result when the core threw, so TryXPathCompleted's ErrorCode
				// is the only sign of a failure.
				bool ret = false;
				EngineException ex = null;
				try {
					ret = this.obj.CanNavigateTo(xpath);
				}
				catch (EngineException tex) {
					ex = tex;
				}
				finally {
					this.asyncMethodName = "";
					if (TryXPathCompleted != null) {
						X12readerAsyncCompletedEventArgs e = new X12readerAsyncCompletedEventArgs();
						if (ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
						}
						TryXPathCompleted(this, e);
					}
				}
				return ret;
			});
		}
		#endregion
		#region Delegates
		/// <summary>
		/// All Completed handlers share X12readerAsyncCompletedEventArgs, while each parse event
		/// has its own args type.
		/// </summary>
		public delegate void OnCompileSchemaCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnDisplayXMLInfoCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnEndFunctionalGroupHandler(object sender, X12readerEndFunctionalGroupEventArgs e);
		public delegate void OnEndInterchangeHandler(object sender, X12readerEndInterchangeEventArgs e);
		public delegate void OnEndLoopHandler(object sender, X12readerEndLoopEventArgs e);
		public delegate void OnEndTransactionHandler(object sender, X12readerEndTransactionEventArgs e);
		public delegate void OnErrorHandler(object sender, X12readerErrorEventArgs e);
		public delegate void OnFlushCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnGenerateAckCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnHasXPathCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnLoadSchemaCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnParseCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnResolveSchemaHandler(object sender, X12readerResolveSchemaEventArgs e);
		public delegate void OnSegmentHandler(object sender, X12readerSegmentEventArgs e);
		public delegate void OnSetInputStreamCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnStartFunctionalGroupHandler(object sender, X12readerStartFunctionalGroupEventArgs e);
		public delegate void OnStartInterchangeHandler(object sender, X12readerStartInterchangeEventArgs e);
		public delegate void OnStartLoopHandler(object sender, X12readerStartLoopEventArgs e);
		public delegate void OnStartTransactionHandler(object sender, X12readerStartTransactionEventArgs e);
		public delegate void OnTryXPathCompletedHandler(object sender, X12readerAsyncCompletedEventArgs e);
		public delegate void OnWarningHandler(object sender, X12readerWarningEventArgs e);
		#endregion

	}
}
