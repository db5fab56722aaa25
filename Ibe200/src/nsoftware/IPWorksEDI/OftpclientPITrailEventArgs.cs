using System;

namespace nsoftware.IPWorksEDI
{
    /// <summary>
    /// Carries one piece of the protocol trace, both as raw bytes and as text.
    /// </summary>
    public class OftpclientPITrailEventArgs : EventArgs
    {
    internal string Charset;
		/// <summary>The direction of this transfer.</summary>
    internal int _Direction;
		public int Direction {
			get {
				return _Direction;
			}
		}
		/// <summary>A piece of the private trail.</summary>
    internal byte[] _DataB;
		public byte[] DataB {
			get {
				return _DataB;
			}
		}
		/// <summary>
		/// Decoded on every read using Charset, so it must be set before the handler reads Data;
		/// DataB stays the exact bytes.
		/// </summary>
		public string Data {
			get {
				return Core.TextConverter.GetString(DataB, Charset);
			}
		}

		/// <summary>The most recent command ID.</summary>
    internal int _CommandId;
		public int CommandId {
			get {
				return _CommandId;
			}
		}

		/// <summary>A string description of the event that occurred.</summary>
    internal string _CommandDescription;
		public string CommandDescription {
			get {
				return _CommandDescription;
			}
		}

	}
}
