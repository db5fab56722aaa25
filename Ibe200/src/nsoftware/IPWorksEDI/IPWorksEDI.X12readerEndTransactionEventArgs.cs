/*
 * Holds the tag, control number, count and full segment text of a transaction's closing segment.
 * Tag, ControlNumber and Count come back exactly as the reader stored them.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerEndTransactionEventArgs : EventArgs {

		  public string Tag {
			get { return _Tag; }
		}
		  public string ControlNumber {
			get { return _ControlNumber; }
		}
		  public int Count {
			get { return _Count; }
		}
		  public string FullSegment {
			get { return this.EncodeToCharset(this.Charset, _FullSegment); }
		}

		#region Protected
		internal string _Tag;
		internal string _ControlNumber;
		internal int _Count;
		internal string _FullSegment;
		#endregion

		internal string Charset;
		/// <summary>
		/// Conversion runs on every read of FullSegment rather than once, so each read allocates
		/// new strings. The result has one character per encoded byte.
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
