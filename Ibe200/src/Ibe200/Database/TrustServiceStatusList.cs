/*
 * Turns a trust status list held as XML text into providers, their services and each service's
 * certificates, and checks a certificate against a flat list of trusted certificates.
 * ImportTrustedCertificates accepts a file path, an http or https URL or the XML itself, resolves
 * it to text and calls ParseTrustList, which also appends every certificate it creates to the
 * caller's list. ValidateCertificate checks expiration against such a list and then builds an
 * X.509 chain. ExportCertificate writes one certificate's encoded bytes to a file.
 */
using System;

namespace Ibe200.Database
{
	internal class TrustServiceStatusList
	{
		private string source;

		private Core.ObjectList providers;

		public TrustServiceStatusList()
		{
			this.Reset();
		}

		public void Reset()
		{
			this.source = "";
			this.providers = new Core.ObjectList();
		}

		public string GetSource()
		{
			return this.source;
		}

		public void SetSource(string value)
		{
			this.source = value;
		}

		public int GetProviderCount()
		{
			return this.providers.GetCount();
		}

		public TrustServiceProvider GetProvider(int index)
		{
			return (TrustServiceProvider)this.providers.GetItem(index);
		}

		public void AddProvider(TrustServiceProvider provider)
		{
			this.providers.Add(provider);
		}

		/// <summary>
		/// XPath indices are 1-based. Each count is taken once in its loop initializer, before
		/// inner loops move the current XPath, so later SetXPath calls do not change how many items
		/// are visited; lookups use full paths and do not depend on it.
		/// </summary>
		public void ParseTrustList(Core.ObjectList certificates)
		{
			ElementTree tree = new ElementTree(null, new object());
			tree.SetBuildDom(true);
			tree.SetInput(this.source);
			string providerListPath = "/TrustServiceStatusList/TrustServiceProviderList/";
			tree.SetXPath(providerListPath);
			for (int providerCount = tree.GetChildCount(), providerIndex = 1; providerIndex <= providerCount; providerIndex++)
			{
				string providerPath = providerListPath + "[" + providerIndex + "]/";
				TrustServiceProvider provider = new TrustServiceProvider();
				provider.SetTspName(tree.GetElement(providerPath + "TSPInformation/TSPName/Name").GetText());
				provider.SetTspTradeName(tree.GetElement(providerPath + "TSPInformation/TSPTradeName/Name").GetText());
				provider.SetTspAddress(tree.GetElement(providerPath + "TSPInformation/TSPAddress/ElectronicAddress/URI").GetText());
				string servicesPath = providerPath + "TSPServices/";
				tree.SetXPath(servicesPath);
				for (int serviceCount = tree.GetChildCount(), serviceIndex = 1; serviceIndex <= serviceCount; serviceIndex++)
				{
					string servicePath = servicesPath + "[" + serviceIndex + "]/";
					TrustService service = new TrustService();
					service.SetServiceName(tree.GetElement(servicePath + "ServiceInformation/ServiceName/Name").GetText());
					string identityPath = servicePath + "ServiceInformation/ServiceDigitalIdentity/";
					tree.SetXPath(identityPath);
					for (int identityCount = tree.GetChildCount(), identityIndex = 1; identityIndex <= identityCount; identityIndex++)
					{
						string digitalIdPath = identityPath + "[" + identityIndex + "]/";
						string encoded = tree.GetElement(digitalIdPath + "X509Certificate").GetText();
						// The Base64 text is wrapped in BEGIN and END CERTIFICATE lines before
						// being handed to CertificateHandle; each certificate goes both to its
						// service and to the caller's flat list.
						encoded = "-----BEGIN CERTIFICATE-----\r\n" + encoded + "\r\n-----END CERTIFICATE-----";
						CertificateHandle certificate = new CertificateHandle(9, encoded, "", "*");
						service.AddCertificate(certificate);
						certificates.Add(certificate);
					}
					provider.AddService(service);
				}
				this.AddProvider(provider);
			}
		}

