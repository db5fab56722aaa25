namespace Ibe200.Database {
using System;
using System.Globalization;
using System.Security.Cryptography;
using Core;
internal class XmlSecurityUtil {
public  static int BufferSize = 4096 ;
public  static string ReplaceNodeText( string xml,  string path,  string replacement)
{
ElementTree tree = (new  ElementTree(null, new object()))  ;
tree._eBA( true )  ;
tree._tN( xml )  ;
if  (tree._dMC( path )  )
{
 XmlNode node = tree._8wd( path )  ;
// Only the text between the node's _9aC and _xLB offsets is swapped; everything outside that span,
// markup included, is copied through. If the path does not resolve, the input comes back
// unchanged.
return tree._WLD( 0, node._9aC )  + replacement + tree._WLD( node._xLB, xml.Length )  ;
}
 return xml ;
}
public  static bool XmlStringsEquivalent( string first,  string second)
{
ElementTree firstTree = (new  ElementTree(null, new object()))  ;
firstTree._eBA( true )  ;
firstTree._H5e( first )  ;
 XmlNode firstRoot = firstTree._8wd( "/" )  ;
ElementTree secondTree = (new  ElementTree(null, new object()))  ;
secondTree._eBA( true )  ;
secondTree._H5e( second )  ;
 XmlNode secondRoot = secondTree._8wd( "/" )  ;
 return  AreTreesEquivalent( firstRoot, secondRoot ) ;
}
/// <summary>
/// Order-insensitive comparison of two trees. Names, namespace declarations, attributes, text and
/// child count must all match, but attributes, declarations and children may appear in any order.
/// Children are paired by recursive search, so cost grows quadratically with the number of siblings
/// at each level.
/// </summary>
public  static bool AreTreesEquivalent( XmlNode first,  XmlNode second)
{
if  ( ! (first._BXB().Equals( second._BXB() ) ) )
{
 return false ;
}
 ObjectList firstNamespaces = (new  ObjectList( first._BMB() ) ) ;
 ObjectList secondNamespaces = (new  ObjectList( second._BMB() ) ) ;
if  (firstNamespaces._zNE() != secondNamespaces._zNE()  )
{
 return false ;
}
// Walks backwards so that removing index i does not shift entries not yet visited. A matched entry
// is removed from both lists, so each declaration pairs at most once. Duplicates must therefore
// occur the same number of times on both sides.
for  ( int i = firstNamespaces._zNE()  - 1 ; i >= 0 ; i--)
{
 string  namespaceText = ((( NamespaceDecl )(firstNamespaces._ikd( i ) ) ))._hjd() ;
for  ( int j = secondNamespaces._zNE()  - 1 ; j >= 0 ; j--)
{
 NamespaceDecl  candidate = ((( NamespaceDecl )(secondNamespaces._ikd( j ) ) )) ;
if  (StringUtil._YKe( namespaceText, candidate._hjd() )  ) {
secondNamespaces._3pd( j ) ;
firstNamespaces._3pd( i ) ;
break ;
} }
 }
// Anything left over on either side means some declaration had no counterpart.
if  (firstNamespaces._zNE() != 0 || secondNamespaces._zNE() != 0 )
{
 return false ;
}
 ObjectList firstAttributes = (new  ObjectList( first._rIC() ) ) ;
 ObjectList secondAttributes = (new  ObjectList( second._rIC() ) ) ;
if  (firstAttributes._zNE() != secondAttributes._zNE()  )
{
 return false ;
}
// Same backward pair-and-remove scheme as the declarations. An attribute matches only if the value
// from _O3E (compared with _YKe), _bAE and _2bc all agree.
for  ( int i = firstAttributes._zNE()  - 1 ; i >= 0 ; i--)
{
 AtomLink  attribute = ((( AtomLink )(firstAttributes._ikd( i ) ) )) ;
for  ( int j = secondAttributes._zNE()  - 1 ; j >= 0 ; j--)
{
 AtomLink  candidate = ((( AtomLink )(secondAttributes._ikd( j ) ) )) ;
if  (StringUtil._YKe( attribute._O3E(), candidate._O3E() ) && attribute._bAE().Equals( candidate._bAE() ) && attribute._2bc().Equals( candidate._2bc() )  ) {
secondAttributes._3pd( j ) ;
firstAttributes._3pd( i ) ;
break ;
} }
 }
if  (firstAttributes._zNE() != 0 || secondAttributes._zNE() != 0 )
{
 return false ;
}
if  ( ! (first._eQC().Equals( second._eQC() ) ) )
{
 return false ;
}
if  (first._k6b() != second._k6b()  )
{
 return false ;
}
 // Candidates are consumed once matched, so two identical children in the first tree need two
 // identical children in the second.
 ObjectList remainingChildren = (new  ObjectList( second._zXc() ) ) ;
for  ( int i = 0 ; i < first._k6b() ; i++)
{
  XmlNode child = first._u1b( i ) ;
 bool  found = false ;
for  ( int j = 0 ; j < remainingChildren._zNE() ; j++)
{
 XmlNode  candidate = ((( XmlNode )(remainingChildren._ikd( j ) ) )) ;
if  ( AreTreesEquivalent( child, candidate ) )
{
found = true ;
remainingChildren._3pd( j ) ;
break ;
} }
if  ( !found )
{
 return false ;
}
 }
if  (remainingChildren._zNE() != 0  )
{
 return false ;
}
 return true ;
}
public  static string ComputeHashHex( byte[] data,  string  algorithm)
{
 HashAlgorithm  hash = ( HashAlgorithm)CipherFactory._DB( algorithm )  ;
hash.ComputeHash( data )  ;
 return  StringUtil._maf( hash.Hash ) ;
}
public  static string TransformXmlBasic( string xml,  string target,  string algorithm,  string prefixList,  bool firstFlag,  bool secondFlag)
{
 return  TransformXmlContent( xml, target, algorithm, prefixList, firstFlag, secondFlag, false ) ;
}
public  static string TransformXmlContent( string xml,  string target,  string algorithm,  string prefixList,  bool firstFlag,  bool secondFlag,  bool thirdFlag)
{
 SignedInfoWriter writer = (new  SignedInfoWriter()) ;
 TextBuffer buffer = (new  TextBuffer()) ;
writer._ivD( algorithm, buffer )  ;
writer._Mue( buffer._Aac(), target, firstFlag, secondFlag, prefixList, thirdFlag )  ;
writer._1Te( xml, true )  ;
 return writer._SBd() ;
}
public  static string TransformXmlSigned( string xml,  string target,  string algorithm,  string prefixList,  bool thirdFlag)
{
 return  TransformXmlContent( xml, target, algorithm, prefixList, true, true, thirdFlag ) ;
}
public  static string TransformXmlEnvelope( string xml,  string target,  string algorithm,  string prefixList)
{
 return  TransformXmlContent( xml, target, algorithm, prefixList, true, true, false ) ;
}
public  static void VerifyRsaSignature( string data,  CertificateHandle  certificate,  string signatureMethod,  string signatureValue)
{
 byte[] dataBytes = StringUtil._XFA( data)  ;
 byte[] signatureBytes = StringUtil._HJD( signatureValue)  ;
 // The method is taken from the fragment after '#'. For example, "...#rsa-sha256" gives keyType
 // "rsa" and hashName "sha256". Without a '#', IndexOf returns -1 and the whole string is used.
 // The part before the first '-' is the key type, and the rest is the hash name.
 string method = StringUtil._3VA( signatureMethod, signatureMethod.IndexOf( '#'  ) + 1) ;
 string keyType = StringUtil._hyB( method, 0, method.IndexOf( '-'  )) ;
 string hashName = StringUtil._3VA( method, method.IndexOf( '-'  ) + 1) ;
if  (keyType.Equals( "rsa") )
{
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashName)  ;
processor._hXb( certificate)  ;
processor._i1e(signatureBytes)  ;
processor._8DB(dataBytes)  ;
// A mismatch is reported by exception, not by a return value, so callers never see a false result.
if  (!processor._3g())
{
 throw new  EngineException("Failed to verify signature using SignerCert.")  ;
} }
else {
 throw new  EngineException("Not supported for:" + signatureMethod) ;
} }
public  static string ComputeRsaSignature( string data,  CertificateHandle  certificate,  string signatureMethod)
{
 // Parses the method the same way as VerifyRsaSignature: fragment after '#', key type before the
 // first '-', hash name after it.
 string method = StringUtil._3VA( signatureMethod, signatureMethod.IndexOf( '#'  ) + 1) ;
 string keyType = StringUtil._hyB( method, 0, method.IndexOf( '-'  )) ;
 string hashName = StringUtil._3VA( method, method.IndexOf( '-'  ) + 1) ;
if  (keyType.Equals( "rsa") )
{
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashName)  ;
 byte[] dataBytes = StringUtil._XFA( data)  ;
processor._h7B( certificate)  ;
processor._8DB(dataBytes)  ;
processor._WRc()  ;
 return  StringUtil._YEf( StringUtil._TH( processor._g7b(), false ) ) ;
}
 throw new  EngineException("Not support signature method:" + signatureMethod) ;
}
 /// <summary>
 /// Maps a hash name to the numeric hash code used by _i1b. Matching is by suffix after invariant
 /// lowercasing, so both bare names and full algorithm URIs are accepted. An empty name falls back
 /// to the same code as "sha1". Any other name throws.
 /// </summary>
 private  static  AsymmetricSignatureFormatter CreateRsaProcessor( string  hashName)
{
AsymmetricSignatureFormatter processor = (new  AsymmetricSignatureFormatter(null, new object()));
// Invariant culture keeps the lowercasing stable under locales with special casing rules.
hashName = hashName.ToLower( System.Globalization.CultureInfo.InvariantCulture) ;
if  (hashName.EndsWith( "sha256", System.StringComparison.Ordinal) )
{
processor._i1b(2) ;
}
else {
if  (hashName.EndsWith( "sha384", System.StringComparison.Ordinal) )
{
processor._i1b(3) ;
}
else {
if  (hashName.EndsWith( "sha512", System.StringComparison.Ordinal) )
{
processor._i1b(4) ;
}
else {
if  (hashName.EndsWith( "sha1", System.StringComparison.Ordinal) )
{
processor._i1b(0) ;
}
else {
if  (hashName.EndsWith( "sha224", System.StringComparison.Ordinal) )
{
processor._i1b(1) ;
}
else {
if  (hashName.EndsWith( "md5", System.StringComparison.Ordinal) )
{
processor._i1b(7) ;
}
else {
if  (StringUtil._DRA(hashName)  )
{
processor._i1b(0) ;
}
else {
 throw new  EngineException("Unsupported RSA hash algorithm: " + hashName) ;
} } } } } } }
 return processor ;
}
public  static byte[] EncryptSymmetric( string data,  string algorithm,  ByteBuffer2  key)
{
 SymmetricDecryptor cipher = (new  SymmetricDecryptor())  ;
algorithm = cipher._Ydf(algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.AppendBase64Input(data)  ;
cipher.FinishDecryption()  ;
 return cipher.GetDecryptedBytes() ;
}
public  static void EncryptToStream( StreamHelper input,  StreamHelper  output,  string algorithm,  ByteBuffer2  key)
{
 SymmetricDecryptor cipher = (new  SymmetricDecryptor())  ;
algorithm = cipher._Ydf( algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.DecryptStream( input, output)  ;
}
public  static string DecryptSymmetric( byte[] data,  string algorithm,  ByteBuffer2  key)
{
 CipherEncryptor cipher = (new  CipherEncryptor())  ;
algorithm = cipher._Ydf( algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.EncryptBytes( data)  ;
cipher.Finish()  ;
 return cipher.GetResult() ;
}
public  static void DecryptToStream( StreamHelper input,  StreamHelper  output,  string algorithm,  ByteBuffer2  key)
{
 CipherEncryptor cipher = (new  CipherEncryptor())  ;
algorithm = cipher._Ydf( algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.EncryptStream( input, output, true)  ;
}
/// <summary>
/// Key length in bits is chosen from the algorithm URI, then converted to bytes. For example,
/// aes256 gives 256/8 = 32 bytes, tripledes gives 192/8 = 24, and des gives 64/8 = 8. The CBC and
/// GCM variants of the same AES size share a length. Unknown URIs throw before the key is touched.
/// </summary>
public  static void GenerateSymmetricKey( string algorithm,  ByteBuffer2  key)
{
 int keySize = 0;
if  (StringUtil._YKe( algorithm, "http://www.w3.org/2001/04/xmlenc#aes256-cbc") || StringUtil._YKe( algorithm, "http://www.w3.org/2009/xmlenc11#aes256-gcm")  )
{
keySize = 256;
}
else {
if  (StringUtil._YKe( algorithm, "http://www.w3.org/2001/04/xmlenc#aes128-cbc") || StringUtil._YKe( algorithm, "http://www.w3.org/2009/xmlenc11#aes128-gcm")  )
{
keySize = 128;
}
else {
if  (StringUtil._YKe( algorithm, "http://www.w3.org/2001/04/xmlenc#aes192-cbc") || StringUtil._YKe( algorithm, "http://www.w3.org/2009/xmlenc11#aes192-gcm")  )
{
keySize = 192;
}
else {
if  (StringUtil._YKe( algorithm, "http://www.w3.org/2001/04/xmlenc#tripledes-cbc")  )
{
keySize = 192;
}
else {
if  (StringUtil._YKe( algorithm, "http://www.w3.org/2001/04/xmlenc#des-cbc")  )
{
keySize = 64;
}
else {
 throw new  EngineException("Not implemented for:" + algorithm) ;
} } } } }
keySize /= 8;
 TextBuffer buffer = (new  TextBuffer())  ;
// The key buffer is cleared first, so the result holds only the fresh random bytes from _vL.
key._YsA()  ;
buffer._RGc( CipherFactory._vL(keySize) )  ;
key._B3d( buffer._J3E(), buffer._MYd())  ;
}
public  static void WrapSymmetricKey( string encodedKey,  string hashAlgorithm,  CertificateHandle  certificate,  string digestMethod,  string mgfAlgorithm,  ByteBuffer2  output)
{
 ByteBuffer2 keyBytes = (new  ByteBuffer2())  ;
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashAlgorithm)  ;
// OAEP-style settings are applied only when a digest method is given. Otherwise the processor
// keeps its defaults for the chosen hash.
if  ( ! StringUtil._DRA(digestMethod)  )
{
processor._n2d( true )  ;
 TextBuffer buffer = (new  TextBuffer())  ;
(new  SignedInfoWriter())._NQe(digestMethod, buffer);
processor._e1E( buffer._Aac() )  ;
processor._sNc( mgfAlgorithm)  ;
}
keyBytes._gWD( encodedKey)  ;
keyBytes._Zyd()  ;
processor._8DB( keyBytes._itc())  ;
processor._h7B( certificate)  ;
processor._LRc()  ;
output._cqe( processor._Pff())  ;
}
public  static string EncryptKeyToBase64( ByteBuffer2 key,  string keyTransport,  string hashAlgorithm,  string digest,  CertificateHandle  certificate,  string mgfAlgorithm)
{
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashAlgorithm)  ;
processor._CcB( certificate )  ;
// Digest and MGF are set only when _Hyb accepts the key transport URI. An empty mgfAlgorithm
// leaves the processor's MGF default in place.
if  ( (  SignatureAlgorithmBase._Hyb(keyTransport) )  )
{
processor._n2d( true )  ;
processor._e1E( digest )  ;
if  (!  StringUtil._DRA(mgfAlgorithm) )
{
processor._sNc( mgfAlgorithm )  ;
} }
processor._8DB( key._itc())  ;
processor._7sC()  ;
 return  StringUtil._YEf( StringUtil._TH( processor._Pff(), false ) ) ;
}
/// <summary>
/// Iterative depth-first search using an explicit stack, so deep trees do not grow the call stack.
/// Children are pushed in reverse, so the leftmost is popped first and results come out in document
/// order. A matching element is not searched further, so same-named elements nested inside a match
/// are never returned.
/// </summary>
public  static  ObjectList FindElementsByName( XmlNode root,  string name,  string namespaceUri)
{
 ObjectList results = (new  ObjectList()) ;
 ObjectList pending = (new  ObjectList()) ;
pending.Add( root ) ;
while  (pending._zNE() > 0  )
{
  XmlNode node = (( XmlNode )(pending._ikd( pending._zNE() - 1 ) )) ;
pending._3pd( pending._zNE() - 1 ) ;
if  (node._xz().Equals( name) && node._Wx().Equals( namespaceUri) )
{
results.Add( node ) ;
}
else {
for  ( int i = node._k6b() - 1 ; i >= 0 ; i--)
{
pending.Add( node._u1b( i) ) ;
} } }
 return results ;
}
public  static  XmlNode FindFirstElement( XmlNode root,  string name,  string namespaceUri)
{
 ObjectList matches = FindElementsByName(root, name, namespaceUri)  ;
if  (matches._zNE() == 0 )
{
 return null ;
}
 return ((( XmlNode )(matches._ikd( 0 ) ) )) ;
}
/// <summary>
/// Returns "" when there are zero matches or more than one. An empty result therefore does not tell
/// a missing element from an ambiguous one or from empty text.
/// </summary>
public  static string GetUniqueElementText( XmlNode root,  string name,  string namespaceUri)
{
 ObjectList matches = FindElementsByName(root, name, namespaceUri)  ;
if  (matches._zNE() == 1 )
{
 return ((( XmlNode )(matches._ikd( 0 ) ) ))._eQC() ;
}
 return "" ;
}
public  static string GetAttributeValue( XmlNode element,  string name)
{
 ObjectList attributes = element._35e  ;
for  ( int i = 0 ; i < attributes._zNE() ; i++)
{
 AtomLink attribute = ((( AtomLink )(attributes._ikd( i ) ) )) ;
if  (attribute._vTC(name)  )
{
 return attribute._2bc() ;
} }
 return "" ;
}
/// <summary>
/// Same uniqueness rule as GetUniqueElementText: no match and several matches both give "".
/// </summary>
public  static string GetUniqueAttributeValue( XmlNode root,  string name,  string namespaceUri,  string attributeName)
{
 ObjectList matches = FindElementsByName(root, name, namespaceUri)  ;
if  (matches._zNE() == 1 )
{
 return GetAttributeValue(((( XmlNode )(matches._ikd( 0 ) ) )), attributeName) ;
}
 return "" ;
}
public  static string GetQualifiedAttributeValue( XmlNode element,  string namespaceUri,  string localName)
{
 ObjectList attributes = element._35e  ;
for  ( int i = 0 ; i < attributes._zNE() ; i++)
{
 AtomLink attribute = ((( AtomLink )(attributes._ikd( i ) ) )) ;
if  (attribute._O3E().Equals( localName) && attribute._bAE().Equals( namespaceUri) )
{
 return attribute._2bc() ;
} }
 return "" ;
}
/// <summary>
/// Any exception during parsing or lookup falls back to the input text unchanged, so callers cannot
/// tell failure from a no-op.
/// </summary>
public  static string TryTransformString( string xml,  string path,  bool alternate)
{
try 
{
 ElementTree tree = (new  ElementTree(null, new object()))  ;
tree._eBA( true )  ;
tree._tN( xml )  ;
tree._2qd(path)  ;
 return alternate ? tree._K2() : tree._aqb();
} catch (System.Exception) {
 return xml ;
} }
public  static string InsertBeforeOrAfterElement( string xml,  string path,  bool outerBounds,  string insertion)
{
 ElementTree tree = (new  ElementTree(null, new object()))  ;
tree._eBA( true )  ;
tree._tN( xml )  ;
 XmlNode node = tree._8wd(path)  ;
// outerBounds replaces the span from _29B to _pTD. Otherwise the span from _9aC to _xLB is
// replaced.
if  (outerBounds)
{
 return StringUtil._hyB( xml, 0, node._29B) + insertion + StringUtil._3VA( xml, node._pTD);
}
 return StringUtil._hyB( xml, 0, node._9aC) + insertion + StringUtil._3VA( xml, node._xLB);
}
/// <summary>
/// If a declaration in scope already binds namespaceUri, its prefix replaces the one passed in, and
/// no new xmlns is written. An empty prefix yields an unprefixed attribute without any declaration.
/// </summary>
public  static string AddNamespaceAttribute( string xml,  string path,  string attributeName,  string namespaceUri,  string prefix,  string value)
{
 ElementTree tree = (new  ElementTree(null, new object()))  ;
tree._eBA( true )  ;
tree._tN( xml )  ;
tree._2qd(path)  ;
 bool declared = false;
for  ( int i = 0 ; i < tree._M2e() ; i++)
{
if  (tree._TND( i)._7TB( namespaceUri) )
{
prefix = tree._TND( i)._Wo() ;
declared = true ;
break ;
} }
 string attributeText = "";
if  ( ! declared && !StringUtil._DRA(prefix)  )
{
attributeText = "xmlns:" + prefix + "=\"" + namespaceUri + "\" ";
}
if  ( !StringUtil._DRA(prefix)  )
{
attributeText = attributeText + prefix + ":";
}
attributeText = attributeText + attributeName + "=\"" + value + "\"";
 // One before the node's _9aC offset is the closing '>' of the start tag. That character is
 // replaced by " attr>", which puts the new attribute last in the tag.
 int position = tree._8wd( path)._9aC  - 1 ;
return StringUtil._hyB(xml, 0, position) + " " + attributeText + ">" + StringUtil._3VA(xml, position  + 1);
}
public  static string BuildSignatureReference( string uri,  string transform,  string prefixList,  string digestMethod,  string digestValue)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder._hOb(FillTemplate1("<ds:Reference URI=\"{0}\">", uri))  ;
builder._hOb(FillTemplate1("<ds:Transforms><ds:Transform Algorithm=\"{0}\">", transform))  ;
// The InclusiveNamespaces child is emitted only for a non-empty prefix list. A null list and an
// empty list give the same output.
if  (prefixList != null && prefixList.Length > 0 )
{
builder._hOb(FillTemplate2("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"))  ;
}
builder._hOb( "</ds:Transform></ds:Transforms>")  ;
builder._hOb(FillTemplate1("<ds:DigestMethod Algorithm=\"{0}\"/>", digestMethod))  ;
builder._hOb(FillTemplate1("<ds:DigestValue>{0}</ds:DigestValue>", digestValue))  ;
builder._hOb( "</ds:Reference>")  ;
 return builder._ISB() ;
}
public  static string BuildSignatureDocument( string id,  string canonicalization,  string prefixList,  string signatureMethod,  ObjectList  references,  string signatureValue,  string keyInfo)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder._hOb(FillTemplate2("<ds:Signature xmlns:ds=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2000/09/xmldsig#"))  ;
builder._hOb(FillTemplate1("<ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"{0}\">", canonicalization))  ;
if  (prefixList != null && prefixList.Length > 0 )
{
builder._hOb(FillTemplate2("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"))  ;
}
builder._hOb( "</ds:CanonicalizationMethod>")  ;
builder._hOb(FillTemplate1("<ds:SignatureMethod Algorithm=\"{0}\"/>", signatureMethod))  ;
// References are inserted as ready-made XML strings in list order, typically from
// BuildSignatureReference. The signed-info text depends on this order.
for  ( int i = 0 ; i < references._zNE() ; i++)
{
builder._hOb( ((( string )(references._ikd( i ) ) )) ) ;
}
builder._hOb( "</ds:SignedInfo>")  ;
builder._hOb(FillTemplate1("<ds:SignatureValue>{0}</ds:SignatureValue>", signatureValue))  ;
builder._hOb(keyInfo)  ;
builder._hOb( "</ds:Signature>")  ;
 return builder._ISB() ;
}
 private  static string BuildSubjectKeyIdentifierKeyInfo( string  keyInfoId,  string  tokenId,  string  securityPrefix,  string  utilityPrefix,  string  keyIdentifier)
{
 return FillTemplate5("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\"><{3}:KeyIdentifier EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier\">{2}</{3}:KeyIdentifier></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, tokenId, keyIdentifier, securityPrefix, utilityPrefix) ;
}
public  static string BuildEncryptedDataElement( string id,  string algorithm,  string referenceUri,  string cipherValue,  string prefix)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder._hOb(FillTemplate3("<xenc:EncryptedData xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\" Id=\"{0}\" Type=\"{2}\"><xenc:EncryptionMethod Algorithm=\"{1}\"/>", id, algorithm, "http://www.w3.org/2001/04/xmlenc#Content"))  ;
builder._hOb(FillTemplate4("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:wsse=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>",referenceUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#")) ;
builder._hOb(FillTemplate1("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData>",cipherValue)) ;
 return builder._ISB() ;
}
public  static string BuildMimeEncryptedData( string id,  string algorithm,  string referenceUri,  string mimeType,  string cipherReferenceUri,  string transform,  string prefix)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder._hOb(FillTemplate4("<xenc:EncryptedData xmlns:xenc=\"{2}\" Id=\"{0}\" MimeType=\"{1}\" Type=\"{3}\">", id, mimeType, "http://www.w3.org/2001/04/xmlenc#", "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only"))  ;
builder._hOb(FillTemplate1("<xenc:EncryptionMethod Algorithm=\"{0}\"/>",algorithm))  ;
builder._hOb(FillTemplate4("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:{1}=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>", referenceUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#")) ;
builder._hOb(FillTemplate3("  <xenc:CipherData><xenc:CipherReference URI=\"{0}\"><xenc:Transforms><ds:Transform xmlns:ds=\"{2}\" Algorithm=\"{1}\"/></xenc:Transforms></xenc:CipherReference></xenc:CipherData></xenc:EncryptedData>", cipherReferenceUri, transform, "http://www.w3.org/2000/09/xmldsig#")) ;
 return builder._ISB() ;
}
 private  static string BuildIssuerSerialKeyInfo( string  keyInfoId,  string  tokenId,  string  securityPrefix,  string  utilityPrefix,  string  issuerName,  string  serialNumber)
{
 return FillTemplate1("<ds:KeyInfo Id=\"{0}\">", keyInfoId) + FillTemplate5("<{0}:SecurityTokenReference {4}:Id=\"{1}\"><ds:X509Data><ds:X509IssuerSerial><ds:X509IssuerName>{2}</ds:X509IssuerName><ds:X509SerialNumber>{3}</ds:X509SerialNumber></ds:X509IssuerSerial></ds:X509Data></{0}:SecurityTokenReference></ds:KeyInfo>", securityPrefix, tokenId, issuerName, serialNumber, utilityPrefix) ;
}
 private  static string BuildReferenceKeyInfo( string  keyInfoId,  string  tokenId,  string  securityPrefix,  string  utilityPrefix,  string  referenceUri,  string  valueType)
{
 return FillTemplate5("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\"><{3}:Reference URI=\"{2}\" ValueType=\"" + valueType + "\" /></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, tokenId, referenceUri, securityPrefix, utilityPrefix) ;
}
/// <summary>
/// keyFormat selects the reference style. 0 uses issuer name plus decimal serial, 1 a Reference to
/// an X509v3 token, 3 a Reference to an X509PKIPathv1 token, and 2 the subject key identifier. Any
/// other value throws. alternateIssuer only chooses which issuer-name form is written.
/// </summary>
public  static string BuildKeyInfo( int keyFormat,  string keyInfoId,  string tokenId,  string securityPrefix,  string utilityPrefix,  CertificateHandle  certificate,  string referenceUri,  bool alternateIssuer)
{
if  (keyFormat == 0 )
{
 // The certificate serial from _L7e is converted from hex to a decimal string before it is written
 // into X509SerialNumber.
 return  BuildIssuerSerialKeyInfo( keyInfoId, tokenId, securityPrefix, utilityPrefix, alternateIssuer ? certificate._QtE() : certificate._FlD(), TradingPartnerCertificate.HexToDecimalString(certificate._L7e()) );
}
else {
if  (keyFormat == 1 )
{
 return BuildReferenceKeyInfo(keyInfoId, tokenId, securityPrefix, utilityPrefix, referenceUri, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
}
else {
if  (keyFormat == 3 )
{
 return BuildReferenceKeyInfo(keyInfoId, tokenId, securityPrefix, utilityPrefix, referenceUri, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1");
}
else {
if  (keyFormat == 2 )
{
 byte[] subjectKeyId = certificate._L9D()  ;
// Format 2 cannot be produced without the extension, so it fails here rather than emitting an
// empty identifier.
if  ( subjectKeyId == null || subjectKeyId.Length == 0 )
{
 throw new  EngineException("The certificate doesn't contain SUBJECT_KEY_IDENTIFIER extension.")  ;
}
 string keyIdentifier = StringUtil._maf(subjectKeyId)  ;
 return BuildSubjectKeyIdentifierKeyInfo(keyInfoId, tokenId, securityPrefix,utilityPrefix,keyIdentifier);
}
else {
 throw new  EngineException("Not support key format:" + keyFormat) ;
} } } }
}
public  static string BuildBinarySecurityToken( string id,  string securityPrefix,  string utilityPrefix,  string encodingType,  string valueType,  string token)
{
 return FillTemplate5("<{0}:BinarySecurityToken xmlns:{1}=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" EncodingType=\"{2}\" ValueType=\"{3}\" {1}:Id=\"{4}\">" + token + "</{0}:BinarySecurityToken>", securityPrefix, utilityPrefix, encodingType, valueType, id) ;
}
public  static string BuildTimestamp( int expiresIn,  string prefix,  string id)
{
 // Created and Expires are formatted from separate calls to the clock, each shifted by its own
 // offset through _vkD.
 return FillTemplate4("<{0}:Timestamp {0}:Id=\"{1}\"><{0}:Created>{2}</{0}:Created><{0}:Expires>{3}</{0}:Expires></{0}:Timestamp>", prefix, id, GetCurrentUtcTimestamp(), FormatUtcTimestamp(expiresIn)) ;
}
public  static string BuildEncryptedKey( string id,  string algorithm,  string digestMethod,  string mgfHash,  string cipherValue,  ObjectList  references,  string oaepParams,  string keyInfo)
{
// The URI rsa-oaep-mgf1p is switched to the xmlenc11 rsa-oaep URI whenever the digest is SHA-384
// or SHA-512, or the MGF hash is not SHA1.
if  ( (  StringUtil._YKe( algorithm, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p")) )
{
if  ( (  StringUtil._YKe( digestMethod, "http://www.w3.org/2001/04/xmldsig-more#sha384") || ( StringUtil._YKe( digestMethod, "http://www.w3.org/2001/04/xmlenc#sha512")) ))
{
algorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
}
if  ( !  StringUtil._YKe(mgfHash, "SHA1")  )
{
algorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
} }
 string mgfElement = ""  ;
 TextBuffer mgfBuffer = (new  TextBuffer())  ;
 SignatureAlgorithmBase._8Kb( mgfHash, mgfBuffer)  ;
// An MGF element is written only if _8Kb produced a URI, that URI is not the mgf1sha1 one, and
// _Hyb accepts the final algorithm.
if  (mgfBuffer._MYd() > 0 && ! StringUtil._YKe(mgfBuffer._Aac(), "http://www.w3.org/2009/xmlenc11#mgf1sha1") && SignatureAlgorithmBase._Hyb(algorithm) )
{
mgfElement = "<xenc11:MGF xmlns:xenc11=\"http://www.w3.org/2009/xmlenc11#\" Algorithm=\"" + mgfBuffer._Aac() + "\"/>";
}
 string oaepElement = ""  ;
// OAEP params are decoded by _Cz and the raw bytes re-encoded with _TAb before being placed in the
// element. An empty value omits the element.
if  ( !  StringUtil._DRA(oaepParams) )
{
 TextBuffer decoded = (new  TextBuffer())  ;
 TextBuffer encoded = (new  TextBuffer())  ;
 Base64Encoder._Cz( oaepParams, decoded)  ;
encoded._TAb( decoded._J3E(), decoded._MYd())  ;
oaepElement = FillTemplate1("<xenc:OAEPparams>{0}</xenc:OAEPparams>", encoded._Aac());
}
 TextBuilder builder = (new  TextBuilder())  ;
builder._hOb(FillTemplate2("<xenc:EncryptedKey xmlns:xenc=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2001/04/xmlenc#"))  ;
builder._hOb(FillTemplate3("<xenc:EncryptionMethod Algorithm=\"{0}\"><ds:DigestMethod xmlns:ds=\"{2}\" Algorithm=\"{1}\"/>" + mgfElement + oaepElement + "</xenc:EncryptionMethod>", algorithm, digestMethod, "http://www.w3.org/2000/09/xmldsig#"))  ;
builder._hOb( keyInfo)  ;
builder._hOb(FillTemplate1("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData>", cipherValue))  ;
// An empty reference list omits the ReferenceList element entirely instead of writing an empty
// one.
if  (references._zNE() > 0 )
{
builder._hOb( "<xenc:ReferenceList>")  ;
for  ( int i = 0 ; i < references._zNE() ; i++)
{
builder._hOb(FillTemplate1("<xenc:DataReference URI=\"{0}\"/>", ((( string )(references._ikd( i ) ) ))))  ;
}
builder._hOb( "</xenc:ReferenceList>")  ;
}
builder._hOb("</xenc:EncryptedKey>")  ;
 return builder._ISB() ;
}
public  static string GenerateIdentifier()
{
 string identifier = StringUtil._Dgf()  ;
 return "_" + identifier ;
}
public  static string GetCurrentUtcTimestamp()
{
 return  FormatUtcTimestamp( 0 ) ;
}
/// <summary>
/// Output always uses the fixed pattern with milliseconds and a literal 'Z'. offset is handed to
/// _vkD unchanged.
/// </summary>
public  static string FormatUtcTimestamp( int offset)
{
 return  DateStamper._kyD()._vkD( offset )._LPd( "yyyy-MM-ddTHH:mm:ss.fffZ" ) ;
}
/// <summary>
/// The FillTemplate helpers substitute placeholders with plain Replace, in index order. Text like
/// "{1}" inside an earlier value is therefore also replaced by a later step.
/// </summary>
public  static string FillTemplate1( string template,  string value0)
{
 return template.Replace("{0}", value0) ;
}
public  static string FillTemplate2( string template,  string value0,  string value1)
{
 return template.Replace("{0}", value0).Replace("{1}", value1)  ;
}
public  static string FillTemplate3( string template,  string value0,  string value1,  string value2)
{
 return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2)  ;
}
public  static string FillTemplate4( string template,  string value0,  string value1,  string value2,  string value3)
{
 return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2).Replace("{3}", value3)  ;
}
public  static string FillTemplate5( string template,  string value0,  string value1,  string value2,  string value3,  string value4)
{
 return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2).Replace("{3}", value3).Replace("{4}", value4)  ;
}
public  static string FillTemplate6( string template,  string value0,  string value1,  string value2,  string value3,  string value4,  string value5)
{
 return template.Replace("{0}", value0).Replace("{1}", value1).Replace("{2}", value2).Replace("{3}", value3).Replace("{4}", value4).Replace("{5}", value5)  ;
}
public  static void CopyStreamTo( StreamHelper input,  ByteBuffer  output)
{
 int count = 0;
 byte[] buffer = new byte[ BufferSize ]  ;
try 
{
// Reads until _SKE returns zero or less. Each chunk is at most BufferSize bytes, and only count
// bytes are copied, so a short final read is handled.
while  ((count = input._SKE(buffer)) > 0 )
{
output._kJb( buffer, 0, count)  ;
}
} catch ( System.IO.IOException exception) {
 throw new  EngineException(1224, "An I/O exception has occurred: " +  EngineException._jNc( exception)) ;
}
}
/// <summary>
/// Header text is decoded, split into headers, and each value decoded again by _YyC before parsing.
/// This method always returns true; failures surface only as exceptions.
/// </summary>
public  static bool ApplyReferenceEncryption( MimeAttachment attachment,  byte[] data,  StringUtilities  decoder)
{
 string headerText = decoder._z5A(data)  ;
 ObjectList headers = (new  ObjectList())  ;
 HeaderEncoder2._tkE( headers, headerText)  ;
for  ( int i = 0 ; i < headers._zNE() ; i++)
{
  KeyValueText header = ((( KeyValueText )(headers._dCD( i ) ) )) ;
header.SetValue( decoder._YyC( header.GetValue())) ;
}
 ContentTypeParser parser = (new  ContentTypeParser())  ;
parser._dED( headers, true, false)  ;
attachment.LoadFrom( parser)  ;
 return true ;
}
public XmlSecurityUtil()
{
}
}
}
