/*
 * Wraps a WriterCore engine as a .NET component that builds X12 EDI output piece by piece. Callers
 * open an interchange, a functional group and a transaction, then start segments and write
 * elements, components and repetitions, and close each level with the footer methods. Output goes
 * to the file named by OutputFile or to the stream given to SetOutputStream, and
 * OutputData/OutputDataB read the engine's output bytes. Most public methods run a one-time
 * license check tracked by rtk_pass, forward to one WriterCore call, and rethrow any
 * EngineException as IPWorksEDIX12writerException. Each Async twin runs the same call on the
 * thread pool, allows one such call at a time through asyncMethodName, and reports failure through
 * its own Completed event instead of throwing.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	using System.Runtime.CompilerServices;
	using System.ComponentModel;
	using System.IO;
	using System.Threading.Tasks;
	using Ibe200.Database;
	using Core;
	using LicenseManager = Ibe200.Database.LicenseManager;
	using LicenseException = Ibe200.Database.LicenseException;

	/// <summary>
	/// The X12writer component is used to create X12 documents.
	/// </summary>
	public class X12writer : System.ComponentModel.Component, IWriterComponent, IWarningEvents {
		/// <summary>
		/// The engine behind every property and method below. It is created once in the string
		/// constructor, is handed this component and syncObj, and is disposed through MyDispose.
		/// </summary>
		private WriterCore obj;
		/// <summary>
		/// Lock object passed to the engine when it is built. SyncRoot reads and replaces the
		/// engine's copy, not this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// License key. Null or empty means none has been supplied yet; RuntimeLicense may fill it
		/// in lazily.
		/// </summary>
		private string rtk;
		/// <summary>
		/// True once a license check has run. The key-taking constructor sets it, otherwise the
		/// first method call does, so DoLicenseCheck runs at most once per instance.
		/// </summary>
		private bool rtk_pass;
		private object uiContext;

		private static bool IsAndroid;
		static X12writer() {
		}
		private static System.Reflection.Assembly UIAssembly;

		/// <summary>
		/// X12writer is the creator for the X12writer class in the IPWorksEDI .NET Framework Edition.
		/// </summary>
		public X12writer() : this("") {
		}


		/// <summary>
		/// X12Writer constructor that keeps a reference to a UI context.
		/// </summary>
		/// <param name="context">A reference to a UI context object.</param>
		public X12writer(System.Object context) : this("") {
			// This runs after the chained constructor with an empty key, so no license check
			// happens here and the first method call performs it.
			this.uiContext = context;
		}

		/// <summary>
		/// Name of the Async method currently in flight, or empty when none is. Each Async method
		/// refuses to start while it is non-empty, and its task clears it in a finally block, so a
		/// failed call does not block later ones.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// X12writer is the constructor for the X12writer class in the IPWorksEDI .NET Framework Edition.
		/// </summary>
		/// <param name="rtk">The run-time license key. This parameter is optionally provided to support using the component without the designer.</param>
		public X12writer(string rtk) {
			// Builds the engine and sets its defaults: write mode 0, an empty file name and
			// position 0, which backs SchemaFormat. An EngineException from any of these steps is
			// swallowed, so construction itself does not fail on it.
			try {
				syncObj = new object();
				obj = new WriterCore(this, syncObj);
				obj.SetFileWriteMode(0);
				obj.SetFileName("");
				obj.SetPosition(0);
			}
			catch (EngineException) {
			}
			// A null or empty key defers the check to the first method call. A non-empty key is
			// stored, checked at once, and marks the check as done.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine. It is called only from Dispose.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// base.Dispose sits in finally, so the Component's own cleanup still runs if the engine's
		/// Dispose throws. The engine exception still propagates afterwards.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				this.MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Asks LicenseManager to check rtk, passing the constant 61 that RuntimeLicense and Config
		/// also pass. A LicenseException is not rethrown. Its message goes to ShowTrialDialog with
		/// a fixed title, and rtk_pass is set.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(61, typeof(X12writer), this.rtk);
			} catch (LicenseException e) {
				string title = "IPWorks EDI 2020 (X12writer)";
				string message = e.Message;
				this.ShowTrialDialog(message, title);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
		}

		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[DefaultValue("")]
		[Category("X12Writer")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns the stored key when there is one. Otherwise it asks LicenseManager for a
			// key, caches the answer in rtk and swallows any exception from that lookup. If the
			// lookup left rtk null, it returns an empty string.
			get {
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				}
				try {
					int error = 0;
					this.rtk = LicenseManager.GetRuntimeLicense(61, typeof(X12writer), ref error);
				} catch (Exception) {}
				if (rtk != null) {
					return rtk;
				}
				return "";
			}
			// Null and empty values are ignored. The value "-" is stored by the first test and
			// then cleared to null by the second, so the next get performs the LicenseManager
			// lookup again.
			set {
				if (value != null && value.Length > 0) {
					this.rtk = value;
				}
				if (value == "-") {
					this.rtk = null;
				}
			}
		}

		/// <summary>
		/// Information about the component.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks EDI 2020 - www.edi-vendor.example")]
		public string About {
			// Returns a fixed text whatever was assigned, because the setter discards its value.
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}
			set { }
		}

		public delegate void OnErrorHandler(object sender, X12writerErrorEventArgs e);
		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Builds the error args with the engine's current charset. If a handler throws, the
		/// exception is wrapped with code -1 and handed to the engine through SetEventError instead
		/// of being raised here. Unlike FireOutput and FireWarning it does not call
		/// ReportEventError, which would raise OnError again from inside an OnError handler.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				X12writerErrorEventArgs e = new X12writerErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					this.OnError(this, e);
				} catch (Exception ex) {
					EngineException ex2 = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetEventError(ex2);
				}
			}
		}

		public delegate void OnOutputHandler(object sender, X12writerOutputEventArgs e);
		/// <summary>
		/// Fires whenever a segment is complete.
		/// </summary>
		
		[Description("Fires whenever a segment is complete.")]
		public event OnOutputHandler OnOutput;
		/// <summary>
		/// Does nothing when no handler is attached. Otherwise the bytes go unchanged into
		/// _OutputDataB together with the engine's charset. A handler exception is first raised as
		/// an OnError event through ReportEventError and then stored in the engine with
		/// SetEventError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireOutput(byte[] outputData) {
			if (OnOutput != null) {
				X12writerOutputEventArgs e = new X12writerOutputEventArgs();
				e.Charset = obj.GetCharset();
				e._OutputDataB = outputData;
				try {
					this.OnOutput(this, e);
				} catch (Exception ex) {
					EngineException ex2 = new EngineException(ex, -1, "An unhandled error occurred in the Output event handler: " + ex.Message);
					this.ReportEventError(ex2);
					obj.SetEventError(ex2);
				}
			}
		}

		public delegate void OnWarningHandler(object sender, X12writerWarningEventArgs e);
		/// <summary>
		/// Fires whenever a validation warning is encountered.
		/// </summary>
		[Description("Fires whenever a validation warning is encountered.")]
		public event OnWarningHandler OnWarning;
		/// <summary>
		/// Copies each warning detail into the args as received: code, message, segment number and
		/// tag, segment and element error codes, and element position. A handler exception follows
		/// the same two-step reporting as FireOutput.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition) {
			if (OnWarning != null) {
				X12writerWarningEventArgs e = new X12writerWarningEventArgs();
				e.Charset = obj.GetCharset();
				e._WarnCode = warnCode;
				e._Message = message;
				e._SegmentNumber = segmentNumber;
				e._SegmentTag = segmentTag;
				e._SegmentErrorCode = segmentErrorCode;
				e._ElementErrorCode = elementErrorCode;
				e._ElementPosition = elementPosition;
				try {
					this.OnWarning(this, e);
				} catch (Exception ex) {
					EngineException ex2 = new EngineException(ex, -1, "An unhandled error occurred in the Warning event handler: " + ex.Message);
					this.ReportEventError(ex2);
					obj.SetEventError(ex2);
				}
			}
		}

		/// <summary>
		/// Raises OnError with the code and description taken from the wrapped exception. It sets
		/// no Charset and calls the handler without its own try block.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				X12writerErrorEventArgs e = new X12writerErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>
		/// There is one Completed event per Async method. Each is raised on the task's thread-pool
		/// thread after the engine call finishes. Its args carry _ErrorCode and _Description only
		/// when an EngineException occurred, and are left unset on success.
		/// </summary>
		public delegate void OnCompileSchemaCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
		public delegate void OnCreateFunctionalGroupFooterCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnCreateFunctionalGroupFooterCompletedHandler CreateFunctionalGroupFooterCompleted;
		public delegate void OnCreateInterchangeFooterCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnCreateInterchangeFooterCompletedHandler CreateInterchangeFooterCompleted;
		public delegate void OnCreateTransactionFooterCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnCreateTransactionFooterCompletedHandler CreateTransactionFooterCompleted;
		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
		public delegate void OnEndElementCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnEndElementCompletedHandler EndElementCompleted;
		public delegate void OnEndSegmentCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnEndSegmentCompletedHandler EndSegmentCompleted;
		public delegate void OnFlushCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnFlushCompletedHandler FlushCompleted;
		public delegate void OnLoadSchemaCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
		public delegate void OnRepeatElementCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnRepeatElementCompletedHandler RepeatElementCompleted;
		public delegate void OnSetOutputStreamCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;
		public delegate void OnSkipComponentCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnSkipComponentCompletedHandler SkipComponentCompleted;
		public delegate void OnSkipElementCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnSkipElementCompletedHandler SkipElementCompleted;
		public delegate void OnStartElementCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnStartElementCompletedHandler StartElementCompleted;
		public delegate void OnStartFunctionalGroupHeaderCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnStartFunctionalGroupHeaderCompletedHandler StartFunctionalGroupHeaderCompleted;
		public delegate void OnStartInterchangeHeaderCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnStartInterchangeHeaderCompletedHandler StartInterchangeHeaderCompleted;
		public delegate void OnStartSegmentCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnStartSegmentCompletedHandler StartSegmentCompleted;
		public delegate void OnStartTransactionHeaderCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnStartTransactionHeaderCompletedHandler StartTransactionHeaderCompleted;
		public delegate void OnWriteComponentStringCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnWriteComponentStringCompletedHandler WriteComponentStringCompleted;
		public delegate void OnWriteElementStringCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnWriteElementStringCompletedHandler WriteElementStringCompleted;
		public delegate void OnWriteTransactionCompletedHandler(object sender, X12writerAsyncCompletedEventArgs e);
		public event OnWriteTransactionCompletedHandler WriteTransactionCompleted;

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public System.Object SyncRoot {
			// Both accessors delegate directly to the engine. Nothing else in this class locks on
			// the value.
			get {
				return obj.GetSyncRoot();
			}
			set {
				obj.SetSyncRoot(value);
			}
		}

		/// <summary>
		/// Controls how the output file is opened.
		/// </summary>
		[DefaultValue(X12writerFileWriteModes.fwmCreate)]
		[Category("X12Writer")]
		[Description("Controls how the output file is opened.")]
		public X12writerFileWriteModes FileWriteMode {
			// Casts the engine's integer to the enum, and back in the setter, without range
			// checks. An integer with no matching member therefore yields an undefined enum value
			// rather than an error. Like every property here, it runs no license check.
			get {
				try {
					return (X12writerFileWriteModes) obj.GetFileWriteMode();
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
			set {
				try {
					obj.SetFileWriteMode((int) value);
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
		}

		/// <summary>
		/// Contains the output data.
		/// </summary>
		[Category("X12Writer")]
		[Description("Contains the output data.")]
		public byte[] OutputDataB {
			// Raw bytes from the engine's output buffer, the same bytes that OutputData decodes.
			get {
				try {
					return obj.GetOutputBytes();
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
		}

		/// <summary>
		/// Contains the output data.
		/// </summary>
		[Category("X12Writer")]
		[Description("Contains the output data.")]
		[DefaultValue("")]
		public string OutputData {
			// Decodes the same bytes that OutputDataB returns, using the engine's current charset,
			// which is also the charset given to event args.
			get {
				try {
					return TextConverter.BytesToString(obj.GetOutputBytes(), obj.GetCharset());
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
		}

		/// <summary>
		/// Specifies the name of the EDI file to write to.
		/// </summary>
		[Category("X12Writer")]
		[Description("Specifies the name of the EDI file to write to.")]
		[DefaultValue("")]
		public string OutputFile {
			// Stored in the engine as a plain name. The constructor sets it to an empty string.
			get {
				try {
					return obj.GetFileName();
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
			set {
				try {
					obj.SetFileName(value);
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
		}

		/// <summary>
		/// The format of the schema file.
		/// </summary>
		[DefaultValue(X12writerSchemaFormats.schemaAutomatic)]
		[Category("X12Writer")]
		[Description("The format of the schema file.")]
		public X12writerSchemaFormats SchemaFormat {
			// Kept in the engine through GetPosition and SetPosition as an integer and cast to the
			// enum without checks. The constructor sets it to 0.
			get {
				try {
					return (X12writerSchemaFormats) obj.GetPosition();
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
			set {
				try {
					obj.SetPosition((int) value);
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
		}

		/// <summary>
		/// What to append after each segment delimiter.
		/// </summary>
		[DefaultValue(X12writerSuffixes.suffixNone)]
		[Category("X12Writer")]
		[Description("What to append after each segment delimiter.")]
		public X12writerSuffixes Suffix {
			// Kept in the engine as the segment suffix integer and cast both ways without range
			// checks.
			get {
				try {
					return (X12writerSuffixes) obj.GetSegmentSuffix();
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
			set {
				try {
					obj.SetSegmentSuffix((int) value);
				}
				catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
			}
		}

		/// <summary>
		/// Compiles an XSD schema file into a binary schema file.
		/// </summary>
		/// <param name="xsdSchema">XSD Schema file name.</param>
		/// <param name="binSchema">Binary output schema file name.</param>
		public void CompileSchema(string xsdSchema, string binSchema) {
			// This is the lazy license check repeated at the top of every method below: it runs
			// once, and afterwards rtk_pass skips it.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Passes both file names to the engine's BuildLoopReference. Any EngineException
				// reaches the caller as IPWorksEDIX12writerException.
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Runs CompileSchema's engine call on the thread pool. The license check and the busy test
		/// run on the caller's thread, so they throw directly. Engine failures appear only in
		/// CompileSchemaCompleted's args.
		/// </summary>
		public Task CompileSchemaAsync(string xsdSchema, string binSchema) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Busy guard shared by all Async methods. If, for example, FlushAsync is still
			// running, any Async call throws InvalidOperationException naming "FlushAsync".
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CompileSchemaAsync";
			// An EngineException is caught inside the task, so the returned Task still completes
			// normally. Any other exception type is not caught and faults the Task, although the
			// finally block still clears the name and raises the event.
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.BuildLoopReference(xsdSchema, binSchema);
				}
				catch (EngineException e) { ex = e; }
				finally {
					// The name is cleared before the event is raised, so a Completed handler can
					// start the next Async call without hitting the busy guard.
					asyncMethodName = "";
					if (CompileSchemaCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.CompileSchemaCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			// NodeID, BuildInfo, MajorVersion and LicenseInfo are answered here without the
			// license check or the engine. Every other string goes to the engine's Config after
			// the check.
			if (configurationString == "NodeID") {
				return NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				// Passes rtk as it stands, which may still be null if no key was ever supplied or
				// looked up.
				return LicenseManager.GetLicenseInfo(61, typeof(X12writer), this.rtk, "");
			}
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.Config(configurationString);
			}
				catch(EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Creates an X12 functional group footer.
		/// </summary>
		public void CreateFunctionalGroupFooter() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's EndGroup, the counterpart of StartGroup used by
				// StartFunctionalGroupHeader.
				obj.EndGroup();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of CreateFunctionalGroupFooter. It uses the same busy guard and reports
		/// through CreateFunctionalGroupFooterCompleted.
		/// </summary>
		public Task CreateFunctionalGroupFooterAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateFunctionalGroupFooterAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.EndGroup();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (CreateFunctionalGroupFooterCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.CreateFunctionalGroupFooterCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Creates an X12 interchange footer.
		/// </summary>
		public void CreateInterchangeFooter() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's EndInterchange, the counterpart of StartInterchange
				// used by StartInterchangeHeader.
				obj.EndInterchange();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of CreateInterchangeFooter. Completion and any engine error arrive through
		/// CreateInterchangeFooterCompleted.
		/// </summary>
		public Task CreateInterchangeFooterAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateInterchangeFooterAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.EndInterchange();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (CreateInterchangeFooterCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.CreateInterchangeFooterCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Closes the current transaction.
		/// </summary>
		public void CreateTransactionFooter() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's EndTransaction, the counterpart of StartTransaction
				// used by StartTransactionHeader.
				obj.EndTransaction();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of CreateTransactionFooter, reporting through
		/// CreateTransactionFooterCompleted.
		/// </summary>
		public Task CreateTransactionFooterAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateTransactionFooterAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.EndTransaction();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (CreateTransactionFooterCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.CreateTransactionFooterCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Displays the current transaction set schema information in a human readable format.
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
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Unlike the other Async methods this one yields a value. On success the task result is
		/// the schema text. After an EngineException the lambda falls through to return null, so a
		/// null result goes with the error fields in DisplaySchemaInfoCompleted's args.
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
			return Task.Run(() => {
				EngineException ex = null;
				try {
					// The return value is held while finally runs, so DisplaySchemaInfoCompleted
					// fires and asyncMethodName is cleared before the task completes with the
					// text.
					return obj.GetPrintedSchemas();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (DisplaySchemaInfoCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.DisplaySchemaInfoCompleted(this, args);
					}
				}
				// Reached only when the engine threw an EngineException, because a successful call
				// has already returned inside try.
				return null;
			});
		}

		/// <summary>
		/// Ends the current element.
		/// </summary>
		public void EndElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's EndElement. Like every element call, it depends on the
				// engine's current segment state.
				obj.EndElement();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of EndElement, reporting through EndElementCompleted.
		/// </summary>
		public Task EndElementAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "EndElementAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.EndElement();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (EndElementCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.EndElementCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Completes a segment.
		/// </summary>
		public void EndSegment() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's EndSegment.
				obj.EndSegment();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of EndSegment, reporting through EndSegmentCompleted.
		/// </summary>
		public Task EndSegmentAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "EndSegmentAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.EndSegment();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (EndSegmentCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.EndSegmentCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Flushes output.
		/// </summary>
		public void Flush() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Flush is carried out by the engine's Close call, not a separate flush call.
				obj.Close();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of Flush. It performs the engine's Close on the thread pool and reports
		/// through FlushCompleted.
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
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.Close();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (FlushCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.FlushCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Loads the schema into memory from a file.
		/// </summary>
		public void LoadSchema(string fileName) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The schema file name is handed to the engine's ApplyOptions.
				obj.ApplyOptions(fileName);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of LoadSchema. The file name is captured by the lambda and read on the pool
		/// thread.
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
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.ApplyOptions(fileName);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (LoadSchemaCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.LoadSchemaCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Loads the schema into memory from a stream.
		/// </summary>
		public void LoadSchemaStream(Stream schemaStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// StreamHelper.Wrap adapts the caller's .NET stream into the form the engine's
				// ApplyOptionsFromStream takes.
				obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of LoadSchemaStream. The stream is wrapped and handed to the engine only when
		/// the task runs, so the caller must keep it open at least until LoadSchemaStreamCompleted
		/// fires.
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
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (LoadSchemaStreamCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.LoadSchemaStreamCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Repeats the current element.
		/// </summary>
		public void RepeatElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's StartRepetition.
				obj.StartRepetition();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of RepeatElement, reporting through RepeatElementCompleted.
		/// </summary>
		public Task RepeatElementAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "RepeatElementAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.StartRepetition();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (RepeatElementCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.RepeatElementCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Reset all current state information.
		/// </summary>
		public void Reset() {
			// Reset has no Async twin and never consults asyncMethodName, so it can be called
			// while an Async call is still running on the same engine.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Reset();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Set the output stream to write to.
		/// </summary>
		public void SetOutputStream(Stream outputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The wrapped stream becomes the engine's output target through SetOutputStream.
				obj.SetOutputStream(StreamHelper.Wrap(outputStream));
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of SetOutputStream. The stream is wrapped and handed over on the pool thread,
		/// so it must stay usable after this method returns.
		/// </summary>
		public Task SetOutputStreamAsync(Stream outputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetOutputStreamAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.SetOutputStream(StreamHelper.Wrap(outputStream));
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (SetOutputStreamCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.SetOutputStreamCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Skips the current schema component.
		/// </summary>
		public void SkipComponent() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's StartElement, which is a different engine call from the
				// BeginElement used by StartElement below.
				obj.StartElement();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of SkipComponent, reporting through SkipComponentCompleted.
		/// </summary>
		public Task SkipComponentAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SkipComponentAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.StartElement();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (SkipComponentCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.SkipComponentCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Skips the current element.
		/// </summary>
		public void SkipElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's WriteEmptyElement.
				obj.WriteEmptyElement();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of SkipElement, reporting through SkipElementCompleted.
		/// </summary>
		public Task SkipElementAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SkipElementAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.WriteEmptyElement();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (SkipElementCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.SkipElementCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Starts the element (must be in the context of a segment).
		/// </summary>
		public void StartElement() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's BeginElement.
				obj.BeginElement();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of StartElement, reporting through StartElementCompleted.
		/// </summary>
		public Task StartElementAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartElementAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.BeginElement();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (StartElementCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.StartElementCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Creates a Functional Group Header.
		/// </summary>
		public void StartFunctionalGroupHeader() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// Forwards to the engine's StartGroup. CreateFunctionalGroupFooter later calls
				// EndGroup.
				obj.StartGroup();
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of StartFunctionalGroupHeader, reporting through
		/// StartFunctionalGroupHeaderCompleted.
		/// </summary>
		public Task StartFunctionalGroupHeaderAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartFunctionalGroupHeaderAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.StartGroup();
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (StartFunctionalGroupHeaderCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.StartFunctionalGroupHeaderCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Creates an Interchange Header.
		/// </summary>
		public void StartInterchangeHeader(string version) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The version string is passed unchanged to the engine's StartInterchange.
				// EndInterchange, through CreateInterchangeFooter, is its counterpart.
				obj.StartInterchange(version);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of StartInterchangeHeader. The version argument is captured by the lambda and
		/// used on the pool thread.
		/// </summary>
		public Task StartInterchangeHeaderAsync(string version) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartInterchangeHeaderAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.StartInterchange(version);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (StartInterchangeHeaderCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.StartInterchangeHeaderCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Begins a segment.
		/// </summary>
		public void StartSegment(string segmentType) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The segment tag is passed unchanged to the engine's StartSegmentWithTag.
				// EndSegment is its counterpart.
				obj.StartSegmentWithTag(segmentType);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of StartSegment. The segmentType argument is captured and used when the task
		/// runs.
		/// </summary>
		public Task StartSegmentAsync(string segmentType) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartSegmentAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.StartSegmentWithTag(segmentType);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (StartSegmentCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.StartSegmentCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Creates a Transaction Set header.
		/// </summary>
		public void StartTransactionHeader(string code) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The transaction code is passed unchanged to the engine's StartTransaction.
				// CreateTransactionFooter, through EndTransaction, is its counterpart.
				obj.StartTransaction(code);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of StartTransactionHeader. The code argument is captured and used when the
		/// task runs.
		/// </summary>
		public Task StartTransactionHeaderAsync(string code) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartTransactionHeaderAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.StartTransaction(code);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (StartTransactionHeaderCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.StartTransactionHeaderCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Write out a string as a Component.
		/// </summary>
		public void WriteComponentString(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The value is passed unchanged to the engine's WriteComponent.
				obj.WriteComponent(value);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of WriteComponentString, reporting through WriteComponentStringCompleted.
		/// </summary>
		public Task WriteComponentStringAsync(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "WriteComponentStringAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.WriteComponent(value);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (WriteComponentStringCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.WriteComponentStringCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Write out a string as an element.
		/// </summary>
		public void WriteElementString(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The value is passed unchanged to the engine's WriteElement.
				obj.WriteElement(value);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of WriteElementString. Because of the busy guard, a second element cannot be
		/// queued until this one's Completed event has fired.
		/// </summary>
		public Task WriteElementStringAsync(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "WriteElementStringAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.WriteElement(value);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (WriteElementStringCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.WriteElementStringCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Writes a complete X12 transaction.
		/// </summary>
		public void WriteTransaction(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The whole text goes to the engine's WriteRawSegment in one call, bypassing the
				// element-by-element methods above.
				obj.WriteRawSegment(value);
			}
			catch (EngineException e) { throw new IPWorksEDIX12writerException(e); }
		}

		/// <summary>
		/// Async form of WriteTransaction. The value is captured and passed to WriteRawSegment on
		/// the pool thread, and the result is reported through WriteTransactionCompleted.
		/// </summary>
		public Task WriteTransactionAsync(string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "WriteTransactionAsync";
			return Task.Run(() => {
				EngineException ex = null;
				try {
					obj.WriteRawSegment(value);
				}
				catch (EngineException e) { ex = e; }
				finally {
					asyncMethodName = "";
					if (WriteTransactionCompleted != null) {
						X12writerAsyncCompletedEventArgs args = new X12writerAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex.GetCode();
							args._Description = ex.GetDescription();
						}
						this.WriteTransactionCompleted(this, args);
					}
				}
			});
		}

	}
}
