using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Carries the accept flag for a received acknowledgement; the getter has no setter, so handlers
/// can only read it.
/// </summary>
public class MllpclientAckInEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  True if the acknowledgement message received is an accept.
/// </summary>
///  
///  <remarks> 
///  This event is fired if <see cref="Parsed">Parsed</see> is true. If the acknowledgement is an accept, this event is fired with Accepted set to true. Use this event to check the type of
/// acknowledgment message received.
///  </remarks>
internal bool _Accepted;
/// <summary>
/// Read-only view of _Accepted, which only code in this assembly can set.
/// </summary>
public bool Accepted { get {
  return _Accepted;
}
}
  public MllpclientAckInEventArgs() {}
}
}
