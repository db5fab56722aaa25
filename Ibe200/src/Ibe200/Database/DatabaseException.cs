/*
 * Declares DatabaseException, whose four constructors each pass their arguments unchanged to the
 * matching ConnectionBase constructor.
 */
#pragma warning disable 1591
#region iedi200_dbs

namespace Ibe200.Database {
	internal class DatabaseException : ConnectionBase {
		public DatabaseException() : base() {
		}
		
		public DatabaseException(string e) : base(e) {
		}
		
		public DatabaseException(string e, string o) : base(e, o) {
		}
		
		/// <summary>
		/// Takes a Core.StreamHelper instead of a string, selecting that base overload.
		/// </summary>
		public DatabaseException(string e, Core.StreamHelper o) : base(e, o) {
		}
	}
}
#endregion
#pragma warning restore 1591
