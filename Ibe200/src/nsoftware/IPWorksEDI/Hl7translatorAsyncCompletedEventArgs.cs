/*
 * Reports an error code and description through get-only properties over internal fields; unlike
 * the other event data classes, it declares no Charset field.
 */
using System;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
  public class Hl7translatorAsyncCompletedEventArgs : EventArgs
  {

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

    public Hl7translatorAsyncCompletedEventArgs()
    {
    }

  }

}
