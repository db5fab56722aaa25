using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Closing interchange data, exposed read-only; the fields are filled internally before the
	/// handler sees the instance.
	/// </summary>
	public class VdareaderEndInterchangeEventArgs : EventArgs
	{		
		/// <summary>
		/// No property reads Charset here.
		/// </summary>
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;

	/// <summary>This is the ISA/UNB segment tag for the interchange, e.g. "ISA" or "UNB".</summary>
	
	public string Tag
	{
		get { return _Tag; }
	}

	/// <summary>This is the control number of the interchange segment.</summary>
	
	public string ControlNumber
	{
		get { return _ControlNumber; }
	}

	/// <summary>This is the full segment in &lt;element&gt;-&lt;subelement&gt; form. </summary>
	
	public string FullSegment
	{
		get { return _FullSegment; }
	}
	
	
	
	
	/// <summary>Creates a new instance of VdareaderEndInterchangeEventArgs.</summary>
	public VdareaderEndInterchangeEventArgs(){}
	}
}
