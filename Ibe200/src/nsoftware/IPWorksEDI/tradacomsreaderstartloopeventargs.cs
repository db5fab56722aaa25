/*
 * Start-of-loop event data carrying only a read-only Name string, plus an internal Charset with no
 * public accessor.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderStartLoopEventArgs : EventArgs
  {
    internal string Charset;

    internal string _Name;

    // Properties
    public string Name { get { return _Name; } }

    // Constructors
    public TradacomsreaderStartLoopEventArgs() {}
  }
}
