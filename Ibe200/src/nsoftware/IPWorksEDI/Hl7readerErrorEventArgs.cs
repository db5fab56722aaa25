/*
 * Reports an error code and description read-only; the internal Charset field has no public
 * accessor, so handlers never see it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerErrorEventArgs : EventArgs {
  internal string Charset;
  internal int _ErrorCode;
  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }
internal string _Description;
  public string Description {
    get {
      return _Description;
    }
  }
}

}
