using System;
using System.Collections;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>Failure of a cryptographic primitive (unknown algorithm, bad key, bad padding).</summary>
	internal class CryptoException : Exception
	{
		public CryptoException(string message) : base(message)
		{
		}

		public CryptoException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>Error raised by the ASN.1 structures: a code and a description.</summary>
	internal class EdiException : EngineException
	{
		public EdiException(string description) : base(0, description)
		{
		}

		public EdiException(int code, string description) : base(code, description)
		{
		}
	}

	/// <summary>Error raised while decoding a message (base64, MIME, CMS).</summary>
	internal class DecoderException : EngineException
	{
		public DecoderException(int code, string description) : base(code, description)
		{
		}
	}

	/// <summary>Result codes of KeyIdentifierHelper.ValidateChain.</summary>
	internal static class ChainStatus
	{
		public const uint Valid = 0;
		public const uint Invalid = 1;
	}

	/// <summary>
	/// Elliptic-curve public key taken from a certificate (curve OID and point). The S/MIME layer here
	/// signs and encrypts with RSA only: CipherFactory refuses an EC key.
	/// </summary>
	internal class EcSecretKey
	{
		private string curve = "";
		private byte[] publicKey = new byte[0];

		public void SetCurve(string oid)
		{
			curve = oid ?? "";
		}

		public void SetPublicKey(byte[] point)
		{
			publicKey = point ?? new byte[0];
		}

		public string GetCurve()
		{
			return curve;
		}

		public byte[] GetPublicKey()
		{
			return publicKey;
		}
	}

	/// <summary>Random bytes for keys and initialization vectors.</summary>
	internal class RandomSource
	{
		public void GetBytes(byte[] data)
		{
			// Shares CipherFactory's generator and its lock.
			CipherFactory.FillRandom(data);
		}
	}

	/// <summary>
	/// Signed big integer from a sign and a big-endian magnitude; ToByteArray gives the shortest
	/// big-endian two's complement form (a serial number as certificates write it).
	/// </summary>
	internal partial class BigDecimalText
	{
		private readonly BigInteger value;

		public BigDecimalText(int sign, byte[] magnitude)
		{
			// One byte longer than the magnitude: the high zero byte keeps the value non-negative,
			// so {0x80} reads as 128, not -128.
			byte[] little = new byte[(magnitude == null ? 0 : magnitude.Length) + 1];
			if (magnitude != null)
			{
				for (int i = 0; i < magnitude.Length; i++)
				{
					little[i] = magnitude[magnitude.Length - 1 - i];
				}
			}
			BigInteger v = new BigInteger(little);
			value = sign < 0 ? -v : v;
		}

		public byte[] ToByteArray()
		{
			// Shortest two's complement, reversed to big-endian: 128 gives {0x00, 0x80} and 0
			// gives {0x00}.
			byte[] little = value.ToByteArray();
			Array.Reverse(little);
			return little;
		}

		public override string ToString()
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Message digest by name ("md5", "sha1", "sha-256", "sha256", "sha-384", "sha-512"), fed in
	/// pieces or in one call.
	/// </summary>
	internal class HashProvider
	{
		private readonly string name;
		private HashAlgorithm hash;

		public HashProvider(string name)
		{
			this.name = name;
			hash = CipherFactory.CreateHash(name);
		}

		public void Initialize()
		{
			// Discards any data fed so far.
			hash = CipherFactory.CreateHash(name);
		}

		public void Update(byte[] data)
		{
			Update(data, 0, data.Length);
		}

		public void Update(byte[] data, int offset, int count)
		{
			if (count > 0)
			{
				hash.TransformBlock(data, offset, count, null, 0);
			}
		}

		public byte[] Finish()
		{
			// The empty final block completes the digest over every piece fed so far.
			hash.TransformFinalBlock(new byte[0], 0, 0);
			byte[] result = hash.Hash;
			// A fresh instance lets the provider be fed again after Finish.
			hash = CipherFactory.CreateHash(name);
			return result;
		}

		public byte[] ComputeDigest()
		{
			return Finish();
		}

		public static byte[] ComputeHash(string name, byte[] data)
		{
			return CipherFactory.CreateHash(name).ComputeHash(data);
		}

		public static byte[] Compute(string name, byte[] data)
		{
			return ComputeHash(name, data);
		}

		public static byte[] ComputeSha1(byte[] data)
		{
			return ComputeHash("sha1", data);
		}
	}

	/// <summary>
	/// The primitives the S/MIME layer uses, over System.Security.Cryptography: digests, block
	/// ciphers, RSA key transport (PKCS#1 v1.5 or OAEP with SHA-1) and RSA signatures.
	/// </summary>
	internal static partial class CipherFactory
	{
		private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

		private static string CanonicalHashName(string name)
		{
			// Case, surrounding spaces and hyphens are ignored, so "SHA-256" maps to "SHA256", and
			// "sha" means SHA-1. Unknown names give null.
			string n = (name ?? "").Trim().ToLowerInvariant().Replace("-", "");
			switch (n)
			{
				case "md5": return "MD5";
				case "sha1": case "sha": return "SHA1";
				case "sha256": return "SHA256";
				case "sha384": return "SHA384";
				case "sha512": return "SHA512";
				default: return null;
			}
		}

		public static HashAlgorithm CreateHash(string name)
		{
			switch (CanonicalHashName(name))
			{
				case "MD5": return MD5.Create();
				case "SHA1": return SHA1.Create();
				case "SHA256": return SHA256.Create();
				case "SHA384": return SHA384.Create();
				case "SHA512": return SHA512.Create();
			}
			throw new CryptoException("Unsupported hash algorithm: " + name);
		}

		/// <summary>Digest length in bits.</summary>
		public static int GetDigestSize(string name)
		{
			switch (CanonicalHashName(name))
			{
				case "MD5": return 128;
				case "SHA1": return 160;
				case "SHA256": return 256;
				case "SHA384": return 384;
				case "SHA512": return 512;
			}
			// SHA-224 has a size here only; CreateHash throws for that name.
			if (StringUtil.EqualsIgnoreCase((name ?? "").Replace("-", ""), "sha224"))
			{
				return 224;
			}
			throw new CryptoException("Unsupported hash algorithm: " + name);
		}

		/// <summary>The value of a hash whose final block has been transformed.</summary>
		public static byte[] GetHashValue(HashAlgorithm hash)
		{
			return hash.Hash;
		}

		public static byte[] GetHash(HashAlgorithm hash)
		{
			return hash.Hash;
		}

		public static SymmetricAlgorithm CreateSymmetric(string name)
		{
			switch ((name ?? "").ToLowerInvariant())
			{
				case "3des": return TripleDES.Create();
				case "des": return DES.Create();
				case "rc2": return RC2.Create();
				case "aes": return Aes.Create();
			}
			throw new CryptoException("Unsupported cipher: " + name);
		}

		public static SymmetricAlgorithm Create(string name)
		{
			return CreateSymmetric(name);
		}

		public static void SetPadding(SymmetricAlgorithm cipher, PaddingMode padding)
		{
			// Every cipher configured here runs in CBC mode.
			cipher.Mode = CipherMode.CBC;
			cipher.Padding = padding;
		}

		public static void FillRandom(byte[] data)
		{
			// All callers share one generator, so access is serialized.
			lock (random)
			{
				random.GetBytes(data);
			}
		}

		/// <summary>
		/// Accepts an RSA instance or RSAParameters; an EC key gets its own message.
		/// </summary>
		private static RSA ToRsa(object key)
		{
			if (key is RSA)
			{
				return (RSA)key;
			}
			if (key is RSAParameters)
			{
				RSA rsa = RSA.Create();
				rsa.ImportParameters((RSAParameters)key);
				return rsa;
			}
			if (key is EcSecretKey)
			{
				throw new CryptoException("Elliptic-curve keys are not supported.");
			}
			throw new CryptoException("No usable RSA key.");
		}

		private static void CheckOaep(bool useOaep, byte[] label, string oaepHash, string mgfHash)
		{
			if (!useOaep)
			{
				return;
			}
			// The OAEP formatters below are given no hash and no label, so only SHA-1 with an
			// empty label is accepted. A null hash name counts as SHA-1.
			if ((label != null && label.Length > 0) || CanonicalHashName(oaepHash ?? "sha1") != "SHA1" || CanonicalHashName(mgfHash ?? "sha1") != "SHA1")
			{
				throw new CryptoException("RSAES-OAEP is supported with SHA-1 and no label only.");
			}
		}

		/// <summary>Wraps a content-encryption key for a recipient's public key.</summary>
		public static byte[] EncryptKey(object publicKey, byte[] key, bool useOaep, byte[] label, string oaepHash, string mgfHash)
		{
			CheckOaep(useOaep, label, oaepHash, mgfHash);
			// Only CryptographicException is wrapped; the CryptoException from ToRsa passes
			// through as it is.
			try
			{
				RSA rsa = ToRsa(publicKey);
				RSAPKCS1KeyExchangeFormatter pkcs1 = useOaep ? null : new RSAPKCS1KeyExchangeFormatter(rsa);
				return useOaep ? new RSAOAEPKeyExchangeFormatter(rsa).CreateKeyExchange(key) : pkcs1.CreateKeyExchange(key);
			}
			catch (CryptographicException ex)
			{
				throw new CryptoException(ex.Message, ex);
			}
		}

		/// <summary>Unwraps a content-encryption key with the private key.</summary>
		public static byte[] DecryptKey(object privateKey, byte[] encrypted, bool useOaep, byte[] label, string oaepHash, string mgfHash)
		{
			CheckOaep(useOaep, label, oaepHash, mgfHash);
			try
			{
				RSA rsa = ToRsa(privateKey);
				return useOaep ? new RSAOAEPKeyExchangeDeformatter(rsa).DecryptKeyExchange(encrypted) : new RSAPKCS1KeyExchangeDeformatter(rsa).DecryptKeyExchange(encrypted);
			}
			catch (CryptographicException ex)
			{
				throw new CryptoException(ex.Message, ex);
			}
		}

		/// <summary>DER DigestInfo prefix for a digest name.</summary>
		private static byte[] DigestInfoPrefix(string hashName)
		{
			// Builds SEQUENCE { SEQUENCE { OID, NULL }, OCTET STRING header } without the digest.
			// The outer length already counts the digest, so the caller must append it. For
			// SHA-256 this is 19 bytes, or 51 with the digest.
			string oid = AlgorithmOids.GetDigestOid(hashName);
			Asn1Writer algorithm = new Asn1Writer();
			algorithm.WriteOid(oid);
			// Tag 5 is NULL, 48 is SEQUENCE and 4 is OCTET STRING.
			algorithm.WritePrimitive(new byte[0], 5);
			algorithm.WrapInTag(48);
			byte[] algorithmBytes = algorithm.ToArray();
			int digestLength = GetDigestSize(hashName) / 8;
			byte[] octetHeader = Asn1Writer.EncodeHeader(4, digestLength);
			byte[] outer = Asn1Writer.EncodeHeader(48, algorithmBytes.Length + octetHeader.Length + digestLength);
			byte[] prefix = new byte[outer.Length + algorithmBytes.Length + octetHeader.Length];
			Array.Copy(outer, 0, prefix, 0, outer.Length);
			Array.Copy(algorithmBytes, 0, prefix, outer.Length, algorithmBytes.Length);
			Array.Copy(octetHeader, 0, prefix, outer.Length + algorithmBytes.Length, octetHeader.Length);
			return prefix;
		}

		private static BigInteger FromBigEndian(byte[] data)
		{
			// The extra high zero byte keeps the value non-negative.
			byte[] little = new byte[data.Length + 1];
			for (int i = 0; i < data.Length; i++)
			{
				little[i] = data[data.Length - 1 - i];
			}
			return new BigInteger(little);
		}

		private static byte[] ToBigEndian(BigInteger value, int length)
		{
			// Copies the low length bytes in reverse. A sign byte beyond length is dropped, and
			// shorter values are left-padded with zeros.
			byte[] little = value.ToByteArray();
			byte[] result = new byte[length];
			for (int i = 0; i < length && i < little.Length; i++)
			{
				result[length - 1 - i] = little[i];
			}
			return result;
		}

		/// <summary>
		/// RSA signature over an already computed digest: PKCS#1 v1.5, with the digest wrapped in a
		/// DigestInfo or (wrapDigestInfo false) signed bare.
		/// </summary>
		public static byte[] Sign(object privateKey, byte[] digest, string hashName, bool wrapDigestInfo)
		{
			RSA rsa = ToRsa(privateKey);
			try
			{
				if (wrapDigestInfo)
				{
					RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(rsa);
					// The formatter expects the canonical name, such as "SHA256".
					formatter.SetHashAlgorithm(CanonicalHashName(hashName));
					return formatter.CreateSignature(digest);
				}
				// Bare digest: type-1 padding by hand, then the private-key operation.
				RSAParameters p = rsa.ExportParameters(true);
				int k = p.Modulus.Length;
				byte[] block = new byte[k];
				block[1] = 1;
				// The block is 00 01 FF..FF 00 digest and is as long as the modulus. With k = 256
				// and a 20-byte digest, 0xFF fills bytes 2 to 234, byte 235 stays zero and the
				// digest takes bytes 236 to 255.
				for (int i = 2; i < k - digest.Length - 1; i++)
				{
					block[i] = 0xFF;
				}
				Array.Copy(digest, 0, block, k - digest.Length, digest.Length);
				BigInteger m = FromBigEndian(block);
				// Plain m^d mod n, without the CRT values.
				BigInteger s = BigInteger.ModPow(m, FromBigEndian(p.D), FromBigEndian(p.Modulus));
				return ToBigEndian(s, k);
			}
			catch (CryptographicException ex)
			{
				throw new CryptoException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Checks an RSA PKCS#1 v1.5 signature against a digest, the digest wrapped in a DigestInfo
		/// (wrapDigestInfo) or bare. RSASSA-PSS is not supported and never verifies.
		/// </summary>
		public static bool VerifySignature(object publicKey, byte[] signature, byte[] digest, string hashName, bool usePss, string mgfHashName, int saltLength, bool wrapDigestInfo)
		{
			// PSS and EC keys give false rather than an exception.
			if (usePss || publicKey is EcSecretKey)
			{
				return false;
			}
			RSAParameters p;
			if (publicKey is RSAParameters)
			{
				p = (RSAParameters)publicKey;
			}
			else
			{
				p = ToRsa(publicKey).ExportParameters(false);
			}
			byte[] modulus = p.Modulus;
			// Leading zero bytes of the modulus are skipped so that k is its real length.
			// RSAParameters built from a DER integer can carry a sign byte, giving 257 bytes for a
			// 2048-bit key.
			int start = 0;
			while (start < modulus.Length - 1 && modulus[start] == 0)
			{
				start++;
			}
			int k = modulus.Length - start;
			BigInteger n = FromBigEndian(modulus);
			BigInteger s = FromBigEndian(signature);
			// A signature not below the modulus is not a valid RSA value.
			if (s >= n)
			{
				return false;
			}
			// Left-padding to k restores the leading zero byte that the big integer drops.
			byte[] block = ToBigEndian(BigInteger.ModPow(s, FromBigEndian(p.Exponent), n), k);
			byte[] expected = digest;
			if (wrapDigestInfo)
			{
				byte[] prefix;
				try
				{
					prefix = DigestInfoPrefix(hashName);
				}
				catch (Exception)
				{
					// An unknown digest name fails the check instead of throwing.
					return false;
				}
				expected = new byte[prefix.Length + digest.Length];
				Array.Copy(prefix, 0, expected, 0, prefix.Length);
				Array.Copy(digest, 0, expected, prefix.Length, digest.Length);
			}
			// Needs 00 01, at least eight 0xFF, a 00 separator and the expected bytes: 11 bytes of
			// overhead.
			if (block[0] != 0 || block[1] != 1 || k < expected.Length + 11)
			{
				return false;
			}
			int pos = 2;
			while (pos < k && block[pos] == 0xFF)
			{
				pos++;
			}
			// A pos of at least 10 means eight or more 0xFF bytes from index 2. The padding must
			// end in a zero byte.
			if (pos < 10 || pos >= k || block[pos] != 0)
			{
				return false;
			}
			pos++;
			// Nothing may follow the expected bytes.
			if (k - pos != expected.Length)
			{
				return false;
			}
			for (int i = 0; i < expected.Length; i++)
			{
				if (block[pos + i] != expected[i])
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Names and comparisons for certificates: distinguished names as text, OID names, serial
	/// numbers, private keys of certificate handles and chain checks.
	/// </summary>
	internal static partial class KeyIdentifierHelper
	{
		/// <summary>
		/// Both tables map OID text to names; a missing key reads as null.
		/// </summary>
		private static readonly Hashtable attributeNames = new Hashtable();
		private static readonly Hashtable oidNames = new Hashtable();

		static KeyIdentifierHelper()
		{
			attributeNames["2.5.4.3"] = "CN";
			attributeNames["2.5.4.4"] = "SN";
			attributeNames["2.5.4.5"] = "SERIALNUMBER";
			attributeNames["2.5.4.6"] = "C";
			attributeNames["2.5.4.7"] = "L";
			attributeNames["2.5.4.8"] = "S";
			attributeNames["2.5.4.9"] = "STREET";
			attributeNames["2.5.4.10"] = "O";
			attributeNames["2.5.4.11"] = "OU";
			attributeNames["2.5.4.12"] = "T";
			attributeNames["2.5.4.42"] = "G";
			attributeNames["1.2.840.113549.1.9.1"] = "E";
			attributeNames["0.9.2342.19200300.100.1.25"] = "DC";
			oidNames["1.2.840.113549.1.1.1"] = "rsaEncryption";
			oidNames["1.2.840.113549.1.1.4"] = "md5WithRSAEncryption";
			oidNames["1.2.840.113549.1.1.5"] = "sha1WithRSAEncryption";
			oidNames["1.2.840.113549.1.1.7"] = "RSAES-OAEP";
			oidNames["1.2.840.113549.1.1.10"] = "RSASSA-PSS";
			oidNames["1.2.840.113549.1.1.11"] = "sha256WithRSAEncryption";
			oidNames["1.2.840.113549.1.1.12"] = "sha384WithRSAEncryption";
			oidNames["1.2.840.113549.1.1.13"] = "sha512WithRSAEncryption";
			oidNames["1.2.840.113549.1.1.14"] = "sha224WithRSAEncryption";
			oidNames["1.2.840.10040.4.1"] = "DSA";
			oidNames["1.2.840.10040.4.3"] = "sha1WithDSA";
			oidNames["1.2.840.10045.2.1"] = "ECDSA";
			oidNames["1.2.840.10045.4.1"] = "sha1WithECDSA";
			oidNames["1.2.840.10045.4.3.1"] = "sha224WithECDSA";
			oidNames["1.2.840.10045.4.3.2"] = "sha256WithECDSA";
			oidNames["1.2.840.10045.4.3.3"] = "sha384WithECDSA";
			oidNames["1.2.840.10045.4.3.4"] = "sha512WithECDSA";
			oidNames["1.2.840.113549.2.5"] = "md5";
			oidNames["1.3.14.3.2.26"] = "sha1";
			oidNames["2.16.840.1.101.3.4.2.1"] = "sha256";
			oidNames["2.16.840.1.101.3.4.2.2"] = "sha384";
			oidNames["2.16.840.1.101.3.4.2.3"] = "sha512";
			oidNames["2.16.840.1.101.3.4.2.4"] = "sha224";
			oidNames["1.2.840.113549.3.7"] = "3DES";
			oidNames["1.3.14.3.2.7"] = "DES";
			oidNames["1.2.840.113549.3.2"] = "RC2";
			oidNames["1.2.840.113549.3.4"] = "RC4";
			oidNames["2.16.840.1.101.3.4.1.2"] = "AES128";
			oidNames["2.16.840.1.101.3.4.1.22"] = "AES192";
			oidNames["2.16.840.1.101.3.4.1.42"] = "AES256";
			oidNames["1.2.840.113549.1.9.3"] = "contentType";
			oidNames["1.2.840.113549.1.9.4"] = "messageDigest";
			oidNames["1.2.840.113549.1.9.5"] = "signingTime";
			oidNames["1.2.840.113549.1.9.15"] = "smimeCapabilities";
			oidNames["1.2.840.113549.1.7.1"] = "data";
			oidNames["1.2.840.113549.1.7.2"] = "signedData";
			oidNames["1.2.840.113549.1.7.3"] = "envelopedData";
		}

		/// <summary>Short name of a DN attribute OID ("CN", "O" ...), or null when unknown.</summary>
		public static string GetAttributeShortName(string oid)
		{
			return (string)attributeNames[oid ?? ""];
		}

		/// <summary>Readable name of an OID; the OID itself when unknown.</summary>
		public static string GetOidName(string oid)
		{
			string name = (string)oidNames[oid ?? ""];
			// A null oid gives null.
			return name ?? oid;
		}

		public static string GetSignatureAlgorithmName(string oid)
		{
			return GetOidName(oid);
		}

		public static string FormatName(string subject)
		{
			return subject ?? "";
		}

		/// <summary>
		/// A DN in a form that compares equal whatever the order of its parts, the spacing and the
		/// case of attribute names: "C=US, O=x, CN=y" and "CN=y, O=x, C=US" both give the same text.
		/// </summary>
		public static string NormalizeDistinguishedName(string dn)
		{
			if (string.IsNullOrEmpty(dn))
			{
				return "";
			}
			ArrayList parts = new ArrayList();
			StringBuilder current = new StringBuilder();
			bool quoted = false;
			foreach (char c in dn)
			{
				// Quotes are dropped and only toggle whether separators count, so O="a, b" stays
				// one part.
				if (c == '"')
				{
					quoted = !quoted;
					continue;
				}
				// '+' splits the parts of a multi-valued RDN just as ',' and ';' do.
				if ((c == ',' || c == ';' || c == '+') && !quoted)
				{
					AddPart(parts, current.ToString());
					current.Length = 0;
					continue;
				}
				current.Append(c);
			}
			AddPart(parts, current.ToString());
			// The ordinal sort makes the result independent of input order; duplicate parts are
			// kept.
			parts.Sort(StringComparer.Ordinal);
			return string.Join(", ", (string[])parts.ToArray(typeof(string)));
		}

		private static void AddPart(ArrayList parts, string part)
		{
			part = part.Trim();
			if (part.Length == 0)
			{
				return;
			}
			int eq = part.IndexOf('=');
			if (eq < 0)
			{
				parts.Add(part);
				return;
			}
			// Only the key is upper-cased; values keep their case and inner spacing.
			string key = part.Substring(0, eq).Trim().ToUpperInvariant();
			string value = part.Substring(eq + 1).Trim();
			if (key.StartsWith("OID.", StringComparison.Ordinal))
			{
				key = key.Substring(4);
			}
			string shortName = GetAttributeShortName(key);
			if (shortName != null)
			{
				key = shortName;
			}
			if (key == "EMAILADDRESS" || key == "EMAIL")
			{
				key = "E";
			}
			else if (key == "ST")
			{
				key = "S";
			}
			parts.Add(key + "=" + value);
		}

		public static string NormalizeDn(string dn)
		{
			return NormalizeDistinguishedName(dn);
		}

		/// <summary>A DER-encoded Name as text, in the order of the encoding.</summary>
		public static string DecodeDn(byte[] encodedName)
		{
			if (encodedName == null || encodedName.Length == 0)
			{
				return "";
			}
			DistinguishedName name = new DistinguishedName();
			name.Parse(encodedName);
			return FormatDistinguishedName(name);
		}

		/// <summary>A parsed Name as text: "C=US, O=x, CN=y".</summary>
		public static string FormatDistinguishedName(DistinguishedName name)
		{
			StringBuilder text = new StringBuilder();
			Core.ObjectList rdns = name.Children;
			for (int i = 0; i < rdns.Size(); i++)
			{
				Core.ObjectList attributes = ((RelativeDistinguishedNameList)rdns.Get(i)).Children;
				for (int j = 0; j < attributes.Size(); j++)
				{
					RelativeDistinguishedName rdn = (RelativeDistinguishedName)attributes.Get(j);
					string attributeName = rdn.AttributeType.Id;
					string value;
					// Tag 30 is BMPString (UTF-16BE) and tag 12 is UTF8String; other tags go
					// through DecodeText.
					if (rdn.AttributeValues.Tag == 30)
					{
						value = StringUtil.DecodeString(rdn.AttributeValues.Bytes, "UTF-16BE");
					}
					else if (rdn.AttributeValues.Tag == 12)
					{
						value = StringUtil.DecodeUtf8(rdn.AttributeValues.Bytes);
					}
					else
					{
						value = StringUtil.DecodeText(rdn.AttributeValues.Bytes);
					}
					// Values containing a comma are quoted so that NormalizeDistinguishedName
					// keeps them whole.
					if (value.IndexOf(",", StringComparison.Ordinal) >= 0)
					{
						value = "\"" + value + "\"";
					}
					string shortName = GetAttributeShortName(attributeName);
					if (shortName != null)
					{
						attributeName = shortName;
					}
					// The attributes of one RDN are joined with ", " just like separate RDNs.
					if (text.Length > 0)
					{
						text.Append(", ");
					}
					text.Append(attributeName).Append('=').Append(value);
				}
			}
			return text.ToString();
		}

		private static byte[] TrimSerial(byte[] serial)
		{
			if (serial == null)
			{
				return new byte[0];
			}
			int start = 0;
			// At least one byte remains, so a zero serial trims to {0x00} and {0x00, 0x80} equals
			// {0x80}.
			while (start < serial.Length - 1 && serial[start] == 0)
			{
				start++;
			}
			return StringUtil.SubArray(serial, start, serial.Length - start);
		}

		public static bool SerialEquals(byte[] a, byte[] b)
		{
			return StringUtil.BytesEqual(TrimSerial(a), TrimSerial(b));
		}

		/// <summary>Serial numbers as hex text, compared without case and leading zeros.</summary>
		public static bool SerialNumbersEqual(string a, string b)
		{
			// "00a1" equals "A1", and "0" equals the empty string, since both trim to nothing.
			string x = (a ?? "").TrimStart('0').ToUpperInvariant();
			string y = (b ?? "").TrimStart('0').ToUpperInvariant();
			return x.Equals(y);
		}

		public static RSA GetPrivateKey(CertificateHandle certificate)
		{
			// A null handle is treated like a handle without a key.
			RSA key = certificate == null ? null : certificate.GetPrivateKey();
			if (key == null)
			{
				throw new EngineException(ErrorCodes.ErrorCode202A, "The certificate has no private key.");
			}
			return key;
		}

		public static RSA GetPrivateKeyFromStore(CertificateHandle certificate)
		{
			return GetPrivateKey(certificate);
		}

		/// <summary>True when the certificate is signed by the key of the CA certificate.</summary>
		public static bool IsSignedBy(byte[] certificate, byte[] caCertificate)
		{
			try
			{
				Certificate2 cert = new Certificate2();
				cert.Parse(certificate);
				Certificate2 ca = new Certificate2();
				ca.Parse(caCertificate);
				// A CA key that is not RSA gives false.
				RsaPublicKey2 key = ca.TbsCertificate.SubjectPublicKeyInfo.PublicKey as RsaPublicKey2;
				if (key == null)
				{
					return false;
				}
				// The digest follows the certificate's signature algorithm; any parse or hash
				// failure gives false.
				string hashName = AlgorithmOids.GetDigestName(cert.CertSignatureAlgorithm.Algorithm.Id);
				byte[] tbs = cert.TbsCertificate.GetEncoded();
				byte[] digest = HashProvider.ComputeHash(hashName, tbs);
				// These bytes may carry a DER sign byte, which VerifySignature skips as leading
				// zeros.
				RSAParameters p = new RSAParameters { Modulus = key.Modulus.Bytes, Exponent = key.Exponent.Bytes };
				return CipherFactory.VerifySignature(p, cert.Signature.Bytes, digest, hashName, false, hashName, -1, true);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Builds the chain of the certificate with the given extra certificates (base64 text, as
		/// bytes) and the system store; ChainStatus.Valid when it verifies. Revocation is not checked.
		/// </summary>
		public static uint ValidateChain(CertificateHandle certificate, Core.ObjectList extraCertificates, string url, string proxy, int flags, object context1, object context2, string[] warning, string[] error)
		{
			try
			{
				X509Chain chain = new X509Chain();
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				for (int i = 0; extraCertificates != null && i < extraCertificates.Size(); i++)
				{
					// Each extra certificate is base64 text held as bytes.
					byte[] text = (byte[])extraCertificates.Get(i);
					chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(Convert.FromBase64String(StringUtil.GetString(text))));
				}
				// Build also relies on the system store for trust. A null certificate throws and
				// ends in the catch with Invalid.
				if (chain.Build(certificate.GetX509()))
				{
					return ChainStatus.Valid;
				}
				StringBuilder message = new StringBuilder();
				foreach (X509ChainStatus status in chain.ChainStatus)
				{
					message.Append(status.StatusInformation).Append(' ');
				}
				if (error != null && error.Length > 0)
				{
					// The message goes to error[0] when that array has a slot.
					error[0] = "Certificate chain validation failed: " + message.ToString().Trim();
				}
				return ChainStatus.Invalid;
			}
			catch (Exception ex)
			{
				if (error != null && error.Length > 0)
				{
					error[0] = "Certificate chain validation failed: " + ex.Message;
				}
				return ChainStatus.Invalid;
			}
		}
	}
}
