/*
 * Holds the signature algorithm of a signed-token header, plus bit flags that choose which
 * certificate fields to emit. As in the encryption header, the algorithm is an integer code mapped
 * to and from the identifier constants, with -1 for unknown names and an empty string for unknown
 * codes. WriteHeaderFields always adds alg. For RSA and ECDSA codes with any flag set, it rebuilds
 * the certificate chain from Certificate using certificateSelector, then derives the x5c and
 * thumbprint values from that chain.
 */
using Core;
namespace Ibe200.Database
{
    internal class JwsHeader : HeaderHelper
    {
        /// <summary>
        /// The codes follow the order of ParseSigAlgorithm and SigAlgorithmToName. Code 13 was
        /// placed after none, so it is tested separately in IsEcdsaAlgorithm.
        /// </summary>
        public const int SigAlgUnknown = -1;
        public const int SigAlgHs256 = 0;
        public const int SigAlgHs384 = 1;
        public const int SigAlgHs512 = 2;
        public const int SigAlgRs256 = 3;
        public const int SigAlgRs384 = 4;
        public const int SigAlgRs512 = 5;
        public const int SigAlgEs256 = 6;
        public const int SigAlgEs384 = 7;
        public const int SigAlgEs512 = 8;
        public const int SigAlgPs256 = 9;
        public const int SigAlgPs384 = 10;
        public const int SigAlgPs512 = 11;
        public const int SigAlgNone = 12;
        public const int SigAlgEs256K = 13;
        public const string SigAlgHs256Id = "HS256";
        public const string SigAlgHs384Id = "HS384";
        public const string SigAlgHs512Id = "HS512";
        public const string SigAlgRs256Id = "RS256";
        public const string SigAlgRs384Id = "RS384";
        public const string SigAlgRs512Id = "RS512";
        public const string SigAlgEs256Id = "ES256";
        public const string SigAlgEs384Id = "ES384";
        public const string SigAlgEs512Id = "ES512";
        public const string SigAlgPs256Id = "PS256";
        public const string SigAlgPs384Id = "PS384";
        public const string SigAlgPs512Id = "PS512";
        public const string SigAlgNoneId = "none";
        public const string SigAlgEs256KId = "ES256K";
        private int sigAlgorithm;
        /// <summary>
        /// Bit set: 1 selects the certificate list, 2 the SHA-1 thumbprint, 4 the SHA-256
        /// thumbprint, and 8 the JWK, which WriteHeaderFields rejects.
        /// </summary>
        private int includeFlags;
        /// <summary>
        /// Passed to KeyIdentifierHelper.LoadChain to choose which chain is loaded from
        /// Certificate.
        /// </summary>
        private TextBuffer certificateSelector = new TextBuffer();
        public JwsHeader()
        {
            Reset();
        }
        public int GetSigAlgorithm()
        {
            return sigAlgorithm;
        }
        public void SetSigAlgorithm(int value)
        {
            sigAlgorithm = value;
        }
        public string GetSigAlgorithmName()
        {
            return SigAlgorithmToName(sigAlgorithm);
        }
        public void SetSigAlgorithmName(string value)
        {
            sigAlgorithm = ParseSigAlgorithm(value);
        }
        /// <summary>
        /// Code 0 is HS256, so a reset header reports HS256 rather than unknown.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            sigAlgorithm = 0;
            includeFlags = 0;
            certificateSelector.Clear();
        }
        public bool IsHmacAlgorithm()
        {
            if (sigAlgorithm != 0 && sigAlgorithm != 1)
            {
                return sigAlgorithm == 2;
            }
            return true;
        }
        /// <summary>
        /// Covers both the RS codes 3 to 5 and the PS codes 9 to 11.
        /// </summary>
        public bool IsRsaAlgorithm()
        {
            if (sigAlgorithm != 3 && sigAlgorithm != 4 && sigAlgorithm != 5 && sigAlgorithm != 9 && sigAlgorithm != SigAlgPs384)
            {
                return sigAlgorithm == SigAlgPs512;
            }
            return true;
        }
        /// <summary>
        /// True for codes 6 to 8 and for 13.
        /// </summary>
        public bool IsEcdsaAlgorithm()
        {
            if (sigAlgorithm != 6 && sigAlgorithm != 7 && sigAlgorithm != 8)
            {
                return sigAlgorithm == SigAlgEs256K;
            }
            return true;
        }
        public bool IsNoneAlgorithm()
        {
            return sigAlgorithm == SigAlgNone;
        }
        public bool IsUnknownSigAlgorithm()
        {
            return sigAlgorithm == -1;
        }
        public void SetCertificateSelector(string value)
        {
            certificateSelector.SetText(value);
        }
        public string GetCertificateSelector()
        {
            return certificateSelector.GetText();
        }
        public void SetIncludeFlags(int value)
        {
            includeFlags = value;
        }
        public int GetIncludeFlags()
        {
            return includeFlags;
        }
        public bool HasCertificateFlag()
        {
            return (includeFlags & 1) != 0;
        }
        public bool HasCertificateChainFlag()
        {
            return (includeFlags & 2) != 0;
        }
        public bool HasThumbprintFlag()
        {
            return (includeFlags & 4) != 0;
        }
        public bool HasJwkFlag()
        {
            return (includeFlags & 8) != 0;
        }
        protected internal override void WriteHeaderFields(ObjectList fields)
        {
            HeaderHelper.AddField(fields, "alg", GetSigAlgorithmName(), 2);
            // HMAC and none codes skip this block, so the Certificate field is never checked for
            // them.
            if (GetIncludeFlags() != 0 && (IsEcdsaAlgorithm() || IsRsaAlgorithm()))
            {
                if (HasCertificateFlag() || HasCertificateChainFlag() || HasThumbprintFlag())
                {
                    // Fails with EngineException 205 after alg has been added but before any
                    // certificate fields are cleared.
                    if (Certificate.IsEmpty() || StringUtil.IsNullOrEmpty(Certificate.GetEncoded()))
                    {
                        throw new EngineException(205, "Certificate must be set to an X.509 certificate for the specified IncludeCertificateFormat.");
                    }
                }
                // The chain fields are cleared and refilled from a fresh load. Each entry is
                // stored as the base64 of its encoding, in the order LoadChain returns them.
                ClearCertificateFields();
                ObjectList chain = new ObjectList();
                KeyIdentifierHelper.LoadChain(Certificate, certificateSelector.GetText(), chain);
                for (int index = 0; index < chain.Count(); index++)
                {
                    AddCertificateChainEntry(StringUtil.ToBase64(((CertificateHandle)chain.GetItem(index)).GetEncoded()));
                }
            }
            // Read even when no flag is set. It is used only by the branches below, each of which
            // requires an RSA or ECDSA code.
            ColumnRow certificates = GetCertificateChain();
            if (HasCertificateFlag() && (IsRsaAlgorithm() || IsEcdsaAlgorithm()))
            {
                TextBuffer buffer = new TextBuffer();
                HeaderHelper.WriteCertificateList(certificates, buffer);
                SetX5c(buffer.GetText());
            }
            // Bit 2 produces the SHA-1 thumbprint, taken from the first chain entry.
            if (HasCertificateChainFlag() && (IsRsaAlgorithm() || IsEcdsaAlgorithm()))
            {
                CertificateHandle certificate = new CertificateHandle(7, certificates.GetItem(0), "", "*");
                SetX5t(certificate.GetThumbprintSha1());
            }
            // Bit 4 produces the SHA-256 thumbprint, also taken from the first chain entry.
            if (HasThumbprintFlag() && (IsRsaAlgorithm() || IsEcdsaAlgorithm()))
            {
                CertificateHandle certificate = new CertificateHandle(7, certificates.GetItem(0), "", "*");
                SetX5tS256(certificate.GetThumbprintSha256());
            }
            // Checked last and for every algorithm. The exception therefore comes after any x5c or
            // thumbprint values have already been set, and it fires even for HMAC codes.
            if (HasJwkFlag())
            {
                throw new EngineException(206, "JWK is not yet implemented for IncludeCertificateFormat.");
            }
        }
        /// <summary>
        /// The copy gets its own certificate selector buffer holding the source header's text.
        /// </summary>
        public override object Clone()
        {
            JwsHeader copy = (JwsHeader)MemberwiseClone();
            copy.certificateSelector = new TextBuffer();
            copy.certificateSelector.SetText(certificateSelector.GetText());
            return copy;
        }
        /// <summary>
        /// Compares the name against each identifier in code order and returns the first match. A
        /// name that matches none returns -1.
        /// </summary>
        private static int ParseSigAlgorithm(string name)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.SetText(name);
            if (buffer.IsEqual(SigAlgHs256Id))
            {
                return 0;
            }
            if (buffer.IsEqual(SigAlgHs384Id))
            {
                return 1;
            }
            if (buffer.IsEqual(SigAlgHs512Id))
            {
                return 2;
            }
            if (buffer.IsEqual(SigAlgRs256Id))
            {
                return 3;
            }
            if (buffer.IsEqual(SigAlgRs384Id))
            {
                return 4;
            }
            if (buffer.IsEqual(SigAlgRs512Id))
            {
                return 5;
            }
            if (buffer.IsEqual(SigAlgEs256Id))
            {
                return 6;
            }
            if (buffer.IsEqual(SigAlgEs384Id))
            {
                return 7;
            }
            if (buffer.IsEqual(SigAlgEs512Id))
            {
                return 8;
            }
            if (buffer.IsEqual(SigAlgPs256Id))
            {
                return 9;
            }
            if (buffer.IsEqual(SigAlgPs384Id))
            {
                return SigAlgPs384;
            }
            if (buffer.IsEqual(SigAlgPs512Id))
            {
                return SigAlgPs512;
            }
            if (buffer.IsEqual(SigAlgNoneId))
            {
                return SigAlgNone;
            }
            if (buffer.IsEqual(SigAlgEs256KId))
            {
                return SigAlgEs256K;
            }
            return -1;
        }
        /// <summary>
        /// Inverse of ParseSigAlgorithm. Codes outside 0..13, including -1, return an empty string,
        /// and WriteHeaderFields then adds alg with that empty value.
        /// </summary>
        private static string SigAlgorithmToName(int algorithm)
        {
            int num = algorithm;
            switch (num)
            {
                case 0:
                    return SigAlgHs256Id;
                case 1:
                    return SigAlgHs384Id;
                case 2:
                    return SigAlgHs512Id;
                case 3:
                    return SigAlgRs256Id;
                case 4:
                    return SigAlgRs384Id;
                case 5:
                    return SigAlgRs512Id;
                case 6:
                    return SigAlgEs256Id;
                case 7:
                    return SigAlgEs384Id;
                case 8:
                    return SigAlgEs512Id;
                case 9:
                    return SigAlgPs256Id;
                case 10:
                    return SigAlgPs384Id;
                case 11:
                    return SigAlgPs512Id;
                case 12:
                    return SigAlgNoneId;
                case 13:
                    return SigAlgEs256KId;
                default:
                    return "";
            }
        }
    }
}
