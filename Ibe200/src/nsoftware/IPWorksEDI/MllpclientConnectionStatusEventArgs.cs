using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Reports a connection change as an event name, a numeric code and matching text.
/// </summary>
public class MllpclientConnectionStatusEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  The type of connection event.
/// </summary>
internal string _ConnectionEvent;
/// <summary>
/// The event kind is free text, not an enum, so handlers must compare strings.
/// </summary>
public string ConnectionEvent { get {
  return _ConnectionEvent;
}
}
 /// <summary>
///  A numeric code indicating the status of the connection.
/// </summary>
internal int _StatusCode;
/// <summary>
/// Read-only code that goes with Description for the same event.
/// </summary>
public int StatusCode { get {
  return _StatusCode;
}
}
 /// <summary>
///  Text describing the status of the connection.
/// </summary>
///  
///  <remarks>
///  The <A href="%doc_site_adv%#mllpclient__Description" target="_blank">Description</A> is a text description of the current connection event. For example: "connected", "disconnected", etc.
///  
///  </remarks>
internal string _Description;
public string Description { get {
  return _Description;
}
}
  public MllpclientConnectionStatusEventArgs() {}
}
}