		/// <summary>
		/// Returns without any check when the certificate is null or the trusted list is empty;
		/// otherwise an expiration result other than 0 raises 690 before the chain is built.
		/// </summary>
		public static void ValidateCertificate(CertificateHandle certificate, Core.ObjectList trustedCertificates)
		{
			if (certificate == null)
			{
				return;
			}
			if (trustedCertificates.GetCount() == 0)
			{
				return;
			}
			if (certificate.CheckExpiration() != 0)
			{
				throw new EngineException(690, "The certificate is expired.");
			}
			TrustServiceStatusList.ValidateChain(certificate, trustedCertificates);
		}

		public static void ImportTrustedCertificates(string source, Core.ObjectList certificates, string encoding, int timeout)
		{
			if (source == null || source.Trim().Length == 0)
			{
				return;
			}
			if (encoding == null || encoding.Trim().Length == 0)
			{
				// The fallback applies to both file reading and download decoding.
				encoding = "ISO-8859-1";
			}
			try
			{
				if (new Core.FilePath(source).Exists())
				{
					source = TrustServiceStatusList.ReadFile(source, encoding);
				}
				else if (TrustServiceStatusList.LooksLikeFilePath(source))
				{
					throw new EngineException(303, "Could not find file '" + source + "'.");
				}
				if (StringUtil.IsBlank(source))
				{
					throw new EngineException(0, "The trusted certificates data is empty.");
				}
				// The URL test also runs on text just read from a file, so a file whose contents
				// begin with a URL is downloaded.
				string prefix = StringUtil.Substring(source, 0, 10).ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if (prefix.StartsWith("http://", System.StringComparison.Ordinal) || prefix.StartsWith("https://", System.StringComparison.Ordinal))
				{
					source = TrustServiceStatusList.Download(source, encoding, timeout);
				}
				TrustServiceStatusList list = new TrustServiceStatusList();
				list.SetSource(source);
				list.ParseTrustList(certificates);
			}
			catch (System.Exception ex)
			{
				throw new EngineException(ex, 691, "Failed to import trusted certificates : " + EngineException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Blank subject becomes *. Store type 8 also passes the store value to ResolveFileName,
		/// other types an empty string. Write failures become EngineException, close errors are
		/// ignored, and the resolved path is returned.
		/// </summary>
		public static string ExportCertificate(string store, int storeType, string subject, string fileName, object owner)
		{
			if (subject == null || subject.Trim().Length == 0)
			{
				subject = "*";
			}
			CertificateHandle certificate = new CertificateHandle(storeType, store, "", subject);
			byte[] encoded = certificate.GetEncoded();
			string path = "";
			if (storeType == 8)
			{
				path = NumberFormatter.ResolveFileName(fileName, store, owner);
			}
			else
			{
				path = NumberFormatter.ResolveFileName(fileName, "", owner);
			}
			Core.StreamHelper stream = null;
			try
			{
				stream = new Core.FileOutputStream(path);
				stream.Write(encoded);
				stream.Flush();
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex);
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Reads the whole file into an array sized from its length and decodes it; an unknown
		/// encoding name makes Encoding.GetEncoding throw.
		/// </summary>
		private static string ReadFile(string fileName, string encoding)
		{
			Core.FileInputStream stream = null;
			string result;
			try
			{
				Core.FilePath file = new Core.FilePath(fileName);
				stream = new Core.FileInputStream(fileName);
				byte[] data = new byte[(int)file.Length];
				stream.ReadFully(data);
				result = System.Text.Encoding.GetEncoding(encoding).GetString(data, 0, data.Length);
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
			return result;
		}

		private static string Download(string url, string encoding, int timeout)
		{
			SenderBase client = new SenderBase(null, new object());
			client.SetTimeout(timeout);
			client.Get(url);
			byte[] data = client.GetTransferredBytes();
			return System.Text.Encoding.GetEncoding(encoding).GetString(data, 0, data.Length);
		}

		/// <summary>
		/// Values over 256 characters, or containing a URL scheme or any of * ? " &lt; &gt; |, are
		/// not treated as paths. Inline XML contains &lt; and is parsed, while a missing
		/// C:\certs\list.xml gives 303.
		/// </summary>
		private static bool LooksLikeFilePath(string value)
		{
			if (value.Length > 256)
			{
				return false;
			}
			string[] array = new string[]
			{
				"http://",
				"https://",
				"*",
				"?",
				"\"",
				"<",
				">",
				"|"
			};
			for (int i = 0; i < array.Length; i++)
			{
				if (value.Contains(array[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Revocation is off, unknown authorities are allowed, and every trusted certificate goes
		/// into the extra store with its thumbprint recorded. Walking from the target upward, any
		/// status outside the ignored set, such as an invalid signature or time, raises 690; the
		/// first trusted thumbprint ends the check with success, so elements above it are not
		/// examined.
		/// </summary>
		private static void ValidateChain(CertificateHandle certificate, Core.ObjectList trustedCertificates)
		{
			System.Security.Cryptography.X509Certificates.X509Certificate2 target = TrustServiceStatusList.ToX509Certificate(certificate);
			System.Collections.Generic.List<string> trustedThumbprints = new System.Collections.Generic.List<string>();
			using (System.Security.Cryptography.X509Certificates.X509Chain chain = new System.Security.Cryptography.X509Certificates.X509Chain())
			{
				chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
				chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.AllowUnknownCertificateAuthority;
				for (int i = 0; i < trustedCertificates.GetCount(); i++)
				{
					System.Security.Cryptography.X509Certificates.X509Certificate2 trusted = TrustServiceStatusList.ToX509Certificate((CertificateHandle)trustedCertificates.GetItem(i));
					chain.ChainPolicy.ExtraStore.Add(trusted);
					trustedThumbprints.Add(trusted.Thumbprint);
				}
				chain.Build(target);
				System.Security.Cryptography.X509Certificates.X509ChainStatusFlags ignored = System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot | System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.PartialChain | System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown | System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.OfflineRevocation;
				for (int i = 0; i < chain.ChainElements.Count; i++)
				{
					System.Security.Cryptography.X509Certificates.X509ChainElement element = chain.ChainElements[i];
					foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in element.ChainElementStatus)
					{
						if ((status.Status & ~ignored) != 0)
						{
							throw new EngineException(690, "The certificate chain is not valid: " + status.StatusInformation);
						}
					}
					if (trustedThumbprints.Contains(element.Certificate.Thumbprint))
					{
						return;
					}
				}
			}
			throw new EngineException(690, "The certificate is not issued by a trusted service provider.");
		}

		/// <summary>
		/// A native handle is tried first and any failure getting it is ignored. Otherwise the
		/// certificate is rebuilt from its store bytes and password, Base64-decoding them first for
		/// store types 2, 6, 8, 11 and 13.
		/// </summary>
		private static System.Security.Cryptography.X509Certificates.X509Certificate2 ToX509Certificate(CertificateHandle certificate)
		{
			System.IntPtr handle = System.IntPtr.Zero;
			try
			{
				handle = certificate.GetHandle();
			}
			catch (System.Exception)
			{
			}
			if (handle != System.IntPtr.Zero)
			{
				return new System.Security.Cryptography.X509Certificates.X509Certificate2(handle);
			}
			byte[] storeBytes = certificate.GetStoreBytes();
			int storeType = certificate.GetStoreType();
			string password = certificate.GetStorePassword();
			switch (storeType)
			{
			case 2:
			case 6:
			case 8:
			case 11:
			case 13:
				return new System.Security.Cryptography.X509Certificates.X509Certificate2(StringUtil.DecodeBase64Bytes(storeBytes), password);
			}
			return new System.Security.Cryptography.X509Certificates.X509Certificate2(storeBytes, password);
		}
	}
}
