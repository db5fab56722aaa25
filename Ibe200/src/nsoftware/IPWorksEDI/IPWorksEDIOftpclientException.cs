namespace nsoftware.IPWorksEDI {
	using System;
	using Ibe200.Database;

	/// <summary>
	///   The exception that is thrown when an IP*Works! EDI Oftpclient error occurs.
	/// </summary>
	public class IPWorksEDIOftpclientException : IPWorksEDIException {

		/// <summary>
		///   Creates an IPWorksEDIOftpclientException.
		/// </summary>
		public IPWorksEDIOftpclientException() : base() {}

		/// <summary>
		///   Creates an IPWorksEDIOftpclientException with the specified message.
		/// </summary>
		///
		/// <param name="message">A String that describes the error or condition.</param>
		public IPWorksEDIOftpclientException(String message) : base (message) {}

		/// <summary>
		///   Creates an IPWorksEDIOftpclientException with the specified message and inner exception.
		/// </summary>
		///
		/// <param name="message">A String that describes the error or condition.</param>
		/// <param name="inner">The inner {@link System.Exception Exception}.</param>
		public IPWorksEDIOftpclientException(String message, Exception inner) : base (message, inner) {}

		/// <summary>
		///   Used by the IPWorks EDI Oftpclient class.
		/// </summary>
		/// <remarks>
		///   This constructor creates an IPWorksEDIOftpclientException containing an EngineException.  It is used
		///   internally by the Oftpclient class, and should not
		///   be used by your code.
		/// </remarks>
		/// <param name="ex">The exception returned from the Oftpclient class.</param>
		internal IPWorksEDIOftpclientException(EngineException ex) : base(ex) {}
	}

}
