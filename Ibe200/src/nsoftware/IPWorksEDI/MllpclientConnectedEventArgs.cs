using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Status code and description for a completed connection request, both fixed before handlers run.
/// </summary>
public class MllpclientConnectedEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  The <A href="%doc_site_adv%#mllpclient__StatusCode" target="_blank">StatusCode</A> is set as soon as the connection request is processed.
/// </summary>
///  
///  <remarks> 
///  The status code and description is set as soon as the connection request is processed.
///  </remarks>
internal int _StatusCode;
/// <summary>
/// Read-only; handlers cannot change the reported code.
/// </summary>
public int StatusCode { get {
  return _StatusCode;
}
}
 /// <summary>
///  The <A href="%doc_site_adv%#mllpclient__Description" target="_blank">Description</A> is set as soon as the connection request is processed.
/// </summary>
///  
///  <remarks> 
///  The status code and description is set as soon as the connection request is processed.
///  
///  </remarks>
internal string _Description;
/// <summary>
/// Holds text paired with StatusCode, so the two should be read together rather than trusted alone.
/// </summary>
public string Description { get {
  return _Description;
}
}
  public MllpclientConnectedEventArgs() {}
}
}
