/*
 * Declares an exception type derived from IPWorksEDIException whose constructors pass a message,
 * an inner exception or an engine exception on to the base class.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;





namespace nsoftware.IPWorksEDI {
public class IPWorksEDIVdavalidatorException : IPWorksEDIException {
    public IPWorksEDIVdavalidatorException() { }
    public IPWorksEDIVdavalidatorException(String msg) : base(msg) { } 
    public IPWorksEDIVdavalidatorException(String msg, Exception e) : base(msg, e) { }
    /// <summary>
    /// Internal, so only code inside this assembly can build one from an engine exception.
    /// </summary>
    internal IPWorksEDIVdavalidatorException(Ibe200.Database.EngineException e) : base(e) { }
}
}
