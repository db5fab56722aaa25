/*
 * Holds three values as one DER SEQUENCE (tag 48, 0x30). Encode writes them into a scratch writer,
 * wraps that in the tag and copies the bytes to the caller's writer, and DecodeContent reads them
 * back in the same order.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE of prime, subprime and generator, in that order.
    /// </summary>
    internal class DsaParameters : Asn1Element
    {
        internal Asn1OctetContent Prime = new Asn1OctetContent();

        internal Asn1OctetContent SubPrime = new Asn1OctetContent();

        internal Asn1OctetContent Generator = new Asn1OctetContent();

        public DsaParameters() : base()
        {
            Tag = 48;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            // This order must match DecodeContent, or a round trip assigns values to the wrong
            // fields.
            Prime.Encode(content);
            SubPrime.Encode(content);
            Generator.Encode(content);

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // All three are required. The first failure stops the decode.
            offset = Prime.ReadFrom(data, offset);
            if (!Prime.IsDecoded) { return offset; }

            offset = SubPrime.ReadFrom(data, offset);
            if (!SubPrime.IsDecoded) { return offset; }

            offset = Generator.ReadFrom(data, offset);
            if (!Generator.IsDecoded) { return offset; }

            // Reached only when all three fields decoded, with the offset just past Generator.
            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
