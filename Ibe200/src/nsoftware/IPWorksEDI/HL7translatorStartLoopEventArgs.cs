/*
 * Event data exposing a loop name read-only; the name field is internal and set within the
 * assembly.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorStartLoopEventArgs : EventArgs
  {

    internal string Charset;

    internal string _Name;

    public string Name {
      get {
        return _Name;
      }
    }

    public Hl7translatorStartLoopEventArgs()
    {
    }

  }

}
