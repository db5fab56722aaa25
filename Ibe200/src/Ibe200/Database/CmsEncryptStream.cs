/*
 * Wraps a source stream so that reading it yields a PKCS#7 enveloped-data encoding of the source
 * bytes. The bytes are encrypted under a random session key, and that key is in turn encrypted for
 * each recipient certificate. The constructor does all key work up front: it checks the
 * certificates, draws the IV and session key, and encrypts the key per recipient. It then builds
 * and encodes the envelope, cuts that encoding into a header and a footer, and creates the
 * symmetric encryptor. Each read that empties the output buffer drives EncryptNextBlock, which
 * emits the header, then the encrypted body as a run of octet strings, then the footer, with the
 * optional prefix encrypted ahead of the source data.
 */
using Core;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

#pragma warning disable 1591
namespace Ibe200.Database
{
    // encrypts the data of the underlying stream into a pkcs7 enveloped
    // data structure for one or more recipient certificates
    class CmsEncryptStream : Core.StreamHelper
    {
        public const int StatusPending = 0;
        public const int StatusComplete = 1;

        /// <summary>
        /// Created last in the constructor from the session key and IV; its InputBlockSize decides
        /// how many plaintext bytes EncryptNextBlock holds back each round.
        /// </summary>
        private ICryptoTransform _encryptor;

        private ILogSink _logger;

        // the underlying stream holding the data to encrypt

        private Core.StreamHelper _source;

        // encrypted data ready to be returned

        private byte[] _buffer;

        /// <summary>
        /// _buffer, _position and _length form the output window that ReadByte and Read consume;
        /// once _position reaches _length, EncryptNextBlock replaces the window, and a _length of
        /// zero after that means the stream has ended.
        /// </summary>
        private int _position;
        private int _length;
        /// <summary>
        /// Plaintext held back from the previous round, or the prefix at first; it is copied to the
        /// front of the next 64 KB block and is what TransformFinalBlock pads and encrypts at the
        /// end.
        /// </summary>
        private byte[] _pending = new byte[0];
        private string _prefix = "";

        // encryption fields

        private byte[] _header;
        /// <summary>
        /// _header holds the encoded envelope up to where the content starts and _footer holds the
        /// rest; the body octet strings are emitted between the two.
        /// </summary>
        private byte[] _footer;
        /// <summary>
        /// Steps 0, 1, 2, 3 in EncryptNextBlock, matching StateHeader, StateBody, StateFooter and
        /// StateDone, though the switch uses the literal values; in state 3 no case matches, so the
        /// window stays empty and reads report the end.
        /// </summary>
        private int _state;
        private const int StateHeader = 0;
        private const int StateBody = 1;
        private const int StateFooter = 2;
        private const int StateDone = 3;
        /// <summary>
        /// Room for an octet-string header: one tag byte, one length byte, and up to four more
        /// length bytes in long form.
        /// </summary>
        private const int OctetHeaderReserve = 6;

