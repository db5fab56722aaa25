/*
 * Holds one segment's tag, name, loop name and full text for OnSegment handlers. Only FullSegment
 * is re-encoded when read; the other three come back as stored.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerSegmentEventArgs : EventArgs {

		  public string Tag {
			get { return _Tag; }
		}
		  public string Name {
			get { return _Name; }
		}
		  public string LoopName {
			get { return _LoopName; }
		}
		  public string FullSegment {
			get { return this.EncodeToCharset(this.Charset, _FullSegment); }
		}

		#region Protected
		internal string _Tag;
		internal string _Name;
		internal string _LoopName;
		internal string _FullSegment;
		#endregion

		internal string Charset;
		/// <summary>
		/// With Charset "UTF-8", a segment containing "ü" reads back with "Ã¼" in its place,
		/// because its two UTF-8 bytes decode as two ISO-8859-1 characters.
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
