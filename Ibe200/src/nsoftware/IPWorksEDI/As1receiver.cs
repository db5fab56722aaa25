/*
 * Exposes an AS1 receiving component whose state and work live in one engine object, ng, created
 * in the constructor and released in Dispose. Properties and methods forward to ng and rethrow any
 * EngineException as the component's own exception type, while ng reports progress back through
 * the public Fire* methods, which wrap arguments and raise the matching events. Each operation
 * method, and Config for keys it does not answer itself, first runs the license check once,
 * guarded by rtk_pass. The *Async methods run the same ng call on a thread-pool task, refuse to
 * start while another is pending, and report the outcome through a matching Completed event
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// The constructor hands this instance to ng, and the class implements ITransferEvents2 and
/// IBaseEvents, so ng gets a reference through which it can reach the public Fire* methods below.
/// </summary>
public class As1receiver : System.ComponentModel.Component, ITransferEvents2, IBaseEvents { 

	static As1receiver() {
	}
	/// <summary>
	/// Holds every setting and result this component exposes. It is created once in the string
	/// constructor, which every other constructor chains to, and disposed in MyDispose, so nothing
	/// replaces it during the component's lifetime.
	/// </summary>
	private MdnSender ng;
	/// <summary>
	/// Created only to be passed to ng at construction; this class never locks on it itself.
	/// </summary>
	private object lockObj;
	/// <summary>
	/// Runtime license key. It is set by the string constructor or the RuntimeLicense setter,
	/// filled in by the RuntimeLicense getter when empty, and passed to LicenseManager by
	/// DoLicenseCheck and by Config("LicenseInfo").
	/// </summary>
	private string key;
	/// <summary>
	/// Starts false and is set true after the first DoLicenseCheck, so every later operation skips
	/// the check. It becomes true whether the check succeeded or caught a LicenseException.
	/// </summary>
	private bool rtk_pass;
	private static bool IsAndroid;

	private static System.Reflection.Assembly UIAssembly;

			private object uiContext;
			/// <summary>
			/// Chains to the string constructor with "", so no key is stored and the license check
			/// runs on the first operation rather than here.
			/// </summary>
			public As1receiver() : this("") {
			}

			/// <summary>
			/// The chained constructor runs first, so ng already exists and is configured before
			/// the context is recorded.
			/// </summary>
			public As1receiver(Object context) : this("") {
				uiContext = context;
			}
		/// <summary>
		/// Name of the *Async operation now running, or "" when none is. Each *Async method throws
		/// while it is non-empty and its task clears it in a finally block. The synchronous methods
		/// never read it.
		/// </summary>
		private string asyncMethodName = "";
		/// <summary>
		/// Sets every ng value this component exposes to an empty or starting value. An
		/// EngineException during this setup is swallowed, so construction still succeeds and ng
		/// keeps whatever values were set before the failure.
		/// </summary>
		public As1receiver(string rtk) {
			try {
				// Must be created before ng because ng receives it as a constructor argument.
				lockObj = new object();
				ng = new MdnSender(this, lockObj);
				ng.SetRecipientAddress("");
				ng.SetLogDirectory("");
				ng.SetDefaultHost("");
				ng.SetPopPath("");
				// An empty array rather than null, so Request and RequestB read as empty until the
				// caller assigns a request.
				ng.SetRequestData(new byte[0]);
				ng.SetHeadersFromText("");
				ng.SetSenderAddress("");
				// The SSLStartMode setter writes through this same SetTimeouts call, so this gives
				// that property its starting integer value of 3.
				ng.SetTimeouts(3);
				ng.SetPopFilter("");

			} catch(EngineException) {} 
			// A null or empty rtk stores nothing and leaves rtk_pass false, deferring the check to
			// the first operation method or Config call.
			if (rtk!=null && rtk.Length>0) {
				key = rtk;
			DoLicenseCheck();
			rtk_pass = true;
			}
		}
		/// <summary>
		/// Called from Dispose(bool) whatever the disposing flag is, so ng is released on both
		/// paths.
		/// </summary>
		private void MyDispose() {
			ng.Dispose();
		}
		/// <summary>
		/// The finally lets Component's own disposal run even when ng.Dispose throws; that
		/// exception still reaches the caller afterwards.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try{
				MyDispose();
			}finally{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Checks key against LicenseManager for this type. A LicenseException is not rethrown: its
		/// message goes to ShowTrialDialog and rtk_pass is set, so the caller carries on with the
		/// operation it was guarding. Exception types other than LicenseException propagate to the
		/// caller.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(96, typeof(As1receiver), key);
			} catch (LicenseException sm) {
				string lic = "IPWorks EDI 2020 (As1receiver)";
				string msg = sm.Message;
				ShowTrialDialog(msg, lic);
				rtk_pass = true;
			}
			return;
		}

		/// <summary>
		/// Returns without using either argument.
		/// </summary>
		private void ShowTrialDialog(string error, string title) {
			return;
		}

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("AS1Receiver")]
		[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// Returns a stored non-empty key unchanged. Otherwise it asks LicenseManager for one
			// and caches the result in key, so only the first read with an empty key does that
			// lookup. Any exception from the lookup is swallowed, and a null key is reported as
			// "".
			get {
				if (key!=null && key.Length>0) {
					return key;
				} else {
				try {
				int licenseState = 0;
				key = LicenseManager.GetRuntimeLicense(96, typeof(As1receiver), ref licenseState);
			} catch (System.Exception) {
			}}
				return key == null ? "" : key;
			}
			// A null or empty value is ignored and the current key kept. The value "-" clears it:
			// the first branch stores "-" (it is non-empty), then the second replaces it with
			// null, so the next read of the getter fetches a key from LicenseManager again.
			set {
				if (value!=null && value.Length>0) {
					key = value;
				}
				if (value == "-") {
					key = null;
				}
			}
		}

	/// <summary>Information about the component. Click to visit the product web page.</summary>
	[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
	[System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.vendor.example")]
	public string About {
		// Returns a fixed build string; the setter below discards whatever is assigned.
		get {
			return "IPWorks EDI 2020 [Build 8162]";
		}
		set {}
	}

		public delegate void OnConnectionStatusHandler(System.Object sender, As1receiverConnectionStatusEventArgs e);
		/// <summary>Fired to indicate changes in connection state.</summary>
		[System.ComponentModel.Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		/// <summary>
		/// Raised on behalf of ng. When a handler throws, the exception is wrapped with code -1 and
		/// a message naming the event, raised again through OnError by ReportEventError, and
		/// recorded on ng with SetEventError; it does not propagate out of this method. The other
		/// Fire* methods below follow this same pattern.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			// With no subscriber nothing is built, so ng.GetCharset is not even called.
			if (OnConnectionStatus != null) {
				As1receiverConnectionStatusEventArgs e = new As1receiverConnectionStatusEventArgs();
				// The charset is read from ng at the moment of firing, so if it changes between
				// events each event carries the value current when it fired.
				e.Charset = ng.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
			try { OnConnectionStatus(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnEndTransferHandler(System.Object sender, As1receiverEndTransferEventArgs e);
		/// <summary>Fired when the message text completes transferring.</summary>
		[System.ComponentModel.Description("Fired when the message text completes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary>
		/// Carries no data beyond the charset; it pairs with FireStartTransfer around a transfer.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndTransfer() {
			if (OnEndTransfer != null) {
				As1receiverEndTransferEventArgs e = new As1receiverEndTransferEventArgs();
				e.Charset = ng.GetCharset();
			try { OnEndTransfer(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnErrorHandler(System.Object sender, As1receiverErrorEventArgs e);
		/// <summary>Information about errors during data delivery.</summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Unlike the other Fire* methods, an exception from an OnError handler goes only to
		/// ng.SetEventError and not through ReportEventError, which would invoke the same OnError
		/// handlers again.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				As1receiverErrorEventArgs e = new As1receiverErrorEventArgs();
				e.Charset = ng.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
			try { OnError(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message); ng.SetEventError(error); }
			}
		}

		public delegate void OnHeaderHandler(System.Object sender, As1receiverHeaderEventArgs e);
		/// <summary>Fired for every message header being retrieved.</summary>
		[System.ComponentModel.Description("Fired for every message header being retrieved.")]
		public event OnHeaderHandler OnHeader;
		/// <summary>
		/// Raised once per header ng reports; field and value are copied into the args unchanged.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				As1receiverHeaderEventArgs e = new As1receiverHeaderEventArgs();
				e.Charset = ng.GetCharset();
				e._Field = field;
				e._Value = value;
			try { OnHeader(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}
		public delegate void OnLogHandler(System.Object sender, As1receiverLogEventArgs e);
		/// <summary>Fired with log information while processing a message.</summary>
		[System.ComponentModel.Description("Fired with log information while processing a message.")]
		public event OnLogHandler OnLog;
		/// <summary>
		/// The log message travels as raw bytes in _LogMessageB; the charset set on the args is
		/// what any text conversion of those bytes would use.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireLog(string logType, byte[] logMessage) {
			if (OnLog != null) {
				As1receiverLogEventArgs e = new As1receiverLogEventArgs();
				e.Charset = ng.GetCharset();
				e._LogType = logType;
				e._LogMessageB = logMessage;
			try { OnLog(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnPITrailHandler(System.Object sender, As1receiverPITrailEventArgs e);
		/// <summary>Traces the commands sent to the mail server, and the respective replies.</summary>
		[System.ComponentModel.Description("Traces the commands sent to the mail server, and the respective replies.")]
		public event OnPITrailHandler OnPITrail;
		/// <summary>
		/// direction is passed through as ng supplies it; this method gives it no meaning.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FirePITrail(int direction, string message) {
			if (OnPITrail != null) {
				As1receiverPITrailEventArgs e = new As1receiverPITrailEventArgs();
				e.Charset = ng.GetCharset();
				e._Direction = direction;
				e._Message = message;
			try { OnPITrail(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnSignerCertInfoHandler(System.Object sender, As1receiverSignerCertInfoEventArgs e);
		/// <summary>Fired during verification of the signed message.</summary>
		[System.ComponentModel.Description("Fired during verification of the signed message.")]
		public event OnSignerCertInfoHandler OnSignerCertInfo;
		/// <summary>
		/// The encoded certificate is passed as a byte array alongside its issuer, serial number
		/// and subject key identifier, all exactly as ng supplies them.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded) {
			if (OnSignerCertInfo != null) {
				As1receiverSignerCertInfoEventArgs e = new As1receiverSignerCertInfoEventArgs();
				e.Charset = ng.GetCharset();
				e._Issuer = issuer;
				e._SerialNumber = serialNumber;
				e._SubjectKeyIdentifier = subjectKeyIdentifier;
				e._CertEncodedB = certEncoded;
			try { OnSignerCertInfo(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the SignerCertInfo event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnSSLServerAuthenticationHandler(System.Object sender, As1receiverSSLServerAuthenticationEventArgs e);
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>
		/// accept is an in/out parameter: element 0 seeds the handler's Accept value and receives
		/// the handler's decision afterwards. accept must be non-null with at least one element, or
		/// indexing it throws before any handler runs.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				As1receiverSSLServerAuthenticationEventArgs e = new As1receiverSSLServerAuthenticationEventArgs();
				e.Charset = ng.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
			try { OnSSLServerAuthentication(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
				// Runs after the catch, so whatever Accept holds is written back even when the
				// handler threw, including a value it set before failing.
				accept[0] = e._Accept;
			}
		}

		public delegate void OnSSLStatusHandler(System.Object sender, As1receiverSSLStatusEventArgs e);
		/// <summary>Shows the progress of the secure connection.</summary>
		[System.ComponentModel.Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				As1receiverSSLStatusEventArgs e = new As1receiverSSLStatusEventArgs();
				e.Charset = ng.GetCharset();
				e._Message = message;
			try { OnSSLStatus(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnStartTransferHandler(System.Object sender, As1receiverStartTransferEventArgs e);
		/// <summary>Fired when the message text starts transferring (on either a send or receive).</summary>
		[System.ComponentModel.Description("Fired when the message text starts transferring (on either a send or receive).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <summary>
		/// Carries no data beyond the charset; ng is expected to pair it with FireEndTransfer.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartTransfer() {
			if (OnStartTransfer != null) {
				As1receiverStartTransferEventArgs e = new As1receiverStartTransferEventArgs();
				e.Charset = ng.GetCharset();
			try { OnStartTransfer(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		public delegate void OnTransferHandler(System.Object sender, As1receiverTransferEventArgs e);
		/// <summary>Fired while the message text gets transferred to or from MailServer .</summary>
		[System.ComponentModel.Description("Fired while the message text gets transferred to or from MailServer .")]
		public event OnTransferHandler OnTransfer;
		/// <summary>
		/// bytesTransferred is passed as ng supplies it; this method neither adds to it nor checks
		/// its range.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireTransfer(long bytesTransferred) {
			if (OnTransfer != null) {
				As1receiverTransferEventArgs e = new As1receiverTransferEventArgs();
				e.Charset = ng.GetCharset();
				e._BytesTransferred = bytesTransferred;
			try { OnTransfer(this, e); }
				catch (Exception ex) { EngineException error = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message); ReportEventError(error); ng.SetEventError(error); }
			}
		}

		/// <summary>
		/// Turns a wrapped handler exception into an OnError event using its code and description;
		/// unlike the Fire* methods it sets no Charset. It has no try block, so if an OnError
		/// handler throws here, that exception leaves the calling Fire* method's catch block before
		/// ng.SetEventError runs.
		/// </summary>
		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
					As1receiverErrorEventArgs ee = new As1receiverErrorEventArgs();
					ee._ErrorCode = ce.GetCode();
					ee._Description = ce.GetDescription();
					OnError(this, ee);
			}
		}

		/// <summary>
		/// Each Completed event is raised from the thread-pool task of the matching *Async method,
		/// after asyncMethodName has been cleared. ErrorCode and Description are filled only when
		/// ng threw an EngineException; otherwise they keep their defaults.
		/// </summary>
		public delegate void OnConnectCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnConnectCompletedHandler ConnectCompleted;
		public delegate void OnCreateMDNReceiptCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnCreateMDNReceiptCompletedHandler CreateMDNReceiptCompleted;
		public delegate void OnDeleteMessageCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnDeleteMessageCompletedHandler DeleteMessageCompleted;
		public delegate void OnDisconnectCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnDisconnectCompletedHandler DisconnectCompleted;
		public delegate void OnParseRequestCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnParseRequestCompletedHandler ParseRequestCompleted;
		public delegate void OnProcessQueueCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnProcessQueueCompletedHandler ProcessQueueCompleted;
		public delegate void OnProcessRequestCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnProcessRequestCompletedHandler ProcessRequestCompleted;
		public delegate void OnQueueCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnQueueCompletedHandler QueueCompleted;
		public delegate void OnReadRequestCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnReadRequestCompletedHandler ReadRequestCompleted;
		public delegate void OnSendResponseCompletedHandler(System.Object sender, As1receiverAsyncCompletedEventArgs e);
		public event OnSendResponseCompletedHandler SendResponseCompleted;

		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Stored on ng and returned from it; nothing in this class locks on it.
			get {
				 return ng.GetSyncRoot();
			}
			set {
				ng.SetSyncRoot(value);
			}
		}

	/// <summary>Collection of files attached to the current message.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("Collection of files attached to the current message.")]
	public EDIAttachmentList Attachments {
		// Builds a new EDIAttachmentList wrapper around ng's collection on every read, so two
		// reads return two different wrapper objects.
		get {
			try {
				return new EDIAttachmentList(ng.GetAttachments(), true);
			}catch(EngineException ce){
				// Each property accessor here converts EngineException into the component's own
				// exception type; other exception types pass through unwrapped.
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The decryption and receipt signing certificate.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The decryption and receipt signing certificate.")]
	public Certificate Certificate {
		// A null handle from ng becomes null; otherwise a new Certificate wrapper is created on
		// every read.
		get {
			try{
				CertificateHandle handle = ng.GetSigningCert();
				if (handle == null) {
					return null;
				}
				return new Certificate(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// Assigning null clears the certificate on ng; a non-null value is unwrapped to its handle
		// before being passed on.
		set {
			try{
				ng.SetSigningCert(value != null ? value.Unwrap() : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	/// <summary>
	/// Looked up by the designer through the ShouldSerialize naming pattern; it reads Certificate,
	/// so an engine failure here surfaces as the wrapped exception.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeCertificate() {
		return (this.Certificate != null);
	}

	/// <summary>The compression format used on the incoming message.</summary>
	[System.ComponentModel.DefaultValue(As1receiverCompressionFormats.cfNone)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The compression format used on the incoming message.")]
	public As1receiverCompressionFormats CompressionFormat {
		get {
			try{
				// The integer from ng is cast with no range check, so a value outside
				// As1receiverCompressionFormats comes back as an unnamed enum value rather than an
				// error.
				return (As1receiverCompressionFormats) ng.GetCompressionType();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>Shows whether the component is connected.</summary>
	[System.ComponentModel.DefaultValue(false)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("Shows whether the component is connected.")]
	public bool Connected {
		get {
			try{
				// Reports ng.IsPopConnected each time it is read; nothing is cached here.
				return ng.IsPopConnected();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// Passes the flag to ng.SetPopFlag; it does not call Connect or Disconnect, so their
		// license check does not run on this path.
		set {
			try{
				ng.SetPopFlag(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The EDI data sent in Request .</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The EDI data sent in Request .")]
	public EDIData EDIData {
		// Read-only; a null handle becomes null, otherwise a new EDIData wrapper is built on every
		// read.
		get {
			try{
				MimePart2 handle = ng.GetSettingsStore();
				if (handle == null) {
					return null;
				}
				return new EDIData(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	/// <summary>
	/// Always false, so the designer never persists EDIData.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeEDIData() {
		return false;
	}

	/// <summary>A set of properties related to firewall access.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		// A null handle becomes null; otherwise a new Firewall wrapper is built on every read, so
		// changes must be made through the wrapper returned or by assigning one back.
		get {
			try{
				FirewallHandle handle = ng.GetSslSettings();
				if (handle == null) {
					return null;
				}
				return new Firewall(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// A null value passes null to ng; otherwise the wrapper is unwrapped to its handle.
		set {
			try{
				ng.SetSslSettings(value != null ? value.Unwrap() : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() {
		return (this.Firewall != null);
	}

	/// <summary>The sender of the original message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The sender of the original message.")]
	public string From {
		// Reads through ReadRecipientAddress and writes through SetRecipientAddress; the
		// constructor set it to "".
		get {
			try{
				return ng.ReadRecipientAddress();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetRecipientAddress(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	public string LocalHost {
		// Stored on ng through GetPassword and SetPassword; unlike most settings, the constructor
		// does not initialise it.
		get {
			try{
				return ng.GetPassword();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetPassword(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The path to a directory for logging.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The path to a directory for logging.")]
	public string LogDirectory {
		// Written with SetLogDirectory, which the constructor set to "", and read back through
		// GetLogFileText.
		get {
			try{
				return ng.GetLogFileText();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetLogDirectory(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The log file written.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The log file written.")]
	public string LogFile {
		// Read-only; the value comes from ng.GetLogText on every read.
		get {
			try{
				return ng.GetLogText();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The value of the Cc header of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The value of the Cc header of the mail message.")]
	public string MailMessageCc {
		// The MailMessage* getters are read-only views of whatever ng holds after
		// MailMessageNumber's setter has called RetrievePopMessage; each read asks ng again, so no
		// value is cached here.
		get {
			try{
				return ng.GetPopStatus();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The number of messages waiting in the mailbox.</summary>
	[System.ComponentModel.DefaultValue(0)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The number of messages waiting in the mailbox.")]
	public int MailMessageCount {
		// Comes straight from ng.GetPopMessageCount with no adjustment.
		get {
			try{
				return ng.GetPopMessageCount();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The message date for the currently selected message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The message date for the currently selected message.")]
	public string MailMessageDate {
		get {
			try{
				return ng.GetPopLastLine();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The sender of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The sender of the mail message.")]
	public string MailMessageFrom {
		get {
			try{
				return ng.GetPopSenderHeader();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The message headers for the currently selected message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The message headers for the currently selected message.")]
	public string MailMessageHeaders {
		get {
			try{
				return ng.GetPopMailboxName();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The message number on the incoming mail server.</summary>
	[System.ComponentModel.DefaultValue(0)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The message number on the incoming mail server.")]
	public int MailMessageNumber {
		// Reads through ng.GetPopMessageSize.
		get {
			try{
				return ng.GetPopMessageSize();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// Assigning calls ng.RetrievePopMessage, so setting this property does engine work and can
		// fail with the wrapped exception rather than simply storing a number.
		set {
			try{
				ng.RetrievePopMessage(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The value of the ReplyTo header of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The value of the ReplyTo header of the mail message.")]
	public string MailMessageReplyTo {
		get {
			try{
				return ng.GetPopMessageUid();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The size of the mail message.</summary>
	[System.ComponentModel.DefaultValue(0)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The size of the mail message.")]
	public int MailMessageSize {
		// Comes straight from ng.GetPopMessageOctets with no adjustment.
		get {
			try{
				return ng.GetPopMessageOctets();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The subject of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The subject of the mail message.")]
	public string MailMessageSubject {
		get {
			try{
				return ng.GetPopMessageId();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The text of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The text of the mail message.")]
	public string MailMessageText {
		get {
			try{
				return ng.GetPopMessageText();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The recipient of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The recipient of the mail message.")]
	public string MailMessageTo {
		get {
			try{
				return ng.GetPopFromHeader();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The unique id of the mail message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The unique id of the mail message.")]
	public string MailMessageUID {
		get {
			try{
				return ng.GetPopSubject();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The address of your mail server.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The address of your mail server.")]
	public string MailServer {
		// Read and written through GetDefaultHost and SetDefaultHost; the constructor set it to
		// "".
		get {
			try{
				return ng.GetDefaultHost();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetDefaultHost(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The MDN-based receipt generated by the component.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The MDN-based receipt generated by the component.")]
	public MDNReceipt MDNReceipt {
		// A null handle becomes null; otherwise a new MDNReceipt wrapper is built on every read.
		get {
			try{
				MdnMessage handle = ng.GetReceipt();
				if (handle == null) {
					return null;
				}
				return new MDNReceipt(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// Null clears the receipt on ng; a non-null value is unwrapped to its handle first.
		set {
			try{
				ng.SetReceipt(value != null ? value.Unwrap() : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	/// <summary>
	/// Reads MDNReceipt, so an engine failure here surfaces as the wrapped exception.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeMDNReceipt() {
		return (this.MDNReceipt != null);
	}

	/// <summary>The recipient for the Message Disposition Notification (MDN).</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The recipient for the Message Disposition Notification (MDN).")]
	public string MDNTo {
		// Read-only; callers cannot assign it through this component.
		get {
			try{
				return ng.GetSmtpSubjectPlaceholder();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The message ID of the incoming message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The message ID of the incoming message.")]
	public string MessageId {
		// Read-only; it comes from ng.GetMessageIdHeader.
		get {
			try{
				return ng.GetMessageIdHeader();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The password for your incoming mail server.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The password for your incoming mail server.")]
	public string Password {
		// Stored on ng through GetPopPath and SetPopPath; the constructor set it to "".
		get {
			try{
				return ng.GetPopPath();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetPopPath(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The AS1 request to be processed.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The AS1 request to be processed.")]
	public byte[] RequestB {
		// Returns the array ng hands back.
		get {
			try{
				return ng.GetRequestData();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// The caller's array is cloned before ng receives it, so later changes to that array do
		// not reach the stored request; null is passed through as null.
		set {
			try{
				ng.SetRequestData(value != null ? ((byte[]) value.Clone()) : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The AS1 request to be processed.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The AS1 request to be processed.")]
	public string Request {
		// Decodes the same bytes as RequestB using ng's current charset at each read, so changing
		// the charset between a set and a get changes the text returned.
		get {
			try{
				return TextConverter.BytesToString(ng.GetRequestData(), ng.GetCharset());
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// Encodes with ng's current charset and replaces the bytes RequestB returns; assigning
		// either property overwrites the other.
		set {
			try{
				ng.SetRequestData(TextConverter.StringToBytes(value, ng.GetCharset()));
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	/// <summary>
	/// Stores only a slice of value: for example offset 4 and length 10 keep bytes 4 through 13.
	/// Any range checking is left to StringUtil.CopyRange.
	/// </summary>
	public void SetRequest(byte[] value, int offset, int length) {
		try{
			ng.SetRequestData(StringUtil.CopyRange(value, offset, length));
		}catch(EngineException ce){
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}

	/// <summary>The headers in the AS1 request.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The headers in the AS1 request.")]
	public HeaderList RequestHeaders {
		// Builds a new HeaderList over ng's headers on every read, with false as its second
		// argument where Attachments passes true.
		get {
			try{
				return new HeaderList(ng.GetHeaders(), false);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The headers in the AS1 request.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The headers in the AS1 request.")]
	public string RequestHeadersString {
		// Text form of the request headers from ng.GetHeaderText.
		get {
			try{
				return ng.GetHeaderText();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// The text is handed to ng.SetHeadersFromText; the constructor set it to "".
		set {
			try{
				ng.SetHeadersFromText(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The result of invoking ParseRequest .</summary>
	[System.ComponentModel.DefaultValue(0)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The result of invoking ParseRequest .")]
	public int ScanResult {
		// Read-only integer from ng.GetProcessingFlags, passed back unchanged.
		get {
			try{
				return ng.GetProcessingFlags();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The recipient of the original message.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The recipient of the original message.")]
	public string SendTo {
		// Reads through ReadSenderAddress and writes through SetSenderAddress; the constructor set
		// it to "".
		get {
			try{
				return ng.ReadSenderAddress();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetSenderAddress(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>Your trading partner's certificate.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("Your trading partner's certificate.")]
	public Certificate SignerCert {
		// Backed by ng's GetEncryptionCert and SetEncryptionCert; a null handle becomes null and
		// each read builds a new wrapper.
		get {
			try{
				CertificateHandle handle = ng.GetEncryptionCert();
				if (handle == null) {
					return null;
				}
				return new Certificate(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetEncryptionCert(value != null ? value.Unwrap() : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	/// <summary>
	/// Reads SignerCert, so an engine failure here surfaces as the wrapped exception.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSignerCert() {
		return (SignerCert != null);
	}

	/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		// Backed by ng's GetAttachments2 for reads and SetAttachment for writes, both taking or
		// returning a certificate handle.
		get {
			try{
				CertificateHandle handle = ng.GetAttachments2();
				if (handle == null) {
					return null;
				}
				return new Certificate(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetAttachment(value != null ? value.Unwrap() : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() {
		return (SSLAcceptServerCert != null);
	}

	/// <summary>The certificate to be used during SSL negotiation.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		// A null handle becomes null; otherwise a new Certificate wrapper is built on every read.
		get {
			try{
				CertificateHandle handle = ng.GetSslCert();
				if (handle == null) {
					return null;
				}
				return new Certificate(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetSslCert(value != null ? value.Unwrap() : null);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() {
		return (SSLCert != null);
	}

	/// <summary>The server certificate for the last established connection.</summary>
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		// Read-only, from ng.GetPrimaryAttachment; a null handle becomes null.
		get {
			try{
				CertificateHandle handle = ng.GetPrimaryAttachment();
				if (handle == null) {
					return null;
				}
				return new Certificate(handle);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}
	/// <summary>
	/// Always false, so the designer never persists SSLServerCert.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() {
		return false;
	}

	/// <summary>Determines how the component starts the SSL negotiation. By default, SSL will not be used.</summary>
	[System.ComponentModel.DefaultValue(As1receiverSSLStartModes.sslNone)]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("Determines how the component starts the SSL negotiation. By default, SSL will not be used.")]
	public As1receiverSSLStartModes SSLStartMode {
		get {
			try{
				// The integer from ng is cast with no range check, so an undefined value comes
				// back as an unnamed enum value.
				return (As1receiverSSLStartModes) ng.GetSslStartMode();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		// The enum's integer value is passed to ng.SetTimeouts, the same call the constructor used
		// with 3.
		set {
			try{
				ng.SetTimeouts((int) value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>The username for your incoming mail server.</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("AS1Receiver")]
	[System.ComponentModel.Description("The username for your incoming mail server.")]
	public string User {
		// Stored on ng through GetPopFilter and SetPopFilter; the constructor set it to "".
		get {
			try{
				return ng.GetPopFilter();
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
		set {
			try{
				ng.SetPopFilter(value);
			}catch(EngineException ce){
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	}

	/// <summary>
	/// Four keys are answered here before any license check: NodeID, BuildInfo, MajorVersion and
	/// LicenseInfo. Matching is exact and case-sensitive, so "buildinfo" falls through to the
	/// license check and then to ng.Config.
	/// </summary>
	public string Config(string configurationString) {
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
			// key may still be null here if no key was ever set or fetched; it is passed on as is.
			return LicenseManager.GetLicenseInfo(96, typeof(As1receiver), key, "");
		}
		// Reached only for keys not answered above, so querying those four never sets rtk_pass.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try{
			return ng.Config(configurationString);
		}catch(EngineException ce){
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}

	/// <summary>
	/// Each synchronous operation follows this shape: license check once, one ng call, and any
	/// EngineException rethrown as the component's exception type.
	/// </summary>
	public void Connect() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.ConnectPop();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	/// <summary>
	/// Runs ng.ConnectPop on a thread-pool task. An EngineException does not fault the returned
	/// task; it completes normally and the error appears only in ConnectCompleted's args. Any other
	/// exception type faults the task after the finally has raised ConnectCompleted with no error
	/// set. The other *Async methods below follow this same pattern.
	/// </summary>
	public System.Threading.Tasks.Task ConnectAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		// Thrown synchronously, before any task exists, when another *Async call on this instance
		// has not finished its finally block.
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		// Set before the task starts, so a second *Async call made right after this returns is
		// refused.
		asyncMethodName = "ConnectAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.ConnectPop();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				// Cleared before the Completed event is raised, so a handler can start the next
				// *Async operation from inside the event.
				asyncMethodName = "";
				if (ConnectCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					// Raised on the task's thread pool thread, not on the thread that called the
					// method.
					ConnectCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// The three strings are passed to ng.BuildReceipt unchecked; the result is read through
	/// MDNReceipt.
	/// </summary>
	public void CreateMDNReceipt(string headers, string MDN, string message) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.BuildReceipt(headers, MDN, message);
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	/// <summary>
	/// The lambda captures the three arguments, so the task uses the values given at call time.
	/// </summary>
	public System.Threading.Tasks.Task CreateMDNReceiptAsync(string headers, string MDN, string message) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "CreateMDNReceiptAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.BuildReceipt(headers, MDN, message);
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (CreateMDNReceiptCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					CreateMDNReceiptCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Maps to ng.DisposePop.
	/// </summary>
	public void DeleteMessage() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.DisposePop();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task DeleteMessageAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "DeleteMessageAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.DisposePop();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (DeleteMessageCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					DeleteMessageCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Maps to ng.ClearPopState.
	/// </summary>
	public void Disconnect() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.ClearPopState();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task DisconnectAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "DisconnectAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.ClearPopState();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (DisconnectCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					DisconnectCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Calls ng.ProcessRequest, while the public ProcessRequest method calls ng.Process, so the two
	/// public names are not interchangeable.
	/// </summary>
	public void ParseRequest() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.ProcessRequest();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task ParseRequestAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "ParseRequestAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.ProcessRequest();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (ParseRequestCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					ParseRequestCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Calls ng.SendText with the directory, where Queue calls ng.SendData instead.
	/// </summary>
	public void ProcessQueue(string directory) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.SendText(directory);
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task ProcessQueueAsync(string directory) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "ProcessQueueAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.SendText(directory);
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (ProcessQueueCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					ProcessQueueCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Calls ng.Process; see ParseRequest for how the two names map.
	/// </summary>
	public void ProcessRequest() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.Process();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task ProcessRequestAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "ProcessRequestAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.Process();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (ProcessRequestCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					ProcessRequestCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Calls ng.SendData with the directory unchecked.
	/// </summary>
	public void Queue(string directory) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.SendData(directory);
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task QueueAsync(string directory) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "QueueAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.SendData(directory);
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (QueueCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					QueueCompleted(this, args);
				}
			}
		});
	}
	/// <summary>
	/// Maps to ng.ReadHttpRequest.
	/// </summary>
	public void ReadRequest() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.ReadHttpRequest();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	public System.Threading.Tasks.Task ReadRequestAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "ReadRequestAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.ReadHttpRequest();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (ReadRequestCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					ReadRequestCompleted(this, args);
				}
			}
		});
	}
			/// <summary>
			/// Has no *Async variant and does not touch asyncMethodName, so calling it while an
			/// *Async task runs neither waits for that task nor clears its guard.
			/// </summary>
			public void Reset() {
				if (!rtk_pass) {
					DoLicenseCheck();
					rtk_pass = true;
				}
			try {
				ng.ResetState();
			} catch (EngineException ce) {
				throw new IPWorksEDIAs1receiverException(ce);
			}
		}
	/// <summary>
	/// Maps to ng.SendResponse.
	/// </summary>
	public void SendResponse() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		try {
			ng.SendResponse();
		} catch (EngineException ce) {
			throw new IPWorksEDIAs1receiverException(ce);
		}
	}
	/// <summary>
	/// Same pattern as ConnectAsync, reporting through SendResponseCompleted.
	/// </summary>
	public System.Threading.Tasks.Task SendResponseAsync() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}
		if (asyncMethodName.Length > 0)
			throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); 
		asyncMethodName = "SendResponseAsync";
		return System.Threading.Tasks.Task.Run(() =>  {
			EngineException error = null;
			try {
				ng.SendResponse();
			} catch (EngineException ce) {
			error = ce;
			} finally {
				asyncMethodName = "";
				if (SendResponseCompleted != null) {
					As1receiverAsyncCompletedEventArgs args = new As1receiverAsyncCompletedEventArgs();
					if (error != null) {
						args._ErrorCode = error.GetCode();
						args._Description = error.GetDescription();
					}
					SendResponseCompleted(this, args);
				}
			}
		});
	}

}

} // end of namespace nsoftware.IPWorksEDI
