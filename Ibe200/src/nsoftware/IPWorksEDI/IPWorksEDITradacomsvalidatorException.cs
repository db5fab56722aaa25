/*
 * Exception type deriving from IPWorksEDIException; each constructor passes its arguments
 * unchanged to the matching base constructor.
 */
namespace nsoftware.IPWorksEDI {
	public class IPWorksEDITradacomsvalidatorException : IPWorksEDIException {
		public IPWorksEDITradacomsvalidatorException() {}

		public IPWorksEDITradacomsvalidatorException(string msg) : base(msg) {}

		public IPWorksEDITradacomsvalidatorException(string msg, System.Exception e) : base(msg, e) {}

		/// <summary>
		/// Internal, so only code in this assembly can build one from an engine exception.
		/// </summary>
		internal IPWorksEDITradacomsvalidatorException(Ibe200.Database.EngineException e) : base(e) {}
	}
}
