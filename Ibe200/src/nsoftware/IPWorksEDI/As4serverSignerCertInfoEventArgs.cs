/*
 * Read-only event data on a signer certificate: issuer, serial number and subject key identifier
 * as strings, plus the encoded certificate as raw bytes with a text view of them.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class As4serverSignerCertInfoEventArgs : EventArgs {
    internal string Charset;

    internal string _Issuer;
    internal string _SerialNumber;
    internal string _SubjectKeyIdentifier;
    internal byte[] _CertEncodedB;

    public string Issuer {
      get { return _Issuer; }
    }

    public string SerialNumber {
      get { return _SerialNumber; }
    }

    public string SubjectKeyIdentifier {
      get { return _SubjectKeyIdentifier; }
    }

    public byte[] CertEncodedB {
      get { return _CertEncodedB; }
    }

    /// <summary>
    /// Converts CertEncodedB to text on every read through Core.TextConverter, using this object's
    /// Charset.
    /// </summary>
    public string CertEncoded {
      get { return Core.TextConverter.BytesToString(CertEncodedB, Charset); }
    }

  }
}
