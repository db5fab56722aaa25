/*
 * Base class for packets and subpackets: it holds the tag, the format flag and the body bytes, and
 * tracks a three-way state. SetTag or BeginWriting marks the packet as writing, so the next
 * GetEncoded runs WriteBody once and caches the result. FillBody marks it readable, so ProcessBody
 * rewinds ReadPosition and runs ParseBody once. The read helpers advance ReadPosition after
 * checking EnsureAvailable, and the static write helpers append to a TextBuffer. DecodeLength,
 * EncodeLength and IsPartialLength handle the length octets that PacketCodec and
 * BufferedPacketStream share.
 */
using System;

namespace Ibe200.Database {
	class Packet : CloneableBase {
		protected internal const int ZeroByte = 0x00000000;
		protected internal const int ReservedLengthMarker = 0x00fe;
		protected internal const int ByteMask = 0x00ff;
		
		/// <summary>
		/// The state decides whether GetEncoded rebuilds the body and whether ProcessBody parses
		/// it; each returns to StateNone after doing its work once.
		/// </summary>
		private const int StateNone  = 0;
		private const int StateWriting = 1;
		private const int StateReadable = 2;
		
		/// <summary>
		/// Cursor into body for the read helpers; each of them moves it past the bytes it consumed.
		/// </summary>
		protected internal int ReadPosition;
		private bool newFormat;
		private int tag;
		private int state;
		private bool subpacket;
		private bool critical;
		/// <summary>
		/// Reused by GetDescription3 for every call.
		/// </summary>
		protected internal TextBuffer DisplayBuffer;
		private  TextBuffer body;
		
		
		public Packet() {
			DisplayBuffer = new TextBuffer();
			body = new TextBuffer();
			newFormat = true;
			tag = 0;
			body.Clear();
			state = 0;
			ReadPosition = 0;
			subpacket = false;
			critical = false;
		}
		
		/// <summary>
		/// Setting a tag also puts the packet in writing state, so subclass constructors that call
		/// it produce a body through WriteBody on first encoding.
		/// </summary>
		public void SetTag(int value) {
			tag = value;
			state = StateWriting;
		}
		
		public void SetSubpacketTag(int value, bool isCritical) {
			critical = isCritical;
			subpacket = true;
			SetTag(value);
		}
		
		/// <summary>
		/// In writing state the body is cleared and rebuilt by WriteBody, then the state is
		/// cleared; later calls return the same bytes until SetTag or BeginWriting is called again.
		/// </summary>
		public byte[] GetEncoded() {
			if(IsWriting()) {
				body.Clear();
				WriteBody(body);
				ClearState();
			}
			
			return body.GetBytes();
		}
		
		/// <summary>
		/// Calls GetEncoded first so a writable packet is serialized before its length is measured.
		/// </summary>
		public int GetEncodedLength() {	
			GetEncoded();
			return body.GetLength();
		}
		
		/// <summary>
		/// Stores received bytes and marks them for ParseBody; this replaces any pending WriteBody
		/// run.
		/// </summary>
		public void FillBody(byte[] data, int length) {
			body.SetBytes(data, length);
			MarkReadable();
		}
		
		public bool IsNewFormat() { return newFormat; }
		
		public void SetNewFormat(bool value) { newFormat = value; }
		
		public int GetTag() { return tag; }
		
		public bool IsSubpacket() { return subpacket; }
		
		public bool IsCritical() { return critical; }
	
	
		public virtual bool SupportsPartialLength( ) { return false; }
	
	
		/// <summary>
		/// Clears the body, the state and the read cursor, so neither GetEncoded nor ProcessBody
		/// does anything until a new tag or body arrives.
		/// </summary>
		public void Reset() {
			body.Clear();
			ClearState();
			ResetReadPosition();
		}
		
		protected internal virtual void ParseBody() { }
		
		protected internal virtual void WriteBody(TextBuffer buffer) { }
		
		
		/// <summary>
		/// Parses only a body that came in through FillBody, then clears the state so repeat calls
		/// do not parse it again.
		/// </summary>
		protected internal void ProcessBody() {
			if(IsReadable()) {
				ResetReadPosition();
				ParseBody();
				ClearState();
			}
		}
		
		protected internal void BeginWriting() {
			body.Clear();
			state = StateWriting;
		}
		
		protected internal void MarkReadable() { state = StateReadable; }
		
		protected internal void ClearState() { state = StateNone; }
		
		protected internal bool IsWriting() { return state == StateWriting; }
		
