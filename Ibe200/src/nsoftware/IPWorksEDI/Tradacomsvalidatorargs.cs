/*
 * Defines the argument objects that a TRADACOMS validator passes to its event handlers, one class
 * per event plus one for asynchronous completion. Each class is a plain data holder: code in the
 * same assembly writes its internal fields after construction, and its public properties only
 * return those fields. A handler can therefore read what it is given but never change it. Start
 * and end args for interchanges, functional groups and transactions carry matching Tag,
 * ControlNumber and FullSegment values, and the end args for groups and transactions add a Count.
 * Until the fields are written, strings read null and integers read zero.
 */
using System;
using nsoftware.IPWorksEDI;

namespace nsoftware.IPWorksEDI {

#region TradacomsvalidatorEndFunctionalGroupEventArgs

/// <summary>
///    Fired when the component ends parsing a functional group.
/// </summary>
public class TradacomsvalidatorEndFunctionalGroupEventArgs : System.EventArgs {
  #region Protected
    /// <summary>
    /// Charset is internal like every other field, so only code in this assembly can read or set
    /// it, and no property of this class exposes it.
    /// </summary>
    internal string Charset;

    /// <summary>
    /// These fields back the getters below, and because they are internal they can only be written
    /// from inside this assembly.
    /// </summary>
    internal String _Tag;
    internal String _ControlNumber;
    /// <summary>
    /// _Count is an int, so a group whose count was never written reports 0 rather than a missing
    /// value.
    /// </summary>
    internal int _Count;
    internal String _FullSegment;

  #endregion Protected

  #region Public

  /// <summary>
  /// Returns the stored field directly with no check, so it yields null if the raising code left
  /// _Tag unset.
  /// </summary>
  public String Tag {
    get {
      return _Tag;
    }
  }

  public String ControlNumber {
    get {
      return _ControlNumber;
    }
  }