        // create a new encryptor, key off certificates
        internal CmsEncryptStream(StreamHelper source, string prefix, ObjectList certificates,
                 int certificateCount, string algorithmOid, int keySize,
                 bool useOaep, string oaepHash, string mgfHash, string oaepParams,
                 int recipientIdType, ILogSink logger)
        {
            // save the underlying stream
            _source = source;
            _prefix = prefix;
            _logger = logger;

            // create an encrypted key for each recipient certificate
            Certificate2[] certs = new Certificate2[certificateCount];
            // Filled in the first loop only for certificates that pass the null and DSA checks; a
            // failing certificate throws before any key is encrypted.
            Asn1Element[] publicKeys = new Asn1Element[certificateCount];

            for (int i = 0; i < certificateCount; i++)
            {
                // A null entry is reported with a one-based number, so index 0 is "Certificate 1".
                if (certificates.Get(i) == null) {
                    throw new EngineException(ErrorCodes.ErrorCode202A,
                        "Certificate " + (i + 1) + " was null.");
                }

                // convert the recipient certficates to actual keys
                certs[i] = new Certificate2();
                certs[i].Decode(((CertificateHandle)certificates.Get(i)).GetEncoded());

                // Certificates whose public key algorithm is DSA are rejected here, before the IV
                // or session key is drawn.
                if (StringUtil.AreEqual(
                        certs[i].TbsCertificate.SubjectPublicKeyInfo.Algorithm.Algorithm.Value,
                        "1.2.840.10040.4.1"))
                {
                    throw new EngineException(ErrorCodes.ErrorCode199,
                        "The encryption certificate is a DSA certificate " +
                        "and cannot be used for encryption. Please specify " +
                        "an RSA certificate.");
                }
                else
                {
                    publicKeys[i] = certs[i].TbsCertificate.SubjectPublicKeyInfo.PublicKey;
                }
            }

            // the initialization vector
            byte[] iv =
                new byte[algorithmOid.StartsWith("2.16.840.1.101.3.4.1",
                    StringComparison.Ordinal) ? 16 : 8];

            byte[][] encryptedKeys = new byte[certificateCount][];
            // update the allowable key lenghts as necessary
            if (algorithmOid.Equals("1.2.840.113549.3.7")) { keySize = 192; } // 3des
            else if (algorithmOid.Equals("1.3.14.3.2.7")) { keySize = 64; } // des
            else if (algorithmOid.Equals("1.2.840.113549.3.4")) { keySize = 128; } // rc4

            // The triple-DES, DES and RC4 OIDs override the caller's keySize with 192, 64 and 128
            // bits; any other size must be a whole number of bytes, so 256 passes and 100 throws
            // ErrorCode194.
            if (keySize % 8 != 0)
            {
                throw new EngineException(ErrorCodes.ErrorCode194, "Illegal encryption key size.");
            }

            // The bit size becomes a byte length, so 192 gives a 24-byte session key; this one key
            // is shared by all recipients.
            byte[] sessionKey = new byte[keySize / 8];
            RandomIntGenerator random = new RandomIntGenerator();
            // The IV is 16 bytes for OIDs under the prefix later mapped to AES and 8 bytes
            // otherwise; the IV and the session key come from the same generator.
            random.FillBytes(iv);

            random.FillBytes(sessionKey);
            // Starts empty and, once set from oaepParams, keeps that value for every later
            // recipient and for the OAEP parameters encoded below.
            byte[] label = ProcessorBase.EmptyBytes;

            for (int i = 0; i < certificateCount; i++)
            {
                object keyParams = null;

                // The choice between EC and RSA key parameters is made from the type of the
                // certificate's public key, not from the algorithm its issuer signed it with.
                if (KeyIdentifierHelper.GetSignatureAlgorithmName(
                        certs[i].TbsCertificate.SubjectPublicKeyInfo.Algorithm.Algorithm.Value).Contains("ECDSA"))
                {
                    EcSecretKey ecKey = new EcSecretKey();

                    // The curve comes from the key algorithm's parameters, read as an identifier,
                    // and the public key from the raw key bits.
                    ecKey.SetCurve(((Asn1Identifier)certs[i].TbsCertificate.SubjectPublicKeyInfo.Algorithm.Parameters).Value);
                    ecKey.SetPublicKey(publicKeys[i].Data);
                    keyParams = ecKey;
                }
                else
                {
                    // Any key whose type name does not contain ECDSA is read as an RSA modulus and
                    // exponent.
                    keyParams = new RSAParameters
                    {
                        Modulus = ((RsaPublicKey2)publicKeys[i]).Modulus.Data,
                        Exponent = ((RsaPublicKey2)publicKeys[i]).Exponent.Data
                    };
                }

                try
                {
                    // with oaep, the label is derived from the oaep
                    // parameters when they are given
                    if (useOaep && !StringUtil.IsNullOrEmpty(oaepParams))
                    {
                        LogMessage(logger, 2,
                          "OAEPParams: " + oaepParams,
                          "ENCRYPT");
                        // The label is a digest of the parameter string's bytes; without OAEP the
                        // parameters are not used for the label.
                        label = StringUtil.ComputeDigest(8, StringUtil.GetBytes(oaepParams));
                    }

                    if (StringUtil.IsNullOrEmpty(oaepHash))
                    {
                        // oaepHash defaults to "sha1" and mgfHash to oaepHash even without OAEP,
                        // and because the parameters are reassigned these defaults carry over to
                        // later recipients and to the OAEP block below.
                        oaepHash = "sha1";
                    }

                    if (StringUtil.IsNullOrEmpty(mgfHash))
                    {
                        mgfHash = oaepHash;
                    }

                    // Each recipient gets the same session key encrypted under its own public key.
                    encryptedKeys[i] =
                        CipherFactory.EncryptKey(keyParams, sessionKey, useOaep, label, oaepHash, mgfHash);
                }
                catch (CryptoException ex)
                {

                    // Only a CryptoException from key encryption is mapped to ErrorCode220; other
                    // exceptions pass through as thrown.
                    throw new EngineException(ex, ErrorCodes.ErrorCode220,
                                  "Unable to encrypt data");
                }
            }

            // write the pkcs7 enveloped data
            ContentInfo contentInfo = new ContentInfo();

            contentInfo.ContentType.Value = "1.2.840.113549.1.7.3";

            // the enveloped data structure
            EncryptedKeyBundle bundle = new EncryptedKeyBundle();
            bundle.BundleVersion.Number = 0;

            // now use the key to encrypt the session key for each recipient
            for (int i = 0; i < certificateCount; i++)
            {
                LogMessage(logger, 1,
                    "Encrypting with certificate: \"" +
                    KeyIdentifierHelper.FormatName(((CertificateHandle)certificates.Get(i)).GetSubject()) + "\"",
                    "ENCRYPT");

                // Each recipient entry carries its encrypted session key plus an identifier for
                // its certificate.
                PrivateKeyInfo recipient = new PrivateKeyInfo();
                recipient.PrivateKeyData.Data = encryptedKeys[i];

                // recipientIdType 0 selects the issuer name and serial number with version 0; any
                // other value selects the subject key identifier with version 2.
                if (recipientIdType == 0)
                {
                    recipient.Version.Number = 0; // issuer and serial

                    // write the rdn of the issuer of the certificate
                    recipient.RawPrivateKeyValue.RawName = certs[i].TbsCertificate.Issuer;
                    recipient.RawPrivateKeyValue.RawName.ParsedName = certs[i].TbsCertificate.Issuer.ParsedName;

                    recipient.RawPrivateKeyValue.RawValue = certs[i].TbsCertificate.SerialNumber;

                    recipient.RawPrivateKeyValue.RawValue.RawContent = certs[i].TbsCertificate.SerialNumber.Data;
                }
                else
                {
                    recipient.Version.Number = 2; // subject key id
                    recipient.ContextPrivateKeyValue.Data = ((CertificateHandle)certificates.Get(i)).GetSubjectKeyIdentifier();
                }

                // what encryption algorithm
                recipient.PrivateKeyAlgorithm.Algorithm.Value =
                    (useOaep ? "1.2.840.113549.1.1.7" : "1.2.840.113549.1.1.1");
                // NULL parameters are the default; with OAEP they are replaced below by the OAEP
                // parameter block.
                recipient.PrivateKeyAlgorithm.Parameters = new NullParameters();

                // the oaep parameters
                if (useOaep)
                {
                    RsaOaepParameters oaep = new RsaOaepParameters();

                    oaep.HashAlgorithm = new AlgorithmIdentifier();
                    // Both the OAEP hash and the mask-generation hash are written as digest OIDs,
                    // and the label computed above goes in as an octet string.
                    oaep.HashAlgorithm.Algorithm.Value = AlgorithmOids.GetDigestOid(oaepHash);

                    oaep.MaskGenAlgorithm = new PssParameters();

                    if (StringUtil.IsNullOrEmpty(mgfHash))
                    {
                        mgfHash = oaepHash;
                    }
                    oaep.MaskGenAlgorithm.HashAlgorithm.Algorithm.Value = AlgorithmOids.GetDigestOid(mgfHash);

                    oaep.PSourceAlgorithm = new AlgorithmIdentifier();
                    oaep.PSourceAlgorithm.Algorithm.Value = "1.2.840.113549.1.1.9";

                    Asn1OctetString labelString = new Asn1OctetString();

                    labelString.Data = label;
                    oaep.PSourceAlgorithm.Parameters = labelString;
                    recipient.PrivateKeyAlgorithm.Parameters = oaep;
                }

                bundle.PrivateKeys.AddChild(recipient);
            }

            bundle.PbeParameterSet.PbeAlgorithm.Value = "1.2.840.113549.1.7.1";
            // The content encryption algorithm is the caller's algorithmOid unchanged; its
            // parameters are chosen next.
            bundle.PbeParameterSet.KeyDerivation.Algorithm.Value = algorithmOid;

            // add the initialization vector to the content encryption
            // algorithm

            Asn1Element algorithmParams = null;

            // For RC2 the parameters carry both the IV and the key size; for every other cipher
            // they are the IV alone as an octet string.
            if (algorithmOid.Equals("1.2.840.113549.3.2"))
            {
                // rc2
                algorithmParams = new Rc2CbcParameters();
                ((Rc2CbcParameters)algorithmParams).InitializationVector.Data = iv;
                ((Rc2CbcParameters)algorithmParams).SetKeySize(keySize);
            }
            else
            {
                algorithmParams = new Asn1OctetString(iv);
            }

            // the rc4 parameters are required to be absent instead of null
            if (algorithmOid.Equals("1.2.840.113549.3.4"))
            {
                // For RC4 the parameters are marked absent, so the IV built above is not written
                // into the envelope.
                bundle.PbeParameterSet.KeyDerivation.Parameters.SetPresent(false);
            }
            else
            {
                bundle.PbeParameterSet.KeyDerivation.Parameters = algorithmParams;
            }

            contentInfo.Content.InnerValue = bundle;

            // log the recipients
            CmsDecryptStream.LogRecipients(logger, bundle, "ENCRYPT");

            // encode the structure
            EncodedOutput encoded = contentInfo.Encode();

            // split it into the header before and the footer after the content
            _header = StringUtil.SubArray(encoded.Bytes, 0, encoded.HeaderLength);
            // HeaderLength marks where the content begins: bytes before it are returned first by
            // EncryptNextBlock, and bytes from it onward are returned last, after all body octet
            // strings.
            _footer = StringUtil.SubArray(encoded.Bytes, encoded.HeaderLength, encoded.Bytes.Length - encoded.HeaderLength);

            // now finish up setting up the encryptor
            SymmetricAlgorithm cipher = null;

            try
            {
                // create the symmetric algorithm
                if (algorithmOid.Equals("1.2.840.113549.3.7"))
                {
                    // The cipher is picked by OID: triple DES, RC2, DES, RC4, or AES for the
                    // prefix checked below; any other OID throws ErrorCode194.
                    cipher = CipherFactory.CreateSymmetric("3des");
                }
                else if (algorithmOid.Equals("1.2.840.113549.3.2"))	// rc2
                {
                    cipher = CipherFactory.CreateSymmetric("rc2");
                }
                else if (algorithmOid.Equals("1.3.14.3.2.7"))	// des
                {
                    cipher = CipherFactory.CreateSymmetric("des");
                }
                else if (algorithmOid.Equals("1.2.840.113549.3.4"))	// rc 4
                {
                    cipher = CipherFactory.CreateSymmetric("rc4");
                }
                else if (algorithmOid.StartsWith("2.16.840.1.101.3.4.1",
                             StringComparison.Ordinal))
                {
                    cipher = CipherFactory.CreateSymmetric("aes");
                }
                else
                {
                    throw new EngineException(ErrorCodes.ErrorCode194,
                              "Unsupported encryption algorithm \"" +
                              algorithmOid + "\".");
                }

                LogMessage(logger, 1,
                    "Using encryption algorithm: \"" +
                    OidMap.ToAlgorithmName(algorithmOid) + "\"", "ENCRYPT");

                // set the padding mode to pkcs7
                CipherFactory.SetPadding(cipher, PaddingMode.PKCS7);

                // create the encryptor
                _encryptor = cipher.CreateEncryptor(sessionKey, iv);
            }
            catch (CryptoException)
            {

                // Only a CryptoException from cipher creation, padding or encryptor setup is
                // mapped to ErrorCode220; the unsupported-algorithm error propagates as thrown.
                throw new EngineException(ErrorCodes.ErrorCode220, "Unable to encrypt data");
            }
        }

