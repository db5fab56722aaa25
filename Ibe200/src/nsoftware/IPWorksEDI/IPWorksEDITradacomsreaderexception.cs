/*
 * Exception type whose constructors only pass their arguments to IPWorksEDIException, adding no
 * state of its own.
 */
using System;

namespace nsoftware.IPWorksEDI {
	public class IPWorksEDITradacomsreaderException : IPWorksEDIException {
		public IPWorksEDITradacomsreaderException() : base() {
		}

		public IPWorksEDITradacomsreaderException(string msg) : base(msg) {
		}

		public IPWorksEDITradacomsreaderException(string msg, Exception e) : base(msg, e) {
		}

		/// <summary>
		/// Being internal, this constructor for wrapping an engine exception is callable only from
		/// within this assembly.
		/// </summary>
		internal IPWorksEDITradacomsreaderException(Ibe200.Database.EngineException e)
			: base(e) { }
	}
}
