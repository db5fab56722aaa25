/*
 * Wraps an engine object, held in obj, as a designer-usable component that checks EDIFACT input.
 * Properties and methods forward to obj and turn its EngineException into
 * IPWorksEDIEdifactvalidatorException. The public Fire methods raise the parse and validation
 * events to subscribed handlers. They keep handler exceptions away from the caller by wrapping
 * them, reporting them through OnError and storing them on obj. Each method in the Methods region
 * runs the license check once per instance, tracked by rtk_pass, before touching obj. Each Async
 * variant runs the same obj call on the thread pool, allows one such call at a time through
 * asyncMethodName, and reports failure through a matching Completed event instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;

using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI{
    /// <summary>
    /// Component facade over obj; it keeps license state, event wiring and the single async-call
    /// slot, while all parsing state lives in obj.
    /// </summary>
    public class Edifactvalidator : System.ComponentModel.Component, IEdiComponent5, IEdiEvents {
        /// <summary>
        /// Engine object created in the constructor. Every property and method reads or writes
        /// through it, the Fire methods take its charset and report handler errors to it, and
        /// Dispose releases it.
        /// </summary>
        private DecimalFieldNode obj;
        /// <summary>
        /// Lock object created once in the constructor and handed to obj; this class never locks on
        /// it itself.
        /// </summary>
        private object syncObj;
        /// <summary>
        /// Runtime license key. Null or empty means none was given, in which case the
        /// RuntimeLicense getter asks LicenseManager for one and caches the answer here.
        /// </summary>
        private string rtk;
        /// <summary>
        /// Becomes true once a license check has run, whether CheckLicense succeeded or a
        /// LicenseException was caught. After that, methods skip DoLicenseCheck for the rest of the
        /// instance's life.
        /// </summary>
        private bool rtk_pass;
        private object uiContext;
        private static bool IsAndroid;
        private static System.Reflection.Assembly UIAssembly;
        /// <summary>
        /// Chains with an empty key, so the main constructor skips the license check and leaves
        /// rtk_pass false; the check then runs on the first method call instead.
        /// </summary>
        public Edifactvalidator() : this("") {
        }
        /// <summary>
        /// Also chains with an empty key; the context is stored only after obj has been built.
        /// </summary>
        public Edifactvalidator(object context) : this("") {
            
            this.uiContext = context;
        }
        
        /// <summary>
        /// Name of the Async call now running, or empty when none is. Each Async method refuses to
        /// start while it is non-empty and clears it in its finally block, so one component runs at
        /// most one Async call at a time.
        /// </summary>
        private string asyncMethodName = "";
        /// <summary>
        /// Builds obj with this component and the shared lock. It then sets obj's extra data to an
        /// empty string and its position to 0, which are the values InputData and SchemaFormat read
        /// back on a fresh instance.
        /// </summary>
        public Edifactvalidator(string rtk) {
            try {
                this.syncObj = new object();
                this.obj = new DecimalFieldNode(this, this.syncObj);
                this.obj.SetExtraData("");
                this.obj.SetPosition(0);
            }
            catch (EngineException _ex1) {
            }
            // Only a non-empty key is stored and checked right away. Setting rtk_pass here means
            // no later method repeats the check; a null or empty key defers it to the first method
            // call.
            if(rtk != null && rtk.Length > 0) {
                this.rtk = rtk;
                this.DoLicenseCheck();
                rtk_pass = true;
            }
        }
        
        /// <summary>
        /// Releases the engine object. Dispose calls it before the base class, so obj is gone
        /// before the Component itself is disposed.
        /// </summary>
        private void MyDispose(){
            this.obj.Dispose();
        }
        
        /// <summary>
        /// The finally makes sure Component disposal still runs when obj.Dispose throws, and that
        /// exception still reaches the caller afterwards.
        /// </summary>
        protected override void Dispose(bool disposing) {
                try {
                        MyDispose();
                } finally {
                        base.Dispose(disposing);
                }
        }
        
        /// <summary>
        /// Passes 51, this type and rtk to LicenseManager.CheckLicense. A LicenseException is not
        /// rethrown: its message and a product caption go to ShowTrialDialog and rtk_pass is set,
        /// so the calling method goes on to use obj.
        /// </summary>
        private void DoLicenseCheck() {
            try {
                LicenseManager.CheckLicense(51,typeof(nsoftware.IPWorksEDI.Edifactvalidator), this.rtk);
            }
            catch (LicenseException _ex) {
                string caption = "IPWorks EDI 2020 (Edifactvalidator)";
                string text = _ex.Message;
                ShowTrialDialog(text, caption);
                rtk_pass = true;	
            }
        }	
        
        private void ShowTrialDialog(string error, string title) {
        }
        
        [System.ComponentModel.DefaultValue("")]
        [System.ComponentModel.Category("EDIFACTValidator")]
        [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense {
            // Returns the stored key when there is one. Otherwise it asks
            // LicenseManager.GetRuntimeLicense and keeps the result in rtk, so later reads reuse
            // it. Any exception from that call is swallowed, and a null answer yields an empty
            // string rather than null.
            get {
                if (this.rtk != null && this.rtk.Length > 0) {
                    return this.rtk;
                }
                try {
                    // len is required by the by-reference parameter of GetRuntimeLicense; its
                    // returned value is not used here.
                    int len = 0;
                    this.rtk = LicenseManager.GetRuntimeLicense(51,typeof(nsoftware.IPWorksEDI.Edifactvalidator),ref len);
                }
                catch (System.Exception ex) {
                }
                if (rtk != null) {
                    return this.rtk;
                }
                return "";
            }
            // A null or empty value is ignored and keeps the current key. The value "-" first
            // passes the length test and is stored, then the second test turns rtk into null, so
            // the next read asks LicenseManager again.
            set {
                if (value != null && value.Length > 0) {
                    this.rtk = value; 
                }
                if (value == "-") {
                    this.rtk = null;
                }
            }
        }

        [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
        [System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.vendor.example")]
        public string About {
            // Always returns the fixed product and build text; assignments are accepted and
            // discarded so designers can serialize the property.
            get { return "IPWorks EDI 2020 [Build 8162]"; }
            set {}
        }

        #region Events

        [System.ComponentModel.Description("Fires whenever a control segment is read that marks the end of an interchange.")]
        public event OnEndFunctionalGroupHandler OnEndFunctionalGroup;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireEndFunctionalGroup(string tag, string controlNumber, int count, string fullSegment) {
            if (OnEndFunctionalGroup != null) {
                // A new args object is built for each raise, so a handler can keep a reference
                // without later raises overwriting it.
                EdifactvalidatorEndFunctionalGroupEventArgs e = new EdifactvalidatorEndFunctionalGroupEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._ControlNumber = controlNumber;
                e._Count = count;
                e._FullSegment = fullSegment;
                try {
                    OnEndFunctionalGroup(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the EndFunctionalGroup event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a control segment is read that marks the end of an interchange.")]
        public event OnEndInterchangeHandler OnEndInterchange;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireEndInterchange(string tag, string controlNumber, string fullSegment) {
            if (OnEndInterchange != null) {
                EdifactvalidatorEndInterchangeEventArgs e = new EdifactvalidatorEndInterchangeEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._ControlNumber = controlNumber;
                e._FullSegment = fullSegment;
                try {
                    OnEndInterchange(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the EndInterchange event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires when the end of a loop is detected in a transaction set.")]
        public event OnEndLoopHandler OnEndLoop;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireEndLoop() {
            if (OnEndLoop != null) {
                EdifactvalidatorEndLoopEventArgs e = new EdifactvalidatorEndLoopEventArgs();
                e.Charset = obj.GetCharset();
                try {
                    OnEndLoop(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the EndLoop event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a control segment is read that marks the end of a transaction.")]
        public event OnEndTransactionHandler OnEndTransaction;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireEndTransaction(string tag, string controlNumber, int count, string fullSegment) {
            if (OnEndTransaction != null) {
                EdifactvalidatorEndTransactionEventArgs e = new EdifactvalidatorEndTransactionEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._ControlNumber = controlNumber;
                e._Count = count;
                e._FullSegment = fullSegment;
                try {
                    OnEndTransaction(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the EndTransaction event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Information about errors during data delivery.")]
        public event OnErrorHandler OnError;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireError(int errorCode, string description) {
            if (OnError != null) {
                EdifactvalidatorErrorEventArgs e = new EdifactvalidatorErrorEventArgs();
                e.Charset = obj.GetCharset();
                e._ErrorCode = errorCode;
                e._Description = description;
                try {
                    OnError(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a new transaction set is encountered and no schema is found for it.")]
        public event OnResolveSchemaHandler OnResolveSchema;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireResolveSchema(string transactionCode, string standardVersion) {
            if (OnResolveSchema != null) {
                EdifactvalidatorResolveSchemaEventArgs e = new EdifactvalidatorResolveSchemaEventArgs();
                e.Charset = obj.GetCharset();
                e._TransactionCode = transactionCode;
                e._StandardVersion = standardVersion;
                try {
                    OnResolveSchema(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the ResolveSchema event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a data segment in a transaction set is read.")]
        public event OnSegmentHandler OnSegment;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireSegment(string tag, string name, string loopName, string fullSegment) {
            if (OnSegment != null) {
                EdifactvalidatorSegmentEventArgs e = new EdifactvalidatorSegmentEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._Name = name;
                e._LoopName = loopName;
                e._FullSegment = fullSegment;
                try {
                    OnSegment(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the Segment event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a control segment is read that marks the start of a functional group.")]
        public event OnStartFunctionalGroupHandler OnStartFunctionalGroup;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireStartFunctionalGroup(string tag, string controlNumber, string fullSegment) {
            if (OnStartFunctionalGroup != null) {
                EdifactvalidatorStartFunctionalGroupEventArgs e = new EdifactvalidatorStartFunctionalGroupEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._ControlNumber = controlNumber;
                e._FullSegment = fullSegment;
                try {
                    OnStartFunctionalGroup(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the StartFunctionalGroup event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a control segment is read that marks the start of an interchange.")]
        public event OnStartInterchangeHandler OnStartInterchange;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireStartInterchange(string tag, string controlNumber, string fullSegment) {
            if (OnStartInterchange != null) {
                EdifactvalidatorStartInterchangeEventArgs e = new EdifactvalidatorStartInterchangeEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._ControlNumber = controlNumber;
                e._FullSegment = fullSegment;
                try {
                    OnStartInterchange(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the StartInterchange event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires when the starting of a loop is detected in a transaction set.")]
        public event OnStartLoopHandler OnStartLoop;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireStartLoop(string name) {
            if (OnStartLoop != null) {
                EdifactvalidatorStartLoopEventArgs e = new EdifactvalidatorStartLoopEventArgs();
                e.Charset = obj.GetCharset();
                e._Name = name;
                try {
                    OnStartLoop(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the StartLoop event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a control segment is read that marks the start of a transaction.")]
        public event OnStartTransactionHandler OnStartTransaction;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireStartTransaction(string tag, string controlNumber, string code, string fullSegment) {
            if (OnStartTransaction != null) {
                EdifactvalidatorStartTransactionEventArgs e = new EdifactvalidatorStartTransactionEventArgs();
                e.Charset = obj.GetCharset();
                e._Tag = tag;
                e._ControlNumber = controlNumber;
                e._Code = code;
                e._FullSegment = fullSegment;
                try {
                    OnStartTransaction(this, e);
                }
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the StartTransaction event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        [System.ComponentModel.Description("Fires whenever a validation error is encountered.")]
        public event OnValidationErrorHandler OnValidationError;
        
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void FireValidationError(int errorCode, string message, int segmentNumber, string segmentTag, string technicalErrorCode, string segmentErrorCode, string elementErrorCode, int elementPosition, int line, int column) {
            if (OnValidationError != null) {
                EdifactvalidatorValidationErrorEventArgs e = new EdifactvalidatorValidationErrorEventArgs();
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
                catch (System.Exception _ex) {
                    EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the ValidationError event handler: " + _ex.Message);
                    ReportEventError(_ce);
                    obj.SetEventError(_ce);
                }
            }        
        }

        /// <summary>
        /// Raises OnError synchronously with the wrapped exception's code and description. Charset
        /// is not set on these args, unlike in the Fire methods, and an exception from the OnError
        /// handler is not caught here, so it leaves the calling Fire method's catch block.
        /// </summary>
        private void ReportEventError(EngineException ce) {
            if (OnError != null) {
                EdifactvalidatorErrorEventArgs e = new EdifactvalidatorErrorEventArgs();
                e._ErrorCode = ce.GetCode();
                e._Description = ce.GetDescription();
                OnError(this, e);
            }
        }

        /// <summary>
        /// The Completed events are raised on the thread-pool thread that ran the matching Async
        /// method, after asyncMethodName is cleared. Their args carry the engine's error code and
        /// description when the call failed and keep their defaults on success.
        /// </summary>
        public event OnCompileSchemaCompletedHandler CompileSchemaCompleted;
        public event OnDisplaySchemaInfoCompletedHandler DisplaySchemaInfoCompleted;
        public event OnDisplayXMLInfoCompletedHandler DisplayXMLInfoCompleted;
        public event OnFlushCompletedHandler FlushCompleted;
        public event OnLoadSchemaCompletedHandler LoadSchemaCompleted;
        public event OnLoadSchemaStreamCompletedHandler LoadSchemaStreamCompleted;
        public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
        public event OnValidateCompletedHandler ValidateCompleted;
        #endregion


        #region Properties

        [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public object SyncRoot {
            // Both accessors go straight to obj with no license check and no exception
            // translation.
            get { return this.obj.GetSyncRoot(); }
            set { this.obj.SetSyncRoot(value); }
        }

        [System.ComponentModel.Category("EDIFACTValidator")]
        [System.ComponentModel.Description("The version of the EDI specification.")]
        [System.ComponentModel.DefaultValue("")]
        public string EDIStandardVersion {
            // Read-only; a failure in obj.GetStrategyName surfaces as
            // IPWorksEDIEdifactvalidatorException.
            get {
                try {
                    return this.obj.GetStrategyName();
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
        }
        
        [System.ComponentModel.Category("EDIFACTValidator")]
        [System.ComponentModel.Description("The data to parse.")]
        [System.ComponentModel.DefaultValue("")]
        public string InputData {
            // Stored in obj as extra data; the constructor sets it to an empty string, so a fresh
            // instance reads back "" rather than null.
            get {
                try {
                    return this.obj.GetExtraData();
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
            set {
                try {
                    this.obj.SetExtraData(value);
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
        }
        
        [System.ComponentModel.Category("EDIFACTValidator")]
        [System.ComponentModel.Description("The file to parse.")]
        [System.ComponentModel.DefaultValue("")]
        public string InputFile {
            // Held by obj as the input file path; like the other properties it skips the license
            // check.
            get {
                try {
                    return this.obj.GetInputFilePath();
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
            set {
                try {
                    this.obj.SetInputFilePath(value);
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
        }
        
        [System.ComponentModel.Category("EDIFACTValidator")]
        [System.ComponentModel.Description("The format of the schema file.")]
        [System.ComponentModel.DefaultValue(EdifactvalidatorSchemaFormats.schemaAutomatic)]
        public EdifactvalidatorSchemaFormats SchemaFormat {
            // The getter casts whatever int obj returns without a range check, so a value with no
            // matching member comes back as an unnamed enum value. The setter stores the enum's
            // underlying int.
            get {
                try {
                    return (EdifactvalidatorSchemaFormats) this.obj.GetPosition();
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
            set {
                try {
                    this.obj.SetPosition((int) value);
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
        }
        
        [System.ComponentModel.Category("EDIFACTValidator")]
        [System.ComponentModel.Description("Collection of validation errors for the current document.")]
        public ValidationErrorDetailList ValidationErrors {
            // Each read wraps obj.GetErrors() in a new ValidationErrorDetailList. Keep one
            // reference while iterating rather than reading the property again for every step.
            get {
                try {
                    return new ValidationErrorDetailList(this.obj.GetErrors(), true);
                }
                catch (EngineException _ex) {
                    throw new IPWorksEDIEdifactvalidatorException(_ex);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the license check once, then hands both schema paths to obj.BuildLoopReference;
        /// engine failures surface as IPWorksEDIEdifactvalidatorException.
        /// </summary>
        public void CompileSchema(string xsdSchema, string binSchema) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.BuildLoopReference(xsdSchema, binSchema);
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        /// <summary>
        /// The license check and the busy test run on the caller's thread, so a second Async call
        /// made before this one finishes throws InvalidOperationException at once rather than
        /// returning a faulted task.
        /// </summary>
        public System.Threading.Tasks.Task CompileSchemaAsync(string xsdSchema, string binSchema) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "CompileSchemaAsync";
            // An EngineException is caught and handed to CompileSchemaCompleted, so the returned
            // task still completes normally. Any other exception faults the task, after the
            // finally has cleared asyncMethodName.
            var task = Task.Run(() => {
                EngineException _exception = null;
                try {
                    this.obj.BuildLoopReference(xsdSchema, binSchema);
                }
                catch (EngineException _ex1) {
                    _exception = _ex1;
                }
                finally
                {
                    this.asyncMethodName = "";
                    if (this.CompileSchemaCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.CompileSchemaCompleted(this, e);
                    }
                }
            });
            return task;
        }
        /// <summary>
        /// Answers four keys locally and passes every other string to obj.Config. For example,
        /// "MajorVersion" returns "20" without touching obj, while any unknown key first triggers
        /// the license check.
        /// </summary>
        public string Config(string configurationString) {
            // These four keys need neither the license check nor obj, so they work even before a
            // license key has been set.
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
                return LicenseManager.GetLicenseInfo(51,typeof(Edifactvalidator), rtk, "");
            }
            // The check sits after the local keys, so only strings forwarded to obj cause it.
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                return this.obj.Config(configurationString);
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        /// <summary>
        /// Returns obj.GetPrintedSchemas as text after the license check; no event is raised by the
        /// synchronous form.
        /// </summary>
        public string DisplaySchemaInfo() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                return this.obj.GetPrintedSchemas();
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task<string> DisplaySchemaInfoAsync() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "DisplaySchemaInfoAsync";
            // result stays null when obj throws an EngineException. Awaiting the task then yields
            // null rather than an exception, and the error shows up only in
            // DisplaySchemaInfoCompleted's args.
            var task = Task.Run<string>(() => {
                EngineException _exception = null;
                string result = null;
                try {
                    result = this.obj.GetPrintedSchemas();
                } catch (EngineException _ex1) {
                    _exception = _ex1;
                } finally
                {
                    this.asyncMethodName = "";
                    if (this.DisplaySchemaInfoCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.DisplaySchemaInfoCompleted(this, e);
                    }
                }
                return result;
            });
            return task;
        }
        /// <summary>
        /// Returns obj.GetDocumentXml after the license check; engine errors become
        /// IPWorksEDIEdifactvalidatorException.
        /// </summary>
        public string DisplayXMLInfo() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                return this.obj.GetDocumentXml();
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task<string> DisplayXMLInfoAsync() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "DisplayXMLInfoAsync";
            // As with DisplaySchemaInfoAsync, an engine failure makes the task return null, and
            // the code and description go only to DisplayXMLInfoCompleted.
            var task = Task.Run<string>(() => {
                EngineException _exception = null;
                string result = null;
                try {
                    result = this.obj.GetDocumentXml();
                } catch (EngineException _ex1) {
                    _exception = _ex1;
                } finally
                {
                    this.asyncMethodName = "";
                    if (this.DisplayXMLInfoCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.DisplayXMLInfoCompleted(this, e);
                    }
                }
                return result;
            });
            return task;
        }
        /// <summary>
        /// Delegates to obj.CheckDocumentComplete, so any error it raises is thrown here as
        /// IPWorksEDIEdifactvalidatorException.
        /// </summary>
        public void Flush() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.CheckDocumentComplete();
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task FlushAsync() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "FlushAsync";
            // The finally clears asyncMethodName before raising FlushCompleted, so a handler may
            // start another Async call from inside the event.
            var task = Task.Run(() => {
                EngineException _exception = null;
                try {
                    this.obj.CheckDocumentComplete();
                }
                catch (EngineException _ex1) {
                    _exception = _ex1;
                }
                finally
                {
                    this.asyncMethodName = "";
                    if (this.FlushCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.FlushCompleted(this, e);
                    }
                }
            });
            return task;
        }
        /// <summary>
        /// Passes the file name to obj.ApplyOptions; the name is not checked here, so a null or
        /// missing file is left for obj to reject.
        /// </summary>
        public void LoadSchema(string fileName) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.ApplyOptions(fileName);
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task LoadSchemaAsync(string fileName) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "LoadSchemaAsync";
            // Same pattern as the other Async methods: engine errors go to LoadSchemaCompleted,
            // and the busy flag is released whether or not the load worked.
            var task = Task.Run(() => {
                EngineException _exception = null;
                try {
                    this.obj.ApplyOptions(fileName);
                }
                catch (EngineException _ex1) {
                    _exception = _ex1;
                }
                finally
                {
                    this.asyncMethodName = "";
                    if (this.LoadSchemaCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.LoadSchemaCompleted(this, e);
                    }
                }
            });
            return task;
        }
        /// <summary>
        /// The caller's stream is wrapped by StreamHelper before it reaches obj, which only takes
        /// the wrapped form.
        /// </summary>
        public void LoadSchemaStream(Stream schemaStream) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task LoadSchemaStreamAsync(Stream schemaStream) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "LoadSchemaStreamAsync";
            // The stream is captured and wrapped on the pool thread after this method returns, so
            // the caller must keep it open until the task completes.
            var task = Task.Run(() => {
                EngineException _exception = null;
                try {
                    this.obj.ApplyOptionsFromStream(StreamHelper.Wrap(schemaStream));
                }
                catch (EngineException _ex1) {
                    _exception = _ex1;
                }
                finally
                {
                    this.asyncMethodName = "";
                    if (this.LoadSchemaStreamCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.LoadSchemaStreamCompleted(this, e);
                    }
                }
            });
            return task;
        }
        /// <summary>
        /// Delegates to obj.Reset after the license check. There is no Async form, so it does not
        /// consult asyncMethodName and can be called while an Async call is still running.
        /// </summary>
        public void Reset() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.Reset();
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        /// <summary>
        /// Wraps the caller's stream with StreamHelper and gives it to obj.SetInputSource as the
        /// input to read.
        /// </summary>
        public void SetInputStream(Stream inputStream) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.SetInputSource(StreamHelper.Wrap(inputStream));
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task SetInputStreamAsync(Stream inputStream) {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "SetInputStreamAsync";
            // The stream is wrapped and handed to obj on the pool thread, so it must stay open and
            // unused by the caller until the task finishes.
            var task = Task.Run(() => {
                EngineException _exception = null;
                try {
                    this.obj.SetInputSource(StreamHelper.Wrap(inputStream));
                }
                catch (EngineException _ex1) {
                    _exception = _ex1;
                }
                finally
                {
                    this.asyncMethodName = "";
                    if (this.SetInputStreamCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.SetInputStreamCompleted(this, e);
                    }
                }
            });
            return task;
        }
        /// <summary>
        /// Delegates to obj.ClearErrors after the license check; an engine failure is rethrown as
        /// IPWorksEDIEdifactvalidatorException.
        /// </summary>
        public void Validate() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            try {
                this.obj.ClearErrors();
            }
            catch (EngineException _ex) {
                throw new IPWorksEDIEdifactvalidatorException(_ex);
            }
        }
        public System.Threading.Tasks.Task ValidateAsync() {
            if(!rtk_pass) {
                DoLicenseCheck();
                rtk_pass = true;
            }
            if (asyncMethodName.Length > 0) {
                throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "ValidateAsync";
            // Runs obj.ClearErrors on the pool thread. An EngineException is reported only through
            // ValidateCompleted, so callers that just await the task never see it.
            var task = Task.Run(() => {
                EngineException _exception = null;
                try {
                    this.obj.ClearErrors();
                }
                catch (EngineException _ex1) {
                    _exception = _ex1;
                }
                finally
                {
                    this.asyncMethodName = "";
                    if (this.ValidateCompleted != null) {
                        EdifactvalidatorAsyncCompletedEventArgs e = new EdifactvalidatorAsyncCompletedEventArgs();
                        if (_exception != null) {
                            e._ErrorCode = _exception.GetCode();
                            e._Description = _exception.GetDescription();
                        }
                        this.ValidateCompleted(this, e);
                    }
                }
            });
            return task;
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Every Async completion event shares EdifactvalidatorAsyncCompletedEventArgs, while each
        /// parse or validation event has its own args type carrying that event's fields.
        /// </summary>
        public delegate void OnCompileSchemaCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnDisplaySchemaInfoCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnDisplayXMLInfoCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnEndFunctionalGroupHandler(object sender, EdifactvalidatorEndFunctionalGroupEventArgs e);
        public delegate void OnEndInterchangeHandler(object sender, EdifactvalidatorEndInterchangeEventArgs e);
        public delegate void OnEndLoopHandler(object sender, EdifactvalidatorEndLoopEventArgs e);
        public delegate void OnEndTransactionHandler(object sender, EdifactvalidatorEndTransactionEventArgs e);
        public delegate void OnErrorHandler(object sender, EdifactvalidatorErrorEventArgs e);
        public delegate void OnFlushCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnLoadSchemaCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnLoadSchemaStreamCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnResolveSchemaHandler(object sender, EdifactvalidatorResolveSchemaEventArgs e);
        public delegate void OnSegmentHandler(object sender, EdifactvalidatorSegmentEventArgs e);
        public delegate void OnSetInputStreamCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnStartFunctionalGroupHandler(object sender, EdifactvalidatorStartFunctionalGroupEventArgs e);
        public delegate void OnStartInterchangeHandler(object sender, EdifactvalidatorStartInterchangeEventArgs e);
        public delegate void OnStartLoopHandler(object sender, EdifactvalidatorStartLoopEventArgs e);
        public delegate void OnStartTransactionHandler(object sender, EdifactvalidatorStartTransactionEventArgs e);
        public delegate void OnValidateCompletedHandler(object sender, EdifactvalidatorAsyncCompletedEventArgs e);
        public delegate void OnValidationErrorHandler(object sender, EdifactvalidatorValidationErrorEventArgs e);
        #endregion

    }
}
