/*
 * Exception type whose constructors pass a message, inner exception or engine exception straight
 * to the IPWorksEDIException base.
 */
using System;

namespace nsoftware.IPWorksEDI {
public class IPWorksEDIRnifsenderException : IPWorksEDIException {
  public IPWorksEDIRnifsenderException() : base() { }

  public IPWorksEDIRnifsenderException(string msg) : base(msg) { }

  public IPWorksEDIRnifsenderException(string msg, System.Exception e) : base(msg, e) { }
  /// <summary>
  /// Being internal, only this assembly can wrap an engine exception this way.
  /// </summary>
  internal IPWorksEDIRnifsenderException(Ibe200.Database.EngineException e) : base(e) { }
}
}
