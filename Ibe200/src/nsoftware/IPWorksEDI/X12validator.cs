/*
 * Exposes an Engine instance as a designer-friendly Component with properties, synchronous
 * methods, Task-based methods and events. Every property accessor and method forwards to the
 * Engine and rethrows an EngineException as IPWorksEDIX12validatorException. The public Fire*
 * methods build event-args objects, stamp them with the engine's charset and raise the matching
 * event. An exception thrown by a handler is routed to OnError and stored on the engine with
 * SetEventError. Each public method, apart from Config's four fixed keys, first runs
 * DoLicenseCheck once, tracked by rtk_pass. The Async variants run the same engine call through
 * Task.Run, allow one pending call at a time and report an EngineException through a *Completed
 * event.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	using System.ComponentModel;
	using Ibe200.Database;
	using Core;
	using System.Threading.Tasks;
	using System.Linq;

	/// <summary>
	/// Passes itself to the Engine constructor as the host, so the engine holds a reference back to
	/// this instance. The Fire* methods are public but hidden from editors with
	/// EditorBrowsable(Never), and they form the route by which parse events reach subscribers.
	/// </summary>
	public class X12validator : System.ComponentModel.Component, IComponentHost, IEdiEvents {

		/// <summary>
		/// The single Engine behind the component, created in the constructor and shared by every
		/// property, method and Fire* call, which reads its charset. Dispose releases it.
		/// </summary>
		private Engine obj;
		/// <summary>
		/// Lock object handed to the Engine constructor. SyncRoot goes through the engine's
		/// GetSyncRoot and SetSyncRoot, not through this field.
		/// </summary>
		private Object syncObj;

		/// <summary>
		/// Runtime license key. It is set by the string constructor or the RuntimeLicense setter,
		/// or filled lazily by the RuntimeLicense getter, and is passed to CheckLicense and
		/// GetLicenseInfo.
		/// </summary>
		private String rtk;
		/// <summary>
		/// Becomes true once DoLicenseCheck has run, whether or not it caught a LicenseException,
		/// so each later method call skips the check.
		/// </summary>
		private bool rtk_pass = false;
		private Object uiContext;
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

		/// <summary>
		/// Chains to the string constructor with an empty key, so no license check happens here; it
		/// runs on the first method call instead.
		/// </summary>
		public X12validator() : this("") { }
		/// <summary>
		/// Also chains with an empty key, then keeps the supplied context object.
		/// </summary>
		public X12validator(Object context) : this("")
		{
			uiContext = context;
		}

		/// <summary>
		/// Name of the Async call whose task is still running, or empty when none is. It is set
		/// before Task.Run and cleared in that task's finally block. While it is non-empty, every
		/// other *Async method throws InvalidOperationException. The synchronous methods don't look
		/// at it.
		/// </summary>
		private String asyncMethodName = "";

		/// <summary>
		/// Builds the engine first and runs the license check only when a key is given, so a
		/// keyless instance defers the check to its first method call.
		/// </summary>
		public X12validator(String rtk)
		{
			try { 
				// The sync object must exist before the Engine, which receives it at construction.
				syncObj = new Object();
				obj = new Engine(this, syncObj);
				// Starts with InputData empty and SchemaFormat as the enum value for 0, the same
				// stores the InputData and SchemaFormat properties use.
				obj.SetExtraData("");
				obj.SetPosition(0);
			} catch (EngineException _ex) {}
			// A null or empty key skips the check. For example, new X12validator("") leaves rtk
			// null and rtk_pass false.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				// Set after the check so that no method repeats it for this instance.
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine. Called only from Dispose.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// The finally block makes base.Dispose run even if disposing the engine throws. The engine
		/// is disposed whatever the disposing flag says.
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
		/// Checks the key against LicenseManager using the constant 35, the same value
		/// GetRuntimeLicense and GetLicenseInfo receive. A LicenseException is caught: its message
		/// goes to ShowTrialDialog and rtk_pass is set. Any other exception type propagates to the
		/// calling method.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Ibe200.Database.LicenseManager.CheckLicense(35, typeof(X12validator), rtk);
			} catch (Ibe200.Database.LicenseException _ex) {
				string title = "IPWorks EDI 2020 (X12validator)";

				string message = _ex.Message;
				ShowTrialDialog(message, title);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(String error, String title) {
			;
		}


		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[DefaultValue("")]
		[Category("X12Validator")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns the cached key if it is non-empty. Otherwise it asks LicenseManager and
			// caches the answer in rtk. A null answer or any exception yields "", and rtk stays
			// null in that case.
			get {
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				}
				try
				{
					int mtc = 0;
					rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(35, typeof(X12validator), ref mtc);
					if (rtk != null) {
						return rtk;
					}
				}
				catch (Exception _ex) {}
				return "";
			}
			// Null or "" leaves the current key in place. "-" first passes the length test and
			// becomes rtk, then the next test resets rtk to null, so the next get derives the key
			// again.
			set {
				if (value != null && value.Length > 0) 
					rtk = value;
				if (value == "-") 
					rtk = null;
			}
		}



		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Returns a fixed string. The setter discards any value, so the property is read-only
			// in effect.
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set { return; }
		}
		/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event X12validator.OnEndFunctionalGroupHandler OnEndFunctionalGroup;
		/// <summary>
		/// Builds the args only when the event has subscribers, copies the engine charset and the
		/// segment data into them, and raises the event. A handler exception is wrapped with code
		/// -1, reported through OnError and stored on the engine; it isn't rethrown from here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
			// With no subscribers, nothing is built and the engine is never asked for its charset.
			if (OnEndFunctionalGroup != null) {
				X12validatorEndFunctionalGroupEventArgs e = new X12validatorEndFunctionalGroupEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;
				try {
					this.OnEndFunctionalGroup(this, e);
				}
				catch (Exception _ex) {
					// Code -1 marks a failure inside a handler; the original exception is kept as
					// the inner cause.
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + _ex.Message);
					ReportEventError(handlerError);
					// Stored on the engine after OnError has seen it, so the engine also receives
					// the handler failure.
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event X12validator.OnEndInterchangeHandler OnEndInterchange;
		/// <summary>
		/// Follows the same pattern as FireEndFunctionalGroup, without a count field.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnEndInterchange != null) {
				X12validatorEndInterchangeEventArgs e = new X12validatorEndInterchangeEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;
				try {
					this.OnEndInterchange(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires when the end of a loop is detected in a transaction set.</summary>
		[Description("Fires when the end of a loop is detected in a transaction set.")]
		public event X12validator.OnEndLoopHandler OnEndLoop;
		/// <summary>
		/// Carries no data of its own; subscribers get only the charset.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndLoop() {
			if (OnEndLoop != null) {
				X12validatorEndLoopEventArgs e = new X12validatorEndLoopEventArgs();
				

				e.Charset = obj.GetCharset();
				try {
					this.OnEndLoop(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the EndLoop event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
		[Description("Fires whenever a control segment is read that marks the end of a transaction.")]
		public event X12validator.OnEndTransactionHandler OnEndTransaction;
		/// <summary>
		/// Same pattern, including the count of items reported by the closing segment.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndTransaction != null) {
				X12validatorEndTransactionEventArgs e = new X12validatorEndTransactionEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;
				try {
					this.OnEndTransaction(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event X12validator.OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire* methods, its catch block skips ReportEventError, because that
		/// would invoke the same OnError handler that just threw. The failure is only stored on the
		/// engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				X12validatorErrorEventArgs e = new X12validatorErrorEventArgs();
				

				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					this.OnError(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
		[Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
		public event X12validator.OnResolveSchemaHandler OnResolveSchema;
		/// <summary>
		/// Raised with the transaction code and standard version, giving a subscriber the chance to
		/// react when no schema matched; failures are handled as in the other Fire* methods.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResolveSchema(string transactionCode, string standardVersion) {
			if (OnResolveSchema != null) {
				X12validatorResolveSchemaEventArgs e = new X12validatorResolveSchemaEventArgs();
				

				e.Charset = obj.GetCharset();
				e._TransactionCode = transactionCode;
				e._StandardVersion = standardVersion;
				try {
					this.OnResolveSchema(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a data segment in a transaction set is read.</summary>
		[Description("Fires whenever a data segment in a transaction set is read.")]
		public event X12validator.OnSegmentHandler OnSegment;
		/// <summary>
		/// Passes the tag, name, enclosing loop name and full raw segment text for each data
		/// segment.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSegment(string tag, string name, string loopName, string fullSegment) {
			if (OnSegment != null) {
				X12validatorSegmentEventArgs e = new X12validatorSegmentEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._Name = name;
				e._LoopName = loopName;
				e._FullSegment = fullSegment;
				try {
					this.OnSegment(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the Segment event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a control segment is read that marks the start of a functional group.</summary>
		[Description("Fires whenever a control segment is read that marks the start of a functional group.")]
		public event X12validator.OnStartFunctionalGroupHandler OnStartFunctionalGroup;
		/// <summary>
		/// Same pattern as FireStartInterchange, for functional-group headers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
			if (OnStartFunctionalGroup != null) {
				X12validatorStartFunctionalGroupEventArgs e = new X12validatorStartFunctionalGroupEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;
				try {
					this.OnStartFunctionalGroup(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
		[Description("Fires whenever a control segment is read that marks the start of an interchange.")]
		public event X12validator.OnStartInterchangeHandler OnStartInterchange;
		/// <summary>
		/// Passes the tag, control number and full segment text of the interchange header.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnStartInterchange != null) {
				X12validatorStartInterchangeEventArgs e = new X12validatorStartInterchangeEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;
				try {
					this.OnStartInterchange(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires when the starting of a loop is detected in a transaction set.</summary>
		[Description("Fires when the starting of a loop is detected in a transaction set.")]
		public event X12validator.OnStartLoopHandler OnStartLoop;
		/// <summary>
		/// Passes only the loop name; FireEndLoop carries no name.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartLoop(string name) {
			if (OnStartLoop != null) {
				X12validatorStartLoopEventArgs e = new X12validatorStartLoopEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Name = name;
				try {
					this.OnStartLoop(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the StartLoop event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
		[Description("Fires whenever a control segment is read that marks the start of a transaction.")]
		public event X12validator.OnStartTransactionHandler OnStartTransaction;
		/// <summary>
		/// Also carries the transaction code from the header segment.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
			if (OnStartTransaction != null) {
				X12validatorStartTransactionEventArgs e = new X12validatorStartTransactionEventArgs();
				

				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Code = code;
				e._FullSegment = fullSegment;
				try {
					this.OnStartTransaction(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}
		/// <summary>Fires whenever a validation error is encountered.</summary>
		[Description("Fires whenever a validation error is encountered.")]
		public event X12validator.OnValidationErrorHandler OnValidationError;
		/// <summary>
		/// Copies the ten location and code values into the args. Segment number, element position,
		/// line and column let a subscriber find the fault in the input.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column) {
			if (OnValidationError != null) {
				X12validatorValidationErrorEventArgs e = new X12validatorValidationErrorEventArgs();
				

				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Message = message;
				e._SegmentNumber = segmentNumber;
				e._SegmentTag = segmentTag;
				e._TechnicalErrorCode = technicalErrorCode;
				e._SegmentErrorCode = segmentErrorCode;
				e._ElementErrorCode = elementErrorCode;
				e._ElementPosition = elementPosition;
				e._Line = line;
				e._Column = column;
				try {
					this.OnValidationError(this, e);
				}
				catch (Exception _ex) {
					EngineException handlerError = new EngineException(_ex, -1, "An unhandled error occurred in the ValidationError event handler: " + _ex.Message);
					ReportEventError(handlerError);
					obj.SetEventError(handlerError);
				}
			}
		}

		/// <summary>
		/// Turns a wrapped handler failure into an OnError event without a Charset. There is no
		/// try/catch here, so an exception from the OnError handler leaves the calling Fire*
		/// method's catch block.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null)
			{
				X12validatorErrorEventArgs e = new X12validatorErrorEventArgs();
				
				// For failures built in the Fire* methods this code is -1.
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>
		/// Raised from the finally block of the matching Async task on a pool thread, not on the
		/// caller's thread. They fire on success and on EngineException failure alike.
		/// </summary>
		public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
		public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
		public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
		public event OnFlushCompletedHandler FlushCompleted;
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
		public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
		public event OnValidateCompletedHandler ValidateCompleted;


		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Forwards to the engine, so the value may differ from the syncObj passed at
			// construction once it has been set.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

	/*************************************
	 * properties
	 *************************************/

		/// <summary>The version of the EDI specification.</summary>
		[Category("X12Validator")]
		[Description("The version of the EDI specification.")]
		[DefaultValue("")]
		public string EDIStandardVersion {
			// Read-only. The value comes from the engine's GetStrategyName.
			get {
				try {
					return obj.GetStrategyName();
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
		}


		/// <summary>The data to parse.</summary>
		[Category("X12Validator")]
		[Description("The data to parse.")]
		[DefaultValue("")]
		public string InputData {
			// Stored in the engine through Get/SetExtraData; the constructor sets it to "".
			get {
				try {
					return obj.GetExtraData();
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
			set {
				try {
					obj.SetExtraData(value);
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
		}


		/// <summary>The file to parse.</summary>
		[Category("X12Validator")]
		[Description("The file to parse.")]
		[DefaultValue("")]
		public string InputFile {
			// Stored in the engine through Get/SetInputFilePath.
			get {
				try {
					return obj.GetInputFilePath();
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
			set {
				try {
					obj.SetInputFilePath(value);
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
		}


		/// <summary>The format of the schema file.</summary>
		[Category("X12Validator")]
		[Description("The format of the schema file.")]
		[DefaultValue(X12validatorSchemaFormats.schemaAutomatic)]
		public X12validatorSchemaFormats SchemaFormat {
			// Kept in the engine as an int through Get/SetPosition and cast each way without a
			// range check, so an engine value outside the enum comes back as an undefined enum
			// value.
			get {
				try {
					return (X12validatorSchemaFormats) obj.GetPosition();
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
			set {
				try {
					obj.SetPosition((int) value);
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
		}


		/// <summary>Collection of validation errors for the current document.</summary>
		[Category("X12Validator")]
		[Description("Collection of validation errors for the current document.")]
		public ValidationErrorDetailList ValidationErrors {
			get {
				try {
					// Each read constructs a new ValidationErrorDetailList around the engine's
					// GetErrors() result, passing true.
					return new ValidationErrorDetailList( obj.GetErrors(), true );
				}
				catch (EngineException _ex)
				{
					
					throw new IPWorksEDIX12validatorException(_ex);
				}
			}
		}

	/*************************************
	 * methods
	 *************************************/
	/// <summary>Compiles the schema found at the specified path.</summary>
		public void CompileSchema(string xsdSchema, string binSchema) {
			
			// Lazy license check, shared by every public method, that runs at most once per
			// instance.
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// Both the source path and the target path go to the engine's BuildLoopReference.
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Compiles the schema found at the specified path.</summary>
		public Task CompileSchemaAsync(string xsdSchema, string binSchema) {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			// Thrown synchronously, before any task exists, while another Async call's task is
			// still running.
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "CompileSchemaAsync";
			// Runs on the thread pool. An EngineException is caught and reported through
			// CompileSchemaCompleted, so the returned task still completes normally; other
			// exception types fault it.
			return Task.Run(() => {
				EngineException mtd = null;
	
				try {
				
					obj.BuildLoopReference(xsdSchema, binSchema);
					return;
				}
				catch (EngineException _ex) {
					mtd = _ex;
					return;
				}
				finally {
					// Cleared before the Completed event is raised, so a handler may start the
					// next Async call without hitting the pending-call guard.
					this.asyncMethodName = "";
					if (this.CompileSchemaCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						// Error fields are filled only on failure; on success the args keep their
						// defaults.
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.CompileSchemaCompleted(this, e);
					}
				}
			});
		}
		/// <summary>this method is used to set and retrieve configuration settings for the component.</summary>
		public string Config(string configurationString)
		{
	
			// The four fixed keys are matched exactly and case-sensitively and answered without
			// the license check or the engine. For example, "BuildInfo" returns "20.0.8162", while
			// "buildinfo" falls through to the engine.
			if (configurationString == "NodeID") return NodeIdentity.GetNodeId();

			if (configurationString == "BuildInfo") return "20.0.8162";

			if (configurationString == "MajorVersion") return "20";

			// rtk may still be null here if no key was ever set or derived.
			if (configurationString == "LicenseInfo") return Ibe200.Database.LicenseManager.GetLicenseInfo(35, typeof(X12validator), rtk, "");
	
			// Any key other than the four above counts as a method call and triggers the lazy
			// license check.
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// The engine interprets every other key, and its return value is passed back
				// unchanged.
				return obj.Config(configurationString);
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}




		/// <summary>Presents a formatted list of the loaded schema.</summary>
		public string DisplaySchemaInfo() {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// Returns the engine's GetPrintedSchemas text.
				return obj.GetPrintedSchemas();
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Presents a formatted list of the loaded schema.</summary>
		public Task<String> DisplaySchemaInfoAsync() {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "DisplaySchemaInfoAsync";
			// retVal stays null when the engine throws, so the task returns null instead of
			// faulting and the error appears only in DisplaySchemaInfoCompleted.
			return Task.Run<String>(() => {
				EngineException mtd = null;
				String retVal = null;
	
				try {
					retVal = obj.GetPrintedSchemas();
	
				}
				catch (EngineException _ex) {
					mtd = _ex;
				}
				finally {
					this.asyncMethodName = "";
					if (this.DisplaySchemaInfoCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.DisplaySchemaInfoCompleted(this, e);
					}
				}
				// Runs after the finally block, so subscribers are notified before the task's
				// result is set.
				return retVal;
			});
		}

		/// <summary>Presents the XML document represented by the input EDI data.</summary>
		public string DisplayXMLInfo() {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// Returns the engine's GetDocumentXml text.
				return obj.GetDocumentXml();
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Presents the XML document represented by the input EDI data.</summary>
		public Task<String> DisplayXMLInfoAsync() {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "DisplayXMLInfoAsync";
			return Task.Run<String>(() => {
				EngineException mtd = null;
				String retVal = null;
	
				try {
					// As in DisplaySchemaInfoAsync, an EngineException leaves null as the task's
					// result.
					retVal = obj.GetDocumentXml();
	
				}
				catch (EngineException _ex) {
					mtd = _ex;
				}
				finally {
					this.asyncMethodName = "";
					if (this.DisplayXMLInfoCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.DisplayXMLInfoCompleted(this, e);
					}
				}
				return retVal;
			});
		}

		/// <summary>Pushes any unprocessed EDI data to X12validator.</summary>
		public void Flush() {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// Delegates to the engine's CheckDocumentComplete.
				obj.CheckDocumentComplete();
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Pushes any unprocessed EDI data to X12validator.</summary>
		public Task FlushAsync() {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "FlushAsync";
			return Task.Run(() => {
				EngineException mtd = null;
	
				try {
				
					// The task completes normally after an EngineException; only FlushCompleted
					// carries the error.
					obj.CheckDocumentComplete();
					return;
				}
				catch (EngineException _ex) {
					mtd = _ex;
					return;
				}
				finally {
					this.asyncMethodName = "";
					if (this.FlushCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.FlushCompleted(this, e);
					}
				}
			});
		}

		/// <summary>Loads a schema from the designated location.</summary>
		public void LoadSchema(string fileName) {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// The file name goes to the engine's ApplyOptions.
				obj.ApplyOptions(fileName);
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Loads a schema from the designated location.</summary>
		public Task LoadSchemaAsync(string fileName) {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "LoadSchemaAsync";
			return Task.Run(() => {
				EngineException mtd = null;
	
				try {
				
					// Same path on a pool thread. Load failures surface only through
					// LoadSchemaCompleted's error fields.
					obj.ApplyOptions(fileName);
					return;
				}
				catch (EngineException _ex) {
					mtd = _ex;
					return;
				}
				finally {
					this.asyncMethodName = "";
					if (this.LoadSchemaCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.LoadSchemaCompleted(this, e);
					}
				}
			});
		}

		/// <summary>Loads a schema from the input stream data</summary>
		public void LoadSchemaStream(System.IO.Stream schemaStream) {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// StreamHelper.Wrap adapts the .NET stream for the engine's
				// ApplyOptionsFromStream.
				obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Loads a schema from the input stream data</summary>
		public Task LoadSchemaStreamAsync(System.IO.Stream schemaStream) {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "LoadSchemaStreamAsync";
			return Task.Run(() => {
				EngineException mtd = null;
	
				try {
				
					// The stream is captured and read later on a pool thread, so the caller must
					// keep it open until the task completes.
					obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
					return;
				}
				catch (EngineException _ex) {
					mtd = _ex;
					return;
				}
				finally {
					this.asyncMethodName = "";
					if (this.LoadSchemaStreamCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.LoadSchemaStreamCompleted(this, e);
					}
				}
			});
		}

		/// <summary>Resets all properties to their default values.</summary>
		public void Reset() {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// Delegates to the engine's Reset and has no Async counterpart.
				obj.Reset();
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}




		/// <summary>Sets the input data to be validated by the X12validator object.</summary>
		public void SetInputStream(System.IO.Stream inputStream) {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// The wrapped stream becomes the engine's input source through SetInputSource.
				obj.SetInputSource(StreamHelper.Wrap(inputStream));
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Sets the input data to be validated by the X12validator object.</summary>
		public Task SetInputStreamAsync(System.IO.Stream inputStream) {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SetInputStreamAsync";
			return Task.Run(() => {
				EngineException mtd = null;
	
				try {
				
					// As with LoadSchemaStreamAsync, the stream must stay open until the task
					// finishes.
					obj.SetInputSource(StreamHelper.Wrap(inputStream));
					return;
				}
				catch (EngineException _ex) {
					mtd = _ex;
					return;
				}
				finally {
					this.asyncMethodName = "";
					if (this.SetInputStreamCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.SetInputStreamCompleted(this, e);
					}
				}
			});
		}

		/// <summary>Performs validation against the provided data.</summary>
		///
		/// Validates the input, the file or data from the X12validator.InputData property, against X12 standards.
		public void Validate() {
			
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			
			try
			{
				// The whole call is the engine's ClearErrors. Nothing is returned, and results are
				// read through ValidationErrors or the events.
				obj.ClearErrors();
			}
			catch (EngineException _ex)
			{	
				throw new IPWorksEDIX12validatorException(_ex);
			}
		}
		/// <summary>Performs validation against the provided data.</summary>
		///
		/// Validates the input, the file or data from the X12validator.InputData property, against X12 standards.
		public Task ValidateAsync() {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			if (this.asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ValidateAsync";
			return Task.Run(() => {
				EngineException mtd = null;
	
				try {
				
					// An EngineException here is reported only through ValidateCompleted; the
					// returned task doesn't fault.
					obj.ClearErrors();
					return;
				}
				catch (EngineException _ex) {
					mtd = _ex;
					return;
				}
				finally {
					this.asyncMethodName = "";
					if (this.ValidateCompleted != null) {
		
						X12validatorAsyncCompletedEventArgs e = new X12validatorAsyncCompletedEventArgs();
						if (mtd != null)
						{
							e._ErrorCode = mtd.GetCode();
							e._Description = mtd.GetDescription();
						}
						
						this.ValidateCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Every handler has the (sender, args) shape. All eight *Completed handlers share
		/// X12validatorAsyncCompletedEventArgs, while the parse events each have their own args
		/// type.
		/// </summary>
		public delegate void OnCompileSchemaCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnDisplayXMLInfoCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnEndFunctionalGroupHandler(object sender, X12validatorEndFunctionalGroupEventArgs e);
		public delegate void OnEndInterchangeHandler(object sender, X12validatorEndInterchangeEventArgs e);
		public delegate void OnEndLoopHandler(object sender, X12validatorEndLoopEventArgs e);
		public delegate void OnEndTransactionHandler(object sender, X12validatorEndTransactionEventArgs e);
		public delegate void OnErrorHandler(object sender, X12validatorErrorEventArgs e);
		public delegate void OnFlushCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnLoadSchemaCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnResolveSchemaHandler(object sender, X12validatorResolveSchemaEventArgs e);
		public delegate void OnSegmentHandler(object sender, X12validatorSegmentEventArgs e);
		public delegate void OnSetInputStreamCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnStartFunctionalGroupHandler(object sender, X12validatorStartFunctionalGroupEventArgs e);
		public delegate void OnStartInterchangeHandler(object sender, X12validatorStartInterchangeEventArgs e);
		public delegate void OnStartLoopHandler(object sender, X12validatorStartLoopEventArgs e);
		public delegate void OnStartTransactionHandler(object sender, X12validatorStartTransactionEventArgs e);
		public delegate void OnValidateCompletedHandler(object sender, X12validatorAsyncCompletedEventArgs e);
		public delegate void OnValidationErrorHandler(object sender, X12validatorValidationErrorEventArgs e);
	}
}
