/*
 * Wraps an EdiWriterEngine in a designer-friendly Component that writes EDI output one segment,
 * element and component at a time. The constructor builds the engine with this instance and a
 * private lock object, then puts its file mode, file name and schema-format setting to zero or
 * empty. Each public method first runs a one-time license check, then forwards to one engine call
 * and rethrows engine errors as IPWorksEDIVdawriterException. The Async variants run the same
 * engine call on the thread pool, allow only one pending call at a time through asyncMethodName,
 * and report failures through a matching Completed event instead of throwing. Handler failures in
 * the Error, Output and Warning events are caught, wrapped and handed back to the engine with
 * SetEventError.
 */
using System;
using System.IO;
using Core;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// Implements the engine's writer and warning interfaces, so this instance can be handed to the
    /// engine as the target for its calls.
    /// </summary>
    public class Vdawriter : System.ComponentModel.Component, Ibe200.Database.IEdiWriterCore, Ibe200.Database.IWarningEvents {
	/// <summary>
	/// Engine that does all the writing; every property and method below delegates to it, and
	/// Dispose disposes it.
	/// </summary>
	private Ibe200.Database.EdiWriterEngine obj;
	/// <summary>
	/// Lock object created before the engine and passed to its constructor; SyncRoot can later
	/// replace what the engine uses.
	/// </summary>
	private Object syncObj;
	/// <summary>
	/// Cached runtime license key; null or empty means none has been given or looked up yet.
	/// </summary>
	private string rtk;
	/// <summary>
	/// Set to true once a license check has run, so later calls skip DoLicenseCheck; it is set
	/// whether or not the check failed.
	/// </summary>
	private bool rtk_pass;
	/// <summary>
	/// Holds the object given to the context constructor; nothing else in this class reads it.
	/// </summary>
	private object uiContext;
	static bool IsAndroid;
	static System.Reflection.Assembly UIAssembly;
	/// <summary>
	/// Passes an empty key, so the license check is deferred to the first method call.
	/// </summary>
	public Vdawriter() : this("") {
	}

	/// <summary>
	/// Chains to the key constructor with an empty key, so the license check is still deferred, and
	/// then stores the context.
	/// </summary>
	public Vdawriter(object context) : this("") {
		uiContext = context;
	}

	/// <summary>
	/// Name of the Async method now running, or empty when none is pending; the Async methods read
	/// it to refuse overlapping calls.
	/// </summary>
	private string asyncMethodName="";

	/// <summary>
	/// Only a non-empty key triggers an immediate license check; null or "" leaves rtk_pass false,
	/// so the first method call runs the check instead.
	/// </summary>
	public Vdawriter(string rtk) {
		try {
			syncObj = new object();
			// Must come after syncObj is created, because the engine receives both this instance
			// and that lock.
			obj = new Ibe200.Database.EdiWriterEngine(this, syncObj);

			// Puts the engine's write mode, output file name and schema-format setting back to
			// zero or empty before any property is read.
			obj.SetFileWriteMode(0);
			obj.SetFileName("");
			obj.SetPosition(0);
		}
		catch(Ibe200.Database.EngineException) {
		}
		// The key is stored before DoLicenseCheck runs, because the check reads rtk.
		if (rtk != null && rtk.Length > 0) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}

	/// <summary>
	/// Releases the engine; it is called only from Dispose.
	/// </summary>
	void MyDispose() {
		obj.Dispose();
	}

	/// <summary>
	/// The finally block makes sure the base Component is disposed even when disposing the engine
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
	/// Validates rtk with LicenseManager, using the same number 70 and this type as RuntimeLicense
	/// and Config; a LicenseException does not reach the caller.
	/// </summary>
	void DoLicenseCheck() {
		try {
			Ibe200.Database.LicenseManager.CheckLicense(70, typeof(Vdawriter), rtk);

		} catch(Ibe200.Database.LicenseException e) {
			// On failure the exception message and a fixed title go to ShowTrialDialog, and
			// rtk_pass is set so this catch is not reached again on later calls.
			string appName = "IPWorks EDI 2020 (Vdawriter)";
			
			string msg = e.Message;
			ShowTrialDialog(msg, appName);
			rtk_pass = true;
			
		}
	}
	void ShowTrialDialog(string error, string title) {
	}

	/// <summary>
	/// Returns the cached key if there is one; otherwise it asks LicenseManager, caches the answer
	/// and returns "" when none comes back.
	/// </summary>
	[Category("VDAWriter")]
	[Description("Runtime license key (derived automatically from the development license).")]
	[DefaultValue("")]
	public string RuntimeLicense {
		get {
			if (rtk != null && rtk.Length > 0) {
				return rtk;
			}

			// Any exception from the lookup is swallowed, leaving rtk as it was, so the getter
			// never throws.
			try {
				int c = 0;
				// The count returned through c is not used.
				rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(70, typeof(Vdawriter), ref c);
			} catch (System.Exception ) {
			}

			if (rtk != null) {
				return rtk;
			}

			return "";
		}
		// Null or "" is ignored, and any other value replaces the key. Example: "-" first becomes
		// rtk through the length check and is then cleared to null, so the next get looks the key
		// up again.
		set {
			if (value != null && value.Length > 0) {
				rtk = value;
			}
			if (value == "-") {
				rtk = null;
			}
		}
	}

	/// <summary>
	/// Fixed product text; the setter discards the value, so designers can assign it without
	/// effect.
	/// </summary>
	[Description("Information about the component. Click to visit the product web page.")]
	[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
	public string About {
		get {return "IPWorks EDI 2020 [Build 8162]";}
		set { }
	}

	/// <summary>
	/// Error event: builds the args from the code and description, adding the engine's current
	/// charset.
	/// </summary>
	public delegate void OnErrorHandler(object sender, VdawriterErrorEventArgs e);

	[Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		if (OnError != null) { 
			VdawriterErrorEventArgs e = new VdawriterErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode  = errorCode;
			e._Description  = description;
		
			// A handler exception is wrapped with code -1 and stored in the engine instead of
			// being sent back to OnError, because calling OnError again from its own failure would
			// re-enter the failing handler.
			try {
				OnError(this, e);
			}
			catch (System.Exception ex) {
				Ibe200.Database.EngineException ibe = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
				obj.SetEventError(ibe);
				return;
			}
		}
	}

	/// <summary>
	/// Output event: passes each completed segment's bytes to subscribers without copying them
	/// here; with no subscribers nothing is built.
	/// </summary>
	public delegate void OnOutputHandler(object sender, VdawriterOutputEventArgs e);

	[Description("Fires whenever a segment is complete.")]
	public event OnOutputHandler OnOutput;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireOutput(byte[] outputData) {
		if (OnOutput != null) { 
			VdawriterOutputEventArgs e = new VdawriterOutputEventArgs();
			e.Charset = obj.GetCharset();
			e._OutputDataB  = outputData;
		
			// A throwing handler is first reported through OnError by ReportEventError and then
			// stored in the engine with SetEventError; the exception does not leave FireOutput.
			try {
				OnOutput(this, e);
			}
			catch (System.Exception ex) {
				Ibe200.Database.EngineException ibe = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the Output event handler: " + ex.Message);
				ReportEventError(ibe);
				obj.SetEventError(ibe);
				return;
			}
		}
	}

	/// <summary>
	/// Warning event: carries the warning code, message, segment number and tag, segment and
	/// element error codes, and element position into the args.
	/// </summary>
	public delegate void OnWarningHandler(object sender, VdawriterWarningEventArgs e);

	[Description("Fires whenever a validation warning is encountered.")]
	public event OnWarningHandler OnWarning;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition) {
		if (OnWarning != null) { 
			VdawriterWarningEventArgs e = new VdawriterWarningEventArgs();
			e.Charset = obj.GetCharset();
			e._WarnCode  = warnCode;
			e._Message  = message;
			e._SegmentNumber  = segmentNumber;
			e._SegmentTag  = segmentTag;
			e._SegmentErrorCode  = segmentErrorCode;
			e._ElementErrorCode  = elementErrorCode;
			e._ElementPosition  = elementPosition;
		
			// Handler exceptions are handled the same way as for Output: reported through OnError
			// and then stored in the engine.
			try {
				OnWarning(this, e);
			}
			catch (System.Exception ex) {
				Ibe200.Database.EngineException ibe = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the Warning event handler: " + ex.Message);
				ReportEventError(ibe);
				obj.SetEventError(ibe);
				return;
			}
		}
	}

	/// <summary>
	/// Turns a wrapped handler failure into an Error event with the engine exception's code and
	/// description; it does nothing when OnError has no subscribers.
	/// </summary>
	void ReportEventError(Ibe200.Database.EngineException ce) {
		if (OnError != null) {
			VdawriterErrorEventArgs e = new VdawriterErrorEventArgs();
			e._ErrorCode = ce.GetCode() ;
			e._Description = ce.GetDescription() ;
		
			OnError(this, e);
		}
	}
	/// <summary>
	/// Each of the Completed events below is raised from the finally block of the matching Async
	/// method, on the thread-pool thread. The error code and description are filled in only when
	/// the engine call threw an EngineException; otherwise they keep the args' defaults.
	/// </summary>
	public delegate void OnCompileSchemaCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;

	public delegate void OnCreateFunctionalGroupFooterCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnCreateFunctionalGroupFooterCompletedHandler CreateFunctionalGroupFooterCompleted;

	public delegate void OnCreateInterchangeFooterCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnCreateInterchangeFooterCompletedHandler CreateInterchangeFooterCompleted;

	public delegate void OnCreateTransactionFooterCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnCreateTransactionFooterCompletedHandler CreateTransactionFooterCompleted;

	public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;

	public delegate void OnEndElementCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnEndElementCompletedHandler EndElementCompleted;

	public delegate void OnEndSegmentCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnEndSegmentCompletedHandler EndSegmentCompleted;

	public delegate void OnFlushCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnFlushCompletedHandler FlushCompleted;

	public delegate void OnLoadSchemaCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;

	public delegate void OnLoadSchemaStreamCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;

	public delegate void OnRepeatElementCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnRepeatElementCompletedHandler RepeatElementCompleted;

	public delegate void OnSetOutputStreamCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;

	public delegate void OnSkipComponentCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnSkipComponentCompletedHandler SkipComponentCompleted;

	public delegate void OnSkipElementCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnSkipElementCompletedHandler SkipElementCompleted;

	public delegate void OnStartElementCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnStartElementCompletedHandler StartElementCompleted;

	public delegate void OnStartFunctionalGroupHeaderCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnStartFunctionalGroupHeaderCompletedHandler StartFunctionalGroupHeaderCompleted;

	public delegate void OnStartInterchangeHeaderCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnStartInterchangeHeaderCompletedHandler StartInterchangeHeaderCompleted;

	public delegate void OnStartSegmentCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnStartSegmentCompletedHandler StartSegmentCompleted;

	public delegate void OnStartTransactionHeaderCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnStartTransactionHeaderCompletedHandler StartTransactionHeaderCompleted;

	public delegate void OnWriteComponentStringCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnWriteComponentStringCompletedHandler WriteComponentStringCompleted;

	public delegate void OnWriteElementStringCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnWriteElementStringCompletedHandler WriteElementStringCompleted;

	public delegate void OnWriteTransactionCompletedHandler(object sender, VdawriterAsyncCompletedEventArgs e);
	public event OnWriteTransactionCompletedHandler WriteTransactionCompleted;

	/// <summary>
	/// Both directions go straight to the engine; the engine was built with syncObj.
	/// </summary>
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		get { return obj.GetSyncRoot(); }
		set { obj.SetSyncRoot(value); }
	}

		/// <summary>
		/// The enum is cast to and from the engine's integer setting, so an undefined enum value is
		/// passed through without any check here.
		/// </summary>
		[Category("VDAWriter")]
		[Description("Controls how the output file is opened.")]
		[DefaultValue(VdawriterFileWriteModes.fwmCreate)]
		public VdawriterFileWriteModes FileWriteMode {
				get {
					try {
						return (VdawriterFileWriteModes) obj.GetFileWriteMode();
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
				set {
					try {
							obj.SetFileWriteMode((int)value);
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
		}		
		/// <summary>
		/// Raw output bytes from the engine, with no charset conversion.
		/// </summary>
		[Category("VDAWriter")]
		[Description("Contains the output data.")]
		public byte[] OutputDataB {
				get {
					try {
						return obj.GetOutputBytes();
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
				
		}		
		/// <summary>
		/// Same bytes as OutputDataB, decoded to text with the engine's current charset.
		/// </summary>
		[Category("VDAWriter")]
		[Description("Contains the output data.")]
		[DefaultValue("")]
		public string OutputData {
				get {
					try {
						return Core.TextConverter.BytesToString(obj.GetOutputBytes(), obj.GetCharset());
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
				
		}		
		/// <summary>
		/// Name of the file the engine writes to; the constructor sets it to "".
		/// </summary>
		[Category("VDAWriter")]
		[Description("Specifies the name of the EDI file to write to.")]
		[DefaultValue("")]
		public string OutputFile {
				get {
					try {
						return obj.GetFileName();
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
				set {
					try {
							obj.SetFileName(value);
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
		}		
		/// <summary>
		/// Stored in the engine through SetPosition and read back through GetPosition, with the
		/// enum cast to and from int.
		/// </summary>
		[Category("VDAWriter")]
		[Description("The format of the schema file.")]
		[DefaultValue(VdawriterSchemaFormats.schemaAutomatic)]
		public VdawriterSchemaFormats SchemaFormat {
				get {
					try {
						return (VdawriterSchemaFormats) obj.GetPosition();
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
				set {
					try {
							obj.SetPosition((int)value);
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
		}		
		/// <summary>
		/// Segment suffix stored in the engine as an int, so values are cast to and from the enum
		/// in both directions.
		/// </summary>
		[Category("VDAWriter")]
		[Description("What to append after each segment delimiter.")]
		[DefaultValue(VdawriterSuffixes.suffixNone)]
		public VdawriterSuffixes Suffix {
				get {
					try {
						return (VdawriterSuffixes) obj.GetSegmentSuffix();
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
				set {
					try {
							obj.SetSegmentSuffix((int)value);
					}
					catch(Ibe200.Database.EngineException ase) {
						throw new IPWorksEDIVdawriterException(ase);
					}
				}
		}
		/// <summary>
		/// Forwards both schema paths to the engine's BuildLoopReference.
		/// </summary>
		public void CompileSchema(string xsdSchema, string binSchema) {
			// The license gate used by every method: the first call runs DoLicenseCheck, and after
			// that rtk_pass skips it.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs BuildLoopReference on the thread pool and reports the outcome through
		/// CompileSchemaCompleted; an EngineException does not fault the returned task.
		/// </summary>
		public System.Threading.Tasks.Task CompileSchemaAsync(string xsdSchema, string binSchema){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one Async call may be pending at a time. Example: calling this while
			// StartSegmentAsync runs throws "The previous call to 'StartSegmentAsync' has not yet
			// completed." Synchronous methods do not look at this field.
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			// The name is set before the task starts, so a second Async call made right after this
			// one is refused.
			asyncMethodName = "CompileSchemaAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.BuildLoopReference(xsdSchema, binSchema);

				}
				catch(Ibe200.Database.EngineException ase) {
					// The engine error is kept for the event args rather than rethrown, so
					// awaiting the task succeeds even when the call failed.
					exc = ase;
				} finally {
					// The pending name is cleared before the Completed event fires, so a handler
					// may start the next Async call; an exception of any other type still runs
					// this block and then faults the task.
					asyncMethodName = "";
					// An exception thrown by the Completed handler escapes the finally block and
					// faults the returned task.
					if (CompileSchemaCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						CompileSchemaCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// The keys NodeID, BuildInfo, MajorVersion and LicenseInfo are matched exactly, case
		/// included, and answered before any license check; any other string goes through the
		/// license gate and then to the engine.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") {
				return Ibe200.Database.NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			// Passes the current rtk, which may still be null when no key has been given or looked
			// up.
			if (configurationString == "LicenseInfo") {
				return Ibe200.Database.LicenseManager.GetLicenseInfo(70, typeof(Vdawriter), rtk, "");
			}
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.Config(configurationString);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Ends the current functional group through the engine's EndGroup.
		/// </summary>
		public void CreateFunctionalGroupFooter() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.EndGroup();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Async form of CreateFunctionalGroupFooter, following the same single-pending-call and
		/// Completed-event pattern as CompileSchemaAsync.
		/// </summary>
		public System.Threading.Tasks.Task CreateFunctionalGroupFooterAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "CreateFunctionalGroupFooterAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.EndGroup();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (CreateFunctionalGroupFooterCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						CreateFunctionalGroupFooterCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Ends the interchange through the engine's EndInterchange.
		/// </summary>
		public void CreateInterchangeFooter() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.EndInterchange();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs EndInterchange on the thread pool; failures are reported in
		/// CreateInterchangeFooterCompleted.
		/// </summary>
		public System.Threading.Tasks.Task CreateInterchangeFooterAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "CreateInterchangeFooterAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.EndInterchange();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (CreateInterchangeFooterCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						CreateInterchangeFooterCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Ends the current transaction through the engine's EndTransaction.
		/// </summary>
		public void CreateTransactionFooter() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.EndTransaction();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs EndTransaction on the thread pool; failures are reported in
		/// CreateTransactionFooterCompleted.
		/// </summary>
		public System.Threading.Tasks.Task CreateTransactionFooterAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "CreateTransactionFooterAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.EndTransaction();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (CreateTransactionFooterCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						CreateTransactionFooterCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Returns the engine's GetPrintedSchemas text.
		/// </summary>
		public string DisplaySchemaInfo() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.GetPrintedSchemas();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Unlike the other Async methods, this one returns the text through Task&lt;string&gt;.
		/// </summary>
		public System.Threading.Tasks.Task<string> DisplaySchemaInfoAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "DisplaySchemaInfoAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
					try {
						// On success the finally block still runs before the value is returned, so
						// DisplaySchemaInfoCompleted fires before the task holds its result.
						return obj.GetPrintedSchemas();

					}
					catch(Ibe200.Database.EngineException ase) {
						exc = ase;
					} finally {
					asyncMethodName = "";
					if (DisplaySchemaInfoCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						DisplaySchemaInfoCompleted(this, e);
					}
				}
				// Reached only after an EngineException, so a failed call yields null, with the
				// error found only in the event args.
				return null;
			});
		}

		/// <summary>
		/// Ends the current element through the engine's EndElement.
		/// </summary>
		public void EndElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.EndElement();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs EndElement on the thread pool; failures are reported in EndElementCompleted.
		/// </summary>
		public System.Threading.Tasks.Task EndElementAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "EndElementAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.EndElement();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (EndElementCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						EndElementCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Ends the current segment through the engine's EndSegment.
		/// </summary>
		public void EndSegment() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.EndSegment();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs EndSegment on the thread pool; failures are reported in EndSegmentCompleted.
		/// </summary>
		public System.Threading.Tasks.Task EndSegmentAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "EndSegmentAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.EndSegment();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (EndSegmentCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						EndSegmentCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Calls the engine's Close.
		/// </summary>
		public void Flush() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Close();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs Close on the thread pool; failures are reported in FlushCompleted.
		/// </summary>
		public System.Threading.Tasks.Task FlushAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "FlushAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.Close();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (FlushCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						FlushCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Hands the schema file name to the engine's ApplyOptions.
		/// </summary>
		public void LoadSchema(string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ApplyOptions(fileName);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs ApplyOptions on the thread pool; failures are reported in LoadSchemaCompleted.
		/// </summary>
		public System.Threading.Tasks.Task LoadSchemaAsync(string fileName){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "LoadSchemaAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.ApplyOptions(fileName);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (LoadSchemaCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						LoadSchemaCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Wraps the caller's .NET stream with Core.StreamHelper before passing it to the engine.
		/// </summary>
		public void LoadSchemaStream(System.IO.Stream schemaStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ApplyOptionsFromStream(Core.StreamHelper.Wrap(schemaStream));
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// The stream is wrapped inside the task, so the caller's stream must stay usable until
		/// LoadSchemaStreamCompleted fires.
		/// </summary>
		public System.Threading.Tasks.Task LoadSchemaStreamAsync(System.IO.Stream schemaStream){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "LoadSchemaStreamAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.ApplyOptionsFromStream(Core.StreamHelper.Wrap(schemaStream));

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (LoadSchemaStreamCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						LoadSchemaStreamCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Calls the engine's StartRepetition.
		/// </summary>
		public void RepeatElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartRepetition();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs StartRepetition on the thread pool; failures are reported in
		/// RepeatElementCompleted.
		/// </summary>
		public System.Threading.Tasks.Task RepeatElementAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "RepeatElementAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.StartRepetition();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (RepeatElementCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						RepeatElementCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Calls the engine's Reset; there is no Async form, and it does not check asyncMethodName,
		/// so it can run while an Async call is pending.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Reset();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Wraps the stream with Core.StreamHelper and makes it the engine's output target.
		/// </summary>
		public void SetOutputStream(System.IO.Stream outputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SetOutputStream(Core.StreamHelper.Wrap(outputStream));
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Wraps the stream on the thread pool; failures are reported in SetOutputStreamCompleted.
		/// </summary>
		public System.Threading.Tasks.Task SetOutputStreamAsync(System.IO.Stream outputStream){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "SetOutputStreamAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.SetOutputStream(Core.StreamHelper.Wrap(outputStream));

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (SetOutputStreamCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						SetOutputStreamCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to the engine's StartElement.
		/// </summary>
		public void SkipComponent() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartElement();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs the engine's StartElement on the thread pool; failures are reported in
		/// SkipComponentCompleted.
		/// </summary>
		public System.Threading.Tasks.Task SkipComponentAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "SkipComponentAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.StartElement();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (SkipComponentCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						SkipComponentCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Calls the engine's WriteEmptyElement.
		/// </summary>
		public void SkipElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.WriteEmptyElement();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs WriteEmptyElement on the thread pool; failures are reported in
		/// SkipElementCompleted.
		/// </summary>
		public System.Threading.Tasks.Task SkipElementAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "SkipElementAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.WriteEmptyElement();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (SkipElementCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						SkipElementCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Calls the engine's BeginElement.
		/// </summary>
		public void StartElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.BeginElement();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs BeginElement on the thread pool; failures are reported in StartElementCompleted.
		/// </summary>
		public System.Threading.Tasks.Task StartElementAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "StartElementAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.BeginElement();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (StartElementCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						StartElementCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Opens a functional group through the engine's StartGroup.
		/// </summary>
		public void StartFunctionalGroupHeader() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartGroup();
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs StartGroup on the thread pool; failures are reported in
		/// StartFunctionalGroupHeaderCompleted.
		/// </summary>
		public System.Threading.Tasks.Task StartFunctionalGroupHeaderAsync(){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "StartFunctionalGroupHeaderAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.StartGroup();

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (StartFunctionalGroupHeaderCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						StartFunctionalGroupHeaderCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Passes the version string to the engine's StartInterchange.
		/// </summary>
		public void StartInterchangeHeader(string version) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartInterchange(version);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs StartInterchange with the given version on the thread pool; failures are reported
		/// in StartInterchangeHeaderCompleted.
		/// </summary>
		public System.Threading.Tasks.Task StartInterchangeHeaderAsync(string version){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "StartInterchangeHeaderAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.StartInterchange(version);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (StartInterchangeHeaderCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						StartInterchangeHeaderCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Passes the segment type to the engine's StartSegmentWithTag.
		/// </summary>
		public void StartSegment(string segmentType) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartSegmentWithTag(segmentType);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs StartSegmentWithTag on the thread pool; failures are reported in
		/// StartSegmentCompleted.
		/// </summary>
		public System.Threading.Tasks.Task StartSegmentAsync(string segmentType){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "StartSegmentAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.StartSegmentWithTag(segmentType);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (StartSegmentCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						StartSegmentCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Passes the code to the engine's StartTransaction.
		/// </summary>
		public void StartTransactionHeader(string code) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.StartTransaction(code);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs StartTransaction on the thread pool; failures are reported in
		/// StartTransactionHeaderCompleted.
		/// </summary>
		public System.Threading.Tasks.Task StartTransactionHeaderAsync(string code){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "StartTransactionHeaderAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.StartTransaction(code);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (StartTransactionHeaderCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						StartTransactionHeaderCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Passes the value to the engine's WriteComponent.
		/// </summary>
		public void WriteComponentString(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.WriteComponent(value);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs WriteComponent on the thread pool; failures are reported in
		/// WriteComponentStringCompleted.
		/// </summary>
		public System.Threading.Tasks.Task WriteComponentStringAsync(string value){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "WriteComponentStringAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.WriteComponent(value);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (WriteComponentStringCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						WriteComponentStringCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Passes the value to the engine's WriteElement.
		/// </summary>
		public void WriteElementString(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.WriteElement(value);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs WriteElement on the thread pool; failures are reported in
		/// WriteElementStringCompleted.
		/// </summary>
		public System.Threading.Tasks.Task WriteElementStringAsync(string value){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "WriteElementStringAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.WriteElement(value);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (WriteElementStringCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						WriteElementStringCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Passes the whole string to the engine's WriteRawSegment.
		/// </summary>
		public void WriteTransaction(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.WriteRawSegment(value);
			}
			catch(Ibe200.Database.EngineException ase) {
				throw new IPWorksEDIVdawriterException(ase);
			}
		}

		/// <summary>
		/// Runs WriteRawSegment on the thread pool; failures are reported in
		/// WriteTransactionCompleted, and the task itself completes normally on an engine error.
		/// </summary>
		public System.Threading.Tasks.Task WriteTransactionAsync(string value){
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
			}
			asyncMethodName = "WriteTransactionAsync";

			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException exc = null;
				try {
					obj.WriteRawSegment(value);

				}
				catch(Ibe200.Database.EngineException ase) {
					exc = ase;
				} finally {
					asyncMethodName = "";
					if (WriteTransactionCompleted != null) {
						VdawriterAsyncCompletedEventArgs e = new VdawriterAsyncCompletedEventArgs();
						if(exc != null) {
							e._ErrorCode = exc.GetCode() ;
							e._Description = exc.GetDescription() ;
						}
						WriteTransactionCompleted(this, e);
					}
				}
			});
		}
	}

}
