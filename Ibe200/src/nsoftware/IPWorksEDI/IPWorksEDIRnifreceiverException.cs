/*
 * Exception type derived from IPWorksEDIException whose constructors all pass their arguments
 * straight to the base class, adding no state.
 */
using System;
using INNER = Ibe200.Database;
namespace nsoftware.IPWorksEDI {
  public class IPWorksEDIRnifreceiverException:IPWorksEDIException {

    #region LIFECYCLE

    public IPWorksEDIRnifreceiverException() : base() { }

    public IPWorksEDIRnifreceiverException(string msg) : base(msg) { }

    public IPWorksEDIRnifreceiverException(string msg, Exception e) : base(msg, e) { }

    /// <summary>
    /// Internal, so only this assembly can wrap an INNER.EngineException.
    /// </summary>
    internal IPWorksEDIRnifreceiverException(INNER.EngineException e) : base(e) { }

    #endregion

  }
}
