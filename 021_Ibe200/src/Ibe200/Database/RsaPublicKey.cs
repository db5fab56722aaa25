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
            _Def = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            Modulus.Encode(content);
            PublicExponent.Encode(content);

            content._sJd(_Def);
            writer._7cD(content._JwB());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Both fields are required. A failure returns the offset reached so far.
            offset = Modulus.ReadFrom(data, offset);
            if (!Modulus._BOc) { return offset; }

            offset = PublicExponent.ReadFrom(data, offset);
            if (!PublicExponent._BOc) { return offset; }

            offset = _RfE(data, offset);
            return offset;
        }
    }
}
