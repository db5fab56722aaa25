/*
 * Event arguments with no public data; only an internal Charset field.
 */
using System;

namespace nsoftware.IPWorksEDI {
public class MllpclientEndTransferEventArgs : System.EventArgs
{
  internal string Charset;
  public MllpclientEndTransferEventArgs() {}
}
}
