using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Ibe200.Database;
using Core;
using System.Threading.Tasks;
using nsoftware.IPWorksEDI;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	///   The Hl7reader component is used to parse an EDI document according to a specific standard's schema.
	/// </summary>
	/// <remarks>
	///		<para>
	///		This document is composed of a hierarchical set of segments (control, data, or a loop of these).  Each segment may contain any number
	///		of elements, which can be subdivided into sub-elements (components) in some cases.  The component parses this document and provides
	///		navigation through the elements one at a time.
	///		</para>
	///		<para>
	///		Before parsing, the component must be given a document and a schema defining its structure.
	///		The document can be provided via <b>InputFile</b>, <b>InputData</b> or <b>SetInputStream</b>, and the schema via
	///		<b>LoadSchema</b> or <b>LoadSchemaStream</b>.
	///		</para>
	///		<para>
	///		Parsing begins when the <b>Parse</b> method is called.  Both the <b>EndLoop</b> and <b>EndTransaction</b> events are optional.  They
	///		will only be fired when looping or transactions are defined in the schema file.  The other events are always fired.
	///		<b>ResolveSchema</b> will give the user the opportunity to specify a schema for every transaction encountered if the schema
	///		supplied to the component is not the desired schema.
	///		</para>
	///		<para>
	///		The <b>XPath</b> property allows specific segment collections to be specified, and <b>XSegment</b> and all other X-
	///		properties provide convenient read-only access to the current segment collection.
	///		</para>
	///		<para>
	///		After a document has been parsed, <b>GenerateAck</b> can be called to generate an acknowledgement based on the most recent
	///		transaction data.
	///		</para>
	/// </remarks>
	public class Hl7reader : Component , IEventSource, IEdiParserEvents{
		private ElementNode obj;
		private Object syncObj;
		private String rtk;
		private bool rtk_pass = false;
		private object uiContext = null;

		static bool IsAndroid = false;
         static Assembly UIAssembly = null;

        /// <summary>The component's constructor.</summary>
        public Hl7reader() : this("")
        {
        }

        /// <summary>The component's constructor.</summary>
        /// <param name="context">Provides platform-specific context for the runtime.</param>
        /// <remarks>
        /// <para> The "context" parameter provides platform-specific context for the running application.  This parameter is
        /// required only if running in the following environments:
        /// <ul>
        /// <li>Xamarin - used to pass the platform-specific UIView object</li>
        /// <li> Server ASP - used to pass the HttpContext object into the component.  This object enables the component to
        /// store session-state information for use on subsequent page loads.</li></ul></para>
        /// </remarks>
        public Hl7reader(Object context) : this("")
        {
            // The context constructor chains to the empty-key constructor. No license check runs
            // here, and the context is only stored.
            uiContext = context;
        }

		private string asyncMethodName = "";

		/// <summary>The component's constructor.</summary>
		/// <remarks>
		/// <para>This is the constructor to use when supplying a runtime license via the \e RuntimeLicense property.</para>
		/// </remarks>
		public Hl7reader(String rtk){
			// These calls set the engine's defaults: build mode 0, empty input data, schema format
			// 0 and an empty path. An EngineException here is swallowed, so construction never
			// fails because of these defaults.
			try{
				syncObj = new Object();
				// The same lock object is handed to the engine. SyncRoot later reads and writes
				// the engine's value, not this field.
				this.obj = new ElementNode(this, syncObj);
				this.obj.SetMode2(0);
this.obj.SetExtraData("");
this.obj.SetPosition(0);
this.obj.ValidatePath("");
			}catch(EngineException){
			}

			// The license is checked at construction only when a key is supplied. Otherwise
			// rtk_pass stays false and the check runs on the first method call that tests it.
			if (rtk != null && rtk.Length > 0){
				this.rtk = rtk;
				this.DoLicenseCheck();
				// rtk_pass is set after DoLicenseCheck returns. A LicenseException is handled
				// inside DoLicenseCheck, so reaching this line does not mean the key was accepted.
				rtk_pass = true;
			}
		}

		/// <summary>
		/// The engine holds the parse state and any open input. Disposing it releases that state.
		/// </summary>
		private void MyDispose(){
			this.obj.Dispose();
		}

		///<summary>Releases all system resources associated with this component.</summary> 
		protected override void Dispose(bool disposing){
			// The finally block ensures base.Dispose runs even when the engine's Dispose throws.
			try {
				this.MyDispose();
			} 
			finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// A LicenseException is caught here and does not propagate. rtk_pass is set either way, so
		/// later calls do not repeat the check. Exceptions of other types from CheckLicense still
		/// reach the caller.
		/// </summary>
		private void DoLicenseCheck(){
			try{
				LicenseManager.CheckLicense(72, typeof(Hl7reader), this.rtk);
			}catch(LicenseException licenseException){
				string productName = "IPWorks EDI 2020 (Hl7reader)";
				string message = licenseException.Message;
				ShowTrialDialog(message, productName);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
        }

    ///<summary>Runtime license key (derived automatically from the development license).</summary>
    [DefaultValue("")]
    [Category("HL7Reader")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public String RuntimeLicense{
	    // A non-empty key that is already set wins. Otherwise the key is fetched once from
	    // LicenseManager and cached in rtk.
	    get{
		    if (rtk != null && rtk.Length > 0){
			    return rtk;
		    }
		    // Any failure while fetching the runtime key is swallowed, so the getter never throws.
		    try{
				    int len = 0;
				    rtk = LicenseManager.GetRuntimeLicense(72, typeof(Hl7reader), ref len);
			    }catch(Exception){
			    }
		    // The getter never returns null. An absent key is reported as an empty string.
		    if (rtk == null){
			    return "";
		    }
		    return rtk;
	    }
	    set{
		    // Null and empty values are ignored, so assigning "" does not clear an existing key.
		    if (value != null && value.Length > 0){
			    this.rtk = value;
		    }
		    // The single character "-" is the only value that clears the stored key. A later get
		    // then tries to fetch it from LicenseManager again.
		    if (value == "-"){
			    this.rtk = null;
		    }
	    }
    }
		
	/// <summary>Information about the component. Click to visit the product web page.</summary>
	[Description("Information about the component. Click to visit the product web page.")]
	[DefaultValue("IPWorks EDI 2020 - www.edi-components.example")]
	public String About{
		// The value is fixed, and assignments through the setter are ignored.
		get {return "IPWorks EDI 2020 [Build 8162]";}
		set {}
	}

    // *** EVENTS ***

		/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment)
    {
      // Argument objects are built only when a handler is attached, so an unhandled event costs
      // nothing per segment.
      if (OnEndFunctionalGroup != null)
      {
				Hl7readerEndFunctionalGroupEventArgs e = new Hl7readerEndFunctionalGroupEventArgs();
        // Charset is taken from the engine at the moment the event fires. It reflects the encoding
        // in effect for this segment.
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Count = count;
        e._FullSegment = fullSegment;
        try
        {
          // A handler exception does not escape into the parser. It is wrapped with code -1 and
          // reported through OnError, then recorded on the engine with SetEventError.
          OnEndFunctionalGroup(this, e);
        }
        catch (Exception _e)
        {
				  // Code -1 marks a failure raised by user handler code rather than by the engine.
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a control segment is read that marks the end of an interchange.</summary>
		[Description("Fires whenever a control segment is read that marks the end of an interchange.")]
		public event OnEndInterchangeHandler OnEndInterchange;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndInterchange(string tag, string controlNumber, string fullSegment)
    {
      if (OnEndInterchange != null)
      {
				Hl7readerEndInterchangeEventArgs e = new Hl7readerEndInterchangeEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;
        try
        {
          // Handler exceptions are contained here: reported through OnError and stored on the
          // engine, never thrown into the parse loop.
          OnEndInterchange(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the EndInterchange event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires when the end of a loop is detected in a transaction set.</summary>
		[Description("Fires when the end of a loop is detected in a transaction set.")]
		public event OnEndLoopHandler OnEndLoop;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndLoop()
    {
      if (OnEndLoop != null)
      {
				Hl7readerEndLoopEventArgs e = new Hl7readerEndLoopEventArgs();
        e.Charset = this.obj.GetCharset();
        try
        {
          // EndLoop carries no data beyond Charset, so handlers must track loop nesting from
          // StartLoop names themselves.
          OnEndLoop(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the EndLoop event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a control segment is read that marks the end of a transaction.</summary>
		[Description("Fires whenever a control segment is read that marks the end of a transaction.")]
		public event OnEndTransactionHandler OnEndTransaction;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment)
    {
      if (OnEndTransaction != null)
      {
				Hl7readerEndTransactionEventArgs e = new Hl7readerEndTransactionEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Count = count;
        e._FullSegment = fullSegment;
        try
        {
          // As with the other events, an exception from this handler becomes an EngineException
          // with code -1 and is reported rather than thrown.
          OnEndTransaction(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the EndTransaction event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary> Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description)
    {
      if (OnError != null)
      {
				Hl7readerErrorEventArgs e = new Hl7readerErrorEventArgs();
        e.Charset = this.obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try
        {
          // An exception thrown by the Error handler is only recorded on the engine. It is not
          // passed back through OnError, which keeps a faulty Error handler from being called
          // again for its own failure.
          OnError(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a new transaction set is encountered and no schema is found for it.</summary>
		[Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
		public event OnResolveSchemaHandler OnResolveSchema;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResolveSchema(string transactionCode, string standardVersion)
    {
      if (OnResolveSchema != null)
      {
				Hl7readerResolveSchemaEventArgs e = new Hl7readerResolveSchemaEventArgs();
        e.Charset = this.obj.GetCharset();
        e._TransactionCode = transactionCode;
        e._StandardVersion = standardVersion;
        try
        {
          // A handler here can load a schema for the unresolved transaction code before parsing
          // continues. An exception is wrapped and recorded like the other events.
          OnResolveSchema(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the ResolveSchema event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a data segment in a transaction set is read.</summary>
		[Description("Fires whenever a data segment in a transaction set is read.")]
		public event OnSegmentHandler OnSegment;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSegment(string tag, string name, string loopName, string fullSegment)
    {
      if (OnSegment != null)
      {
				Hl7readerSegmentEventArgs e = new Hl7readerSegmentEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._Name = name;
        e._LoopName = loopName;
        e._FullSegment = fullSegment;
        try
        {
          // This fires once per data segment, so work in the handler runs on every segment of the
          // document.
          OnSegment(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the Segment event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a control segment is read that marks the start of a functional group.</summary>
		[Description("Fires whenever a control segment is read that marks the start of a functional group.")]
		public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment)
    {
      if (OnStartFunctionalGroup != null)
      {
				Hl7readerStartFunctionalGroupEventArgs e = new Hl7readerStartFunctionalGroupEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;
        try
        {
          OnStartFunctionalGroup(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a control segment is read that marks the start of an interchange.</summary>
		[Description("Fires whenever a control segment is read that marks the start of an interchange.")]
		public event OnStartInterchangeHandler OnStartInterchange;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartInterchange(string tag, string controlNumber, string fullSegment)
    {
      if (OnStartInterchange != null)
      {
				Hl7readerStartInterchangeEventArgs e = new Hl7readerStartInterchangeEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._FullSegment = fullSegment;
        try
        {
          OnStartInterchange(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the StartInterchange event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires when the starting of a loop is detected in a transaction set.</summary>
		[Description("Fires when the starting of a loop is detected in a transaction set.")]
		public event OnStartLoopHandler OnStartLoop;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartLoop(string name)
    {
      if (OnStartLoop != null)
      {
				Hl7readerStartLoopEventArgs e = new Hl7readerStartLoopEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Name = name;
        try
        {
          OnStartLoop(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the StartLoop event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a control segment is read that marks the start of a transaction.</summary>
		[Description("Fires whenever a control segment is read that marks the start of a transaction.")]
		public event OnStartTransactionHandler OnStartTransaction;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment)
    {
      if (OnStartTransaction != null)
      {
				Hl7readerStartTransactionEventArgs e = new Hl7readerStartTransactionEventArgs();
        e.Charset = this.obj.GetCharset();
        e._Tag = tag;
        e._ControlNumber = controlNumber;
        e._Code = code;
        e._FullSegment = fullSegment;
        try
        {
          // Code names the transaction set, the same value a ResolveSchema handler may receive as
          // transactionCode.
          OnStartTransaction(this, e);
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the StartTransaction event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

		/// <summary>Fires whenever a validation warning is encountered.</summary>
		[Description("Fires whenever a validation warning is encountered.")]
		public event OnWarningHandler OnWarning;
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition)
    {
      if (OnWarning != null)
      {
				Hl7readerWarningEventArgs e = new Hl7readerWarningEventArgs();
        // All eight warning fields are copied as given. segmentNumber and elementPosition come
        // from the engine unchanged.
        e.Charset = this.obj.GetCharset();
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
        }
        catch (Exception _e)
        {
				  EngineException ex = new EngineException(_e, -1, "An unhandled error occurred in the Warning event handler: " + _e.Message);
          this.ReportEventError(ex);
          this.obj.SetEventError(ex);
        }
      }
    }

    /// <summary>
    /// This routes a handler failure to the OnError subscribers. It calls OnError directly, so an
    /// exception thrown by that handler propagates out of the Fire method that called it.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if (this.OnError != null) {
				Hl7readerErrorEventArgs e = new Hl7readerErrorEventArgs();
        // The code and description come from the wrapped EngineException, so handlers see -1 and
        // the "unhandled error" message.
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetDescription();
        this.OnError(this, e);
      }
    }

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
    
    // *** FIELDS ***

		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot{
			get{
				// The lock object lives in the engine. The value passed in the constructor can be
				// replaced through this setter.
				return obj.GetSyncRoot();
			}set{
				obj.SetSyncRoot(value);
			}
		}

		/// <summary>When True, an internal object model of the EDI document is created.</summary>
		/// <remarks>
		///<para>When True, all segments will be parsed in the component when it is opened.</para>
		///<para>The internal object model is represented by all the interchanges defined in the <b>XPath</b> property.</para>
		/// </remarks>
		[DefaultValue(Hl7readerBuildDOMs.bdEntireDocument)]
		[Category("HL7Reader")]
		[Description("When True, an internal object model of the EDI document is created.")]
		public Hl7readerBuildDOMs BuildDOM{
			get{
				try{
					// The engine stores the build mode as an integer. The Hl7readerBuildDOMs
					// values must match the engine's numbers for this cast to be meaningful.
					return (Hl7readerBuildDOMs)obj.GetMode2();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
			set{
				try{
					// This is the same engine setting the constructor initializes to 0.
					obj.SetMode2((int)value);
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
	
		/// <summary>The version of the EDI specification.</summary>
		/// <remarks>
		///	<para>The version of the specification as of when the schema for the transaction set was generated.</para>
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("The version of the EDI specification.")]
		public String EDIStandardVersion{
			get {
				try{
				return obj.GetStrategyName();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
	
		/// <summary>Extra data that has not been parsed by the component.</summary>
		/// <remarks>
		/// <para>The extra data that has not been parsed by the component.</para>
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("Extra data that has not been parsed by the component.")]
		public String ExtraData{
			get {
				try{
				// This returns whatever segment text the engine has pending and has not parsed
				// yet.
				return obj.GetPendingSegmentText();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}

		/// <summary>The data to parse.</summary>
		/// <remarks>
		///	<para>The data to be parsed by the component.</para>
		///
		///	<para><b>Note</b>: If the transaction set is unrecognized and there is no schema found for it, the <b>ResolveSchema</b> event will fire.</para>
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("The data to parse.")]
		public String InputData{
			get {
				try{
				// InputData is kept in the engine. The constructor starts it as an empty string.
				return obj.GetExtraData();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
			set {
				try{
					obj.SetExtraData(value);
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}

		/// <summary>The file to parse.</summary>
		/// <remarks>The file to be parsed by the component.</remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("The file to parse.")]
		public String InputFile{
			get {
				try{
				return obj.GetInputFilePath();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
			set {
				try{
					obj.SetInputFilePath(value);
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
	
		/// <summary>Current offset of the document being parsed.</summary>
		/// <remarks>The current offset of the segment currently being parsed in the component's input data stream.</remarks>
		[DefaultValue(0L)]
		[Category("HL7Reader")]
		[Description("Current offset of the document being parsed.")]
		public long Offset{
			get {
				try{
				// The offset counts characters read by the engine, not bytes.
				return obj.GetCharactersRead();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>The format of the schema file.</summary>
		/// <remarks>
		/// <para>This option specifies the format of the schema file being used for validation.</para>
		/// </remarks>
		[DefaultValue(Hl7readerSchemaFormats.schemaAutomatic)]
		[Category("HL7Reader")]
		[Description("The format of the schema file.")]
		public Hl7readerSchemaFormats SchemaFormat{
			get{
				try{
					// The schema format is stored as an integer in the engine. The constructor
					// starts it at 0, and the enum values must match the engine's numbering.
					return (Hl7readerSchemaFormats)obj.GetPosition();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
			set{
				try{
					obj.SetPosition((int)value);
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}

		/// <summary>Number of child elements of the current segment.</summary>
		/// <remarks>The number of elements contained by the current EDI segment.</remarks>
		[DefaultValue(0)]
		[Category("HL7Reader")]
		[Description("Number of child elements of the current segment.")]
		public int XChildren{
			get {
				try{
				return obj.GetSelectedNodeChildCount();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>Collection of elements in the current EDI segment.</summary>
		/// <remarks>
		///	<para>A collection of elements in the current EDI segment.</para>
		///
		///	<para>The collection can be used to get information about the contents of a segment.  The \e XChildren property will return the number of elements.</para>
		/// </remarks>
		[Category("HL7Reader")]
		[Description("Collection of elements in the current EDI segment.")]
		public EDIElementList XElements{
			get {
				try{
				// Each get builds a new list over the current segment's elements. Keep one
				// reference while iterating rather than reading the property repeatedly.
				return new EDIElementList(obj.GetSegmentCollection(), true);
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>Provides a way to point to a specific segment in the document.</summary>
		/// <remarks>
		/// <para>The path to the segment collection that should be considered the current segment collection.</para>
		/// </remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("Provides a way to point to a specific segment in the document.")]
		public String XPath{
			get {
				try{
				// The path reflects the engine's current node, which TryXPath can change when it
				// returns true.
				return obj.GetCurrentPath();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
			set {
				try{
					// Setting the path validates it and selects that node. An invalid path
					// surfaces as IPWorksEDIHl7readerException, and the X* properties then
					// describe the selected segment.
					obj.ValidatePath(value);
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>The name of the current segment.</summary>
		/// <remarks>The name of the current EDI segment.</remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("The name of the current segment.")]
		public String XSegment{
			get {
				try{
				return obj.GetSelectedNodeName();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>The number of the current segment.</summary>
		/// <remarks>The number of the current segment.</remarks>
		[DefaultValue(0)]
		[Category("HL7Reader")]
		[Description("The number of the current segment.")]
		public int XSegmentNumber{
			get {
				try{
				return obj.GetSelectedSegmentIndex();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>Indicates the current segment type.</summary>
		/// <remarks>The current segment type.</remarks>
		[DefaultValue(Hl7readerXSegmentTypes.stNone)]
		[Category("HL7Reader")]
		[Description("Indicates the current segment type.")]
		public Hl7readerXSegmentTypes XSegmentType{
			get {
				try{
					// The integer node type from the engine is cast straight to
					// Hl7readerXSegmentTypes. The enum must track the engine's values.
					return (Hl7readerXSegmentTypes)obj.GetSelectedNodeType();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>The tag of the current segment.</summary>
		/// <remarks>The tag of the current EDI segment.</remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("The tag of the current segment.")]
		public String XTag{
			get {
				try{
				return obj.GetSelectedNodeTag();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		/// <summary>The transaction code of the current segment.</summary>
		/// <remarks>The transaction code of the current EDI segment.</remarks>
		[DefaultValue("")]
		[Category("HL7Reader")]
		[Description("The transaction code of the current segment.")]
		public String XTransactionCode{
			get {
				try{
				return obj.GetSelectedNodeText();
				}catch(EngineException __ex){
				IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
			}
		}
		
		// METHODS
		
		/// <summary>This method compiles an XML Schema document into a binary.</summary>
		/// <remarks>
		///	<para>This method can be used to compile an XSD schema into a binary file to be used for parsing.</para>
		/// </remarks>
		public void CompileSchema(String xsdSchema, String binSchema){
			// This is the deferred license check. It runs once per component, on the first call
			// that reaches it, when no key was given to the constructor.
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// xsdSchema is the source XSD and binSchema the output file. Engine failures are
				// rethrown as IPWorksEDIHl7readerException.
				obj.BuildLoopReference(xsdSchema, binSchema);
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of CompileSchema. For usage information, see CompileSchema.</summary>
		/// <remarks>This method can be used to compile an XSD schema into a binary file to be used for parsing.</remarks>
		public Task CompileSchemaAsync(String xsdSchema, String binSchema){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one async operation may be in flight per component, across all the *Async
			// methods. The guard throws InvalidOperationException synchronously in the caller's
			// thread, before any task is created. A non-empty asyncMethodName means busy and holds
			// the name of the running call.
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// The name must be set before Task.Run, so that a second call made right after this
			// one returns sees the component as busy.
			asyncMethodName = "CompileSchemaAsync";

			EngineException exception = null;

			// The work runs on a thread-pool thread through Task.Run. Engine failures are caught
			// and stored rather than rethrown, so the returned task always completes normally. A
			// failed CompileSchemaAsync reaches the caller only through the error code and
			// description in CompileSchemaCompleted. With no handler attached, the failure is not
			// reported at all.
			Action f = () =>
			{
				// The exception slot is cleared inside the task, so a stale value cannot leak into
				// the completion arguments.
				exception = null;
				try { obj.BuildLoopReference(xsdSchema, binSchema); }
				catch (EngineException _exc) { exception = _exc; }
				finally
				{
					// The busy marker is cleared before the completion event is raised. This lets
					// a CompileSchemaCompleted handler start another async call without hitting
					// the "has not yet completed" guard.
					asyncMethodName = "";
					
					if (this.CompileSchemaCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						// Error fields are filled only when the engine threw. On success the
						// handler receives the default values of Hl7readerAsyncCompletedEventArgs.
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.CompileSchemaCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}
		
		/// <summary>Sets or retrieves a configuration setting.</summary>
		/// <remarks>This method can be used to set the license key for the component.</remarks>
		public string Config(string configurationString){
			// These four keys are answered before the license check, so they work on an unlicensed
			// component. Any other key goes through the check and then to the engine.
			if (configurationString == "NodeID"){
				return NodeIdentity.GetNodeId();
			}

			if (configurationString == "BuildInfo"){
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion"){
				return "20";
			}
			if (configurationString == "LicenseInfo"){
				// This passes the current rtk, which may be null if neither the constructor nor
				// RuntimeLicense has set it.
				return LicenseManager.GetLicenseInfo(72, typeof(Hl7reader), this.rtk, "");
			}
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// An engine failure for an unknown or invalid setting surfaces as
				// IPWorksEDIHl7readerException.
				return obj.Config(configurationString);
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}

		/// <summary>Returns information about the current schema to the user.</summary>
		/// <remarks>
		///	<para>This method will output metadata about the schema file. This metadata includes:
		///<list type="bullet"><item>Standard name</item><item>Standard version</item><item>Standard system</item><item>Transaction set id</item><item>Transaction set name</item><item>Transaction set number</item><item>Document structure</item><item>Document structure generation time</item></list></para>
		///
		///	<para>This method requires the schema file to be loaded first via <b>LoadSchema</b>, <b>LoadSchemaStream</b> or <b>XPath</b>.</para>
		///
		///	<para>The schema information is presented in XML format, with the root element named SchemaInformation.</para>
		/// </remarks>
		public string DisplaySchemaInfo(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// This needs a schema already loaded. Otherwise the engine failure surfaces as
				// IPWorksEDIHl7readerException.
				return obj.GetPrintedSchemas();
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of DisplaySchemaInfo. For usage information, see DisplaySchemaInfo.</summary>
		/// <remarks>This method will output meta-data about the schema file.</remarks>
		public Task<string> DisplaySchemaInfoAsync(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DisplaySchemaInfoAsync";

			EngineException exception = null;
			string retval = null;

			// On engine failure the task still completes, with a null result. The failure is
			// visible only in DisplaySchemaInfoCompleted.
			Func<string> f = () =>
			{
				exception = null;
				try { retval = obj.GetPrintedSchemas();
				return retval;
}
				catch (EngineException _exc) { exception = _exc; return retval; }
				finally
				{
					// The busy marker is cleared before the completion event, as in
					// CompileSchemaAsync. A handler may therefore chain another async call.
					asyncMethodName = "";
					
					if (this.DisplaySchemaInfoCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.DisplaySchemaInfoCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Writes document information in XML format to the user.</summary>
		/// <remarks>
		///	<para>This method will return structured XML data that contains information about the transaction sets and their component segments contained in the document.</para>
		/// </remarks>
		public string DisplayXMLInfo(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// The XML describes the document the engine currently holds, so call this after
				// Parse.
				return obj.GetDocumentXml();
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of DisplayXMLInfo. For usage information, see DisplayXMLInfo.</summary>
		/// <remarks>This method will return structured XML data that contains information about the transaction sets and their component segments contained in the document.</remarks>
		public Task<string> DisplayXMLInfoAsync(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DisplayXMLInfoAsync";

			EngineException exception = null;
			string retval = null;

			// On engine failure the task completes with a null result. The error code and
			// description go only to DisplayXMLInfoCompleted.
			Func<string> f = () =>
			{
				exception = null;
				try { retval = obj.GetDocumentXml();
				return retval;
}
				catch (EngineException _exc) { exception = _exc; return retval; }
				finally
				{
					asyncMethodName = "";
					
					if (this.DisplayXMLInfoCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.DisplayXMLInfoCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Flushes the output for the current document.</summary>
		public void Flush(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// Flush asks the engine to check that the current document is complete. An
				// incomplete document surfaces as an exception.
				obj.CheckDocumentComplete();
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of Flush. For usage information, see Flush.</summary>
		public Task FlushAsync(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "FlushAsync";

			EngineException exception = null;

			Action f = () =>
			{
				exception = null;
				try { obj.CheckDocumentComplete();
 }
				catch (EngineException _exc) { exception = _exc; }
				finally
				{
					asyncMethodName = "";
					
					if (this.FlushCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.FlushCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>This method generates the subsequent acknowledgement based on the last data that was parsed.</summary>
		/// <remarks>
		///	<para>This method is to be called when transaction data has been parsed.</para>
		/// </remarks>
		public string GenerateAck(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// This returns the engine's result for the most recently parsed data.
				return obj.ThrowNotImplemented();
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of GenerateAck. For usage information, see GenerateAck.</summary>
		/// <remarks>This method generates the subsequent acknowledgement based on the last data that was parsed.</remarks>
		public Task<string> GenerateAckAsync(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GenerateAckAsync";

			EngineException exception = null;
			string retval = null;

			// The task result is null when the engine throws. The error is carried only by
			// GenerateAckCompleted.
			Func<string> f = () =>
			{
				exception = null;
				try { retval = obj.ThrowNotImplemented();
				return retval;
}
				catch (EngineException _exc) { exception = _exc; return retval; }
				finally
				{
					asyncMethodName = "";
					
					if (this.GenerateAckCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.GenerateAckCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Determines if a node exists based on the specified XPath.</summary>
		/// <remarks>
		///	<para>The purpose of \e HasXPath is to determine if a node exists based on the specified XPath. This is especially useful when the Boolean return value from <b>TryXPath</b> is undesired.</para>
		///
		///	<para>If \e HasXPath returns True, there will be no modification to the current node selection; the XPath property will return the same value as before the invocation of \e HasXPath. For instance, if the XPath property is currently /0/1/0, and \e HasXPath("/1/0") is the method's argument, the XPath property will remain unchanged.</para>
		/// </remarks>
		public bool HasXPath(String XPath){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// Unlike TryXPath, this leaves the current node unchanged whatever the result.
				return obj.PathExists(XPath);
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of HasXPath. For usage information, see HasXPath.</summary>
		/// <remarks>The purpose of \e HasXPath is to determine if a node exists based on the specified XPath.</remarks>
		public Task<bool> HasXPathAsync(String XPath){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "HasXPathAsync";

			EngineException exception = null;
			bool retval = false;

			// When the engine throws, the task result is false, which looks the same as "path not
			// found". Check HasXPathCompleted to tell the two apart.
			Func<bool> f = () =>
			{
				exception = null;
				try { retval = obj.PathExists(XPath);
				return retval;
}
				catch (EngineException _exc) { exception = _exc; return retval; }
				finally
				{
					asyncMethodName = "";
					
					if (this.HasXPathCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.HasXPathCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Loads the given schema file for use during parsing.</summary>
		/// <remarks>If only one schema is needed for the transaction set in the document (which is the typical case), this is the preferred method of loading the schema.</remarks>
		public void LoadSchema(String fileName){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// This loads the schema file into the engine for the following Parse.
				obj.ApplyOptions(fileName);
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of LoadSchema. For usage information, see LoadSchema.</summary>
		/// <remarks>If only one schema is needed for the transaction set in the document (which is the typical case), this is the preferred method of loading the schema.</remarks>
		public Task LoadSchemaAsync(String fileName){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaAsync";

			EngineException exception = null;

			Action f = () =>
			{
				exception = null;
				try { obj.ApplyOptions(fileName);
 }
				catch (EngineException _exc) { exception = _exc; }
				finally
				{
					asyncMethodName = "";
					
					if (this.LoadSchemaCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.LoadSchemaCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Loads the given schema file for use during parsing.</summary>
		/// <remarks>If only one schema is needed for the transaction set in the document (which is the typical case), this is the preferred method of loading the schema.</remarks>
		public void LoadSchemaStream(System.IO.Stream schemaStream){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// The stream is wrapped for the engine and read synchronously here.
				obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of LoadSchemaStream. For usage information, see LoadSchemaStream.</summary>
		/// <remarks>If only one schema is needed for the transaction set in the document (which is the typical case), this is the preferred method of loading the schema.</remarks>
		public Task LoadSchemaStreamAsync(System.IO.Stream schemaStream){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaStreamAsync";

			EngineException exception = null;

			// The schema stream is read on a thread-pool thread. The caller must keep it open
			// until LoadSchemaStreamCompleted fires or the task completes.
			Action f = () =>
			{
				exception = null;
				try { obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
 }
				catch (EngineException _exc) { exception = _exc; }
				finally
				{
					asyncMethodName = "";
					
					if (this.LoadSchemaStreamCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.LoadSchemaStreamCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Parses the given input source.</summary>
		/// <remarks>
		///	<para>This method parses an input source from InputData, InputFile or InputStream (in that order). In doing so, the component will perform the following actions:</para>
		///
		///	<para>If <b>BuildDOM</b> is True, the internal object model of the input source will be created. If no schema is given, or the transaction set is not
		///found in the schema given, the event <b>ResolveSchema</b> will fire. Otherwise, parsing will proceed using the given schema.
		///<b>Segment</b> will fire for each segment of the transaction set, <b>StartTransaction</b> and <b>EndTransaction</b> will open and close 
		///each transaction set contained in the document, respectively, and <b>Warning</b> will fire if an error in the data was detected by the schema.</para>
		/// </remarks>
		public void Parse(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// Parse events fire synchronously on the calling thread during this call. An
				// exception recorded by a handler is stored in the engine, not thrown directly
				// from the handler.
				obj.Parse();
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of Parse. For usage information, see Parse.</summary>
		/// <remarks>This method parses an input source from InputData, InputFile or InputStream (in that order).</remarks>
		public Task ParseAsync(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ParseAsync";

			EngineException exception = null;

			// Parse events such as Segment and Warning fire on the thread-pool thread that runs
			// this task, not on the caller's thread.
			Action f = () =>
			{
				exception = null;
				try { obj.Parse();
 }
				catch (EngineException _exc) { exception = _exc; }
				finally
				{
					// The busy marker is cleared before ParseCompleted is raised, so a handler can
					// start a follow-up call such as GenerateAckAsync.
					asyncMethodName = "";
					
					if (this.ParseCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.ParseCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Resets the current document properties.</summary>
		public void Reset(){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// Reset clears the engine's document state. Whether settings such as BuildDOM
				// survive depends on the engine.
				obj.Reset();
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Sets the data stream from which to parse data.</summary>
		/// <remarks>Use this method to parse data from a stream.</remarks>
		public void SetInputStream(System.IO.Stream inputStream){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// The input stream is wrapped for the engine. It must stay readable until Parse
				// has consumed it.
				obj.SetInputSource(StreamHelper.Wrap(inputStream));
				return;
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of SetInputStream. For usage information, see SetInputStream.</summary>
		/// <remarks>Use this method to parse data from a stream.</remarks>
		public Task SetInputStreamAsync(System.IO.Stream inputStream){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetInputStreamAsync";

			EngineException exception = null;

			// The stream is wrapped inside the task. It must stay open and must not be touched by
			// the caller until the task finishes.
			Action f = () =>
			{
				exception = null;
				try { obj.SetInputSource(StreamHelper.Wrap(inputStream));
 }
				catch (EngineException _exc) { exception = _exc; }
				finally
				{
					asyncMethodName = "";
					
					if (this.SetInputStreamCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.SetInputStreamCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

		/// <summary>Determines if a node exists based on the specified XPath.</summary>
		/// <remarks>
		///	<para>The purpose of \e TryXPath is to determine if a node exists based on the specified XPath. If \e TryXPath returns True, the last node match of the given XPath becomes the current node, as if the XPath property had been set to that path.</para>
		///
		///	<para>If \e TryXPath returns False, the current node (e.g. the XPath property) remains unchanged.</para>
		/// </remarks>
		public bool TryXPath(String xpath){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				// On true, the matched node becomes current, as if XPath had been set. On false,
				// the selection is left as it was.
				return obj.CanNavigateTo(xpath);
			}catch(EngineException __ex){
			IPWorksEDIHl7readerException ex = new IPWorksEDIHl7readerException(__ex);
        throw ex;}
		}
		/// <summary>Asynchronous version of TryXPath. For usage information, see TryXPath.</summary>
		/// <remarks>The purpose of \e TryXPath is to determine if a node exists based on the specified XPath.</remarks>
		public Task<bool> TryXPathAsync(String xpath){
			if (rtk_pass == false){
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "TryXPathAsync";

			EngineException exception = null;
			bool retval = false;

			// When the engine throws, the task result is false, the same as a path that does not
			// exist. Only TryXPathCompleted carries the error.
			Func<bool> f = () =>
			{
				exception = null;
				try { retval = obj.CanNavigateTo(xpath);
				return retval;
}
				catch (EngineException _exc) { exception = _exc; return retval; }
				finally
				{
					asyncMethodName = "";
					
					if (this.TryXPathCompleted != null)
					{
						Hl7readerAsyncCompletedEventArgs e = new Hl7readerAsyncCompletedEventArgs();
						if (exception != null) { e._ErrorCode = exception.GetCode(); e._Description = exception.GetDescription(); }
						this.TryXPathCompleted(this, e);
					}
				}
			};

			return Task.Run(f);
		}

	// Event Contracts

		public delegate void OnCompileSchemaCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnDisplayXMLInfoCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnEndFunctionalGroupHandler(object sender, Hl7readerEndFunctionalGroupEventArgs e);
		public delegate void OnEndInterchangeHandler(object sender, Hl7readerEndInterchangeEventArgs e);
		public delegate void OnEndLoopHandler(object sender, Hl7readerEndLoopEventArgs e);
		public delegate void OnEndTransactionHandler(object sender, Hl7readerEndTransactionEventArgs e);
		public delegate void OnErrorHandler(object sender, Hl7readerErrorEventArgs e);
		public delegate void OnFlushCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnGenerateAckCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnHasXPathCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnLoadSchemaCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnParseCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnResolveSchemaHandler(object sender, Hl7readerResolveSchemaEventArgs e);
		public delegate void OnSegmentHandler(object sender, Hl7readerSegmentEventArgs e);
		public delegate void OnSetInputStreamCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnStartFunctionalGroupHandler(object sender, Hl7readerStartFunctionalGroupEventArgs e);
		public delegate void OnStartInterchangeHandler(object sender, Hl7readerStartInterchangeEventArgs e);
		public delegate void OnStartLoopHandler(object sender, Hl7readerStartLoopEventArgs e);
		public delegate void OnStartTransactionHandler(object sender, Hl7readerStartTransactionEventArgs e);
		public delegate void OnTryXPathCompletedHandler(object sender, Hl7readerAsyncCompletedEventArgs e);
		public delegate void OnWarningHandler(object sender, Hl7readerWarningEventArgs e);
}

}
