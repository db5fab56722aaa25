/*
 * Passes one SSL/TLS status message to event handlers, who can read it but not change it.
 */
using System;

namespace nsoftware.IPWorksEDI
{
    public class OftpclientSSLStatusEventArgs : EventArgs
    {
    internal string Charset;
		/// <summary>The SSL/TLS status message.</summary>
    internal string _Message;
		public string Message {
			get {
				return _Message;
			}
		}

	}
}
