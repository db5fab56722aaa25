using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Core;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;

namespace Ibe200.Database
{
	/// <summary>
	/// Base of the XML security helpers: the algorithm URIs of XML Encryption and Signature, the
	/// mapping of short names to them, and logging through the stream state of the transform that
	/// runs the helper.
	/// </summary>
	internal class SignatureAlgorithmBase : ProcessorBase
	{
		public const string DesCbcUri = "http://www.w3.org/2001/04/xmlenc#des-cbc";
		public const string TripleDesCbcUri = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
		public const string Aes128CbcUri = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
		public const string Aes192CbcUri = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
		public const string Aes256CbcUri = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
		public const string Aes128GcmUri = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
		public const string Aes192GcmUri = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
		public const string Aes256GcmUri = "http://www.w3.org/2009/xmlenc11#aes256-gcm";

		private IStreamState streamState;

		public SignatureAlgorithmBase(object owner, object syncRoot) : base(syncRoot)
		{
		}

		public static bool EqualsIgnoreCase(string a, string b)
		{
			return StringUtil.EqualsIgnoreCase(a, b);
		}

		public IStreamState GetStreamState()
		{
			return streamState;
		}

		public void SetStreamState(IStreamState value)
		{
			streamState = value;
		}

		public static string Format(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>Log line at level 2 (detail).</summary>
		protected internal void LogDetail(string message)
		{
			if (streamState != null && streamState.GetLogLevel() >= 2)
			{
				streamState.LogMessage(message, 2);
			}
		}

		/// <summary>Log line at level 3 (debug).</summary>
		protected internal void LogDebug(string message)
		{
			if (streamState != null && streamState.GetLogLevel() >= 3)
			{
				streamState.LogMessage(message, 3);
			}
		}

		/// <summary>Drops the first count bytes of buffer.</summary>
		protected internal static void RemoveLeading(ByteBuffer buffer, int count)
		{
			buffer.Remove(0, count);
		}

		private static string HashKey(string name)
		{
			string key = (name ?? "").ToLowerInvariant().Replace("-", "");
			int hash = key.LastIndexOf('#');
			return hash >= 0 ? key.Substring(hash + 1) : key;
		}

		/// <summary>Digest method URI for a hash name ("SHA256"); an URI stays as it is; unknown names give "".</summary>
		public void GetDigestUri(string name, TextBuffer uri)
		{
			if ((name ?? "").StartsWith("http", StringComparison.Ordinal))
			{
				uri.SetValue(name);
				return;
			}
			switch (HashKey(name))
			{
				case "sha1": uri.SetValue("http://www.w3.org/2000/09/xmldsig#sha1"); break;
				case "sha224": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#sha224"); break;
				case "sha256": uri.SetValue("http://www.w3.org/2001/04/xmlenc#sha256"); break;
				case "sha384": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#sha384"); break;
				case "sha512": uri.SetValue("http://www.w3.org/2001/04/xmlenc#sha512"); break;
				case "md5": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#md5"); break;
				default: uri.Clear(); break;
			}
		}

		/// <summary>RSA signature method URI for a hash name.</summary>
		public void GetSignatureMethodUri(string name, TextBuffer uri)
		{
			switch (HashKey(name))
			{
				case "sha1": uri.SetValue("http://www.w3.org/2000/09/xmldsig#rsa-sha1"); break;
				case "sha224": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#rsa-sha224"); break;
				case "sha256": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256"); break;
				case "sha384": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#rsa-sha384"); break;
				case "sha512": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#rsa-sha512"); break;
				case "md5": uri.SetValue("http://www.w3.org/2001/04/xmldsig-more#rsa-md5"); break;
				default: uri.Clear(); break;
			}
		}

		/// <summary>MGF1 URI (XML Encryption 1.1) for a hash name.</summary>
		public static void GetMgfUri(string name, TextBuffer uri)
		{
			string key = HashKey(name);
			if (key.StartsWith("mgf1", StringComparison.Ordinal))
			{
				key = key.Substring(4);
			}
			switch (key)
			{
				case "sha1": case "sha224": case "sha256": case "sha384": case "sha512":
					uri.SetValue("http://www.w3.org/2009/xmlenc11#mgf1" + key);
					break;
				default:
					uri.Clear();
					break;
			}
		}

		/// <summary>True for the RSA-OAEP key transport URIs.</summary>
		public static bool IsOaep(string keyTransport)
		{
			return EqualsIgnoreCase(keyTransport, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") || EqualsIgnoreCase(keyTransport, "http://www.w3.org/2009/xmlenc11#rsa-oaep");
		}

		/// <summary>Content encryption URI for a short name ("AES128GCM", "3DES"); an URI stays as it is.</summary>
		public string GetAlgorithmUri(string algorithm)
		{
			if ((algorithm ?? "").StartsWith("http", StringComparison.Ordinal))
			{
				return algorithm;
			}
			switch (StringUtil.Normalize((algorithm ?? "").ToUpperInvariant()).Replace("-", "").Replace("_", ""))
			{
				case "AES": case "AES128": case "AES128CBC": return Aes128CbcUri;
				case "AES192": case "AES192CBC": return Aes192CbcUri;
				case "AES256": case "AES256CBC": return Aes256CbcUri;
				case "AES128GCM": case "AESGCM128": return Aes128GcmUri;
				case "AES192GCM": case "AESGCM192": return Aes192GcmUri;
				case "AES256GCM": case "AESGCM256": return Aes256GcmUri;
				case "DES": return DesCbcUri;
				case "3DES": case "TRIPLEDES": return TripleDesCbcUri;
			}
			return algorithm;
		}
	}

	/// <summary>
	/// Base of the helpers that write into an XML stream being transformed: text goes to
	/// WriteText, and the stream state gives the log settings.
	/// </summary>
	internal abstract class XmlNodeTransformBase : ProcessorBase
	{
		private IStreamState streamState;

		protected XmlNodeTransformBase(object owner, object syncRoot) : base(syncRoot)
		{
		}

		public IStreamState GetStreamState()
		{
			return streamState;
		}

		public void SetStreamState(IStreamState value)
		{
			streamState = value;
		}

		/// <summary>Writes a text node (nodeType 0) or other content into the output.</summary>
		public abstract void WriteText(int nodeType, string text);
	}

	/// <summary>
	/// Canonical XML of one element of a document (exclusive or inclusive C14N, over the
	/// framework's XML signature transforms). The element is given as "@Id=value" (the element
	/// with that Id attribute), a path of local names ("/Envelope/Body", "/a/b[2]") or a plain
	/// local name (its first occurrence).
	/// </summary>
	internal class SignedInfoWriter
	{
		public const string ExclusiveC14n = "http://www.w3.org/2001/10/xml-exc-c14n#";
		public const string ExclusiveC14nWithComments = "http://www.w3.org/2001/10/xml-exc-c14n#WithComments";
		public const string InclusiveC14n = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
		public const string InclusiveC14nWithComments = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";

		private string method = ExclusiveC14n;
		private string target = "";
		private string prefixList = "";
		private bool normalizeLineEndings = true;
		private string output = "";
		/// <summary>The canonicalization URI for a name or URI ("exc-c14n", "c14n").</summary>
		public void GetCanonicalizationUri(string algorithm, TextBuffer uri)
		{
			string key = (algorithm ?? "").ToLowerInvariant();
			if (key.StartsWith("http", StringComparison.Ordinal))
			{
				uri.SetValue(algorithm);
			}
			else if (key == "c14n" || key == "inclusive")
			{
				uri.SetValue(InclusiveC14n);
			}
			else
			{
				uri.SetValue(ExclusiveC14n);
			}
		}

		/// <summary>Hash name ("SHA256") of a digest method URI.</summary>
		public void GetDigestName(string digestUri, TextBuffer name)
		{
			string key = (digestUri ?? "").ToLowerInvariant();
			int hash = key.LastIndexOf('#');
			key = hash >= 0 ? key.Substring(hash + 1) : key;
			name.SetValue(key.Replace("-", "").ToUpperInvariant());
		}

		/// <summary>
		/// method: the C14N URI; target: the element; whitespace is always kept (signed text must
		/// not change); normalizeLineEndings turns CR LF into LF first, as an XML parser does;
		/// prefixList: the InclusiveNamespaces prefixes of exclusive C14N. The element is always
		/// output with its own tags.
		/// </summary>
		public void Configure(string method, string target, bool preserveWhitespace, bool normalizeLineEndings, string prefixList, bool withSelf)
		{
			this.method = string.IsNullOrEmpty(method) ? ExclusiveC14n : method;
			this.target = target ?? "";
			this.normalizeLineEndings = normalizeLineEndings;
			this.prefixList = prefixList ?? "";
		}

		/// <summary>Canonicalizes the target element of xml (text, or a file name when isText is false).</summary>
		public void Process(string xml, bool isText)
		{
			string text = isText ? xml : File.ReadAllText(xml);
			if (normalizeLineEndings)
			{
				text = text.Replace("\r\n", "\n");
			}
			XmlDocument document = new XmlDocument();
			document.PreserveWhitespace = true;
			document.XmlResolver = null;
			document.LoadXml(text);
			XmlElement element = FindTarget(document);
			if (element == null)
			{
				output = "";
				return;
			}
			output = Canonicalize(element);
		}

		public string GetOutput()
		{
			return output;
		}

		private XmlElement FindTarget(XmlDocument document)
		{
			if (target.StartsWith("@", StringComparison.Ordinal))
			{
				int equals = target.IndexOf('=');
				string attribute = target.Substring(1, equals - 1);
				string value = target.Substring(equals + 1).Trim('"', '\'');
				return FindById(document.DocumentElement, attribute, value);
			}
			if (target.StartsWith("/", StringComparison.Ordinal))
			{
				System.Xml.XmlNode node = document;
				foreach (string step in target.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					node = FindChild(node, step);
					if (node == null)
					{
						return null;
					}
				}
				return node as XmlElement ?? document.DocumentElement;
			}
			foreach (System.Xml.XmlNode node in document.GetElementsByTagName("*"))
			{
				if (node.LocalName == target)
				{
					return (XmlElement)node;
				}
			}
			return null;
		}

		private static XmlElement FindById(XmlElement element, string attribute, string value)
		{
			foreach (XmlAttribute candidate in element.Attributes)
			{
				if (candidate.LocalName == attribute && candidate.Value == value)
				{
					return element;
				}
			}
			foreach (System.Xml.XmlNode child in element.ChildNodes)
			{
				XmlElement found = child is XmlElement ? FindById((XmlElement)child, attribute, value) : null;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>A child by local name with an optional [n] or [@name="value"] predicate.</summary>
		private static System.Xml.XmlNode FindChild(System.Xml.XmlNode parent, string step)
		{
			string name = step;
			string predicate = null;
			int open = step.IndexOf('[');
			if (open >= 0 && step.EndsWith("]", StringComparison.Ordinal))
			{
				name = step.Substring(0, open);
				predicate = step.Substring(open + 1, step.Length - open - 2);
			}
			int colon = name.IndexOf(':');
			if (colon >= 0)
			{
				name = name.Substring(colon + 1);
			}
			int wanted = 1;
			string attributeName = null;
			string attributeValue = null;
			if (predicate != null)
			{
				if (predicate.StartsWith("@", StringComparison.Ordinal))
				{
					int equals = predicate.IndexOf('=');
					attributeName = predicate.Substring(1, equals - 1).Trim();
					attributeValue = predicate.Substring(equals + 1).Trim().Trim('"', '\'');
				}
				else
				{
					wanted = int.Parse(predicate, CultureInfo.InvariantCulture);
				}
			}
			int seen = 0;
			foreach (System.Xml.XmlNode child in parent.ChildNodes)
			{
				if (!(child is XmlElement) || (name != "*" && child.LocalName != name))
				{
					continue;
				}
				if (attributeName != null)
				{
					foreach (XmlAttribute attribute in child.Attributes)
					{
						if (attribute.LocalName == attributeName && attribute.Value == attributeValue)
						{
							return child;
						}
					}
					continue;
				}
				if (++seen == wanted)
				{
					return child;
				}
			}
			return null;
		}

		private string Canonicalize(XmlElement element)
		{
			bool exclusive = method.StartsWith("http://www.w3.org/2001/10/xml-exc-c14n", StringComparison.Ordinal);
			bool comments = method.EndsWith("#WithComments", StringComparison.Ordinal);
			XmlDocument subset = new XmlDocument();
			subset.PreserveWhitespace = true;
			subset.LoadXml(element.OuterXml);
			XmlElement root = subset.DocumentElement;
			// The element keeps the namespaces it has from its ancestors: for exclusive C14N those of
			// the prefix list (the ones it uses are declared by OuterXml), for inclusive C14N all.
			for (System.Xml.XmlNode ancestor = element.ParentNode; ancestor is XmlElement; ancestor = ancestor.ParentNode)
			{
				foreach (XmlAttribute attribute in ancestor.Attributes)
				{
					bool declaration = attribute.Name == "xmlns" || attribute.Prefix == "xmlns";
					if (!declaration || root.HasAttribute(attribute.Name))
					{
						continue;
					}
					string prefix = attribute.Prefix == "xmlns" ? attribute.LocalName : "#default";
					if (!exclusive || (" " + prefixList + " ").Contains(" " + prefix + " "))
					{
						root.SetAttribute(attribute.Name, attribute.Value);
					}
				}
			}
			Transform transform;
			if (exclusive)
			{
				transform = new XmlDsigExcC14NTransform(comments, prefixList.Length > 0 ? prefixList : null);
			}
			else
			{
				transform = new XmlDsigC14NTransform(comments);
			}
			transform.LoadInput(subset);
			using (Stream result = (Stream)transform.GetOutput(typeof(Stream)))
			{
				return new StreamReader(result, Encoding.UTF8).ReadToEnd();
			}
		}
	}

	/// <summary>
	/// RSA operations of the XML security code: PKCS#1 v1.5 signatures (SetHashValue takes the
	/// data, SetHashAlgorithm the hash: 0 SHA-1, 1 SHA-224, 2 SHA-256, 3 SHA-384, 4 SHA-512, 7 MD5),
	/// and key transport with PKCS#1 v1.5 or OAEP (digest and MGF1 hash from names or URIs).
	/// </summary>
	internal class AsymmetricSignatureFormatter : ProcessorBase
	{
		private int hashAlgorithm = 2;
		private CertificateHandle certificate;
		private CertificateHandle publicCertificate;
		private byte[] data = ProcessorBase.EmptyBytes;
		private byte[] signature = ProcessorBase.EmptyBytes;
		private byte[] result = ProcessorBase.EmptyBytes;
		private bool useOaep;
		private string oaepHash = "SHA1";
		private string mgfHash = "SHA1";

		public AsymmetricSignatureFormatter(object owner, object syncRoot) : base(syncRoot)
		{
		}

		public void SetHashAlgorithm(int value)
		{
			hashAlgorithm = value;
		}

		/// <summary>The certificate whose private key signs or decrypts.</summary>
		public void SetCertificate(CertificateHandle value)
		{
			certificate = value;
		}

		/// <summary>The certificate whose public key verifies or encrypts.</summary>
		public void SetPublicCertificate(CertificateHandle value)
		{
			publicCertificate = value;
		}

		public void SetHashValue(byte[] value)
		{
			data = value ?? ProcessorBase.EmptyBytes;
		}

		public void SetSignature(byte[] value)
		{
			signature = value ?? ProcessorBase.EmptyBytes;
		}

		public byte[] GetSignature()
		{
			return signature;
		}

		public byte[] GetOutput()
		{
			return result;
		}

		public void SetUseOaep(bool value)
		{
			useOaep = value;
		}

		public void SetOaepHash(string value)
		{
			oaepHash = value;
		}

		public void SetMgfHash(string value)
		{
			mgfHash = value;
		}

		private HashAlgorithmName HashName()
		{
			switch (hashAlgorithm)
			{
				case 0: return HashAlgorithmName.SHA1;
				case 2: return HashAlgorithmName.SHA256;
				case 3: return HashAlgorithmName.SHA384;
				case 4: return HashAlgorithmName.SHA512;
				case 7: return HashAlgorithmName.MD5;
			}
			throw new EngineException(ErrorCodeUnsupported, "Unsupported RSA hash algorithm: " + hashAlgorithm);
		}

		private static RSA PrivateKey(CertificateHandle holder)
		{
			RSA key = holder == null ? null : holder.GetPrivateKey();
			if (key == null)
			{
				throw new EngineException(ErrorCodeUnsupported, "The certificate has no private key.");
			}
			return key;
		}

		private static RSA PublicKey(CertificateHandle holder)
		{
			RSA key = holder == null ? null : holder.GetPublicKey();
			if (key == null)
			{
				throw new EngineException(ErrorCodeUnsupported, "No certificate is specified.");
			}
			return key;
		}

		public void Sign()
		{
			signature = PrivateKey(certificate).SignData(data, HashName(), RSASignaturePadding.Pkcs1);
		}

		public bool Verify()
		{
			return PublicKey(publicCertificate ?? certificate).VerifyData(data, signature, HashName(), RSASignaturePadding.Pkcs1);
		}

		private static IDigest Digest(string name)
		{
			TextBuffer key = new TextBuffer();
			new SignedInfoWriter().GetDigestName(name, key);
			switch (key.GetValue().Replace("MGF1", ""))
			{
				case "SHA1": case "": return new Sha1Digest();
				case "SHA224": return new Sha224Digest();
				case "SHA256": return new Sha256Digest();
				case "SHA384": return new Sha384Digest();
				case "SHA512": return new Sha512Digest();
			}
			throw new EngineException(ErrorCodeUnsupported, "Unsupported OAEP hash: " + name);
		}

		private IAsymmetricBlockCipher Cipher(bool forEncryption, RSA key)
		{
			IAsymmetricBlockCipher cipher = useOaep ? new OaepEncoding(new RsaEngine(), Digest(oaepHash), Digest(mgfHash), null) : new Pkcs1Encoding(new RsaEngine());
			AsymmetricKeyParameter parameter = forEncryption ? DotNetUtilities.GetRsaPublicKey(key.ExportParameters(false)) : DotNetUtilities.GetRsaKeyPair(key.ExportParameters(true)).Private;
			cipher.Init(forEncryption, parameter);
			return cipher;
		}

		/// <summary>Encrypts the data (a content key) for the public certificate.</summary>
		public void Encrypt()
		{
			try
			{
				result = Cipher(true, PublicKey(publicCertificate)).ProcessBlock(data, 0, data.Length);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex, ErrorCodeUnsupported, "Key encryption failed: " + ex.Message);
			}
		}

		/// <summary>Decrypts the data (an encrypted content key) with the certificate's private key.</summary>
		public void Decrypt()
		{
			try
			{
				result = Cipher(false, PrivateKey(certificate)).ProcessBlock(data, 0, data.Length);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex, ErrorCodeUnsupported, "Key decryption failed: " + ex.Message);
			}
		}
	}

	/// <summary>Checks that a signer certificate chains up to one of the given CA certificates.</summary>
	internal class CertChainValidator
	{
		/// <summary>Result of Validate when the chain is not trusted.</summary>
		public const int ErrorUntrustedChain = 1260;

		private ObjectList caCertificates = new ObjectList();

		public void SetCaCertificates(ObjectList certificates)
		{
			caCertificates = certificates ?? new ObjectList();
		}

		/// <summary>0 when the certificate's chain is valid and ends in a given CA (or a trusted root without CAs given).</summary>
		public int Validate(CertificateHandle certificate)
		{
			X509Certificate2 leaf = certificate == null ? null : certificate.GetX509();
			if (leaf == null)
			{
				return ErrorUntrustedChain;
			}
			using (X509Chain chain = new X509Chain())
			{
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				for (int i = 0; i < caCertificates.Size(); i++)
				{
					X509Certificate2 ca = ((CertificateHandle)caCertificates.Get(i)).GetX509();
					if (ca != null)
					{
						chain.ChainPolicy.ExtraStore.Add(ca);
					}
				}
				if (caCertificates.Size() > 0)
				{
					chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
				}
				if (!chain.Build(leaf))
				{
					return ErrorUntrustedChain;
				}
				if (caCertificates.Size() == 0)
				{
					return 0;
				}
				X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
				for (int i = 0; i < caCertificates.Size(); i++)
				{
					X509Certificate2 ca = ((CertificateHandle)caCertificates.Get(i)).GetX509();
					if (ca != null && ca.Thumbprint == root.Thumbprint)
					{
						return 0;
					}
				}
				return ErrorUntrustedChain;
			}
		}
	}
}
