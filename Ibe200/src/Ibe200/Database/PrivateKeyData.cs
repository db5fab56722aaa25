namespace Ibe200.Database
{
    /// <summary>
    /// Private key octet string.
    /// </summary>
    internal class PrivateKeyData : Asn1OctetString
    {
        /// <summary>
        /// OCTET STRING holding the encoded private key.
        /// </summary>
        public PrivateKeyData() : base()
        {
        }
    }
}
