using System;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	///   The X12readerEndFunctionalGroupEventArgs type provides the data
	///    for the EndFunctionalGroup event.
	/// <remarks>
	/// This event is fired to indicate the end of a functional group.
	/// </remarks>
	/// </summary>
	public class X12readerEndFunctionalGroupEventArgs : EventArgs
	{
		/// <summary>
		/// Charset is internal with no public accessor, so handlers never see it. Every args type
		/// except AsyncCompleted declares its own copy, and nothing here reads it.
		/// </summary>
		internal string Charset;

		/// <summary>
		/// Segment tag that marks the end of the functional group.
		/// </summary>
		internal string _Tag;
		/// <summary>
		/// Every public property on these types is get-only over an internal field. Only code
		/// inside this assembly can fill them, so handlers receive a read-only snapshot.
		/// </summary>
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The functional group control number.
		/// </summary>
		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		/// <summary>
		/// The number of transactions counted in this functional group.
		/// </summary>
		internal int _Count;
		/// <summary>
		/// This count is an int, so an unassigned value reads as 0 and cannot be told apart from a
		/// group that really holds no transactions.
		/// </summary>
		public int Count { get { return _Count; } }

		/// <summary>
		/// The full contents of the end functional group segment.
		/// </summary>
		internal string _FullSegment;
		/// <summary>
		/// This holds the entire end-of-group segment, so handlers can parse fields beyond Tag,
		/// ControlNumber and Count.
		/// </summary>
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerEndInterchangeEventArgs type provides the data
	///    for the EndInterchange event.
	/// <remarks>
	/// This event is fired to indicate the end of an interchange.
	/// </remarks>
	/// </summary>
	public class X12readerEndInterchangeEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// Segment tag that marks the end of the interchange.
		/// </summary>
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The interchange control number.
		/// </summary>
		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		/// <summary>
		/// The full contents of the end interchange segment.
		/// </summary>
		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerEndLoopEventArgs type provides the data
	///    for the EndLoop event.
	/// <remarks>
	/// This event is fired to indicate the end of a loop.
	/// </remarks>
	/// </summary>
	public class X12readerEndLoopEventArgs : EventArgs
	{
		/// <summary>
		/// This type exposes no public members, so a handler learns only that a loop closed. The
		/// matching StartLoop args carry the loop name, so a handler that needs it must keep its
		/// own stack of names.
		/// </summary>
		internal string Charset;
	}

	/// <summary>
	///   The X12readerEndTransactionEventArgs type provides the data
	///    for the EndTransaction event.
	/// <remarks>
	/// This event is fired to indicate the end of a transaction.
	/// </remarks>
	/// </summary>
	public class X12readerEndTransactionEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// Segment tag that marks the end of the transaction.
		/// </summary>
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The transaction control number.
		/// </summary>
		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		/// <summary>
		/// The number of segments counted in this transaction.
		/// </summary>
		internal int _Count;
		/// <summary>
		/// This counts segments, not transactions, even though the property has the same name as
		/// the functional group's Count. A handler shared between the two events must not treat
		/// them as the same unit.
		/// </summary>
		public int Count { get { return _Count; } }

		/// <summary>
		/// The full contents of the end transaction segment.
		/// </summary>
		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerErrorEventArgs type provides the data
	///    for the Error event.
	/// <remarks>
	/// This event returns general information about errors that happen during<br />
	/// an operation.<br />
	/// </remarks>
	/// </summary>
	public class X12readerErrorEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// An error code.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		/// This error code is separate from the WarnCode in the Warning args, so do not mix the two
		/// code sets.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }

		/// <summary>
		/// A description of the error encountered.
		/// </summary>
		internal string _Description;
		public string Description { get { return _Description; } }
	}

	/// <summary>
	///   The X12readerResolveSchemaEventArgs type provides the data
	///    for the ResolveSchema event.
	/// <remarks>
	/// This event is fired to resolve a schema.
	/// </remarks>
	/// </summary>
	public class X12readerResolveSchemaEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// The transaction code data element value (ST02) of the schema to resolve.
		/// </summary>
		internal string _TransactionCode;
		/// <summary>
		/// This is the ST02 value and is paired with the GS08 version below. A handler needs both
		/// to pick a schema.
		/// </summary>
		public string TransactionCode { get { return _TransactionCode; } }

		/// <summary>
		/// The version data element value (GS08) of the schema to resolve.
		/// </summary>
		internal string _StandardVersion;
		public string StandardVersion { get { return _StandardVersion; } }
	}

	/// <summary>
	///   The X12readerSegmentEventArgs type provides the data
	///    for the Segment event.
	/// <remarks>
	/// This event is fired for a segment.<br />
	/// </remarks>
	/// </summary>
	public class X12readerSegmentEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// The segment tag (for example BEG).
		/// </summary>
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The segment name.
		/// </summary>
		internal string _Name;
		public string Name { get { return _Name; } }

		/// <summary>
		/// Loop in which this segment is located.
		/// </summary>
		internal string _LoopName;
		/// <summary>
		/// This names the enclosing loop. It may be unset for segments outside any loop, and its
		/// default is null.
		/// </summary>
		public string LoopName { get { return _LoopName; } }

		/// <summary>
		/// The full contents of the segment.
		/// </summary>
		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerStartFunctionalGroupEventArgs type provides the data
	///    for the StartFunctionalGroup event.
	/// <remarks>
	/// This event is fired to indicate the start of a functional group.
	/// </remarks>
	/// </summary>
	public class X12readerStartFunctionalGroupEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// Segment tag that marks the start of the functional group.
		/// </summary>
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The functional group control number.
		/// </summary>
		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		/// <summary>
		/// The full contents of the start functional group segment.
		/// </summary>
		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerStartInterchangeEventArgs type provides the data
	///    for the StartInterchange event.
	/// <remarks>
	/// This event is fired to indicate the start of an interchange.
	/// </remarks>
	/// </summary>
	public class X12readerStartInterchangeEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// Segment tag that marks the start of the interchange.
		/// </summary>
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The interchange control number.
		/// </summary>
		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		/// <summary>
		/// The full contents of the start interchange segment.
		/// </summary>
		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerStartLoopEventArgs type provides the data
	///    for the StartLoop event.
	/// <remarks>
	/// This event is fired to indicate the start of a loop.
	/// </remarks>
	/// </summary>
	public class X12readerStartLoopEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// The schema name of the loop about to be started.
		/// </summary>
		internal string _Name;
		/// <summary>
		/// This is the schema name, the same kind of value reported as LoopName in the Segment
		/// args.
		/// </summary>
		public string Name { get { return _Name; } }
	}

	/// <summary>
	///   The X12readerStartTransactionEventArgs type provides the data
	///    for the StartTransaction event.
	/// <remarks>
	/// This event is fired to indicate the start of a transaction.
	/// </remarks>
	/// </summary>
	public class X12readerStartTransactionEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// Segment tag that marks the start of this transaction.
		/// </summary>
		internal string _Tag;
		public string Tag { get { return _Tag; } }

		/// <summary>
		/// The transaction control number.
		/// </summary>
		internal string _ControlNumber;
		public string ControlNumber { get { return _ControlNumber; } }

		/// <summary>
		/// The code defining the type of this transaction.
		/// </summary>
		internal string _Code;
		/// <summary>
		/// This is the transaction type code, which is distinct from ControlNumber. Do not use one
		/// in place of the other.
		/// </summary>
		public string Code { get { return _Code; } }

		/// <summary>
		/// The full contents of the start transaction segment.
		/// </summary>
		internal string _FullSegment;
		public string FullSegment { get { return _FullSegment; } }
	}

	/// <summary>
	///   The X12readerWarningEventArgs type provides the data
	///    for the Warning event.
	/// <remarks>
	/// This event is fired to warn of a condition encountered while parsing the document.
	/// </remarks>
	/// </summary>
	public class X12readerWarningEventArgs : EventArgs
	{
		internal string Charset;

		/// <summary>
		/// Identifies the type of warning encountered.
		/// </summary>
		internal int _WarnCode;
		public int WarnCode { get { return _WarnCode; } }

		/// <summary>
		/// A description of the warning condition.
		/// </summary>
		internal string _Message;
		public string Message { get { return _Message; } }

		/// <summary>
		/// The current segment number.
		/// </summary>
		internal int _SegmentNumber;
		/// <summary>
		/// This int defaults to 0 when unassigned, so 0 alone does not prove that a segment was
		/// counted.
		/// </summary>
		public int SegmentNumber { get { return _SegmentNumber; } }

		/// <summary>
		/// The current segment tag.
		/// </summary>
		internal string _SegmentTag;
		public string SegmentTag { get { return _SegmentTag; } }

		/// <summary>
		/// Technical error code of the processed document.
		/// </summary>
		internal string _TechnicalErrorCode;
		/// <summary>
		/// The three error codes are strings, not ints like WarnCode, so each can be null when
		/// unset. Check each one separately.
		/// </summary>
		public string TechnicalErrorCode { get { return _TechnicalErrorCode; } }

		/// <summary>
		/// Segment error code of the processed document.
		/// </summary>
		internal string _SegmentErrorCode;
		public string SegmentErrorCode { get { return _SegmentErrorCode; } }

		/// <summary>
		/// Element error code of the processed document.
		/// </summary>
		internal string _ElementErrorCode;
		public string ElementErrorCode { get { return _ElementErrorCode; } }

		/// <summary>
		/// Position of the processed erroneous element.
		/// </summary>
		internal int _ElementPosition;
		/// <summary>
		/// This defaults to 0 when unassigned. Nothing here says whether positions start at 0 or 1,
		/// so treat 0 with care.
		/// </summary>
		public int ElementPosition { get { return _ElementPosition; } }
	}

	/// <summary>
	///   The X12readerAsyncCompletedEventArgs type provides the data
	///    for the AsyncCompleted event.
	/// <remarks>
	/// This event is fired when an asynchronous operation completes, to report status.
	/// </remarks>
	/// </summary>
	public class X12readerAsyncCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// An error code. This value is 0 if there was no error.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		/// Zero means success, as the summary states. A field left unassigned also reads as zero,
		/// so whoever raises this event must set a nonzero code on failure or the failure will look
		/// like success.
		/// </summary>
		public int ErrorCode { get { return _ErrorCode; } }

		/// <summary>
		/// A text description of the error. This value is an empty string if there was no error.
		/// </summary>
		internal string _Description;
		/// <summary>
		/// An empty string means no error. A field left unassigned is null, not empty, so a handler
		/// comparing against the empty string can misread an args object that was never filled in.
		/// </summary>
		public string Description { get { return _Description; } }
	}

}
