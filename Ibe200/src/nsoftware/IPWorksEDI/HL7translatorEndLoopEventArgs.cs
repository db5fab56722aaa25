/*
 * Event data with no public members; only the internal Charset field is declared.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorEndLoopEventArgs : EventArgs
  {

    internal string Charset;

    public Hl7translatorEndLoopEventArgs()
    {
    }

  }

}
