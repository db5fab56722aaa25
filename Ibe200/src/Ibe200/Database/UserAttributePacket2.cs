/*
 * Packet subclass whose constructor only sets tag 17, which leaves it writable.
 */
using Core;

namespace Ibe200.Database {
	class UserAttributePacket2 : Packet {
		public UserAttributePacket2() {
			SetTag(17);
		}
	}
}
