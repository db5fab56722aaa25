/*
 * Unwraps an S/MIME-style message layer by layer and writes the innermost content to an output
 * stream. Input enters through ProcessMessage, which reads a whole stream, or through
 * ProcessInput, which is fed chunk by chunk. It then passes through four writer stages:
 * WriteSegment, WriteChunk, WriteRecord and WriteFrame. Each stage strips its layer's headers and
 * uses them to decide whether to start decryption, decompression or signature verification. The
 * shared _currentHeaders string carries the latest parsed header block between stages and is
 * cleared when a new layer starts, so the next stage sees only the headers found inside it. When
 * input ends, one finishing sequence completes the active layers, records cipher and signature
 * details, finalizes the optional digest and closes the output.
 */
using Core;
using System;
using System.Globalization;
using System.IO;

namespace Ibe200.Database
{
    /// <summary>
    /// Implements IBlockWriter and passes itself as an argument to the decryptor, decompressor and
    /// verifier it creates, so those processors hold a reference back to this writer.
    /// </summary>
    internal class SmimeDecoder : As2Component, IBlockWriter
    {
        /// <summary>
        /// Error code thrown when encryption or a signature is required but the message does not
        /// contain it.
        /// </summary>
        public const int ErrorUnexpectedMessage = 0x305;
        /// <summary>
        /// Channel names passed to the logger's LogData. InputTag receives the raw input and
        /// headers. DecryptTag, DecompressTag and VerifyTag receive the bytes that reach the stage
        /// after each layer. DebugTag receives read sizes and the markers around the decryptor's
        /// Finish call.
        /// </summary>
        public const string InputTag = ".input";
        public const string DecryptTag = ".decrypt";
        public const string DecompressTag = ".decompress";
        public const string VerifyTag = ".verify";
        public const string DebugTag = ".debug";
        /// <summary>
        /// Each byte is tested against this mask to find values of 128 or more, which lie outside
        /// 7-bit ASCII; MapOidToCipherName also compares a key size with it.
        /// </summary>
        public const int HighBitMask = 128;
        /// <summary>
        /// Limit for buffering in ExtractHeaders: once more than 4096 bytes have collected without
        /// a header terminator, the buffer is released as content unless its first line still
        /// parses as a header.
        /// </summary>
        public const int MaxBufferedBytes = 4096;

        bool _autoDetect;
        /// <summary>
        /// Selects the digest made over unsigned content in InitializeHash: 1 SHA-1, 2 MD5, 3
        /// SHA-224, 4 SHA-256, 5 SHA-384, 6 SHA-512. A value of 0 turns hashing off in WriteFrame
        /// and also switches which of GetDigestBytes and GetUnhashedBytes returns data.
        /// </summary>
        int _digestAlgorithm;
        bool _isCompressed;
        /// <summary>
        /// True when the compressed layer was found inside the signed content (by WriteRecord)
        /// rather than outside it (by WriteSegment). It decides which stage feeds the decompressor
        /// and at which point of the finishing sequence it is finished.
        /// </summary>
        bool _compressedInsideSignature;
        bool _decrypt;
        /// <summary>
        /// One flag per layer, set through MarkHeadersFound once that layer's header block has been
        /// stripped, so each stage calls ExtractHeaders only until its own headers are found.
        /// </summary>
        bool _decompressedHeadersFound;
        bool _decryptedHeadersFound;
        bool _verifiedHeadersFound;
        /// <summary>
        /// Makes sure the header block enters the hash only once, ahead of the first content bytes.
        /// </summary>
        bool _headersHashed;
        /// <summary>
        /// While still true at the first WriteFrame call, it keeps transfer decoding from being set
        /// up and makes that call wrap _output in a new OutputFileStream.
        /// </summary>
        bool _outputPending;
        bool _requireEncryption;
        bool _requireSignature;
        bool _signed;
        bool _usedFallbackKey;
        bool _compressWithoutHeaders;
        bool _strictVerification;
        bool _ignoreSigningTime;
        /// <summary>
        /// Collects bytes across calls until a header terminator is found; it is reset to null
        /// after each layer's headers are resolved, so the next layer starts with an empty buffer.
        /// </summary>
        ByteBuffer _headerBuffer;
        bool _unchunkTransfer;
        StreamHelper _output;
        /// <summary>
        /// Recipient and rollover certificates are read when a decryptor is created; the rollover
        /// certificate, when set, is always added as an extra recipient.
        /// </summary>
        CertificateHandle _recipientCertificate;
        ObjectList _certificates;
        CertificateHandle _rolloverCertificate;
        ObjectList _signerCertificates;
        HashProvider _hash;
        /// <summary>
        /// Layer processors, created lazily by the stages and finished in nesting order; a non-null
        /// reference means that layer is active.
        /// </summary>
        CmsDecryptStream _decryptor;
        DecompressingWriter _decompressor;
        MimeSignatureVerifier _verifier;
        /// <summary>
        /// Created by WriteFrame on its first call when the headers name the matching transfer
        /// encoding; once present, every later frame passes through them.
        /// </summary>
        Base64Decoder _base64Decoder;
        QuotedPrintableDecoder _quotedPrintableDecoder;
        bool _requireCertificate;
        bool _processAllRecipients;
        bool _verifyChain;
        ILogSink _logger;
        public const int DigestNone = 0;
        public const int DigestSha1 = 1;
        public const int DigestMd5 = 2;
        public const int DigestUnknown = -1;
        private int _outputBufferSize;
        /// <summary>
        /// Key size reported by the decryptor after Finish, combined with the cipher OID in
        /// GetCipherName.
        /// </summary>
        private int _keySizeBits;
        IBasicEvents _events;
        /// <summary>
        /// Handed to the verifier through SetDetachedContent when verification starts.
        /// </summary>
        StreamHelper _validationSink;
        private bool _allowMissingCerts;

        /// <summary>
        /// Chains to the full constructor with auto-detection and both requirement flags off.
        /// </summary>
        internal SmimeDecoder(IBasicEvents events, object owner, StreamHelper output)
            : this(events, owner, output, false, false, false)
        {
        }

