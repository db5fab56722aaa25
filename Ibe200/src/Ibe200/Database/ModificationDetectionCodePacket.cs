/*
 * ValueSubpacket subclass whose constructor only calls Initialize with 19 and 4.
 */
namespace Ibe200.Database {
	
	class ModificationDetectionCodePacket : ValueSubpacket {
		public ModificationDetectionCodePacket() {
			Initialize(19, 4);
		}
	}
}
