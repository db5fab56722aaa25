using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
    ///   The exception that is thrown when a IPWorksEDI Oftpserver error occurs.
    /// </summary>
    public class IPWorksEDIOftpserverException : IPWorksEDIException
    {
        /// <summary>
        /// Creates a new exception.
        /// </summary>
        public IPWorksEDIOftpserverException() : base() {}

        /// <summary>
        /// Creates a new exception with the specified error message.
        /// </summary>
        /// <param name="msg">The exception message.</param>
		public IPWorksEDIOftpserverException(string msg) : base(msg) {}

        /// <summary>
        /// Creates a new exception with the specified error message and exception.
        /// </summary>
		public IPWorksEDIOftpserverException(string msg, Exception e) : base(msg, e) {}

        /// <summary>
        /// Internal, so only code inside this library can wrap an engine error. Outside callers
        /// build this exception from a message, optionally with an inner exception, instead.
        /// </summary>
        internal IPWorksEDIOftpserverException(EngineException e) : base (e) {}
    }
}
