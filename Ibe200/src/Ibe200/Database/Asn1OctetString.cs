/*
 * Wraps raw bytes as an ASN.1 OCTET STRING with tag 4 and encodes them as a primitive value.
 */
namespace Ibe200.Database {
internal class Asn1OctetString : Asn1Element {
  public Asn1OctetString() {
    Tag = 4;
  }

  public Asn1OctetString(byte[] content) {
    Tag = 4;
    Content = content;
  }

  public override void Encode(Asn1Writer writer) {
    writer.WritePrimitive(Content, Tag);
  }
}
}
