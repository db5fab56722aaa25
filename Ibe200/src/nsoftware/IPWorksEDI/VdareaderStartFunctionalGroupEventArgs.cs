using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Opening group data; unlike the end event it carries no Count.
	/// </summary>
	public class VdareaderStartFunctionalGroupEventArgs : EventArgs
	{		
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		/// <summary>
		/// Holds the whole beginning group segment as read.
		/// </summary>
		internal string _FullSegment;

	/// <summary>This is the GS/UNG segment tag for the functional group, e.g. "GS" or "UNG".</summary>
	
	public string Tag
	{
		get { return _Tag; }
	}

	/// <summary>This is the control number of the segment.</summary>
	
	public string ControlNumber
	{
		get { return _ControlNumber; }
	}

	/// <summary>This is the full beginning group segment in &lt;element&gt;-&lt;subelement&gt; form. </summary>
	
	public string FullSegment
	{
		get { return _FullSegment; }
	}
	
	
	
	
	/// <summary>Creates a new instance of VdareaderStartFunctionalGroupEventArgs.</summary>
	public VdareaderStartFunctionalGroupEventArgs(){}
	}
}
