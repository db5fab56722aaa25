using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Carries no loop data, only the event signal; handlers get nothing beyond that.
	/// </summary>
	public class VdareaderEndLoopEventArgs : EventArgs
	{		
		internal string Charset;
		
	
	
	
	
	/// <summary>Creates a new instance of VdareaderEndLoopEventArgs.</summary>
	public VdareaderEndLoopEventArgs(){}
	}
}
