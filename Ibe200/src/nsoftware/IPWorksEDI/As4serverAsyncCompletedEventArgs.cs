/*
 * Read-only event data holding an error code and its description, filled through internal fields
 * from within the assembly.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class As4serverAsyncCompletedEventArgs : EventArgs {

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
