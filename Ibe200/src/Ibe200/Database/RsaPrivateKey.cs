/*
 * Reads and writes an RSA private key SEQUENCE: a version, then modulus, public exponent, private
 * exponent, two primes, two exponents and a coefficient, in that order. An optional SEQUENCE of
 * other primes may follow. Encode writes the fields in the same order that DecodeContent reads
 * them. On decode, the other primes are read only if the next tag after the coefficient is 48, and
 * that tag is checked once per instance.
 */
using System;

namespace Ibe200.Database
{
    internal class RsaPrivateKey : Asn1Element
    {
        /// <summary>
        /// Set once the presence of the optional otherPrimeInfos has been checked.
        /// </summary>
        private bool otherPrimesChecked;

        internal VersionNumber Version = new VersionNumber();

        internal Asn1OctetContent Modulus = new Asn1OctetContent();

        internal Asn1OctetContent PublicExponent = new Asn1OctetContent();

        internal Asn1OctetContent PrivateExponent = new Asn1OctetContent();

        internal Asn1OctetContent Prime1 = new Asn1OctetContent();

        internal Asn1OctetContent Prime2 = new Asn1OctetContent();

        internal Asn1OctetContent Exponent1 = new Asn1OctetContent(); // exp1

        internal Asn1OctetContent Exponent2 = new Asn1OctetContent(); // exp2

        internal Asn1OctetContent Coefficient = new Asn1OctetContent(); // crt

        /// <summary>
        /// Encoded only when IsPresent reports true; decoding marks it present when the next tag is
        /// 48.
        /// </summary>
        internal OtherPrimeInfos OtherPrimes = new OtherPrimeInfos();

        public RsaPrivateKey() : base()
        {
            Tag = 48;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            Version.Encode(content);
            Modulus.Encode(content);
            PublicExponent.Encode(content);
            PrivateExponent.Encode(content);
            Prime1.Encode(content);
            Prime2.Encode(content);
            Exponent1.Encode(content);
            Exponent2.Encode(content);
            Coefficient.Encode(content);
            if (OtherPrimes.IsPresent())
            {
                // The tag is reset to SEQUENCE before writing, so the other primes always go out
                // as 0x30.
                OtherPrimes.SetTag(48);
                OtherPrimes.Encode(content);
            }

            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            // Each field is read from the offset returned by the one before it. A field that fails
            // returns at once, leaving the later fields unread and the end of the SEQUENCE unread.
            offset = Version.ReadFrom(data, offset);
            if (!Version.IsDecoded) { return offset; }

            offset = Modulus.ReadFrom(data, offset);
            if (!Modulus.IsDecoded) { return offset; }

            offset = PublicExponent.ReadFrom(data, offset);
            if (!PublicExponent.IsDecoded) { return offset; }

            offset = PrivateExponent.ReadFrom(data, offset);
            if (!PrivateExponent.IsDecoded) { return offset; }

            offset = Prime1.ReadFrom(data, offset);
            if (!Prime1.IsDecoded) { return offset; }

            offset = Prime2.ReadFrom(data, offset);
            if (!Prime2.IsDecoded) { return offset; }

            offset = Exponent1.ReadFrom(data, offset);
            if (!Exponent1.IsDecoded) { return offset; }

            offset = Exponent2.ReadFrom(data, offset);
            if (!Exponent2.IsDecoded) { return offset; }

            offset = Coefficient.ReadFrom(data, offset);
            if (!Coefficient.IsDecoded) { return offset; }

            // The optional otherPrimeInfos is present
            // only if the next tag is a SEQUENCE
            if (!otherPrimesChecked)
            {
                // If the buffer ends right after the coefficient, the key is complete without
                // other primes, so the SEQUENCE end is still read before returning.
                if (offset >= data.Length) { return ReadEnd(data, offset); }
                CheckOtherPrimes(data, offset);
            }

            if (OtherPrimes.IsPresent())
            {
                offset = OtherPrimes.ReadFrom(data, offset);
            }
            offset = ReadEnd(data, offset);
            return offset;
        }

        /// <summary>
        /// Any SEQUENCE tag counts here and its content is not checked. A different tag leaves the
        /// presence unchanged, and the flag stops the peek from running again on the same instance.
        /// </summary>
        private void CheckOtherPrimes(byte[] data, int offset)
        {
            if (PeekTag(data, offset) == 48)
            {
                OtherPrimes.SetPresent(true);
            }
            otherPrimesChecked = true;
        }
    }
}
