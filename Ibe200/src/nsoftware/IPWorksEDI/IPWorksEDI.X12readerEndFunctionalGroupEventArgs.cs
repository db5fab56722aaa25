/*
 * Holds the values of a functional group's closing segment for OnEndFunctionalGroup handlers; only
 * FullSegment passes through EncodeToCharset when read.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerEndFunctionalGroupEventArgs : EventArgs {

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
		/// With Charset "UTF-8", "é" encodes to bytes C3 A9 and decodes as ISO-8859-1 to the two
		/// characters "Ã©". A null, empty or "US-ASCII" charset returns the text unchanged.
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
