/*
 * Wraps an As3Client engine as a designer-visible component for receiving AS3 messages over FTP,
 * so that most public properties and methods become a single call on that engine. The engine
 * raises events back through the Fire methods, which build argument objects, call the user's
 * handlers, and turn handler exceptions into engine errors reported through OnError and
 * SetEventError. Most public methods first run a license check once per instance, gated by
 * rtk_pass. They then forward to the engine and rethrow EngineException as
 * IPWorksEDIAs3receiverException. Each Async variant runs the same engine call on a thread-pool
 * task, allows only one pending async call per instance, and reports success or failure through
 * its own Completed event instead of through the task.
 */
using System;

namespace nsoftware.IPWorksEDI
{
	using Ibe200.Database;
	using System.ComponentModel;

	/// <summary>
	///   The As3receiver component is used to receive and process AS3 messages over FTP.
	/// </summary>
	public class As3receiver : Component, IDirListEvents, IBaseEvents
	{
		/// <summary>
		/// Releases the engine through MyDispose before the base Component cleanup. The finally
		/// block makes base.Dispose still run, removing the component from its container and
		/// raising Disposed, even if disposing the engine throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try { MyDispose(); }
			finally { base.Dispose(disposing); }
		}

		/// <summary>
		/// The engine that holds all protocol state. Nearly every property and method of this class
		/// reads or writes through it, and it calls back into the Fire methods because the
		/// constructor passes this instance to it.
		/// </summary>
		private As3Client obj;
		/// <summary>
		/// Lock object created in the constructor and handed to the engine. SyncRoot reads and
		/// writes the engine's sync root, not this field.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime license key. Null or empty means no key was supplied, and in that case the
		/// RuntimeLicense getter may fill it from LicenseManager.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Set to true after the first license check. Each guarded method tests it, so
		/// DoLicenseCheck runs on the first guarded call instead of on every call.
		/// </summary>
		private bool rtk_pass;

		private static bool IsAndroid;
		private static System.Reflection.Assembly UIAssembly;
		private object uiContext;

		static As3receiver() { }

		/// <summary>
		/// Chains to the string constructor with an empty key. No license check happens here, and
		/// rtk_pass stays false until the first guarded method call.
		/// </summary>
		public As3receiver() : this(""){}

		/// <summary>
		/// Does the same construction as the parameterless constructor, then keeps the supplied
		/// context in uiContext.
		/// </summary>
		public As3receiver(object context) : this("") { uiContext = context; }

