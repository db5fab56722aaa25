/*
 * Reads and writes a SEQUENCE of three integers in a fixed order: prime, exponent and coefficient.
 * Encode writes them into a scratch writer and wraps them in the SEQUENCE tag. DecodeContent reads
 * them in the same order and returns early at the first one that fails, so the end of the SEQUENCE
 * is read only when all three decode.
 */
namespace Ibe200.Database
{
    internal class OtherPrimeInfo : Asn1Element
    {
        internal Asn1Integer Prime = new Asn1Integer(); //  prime
        internal Asn1Integer Exponent = new Asn1Integer(); //  exponent
        internal Asn1Integer Coefficient = new Asn1Integer(); //  Coefficient

        public OtherPrimeInfo() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            Prime.Encode(content);
            Exponent.Encode(content);
            Coefficient.Encode(content);
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }
        /// <summary>
        /// Each integer starts where the previous one ended, so reordering the fields would misread
        /// the data.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Prime.ReadFrom(data, offset);
            if (!Prime.IsDecoded) { return offset; }

            offset = Exponent.ReadFrom(data, offset);
            if (!Exponent.IsDecoded) { return offset; }

            offset = Coefficient.ReadFrom(data, offset);
            if (!Coefficient.IsDecoded) { return offset; }

            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
