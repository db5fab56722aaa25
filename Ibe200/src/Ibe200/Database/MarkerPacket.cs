/*
 * Packet subclass whose constructor only sets tag 10, which leaves it writable.
 */
namespace Ibe200.Database
{
	class MarkerPacket : Packet {
		public MarkerPacket() {
			SetTag(10);
		}
	}
}
