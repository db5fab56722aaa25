/*
 * Event data for a transaction's start, carrying tag, control number, code and full segment
 * through internal fields that handlers read via get-only properties.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorStartTransactionEventArgs : EventArgs
  {

    /// <summary>
    /// Not exposed by any property.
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

    public Hl7translatorStartTransactionEventArgs()
    {
    }

  }

}
