/*
 * Reads and writes one extension as a SEQUENCE of an identifier, an optional critical flag and an
 * OCTET STRING value. Encoding writes the flag only when it is marked present. Decoding peeks at
 * the tag after the identifier, once per instance, and treats the flag as present only if that tag
 * is 1. The value is then read, and the end of the SEQUENCE only after the value decodes.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// X509 Extension
    /// </summary>
    internal class X509Extension : Asn1Element
    {
        /// <summary>
        /// Set once the presence of the optional critical flag has been checked.
        /// </summary>
        private bool criticalChecked;

        internal Asn1Identifier ExtensionId = new Asn1Identifier();
        /// <summary>
        /// A plain element tagged 1, the universal BOOLEAN tag; only its presence and raw content
        /// are handled here.
        /// </summary>
        internal Asn1Element Critical = new Asn1Element();

        internal Asn1OctetString ExtensionValue = new Asn1OctetString();

        public X509Extension() : base()
        {
            Tag = 48;
            Critical.SetTag(1);
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            ExtensionId.Encode(content);

            // When the flag is absent, nothing is written for it, so the identifier is followed
            // directly by the value.
            if (Critical.IsPresent())
            {
                Critical.Encode(content);
            }

            // OCTET STRING
            ExtensionValue.Encode(content);
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = ExtensionId.ReadFrom(data, offset);
            if (!ExtensionId.IsDecoded) { return offset; }
            // The optional, default FALSE BOOLEAN is present
            // only if the next tag is a BOOLEAN
            if (!criticalChecked)
            {
                // If the data ends right after the identifier, the method returns without a value
                // or the end of the SEQUENCE.
                if (offset >= data.Length) { return offset; }
                CheckCritical(data, offset);
            }

            if (Critical.IsPresent())
            {
                offset = Critical.ReadFrom(data, offset);
            }
            // OCTET STRING
            offset = ExtensionValue.ReadFrom(data, offset);
            // A value that fails to decode stops the method before the end of the SEQUENCE is
            // read.
            if (!ExtensionValue.IsDecoded) { return offset; }
            offset = ReadEnd(data, offset);
            return offset;
        }

        /// <summary>
        /// Sets presence explicitly in both cases, so an earlier setting does not leak into this
        /// decode. Later decodes on the same instance reuse this first answer.
        /// </summary>
        private void CheckCritical(byte[] data, int offset)
        {
            if (PeekTag(data, offset) == 1)
            {
                Critical.SetPresent(true);
            }
            else
            {
                Critical.SetPresent(false);
            }
            criticalChecked = true;
        }
    }
}
