/*
 * A ModeStreamBase subclass whose only member passes the listener and owner to the base, with the
 * base's third argument fixed at 4.
 */
using Core;
using System.Security.Cryptography;

namespace Ibe200.Database
{
	/// The public class implementation. 
	internal class FixedModeStream : ModeStreamBase
	{
		public FixedModeStream(object listener, object owner) : base(listener, owner, 4) {}
	}
}
