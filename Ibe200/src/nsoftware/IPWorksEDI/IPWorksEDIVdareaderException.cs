/*
 * An exception type derived from IPWorksEDIException; each constructor passes its message, inner
 * exception or engine exception straight to the base.
 */
using System;

namespace nsoftware.IPWorksEDI {
public class IPWorksEDIVdareaderException : IPWorksEDIException {
  public IPWorksEDIVdareaderException() {}
  public IPWorksEDIVdareaderException(string msg) : base(msg) {}
  public IPWorksEDIVdareaderException(string msg, Exception e) : base(msg, e) {}

  /// <summary>
  /// Internal, so only code in this assembly can build one from an EngineException.
  /// </summary>
  internal IPWorksEDIVdareaderException(Ibe200.Database.EngineException e) : base(e) { }
}
}
