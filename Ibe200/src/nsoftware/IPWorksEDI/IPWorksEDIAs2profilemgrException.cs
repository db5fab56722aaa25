/*
 * Declares an IPWorksEDIException subclass whose constructors pass a message, an inner exception
 * or an engine exception straight to the base.
 */
namespace nsoftware.IPWorksEDI {
  using System;

  public class IPWorksEDIAs2profilemgrException : IPWorksEDIException {
    public IPWorksEDIAs2profilemgrException() {
    }
    
    public IPWorksEDIAs2profilemgrException(String msg) : base(msg) {
    }
    
    public IPWorksEDIAs2profilemgrException(String msg, Exception e) : base(msg, e) {
    }
    
    /// <summary>
    /// Internal, so only code in this assembly can wrap an engine exception.
    /// </summary>
    internal IPWorksEDIAs2profilemgrException(Ibe200.Database.EngineException e) : base(e) {
    }
  }
}
