/*
 * Event data whose internal fields are set inside the assembly and read by handlers through
 * get-only public properties.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorEndFunctionalGroupEventArgs : EventArgs
  {

    /// <summary>
    /// Has no public property, so handlers cannot read it.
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

    public Hl7translatorEndFunctionalGroupEventArgs()
    {
    }

  }

}
