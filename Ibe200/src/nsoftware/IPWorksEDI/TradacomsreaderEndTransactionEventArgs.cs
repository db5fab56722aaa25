/*
 * Handlers read these end-transaction values through getters only; the backing fields are
 * internal, so only same-assembly code fills them.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderEndTransactionEventArgs : EventArgs
  {
    internal string Charset;

    internal string _Tag;

    internal string _ControlNumber;

    /// <summary>
    /// Defaults to 0, which cannot be told apart from a real zero count until it is set.
    /// </summary>
    internal int _Count;

    internal string _FullSegment;

    // Properties
    public string Tag { get { return _Tag; } }
    public string ControlNumber { get { return _ControlNumber; } }
    public int Count { get { return _Count; } }
    public string FullSegment { get { return _FullSegment; } }

    // Constructors
    public TradacomsreaderEndTransactionEventArgs() {}
  }
}
