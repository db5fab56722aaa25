/*
 * Holds the fields of one envelope or notification record (virtual file name, date, time,
 * addresses, creator, reason and two binary blocks) and converts them between fixed-width byte
 * records and object state. The two Load methods clear every field and then read it from a byte
 * array at an offset, and the two Write methods append the matching layout to a PacketBuffer. For
 * version 3 a record ends with two length-prefixed blocks: the stored ones, a signature over
 * BuildHeader's output, or empty ones. Write calls change state, since they may set creator and
 * reasonText and they replace or clear the blocks.
 */
using System;

namespace Ibe200.Database
{
	internal class MessageEnvelope
	{
		private string virtualFileName;

		private string fileDate;

		private string fileTime;

		private string userData;

		private string destination;

		private string originator;

		private byte[] primaryData;

		private byte[] secondaryData;

		private string creator;

		private string reasonText;

		private int reasonCode;

		private bool includeCreator;

		public MessageEnvelope()
		{
			this.Clear();
		}

		/// <summary>
		/// Resets every field with includeCreator on; the constructor and both Load methods run it
		/// so a record never keeps values from an earlier one, such as blocks left over when the
		/// next record is not version 3.
		/// </summary>
		private void Clear()
		{
			this.virtualFileName = "";
			this.fileDate = "";
			this.fileTime = "";
			this.userData = "";
			this.destination = "";
			this.originator = "";
			this.primaryData = new byte[0];
			this.secondaryData = new byte[0];
			this.creator = "";
			this.reasonText = "";
			this.reasonCode = 0;
			this.includeCreator = true;
		}

		public string GetVirtualFileName()
		{
			return this.virtualFileName;
		}

		public string ComposeKey(string value)
		{
			return FileHeader.FormatTimestamp(this.fileDate, this.fileTime, value);
		}

		public string GetUserData()
		{
			return this.userData;
		}

		public string GetDestination()
		{
			return this.destination;
		}

		public string GetOriginator()
		{
			return this.originator;
		}

		public byte[] GetPrimaryData()
		{
			return this.primaryData;
		}

		public string GetPrimaryDataBase64()
		{
			// An empty block gives an empty string without going through the encoder, mirroring
			// SetPrimaryDataFromBase64, which turns null or empty text back into an empty array.
			if (this.primaryData.Length == 0)
			{
				return "";
			}
			return StringUtil.ToBase64(this.primaryData);
		}

		public byte[] GetSecondaryData()
		{
			return this.secondaryData;
		}

		public string GetSecondaryDataBase64()
		{
			if (this.secondaryData.Length == 0)
			{
				return "";
			}
			return StringUtil.ToBase64(this.secondaryData);
		}

		public string GetCreator()
		{
			return this.creator;
		}

		public string GetReasonText()
		{
			return this.reasonText;
		}

		public int GetReasonCode()
		{
			return this.reasonCode;
		}

		public bool GetIncludeCreator()
		{
			return this.includeCreator;
		}

		public void SetVirtualFileName(string value)
		{
			this.virtualFileName = value;
		}

		public void SetDateAndTime(string value, int version)
		{
			string timestamp = FileHeader.FormatTimestampText(value, version);
			// The formatted text is split by position: at character 8 for version 2 and above,
			// giving the 8-character date and 10-character time that BuildHeader writes, and at
			// character 6 for older versions, giving 6 and 6.
			if (version >= 2)
			{
				this.fileDate = StringUtil.Substring(timestamp, 0, 8);
				this.fileTime = StringUtil.SubstringFrom(timestamp, 8);
				return;
			}
			this.fileDate = StringUtil.Substring(timestamp, 0, 6);
			this.fileTime = StringUtil.SubstringFrom(timestamp, 6);
		}

		public void SetUserData(string value)
		{
			this.userData = value;
		}

		public void SetDestination(string value)
		{
			this.destination = value;
		}

		public void SetOriginator(string value)
		{
			this.originator = value;
		}

		public void SetPrimaryData(byte[] value)
		{
			this.primaryData = value;
		}

		public void SetPrimaryDataFromBase64(string value)
		{
			if (value == null || value.Length == 0)
			{
				this.primaryData = new byte[0];
				return;
			}
			this.primaryData = StringUtil.FromBase64(value);
		}

		public void SetSecondaryData(byte[] value)
		{
			this.secondaryData = value;
		}

