using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {

	/// <summary>
	///   The exception that is thrown when an error occurs in <see cref="N:nsoftware.IPWorksEDI">nsoftware.IPWorksEDI</see>.
	/// </summary>
	/// <remarks>
	///   <para>
	///     This exception class can be used to provide specific handling of exceptions thrown by <see cref="N:nsoftware.IPWorksEDI">nsoftware.IPWorksEDI</see>.
	///   </para>
	/// </remarks>
	public class IPWorksEDIAs2senderException : IPWorksEDIException {
		public IPWorksEDIAs2senderException() {}

		public IPWorksEDIAs2senderException(string msg) : base(msg) {}

		public IPWorksEDIAs2senderException(string msg, System.Exception e) : base(msg, e) {}

		/// <summary>
		/// Internal, so only code inside this library can create this exception directly from an
		/// engine error; outside callers must use the public constructors.
		/// </summary>
		internal IPWorksEDIAs2senderException(EngineException e) : base(e) {}
	}

}
