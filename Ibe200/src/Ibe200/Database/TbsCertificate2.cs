/*
 * Reads and writes a SEQUENCE of four parts in a fixed order: version, AlgorithmId, Issuer and
 * Extensions. Unlike the optional attribute sets elsewhere, Extensions is always encoded and must
 * decode, and it is tagged 160 (0xA0, context-specific [0]). Decoding returns at the first part
 * that fails, and reads the end of the SEQUENCE only after all four succeed.
 */
using System;

namespace Ibe200.Database
{
    internal class TbsCertificate2 : Asn1Element
    {
        internal VersionNumber Version = new VersionNumber();

        internal RawDistinguishedName AlgorithmId = new RawDistinguishedName();

        internal SubjectPublicKeyInfo Issuer = new SubjectPublicKeyInfo();

        internal AttributeSet Extensions = new AttributeSet();

        public TbsCertificate2() : base()
        {
            Tag = 48;
            // Set here so that both encode and decode expect the [0] tag instead of the set's
            // default tag.
            Extensions.Tag = 160;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            Version.Encode(content);
            AlgorithmId.Encode(content);
            Issuer.Encode(content);

            Extensions.Encode(content);

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());

        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.ReadFrom(data, offset);
            if (!Version.IsDecoded) { return offset; }

            offset = AlgorithmId.ReadFrom(data, offset);
            if (!AlgorithmId.IsDecoded) { return offset; }

            offset = Issuer.ReadFrom(data, offset);
            if (!Issuer.IsDecoded) { return offset; }

            // A missing Extensions part leaves this element undecoded, since it has no presence
            // check.
            offset = Extensions.ReadFrom(data, offset);
            if (!Extensions.IsDecoded) { return offset; }

            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
