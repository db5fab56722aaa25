using System.Text;

namespace Core
{
	/// <summary>
	/// Text assembled piece by piece; Append returns the builder so calls can be chained.
	/// </summary>
	public partial class TextBuilder
	{
		private readonly StringBuilder text = new StringBuilder();

		public TextBuilder Append(string value)
		{
			text.Append(value);
			return this;
		}

		public TextBuilder Append(char value)
		{
			text.Append(value);
			return this;
		}

		public string ToText()
		{
			return text.ToString();
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
