/*
 * Args for OnStartLoop carrying the loop name, which the reader sets and which is re-encoded with
 * Charset on each read.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerStartLoopEventArgs : EventArgs {

		  public string Name {
			get { return this.EncodeToCharset(this.Charset, _Name); }
		}

		#region Protected
		internal string _Name;
		#endregion

		internal string Charset;
		/// <summary>
		/// With Charset "UTF-8", a pure ASCII name reads back unchanged, since each of its
		/// characters encodes to one byte below 0x80.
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
