/*
 * Holds the tag, control number, count and full segment text at a functional group's end; handlers
 * only read them, and code inside the assembly writes the internal fields.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerEndFunctionalGroupEventArgs : EventArgs {
  /// <summary>
  /// Charset has no public getter, so handlers cannot see it.
  /// </summary>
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
