/*
 * Exception subclass whose four constructors all pass their arguments unchanged to the
 * IPWorksEDIException base.
 */
using System;
namespace nsoftware.IPWorksEDI {
public class IPWorksEDIMllpserverException : nsoftware.IPWorksEDI.IPWorksEDIException {
public IPWorksEDIMllpserverException() : base() {}
public IPWorksEDIMllpserverException(string msg) : base(msg) {}
public IPWorksEDIMllpserverException(string msg, System.Exception e) : base(msg, e) {}
/// <summary>
/// Internal, so only this assembly can wrap an EngineException this way.
/// </summary>
internal IPWorksEDIMllpserverException(Ibe200.Database.EngineException e) : base(e) {}
}
}
