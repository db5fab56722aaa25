using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Raised per segment; FullSegment carries the raw content while Tag and Name identify it.
	/// </summary>
	public class VdareaderSegmentEventArgs : EventArgs
	{		
		internal string Charset;
		internal string _Tag;
		internal string _Name;
		/// <summary>
		/// Names the loop that holds the segment; it stays null if never assigned.
		/// </summary>
		internal string _LoopName;
		internal string _FullSegment;

	/// <summary>This is the segment tag.</summary>
	
	public string Tag
	{
		get { return _Tag; }
	}

	/// <summary>This is a description of the segment.</summary>
	
	public string Name
	{
		get { return _Name; }
	}

	/// <summary>This is the name of the loop that the segment belongs to.</summary>
	
	public string LoopName
	{
		get { return _LoopName; }
	}

	/// <summary>This is the full segment in &lt;element&gt;-&lt;subelement&gt; form. </summary>
	
	public string FullSegment
	{
		get { return _FullSegment; }
	}
	
	
	
	
	/// <summary>Creates a new instance of VdareaderSegmentEventArgs.</summary>
	public VdareaderSegmentEventArgs(){}
	}
}
