using System;
using System.ComponentModel;


namespace nsoftware.IPWorksEDI {
  /// <summary>
  /// Backing fields are internal and the public properties have getters only, so only code in this
  /// assembly fills them. Each listener sees the same values no matter what earlier listeners did.
  /// </summary>
  public class VdavalidatorEndFunctionalGroupEventArgs : EventArgs {
    internal string Charset;

    /// <summary>
    /// Holds null until the validator assigns it. The public getter returns it unchanged.
    /// </summary>
    internal string _Tag;
    internal string _ControlNumber;
    internal int _Count;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the closing segment tag (e.g. GE).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string containing the group control number found in the segment.
    /// </summary>
    public string ControlNumber { get { return _ControlNumber; } }
    /// <summary>
    ///   An integer containing the number of transactions found in the functional group (e.g. ST+SE) segments.
    /// </summary>
    public int Count { get { return _Count; } }
    /// <summary>
    ///   A complete string representing the closing functional group segment.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorEndFunctionalGroupEventArgs() { }
  }

  /// <summary>
  /// Same read-only shape as the functional group end event, without a count.
  /// </summary>
  public class VdavalidatorEndInterchangeEventArgs : EventArgs {
    internal string Charset;

    internal string _Tag;
    internal string _ControlNumber;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the closing segment tag (e.g. IEA).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string containing the control number found in the segment.
    /// </summary>
    public string ControlNumber { get { return _ControlNumber; } }
    /// <summary>
    ///   The full closing interchange segment.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorEndInterchangeEventArgs() { }
  }

  /// <summary>
  /// Carries no loop name or segment data. A listener that needs to know which loop closed has to
  /// keep its own stack of names from the start loop events and pop it here.
  /// </summary>
  public class VdavalidatorEndLoopEventArgs : EventArgs {
    internal string Charset;

    //constructor
    public VdavalidatorEndLoopEventArgs() { }
  }

  public class VdavalidatorEndTransactionEventArgs : EventArgs {
    internal string Charset;

    internal string _Tag;
    internal string _ControlNumber;
    /// <summary>
    /// Shares the name Count with the functional group's end event but counts something different:
    /// segments of one transaction here, transactions of one group there. Code that handles both
    /// events should not mix the two totals.
    /// </summary>
    internal int _Count;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the closing segment tag (e.g. SE).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string containing the transaction control number found in the segment.
    /// </summary>
    public string ControlNumber { get { return _ControlNumber; } }
    /// <summary>
    ///   An integer containing the number of segments following the opening transaction segment (e.g. ST) (including header) not counting SE segment.
    /// </summary>
    public int Count { get { return _Count; } }
    /// <summary>
    ///   A full string representing the closing transaction segment.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorEndTransactionEventArgs() { }
  }

  public class VdavalidatorErrorEventArgs : EventArgs {
    internal string Charset;

    /// <summary>
    /// ErrorCode is an int and defaults to 0 while Description stays null until the validator
    /// assigns them.
    /// </summary>
    internal int _ErrorCode;
    internal string _Description;
    /// <summary>
    ///   A code indicating the type of error that occurred.
    /// </summary>
    public int ErrorCode { get { return _ErrorCode; } }
    /// <summary>
    ///   A description of the error that occured.
    /// </summary>
    public string Description { get { return _Description; } }

    //constructor
    public VdavalidatorErrorEventArgs() { }
  }

  /// <summary>
  /// Every member is read-only, so this event only tells the listener which transaction and version
  /// need a schema. Nothing set on the object travels back to the validator.
  /// </summary>
  public class VdavalidatorResolveSchemaEventArgs : EventArgs {
    internal string Charset;

    internal string _TransactionCode;
    internal string _StandardVersion;
    /// <summary>
    ///   The code of the transaction being validated e.g. 810.
    /// </summary>
    public string TransactionCode { get { return _TransactionCode; } }
    /// <summary>
    ///   The standard version of the segment (e.g. 004010) from the ISA segment or the ANSIHeader element of the control (CTL) file.
    /// </summary>
    public string StandardVersion { get { return _StandardVersion; } }

    //constructor
    public VdavalidatorResolveSchemaEventArgs() { }
  }

  /// <summary>
  /// Raised per parsed segment. Tag and FullSegment describe the same segment, and LoopName is the
  /// loop context in effect when it was read.
  /// </summary>
  public class VdavalidatorSegmentEventArgs : EventArgs {
    internal string Charset;

    internal string _Tag;
    internal string _Name;
    internal string _LoopName;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the segment tag (e.g. ISA).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string representing the segment name e.g. Interchange Control Header.
    /// </summary>
    public string Name { get { return _Name; } }
    /// <summary>
    ///   A string field indicating the segment the EDI file is currently parsing.
    /// </summary>
    public string LoopName { get { return _LoopName; } }
    /// <summary>
    ///   The full segment that was parsed.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorSegmentEventArgs() { }
  }

  /// <summary>
  /// Pairs with the end functional group event. Each carries the control number read from its own
  /// segment.
  /// </summary>
  public class VdavalidatorStartFunctionalGroupEventArgs : EventArgs {
    internal string Charset;

    internal string _Tag;
    internal string _ControlNumber;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the opening segment tag (e.g. GS).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string containing the functional group control number found in the segment.
    /// </summary>
    public string ControlNumber { get { return _ControlNumber; } }
    /// <summary>
    ///   A complete string representing the opening functional group segment.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorStartFunctionalGroupEventArgs() { }
  }

  /// <summary>
  /// Mirrors the start functional group event. The control number is reported here, and the
  /// matching end interchange event reports the closing segment's own control number for
  /// comparison.
  /// </summary>
  public class VdavalidatorStartInterchangeEventArgs : EventArgs {
    internal string Charset;

