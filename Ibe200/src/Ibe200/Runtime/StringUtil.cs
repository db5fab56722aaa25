using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// String and byte helpers shared by the engine. Substring takes a begin and an end index (the
	/// end is exclusive); text without a named encoding is UTF-8.
	/// </summary>
	static partial class StringUtil
	{
		public static bool IsNullOrEmpty(string text)
		{
			return text == null || text.Length == 0;
		}

		/// <summary>Null-safe, case-sensitive comparison.</summary>
		public static bool AreEqual(string a, string b)
		{
			return string.Equals(a, b, StringComparison.Ordinal);
		}

		/// <summary>Null-safe comparison that ignores case.</summary>
		public static bool EqualsIgnoreCase(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static string Substring(string text, int begin, int end)
		{
			return text.Substring(begin, end - begin);
		}

		public static string Substring(string text, int begin)
		{
			return text.Substring(begin);
		}

		public static byte[] GetBytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		public static byte[] GetBytes(string text, string encoding)
		{
			return Core.TextConverter.GetEncoding(encoding).GetBytes(text);
		}

		public static string GetString(byte[] bytes)
		{
			return Encoding.UTF8.GetString(bytes);
		}

		public static string GetString(byte[] bytes, string encoding)
		{
			return Core.TextConverter.GetEncoding(encoding).GetString(bytes);
		}

		public static string GetString(byte[] bytes, int offset, int count)
		{
			return Encoding.UTF8.GetString(bytes, offset, count);
		}

		public static byte[] CopyRange(byte[] bytes, int offset, int count)
		{
			byte[] copy = new byte[count];
			Array.Copy(bytes, offset, copy, 0, count);
			return copy;
		}

		/// <summary>The number in the text, or -1 when it holds none.</summary>
		public static int ParseInt(string text)
		{
			int value;
			if (text == null || !int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return -1;
			}
			return value;
		}

		public static string[] Split(string text, string separator)
		{
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		public static string[] Split(string text, string separator, bool trim)
		{
			return Split(text, separator, trim, false);
		}

		/// <summary>
		/// Splits on the separator, trimming each part when asked; empty parts are dropped unless
		/// keepEmpty is set.
		/// </summary>
		public static string[] Split(string text, string separator, bool trim, bool keepEmpty)
		{
			List<string> parts = new List<string>();
			foreach (string part in text.Split(new string[] { separator }, StringSplitOptions.None))
			{
				string value = trim ? part.Trim() : part;
				if (keepEmpty || value.Length > 0)
				{
					parts.Add(value);
				}
			}
			return parts.ToArray();
		}

		/// <summary>Hexadecimal code of a character, upper case, for example "1F".</summary>
		public static string ToHex(char c)
		{
			return ((int)c).ToString("X", CultureInfo.InvariantCulture);
		}
	}
}
