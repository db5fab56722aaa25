/*
 * Holds one entry from a SEF text section: a kind, a name, counts, usage code, data type, length,
 * repeat count, segment, composite and element ids, decimals and the text itself, each behind a
 * getter and setter.
 */
namespace Ibe200.Database
{
	internal class TextEntry : CloneableBase
	{
		private int kind;
		private string name = "";
		private int minCount;
		private int maxCount;
		private int usageCode;
		private string dataType = "";
		private int length;
		private int repeatCount;
		private string segmentId = "";
		private string compositeId = "";
		private string elementId = "";
		private int decimals;
		private string text = "";
		
		/// <summary>
		/// Numeric fields other than kind start at -1 and strings at empty, so an unset value can
		/// be told apart from zero.
		/// </summary>
		public TextEntry()
		{
			kind = 0;
			minCount = - 1;
			maxCount = - 1;
			usageCode = - 1;
			length = - 1;
			repeatCount = - 1;
			decimals = - 1;
		}
		
		public int GetKind()
		{
			return kind;
		}
		
		public string GetName()
		{
			return name;
		}
		
		public int GetMinCount()
		{
			return minCount;
		}
		
		public int GetMaxCount()
		{
			return maxCount;
		}
		
		public int GetUsageCode()
		{
			return usageCode;
		}
		
		public string GetDataType()
		{
			return dataType;
		}
		
		public int GetLength()
		{
			return length;
		}
		
		public int GetRepeatCount()
		{
			return repeatCount;
		}
		
		public string GetSegmentId()
		{
			return segmentId;
		}
		
		public string GetCompositeId()
		{
			return compositeId;
		}
		
		public string GetElementId()
		{
			return elementId;
		}
		
		public int GetDecimals()
		{
			return decimals;
		}
		
		public string GetText()
		{
			return text;
		}
		
		/// <summary>
		/// Describe uses this value as an array index, so it must stay within 0 to 3.
		/// </summary>
		public void SetKind(int value)
		{
			kind = value;
		}
		
		public void SetName(string value)
		{
			name = value;
		}
		
		public void SetMinCount(int value)
		{
			minCount = value;
		}
		
		public void SetMaxCount(int value)
		{
			maxCount = value;
		}
		
		public void SetUsageCode(int value)
		{
			usageCode = value;
		}
		
		public void SetDataType(string value)
		{
			dataType = value;
		}
		
		public void SetLength(int value)
		{
			length = value;
		}
		
		public void SetRepeatCount(int value)
		{
			repeatCount = value;
		}
		
		public void SetSegmentId(string value)
		{
			segmentId = value;
		}
		
		public void SetCompositeId(string value)
		{
			compositeId = value;
		}
		
		public void SetElementId(string value)
		{
			elementId = value;
		}
		
		public void SetDecimals(int value)
		{
			decimals = value;
		}
		
		public void SetText(string value)
		{
			text = value;
		}
		
		internal string GetDisplayPrefix()
		{
			return "";
		}
		
		/// <summary>
		/// Kind indexes the four names in the same order as the textKind values SefReader assigns,
		/// so kind 1 with text "abc" gives "SEGS abc"; a kind outside 0 to 3 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public string Describe()
		{
			string result = "";
			var sectionNames = new string[]{"SETS", "SEGS", "COMS", "ELMS"};
			result += sectionNames[kind];
			result = result + " " + text;
			return result;
		}
	}
}
