using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Carries one handshake progress message for information only.
/// </summary>
public class MllpclientSSLStatusEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  A message from the SecureTransport component that describes the SSL/TLS negotiation progress.
/// </summary>
///  
///  <remarks> 
///  This event gives the current status of the SSL/TLS handshake. Returned messages are available for information purposes only.
///  
///  </remarks>
internal string _Message;
/// <summary>
/// Read-only text; handlers cannot steer the negotiation through this event.
/// </summary>
public string Message { get {
  return _Message;
}
}
  public MllpclientSSLStatusEventArgs() {}
}
}