        /// <summary>
        /// Returns the next output byte as 0 to 255, refilling the window when it is used up; once
        /// the footer has been consumed the refill leaves the window empty and -1 is returned.
        /// </summary>
        public override int ReadByte()
        {
            if (_position >= _length)
            {
                EncryptNextBlock();

                if (_length <= 0)
                {
                    return -1;
                }
            }

            return _buffer[_position++];
        }

        public override int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Keeps refilling until count bytes are copied; at the end of the stream it returns the
        /// number copied, which is 0 rather than -1 when nothing was left.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;

            while (total < count)
            {
                if (_position >= _length)
                {
                    EncryptNextBlock();
                }

                if (_length <= 0)
                {
                    break;
                }

                // Example: with count 100, total 40 and 30 bytes left in the window, the chunk is
                // 30, and the next pass refills.
                int chunk = Math.Min(count - total, _length - _position);

                ArrayCopyHelper.Copy(_buffer, _position, buffer, offset + total, chunk);

                total += chunk;
                _position += chunk;
            }

            return total;
        }

        public override int Available()
        {
            // Counts buffered output plus what the source reports; header, footer, octet-string
            // headers and padding still to come are not included.
            int available = (_length - _position) + _source.Available();

            if (available <= 0)
            {
                return 0;
            }

            return available;
        }

