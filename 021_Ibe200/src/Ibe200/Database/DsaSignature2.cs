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
            _Def = 48;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            R.Encode(content);
            S.Encode(content);

            content._sJd(_Def);
            writer._7cD(content._JwB());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Both values are required, in order.
            offset = R.ReadFrom(data, offset);
            if (!R._BOc) { return offset; }

            offset = S.ReadFrom(data, offset);
            if (!S._BOc) { return offset; }

            offset = _RfE(data, offset);
            return offset;
        }
    }
}