		public void SetSecondaryDataFromBase64(string value)
		{
			if (value == null || value.Length == 0)
			{
				this.secondaryData = new byte[0];
				return;
			}
			this.secondaryData = StringUtil.FromBase64(value);
		}

		public void SetCreator(string value)
		{
			this.creator = value;
		}

		/// <summary>
		/// Only the first non-empty value is kept; later calls leave an existing text alone.
		/// </summary>
		public void SetReasonTextIfEmpty(string value)
		{
			if (this.reasonText == null || this.reasonText.Length == 0)
			{
				this.reasonText = value;
			}
		}

		public void SetReasonText(string value)
		{
			this.reasonText = value;
		}

		/// <summary>
		/// Zero counts as unset, so a code that is still zero is replaced on the next call.
		/// </summary>
		public void SetReasonCodeIfUnset(int value)
		{
			if (this.reasonCode == 0)
			{
				this.reasonCode = value;
			}
		}

		public void SetReasonCode(int value)
		{
			this.reasonCode = value;
		}

		public void SetIncludeCreator(bool value)
		{
			this.includeCreator = value;
		}

		/// <summary>
		/// Both Write methods sign this output: name 26, date and time 8 and 10 (6 and 6 before
		/// version 2), destination 25, originator 25, creator 25 only when reasonCode is non-zero
		/// and includeCreator is on, then primaryData unchanged. For version 2 with no creator and
		/// a 20-byte block: 26+8+10+25+25+20 = 114 bytes. User data is not included.
		/// </summary>
		public byte[] BuildHeader(int version)
		{
			PacketBuffer buffer = new PacketBuffer(false);
			buffer.WriteFixedString(this.virtualFileName, 26, "Virtual File Name");
			if (version >= 2)
			{
				buffer.WriteFixedString(this.fileDate, 8, "Virtual File Date");
				buffer.WriteFixedString(this.fileTime, 10, "Virtual File Time");
			}
			else
			{
				buffer.WriteFixedString(this.fileDate, 6, "Virtual File Date");
				buffer.WriteFixedString(this.fileTime, 6, "Virtual File Time");
			}
			buffer.WriteFixedString(this.destination, 25, "Destination");
			buffer.WriteFixedString(this.originator, 25, "Originator");
			if (this.reasonCode != 0 && this.includeCreator)
			{
				buffer.WriteFixedString(this.creator, 25, "Creator");
			}
			buffer.WriteBytes(this.primaryData);
			return buffer.GetExactData();
		}

		/// <summary>
		/// Offsets count from offset, whose first byte is the record marker, and match
		/// WriteEnvelopeRecord: name from offset+1, date from offset+30 (offset+36 before version
		/// 2), time ending at offset+48, user data 48, destination 56, originator 81. Date and time
		/// are not trimmed.
		/// </summary>
		public void LoadEnvelopeRecord(byte[] data, int offset, int version)
		{
			this.Clear();
			this.virtualFileName = StringUtil.BytesToString(data, offset + 1, 26).Trim();
			if (version < 2)
			{
				this.fileDate = StringUtil.BytesToString(data, offset + 36, 6);
				this.fileTime = StringUtil.BytesToString(data, offset + 42, 6);
			}
			else
			{
				this.fileDate = StringUtil.BytesToString(data, offset + 30, 8);
				this.fileTime = StringUtil.BytesToString(data, offset + 38, 10);
			}
			this.userData = StringUtil.BytesToString(data, offset + 48, 8).Trim();
			this.destination = StringUtil.BytesToString(data, offset + 56, 25).Trim();
			this.originator = StringUtil.BytesToString(data, offset + 81, 25).Trim();
			// Version 3 carries two blocks from offset+106, each led by a two-byte length, high
			// byte first; they are read only when the byte at offset+107 is non-zero. The four
			// zero bytes written without a certificate leave it zero, so both arrays stay empty
			// from Clear.
			if (version == 3 && data[offset + 107] != 0)
			{
				int primaryLength = PacketBuffer.MakeWord(data[offset + 106], data[offset + 107]);
				this.primaryData = StringUtil.CopyBytes(data, offset + 108, primaryLength);
				int position = offset + 108 + primaryLength;
				int secondaryLength = PacketBuffer.MakeWord(data[position], data[position + 1]);
				this.secondaryData = StringUtil.CopyBytes(data, position + 2, secondaryLength);
			}
		}

