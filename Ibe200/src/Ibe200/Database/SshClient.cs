/*
 * Acts as the client side of an SSH-2 connection over SshProtocolBase: it connects and logs off,
 * answers the server's key exchange, checks the server host key, authenticates the user, sends
 * channel requests and can reconnect on its own. Connect and Login(true) reach OnConnected, which
 * opens the transport and then runs AuthenticateUser. Key exchange replies come in through
 * HandleUserAuthMessage, which passes them to HandleKeyExchangeMessage until keyExchangeState is
 * 4. Settings are read and written by name in GetSetting, and events go to optional log and client
 * sinks. Connection changes take the SyncRoot lock.
 */
using Core;
using Ibe200.Database;

namespace Ibe200.Database {
	internal class SshClient : SshProtocolBase {
		/// <summary>
		/// Used as both the window class and the window title passed to FindWindow; when no such
		/// window exists, the agent is tried only if pageantAuth is 2.
		/// </summary>
		private const string PageantWindowName = "Pageant";
		/// <summary>
		/// Largest group size, in bits, offered in SSH_MSG_KEX_DH_GEX_REQUEST; 1024 is sent as the
		/// minimum and preferredDhGroupBits between the two.
		/// </summary>
		private const int MaxDhGroupBits = 8 * 1024;
		/// <summary>
		/// Window message that hands the shared mapping's name to the agent window; the value is
		/// the Win32 WM_COPYDATA code.
		/// </summary>
		private const int WmCopyData = 0x004A;
		/// <summary>
		/// Identifier placed in the copy-data block sent to the agent window; 32-bit processes
		/// write the same bit pattern as a signed int, see AuthenticateWithPageant.
		/// </summary>
		private const long AgentCopyDataId = 0x804E50BA;
		/// <summary>
		/// Agent message types written at byte 4 of the shared mapping for requests and expected
		/// there in the agent's replies.
		/// </summary>
		private const byte AgentRequestIdentities = 11;
		private const byte AgentIdentitiesAnswer = 12;
		private const byte AgentSignRequest = 13;
		private const byte AgentSignResponse = 14;
		private const int RsaSha256Flag = 2;
		private const int RsaSha512Flag = 4;
		private const int AgentRsaSha256Flag = 2;
		private const int AgentRsaSha512Flag = 4;
		/// <summary>
		/// Error codes carried by SshException and OnError for failures raised in this class.
		/// </summary>
		public const int HostKeyRejectedError = 1030;
		public const int HostKeyVerifyError = 1031;
		public const int AuthenticationError = 1032;
		public const int ChannelRequestError = 1033;
		public const int TerminalSizeError = 1035;
		public const int ConnectFailedError = 1036;
		public const int ReconnectStoppedError = 1037;
		public const int KeyExchangeError = 1038;
		/// <summary>
		/// AuthenticateUser tests authMode only for 6, which runs the FireSSHCustomAuth exchange,
		/// and for 5, which allows gssapi-with-mic; other methods are picked from the server's list
		/// and the configured credentials.
		/// </summary>
		public const int AuthNoneMethod = 0;
		public const int AuthPasswordMethod = 1;
		public const int AuthPublicKeyMethod = 2;
		public const int AuthKeyboardMethod = 3;
		public const int AuthGssapiMethod = 4;
		public const int AuthCustomMethod = 5;
		public const int AuthPageantMethod = 6;
		public const int AuthAnyMethod = 7;
		/// <summary>
		/// Values for pageantAuth (setting EnablePageantAuth): 0 never looks for the agent window,
		/// 1 tries the agent and moves on after a failure, 2 always tries it and ends
		/// authentication if it fails.
		/// </summary>
		public const int PageantAuthDisabled = 0;
		public const int PageantAuthEnabled = 1;
		public const int PageantAuthRequired = 2;
		public const int ConnectionStateClosed = 0;
		public const int ConnectionStateOpen = 5;
		/// <summary>
		/// Values for autoReconnect: 0 never reconnects, and any nonzero value lets
		/// OnDisconnectedInternal reconnect once reconnectEnabled is set. Value 2 also makes
		/// Connect set reconnectEnabled, even when the first connect fails.
		/// </summary>
		public const int ReconnectNever = 0;
		public const int ReconnectOnce = 1;
		public const int ReconnectAlways = 2;
		public const int SignatureNone = 0;
		public const int SignatureRsa = 1;
		public const int HostKeyNone = 0;
		public const int HostKeyRsa = 1;
		public const int HostKeyEcdsa = 2;
		/// <summary>
		/// Win32 calls used only by AuthenticateWithPageant to share a page-file backed mapping
		/// with the agent window and to signal it.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute("Kernel32", EntryPoint = "CreateFileMapping")]
		private static extern System.IntPtr CreateFileMapping(System.IntPtr p0, System.UInt32 p1, System.UInt32 p2, System.UInt32 p3, System.UInt32 p4, System.String p5);

		[System.Runtime.InteropServices.DllImportAttribute("Kernel32", EntryPoint = "OpenFileMapping")]
		private static extern System.IntPtr OpenFileMapping(System.UInt32 p0, int p1, System.String p2);

		[System.Runtime.InteropServices.DllImportAttribute("Kernel32", EntryPoint = "MapViewOfFile")]
		private static extern System.IntPtr MapViewOfFile(System.IntPtr p0, System.UInt32 p1, System.UInt32 p2, System.UInt32 p3, System.UInt32 p4);

		[System.Runtime.InteropServices.DllImportAttribute("Kernel32", EntryPoint = "UnmapViewOfFile")]
		private static extern int UnmapViewOfFile(System.IntPtr p0);

		[System.Runtime.InteropServices.DllImportAttribute("Kernel32", EntryPoint = "CloseHandle")]
		private static extern int CloseHandle(System.IntPtr p0);

		[System.Runtime.InteropServices.DllImportAttribute("user32", EntryPoint = "FindWindow")]
		private static extern System.IntPtr FindWindow(System.String p0, System.String p1);

		[System.Runtime.InteropServices.DllImportAttribute("user32", EntryPoint = "SendMessage")]
		private static extern System.IntPtr SendMessage(System.IntPtr p0, int p1, System.IntPtr p2, ref PageantCopyDataStruct p3);

		/// <summary>
		/// Order matters: GetClientSigningAlgorithm returns the first entry that fits the client
		/// key, so an RSA key gets ssh-rsa with this default list.
		/// </summary>
		private const System.String DefaultPubKeyAuthSigAlgorithms = "ssh-rsa,rsa-sha2-256,rsa-sha2-512,ssh-dss,ecdsa-sha2-nistp256,ecdsa-sha2-nistp384,ecdsa-sha2-nistp521,ssh-ed25519";
		/// <summary>
		/// Expected host key set by the caller; when both fingerprints exist, comparing with it
		/// replaces the acceptAnyServerKey starting value in VerifyServerHostKey.
		/// </summary>
		private SshHostKey serverKeyInfo;
		private bool acceptAnyServerKey;
		/// <summary>
		/// Comma-separated fingerprints accepted without the event's help; each one is compared
		/// case-insensitively with the server key's SHA256, SHA1 or MD5 form.
		/// </summary>
		private System.String acceptedFingerprints = "";
		/// <summary>
		/// CA key line in the 'type base64 comment' form that ParseSignedCert reads; setting it
		/// through SetServerCaKey also reorders the host key algorithm list.
		/// </summary>
		private System.String serverCaKey = "";
		/// <summary>
		/// Client certificate line in 'type base64 comment' form; when non-empty, its blob and type
		/// name replace the key's own during public-key authentication.
		/// </summary>
		private System.String signedCert = "";
		private System.String userName = "";
		private System.String password = "";
		/// <summary>
		/// Host key accepted during the first key exchange of a connection; later exchanges must
		/// present the same key. OnConnected clears it.
		/// </summary>
		private SshHostKey serverHostKey;
		/// <summary>
		/// Mask matched against lower-cased keyboard-interactive prompts; a match pre-fills the
		/// answer with the stored password.
		/// </summary>
		private System.String passwordPrompt = "";
		/// <summary>
		/// Starts at the AuthPublicKeyMethod value.
		/// </summary>
		private int authMode = 2;
		/// <summary>
		/// When true, the first userauth request names method none, so the server answers with its
		/// method list or lets the user in outright.
		/// </summary>
		private bool useNone = true;
		/// <summary>
		/// When true, AuthenticateUser marks each method in its tried array after one attempt and
		/// does not pick it again.
		/// </summary>
		private bool doNotRepeatAuthMethods = true;
		private System.String kerberosRealm;
		private bool kerberosDelegation = true;
		/// <summary>
		/// Lets a public-key signature that the server rejects without partial success count as a
		/// success.
		/// </summary>
		private bool allowRejectedSignature;
		private int gssapiMechanisms;
		private int autoReconnect;
		private int maxRetryCount;
		private int retryInterval = 5;
		private System.String fingerprintHashAlgorithm = "SHA256";
		/// <summary>
		/// Set only while FireSSHServerAuthentication runs, so the SSHFingerPrint* settings return
		/// a value only from inside that event.
		/// </summary>
		private SshHostKey currentHostKey;
		/// <summary>
		/// Time in milliseconds, on the ArrayCopyHelper.CurrentTimeMillis clock, before which
		/// ReconnectIfNeeded makes no attempt.
		/// </summary>
		private long nextRetryTime;
		/// <summary>
		/// Failed reconnect attempts since the last success; compared with maxRetryCount.
		/// </summary>
		private int retryCount;
		/// <summary>
		/// Gate for automatic reconnection. It is set after a successful Login(true), or by Connect
		/// when autoReconnect is 2. It is cleared by a logoff, a cancelled or aborted attempt, or
		/// running out of retries.
		/// </summary>
		private bool reconnectEnabled;
		/// <summary>
		/// Set during ReconnectIfNeeded's attempt; OnDisconnectedInternal and ReconnectIfNeeded
		/// skip reconnection while it is set, so a disconnect raised by the attempt itself starts
		/// no other attempt.
		/// </summary>
		private bool reconnecting;
		private int pageantAuth;
		private bool fallbackKeyboardAuth;
		private bool waitForChannelClose = true;
		private bool waitForServerDisconnect;
		private System.String pubKeyAuthSigAlgorithms = DefaultPubKeyAuthSigAlgorithms;
		/// <summary>
		/// True while Login(false) is closing channels and disconnecting.
		/// </summary>
		protected internal bool loggingOff;
		private bool tryAllAuthMethods;
		private ISshClientEvents clientEvents;
		private ISshLogEvents logEvents;
		/// <summary>
		/// The events object is checked against both sink interfaces; the base class is given no
		/// socket.
		/// </summary>
		public SshClient(System.Object e, System.Object o) : base(e, (System.Net.Sockets.Socket)null, o) {
			if (e is ISshLogEvents) {
				logEvents = (ISshLogEvents)e;
			}

			if (e is ISshClientEvents) {
				clientEvents = (ISshClientEvents)e;
			}

			ResetSettings();
		}

		/// <summary>
		/// Restores defaults for connection, authentication and reconnect settings. pageantAuth,
		/// fallbackKeyboardAuth, waitForChannelClose, waitForServerDisconnect, tryAllAuthMethods,
		/// fingerprintHashAlgorithm and currentHostKey keep their values.
		/// </summary>
		private void ResetSettings() {
			serverKeyInfo = null;
			acceptAnyServerKey = false;
			acceptedFingerprints = "";
			serverCaKey = "";
			signedCert = "";
			userName = "";
			password = "";
			serverHostKey = null;
			passwordPrompt = "";
			authMode = 2;
			useNone = true;
			doNotRepeatAuthMethods = true;
			kerberosRealm = null;
			kerberosDelegation = true;
			allowRejectedSignature = false;
			gssapiMechanisms = 0;
			autoReconnect = 0;
			maxRetryCount = 0;
			retryInterval = 5;
			nextRetryTime = 0L;
			retryCount = 0;
			reconnectEnabled = false;
			reconnecting = false;
			pubKeyAuthSigAlgorithms = DefaultPubKeyAuthSigAlgorithms;
			SetClientVersionString("SSH-2.0-IPWorks SSH Client 2020");
			preferredDhGroupBits = 1024;
		}

		/// <summary>
		/// Replaces a sink only when the new object implements that interface; an object
		/// implementing neither leaves the current sinks in place here but still goes to the base.
		/// </summary>
		public override void SetEvents(System.Object e) {
			if (e is ISshLogEvents) {
				logEvents = (ISshLogEvents)e;
			}

			if (e is ISshClientEvents) {
				clientEvents = (ISshClientEvents)e;
			}

			base.SetEvents(e);
		}

		public override void ClearEvents() {
			logEvents = null;
			clientEvents = null;
			base.ClearEvents();
		}

