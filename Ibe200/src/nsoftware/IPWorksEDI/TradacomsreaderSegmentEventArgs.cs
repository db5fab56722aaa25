/*
 * Segment event data exposing tag, name, loop name and full segment text as read-only strings
 * backed by internal fields set within the assembly; any field left unassigned reads as null.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderSegmentEventArgs : EventArgs
  {
    internal string Charset;

    internal string _Tag;

    internal string _Name;

    internal string _LoopName;

    internal string _FullSegment;

    // Properties
    public string Tag { get { return _Tag; } }
    public string Name { get { return _Name; } }
    public string LoopName { get { return _LoopName; } }
    public string FullSegment { get { return _FullSegment; } }

    // Constructors
    public TradacomsreaderSegmentEventArgs() {}
  }
}
