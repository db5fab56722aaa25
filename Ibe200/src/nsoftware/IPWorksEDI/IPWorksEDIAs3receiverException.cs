/*
 * Exception type for As3receiver errors, passing each constructor's arguments unchanged to
 * IPWorksEDIException.
 */
using System;

namespace nsoftware.IPWorksEDI {
	using EngineException = Ibe200.Database.EngineException;

	public class IPWorksEDIAs3receiverException : IPWorksEDIException  {
		public IPWorksEDIAs3receiverException() : base() {}
		public IPWorksEDIAs3receiverException(string msg) : base(msg) {}
		public IPWorksEDIAs3receiverException(string msg, Exception e) : base(msg, e) {}

		/// <summary>
		/// Being internal, only this assembly can wrap an EngineException this way.
		/// </summary>
		internal IPWorksEDIAs3receiverException(EngineException e) : base(e) {}
	}
}
