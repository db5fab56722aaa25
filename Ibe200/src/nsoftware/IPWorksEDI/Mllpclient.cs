/*
 * Wraps an MLLP client engine as a designer-friendly component: properties and methods forward to
 * the engine held in obj, and EngineException failures are rethrown as
 * IPWorksEDIMllpclientException. Methods that act on the engine first call EnsureLicense, which
 * runs the license check at most once per instance; property accessors skip it. The *Async methods
 * go through RunAsync, which allows only one pending operation at a time and raises the matching
 * *Completed event from a worker thread. The public Fire* methods build event-args objects, stamp
 * them with the engine's current charset and invoke the user's handlers. A handler that throws is
 * converted into an EngineException that is stored on the engine.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;

using Ibe200.Database;
using Core;
namespace nsoftware.IPWorksEDI {
/// <summary>
///   The Mllpclient component is used to exchange MLLP messages with a remote MLLP server.
/// </summary>
/// <remarks>
///   <para>The Mllpclient component is a general-purpose MLLP component for creating secure/non-secure client applications.</para>
///   <para>The component is used to connect to a <B>MLLP Server</B> using the <B>Connect</B> and <B>Disconnect</B> methods. Once a connection is established, the component can be used to send data to the server using the <B>Send</B> method, and receive data from the server using the <B>DoEvents</B> method.</para>
///   <para>SSL (TLS and SSL) can be used to create a secure connection.</para>
/// </remarks>
public class Mllpclient : System.ComponentModel.Component , ISocketEvents, IBaseEvents {
	
	#region Private Fields
	
	/// <summary>
	/// Engine instance behind every property and method, built in the constructor with this
	/// component and syncObj.
	/// </summary>
	private MllpClient obj;
	
	
	/// <summary>
	/// Lock object handed to the engine at construction; the SyncRoot property can later replace
	/// what the engine uses.
	/// </summary>
	private object syncObj;
	
	/// <summary>
	/// Runtime license key. A null or empty value means none was supplied, and the RuntimeLicense
	/// getter fills it lazily from LicenseManager.
	/// </summary>
	private string rtk;

	/// <summary>
	/// Once true it never goes back to false, so EnsureLicense calls DoLicenseCheck at most once
	/// per instance.
	/// </summary>
	private bool rtkPass;
	
	/// <summary>Stores the context object supplied at construction.</summary>
	private object uiContext;

	#endregion
	
	#region Constructors
	
	public Mllpclient() : this(""){}

	// Constructor overload that stores a context object.
	public Mllpclient(object context) : this("")
	{
		this.uiContext = context;
	}

	/// <summary>
	/// Name of the async operation in flight, or empty when none is pending; RunAsync uses it as a
	/// one-at-a-time guard.
	/// </summary>
	private string asyncMethodName = "";

	/// <summary>
	/// Builds the engine with default settings, then checks the license right away only if a
	/// non-empty key is given. The parameterless constructor passes "", so its check is deferred
	/// until the first EnsureLicense.
	/// </summary>
	public Mllpclient(string rtk) {
		try {
			syncObj = new object();
			obj = new MllpClient(this, syncObj);
				// These values match the DefaultValue attributes on KeepAlive, LocalPort,
				// RemoteHost, RemotePort and Timeout, so a designer treats a fresh instance as
				// unchanged.
				obj.SetKeepAlive(false); obj.SetLocalPort(0); obj.SetRemoteHost(""); obj.SetRemotePort(0); obj.SetTimeout(60);
			
		}
		catch(EngineException ce) { 
			
		}

		if (rtk != null && rtk.Length > 0) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtkPass = true;
		}
	}
	
	#endregion
	
	#region Destructors
	
	/// <summary>
	/// Releases the engine; every member that touches obj must not be used afterwards.
	/// </summary>
	private void MyDispose() {
		obj.Dispose();
	}
	
	/// <summary>
	///   Clean up resources.
	/// </summary>
	protected override void Dispose(bool disposing) {
		// The try/finally makes base.Dispose run even if the engine's disposal throws. The engine
		// is disposed whether disposing is true or false.
		try {
			MyDispose();
		} finally {
			base.Dispose(disposing);
		}
	}

	#endregion
	
	#region Internal Methods

	/// <summary>
	/// Converts an exception from a user handler into OnError arguments. It does nothing when
	/// OnError has no subscribers.
	/// </summary>
	private void ReportEventError(EngineException ce) {
		if (OnError != null) {
			MllpclientErrorEventArgs ee = new MllpclientErrorEventArgs();
			ee._ErrorCode = ce.GetCode();
			ee._Description = ce.GetDescription();
			OnError(this, ee);
		}
	}
	#endregion
	
	#region Private Methods

	/// <summary>
	/// Passes the stored key and this type to LicenseManager. A LicenseException sends its message
	/// to ShowTrialDialog, and the instance is then marked as checked.
	/// </summary>
	private void DoLicenseCheck()
    {
        try
        {
			LicenseManager.CheckLicense(83, typeof(Mllpclient), rtk);
		}
		catch(LicenseException ex)
		{
			string error = "IPWorks EDI 2020 (Mllpclient)";
			string message = ex.Message;
			ShowTrialDialog(message, error);
			rtkPass = true;
		}
		
	}

	private void ShowTrialDialog(string error, string title) {}

	/// <summary>
	/// Called at the start of every public method that reaches the engine, and by RunAsync on the
	/// caller's thread before the task starts.
	/// </summary>
	private void EnsureLicense() {
		if (!rtkPass) {
			DoLicenseCheck();
			rtkPass = true;
		}
	}

	/// <summary>
	/// Runs an engine call on a thread-pool task. An EngineException is caught and handed to
	/// completed instead of faulting the task. Any other exception still faults the task, but
	/// finally runs first, so completed is called with a null error.
	/// </summary>
	private System.Threading.Tasks.Task RunAsync(string methodName, Action operation, Action<EngineException> completed) {
		EnsureLicense();
		// A second async call made before the first finishes throws here. For example, SendAsync
		// while ConnectAsync is pending reports 'ConnectAsync' in the message.
		if (asyncMethodName.Length > 0) {
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
		}
		asyncMethodName = methodName;
		return System.Threading.Tasks.Task.Run(() => {
			EngineException error = null;
			try {
				operation();
			}
			catch (EngineException ex) {
				error = ex;
			}
			finally {
				// The name is cleared before completed runs, so a *Completed handler can start
				// another async operation without hitting the guard.
				asyncMethodName = "";
				completed(error);
			}
		});
	}

	/// <summary>
	/// Copies code and description from a failed operation. With a null error, the error fields are
	/// simply left unset.
	/// </summary>
	private MllpclientAsyncCompletedEventArgs CreateCompletedArgs(EngineException error) {
		MllpclientAsyncCompletedEventArgs args = new MllpclientAsyncCompletedEventArgs();
		if (error != null) {
			args._ErrorCode = error.GetCode();
			args._Description = error.GetDescription();
		}
		return args;
	}
	
	#endregion

	#region Public Properties

	/// <summary>Runtime license key (derived automatically from the development license).</summary>
	[System.ComponentModel.DefaultValue("")]
	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		// A key already stored is returned without asking LicenseManager. Otherwise the fetched
		// key is cached in rtk, so later reads skip the lookup. The getter returns "" rather than
		// null.
		get { 
			if (rtk != null && rtk.Length > 0) {
				return rtk;
			}
			try {
						int sl = 0;
						rtk = LicenseManager.GetRuntimeLicense(83, typeof(Mllpclient), ref sl);
			}
			catch (Exception ex) {
			
			}
			if (rtk != null) {
				return rtk;
			}
			return ""; 
		}
		// A non-empty value replaces the key, and "-" clears it. "-" is first stored and then set
		// to null by the second test, so the next get queries LicenseManager again. Null or ""
		// leaves the key unchanged.
		set {
			if (value != null && value.Length > 0) {
				rtk = value;
			}
			if (value == "-") {
				rtk = null;
			}
		}
	}

	[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
	[System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.nsoftware.example")]
	public string About {
		// Fixed text; the setter discards every assignment.
		get { return "IPWorks EDI 2020 [Build 8162]"; }
		set { }
	}

	[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot
	{
		// Reads and writes go straight to the engine, so this can differ from the syncObj passed
		// at construction once it has been set.
		set { obj.SetSyncRoot(value); }
		get { return obj.GetSyncRoot(); }
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("Triggers a connection or disconnection.")]
	[System.ComponentModel.DefaultValue(false)]
	public bool Connected {
		// Like every engine-backed property below, both accessors translate EngineException into
		// IPWorksEDIMllpclientException. Callers catch only the wrapper type.
		get {
			try {
				return obj.GetConnected();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetConnected(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get {
			try {
				// A new Firewall wrapper is built around the engine handle on every read, so two
				// reads give distinct objects. A null handle yields null.
				FirewallHandle handle = obj.GetFirewall();
				return handle != null ? new Firewall(handle) : null;
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				// Unwrap hands the engine its underlying handle, and a null value passes null
				// through to the engine.
				obj.SetFirewall(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() {
		return this.Firewall != null;
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The raw HL7 data to send.")]
	public byte[] InputDataB {
		get {
			try {
				return obj.GetInputData();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				// The array is cloned before it is stored, so later changes to the caller's array
				// do not alter the pending message.
				obj.SetInputData(value != null ? (byte[])value.Clone() : null);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Description("The raw HL7 data to send.")]
	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.DefaultValue("")]
	public string InputData {
		get {
			try {
				// Decodes with the engine's current charset, so the same stored bytes can read
				// differently after the charset changes. The setter encodes with the same charset.
				return TextConverter.BytesToString(obj.GetInputData(), obj.GetCharset());
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetInputData(TextConverter.StringToBytes(value, obj.GetCharset()));
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	public void SetInputData(byte[] value, int offset, int length) {
		try {
			// Only the slice selected by offset and length is copied and stored, so the caller can
			// reuse the whole array afterwards.
			obj.SetInputData(StringUtil.CopyRange(value, offset, length));
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The path of a file containing HL7 data to send.")]
	[System.ComponentModel.DefaultValue("")]
	public string InputFilename {
		get {
			try {
				return obj.GetInputFileName();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetInputFileName(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("When True, KEEPALIVE packets are enabled (for long connections).")]
	[System.ComponentModel.DefaultValue(false)]
	public bool KeepAlive {
		get {
			try {
				return obj.GetKeepAlive();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetKeepAlive(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[System.ComponentModel.DefaultValue("")]
	public string LocalHost {
		get {
			try {
				return obj.GetLocalHost();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetLocalHost(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The TCP port in the local host where the component binds.")]
	[System.ComponentModel.DefaultValue(0)]
	public int LocalPort {
		get {
			try {
				return obj.GetLocalPort();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetLocalPort(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The raw HL7 data received.")]
	public byte[] OutputDataB {
		get {
			// This getter makes no copy of its own, unlike the InputDataB setter.
			try {
				return obj.GetOutputData();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Description("The raw HL7 data received.")]
	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.DefaultValue("")]
	public string OutputData {
		get {
			try {
				// Same charset-dependent decoding as InputData, applied to the received bytes.
				return TextConverter.BytesToString(obj.GetOutputData(), obj.GetCharset());
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The path of a file in which to store received HL7 data.")]
	[System.ComponentModel.DefaultValue("")]
	public string OutputFilename {
		get {
			try {
				return obj.GetOutputFileName();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetOutputFileName(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The address of the remote host.  Domain names are resolved to IP addresses.")]
	[System.ComponentModel.DefaultValue("")]
	public string RemoteHost {
		get {
			try {
				return obj.GetRemoteHost();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetRemoteHost(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The TCP port in the remote host.")]
	[System.ComponentModel.DefaultValue(0)]
	public int RemotePort {
		get {
			try {
				return obj.GetRemotePort();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetRemotePort(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	public Certificate SSLAcceptServerCert {
		get {
			try {
				// Same wrap-per-read pattern as Firewall; the setter unwraps, and null passes
				// through as null.
				CertificateHandle handle = obj.GetSSLAcceptServerCert();
				return handle != null ? new Certificate(handle) : null;
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetSSLAcceptServerCert(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() {
		return SSLAcceptServerCert != null;
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
	public Certificate SSLCert {
		get {
			try {
				CertificateHandle handle = obj.GetSSLCert();
				return handle != null ? new Certificate(handle) : null;
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetSSLCert(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() {
		return SSLCert != null;
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("Whether TLS/SSL is enabled.")]
	[System.ComponentModel.DefaultValue(false)]
	public bool SSLEnabled {
		get {
			try {
				return obj.GetSSLEnabled();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetSSLEnabled(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
			try {
				// Read-only: it reflects the engine's state from the last connection and has no
				// setter.
				CertificateHandle handle = obj.GetSSLServerCert();
				return handle != null ? new Certificate(handle) : null;
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() {
		// Always false, so the designer never persists this read-only value.
		return false;
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("A timeout for the component.")]
	[System.ComponentModel.DefaultValue(60)]
	public int Timeout {
		get {
			try {
				return obj.GetTimeout();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetTimeout(value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	[System.ComponentModel.Category("MLLPClient")]
	[System.ComponentModel.Description("The MLLP version to use.")]
	[System.ComponentModel.DefaultValue(MllpclientVersions.mvVersion2)]
	public MllpclientVersions Version {
		get {
			try {
				// The engine stores the version as an int. An int without a matching enum member
				// comes back as an unnamed MllpclientVersions value rather than failing.
				return (MllpclientVersions)obj.GetVersion();
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
		set {
			try {
				obj.SetVersion((int)value);
			} catch (EngineException ex) {
				throw new IPWorksEDIMllpclientException(ex);
			}
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// The four keys below are answered locally without a license check or engine call. Any other
	/// string goes to the engine after EnsureLicense. For example, "BuildInfo" returns a constant,
	/// while "Timeout"-style keys reach obj.Config.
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
			// Passes rtk as stored, which may be null if no key was supplied or fetched yet.
			return LicenseManager.GetLicenseInfo(83, typeof(Mllpclient), rtk, "");
		}
		EnsureLicense();
		try {
			return obj.Config(configurationString);
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	/// <summary>
	/// Synchronous counterpart of ConnectAsync. Errors surface as thrown exceptions here, but as
	/// args on ConnectCompleted for the async form.
	/// </summary>
	public void Connect(string host, int port) {
		EnsureLicense();
		try {
			obj.Connect(host, port);
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public System.Threading.Tasks.Task ConnectAsync(string host, int port) {
		// host and port are captured by the lambda. ConnectCompleted is raised on the thread-pool
		// thread, not the caller's, so handlers that touch UI must marshal themselves.
		return RunAsync("ConnectAsync", () => obj.Connect(host, port), error => {
			if (ConnectCompleted != null) ConnectCompleted(this, CreateCompletedArgs(error));
		});
	}

	public void Disconnect() {
		EnsureLicense();
		try {
			obj.Disconnect();
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public System.Threading.Tasks.Task DisconnectAsync() {
		// Same shape as ConnectAsync, with DisconnectCompleted raised from the worker thread.
		return RunAsync("DisconnectAsync", () => obj.Disconnect(), error => {
			if (DisconnectCompleted != null) DisconnectCompleted(this, CreateCompletedArgs(error));
		});
	}

	public void DoEvents() {
		EnsureLicense();
		try {
			// Runs on the caller's thread and blocks until the engine returns.
			obj.DoEvents();
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public void Interrupt() {
		EnsureLicense();
		try {
			obj.Interrupt();
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public void Reset() {
		EnsureLicense();
		try {
			obj.Reset();
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public void Send() {
		EnsureLicense();
		try {
			obj.Send();
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public System.Threading.Tasks.Task SendAsync() {
		// Sends whatever input the engine holds (data, file or stream), so set it before starting.
		return RunAsync("SendAsync", () => obj.Send(), error => {
			if (SendCompleted != null) SendCompleted(this, CreateCompletedArgs(error));
		});
	}

	public void SetInputStream(System.IO.Stream inputStream) {
		EnsureLicense();
		try {
			// The caller's stream is wrapped by StreamHelper before the engine receives it.
			obj.AttachInputStream(StreamHelper.Wrap(inputStream));
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public System.Threading.Tasks.Task SetInputStreamAsync(System.IO.Stream inputStream) {
		// The wrapping happens inside the task, so the stream is touched on the worker thread.
		return RunAsync("SetInputStreamAsync", () => obj.AttachInputStream(StreamHelper.Wrap(inputStream)), error => {
			if (SetInputStreamCompleted != null) SetInputStreamCompleted(this, CreateCompletedArgs(error));
		});
	}

	public void SetOutputStream(System.IO.Stream outputStream) {
		EnsureLicense();
		try {
			// Mirror of SetInputStream for the stream that receives incoming data.
			obj.AttachOutputStream(StreamHelper.Wrap(outputStream));
		} catch (EngineException ex) {
			throw new IPWorksEDIMllpclientException(ex);
		}
	}

	public System.Threading.Tasks.Task SetOutputStreamAsync(System.IO.Stream outputStream) {
		// Completion is reported through SetOutputStreamCompleted, following the same rules as the
		// other async methods.
		return RunAsync("SetOutputStreamAsync", () => obj.AttachOutputStream(StreamHelper.Wrap(outputStream)), error => {
			if (SetOutputStreamCompleted != null) SetOutputStreamCompleted(this, CreateCompletedArgs(error));
		});
	}

	#endregion

	#region Events

	/// <summary>Fires immediately after receiving an acknowledgement from the server.</summary>
	[System.ComponentModel.Description("Fires immediately after receiving an acknowledgement from the server.")]
	public event OnAckInHandler OnAckIn
	;
	public delegate void OnAckInHandler(object sender, MllpclientAckInEventArgs e)
	;
	/// <summary>
	/// Every Fire* method follows this pattern. It returns before allocating args when nobody
	/// subscribes. It stamps the args with the engine charset, invokes the handlers, and turns a
	/// handler exception into an EngineException with code -1. That exception is passed to OnError
	/// and stored on the engine with SetEventError.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireAckIn(bool accepted)
	{
		if (OnAckIn == null) return;
		MllpclientAckInEventArgs e = new MllpclientAckInEventArgs();
		e.Charset = obj.GetCharset();
		e._Accepted = accepted;
		try
		{
			OnAckIn(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the AckIn event handler: " + _e.Message);
			ReportEventError(ce);
			// Storing the error on the engine lets it report the handler failure after control
			// returns to it.
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fires immediately before sending an acknowledgement to the server.</summary>
	[System.ComponentModel.Description("Fires immediately before sending an acknowledgement to the server.")]
	public event OnAckOutHandler OnAckOut
	;
	public delegate void OnAckOutHandler(object sender, MllpclientAckOutEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireAckOut(bool[] accept)
	{
		// With no subscriber, accept[0] keeps whatever value the caller placed there.
		if (OnAckOut == null) return;
		MllpclientAckOutEventArgs e = new MllpclientAckOutEventArgs();
		e.Charset = obj.GetCharset();
		// accept is a one-element in/out array: the handler sees the incoming choice and may
		// change it.
		e._Accept = accept[0];
		try
		{
			OnAckOut(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the AckOut event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
		// The handler's choice is written back even if the handler threw after changing it.
		accept[0] = e._Accept;
	}

	/// <summary>Fired immediately after a connection completes (or fails).</summary>
	[System.ComponentModel.Description("Fired immediately after a connection completes (or fails).")]
	public event OnConnectedHandler OnConnected
	;
	public delegate void OnConnectedHandler(object sender, MllpclientConnectedEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireConnected(int statusCode, string description)
	{
		if (OnConnected == null) return;
		MllpclientConnectedEventArgs e = new MllpclientConnectedEventArgs();
		// The status code and description are copied unchanged into the args.
		e.Charset = obj.GetCharset();
		e._StatusCode = statusCode;
		e._Description = description;
		try
		{
			OnConnected(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the Connected event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fired to indicate changes in connection state.</summary>
	[System.ComponentModel.Description("Fired to indicate changes in connection state.")]
	public event OnConnectionStatusHandler OnConnectionStatus
	;
	public delegate void OnConnectionStatusHandler(object sender, MllpclientConnectionStatusEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
	{
		if (OnConnectionStatus == null) return;
		MllpclientConnectionStatusEventArgs e = new MllpclientConnectionStatusEventArgs();
		e.Charset = obj.GetCharset();
		// connectionEvent, statusCode and description are passed through as given.
		e._ConnectionEvent = connectionEvent;
		e._StatusCode = statusCode;
		e._Description = description;
		try
		{
			OnConnectionStatus(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fired when a connection is closed.</summary>
	[System.ComponentModel.Description("Fired when a connection is closed.")]
	public event OnDisconnectedHandler OnDisconnected
	;
	public delegate void OnDisconnectedHandler(object sender, MllpclientDisconnectedEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireDisconnected(int statusCode, string description)
	{
		if (OnDisconnected == null) return;
		MllpclientDisconnectedEventArgs e = new MllpclientDisconnectedEventArgs();
		// Same handler-failure path as the other events.
		e.Charset = obj.GetCharset();
		e._StatusCode = statusCode;
		e._Description = description;
		try
		{
			OnDisconnected(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the Disconnected event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fires after incoming HL7 data finishes transferring.</summary>
	[System.ComponentModel.Description("Fires after incoming HL7 data finishes transferring.")]
	public event OnEndTransferHandler OnEndTransfer
	;
	public delegate void OnEndTransferHandler(object sender, MllpclientEndTransferEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireEndTransfer()
	{
		if (OnEndTransfer == null) return;
		MllpclientEndTransferEventArgs e = new MllpclientEndTransferEventArgs();
		// No payload beyond the charset; this marks the start of a transfer boundary.
		e.Charset = obj.GetCharset();
		try
		{
			OnEndTransfer(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the EndTransfer event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Information about errors during data delivery.</summary>
	[System.ComponentModel.Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError
	;
	public delegate void OnErrorHandler(object sender, MllpclientErrorEventArgs e)
	;
	/// <summary>
	/// Unlike the other Fire methods, a failing OnError handler is not passed back to
	/// ReportEventError. Doing so would call the same handler again with its own error.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description)
	{
		if (OnError == null) return;
		MllpclientErrorEventArgs e = new MllpclientErrorEventArgs();
		e.Charset = obj.GetCharset();
		e._ErrorCode = errorCode;
		e._Description = description;
		try
		{
			OnError(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
			// Only stored on the engine; no further event is raised.
			obj.SetEventError(ce);
		}
	}

	/// <summary>Provides logging information.</summary>
	[System.ComponentModel.Description("Provides logging information.")]
	public event OnLogHandler OnLog
	;
	public delegate void OnLogHandler(object sender, MllpclientLogEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireLog(int logLevel, string message, string logType)
	{
		if (OnLog == null) return;
		MllpclientLogEventArgs e = new MllpclientLogEventArgs();
		// logLevel, message and logType go to the handler unchanged.
		e.Charset = obj.GetCharset();
		e._LogLevel = logLevel;
		e._Message = message;
		e._LogType = logType;
		try
		{
			OnLog(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the Log event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fired after the server presents its certificate to the client.</summary>
	[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication
	;
	public delegate void OnSSLServerAuthenticationHandler(object sender, MllpclientSSLServerAuthenticationEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
	{
		if (OnSSLServerAuthentication == null) return;
		MllpclientSSLServerAuthenticationEventArgs e = new MllpclientSSLServerAuthenticationEventArgs();
		e.Charset = obj.GetCharset();
		// The encoded certificate array is assigned as is, without a copy.
		e._CertEncodedB = certEncoded;
		e._CertSubject = certSubject;
		e._CertIssuer = certIssuer;
		e._Status = status;
		// Seeds the handler with the caller's current accept decision; the result is written back
		// below.
		e._Accept = accept[0];
		try
		{
			OnSSLServerAuthentication(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
		// Whatever the handler leaves in Accept becomes the decision in accept[0], including after
		// a handler exception.
		accept[0] = e._Accept;
	}

	/// <summary>Shows the progress of the secure connection.</summary>
	[System.ComponentModel.Description("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus
	;
	public delegate void OnSSLStatusHandler(object sender, MllpclientSSLStatusEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireSSLStatus(string message)
	{
		if (OnSSLStatus == null) return;
		MllpclientSSLStatusEventArgs e = new MllpclientSSLStatusEventArgs();
		// Only the message is carried.
		e.Charset = obj.GetCharset();
		e._Message = message;
		try
		{
			OnSSLStatus(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the SSLStatus event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fires before incoming HL7 data begins transferring.</summary>
	[System.ComponentModel.Description("Fires before incoming HL7 data begins transferring.")]
	public event OnStartTransferHandler OnStartTransfer
	;
	public delegate void OnStartTransferHandler(object sender, MllpclientStartTransferEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireStartTransfer()
	{
		if (OnStartTransfer == null) return;
		MllpclientStartTransferEventArgs e = new MllpclientStartTransferEventArgs();
		// No payload beyond the charset, matching FireEndTransfer.
		e.Charset = obj.GetCharset();
		try
		{
			OnStartTransfer(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the StartTransfer event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>Fires during incoming data transfer.</summary>
	[System.ComponentModel.Description("Fires during incoming data transfer.")]
	public event OnTransferHandler OnTransfer
	;
	public delegate void OnTransferHandler(object sender, MllpclientTransferEventArgs e)
	;
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public void FireTransfer(long bytesTransferred, byte[] data)
	{
		if (OnTransfer == null) return;
		MllpclientTransferEventArgs e = new MllpclientTransferEventArgs();
		e.Charset = obj.GetCharset();
		e._BytesTransferred = bytesTransferred;
		// The data array reaches handlers by reference, and bytesTransferred is passed as given.
		e._DataB = data;
		try
		{
			OnTransfer(this, e);
		}
		catch(Exception _e)
		{
			EngineException ce = new EngineException(_e, -1, "An unhandled error occurred in the Transfer event handler: " + _e.Message);
			ReportEventError(ce);
			obj.SetEventError(ce);
		}
	}

	/// <summary>
	/// Raised from RunAsync's finally on a worker thread. The args carry error details only when
	/// the engine call threw EngineException.
	/// </summary>
	public event OnConnectCompletedHandler ConnectCompleted;
	public delegate void OnConnectCompletedHandler(object sender, MllpclientAsyncCompletedEventArgs e);

	public event OnDisconnectCompletedHandler DisconnectCompleted;
	public delegate void OnDisconnectCompletedHandler(object sender, MllpclientAsyncCompletedEventArgs e);

	/// <summary>
	/// Raised after SendAsync's engine call ends, whether it succeeded or failed.
	/// </summary>
	public event OnSendCompletedHandler SendCompleted;
	public delegate void OnSendCompletedHandler(object sender, MllpclientAsyncCompletedEventArgs e);

	/// <summary>
	/// Raised after SetInputStreamAsync attaches the wrapped stream, or fails to.
	/// </summary>
	public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;
	public delegate void OnSetInputStreamCompletedHandler(object sender, MllpclientAsyncCompletedEventArgs e);

	/// <summary>
	/// Raised after SetOutputStreamAsync finishes, with the same threading as the other *Completed
	/// events.
	/// </summary>
	public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;
	public delegate void OnSetOutputStreamCompletedHandler(object sender, MllpclientAsyncCompletedEventArgs e);

	#endregion
	
}
}
