/*
 * Exception type whose four constructors each pass their arguments unchanged to
 * IPWorksEDIException.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {

    public class IPWorksEDITradacomstranslatorException : IPWorksEDIException {
		public IPWorksEDITradacomstranslatorException() : base() {
		}

		public IPWorksEDITradacomstranslatorException(string msg) : base(msg) {
		}

		public IPWorksEDITradacomstranslatorException(string msg, Exception e) : base(msg, e) {
		}
		/// <summary>
		/// Internal, so only code in this assembly can wrap an EngineException this way.
		/// </summary>
		internal IPWorksEDITradacomstranslatorException(EngineException e) : base(e) {
		}
	}
}
