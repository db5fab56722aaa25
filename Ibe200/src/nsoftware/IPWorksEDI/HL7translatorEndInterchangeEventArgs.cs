/*
 * Event data for the end of an interchange; assembly code fills the internal fields, and handlers
 * read them back through get-only properties.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorEndInterchangeEventArgs : EventArgs
  {

    /// <summary>
    /// No public accessor exposes it.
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

    internal string _FullSegment;

    public string FullSegment {
      get {
        return _FullSegment;
      }
    }

    public Hl7translatorEndInterchangeEventArgs()
    {
    }

  }

}
