/*
 * Holds a subpacket with tag 5 whose body is two one-byte numbers, level then amount. It is parsed
 * lazily through ProcessBody in the getters, and setters call BeginWriting only when the value
 * actually changes. ParseBody and WriteBody read and write the two bytes in the same order.
 */
using Ibe200.Database;

namespace Ibe200.Database
{
	internal class TrustSubpacket : Packet
	{
		int trustLevel;
		int trustAmount;

		public TrustSubpacket()
		{
			SetSubpacketTag(5, false);

			trustLevel = 0;
			trustAmount = 0;
		}

		public int GetTrustLevel()
		{
			ProcessBody();
			return trustLevel;
		}

		public void SetTrustLevel(int value)
		{
			if (trustLevel != value)
			{
				trustLevel = value;
				BeginWriting();
			}
		}

		public int GetTrustAmount()
		{
			ProcessBody();
			return trustAmount;
		}

		public void SetTrustAmount(int value)
		{
			if (trustAmount != value)
			{
				trustAmount = value;
				BeginWriting();
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			// Each value is written as a single byte, so only 0 to 255 fit this layout.
			Packet.WriteNumber(output, trustLevel, 1);
			Packet.WriteNumber(output, trustAmount, 1);
		}

		protected internal override void ParseBody()
		{
			trustLevel = ReadNumber(1);
			trustAmount = ReadNumber(1);
		}

		public override string ToString()
		{
			base.ToString();
			DisplayBuffer._ENd("\r\n\t\t\tLevel: ");
			DisplayBuffer._NvB(GetTrustLevel());
			DisplayBuffer._ENd("\r\n\t\t\tAmount: ");
			DisplayBuffer._NvB(GetTrustAmount());
			return DisplayBuffer._Aac();
		}
	}
}