        /// <summary>
        /// Chains to the full constructor with both requirement flags off.
        /// </summary>
        internal SmimeDecoder(IBasicEvents events, object owner, StreamHelper output, bool autoDetect)
            : this(events, owner, output, autoDetect, false, false)
        {
        }

        bool _createOutputFile = true;
        bool _checkNextStage = true;
        bool _strictDecryption = true;
        /// <summary>
        /// Raw digest, filled by FinishHash for unsigned content or taken from the verifier for
        /// signed content.
        /// </summary>
        byte[] _digest = new byte[0];
        string _originalHeaders = "";
        string _compressedHeaders = "";
        /// <summary>
        /// Header block most recently parsed by ExtractHeaders or set by WriteText. The stages
        /// search it case-insensitively when detecting layers, and it is reset to empty whenever a
        /// layer's processor is created.
        /// </summary>
        string _currentHeaders = "";
        /// <summary>
        /// Outer headers of an encrypted message, saved before _currentHeaders is cleared for the
        /// decrypted content.
        /// </summary>
        string _encryptedHeaders = "";
        string _cipherOid = "";
        string _cipherParameters = "";
        string _outputFileName = "";
        string _recipientCertName = "";
        string _recipientCertFile = "";
        string _signatureAlgorithm = "";
        string _signerCertFile = "";
        string _signatureHeaders = "";
        string _signedHeaders = "";
        string _signerKeyInfo = "";
        /// <summary>
        /// _transferDecoding allows Base64 and quoted-printable decoding at all, while the two
        /// check flags make WriteFrame test the headers only on its first call.
        /// </summary>
        bool _transferDecoding = true;
        bool _checkBase64 = true;
        bool _checkQuotedPrintable = true;
        /// <summary>
        /// Comma-separated names checked by CheckRequiredSignatureAlgorithms after verification; an
        /// empty value skips the check.
        /// </summary>
        string _requiredSignatureAlgorithms = "";

        /// <summary>
        /// Only this constructor stores settings. autoDetect lets header text switch on decryption
        /// and verification, while compression is detected from headers regardless. The two
        /// requirement flags make processing throw ErrorUnexpectedMessage when that layer is
        /// missing.
        /// </summary>
        internal SmimeDecoder(IBasicEvents events, object owner, StreamHelper output, bool autoDetect, bool requireEncryption, bool requireSignature)
            : base(owner)
        {
            _events = events;
            _output = output;
            _autoDetect = autoDetect;
            _requireEncryption = requireEncryption;
            _requireSignature = requireSignature;
        }

        public string GetRequiredSignatureAlgorithms()
        {
            return _requiredSignatureAlgorithms;
        }

        public void SetRequiredSignatureAlgorithms(string value)
        {
            _requiredSignatureAlgorithms = value;
        }

        public bool GetAllowMissingCerts()
        {
            return _allowMissingCerts;
        }

        public void SetAllowMissingCerts(bool value)
        {
            _allowMissingCerts = value;
        }

        /// <summary>
        /// Returns the Base64 form of _digest only when a digest algorithm is selected, and an
        /// empty array otherwise. GetUnhashedBytes below is the mirror image: it encodes _digest
        /// only when the algorithm is 0.
        /// </summary>
        public byte[] GetDigestBytes()
        {
            if (_digestAlgorithm == 0)
            {
                return new byte[0];
            }

            return StringUtil.Base64Encode(_digest, false);
        }

        public byte[] GetUnhashedBytes()
        {
            if (_digestAlgorithm != 0)
            {
                return new byte[0];
            }

            return StringUtil.Base64Encode(_digest, false);
        }

        /// <summary>
        /// InitializeHash, which creates the hash object, runs only when a decryption or
        /// decompression layer begins, so this value must be set before that point to take effect.
        /// </summary>
        public void SetDigestAlgorithm(int value)
        {
            _digestAlgorithm = value;
        }

        /// <summary>
        /// The certificate is stored for a decryptor created later. If a decryptor already exists,
        /// a non-null value is checked with IsSpecified and added to it as another recipient. Null
        /// only clears the stored field.
        /// </summary>
        public void SetRecipientCertificate(CertificateHandle value)
        {
            _recipientCertificate = value;
            if (_decryptor != null && value != null)
            {
                if (!value.IsSpecified())
                {
                    throw new EngineException(ErrorCodes.ErrorCode222, "No digital id was specified.");
                }
                _decryptor.AddRecipient(value);
            }
        }

        public void SetRolloverCertificate(CertificateHandle value)
        {
            _rolloverCertificate = value;
        }

        public string GetCompressedHeaders()
        {
            return _compressedHeaders;
        }

        /// <summary>
        /// The four output getters read from _output only when it is an OutputFileStream, which
        /// WriteFrame creates when output is pending; otherwise they return null or an empty
        /// string.
        /// </summary>
        public byte[] GetOutputBytes()
        {
            if (_output is OutputFileStream)
            {
                return ((OutputFileStream)_output).GetBytes();
            }

            return null;
        }

        public string GetOutputText()
        {
            if (_output is OutputFileStream)
            {
                return ((OutputFileStream)_output).GetText();
            }

            return "";
        }

        public string GetOutputFormat()
        {
            if (_output is OutputFileStream)
            {
                return ((OutputFileStream)_output).GetFormat();
            }

            return "";
        }

        public string GetOutputCharset()
        {
            if (_output is OutputFileStream)
            {
                return ((OutputFileStream)_output).GetCharset();
            }

            return "";
        }

        public void SetCreateOutputFile(bool value)
        {
            _createOutputFile = value;
        }

        public void SetOutputFileName(string value)
        {
            _outputFileName = value;
        }

        public void SetLogger(ILogSink value)
        {
            _logger = value;
        }

        public void SetDecryptionEnabled(bool value)
        {
            _decrypt = value;
        }

        public void SetCompressWithoutHeaders(bool value)
        {
            _compressWithoutHeaders = value;
        }

        public void SetStrictVerification(bool value)
        {
            _strictVerification = value;
        }

        public void SetIgnoreSigningTime(bool value)
        {
            _ignoreSigningTime = value;
        }

