using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Reports progress of a transfer in bytes, plus text when in text mode.
    /// </summary>
    public class OftpclientTransferEventArgs : EventArgs
    {
    internal string Charset;
		/// <summary>Direction, either receive (0) or send (1).</summary>
    internal int _Direction;
		public int Direction {
			get {
				return _Direction;
			}
		}

		/// <summary>Local file as read from and stored to.</summary>
    internal string _LocalFile;
		public string LocalFile {
			get {
				return _LocalFile;
			}
		}

		/// <summary>Virtual file name.</summary>
    internal string _VirtualFileName;
		public string VirtualFileName {
			get {
				return _VirtualFileName;
			}
		}

		/// <summary>Virtual file date.</summary>
    internal string _VirtualFileDate;
		public string VirtualFileDate {
			get {
				return _VirtualFileDate;
			}
		}

		/// <summary>Destination identifier.</summary>
    internal string _Destination;
		public string Destination {
			get {
				return _Destination;
			}
		}

		/// <summary>Originator identifier.</summary>
    internal string _Originator;
		public string Originator {
			get {
				return _Originator;
			}
		}

		/// <summary>Number of bytes transferred.</summary>
    internal long _BytesTransferred;
		/// <summary>
		/// A long, so counts past the int range do not overflow.
		/// </summary>
		public long BytesTransferred {
			get {
				return _BytesTransferred;
			}
		}
		/// <summary>The text in progress. Only active in text mode.</summary>
    internal byte[] _TextB;
		public byte[] TextB {
			get {
				return _TextB;
			}
		}
		/// <summary>
		/// Decoded from TextB with Charset on each read; outside text mode TextB may carry nothing
		/// to decode.
		/// </summary>
		public string Text {
			get {
				return Core.TextConverter.GetString(TextB, Charset);
			}
		}

	}
}
