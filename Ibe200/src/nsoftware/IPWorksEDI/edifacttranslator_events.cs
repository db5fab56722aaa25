/*
 * Event-argument types that carry translator event data to handlers, one class per event plus
 * shapes for errors, warnings and async completion. Each class keeps its values in internal
 * fields, which only code in the same assembly can assign, and exposes them through get-only
 * properties, so a handler can read what it receives but not change it. Strings start as null and
 * ints as zero until the raising code fills them in. Most classes also hold an internal Charset
 * string that none of the getters return.
 */
using System;
using System.ComponentModel;
namespace nsoftware.IPWorksEDI {
	public class EdifacttranslatorEndFunctionalGroupEventArgs : EventArgs {
		/// <summary>
		/// Charset is internal with no property, so a handler outside the assembly cannot read it
		/// from this object.
		/// </summary>
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		/// <summary>
		/// Count is a plain int, so if the raising code leaves it unassigned a handler reads 0
		/// rather than an absent value.
		/// </summary>
		internal int _Count;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string ControlNumber {
			get { 
				return _ControlNumber;
			}
		}

		public int Count {
			get { 
				return _Count;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorEndFunctionalGroupEventArgs

	/// <summary>
	/// Unlike the functional-group and transaction end events, this one carries no Count field.
	/// </summary>
	public class EdifacttranslatorEndInterchangeEventArgs : EventArgs {
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string ControlNumber {
			get { 
				return _ControlNumber;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorEndInterchangeEventArgs

	/// <summary>
	/// This class has no public members, so a handler learns only that the event fired.
	/// </summary>
	public class EdifacttranslatorEndLoopEventArgs : EventArgs {
		internal string Charset;
	} // EdifacttranslatorEndLoopEventArgs

	public class EdifacttranslatorEndTransactionEventArgs : EventArgs {
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal int _Count;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string ControlNumber {
			get { 
				return _ControlNumber;
			}
		}

		public int Count {
			get { 
				return _Count;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorEndTransactionEventArgs

	/// <summary>
	/// ErrorCode and Description are both read-only here, so a handler can inspect the error but
	/// cannot alter or clear it through this object.
	/// </summary>
	public class EdifacttranslatorErrorEventArgs : EventArgs {
		internal string Charset;
		internal int _ErrorCode;
		internal string _Description;
		public int ErrorCode {
			get { 
				return _ErrorCode;
			}
		}

		public string Description {
			get { 
				return _Description;
			}
		}

	} // EdifacttranslatorErrorEventArgs

	/// <summary>
	/// Every member is get-only, so a handler has no way to return a result through this object.
	/// </summary>
	public class EdifacttranslatorResolveSchemaEventArgs : EventArgs {
		internal string Charset;
		internal string _TransactionCode;
		internal string _StandardVersion;
		public string TransactionCode {
			get { 
				return _TransactionCode;
			}
		}

		public string StandardVersion {
			get { 
				return _StandardVersion;
			}
		}

	} // EdifacttranslatorResolveSchemaEventArgs

	/// <summary>
	/// LoopName and Name are separate fields, so a handler can tell which loop a segment sits in
	/// apart from the segment's own name.
	/// </summary>
	public class EdifacttranslatorSegmentEventArgs : EventArgs {
		internal string Charset;
		internal string _Tag;
		internal string _Name;
		internal string _LoopName;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string Name {
			get { 
				return _Name;
			}
		}

		public string LoopName {
			get { 
				return _LoopName;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorSegmentEventArgs

	public class EdifacttranslatorStartFunctionalGroupEventArgs : EventArgs {
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string ControlNumber {
			get { 
				return _ControlNumber;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorStartFunctionalGroupEventArgs

	public class EdifacttranslatorStartInterchangeEventArgs : EventArgs {
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string ControlNumber {
			get { 
				return _ControlNumber;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorStartInterchangeEventArgs

	public class EdifacttranslatorStartLoopEventArgs : EventArgs {
		internal string Charset;
		internal string _Name;
		public string Name {
			get { 
				return _Name;
			}
		}

	} // EdifacttranslatorStartLoopEventArgs

	/// <summary>
	/// Of the start events, only this one adds a Code property alongside Tag and ControlNumber.
	/// </summary>
	public class EdifacttranslatorStartTransactionEventArgs : EventArgs {
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _Code;
		internal string _FullSegment;
		public string Tag {
			get { 
				return _Tag;
			}
		}

		public string ControlNumber {
			get { 
				return _ControlNumber;
			}
		}

		public string Code {
			get { 
				return _Code;
			}
		}

		public string FullSegment {
			get { 
				return _FullSegment;
			}
		}

	} // EdifacttranslatorStartTransactionEventArgs

	/// <summary>
	/// This class holds the most fields, eight values with public getters plus the internal
	/// Charset. Its int values SegmentNumber, ElementPosition and WarnCode default to 0, so a
	/// handler cannot tell from this object alone whether 0 was assigned or left unset.
	/// </summary>
	public class EdifacttranslatorWarningEventArgs : EventArgs {
		internal string Charset;
		internal int _WarnCode;
		internal string _Message;
		internal int _SegmentNumber;
		internal string _SegmentTag;
		internal string _TechnicalErrorCode;
		internal string _SegmentErrorCode;
		internal string _ElementErrorCode;
		internal int _ElementPosition;
		public int WarnCode {
			get { 
				return _WarnCode;
			}
		}

		public string Message {
			get { 
				return _Message;
			}
		}

		public int SegmentNumber {
			get { 
				return _SegmentNumber;
			}
		}

		public string SegmentTag {
			get { 
				return _SegmentTag;
			}
		}

		public string TechnicalErrorCode {
			get { 
				return _TechnicalErrorCode;
			}
		}

		public string SegmentErrorCode {
			get { 
				return _SegmentErrorCode;
			}
		}

		public string ElementErrorCode {
			get { 
				return _ElementErrorCode;
			}
		}

		public int ElementPosition {
			get { 
				return _ElementPosition;
			}
		}

	} // EdifacttranslatorWarningEventArgs

	/// <summary>
	/// This class has the same ErrorCode and Description pair as the error event args but is a
	/// separate type. It has no Charset field and derives directly from EventArgs, so the two types
	/// cannot be used interchangeably.
	/// </summary>
	public class EdifacttranslatorAsyncCompletedEventArgs : EventArgs {
		internal int _ErrorCode;
		internal string _Description;
		public int ErrorCode {
			get { 
				return _ErrorCode;
			}
		}

		public string Description {
			get { 
				return _Description;
			}
		}

	} // EdifacttranslatorAsyncCompletedEventArgs

} // nsoftware.IPWorksEDI
