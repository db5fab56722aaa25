/*
 * Holds the tag, control number and full segment text at a functional group's start, read-only
 * outside the assembly.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerStartFunctionalGroupEventArgs : EventArgs {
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
internal string _FullSegment;
  public string FullSegment {
    get {
      return _FullSegment;
    }
  }
}

}
