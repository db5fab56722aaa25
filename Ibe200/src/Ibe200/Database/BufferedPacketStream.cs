/*
 * Lets a packet's body be read or written as a buffered byte stream instead of being held whole.
 * Reads take bytes from DataBuffer between ReadIndex and WriteIndex and call the subclass's
 * FillBuffer when the buffer is used up; ReadFromSource is the helper that pulls raw bytes from
 * the input stream, bounded by the current length chunk, and reads the next new-format length
 * header when a chunk ends. Writes fill DataBuffer and Flush hands it to the subclass's
 * FlushBuffer. WritePartial emits the packet header once, then frames the data for the output
 * stream. FinishWrite ends a packet, so the output stream must be set before any writing.
 */
namespace Ibe200.Database {
	abstract class BufferedPacketStream : Packet, IArmorTransform, IStreamControl {
		/// <summary>
		/// Bytes still left in the current input length chunk; SetPartialLength stores any negative
		/// value as -1, which ReadFromSource treats as no limit.
		/// </summary>
		private int partialLength;
		/// <summary>
		/// True when the current input chunk was introduced by a partial-length octet, meaning
		/// another length header follows it in the input.
		/// </summary>
		private bool lastPartial;
		private IArmorTransform inputStream;
		/// <summary>
		/// Stays true until WritePartial has written the packet header, so that header is written
		/// only once per packet.
		/// </summary>
		private bool headerPending;
		private IStreamControl outputStream;
		
		/// <summary>
		/// Reading consumes DataBuffer from ReadIndex up to WriteIndex; writing fills it up to
		/// WriteIndex, which stays within PacketCodec.BufferSize.
		/// </summary>
		protected internal int ReadIndex;
		protected internal int WriteIndex;
		protected internal byte[] DataBuffer;
		
		/// <summary>
		/// New-format output held back so that full BufferSize chunks can go out with
		/// partial-length headers and the last remainder with a definite length.
		/// </summary>
		private readonly TextBuffer pending;
		
		public abstract int GetFixedHeaderLength();
		
		/// <summary>
		/// ReadByte and Read call this once ReadIndex reaches WriteIndex, then read from ReadIndex
		/// up to the new WriteIndex; a WriteIndex of 0 afterwards is their only end-of-data signal.
		/// </summary>
		protected internal abstract void FillBuffer();
		
		/// <summary>
		/// Called through Flush when DataBuffer is full and from FinishWrite; Write and WriteByte
		/// keep writing at WriteIndex afterwards, so the buffer needs to be emptied here.
		/// </summary>
		protected internal abstract void FlushBuffer();
		
		public BufferedPacketStream() {
			pending = new TextBuffer();
			
			DataBuffer = new byte[PacketCodec.BufferSize];
			
			partialLength = 0;
			lastPartial = false;
			inputStream = null;
			headerPending = true;
			outputStream = null;
			
			ReadIndex = 0;
			WriteIndex = 0;
			
			pending.Clear();
		}
		
		public override bool SupportsPartialLength() { return true; }
		
		/// <summary>
		/// Any negative length collapses to -1, the unbounded marker, so callers can compare
		/// against 0 and -1 only.
		/// </summary>
		public void SetPartialLength( int length ) {
			if(length < 0) {
				length = -1;
			}

			partialLength = length;

		}
		
		public void SetLastPartial( bool value ) { lastPartial = value; }
		
		public void SetInputStream( IArmorTransform stream ) { inputStream = stream; }
		
		public void SetOutputStream( IStreamControl stream ) { outputStream = stream; }
		
		
		protected internal int GetPartialLength() { return partialLength; }
		
		protected internal bool IsLastPartial() { return lastPartial; }
		
		protected internal bool HasInputStream() { return inputStream != null; }
		
		protected internal bool HasOutputStream() { return outputStream != null; }
		
		protected internal IArmorTransform GetInputStream() { return inputStream; }
		
		public int GetPartCount() { return 1; }
		
		/// <summary>
		/// Returns the next byte as 0 to 255, or -1 when FillBuffer delivers nothing.
		/// </summary>
		public int ReadByte() {
			int value = -1;

			if(ReadIndex >= WriteIndex) {
				FillBuffer();

				if(WriteIndex == 0) {
					return value;
				}
			}

			value = DataBuffer[ReadIndex++] & 255;

			return value;
		}

