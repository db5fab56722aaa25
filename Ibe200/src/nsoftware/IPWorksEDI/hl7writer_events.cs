/*
 * Event-argument types for an HL7 writer, covering errors, output chunks, warnings and async
 * completion. Each public property is read-only over an internal field, so only code in this
 * assembly fills the values before raising the event.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class Hl7writerErrorEventArgs : EventArgs {
    
    internal string Charset = null;
    
    internal int _ErrorCode;
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }

    public Hl7writerErrorEventArgs() : base() {
    }
  }

  public class Hl7writerOutputEventArgs : EventArgs {
    
    internal string Charset = null;
    
    /// <summary>
    /// The getter returns this same array reference, so a handler that changes its contents changes
    /// what every later reader of this event sees.
    /// </summary>
    internal byte[] _OutputDataB;
    public byte[] OutputDataB {
      get {
        return _OutputDataB;
      }
    }
    /// <summary>
    /// Decodes the raw bytes with the current Charset on every read rather than caching, so Charset
    /// must be set before handlers read this property.
    /// </summary>
    public string OutputData {
      get {
        return Core.TextConverter.BytesToString(OutputDataB, Charset);
      }
    }

    public Hl7writerOutputEventArgs() : base() {
    }
  }

  public class Hl7writerWarningEventArgs : EventArgs {
    
    internal string Charset = null;
    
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

    public Hl7writerWarningEventArgs() : base() {
    }
  }

  /// <summary>
  /// Holds the same code-and-description pair as the error arguments, but has no Charset field.
  /// </summary>
  public class Hl7writerAsyncCompletedEventArgs : EventArgs {
    
    internal int _ErrorCode;
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }

    public Hl7writerAsyncCompletedEventArgs() : base() {
    }
  }
}
