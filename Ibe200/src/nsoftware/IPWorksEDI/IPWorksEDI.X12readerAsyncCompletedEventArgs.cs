/*
 * Reports an Async method's outcome: ErrorCode stays 0 and Description null unless the core threw
 * an EngineException.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerAsyncCompletedEventArgs : EventArgs {
		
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
	}
}
