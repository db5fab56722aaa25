/*
 * Exception subclass of IPWorksEDIException; each constructor passes its message, inner exception
 * or engine exception straight to the base.
 */
using System;
using System.Runtime.CompilerServices;

namespace nsoftware.IPWorksEDI {
	using Ibe200.Database;

	public class IPWorksEDIEdifactwriterException : IPWorksEDIException {

		public IPWorksEDIEdifactwriterException() { }

		public IPWorksEDIEdifactwriterException(string msg) : base(msg) { }

		public IPWorksEDIEdifactwriterException(string msg, Exception e) : base(msg, e) { }
		/// <summary>
		/// Being internal, only code within this assembly can wrap an EngineException this way.
		/// </summary>
		internal IPWorksEDIEdifactwriterException(EngineException e) : base(e) { }
	}
}
