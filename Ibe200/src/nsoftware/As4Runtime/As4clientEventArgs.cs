namespace nsoftware.SynoVel {
	using System;
	using System.Text;

	/// <summary>
	/// The event arguments of As4client.OnConnected: fired immediately after a connection completes (or fails).
	/// </summary>
	public class As4clientConnectedEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _StatusCode;
		/// <summary>The status code of the connection.</summary>
		public int StatusCode { get { return this._StatusCode; } }

		internal string _Description;
		/// <summary>The status text of the connection.</summary>
		public string Description { get { return this._Description; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnDisconnected: fired when a connection is closed.
	/// </summary>
	public class As4clientDisconnectedEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _StatusCode;
		/// <summary>The status code of the disconnection.</summary>
		public int StatusCode { get { return this._StatusCode; } }

		internal string _Description;
		/// <summary>The status text of the disconnection.</summary>
		public string Description { get { return this._Description; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnEndTransfer: fired when a transfer ends.
	/// </summary>
	public class As4clientEndTransferEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _Direction;
		/// <summary>0 for the request, 1 for the response.</summary>
		public int Direction { get { return this._Direction; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnError: fired for errors during processing that are not thrown.
	/// </summary>
	public class As4clientErrorEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _ErrorCode;
		/// <summary>An error code.</summary>
		public int ErrorCode { get { return this._ErrorCode; } }

		internal string _Description;
		/// <summary>A text description of the error.</summary>
		public string Description { get { return this._Description; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnHeader: fired for each header of the response.
	/// </summary>
	public class As4clientHeaderEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal string _Field;
		/// <summary>The name of the header.</summary>
		public string Field { get { return this._Field; } }

		internal string _Value;
		/// <summary>The value of the header.</summary>
		public string Value { get { return this._Value; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnLog: fired with log information while processing a message.
	/// </summary>
	public class As4clientLogEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal string _LogType;
		/// <summary>The kind of log entry ("Info", "Debug", "Error" or a file kind).</summary>
		public string LogType { get { return this._LogType; } }

		internal string _LogMessage;
		/// <summary>The log text.</summary>
		public string LogMessage { get { return this._LogMessage; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnRecipientInfo: fired for each recipient certificate of an encrypted message.
	/// </summary>
	public class As4clientRecipientInfoEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal string _Issuer;
		/// <summary>The issuer of the recipient certificate.</summary>
		public string Issuer { get { return this._Issuer; } }

		internal string _SerialNumber;
		/// <summary>The serial number of the recipient certificate.</summary>
		public string SerialNumber { get { return this._SerialNumber; } }

		internal string _SubjectKeyIdentifier;
		/// <summary>The subject key identifier of the recipient certificate.</summary>
		public string SubjectKeyIdentifier { get { return this._SubjectKeyIdentifier; } }

		internal string _EncryptionAlgorithm;
		/// <summary>The encryption algorithm.</summary>
		public string EncryptionAlgorithm { get { return this._EncryptionAlgorithm; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnSetCookie: fired for each cookie the server sets.
	/// </summary>
	public class As4clientSetCookieEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal string _Name;
		/// <summary>The name of the cookie.</summary>
		public string Name { get { return this._Name; } }

		internal string _Value;
		/// <summary>The value of the cookie.</summary>
		public string Value { get { return this._Value; } }

		internal string _Expires;
		/// <summary>When the cookie expires.</summary>
		public string Expires { get { return this._Expires; } }

		internal string _Domain;
		/// <summary>The domain of the cookie.</summary>
		public string Domain { get { return this._Domain; } }

		internal string _Path;
		/// <summary>The path of the cookie.</summary>
		public string Path { get { return this._Path; } }

		internal bool _Secure;
		/// <summary>Whether the cookie is sent over secure connections only.</summary>
		public bool Secure { get { return this._Secure; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnSignerCertInfo: fired with the signer certificate information of a signed message.
	/// </summary>
	public class As4clientSignerCertInfoEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal string _Issuer;
		/// <summary>The issuer of the signer certificate.</summary>
		public string Issuer { get { return this._Issuer; } }

		internal string _SerialNumber;
		/// <summary>The serial number of the signer certificate.</summary>
		public string SerialNumber { get { return this._SerialNumber; } }

		internal string _SubjectKeyIdentifier;
		/// <summary>The subject key identifier of the signer certificate.</summary>
		public string SubjectKeyIdentifier { get { return this._SubjectKeyIdentifier; } }

		internal byte[] _CertEncodedB;
		/// <summary>The encoded signer certificate, if present in the message.</summary>
		public byte[] CertEncodedB { get { return this._CertEncodedB; } }
		/// <summary>The encoded signer certificate, if present in the message. (as text in Charset)</summary>
		public string CertEncoded { get { return this._CertEncodedB == null ? null : Core.TextConverter.BytesToString(this._CertEncodedB, this.Charset); } }
	}

	/// <summary>
	/// The event arguments of As4client.OnSSLServerAuthentication: fired after the server presents its certificate.
	/// </summary>
	public class As4clientSSLServerAuthenticationEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal byte[] _CertEncodedB;
		/// <summary>The encoded server certificate.</summary>
		public byte[] CertEncodedB { get { return this._CertEncodedB; } }
		/// <summary>The encoded server certificate. (as text in Charset)</summary>
		public string CertEncoded { get { return this._CertEncodedB == null ? null : Core.TextConverter.BytesToString(this._CertEncodedB, this.Charset); } }

		internal string _CertSubject;
		/// <summary>The subject of the server certificate.</summary>
		public string CertSubject { get { return this._CertSubject; } }

		internal string _CertIssuer;
		/// <summary>The issuer of the server certificate.</summary>
		public string CertIssuer { get { return this._CertIssuer; } }

		internal string _Status;
		/// <summary>The result of the certificate check.</summary>
		public string Status { get { return this._Status; } }

		internal bool _Accept;
		/// <summary>Set to true to accept the certificate.</summary>
		public bool Accept { get { return this._Accept; } set { this._Accept = value; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnSSLStatus: fired with the progress of the TLS handshake.
	/// </summary>
	public class As4clientSSLStatusEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal string _Message;
		/// <summary>The status message.</summary>
		public string Message { get { return this._Message; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnStartTransfer: fired when a transfer starts.
	/// </summary>
	public class As4clientStartTransferEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _Direction;
		/// <summary>0 for the request, 1 for the response.</summary>
		public int Direction { get { return this._Direction; } }
	}

	/// <summary>
	/// The event arguments of As4client.OnTransfer: fired while data is transferred.
	/// </summary>
	public class As4clientTransferEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _Direction;
		/// <summary>0 for the request, 1 for the response.</summary>
		public int Direction { get { return this._Direction; } }

		internal long _BytesTransferred;
		/// <summary>The bytes transferred so far.</summary>
		public long BytesTransferred { get { return this._BytesTransferred; } }

		internal int _PercentDone;
		/// <summary>The progress in percent.</summary>
		public int PercentDone { get { return this._PercentDone; } }

		internal byte[] _TextB;
		/// <summary>The data of this piece.</summary>
		public byte[] TextB { get { return this._TextB; } }
		/// <summary>The data of this piece. (as text in Charset)</summary>
		public string Text { get { return this._TextB == null ? null : Core.TextConverter.BytesToString(this._TextB, this.Charset); } }
	}

	/// <summary>
	/// The event arguments of As4client.OnAsyncCompleted: fired when an asynchronous method completes.
	/// </summary>
	public class As4clientAsyncCompletedEventArgs : EventArgs {
		/// <summary>The charset text values of the event are decoded with.</summary>
		public string Charset { get; internal set; }

		internal int _ErrorCode;
		/// <summary>The error code, 0 when the method succeeded.</summary>
		public int ErrorCode { get { return this._ErrorCode; } }

		internal string _Description;
		/// <summary>The error text, when the method failed.</summary>
		public string Description { get { return this._Description; } }
	}

}
