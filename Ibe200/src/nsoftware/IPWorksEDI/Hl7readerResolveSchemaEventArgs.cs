/*
 * Gives handlers the transaction code and standard version for schema resolution, both read-only
 * and filled through internal fields.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerResolveSchemaEventArgs : EventArgs {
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
}

}
