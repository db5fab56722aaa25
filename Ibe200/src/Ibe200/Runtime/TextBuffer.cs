using System;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// Text that is built up, read back and scanned. It can hold raw bytes as well: bytes set with
	/// SetBytes come back unchanged from GetBytes, and read as UTF-8 text; text comes back from
	/// GetBytes as UTF-8. A read position serves the scanning helpers.
	/// </summary>
	partial class TextBuffer
	{
		private StringBuilder text = new StringBuilder();
		private byte[] bytes;
		private int position;

		public TextBuffer()
		{
		}

		private StringBuilder Text()
		{
			if (bytes != null)
			{
				text = new StringBuilder(Encoding.UTF8.GetString(bytes));
				bytes = null;
			}
			return text;
		}

		public void Append(string value)
		{
			Text().Append(value);
		}

		public void Clear()
		{
			text = new StringBuilder();
			bytes = null;
			position = 0;
		}

		public int GetLength()
		{
			return bytes != null ? bytes.Length : text.Length;
		}

		public string GetValue()
		{
			return Text().ToString();
		}

		public void SetValue(string value)
		{
			Clear();
			text.Append(value);
		}

		public byte[] GetBytes()
		{
			return bytes != null ? bytes : Encoding.UTF8.GetBytes(text.ToString());
		}

		public void SetBytes(byte[] value)
		{
			Clear();
			bytes = value;
		}

		public bool EqualsText(string value)
		{
			return string.Equals(GetValue(), value, StringComparison.Ordinal);
		}

		public int GetPosition()
		{
			return position;
		}

		/// <summary>Moves the read position past one occurrence of c, if c is next.</summary>
		public void SkipChar(char c)
		{
			StringBuilder current = Text();
			if (position < current.Length && current[position] == c)
			{
				position++;
			}
		}

		public override string ToString()
		{
			return GetValue();
		}
	}
}