        public string GetEncryptedHeaderBlock()
        {
            return _encryptedHeaders;
        }

        public string GetCipherOid()
        {
            return _cipherOid;
        }

        /// <summary>
        /// Uses the OID and key size recorded after the decryptor finished, so the result is
        /// meaningful only after processing.
        /// </summary>
        public string GetCipherName()
        {
            return MapOidToCipherName(_cipherOid, _keySizeBits);
        }

        /// <summary>
        /// Uppercases the OID and compares it with fixed values. The first OID also needs a key
        /// size of 40, 64 or 128 to map; any unmatched input comes back as the uppercased OID. For
        /// example, that first OID with a 56-bit key returns "1.2.840.113549.3.2" unchanged.
        /// </summary>
        public static string MapOidToCipherName(string oid, int keySize)
        {
            oid = oid.ToUpper(CultureInfo.InvariantCulture);
            if (oid.Equals("1.2.840.113549.3.2") && keySize == 40)
            {
                return "RC2CBC40";
            }

            if (oid.Equals("1.2.840.113549.3.2") && keySize == 64)
            {
                return "RC2CBC64";
            }

            // HighBitMask is 128, so this is the 128-bit case.
            if (oid.Equals("1.2.840.113549.3.2") && keySize == HighBitMask)
            {
                return "RC2CBC128";
            }

            if (oid.Equals("2.16.840.1.101.3.4.1.2"))
            {
                return "AESCBC128";
            }

            if (oid.Equals("2.16.840.1.101.3.4.1.22"))
            {
                return "AESCBC192";
            }

            if (oid.Equals("2.16.840.1.101.3.4.1.42"))
            {
                return "AESCBC256";
            }

            if (oid.Equals("1.2.840.113549.3.7"))
            {
                return "3DES";
            }

            if (oid.Equals("1.3.14.3.2.7"))
            {
                return "DES";
            }

            return oid;
        }

        public string GetCipherParameters()
        {
            return _cipherParameters;
        }

        public string GetCurrentHeaders()
        {
            return _currentHeaders;
        }

        public void SetCheckNextStage(bool value)
        {
            _checkNextStage = value;
        }

        public void SetOutputPending(bool value)
        {
            _outputPending = value;
        }

        public void SetRecipientCertName(string value)
        {
            _recipientCertName = value;
        }

        public void SetRecipientCertFile(string value)
        {
            _recipientCertFile = value;
        }

        public string GetSignatureHeaders()
        {
            return _signatureHeaders;
        }

        public string GetSignedHeaders()
        {
            return _signedHeaders;
        }

        /// <summary>
        /// Setting this true makes WriteChunk start verification without looking for signature
        /// headers.
        /// </summary>
        public void SetSignatureDetected(bool value)
        {
            _signed = value;
        }

        /// <summary>
        /// Both verifier getters return null until a verifier has been created by WriteChunk.
        /// </summary>
        public CertificateHandle GetVerifierCertificate()
        {
            if (_verifier == null)
            {
                return null;
            }

            return _verifier.GetSignerCertificate();
        }

        /// <summary>
        /// Also pushes the list into an existing verifier, so certificates supplied after
        /// verification began still reach it.
        /// </summary>
        public void SetCertificates(ObjectList value)
        {
            _certificates = value;
            if (_verifier != null)
            {
                _verifier.SetSignerCertificates(value);
            }
        }

        /// <summary>
        /// Creates the list on first use, then goes through SetCertificates so any existing
        /// verifier receives the same list instance.
        /// </summary>
        public void AddCertificate(CertificateHandle certificate)
        {
            if (_certificates == null)
            {
                _certificates = new ObjectList();
            }

            _certificates.Add(certificate);
            SetCertificates(_certificates);
        }

        public ObjectList GetVerifierCertificates()
        {
            if (_verifier == null)
            {
                return null;
            }

            return _verifier.GetEmbeddedCertificates();
        }

        public string GetSignatureAlgorithm()
        {
            return _signatureAlgorithm;
        }

        public string GetSignerCertFile()
        {
            return _signerCertFile;
        }

        public string GetSignerKeyInfo()
        {
            return _signerKeyInfo;
        }

        public ObjectList GetSignerCertificates()
        {
            return _signerCertificates;
        }

        public bool GetRequireCertificate()
        {
            return _requireCertificate;
        }

        public void SetRequireCertificate(bool value)
        {
            _requireCertificate = value;
        }

        public void SetProcessAllRecipients(bool value)
        {
            _processAllRecipients = value;
        }

        public void SetVerifyChain(bool value)
        {
            _verifyChain = value;
        }

        public int GetOutputBufferSize()
        {
            return _outputBufferSize;
        }

        public void SetOutputBufferSize(int value)
        {
            _outputBufferSize = value;
        }

        public void SetStrictDecryption(bool value)
        {
            _strictDecryption = value;
        }

        public bool IsUsingFallbackKey()
        {
            return _usedFallbackKey;
        }

        public void SetValidationSink(StreamHelper value)
        {
            _validationSink = value;
        }

        public void SetUnchunkTransfer(bool value)
        {
            _unchunkTransfer = value;
        }

        public void SetTransferDecoding(bool value)
        {
            _transferDecoding = value;
        }

