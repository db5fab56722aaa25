using System.Text;
using System.Text.RegularExpressions;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// A relational condition between the elements of one segment or composite (an X12 syntax
	/// note or an EDIFACT dependency note). Its subjects are element names; the type says how
	/// their presence must combine:
	/// 1 not more than one present, 2 all or none (paired), 3 at least one (required),
	/// 4 one or none, 5 if the first is present all others must be (conditional), 6 if the first
	/// is present at least one other must be (list conditional), 7 if the first is present none
	/// of the others may be.
	/// </summary>
	internal class ElementEventHandler
	{
		/// <summary>Error code reported for a broken condition.</summary>
		public const int ConditionError = 15;

		private int type;
		private readonly ObjectList subjects = new ObjectList();

		public void SetType(int value)
		{
			type = value;
		}

		/// <summary>Empty names are ignored.</summary>
		public void AddSubject(string name)
		{
			if (name != null && name.Length > 0)
			{
				subjects.Add(name);
			}
		}

		/// <summary>
		/// Checks the condition on a segment or composite instance and reports a broken one to
		/// the sink.
		/// </summary>
		public void Validate(RepeatingElementBase element, int position, string segmentName, int segmentIndex, int line, int column, IRecordSink sink)
		{
			if (sink == null || subjects.Size() == 0)
			{
				return;
			}
			int present = 0;
			for (int i = 0; i < subjects.Size(); i++)
			{
				if (element.IsNonEmptyNamed((string)subjects.Get(i)))
				{
					present++;
				}
			}
			bool first = element.IsNonEmptyNamed((string)subjects.Get(0));
			int others = present - (first ? 1 : 0);
			string problem = null;
			string elementErrorCode = "2";
			switch (type)
			{
			case 1:
			case 4:
				if (present > 1)
				{
					problem = "not more than one of";
					elementErrorCode = "10";
				}
				break;
			case 2:
				if (present > 0 && present < subjects.Size())
				{
					problem = "all or none of";
				}
				break;
			case 3:
				if (present == 0)
				{
					problem = "at least one of";
				}
				break;
			case 5:
				if (first && others < subjects.Size() - 1)
				{
					problem = "all of";
				}
				break;
			case 6:
				if (first && others == 0)
				{
					problem = "at least one more of";
				}
				break;
			case 7:
				if (first && others > 0)
				{
					problem = "none other of";
					elementErrorCode = "10";
				}
				break;
			}
			if (problem != null)
			{
				string message = "Syntax rule broken in " + segmentName + ": " + problem + " " + JoinSubjects(", ") + " must be present.";
				sink.ReportError(ConditionError, message, segmentIndex, segmentName, "000", "8", elementErrorCode, position, line, column);
			}
		}

		private string JoinSubjects(string separator)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < subjects.Size(); i++)
			{
				if (i > 0)
				{
					text.Append(separator);
				}
				text.Append((string)subjects.Get(i));
			}
			return text.ToString();
		}

		/// <summary>The "relVal" node that the compiled schema reader reads back.</summary>
		public XmlNode ToDescriptor()
		{
			ObjectList attributes = new ObjectList();
			attributes.Add(XmlNodeFactory.CreateIntAttribute("valType", type));
			attributes.Add(XmlNodeFactory.CreateAttribute("subjects", JoinSubjects(",")));
			return XmlNodeFactory.CreateNode("relVal", attributes, "");
		}
	}

	/// <summary>A regular expression for the record parsers.</summary>
	internal class RecordPattern
	{
		private readonly Regex regex;

		public RecordPattern(string pattern)
		{
			regex = new Regex(pattern);
		}

		public PatternMatch Match(string text)
		{
			return new PatternMatch(regex.Match(text));
		}
	}

	/// <summary>The result of RecordPattern.Match.</summary>
	internal class PatternMatch
	{
		private readonly Match match;

		public PatternMatch(Match match)
		{
			this.match = match;
		}

		public bool IsMatch()
		{
			return match.Success;
		}

		/// <summary>The text of a numbered group; "" when the group did not take part.</summary>
		public string Group(int index)
		{
			return match.Groups[index].Value;
		}
	}
}