		protected internal bool IsReadable() { return state == StateReadable; }
		
		
		protected internal int GetReadPosition() { return ReadPosition; }
		
		protected internal void ResetReadPosition() { ReadPosition = 0; }
		
		protected internal bool HasMoreData() { return ReadPosition < body.GetLength(); }

		/// <summary>
		/// Reads a big-endian unsigned number of 1 to 4 bytes; bytes 0x01 0x02 with size 2 give
		/// 258. Sizes outside that range throw before any byte is read.
		/// </summary>
		protected internal int ReadNumber( int size ) {
			if(size < 1 || size > 4) {
				throw new EngineException(105, PgpHelper.GetErrorDescription(105));
			}
			
			EnsureAvailable(size);
			
			int value = (size == 1) ?
				body.GetBytes()[ReadPosition] & ByteMask : PgpHelper.ReadBigEndianValue(body.GetBytes(), ReadPosition, size);
			
			ReadPosition += size;
			
			return value;
		}
		
		protected internal static void WriteNumber(TextBuffer buffer, int value, int size) {
			if(size < 1 || size > 4) {
				throw new EngineException(106, PgpHelper.GetErrorDescription(106));
			}
			
			if(size == 1) {
				buffer.AppendByte((byte)(value & ByteMask));
				return;
			}
			
			PgpHelper.AppendBigEndianValue(buffer, value, size);
		}
		
		/// <summary>
		/// The body holds seconds; the result is in milliseconds, so 0x00000002 becomes 2000.
		/// </summary>
		protected internal long ReadTimestamp() {
			EnsureAvailable(4);
			
			long seconds = PgpHelper.ReadBigEndianValue(body.GetBytes(), ReadPosition, 4);
			
			ReadPosition += 4;
			
			return seconds * 1000;
		}
		
		/// <summary>
		/// Truncates to whole seconds, so 1999 ms is written as 1.
		/// </summary>
		protected internal static void WriteTimestamp(TextBuffer buffer, long time) {
			WriteNumber(buffer, (int)(time / 1000), 4);
		}
		
		/// <summary>
		/// Reads a one-byte length, then that many bytes, so at most 255 bytes are read.
		/// </summary>
		protected internal void ReadPrefixedBytes(TextBuffer buffer) {
			int length = 0;
			
			EnsureAvailable(1);
			length = ReadNumber(1);
			
			EnsureAvailable(length);
			buffer.Append(body.GetBytesFrom(ReadPosition), length);
			
			ReadPosition += length;
		}
		
		/// <summary>
		/// Null or empty data throws; the length is written as a single byte.
		/// </summary>
		protected internal static void WritePrefixedBytes(TextBuffer buffer, byte[] data) {
			if(data == null || data.Length == 0) {
			throw new EngineException(106, PgpHelper.GetErrorDescription(106));
			}
			
			int length = data.Length;
			
			WriteNumber(buffer, length, 1);
			buffer.Append(data, length);
		}
		
		protected internal void ReadMpiTrimmed(TextBuffer buffer) { ReadMpi(buffer, true); }
		
		/// <summary>
		/// The 2-byte prefix counts bits, rounded up to bytes, so 1023 bits take 128 bytes. With
		/// trim set, leading zero bytes are removed from the value before it is appended.
		/// </summary>
		protected internal void ReadMpi(TextBuffer buffer, bool trim) {
			EnsureAvailable(2);
			
			int length = (ReadNumber(2) + 7) / 8;
			
			EnsureAvailable(length);
			
			TextBuffer value = new TextBuffer();
			
			value.SetBytes(body.GetBytesFrom(ReadPosition), length);
			
			while(trim && value.GetLength() > 0 && value.GetBytes()[0] == 0) {
				value.Remove(1);
			}
			
			buffer.Append(value.GetBytes(), value.GetLength());
			
			ReadPosition += length;
		}
		
		/// <summary>
		/// Counts bits from the highest set bit: data {0x00, 0x05} starts at 16, loses 8 for the
		/// zero byte and 5 more before bit 2 of 0x05, giving 3. All-zero data gives 0.
		/// </summary>
		protected internal static void WriteBitCount(TextBuffer buffer, 
				byte[] data, int length) {
			if(data == null) {
				throw new EngineException(106, PgpHelper.GetErrorDescription(106));
			}
			
			int bits = length * 8;
			
			// The outer loop stops as soon as an inner loop breaks on a set bit, which leaves bit
			// at 0 or more.
			for(int index = 0, bit = -1; bit < 0 && index < length; index++) {
				for(bit = 7; bit >= 0; bit--) {
					if(PgpHelper.IsBitSet(data[index], bit)) {
						break;
					}
					bits--;
				}
			}
			
			WriteNumber(buffer, bits, 2);
		}
		
