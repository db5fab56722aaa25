using System;

namespace nsoftware.IPWorksEDI {
/// <summary>
/// Progress of a transfer with a running byte total and the chunk just moved.
/// </summary>
public class MllpclientTransferEventArgs : System.EventArgs
{
  internal string Charset;
  /// <summary>
///  How many bytes have been transferred at the time of the event.
/// </summary>
///  
///  <remarks> 
///  BytesTransferred indicates how many bytes have been transferred so far since the beginning of the transfer.
///  </remarks>
internal long _BytesTransferred;
/// <summary>
/// A long, so totals beyond two gigabytes do not overflow.
/// </summary>
public long BytesTransferred { get {
  return _BytesTransferred;
}
}
 /// <summary>
///  The actual data being transferred.
/// </summary>
internal byte[] _DataB;
/// <summary>
/// Returns the stored array itself rather than a copy.
/// </summary>
public byte[] DataB { get {
  return _DataB;
}
}
 /// <summary>
///  The actual data being transferred.
/// </summary>
public string Data { get {
  // Decoded with Charset on each read, so repeated calls allocate again.
  return Core.TextConverter.BytesToString((DataB), Charset);
}
}
  public MllpclientTransferEventArgs() {}
}
}
