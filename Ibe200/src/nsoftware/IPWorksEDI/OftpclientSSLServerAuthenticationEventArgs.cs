using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Lets the handler inspect the server certificate and decide on the connection.
    /// </summary>
    public class OftpclientSSLServerAuthenticationEventArgs : EventArgs
    {
    internal string Charset;
		/// <summary>The certificate encoded in PEM format.</summary>
    internal byte[] _CertEncodedB;
		public byte[] CertEncodedB {
			get {
				return _CertEncodedB;
			}
		}
		/// <summary>
		/// Converted from CertEncodedB with Charset on each read; the byte form is kept for exact
		/// comparison.
		/// </summary>
		public string CertEncoded {
			get {
				return Core.TextConverter.GetString(CertEncodedB, Charset);
			}
		}

		/// <summary>The certificate being received.</summary>
    internal string _CertSubject;
		public string CertSubject {
			get {
				return _CertSubject;
			}
		}

		/// <summary>The certificate issuer.</summary>
    internal string _CertIssuer;
		public string CertIssuer {
			get {
				return _CertIssuer;
			}
		}

		/// <summary>The validation status.</summary>
    internal string _Status;
		public string Status {
			get {
				return _Status;
			}
		}

		/// <summary>Set this to accept or reject the connection.</summary>
    internal bool _Accept;
		/// <summary>
		/// Writable so the handler's choice can be read back by the client after the event returns.
		/// </summary>
		public bool Accept {
			get {
				return _Accept;
			}
			set {
				_Accept = value;
			}
		}

	}
}
