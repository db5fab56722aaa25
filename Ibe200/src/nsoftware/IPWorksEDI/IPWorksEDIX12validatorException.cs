/*
 * Exception type derived from IPWorksEDIException whose constructors all pass their arguments
 * unchanged to the base class.
 */
using System;

namespace nsoftware.IPWorksEDI{
	public class IPWorksEDIX12validatorException : IPWorksEDIException{
		public IPWorksEDIX12validatorException() : base() { }
		public IPWorksEDIX12validatorException(string msg) : base(msg) { }
		public IPWorksEDIX12validatorException(string msg, Exception e) : base(msg, e) { }

		/// <summary>
		/// Internal, so only this assembly can wrap an EngineException this way.
		/// </summary>
		internal IPWorksEDIX12validatorException(Ibe200.Database.EngineException e): base(e) { }
	}
}
