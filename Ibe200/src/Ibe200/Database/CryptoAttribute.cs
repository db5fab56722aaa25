/*
 * Reads and writes a SEQUENCE made of an object identifier followed by a value inside an explicit
 * [0] wrapper. Encoding writes both parts into a scratch writer and then wraps the result in the
 * SEQUENCE tag. Decoding reads the identifier first and uses it to choose the inner value type: a
 * UTF8String for the user principal name identifier, an OCTET STRING for the replication
 * identifier. Any other identifier raises error 224.
 */
using System;

namespace Ibe200.Database
{
    internal class CryptoAttribute : Asn1Element
    {
        internal Asn1Identifier AttributeType = new Asn1Identifier();

        /// <summary>
        /// 160 is 0xA0, the context-specific constructed tag [0] around the attribute value.
        /// </summary>
        internal ExplicitTaggedValue AttributeValues = new ExplicitTaggedValue(160);

        public CryptoAttribute() : base()
        {
            // 48 is 0x30, the universal SEQUENCE tag.
            Tag = 48;
        }

        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();
            AttributeType.Encode(content);
            AttributeValues.Encode(content);
            // The content is fully built before wrapping, so the tag can be written with the
            // correct length.
            content.WrapInTag(Tag);
            writer.Write(content.ToArray());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = AttributeType.ReadFrom(data, offset);
            // If the identifier fails to decode, the method returns where decoding stopped and
            // does not read the end of the element.
            if (!AttributeType.IsDecoded) { return offset; }

            // The value type depends on the type identifier
            if (AttributeType.Value.Equals("1.3.6.1.4.1.311.20.2.3"))     // msUPN
            {
                offset = AttributeValues.ReadTagged(data, offset, new Asn1Utf8String());
                if (!AttributeValues.IsDecoded) { return offset; }
            }
            else if (AttributeType.Value.Equals("1.3.6.1.4.1.311.25.1"))  // ntdsReplication
            {
                offset = AttributeValues.ReadTagged(data, offset, new Asn1OctetString());
                if (!AttributeValues.IsDecoded) { return offset; }
            }
            else
            {
                // Decoding cannot continue without knowing the inner type, so an unknown
                // identifier stops it with an exception rather than skipping the value.
                throw new EngineException(224, "Unrecognized Content-Type object identifier " + AttributeType.Value);
            }
            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
