/*
 * Translates between short algorithm names and dotted OID strings using the Mappings table, and
 * exposes common OIDs as constants. Both lookups scan the table from the start, compare with
 * case-sensitive string equality and return the first hit, so table order decides which name an
 * OID maps back to. Input with no match comes back unchanged, as does null or empty input, so
 * callers can pass either a name or an OID through either method.
 */
namespace Ibe200.Database
{

	internal class OidMap
	{
		public const string RsaEncryption = "1.2.840.113549.1.1.1";
		public const string Md2WithRsa = "1.2.840.113549.1.1.2";
		public const string Md4WithRsa = "1.2.840.113549.1.1.3";
		public const string Md5WithRsa = "1.2.840.113549.1.1.4";
		public const string Sha1WithRsa = "1.2.840.113549.1.1.5";
		public const string RsaesOaep = "1.2.840.113549.1.1.6";
		public const string Mgf1 = "1.2.840.113549.1.1.8";
		public const string Md2 = "1.2.840.113549.2.2";
		public const string Md4 = "1.2.840.113549.2.4";
		public const string Md5 = "1.2.840.113549.2.5";
		public const string Rc2Cbc = "1.2.840.113549.3.2";
		public const string Rc4 = "1.2.840.113549.3.4";
		public const string TripleDesCbc = "1.2.840.113549.3.7";
		public const string Rc5Cbc = "1.2.840.113549.3.9";
		public const string Sha1 = "1.3.14.3.2.26";
		public const string DesCbc = "1.3.14.3.2.7";
		public const string NistAes = "2.16.840.1.101.3.4.1";
		public const string AesGcm128 = "2.16.840.1.101.3.4.1.6";
		public const string AesGcm192 = "2.16.840.1.101.3.4.1.26";
		public const string AesGcm256 = "2.16.840.1.101.3.4.1.46";
		public const string AesCbc128 = "2.16.840.1.101.3.4.1.2";
		public const string AesCbc192 = "2.16.840.1.101.3.4.1.22";
		public const string AesCbc256 = "2.16.840.1.101.3.4.1.42";
		public const string Sha256 = "2.16.840.1.101.3.4.2.1";
		public const string Sha384 = "2.16.840.1.101.3.4.2.2";
		public const string Sha512 = "2.16.840.1.101.3.4.2.3";
		public const string Sha224 = "2.16.840.1.101.3.4.2.4";
		public string AlgorithmName = "";
		public string Oid = "";
		public OidMap(string algorithmName, string oid)
		{
			AlgorithmName = algorithmName;
			Oid = oid;
		}

		internal static string ToOid(string name)
		{
			if ((name == null) || (name.Length <= 0))
			{
				return name;
			}
			// For example "SHA-256" and "SHA256" both give "2.16.840.1.101.3.4.2.1", while
			// "sha256" matches nothing and is returned unchanged.
			for (int i = 0; i < Mappings.Length; i++)
			{
				if (name.Equals(Mappings[i].AlgorithmName))
				{
					return Mappings[i].Oid;
				}

			}

			return name;
		}
		internal static string ToAlgorithmName(string oid)
		{
			if ((oid == null) || (oid.Length <= 0))
			{
				return oid;
			}
			// Several names share an OID, so the first entry wins: "1.2.840.113549.3.2" gives
			// "RC2" and "1.3.14.3.2.7" gives "DES", never RC2CBC or DESCBC.
			for (int i = 0; i < Mappings.Length; i++)
			{
				if (oid.Equals(Mappings[i].Oid))
				{
					return Mappings[i].AlgorithmName;
				}

			}

			return oid;
		}
		/// <summary>
		/// Entries are searched in array order, so adding an alias ahead of an existing name for
		/// the same OID changes what ToAlgorithmName returns. Some constants above, such as the
		/// AES-GCM OIDs and RsaEncryption, have no entry here and pass through both lookups
		/// unchanged.
		/// </summary>
		private static OidMap[] Mappings = { new OidMap("RC2", "1.2.840.113549.3.2"), new OidMap("RC2CBC40", "1.2.840.113549.3.2"), new OidMap("RC2CBC64", "1.2.840.113549.3.2"), new OidMap("RC2CBC128", "1.2.840.113549.3.2"), new OidMap("SHA1", "1.3.14.3.2.26"), new OidMap("MD2", "1.2.840.113549.2.2"), new OidMap("MD5", "1.2.840.113549.2.5"), new OidMap("MD2RSA", "1.2.840.113549.1.1.2"), new OidMap("MD4RSA", "1.2.840.113549.1.1.3"), new OidMap("MD5RSA", "1.2.840.113549.1.1.4"), new OidMap("SHA1RSA", "1.2.840.113549.1.1.5"), new OidMap("RC2CBC", "1.2.840.113549.3.2"), new OidMap("RC4", "1.2.840.113549.3.4"), new OidMap("DES", "1.3.14.3.2.7"), new OidMap("3DES", "1.2.840.113549.3.7"), new OidMap("DESCBC", "1.3.14.3.2.7"), new OidMap("3DESCBC", "1.2.840.113549.3.7"), new OidMap("DES_EDE3_CBC", "1.2.840.113549.3.7"), new OidMap("AES", "2.16.840.1.101.3.4.1.2"), new OidMap("AESCBC128", "2.16.840.1.101.3.4.1.2"), new OidMap("AESCBC192", "2.16.840.1.101.3.4.1.22"), new OidMap("AESCBC256", "2.16.840.1.101.3.4.1.42"), new OidMap("SHA256", "2.16.840.1.101.3.4.2.1"), new OidMap("SHA-256", "2.16.840.1.101.3.4.2.1"), new OidMap("SHA384", "2.16.840.1.101.3.4.2.2"), new OidMap("SHA-384", "2.16.840.1.101.3.4.2.2"), new OidMap("SHA512", "2.16.840.1.101.3.4.2.3"), new OidMap("SHA-512", "2.16.840.1.101.3.4.2.3"), new OidMap("SHA224", "2.16.840.1.101.3.4.2.4"), new OidMap("SHA-224", "2.16.840.1.101.3.4.2.4") };
	}
}
