/*
 * Holds an error code and description for a finished async operation, read-only to handlers; only
 * code inside the assembly can assign them.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerAsyncCompletedEventArgs : EventArgs {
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
