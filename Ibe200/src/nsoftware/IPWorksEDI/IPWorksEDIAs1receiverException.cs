/*
 * Exception type for this receiver component; its constructors pass straight to
 * IPWorksEDIException, and the internal one takes an engine exception's message and code.
 */
using System;

namespace nsoftware.IPWorksEDI {
public  class IPWorksEDIAs1receiverException : IPWorksEDIException
{

  public IPWorksEDIAs1receiverException() : base() {}

  public IPWorksEDIAs1receiverException(string msg) : base(msg) {}

  public IPWorksEDIAs1receiverException(string msg, Exception e) : base(msg, e) {}
  
  internal IPWorksEDIAs1receiverException(Ibe200.Database.EngineException e) : base(e) {}
}
}
