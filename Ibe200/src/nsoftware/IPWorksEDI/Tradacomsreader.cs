using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Reflection;

using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
  /// <summary>
  ///   The Tradacomsreader component is used to parse data or documents in the TRADACOMS format.
  /// </summary>
  public class Tradacomsreader : System.ComponentModel.Component, IComponentCore, IEdiParserEvents {
		/// <summary>Intended for internal use only. Runtime license.</summary>
		private string rtk;
		private bool rtk_pass;
		/// <summary>Validates the runtime license.</summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(66, typeof(Tradacomsreader), rtk);
			} catch (LicenseException eE) {
				string caption = "IPWorks EDI 2020 (Tradacomsreader)";
				string message = eE.Message;
				ShowTrialDialog(message, caption);
				rtk_pass = true;
			}
		}
		private void ShowTrialDialog(string error, string title) {
		}
		/// <summary>Runtime License that controls component execution.</summary>
		[ DefaultValue("") ]
		[ Category("TRADACOMSReader") ]
		[ Description("Runtime license key (derived automatically from the development license).") ]
		public string RuntimeLicense {
			// The key is fetched from the license manager once and then cached in the field. Any
			// failure while fetching is swallowed, and the getter returns an empty string rather
			// than null.
			get {
				if (rtk != null && rtk.Length > 0)
					return rtk;
				try {
					int missing_isize = 0;
					rtk = LicenseManager.GetRuntimeLicense(66, typeof(Tradacomsreader), ref missing_isize);
				} catch {}
				return (rtk != null) ? rtk : "";
			}
			set {
				// Null or empty values are ignored, so they cannot clear a key. The single value
				// "-" is stored and then immediately reset to null, which makes the next read
				// fetch the key again.
				if (value != null && value.Length > 0)
					rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>Information about the component. Click to visit the product web page.</summary>
		[ DefaultValue("IPWorks EDI 2020 - www.componentvendor.example") ]
		[ Description("Information about the component. Click to visit the product web page.") ]
		public string About {
			// The getter always returns a fixed build string, and the setter discards any value,
			// so a designer can assign to it harmlessly.
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set { ; }
		}

	/// <summary>
	/// This is the single engine that every property and method delegates to. It is disposed with
	/// the component.
	/// </summary>
	private ComponentEngine obj;

	// The SyncObject object to synchronize access to the C# component.
	private object syncObj;

		/// <summary>
		/// The context object is only stored here.
		/// </summary>
		private object uiContext;
		static bool IsAndroid;
		static Assembly UIAssembly;

  public Tradacomsreader() : this("") {
  }

  /// <summary>
  /// This overload chains with an empty key, so it never triggers the constructor-time check; only
  /// the UI context is recorded.
  /// </summary>
  public Tradacomsreader(object context) : this("") {
	uiContext = context;

  }

    private string asyncMethodName = "";
  /// <summary>
  ///   Creates a new instance of Tradacomsreader.
  /// </summary>
  public Tradacomsreader(string rtk) {
		// The engine defaults are applied inside a try that swallows engine errors, so
		// constructing the component never fails because of them. The values match the
		// DefaultValue attributes on BuildDOM, InputData, SchemaFormat and XPath.
		try {
		syncObj = new object();
		obj = new ComponentEngine(this, syncObj);
		obj.SetMode2((int)TradacomsreaderBuildDOMs.bdEntireDocument);
		obj.SetExtraData("");
		obj.SetPosition((int)TradacomsreaderSchemaFormats.schemaAutomatic);
		obj.ValidatePath("");
		} catch (EngineException) {
		}
		// A key given to the constructor is checked at once and the flag is set, so no method call
		// repeats the check. An empty key defers the check to the first licensed call.
		if (rtk != null && rtk.Length > 0) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
  }

	void MyDispose() {
		obj.Dispose();
	}

	/// <summary>
	/// The finally block makes sure the base component is disposed even when disposing the engine
	/// throws.
	/// </summary>
	protected override void Dispose(bool disposing) {
		try {
			MyDispose();
		} finally {
		base.Dispose(disposing);
		}
	}

  #region Events

  /// <summary>
  ///    Fires whenever a control segment is read that marks the end of a transaction.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a trailer control segment is read that marks the end of a new transaction.</para>
  /// </remarks>
  [Description("Fires whenever a control segment is read that marks the end of a transaction.")]
  public event OnEndTransactionHandler OnEndTransaction;
  public delegate void OnEndTransactionHandler(object sender, TradacomsreaderEndTransactionEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
    if (OnEndTransaction != null) {
      TradacomsreaderEndTransactionEventArgs e = new TradacomsreaderEndTransactionEventArgs();
      
// The charset is read from the engine when the event fires, so it reflects the engine state at
// that moment.
e.Charset = obj.GetCharset();
e._Tag = tag;
e._ControlNumber = controlNumber;
e._Count = count;
e._FullSegment = fullSegment;
      // A handler exception must not unwind through the engine's parse loop. It is wrapped with
      // code -1, reported through OnError, and stored as the engine's pending error.
      try {
        OnEndTransaction(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + __ex.Message);
        ReportEventError(__ce);
        // The pending error is handed to the engine after OnError has run. If an OnError handler
        // throws from ReportEventError, the exception escapes this catch block and this line is
        // skipped.
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a control segment is read that marks the end of a functional group.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a trailer control segment is read that marks the end of a new functional group.</para>
  /// </remarks>
  [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
  public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
  public delegate void OnEndFunctionalGroupHandler(object sender, TradacomsreaderEndFunctionalGroupEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
    if (OnEndFunctionalGroup != null) {
      TradacomsreaderEndFunctionalGroupEventArgs e = new TradacomsreaderEndFunctionalGroupEventArgs();
      
e.Charset = obj.GetCharset();
e._Tag = tag;
e._ControlNumber = controlNumber;
e._Count = count;
e._FullSegment = fullSegment;
      try {
        OnEndFunctionalGroup(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a control segment is read that marks the end of an interchange.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a trailer control segment is read that marks the end of a new interchange.</para>
  /// </remarks>
  [Description("Fires whenever a control segment is read that marks the end of an interchange.")]
  public event OnEndInterchangeHandler OnEndInterchange;
  public delegate void OnEndInterchangeHandler(object sender, TradacomsreaderEndInterchangeEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
    if (OnEndInterchange != null) {
      TradacomsreaderEndInterchangeEventArgs e = new TradacomsreaderEndInterchangeEventArgs();
      
e.Charset = obj.GetCharset();
e._Tag = tag;
e._ControlNumber = controlNumber;
e._FullSegment = fullSegment;
      try {
        OnEndInterchange(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires when the end of a loop is detected in a transaction set.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a new trailer loop control segment is read that marks the end of the loop in the current transaction set.</para>
  /// </remarks>
  [Description("Fires when the end of a loop is detected in a transaction set.")]
  public event OnEndLoopHandler OnEndLoop;
  public delegate void OnEndLoopHandler(object sender, TradacomsreaderEndLoopEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireEndLoop() {
    if (OnEndLoop != null) {
      TradacomsreaderEndLoopEventArgs e = new TradacomsreaderEndLoopEventArgs();
      
e.Charset = obj.GetCharset();
      try {
        OnEndLoop(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the EndLoop event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Information about errors during data delivery.
  /// </summary>
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, TradacomsreaderErrorEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      TradacomsreaderErrorEventArgs e = new TradacomsreaderErrorEventArgs();
      
e.Charset = obj.GetCharset();
e._ErrorCode = errorCode;
e._Description = description;
      try {
        OnError(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the Error event handler: " + __ex.Message);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a new transaction set is encountered and no schema is found for it.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a new transaction set is encountered and no schema is found for it.</para>
  /// </remarks>
  [Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
  public event OnResolveSchemaHandler OnResolveSchema;
  public delegate void OnResolveSchemaHandler(object sender, TradacomsreaderResolveSchemaEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireResolveSchema(string transactionCode, string standardVersion) {
    if (OnResolveSchema != null) {
      TradacomsreaderResolveSchemaEventArgs e = new TradacomsreaderResolveSchemaEventArgs();
      
e.Charset = obj.GetCharset();
e._TransactionCode = transactionCode;
e._StandardVersion = standardVersion;
      try {
        OnResolveSchema(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a data segment in a transaction set is read.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a new data segment is read in the current transaction set.</para>
  /// </remarks>
  [Description("Fires whenever a data segment in a transaction set is read.")]
  public event OnSegmentHandler OnSegment;
  public delegate void OnSegmentHandler(object sender, TradacomsreaderSegmentEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireSegment(string tag, string name, string loopName, string fullSegment) {
    if (OnSegment != null) {
      TradacomsreaderSegmentEventArgs e = new TradacomsreaderSegmentEventArgs();
      
e.Charset = obj.GetCharset();
e._Tag = tag;
e._Name = name;
e._LoopName = loopName;
e._FullSegment = fullSegment;
      try {
        OnSegment(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the Segment event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a control segment is read that marks the start of a functional group.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a control segment is read that marks the start of a new functional group.</para>
  /// </remarks>
  [Description("Fires whenever a control segment is read that marks the start of a functional group.")]
  public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
  public delegate void OnStartFunctionalGroupHandler(object sender, TradacomsreaderStartFunctionalGroupEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
    if (OnStartFunctionalGroup != null) {
      TradacomsreaderStartFunctionalGroupEventArgs e = new TradacomsreaderStartFunctionalGroupEventArgs();
      
e.Charset = obj.GetCharset();
e._Tag = tag;
e._ControlNumber = controlNumber;
e._FullSegment = fullSegment;
      try {
        OnStartFunctionalGroup(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a control segment is read that marks the start of an interchange.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a control segment is read that marks the start of a new interchange.</para>
  /// </remarks>
  [Description("Fires whenever a control segment is read that marks the start of an interchange.")]
  public event OnStartInterchangeHandler OnStartInterchange;
  public delegate void OnStartInterchangeHandler(object sender, TradacomsreaderStartInterchangeEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
    if (OnStartInterchange != null) {
      TradacomsreaderStartInterchangeEventArgs e = new TradacomsreaderStartInterchangeEventArgs();
      
e.Charset = obj.GetCharset();
e._Tag = tag;
e._ControlNumber = controlNumber;
e._FullSegment = fullSegment;
      try {
        OnStartInterchange(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires when the starting of a loop is detected in a transaction set.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a new loop control segment is encountered which provides iterative data in the current transaction set.</para>
  /// </remarks>
  [Description("Fires when the starting of a loop is detected in a transaction set.")]
  public event OnStartLoopHandler OnStartLoop;
  public delegate void OnStartLoopHandler(object sender, TradacomsreaderStartLoopEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartLoop(string name) {
    if (OnStartLoop != null) {
      TradacomsreaderStartLoopEventArgs e = new TradacomsreaderStartLoopEventArgs();
      
e.Charset = obj.GetCharset();
e._Name = name;
      try {
        OnStartLoop(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the StartLoop event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a control segment is read that marks the start of a transaction.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a control segment is read that marks the start of a new transaction.</para>
  /// </remarks>
  [Description("Fires whenever a control segment is read that marks the start of a transaction.")]
  public event OnStartTransactionHandler OnStartTransaction;
  public delegate void OnStartTransactionHandler(object sender, TradacomsreaderStartTransactionEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
    if (OnStartTransaction != null) {
      TradacomsreaderStartTransactionEventArgs e = new TradacomsreaderStartTransactionEventArgs();
      
e.Charset = obj.GetCharset();
e._Tag = tag;
e._ControlNumber = controlNumber;
e._Code = code;
e._FullSegment = fullSegment;
      try {
        OnStartTransaction(this, e);
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

  /// <summary>
  ///    Fires whenever a validation warning is encountered.
  /// </summary>
  /// <remarks>
  ///   <para>The Parse method fires this event when a segment being parsed raises a validation warning.</para>
  /// </remarks>
  [Description("Fires whenever a validation warning is encountered.")]
  public event OnWarningHandler OnWarning;
  public delegate void OnWarningHandler(object sender, TradacomsreaderWarningEventArgs e);

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
    if (OnWarning != null) {
      TradacomsreaderWarningEventArgs e = new TradacomsreaderWarningEventArgs();
      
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
      }
      catch (Exception __ex) {
        EngineException __ce = new EngineException(__ex, -1, "An unhandled error occurred in the Warning event handler: " + __ex.Message);
        ReportEventError(__ce);
        obj.SetEventError(__ce);
      }
    }
  }

	/// <summary>
	/// These arguments are built without a Charset, unlike the ones built by the Fire methods. A
	/// handler exception here is not caught.
	/// </summary>
	private void ReportEventError(EngineException ce) {
		if (OnError != null) { 
  		TradacomsreaderErrorEventArgs ev = new TradacomsreaderErrorEventArgs();
			ev._ErrorCode = ce.GetCode();
			ev._Description = ce.GetDescription();
			OnError(this, ev);
		}
	}
  #endregion

  /// <summary>
  ///   Gets or sets an object that can be used to synchronize access to this component.
  /// </summary>
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot {
	  // The sync root is held by the engine, and it was created with the private lock object at
	  // construction. Replacing it changes what the engine locks on.
	  get { return obj.GetSyncRoot(); }
	  set { obj.SetSyncRoot(value); }
  }

  /// <summary>
  ///   When True, an internal object model of the EDI document is created.
  /// </summary>
  /// <remarks>
  ///   <para>If true, the entire document will be loaded into memory before it is processed. The main advantage of this is that the full navigational capabilities of XPath expressions will be available when searching the document (e.g. some searches may not be possible if the full document is not loaded). The main disadvantage of this is that the entire document must be stored in memory, as opposed to in chunks in non-DOM mode, which may be a problem with large documents.</para>
  /// </remarks>
  [Category("TRADACOMSReader")]
  [Description("When True, an internal object model of the EDI document is created.")]
  [DefaultValue(TradacomsreaderBuildDOMs.bdEntireDocument)]
  public TradacomsreaderBuildDOMs BuildDOM {
    get {
      try {
        return (TradacomsreaderBuildDOMs) obj.GetMode2();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
    set {
      // The enum is passed to the engine as its integer value, so only defined members map to
      // engine modes.
      try {obj.SetMode2((int) value);
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The version of the EDI specification.
  /// </summary>
  /// <remarks>
  ///   <para>This property is populated when the <i>SchemaFormat</i> is <b>schemaAutomatic</b> and a complete message has been parsed successfully. The value will refer to the <b>Standard Version Number</b> of the Tradacoms message.</para>
  /// </remarks>
  [Category("TRADACOMSReader")]
  [Description("The version of the EDI specification.")]
  [DefaultValue("")]
  public string EDIStandardVersion {
    get {
      try {
        return obj.GetStrategyName();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   Extra data that has not been parsed by the component.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("Extra data that has not been parsed by the component.")]
  [DefaultValue("")]
  public string ExtraData {
    get {
      try {
        return obj.GetPendingSegmentText();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The data to parse.
  /// </summary>
  /// <remarks>
  ///   <para>Set this value to assign a Tradacoms document for parsing. Alternately, use the Parse method with a stream to set the document.</para>
  /// </remarks>
  [Category("TRADACOMSReader")]
  [Description("The data to parse.")]
  [DefaultValue("")]
  public string InputData {
    get {
      try {
        return obj.GetExtraData();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
    set {
      // The text is handed to the engine directly; this is the alternative to SetInputStream for
      // supplying a document.
      try {obj.SetExtraData(value);
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The file to parse.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("The file to parse.")]
  [DefaultValue("")]
  public string InputFile {
    get {
      try {
        return obj.GetInputFilePath();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
    set {
      try {obj.SetInputFilePath(value);
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   Current offset of the document being parsed.
  /// </summary>
  /// <remarks>
  ///   <para>Indicates the current position of the parser in the original Tradacoms stream. This can be used to register potential errors or to use in the ExtraData property to find the section of the document that was not parsed.</para>
  /// </remarks>
  [Category("TRADACOMSReader")]
  [Description("Current offset of the document being parsed.")]
  [DefaultValue(0L)]
  public long Offset {
    get {
      try {
        // This is the parser's position in the source. Read it with ExtraData to find input that
        // was not parsed.
        return obj.GetCharactersRead();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The format of the schema file.
  /// </summary>
  /// <remarks>
  ///   <para>Use this property to choose the format of the schema for validation of the document being parsed.</para>
  /// </remarks>
  [Category("TRADACOMSReader")]
  [Description("The format of the schema file.")]
  [DefaultValue(TradacomsreaderSchemaFormats.schemaAutomatic)]
  public TradacomsreaderSchemaFormats SchemaFormat {
    get {
      try {
        return (TradacomsreaderSchemaFormats) obj.GetPosition();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
    set {
      try {obj.SetPosition((int) value);
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   Number of child elements of the current segment.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("Number of child elements of the current segment.")]
  [DefaultValue(0)]
  public int XChildren {
    get {
      try {
        return obj.GetSelectedNodeChildCount();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   Collection of elements in the current EDI segment.
  /// </summary>
  /// <remarks>
  ///   <para>Provides access to all elements of the current EDI segment. Use the XPath property to choose the current segment.</para>
  /// </remarks>
  [Category("TRADACOMSReader")]
  [Description("Collection of elements in the current EDI segment.")]
  public EDIElementList XElements {
    get {
      try {
        // Each read builds a new list wrapper around the engine's elements, so the same collection
        // object is not returned twice.
        return new EDIElementList(obj.GetSegmentCollection(), true);
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }


  /// <summary>
  ///   Provides a way to point to a specific segment in the document.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("Provides a way to point to a specific segment in the document.")]
  [DefaultValue("")]
  public string XPath {
    get {
      try {
        return obj.GetCurrentPath();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
    set {
      // Setting the path selects the current segment. XSegment, XTag, XElements and the other X
      // members are read relative to it.
      try {obj.ValidatePath(value);
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The name of the current segment.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("The name of the current segment.")]
  [DefaultValue("")]
  public string XSegment {
    get {
      try {
        return obj.GetSelectedNodeName();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The number of the current segment.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("The number of the current segment.")]
  [DefaultValue(0)]
  public int XSegmentNumber {
    get {
      try {
        return obj.GetSelectedSegmentIndex();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   Indicates the current segment type.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("Indicates the current segment type.")]
  [DefaultValue(TradacomsreaderXSegmentTypes.stNone)]
  public TradacomsreaderXSegmentTypes XSegmentType {
    get {
      try {
        return (TradacomsreaderXSegmentTypes) obj.GetSelectedNodeType();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The tag of the current segment.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("The tag of the current segment.")]
  [DefaultValue("")]
  public string XTag {
    get {
      try {
        return obj.GetSelectedNodeTag();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   The transaction code of the current segment.
  /// </summary>
  [Category("TRADACOMSReader")]
  [Description("The transaction code of the current segment.")]
  [DefaultValue("")]
  public string XTransactionCode {
    get {
      try {
        return obj.GetSelectedNodeText();
      } catch(EngineException __ex) {
        throw new IPWorksEDITradacomsreaderException(__ex);
      }
    }
  }

  /// <summary>
  ///   Compiles the given schema into a binary format.
  /// </summary>
  /// <remarks>
  ///   <para>This method compiles the schema in <i>xsdSchema</i> and saves it to <i>binSchema</i>.</para>
  /// </remarks>
  /// <param name="xsdSchema"> The XSD schema file to compile.</param>
  /// <param name="binSchema">The file to save the compiled schema to.</param>
  public void CompileSchema(string xsdSchema, string binSchema) {
		// The license is checked on the first licensed call only. After that the flag is set and
		// later calls skip the check for the life of the instance.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // The XSD in the first path is compiled and written to the second. Engine errors are rethrown
    // as the component exception.
    try {obj.BuildLoopReference(xsdSchema, binSchema);
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task CompileSchemaAsync(string xsdSchema, string binSchema) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // This check and the assignment after it are plain field accesses with no lock, so the guard
    // is only reliable for calls made from one thread.
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "CompileSchemaAsync";
    // Only one task-based call may run at a time per instance. The name is set here and cleared in
    // the worker's finally block, so a second call made before that point throws instead of
    // sharing the engine.
    return Task.Run(() => {
      EngineException __ex = null;
      try {
      obj.BuildLoopReference(xsdSchema, binSchema);
        return;
      } catch(EngineException e) {
        __ex = e;
        return;
      } finally {
        // The busy name is cleared before the completion event fires, so a completion handler can
        // start the next task-based call without getting the "not yet completed" error.
        asyncMethodName = "";
        if (CompileSchemaCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          CompileSchemaCompleted(this, ev);
        }
      }
    });
  }

  public delegate void OnCompileSchemaCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;


  /// <summary>
  ///   Sets and retrieves configuration settings.
  /// </summary>
  /// <param name="configurationString"> A configuration string.</param>
  public string Config(string configurationString) {
    // These four keys are answered before the license check and are never passed to the engine.
    // The match is exact and case-sensitive, so "nodeid" reaches the engine instead.
    if (configurationString == "NodeID")
      return NodeIdentity.GetNodeId();
    if (configurationString == "BuildInfo")
      return "20.0.8162";
    if (configurationString == "MajorVersion")
      return "20";
    if (configurationString == "LicenseInfo")
      return LicenseManager.GetLicenseInfo(66, typeof(Tradacomsreader), rtk, "");
  	// Every other configuration string counts as a licensed call and is forwarded to the engine
  	// unchanged.
  	if (!rtk_pass) {
  		DoLicenseCheck();
  		rtk_pass = true;
  	}
    try {
      return obj.Config(configurationString);
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }

  /// <summary>
  ///   Displays a graphical tree representation of the schema used for validation of the Tradacoms objects.
  /// </summary>
  public string DisplaySchemaInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    try {
      return obj.GetPrintedSchemas();
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task<string> DisplaySchemaInfoAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DisplaySchemaInfoAsync";
    return Task.Run<string>(() => {
      EngineException __ex = null;
      string retval = null;
      try {
        // The value is returned from inside the try, and the finally block runs before the task
        // completes. The completion event therefore fires before an awaiting caller sees the
        // result.
        return retval = obj.GetPrintedSchemas();
      } catch(EngineException e) {
        // After a failure, control falls past the finally block to the trailing return, so the
        // task yields null rather than faulting.
        __ex = e;
      } finally {
        asyncMethodName = "";
        if (DisplaySchemaInfoCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          DisplaySchemaInfoCompleted(this, ev);
        }
      }
      return retval;
    });
  }

  public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;


  /// <summary>
  ///   Creates and displays a sample Tradacoms document, in standard XML format, according to the schema given.
  /// </summary>
  public string DisplayXMLInfo() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    try {
      return obj.GetDocumentXml();
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task<string> DisplayXMLInfoAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DisplayXMLInfoAsync";
    return Task.Run<string>(() => {
      EngineException __ex = null;
      string retval = null;
      try {
        return retval = obj.GetDocumentXml();
      } catch(EngineException e) {
        __ex = e;
      } finally {
        asyncMethodName = "";
        if (DisplayXMLInfoCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          DisplayXMLInfoCompleted(this, ev);
        }
      }
      return retval;
    });
  }

  public delegate void OnDisplayXMLInfoCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;


  /// <summary>
  ///   Flushes the parser of Tradacoms.
  /// </summary>
  public void Flush() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // Flush is a licensed call like the others. Its task-based form shares the single busy slot.
    try {obj.CheckDocumentComplete();
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task FlushAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "FlushAsync";
    return Task.Run(() => {
      EngineException __ex = null;
      try {
      obj.CheckDocumentComplete();
        return;
      } catch(EngineException e) {
        __ex = e;
        return;
      } finally {
        asyncMethodName = "";
        if (FlushCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          FlushCompleted(this, ev);
        }
      }
    });
  }

  public delegate void OnFlushCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnFlushCompletedHandler FlushCompleted;


  /// <summary>
  ///   Returns the current acknowledgement document in Tradacoms format.
  /// </summary>
  public string GenerateAck() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    try {
      // The acknowledgement is built from what the engine has parsed so far.
      return obj.ThrowNotImplemented();
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task<string> GenerateAckAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "GenerateAckAsync";
    return Task.Run<string>(() => {
      EngineException __ex = null;
      string retval = null;
      try {
        return retval = obj.ThrowNotImplemented();
      } catch(EngineException e) {
        __ex = e;
      } finally {
        asyncMethodName = "";
        if (GenerateAckCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          GenerateAckCompleted(this, ev);
        }
      }
      return retval;
    });
  }

  public delegate void OnGenerateAckCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnGenerateAckCompletedHandler GenerateAckCompleted;


  /// <summary>
  ///   Returns whether a specific segment is present in the current document.
  /// </summary>
  /// <remarks>
  ///   <para>Call this method to determine if a specific segment is present in the current Tradacoms document.</para>
  /// </remarks>
  /// <param name="XPath"> The XPath to the desired segment.</param>
  public bool HasXPath(string XPath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    try {
      // The argument is passed straight to the engine, unlike the XPath property, so the current
      // segment is not changed by this query.
      return obj.PathExists(XPath);
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task<bool> HasXPathAsync(string XPath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "HasXPathAsync";
    return Task.Run<bool>(() => {
      EngineException __ex = null;
      // On failure the task yields false, the same value as a path that is simply absent. Only the
      // completion event's error code tells the two apart.
      bool retval = false;
      try {
        return retval = obj.PathExists(XPath);
      } catch(EngineException e) {
        __ex = e;
      } finally {
        asyncMethodName = "";
        if (HasXPathCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          HasXPathCompleted(this, ev);
        }
      }
      return retval;
    });
  }

  public delegate void OnHasXPathCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnHasXPathCompletedHandler HasXPathCompleted;


  /// <summary>
  ///   Loads in the given XSD or compiled schema for the component to use to validate the structure of the Tradacoms data about to be parsed.
  /// </summary>
  /// <param name="fileName"> Path of the schema file.</param>
  public void LoadSchema(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // Accepts either an XSD or a compiled schema file, as the summary says; the path goes to the
    // engine unchanged.
    try {obj.ApplyOptions(fileName);
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task LoadSchemaAsync(string fileName) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    // LoadSchemaAsync shares the busy slot, so a schema load and a parse cannot overlap through
    // task-based calls.
    asyncMethodName = "LoadSchemaAsync";
    return Task.Run(() => {
      EngineException __ex = null;
      try {
      obj.ApplyOptions(fileName);
        return;
      } catch(EngineException e) {
        __ex = e;
        return;
      } finally {
        asyncMethodName = "";
        if (LoadSchemaCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          LoadSchemaCompleted(this, ev);
        }
      }
    });
  }

  public delegate void OnLoadSchemaCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;


  /// <summary>
  ///   Loads in the given schema stream for the component to use to validate the structure of the Tradacoms data about to be parsed.
  /// </summary>
  /// <param name="schemaStream"> A Stream of the schema.</param>
  public void LoadSchemaStream(System.IO.Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // Each call wraps the caller's stream afresh. The stream stays owned by the caller, and
    // disposing of it is not done here.
    try {obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task LoadSchemaStreamAsync(System.IO.Stream schemaStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "LoadSchemaStreamAsync";
    return Task.Run(() => {
      EngineException __ex = null;
      try {
      // The wrapping happens on the worker thread, so the caller must keep the stream open until
      // the task completes.
      obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
        return;
      } catch(EngineException e) {
        __ex = e;
        return;
      } finally {
        asyncMethodName = "";
        if (LoadSchemaStreamCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          LoadSchemaStreamCompleted(this, ev);
        }
      }
    });
  }

  public delegate void OnLoadSchemaStreamCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;


  /// <summary>
  ///   Parses a stream in the Tradacoms format.
  /// </summary>
  /// <remarks>
  ///   <para>Use this method to start parsing the document specified in the stream set with SetInputStream.</para>
  /// </remarks>
  public void Parse() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // Engine errors, including pending errors stored by event handlers, reach the caller as the
    // component's own exception type.
    try {obj.Parse();
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task ParseAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    // The completion event for a parse fires after all parse events have been raised on the worker
    // thread, so handlers run off the caller's thread.
    asyncMethodName = "ParseAsync";
    return Task.Run(() => {
      EngineException __ex = null;
      try {
      obj.Parse();
        return;
      } catch(EngineException e) {
        __ex = e;
        return;
      } finally {
        asyncMethodName = "";
        // The completion handler runs inside the finally block on the worker thread; an exception
        // from it faults the returned task.
        if (ParseCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          ParseCompleted(this, ev);
        }
      }
    });
  }

  public delegate void OnParseCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnParseCompletedHandler ParseCompleted;


  /// <summary>
  ///   Resets the Tradacoms component.
  /// </summary>
  public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // Reset has no task-based variant, so it does not check or touch the busy name and can run
    // while a task-based call is in progress.
    try {obj.Reset();
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }

  /// <summary>
  ///   Sets the input stream with an open stream containing the data to be parsed.
  /// </summary>
  /// <remarks>
  ///   <para>Use this method to set the buffer to be parsed for Tradacoms data.</para>
  /// </remarks>
  /// <param name="inputStream"> A Stream containing an EDI document to parse.</param>
  public void SetInputStream(System.IO.Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    // The stream is wrapped and handed to the engine for a later Parse call. It must stay readable
    // until parsing finishes.
    try {obj.SetInputSource(StreamHelper.Wrap(inputStream));
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task SetInputStreamAsync(System.IO.Stream inputStream) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "SetInputStreamAsync";
    return Task.Run(() => {
      EngineException __ex = null;
      try {
      obj.SetInputSource(StreamHelper.Wrap(inputStream));
        return;
      } catch(EngineException e) {
        __ex = e;
        return;
      } finally {
        asyncMethodName = "";
        if (SetInputStreamCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          SetInputStreamCompleted(this, ev);
        }
      }
    });
  }

  public delegate void OnSetInputStreamCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;


  /// <summary>
  ///   Returns whether the given xpath is valid or not.
  /// </summary>
  /// <remarks>
  ///   <para>Call this method to determine if an xpath is formatted correctly or not.</para>
  /// </remarks>
  /// <param name="xpath"> The desired xpath to check.</param>
  public bool TryXPath(string xpath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    try {
      // The xpath is passed straight to the engine and the current segment selected by the XPath
      // property is left as it is.
      return obj.CanNavigateTo(xpath);
    } catch(EngineException __ex) {
      throw new IPWorksEDITradacomsreaderException(__ex);
    }
  }
  public Task<bool> TryXPathAsync(string xpath) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
    if (asyncMethodName.Length > 0)
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "TryXPathAsync";
    return Task.Run<bool>(() => {
      EngineException __ex = null;
      bool retval = false;
      try {
        // A failed check returns false here as well, which is indistinguishable from a badly
        // formed path unless the completion event is observed.
        return retval = obj.CanNavigateTo(xpath);
      } catch(EngineException e) {
        __ex = e;
      } finally {
        asyncMethodName = "";
        if (TryXPathCompleted != null) {
          TradacomsreaderAsyncCompletedEventArgs ev = new TradacomsreaderAsyncCompletedEventArgs();
          if (__ex != null) {
            ev._ErrorCode = __ex.GetCode();
            ev._Description = __ex.GetDescription();
          }
          TryXPathCompleted(this, ev);
        }
      }
      return retval;
    });
  }

  public delegate void OnTryXPathCompletedHandler(object sender, TradacomsreaderAsyncCompletedEventArgs e);
  public event OnTryXPathCompletedHandler TryXPathCompleted;


	static Tradacomsreader() {
	}

 }
}
