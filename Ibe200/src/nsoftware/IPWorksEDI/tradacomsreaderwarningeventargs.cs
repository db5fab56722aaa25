/*
 * Warning event data: a numeric code and message, the segment number and tag, three string error
 * codes and an element position, all read-only to handlers and assigned through internal fields.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderWarningEventArgs : EventArgs
  {
    internal string Charset;

    internal int _WarnCode;

    internal string _Message;

    /// <summary>
    /// Like ElementPosition and WarnCode, this int reads 0 when unset, which handlers cannot tell
    /// from a real 0.
    /// </summary>
    internal int _SegmentNumber;

    internal string _SegmentTag;

    internal string _TechnicalErrorCode;

    internal string _SegmentErrorCode;

    internal string _ElementErrorCode;

    internal int _ElementPosition;

    // Properties
    public int WarnCode { get { return _WarnCode; } }
    public string Message { get { return _Message; } }
    public int SegmentNumber { get { return _SegmentNumber; } }
    public string SegmentTag { get { return _SegmentTag; } }
    public string TechnicalErrorCode { get { return _TechnicalErrorCode; } }
    public string SegmentErrorCode { get { return _SegmentErrorCode; } }
    public string ElementErrorCode { get { return _ElementErrorCode; } }
    public int ElementPosition { get { return _ElementPosition; } }

    // Constructors
    public TradacomsreaderWarningEventArgs() {}
  }
}
