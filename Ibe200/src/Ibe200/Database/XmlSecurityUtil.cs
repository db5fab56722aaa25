/*
 * Static helpers for XML security work. They edit XML text at node offsets reported by
 * ElementTree, and they compare two XML trees for structural equivalence. They sign and verify
 * with RSA, run symmetric ciphers and RSA key transport, and assemble signature, encryption and
 * WS-Security fragments from string templates. The editing methods parse the input with
 * SetIgnorePrefixes(true), select a node by path and splice the original string around that node's
 * offsets, so text outside the span stays as it was. Every RSA path goes through
 * CreateRsaProcessor to pick the hash, and the builders fill their templates with FillTemplate1 to
 * FillTemplate6. No instance state exists; the only shared value is BufferSize, which CopyStreamTo
 * reads.
 */
namespace Ibe200.Database {
using System;
using System.Globalization;
using System.Security.Cryptography;
using Core;
internal class XmlSecurityUtil {
/// <summary>
/// Size of the read buffer in CopyStreamTo. It is public and not readonly, so changing it affects
/// every later call in the process.
/// </summary>
public  static int BufferSize = 4096 ;
public  static string ReplaceNodeText( string xml,  string path,  string replacement)
{
ElementTree tree = (new  ElementTree(null, new object()))  ;
tree.SetIgnorePrefixes( true )  ;
tree.SetInputData( xml )  ;
if  (tree.Exists( path )  )
{
 XmlNode node = tree.SelectNode( path )  ;
// Only the text between the node's ContentStart and ContentEnd offsets is swapped; everything outside that span,
// markup included, is copied through. If the path does not resolve, the input comes back
// unchanged.
return tree.GetSourceText( 0, node.ContentStart )  + replacement + tree.GetSourceText( node.ContentEnd, xml.Length )  ;
}
 return xml ;
}
/// <summary>
/// Parses both strings separately and compares the nodes that "/" selects. Two documents that
/// differ only in attribute order, namespace declaration order or sibling order therefore compare
/// equal.
/// </summary>
public  static bool XmlStringsEquivalent( string first,  string second)
{
ElementTree firstTree = (new  ElementTree(null, new object()))  ;
firstTree.SetIgnorePrefixes( true )  ;
firstTree.SetInputData( first )  ;
 XmlNode firstRoot = firstTree.SelectNode( "/" )  ;
ElementTree secondTree = (new  ElementTree(null, new object()))  ;
secondTree.SetIgnorePrefixes( true )  ;
secondTree.SetInputData( second )  ;
 XmlNode secondRoot = secondTree.SelectNode( "/" )  ;
 return  AreTreesEquivalent( firstRoot, secondRoot ) ;
}
/// <summary>
/// Recursive comparison that fails fast in a fixed order: name, namespace declarations, attributes,
/// own text, child count, then children. The children are matched as an unordered collection, each
/// first child against the unused children of second.
/// </summary>
public  static bool AreTreesEquivalent( XmlNode first,  XmlNode second)
{
if  ( ! (first.GetName().Equals( second.GetName() ) ) )
{
 return false ;
}
 // Declarations are compared by URI only, ignoring case, and their prefixes play no part. Each URI
 // on one side must pair with a distinct URI on the other side.
 ObjectList firstNamespaces = (new  ObjectList( first.GetNamespaces() ) ) ;
 ObjectList secondNamespaces = (new  ObjectList( second.GetNamespaces() ) ) ;
// Unequal counts fail here, so the pairing loop below only has to leave both lists empty to
// succeed.
if  (firstNamespaces.Size() != secondNamespaces.Size()  )
{
 return false ;
}
// The loop runs backward so that RemoveAt(i) does not shift entries still to be visited. For
// example, [A,B] against [b,a]: i=1 takes B, pairs it with b at j=0, and removes both. Then i=0
// takes A and pairs it with the remaining a, so both lists end empty.
for  ( int i = firstNamespaces.Size()  - 1 ; i >= 0 ; i--)
{
 string  namespaceText = ((( NamespaceDecl )(firstNamespaces.Get( i ) ) )).GetNamespaceUri() ;
for  ( int j = secondNamespaces.Size()  - 1 ; j >= 0 ; j--)
{
 NamespaceDecl  candidate = ((( NamespaceDecl )(secondNamespaces.Get( j ) ) )) ;
if  (StringUtil.EqualsIgnoreCase( namespaceText, candidate.GetNamespaceUri() )  ) {
secondNamespaces.RemoveAt( j ) ;
firstNamespaces.RemoveAt( i ) ;
break ;
} }
 }
// A leftover entry means some URI found no partner. For example, [A,A] against [A,B] pairs one A
// and then leaves A and B unmatched, so the method returns false.
if  (firstNamespaces.Size() != 0 || secondNamespaces.Size() != 0 )
{
 return false ;
}
 ObjectList firstAttributes = (new  ObjectList( first.GetAttributes() ) ) ;
 ObjectList secondAttributes = (new  ObjectList( second.GetAttributes() ) ) ;
if  (firstAttributes.Size() != secondAttributes.Size()  )
{
 return false ;
}
// Same backward pair-and-remove scheme as the declarations. An attribute matches only if the value
// from GetNamespaceUri (compared with EqualsIgnoreCase), GetName and GetValue all agree.
for  ( int i = firstAttributes.Size()  - 1 ; i >= 0 ; i--)
{
 AtomLink  attribute = ((( AtomLink )(firstAttributes.Get( i ) ) )) ;
for  ( int j = secondAttributes.Size()  - 1 ; j >= 0 ; j--)
{
 AtomLink  candidate = ((( AtomLink )(secondAttributes.Get( j ) ) )) ;
if  (StringUtil.EqualsIgnoreCase( attribute.GetNamespaceUri(), candidate.GetNamespaceUri() ) && attribute.GetName().Equals( candidate.GetName() ) && attribute.GetValue().Equals( candidate.GetValue() )  ) {
secondAttributes.RemoveAt( j ) ;
firstAttributes.RemoveAt( i ) ;
break ;
} }
 }
if  (firstAttributes.Size() != 0 || secondAttributes.Size() != 0 )
{
 return false ;
}
// Own text is compared with Equals, so case and whitespace both count.
if  ( ! (first.GetText().Equals( second.GetText() ) ) )
{
 return false ;
}
// The count check rejects cheaply before the recursive matching below, which can call
// AreTreesEquivalent once per pair of children.
if  (first.GetChildCount() != second.GetChildCount()  )
{
 return false ;
}
 // Children of second are removed as they are matched, so each one can stand in for only one child
 // of first. Duplicate siblings must therefore appear the same number of times on both sides.
 ObjectList remainingChildren = (new  ObjectList( second.GetChildren() ) ) ;
for  ( int i = 0 ; i < first.GetChildCount() ; i++)
{
  XmlNode child = first.GetChild( i ) ;
 bool  found = false ;
for  ( int j = 0 ; j < remainingChildren.Size() ; j++)
{
 XmlNode  candidate = ((( XmlNode )(remainingChildren.Get( j ) ) )) ;
// A full recursive comparison runs for each candidate. The first equivalent candidate is taken and
// dropped from the remaining list.
if  ( AreTreesEquivalent( child, candidate ) )
{
found = true ;
remainingChildren.RemoveAt( j ) ;
break ;
} }
if  ( !found )
{
 return false ;
}
 }
if  (remainingChildren.Size() != 0  )
{
 return false ;
}
 return true ;
}
/// <summary>
/// Hashes data in one ComputeHash call using the algorithm that CipherFactory.CreateHash builds for
/// the given name. It returns the digest from the Hash property as hex text.
/// </summary>
public  static string ComputeHashHex( byte[] data,  string  algorithm)
{
 HashAlgorithm  hash = CipherFactory.CreateHash( algorithm )  ;
hash.ComputeHash( data )  ;
 return  StringUtil.ToHexString( hash.Hash ) ;
}
/// <summary>
/// Same as TransformXmlContent with thirdFlag false; the two remaining flags and prefixList are
/// passed through unchanged.
/// </summary>
public  static string TransformXmlBasic( string xml,  string target,  string algorithm,  string prefixList,  bool firstFlag,  bool secondFlag)
{
 return  TransformXmlContent( xml, target, algorithm, prefixList, firstFlag, secondFlag, false ) ;
}
/// <summary>
/// Order matters here. The algorithm is first turned into a canonicalization URI in buffer, and
/// that URI configures the writer along with target and the flags. Only then is xml processed and
/// GetOutput read.
/// </summary>
public  static string TransformXmlContent( string xml,  string target,  string algorithm,  string prefixList,  bool firstFlag,  bool secondFlag,  bool thirdFlag)
{
 SignedInfoWriter writer = (new  SignedInfoWriter()) ;
 TextBuffer buffer = (new  TextBuffer()) ;
writer.GetCanonicalizationUri( algorithm, buffer )  ;
writer.Configure( buffer.GetValue(), target, firstFlag, secondFlag, prefixList, thirdFlag )  ;
writer.Process( xml, true )  ;
 return writer.GetOutput() ;
}
/// <summary>
/// Fixes firstFlag and secondFlag to true; the caller still chooses thirdFlag.
/// </summary>
public  static string TransformXmlSigned( string xml,  string target,  string algorithm,  string prefixList,  bool thirdFlag)
{
 return  TransformXmlContent( xml, target, algorithm, prefixList, true, true, thirdFlag ) ;
}
/// <summary>
/// Same as TransformXmlSigned with thirdFlag false, so all three flags are fixed.
/// </summary>
public  static string TransformXmlEnvelope( string xml,  string target,  string algorithm,  string prefixList)
{
 return  TransformXmlContent( xml, target, algorithm, prefixList, true, true, false ) ;
}
/// <summary>
/// Verifies signatureValue (Base64) over the bytes of data with the certificate passed to
/// SetPublicCertificate. A normal return means success, and every failure is raised as
/// EngineException.
/// </summary>
public  static void VerifyRsaSignature( string data,  CertificateHandle  certificate,  string signatureMethod,  string signatureValue)
{
 byte[] dataBytes = StringUtil.GetBytes( data)  ;
 byte[] signatureBytes = StringUtil.DecodeBase64( signatureValue)  ;
 // Takes the text after the first '#', or the whole string when there is no '#', because IndexOf
 // then returns -1 and +1 gives 0. For example, "...#rsa-sha256" gives method "rsa-sha256", key
 // type "rsa" and hash name "sha256".
 string method = StringUtil.Substring( signatureMethod, signatureMethod.IndexOf( '#'  ) + 1) ;
 string keyType = StringUtil.Substring( method, 0, method.IndexOf( '-'  )) ;
 string hashName = StringUtil.Substring( method, method.IndexOf( '-'  ) + 1) ;
// Only the key type "rsa" is handled, compared case-sensitively. Any other key type throws and
// names the full signatureMethod.
if  (keyType.Equals( "rsa") )
{
 // The hash name, such as "sha256", picks the processor's hash. An unknown name throws before any
 // certificate or signature is set.
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashName)  ;
processor.SetPublicCertificate( certificate)  ;
processor.SetSignature(signatureBytes)  ;
processor.SetHashValue(dataBytes)  ;
if  (!processor.Verify())
{
 throw new  EngineException("Failed to verify signature using SignerCert.")  ;
} }
else {
 throw new  EngineException("Not supported for:" + signatureMethod) ;
} }
/// <summary>
/// Splits signatureMethod the same way VerifyRsaSignature does. It then loads the certificate with
/// SetCertificate instead of SetPublicCertificate, signs the bytes of data, and returns the
/// signature Base64 encoded.
/// </summary>
public  static string ComputeRsaSignature( string data,  CertificateHandle  certificate,  string signatureMethod)
{
 string method = StringUtil.Substring( signatureMethod, signatureMethod.IndexOf( '#'  ) + 1) ;
 string keyType = StringUtil.Substring( method, 0, method.IndexOf( '-'  )) ;
 string hashName = StringUtil.Substring( method, method.IndexOf( '-'  ) + 1) ;
if  (keyType.Equals( "rsa") )
{
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashName)  ;
 byte[] dataBytes = StringUtil.GetBytes( data)  ;
processor.SetCertificate( certificate)  ;
processor.SetHashValue(dataBytes)  ;
processor.Sign()  ;
 return  StringUtil.GetString( StringUtil.Base64Encode( processor.GetSignature(), false ) ) ;
}
 throw new  EngineException("Not support signature method:" + signatureMethod) ;
}
 /// <summary>
 /// Maps a hash name to the numeric hash code used by SetHashAlgorithm. Matching is by suffix after invariant
 /// lowercasing, so both bare names and full algorithm URIs are accepted. An empty name falls back
 /// to the same code as "sha1". Any other name throws.
 /// </summary>
 private  static  AsymmetricSignatureFormatter CreateRsaProcessor( string  hashName)
{
AsymmetricSignatureFormatter processor = (new  AsymmetricSignatureFormatter(null, new object()));
// Lowercasing with the invariant culture keeps the suffix tests below independent of the current
// culture, so "SHA256" and "sha256" both match.
hashName = hashName.ToLower( System.Globalization.CultureInfo.InvariantCulture) ;
if  (hashName.EndsWith( "sha256", System.StringComparison.Ordinal) )
{
processor.SetHashAlgorithm(2) ;
}
else {
if  (hashName.EndsWith( "sha384", System.StringComparison.Ordinal) )
{
processor.SetHashAlgorithm(3) ;
}
else {
if  (hashName.EndsWith( "sha512", System.StringComparison.Ordinal) )
{
processor.SetHashAlgorithm(4) ;
}
else {
if  (hashName.EndsWith( "sha1", System.StringComparison.Ordinal) )
{
processor.SetHashAlgorithm(0) ;
}
else {
if  (hashName.EndsWith( "sha224", System.StringComparison.Ordinal) )
{
processor.SetHashAlgorithm(1) ;
}
else {
if  (hashName.EndsWith( "md5", System.StringComparison.Ordinal) )
{
processor.SetHashAlgorithm(7) ;
}
else {
// Reached only after every suffix test fails. An empty name ends with none of those suffixes, so
// it lands here.
if  (StringUtil.IsNullOrEmpty(hashName)  )
{
processor.SetHashAlgorithm(0) ;
}
else {
 throw new  EngineException("Unsupported RSA hash algorithm: " + hashName) ;
} } } } } } }
 return processor ;
}
/// <summary>
/// Creates a SymmetricDecryptor for the URI that GetAlgorithmUri returns, keyed by key. It feeds
/// data as Base64 text, finishes, and returns the bytes that GetDecryptedBytes yields.
/// </summary>
public  static byte[] EncryptSymmetric( string data,  string algorithm,  ByteBuffer2  key)
{
 SymmetricDecryptor cipher = (new  SymmetricDecryptor())  ;
algorithm = cipher.GetAlgorithmUri(algorithm)  ;
// Initialize receives the URI from GetAlgorithmUri, not the caller's original string.
cipher.Initialize(null, key, algorithm);
cipher.AppendBase64Input(data)  ;
// Called after all input is appended and before the result is read.
cipher.FinishDecryption()  ;
 return cipher.GetDecryptedBytes() ;
}
/// <summary>
/// Streaming form of EncryptSymmetric with the same setup. DecryptStream then reads from input and
/// writes to output, so no whole result is held in memory here.
/// </summary>
public  static void EncryptToStream( StreamHelper input,  StreamHelper  output,  string algorithm,  ByteBuffer2  key)
{
 SymmetricDecryptor cipher = (new  SymmetricDecryptor())  ;
algorithm = cipher.GetAlgorithmUri( algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.DecryptStream( input, output)  ;
}
/// <summary>
/// Runs data through a CipherEncryptor for the URI that GetAlgorithmUri returns. It calls
/// EncryptBytes then Finish, and returns GetResult as a string.
/// </summary>
public  static string DecryptSymmetric( byte[] data,  string algorithm,  ByteBuffer2  key)
{
 CipherEncryptor cipher = (new  CipherEncryptor())  ;
algorithm = cipher.GetAlgorithmUri( algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.EncryptBytes( data)  ;
cipher.Finish()  ;
 return cipher.GetResult() ;
}
/// <summary>
/// Streaming form of DecryptSymmetric: EncryptStream reads input and writes output, and passes a
/// true flag.
/// </summary>
public  static void DecryptToStream( StreamHelper input,  StreamHelper  output,  string algorithm,  ByteBuffer2  key)
{
 CipherEncryptor cipher = (new  CipherEncryptor())  ;
algorithm = cipher.GetAlgorithmUri( algorithm)  ;
cipher.Initialize(null, key, algorithm);
cipher.EncryptStream( input, output, true)  ;
}
/// <summary>
/// Fills key with fresh random bytes whose length is chosen from the algorithm URI, compared
/// ignoring case. The CBC and GCM forms of the same AES size get the same length. An unknown URI
/// throws before key is touched, so its old contents survive a failure.
/// </summary>
public  static void GenerateSymmetricKey( string algorithm,  ByteBuffer2  key)
{
 int keySize = 0;
if  (StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2001/04/xmlenc#aes256-cbc") || StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2009/xmlenc11#aes256-gcm")  )
{
keySize = 256;
}
else {
if  (StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2001/04/xmlenc#aes128-cbc") || StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2009/xmlenc11#aes128-gcm")  )
{
keySize = 128;
}
else {
if  (StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2001/04/xmlenc#aes192-cbc") || StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2009/xmlenc11#aes192-gcm")  )
{
keySize = 192;
}
else {
if  (StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2001/04/xmlenc#tripledes-cbc")  )
{
keySize = 192;
}
else {
if  (StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2001/04/xmlenc#des-cbc")  )
{
keySize = 64;
}
else {
 throw new  EngineException("Not implemented for:" + algorithm) ;
} } } } }
// Converts bits to bytes: AES-256 gives 256/8 = 32 bytes, AES-192 and triple DES give 24, AES-128
// gives 16, and DES gives 8.
keySize /= 8;
 TextBuffer buffer = (new  TextBuffer())  ;
// The key buffer is cleared first, so the result holds only the fresh random bytes from CipherFactory.RandomBytes.
key.Clear()  ;
// The random bytes pass through a TextBuffer and are appended using that buffer's reported length.
buffer.SetBytes( CipherFactory.RandomBytes(keySize) )  ;
key.Append( buffer.GetBytes(), buffer.GetLength())  ;
}
/// <summary>
/// Decodes a Base64 encrypted key and runs Decrypt with certificate, writing the resulting bytes to
/// output. OAEP is switched on whenever digestMethod is non-empty. In that case the digest URI is
/// turned into a digest name by SignedInfoWriter.GetDigestName, and mgfAlgorithm is passed on
/// unchanged.
/// </summary>
public  static void WrapSymmetricKey( string encodedKey,  string hashAlgorithm,  CertificateHandle  certificate,  string digestMethod,  string mgfAlgorithm,  ByteBuffer2  output)
{
 ByteBuffer2 keyBytes = (new  ByteBuffer2())  ;
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashAlgorithm)  ;
if  ( ! StringUtil.IsNullOrEmpty(digestMethod)  )
{
processor.SetUseOaep( true )  ;
 TextBuffer buffer = (new  TextBuffer())  ;
(new  SignedInfoWriter()).GetDigestName(digestMethod, buffer);
processor.SetOaepHash( buffer.GetValue() )  ;
processor.SetMgfHash( mgfAlgorithm)  ;
}
// The key text is loaded and decoded in place, so keyBytes holds the raw bytes given to the
// processor.
keyBytes.SetText( encodedKey)  ;
keyBytes.DecodeBase64()  ;
processor.SetHashValue( keyBytes.ToArray())  ;
processor.SetCertificate( certificate)  ;
// Decrypt comes after both SetHashValue and SetCertificate. Output is overwritten by SetBytes
// instead of being appended to.
processor.Decrypt()  ;
output.SetBytes( processor.GetOutput())  ;
}
/// <summary>
/// Encrypts the bytes of key with the certificate set by SetPublicCertificate and returns the
/// result Base64 encoded. Here OAEP depends on keyTransport, not on whether a digest is given. The
/// digest string goes to SetOaepHash as is, with no GetDigestName step.
/// </summary>
public  static string EncryptKeyToBase64( ByteBuffer2 key,  string keyTransport,  string hashAlgorithm,  string digest,  CertificateHandle  certificate,  string mgfAlgorithm)
{
 AsymmetricSignatureFormatter processor = CreateRsaProcessor(hashAlgorithm)  ;
processor.SetPublicCertificate( certificate )  ;
// Digest and MGF are set only when SignatureAlgorithmBase.IsOaep accepts the key transport URI. An empty mgfAlgorithm
// leaves the processor's MGF default in place.
if  ( (  SignatureAlgorithmBase.IsOaep(keyTransport) )  )
{
processor.SetUseOaep( true )  ;
processor.SetOaepHash( digest )  ;
if  (!  StringUtil.IsNullOrEmpty(mgfAlgorithm) )
{
processor.SetMgfHash( mgfAlgorithm )  ;
} }
processor.SetHashValue( key.ToArray())  ;
processor.Encrypt()  ;
 return  StringUtil.GetString( StringUtil.Base64Encode( processor.GetOutput(), false ) ) ;
}
/// <summary>
/// Depth-first search from root, which can itself match, using a list as an explicit stack. Name
/// and namespace are compared with Equals, so case matters. A matching element is collected and its
/// subtree is not searched. For example, if b1 matches and has a matching child b2, only b1 is
/// returned.
/// </summary>
public  static  ObjectList FindElementsByName( XmlNode root,  string name,  string namespaceUri)
{
 ObjectList results = (new  ObjectList()) ;
 ObjectList pending = (new  ObjectList()) ;
pending.Add( root ) ;
while  (pending.Size() > 0  )
{
  // Pops from the end of the list, which acts as the top of the stack.
  XmlNode node = (( XmlNode )(pending.Get( pending.Size() - 1 ) )) ;
pending.RemoveAt( pending.Size() - 1 ) ;
if  (node.GetLocalName().Equals( name) && node.GetNamespaceUri().Equals( namespaceUri) )
{
results.Add( node ) ;
}
else {
// Children are pushed last to first so GetChild(0) is popped next. This keeps the results in
// document order.
for  ( int i = node.GetChildCount() - 1 ; i >= 0 ; i--)
{
pending.Add( node.GetChild( i) ) ;
} } }
 return results ;
}
/// <summary>
/// Returns the first match in document order, or null when there is none.
/// </summary>
public  static  XmlNode FindFirstElement( XmlNode root,  string name,  string namespaceUri)
{
 ObjectList matches = FindElementsByName(root, name, namespaceUri)  ;
if  (matches.Size() == 0 )
{
 return null ;
}
 return ((( XmlNode )(matches.Get( 0 ) ) )) ;
}
/// <summary>
/// Returns the text only when exactly one element matches. Zero or several matches both give "",
/// the same as a single element with empty text.
/// </summary>
public  static string GetUniqueElementText( XmlNode root,  string name,  string namespaceUri)
{
 ObjectList matches = FindElementsByName(root, name, namespaceUri)  ;
if  (matches.Size() == 1 )
{
 return ((( XmlNode )(matches.Get( 0 ) ) )).GetText() ;
}
 return "" ;
}
/// <summary>
/// Returns the value of the first attribute for which IsNamed(name) is true, or "" when none is,
/// the same as an empty value.
/// </summary>
public  static string GetAttributeValue( XmlNode element,  string name)
{
 ObjectList attributes = element.Attributes  ;
for  ( int i = 0 ; i < attributes.Size() ; i++)
{
 AtomLink attribute = ((( AtomLink )(attributes.Get( i ) ) )) ;
if  (attribute.IsNamed(name)  )
{
 return attribute.GetValue() ;
} }
 return "" ;
}
/// <summary>
/// Returns the attribute of the single matching element. No match or several matches give "", as
/// does a missing attribute.
/// </summary>
public  static string GetUniqueAttributeValue( XmlNode root,  string name,  string namespaceUri,  string attributeName)
{
 ObjectList matches = FindElementsByName(root, name, namespaceUri)  ;
if  (matches.Size() == 1 )
{
 return GetAttributeValue(((( XmlNode )(matches.Get( 0 ) ) )), attributeName) ;
}
 return "" ;
}
public  static string GetQualifiedAttributeValue( XmlNode element,  string namespaceUri,  string localName)
{
 ObjectList attributes = element.Attributes  ;
for  ( int i = 0 ; i < attributes.Size() ; i++)
{
 AtomLink attribute = ((( AtomLink )(attributes.Get( i ) ) )) ;
if  (attribute.GetNamespaceUri().Equals( localName) && attribute.GetName().Equals( namespaceUri) )
{
 return attribute.GetValue() ;
} }
 return "" ;
}
/// <summary>
/// Selects path with SetXPath and returns outer XML when alternate is true, inner XML otherwise.
/// Any exception from parsing or selection returns the input unchanged.
/// </summary>
public  static string TryTransformString( string xml,  string path,  bool alternate)
{
try 
{
 ElementTree tree = (new  ElementTree(null, new object()))  ;
tree.SetIgnorePrefixes( true )  ;
tree.SetInputData( xml )  ;
tree.SetXPath(path)  ;
 return alternate ? tree.GetOuterXml() : tree.GetInnerXml();
} catch (System.Exception) {
 return xml ;
} }
public  static string InsertBeforeOrAfterElement( string xml,  string path,  bool outerBounds,  string insertion)
{
 ElementTree tree = (new  ElementTree(null, new object()))  ;
tree.SetIgnorePrefixes( true )  ;
tree.SetInputData( xml )  ;
 XmlNode node = tree.SelectNode(path)  ;
// outerBounds replaces the span from StartOffset to EndOffset. Otherwise the span from ContentStart to ContentEnd is
// replaced.
if  (outerBounds)
{
 return StringUtil.Substring( xml, 0, node.StartOffset) + insertion + StringUtil.Substring( xml, node.EndOffset);
}
 return StringUtil.Substring( xml, 0, node.ContentStart) + insertion + StringUtil.Substring( xml, node.ContentEnd);
}
/// <summary>
/// Adds an attribute to the start tag of the node at path. If the tree already has a namespace for
/// namespaceUri, that namespace's prefix replaces the caller's prefix and no declaration is
/// written. Otherwise a non-empty prefix also produces an xmlns declaration. For example, with name
/// Id, prefix u, value x1 and an undeclared URI U, the '&gt;' becomes ` xmlns:u="U" u:Id="x1"&gt;`.
/// An empty prefix gives ` Id="x1"&gt;`.
/// </summary>
public  static string AddNamespaceAttribute( string xml,  string path,  string attributeName,  string namespaceUri,  string prefix,  string value)
{
 ElementTree tree = (new  ElementTree(null, new object()))  ;
tree.SetIgnorePrefixes( true )  ;
tree.SetInputData( xml )  ;
tree.SetXPath(path)  ;
 bool declared = false;
// The tree's namespace list is scanned after SetXPath, and the first entry whose IsNamespace
// accepts namespaceUri wins.
for  ( int i = 0 ; i < tree.GetNamespaceCount() ; i++)
{
if  (tree.GetNamespace( i).IsNamespace( namespaceUri) )
{
prefix = tree.GetNamespace( i).GetPrefix() ;
declared = true ;
break ;
} }
 string attributeText = "";
if  ( ! declared && !StringUtil.IsNullOrEmpty(prefix)  )
{
attributeText = "xmlns:" + prefix + "=\"" + namespaceUri + "\" ";
}
// This runs whether the prefix came from the caller or from an existing declaration, so the
// attribute is always qualified when a prefix is known.
if  ( !StringUtil.IsNullOrEmpty(prefix)  )
{
attributeText = attributeText + prefix + ":";
}
attributeText = attributeText + attributeName + "=\"" + value + "\"";
 // One before the node's ContentStart offset is the closing '>' of the start tag. That character is
 // replaced by " attr>", which puts the new attribute last in the tag.
 int position = tree.SelectNode( path).ContentStart  - 1 ;
return StringUtil.Substring(xml, 0, position) + " " + attributeText + ">" + StringUtil.Substring(xml, position  + 1);
}
/// <summary>
/// Builds one ds:Reference with a single Transform. The InclusiveNamespaces child is written only
/// for a non-null, non-empty prefixList. The ds prefix is not declared here, so the output depends
/// on an enclosing element such as the one BuildSignatureDocument writes, which declares xmlns:ds.
/// </summary>
public  static string BuildSignatureReference( string uri,  string transform,  string prefixList,  string digestMethod,  string digestValue)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder.Append(FillTemplate1("<ds:Reference URI=\"{0}\">", uri))  ;
builder.Append(FillTemplate1("<ds:Transforms><ds:Transform Algorithm=\"{0}\">", transform))  ;
if  (prefixList != null && prefixList.Length > 0 )
{
builder.Append(FillTemplate2("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"))  ;
}
builder.Append( "</ds:Transform></ds:Transforms>")  ;
builder.Append(FillTemplate1("<ds:DigestMethod Algorithm=\"{0}\"/>", digestMethod))  ;
builder.Append(FillTemplate1("<ds:DigestValue>{0}</ds:DigestValue>", digestValue))  ;
builder.Append( "</ds:Reference>")  ;
 return builder.ToText() ;
}
/// <summary>
/// Wraps SignedInfo, SignatureValue and keyInfo in a ds:Signature that declares the ds namespace.
/// Each entry of references must be a string and is appended as given, in list order. keyInfo is
/// also appended as given.
/// </summary>
public  static string BuildSignatureDocument( string id,  string canonicalization,  string prefixList,  string signatureMethod,  ObjectList  references,  string signatureValue,  string keyInfo)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder.Append(FillTemplate2("<ds:Signature xmlns:ds=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2000/09/xmldsig#"))  ;
builder.Append(FillTemplate1("<ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"{0}\">", canonicalization))  ;
if  (prefixList != null && prefixList.Length > 0 )
{
builder.Append(FillTemplate2("<ec:InclusiveNamespaces xmlns:ec=\"{1}\" PrefixList=\"{0}\"/>", prefixList, "http://www.w3.org/2001/10/xml-exc-c14n#"))  ;
}
builder.Append( "</ds:CanonicalizationMethod>")  ;
builder.Append(FillTemplate1("<ds:SignatureMethod Algorithm=\"{0}\"/>", signatureMethod))  ;
for  ( int i = 0 ; i < references.Size() ; i++)
{
builder.Append( ((( string )(references.Get( i ) ) )) ) ;
}
builder.Append( "</ds:SignedInfo>")  ;
builder.Append(FillTemplate1("<ds:SignatureValue>{0}</ds:SignatureValue>", signatureValue))  ;
builder.Append(keyInfo)  ;
builder.Append( "</ds:Signature>")  ;
 return builder.ToText() ;
}
 /// <summary>
 /// Argument order differs from placeholder numbers: {0} is keyInfoId, {1} tokenId, {2} the
 /// identifier text, {3} the security prefix and {4} the utility prefix.
 /// </summary>
 private  static string BuildSubjectKeyIdentifierKeyInfo( string  keyInfoId,  string  tokenId,  string  securityPrefix,  string  utilityPrefix,  string  keyIdentifier)
{
 return FillTemplate5("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\"><{3}:KeyIdentifier EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier\">{2}</{3}:KeyIdentifier></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, tokenId, keyIdentifier, securityPrefix, utilityPrefix) ;
}
/// <summary>
/// Writes a Content-type EncryptedData with the cipher value inline. Its KeyInfo points at
/// referenceUri through a SecurityTokenReference that uses prefix.
/// </summary>
public  static string BuildEncryptedDataElement( string id,  string algorithm,  string referenceUri,  string cipherValue,  string prefix)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder.Append(FillTemplate3("<xenc:EncryptedData xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\" Id=\"{0}\" Type=\"{2}\"><xenc:EncryptionMethod Algorithm=\"{1}\"/>", id, algorithm, "http://www.w3.org/2001/04/xmlenc#Content"))  ;
builder.Append(FillTemplate4("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:wsse=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>",referenceUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#")) ;
builder.Append(FillTemplate1("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData>",cipherValue)) ;
 return builder.ToText() ;
}
/// <summary>
/// Attachment form: CipherData holds a CipherReference to cipherReferenceUri with one transform
/// instead of an inline value. mimeType goes into the MimeType attribute.
/// </summary>
public  static string BuildMimeEncryptedData( string id,  string algorithm,  string referenceUri,  string mimeType,  string cipherReferenceUri,  string transform,  string prefix)
{
 TextBuilder builder = (new  TextBuilder())  ;
builder.Append(FillTemplate4("<xenc:EncryptedData xmlns:xenc=\"{2}\" Id=\"{0}\" MimeType=\"{1}\" Type=\"{3}\">", id, mimeType, "http://www.w3.org/2001/04/xmlenc#", "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Content-Only"))  ;
builder.Append(FillTemplate1("<xenc:EncryptionMethod Algorithm=\"{0}\"/>",algorithm))  ;
builder.Append(FillTemplate4("<ds:KeyInfo xmlns:ds=\"{3}\"><{1}:SecurityTokenReference xmlns:{1}=\"{2}\"><{1}:Reference URI=\"{0}\"/></{1}:SecurityTokenReference></ds:KeyInfo>", referenceUri, prefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "http://www.w3.org/2000/09/xmldsig#")) ;
builder.Append(FillTemplate3("  <xenc:CipherData><xenc:CipherReference URI=\"{0}\"><xenc:Transforms><ds:Transform xmlns:ds=\"{2}\" Algorithm=\"{1}\"/></xenc:Transforms></xenc:CipherReference></xenc:CipherData></xenc:EncryptedData>", cipherReferenceUri, transform, "http://www.w3.org/2000/09/xmldsig#")) ;
 return builder.ToText() ;
}
 /// <summary>
 /// KeyInfo Id is filled separately because the second template uses {0} for the security prefix.
 /// The issuer name and serial number are inserted as given.
 /// </summary>
 private  static string BuildIssuerSerialKeyInfo( string  keyInfoId,  string  tokenId,  string  securityPrefix,  string  utilityPrefix,  string  issuerName,  string  serialNumber)
{
 return FillTemplate1("<ds:KeyInfo Id=\"{0}\">", keyInfoId) + FillTemplate5("<{0}:SecurityTokenReference {4}:Id=\"{1}\"><ds:X509Data><ds:X509IssuerSerial><ds:X509IssuerName>{2}</ds:X509IssuerName><ds:X509SerialNumber>{3}</ds:X509SerialNumber></ds:X509IssuerSerial></ds:X509Data></{0}:SecurityTokenReference></ds:KeyInfo>", securityPrefix, tokenId, issuerName, serialNumber, utilityPrefix) ;
}
 /// <summary>
 /// valueType is concatenated into the template before filling, so any {n} marker inside it would
 /// be replaced as well.
 /// </summary>
 private  static string BuildReferenceKeyInfo( string  keyInfoId,  string  tokenId,  string  securityPrefix,  string  utilityPrefix,  string  referenceUri,  string  valueType)
{
 return FillTemplate5("<ds:KeyInfo Id=\"{0}\"><{3}:SecurityTokenReference {4}:Id=\"{1}\"><{3}:Reference URI=\"{2}\" ValueType=\"" + valueType + "\" /></{3}:SecurityTokenReference></ds:KeyInfo>", keyInfoId, tokenId, referenceUri, securityPrefix, utilityPrefix) ;
}
/// <summary>
/// keyFormat selects the reference style. 0 writes issuer and serial, and 1 and 3 write a Reference
/// to referenceUri with the X509v3 or PKIPath value type. 2 writes the subject key identifier, and
/// any other value throws.
/// </summary>
public  static string BuildKeyInfo( int keyFormat,  string keyInfoId,  string tokenId,  string securityPrefix,  string utilityPrefix,  CertificateHandle  certificate,  string referenceUri,  bool alternateIssuer)
{
if  (keyFormat == 0 )
{
 // The certificate serial from GetSerialNumber is converted from hex to a decimal string before it is written
 // into X509SerialNumber.
 return  BuildIssuerSerialKeyInfo( keyInfoId, tokenId, securityPrefix, utilityPrefix, alternateIssuer ? certificate.GetIssuer() : certificate.GetIssuer(), TradingPartnerCertificate.HexToDecimalString(certificate.GetSerialNumber()) );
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
 // A certificate without a subject key identifier is rejected with an exception instead of writing
 // an empty identifier.
 byte[] subjectKeyId = certificate.GetSubjectKeyId()  ;
if  ( subjectKeyId == null || subjectKeyId.Length == 0 )
{
 throw new  EngineException("The certificate doesn't contain SUBJECT_KEY_IDENTIFIER extension.")  ;
}
 // The identifier bytes are turned into text with ToHexString.
 string keyIdentifier = StringUtil.ToHexString(subjectKeyId)  ;
 return BuildSubjectKeyIdentifierKeyInfo(keyInfoId, tokenId, securityPrefix,utilityPrefix,keyIdentifier);
}
else {
 throw new  EngineException("Not support key format:" + keyFormat) ;
} } } }
}
/// <summary>
/// token is concatenated before filling, so it is placed as given between the tags. The utility
/// prefix is declared inline, while the security prefix relies on an enclosing declaration.
/// </summary>
public  static string BuildBinarySecurityToken( string id,  string securityPrefix,  string utilityPrefix,  string encodingType,  string valueType,  string token)
{
 return FillTemplate5("<{0}:BinarySecurityToken xmlns:{1}=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" EncodingType=\"{2}\" ValueType=\"{3}\" {1}:Id=\"{4}\">" + token + "</{0}:BinarySecurityToken>", securityPrefix, utilityPrefix, encodingType, valueType, id) ;
}
/// <summary>
/// With expiresIn 300, Expires is 300 seconds after its own clock read. A negative value puts
/// Expires before Created.
/// </summary>
public  static string BuildTimestamp( int expiresIn,  string prefix,  string id)
{
 // Created and Expires are formatted from separate calls to the clock, each shifted by its own
 // offset through AddSeconds.
 return FillTemplate4("<{0}:Timestamp {0}:Id=\"{1}\"><{0}:Created>{2}</{0}:Created><{0}:Expires>{3}</{0}:Expires></{0}:Timestamp>", prefix, id, GetCurrentUtcTimestamp(), FormatUtcTimestamp(expiresIn)) ;
}
public  static string BuildEncryptedKey( string id,  string algorithm,  string digestMethod,  string mgfHash,  string cipherValue,  ObjectList  references,  string oaepParams,  string keyInfo)
{
// Only the rsa-oaep-mgf1p URI can be replaced by the xmlenc11 rsa-oaep URI. That happens for a
// SHA-384 or SHA-512 digest, or when mgfHash is anything other than SHA1, case ignored, including
// empty. For example, a SHA-256 digest with mgfHash "SHA1" keeps mgf1p, while mgfHash "SHA256"
// switches to rsa-oaep.
if  ( (  StringUtil.EqualsIgnoreCase( algorithm, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p")) )
{
if  ( (  StringUtil.EqualsIgnoreCase( digestMethod, "http://www.w3.org/2001/04/xmldsig-more#sha384") || ( StringUtil.EqualsIgnoreCase( digestMethod, "http://www.w3.org/2001/04/xmlenc#sha512")) ))
{
algorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
}
if  ( !  StringUtil.EqualsIgnoreCase(mgfHash, "SHA1")  )
{
algorithm = "http://www.w3.org/2009/xmlenc11#rsa-oaep";
} }
 string mgfElement = ""  ;
 TextBuffer mgfBuffer = (new  TextBuffer())  ;
 // GetMgfUri writes into mgfBuffer, and a length of zero means no URI was found for mgfHash.
 SignatureAlgorithmBase.GetMgfUri( mgfHash, mgfBuffer)  ;
// An MGF element is written only if GetMgfUri produced a URI, that URI is not the mgf1sha1 one, and
// IsOaep accepts the final algorithm.
if  (mgfBuffer.GetLength() > 0 && ! StringUtil.EqualsIgnoreCase(mgfBuffer.GetValue(), "http://www.w3.org/2009/xmlenc11#mgf1sha1") && SignatureAlgorithmBase.IsOaep(algorithm) )
{
mgfElement = "<xenc11:MGF xmlns:xenc11=\"http://www.w3.org/2009/xmlenc11#\" Algorithm=\"" + mgfBuffer.GetValue() + "\"/>";
}
 string oaepElement = ""  ;
// OAEP params are decoded by Base64Encoder.DecodeText and the raw bytes re-encoded with SetBytes before being placed in the
// element. An empty value omits the element.
if  ( !  StringUtil.IsNullOrEmpty(oaepParams) )
{
 TextBuffer decoded = (new  TextBuffer())  ;
 TextBuffer encoded = (new  TextBuffer())  ;
 Base64Encoder.DecodeText( oaepParams, decoded)  ;
encoded.SetBytes( decoded.GetBytes(), decoded.GetLength())  ;
oaepElement = FillTemplate1("<xenc:OAEPparams>{0}</xenc:OAEPparams>", encoded.GetValue());
}
 TextBuilder builder = (new  TextBuilder())  ;
builder.Append(FillTemplate2("<xenc:EncryptedKey xmlns:xenc=\"{1}\" Id=\"{0}\">", id, "http://www.w3.org/2001/04/xmlenc#"))  ;
// mgfElement and oaepElement are concatenated into the template before filling and land inside
// EncryptionMethod after DigestMethod. Either one may be empty.
builder.Append(FillTemplate3("<xenc:EncryptionMethod Algorithm=\"{0}\"><ds:DigestMethod xmlns:ds=\"{2}\" Algorithm=\"{1}\"/>" + mgfElement + oaepElement + "</xenc:EncryptionMethod>", algorithm, digestMethod, "http://www.w3.org/2000/09/xmldsig#"))  ;
builder.Append( keyInfo)  ;
builder.Append(FillTemplate1("<xenc:CipherData><xenc:CipherValue>{0}</xenc:CipherValue></xenc:CipherData>", cipherValue))  ;
// The ReferenceList is left out entirely when references is empty, rather than written as an empty
// list.
if  (references.Size() > 0 )
{
builder.Append( "<xenc:ReferenceList>")  ;
for  ( int i = 0 ; i < references.Size() ; i++)
{
builder.Append(FillTemplate1("<xenc:DataReference URI=\"{0}\"/>", ((( string )(references.Get( i ) ) ))))  ;
}
builder.Append( "</xenc:ReferenceList>")  ;
}
builder.Append("</xenc:EncryptedKey>")  ;
 return builder.ToText() ;
}
/// <summary>
/// The leading underscore makes the value start with a character that XML names allow first,
/// whatever the generated id begins with.
/// </summary>
public  static string GenerateIdentifier()
{
 string identifier = StringUtil.NewUniqueId()  ;
 return "_" + identifier ;
}
public  static string GetCurrentUtcTimestamp()
{
 return  FormatUtcTimestamp( 0 ) ;
}
/// <summary>
/// Output always uses the fixed pattern with milliseconds and a literal 'Z'. offset is handed to
/// AddSeconds unchanged.
/// </summary>
public  static string FormatUtcTimestamp( int offset)
{
 return  DateStamper.UtcNow().AddSeconds( offset ).Format( "yyyy-MM-ddTHH:mm:ss.fffZ" ) ;
}
/// <summary>
/// Every occurrence of {0} is replaced, not only the first. Since String.Replace is used, a null
/// value removes the marker.
/// </summary>
public  static string FillTemplate1( string template,  string value0)
{
 return template.Replace("{0}", value0) ;
}
/// <summary>
/// Replacements run in order, so a value0 that contains {1} has that text replaced by value1 too.
/// The same holds for each later marker in the wider variants.
/// </summary>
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
/// <summary>
/// Appends everything left in input to output. An IOException is wrapped in EngineException
/// carrying the original message, and other exceptions pass through unchanged.
/// </summary>
public  static void CopyStreamTo( StreamHelper input,  ByteBuffer  output)
{
 int count = 0;
 // A new buffer is allocated per call and sized from BufferSize at call time.
 byte[] buffer = new byte[ BufferSize ]  ;
try 
{
// Reads until Read returns zero or less. Each chunk is at most BufferSize bytes, and only count
// bytes are copied, so a short final read is handled.
while  ((count = input.Read(buffer)) > 0 )
{
output.Append( buffer, 0, count)  ;
}
} catch ( System.IO.IOException exception) {
 throw new  EngineException(1224, "An I/O exception has occurred: " +  EngineException.GetMessage( exception)) ;
}
}
/// <summary>
/// Header text is decoded, split into headers, and each value decoded again by DecodeValue before parsing.
/// This method always returns true; failures surface only as exceptions.
/// </summary>
public  static bool ApplyReferenceEncryption( MimeAttachment attachment,  byte[] data,  StringUtilities  decoder)
{
 string headerText = decoder.DecodeHeaderBytes(data)  ;
 ObjectList headers = (new  ObjectList())  ;
 // ParseHeaders fills the headers list passed to it.
 HeaderEncoder2.ParseHeaders( headers, headerText)  ;
for  ( int i = 0 ; i < headers.Size() ; i++)
{
  KeyValueText header = ((( KeyValueText )(headers.Get( i ) ) )) ;
header.SetValue( decoder.DecodeValue( header.GetValue())) ;
}
 ContentTypeParser parser = (new  ContentTypeParser())  ;
parser.LoadHeaders( headers, true, false)  ;
// The attachment is updated in place from the parser, and nothing is returned about what changed.
attachment.LoadFrom( parser)  ;
 return true ;
}
public XmlSecurityUtil()
{
}
}
}