		/// <summary>
		/// Fills buffer from index 0 and returns the number of bytes copied, which is less than
		/// count when the data ends; -1 is returned only if not even the first byte exists.
		/// Example: count 10 with 4 bytes buffered takes 1 byte through ReadByte, copies 3 more,
		/// then refills and copies the other 6.
		/// </summary>
		public int Read( byte[] buffer, int count ) {

			int total = ReadByte();
			
			if(total == -1) {
				return total;
			}
			
			buffer[0] = (byte)total;
			total = 1;
			count--;
			
			int chunk = 0;
			while(count > 0) {
				if(ReadIndex >= WriteIndex) {
					FillBuffer();
					if(WriteIndex == 0)  {
						return total;
					}
				}

				// Copies the smaller of what is still wanted and what is left in DataBuffer.
				chunk = count < (WriteIndex - ReadIndex) ? count : (WriteIndex - ReadIndex);

				PgpHelper.CopyBytes(DataBuffer, ReadIndex, buffer, total, chunk);

				count -= chunk;
				ReadIndex += chunk;
				total += chunk;
			}

			return total;
		}
		
		public void ResetReadIndex() { ReadIndex = 0; }

		/// <summary>
		/// Copies data in pieces that fit the room left in DataBuffer, flushing whenever it is
		/// full; with 131000 of 131072 bytes used, a 100-byte write copies 72, flushes, then copies
		/// 28.
		/// </summary>
		public void Write( byte[] data, int count ) {

			int offset = 0;

			while(count > 0) {
				if(WriteIndex >= PacketCodec.BufferSize) {
					Flush();
				}

				int chunk = PgpHelper.GetMinimum(count, PacketCodec.BufferSize - WriteIndex);

				PgpHelper.CopyBytes(data, offset, DataBuffer, WriteIndex, chunk);

				WriteIndex += chunk;
				offset += chunk;
				count -= chunk;
			}
		}

		public void WriteByte( int value ) {
			if(WriteIndex >= PacketCodec.BufferSize) {
				Flush();
			}

			DataBuffer[WriteIndex++] = (byte)(value & 0xff);

		}
		
		/// <summary>
		/// The subclass drains DataBuffer first so its output reaches outputStream before that
		/// stream is flushed.
		/// </summary>
		public void Flush( ) {
			FlushBuffer();
			outputStream.Flush();
		}
		
		/// <summary>
		/// Ends the packet: buffered data is flushed, the FlushHeader hook runs, then whatever
		/// pending still holds is written as the final chunk with a definite length.
		/// </summary>
		public void FinishWrite( bool close ) {
			Flush();
			FlushHeader();
			
			if(pending.GetLength() > 0) {
				TextBuffer header = new TextBuffer();
				// WritePartial keeps up to a whole BufferSize in pending, so this final chunk is
				// the one that carries the definite length that ends the partial sequence.
				Packet.EncodeLength(header, pending.GetLength(), false);
				outputStream.Write(header.GetBytes(), header.GetLength());
				outputStream.Write(pending.GetBytes(), pending.GetLength());
				pending.Clear();
			}
			
			// The output stream is finished only when close is true, so several packets can be
			// written to one stream.
			if(close) {
				outputStream.FinishWrite(close);
			}
		}

		/// <summary>
		/// Reads up to count bytes from the input stream without crossing the end of the current
		/// length chunk. It returns -1 when no stream data is left for this packet, and a short
		/// count when the chunk ends first.
		/// </summary>
		protected internal int ReadFromSource( byte[] buffer, int count ) {

			int result = -1;

			if(inputStream == null) {
				throw new EngineException(105, PgpHelper.GetErrorDescription(105));
			}
			
			// A zero-length chunk followed by more partial chunks is skipped by reading headers
			// until a chunk with bytes remains.
			while(IsLastPartial() && GetPartialLength() == 0) {
				ReadNextLengthHeader();
			}

			if(GetPartialLength() >= 0) {
				count = PgpHelper.GetMinimum(count, GetPartialLength());
			}

			// A chunk used up with no further header means the packet body has ended.
			if(count <= 0) {
				return result;
			}

			result = inputStream.Read(buffer, count);

			if(result < 0) {
				return result;
			}

			// Example: with 100 bytes left and 100 read, the count drops to 0 and the next header
			// is read; a 0xE5 octet then gives 1 << 5 = 32 bytes with lastPartial still true.
			if(GetPartialLength() >= 0) {
				SetPartialLength(GetPartialLength() - result);
				if(GetPartialLength() == 0) {
					ReadNextLengthHeader();
				}
			}

			return result;
		}
		
