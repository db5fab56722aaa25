using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// A certificate selected from a store, over X509Certificate2. Store types are those of
	/// CertStoreTypes: 0/1 the user/machine store, 2/3 PFX file/blob, 6/7 PEM file/blob (certificate
	/// and, when present, a PKCS#8 or PKCS#1 RSA key), 8/9 public key (DER or PEM certificate)
	/// file/blob, 11/12 PKCS#7 file/blob, 99 any of the file forms. The subject filter "*" takes the
	/// first certificate (one with a private key first); otherwise a certificate whose subject is,
	/// or whose CN is, the filter.
	/// </summary>
	internal partial class CertificateHandle
	{
		private readonly int storeType;
		private readonly byte[] store;
		private readonly string storePassword = "";
		private string subject = "";
		private X509Certificate2 certificate;
		private X509Certificate2Collection all = new X509Certificate2Collection();
		private RSA privateKey;

		public CertificateHandle()
		{
		}

		/// <summary>An encoded certificate (DER or PEM).</summary>
		public CertificateHandle(byte[] encoded)
		{
			storeType = 9;
			store = encoded;
			subject = "*";
			Load();
		}

		/// <summary>A certificate file (DER, PEM or PFX without password).</summary>
		public CertificateHandle(string path)
		{
			storeType = 99;
			store = Encoding.UTF8.GetBytes(path);
			subject = "*";
			Load();
		}

		/// <summary>
		/// Paths and system-store names become UTF-8. Blob text becomes ISO-8859-1, so each char
		/// from 0 to 255 turns into exactly one byte.
		/// </summary>
		public CertificateHandle(int storeType, string store, string password, string subject)
			: this(storeType, store == null ? new byte[0] : (IsFileStore(storeType) || storeType <= 1 ? Encoding.UTF8.GetBytes(store) : Encoding.GetEncoding("ISO-8859-1").GetBytes(store)), password, subject)
		{
		}

		public CertificateHandle(int storeType, byte[] store, string password, string subject)
		{
			this.storeType = storeType;
			this.store = store ?? new byte[0];
			storePassword = password ?? "";
			this.subject = subject ?? "";
			// Without a subject or a store the handle stays empty. LoadFromStore loads it later
			// when the store is set.
			if (this.subject.Length > 0 && this.store.Length > 0)
			{
				Load();
			}
		}

		/// <summary>
		/// Used by GetCertificates: nothing is loaded, and the certificate is kept as a type-9 DER
		/// blob with the key passed in.
		/// </summary>
		private CertificateHandle(X509Certificate2 certificate, RSA key)
		{
			storeType = 9;
			store = certificate.RawData;
			subject = certificate.Subject;
			this.certificate = certificate;
			privateKey = key;
			all.Add(certificate);
		}

		private static bool IsFileStore(int type)
		{
			return type == 2 || type == 4 || type == 6 || type == 8 || type == 11 || type == 13 || type == 14 || type == 16 || type == 18 || type == 21 || type == 99;
		}

		private void Load()
		{
			// Types 0 and 1 name a system store. File types hold a UTF-8 path, and the other types
			// hold the data itself.
			if (storeType == 0 || storeType == 1)
			{
				X509Store x509Store = new X509Store(Encoding.UTF8.GetString(store), storeType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
				x509Store.Open(OpenFlags.ReadOnly);
				all.AddRange(x509Store.Certificates);
				x509Store.Close();
			}
			else
			{
				byte[] data = IsFileStore(storeType) ? System.IO.File.ReadAllBytes(Encoding.UTF8.GetString(store)) : store;
				LoadData(data);
			}
			Select();
		}

		private void LoadData(byte[] data)
		{
			// ASCII decoding only serves to find PEM markers. Other bytes become '?', which leaves
			// the markers intact.
			string text = Encoding.ASCII.GetString(data);
			if (text.Contains("-----BEGIN"))
			{
				foreach (byte[] der in PemBlocks(text, "CERTIFICATE"))
				{
					all.Add(new X509Certificate2(der));
				}
				foreach (byte[] der in PemBlocks(text, "PRIVATE KEY"))
				{
					// Each key block replaces the previous one, and RSA PRIVATE KEY blocks are
					// read last, so the last PKCS#1 key wins.
					privateKey = RsaKeyReader.FromPkcs8(der);
				}
				foreach (byte[] der in PemBlocks(text, "RSA PRIVATE KEY"))
				{
					privateKey = RsaKeyReader.FromPkcs1(der);
				}
				// PEM text is read as PEM whatever the store type.
				return;
			}
			if (storeType == 11 || storeType == 12)
			{
				all.Import(data);
				return;
			}
			// Type 99 takes data as PFX only when it opens with a DER SEQUENCE (0x30) and parses
			// as PFX. Exportable allows the ExportParameters(true) that CipherFactory.Sign needs
			// for a bare digest.
			if (storeType == 2 || storeType == 3 || (storeType == 99 && data.Length > 0 && data[0] == 0x30 && LooksLikePfx(data)))
			{
				all.Import(data, storePassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
				return;
			}
			// Anything else must be one certificate; X509Certificate2 throws
			// CryptographicException when it is not.
			all.Add(new X509Certificate2(data));
		}

		private bool LooksLikePfx(byte[] data)
		{
			try
			{
				return X509Certificate2.GetCertContentType(data) == X509ContentType.Pfx;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		private static System.Collections.Generic.List<byte[]> PemBlocks(string text, string label)
		{
			System.Collections.Generic.List<byte[]> blocks = new System.Collections.Generic.List<byte[]>();
			string begin = "-----BEGIN " + label + "-----";
			string end = "-----END " + label + "-----";
			int start = text.IndexOf(begin, StringComparison.Ordinal);
			while (start >= 0)
			{
				// A BEGIN without its END ends the scan; blocks found before it are kept.
				int stop = text.IndexOf(end, start, StringComparison.Ordinal);
				if (stop < 0)
				{
					break;
				}
				string body = text.Substring(start + begin.Length, stop - start - begin.Length);
				blocks.Add(Convert.FromBase64String(body.Replace("\r", "").Replace("\n", "").Trim()));
				start = text.IndexOf(begin, stop, StringComparison.Ordinal);
			}
			return blocks;
		}

		private void Select()
		{
			certificate = null;
			foreach (X509Certificate2 candidate in all)
			{
				// The first match wins unless a later one has a private key and the current one
				// lacks it. From [A without key, B with key, C with key], B is chosen.
				if (Matches(candidate) && (certificate == null || (!certificate.HasPrivateKey && candidate.HasPrivateKey)))
				{
					certificate = candidate;
				}
			}
			// An empty store leaves no certificate and raises no error.
			if (certificate == null && all.Count > 0 && subject != "*")
			{
				throw new EngineException(271, "Certificate not found: " + subject);
			}
			// A key read from PEM takes precedence over the certificate's own key. A key that is
			// not RSA gives null here.
			if (certificate != null && privateKey == null && certificate.HasPrivateKey)
			{
				privateKey = certificate.PrivateKey as RSA;
			}
		}

		private bool Matches(X509Certificate2 candidate)
		{
			if (subject == "*" || subject.Length == 0)
			{
				return true;
			}
			if (string.Equals(candidate.Subject, subject, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			// Also matches the bare CN, or "CN=" plus the CN, ignoring case: the filter "cn=x"
			// matches any subject whose CN is x.
			string cn = candidate.GetNameInfo(X509NameType.SimpleName, false);
			return string.Equals(cn, subject, StringComparison.OrdinalIgnoreCase) || string.Equals("CN=" + cn, subject, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Selects, among the loaded certificates, the one with this issuer and serial number.</summary>
		public void LoadFromStore(string issuer, string serialNumber)
		{
			if (all.Count == 0 && store.Length > 0)
			{
				Load();
			}
			foreach (X509Certificate2 candidate in all)
			{
				// The issuer must equal the certificate's Issuer text except for case; serials are
				// compared after NormalizeSerial.
				if (StringUtil.NormalizeSerial(candidate.SerialNumber) == StringUtil.NormalizeSerial(serialNumber) && string.Equals(candidate.Issuer, issuer, StringComparison.OrdinalIgnoreCase))
				{
					certificate = candidate;
					subject = candidate.Subject;
					return;
				}
			}
			throw new EngineException(271, "Certificate not found: " + issuer + " " + serialNumber);
		}

		/// <summary>The X509Certificate2 under this handle (null when none is selected).</summary>
		public X509Certificate2 GetX509()
		{
			return certificate;
		}

		/// <summary>RSA private key of the certificate, or null.</summary>
		public RSA GetPrivateKey()
		{
			return privateKey;
		}

		/// <summary>RSA public key of the certificate.</summary>
		public RSA GetPublicKey()
		{
			return certificate == null ? null : (RSA)certificate.PublicKey.Key;
		}

		public bool IsValid() { return certificate != null; }
		public bool IsSpecified() { return certificate != null; }
		public bool HasPrivateKey() { return privateKey != null; }
		public bool IsSecurityKeyStore() { return storeType == 20; }
		public int GetStoreType() { return storeType; }
		public byte[] GetStore() { return store; }
		public string GetStorePassword() { return storePassword; }

		public string GetSubject() { return certificate == null ? subject : certificate.Subject; }
		public string GetIssuer() { return certificate == null ? "" : certificate.Issuer; }
		public string GetSerialNumber() { return certificate == null ? "" : certificate.SerialNumber; }
		public string GetThumbprint() { return certificate == null ? "" : certificate.Thumbprint; }
		public byte[] GetEncoded() { return certificate == null ? new byte[0] : certificate.RawData; }
		public byte[] GetRawData() { return GetEncoded(); }
		public byte[] ExportToBytes() { return GetEncoded(); }
		public string GetEncodedText() { return Convert.ToBase64String(GetEncoded()); }

		public byte[] GetSubjectKeyId()
		{
			if (certificate != null)
			{
				foreach (System.Security.Cryptography.X509Certificates.X509Extension extension in certificate.Extensions)
				{
					X509SubjectKeyIdentifierExtension ski = extension as X509SubjectKeyIdentifierExtension;
					if (ski != null)
					{
						return StringUtil.HexToBytes(ski.SubjectKeyIdentifier);
					}
				}
			}
			return new byte[0];
		}

		public byte[] GetSubjectKeyIdentifier() { return GetSubjectKeyId(); }

		/// <summary>Every certificate loaded from the store (a PKCS#7 bundle gives several).</summary>
		public CertificateHandle[] GetCertificates()
		{
			CertificateHandle[] result = new CertificateHandle[all.Count];
			for (int i = 0; i < all.Count; i++)
			{
				result[i] = new CertificateHandle(all[i], all[i] == certificate ? privateKey : null);
			}
			return result;
		}
	}

	/// <summary>Builds RSA keys from PKCS#1 and PKCS#8 encodings (net48 has no importer for them).</summary>
	internal static class RsaKeyReader
	{
		public static RSA FromPkcs8(byte[] der)
		{
			Asn1Writer reader = new Asn1Writer(der);
			reader.EnterSequence();
			// In a PrivateKeyInfo, the version and the algorithm identifier come before the octet
			// string that holds the PKCS#1 key.
			reader.SkipElement();
			reader.SkipElement();
			return FromPkcs1(reader.ReadContent());
		}

		public static RSA FromPkcs1(byte[] der)
		{
			Asn1Writer reader = new Asn1Writer(der);
			reader.EnterSequence();
			// After the version, the integers follow in PKCS#1 order: n, e, d, p, q, dp, dq, qinv.
			reader.SkipElement();
			RSAParameters p = new RSAParameters();
			p.Modulus = Unsigned(reader.ReadContent(), 0);
			p.Exponent = Unsigned(reader.ReadContent(), 0);
			// ImportParameters expects D as long as the modulus, and the CRT values half as long,
			// rounded up.
			int size = p.Modulus.Length;
			p.D = Unsigned(reader.ReadContent(), size);
			p.P = Unsigned(reader.ReadContent(), (size + 1) / 2);
			p.Q = Unsigned(reader.ReadContent(), (size + 1) / 2);
			p.DP = Unsigned(reader.ReadContent(), (size + 1) / 2);
			p.DQ = Unsigned(reader.ReadContent(), (size + 1) / 2);
			p.InverseQ = Unsigned(reader.ReadContent(), (size + 1) / 2);
			RSA rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(p);
			return rsa;
		}

		/// <summary>
		/// Drops leading zero bytes but keeps at least one, then left-pads to length. A 257-byte
		/// modulus with a sign byte gives 256 bytes, and a 127-byte P is padded to 128.
		/// </summary>
		private static byte[] Unsigned(byte[] value, int length)
		{
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0)
			{
				start++;
			}
			int count = value.Length - start;
			byte[] result = new byte[Math.Max(count, length)];
			Array.Copy(value, start, result, result.Length - count, count);
			return result;
		}
	}
}
