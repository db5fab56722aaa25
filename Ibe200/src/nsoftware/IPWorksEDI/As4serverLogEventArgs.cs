/*
 * Read-only event data for a log entry, pairing a log type with its message, both set through
 * internal fields.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class As4serverLogEventArgs : EventArgs {
    internal string Charset;

    internal string _LogType;
    internal string _LogMessage;

    public string LogType {
      get { return _LogType; }
    }

    public string LogMessage {
      get { return _LogMessage; }
    }

  }
}
