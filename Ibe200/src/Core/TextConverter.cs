using System.Text;

namespace Core
{
	/// <summary>
	/// Turns bytes into text with a named charset; a missing or unknown name falls back to UTF-8.
	/// </summary>
	public partial class TextConverter
	{
		public static string BytesToString(byte[] bytes, string charset)
		{
			if (bytes == null)
			{
				return null;
			}
			return GetEncoding(charset).GetString(bytes);
		}

		public static Encoding GetEncoding(string charset)
		{
			if (charset == null || charset.Length == 0)
			{
				return Encoding.UTF8;
			}
			try
			{
				return Encoding.GetEncoding(charset);
			}
			catch (System.ArgumentException)
			{
				return Encoding.UTF8;
			}
		}
	}
}
