using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Status code and description for connection teardown, set before handlers run.
/// </summary>
public class MllpclientDisconnectedEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  The <A href="%doc_site_adv%#mllpclient__StatusCode" target="_blank">StatusCode</A> is set as soon as the connection teardown is processed.
/// </summary>
///  
///  <remarks> 
///  The status code and description is set as soon as the connection teardown is processed.
///  
///  </remarks>
internal int _StatusCode;
/// <summary>
/// Read-only; a handler cannot alter the teardown status it is given.
/// </summary>
public int StatusCode { get {
  return _StatusCode;
}
}
 /// <summary>
///  The <A href="%doc_site_adv%#mllpclient__Description" target="_blank">Description</A> is set as soon as the connection teardown is processed.
/// </summary>
///  
///  <remarks> 
///  The status code and description is set as soon as the connection teardown is processed.
///  
///  </remarks>
internal string _Description;
/// <summary>
/// Text paired with StatusCode for the same teardown, so read both from one event.
/// </summary>
public string Description { get {
  return _Description;
}
}
  public MllpclientDisconnectedEventArgs() {}
}
}
