using System;

namespace nsoftware.IPWorksEDI {
	#region X12translatorEndFunctionalGroupEventArgs
	/// <summary>
	/// Read-only event data for the end of a functional group (GE segment). Fields are internal so
	/// only this assembly fills them before raising the event; handlers cannot change them.
	/// </summary>
	public class X12translatorEndFunctionalGroupEventArgs : EventArgs {
		/// <summary>
		/// Charset is internal and never exposed; it is kept beside the string fields of every
		/// event here except the async one, which has none.
		/// </summary>
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _ControlNumber;
		/// <summary>
		/// The control number of the functional group (GS06). This property is read-only.
		/// </summary>
		public String ControlNumber {
			get { return _ControlNumber; }
		}

		/// <summary>
		/// Count is an int while ControlNumber is a String, so leading zeros in a control number
		/// are kept as they appear in the segment.
		/// </summary>
		internal int _Count;
		/// <summary>
		/// The number of transactions contained in the functional group (GE01). This property is read-only.
		/// </summary>
		public int Count {
			get { return _Count; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorEndInterchangeEventArgs
	/// <summary>
	/// Read-only event data for the end of an interchange (IEA segment); pairs with
	/// X12translatorStartInterchangeEventArgs by control number.
	/// </summary>
	public class X12translatorEndInterchangeEventArgs : EventArgs {
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _ControlNumber;
		/// <summary>
		/// The control number of the segment (IEA02). This property is read-only.
		/// </summary>
		public String ControlNumber {
			get { return _ControlNumber; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorEndLoopEventArgs
	/// <summary>
	/// Carries no public data; a handler learns only that a loop ended and must track the loop name
	/// from X12translatorStartLoopEventArgs itself.
	/// </summary>
	public class X12translatorEndLoopEventArgs : EventArgs {
		internal String Charset;
	}
	#endregion

	#region X12translatorEndTransactionEventArgs
	public class X12translatorEndTransactionEventArgs : EventArgs {
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _ControlNumber;
		/// <summary>
		/// The control number of the transaction (SE02). This property is read-only.
		/// </summary>
		public String ControlNumber {
			get { return _ControlNumber; }
		}

		/// <summary>
		/// Count holds the segment count from SE01, unlike the group Count above, which counts
		/// transactions.
		/// </summary>
		internal int _Count;
		/// <summary>
		/// The number of segments contained in the transaction (SE01). This property is read-only.
		/// </summary>
		public int Count {
			get { return _Count; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorErrorEventArgs
	/// <summary>
	/// Read-only data for an error raised during translation; ErrorCode and Description are the
	/// only public values.
	/// </summary>
	public class X12translatorErrorEventArgs : EventArgs {
		internal String Charset;
		internal int _ErrorCode;
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		internal String _Description;
		/// <summary>
		/// A textual description of the error. This property is read-only.
		/// </summary>
		public String Description {
			get { return _Description; }
		}
	}
	#endregion

	#region X12translatorResolveSchemaEventArgs
	/// <summary>
	/// Raised when a schema is needed for a transaction; TransactionCode and StandardVersion
	/// identify which one, and the class exposes no way to return a schema.
	/// </summary>
	public class X12translatorResolveSchemaEventArgs : EventArgs {
		internal String Charset;
		/// <summary>
		/// TransactionCode is exposed as a String, so a code is not reduced to a number and leading
		/// zeros stay as given.
		/// </summary>
		internal String _TransactionCode;
		public String TransactionCode {
			get { return _TransactionCode; }
		}

		internal String _StandardVersion;
		/// <summary>
		/// The standard version ID, as specified in the interchange segment GS08. This property is read-only.
		/// </summary>
		public String StandardVersion {
			get { return _StandardVersion; }
		}
	}
	#endregion

	#region X12translatorSegmentEventArgs
	/// <summary>
	/// Read-only data for each segment read; Name comes from the schema, while Tag and FullSegment
	/// come from the input.
	/// </summary>
	public class X12translatorSegmentEventArgs : EventArgs {
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _Name;
		/// <summary>
		/// The name of the segment as described in the schema. This property is read-only.
		/// </summary>
		public String Name {
			get { return _Name; }
		}

		internal String _LoopName;
		/// <summary>
		/// The name of the loop processing. This property is read-only.
		/// </summary>
		public String LoopName {
			get { return _LoopName; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorStartFunctionalGroupEventArgs
	public class X12translatorStartFunctionalGroupEventArgs : EventArgs {
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _ControlNumber;
		/// <summary>
		/// The control number of the functional group (GS06). This property is read-only.
		/// </summary>
		public String ControlNumber {
			get { return _ControlNumber; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorStartInterchangeEventArgs
	/// <summary>
	/// Read-only event data for the start of an interchange (ISA segment).
	/// </summary>
	public class X12translatorStartInterchangeEventArgs : EventArgs {
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _ControlNumber;
		/// <summary>
		/// The control number of the segment (ISA13). This property is read-only.
		/// </summary>
		public String ControlNumber {
			get { return _ControlNumber; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorStartLoopEventArgs
	/// <summary>
	/// Carries only the loop name; the matching end event has no public data.
	/// </summary>
	public class X12translatorStartLoopEventArgs : EventArgs {
		internal String Charset;
		internal String _Name;
		public String Name {
			get { return _Name; }
		}

	}
	#endregion

	#region X12translatorStartTransactionEventArgs
	/// <summary>
	/// Read-only event data for the start of a transaction (ST segment); Code is the value compared
	/// with ResolveSchema's TransactionCode.
	/// </summary>
	public class X12translatorStartTransactionEventArgs : EventArgs {
		internal String Charset;
		internal String _Tag;
		public String Tag {
			get { return _Tag; }
		}

		internal String _ControlNumber;
		/// <summary>
		/// The transaction control number (ST02). This property is read-only.
		/// </summary>
		public String ControlNumber {
			get { return _ControlNumber; }
		}

		internal String _Code;
		/// <summary>
		/// The transaction code (ST01). This property is read-only.
		/// </summary>
		public String Code {
			get { return _Code; }
		}

		internal String _FullSegment;
		/// <summary>
		/// The full segment including tag name and control data. This property is read-only.
		/// </summary>
		public String FullSegment {
			get { return _FullSegment; }
		}
	}
	#endregion

	#region X12translatorWarningEventArgs
	/// <summary>
	/// Validation warning that keeps X12 error codes apart by level: technical (IK305), segment
	/// (IK304) and element (IK403), so each can be copied into an acknowledgment without remapping.
	/// </summary>
	public class X12translatorWarningEventArgs : EventArgs {
		internal String Charset;
		/// <summary>
		/// WarnCode is an int, while the X12 codes below are Strings and are passed on as text.
		/// </summary>
		internal int _WarnCode;
		public int WarnCode {
			get { return _WarnCode; }
		}

		internal String _Message;
		/// <summary>
		/// A textual description of the warning. This property is read-only.
		/// </summary>
		public String Message {
			get { return _Message; }
		}

		/// <summary>
		/// SegmentNumber is a plain int; this class does not say whether it counts from zero or
		/// one.
		/// </summary>
		internal int _SegmentNumber;
		public int SegmentNumber {
			get { return _SegmentNumber; }
		}

		internal String _SegmentTag;
		/// <summary>
		/// The tag name of the segment where the technical error was encountered. This property is read-only.
		/// </summary>
		public String SegmentTag {
			get { return _SegmentTag; }
		}

		internal String _TechnicalErrorCode;
		/// <summary>
		/// The X12 code for the error condition. (IK305) This property is read-only.
		/// </summary>
		public String TechnicalErrorCode {
			get { return _TechnicalErrorCode; }
		}

		internal String _SegmentErrorCode;
		/// <summary>
		/// The X12 code for the error condition. (IK304) This property is read-only.
		/// </summary>
		public String SegmentErrorCode {
			get { return _SegmentErrorCode; }
		}

		internal String _ElementErrorCode;
		/// <summary>
		/// The X12 code for the error condition. (IK403) This property is read-only.
		/// </summary>
		public String ElementErrorCode {
			get { return _ElementErrorCode; }
		}

		internal int _ElementPosition;
		/// <summary>
		/// The position of the element within the segment. This property is read-only.
		/// </summary>
		public int ElementPosition {
			get { return _ElementPosition; }
		}
	}
	#endregion

	#region X12translatorAsyncCompletedEventArgs
	/// <summary>
	/// Unlike the other event classes, this one has no Charset field; it reports only the outcome
	/// of an asynchronous operation.
	/// </summary>
	public class X12translatorAsyncCompletedEventArgs : EventArgs {
		/// <summary>
		/// ErrorCode is the only value here that tells whether the operation failed; Description
		/// carries its text.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		/// The error code of the completed operation.
		/// </summary>
		public int ErrorCode {
			get { return _ErrorCode; }
		}

		internal String _Description;
		public String Description {
			get { return _Description; }
		}
	}
	#endregion

}
