/*
 * ASN.1 element classes for reading and writing PKCS#12 bags, X.509 names, algorithm identifiers
 * and encrypted private-key structures, plus an OID table with digest, padding and key-size
 * lookups. Each element encodes by writing its children into a fresh Asn1Writer in field order,
 * wrapping that in its own tag and appending the result to the caller's writer, so DecodeContent
 * must read children in the same order. Decoding returns the current offset as soon as a child
 * reports IsDecoded false, leaving the later fields unread. Where a field's element class depends
 * on an OID or a version number, the decoder picks the concrete element before reading it.
 * Unrecognized bag and certificate types raise EdiException code 224, and set encoders raise 222
 * when a child has the wrong type.
 */
namespace Ibe200.Database
{
	using System;

	/// <summary>
	/// One bag in a PKCS#12 safe: a type OID, an explicit [0] value whose element class follows
	/// that OID, and an optional attribute SET.
	/// </summary>
	internal class SafeBag : Asn1Element
	{
		/// <summary>
		/// Set once the attribute-presence peek has run, so a repeated DecodeContent does not peek
		/// again and overwrite the presence already decided for BagAttributes.
		/// </summary>
		private bool bagAttributesDetected;
		internal BagTypeIdentifier BagType = new BagTypeIdentifier();
		/// <summary>
		/// 160 is the context-specific constructed [0] tag that wraps the bag value.
		/// </summary>
		internal ExplicitTaggedValue BagValue = new ExplicitTaggedValue(160);
		internal Pkcs12AttributeSet BagAttributes = new Pkcs12AttributeSet();

		public SafeBag()
		{
			// 48 is the DER SEQUENCE tag; 49, used by the set classes below, is SET.
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			// Children go into a separate writer first so that WrapInTag can prefix the header
			// once the full content length is known.
			Asn1Writer content = new Asn1Writer();
			BagType.Encode(content);
			BagValue.Encode(content);
			// Attributes are written only when marked present, and the decoder sets that mark from
			// the peek in DetectBagAttributes.
			if (BagAttributes.IsPresent())
			{
				BagAttributes.SetTag(49);
				BagAttributes.Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = BagType.ReadFrom(data, offset);
			// Each read returns the next offset; stopping here when the OID is unfinished leaves
			// offset at that child.
			if (!BagType.IsDecoded)
			{
				return offset;
			}
			// The three accepted OIDs are the same strings as IdPkcs12ShroudedKeyBag,
			// IdPkcs12CertBag and IdPkcs12KeyBag in AlgorithmOids. ReadTagged uses the new element
			// as BagValue's InnerValue only if BagValue has none yet.
			if (BagType.Oid.Equals("1.2.840.113549.1.12.10.1.2"))
			{
				offset = BagValue.ReadTagged(data, offset, new ShroudedKeyBag());
				if (!BagValue.IsDecoded)
				{
					return offset;
				}
			}
			else if (BagType.Oid.Equals("1.2.840.113549.1.12.10.1.3"))
			{
				offset = BagValue.ReadTagged(data, offset, new CertBag());
				if (!BagValue.IsDecoded)
				{
					return offset;
				}
			}
			else if (BagType.Oid.Equals("1.2.840.113549.1.12.10.1.1"))
			{
				offset = BagValue.ReadTagged(data, offset, new KeyBag());
				if (!BagValue.IsDecoded)
				{
					return offset;
				}
			}
			else
			{
				// Any other bag type stops decoding with code 224 and puts the OID in the message.
				throw new EdiException(224, "Unrecognized Content-Type object identifier " + BagType.Oid);
			}
			// Attributes are looked for only while bytes remain in the data array after the bag
			// value.
			if (offset < data.Length)
			{
				if (!bagAttributesDetected)
				{
					DetectBagAttributes(data, offset);
				}
				if (BagAttributes.IsPresent())
				{
					offset = BagAttributes.ReadFrom(data, offset);
				}
			}
			offset = ReadEnd(data, offset);
			return offset;
		}

		/// <summary>
		/// Marks the attribute SET present when the next tag is 49 and absent otherwise. For
		/// example, a following byte 0x31 makes DecodeContent parse the attributes, while 0x30
		/// leaves them unread.
		/// </summary>
		private void DetectBagAttributes(byte[] data, int offset)
		{
			if (PeekTag(data, offset) == 49)
			{
				BagAttributes.SetPresent(true);
			}
			else
			{
				BagAttributes.SetPresent(false);
			}
			bagAttributesDetected = true;
		}
	}

	internal class BagTypeIdentifier : Asn1Identifier
	{
		public BagTypeIdentifier()
		{
		}
	}

	internal class Pkcs12Attribute : Attribute
	{
		public Pkcs12Attribute()
		{
		}
	}

	/// <summary>
	/// SET OF attributes attached to a SafeBag; encoding rejects with code 222 any child that is
	/// not a Pkcs12Attribute.
	/// </summary>
	internal class Pkcs12AttributeSet : Asn1ConstructedElement
	{
		public Pkcs12AttributeSet()
		{
			Tag = 49;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is Pkcs12Attribute))
				{
					throw new EdiException(222, "Type validation error in PKCS12AttrSet.");
				}
				((Pkcs12Attribute)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		/// <summary>
		/// Supplies the element type used for each member of this set.
		/// </summary>
		protected internal override Asn1Element CreateChild()
		{
			return new Pkcs12Attribute();
		}
	}

	internal class KeyBag : PrivateKeyInfo2
	{
		public KeyBag()
		{
		}
	}

	internal class ShroudedKeyBag : ContentWrapper
	{
		public ShroudedKeyBag()
		{
		}
	}

