using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Error code and text for an asynchronous call, with no Charset field, unlike the other events.
/// </summary>
public class MllpclientAsyncCompletedEventArgs : System.EventArgs
{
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
/// Read-only text paired with ErrorCode for the same completion.
/// </summary>
public string Description { get {
  return _Description;
}
}
  public MllpclientAsyncCompletedEventArgs() {}
}
}
