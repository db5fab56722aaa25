/*
 * ValueSubpacket subclass whose constructor only calls Initialize with 12 and 4.
 */
namespace Ibe200.Database
{
	class TrustPacket : ValueSubpacket {
		public TrustPacket() {
			Initialize(12, 4);
		}
	}
}
