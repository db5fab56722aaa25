using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Core;

namespace Ibe200.Database
{
	static partial class StringUtil
	{
		/// <summary>Bytes as upper-case hex text.</summary>
		public static string ToHex(byte[] data)
		{
			// Null gives an empty string rather than an exception.
			return ToHexString(data ?? new byte[0]);
		}

		/// <summary>Base64 of the bytes (wrapped in lines when lineBreaks is set).</summary>
		public static byte[] Encode(byte[] data, bool lineBreaks)
		{
			return Base64Encode(data, lineBreaks);
		}

		/// <summary>
		/// Digest of the bytes by digest id: 1 SHA-1, 2 MD5, 4 SHA-256, 5 SHA-384, 6 SHA-512; other ids
		/// give SHA-1.
		/// </summary>
		public static byte[] ComputeDigest(int algorithm, byte[] data)
		{
			string name;
			switch (algorithm)
			{
				case 2: name = "md5"; break;
				case 4: name = "sha-256"; break;
				case 5: name = "sha-384"; break;
				case 6: name = "sha-512"; break;
				default: name = "sha1"; break;
			}
			return HashProvider.ComputeHash(name, data);
		}
	}

	static partial class HashtableHelper
	{
		public static Thread CurrentThread()
		{
			return Thread.CurrentThread;
		}
	}

	partial class As2Component
	{
		/// <summary>Keeps any exception an event handler threw (as an engine error).</summary>
		public void SetEventError(Exception error)
		{
			// An EngineException is kept as it is; any other exception is wrapped in one.
			SetEventError(error as EngineException ?? new EngineException(error));
		}
	}

	partial class StringUtilities
	{
		/// <summary>A header value with its RFC 2047 encoded words ("=?charset?B|Q?text?=") decoded.</summary>
		public static string DecodeHeaderValue(string value)
		{
			// A value without "=?" is returned unchanged, and null becomes an empty string.
			if (string.IsNullOrEmpty(value) || value.IndexOf("=?", StringComparison.Ordinal) < 0)
			{
				return value ?? "";
			}
			StringBuilder result = new StringBuilder();
			int position = 0;
			while (position < value.Length)
			{
				int start = value.IndexOf("=?", position, StringComparison.Ordinal);
				// An encoded word needs "=?", two further '?' and a closing "?=" after them. If
				// any of these is missing, the rest of the value is copied literally.
				int q1 = start < 0 ? -1 : value.IndexOf('?', start + 2);
				int q2 = q1 < 0 ? -1 : value.IndexOf('?', q1 + 1);
				int end = q2 < 0 ? -1 : value.IndexOf("?=", q2 + 1, StringComparison.Ordinal);
				if (end < 0)
				{
					result.Append(value, position, value.Length - position);
					break;
				}
				// Text before and between encoded words is copied as it stands, whitespace
				// included.
				result.Append(value, position, start - position);
				string charset = value.Substring(start + 2, q1 - start - 2);
				string kind = value.Substring(q1 + 1, q2 - q1 - 1).ToUpperInvariant();
				string text = value.Substring(q2 + 1, end - q2 - 1);
				byte[] bytes;
				// Any encoding letter other than B is decoded as Q. Malformed base64 makes
				// FromBase64String throw FormatException.
				if (kind == "B")
				{
					bytes = Convert.FromBase64String(text);
				}
				else
				{
					// In Q text '_' stands for a space, so it is replaced before quoted-printable
					// decoding: "=?utf-8?Q?a_b?=" becomes "a b". The ASCII byte count equals
					// text.Length.
					bytes = new QuotedPrintableDecoder().Decode(Encoding.ASCII.GetBytes(text.Replace('_', ' ')), 0, text.Length);
				}
				result.Append(TextConverter.GetEncoding(charset).GetString(bytes));
				position = end + 2;
			}
			return result.ToString();
		}
	}

	partial class BigDecimalText
	{
		/// <summary>From big-endian two's complement bytes (a DER INTEGER's content).</summary>
		public BigDecimalText(byte[] twosComplement) : this(twosComplement != null && twosComplement.Length > 0 && twosComplement[0] >= 0x80 ? -1 : 1, Magnitude(twosComplement))
		{
		}

		/// <summary>
		/// Non-negative input is returned as it is: the same array, any leading zero included. Null
		/// or empty input gives an empty magnitude with sign 1.
		/// </summary>
		private static byte[] Magnitude(byte[] value)
		{
			if (value == null || value.Length == 0 || value[0] < 0x80)
			{
				return value ?? new byte[0];
			}
			// BigInteger reads little-endian two's complement, so the bytes are reversed, negated
			// and turned back to big-endian. {0xFF, 0x38} is -200; its magnitude comes out as
			// {0x00, 0xC8}, including the sign byte ToByteArray adds.
			byte[] little = new byte[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				little[i] = value[value.Length - 1 - i];
			}
			System.Numerics.BigInteger negative = new System.Numerics.BigInteger(little);
			byte[] magnitude = System.Numerics.BigInteger.Negate(negative).ToByteArray();
			Array.Reverse(magnitude);
			return magnitude;
		}
	}

}

namespace Core
{
	public partial class TextBuilder
	{
		public TextBuilder(int capacity)
		{
		}

		public TextBuilder()
		{
		}
	}

	public partial class TextConverter
	{
		public static byte[] StringToBytes(string text, string charset)
		{
			// A null text gives null, not an empty array.
			return text == null ? null : GetEncoding(charset).GetBytes(text);
		}
	}

	public partial class StreamHelper
	{
		public virtual void WriteBytes(byte[] buffer)
		{
			WriteRange(buffer, 0, buffer.Length);
		}
	}
}
