/*
 * Holds the tag, control number, count and full segment text at a transaction's end; the
 * properties are read-only and the internal fields are set within the assembly.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerEndTransactionEventArgs : EventArgs {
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
internal int _Count;
  public int Count {
    get {
      return _Count;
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
