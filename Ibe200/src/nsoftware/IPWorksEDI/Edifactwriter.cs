/*
 * Wraps one TextFieldNode engine, held in obj, as a component for writing EDIFACT output: every
 * property and operation forwards to a matching engine call and rethrows any EngineException as
 * IPWorksEDIEdifactwriterException. Before forwarding, each operation runs DoLicenseCheck once,
 * when rtk_pass is still false, and then sets rtk_pass. Each async variant refuses to start while
 * asyncMethodName names another running call, does the engine work inside Task.Run, clears the
 * name in a finally block and raises its own Completed event, which carries the engine error code
 * and description when the work failed. The public Fire methods turn engine-side notifications
 * into the Error, Output and Warning events, and store any exception thrown by a handler back on
 * the engine through SetEventError. All writer state, such as the file name, the write mode, the
 * output bytes and the stream, lives in the engine, so these members share nothing but obj, the
 * license fields and asyncMethodName.
 */
using Ibe200.Database;
using Core;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// The engine is built with this instance as its host, so it holds a reference through which
	/// the public Fire methods below can be reached. Those methods are hidden from editors by
	/// EditorBrowsable(Never).
	/// </summary>
	public class Edifactwriter : Component, IComponentHost2, IWarningEvents
	{
		/// <summary>
		/// Each Completed delegate receives EdifactwriterAsyncCompletedEventArgs, whose _ErrorCode
		/// and _Description are set only when the matching async call caught an EngineException, so
		/// unset fields mean the engine call returned normally.
		/// </summary>
		public delegate void OnCompileSchemaCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnCreateFunctionalGroupFooterCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnCreateInterchangeFooterCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnCreateTransactionFooterCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnEndElementCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnEndSegmentCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		/// <summary>
		/// Signature for the Error event, raised by FireError and also by ReportEventError when a
		/// handler for Output or Warning throws.
		/// </summary>
		public delegate void OnErrorHandler(object sender, EdifactwriterErrorEventArgs e);

		public delegate void OnFlushCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnLoadSchemaCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnLoadSchemaStreamCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		/// <summary>
		/// Signature for the Output event. The args carry the raw bytes handed to FireOutput,
		/// together with the engine's charset.
		/// </summary>
		public delegate void OnOutputHandler(object sender, EdifactwriterOutputEventArgs e);

		public delegate void OnRepeatElementCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnSetOutputStreamCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnSkipComponentCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnSkipElementCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnStartElementCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnStartFunctionalGroupHeaderCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnStartInterchangeHeaderCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnStartSegmentCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnStartTransactionHeaderCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		/// <summary>
		/// Signature for the Warning event, which receives the seven values passed to FireWarning.
		/// </summary>
		public delegate void OnWarningHandler(object sender, EdifactwriterWarningEventArgs e);

		public delegate void OnWriteComponentStringCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnWriteElementStringCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		public delegate void OnWriteTransactionCompletedHandler(object sender, EdifactwriterAsyncCompletedEventArgs e);

		/// <summary>
		/// The engine that owns all writer state. It is created in the string constructor, which
		/// every other constructor chains to, and disposed in MyDispose, and every member below
		/// except the license and About logic goes through it.
		/// </summary>
		private TextFieldNode obj;

		/// <summary>
		/// Lock object given to the engine at construction. SyncRoot reads and replaces the
		/// engine's own root, so this field only holds the starting value.
		/// </summary>
		private object syncObj;

		/// <summary>
		/// Name of the async call in progress, or empty when none is running. Each Async method
		/// checks it is empty, stores its own name, and the Task.Run delegate resets it to empty in
		/// finally, so a second async call while one runs throws InvalidOperationException naming
		/// the first.
		/// </summary>
		private string asyncMethodName = "";

		/// <summary>
		/// Value handed to LicenseManager. It is set from the constructor argument, the
		/// RuntimeLicense setter, or lazily by the RuntimeLicense getter.
		/// </summary>
		private string rtk;

		/// <summary>
		/// False until DoLicenseCheck has run and returned. Every public operation tests it first,
		/// so the check runs again only while it stays false.
		/// </summary>
		private bool rtk_pass;

		/// <summary>
		/// Holds the object passed to the context constructor; it is null after the other two
		/// constructors.
		/// </summary>
		private object uiContext = null;

		private static bool IsAndroid = false;

		private static Assembly UIAssembly = null;

		/// <summary>
		/// Chains to the string constructor with an empty string, so no license check happens here;
		/// it is deferred to the first operation because rtk_pass stays false.
		/// </summary>
		public Edifactwriter()
			: this("")
		{
		}

		/// <summary>
		/// Same as the parameterless form, and afterwards keeps the given context in uiContext.
		/// </summary>
		public Edifactwriter(object context)
		 : this("")
		{
			uiContext = context;
		}

		/// <summary>
		/// Creates the engine with this host and syncObj, then sets its starting values; only a
		/// non-empty string triggers an immediate license check.
		/// </summary>
		public Edifactwriter(string rtk)
		{
			try
			{
				// syncObj must exist before the engine is built, because the engine receives it as
				// its lock object.
				syncObj = new object();
				obj = new TextFieldNode(this, syncObj);
				// These three engine values back FileWriteMode, OutputFile and SchemaFormat, which
				// read them through GetFileWriteMode, GetFileName and GetPosition. An
				// EngineException here is swallowed, so construction does not fail on these calls.
				obj.SetFileWriteMode(0);
				obj.SetFileName("");
				obj.SetPosition(0);
			}
			catch (EngineException)
			{
			}
			// A null or empty string skips this block. Otherwise the value is stored and checked
			// now, and rtk_pass is set so later operations skip DoLicenseCheck.
			if (rtk != null && rtk.Length > 0)
			{
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine; Dispose calls this before the base component cleanup.
		/// </summary>
		private void MyDispose()
		{
			obj.Dispose();
		}

		/// <summary>
		/// The finally block makes sure the base Component disposal still runs even if disposing
		/// the engine throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				MyDispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Calls LicenseManager.CheckLicense with the constant 64, this type and rtk, the same
		/// arguments RuntimeLicense and Config use. A LicenseException is caught, its message goes
		/// to ShowTrialDialog and rtk_pass is set; any other exception type propagates to the
		/// calling operation, which then leaves rtk_pass false.
		/// </summary>
		private void DoLicenseCheck()
		{
			try
			{
				LicenseManager.CheckLicense(64, typeof(Edifactwriter), rtk);
			}
			catch (LicenseException ex)
			{
				string caption = "IPWorks EDI 2020 (Edifactwriter)";
				string text = ex.Message;
				ShowTrialDialog(text, caption);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title)
		{
		}

		/// <summary>
		/// The getter returns rtk when it is non-empty. Otherwise it asks LicenseManager for a
		/// value, caches it in rtk, swallows any failure and returns "" when nothing was obtained;
		/// the ref count num is not used afterwards.
		/// </summary>
		[DefaultValue("")]
		[Category("EDIFACTWriter")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			get
			{
				if (rtk != null && rtk.Length > 0)
				{
					return rtk;
				}
				int num = 0;
				try
				{
					rtk = LicenseManager.GetRuntimeLicense(64, typeof(Edifactwriter), ref num);
				}
				catch (Exception)
				{
				}
				if (rtk != null)
				{
					return rtk;
				}
				return "";
			}
			// A non-empty value replaces rtk, while null or "" leaves it as it is. For "-", the
			// first branch stores "-" and the second then resets rtk to null, so the next get
			// fetches a fresh value from LicenseManager.
			set
			{
				if (value != null && value.Length > 0)
				{
					rtk = value;
				}
				if (value == "-")
				{
					rtk = null;
				}
			}
		}

		/// <summary>
		/// The getter returns a fixed string and the setter discards its value, so the property
		/// always reads the same text.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
		public string About
		{
			get
			{
				return "IPWorks EDI 2020 [Build 8162]";
			}
			set
			{
			}
		}

		/// <summary>
		/// Raised by FireError for engine errors and by ReportEventError when an Output or Warning
		/// handler throws.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		/// <summary>
		/// Builds the args with the engine's current charset, code and description. An exception
		/// from the handler is wrapped as an EngineException with code -1 and stored on the engine
		/// with SetEventError. It does not go back through ReportEventError, which would call the
		/// same OnError handler that just threw.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description)
		{
			// With no subscriber nothing happens, and no args object is allocated.
			if (this.OnError != null)
			{
				EdifactwriterErrorEventArgs edifactwriterErrorEventArgs = new EdifactwriterErrorEventArgs();
				edifactwriterErrorEventArgs.Charset = obj.GetCharset();
				edifactwriterErrorEventArgs._ErrorCode = errorCode;
				edifactwriterErrorEventArgs._Description = description;
				try
				{
					this.OnError(this, edifactwriterErrorEventArgs);
				}
				catch (Exception handlerException)
				{
					EngineException ex = new EngineException(handlerException, -1, "An unhandled error occurred in the Error event handler: " + handlerException.Message);
					obj.SetEventError(ex);
				}
			}
		}

		/// <summary>
		/// Raised through FireOutput, which receives the output bytes as its argument.
		/// </summary>
		[Description("Fires whenever a segment is complete.")]
		public event OnOutputHandler OnOutput;

		/// <summary>
		/// Hands outputData to subscribers as-is, together with the engine's charset. If a handler
		/// throws, the failure is first raised as an Error event through ReportEventError and then
		/// stored on the engine with SetEventError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireOutput(byte[] outputData)
		{
			if (this.OnOutput != null)
			{
				EdifactwriterOutputEventArgs edifactwriterOutputEventArgs = new EdifactwriterOutputEventArgs();
				edifactwriterOutputEventArgs.Charset = obj.GetCharset();
				edifactwriterOutputEventArgs._OutputDataB = outputData;
				try
				{
					this.OnOutput(this, edifactwriterOutputEventArgs);
				}
				catch (Exception handlerException)
				{
					EngineException ex = new EngineException(handlerException, -1, "An unhandled error occurred in the Output event handler: " + handlerException.Message);
					ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}

		/// <summary>
		/// Raised through FireWarning, which receives all the warning details as arguments.
		/// </summary>
		[Description("Fires whenever a validation warning is encountered.")]
		public event OnWarningHandler OnWarning;

		/// <summary>
		/// Copies the code, message, segment number and tag, the two error codes and the element
		/// position into the args. A throwing handler is handled the same way as in FireOutput: it
		/// is reported through OnError, then stored on the engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireWarning(int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition)
		{
			if (this.OnWarning != null)
			{
				EdifactwriterWarningEventArgs edifactwriterWarningEventArgs = new EdifactwriterWarningEventArgs();
				edifactwriterWarningEventArgs.Charset = obj.GetCharset();
				edifactwriterWarningEventArgs._WarnCode = warnCode;
				edifactwriterWarningEventArgs._Message = message;
				edifactwriterWarningEventArgs._SegmentNumber = segmentNumber;
				edifactwriterWarningEventArgs._SegmentTag = segmentTag;
				edifactwriterWarningEventArgs._SegmentErrorCode = segmentErrorCode;
				edifactwriterWarningEventArgs._ElementErrorCode = elementErrorCode;
				edifactwriterWarningEventArgs._ElementPosition = elementPosition;
				try
				{
					this.OnWarning(this, edifactwriterWarningEventArgs);
				}
				catch (Exception handlerException)
				{
					EngineException ex = new EngineException(handlerException, -1, "An unhandled error occurred in the Warning event handler: " + handlerException.Message);
					ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}

		/// <summary>
		/// Turns an EngineException into an Error event using its GetCode and GetDescription. It
		/// does nothing when OnError has no subscriber, and it leaves the args Charset unset.
		/// </summary>
		private void ReportEventError(EngineException ce)
		{
			if (this.OnError != null)
			{
				EdifactwriterErrorEventArgs edifactwriterErrorEventArgs = new EdifactwriterErrorEventArgs();
				edifactwriterErrorEventArgs._ErrorCode = ce.GetCode();
				edifactwriterErrorEventArgs._Description = ce.GetDescription();
				this.OnError(this, edifactwriterErrorEventArgs);
			}
		}

		/// <summary>
		/// Each Completed event is raised from the finally block of its Async method, on the thread
		/// running the Task.Run delegate rather than the caller's thread. By the time it fires,
		/// asyncMethodName has already been cleared.
		/// </summary>
		public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;

		public event OnCreateFunctionalGroupFooterCompletedHandler CreateFunctionalGroupFooterCompleted;

		public event OnCreateInterchangeFooterCompletedHandler CreateInterchangeFooterCompleted;

		public event OnCreateTransactionFooterCompletedHandler CreateTransactionFooterCompleted;

		public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;

		public event OnEndElementCompletedHandler EndElementCompleted;

		public event OnEndSegmentCompletedHandler EndSegmentCompleted;

		public event OnFlushCompletedHandler FlushCompleted;

		public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;

		public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;

		public event OnRepeatElementCompletedHandler RepeatElementCompleted;

		public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;

		public event OnSkipComponentCompletedHandler SkipComponentCompleted;

		public event OnSkipElementCompletedHandler SkipElementCompleted;

		public event OnStartElementCompletedHandler StartElementCompleted;

		public event OnStartFunctionalGroupHeaderCompletedHandler StartFunctionalGroupHeaderCompleted;

		public event OnStartInterchangeHeaderCompletedHandler StartInterchangeHeaderCompleted;

		public event OnStartSegmentCompletedHandler StartSegmentCompleted;

		public event OnStartTransactionHeaderCompletedHandler StartTransactionHeaderCompleted;

		public event OnWriteComponentStringCompletedHandler WriteComponentStringCompleted;

		public event OnWriteElementStringCompletedHandler WriteElementStringCompleted;

		public event OnWriteTransactionCompletedHandler WriteTransactionCompleted;

		/// <summary>
		/// Reads and replaces the engine's synchronization root; the constructor starts it as
		/// syncObj.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot
		{
			get
			{
				return obj.GetSyncRoot();
			}
			set
			{
				obj.SetSyncRoot(value);
			}
		}

		/// <summary>
		/// Casts between the enum and the engine's int. A value set here replaces the one the
		/// constructor stored, and an engine rejection surfaces as
		/// IPWorksEDIEdifactwriterException.
		/// </summary>
		[Category("EDIFACTWriter")]
		[Description("Controls how the output file is opened.")]
		[DefaultValue(EdifactwriterFileWriteModes.fwmCreate)]
		public EdifactwriterFileWriteModes FileWriteMode
		{
			get
			{
				EdifactwriterFileWriteModes result;
				try
				{
					result = (EdifactwriterFileWriteModes)obj.GetFileWriteMode();
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
				return result;
			}
			set
			{
				try
				{
					obj.SetFileWriteMode((int)value);
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
			}
		}

		/// <summary>
		/// Returns the engine's output bytes unchanged; OutputData decodes the same bytes.
		/// </summary>
		[Category("EDIFACTWriter")]
		[Description("Contains the output data.")]
		public byte[] OutputDataB
		{
			get
			{
				byte[] result;
				try
				{
					result = obj.GetOutputBytes();
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
				return result;
			}
		}

		/// <summary>
		/// Decodes the engine's output bytes with TextConverter and the engine's charset, the same
		/// charset the Fire methods put into their event args.
		/// </summary>
		[Category("EDIFACTWriter")]
		[Description("Contains the output data.")]
		[DefaultValue("")]
		public string OutputData
		{
			get
			{
				string result;
				try
				{
					result = TextConverter.BytesToString(obj.GetOutputBytes(), obj.GetCharset());
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
				return result;
			}
		}

		/// <summary>
		/// Reads and writes the engine's file name; the constructor initializes it to "".
		/// </summary>
		[Category("EDIFACTWriter")]
		[Description("Specifies the name of the EDI file to write to.")]
		[DefaultValue("")]
		public string OutputFile
		{
			get
			{
				string result;
				try
				{
					result = obj.GetFileName();
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
				return result;
			}
			set
			{
				try
				{
					obj.SetFileName(value);
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
			}
		}

		/// <summary>
		/// The format is stored in the engine through GetPosition and SetPosition and cast to and
		/// from the enum, so it starts at the value the constructor passed to SetPosition.
		/// </summary>
		[Category("EDIFACTWriter")]
		[Description("The format of the schema file.")]
		[DefaultValue(EdifactwriterSchemaFormats.schemaAutomatic)]
		public EdifactwriterSchemaFormats SchemaFormat
		{
			get
			{
				EdifactwriterSchemaFormats result;
				try
				{
					result = (EdifactwriterSchemaFormats)obj.GetPosition();
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
				return result;
			}
			set
			{
				try
				{
					obj.SetPosition((int)value);
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
			}
		}

		/// <summary>
		/// Reads and writes the engine's segment suffix through GetSegmentSuffix and
		/// SetSegmentSuffix, cast to and from the enum.
		/// </summary>
		[DefaultValue(EdifactwriterSuffixes.suffixNone)]
		[Category("EDIFACTWriter")]
		[Description("What to append after each segment delimiter.")]
		public EdifactwriterSuffixes Suffix
		{
			get
			{
				EdifactwriterSuffixes result;
				try
				{
					result = (EdifactwriterSuffixes)obj.GetSegmentSuffix();
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
				return result;
			}
			set
			{
				try
				{
					obj.SetSegmentSuffix((int)value);
				}
				catch (EngineException ex)
				{
					throw new IPWorksEDIEdifactwriterException(ex);
				}
			}
		}

		/// <summary>
		/// Forwards both paths to obj.BuildLoopReference; only EngineException is wrapped, and
		/// other exception types reach the caller unchanged.
		/// </summary>
		public void CompileSchema(string xsdSchema, string binSchema)
		{
			// The same guard opens every public operation except Config's four built-in keys: the
			// first call runs DoLicenseCheck and sets rtk_pass, and later calls skip it.
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.BuildLoopReference(xsdSchema, binSchema);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of CompileSchema. Its pattern is shared by every Async method below, with
		/// only the engine call and the Completed event changing.
		/// </summary>
		public Task CompileSchemaAsync(string xsdSchema, string binSchema)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			// This check and the assignment after it are two separate steps, and the field is
			// cleared on a pool thread, so only calls made after a previous task has finished are
			// sure to pass.
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CompileSchemaAsync";
			// The parameters are captured by the delegate and used on a pool thread, so they are
			// read when the task runs, not when the method returns.
			return Task.Run(delegate
			{
				// Only EngineException is captured for the event. Any other exception still runs
				// the finally block, raising the event with no error fields, and then faults the
				// returned task.
				EngineException ex = null;
				try
				{
					obj.BuildLoopReference(xsdSchema, binSchema);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					// The name is cleared before the event fires, so a Completed handler may start
					// the next async call without being rejected.
					asyncMethodName = "";
					if (this.CompileSchemaCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.CompileSchemaCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Four keys are answered here without the engine or the license guard. For example,
		/// Config("MajorVersion") returns "20" and Config("BuildInfo") returns the build string.
		/// NodeID comes from NodeIdentity and LicenseInfo from LicenseManager using rtk; any other
		/// string goes to obj.Config.
		/// </summary>
		public string Config(string configurationString)
		{
			if (configurationString == "NodeID")
			{
				return NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo")
			{
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion")
			{
				return "20";
			}
			if (configurationString == "LicenseInfo")
			{
				return LicenseManager.GetLicenseInfo(64, typeof(Edifactwriter), rtk, "");
			}
			// The license guard applies only to strings forwarded to the engine, so querying
			// LicenseInfo never sets rtk_pass.
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			string result;
			try
			{
				result = obj.Config(configurationString);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
			return result;
		}

		/// <summary>
		/// Forwards to obj.EndGroup, which ends the group on the engine side.
		/// </summary>
		public void CreateFunctionalGroupFooter()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.EndGroup();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of CreateFunctionalGroupFooter, following the pattern of CompileSchemaAsync
		/// and raising CreateFunctionalGroupFooterCompleted.
		/// </summary>
		public Task CreateFunctionalGroupFooterAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateFunctionalGroupFooterAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.EndGroup();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.CreateFunctionalGroupFooterCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.CreateFunctionalGroupFooterCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.EndInterchange.
		/// </summary>
		public void CreateInterchangeFooter()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.EndInterchange();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of CreateInterchangeFooter, raising CreateInterchangeFooterCompleted.
		/// </summary>
		public Task CreateInterchangeFooterAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateInterchangeFooterAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.EndInterchange();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.CreateInterchangeFooterCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.CreateInterchangeFooterCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.EndTransaction.
		/// </summary>
		public void CreateTransactionFooter()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.EndTransaction();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of CreateTransactionFooter, raising CreateTransactionFooterCompleted.
		/// </summary>
		public Task CreateTransactionFooterAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "CreateTransactionFooterAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.EndTransaction();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.CreateTransactionFooterCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.CreateTransactionFooterCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Returns the string built by obj.GetPrintedSchemas.
		/// </summary>
		public string DisplaySchemaInfo()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			string result;
			try
			{
				result = obj.GetPrintedSchemas();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
			return result;
		}

		/// <summary>
		/// Unlike the other Async methods, this one yields a value through Task&lt;string&gt;.
		/// </summary>
		public Task<string> DisplaySchemaInfoAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "DisplaySchemaInfoAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				// It stays null when GetPrintedSchemas throws an EngineException. The task then
				// completes with null rather than faulting, and the failure is visible only
				// through DisplaySchemaInfoCompleted.
				string result = null;
				try
				{
					result = obj.GetPrintedSchemas();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.DisplaySchemaInfoCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.DisplaySchemaInfoCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
				return result;
			});
		}

		/// <summary>
		/// Forwards to obj.EndElement.
		/// </summary>
		public void EndElement()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.EndElement();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of EndElement, raising EndElementCompleted.
		/// </summary>
		public Task EndElementAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "EndElementAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.EndElement();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.EndElementCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.EndElementCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.EndSegment.
		/// </summary>
		public void EndSegment()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.EndSegment();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of EndSegment, raising EndSegmentCompleted.
		/// </summary>
		public Task EndSegmentAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "EndSegmentAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.EndSegment();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.EndSegmentCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.EndSegmentCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Flush does its work through obj.Close.
		/// </summary>
		public void Flush()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.Close();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of Flush, which also calls obj.Close, then raises FlushCompleted.
		/// </summary>
		public Task FlushAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "FlushAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.Close();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.FlushCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.FlushCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Passes the file name to obj.ApplyOptions, which loads the schema.
		/// </summary>
		public void LoadSchema(string fileName)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.ApplyOptions(fileName);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of LoadSchema, raising LoadSchemaCompleted.
		/// </summary>
		public Task LoadSchemaAsync(string fileName)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.ApplyOptions(fileName);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.LoadSchemaCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.LoadSchemaCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Wraps the stream with StreamHelper.Wrap and passes the wrapper to
		/// obj.ApplyOptionsFromStream.
		/// </summary>
		public void LoadSchemaStream(Stream schemaStream)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// The stream is wrapped and read inside the Task.Run delegate, so the caller must keep it
		/// open and unread until the task completes.
		/// </summary>
		public Task LoadSchemaStreamAsync(Stream schemaStream)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "LoadSchemaStreamAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.LoadSchemaStreamCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.LoadSchemaStreamCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.StartRepetition.
		/// </summary>
		public void RepeatElement()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.StartRepetition();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of RepeatElement, raising RepeatElementCompleted.
		/// </summary>
		public Task RepeatElementAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "RepeatElementAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.StartRepetition();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.RepeatElementCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.RepeatElementCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.Reset. Unlike most operations it has no Async variant, so it does not
		/// check asyncMethodName and can run while an async call is active.
		/// </summary>
		public void Reset()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.Reset();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Wraps the stream with StreamHelper.Wrap and gives the wrapper to the engine through
		/// SetOutputStream.
		/// </summary>
		public void SetOutputStream(Stream outputStream)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.SetOutputStream(StreamHelper.Wrap(outputStream));
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// The stream is wrapped on the pool thread, so the engine only has it once
		/// SetOutputStreamCompleted fires or the task finishes.
		/// </summary>
		public Task SetOutputStreamAsync(Stream outputStream)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetOutputStreamAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.SetOutputStream(StreamHelper.Wrap(outputStream));
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.SetOutputStreamCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.SetOutputStreamCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.StartElement, which is a different engine call from the BeginElement
		/// used by StartElement below.
		/// </summary>
		public void SkipComponent()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.StartElement();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of SkipComponent, also calling obj.StartElement, then raising
		/// SkipComponentCompleted.
		/// </summary>
		public Task SkipComponentAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SkipComponentAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.StartElement();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.SkipComponentCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.SkipComponentCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.WriteEmptyElement.
		/// </summary>
		public void SkipElement()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.WriteEmptyElement();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of SkipElement, raising SkipElementCompleted.
		/// </summary>
		public Task SkipElementAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SkipElementAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.WriteEmptyElement();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.SkipElementCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.SkipElementCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.BeginElement, not obj.StartElement.
		/// </summary>
		public void StartElement()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.BeginElement();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of StartElement, calling obj.BeginElement, then raising
		/// StartElementCompleted.
		/// </summary>
		public Task StartElementAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartElementAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.BeginElement();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.StartElementCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.StartElementCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards to obj.StartGroup, the start counterpart of the EndGroup call in
		/// CreateFunctionalGroupFooter.
		/// </summary>
		public void StartFunctionalGroupHeader()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.StartGroup();
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of StartFunctionalGroupHeader, raising StartFunctionalGroupHeaderCompleted.
		/// </summary>
		public Task StartFunctionalGroupHeaderAsync()
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartFunctionalGroupHeaderAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.StartGroup();
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.StartFunctionalGroupHeaderCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.StartFunctionalGroupHeaderCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Passes the version string unchanged to obj.StartInterchange, the start counterpart of
		/// EndInterchange.
		/// </summary>
		public void StartInterchangeHeader(string version)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.StartInterchange(version);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of StartInterchangeHeader. The version is read when the task runs, then
		/// StartInterchangeHeaderCompleted is raised.
		/// </summary>
		public Task StartInterchangeHeaderAsync(string version)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartInterchangeHeaderAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.StartInterchange(version);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.StartInterchangeHeaderCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.StartInterchangeHeaderCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Passes the segment type as the tag to obj.StartSegmentWithTag; EndSegment forwards to
		/// the matching engine EndSegment.
		/// </summary>
		public void StartSegment(string segmentType)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.StartSegmentWithTag(segmentType);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of StartSegment, raising StartSegmentCompleted.
		/// </summary>
		public Task StartSegmentAsync(string segmentType)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartSegmentAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.StartSegmentWithTag(segmentType);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.StartSegmentCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.StartSegmentCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Passes the code to obj.StartTransaction, the start counterpart of EndTransaction.
		/// </summary>
		public void StartTransactionHeader(string code)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.StartTransaction(code);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of StartTransactionHeader, raising StartTransactionHeaderCompleted.
		/// </summary>
		public Task StartTransactionHeaderAsync(string code)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "StartTransactionHeaderAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.StartTransaction(code);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.StartTransactionHeaderCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.StartTransactionHeaderCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards the value to obj.WriteComponent.
		/// </summary>
		public void WriteComponentString(string value)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.WriteComponent(value);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of WriteComponentString, raising WriteComponentStringCompleted.
		/// </summary>
		public Task WriteComponentStringAsync(string value)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "WriteComponentStringAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.WriteComponent(value);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.WriteComponentStringCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.WriteComponentStringCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Forwards the value to obj.WriteElement.
		/// </summary>
		public void WriteElementString(string value)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.WriteElement(value);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of WriteElementString, raising WriteElementStringCompleted.
		/// </summary>
		public Task WriteElementStringAsync(string value)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "WriteElementStringAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.WriteElement(value);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.WriteElementStringCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.WriteElementStringCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}

		/// <summary>
		/// Hands the whole string to obj.WriteRawSegment, unlike the element and component writers,
		/// which pass one value at a time.
		/// </summary>
		public void WriteTransaction(string value)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				obj.WriteRawSegment(value);
			}
			catch (EngineException ex)
			{
				throw new IPWorksEDIEdifactwriterException(ex);
			}
		}

		/// <summary>
		/// Async form of WriteTransaction, calling WriteRawSegment on a pool thread, then raising
		/// WriteTransactionCompleted.
		/// </summary>
		public Task WriteTransactionAsync(string value)
		{
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0)
			{
				throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "WriteTransactionAsync";
			return Task.Run(delegate
			{
				EngineException ex = null;
				try
				{
					obj.WriteRawSegment(value);
				}
				catch (EngineException ex2)
				{
					ex = ex2;
				}
				finally
				{
					asyncMethodName = "";
					if (this.WriteTransactionCompleted != null)
					{
						EdifactwriterAsyncCompletedEventArgs edifactwriterAsyncCompletedEventArgs = new EdifactwriterAsyncCompletedEventArgs();
						if (ex != null)
						{
							edifactwriterAsyncCompletedEventArgs._ErrorCode = ex.GetCode();
							edifactwriterAsyncCompletedEventArgs._Description = ex.GetDescription();
						}
						this.WriteTransactionCompleted(this, edifactwriterAsyncCompletedEventArgs);
					}
				}
			});
		}
	}
}
