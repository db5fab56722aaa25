namespace Ibe200.Database
{
    /// <summary>
    /// SEQUENCE of prime, exponent and coefficient for one extra prime.
    /// </summary>
    internal class OtherPrimeInfo : Asn1Element
    {
        internal Asn1Integer Prime = new Asn1Integer(); //  prime
        internal Asn1Integer Exponent = new Asn1Integer(); //  exponent
        internal Asn1Integer Coefficient = new Asn1Integer(); //  Coefficient

        public OtherPrimeInfo() : base()
        {
            _Def = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            Prime.Encode(content);
            Exponent.Encode(content);
            Coefficient.Encode(content);
            content._sJd(_Def);
            writer._7cD(content._JwB());
        }
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // All three integers are required in this order. A failure stops at the offset
            // reached.
            offset = Prime.ReadFrom(data, offset);
            if (!Prime._BOc) { return offset; }

            offset = Exponent.ReadFrom(data, offset);
            if (!Exponent._BOc) { return offset; }

            offset = Coefficient.ReadFrom(data, offset);
            if (!Coefficient._BOc) { return offset; }

            offset = _RfE(data, offset);
            return offset;
        }
    }
}
