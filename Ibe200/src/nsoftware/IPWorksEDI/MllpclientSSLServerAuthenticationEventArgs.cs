using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Server certificate details plus a writable Accept flag that decides whether the handshake goes
/// on.
/// </summary>
public class MllpclientSSLServerAuthenticationEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  The certificate sent by the server for authentication.
/// </summary>
///  
///  <remarks> 
///  This event is fired when the server sends the details of its certificate for client authentication. Depending on the underlying TLS implementation, the server may or may not 
/// require client authentication. The server's certificate is supplied in the CertEncoded argument as a string in base64 format.
///  
///  Simply accept the certificate by setting Accept to true to continue the handshake process.
///  </remarks>
internal byte[] _CertEncodedB;
/// <summary>
/// Raw certificate bytes; the array itself is returned, so changes made through it reach this
/// event's copy.
/// </summary>
public byte[] CertEncodedB { get {
  return _CertEncodedB;
}
}
 /// <summary>
///  The certificate sent by the server for authentication.
/// </summary>
///  
///  <remarks> 
///  This event is fired when the server sends the details of its certificate for client authentication. Depending on the underlying TLS implementation, the server may or may not 
/// require client authentication. The server's certificate is supplied in the CertEncoded argument as a string in base64 format.
///  
///  Simply accept the certificate by setting Accept to true to continue the handshake process.
///  </remarks>
public string CertEncoded { get {
  // Decoded on every read using Charset, so each call builds a new string; a null Charset or array
  // goes straight to the converter.
  return Core.TextConverter.BytesToString((CertEncodedB), Charset);
}
}
 /// <summary>
///  The certificate subject, in the form of a null-terminated string.
/// </summary>
///  
///  <remarks> 
///  If CertEncoded is empty, or if the component was unable to parse the certificate, CertSubject will be empty as well.
///  </remarks>
internal string _CertSubject;
/// <summary>
/// Subject and issuer are plain strings set by internal code and may be empty when the certificate
/// could not be parsed.
/// </summary>
public string CertSubject { get {
  return _CertSubject;
}
}
 /// <summary>
///  The certificate issuer, in the form of a null-terminated string.
/// </summary>
///  
///  <remarks> 
///  If CertEncoded is empty, or if the class was unable to parse the certificate, CertIssuer will be empty as well.
///  </remarks>
internal string _CertIssuer;
public string CertIssuer { get {
  return _CertIssuer;
}
}
 /// <summary>
///  The status of the certificate evaluation by the component and the user application authorizing it.
/// </summary>
///  
///  <remarks> 
///  The status will be OK if the component has accepted the certificate and the user has verified it by calling AcceptCert. Otherwise it will report an appropriate certificate chain evaluation error such as EXPIRED, REVOKED, UNKNOWN, UNTRUSTED, or SELFSIGNED. AcceptCert can be used 
///  to override a non-OK status, if the implementations for the underlying security library provider allow it.
///  </remarks>
internal string _Status;
/// <summary>
/// Status text is read-only; changing the outcome is done only through Accept.
/// </summary>
public string Status { get {
  return _Status;
}
}
 /// <summary>
///  This field will contain a preliminary decision as to the validity of the server certificate, based on the internal machinery of the SecureTransport component.
/// </summary>
///  
///  <remarks> 
///  If the server certificate passes all of the built-in verification checks, Accept will be set to true. If it fails some of those checks (for instance if Accept returns a status such as EXPIRED, UNTRUSTED or SELFSIGNED.), the flag will be set to false. 
/// 
///  The application may examine Status, as well as other fields in this event object, and set the flag to false to abort the connection, if so desired.
///  </remarks>
internal bool _Accept;
/// <summary>
/// Starts with the preliminary verdict; whatever a handler leaves here is the final answer, so
/// setting true overrides failed checks.
/// </summary>
public bool Accept { get {
  return _Accept;
}
// No validation: any assignment replaces the preliminary decision outright.
set {
  _Accept = value;
}
}
  public MllpclientSSLServerAuthenticationEventArgs() {}
}
}
