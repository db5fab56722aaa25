using System;
using System.Globalization;
using System.IO;
using System.Text;
using Core;

namespace Ibe200.Database
{
	partial class ElementTree
	{
		/// <summary>The lock object the documents of one message share.</summary>
		protected internal object Context
		{
			get { return syncRoot; }
		}

		protected internal const string NewLine = "\r\n";

		protected internal static int LengthOf(string text)
		{
			return text == null ? 0 : text.Length;
		}
	}

	partial class TextBuffer
	{
		public bool MatchesIgnoreCase(string value)
		{
			return string.Equals(GetValue(), value, StringComparison.OrdinalIgnoreCase);
		}

		public int ToInt()
		{
			return int.Parse(GetValue().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
	}

	static partial class StringUtil
	{
		public static bool StartsWithIgnoreCase(string text, string prefix)
		{
			return text != null && text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The 4-byte big-endian integer at offset.</summary>
		public static int ReadInt32(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}

		public static byte[] GetBytes(string text, Encoding encoding)
		{
			return encoding.GetBytes(text);
		}

		public static string FromInt(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}

	partial class ByteBuffer
	{
		/// <summary>Appends the low size bytes of value, most significant first.</summary>
		public void WriteInt(int value, int size)
		{
			AppendValue(value, size);
		}

		public void WriteString(string text)
		{
			AppendText(text);
		}

		public void WriteBytes(byte[] bytes)
		{
			Append(bytes);
		}
	}

	static partial class HashtableHelper
	{
		/// <summary>Copies a file (replacing the target).</summary>
		public static void CopyFile(FilePath source, FilePath target)
		{
			File.Copy(source.GetPath(), target.GetPath(), true);
		}
	}

	/// <summary>
	/// The text encoding of the RNIF 1.1 object and of the MIME parts read as text: ISO-8859-1 unless
	/// set, so every byte keeps its value.
	/// </summary>
	internal class TextEncoding
	{
		private static Encoding current = Encoding.GetEncoding("ISO-8859-1");

		public static Encoding GetDefault()
		{
			return current;
		}

		public static string GetString(byte[] data)
		{
			return current.GetString(data);
		}

		public static string GetString(byte[] data, int offset, int count)
		{
			return current.GetString(data, offset, count);
		}

		public void SetEncoding(Encoding value)
		{
			current = value ?? Encoding.GetEncoding("ISO-8859-1");
		}
	}

	partial class RnifMessage
	{
		private readonly TextEncoding mimeSettings = new TextEncoding();

		/// <summary>The encoding settings the message is read with.</summary>
		public TextEncoding GetMimeSettings()
		{
			return mimeSettings;
		}
	}


	partial class ContentTypeParser
	{
		/// <summary>True when the content comes from a stream rather than memory.</summary>
		protected internal bool IsStreamed
		{
			get { return contentStream != null; }
		}

		public void AppendContent(byte[] data, int offset, int count)
		{
			byte[] joined = new byte[body.Length + count];
			Array.Copy(body, joined, body.Length);
			Array.Copy(data, offset, joined, body.Length, count);
			SetBody(joined);
		}

		/// <summary>Makes the disposition name the file (keeping attachment or inline).</summary>
		public void SetDispositionFileName(string name)
		{
			string kind = HeaderEncoder2.GetMainValue(disposition);
			if (kind.Length == 0)
			{
				kind = "attachment";
			}
			disposition = string.IsNullOrEmpty(name) ? kind : kind + "; filename=\"" + Path.GetFileName(name) + "\"";
		}

		/// <summary>Takes the content from a file.</summary>
		public void LoadFile(string path, bool keepName)
		{
			SetBody(File.ReadAllBytes(path));
			if (keepName)
			{
				SetDataFile(path);
			}
		}
	}
}
