/*
 * Supplies the static helpers an OpenPGP engine relies on. It maps algorithm, curve, packet and
 * subpacket ids to names and back. It has guarded factories for hash, symmetric and key-pair
 * objects that read the process-wide FIPS and compatibility switches, and sign and verify wrappers
 * that reshape hashes and signature halves before handing them to CipherFactory. The three
 * preference buffers are filled with defaults from OpenPgpConstants on first read, unless a caller
 * has already loaded its own bytes. Text helpers normalize line endings and strip trailing blanks,
 * with one of them able to carry an unfinished line from one chunked call to the next, while path
 * helpers decide whether a key location names a directory or a file.
 */
using System;
using System.Security.Cryptography;

namespace Ibe200.Database
{
    /// <summary>
    /// Every member is static, so the switches and preference buffers below are one copy shared by
    /// every caller in the process, and nothing in this class locks around them.
    /// </summary>
    internal class PgpHelper
    {
        /// <summary>
        /// AppendDirectorySeparator appends this when a directory lacks a trailing slash or
        /// backslash, so joined paths use the separator Core.FilePath reports for the platform.
        /// </summary>
        private static char pathSeparator = Core.FilePath.SeparatorChar;

        /// <summary>
        /// Anchored pattern used by IsValidUserId, with three parts in this order. First comes a
        /// name of one or more characters that contains no parentheses or angle brackets. Then an
        /// optional comment in parentheses, led by whitespace. Then an optional whitespace-led part
        /// in angle brackets, with exactly one at sign and text on both sides of it.
        /// </summary>
        private static RecordPattern userIdPattern = new RecordPattern("^([^\\(\\)<>]{1,})(\\s+\\([^\\(\\)]+\\))?(\\s+<[^<>@]+@[^<>@]+>)?$");

        /// <summary>
        /// When true, CreateSymmetricAlgorithm builds the AES ids through CreateManagedSymmetric
        /// instead of CreateSymmetric; ProcessorBase.ForceManaged has the same effect.
        /// </summary>
        private static bool compatibilityMode = false;

        /// <summary>
        /// Holds the text GetLibraryVersion returns; the static constructor gives it a starting
        /// value and SetLibraryVersion replaces it.
        /// </summary>
        private static TextBuffer libraryVersion = new TextBuffer();

        /// <summary>
        /// Empty until GetSymmetricPreferences loads the defaults or AddSymmetricPreferences loads
        /// caller bytes. As soon as it has any length, the defaults are no longer loaded.
        /// </summary>
        private static TextBuffer symmetricPreferences = new TextBuffer();

        /// <summary>
        /// Same lazy scheme as the symmetric buffer, defaulting to the first 7 entries of
        /// OpenPgpConstants.HashAlgorithmIds.
        /// </summary>
        private static TextBuffer hashPreferences = new TextBuffer();

        /// <summary>
        /// Same lazy scheme again, defaulting to the first 4 entries of
        /// OpenPgpConstants.CompressionAlgorithmIds.
        /// </summary>
        private static TextBuffer compressionPreferences = new TextBuffer();

        /// <summary>
        /// When true, CreateHashAlgorithm, CreateSymmetricAlgorithm and GenerateKeyPair reject ids
        /// outside their allowed sets and throw EngineException instead of building anything.
        /// </summary>
        private static bool fipsMode = false;

        /// <summary>
        /// The static constructor sets this to 4. TrimBufferToLimit doubles it, so text is cut to
        /// its last 8 characters unless a caller changes this public field.
        /// </summary>
        public static int ScratchBlockCount;

        /// <summary>
        /// Public table that is assigned once in the static constructor and never read inside this
        /// class.
        /// </summary>
        public static int[] Crc24Table;

        public static string GetLibraryVersion()
        {
            return libraryVersion.GetString();
        }

        public static void SetLibraryVersion(string version)
        {
            libraryVersion.Set(version);
        }

        public static byte[] GetSymmetricPreferences()
        {
            if (symmetricPreferences.Length() <= 0)
            {
                // On a read with nothing loaded, the first 8 entries of
                // OpenPgpConstants.SymmetricAlgorithmIds become the list, and every later read
                // returns the same buffer contents.
                symmetricPreferences.LoadBytes(OpenPgpConstants.SymmetricAlgorithmIds, 8);
            }
            return symmetricPreferences.GetBytes();
        }

        public static int GetSymmetricPreferenceCount()
        {
            // Called only for its loading side effect, so a count taken before any other access
            // reports the default list rather than zero.
            GetSymmetricPreferences();
            return symmetricPreferences.Length();
        }

        public static void AddSymmetricPreferences(byte[] preferences, int count)
        {
            // If this runs before the first Get with a nonzero count, the Get finds a nonempty
            // buffer and never loads the defaults.
            symmetricPreferences.LoadBytes(preferences, count);
        }

        public static byte[] GetHashPreferences()
        {
            if (hashPreferences.Length() <= 0)
            {
                hashPreferences.LoadBytes(OpenPgpConstants.HashAlgorithmIds, 7);
            }
            return hashPreferences.GetBytes();
        }

        public static int GetHashPreferenceCount()
        {
            GetHashPreferences();
            return hashPreferences.Length();
        }

        public static void AddHashPreferences(byte[] preferences, int count)
        {
            hashPreferences.LoadBytes(preferences, count);
        }

        public static byte[] GetCompressionPreferences()
        {
            if (compressionPreferences.Length() <= 0)
            {
                compressionPreferences.LoadBytes(OpenPgpConstants.CompressionAlgorithmIds, 4);
            }
            return compressionPreferences.GetBytes();
        }

        public static int GetCompressionPreferenceCount()
        {
            GetCompressionPreferences();
            return compressionPreferences.Length();
        }

        public static void AddCompressionPreferences(byte[] preferences, int count)
        {
            compressionPreferences.LoadBytes(preferences, count);
        }

        public static bool GetFipsMode()
        {
            return fipsMode;
        }

        public static void SetFipsMode(bool value)
        {
            // The factories read this field on every call, so a change affects only objects
            // created afterwards; objects built earlier are not checked again.
            fipsMode = value;
        }

        public static bool GetCompatibilityMode()
        {
            return compatibilityMode;
        }

        public static void SetCompatibilityMode(bool value)
        {
            // Like fipsMode, this is read on each CreateSymmetricAlgorithm call, so a change
            // applies only to ciphers created after it.
            compatibilityMode = value;
        }

        public static string TrimStringToLimit(string value)
        {
            // Goes through a scratch buffer and TrimBufferToLimit. With the default limit of 8, a
            // 12-character string such as 0123456789AB comes back as 456789AB.
            TextBuffer buffer = new TextBuffer();
            buffer.Set(value);
            TrimBufferToLimit(buffer);
            return buffer.GetString();
        }

        public static void TrimBufferToLimit(TextBuffer buffer)
        {
            // The limit is twice ScratchBlockCount, which is 8 by default. Only the tail is kept,
            // so the leading excess is removed: a length of 12 drops 12 - 8 = 4 characters from
            // the front. A buffer at or under the limit is left as it is.
            int limit = ScratchBlockCount * 2;
            if (buffer.Length() > limit)
            {
                buffer.RemoveStart(buffer.Length() - limit);
            }
        }

        public static uint DaysToSeconds(int days)
        {
            // Multiplies by the 86400 seconds in a day, so 2 days become 172800 seconds.
            return (uint)(days * 86400);
        }

        public static int SecondsToDays(uint seconds)
        {
            // Rounds up to whole days. 86400 seconds gives 1 day. 86401 gives 1 from the division
            // plus 1 for the nonzero remainder, so 2. Zero stays 0.
            uint days = seconds / 86400u;
            int remainder;
            if (seconds % 86400 == 0)
            {
                remainder = 0;
            }
            else
            {
                remainder = 1;
            }
            return (int)days + remainder;
        }

        public static void UpdateHash(HashAlgorithm hash, byte[] data, int length)
        {
            // Hashes bytes 0 through length-1, because the end index passed on is exclusive.
            UpdateHashRange(hash, data, 0, length);
        }

        public static void UpdateHashRange(HashAlgorithm hash, byte[] data, int start, int end)
        {
            // A null hash, null data, or an empty or reversed range is ignored without error,
            // leaving the hash state unchanged. For example, start 4 and end 10 hash 6 bytes.
            if (hash == null || data == null || end <= start)
            {
                return;
            }
            // TransformBlock needs an output array large enough for the bytes it copies. That copy
            // is thrown away; only the hash's internal state matters here.
            byte[] outputBuffer = new byte[end - start];
            hash.TransformBlock(data, start, end - start, outputBuffer, 0);
        }

        public static void FinalizeHash(HashAlgorithm hash, byte[] data, int length)
        {
            // A null hash makes this a no-op. Under the standard HashAlgorithm pattern, the digest
            // is only available after TransformFinalBlock, so this call must follow every
            // UpdateHash or UpdateHashRange and come before AppendHashResult.
            if (hash == null)
            {
                return;
            }
            if (data == null)
            {
                // With null data, TransformFinalBlock is still called once, with zero bytes, so
                // the hash is closed even when there is nothing left to add.
                data = ProcessorBase.EmptyBytes;
                length = 0;
            }
            hash.TransformFinalBlock(data, 0, length);
        }