		/// <summary>
		/// Reads the layout WriteNotificationRecord produces for version 2 and above: name from
		/// offset+1, date 33, time 41, destination 51, originator 76, creator 101, a two-digit
		/// reason code at 126 and a three-digit text length at 128. Non-digit text in either number
		/// makes int.Parse throw.
		/// </summary>
		public void LoadNotificationRecord(byte[] data, int offset, int version)
		{
			this.Clear();
			this.virtualFileName = StringUtil.BytesToString(data, offset + 1, 26).Trim();
			this.fileDate = StringUtil.BytesToString(data, offset + 33, 8);
			this.fileTime = StringUtil.BytesToString(data, offset + 41, 10);
			this.destination = StringUtil.BytesToString(data, offset + 51, 25).Trim();
			this.originator = StringUtil.BytesToString(data, offset + 76, 25).Trim();
			this.creator = StringUtil.BytesToString(data, offset + 101, 25).Trim();
			this.reasonCode = int.Parse(StringUtil.BytesToString(data, offset + 126, 2));
			int textLength = int.Parse(StringUtil.BytesToString(data, offset + 128, 3));
			this.reasonText = StringUtil.BytesToString(data, offset + 131, textLength);
			// As in LoadEnvelopeRecord, blocks are read only when the low byte of the first length
			// word is non-zero; with a text length of 12 that byte sits at offset+144.
			if (version == 3 && data[offset + 131 + textLength + 1] != 0)
			{
				int position = offset + 131 + textLength;
				int primaryLength = PacketBuffer.MakeWord(data[position], data[position + 1]);
				this.primaryData = StringUtil.CopyBytes(data, position + 2, primaryLength);
				position += 2 + primaryLength;
				int secondaryLength = PacketBuffer.MakeWord(data[position], data[position + 1]);
				this.secondaryData = StringUtil.CopyBytes(data, position + 2, secondaryLength);
			}
		}

		/// <summary>
		/// Swaps the addresses: the header's originator becomes this destination and its
		/// destination this originator. Fields not copied here are not reset and keep their current
		/// values.
		/// </summary>
		public void CopyFromReader(FileHeader header)
		{
			this.virtualFileName = header.GetVirtualFileName();
			this.fileDate = header.GetFileDate();
			this.fileTime = header.GetFileTime();
			this.userData = header.GetUserData();
			this.destination = header.GetOriginator();
			this.originator = header.GetDestination();
			this.primaryData = header.GetHashBytes();
		}

		/// <summary>
		/// Marker E comes first; the user data slot is written from an empty string, whatever
		/// userData holds.
		/// </summary>
		public void WriteEnvelopeRecord(PacketBuffer buffer, int version, CertificateHandle certificate, object owner, bool keepSignature)
		{
			buffer.WriteString("E");
			buffer.WriteFixedString(this.virtualFileName, 26, "Virtual File Name");
			if (version >= 2)
			{
				buffer.WriteFixedString("", 3, "Reserved");
				buffer.WriteFixedString(this.fileDate, 8, "Virtual File Date");
				buffer.WriteFixedString(this.fileTime, 10, "Virtual File Time");
			}
			else
			{
				buffer.WriteFixedString("", 9, "Reserved");
				buffer.WriteFixedString(this.fileDate, 6, "Virtual File Date");
				buffer.WriteFixedString(this.fileTime, 6, "Virtual File Time");
			}
			buffer.WriteFixedString("", 8, "User Data");
			buffer.WriteFixedString(this.destination, 25, "Destination");
			buffer.WriteFixedString(this.originator, 25, "Originator");
			if (version == 3)
			{
				// Rewrites the stored blocks, each prefixed by its length high byte then low byte;
				// a 300-byte block gets 1 and 44.
				if (keepSignature)
				{
					byte[] primary = this.primaryData;
					byte[] secondary = this.secondaryData;
					buffer.WriteSmallInt(primary.Length >> 8 & 255);
					buffer.WriteSmallInt(primary.Length & 255);
					buffer.WriteBytes(primary);
					buffer.WriteSmallInt(secondary.Length >> 8 & 255);
					buffer.WriteSmallInt(secondary.Length & 255);
					buffer.WriteBytes(secondary);
					return;
				}
				// Signs BuildHeader's output, which covers the header fields and primaryData, with
				// headers and Base64 off; the signature becomes the second block and is kept in
				// secondaryData so a later keepSignature call writes the same bytes.
				if (certificate != null)
				{
					byte[] primary = this.primaryData;
					SecureMailMessage message = new SecureMailMessage(null, owner);
					message.SetApplyBase64Encoding(false);
					message.Config("IncludeHeaders=false");
					message.Config("IncludeInternalHeaders=false");
					message.SetSignerCertificate(certificate);
					message.SetInputBytes(this.BuildHeader(version));
					message.SetApplyContentHeaders(false);
					message.Sign();
					byte[] signature = message.GetOutputBytes();
					buffer.WriteSmallInt(primary.Length >> 8 & 255);
					buffer.WriteSmallInt(primary.Length & 255);
					buffer.WriteBytes(primary);
					buffer.WriteSmallInt(signature.Length >> 8 & 255);
					buffer.WriteSmallInt(signature.Length & 255);
					buffer.WriteBytes(signature);
					this.secondaryData = signature;
					return;
				}
				// Four zero bytes stand for two empty blocks, and the arrays are emptied to match
				// what was written.
				buffer.WriteBytes(new byte[4]);
				this.primaryData = new byte[0];
				this.secondaryData = new byte[0];
				return;
			}
			this.primaryData = new byte[0];
			this.secondaryData = new byte[0];
		}

