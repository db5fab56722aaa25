using System;

namespace nsoftware.IPWorksEDI{
	/// <summary>
	/// Only the loop name is exposed; the matching end event carries none.
	/// </summary>
	public class VdareaderStartLoopEventArgs : EventArgs
	{		
		internal string Charset;
		/// <summary>
		/// Stays null unless assigned internally.
		/// </summary>
		internal string _Name;

	/// <summary>This is the name of the loop.</summary>
	
	public string Name
	{
		get { return _Name; }
	}
	
	
	
	/// <summary>Creates a new instance of VdareaderStartLoopEventArgs.</summary>
	public VdareaderStartLoopEventArgs(){}
	}
}
