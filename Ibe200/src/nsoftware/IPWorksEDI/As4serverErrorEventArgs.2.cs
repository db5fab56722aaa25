namespace nsoftware.IPWorksEDI {
	using System;
	using System.ComponentModel;

	/// <summary>
	/// The event arguments sent by <see cref="IPWorksEDIAs4server.As4server.OnError"/>.
	/// </summary>
	public class As4serverErrorEventArgs : EventArgs {
		/// <summary>
		/// Filled in by FireError from the engine's current charset. The args built by
		/// ReportEventError leave it null.
		/// </summary>
		internal string _Charset;
		/// <summary>
		/// Returns the default encoding for string values and byte values converted to string.
		/// </summary>
		public string Charset { get { return this._Charset; } }

		/// <summary>
		/// ReportEventError fills this from the wrapped handler exception, which uses -1.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		/// An error code.
		/// </summary>
		public int ErrorCode { get { return this._ErrorCode; } }

		internal string _Description;
		/// <summary>
		/// A text description of the error.
		/// </summary>
		public string Description { get { return this._Description; } }

	}
}
