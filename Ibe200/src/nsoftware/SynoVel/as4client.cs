/*
 * Wraps an AS4ClientChannel engine object as a designer-friendly Component. The constructor
 * creates the channel, passing in this instance (which implements the two event interfaces) and a
 * lock object, then writes a fixed set of defaults. Properties forward get and set calls to
 * matching channel accessors, and methods forward to channel operations, with every
 * EngineException rethrown as SynoVelAs4clientException. The public Fire methods package callback
 * arguments into event-args objects and raise the matching .NET events; a handler exception is
 * wrapped, reported through OnError where possible and stored back on the channel. A license check
 * runs once, either in the constructor when a runtime key is given or on the first method call
 * guarded by rtk_pass. The three Async methods run the blocking channel call on a pool thread and
 * share one in-progress marker, so only one of them may be pending at a time.
 */
using System;
using System.ComponentModel;
using nsoftware.IPWorksEDI;
namespace nsoftware.SynoVel{

	/// <summary>
	/// The class is handed to the channel constructor as this, together with syncObj, so the
	/// channel holds a reference back to this instance from the moment it is built.
	/// </summary>
	public class As4client : Component, Ibe200.Database.ISecureEvents , Ibe200.Database.IBaseEvents {
		/// <summary>
		/// The single engine channel behind every property and method. It is created in the string
		/// constructor and released in MyDispose.
		/// </summary>
		private Ibe200.Database.AS4ClientChannel obj;
		/// <summary>
		/// Lock object passed to the channel constructor. No member of this class locks on it
		/// directly.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key. Null or empty means none has been supplied or derived yet. It is
		/// read by DoLicenseCheck and by the LicenseInfo branch of Config.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Once true, no method repeats the license check. It is set after any DoLicenseCheck call
		/// that returns, including one that caught a LicenseException.
		/// </summary>
		private bool rtk_pass = false;
		private Object uiContext = null;

		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;
		/// <summary>
		/// Chains to the string constructor with an empty key, so the license check waits until the
		/// first method call.
		/// </summary>
		public As4client() : this("") {}
		/// <summary>
		/// Uses the same empty-key chain. The context is assigned only after the full string
		/// constructor body has run.
		/// </summary>
		public As4client(Object context) : this("") {
			this.uiContext = context;
		}
		/// <summary>
		/// Holds the name of the pending Async method, or empty when none is running. The Async
		/// methods test and set it on the calling thread, and the worker clears it in its finally
		/// block.
		/// </summary>
		private string asyncMethodName = "";
		/// <summary>
		/// Builds the channel first and then applies defaults in order. If any setter throws
		/// EngineException, the catch swallows it and the setters after it are not run.
		/// </summary>
		public As4client(string rtk) : base() {
			try {
				syncObj = new object();
				// The channel exists before any default is written, so each setter below already
				// goes through it.
				obj = new Ibe200.Database.AS4ClientChannel(this, syncObj);
				obj.SetAgreementRef("");
				obj.SetAsyncReceiptInfoDir("");
				obj.SetCompressionMode(0);
				obj.SetConversationId("");
				// These defaults match the DefaultValue attributes further down: AES128GCM on
				// EncryptionAlgorithm, the two service and action strings, sha-256 on
				// SignatureAlgorithm and 60 on Timeout. If one side changes without the other, the
				// designer treats the constructed value as non-default and serializes it.
				obj.SetEncryptionAlgorithm("AES128GCM");
				obj.SetTempDataDir("");
				obj.SetTransportConfig("");
				obj.SetMpc("");
				obj.SetProfile(0);
				obj.SetReplyMode(0);
				obj.SetRefToMessageId("");
				obj.SetServiceName("http://docs.oasis-open.org/ebxml-msg/as4/200902/service");
				obj.SetAction("http://docs.oasis-open.org/ebxml-msg/as4/200902/action");
				obj.SetServiceType("");
				obj.SetSignatureHashAlgorithm("sha-256");
				obj.SetTimeout(60);
				obj.SetCertificateSubject("");
				obj.SetReferenceIdMode(0);
				obj.SetCertificateThumbprint("");
				obj.SetUrl("");
			}
			catch (Ibe200.Database.EngineException) {
			}

			// A non-empty key triggers the check now. rtk_pass is then set even if DoLicenseCheck
			// caught a license failure. With a null or empty key the gate stays closed until the
			// first method call.
			if ((rtk != null) && (rtk.Length > 0)) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}

		}

