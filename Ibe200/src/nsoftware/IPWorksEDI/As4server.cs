/*
 * Wraps an As4ServerChannel engine object as a ComponentModel component. The string constructor
 * creates the channel and seeds its defaults. Each property forwards to a channel getter or
 * setter, and each EngineException is rethrown as IPWorksEDIAs4serverException. Public methods
 * first pass a license check that runs once per instance, guarded by rtk_pass. In the other
 * direction, the Fire methods raise the public events, and any exception a handler throws is
 * turned into an EngineException and handed back to the channel through SetEventError.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	using System.Reflection;
	using System.ComponentModel;
	using System.Threading.Tasks;

	public partial class As4server : System.ComponentModel.Component, Ibe200.Database.ICertEvents {
		/// <summary>
		/// The engine behind every property and method. It is created and seeded in the string
		/// constructor and released by MyDispose when the component is disposed.
		/// </summary>
		private Ibe200.Database.As4ServerChannel obj;
		/// <summary>
		/// Lock object handed to the channel at construction. The SyncRoot property reads and
		/// replaces the channel's value, not this field, so setting SyncRoot leaves this field
		/// unchanged.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// License key from the constructor or from RuntimeLicense. Null or empty means none was
		/// given; the RuntimeLicense getter may fill it in on first read.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Set after the first DoLicenseCheck so later calls skip it. It becomes true even when the
		/// check ended in a LicenseException.
		/// </summary>
		private bool rtk_pass;

		// This object is passed when a component is instantiated on a form at design time.
		private object uiContext;
		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;


		/// <summary>
		/// The As4server component constructor.
		/// </summary>
		public As4server()
			: this("") {
		}
		/// <summary>
		/// The As4server component constructor for design-time UI providers.
		/// </summary>
		public As4server(object context)
			: this("") {
			// Runs after this("") has built and seeded obj, so the channel already exists. Only a
			// non-null context is forwarded to SetHttpContext.
			uiContext = context;

			if (uiContext != null) {
				obj.SetHttpContext(uiContext);
			}
		}

		/// <summary>
		/// The As4server component constructor with license key.
		/// </summary>
		public As4server(string rtk) {
			// If any of these setters throws an EngineException, the exception is swallowed and
			// the remaining defaults are not applied, yet construction still completes. The
			// trailing comments name the public property each call backs. These values must stay
			// in step with the DefaultValue attributes on those properties, so that designer reset
			// and serialization agree.
			try {
				syncObj = new object();
				// The channel receives this component and syncObj, and every later call goes
				// through it.
				obj = new Ibe200.Database.As4ServerChannel(this, syncObj);
				obj.SetAgreementRef(""); // AgreementRef
				obj.SetAsyncReceiptInfoDir(""); // AsyncReceiptInfoDir
				obj.SetConversationId(""); // ConversationId
				obj.SetEncryptionAlgorithm("AES128GCM"); // EncryptionAlgorithm
				// IncomingDirectory is stored as the channel's temp data directory, and the
				// property uses the same pair of calls.
				obj.SetTempDataDir(""); // IncomingDirectory
				// LogDirectory is written through SetTransportConfig, here and in its setter, and
				// read back through GetLogDirectory.
				obj.SetTransportConfig(""); // LogDirectory
				obj.SetMpc(""); // MPC
				obj.SetProfile(0); // Profile
				obj.SetReplyMode(0); // ReceiptReplyMode
				obj.SetRefToMessageId(""); // RefToMessageId
				// RequestHeadersString is seeded through SetRequestText; its getter reads
				// GetRawText.
				obj.SetRequestText(""); // RequestHeadersString
				obj.SetServiceName("http://docs.oasis-open.org/ebxml-msg/as4/200902/service"); // Service
				obj.SetAction("http://docs.oasis-open.org/ebxml-msg/as4/200902/action"); // ServiceAction
				obj.SetServiceType(""); // ServiceType
				obj.SetSignatureHashAlgorithm("sha-256"); // SignatureAlgorithm
			}
			catch (Ibe200.Database.EngineException) {
			}

			// A null or empty key defers the license check to the first method call, while a
			// supplied key is checked right away. The parameterless and context constructors pass
			// "", so they always defer.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		private void MyDispose() {
			obj.Dispose();
		}
		/// <summary>
		/// obj.Dispose runs whatever the disposing flag is. The finally makes Component's own
		/// Dispose run even if the channel throws.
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
		/// A LicenseException is not rethrown: its message is passed to ShowTrialDialog, and
		/// rtk_pass is set so the check is not repeated. Exceptions of other types still propagate
		/// to the caller.
		/// </summary>
		private void DoLicenseCheck() {
			try {
				Ibe200.Database.LicenseManager.CheckLicense(
					85,
					typeof(As4server),
					rtk);
			}
			catch (Ibe200.Database.LicenseException _ex) {
				string s = "IPWorks EDI 2020 (As4server)";
				string t = _ex.Message;
				ShowTrialDialog(t, s);
				rtk_pass = true;
			}
		}
		private void ShowTrialDialog(string error, string title) {
		}

		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			// An explicit key wins. Otherwise the license manager is asked and its answer is
			// cached in rtk, with any exception ignored. A null or empty answer makes this return
			// "", and the next read asks again.
			get {
				if (rtk != null && rtk.Length > 0) {
					return rtk;
				}
				try {
					int i = 0;
					rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense(85, typeof(As4server), ref i);
				}
				catch(Exception) {}
				return rtk != null ? rtk : "";
			}
			// Null and empty values are ignored. Example: assigning "-" first stores "-" through
			// the length test, and the second test then clears rtk to null. The getter then falls
			// back to the license manager.
			set {
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				if ("-" == value) {
					rtk = null;
				}
			}
		}

		[DefaultValue("IPWorks EDI 2020 - www.component-vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}
			// The setter discards its value, so the getter always returns the same fixed text.
			set {}
		}

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError == null) return;
			As4serverErrorEventArgs e = new As4serverErrorEventArgs();
			// Charset is read from the channel at the moment of firing, not cached.
			e._Charset = this.obj.GetCharset();
			e._ErrorCode = errorCode;e._Description = description;
			try { OnError(this, e); }catch (Exception _ex) {
				Ibe200.Database.EngineException _re = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
				this.obj.SetEventError(_re);
			}
		}

		/// <summary>
		/// Fired with log information while processing a message.
		/// </summary>
		[Description("Fired with log information while processing a message.")]
		public event OnLogHandler OnLog;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(string logType, string logMessage) {
			if (OnLog == null) return;
			As4serverLogEventArgs e = new As4serverLogEventArgs();
			e._Charset = this.obj.GetCharset();
			e._LogType = logType;e._LogMessage = logMessage;
			try { OnLog(this, e); }catch (Exception _ex) {
				Ibe200.Database.EngineException _re = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the Log event handler: " + _ex.Message);
				ReportEventError(_re);
				this.obj.SetEventError(_re);
			}
		}

		/// <summary>
		/// Fired for each recipient certificate of the encrypted message.
		/// </summary>
		[Description("Fired for each recipient certificate of the encrypted message.")]
		public event OnRecipientInfoHandler OnRecipientInfo;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireRecipientInfo(string issuer, string serialNumber, string subjectKeyIdentifier, string encryptionAlgorithm) {
			if (OnRecipientInfo == null) return;
			As4serverRecipientInfoEventArgs e = new As4serverRecipientInfoEventArgs();
			e._Charset = this.obj.GetCharset();
			// The four values are copied into the args unchanged; the args type exposes them
			// read-only.
			e._Issuer = issuer;e._SerialNumber = serialNumber;e._SubjectKeyIdentifier = subjectKeyIdentifier;e._EncryptionAlgorithm = encryptionAlgorithm;
			try { OnRecipientInfo(this, e); }catch (Exception _ex) {
				Ibe200.Database.EngineException _re = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the RecipientInfo event handler: " + _ex.Message);
				ReportEventError(_re);
				this.obj.SetEventError(_re);
			}
		}

		/// <summary>
		/// Fired during verification of the signed message.
		/// </summary>
		[Description("Fired during verification of the signed message.")]
		public event OnSignerCertInfoHandler OnSignerCertInfo;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded) {
			if (OnSignerCertInfo == null) return;
			As4serverSignerCertInfoEventArgs e = new As4serverSignerCertInfoEventArgs();
			e._Charset = this.obj.GetCharset();
			// certEncoded is stored by reference, but the CertEncoded property hands out a clone.
			// A handler therefore cannot alter the channel's array through the args.
			e._Issuer = issuer;e._SerialNumber = serialNumber;e._SubjectKeyIdentifier = subjectKeyIdentifier;e._CertEncodedB = certEncoded;
			try { OnSignerCertInfo(this, e); }catch (Exception _ex) {
				Ibe200.Database.EngineException _re = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the SignerCertInfo event handler: " + _ex.Message);
				ReportEventError(_re);
				this.obj.SetEventError(_re);
			}
		}

		/// <summary>
		/// Fired when the client makes use of UsernameToken authentication.
		/// </summary>
		[Description("Fired when the client makes use of UsernameToken authentication.")]
		public event OnTokenAuthenticationHandler OnTokenAuthentication;
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTokenAuthentication(string user, string[] password, string passwordType, bool[] accept) {
			if (OnTokenAuthentication == null) return;
			As4serverTokenAuthenticationEventArgs e = new As4serverTokenAuthenticationEventArgs();
			e._Charset = this.obj.GetCharset();
			e._User = user;e._Password = password[0];e._PasswordType = passwordType;e._Accept = accept[0];
			try { OnTokenAuthentication(this, e); }catch (Exception _ex) {
				Ibe200.Database.EngineException _re = new Ibe200.Database.EngineException(_ex, -1, "An unhandled error occurred in the TokenAuthentication event handler: " + _ex.Message);
				ReportEventError(_re);
				this.obj.SetEventError(_re);
			}
			// Runs after the catch, so values a handler set before throwing still reach the
			// channel.
			password[0] = e._Password;accept[0] = e._Accept;
		}

		/// <summary>
		/// Raises OnError with the code and description of the wrapped handler failure. Charset is
		/// not filled in here, unlike in FireError.
		/// </summary>
		private void ReportEventError(Ibe200.Database.EngineException ce) {
			if (OnError == null) return;
			As4serverErrorEventArgs er = new As4serverErrorEventArgs();
			er._ErrorCode = ce.GetCode();
			er._Description = ce.GetDescription();
			OnError(this, er);
		}

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot { get {return this.obj.GetSyncRoot();} set {this.obj.SetSyncRoot(value);} }

		/// <summary>
		/// The agreement reference.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The agreement reference.")]
		public string AgreementRef {
			// Like every property below, it forwards straight to the channel and rethrows
			// EngineException as IPWorksEDIAs4serverException. No value is checked or cached on
			// this side.
			get {
				try {
				return this.obj.GetAgreementRef();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetAgreementRef(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// Defines information about the originating party.
		/// </summary>
		[Category("AS4Server")]
		[Description("Defines information about the originating party.")]
		public EBPartyInfo AS4From {
			get {
				try {
					// Each read wraps the channel's PartyInfo in a new EBPartyInfo, so repeated
					// reads give distinct objects. Null from the channel stays null.
					Ibe200.Database.PartyInfo val = this.obj.GetFromParty();
					return val != null ? new EBPartyInfo(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					// A null value passes null to the channel; otherwise the wrapper's underlying
					// PartyInfo is handed over through Unwrap.
					this.obj.SetFromParty(value != null ? value.Unwrap() : null);
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAS4From() {
			return this.AS4From != null;
		}

		/// <summary>
		/// Defines information about the responding party.
		/// </summary>
		[Category("AS4Server")]
		[Description("Defines information about the responding party.")]
		public EBPartyInfo AS4To {
			get {
				try {
					// Same wrapping and null rules as AS4From, but against the channel's to-party.
					Ibe200.Database.PartyInfo val = this.obj.GetToParty();
					return val != null ? new EBPartyInfo(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					this.obj.SetToParty(value != null ? value.Unwrap() : null);
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAS4To() {
			return this.AS4To != null;
		}

		/// <summary>
		/// A directory to hold information used for asynchronous receipt verification.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("A directory to hold information used for asynchronous receipt verification.")]
		public string AsyncReceiptInfoDir {
			get {
				try {
				return this.obj.GetAsyncReceiptInfoDir();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetAsyncReceiptInfoDir(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The certificate with private key used for decryption.
		/// </summary>
		[Category("AS4Server")]
		[Description("The certificate with private key used for decryption.")]
		public Certificate Certificate {
			get {
				try {
					// Backed by the channel's encryption credential, wrapped anew on each read.
					// SignerCert and SigningCert use two other, separate credentials.
					Ibe200.Database.CertificateHandle val = this.obj.GetEncryptionCredential();
					return val != null ? new Certificate(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					this.obj.SetEncryptionCredential(value != null ? value.Unwrap() : null);
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() {
			return this.Certificate != null;
		}

		/// <summary>
		/// The Conversation Id of the message.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The Conversation Id of the message.")]
		public string ConversationId {
			get {
				try {
				return this.obj.GetConversationId();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetConversationId(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The EDI data.
		/// </summary>
		[Category("AS4Server")]
		[Description("The EDI data.")]
		public EBDataList EDIData {
			get {
				try {
				// Read-only; a new EBDataList is built over GetPartInfos on every read.
				return new EBDataList(this.obj.GetPartInfos(), false);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// The algorithm used to encrypt the EDI data.
		/// </summary>
		[DefaultValue("AES128GCM")]
		[Category("AS4Server")]
		[Description("The algorithm used to encrypt the EDI data.")]
		public string EncryptionAlgorithm {
			get {
				try {
				// Its DefaultValue matches the "AES128GCM" seeded in the constructor.
				return this.obj.GetEncryptionAlgorithm();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetEncryptionAlgorithm(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// A collection of errors.
		/// </summary>
		[Category("AS4Server")]
		[Description("A collection of errors.")]
		public EBErrorList Errors {
			get {
				try {
				// Read-only; a new EBErrorList is built over GetErrors on every read.
				return new EBErrorList(this.obj.GetErrors(), false);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// The directory to which incoming files are saved.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The directory to which incoming files are saved.")]
		public string IncomingDirectory {
			get {
				try {
				// Uses the channel's temp data directory calls for both get and set.
				return this.obj.GetTempDataDir();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetTempDataDir(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The receipt included with the request.
		/// </summary>
		[Category("AS4Server")]
		[Description("The receipt included with the request.")]
		public EBReceipt IncomingReceipt {
			get {
				try {
					// Read-only; built from the channel's signal response and wrapped anew on each
					// read. Receipt, by contrast, is read-write and uses the channel's receipt
					// message.
					Ibe200.Database.IdentifierPair val = this.obj.GetSignalResponse();
					return val != null ? new EBReceipt(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeIncomingReceipt() {
			return false;
		}

		/// <summary>
		/// The path to a directory for logging.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The path to a directory for logging.")]
		public string LogDirectory {
			get {
				try {
				// Reads GetLogDirectory, while the setter writes through SetTransportConfig, the
				// same call the constructor uses to seed "".
				return this.obj.GetLogDirectory();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetTransportConfig(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The log file written.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The log file written.")]
		public string LogFile { 
			get {
				try {
				// Read-only path from GetCurrentLogPath; there is no setter.
				return this.obj.GetCurrentLogPath();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// The unique Id of the message.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The unique Id of the message.")]
		public string MessageId {
			get {
				try {
				return this.obj.GetMessageId();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetMessageId(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// A collection of message properties.
		/// </summary>
		[Category("AS4Server")]
		[Description("A collection of message properties.")]
		public EBPropertyList MessageProperties {
			get {
				try {
				return new EBPropertyList(this.obj.GetMessageProperties(), false);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// The MPC (Message Partition Channel) from which files are requested.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The MPC (Message Partition Channel) from which files are requested.")]
		public string MPC {
			get {
				try {
				return this.obj.GetMpc();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetMpc(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The original SOAP message used to verify the receipt.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The original SOAP message used to verify the receipt.")]
		public string OriginalSOAPMessage {
			get {
				try {
				return this.obj.GetOriginalSoapMessage();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetOriginalSoapMessage(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The original SOAP message Id used to verify the receipt.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The original SOAP message Id used to verify the receipt.")]
		public string OriginalSOAPMessageId {
			get {
				try {
				return this.obj.GetOriginalMessageId();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetOriginalMessageId(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The AS4 profile.
		/// </summary>
		[DefaultValue(As4serverProfiles.ebpfStandard)]
		[Category("AS4Server")]
		[Description("The AS4 profile.")]
		public As4serverProfiles Profile {
			get {
				try {
				// The channel's int is cast to the enum without a range check, so an int outside
				// the named members comes back as an unnamed enum value. The setter casts back the
				// same way.
				return (As4serverProfiles) this.obj.GetProfile();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetProfile((int) value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The receipt of a message.
		/// </summary>
		[Category("AS4Server")]
		[Description("The receipt of a message.")]
		public EBReceipt Receipt {
			get {
				try {
					// Unlike IncomingReceipt, this one can be assigned; null passes through as
					// null.
					Ibe200.Database.IdentifierPair val = this.obj.GetReceiptMessage();
					return val != null ? new EBReceipt(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					this.obj.SetReceiptMessage(value != null ? value.Unwrap() : null);
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeReceipt() {
			return this.Receipt != null;
		}

		/// <summary>
		/// The expected receipt reply mode.
		/// </summary>
		[DefaultValue(As4serverReceiptReplyModes.rrmSync)]
		[Category("AS4Server")]
		[Description("The expected receipt reply mode.")]
		public As4serverReceiptReplyModes ReceiptReplyMode {
			get {
				try {
				// Same unchecked int-to-enum cast as Profile.
				return (As4serverReceiptReplyModes) this.obj.GetReplyMode();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetReplyMode((int) value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The public certificate used to encrypt files when sending.
		/// </summary>
		[Category("AS4Server")]
		[Description("The public certificate used to encrypt files when sending.")]
		public CertificateList RecipientCerts {
			get {
				try {
				// Read-only; a new CertificateList is built over GetExtraCertificates on every
				// read.
				return new CertificateList(this.obj.GetExtraCertificates(), false);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// Specifies the RefToMessageId in the message.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("Specifies the RefToMessageId in the message.")]
		public string RefToMessageId {
			get {
				try {
				return this.obj.GetRefToMessageId();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetRefToMessageId(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The HTTP request to be processed.
		/// </summary>
		[Category("AS4Server")]
		[Description("The HTTP request to be processed.")]
		public byte[] RequestB {
			get {
				try {
				// Shares storage with Request, since both read GetDataBytes.
				return this.obj.GetDataBytes();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				// Clones the caller's array, so later edits to it do not change the stored
				// request. Null is passed through.
				this.obj.SetData((value != null) ? (byte[]) value.Clone() : null);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// The HTTP request to be processed.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The HTTP request to be processed.")]
		public string Request {
			get {
				try {
				// Decodes the same bytes as RequestB using the channel's current charset. Changing
				// the charset therefore changes what this returns for unchanged bytes.
				return Core.TextConverter.BytesToString(this.obj.GetDataBytes(), this.obj.GetCharset());
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					// Encodes with the charset in effect at assignment time.
					this.obj.SetData(Core.TextConverter.StringToBytes(value, this.obj.GetCharset()));
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}
		public void SetRequest(byte[] value, int offset, int length) {
			try {
				// Stores length bytes starting at offset through StringUtil.CopyRange. Offset and
				// length are not checked on this side.
				this.obj.SetData(Ibe200.Database.StringUtil.CopyRange(value, offset, length));
			}
			catch(Ibe200.Database.EngineException _ex) {
				throw new IPWorksEDIAs4serverException(_ex);
			}
		}

		/// <summary>
		/// The HTTP headers in the AS4 request.
		/// </summary>
		[Category("AS4Server")]
		[Description("The HTTP headers in the AS4 request.")]
		public HeaderList RequestHeaders {
			get {
				try {
				// Read-only; a new HeaderList is built over GetHeaders on every read.
				return new HeaderList(this.obj.GetHeaders(), false);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		/// <summary>
		/// The HTTP headers in the AS4 request.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The HTTP headers in the AS4 request.")]
		public string RequestHeadersString {
			get {
				try {
				// Reads GetRawText; the setter writes through SetRequestText.
				return this.obj.GetRawText();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetRequestText(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The service which acts on the message.
		/// </summary>
		[DefaultValue("http://docs.oasis-open.org/ebxml-msg/as4/200902/service")]
		[Category("AS4Server")]
		[Description("The service which acts on the message.")]
		public string Service {
			get {
				try {
				// Its DefaultValue must match the service string seeded in the constructor.
				return this.obj.GetServiceName();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetServiceName(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The action within a service that acts on the message.
		/// </summary>
		[DefaultValue("http://docs.oasis-open.org/ebxml-msg/as4/200902/action")]
		[Category("AS4Server")]
		[Description("The action within a service that acts on the message.")]
		public string ServiceAction {
			get {
				try {
				// Its DefaultValue must match the action string seeded in the constructor.
				return this.obj.GetAction();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetAction(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The type of service.
		/// </summary>
		[DefaultValue("")]
		[Category("AS4Server")]
		[Description("The type of service.")]
		public string ServiceType {
			get {
				try {
				return this.obj.GetServiceType();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetServiceType(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// Signature algorithm to be used in the message.
		/// </summary>
		[DefaultValue("sha-256")]
		[Category("AS4Server")]
		[Description("Signature algorithm to be used in the message.")]
		public string SignatureAlgorithm {
			get {
				try {
				// Its DefaultValue matches the "sha-256" seeded in the constructor.
				return this.obj.GetSignatureHashAlgorithm();
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
				this.obj.SetSignatureHashAlgorithm(value);
				}
				catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}

			}
		}

		/// <summary>
		/// The public certificate used to verify signatures.
		/// </summary>
		[Category("AS4Server")]
		[Description("The public certificate used to verify signatures.")]
		public Certificate SignerCert {
			get {
				try {
					// Backed by the channel's verification credential, which is separate from
					// SigningCert's signing credential.
					Ibe200.Database.CertificateHandle val = this.obj.GetVerificationCredential();
					return val != null ? new Certificate(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					this.obj.SetVerificationCredential(value != null ? value.Unwrap() : null);
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() {
			return this.SignerCert != null;
		}

		/// <summary>
		/// The certificate with private key used to sign messages and files.
		/// </summary>
		[Category("AS4Server")]
		[Description("The certificate with private key used to sign messages and files.")]
		public Certificate SigningCert {
			get {
				try {
					Ibe200.Database.CertificateHandle val = this.obj.GetSigningCredential();
					return val != null ? new Certificate(val) : null;
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
			set {
				try {
					this.obj.SetSigningCredential(value != null ? value.Unwrap() : null);
				}	catch(Ibe200.Database.EngineException _ex) {
					throw new IPWorksEDIAs4serverException(_ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSigningCert() {
			return this.SigningCert != null;
		}

		/// <summary>
		/// Four keys are answered here, before the license check and without touching the channel.
		/// Matching is exact and case-sensitive, so "buildinfo" falls through. Example:
		/// Config("MajorVersion") returns its constant even on a fresh instance with rtk_pass
		/// false, while Config("Foo") first runs DoLicenseCheck and then asks the channel.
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
				// Passes the rtk field as stored, not the RuntimeLicense getter, so a key that the
				// getter would fetch from the license manager is not used here.
				return Ibe200.Database.LicenseManager.GetLicenseInfo(85, typeof(As4server), rtk, "");
			}
			// The same once-per-instance license check opens every public method of the component.
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return this.obj.Config(configurationString);
			}	catch(Ibe200.Database.EngineException _ex) {
				throw new IPWorksEDIAs4serverException(_ex);
			}
		}

		/// <summary>
		/// Forwarded to the channel after the license check; engine errors surface as
		/// IPWorksEDIAs4serverException.
		/// </summary>
		public void DoEvents() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.DoEvents();
			} catch(Ibe200.Database.EngineException _ex) {
				throw new IPWorksEDIAs4serverException(_ex);
			}
		}

		/// <summary>
		/// Forwarded to the channel after the license check, with the same exception wrapping as
		/// DoEvents.
		/// </summary>
		public void Interrupt() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Interrupt();
			} catch(Ibe200.Database.EngineException _ex) {
				throw new IPWorksEDIAs4serverException(_ex);
			}
		}

		/// <summary>
		/// Signatures for the five public events. Each Fire method passes this component as the
		/// sender.
		/// </summary>
		public delegate void OnErrorHandler(object sender, As4serverErrorEventArgs e);
		public delegate void OnLogHandler(object sender, As4serverLogEventArgs e);
		public delegate void OnRecipientInfoHandler(object sender, As4serverRecipientInfoEventArgs e);
		public delegate void OnSignerCertInfoHandler(object sender, As4serverSignerCertInfoEventArgs e);
		public delegate void OnTokenAuthenticationHandler(object sender, As4serverTokenAuthenticationEventArgs e);

	}
}
