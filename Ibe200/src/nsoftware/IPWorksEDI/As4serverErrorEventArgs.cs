/*
 * Read-only event data carrying an error code and description; values are set through internal
 * fields within the assembly.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class As4serverErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;
    internal string _Description;

    public int ErrorCode {
      get { return _ErrorCode; }
    }

    public string Description {
      get { return _Description; }
    }

  }
}
