/*
 * Routes S/MIME log messages to whichever OFTP session type it was built with, prefixing each with
 * SMIME:, and ignores the header and binary-part callbacks.
 */
namespace Ibe200.Database
{
	internal class SmimeLogger : IBasicEvents
	{
		private OftpClientSession clientSession;

		private OftpSession session;

		public SmimeLogger(OftpClientSession clientSession)
		{
			this.clientSession = clientSession;
			this.session = null;
		}

		public SmimeLogger(OftpSession session)
		{
			this.clientSession = null;
			this.session = session;
		}

		/// <summary>
		/// Each constructor sets only one session, so one FireError call is made.
		/// </summary>
		public void LogMessage(int code, string message)
		{
			if (this.clientSession != null)
			{
				this.clientSession.FireError(code, "SMIME: " + message);
			}
			if (this.session != null)
			{
				this.session.FireError(code, "SMIME: " + message);
			}
		}

		public void OnHeaderAdded(string part, string name, string value, string attributes)
		{
		}

		public void OnBinaryPartAdded(string part, string name, string contentType, byte[] data)
		{
		}
	}
}
