/*
 * Start-of-functional-group event data: Tag, ControlNumber and FullSegment are getter-only over
 * internal strings, matching the end-functional-group args except for Count.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderStartFunctionalGroupEventArgs : EventArgs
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
    public TradacomsreaderStartFunctionalGroupEventArgs() {}
  }
}
