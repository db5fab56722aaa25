using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// One log line with a numeric level, its text and a type string.
/// </summary>
public class MllpclientLogEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  The level of log message.
/// </summary>
internal int _LogLevel;
/// <summary>
/// Level is a plain int with no range check here, so handlers should tolerate any value.
/// </summary>
public int LogLevel { get {
  return _LogLevel;
}
}
 /// <summary>
///  The log message.
/// </summary>
///  
///  <remarks>
///  The two most common message types are "send" and "receive". Though events typically indicate one and only one message type, you should expect to receive any type.
///  
/// Message Type | Direction | Mode | Message 
///  [send] | Outbound | Raw | Contains each of the unprocessed data packets sent.
///  [receive] | Inbound | Raw | Contains each of the unprocessed data packets received.
///  
///  </remarks>
internal string _Message;
/// <summary>
/// Message text is stored as given; for raw send or receive types it may hold packet data.
/// </summary>
public string Message { get {
  return _Message;
}
}
 /// <summary>
///  The type of log message.
/// </summary>
///  
///  <remarks>
///  The two most common type are "send" and "receive" Though events typically indicate one and only one type, you should expect to receive any type.
///  
/// Type | Direction | Mode | Message 
///  [send] | Outbound | Raw | Contains each of the unprocessed data packets sent.
///  [receive] | Inbound | Raw | Contains each of the unprocessed data packets received.
///  
///  </remarks>
internal string _LogType;
/// <summary>
/// Type is an open string; handlers should not assume only "send" and "receive" occur.
/// </summary>
public string LogType { get {
  return _LogType;
}
}
  public MllpclientLogEventArgs() {}
}
}
