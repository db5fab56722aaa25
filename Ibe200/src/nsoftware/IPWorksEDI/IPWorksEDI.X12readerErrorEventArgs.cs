/*
 * Carries an error code and description to OnError handlers; neither value passes through charset
 * conversion.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerErrorEventArgs : EventArgs {
		
		  public int ErrorCode {
			get { return _ErrorCode; }
		}


		  public string Description {
			get { return _Description; }
		}

		#region Protected
		internal int _ErrorCode;
		internal string _Description;
		#endregion

		internal string Charset;
	}
}
