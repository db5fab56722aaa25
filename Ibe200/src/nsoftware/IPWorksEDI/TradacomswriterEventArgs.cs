/*
 * Event argument classes carry error, output, warning and async-completion data from the writer to
 * handlers, each exposing read-only properties over internal fields that code in the same assembly
 * must set after the empty constructor runs.
 */
using System;

namespace nsoftware.IPWorksEDI {
	public class TradacomswriterErrorEventArgs : System.EventArgs {
		internal string Charset;
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; }  }
		internal string _Description;
		public string Description { get { return _Description; }  }
		public TradacomswriterErrorEventArgs() {}
	}

	public class TradacomswriterOutputEventArgs : System.EventArgs {
		internal string Charset;
		internal byte[] _OutputDataB;
		public byte[] OutputDataB { get { return _OutputDataB; }  }
		/// <summary>
		/// OutputData decodes OutputDataB with Charset on every read, so each access converts
		/// again, while OutputDataB keeps the raw bytes.
		/// </summary>
		public string OutputData { 
			get { return Core.TextConverter.BytesToString(OutputDataB, Charset); }
		 }
		public TradacomswriterOutputEventArgs() {}
	}

	public class TradacomswriterWarningEventArgs : System.EventArgs {
		internal string Charset;
		internal int _WarnCode;
		public int WarnCode { get { return _WarnCode; }  }
		internal string _Message;
		public string Message { get { return _Message; }  }
		/// <summary>
		/// Besides code and message, a warning carries location details: segment number and tag,
		/// plus element position, with error codes held as strings.
		/// </summary>
		internal int _SegmentNumber;
		public int SegmentNumber { get { return _SegmentNumber; }  }
		internal string _SegmentTag;
		public string SegmentTag { get { return _SegmentTag; }  }
		internal string _SegmentErrorCode;
		public string SegmentErrorCode { get { return _SegmentErrorCode; }  }
		internal string _ElementErrorCode;
		public string ElementErrorCode { get { return _ElementErrorCode; }  }
		internal int _ElementPosition;
		public int ElementPosition { get { return _ElementPosition; }  }
		public TradacomswriterWarningEventArgs() {}
	}

	/// <summary>
	/// Unlike the other classes, completion arguments hold no Charset field.
	/// </summary>
	public class TradacomswriterAsyncCompletedEventArgs : System.EventArgs {
		internal int _ErrorCode;
		public int ErrorCode { get { return _ErrorCode; }  }
		internal string _Description;
		public string Description { get { return _Description; }  }
		public TradacomswriterAsyncCompletedEventArgs() {}
	}
}
