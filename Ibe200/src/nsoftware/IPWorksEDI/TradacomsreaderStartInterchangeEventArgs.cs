/*
 * Start-of-interchange event data: Tag, ControlNumber and FullSegment are getter-only views of
 * internal string fields, so assembly code sets them before raising and handlers only read.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderStartInterchangeEventArgs : EventArgs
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
    public TradacomsreaderStartInterchangeEventArgs() {}
  }
}
