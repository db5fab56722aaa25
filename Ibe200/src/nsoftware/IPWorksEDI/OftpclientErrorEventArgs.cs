using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Reports an error as a numeric code with a text description.
    /// </summary>
    public class OftpclientErrorEventArgs : EventArgs
    {
    /// <summary>
    /// Not read by any member of this class.
    /// </summary>
    internal string Charset;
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
