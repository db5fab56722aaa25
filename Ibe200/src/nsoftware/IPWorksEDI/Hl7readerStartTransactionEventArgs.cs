/*
 * Holds the tag, control number, code and full segment text at a transaction's start; each
 * property returns an internal field assigned within the assembly.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerStartTransactionEventArgs : EventArgs {
  internal string Charset;
  internal string _Tag;
  public string Tag {
    get {
      return _Tag;
    }
  }
internal string _ControlNumber;
  public string ControlNumber {
    get {
      return _ControlNumber;
    }
  }
internal string _Code;
  public string Code {
    get {
      return _Code;
    }
  }
internal string _FullSegment;
  public string FullSegment {
    get {
      return _FullSegment;
    }
  }
}

}
