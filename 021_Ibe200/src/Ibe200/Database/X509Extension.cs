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

        /// <summary>
        /// Decoded first. If it fails, decoding stops before the critical flag is probed.
        /// </summary>
        internal Asn1Identifier ExtensionId = new Asn1Identifier();
        internal Asn1Element Critical = new Asn1Element();

        internal Asn1OctetString ExtensionValue = new Asn1OctetString();

        public X509Extension() : base()
        {
            _Def = 48;
            // The critical element expects tag 1 (BOOLEAN) when it is read back.
            Critical._TZE(1);
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            ExtensionId.Encode(content);

            // Written only when CheckCritical or a caller flagged it present. An absent flag means
            // FALSE, so leaving it out keeps the DER default.
            if (Critical._G9())
            {
                Critical.Encode(content);
            }

            // OCTET STRING
            ExtensionValue.Encode(content);
            content._sJd(_Def);
            writer._7cD(content._JwB());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Extension fields must be read in order: OID, optional BOOLEAN, OCTET STRING.
            offset = ExtensionId.ReadFrom(data, offset);
            if (!ExtensionId._BOc) { return offset; }
            // The optional, default FALSE BOOLEAN is present
            // only if the next tag is a BOOLEAN
            if (!criticalChecked)
            {
                // If the OID ends the buffer, there is nothing to probe, so the flag is left
                // unresolved.
                if (offset >= data.Length) { return offset; }
                CheckCritical(data, offset);
            }

            if (Critical._G9())
            {
                offset = Critical.ReadFrom(data, offset);
            }
            // OCTET STRING
            offset = ExtensionValue.ReadFrom(data, offset);
            if (!ExtensionValue._BOc) { return offset; }
            // Every field decode path ends in this call, with the offset after the last field.
            offset = _RfE(data, offset);
            return offset;
        }

        private void CheckCritical(byte[] data, int offset)
        {
            // Only a BOOLEAN tag (1) at this position marks the flag present. Any other tag means
            // the value follows directly.
            if (_xTD(data, offset) == 1)
            {
                Critical._fuD(true);
            }
            else
            {
                Critical._fuD(false);
            }
            // Set so that a repeated decode on the same instance does not probe again.
            criticalChecked = true;
        }
    }
}
