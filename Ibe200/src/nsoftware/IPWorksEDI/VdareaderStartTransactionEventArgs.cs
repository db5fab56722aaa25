using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Opening transaction data; Code gives the transaction set type, which the end event lacks.
	/// </summary>
	public class VdareaderStartTransactionEventArgs : EventArgs
	{		
		internal string Charset;
		internal string _Tag;
		internal string _ControlNumber;
		/// <summary>
		/// A string, so codes keep their exact text as read.
		/// </summary>
		internal string _Code;
		internal string _FullSegment;

	/// <summary>This is the ST/UNH segment tag for the transaction, e.g. "ST" or "UNH".</summary>
	
	public string Tag
	{
		get { return _Tag; }
	}

	/// <summary>This is the control number of the transaction segment.</summary>
	
	public string ControlNumber
	{
		get { return _ControlNumber; }
	}

	/// <summary>This is the type of transaction set.</summary>
	
	public string Code
	{
		get { return _Code; }
	}

	/// <summary>This is the full segment in &lt;element&gt;-&lt;subelement&gt; form. </summary>
	
	public string FullSegment
	{
		get { return _FullSegment; }
	}
	
	
	
	
	/// <summary>Creates a new instance of VdareaderStartTransactionEventArgs.</summary>
	public VdareaderStartTransactionEventArgs(){}
	}
}
