using System;
#if !ADONLY
using System.ComponentModel;
#endif

namespace nsoftware.IPWorksEDI{
	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator EndFunctionalGroup event.
	/// </summary>
	public class TradacomstranslatorEndFunctionalGroupEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal int _Count;
		internal string _FullSegment;

		/// <summary>
		///		<para>Tag of ending group segment.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>Control Number of ending group segment.</para>
		/// </summary>
		public string ControlNumber{
			get { return _ControlNumber; }
		}

		/// <summary>
		///		<para>Count of sets within the group.</para>
		/// </summary>
		public int Count{
			get { return _Count; }
		}

		/// <summary>
		///		<para>Full group segment including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorEndFunctionalGroupEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator EndInterchange event.
	/// </summary>
	public class TradacomstranslatorEndInterchangeEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;

		/// <summary>
		///		<para>Tag of ending interchange segment.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>Control Number of ending interchange segment.</para>
		/// </summary>
		public string ControlNumber{
			get { return _ControlNumber; }
		}

		/// <summary>
		///		<para>Full interchange segment including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorEndInterchangeEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator EndLoop event.
	/// </summary>
	public class TradacomstranslatorEndLoopEventArgs : EventArgs{
		internal string Charset;

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorEndLoopEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator EndTransaction event.
	/// </summary>
	public class TradacomstranslatorEndTransactionEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal int _Count;
		internal string _FullSegment;

		/// <summary>
		///		<para>Tag of ending set segment.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>Control Number of ending set segment.</para>
		/// </summary>
		public string ControlNumber{
			get { return _ControlNumber; }
		}

		/// <summary>
		///		<para>Number of segments within the set.</para>
		/// </summary>
		public int Count{
			get { return _Count; }
		}

		/// <summary>
		///		<para>Full set segment including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorEndTransactionEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator Error event.
	/// </summary>
	public class TradacomstranslatorErrorEventArgs : EventArgs{
		internal string Charset;
		internal int _ErrorCode;
		internal string _Description;

		/// <summary>
		///		<para>Code of the error.</para>
		/// </summary>
		public int ErrorCode{
			get { return _ErrorCode; }
		}

		/// <summary>
		///		<para>Description corresponding to the code.</para>
		/// </summary>
		public string Description{
			get { return _Description; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorErrorEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator ResolveSchema event.
	/// </summary>
	public class TradacomstranslatorResolveSchemaEventArgs : EventArgs{
		internal string Charset;
		internal string _TransactionCode;
		internal string _StandardVersion;

		/// <summary>
		///		<para>The transaction code.</para>
		/// </summary>
		public string TransactionCode{
			get { return _TransactionCode; }
		}

		/// <summary>
		///		<para>The standard version.</para>
		/// </summary>
		public string StandardVersion{
			get { return _StandardVersion; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorResolveSchemaEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator Segment event.
	/// </summary>
	public class TradacomstranslatorSegmentEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _Name;
		internal string _LoopName;
		internal string _FullSegment;

		/// <summary>
		///		<para>The segment tag.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>The segment's name.</para>
		/// </summary>
		public string Name{
			get { return _Name; }
		}

		/// <summary>
		///		<para>The name of the loop the segment is in.</para>
		/// </summary>
		public string LoopName{
			get { return _LoopName; }
		}

		/// <summary>
		///		<para>The full segment, including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorSegmentEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator StartFunctionalGroup event.
	/// </summary>
	public class TradacomstranslatorStartFunctionalGroupEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;

		/// <summary>
		///		<para>Tag of beginning group segment.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>Control Number of beginning group segment.</para>
		/// </summary>
		public string ControlNumber{
			get { return _ControlNumber; }
		}

		/// <summary>
		///		<para>Full group segment including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorStartFunctionalGroupEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator StartInterchange event.
	/// </summary>
	public class TradacomstranslatorStartInterchangeEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;

		/// <summary>
		///		<para>Tag of beginning interchange segment.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>Control Number of beginning interchange segment.</para>
		/// </summary>
		public string ControlNumber{
			get { return _ControlNumber; }
		}

		/// <summary>
		///		<para>Full interchange segment including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorStartInterchangeEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator StartLoop event.
	/// </summary>
	public class TradacomstranslatorStartLoopEventArgs : EventArgs{
		internal string Charset;
		internal string _Name;

		/// <summary>
		///		<para>Name of the starting loop as defined in the current schema.</para>
		/// </summary>
		public string Name{
			get { return _Name; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorStartLoopEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator StartTransaction event.
	/// </summary>
	public class TradacomstranslatorStartTransactionEventArgs : EventArgs{
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _Code;
		internal string _FullSegment;

		/// <summary>
		///		<para>Tag of beginning set segment.</para>
		/// </summary>
		public string Tag{
			get { return _Tag; }
		}

		/// <summary>
		///		<para>Control Number of beginning set segment.</para>
		/// </summary>
		public string ControlNumber{
			get { return _ControlNumber; }
		}

		/// <summary>
		///		<para>Identifier code for the set.</para>
		/// </summary>
		public string Code{
			get { return _Code; }
		}

		/// <summary>
		///		<para>Full set segment including all elements and delimiters.</para>
		/// </summary>
		public string FullSegment{
			get { return _FullSegment; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorStartTransactionEventArgs() { }
	}

	/// <summary>
	///		The set of parameters passed to the TradacomsTranslator Warning event.
	/// </summary>
	public class TradacomstranslatorWarningEventArgs : EventArgs{
		internal string Charset;
		internal int _WarnCode;
		internal string _Message;
		internal int _SegmentNumber;
		internal string _SegmentTag;
		internal string _TechnicalErrorCode;
		internal string _SegmentErrorCode;
		internal string _ElementErrorCode;
		internal int _ElementPosition;

		/// <summary>
		///		<para>The code of the warning.</para>
		/// </summary>
		public int WarnCode{
			get { return _WarnCode; }
		}

		/// <summary>
		///		<para>Description of the error.</para>
		/// </summary>
		public string Message{
			get { return _Message; }
		}

		/// <summary>
		///		<para>Sequence of the segment with the error.</para>
		/// </summary>
		public int SegmentNumber{
			get { return _SegmentNumber; }
		}

		/// <summary>
		///		<para>Tag of the segment with the error.</para>
		/// </summary>
		public string SegmentTag{
			get { return _SegmentTag; }
		}

		/// <summary>
		///		<para>Error code from the technical level.</para>
		/// </summary>
		public string TechnicalErrorCode{
			get { return _TechnicalErrorCode; }
		}

		/// <summary>
		///		<para>Error code from the segment level.</para>
		/// </summary>
		public string SegmentErrorCode{
			get { return _SegmentErrorCode; }
		}

		/// <summary>
		///		<para>Error code from the element level.</para>
		/// </summary>
		public string ElementErrorCode{
			get { return _ElementErrorCode; }
		}

		/// <summary>
		///		<para>Position of the element with the error.</para>
		/// </summary>
		public int ElementPosition{
			get { return _ElementPosition; }
		}

		/// <summary>
		///		<para>Default constructor.</para>
		/// </summary>
		public TradacomstranslatorWarningEventArgs() { }
	}


	/// <summary>
	///		The set of parameters passed to the Tradacomstranslator AsyncCompleted event.
	/// </summary>
	public class TradacomstranslatorAsyncCompletedEventArgs : EventArgs {
		internal int _ErrorCode;
		internal string _Description;

		public int ErrorCode {
			get { return _ErrorCode; }
		}

		public string Description {
			get { return _Description; }
		}

		public TradacomstranslatorAsyncCompletedEventArgs() { }

	}
}
