/*
 * An exception type deriving from IPWorksEDIException whose constructors each pass their arguments
 * unchanged to the matching base constructor.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	using Ibe200.Database;
	#pragma warning disable 1591

	public class IPWorksEDIGisbreceiverException : IPWorksEDIException {
		#region Constructors

		public IPWorksEDIGisbreceiverException() : base() { }

		public IPWorksEDIGisbreceiverException(string msg) : base(msg) { }

		public IPWorksEDIGisbreceiverException(string msg, System.Exception e) : base(msg, e) { }
		
		/// <summary>
		/// Internal, so only this assembly can wrap an EngineException in this type.
		/// </summary>
		internal IPWorksEDIGisbreceiverException(EngineException e) : base(e) { }
		


		#endregion
	}
}
