/*
 * Declares named character and integer constants for the database code, plus ValueRange, which
 * holds a string value, a label, an offset and a count set through its constructors.
 */
namespace Ibe200.Database
{
	internal class Constants
	{
		public const char NullChar = '\u0000';
		public const char MarkerM = 'M';
		public const char MarkerO = 'O';
		public const char MarkerC = 'C';
		public const char MarkerX = 'X';
		public const char Bang = '!';
		/// <summary>
		/// DotDelimiter and DotSeparator hold the same character, as do the Dollar, Dash and
		/// Ampersand pairs, so a comparison against either name of a pair gives the same result.
		/// </summary>
		public const char DotDelimiter = '.';
		public const char DollarPrefix = '$';
		public const char DashPrimary = '-';
		public const char AmpersandPrimary = '&';
		public const char DotSeparator = '.';
		public const char Hash = '#';
		public const char At = '@';
		public const char DollarSuffix = '$';
		public const char DashSecondary = '-';
		public const char AmpersandSecondary = '&';
		public const char Plus = '+';
		public const int KindOne = 1;
		public const int KindTwo = 2;
		public const int KindThree = 3;
		public const int KindFour = 4;
		public const int KindFive = 5;
		public const int KindSix = 6;
		public const int KindSeven = 7;
		public const int StateZero = 0;
		public const int StateOne = 1;
		public const int LevelZero = 0;
		public const int LevelOne = 1;
		public const int LevelTwo = 2;
		public const int LevelThree = 3;
		public const int MinusTwo = -2;
		/// <summary>
		/// Same value as int.MaxValue.
		/// </summary>
		public const int IntegerMax = 2147483647;
		public const int ModeZero = 0;
		public const int ModeOne = 1;
		public Constants()
		{
		}
	}
	/// <summary>
	/// Offers only getters, so a ValueRange keeps what its constructor gave it. The parameterless
	/// form yields value "0", an empty label and zero offset and count.
	/// </summary>
	internal class ValueRange : CloneableBase
	{
		private int offset;
		private int count;
		private string value = "0";
		private string label = "";
		public ValueRange()
		{
			value = "0";
			offset = 0;
			count = 0;
		}
		public ValueRange(string rangeValue, string rangeLabel, int rangeOffset, int rangeCount)
		{
			value = rangeValue;
			label = rangeLabel;
			offset = rangeOffset;
			count = rangeCount;
		}
		public string GetValue()
		{
			return value;
		}
		public string GetLabel()
		{
			return label;
		}
		public int GetOffset()
		{
			return offset;
		}
		public int GetCount()
		{
			return count;
		}
	}
}
