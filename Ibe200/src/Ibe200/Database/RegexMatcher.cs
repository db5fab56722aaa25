/*
 * Wraps .NET Regex: integer flag bits become RegexOptions, always culture-invariant, and each call
 * matches the stored pattern through the static Regex methods. Replace builds a matcher with no
 * options, returns the input unchanged when nothing matches, and otherwise hands the work to
 * MatchSet.
 */
using System.Text.RegularExpressions;
namespace Ibe200.Database
{
	internal class RegexMatcher
	{
		public const int NoOptions = 0;
		public const int SingleLineOption = 1;
		public const int MultiLineOption = 2;
		public const int IgnoreCaseOption = 4;
		private string pattern = "";
		private RegexOptions options;
		public RegexMatcher(string pattern)
			: this(pattern, 0)
		{
		}
		public RegexMatcher(string pattern, int flags)
		{
			options = RegexOptions.None;
			// Single-line takes precedence over multi-line, so flags 3 sets only Singleline.
			if ((flags & 1) == 1)
			{
				options |= RegexOptions.Singleline;
			}
			else if ((flags & 2) == 2)
			{
				options |= RegexOptions.Multiline;
			}
			if ((flags & 4) == 4)
			{
				options |= RegexOptions.IgnoreCase;
			}
			options |= RegexOptions.CultureInvariant;
			this.pattern = pattern;
		}
		public string GetPattern()
		{
			return pattern;
		}
		public bool IsMatch(string input)
		{
			return Regex.IsMatch(input, pattern, options);
		}
		public MatchSet Matches(string input)
		{
			return new MatchSet(input, Regex.Matches(input, pattern, options));
		}
		public static string Replace(string input, string pattern, string replacement)
		{
			RegexMatcher matcher = new RegexMatcher(pattern, 0);
			MatchSet matches = matcher.Matches(input);
			// With no match, the input itself is returned and ReplaceMatches is never called.
			if (!matches.HasMatches())
			{
				return input;
			}
			return matches.ReplaceMatches(replacement);
		}
	}
}