		/// <summary>
		/// Releases the channel. Its only caller is Dispose.
		/// </summary>
		private void MyDispose ()
		{
			obj.Dispose();
		}

		/// <summary>
		/// Channel disposal runs inside try so that base Component disposal in finally still runs
		/// if the channel throws. In that case the channel's exception propagates after the base
		/// cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Validates rtk with the license manager. A LicenseException is caught: its message and a
		/// fixed title go to ShowTrialDialog, and rtk_pass is set. Any other exception type
		/// propagates to the caller, which then skips its own rtk_pass assignment.
		/// </summary>
		private void DoLicenseCheck()
		{
			try {
				Ibe200.Database.LicenseManager.CheckLicense(86, typeof(As4client), rtk);
			} catch (Ibe200.Database.LicenseException e) {
				string title = "SynoVel 2020 (As4client)";
				string caption = e.Message;
				ShowTrialDialog(caption, title);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog (string error, string title) {
			
				}

		/// <summary>
		/// The getter returns a non-empty stored key unchanged. Otherwise it asks the license
		/// manager, swallows any exception and caches the result in rtk, then returns an empty
		/// string for null. An empty result is not treated as cached, so the next get asks again.
		/// The setter ignores null and empty values. "-" is first stored and then replaced by null,
		/// so the next get queries the manager afresh.
		/// </summary>
		[DefaultValueAttribute("")]
			[CategoryAttribute("AS4Client")]
			[DescriptionAttribute("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int runtimeErr = 0;
					rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(86, typeof(As4client), ref runtimeErr);
				} catch (Exception) {}
				if (rtk != null) return rtk;
				return "";
			}
			set {
				if ((value != null && value.Length > 0))
					rtk = value;
				if (value == "-") rtk = null;
			}
		}

		/// <summary>
		/// The getter returns fixed text, and the setter discards whatever it is given, so the
		/// value never changes.
		/// </summary>
		[DefaultValueAttribute("SynoVel 2020 - www.nsoftware.example")]
			[DescriptionAttribute("Information about the component. Click to visit the product web page.")]
		public string About {
			get { return "SynoVel 2020 [Build 8162]"; }
			set { }
		}


		/// <summary>
		/// Each Fire method below follows one pattern. It returns at once when nothing is
		/// subscribed, so no args object is built. Otherwise it copies the channel's current
		/// Charset into the args and invokes the handler. On any handler exception it wraps the
		/// exception with code -1, reports it through OnError and stores it on the channel with
		/// SetEventError.
		/// </summary>
		[DescriptionAttribute("Fired immediately after a connection completes (or fails).")]
		public event OnConnectedHandler OnConnected;
		public delegate void OnConnectedHandler(object sender, As4clientConnectedEventArgs e);
		/// <summary>
		/// EditorBrowsableState.Never hides this from code completion while it stays public for the
		/// channel's callback path.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireConnected(int statusCode, string description) {
			if (OnConnected == null) return;
			As4clientConnectedEventArgs e = new As4clientConnectedEventArgs();
			e.Charset = obj.GetCharset();
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnConnected(this, e);
			} catch(Exception _ex) {
				// The original exception becomes the inner exception and its message is appended.
				// For example, a handler throwing "boom" yields a description ending in "Connected
				// event handler: boom".
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Connected event handler: " + _ex.Message);
				// ReportEventError raises OnError only when it has subscribers. SetEventError on
				// the next line runs either way.
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired when a connection is closed.")]
		public event OnDisconnectedHandler OnDisconnected;
		public delegate void OnDisconnectedHandler(object sender, As4clientDisconnectedEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireDisconnected(int statusCode, string description) {
			if (OnDisconnected == null) return;
			As4clientDisconnectedEventArgs e = new As4clientDisconnectedEventArgs();
			e.Charset = obj.GetCharset();
			e._StatusCode = statusCode;
			e._Description = description;
			try {
				OnDisconnected(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Disconnected event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		public delegate void OnEndTransferHandler(object sender, As4clientEndTransferEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer == null) return;
			As4clientEndTransferEventArgs e = new As4clientEndTransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			try {
				OnEndTransfer(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, As4clientErrorEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError == null) return;
			As4clientErrorEventArgs e = new As4clientErrorEventArgs();
			e.Charset = obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				OnError(this, e);
			} catch(Exception _ex) {
				// Unlike the other Fire methods, a failing Error handler is not routed through
				// ReportEventError. Doing so would invoke OnError again, which is the very handler
				// that just threw. The failure reaches only the channel, through SetEventError.
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		public delegate void OnHeaderHandler(object sender, As4clientHeaderEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader == null) return;
			As4clientHeaderEventArgs e = new As4clientHeaderEventArgs();
			e.Charset = obj.GetCharset();
			e._Field = field;
			e._Value = value;
			try {
				OnHeader(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Header event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired with log information while processing a message.")]
		public event OnLogHandler OnLog;
		public delegate void OnLogHandler(object sender, As4clientLogEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireLog(string logType, string logMessage) {
			if (OnLog == null) return;
			As4clientLogEventArgs e = new As4clientLogEventArgs();
			e.Charset = obj.GetCharset();
			e._LogType = logType;
			e._LogMessage = logMessage;
			try {
				OnLog(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Log event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired for each recipient certificate of the encrypted message.")]
		public event OnRecipientInfoHandler OnRecipientInfo;
		public delegate void OnRecipientInfoHandler(object sender, As4clientRecipientInfoEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireRecipientInfo(string issuer, string serialNumber, string subjectKeyIdentifier, string encryptionAlgorithm) {
			if (OnRecipientInfo == null) return;
			As4clientRecipientInfoEventArgs e = new As4clientRecipientInfoEventArgs();
			e.Charset = obj.GetCharset();
			e._Issuer = issuer;
			e._SerialNumber = serialNumber;
			e._SubjectKeyIdentifier = subjectKeyIdentifier;
			e._EncryptionAlgorithm = encryptionAlgorithm;
			try {
				OnRecipientInfo(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the RecipientInfo event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired for every cookie set by the server.")]
		public event OnSetCookieHandler OnSetCookie;
		public delegate void OnSetCookieHandler(object sender, As4clientSetCookieEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (OnSetCookie == null) return;
			As4clientSetCookieEventArgs e = new As4clientSetCookieEventArgs();
			e.Charset = obj.GetCharset();
			e._Name = name;
			e._Value = value;
			e._Expires = expires;
			e._Domain = domain;
			e._Path = path;
			e._Secure = secure;
			try {
				OnSetCookie(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SetCookie event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired during verification of the signed message.")]
		public event OnSignerCertInfoHandler OnSignerCertInfo;
		public delegate void OnSignerCertInfoHandler(object sender, As4clientSignerCertInfoEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded) {
			if (OnSignerCertInfo == null) return;
			As4clientSignerCertInfoEventArgs e = new As4clientSignerCertInfoEventArgs();
			e.Charset = obj.GetCharset();
			e._Issuer = issuer;
			e._SerialNumber = serialNumber;
			e._SubjectKeyIdentifier = subjectKeyIdentifier;
			e._CertEncodedB = certEncoded;
			try {
				OnSignerCertInfo(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SignerCertInfo event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, As4clientSSLServerAuthenticationEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication == null) return;
			As4clientSSLServerAuthenticationEventArgs e = new As4clientSSLServerAuthenticationEventArgs();
			e.Charset = obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try {
				OnSSLServerAuthentication(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}
			// The copy-back sits after the catch. If the handler changes the accept value and then
			// throws, that changed value still reaches the caller.
			accept[0] = e._Accept;

		}

		[DescriptionAttribute("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, As4clientSSLStatusEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus == null) return;
			As4clientSSLStatusEventArgs e = new As4clientSSLStatusEventArgs();
			e.Charset = obj.GetCharset();
			e._Message = message;
			try {
				OnSSLStatus(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		public delegate void OnStartTransferHandler(object sender, As4clientStartTransferEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer == null) return;
			As4clientStartTransferEventArgs e = new As4clientStartTransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			try {
				OnStartTransfer(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		[DescriptionAttribute("Fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;
		public delegate void OnTransferHandler(object sender, As4clientTransferEventArgs e);
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer == null) return;
			As4clientTransferEventArgs e = new As4clientTransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = text;
			try {
				OnTransfer(this, e);
			} catch(Exception _ex) {
				Ibe200.Database.EngineException _ex2 = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
				this.ReportEventError(_ex2);
				obj.SetEventError(_ex2);
			}

		}

		/// <summary>
		/// Turns a wrapped handler failure into an OnError event carrying its code and description.
		/// This runs inside the calling Fire method's catch block, so an exception thrown by the
		/// OnError handler here is not caught and propagates out of that Fire method.
		/// </summary>
		private void ReportEventError(Ibe200.Database.EngineException ce) {
			if (this.OnError != null) {
				As4clientErrorEventArgs errorEventArgs = new As4clientErrorEventArgs();
				errorEventArgs._ErrorCode = ce.GetCode();
				errorEventArgs._Description = ce.GetDescription();
				this.OnError(this, errorEventArgs);
			}
		}

		/// <summary>
		/// These completion events for the Async methods are raised on the pool thread that ran the
		/// work, after the in-progress marker is cleared. Error code and description are filled in
		/// only when the channel threw EngineException.
		/// </summary>
		public event OnReceiveFilesCompletedHandler ReceiveFilesCompleted;
		public delegate void OnReceiveFilesCompletedHandler(object sender, As4clientAsyncCompletedEventArgs e);
		public event OnSendFilesCompletedHandler SendFilesCompleted;
		public delegate void OnSendFilesCompletedHandler(object sender, As4clientAsyncCompletedEventArgs e);
		public event OnSendReceiptCompletedHandler SendReceiptCompleted;
		public delegate void OnSendReceiptCompletedHandler(object sender, As4clientAsyncCompletedEventArgs e);

		/// <summary>
		/// Get and set go directly to the channel, without the EngineException wrapping used by the
		/// other properties.
		/// </summary>
		[DescriptionAttribute("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get { return obj.GetSyncRoot(); }
			set { obj.SetSyncRoot(value); }
		}

		/// <summary>
		/// Every property below has this shape: forward to one channel accessor and rethrow
		/// EngineException as SynoVelAs4clientException, passing the original to its constructor.
		/// </summary>
		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The agreement reference.")]
		[DefaultValueAttribute("")]
		public string AgreementRef {
			get {
				try {
					return obj.GetAgreementRef();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetAgreementRef(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("Defines information about the originating party.")]
		public EBPartyInfo AS4From {
			get {
				try {
					Ibe200.Database.PartyInfo ret = obj.GetFromParty();
					return (ret == null) ? null : new EBPartyInfo(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetFromParty((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		/// <summary>
		/// The designer serializes AS4From only when it is set. Reading it calls the channel, and
		/// an EngineException from that read propagates as SynoVelAs4clientException.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeAS4From() { return (AS4From != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("Defines information about the responding party.")]
		public EBPartyInfo AS4To {
			get {
				try {
					Ibe200.Database.PartyInfo ret = obj.GetToParty();
					return (ret == null) ? null : new EBPartyInfo(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetToParty((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		/// <summary>
		/// Serialized only when the channel reports a responding party. The read goes through the
		/// getter and can throw like it.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeAS4To() { return (AS4To != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("A directory to hold information used for asynchronous receipt verification.")]
		[DefaultValueAttribute("")]
		public string AsyncReceiptInfoDir {
			get {
				try {
					return obj.GetAsyncReceiptInfoDir();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetAsyncReceiptInfoDir(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The certificate with private key used for decryption.")]
		public Certificate Certificate {
			get {
				try {
					Ibe200.Database.CertificateHandle ret = obj.GetEncryptionCredential();
					return (ret == null) ? null : new Certificate(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetEncryptionCredential((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() { return (this.Certificate != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The compression format (if any) to use.")]
		[DefaultValueAttribute(As4clientCompressionFormats.ebcfNone)]
		public As4clientCompressionFormats CompressionFormat {
			get {
				try {
					return (As4clientCompressionFormats) obj.GetCompressionMode();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetCompressionMode((int) value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The Conversation Id of the message.")]
		[DefaultValueAttribute("")]
		public string ConversationId {
			get {
				try {
					return obj.GetConversationId();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetConversationId(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("Collection of cookies.")]
		public HTTPCookieList Cookies {
			get {
				try {
					return new HTTPCookieList(obj.GetCookies(), false);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The EDI data.")]
		public EBDataList EDIData {
			get {
				try {
					return new EBDataList(obj.GetPartInfos(), false);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The algorithm used to encrypt the EDI data.")]
		[DefaultValueAttribute("AES128GCM")]
		public string EncryptionAlgorithm {
			get {
				try {
					return obj.GetEncryptionAlgorithm();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetEncryptionAlgorithm(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("A collection of errors.")]
		public EBErrorList Errors {
			get {
				try {
					return new EBErrorList(obj.GetErrors(), false);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					Ibe200.Database.FirewallHandle ret = obj.GetFirewall();
					return (ret == null) ? null : new Firewall(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetFirewall((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return (this.Firewall != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The directory to which incoming files are saved.")]
		[DefaultValueAttribute("")]
		public string IncomingDirectory {
			get {
				try {
					return obj.GetTempDataDir();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetTempDataDir(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValueAttribute("")]
		public string LocalHost {
			get {
				try {
					return obj.GetLocalHost();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The path to a directory for logging.")]
		[DefaultValueAttribute("")]
		public string LogDirectory {
			get {
				try {
					return obj.GetLogDirectory();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetTransportConfig(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The log file written.")]
		[DefaultValueAttribute("")]
		public string LogFile {
			get {
				try {
					return obj.GetCurrentLogPath();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The unique Id of the message.")]
		[DefaultValueAttribute("")]
		public string MessageId {
			get {
				try {
					return obj.GetMessageId();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetMessageId(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("A collection of message properties.")]
		public EBPropertyList MessageProperties {
			get {
				try {
					return new EBPropertyList(obj.GetMessageProperties(), false);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The MPC (Message Partition Channel) from which to receive files.")]
		[DefaultValueAttribute("")]
		public string MPC {
			get {
				try {
					return obj.GetMpc();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetMpc(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The original SOAP message used to verify the receipt.")]
		[DefaultValueAttribute("")]
		public string OriginalSOAPMessage {
			get {
				try {
					return obj.GetOriginalSoapMessage();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetOriginalSoapMessage(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The original SOAP message Id used to verify the receipt.")]
		[DefaultValueAttribute("")]
		public string OriginalSOAPMessageId {
			get {
				try {
					return obj.GetOriginalMessageId();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetOriginalMessageId(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The AS4 profile.")]
		[DefaultValueAttribute(As4clientProfiles.ebpfStandard)]
		public As4clientProfiles Profile {
			get {
				try {
					return (As4clientProfiles) obj.GetProfile();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetProfile((int) value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("A set of properties related to proxy access.")]
		public Proxy Proxy {
			get {
				try {
					Ibe200.Database.ProxyHandle ret = obj.GetProxy();
					return (ret == null) ? null : new Proxy(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetProxy((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return (this.Proxy != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The receipt of a message.")]
		public EBReceipt Receipt {
			get {
				try {
					Ibe200.Database.IdentifierPair ret = obj.GetReceiptMessage();
					return (ret == null) ? null : new EBReceipt(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetReceiptMessage((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeReceipt() { return (Receipt != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The expected receipt reply mode.")]
		[DefaultValueAttribute(As4clientReceiptReplyModes.rrmSync)]
		public As4clientReceiptReplyModes ReceiptReplyMode {
			get {
				try {
					return (As4clientReceiptReplyModes) obj.GetReplyMode();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetReplyMode((int) value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The public certificate used to encrypt files when sending.")]
		public CertificateList RecipientCerts {
			get {
				try {
					return new CertificateList(obj.GetExtraCertificates(), false);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("Specifies the RefToMessageId in the message.")]
		[DefaultValueAttribute("")]
		public string RefToMessageId {
			get {
				try {
					return obj.GetRefToMessageId();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetRefToMessageId(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The service which acts on the message.")]
		[DefaultValueAttribute("http://docs.oasis-open.org/ebxml-msg/as4/200902/service")]
		public string Service {
			get {
				try {
					return obj.GetServiceName();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetServiceName(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The action within a service that acts on the message.")]
		[DefaultValueAttribute("http://docs.oasis-open.org/ebxml-msg/as4/200902/action")]
		public string ServiceAction {
			get {
				try {
					return obj.GetAction();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetAction(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The type of service.")]
		[DefaultValueAttribute("")]
		public string ServiceType {
			get {
				try {
					return obj.GetServiceType();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetServiceType(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("Signature algorithm to be used in the message.")]
		[DefaultValueAttribute("sha-256")]
		public string SignatureAlgorithm {
			get {
				try {
					return obj.GetSignatureHashAlgorithm();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetSignatureHashAlgorithm(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The public certificate used to verify signatures.")]
		public Certificate SignerCert {
			get {
				try {
					Ibe200.Database.CertificateHandle ret = obj.GetVerificationCredential();
					return (ret == null) ? null : new Certificate(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetVerificationCredential((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() { return (SignerCert != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The certificate with private key used to sign messages and files.")]
		public Certificate SigningCert {
			get {
				try {
					Ibe200.Database.CertificateHandle ret = obj.GetSigningCredential();
					return (ret == null) ? null : new Certificate(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetSigningCredential((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSigningCert() { return (SigningCert != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					Ibe200.Database.CertificateHandle ret = obj.GetSslAcceptServerCert();
					return (ret == null) ? null : new Certificate(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetSslAcceptServerCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return (SSLAcceptServerCert != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					Ibe200.Database.CertificateHandle ret = obj.GetSslCert();
					return (ret == null) ? null : new Certificate(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetSslCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return (SSLCert != null); }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					Ibe200.Database.CertificateHandle ret = obj.GetSslServerCert();
					return (ret == null) ? null : new Certificate(ret);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("A timeout for the component.")]
		[DefaultValueAttribute(60)]
		public int Timeout {
			get {
				try {
					return obj.GetTimeout();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetTimeout(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The password used in UsernameToken authentication.")]
		[DefaultValueAttribute("")]
		public string TokenPassword {
			get {
				try {
					return obj.GetCertificateSubject();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetCertificateSubject(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The password type used in UsernameToken authentication.")]
		[DefaultValueAttribute(As4clientTokenPasswordTypes.tptDigest)]
		public As4clientTokenPasswordTypes TokenPasswordType {
			get {
				try {
					return (As4clientTokenPasswordTypes) obj.GetReferenceIdMode();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetReferenceIdMode((int) value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The username used in UsernameToken authentication.")]
		[DefaultValueAttribute("")]
		public string TokenUser {
			get {
				try {
					return obj.GetCertificateThumbprint();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetCertificateThumbprint(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}

		[CategoryAttribute("AS4Client")]
		[DescriptionAttribute("The URL to which the request is made.")]
		[DefaultValueAttribute("")]
		public string URL {
			get {
				try {
					return obj.GetUrl();
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
			set {
				try {
					obj.SetUrl(value);
				}
				catch (Ibe200.Database.EngineException e) {
					throw new SynoVelAs4clientException(e);
				}			}
		}
		/// <summary>
		/// These four names are answered here without a license check or a call to the channel.
		/// Every other string marks the license as checked and is passed to obj.Config. Channel
		/// errors come back as SynoVelAs4clientException.
		/// </summary>
		public string Config(string configurationString){
			// The comparisons are exact and case-sensitive. For example, "nodeid" does not match
			// and goes to the channel after the license check.
			if(configurationString == "NodeID"){
				return Ibe200.Database.NodeIdentity.GetNodeId();
			}
			if(configurationString == "BuildInfo"){
				return "20.0.8162";
			}
			if(configurationString == "MajorVersion"){
				return "20";
			}
			if(configurationString == "LicenseInfo"){
				// Passes rtk exactly as stored, which is null when no key has been given or
				// derived. The RuntimeLicense getter is not consulted.
				return Ibe200.Database.LicenseManager.GetLicenseInfo(86, typeof(As4client), rtk, "");
			}
			// This lazy license gate is repeated in every method below. It runs only on the first
			// such call, after which rtk_pass stays true.
			if(!rtk_pass){
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.Config(configurationString);
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}

		/// <summary>
		/// Lets the channel process its pending events. Channel errors come back as
		/// SynoVelAs4clientException.
		/// </summary>
		public void DoEvents() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.DoEvents();
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}
		/// <summary>
		/// Goes through the same license gate first, so the first call may run the license check
		/// before the channel is interrupted.
		/// </summary>
		public void Interrupt() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Interrupt();
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}
		/// <summary>
		/// Runs synchronously on the calling thread, so events fire on that thread. Channel errors
		/// are wrapped as SynoVelAs4clientException.
		/// </summary>
		public void ReceiveFiles() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendPayload();
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}

		/// <summary>
		/// The license check and the in-progress test run on the caller's thread before any work
		/// starts. A second call therefore throws InvalidOperationException synchronously, not
		/// through the Task. The marker is shared by all three Async methods: calling
		/// SendFilesAsync while this one is pending throws with "ReceiveFilesAsync" in the message.
		/// </summary>
		public System.Threading.Tasks.Task ReceiveFilesAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "ReceiveFilesAsync";
			// The channel call runs on a thread-pool thread. EngineException is captured, not
			// rethrown, so the returned Task completes normally. The error appears only in
			// ReceiveFilesCompleted's args and is not surfaced when that event has no subscriber.
			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex_ = null;
				try {
					obj.SendPayload();
				}
				catch (Ibe200.Database.EngineException e) {
					ex_ = e;
				}
				finally {
					// The marker is cleared before the completion event fires, so a handler can
					// start the next Async call from inside the event.
					this.asyncMethodName = "";
					if (this.ReceiveFilesCompleted != null) {
						As4clientAsyncCompletedEventArgs args = new As4clientAsyncCompletedEventArgs();
						if (ex_ != null) {
							args._ErrorCode = ex_.GetCode();
							args._Description = ex_.GetDescription();
						}
						this.ReceiveFilesCompleted(this, args);
					}
				}
			});
		}
		/// <summary>
		/// Passes through to obj.Reset after the license guard.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Reset();
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}
		/// <summary>
		/// The blocking counterpart of SendFilesAsync, forwarding to the channel's SendRequest.
		/// </summary>
		public void SendFiles() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendRequest();
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}

		/// <summary>
		/// Same shape as ReceiveFilesAsync and shares its marker. Results are reported through
		/// SendFilesCompleted.
		/// </summary>
		public System.Threading.Tasks.Task SendFilesAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SendFilesAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex_ = null;
				try {
					obj.SendRequest();
				}
				catch (Ibe200.Database.EngineException e) {
					ex_ = e;
				}
				finally {
					this.asyncMethodName = "";
					if (this.SendFilesCompleted != null) {
						As4clientAsyncCompletedEventArgs args = new As4clientAsyncCompletedEventArgs();
						if (ex_ != null) {
							args._ErrorCode = ex_.GetCode();
							args._Description = ex_.GetDescription();
						}
						this.SendFilesCompleted(this, args);
					}
				}
			});
		}
		/// <summary>
		/// The blocking counterpart of SendReceiptAsync. Channel errors come back as
		/// SynoVelAs4clientException.
		/// </summary>
		public void SendReceipt() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendReceipt();
			}
			catch (Ibe200.Database.EngineException e) {
				throw new SynoVelAs4clientException(e);
			}
		}

		/// <summary>
		/// Same shape as the other Async methods. The receipt is sent on a pool thread, and the
		/// outcome is reported only through SendReceiptCompleted.
		/// </summary>
		public System.Threading.Tasks.Task SendReceiptAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			}
			asyncMethodName = "SendReceiptAsync";
			return System.Threading.Tasks.Task.Run(() => {
				Ibe200.Database.EngineException ex_ = null;
				try {
					obj.SendReceipt();
				}
				catch (Ibe200.Database.EngineException e) {
					ex_ = e;
				}
				finally {
					this.asyncMethodName = "";
					if (this.SendReceiptCompleted != null) {
						As4clientAsyncCompletedEventArgs args = new As4clientAsyncCompletedEventArgs();
						if (ex_ != null) {
							args._ErrorCode = ex_.GetCode();
							args._Description = ex_.GetDescription();
						}
						this.SendReceiptCompleted(this, args);
					}
				}
			});
		}

				/// <summary>
				/// Empty. IsAndroid and UIAssembly keep their default values of false and null.
				/// </summary>
				static As4client () {
				}
	}

}
