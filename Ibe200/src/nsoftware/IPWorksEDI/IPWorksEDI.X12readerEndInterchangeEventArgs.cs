/*
 * Holds the tag, control number and full segment text of an interchange's closing segment; only
 * FullSegment is charset-converted when read.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerEndInterchangeEventArgs : EventArgs {

		  public string Tag {
			get { return _Tag; }
		}
		  public string ControlNumber {
			get { return _ControlNumber; }
		}
		  public string FullSegment {
			get { return this.EncodeToCharset(this.Charset, _FullSegment); }
		}

		#region Protected
		internal string _Tag;
		internal string _ControlNumber;
		internal string _FullSegment;
		#endregion

		internal string Charset;
		/// <summary>
		/// An unknown charset name makes GetEncoding throw, and the catch returns the text
		/// unchanged. A null text returns null.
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
