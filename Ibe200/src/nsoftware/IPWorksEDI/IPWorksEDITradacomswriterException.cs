using System;
using Ibe200.Database;


namespace nsoftware.IPWorksEDI {
     /// <summary>
  /// This exception is thrown when errors occur with the <b>Tradacomswriter</b> class.
  ///
  /// This exception is thrown when the Tradacoms writer encounters an error. Such an error
  /// could be invalid or insufficient data.
  /// </summary>
  public class IPWorksEDITradacomswriterException:IPWorksEDIException {

    public IPWorksEDITradacomswriterException() : base() {}

    /// <summary>
    /// Use when only a message describes the bad or missing data.
    /// </summary>
    public IPWorksEDITradacomswriterException(string msg) : base(msg) {}

    /// <summary>
    /// Keeps the original failure as the inner exception, so callers can see its cause alongside
    /// the writer error.
    /// </summary>
    public IPWorksEDITradacomswriterException(string msg, Exception e) : base(msg, e){}


    /// <summary>Wraps an engine exception into an IPWorksEDITradacomswriterException.</summary>
    internal IPWorksEDITradacomswriterException(EngineException e) : base(e){}
  }
}