        /// <summary>
        /// Push-style entry point. Each call with isFinal false feeds one chunk. A call with
        /// isFinal true runs only the finishing sequence and does not process its data, so the last
        /// chunk must first be sent with isFinal false. Unlike ProcessMessage, decryption here
        /// depends only on _decrypt, not on header detection, and the decryptor is created lazily
        /// on the first chunk.
        /// </summary>
        public void ProcessInput(byte[] data, int offset, int length, bool isFinal)
        {
            if (!isFinal)
            {
                if (_decrypt)
                {
                    if (_decryptor == null)
                    {
                        _decryptor = new CmsDecryptStream(_events, this, _recipientCertificate, _recipientCertName, _recipientCertFile);
                        _decryptor.SetAllowFallbackKey(_strictDecryption);
                        _decryptor.SetRequireOaep(_processAllRecipients);
                        _decryptor.SetLogSink(_logger);
                        if (_rolloverCertificate != null)
                        {
                            _decryptor.AddRecipient(_rolloverCertificate);
                        }
                        LogText(InputTag, "==Decryptor==\r\n   Cert         : " + (_recipientCertificate == null ? "Null" : "Issuer(" + _recipientCertificate.GetIssuer() + ") SeriNum(" + _recipientCertificate.GetSerialNumber() + ") Subject(" + _recipientCertificate.GetSubject() + ")") + "\r\n   RecipientCert: " + _recipientCertName + "\r\n   RecipCertFile: " + _recipientCertFile + "\r\n   RolloverCert : " + (_rolloverCertificate == null ? "Null" : "Issuer(" + _rolloverCertificate.GetIssuer() + ") SeriNum(" + _rolloverCertificate.GetSerialNumber() + ") Subject(" + _rolloverCertificate.GetSubject() + ")"));
                        // Clearing the headers makes later stages detect their layers only from
                        // headers found inside the decrypted content; InitializeHash gives the new
                        // layer a fresh hash object.
                        _currentHeaders = "";
                        InitializeHash();
                    }

                    _decryptor.TransformInput(data, offset, length);
                }
                else
                {
                    // Without decryption, required encryption fails on the first chunk, before any
                    // data is written.
                    if (_requireEncryption)
                    {
                        string message = "Encryption was expected, and an unencrypted message was received.";
                        throw new EngineException(ErrorUnexpectedMessage, message);
                    }
                    WriteSegment(data, offset, length, false);
                }
            }

            // Layers are finished outermost first: the decryptor, then a decompressor outside the
            // signature, then the verifier, then a decompressor inside the signature. This matches
            // the order in which the stages detect them.
            if (isFinal)
            {
                if (_decryptor != null)
                {
                    LogText(DebugTag, "\r\n===Start decryptor.finish()===\r\n");
                    _decryptor.Finish();
                    LogText(DebugTag, "\r\n===End decryptor.finish()===\r\n");
                    LogInfo(_logger, 1, "Finished decrypting");
                    // These values back GetCipherOid, GetCipherName, GetCipherParameters and
                    // IsUsingFallbackKey.
                    _cipherOid = _decryptor.GetContentAlgorithm();
                    _cipherParameters = _decryptor.GetKeyEncryptionAlgorithm();
                    _usedFallbackKey = _decryptor.IsUsingFallbackKey();
                    _keySizeBits = _decryptor.GetKeySizeBits();
                }

                if (!_compressedInsideSignature && _decompressor != null)
                {
                    _decompressor.Finish();
                    LogInfo(_logger, 1, "Finished decompressing");
                }

                if (_verifier != null)
                {
                    _verifier.FinishVerification();
                    LogInfo(_logger, 1, "Finished verifying");
                    // The values copied here back the signature getters, and _digest is replaced
                    // with the verifier's content. The required-algorithm check runs only when a
                    // list was set.
                    _signatureAlgorithm = _verifier.GetDigestAlgorithm();
                    _signerCertificates = _verifier.GetAdditionalCertificates();
                    _digest = _verifier.GetVerifiedContent();
                    _signedHeaders = _verifier.GetSmimeCapabilities();
                    _signerCertFile = _verifier.GetSignatureAlgorithm();
                    _signerKeyInfo = _verifier.GetSigningTime();
                    if (!StringUtil.IsNullOrEmpty(_requiredSignatureAlgorithms))
                    {
                        CheckRequiredSignatureAlgorithms();
                    }
                }

                if (_compressedInsideSignature && _decompressor != null)
                {
                    _decompressor.Finish();
                    LogInfo(_logger, 1, "Finished decompressing");
                }

                // For signed content, _digest has just come from the verifier, so the local hash
                // is finalized only for unsigned content and cannot overwrite it.
                if (!_signed)
                {
                    FinishHash();
                }

                // FlushOutput closes the output; any IOException from writing becomes an
                // EngineException with ErrorWriteFailed.
                FlushOutput();
                if (_output != null)
                {
                    try
                    {
                        _output.Flush();
                    }
                    catch (IOException ex)
                    {
                        throw new EngineException(ErrorWriteFailed, "Error writing data (" + EngineException.GetMessage(ex, true) + ").");
                    }
                }
            }
        }

