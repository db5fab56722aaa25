namespace Velderen.Common.Helpers
{
	/// <summary>
	/// This inteferace is only to preserver existing functionality that relied on the ILoggerFacade
	/// from Prism library.  Since we've replaced it with the EntLib logging, this class simply acts
	/// as a translation so that we don't have to change the code in the rest of the codebase.
	/// </summary>
	public interface ILoggerFacade
	{
		/// <summary>
		/// Logs a message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void WriteInfo(string message);
	}
}
