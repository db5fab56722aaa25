namespace nsoftware.IPWorksEDI {
	using System;
	using Microsoft.Win32;

	/// <summary>
	///  The IPWorksEDISmtpException type represents errors arising from the SMTP class.
	/// </summary>
	public class IPWorksEDISmtpException : IPWorksEDIException {
		public IPWorksEDISmtpException() {}

		public IPWorksEDISmtpException(string msg) : base(msg){}

		public IPWorksEDISmtpException(string msg, Exception e) : base(msg, e){}

		/// <summary>
		/// Internal, so only code in this assembly can build this exception from an engine error.
		/// </summary>
		internal IPWorksEDISmtpException(Ibe200.Database.EngineException e) : base(e){}
	}
}
