/*
 * An ASN.1 IA5String with tag 22, which reuses the octet-string encoding of its raw content.
 */
namespace Ibe200.Database {
internal class Asn1Ia5String : Asn1OctetString {
  public Asn1Ia5String() {
    Tag = 22;
  }
}
}
