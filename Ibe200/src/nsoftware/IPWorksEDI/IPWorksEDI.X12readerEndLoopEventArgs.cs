/*
 * Args for OnEndLoop; its one value, Name, passes through EncodeToCharset on each read.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerEndLoopEventArgs : EventArgs {

		  public string Name {
			get { return this.EncodeToCharset(this.Charset, _Name); }
		}

		#region Protected
		internal string _Name;
		#endregion

		internal string Charset;
		/// <summary>
		/// The charset match is case-sensitive, so "us-ascii" takes the conversion path, where
		/// ASCII encoding turns each non-ASCII character into '?'.
		/// </summary>
		private string EncodeToCharset(string b, string c) {
			if (b == null || string.Equals(b, "") || string.Equals(b, "US-ASCII")) {
				return c;
			}
			else {
				try {
					if (c == null) return null;
					Encoding sourceEncoding = Encoding.GetEncoding(b);
					Encoding targetEncoding = Encoding.GetEncoding("ISO-8859-1");
					byte[] inputBytes = sourceEncoding.GetBytes(c);
					return targetEncoding.GetString(inputBytes);
				} catch(Exception e) {
					return c;
				}
			}
		}
	}
}
