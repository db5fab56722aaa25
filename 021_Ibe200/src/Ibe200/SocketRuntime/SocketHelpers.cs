using System;
using System.Globalization;
using System.IO;

namespace Ibe200.Database
{
	/// <summary>A growing byte array (received blocks, acknowledgement frames).</summary>
	partial class ByteBuffer2
	{
		private MemoryStream data = new MemoryStream();

		public void Append(byte[] bytes)
		{
			data.Write(bytes, 0, bytes.Length);
		}

		public void Clear()
		{
			data.SetLength(0);
		}

		public int GetLength()
		{
			return (int)data.Length;
		}

		/// <summary>Replaces the content; null empties it.</summary>
		public void SetBytes(byte[] bytes)
		{
			Clear();
			if (bytes != null)
			{
				Append(bytes);
			}
		}

		public byte[] ToArray()
		{
			return data.ToArray();
		}
	}

	partial class ConfigItem
	{
		/// <summary>The value as a number: decimal, or hexadecimal after "0x" (as in "0x0B").</summary>
		public int GetIntValue()
		{
			string text = GetValue().Trim();
			int number;
			bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
			if (!int.TryParse(hex ? text.Substring(2) : text, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new EngineException(0, "Invalid value for property: " + GetName());
			}
			return number;
		}
	}
}

namespace Core
{
	public static partial class ArrayCopyHelper
	{
		/// <summary>Milliseconds since 1 January 1970 (UTC).</summary>
		public static long CurrentTimeMillis()
		{
			return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
		}
	}
}
