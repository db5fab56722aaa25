using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Holds the closing GS/UNG data; every property is read-only, so values are set only through
	/// the internal fields before the event is raised.
	/// </summary>
	public class VdareaderEndFunctionalGroupEventArgs : EventArgs
	{		
		/// <summary>
		/// Charset is kept per instance but no property in this class reads it.
		/// </summary>
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		/// <summary>
		/// Number of transaction sets in the group; it stays 0 unless set internally.
		/// </summary>
		internal int _Count;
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

	/// <summary>This is the number of transaction sets in the functional group</summary>
	
	public int Count
	{
		get { return _Count; }
	}

	/// <summary>This is the full segment in &lt;element&gt;-&lt;subelement&gt; form. </summary>
	
	public string FullSegment
	{
		get { return _FullSegment; }
	}
	
	
	
	
	/// <summary>Creates a new instance of VdareaderEndFunctionalGroupEventArgs.</summary>
	public VdareaderEndFunctionalGroupEventArgs(){}
	}
}
