/*
 * Schema-resolution event data giving handlers the transaction code and standard version as
 * read-only strings; neither can be changed from outside the assembly.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.IPWorksEDI
{
  public class TradacomsreaderResolveSchemaEventArgs : EventArgs
  {
    internal string Charset;

    internal string _TransactionCode;

    internal string _StandardVersion;

    // Properties
    public string TransactionCode { get { return _TransactionCode; } }
    public string StandardVersion { get { return _StandardVersion; } }

    // Constructors
    public TradacomsreaderResolveSchemaEventArgs() {}
  }
}
