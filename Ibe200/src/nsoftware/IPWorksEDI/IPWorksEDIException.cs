/*
 * Base exception that keeps an engine exception's numeric code, exposed through Code, but hands
 * the base class the first non-engine cause as its inner exception.
 */
using System;

namespace nsoftware.IPWorksEDI {
public  class IPWorksEDIException : Exception {
  private static Exception GetOriginalException(Exception e)
  {
  // Walks down through nested EngineExceptions, so the result is the first inner exception of
  // another type, or null.
  while (e != null && e is Ibe200.Database.EngineException)
  {
    e = e.InnerException;
  }
  return e;
  }

  /// <summary>
  /// Stays -1 unless the constructor is given an EngineException.
  /// </summary>
  private int code = -1;

  public IPWorksEDIException() {}

  public IPWorksEDIException(string msg) : this(msg, null) {}

  internal IPWorksEDIException(Ibe200.Database.EngineException e) : this(e.GetDescription(), e) {}

  public IPWorksEDIException(string msg, Exception e) : base(msg, GetOriginalException(e))
  {
  if (e != null && e is Ibe200.Database.EngineException) {
    code = ((Ibe200.Database.EngineException)e).GetCode();
  }
}

  public int Code {
    get {
      return code;
    }
  }

}
}
