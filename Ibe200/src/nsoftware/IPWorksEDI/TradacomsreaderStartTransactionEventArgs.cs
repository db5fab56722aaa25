/*
 * Start-of-transaction event data; unlike the interchange and functional-group start events, it
 * also carries a Code string.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderStartTransactionEventArgs : EventArgs
  {
    /// <summary>
    /// Has no public property, so handlers outside the assembly cannot read it.
    /// </summary>
    internal string Charset;

    internal string _Tag;

    internal string _ControlNumber;

    internal string _Code;

    internal string _FullSegment;

    // Properties
    public string Tag { get { return _Tag; } }
    public string ControlNumber { get { return _ControlNumber; } }
    public string Code { get { return _Code; } }
    public string FullSegment { get { return _FullSegment; } }

    // Constructors
    public TradacomsreaderStartTransactionEventArgs() {}
  }
}
