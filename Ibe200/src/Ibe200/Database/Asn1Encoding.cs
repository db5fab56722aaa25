/*
 * ASN.1 BER element types for PKCS#7/CMS messages and X.509 certificates, each able to encode
 * itself into an Asn1Writer and to decode itself from a byte buffer that may arrive in pieces.
 * Most Encode methods write their fields into a fresh inner writer, wrap the result in the
 * element's own tag and append it to the caller's writer. DecodeContent reads fields in order
 * through their ReadFrom calls and returns early whenever a field is not yet Complete, so the
 * caller can call again with more data; FinishDecode runs only after the last field. Optional
 * fields are found by peeking at the next tag byte, and the outcome is kept in a flag so a resumed
 * call does not peek again. ContentInfo picks the content element from its content-type OID and
 * passes an IBlockSink down, so octet-string content can be streamed to the sink instead of being
 * collected in ValueBytes.
 */
using Core;
namespace Ibe200.Database
{
    /// <summary>
    /// OCTET STRING (tag 4) whose content may be primitive, definite-length constructed chunks, or
    /// indefinite-length chunks. Each piece of content goes to Source when one is set; otherwise it
    /// is appended to ValueBytes.
    /// </summary>
    internal class ConstructedOctetString : Asn1OctetString
    {
        /// <summary>
        /// When non-null, receives every content byte, and ValueBytes is then left unfilled by
        /// decoding.
        /// </summary>
        internal IBlockSink Source;
        /// <summary>
        /// Number of primitive content bytes already handed to Source across resumed calls. Only
        /// the partial-streaming branch increases it.
        /// </summary>
        internal int BytesWritten;
        public ConstructedOctetString()
        {
            // 4 is the universal OCTET STRING tag.
            Tag = 4;
        }
        public ConstructedOctetString(IBlockSink sink)
        {
            Tag = 4;
            Source = sink;
            BytesWritten = 0;
        }
        public override void Encode(Asn1Writer writer)
        {
            // With no collected bytes, for example when the content was streamed to a sink, this
            // writes only a constructed header (4 | 32 = 36) in indefinite-length form with no
            // chunks, instead of a primitive empty string.
            if (ValueBytes.Length == 0)
            {
                Asn1Writer inner = new Asn1Writer();
                inner.SetDefiniteLength(false);
                inner.WrapInTag(Tag | 32);
                writer.Append(inner.ToArray());
                return;
            }
            base.Encode(writer);
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Indefinite form: the content is a run of chunks, each with its own header, read one
            // at a time until ParseHeader marks the string Complete.
            if (IndefiniteLength)
            {
                while (!Complete)
                {
                    // Cleared so that ParseHeader reads a new chunk header at offset instead of
                    // treating the outer header as already read.
                    HeaderParsed = false;
                    int chunkStart = ParseHeader(data, offset);
                    // ParseHeader can set IndefiniteLength to the form of the chunk it just read.
                    // Setting it back keeps later calls on this branch for the outer string.
                    IndefiniteLength = true;
                    if (Complete)
                    {
                        break;
                    }
                    // The chunk header could not be read from the buffered bytes. Returning offset
                    // rather than chunkStart leaves that header to be read again on the next call.
                    // HeaderParsed is set back to true for the outer string.
                    if (!HeaderParsed)
                    {
                        HeaderParsed = true;
                        return offset;
                    }
                    if (Complete)
                    {
                        break;
                    }
                    // A chunk is taken only if its tag is positive and its content ends before the
                    // end of the buffer. Example: chunkStart 10, Length 5, data.Length 16 gives 15
                    // < 16, so it is taken; with data.Length 15 the method returns and waits.
                    if (ChunkTag > 0 && chunkStart + Length < data.Length)
                    {
                        if (Source != null)
                        {
                            Source.Write(data, chunkStart, Length);
                        }
                        else
                        {
                            // Without a sink, ValueBytes grows by the chunk: 3 earlier bytes plus
                            // a 5-byte chunk give an 8-byte array, with the new bytes copied after
                            // the old ones.
                            byte[] previous = StringUtil.CopyBytes(ValueBytes);
                            ValueBytes = new byte[previous.Length + Length];
                            ArrayCopyHelper.Copy(previous, 0, ValueBytes, 0, previous.Length);
                            ArrayCopyHelper.Copy(data, chunkStart, ValueBytes, previous.Length, Length);
                        }
                        // The next chunk header starts right after this chunk's content.
                        offset = chunkStart + Length;
                    }
                    else
                    {
                        return offset;
                    }
                }
            }
            else if (HeaderParsed && BytesWritten == 0 && offset + Length <= data.Length)
            {
                // This definite-length branch runs only when the whole content is buffered and
                // nothing has been streamed yet. Bit 32 of the tag marks the constructed form,
                // whose content is itself a list of chunks ending at offset + Length.
                if ((ChunkTag & 32) == 32)
                {
                    int end = offset + Length;
                    while (!Complete && offset < end)
                    {
                        // Each chunk header is read fresh, as in the indefinite loop above.
                        HeaderParsed = false;
                        int chunkStart = ParseHeader(data, offset);
                        // Stops when ParseHeader reports Complete or when a chunk's content would
                        // start beyond the end of this string.
                        if (Complete || chunkStart > end)
                        {
                            break;
                        }
                        if (!HeaderParsed)
                        {
                            HeaderParsed = true;
                            break;
                        }
                        // Stops on a non-positive chunk tag or on a chunk whose content runs past
                        // the buffered data.
                        if (ChunkTag <= 0 || chunkStart + Length > data.Length)
                        {
                            break;
                        }
                        if (Source != null)
                        {
                            Source.Write(data, chunkStart, Length);
                        }
                        else
                        {
                            byte[] previous = StringUtil.CopyBytes(ValueBytes);
                            ValueBytes = new byte[previous.Length + Length];
                            ArrayCopyHelper.Copy(previous, 0, ValueBytes, 0, previous.Length);
                            ArrayCopyHelper.Copy(data, chunkStart, ValueBytes, previous.Length, Length);
                        }
                        offset = chunkStart + Length;
                    }
                    // Marks the string complete and returns the declared end without calling
                    // FinishDecode. Example: offset 2 and Length 20 return 22, whether or not the
                    // loop stopped early.
                    Complete = true;
                    return end;
                }
                // Primitive form with all content buffered: the whole value is handed over in one
                // step.
                if (Source != null)
                {
                    Source.Write(data, offset, Length);
                }
                else
                {
                    // Without a sink, ValueBytes is replaced by the content, not appended to.
                    ValueBytes = StringUtil.SubArray(data, offset, Length);
                }
                offset += Length;
            }
            else if (HeaderParsed && Source != null)
            {
                // Primitive content larger than the buffer, with a sink: passes on as much as is
                // buffered. Example: Length 100, BytesWritten 40 and 30 bytes left in data give
                // count 30, BytesWritten 70, and the method returns to wait for more.
                int count = System.Math.Min(Length - BytesWritten, data.Length - offset);
                Source.Write(data, offset, count);
                offset += count;
                BytesWritten += count;
                // FinishDecode waits until all Length bytes have reached the sink.
                if (BytesWritten < Length)
                {
                    return offset;
                }
            }
            else
            {
                // Content not fully buffered and no sink to stream into: nothing is consumed, and
                // the same offset is returned so the caller can retry with more data.
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// SEQUENCE of a content-type OID and an optional [0] explicit content. Decoding builds the
    /// content element that the OID selects.
    /// </summary>
    internal class ContentInfo : Asn1Element
    {
        /// <summary>
        /// Code used by the exception raised for an unknown content-type OID.
        /// </summary>
        public const int UnrecognizedContentErrorCode = 224;
        /// <summary>
        /// Passed to the enveloped, signed, data and compressed content elements. Encrypted-data
        /// and opaque content are built without it.
        /// </summary>
        private IBlockSink sink;
        internal PbeAlgorithmOid ContentType = new PbeAlgorithmOid();
        /// <summary>
        /// 160 is the context-specific constructed tag [0] that wraps the content.
        /// </summary>
        internal ExplicitTaggedValue Content = new ExplicitTaggedValue(160);
        public ContentInfo()
        {
            Tag = 48;
        }
        public ContentInfo(IBlockSink sink)
        {
            this.sink = sink;
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            ContentType.Encode(inner);
            // When the content is marked absent, the SEQUENCE holds only the OID.
            if (Content.IsPresent())
            {
                Content.Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // The content cannot be chosen until the whole OID has been read.
            offset = ContentType.ReadFrom(data, offset);
            if (!ContentType.Complete)
            {
                return offset;
            }
            // Bytes taken by the OID element, header included. With definite length, if this
            // already covers the SEQUENCE, there is no content. Example: Length 11 with a 2-byte
            // header and a 9-byte OID gives 11 >= 11, so the content is absent.
            int consumed = ContentType.HeaderLength + ContentType.Length;
            // With indefinite length, two zero tag bytes right after the type identifier are the
            // end-of-contents marker, so the content is absent. At least two bytes must be
            // buffered before this test can be made. Once the content header has been read, a
            // resumed call starts inside the content, where zero bytes end inner elements.
            if (IndefiniteLength)
            {
                if (offset + 1 >= data.Length)
                {
                    return offset;
                }
                if (!Content.HeaderParsed && PeekTag(data, offset) == 0 && PeekTag(data, offset + 1) == 0)
                {
                    Content.SetPresent(false);
                }
            }
            else if (consumed >= Length)
            {
                Content.SetPresent(false);
            }
            if (Content.IsPresent())
            {
                // The PKCS#7 identifiers choose the element: 1.7.3 is enveloped data, 1.7.2 signed
                // data, 1.7.1 data read as an octet string, 1.9.16.1.9 compressed data and 1.7.6
                // encrypted data. 1.3.6.1.5.5.7.12.3 is read as opaque content.
                if (ContentType.Value.Equals("1.2.840.113549.1.7.3"))
                {
                    offset = Content.ReadTagged(data, offset, new EncryptedKeyBundle(sink));
                }
                else if (ContentType.Value.Equals("1.2.840.113549.1.7.2"))
                {
                    offset = Content.ReadTagged(data, offset, new SignedData(sink));
                }
                else if (ContentType.Value.Equals("1.2.840.113549.1.7.1"))
                {
                    offset = Content.ReadTagged(data, offset, new ConstructedOctetString(sink));
                }
                else if (ContentType.Value.Equals("1.2.840.113549.1.9.16.1.9"))
                {
                    offset = Content.ReadTagged(data, offset, new CompressedData(sink));
                }
                else if (ContentType.Value.Equals("1.2.840.113549.1.7.6"))
                {
                    offset = Content.ReadTagged(data, offset, new EncryptedData());
                }
                else if (ContentType.Value.Equals("1.3.6.1.5.5.7.12.3"))
                {
                    offset = Content.ReadTagged(data, offset, new OpaqueContent());
                }
                else
                {
                    // Any other OID stops decoding with code 224, and the OID is included in the
                    // message.
                    throw new EngineException(UnrecognizedContentErrorCode, "Unrecognized Content-Type object identifier " + ContentType.Value);
                }
            }
            // The content is still partial, so FinishDecode is deferred and the next call resumes
            // inside the content.
            if (Content.IsPresent() && !Content.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// Sequence of certificates. Decoding waits until the whole sequence is buffered, then reads
    /// certificates one after another up to its declared length.
    /// </summary>
    internal class CertificateSet : Asn1Element
    {
        internal ObjectList Items = new ObjectList();
        public CertificateSet()
        {
            Tag = 48;
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Nothing is consumed until the whole declared length is buffered. Until then the
            // original offset is returned.
            if (offset + Length > data.Length)
            {
                return offset;
            }
            int end = offset + Length;
            // Reads certificates back to back up to the declared end. If one is incomplete, the
            // method returns at the offset that certificate reached.
            while (offset < end)
            {
                Certificate2 certificate = new Certificate2();
                offset = certificate.ReadFrom(data, offset);
                if (!certificate.Complete)
                {
                    return offset;
                }
                Items.Add(certificate);
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
        public override void Encode(Asn1Writer writer)
        {
            // Every item is cast to Certificate2 and encoded in list order inside the SEQUENCE
            // tag.
            Asn1Writer inner = new Asn1Writer();
            for (int i = 0; i < Items.Size(); i++)
            {
                ((Certificate2)Items.Get(i)).Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
    }
    /// <summary>
    /// SEQUENCE of two unsigned-byte fields, modulus then exponent, matching the layout of the
    /// RSAPublicKey structure. SubjectPublicKeyInfo builds it from rsaEncryption key bits.
    /// </summary>
    internal class RsaPublicKey2 : Asn1Element
    {
        internal Asn1OctetContent Modulus = new Asn1OctetContent();
        internal Asn1OctetContent Exponent = new Asn1OctetContent();
        public RsaPublicKey2()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Modulus.Encode(inner);
            Exponent.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // The exponent is read only after the modulus is complete.
            offset = Modulus.ReadFrom(data, offset);
            if (!Modulus.Complete)
            {
                return offset;
            }
            offset = Exponent.ReadFrom(data, offset);
            if (!Exponent.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// Encodes the key info for an elliptic-curve key: a SEQUENCE whose first part pairs the
    /// id-ecPublicKey OID with CurveOid and whose second part is CurveParameters written as a
    /// primitive with tag 3 (BIT STRING). Decoding is left to the base class.
    /// </summary>
    internal class EcCurveInfo : Asn1Element
    {
        internal string CurveOid;
        internal byte[] CurveParameters;
        public EcCurveInfo()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            inner.BeginSequence();
            inner.WriteOid("1.2.840.10045.2.1");
            inner.WriteOid(CurveOid);
            // The outer writer holds the algorithm pair from the inner writer, followed by the key
            // bits.
            Asn1Writer outer = new Asn1Writer();
            outer.BeginSequence();
            outer.Append(inner.ToArray());
            outer.WritePrimitive(CurveParameters, 3);
            writer.Append(outer.ToArray());
        }
    }
    /// <summary>
    /// Same shape as EcCurveInfo, except that the inner algorithm sequence holds only the Label OID
    /// and no second OID.
    /// </summary>
    internal class LabeledPayload : Asn1Element
    {
        internal string Label;
        internal byte[] Payload;
        public LabeledPayload()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            // Two nested StartSequence calls: the outer one covers the whole value and the inner
            // one only the OID. Each is closed by its EndSequence.
            inner.StartSequence();
            inner.StartSequence();
            inner.WriteOid(Label);
            inner.EndSequence();
            // Payload is written as a primitive with tag 3 (BIT STRING) after the inner sequence
            // is closed.
            inner.WritePrimitive(Payload, 3);
            inner.EndSequence();
            writer.Append(inner.ToArray());
        }
    }
    /// <summary>
    /// SEQUENCE of two Asn1Time values read and written in order. TbsCertificate uses it for its
    /// Validity field.
    /// </summary>
    internal class DsaSignature : Asn1Element
    {
        internal Asn1Time RValue = new Asn1Time();
        internal Asn1Time SValue = new Asn1Time();
        public DsaSignature()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            RValue.Encode(inner);
            SValue.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // The second value is read only once the first is complete.
            offset = RValue.ReadFrom(data, offset);
            if (!RValue.Complete)
            {
                return offset;
            }
            offset = SValue.ReadFrom(data, offset);
            if (!SValue.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// SEQUENCE of an AlgorithmIdentifier and a BIT STRING of key bits. Once both are decoded, the
    /// key bits are turned into PublicKey according to the algorithm OID.
    /// </summary>
    internal class SubjectPublicKeyInfo : Asn1Element
    {
        /// <summary>
        /// Code used by both exceptions for key bits this class cannot interpret.
        /// </summary>
        public const int UnrecognizedKeyErrorCode = 225;
        /// <summary>
        /// Filled only by decoding. Encode writes KeyBits and ignores this field.
        /// </summary>
        internal Asn1Element PublicKey;
        internal AlgorithmIdentifier Algorithm = new AlgorithmIdentifier();
        internal Asn1BitString KeyBits = new Asn1BitString();
        public SubjectPublicKeyInfo()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Algorithm.Encode(inner);
            KeyBits.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Algorithm.ReadFrom(data, offset);
            if (!Algorithm.Complete)
            {
                return offset;
            }
            offset = KeyBits.ReadFrom(data, offset);
            if (!KeyBits.Complete)
            {
                return offset;
            }
            byte[] bits = KeyBits.ValueBytes;
            // The first content byte of a BIT STRING counts the unused trailing bits. Only zero is
            // accepted here; any other value stops decoding with code 225.
            if (bits[0] != 0)
            {
                throw new EngineException(UnrecognizedKeyErrorCode, "Unrecognized public key format.");
            }
            // Drops that leading count byte. Example: 271 bytes of bit-string content leave 270
            // key bytes.
            byte[] keyBytes = new byte[bits.Length - 1];
            ArrayCopyHelper.Copy(bits, 1, keyBytes, 0, keyBytes.Length);
            // rsaEncryption (1.2.840.113549.1.1.1): the key bytes hold an RSAPublicKey SEQUENCE.
            // Since they are fully in memory, one ReadFrom from offset 0 is enough.
            if (Algorithm.Algorithm.Value.Equals("1.2.840.113549.1.1.1"))
            {
                PublicKey = new RsaPublicKey2();
                PublicKey.ReadFrom(keyBytes, 0);
            }
            else if (Algorithm.Algorithm.Value.Equals("1.2.840.10040.4.1"))
            {
                // DSA (1.2.840.10040.4.1): the key is a single INTEGER, read as octet content.
                PublicKey = new Asn1OctetContent();
                PublicKey.ReadFrom(keyBytes, 0);
            }
            else if (Algorithm.Algorithm.Value.Equals("1.2.840.10045.2.1"))
            {
                // id-ecPublicKey (1.2.840.10045.2.1): the key bytes are the curve point and are
                // kept as they are.
                PublicKey = new Asn1BitString(keyBytes);
            }
            else if (Algorithm.Algorithm.Value.Equals("1.3.101.112") || Algorithm.Algorithm.Value.Equals("1.3.101.113"))
            {
                PublicKey = new Asn1BitString(keyBytes);
            }
            else
            {
                // Any other algorithm stops decoding with code 225, and the OID is included in the
                // message.
                throw new EngineException(UnrecognizedKeyErrorCode, "Unrecognized public key format (algorithm: " + Algorithm.Algorithm.Value + ").");
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// X.509 TBSCertificate: optional [0] version, then serial, signature algorithm, issuer,
    /// validity, subject and key info, then the optional [1] and [2] unique ids and [3] extensions.
    /// Decoding resumes field by field across calls.
    /// </summary>
    internal class TbsCertificate : Asn1Element
    {
        /// <summary>
        /// These three flags record that the tag check for each trailing optional field has been
        /// done. A resumed call that starts inside the field then does not peek at a byte in its
        /// middle.
        /// </summary>
        private bool issuerUniqueIdChecked;
        private bool subjectUniqueIdChecked;
        private bool extensionsChecked;
        internal ExplicitTaggedValue Version = new ExplicitTaggedValue(160);
        internal RawContentOctets SerialNumber = new RawContentOctets();
        internal AlgorithmIdentifier SignatureAlgorithm = new AlgorithmIdentifier();
        internal RawDistinguishedName Issuer = new RawDistinguishedName();
        internal DsaSignature Validity = new DsaSignature();
        internal RawDistinguishedName Subject = new RawDistinguishedName();
        internal SubjectPublicKeyInfo SubjectPublicKeyInfo = new SubjectPublicKeyInfo();
        internal ImplicitTag IssuerUniqueId = new ImplicitTag();
        internal ImplicitTag SubjectUniqueId = new ImplicitTag();
        internal ImplicitTag Extensions = new ImplicitTag();
        public TbsCertificate()
        {
            Tag = 48;
            // 161, 162 and 163 are the context constructed tags [1], [2] and [3]. All three start
            // absent and become present only when their tag is seen.
            IssuerUniqueId.SetTag(161);
            SubjectUniqueId.SetTag(162);
            Extensions.SetTag(163);
            IssuerUniqueId.SetPresent(false);
            SubjectUniqueId.SetPresent(false);
            Extensions.SetPresent(false);
            // Gives the explicit [0] wrapper a VersionNumber to decode into.
            Version.InnerValue = new VersionNumber();
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            // The version is written only when it has a value. Without it the SEQUENCE starts with
            // the serial number.
            if (Version.HasValue)
            {
                Version.Encode(inner);
            }
            SerialNumber.Encode(inner);
            SignatureAlgorithm.Encode(inner);
            Issuer.Encode(inner);
            Validity.Encode(inner);
            Subject.Encode(inner);
            SubjectPublicKeyInfo.Encode(inner);
            if (IssuerUniqueId.IsPresent())
            {
                // The tag is set again just before encoding, so these fields always go out as [1],
                // [2] and [3].
                IssuerUniqueId.SetTag(161);
                IssuerUniqueId.Encode(inner);
            }
            if (SubjectUniqueId.IsPresent())
            {
                SubjectUniqueId.SetTag(162);
                SubjectUniqueId.Encode(inner);
            }
            if (Extensions.IsPresent())
            {
                Extensions.SetTag(163);
                Extensions.Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // An empty remainder gives no tag to look at, so the method waits for more data.
            if (offset >= data.Length)
            {
                return offset;
            }
            // Version is optional and only recognised by the tag 160, or by its header already
            // read when a resumed call starts inside it. When the first byte is anything else, the
            // serial number comes first.
            if (Version.HeaderParsed || PeekTag(data, offset) == 160)
            {
                offset = Version.ReadFrom(data, offset);
                if (!Version.Complete)
                {
                    return offset;
                }
            }
            else if (!Version.Complete)
            {
                // No [0] tag was found, so the version is marked absent and the serial number is
                // read at this offset.
                Version.SetPresent(false);
            }
            // The next six fields are required and are read in order. Each must complete before
            // the next is tried.
            offset = SerialNumber.ReadFrom(data, offset);
            if (!SerialNumber.Complete)
            {
                return offset;
            }
            offset = SignatureAlgorithm.ReadFrom(data, offset);
            if (!SignatureAlgorithm.Complete)
            {
                return offset;
            }
            offset = Issuer.ReadFrom(data, offset);
            if (!Issuer.Complete)
            {
                return offset;
            }
            offset = Validity.ReadFrom(data, offset);
            if (!Validity.Complete)
            {
                return offset;
            }
            offset = Subject.ReadFrom(data, offset);
            if (!Subject.Complete)
            {
                return offset;
            }
            offset = SubjectPublicKeyInfo.ReadFrom(data, offset);
            if (!SubjectPublicKeyInfo.Complete)
            {
                return offset;
            }
            // Each trailing optional field needs at least one buffered byte so its tag can be
            // peeked at. With none, the method returns and waits for more data.
            if (!issuerUniqueIdChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                // Runs once. The flag it sets keeps later resumed calls from checking again.
                CheckIssuerUniqueIdTag(data, offset);
            }
            if (IssuerUniqueId.IsPresent())
            {
                offset = IssuerUniqueId.ReadFrom(data, offset);
                if (!IssuerUniqueId.Complete)
                {
                    return offset;
                }
            }
            if (!subjectUniqueIdChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckSubjectUniqueIdTag(data, offset);
            }
            if (SubjectUniqueId.IsPresent())
            {
                offset = SubjectUniqueId.ReadFrom(data, offset);
                if (!SubjectUniqueId.Complete)
                {
                    return offset;
                }
            }
            if (!extensionsChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckExtensionsTag(data, offset);
            }
            if (Extensions.IsPresent())
            {
                offset = Extensions.ReadFrom(data, offset);
                if (!Extensions.Complete)
                {
                    return offset;
                }
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
        /// <summary>
        /// Marks the issuer id present only for tag 161; any other byte leaves it absent. The check
        /// is recorded as done either way.
        /// </summary>
        private void CheckIssuerUniqueIdTag(byte[] data, int offset)
        {
            if (PeekTag(data, offset) == 161)
            {
                IssuerUniqueId.SetPresent(true);
            }
            issuerUniqueIdChecked = true;
        }
        /// <summary>
        /// Same check for tag 162 and the subject unique id.
        /// </summary>
        private void CheckSubjectUniqueIdTag(byte[] data, int offset)
        {
            if (PeekTag(data, offset) == 162)
            {
                SubjectUniqueId.SetPresent(true);
            }
            subjectUniqueIdChecked = true;
        }
        /// <summary>
        /// Same check for tag 163 and the extensions.
        /// </summary>
        private void CheckExtensionsTag(byte[] data, int offset)
        {
            if (PeekTag(data, offset) == 163)
            {
                Extensions.SetPresent(true);
            }
            extensionsChecked = true;
        }
    }
    /// <summary>
    /// X.509 Certificate SEQUENCE: the TBS part, the outer signature algorithm and the signature
    /// BIT STRING, decoded in that order.
    /// </summary>
    internal class Certificate2 : Asn1Element
    {
        /// <summary>
        /// When set, Encode writes these bytes through AppendEncoded in place of building the
        /// encoding from the fields. Decoding here does not fill it.
        /// </summary>
        internal byte[] RawBytes;
        internal TbsCertificate TbsCertificate = new TbsCertificate();
        internal AlgorithmIdentifier CertSignatureAlgorithm = new AlgorithmIdentifier();
        internal Asn1BitString Signature = new Asn1BitString();
        public Certificate2()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            if (RawBytes != null)
            {
                writer.AppendEncoded(RawBytes);
                return;
            }
            Asn1Writer inner = new Asn1Writer();
            TbsCertificate.Encode(inner);
            CertSignatureAlgorithm.Encode(inner);
            Signature.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        /// <summary>
        /// Each part must be complete before the next one is read. A partial part makes the method
        /// return so the next call can continue.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = TbsCertificate.ReadFrom(data, offset);
            if (!TbsCertificate.Complete)
            {
                return offset;
            }
            offset = CertSignatureAlgorithm.ReadFrom(data, offset);
            if (!CertSignatureAlgorithm.Complete)
            {
                return offset;
            }
            offset = Signature.ReadFrom(data, offset);
            if (!Signature.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    internal class OtherAlgorithmIdentifier : AlgorithmIdentifier
    {
        public OtherAlgorithmIdentifier()
        {
        }
    }
    /// <summary>
    /// AlgorithmIdentifier preset to MGF1 (1.2.840.113549.1.1.8). Its parameters are the hash
    /// algorithm, which defaults to SHA-1 (1.3.14.3.2.26) with no parameters.
    /// </summary>
    internal class PssParameters : AlgorithmIdentifier
    {
        internal DigestAlgorithmIdentifier HashAlgorithm = new DigestAlgorithmIdentifier();
        public PssParameters()
        {
            Algorithm.Value = "1.2.840.113549.1.1.8";
            // Parameters refers to the same object as HashAlgorithm, so a change to HashAlgorithm
            // is what gets encoded as the MGF1 hash.
            Parameters = HashAlgorithm;
            HashAlgorithm.Parameters.SetPresent(false);
            HashAlgorithm.Algorithm.Value = "1.3.14.3.2.26";
        }
    }
    /// <summary>
    /// SEQUENCE of four optional context fields, [0] digest algorithm, [1] MGF1 parameters, [2]
    /// KeyLength and [3] Rounds, laid out like the PKCS #1 RSASSA-PSS parameters. The defaults are
    /// SHA-1, MGF1 with SHA-1, 20 and 1.
    /// </summary>
    internal class OriginatorInfo : Asn1Element
    {
        internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();
        internal PssParameters Parameters = new PssParameters();
        internal Asn1Integer KeyLength = new Asn1Integer();
        internal Asn1Integer Rounds = new Asn1Integer();
        public OriginatorInfo()
        {
            DigestAlgorithm.Algorithm.Value = "1.3.14.3.2.26";
            DigestAlgorithm.Parameters.SetPresent(false);
            // These defaults stay in place when decoding finds no [2] or [3] field.
            KeyLength.Number = 20;
            Rounds.Number = 1;
            Tag = 48;
        }
        /// <summary>
        /// Applies the defaults first, then replaces the digest and the MGF1 hash OIDs with the
        /// ones given.
        /// </summary>
        public OriginatorInfo(string digestOid, string hashOid, int keyLength)
        {
            DigestAlgorithm.Algorithm.Value = "1.3.14.3.2.26";
            DigestAlgorithm.Parameters.SetPresent(false);
            KeyLength.Number = 20;
            Rounds.Number = 1;
            Tag = 48;
            DigestAlgorithm.Algorithm.Value = digestOid;
            Parameters.HashAlgorithm.Algorithm.Value = hashOid;
            if (keyLength < 0)
            {
                // A negative keyLength is derived from the digest size, which is divided by 8.
                // Example: a size of 256 gives 32, and a size of 160 gives 20.
                keyLength = CipherFactory.GetDigestSize(AlgorithmOids.GetDigestName(digestOid)) / 8;
            }
            KeyLength.Number = keyLength;
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Each field is read only when its tag comes next. The explicit wrapper is read as a
            // generic element and its content bytes are parsed into the target field; fields not
            // found keep their defaults.
            if (PeekTag(data, offset) == 160)
            {
                Asn1Element digestElement = new Asn1Element();
                digestElement.SetTag(160);
                offset = digestElement.ReadFrom(data, offset);
                DigestAlgorithm.Parse(digestElement.ValueBytes);
            }
            if (PeekTag(data, offset) == 161)
            {
                Asn1Element paramsElement = new Asn1Element();
                paramsElement.SetTag(161);
                offset = paramsElement.ReadFrom(data, offset);
                Parameters.Parse(paramsElement.ValueBytes);
            }
            if (PeekTag(data, offset) == 162)
            {
                Asn1Element keyLengthElement = new Asn1Element();
                keyLengthElement.SetTag(162);
                offset = keyLengthElement.ReadFrom(data, offset);
                KeyLength.Parse(keyLengthElement.ValueBytes);
            }
            if (PeekTag(data, offset) == 163)
            {
                Asn1Element roundsElement = new Asn1Element();
                roundsElement.SetTag(163);
                offset = roundsElement.ReadFrom(data, offset);
                Rounds.Parse(roundsElement.ValueBytes);
            }
            // Marks the element complete after the optional fields without calling FinishDecode.
            Complete = true;
            return offset;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Asn1Writer digestPart;
            // The digest is written only when it is not the SHA-1 default. Leaving the default out
            // is how DER writes DEFAULT fields.
            if (DigestAlgorithm != null && !DigestAlgorithm.Algorithm.Value.Equals("1.3.14.3.2.26"))
            {
                digestPart = new Asn1Writer();
                DigestAlgorithm.Encode(digestPart);
                digestPart.WrapInTag(160);
                inner.Append(digestPart.ToArray());
            }
            Asn1Writer paramsPart;
            // Same rule for the MGF1 hash: the [1] field appears only when its hash is not SHA-1.
            if (Parameters != null && Parameters.HashAlgorithm != null && !Parameters.HashAlgorithm.Algorithm.Value.Equals("1.3.14.3.2.26"))
            {
                paramsPart = new Asn1Writer();
                Parameters.Encode(paramsPart);
                paramsPart.WrapInTag(161);
                inner.Append(paramsPart.ToArray());
            }
            // KeyLength and Rounds are always written, even when they hold their defaults of 20
            // and 1.
            Asn1Writer keyLengthPart = new Asn1Writer();
            KeyLength.Encode(keyLengthPart);
            keyLengthPart.WrapInTag(162);
            inner.Append(keyLengthPart.ToArray());
            Asn1Writer roundsPart = new Asn1Writer();
            Rounds.Encode(roundsPart);
            roundsPart.WrapInTag(163);
            inner.Append(roundsPart.ToArray());
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
    }
    /// <summary>
    /// SEQUENCE of a version, a full certificate and an extensions field. All three are required
    /// when decoding and are read in order.
    /// </summary>
    internal class ExtendedCertificateInfo : Asn1Element
    {
        internal VersionNumber Version = new VersionNumber();
        internal Certificate2 Certificate = new Certificate2();
        internal ImplicitTag Extensions = new ImplicitTag();
        public ExtendedCertificateInfo()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Version.Encode(inner);
            Certificate.Encode(inner);
            Extensions.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.Complete)
            {
                return offset;
            }
            offset = Certificate.ReadFrom(data, offset);
            if (!Certificate.Complete)
            {
                return offset;
            }
            offset = Extensions.ReadFrom(data, offset);
            if (!Extensions.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// Signed wrapper around ExtendedCertificateInfo: the info, then the signature algorithm, then
    /// the signature bits.
    /// </summary>
    internal class ExtendedCertificate : Asn1Element
    {
        internal ExtendedCertificateInfo Info = new ExtendedCertificateInfo();
        internal OtherAlgorithmIdentifier Algorithm = new OtherAlgorithmIdentifier();
        internal Asn1BitString Signature = new Asn1BitString();
        public ExtendedCertificate()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Info.Encode(inner);
            Algorithm.Encode(inner);
            Signature.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Info.ReadFrom(data, offset);
            if (!Info.Complete)
            {
                return offset;
            }
            offset = Algorithm.ReadFrom(data, offset);
            if (!Algorithm.Complete)
            {
                return offset;
            }
            offset = Signature.ReadFrom(data, offset);
            if (!Signature.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// CHOICE between an ExtendedCertificate (first tag 160) and a plain certificate (first tag
    /// 48). The bytes consumed are kept in Buffer so GetBytes can return the exact received
    /// encoding.
    /// </summary>
    internal class ExtendedCertificateOrCertificate : Asn1Choice
    {
        /// <summary>
        /// Code used when Encode finds neither alternative set.
        /// </summary>
        public const int NoChoiceErrorCode = 226;
        internal Certificate2 Certificate;
        internal ExtendedCertificate ExtendedCertificate;
        /// <summary>
        /// Keeps the choice made from the first tag across resumed calls, so the tag is peeked at
        /// only once.
        /// </summary>
        private bool choiceResolved;
        /// <summary>
        /// Collects the byte ranges consumed by each ReadFrom call.
        /// </summary>
        internal ByteBuffer Buffer = new ByteBuffer(0);
        public ExtendedCertificateOrCertificate()
        {
        }
        public override void Encode(Asn1Writer writer)
        {
            if (Certificate == null && ExtendedCertificate == null)
            {
                throw new EngineException(NoChoiceErrorCode, "None of the choices were specified in ExtendedCertificateOrCertificate.");
            }
            // If both alternatives are set, the plain certificate is encoded and the extended one
            // is ignored.
            if (Certificate != null)
            {
                Certificate.Encode(writer);
                return;
            }
            if (ExtendedCertificate != null)
            {
                ExtendedCertificate.Encode(writer);
            }
        }
        public override int ReadFrom(byte[] data, int offset)
        {
            // Once complete, further calls consume nothing and return the offset unchanged.
            if (Complete)
            {
                return offset;
            }
            int start = offset;
            // A child that is already complete while the choice itself is not gets dropped here.
            if (Certificate != null && Certificate.Complete)
            {
                Certificate = null;
            }
            if (ExtendedCertificate != null && ExtendedCertificate.Complete)
            {
                ExtendedCertificate = null;
            }
            if (!choiceResolved)
            {
                // With no byte to peek at, the alternative cannot be chosen yet, so the method
                // returns at the same offset.
                if (offset >= data.Length)
                {
                    Buffer.AppendRange(data, start, offset);
                    return offset;
                }
                if (PeekTag(data, offset) == 160)
                {
                    ExtendedCertificate = new ExtendedCertificate();
                    choiceResolved = true;
                }
                else if (PeekTag(data, offset) == 48)
                {
                    Certificate = new Certificate2();
                    choiceResolved = true;
                }
                else
                {
                    // Any first tag other than 160 or 48 stops decoding with code 222.
                    throw new EngineException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
                }
            }
            if (ExtendedCertificate != null)
            {
                offset = ExtendedCertificate.ReadFrom(data, offset);
                // Takes the chosen child's header length, length and completion, so callers see
                // this choice as the element it holds.
                HeaderLength = ExtendedCertificate.HeaderLength;
                Length = ExtendedCertificate.Length;
                Complete = ExtendedCertificate.Complete;
            }
            else if (Certificate != null)
            {
                offset = Certificate.ReadFrom(data, offset);
                HeaderLength = Certificate.HeaderLength;
                Length = Certificate.Length;
                Complete = Certificate.Complete;
            }
            // Records the bytes consumed in this call, from start to the new offset.
            Buffer.AppendRange(data, start, offset);
            return offset;
        }
        public byte[] GetBytes()
        {
            // After a complete decode, the captured input bytes are returned rather than a
            // re-encoding.
            if (Complete && Buffer.Length() > 0)
            {
                return Buffer.ToArray();
            }
            return GetEncoded();
        }
    }
    /// <summary>
    /// SET (tag 49) of certificate choices. SignedData sets its tag to 160 so it is read as the [0]
    /// field. CreateChild gives the base class a new choice element for each entry during decoding.
    /// </summary>
    internal class ExtendedCertificatesAndCertificates : Asn1ConstructedElement
    {
        public ExtendedCertificatesAndCertificates()
        {
            Tag = 49;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            // Children are encoded in list order inside the SET tag.
            for (int i = 0; i < Children.Size(); i++)
            {
                if (!(Children.Get(i) is Asn1Element))
                {
                    throw new EngineException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
                }
                ((ExtendedCertificateOrCertificate)Children.Get(i)).Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override Asn1Element CreateChild()
        {
            return new ExtendedCertificateOrCertificate();
        }
    }
    internal class DigestAlgorithmIdentifier : AlgorithmIdentifier
    {
        public DigestAlgorithmIdentifier()
        {
        }
    }
    /// <summary>
    /// SET (tag 49) of digest algorithm identifiers. During decoding, CreateChild supplies one
    /// DigestAlgorithmIdentifier per entry.
    /// </summary>
    internal class DigestAlgorithmIdentifiers : Asn1ConstructedElement
    {
        public DigestAlgorithmIdentifiers()
        {
            Tag = 49;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            for (int i = 0; i < Children.Size(); i++)
            {
                // Encoding stops with code 222 if any child is not a DigestAlgorithmIdentifier.
                if (!(Children.Get(i) is DigestAlgorithmIdentifier))
                {
                    throw new EngineException(222, "Type validation error in DigestAlgorithmIdentifiers.");
                }
                ((DigestAlgorithmIdentifier)Children.Get(i)).Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override Asn1Element CreateChild()
        {
            return new DigestAlgorithmIdentifier();
        }
    }
    internal class NullPrimitive : Asn1OctetString
    {
        public NullPrimitive()
        {
        }
    }
    /// <summary>
    /// CMS SignerInfo: version, a signer identifier chosen by the version, digest algorithm,
    /// optional [0] signed attributes, signature algorithm, signature, and optional [1] unsigned
    /// attributes.
    /// </summary>
    internal class SignerInfo : Asn1Element
    {
        /// <summary>
        /// Like the flags in TbsCertificate, these keep each optional-attribute tag check to a
        /// single peek across resumed calls.
        /// </summary>
        private bool signedAttributesChecked;
        private bool unsignedAttributesChecked;
        internal VersionNumber Version = new VersionNumber();
        internal RawEncodedValue IssuerAndSerial = new RawEncodedValue();
        /// <summary>
        /// Signer identifier for version 3. It is written with tag 128, the context-specific
        /// primitive [0].
        /// </summary>
        internal ContextOctets SubjectKeyId = new ContextOctets();
        internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();
        internal AttributeSet SignedAttributes = new AttributeSet();
        internal AlgorithmIdentifier SignatureAlgorithm = new DigestAlgorithmIdentifier();
        internal NullPrimitive Signature = new NullPrimitive();
        internal ImplicitTag UnsignedAttributes = new ImplicitTag();
        public SignerInfo()
        {
            Tag = 48;
            SignedAttributes.SetPresent(false);
            UnsignedAttributes.SetPresent(false);
            // Both attribute sets start absent and use [0] (160) and [1] (161). Decoding marks
            // them present when the tag is seen.
            SignedAttributes.Tag = 160;
            UnsignedAttributes.Tag = 161;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Version.Encode(inner);
            // Version 1 writes the issuer-and-serial form and version 3 writes the key identifier.
            // Any other version writes no signer identifier.
            if (Version.Number == 1)
            {
                IssuerAndSerial.Encode(inner);
            }
            else if (Version.Number == 3)
            {
                SubjectKeyId.Tag = 128;
                SubjectKeyId.Encode(inner);
            }
            DigestAlgorithm.Encode(inner);
            if (SignedAttributes.IsPresent())
            {
                SignedAttributes.SetTag(160);
                SignedAttributes.Encode(inner);
            }
            SignatureAlgorithm.Encode(inner);
            Signature.Encode(inner);
            if (UnsignedAttributes.IsPresent())
            {
                UnsignedAttributes.SetTag(161);
                UnsignedAttributes.Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.Complete)
            {
                return offset;
            }
            // The version decides which signer identifier is read. Any version other than 1 or 3
            // stops decoding with code 446.
            if (Version.Number == 1)
            {
                offset = IssuerAndSerial.ReadFrom(data, offset);
                if (!IssuerAndSerial.Complete)
                {
                    return offset;
                }
            }
            else if (Version.Number == 3)
            {
                offset = SubjectKeyId.ReadFrom(data, offset);
                if (!SubjectKeyId.Complete)
                {
                    return offset;
                }
            }
            else
            {
                throw new EngineException(446, "not supported version number");
            }
            offset = DigestAlgorithm.ReadFrom(data, offset);
            if (!DigestAlgorithm.Complete)
            {
                return offset;
            }
            // Peeks at the tag after the digest algorithm once, which needs at least one buffered
            // byte.
            if (!signedAttributesChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckSignedAttributesTag(data, offset);
            }
            if (SignedAttributes.IsPresent())
            {
                offset = SignedAttributes.ReadFrom(data, offset);
                if (!SignedAttributes.Complete)
                {
                    return offset;
                }
            }
            offset = SignatureAlgorithm.ReadFrom(data, offset);
            if (!SignatureAlgorithm.Complete)
            {
                return offset;
            }
            offset = Signature.ReadFrom(data, offset);
            if (!Signature.Complete)
            {
                return offset;
            }
            // Unsigned attributes are looked for only when bytes remain after the signature. If
            // the buffer ends exactly at the signature, the element finishes without them.
            if (offset < data.Length)
            {
                if (!unsignedAttributesChecked)
                {
                    CheckUnsignedAttributesTag(data, offset);
                }
                if (UnsignedAttributes.IsPresent())
                {
                    offset = UnsignedAttributes.ReadFrom(data, offset);
                    if (!UnsignedAttributes.Complete)
                    {
                        return offset;
                    }
                }
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
        protected internal void CheckSignedAttributesTag(byte[] data, int offset)
        {
            // Signed attributes count as present only for the exact tag 160.
            if (PeekTag(data, offset) == 160)
            {
                SignedAttributes.SetPresent(true);
            }
            else
            {
                SignedAttributes.SetPresent(false);
            }
            signedAttributesChecked = true;
        }
        protected internal void CheckUnsignedAttributesTag(byte[] data, int offset)
        {
            // Only the bits of 160 are compared here. Example: 161 & 160 = 160 counts as present,
            // while 48 & 160 = 32 does not.
            if ((PeekTag(data, offset) & 160) == 160)
            {
                UnsignedAttributes.SetPresent(true);
            }
            else
            {
                UnsignedAttributes.SetPresent(false);
            }
            unsignedAttributesChecked = true;
        }
    }
    /// <summary>
    /// SET (tag 49) of SignerInfo. CreateChild supplies each entry during decoding, and Encode
    /// stops with code 222 if a child is of another type.
    /// </summary>
    internal class SignerInfos : Asn1ConstructedElement
    {
        public SignerInfos()
        {
            Tag = 49;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            for (int i = 0; i < Children.Size(); i++)
            {
                if (!(Children.Get(i) is SignerInfo))
                {
                    throw new EngineException(222, "Type validation error in SignerInfos.");
                }
                ((SignerInfo)Children.Get(i)).Encode(inner);
            }
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override Asn1Element CreateChild()
        {
            return new SignerInfo();
        }
    }
    /// <summary>
    /// CMS SignedData: version, digest algorithms, encapsulated content, optional [0] certificates,
    /// optional [1] CRLs, then signer infos.
    /// </summary>
    internal class SignedData : Asn1Element
    {
        /// <summary>
        /// These record that the tag checks for the optional certificates and CRLs are done, so
        /// resumed calls do not peek again.
        /// </summary>
        private bool certificatesChecked;
        private bool crlsChecked;
        internal VersionNumber Version = new VersionNumber();
        internal DigestAlgorithmIdentifiers DigestAlgorithms = new DigestAlgorithmIdentifiers();
        internal ContentInfo EncapContentInfo = new ContentInfo();
        internal ExtendedCertificatesAndCertificates Certificates = new ExtendedCertificatesAndCertificates();
        internal ImplicitTag Crls = new ImplicitTag();
        internal SignerInfos SignerInfos = new SignerInfos();
        public SignedData()
        {
            Tag = 48;
            // The certificates set uses the [0] tag 160 in place of its SET tag. CRLs start
            // absent.
            Certificates.Tag = 160;
            Crls.SetPresent(false);
        }
        public SignedData(IBlockSink sink)
        {
            // The sink goes to the encapsulated ContentInfo, so its data content can be streamed.
            EncapContentInfo = new ContentInfo(sink);
            Tag = 48;
            Certificates.Tag = 160;
            Crls.SetPresent(false);
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            // Encode always writes version 1, whatever value was decoded.
            Version.Number = 1;
            Version.Encode(inner);
            DigestAlgorithms.Encode(inner);
            EncapContentInfo.Encode(inner);
            if (Certificates.IsPresent())
            {
                Certificates.SetTag(160);
                Certificates.Encode(inner);
            }
            if (Crls.IsPresent())
            {
                Crls.SetTag(161);
                Crls.Encode(inner);
            }
            SignerInfos.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.Complete)
            {
                return offset;
            }
            offset = DigestAlgorithms.ReadFrom(data, offset);
            if (!DigestAlgorithms.Complete)
            {
                return offset;
            }
            offset = EncapContentInfo.ReadFrom(data, offset);
            if (!EncapContentInfo.Complete)
            {
                return offset;
            }
            // The optional certificates are detected by peeking at the tag after the encapsulated
            // content. This needs at least one buffered byte.
            if (!certificatesChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckCertificatesTag(data, offset);
            }
            if (Certificates.IsPresent())
            {
                offset = Certificates.ReadFrom(data, offset);
                if (!Certificates.Complete)
                {
                    return offset;
                }
            }
            // The CRL check follows the certificates. It needs its own buffered byte to peek at.
            if (!crlsChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }
                CheckCrlsTag(data, offset);
            }
            if (Crls.IsPresent())
            {
                offset = Crls.ReadFrom(data, offset);
                if (!Crls.Complete)
                {
                    return offset;
                }
            }
            // Signer infos are required and come last; FinishDecode runs only after they are
            // complete.
            offset = SignerInfos.ReadFrom(data, offset);
            if (!SignerInfos.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
        private void CheckCertificatesTag(byte[] data, int offset)
        {
            // Certificates count as present only for tag 160, the [0] field.
            if (PeekTag(data, offset) == 160)
            {
                Certificates.SetPresent(true);
            }
            else
            {
                Certificates.SetPresent(false);
            }
            certificatesChecked = true;
        }
        private void CheckCrlsTag(byte[] data, int offset)
        {
            // CRLs count as present only for tag 161, the [1] field.
            if (PeekTag(data, offset) == 161)
            {
                Crls.SetPresent(true);
            }
            else
            {
                Crls.SetPresent(false);
            }
            crlsChecked = true;
        }
    }
    internal class DigestNull : Asn1OctetString
    {
        public DigestNull()
        {
        }
    }
    /// <summary>
    /// DigestInfo SEQUENCE: the digest algorithm, then the digest value as an octet string. Both
    /// are read in order.
    /// </summary>
    internal class DigestInfo : Asn1Element
    {
        internal DigestAlgorithmIdentifier DigestAlgorithm = new DigestAlgorithmIdentifier();
        internal DigestNull DigestValue = new DigestNull();
        public DigestInfo()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            DigestAlgorithm.Encode(inner);
            DigestValue.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = DigestAlgorithm.ReadFrom(data, offset);
            if (!DigestAlgorithm.Complete)
            {
                return offset;
            }
            offset = DigestValue.ReadFrom(data, offset);
            if (!DigestValue.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    internal class CompressionAlgorithmId : AlgorithmIdentifier
    {
        public CompressionAlgorithmId()
        {
        }
    }
    /// <summary>
    /// SEQUENCE of a version, a compression algorithm and an encapsulated ContentInfo. The sink
    /// constructor passes the sink to that ContentInfo.
    /// </summary>
    internal class CompressedData : Asn1Element
    {
        internal VersionNumber Version = new VersionNumber();
        internal CompressionAlgorithmId CompressionAlgorithm = new CompressionAlgorithmId();
        internal ContentInfo EncapsulatedContent = new ContentInfo();
        public CompressedData()
        {
            Tag = 48;
        }
        public CompressedData(IBlockSink sink)
        {
            Tag = 48;
            EncapsulatedContent = new ContentInfo(sink);
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Version.Encode(inner);
            CompressionAlgorithm.Encode(inner);
            EncapsulatedContent.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.Complete)
            {
                return offset;
            }
            offset = CompressionAlgorithm.ReadFrom(data, offset);
            if (!CompressionAlgorithm.Complete)
            {
                return offset;
            }
            offset = EncapsulatedContent.ReadFrom(data, offset);
            if (!EncapsulatedContent.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    internal class OpaqueContent : Asn1Element
    {
        public OpaqueContent()
        {
            Tag = 4;
        }
        /// <summary>
        /// Skips the content without looking at it: marks itself complete and returns the offset
        /// just past the declared length. It does not check that those bytes are buffered.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            Complete = true;
            return offset + Length;
        }
    }
    /// <summary>
    /// SEQUENCE of a version and the encrypted content info, read in that order.
    /// </summary>
    internal class EncryptedData : Asn1Element
    {
        internal VersionNumber Version = new VersionNumber();
        internal PbeParameters2 EncryptedContent = new PbeParameters2();
        public EncryptedData()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Version.Encode(inner);
            EncryptedContent.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.Complete)
            {
                return offset;
            }
            offset = EncryptedContent.ReadFrom(data, offset);
            if (!EncryptedContent.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// SEQUENCE of an algorithm header followed by an octet-string payload. Both are read in order
    /// before FinishDecode runs.
    /// </summary>
    internal class ContentWrapper : Asn1Element
    {
        internal KeyAgreementParams Header = new KeyAgreementParams();
        internal Asn1OctetString Payload = new Asn1OctetString();
        public ContentWrapper()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer inner = new Asn1Writer();
            Header.Encode(inner);
            Payload.Encode(inner);
            inner.WrapInTag(Tag);
            writer.Append(inner.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Header.ReadFrom(data, offset);
            if (!Header.Complete)
            {
                return offset;
            }
            offset = Payload.ReadFrom(data, offset);
            if (!Payload.Complete)
            {
                return offset;
            }
            offset = FinishDecode(data, offset);
            return offset;
        }
    }
    internal class KeyAgreementParams : AlgorithmIdentifier
    {
        public KeyAgreementParams()
        {
        }
    }
}
