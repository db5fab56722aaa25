/*
 * Completion data for an asynchronous operation, holding an error code and description; unlike the
 * other event args here, it has no Charset field.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderAsyncCompletedEventArgs : EventArgs
  {
    internal int _ErrorCode;

    internal string _Description;

    // Properties
    public int ErrorCode { get { return _ErrorCode; } }
    public string Description { get { return _Description; } }

    // Constructors
    public TradacomsreaderAsyncCompletedEventArgs() {}
  }
}
