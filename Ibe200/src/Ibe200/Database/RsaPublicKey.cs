/*
 * Holds the modulus and public exponent as one SEQUENCE (tag 48). Encode writes both into a
 * scratch writer, wraps them in the tag and hands the bytes to the caller's writer, and
 * DecodeContent reads them back in the same order.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE of modulus, then public exponent.
    /// </summary>
    internal class RsaPublicKey : Asn1Element
    {
        internal Asn1OctetContent Modulus = new Asn1OctetContent();

        internal Asn1OctetContent PublicExponent = new Asn1OctetContent();

        public RsaPublicKey() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            Modulus.Encode(content);
            PublicExponent.Encode(content);

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Both fields are required. A failure returns the offset reached so far.
            offset = Modulus.ReadFrom(data, offset);
            if (!Modulus.IsDecoded) { return offset; }

            offset = PublicExponent.ReadFrom(data, offset);
            if (!PublicExponent.IsDecoded) { return offset; }

            // Reached only when both fields decoded, so ReadEnd gets the offset just past the
            // exponent.
            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
