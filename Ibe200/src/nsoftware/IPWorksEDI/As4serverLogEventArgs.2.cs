namespace nsoftware.IPWorksEDI {
	using System;

	/// <summary>
	/// The event arguments sent by <see cref="IPWorksEDIAs4server.As4server.OnLog"/>.
	/// </summary>
	public class As4serverLogEventArgs : EventArgs {
		/// <summary>
		/// Taken from the engine charset at the moment the event fires.
		/// </summary>
		internal string _Charset;
		/// <summary>
		/// Returns the default encoding for string values and byte values converted to string.
		/// </summary>
		public string Charset { get { return this._Charset; } }

		/// <summary>
		/// The value passes through from the engine unchanged; this class does not limit the set of
		/// types.
		/// </summary>
		internal string _LogType;
		/// <summary>
		/// The type of log event.
		/// </summary>
		public string LogType { get { return this._LogType; } }

		internal string _LogMessage;
		/// <summary>
		/// The log message for the event.
		/// </summary>
		public string LogMessage { get { return this._LogMessage; } }

	}
}
