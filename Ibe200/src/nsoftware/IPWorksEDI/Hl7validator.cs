using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	///   The Hl7validator component validates an HL7 document against a schema.
	/// </summary>
	public class Hl7validator : System.ComponentModel.Component, IEdiComponent4, IEdiEvents
		{
			private FieldNode obj;
			private object syncObj;
			private string rtk;
			private bool rtk_pass;
			private object uiContext;
			private static bool IsAndroid;
			private static System.Reflection.Assembly UIAssembly;
			
			#region Constructors and Destructors
		/// <summary>
		/// This constructor runs the string constructor with an empty key, so no license check
		/// happens here. The check is deferred to the first method call through rtk_pass.
		/// </summary>
		public Hl7validator() : this("")
		{
		}
		
		/// <summary>
		/// The context is only stored. Nothing shown in this class uses it to marshal events or
		/// completion callbacks.
		/// </summary>
		public Hl7validator(object context) : this("")
		{
			this.uiContext = context;
		}
		
		private string asyncMethodName = "";
		
		public Hl7validator(string rtk) 
		{
			// An EngineException during engine setup is swallowed, so construction itself does not
			// throw for engine errors.
			try
			{
				syncObj = new object();
				obj = new FieldNode(this, syncObj);
				// Input data starts as an empty string, and the format position starts at 0.
				// SchemaFormat reads this position back as its enum value.
				obj.SetExtraData("");
				obj.SetPosition(0);
			}
			catch (EngineException) 
			{
			}
			// A non-empty key is checked at once, and rtk_pass then stays true. Later calls skip
			// the check, and the RuntimeLicense getter returns this key without a lookup.
			if (rtk != null && rtk.Length > 0) 
			{
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}
		private void MyDispose()
		{
			this.obj.Dispose();
		}
		protected override void Dispose(bool disposing)
		{
			// The base Dispose runs in finally, so component cleanup still happens when disposing
			// the engine object throws.
			try
			{
				this.MyDispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// A LicenseException is turned into a call to ShowTrialDialog, which has an empty body
		/// here, and rtk_pass is then set true. Because of this, callers set the flag after every
		/// call, and the check runs at most once per instance.
		/// </summary>
		private void DoLicenseCheck() 
		{
            try {
                LicenseManager.CheckLicense(32, typeof(Hl7validator), rtk);
            } catch (LicenseException licenseEx) {
                string title = "IPWorks EDI 2020 (Hl7validator)";
                string error = licenseEx.Message;
                ShowTrialDialog(error, title);
                rtk_pass = true;
            }
		}
		
		private void ShowTrialDialog(string error, string title) {}
		#endregion

		/// <summary>
		///   Runtime license key (derived automatically from the development license).
		/// </summary>
		[DefaultValue("")]
		[Category("HL7Validator")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// A key that was already set or fetched is returned without another lookup.
			get {
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				}
				// Failures of the lookup are swallowed. A null result falls through to the empty
				// string, so this getter never returns null.
				try {
					int status = 0;
					rtk = LicenseManager.GetRuntimeLicense(32, typeof(Hl7validator), ref status);
				}
				catch (Exception) {
				}
				if (rtk != null) {
					return rtk;
				}
				return "";
			}
			set {
				// Null and empty values are ignored, so they cannot clear a key that is already
				// set.
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				// "-" is the one value that clears the stored key. It is first stored by the check
				// above and then reset to null, so the next read performs a fresh lookup.
				if (value == "-") {
					rtk = null;
				}
			}
		}

		/// <summary>
		///   Information about the component.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks EDI 2020 - www.edi-vendor.example")]
		public string About {
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}
			set {
			}
		}
		
		
		#region Events
		
		/// <summary>
		///   Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
		public delegate void OnEndFunctionalGroupHandler(object sender, Hl7validatorEndFunctionalGroupEventArgs e);

		/// <summary>
		///   This event is fired whenever a control segment is read that marks the end of an
		///   interchange.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment)
		{
			// The args object is built only when a handler is attached, so parsing with no
			// subscribers allocates nothing per event.
			if(OnEndFunctionalGroup != null) {
				Hl7validatorEndFunctionalGroupEventArgs e = new Hl7validatorEndFunctionalGroupEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;

        // A handler exception must not escape into the parser. It is wrapped with code -1,
        // reported through OnError, and then raised through the engine's own error path.
        try {
          OnEndFunctionalGroup(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndInterchangeHandler OnEndInterchange;
		public delegate void OnEndInterchangeHandler(object sender, Hl7validatorEndInterchangeEventArgs e);

		/// <summary>
		///   This event is fired whenever a control segment is read that marks the end of an
		///   interchange.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndInterchange(string tag, string controlNumber, string fullSegment)
		{
			if(OnEndInterchange != null) {
				Hl7validatorEndInterchangeEventArgs e = new Hl7validatorEndInterchangeEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;

        try {
          OnEndInterchange(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires when the end of a loop is detected in a transaction set.
		/// </summary>
		[Description("Fires when the end of a loop is detected in a transaction set.")]
		public event OnEndLoopHandler OnEndLoop;
		public delegate void OnEndLoopHandler(object sender, Hl7validatorEndLoopEventArgs e);

		/// <summary>
		///   This event fires when the end of the loop was detected.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndLoop()
		{
			if(OnEndLoop != null) {
				Hl7validatorEndLoopEventArgs e = new Hl7validatorEndLoopEventArgs();
				e.Charset = this.obj.GetCharset();
        try {
          OnEndLoop(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the EndLoop event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a control segment is read that marks the end of a transaction.
		/// </summary>
		[Description("Fires whenever a control segment is read that marks the end of a transaction.")]
		public event OnEndTransactionHandler OnEndTransaction;
		public delegate void OnEndTransactionHandler(object sender, Hl7validatorEndTransactionEventArgs e);

		/// <summary>
		///   This event is fired whenever a control segment is read that marks the end of an
		///   transaction.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment)
		{
			if(OnEndTransaction != null) {
				Hl7validatorEndTransactionEventArgs e = new Hl7validatorEndTransactionEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;

        try {
          OnEndTransaction(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, Hl7validatorErrorEventArgs e);

		/// <summary>
		///   This event fires whenever an error was generated.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			if(OnError != null) {
				Hl7validatorErrorEventArgs e = new Hl7validatorErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;

        try {
          OnError(this, e);
        } catch (Exception ex) {
          // Unlike the other Fire methods, this one does not call ReportEventError. Doing so would
          // send a failure of the OnError handler back into OnError.
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a new transaction set is encountered and no schema is found for it.
		/// </summary>
		[Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
		public event OnResolveSchemaHandler OnResolveSchema;
		public delegate void OnResolveSchemaHandler(object sender, Hl7validatorResolveSchemaEventArgs e);

		/// <summary>
		///   This event fires whenever a new transaction set is encountered and no schema is
		///   found for it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResolveSchema(string transactionCode, string standardVersion)
		{
			if(OnResolveSchema != null) {
				Hl7validatorResolveSchemaEventArgs e = new Hl7validatorResolveSchemaEventArgs();
				e.Charset = this.obj.GetCharset();
				e._TransactionCode = transactionCode;
				e._StandardVersion = standardVersion;

        try {
          OnResolveSchema(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a data segment in a transaction set is read.
		/// </summary>
		[Description("Fires whenever a data segment in a transaction set is read.")]
		public event OnSegmentHandler OnSegment;
		public delegate void OnSegmentHandler(object sender, Hl7validatorSegmentEventArgs e);

		/// <summary>
		///   This event fires whenever a data segment in a transaction set is read.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSegment(string tag, string name, string loopName, string fullSegment)
		{
			if(OnSegment != null) {
				Hl7validatorSegmentEventArgs e = new Hl7validatorSegmentEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._Name = name;
				e._LoopName = loopName;
				e._FullSegment = fullSegment;

        try {
          OnSegment(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the Segment event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a control segment is read that marks the start of a functional group.
		/// </summary>
		[Description("Fires whenever a control segment is read that marks the start of a functional group.")]
		public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
		public delegate void OnStartFunctionalGroupHandler(object sender, Hl7validatorStartFunctionalGroupEventArgs e);

		/// <summary>
		///   This event fires whenever a control segment is read that marks the start of a
		///   functional group.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment)
		{
			if(OnStartFunctionalGroup != null) {
				Hl7validatorStartFunctionalGroupEventArgs e = new Hl7validatorStartFunctionalGroupEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;

        try {
          OnStartFunctionalGroup(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a control segment is read that marks the start of an interchange.
		/// </summary>
		[Description("Fires whenever a control segment is read that marks the start of an interchange.")]
		public event OnStartInterchangeHandler OnStartInterchange;
		public delegate void OnStartInterchangeHandler(object sender, Hl7validatorStartInterchangeEventArgs e);

		/// <summary>
		///   This event is fired whenever a control segment is read that marks the start of an
		///   interchange.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartInterchange(string tag, string controlNumber, string fullSegment)
		{
			if(OnStartInterchange != null) {
				Hl7validatorStartInterchangeEventArgs e = new Hl7validatorStartInterchangeEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;

        try {
          OnStartInterchange(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires when the starting of a loop is detected in a transaction set.
		/// </summary>
		[Description("Fires when the starting of a loop is detected in a transaction set.")]
		public event OnStartLoopHandler OnStartLoop;
		public delegate void OnStartLoopHandler(object sender, Hl7validatorStartLoopEventArgs e);

		/// <summary>
		///   This event fires when the starting of a loop was detected.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartLoop(string name)
		{
			if(OnStartLoop != null) {
				Hl7validatorStartLoopEventArgs e = new Hl7validatorStartLoopEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Name = name;
        try {
          OnStartLoop(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the StartLoop event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a control segment is read that marks the start of a transaction.
		/// </summary>
		[Description("Fires whenever a control segment is read that marks the start of a transaction.")]
		public event OnStartTransactionHandler OnStartTransaction;
		public delegate void OnStartTransactionHandler(object sender, Hl7validatorStartTransactionEventArgs e);

		/// <summary>
		///   This event is fired whenever a control segment is read that marks the start of an
		///   transaction.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment)
		{
			if(OnStartTransaction != null) {
				Hl7validatorStartTransactionEventArgs e = new Hl7validatorStartTransactionEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Code = code;
				e._FullSegment = fullSegment;

        try {
          OnStartTransaction(this, e);
        } catch (Exception ex) {
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}
		/// <summary>
		///   Fires whenever a validation error is encountered.
		/// </summary>
		[Description("Fires whenever a validation error is encountered.")]
		public event OnValidationErrorHandler OnValidationError;
		public delegate void OnValidationErrorHandler(object sender, Hl7validatorValidationErrorEventArgs e);

		/// <summary>
		///   This event is fired when validation errors are encountered.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column)
		{
			if(OnValidationError != null) {
				Hl7validatorValidationErrorEventArgs e = new Hl7validatorValidationErrorEventArgs();
				e.Charset = this.obj.GetCharset();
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
          EngineException err = new EngineException(ex, -1, "An unhandled error occurred in the ValidationError event handler: " + ex.Message);
          ReportEventError(err);
          obj.SetEventError(err);
        }
			}

		}

    /// <summary>
    /// This sends a handler failure to OnError as an ordinary error event. The args get no Charset
    /// here, and an exception thrown by the OnError handler itself is not caught.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if (OnError != null) {
        Hl7validatorErrorEventArgs hl7eea = new Hl7validatorErrorEventArgs();
        hl7eea._ErrorCode = ce.GetCode();
        hl7eea._Description = ce.GetDescription();
        OnError(this, hl7eea);
      }
    }
		#endregion

		#region Public Properties
		
		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		/// <remarks>
		///   The property <c>SyncRoot</c> is used to help make components thread-safe. When
		///   multiple threads are accessing a single component, one thread can set the
		///   component's <c>SyncRoot</c> property to an object all threads must synchronize
		///   with. Threads that are not arranged to synchronize using such an object will not
		///   be synchronized, and will be able to make calls to the component that conflict
		///   with one another.  Threads that do arrange to synchronize using the SyncRoot
		///   object will avoid these conflicts.
		/// </remarks>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get {
				return this.obj.GetSyncRoot();
			}
			set {
				this.obj.SetSyncRoot(value);
			}
		}

		/// <summary>
		///   The version of the EDI specification.
		/// </summary>
		/// <remarks>
		///   This configuration setting indicates the version of the EDI specification. If not
		///   otherwise set, it can be retrieved from the input document being parsed.
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Validator")]
		[Description("The version of the EDI specification.")]
		public string EDIStandardVersion{
			get {
				try {
					// This property has no setter, so the version comes only from the engine, for
					// example after a document has been parsed.
					return this.obj.GetStrategyName();
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
			
		}
		
		/// <summary>
		///   The data to parse.
		/// </summary>
		/// <remarks>
		///   This setting contains the input data to parse and can optionally be set manually.
		///   For larger amounts specify the data through the
		///   <see cref="nsoftware.IPWorksEDI.Hl7validator.InputFile" /> property instead. 
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Validator")]
		[Description("The data to parse.")]
		public string InputData{
			get {
				try {
					return this.obj.GetExtraData();
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
			set {
				try {
					this.obj.SetExtraData(value);
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
		}
		
		/// <summary>
		///   The file to parse.
		/// </summary>
		/// <remarks>
		///   Set this property to the file that contains the data to parse.
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Validator")]
		[Description("The file to parse.")]
		public string InputFile{
			get {
				try {
					return this.obj.GetInputFilePath();
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
			set {
				try {
					this.obj.SetInputFilePath(value);
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
		}
		
		/// <summary>
		///   The format of the schema file.
		/// </summary>
		/// <remarks>
		///   This property is the format of the file that <see cref="nsoftware.IPWorksEDI.Hl7validator.LoadSchema" /> will load. Select
		///   'schemaAutomatic' to have the component attempt to automatically determine the
		///   format.
		/// </remarks>
		[DefaultValue(Hl7validatorSchemaFormats.schemaAutomatic)]
		[Category("HL7Validator")]
		[Description("The format of the schema file.")]
		public Hl7validatorSchemaFormats SchemaFormat{
			get {
				try {
					// The engine stores the format as an integer position, and it is cast straight
					// to the enum. A value outside the enum's defined members would come back as
					// an undefined enum value, not as an error.
					return (Hl7validatorSchemaFormats)this.obj.GetPosition();
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
			set {
				try {
					// The enum is stored as its integer value, so the order of the enum members
					// must match what the engine expects.
					this.obj.SetPosition((int) value);
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
		}
		
		/// <summary>
		///   Collection of validation errors for the current document.
		/// </summary>
		/// <remarks>
		///   This property contains the validation errors for the latest validation.
		/// </remarks>
		[Category("HL7Validator")]
		[Description("Collection of validation errors for the current document.")]
		public ValidationErrorDetailList ValidationErrors{
			get {
				try {
					// A new list wrapper is built on every read, so callers should keep a
					// reference instead of reading the property repeatedly inside a loop.
					return new ValidationErrorDetailList(this.obj.GetErrors(), true);
				}
				catch (EngineException __ex) {
						throw new IPWorksEDIHl7validatorException(__ex);
				}
			}
			
		}
		#endregion

		#region Public Methods
		
		/// <summary>
		///   Compiles the XML schema into a processed schema in order to speed up schema load
		///   time.
		/// </summary>
		public void CompileSchema(string xsdSchema, string binSchema) {
			// Every public method starts with the same one-time license check before it touches
			// the engine.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // The first argument is the XML schema to read, and the second is where the compiled
          // form is written.
          obj.BuildLoopReference(xsdSchema, binSchema);
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a schema compilation. At the end of the operation, the
		///   CompileSchemaCompleted event is fired.
		/// </summary>
		public Task CompileSchemaAsync(string xsdSchema, string binSchema) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			
			// Only one background operation may run at a time, and the name of the running one is
			// the guard. A second call fails here, on the caller's thread, before any task is
			// started.
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CompileSchemaAsync";
			return Task.Run(() => 
				{
					EngineException ex = null;
					try 
					{
						this.obj.BuildLoopReference(xsdSchema, binSchema);
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						// The guard is cleared before the completion event fires, so a
						// CompileSchemaCompleted handler may start another background operation.
						asyncMethodName = "";
						// Completion events run on the thread-pool thread that ran the task, not
						// on the captured uiContext, so UI handlers must marshal their own
						// updates.
						if(CompileSchemaCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							// Only an EngineException is turned into ErrorCode and Description.
							// Any other exception still clears the guard and fires the event with
							// no error details, then faults the returned task.
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							CompileSchemaCompleted(this, e);
						}
					}
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the CompileSchema method completes.
		/// </summary>
		public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
		public delegate void OnCompileSchemaCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);

		/// <summary>
		///   Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// These four keys are answered locally before the license check, so they work even on
			// an instance that has not yet been checked.
			if (configurationString == "NodeID") { return NodeIdentity.GetNodeId(); }
      if (configurationString == "BuildInfo") { return "20.0.8162"; }
      if (configurationString == "MajorVersion") { return "20"; }
            if (configurationString == "LicenseInfo") { return LicenseManager.GetLicenseInfo(32, typeof(Hl7validator), rtk, ""); }
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // Every other key, including assignments, is passed to the engine. Engine errors are
          // rethrown as the component's own exception type.
          return obj.Config(configurationString);
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   Displays the data contained in the various schemas that have been loaded.
		/// </summary>
		public string DisplaySchemaInfo() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          return obj.GetPrintedSchemas();
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a schema display operation. At the end of the operation, the
		///   DisplaySchemaInfoCompleted event is fired.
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
			return Task<string>.Run(() => 
				{
					EngineException ex = null;
					string toReturn=null;
					try 
					{
						toReturn = this.obj.GetPrintedSchemas();
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						// This finally block clears the guard even when GetPrintedSchemas throws,
						// so a failed display does not block later background calls.
						asyncMethodName = "";
						if(DisplaySchemaInfoCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							DisplaySchemaInfoCompleted(this, e);
						
						}
					}
					// On an EngineException, toReturn is still null, so the task completes with
					// null rather than faulting. The error is reported only through the
					// DisplaySchemaInfoCompleted event arguments.
					return toReturn;
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the DisplaySchemaInfo method completes.
		/// </summary>
		public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);
		
		/// <summary>
		///   Displays the data contained in the various XML files that have been loaded.
		/// </summary>
		public string DisplayXMLInfo() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          return obj.GetDocumentXml();
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a XML Information display operation. At the end of the
		///   operation, the DisplayXMLInfoCompleted event is fired.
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
			return Task<string>.Run(() => 
				{
					EngineException ex = null;
					string toReturn=null;
					try 
					{
						toReturn = this.obj.GetDocumentXml();
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						asyncMethodName = "";
						if(DisplayXMLInfoCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							DisplayXMLInfoCompleted(this, e);
						
						}
					}
					// As in DisplaySchemaInfoAsync, an EngineException leaves the result null, and
					// the error reaches the caller only through the completed event.
					return toReturn;
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the DisplayXMLInfo method completes.
		/// </summary>
		public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
		public delegate void OnDisplayXMLInfoCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);
		
		/// <summary>
		///   Frees any allocated memory or open resources.
		/// </summary>
		public void Flush() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // Flush is routed to the engine's document-completion step, so data still buffered from
          // a partial input is processed or reported here.
          obj.CheckDocumentComplete();
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a flush operation. At the end of the operation the
		///   FlushCompleted event is fired.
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
			return Task.Run(() => 
				{
					EngineException ex = null;
					try 
					{
						this.obj.CheckDocumentComplete();
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						asyncMethodName = "";
						if(FlushCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							FlushCompleted(this, e);
						}
					}
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the Flush method completes.
		/// </summary>
		public event OnFlushCompletedHandler FlushCompleted;
		public delegate void OnFlushCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);
		
		/// <summary>
		///   Loads the schema file to use to validate the HL7 document.
		/// </summary>
		public void LoadSchema(string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // The schema file name goes straight to the engine. The format used to read it follows
          // SchemaFormat, which should be set before this call.
          obj.ApplyOptions(fileName);
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a schema load operation. At the end of the operation, the
		///   LoadSchemaCompleted event is fired.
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
			return Task.Run(() => 
				{
					EngineException ex = null;
					try 
					{
						this.obj.ApplyOptions(fileName);
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						asyncMethodName = "";
						if(LoadSchemaCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							LoadSchemaCompleted(this, e);
						}
					}
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the LoadSchema method completes.
		/// </summary>
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		public delegate void OnLoadSchemaCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);

		/// <summary>
		///   Loads the schema from the specified stream to use to validate the HL7 document.
		/// </summary>
		public void LoadSchemaStream(Stream schemaStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // The caller's Stream is wrapped for the engine. It is read during this call, so it must
          // stay open until the call returns.
          obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a schema load operation. At the end of the operation, the
		///   LoadSchemaStreamCompleted event is fired.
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
			return Task.Run(() => 
				{
					EngineException ex = null;
					try 
					{
						// The stream is wrapped on the worker thread when the task runs, not when
						// the method is called. The caller must keep schemaStream open until
						// LoadSchemaStreamCompleted fires or the task finishes.
						this.obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						asyncMethodName = "";
						if(LoadSchemaStreamCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							LoadSchemaStreamCompleted(this, e);
						}
					}
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the LoadSchemaStream method completes.
		/// </summary>
		public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);
		
		/// <summary>
		///   Resets the component to its uninitialized state.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // Engine failures during Reset surface as the component exception, just as they do for
          // every other method.
          obj.Reset();
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   Sets the data input for the HL7 document when the input is a Stream.
		/// </summary>
		public void SetInputStream(Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // Unlike LoadSchemaStream, this only attaches the source. The stream may be read later,
          // during Validate, so it must stay open until validation finishes.
          obj.SetInputSource(StreamHelper.Wrap(inputStream));
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a input data stream load operation. At the end of the
		///   operation, the SetInputStreamCompleted event is fired.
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
			return Task.Run(() => 
				{
					EngineException ex = null;
					try 
					{
						// inputStream is captured by the lambda and wrapped later on the worker
						// thread, so it must stay open and unread by others until the task
						// finishes.
						this.obj.SetInputSource(StreamHelper.Wrap(inputStream));
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						asyncMethodName = "";
						if(SetInputStreamCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							SetInputStreamCompleted(this, e);
						}
					}
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the SetInputStream method completes.
		/// </summary>
		public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
		public delegate void OnSetInputStreamCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);
		
		/// <summary>
		///   Validates the data contained in the InputData or InputFile properties against the
		///   loaded schema
		/// </summary>
		public void Validate() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

        try {
          // Errors from the previous run are cleared before new ones are collected, so
          // ValidationErrors afterwards holds only this run's errors.
          obj.ClearErrors();
        } catch (EngineException ex) {
          throw new IPWorksEDIHl7validatorException(ex);
        }
		}
      
		/// <summary>
		///   This method starts a validate operation. At the end of operation, the
		///   ValidateCompleted event is fired.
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
			return Task.Run(() => 
				{
					EngineException ex = null;
					try 
					{
						this.obj.ClearErrors();
					} 
					catch (EngineException _ex) 
					{
						ex = _ex;
					}
					finally 
					{
						asyncMethodName = "";
						if(ValidateCompleted!= null) {
							Hl7validatorAsyncCompletedEventArgs e = new Hl7validatorAsyncCompletedEventArgs();
							
							if(ex != null) {
							e._ErrorCode = ex.GetCode();
							e._Description = ex.GetDescription();
							}
							ValidateCompleted(this, e);
						}
					}
				}
       
			);
		}
		
		/// <summary>
		///   The method will fire when the Validate method completes.
		/// </summary>
		public event OnValidateCompletedHandler ValidateCompleted;
		public delegate void OnValidateCompletedHandler(object sender, Hl7validatorAsyncCompletedEventArgs e);
		#endregion
		

		static Hl7validator() {
			}
		}
}
