/*
 * End-of-interchange event data with the same three read-only strings as the start-interchange
 * args; internal fields are set inside the assembly and read null if skipped.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderEndInterchangeEventArgs : EventArgs
  {
    internal string Charset;

    internal string _Tag;

    internal string _ControlNumber;

    internal string _FullSegment;

    // Properties
    public string Tag { get { return _Tag; } }
    public string ControlNumber { get { return _ControlNumber; } }
    public string FullSegment { get { return _FullSegment; } }

    // Constructors
    public TradacomsreaderEndInterchangeEventArgs() {}
  }
}