		/// <summary>
		/// Writes the bit count as WriteBitCount does, then the bytes starting at the first
		/// non-zero byte.
		/// </summary>
		protected internal static void WriteMpi(TextBuffer buffer, 
				byte[] data, int length) {
			if(data == null) {
				throw new EngineException(106, PgpHelper.GetErrorDescription(106));
			}
			
			int bits = length * 8;
			
			int index = 0;
			for(int bit = -1; bit < 0 && index < length; index++) {
				for(bit = 7; bit >= 0; bit--) {
					if(PgpHelper.IsBitSet(data[index], bit)) {
						break;
					}
					bits--;
				}
			}
			
			WriteNumber(buffer, bits, 2);
			
			// The outer index++ runs once more after the break, so this steps back to the byte
			// holding the top bit; for {0x00, 0x05} only the byte 0x05 is written.
			index--;
			buffer.AppendAll(StringUtil.Slice(data, index, length - index));
		}
		
		/// <summary>
		/// A negative count means everything left in the body.
		/// </summary>
		protected internal void AppendBytes(TextBuffer buffer, int count) {
			if(count < 0) {
				count = body.GetLength() - ReadPosition;
			}
			
			EnsureAvailable(count);
			buffer.Append(body.GetBytesFrom(ReadPosition), count);
			
			ReadPosition += count;
		}
		
		/// <summary>
		/// Same cursor rules as AppendBytes, but the bytes go through AppendEncodedString.
		/// </summary>
		protected internal void AppendRawBytes(TextBuffer buffer, int count) {
			if(count < 0) {
				count = body.GetLength() - ReadPosition;
			}
			
			EnsureAvailable(count);
			
			PgpHelper.AppendEncodedString(buffer, body.GetBytes(), ReadPosition, count); 
			
			ReadPosition += count;
		}
		
		protected internal static void WriteString(TextBuffer buffer, string value) {
			PgpHelper.AppendStringBytes(buffer, value);
		}
		
		
		protected internal void AppendKeyId(TextBuffer buffer) { AppendBytes(buffer, 8); }
		
		/// <summary>
		/// Key IDs are exactly 8 bytes, matching AppendKeyId; any other length throws.
		/// </summary>
		protected internal static void WriteKeyId(TextBuffer buffer, byte[] keyId, int length) {
			if(keyId == null || length != 8) {
				throw new EngineException(106, PgpHelper.GetErrorDescription(106));
			}
			buffer.Append(keyId, length);
		}
		
		/// <summary>
		/// Needs at least 2 bytes, then advances by the count that ParseFrom returns.
		/// </summary>
		protected internal void ReadObject(StringToKeySpecifier specifier) {
			EnsureAvailable(2);
			
			ReadPosition += specifier.ParseFrom(body.GetBytes(), ReadPosition);
		}
		
		protected internal static void WriteObject(TextBuffer buffer, StringToKeySpecifier specifier) {
			if (specifier == null) {
				throw new EngineException(106, PgpHelper.GetErrorDescription(106));
			}
			
			specifier.WriteTo(buffer);
		}
		
		/// <summary>
		/// Throws when count bytes are not available past ReadPosition, so no read helper copies
		/// beyond the body.
		/// </summary>
		protected internal void EnsureAvailable( int count ) {
			if(ReadPosition + count > body.GetLength()) {
				throw new EngineException(105, PgpHelper.GetErrorDescription(105));
			}
		}
		
		/// <summary>
		/// Writes one line per packet, the full ToString form or the short description; a null list
		/// writes nothing.
		/// </summary>
		public static void WritePacketDump(TextBuffer buffer, Core.ObjectList packets, bool full) {
			for(int index = 0; packets != null && index < packets.GetCount(); index++) {
				Packet packet = (Packet)packets.GetItem(index);
				buffer.AppendText(full ? packet.ToString() : packet.GetDescription3());
				buffer.AppendText("\r\n");
			}
		}
		
		/// <summary>
		/// Partial-length octets run from 224 to 254; 255 introduces a 4-byte length instead.
		/// </summary>
		public static bool IsPartialLength(byte value) {
			int octet = value & ByteMask;
			return octet > 223 && octet < ByteMask;
		}
		