        public static void AppendHashResult(HashAlgorithm hash, TextBuffer output)
        {
            output.AppendBytes(CipherFactory.GetHashResult(hash));
        }

        public static HashAlgorithm CreateHashAlgorithm(int algorithm)
        {
            // In FIPS mode only ids 2, 8, 9, 10 and 11 get through, which GetHashAlgorithmName
            // maps to SHA1, SHA256, SHA384, SHA512 and SHA224. MD5 (1) and RIPEMD160 (3) throw
            // code 126, with the algorithm's display name in the message.
            if (fipsMode && algorithm != 2 && algorithm != 8 && algorithm != 9 && algorithm != 10 && algorithm != 11)
            {
                TextBuffer message = new TextBuffer();
                message.Set(GetHashAlgorithmName(algorithm));
                message.Append(" is not a FIPS compliant algorithm.");
                throw new EngineException(126, message.GetString());
            }
            try
            {
                // CipherFactory receives the name, not the id. An unlisted id reaches it as the
                // fallback text from GetHashAlgorithmName. Any CryptoException is rewrapped as
                // EngineException, and other exception types pass through unchanged.
                return CipherFactory.CreateHash(GetHashAlgorithmName(algorithm));
            }
            catch (CryptoException ex)
            {
                throw new EngineException(ex);
            }
        }

        public static HashAlgorithm UnwrapHashAlgorithm(HashAlgorithm hash)
        {
            // Tests five wrapper types in turn and returns the inner algorithm of the first one
            // that matches.
            try
            {
                if (hash is BlockHashWrapper)
                {
                    return ((BlockHashWrapper)hash).GetAlgorithm();
                }
                if (hash is Sha1Hash)
                {
                    return ((Sha1Hash)hash).GetAlgorithm();
                }
                if (hash is KeyedHashWrapper)
                {
                    return ((KeyedHashWrapper)hash).GetAlgorithm();
                }
                if (hash is Sha512Hash)
                {
                    return ((Sha512Hash)hash).GetAlgorithm();
                }
                if (hash is SpecialHashWrapper)
                {
                    return ((SpecialHashWrapper)hash).GetAlgorithm();
                }
                // The code-126 exception thrown for an unmatched type is caught by the handler
                // below. Callers therefore receive it wrapped inside a second EngineException, the
                // same as any failure from the casts or the GetAlgorithm calls.
                throw new EngineException(126, "Cannot create hash algorithm.");
            }
            catch (Exception ex)
            {
                throw new EngineException(ex);
            }
        }

        public static bool VerifySignature(object key, byte[] first, int firstLength, byte[] second, int secondLength, byte[] hash, int hashLength, string hashName)
        {
            // Starts by joining the two halves as given. RSA and any other key types reach the
            // final Verify call with this plain join; DSA and EC keys rebuild the buffer below.
            TextBuffer signature = new TextBuffer();
            signature.AppendBytes(first, firstLength);
            signature.AppendBytes(second, secondLength);
            // ElGamal keys cannot verify here and fail with code 134 before any key-specific work.
            if (key is ElGamalSecretKey)
            {
                throw new EngineException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
            }
            if (key is DSAParameters)
            {
                DSAParameters dsaParameters = (DSAParameters)key;
                // The hash must be at least as long as Q. With a 20-byte Q, a 16-byte hash throws
                // code 120, while a 32-byte hash is cut to its first 20 bytes and hashLength
                // becomes 20.
                if (dsaParameters.Q.Length > hashLength)
                {
                    throw new EngineException(120, "Incorrect hash size for DSA.  Requires a " + dsaParameters.Q.Length * 8 + " bit or larger hash.");
                }
                if (dsaParameters.Q.Length < hashLength)
                {
                    hashLength = dsaParameters.Q.Length;
                    hash = StringUtil.SubArray(hash, 0, hashLength);
                }
                // Each half is left-padded with zero characters to exactly hashLength bytes, so
                // the verifier gets a fixed-width pair. With hashLength 20, a 19-byte first half
                // gets 1 zero in front, then the second half is padded until the total reaches 40.
                // A half already longer than the width is appended without cutting.
                signature.Clear();
                while (firstLength + signature.Length() < hashLength)
                {
                    signature.AppendChar('\0');
                }
                signature.AppendBytes(first, firstLength);
                while (secondLength + signature.Length() < hashLength * 2)
                {
                    signature.AppendChar('\0');
                }
                signature.AppendBytes(second, secondLength);
            }
            else if (key is EcSecretKey)
            {
                EcSecretKey ecKey = (EcSecretKey)key;
                // The minimum hash length comes from the curve size. Curve 1 gives 384 / 8 = 48
                // bytes, so a 32-byte hash throws code 120. GetEccKeySize throws code 144 for
                // curves it does not list, such as 5. Unlike the DSA branch, the hash itself is
                // not shortened here.
                int keyBytes = GetEccKeySize(ecKey.CurveId) / 8;
                if (keyBytes > hashLength)
                {
                    throw new EngineException(120, "Incorrect hash size for ECDSA.  Requires a " + keyBytes * 8 + " bit or larger hash.");
                }
                signature.Clear();
                // Pads both halves to the key's field size rather than to the hash length, in the
                // same left-padded way as the DSA branch.
                int fieldSize = ecKey.GetFieldSize();
                while (firstLength + signature.Length() < fieldSize)
                {
                    signature.AppendChar('\0');
                }
                signature.AppendBytes(first, firstLength);
                while (secondLength + signature.Length() < fieldSize * 2)
                {
                    signature.AppendChar('\0');
                }
                signature.AppendBytes(second, secondLength);
                // EdDSA keys are checked through VerifyEdDsa with an empty hash name and return
                // here; ECDSA keys fall through to Verify with hashName.
                if (ecKey.IsEdDsa())
                {
                    return CipherFactory.VerifyEdDsa(key, signature.GetBytes(), hash, "");
                }
            }
            return CipherFactory.Verify(key, signature.GetBytes(), hash, hashName);
        }

        public static void ComputeSignature(object key, byte[] hash, int hashLength, string hashName, TextBuffer output)
        {
            if (key is ElGamalSecretKey)
            {
                // Same ElGamal rule as VerifySignature: code 134 before anything else.
                throw new EngineException(134, "Could not create asymmetric algorithm: \"ElGamal\" signature not supported.");
            }
            if (key is DSAParameters)
            {
                DSAParameters dsaParameters = (DSAParameters)key;
                // Same Q rule as VerifySignature. A hash shorter than Q throws code 120; a longer
                // one keeps only its first Q.Length bytes.
                if (dsaParameters.Q.Length > hashLength)
                {
                    TextBuffer message = new TextBuffer();
                    message.Set("Incorrect hash size for DSA.  Requires a ");
                    message.AppendInt(dsaParameters.Q.Length * 8);
                    message.Append(" bit or larger hash.");
                    throw new EngineException(120, message.GetString());
                }
                if (dsaParameters.Q.Length < hashLength)
                {
                    hash = StringUtil.SubArray(hash, 0, dsaParameters.Q.Length);
                    hashLength = dsaParameters.Q.Length;
                }
            }
            else if (key is EcSecretKey)
            {
                EcSecretKey ecKey = (EcSecretKey)key;
                int keyBytes = GetEccKeySize(ecKey.CurveId) / 8;
                // The size check applies to EdDSA and ECDSA alike. For example, curve 0 requires
                // 256 / 8 = 32 hash bytes.
                if (keyBytes > hashLength)
                {
                    TextBuffer message = new TextBuffer();
                    message.SetFormat("Incorrect hash size for ECDSA.  Requires a %d bit or larger hash.", new object[]
                    {
                        keyBytes * 8
                    });
                    throw new EngineException(120, message.GetString());
                }
                // For ECDSA only, a hash longer than the curve size keeps just its leading bytes:
                // curve 0 with a 64-byte hash signs the first 32. EdDSA keys sign the whole hash.
                if (!ecKey.IsEdDsa() && keyBytes < hashLength)
                {
                    hash = StringUtil.SubArray(hash, 0, keyBytes);
                    hashLength = keyBytes;
                }
                if (ecKey.IsEdDsa())
                {
                    // The EdDSA result is appended and the method returns, so the general Sign
                    // call below never runs for these keys.
                    output.AppendBytes(CipherFactory.SignEdDsa(key, hash, ""));
                    return;
                }
            }
            // The signature is appended after whatever output already holds, because output is not
            // cleared first.
            output.AppendBytes(CipherFactory.Sign(key, hash, hashName));
        }

