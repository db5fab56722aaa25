namespace nsoftware.IPWorksEDI {
	using System;

	/// <summary>
	/// The event arguments sent by <see cref="IPWorksEDIAs4server.As4server.OnTokenAuthentication"/>.
	/// </summary>
	public class As4serverTokenAuthenticationEventArgs : EventArgs {
		/// <summary>
		/// Set from the engine charset when the event is raised.
		/// </summary>
		internal string _Charset;
		/// <summary>
		/// Returns the default encoding for string values and byte values converted to string.
		/// </summary>
		public string Charset { get { return this._Charset; } }

		internal string _User;
		/// <summary>
		/// The username used for authentication.
		/// </summary>
		public string User { get { return this._User; } set { this._User = value; } }

		/// <summary>
		/// Writable so a handler can supply the expected password; FireTokenAuthentication copies
		/// it back into the engine's array after the handler returns.
		/// </summary>
		internal string _Password;
		/// <summary>
		/// The password.
		/// </summary>
		public string Password { get { return this._Password; } set { this._Password = value; } }

		/// <summary>
		/// Read-only; it tells the handler whether Password holds plaintext or a digest, which
		/// decides how a comparison must be done.
		/// </summary>
		internal string _PasswordType;
		/// <summary>
		/// The format of the password. Choose from the following: 'pwtText - Password text (plaintext)'; 'pwtDigest - Password digest (hashed)'.
		/// </summary>
		public string PasswordType { get { return this._PasswordType; } }

		/// <summary>
		/// Starts with the engine's value. The value left here after the handler is what the engine
		/// uses, even if the handler threw.
		/// </summary>
		internal bool _Accept;
		/// <summary>
		/// Indicates whether the message is accepted or rejected.
		/// </summary>
		public bool Accept { get { return this._Accept; } set { this._Accept = value; } }

	}
}