        public override void Close()
        {
            _source.Close();
        }

        // encrypt the next block of data
        private void EncryptNextBlock()
        {
            // Every call starts from an empty window, so a case that produces nothing leaves
            // _length at zero, which callers treat as the end.
            _position = _length = 0;

            switch (_state)
            {
                // State 0 returns a copy of the encoded header and moves to the body state; a
                // non-empty prefix is loaded into _pending so it is encrypted before the first
                // source byte.
                case 0:
                    // return the pkcs7 header to the stream caller
                    _buffer = StringUtil.Copy(_header);
                    _length = _buffer.Length;
                    _state = 1;

                    // data to be encrypted ahead of the payload
                    if (_prefix.Length > 0)
                    {
                        _pending = StringUtil.GetBytes(_prefix);
                    }
                    break;
                case 1:
                    // The block holds the held-back bytes first, then as many fresh source bytes
                    // as fit in the rest.
                    byte[] block = new byte[65536];
                    ArrayCopyHelper.Copy(_pending, 0, block, 0, _pending.Length);

                    // read some more data from the source
                    _length = _source.Read(block, _pending.Length,
                        block.Length - _pending.Length);

                    if (_length > 0)
                    {
                        // adjust the end pointer to compensate for the
                        // pending data
                        _length += _pending.Length;

                        // Example with a 16-byte block and empty _pending: reading 100 bytes gives
                        // remainder 4, so 96 bytes are encrypted and 4 held back; reading exactly
                        // 32 gives remainder 0, so a full 16 are held back and 16 encrypted. At
                        // least one byte is always held back for the final block.
                        int remainder = _length % _encryptor.InputBlockSize;
                        int keep = (remainder == 0 ? _encryptor.InputBlockSize : remainder);

                        _length -= keep;
                        _pending = StringUtil.SubArray(block, _length, keep);

                        // if there was more than the kept block,
                        // then encrypt it
                        if (_length > 0)
                        {
                            byte[] encrypted = new byte[_length];

                            try
                            {
                                // _length takes the count TransformBlock actually wrote, and that
                                // count sizes the octet string.
                                _length = _encryptor.TransformBlock(
                                    block, 0, _length, encrypted, 0);
                            }
                            catch (Exception ex)
                            {
                                // Failures in a body round map to ErrorCode220, unlike failures in
                                // the final block below.
                                throw new DbOperationException(
                                    ErrorCodes.ErrorCode220,
                                    "Unknown crypto error: " +
                                    EngineException.GetMessage(ex));
                            }

                            // save the encrypted data
                            _buffer = new byte[_length + OctetHeaderReserve];

                            // Each body round becomes one standalone octet string: its header goes
                            // at the start of _buffer and the ciphertext follows it.
                            int headerLength = WriteOctetStringHeader(_buffer, _length);

                            ArrayCopyHelper.Copy(encrypted, 0, _buffer, headerLength, _length);
                            _length += headerLength;
                        }
                        else
                        {
                            // Everything read is kept pending, so read again: an empty buffer
                            // would be taken for the end of the stream.
                            EncryptNextBlock();
                        }
                    }
                    else
                    {
                        // we have read all of the payload data, now
                        // encrypt the data that was kept back

                        // on exceptions, it could be the data itself is bad,
                        // put up a different error so the upper layers know
                        // not to try resending data and such.
                        try
                        {
                            // The held-back bytes are encrypted with the PKCS7 padding set in the
                            // constructor and wrapped in their own octet string.
                            byte[] finalBlock = _encryptor.TransformFinalBlock(
                                _pending, 0, _pending.Length);

                            _buffer = new byte[finalBlock.Length + OctetHeaderReserve];

                            int headerLength = WriteOctetStringHeader(_buffer, finalBlock.Length);

                            ArrayCopyHelper.Copy(finalBlock, 0, _buffer, headerLength, finalBlock.Length);
                            _length = headerLength + finalBlock.Length;
                            // Moving to state 2 means the next refill returns the footer.
                            _state = 2;
                        }
                        catch (Exception)
                        {
                            throw new DbOperationException(
                                ErrorCodes.ErrorCode192,
                                "Could not decode message.");
                        }
                    }
                    break;
                // State 2 returns the footer and moves to state 3, after which refills produce
                // nothing.
                case 2:
                    // return the pkcs7 footer
                    _buffer = StringUtil.Copy(_footer);
                    _length = _buffer.Length;
                    _state = 3;

                    LogMessage(_logger, 1,
                         "Encryption complete",
                         "INFO");
                    break;
            }
        }

