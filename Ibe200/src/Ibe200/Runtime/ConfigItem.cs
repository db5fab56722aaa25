using System;
using System.Globalization;

namespace Ibe200.Database
{
	/// <summary>
	/// One configuration request, as passed to Config: "Name" asks for a value, "Name=Value" sets
	/// one. A name may carry an index or parameter in brackets or parentheses, for example
	/// "FromId[2]=x" or "GetFieldValue(path)".
	/// </summary>
	partial class ConfigItem
	{
		private readonly string name;
		private readonly string parameter;
		private readonly string value;
		private readonly bool query;

		public ConfigItem(string entry)
		{
			if (entry == null)
			{
				entry = "";
			}
			int equals = entry.IndexOf('=');
			string fullName = equals < 0 ? entry : entry.Substring(0, equals);
			query = equals < 0;
			value = equals < 0 ? "" : entry.Substring(equals + 1);
			fullName = fullName.Trim();
			int open = fullName.IndexOfAny(new char[] { '[', '(' });
			if (open > 0 && (fullName.EndsWith("]") || fullName.EndsWith(")")))
			{
				parameter = fullName.Substring(open + 1, fullName.Length - open - 2);
				fullName = fullName.Substring(0, open).Trim();
			}
			else
			{
				parameter = "";
			}
			name = fullName;
		}

		public string GetName()
		{
			return name;
		}

		/// <summary>Names compare without regard to case.</summary>
		public bool Is(string settingName)
		{
			return string.Equals(name, settingName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>True when the request reads the setting, false when it sets it.</summary>
		public bool IsQuery()
		{
			return query;
		}

		public string GetValue()
		{
			return value;
		}

		/// <summary>"True", "Yes", "On" and non-zero numbers are true; anything else is false.</summary>
		public bool GetBool()
		{
			string text = value.Trim();
			if (text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			long number;
			return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number != 0;
		}

		/// <summary>Throws EngineException when the value is not a whole number.</summary>
		public int GetInt()
		{
			int number;
			if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new EngineException(0, "Invalid value for property: " + name);
			}
			return number;
		}

		/// <summary>The text in brackets or parentheses after the name, or "".</summary>
		public string GetParameter()
		{
			return parameter;
		}

		/// <summary>The bracketed index after the name; 0 when there is none.</summary>
		public int GetIndex()
		{
			int index;
			if (parameter.Length == 0 || !int.TryParse(parameter.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
			{
				return 0;
			}
			return index;
		}
	}
}
