/*
 * Declares an exception derived from IPWorksEDIException whose four constructors pass their
 * arguments unchanged to matching base constructors.
 */
using System;

namespace nsoftware.IPWorksEDI {
// Exception for IPWorksEDIEdifacttranslatorException
public class IPWorksEDIEdifacttranslatorException : IPWorksEDIException {
  public IPWorksEDIEdifacttranslatorException() : base() { }
  public IPWorksEDIEdifacttranslatorException(string msg) : base(msg) { }
  public IPWorksEDIEdifacttranslatorException(string msg, Exception e) : base(msg, e) { }
  /// <summary>
  /// Internal, so only code in this assembly can build one from an EngineException.
  /// </summary>
  internal IPWorksEDIEdifacttranslatorException(Ibe200.Database.EngineException e) : base(e) { }
}
} // end namespace nsoftware.IPWorksEDI