		/// <summary>
		/// Builds the engine and applies its starting values. Only when a non-empty key is given
		/// does it store the key and run the license check immediately, so later guarded calls skip
		/// the check.
		/// </summary>
		public As3receiver(String rtk)
		{
			// An EngineException raised while creating or configuring the engine is swallowed
			// here, and only the settings applied before the failure remain. If the As3Client
			// constructor itself threw, obj stays null and later member access dereferences null.
			try
			{
				syncObj = new object();
				// The engine is created before any setter so that the setters have a target.
				// Passing this gives the engine the instance whose Fire methods it calls.
				obj = new As3Client(this, syncObj);

				// The trailing comments name the public property whose setter makes the same
				// engine call, so these are that property's starting values. For example,
				// SetUseSsl(true) seeds Passive and SetRetryCount(3) seeds SSLStartMode.
				obj.SetVersion("1.0");  	// default AS3VersionOutgoing
				obj.SetLogDirectory("");  // default LogDirectory
				obj.SetRequestFileName("");  // default MDNTo
				obj.SetUseSsl(true);  // default Passive
				obj.SetPassword2("");  // default Password
				obj.SetProxyHost("");  // default RemoteHost
				obj.SetLocalFile("");  // default RemotePath
				// Uses an empty array rather than null, so the request starts as zero bytes.
				obj.SetRequestBytes(new byte[0]);  // default RequestB
				obj.SetHeadersFromText("");  // default RequestHeadersString
				obj.SetRetryCount(3);  // default SSLStartMode
				obj.SetTimeout(60);  // default Timeout
				obj.SetUserName("");  // default User
			}
			catch (EngineException)
			{
			}
			// A null or empty key skips this block, which leaves the check for the first guarded
			// method call.
			if (rtk != null && rtk.Length > 0)
			{
				this.rtk = rtk;
				// rtk is assigned first because DoLicenseCheck reads the field, not the
				// constructor parameter.
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Asks LicenseManager to check rtk for this type, passing the fixed code 94. A
		/// LicenseException is handled here: its message and a title go to ShowTrialDialog and
		/// rtk_pass is set, so the exception does not reach the caller.
		/// </summary>
		private void DoLicenseCheck()
		{
			try
			{
				LicenseManager.CheckLicense(94, typeof(As3receiver), rtk);
			}
			catch (LicenseException ex)
			{
				string title, message;
				title = "IPWorks EDI 2020 (As3receiver)";
				message = ex.Message;
				ShowTrialDialog(message, title);
				rtk_pass = true;
			}
		}
        private void ShowTrialDialog(string error, string title)
        {

        }

		/// <summary>
		/// Called from Dispose(bool) whatever the disposing flag is. It disposes only the engine
		/// and leaves fields and event subscriptions as they are.
		/// </summary>
		private void MyDispose()
		{
			obj.Dispose();
		}

		/// <summary>
		/// Resolves the key lazily. A stored non-empty key is returned as-is; otherwise
		/// LicenseManager is asked and its answer is cached in rtk.
		/// </summary>
		[DefaultValue("")]
		[Category("AS3Receiver")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
			get
			{
				if (rtk != null && rtk.Length > 0)
					return rtk;
				// Any exception from the lookup is swallowed, so this getter never throws from the
				// lookup and falls back to returning an empty string.
				try
				{
					// len only fills the ref slot that GetRuntimeLicense requires; its value is
					// not used afterwards.
					int len = 0;
					rtk = LicenseManager.GetRuntimeLicense(94, typeof(As3receiver), ref len);
				}
				catch(Exception){}
				// When the lookup failed or returned null, rtk stays null and "" is returned, so
				// the next read tries the lookup again.
				if (rtk != null)
					return rtk;
				return "";
			}
			// Null and empty values are ignored and the previous key is kept. A single dash is the
			// only way to clear the key: "-" passes the length test and is stored, then the second
			// test resets rtk to null, so the next getter read does a fresh lookup.
			set
			{
				if (value != null && value.Length > 0)
					rtk = value;
				if (value == "-")
					rtk = null;
			}
		}

		/// <summary>
		/// Returns a fixed build string. The empty setter turns any assignment into a no-op.
		/// </summary>
		[DefaultValue("IPWorks EDI 2020 - www.componentvendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About
		{
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}

			set { }
		}


		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;

    /// <summary>
    /// Called by the engine to raise ConnectionStatus. Like the other Fire methods, it builds
    /// arguments only when a handler is attached and takes Charset from the engine at the moment of
    /// raising. A handler exception becomes an EngineException with code -1, which goes first to
    /// OnError and then to the engine via SetEventError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) { 
      if (OnConnectionStatus != null) {
        As3receiverConnectionStatusEventArgs e = new As3receiverConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent;
        e._StatusCode = statusCode;
        e._Description = description;
        try { OnConnectionStatus(this, e); }
        catch (Exception _ex) {
          // The message is a fixed prefix joined to the handler's message. For example, a handler
          // throwing "boom" yields "An unhandled error occurred in the ConnectionStatus event
          // handler: boom".
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _ex.Message);
          // Reporting comes before SetEventError, so OnError subscribers see the failure while the
          // engine's callback is still in progress.
          ReportEventError(_ce);
          // The handler's exception is not rethrown from this method; the engine receives it only
          // through SetEventError.
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Fired when a directory entry is received.")]
		public event OnDirListHandler OnDirList;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime) { 
      if (OnDirList != null) {
        As3receiverDirListEventArgs e = new As3receiverDirListEventArgs();
        e.Charset = obj.GetCharset();
        e._DirEntry = dirEntry;
        e._FileName = fileName;
        e._IsDir = isDir;
        e._FileSize = fileSize;
        e._FileTime = fileTime;
        try { OnDirList(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the DirList event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Fired when a file completes downloading/uploading.")]
		public event OnEndTransferHandler OnEndTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) { 
      if (OnEndTransfer != null) {
        As3receiverEndTransferEventArgs e = new As3receiverEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try { OnEndTransfer(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

    /// <summary>
    /// Unlike the other Fire methods, a failing Error handler is not passed to ReportEventError,
    /// because that would call the same OnError handlers again from inside their own failure. The
    /// error is only stored on the engine through SetEventError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) { 
      if (OnError != null) {
        As3receiverErrorEventArgs e = new As3receiverErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try { OnError(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the Error event handler: " + _ex.Message);
          obj.SetEventError(_ce);
        }
      }
    }


		[Description("Fired with log information while processing a message.")]
		public event OnLogHandler OnLog;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(string logType, byte[] logMessage) { 
      if (OnLog != null) {
        As3receiverLogEventArgs e = new As3receiverLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogType = logType;
        e._LogMessageB = logMessage;
        try { OnLog(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the Log event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Traces the commands sent to the server, and the respective replies.")]
		public event OnPITrailHandler OnPITrail;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePITrail(int direction, string message) { 
      if (OnPITrail != null) {
        As3receiverPITrailEventArgs e = new As3receiverPITrailEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._Message = message;
        try { OnPITrail(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the PITrail event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Fired during verification of the signed message.")]
		public event OnSignerCertInfoHandler OnSignerCertInfo;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded) { 
      if (OnSignerCertInfo != null) {
        As3receiverSignerCertInfoEventArgs e = new As3receiverSignerCertInfoEventArgs();
        e.Charset = obj.GetCharset();
        e._Issuer = issuer;
        e._SerialNumber = serialNumber;
        e._SubjectKeyIdentifier = subjectKeyIdentifier;
        e._CertEncodedB = certEncoded;
        try { OnSignerCertInfo(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the SignerCertInfo event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { 
      if (OnSSLServerAuthentication != null) {
        As3receiverSSLServerAuthenticationEventArgs e = new As3receiverSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try { OnSSLServerAuthentication(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }
        // This write-back sits after the try/catch, so it also runs when the handler threw and
        // carries whatever value the handler set before throwing. With no handler attached, the
        // method returns without touching accept.
        accept[0] = e._Accept;

      }
    }


		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) { 
      if (OnSSLStatus != null) {
        As3receiverSSLStatusEventArgs e = new As3receiverSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try { OnSSLStatus(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Fired when a file starts downloading/uploading.")]
		public event OnStartTransferHandler OnStartTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) { 
      if (OnStartTransfer != null) {
        As3receiverStartTransferEventArgs e = new As3receiverStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try { OnStartTransfer(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }


		[Description("Fired during file download/upload.")]
		public event OnTransferHandler OnTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { 
      if (OnTransfer != null) {
        As3receiverTransferEventArgs e = new As3receiverTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try { OnTransfer(this, e); }
        catch (Exception _ex) {
          EngineException _ce = new EngineException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
          ReportEventError(_ce);
          obj.SetEventError(_ce);
        }

      }
    }



	///Private helper for event repackaging
		private void ReportEventError(EngineException ce)
		{
			// Raises OnError with the code and description of the wrapped engine error. Unlike the
			// Fire methods, it sets no Charset and has no try block. An exception thrown by an
			// Error handler here therefore leaves the calling Fire method's catch block before
			// SetEventError runs.
			if(OnError != null)
			{
				As3receiverErrorEventArgs e = new As3receiverErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}


        #region Method asynchronization events
        /// <summary>
        /// Completion events for the Async methods. Each is raised on the task's thread-pool
        /// thread, not on the caller's thread. Its As3receiverAsyncCompletedEventArgs carries an
        /// error code and description only when the engine call threw an EngineException.
        /// </summary>
        public event OnAbortCompletedHandler AbortCompleted;
        public event OnCreateMDNReceiptCompletedHandler CreateMDNReceiptCompleted;
        public event OnDeleteFileCompletedHandler DeleteFileCompleted;
        public event OnGetFileSizeCompletedHandler GetFileSizeCompleted;
        public event OnGetFileTimeCompletedHandler GetFileTimeCompleted;
        public event OnListDirectoryCompletedHandler ListDirectoryCompleted;
        public event OnListDirectoryLongCompletedHandler ListDirectoryLongCompleted;
        public event OnLogoffCompletedHandler LogoffCompleted;
        public event OnLogonCompletedHandler LogonCompleted;
        public event OnParseRequestCompletedHandler ParseRequestCompleted;
        public event OnProcessRequestCompletedHandler ProcessRequestCompleted;
        public event OnReadRequestCompletedHandler ReadRequestCompleted;
        public event OnSendResponseCompletedHandler SendResponseCompleted;
        #endregion

    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
          // Reads and writes the engine's sync root. Replacing it does not change the syncObj
          // field held here.
          get { 
            return obj.GetSyncRoot();
          }
          set { 
            obj.SetSyncRoot(value); 
          }
        }

		[Category("AS3Receiver")]
		[Description("The identity of the sending system.")]
		[DefaultValue("")]
		public string AS3From
		{
			// Read-only and backed by the engine's GetLocalFileName. As with every engine-backed
			// accessor here, an EngineException is rethrown wrapped in
			// IPWorksEDIAs3receiverException, while other exception types pass through unchanged.
			get {
				try {
					return obj.GetLocalFileName();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The identity of the receiving system.")]
		[DefaultValue("")]
		public string AS3To
		{
			get {
				try {
					// Read-only and backed by the engine's GetRemoteFileName.
					return obj.GetRemoteFileName();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The version of AS3 being used.")]
		[DefaultValue("1.0")]
		public string AS3VersionIncoming
		{
			get {
				try {
					// Read-only and backed by the engine's GetFromName. No setter exists for the
					// incoming version.
					return obj.GetFromName();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The version of AS3 being used.")]
		[DefaultValue("1.0")]
		public string AS3VersionOutgoing
		{
			// The getter reads GetToName while the setter calls SetVersion, so the two directions
			// go through different engine calls. The constructor's SetVersion("1.0") supplies the
			// starting value.
			get {
				try {
					return obj.GetToName();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetVersion(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("Collection of files attached to the current message.")]
			public EDIAttachmentList Attachments
		{
			get {
				try {
					// Each read builds a new EDIAttachmentList over the engine's current
					// attachments, passing true as the second argument, so two reads return
					// distinct wrapper objects.
					return new EDIAttachmentList(obj.GetAttachments(), true);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The decryption and receipt signing certificate.")]
			public Certificate Certificate
		{
			get {
				try {
					// A null engine handle maps to null; otherwise each read wraps the handle in a
					// new Certificate. The setter passes null through and otherwise hands the
					// engine the unwrapped handle.
					CertificateHandle val;
					val = obj.GetSigningCert();
					return val != null ? new Certificate(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetSigningCert(value != null ? value.Unwrap() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}

		}

		/// <summary>
		/// The Windows Forms designer calls ShouldSerialize methods by naming convention to decide
		/// whether to persist a property. This one persists only when a certificate is set, and
		/// because it calls the getter, an engine error surfaces as IPWorksEDIAs3receiverException
		/// during serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() { return Certificate != null; }

		[Category("AS3Receiver")]
		[Description("The compression format used on the incoming message.")]
		[DefaultValue(As3receiverCompressionFormats.cfNone)]
		public As3receiverCompressionFormats CompressionFormat
		{
			get {
				try {
					// The engine's int is cast straight to the enum. C# allows values with no
					// named member, so an unexpected number arrives as an unnamed enum value
					// rather than as an error.
					return (As3receiverCompressionFormats) obj.GetCompressionType();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("Shows whether the component is connected.")]
		[DefaultValue(false)]
		public bool Connected
		{
			get {
				try {
					// The getter asks IsConnected while the setter passes the value to
					// SetBlocking. Writing this property therefore goes through a different engine
					// call than reading it.
					return obj.IsConnected();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetBlocking(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The EDI data sent in Request .")]
		public EDIData EDIData
		{
			get {
				try {
					MimePart2 val;
					// Wraps the engine's MimePart2 in a new EDIData, or returns null when the
					// engine has none. The property has no setter.
					val = obj.GetEdiData();
					return val != null ? new EDIData(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeEDIData() { return false; }

		[Category("AS3Receiver")]
		[Description("A set of properties related to firewall access.")]
			public Firewall Firewall
		{
			get {
				try {
					FirewallHandle val;
					// Wraps the engine's credentials handle in a new Firewall, or returns null.
					// The setter passes null through and otherwise unwraps the value.
					val = obj.GetCredentials();
					return val != null ? new Firewall(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetCredentials(value != null ? value.Unwrap() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return Firewall != null; }

		[Category("AS3Receiver")]
		[Description("An FTP command to be sent directly to the FTP server.")]
		[DefaultValue("")]
		public string FTPCommand
		{
			get {
				try {
					// The getter returns "" every time without touching the engine, so this try
					// block has nothing to catch. The setter passes the command text to
					// SetRemoteHost.
					return "";
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetRemoteHost(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The last reply from the FTP server.")]
		[DefaultValue("")]
		public string FTPLastReply
		{
			get {
				try {
					// Read-only and backed by the engine's GetLastError.
					return obj.GetLastError();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost
		{
			get {
				try {
					// Both directions use the engine's GetPassword and SetPassword calls.
					return obj.GetPassword();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetPassword(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The path to a directory for logging.")]
		[DefaultValue("")]
		public string LogDirectory
		{
			get {
				try {
					// Both directions go through the engine's log directory calls, and the
					// constructor starts the value at "".
					return obj.GetLogDirectory();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetLogDirectory(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The log file written.")]
		[DefaultValue("")]
		public string LogFile
		{
			get {
				try {
					// Read-only and backed by the engine's GetLogFile.
					return obj.GetLogFile();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The MDN-based receipt generated by the component.")]
			public MDNReceipt MDNReceipt
		{
			get {
				try {
					MdnMessage val;
					// Wraps the engine's MdnMessage in a new MDNReceipt, or returns null. The
					// setter passes null through and otherwise unwraps the value.
					val = obj.GetMdnReceipt();
					return val != null ? new MDNReceipt(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetMdnReceipt(value != null ? value.Unwrap() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeMDNReceipt() { return MDNReceipt != null; }

		[Category("AS3Receiver")]
		[Description("The URL for the Message Disposition Notification (MDN).")]
		[DefaultValue("")]
		public string MDNTo
		{
			get {
				try {
					// The getter reads GetMdnTo while the setter calls SetRequestFileName. The
					// constructor seeds that setter with "".
					return obj.GetMdnTo();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetRequestFileName(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The message ID of the incoming message.")]
		[DefaultValue("")]
		public string MessageId
		{
			get {
				try {
					// Read-only and backed by the engine's GetMessageId.
					return obj.GetMessageId();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("Controls whether to direct the server into passive mode.  Recommended if behind a firewall.")]
		[DefaultValue(true)]
		public bool Passive
		{
			get {
				try {
					// Reads IsSslEnabled and writes SetUseSsl. DefaultValue(true) matches the
					// constructor's SetUseSsl(true).
					return obj.IsSslEnabled();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetUseSsl(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The password to log in.")]
		[DefaultValue("")]
		public string Password
		{
			get {
				try {
					// The getter reads GetUserName while the setter writes SetPassword2, the call
					// the constructor seeds with "".
					return obj.GetUserName();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetPassword2(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The domain name or IP address of the FTP server.")]
		[DefaultValue("")]
		public string RemoteHost
		{
			get {
				try {
					// The getter reads GetPassword2 while the setter writes SetProxyHost.
					return obj.GetPassword2();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetProxyHost(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The current path in the FTP server.")]
		[DefaultValue("")]
		public string RemotePath
		{
			get {
				try {
					// Both directions use the engine's GetLocalFile and SetLocalFile calls, and
					// the constructor starts the value at "".
					return obj.GetLocalFile();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetLocalFile(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The port for the FTP service (default is 21).")]
		[DefaultValue(21)]
		public int RemotePort
		{
			get {
				try {
					// Both directions use GetProxyPort and SetProxyPort. The constructor seeds no
					// port, so DefaultValue(21) only tells the designer which value it need not
					// persist.
					return obj.GetProxyPort();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetProxyPort(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The AS3 request to process.")]
		public byte[] RequestB
		{
			get {
				try {
					// Returns the array the engine gives back. No copy is made in this getter.
					return obj.GetRequestBytes();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					// The setter clones the array, so later edits to the caller's array are not
					// seen through this call. Null is passed through as null.
					obj.SetRequestBytes(value != null ? (byte[])value.Clone() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Description("The AS3 request to process.")]
		[Category("AS3Receiver")]
		[DefaultValue("")]
		public string Request
		{
			get
			{
				try
				{
					// Decodes with the charset current at read time, and the setter encodes with
					// the charset current at write time. Changing the charset between a write and
					// a read can therefore return different text than was written.
					return Core.TextConverter.Decode(obj.GetRequestBytes(), obj.GetCharset());
				}
				catch(EngineException _e)
				{
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set
			{
				try
				{
					obj.SetRequestBytes(Core.TextConverter.Encode(value, obj.GetCharset()));
				}
				catch(EngineException _e)
				{
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

        /// <summary>
        /// Hands the array, offset and length to StringUtil.SubArray and stores the result as the
        /// request bytes. Unlike RequestB, it adds no separate clone step.
        /// </summary>
        public void SetRequest(byte[] value, int offset, int length)
        {
            try
            {
                obj.SetRequestBytes(StringUtil.SubArray(value, offset, length));
            }
            catch (EngineException _e)
            {
                throw new IPWorksEDIAs3receiverException(_e);
            }
}

		[Category("AS3Receiver")]
		[Description("The headers in the AS3 request.")]
			public HeaderList RequestHeaders
		{
			get {
				try {
					// Each read builds a new HeaderList over the engine's request headers, passing
					// false as the second argument where Attachments passes true.
					return new HeaderList(obj.GetRequestHeaders(), false);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The headers in the AS3 request.")]
		[DefaultValue("")]
		public string RequestHeadersString
		{
			get {
				try {
					// Gives the headers as one string through GetHeaderText and
					// SetHeadersFromText. The constructor starts the value at "".
					return obj.GetHeaderText();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetHeadersFromText(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The result of invoking ParseRequest .")]
		[DefaultValue(0)]
		public int ScanResult
		{
			get {
				try {
					// Read-only and backed by the engine's GetScanResult.
					return obj.GetScanResult();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("Your trading partner's certificate.")]
			public Certificate SignerCert
		{
			get {
				try {
					CertificateHandle val;
					// A null handle maps to null; otherwise each read builds a new Certificate.
					// The setter unwraps non-null values and passes null through.
					val = obj.GetSignerCert();
					return val != null ? new Certificate(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetSignerCert(value != null ? value.Unwrap() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() { return SignerCert != null; }

		[Category("AS3Receiver")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
			public Certificate SSLAcceptServerCert
		{
			get {
				try {
					CertificateHandle val;
					// Both directions go through the engine's GetProxy and SetProxy handle calls.
					val = obj.GetProxy();
					return val != null ? new Certificate(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetProxy(value != null ? value.Unwrap() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		[Category("AS3Receiver")]
		[Description("The certificate to be used during SSL negotiation.")]
			public Certificate SSLCert
		{
			get {
				try {
					CertificateHandle val;
					// The getter reads GetSslCert, while the setter writes SetAltProxy, the same
					// handle that SSLServerCert reads through GetAltProxy.
					val = obj.GetSslCert();
					return val != null ? new Certificate(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetAltProxy(value != null ? value.Unwrap() : null);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}

		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		[Category("AS3Receiver")]
		[Description("The server certificate for the last established connection.")]
			public Certificate SSLServerCert
		{
			get {
				try {
					CertificateHandle val;
					// Read-only and backed by GetAltProxy. Its ShouldSerialize below always
					// returns false, so the designer never persists it.
					val = obj.GetAltProxy();
					return val != null ? new Certificate(val) : null;
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		[Category("AS3Receiver")]
		[Description("Determines how the component starts the SSL negotiation. By default, SSL will not be used.")]
		[DefaultValue(As3receiverSSLStartModes.sslNone)]
		public As3receiverSSLStartModes SSLStartMode
		{
			get {
				try {
					// Stored through GetRetryCount and SetRetryCount, which the constructor seeds
					// with 3. The int cast follows the same enum rule as CompressionFormat.
					return (As3receiverSSLStartModes) obj.GetRetryCount();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetRetryCount((int)value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout
		{
			get {
				try {
					// Forwards to GetTimeout and SetTimeout. The constructor seeds 60, matching
					// the DefaultValue attribute.
					return obj.GetTimeout();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		[Category("AS3Receiver")]
		[Description("The user identifier to use for login.")]
		[DefaultValue("")]
		public string User
		{
			get {
				try {
					// The getter reads GetRemoteHost while the setter writes SetUserName, the call
					// the constructor seeds with "".
					return obj.GetRemoteHost();
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
			set {
				try {
					obj.SetUserName(value);
				} catch(EngineException _e) {
					throw new IPWorksEDIAs3receiverException(_e);
				}
			}
		}

		/// <summary>
		///   Cleanly aborts the current FTP operation.
		/// </summary>
		public void Abort()
		{
			// This guard is shared by the public methods. On the first call with rtk_pass still
			// false, DoLicenseCheck runs and the flag is set, so later calls skip the check. Abort
			// then calls the engine's Disconnect.
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				obj.Disconnect();
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        /// <summary>
        /// Holds the name of the async method in flight, or "" when none is running. One field
        /// serves every Async method, so while LogonAsync is still running, a ProcessRequestAsync
        /// call throws InvalidOperationException. The test and the assignment are separate steps
        /// taken without a lock.
        /// </summary>
        private string asyncMethodName = "";
        public System.Threading.Tasks.Task AbortAsync()
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // The check runs on the caller's thread before any task is created. A rejected call
            // therefore throws synchronously instead of returning a faulted task.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "AbortAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.Disconnect();
                }
                catch (EngineException _e)
                {
                    // An EngineException is captured, not rethrown, so the returned task completes
                    // normally and the failure shows only in the completion event's arguments.
                    // With no AbortCompleted handler attached, the error is dropped. Other
                    // exception types still fault the task, and the finally block clears the flag
                    // before that happens.
                    exception = _e; 
                }
                finally
                {
                    // The flag is cleared before the completion event is raised, so a handler may
                    // start the next async call without being rejected.
                    asyncMethodName = "";
                    if (AbortCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        // If the completion handler throws, its exception escapes the lambda and
                        // faults the returned task.
                        AbortCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString)
		{
			// Four keys are answered locally before the license guard: NodeID, BuildInfo,
			// MajorVersion and LicenseInfo. They never reach the engine or trigger the check; for
			// example, Config("MajorVersion") returns "20" while rtk_pass is still false.
			// LicenseInfo passes rtk as stored, which may be null when no key was set.
			if (configurationString == "NodeID")
				return NodeIdentity.GetNodeId();
			else if (configurationString == "BuildInfo")
				return "20.0.8162";
			else if (configurationString == "MajorVersion")
				return "20";
			else if (configurationString == "LicenseInfo")
				return LicenseManager.GetLicenseInfo(94, typeof(As3receiver), rtk, "");
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Any other string is passed whole to the engine's DoConfig, and the string it
				// returns is returned here.
				return obj.DoConfig(configurationString);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

		/// <summary>
		///   Creates an MDN receipt for the message.
		/// </summary>
		public void CreateMDNReceipt(string headers, string MDN, string message)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Passes the headers, MDN and message strings unchanged to the engine's
				// CreateMdnReceipt. The method returns nothing, so any result is left in engine
				// state.
				obj.CreateMdnReceipt(headers, MDN, message);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task CreateMDNReceiptAsync(string headers, string MDN, string message)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the same shape as AbortAsync: one pending call per instance, EngineException
            // captured into CreateMDNReceiptCompleted instead of faulting the task.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "CreateMDNReceiptAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.CreateMdnReceipt(headers, MDN, message);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (CreateMDNReceiptCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        CreateMDNReceiptCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Deletes a file found in the path pointed by the {{RemotePath}} property.
		/// </summary>
		public void DeleteFile(string fileName)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Forwards the file name to the engine's SetLogFile.
				obj.SetLogFile(fileName);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task DeleteFileAsync(string fileName)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through DeleteFileCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "DeleteFileAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.SetLogFile(fileName);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (DeleteFileCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        DeleteFileCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Returns the size, in bytes, of a file on the server.
		/// </summary>
		public void GetFileSize(string fileName)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// The method returns void, so whatever the engine's GetFileSize produces is not
				// returned to the caller here.
				obj.GetFileSize(fileName);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task GetFileSizeAsync(string fileName)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through GetFileSizeCompleted, whose
            // arguments carry only error details.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "GetFileSizeAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.GetFileSize(fileName);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (GetFileSizeCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        GetFileSizeCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Returns the date-time stamp of a file on the server.
		/// </summary>
		public void GetFileTime(string fileName)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Forwards to the engine's GetFileInfo and returns void, so no time value is
				// handed back by this method.
				obj.GetFileInfo(fileName);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task GetFileTimeAsync(string fileName)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through GetFileTimeCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "GetFileTimeAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.GetFileInfo(fileName);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (GetFileTimeCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        GetFileTimeCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Lists the contents of the current directory.
		/// </summary>
		public void ListDirectory(string filesToList)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Forwards filesToList to the engine's DeleteRemoteFile.
				obj.DeleteRemoteFile(filesToList);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task ListDirectoryAsync(string filesToList)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through ListDirectoryCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "ListDirectoryAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.DeleteRemoteFile(filesToList);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (ListDirectoryCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        ListDirectoryCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Lists the contents of the current directory, in long format.
		/// </summary>
		public void ListDirectoryLong(string filesToList)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Forwards filesToList to the engine's RenameRemoteFile.
				obj.RenameRemoteFile(filesToList);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task ListDirectoryLongAsync(string filesToList)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through ListDirectoryLongCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "ListDirectoryLongAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.RenameRemoteFile(filesToList);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (ListDirectoryLongCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        ListDirectoryLongCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Logs off of an FTP server.
		/// </summary>
		public void Logoff()
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Calls the engine's Close.
				obj.Close();
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task LogoffAsync()
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through LogoffCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "LogoffAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.Close();
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (LogoffCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        LogoffCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Logs onto an FTP server.
		/// </summary>
		public void Logon()
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Calls the engine's Connect.
				obj.Connect();
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task LogonAsync()
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through LogonCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "LogonAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.Connect();
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (LogonCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        LogonCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Checks the incoming request for validity (method and headers).
		/// </summary>
		public void ParseRequest()
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Calls the engine's ParseRequest, which takes no arguments here.
				obj.ParseRequest();
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task ParseRequestAsync()
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through ParseRequestCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "ParseRequestAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.ParseRequest();
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (ParseRequestCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        ParseRequestCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Processes the AS3 request.
		/// </summary>
		public void ProcessRequest()
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Calls the engine's Process.
				obj.Process();
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task ProcessRequestAsync()
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through ProcessRequestCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "ProcessRequestAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.Process();
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (ProcessRequestCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        ProcessRequestCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Reads the specified AS3 message from the FTP server.
		/// </summary>
		public void ReadRequest(string filename)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Forwards the file name to the engine's SendFile.
				obj.SendFile(filename);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task ReadRequestAsync(string filename)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through ReadRequestCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "ReadRequestAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.SendFile(filename);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (ReadRequestCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        ReadRequestCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		///   Resets the component.
		/// </summary>
		public void Reset()
		{
			// Reset has no async variant and does not check asyncMethodName, so it can run while
			// an async call is still pending. After the guard, it calls the engine's ResetState.
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				obj.ResetState();
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

		/// <summary>
		///   Sends an AS3 response.
		/// </summary>
		public void SendResponse(string filename)
		{
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
			try
			{
				// Forwards the file name to the engine's SendFileWithReceipt.
				obj.SendFileWithReceipt(filename);
			}
			catch(EngineException _e)
			{
				throw new IPWorksEDIAs3receiverException(_e);
			}
		}

        public System.Threading.Tasks.Task SendResponseAsync(string filename)
        {
			if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
            // Follows the AbortAsync pattern, reporting through SendResponseCompleted.
            if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
            asyncMethodName = "SendResponseAsync";
            return System.Threading.Tasks.Task.Run(() =>
            {
                EngineException exception = null;
                try
                {
                    obj.SendFileWithReceipt(filename);
                }
                catch (EngineException _e)
                {
                    exception = _e; 
                }
                finally
                {
                    asyncMethodName = "";
                    if (SendResponseCompleted != null)
                    {
                        As3receiverAsyncCompletedEventArgs e = new As3receiverAsyncCompletedEventArgs();
                        if (exception != null)
                        {
                            e._ErrorCode = exception.GetCode();
                            e._Description = exception.GetDescription();
                        }
                        SendResponseCompleted(this, e);
                    }
                }
            });
        }


    /// <summary>
    /// These delegates are declared inside the class body, so outside code names them as
    /// As3receiver.OnAbortCompletedHandler and so on. All thirteen completion delegates share
    /// As3receiverAsyncCompletedEventArgs.
    /// </summary>
    public delegate void OnAbortCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnCreateMDNReceiptCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnDeleteFileCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnGetFileSizeCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnGetFileTimeCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnListDirectoryCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnListDirectoryLongCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnLogoffCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnLogonCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnParseRequestCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnProcessRequestCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnReadRequestCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);

    public delegate void OnSendResponseCompletedHandler(object sender, As3receiverAsyncCompletedEventArgs e);


    /// <summary>
    /// Delegates for the engine-raised events. Each has its own argument type, which the matching
    /// Fire method fills before invoking it.
    /// </summary>
    public delegate void OnConnectionStatusHandler(object sender, As3receiverConnectionStatusEventArgs e);
    public delegate void OnDirListHandler(object sender, As3receiverDirListEventArgs e);
    public delegate void OnEndTransferHandler(object sender, As3receiverEndTransferEventArgs e);
    public delegate void OnErrorHandler(object sender, As3receiverErrorEventArgs e);
    public delegate void OnLogHandler(object sender, As3receiverLogEventArgs e);
    public delegate void OnPITrailHandler(object sender, As3receiverPITrailEventArgs e);
    public delegate void OnSignerCertInfoHandler(object sender, As3receiverSignerCertInfoEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, As3receiverSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, As3receiverSSLStatusEventArgs e);
    public delegate void OnStartTransferHandler(object sender, As3receiverStartTransferEventArgs e);
    public delegate void OnTransferHandler(object sender, As3receiverTransferEventArgs e);
	}
}
