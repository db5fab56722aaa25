/*
 * Exception type for the EDIFACT validator; each constructor passes its arguments straight to the
 * IPWorksEDIException base.
 */
using Ibe200.Database;
using System;
namespace nsoftware.IPWorksEDI {
public class IPWorksEDIEdifactvalidatorException : IPWorksEDIException {

  public IPWorksEDIEdifactvalidatorException() : base() {}

  public IPWorksEDIEdifactvalidatorException(string msg)
  : 	base(msg) {}

  public IPWorksEDIEdifactvalidatorException(string msg, Exception e)
  : 	base(msg, e) {}

  /// <summary>
  /// Internal, so only code in this assembly can build one from an EngineException.
  /// </summary>
  internal IPWorksEDIEdifactvalidatorException(EngineException e) : base(e) {}
}

}
