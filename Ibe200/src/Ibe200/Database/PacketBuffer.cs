/*
 * Grows a byte array as fixed-width text, big-endian integers and length-counted blocks are
 * written, and reads the same kinds of values back from Position. Length marks how many bytes are
 * valid. Position is the cursor, and writes advance both of them. Buffers built with a prefix
 * reserve four leading bytes, which WriteLengthPrefix fills once the content is complete. Reads
 * check against Length and throw EngineException 0 when too few bytes remain.
 */
using System;
using System.Security.Cryptography;

namespace Ibe200.Database
{
	class PacketBuffer
	{
		protected internal static RandomNumberGenerator RandomSource;
		protected internal byte[] Data = ProcessorBase._RGA;
		protected internal const int PrefixSize = 4;
		protected internal int Length;
		protected internal int Position;
		/// <summary>
		/// If CipherFactory._ofA throws, RandomSource stays null, and only WriteRandomBytes depends
		/// on it.
		/// </summary>
		static PacketBuffer()
		{
			try
			{
				RandomSource = CipherFactory._ofA();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// For example, MakeWord(0x12, 0x34) gives 0x1234, which is 4660.
		/// </summary>
		public static int MakeWord(byte high, byte low)
		{
			return ((high & 255) << 8) | (low & 255);
		}

		internal PacketBuffer(bool withPrefix)
		{
			// The four zero bytes hold space for WriteLengthPrefix, which is why ContentLength
			// subtracts PrefixSize.
			if (withPrefix)
			{
				WriteBytes(new byte[4]);
				return;
			}
			Data = ProcessorBase._RGA;
		}
		public byte[] GetData()
		{
			return Data;
		}
		internal void Reset()
		{
			Position = 0;
			Length = 0;
			Data = ProcessorBase._RGA;
		}
		public void SetData(byte[] data)
		{
			Data = data;
			Length = data.Length;
		}
		public int ContentLength()
		{
			return Length - PrefixSize;
		}
		public byte[] GetExactData()
		{
			// Returns the backing array itself when it is exactly full; otherwise it returns a
			// copy of the first Length bytes.
			if (Length == Data.Length)
			{
				return Data;
			}
			return StringUtil._UGD(Data, 0, Length);
		}
		public byte[] GetSlice(int offset, int count)
		{
			return StringUtil._UGD(Data, offset, count);
		}
		public int GetPosition()
		{
			return Position;
		}
		/// <summary>
		/// Overwrites the first four bytes with 16 followed by the low 24 bits of Data.Length, most
		/// significant first. For example, 300 bytes give 16, 0, 1, 44.
		/// </summary>
		public void WriteLengthPrefix()
		{
			byte[] array = new byte[]
			{
				16,
				(byte)((Data.Length & 16711680) >> 16),
				(byte)((Data.Length & 65280) >> 8),
				(byte)(Data.Length & 255)
			};
			for (int i = 0; i < array.Length; i++)
			{
				Data[i] = array[i];
			}
		}
		/// <summary>
		/// Grows to exactly Length + count with no spare room, copying the first Length bytes. Each
		/// overflowing write therefore reallocates.
		/// </summary>
		protected internal void EnsureCapacity(int count)
		{
			int num = (Length + count) - Data.Length;
			if (num > 0)
			{
				byte[] array = new byte[Length + num];
				Core.ArrayCopyHelper._0de(Data, 0, array, 0, Length);
				Data = array;
			}
		}
		public void WriteBytes(byte[] bytes)
		{
			WriteRange(bytes, 0, bytes.Length);
		}
		public void WriteRange(byte[] bytes, int offset, int count)
		{
			EnsureCapacity(count);
			Core.ArrayCopyHelper._0de(bytes, offset, Data, Position, count);
			Position += count;
			Length += count;
		}
		public void WriteString(string value)
		{
			byte[] array = StringUtil._D3E(value);
			EnsureCapacity(array.Length);
			WriteBytes(array);
		}
		public void WriteFixedString(string value, int size, string fieldName)
		{
			// The limit is checked in characters before encoding. Shorter values are padded on the
			// right with spaces.
			if (value.Length > size)
			{
				throw new EngineException(202, string.Concat(new object[]
				{
					fieldName,
					" is too long.  Must be no larger than ",
					size,
					" characters."
				}));
			}
			while (value.Length < size)
			{
				value += " ";
			}
			WriteString(value);
		}
		public void WriteFixedNumber(long value, int size, string fieldName)
		{
			// Pads on the left with zeros, so 42 at size 5 becomes "00042"; a minus sign counts
			// toward the size.
			string text = string.Concat(value) ?? "";
			if (text.Length > size)
			{
				throw new EngineException(202, fieldName + " value is too large.");
			}
			while (text.Length < size)
			{
				text = "0" + text;
			}
			WriteString(text);
		}
		public void WriteBool(bool value)
		{
			WriteByte((byte)(value ? 1 : 0));
		}
		public void WriteSmallInt(int value)
		{
			WriteByte((byte)value);
		}
		public void WriteByte(byte value)
		{
			EnsureCapacity(1);
			Data[Position++] = value;
			Length++;
		}
		public void WriteWord(int value)
		{
			WriteNumber((long)value, 2);
		}
		public void WriteShort(short value)
		{
			WriteNumber((long)value, 2);
		}
		public void WriteInt(int value)
		{
			WriteNumber((long)value, 4);
		}
		public void WriteLong(long value)
		{
			WriteNumber(value, 8);
		}
		private void WriteNumber(long value, int size)
		{
			EnsureCapacity(size);
			PutNumber(value, Data, Position, size);
			Position += size;
			Length += size;
		}
		public static void PutNumber(long value, byte[] target, int offset, int size)
		{
			// Writes big-endian and keeps only the low size bytes. For example, 258 at size 2
			// gives 0x01, 0x02, and higher bytes are dropped.
			for (int i = offset + size - 1; i >= offset; i--)
			{
				target[i] = (byte)(value & 255L);
				value >>= 8;
			}
		}
		public void WriteEncoded(string value)
		{
			WriteCountedBytes(StringUtil._D3E(value));
		}
		public virtual void WriteCountedBytes(byte[] bytes)
		{
			WriteCountedRange(bytes, 0, bytes.Length);
		}
		/// <summary>
		/// Writes a 4-byte big-endian count followed by the bytes, the form that ReadCountedBytes
		/// reads back.
		/// </summary>
		public void WriteCountedRange(byte[] bytes, int offset, int count)
		{
			EnsureCapacity(count + 4);
			WriteInt(count);
			WriteRange(bytes, offset, count);
		}
		public void WriteRandomBytes(int count)
		{
			EnsureCapacity(count);
			byte[] array = new byte[count];
			RandomSource.GetBytes(array);
			// Zero bytes are replaced with the low byte of their index, so a zero can remain only
			// at indexes 0, 256, 512 and so on.
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == 0)
				{
					array[i] = (byte)(i & 255);
				}
			}
			Core.ArrayCopyHelper._0de(array, 0, Data, Position, count);
			Position += count;
			Length += count;
		}
		protected internal void CheckAvailable(int count)
		{
			if (Position + count > Length)
			{
				throw new EngineException(0, "Packet too short.");
			}
		}
		public byte[] ReadBytes(int count)
		{
			CheckAvailable(count);
			byte[] array = new byte[count];
			ReadInto(array, 0, count);
			return array;
		}
		public int ReadInto(byte[] target, int offset, int count)
		{
			// Unlike ReadBytes, this copies only what remains up to Length without throwing, and
			// returns the count it actually copied.
			count = Math.Min(Length - Position, count);
			Core.ArrayCopyHelper._0de(Data, Position, target, offset, count);
			Position += count;
			return count;
		}
		public string ReadCString()
		{
			int num = Position;
			// Scans up to a zero byte or Length. Position ends on the zero byte itself, not past
			// it.
			while (num < Length && Data[num] != 0)
			{
				num++;
			}
			if (num > Length)
			{
				string message = "Could not find null terminator for string.";
				throw new EngineException(0, message);
			}
			string result = StringUtil._XFB(Data, Position, num - Position);
			Position = num;
			return result;
		}
		public bool ReadBool()
		{
			return ReadByte() != 0;
		}
		public byte ReadByte()
		{
			CheckAvailable(1);
			return Data[Position++];
		}

