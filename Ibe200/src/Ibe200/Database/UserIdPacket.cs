/*
 * ValueSubpacket initialized with 13 and 1 that exposes its string value through GetUserId and
 * SetUserId.
 */
namespace Ibe200.Database
{

	class UserIdPacket : ValueSubpacket {
		public UserIdPacket() { 
			Initialize(13, 1);
		}
		
		public string GetUserId() {
			return GetStringValue();
		}
		
		public void SetUserId(string value) {
			SetStringValue(value);
		}
	}
}
