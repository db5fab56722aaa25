using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Reports the outcome of asynchronous work; unlike the other event classes it has no Charset
	/// field.
	/// </summary>
	public class VdareaderAsyncCompletedEventArgs : EventArgs
	{		
		internal int _ErrorCode;
		internal string _Description;

	/// <summary>Indicates the outcome of the operation.</summary>
	
	public int ErrorCode
	{
		get { return _ErrorCode; }
	}

	/// <summary>A description of the outcome of the operation.</summary>
	
	public string Description
	{
		get { return _Description; }
	}
	
	
	/// <summary>Creates a new instance of VdareaderAsyncCompletedEventArgs.</summary>
	public VdareaderAsyncCompletedEventArgs(){}
	}
}
