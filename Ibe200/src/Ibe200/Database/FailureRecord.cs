/*
 * Holds a numeric reason code and text and writes them as a record led by "F", with a layout that
 * depends on the version argument.
 */
namespace Ibe200.Database
{
	class FailureRecord
	{
		private int reasonCode;
		private string reasonText;
		public FailureRecord()
		{
			Reset();
		}
		public void Reset()
		{
			reasonCode = 0;
			reasonText = "";
		}
		public int GetReasonCode()
		{
			return reasonCode;
		}
		public string GetReasonText()
		{
			return reasonText;
		}
		public void SetReasonCode(int value)
		{
			reasonCode = value;
		}
		public void SetReasonText(string value)
		{
			reasonText = value;
		}
		public void WriteRecord(PacketBuffer packet, int version)
		{
			// A zero code is written as "00"; other codes are formatted by NumberFormatter._77d.
			string text = (reasonCode == 0) ? "00" : NumberFormatter._77d(reasonCode);
			// Version 3 adds a 3-digit byte count and the reason bytes before ProcessorBase._OPc;
			// more than 999 bytes throws. Version 0 stops after the code, and any other version
			// appends only ProcessorBase._OPc.
			if (version == 3)
			{
				byte[] array = StringUtil._XFA((reasonCode == 0) ? "" : NumberFormatter._VHB(reasonCode, reasonText));
				packet.WriteString("F");
				packet.WriteString(text);
				packet.WriteFixedNumber((long)array.Length, 3, "ESID reson");
				packet.WriteBytes(array);
				packet.WriteBytes(ProcessorBase._OPc);
				return;
			}
			if (version == 0)
			{
				packet.WriteString("F");
				packet.WriteString(text);
				return;
			}
			packet.WriteString("F");
			packet.WriteString(text);
			packet.WriteBytes(ProcessorBase._OPc);
		}
	}
}
