/*
 * Wraps a ValidatorEngine in a designer-friendly component for validating TRADACOMS documents.
 * Properties and methods forward to the engine and turn each EngineException into an
 * IPWorksEDITradacomsvalidatorException. The engine calls back into the public Fire* methods. Each
 * of these builds an event-args object carrying the engine's charset, invokes the matching event,
 * and turns any handler exception into an engine event error instead of letting it escape. The
 * methods in the Unmanaged Methods region run the license check once, gated by rtk_pass. Their
 * *Async variants run the same engine call on a thread-pool task, allow only one pending async
 * call at a time, and report errors through a matching Completed event rather than by throwing.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
	/// <summary>The Tradacomsvalidator component validates TRADACOMS documents according to the schema selected.</summary>
	public class Tradacomsvalidator : System.ComponentModel.Component, IEdiComponent3, IEdiEvents {
		/// <summary>
		/// The engine that does the actual work. It is created in the constructor and released in
		/// Dispose, and every property and method of this component forwards to it, so nothing here
		/// is usable after disposal.
		/// </summary>
		private ValidatorEngine obj;
		/// <summary>
		/// Lock object handed to the engine at construction. The SyncRoot property reads and writes
		/// the engine's sync root, so a caller can later swap in a different object.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key. It is set by the string constructor or the RuntimeLicense setter,
		/// or derived lazily by the RuntimeLicense getter; null means the getter derives it again
		/// on the next read.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Once true, the methods skip DoLicenseCheck. It is set after the check runs in the
		/// constructor or on the first method call.
		/// </summary>
		private bool rtk_pass;
		/// <summary>
		/// Holds the context given to the object constructor.
		/// </summary>
		private object uiContext;

		/// <summary>Creates a new instance of Tradacomsvalidator.</summary>
		public Tradacomsvalidator() : this("") {

		}

		/// <summary>Creates a new instance of Tradacomsvalidator.</summary>
		public Tradacomsvalidator(object context) : this("") {
			// The chained call passes "", so this overload stores no key and runs no license check
			// at construction; the check is deferred to the first method call.
			uiContext = context;

		}

		/// <summary>
		/// Empty while no async call is pending; otherwise it holds the pending method's name,
		/// which the guards in the *Async methods use in their error message. Each task's finally
		/// block clears it.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Builds the engine, then sets InputData to "" and SchemaFormat to position 0. Only a
		/// non-empty key is stored and checked immediately.
		/// </summary>
		public Tradacomsvalidator(string rtk) {
			try {
				this.syncObj = new object();
				// Passing this lets the engine call the Fire* methods back; passing syncObj makes
				// the engine lock on the same object this component exposes through SyncRoot.
				obj = new ValidatorEngine(this, syncObj);
				obj.SetExtraData("");
				// The SchemaFormat property reads and writes through GetPosition/SetPosition, so 0
				// here is the initial SchemaFormat value.
				obj.SetPosition(0);
				
			}
			 catch(EngineException __ex) {
			}
			// With a null or "" key, rtk stays unset and rtk_pass stays false, so the license
			// check waits until the first method call.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				this.rtk_pass = true;
			}

		}

		/// <summary>
		/// Releases the engine; called only from Dispose(bool).
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// The try/finally makes the base Component disposal run even if disposing the engine
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Asks LicenseManager to check product number 33 for this type with the current key, which
		/// may still be null here. RuntimeLicense and Config use the same product number.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(33, typeof(Tradacomsvalidator), rtk);

			}
			catch(LicenseException le) {
				// On a LicenseException, the exception's message and this product title are handed
				// to ShowTrialDialog.
				string strProduct = "IPWorks EDI 2020 (Tradacomsvalidator)";
				string strMessage = le.Message;
				ShowTrialDialog(strMessage, strProduct);
				this.rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {

		}

		static bool IsAndroid = false;

		static Assembly UIAssembly;

		/// <summary>A runtime-only property. Derived from the design-time license.</summary>
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("TRADACOMSValidator")]
		[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns a stored non-empty key as is. Otherwise it asks LicenseManager to derive
			// one, ignoring the status it reports and swallowing any exception, and falls back to
			// "", so the getter never returns null.
			get {
				if (rtk != null && rtk.Length > 0)
					return rtk;
				try {
					int runtimeStatus = 0;
					// The derived key is cached in rtk, so later reads and license checks use it
					// without deriving it again.
					rtk = LicenseManager.GetRuntimeLicense(33, typeof(Tradacomsvalidator), ref runtimeStatus);
				}catch(Exception){}
				if (rtk != null) {
					return rtk;
				}
				return "";
			}
			// A null or "" value is ignored and the old key is kept. "-" is non-empty, so it is
			// first stored and then replaced by null, which makes the next get derive a fresh key.
			set {
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				if (value == "-") {
					rtk = null; //trigger derivation of rtk
				}
			}
		}

		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
		[System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.edi-vendor.example")]
		public string About {
			// Always returns the same fixed text; the setter discards whatever is assigned.
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set {}
		}

		/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
		[System.ComponentModel.Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
     	/// <summary>
     	/// Called by the engine at the end of a functional group. With no subscribers it returns
     	/// before allocating anything. Otherwise the four values are copied into the args and the
     	/// handler runs. A handler exception is wrapped with code -1, reported through OnError, and
     	/// stored on the engine with SetEventError; it is never rethrown to the engine's caller.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndFunctionalGroup == null) return;

			TradacomsvalidatorEndFunctionalGroupEventArgs e = new TradacomsvalidatorEndFunctionalGroupEventArgs();
			// The charset is taken from the engine at the moment of firing, so a Config change
			// made between events shows up in later events.
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Count = count;
			e._FullSegment = fullSegment;

			try {
				OnEndFunctionalGroup(this, e);
			}
			catch (Exception ex) {
				// The code -1 and the prefixed message mark this as a handler failure. For
				// example, an exception "x" becomes "An unhandled error occurred in the
				// EndFunctionalGroup event handler: x".
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				// Recording the error on the engine lets the engine decide how to surface it once
				// control returns from this callback.
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
		[System.ComponentModel.Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndInterchangeHandler OnEndInterchange;
     	/// <summary>
     	/// Same pattern as FireEndFunctionalGroup, carrying tag, control number and full segment
     	/// but no count.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnEndInterchange == null) return;

			TradacomsvalidatorEndInterchangeEventArgs e = new TradacomsvalidatorEndInterchangeEventArgs();
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;

			try {
				OnEndInterchange(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires when the end of a loop is detected in a transaction set.</summary>
		[System.ComponentModel.Description("Fires when the end of a loop is detected in a transaction set.")]
		public event OnEndLoopHandler OnEndLoop;
     	/// <summary>
     	/// Same pattern; the args carry only the charset, since the engine passes no loop details
     	/// here.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndLoop() {
			if (OnEndLoop == null) return;

			TradacomsvalidatorEndLoopEventArgs e = new TradacomsvalidatorEndLoopEventArgs();
			e.Charset = obj.GetCharset();

			try {
				OnEndLoop(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the EndLoop event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
		[System.ComponentModel.Description("Fires whenever a control segment is read that marks the end of a transaction.")]
		public event OnEndTransactionHandler OnEndTransaction;
     	/// <summary>
     	/// Same pattern as FireEndFunctionalGroup, with tag, control number, count and full segment
     	/// for the transaction trailer.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndTransaction == null) return;

			TradacomsvalidatorEndTransactionEventArgs e = new TradacomsvalidatorEndTransactionEventArgs();
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Count = count;
			e._FullSegment = fullSegment;

			try {
				OnEndTransaction(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Information about errors during data delivery.</summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
     	/// <summary>
     	/// Unlike the other Fire* methods, a failing OnError handler is not passed to
     	/// ReportEventError. That call would invoke the same handler again outside any try block,
     	/// and its exception would escape this method.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError == null) return;

			TradacomsvalidatorErrorEventArgs e = new TradacomsvalidatorErrorEventArgs();
			e.Charset = obj.GetCharset();

			e._ErrorCode = errorCode;
			e._Description = description;

			try {
				OnError(this, e);
			}
			catch (Exception ex) {
				// The handler failure is only stored on the engine.
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
		[System.ComponentModel.Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
		public event OnResolveSchemaHandler OnResolveSchema;
     	/// <summary>
     	/// Gives handlers the transaction code and standard version that the engine could not match
     	/// to a loaded schema.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireResolveSchema(string transactionCode, string standardVersion) {
			if (OnResolveSchema == null) return;

			TradacomsvalidatorResolveSchemaEventArgs e = new TradacomsvalidatorResolveSchemaEventArgs();
			e.Charset = obj.GetCharset();

			e._TransactionCode = transactionCode;
			e._StandardVersion = standardVersion;

			try {
				OnResolveSchema(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a data segment in a transaction set is read.</summary>
		[System.ComponentModel.Description("Fires whenever a data segment in a transaction set is read.")]
		public event OnSegmentHandler OnSegment;
     	/// <summary>
     	/// Same pattern, carrying the segment's tag, name, enclosing loop name and raw text.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSegment(string tag, string name, string loopName, string fullSegment) {
			if (OnSegment == null) return;

			TradacomsvalidatorSegmentEventArgs e = new TradacomsvalidatorSegmentEventArgs();
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._Name = name;
			e._LoopName = loopName;
			e._FullSegment = fullSegment;

			try {
				OnSegment(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the Segment event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a control segment is read that marks the start of a functional group.</summary>
		[System.ComponentModel.Description("Fires whenever a control segment is read that marks the start of a functional group.")]
		public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
     	/// <summary>
     	/// Same pattern, for the segment that opens a functional group.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
			if (OnStartFunctionalGroup == null) return;

			TradacomsvalidatorStartFunctionalGroupEventArgs e = new TradacomsvalidatorStartFunctionalGroupEventArgs();
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;

			try {
				OnStartFunctionalGroup(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
		[System.ComponentModel.Description("Fires whenever a control segment is read that marks the start of an interchange.")]
		public event OnStartInterchangeHandler OnStartInterchange;
     	/// <summary>
     	/// Same pattern, for the segment that opens an interchange.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnStartInterchange == null) return;

			TradacomsvalidatorStartInterchangeEventArgs e = new TradacomsvalidatorStartInterchangeEventArgs();
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._FullSegment = fullSegment;

			try {
				OnStartInterchange(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires when the starting of a loop is detected in a transaction set.</summary>
		[System.ComponentModel.Description("Fires when the starting of a loop is detected in a transaction set.")]
		public event OnStartLoopHandler OnStartLoop;
     	/// <summary>
     	/// Same pattern, carrying only the loop name.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartLoop(string name) {
			if (OnStartLoop == null) return;

			TradacomsvalidatorStartLoopEventArgs e = new TradacomsvalidatorStartLoopEventArgs();
			e.Charset = obj.GetCharset();

			e._Name = name;

			try {
				OnStartLoop(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the StartLoop event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
		[System.ComponentModel.Description("Fires whenever a control segment is read that marks the start of a transaction.")]
		public event OnStartTransactionHandler OnStartTransaction;
     	/// <summary>
     	/// Same pattern, adding the transaction code to tag, control number and full segment.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
			if (OnStartTransaction == null) return;

			TradacomsvalidatorStartTransactionEventArgs e = new TradacomsvalidatorStartTransactionEventArgs();
			e.Charset = obj.GetCharset();

			e._Tag = tag;
			e._ControlNumber = controlNumber;
			e._Code = code;
			e._FullSegment = fullSegment;

			try {
				OnStartTransaction(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>Fires whenever a validation error is encountered.</summary>
		[System.ComponentModel.Description("Fires whenever a validation error is encountered.")]
		public event OnValidationErrorHandler OnValidationError;
     	/// <summary>
     	/// Same pattern. All ten error details from the engine are copied into the args unchanged,
     	/// including the segment number, the element position and the line and column.
     	/// </summary>
     	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column) {
			if (OnValidationError == null) return;

			TradacomsvalidatorValidationErrorEventArgs e = new TradacomsvalidatorValidationErrorEventArgs();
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
				OnValidationError(this, e);
			}
			catch (Exception ex) {
				EngineException ibe_ex = new EngineException(ex, -1, "An unhandled error occurred in the ValidationError event handler: " + ex.Message);
				this.ReportEventError(ibe_ex);
				obj.SetEventError(ibe_ex);
			}
		}

		/// <summary>
		/// Turns an engine exception into an OnError notification. Handler failures arrive with
		/// code -1, and their description includes the prefix added by the caller. Unlike the Fire*
		/// methods it does not set Charset on the args. An exception from the OnError handler is
		/// not caught here, so it leaves the calling Fire* method before SetEventError runs.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError == null) return;
			TradacomsvalidatorErrorEventArgs err = new TradacomsvalidatorErrorEventArgs();
			 err._ErrorCode = ce.GetCode();
			 err._Description = ce.GetDescription();
			 OnError(this, err);
		}


		/// <summary><para>This event is fired when CompileSchema completes.</para></summary>
		public delegate void OnCompileSchemaCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		/// <summary>
		/// Each *Completed event is raised from the thread-pool task, not the caller's thread. Its
		/// args carry an error code and description only when the engine call threw an
		/// EngineException.
		/// </summary>
		public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
		/// <summary><para>This event is fired when DisplaySchemaInfo completes.</para></summary>
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
		/// <summary><para>This event is fired when DisplayXMLInfo completes.</para></summary>
		public delegate void OnDisplayXMLInfoCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
		/// <summary><para>This event is fired when Flush completes.</para></summary>
		public delegate void OnFlushCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnFlushCompletedHandler FlushCompleted;
		/// <summary><para>This event is fired when LoadSchema completes.</para></summary>
		public delegate void OnLoadSchemaCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		/// <summary><para>This event is fired when LoadSchemaStream completes.</para></summary>
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
		/// <summary><para>This event is fired when SetInputStream completes.</para></summary>
		public delegate void OnSetInputStreamCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
		/// <summary><para>This event is fired when Validate completes.</para></summary>
		public delegate void OnValidateCompletedHandler(object sender, TradacomsvalidatorAsyncCompletedEventArgs e);
		public event OnValidateCompletedHandler ValidateCompleted;



#region Managed Properties

	/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
	[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		// Both accessors go straight to the engine; at construction the engine was given syncObj.
		get {
			return obj.GetSyncRoot();
		}
		set {
			obj.SetSyncRoot(value);
		}
	}

	/// <summary>The version of the EDI specification.</summary>
	[System.ComponentModel.Category("TRADACOMSValidator")]
	[System.ComponentModel.Description("The version of the EDI specification.")]
	[System.ComponentModel.DefaultValue("")]
	public string EDIStandardVersion {
		// Read-only. The value comes from the engine's GetStrategyName, so it reflects whatever
		// the engine has read or loaded so far.
		get {
			try {
				return obj.GetStrategyName();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
	}

	/// <summary>The data to parse.</summary>
	[System.ComponentModel.Category("TRADACOMSValidator")]
	[System.ComponentModel.Description("The data to parse.")]
	[System.ComponentModel.DefaultValue("")]
	public string InputData {
		// Stored inside the engine; the constructor initialises it to "".
		get {
			try {
				return obj.GetExtraData();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
		set {
			try {
				obj.SetExtraData(value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
	}

	/// <summary>The file to parse.</summary>
	[System.ComponentModel.Category("TRADACOMSValidator")]
	[System.ComponentModel.Description("The file to parse.")]
	[System.ComponentModel.DefaultValue("")]
	public string InputFile {
		// Stored inside the engine as a path; this property does not open or check the file.
		get {
			try {
				return obj.GetInputFilePath();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
		set {
			try {
				obj.SetInputFilePath(value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
	}

	/// <summary>The format of the schema file.</summary>
	[System.ComponentModel.Category("TRADACOMSValidator")]
	[System.ComponentModel.Description("The format of the schema file.")]
	[DefaultValue(TradacomsvalidatorSchemaFormats.schemaAutomatic)]
	public TradacomsvalidatorSchemaFormats SchemaFormat {
		// Stored as an int position in the engine and cast to the enum. A C# enum cast does not
		// check that the int is a defined member.
		get {
			try {
				return (TradacomsvalidatorSchemaFormats) obj.GetPosition();
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
		set {
			try {
				obj.SetPosition((int) value);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
	}

	/// <summary>Collection of validation errors for the current document.</summary>
	[System.ComponentModel.Category("TRADACOMSValidator")]
	[System.ComponentModel.Description("Collection of validation errors for the current document.")]
	public ValidationErrorDetailList ValidationErrors {
		// Each read builds a new ValidationErrorDetailList over the engine's current errors, so
		// callers should keep the returned list rather than reading the property in a loop.
		get {
			try {
				return new ValidationErrorDetailList(obj.GetErrors(), true);
			}
			catch(EngineException __ex) {
				throw new IPWorksEDITradacomsvalidatorException(__ex);
			}
		}
	}

#endregion


#region Unmanaged Methods

	/// <summary>Compiles the schema file.</summary>
	public void CompileSchema(string xsdSchema, string binSchema) {
		// License gate shared by these methods: the first call runs DoLicenseCheck and sets
		// rtk_pass, so later calls on this instance skip it.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// Both paths go to the engine's BuildLoopReference; any EngineException is rethrown as
			// the component's exception type.
			obj.BuildLoopReference(xsdSchema, binSchema);
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Compiles the schema file asynchronously.</summary>
	public System.Threading.Tasks.Task CompileSchemaAsync(string xsdSchema, string binSchema) {
		// The license gate runs before the async guard. A second *Async call while one is pending
		// throws at once. For example, LoadSchemaAsync started during CompileSchemaAsync fails
		// with "The previous call to 'CompileSchemaAsync' has not yet completed."
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "CompileSchemaAsync";
		// An EngineException is captured, not rethrown, so the returned task still completes
		// normally and the error shows only in CompileSchemaCompleted. Any other exception faults
		// the task, but the finally block still runs and raises the event with no error fields.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				// The name is cleared before the Completed event is raised, so a handler can start
				// the next async call without hitting the guard.
				asyncMethodName = "";

				if (CompileSchemaCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 CompileSchemaCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Set or return&nbsp;a configuration setting.</summary>
	public string Config(string configurationString) {
		// Four keys are answered here before any license check: the node id, a fixed build string,
		// a fixed major version, and license info. The comparison is exact and case-sensitive, so
		// "buildinfo" falls through to the engine.
		if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
		if (configurationString == "BuildInfo") return "20.0.8162";
		if (configurationString == "MajorVersion") return "20";
		// Passes the current rtk, which is null if no key has been set or derived yet.
		if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(33, typeof(Tradacomsvalidator), rtk, "");
		// Any other key runs the license gate and is then forwarded to the engine's Config, which
		// both sets and returns settings.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			return obj.Config(configurationString);
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Displays information in an easy-to-read format about the loaded schema.</summary>
	public string DisplaySchemaInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// Returns the engine's printed description of the loaded schemas.
			return obj.GetPrintedSchemas();
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Displays information in an easy-to-read format about the loaded schema asynchronously.</summary>
	public System.Threading.Tasks.Task<string> DisplaySchemaInfoAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DisplaySchemaInfoAsync";
		// When the engine throws, z_retval is still null, so the task's result is null and the
		// error appears only in DisplaySchemaInfoCompleted.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			string z_retval = null;
			try {
				z_retval = obj.GetPrintedSchemas();
				return z_retval;
			}
			catch (EngineException e) {
				ex = e;
				return z_retval;
			}        
			finally {
				asyncMethodName = "";

				if (DisplaySchemaInfoCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 DisplaySchemaInfoCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Displays the generated XML for the transaction or schema.</summary>
	public string DisplayXMLInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// Returns the engine's XML rendering of the current document.
			return obj.GetDocumentXml();
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Displays the generated XML for the transaction or schema asynchronously.</summary>
	public System.Threading.Tasks.Task<string> DisplayXMLInfoAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "DisplayXMLInfoAsync";
		// As in DisplaySchemaInfoAsync, a failure yields a null result, with the error given only
		// in DisplayXMLInfoCompleted.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			string z_retval = null;
			try {
				z_retval = obj.GetDocumentXml();
				return z_retval;
			}
			catch (EngineException e) {
				ex = e;
				return z_retval;
			}        
			finally {
				asyncMethodName = "";

				if (DisplayXMLInfoCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 DisplayXMLInfoCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Flushes information about the Duns when Reset is used, for use when you move to a new interchange without restarting the schema.</summary>
	public void Flush() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// Forwards to the engine's CheckDocumentComplete, wrapping any EngineException.
			obj.CheckDocumentComplete();
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Flushes information about the Duns when Reset is used, for use when you move to a new interchange without restarting the schema asynchronously.</summary>
	public System.Threading.Tasks.Task FlushAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "FlushAsync";
		// Runs the same engine call on a task and reports the outcome through FlushCompleted.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.CheckDocumentComplete();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";

				if (FlushCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 FlushCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Loads a schema from a disk file and compiles it into memory.</summary>
	public void LoadSchema(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// The file name goes to the engine's ApplyOptions; it is not checked here.
			obj.ApplyOptions(fileName);
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Loads a schema from a disk file and compiles it into memory asynchronously.</summary>
	public System.Threading.Tasks.Task LoadSchemaAsync(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "LoadSchemaAsync";
		// Runs LoadSchema's engine call on a task; a failure appears only in LoadSchemaCompleted.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ApplyOptions(fileName);
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";

				if (LoadSchemaCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 LoadSchemaCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Loads a schema from a stream and compiles it into memory.</summary>
	public void LoadSchemaStream(System.IO.Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// The caller's stream is wrapped by StreamHelper before it reaches the engine.
			obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Loads a schema from a stream and compiles it into memory asynchronously.</summary>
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
			EngineException ex = null;
			try {
				// The stream is wrapped and read inside the task, so the caller must keep it open
				// until the task finishes.
				obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";

				if (LoadSchemaStreamCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 LoadSchemaStreamCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Resets the Tradacomsvalidator. Does not affect the schema, but does clear error information.</summary>
	public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// Forwards to the engine's Reset.
			obj.Reset();
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Sets the input stream for an interchange.</summary>
	public void SetInputStream(System.IO.Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// The stream is wrapped by StreamHelper and handed to the engine as its input source.
			obj.SetInputSource(StreamHelper.Wrap(inputStream));
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Sets the input stream for an interchange asynchronously.</summary>
	public System.Threading.Tasks.Task SetInputStreamAsync(System.IO.Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "SetInputStreamAsync";
		// As in LoadSchemaStreamAsync, the stream is first touched on the task thread.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.SetInputSource(StreamHelper.Wrap(inputStream));
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";

				if (SetInputStreamCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 SetInputStreamCompleted(this, ie);
				}
			}
		});
	}

	/// <summary>Validates a TRADACOMS document.</summary>
	public void Validate() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try {
			// Forwards to the engine's ClearErrors, wrapping any EngineException.
			obj.ClearErrors();
		}
		catch(EngineException __ex) {
			throw new IPWorksEDITradacomsvalidatorException(__ex);
		}
	}

	/// <summary>Validates a TRADACOMS document asynchronously.</summary>
	public System.Threading.Tasks.Task ValidateAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0) {
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = "ValidateAsync";
		// Runs the same engine call on a task; a failure appears only in ValidateCompleted, and
		// the task itself completes normally.
		return System.Threading.Tasks.Task.Run(() => {
			EngineException ex = null;
			try {
				obj.ClearErrors();
			}
			catch (EngineException e) {
				ex = e;
			}
			finally {
				asyncMethodName = "";

				if (ValidateCompleted != null) {
					 TradacomsvalidatorAsyncCompletedEventArgs ie = new TradacomsvalidatorAsyncCompletedEventArgs();
					 if (ex != null) {
					 	ie._ErrorCode = ex.GetCode();
					 	ie._Description = ex.GetDescription();
					 }
					 ValidateCompleted(this, ie);
				}
			}
		});
	}


#endregion

	/// <summary>A delegate type for the OnEndFunctionalGroup event.</summary>
	public delegate void OnEndFunctionalGroupHandler(object sender, TradacomsvalidatorEndFunctionalGroupEventArgs e);

	/// <summary>A delegate type for the OnEndInterchange event.</summary>
	public delegate void OnEndInterchangeHandler(object sender, TradacomsvalidatorEndInterchangeEventArgs e);

	/// <summary>A delegate type for the OnEndLoop event.</summary>
	public delegate void OnEndLoopHandler(object sender, TradacomsvalidatorEndLoopEventArgs e);

	/// <summary>A delegate type for the OnEndTransaction event.</summary>
	public delegate void OnEndTransactionHandler(object sender, TradacomsvalidatorEndTransactionEventArgs e);

	/// <summary>A delegate type for the OnError event.</summary>
	public delegate void OnErrorHandler(object sender, TradacomsvalidatorErrorEventArgs e);

	/// <summary>A delegate type for the OnResolveSchema event.</summary>
	public delegate void OnResolveSchemaHandler(object sender, TradacomsvalidatorResolveSchemaEventArgs e);

	/// <summary>A delegate type for the OnSegment event.</summary>
	public delegate void OnSegmentHandler(object sender, TradacomsvalidatorSegmentEventArgs e);

	/// <summary>A delegate type for the OnStartFunctionalGroup event.</summary>
	public delegate void OnStartFunctionalGroupHandler(object sender, TradacomsvalidatorStartFunctionalGroupEventArgs e);

	/// <summary>A delegate type for the OnStartInterchange event.</summary>
	public delegate void OnStartInterchangeHandler(object sender, TradacomsvalidatorStartInterchangeEventArgs e);

	/// <summary>A delegate type for the OnStartLoop event.</summary>
	public delegate void OnStartLoopHandler(object sender, TradacomsvalidatorStartLoopEventArgs e);

	/// <summary>A delegate type for the OnStartTransaction event.</summary>
	public delegate void OnStartTransactionHandler(object sender, TradacomsvalidatorStartTransactionEventArgs e);

	/// <summary>A delegate type for the OnValidationError event.</summary>
	public delegate void OnValidationErrorHandler(object sender, TradacomsvalidatorValidationErrorEventArgs e);

	}
}
