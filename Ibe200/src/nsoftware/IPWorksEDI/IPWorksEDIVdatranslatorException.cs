/*
 * Declares an exception type derived from IPWorksEDIException; each constructor passes its
 * arguments straight to the matching base constructor.
 */
namespace nsoftware.IPWorksEDI {
    using System;
	
	public class IPWorksEDIVdatranslatorException : IPWorksEDIException {
		
		public IPWorksEDIVdatranslatorException() : base() { }
		public IPWorksEDIVdatranslatorException(string msg) : base(msg) { }
		public IPWorksEDIVdatranslatorException(string msg, Exception e) : base(msg, e) { }
		/// <summary>
		/// Being internal, only code in the same assembly can build this from an engine exception.
		/// </summary>
		internal IPWorksEDIVdatranslatorException(Ibe200.Database.EngineException e) : base(e) {}
	}
}
