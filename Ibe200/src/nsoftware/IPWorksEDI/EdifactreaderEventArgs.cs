/*
 * Defines the argument objects passed to an EDIFACT reader's event handlers, one class per event
 * kind: interchange, functional group, transaction and loop boundaries, segments, schema
 * resolution, errors, warnings and asynchronous completion. Each class pairs an internal backing
 * field, writable only by code inside this assembly, with a public get-only property, so handlers
 * can read values but never change them. Every class except the async-completed one also carries
 * an internal Charset field with no public property. Constructors are empty, so strings stay null
 * and ints stay zero until assembly code assigns them.
 */
namespace nsoftware.IPWorksEDI {
    public class EdifactreaderEndFunctionalGroupEventArgs : System.EventArgs {
        /// <summary>
        /// Not exposed through any property, so handlers cannot read it; only code in this assembly
        /// can get or set it.
        /// </summary>
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _ControlNumber;
        public string ControlNumber { get { return _ControlNumber; } }
    
        /// <summary>
        /// An int backing field defaults to 0, so a handler cannot tell a count that was never
        /// assigned from a real zero.
        /// </summary>
        internal int _Count;
        public int Count { get { return _Count; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        /// <summary>
        /// The public constructor lets outside code create instances, but since every field is
        /// internal, such instances keep null and zero values.
        /// </summary>
        public EdifactreaderEndFunctionalGroupEventArgs() {}
    }

    public class EdifactreaderEndInterchangeEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _ControlNumber;
        public string ControlNumber { get { return _ControlNumber; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        public EdifactreaderEndInterchangeEventArgs() {}
    }

    /// <summary>
    /// Carries no public data, so a handler learns only that a loop ended; matching it to a start
    /// needs the name kept from the start-loop arguments.
    /// </summary>
    public class EdifactreaderEndLoopEventArgs : System.EventArgs {
        internal string Charset;
    
        public EdifactreaderEndLoopEventArgs() {}
    }

    public class EdifactreaderEndTransactionEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _ControlNumber;
        public string ControlNumber { get { return _ControlNumber; } }
    
        internal int _Count;
        public int Count { get { return _Count; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        /// <summary>
        /// Same shape as the end-functional-group arguments, including Count, so one handler can
        /// read both kinds the same way.
        /// </summary>
        public EdifactreaderEndTransactionEventArgs() {}
    }

    public class EdifactreaderErrorEventArgs : System.EventArgs {
        internal string Charset;
        internal int _ErrorCode;
        public int ErrorCode { get { return _ErrorCode; } }
    
        internal string _Description;
        public string Description { get { return _Description; } }
    
        public EdifactreaderErrorEventArgs() {}
    }

    /// <summary>
    /// Only get-only properties here, so a handler can read the transaction code and standard
    /// version but cannot return anything through this object.
    /// </summary>
    public class EdifactreaderResolveSchemaEventArgs : System.EventArgs {
        internal string Charset;
        internal string _TransactionCode;
        public string TransactionCode { get { return _TransactionCode; } }
    
        internal string _StandardVersion;
        public string StandardVersion { get { return _StandardVersion; } }
    
        public EdifactreaderResolveSchemaEventArgs() {}
    }

    /// <summary>
    /// Adds Name and LoopName to the Tag and FullSegment pair that the boundary events share.
    /// </summary>
    public class EdifactreaderSegmentEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _Name;
        public string Name { get { return _Name; } }
    
        internal string _LoopName;
        public string LoopName { get { return _LoopName; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        public EdifactreaderSegmentEventArgs() {}
    }

    public class EdifactreaderStartFunctionalGroupEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _ControlNumber;
        public string ControlNumber { get { return _ControlNumber; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        public EdifactreaderStartFunctionalGroupEventArgs() {}
    }

    public class EdifactreaderStartInterchangeEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _ControlNumber;
        public string ControlNumber { get { return _ControlNumber; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        public EdifactreaderStartInterchangeEventArgs() {}
    }

    /// <summary>
    /// Name is the only value exposed; the matching end-loop arguments have none.
    /// </summary>
    public class EdifactreaderStartLoopEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Name;
        public string Name { get { return _Name; } }
    
        public EdifactreaderStartLoopEventArgs() {}
    }

    /// <summary>
    /// Has Code where the end-transaction arguments have Count, so the two boundary events are not
    /// interchangeable.
    /// </summary>
    public class EdifactreaderStartTransactionEventArgs : System.EventArgs {
        internal string Charset;
        internal string _Tag;
        public string Tag { get { return _Tag; } }
    
        internal string _ControlNumber;
        public string ControlNumber { get { return _ControlNumber; } }
    
        internal string _Code;
        public string Code { get { return _Code; } }
    
        internal string _FullSegment;
        public string FullSegment { get { return _FullSegment; } }
    
        public EdifactreaderStartTransactionEventArgs() {}
    }

    /// <summary>
    /// WarnCode, SegmentNumber and ElementPosition are ints that read 0 when unset, while the three
    /// error-code fields are strings that read null, so a check for "not set" differs by field.
    /// </summary>
    public class EdifactreaderWarningEventArgs : System.EventArgs {
        internal string Charset;
        internal int _WarnCode;
        public int WarnCode { get { return _WarnCode; } }
    
        internal string _Message;
        public string Message { get { return _Message; } }
    
        internal int _SegmentNumber;
        public int SegmentNumber { get { return _SegmentNumber; } }
    
        internal string _SegmentTag;
        public string SegmentTag { get { return _SegmentTag; } }
    
        internal string _TechnicalErrorCode;
        public string TechnicalErrorCode { get { return _TechnicalErrorCode; } }
    
        internal string _SegmentErrorCode;
        public string SegmentErrorCode { get { return _SegmentErrorCode; } }
    
        internal string _ElementErrorCode;
        public string ElementErrorCode { get { return _ElementErrorCode; } }
    
        internal int _ElementPosition;
        public int ElementPosition { get { return _ElementPosition; } }
    
        public EdifactreaderWarningEventArgs() {}
    }

    /// <summary>
    /// Same ErrorCode and Description pair as the error arguments, but with no Charset field.
    /// </summary>
    public class EdifactreaderAsyncCompletedEventArgs : System.EventArgs {
        internal int _ErrorCode;
        public int ErrorCode { get { return _ErrorCode; } }
    
        internal string _Description;
        public string Description { get { return _Description; } }
    
        public EdifactreaderAsyncCompletedEventArgs() {}
    }

}