		/// <summary>
		/// Reads an absolute index, ignoring Position and Length, and leaves Position unchanged.
		/// </summary>
		public byte PeekByte(int index)
		{
			return Data[index];
		}
		private long ReadNumber(int size)
		{
			CheckAvailable(size);
			// StringUtil._46A reads size bytes at Position; Position advances only after
			// CheckAvailable passes.
			long result = StringUtil._46A(Data, Position, size);
			Position += size;
			return result;
		}
		public short ReadShort()
		{
			return (short)ReadNumber(2);
		}
		public int ReadInt()
		{
			return (int)ReadNumber(4);
		}
		public long ReadLong()
		{
			return ReadNumber(8);
		}
		public virtual byte[] ReadCountedBytes()
		{
			return ReadBytes(ReadInt());
		}
		public string ReadCountedString()
		{
			return StringUtil._X1e(ReadCountedBytes());
		}
		public string ToText()
		{
			return StringUtil._YEf(Data);
		}
		/// <summary>
		/// Removes bytes start..end by shifting the tail left; invalid ranges are ignored. Position
		/// and Length both shrink by the removed count.
		/// </summary>
		internal PacketBuffer RemoveRange(int start, int end)
		{
			// For example, with Position 10, removing 2..5 moves bytes 5..9 to 2..6, and both
			// Position and Length drop by 3.
			if (0 <= start && start < end && end <= Position)
			{
				Core.ArrayCopyHelper._0de(Data, end, Data, start, Position - end);
				Position -= end - start;
				Length -= end - start;
			}
			return this;
		}
	}
}
