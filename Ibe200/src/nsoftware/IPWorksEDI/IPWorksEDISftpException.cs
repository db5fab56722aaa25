/*
 * Subclass of IPWorksEDIException with no members of its own; all four constructors pass their
 * arguments straight to the base.
 */
using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class IPWorksEDISftpException : IPWorksEDIException {
		public IPWorksEDISftpException() : base() { }

		public IPWorksEDISftpException(string msg) : base(msg) { }

		public IPWorksEDISftpException(string msg, Exception e) : base(msg, e) { }

		/// <summary>
		/// Internal, so only this assembly can wrap an EngineException this way.
		/// </summary>
		internal IPWorksEDISftpException(EngineException e) : base(e) { }
	}
}