        public static byte SelectHashAlgorithm(string publicKeyAlgorithm, int minimumBits, byte preferred)
        {
            // Starts at 1, so an unknown name (whose EngineException is swallowed) behaves like
            // RSA and gets preferred back unchanged. An empty name also maps to 1.
            byte algorithm = 1;
            try
            {
                algorithm = GetPublicKeyAlgorithmId(publicKeyAlgorithm);
            }
            catch (EngineException)
            {
            }
            // Only ids 17, 19 and 22 (DSA, ECDSA and EdDSA in GetPublicKeyAlgorithmName) need a
            // hash of at least minimumBits. Every other algorithm gets preferred back unchecked.
            switch (algorithm)
            {
                case 17:
                case 19:
                case 22:
                    break;
                default:
                    return preferred;
            }
            // GetHashDigestBits throws code 126 for an unlisted id, so an invalid preferred value
            // fails here for those three algorithms.
            if (GetHashDigestBits(preferred) >= minimumBits)
            {
                return preferred;
            }
            // Fallbacks are tried from the smallest digest upward: 160, 224, 256, 384, then 512
            // bits. Example: preferred 2 with minimumBits 256 fails at 160, id 2 fails, id 11
            // fails at 224, so 8 is returned. If even 512 bits is too short, preferred is returned
            // anyway.
            if (GetHashDigestBits(2) >= minimumBits)
            {
                return 2;
            }
            if (GetHashDigestBits(11) >= minimumBits)
            {
                return 11;
            }
            if (GetHashDigestBits(8) >= minimumBits)
            {
                return 8;
            }
            if (GetHashDigestBits(9) >= minimumBits)
            {
                return 9;
            }
            if (GetHashDigestBits(10) >= minimumBits)
            {
                return 10;
            }
            return preferred;
        }

        public static SymmetricAlgorithm CreateSymmetricAlgorithm(int algorithm)
        {
            // In FIPS mode only ids 7, 8 and 9 (the AES sizes) and 2 (TripleDES) are accepted; all
            // others throw code 125.
            if (fipsMode && algorithm != 7 && algorithm != 8 && algorithm != 9 && algorithm != 2)
            {
                TextBuffer message = new TextBuffer();
                message.Set(GetSymmetricAlgorithmName(algorithm));
                message.Append(" is not a FIPS compliant algorithm.");
                throw new EngineException(125, message.GetString());
            }
            try
            {
                SymmetricAlgorithm symmetricAlgorithm;
                // Outside compatibility mode, and without ProcessorBase.ForceManaged, every id
                // goes to CreateSymmetric. With either switch on, the AES ids go to
                // CreateManagedSymmetric and every other id still uses CreateSymmetric.
                if (!compatibilityMode && !ProcessorBase.ForceManaged)
                {
                    symmetricAlgorithm = CipherFactory.CreateSymmetric(GetSymmetricAlgorithmName(algorithm));
                }
                else if (algorithm == 7 || algorithm == 8 || algorithm == 9)
                {
                    symmetricAlgorithm = CipherFactory.CreateManagedSymmetric(GetSymmetricAlgorithmName(algorithm), 4);
                }
                else
                {
                    symmetricAlgorithm = CipherFactory.CreateSymmetric(GetSymmetricAlgorithmName(algorithm));
                }
                // The key size is set on every path from GetSymmetricKeySize: id 9 gets 256 bits,
                // id 2 gets 192, and unlisted ids get 0.
                CipherFactory.SetKeySize(symmetricAlgorithm, GetSymmetricKeySize(algorithm));
                return symmetricAlgorithm;
            }
            catch (CryptoException ex)
            {
                throw new EngineException(ex);
            }
        }

        public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
        {
            CipherFactory.SetMode(algorithm, mode);
        }

        public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode padding)
        {
            CipherFactory.SetPadding(algorithm, padding);
        }

        public static void SetSymmetricKey(SymmetricAlgorithm algorithm, byte[] key, int length)
        {
            CipherFactory.SetKey(algorithm, key);
        }

        public static void SetSymmetricIv(SymmetricAlgorithm algorithm, byte[] iv, int length)
        {
            CipherFactory.SetIv(algorithm, iv);
        }

        public static int GetSymmetricBlockSize(SymmetricAlgorithm algorithm)
        {
            return CipherFactory.GetBlockSize(algorithm);
        }

        public static object GenerateKeyPair(int algorithm, int keySize, int curve)
        {
            object result = null;
            // RSA covers ids 1, 2 and 3 only. Id 255 does not match any branch and ends in the
            // code-109 exception.
            if (IsRsaAlgorithm(algorithm))
            {
                AsymmetricCipher rsa = (AsymmetricCipher)CipherFactory.CreateAsymmetric("RSA");
                // keySize is used for RSA, DSA and ElGamal. The EC branch uses only curve, and
                // curve is ignored by the other branches.
                rsa.KeySize = keySize;
                result = rsa.ExportParameters(true);
            }
            else if (algorithm == 17)
            {
                DsaKeyGenerator dsa = (DsaKeyGenerator)CipherFactory.CreateAsymmetric("DSA");
                dsa.KeySize = keySize;
                result = dsa.ExportParameters(true);
            }
            else if (algorithm == 16)
            {
                // ElGamal is the only algorithm this method blocks in FIPS mode; RSA, DSA and EC
                // pairs are generated regardless of fipsMode.
                if (fipsMode)
                {
                    throw new EngineException(109, "ElGamal is not a FIPS compliant algorithm.");
                }
                ElGamalEngine2 elGamal = (ElGamalEngine2)CipherFactory.CreateAsymmetric("ElGamal");
                elGamal.KeySize = keySize;
                result = elGamal.ExportParameters(true);
            }
            else if (algorithm == 19 || algorithm == 22 || algorithm == 18)
            {
                // ECDH, ECDSA and EdDSA all come from the same ECDSA engine, with the curve id
                // choosing the key. The object returned differs by branch, so callers must test
                // its type, as VerifySignature and ComputeSignature do.
                EcdhEngine ecEngine = (EcdhEngine)CipherFactory.CreateAsymmetric("ECDSA");
                ecEngine.SetCurve(curve);
                result = ecEngine.ExportParameters(true);
            }
            else
            {
                TextBuffer message = new TextBuffer();
                message.Set("Unsupported public key algorithm: ");
                message.AppendInt(algorithm);
                message.Append(".");
                throw new EngineException(109, message.GetString());
            }
            return result;
        }

        public static byte[] ExportPublicKeyBytes(BigDecimalText key)
        {
            return CipherFactory.ExportPublicKey(key);
        }

        public static void AppendRandomBytes(TextBuffer output, int count)
        {
            output.AppendBytes(CipherFactory.GenerateRandomBytes(count));
        }

        public static byte[] StripEdDsaPrefix(byte[] point)
        {
            // Accepts only points whose first byte is 64 and returns everything after it, so 33
            // bytes in give 32 bytes out. An empty array fails on the index access before this
            // check can throw its own message.
            if (point[0] != 64)
            {
                throw new EngineException(109, "Unsupported EdDSA point format.");
            }
            return StringUtil.SubArray(point, 1, point.Length - 1);
        }

        public static byte[] AddEdDsaPrefix(byte[] point)
        {
            // The reverse of StripEdDsaPrefix: the result is one byte longer, with 64 first, so
            // stripping it afterwards gives back the original bytes.
            byte[] array = new byte[point.Length + 1];
            array[0] = 64;
            Array.Copy(point, 0, array, 1, point.Length);
            return array;
        }

        public static long GetCurrentTimestamp()
        {
            // Converts DateTime ticks to milliseconds through Core.TimeConverter; ToDateStamper
            // below performs the reverse conversion.
            return ToMilliseconds(DateStamper.Now());
        }

        public static void AppendChecksum16(byte[] data, int length, TextBuffer output)
        {
            // Sums every byte, keeping the total within 0 to 65535 with a modulo after each step,
            // then appends the high byte first. Example: bytes 255 and 2 sum to 257, which appends
            // 1 then 1. Null data appends two zero bytes.
            int sum = 0;
            for (int i = 0; data != null && i < length; i++)
            {
                sum += data[i] & 255;
                sum %= 65536;
            }
            output.AppendByte((byte)((sum & 65280) >> 8));
            output.AppendByte((byte)(sum & 255));
        }

        public static bool IsValidUserId(string userId)
        {
            return userIdPattern.IsMatch(userId);
        }

        private static DateStamper ToDateStamper(long milliseconds)
        {
            return new DateStamper(new DateTime(Core.TimeConverter.MillisToTicks(milliseconds)));
        }

        private static long ToMilliseconds(DateStamper stamp)
        {
            return Core.TimeConverter.TicksToMillis(stamp.ToDateTime().Ticks);
        }

        public static int GetLengthOrZero(byte[] data)
        {
            if (data != null)
            {
                return data.Length;
            }
            return 0;
        }

        public static bool IsOneOctetLength(byte value)
        {
            // True for values 0 through 127, where the top bit is clear.
            return (value & 128) == 0;
        }

