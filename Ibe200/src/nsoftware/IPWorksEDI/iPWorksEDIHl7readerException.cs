using System;
namespace nsoftware.IPWorksEDI {
	using Ibe200.Database;

    /// <summary>
    /// The exception that is thrown when an IPWorksEDIHl7reader method fails.
    /// </summary>
    public class IPWorksEDIHl7readerException : IPWorksEDIException {

	
        public IPWorksEDIHl7readerException() {}
        public IPWorksEDIHl7readerException(string msg) : base(msg) {}
        public IPWorksEDIHl7readerException(string msg, Exception e) : base(msg, e) {}
	
	/// <summary>
	/// Internal, so only code inside this library can wrap an EngineException in this type.
	/// </summary>
	internal IPWorksEDIHl7readerException(EngineException e) : base(e) {}
 
    }
}
