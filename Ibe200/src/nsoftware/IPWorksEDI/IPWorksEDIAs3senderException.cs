using System;

namespace nsoftware.IPWorksEDI{

	/// <summary>
	/// The exception that is thrown when an error occurs in a given class.
	/// </summary>
	public class IPWorksEDIAs3senderException : IPWorksEDIException{
		public IPWorksEDIAs3senderException() {}
		public IPWorksEDIAs3senderException(string msg) : base(msg) {}
		public IPWorksEDIAs3senderException(string msg, Exception e) : base(msg,e) {}
		/// <summary>
		/// Internal, so only this assembly can wrap an engine error; callers use the message
		/// constructors.
		/// </summary>
		internal IPWorksEDIAs3senderException(Ibe200.Database.EngineException e) : base(e) {}
	} // IPWorksEDIAs3senderException
} // nsoftware.IPWorksEDI
