/*
 * Same shape as the receiver exception: an IPWorksEDIException subclass adding no members, only
 * forwarding constructor arguments.
 */
namespace nsoftware.IPWorksEDI {
	using System;
	using Ibe200.Database;
	#pragma warning disable 1591

	public class IPWorksEDIGisbsenderException : IPWorksEDIException {
		#region Constructors

		public IPWorksEDIGisbsenderException() : base() { }

		public IPWorksEDIGisbsenderException(string msg) : base(msg) { }

		public IPWorksEDIGisbsenderException(string msg, System.Exception e) : base(msg, e) { }
		
		/// <summary>
		/// Marked internal, so code outside this assembly cannot build one from an EngineException.
		/// </summary>
		internal IPWorksEDIGisbsenderException(EngineException e) : base(e) { }
		


		#endregion
	}
}
