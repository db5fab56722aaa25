using System;

namespace nsoftware.IPWorksEDI {

	/// <summary>
	/// Thrown when an otherwise unspecified error has occurred in an AS4 client.
	/// </summary>
	public class IPWorksEDIAs4clientException : IPWorksEDIException {
		
		public IPWorksEDIAs4clientException() : base() {
		}
		
		public IPWorksEDIAs4clientException(string msg) : base(msg) {
		}

		public IPWorksEDIAs4clientException(string msg, Exception e) : base (msg, e) {
		}

		/// <summary>
		/// Internal, so only code in this assembly can build one from an engine exception.
		/// </summary>
		internal IPWorksEDIAs4clientException (Ibe200.Database.EngineException e) :	base(e) {
		}

	}

}
