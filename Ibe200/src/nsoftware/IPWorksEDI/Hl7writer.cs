/*
 * Wraps a ComponentNode engine as a .NET component that writes HL7 output. Every property and
 * method forwards to that node, and any EngineException it throws is rethrown as
 * IPWorksEDIHl7writerException. Each public method first runs a per-instance license check guarded
 * by rtk_pass, then makes one node call. The Async variants make that same call on a thread-pool
 * task, refuse to start while asyncMethodName names a pending call, and report failure through a
 * matching Completed event rather than through the task. The node calls back into FireError,
 * FireOutput and FireWarning, which pack their data into the event-args classes declared after the
 * component.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

using nsoftware.IPWorksEDI;

using Core;
using Ibe200.Database;


namespace nsoftware.IPWorksEDI{
  /// <summary>
  /// Deriving from Component lets the writer sit on a designer surface and be disposed with a
  /// container. The writing state itself lives in obj. This class keeps only the license key and
  /// flag, the pending async name, the context object and the event handlers.
  /// </summary>
  public class Hl7writer : System.ComponentModel.Component, IRuntimeLicensed, IWarningEvents {
    /// <summary>
    /// Engine created in the constructor. Every property, method and Fire callback goes through it,
    /// and Dispose releases it.
    /// </summary>
    private ComponentNode obj;
    /// <summary>
    /// Lock object handed to the node when the node is created. SyncRoot later reads and replaces
    /// whatever the node holds, so this field only supplies the first value.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Runtime license key given to CheckLicense. It is filled by the string constructor, by the
    /// RuntimeLicense setter, or lazily by the RuntimeLicense getter.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Becomes true once the license check has finished on this instance, including when it ended
    /// in a caught LicenseException. Every public method tests it, so the check runs at most once
    /// per instance. It stays false only while no check has completed.
    /// </summary>
    private bool rtk_pass;

    /// <summary>Creates an instance of Hl7writer.</summary>
    public Hl7writer() : this("") { } 
    /// <summary>Creates an instance of Hl7writer.</summary>
    public Hl7writer(object context) : this("") {
      // Chains to the string constructor with an empty key, so no license check runs here and the
      // first method call runs it instead. It then keeps the given context object in uiContext.
      uiContext=context;
    }
    /// <summary>
    /// Holds the name of the Async method whose task has not yet reached its finally block, or is
    /// empty when none is pending. Each Async method checks it before starting, so a second Async
    /// call made too early throws InvalidOperationException naming the first.
    /// </summary>
    private string asyncMethodName = "";

    /// <summary>Creates an instance of Hl7writer.</summary>
    public Hl7writer(string rtk) {
      // An EngineException raised while creating or seeding the node is caught just below and does
      // not escape the constructor.
      try {
        syncObj = new object();
        obj = new ComponentNode(this, syncObj);
        obj.SetFileWriteMode(0);
        obj.SetFileName("");
        obj.SetPosition(0);
      } catch (EngineException e) { }
      // A null or empty key skips the check at construction. The parameterless and context
      // constructors always take this path and leave the check to the first method call.
      if (rtk!=null && rtk.Length>0) {
        this.rtk=rtk;
        // The check runs once here. Setting rtk_pass right after makes every later method skip the
        // guard at its start.
        DoLicenseCheck();
        rtk_pass=true;
      }
    }

    /// <summary>
    /// Releases the node. Within this class it is called only from Dispose.
    /// </summary>
    private void MyDispose() {      
      obj.Dispose();
    }
    /// <summary>
    /// The node is disposed whether disposing is true or false. The finally block lets base
    /// Component disposal run even when disposing the node throws; that exception still propagates
    /// after the base call.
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
    /// Validates rtk against the constant 73, the same constant RuntimeLicense and Config pass to
    /// LicenseManager. A LicenseException is not rethrown: its message and a fixed title go to
    /// ShowTrialDialog, rtk_pass is set, and the calling method carries on. An exception of any
    /// other type escapes to the public method that triggered the check, and in that case the
    /// caller's own rtk_pass assignment is skipped.
    /// </summary>
    void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(73, typeof(Hl7writer), rtk);
      }
      catch (LicenseException e) {
      	string title="IPWorks EDI 2020 (Hl7writer)";
      	string message=e.Message;
        ShowTrialDialog(message, title);
        rtk_pass=true;
      }
    }

    void ShowTrialDialog(string error, string title) {}

    /// <summary>Runtime license key (derived automatically from the development license).</summary>
    [DefaultValue("")]
    [Category("HL7Writer")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // Returns a key already held. Otherwise it asks LicenseManager for one and caches the result
      // in rtk, so a successful lookup is not repeated on later reads. Any exception from the
      // lookup is swallowed, so the lookup itself never makes the getter throw.
      get { 
        if (rtk!=null && rtk.Length>0) {
          return rtk;
        }
        try {
          int _retVal = 0;
          rtk = LicenseManager.GetRuntimeLicense(73, typeof(Hl7writer), ref _retVal);
        }
        catch (Exception e) { }
        // A null key is reported as an empty string, so callers of the getter never receive null.
        return (rtk!=null) ? rtk : "";
      }
      // A null or empty value leaves the current key unchanged. The single character "-" is first
      // stored like any other key and then cleared to null. After setting "-", the next get
      // therefore goes back to LicenseManager and returns what GetRuntimeLicense yields, or an
      // empty string if that call throws. Changing the key does not reset rtk_pass, so an instance
      // that has already been checked is not checked again with the new key.
      set { 
        if (value!=null && value.Length>0) {
          rtk = value;      
        }
        if(value == "-") {
          rtk = null;
        }
      }
    }

    [DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About {
      // Always returns the fixed build text. The setter discards any value, so at run time the
      // property behaves as read-only.
      get { return "IPWorks EDI 2020 [Build 8162]"; }
      set { }
    }

    /// <summary>
    /// Called by the node to report an error, and does nothing when no handler is attached. A
    /// handler exception is wrapped as an EngineException with code -1 and handed back to the node
    /// through SetEventError. Unlike FireOutput and FireWarning, this method does not raise OnError
    /// a second time for it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        Hl7writerErrorEventArgs e = new Hl7writerErrorEventArgs(
          obj.GetCharset(), errorCode, description);
        try {
          OnError(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(
            ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.SetEventError(ce);
        }
      }
    }

    /// <summary>Information about errors during data delivery.</summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    /// <summary>
    /// Called by the node with output bytes. The array reaches the handler unchanged, together with
    /// the node's current charset so the handler can decode it. A handler exception is first raised
    /// through OnError via ReportEventError and then stored on the node with code -1.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireOutput(byte[] outputData) {
      if (OnOutput != null) {
        Hl7writerOutputEventArgs e = new Hl7writerOutputEventArgs(
           obj.GetCharset(), outputData);
        try {
          OnOutput(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(
            ex, -1, "An unhandled error occurred in the Output event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetEventError(ce);
        }
      }
    }

    /// <summary>Fires whenever a segment is complete.</summary>
    [Description("Fires whenever a segment is complete.")]
    public event OnOutputHandler OnOutput;
    /// <summary>
    /// Called by the node for each warning. All seven values pass through unchanged into
    /// Hl7writerWarningEventArgs along with the charset. A handler failure follows the same path as
    /// in FireOutput: OnError first, then SetEventError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWarning(int warnCode, string message, int segmentNumber,
        string segmentTag, string segmentErrorCode, string elementErrorCode, 
        int elementPosition) {
      if (OnWarning != null) {
        Hl7writerWarningEventArgs e = new Hl7writerWarningEventArgs(
          obj.GetCharset(), warnCode, message, segmentNumber, segmentTag,
          segmentErrorCode, elementErrorCode, elementPosition);
        try {
          OnWarning(this, e);
        }
        catch (Exception ex) {
          EngineException ce = new EngineException(
            ex, -1, "An unhandled error occurred in the Warning event handler: " + ex.Message);
          ReportEventError(ce);
          obj.SetEventError(ce);
        }
      }
    }

    /// <summary>Fires whenever a validation warning is encountered.</summary>
    [Description("Fires whenever a validation warning is encountered.")]
    public event OnWarningHandler OnWarning;
    /// <summary>
    /// Raises OnError for a failure inside another event handler, using the wrapped code and
    /// description. The charset is passed as null, so the Charset of these args is null, unlike the
    /// args built in FireError.
    /// </summary>
    private void ReportEventError(EngineException ce) {
      if (OnError != null) {
        Hl7writerErrorEventArgs e = new Hl7writerErrorEventArgs(
          null, ce.GetCode(), ce.GetDescription());
        OnError(this, e);
      }
    }

    /// <summary>
    /// Each Completed event is raised only by the Async method with the same base name, whether or
    /// not the node call failed. It is raised from that method's finally block on the thread-pool
    /// thread that ran the task, not on the caller's thread.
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

    /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      // Reads and replaces the lock object kept by the node. The constructor supplied syncObj as
      // its first value.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }

    /// <summary>Controls how the output file is opened.</summary>
    [DefaultValue(Hl7writerFileWriteModes.fwmCreate)]
    [Category("HL7Writer")]
    [Description("Controls how the output file is opened.")]
    public Hl7writerFileWriteModes FileWriteMode {
      // The node stores the mode as an int. The getter casts it back to the enum without a range
      // check, and the setter passes the enum's numeric value; a node failure in either direction
      // is rethrown wrapped.
      get {
        try {
          return (Hl7writerFileWriteModes) obj.GetFileWriteMode();
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
      set {
        try {
          obj.SetFileWriteMode((int) value);
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
    }
    
    /// <summary>Contains the output data.</summary>
    [Category("HL7Writer")]
    [Description("Contains the output data.")]
    public byte[] OutputDataB {
      // Returns the byte array the node gives back. OutputData below decodes the same bytes.
      get {
        try {
          return obj.GetOutputBytes();
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
    }

    /// <summary>Contains the output data.</summary>
    [DefaultValue("")]
    [Category("HL7Writer")]
    [Description("Contains the output data.")]
    public string OutputData {
      // Decodes the node's output bytes with the charset the node reports at the moment of the
      // call, going through TextConverter each time it is read.
      get {
        try {
          return TextConverter.BytesToString(obj.GetOutputBytes(), obj.GetCharset());
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
    }
    
    /// <summary>Specifies the name of the EDI file to write to.</summary>
    [DefaultValue("")]
    [Category("HL7Writer")]
    [Description("Specifies the name of the EDI file to write to.")]
    public string OutputFile {
      // Backed by the node's file name, which the constructor set to empty. The getter and setter
      // only forward the value and wrap any EngineException.
      get {
        try {
          return obj.GetFileName();
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
      set {
        try {
          obj.SetFileName(value);
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
    }


    /// <summary>The format of the schema file.</summary>
    [DefaultValue(Hl7writerSchemaFormats.schemaAutomatic)]
    [Category("HL7Writer")]
    [Description("The format of the schema file.")]
    public Hl7writerSchemaFormats SchemaFormat {
      // Stored through the node's position accessors, not through a separate schema-format field.
      // The constructor's SetPosition(0) gives this property its starting value, and values are
      // cast to and from int without a range check.
      get {
        try {
          return (Hl7writerSchemaFormats) obj.GetPosition();
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
      set {
        try {
          obj.SetPosition((int) value);
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
    }

    /// <summary>What to append after each segment delimiter.</summary>
    [DefaultValue(Hl7writerSuffixes.suffixNone)]
    [Category("HL7Writer")]
    [Description("What to append after each segment delimiter.")]
    public Hl7writerSuffixes Suffix {
      // Forwarded as an int to the node's segment suffix setting. The constructor seeds no value
      // here, so the starting value is whatever the node begins with.
      get {
        try {
          return (Hl7writerSuffixes) obj.GetSegmentSuffix();
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
      set {
        try {
          obj.SetSegmentSuffix((int) value);
        }
        catch(EngineException e) {
          throw new IPWorksEDIHl7writerException(e);
        }
      }
    }    
    

    /// <summary> Compiles a schema to a binary form so it can be loaded faster. </summary>
    public void CompileSchema(string xsdSchema, string binSchema) {
      // Each public method opens with this guard. It runs the license check on the first call when
      // the constructor did not, then sets rtk_pass so the check is not repeated.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Both paths go to the node's BuildLoopReference unchanged, and a node failure surfaces as
        // IPWorksEDIHl7writerException.
        obj.BuildLoopReference(xsdSchema, binSchema);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Compiles a schema to a binary form so it can be loaded faster. </summary>
    public Task CompileSchemaAsync(string xsdSchema, string binSchema) {
      // The license guard runs on the calling thread before any task exists. Anything it throws is
      // therefore thrown synchronously by this method rather than stored in the returned task.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      // Rejects an overlapping call. While another Async call on this instance has not reached its
      // finally block, this throws, for example: The previous call to 'FlushAsync' has not yet
      // completed.
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      // Recorded before Task.Run, so the name is already in place however late the task starts.
      asyncMethodName = "CompileSchemaAsync";
      // The node call runs on a thread-pool thread. The returned Task completes normally even when
      // the node throws EngineException, because the error is caught and moved into the event args
      // instead of faulting the task.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.BuildLoopReference(xsdSchema, binSchema);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          // Cleared before the event is raised, so a CompileSchemaCompleted handler can start
          // another Async call without being rejected.
          asyncMethodName = "";
          if (CompileSchemaCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            // On success ErrorCode stays 0 and Description stays null. On failure both are copied
            // from the caught EngineException.
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            // Runs on the task's thread. An exception thrown by the handler leaves the finally
            // block and faults the returned Task.
            CompileSchemaCompleted(this, args);
          }
        }
      });
    }

    /// <summary>Allows the programmer to access underlying provider-specific functionality.</summary>
    public string Config(string configurationString) {
      // These four keys are answered locally and before the license guard, so they work on an
      // instance that has not been checked. The comparisons are exact and case-sensitive, so a key
      // such as buildinfo in lower case goes to the node instead.
      if (configurationString=="NodeID") {
        // NodeID comes from NodeIdentity, not from the ComponentNode.
        return NodeIdentity.GetNodeId();
      }
      if (configurationString=="BuildInfo") {
        return "20.0.8162";
      }
      if (configurationString=="MajorVersion") {
        return "20";
      }
      if (configurationString=="LicenseInfo") {
        // Passes the stored rtk as it is. That value is null until a key is set or the
        // RuntimeLicense getter has filled it.
        return LicenseManager.GetLicenseInfo(73, typeof(Hl7writer), rtk, "");
      }

      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Any other string is passed whole to the node, and the node's reply is returned as is.
        return obj.Config(configurationString);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segments required to close a functional group. </summary>
    public void CreateFunctionalGroupFooter() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's EndGroup; an EngineException from the node is rethrown wrapped.
        obj.EndGroup();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segments required to close a functional group. </summary>
    public Task CreateFunctionalGroupFooterAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CreateFunctionalGroupFooterAsync";
      // Same pattern as CompileSchemaAsync, calling EndGroup on the task thread and reporting
      // through CreateFunctionalGroupFooterCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.EndGroup();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (CreateFunctionalGroupFooterCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            CreateFunctionalGroupFooterCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Creates the segments required to close an interchange. </summary>
    public void CreateInterchangeFooter() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's EndInterchange.
        obj.EndInterchange();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segments required to close an interchange. </summary>
    public Task CreateInterchangeFooterAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CreateInterchangeFooterAsync";
      // Runs EndInterchange on the task thread. A failure reaches the caller only through the
      // ErrorCode and Description of CreateInterchangeFooterCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.EndInterchange();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (CreateInterchangeFooterCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            CreateInterchangeFooterCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Creates the segments required to close a transaction. </summary>
    public void CreateTransactionFooter() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's EndTransaction.
        obj.EndTransaction();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segments required to close a transaction. </summary>
    public Task CreateTransactionFooterAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "CreateTransactionFooterAsync";
      // Runs EndTransaction on the task thread. asyncMethodName is cleared in finally whether or
      // not the call failed.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.EndTransaction();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (CreateTransactionFooterCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            CreateTransactionFooterCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Displays information about the currently loaded schema. </summary>
    public string DisplaySchemaInfo() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Returns the node's printed text for the loaded schemas as one string.
        return obj.GetPrintedSchemas();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Displays information about the currently loaded schema. </summary>
    public Task<string> DisplaySchemaInfoAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "DisplaySchemaInfoAsync";
      // Unlike the other Async methods, this one yields a value. On success the value is returned
      // from inside the try block, and finally still runs before the task completes, clearing
      // asyncMethodName and raising the event.
      return Task.Run<string>(() => {
        EngineException ce = null;
        string result = null;
        try {
          result = obj.GetPrintedSchemas();
          return result; }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (DisplaySchemaInfoCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            DisplaySchemaInfoCompleted(this, args);
          }
        }
        // Reached only after the node threw EngineException. result is still null, so the task's
        // value is null and the error shows only in DisplaySchemaInfoCompleted.
        return result;
      });
    }

    /// <summary> Ends the current element. </summary>
    public void EndElement() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's EndElement, which pairs with the BeginElement call that
        // StartElement makes.
        obj.EndElement();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Ends the current element. </summary>
    public Task EndElementAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "EndElementAsync";
      // Runs EndElement on the task thread and raises EndElementCompleted with the outcome.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.EndElement();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (EndElementCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            EndElementCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Ends the current segment. </summary>
    public void EndSegment() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's EndSegment.
        obj.EndSegment();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Ends the current segment. </summary>
    public Task EndSegmentAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "EndSegmentAsync";
      // Runs EndSegment on the task thread. If the node raises Output or Warning during the call,
      // those handlers also run on that thread.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.EndSegment();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (EndSegmentCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            EndSegmentCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Writes the bytes that are currently in the internal buffer to the output. </summary>
    public void Flush() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Flushing is done by the node's Close method; a failure there is rethrown wrapped.
        obj.Close();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Writes the bytes that are currently in the internal buffer to the output. </summary>
    public Task FlushAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "FlushAsync";
      // Runs the node's Close on the task thread and reports the outcome through FlushCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.Close();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (FlushCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            FlushCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Loads a schema file. </summary>
    public void LoadSchema(string fileName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // The file name goes to the node's ApplyOptions. A load failure arrives as EngineException
        // and is rethrown wrapped.
        obj.ApplyOptions(fileName);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Loads a schema file. </summary>
    public Task LoadSchemaAsync(string fileName) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "LoadSchemaAsync";
      // Runs ApplyOptions on the task thread. fileName is captured by the lambda when the method
      // is called.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.ApplyOptions(fileName);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (LoadSchemaCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            LoadSchemaCompleted(this, args);
          }
        }
      });
    }

    /// <summary>Loads a schema from a stream.</summary>
    public void LoadSchemaStream(Stream schemaStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // StreamHelper.Wrap adapts the .NET Stream into the form the node reads.
        obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary>Loads a schema from a stream.</summary>
    public Task LoadSchemaStreamAsync(Stream schemaStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "LoadSchemaStreamAsync";
      return Task.Run(() => {
        EngineException ce = null;
        try {
          // The stream is captured by the lambda and only wrapped and read on the task thread. It
          // must therefore stay open after this method returns, until the task has finished.
          obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (LoadSchemaStreamCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            LoadSchemaStreamCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Repeats the current element.</summary>
    public void RepeatElement() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's StartRepetition.
        obj.StartRepetition();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Repeats the current element.</summary>
    public Task RepeatElementAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "RepeatElementAsync";
      // Runs StartRepetition on the task thread and raises RepeatElementCompleted with the
      // outcome.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.StartRepetition();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (RepeatElementCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            RepeatElementCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Clears the component's output buffer. </summary>
    public void Reset() {
      // Reset has no Async variant and no Completed event, so it runs only synchronously and does
      // not check or change asyncMethodName.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's Reset; an EngineException is rethrown wrapped.
        obj.Reset();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary>Use this method to set a write stream</summary>
    public void SetOutputStream(Stream outputStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // The given stream is wrapped with StreamHelper before the node receives it.
        obj.SetOutputStream(StreamHelper.Wrap(outputStream));
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary>Use this method to set a write stream</summary>
    public Task SetOutputStreamAsync(Stream outputStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SetOutputStreamAsync";
      // Wrapping happens inside the task, so the stream must remain usable until
      // SetOutputStreamCompleted has been raised.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.SetOutputStream(StreamHelper.Wrap(outputStream));
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (SetOutputStreamCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            SetOutputStreamCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Skips the next component.</summary>
    public void SkipComponent() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Calls the node's StartElement. The public StartElement method calls the node's
        // BeginElement instead, so the two public methods reach different node operations.
        obj.StartElement();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Skips the next component.</summary>
    public Task SkipComponentAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SkipComponentAsync";
      // Runs the node's StartElement on the task thread and reports through
      // SkipComponentCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.StartElement();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (SkipComponentCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            SkipComponentCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Skips the next element.</summary>
    public void SkipElement() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's WriteEmptyElement.
        obj.WriteEmptyElement();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Skips the next element.</summary>
    public Task SkipElementAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "SkipElementAsync";
      // Runs WriteEmptyElement on the task thread and reports through SkipElementCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.WriteEmptyElement();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (SkipElementCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            SkipElementCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Starts a new element. </summary>
    public void StartElement() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's BeginElement, not its StartElement, which SkipComponent uses.
        obj.BeginElement();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Starts a new element. </summary>
    public Task StartElementAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "StartElementAsync";
      // Runs BeginElement on the task thread and reports through StartElementCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.BeginElement();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (StartElementCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            StartElementCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Creates the segment header for a functional group. </summary>
    public void StartFunctionalGroupHeader() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // Forwards to the node's StartGroup.
        obj.StartGroup();
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segment header for a functional group. </summary>
    public Task StartFunctionalGroupHeaderAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "StartFunctionalGroupHeaderAsync";
      // Runs StartGroup on the task thread and reports through
      // StartFunctionalGroupHeaderCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.StartGroup();
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (StartFunctionalGroupHeaderCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            StartFunctionalGroupHeaderCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Creates the segment header for an interchange. </summary>
    public void StartInterchangeHeader(string version) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // version is passed to the node's StartInterchange unchanged, with no check in this class.
        obj.StartInterchange(version);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segment header for an interchange. </summary>
    public Task StartInterchangeHeaderAsync(string version) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "StartInterchangeHeaderAsync";
      // version is captured by the lambda, so the value given at call time is the one the node
      // receives.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.StartInterchange(version);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (StartInterchangeHeaderCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            StartInterchangeHeaderCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Initializes a segment. </summary>
    public void StartSegment(string segmentType) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // segmentType is passed as the tag to the node's StartSegmentWithTag, with no check in
        // this class.
        obj.StartSegmentWithTag(segmentType);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Initializes a segment. </summary>
    public Task StartSegmentAsync(string segmentType) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "StartSegmentAsync";
      // Runs StartSegmentWithTag on the task thread with the captured segmentType.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.StartSegmentWithTag(segmentType);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (StartSegmentCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            StartSegmentCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Creates the segment header for a transaction. </summary>
    public void StartTransactionHeader(string code) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // code is passed to the node's StartTransaction unchanged.
        obj.StartTransaction(code);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Creates the segment header for a transaction. </summary>
    public Task StartTransactionHeaderAsync(string code) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "StartTransactionHeaderAsync";
      // Runs StartTransaction on the task thread with the captured code and reports through
      // StartTransactionHeaderCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.StartTransaction(code);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (StartTransactionHeaderCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            StartTransactionHeaderCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Writes a component string. </summary>
    public void WriteComponentString(string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // value is passed to the node's WriteComponent as it is.
        obj.WriteComponent(value);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Writes a component string. </summary>
    public Task WriteComponentStringAsync(string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "WriteComponentStringAsync";
      // Runs WriteComponent on the task thread. Writing many components this way means waiting for
      // each task, because an overlapping call throws.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.WriteComponent(value);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (WriteComponentStringCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            WriteComponentStringCompleted(this, args);
          }
        }
      });
    }

    /// <summary> Writes an element string. </summary>
    public void WriteElementString(string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // value is passed to the node's WriteElement as it is.
        obj.WriteElement(value);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary> Writes an element string. </summary>
    public Task WriteElementStringAsync(string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "WriteElementStringAsync";
      // Runs WriteElement on the task thread and reports through WriteElementStringCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.WriteElement(value);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (WriteElementStringCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            WriteElementStringCompleted(this, args);
          }
        }
      });
    }

    /// <summary>
    /// Use this method to write a transaction.
    /// </summary>
    public void WriteTransaction(string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
      try {
        // The whole string goes to the node's WriteRawSegment in one call, not through the element
        // and component methods.
        obj.WriteRawSegment(value);
      }
      catch(EngineException e) {
        throw new IPWorksEDIHl7writerException(e);
      }
    }

    /// <summary>
    /// Use this method to write a transaction.
    /// </summary>
    public Task WriteTransactionAsync(string value) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass=true;
      }
  
      if (asyncMethodName.Length > 0)
        throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      asyncMethodName = "WriteTransactionAsync";
      // Runs WriteRawSegment on the task thread and reports through WriteTransactionCompleted.
      return Task.Run(() => {
        EngineException ce = null;
        try {
          obj.WriteRawSegment(value);
        }
        catch(EngineException e) {
          ce=e;
        }
        finally {
          asyncMethodName = "";
          if (WriteTransactionCompleted != null) {
            Hl7writerAsyncCompletedEventArgs args = new Hl7writerAsyncCompletedEventArgs();
            if (ce != null) {
              args.ErrorCode = ce.GetCode();
              args.Description = ce.GetDescription();
            }
            WriteTransactionCompleted(this, args);
          }
        }
      });
    }


    private static bool IsAndroid;
    private static System.Reflection.Assembly UIAssembly;
    // this is set by the constructor which takes a context object
    private object uiContext;

    /// <summary>
    /// Handler type for CompileSchemaCompleted. Like the other Completed delegates, it receives
    /// args whose ErrorCode is 0 on success.
    /// </summary>
    public delegate void OnCompileSchemaCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when CreateFunctionalGroupFooter is completed.
    public delegate void OnCreateFunctionalGroupFooterCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when CreateInterchangeFooter is completed.
    public delegate void OnCreateInterchangeFooterCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when CreateTransactionFooter is completed.
    public delegate void OnCreateTransactionFooterCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when DisplaySchemaInfo is completed.
    public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when EndElement is completed.
    public delegate void OnEndElementCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when EndSegment is completed.
    public delegate void OnEndSegmentCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    /// <summary>
    /// Handler type for OnError, which is raised from FireError and from ReportEventError.
    /// </summary>
    public delegate void OnErrorHandler(object sender, Hl7writerErrorEventArgs e);

    // Fired when Flush is completed.
    public delegate void OnFlushCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when LoadSchema is completed.
    public delegate void OnLoadSchemaCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when LoadSchemaStream is completed.
    public delegate void OnLoadSchemaStreamCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    /// <summary>
    /// Handler type for OnOutput, which is raised from FireOutput.
    /// </summary>
    public delegate void OnOutputHandler(object sender, Hl7writerOutputEventArgs e);

    // Fired when RepeatElement is completed.
    public delegate void OnRepeatElementCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when SetOutputStream is completed.
    public delegate void OnSetOutputStreamCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when SkipComponent is completed.
    public delegate void OnSkipComponentCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when SkipElement is completed.
    public delegate void OnSkipElementCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when StartElement is completed.
    public delegate void OnStartElementCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when StartFunctionalGroupHeader is completed.
    public delegate void OnStartFunctionalGroupHeaderCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when StartInterchangeHeader is completed.
    public delegate void OnStartInterchangeHeaderCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when StartSegment is completed.
    public delegate void OnStartSegmentCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when StartTransactionHeader is completed.
    public delegate void OnStartTransactionHeaderCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    /// <summary>
    /// Handler type for OnWarning, which is raised from FireWarning.
    /// </summary>
    public delegate void OnWarningHandler(object sender, Hl7writerWarningEventArgs e);

    // Fired when WriteComponentString is completed.
    public delegate void OnWriteComponentStringCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when WriteElementString is completed.
    public delegate void OnWriteElementStringCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);

    // Fired when WriteTransaction is completed.
    public delegate void OnWriteTransactionCompletedHandler(object sender, Hl7writerAsyncCompletedEventArgs e);
  }

	// An error-related exception for IPWorksEDI components that wraps an EngineException. 
	public class IPWorksEDIHl7writerException : IPWorksEDIException {
	  
	  /// <summary>
	  /// Carries the node's EngineException to the base class. Every synchronous wrapper in
	  /// Hl7writer rethrows node failures through this type.
	  /// </summary>
	  public IPWorksEDIHl7writerException(EngineException ce) : base(ce) { }
	}
  /// <summary>
  /// Built by FireError with the node's charset and by ReportEventError with a null charset.
  /// </summary>
  public class Hl7writerErrorEventArgs : System.EventArgs {
    /// <summary>
    /// Charset the node reported when the error was raised, or null when the args come from
    /// ReportEventError.
    /// </summary>
    public readonly string Charset;

    private int _ErrorCode;
    /// <summary>
    /// Read-only after construction. For failures inside event handlers it is the -1 given to the
    /// wrapping EngineException.
    /// </summary>
    public int ErrorCode {
      get{
        return this._ErrorCode;
      }
    }
    private string _Description;
    public string Description {
      get{
        return this._Description;
      }
    }

    
    /// <summary>
    /// Stores the three values once; nothing in this class changes them afterward.
    /// </summary>
    public Hl7writerErrorEventArgs(string Charset, int errorCode, string description) {
      this.Charset = Charset;
      this._ErrorCode = errorCode;
      this._Description = description;
    }
  }
  /// <summary>
  /// Built by FireOutput for each batch of bytes the node hands over.
  /// </summary>
  public class Hl7writerOutputEventArgs : System.EventArgs {
    public readonly string Charset;

    /// <summary>
    /// Holds the same array reference the node passed to FireOutput.
    /// </summary>
    private byte[] _OutputDataB;
    /// <summary>
    ///  A segment is complete and ready to be read.
    ///</summary>
    public byte[] OutputDataB {
      get{
        return this._OutputDataB;
      }
    }
    /// <summary>
    ///  A segment is complete and ready to be read.
    ///</summary>
    public string OutputData {
      // Decodes again on every read using Charset, so repeated reads build new strings from the
      // same bytes.
      get{
        return TextConverter.BytesToString(_OutputDataB, Charset);
      }
    }
    
    /// <summary>
    /// The array is stored by reference, and OutputDataB hands out that same array.
    /// </summary>
    public Hl7writerOutputEventArgs(string Charset, byte[] outputData) {
      this.Charset = Charset;
      this._OutputDataB = outputData;
    }
  }
  /// <summary>
  /// Built by FireWarning. Each value is copied from the node's arguments without conversion.
  /// </summary>
  public class Hl7writerWarningEventArgs : System.EventArgs {
    public readonly string Charset;

    private int _WarnCode;
    public int WarnCode {
      get{
        return this._WarnCode;
      }
    }
    private string _Message;
    public string Message {
      get{
        return this._Message;
      }
    }
    /// <summary>
    /// Taken as given from the node's segmentNumber argument.
    /// </summary>
    private int _SegmentNumber;
    public int SegmentNumber {
      get{
        return this._SegmentNumber;
      }
    }
    private string _SegmentTag;
    public string SegmentTag {
      get{
        return this._SegmentTag;
      }
    }
    private string _SegmentErrorCode;
    public string SegmentErrorCode {
      get{
        return this._SegmentErrorCode;
      }
    }
    private string _ElementErrorCode;
    public string ElementErrorCode {
      get{
        return this._ElementErrorCode;
      }
    }
    /// <summary>
    /// Taken as given from the node's elementPosition argument.
    /// </summary>
    private int _ElementPosition;
    public int ElementPosition {
      get{
        return this._ElementPosition;
      }
    }
    
    /// <summary>
    /// Assigns all seven warning values plus the charset. There are no setters, so handlers only
    /// read them.
    /// </summary>
    public Hl7writerWarningEventArgs(string Charset, int warnCode, string message, int segmentNumber, string segmentTag, string segmentErrorCode, string elementErrorCode, int elementPosition) {
      this.Charset = Charset;
      this._WarnCode = warnCode;
      this._Message = message;
      this._SegmentNumber = segmentNumber;
      this._SegmentTag = segmentTag;
      this._SegmentErrorCode = segmentErrorCode;
      this._ElementErrorCode = elementErrorCode;
      this._ElementPosition = elementPosition;
    }
  }

  /// <summary>Carries the result of an asynchronous operation.</summary>
  public class Hl7writerAsyncCompletedEventArgs : System.EventArgs {
    private int _ErrorCode;
    private string _Description;
    /// <summary>
    /// A number indicating the error condition of the component.  A zero value indicates no error.
    /// </summary>
    public int ErrorCode {
      get { return _ErrorCode; }
      set { _ErrorCode = value; }
    }
    /// <summary>
    /// A human readable description corresponding to the result of the operation.
    /// </summary>
    public string Description {
      get { return _Description; }
      set { _Description = value; }
    }
    /// <summary>
    /// Used by every Async method in Hl7writer. ErrorCode starts at 0 and Description at null until
    /// a caught EngineException fills them in.
    /// </summary>
    public Hl7writerAsyncCompletedEventArgs() {
    }
    /// <summary>
    /// Sets both values through the public properties in one step.
    /// </summary>
    public Hl7writerAsyncCompletedEventArgs(int errorCode, string description) {
      ErrorCode = errorCode;
      Description = description;
    }
  }
}