	/// <summary>
	/// PBKDF2 parameter SEQUENCE holding a salt octet string followed by an integer iteration
	/// count, read and written in that order.
	/// </summary>
	internal class Pbkdf2Parameters : Asn1Element
	{
		internal Asn1OctetString Salt = new Asn1OctetString();
		internal Asn1Integer IterationCount = new Asn1Integer();

		public Pbkdf2Parameters()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			Salt.Encode(content);
			IterationCount.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Salt.ReadFrom(data, offset);
			if (!Salt.IsDecoded)
			{
				return offset;
			}
			offset = IterationCount.ReadFrom(data, offset);
			if (!IterationCount.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	/// <summary>
	/// Certificate bag: a certificate-type OID followed by an explicit [0] value.
	/// </summary>
	internal class CertBag : Asn1Element
	{
		internal CertBagTypeIdentifier CertBagType = new CertBagTypeIdentifier();
		internal ExplicitTaggedValue CertValue = new ExplicitTaggedValue(160);

		public CertBag()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			CertBagType.Encode(content);
			CertValue.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = CertBagType.ReadFrom(data, offset);
			if (!CertBagType.IsDecoded)
			{
				return offset;
			}
			// Only the X.509 certificate type, the same string as IdX509Certificate, is
			// understood, and its [0] content is read as an X509CertificateValue octet string. Any
			// other certificate type throws code 224.
			if (CertBagType.Oid.Equals("1.2.840.113549.1.9.22.1"))
			{
				offset = CertValue.ReadTagged(data, offset, new X509CertificateValue());
				if (!CertValue.IsDecoded)
				{
					return offset;
				}
			}
			else
			{
				throw new EdiException(224, "Unrecognized Content-Type object identifier " + CertBagType.Oid);
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	internal class CertBagTypeIdentifier : Asn1Identifier
	{
		public CertBagTypeIdentifier()
		{
		}
	}

	internal class X509CertificateValue : Asn1OctetString
	{
		public X509CertificateValue()
		{
		}
	}

	/// <summary>
	/// OID string constants plus lookups between digest OIDs and names, RSA padding names, and
	/// cipher key sizes.
	/// </summary>
	internal class AlgorithmOids
	{
		public const string IdDsa = "1.2.840.10040.4.1";

		public const string IdDsaWithSha1 = "1.2.840.10040.4.3";

		public const string IdDsaSha256 = "2.16.840.1.101.3.4.3.2";

		public const string IdRsaEncryption = "1.2.840.113549.1.1.1";

		public const string IdRsaMd2 = "1.2.840.113549.1.1.2";

		public const string IdRsaMd5 = "1.2.840.113549.1.1.4";

		public const string IdRsaSha1 = "1.2.840.113549.1.1.5";

		public const string IdRsaMgf1 = "1.2.840.113549.1.1.8";

		public const string IdRsaPssParams = "1.2.840.113549.1.1.9";

		public const string IdRsaPss = "1.2.840.113549.1.1.10";

		public const string IdRsaSha256 = "1.2.840.113549.1.1.11";

		public const string IdRsaSha384 = "1.2.840.113549.1.1.12";

		public const string IdRsaSha512 = "1.2.840.113549.1.1.13";

		public const string IdRsaSha224 = "1.2.840.113549.1.1.14";

		public const string IdRsaOaep = "1.2.840.113549.1.1.7";

		public const string IdEcPublicKey = "1.2.840.10045.2.1";

		public const string IdEcdsaWithSha1 = "1.2.840.10045.4.1";

		public const string IdEcdsaWithSha224 = "1.2.840.10045.4.3.1";

		public const string IdEcdsaWithSha256 = "1.2.840.10045.4.3.2";

		public const string IdEcdsaWithSha384 = "1.2.840.10045.4.3.3";

		public const string IdEcdsaWithSha512 = "1.2.840.10045.4.3.4";

		public const string IdX25519 = "1.3.101.110";

		public const string IdX448 = "1.3.101.111";

		public const string IdEd25519 = "1.3.101.112";

		public const string IdEd448 = "1.3.101.113";

		public const string IdPrime256v1 = "1.2.840.10045.3.1.7";

		public const string IdSecp384r1 = "1.3.132.0.34";

		public const string IdSecp521r1 = "1.3.132.0.35";

		public const string IdData = "1.2.840.113549.1.7.1";

		public const string IdEnvelopedData = "1.2.840.113549.1.7.3";

		public const string IdSignedData = "1.2.840.113549.1.7.2";

		public const string IdEncryptedData = "1.2.840.113549.1.7.6";

		public const string IdUnstructuredName = "1.2.840.113549.1.9.2";

		public const string IdContentType = "1.2.840.113549.1.9.3";

		public const string IdMessageDigest = "1.2.840.113549.1.9.4";

		public const string IdSigningTime = "1.2.840.113549.1.9.5";

		public const string IdUnstructuredAddress = "1.2.840.113549.1.9.8";

		public const string IdSmimeCapabilities = "1.2.840.113549.1.9.15";

		public const string IdSmimeEtsSigningCertificate = "1.2.840.113549.1.9.16.1.9";

		public const string IdSmimeAlgCmsKeyWrap = "1.2.840.113549.1.9.16.3.8";

		public const string IdFriendlyName = "1.2.840.113549.1.9.20";

		public const string IdLocalKeyId = "1.2.840.113549.1.9.21";

		public const string IdX509Certificate = "1.2.840.113549.1.9.22.1";

		public const string IdBagKeyBag = "1.2.840.113549.1.12.1.1";

		public const string IdBagShroudedKeyBag = "1.2.840.113549.1.12.1.2";

		public const string IdBagCertBag = "1.2.840.113549.1.12.1.3";

		public const string IdBagCrlBag = "1.2.840.113549.1.12.1.4";

		public const string IdBagSecretBag = "1.2.840.113549.1.12.1.5";

		public const string IdBagSafeContentsBag = "1.2.840.113549.1.12.1.6";

		public const string IdPkcs12KeyBag = "1.2.840.113549.1.12.10.1.1";

		public const string IdPkcs12ShroudedKeyBag = "1.2.840.113549.1.12.10.1.2";

		public const string IdPkcs12CertBag = "1.2.840.113549.1.12.10.1.3";

		public const string IdMd5 = "1.2.840.113549.2.5";

		public const string IdRc2Cbc = "1.2.840.113549.3.2";

		public const string IdRc4 = "1.2.840.113549.3.4";

		public const string IdDesEde3Cbc = "1.2.840.113549.3.7";

		public const string IdMicrosoftLocalKeySet = "1.3.6.1.4.1.311.17.1";

		public const string IdMicrosoftSmartcardLogon = "1.3.6.1.4.1.311.20.2.3";

		public const string IdMicrosoftNtPrincipalName = "1.3.6.1.4.1.311.25.1";

		public const string IdPkixOcspClientInfo = "1.3.6.1.5.5.7.12.3";

		public const string IdDesCbc = "1.3.14.3.2.7";

		public const string IdSha1 = "1.3.14.3.2.26";

		public const string IdOiwSha1WithRsa = "1.3.14.3.2.29";

		public const string IdSha256 = "2.16.840.1.101.3.4.2.1";

		public const string IdSha384 = "2.16.840.1.101.3.4.2.2";

		public const string IdSha512 = "2.16.840.1.101.3.4.2.3";

		public const string IdSha224 = "2.16.840.1.101.3.4.2.4";

		public const string IdAes = "2.16.840.1.101.3.4.1";

		public const string IdAes128Cbc = "2.16.840.1.101.3.4.1.2";

		public const string IdAes192Cbc = "2.16.840.1.101.3.4.1.22";

		public const string IdAes256Cbc = "2.16.840.1.101.3.4.1.42";

		public const string IdAes128Gcm = "2.16.840.1.101.3.4.1.6";

		public const string IdAes192Gcm = "2.16.840.1.101.3.4.1.26";

		public const string IdAes256Gcm = "2.16.840.1.101.3.4.1.46";

		public const string IdAes128Ccm = "2.16.840.1.101.3.4.1.7";

		public const string IdAes192Ccm = "2.16.840.1.101.3.4.1.27";

		public const string IdAes256Ccm = "2.16.840.1.101.3.4.1.47";

		public const string IdSmimeAlgCmsAesWrap = "1.2.840.113549.1.9.16.3.18";

		public const string IdCommonName = "2.5.4.3";

		public const string IdSurname = "2.5.4.4";

		public const string IdSerialNumber = "2.5.4.5";

		public const string IdCountryName = "2.5.4.6";

		public const string IdLocalityName = "2.5.4.7";

		public const string IdStateOrProvinceName = "2.5.4.8";

		public const string IdStreetAddress = "2.5.4.9";

		public const string IdOrganizationName = "2.5.4.10";

		public const string IdOrganizationalUnitName = "2.5.4.11";

		public const string IdTitle = "2.5.4.12";

		public const string IdPostalCode = "2.5.4.17";

		public const string IdTelephoneNumber = "2.5.4.20";

		public const string IdGivenName = "2.5.4.42";

		public const string IdInitials = "2.5.4.43";

		public const string IdOrganizationIdentifier = "2.5.4.97";

		public const string IdUid = "0.9.2342.19200300.100.1.1";

		public const string IdMail = "0.9.2342.19200300.100.1.3";

		public const string IdEmailAddress = "1.2.840.113549.1.9.1";

		public const string IdDomainComponent = "0.9.2342.19200300.100.1.2.25";

		public const string IdSubjectKeyIdentifier = "2.5.29.14";

		public const string IdKeyUsage = "2.5.29.15";

		public const string IdSubjectAltName = "2.5.29.17";

		public const string IdBasicConstraints = "2.5.29.19";

		public const string IdCrlDistributionPoints = "2.5.29.31";

		public const string IdCertificatePolicies = "2.5.29.32";

		public const string IdAuthorityKeyIdentifier = "2.5.29.35";

		public const string IdExtendedKeyUsage = "2.5.29.37";

		public const string IdExtensionRequest = "1.2.840.113549.1.9.14";

		public const string RsaesOaepName = "RSAES-OAEP";

		public const string RsaesPkcs1v15Name = "RSAES-PKCS1-v1_5";

		public const string RsassaPssName = "RSASSA-PSS";

		public const string RsassaPkcs1v15Name = "RSASSA-PKCS1-v1_5";

		/// <summary>
		/// Wraps GetDigestName and returns an empty string for any exception. That covers both the
		/// EdiException for an unknown OID and the NullReferenceException that a null oid raises at
		/// oid.Equals.
		/// </summary>
		public static string TryGetDigestName(string oid)
		{
			try
			{
				return GetDigestName(oid);
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Accepts both plain digest OIDs and the matching RSA signature OIDs, so IdRsaSha256 and
		/// IdSha256 both give "sha256", and IdDsaSha256 maps there too. ECDSA and other OIDs are
		/// not matched and throw.
		/// </summary>
		public static string GetDigestName(string oid)
		{
			if (oid.Equals(IdMd5))
			{
				return "md5";
			}
			if (oid.Equals(IdSha1) || oid.Equals(IdRsaSha1))
			{
				return "sha1";
			}
			if (oid.Equals(IdSha256) || oid.Equals(IdRsaSha256) || oid.Equals(IdDsaSha256))
			{
				return "sha256";
			}
			if (oid.Equals(IdSha384) || oid.Equals(IdRsaSha384))
			{
				return "sha384";
			}
			if (oid.Equals(IdSha512) || oid.Equals(IdRsaSha512))
			{
				return "sha512";
			}
			if (oid.Equals(IdSha224) || oid.Equals(IdRsaSha224))
			{
				return "sha224";
			}
			throw new EdiException("Unknown hash oid:" + oid);
		}

		/// <summary>
		/// Inverse lookup that compares with StringUtil.EqualsIgnoreCase, with and without a
		/// hyphen, so "SHA-256" and "sha256" both return IdSha256. It returns only plain digest
		/// OIDs, never a signature OID, and throws for any other name.
		/// </summary>
		public static string GetDigestOid(string name)
		{
			if (StringUtil.EqualsIgnoreCase(name, "md5"))
			{
				return IdMd5;
			}
			if (StringUtil.EqualsIgnoreCase(name, "sha1") || StringUtil.EqualsIgnoreCase(name, "sha-1"))
			{
				return IdSha1;
			}
			if (StringUtil.EqualsIgnoreCase(name, "sha256") || StringUtil.EqualsIgnoreCase(name, "sha-256"))
			{
				return IdSha256;
			}
			if (StringUtil.EqualsIgnoreCase(name, "sha384") || StringUtil.EqualsIgnoreCase(name, "sha-384"))
			{
				return IdSha384;
			}
			if (StringUtil.EqualsIgnoreCase(name, "sha512") || StringUtil.EqualsIgnoreCase(name, "sha-512"))
			{
				return IdSha512;
			}
			if (StringUtil.EqualsIgnoreCase(name, "sha224") || StringUtil.EqualsIgnoreCase(name, "sha-224"))
			{
				return IdSha224;
			}
			throw new EdiException("Unknown hash oid:" + name);
		}

		/// <summary>
		/// Only the OAEP OID gives the OAEP name; every other value, including unrelated OIDs,
		/// falls back to the PKCS#1 v1.5 encryption name.
		/// </summary>
		public static string GetRsaesPaddingName(string oid)
		{
			if (oid.Equals(IdRsaOaep))
			{
				return RsaesOaepName;
			}
			return RsaesPkcs1v15Name;
		}

		/// <summary>
		/// Only the PSS OID gives the PSS name; any other OID yields the PKCS#1 v1.5 signature
		/// name.
		/// </summary>
		public static string GetRsassaPaddingName(string oid)
		{
			if (oid.Equals(IdRsaPss))
			{
				return RsassaPssName;
			}
			return RsassaPkcs1v15Name;
		}

		/// <summary>
		/// Returns a key size in bits for the RC2, RC4, DES, triple-DES and AES-CBC OIDs listed
		/// here; for example, IdAes192Cbc gives 192. It returns -1 for anything else, including
		/// IdAes and the AES GCM and CCM OIDs, so callers must test for -1.
		/// </summary>
		public static int GetCipherKeySize(string oid)
		{
			if (oid.Equals(IdRc2Cbc))
			{
				return 128;
			}
			if (oid.Equals(IdDesEde3Cbc))
			{
				return 192;
			}
			if (oid.Equals(IdDesCbc))
			{
				return 64;
			}
			if (oid.Equals(IdRc4))
			{
				return 128;
			}
			if (oid.Equals(IdAes128Cbc))
			{
				return 128;
			}
			if (oid.Equals(IdAes192Cbc))
			{
				return 192;
			}
			if (oid.Equals(IdAes256Cbc))
			{
				return 256;
			}
			return -1;
		}
	}

	internal class AttributeTypeIdentifier : Asn1Identifier
	{
		public AttributeTypeIdentifier()
		{
		}
	}

	/// <summary>
	/// SEQUENCE of one attribute-type OID and one value whose tag is left open. DistinguishedName
	/// nests these inside SETs.
	/// </summary>
	internal class RelativeDistinguishedName : Asn1Element
	{
		internal AttributeTypeIdentifier AttributeType = new AttributeTypeIdentifier();
		internal Asn1Element AttributeValues = new Asn1Element();

		public RelativeDistinguishedName()
		{
			Tag = 48;
			// With the tag not fixed, AttributeValues takes whatever tag appears in the data
			// instead of requiring one.
			AttributeValues.SetTagFixed(false);
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			AttributeType.Encode(content);
			AttributeValues.Encode(content);
			content.WrapInSequence();
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = AttributeType.ReadFrom(data, offset);
			if (!AttributeType.IsDecoded)
			{
				return offset;
			}
			offset = AttributeValues.ReadFrom(data, offset);
			if (!AttributeValues.IsDecoded)
			{
				return offset;
			}
			// FinalizeDecode runs on the value once it is fully read, before the closing ReadEnd.
			AttributeValues.FinalizeDecode();
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	/// <summary>
	/// SET of untyped elements holding the values of one Attribute.
	/// </summary>
	internal class AttributeValueSet : Asn1ConstructedElement
	{
		public AttributeValueSet()
		{
			Tag = 49;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is Asn1Element))
				{
					throw new EdiException(222, "Type validation error in SetOfAttributeValues.");
				}
				((Asn1Element)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override Asn1Element CreateChild()
		{
			return new Asn1Element();
		}
	}

	/// <summary>
	/// SEQUENCE of an OID and a SET of values; it is the base of Pkcs12Attribute and the member
	/// type of AttributeSet.
	/// </summary>
	internal class Attribute : Asn1Element
	{
		internal AttributeTypeIdentifier AttributeOid = new AttributeTypeIdentifier();
		internal AttributeValueSet AttributeValueList = new AttributeValueSet();

		public Attribute()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			AttributeOid.Encode(content);
			AttributeValueList.Encode(content);
			content.WrapInSequence();
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = AttributeOid.ReadFrom(data, offset);
			if (!AttributeOid.IsDecoded)
			{
				return offset;
			}
			offset = AttributeValueList.ReadFrom(data, offset);
			if (!AttributeValueList.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	internal class AttributeSet : Asn1ConstructedElement
	{
		public AttributeSet()
		{
			Tag = 49;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is Attribute))
				{
					throw new EdiException(222, "Type validation error in SetOfAttributeValues.");
				}
				((Attribute)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		/// <summary>
		/// Keeps a copy of the raw SET content, ContentLength bytes from offset, in Encoded before
		/// the base parses the members.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset)
		{
			Encoded = StringUtil.SubArray(data, offset, ContentLength);
			return base.DecodeContent(data, offset);
		}

		protected internal override Asn1Element CreateChild()
		{
			return new Attribute();
		}
	}

	/// <summary>
	/// SET whose members are RelativeDistinguishedName entries. DistinguishedName below is a
	/// SEQUENCE of these sets, giving the nesting SEQUENCE of SET of SEQUENCE {OID, value}.
	/// </summary>
	internal class RelativeDistinguishedNameList : Asn1ConstructedElement
	{
		public RelativeDistinguishedNameList()
		{
			Tag = 49;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is RelativeDistinguishedName))
				{
					throw new EdiException(222, "Type validation error in RDNSequence.");
				}
				((RelativeDistinguishedName)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override Asn1Element CreateChild()
		{
			return new RelativeDistinguishedName();
		}
	}

	/// <summary>
	/// Tag 48: the outer SEQUENCE of a name, whose members are the SETs above.
	/// </summary>
	internal class DistinguishedName : Asn1ConstructedElement
	{
		public DistinguishedName()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is RelativeDistinguishedNameList))
				{
					throw new EdiException(222, "Type validation error in RDNSequence.");
				}
				((RelativeDistinguishedNameList)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override Asn1Element CreateChild()
		{
			return new RelativeDistinguishedNameList();
		}
	}

	/// <summary>
	/// SEQUENCE OF AlgorithmIdentifier; encoding throws 222 for any child of another type.
	/// </summary>
	internal class AlgorithmIdentifierList : Asn1ConstructedElement
	{
		public AlgorithmIdentifierList()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is AlgorithmIdentifier))
				{
					throw new EdiException(222, "Type validation error in RDNSequence.");
				}
				((AlgorithmIdentifier)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override Asn1Element CreateChild()
		{
			return new AlgorithmIdentifier();
		}
	}

	/// <summary>
	/// Keeps the exact bytes a name was read from, so Encode writes them back verbatim instead of
	/// re-encoding ParsedName. ParsedName is encoded only when RawBytes is null, for example for a
	/// name built in code.
	/// </summary>
	internal class RawDistinguishedName : Asn1Element
	{
		internal byte[] RawBytes;

		public override void Encode(Asn1Writer writer)
		{
			if (RawBytes != null)
			{
				writer.WriteRaw(RawBytes);
				return;
			}
			ParsedName.Encode(writer);
		}

		public override int ReadFrom(byte[] data, int offset)
		{
			if (IsDecoded)
			{
				return offset;
			}
			// The start is remembered so the slice ParsedName consumed can be copied after it
			// returns.
			int start = offset;
			offset = ParsedName.ReadFrom(data, offset);
			if (RawBytes == null)
			{
				RawBytes = StringUtil.SubArray(data, start, offset - start);
			}
			else
			{
				byte[] combined = new byte[RawBytes.Length + (offset - start)];
				Core.ArrayCopyHelper.Copy(RawBytes, 0, combined, 0, RawBytes.Length);
				Core.ArrayCopyHelper.Copy(data, start, combined, RawBytes.Length, offset - start);
				RawBytes = combined;
			}
			// Completion follows ParsedName, so RawBytes may hold a partial name while IsDecoded
			// is false.
			IsDecoded = ParsedName.IsDecoded;
			return offset;
		}

		internal DistinguishedName ParsedName = new DistinguishedName();
	}

	/// <summary>
	/// Octet content that remembers its raw content bytes and re-emits them under its own tag.
	/// </summary>
	internal class RawContentOctets : Asn1OctetContent
	{
		internal byte[] RawContent;

		public override void Encode(Asn1Writer writer)
		{
			if (RawContent != null)
			{
				writer.WriteTagged(RawContent, Tag);
				return;
			}
			base.Encode(writer);
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// With ContentLength 0, RawContent stays null and Encode falls back to the base
			// encoding.
			if (ContentLength > 0)
			{
				RawContent = StringUtil.SubArray(data, offset, ContentLength);
			}
			return base.DecodeContent(data, offset);
		}
	}

	/// <summary>
	/// SEQUENCE of a raw-preserving name and raw-preserving octet content; PrivateKeyInfo uses it
	/// for version 0.
	/// </summary>
	internal class RawEncodedValue : Asn1Element
	{
		internal RawDistinguishedName RawName = new RawDistinguishedName();
		internal RawContentOctets RawValue = new RawContentOctets();

		public RawEncodedValue()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			RawName.Encode(content);
			RawValue.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = RawName.ReadFrom(data, offset);
			if (!RawName.IsDecoded)
			{
				return offset;
			}
			offset = RawValue.ReadFrom(data, offset);
			if (!RawValue.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	internal class Rc2CbcParameters : Asn1Element
	{
		public const int UnsupportedKeySizeCode = 223;

		internal Asn1Integer EffectiveKeyVersion = new Asn1Integer();
		internal Asn1OctetString InitializationVector = new Asn1OctetString();

		public Rc2CbcParameters()
		{
			Tag = 48;
		}

		/// <summary>
		/// Maps effective key bits to the encoded version number: 40 gives 160, 64 gives 120, and
		/// 128 gives 58. Any other size throws code 223.
		/// </summary>
		public void SetKeySize(int keySize)
		{
			switch (keySize)
			{
			case 40:
				EffectiveKeyVersion.Value = 160;
				return;
			case 64:
				EffectiveKeyVersion.Value = 120;
				return;
			case 128:
				EffectiveKeyVersion.Value = 58;
				return;
			default:
				throw new EdiException(UnsupportedKeySizeCode, "Unsupported key size for RC2.");
			}
		}

		/// <summary>
		/// Reverse of SetKeySize: 120 gives 64, 58 gives 128, and 160 gives 40. Any other stored
		/// value throws 223.
		/// </summary>
		public int GetKeySize()
		{
			int version = EffectiveKeyVersion.Value;
			switch (version)
			{
			case 120:
				return 64;
			case 58:
				return 128;
			}
			if (version == 160)
			{
				return 40;
			}
			throw new EdiException(UnsupportedKeySizeCode, "Unsupported key size for RC2.");
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			EffectiveKeyVersion.Encode(content);
			InitializationVector.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			// The version integer comes before the IV in both decode and Encode.
			offset = EffectiveKeyVersion.ReadFrom(data, offset);
			if (!EffectiveKeyVersion.IsDecoded)
			{
				return offset;
			}
			offset = InitializationVector.ReadFrom(data, offset);
			if (!InitializationVector.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	/// <summary>
	/// OAEP parameter SEQUENCE with three optional, explicitly tagged fields: [0] hash, [1] mask
	/// generation and [2] source algorithm.
	/// </summary>
	internal class RsaOaepParameters : Asn1Identifier
	{
		internal AlgorithmIdentifier HashAlgorithm = new AlgorithmIdentifier();
		internal PssParameters MaskGenAlgorithm = new PssParameters();
		internal AlgorithmIdentifier PSourceAlgorithm = new AlgorithmIdentifier();

		public RsaOaepParameters()
		{
			Tag = 48;
			// SHA-1 is the default hash. Encode compares against this same literal to decide
			// whether [0] is written.
			HashAlgorithm.Algorithm.Oid = "1.3.14.3.2.26";
		}

		protected internal override void ResetState()
		{
		}

		/// <summary>
		/// Each field is read only if the next tag is 160, 161 or 162, checked in that order. A
		/// wrapper element consumes the whole tagged field, and the bytes it captured in Encoded
		/// are then decoded into a fresh object. A missing field keeps the constructor default, and
		/// IsDecoded is set true without a ReadEnd call.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset)
		{
			if (PeekTag(data, offset) == 160)
			{
				Asn1Element hashWrapper = new Asn1Element();
				hashWrapper.SetTag(160);
				offset = hashWrapper.ReadFrom(data, offset);
				HashAlgorithm = new AlgorithmIdentifier();
				HashAlgorithm.DecodeBytes(hashWrapper.Encoded);
			}
			if (PeekTag(data, offset) == 161)
			{
				Asn1Element maskWrapper = new Asn1Element();
				maskWrapper.SetTag(161);
				offset = maskWrapper.ReadFrom(data, offset);
				MaskGenAlgorithm = new PssParameters();
				MaskGenAlgorithm.DecodeBytes(maskWrapper.Encoded);
			}
			if (PeekTag(data, offset) == 162)
			{
				Asn1Element sourceWrapper = new Asn1Element();
				sourceWrapper.SetTag(162);
				offset = sourceWrapper.ReadFrom(data, offset);
				PSourceAlgorithm = new AlgorithmIdentifier();
				PSourceAlgorithm.DecodeBytes(sourceWrapper.Encoded);
			}
			IsDecoded = true;
			return offset;
		}

		public override void Encode(Asn1Writer writer)
		{
			// The [0] and [1] fields are written only when their hash OID is not SHA-1, which
			// matches the defaults the decoder keeps when they are absent. The [2] source
			// algorithm is always written.
			Asn1Writer content = new Asn1Writer();
			Asn1Writer hashWriter;
			if (!HashAlgorithm.Algorithm.Oid.Equals("1.3.14.3.2.26"))
			{
				hashWriter = new Asn1Writer();
				HashAlgorithm.Encode(hashWriter);
				hashWriter.WrapInTag(160);
				content.Write(hashWriter.ToArray());
			}
			Asn1Writer maskWriter;
			if (!MaskGenAlgorithm.HashAlgorithm.Algorithm.Oid.Equals("1.3.14.3.2.26"))
			{
				maskWriter = new Asn1Writer();
				MaskGenAlgorithm.Encode(maskWriter);
				maskWriter.WrapInTag(161);
				content.Write(maskWriter.ToArray());
			}
			Asn1Writer sourceWriter = new Asn1Writer();
			PSourceAlgorithm.Encode(sourceWriter);
			sourceWriter.WrapInTag(162);
			content.Write(sourceWriter.ToArray());
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}
	}

	/// <summary>
	/// SEQUENCE of an algorithm OID and optional parameters, whose element class is chosen from
	/// that OID while decoding.
	/// </summary>
	internal class AlgorithmIdentifier : Asn1Element
	{
		/// <summary>
		/// Guards CheckParametersPresence so that it runs once per instance.
		/// </summary>
		private bool parametersChecked;
		internal Asn1Identifier Algorithm = new Asn1Identifier();
		public Asn1Element Parameters = new Asn1Element();

		public AlgorithmIdentifier()
		{
			Tag = 48;
			// Parameters start as a present element with an open tag; decoding may clear its
			// presence or swap in a typed element.
			Parameters.SetTagFixed(false);
			Parameters.SetPresent(true);
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			Algorithm.Encode(content);
			if (Parameters.IsPresent())
			{
				Parameters.Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Algorithm.ReadFrom(data, offset);
			// Returns early when the OID is unfinished, or when an indefinite-length encoding
			// leaves fewer than two bytes to peek for the end-of-contents marker.
			if (!Algorithm.IsDecoded || IsIndefinite && offset + 1 >= data.Length)
			{
				return offset;
			}
			if (!parametersChecked)
			{
				// The consumed count is the OID's full size. For example, a 9-byte OID with a
				// 2-byte header gives 11: a ContentLength of 11 means there are no parameters,
				// while 13 means a 2-byte element follows.
				CheckParametersPresence(Algorithm.HeaderLength + Algorithm.ContentLength, data, offset);
			}
			if (Parameters.IsPresent())
			{
				// These literals equal IdRsaPss, IdEcPublicKey, IdRsaOaep, IdRsaPssParams and
				// IdRc2Cbc. Any other OID keeps the generic element with an open tag, so its
				// parameters are read untyped.
				if (Algorithm.Oid.Equals("1.2.840.113549.1.1.10"))
				{
					Parameters = new OriginatorInfo();
				}
				else if (Algorithm.Oid.Equals("1.2.840.10045.2.1"))
				{
					Parameters = new Asn1Identifier();
				}
				else if (Algorithm.Oid.Equals("1.2.840.113549.1.1.7"))
				{
					Parameters = new RsaOaepParameters();
				}
				else if (Algorithm.Oid.Equals("1.2.840.113549.1.1.9"))
				{
					Parameters = new Asn1OctetString();
				}
				else if (Algorithm.Oid.Equals("1.2.840.113549.3.2"))
				{
					Parameters = new Rc2CbcParameters();
				}
				offset = Parameters.ReadFrom(data, offset);
				if (!Parameters.IsDecoded)
				{
					return offset;
				}
				// FinalizeDecode runs on the parameters once they are fully read, before the
				// SEQUENCE is closed.
				Parameters.FinalizeDecode();
			}
			offset = ReadEnd(data, offset);
			return offset;
		}

		/// <summary>
		/// Decides presence from what remains. In indefinite form, two zero tags (end-of-contents)
		/// mean the parameters are absent; in definite form, they are absent when the OID already
		/// fills ContentLength.
		/// </summary>
		protected internal void CheckParametersPresence(int consumed, byte[] data, int offset)
		{
			if (IsIndefinite)
			{
				if (PeekTag(data, offset) == 0 && PeekTag(data, offset + 1) == 0)
				{
					Parameters.SetPresent(false);
				}
			}
			else if (consumed >= ContentLength)
			{
				Parameters.SetPresent(false);
			}
			parametersChecked = true;
		}
	}

	internal class PrivateKeyAlgorithmIdentifier : AlgorithmIdentifier
	{
		public PrivateKeyAlgorithmIdentifier()
		{
		}
	}

	internal class PbeKeyDerivationAlgorithm : AlgorithmIdentifier
	{
		public PbeKeyDerivationAlgorithm()
		{
		}
	}

	internal class PrivateKeyOctets : Asn1OctetString
	{
		public PrivateKeyOctets()
		{
		}
	}

	internal class VersionNumber : Asn1Integer
	{
		public VersionNumber()
		{
		}
	}

	internal class ContextOctets : Asn1OctetString
	{
		public ContextOctets()
		{
			// Tag 128 is context-specific primitive [0].
			Tag = 128;
		}
	}

	/// <summary>
	/// SEQUENCE of a version, an optional field that depends on the version, an algorithm
	/// identifier and the key octets.
	/// </summary>
	internal class PrivateKeyInfo : Asn1Element
	{
		internal VersionNumber Version = new VersionNumber();
		internal RawEncodedValue RawPrivateKeyValue = new RawEncodedValue();
		internal ContextOctets ContextPrivateKeyValue = new ContextOctets();
		internal PrivateKeyAlgorithmIdentifier PrivateKeyAlgorithm = new PrivateKeyAlgorithmIdentifier();
		internal PrivateKeyOctets PrivateKeyData = new PrivateKeyOctets();

		public PrivateKeyInfo()
		{
			Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			Version.Encode(content);
			// Version 0 writes the RawEncodedValue, version 2 writes the [0] ContextOctets, and
			// any other version writes neither. DecodeContent branches the same way, so the two
			// stay in step.
			if (Version.Value == 0)
			{
				RawPrivateKeyValue.Encode(content);
			}
			else if (Version.Value == 2)
			{
				ContextPrivateKeyValue.Encode(content);
			}
			PrivateKeyAlgorithm.Encode(content);
			PrivateKeyData.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Version.ReadFrom(data, offset);
			if (!Version.IsDecoded)
			{
				return offset;
			}
			if (Version.Value == 0)
			{
				offset = RawPrivateKeyValue.ReadFrom(data, offset);
				if (!RawPrivateKeyValue.IsDecoded)
				{
					return offset;
				}
			}
			else if (Version.Value == 2)
			{
				offset = ContextPrivateKeyValue.ReadFrom(data, offset);
				if (!ContextPrivateKeyValue.IsDecoded)
				{
					return offset;
				}
			}
			offset = PrivateKeyAlgorithm.ReadFrom(data, offset);
			if (!PrivateKeyAlgorithm.IsDecoded)
			{
				return offset;
			}
			offset = PrivateKeyData.ReadFrom(data, offset);
			if (!PrivateKeyData.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	internal class PbeAlgorithmOid : Asn1Identifier
	{
		public PbeAlgorithmOid()
		{
		}
	}

	/// <summary>
	/// SET (tag 49) of PrivateKeyInfo entries; each child's type is checked on encode.
	/// </summary>
	internal class PrivateKeyInfoSequence : Asn1ConstructedElement
	{
		public PrivateKeyInfoSequence()
		{
			Tag = 49;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			for (int i = 0; i < Children.Size(); i++)
			{
				if (!(Children.Get(i) is PrivateKeyInfo))
				{
					throw new EdiException(222, "Type validation error in RDNSequence.");
				}
				((PrivateKeyInfo)Children.Get(i)).Encode(content);
			}
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override Asn1Element CreateChild()
		{
			return new PrivateKeyInfo();
		}
	}

	/// <summary>
	/// SEQUENCE of a PBE algorithm OID, a key-derivation AlgorithmIdentifier and a constructed
	/// octet string, in that order.
	/// </summary>
	internal class PbeParameters2 : Asn1Element
	{
		internal ConstructedOctetString Parameters;
		internal PbeAlgorithmOid PbeAlgorithm = new PbeAlgorithmOid();
		internal PbeKeyDerivationAlgorithm KeyDerivation = new PbeKeyDerivationAlgorithm();

		public PbeParameters2()
		{
			Tag = 48;
			Parameters = new ConstructedOctetString();
			// Without a sink, the octet string is tagged [0] primitive (128).
			Parameters.SetTag(128);
		}

		public PbeParameters2(IBlockSink sink)
		{
			Tag = 48;
			Parameters = new ConstructedOctetString(sink);
			// With a sink, it is tagged [0] constructed (160) and the sink is handed to
			// ConstructedOctetString.
			Parameters.SetTag(160);
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			PbeAlgorithm.Encode(content);
			KeyDerivation.Encode(content);
			Parameters.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = PbeAlgorithm.ReadFrom(data, offset);
			if (!PbeAlgorithm.IsDecoded)
			{
				return offset;
			}
			offset = KeyDerivation.ReadFrom(data, offset);
			if (!KeyDerivation.IsDecoded)
			{
				return offset;
			}
			offset = Parameters.ReadFrom(data, offset);
			if (!Parameters.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	/// <summary>
	/// SEQUENCE of a version, a SET of PrivateKeyInfo and then PbeParameters2. The constructor used
	/// decides which PbeParameters2 form is built.
	/// </summary>
	internal class EncryptedKeyBundle : Asn1Element
	{
		internal PbeParameters2 PbeParameterSet;
		internal VersionNumber BundleVersion = new VersionNumber();
		internal PrivateKeyInfoSequence PrivateKeys = new PrivateKeyInfoSequence();

		public EncryptedKeyBundle()
		{
			Tag = 48;
			PbeParameterSet = new PbeParameters2();
		}

		public EncryptedKeyBundle(IBlockSink sink)
		{
			Tag = 48;
			PbeParameterSet = new PbeParameters2(sink);
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			BundleVersion.Encode(content);
			PrivateKeys.Encode(content);
			PbeParameterSet.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = BundleVersion.ReadFrom(data, offset);
			if (!BundleVersion.IsDecoded)
			{
				return offset;
			}
			offset = PrivateKeys.ReadFrom(data, offset);
			if (!PrivateKeys.IsDecoded)
			{
				return offset;
			}
			offset = PbeParameterSet.ReadFrom(data, offset);
			if (!PbeParameterSet.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}
	}

	/// <summary>
	/// Explicit tag wrapper: its own header carries Tag, [0] by default, and its content is one
	/// inner element.
	/// </summary>
	internal class ExplicitTaggedValue : Asn1Element
	{
		internal Asn1Element InnerValue;

		public ExplicitTaggedValue()
		{
			Tag = 160;
		}

		public ExplicitTaggedValue(int tag)
		{
			Tag = tag;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer content = new Asn1Writer();
			InnerValue.Encode(content);
			content.WrapInTag(Tag);
			writer.Write(content.ToArray());
		}

		/// <summary>
		/// Reads the outer header and then InnerValue. When no inner element was assigned, a
		/// generic Asn1Element is used, so the content is read untyped.
		/// </summary>
		public override int ReadFrom(byte[] data, int offset)
		{
			if (IsDecoded)
			{
				return offset;
			}
			offset = base.ReadFrom(data, offset);
			if (InnerValue == null)
			{
				InnerValue = new Asn1Element();
			}
			offset = InnerValue.ReadFrom(data, offset);
			if (!InnerValue.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}

		/// <summary>
		/// Like ReadFrom, but lets the caller supply the inner element class. The supplied element
		/// is used only while InnerValue is still null, so an inner element set earlier is kept.
		/// </summary>
		public int ReadTagged(byte[] data, int offset, Asn1Element inner)
		{
			offset = base.ReadFrom(data, offset);
			if (InnerValue == null)
			{
				InnerValue = inner;
			}
			offset = InnerValue.ReadFrom(data, offset);
			if (!InnerValue.IsDecoded)
			{
				return offset;
			}
			offset = ReadEnd(data, offset);
			return offset;
		}

		/// <summary>
		/// Returns the offset unchanged, so the outer element consumes no content bytes itself and
		/// InnerValue reads them.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset)
		{
			return offset;
		}
	}
}
