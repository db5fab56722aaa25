/*
 * Passes a transaction code and standard version to handlers; the values come from internal fields
 * set within the assembly and cannot be changed by handlers.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorResolveSchemaEventArgs : EventArgs
  {

    internal string Charset;

    internal string _TransactionCode;

    public string TransactionCode {
      get {
        return _TransactionCode;
      }
    }

    internal string _StandardVersion;

    public string StandardVersion {
      get {
        return _StandardVersion;
      }
    }

    public Hl7translatorResolveSchemaEventArgs()
    {
    }

  }

}
