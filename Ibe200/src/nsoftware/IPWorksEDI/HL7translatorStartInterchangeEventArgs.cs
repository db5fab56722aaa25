/*
 * Event data for an interchange's start: assembly code assigns the internal tag, control number
 * and full segment fields, which handlers read through get-only properties.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorStartInterchangeEventArgs : EventArgs
  {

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

    public Hl7translatorStartInterchangeEventArgs()
    {
    }

  }

}
