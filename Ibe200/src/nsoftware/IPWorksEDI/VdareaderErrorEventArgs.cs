using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// ErrorCode and Description are both read-only and reach handlers unchanged from the internal
	/// fields.
	/// </summary>
	public class VdareaderErrorEventArgs : EventArgs
	{		
		internal string Charset;
		/// <summary>
		/// An int defaulting to 0 when unset.
		/// </summary>
		internal int _ErrorCode;
		internal string _Description;

	/// <summary>An error code indicating the type of error.</summary>
	
	public int ErrorCode
	{
		get { return _ErrorCode; }
	}

	///<summary>A description of the error.</summary>
	
	public string Description
	{
		get { return _Description; }
	}
	
	
	/// <summary>Creates a new instance of VdareaderErrorEventArgs.</summary>
	public VdareaderErrorEventArgs(){}
	}
}