		public bool IsAuthenticated() {
			return authenticated;
		}

		public int GetAutoReconnect() {
			return autoReconnect;
		}

		public int GetMaxRetryCount() {
			return maxRetryCount;
		}

		public int GetRetryInterval() {
			return retryInterval;
		}

		public SshHostKey GetServerKeyInfo() {
			return serverKeyInfo;
		}

		public bool GetAcceptAnyServerKey() {
			return acceptAnyServerKey;
		}

		public System.String GetUserName() {
			return userName;
		}

		public System.String GetPassword() {
			return password;
		}

		public int GetAuthMode() {
			return authMode;
		}

		public int GetGssapiMechanisms() {
			return gssapiMechanisms;
		}

		public System.String GetServerCaKey() {
			return serverCaKey;
		}

		public void SetAutoReconnect(int e) {
			autoReconnect = e;
		}

		public void SetMaxRetryCount(int e) {
			maxRetryCount = e;
		}

		public void SetRetryInterval(int e) {
			retryInterval = e;
		}

		public void SetServerKeyInfo(SshHostKey e) {
			serverKeyInfo = e;
		}

		public void SetAcceptAnyServerKey(bool e) {
			acceptAnyServerKey = e;
		}

		public void SetUserName(System.String e) {
			userName = e;
		}

		public void SetPassword(System.String e) {
			password = e;
		}

		public void SetAuthMode(int e) {
			authMode = e;
		}

		public void SetGssapiMechanisms(int e) {
			gssapiMechanisms = e;
		}

		public void SetServerCaKey(System.String e) {
			serverCaKey = e;
			System.String[] algorithms = GetServerHostKeyAlgorithms();
			Core.ObjectList list = new Core.ObjectList();
			if (!SshStringUtil.IsNullOrEmpty(e)) {
				list.Add("ssh-rsa-cert-v01@openssh.com");
			}

			// Any existing copy is dropped here, compared case-insensitively, so repeated calls
			// never add it twice.
			for (int i = 0; i < algorithms.Length; i++) {
				if (!SshStringUtil.EqualsIgnoreCase(algorithms[i], "ssh-rsa-cert-v01@openssh.com")) {
					list.Add(algorithms[i]);
				}
			}

			algorithms = new System.String[list.Size()];
			for (int j = 0; j < list.Size(); j++) {
				algorithms[j] = ((System.String)list.Get(j));
			}

			SetServerHostKeyAlgorithms(algorithms);
		}

		public void SetFingerprintHashAlgorithm(System.String e) {
			fingerprintHashAlgorithm = e;
		}

		public System.String GetFingerprintHashAlgorithm() {
			return fingerprintHashAlgorithm;
		}

		/// <summary>
		/// Base state is reset first, then this class's settings.
		/// </summary>
		public override void OnReset() {
			base.OnReset();
			ResetSettings();
		}

		/// <summary>
		/// Hooks for subclasses: OnReconnecting follows a successful reconnect, and
		/// OnReconnectFailed follows a failed one with the attempt number and remaining count.
		/// </summary>
		protected internal virtual void OnReconnecting() {
		}

		protected internal virtual void OnReconnectFailed(int e, System.String o, int attempt, int remaining) {
		}

		/// <summary>
		/// Makes one reconnect attempt. It reports the attempt through OnSecureConnection, which
		/// may cancel it, then calls Login(true) under SyncRoot. remaining is -1 when retries are
		/// unlimited; with maxRetryCount 3 and retryCount 1 it is 3 - 1 - 1 = 1. A failure is
		/// reported and then rethrown wrapped, so ReconnectIfNeeded can count it.
		/// </summary>
		protected internal virtual void TryReconnect() {
			if (IsConnected()) {
				return;
			}

			bool[] cancel = new bool[1];
			int remaining = GetMaxRetryCount() <= 0 ? -1 : GetMaxRetryCount() - retryCount - 1;
			OnSecureConnection(GetRemoteHost(), GetRemotePort(), retryCount + 1, remaining, GetMaxRetryCount(), GetRetryInterval(), 0, 0, cancel);
			// A cancel turns off later automatic attempts as well as this one.
			if (cancel[0]) {
				reconnectEnabled = false;
				return;
			}

			lock (SyncRoot) {
				try {
					Login(true);
					// The counter is cleared and OnReconnecting raised only when the connection is
					// actually up after Login.
					if (IsConnected()) {
						retryCount = 0;
						OnReconnecting();
					}

					return;
				}
				catch (System.Exception ex) {
					// Errors are reported only when the attempt left the connection down.
					if (!IsConnected()) {
						OnError(SshException.GetCode(ex), SshException.GetErrorMessage(ex));
						OnReconnectFailed(SshException.GetCode(ex), SshException.GetErrorMessage(ex), retryCount + 1, remaining);
					}

					throw new SshException(ex);
				}
			}
		}

		/// <summary>
		/// Makes at most one attempt, only when retries remain (maxRetryCount of 0 or less means
		/// unlimited) and nextRetryTime has passed. Success clears retryCount, failure increments
		/// it, and an AbortedError stops reconnection altogether. Example with maxRetryCount 3 and
		/// retryInterval 5: three failures bring retryCount to 3, reconnectEnabled goes false and
		/// ReconnectStoppedError is reported. After that, later calls find no retries left.
		/// </summary>
		protected internal virtual void ReconnectIfNeeded() {
			if (reconnecting) {
				return;
			}

			if (GetMaxRetryCount() <= 0 || retryCount < GetMaxRetryCount()) {
				if (Core.ArrayCopyHelper.CurrentTimeMillis() >= nextRetryTime) {
					try {
						reconnecting = true;
						TryReconnect();
						retryCount = 0;
						return;
					}
					catch (System.Exception ex) {
						retryCount++;
						// An aborted attempt ends automatic reconnection and resets the count.
						if (ex is SshException && ((SshException)ex).GetErrorCode() == AbortedError) {
							reconnectEnabled = false;
							retryCount = 0;
						}

						return;
					}
					finally {
						// Also runs after a success, where retryCount is already 0, so only
						// failures can reach the limit.
						if (reconnectEnabled && GetMaxRetryCount() > 0 && retryCount >= GetMaxRetryCount()) {
							reconnectEnabled = false;
							if (!IsConnected()) {
								OnError(ReconnectStoppedError, "Reconnection attempts stopped. MaxRetryCount reached.");
							}
						}

						// The next attempt is scheduled on every outcome; retryInterval is in
						// seconds, so 5 gives 5000 ms.
						nextRetryTime = Core.ArrayCopyHelper.CurrentTimeMillis() + (retryInterval * 1000);
						reconnecting = false;
					}
				}
			}
		}

		/// <summary>
		/// Lets the base handle the disconnect but holds back any exception, so reconnection can
		/// still be tried. When reconnection is allowed, the held exception is reported and state
		/// is reset before the attempt; otherwise it is rethrown wrapped.
		/// </summary>
		internal override void OnDisconnectedInternal(int e) {
			System.Exception o = null;
			try {
				base.OnDisconnectedInternal(e);
			}
			catch (System.Exception ex) {
				o = ex;
			}

			if (!reconnecting && reconnectEnabled && GetAutoReconnect() > 0) {
				if (o != null) {
					OnError(SshException.GetCode(o), SshException.GetErrorMessage(o));
					ResetState();
				}

				lock (SyncRoot) {
					ReconnectIfNeeded();
				}
			}
			else if (o != null) {
				throw new SshException(o);
			}
		}

		/// <summary>
		/// Reads or writes one named setting. When e.IsGet() is true the value is returned as text;
		/// otherwise the value from e is stored and "" is returned. Names not handled here go to
		/// the base class. The SSHFingerPrint* names are read-only and give "" unless a host key is
		/// being checked (see currentHostKey), and UpdateTerminalSize is write-only.
		/// </summary>
		protected internal override System.String GetSetting(SshSettingReader e) {
			if (e.IsNamed("UseNone")) {
				if (e.IsGet()) {
					return useNone + "";
				}

				useNone = e.GetBool();
			}
			else if (e.IsNamed("AcceptAnyServerCert") || e.IsNamed("SSHAcceptAnyServerHostKey")) {
				if (e.IsGet()) {
					return GetAcceptAnyServerKey() + "";
				}

				SetAcceptAnyServerKey(e.GetBool());
			}
			else if (e.IsNamed("SSHAcceptServerHostKeyFingerPrint")) {
				if (e.IsGet()) {
					return acceptedFingerprints;
				}

				acceptedFingerprints = e.GetValue();
			}
			else if (e.IsNamed("SSHAcceptServerCAKey")) {
				if (e.IsGet()) {
					return GetServerCaKey();
				}

				SetServerCaKey(e.GetValue());
			}
			else if (e.IsNamed("DoNotRepeatAuthMethods")) {
				if (e.IsGet()) {
					return doNotRepeatAuthMethods + "";
				}

				doNotRepeatAuthMethods = e.GetBool();
			}
			else if (e.IsNamed("ClientSSHVersion") || e.IsNamed("ClientSSHVersionString")) {
				if (e.IsGet()) {
					return GetClientVersionString();
				}

				SetClientVersionString(e.GetValue());
			}
			else {
				// A read of the server version returns here; a write of it passes through this
				// chain to the base class.
				if (e.IsNamed("ServerSSHVersion") || e.IsNamed("ServerSSHVersionString")) {
					if (e.IsGet()) {
						return GetServerVersion();
					}
				}

				if (e.IsNamed("KerberosRealm")) {
					if (e.IsGet()) {
						return kerberosRealm;
					}

					kerberosRealm = e.GetValueOrNull();
				}
				else if (e.IsNamed("KerberosDelegation")) {
					if (e.IsGet()) {
						return kerberosDelegation + "";
					}

					kerberosDelegation = e.GetBool();
				}
				else if (e.IsNamed("GSSAPIMechanisms")) {
					if (e.IsGet()) {
						return GetGssapiMechanisms() + "";
					}

					SetGssapiMechanisms(e.GetInt());
				}
				else if (e.IsNamed("PreferredDHGroupBits")) {
					if (e.IsGet()) {
						return preferredDhGroupBits + "";
					}

					// The requested size goes through ClampGroupBits before it is stored.
					preferredDhGroupBits = SshKeyUtil.ClampGroupBits(e.GetInt());
				}
				else if (e.IsNamed("AllowRejectedSignature")) {
					if (e.IsGet()) {
						return allowRejectedSignature + "";
					}

					allowRejectedSignature = e.GetBool();
				}
				else if (e.IsNamed("UpdateTerminalSize") && !e.IsGet()) {
					// Expects 'channel,width,height,pixels'; for example '0,80,24,false' sends an
					// 80x24 character window-change for channel 0. Any other number of parts is
					// ignored.
					System.String[] parts = SshStringUtil.SplitList(e.GetValue(), ",");
					if (parts.Length == 4) {
						UpdateTerminalSize(FindChannel(parts[0]), ((System.Int32)SshStringUtil.ParseLong(parts[1])), ((System.Int32)SshStringUtil.ParseLong(parts[2])), CompareNoCase(parts[3], "true") == 0);
					}
				}
				else if (e.IsNamed("SignedSSHCert")) {
					if (e.IsGet()) {
						return signedCert ?? "";
					}

					signedCert = e.GetValue();
				}
				else if (e.IsNamed("SSHPubKeyAuthSigAlgorithms")) {
					if (e.IsGet()) {
						return pubKeyAuthSigAlgorithms ?? "";
					}

					pubKeyAuthSigAlgorithms = e.GetValueOrNull();
				}
				else if (e.IsNamed("PasswordPrompt")) {
					if (e.IsGet()) {
						return passwordPrompt;
					}

					passwordPrompt = e.GetValue();
				}
				else if (e.IsNamed("AutoReconnect")) {
					if (e.IsGet()) {
						return autoReconnect + "";
					}

					autoReconnect = e.GetInt();
				}
				else if (e.IsNamed("MaxRetryCount")) {
					if (e.IsGet()) {
						return maxRetryCount + "";
					}

					maxRetryCount = e.GetInt();
				}
				else if (e.IsNamed("RetryInterval")) {
					if (e.IsGet()) {
						return retryInterval + "";
					}

					retryInterval = e.GetInt();
				}
				else if (e.IsNamed("SSHFingerprintHashAlgorithm")) {
					if (e.IsGet()) {
						return GetFingerprintHashAlgorithm();
					}

					SetFingerprintHashAlgorithm(e.GetValue());
				}
				else if (e.IsNamed("EnablePageantAuth")) {
					if (e.IsGet()) {
						return pageantAuth + "";
					}

					pageantAuth = e.GetInt();
				}
				else if (e.IsNamed("FallbackKeyboardAuth")) {
					if (e.IsGet()) {
						return fallbackKeyboardAuth + "";
					}

					fallbackKeyboardAuth = e.GetBool();
				}
				else if (e.IsNamed("WaitForServerDisconnect")) {
					if (e.IsGet()) {
						return waitForServerDisconnect + "";
					}

					waitForServerDisconnect = e.GetBool();
				}
				else if (e.IsNamed("WaitForChannelClose")) {
					if (e.IsGet()) {
						return waitForChannelClose + "";
					}

					waitForChannelClose = e.GetBool();
				}
				else if (e.IsNamed("TryAllAvailableAuthMethods")) {
					if (e.IsGet()) {
						return tryAllAuthMethods + "";
					}

					tryAllAuthMethods = e.GetBool();
				}
				else if (e.IsNamed("SSHFingerPrintMD5") && e.IsGet()) {
					if (currentHostKey != null) {
						return currentHostKey.ComputeFingerprint("MD5");
					}
				}
				else if (e.IsNamed("SSHFingerPrintSHA1") && e.IsGet()) {
					if (currentHostKey != null) {
						return currentHostKey.ComputeFingerprint("SHA1");
					}
				}
				else if (e.IsNamed("SSHFingerPrintSHA256") && e.IsGet()) {
					if (currentHostKey != null) {
						return currentHostKey.ComputeFingerprint("SHA256");
					}
				}
				else {
					return base.GetSetting(e);
				}
			}
			return "";
		}

