/*
 * Carries one validation warning to OnWarning handlers: its code, message, segment number and tag,
 * three error-code strings and the element position. Only Message passes through EncodeToCharset;
 * the codes and numbers come back as stored.
 */
using System;
using System.Text;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI {
	public class X12readerWarningEventArgs : EventArgs {

		  public int WarnCode {
			get { return _WarnCode; }
		}
		  public string Message {
			get { return this.EncodeToCharset(this.Charset, _Message); }
		}
		  public int SegmentNumber {
			get { return _SegmentNumber; }
		}
		  public string SegmentTag {
			get { return _SegmentTag; }
		}
		  public string TechnicalErrorCode {
			get { return _TechnicalErrorCode; }
		}
		  public string SegmentErrorCode {
			get { return _SegmentErrorCode; }
		}
		  public string ElementErrorCode {
			get { return _ElementErrorCode; }
		}
		  public int ElementPosition {
			get { return _ElementPosition; }
		}

		#region Protected
		internal int _WarnCode;
		internal string _Message;
		internal int _SegmentNumber;
		internal string _SegmentTag;
		internal string _TechnicalErrorCode;
		internal string _SegmentErrorCode;
		internal string _ElementErrorCode;
		internal int _ElementPosition;
		#endregion

		internal string Charset;
		/// <summary>
		/// Returns the text unchanged for a null, empty or "US-ASCII" charset. Otherwise it encodes
		/// with that charset and decodes as ISO-8859-1, so under UTF-8 a message containing "é"
		/// reads back with "Ã©". Any failure returns the original text.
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
