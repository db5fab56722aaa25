/*
 * Reads and writes a SEQUENCE of version, private key algorithm and private key octets, followed
 * by an optional [0] attribute set. Any bytes that remain inside the SEQUENCE after these are kept
 * unparsed in TrailingData and written back by Encode. Decoding uses ContentLength to find where
 * the SEQUENCE ends, checks the next tag once per instance to see if attributes follow, and copies
 * whatever is left up to that end.
 */
using System;

namespace Ibe200.Database
{
    /// <summary>
    /// Private key information.
    /// </summary>
    internal class PrivateKeyInfo2 : Asn1Element
    {
        /// <summary>
        /// Set once the presence of the optional attributes has been checked.
        /// </summary>
        private bool attributesChecked;

        internal VersionNumber Version = new VersionNumber();

        internal PrivateKeyAlgorithm Algorithm = new PrivateKeyAlgorithm();

        internal PrivateKeyData PrivateKey = new PrivateKeyData();

        // attributes [0] IMPLICIT SET OF Attribute OPTIONAL
        internal AttributeSet Attributes = new AttributeSet();

        /// <summary>
        /// Holds bytes that could not be decoded, so an encode after a decode reproduces them.
        /// </summary>
        internal byte[] TrailingData;

        public PrivateKeyInfo2() : base()
        {
            Tag = 48;
            // Attributes start absent, so a newly built instance encodes without them unless a
            // caller marks them present.
            Attributes.SetPresent(false);
            Attributes.Tag = 160;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            Version.Encode(content);
            Algorithm.Encode(content);
            PrivateKey.Encode(content);

            if (Attributes.IsPresent())
            {
                // [0]
                Attributes.SetTag(160);
                // The tag is set again before writing, so the attributes always go out as [0] even
                // if their tag was changed.
                Attributes.Encode(content);
            }
            if (TrailingData != null) { content.WriteRaw(TrailingData); }

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // ContentLength must already hold this element's content length when this runs. For
            // example, content starting at offset 4 with length 30 gives end 34.
            int end = offset + ContentLength;
            offset = Version.ReadFrom(data, offset);
            if (!Version.IsDecoded) { return offset; }

            offset = Algorithm.ReadFrom(data, offset);
            if (!Algorithm.IsDecoded) { return offset; }

            offset = PrivateKey.ReadFrom(data, offset);
            if (!PrivateKey.IsDecoded) { return offset; }

            // When the key octets fill the content exactly, there are no attributes and no
            // trailing bytes to look for.
            if (offset == end)
            {
                offset = ReadEnd(data, offset);
                return offset;
            }

            // The optional attributes are present only if the next tag is [0]
            if (!attributesChecked)
            {
                // If the data runs out here, the method returns without reading the end of the
                // SEQUENCE.
                if (offset >= data.Length) { return offset; }
                CheckAttributes(data, offset);
            }
            if (Attributes.IsPresent())
            {
                offset = Attributes.ReadFrom(data, offset);
            }

            // For example, offset 40 with end 48 copies 8 bytes. The copy happens only when end
            // lies within the data.
            if ((offset < end) && (end <= data.Length))
            {
                // Get the undecodable remainder
                TrailingData = StringUtil.CopyRange(data, offset, end - offset);
                offset = end;
            }

            offset = ReadEnd(data, offset);
            return offset;
        }

        /// <summary>
        /// Marks the attributes present only when the next tag is 160 (0xA0). Otherwise their
        /// presence is left unchanged, and the flag keeps this check from running again on the same
        /// instance.
        /// </summary>
        private void CheckAttributes(byte[] data, int offset)
        {
            if (PeekTag(data, offset) == 160)
            {
                Attributes.SetPresent(true);
            }
            attributesChecked = true;

        }
    }
}
