/*
 * Holds six values for one column, set once through the constructor and read back through getters;
 * with no setters, an instance never changes after construction.
 */
namespace Ibe200.Database
{
	internal class ColumnSpec : CloneableBase
	{
		private char leadingChar;
		private char trailingChar;
		private int minimum;
		private int maximum;
		private int step;
		private int count;
		
		/// <summary>
		/// The parameterless form leaves both characters as '\0' and every number at zero.
		/// </summary>
		public ColumnSpec()
		{
			leadingChar = '\0';
			trailingChar = '\0';
			minimum = 0;
			maximum = 0;
			step = 0;
			count = 0;
		}
		
		public ColumnSpec(char leadingChar, char trailingChar, int minimum, int maximum, int step, int count)
		{
			this.leadingChar = leadingChar;
			this.trailingChar = trailingChar;
			this.minimum = minimum;
			this.maximum = maximum;
			this.step = step;
			this.count = count;
		}
		
		public char GetLeadingChar()
		{
			return leadingChar;
		}
		
		public char GetTrailingChar()
		{
			return trailingChar;
		}
		
		public int GetMinimum()
		{
			return minimum;
		}
		
		public int GetMaximum()
		{
			return maximum;
		}
		
		public int GetStep()
		{
			return step;
		}
		
		public int GetCount()
		{
			return count;
		}
	}
}
