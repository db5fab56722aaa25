/*
 * Wraps an AS2 sending engine held in obj so it can be used as a designer-friendly Component with
 * properties, events and sync and async methods. Every property forwards to a matching engine
 * getter or setter and rethrows any EngineException as IPWorksEDIAs2senderException. The engine
 * calls back into the public Fire methods, which build event-argument objects, raise the public
 * events and hand any handler exception back through SetEventError. Each operation runs a license
 * check the first time one is called. Each async variant runs its engine call on a thread-pool
 * task, allows one such call at a time, and reports the outcome through a completion event rather
 * than through the returned Task.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace nsoftware.IPWorksEDI {
	// AS2Sender originates AS2-encoded messages.
	public class As2sender : System.ComponentModel.Component, Ibe200.Database.ITransferEvents, Ibe200.Database.IBaseEvents
	{
		
		static As2sender() { }
		
		/// <summary>
		/// The engine instance that holds all sending state; each property and method below
		/// delegates to it, so this class keeps almost no state of its own.
		/// </summary>
		private Ibe200.Database.As2Sender obj;
		/// <summary>
		/// Lock object handed to the engine at construction; it is created before the engine
		/// because the engine constructor receives it.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key, set by the string constructor or the RuntimeLicense setter; it
		/// stays null when an empty key was given.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Set once a license check has run, so each operation's gate calls DoLicenseCheck only
		/// while this is still false.
		/// </summary>
		private bool rtk_pass;
		

		/// <summary>
		/// Context object from the context constructor, passed to the engine through
		/// SetHttpContext.
		/// </summary>
		private object uiContext;
		private static bool IsAndroid; 
		private static System.Reflection.Assembly UIAssembly;
		/// <summary>
		/// Chains with an empty key, so no license check runs here; the check is deferred to the
		/// first operation or Config call.
		/// </summary>
		public As2sender() : this("") { }
		/// <summary>
		/// The chained constructor runs first, so obj already exists when SetHttpContext is called;
		/// a null context skips that call entirely.
		/// </summary>
		public As2sender(object context) : this("") { 
			uiContext = context; 
			if (uiContext != null) {
				obj.SetHttpContext(uiContext);
			} 
		}
		/// <summary>
		/// Empty while no async method is running; otherwise it holds the running method's name,
		/// which is cleared in that task's finally block.
		/// </summary>
		private string asyncMethodName = "";
		/// <summary>
		/// Builds the engine and then applies the defaults. Any EngineException during setup is
		/// swallowed, so construction succeeds with whatever defaults were applied before the
		/// failure. A non-empty key is checked right away and marks the check as done, so later
		/// calls skip it.
		/// </summary>
		public As2sender (string rtk)
		{
			try {
				this.syncObj = new object();
				this.obj = new Ibe200.Database.As2Sender(this, syncObj);
				
				
				
				// These defaults match the DefaultValue attributes on the properties; the designer
				// compares against those attributes to decide what to serialize, so a change here
				// needs the matching attribute changed too.
				obj.SetAs2From("");
				obj.SetAs2To("");
				obj.SetAsyncMdnInfoDirectory("");
				// The integer is stored as is, and CompressionFormat casts it back to
				// As2senderCompressionFormats when read.
				obj.SetCompressionFormat(0);
				obj.SetEncryptionAlgorithm("3DES");
				obj.SetRestartKey("");
				obj.SetLogPath("");
				obj.SetReceiptDeliveryOption("");
				// This default MDN options string matches the DefaultValue attribute on
				// MDNOptions, so an unchanged value is not serialized by the designer.
				obj.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256");
				obj.SetMdnTo("");
				obj.SetOriginalMic("");
				obj.SetRestartDirectory("");
				obj.SetSignatureAlgorithm("sha-256");
				obj.SetSubject("");
				obj.SetTimeout(60);
				obj.SetUrl("");
				obj.SetUseOaep(false);
				obj.SetUsePss(false);
				obj.SetUserAgent("IPWorks EDI AS2Sender Component - www.nsoftware.com");
			} catch (Ibe200.Database.EngineException){
			}
			// Both null and empty keys skip this block, leaving rtk null and rtk_pass false;
			// RuntimeLicense then falls back to the license manager.
			if (rtk != null) {
				if (rtk.Length > 0) { 
					this.rtk = rtk;
					// DoLicenseCheck catches only LicenseException, so any other exception it
					// raises leaves the constructor, because this block is outside the try above.
					DoLicenseCheck();
					rtk_pass = true;
				}
			}
		}

		/// <summary>
		/// Releases the engine; it is called only from Dispose.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		/// The finally block makes sure the base Component disposal runs even if disposing the
		/// engine throws. The engine is released whether disposing is true or false.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		// This method will validate the license/kit in use.
		private void DoLicenseCheck() {
			// The class type is passed so the license manager checks the key against this
			// component type.
			Type objType = typeof(As2sender);

			try {
				// On LicenseException the message goes to ShowTrialDialog and the check counts as
				// done. Any other exception type propagates, and because callers set rtk_pass only
				// after this returns, the check runs again on the next operation.
				Ibe200.Database.LicenseManager.CheckLicense(91, objType, rtk);
			} catch (Ibe200.Database.LicenseException x) {
				this.ShowTrialDialog(x.Message, "IPWorks EDI 2020 (As2sender)");
				rtk_pass = true;
			}
		}
		
		private void ShowTrialDialog(string error, string title) {
		
		}

		/// <summary>
		/// The getter returns a stored non-empty key; otherwise it asks the license manager and
		/// caches the answer in rtk. If that call throws, the exception is swallowed and an empty
		/// string is returned.
		/// </summary>
		[DefaultValue("")]
		[Category("AS2Sender")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				if (rtk != null) {
					if (rtk.Length > 0) {
						return rtk;
					}
				}
				try {
					int eval_days = 0;
					// This caches the fetched key, so a later Config("LicenseInfo") call uses it
					// as well.
					rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(91, typeof(As2sender), ref eval_days);
				} catch (Exception){}
				if (rtk != null) {
					return rtk;
				}
				return "";
			}
			// A null or empty value is ignored and keeps the current key. The value "-" clears it:
			// the first branch stores "-" because its length is 1, then the second branch resets
			// rtk to null.
			set {
				if (value != null) {
					if (value.Length > 0) {
						this.rtk = value;
					}
				}
				if (value == "-") {
					rtk = null;
				}
			}
		}

		// This method will return a string containing the version
		// of the component being used.
		[Description("Information about the component. Click to visit the product web page.")]
		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
		public string About {
			// The getter returns a fixed build string, and the setter discards whatever is
			// assigned, so the property never changes.
			get { 
				return "IPWorks EDI 2020 [Build 8162]"; 
			}
			set {
			}
		}
		
		/// <summary>
		///  Fired immediately after a connection completes (or fails).
		/// </summary>
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;

		/// <summary>
		/// Called by the engine and hidden from IntelliSense. The event args are built only when a
		/// handler is attached, and they carry the engine's Charset. If the handler throws, the
		/// exception is wrapped with code -1, reported through OnError by ReportEventError, and
		/// then stored in the engine through SetEventError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {

			if (OnConnected != null) {
				As2senderConnectedEventArgs e = new As2senderConnectedEventArgs();
				e.Charset = this.obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnConnected(this, e);
				} catch (Exception e2) {
					// Code -1 marks a failure inside user handler code, as opposed to an engine
					// error code.
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the Connected event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired when a connection is closed.
		/// </summary>
		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;

		/// <summary>
		/// Follows the same pattern as FireConnected: the status code and description are copied
		/// into the args unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {

			if (OnDisconnected != null) {
				As2senderDisconnectedEventArgs e = new As2senderDisconnectedEventArgs();
				e.Charset = this.obj.GetCharset();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the Disconnected event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired when a document finishes transferring.
		/// </summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;

		/// <summary>
		/// Same pattern as FireConnected; the direction integer is passed through unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {

			if (OnEndTransfer != null) {
				As2senderEndTransferEventArgs e = new As2senderEndTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the EndTransfer event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		/// <summary>
		/// Unlike the other Fire methods, this one does not call ReportEventError: doing so would
		/// raise OnError again with the same handler that just threw. The wrapped error is only
		/// stored in the engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {

			if (OnError != null) {
				As2senderErrorEventArgs e = new As2senderErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the Error event handler: " + e2.Message);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired every time a header line comes in.
		/// </summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;

		/// <summary>
		/// Raised once per header line with that line's field and value; a handler exception is
		/// handled the same way as in FireConnected.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {

			if (OnHeader != null) {
				As2senderHeaderEventArgs e = new As2senderHeaderEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the Header event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired with log information while processing a message.
		/// </summary>
		[Description("Fired with log information while processing a message.")]
		public event OnLogHandler OnLog;

		/// <summary>
		/// The log message bytes are stored raw in the args, together with the engine's Charset for
		/// any text conversion the args class performs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(string logType, byte[] logMessage) {

			if (OnLog != null) {
				As2senderLogEventArgs e = new As2senderLogEventArgs();
				e.Charset = this.obj.GetCharset();
				e._LogType = logType;
				e._LogMessageB = logMessage;
				try {
					OnLog(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the Log event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired for every cookie set by the server.
		/// </summary>
		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;

		/// <summary>
		/// All six cookie attributes are copied into the args one call at a time, so a server that
		/// sets several cookies raises this event several times.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {

			if (OnSetCookie != null) {
				As2senderSetCookieEventArgs e = new As2senderSetCookieEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;
				try {
					OnSetCookie(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the SetCookie event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

		/// <summary>
		/// accept is a one-element in/out array that the engine reads after this returns. The
		/// handler sees accept[0] as e.Accept, and whatever it leaves there is copied back. For
		/// example, the engine passes false, the handler sets true, and accept[0] becomes true.
		/// With no handler attached, accept is left untouched.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {

			if (OnSSLServerAuthentication != null) {
				As2senderSSLServerAuthenticationEventArgs e = new As2senderSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
				// This copy-back runs after the try/catch, so a choice the handler made before it
				// threw still reaches the engine.
				accept[0] = e._Accept;

			}
		}
		
		/// <summary>
		///  Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		/// <summary>
		/// Same pattern as FireConnected, with a single status message string.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {

			if (OnSSLStatus != null) {
				As2senderSSLStatusEventArgs e = new As2senderSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the SSLStatus event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired when a document starts transferring (after the headers).
		/// </summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;

		/// <summary>
		/// Same pattern as FireEndTransfer; together the two bracket the FireTransfer calls for one
		/// document.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {

			if (OnStartTransfer != null) {
				As2senderStartTransferEventArgs e = new As2senderStartTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the StartTransfer event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}
		
		/// <summary>
		///  Fired while a document transfers (delivers document).
		/// </summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;

		/// <summary>
		/// The byte count is a long so large transfers do not overflow; the percentage and the raw
		/// text chunk are passed through as given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {

			if (OnTransfer != null) {
				As2senderTransferEventArgs e = new As2senderTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				} catch (Exception e2) {
					Ibe200.Database.EngineException ex = new Ibe200.Database.EngineException(e2, -1, "An unhandled error occurred in the Transfer event handler: " + e2.Message);
					this.ReportEventError(ex);
					obj.SetEventError(ex);
				}
			}
		}

		/// <summary>
		/// Used by most Fire methods to surface a handler failure through OnError. Unlike the Fire
		/// methods, it sets no Charset on the args and does not wrap the call in a try, so an
		/// exception thrown by OnError here leaves the calling Fire method before SetEventError
		/// runs.
		/// </summary>
		private void ReportEventError(Ibe200.Database.EngineException ce) {
			if (OnError != null) {
				As2senderErrorEventArgs errEvArg = new As2senderErrorEventArgs();
				errEvArg._ErrorCode = ce.GetCode();
				errEvArg._Description = ce.GetDescription();
				OnError(this, errEvArg);
			}
		}

		
		///<summary>Called when PostAsync completes.</summary>
		public event OnPostCompletedHandler PostCompleted;
		///<summary>Called when ReadAsyncReceiptAsync completes.</summary>
		public event OnReadAsyncReceiptCompletedHandler ReadAsyncReceiptCompleted;
		///<summary>Called when RestartAsync completes.</summary>
		public event OnRestartCompletedHandler RestartCompleted;
		///<summary>Called when SendCEMRequestAsync completes.</summary>
		public event OnSendCEMRequestCompletedHandler SendCEMRequestCompleted;
		///<summary>Called when SendCEMResponseAsync completes.</summary>
		public event OnSendCEMResponseCompletedHandler SendCEMResponseCompleted;
		///<summary>Called when SetRequestHeaderAsync completes.</summary>
		public event OnSetRequestHeaderCompletedHandler SetRequestHeaderCompleted;
		///<summary>Called when SetTPInfoAsync completes.</summary>
		public event OnSetTPInfoCompletedHandler SetTPInfoCompleted;
		///<summary>Called when VerifyReceiptAsync completes.</summary>
		public event OnVerifyReceiptCompletedHandler VerifyReceiptCompleted;


		/// <summary>
		/// Both accessors forward to the engine and no copy is kept here, so a value set through
		/// this property is what the engine returns afterwards.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }

		/// <summary>
		///  The AS2 Identifier of the sending system.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The AS2 Identifier of the sending system.")]
		[DefaultValue("")]
		public string AS2From {
			// Each property accessor follows this shape: a single engine call, with an
			// EngineException rethrown wrapped in IPWorksEDIAs2senderException. Exceptions of
			// other types pass through unwrapped.
			get {
				try {
					return obj.GetAs2From();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetAs2From(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The AS2 Identifier of the receiving system.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The AS2 Identifier of the receiving system.")]
		[DefaultValue("")]
		public string AS2To {
			get {
				try {
					return obj.GetAs2To();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetAs2To(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The version of AS2 being used.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The version of AS2 being used.")]
		[DefaultValue("1.2")]
		public string AS2Version {
			// Read-only with no setter, and the constructor does not set it, so the value always
			// comes from the engine.
			get {
				try {
					return obj.GetAs2Version();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Path to a directory to store data used in verifying AsyncMDNs.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Path to a directory to store data used in verifying AsyncMDNs.")]
		[DefaultValue("")]
		public string AsyncMDNInfoDir {
			// Reads and writes the engine's async MDN info directory; the constructor initialises
			// it to an empty string.
			get {
				try {
					return obj.GetAsyncMdnInfoDirectory();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetAsyncMdnInfoDirectory(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Collection of files attached to the current message.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Collection of files attached to the current message.")]
		public EDIAttachmentList Attachments {
			get {
				try {
					// A new EDIAttachmentList wraps the engine collection on each read, so two
					// reads return distinct wrapper objects.
					return new EDIAttachmentList(obj.GetAttachments(), false);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  A collection of Certificate Exchange Messaging (CEM) details.
		/// </summary>
		[Category("AS2Sender")]
		[Description("A collection of Certificate Exchange Messaging (CEM) details.")]
		public CEMDetailList CEMDetails {
			get {
				try {
					// Like Attachments, this builds a fresh CEMDetailList wrapper around the
					// engine collection on each access.
					return new CEMDetailList(obj.GetCemDetails(), false);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The compression format (if any) to use.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The compression format (if any) to use.")]
		[DefaultValue(As2senderCompressionFormats.cfNone)]
		public As2senderCompressionFormats CompressionFormat {
			get {
				try {
					// C# allows the cast for any integer, so an engine value with no matching enum
					// member comes back as an unnamed enum value instead of throwing.
					return(As2senderCompressionFormats) obj.GetCompressionFormat();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					// The enum is passed to the engine as its underlying integer.
					obj.SetCompressionFormat((int)value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Collection of cookies.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
					// Each read wraps the engine cookie collection in a new HTTPCookieList.
					return new HTTPCookieList(obj.GetCookies(), false);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Supplies the EDI or other data to be sent.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The EDI or other data to be sent.")]
		public EDIData EDIData {
			get {
				try {
					// A null engine part maps to a null property value instead of an empty
					// wrapper.
					Ibe200.Database.MimePart2 ret___ = obj.GetOutgoingFile();
					return ret___ == null ? null : new EDIData(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					// Assigning null clears the outgoing data in the engine; otherwise the wrapper
					// hands over its inner engine object through Unwrap.
					obj.SetOutgoingFile(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		/// <summary>
		/// This follows the designer's ShouldSerialize naming convention, so EDIData is written out
		/// only when it is non-null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeEDIData() { return this.EDIData != null; }
		
		/// <summary>
		///  The algorithm used to encrypt the EDI data.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The algorithm used to encrypt the EDI data.")]
		[DefaultValue("3DES")]
		public string EncryptionAlgorithm {
			get {
				try {
					return obj.GetEncryptionAlgorithm();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetEncryptionAlgorithm(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The Etag of the file being sent.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The Etag of the file being sent.")]
		[DefaultValue("")]
		public string Etag {
			get {
				try {
					// Etag is stored in the engine's restart key, which the constructor
					// initialises to an empty string.
					return obj.GetRestartKey();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetRestartKey(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  A set of properties related to firewall access.
		/// </summary>
		[Category("AS2Sender")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// Like the other wrapper properties, a null engine handle gives null, and
					// assigning null passes null to the engine.
					Ibe200.Database.FirewallHandle ret___ = obj.GetFirewall();
					return ret___ == null ? null : new Firewall(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetFirewall(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }
		
		/// <summary>
		///  The email address of the HTTP agent (optional).
		/// </summary>
		[Category("AS2Sender")]
		[Description("The email address of the HTTP agent (optional).")]
		[DefaultValue("")]
		public string From {
			get {
				try {
					// Forwards to the engine's From value; the constructor does not set it.
					return obj.GetFrom();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetFrom(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return obj.GetLocalHost();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The path to a directory for logging.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The path to a directory for logging.")]
		[DefaultValue("")]
		public string LogDirectory {
			get {
				try {
					// Reads through GetLogFileName but writes through SetLogPath, so the value
					// read back comes from the former call.
					return obj.GetLogFileName();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetLogPath(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The log file written.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The log file written.")]
		[DefaultValue("")]
		public string LogFile {
			get {
				try {
					// Read-only; the value comes from the engine's GetLogContent.
					return obj.GetLogContent();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  A URL indicating how the receipt is to be delivered.
		/// </summary>
		[Category("AS2Sender")]
		[Description("A URL indicating how the receipt is to be delivered.")]
		[DefaultValue("")]
		public string MDNDeliveryOption {
			get {
				try {
					// Backed by the engine's receipt delivery option, which starts empty.
					return obj.GetReceiptDeliveryOption();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetReceiptDeliveryOption(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Used to indicate the options requested for the MDN receipt.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Used to indicate the options requested for the MDN receipt.")]
		[DefaultValue("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha-256")]
		public string MDNOptions {
			get {
				try {
					return obj.GetMdnOptions();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetMdnOptions(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The MDN receipt returned from the server.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The MDN receipt returned from the server.")]
		public MDNReceipt MDNReceipt {
			get {
				try {
					// Like the other wrapper properties, null maps to null in both directions; the
					// setter can replace the receipt held by the engine.
					Ibe200.Database.MdnMessage ret___ = obj.GetReceivedMdn();
					return ret___ == null ? null : new MDNReceipt(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetReceivedMdn(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeMDNReceipt() { return this.MDNReceipt != null; }
		
		/// <summary>
		///  Used to indicate that a message disposition notification is requested.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Used to indicate that a message disposition notification is requested.")]
		[DefaultValue("")]
		public string MDNTo {
			get {
				try {
					// Forwards to the engine's MDN recipient, which the constructor initialises to
					// an empty string.
					return obj.GetMdnTo();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetMdnTo(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The Id of the message.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The Id of the message.")]
		[DefaultValue("")]
		public string MessageId {
			get {
				try {
					// Read and write go straight to the engine's message Id; the constructor does
					// not set an initial value.
					return obj.GetMessageId();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetMessageId(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The Message Integrity Check(s) (one-way hash) of the outgoing message.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The Message Integrity Check(s) (one-way hash) of the outgoing message.")]
		[DefaultValue("")]
		public string OriginalContentMIC {
			get {
				try {
					// Backed by the engine's original MIC value, which the constructor sets to an
					// empty string.
					return obj.GetOriginalMic();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetOriginalMic(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  A set of properties related to proxy access.
		/// </summary>
		[Category("AS2Sender")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					// Like Firewall, a null engine handle gives null.
					Ibe200.Database.ProxyHandle ret___ = obj.GetProxy();
					return ret___ == null ? null : new Proxy(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetProxy(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
		
		/// <summary>
		///  Contains the public key certificate for the MDN receipt signature.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The public key certificate for the MDN receipt signature.")]
		public Certificate ReceiptSignerCert {
			get {
				try {
					// Reads through GetSigningCertType but writes through SetSigningCert.
					Ibe200.Database.CertificateHandle ret___ = obj.GetSigningCertType();
					return ret___ == null ? null : new Certificate(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetSigningCert(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReceiptSignerCert() { return ReceiptSignerCert != null; }
		
		/// <summary>
		///  Contains the public key certificates of the recipients for this message.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The public key certificates of the recipients for this message.")]
		public CertificateList RecipientCerts {
			get {
				try {
					// Each access returns a new CertificateList around the engine's encryption
					// certificate collection.
					return new CertificateList(obj.GetEncryptionCerts(), false);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The directory to log cached files when using AS2 restart functionality.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The directory to log cached files when using AS2 restart functionality.")]
		[DefaultValue("")]
		public string RestartDirectory {
			get {
				try {
					// Backed by the engine's restart directory, which the constructor sets to an
					// empty string.
					return obj.GetRestartDirectory();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetRestartDirectory(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Contains the certificate to use when signing messages.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Contains the certificate to use when signing messages.")]
		public Certificate RolloverSigningCert {
			get {
				try {
					// Uses its own engine accessors, which are separate from those behind
					// SigningCert.
					Ibe200.Database.CertificateHandle ret___ = obj.GetRolloverSigningCert();
					return ret___ == null ? null : new Certificate(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetRolloverSigningCert(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRolloverSigningCert() { return RolloverSigningCert != null; }
		
		/// <summary>
		///  Signature algorithm to be used in outgoing messages.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Signature algorithm to be used in outgoing messages.")]
		[DefaultValue("sha-256")]
		public string SignatureAlgorithm {
			get {
				try {
					return obj.GetSignatureAlgorithm();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetSignatureAlgorithm(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Contains the certificate to use when signing messages.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Contains the certificate to use when signing messages.")]
		public Certificate SigningCert {
			get {
				try {
					// Reads and writes the engine's signing certificate, with null mapped to null.
					Ibe200.Database.CertificateHandle ret___ = obj.GetSigningCertificate();
					return ret___ == null ? null : new Certificate(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetSigningCertificate(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSigningCert() { return SigningCert != null; }
		
		/// <summary>
		///  Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// Backed by the engine's GetEncryptionCert and SetEncryptionCert calls.
					Ibe200.Database.CertificateHandle ret___ = obj.GetEncryptionCert();
					return ret___ == null ? null : new Certificate(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetEncryptionCert(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
		
		/// <summary>
		///  The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					// Reads and writes the engine's SSL certificate handle.
					Ibe200.Database.CertificateHandle ret___ = obj.GetSslCert();
					return ret___ == null ? null : new Certificate(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetSslCert(value != null ? value.Unwrap() : null);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }
		
		/// <summary>
		///  The server certificate for the last established connection.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					Ibe200.Database.CertificateHandle ret___ = obj.GetSslServerCert();
					return ret___ == null ? null : new Certificate(ret___);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
				
		/// <summary>
		/// Read-only, so it always returns false and the designer never serializes this property.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
		
		/// <summary>
		///  The subject of the message.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The subject of the message.")]
		[DefaultValue("")]
		public string Subject {
			get {
				try {
					// Forwards to the engine subject, which the constructor sets to an empty
					// string.
					return obj.GetSubject();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetSubject(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  A timeout for the component.
		/// </summary>
		[Category("AS2Sender")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					// Starts at 60, set in the constructor to match the DefaultValue attribute.
					return obj.GetTimeout();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  The URL to which the request is made.
		/// </summary>
		[Category("AS2Sender")]
		[Description("The URL to which the request is made.")]
		[DefaultValue("")]
		public string URL {
			get {
				try {
					// Forwards to the engine URL, which starts empty; the request target comes
					// only from here.
					return obj.GetUrl();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetUrl(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Whether to use Optimal Asymmetric Encryption Padding (OAEP).
		/// </summary>
		[Category("AS2Sender")]
		[Description("Whether to use Optimal Asymmetric Encryption Padding (OAEP).")]
		[DefaultValue(false)]
		public bool UseOAEP {
			get {
				try {
					// Starts false, matching the constructor and the attribute.
					return obj.GetUseOaep();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetUseOaep(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Whether to use RSA-PSS during signing and verification.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Whether to use RSA-PSS during signing and verification.")]
		[DefaultValue(false)]
		public bool UsePSS {
			get {
				try {
					// Starts false, matching the constructor and the attribute.
					return obj.GetUsePss();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetUsePss(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		///  Information about the user agent.
		/// </summary>
		[Category("AS2Sender")]
		[Description("Information about the user agent.")]
		[DefaultValue("IPWorks EDI AS2Sender Component - www.nsoftware.com")]
		public string UserAgent {
			get {
				try {
					// Initialised by the constructor to the same string as its DefaultValue
					// attribute.
					return obj.GetUserAgent();
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
			set {
				try {
					obj.SetUserAgent(value);
				}catch(Ibe200.Database.EngineException e) {
					throw new IPWorksEDIAs2senderException(e);
				}
			}
		}
		
		/// <summary>
		/// Four exact, case-sensitive keys are answered here without a license check and without
		/// the engine. For example, Config("MajorVersion") returns "20" and never touches obj. Any
		/// other string runs the one-time license check and is then forwarded to obj.Config.
		/// </summary>
		public string Config(string configurationString) {
			if (configurationString == "NodeID") {
				return Ibe200.Database.NodeIdentity.GetNodeId();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				// rtk can be null here if no key was ever given or fetched, and it is passed as
				// is.
				return Ibe200.Database.LicenseManager.GetLicenseInfo(91, typeof(As2sender), rtk, "");
			}
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try{
				return obj.Config(configurationString);
			}catch(Ibe200.Database.EngineException e) {
				throw new IPWorksEDIAs2senderException(e);
			}
		}
		
		        /// <summary>
		        /// Each operation starts with this gate: the first call runs DoLicenseCheck and
		        /// marks it done, so later calls skip it.
		        /// </summary>
		        public void DoEvents(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.DoEvents(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
        public void Interrupt(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.Interrupt(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
        /// <summary>
        /// Sends the message through the engine's ResendLastMessage, synchronously on the caller's
        /// thread.
        /// </summary>
        public void Post(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.ResendLastMessage(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of Post. The outcome, including any error, is reported through the PostCompleted event.</summary>
		public Task PostAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one async method may run at a time across all of them, whatever its kind. For
			// example, while PostAsync runs, a call to VerifyReceiptAsync throws an
			// InvalidOperationException naming 'PostAsync'. The synchronous methods are not
			// guarded by this check.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "PostAsync";
			// Engine errors are captured rather than thrown, so the returned Task completes
			// normally even when the send fails; only the completion event carries the error.
			// Exceptions of other types fault the Task instead.
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.ResendLastMessage(); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					// The name is cleared before the completion event is raised, so a handler can
					// start the next async call from inside the event.
					asyncMethodName = "";
					if (PostCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						// On success the code and description are left at their defaults, which is
						// how handlers tell success from failure.
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						PostCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// Forwards to the engine's SendFromHttpContext on the calling thread.
        /// </summary>
        public void ReadAsyncReceipt(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.SendFromHttpContext(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of ReadAsyncReceipt. The outcome, including any error, is reported through the ReadAsyncReceiptCompleted event.</summary>
		public Task ReadAsyncReceiptAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same single-flight guard and task pattern as PostAsync, with the outcome reported
			// through ReadAsyncReceiptCompleted.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ReadAsyncReceiptAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.SendFromHttpContext(); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (ReadAsyncReceiptCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						ReadAsyncReceiptCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// Forwards to the engine's Reset; it does not touch asyncMethodName, so it does not end a
        /// running async call's slot.
        /// </summary>
        public void Reset(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.Reset(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
        /// <summary>
        /// Forwards to the engine's RestartVerifyMdn.
        /// </summary>
        public void Restart(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.RestartVerifyMdn(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of Restart. The outcome, including any error, is reported through the RestartCompleted event.</summary>
		public Task RestartAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same guard and task pattern as PostAsync, around RestartVerifyMdn.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "RestartAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.RestartVerifyMdn(); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (RestartCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						RestartCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// The request Id is passed to the engine unchanged.
        /// </summary>
        public void SendCEMRequest(string requestId){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.SendCemRequest(requestId); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of SendCEMRequest. The outcome, including any error, is reported through the SendCEMRequestCompleted event.</summary>
		public Task SendCEMRequestAsync(string requestId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same guard as PostAsync; requestId is captured by the lambda and used when the task
			// runs.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SendCEMRequestAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.SendCemRequest(requestId); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (SendCEMRequestCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						SendCEMRequestCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// Forwards requestId to the engine's SendCemResponse.
        /// </summary>
        public void SendCEMResponse(string requestId){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.SendCemResponse(requestId); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of SendCEMResponse. The outcome, including any error, is reported through the SendCEMResponseCompleted event.</summary>
		public Task SendCEMResponseAsync(string requestId) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same guard and task pattern, with the outcome reported through
			// SendCEMResponseCompleted.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SendCEMResponseAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.SendCemResponse(requestId); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (SendCEMResponseCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						SendCEMResponseCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// Passes the header name and value to the engine's SetCustomHeader.
        /// </summary>
        public void SetRequestHeader(string headerName, string headerValue){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.SetCustomHeader(headerName, headerValue); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of SetRequestHeader. The outcome, including any error, is reported through the SetRequestHeaderCompleted event.</summary>
		public Task SetRequestHeaderAsync(string headerName, string headerValue) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Even this short setter runs on a task under the shared guard, so it blocks other
			// async calls until it completes.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetRequestHeaderAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.SetCustomHeader(headerName, headerValue); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (SetRequestHeaderCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						SetRequestHeaderCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// Passes the profile string to the engine's SetPartnerConfig.
        /// </summary>
        public void SetTPInfo(string profile){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.SetPartnerConfig(profile); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of SetTPInfo. The outcome, including any error, is reported through the SetTPInfoCompleted event.</summary>
		public Task SetTPInfoAsync(string profile) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same guard and task pattern, with profile captured for the task.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetTPInfoAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.SetPartnerConfig(profile); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (SetTPInfoCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						SetTPInfoCompleted(this, e2);
					}
				}
			});
		}
        /// <summary>
        /// Forwards to the engine's VerifyAsyncReceipt.
        /// </summary>
        public void VerifyReceipt(){ 
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {obj.VerifyAsyncReceipt(); } catch (Ibe200.Database.EngineException e) {
							throw new IPWorksEDIAs2senderException(e);
				}
		}
		
		///<summary>Asynchronous version of VerifyReceipt. The outcome, including any error, is reported through the VerifyReceiptCompleted event.</summary>
		public Task VerifyReceiptAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Same guard and task pattern, with the outcome reported through
			// VerifyReceiptCompleted.
			if (asyncMethodName.Length > 0) throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "VerifyReceiptAsync";
			return Task.Run(() => {
				Ibe200.Database.EngineException error = null;
				try {
					
					obj.VerifyAsyncReceipt(); 
				} catch (Ibe200.Database.EngineException e) {
					error = e;
				} finally {
					asyncMethodName = "";
					if (VerifyReceiptCompleted != null) {
						As2senderAsyncCompletedEventArgs e2 = new As2senderAsyncCompletedEventArgs();
						if (error != null) {
							e2._ErrorCode = error.GetCode();
							e2._Description = error.GetDescription();
						}
						VerifyReceiptCompleted(this, e2);
					}
				}
			});
		}

		#region Event Handler Delegates (.NET)

		/// <summary>
		/// Each delegate takes the sender and its own args type; the completion delegates all share
		/// As2senderAsyncCompletedEventArgs.
		/// </summary>
		public delegate void OnConnectedHandler(object sender, As2senderConnectedEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, As2senderDisconnectedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, As2senderEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, As2senderErrorEventArgs e);
		public delegate void OnHeaderHandler(object sender, As2senderHeaderEventArgs e);
		public delegate void OnLogHandler(object sender, As2senderLogEventArgs e);
		public delegate void OnPostCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnReadAsyncReceiptCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnRestartCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, As2senderSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, As2senderSSLStatusEventArgs e);
		public delegate void OnSendCEMRequestCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnSendCEMResponseCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnSetCookieHandler(object sender, As2senderSetCookieEventArgs e);
		public delegate void OnSetRequestHeaderCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnSetTPInfoCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);
		public delegate void OnStartTransferHandler(object sender, As2senderStartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, As2senderTransferEventArgs e);
		public delegate void OnVerifyReceiptCompletedHandler(object sender, As2senderAsyncCompletedEventArgs e);

		#endregion
		
	}	
}
