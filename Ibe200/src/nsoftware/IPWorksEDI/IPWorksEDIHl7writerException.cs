using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
/// <summary>
///   The exception that is thrown when an IPWorksEDI component encounters an error or other exceptional condition.
/// </summary>
public class IPWorksEDIHl7writerException : IPWorksEDIException
{
  /// <summary>
  ///   Creates a new IPWorksEDIHl7writerException.
  /// </summary>
  public IPWorksEDIHl7writerException() : base() { }

  /// <summary>
  ///   Creates a new IPWorksEDIHl7writerException.
  /// </summary>
  public IPWorksEDIHl7writerException(String msg) : base(msg) { }

  /// <summary>
  ///   Creates a new IPWorksEDIHl7writerException.
  /// </summary>
  public IPWorksEDIHl7writerException(String msg, Exception e) : base(msg, e) {}

  /// <summary>
  /// Internal, so only code in this assembly can build this exception from an EngineException,
  /// which is passed straight to the base constructor.
  /// </summary>
  internal IPWorksEDIHl7writerException(EngineException e) : base(e) { }

}

}
