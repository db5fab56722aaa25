namespace nsoftware.IPWorksEDI {
	using System;
	using System.ComponentModel;
	/// <summary>
	/// The event arguments sent by XXXCompleted async callbacks.
	/// </summary>
	public class As4serverAsyncCompletedEventArgs : EventArgs {
		/// <summary>
		/// Stays 0 on success because the field is only set when an engine exception was caught.
		/// </summary>
		internal int _ErrorCode;
		/// <summary>
		/// <c>ErrorCode</c> will be set to '0' if the operation completed successfully.
		/// </summary>
		public int ErrorCode { get { return this._ErrorCode; } }

		/// <summary>
		/// Null on success, since it is only assigned from a caught exception.
		/// </summary>
		internal string _Description;
		/// <summary>
		/// A text description of the completion status.
		/// </summary>
		public string Description { get { return this._Description; } }

	}
}
