/*
 * An exception for the X12 translator whose constructors all pass their arguments straight to
 * IPWorksEDIException, adding no state.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {

	#pragma warning disable CS1591
	public class IPWorksEDIX12translatorException : IPWorksEDIException {
		public IPWorksEDIX12translatorException() : base() { }
	  public IPWorksEDIX12translatorException(String msg) : base(msg) { }
	  public IPWorksEDIX12translatorException(String msg, Exception e) : base(msg, e) { }
	  /// <summary>
	  /// Internal, so only code in this assembly can create one from an EngineException.
	  /// </summary>
	  internal IPWorksEDIX12translatorException(EngineException e) : base(e) { }
	}
  #pragma warning restore CS1591
}