        // write an octet string header for the given length
        private static int WriteOctetStringHeader(byte[] buffer, int length)
        {
            // Writes a DER octet-string tag and length at the start of the buffer and returns the
            // number of bytes written, from 2 to 6.
            int index = 0;

            // write the octet string header type and length
            buffer[index++] = 0x04;

            // Lengths below 128 use the one-byte short form.
            if (length < 128)
            {
                buffer[index++] = (byte)length;
            }
            else
            {
                int byteCount = 0;

                // byteCount ends as the position of the highest non-zero byte plus one: for 65520
                // (0xFFF0), bytes 0 and 1 are non-zero and byte 2 is zero, so byteCount is 2 and
                // the header is 04 82 FF F0, four bytes.
                for (int i = 0; i < 4; i++)
                {
                    if ((length >> (8 * i)) != 0)
                    {
                        byteCount = i + 1;
                    }
                }

                // The first length byte has its high bit set and holds the count of length bytes
                // that follow, most significant byte first.
                buffer[index++] = (byte)(byteCount | 0x80);

                for (int i = byteCount; i > 0; i--)
                {
                    buffer[index++] = (byte)((length >> (8 * (i - 1))) & 0xFF);
                }
            }

            return index;
        }

        /// <summary>
        /// A message is written only when a logger is present, enabled and set to at least the
        /// given level; with a null logger nothing happens.
        /// </summary>
        private static void LogMessage(ILogSink logger, int level, string message, string category)
        {
            if (logger != null && logger.GetLogLevel() >= level && logger.IsEnabled())
            {
                logger.Log(level, message, category);
            }
        }
    }
}
