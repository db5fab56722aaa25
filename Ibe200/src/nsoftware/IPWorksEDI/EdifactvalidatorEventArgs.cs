/*
 * Defines the read-only payload objects for the validator's events: interchange, functional group,
 * transaction and loop start/end, segments, errors, validation errors, schema resolution and async
 * completion. Each value sits in an internal field behind a get-only property, so only code in
 * this assembly can fill it and handlers outside only read it. Each class except the
 * async-completed one also has an internal Charset field with no public accessor.
 */
using System;

using System.ComponentModel;


#pragma warning disable CS1591

namespace nsoftware.IPWorksEDI {
	/// <summary>
	/// Unset string fields read as null and unset int fields as 0, since nothing here assigns
	/// defaults; this holds for every class in the file.
	/// </summary>
	public class EdifactvalidatorEndFunctionalGroupEventArgs : EventArgs {

		/// <summary>
		/// Charset has no property, so event handlers outside this assembly can never see it.
		/// </summary>
		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		internal int _Count;
		public int Count { get { return _Count; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	/// <summary>
	/// Same shape as the functional-group end args but with no Count field.
	/// </summary>
	public class EdifactvalidatorEndInterchangeEventArgs : EventArgs {

		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	/// <summary>
	/// Has no public members, so a handler learns only that the event fired, not which loop ended.
	/// </summary>
	public class EdifactvalidatorEndLoopEventArgs : EventArgs {

		internal string Charset;
	}

	public class EdifactvalidatorEndTransactionEventArgs : EventArgs {

		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		internal int _Count;
		public int Count { get { return _Count; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	/// <summary>
	/// Unlike the validation-error args, this carries just a numeric code and a text description,
	/// with no position data.
	/// </summary>
	public class EdifactvalidatorErrorEventArgs : EventArgs {

		internal string Charset;
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }

	}

	/// <summary>
	/// Both properties are get-only, so a handler cannot send a value back through this object; it
	/// only sees the transaction code and standard version.
	/// </summary>
	public class EdifactvalidatorResolveSchemaEventArgs : EventArgs {

		internal string Charset;
		internal string _TransactionCode;
		public string TransactionCode { get { return _TransactionCode; } }

		internal string _StandardVersion;
		public string StandardVersion { get { return _StandardVersion; } }
	}

	public class EdifactvalidatorSegmentEventArgs : EventArgs {

		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _Name;
		public string Name { get { return _Name; } }

		internal string _LoopName;
		public string LoopName { get { return _LoopName; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	public class EdifactvalidatorStartFunctionalGroupEventArgs : EventArgs {

		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	public class EdifactvalidatorStartInterchangeEventArgs : EventArgs {

		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	/// <summary>
	/// Name is the only value a handler gets when a loop starts; the matching end args carry none.
	/// </summary>
	public class EdifactvalidatorStartLoopEventArgs : EventArgs {

		internal string Charset;
		internal string _Name;
		public string Name { get { return _Name; } }

	}

	/// <summary>
	/// Adds Code to the tag, control number and full segment that the other start args carry.
	/// </summary>
	public class EdifactvalidatorStartTransactionEventArgs : EventArgs {

		internal string Charset;
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		internal string _Code;
		public string Code { get { return _Code; } }

		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }

	}

	/// <summary>
	/// Pairs int values (ErrorCode, SegmentNumber, ElementPosition, Line, Column) with string codes
	/// (TechnicalErrorCode, SegmentErrorCode, ElementErrorCode); an unset int reads as 0, so 0
	/// cannot be told apart from no value.
	/// </summary>
	public class EdifactvalidatorValidationErrorEventArgs : EventArgs {

		internal string Charset;
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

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

		internal int _Line;
		public int Line { get { return _Line; } }

		internal int _Column;
		public int Column { get { return _Column; } }

	}

    /// <summary>
    /// The only class here without a Charset field; it exposes just an error code and description.
    /// </summary>
    public class EdifactvalidatorAsyncCompletedEventArgs : EventArgs {
		
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; } }

		internal string _Description;
		public string Description { get { return _Description; } }
    }
}
#pragma warning restore CS1591
