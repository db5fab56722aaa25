/*
 * Error event data: ErrorCode and Description are read-only to handlers and filled through
 * internal fields; when unset, they read 0 and null.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderErrorEventArgs : EventArgs
  {
    internal string Charset;

    internal int _ErrorCode;

    internal string _Description;

    // Properties
    public int ErrorCode { get { return _ErrorCode; } }
    public string Description { get { return _Description; } }

    // Constructors
    public TradacomsreaderErrorEventArgs() {}
  }
}
