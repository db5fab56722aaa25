/*
 * Subclass of IPWorksEDIException whose constructors each pass their arguments unchanged to the
 * matching base constructor.
 */
using System;
using Ibe200.Database;


namespace nsoftware.IPWorksEDI {
  public class IPWorksEDIEdifactreaderException : IPWorksEDIException{

    public IPWorksEDIEdifactreaderException() : base() {
    }

    public IPWorksEDIEdifactreaderException(string msg) : base(msg){
    }

    public IPWorksEDIEdifactreaderException(string msg, Exception e) : base(msg, e){
    }

    /// <summary>
    /// Internal, so only code in this assembly can wrap an EngineException.
    /// </summary>
    internal IPWorksEDIEdifactreaderException(EngineException e) : base(e){
    }
  }
}
