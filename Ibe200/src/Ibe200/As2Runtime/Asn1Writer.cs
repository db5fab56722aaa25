using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// Builds BER/DER encodings (Append raw bytes, write primitives, wrap what was written in a tag or
	/// in nested sequences). Built over an encoding, it reads headers and object identifiers from it.
	/// </summary>
	internal partial class Asn1Writer
	{
		private MemoryStream buffer = new MemoryStream();
		private Stack<long> openSequences = new Stack<long>();
		private bool definiteLength = true;
		private byte[] input;
		private int position;
		private int tag;
		private int headerLength;
		private int contentLength;

		public Asn1Writer()
		{
		}

		public Asn1Writer(byte[] encoded)
		{
			input = encoded;
		}

		public void SetDefiniteLength(bool value)
		{
			definiteLength = value;
		}

		public void Append(byte[] data)
		{
			if (data != null)
			{
				buffer.Write(data, 0, data.Length);
			}
		}

		public void Write(byte[] data) { Append(data); }
		public void WriteRaw(byte[] data) { Append(data); }
		public void AppendEncoded(byte[] data) { Append(data); }

		public static byte[] EncodeHeader(int tag, int length)
		{
			MemoryStream header = new MemoryStream();
			header.WriteByte((byte)tag);
			if (length < 0x80)
			{
				header.WriteByte((byte)length);
			}
			else
			{
				int count = 0;
				for (int v = length; v > 0; v >>= 8)
				{
					count++;
				}
				header.WriteByte((byte)(0x80 | count));
				for (int i = count - 1; i >= 0; i--)
				{
					header.WriteByte((byte)(length >> (8 * i)));
				}
			}
			return header.ToArray();
		}

		/// <summary>Writes tag, length and content.</summary>
		public void WritePrimitive(byte[] content, int tag)
		{
			if (content == null)
			{
				content = new byte[0];
			}
			Append(EncodeHeader(tag, content.Length));
			Append(content);
		}

		public void WriteTagged(byte[] content, int tag) { WritePrimitive(content, tag); }

		/// <summary>BIT STRING: the content as decoded, which starts with its count of unused bits.</summary>
		public void WriteBitString(byte[] content, int tag)
		{
			WritePrimitive(content, tag);
		}

		public void WriteOid(string oid)
		{
			WritePrimitive(EncodeOid(oid), 6);
		}

		/// <summary>
		/// Set while Asn1Element.Encode() encodes for streaming: an empty indefinite-length element
		/// (the content still to come) holds these bytes, and every element around them is written
		/// with an indefinite length.
		/// </summary>
		[ThreadStatic]
		internal static byte[] StreamMarker;

		/// <summary>Replaces what was written so far by one element of the given tag holding it.</summary>
		public void WrapInTag(int tag)
		{
			byte[] content = buffer.ToArray();
			buffer = new MemoryStream();
			bool indefinite = !definiteLength;
			if (StreamMarker != null)
			{
				if (!definiteLength && content.Length == 0)
				{
					content = StreamMarker;
				}
				else if ((tag & 32) == 32 && ByteBuffer.Find(content, StreamMarker) >= 0)
				{
					indefinite = true;
				}
			}
			if (!indefinite)
			{
				Append(EncodeHeader(tag, content.Length));
				Append(content);
			}
			else
			{
				buffer.WriteByte((byte)tag);
				buffer.WriteByte(0x80);
				Append(content);
				buffer.WriteByte(0);
				buffer.WriteByte(0);
			}
		}

		public void WrapInSequence() { WrapInTag(48); }

		public void BeginSequence()
		{
			openSequences.Push(buffer.Length);
		}

		public void StartSequence() { BeginSequence(); }

		public void EndSequence()
		{
			long start = openSequences.Pop();
			byte[] all = buffer.ToArray();
			byte[] content = new byte[all.Length - start];
			Array.Copy(all, start, content, 0, content.Length);
			buffer = new MemoryStream();
			buffer.Write(all, 0, (int)start);
			Append(EncodeHeader(48, content.Length));
			Append(content);
		}

		/// <summary>The encoding; sequences still open are closed first.</summary>
		public byte[] ToArray()
		{
			while (openSequences.Count > 0)
			{
				EndSequence();
			}
			return buffer.ToArray();
		}

		// reading

		public void ReadHeader()
		{
			tag = input[position];
			int first = input[position + 1];
			headerLength = 2;
			if (first == 0x80)
			{
				contentLength = 0;
			}
			else if (first < 0x80)
			{
				contentLength = first;
			}
			else
			{
				int count = first & 0x7f;
				contentLength = 0;
				for (int i = 0; i < count; i++)
				{
					contentLength = (contentLength << 8) | input[position + 2 + i];
				}
				headerLength += count;
			}
		}

		public int GetTag() { return tag; }
		public int GetHeaderLength() { return headerLength; }
		public int GetContentLength() { return contentLength; }

		/// <summary>Reads the header at the current place and moves into the element's content.</summary>
		public void EnterSequence()
		{
			ReadHeader();
			position += headerLength;
		}

		/// <summary>Reads the object identifier at the current place.</summary>
		public string ReadOid()
		{
			ReadHeader();
			string oid = DecodeOid(input, position + headerLength, contentLength);
			position += headerLength + contentLength;
			return oid;
		}

		public static byte[] EncodeOid(string oid)
		{
			string[] parts = oid.Split('.');
			MemoryStream result = new MemoryStream();
			long first = long.Parse(parts[0]) * 40 + (parts.Length > 1 ? long.Parse(parts[1]) : 0);
			WriteBase128(result, first);
			for (int i = 2; i < parts.Length; i++)
			{
				WriteBase128(result, long.Parse(parts[i]));
			}
			return result.ToArray();
		}

		private static void WriteBase128(MemoryStream output, long value)
		{
			int count = 1;
			for (long v = value >> 7; v > 0; v >>= 7)
			{
				count++;
			}
			for (int i = count - 1; i >= 0; i--)
			{
				int b = (int)((value >> (7 * i)) & 0x7f);
				output.WriteByte((byte)(i > 0 ? b | 0x80 : b));
			}
		}

		public static string DecodeOid(byte[] data, int offset, int length)
		{
			StringBuilder text = new StringBuilder();
			long value = 0;
			bool first = true;
			for (int i = offset; i < offset + length; i++)
			{
				value = (value << 7) | (uint)(data[i] & 0x7f);
				if ((data[i] & 0x80) == 0)
				{
					if (first)
					{
						long head = value < 80 ? value / 40 : 2;
						text.Append(head).Append('.').Append(value - head * 40);
						first = false;
					}
					else
					{
						text.Append('.').Append(value);
					}
					value = 0;
				}
			}
			return text.ToString();
		}

		/// <summary>Minimal two's-complement big-endian octets of an int.</summary>
		public static byte[] EncodeInteger(long value)
		{
			List<byte> bytes = new List<byte>();
			do
			{
				bytes.Insert(0, (byte)(value & 0xff));
				value >>= 8;
			} while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
			return bytes.ToArray();
		}
	}
}
namespace Ibe200.Database
{
	internal partial class Asn1Writer
	{
		/// <summary>Skips the element at the current place.</summary>
		public void SkipElement()
		{
			ReadHeader();
			position += headerLength + contentLength;
		}

		/// <summary>Content bytes of the element at the current place; moves past it.</summary>
		public byte[] ReadContent()
		{
			ReadHeader();
			byte[] content = new byte[contentLength];
			System.Array.Copy(input, position + headerLength, content, 0, contentLength);
			position += headerLength + contentLength;
			return content;
		}
	}
}
