/*
 * Carries an error code and description to handlers; both are set through internal fields and read
 * through get-only properties.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorErrorEventArgs : EventArgs
  {

    internal string Charset;

    internal int _ErrorCode;

    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }

    internal string _Description;

    public string Description {
      get {
        return _Description;
      }
    }

    public Hl7translatorErrorEventArgs()
    {
    }

  }

}
