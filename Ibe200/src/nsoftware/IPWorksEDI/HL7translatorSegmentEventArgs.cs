/*
 * Describes one segment to handlers through get-only properties over internal fields, which
 * assembly code fills with the tag, name, loop name and full segment text.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorSegmentEventArgs : EventArgs
  {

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

    public Hl7translatorSegmentEventArgs()
    {
    }

  }

}
