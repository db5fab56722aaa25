/*
 * Holds the key-management and content-encryption settings of an encrypted-token header and turns
 * them into header fields. Each algorithm is kept as an integer code. Private Parse and ToName
 * helpers map between these codes and the identifier constants: an unmatched name gives -1 and an
 * unmatched code gives an empty string. The constructor calls Reset, so a new header starts with
 * every field empty and both codes at 0. WriteHeaderFields is the output path and emits only
 * fields that hold a value. ReadEcJwk and WriteEcPublicJwk convert between an EC JWK and an
 * ElGamalKey, storing the curve as a small code in the key's bit-length slot.
 */
using Core;
namespace Ibe200.Database
{
    internal class JweHeader : HeaderHelper
    {
        /// <summary>
        /// Key-management codes. Each value must agree with its identifier constant and with the
        /// branches in ParseKeyAlgorithm, KeyAlgorithmToName and the Is...KeyAlgorithm checks, so
        /// adding an algorithm means editing all of them together.
        /// </summary>
        public const int KeyAlgUnknown = -1;
        public const int KeyAlgRsa15 = 0;
        public const int KeyAlgRsaOaep = 1;
        public const int KeyAlgRsaOaep256 = 2;
        public const int KeyAlgA128Kw = 3;
        public const int KeyAlgA192Kw = 4;
        public const int KeyAlgA256Kw = 5;
        public const int KeyAlgDirect = 6;
        public const int KeyAlgEcdhEs = 7;
        public const int KeyAlgEcdhEsA128Kw = 8;
        public const int KeyAlgEcdhEsA192Kw = 9;
        public const int KeyAlgEcdhEsA256Kw = 10;
        public const int KeyAlgA128GcmKw = 11;
        public const int KeyAlgA192GcmKw = 12;
        public const int KeyAlgA256GcmKw = 13;
        public const int KeyAlgPbes2Hs256A128Kw = 14;
        public const int KeyAlgPbes2Hs384A192Kw = 15;
        public const int KeyAlgPbes2Hs512A256Kw = 16;
        public const string KeyAlgRsa15Id = "RSA1_5";
        public const string KeyAlgRsaOaepId = "RSA-OAEP";
        public const string KeyAlgRsaOaep256Id = "RSA-OAEP-256";
        public const string KeyAlgA128KwId = "A128KW";
        public const string KeyAlgA192KwId = "A192KW";
        public const string KeyAlgA256KwId = "A256KW";
        public const string KeyAlgDirectId = "dir";
        public const string KeyAlgEcdhEsId = "ECDH-ES";
        public const string KeyAlgEcdhEsA128KwId = "ECDH-ES+A128KW";
        public const string KeyAlgEcdhEsA192KwId = "ECDH-ES+A192KW";
        public const string KeyAlgEcdhEsA256KwId = "ECDH-ES+A256KW";
        public const string KeyAlgA128GcmKwId = "A128GCMKW";
        public const string KeyAlgA192GcmKwId = "A192GCMKW";
        public const string KeyAlgA256GcmKwId = "A256GCMKW";
        public const string KeyAlgPbes2Hs256A128KwId = "PBES2-HS256+A128KW";
        public const string KeyAlgPbes2Hs384A192KwId = "PBES2-HS384+A192KW";
        public const string KeyAlgPbes2Hs512A256KwId = "PBES2-HS512+A256KW";
        /// <summary>
        /// Content-encryption codes. They are kept in step with ParseEncAlgorithm,
        /// EncAlgorithmToName, GetDefaultKeySize and the IsGcm/IsCbc checks.
        /// </summary>
        public const int EncAlgUnknown = -1;
        public const int EncAlgA128CbcHs256 = 0;
        public const int EncAlgA192CbcHs384 = 1;
        public const int EncAlgA256CbcHs512 = 2;
        public const int EncAlgA128Gcm = 3;
        public const int EncAlgA192Gcm = 4;
        public const int EncAlgA256Gcm = 5;
        public const string EncA128CbcHs256Id = "A128CBC-HS256";
        public const string EncA192CbcHs384Id = "A192CBC-HS384";
        public const string EncA256CbcHs512Id = "A256CBC-HS512";
        public const string EncA128GcmId = "A128GCM";
        public const string EncA192GcmId = "A192GCM";
        public const string EncA256GcmId = "A256GCM";
        private int keyAlgorithm;
        private int encAlgorithm;
        /// <summary>
        /// Iteration count emitted as p2c. A value of 0 or below leaves the field out of the
        /// header.
        /// </summary>
        private int pbes2Count;
        /// <summary>
        /// Explicit key size. A value of 0 or below makes GetKeySize fall back to the size implied
        /// by encAlgorithm.
        /// </summary>
        private int keySize;
        /// <summary>
        /// Written verbatim as zip whenever it is non-empty.
        /// </summary>
        private TextBuffer zip = new TextBuffer();
        /// <summary>
        /// Holds raw bytes, because the text setters may store decoded base64. WriteHeaderFields
        /// base64-encodes these bytes again on output.
        /// </summary>
        private TextBuffer apu = new TextBuffer();
        private TextBuffer apv = new TextBuffer();
        /// <summary>
        /// This header owns the key object. SetEphemeralKey copies into it, while GetEphemeralKey
        /// returns this same instance, so changes made through the returned key affect the header.
        /// </summary>
        private ElGamalKey ephemeralKey = new ElGamalKey();
        /// <summary>
        /// Salt bytes, emitted base64-encoded as p2s when non-empty.
        /// </summary>
        private ByteBuffer2 p2s = new ByteBuffer2();
        public JweHeader()
        {
            Reset();
        }
        public int GetKeyAlgorithm()
        {
            return keyAlgorithm;
        }
        /// <summary>
        /// Returns an empty string for any code outside 0..16, including -1.
        /// </summary>
        public string GetKeyAlgorithmName()
        {
            return KeyAlgorithmToName(keyAlgorithm);
        }
        public void SetKeyAlgorithm(int value)
        {
            keyAlgorithm = value;
        }
        /// <summary>
        /// A name that matches none of the identifiers stores -1, which IsUnknownKeyAlgorithm then
        /// reports.
        /// </summary>
        public void SetKeyAlgorithmName(string value)
        {
            keyAlgorithm = ParseKeyAlgorithm(value);
        }
        public void SetZip(string value)
        {
            zip.SetText(value);
        }
        public string GetZip()
        {
            return zip.GetText();
        }
        /// <summary>
        /// A value starting with [b64] or [B64] is stored as the bytes decoded from the rest of the
        /// string. Any other value is stored as the text itself.
        /// </summary>
        public void SetApuText(string value)
        {
            SetTextOrBase64(value, apu);
        }
        public void SetApuBytes(byte[] value)
        {
            apu.SetBytes(value);
        }
        public byte[] GetApuBytes()
        {
            return apu.GetBytes();
        }
        public string GetApuText()
        {
            return apu.GetText();
        }
        public void SetApvText(string value)
        {
            SetTextOrBase64(value, apv);
        }
        public void SetApvBytes(byte[] value)
        {
            apv.SetBytes(value);
        }
        public byte[] GetApvBytes()
        {
            return apv.GetBytes();
        }
        public string GetApvText()
        {
            return apv.GetText();
        }
        /// <summary>
        /// Reads relative to the parser's current XPath, so the parser must already point at the
        /// JWK object.
        /// </summary>
        public void ReadEphemeralKeyJson(JsonParser parser)
        {
            ReadEcJwk(parser, ephemeralKey);
        }
        public void SetEphemeralKey(ElGamalKey key)
        {
            ephemeralKey.CopyFromKey(key);
        }
        /// <summary>
        /// Builds a separate key that holds only the curve code, x and y. This keeps the ephemeral
        /// key's d value away from WriteEcPublicJwk, which emits d only when the key it receives
        /// has a private part.
        /// </summary>
        public void WriteEphemeralKey(TextBuffer output)
        {
            ElGamalKey publicKey = new ElGamalKey();
            publicKey.SetBitLength(ephemeralKey.GetBitLength());
            byte[] x = ephemeralKey.GetGenerator();
            publicKey.SetGeneratorRange(x, 0, x.Length);
            byte[] y = ephemeralKey.GetPublicValue();
            publicKey.SetPublicValueRange(y, 0, y.Length);
            WriteEcPublicJwk(publicKey, output);
        }
        public ElGamalKey GetEphemeralKey()
        {
            return ephemeralKey;
        }
        public void SetP2s(byte[] value)
        {
            p2s.SetBytes(value);
        }
        public byte[] GetP2s()
        {
            return p2s.GetBytes();
        }
        public void SetPbes2Count(int value)
        {
            pbes2Count = value;
        }
        public int GetPbes2Count()
        {
            return pbes2Count;
        }
        public void SetEncAlgorithmName(string value)
        {
            // An unknown name stores -1. GetEncAlgorithmName then returns an empty string, and
            // WriteHeaderFields leaves out enc.
            SetEncAlgorithm(ParseEncAlgorithm(value));
        }
        public void SetEncAlgorithm(int value)
        {
            encAlgorithm = value;
        }
        public int GetEncAlgorithm()
        {
            return encAlgorithm;
        }
        public string GetEncAlgorithmName()
        {
            return EncAlgorithmToName(encAlgorithm);
        }
        /// <summary>
        /// Both codes return to 0 rather than -1. Right after a reset the names therefore read
        /// RSA1_5 and A128CBC-HS256, not empty.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            zip.Clear();
            apu.Clear();
            apv.Clear();
            ephemeralKey.Reset();
            p2s.Clear();
            pbes2Count = 0;
            keyAlgorithm = 0;
            encAlgorithm = 0;
            keySize = 0;
        }
        public int GetKeySize()
        {
            // For example, with keySize 0 and encAlgorithm 4, the result is the default of 24.
            if (keySize <= 0)
            {
                return GetDefaultKeySize();
            }
            return keySize;
        }
        /// <summary>
        /// CBC codes 0, 1 and 2 give 32, 48 and 64, which is twice the GCM value for the same AES
        /// size. GCM codes 3, 4 and 5 give 16, 24 and 32. Any other code, including -1, gives 16.
        /// </summary>
        public int GetDefaultKeySize()
        {
            int algorithm = encAlgorithm;
            if (algorithm == 0)
            {
                return 32;
            }
            if (algorithm == 1)
            {
                return 48;
            }
            if (algorithm == 2)
            {
                return 64;
            }
            if (algorithm == 3)
            {
                return 16;
            }
            if (algorithm == 4)
            {
                return 24;
            }
            if (algorithm != 5)
            {
                return 16;
            }
            return 32;
        }
        public void SetKeySize(int value)
        {
            keySize = value;
        }
        /// <summary>
        /// True for codes 14 to 16.
        /// </summary>
        public bool IsPbes2KeyAlgorithm()
        {
            if (keyAlgorithm != KeyAlgPbes2Hs256A128Kw)
            {
                return keyAlgorithm == KeyAlgPbes2Hs384A192Kw || keyAlgorithm == KeyAlgPbes2Hs512A256Kw;
            }
            return true;
        }
        public bool IsDirectKeyAlgorithm()
        {
            return keyAlgorithm == 6;
        }
        /// <summary>
        /// True for codes 0 to 2.
        /// </summary>
        public bool IsRsaKeyAlgorithm()
        {
            if (keyAlgorithm != 0 && keyAlgorithm != 1)
            {
                return keyAlgorithm == 2;
            }
            return true;
        }
        /// <summary>
        /// True for codes 7 to 10, which covers ECDH-ES with and without a key-wrap step.
        /// </summary>
        public bool IsEcdhEsKeyAlgorithm()
        {
            if (keyAlgorithm != 7 && keyAlgorithm != 8 && keyAlgorithm != 9)
            {
                return keyAlgorithm == KeyAlgEcdhEsA256Kw;
            }
            return true;
        }
        /// <summary>
        /// True for codes 3 to 5, the plain AES key wraps. The GCM wraps are checked separately by
        /// IsAesGcmKeyWrap.
        /// </summary>
        public bool IsAesKeyWrap()
        {
            if (keyAlgorithm != 3 && keyAlgorithm != 4)
            {
                return keyAlgorithm == 5;
            }
            return true;
        }
        public bool IsAesGcmKeyWrap()
        {
            if (keyAlgorithm != KeyAlgA128GcmKw && keyAlgorithm != KeyAlgA192GcmKw)
            {
                return keyAlgorithm == KeyAlgA256GcmKw;
            }
            return true;
        }
        public bool IsUnknownKeyAlgorithm()
        {
            return keyAlgorithm == -1;
        }
        public bool IsGcmEncryption()
        {
            if (encAlgorithm != 3 && encAlgorithm != 4)
            {
                return encAlgorithm == 5;
            }
            return true;
        }
        public bool IsCbcEncryption()
        {
            if (encAlgorithm != 0 && encAlgorithm != 1)
            {
                return encAlgorithm == 2;
            }
            return true;
        }
        public bool IsUnknownEncryption()
        {
            return encAlgorithm == -1;
        }
        /// <summary>
        /// The order of the AddField calls fixes the field order: alg, enc, zip, epk, apu, apv,
        /// p2c, p2s. alg is always added, even when its name is empty. Every later field is added
        /// only when it holds a value.
        /// </summary>
        protected internal override void WriteHeaderFields(ObjectList fields)
        {
            // One scratch buffer is shared by every optional field. That is why each branch clears
            // it before writing.
            TextBuffer buffer = new TextBuffer();
            HeaderHelper.AddField(fields, "alg", GetKeyAlgorithmName(), 2);
            string value = GetEncAlgorithmName();
            if (!StringUtil.IsNullOrEmpty(value))
            {
                HeaderHelper.AddField(fields, "enc", value, 2);
            }
            if (zip.Length() > 0)
            {
                HeaderHelper.AddField(fields, "zip", zip.GetText(), 2);
            }
            // The test is on the public part only, so a key that holds just private data adds no
            // epk.
            if (!ephemeralKey.IsPublicEmpty())
            {
                buffer.Clear();
                WriteEphemeralKey(buffer);
                // The epk text is a whole JSON object, and p2c's text is digits. Both are passed
                // with a different final argument than the string-valued fields.
                HeaderHelper.AddField(fields, "epk", buffer.GetText(), 0);
            }
            if (apu.Length() > 0)
            {
                buffer.Clear();
                // The bytes are encoded up to the buffer's Length, not the length of the array
                // returned by GetBytes.
                Base64Encoder.Encode(apu.GetBytes(), 0, apu.Length(), buffer);
                HeaderHelper.AddField(fields, "apu", buffer.GetText(), 2);
            }
            if (apv.Length() > 0)
            {
                buffer.Clear();
                Base64Encoder.Encode(apv.GetBytes(), 0, apv.Length(), buffer);
                HeaderHelper.AddField(fields, "apv", buffer.GetText(), 2);
            }
            // A count of 0, which is the value after Reset, leaves p2c out.
            if (pbes2Count > 0)
            {
                buffer.Clear();
                buffer.AppendInt(pbes2Count);
                HeaderHelper.AddField(fields, "p2c", buffer.GetText(), 3);
            }
            if (p2s.Length() > 0)
            {
                buffer.Clear();
                Base64Encoder.Encode(p2s.GetBytes(), 0, p2s.Length(), buffer);
                HeaderHelper.AddField(fields, "p2s", buffer.GetText(), 2);
            }
        }
        public override object Clone()
        {
            return MemberwiseClone();
        }
        /// <summary>
        /// Curve codes 0, 1, 2 and 10 map to P-256, P-384, P-521 and secp256k1. Any other code
        /// throws EngineException 101 before anything is written. Members are emitted in the order
        /// kty, crv, x, y, then d. The result is appended to output, and output is not cleared
        /// first.
        /// </summary>
        public static void WriteEcPublicJwk(ElGamalKey key, TextBuffer output)
        {
            int curve = key.GetBitLength();
            string curveName;
            if (curve == 0)
            {
                curveName = "P-256";
            }
            else if (curve == 1)
            {
                curveName = "P-384";
            }
            else if (curve == 2)
            {
                curveName = "P-521";
            }
            else if (curve == 10)
            {
                curveName = "secp256k1";
            }
            else
            {
                throw new EngineException(101, "Invalid EC curve.");
            }
            // The parser object is used here only as a JSON writer. GetOutput returns the object
            // text built between StartObject and EndObject.
            JsonParser writer = new JsonParser(null, new object());
            writer.StartObject();
            writer.WriteProperty("kty", "EC", 2);
            writer.WriteProperty("crv", curveName, 2);
            TextBuffer encoded = new TextBuffer();
            // x comes from the key's generator slot, y from its public-value slot and d from its
            // prime slot. ReadEcJwk fills the same slots.
            byte[] x = key.GetGenerator();
            Base64Encoder.Encode(x, 0, x.Length, encoded);
            writer.WriteProperty("x", encoded.GetText(), 2);
            byte[] y = key.GetPublicValue();
            encoded.Clear();
            Base64Encoder.Encode(y, 0, y.Length, encoded);
            writer.WriteProperty("y", encoded.GetText(), 2);
            // d is written only when the key has a private part. WriteEphemeralKey avoids this by
            // passing a key built from x and y alone.
            if (!key.IsPrivateEmpty())
            {
                byte[] d = key.GetPrime();
                encoded.Clear();
                Base64Encoder.Encode(d, 0, d.Length, encoded);
                writer.WriteProperty("d", encoded.GetText(), 2);
            }
            writer.EndObject();
            output.AppendText(writer.GetOutput());
        }
        /// <summary>
        /// Builds a DOM from the JSON text and points the XPath at the root object. ReadEcJwk can
        /// then walk that object's members.
        /// </summary>
        public static void ParseEcJwk(string json, ElGamalKey key)
        {
            JsonParser parser = new JsonParser(null, new object());
            parser.SetInputMode(3);
            parser.SetInput(json);
            parser.SetBuildDom(true);
            parser.Parse();
            parser.SetXPath("$");
            ReadEcJwk(parser, key);
        }
        /// <summary>
        /// Visits the children of the current element by position until TryXPath fails. Names it
        /// does not recognise are skipped. A crv value outside the four known names leaves the
        /// key's curve code unchanged. The parser's XPath is restored on exit, and the buffers that
        /// held decoded key bytes are wiped.
        /// </summary>
        public static void ReadEcJwk(JsonParser parser, ElGamalKey key)
        {
            TextBuffer savedPath = new TextBuffer();
            savedPath.SetText(parser.GetXPath());
            TextBuffer decoded = new TextBuffer();
            TextBuffer path = new TextBuffer();
            // The first child is reached with [1]. Each later step goes back up with ../ before
            // selecting the next position.
            int index = 1;
            TextBuffer name = new TextBuffer();
            TextBuffer value = new TextBuffer();
            path.SetText("[1]");
            bool found = parser.TryXPath(path.GetText());
            while (found)
            {
                // Trace: after [1] is read, index becomes 2 and the next path is ../[2]. After
                // that comes ../[3], and so on, until no member exists at that position.
                index++;
                name.SetText(parser.GetElementName());
                value.SetText(parser.GetElementValue());
                if (name.IsEqual("kty"))
                {
                    if (!value.IsEqual("EC"))
                    {
                        // A kty other than EC ends the walk. Members read before it stay in the
                        // key, and the restore and wipe after the loop still run.
                        break;
                    }
                }
                else if (name.IsEqual("crv"))
                {
                    if (value.IsEqual("P-256"))
                    {
                        key.SetBitLength(0);
                    }
                    else if (value.IsEqual("P-384"))
                    {
                        key.SetBitLength(1);
                    }
                    else if (value.IsEqual("P-521"))
                    {
                        key.SetBitLength(2);
                    }
                    else if (value.IsEqual("secp256k1"))
                    {
                        key.SetBitLength(10);
                    }
                }
                else if (name.IsEqual("x"))
                {
                    decoded.Clear();
                    Base64Encoder.Decode(value.GetText(), decoded);
                    key.SetGeneratorRange(decoded.GetBytes(), 0, decoded.Length());
                }
                else if (name.IsEqual("y"))
                {
                    decoded.Clear();
                    Base64Encoder.Decode(value.GetText(), decoded);
                    key.SetPublicValueRange(decoded.GetBytes(), 0, decoded.Length());
                }
                else if (name.IsEqual("d"))
                {
                    decoded.Clear();
                    Base64Encoder.Decode(value.GetText(), decoded);
                    key.SetPrimeRange(decoded.GetBytes(), 0, decoded.Length());
                }
                path.SetText("../[");
                path.AppendInt(index);
                path.AppendChar(']');
                found = parser.TryXPath(path.GetText());
            }
            // Restores the caller's position, so reading the key does not move the parser for
            // later lookups.
            parser.SetXPath(savedPath.GetText());
            // value and decoded may have held the private d, so they are wiped before they go out
            // of scope.
            value.Wipe();
            decoded.Wipe();
        }
        /// <summary>
        /// Compares the name against each identifier in code order and returns the first match. A
        /// name that matches none returns -1.
        /// </summary>
        private static int ParseKeyAlgorithm(string name)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.SetText(name);
            if (buffer.IsEqual(KeyAlgRsa15Id))
            {
                return 0;
            }
            if (buffer.IsEqual(KeyAlgRsaOaepId))
            {
                return 1;
            }
            if (buffer.IsEqual(KeyAlgRsaOaep256Id))
            {
                return 2;
            }
            if (buffer.IsEqual(KeyAlgA128KwId))
            {
                return 3;
            }
            if (buffer.IsEqual(KeyAlgA192KwId))
            {
                return 4;
            }
            if (buffer.IsEqual(KeyAlgA256KwId))
            {
                return 5;
            }
            if (buffer.IsEqual(KeyAlgDirectId))
            {
                return 6;
            }
            if (buffer.IsEqual(KeyAlgEcdhEsId))
            {
                return 7;
            }
            if (buffer.IsEqual(KeyAlgEcdhEsA128KwId))
            {
                return 8;
            }
            if (buffer.IsEqual(KeyAlgEcdhEsA192KwId))
            {
                return 9;
            }
            if (buffer.IsEqual(KeyAlgEcdhEsA256KwId))
            {
                return KeyAlgEcdhEsA256Kw;
            }
            if (buffer.IsEqual(KeyAlgA128GcmKwId))
            {
                return KeyAlgA128GcmKw;
            }
            if (buffer.IsEqual(KeyAlgA192GcmKwId))
            {
                return KeyAlgA192GcmKw;
            }
            if (buffer.IsEqual(KeyAlgA256GcmKwId))
            {
                return KeyAlgA256GcmKw;
            }
            if (buffer.IsEqual(KeyAlgPbes2Hs256A128KwId))
            {
                return KeyAlgPbes2Hs256A128Kw;
            }
            if (buffer.IsEqual(KeyAlgPbes2Hs384A192KwId))
            {
                return KeyAlgPbes2Hs384A192Kw;
            }
            if (buffer.IsEqual(KeyAlgPbes2Hs512A256KwId))
            {
                return KeyAlgPbes2Hs512A256Kw;
            }
            return -1;
        }
        /// <summary>
        /// Inverse of ParseKeyAlgorithm. Any code outside 0..16 returns an empty string.
        /// </summary>
        private static string KeyAlgorithmToName(int algorithm)
        {
            int num = algorithm;
            if (num == 0)
            {
                return KeyAlgRsa15Id;
            }
            if (num == 1)
            {
                return KeyAlgRsaOaepId;
            }
            if (num == 2)
            {
                return KeyAlgRsaOaep256Id;
            }
            if (num == 3)
            {
                return KeyAlgA128KwId;
            }
            if (num == 4)
            {
                return KeyAlgA192KwId;
            }
            if (num == 5)
            {
                return KeyAlgA256KwId;
            }
            if (num == 6)
            {
                return KeyAlgDirectId;
            }
            if (num == 7)
            {
                return KeyAlgEcdhEsId;
            }
            if (num == 8)
            {
                return KeyAlgEcdhEsA128KwId;
            }
            if (num == 9)
            {
                return KeyAlgEcdhEsA192KwId;
            }
            if (num == 10)
            {
                return KeyAlgEcdhEsA256KwId;
            }
            if (num == 11)
            {
                return KeyAlgA128GcmKwId;
            }
            if (num == 12)
            {
                return KeyAlgA192GcmKwId;
            }
            if (num == 13)
            {
                return KeyAlgA256GcmKwId;
            }
            if (num == 14)
            {
                return KeyAlgPbes2Hs256A128KwId;
            }
            if (num == 15)
            {
                return KeyAlgPbes2Hs384A192KwId;
            }
            if (num != 16)
            {
                return "";
            }
            return KeyAlgPbes2Hs512A256KwId;
        }
        /// <summary>
        /// Compares the name against the six content-encryption identifiers. A name that matches
        /// none returns -1.
        /// </summary>
        private static int ParseEncAlgorithm(string name)
        {
            TextBuffer buffer = new TextBuffer();
            buffer.SetText(name);
            if (buffer.IsEqual(EncA128CbcHs256Id))
            {
                return 0;
            }
            if (buffer.IsEqual(EncA192CbcHs384Id))
            {
                return 1;
            }
            if (buffer.IsEqual(EncA256CbcHs512Id))
            {
                return 2;
            }
            if (buffer.IsEqual(EncA128GcmId))
            {
                return 3;
            }
            if (buffer.IsEqual(EncA192GcmId))
            {
                return 4;
            }
            if (buffer.IsEqual(EncA256GcmId))
            {
                return 5;
            }
            return -1;
        }
        /// <summary>
        /// Inverse of ParseEncAlgorithm. Codes outside 0..5 return an empty string, which makes
        /// WriteHeaderFields leave out enc.
        /// </summary>
        private static string EncAlgorithmToName(int algorithm)
        {
            int num = algorithm;
            if (num == 0)
            {
                return EncA128CbcHs256Id;
            }
            if (num == 1)
            {
                return EncA192CbcHs384Id;
            }
            if (num == 2)
            {
                return EncA256CbcHs512Id;
            }
            if (num == 3)
            {
                return EncA128GcmId;
            }
            if (num == 4)
            {
                return EncA192GcmId;
            }
            if (num != 5)
            {
                return "";
            }
            return EncA256GcmId;
        }
        /// <summary>
        /// Only the exact prefixes [b64] and [B64] are recognised. Both are 5 characters long,
        /// which is why Substring(5) strips them before the remainder is decoded into target,
        /// replacing the text stored a line earlier.
        /// </summary>
        private static void SetTextOrBase64(string value, TextBuffer target)
        {
            target.SetText(value);
            if (target.StartsWith("[b64]") || target.StartsWith("[B64]"))
            {
                TextBuffer encoded = new TextBuffer();
                encoded.SetText(target.Substring(5));
                target.Clear();
                Base64Encoder.Decode(encoded.GetText(), target);
            }
        }
    }
}
