using System;

namespace nsoftware.IPWorksEDI{
  /// <summary>
  /// The exception that is thrown when an error occurs in IPWorksEDICertmgr
  /// </summary>
  public class IPWorksEDICertmgrException : IPWorksEDIException
  {
    /// <summary>Default constructor.</summary>
    public IPWorksEDICertmgrException() : base() { }

    /// <summary>
    /// Simple constructor
    /// </summary>
    /// <param name="msg">A message describing why the exception was thrown</param>
    public IPWorksEDICertmgrException(String msg) : base(msg) { }

    /// <summary>
    /// Simple constructor
    /// </summary>
    /// <param name="msg">A message describing why the exception was thrown</param>
    /// <param name="e">The underlying exception</param>
    public IPWorksEDICertmgrException(String msg, Exception e) : base(msg, e) { }

    /// <summary>
    /// Internal so that only code inside this assembly can build the exception from an engine
    /// error; the engine exception is handed unchanged to the base constructor.
    /// </summary>
    internal IPWorksEDICertmgrException(global::Ibe200.Database.EngineException e) : base(e) { }
  }
}
