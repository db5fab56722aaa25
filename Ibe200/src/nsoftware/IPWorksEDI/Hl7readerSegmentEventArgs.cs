/*
 * Describes one segment by its tag, name, loop name and full segment text; each property is a
 * read-only view of an internal field that the assembly assigns.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerSegmentEventArgs : EventArgs {
  internal string Charset;
  internal string _Tag;
  public string Tag {
    get {
      return _Tag;
    }
  }
internal string _Name;
  public string Name {
    get {
      return _Name;
    }
  }
internal string _LoopName;
  public string LoopName {
    get {
      return _LoopName;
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
