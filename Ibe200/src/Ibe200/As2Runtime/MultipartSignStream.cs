using System;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Detached S/MIME signing as a pull stream: the multipart/signed body made of the content part
	/// (read through the digest stream, headers included) and an application/pkcs7-signature part
	/// holding a CMS SignedData without content, built once the digest is known. The static members
	/// build the SignedData pieces that CmsSigningStream shares.
	/// </summary>
	internal class MultipartSignStream : StreamHelper
	{
		/// <summary>
		/// Read moves through these states in order (content part, then signature part, then done)
		/// and never goes back.
		/// </summary>
		private const int StateContent = 0;
		private const int StateSignature = 1;
		private const int StateDone = 2;

		private readonly DigestStream input;
		private readonly string boundary;
		private readonly bool binarySignature;
		private readonly bool includeSignedAttributes;
		private readonly bool includeCertificates;
		private readonly bool includeChain;
		private readonly int hashAlgorithm;
		private readonly ObjectList signers;
		private readonly bool wrapDigestInfo;
		private readonly bool usePss;
		private readonly int signerIdType;
		private string contentTypeOid = "1.2.840.113549.1.7.1";
		private string smimeCapabilities = "";
		private bool canonicalize;
		private int state;
		private byte[] buffer = new byte[0];
		private int position;

		internal MultipartSignStream(DigestStream input, string boundary, bool binarySignature, bool includeSignedAttributes, bool includeCertificates, bool includeChain, int hashAlgorithm, ObjectList signers, bool wrapDigestInfo, bool usePss, int signerIdType)
		{
			this.input = input;
			this.boundary = boundary;
			this.binarySignature = binarySignature;
			this.includeSignedAttributes = includeSignedAttributes;
			this.includeCertificates = includeCertificates;
			this.includeChain = includeChain;
			this.hashAlgorithm = hashAlgorithm;
			this.signers = signers;
			this.wrapDigestInfo = wrapDigestInfo;
			this.usePss = usePss;
			this.signerIdType = signerIdType;
			// The stream opens with the first delimiter. The content part's own headers come from
			// the digest stream, so the digest covers them.
			buffer = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
		}

		/// <summary>The eContentType of the signature (id-data unless set).</summary>
		public void SetContentType(string oid)
		{
			if (!string.IsNullOrEmpty(oid))
			{
				contentTypeOid = oid;
			}
		}

		public void SetCanonicalize(bool value)
		{
			canonicalize = value;
		}

		public void SetSmimeCapabilities(string value)
		{
			smimeCapabilities = value ?? "";
		}

		public override int Read(byte[] destination, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (position >= buffer.Length)
				{
					if (!Fill())
					{
						break;
					}
					continue;
				}
				int chunk = Math.Min(count - total, buffer.Length - position);
				Array.Copy(buffer, position, destination, offset + total, chunk);
				position += chunk;
				total += chunk;
			}
			// -1 comes only after the closing delimiter has been read out. Before that, a call
			// fills the whole count unless the end is reached.
			return total == 0 && state == StateDone ? -1 : total;
		}

		private bool Fill()
		{
			position = 0;
			if (state == StateContent)
			{
				// Content passes through in chunks of up to 64 KiB. Each chunk is copied to an
				// exact-length buffer, so buffer.Length matches what was read.
				byte[] chunk = new byte[65536];
				int n = input.Read(chunk, 0, chunk.Length);
				if (n > 0)
				{
					buffer = StringUtil.SubArray(chunk, 0, n);
					return true;
				}
				// There is no return here: the end of the content falls through, so the signature
				// part is built in the same call. The digest is final only once the content stream
				// is exhausted.
				state = StateSignature;
			}
			if (state == StateSignature)
			{
				byte[] signature = BuildSignature(input.GetDigest());
				StringBuilder text = new StringBuilder();
				// The CRLF before the boundary belongs to the delimiter, not to the signed
				// content, so the content bytes end exactly where the digest ended.
				text.Append("\r\n--").Append(boundary).Append("\r\n");
				text.Append("Content-Type: application/pkcs7-signature; name=smime.p7s; smime-type=signed-data\r\n");
				text.Append("Content-Transfer-Encoding: ").Append(binarySignature ? "binary" : "base64").Append("\r\n");
				text.Append("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n\r\n");
				ByteBuffer part = new ByteBuffer();
				part.Append(Encoding.ASCII.GetBytes(text.ToString()));
				if (binarySignature)
				{
					part.Append(signature);
				}
				else
				{
					part.Append(StringUtil.Base64Lines(signature));
				}
				// Raw DER does not end in a line break, so the binary form adds one before the
				// closing delimiter. The base64 form adds none here.
				part.Append(Encoding.ASCII.GetBytes((binarySignature ? "\r\n" : "") + "--" + boundary + "--\r\n"));
				buffer = part.ToArray();
				state = StateDone;
				return true;
			}
			buffer = new byte[0];
			return false;
		}

		public override int Available()
		{
			// This does not count the signature part until it has been built into the buffer.
			return Math.Max(0, buffer.Length - position) + input.Available();
		}

		public override void Close()
		{
			input.Close();
		}

		private byte[] BuildSignature(byte[] digest)
		{
			return CreateDetachedSignature(digest, signers, hashAlgorithm, includeSignedAttributes, includeCertificates, includeChain, wrapDigestInfo, usePss, signerIdType, contentTypeOid, null, smimeCapabilities);
		}

		/// <summary>
		/// A DER ContentInfo holding a SignedData without content, signed by each of the signers over
		/// the given digest.
		/// </summary>
		public static byte[] CreateDetachedSignature(byte[] digest, ObjectList signers, int hashAlgorithm, bool includeSignedAttributes, bool includeCertificates, bool includeChain, bool wrapDigestInfo, bool usePss, int signerIdType, string contentTypeOid, ILogSink log, string smimeCapabilities)
		{
			DigestAlgorithmIdentifier digestAlgorithm = GetDigestAlgorithm(hashAlgorithm);
			SignedData signedData = new SignedData();
			signedData.Version.Value = 1;
			signedData.DigestAlgorithms.AddChild(digestAlgorithm);
			// A null or empty content type falls back to id-data, the same default as
			// SetContentType.
			signedData.EncapContentInfo.ContentType.Value = string.IsNullOrEmpty(contentTypeOid) ? "1.2.840.113549.1.7.1" : contentTypeOid;
			// Detached: eContent is left out, so a verifier must supply the content itself.
			signedData.EncapContentInfo.Content.SetPresent(false);
			signedData.Certificates.SetPresent(includeCertificates);
			ExtendedCertificatesAndCertificates certificateSet = new ExtendedCertificatesAndCertificates();
			int count = 0;
			// Null entries are skipped. Every remaining signer signs the same digest with the same
			// digest algorithm.
			for (int i = 0; signers != null && i < signers.Size(); i++)
			{
				CertificateHandle handle = (CertificateHandle)signers.Get(i);
				if (handle == null)
				{
					continue;
				}
				Certificate2 certificate = ToCertificate(handle);
				if (includeCertificates)
				{
					AddCertificates(certificateSet, handle, certificate, includeChain);
				}
				// Each signer's content-type attribute gets the eContentType set above, so the two
				// always match.
				signedData.SignerInfos.AddChild(CreateSignerInfo(digest, digestAlgorithm, includeSignedAttributes, certificate, handle, wrapDigestInfo, usePss, signerIdType, smimeCapabilities, signedData.EncapContentInfo.ContentType.Value));
				count++;
			}
			// This also throws when the list holds only null entries.
			if (count == 0)
			{
				throw new EngineException(ErrorCodes.ErrorCode202A, "A signing certificate was not specified.");
			}
			if (includeCertificates)
			{
				// 160 is the context-specific [0] constructed tag that the certificates field
				// carries in SignedData.
				certificateSet.Tag = 160;
				signedData.Certificates = certificateSet;
			}
			ContentInfo contentInfo = new ContentInfo();
			contentInfo.ContentType.Value = "1.2.840.113549.1.7.2";
			contentInfo.Content.InnerValue = signedData;
			return contentInfo.GetEncoded();
		}

		/// <summary>Digest algorithm identifier for a digest id (1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512).</summary>
		public static DigestAlgorithmIdentifier GetDigestAlgorithm(int hashAlgorithm)
		{
			string oid;
			// Id 4 has no case of its own; it takes the default, as does any unknown id.
			switch (hashAlgorithm)
			{
				case 1: oid = "1.3.14.3.2.26"; break;
				case 2: oid = "1.2.840.113549.2.5"; break;
				case 3: oid = "2.16.840.1.101.3.4.2.4"; break;
				case 5: oid = "2.16.840.1.101.3.4.2.2"; break;
				case 6: oid = "2.16.840.1.101.3.4.2.3"; break;
				default: oid = "2.16.840.1.101.3.4.2.1"; break;
			}
			DigestAlgorithmIdentifier identifier = new DigestAlgorithmIdentifier();
			identifier.Algorithm.Value = oid;
			// Parameters are written as an explicit NULL.
			identifier.Parameters = new NullParameters();
			return identifier;
		}

		public static Certificate2 ToCertificate(CertificateHandle handle)
		{
			Certificate2 certificate = new Certificate2();
			certificate.Decode(handle.GetEncoded());
			return certificate;
		}

		/// <summary>Adds the signer's certificate (and, with includeChain, the rest of its chain) to the set.</summary>
		public static void AddCertificates(ExtendedCertificatesAndCertificates set, CertificateHandle handle, Certificate2 certificate, bool includeChain)
		{
			ExtendedCertificateOrCertificate entry = new ExtendedCertificateOrCertificate();
			Certificate2 copy = new Certificate2();
			// The certificate is taken from the handle's encoding as it stands, not from the
			// decoded copy.
			copy.RawBytes = handle.GetEncoded();
			entry.Certificate = copy;
			set.AddChild(entry);
			if (!includeChain)
			{
				return;
			}
			// A chain entry byte-equal to the signer's certificate is skipped so it is not listed
			// twice. Nothing is de-duplicated across signers, so a chain certificate shared by two
			// signers appears twice.
			CertificateHandle[] chain = handle.GetCertificates();
			for (int i = 0; chain != null && i < chain.Length; i++)
			{
				if (StringUtil.BytesEqual(chain[i].GetEncoded(), handle.GetEncoded()))
				{
					continue;
				}
				ExtendedCertificateOrCertificate other = new ExtendedCertificateOrCertificate();
				Certificate2 raw = new Certificate2();
				raw.RawBytes = chain[i].GetEncoded();
				other.Certificate = raw;
				set.AddChild(other);
			}
		}

		private static Attribute CreateAttribute(string oid, Asn1Element value)
		{
			Attribute attribute = new Attribute();
			attribute.AttributeOid.Value = oid;
			attribute.AttributeValueList.AddChild(value);
			return attribute;
		}

		/// <summary>
		/// A SignerInfo over the digest: with signed attributes (content type, signing time, message
		/// digest, S/MIME capabilities) the RSA signature covers their DER SET, otherwise the digest.
		/// The signer is named by issuer and serial number (signerIdType 0) or subject key identifier.
		/// </summary>
		public static SignerInfo CreateSignerInfo(byte[] digest, DigestAlgorithmIdentifier digestAlgorithm, bool includeSignedAttributes, Certificate2 certificate, CertificateHandle handle, bool wrapDigestInfo, bool usePss, int signerIdType, string smimeCapabilities)
		{
			return CreateSignerInfo(digest, digestAlgorithm, includeSignedAttributes, certificate, handle, wrapDigestInfo, usePss, signerIdType, smimeCapabilities, "1.2.840.113549.1.7.1");
		}

		private static SignerInfo CreateSignerInfo(byte[] digest, DigestAlgorithmIdentifier digestAlgorithm, bool includeSignedAttributes, Certificate2 certificate, CertificateHandle handle, bool wrapDigestInfo, bool usePss, int signerIdType, string smimeCapabilities, string contentTypeOid)
		{
			// This is checked before anything else, so no SignerInfo is built for PSS.
			if (usePss)
			{
				throw new EngineException(ErrorCodes.ErrorCode194, "RSASSA-PSS signatures are not supported.");
			}
			string hashName = AlgorithmOids.GetDigestName(digestAlgorithm.Algorithm.Value);
			if (digest == null)
			{
				// Without a digest, an all-zero placeholder of the digest's length is used; a size
				// of 256 bits gives 32 bytes.
				digest = new byte[CipherFactory.GetDigestSize(hashName) / 8];
			}
			SignerInfo info = new SignerInfo();
			// Version 1 goes with issuer and serial number, version 3 with a subject key
			// identifier. Any non-zero signerIdType picks the latter.
			if (signerIdType == 0)
			{
				info.Version.Value = 1;
				// The issuer's original encoding is preferred so the name matches the certificate
				// byte for byte. Re-encoding is only the fallback.
				info.IssuerAndSerial.RawName.RawBytes = certificate.TbsCertificate.Issuer.RawBytes ?? certificate.TbsCertificate.Issuer.GetEncoded();
				info.IssuerAndSerial.RawValue.RawContent = certificate.TbsCertificate.SerialNumber.Content;
				info.IssuerAndSerial.RawValue.Content = certificate.TbsCertificate.SerialNumber.Content;
			}
			else
			{
				info.Version.Value = 3;
				info.SubjectKeyId.Content = handle.GetSubjectKeyIdentifier();
			}
			// This is a fresh identifier with the same OID, not the instance already added to
			// DigestAlgorithms.
			DigestAlgorithmIdentifier algorithm = new DigestAlgorithmIdentifier();
			algorithm.Algorithm.Value = digestAlgorithm.Algorithm.Value;
			algorithm.Parameters = new NullParameters();
			info.DigestAlgorithm = algorithm;
			// Without signed attributes, the RSA signature is over the content digest itself.
			byte[] toSign = digest;
			if (includeSignedAttributes)
			{
				AttributeSet attributes = new AttributeSet();
				attributes.AddChild(CreateAttribute("1.2.840.113549.1.9.3", new Asn1Identifier(contentTypeOid)));
				Asn1Time signingTime = new Asn1Time();
				// Signing time is the current time, so two signatures over the same content
				// differ.
				signingTime.RefreshTimestamp();
				attributes.AddChild(CreateAttribute("1.2.840.113549.1.9.5", signingTime));
				// messageDigest carries the content digest; the signature then covers the
				// attribute set instead.
				attributes.AddChild(CreateAttribute("1.2.840.113549.1.9.4", new Asn1OctetString(digest)));
				if (!string.IsNullOrEmpty(smimeCapabilities))
				{
					Asn1Element capabilities = new Asn1Element(48);
					Asn1Writer list = new Asn1Writer();
					// Capabilities are OIDs separated by commas, spaces or semicolons, and empty
					// pieces are dropped. Each becomes a SEQUENCE holding only its OID, all inside
					// one outer SEQUENCE, so "a, b" gives two entries.
					foreach (string oid in smimeCapabilities.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
					{
						Asn1Writer capability = new Asn1Writer();
						capability.WriteOid(oid);
						capability.WrapInTag(48);
						list.Append(capability.ToArray());
					}
					capabilities.Content = list.ToArray();
					attributes.AddChild(CreateAttribute("1.2.840.113549.1.9.15", capabilities));
				}
				attributes.SetPresent(true);
				info.SignedAttributes = attributes;
				// The hash is taken over the attributes encoded with the SET tag (49), while they
				// are stored under the implicit [0] tag (160). Hashing the stored form would give
				// a signature that does not verify.
				byte[] encoded = attributes.GetEncoded();
				encoded[0] = 49;
				toSign = HashProvider.ComputeHash(hashName, encoded);
				info.SignedAttributes.Tag = 160;
			}
			AlgorithmIdentifier signatureAlgorithm = new DigestAlgorithmIdentifier();
			// The signature algorithm is always rsaEncryption with NULL parameters, whatever the
			// digest.
			signatureAlgorithm.Algorithm.Value = "1.2.840.113549.1.1.1";
			signatureAlgorithm.Parameters = new NullParameters();
			info.SignatureAlgorithm = signatureAlgorithm;
			try
			{
				// wrapDigestInfo goes through to the signer. Only a CryptoException becomes an
				// engine error; other exceptions pass through.
				info.Signature.Content = CipherFactory.Sign(KeyIdentifierHelper.GetPrivateKey(handle), toSign, hashName, wrapDigestInfo);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ErrorCodes.ErrorCode220, "Unable to sign data: " + ex.Message);
			}
			return info;
		}
	}
}
