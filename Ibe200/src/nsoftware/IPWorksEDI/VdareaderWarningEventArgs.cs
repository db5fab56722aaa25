using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Warning data with acknowledgement details; the three error codes are strings while
	/// SegmentNumber and ElementPosition are ints.
	/// </summary>
	public class VdareaderWarningEventArgs : EventArgs
	{		
		internal string Charset;
		internal int _WarnCode;
		internal string _Message;
		/// <summary>
		/// Serial number of the offending segment; it defaults to 0 when unset.
		/// </summary>
		internal int _SegmentNumber;
		internal string _SegmentTag;
		/// <summary>
		/// Technical, segment and element error codes are kept as separate strings so each level
		/// can be reported on its own.
		/// </summary>
		internal string _TechnicalErrorCode;
		internal string _SegmentErrorCode;
		internal string _ElementErrorCode;
		/// <summary>
		/// Position of the invalid element in the segment; it defaults to 0 when unset.
		/// </summary>
		internal int _ElementPosition;

	/// <summary>A warning code indicating the warning encountered.</summary>
	
	public int WarnCode
	{
		get { return _WarnCode; }
	}

	///<summary>A description of the warning.</summary>
	
	public string Message
	{
		get { return _Message; }
	}

	/// <summary>The serial number of the segment that caused the warning.</summary>
	
	public int SegmentNumber
	{
		get { return _SegmentNumber; }
	}

	/// <summary>This is the tag of the segment that caused the warning.</summary>
	
	public string SegmentTag
	{
		get { return _SegmentTag; }
	}

	/// <summary>This is the technical error code.</summary>
	
	public string TechnicalErrorCode
	{
		get { return _TechnicalErrorCode; }
	}

	/// <summary>This is the segment error code.</summary>
	
	public string SegmentErrorCode
	{
		get { return _SegmentErrorCode; }
	}

	/// <summary>This is the element error code.</summary>
	
	public string ElementErrorCode
	{
		get { return _ElementErrorCode; }
	}

	/// <summary>This is the position of the invalid element in the segment.</summary>
	
	public int ElementPosition
	{
		get { return _ElementPosition; }
	}
	
	
	/// <summary>Creates a new instance of VdareaderWarningEventArgs.</summary>
	public VdareaderWarningEventArgs(){}
	}
}
