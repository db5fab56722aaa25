using System.Collections.Generic;

namespace Ibe200.Database
{
	/// <summary>
	/// Gives the envelope elements of the built-in X12 and EDIFACT schemas their code lists, so
	/// that qualifier values are checked (CheckISAQualifiers). Elements are known by their
	/// description; the level is 0 for X12 and for HL7 elements, 1 for EDIFACT and for HL7
	/// components. Elements without a list are left as they are.
	/// </summary>
	static class Tracer
	{
		private static readonly Dictionary<string, string[]> Codes = new Dictionary<string, string[]>
		{
			{ "0:Authorization Information Qualifier", new[] { "00", "01", "02", "03", "04", "05", "06" } },
			{ "0:Security Information Qualifer", new[] { "00", "01" } },
			{ "0:Interchange ID Qualifier", new[] { "01", "02", "03", "04", "07", "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23", "24", "25", "26", "27", "28", "29", "30", "31", "32", "33", "34", "35", "36", "37", "38", "AM", "NR", "SA", "SN", "ZZ" } },
			{ "0:Acknowlegment Requested Code", new[] { "0", "1" } },
			{ "0:Interchange Usage Indicator Code", new[] { "I", "P", "T" } },
			{ "1:Syntax identifier", new[] { "UNOA", "UNOB", "UNOC", "UNOD", "UNOE", "UNOF", "UNOG", "UNOH", "UNOI", "UNOJ", "UNOK", "UNOW", "UNOX", "UNOY" } },
			{ "1:Syntax version number", new[] { "1", "2", "3", "4" } },
			{ "1:Test indicator", new[] { "1" } },
		};

		public static void Describe(int level, ElementDefinition element, string description)
		{
			if (element == null)
			{
				return;
			}
			string[] values;
			if (Codes.TryGetValue(level + ":" + description, out values))
			{
				foreach (string value in values)
				{
					element.AddAttribute(value, "");
				}
			}
		}

		public static void Describe(int level, SchemaNode3 element, string description)
		{
			Describe(level, element as ElementDefinition, description);
		}
	}
}
