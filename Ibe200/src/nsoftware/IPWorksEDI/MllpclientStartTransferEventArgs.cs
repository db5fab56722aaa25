/*
 * Event arguments exposing no public data, holding just an internal Charset field.
 */
using System;

namespace nsoftware.IPWorksEDI {
public class MllpclientStartTransferEventArgs : System.EventArgs
{
  internal string Charset;
  public MllpclientStartTransferEventArgs() {}
}
}
