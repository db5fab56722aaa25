/*
 * Gives OnResolveSchema handlers the transaction code and standard version of a transaction set;
 * only StandardVersion has a public setter.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerResolveSchemaEventArgs : EventArgs {

		  public string TransactionCode {
			get { return _TransactionCode; }
		}
		  public string StandardVersion {
			get { return _StandardVersion; }
			set { _StandardVersion = value; }
		}

		#region Protected
		internal string _TransactionCode;
		internal string _StandardVersion;
		#endregion

		internal string Charset;
	}
}
