/*
 * Holds R and S as one SEQUENCE (tag 48). Encode builds both in a scratch writer, wraps them in
 * the tag and writes the result out, and DecodeContent reads R then S and stops at the first
 * failure.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// Signature SEQUENCE of R, then S.
    /// </summary>
    internal class DsaSignature2 : Asn1Element
    {
        internal Asn1OctetContent R = new Asn1OctetContent();

        internal Asn1OctetContent S = new Asn1OctetContent();

        public DsaSignature2() : base()
        {
            Tag = 48;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            R.Encode(content);
            S.Encode(content);

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Both values are required, in order.
            offset = R.ReadFrom(data, offset);
            if (!R.IsDecoded) { return offset; }

            offset = S.ReadFrom(data, offset);
            if (!S.IsDecoded) { return offset; }

            // Reached only after S decodes, so ReadEnd gets the offset just past S.
            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
