/*
 * Wraps one translation engine instance so that callers can translate VDA data to or from XML and
 * JSON through properties, methods and events. Every property and method forwards to the engine
 * held in obj and rethrows any EngineException as IPWorksEDIVdatranslatorException, so callers
 * deal with a single exception type. During its work the engine calls back into the public Fire*
 * methods. Each Fire* method builds an event-args object, raises the matching event, and catches
 * any exception a handler throws so that it is reported rather than left to escape into the
 * engine. Each *Async method runs the same engine call on the thread pool, reports its outcome
 * through a *Completed event, and is refused while another async call is still marked as running
 * in asyncMethodName. A typical order is to set the input, output and schema first, and then call
 * Translate or TranslateAsync.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	///   The VDA Translator component translates documents between VDA and XML/JSON.
	/// </summary>
	public class Vdatranslator : System.ComponentModel.Component, Ibe200.Database.IRuntimeComponent, Ibe200.Database.IInterchangeEvents {
		/// <summary>
		/// The engine that does all the real work. It is created in the string constructor, which
		/// passes this object so the engine can call the Fire* methods. If creating it throws
		/// EngineException, the constructor swallows the error and this stays null. Later members
		/// then fail with NullReferenceException instead of the component's own exception type.
		/// </summary>
		private TranslatorCore obj;
		/// <summary>
		/// Handed to the engine at construction as its synchronization object. The SyncRoot
		/// property reads and replaces the engine's copy, not this field.
		/// </summary>
		private object syncObj = new object();
		/// <summary>
		/// The runtime key. An empty string means no key was given. The RuntimeLicense getter may
		/// fill it lazily, and setting RuntimeLicense to "-" turns it to null.
		/// </summary>
		string rtk = "";
		/// <summary>
		/// Becomes true once DoLicenseCheck has run, so each public method performs that check at
		/// most once per instance rather than on every call.
		/// </summary>
		bool rtk_pass = false;
		/// <summary>
		/// Chains to the string constructor with an empty key, so no check runs at construction. It
		/// is deferred until the first method that tests rtk_pass.
		/// </summary>
		public Vdatranslator()
			: this("") {
		}

		object uiContext;
		static bool IsAndroid;
		static Assembly UIAssembly = null;
		/// <summary>
		/// Runs the full empty-key construction first and only then stores the context object.
		/// </summary>
		public Vdatranslator(object context) : this("") {
			uiContext = context;
		}

		/// <summary>
		/// Holds the name of the async method currently running, or "" when none is running. Every
		/// *Async method throws InvalidOperationException while it is non-empty. Each worker task
		/// clears it in its finally block, before raising its Completed event.
		/// </summary>
		private string asyncMethodName = "";
		/// <summary>
		/// Applies defaults that match the DefaultValue attributes on the properties below:
		/// overwrite off, schema format automatic and UseSchemaName off. Note that schema format
		/// goes through SetPosition and UseSchemaName through SetUseSchemaId. Change both sides
		/// together if a default changes.
		/// </summary>
		public Vdatranslator(string rtk) {
			try {
				obj = new TranslatorCore(this, syncObj);
				obj.SetOverwriteFiles(false);
				obj.SetPosition((int) VdatranslatorSchemaFormats.schemaAutomatic);
				obj.SetUseSchemaId(false);
			} catch (EngineException) {
			}

			// A null or empty key skips the check here and leaves rtk as "". A non-empty key is
			// stored and checked at once, so no later method repeats the check.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine. It runs from Dispose whether disposing is true or false.
		/// </summary>
		void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// The finally block makes sure the base Component disposal still happens even if disposing
		/// the engine throws. That exception then propagates to the caller once base.Dispose has
		/// run.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(71, typeof(Vdatranslator), rtk);
			} catch (LicenseException _e) {
				String _c = "IPWorks EDI 2020 (Vdatranslator)";
				String _d = _e.Message;
				ShowTrialDialog(_d, _c);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(String error, String title) {
		}

		/// <summary>
		///   Runtime license key
		/// </summary>
		[
		DefaultValue(""),
		Category("VDATranslator"),
		Description("Runtime license key (derived automatically from the development license).")
		]
		public string RuntimeLicense {
			// A stored non-empty key is returned as is. Otherwise the key is requested from
			// LicenseManager, and any exception from that request is ignored. The result is cached
			// in rtk, so a later get reuses it without asking again. A null result is reported as
			// "".
			get {
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				}

				try {
					int _c = 0;
					rtk = LicenseManager.GetRuntimeLicense(71, typeof(Vdatranslator), ref _c);
				} catch (Exception) {
				}

				if (rtk != null) {
					return rtk;
				}

				return "";
			}

			// Null or "" leaves the stored key unchanged. For "-", the first branch stores "-" and
			// the second immediately replaces it with null, so the next get queries LicenseManager
			// again.
			set {
				if (value != null && value.Length > 0) {
					rtk = value;
				}

				if (value == "-")
				{
					rtk = null;
				}
			}
		} // RuntimeLicense

		/// <summary>
		///   Information about the component.  Click to visit the product web page.
		/// </summary>
		[
		DefaultValue("IPWorks EDI 2020 - www.nsoftware.com" ),
		Description("Information about the component. Click to visit the product web page.")
		]
		public string About {
			// The setter discards whatever is assigned, so About always reads this fixed text.
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}

			set {}
		} // About

		/// <summary>
		///   Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		[
		Description("Fires whenever a control segment is read that marks the end of an interchange.")
		]
		public event Vdatranslator.OnEndFunctionalGroupHandler OnEndFunctionalGroup;
		/// <summary>
		/// FireEndFunctionalGroup shows the pattern that every Fire* method follows. Nothing is
		/// allocated unless at least one handler is attached. The args carry the engine's current
		/// charset plus the segment data passed in. If a handler throws, the exception is wrapped
		/// as an EngineException with code -1, routed to OnError through ReportEventError, and
		/// stored on the engine with SetEventError instead of escaping into the engine's call
		/// stack.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndFunctionalGroup != null) {
				VdatranslatorEndFunctionalGroupEventArgs e = new VdatranslatorEndFunctionalGroupEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;

				try {
					OnEndFunctionalGroup(this, e);
				} catch (Exception _e) {
					// The code -1 and the prefixed message let an OnError handler tell a failing
					// event handler apart from errors coming from the engine.
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		[
		Description("Fires whenever a control segment is read that marks the end of an interchange.")
		]
		public event Vdatranslator.OnEndInterchangeHandler OnEndInterchange;
		/// <summary>
		/// Same pattern as FireEndFunctionalGroup, but the args carry only the tag, control number
		/// and full segment, with no count.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnEndInterchange != null) {
				VdatranslatorEndInterchangeEventArgs e = new VdatranslatorEndInterchangeEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;

				try {
					OnEndInterchange(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the EndInterchange event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires when the end of a loop is detected in a transaction set.
		/// </summary>
		[
		Description("Fires when the end of a loop is detected in a transaction set.")
		]
		public event Vdatranslator.OnEndLoopHandler OnEndLoop;
		/// <summary>
		/// Same pattern, but the args carry nothing besides the charset.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndLoop() {
			if (OnEndLoop != null) {
				VdatranslatorEndLoopEventArgs e = new VdatranslatorEndLoopEventArgs();
				e.Charset = obj.GetCharset();

				try {
					OnEndLoop(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the EndLoop event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a control segment is read that marks the end of a transaction.
		/// </summary>
		[
		Description("Fires whenever a control segment is read that marks the end of a transaction.")
		]
		public event Vdatranslator.OnEndTransactionHandler OnEndTransaction;
		/// <summary>
		/// Same pattern as FireEndFunctionalGroup, with tag, control number, count and full segment
		/// copied into the args.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
			if (OnEndTransaction != null) {
				VdatranslatorEndTransactionEventArgs e = new VdatranslatorEndTransactionEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Count = count;
				e._FullSegment = fullSegment;

				try {
					OnEndTransaction(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the EndTransaction event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[
		Description("Information about errors during data delivery.")
		]
		public event Vdatranslator.OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire* methods, the catch does not call ReportEventError. Doing so would
		/// invoke OnError again right after it threw. The failure is only stored on the engine with
		/// SetEventError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				VdatranslatorErrorEventArgs e = new VdatranslatorErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;

				try {
					OnError(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
					obj.SetEventError(_f);
				}
			}
		}
		/// <summary>
		/// The Completed events below are raised from the thread-pool task started by the matching
		/// *Async method, not on the caller's thread. Their args hold an error code and description
		/// only when the engine threw EngineException, and otherwise keep their defaults.
		/// </summary>
		public event Vdatranslator.OnAddRenamingRuleCompletedHandler AddRenamingRuleCompleted;
		public event Vdatranslator.OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
		public event Vdatranslator.OnExportXMLSchemaCompletedHandler ExportXMLSchemaCompleted;
		public event Vdatranslator.OnGenerateAckCompletedHandler GenerateAckCompleted;
		public event Vdatranslator.OnLoadRenamingRulesCompletedHandler LoadRenamingRulesCompleted;
		public event Vdatranslator.OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		public event Vdatranslator.OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
		public event Vdatranslator.OnSaveRenamingRulesCompletedHandler SaveRenamingRulesCompleted;
		public event Vdatranslator.OnSetInputStreamCompletedHandler SetInputStreamCompleted;
		public event Vdatranslator.OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;
		public event Vdatranslator.OnTranslateCompletedHandler TranslateCompleted;
		/// <summary>
		///   Fires whenever a new transaction set is encountered and no schema is found for it.
		/// </summary>
		[
		Description("Fires whenever a new transaction set is encountered and no schema is found for it.")
		]
		public event Vdatranslator.OnResolveSchemaHandler OnResolveSchema;
		/// <summary>
		/// Same pattern, with the transaction code and standard version passed through unchanged to
		/// the handler.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireResolveSchema(string transactionCode, string standardVersion) {
			if (OnResolveSchema != null) {
				VdatranslatorResolveSchemaEventArgs e = new VdatranslatorResolveSchemaEventArgs();
				e.Charset = obj.GetCharset();
				e._TransactionCode = transactionCode;
				e._StandardVersion = standardVersion;

				try {
					OnResolveSchema(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the ResolveSchema event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a data segment in a transaction set is read.
		/// </summary>
		[
		Description("Fires whenever a data segment in a transaction set is read.")
		]
		public event Vdatranslator.OnSegmentHandler OnSegment;
		/// <summary>
		/// Same pattern, with tag, name, loop name and full segment copied into the args.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSegment(string tag, string name, string loopName, string fullSegment) {
			if (OnSegment != null) {
				VdatranslatorSegmentEventArgs e = new VdatranslatorSegmentEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._Name = name;
				e._LoopName = loopName;
				e._FullSegment = fullSegment;

				try {
					OnSegment(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the Segment event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a control segment is read that marks the start of a functional group.
		/// </summary>
		[
		Description("Fires whenever a control segment is read that marks the start of a functional group.")
		]
		public event Vdatranslator.OnStartFunctionalGroupHandler OnStartFunctionalGroup;
		/// <summary>
		/// Same pattern, with tag, control number and full segment.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
			if (OnStartFunctionalGroup != null) {
				VdatranslatorStartFunctionalGroupEventArgs e = new VdatranslatorStartFunctionalGroupEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;

				try {
					OnStartFunctionalGroup(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a control segment is read that marks the start of an interchange.
		/// </summary>
		[
		Description("Fires whenever a control segment is read that marks the start of an interchange.")
		]
		public event Vdatranslator.OnStartInterchangeHandler OnStartInterchange;
		/// <summary>
		/// Same pattern as FireStartFunctionalGroup, with tag, control number and full segment.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
			if (OnStartInterchange != null) {
				VdatranslatorStartInterchangeEventArgs e = new VdatranslatorStartInterchangeEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._FullSegment = fullSegment;

				try {
					OnStartInterchange(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the StartInterchange event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires when the starting of a loop is detected in a transaction set.
		/// </summary>
		[
		Description("Fires when the starting of a loop is detected in a transaction set.")
		]
		public event Vdatranslator.OnStartLoopHandler OnStartLoop;
		/// <summary>
		/// Same pattern, and the args carry only the charset and the loop name.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartLoop(string name) {
			if (OnStartLoop != null) {
				VdatranslatorStartLoopEventArgs e = new VdatranslatorStartLoopEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;

				try {
					OnStartLoop(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the StartLoop event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a control segment is read that marks the start of a transaction.
		/// </summary>
		[
		Description("Fires whenever a control segment is read that marks the start of a transaction.")
		]
		public event Vdatranslator.OnStartTransactionHandler OnStartTransaction;
		/// <summary>
		/// Same pattern, and in addition to the tag, control number and full segment the args carry
		/// the transaction code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
			if (OnStartTransaction != null) {
				VdatranslatorStartTransactionEventArgs e = new VdatranslatorStartTransactionEventArgs();
				e.Charset = obj.GetCharset();
				e._Tag = tag;
				e._ControlNumber = controlNumber;
				e._Code = code;
				e._FullSegment = fullSegment;

				try {
					OnStartTransaction(this, e);
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the StartTransaction event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		///   Fires whenever a validation warning is encountered.
		/// </summary>
		[
		Description("Fires whenever a validation warning is encountered.")
		]
		public event Vdatranslator.OnWarningHandler OnWarning;
		/// <summary>
		/// Same pattern, and all eight arguments are copied into the args unchanged, including the
		/// segment number and element position.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition) {
			if (OnWarning != null) {
				VdatranslatorWarningEventArgs e = new VdatranslatorWarningEventArgs();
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
				} catch (Exception _e) {
					EngineException _f = new EngineException(_e, -1, "An unhandled error occurred in the Warning event handler: " + _e.Message);
					ReportEventError(_f);
					obj.SetEventError(_f);
				}
			}
		}

		/// <summary>
		/// Converts a handler failure into an OnError call, using the exception's code and
		/// description. Unlike the Fire* methods, it leaves Charset unset on the args. It has no
		/// try block of its own, so an exception thrown by the OnError handler here escapes from
		/// the calling Fire* method's catch block.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				VdatranslatorErrorEventArgs e = new VdatranslatorErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[
		Description("Gets or sets an object that can be used to synchronize access to this component.")
		]
		public object SyncRoot {
			// Both accessors go straight to the engine. Setting this replaces the engine's object
			// but does not change the syncObj field.
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		} // SyncRoot

		/// <summary>
		///   The data to translate.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(""),
		Description("The data to translate.")
		]
		public string InputData {
			// Like every property below, the getter and setter do nothing except forward to the
			// engine and turn EngineException into IPWorksEDIVdatranslatorException. Any check on
			// the value is the engine's.
			get {
				try {
					return obj.GetInputText();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetInputText(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The file to translate.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(""),
		Description("The file to translate.")
		]
		public string InputFile {
			// Forwards the file path to and from the engine. Any check on the path is up to the
			// engine.
			get {
				try {
					return obj.GetInputFile();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetInputFile(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The format of the input data.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(VdatranslatorInputFormats.vifVDA),
		Description("The format of the input data.")
		]
		public VdatranslatorInputFormats InputFormat {
			// Casts the engine's integer to the enum. A value with no named member still casts
			// without error and reads back as that number.
			get {
				try {
					return (VdatranslatorInputFormats) obj.GetInputFormat();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetInputFormat((int) value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The translated data.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(""),
		Description("The translated data.")
		]
		public string OutputData {
			// Both directions go through the engine's output-data accessors.
			get {
				try {
					return obj.GetOutputData();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetOutputData(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The file to which the translated data will be written.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(""),
		Description("The file to which the translated data will be written.")
		]
		public string OutputFile {
			// Forwards the output path. Whether an existing file may be replaced is governed by
			// Overwrite.
			get {
				try {
					return obj.GetOutputFile();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetOutputFile(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The format of the output data.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(VdatranslatorOutputFormats.vofXML),
		Description("The format of the output data.")
		]
		public VdatranslatorOutputFormats OutputFormat {
			// As with InputFormat, the cast does not reject integers that have no named enum
			// member.
			get {
				try {
					return (VdatranslatorOutputFormats) obj.GetOutputFormat();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetOutputFormat((int) value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   Whether to overwrite the file.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(false),
		Description("Whether to overwrite the file.")
		]
		public bool Overwrite {
			// Forwards to the engine's overwrite-files flag, which the constructor sets to false.
			get {
				try {
					return obj.GetOverwriteFiles();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetOverwriteFiles(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The rule defining how EDI elements are renamed when translating to XML or JSON.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(""),
		Description("The rule defining how EDI elements are renamed when translating to XML or JSON.")
		]
		public string RenamingRule {
			// Reads and writes the engine's current renaming rule.
			get {
				try {
					return obj.GetCurrentRenamingRule();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetCurrentRenamingRule(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The number of renaming rules.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(0),
		Description("The number of renaming rules.")
		]
		public int RenamingRuleCount {
			// Read-only. It reports the engine's rule count, and there is no setter.
			get {
				try {
					return obj.GetRenamingRuleCount();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
		}

		/// <summary>
		///   The index of the current renaming rule.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(-1),
		Description("The index of the current renaming rule.")
		]
		public int RenamingRuleIndex {
			// Forwards the index to the engine without any range check here. The DefaultValue
			// attribute gives -1.
			get {
				try {
					return obj.GetRenamingRuleIndex();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetRenamingRuleIndex(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   The format of the schema file.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(VdatranslatorSchemaFormats.schemaAutomatic),
		Description("The format of the schema file.")
		]
		public VdatranslatorSchemaFormats SchemaFormat {
			// Stored through the engine's GetPosition and SetPosition, the same setting the
			// constructor initialises to schemaAutomatic.
			get {
				try {
					return (VdatranslatorSchemaFormats) obj.GetPosition();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetPosition((int) value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   What to append after each segment delimiter.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(VdatranslatorSuffixes.suffixCRLF),
		Description("What to append after each segment delimiter.")
		]
		public VdatranslatorSuffixes Suffix {
			// Stored through the engine's GetVersion and SetVersion and cast to the enum, in the
			// same way as SchemaFormat.
			get {
				try {
					return (VdatranslatorSuffixes) obj.GetVersion();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetVersion((int) value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   Whether the output XML uses element names based on name defined in the schema.
		/// </summary>
		[
		Category("VDATranslator"),
		DefaultValue(false),
		Description("Whether the output XML uses element names based on name defined in the schema.")
		]
		public bool UseSchemaName {
			// Stored through the engine's GetUseSchemaId and SetUseSchemaId, which the constructor
			// initialises to false.
			get {
				try {
					return obj.GetUseSchemaId();
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}
			}
			set {
				try {
					obj.SetUseSchemaId(value);
				} catch(EngineException __ex) {
					throw new IPWorksEDIVdatranslatorException(__ex);
				}

			}
		}

		/// <summary>
		///   Saves a new rule to the collection.
		/// </summary>
		public void AddRenamingRule(string rule) {
			// Every public method opens with this gate. The first method to run performs the check
			// and sets rtk_pass, so later calls skip it.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.AddRenamingRule(rule);
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// The engine call runs on the thread pool. The returned Task completes normally even when
		/// the engine throws EngineException. That failure reaches the caller only through
		/// AddRenamingRuleCompleted, and is lost if no handler is attached. Any other exception
		/// type faults the Task. Even then the finally block clears asyncMethodName, and
		/// AddRenamingRuleCompleted is still raised with default args.
		/// </summary>
		public Task AddRenamingRuleAsync(string rule) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			// A second async call of any kind, made before the first task's finally block runs, is
			// rejected here. For example, calling TranslateAsync while LoadSchemaAsync is still
			// running throws, and the message names LoadSchemaAsync.
			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			// The name is set on the calling thread before the task starts, so a call made
			// immediately afterwards already sees it.
			asyncMethodName = "AddRenamingRuleAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.AddRenamingRule(rule);
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					// The name is cleared before the Completed event is raised, so a handler may
					// start the next async operation from inside the event.
					asyncMethodName = "";
					if (AddRenamingRuleCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						AddRenamingRuleCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// Four keys are answered here, without the license gate or the engine. The match is
			// exact and case-sensitive. For example, "BuildInfo" returns the fixed build string,
			// while "buildinfo" passes the gate and goes to the engine's Config.
			if ("NodeID".Equals(configurationString)) {
				return NodeIdentity.GetNodeId();
			}

			if ("BuildInfo".Equals(configurationString)) {
				return "20.0.8162";
			}

			if ("MajorVersion".Equals(configurationString)) {
				return "20";
			}

			if ("LicenseInfo".Equals(configurationString)) {
				// Reports on the stored key rtk, which may still be "" if no key was given or
				// read.
				return LicenseManager.GetLicenseInfo(71, typeof(nsoftware.IPWorksEDI.Vdatranslator), rtk, "");
			}


			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				// Any other string goes to the engine, which handles both reading and setting
				// values.
				return obj.Config(configurationString);
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}

		}

		/// <summary>
		///   Returns information about the currently open schema.
		/// </summary>
		public string DisplaySchemaInfo() {
			// Returns the text the engine's GetPrintedSchemas produces.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				return obj.GetPrintedSchemas();
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// The Task result is null when the engine throws EngineException. Callers must check
		/// DisplaySchemaInfoCompleted to tell a failure from a null result.
		/// </summary>
		public Task<string> DisplaySchemaInfoAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DisplaySchemaInfoAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				string _retval = null;
				try {
					_retval = obj.GetPrintedSchemas();
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (DisplaySchemaInfoCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						DisplaySchemaInfoCompleted(this, _e2);
					}
				}
				// Runs after the finally block, so DisplaySchemaInfoCompleted has already fired by
				// the time the Task result becomes available.
				return _retval;
			}
			);
		}

		/// <summary>
		///   Exports the currently loaded schema as an XMLSchema file.
		/// </summary>
		public void ExportXMLSchema(string schemaFile) {
			// The engine's GenerateSchema writes the exported schema to the given path.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.GenerateSchema(schemaFile);
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same async pattern as AddRenamingRuleAsync, calling GenerateSchema with the captured
		/// path.
		/// </summary>
		public Task ExportXMLSchemaAsync(string schemaFile) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ExportXMLSchemaAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.GenerateSchema(schemaFile);
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (ExportXMLSchemaCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						ExportXMLSchemaCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Returns a functional acknowledgment for the current message being processed.
		/// </summary>
		public string GenerateAck() {
			// Returns whatever string the engine's GetUnsupportedFeature yields, and wraps any
			// EngineException.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				return obj.GetUnsupportedFeature();
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same pattern as DisplaySchemaInfoAsync: the result is null on failure, and the error is
		/// available only in GenerateAckCompleted.
		/// </summary>
		public Task<string> GenerateAckAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "GenerateAckAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				string _retval = null;
				try {
					_retval = obj.GetUnsupportedFeature();
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (GenerateAckCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						GenerateAckCompleted(this, _e2);
					}
				}
				return _retval;
			}
			);
		}

		/// <summary>
		///   Loads a rule file into the collection.
		/// </summary>
		public void LoadRenamingRules(string ruleFile) {
			// Hands the path to the engine's LoadRenamingRules. RenamingRuleCount and
			// RenamingRuleIndex read their values from that same engine.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.LoadRenamingRules(ruleFile);
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same async pattern, calling LoadRenamingRules with the captured path and reporting
		/// through LoadRenamingRulesCompleted.
		/// </summary>
		public Task LoadRenamingRulesAsync(string ruleFile) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadRenamingRulesAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.LoadRenamingRules(ruleFile);
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (LoadRenamingRulesCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						LoadRenamingRulesCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Loads the schema to use.
		/// </summary>
		public void LoadSchema(string fileName) {
			// Loading happens through the engine's ApplyOptions with the file name.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.ApplyOptions(fileName);
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same async pattern, calling ApplyOptions on the thread pool and reporting through
		/// LoadSchemaCompleted.
		/// </summary>
		public Task LoadSchemaAsync(string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.ApplyOptions(fileName);
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (LoadSchemaCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						LoadSchemaCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Loads the schema to use from a stream.
		/// </summary>
		public void LoadSchemaStream(Stream schemaStream) {
			// The stream is wrapped with Core.StreamHelper.Wrap before the engine sees it, so the
			// engine works with the wrapper and not with the Stream directly.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.ApplyOptionsFromStream(Core.StreamHelper.Wrap(schemaStream));
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Both the wrapping and the load happen inside the task, after this method returns. The
		/// caller must keep the stream open and leave it alone until the Task finishes or
		/// LoadSchemaStreamCompleted fires.
		/// </summary>
		public Task LoadSchemaStreamAsync(Stream schemaStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaStreamAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.ApplyOptionsFromStream(Core.StreamHelper.Wrap(schemaStream));
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (LoadSchemaStreamCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						LoadSchemaStreamCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Resets the component.
		/// </summary>
		public void Reset() {
			// Forwards to the engine's ResetAll. There is no async variant, and Reset does not
			// clear asyncMethodName.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.ResetAll();
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		///   Saves the collection into a file.
		/// </summary>
		public void SaveRenamingRules(string ruleFile) {
			// The engine's SaveRenamingRules writes the rule collection to the given path.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.SaveRenamingRules(ruleFile);
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same async pattern, calling SaveRenamingRules with the captured path and reporting
		/// through SaveRenamingRulesCompleted.
		/// </summary>
		public Task SaveRenamingRulesAsync(string ruleFile) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SaveRenamingRulesAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.SaveRenamingRules(ruleFile);
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (SaveRenamingRulesCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						SaveRenamingRulesCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Sets up an input stream for VDA translation.
		/// </summary>
		public void SetInputStream(Stream inputStream) {
			// The stream is wrapped in the same way as in LoadSchemaStream and then installed as
			// the engine's input.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.SetInputStream(Core.StreamHelper.Wrap(inputStream));
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same async pattern. The wrapping happens on the worker thread, so the stream must remain
		/// usable after this method returns.
		/// </summary>
		public Task SetInputStreamAsync(Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetInputStreamAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.SetInputStream(Core.StreamHelper.Wrap(inputStream));
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (SetInputStreamCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						SetInputStreamCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Sets up an output stream for VDA translation.
		/// </summary>
		public void SetOutputStream(Stream outputStream) {
			// Installs the wrapped stream as the engine's output.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.SetOutputStream(Core.StreamHelper.Wrap(outputStream));
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// Same async pattern as SetInputStreamAsync, but it raises SetOutputStreamCompleted.
		/// </summary>
		public Task SetOutputStreamAsync(Stream outputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetOutputStreamAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.SetOutputStream(Core.StreamHelper.Wrap(outputStream));
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (SetOutputStreamCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						SetOutputStreamCompleted(this, _e2);
					}
				}
			}
			);
		}



		/// <summary>
		///   Translates the input data into the output format.
		/// </summary>
		public void Translate() {
			// Runs the engine's translation with whatever input, output and schema settings were
			// applied before this call.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj.Translate();
			} catch(EngineException __ex) {
				throw new IPWorksEDIVdatranslatorException(__ex);
			}
		}

		/// <summary>
		/// The translation runs on a thread-pool thread, and TranslateCompleted is raised there
		/// too. Handlers that touch a UI must marshal back themselves. An engine failure does not
		/// fault the Task, so check the Completed args for errors.
		/// </summary>
		public Task TranslateAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "TranslateAsync";

			return Task.Run(() => 
			{
				EngineException _e = null;
				try {
					obj.Translate();
				} catch (EngineException _exc) {
					_e = _exc;
				} finally {
					asyncMethodName = "";
					if (TranslateCompleted != null) {
						VdatranslatorAsyncCompletedEventArgs _e2 = new VdatranslatorAsyncCompletedEventArgs();
						if (_e != null) {
							_e2._ErrorCode = _e.GetCode();
							_e2._Description = _e.GetDescription();
						}

						TranslateCompleted(this, _e2);
					}
				}
			}
			);
		}




		/// <summary>
		/// All the *Completed delegates share VdatranslatorAsyncCompletedEventArgs. They differ
		/// only by which async method raises them.
		/// </summary>
		public delegate void OnAddRenamingRuleCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		///   Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		public delegate void OnEndFunctionalGroupHandler(object sender, VdatranslatorEndFunctionalGroupEventArgs e);
		/// <summary>
		///   Fires whenever a control segment is read that marks the end of an interchange.
		/// </summary>
		public delegate void OnEndInterchangeHandler(object sender, VdatranslatorEndInterchangeEventArgs e);
		/// <summary>
		///   Fires when the end of a loop is detected in a transaction set.
		/// </summary>
		public delegate void OnEndLoopHandler(object sender, VdatranslatorEndLoopEventArgs e);
		/// <summary>
		///   Fires whenever a control segment is read that marks the end of a transaction.
		/// </summary>
		public delegate void OnEndTransactionHandler(object sender, VdatranslatorEndTransactionEventArgs e);
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		public delegate void OnErrorHandler(object sender, VdatranslatorErrorEventArgs e);
		/// <summary>
		/// Used by ExportXMLSchemaCompleted, which ExportXMLSchemaAsync raises from its worker
		/// task.
		/// </summary>
		public delegate void OnExportXMLSchemaCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		/// Used by GenerateAckCompleted. The string result is available only from the Task, not
		/// from these args.
		/// </summary>
		public delegate void OnGenerateAckCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		/// Used by LoadRenamingRulesCompleted, which LoadRenamingRulesAsync raises from its worker
		/// task.
		/// </summary>
		public delegate void OnLoadRenamingRulesCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		/// Used by LoadSchemaCompleted, which LoadSchemaAsync raises from its worker task.
		/// </summary>
		public delegate void OnLoadSchemaCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		/// Used by LoadSchemaStreamCompleted, which LoadSchemaStreamAsync raises from its worker
		/// task.
		/// </summary>
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		///   Fires whenever a new transaction set is encountered and no schema is found for it.
		/// </summary>
		public delegate void OnResolveSchemaHandler(object sender, VdatranslatorResolveSchemaEventArgs e);
		/// <summary>
		/// Used by SaveRenamingRulesCompleted, which SaveRenamingRulesAsync raises from its worker
		/// task.
		/// </summary>
		public delegate void OnSaveRenamingRulesCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		///   Fires whenever a data segment in a transaction set is read.
		/// </summary>
		public delegate void OnSegmentHandler(object sender, VdatranslatorSegmentEventArgs e);
		/// <summary>
		/// Used by SetInputStreamCompleted, which SetInputStreamAsync raises after wrapping and
		/// installing the stream.
		/// </summary>
		public delegate void OnSetInputStreamCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		/// Used by SetOutputStreamCompleted, which SetOutputStreamAsync raises after wrapping and
		/// installing the stream.
		/// </summary>
		public delegate void OnSetOutputStreamCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		///   Fires whenever a control segment is read that marks the start of a functional group.
		/// </summary>
		public delegate void OnStartFunctionalGroupHandler(object sender, VdatranslatorStartFunctionalGroupEventArgs e);
		/// <summary>
		///   Fires whenever a control segment is read that marks the start of an interchange.
		/// </summary>
		public delegate void OnStartInterchangeHandler(object sender, VdatranslatorStartInterchangeEventArgs e);
		/// <summary>
		///   Fires when the starting of a loop is detected in a transaction set.
		/// </summary>
		public delegate void OnStartLoopHandler(object sender, VdatranslatorStartLoopEventArgs e);
		/// <summary>
		///   Fires whenever a control segment is read that marks the start of a transaction.
		/// </summary>
		public delegate void OnStartTransactionHandler(object sender, VdatranslatorStartTransactionEventArgs e);
		/// <summary>
		/// Used by TranslateCompleted, which TranslateAsync raises on the worker thread once the
		/// engine's Translate returns or throws.
		/// </summary>
		public delegate void OnTranslateCompletedHandler(object sender, VdatranslatorAsyncCompletedEventArgs e);
		/// <summary>
		///   Fires whenever a validation warning is encountered.
		/// </summary>
		public delegate void OnWarningHandler(object sender, VdatranslatorWarningEventArgs e);
	}
}
