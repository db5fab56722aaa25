/*
 * Declares the argument types for the X12 validator's events, each a plain holder that derives
 * from EventArgs. Each value apart from Charset sits in an internal field that only code in the
 * same assembly can assign. Callers read it back through a get-only property, so a handler cannot
 * change what it receives. Each type has only a parameterless constructor, so any field left
 * unassigned reads as null for strings and zero for ints. The start and end types for interchanges
 * and functional groups, and the transaction types, share the Tag, ControlNumber and FullSegment
 * shape.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
	#region Event Args Classes

	public class X12validatorEndFunctionalGroupEventArgs : EventArgs {
		/// <summary>
		/// Charset is internal and has no public property, so handlers cannot read it. Every type
		/// here carries it except the async-completed one.
		/// </summary>
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _ControlNumber;
		public string ControlNumber { get {return _ControlNumber;} }

		/// <summary>
		/// Count is a plain int, so if it is never assigned it reads as zero, and a handler cannot
		/// tell that apart from a real count of zero.
		/// </summary>
		internal int _Count;
		public int Count { get {return _Count;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorEndFunctionalGroupEventArgs() { }
	}

	public class X12validatorEndInterchangeEventArgs : EventArgs {
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _ControlNumber;
		public string ControlNumber { get {return _ControlNumber;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorEndInterchangeEventArgs() { }
	}

	/// <summary>
	/// Exposes no public data, so a handler learns only that the event fired.
	/// </summary>
	public class X12validatorEndLoopEventArgs : EventArgs {
		internal String Charset;

		public X12validatorEndLoopEventArgs() { }
	}

	public class X12validatorEndTransactionEventArgs : EventArgs {
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _ControlNumber;
		public string ControlNumber { get {return _ControlNumber;} }

		internal int _Count;
		public int Count { get {return _Count;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorEndTransactionEventArgs() { }
	}

	public class X12validatorErrorEventArgs : EventArgs {
		internal String Charset;

		internal int _ErrorCode;
		public int ErrorCode { get {return _ErrorCode;} }

		internal string _Description;
		public string Description { get {return _Description;} }

		public X12validatorErrorEventArgs() { }
	}

	public class X12validatorResolveSchemaEventArgs : EventArgs {
		internal String Charset;

		internal string _TransactionCode;
		public string TransactionCode { get {return _TransactionCode;} }

		internal string _StandardVersion;
		public string StandardVersion { get {return _StandardVersion;} }

		public X12validatorResolveSchemaEventArgs() { }
	}

	/// <summary>
	/// Besides the segment's Tag and Name, it gives the LoopName and the FullSegment text, so a
	/// handler can place the segment within its loop.
	/// </summary>
	public class X12validatorSegmentEventArgs : EventArgs {
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _Name;
		public string Name { get {return _Name;} }

		internal string _LoopName;
		public string LoopName { get {return _LoopName;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorSegmentEventArgs() { }
	}

	public class X12validatorStartFunctionalGroupEventArgs : EventArgs {
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _ControlNumber;
		public string ControlNumber { get {return _ControlNumber;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorStartFunctionalGroupEventArgs() { }
	}

	public class X12validatorStartInterchangeEventArgs : EventArgs {
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _ControlNumber;
		public string ControlNumber { get {return _ControlNumber;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorStartInterchangeEventArgs() { }
	}

	/// <summary>
	/// Exposes only the loop's Name, while the matching end-loop type exposes nothing.
	/// </summary>
	public class X12validatorStartLoopEventArgs : EventArgs {
		internal String Charset;

		internal string _Name;
		public string Name { get {return _Name;} }

		public X12validatorStartLoopEventArgs() { }
	}

	public class X12validatorStartTransactionEventArgs : EventArgs {
		internal String Charset;

		internal string _Tag;
		public string Tag { get {return _Tag;} }

		internal string _ControlNumber;
		public string ControlNumber { get {return _ControlNumber;} }

		internal string _Code;
		public string Code { get {return _Code;} }

		internal string _FullSegment;
		public string FullSegment { get {return _FullSegment;} }

		public X12validatorStartTransactionEventArgs() { }
	}

	/// <summary>
	/// Besides ErrorCode and Message, it reports where the problem is through SegmentNumber,
	/// SegmentTag, ElementPosition, Line and Column. It also gives three string codes: technical,
	/// segment and element.
	/// </summary>
	public class X12validatorValidationErrorEventArgs : EventArgs {
		internal String Charset;

		internal int _ErrorCode;
		public int ErrorCode { get {return _ErrorCode;} }

		internal string _Message;
		public string Message { get {return _Message;} }

		internal int _SegmentNumber;
		public int SegmentNumber { get {return _SegmentNumber;} }

		internal string _SegmentTag;
		public string SegmentTag { get {return _SegmentTag;} }

		internal string _TechnicalErrorCode;
		public string TechnicalErrorCode { get {return _TechnicalErrorCode;} }

		internal string _SegmentErrorCode;
		public string SegmentErrorCode { get {return _SegmentErrorCode;} }

		internal string _ElementErrorCode;
		public string ElementErrorCode { get {return _ElementErrorCode;} }

		internal int _ElementPosition;
		public int ElementPosition { get {return _ElementPosition;} }

		internal int _Line;
		public int Line { get {return _Line;} }

		internal int _Column;
		public int Column { get {return _Column;} }

		public X12validatorValidationErrorEventArgs() { }
	}

	/// <summary>
	/// Unlike every other type here it has no Charset field, and it pairs an int ErrorCode with a
	/// Description, the same shape as the error event's arguments.
	/// </summary>
	public class X12validatorAsyncCompletedEventArgs : EventArgs {
		internal int _ErrorCode;
		public int ErrorCode { get {return _ErrorCode;} }

		internal string _Description;
		public string Description { get {return _Description;} }

		public X12validatorAsyncCompletedEventArgs() { }
	}

	#endregion

}