		/// <summary>
		/// Hook that FinishWrite runs after Flush and before the final chunk is written; it does
		/// nothing by default.
		/// </summary>
		protected internal virtual void FlushHeader( ) { }

		/// <summary>
		/// Sends body bytes to the output stream. The first call writes the header byte and the
		/// encoded fixed part of the packet; old format then writes everything straight through,
		/// while new format collects bytes in pending.
		/// </summary>
		protected internal void WritePartial( byte[] data, int count ) {

			if(headerPending) {
				TextBuffer header = new TextBuffer();

				WriteHeaderByte(header);
				outputStream.Write(header.GetBytes(), header.GetLength());
				pending.Clear();

				// In new format the encoded part joins pending because it has to sit inside the
				// length-framed chunks; old format uses an indeterminate length and needs no
				// framing.
				if(IsNewFormat()) {
					pending.Append(GetEncoded(), GetEncodedLength());
				} else {
					outputStream.Write(GetEncoded(), GetEncodedLength());
				}

				headerPending = false;
			}

			if(IsNewFormat()) {
				pending.Append(data, count);

				// Strictly greater keeps a full BufferSize in pending for FinishWrite. Each chunk
				// sent here gets the single-octet partial header that EncodeLength produces for
				// 0x20000 bytes.
				while(pending.GetLength() > PacketCodec.BufferSize) {
					TextBuffer length = new TextBuffer();
					Packet.EncodeLength(length, PacketCodec.BufferSize, true);

					outputStream.Write(length.GetBytes(), length.GetLength());
					outputStream.Write(pending.GetBytes(), PacketCodec.BufferSize);

					pending.Remove(PacketCodec.BufferSize);
				}

				return;
			}

			outputStream.Write(data, count);
		}

		/// <summary>
		/// Reads the next length header from the input and sets partialLength and lastPartial from
		/// it. It does nothing unless the packet is new format, the previous chunk was partial and
		/// an input stream is set.
		/// </summary>
		private void ReadNextLengthHeader( ) {
			if(!IsNewFormat() || !IsLastPartial() || !HasInputStream()) {
				return;
			}

			byte[] header = new byte[5];
			int value = 0;
			
			value = inputStream.ReadByte();
			if(value < 0) {
				throw new EngineException(105, PgpHelper.GetErrorDescription(105));
			}

			header[0] = (byte)value;

			int count, length;
			// The first call to DecodeLength gives how many more length octets follow the first
			// one (0, 1 or 4); those octets are read into header before the length itself is
			// decoded.
			for(count = Packet.DecodeLength(header, IsNewFormat(), true), length = 0; length < count; length++) {
				value = inputStream.ReadByte();
				if(value < 0) {
					throw new EngineException(105, PgpHelper.GetErrorDescription(105));
				}

				header[length + 1] = (byte)value;
			}
			
			length = Packet.DecodeLength(header, IsNewFormat(), false);

			SetPartialLength(length);

			// A definite-length header here marks the last chunk, so the loop in ReadFromSource
			// stops once that chunk is used up.
			SetLastPartial(Packet.IsPartialLength(header[0]));
		}

		/// <summary>
		/// Builds the packet header byte. New format keeps six tag bits, so tag 11 gives 0x80 |
		/// 0x40 | 0x0B = 0xCB. Old format keeps four tag bits shifted left by two.
		/// </summary>
		private void WriteHeaderByte( TextBuffer buffer ) {
			int first = 0x80;
			
			if(IsNewFormat()) {
				first |= 0x40;
				first |= GetTag() & 0x3f;
				
				buffer.AppendByte((byte)(first & 0xff));
				
				return;
			}
			
			first |= (GetTag() & 0x0f) << 2;
			// Low bits 3 select the indeterminate length, for which DecodeLength returns -1, so no
			// length octets follow this byte.
			first |= 0x03;

			buffer.AppendByte((byte)(first & 0xff));
		}
	}
}
