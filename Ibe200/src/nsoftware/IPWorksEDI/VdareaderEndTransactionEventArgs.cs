using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Closing ST/UNH data; Count here counts segments, not transaction sets as in the group end
	/// event.
	/// </summary>
	public class VdareaderEndTransactionEventArgs : EventArgs
	{		
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		/// <summary>
		/// Defaults to 0 if never assigned.
		/// </summary>
		internal int _Count;
		internal string _FullSegment;

	/// <summary>This is the ST/UNH segment tag for the transaction, e.g. "ST" or "UNH".</summary>
	
	public string Tag
	{
		get { return _Tag; }
	}

	/// <summary>This is the control number of the segment.</summary>
	
	public string ControlNumber
	{
		get { return _ControlNumber; }
	}

	/// <summary>This is the count of segments in the transaction.</summary>
	
	public int Count
	{
		get { return _Count; }
	}

	/// <summary>This is the full segment in &lt;element&gt;-&lt;subelement&gt; form. </summary>
	
	public string FullSegment
	{
		get { return _FullSegment; }
	}
	
	
	
	
	/// <summary>Creates a new instance of VdareaderEndTransactionEventArgs.</summary>
	public VdareaderEndTransactionEventArgs(){}
	}
}