        public static int GetPacketTag(byte header)
        {
            // When bit 6 is set, the tag is the low 6 bits: 194 & 63 = 2. When bit 6 is clear, the
            // tag is bits 2 to 5: (136 & 60) >> 2 = 2. Bit 7 is not examined.
            if (IsBitSet(header, 6))
            {
                return header & 63;
            }
            return (header & 60) >> 2;
        }

        public static bool IsEmptyOrRooted(string path, string fileName, string extension)
        {
            // An empty or null path gives true. Otherwise the result is whether Core.FilePath
            // reports the path as a directory.
            if (IsEmptyString(path))
            {
                return true;
            }
            return IsRootedPath(path);
        }

        public static void ResolveKeyPath(string path, string fileName, TextBuffer output)
        {
            // There are three outcomes. An empty path gives fileName alone. A directory path keeps
            // fileName as is if IsAbsolutePath accepts it, and otherwise joins the two, so
            // directory keys and name pub.pkr give keys, the separator, then pub.pkr. Any other
            // path is taken to name the file itself and is used as given.
            if (IsEmptyString(path))
            {
                output.Set(fileName);
                return;
            }
            if (IsRootedPath(path))
            {
                if (IsAbsolutePath(fileName))
                {
                    output.Set(fileName);
                    return;
                }
                BuildFilePath(path, fileName, output);
                return;
            }
            output.Set(path);
        }

