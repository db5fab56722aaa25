/*
 * Holds the fields of a fixed-width header record and converts them to and from bytes. ReadHeader
 * first restores the defaults from Reset, then fills each field from fixed offsets after the
 * record's first byte. WriteHeader emits the same layout, led by "X". Offset 47 carries the
 * compression flag only when the protocol version is 5 or more. The index getters and setters
 * translate stored letters and version numbers into small integer codes, and fall back to a
 * default for unknown values.
 */
using System;

namespace Ibe200.Database
{
	class ExchangeHeader
	{
		/// <summary>
		/// These match the codes that GetCapabilityCode returns and SetCapabilityCode accepts for
		/// "B", "S" and "R".
		/// </summary>
		private const int CapabilityBoth = 0;
		private const int CapabilitySend = 1;
		private const int CapabilityReceive = 2;
		/// <summary>
		/// These are the version numbers that GetProtocolVersionIndex maps to indexes 0 to 3; there
		/// is no version 3.
		/// </summary>
		private const int Version1 = 1;
		private const int Version2 = 2;
		private const int Version4 = 4;
		private const int Version5 = 5;
		private string remoteSsid;
		private string remotePassword;
		private string userInfo;
		private string confirmationFlag;
		private string responseFlag;
		private string specialLogicFlag;
		private string sendReceiveCapability;
		private string compressionFlag;
		private int protocolVersion;
		private int bufferSize;
		private int credit;
		/// <summary>
		/// Bytes appended after the user info by WriteHeader; ReadHeader replaces them with the
		/// single byte at offset 60.
		/// </summary>
		private byte[] terminator;
		public ExchangeHeader()
		{
			Reset();
		}
		/// <summary>
		/// Defaults are version 1, buffer size 2048 (written as "02048"), credit 99 and capability
		/// "B". ReadHeader calls this first, so a header read below version 5 keeps compression
		/// "N".
		/// </summary>
		public void Reset()
		{
			remoteSsid = "";
			remotePassword = "";
			userInfo = "";
			confirmationFlag = "Y";
			responseFlag = "N";
			specialLogicFlag = "N";
			sendReceiveCapability = "B";
			compressionFlag = "N";
			protocolVersion = 1;
			bufferSize = 2048;
			credit = 99;
			terminator = ProcessorBase._OPc;
		}
		public string GetRemoteSsid()
		{
			return remoteSsid;
		}
		public string GetRemotePassword()
		{
			return remotePassword;
		}
		public string GetConfirmationFlag()
		{
			return confirmationFlag;
		}
		public string GetResponseFlag()
		{
			return responseFlag;
		}
		public string GetCompressionFlag()
		{
			return compressionFlag;
		}
		public string GetSendReceiveCapability()
		{
			return sendReceiveCapability;
		}
		public string GetUserInfo()
		{
			return userInfo;
		}
		public int GetCapabilityCode()
		{
			// Comparisons go through StringUtil._YKe; an empty or unknown letter falls through to
			// 0, the same code as "B".
			if (StringUtil._YKe(sendReceiveCapability, "B"))
			{
				return 0;
			}
			if (StringUtil._YKe(sendReceiveCapability, "S"))
			{
				return 1;
			}
			if (StringUtil._YKe(sendReceiveCapability, "R"))
			{
				return 2;
			}
			return 0;
		}
		public int GetBufferSize()
		{
			return bufferSize;
		}
		public int GetCredit()
		{
			return credit;
		}
		public int GetProtocolVersionIndex()
		{
			// Maps 1→0, 2→1, 4→2 and 5→3; any other version, such as 3 or 6, also yields 3.
			switch (protocolVersion)
			{
				case 1:
					return 0;
				case 2:
					return 1;
				case 4:
					return 2;
				case 5:
					return 3;
				default:
					return 3;
			}
		}
		public bool IsCompressionEnabled()
		{
			return IsYes(compressionFlag);
		}
		public void SetRemoteSsid(string value)
		{
			remoteSsid = value;
		}
		public void SetRemotePassword(string value)
		{
			remotePassword = value;
		}
		public void SetConfirmationFlag(string value)
		{
			confirmationFlag = value;
		}
		public void SetCompressionFlag(string value)
		{
			compressionFlag = value;
		}
		public void SetSendReceiveCapability(string value)
		{
			sendReceiveCapability = value;
		}
		public void SetUserInfo(string value)
		{
			userInfo = value;
		}
		public void SetCapabilityCode(int value)
		{
			// Inverse of GetCapabilityCode; any code other than 0, 1 or 2 stores "B".
			if (value == 0)
			{
				sendReceiveCapability = "B";
				return;
			}
			if (value == 2)
			{
				sendReceiveCapability = "R";
				return;
			}
			if (value == 1)
			{
				sendReceiveCapability = "S";
				return;
			}
			sendReceiveCapability = "B";
		}
		public void SetBufferSize(int value)
		{
			bufferSize = value;
		}
		public void SetCredit(int value)
		{
			credit = value;
		}
		public void SetProtocolVersionIndex(int value)
		{
			// Inverse of GetProtocolVersionIndex; an index outside 0..3 stores version 5.
			switch (value)
			{
				case 0:
					protocolVersion = 1;
					return;
				case 1:
					protocolVersion = 2;
					return;
				case 2:
					protocolVersion = 4;
					return;
				case 3:
					protocolVersion = 5;
					return;
				default:
					protocolVersion = 5;
					return;
			}
		}
		public void SetCompressionEnabled(bool value)
		{
			compressionFlag = ToFlag(value);
		}
		private bool IsYes(string value)
		{
			return StringUtil._YKe(value, "Y");
		}
		private string ToFlag(bool value)
		{
			if (!value)
			{
				return "N";
			}
			return "Y";
		}
		public bool IsExtended()
		{
			// True only when the version is at least 5 and the compression flag matches "Y".
			return protocolVersion >= 5 && IsYes(compressionFlag);
		}
		/// <summary>
		/// The byte at offset is skipped. The fields that follow are version (1), SSID (25),
		/// password (8), buffer size (5), four one-character flags, credit (3), compression at 47,
		/// user info at 52 (8) and a one-byte terminator at 60. A non-digit numeric field makes
		/// int.Parse throw after Reset, leaving the header partly filled.
		/// </summary>
		public void ReadHeader(byte[] data, int offset)
		{
			Reset();
			protocolVersion = int.Parse(StringUtil._gVC(data, offset + 1, 1));
			remoteSsid = StringUtil._gVC(data, offset + 2, 25).Trim();
			remotePassword = StringUtil._gVC(data, offset + 27, 8).Trim();
			bufferSize = int.Parse(StringUtil._gVC(data, offset + 35, 5));
			sendReceiveCapability = StringUtil._gVC(data, offset + 40, 1).Trim();
			responseFlag = StringUtil._gVC(data, offset + 41, 1).Trim();
			confirmationFlag = StringUtil._gVC(data, offset + 42, 1).Trim();
			specialLogicFlag = StringUtil._gVC(data, offset + 43, 1).Trim();
			credit = int.Parse(StringUtil._gVC(data, offset + 44, 3));
			// Below version 5 the byte at 47 is not read, so compression stays at its reset value
			// "N".
			if (protocolVersion >= 5)
			{
				compressionFlag = StringUtil._gVC(data, offset + 47, 1).Trim();
			}
			userInfo = StringUtil._gVC(data, offset + 52, 8).Trim();
			terminator = StringUtil._UGD(data, offset + 60, 1);
		}
		/// <summary>
		/// Uses ReadHeader's layout. WriteFixedString pads with spaces and WriteFixedNumber pads
		/// with zeros. Both throw EngineException 202 when a value exceeds its width, for example a
		/// credit of 1000.
		/// </summary>
		public void WriteHeader(PacketBuffer packet)
		{
			packet.WriteString("X");
			packet.WriteString(string.Concat(protocolVersion) ?? "");
			packet.WriteFixedString(remoteSsid, 25, "Remote SSID code");
			packet.WriteFixedString(remotePassword, 8, "Remote Password");
			packet.WriteFixedNumber((long)bufferSize, 5, "Data Exchange Buffer Size");
			packet.WriteFixedString(sendReceiveCapability, 1, "Send/Receive Capabilities");
			packet.WriteString(responseFlag);
			packet.WriteString(confirmationFlag);
			packet.WriteString(specialLogicFlag);
			packet.WriteFixedNumber((long)credit, 3, "Credit");
			if (protocolVersion < 5)
			{
				packet.WriteFixedString("", 5, "Reserved");
			}
			else
			{
				// The version is at least 5 here, so this writes "Y" exactly when the compression
				// flag matches "Y". The four reserved spaces keep the user info at offset 52.
				packet.WriteString(IsExtended() ? "Y" : "N");
				packet.WriteFixedString("", 4, "Reserved");
			}
			packet.WriteFixedString(userInfo, 8, "User Data");
			packet.WriteBytes(terminator);
		}
		public bool CanSend()
		{
			// Capability "B" allows both sending and receiving, so it passes this check and
			// CanReceive.
			return StringUtil._YKe(sendReceiveCapability, "B") || StringUtil._YKe(sendReceiveCapability, "S");
		}
		public bool CanReceive()
		{
			return StringUtil._YKe(sendReceiveCapability, "B") || StringUtil._YKe(sendReceiveCapability, "R");
		}
	}
}
