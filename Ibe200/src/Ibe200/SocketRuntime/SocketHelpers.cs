using System;
using System.Globalization;

namespace Ibe200.Database
{
	partial class ConfigItem
	{
		/// <summary>The value as a number: decimal, or hexadecimal after "0x" (as in "0x0B").</summary>
		public int GetIntValue()
		{
			string text = GetValue().Trim();
			int number;
			bool hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
			if (!int.TryParse(hex ? text.Substring(2) : text, hex ? NumberStyles.AllowHexSpecifier : NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new EngineException(0, "Invalid value for property: " + GetName());
			}
			return number;
		}
	}
}

namespace Core
{
	public static partial class ArrayCopyHelper
	{
		/// <summary>Milliseconds since 1 January 1970 (UTC).</summary>
		public static long CurrentTimeMillis()
		{
			return (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000L;
		}
	}
}
