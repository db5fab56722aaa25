using System;

namespace nsoftware.IPWorksEDI {
public class IPWorksEDIAs4serverException : IPWorksEDIException {
  public IPWorksEDIAs4serverException() : base() {}
  public IPWorksEDIAs4serverException(String msg) : base(msg) {}
  public IPWorksEDIAs4serverException(String msg, System.Exception e) : base(msg, e) {}
  /// <summary>
  /// Internal, so only code inside this library can wrap an Ibe200.Database.EngineException this way.
  /// </summary>
  internal IPWorksEDIAs4serverException(Ibe200.Database.EngineException e) : base(e) {}
} // end class IPWorksEDIAs4serverException
} // end namespace nsoftware.IPWorksEDI
