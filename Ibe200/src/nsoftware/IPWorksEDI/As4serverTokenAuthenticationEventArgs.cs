/*
 * Event data for a token authentication request with user, password and password type, plus an
 * Accept flag.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class As4serverTokenAuthenticationEventArgs : EventArgs {
    internal string Charset;

    internal string _User;
    internal string _Password;
    internal string _PasswordType;
    internal bool _Accept;

    public string User {
      get { return _User; }
    }

    public string Password {
      get { return _Password; }
      // Public setter lets an event handler replace the stored password.
      set { _Password = value; }
    }

    public string PasswordType {
      get { return _PasswordType; }
    }

    public bool Accept {
      get { return _Accept; }
      // Public setter lets an event handler record whether to accept the token.
      set { _Accept = value; }
    }

  }
}
