/*
 * Holds one alternative name as a string, with the low four bits of the tag selecting its form.
 * ReadFrom peeks at the next tag, picks a matching element type, decodes it, and converts the
 * content to Value. A user principal name held in a form-0 attribute is cut at the first zero
 * byte, form 7 becomes a dotted four-part address, and any other form becomes the raw content as a
 * string. Encode supports forms 1, 2, 6 and 7 and rejects the rest.
 */
using System;

namespace Ibe200.Database
{
    internal class GeneralName : Asn1Element
    {
        /// <summary>
        /// Hides the base Tag and holds only the form number, the low nibble of the encoded tag,
        /// for example 7 for tag 0x87.
        /// </summary>
        internal int Tag;
        internal string Value = "";
        public GeneralName() : base()
        {
            base.Tag = 160;
        }
        public override void Encode(Asn1Writer writer)
        {
            Asn1Writer content = new Asn1Writer();

            content.WrapInTag(base.Tag);

            // Records the form number so the hidden field matches the tag being written.
            Tag = base.Tag & 0x0F;
            int tag = base.Tag & 0x0F;
            switch (tag)
            {
                case 1:
                case 2:
                case 6:
                    // Forms 1, 2 and 6 write the bytes of Value with no conversion.
                    content.WriteRaw(StringUtil.GetBytes(Value));
                    break;

                case 7:
                    string[] parts = StringUtil.Split(Value, ".");
                    if (parts.Length != 4) { throw new EngineException(Value + " not supported"); }
                    byte[] address = new byte[4];
                    // Each part is masked to its low eight bits, so a part of 300 is written as
                    // 44.
                    address[0] = (byte)(int.Parse(parts[0]) & 0xFF);
                    address[1] = (byte)(int.Parse(parts[1]) & 0xFF);
                    address[2] = (byte)(int.Parse(parts[2]) & 0xFF);
                    address[3] = (byte)(int.Parse(parts[3]) & 0xFF);
                    content.WriteRaw(address);
                    break;

                case 0:
                case 8:
                default:
                    // Forms 0 and 8, and any form not listed, cannot be encoded and raise an error
                    // that shows the full tag.
                    throw new EngineException("SubjectAltName:" + base.Tag + " not supported.");
            }
            writer.Write(content.ToArray());
        }
        public override int ReadFrom(byte[] data, int offset)
        {
            // At the end of the data, the method returns the offset unchanged and reads nothing.
            if (offset >= data.Length) { return offset; }
            // Kept so that a failed inner decode can report that no bytes were consumed.
            int start = offset;
            Asn1Element element = null;

            // This is the next tag
            int tag = PeekTag(data, offset) & 0x0F;
            Tag = tag;
            switch (tag)
            {
                case 0:
                    element = new CryptoAttribute();
                    break;

                case 1:
                    element = new Asn1Ia5String();
                    break;

                case 2:
                    element = new Asn1Ia5String();
                    break;

                case 6:
                    element = new Asn1Ia5String();
                    break;

                case 7:
                    element = new Asn1OctetString();
                    break;

                default:
                    element = new Asn1OctetString();
                    break;
            }
            // Keeps the context class, so 0x87 read becomes base.Tag 0x87 and 0xA0 becomes 0x80.
            base.Tag = tag | 0x80;
            // The child takes the exact tag byte from the data, so its tag check matches whatever
            // context tag is present.
            element.SetTag(PeekTag(data, offset));
            offset = element.ReadFrom(data, offset);
            // On failure the method returns the starting offset, and Value and the lengths keep
            // their previous values.
            if (!element.IsDecoded) { return start; }

            // Convert the value to a string
            if (tag == 0 && ((CryptoAttribute)element).AttributeType.Value.Equals("1.3.6.1.4.1.311.20.2.3"))
            {
                // User principal name
                byte[] bytes = ((CryptoAttribute)element).AttributeValues.InnerValue.Content;
                int i = 0;
                // Finds the first zero byte; for content 61 40 62 00 41 the loop stops at i = 3,
                // and only the first three bytes become Value.
                for (i = 0; (i < bytes.Length) && (bytes[i] != 0); i++)
                {
                }
                Value = StringUtil.GetStringRange(bytes, 0, i);
            }
            else if (tag == 7)
            {
                // A form-7 value must be exactly four bytes; any other length raises error 446.
                if (element.Content.Length != 4) { throw new EngineException(446,"Error decoding."); }
                Value = (element.Content[0] & 0xFF) + "." + (element.Content[1] & 0xFF) + "." + (element.Content[2] & 0xFF) + "." + (element.Content[3] & 0xFF);
            }
            else
            {
                // Also used for a form-0 attribute that is not a user principal name, which then
                // yields the attribute's raw content.
                Value = StringUtil.GetString(element.Content);
            }
            // This element reports the inner element's header and content sizes as its own.
            HeaderLength = element.HeaderLength;
            ContentLength = element.ContentLength;
            offset = ReadEnd(data, offset);
            return offset;
        }
    }
}
