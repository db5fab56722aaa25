/*
 * Wraps raw bytes as an ASN.1 UTF8String with tag 12 and encodes them as a primitive value.
 */
namespace Ibe200.Database {
internal class Asn1Utf8String : Asn1Element {
  public Asn1Utf8String() {
    Tag = 12;
  }

  public Asn1Utf8String(byte[] content) {
    Tag = 12;
    Content = content;
  }

  public override void Encode(Asn1Writer writer) {
    writer.WritePrimitive(Content, Tag);
  }
}
}
