using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>Byte, text, hex and base64 helpers the AS2 engine uses.</summary>
	static partial class StringUtil
	{
		private static long uniqueCounter;

		public static byte[] SubArray(byte[] data, int offset, int count)
		{
			byte[] result = new byte[count];
			Array.Copy(data, offset, result, 0, count);
			return result;
		}

		public static byte[] CopyBytes(byte[] data)
		{
			return data == null ? new byte[0] : (byte[])data.Clone();
		}

		public static byte[] CopyBytes(byte[] data, int offset, int count)
		{
			return SubArray(data, offset, count);
		}

		public static byte[] CloneBytes(byte[] data) { return CopyBytes(data); }
		public static byte[] Copy(byte[] data) { return CopyBytes(data); }

		public static bool BytesEqual(byte[] a, byte[] b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}

		public static int Compare(string a, string b)
		{
			return string.CompareOrdinal(a, b);
		}

		public static string Mid(string text, int start, int count)
		{
			return text.Substring(start, count);
		}

		public static string TrimEnd(string text, char[] chars)
		{
			return text.TrimEnd(chars);
		}

		public static string FromBytes(byte[] data) { return GetString(data); }
		public static string BytesToString(byte[] data) { return GetString(data); }
		public static string DecodeUtf8(byte[] data) { return GetString(data); }
		public static string DecodeText(byte[] data) { return GetString(data); }
		public static string DecodeString(byte[] data, string encoding) { return GetString(data, encoding); }
		public static byte[] EncodeUtf8(string text) { return GetBytes(text); }
		public static byte[] DecodeBytes(string text) { return GetBytes(text); }

		public static string DecodeAscii(byte[] data)
		{
			return Encoding.ASCII.GetString(data);
		}

		public static byte[] GetAsciiBytes(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		/// <summary>Text of data[start..end).</summary>
		public static string GetStringRange(byte[] data, int start, int end)
		{
			return GetString(data, start, end - start);
		}

		/// <summary>Base64 of data as ASCII bytes; wrapLines breaks lines after 76 characters (CRLF).</summary>
		public static byte[] Base64Encode(byte[] data, bool wrapLines)
		{
			string text = Convert.ToBase64String(data, wrapLines ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None);
			return Encoding.ASCII.GetBytes(text);
		}

		public static byte[] EncodeBase64(byte[] data) { return Base64Encode(data, false); }

		/// <summary>Base64 of data as a MIME body: lines of 76 characters, each ending in CRLF (nothing for no data).</summary>
		public static byte[] Base64Lines(byte[] data)
		{
			string text = Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks);
			return Encoding.ASCII.GetBytes(text.Length == 0 ? "" : text + "\r\n");
		}

		/// <summary>Decodes base64 text given as bytes; white space is skipped.</summary>
		public static byte[] DecodeBase64(byte[] data)
		{
			StringBuilder text = new StringBuilder(data.Length);
			foreach (byte b in data)
			{
				char c = (char)b;
				if (!char.IsWhiteSpace(c))
				{
					text.Append(c);
				}
			}
			return Convert.FromBase64String(text.ToString());
		}

		/// <summary>Encodes bytes: format 8 gives lower-case hex (file-name safe), any other base64.</summary>
		public static byte[] Encode(int format, byte[] data)
		{
			if (format == 8)
			{
				return Encoding.ASCII.GetBytes(ToHexString(data).ToLowerInvariant());
			}
			return Base64Encode(data, false);
		}

		public static string ToHexString(byte[] data)
		{
			StringBuilder text = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
			{
				text.Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}
			return text.ToString();
		}

		public static byte[] HexToBytes(string hex)
		{
			hex = hex.Replace(" ", "").Replace(":", "");
			byte[] result = new byte[hex.Length / 2];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
			return result;
		}

		public static int HexToInt(string hex)
		{
			return int.Parse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}

		public static long HexToLong(string hex)
		{
			return long.Parse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}

		public static long ParseLong(string text)
		{
			return long.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		/// <summary>Serial number in hex without separators or leading zero bytes, upper case.</summary>
		public static string NormalizeSerial(string serial)
		{
			string hex = serial.Replace(" ", "").Replace(":", "").ToUpperInvariant();
			while (hex.Length > 2 && hex.StartsWith("00", StringComparison.Ordinal))
			{
				hex = hex.Substring(2);
			}
			return hex;
		}

		/// <summary>A new id unique in this process and across hosts (time, counter, random).</summary>
		public static string NewUniqueId()
		{
			long count = System.Threading.Interlocked.Increment(ref uniqueCounter);
			byte[] random = new byte[6];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(random);
			}
			return DateTime.UtcNow.Ticks.ToString("x", CultureInfo.InvariantCulture) + "." + count.ToString(CultureInfo.InvariantCulture) + "." + ToHexString(random).ToLowerInvariant();
		}

		public static byte[] IntToBytes(int value)
		{
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		/// <summary>Decodes %xx escapes of a URL (the mode is kept for the callers' form).</summary>
		public static string UrlDecode(int mode, string url)
		{
			return Uri.UnescapeDataString(url);
		}

		/// <summary>Value of a header "name: value" in a block of header lines; "" when absent.</summary>
		public static string GetHeaderValue(string headers, string name)
		{
			foreach (string line in headers.Replace("\r\n", "\n").Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
				{
					return line.Substring(colon + 1).Trim();
				}
			}
			return "";
		}

		/// <summary>
		/// Cipher names as the S/MIME code compares them: upper case without separators, with "CBC"
		/// between AES/RC2 and the key length ("AES-128" gives "AESCBC128"); triple DES is "3DES".
		/// </summary>
		public static string Normalize(string name)
		{
			string text = name.ToUpperInvariant().Replace("-", "").Replace("_", "").Replace(" ", "");
			if (text == "TRIPLEDES" || text == "DESEDE" || text == "DESEDE3" || text == "DESEDE3CBC" || text == "3DESCBC")
			{
				return "3DES";
			}
			foreach (string family in new string[] { "AES", "RC2" })
			{
				if (text.StartsWith(family, StringComparison.Ordinal) && !text.StartsWith(family + "CBC", StringComparison.Ordinal) && text.Length > family.Length && char.IsDigit(text[family.Length]))
				{
					return family + "CBC" + text.Substring(family.Length);
				}
			}
			return text;
		}
	}
}
namespace Core
{
	/// <summary>Array copy and small process helpers.</summary>
	public static partial class ArrayCopyHelper
	{
		public static void Copy(Array source, int sourceIndex, Array target, int targetIndex, int count)
		{
			Array.Copy(source, sourceIndex, target, targetIndex, count);
		}

		/// <summary>Id of the running thread (shown in log time stamps).</summary>
		public static int CurrentThreadId()
		{
			return System.Threading.Thread.CurrentThread.ManagedThreadId;
		}
	}
}