		/// <summary>
		/// With headerOnly set it returns how many length octets follow the first one; otherwise it
		/// returns the decoded length. Old format reads its length type from the low two bits of
		/// the packet's first byte.
		/// </summary>
		public static int DecodeLength(byte[] header, bool isNewFormat, bool headerOnly) {
			int first = header[0] & 0xff;
			
			if(isNewFormat == true) {
				if(IsPartialLength(header[0])) {
					// Partial chunk size is a power of two: 0xE1 gives 1 << 1 = 2 bytes.
					return headerOnly ? 0 : 1 << (first & 0x1f);
				} else if(first >= 192 && first <= 223) {
					// Two-octet form: 0xC5 0x10 gives ((197 - 192) << 8) + 16 + 192 = 1488.
					return headerOnly ? 1 : (((first - 192) << 8) + 
							(header[1] & ByteMask) + 192);
				} else if(first == 255) {
					return headerOnly ? 4 : PgpHelper.ReadBigEndianValue(header, 1, 4);
				} else {
					return headerOnly ? 0 : first;
				}
			} else {
				// Old length types 0, 1 and 2 map to 1, 2 and 4 length bytes; type 3 returns -1 in
				// both modes, which readers treat as a length that runs to the end of the data.
				int size = header[0] & ByteMask & 0x03;
				if(size < 3) {
					size += (size == 2) ? 2 : 1;
					return headerOnly ? size : PgpHelper.ReadBigEndianValue(header, 1, size);
				} else {
					return -1;
				}
			}
		}
		
		/// <summary>
		/// Writes a new-format length. A partial chunk of at least 0x20000 bytes becomes the single
		/// octet 0xF1, which DecodeLength reads back as 1 &lt;&lt; 17 = 131072.
		/// </summary>
		public static void EncodeLength(TextBuffer buffer, int length, bool partial) {
			if(partial && length >= 0x20000) {
				buffer.AppendByte(0xf1);
				return;
			}
			
			if(length > 8383) {
				buffer.AppendByte(ByteMask);
				PgpHelper.AppendBigEndianValue(buffer, length, 4);
			} else if(length >= 192) {
				// Example: 1488 becomes 1296, written as 197 and 16, which DecodeLength turns back
				// into 1488.
				length -= 192;
				buffer.AppendByte((byte)((length >> 8) + 192));
				buffer.AppendByte((byte)(length & ByteMask));
			} else {
				buffer.AppendByte((byte)(length & ByteMask));
			}
		}
		
		/// <summary>
		/// Writes nothing for a null or empty list; otherwise writes the name, then each packet on
		/// its own indented line.
		/// </summary>
		protected internal static void WriteNamedPackets(String name, Core.ObjectList packets,
				TextBuffer buffer) {
			if(packets != null && packets.GetCount() > 0) {
				buffer.AppendText("\r\n\t");
				buffer.AppendText(name);
				buffer.AppendText(": ");
				for(int index = 0; index < packets.GetCount(); index++) {
					Packet packet = (Packet)packets.GetItem(index);
					buffer.AppendText("\r\n\t\t");
					buffer.AppendText(packet.ToString());
				}
			}
		}
		
		/// <summary>
		/// Builds the description from the encoded body, so calling it on a writable packet
		/// serializes that packet. Output looks like "packet tag:\t11,\t&lt;type&gt;,\tlen: 20",
		/// with a critical flag added for subpackets.
		/// </summary>
		public String GetDescription3() {
			TextBuffer encoded = new TextBuffer();
			encoded.SetBytes(GetEncoded(), GetEncodedLength());
			
			DisplayBuffer.Clear();
			
			DisplayBuffer.SetText(subpacket ? "subpacket type:\t" : "packet tag:\t");
			DisplayBuffer.AppendNumber(tag);
			DisplayBuffer.AppendText(",\t");
			
			if(subpacket) {
				DisplayBuffer.AppendText("critical:\t");
				DisplayBuffer.AppendText(critical ? "True" : "False");
				DisplayBuffer.AppendText(",\t");
			}
			
			DisplayBuffer.AppendText(subpacket ? PgpHelper.GetSubpacketTypeDescription(tag) : PgpHelper.GetPacketTypeDescription(tag));
			
			DisplayBuffer.AppendText(",\tlen: ");
			DisplayBuffer.AppendNumber(encoded.GetLength());
			
			return DisplayBuffer.GetText();
		}
		
		public override String ToString() { return GetDescription3(); }
	}
}