		public void WriteNotificationRecord(PacketBuffer buffer, int version, CertificateHandle certificate, object owner, bool keepSignature)
		{
			// Creator defaults to originator and null reason text to empty before anything is
			// written, so BuildHeader signs the same creator; both changes stay on the object.
			if (this.creator.Length == 0)
			{
				this.creator = this.originator;
			}
			if (this.reasonText == null)
			{
				this.reasonText = "";
			}
			// The length field counts the encoded bytes, which is what LoadNotificationRecord
			// slices out.
			byte[] reasonBytes = StringUtil.StringToBytes(this.reasonText);
			buffer.WriteString("N");
			buffer.WriteFixedString(this.virtualFileName, 26, "Virtual File Name");
			if (version >= 2)
			{
				buffer.WriteFixedString("", 6, "Reserved");
				buffer.WriteFixedString(this.fileDate, 8, "Virtual File Date");
				buffer.WriteFixedString(this.fileTime, 10, "Virtual File Time");
			}
			else
			{
				buffer.WriteFixedString("", 9, "Reserved");
				buffer.WriteFixedString(this.fileDate, 6, "Virtual File Date");
				buffer.WriteFixedString(this.fileTime, 6, "Virtual File Time");
			}
			buffer.WriteFixedString(this.destination, 25, "Destination");
			buffer.WriteFixedString(this.originator, 25, "Originator");
			buffer.WriteFixedString(this.creator, 25, "Creator");
			buffer.WriteFixedNumber(this.reasonCode, 2, "Reason code");
			buffer.WriteFixedNumber(reasonBytes.Length, 3, "Reason text length");
			buffer.WriteBytes(reasonBytes);
			if (version == 3)
			{
				if (keepSignature)
				{
					byte[] primary = this.primaryData;
					byte[] secondary = this.secondaryData;
					buffer.WriteSmallInt(primary.Length >> 8 & 255);
					buffer.WriteSmallInt(primary.Length & 255);
					buffer.WriteBytes(primary);
					buffer.WriteSmallInt(secondary.Length >> 8 & 255);
					buffer.WriteSmallInt(secondary.Length & 255);
					buffer.WriteBytes(secondary);
					return;
				}
				if (certificate != null)
				{
					byte[] primary = this.primaryData;
					SecureMailMessage message = new SecureMailMessage(null, owner);
					message.SetApplyBase64Encoding(false);
					message.Config("IncludeHeaders=false");
					message.Config("IncludeInternalHeaders=false");
					message.SetSignerCertificate(certificate);
					message.SetInputBytes(this.BuildHeader(version));
					message.SetApplyContentHeaders(false);
					message.Sign();
					byte[] signature = message.GetOutputBytes();
					buffer.WriteSmallInt(primary.Length >> 8 & 255);
					buffer.WriteSmallInt(primary.Length & 255);
					buffer.WriteBytes(primary);
					buffer.WriteSmallInt(signature.Length >> 8 & 255);
					buffer.WriteSmallInt(signature.Length & 255);
					buffer.WriteBytes(signature);
					this.secondaryData = signature;
					return;
				}
				buffer.WriteBytes(new byte[4]);
				this.primaryData = new byte[0];
				this.secondaryData = new byte[0];
				return;
			}
			this.primaryData = new byte[0];
			this.secondaryData = new byte[0];
		}
	}
}
