using System;
namespace nsoftware.IPWorksEDI {
  /// <summary>Information about errors during data delivery.</summary>
  public class RnifreceiverErrorEventArgs: EventArgs {
    /// <summary>
    /// Internal with no property exposing it, so event handlers cannot read it.
    /// </summary>
    internal string Charset;

    /// <summary>Error code.</summary>
    /// <remarks>When information is delivered via this event the component has encountered an error condition that did not result in an exception. Such an error can arise while parsing input from a remote host (e.g. a badly formatted response from the server) or due to an error in an event handler.</remarks>
    internal int _ErrorCode;
    /// <summary>
    /// Handlers only read these values; library code sets the internal fields after construction.
    /// </summary>
    public int ErrorCode { get { return _ErrorCode; } }

    /// <summary>Error message.</summary>
    /// <remarks>When information is delivered via this event the component has encountered an error condition that did not result in an exception. Such an error can arise while parsing data from a remote host (e.g. badly formatted response from the server) or due to an error in a user code event handler.</remarks>
    internal string _Description;
    public string Description { get { return _Description; } }

    #region Constructor

    /// <summary>
    /// Until the fields are assigned, ErrorCode reads 0 and Description reads null.
    /// </summary>
    public RnifreceiverErrorEventArgs() { }

    #endregion

  }
}
