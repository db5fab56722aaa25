/*
 * Gives warning handlers a code, a message and the location of the problem as segment number,
 * segment tag and element position, along with technical, segment and element error codes. Every
 * field is internal, so only assembly code sets them, and handlers read them through get-only
 * properties.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorWarningEventArgs : EventArgs
  {

    internal string Charset;

    internal int _WarnCode;

    public int WarnCode {
      get {
        return _WarnCode;
      }
    }

    internal string _Message;

    public string Message {
      get {
        return _Message;
      }
    }

    /// <summary>
    /// Integer fields read as zero until assigned.
    /// </summary>
    internal int _SegmentNumber;

    public int SegmentNumber {
      get {
        return _SegmentNumber;
      }
    }

    internal string _SegmentTag;

    public string SegmentTag {
      get {
        return _SegmentTag;
      }
    }

    internal string _TechnicalErrorCode;

    public string TechnicalErrorCode {
      get {
        return _TechnicalErrorCode;
      }
    }

    internal string _SegmentErrorCode;

    public string SegmentErrorCode {
      get {
        return _SegmentErrorCode;
      }
    }

    internal string _ElementErrorCode;

    public string ElementErrorCode {
      get {
        return _ElementErrorCode;
      }
    }

    internal int _ElementPosition;

    public int ElementPosition {
      get {
        return _ElementPosition;
      }
    }

    public Hl7translatorWarningEventArgs()
    {
    }

  }

}
