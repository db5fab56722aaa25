using System;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Carries an error's code and text to handlers; the fields are internal, so only this assembly
	/// fills them and handlers see read-only properties.
	/// </summary>
	public class EdifactwriterErrorEventArgs : EventArgs{

		internal string Charset;

		internal int _ErrorCode;
		internal string _Description;

		public int ErrorCode{
			get{return _ErrorCode;}
		}
		
		public string Description{
			get{return _Description;}
		}
		
		public EdifactwriterErrorEventArgs(){}
	}
	
	public class EdifactwriterOutputEventArgs : EventArgs{

		internal string Charset;

		/// <summary>
		/// Raw output bytes, from which OutputData is derived.
		/// </summary>
		internal byte[] _OutputDataB;
		
		public byte[] OutputDataB{
			get{return _OutputDataB;}
		}
		/// <summary>
		/// Decodes OutputDataB with Charset on every read, so the string is rebuilt each time; use
		/// OutputDataB for the raw bytes.
		/// </summary>
		public string OutputData{
			get{return Core.TextConverter.BytesToString(OutputDataB, Charset);}
		}
		public EdifactwriterOutputEventArgs(){}
	}
	
	/// <summary>
	/// Pairs the warning code and message with where it arose: segment number and tag, element
	/// position, and segment- and element-level error codes.
	/// </summary>
	public class EdifactwriterWarningEventArgs : EventArgs{

		internal string Charset;

		internal int _WarnCode;
		internal string _Message;
		internal int _SegmentNumber;
		internal string _SegmentTag;
		internal string _SegmentErrorCode;
		internal string _ElementErrorCode;
		internal int _ElementPosition;

		public int WarnCode{
			get{return _WarnCode;}
		}
		
		public string Message{
			get{return _Message;}
		}
		
		public int SegmentNumber{
			get{return _SegmentNumber;}
		}
		
		public string SegmentTag{
			get{return _SegmentTag;}
		}
		
		public string SegmentErrorCode{
			get{return _SegmentErrorCode;}
		}
		
		public string ElementErrorCode{
			get{return _ElementErrorCode;}
		}
		
		public int ElementPosition{
			get{return _ElementPosition;}
		}
		
		public EdifactwriterWarningEventArgs(){}
	}
	
	/// <summary>
	/// Same code and description pair as the error arguments, but with no Charset field.
	/// </summary>
	public class EdifactwriterAsyncCompletedEventArgs : EventArgs{

		internal int _ErrorCode;
		internal string _Description;

		public int ErrorCode{
			get{return _ErrorCode;}
		}
		
		public string Description{
			get{return _Description;}
		}
		
		public EdifactwriterAsyncCompletedEventArgs(){}
	}
}
