/*
 * Holds the raw bytes of an ASN.1 BIT STRING, tag 3, and encodes them through the writer's
 * bit-string routine.
 */
namespace Ibe200.Database {
internal class Asn1BitString : Asn1Element {
  public Asn1BitString() {
    Tag = 3;
  }

  public Asn1BitString(byte[] content) {
    Tag = 3;
    Content = content;
  }

  public override void Encode(Asn1Writer writer) {
    writer.WriteBitString(Content, Tag);
  }
}
}
