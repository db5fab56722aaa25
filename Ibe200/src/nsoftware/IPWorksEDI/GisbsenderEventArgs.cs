using System;
using System.ComponentModel;
using Core;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	///   The arguments passed to the Connected event.
	/// </summary>
	public class GisbsenderConnectedEventArgs : EventArgs {
		/// <summary>
		/// The same set of fields as the Disconnected arguments; only the event that raises them
		/// differs.
		/// </summary>
		internal int _StatusCode;
		/// <summary>
		///   The status code provided by the client.
		/// </summary>
		public int StatusCode { get {
			return _StatusCode;
		}  }
		internal string _Description;
		/// <summary>
		///   Description of the status code.
		/// </summary>
		public string Description { get {
			return _Description;
		}  }

/// <summary>
/// This charset is used to decode byte fields as text; it is set by whatever raises the event.
/// </summary>
internal string Charset;
		
		public GisbsenderConnectedEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the Disconnected event.
	/// </summary>
	public class GisbsenderDisconnectedEventArgs : EventArgs {
		internal int _StatusCode;
		/// <summary>
		///   The status code provided by the client.
		/// </summary>
		public int StatusCode { get {
			return _StatusCode;
		}  }
		internal string _Description;
		/// <summary>
		///   Description of the status code.
		/// </summary>
		public string Description { get {
			return _Description;
		}  }

internal string Charset;
		
		public GisbsenderDisconnectedEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the EndTransfer event.
	/// </summary>
	public class GisbsenderEndTransferEventArgs : EventArgs {
		/// <summary>
		/// 0 means upload and 1 means download; other values are not checked here.
		/// </summary>
		internal int _Direction;
		/// <summary>
		///   The direction of the data transfer, either 0 (Upload) or 1 (Download).
		/// </summary>
		public int Direction { get {
			return _Direction;
		}  }

internal string Charset;
		
		public GisbsenderEndTransferEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the Error event.
	/// </summary>
	public class GisbsenderErrorEventArgs : EventArgs {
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
		
		public GisbsenderErrorEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the Header event.
	/// </summary>
	public class GisbsenderHeaderEventArgs : EventArgs {
		internal string _Field;
		/// <summary>
		///   The name of the received HTTP header.
		/// </summary>
		public string Field { get {
			return _Field;
		}  }
		internal string _Value;
		/// <summary>
		///   The value of the received HTTP header.
		/// </summary>
		public string Value { get {
			return _Value;
		}  }

internal string Charset;
		
		public GisbsenderHeaderEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the Log event.
	/// </summary>
	public class GisbsenderLogEventArgs : EventArgs {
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
			// Decodes on every read, using the Charset the event set; if the bytes are null the
			// result depends on TextConverter.
			return TextConverter.BytesToString(LogMessageB, Charset);
		}  }

internal string Charset;
		
		public GisbsenderLogEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the SetCookie event.
	/// </summary>
	public class GisbsenderSetCookieEventArgs : EventArgs {
		internal string _Name;
		/// <summary>
		///   The name of the cookie.
		/// </summary>
		public string Name { get {
			return _Name;
		}  }
		internal string _Value;
		/// <summary>
		///   The value of the cookie.
		/// </summary>
		public string Value { get {
			return _Value;
		}  }
		/// <summary>
		/// An empty string when the server gave no expiry, rather than null.
		/// </summary>
		internal string _Expires;
		/// <summary>
		///   The date of expiration for the cookie. Default when set is an empty string.
		/// </summary>
		public string Expires { get {
			return _Expires;
		}  }
		internal string _Domain;
		/// <summary>
		///   The domain the cookie applies to. Default when set is an empty string.
		/// </summary>
		public string Domain { get {
			return _Domain;
		}  }
		internal string _Path;
		/// <summary>
		///   The URL path that the cookie applies to. Default when set is an empty string.
		/// </summary>
		public string Path { get {
			return _Path;
		}  }
		/// <summary>
		/// True when the cookie should only be sent over secure connections.
		/// </summary>
		internal bool _Secure;
		/// <summary>
		///   Whether the cookie is secure.
		/// </summary>
		public bool Secure { get {
			return _Secure;
		}  }

internal string Charset;
		
		public GisbsenderSetCookieEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the SSLServerAuthentication event.
	/// </summary>
	public class GisbsenderSSLServerAuthenticationEventArgs : EventArgs {
		internal byte[] _CertEncodedB;
		/// <summary>
		///   The certificate encoded in PEM or Base64 format.
		/// </summary>
		public byte[] CertEncodedB { get {
			return _CertEncodedB;
		}  }
		/// <summary>
		///   The certificate encoded in PEM or Base64 format.
		/// </summary>
		public string CertEncoded { get {
			// Decodes the raw certificate bytes on every read using the event's Charset.
			return TextConverter.BytesToString(CertEncodedB, Charset);
		}  }
		internal string _CertSubject;
		/// <summary>
		///   The subject of the certificate used for client authentication.
		/// </summary>
		public string CertSubject { get {
			return _CertSubject;
		}  }
		internal string _CertIssuer;
		/// <summary>
		///   The issuer of the certificate.
		/// </summary>
		public string CertIssuer { get {
			return _CertIssuer;
		}  }
		internal string _Status;
		/// <summary>
		///   The status of the certificate.
		/// </summary>
		public string Status { get {
			return _Status;
		}  }
		/// <summary>
		/// The only writable field in these arguments: a handler sets Accept to decide, and
		/// whatever value it holds when the handler returns is what is read back.
		/// </summary>
		internal bool _Accept;

		/// <summary>
		///   Whether the certificate is accepted or not.
		/// </summary>
		public bool Accept {
			get {
				return _Accept;
			}

			set {
				_Accept = value;
			}
		}

internal string Charset;

		public GisbsenderSSLServerAuthenticationEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the SSLStatus event.
	/// </summary>
	public class GisbsenderSSLStatusEventArgs : EventArgs {
		internal string _Message;
		/// <summary>
		///   The text of the status message.
		/// </summary>
		public string Message { get {
			return _Message;
		}  }

internal string Charset;
		
		public GisbsenderSSLStatusEventArgs() { }
	}
	
	/// <summary>
	///   The arguments passed to the StartTransfer event.
	/// </summary>
	public class GisbsenderStartTransferEventArgs : EventArgs {
		/// <summary>
		/// Shares the 0/1 direction encoding with the EndTransfer arguments.
		/// </summary>
		internal int _Direction;
		/// <summary>
		///   The direction of the data transfer, either 0 (Upload) or 1 (Download).
		/// </summary>
		public int Direction { get {
			return _Direction;
		}  }

internal string Charset;
		
		public GisbsenderStartTransferEventArgs() { }
	}

}