        public static bool IsAbsolutePath(string path)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.Set(path);
            // An empty string is not absolute.
            if (buffer.Length() == 0)
            {
                return false;
            }
            // A leading slash or backslash counts as absolute, as does a colon at index 1. That
            // matches drive forms such as C:\keys and also C:keys. Anything else, such as ./keys,
            // is relative.
            if (buffer.StartsWith("\\") || buffer.StartsWith("/"))
            {
                return true;
            }
            if (buffer.IndexOf(':') == 1)
            {
                return true;
            }
            return false;
        }

        public static bool IsRootedPath(string path)
        {
            // The test is FilePath.IsDirectory, so an existing plain file or a missing path both
            // give false.
            return new Core.FilePath(path).IsDirectory();
        }

        public static bool IsDirectoryReference(string path)
        {
            // Tests existence only, through FilePath.Exists, whatever kind of entry the path
            // names.
            return new Core.FilePath(path).Exists();
        }

        public static void DeleteFileIfExists(string path)
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }

        public static void AppendDirectorySeparator(string directory, TextBuffer output)
        {
            // Replaces output with directory first. An empty directory leaves output empty, with
            // no separator, so BuildFilePath then yields fileName alone.
            output.Set(directory);
            if (output.Length() == 0)
            {
                return;
            }
            // A trailing separator of either kind is kept as is, so keys/ and keys\ are not
            // doubled.
            if (!output.EndsWith("\\") && !output.EndsWith("/"))
            {
                output.AppendChar(pathSeparator);
            }
        }

        public static void BuildFilePath(string directory, string fileName, TextBuffer output)
        {
            output.Clear();
            AppendDirectorySeparator(directory, output);
            output.Append(fileName);
        }

        public static void ReadFileContents(string path, TextBuffer output)
        {
            int count = 0;
            // Reads in 4096-byte blocks and appends each one, so output keeps whatever it already
            // held. An IOException while reading becomes code 115. Errors from Close are ignored,
            // so closing cannot turn a completed read into a failure.
            byte[] buffer = new byte[4096];
            Core.FileInputStream stream = null;
            try
            {
                stream = new Core.FileInputStream(path);
                while ((count = stream.Read(buffer)) > 0)
                {
                    output.AppendBytes(buffer, count);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new EngineException(115, "Read key file error: " + EngineException.GetMessage(ex));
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
        }

        public static int GetStringLengthOrZero(string value)
        {
            // Null and empty both give 0.
            if (IsEmptyString(value))
            {
                return 0;
            }
            return value.Length;
        }

        public static void TrimLineEndings(TextBuffer buffer)
        {
            // Strips every CR and LF from both ends, one character per pass, so \r\n\r\nabc\n
            // becomes abc. Spaces and inner line breaks stay.
            while (buffer.StartsWith("\r") || buffer.StartsWith("\n"))
            {
                buffer.RemoveStart(1);
            }
            while (buffer.EndsWith("\r") || buffer.EndsWith("\n"))
            {
                buffer.Keep(0, buffer.Length() - 1);
            }
        }

        public static void ConvertLineEndingsToCrlf(byte[] data, int length, TextBuffer output)
        {
            // Each byte is treated as one char. An LF gets a CR inserted before it unless the
            // previous byte in this call is a CR, so a\nb\r\nc becomes a\r\nb\r\nc; a lone CR
            // passes unchanged. An LF at index 0 always gets a CR, because no earlier byte is
            // visible to this call.
            for (int i = 0; i < length; i++)
            {
                char c = (char)data[i];
                if (c == '\n')
                {
                    if (i == 0)
                    {
                        output.AppendChar('\r');
                    }
                    else if (data[i - 1] != 13)
                    {
                        output.AppendChar('\r');
                    }
                }
                output.AppendChar(c);
            }
        }

        public static void TrimLineWhitespace(TextBuffer input, TextBuffer output)
        {
            // Processes the whole buffer as one final chunk with no carry, so the last line is
            // trimmed as well.
            TrimLineWhitespaceBytes(input.GetBytes(), input.Length(), true, output, null);
        }

        public static void TrimLineWhitespaceBytes(byte[] data, int length, bool isFinal, TextBuffer output, TextBuffer carry)
        {
            int lineStart = 0;
            int contentEnd = 0;
            byte[] chunk = null;
            // When carry holds an unfinished line from an earlier call, that line is placed in
            // front of the new bytes in a fresh array and length grows by its size. The loop below
            // then sees one continuous text.
            if (carry != null && carry.Length() > 0)
            {
                chunk = new byte[length];
                Array.Copy(data, 0, chunk, 0, length);
                length += carry.Length();
                data = new byte[length];
                Array.Copy(carry.GetBytes(), 0, data, 0, carry.Length());
                Array.Copy(chunk, 0, data, carry.Length(), chunk.Length);
            }
            // contentEnd marks one past the last non-blank byte seen. A line is written only from
            // lineStart up to that mark, which drops trailing spaces and tabs but keeps leading
            // ones. contentEnd is not reset per line, so on a blank line it stays at or below
            // lineStart and nothing is written before the break.
            for (int i = 0; i < length; i++)
            {
                char c = (char)data[i];
                if (c == '\r' || c == '\n')
                {
                    if (contentEnd > lineStart)
                    {
                        chunk = new byte[contentEnd - lineStart];
                        Array.Copy(data, lineStart, chunk, 0, chunk.Length);
                        output.AppendBytes(chunk);
                    }
                    // Each CR and LF is copied on its own, so a CRLF pair yields both bytes, and
                    // the empty span between them writes nothing.
                    output.AppendChar(c);
                    lineStart = i + 1;
                }
                else if (c != ' ' && c != '\t')
                {
                    contentEnd = i + 1;
                }
            }
            // Bytes after the last line break form an unfinished line. Example, a final call on
            // ab, two spaces, LF, cd, space: ab is written at the LF, then cd is written after
            // trimming, giving ab, LF, cd.
            if (lineStart < length)
            {
                chunk = new byte[length - lineStart];
                Array.Copy(data, lineStart, chunk, 0, chunk.Length);
                if (isFinal)
                {
                    int last;
                    // Walks back over trailing spaces (32) and tabs (9); a line made only of
                    // blanks leaves last at -1 and appends nothing.
                    for (last = chunk.Length - 1; last >= 0 && (chunk[last] == 32 || chunk[last] == 9); last--)
                    {
                    }
                    output.AppendBytes(chunk, last + 1);
                }
                else
                {
                    if (carry != null)
                    {
                        // For a call that is not final, the unfinished line goes to carry
                        // untrimmed, trailing blanks included, because the next chunk may continue
                        // the same line.
                        carry.SetBytes(chunk);
                    }
                }
            }
            else
            {
                if (carry != null)
                {
                    // The input ended exactly on a line break, so nothing is pending and carry is
                    // emptied.
                    carry.Clear();
                }
            }
        }

        public static bool IsEmptyString(string value)
        {
            return value == null || !(value.Length > 0);
        }

        public static string FormatErrorMessage(int code, string message)
        {
            // Joins the description and the message with one space. Codes missing from
            // GetErrorDescription, such as 109 or 144 thrown in this class, give an empty
            // description, so the result then begins with that space.
            return GetErrorDescription(code) + " " + message;
        }

        public static string GetErrorDescription(int code)
        {
            // Maps error codes to short fixed texts; any code not listed gives an empty string,
            // not an exception.
            switch (code)
            {
                case 105:
                    return "Cannot decode PGP Packet.";
                case 106:
                    return "Cannot encode PGP Packet.";
                case 107:
                    return "Unknown PGP Packet tag.";
                case 112:
                    return "Feature not supported.";
                case 113:
                    return "Secret data was not encrypted.";
                case 101:
                    return "Cannot decode ASCII Armor data.";
                case 102:
                    return "Unknown ASCII Armor data type.";
                case 103:
                    return "Checksum failed.";
                case 104:
                    return "Unknown ASCII Armor header.";
                case 114:
                    return "Cannot find the key.";
                case 121:
                    return "Invalid UserId.";
                case 122:
                    return "Invalid passphrase.";
                case 123:
                    return "Data encryption failed.";
                case 120:
                    return "Cannot create signature.";
                case 128:
                    return "Invalid key usage.";
                case 129:
                    return "Component is busy.";
                case 111:
                    return "Internal error.";
                case 131:
                    return "Data is not compressed.";
                case 141:
                    return "No input data.";
                case 130:
                    return "Cannot decrypt data.";
                default:
                    return "";
            }
        }

        public static void AppendBigEndianValue(TextBuffer output, long value, int byteCount)
        {
            // Appends exactly byteCount bytes, written by StringUtil.WriteBigEndian starting at
            // offset 0 of a fresh array.
            byte[] array = new byte[byteCount];
            StringUtil.WriteBigEndian(value, array, 0, byteCount);
            output.AppendBytes(array);
        }

        public static int ReadBigEndianValue(byte[] data, int offset, int byteCount)
        {
            return StringUtil.ReadBigEndian(data, offset, byteCount);
        }

        public static void AppendEncodedString(TextBuffer output, byte[] data, int offset, int length)
        {
            output.Append(StringUtil.DecodeString(data, offset, length));
        }

        public static void AppendStringBytes(TextBuffer output, string value)
        {
            output.AppendBytes(StringUtil.EncodeString(value));
        }

        public static void GetFileNameOnly(string path, TextBuffer output)
        {
            // Keeps only the last path segment, as System.IO.Path.GetFileName returns it,
            // replacing output's contents.
            output.Set(System.IO.Path.GetFileName(path));
        }

        public static bool IsBitSet(byte value, int bit)
        {
            // Bits count from 0 at the lowest bit, so IsBitSet(64, 6) is true.
            return (value & (1 << bit)) != 0;
        }

        public static void CopyBytes(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int length)
        {
            HashtableHelper.CopyBytes(source, sourceOffset, destination, destinationOffset, length);
        }

        public static int GetMinimum(int first, int second)
        {
            if (first >= second)
            {
                return second;
            }
            return first;
        }

        public static void ConvertCharset(TextBuffer buffer, string fromCharset, string toCharset)
        {
            // An empty buffer is left alone. A missing charset name stands for the default
            // encoding's WebName, and names equal ignoring case skip the work. Otherwise the bytes
            // are decoded with fromCharset and replaced by the text re-encoded with toCharset.
            if (buffer.Length() <= 0)
            {
                return;
            }
            if (StringUtil.IsNullOrEmpty(fromCharset))
            {
                fromCharset = StringUtil.GetDefaultEncoding().WebName;
            }
            if (StringUtil.IsNullOrEmpty(toCharset))
            {
                toCharset = StringUtil.GetDefaultEncoding().WebName;
            }
            if (StringUtil.EqualsIgnoreCase(fromCharset, toCharset))
            {
                return;
            }
            string text = StringUtil.DecodeWithCharset(buffer.GetBytes(), fromCharset);
            buffer.SetBytes(StringUtil.EncodeWithCharset(text, toCharset));
        }

        public static int GetSymmetricKeySize(int algorithm)
        {
            // Key sizes in bits per symmetric id, read by CreateSymmetricAlgorithm. Id 0 and
            // unlisted ids such as 5 or 6 give 0.
            switch (algorithm)
            {
                case 0:
                    return 0;
                case 1:
                    return 128;
                case 2:
                    return 192;
                case 3:
                    return 128;
                case 4:
                    return 128;
                case 7:
                    return 128;
                case 8:
                    return 192;
                case 9:
                    return 256;
                case 10:
                    return 256;
                default:
                    return 0;
            }
        }

        public static bool ContainsByte(byte[] data, int length, byte value)
        {
            // Null data or a length of zero or less gives false; only the first length bytes are
            // scanned.
            if (data == null || length <= 0)
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                if (data[i] == value)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsAlphanumeric(char c)
        {
            // Only ASCII letters and digits count; accented letters and other Unicode letters give
            // false.
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }
            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }
            if (c >= '0' && c <= '9')
            {
                return true;
            }
            return false;
        }

        public static int GetCurveIdFromOid(byte[] oid)
        {
            // Six curves are recognized, with ids 0, 1, 2, 3, 5 and 10. An OID not among them
            // gives -1, whereas GetCurveOid throws code 144 for an unknown id.
            if (StringUtil.BytesEqual(OpenPgpConstants.PrimeCurveOid, oid))
            {
                return 0;
            }
            if (StringUtil.BytesEqual(OpenPgpConstants.SecP384r1Oid, oid))
            {
                return 1;
            }
            if (StringUtil.BytesEqual(OpenPgpConstants.SecP521r1Oid, oid))
            {
                return 2;
            }
            if (StringUtil.BytesEqual(OpenPgpConstants.Ed25519Oid, oid))
            {
                return 3;
            }
            if (StringUtil.BytesEqual(OpenPgpConstants.Curve25519Oid, oid))
            {
                return 5;
            }
            if (StringUtil.BytesEqual(OpenPgpConstants.SecP256k1Oid, oid))
            {
                return 10;
            }
            return -1;
        }

        public static byte[] GetCurveOid(int curve)
        {
            // The reverse of GetCurveIdFromOid for the same six ids, returning the matching
            // OpenPgpConstants array.
            if (curve == 0)
            {
                return OpenPgpConstants.PrimeCurveOid;
            }
            if (curve == 1)
            {
                return OpenPgpConstants.SecP384r1Oid;
            }
            if (curve == 2)
            {
                return OpenPgpConstants.SecP521r1Oid;
            }
            if (curve == 3)
            {
                return OpenPgpConstants.Ed25519Oid;
            }
            if (curve == 5)
            {
                return OpenPgpConstants.Curve25519Oid;
            }
            if (curve == 10)
            {
                return OpenPgpConstants.SecP256k1Oid;
            }
            throw new EngineException(144, "Unknown ecc algorithm: " + curve + ".");
        }

        public static int GetEccKeySize(int curve)
        {
            // Bit sizes for curves 0, 1, 2, 3 and 10. VerifySignature and ComputeSignature divide
            // the result by 8 to get the minimum hash length. Curve 5 is not listed and throws
            // code 144 here.
            if (curve == 0)
            {
                return 256;
            }
            if (curve == 1)
            {
                return 384;
            }
            if (curve == 2)
            {
                return 512;
            }
            if (curve == 3)
            {
                return 256;
            }
            if (curve == 10)
            {
                return 256;
            }
            throw new EngineException(144, "Unknown algorithm: " + curve + ".");
        }

        public static string GetSignatureTypeDescription(int type)
        {
            // Fixed English text per signature type; an unknown type gets a marker string rather
            // than an exception.
            switch (type)
            {
                case 0:
                    return "Signature of a binary document";
                case 1:
                    return "Signature of a canonical text document";
                case 2:
                    return "Standalone signature";
                case 16:
                    return "Generic certification of a User ID and Public-Key packet";
                case 17:
                    return "Persona certification of a User ID and Public-Key packet";
                case 18:
                    return "Casual certification of a User ID and Public-Key packet";
                case 19:
                    return "Positive certification of a User ID and Public-Key packet";
                case 24:
                    return "Subkey Binding Signature";
                case 25:
                    return "Primary Key Binding Signature";
                case 31:
                    return "Signature directly on a key";
                case 32:
                    return "Key revocation signature";
                case 40:
                    return "Subkey revocation signature";
                case 48:
                    return "Certification revocation signature";
                case 64:
                    return "Timestamp signature";
                case 80:
                    return "Third-Party Confirmation signature";
                default:
                    return "Unsupported Signature Type!!!";
            }
        }

        public static string GetPacketTypeDescription(int type)
        {
            // Fixed English text per packet tag, the value GetPacketTag extracts; unknown tags get
            // a marker string.
            switch (type)
            {
                case 1:
                    return "Public-Key Encrypted Session Key Packet";
                case 2:
                    return "Signature Packet";
                case 3:
                    return "Symmetric-Key Encrypted Session Key Packet";
                case 4:
                    return "One-Pass Signature Packet";
                case 5:
                    return "Secret-Key Packet";
                case 6:
                    return "Public-Key Packet";
                case 7:
                    return "Secret-Subkey Packet";
                case 8:
                    return "Compressed Data Packet";
                case 9:
                    return "Symmetrically Encrypted Data Packet";
                case 10:
                    return "Marker Packet (Obsolete Literal Packet)";
                case 11:
                    return "Literal Data Packet";
                case 12:
                    return "Trust Packet";
                case 13:
                    return "User ID Packet";
                case 14:
                    return "Public-Subkey Packet";
                case 17:
                    return "User Attribute Packet";
                case 18:
                    return "Symmetrically Encrypted Integrity Protected Data Packet";
                case 19:
                    return "Modification Detection Code Packet";
                default:
                    return "UNKNOWN Packet!!!";
            }
        }

        public static string GetSubpacketTypeDescription(int type)
        {
            // Fixed English text per subpacket type. Types 11, 21 and 22 are the same three that
            // FormatAlgorithmList knows how to expand.
            switch (type)
            {
                case 2:
                    return "Signature Creation Time";
                case 3:
                    return "Signature Expiration Time";
                case 4:
                    return "Exportable Certification";
                case 5:
                    return "Trust Signature";
                case 6:
                    return "Regular Expression";
                case 7:
                    return "Revocable";
                case 9:
                    return "Key Expiration Time";
                case 10:
                    return "Placeholder for backward compatibility";
                case 11:
                    return "Preferred Symmetric Algorithms";
                case 12:
                    return "Revocation Key";
                case 16:
                    return "Issuer";
                case 20:
                    return "Notation Data";
                case 21:
                    return "Preferred Hash Algorithms";
                case 22:
                    return "Preferred Compression Algorithms";
                case 23:
                    return "Key Server Preferences";
                case 24:
                    return "Preferred Key Server";
                case 25:
                    return "Primary User ID";
                case 26:
                    return "Policy URI";
                case 27:
                    return "Key Flags";
                case 28:
                    return "Signer's User ID";
                case 29:
                    return "Reason for Revocation";
                case 30:
                    return "Features";
                case 31:
                    return "Signature Target";
                case 32:
                    return "Embedded Signature";
                case 33:
                    return "Issuer Fingerprint";
                default:
                    return "UNKNOWN Subpacket!!!";
            }
        }

        /// <summary>
        /// An empty name gives the first entry of OpenPgpConstants.HashAlgorithmIds. Other
        /// names are compared in upper case, and anything unknown throws code 126.
        /// </summary>
        public static byte GetHashAlgorithmId(string name)
        {
            if (IsEmptyString(name))
            {
                return OpenPgpConstants.HashAlgorithmIds[0];
            }
            TextBuffer buffer = new TextBuffer();
            buffer.Set(name);
            buffer.ToUpperCase();
            if (buffer.IsEqual("MD5"))
            {
                return 1;
            }
            if (buffer.IsEqual("SHA1"))
            {
                return 2;
            }
            if (buffer.IsEqual("RIPEMD160"))
            {
                return 3;
            }
            if (buffer.IsEqual("SHA256"))
            {
                return 8;
            }
            if (buffer.IsEqual("SHA384"))
            {
                return 9;
            }
            if (buffer.IsEqual("SHA512"))
            {
                return 10;
            }
            if (buffer.IsEqual("SHA224"))
            {
                return 11;
            }
            throw new EngineException(126, "Unknown hash: " + name + ".");
        }

        public static bool IsRsaAlgorithm(int algorithm)
        {
            // True only for ids 1, 2 and 3. Id 255, which GetPublicKeyAlgorithmId returns for
            // RSA-LEGACY, is excluded.
            if (algorithm != 1)
            {
                if (algorithm != 2)
                {
                    return algorithm == 3;
                }
                return true;
            }
            return true;
        }

        public static byte GetPublicKeyAlgorithmId(string name)
        {
            // An empty or null name gives 1 (RSA). Matching ignores case, so rsa sign-only and RSA
            // SIGN-ONLY both give 3. Unknown names throw code 109.
            if (IsEmptyString(name))
            {
                return 1;
            }
            TextBuffer buffer = new TextBuffer();
            buffer.Set(name);
            buffer.ToUpperCase();
            if (buffer.IsEqual("RSA"))
            {
                return 1;
            }
            if (buffer.IsEqual("RSA-LEGACY"))
            {
                return 255;
            }
            if (buffer.IsEqual("RSA ENCRYPT-ONLY"))
            {
                return 2;
            }
            if (buffer.IsEqual("RSA SIGN-ONLY"))
            {
                return 3;
            }
            if (buffer.IsEqual("ELGAMAL"))
            {
                return 16;
            }
            if (buffer.IsEqual("DSA"))
            {
                return 17;
            }
            if (buffer.IsEqual("ECDH"))
            {
                return 18;
            }
            if (buffer.IsEqual("ECDSA"))
            {
                return 19;
            }
            if (buffer.IsEqual("EDDSA"))
            {
                return 22;
            }
            throw new EngineException(109, "Unknown public-key algorithm: " + name + ".");
        }

        public static byte GetSubkeyAlgorithm(byte primaryAlgorithm, string algorithmName, int usage)
        {
            // Usage bits: 2 means sign, 32 means authenticate, and 4 or 8 means encrypt.
            bool canSign = (usage & 2) != 0;
            bool canAuthenticate = (usage & 32) != 0;
            bool canEncrypt = (usage & 12) != 0 || (usage & 4) != 0 || (usage & 8) != 0;
            if (IsEmptyString(algorithmName))
            {
                // With no name given, a subkey that must both sign or authenticate and also
                // encrypt becomes RSA (1), as does any subkey under an RSA primary. Under a DSA
                // primary, signing or authenticating gives DSA and anything else gives ElGamal
                // (16), so usage 0 gives 16. Under ECDSA or EdDSA, encryption gives ECDH (18);
                // otherwise the primary's own id is returned.
                if (((canSign | canAuthenticate) && canEncrypt) || IsRsaAlgorithm(primaryAlgorithm))
                {
                    return 1;
                }
                if (primaryAlgorithm == 17)
                {
                    if (canAuthenticate || canSign)
                    {
                        return 17;
                    }
                    return 16;
                }
                else if (primaryAlgorithm == 19 || primaryAlgorithm == 22)
                {
                    if (canEncrypt)
                    {
                        return 18;
                    }
                    return primaryAlgorithm;
                }
            }
            // Primaries not handled above fall through with an empty name, which maps to 1 and
            // passes the check below. A named algorithm is checked by usage alone, with flags 0:
            // usage 12 with DSA fails because DSA cannot encrypt, and throws code 144.
            byte algorithm = GetPublicKeyAlgorithmId(algorithmName);
            if (!IsKeyUsageCompatible(algorithm, 0, canEncrypt, canSign | canAuthenticate))
            {
                TextBuffer message = new TextBuffer();
                message.AppendFormat("Provided subkey options are incompatible: Usage - 0x%02X, Algorithm - %s", new object[]
                {
                    usage,
                    algorithmName
                });
                throw new EngineException(144, message.GetString());
            }
            return algorithm;
        }

        public static bool IsKeyUsageCompatible(int algorithm, int flags, bool needsEncryption, bool needsSigning)
        {
            // Nonzero flags decide by their bits alone: encryption needs bit 4 or 8, and signing
            // needs bit 2. With flags 0 the algorithm id decides. DSA, RSA sign-only, ECDSA and
            // EdDSA cannot encrypt; ElGamal, RSA encrypt-only and ECDH cannot sign. Example: flags
            // 0, algorithm 16, needsSigning gives false.
            if (flags > 0)
            {
                if (needsEncryption && (flags & 4) == 0 && (flags & 8) == 0)
                {
                    return false;
                }
                if (needsSigning && (flags & 2) == 0)
                {
                    return false;
                }
            }
            else
            {
                if (needsEncryption && (algorithm == 17 || algorithm == 3 || algorithm == 19 || algorithm == 22))
                {
                    return false;
                }
                if (needsSigning && (algorithm == 16 || algorithm == 2 || algorithm == 18))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsCurveValidForAlgorithm(int algorithm, int curve)
        {
            // ECDSA accepts curves 0, 1, 2 and 10; EdDSA accepts 3 and 4; ECDH accepts 5, 6, 0, 1,
            // 2 and 10. Every other algorithm id gives false.
            if (algorithm == 19 && (curve == 0 || curve == 1 || curve == 2 || curve == 10))
            {
                return true;
            }
            if (algorithm == 22 && (curve == 3 || curve == 4))
            {
                return true;
            }
            if (algorithm == 18 && (curve == 5 || curve == 6 || curve == 0 || curve == 1 || curve == 2 || curve == 10))
            {
                return true;
            }
            return false;
        }

        public static int GetSubkeyCurveId(byte primaryAlgorithm, string primaryCurve, string algorithmName, string curveName)
        {
            // -1 means no usable curve and leads to the code-144 exception at the end. An explicit
            // curve name takes priority, but an unknown name, or one not valid for the named
            // algorithm, leaves -1.
            int curve = -1;
            if (!IsEmptyString(curveName))
            {
                curve = GetCurveId(curveName);
                if (!IsEmptyString(algorithmName) && !IsCurveValidForAlgorithm(GetPublicKeyAlgorithmId(algorithmName), curve))
                {
                    curve = -1;
                }
            }
            else
            {
                // With no curve name but an algorithm name: ECDSA defaults to 0, EdDSA to 3, and
                // ECDH takes the primary's curve, or 0 when that is empty. Any other named
                // algorithm, such as RSA, leaves -1 and throws.
                if (!IsEmptyString(algorithmName))
                {
                    byte algorithm = GetPublicKeyAlgorithmId(algorithmName);
                    if (algorithm == 19)
                    {
                        return 0;
                    }
                    if (algorithm == 22)
                    {
                        return 3;
                    }
                    if (algorithm == 18)
                    {
                        if (IsEmptyString(primaryCurve))
                        {
                            return 0;
                        }
                        curve = GetCurveId(primaryCurve);
                    }
                }
                else if (primaryAlgorithm == 19)
                {
                    // With neither name given, an ECDSA primary passes on its own curve, or 0 when
                    // that is empty.
                    if (IsEmptyString(primaryCurve))
                    {
                        return 0;
                    }
                    curve = GetCurveId(primaryCurve);
                }
                else
                {
                    if (primaryAlgorithm == 22)
                    {
                        // An EdDSA primary gives 5 when its curve is empty, and a primary on curve
                        // 3 is moved to 5, so an Ed25519 primary gets a Curve25519 subkey. Any
                        // other primary gives 0. A primary curve name GetCurveId does not know
                        // ends in the exception.
                        if (IsEmptyString(primaryCurve))
                        {
                            return 5;
                        }
                        curve = GetCurveId(primaryCurve);
                        if (curve == 3)
                        {
                            curve = 5;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            if (curve == -1)
            {
                TextBuffer message = new TextBuffer();
                message.AppendFormat("Provided subkey options are incompatible: Algorithm - %s, Curve - %s", new object[]
                {
                    algorithmName,
                    curveName
                });
                throw new EngineException(144, message.GetString());
            }
            return curve;
        }

        public static int ValidateCurveForAlgorithm(byte algorithm, string curveName)
        {
            int curve = -1;
            // ECDSA with no curve name defaults to 0, and EdDSA defaults to 3. After the lookup,
            // ECDSA accepts 0, 1, 2 and 10, while EdDSA accepts only 3.
            if (algorithm == 19)
            {
                if (IsEmptyString(curveName))
                {
                    return 0;
                }
                curve = GetCurveId(curveName);
            }
            else if (algorithm == 22)
            {
                if (IsEmptyString(curveName))
                {
                    return 3;
                }
                curve = GetCurveId(curveName);
            }
            if (algorithm == 19)
            {
                if (curve == 0 || curve == 1 || curve == 2 || curve == 10)
                {
                    return curve;
                }
            }
            else if (curve == 3)
            {
                return curve;
            }
            TextBuffer message = new TextBuffer();
            message.Set("The curve '");
            message.Append(curveName);
            message.Append("' is unsupported for PublicKeyAlgorithm '");
            message.Append(GetPublicKeyAlgorithmName(algorithm));
            message.Append("'.");
            throw new EngineException(144, message.GetString());
        }

        public static int GetCurveId(string name)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.Set(name);
            // Lowercasing makes matching case-insensitive, so Ed25519 and ED25519 both give 3.
            // Unknown names give -1 instead of throwing.
            buffer.ToLowerCase();
            if (buffer.IsEqual("secp256r1"))
            {
                return 0;
            }
            if (buffer.IsEqual("secp384r1"))
            {
                return 1;
            }
            if (buffer.IsEqual("secp521r1"))
            {
                return 2;
            }
            if (buffer.IsEqual("ed25519"))
            {
                return 3;
            }
            if (buffer.IsEqual("curve25519"))
            {
                return 5;
            }
            if (buffer.IsEqual("secp256k1"))
            {
                return 10;
            }
            return -1;
        }

        public static string GetCurveName(int curve)
        {
            // The reverse of GetCurveId for the six known ids; unknown ids give an empty string.
            // Ids 3 and 5 come back in mixed case, which GetCurveId still accepts because it
            // lowercases.
            switch (curve)
            {
                case 0:
                    return "secp256r1";
                case 1:
                    return "secp384r1";
                case 2:
                    return "secp521r1";
                case 3:
                    return "Ed25519";
                case 5:
                    return "Curve25519";
                case 10:
                    return "secp256k1";
                default:
                    return "";
            }
        }

        /// <summary>
        /// An empty name gives the first entry of OpenPgpConstants.SymmetricAlgorithmIds. Both
        /// "TRIPLEDES"/"3DES" and "CAST5"/"CAST" are accepted as aliases.
        /// </summary>
        public static byte GetSymmetricAlgorithmId(string name)
        {
            if (IsEmptyString(name))
            {
                return OpenPgpConstants.SymmetricAlgorithmIds[0];
            }
            TextBuffer buffer = new TextBuffer();
            buffer.Set(name);
            buffer.ToUpperCase();
            if (buffer.IsEqual("PLAINTEXT"))
            {
                return 0;
            }
            if (buffer.IsEqual("IDEA"))
            {
                return 1;
            }
            if (buffer.IsEqual("TRIPLEDES") || buffer.IsEqual("3DES"))
            {
                return 2;
            }
            if (buffer.IsEqual("CAST5") || buffer.IsEqual("CAST"))
            {
                return 3;
            }
            if (buffer.IsEqual("BLOWFISH"))
            {
                return 4;
            }
            if (buffer.IsEqual("AES128"))
            {
                return 7;
            }
            if (buffer.IsEqual("AES192"))
            {
                return 8;
            }
            if (buffer.IsEqual("AES256"))
            {
                return 9;
            }
            if (buffer.IsEqual("TWOFISH"))
            {
                return 10;
            }
            throw new EngineException(109, "Unknown symmetric algorithm: " + name + ".");
        }

        public static void AppendExpirationTime(uint seconds, long creationTime, TextBuffer output)
        {
            // Zero seconds means no expiration and appends nothing. Otherwise the seconds are
            // scaled to milliseconds in 64-bit arithmetic and added to creationTime, so 86400
            // seconds shows a time one day after creation.
            if (seconds != 0u)
            {
                AppendFormattedTime(creationTime + (uint)seconds * 1000L, "dd-MMM-yyyy HH:mm:ss", output);
            }
        }

        public static void AppendFormattedTime(long milliseconds, string format, TextBuffer output)
        {
            // Converts the milliseconds back to a date through ToDateStamper, then formats it with
            // the given pattern and appends the text.
            output.Append(DateStamper.Format(ToDateStamper(milliseconds).ToDateTime(), format));
        }

        public static void AppendKeyId(byte[] keyId, int length, TextBuffer output)
        {
            output.Append(StringUtil.ToHex(StringUtil.GetTail(8, keyId, true)));
        }

        public static void SetHexBytes(string hex, TextBuffer output)
        {
            // Appends rather than replaces: the hex text is decoded, left-padded through
            // StringUtil.PadLeft(8, ...), then added to output.
            output.AppendBytes(StringUtil.PadLeft(8, StringUtil.FromHex(hex)));
        }

        public static string GetLiteralFormatName(int format)
        {
            // Maps literal-data format bytes to display names; an unknown byte gets a marker
            // string.
            switch (format)
            {
                case 98:
                    return "Binary";
                case 116:
                    return "Text";
                case 117:
                    return "UTF8";
                case 108:
                    return "Local";
                default:
                    return "Unsupported Literal Format!!!";
            }
        }

        public static void AppendKeyFlags(int flags, TextBuffer output)
        {
            // Each set bit adds a phrase ending in a comma and space. Bits 4 and 8 share one
            // phrase, and bit 64 adds none. The last two characters are removed only if something
            // was added, so flags 3 gives Certifying other Certificates, Signing Emails and Files,
            // and flags 0 leaves output as it was.
            int startLength = output.Length();
            if ((flags & 1) != 0)
            {
                output.Append("Certifying other Certificates, ");
            }
            if ((flags & 2) != 0)
            {
                output.Append("Signing Emails and Files, ");
            }
            if ((flags & 4) != 0 || (flags & 8) != 0)
            {
                output.Append("Encrypting Emails and Files, ");
            }
            if ((flags & 16) != 0)
            {
                output.Append("Split Key, ");
            }
            if ((flags & 32) != 0)
            {
                output.Append("Authenticate against Servers, ");
            }
            if ((flags & 128) != 0)
            {
                output.Append("Group Key, ");
            }
            if (output.Length() > startLength)
            {
                output.Keep(0, output.Length() - 2);
            }
        }

        public static int GetHashDigestBits(int algorithm)
        {
            // Digest sizes in bits for the seven known hash ids; SelectHashAlgorithm compares
            // these against its minimum. Unknown ids throw code 126.
            switch (algorithm)
            {
                case 1:
                    return 128;
                case 2:
                    return 160;
                case 3:
                    return 160;
                case 8:
                    return 256;
                case 9:
                    return 384;
                case 10:
                    return 512;
                case 11:
                    return 224;
                default:
                    throw new EngineException(126, "Unknown hash: " + GetHashAlgorithmName(algorithm) + ".");
            }
        }

        public static string GetHashAlgorithmName(int algorithm)
        {
            // Names returned here, once uppercased, match what GetHashAlgorithmId accepts, so each
            // listed id converts to a name and back to the same id.
            switch (algorithm)
            {
                case 1:
                    return "MD5";
                case 2:
                    return "SHA1";
                case 3:
                    return "RIPEMD160";
                case 8:
                    return "SHA256";
                case 9:
                    return "SHA384";
                case 10:
                    return "SHA512";
                case 11:
                    return "SHA224";
                default:
                    return "Unsupported Hash Algorithm!!!";
            }
        }

        public static string GetPublicKeyAlgorithmName(int algorithm)
        {
            // Uppercasing these names gives exactly the strings GetPublicKeyAlgorithmId matches,
            // including RSA-LEGACY for 255, so listed ids convert to names and back.
            switch (algorithm)
            {
                case 1:
                    return "RSA";
                case 2:
                    return "RSA Encrypt-Only";
                case 3:
                    return "RSA Sign-Only";
                case 16:
                    return "ElGamal";
                case 17:
                    return "DSA";
                case 18:
                    return "ECDH";
                case 19:
                    return "ECDSA";
                case 22:
                    return "EdDSA";
                case 255:
                    return "RSA-Legacy";
                default:
                    return "Unsupported public-key Algorithm!!!";
            }
        }

        public static byte GetCompressionAlgorithmId(string name)
        {
            // An empty name gives the first entry of OpenPgpConstants.CompressionAlgorithmIds.
            // NONE and UNCOMPRESSED both give 0, matching ignores case, and unknown names throw
            // code 109.
            if (IsEmptyString(name))
            {
                return OpenPgpConstants.CompressionAlgorithmIds[0];
            }
            TextBuffer buffer = new TextBuffer();
            buffer.Set(name);
            buffer.ToUpperCase();
            if (buffer.IsEqual("NONE") || buffer.IsEqual("UNCOMPRESSED"))
            {
                return 0;
            }
            if (buffer.IsEqual("ZIP"))
            {
                return 1;
            }
            if (buffer.IsEqual("ZLIB"))
            {
                return 2;
            }
            if (buffer.IsEqual("BZIP2"))
            {
                return 3;
            }
            throw new EngineException(109, "Unknown compression algorithm: " + name + ".");
        }

        public static string GetCompressionAlgorithmName(int algorithm)
        {
            // Uncompressed and BZip2, once uppercased, are among the spellings
            // GetCompressionAlgorithmId accepts, so these names convert back to their ids.
            switch (algorithm)
            {
                case 0:
                    return "Uncompressed";
                case 1:
                    return "ZIP";
                case 2:
                    return "ZLIB";
                case 3:
                    return "BZip2";
                default:
                    return "UNKNOWN Compression Algorithm!!!";
            }
        }

        public static string GetSymmetricAlgorithmName(int algorithm)
        {
            // Also feeds the factory calls in CreateSymmetricAlgorithm and its FIPS message.
            // Uppercased, each listed name matches GetSymmetricAlgorithmId.
            switch (algorithm)
            {
                case 0:
                    return "Plaintext";
                case 1:
                    return "IDEA";
                case 2:
                    return "TripleDES";
                case 3:
                    return "CAST5";
                case 4:
                    return "Blowfish";
                case 7:
                    return "AES128";
                case 8:
                    return "AES192";
                case 9:
                    return "AES256";
                case 10:
                    return "Twofish";
                default:
                    return "UNKNOWN Symmetric-Key Algorithm!!!";
            }
        }

        public static string FormatAlgorithmList(int subpacketType, byte[] algorithms)
        {
            TextBuffer buffer = new TextBuffer();
            // Only subpacket types 11, 21 and 22 are formatted. Each byte is turned into a name by
            // the matching table and the names are joined with comma and space, with no trailing
            // separator: type 21 with bytes 8 and 2 gives SHA256, SHA1. Any other type returns an
            // empty string, and a null array fails on its Length.
            int count = algorithms.Length;
            int i;
            switch (subpacketType)
            {
                case 11:
                    i = 0;
                    while (i < count)
                    {
                        buffer.Append(GetSymmetricAlgorithmName(algorithms[i]));
                        buffer.Append((i == count - 1) ? "" : ", ");
                        i++;
                    }
                    break;
                case 21:
                    i = 0;
                    while (i < count)
                    {
                        buffer.Append(GetHashAlgorithmName(algorithms[i]));
                        buffer.Append((i == count - 1) ? "" : ", ");
                        i++;
                    }
                    break;
                case 22:
                    i = 0;
                    while (i < count)
                    {
                        buffer.Append(GetCompressionAlgorithmName(algorithms[i]));
                        buffer.Append((i == count - 1) ? "" : ", ");
                        i++;
                    }
                    break;
                default:
                    return "";
            }
            return buffer.GetString();
        }

        /// <summary>
        /// Runs after the field initializers, so libraryVersion already exists when it is set here.
        /// It sets the base for the trim limit to 4, assigns the public table, and gives the
        /// version its starting text.
        /// </summary>
        static PgpHelper()
        {
            ScratchBlockCount = 4;
            Crc24Table = new int[]
            {
                0,
                8801531,
                9098509,
                825846,
                9692897,
                1419802,
                1651692,
                10452759,
                10584377,
                2608578,
                2839604,
                11344079,
                3303384,
                11807523,
                12104405,
                4128302,
                12930697,
                4391538,
                5217156,
                13227903,
                5679208,
                13690003,
                14450021,
                5910942,
                6606768,
                14844747,
                15604413,
                6837830,
                16197969,
                7431594,
                8256604,
                16494759,
                840169,
                9084178,
                8783076,
                18463,
                10434312,
                1670131,
                1434117,
                9678590,
                11358416,
                2825259,
                2590173,
                10602790,
                4109873,
                12122826,
                11821884,
                3289031,
                13213536,
                5231515,
                4409965,
                12912278,
                5929345,
                14431610,
                13675660,
                5693559,
                6823513,
                15618722,
                14863188,
                6588335,
                16513208,
                8238147,
                7417269,
                16212302,
                1680338,
                10481449,
                9664223,
                1391140,
                9061683,
                788936,
                36926,
                8838341,
                12067563,
                4091408,
                3340262,
                11844381,
                2868234,
                11372785,
                10555655,
                2579964,
                14478683,
                5939616,
                5650518,
                13661357,
                5180346,
                13190977,
                12967607,
                4428364,
                8219746,
                16457881,
                16234863,
                7468436,
                15633027,
                6866552,
                6578062,
                14816117,
                1405499,
                9649856,
                10463030,
                1698765,
                8819930,
                55329,
                803287,
                9047340,
                11858690,
                3325945,
                4072975,
                12086004,
                2561507,
                10574104,
                11387118,
                2853909,
                13647026,
                5664841,
                5958079,
                14460228,
                4446803,
                12949160,
                13176670,
                5194661,
                7454091,
                16249200,
                16476294,
                8201341,
                14834538,
                6559633,
                6852199,
                15647388,
                3360676,
                11864927,
                12161705,
                4185682,
                10527045,
                2551230,
                2782280,
                11286707,
                9619101,
                1346150,
                1577872,
                10379115,
                73852,
                8875143,
                9172337,
                899466,
                16124205,
                7357910,
                8182816,
                16421083,
                6680524,
                14918455,
                15678145,
                6911546,
                5736468,
                13747439,
                14507289,
                5968354,
                12873461,
                4334094,
                5159928,
                13170435,
                4167245,
                12180150,
                11879232,
                3346363,
                11301036,
                2767959,
                2532769,
                10545498,
                10360692,
                1596303,
                1360505,
                9604738,
                913813,
                9157998,
                8856728,
                92259,
                16439492,
                8164415,
                7343561,
                16138546,
                6897189,
                15692510,
                14936872,
                6662099,
                5986813,
                14488838,
                13733104,
                5750795,
                13156124,
                5174247,
                4352529,
                12855018,
                2810998,
                11315341,
                10498427,
                2522496,
                12124823,
                4148844,
                3397530,
                11901793,
                9135439,
                862644,
                110658,
                8912057,
                1606574,
                10407765,
                9590435,
                1317464,
                15706879,
                6940164,
                6651890,
                14889737,
                8145950,
                16384229,
                16161043,
                7394792,
                5123014,
                13133629,
                12910283,
                4370992,
                14535975,
                5997020,
                5707818,
                13718737,
                2504095,
                10516836,
                11329682,
                2796649,
                11916158,
                3383173,
                4130419,
                12143240,
                8893606,
                129117,
                876971,
                9121104,
                1331783,
                9576124,
                10389322,
                1625009,
                14908182,
                6633453,
                6925851,
                15721184,
                7380471,
                16175372,
                16402682,
                8127489,
                4389423,
                12891860,
                13119266,
                5137369,
                13704398,
                5722165,
                6015427,
                14517560
            };
            libraryVersion.Set("IPWorks OpenPGP 2020");
        }
    }
}
