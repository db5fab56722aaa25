// The Certificate and Firewall settings of the socket components (CertificateHandle and FirewallHandle are
// part 3's AS2 runtime).
namespace Ibe200.Database
{
	partial class ConnectionBase
	{
		private CertificateHandle sslCert;
		private CertificateHandle sslAcceptServerCert;
		private FirewallHandle firewall;

		/// <summary>The client certificate offered in the TLS handshake.</summary>
		public CertificateHandle GetSSLCert()
		{
			return sslCert;
		}

		public void SetSSLCert(CertificateHandle value)
		{
			sslCert = value;
			LocalCertificate = value != null ? value.GetX509() : null;
		}

		public CertificateHandle GetSSLAcceptServerCert()
		{
			return sslAcceptServerCert;
		}

		public void SetSSLAcceptServerCert(CertificateHandle value)
		{
			sslAcceptServerCert = value;
			AcceptServerCertificate = value != null ? value.GetX509() : null;
		}

		public CertificateHandle GetSSLServerCert()
		{
			return ServerCertificate != null ? new CertificateHandle(ServerCertificate.RawData) : null;
		}

		/// <summary>Kept for the component; connections are made directly (no firewall tunnel is written).</summary>
		public FirewallHandle GetFirewall()
		{
			return firewall;
		}

		public void SetFirewall(FirewallHandle value)
		{
			firewall = value;
		}
	}

	partial class SessionBase
	{
		private CertificateHandle sslCert;

		/// <summary>The certificate (with its private key) the server shows to TLS clients.</summary>
		public CertificateHandle GetSSLCert()
		{
			return sslCert;
		}

		public void SetSSLCert(CertificateHandle value)
		{
			sslCert = value;
		}
	}
}