        /// <summary>
        /// Pull-style entry point: takes the outer headers separately, reads the body from input in
        /// DefaultBufferSize blocks until Read returns zero or less, then runs the same finishing
        /// sequence as ProcessInput.
        /// </summary>
        public void ProcessMessage(string headers, StreamHelper input)
        {
            _originalHeaders = headers;
            // The lowercase search needs a CRLF before and after the header and exactly one space
            // after the colon. A Transfer-Encoding header on the first line, or written with
            // different spacing, therefore leaves the input unwrapped.
            if (_unchunkTransfer && _originalHeaders.ToLower(CultureInfo.InvariantCulture).Contains("\r\ntransfer-encoding: chunked\r\n"))
            {
                input = new LengthPrefixedStream(input);
            }

            _currentHeaders = headers;
            LogText(InputTag, "==Headers==\r\n" + headers);
            int count;
            byte[] buffer;

            // && binds tighter than ||, so an explicit _decrypt always decrypts. Auto-detection
            // needs both application/pkcs7-mime and enveloped-data in the headers; for example,
            // "Content-Type: application/pkcs7-mime; smime-type=enveloped-data" matches.
            if (_decrypt || _autoDetect && _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("enveloped-data", StringComparison.Ordinal) != -1)
            {
                LogInfo(_logger, 1, "Beginning decryption");
                // _decrypt is forced true so WriteSegment strips the headers that appear inside
                // the decrypted data, even when the layer was found by auto-detection.
                _encryptedHeaders = _currentHeaders;
                _decrypt = true;
                _decryptor = new CmsDecryptStream(_events, this, _recipientCertificate, _recipientCertName, _recipientCertFile);
                _decryptor.SetAllowFallbackKey(_strictDecryption);
                _decryptor.SetRequireOaep(_processAllRecipients);
                _decryptor.SetLogSink(_logger);
                if (_rolloverCertificate != null)
                {
                    _decryptor.AddRecipient(_rolloverCertificate);
                }

                LogText(InputTag, "==Decryptor==\r\n   Cert         : " + (_recipientCertificate == null ? "Null" : "Issuer(" + _recipientCertificate.GetIssuer() + ") SeriNum(" + _recipientCertificate.GetSerialNumber() + ") Subject(" + _recipientCertificate.GetSubject() + ")") + "\r\n   RecipientCert: " + _recipientCertName + "\r\n   RecipCertFile: " + _recipientCertFile + "\r\n   RolloverCert : " + (_rolloverCertificate == null ? "Null" : "Issuer(" + _rolloverCertificate.GetIssuer() + ") SeriNum(" + _rolloverCertificate.GetSerialNumber() + ") Subject(" + _rolloverCertificate.GetSubject() + ")"));
                _currentHeaders = "";
                InitializeHash();
            }
            else if (_requireEncryption)
            {
                string message = "Encryption was expected, and an unencrypted message was received.";
                throw new EngineException(ErrorUnexpectedMessage, message);
            }

            LogText(InputTag, "\r\n\r\n==Input Content==\r\n");
            count = 0;
            buffer = new byte[DefaultBufferSize];

            try
            {
                // Each block goes to the decryptor when one exists, and otherwise straight into
                // WriteSegment with isFinal false; DoEvents runs between blocks.
                while ((count = input.Read(buffer)) > 0)
                {
                    LogBytes(InputTag, buffer, 0, count);
                    LogText(DebugTag, "\r\n===Read " + count + " bytes===\r\n");
                    LogBytes(DebugTag, buffer, 0, count);
                    if (_decryptor != null)
                    {
                        _decryptor.TransformInput(buffer, 0, count);
                    }
                    else
                    {
                        WriteSegment(buffer, 0, count, false);
                    }

                    DoEvents(0);
                }

                if (_decryptor != null)
                {
                    LogText(DebugTag, "\r\n===Start decryptor.finish()===\r\n");
                    _decryptor.Finish();
                    LogText(DebugTag, "\r\n===End decryptor.finish()===\r\n");
                    LogInfo(_logger, 1, "Finished decrypting");
                    _cipherOid = _decryptor.GetContentAlgorithm();
                    _cipherParameters = _decryptor.GetKeyEncryptionAlgorithm();
                    _usedFallbackKey = _decryptor.IsUsingFallbackKey();
                    _keySizeBits = _decryptor.GetKeySizeBits();
                }

                if (!_compressedInsideSignature && _decompressor != null)
                {
                    _decompressor.Finish();
                    LogInfo(_logger, 1, "Finished decompressing");
                }

                if (_verifier != null)
                {
                    _verifier.FinishVerification();
                    LogInfo(_logger, 1, "Finished verifying");
                    _signatureAlgorithm = _verifier.GetDigestAlgorithm();
                    _signerCertificates = _verifier.GetAdditionalCertificates();
                    _digest = _verifier.GetVerifiedContent();
                    _signedHeaders = _verifier.GetSmimeCapabilities();
                    _signerCertFile = _verifier.GetSignatureAlgorithm();
                    _signerKeyInfo = _verifier.GetSigningTime();
                    if (!StringUtil.IsNullOrEmpty(_requiredSignatureAlgorithms))
                    {
                        CheckRequiredSignatureAlgorithms();
                    }
                }

                if (_compressedInsideSignature && _decompressor != null)
                {
                    _decompressor.Finish();
                    LogInfo(_logger, 1, "Finished decompressing");
                }

                if (!_signed)
                {
                    FinishHash();
                }

                FlushOutput();
                if (_output != null)
                {
                    try
                    {
                        _output.Flush();
                    }
                    catch (IOException ex)
                    {
                        throw new EngineException(ErrorWriteFailed, "Error writing data (" + EngineException.GetMessage(ex, true) + ").");
                    }
                }
            }
            catch (IOException ex)
            {
                // An IOException with an empty message is rewrapped with ex.ToString() as its
                // text, so the error still carries a description.
                if (StringUtil.IsNullOrEmpty(ex.Message))
                {
                    throw new EngineException(ex, ex.ToString());
                }
                throw new EngineException(ex);
            }
        }

        /// <summary>
        /// First stage, for content after the outer headers or after decryption. While decrypting,
        /// it strips the decrypted headers. It then starts decompression when the headers announce
        /// compressed data, and routes the bytes either to the decompressor or on to WriteChunk.
        /// </summary>
        public void WriteSegment(byte[] data, int offset, int length, bool isFinal)
        {
            if (_decryptor != null)
            {
                LogBytes(DecryptTag, data, offset, length);
            }

            // ExtractHeaders can return an empty array while it waits for the header terminator;
            // the early return keeps partial headers from reaching later stages until the flag is
            // set.
            if (_decrypt && !_decryptedHeadersFound)
            {
                data = ExtractHeaders(data, offset, length, isFinal);
                offset = 0;
                length = data.Length;
                if (!_decryptedHeadersFound)
                {
                    return;
                }

                if (!StringUtil.IsNullOrEmpty(_currentHeaders))
                {
                    LogInfo(_logger, 2, "FoundDecryptedHeaders: \r\n-----\r\n" + _currentHeaders + "\r\n-----");
                }
            }

            if (_decompressor == null && _verifier == null)
            {
                // Either the headers are empty and _compressWithoutHeaders is set, or they name
                // both application/pkcs7-mime and compressed-data. The test is skipped once any
                // decompressor or verifier exists.
                if (_currentHeaders.Length == 0 && _compressWithoutHeaders || _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("compressed-data", StringComparison.Ordinal) != -1)
                {
                    _compressedHeaders = _currentHeaders;
                    _isCompressed = true;
                    _compressedInsideSignature = false;
                    _decompressor = new DecompressingWriter(this, _currentHeaders, _compressedInsideSignature);
                    _currentHeaders = "";
                    InitializeHash();
                    LogInfo(_logger, 1, "Beginning decompression");
                }
            }

            // Once an outer decompressor is active, data goes to it instead of continuing to
            // WriteChunk from here.
            if (!_compressedInsideSignature && _decompressor != null)
            {
                _decompressor.DecodeChunk(data, offset, length);
            }
            else
            {
                WriteChunk(data, offset, length, isFinal);
            }
        }

