using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Gives the transaction code and version a handler needs to pick a schema; both are read-only.
	/// </summary>
	public class VdareaderResolveSchemaEventArgs : EventArgs
	{		
		internal string Charset;
		internal string _TransactionCode;
		/// <summary>
		/// Held as a string, so a version like 4010 keeps its exact text.
		/// </summary>
		internal string _StandardVersion;

	/// <summary>The transaction code. For example, 270 for a healthcare X12N 270 transaction.</summary>
	
	public string TransactionCode
	{
		get { return _TransactionCode; }
	}

	/// <summary>The X12 standard version, e.g. 4010.</summary>
	
	public string StandardVersion
	{
		get { return _StandardVersion; }
	}
	
	
	
	/// <summary>Creates a new instance of VdareaderResolveSchemaEventArgs.</summary>
	public VdareaderResolveSchemaEventArgs(){}
	}
}
