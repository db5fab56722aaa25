/*
 * Exception type for the AS2 receiver; each constructor passes its arguments unchanged to the base
 * exception.
 */
using System;

namespace nsoftware.IPWorksEDI {
	public class IPWorksEDIAs2receiverException : IPWorksEDIException {
		public IPWorksEDIAs2receiverException() : base() {}
		public IPWorksEDIAs2receiverException(string msg) : base(msg) {}
		public IPWorksEDIAs2receiverException(string msg, Exception e) : base(msg, e) {}

		/// <summary>
		/// Being internal, only code in this assembly can wrap an engine exception this way.
		/// </summary>
		internal IPWorksEDIAs2receiverException(Ibe200.Database.EngineException e) : base(e) {}
	}
}