  /// <summary>
  /// Read-only, with no range check here; the value is whatever integer the raising code stored.
  /// </summary>
  public int Count {
    get {
      return _Count;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  /// <summary>
  /// The constructor sets nothing, so every value arrives through the internal fields after the
  /// object is created.
  /// </summary>
  public TradacomsvalidatorEndFunctionalGroupEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorEndFunctionalGroupEventArgs

#region TradacomsvalidatorEndInterchangeEventArgs

/// <summary>
///    Fired when the component ends parsing an interchange.
/// </summary>
public class TradacomsvalidatorEndInterchangeEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    /// <summary>
    /// These are the same three fields the start-interchange args carry, but with no Count, unlike
    /// the end-group and end-transaction args.
    /// </summary>
    internal String _Tag;
    internal String _ControlNumber;
    internal String _FullSegment;

  #endregion Protected

  #region Public

  public String Tag {
    get {
      return _Tag;
    }
  }

  public String ControlNumber {
    get {
      return _ControlNumber;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  public TradacomsvalidatorEndInterchangeEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorEndInterchangeEventArgs

#region TradacomsvalidatorEndLoopEventArgs

/// <summary>
///    Fired when the component ends parsing a loop.
/// </summary>
public class TradacomsvalidatorEndLoopEventArgs : System.EventArgs {
  #region Protected
    /// <summary>
    /// Charset is the only field, and there is no public member at all, so a handler that needs the
    /// loop's name must keep it from the matching start-loop args.
    /// </summary>
    internal string Charset;

  #endregion Protected


  /// <summary>
  /// Constructs an empty object, since there is nothing else for the raising code to fill in except
  /// Charset.
  /// </summary>
  public TradacomsvalidatorEndLoopEventArgs() {}
}

#endregion TradacomsvalidatorEndLoopEventArgs

#region TradacomsvalidatorEndTransactionEventArgs

/// <summary>
///    Fired when the component ends parsing a transaction.
/// </summary>
public class TradacomsvalidatorEndTransactionEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    internal String _Tag;
    internal String _ControlNumber;
    /// <summary>
    /// This Count mirrors the one on the end-group args, and it also reads 0 when it was never
    /// written.
    /// </summary>
    internal int _Count;
    internal String _FullSegment;

  #endregion Protected

  #region Public

  public String Tag {
    get {
      return _Tag;
    }
  }

  public String ControlNumber {
    get {
      return _ControlNumber;
    }
  }

  public int Count {
    get {
      return _Count;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  public TradacomsvalidatorEndTransactionEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorEndTransactionEventArgs

#region TradacomsvalidatorErrorEventArgs

/// <summary>
///    Fired when information is available about errors during EDI processing.
/// </summary>
public class TradacomsvalidatorErrorEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    /// <summary>
    /// _ErrorCode defaults to 0 until it is written, so a zero may also mean the field was never
    /// filled in.
    /// </summary>
    internal int _ErrorCode;
    internal String _Description;

  #endregion Protected

  #region Public

  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }

  public String Description {
    get {
      return _Description;
    }
  }

  public TradacomsvalidatorErrorEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorErrorEventArgs

#region TradacomsvalidatorResolveSchemaEventArgs

/// <summary>
///    Fired when the schema is not found.
/// </summary>
public class TradacomsvalidatorResolveSchemaEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    /// <summary>
    /// Both values are read-only, and the class has no settable member, so a handler cannot pass a
    /// schema back through these args.
    /// </summary>
    internal String _TransactionCode;
    internal String _StandardVersion;

  #endregion Protected

  #region Public

  public String TransactionCode {
    get {
      return _TransactionCode;
    }
  }

  public String StandardVersion {
    get {
      return _StandardVersion;
    }
  }

  public TradacomsvalidatorResolveSchemaEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorResolveSchemaEventArgs

#region TradacomsvalidatorSegmentEventArgs

/// <summary>
///    Fired when a segment is being parsed.
/// </summary>
public class TradacomsvalidatorSegmentEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    internal String _Tag;
    internal String _Name;
    /// <summary>
    /// Carries the loop name alongside each segment, so a handler can read it here instead of
    /// tracking the start-loop and end-loop events itself.
    /// </summary>
    internal String _LoopName;
    /// <summary>
    /// Holds the whole segment text as one string, next to the separate Tag and Name fields.
    /// </summary>
    internal String _FullSegment;

  #endregion Protected

  #region Public

  public String Tag {
    get {
      return _Tag;
    }
  }

  public String Name {
    get {
      return _Name;
    }
  }

  public String LoopName {
    get {
      return _LoopName;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  public TradacomsvalidatorSegmentEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorSegmentEventArgs

#region TradacomsvalidatorStartFunctionalGroupEventArgs

/// <summary>
///    Fired when the component begins parsing a functional group.
/// </summary>
public class TradacomsvalidatorStartFunctionalGroupEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    internal String _Tag;
    internal String _ControlNumber;
    internal String _FullSegment;

  #endregion Protected

  #region Public

  public String Tag {
    get {
      return _Tag;
    }
  }

  public String ControlNumber {
    get {
      return _ControlNumber;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  public TradacomsvalidatorStartFunctionalGroupEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorStartFunctionalGroupEventArgs

#region TradacomsvalidatorStartInterchangeEventArgs

/// <summary>
///    Fired when the component begins parsing an interchange.
/// </summary>
public class TradacomsvalidatorStartInterchangeEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    internal String _Tag;
    internal String _ControlNumber;
    internal String _FullSegment;

  #endregion Protected

  #region Public

  public String Tag {
    get {
      return _Tag;
    }
  }

  public String ControlNumber {
    get {
      return _ControlNumber;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  public TradacomsvalidatorStartInterchangeEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorStartInterchangeEventArgs

#region TradacomsvalidatorStartLoopEventArgs

/// <summary>
///    Fired when the component begins parsing a loop.
/// </summary>
public class TradacomsvalidatorStartLoopEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    /// <summary>
    /// Name is the only data on the start-loop args, and the end-loop args have no counterpart to
    /// it.
    /// </summary>
    internal String _Name;
  #endregion Protected

  #region Public

  public String Name {
    get {
      return _Name;
    }
  }

  public TradacomsvalidatorStartLoopEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorStartLoopEventArgs

#region TradacomsvalidatorStartTransactionEventArgs

/// <summary>
///    Fired when the component begins parsing a transaction.
/// </summary>
public class TradacomsvalidatorStartTransactionEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    internal String _Tag;
    internal String _ControlNumber;
    /// <summary>
    /// Only the start-transaction args carry _Code; the end-transaction args have _Count in its
    /// place.
    /// </summary>
    internal String _Code;
    internal String _FullSegment;

  #endregion Protected

  #region Public

  public String Tag {
    get {
      return _Tag;
    }
  }

  public String ControlNumber {
    get {
      return _ControlNumber;
    }
  }

  public String Code {
    get {
      return _Code;
    }
  }

  public String FullSegment {
    get {
      return _FullSegment;
    }
  }

  public TradacomsvalidatorStartTransactionEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorStartTransactionEventArgs

#region TradacomsvalidatorValidationErrorEventArgs

/// <summary>
///    Fired for each validation error found in the message.
/// </summary>
public class TradacomsvalidatorValidationErrorEventArgs : System.EventArgs {
  #region Protected
    internal string Charset;

    /// <summary>
    /// The int fields here read 0 when unset: _ErrorCode, _SegmentNumber, _ElementPosition, _Line
    /// and _Column. Through these getters a handler cannot tell an unset position from a real zero.
    /// </summary>
    internal int _ErrorCode;
    internal String _Message;
    internal int _SegmentNumber;
    internal String _SegmentTag;
    /// <summary>
    /// The technical, segment and element error codes are strings rather than ints, so they pass
    /// through as given with no parsing or numeric check in this class.
    /// </summary>
    internal String _TechnicalErrorCode;
    internal String _SegmentErrorCode;
    internal String _ElementErrorCode;
    /// <summary>
    /// _ElementPosition, _Line and _Column locate the error within the input, alongside
    /// _SegmentNumber and _SegmentTag, which identify the segment.
    /// </summary>
    internal int _ElementPosition;
    internal int _Line;
    internal int _Column;

  #endregion Protected

  #region Public

  /// <summary>
  /// Returns the stored code as is; this class does not map or check the value.
  /// </summary>
  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }

  public String Message {
    get {
      return _Message;
    }
  }

  public int SegmentNumber {
    get {
      return _SegmentNumber;
    }
  }

  public String SegmentTag {
    get {
      return _SegmentTag;
    }
  }

  public String TechnicalErrorCode {
    get {
      return _TechnicalErrorCode;
    }
  }

  public String SegmentErrorCode {
    get {
      return _SegmentErrorCode;
    }
  }

  public String ElementErrorCode {
    get {
      return _ElementErrorCode;
    }
  }

  public int ElementPosition {
    get {
      return _ElementPosition;
    }
  }

  public int Line {
    get {
      return _Line;
    }
  }

  public int Column {
    get {
      return _Column;
    }
  }

  public TradacomsvalidatorValidationErrorEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorValidationErrorEventArgs

#region Async Args
#region TradacomsvalidatorAsyncCompletedEventArgs

/// <summary>
///    Fired when the component is finished with the Async Operation.
/// </summary>
public class TradacomsvalidatorAsyncCompletedEventArgs : System.EventArgs {

  #region Protected

  /// <summary>
  /// Unlike every other args class in this file, this one has no Charset field and carries only an
  /// error code and a description.
  /// </summary>
  internal int _ErrorCode;
  internal String _Description;

  #endregion Protected

  #region Public

  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }

  public String Description {
    get {
      return _Description;
    }
  }

  /// <summary>
  /// Like the others, the constructor leaves _ErrorCode at 0 and _Description null until the
  /// raising code writes them.
  /// </summary>
  public TradacomsvalidatorAsyncCompletedEventArgs() {}
  #endregion Public
}

#endregion TradacomsvalidatorAsyncCompletedEventArgs
#endregion
} // end of namespace
