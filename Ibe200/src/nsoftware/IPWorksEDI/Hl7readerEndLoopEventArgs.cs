/*
 * Carries only an internal Charset field, so handlers get no public data from it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
namespace nsoftware.IPWorksEDI {
public class Hl7readerEndLoopEventArgs : EventArgs {
  internal string Charset;
}

}
