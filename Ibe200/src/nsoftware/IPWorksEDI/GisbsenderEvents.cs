/*
 * Event argument types: one carries transfer progress and payload bytes, the other an error code
 * and description; fields are internal, so only code in this assembly sets them and callers read
 * them.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class GisbsenderTransferEventArgs : EventArgs {

    internal int _Direction;
    public int Direction { 
      get { return _Direction; } 
    }

    internal long _BytesTransferred;
    public long BytesTransferred { 
      get { return _BytesTransferred; } 
    }

    internal int _PercentDone;
    public int PercentDone { 
      get { return _PercentDone; } 
    }

    internal byte[] _TextB;
    public byte[] TextB { 
      get { return _TextB; } 
    }
    internal string Charset;
    /// <summary>
    /// Decodes TextB with Charset on every read, so the raw bytes remain the single source.
    /// </summary>
    public string Text {
      get { return Core.TextConverter.GetString(TextB, Charset); }
    }

    public GisbsenderTransferEventArgs() {
    }
  }

  public class GisbsenderAsyncCompletedEventArgs : System.EventArgs {

    internal int _ErrorCode;
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    public GisbsenderAsyncCompletedEventArgs() {
    }
  }
}
