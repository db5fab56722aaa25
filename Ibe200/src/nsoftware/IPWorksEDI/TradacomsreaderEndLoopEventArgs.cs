/*
 * Event data adding no public values; its internal Charset string starts null.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderEndLoopEventArgs : EventArgs
  {
    internal string Charset;


    // Constructors
    public TradacomsreaderEndLoopEventArgs() {}
  }
}