		/// <summary>
		/// Sets the target and logs in under SyncRoot. The finally block arms reconnection for
		/// autoReconnect 2 even when the first connection fails, and always calls EndWait.
		/// </summary>
		public virtual void Connect(System.String e, int o) {
			lock (SyncRoot) {
				try {
					SetRemoteHost(e);
					SetRemotePort(o);
					Login(true);
				}
				finally {
					if (GetAutoReconnect() == 2) {
						reconnectEnabled = true;
					}

					EndWait();
				}
			}
		}

		/// <summary>
		/// Login(true) connects and authenticates through OnConnected, and Login(false) logs off.
		/// If connecting throws, the connection is first torn down with base.Login(false). A
		/// RetryConnectError then starts a fresh Login(true), other SshExceptions are rethrown, and
		/// any other exception becomes ConnectFailedError.
		/// </summary>
		public override void Login(bool e) {
			lock (SyncRoot) {
				if (e) {
					if (IsConnected()) {
						System.String message = "Already connected. If you want to reconnect, close the current connection first.";
						throw new SshException(104, message);
					}

					try {
						OnConnected();
						// Automatic reconnection is armed only after connection and authentication
						// have both succeeded.
						reconnectEnabled = true;
					}
					catch (System.Exception ex) {
						base.Login(false);
						if (ex is SshException) {
							if (e && ((SshException)ex).GetErrorCode() == RetryConnectError) {
								Login(true);
								return;
							}

							throw new SshException(ex);
						}

						System.String failure = "SSH connection failed: " + SshException.GetErrorMessage(ex);
						throw new SshException(ex, ConnectFailedError, failure);
					}
				}
				else {
					// Logging off when not connected does nothing.
					if (IsConnected()) {
						// Cleared first so that the disconnect caused here is not taken as a
						// reason to reconnect.
						reconnectEnabled = false;
						loggingOff = true;
						try {
							System.Collections.Hashtable channels = GetChannels();
							System.Collections.IEnumerator keys = SshCollectionUtil.GetKeys(channels);
							while (keys.MoveNext()) {
								System.String key = (System.String)keys.Current;
								// A failure to close one channel does not keep the others from
								// being closed.
								try {
									((SshChannel)SshCollectionUtil.Get(channels, key)).Close();
								}
								catch (System.Exception) {
								}
							}

							// Reason code 11 is SSH_DISCONNECT_BY_APPLICATION.
							SendDisconnect(11, "logoff");
							// A wait is bracketed only in blocking mode and only when one of the
							// two waits is enabled.
							bool waiting = blockingMode && (waitForChannelClose || waitForServerDisconnect);
							try {
								if (waiting) {
									BeginWait();
								}

								if (waitForChannelClose) {
									// Processes events until the channel table is empty or the
									// connection drops.
									while (IsConnected() && SshCollectionUtil.Count(channels) > 0) {
										DoEvents();
									}
								}
							}
							finally {
								// The channel table is emptied whether or not the wait finished.
								channels.Clear();
								// Either waits for the server to drop the connection or closes it
								// at once through the base.
								if (waitForServerDisconnect) {
									while (IsConnected()) {
										DoEvents();
									}
								}
								else {
									base.Login(false);
								}

								if (waiting) {
									EndWait();
								}
							}
						}
						finally {
							loggingOff = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters here. State and the remembered host key are cleared so that the first key
		/// exchange treats the server key as new. The transport is then opened, and authentication
		/// for ssh-connection runs before EndWait. Any exception passes up to Login(true).
		/// </summary>
		protected internal override void OnConnected() {
			ResetState();
			serverHostKey = null;
			SetMode(SshConstants.DefaultMode);
			SetActive(true);
			base.OpenConnection(true, true);
			base.OnConnected();
			AuthenticateUser("ssh-connection");
			EndWait();
		}

		public virtual void Logoff() {
			Login(false);
		}

		public void Flush() {
			FlushOutput();
		}

		/// <summary>
		/// Opens a session channel and returns its local channel id as text.
		/// </summary>
		public System.String ReadChannelText(System.String e) {
			return OpenSessionChannel(e, null).GetChannelId() + "";
		}

		/// <summary>
		/// Opens a direct channel to host:port and returns its local id as text.
		/// </summary>
		public System.String ReadChannelTextWithLength(System.String e, int o, System.String host, int port) {
			return OpenDirectChannel(e, o, host, port).GetChannelId() + "";
		}

		public void RequestPty(System.String e, System.String o, int width, int height, bool inPixels, System.String modes) {
			RequestPtyChannel(FindChannel(e), o, width, height, inPixels, modes);
		}

		public void RequestService(System.String e, System.String o, System.String parameter) {
			RequestServiceChannel(FindChannel(e), o, parameter);
		}

		/// <summary>
		/// Clears the credentials, the remembered host keys and the target. The remote port returns
		/// to 22 and the encryption list to the one shown, while the MAC list is set to null.
		/// </summary>
		protected internal void ResetConnectionSettings() {
			userName = "";
			password = "";
			serverHostKey = null;
			authMode = 2;
			serverKeyInfo = null;
			SetLocalPort(0);
			SetLocalHost("");
			SetRemoteHost("");
			SetRemotePort(22);
			SetClientCertificate(null);
			SetEncryptionAlgorithms("aes256-cbc,3des-cbc,aes256-ctr");
			SetMacAlgorithms(null);
		}

		protected internal override void OnDisconnectedByPeer() {
			SetDefaultPort(22);
		}

		protected internal override System.String ChooseAlgorithm(System.String[] e, System.String[] o) {
			return SshProtocolBase.SelectAlgorithm(e, o);
		}

		/// <summary>
		/// These four setters store into the key exchange fields as written. VerifyServerHostKey
		/// passes the server's DH value through SetOutgoingCipher, so it lands in serverDhValue.
		/// SendEcdhKeyExchangeInit stores the client's ECDH public key through SetSharedSecret, so
		/// it lands in clientEphemeralKey.
		/// </summary>
		public override void SetIncomingCipher(SshCipher e) {
			clientDhValue = e;
		}

		public override void SetOutgoingCipher(SshCipher e) {
			serverDhValue = e;
		}

		public override void SetSharedSecret(byte[] e) {
			clientEphemeralKey = e;
		}

		public override void SetServerKeyMaterial(byte[] e) {
			serverEphemeralKey = e;
		}

		/// <summary>
		/// For ECDH names, combines the local key pair with the server's ephemeral public key.
		/// Otherwise it computes the DH secret from the server value, the local value, the private
		/// exponent, the prime and the generator. ECDH errors go to OnError without stopping the
		/// method, while DH errors become KeyExchangeError exceptions.
		/// </summary>
		private void ComputeManagedSharedSecret() {
			if (SshKeyUtil.IsEcdh(keyExchangeAlgorithm)) {
				byte[] secret = null;
				EcdhKeyParams serverParams = new EcdhKeyParams(ecdhKeyPair.Curve, serverEphemeralKey);
				try {
					secret = SshCryptoProvider.ComputeEcdhSecret(ecdhKeyPair, serverParams);
				}
				catch (System.Exception ex) {
					OnError(KeyExchangeError, SshException.GetErrorMessage(ex));
				}

				sharedSecret = new SshCipher(1, secret);
			}
			else {
				try {
					sharedSecret = new SshCipher(1, SshDiffieHellman.ComputeSharedSecret(serverDhValue, clientDhValue, dhPrivateExponent, dhPrime, dhGenerator));
				}
				catch (System.Exception ex) {
					throw new SshException(KeyExchangeError, "Diffie Hellman failed. " + ex.Message);
				}
			}
		}

		/// <summary>
		/// SshConstants.UseManagedDh chooses between the managed path and the inline one. On the
		/// inline path, classic DH is computed as f^x mod p, that is
		/// serverDhValue.ModPow(dhPrivateExponent, dhPrime).
		/// </summary>
		public override void ComputeKeyExchangeSecret() {
			if (SshConstants.UseManagedDh) {
				ComputeManagedSharedSecret();
			}
			else {
				if (SshKeyUtil.IsEcdh(keyExchangeAlgorithm)) {
					byte[] secret = null;
					EcdhKeyParams serverParams = new EcdhKeyParams(ecdhKeyPair.Curve, serverEphemeralKey);
					try {
						secret = SshCryptoProvider.ComputeEcdhSecret(ecdhKeyPair, serverParams);
					}
					catch (System.Exception ex) {
						OnError(KeyExchangeError, SshException.GetErrorMessage(ex));
					}

					sharedSecret = new SshCipher(1, secret);
				}
				else {
					sharedSecret = serverDhValue.ModPow(dhPrivateExponent, dhPrime);
				}
			}
		}

		public override void SetClientVersion(System.String e) {
			clientVersion = e;
		}

		public override void SetServerVersion(System.String e) {
			serverVersion = e;
		}

		public override System.String GetServerVersion() {
			return serverVersion;
		}

		public override void SetSessionId(byte[] e) {
			sessionId = e;
		}

		public override void SetExchangeHash(byte[] e) {
			exchangeHash = e;
		}

		/// <summary>
		/// After the base sends its part, sends the message that opens the chosen exchange. That is
		/// a group size request for group exchange, the ECDH public key for ECDH and curve25519
		/// names, or otherwise a fresh DH public value in SSH_MSG_KEXDH_INIT (30).
		/// </summary>
		protected internal override void SendKeyExchangeInit(SshPacket e) {
			base.SendKeyExchangeInit(e);
			if (SshKeyUtil.IsGroupExchange(keyExchangeAlgorithm)) {
				SendDhGroupKeyExchangeInit();
			}
			else {
				if (SshKeyUtil.IsEcdh(keyExchangeAlgorithm)) {
					SendEcdhKeyExchangeInit();
				}
				else {
					GenerateDhKeyPair();
					LogStatus("Sending Diffie-Hellman key exchange initialization request.");
					e = SshProtocolBase.CreatePacket(30);
					e.WriteBytes(GetDhPublicValue().ToByteArray());
					SendPacket(e, true);
				}
			}
		}

		/// <summary>
		/// SSH_MSG_KEX_DH_GEX_REQUEST (34) carries the minimum, preferred and maximum sizes; with
		/// the defaults these are 1024, 1024 and 8192. HandleDhGroupReply handles the server's
		/// answer.
		/// </summary>
		protected internal void SendDhGroupKeyExchangeInit() {
			LogStatus("Sending Diffie-Hellman Group key exchange initialization request.");
			SshPacket packet = SshProtocolBase.CreatePacket(34);
			packet.WriteInt32(1024);
			packet.WriteInt32(preferredDhGroupBits);
			packet.WriteInt32(MaxDhGroupBits);
			SendPacket(packet, true);
		}

		/// <summary>
		/// Creates an ephemeral key pair on the curve named by keyExchangeAlgorithm and picks the
		/// matching exchange hash: SHA256 for nistp256 and curve25519, SHA384 for nistp384, SHA512
		/// for nistp521. The public key is sent in message 30, and crypto failures become
		/// KeyExchangeError.
		/// </summary>
		protected internal void SendEcdhKeyExchangeInit() {
			LogStatus("Sending ECDH key exchange initialization request.");
			try {
				SshPacket packet = SshProtocolBase.CreatePacket(30);
				System.Security.Cryptography.AsymmetricAlgorithm algorithm = SshCryptoProvider.CreateAlgorithm("ecdh");
				if (keyExchangeAlgorithm.Equals("ecdh-sha2-nistp256")) {
					SshCryptoProvider.SetCurve(algorithm, 0);
					exchangeHashAlgorithm = SshCryptoProvider.CreateHash("SHA256");
				}
				else if (keyExchangeAlgorithm.Equals("ecdh-sha2-nistp384")) {
					SshCryptoProvider.SetCurve(algorithm, 1);
					exchangeHashAlgorithm = SshCryptoProvider.CreateHash("SHA384");
				}
				else if (keyExchangeAlgorithm.Equals("ecdh-sha2-nistp521")) {
					SshCryptoProvider.SetCurve(algorithm, 2);
					exchangeHashAlgorithm = SshCryptoProvider.CreateHash("SHA512");
				}
				else if (keyExchangeAlgorithm.Equals("curve25519-sha256") || keyExchangeAlgorithm.Equals("curve25519-sha256@libssh.org")) {
					SshCryptoProvider.SetCurve(algorithm, 5);
					exchangeHashAlgorithm = SshCryptoProvider.CreateHash("SHA256");
				}

				ecdhKeyPair = ((EcdhKeyParams)SshCryptoProvider.ExportParameters(algorithm, true));
				byte[] publicKey = SshConstants.EmptyBytes;
				// curve25519 sends the raw public key, while the NIST curves send the uncompressed
				// point.
				if (keyExchangeAlgorithm.Equals("curve25519-sha256") || keyExchangeAlgorithm.Equals("curve25519-sha256@libssh.org")) {
					publicKey = ecdhKeyPair.PublicKey;
				}
				else {
					publicKey = ecdhKeyPair.GetPublicPoint(false);
				}

				SetSharedSecret(publicKey);
				packet.WriteBytes(publicKey);
				SendPacket(packet, true);
			}
			catch (CryptoException ex) {
				throw new SshException(KeyExchangeError, SshException.GetErrorMessage(ex));
			}
		}

		/// <summary>
		/// Handles SSH_MSG_KEX_DH_GEX_GROUP. It reads prime p and generator g, and picks SHA256 for
		/// the group-exchange-sha256 algorithm and SHA1 otherwise. It draws a random private
		/// exponent of (bits of p) / 8 bytes and sends clientDhValue in SSH_MSG_KEX_DH_GEX_INIT
		/// (32). For a 2048-bit prime the exponent is 256 random bytes.
		/// </summary>
		protected internal void HandleDhGroupReply(SshPacket e) {
			dhPrime = new SshCipher(1, e.ReadBytes());
			dhGenerator = new SshCipher(1, e.ReadBytes());
			int bits = dhPrime.BitLength();
			try {
				if (keyExchangeAlgorithm.Equals(SshKeyUtil.GroupExchangeSha256)) {
					exchangeHashAlgorithm = SshCryptoProvider.CreateHash("SHA256");
				}
				else {
					exchangeHashAlgorithm = SshCryptoProvider.CreateHash("SHA1");
				}
			}
			catch (CryptoException ex) {
				System.String message = "Cannot set diffie-hellman group: " + SshException.GetErrorMessage(ex);
				throw new SshException(CryptoError, message);
			}

			SetDhPrivateExponent(new SshCipher(1, SshCryptoProvider.RandomBytes(bits / 8)));
			LogStatus("Sending Diffie-Hellman group exchange init message. Server selected safe prime with order of " + bits + " bits.");
			e = SshProtocolBase.CreatePacket(32);
			e.WriteBytes(clientDhValue.ToByteArray());
			SendPacket(e, true);
		}

		/// <summary>
		/// Handles the server's key exchange reply. It parses the host key (RSA certificate, X.509
		/// or plain), decides acceptance on the first exchange, and demands the same key on later
		/// ones. It then reads the server's DH value or ECDH key, computes the exchange hash and
		/// checks the server's signature over it. Finally it derives keys and sends SSH_MSG_NEWKEYS
		/// if that was not done yet. Fields are read in the order they follow one another in the
		/// packet.
		/// </summary>
		protected internal void VerifyServerHostKey(SshPacket e) {
			LogStatus("Verifying server's Diffie-Hellman key exchange response.");
			byte[] hostKeyBlob = e.ReadBytes();
			SetServerHostKeyBlob(hostKeyBlob);
			byte[] caKey = SshConstants.EmptyBytes;
			bool certValid = false;
			System.String subject = "";
			System.String issuer = "";
			SshHostKey hostKey = null;
			// For a certificate, the key used from here on is the plain RSA key inside it;
			// certValid reflects the expiry and CA signature checks in ParseSignedHostKey.
			if (SshStringUtil.EqualsIgnoreCase(hostKeyAlgorithm, "ssh-rsa-cert-v01@openssh.com")) {
				System.Collections.Hashtable signedKey = ParseSignedHostKey(hostKeyBlob);
				hostKey = new SshHostKey(10, ((byte[])SshCollectionUtil.Get(signedKey, "HostKey")), "", "");
				caKey = ((byte[])SshCollectionUtil.Get(signedKey, "CAKey"));
				certValid = SshStringUtil.EqualsIgnoreCase("true", ((System.String)SshCollectionUtil.Get(signedKey, "Result")));
			}
			else if (SshProtocolBase.IsX509Algorithm(hostKeyAlgorithm)) {
				hostKey = new SshHostKey(hostKeyBlob);
				subject = hostKey.GetSubject();
				issuer = hostKey.GetIssuer();
			}
			else {
				hostKey = new SshHostKey(10, hostKeyBlob, "", "");
			}

			// Only the first exchange on a connection decides acceptance; OnConnected clears
			// serverHostKey, so every new connection decides again.
			if (serverHostKey == null) {
				serverHostKey = hostKey;
				// Acceptance is built in stages. It starts from acceptAnyServerKey, which a
				// serverKeyInfo comparison replaces; the fingerprint list and a matching CA key
				// can then turn it on, and an X.509 chain result replaces all of these. The array
				// lets the event handler change the final answer.
				bool[] accepted = new bool[] { acceptAnyServerKey };
				if (serverKeyInfo != null) {
					SshKeyFingerprint expected = serverKeyInfo.GetKeyFingerprint();
					SshKeyFingerprint actual = serverHostKey.GetKeyFingerprint();
					if (expected != null && actual != null) {
						accepted[0] = expected.Equals(actual);
					}
				}

				// The fingerprint given to the event always uses FingerprintHashAlgorithm.
				System.String fingerprint = serverHostKey.ComputeFingerprint(GetFingerprintHashAlgorithm());
				if (acceptedFingerprints != null && acceptedFingerprints.Length > 0) {
					System.String[] fingerprints = SshStringUtil.Split(acceptedFingerprints, ",", true, false);
					if (fingerprints != null && fingerprints.Length != 0) {
						for (int i = 0; !accepted[0] && i < fingerprints.Length; i++) {
							accepted[0] = accepted[0] | SshStringUtil.EqualsIgnoreCase(fingerprint, fingerprints[i]);
						}

						// Fingerprints in the other hash forms are accepted too. For example, with
						// SHA256 configured and a list holding only an MD5 fingerprint, the first
						// loop and the SHA1 pass find nothing, and the MD5 pass matches and ends
						// the search.
						if (!accepted[0]) {
							System.String[] hashAlgorithms = new System.String[] { "SHA256", "SHA1", "MD5" };
							for (int j = 0; j < hashAlgorithms.Length; j++) {
								if (!SshStringUtil.EqualsIgnoreCase(hashAlgorithms[j], GetFingerprintHashAlgorithm())) {
									System.String otherFingerprint = serverHostKey.ComputeFingerprint(hashAlgorithms[j]);
									for (int k = 0; !accepted[0] && k < fingerprints.Length; k++) {
										accepted[0] = accepted[0] | SshStringUtil.EqualsIgnoreCase(otherFingerprint, fingerprints[k]);
									}

									if (accepted[0]) {
										break;
									}
								}
							}
						}
					}
				}

				// The CA path needs a valid certificate, a non-empty CA key inside it, and a
				// configured CA key whose decoded blob equals it byte for byte.
				if (!accepted[0] & certValid && caKey.Length != 0 && !SshStringUtil.IsNullOrEmpty(serverCaKey) && SshStringUtil.BytesEqual(caKey, ParseSignedCert(serverCaKey, null))) {
					accepted[0] = true;
				}

				System.String chainError = "";
				if (SshProtocolBase.IsX509Algorithm(hostKeyAlgorithm)) {
					System.String[] chainInfo = new System.String[1];
					System.String[] chainMessage = new System.String[1];
					uint chainStatus = 0;
					try {
						chainStatus = SshKeyConverter.ValidateChain(serverHostKey, new Core.ObjectList(), "", "", 0, "", "", chainInfo, chainMessage);
					}
					catch (System.Exception ex) {
						chainStatus = uint.MaxValue;
						chainMessage[0] = SshException.GetErrorMessage(ex);
					}

					// For X.509 host keys, the chain result replaces every earlier decision. An
					// exception during validation sets a nonzero status, which counts as
					// rejected. The chain message goes to the event as the status text.
					accepted[0] = chainStatus == 0;
					if (!SshStringUtil.IsNullOrEmpty(chainMessage[0])) {
						chainError = chainMessage[0];
					}
				}

				// currentHostKey is visible to the fingerprint settings only while the event runs.
				currentHostKey = serverHostKey;
				FireSSHServerAuthentication(hostKeyBlob, fingerprint, hostKeyAlgorithm, subject, issuer, chainError, accepted);
				currentHostKey = null;
				// The handler can change the decision either way; a false result ends the
				// connection attempt with HostKeyRejectedError.
				if (!accepted[0]) {
					throw new SshException(HostKeyRejectedError, "Server's host key has been rejected by user.");
				}
			}
			else {
				// On renegotiation the key must have the same fingerprint as the one accepted
				// first; a missing fingerprint on either side also counts as a mismatch.
				LogStatus("Verifying that server's host key matches original.");
				SshKeyFingerprint newKey = hostKey.GetKeyFingerprint();
				SshKeyFingerprint originalKey = serverHostKey.GetKeyFingerprint();
				bool matches = false;
				if (newKey != null && originalKey != null) {
					matches = newKey.Equals(originalKey);
				}

				if (!matches) {
					throw new SshException(HostKeyRejectedError, "Server's host key was different during key renegotiation.");
				}

				LogStatus("Verified server's host key matched original.");
			}

			// The next field is the server's ECDH public key for ECDH exchanges and the DH value f
			// otherwise.
			if (SshKeyUtil.IsEcdh(keyExchangeAlgorithm)) {
				SetServerKeyMaterial(e.ReadBytes());
			}
			else {
				SetOutgoingCipher(new SshCipher(1, e.ReadBytes()));
			}

			byte[] signature = e.ReadBytes();
			ComputeExchangeHash();
			// A certificate's signature is checked as plain ssh-rsa against the key taken from it.
			System.String signatureAlgorithm = hostKeyAlgorithm.Equals("ssh-rsa-cert-v01@openssh.com") ? "ssh-rsa" : hostKeyAlgorithm;
			if (!VerifyHostKeySignature(serverHostKey, signatureAlgorithm, signature, GetExchangeHash())) {
				throw new SshException(HostKeyVerifyError, "Cannot verify server host key.");
			}

			LogStatus("Diffie-Hellman key exchange complete. Calculating key sets.");
			DeriveKeys();
			// NEWKEYS is not sent a second time if the client already sent it.
			if (!newKeysSent) {
				SendNewKeys();
			}
		}

		/// <summary>
		/// NEWKEYS (21) goes out under the old keys, and only then are the outgoing keys switched.
		/// </summary>
		protected internal override void SendNewKeys() {
			LogStatus("Sending new key packet to server. Setting client keys.");
			SendPacket(SshProtocolBase.CreatePacket(21), true);
			ActivateOutgoingKeys(outCipherAlgorithm, outCipherKey, outCipherIv, outMacAlgorithm, outMacKey, outCompression);
		}

		protected internal override void ReceiveNewKeys() {
			LogStatus("Received new key packet from server. Setting server keys.");
			ActivateIncomingKeys(inCipherAlgorithm, inCipherKey, inCipherIv, inMacAlgorithm, inMacKey, inCompression);
		}

		/// <summary>
		/// Picks the public key algorithm name by walking pubKeyAuthSigAlgorithms in order and
		/// returning the first entry that fits the key type. Type 1 takes the ssh-rsa and rsa-sha2
		/// names, 2 takes ssh-dss, 3 takes the ECDSA names and 4 takes Ed25519 or Ed448. RSA and
		/// DSS keys that are not raw also take their x509v3 names. A null or empty list makes the
		/// key type's default name match on any item. Example: an RSA key with
		/// 'rsa-sha2-512,ssh-rsa' gets rsa-sha2-512. If nothing fits, AuthenticationError names the
		/// configured list.
		/// </summary>
		private System.String GetClientSigningAlgorithm() {
			System.String algorithms = ",";
			if (pubKeyAuthSigAlgorithms != null) {
				algorithms = pubKeyAuthSigAlgorithms + algorithms;
			}

			foreach (System.String item in SshStringUtil.Split(algorithms, ",", true, true)) {
				System.String algorithm = item.Trim();
				if (GetClientKeyType() == 1) {
					if (SshStringUtil.IsNullOrEmpty(pubKeyAuthSigAlgorithms) || SshStringUtil.EqualsIgnoreCase(algorithm, "ssh-rsa")) {
						return "ssh-rsa";
					}

					if (SshStringUtil.EqualsIgnoreCase(algorithm, "rsa-sha2-256")) {
						return "rsa-sha2-256";
					}

					if (SshStringUtil.EqualsIgnoreCase(algorithm, "rsa-sha2-512")) {
						return "rsa-sha2-512";
					}

					if (SshStringUtil.EqualsIgnoreCase(algorithm, "rsa-sha2-256-cert-v01@openssh.com")) {
						return "rsa-sha2-256-cert-v01@openssh.com";
					}

					if (SshStringUtil.EqualsIgnoreCase(algorithm, "rsa-sha2-512-cert-v01@openssh.com")) {
						return "rsa-sha2-512-cert-v01@openssh.com";
					}
				}

				if (GetClientKeyType() == 2) {
					if (SshStringUtil.IsNullOrEmpty(pubKeyAuthSigAlgorithms) || SshStringUtil.EqualsIgnoreCase(algorithm, "ssh-dss")) {
						return "ssh-dss";
					}
				}

				if (GetClientKeyType() == 3) {
					if (SshStringUtil.IsNullOrEmpty(pubKeyAuthSigAlgorithms) || SshStringUtil.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp256") || SshStringUtil.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp384") || SshStringUtil.EqualsIgnoreCase(algorithm, "ecdsa-sha2-nistp521")) {
						SshPacket keyPacket = new SshPacket(EncodePublicKey(GetClientCertificate()));
						// For ECDSA, the returned name is read from the encoded public key itself,
						// so it follows the key's curve rather than the list entry that matched.
						return keyPacket.ReadString();
					}
				}

				if (GetClientKeyType() == 4) {
					// Both EdDSA checks test key type 4 and the key's curve (3 is Ed25519, 4 is
					// Ed448, as in AuthenticateUser), so each name is returned only for its own
					// curve.
					if ((SshStringUtil.IsNullOrEmpty(pubKeyAuthSigAlgorithms) || SshStringUtil.EqualsIgnoreCase(algorithm, "ssh-ed448")) && ((EcdhKeyParams)SshKeyConverter.GetEdParams(GetClientCertificate())).Curve == 4) {
						return "ssh-ed448";
					}
				}

				if (GetClientKeyType() == 4) {
					if ((SshStringUtil.IsNullOrEmpty(pubKeyAuthSigAlgorithms) || SshStringUtil.EqualsIgnoreCase(algorithm, "ssh-ed25519")) && ((EcdhKeyParams)SshKeyConverter.GetEdParams(GetClientCertificate())).Curve == 3) {
						return "ssh-ed25519";
					}
				}

				// x509v3 names apply only to certificate-backed RSA and DSS keys, not to raw keys.
				if (GetClientKeyType() == 1 && !GetClientCertificate().IsRawKey() && SshStringUtil.EqualsIgnoreCase(algorithm, "x509v3-sign-rsa")) {
					return "x509v3-sign-rsa";
				}

				if (GetClientKeyType() == 2 && !GetClientCertificate().IsRawKey() && SshStringUtil.EqualsIgnoreCase(algorithm, "x509v3-sign-dss")) {
					return "x509v3-sign-dss";
				}
			}

			if (SshStringUtil.IsNullOrEmpty(pubKeyAuthSigAlgorithms)) {
				System.String message = "Cannot find a valid client signing algorithm.";
				throw new SshException(AuthenticationError, message);
			}
			else {
				System.String message = "The client signing algorithm is not available: " + pubKeyAuthSigAlgorithms;
				throw new SshException(AuthenticationError, message);
			}
		}

		/// <summary>
		/// Runs user authentication for service e after starting ssh-userauth. A first request,
		/// with method none when useNone is set, yields success or the server's method list. The
		/// loop then tries methods in a fixed priority: the custom exchange when authMode is 6,
		/// otherwise public key, GSS-API, password, then keyboard-interactive. Each builds an
		/// SSH_MSG_USERAUTH_REQUEST (50) and ends with SUCCESS (52) or FAILURE (51).
		/// </summary>
		protected internal void AuthenticateUser(System.String e) {
			StartService("ssh-userauth");
			LogStatus("Authenticating user for service \"" + e + "\".");
			SshPacket request = SshProtocolBase.CreatePacket(50);
			request.WriteEncodedString(userName, "UTF-8");
			request.WriteEncodedString(e, "US-ASCII");
			if (useNone) {
				request.WriteEncodedString("none", "US-ASCII");
			}
			else {
				request.WriteString("");
				request.WriteBoolean(false);
			}

			LogStatus("Requesting user's authentication mechanism list from SSH host.");
			// The reply is SUCCESS (52) or FAILURE (51); only FAILURE carries the method list read
			// next.
			SshPacket response = SendAndReceive(request, new byte[] { 52, 51 });
			System.String methods = "";
			if (SshProtocolBase.GetMessageType(response) != 52) {
				methods = response.ReadString();
			}

			// Indexed by method: 2 password, 3 public key, 4 keyboard-interactive, 5 GSS-API. An
			// entry is set after an attempt only when doNotRepeatAuthMethods is true, except that
			// a failed agent attempt with pageantAuth 1 always sets entry 3.
			bool[] tried = new bool[] { true, false, false, false, false, false, false };
			// Looked up once per authentication; it stays zero when pageantAuth is 0 or no agent
			// window exists.
			System.IntPtr pageantWindow = pageantAuth != 0 ? FindWindow(PageantWindowName, PageantWindowName) : System.IntPtr.Zero;
			// Set after a failed password attempt when fallbackKeyboardAuth or tryAllAuthMethods
			// allows one retry with a prompted password.
			bool promptPassword = false;
			// Runs until a SUCCESS reply; a FAILURE with partial success set just loops with the
			// new method list.
			while (SshProtocolBase.GetMessageType(response) != 52) {
				System.String[] available = SshStringUtil.SplitList(methods, ",");
				System.String methodName = "Anonymous";

				request = SshProtocolBase.CreatePacket(50);
				request.WriteEncodedString(userName, "UTF-8");
				request.WriteEncodedString(e, "US-ASCII");
				// The custom exchange passes each server message to FireSSHCustomAuth as hex. It
				// sends back, raw, the hex payload the handler writes into authData[0], until
				// SUCCESS or FAILURE arrives.
				if (GetAuthMode() == 6) {
					LogStatus("Attempting custom authentication.");
					do {
						System.String[] authData = new System.String[] { ToHex(response.ToArray()) };
						FireSSHCustomAuth(authData);
						request = new SshPacket();
						request.WriteInt32(0);
						request.WriteByte(0);
						request.WriteRaw(FromHex(authData[0]));
						response = SendAndReceive(request, SshConstants.EmptyBytes);
						if (SshProtocolBase.GetMessageType(response) == 52) {
							break;
						}
					}
					while (SshProtocolBase.GetMessageType(response) != 51);
				}
				else {
					bool attempted = false;
					// Public key is chosen when the server offers it, it has not been tried, and a
					// key source exists: a client key, a found agent window, or pageantAuth 2.
					if (SshStringUtil.Contains(available, "publickey") && (GetClientKeyType() != 0 || pageantAuth == 2 || pageantWindow != System.IntPtr.Zero) && !tried[3]) {
						methodName = "Public key";
						LogStatus("Attempting public key authentication.");
						// The agent is used when pageantAuth is 2, or when no client key is loaded
						// and an agent window was found. pageantAuth is therefore 1 or 2 in this
						// branch.
						if (pageantAuth == 2 || (GetClientKeyType() == 0 && pageantWindow != System.IntPtr.Zero)) {
							LogStatus("PageantAuth is enabled, attempting Pageant authentication.");
							try {
								response = AuthenticateWithPageant(e, response);
								LogStatus("Pageant authentication succeeded.");
							}
							catch (System.Exception ex) {
								LogStatus("Pageant authentication falied: " + ex.Message);
								// With pageantAuth 2 the failure ends authentication. With 1,
								// public key is marked tried and the loop reruns on the unchanged
								// reply.
								if (pageantAuth == 2) {
									throw ex;
								}
								else if (pageantAuth == 1) {
									tried[3] = true;
									continue;
								}
							}
						}
						else {
							byte[] publicKey = SshConstants.EmptyBytes;
							System.String keyAlgorithm = "";
							int keyType = 0;
							System.String hashAlgorithm = "";
							SshAgentSigner signer = null;
							// An agent-held certificate is signed through SshAgentSigner. The
							// algorithm name, and for ECDSA the digest hash, follow the key type
							// and curve: SHA256 for nistp256, SHA384 for nistp384, SHA512 for
							// nistp521. If setup throws, the signer is released and the local-key
							// path below takes over.
							if (GetClientCertificate() != null && GetClientCertificate().IsAgentKey()) {
								try {
									signer = new SshAgentSigner(null, SyncRoot);
									signer.SetCertificate(GetClientCertificate());
									keyType = GetClientCertificate().GetKeyType();
									if (keyType == 1) {
										keyAlgorithm = "ssh-rsa";
									}
									else if (keyType == 2) {
										keyAlgorithm = "ssh-dss";
									}
									else if (keyType == 3) {
										int curve = ((EcdhKeyParams)SshKeyConverter.GetEcParams(GetClientCertificate())).Curve;
										if (curve == 0) {
											hashAlgorithm = "SHA256";
											keyAlgorithm = "ecdsa-sha2-nistp256";
										}
										else if (curve == 1) {
											hashAlgorithm = "SHA384";
											keyAlgorithm = "ecdsa-sha2-nistp384";
										}
										else if (curve == 2) {
											hashAlgorithm = "SHA512";
											keyAlgorithm = "ecdsa-sha2-nistp521";
										}
									}
									else if (keyType == 4) {
										int edCurve = ((EcdhKeyParams)SshKeyConverter.GetEdParams(GetClientCertificate())).Curve;
										if (edCurve == 3) {
											keyAlgorithm = "ssh-ed25519";
										}
										else if (edCurve == 4) {
											keyAlgorithm = "ssh-ed448";
										}
									}

									publicKey = EncodePublicKey(GetClientCertificate());
								}
								catch (System.Exception) {
									if (signer.IsActive()) {
										signer.Close();
									}

									signer.Release();
									signer = null;
								}
							}

							if (signer == null) {
								// Without an agent signer, a configured SignedSSHCert supplies the
								// blob and its type name. Otherwise the algorithm comes from
								// GetClientSigningAlgorithm and the blob from the client key. A
								// cert line that does not parse leaves an empty blob and is only
								// logged.
								if (!SshStringUtil.IsNullOrEmpty(signedCert)) {
									System.String[] certAlgorithm = new System.String[1];
									publicKey = ParseSignedCert(signedCert, certAlgorithm);
									keyAlgorithm = certAlgorithm[0];
									if (publicKey.Length == 0) {
										LogStatus("Failed to parse 'SignedSSHCert': \"" + signedCert + "\".");
									}
								}
								else {
									keyAlgorithm = GetClientSigningAlgorithm();
									publicKey = GetPublicKeyBlob(keyAlgorithm);
								}
							}

							// The first request has the signature flag false. It asks whether the
							// server would accept this key, and is answered by
							// SSH_MSG_USERAUTH_PK_OK (60), FAILURE or SUCCESS.
							request.WriteEncodedString("publickey", "US-ASCII");
							request.WriteBoolean(false);
							request.WriteString(keyAlgorithm);
							request.WriteBytes(publicKey);
							response = SendAndReceive(request, new byte[] { 60, 51, 52 });
							// On PK_OK the same request is rebuilt with the flag true, and a
							// signature is added.
							if (SshProtocolBase.GetMessageType(response) == 60) {
								request = SshProtocolBase.CreatePacket(50);
								request.WriteEncodedString(userName, "UTF-8");
								request.WriteEncodedString(e, "US-ASCII");
								request.WriteEncodedString("publickey", "US-ASCII");
								request.WriteBoolean(true);
								request.WriteString(keyAlgorithm);
								request.WriteBytes(publicKey);
								SshPacket signedData = new SshPacket();
								// The signed data is the session id as a length-prefixed string,
								// followed by the request bytes from offset 5 on.
								signedData.WriteBytes(GetSessionIdBlob());
								signedData.WriteRaw(request.GetBytesFrom(5));
								if (signer != null) {
									try {
										byte[] signature;
										// RSA keys have the agent sign the data itself; ECDSA keys
										// give it a digest made with the curve's hash.
										if (keyType == 1) {
											signer.SetAlgorithm(6);
											signer.SetData(signedData.ToArray());
										}
										else if (keyType == 3) {
											byte[] digest = SshCryptoProvider.CreateHash(hashAlgorithm).ComputeHash(signedData.ToArray());
											signer.SetAlgorithm(4161);
											signer.SetData(digest);
										}

										signer.Sign();
										signature = signer.GetSignature();
										if (keyType == 3) {
											SshPacket ecSignature = new SshPacket();
											// The agent returns r and s joined together, and each
											// half is re-encoded as an mpint; a 64-byte nistp256
											// result splits into two 32-byte values.
											int half = signature.Length / 2;
											ecSignature.WriteBytes(SshCryptoProvider.ToMpint(SshStringUtil.SubArray(signature, 0, half)));
											ecSignature.WriteBytes(SshCryptoProvider.ToMpint(SshStringUtil.SubArray(signature, half, half)));
											signature = ecSignature.ToArray();
										}

										// Length of the signature blob, which holds the algorithm
										// name and the signature, each with its own 4-byte length.
										// For example, ecdsa-sha2-nistp256 (19 characters) and a
										// 72-byte signature give 19 + 72 + 8 = 99.
										request.WriteInt32(keyAlgorithm.Length + signature.Length + 8);
										request.WriteString(keyAlgorithm);
										request.WriteBytes(signature);
									}
									finally {
										// The signer is closed and released whether signing
										// succeeded or not.
										if (signer.IsActive()) {
											signer.Close();
										}

										signer.Release();
										signer = null;
									}
								}
								else {
									AppendSignature(request, signedData.ToArray(), keyAlgorithm);
								}

								response = SendAndReceive(request, new byte[] { 52, 51 });
								// With allowRejectedSignature, a FAILURE whose last byte (the
								// partial-success flag) is 0 is replaced by a locally built
								// SUCCESS packet, so the loop ends as if authenticated.
								if (SshProtocolBase.GetMessageType(response) == 51 && allowRejectedSignature && response.GetByte(response.GetLength() - 1) == 0) {
									response = SshProtocolBase.CreatePacket(52);
								}
							}
						}

						if (doNotRepeatAuthMethods) {
							tried[3] = true;
						}

						attempted = true;
					}

					if (!attempted && SshConstants.GssapiSupported) {
						// GSS-API is chosen only when the build supports it, authMode is 5 and the
						// server lists gssapi-with-mic.
						if (SshStringUtil.Contains(available, "gssapi-with-mic") && GetAuthMode() == 5 && !tried[5]) {
							methodName = "GSS-API with MIC";
							LogStatus("Attempting GSS-API with MIC authentication.");
							request.WriteEncodedString("gssapi-with-mic", "US-ASCII");
							if (doNotRepeatAuthMethods) {
								tried[5] = true;
							}

							attempted = true;
						}
					}

					if (!attempted) {
						// Password needs a non-empty configured password; with an empty one the
						// choice passes to keyboard-interactive.
						if (SshStringUtil.Contains(available, "password") && password != null && password.Length > 0 && !tried[2]) {
							methodName = "Password";
							LogStatus("Attempting password authentication.");
							// On the prompted retry the keyboard-interactive event supplies the
							// password, and a null answer becomes empty.
							if (promptPassword) {
								System.String[] entered = new System.String[] { "" };
								FireSSHKeyboardInteractive("", "Please enter the password.", "Password: ", entered, true);
								password = entered[0] == null ? "" : entered[0];
							}

							request.WriteEncodedString("password", "US-ASCII");
							request.WriteBoolean(false);
							request.WriteEncodedString(password, "UTF-8");
							response = SendAndReceive(request, new byte[] { 52, 51, 60 });
							// Reply 60 here is SSH_MSG_USERAUTH_PASSWD_CHANGEREQ. The event
							// supplies a new password, which is sent together with the old one and
							// the change flag set to true.
							if (SshProtocolBase.GetMessageType(response) == 60) {
								LogStatus("SSHHost has requested that the user change their password.");
								System.String[] newPassword = new System.String[] { "" };
								FireSSHKeyboardInteractive("", "Please enter a new password.", "New password: ", newPassword, true);
								if (newPassword[0] == null) {
									newPassword[0] = "";
								}

								LogStatus("Requesting new user password.");
								request = SshProtocolBase.CreatePacket(50);
								request.WriteEncodedString(userName, "UTF-8");
								request.WriteEncodedString(e, "US-ASCII");
								request.WriteEncodedString("password", "US-ASCII");
								request.WriteBoolean(true);
								request.WriteEncodedString(password, "UTF-8");
								request.WriteEncodedString(newPassword[0], "UTF-8");
								response = SendAndReceive(request, new byte[] { 52, 51 });
								// The stored password becomes the new one unless the server
								// answers FAILURE.
								if (SshProtocolBase.GetMessageType(response) != 51) {
									password = newPassword[0];
								}
							}

							if (doNotRepeatAuthMethods) {
								tried[2] = true;
							}
						}
						else if (SshStringUtil.Contains(available, "keyboard-interactive") && !tried[4]) {
							methodName = "Keyboard-Interactive";
							LogStatus("Attempting keyboard-interactive authentication.");
							request.WriteEncodedString("keyboard-interactive", "US-ASCII");
							request.WriteString("");
							request.WriteString("");
							// Reply 60 here is SSH_MSG_USERAUTH_INFO_REQUEST; each one is answered
							// with INFO_RESPONSE (61) until SUCCESS or FAILURE arrives.
							response = SendAndReceive(request, new byte[] { 52, 60, 51 });
							while (SshProtocolBase.GetMessageType(response) == 60) {
								System.String name = response.ReadString();
								System.String instruction = response.ReadString();
								// The language tag is read and discarded.
								response.ReadString();
								int promptCount = response.ReadInt32();
								// Each prompt needs at least 5 bytes (a 4-byte length and an echo
								// flag), so the count cannot exceed the remaining bytes divided by
								// 5. With 23 bytes left, at most 4 prompts pass.
								if (promptCount < 0 || promptCount > (response.GetLength() - response.GetPosition()) / 5) {
									throw new SshException(ProtocolError, "Invalid keyboard-interactive prompt count: " + promptCount + ".");
								}

								System.String[] answer = new System.String[] { "" };
								request = SshProtocolBase.CreatePacket(61);
								request.WriteInt32(promptCount);
								// With no prompts the handler still sees the name and instruction
								// once, and only the count is sent.
								if (promptCount == 0) {
									FireSSHKeyboardInteractive(name, instruction, "", answer, false);
								}
								else {
									for (int i = 0; i < promptCount; i++) {
										System.String prompt = response.ReadString();
										bool echo = response.ReadBoolean();
										// Prompts that match passwordPrompt, compared as a
										// lower-cased mask against the trimmed prompt, are
										// pre-filled with the stored password; the handler may
										// still change the answer.
										if (FileMaskMatcher.IsMatch(prompt.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim(), passwordPrompt.ToLower(System.Globalization.CultureInfo.InvariantCulture))) {
											answer[0] = password;
										}

										FireSSHKeyboardInteractive(name, instruction, prompt, answer, echo);
										if (answer[0] == null) {
											answer[0] = "";
										}

										request.WriteString(answer[0]);
										// Cleared so that the next prompt does not inherit this
										// answer.
										answer[0] = "";
									}
								}

								response = SendAndReceive(request, new byte[] { 52, 60, 51 });
							}

							if (doNotRepeatAuthMethods) {
								tried[4] = true;
							}
						}
						else {
							System.String message = "Cannot authenticate with provided credentials. The following authentication methods are available for this user: " + methods + ".";
							throw new SshException(AuthenticationError, message);
						}
					}
				}

				// FAILURE carries the updated method list and a partial-success flag; true means
				// more methods are required, and the loop goes on.
				if (SshProtocolBase.GetMessageType(response) == 51) {
					methods = response.ReadString();
					if (!response.ReadBoolean()) {
						if (fallbackKeyboardAuth || tryAllAuthMethods) {
							// One retry of password with a prompted value is allowed after a
							// failed password attempt.
							if (SshStringUtil.Contains(available, "password") && tried[2] && !promptPassword) {
								tried[2] = false;
								promptPassword = true;
								continue;
							}
						}

						// Continues to the next pass while keyboard-interactive is offered and not
						// yet tried.
						if (fallbackKeyboardAuth) {
							if (SshStringUtil.Contains(available, "keyboard-interactive") && !tried[4]) {
								LogStatus(methodName + " authentication failed. Attemping keyboard-interactive authentication.");
								continue;
							}
						}

						// Keeps going while any other method is still possible with the configured
						// credentials; these conditions mirror the choices made at the top of the
						// loop.
						if (tryAllAuthMethods) {
							bool passwordLeft = SshStringUtil.Contains(available, "password") && !tried[2] && password != null && password.Length > 0;
							bool publicKeyLeft = SshStringUtil.Contains(available, "publickey") && !tried[3] && !(GetClientKeyType() == 0 && pageantAuth != 2 && pageantWindow == System.IntPtr.Zero);
							bool gssapiLeft = SshStringUtil.Contains(available, "gssapi-with-mic") && !tried[5] && SshConstants.GssapiSupported && GetAuthMode() == 5;
							bool keyboardLeft = SshStringUtil.Contains(available, "keyboard-interactive") && !tried[4];
							if (passwordLeft || publicKeyLeft || gssapiLeft || keyboardLeft) {
								LogStatus(methodName + " authentication failed.");
								continue;
							}
						}

						System.String failure = methodName + " authentication failed. The following authentication methods are available for this user: " + methods + ".";
						throw new SshException(AuthenticationError, failure);
					}
				}

				LogStatus(methodName + " authentication succeeded.");
			}

			if (inCompression.Equals("zlib@openssh.com")) {
				EnableCompression();
			}

			LogStatus("Successfully authenticated user for service \"" + e + "\".");
			authenticated = true;
		}

		/// <summary>
		/// Sends pty-req with want-reply set and waits for CHANNEL_SUCCESS (99) or CHANNEL_FAILURE
		/// (100). The size goes into either the character pair or the pixel pair, with the other
		/// pair set to zero: 80x24 characters writes 80, 24, 0, 0, and 640x480 pixels writes 0, 0,
		/// 640, 480.
		/// </summary>
		protected internal void RequestPtyChannel(SshChannel e, System.String o, int width, int height, bool inPixels, System.String modes) {
			int channelId = e.GetChannelId();
			LogStatus("Attempting to open " + o + " terminal for channel [" + channelId + "].");
			SshPacket packet = SshProtocolBase.CreatePacket(98);
			packet.WriteInt32(e.GetRemoteChannelId());
			packet.WriteString("pty-req");
			packet.WriteBoolean(true);
			packet.WriteString(o);
			packet.WriteInt32(inPixels ? 0 : width);
			packet.WriteInt32(inPixels ? 0 : height);
			packet.WriteInt32(inPixels ? width : 0);
			packet.WriteInt32(inPixels ? height : 0);
			packet.WriteBytes(SshStringUtil.EncodeTerminalModes(modes));
			if (SshProtocolBase.GetMessageType(SendAndReceive(packet, new byte[] { 99, 100 })) == 100) {
				System.String message = "Could not open " + o + " terminal for channel [" + channelId + "].";
				throw new SshException(ChannelRequestError, message);
			}

			LogStatus("Successfully opened " + o + " terminal for channel [" + channelId + "].");
		}

		/// <summary>
		/// Sends window-change without want-reply and without waiting, using the same
		/// character/pixel split as RequestPtyChannel.
		/// </summary>
		protected internal void UpdateTerminalSize(SshChannel e, int o, int height, bool inPixels) {
			int channelId = e.GetChannelId();
			LogStatus("Attempting to update terminal size for channel [" + channelId + "].");
			SshPacket packet = SshProtocolBase.CreatePacket(98);
			packet.WriteInt32(e.GetRemoteChannelId());
			packet.WriteString("window-change");
			packet.WriteBoolean(false);
			packet.WriteInt32(inPixels ? 0 : o);
			packet.WriteInt32(inPixels ? 0 : height);
			packet.WriteInt32(inPixels ? o : 0);
			packet.WriteInt32(inPixels ? height : 0);
			SendPacketNoWait(packet);
			LogStatus("Successfully update terminal size for channel [" + channelId + "].");
		}

		/// <summary>
		/// Sends a channel request of type o, such as shell, exec or subsystem, with want-reply
		/// set; CHANNEL_FAILURE raises ChannelRequestError. A non-empty parameter is appended in
		/// the connection's encoding. In the log a subsystem shows as 'parameter subsystem', for
		/// example 'sftp subsystem', while other types show only their name.
		/// </summary>
		protected internal void RequestServiceChannel(SshChannel e, System.String o, System.String parameter) {
			System.String service = "";
			if (SshStringUtil.EqualsIgnoreCase(o, "subsystem") && parameter != null && parameter.Length > 0) {
				service = service + parameter + " ";
			}

			service += o;
			int channelId = e.GetChannelId();
			LogStatus("Attempting to start service \"" + service + "\" on channel [" + channelId + "].");
			SshPacket packet = SshProtocolBase.CreatePacket(98);
			packet.WriteInt32(e.GetRemoteChannelId());
			packet.WriteString(o);
			packet.WriteBoolean(true);
			if (parameter != null && parameter.Length > 0) {
				packet.WriteEncodedString(parameter, GetEncoding());
			}

			if (SshProtocolBase.GetMessageType(SendAndReceive(packet, new byte[] { 99, 100 })) == 100) {
				System.String message = "Channel request failed: could not start \"" + service + "\".";
				throw new SshException(ChannelRequestError, message);
			}

			LogStatus("Successfully started service \"" + service + "\" on channel [" + channelId + "].");
		}

		/// <summary>
		/// Routes messages to key exchange handling until keyExchangeState is 4. After that it logs
		/// banners (53) and reports message 64's two numbers and its text through OnError.
		/// Everything else goes to the base, and true is returned for messages handled here.
		/// </summary>
		protected internal override bool HandleUserAuthMessage(SshPacket e) {
			if (keyExchangeState != 4) {
				return HandleKeyExchangeMessage(e);
			}

			switch (SshProtocolBase.GetMessageType(e)) {
				case 53: {
						LogStatus("Userauth banner: " + e.ReadEncodedString("UTF-8"));
						break;
					}

				case 64: {
						System.String message = "(" + e.ReadInt32() + "." + e.ReadInt32() + ") " + e.ReadEncodedString("UTF-8");
						OnError(AuthenticationError, message);
						break;
					}

				default: {
						return base.HandleUserAuthMessage(e);
					}
			}

			return true;
		}

		/// <summary>
		/// Parses a 'type base64 comment' line, which must have exactly three space-separated
		/// parts. The type is written to o[0] when o has room, and the decoded base64 is returned.
		/// Any other shape, empty input or decode error gives an empty array.
		/// </summary>
		protected internal byte[] ParseSignedCert(System.String e, System.String[] o) {
			try {
				if (SshStringUtil.IsNullOrEmpty(e)) {
					return SshConstants.EmptyBytes;
				}

				System.String[] parts = SshStringUtil.Split(e, " ", true, false);
				if (parts.Length != 3) {
					return SshConstants.EmptyBytes;
				}

				if (o != null && o.Length != 0) {
					o[0] = parts[0];
				}

				return SshStringUtil.DecodeBase64(parts[1]);
			}
			catch (System.Exception) {
				return SshConstants.EmptyBytes;
			}
		}

		/// <summary>
		/// Public key authentication through the agent window. It asks the agent for its identities
		/// through a shared 8192-byte mapping and offers each key to the server until one gets
		/// PK_OK. The agent then signs the request, which is sent, and the SUCCESS reply is
		/// returned; any failure throws, including a rejected signature or no accepted key. Each
		/// exchange uses a new randomly named mapping, which the finally blocks unmap and close.
		/// </summary>
		private SshPacket AuthenticateWithPageant(System.String e, SshPacket o) {
			System.String keyAlgorithm = "";
			byte[] keyBlob = null;
			byte[] publicKey = null;
			System.IntPtr mapping = System.IntPtr.Zero;
			System.IntPtr readView = System.IntPtr.Zero;
			System.IntPtr pageantWindow = FindWindow(PageantWindowName, PageantWindowName);
			if (pageantWindow == System.IntPtr.Zero) {
				throw new SshException("Pageant is not running");
			}

			try {
				// A random name gives each exchange its own mapping; the agent receives this name
				// to open it.
				System.String mappingName = System.IO.Path.GetRandomFileName();
				// Handle -1 backs the mapping by the page file; 4 is PAGE_READWRITE and 8192 is
				// the size.
				mapping = CreateFileMapping(new System.IntPtr(-1), 0, 4, 0, 8192, mappingName);
				if (mapping == System.IntPtr.Zero) {
					throw new SshException("Failed to CreateFileMapping.");
				}

				System.IntPtr writeView = System.IntPtr.Zero;
				try {
					// 2 maps the view for writing; this view is unmapped before the agent is
					// signalled.
					writeView = MapViewOfFile(mapping, 2, 0, 0, 8192);
					if (writeView == System.IntPtr.Zero) {
						throw new SshException("Failed to MapViewOfFile for hWrite.");
					}

					// Request frame: a 4-byte big-endian length at byte 0 (8188, the mapping size
					// less the length field) and the message type at byte 4. NetworkToHostOrder
					// swaps bytes the same way HostToNetworkOrder does, so the value lands
					// big-endian.
					System.Runtime.InteropServices.Marshal.WriteInt32(writeView, 0, System.Net.IPAddress.NetworkToHostOrder(8188));
					System.Runtime.InteropServices.Marshal.WriteByte(writeView, 4, AgentRequestIdentities);
				}
				finally {
					if (writeView != System.IntPtr.Zero) {
						UnmapViewOfFile(writeView);
						writeView = System.IntPtr.Zero;
					}
				}

				PageantCopyDataStruct copyData;
				copyData = new PageantCopyDataStruct();
				// On 32-bit processes the IntPtr is built from a signed int with the same 32-bit
				// pattern as AgentCopyDataId, since that value exceeds int.MaxValue.
				if (System.IntPtr.Size == 4) {
					copyData.Handle = new System.IntPtr(-2142351174);
				}
				else {
					copyData.Handle = new System.IntPtr(AgentCopyDataId);
				}

				// Byte count of the ANSI mapping name including its terminating zero; a
				// 12-character name gives 13.
				copyData.Flags = mappingName.Length + 1;
				try {
					copyData.Cookie = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(mappingName);
					// SendMessage returns once the agent window has processed the message, so the
					// reply is read from the mapping right after.
					SendMessage(pageantWindow, WmCopyData, System.IntPtr.Zero, ref copyData);
				}
				finally {
					if (copyData.Cookie != System.IntPtr.Zero) {
						System.Runtime.InteropServices.Marshal.FreeCoTaskMem(copyData.Cookie);
						copyData.Cookie = System.IntPtr.Zero;
					}
				}

				readView = MapViewOfFile(mapping, 4, 0, 0, 8192);
				if (readView == System.IntPtr.Zero) {
					throw new SshException("Failed to MapViewOfFile for hRead.");
				}

				// Reply frame: the type at byte 4, a big-endian key count at bytes 5 to 8, and the
				// keys from byte 9.
				if (System.Runtime.InteropServices.Marshal.ReadByte(readView, 4) != AgentIdentitiesAnswer) {
					throw new SshException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
				}

				int keyCount = System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt32(readView, 5));
				if (keyCount == 0) {
					throw new SshException("No keys are available from Pageant.");
				}

				// Each key is a length-prefixed blob followed by a length-prefixed comment, and
				// every length is checked against the 8192-byte view before reading. With a first
				// blob of 279 bytes, its data spans bytes 13 to 291, and the comment length is
				// read at 292.
				int offset = 9;
				for (int keyIndex = 0; keyIndex < keyCount; keyIndex++) {
					if (offset > 8192 - 4) {
						throw new SshException("Invalid response from Pageant.");
					}

					int blobLength = System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt32(readView, offset));
					offset += 4;
					if (blobLength < 0 || blobLength > 8192 - offset - 4) {
						throw new SshException("Invalid response from Pageant.");
					}

					keyBlob = new byte[blobLength];
					for (int i = 0; i < blobLength; i++) {
						keyBlob[i] = System.Runtime.InteropServices.Marshal.ReadByte(readView, offset + i);
					}

					offset += blobLength;
					int commentLength = System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt32(readView, offset));
					offset += 4;
					if (commentLength < 0 || commentLength > 8192 - offset) {
						throw new SshException("Invalid response from Pageant.");
					}

					byte[] comment = new byte[commentLength];
					for (int j = 0; j < commentLength; j++) {
						comment[j] = System.Runtime.InteropServices.Marshal.ReadByte(readView, offset + j);
					}

					offset += commentLength;
					// The comment is not used and is cleared.
					SshStringUtil.Clear(comment);
					SshPacket packet = new SshPacket(keyBlob);
					keyAlgorithm = packet.ReadString();
					// The agent's blob is re-encoded through EncodePublicKey before it is offered
					// to the server.
					SshHostKey agentKey = new SshHostKey(99, keyBlob, "", "");
					publicKey = EncodePublicKey(agentKey);
					packet = SshProtocolBase.CreatePacket(50);
					packet.WriteEncodedString(userName, "UTF-8");
					packet.WriteEncodedString(e, "US-ASCII");
					packet.WriteEncodedString("publickey", "US-ASCII");
					packet.WriteBoolean(false);
					packet.WriteString(keyAlgorithm);
					packet.WriteBytes(publicKey);
					// Each key is offered with the signature flag false; the first PK_OK ends the
					// search with that key's blob and name kept.
					o = SendAndReceive(packet, new byte[] { 60, 51, 52 });
					if (SshProtocolBase.GetMessageType(o) == 60) {
						break;
					}
				}
			}
			finally {
				if (readView != System.IntPtr.Zero) {
					UnmapViewOfFile(readView);
					readView = System.IntPtr.Zero;
				}

				if (mapping != System.IntPtr.Zero) {
					CloseHandle(mapping);
					mapping = System.IntPtr.Zero;
				}
			}

			// Only a PK_OK for the last offered key leads to signing; any other reply ends at the
			// 'does not contain the required key' exception.
			if (o != null && SshProtocolBase.GetMessageType(o) == 60) {
				SshPacket request = SshProtocolBase.CreatePacket(50);
				request.WriteEncodedString(userName, "UTF-8");
				request.WriteEncodedString(e, "US-ASCII");
				request.WriteEncodedString("publickey", "US-ASCII");
				request.WriteBoolean(true);
				request.WriteString(keyAlgorithm);
				request.WriteBytes(publicKey);
				SshPacket signedData = new SshPacket();
				signedData.WriteBytes(GetSessionIdBlob());
				signedData.WriteRaw(request.GetBytesFrom(5));
				byte[] dataToSign = signedData.ToArray();
				// The sign request's 13-byte header (length, type, key length at 5, key at 9, data
				// length at 9 + key length) plus the key and the data must fit the mapping. A
				// 279-byte key and 400 bytes of data need 692.
				if (13 + keyBlob.Length + dataToSign.Length > 8192) {
					throw new SshException("Pageant sign request is too large.");
				}

				try {
					System.String mappingName = System.IO.Path.GetRandomFileName();
					mapping = CreateFileMapping(new System.IntPtr(-1), 0, 4, 0, 8192, mappingName);
					if (mapping == System.IntPtr.Zero) {
						throw new SshException("Failed to CreateFileMapping.");
					}

					System.IntPtr writeView = System.IntPtr.Zero;
					PageantCopyDataStruct copyData;
					int signatureLength;
					byte[] signature;
					try {
						writeView = MapViewOfFile(mapping, 2, 0, 0, 8192);
						if (writeView == System.IntPtr.Zero) {
							throw new SshException("Failed to MapViewOfFile for hWrite.");
						}

						System.Runtime.InteropServices.Marshal.WriteInt32(writeView, 0, System.Net.IPAddress.NetworkToHostOrder(8188));
						System.Runtime.InteropServices.Marshal.WriteByte(writeView, 4, AgentSignRequest);
						System.Runtime.InteropServices.Marshal.WriteInt32(writeView, 5, System.Net.IPAddress.NetworkToHostOrder(keyBlob.Length));
						for (int i = 0; i < keyBlob.Length; i++) {
							System.Runtime.InteropServices.Marshal.WriteByte(writeView, 9 + i, keyBlob[i]);
						}

						System.Runtime.InteropServices.Marshal.WriteInt32(writeView, 9 + keyBlob.Length, System.Net.IPAddress.NetworkToHostOrder(dataToSign.Length));
						for (int j = 0; j < dataToSign.Length; j++) {
							System.Runtime.InteropServices.Marshal.WriteByte(writeView, 13 + keyBlob.Length + j, dataToSign[j]);
						}
					}
					finally {
						if (writeView != System.IntPtr.Zero) {
							UnmapViewOfFile(writeView);
							writeView = System.IntPtr.Zero;
						}
					}

					copyData = new PageantCopyDataStruct();
					if (System.IntPtr.Size == 4) {
						copyData.Handle = new System.IntPtr(-2142351174);
					}
					else {
						copyData.Handle = new System.IntPtr(AgentCopyDataId);
					}

					copyData.Flags = mappingName.Length + 1;
					try {
						copyData.Cookie = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(mappingName);
						SendMessage(pageantWindow, WmCopyData, System.IntPtr.Zero, ref copyData);
					}
					finally {
						if (copyData.Cookie != System.IntPtr.Zero) {
							System.Runtime.InteropServices.Marshal.FreeCoTaskMem(copyData.Cookie);
							copyData.Cookie = System.IntPtr.Zero;
						}
					}

					readView = MapViewOfFile(mapping, 4, 0, 0, 8192);
					if (readView == System.IntPtr.Zero) {
						throw new SshException("Failed to MapViewOfFile for hRead.");
					}

					// Reply: the type at byte 4, the signature length at 5 and the signature from
					// byte 9; the length is bounded by the 8183 bytes after that header.
					if (System.Runtime.InteropServices.Marshal.ReadByte(readView, 4) != AgentSignResponse) {
						throw new SshException("No response from Pageant. Verify this application and Pageant are running under the same user account.");
					}

					signatureLength = System.Net.IPAddress.HostToNetworkOrder(System.Runtime.InteropServices.Marshal.ReadInt32(readView, 5));
					if (signatureLength < 0 || signatureLength > 8192 - 9) {
						throw new SshException("Invalid response from Pageant.");
					}

					signature = new byte[signatureLength];
					for (int k = 0; k < signatureLength; k++) {
						signature[k] = System.Runtime.InteropServices.Marshal.ReadByte(readView, 9 + k);
					}

					// The agent's signature blob is appended as is to the request built above.
					request.WriteBytes(signature);
					o = SendAndReceive(request, new byte[] { 52, 51 });
					if (SshProtocolBase.GetMessageType(o) == 52) {
						return o;
					}

					throw new SshException("Sign get response SSH_MSG_USERAUTH_FAILURE.");
				}
				finally {
					if (readView != System.IntPtr.Zero) {
						UnmapViewOfFile(readView);
						readView = System.IntPtr.Zero;
					}

					if (mapping != System.IntPtr.Zero) {
						CloseHandle(mapping);
						mapping = System.IntPtr.Zero;
					}
				}
			}

			throw new SshException("Pageant does not contain the required key.");
		}

		/// <summary>
		/// Formats Unix seconds as 'yyyy-MM-dd HH:mm:ss' in UTC for log text.
		/// </summary>
		private System.String FormatUnixTime(long e) {
			return new SshTimeZoneFormatter("19700101000000+00:00").AddSeconds(((System.Int32)e)).Format("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Reads an 8-byte big-endian unsigned time and clamps values above long.MaxValue to it;
		/// eight 0xFF bytes become long.MaxValue, a time that no clock check reaches.
		/// </summary>
		private static long ReadCertTime(SshPacket e) {
			byte[] raw = e.ReadRaw(8);
			ulong value = 0;
			for (int i = 0; i < 8; i++) {
				value = (value << 8) | raw[i];
			}

			return value > (ulong)long.MaxValue ? long.MaxValue : (long)value;
		}

		/// <summary>
		/// Reads an RSA host certificate and returns HostKey, CAKey and Result ('True' or 'False').
		/// Result becomes False when the current time lies outside the validity window, or when the
		/// CA's SHA1 RSA signature over every byte before the signature field fails. HostKey is
		/// replaced by a plain ssh-rsa blob built from e and n. A parse error before that leaves
		/// HostKey as the raw certificate and CAKey empty.
		/// </summary>
		protected internal System.Collections.Hashtable ParseSignedHostKey(byte[] e) {
			System.Collections.Hashtable result = new System.Collections.Hashtable();
			SshCollectionUtil.Put(result, "HostKey", e);
			SshCollectionUtil.Put(result, "CAKey", SshConstants.EmptyBytes);
			SshCollectionUtil.Put(result, "Result", "True");
			try {
				SshPacket cert = new SshPacket(e);
				cert.ReadString();
				cert.ReadBytes();
				byte[] exponent = cert.ReadBytes();
				byte[] modulus = cert.ReadBytes();
				cert.ReadRaw(8);
				cert.ReadInt32();
				cert.ReadString();
				cert.ReadBytes();
				long validAfter = ReadCertTime(cert);
				long validBefore = ReadCertTime(cert);
				cert.ReadBytes();
				cert.ReadBytes();
				cert.ReadBytes();
				byte[] caKey = cert.ReadBytes();
				SshPacket caPacket = new SshPacket(caKey);
				caPacket.ReadString();
				byte[] caExponent = caPacket.ReadBytes();
				byte[] caModulus = caPacket.ReadBytes();
				long now = SshStringUtil.UnixTimeNow();
				if (now < validAfter || now > validBefore) {
					LogStatus("The server host key is expired.(valid after: " + FormatUnixTime(validAfter) + "  valid before: " + FormatUnixTime(validBefore) + ").");
					SshCollectionUtil.Put(result, "Result", "False");
				}
				else {
					// The position after the CA key is the length of the signed part; the reset
					// and re-read leave the reader at the signature field.
					int signedLength = cert.GetPosition();
					cert.Reset();
					byte[] signedData = cert.ReadRaw(signedLength);
					SshPacket signaturePacket = new SshPacket(cert.ReadBytes());
					signaturePacket.ReadString();
					byte[] signature = signaturePacket.ReadBytes();
					if (!SshCryptoProvider.VerifyRsa((object)new System.Security.Cryptography.RSAParameters { Exponent = caExponent, Modulus = caModulus }, signature, signedData, "SHA1")) {
						LogStatus("Failed to verify signed host key.");
						SshCollectionUtil.Put(result, "Result", "False");
					}
				}

				SshPacket hostKey = new SshPacket();
				hostKey.WriteString("ssh-rsa");
				hostKey.WriteBytes(exponent);
				hostKey.WriteBytes(modulus);
				SshCollectionUtil.Put(result, "HostKey", hostKey.ToArray());
				SshCollectionUtil.Put(result, "CAKey", caKey);
			}
			catch (System.Exception ex) {
				LogStatus("Failed to parse signed host key: " + SshException.GetErrorMessage(ex));
				SshCollectionUtil.Put(result, "Result", "False");
			}

			return result;
		}

		/// <summary>
		/// Enforces message order by keyExchangeState. For group exchange, GEX_GROUP (31) is valid
		/// only in state 1 and moves it to 2, and GEX_REPLY (33) only in state 2 and moves it to 3.
		/// For other exchanges, KEXDH_REPLY (31) is valid in state 1 and moves it to 3.
		/// Out-of-order messages raise ProtocolError, and other types go to the base user-auth
		/// handler.
		/// </summary>
		private bool HandleKeyExchangeMessage(SshPacket e) {
			if (SshKeyUtil.IsGroupExchange(keyExchangeAlgorithm)) {
				switch (SshProtocolBase.GetMessageType(e)) {
					case 31: {
							if (keyExchangeState != 1) {
								System.String message = "Received unexpected message SSH_MSG_KEX_DH_GEX_GROUP from server.";
								throw new SshException(ProtocolError, message);
							}

							HandleDhGroupReply(e);
							keyExchangeState = 2;
							break;
						}

					case 33: {
							if (keyExchangeState != 2) {
								System.String message = "Received unexpected message SSH_MSG_KEX_DH_GEX_REPLY from server.";
								throw new SshException(ProtocolError, message);
							}

							VerifyServerHostKey(e);
							keyExchangeState = 3;
							break;
						}

					default: {
							return base.HandleUserAuthMessage(e);
						}
				}
			}
			else {
				if (SshProtocolBase.GetMessageType(e) == 31) {
					if (keyExchangeState != 1) {
						System.String message = "Received unexpected message SSH_MSG_KEXDH_REPLY from server.";
						throw new SshException(ProtocolError, message);
					}

					VerifyServerHostKey(e);
					keyExchangeState = 3;
				}
				else {
					return base.HandleUserAuthMessage(e);
				}
			}

			return true;
		}

		/// <summary>
		/// Hook called before each reconnect attempt with the attempt number, remaining count,
		/// limits and a cancel flag; this class does nothing in it.
		/// </summary>
		protected internal virtual void OnSecureConnection(System.String e, int o, int attempt, int remaining, int maxRetries, int interval, int reserved1, int reserved2, bool[] cancel) {
		}

		/// <summary>
		/// The overrides from here forward connection and channel events to the log sink when one
		/// is set.
		/// </summary>
		public override void OnServerDisconnect(int e, System.String o) {
			base.OnServerDisconnect(e, o);
			if (logEvents != null) {
				logEvents.ReportRemoteCode(e, o);
			}
		}

		public override void OnChannelData(System.String e, int o, System.String text, System.String unused) {
			if (logEvents != null) {
				logEvents.ReportRemoteNamed(e, o, text);
			}
		}

		/// <summary>
		/// After the base and the log sink have seen the disconnect, authentication is cleared and
		/// every channel is removed from the table.
		/// </summary>
		public override void OnDisconnect(int e, System.String o) {
			base.OnDisconnect(e, o);
			if (logEvents != null) {
				logEvents.ReportRemoteText(e, o);
			}

			authenticated = false;
			System.Collections.Hashtable channels = GetChannels();
			System.Collections.IEnumerator keys = SshCollectionUtil.GetKeys(channels);
			while (keys.MoveNext()) {
				System.String key = (System.String)keys.Current;
				channels.Remove(key);
			}
		}

		/// <summary>
		/// Only forwards to the log sink and returns normally, so each caller decides for itself
		/// whether to stop.
		/// </summary>
		public override void OnError(int e, System.String o) {
			if (logEvents != null) {
				logEvents.ReportRemoteNotice(e, o);
			}
		}

		protected internal override void OnChannelOpen(SshChannel e) {
			if (logEvents != null) {
				logEvents.SendRemoteCommand(e.GetChannelId() + "");
			}
		}

		protected internal override void OnChannelClose(SshChannel e) {
			if (logEvents != null) {
				logEvents.ReportRemoteName(e.GetChannelId() + "");
			}
		}

		protected internal override void OnChannelEof(SshChannel e) {
			if (logEvents != null) {
				logEvents.SendRemoteText(e.GetChannelId() + "");
			}
		}

		protected internal override void OnChannelDataReceived(SshChannel e, SshPacket o) {
			if (logEvents != null) {
				logEvents.SendRemoteBlob(e.GetChannelIdString(), o.ReadBytes());
			}
		}

		protected internal override void OnChannelRequest(SshChannel e, System.String o, SshPacket request, bool[] success) {
			if (logEvents != null) {
				logEvents.SendRemoteEncrypted(e.GetChannelIdString(), o, request.ToArray(), success);
			}
		}

		protected internal override void OnChannelExtendedData(SshChannel e, System.String o, SshPacket data) {
			if (logEvents != null) {
				logEvents.SendRemotePayload(e.GetChannelIdString(), o, data.ToArray());
			}
		}

		protected internal override void OnChannelWindowAdjust(SshChannel e) {
			if (logEvents != null) {
				logEvents.SendRemoteLine(e.GetChannelIdString());
			}
		}

		/// <summary>
		/// These raisers do nothing when no ISshClientEvents sink is set, so array arguments such
		/// as accept and response keep the values the caller put in.
		/// </summary>
		protected internal virtual void FireSSHCustomAuth(System.String[] e) {
			if (clientEvents != null) {
				clientEvents.FireSSHCustomAuth(e);
			}
		}

		protected internal virtual void FireSSHServerAuthentication(byte[] e, System.String o, System.String keyAlgorithm, System.String subject, System.String issuer, System.String status, bool[] accept) {
			if (clientEvents != null) {
				clientEvents.FireSSHServerAuthentication(e, o, keyAlgorithm, subject, issuer, status, accept);
			}
		}

		protected internal override void FireSSHStatus(System.String e) {
			if (clientEvents != null) {
				clientEvents.FireSSHStatus(e);
			}
		}

		public override void FireLog(int e, System.String o, System.String logType) {
			if (clientEvents != null) {
				clientEvents.FireLog(e, o, logType);
			}
		}

		protected internal virtual void FireSSHKeyboardInteractive(System.String e, System.String o, System.String prompt, System.String[] response, bool echo) {
			if (clientEvents != null) {
				clientEvents.FireSSHKeyboardInteractive(e, o, prompt, response, echo);
			}
		}

		protected internal override void OnKeyboardInteractiveRequest(System.String e, System.String o, byte[] data, bool[] handled) {
			if (logEvents != null) {
				logEvents.SendRemoteSigned(e, o, data, handled);
			}
		}

	}
}
