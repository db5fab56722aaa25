/*
 * Holds the tag, control number, transaction code and full text of a transaction's opening
 * segment. Code and FullSegment are charset-converted on read; Tag and ControlNumber are not.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerStartTransactionEventArgs : EventArgs {

		  public string Tag {
			get { return _Tag; }
		}
		  public string ControlNumber {
			get { return _ControlNumber; }
		}
		  public string Code {
			get { return this.EncodeToCharset(this.Charset, _Code); }
		}
		  public string FullSegment {
			get { return this.EncodeToCharset(this.Charset, _FullSegment); }
		}

		#region Protected
		internal string _Tag;
		internal string _ControlNumber;
		internal string _Code;
		internal string _FullSegment;
		#endregion

		internal string Charset;
		/// <summary>
		/// Encodes with the reader's charset and decodes as ISO-8859-1, so the result's length
		/// equals the encoded byte count, such as 2 for "é" under UTF-8.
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