        /// <summary>
        /// Second stage. When compression was outside the signature, it strips the decompressed
        /// content's headers. It then starts verification and feeds the verifier, or passes the
        /// bytes to WriteRecord.
        /// </summary>
        public void WriteChunk(byte[] data, int offset, int length, bool isFinal)
        {
            if (!_compressedInsideSignature && _decompressor != null)
            {
                LogBytes(DecompressTag, data, offset, length);
            }

            if (_isCompressed && !_compressedInsideSignature && !_decompressedHeadersFound)
            {
                data = ExtractHeaders(data, offset, length, isFinal);
                offset = 0;
                length = data.Length;
                if (!_decompressedHeadersFound)
                {
                    return;
                }

                if (!StringUtil.IsNullOrEmpty(_currentHeaders))
                {
                    LogInfo(_logger, 1, "FoundDecompressedHeaders: \r\n-----\r\n" + _currentHeaders + "\r\n-----");
                }
            }

            if (_verifier == null)
            {
                // Verification starts when SetSignatureDetected was called, or when auto-detection
                // finds multipart/signed or signed-data in the headers. Otherwise, a required
                // signature throws on the first bytes that reach this point without a verifier.
                if (_signed || _autoDetect && (_currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("multipart/signed", StringComparison.Ordinal) != -1 || _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("signed-data", StringComparison.Ordinal) != -1))
                {
                    LogInfo(_logger, 1, "Beginning verification");
                    _signatureHeaders = _currentHeaders;
                    _signed = true;
                    // The verifier receives the current certificate list and the signature
                    // headers; those headers are then cleared, so the signed content's own headers
                    // can be parsed next.
                    _verifier = new MimeSignatureVerifier(_events, this, _certificates, _currentHeaders, _allowMissingCerts);
                    _verifier.SetNormalizeLineEndings(_requireCertificate);
                    _verifier.SetRequireRsaPss(_verifyChain);
                    _verifier.SetDetachedContent(_validationSink);
                    _verifier.SetLogger(_logger);
                    _verifier.SetSkipSignatureCheck(_strictVerification);
                    _verifier.SetCheckChain(_ignoreSigningTime);
                    _currentHeaders = "";
                }
                else if (_requireSignature)
                {
                    string message = "A signature was expected and not provided.";
                    throw new EngineException(ErrorUnexpectedMessage, message);
                }
            }

            if (_verifier != null)
            {
                _verifier.ProcessInput(data, offset, length);
            }
            else
            {
                WriteRecord(data, offset, length, isFinal);
            }
        }

        /// <summary>
        /// Third stage. For signed content, it strips the headers of the signed part and starts a
        /// decompressor when compressed data is nested inside the signature. Otherwise it passes
        /// the bytes on to WriteFrame.
        /// </summary>
        public void WriteRecord(byte[] data, int offset, int length, bool isFinal)
        {
            if (_verifier != null)
            {
                LogBytes(VerifyTag, data, offset, length);
            }

            if (_signed && !_verifiedHeadersFound)
            {
                data = ExtractHeaders(data, offset, length, isFinal);
                offset = 0;
                length = data.Length;
                if (!_verifiedHeadersFound)
                {
                    return;
                }

                if (!StringUtil.IsNullOrEmpty(_currentHeaders))
                {
                    LogInfo(_logger, 2, "FoundVerifiedHeaders: \r\n-----\r\n" + _currentHeaders + "\r\n-----");
                }
            }

            // This requires an existing verifier, so the decompressor is marked as inside the
            // signature. WriteFrame then strips its headers, and MarkHeadersFound reaches its last
            // line to set _decompressedHeadersFound.
            if (_decompressor == null && _verifier != null && _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("application/pkcs7-mime", StringComparison.Ordinal) != -1 && _currentHeaders.ToLower(CultureInfo.InvariantCulture).IndexOf("compressed-data", StringComparison.Ordinal) != -1)
            {
                _compressedHeaders = _currentHeaders;
                _isCompressed = true;
                _compressedInsideSignature = true;
                _decompressor = new DecompressingWriter(this, _currentHeaders, _compressedInsideSignature);
                _currentHeaders = "";
                InitializeHash();
                LogInfo(_logger, 1, "Beginning decompression");
            }

            if (_compressedInsideSignature && _decompressor != null)
            {
                _decompressor.DecodeChunk(data, offset, length);
            }
            else
            {
                WriteFrame(data, offset, length, isFinal);
            }
        }

