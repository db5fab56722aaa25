using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Raised at the start of a transfer; LocalFile is the only field the handler can change.
    /// </summary>
    public class OftpclientStartTransferEventArgs : EventArgs
    {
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
			// A value set here replaces the local file the client was given, so the handler can
			// redirect where data is read from or stored.
			set {
				_LocalFile = value;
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

	}
}
