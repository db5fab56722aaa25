/*
 * Builds a key encoding from three nested writers. The first is an algorithm identifier with the
 * elliptic-curve public key OID plus a second identifier taken from Curve. The second is an inner
 * key structure with version 1, the secret bytes, and a [1] public key part. The third is an outer
 * structure with version 0 that holds the first writer and then the second as an octet field. The
 * class only encodes.
 */
namespace Ibe200.Database
{
    internal class PublicKeyInfo : Asn1Element
    {
        internal EcSecretKey Curve;

        public PublicKeyInfo() : base()
        {
            _Def = 48;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer algorithm = new Asn1Writer();

            // AlgorithmIdentifier
            algorithm._ZeE();
            algorithm._PVe("1.2.840.10045.2.1");
            algorithm._PVe(Curve._3bD());

            // EC private key
            Asn1Writer ecKey = new Asn1Writer();
            ecKey._ZeE();
            ecKey._ALE(0x01);
            ecKey._RCD(Curve._pQ, 4);
            // The public key part is written only when both of these Curve arrays are non-null and
            // non-empty; otherwise the inner structure ends after the secret.
            if ((Curve._2Nd != null) && (Curve._9nB != null) && (Curve._2Nd.Length != 0) && (Curve._9nB.Length != 0))
            {
                // Public key [1]
                byte[] publicKey = Curve._3tb(false);
                Asn1Writer tagged = new Asn1Writer();
                tagged._h2E(0xA1);
                tagged._7Lb(publicKey, 3);
                tagged._06B();
                ecKey._scC(tagged);
            }

            // Private key info
            Asn1Writer keyInfo = new Asn1Writer();
            keyInfo._ZeE();
            keyInfo._ALE(0);
            keyInfo._7cD(algorithm._JwB());
            keyInfo._RCD(ecKey._mEA(), 4);
            writer._7cD(keyInfo._JwB());
        }
    }
}