        /// <summary>
        /// Last stage. It strips the headers of compressed data nested in the signature, hashes
        /// unsigned content, undoes Base64 or quoted-printable transfer encoding, and writes the
        /// result to _output.
        /// </summary>
        public void WriteFrame(byte[] data, int offset, int length, bool isFinal)
        {
            if (_compressedInsideSignature && _decompressor != null)
            {
                LogBytes(DecompressTag, data, offset, length);
            }

            if (_compressedInsideSignature && !_decompressedHeadersFound)
            {
                data = ExtractHeaders(data, offset, length, isFinal);
                offset = 0;
                length = data.Length;
                if (!_decompressedHeadersFound)
                {
                    return;
                }
            }

            // Hashing covers the current header block plus a blank line, once, and then the
            // content before transfer decoding, so the digest is taken over the encoded form. It
            // runs only for unsigned messages with a non-zero algorithm.
            if (!_signed && _digestAlgorithm != 0)
            {
                if (!_headersHashed)
                {
                    HashBytes(StringUtil.GetBytes(_currentHeaders + "\r\n\r\n"));
                    _headersHashed = true;
                }

                data = StringUtil.CopyRange(data, offset, length);
                offset = 0;
                length = data.Length;
                HashRange(data, offset, length);
            }

            // Both encoding checks run once, on the first frame, using the headers in effect at
            // that moment; each match needs the exact text with one space after the colon. If both
            // encodings matched, Base64 decoding would run before quoted-printable decoding.
            if (_checkBase64)
            {
                if (_currentHeaders.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64") && !_outputPending && _transferDecoding)
                {
                    _base64Decoder = new Base64Decoder();
                    LogInfo(_logger, 2, "The encapsulated message is Base64 encoded");
                }

                _checkBase64 = false;
            }

            if (_base64Decoder != null)
            {
                data = _base64Decoder.Decode(data, offset, length);
                offset = 0;
                length = data.Length;
            }

            if (_checkQuotedPrintable)
            {
                if (_currentHeaders.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable") && !_outputPending && _transferDecoding)
                {
                    _quotedPrintableDecoder = new QuotedPrintableDecoder();
                    LogInfo(_logger, 2, "The encapsulated message is quoted-printable encoded");
                }

                _checkQuotedPrintable = false;
            }

            if (_quotedPrintableDecoder != null)
            {
                data = _quotedPrintableDecoder.Decode(data, offset, length);
                offset = 0;
                length = data.Length;
            }

            // The output is created lazily, after the innermost headers are known. The previous
            // _output, the original outer headers and the buffer size are handed to the new
            // stream, and a logger, if present, receives a copy through a TeeStream tagged .dat.
            if (_outputPending)
            {
                _outputPending = false;
                StreamHelper logStream = _logger != null ? new TeeStream(null, _logger, ".dat") : null;
                _output = new OutputFileStream(_outputFileName, _currentHeaders, _createOutputFile, logStream, _output, _events, _originalHeaders, _outputBufferSize);
            }

            try
            {
                _output.Write(data, offset, length);
            }
            catch (IOException ex)
            {
                throw new EngineException(ErrorWriteFailed, "Error writing data (" + EngineException.GetMessage(ex, true) + ").");
            }
        }

        /// <summary>
        /// Closes _output when present, converting an IOException into an EngineException with
        /// ErrorWriteFailed.
        /// </summary>
        public void FlushOutput()
        {
            if (_output != null)
            {
                try
                {
                    _output.Close();
                }
                catch (IOException ex)
                {
                    throw new EngineException(ErrorWriteFailed, "Error writing data (" + EngineException.GetMessage(ex, true) + ").");
                }
            }
        }

        /// <summary>
        /// Replaces the current headers, so later layer detection in the stages and a pending
        /// output both see this block.
        /// </summary>
        public void WriteText(string headers)
        {
            _currentHeaders = headers;
        }

        /// <summary>
        /// Creates and initializes a new hash for the selected algorithm. An unlisted value, or MD5
        /// while ProcessorBase.Md5Disabled is set, leaves the previous _hash in place, which is
        /// null until one is created. Any exception becomes an EngineException with ErrorCode220.
        /// </summary>
        void InitializeHash()
        {
            try
            {
                if (_digestAlgorithm == 2 && !ProcessorBase.Md5Disabled)
                {
                    _hash = new HashProvider("md5");
                }

                if (_digestAlgorithm == 1)
                {
                    _hash = new HashProvider("sha1");
                }

                if (_digestAlgorithm == 4)
                {
                    _hash = new HashProvider("sha-256");
                }

                if (_digestAlgorithm == 5)
                {
                    _hash = new HashProvider("sha-384");
                }

                if (_digestAlgorithm == 6)
                {
                    _hash = new HashProvider("sha-512");
                }

                if (_digestAlgorithm == 3)
                {
                    _hash = new HashProvider("sha-224");
                }

                if (_hash != null)
                {
                    _hash.Initialize();
                }
            }
            catch (Exception ex)
            {
                throw new EngineException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + EngineException.GetMessage(ex));
            }
        }

        /// <summary>
        /// HashBytes and HashRange do nothing when no hash object exists, so an unsupported
        /// algorithm simply produces no local digest.
        /// </summary>
        void HashBytes(byte[] data)
        {
            if (_hash != null)
            {
                _hash.Update(data);
            }
        }

        void HashRange(byte[] data, int offset, int length)
        {
            if (_hash != null)
            {
                _hash.Update(data, offset, length);
            }
        }

        /// <summary>
        /// Leaves _digest unchanged when no hash object exists.
        /// </summary>
        void FinishHash()
        {
            if (_hash != null)
            {
                _digest = _hash.ComputeDigest();
            }
        }

        /// <summary>
        /// Pure 7-bit input is decoded as ASCII. Otherwise UTF-8 is used only if decoding and
        /// re-encoding give back exactly the same bytes, and anything else falls back to ASCII
        /// decoding.
        /// </summary>
        private string DecodeHeaders(byte[] data)
        {
            bool isAscii = true;
            for (int i = 0; i < data.Length; i++)
            {
                if ((data[i] & HighBitMask) != 0)
                {
                    isAscii = false;
                    break;
                }
            }

            if (!isAscii)
            {
                string text = StringUtil.DecodeUtf8(data);
                byte[] encoded = StringUtil.EncodeUtf8(text);
                if (StringUtil.BytesEqual(data, encoded))
                {
                    return text;
                }
            }

            return StringUtil.DecodeAscii(data);
        }

        /// <summary>
        /// Appends the new bytes to _headerBuffer and searches for the header terminator. If the
        /// terminator is found and the part before it parses as headers, that part becomes
        /// _currentHeaders and the bytes after the four-byte terminator are returned. If that part
        /// does not parse, the whole buffer is returned as content and the headers stay unchanged.
        /// Either way, the buffer is dropped and the caller's layer is marked as done.
        /// </summary>
        private byte[] ExtractHeaders(byte[] data, int offset, int length, bool isFinal)
        {
            if (_headerBuffer == null)
            {
                _headerBuffer = new ByteBuffer();
            }

            _headerBuffer.Append(data, offset, length);
            int end = _headerBuffer.IndexOf(ProcessorBase.HeaderTerminator);
            byte[] result = new byte[0];
            // A terminator at index 0 does not count as found, so that case falls through to the
            // same test as a buffer with no terminator.
            if (end > 0)
            {
                if (LooksLikeHeaders(_headerBuffer.GetRange(0, end), true))
                {
                    _currentHeaders = DecodeHeaders(_headerBuffer.GetRange(0, end));
                    result = _headerBuffer.GetFrom(end + 4);
                }
                else
                {
                    result = _headerBuffer.ToArray();
                }

                _headerBuffer = null;
                MarkHeadersFound();
            }
            else if (isFinal || _headerBuffer.GetLength() > MaxBufferedBytes && !LooksLikeHeaders(_headerBuffer.ToArray(), false))
            {
                result = _headerBuffer.ToArray();
                _headerBuffer = null;
                MarkHeadersFound();
            }

            return result;
        }

        /// <summary>
        /// ExtractHeaders does not know which stage called it, so this sets the flag of the first
        /// layer, in stage order, still waiting for headers: decryption, then compression outside
        /// the signature, then the signature. In every other case it sets
        /// _decompressedHeadersFound, which covers compression inside the signature.
        /// </summary>
        private void MarkHeadersFound()
        {
            if (_decrypt && !_decryptedHeadersFound)
            {
                _decryptedHeadersFound = true;
                return;
            }

            if (_isCompressed && !_compressedInsideSignature && !_decompressedHeadersFound)
            {
                _decompressedHeadersFound = true;
                return;
            }

            if (_signed && !_verifiedHeadersFound)
            {
                _verifiedHeadersFound = true;
                return;
            }

            _decompressedHeadersFound = true;
        }

        /// <summary>
        /// With complete false, only the first line, up to ProcessorBase.LineTerminator, is
        /// checked, and input with no line terminator fails. Non-ASCII text must survive a UTF-8
        /// round trip and must parse into at least one header without error. Header names are then
        /// checked character by character.
        /// </summary>
        public static bool LooksLikeHeaders(byte[] data, bool complete)
        {
            bool isAscii;
            string text;
            ObjectList headers;
            string[] error;
            if (!complete)
            {
                int end = ByteBuffer.Find(data, ProcessorBase.LineTerminator);
                if (end < 0)
                {
                    return false;
                }

                data = StringUtil.CopyRange(data, 0, end);
            }

            isAscii = true;
            text = "";
            for (int i = 0; i < data.Length; i++)
            {
                if ((data[i] & HighBitMask) != 0)
                {
                    isAscii = false;
                    break;
                }
            }

            if (!isAscii)
            {
                string decoded = StringUtil.DecodeUtf8(data);
                byte[] encoded = StringUtil.EncodeUtf8(decoded);
                if (StringUtil.BytesEqual(data, encoded))
                {
                    text = decoded;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                text = StringUtil.DecodeAscii(data);
            }

            headers = new ObjectList();
            error = new string[1];
            HeaderEncoder2.ParseHeaders(headers, text, error);
            // A non-null entry in error[0] or an empty header list rejects the text.
            if (error[0] != null || headers.Size() == 0)
            {
                return false;
            }

            for (int i = 0; i < headers.Size(); i++)
            {
                string key = ((KeyValueText)headers.Get(i)).GetKey();
                for (int j = 0; j < key.Length; j++)
                {
                    char c = key[j];
                    // Characters below space fail unless they are CR, LF or tab. Characters from
                    // 127 to 255 also fail, so a name containing U+00E9 (233) is rejected, while
                    // characters above 255 pass.
                    if (c < ' ' || c > '~' && c <= 255)
                    {
                        if (c != '\r' && c != '\n' && c != '\t')
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes only when a logger exists, is enabled and has a level at least equal to the
        /// message level. Level 2 messages, such as the header dumps, need a higher setting than
        /// level 1 progress messages.
        /// </summary>
        static void LogInfo(ILogSink logger, int level, string message)
        {
            if (logger != null && logger.GetLogLevel() >= level && logger.IsEnabled())
            {
                logger.Log(level, message, "INFO");
            }
        }

        /// <summary>
        /// Converts the text with StringUtil.GetBytes; both log helpers skip all work when no
        /// logger is set or it is disabled.
        /// </summary>
        void LogText(string tag, string text)
        {
            if (_logger != null && _logger.IsEnabled())
            {
                byte[] bytes = StringUtil.GetBytes(text);
                _logger.LogData(tag, bytes, 0, bytes.Length);
            }
        }

        void LogBytes(string tag, byte[] data, int offset, int length)
        {
            if (_logger != null && _logger.IsEnabled())
            {
                _logger.LogData(tag, data, offset, length);
            }
        }

        /// <summary>
        /// Compares the digest OID of each comma-separated name with that of the signature's
        /// algorithm and stops at the first match. Names for which GetDigestOid throws are skipped.
        /// If none match, an EngineException with ErrorCode194 lists both values. A null split
        /// result skips the check entirely.
        /// </summary>
        void CheckRequiredSignatureAlgorithms()
        {
            string[] algorithms = StringUtil.Split(_requiredSignatureAlgorithms, ",");
            if (algorithms != null)
            {
                bool found = false;
                for (int i = 0; i < algorithms.Length; i++)
                {
                    string algorithm = algorithms[i];
                    try
                    {
                        if (StringUtil.AreEqual(AlgorithmOids.GetDigestOid(algorithm), AlgorithmOids.GetDigestOid(_signatureAlgorithm)))
                        {
                            found = true;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (!found)
                {
                    throw new EngineException(ErrorCodes.ErrorCode194, "The required signature algorithms are: " + _requiredSignatureAlgorithms + " , but the signature algorithms is: " + _signatureAlgorithm);
                }
            }
        }

        /// <summary>
        /// Scans indexes from offset up to, but not including, the smaller of length and 5000. It
        /// returns false at the first byte below 0x2B other than space, CR, LF and tab, or above
        /// 0x7A. For example, 'A' (0x41) and digits pass, while '(' (0x28) and '{' (0x7B) fail.
        /// </summary>
        public static bool LooksLikeText(byte[] data, int offset, int length)
        {
            int limit = 5000;
            if (length < 5000)
            {
                limit = length;
            }

            for (int i = offset; i < limit; i++)
            {
                if (data[i] < 0x2B && data[i] != 0x20 && data[i] != '\r' && data[i] != '\n' && data[i] != '\t' || data[i] > 0x7A)
                {
                    return false;
                }
            }

            return true;
        }

        public static byte[] ColonBytes = new byte[] { 0x3A };
    }
}
