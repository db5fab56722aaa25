/*
 * Reads and writes a SEQUENCE of three parts in a fixed order: a TbsCertificate2, an
 * AlgorithmIdentifier and a BIT STRING. Encode and DecodeContent walk the parts in the same order.
 * Decoding stops at the first part that does not decode and returns its offset, so the end of the
 * SEQUENCE is read only after all three succeed.
 */
namespace Ibe200.Database
{
    internal class EncryptedPrivateKeyInfo : Asn1Element
    {
        internal TbsCertificate2 Algorithm = new TbsCertificate2();

        internal AlgorithmIdentifier Header = new AlgorithmIdentifier();

        internal Asn1BitString EncryptedData = new Asn1BitString();

        public EncryptedPrivateKeyInfo() : base()
        {
            Tag = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            Algorithm.Encode(content);
            Header.Encode(content);
            EncryptedData.Encode(content);
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }
        /// <summary>
        /// Each part starts at the offset returned by the part before it, so the field order must
        /// match the byte order in the data.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Algorithm.ReadFrom(data, offset);
            if (!Algorithm.IsDecoded) { return offset; }

            offset = Header.ReadFrom(data, offset);
            if (!Header.IsDecoded) { return offset; }

            offset = EncryptedData.ReadFrom(data, offset);
            if (!EncryptedData.IsDecoded) { return offset; }

            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
