using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Carries the end of a transfer to the handler; every field is read-only except
    /// SendEndResponse, which the handler may set.
    /// </summary>
    public class OftpclientEndTransferEventArgs : EventArgs
    {
    /// <summary>
    /// Charset is held for converting byte data to text; this class exposes no byte data, so
    /// nothing here reads it.
    /// </summary>
    internal string Charset;
		/// <summary>Direction, either received (0) or sent (1).</summary>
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

		/// <summary>The reason code.</summary>
    internal int _ReasonCode;
		public int ReasonCode {
			get {
				return _ReasonCode;
			}
		}

		/// <summary>The text reason.</summary>
    internal string _ReasonText;
		public string ReasonText {
			get {
				return _ReasonText;
			}
		}

		/// <summary>The total number of bytes in the file.</summary>
    internal long _FileSize;
		/// <summary>
		/// A long, so sizes beyond the int range are carried without overflow.
		/// </summary>
		public long FileSize {
			get {
				return _FileSize;
			}
		}

		/// <summary>The integrity hash of the file.</summary>
    internal string _FileHash;
		public string FileHash {
			get {
				return _FileHash;
			}
		}

    /// <summary>
    /// The only writable field here; whatever value the handler leaves is what the client reads
    /// back after the event returns.
    /// </summary>
    internal bool _SendEndResponse;
		public bool SendEndResponse {
			get {
				return _SendEndResponse;
			}
			set {
				_SendEndResponse = value;
			}
		}

	}
}
