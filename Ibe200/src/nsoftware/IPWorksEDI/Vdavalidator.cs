/*
 * Wraps a ValidatorEngine2 instance (obj) as a designer-visible component: properties and methods
 * forward to engine calls and rethrow any EngineException as IPWorksEDIVdavalidatorException. The
 * engine reports progress back through the public Fire methods, which copy their arguments into
 * event-args objects and raise the matching On events; a handler's exception is caught there and
 * passed back to the engine with SetEventError rather than thrown into it. The public operation
 * methods first run a one-time license check guarded by rtk_pass. Most operations also have an
 * Async twin that runs the same engine call under Task.Run, allows one pending call at a time
 * through the shared asyncMethodName field, and reports the outcome through a matching Completed
 * event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Core;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
/// <summary>
///   The Vdavalidator component can validate a VDA.
/// </summary>
	public class Vdavalidator : System.ComponentModel.Component, IEdiComponent2, IEdiEvents {

		/// <summary>
		/// Engine that does the real work; every property and method below delegates to it, and it
		/// calls back into this component's Fire methods.
		/// </summary>
		private ValidatorEngine2 obj;

		/// <summary>
		/// Lock object created in the constructor and handed to the engine; SyncRoot reads and
		/// replaces the engine's copy, not this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key; null or empty means none has been set, and RuntimeLicense then
		/// tries to obtain one on first read.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true once a license check has run, so each guarded method performs
		/// DoLicenseCheck at most once per instance.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// Only assigned by the context constructor; nothing else in this class reads it.
		/// </summary>
		private object uiContext = null;
		/// <summary>
		/// Static flags set to their defaults by the static constructor; no other member in this
		/// class reads them.
		/// </summary>
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;

		/// <summary>
		///   Creates an instance of Vdavalidator.
		/// </summary>
		public Vdavalidator() : this("") {}
		
		/// <summary>
		///   Creates an instance of Vdavalidator.
		/// </summary>
		/// <param name="context">The owning dialog/window.</param>
		public Vdavalidator(object context) : this("") {
			// The chained call to the key constructor runs first, so the engine already exists
			// when the context is stored; with an empty key no license check happens here.
			uiContext = context;
		}

	  /// <summary>
	  /// Runs once per type before first use and resets the two static fields to their default
	  /// values.
	  /// </summary>
	  static Vdavalidator() {
			IsAndroid = false;
			UIAssembly = null;
		}

		/// <summary>
		/// Name of the pending Async call, or empty when none is running; a non-empty value makes
		/// every other Async method throw InvalidOperationException.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		///   Creates an instance of Vdavalidator with the specified license key.
		/// </summary>
		/// <param name="rtk">Your run-time license key.</param>
		public Vdavalidator(string rtk) {
			// An EngineException while building or initializing the engine is swallowed here, so
			// construction goes on to the license step.
			try {
				syncObj = new Object();
				obj = new ValidatorEngine2(this, syncObj);
				// Starts the engine with empty input data and position 0, which is what InputData
				// and SchemaFormat read back until they are set.
				obj.SetExtraData("");
				obj.SetPosition(0);
			}
			catch (EngineException) {
			}

			// A non-empty key is checked immediately and marks the check done; a null or empty key
			// defers the check to the first guarded method call.
			if (rtk != null &&rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		private void MyDispose() {
			// Releases the engine; called from Dispose for both disposing and finalizing paths.
			obj.Dispose();
		}

		protected override void Dispose(bool disposing) {
			// The finally ensures base.Dispose still runs when engine disposal throws.
			try {
				MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		private void DoLicenseCheck() {
			// The value 34 and this type identify the component to the license manager together
			// with the stored key.
			try {
				LicenseManager.CheckLicense(34, typeof(Vdavalidator), rtk);
			}
			catch (LicenseException err) {
				string title = "IPWorks EDI 2020 (Vdavalidator)";
    		string text = err.Message;
    		ShowTrialDialog (text, title);
				// A failed check still sets rtk_pass after the dialog call, so later guarded calls
				// do not repeat the check.
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
	  }

		[DefaultValue("")]
		[Category("VDAValidator")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// An explicitly set key wins; only when none is stored does the getter ask the license
			// manager, caching whatever it returns in rtk.
			get {
				if (rtk != null && rtk.Length > 0) {
						return rtk;
				}

				// Any exception from the lookup is ignored; rtk then keeps its prior null or empty
				// value and the getter falls through to return an empty string.
				try {
						int code = 0;
						rtk = LicenseManager.GetRuntimeLicense(34, typeof(Vdavalidator), ref code);
				}
				catch (Exception) {
				}
				if (rtk != null) {
						return rtk;
				}
				return "";
			}
			// A null or empty value leaves the current key unchanged, so assigning "" does not
			// clear it.
			set {
				if (value != null && value.Length > 0) {
						rtk = value;
				}
				// "-" is the clearing value: it is first stored by the check above, then replaced
				// with null here, so the next get queries the license manager again.
				if (value == "-") {
						rtk = null;
				}
			}
		}

		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			// Returns a fixed string; the setter discards assigned values so designers can
			// serialize the property without effect.
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set { }
		}

    /// <summary>
    ///   Fires whenever a control segment is read that marks the end of a functional group.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
    public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
    public delegate void OnEndFunctionalGroupHandler(object sender, VdavalidatorEndFunctionalGroupEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnEndFunctionalGroup event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
      // Args are only built when at least one handler is attached, so with no subscribers the call
      // returns without touching the engine.
      if (OnEndFunctionalGroup != null) {
        VdavalidatorEndFunctionalGroupEventArgs e = new VdavalidatorEndFunctionalGroupEventArgs();
        // Each event args object carries the engine's current charset, read when the event is
        // raised.
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Count = count;
        e._FullSegment = fullSegment;
        // The same try/catch appears in every Fire method: a handler exception is wrapped with
        // code -1, reported through OnError, and stored on the engine, so it never propagates back
        // into the engine's parsing call.
        try {
          OnEndFunctionalGroup(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + ex.Message);
          // ReportEventError raises OnError synchronously; if that handler itself throws, the
          // exception leaves this catch block before SetEventError runs.
          ReportEventError(_e);
          // Hands the wrapped error to the engine so it can act on it once this callback returns.
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a control segment is read that marks the end of an interchange.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
    public event OnEndInterchangeHandler OnEndInterchange;
    public delegate void OnEndInterchangeHandler(object sender, VdavalidatorEndInterchangeEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnEndInterchange event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
      if (OnEndInterchange != null) {
        VdavalidatorEndInterchangeEventArgs e = new VdavalidatorEndInterchangeEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;
        try {
          OnEndInterchange(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires when the end of a loop is detected in a transaction set.
    /// </summary>
    [Description("Fires when the end of a loop is detected in a transaction set.")]
    public event OnEndLoopHandler OnEndLoop;
    public delegate void OnEndLoopHandler(object sender, VdavalidatorEndLoopEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnEndLoop event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndLoop() {
      // Carries no segment data; the args only hold the charset.
      if (OnEndLoop != null) {
        VdavalidatorEndLoopEventArgs e = new VdavalidatorEndLoopEventArgs();
        e.Charset = obj.GetCharset();
        try {
          OnEndLoop(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the EndLoop event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a control segment is read that marks the end of a transaction.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the end of a transaction.")]
    public event OnEndTransactionHandler OnEndTransaction;
    public delegate void OnEndTransactionHandler(object sender, VdavalidatorEndTransactionEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnEndTransaction event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
      if (OnEndTransaction != null) {
        VdavalidatorEndTransactionEventArgs e = new VdavalidatorEndTransactionEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Count = count;
        e._FullSegment = fullSegment;
        try {
          OnEndTransaction(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Information about errors during data delivery.
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, VdavalidatorErrorEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnError event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // Unlike the other Fire methods, a failure here is not sent to ReportEventError, so a
      // throwing OnError handler is not invoked again for its own exception.
      if (OnError != null) {
        VdavalidatorErrorEventArgs e = new VdavalidatorErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          // The wrapped error still goes to the engine, so handler failures are recorded even for
          // the error event.
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a new transaction set is encountered and no schema is found for it.
    /// </summary>
    [Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
    public event OnResolveSchemaHandler OnResolveSchema;
    public delegate void OnResolveSchemaHandler(object sender, VdavalidatorResolveSchemaEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnResolveSchema event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResolveSchema(string transactionCode, string standardVersion) {
      // Raised when the engine finds no schema for a transaction; the handler receives the
      // transaction code and standard version to resolve one.
      if (OnResolveSchema != null) {
        VdavalidatorResolveSchemaEventArgs e = new VdavalidatorResolveSchemaEventArgs();
        e.Charset = obj.GetCharset();
        e._TransactionCode = transactionCode;
        e._StandardVersion = standardVersion;
        try {
          OnResolveSchema(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a data segment in a transaction set is read.
    /// </summary>
    [Description("Fires whenever a data segment in a transaction set is read.")]
    public event OnSegmentHandler OnSegment;
    public delegate void OnSegmentHandler(object sender, VdavalidatorSegmentEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnSegment event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSegment(string tag, string name, string loopName, string fullSegment) {
      if (OnSegment != null) {
        VdavalidatorSegmentEventArgs e = new VdavalidatorSegmentEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._Name = name;
        e._LoopName = loopName;
        e._FullSegment = fullSegment;
        try {
          OnSegment(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the Segment event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a control segment is read that marks the start of a functional group.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the start of a functional group.")]
    public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
    public delegate void OnStartFunctionalGroupHandler(object sender, VdavalidatorStartFunctionalGroupEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnStartFunctionalGroup event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
      if (OnStartFunctionalGroup != null) {
        VdavalidatorStartFunctionalGroupEventArgs e = new VdavalidatorStartFunctionalGroupEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;
        try {
          OnStartFunctionalGroup(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a control segment is read that marks the start of an interchange.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the start of an interchange.")]
    public event OnStartInterchangeHandler OnStartInterchange;
    public delegate void OnStartInterchangeHandler(object sender, VdavalidatorStartInterchangeEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnStartInterchange event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
      if (OnStartInterchange != null) {
        VdavalidatorStartInterchangeEventArgs e = new VdavalidatorStartInterchangeEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;
        try {
          OnStartInterchange(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires when the starting of a loop is detected in a transaction set.
    /// </summary>
    [Description("Fires when the starting of a loop is detected in a transaction set.")]
    public event OnStartLoopHandler OnStartLoop;
    public delegate void OnStartLoopHandler(object sender, VdavalidatorStartLoopEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnStartLoop event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartLoop(string name) {
      if (OnStartLoop != null) {
        VdavalidatorStartLoopEventArgs e = new VdavalidatorStartLoopEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        try {
          OnStartLoop(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the StartLoop event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a control segment is read that marks the start of a transaction.
    /// </summary>
    [Description("Fires whenever a control segment is read that marks the start of a transaction.")]
    public event OnStartTransactionHandler OnStartTransaction;
    public delegate void OnStartTransactionHandler(object sender, VdavalidatorStartTransactionEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnStartTransaction event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
      if (OnStartTransaction != null) {
        VdavalidatorStartTransactionEventArgs e = new VdavalidatorStartTransactionEventArgs();
        e.Charset = obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Code = code;
        e._FullSegment = fullSegment;
        try {
          OnStartTransaction(this, e);
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    ///   Fires whenever a validation error is encountered.
    /// </summary>
    [Description("Fires whenever a validation error is encountered.")]
    public event OnValidationErrorHandler OnValidationError;
    public delegate void OnValidationErrorHandler(object sender, VdavalidatorValidationErrorEventArgs e);
    
    /// <summary>
    /// 	 Used internally to fire the OnValidationError event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column) {
      // Passes ten values through to the args unchanged, including the segment number, element
      // position, line and column reported by the engine.
      if (OnValidationError != null) {
        VdavalidatorValidationErrorEventArgs e = new VdavalidatorValidationErrorEventArgs();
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
        } catch (Exception ex) {
          EngineException _e = new EngineException(ex, -1, "An unhandled error occurred in the ValidationError event handler: " + ex.Message);
          ReportEventError(_e);
          obj.SetEventError(_e);
        }
      }
    }

    /// <summary>
    /// The Completed events below are raised from the worker thread of the matching Async method,
    /// inside its finally block, before the returned Task finishes.
    /// </summary>
    public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
    public delegate void OnCompileSchemaCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
    public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
    public delegate void OnDisplayXMLInfoCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnFlushCompletedHandler FlushCompleted;
    public delegate void OnFlushCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
    public delegate void OnLoadSchemaCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
    public delegate void OnLoadSchemaStreamCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
    public delegate void OnSetInputStreamCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    public event OnValidateCompletedHandler ValidateCompleted;
    public delegate void OnValidateCompletedHandler(object sender, VdavalidatorAsyncCompletedEventArgs e);

    /// <summary>
    /// Builds a fresh args object without a charset and raises OnError only when subscribed; it has
    /// no catch of its own.
    /// </summary>
    private void ReportEventError(EngineException ce) {
    		if (OnError != null)
    		{
    			VdavalidatorErrorEventArgs ErrorEventArg = new VdavalidatorErrorEventArgs();
    			// Error code and text come from the wrapped exception, which the Fire methods
    			// create with code -1.
    			ErrorEventArg._ErrorCode = ce.GetCode();
    			ErrorEventArg._Description = ce.GetDescription();
    			OnError(this, ErrorEventArg);
    		}
    }

		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Both accessors go straight to the engine; the value set here replaces the lock the
			// engine was given at construction.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		/// <summary>
		///   The version of the EDI specification.
		/// </summary>
		[Category("VDAValidator")]
		[Description("The version of the EDI specification.")]
		[DefaultValue("")]
		public string EDIStandardVersion {
			 get {
					try {
						// Read-only; the value comes from the engine's GetStrategyName with no
						// license check.
						return obj.GetStrategyName();
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
		}

		/// <summary>
		///   The data to parse.
		/// </summary>
		[Category("VDAValidator")]
		[Description("The data to parse.")]
		[DefaultValue("")]
		public string InputData {
			 get {
					try {
						// Initially empty because the constructor sets the engine's extra data to
						// "".
						return obj.GetExtraData();
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
			 set {
					try {
						obj.SetExtraData(value);
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
		}

		/// <summary>
		///   The file to parse.
		/// </summary>
		[Category("VDAValidator")]
		[Description("The file to parse.")]
		[DefaultValue("")]
		public string InputFile {
			 get {
					try {
						return obj.GetInputFilePath();
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
			 set {
					try {
						// Stores the path on the engine; properties do not run the license check,
						// only the methods below do.
						obj.SetInputFilePath(value);
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
		}

		/// <summary>
		///   The format of the schema file.
		/// </summary>
		[Category("VDAValidator")]
		[Description("The format of the schema file.")]
		[DefaultValue(VdavalidatorSchemaFormats.schemaAutomatic)]
		public VdavalidatorSchemaFormats SchemaFormat {
			 get {
					try {
						// The enum is stored as the engine's integer position, so a value cast
						// here maps one to one to the integer passed to SetPosition, starting at 0
						// from the constructor.
						return (VdavalidatorSchemaFormats) obj.GetPosition();
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
			 
			 set {
					try {
						obj.SetPosition((int) value);
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
		}

		/// <summary>
		///   Collection of validation errors for the current document.
		/// </summary>
		[Category("VDAValidator")]
		[Description("Collection of validation errors for the current document.")]
		public ValidationErrorDetailList ValidationErrors {
			 get {
					try {
						// Builds a new list wrapper around the engine's current errors on every
						// read, so callers should keep one reference while iterating.
						return new ValidationErrorDetailList(obj.GetErrors(), true);
					}
					catch (EngineException ex) {
						throw new IPWorksEDIVdavalidatorException(ex);
					}
			 }
		}

		/// <summary>
		///   Compiles a schema into a bin format.
		/// </summary>
		public void CompileSchema(string xsdSchema, string binSchema) {
			// Same guard as every public operation: run DoLicenseCheck once, then mark it done
			// whatever its outcome.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Compiles a schema into a bin format.
		/// </summary>
		public Task CompileSchemaAsync(string xsdSchema, string binSchema) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Checked and set on the calling thread before the task starts; a second Async call
			// made while any other is pending, including a different method, throws here.
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// Stores this method's name so the exception message of a rejected call names the
			// pending one.
			asyncMethodName = "CompileSchemaAsync";

			EngineException ce = null;
			// On success the lambda returns normally and the finally still raises the Completed
			// event with no error code set.
			return Task.Run(() => {
				try {
					obj.BuildLoopReference(xsdSchema, binSchema);
					return;
				} catch (EngineException e) {
					// An EngineException is captured instead of rethrown, so the returned Task
					// completes successfully and the failure is visible only through the Completed
					// event args.
					ce = e;
				} finally {
					// Cleared in finally so the next Async call can start, whether the engine call
					// succeeded, failed with EngineException, or threw any other exception that
					// faults the task.
					asyncMethodName = "";
    			// With no subscriber the outcome of a captured EngineException is not reported
    			// anywhere.
    			if (CompileSchemaCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				// ce is null on success, leaving the args' error fields at their defaults.
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				CompileSchemaCompleted(this, args);
    			}
				}
			});
		}

		/// <summary>
		///  Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// These four keys are answered locally without the license check or the engine; for
			// example Config("MajorVersion") returns "20" even before a schema or input is set.
			if (configurationString == "NodeID") {
				return NodeIdentity.GetNodeId();
			}
			else if (configurationString == "BuildInfo") {
				return "20.0.8162";
			}
			else if (configurationString == "MajorVersion") {
				return "20";
			}
			else if (configurationString == "LicenseInfo") {
				// Reads the stored key as is, so it may be null if no key was set or fetched.
				return LicenseManager.GetLicenseInfo(34, typeof(Vdavalidator), rtk, "");
			}

			// Every other configuration string is license-checked once and then passed to the
			// engine, which decides both setting and retrieval.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Engine failures for unknown or invalid settings surface as
				// IPWorksEDIVdavalidatorException.
				return obj.Config(configurationString);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///  Gets information about the schema file to validate against.
		/// </summary>
		public string DisplaySchemaInfo() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Returns the engine's GetPrintedSchemas text unchanged.
				return obj.GetPrintedSchemas();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///  Gets information about the schema file to validate against.
		/// </summary>
		public Task<string> DisplaySchemaInfoAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DisplaySchemaInfoAsync";

			EngineException ce = null;
			string tempRetVal = null;
			// The typed Task returns the engine's string on success; when an EngineException is
			// captured the lambda continues past the finally and returns tempRetVal.
			return Task.Run<string>(() => {
				try {
					// The finally runs before this value reaches the Task, so the Completed event
					// fires before awaiting callers see the result.
					return obj.GetPrintedSchemas();
				} catch (EngineException e) {
					ce = e;
				} finally {
					asyncMethodName = "";
    			if (DisplaySchemaInfoCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				DisplaySchemaInfoCompleted(this, args);
    			}
				}
				// Only reached after a captured EngineException; tempRetVal is never assigned, so
				// the Task's result is null in that case.
				return tempRetVal;
			});
		}

		/// <summary>
		///  Displays XML representation of current segment being processed by Vdavalidator.
		/// </summary>
		public string DisplayXMLInfo() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Returns the engine's GetDocumentXml text for the state it is currently in.
				return obj.GetDocumentXml();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///  Displays XML representation of current segment being processed by Vdavalidator.
		/// </summary>
		public Task<string> DisplayXMLInfoAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DisplayXMLInfoAsync";

			EngineException ce = null;
			string tempRetVal = null;
			// Follows the same pattern as DisplaySchemaInfoAsync: result on success, null plus
			// error fields in DisplayXMLInfoCompleted on EngineException.
			return Task.Run<string>(() => {
				try {
					return obj.GetDocumentXml();
				} catch (EngineException e) {
					ce = e;
				} finally {
					asyncMethodName = "";
    			if (DisplayXMLInfoCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				DisplayXMLInfoCompleted(this, args);
    			}
				}
				// Reached only when the engine call threw EngineException; tempRetVal is still
				// null here.
				return tempRetVal;
			});
		}

		/// <summary>
		///   Flushes cached data dependent on the specification version.
		/// </summary>
		public void Flush() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's CheckDocumentComplete; any EngineException it raises
				// becomes IPWorksEDIVdavalidatorException.
				obj.CheckDocumentComplete();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Flushes cached data dependent on the specification version.
		/// </summary>
		public Task FlushAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "FlushAsync";

			EngineException ce = null;
			// Runs CheckDocumentComplete on a pool thread; engine callbacks raised during it reach
			// the On event handlers on that thread.
			return Task.Run(() => {
				try {
					obj.CheckDocumentComplete();
					return;
				} catch (EngineException e) {
					ce = e;
				} finally {
					asyncMethodName = "";
    			if (FlushCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				FlushCompleted(this, args);
    			}
				}
			});
		}

		/// <summary>
		///   Loads a schemafile.
		/// </summary>
		public void LoadSchema(string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The file name goes to the engine's ApplyOptions; a missing or unreadable file
				// surfaces as an engine exception rewrapped here.
				obj.ApplyOptions(fileName);
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Loads a schemafile.
		/// </summary>
		public Task LoadSchemaAsync(string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaAsync";

			EngineException ce = null;
			return Task.Run(() => {
				try {
					obj.ApplyOptions(fileName);
					return;
				} catch (EngineException e) {
					ce = e;
				} finally {
					asyncMethodName = "";
    			if (LoadSchemaCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				LoadSchemaCompleted(this, args);
    			}
				}
			});
		}

		/// <summary>
		///   Loads a schemafile from the given stream.
		/// </summary>
		public void LoadSchemaStream(Stream schemaStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The caller's Stream is wrapped by StreamHelper before the engine reads it; this
				// call does not dispose it.
				obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Loads a schemafile from the given stream.
		/// </summary>
		public Task LoadSchemaStreamAsync(Stream schemaStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaStreamAsync";

			EngineException ce = null;
			return Task.Run(() => {
				try {
					// The stream is wrapped on the worker thread, so the caller must keep it open
					// until LoadSchemaStreamCompleted fires or the Task ends.
					obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
					return;
				} catch (EngineException e) {
					ce = e;
				} finally {
					asyncMethodName = "";
    			if (LoadSchemaStreamCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				LoadSchemaStreamCompleted(this, args);
    			}
				}
			});
		}

		/// <summary>
		///  Reset the state of the component.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Has no Async twin; it delegates to the engine's Reset after the license guard.
				obj.Reset();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Sets a stream containing the data to be validated.
		/// </summary>
		public void SetInputStream(Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Sets the wrapped stream as the engine's input source, the stream counterpart of
				// InputFile and InputData.
				obj.SetInputSource(StreamHelper.Wrap(inputStream));
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Sets a stream containing the data to be validated.
		/// </summary>
		public Task SetInputStreamAsync(Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetInputStreamAsync";

			EngineException ce = null;
			return Task.Run(() => {
				try {
					// As with LoadSchemaStreamAsync, the caller's stream is wrapped and handed
					// over on the worker thread.
					obj.SetInputSource(StreamHelper.Wrap(inputStream));
					return;
				} catch (EngineException e) {
					ce = e;
				} finally {
					asyncMethodName = "";
    			if (SetInputStreamCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				SetInputStreamCompleted(this, args);
    			}
				}
			});
		}

		/// <summary>
		///   Starts the process of parsing the input file.
		/// </summary>
		public void Validate() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's ClearErrors; errors it raises surface as
				// IPWorksEDIVdavalidatorException, and results are read afterwards from
				// ValidationErrors and the events raised during the call.
				obj.ClearErrors();
			}
			catch (EngineException ex) {
				throw new IPWorksEDIVdavalidatorException(ex);
			}
		}

		/// <summary>
		///   Starts the process of parsing the input file.
		/// </summary>
		public Task ValidateAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ValidateAsync";

			EngineException ce = null;
			return Task.Run(() => {
				try {
					// Same engine call as Validate, run on a pool thread, so OnValidationError and
					// the other events fire on that thread.
					obj.ClearErrors();
					return;
				} catch (EngineException e) {
					ce = e;
				} finally {
					// Released before ValidateCompleted is raised, so a handler of that event may
					// start another Async call.
					asyncMethodName = "";
    			if (ValidateCompleted != null) {
    				VdavalidatorAsyncCompletedEventArgs args = new VdavalidatorAsyncCompletedEventArgs();
    				if (ce != null) {
    					args._ErrorCode = ce.GetCode();
    					args._Description = ce.GetDescription();
    				}
    				ValidateCompleted(this, args);
    			}
				}
			});
		}
  }
}
