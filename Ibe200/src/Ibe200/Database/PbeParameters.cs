/*
 * Builds the encoding for a salt, an algorithm identifier and an optional IV, using a version of 1
 * when an IV is present and 0 otherwise. The IV is written after the salt only when it is non-null
 * and non-empty. The class only encodes and has no decoding logic.
 */
namespace Ibe200.Database
{
    internal class PbeParameters : Asn1Element
    {
        internal string AlgorithmOid;

        internal byte[] Salt;

        internal byte[] Iv;
        public PbeParameters() : base()
        {
            _Def = 48;
        }

        public override void Encode(Asn1Writer writer)
        {
            // Both a null IV and an empty IV count as absent.
            bool hasIv = ((Iv != null) && (Iv.Length != 0)) ? true : false;
            // For example, a 16-byte IV gives version 1, and a null IV gives version 0.
            int version = (hasIv) ? 1 : 0;

            Asn1Writer content = new Asn1Writer();
            content._GKD();
            content._ALE(version);
            content._GKD();
            content._PVe(AlgorithmOid);
            content._rBE();
            content._h2E(4);
            content._RCD(Salt, 4);
            content._06B();
            if (hasIv)
            {
                // IV as context-specific primitive [1]
                content._RCD(Iv, 129);
            }
            content._rBE();
            writer._7cD(content._JwB());
        }
    }
}
