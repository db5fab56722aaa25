namespace Ibe200.Database
{
	/// <summary>
	/// Splits text into tokens at any of the delimiter characters, skipping empty tokens; used for
	/// path steps ("a/b/c") and delimited lists.
	/// </summary>
	internal class EdiPathStep
	{
		private readonly string text;
		private readonly string delimiters;
		private int position;

		public EdiPathStep(string text, string delimiters) : this(text, delimiters, false)
		{
		}

		/// <summary>returnDelimiters is accepted for the callers' sake; delimiters are never returned.</summary>
		public EdiPathStep(string text, string delimiters, bool returnDelimiters)
		{
			this.text = text ?? "";
			this.delimiters = delimiters ?? "";
			SkipDelimiters();
		}

		private void SkipDelimiters()
		{
			while (position < text.Length && delimiters.IndexOf(text[position]) >= 0)
			{
				position++;
			}
		}

		public bool HasMoreTokens()
		{
			return position < text.Length;
		}

		public string NextToken()
		{
			int start = position;
			while (position < text.Length && delimiters.IndexOf(text[position]) < 0)
			{
				position++;
			}
			string token = text.Substring(start, position - start);
			SkipDelimiters();
			return token;
		}
	}
}
