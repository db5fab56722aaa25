/*
 * Passes each constructor's arguments straight to ConnectionBase and adds only a shallow Clone.
 */
namespace Ibe200.Database {
	using System.Runtime.CompilerServices;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using Microsoft.AspNetCore.Http;
	using Microsoft.Extensions.Primitives;
	using Microsoft.AspNetCore.Http.Features;
	
	internal class ConnectionInfo : Ibe200.Database.ConnectionBase {
		public ConnectionInfo() {}
		public ConnectionInfo(string e) : base(e) {}
		public ConnectionInfo(string e, string o) : base(e, o) {}
		public ConnectionInfo(string e, Core.StreamHelper o) : base(e, o) {}

		/// <summary>
		/// MemberwiseClone copies fields shallowly, so any reference-typed fields stay shared
		/// between the original and the copy.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}
	}
}