    internal string _Tag;
    internal string _ControlNumber;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the opening segment tag (e.g. ISA).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string containing the control number found in the segment.
    /// </summary>
    public string ControlNumber { get { return _ControlNumber; } }
    /// <summary>
    ///   A complete string representing the opening interchange segment.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorStartInterchangeEventArgs() { }
  }

  /// <summary>
  /// The only data passed is the loop name. Pair it with the next matching end loop event in
  /// nesting order.
  /// </summary>
  public class VdavalidatorStartLoopEventArgs : EventArgs {
    internal string Charset;

    internal string _Name;
    /// <summary>
    ///   String representing the pattern of the loop as defined in the EDI File.
    /// </summary>
    public string Name { get { return _Name; } }

    //constructor
    public VdavalidatorStartLoopEventArgs() { }
  }

  /// <summary>
  /// Code is the transaction set code read from the opening segment. It is the value the schema
  /// lookup event reports as its transaction code.
  /// </summary>
  public class VdavalidatorStartTransactionEventArgs : EventArgs {
    internal string Charset;

    internal string _Tag;
    internal string _ControlNumber;
    internal string _Code;
    internal string _FullSegment;
    /// <summary>
    ///   A string representing the opening segment tag (e.g. ST).
    /// </summary>
    public string Tag { get { return _Tag; } }
    /// <summary>
    ///   A string containing the transaction control number found in the segment.
    /// </summary>
    public string ControlNumber { get { return _ControlNumber; } }
    /// <summary>
    ///   A string containing the transaction set code found in the segment.
    /// </summary>
    public string Code { get { return _Code; } }
    /// <summary>
    ///   A complete string representing the opening transaction segment.
    /// </summary>
    public string FullSegment { get { return _FullSegment; } }

    //constructor
    public VdavalidatorStartTransactionEventArgs() { }
  }

  /// <summary>
  /// All ten backing fields are internal, so the validator alone sets them before raising the
  /// event. Listeners get a read-only snapshot.
  /// </summary>
  public class VdavalidatorValidationErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;
    internal string _Message;
    /// <summary>
    /// One-based within the transaction, so a real segment is never numbered 0. An unassigned
    /// backing field keeps the int default of 0, which a listener can treat as "no position".
    /// </summary>
    internal int _SegmentNumber;
    internal string _SegmentTag;
    /// <summary>
    /// The three code fields below are strings, so they hold null until assigned. A listener should
    /// expect any of them to be absent for a given error.
    /// </summary>
    internal string _TechnicalErrorCode;
    internal string _SegmentErrorCode;
    internal string _ElementErrorCode;
    /// <summary>
    /// Left at the int default of 0 when no element position was assigned. This happens when the
    /// error concerns a whole segment rather than one element.
    /// </summary>
    internal int _ElementPosition;
    /// <summary>
    /// Line and Column stay 0 unless the validator fills them in. Check for 0 before using them to
    /// point into the source text.
    /// </summary>
    internal int _Line;
    internal int _Column;
    /// <summary>
    ///   An integer code indicating the type of validation error that occurred.
    /// </summary>
    public int ErrorCode { get { return _ErrorCode; } }
    /// <summary>
    ///   A descriptiive string containing information on the EDI validation error that occurred.
    /// </summary>
    public string Message { get { return _Message; } }
    /// <summary>
    ///   An integer representing the segment that contains the error, in a transaction set. Segment one is the opening segment tag (e.g. ST).
    /// </summary>
    public int SegmentNumber { get { return _SegmentNumber; } }
    /// <summary>
    ///   A string representing the tag of the segment that contains the error.
    /// </summary>
    public string SegmentTag { get { return _SegmentTag; } }
    /// <summary>
    ///   A string representing the reason that the transaction has an error; this is related to the IK304 element of the X.12 999 transaction.
    /// </summary>
    public string TechnicalErrorCode { get { return _TechnicalErrorCode; } }
    /// <summary>
    ///   A string containing a code indicating the type of segment error. This is the IK304 element of the X.12 segment.
    /// </summary>
    public string SegmentErrorCode { get { return _SegmentErrorCode; } }
    /// <summary>
    ///   A string that contains a code indicating the type of element error that occurred. This is the IK401 element of the X.12 segment.
    /// </summary>
    public string ElementErrorCode { get { return _ElementErrorCode; } }
    /// <summary>
    ///   An integer that represents the position of the syntax error within the segment.
    /// </summary>
    public int ElementPosition { get { return _ElementPosition; } }
    /// <summary>
    ///   An integer indicating the line number where the error was encountered.
    /// </summary>
    public int Line { get { return _Line; } }
    /// <summary>
    ///   An integer indicating the column number where the error was encountered.
    /// </summary>
    public int Column { get { return _Column; } }

    //constructor
    public VdavalidatorValidationErrorEventArgs() { }
  }

  /// <summary>
  /// Unlike the other argument classes here it has no Charset field, since it carries only an error
  /// code and description and no segment text.
  /// </summary>
  public class VdavalidatorAsyncCompletedEventArgs : EventArgs {
    /// <summary>
    /// Defaults to 0 and Description to null when no error was recorded for the async operation.
    /// </summary>
    internal int _ErrorCode;
    internal string _Description;
    /// <summary>
    ///   Error code indicating if there was an error with async methods.
    /// </summary>
    public int ErrorCode { get { return _ErrorCode; } }
    /// <summary>
    ///   Description of the error encountered while running async methods.
    /// </summary>
    public string Description { get { return _Description; } }

    //constructor
    public VdavalidatorAsyncCompletedEventArgs() { }
  }

}
