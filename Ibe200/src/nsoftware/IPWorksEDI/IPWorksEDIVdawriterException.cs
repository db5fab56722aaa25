/*
 * Declares an exception subclass of IPWorksEDIException whose constructors forward their arguments
 * unchanged to the matching base constructor.
 */
using System;


namespace nsoftware.IPWorksEDI {
    public class  IPWorksEDIVdawriterException : IPWorksEDIException  {
        /* default constructor */
        public IPWorksEDIVdawriterException() { }

        public IPWorksEDIVdawriterException(string msg) : base(msg) {		
		}

		public IPWorksEDIVdawriterException(string msg, Exception e) : base(msg, e) {
		}

		/// <summary>
		/// Internal, so only code in this assembly can build one from an EngineException.
		/// </summary>
		internal IPWorksEDIVdawriterException(Ibe200.Database.EngineException e) : base(e) {
		}

    }
}
