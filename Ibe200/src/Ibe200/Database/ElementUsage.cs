/*
 * Records how one element is used at one place: its element id, ordinal, position, occurrence
 * bounds, a qualifier character and a leading code, each read and written through a paired getter
 * and setter.
 */
namespace Ibe200.Database
{
	internal class ElementUsage : CloneableBase
	{
		private int leadingCode;
		private char qualifier;
		private int ordinal;
		private int position;
		private int minOccurs;
		private int maxOccurs;
		private string elementId = "";
		
		/// <summary>
		/// Position starts at 1, while ordinal and leading code start at 0; both occurrence bounds
		/// start at -1, below any real count.
		/// </summary>
		public ElementUsage()
		{
			ordinal = 0;
			position = 1;
			minOccurs = - 1;
			maxOccurs = - 1;
			leadingCode = 0;
			qualifier = '\0';
		}
		
		public int GetLeadingCode()
		{
			return leadingCode;
		}
		
		/// <summary>
		/// The char is widened to its numeric code, so GetLeadingCode returns an int, e.g. 65 after
		/// SetLeadingCode('A').
		/// </summary>
		public void SetLeadingCode(char value)
		{
			leadingCode = value;
		}
		
		public char GetQualifier()
		{
			return qualifier;
		}
		
		public void SetQualifier(char value)
		{
			qualifier = value;
		}
		
		public string GetElementId()
		{
			return elementId;
		}
		
		public void SetElementId(string value)
		{
			elementId = value;
		}
		
		public int GetOrdinal()
		{
			return ordinal;
		}
		
		public void SetOrdinal(int value)
		{
			ordinal = value;
		}
		
		public int GetMinOccurs()
		{
			return minOccurs;
		}
		
		public void SetMinOccurs(int value)
		{
			minOccurs = value;
		}
		
		public int GetMaxOccurs()
		{
			return maxOccurs;
		}
		
		public void SetMaxOccurs(int value)
		{
			maxOccurs = value;
		}
		
		public int GetPosition()
		{
			return position;
		}
		
		public void SetPosition(int value)
		{
			position = value;
		}
	}
}
