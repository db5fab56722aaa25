/*
 * Carries the details of a warning: a warn code, a message, a segment number and tag, technical,
 * segment and element error codes, and an element position. Every property is a read-only view of
 * an internal field set within the assembly.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerWarningEventArgs : EventArgs {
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
/// An unassigned int field reads as 0, so SegmentNumber and ElementPosition return 0 when nothing
/// has set them.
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
}

}
