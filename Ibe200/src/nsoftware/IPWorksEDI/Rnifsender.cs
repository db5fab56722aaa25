/*
 * Wraps an engine object that builds and posts RosettaNet (RNIF) messages. Its settings are
 * exposed as designer-friendly properties, its callbacks as .NET events, and its operations as
 * methods. Almost every property getter and setter forwards to a single engine call and rewraps
 * any EngineException as IPWorksEDIRnifsenderException, so callers see one exception type. The
 * engine calls back into the public Fire methods, which copy arguments into event-args objects,
 * run subscribers and hand handler failures back to the engine. A runtime-license check runs in
 * the constructor when a key is given, and otherwise lazily before the first method call or
 * engine-bound Config call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Reflection;

using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	///   The Rnifsender component is used to send RosettaNet (RNIF) messages.
	/// </summary>
	public class Rnifsender : System.ComponentModel.Component, IEdiComponent, IBaseEvents
	{
		/// <summary>
		/// Engine instance that holds all message state; every property, method and event charset
		/// below goes through it. It is created once in the string constructor and released in
		/// MyDispose.
		/// </summary>
		private EdiEngine obj;
		/// <summary>
		/// Lock object created in the constructor and handed to the engine. SyncRoot reads and
		/// replaces the engine's copy rather than this field, so after a SyncRoot set the two may
		/// differ.
		/// </summary>
		private object syncObj = null;


		#region RuntimeLicense
		
		/// <summary>
		/// Runtime key supplied by the caller or fetched by the RuntimeLicense getter. Null or
		/// empty means none is known yet. It is passed to LicenseManager in DoLicenseCheck and in
		/// the "LicenseInfo" branch of Config.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Starts false unless the constructor received a non-empty key. Each public method, and
		/// Config for keys it forwards to the engine, runs DoLicenseCheck while this is false and
		/// then sets it, so the check runs at most once per instance in the normal path.
		/// </summary>
		private bool rtk_pass;

		private object uiContext = null;

		private static bool IsAndroid;
		private static Assembly UIAssembly;
		
		/// <summary>
		///   Creates an instance of Rnifsender.
		/// </summary>
		public Rnifsender() : this("")
		{
		}

		/// <summary>
		/// Chains to the string constructor with an empty key, so no license check runs here and
		/// rtk_pass stays false. The lazy check then happens on the first Post, Reset or similar
		/// call.
		/// </summary>
		public Rnifsender(object context) : this("")
		{
			uiContext = context;
		}

		/// <summary>
		/// Name of the async method now running, or empty when none is. PostAsync and
		/// SetRequestHeaderAsync share this single slot, so a pending PostAsync also blocks
		/// SetRequestHeaderAsync, and the reverse.
		/// </summary>
		private string asyncMethodName = "";
		
		/// <summary>
		///   Creates an instance of Rnifsender with the specified runtime license.
		/// </summary>
		public Rnifsender(string rtk) 
		{
			// An EngineException thrown by any of these default-setting calls is caught below and
			// not rethrown. Construction still succeeds, but the calls after the failing one are
			// skipped.
			try {
				syncObj = new object();
				// The engine receives this component so it can call the public Fire methods back,
				// and the shared lock object.
				obj = new EdiEngine(this, syncObj);
				// Each call here is the same engine setter that a public property uses, seeded
				// with that property's DefaultValue. For example, _U8c backs ActionCode, _O2b gets
				// "3DES" for EncryptionAlgorithm, _SHe gets "sha-256" for SignatureAlgorithm, and
				// _X8c gets 60 for Timeout. The setters behind EncryptionType, ResponseType,
				// RNIFVersion and LocalHost are not called here.
				obj._U8c((string)(""));
				obj._7Vc((bool)(false));
				obj._iFE((string)(""));
				obj._MbD((string)(""));
				obj._pge((string)(""));
				obj._Av((string)(""));
				obj._O2b((string)("3DES"));
				obj._bRe((string)(""));
				obj._iJC((string)(""));
				// Setter behind GlobalUsageCode, given the integer 0 directly rather than an enum
				// member.
				obj._QVe((int)(0));
				obj._tBb((string)(""));
				obj._kDD((string)(""));
				obj._0Ge((string)(""));
				obj._hge((string)(""));
				obj._2FD((string)(""));
				obj._eND((string)(""));
				obj._KlD((string)(""));
				obj._ayc((string)(""));
				obj._bfD((string)(""));
				obj._JDe((string)(""));
				obj._SaC((string)(""));
				obj._hTB((bool)(false));
				obj._4Ac((string)(""));
				obj._KiE((string)(""));
				obj._dP((string)(""));
				obj._W2c((string)(""));
				obj._C4e((string)(""));
				obj._SVb((string)(""));
				obj._wyc((string)(""));
				obj._l8c((bool)(false));
				obj._9jD((bool)(false));
				obj._kmb((string)(""));
				obj._78e((string)(""));
				obj._tRd((string)(""));
				obj._ZEb((bool)(false));
				obj._cUD((string)(""));
				obj._SHe((string)("sha-256"));
				obj._ape((string)(""));
				obj._Ahd((string)(""));
				obj._X8c((int)(60));
				obj._ak((string)(""));
				obj._pyd((string)(""));
				obj._BkD((string)(""));
			}
			catch (EngineException) {
			}
			// A null or empty key skips the check here and leaves rtk_pass false, so the first
			// later method call performs it instead. With a key such as "ABC", rtk is stored first
			// because DoLicenseCheck reads the field, not the parameter.
			if (rtk!=null && rtk.Length>0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases the engine. It is called only from Dispose, and nothing here guards against a
		/// second call.
		/// </summary>
		private void MyDispose()
		{
			obj.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			// The try/finally makes sure base.Dispose still runs when disposing the engine throws.
			// The engine exception then propagates after the base cleanup.
			try {
				MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Validates rtk through LicenseManager, passing the same 89 and component type used by the
		/// RuntimeLicense getter and by Config("LicenseInfo"). A LicenseException is absorbed: its
		/// message goes to ShowTrialDialog and rtk_pass is set. Any other exception type escapes to
		/// the caller.
		/// </summary>
		private void DoLicenseCheck()
		{
			try {
				LicenseManager._dSB(89, typeof(Rnifsender), rtk);
			}
			catch (LicenseException e) {
				string other = "IPWorks EDI 2020 (Rnifsender)";
				string msg = e.Message;
				ShowTrialDialog(msg, other);
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Has an empty body in this class, so a failed license check produces no visible output
		/// from here.
		/// </summary>
		private void ShowTrialDialog(string error, string title)
		{
		}
		
		/// <summary>
		/// The runtime license key.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			get { 
				// A key already in rtk, whether from the constructor, the setter or an earlier
				// get, is returned without asking LicenseManager again.
				if (rtk!=null && rtk.Length>0) {
					return rtk;
				}
				// Any exception from the lookup is swallowed. rtk then keeps whatever it held,
				// which may be null, and the getter falls through to return an empty string.
				try {
					int licenseState = 0;
					// The result is cached in rtk, so later gets and a later DoLicenseCheck use
					// it. licenseState is filled by the call but not read afterwards.
					rtk = LicenseManager._w1B(89, typeof(Rnifsender), ref licenseState);
				} catch (Exception) {
				}
				if (rtk != null) {
					return rtk;
				}
				return "";
			}

			set { 
				// A null or empty value leaves rtk unchanged, so it cannot clear a key.
				if (value != null && value.Length > 0) { 
					rtk = value;
				}
				// Clears the key. "-" is non-empty, so the branch above first stores "-", and this
				// branch then replaces it with null. The next get will therefore query
				// LicenseManager again.
				if (value == "-") {
					rtk = null;
				}
			}
		}
		#endregion
		
		
		#region About
		/// <summary>
		///   Information about the component. Click to visit the product web page.
		/// </summary>
		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About
		{ 
			// Returns a fixed string. The setter ignores its value, so the property can appear in
			// a property grid without being changeable.
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set {  }
		}
		#endregion

		#region Events
		/// <summary>
		///   Fired immediately after a connection completes (or fails).
		/// </summary>
		[Description("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		/// <summary>
		/// Invoked by the engine when a connection attempt ends. Like most Fire methods below, it
		/// builds args only when someone subscribes, stamps them with the engine's current charset,
		/// and runs the handlers.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			if (OnConnected != null) {
				RnifsenderConnectedEventArgs e = new RnifsenderConnectedEventArgs();
				e.Charset = obj._AUc();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					// An exception from a handler does not propagate to the engine as-is. It is
					// wrapped with code -1 and the handler's message, reported to Error
					// subscribers, and then passed to obj._6iA.
					OnConnected(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Connected event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired when a connection is closed.
		/// </summary>
		[Description("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		/// <summary>
		/// Same pattern as FireConnected: args are built only when subscribed, and handler
		/// exceptions are wrapped with code -1, reported through OnError, and then given to
		/// obj._6iA.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (OnDisconnected != null) {
				RnifsenderDisconnectedEventArgs e = new RnifsenderDisconnectedEventArgs();
				e.Charset = obj._AUc();
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					OnDisconnected(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Disconnected event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired when a document finishes transferring.
		/// </summary>
		[Description("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary>
		/// Receives only a direction value from the engine. The charset is still copied into the
		/// args so any text-related members decode consistently.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				RnifsenderEndTransferEventArgs e = new RnifsenderEndTransferEventArgs();
				e.Charset = obj._AUc();
				e._Direction = direction;
				try {
					OnEndTransfer(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire methods, the handler-failure path here skips ReportEventError.
		/// Calling it would invoke the same Error handlers that just threw, so the wrapped
		/// exception goes straight to obj._6iA.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				RnifsenderErrorEventArgs e = new RnifsenderErrorEventArgs();
				e.Charset = obj._AUc();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					OnError(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired every time a header line comes in.
		/// </summary>
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		/// <summary>
		/// Raised once per header line. Field and value are passed through unchanged as the engine
		/// supplied them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				RnifsenderHeaderEventArgs e = new RnifsenderHeaderEventArgs();
				e.Charset = obj._AUc();
				e._Field = field;
				e._Value = value;
				try {
					OnHeader(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired when a redirection is received from the server.
		/// </summary>
		[Description("Fired when a redirection is received from the server.")]
		public event OnRedirectHandler OnRedirect;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRedirect(string location, bool[] accept) {
			if (OnRedirect != null) {
				RnifsenderRedirectEventArgs e = new RnifsenderRedirectEventArgs();
				e.Charset = obj._AUc();
				e._Location = location;
				e._Accept = accept[0];
				try {
					OnRedirect(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Redirect event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
				// The write-back sits outside the try, so it also runs when a handler threw. Any
				// Accept change made before the throw is still returned to the engine.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		///   Fired for every cookie set by the server.
		/// </summary>
		[Description("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		/// <summary>
		/// Raised once per cookie. All six values, including the secure flag, are copied into the
		/// args without changes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie != null) {
				RnifsenderSetCookieEventArgs e = new RnifsenderSetCookieEventArgs();
				e.Charset = obj._AUc();
				e._Name = name;
				e._Value = value;
				e._Expires = expires;
				e._Domain = domain;
				e._Path = path;
				e._Secure = secure;
				try {
					OnSetCookie(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SetCookie event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				RnifsenderSSLServerAuthenticationEventArgs e = new RnifsenderSSLServerAuthenticationEventArgs();
				e.Charset = obj._AUc();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					OnSSLServerAuthentication(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
				// The handler's decision on the server certificate is returned through accept[0],
				// even when a handler threw.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <summary>
		/// Receives one progress message per step of the secure-connection setup.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				RnifsenderSSLStatusEventArgs e = new RnifsenderSSLStatusEventArgs();
				e.Charset = obj._AUc();
				e._Message = message;
				try {
					OnSSLStatus(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired when a document starts transferring (after the headers).
		/// </summary>
		[Description("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <summary>
		/// Paired with FireEndTransfer. Direction is forwarded as the engine's integer, with no
		/// enum mapping applied here.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				RnifsenderStartTransferEventArgs e = new RnifsenderStartTransferEventArgs();
				e.Charset = obj._AUc();
				e._Direction = direction;
				try {
					OnStartTransfer(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		///   Fired while a document transfers (delivers document).
		/// </summary>
		[Description("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				RnifsenderTransferEventArgs e = new RnifsenderTransferEventArgs();
				e.Charset = obj._AUc();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					OnTransfer(this, e);
				} catch (Exception ex) {
					EngineException ce = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					
					ReportEventError(ce);
					
					obj._6iA(ce);
				}
			}
		}

		/// <summary>
		/// Converts a wrapped handler failure into an Error event, using the exception's code and
		/// description. The args here do not get a Charset. An exception thrown by an Error handler
		/// is not caught here and leaves through the calling Fire method's catch block.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				RnifsenderErrorEventArgs e = new RnifsenderErrorEventArgs();
				e._ErrorCode = ce._55A();
				e._Description = ce._WZD();
				OnError(this, e);
			}
		}

		/// <summary>
		/// Raised from the worker task of PostAsync once it finishes, after asyncMethodName has
		/// been cleared.
		/// </summary>
		public event OnPostCompletedHandler PostCompleted;
		/// <summary>
		/// Raised from the worker task of SetRequestHeaderAsync once it finishes, after
		/// asyncMethodName has been cleared.
		/// </summary>
		public event OnSetRequestHeaderCompletedHandler SetRequestHeaderCompleted;
		#endregion

		#region Public Properties
		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Passes straight to the engine with no EngineException rewrapping, unlike the other
			// properties.
			get { return obj._eRe(); }
			set { obj._JHC(value); }
		}

		/// <summary>
		///   The code for this action.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The code for this action.")]
		public string ActionCode {
			// String properties from here on follow one shape: the getter casts the engine's
			// value, and any EngineException from either direction is rethrown as
			// IPWorksEDIRnifsenderException with the original as its inner source.
			get {
				try {
					return (string)(obj._Vt());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					// The value reaches the engine as given. Null and range handling are left to
					// the engine setter.
					obj._U8c(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Whether or not this message is an action message.
		/// </summary>
		[DefaultValue(false)]
		[Category("RNIFSender")]
		[Description("Whether or not this message is an action message.")]
		public bool ActionMessage {
			get {
				try {
					return (bool)(obj._NED());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._7Vc(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The name of the standard used to create this action.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The name of the standard used to create this action.")]
		public string ActionMessageStandardName {
			get {
				try {
					return (string)(obj._pk());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._iFE(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The version of the standard used to create this action.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The version of the standard used to create this action.")]
		public string ActionMessageStandardVersion {
			get {
				try {
					return (string)(obj._GDe());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._MbD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   A collection of files attached to the current RNIF message.
		/// </summary>
		[Category("RNIFSender")]
		[Description("A collection of files attached to the current RNIF message.")]
		public RNIFAttachmentList Attachments {
			get {
				try {
					// Creates a new list wrapper around the engine's attachment collection on
					// every get, so two reads return different wrapper objects over the same
					// engine data.
					return new RNIFAttachmentList(obj._pGE(), false);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}

		/// <summary>
		///   This property denotes the type of business activity.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("This property denotes the type of business activity.")]
		public string BusinessActivity {
			get {
				try {
					return (string)(obj._oWe());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._pge(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The encryption certificate of the sender.
		/// </summary>
		[Category("RNIFSender")]
		[Description("The encryption certificate of the sender.")]
		public Certificate Certificate {
			get {
				try {
					// A null handle from the engine becomes a null Certificate. Any other handle
					// gets a new Certificate wrapper on each read.
					CertificateHandle retVal = (CertificateHandle)(obj._gAE());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					// Assigning null clears the engine certificate. Otherwise the wrapper is
					// unwrapped back to its handle before being passed on.
					obj._TaA(value == null ? null : (CertificateHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}

		/// <summary>
		/// ShouldSerialize methods are the designer convention for deciding whether a property is
		/// written to generated code. Here the certificate is written only when one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() {
			if (this.Certificate != null) return true;
			return false;
		}
		
		/// <summary>
		///   Collection of cookies.
		/// </summary>
		[Category("RNIFSender")]
		[Description("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
					// Like Attachments, each get returns a fresh wrapper over the engine's cookie
					// collection.
					return new HTTPCookieList(obj._hmd(), false);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The complete XML data from the Delivery Header.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The complete XML data from the Delivery Header.")]
		public string DeliveryHeaderXML {
			get {
				try {
					return (string)(obj._oeC());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._Av(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The algorithm used to encrypt the EDI data.
		/// </summary>
		[DefaultValue("3DES")]
		[Category("RNIFSender")]
		[Description("The algorithm used to encrypt the EDI data.")]
		public string EncryptionAlgorithm {
			get {
				try {
					return (string)(obj._ue());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._O2b(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The encryption type for RNIF 2.0.
		/// </summary>
		[DefaultValue(RnifsenderEncryptionTypes.etNoEncryption)]
		[Category("RNIFSender")]
		[Description("The encryption type for RNIF 2.0.")]
		public RnifsenderEncryptionTypes EncryptionType {
			get {
				try {
					// The engine's integer is cast straight to the enum. An integer with no
					// matching member still produces an enum value rather than an error.
					return (RnifsenderEncryptionTypes)(int)(obj._FSC());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					// Sends the enum's underlying integer to the engine. This setter is not among
					// the constructor's default calls.
					obj._rOE((int)value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		[Category("RNIFSender")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// Same null-handle mapping as Certificate: no engine handle yields null, and
					// otherwise a new Firewall wrapper is created on each read.
					FirewallHandle retVal = (FirewallHandle)(obj._dWc());
					return (retVal == null) ? null : new Firewall(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._C6b(value == null ? null : (FirewallHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}

		/// <summary>
		/// The firewall settings are included in designer output only when a Firewall object is
		/// present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			if (this.Firewall != null) return true;
			return false;
		}
		
		/// <summary>
		///   The business role of the entity that originated this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The business role of the entity that originated this message.")]
		public string FromRole {
			get {
				try {
					return (string)(obj._auB());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._bRe(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The service that originated this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The service that originated this message.")]
		public string FromService {
			get {
				try {
					return (string)(obj._5NA());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._iJC(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   A universal code describing basic usage for this message.
		/// </summary>
		[DefaultValue(RnifsenderGlobalUsageCodes.gucTest)]
		[Category("RNIFSender")]
		[Description("A universal code describing basic usage for this message.")]
		public RnifsenderGlobalUsageCodes GlobalUsageCode {
			get {
				try {
					// Cast from the engine's integer as EncryptionType is, so unknown values pass
					// through unchecked.
					return (RnifsenderGlobalUsageCodes)(int)(obj._5qd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._QVe((int)value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost {
			get {
				try {
					return (string)(obj._Ozd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					// Setter for the local interface. The constructor does not seed it, so it
					// keeps the engine's initial value.
					obj._BDC(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The time at which this message was sent.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The time at which this message was sent.")]
		public string MessageDateTime {
			get {
				try {
					return (string)(obj._MNd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._tBb(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Identity of the entity receiving this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Identity of the entity receiving this message.")]
		public string MessageReceiverId {
			get {
				try {
					return (string)(obj._Aze());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._kDD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Location of the entity receiving this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Location of the entity receiving this message.")]
		public string MessageReceiverLocation {
			get {
				try {
					return (string)(obj._TxE());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._0Ge(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Identity of the entity that sent this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Identity of the entity that sent this message.")]
		public string MessageSenderId {
			get {
				try {
					return (string)(obj._1Ad());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._hge(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Location of the entity that sent this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Location of the entity that sent this message.")]
		public string MessageSenderLocation {
			get {
				try {
					return (string)(obj._vzb());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._2FD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Unique value that identifies this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Unique value that identifies this message.")]
		public string MessageTrackingId {
			get {
				try {
					return (string)(obj._5iD());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._eND(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The action code of the original message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The action code of the original message.")]
		public string OriginalActionCode {
			get {
				try {
					return (string)(obj._1bb());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._KlD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The name of the standard used to create the original message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The name of the standard used to create the original message.")]
		public string OriginalMessageStandardName {
			get {
				try {
					return (string)(obj._sDc());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._ayc(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The version of the standard used to create the original message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The version of the standard used to create the original message.")]
		public string OriginalMessageStandardVersion {
			get {
				try {
					return (string)(obj._eYA());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._bfD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Tracking identifier for the original message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Tracking identifier for the original message.")]
		public string OriginalMessageTrackingId {
			get {
				try {
					return (string)(obj._lTb());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._JDe(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Identity of the partner.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Identity of the partner.")]
		public string PartnerId {
			get {
				try {
					return (string)(obj._1gE());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._SaC(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Whether or not the partner is known.
		/// </summary>
		[DefaultValue(false)]
		[Category("RNIFSender")]
		[Description("Whether or not the partner is known.")]
		public bool PartnerKnown {
			get {
				try {
					return (bool)(obj._mSD());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._hTB(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Location of the partner.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("Location of the partner.")]
		public string PartnerLocation {
			get {
				try {
					return (string)(obj._cpE());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._4Ac(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The partner-defined PIP payload binding ID.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The partner-defined PIP payload binding ID.")]
		public string PartnerPIPBindingId {
			get {
				try {
					return (string)(obj._APE());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._KiE(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   A URL to which replies must be sent if the partner is unknown.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("A URL to which replies must be sent if the partner is unknown.")]
		public string PartnerURL {
			get {
				try {
					return (string)(obj._NKB());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._dP(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   RosettaNet PIP code of this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("RosettaNet PIP code of this message.")]
		public string PIPCode {
			get {
				try {
					return (string)(obj._jyD());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._W2c(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The Id of this PIP instance.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The Id of this PIP instance.")]
		public string PIPInstanceId {
			get {
				try {
					return (string)(obj._MBe());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._C4e(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   RosettaNet PIP version of this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("RosettaNet PIP version of this message.")]
		public string PIPVersion {
			get {
				try {
					return (string)(obj._OxC());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._SVb(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The complete XML data from the Preamble Header.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The complete XML data from the Preamble Header.")]
		public string PreambleHeaderXML {
			get {
				try {
					return (string)(obj._Ce());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._wyc(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   A set of properties related to proxy access.
		/// </summary>
		[Category("RNIFSender")]
		[Description("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					// Same mapping as Firewall: a null handle gives null, and otherwise a new
					// Proxy wrapper is built per read.
					ProxyHandle retVal = (ProxyHandle)(obj._4FE());
					return (retVal == null) ? null : new Proxy(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._6bC(value == null ? null : (ProxyHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}

		/// <summary>
		/// The proxy is written to designer output only when a Proxy object is present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			if (this.Proxy != null) return true;
			return false;
		}
		
		/// <summary>
		///   Specifies quality of service constraints for this message.
		/// </summary>
		[Category("RNIFSender")]
		[Description("Specifies quality of service constraints for this message.")]
		public QOSSpecificationList QOSSpecifications {
			get {
				try {
					// Each get returns a new list wrapper over the engine's quality-of-service
					// entries.
					return new QOSSpecificationList(obj._giE(), false);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}

		/// <summary>
		///   The public key certificate for the receipt signature.
		/// </summary>
		[Category("RNIFSender")]
		[Description("The public key certificate for the receipt signature.")]
		public Certificate ReceiptSignerCert {
			get {
				try {
					// Certificate used for the receipt signature, mapped from the handle in the
					// same way as Certificate.
					CertificateHandle retVal = (CertificateHandle)(obj._fxD());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._3Re(value == null ? null : (CertificateHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReceiptSignerCert() {
			return ReceiptSignerCert != null;
		}


		/// <summary>
		///   The encryption certificate of the recipient.
		/// </summary>
		[Category("RNIFSender")]
		[Description("The encryption certificate of the recipient.")]
		public Certificate RecipientCert {
			get {
				try {
					// Certificate the recipient is encrypted for, mapped the same way.
					CertificateHandle retVal = (CertificateHandle)(obj._G5E());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._7cc(value == null ? null : (CertificateHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientCert() {
			return RecipientCert != null;
		}


		/// <summary>
		///   This property is used to retrieve synchronous reply message content.
		/// </summary>
		[Category("RNIFSender")]
		[Description("This property is used to retrieve synchronous reply message content.")]
		public byte[] ReplyDataB {
			// Read-only raw bytes of the synchronous reply, returned as the engine supplies them.
			get {
				try {
					return (byte[])(obj._fqb());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   This property is used to retrieve synchronous reply message content.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("This property is used to retrieve synchronous reply message content.")]
		public string ReplyData {
			// Reads the same engine bytes as ReplyDataB and decodes them with the charset the
			// events receive as Charset. The two properties therefore always reflect one
			// underlying reply.
			get {
				try {
					return TextConverter._5ZD(obj._fqb(), obj._AUc());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   This property is used to retrieve headers from synchronous reply messages.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("This property is used to retrieve headers from synchronous reply messages.")]
		public string ReplyHeaders {
			get {
				try {
					// Read-only; there is no setter, and Reset and ResetHeaders are separate
					// engine calls.
					return (string)(obj._b4());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Whether or not this message is a reply to another message.
		/// </summary>
		[DefaultValue(false)]
		[Category("RNIFSender")]
		[Description("Whether or not this message is a reply to another message.")]
		public bool ReplyMessage {
			get {
				try {
					return (bool)(obj._cxd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._l8c(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Requested response type. Available only in RNIF 2.0.
		/// </summary>
		[DefaultValue(RnifsenderResponseTypes.rtSync)]
		[Category("RNIFSender")]
		[Description("Requested response type. Available only in RNIF 2.0.")]
		public RnifsenderResponseTypes ResponseType {
			get {
				try {
					// Cast from the engine integer with no range check, the same as the other enum
					// properties.
					return (RnifsenderResponseTypes)(int)(obj._cg());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._vk((int)value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The RNIF Standard Version used to generate this message.
		/// </summary>
		[DefaultValue(RnifsenderRNIFVersions.v1)]
		[Category("RNIFSender")]
		[Description("The RNIF Standard Version used to generate this message.")]
		public RnifsenderRNIFVersions RNIFVersion {
			get {
				try {
					// Cast from the engine integer. The DefaultValue attribute declares v1, but
					// the constructor does not call the setter below.
					return (RnifsenderRNIFVersions)(int)(obj._Saf());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._ySD((int)value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Indicates that security is required when forwarding this message.
		/// </summary>
		[DefaultValue(false)]
		[Category("RNIFSender")]
		[Description("Indicates that security is required when forwarding this message.")]
		public bool SecureTransportRequired {
			get {
				try {
					return (bool)(obj._ntd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._9jD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The PIP message data.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The PIP message data.")]
		public string ServiceContent {
			get {
				try {
					return (string)(obj._Emd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._kmb(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The complete XML data from the Service Header.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The complete XML data from the Service Header.")]
		public string ServiceHeaderXML {
			get {
				try {
					return (string)(obj._oLD());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._78e(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The code for this signal.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The code for this signal.")]
		public string SignalCode {
			get {
				try {
					return (string)(obj._4qd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._tRd(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Whether or not this message is a signal.
		/// </summary>
		[DefaultValue(false)]
		[Category("RNIFSender")]
		[Description("Whether or not this message is a signal.")]
		public bool SignalMessage {
			get {
				try {
					return (bool)(obj._Xyd());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._ZEb(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The version of this signal.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The version of this signal.")]
		public string SignalVersion {
			get {
				try {
					return (string)(obj._VTb());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._cUD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Signature algorithm to be used in outgoing messages.
		/// </summary>
		[DefaultValue("sha-256")]
		[Category("RNIFSender")]
		[Description("Signature algorithm to be used in outgoing messages.")]
		public string SignatureAlgorithm {
			get {
				try {
					return (string)(obj._ybD());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._SHe(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Contains the certificate to use when signing messages.
		/// </summary>
		[Category("RNIFSender")]
		[Description("Contains the certificate to use when signing messages.")]
		public Certificate SignerCert {
			get {
				try {
					// Signing certificate, mapped from its handle like the other certificate
					// properties.
					CertificateHandle retVal = (CertificateHandle)(obj._JYE());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._1kb(value == null ? null : (CertificateHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() {
			return SignerCert != null;
		}


		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("RNIFSender")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// A non-null value here is passed to the engine as the server certificate to
					// accept. It is mapped like the other certificate properties.
					CertificateHandle retVal = (CertificateHandle)(obj._Fpb());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._zZb(value == null ? null : (CertificateHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}


		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("RNIFSender")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					// Client certificate for the secure handshake, mapped like the other
					// certificate properties.
					CertificateHandle retVal = (CertificateHandle)(obj._m0c());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._bsd(value == null ? null : (CertificateHandle)value.Unwrap());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}


		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		[Category("RNIFSender")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					// Read-only; this reports the certificate from the last connection as the
					// engine holds it.
					CertificateHandle retVal = (CertificateHandle)(obj._cD());
					return (retVal == null) ? null : new Certificate(retVal);
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		/// Always false, because this value comes from a connection and has no setter, so the
		/// designer never writes it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}


		/// <summary>
		///   The name of the standard used to create this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The name of the standard used to create this message.")]
		public string StandardName {
			get {
				try {
					return (string)(obj._cV());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._ape(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The version of the standard used to create this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The version of the standard used to create this message.")]
		public string StandardVersion {
			get {
				try {
					return (string)(obj._1id());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._Ahd(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   A timeout for the component.
		/// </summary>
		[DefaultValue(60)]
		[Category("RNIFSender")]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// The constructor seeds 60 through _X8c. The value is passed back and forth as
					// a plain int with no checks in this class.
					return (int)(obj._SUC());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._X8c(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The role of the entity receiving this message.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The role of the entity receiving this message.")]
		public string ToRole {
			get {
				try {
					return (string)(obj._poe());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._ak(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The service for which this message is bound.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The service for which this message is bound.")]
		public string ToService {
			get {
				try {
					return (string)(obj._S3d());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._pyd(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   The URL to which requests are sent.
		/// </summary>
		[DefaultValue("")]
		[Category("RNIFSender")]
		[Description("The URL to which requests are sent.")]
		public string URL {
			get {
				try {
					return (string)(obj._V2D());
				}
				catch(EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
			set {
				try {
					obj._BkD(value);
				}
				catch (EngineException ex) {
					throw new IPWorksEDIRnifsenderException(ex);
				}
			}
		}
		
		/// <summary>
		///   Sets or queries an implementation-specific setting.
		/// </summary>
		public string Config(string configurationString) {
			// These four keys are answered locally before any license check runs, so they work
			// even while rtk_pass is false. The string comparisons are exact and case-sensitive,
			// so "nodeid" is forwarded to the engine instead.
			if (configurationString == "NodeID") {
				return NodeIdentity._9iE();
			}
			if (configurationString == "BuildInfo") {
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion") {
				return "20";
			}
			if (configurationString == "LicenseInfo") {
				// Reports license details for the current rtk. It passes the same 89 and type used
				// by DoLicenseCheck, plus an empty final argument.
				return LicenseManager._pKc(89, typeof(Rnifsender), rtk, "");
			}
			// Any other key triggers the deferred license check once, then goes to the engine
			// unchanged.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			
			try {
				return (string)(obj._s5E(configurationString));
			}
			catch(EngineException ex) {
				throw new IPWorksEDIRnifsenderException(ex);
			}
		}

		#endregion
		
		#region Public Methods

		/// <summary>
		/// Runs the deferred license check on first use, then performs the send synchronously on
		/// the calling thread. Events fire during the call through the Fire methods.
		/// </summary>
		public void Post() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj._bcB();
			}
			catch(EngineException ex) {
				throw new IPWorksEDIRnifsenderException(ex);
			}
		}

		/// <summary>
		/// The license check and the busy check both run on the calling thread before the task
		/// starts. A license problem or a concurrent call therefore surfaces at once, not through
		/// the returned Task.
		/// </summary>
		public Task PostAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			// Throws InvalidOperationException while either async method is still running. The
			// message names the pending one.
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "PostAsync";
			
			// Runs the same engine call as Post on a thread-pool thread. Events raised during the
			// send run on that thread as well.
			return Task.Run(() => {
				EngineException ex = null;

				try {
					obj._bcB();
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					// Cleared before PostCompleted is raised, so a handler can start another async
					// call without hitting the busy check.
					asyncMethodName = "";
					if (PostCompleted != null) {
						RnifsenderAsyncCompletedEventArgs args = new RnifsenderAsyncCompletedEventArgs();
						// On success, ErrorCode and Description keep the args' defaults. On
						// failure, they carry the engine exception's code and text.
						if (ex != null) {
							args._ErrorCode = ex._55A();
							args._Description = ex._WZD();
						}

						PostCompleted(this, args);
					}
				}
			});
		}

		/// <summary>
		/// Applies the deferred license check, then calls the engine's _IAD. Any EngineException is
		/// rewrapped like the property errors.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj._IAD();
			}
			catch(EngineException ex) {
				throw new IPWorksEDIRnifsenderException(ex);
			}
		}

		/// <summary>
		/// Applies the deferred license check, then calls the engine's _tc.
		/// </summary>
		public void ResetHeaders() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj._tc();
			}
			catch(EngineException ex) {
				throw new IPWorksEDIRnifsenderException(ex);
			}
		}

		/// <summary>
		/// Passes the header name and value to the engine's _dOC unchanged, after the deferred
		/// license check.
		/// </summary>
		public void SetRequestHeader(string header, string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			try {
				obj._dOC(header, value);
			}
			catch(EngineException ex) {
				throw new IPWorksEDIRnifsenderException(ex);
			}
		}

		/// <summary>
		/// Mirrors PostAsync: it uses the same busy slot, captures engine errors for the completion
		/// event instead of faulting the Task, and clears the slot before notifying.
		/// </summary>
		public Task SetRequestHeaderAsync(string header, string value) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}

			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SetRequestHeaderAsync";
			
			// header and value are captured by the lambda and passed to _dOC on the worker thread
			// exactly as given.
			return Task.Run(() => {
				EngineException ex = null;

				try {
					obj._dOC(header, value);
				}
				catch (EngineException e) {
					ex = e;
				}
				finally {
					asyncMethodName = "";
					if (SetRequestHeaderCompleted != null) {
						RnifsenderAsyncCompletedEventArgs args = new RnifsenderAsyncCompletedEventArgs();
						if (ex != null) {
							args._ErrorCode = ex._55A();
							args._Description = ex._WZD();
						}

						SetRequestHeaderCompleted(this, args);
					}
				}
			});
		}

		#endregion


		#region Event Handler Delegates

		/// <summary>
		/// Every handler delegate takes the component as sender plus the matching args type. Both
		/// async completion events share RnifsenderAsyncCompletedEventArgs.
		/// </summary>
		public delegate void OnConnectedHandler(object sender, RnifsenderConnectedEventArgs e);
		public delegate void OnDisconnectedHandler(object sender, RnifsenderDisconnectedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, RnifsenderEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, RnifsenderErrorEventArgs e);
		public delegate void OnHeaderHandler(object sender, RnifsenderHeaderEventArgs e);
		public delegate void OnPostCompletedHandler(object sender, RnifsenderAsyncCompletedEventArgs e);
		public delegate void OnRedirectHandler(object sender, RnifsenderRedirectEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, RnifsenderSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, RnifsenderSSLStatusEventArgs e);
		public delegate void OnSetCookieHandler(object sender, RnifsenderSetCookieEventArgs e);
		public delegate void OnSetRequestHeaderCompletedHandler(object sender, RnifsenderAsyncCompletedEventArgs e);
		public delegate void OnStartTransferHandler(object sender, RnifsenderStartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, RnifsenderTransferEventArgs e);

		#endregion
	}
}
