/*
 * Exposes only a loop name to handlers, while the internal Charset stays hidden from them.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerStartLoopEventArgs : EventArgs {
  internal string Charset;
  internal string _Name;
  public string Name {
    get {
      return _Name;
    }
  }
}

}
