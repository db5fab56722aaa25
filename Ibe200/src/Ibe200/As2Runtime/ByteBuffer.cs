using System;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// Growable byte buffer (append, search, cut). Text goes in and out in its encoding, ISO-8859-1
	/// unless set, so every byte keeps its value.
	/// </summary>
	internal partial class ByteBuffer
	{
		private byte[] data;
		private int length;
		private Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

		public ByteBuffer() : this(256)
		{
		}

		public ByteBuffer(int capacity)
		{
			data = new byte[Math.Max(capacity, 16)];
		}

		public ByteBuffer(byte[] bytes) : this(bytes, 0, bytes == null ? 0 : bytes.Length)
		{
		}

		public ByteBuffer(byte[] bytes, int offset, int count) : this(count)
		{
			Append(bytes, offset, count);
		}

		public void SetEncoding(string name)
		{
			encoding = Encoding.GetEncoding(name);
		}

		private void Ensure(int extra)
		{
			if (length + extra > data.Length)
			{
				Array.Resize(ref data, Math.Max(data.Length * 2, length + extra));
			}
		}

		public ByteBuffer Append(byte[] bytes)
		{
			return bytes == null ? this : Append(bytes, 0, bytes.Length);
		}

		public ByteBuffer Append(byte[] bytes, int offset, int count)
		{
			Ensure(count);
			Array.Copy(bytes, offset, data, length, count);
			length += count;
			return this;
		}

		public ByteBuffer Append(byte value)
		{
			Ensure(1);
			data[length++] = value;
			return this;
		}

		public void Append(byte[] bytes, int count) { Append(bytes, 0, count); }
		public ByteBuffer AppendByte(int value) { return Append((byte)value); }
		public void WriteByte(int value) { Append((byte)value); }
		public void AppendRange(byte[] bytes, int start, int end) { Append(bytes, start, end - start); }
		public void Write(byte[] bytes, int offset, int count) { Append(bytes, offset, count); }

		public int Length() { return length; }
		public int GetLength() { return length; }
		public byte GetByte(int index) { return data[index]; }
		public void Clear() { length = 0; }

		/// <summary>Replaces the content; null empties it.</summary>
		public void SetBytes(byte[] bytes)
		{
			Clear();
			Append(bytes);
		}

		/// <summary>The content read as base64 text is replaced by the bytes it stands for.</summary>
		public void DecodeBase64()
		{
			SetBytes(StringUtil.DecodeBase64(ToArray()));
		}

		public byte[] ToArray()
		{
			byte[] result = new byte[length];
			Array.Copy(data, result, length);
			return result;
		}

		public byte[] GetBytes() { return ToArray(); }

		public string ToText() { return encoding.GetString(data, 0, length); }
		public string GetString() { return ToText(); }
		public override string ToString() { return ToText(); }

		/// <summary>Bytes [start, start + count).</summary>
		public byte[] Slice(int start, int count)
		{
			byte[] result = new byte[count];
			Array.Copy(data, start, result, 0, count);
			return result;
		}

		public byte[] GetRange(int start, int count) { return Slice(start, count); }
		public byte[] SubArray(int start, int count) { return Slice(start, count); }

		/// <summary>Bytes from start to the end.</summary>
		public byte[] GetFrom(int start) { return Slice(start, length - start); }

		/// <summary>Removes count bytes at start.</summary>
		public void Remove(int start, int count)
		{
			Array.Copy(data, start + count, data, start, length - start - count);
			length -= count;
		}

		/// <summary>Removes the last count bytes.</summary>
		public void RemoveLast(int count)
		{
			length = Math.Max(0, length - count);
		}

		/// <summary>Index of pattern in the buffer, or -1.</summary>
		public int IndexOf(byte[] pattern)
		{
			return Find(ToArray(), pattern);
		}

		/// <summary>Replaces every occurrence of pattern by replacement.</summary>
		public void Replace(byte[] pattern, byte[] replacement)
		{
			byte[] current = ToArray();
			length = 0;
			int i = 0;
			while (i < current.Length)
			{
				if (pattern.Length > 0 && Matches(current, i, pattern))
				{
					Append(replacement);
					i += pattern.Length;
				}
				else
				{
					Append(current[i++]);
				}
			}
		}

		private static bool Matches(byte[] data, int at, byte[] pattern)
		{
			if (at + pattern.Length > data.Length)
			{
				return false;
			}
			for (int j = 0; j < pattern.Length; j++)
			{
				if (data[at + j] != pattern[j])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>Index of pattern in data, or -1.</summary>
		public static int Find(byte[] data, byte[] pattern)
		{
			for (int i = 0; i + pattern.Length <= data.Length; i++)
			{
				if (Matches(data, i, pattern))
				{
					return i;
				}
			}
			return -1;
		}

		public static int FindIndex(byte[] data, byte[] pattern) { return Find(data, pattern); }

		/// <summary>First index at or after start where pattern occurs; -1 when it does not.</summary>
		public static int Find(byte[] data, byte[] pattern, int start)
		{
			for (int i = Math.Max(0, start); i + pattern.Length <= data.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}

		public static bool StartsWith(byte[] data, byte[] prefix)
		{
			return Matches(data, 0, prefix);
		}

		public static bool EndsWith(byte[] data, byte[] suffix)
		{
			return data.Length >= suffix.Length && Matches(data, data.Length - suffix.Length, suffix);
		}
	}

	/// <summary>The name the MLLP and XML-encryption code uses for a ByteBuffer (received blocks, acknowledgement frames, keys).</summary>
	internal class ByteBuffer2 : ByteBuffer
	{
	}
}
