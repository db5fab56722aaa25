/*
 * Event data for a functional group's start; internal fields hold the tag, control number and full
 * segment, and public getters expose them read-only.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorStartFunctionalGroupEventArgs : EventArgs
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

    public Hl7translatorStartFunctionalGroupEventArgs()
    {
    }

  }

}
