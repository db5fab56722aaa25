using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Carries the result of an asynchronous operation as an error code and description; it has no
    /// Charset field.
    /// </summary>
    public class OftpclientAsyncCompletedEventArgs : EventArgs
    {
		/// <summary>The error code.</summary>
    internal int _ErrorCode;
		public int ErrorCode {
			get {
				return _ErrorCode;
			}
		}

		/// <summary>A description of the error.</summary>
    internal string _Description;
		public string Description {
			get {
				return _Description;
			}
		}

	}
}
