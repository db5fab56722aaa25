using System;
using System.ComponentModel;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	///   The arguments passed to the Error event.
	/// </summary>
	public class GisbreceiverErrorEventArgs : EventArgs {
		internal int _ErrorCode;
		/// <summary>
		///   The error code.
		/// </summary>
		public int ErrorCode { get {
			return _ErrorCode;
		}  }
		internal string _Description;
		/// <summary>
		///   A description of the error.
		/// </summary>
		public string Description { get {
			return _Description;
		}  }

internal string Charset;
		
		public GisbreceiverErrorEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the Log event.
	/// </summary>
	public class GisbreceiverLogEventArgs : EventArgs {
		internal string _LogType;
		/// <summary>
		///   The type of event.
		/// </summary>
		public string LogType { get {
			return _LogType;
		}  }
		internal byte[] _LogMessageB;
		/// <summary>
		///   A log message entry.
		/// </summary>
		public byte[] LogMessageB { get {
			return _LogMessageB;
		}  }
		/// <summary>
		///   A log message entry.
		/// </summary>
		public string LogMessage { get {
			return TextConverter.BytesToString(LogMessageB, Charset);
		}  }

internal string Charset;
		
		public GisbreceiverLogEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the Async completion events.
	/// </summary>
	public class GisbreceiverAsyncCompletedEventArgs : EventArgs {
		internal int _ErrorCode;
		/// <summary>
		/// The error code (if any)
		/// </summary>
		public int ErrorCode { get {
			return _ErrorCode;
		}  }
		
		internal string _Description;
		/// <summary>
		/// The description of the error (if any)
		/// </summary>
		public string Description { get {
			return _Description;
		}  }
		
		public GisbreceiverAsyncCompletedEventArgs() { }
	}

	/// <summary>
	///   Use this component to process incoming GISB/NAESB messages over HTTP(S) from a remote system.
	/// </summary>
	public class Gisbreceiver : Component, ILogEvents {
		private EdiMessageReceiver obj;
		private object syncObj;
		private string rtk;
		private bool rtk_pass;
		private object uiContext;
		
		#region Constructors
		/// <summary>
		/// Delegates with an empty runtime license, so the inner receiver is created but no license
		/// check runs here; the check is deferred to the first method call, which tests rtk_pass.
		/// </summary>
		public Gisbreceiver() : this("") {
		}

		/// <summary>
		/// Chains to the empty-license constructor first, so obj already exists when the context is
		/// handed to it below.
		/// </summary>
		public Gisbreceiver(object context) : this("") {
			uiContext = context;
			// A null context leaves obj without an HTTP context; reading and sending then rely on
			// whatever obj does without one.
			if(uiContext != null)
				obj.SetHttpContext(uiContext);
		}
		
		/// <summary>
		/// Holds the name of the async call in flight, or an empty string when none is running;
		/// every Async method checks it before it starts.
		/// </summary>
		string asyncMethodName = "";

/// <summary>
/// When a non-empty license string is passed, the check runs at once and rtk_pass is set, so later
/// method calls skip the check.
/// </summary>
public Gisbreceiver(System.String rtk) {
			try
			{
				// The same lock object is given to EdiMessageReceiver, so this component and the
				// receiver share one lock unless SyncRoot replaces it.
				this.syncObj = new System.Object();
				this.obj = new EdiMessageReceiver(this, syncObj);
				// Seeds the receiver with the defaults the property attributes advertise: empty
				// strings and a request status of "ok".
				obj.SetLogBuffer("");
				obj.SetReceiptSecurity("");
				obj.SetRequestText("");
				obj.SetRequestStatus("ok");
				obj.SetServerId("");
				obj.SetTransactionId("");
			}
			catch(EngineException)
			{
 			}

			// A null or empty license leaves rtk_pass false, so the first method call runs the
			// license check instead.
			if(rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

	private void MyDispose() {
			obj.Dispose();
		}


		/// <summary>
		/// MyDispose runs inside try so base.Dispose still runs when disposing the receiver throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				this.MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		#endregion
        /// <summary>
        /// A LicenseException does not propagate: it is routed to ShowTrialDialog and rtk_pass is
        /// set to true anyway, so later calls skip the check.
        /// </summary>
        private void DoLicenseCheck() {
            try {
                LicenseManager.CheckLicense(98, typeof(Gisbreceiver), this.rtk);
            }
            catch (LicenseException le) {
                string title = "IPWorks EDI 2020 (Gisbreceiver)";
                string error = le.Message;
                ShowTrialDialog(error, title);
                rtk_pass = true;
            }
        }



/// <summary>
/// The runtime license, if assigned
/// </summary>
        [DefaultValue(""), Category("GISBReceiver"), Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense {
            get {
                // A license that is already stored is returned as is; only an empty or null one
                // leads to a lookup.
                if (this.rtk != null && this.rtk.Length > 0) return this.rtk;
                 try {
                        int len = 0;
                        // Any failure of the lookup is swallowed and the getter falls back to an
                        // empty string, so reading this property never throws.
                        this.rtk = LicenseManager.GetRuntimeLicense(98, typeof(Gisbreceiver), ref len);
                } catch (Exception) {  }
                if (this.rtk != null) return this.rtk;
                
                return "";
            }

            set {
                // Null or empty values are ignored and keep the current license.
                if (value != null && value.Length > 0) {
                    this.rtk = value;
                }

                // The single character "-" is stored first like any other value, then cleared to
                // null here, so the next get repeats the lookup.
                if (value == "-") {
                    this.rtk = null;
                }
            }
        }


        private void ShowTrialDialog(string error, string title) {

          }



		#region Properties
		#region Miscellaneous

		/// <summary>
		///   Information about the component.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page."), DefaultValue("IPWorks EDI 2020 - www.vendor.example")]  
		public string About {
			// Fixed text; the setter discards whatever is assigned, so designers can serialize the
			// property without changing it.
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set {  }
		}
		#endregion

		#region Events
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
        public event Gisbreceiver.OnErrorHandler OnError;

	    
		/// <summary>
		/// Called by the receiver to raise OnError; with no subscriber it returns before building
		/// any arguments.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, String description) {
			if(OnError == null) return;
			GisbreceiverErrorEventArgs e = new GisbreceiverErrorEventArgs{
				Charset = obj.GetRuntimeCharset(),
				_ErrorCode = errorCode,
				_Description = description,
			};
			
			// An exception from a handler is wrapped with code -1 and passed to
			// obj.ThrowAsyncException rather than thrown through this call.
			try {
				OnError(this, e);
			} catch (Exception ex) {
				EngineException ae = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
				obj.ThrowAsyncException(ae);
			
			}
			
		}
		
		/// <summary>
		///   Fired with log information while processing a message.
		/// </summary>
		[Description("Fired with log information while processing a message.")]
        public event Gisbreceiver.OnLogHandler OnLog;

	    
		/// <summary>
		/// Called by the receiver to raise OnLog; with no subscriber the message bytes are never
		/// decoded.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(String logType, byte[] logMessage) {
			if(OnLog == null) return;
			GisbreceiverLogEventArgs e = new GisbreceiverLogEventArgs{
				Charset = obj.GetRuntimeCharset(),
				_LogType = logType,
				_LogMessageB = logMessage,
			};
			
			// A failing log handler is first reported through OnError, then passed to the receiver
			// as an async exception.
			try {
				OnLog(this, e);
			} catch (Exception ex) {
				EngineException ae = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
				ReportEventError(ae);
				obj.ThrowAsyncException(ae);
			
			}
			
		}
		/// <summary>
		/// Unlike FireError, this sets no Charset and has no try around the handler, so an
		/// exception from an OnError handler propagates to the caller.
		/// </summary>
		private void ReportEventError(EngineException ce)
		{
			if (OnError == null)
				return;
			GisbreceiverErrorEventArgs e = new GisbreceiverErrorEventArgs {
				_ErrorCode = ce.GetErrorCode(),
				_Description = ce.GetErrorMessage(),
			};
			OnError(this, e);
		}
		

        /// <summary>
        /// Fires when the <see cref="CreateResponseAsync">CreateResponseAsync()</see> method completes
        /// </summary>
        public event OnCreateResponseCompletedHandler CreateResponseCompleted;
        
        /// <summary>
        /// Fires when the <see cref="ParseFormDataAsync">ParseFormDataAsync()</see> method completes
        /// </summary>
        public event OnParseFormDataCompletedHandler ParseFormDataCompleted;
        
        /// <summary>
        /// Fires when the <see cref="ParseRequestAsync">ParseRequestAsync()</see> method completes
        /// </summary>
        public event OnParseRequestCompletedHandler ParseRequestCompleted;
        
        /// <summary>
        /// Fires when the <see cref="ProcessRequestAsync">ProcessRequestAsync()</see> method completes
        /// </summary>
        public event OnProcessRequestCompletedHandler ProcessRequestCompleted;
        
        /// <summary>
        /// Fires when the <see cref="ReadRequestAsync">ReadRequestAsync()</see> method completes
        /// </summary>
        public event OnReadRequestCompletedHandler ReadRequestCompleted;
        
        /// <summary>
        /// Fires when the <see cref="SendResponseAsync">SendResponseAsync()</see> method completes
        /// </summary>
        public event OnSendResponseCompletedHandler SendResponseCompleted;
        
        /// <summary>
        /// Fires when the <see cref="SetPGPParamAsync">SetPGPParamAsync(System.String, System.String)</see> method completes
        /// </summary>
        public event OnSetPGPParamCompletedHandler SetPGPParamCompleted;
        
		#endregion

		#region Reserved

		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Reads and writes pass through to the receiver, which holds the lock object;
			// replacing it changes what callers must lock on.
			get {
				return this.obj.GetSyncRoot();
			}
			set {
				this.obj.SetSyncRoot(value);
			}
		}
		#endregion


		#region GISBReceiver

		
		/// <summary>
		///   Collection of data elements for the client's request.
		/// </summary>
		[Category("GISBReceiver"), Description("Collection of data elements for the client's request.")]
		public GISBElementList DataElements {
			get {
				try {
					// Each get builds a new list over the receiver's headers, so the result is not
					// cached between reads.
					return new GISBElementList(this.obj.GetHeaders(), false);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The identity of the sending system.
		/// </summary>
		[Category("GISBReceiver"), Description("The identity of the sending system."), DefaultValue("")]
		public string DataFrom {
			get {
				try {
					return this.obj.GetFromIdentifier();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The identity of the receiving system.
		/// </summary>
		[Category("GISBReceiver"), Description("The identity of the receiving system."), DefaultValue("")]
		public string DataTo {
			get {
				try {
					return this.obj.GetToIdentifier();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   If the client sent an error notification, the error message.
		/// </summary>
		[Category("GISBReceiver"), Description("If the client sent an error notification, the error message."), DefaultValue("")]
		public string ErrorMessage {
			get {
				try {
					return this.obj.GetErrorText();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The EDI Payload of the message.
		/// </summary>
		[Category("GISBReceiver"), Description("The EDI Payload of the message.")]
		public GISBData GISBData {
			get {
				try {
					// A null payload maps to a null GISBData; otherwise a new wrapper is created
					// on each read.
					EdiFile retval = this.obj.GetEdiPayload();
					return retval == null ? null : new GISBData(retval);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		/// Keeps the designer from serializing this read-only, object-valued property.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool ShouldSerializeGISBData() { return false; }

		/// <summary>
		///   The version of the GISB/NAESB protocol used.
		/// </summary>
		[Category("GISBReceiver"), Description("The version of the GISB/NAESB protocol used."), DefaultValue("1.4")]
		public string GISBVersion {
			get {
				try {
					return this.obj.GetVersion();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The path to a directory for logging.
		/// </summary>
		[Category("GISBReceiver"), Description("The path to a directory for logging."), DefaultValue("")]
		public string LogDirectory {
			get {
				try {
					// The log directory is stored in the receiver's log buffer field, the same one
					// the constructor clears.
					return this.obj.GetLogBuffer();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetLogBuffer(value);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The log file written.
		/// </summary>
		[Category("GISBReceiver"), Description("The log file written."), DefaultValue("")]
		public string LogFile {
			get {
				try {
					return this.obj.GetLogContent();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The protocol used to sign the receipt, if any.
		/// </summary>
		[Category("GISBReceiver"), Description("The protocol used to sign the receipt, if any."), DefaultValue("")]
		public string ReceiptSigningProtocol {
			get {
				try {
					return this.obj.GetReceiptSecurity();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetReceiptSecurity(value);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The type of receipt to be returned, if any.
		/// </summary>
		[Category("GISBReceiver"), Description("The type of receipt to be returned, if any."), DefaultValue("")]
		public string ReceiptType {
			get {
				try {
					return this.obj.GetReceiptReportType();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The HTTP request to be processed.
		/// </summary>
		[Category("GISBReceiver"), Description("The HTTP request to be processed.")]
		public byte[] RequestB {
			get {
				try {
					// Returns the receiver's array without copying it.
					return (System.Byte[]) this.obj.GetRequestBytes();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					// The setter clones the caller's array, so later changes to that array do not
					// alter the stored request; null is passed through unchanged.
					this.obj.SetRequestBytes(value == null ? null : (System.Byte[]) value.Clone());
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The HTTP request to be processed.
		/// </summary>
		[Description("The HTTP request to be processed."), Category("GISBReceiver"), DefaultValue("")]
		public string Request {
			get {
				try {
					// Text is decoded with the runtime charset each time; a round trip through
					// this property can change bytes that charset cannot represent.
					return TextConverter.BytesToString(this.obj.GetRequestBytes(), this.obj.GetRuntimeCharset());
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetRequestBytes(TextConverter.StringToBytes(value, this.obj.GetRuntimeCharset()));
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		
		/// <summary>
		/// Stores only the slice value[offset..offset+length), copied, so the caller's buffer can
		/// be reused afterward.
		/// </summary>
		public void SetRequest(byte[] value, int offset, int length) {
			try {
				this.obj.SetRequestBytes(StringUtil.Copy(value, offset, length));
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}

		/// <summary>
		///   The HTTP headers in the request.
		/// </summary>
		[Category("GISBReceiver"), Description("The HTTP headers in the request."), DefaultValue("")]
		public string RequestHeaders {
			get {
				try {
					return this.obj.GetRequestText();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetRequestText(value);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The status of the request.
		/// </summary>
		[Category("GISBReceiver"), Description("The status of the request."), DefaultValue("ok")]
		public string RequestStatus {
			get {
				try {
					return this.obj.GetRequestStatus();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetRequestStatus(value);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The response generated by the component.
		/// </summary>
		[Category("GISBReceiver"), Description("The response generated by the component.")]
		public byte[] ResponseB {
			get {
				try {
					// Returns the receiver's array without copying it, unlike the RequestB setter.
					return (System.Byte[]) this.obj.GetResponseBytes();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		
		/// <summary>
		///   The response generated by the component.
		/// </summary>
		[Description("The response generated by the component."), Category("GISBReceiver"), DefaultValue("")]
		public string Response {
			get {
				try {
					return TextConverter.BytesToString(this.obj.GetResponseBytes(), this.obj.GetRuntimeCharset());
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The response headers generated by the component.
		/// </summary>
		[Category("GISBReceiver"), Description("The response headers generated by the component."), DefaultValue("")]
		public string ResponseHeaders {
			get {
				try {
					return this.obj.GetResponseText();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The ID of your server.
		/// </summary>
		[Category("GISBReceiver"), Description("The ID of your server."), DefaultValue("")]
		public string ServerId {
			get {
				try {
					return this.obj.GetServerId();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetServerId(value);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		/// <summary>
		///   The transaction ID of the message.
		/// </summary>
		[Category("GISBReceiver"), Description("The transaction ID of the message."), DefaultValue("")]
		public string TransactionId {
			get {
				try {
					return this.obj.GetTransactionId();
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
			set {
				try {
					this.obj.SetTransactionId(value);
				}
				catch(EngineException e) {
					throw new IPWorksEDIGisbreceiverException(e);
				}
			}
		}
		

		#endregion
		#endregion


		#region Methods
		

		

		/// <summary>
		/// Returns the value of the passed in configuration setting.
		/// </summary>
		public string Config(string configurationString) {
            // These four keys are answered before the license check and without touching the
            // receiver; every other key goes through the check and then obj.Do_Config.
            if (configurationString == "NodeID")
                return NodeIdentity.GetNodeId();
            if (configurationString == "BuildInfo")
                return "20.0.8162";
            if (configurationString == "MajorVersion")
                return "20";
            if (configurationString == "LicenseInfo") {
                // Passes the current rtk, which can be null when no license was set and
                // RuntimeLicense was never read.
                return LicenseManager.GetLicenseInfo(98, typeof(Gisbreceiver), this.rtk, "");
            }
            
			// This deferred-check pattern repeats in every method: at most one license check runs
			// per instance, after which rtk_pass stays true.
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return this.obj.Do_Config(configurationString);
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		

		/// <summary>
		///   Constructs the HTTP response.
		/// </summary>
		/// <remarks>
		///   This method constructs the HTTP response to the request. This method should be called after the message has processed. The application should send the contents of Response to the client.
		/// </remarks>
		public void CreateResponse() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.BuildResponse();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Constructs the HTTP response.
		/// </summary>
		/// <remarks>
        /// This is the asynchronous version of <see cref="Gisbreceiver.CreateResponse">CreateResponse</see>.
		/// </remarks>
		public System.Threading.Tasks.Task CreateResponseAsync() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one async operation runs at a time per instance; the check and the assignment
			// below are separate steps, so two threads starting a call at the same moment can both
			// pass it.
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			// Set before the task starts, so a second async call made right after this returns is
			// rejected until the finally block clears the name.
			this.asyncMethodName = "CreateResponseAsync";
			return System.Threading.Tasks.Task.Run(() => {
				// EngineException is caught and reported through the completion event, so the
				// returned Task completes normally even when the operation fails. Other exception
				// types fault the Task.
				EngineException error = null;
				try {
					this.obj.BuildResponse();
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					// The name is cleared before the completion handler runs, so a handler may
					// start the next async call from inside the event.
					this.asyncMethodName = "";
					// With no subscriber, an EngineException from the operation is dropped and the
					// caller cannot see it.
					if(this.CreateResponseCompleted != null) {
						// ErrorCode stays 0 and Description null when the operation succeeded.
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.CreateResponseCompleted(this,e);
					}
				}
			});
		}
		

		/// <summary>
		///   Parses key/value pairs from form data.
		/// </summary>
		/// <remarks>
		///   Use this method to extract form data key-value pairs from the RequestHeaders and Request properties.
		/// </remarks>
		public void ParseFormData() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.ParseMessageParts();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Parses key/value pairs from form data.
		/// </summary>
		/// <remarks>
		///   This is the asynchronous version of <see cref="Gisbreceiver.ParseFormData">ParseFormData</see>.
		/// </remarks>
		public System.Threading.Tasks.Task ParseFormDataAsync() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ParseFormDataAsync";
			return System.Threading.Tasks.Task.Run(() => {
				EngineException error = null;
				try {
					this.obj.ParseMessageParts();
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					this.asyncMethodName = "";
					if(this.ParseFormDataCompleted != null) {
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.ParseFormDataCompleted(this,e);
					}
				}
			});
		}
		

		/// <summary>
		///   Parses an HTTP request.
		/// </summary>
		/// <remarks>
		///   This method must be called after the request has been read into the Request property. Request headers must be in the RequestHeaders property.
		/// </remarks>
		public void ParseRequest() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.ProcessRequest();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Parses an HTTP request.
		/// </summary>
		/// <remarks>
		///   This is the asynchronous version of <see cref="Gisbreceiver.ParseRequest">ParseRequest</see>.
		/// </remarks>
		public System.Threading.Tasks.Task ParseRequestAsync() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ParseRequestAsync";
			return System.Threading.Tasks.Task.Run(() => {
				EngineException error = null;
				try {
					this.obj.ProcessRequest();
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					this.asyncMethodName = "";
					if(this.ParseRequestCompleted != null) {
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.ParseRequestCompleted(this,e);
					}
				}
			});
		}
		

		/// <summary>
		///   Processes the HTTP request.
		/// </summary>
		public void ProcessRequest() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.HandleRequest();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Processes the HTTP request.
		/// </summary>
		/// <remarks>
		///   This is the asynchronous version of <see cref="Gisbreceiver.ProcessRequest">ProcessRequest</see>.
		/// </remarks>
		public System.Threading.Tasks.Task ProcessRequestAsync() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ProcessRequestAsync";
			return System.Threading.Tasks.Task.Run(() => {
				EngineException error = null;
				try {
					this.obj.HandleRequest();
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					this.asyncMethodName = "";
					if(this.ProcessRequestCompleted != null) {
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.ProcessRequestCompleted(this,e);
					}
				}
			});
		}
		

		/// <summary>
		///   Reads the HTTP request into an internal buffer.
		/// </summary>
		/// <remarks>
		///   Reads the HTTP request and stores it in Request.
		/// </remarks>
		public void ReadRequest() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.ReadRequest();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Reads the HTTP request into an internal buffer.
		/// </summary>
		/// <remarks>
		///   This is the asynchronous version of <see cref="Gisbreceiver.ReadRequest">ReadRequest</see>.
		/// </remarks>
		public System.Threading.Tasks.Task ReadRequestAsync() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "ReadRequestAsync";
			return System.Threading.Tasks.Task.Run(() => {
				EngineException error = null;
				try {
					this.obj.ReadRequest();
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					this.asyncMethodName = "";
					if(this.ReadRequestCompleted != null) {
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.ReadRequestCompleted(this,e);
					}
				}
			});
		}
		

		/// <summary>
		///   Resets the session.
		/// </summary>
		public void Reset() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.ResetState();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		

		/// <summary>
		///   Sends the HTTP response to the remote client.
		/// </summary>
		/// <remarks>
		///   This method sends the HTTP response to the remote client.
		/// </remarks>
		public void SendResponse() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.SendResponse();
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Sends the HTTP response to the remote client.
		/// </summary>
		/// <remarks>
		///   This is the asynchronous version of <see cref="Gisbreceiver.SendResponse">SendResponse</see>.
		/// </remarks>
		public System.Threading.Tasks.Task SendResponseAsync() {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SendResponseAsync";
			return System.Threading.Tasks.Task.Run(() => {
				EngineException error = null;
				try {
					this.obj.SendResponse();
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					this.asyncMethodName = "";
					if(this.SendResponseCompleted != null) {
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.SendResponseCompleted(this,e);
					}
				}
			});
		}
		

		/// <summary>
		///   Set encryption parameters for inbound PGP messages.
		/// </summary>
		/// <remarks>
		///   This method is used to set a PGP parameter.
		/// </remarks>
		public void SetPGPParam(string name, string value) {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.SetPgpParameter(name, value);
			}
			catch(EngineException e) {
				throw new IPWorksEDIGisbreceiverException(e);
			}
		}
		
		/// <summary>
        /// Set encryption parameters for inbound PGP messages.
		/// </summary>
		/// <remarks>
		///   This is the asynchronous version of <see cref="Gisbreceiver.SetPGPParam">SetPGPParam</see>.
		/// </remarks>
		public System.Threading.Tasks.Task SetPGPParamAsync(string name, string value) {
			if(!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if(this.asyncMethodName.Length > 0)
				throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
			this.asyncMethodName = "SetPGPParamAsync";
			return System.Threading.Tasks.Task.Run(() => {
				EngineException error = null;
				try {
					this.obj.SetPgpParameter(name, value);
				}
                catch (EngineException e)
                {
					error = e;
                }
				finally {
					this.asyncMethodName = "";
					if(this.SetPGPParamCompleted != null) {
						GisbreceiverAsyncCompletedEventArgs e = new GisbreceiverAsyncCompletedEventArgs();
						if(error != null) {
							e._ErrorCode = error.GetErrorCode();
							e._Description = error.GetErrorMessage();
						}
						this.SetPGPParamCompleted(this,e);
					}
				}
			});
		}
		

		#endregion


		#region EventArgs and Event Handlers
		
        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.CreateResponseCompleted">CreateResponseCompleted</see> event.
        /// </summary>
        public delegate void OnCreateResponseCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);

		/// <summary>
		///   Represents the method that will handle the <see cref="Gisbreceiver.OnError">OnError</see> event of a <see cref="Gisbreceiver"/> class.
		/// </summary>
		public delegate void OnErrorHandler(object sender, GisbreceiverErrorEventArgs e);

		/// <summary>
		///   Represents the method that will handle the <see cref="Gisbreceiver.OnLog">OnLog</see> event of a <see cref="Gisbreceiver"/> class.
		/// </summary>
		public delegate void OnLogHandler(object sender, GisbreceiverLogEventArgs e);

        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.ParseFormDataCompleted">ParseFormDataCompleted</see> event.
        /// </summary>
        public delegate void OnParseFormDataCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);

        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.ParseRequestCompleted">ParseRequestCompleted</see> event.
        /// </summary>
        public delegate void OnParseRequestCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);

        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.ProcessRequestCompleted">ProcessRequestCompleted</see> event.
        /// </summary>
        public delegate void OnProcessRequestCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);

        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.ReadRequestCompleted">ReadRequestCompleted</see> event.
        /// </summary>
        public delegate void OnReadRequestCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);

        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.SendResponseCompleted">SendResponseCompleted</see> event.
        /// </summary>
        public delegate void OnSendResponseCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);

        /// <summary>
        ///   Represents the method that will handle the <see cref="Gisbreceiver.SetPGPParamCompleted">SetPGPParamCompleted</see> event.
        /// </summary>
        public delegate void OnSetPGPParamCompletedHandler(object sender, GisbreceiverAsyncCompletedEventArgs e);
   
		#endregion

/// <summary>
/// Static fields shared by every instance.
/// </summary>
private static bool IsAndroid = false;
		private static System.Reflection.Assembly UIAssembly;
	}

}
