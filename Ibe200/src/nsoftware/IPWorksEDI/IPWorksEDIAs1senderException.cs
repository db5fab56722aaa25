/*
 * An IPWorksEDIException subclass whose constructors each forward their arguments unchanged to the
 * base class.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	
	public class IPWorksEDIAs1senderException : IPWorksEDIException
	{

		public IPWorksEDIAs1senderException() : base() { }
		
		public IPWorksEDIAs1senderException(string msg) : base(msg) { }

		public IPWorksEDIAs1senderException(string msg, Exception e) : base(msg, e) { }

		/// <summary>
		/// Internal, so only this assembly can wrap an EngineException.
		/// </summary>
		internal IPWorksEDIAs1senderException(Ibe200.Database.EngineException e) : base(e)
		{
		}	
	
	}
	
}
