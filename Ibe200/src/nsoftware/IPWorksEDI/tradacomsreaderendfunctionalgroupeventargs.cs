/*
 * End-of-functional-group event data with the same shape as the end-transaction args: tag, control
 * number, full segment and an int Count, all read-only to handlers.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderEndFunctionalGroupEventArgs : EventArgs
  {
    internal string Charset;

    internal string _Tag;

    internal string _ControlNumber;

    /// <summary>
    /// Reads 0 until assembly code assigns it.
    /// </summary>
    internal int _Count;

    internal string _FullSegment;

    // Properties
    public string Tag { get { return _Tag; } }
    public string ControlNumber { get { return _ControlNumber; } }
    public int Count { get { return _Count; } }
    public string FullSegment { get { return _FullSegment; } }

    // Constructors
    public TradacomsreaderEndFunctionalGroupEventArgs() {}
  }
}
