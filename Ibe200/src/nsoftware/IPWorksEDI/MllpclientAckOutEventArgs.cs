using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Unlike AckIn, Accept here has a setter, so a handler's choice is what the raising code reads
/// back.
/// </summary>
public class MllpclientAckOutEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  True if the received acknowledgement is an accept.
/// </summary>
///  
///  <remarks> 
///  This event is fired if <see cref="Parsed">Parsed</see> is true. Use this event to check if the incoming message is an accept or reject.
///  </remarks>
internal bool _Accept;
public bool Accept { get {
  return _Accept;
}
// The value a handler assigns is kept as is; the last assignment wins.
set {
  _Accept = value;
}
}
  public MllpclientAckOutEventArgs() {}
}
}
