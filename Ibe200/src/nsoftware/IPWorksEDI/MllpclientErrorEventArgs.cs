using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Error code and text; both are read-only to handlers.
/// </summary>
public class MllpclientErrorEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  The error code.
/// </summary>
internal int _ErrorCode;
public int ErrorCode { get {
  return _ErrorCode;
}
}
 /// <summary>
///  A text description of the error.
/// </summary>
///  
///  <remarks> 
///  A description of the error received.
///  </remarks>
internal string _Description;
/// <summary>
/// May be read alongside ErrorCode; neither can be changed by a handler.
/// </summary>
public string Description { get {
  return _Description;
}
}
  public MllpclientErrorEventArgs() {}
}
}
