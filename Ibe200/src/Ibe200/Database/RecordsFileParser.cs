/*
 * Parses a message structure file, written as a Python-style literal, into a MessageContext.
 * LoadInterchange opens the file. ParseStructure then takes the standard, id and description from
 * the file name and scans for the "from records... import" line. It loads that sibling records
 * file through LoadRecordDefs into a hashtable of RecordDef keyed by record name, and finally
 * reads the "structure = [...]" list as a tree of SegmentDef. All reading goes through one
 * EdiTokenReader. Each Read method consumes the tokens of its own construct and leaves the
 * following ',', ']' or '}' for its caller to check.
 */
using System;
using System.Collections;

namespace Ibe200.Database
{
	/// <summary>
	/// Reads a message structure file and the record definitions file that it imports.
	/// </summary>
	internal class RecordsFileParser : CloneableBase
	{
		//Compile this pattern for better performance.
		internal static RecordPattern X12FileNamePattern = new RecordPattern("(\\d{3,3})(\\d{5,5})\\d\\.py");

		//Compile this pattern for better performance.
		internal static RecordPattern EdifactFileNamePattern = new RecordPattern("(\\w{6,6})([a-zA-Z0-9]{4,4})\\w\\w\\.py");

		/// <summary>
		/// An IOException raised while opening or parsing becomes an EngineException. The reader is
		/// closed in every case, including when parsing throws.
		/// </summary>
		public static MessageContext LoadInterchange(String sPythonFileName)
		{
			Core.FilePath omInputFolder = new Core.FilePath(sPythonFileName);
			EdiTokenReader omReader = null;
			try
			{
				omReader = new EdiTokenReader(new Core.FileInputStream(omInputFolder));
				return ParseStructure(omReader, omInputFolder);
			}
			catch (System.IO.IOException e)
			{
				throw new EngineException(e);
			}
			finally {
				if (omReader != null) {
					omReader.Close();
				}
			}
		}

		/// <summary>
		/// Reads one element definition.
		/// </summary>
		/// <returns>The element, or null at the end of the list or of the file.</returns>
		protected internal static ParseState ReadElementDef(EdiTokenReader omReader)
		{
			//return null for EOF.
			if (omReader.IsEnd())
			{
				return null;
			}
			// A leading '[' opens the element entry and is skipped. The first field of a record
			// has its '[' already consumed by ReadRecordDef, so the name comes first there. A ']'
			// here closes the enclosing list, which also lets a list end with a trailing comma,
			// and yields null.
			String sElementName = omReader.ReadToken();
			if (omReader.IsToken(sElementName, "["))
			{
				sElementName = omReader.ReadToken();
			}
			else if (omReader.IsToken(sElementName, "]"))
			{
				return null;
			}
			omReader.RequireNonEmpty(sElementName,"element name");
			ParseState omElement = new ParseState();
			// The values land in ParseState fields that InterchangeConverter reads back: the tag
			// name, the usage letter in the escape char, the min length in depth, the max length
			// in count and the data type code in text.
			omElement.SetTagName(sElementName);
			omReader.Expect(omReader.ReadToken(), ",");
			sElementName = omReader.ReadExpected("element usage");
			// Only the first character of the usage token is kept; InterchangeConverter maps 'M'
			// to min occurs 1 and any other letter to 0.
			omElement.SetEscapeChar(sElementName[0]);
			omReader.Expect(omReader.ReadToken(), ",");
			sElementName = omReader.ReadExpected("element max length, '(' or '['");
			// The third value decides the shape. '[' starts a sub-element list, and '(' starts a
			// min/max pair, so (2, 8) gives depth 2 and count 8. Anything else is the exact max
			// length, with depth left unset.
			if (omReader.IsToken(sElementName, "["))
			{
				// composite element
				ReadCompositeElements(omElement, omReader);
				// ReadCompositeElements stops on the ']' of the sub-element list; this one closes
				// the composite's own entry, which carries no data type.
				omReader.Expect(omReader.ReadToken(), "]");
				return omElement;
			}
			else if (omReader.IsToken(sElementName, "("))
			{
				//have min/max length
				sElementName = omReader.ReadExpected("element min length");
				omElement.SetDepth(Hl7Utilities.ParseInt(sElementName));
				omReader.Expect(omReader.ReadToken(), ",");
				sElementName = omReader.ReadExpected("element max length");
				omElement.SetCount(Hl7Utilities.ParseInt(sElementName));
				omReader.Expect(omReader.ReadToken(), ")");
			}
			else
			{
				//have exact length
				omElement.SetCount(Hl7Utilities.ParseInt(sElementName));
			}
			omReader.Expect(omReader.ReadToken(), ",");
			sElementName = omReader.ReadToken();
			omReader.RequireNonEmpty(sElementName, "element data type");
			omElement.SetText(sElementName);
			// Consumes the element's closing ']', so the caller next sees ',' or the ']' of its
			// list.
			omReader.Expect(omReader.ReadToken(), "]");

			return omElement;
		}

		private static void ReadCompositeElements(ParseState omElement, EdiTokenReader omReader)
		{
			while (true)
			{
				// Sub-elements are read until a ']' follows one of them, or until ReadElementDef
				// itself meets ']' after a trailing comma, or reaches end of input.
				ParseState omSubElement = ReadElementDef(omReader);
				if (omSubElement == null)
				{
					break;
				}
				omElement.AddChild(omSubElement);
				String element = omReader.ReadToken();
				if (omReader.IsToken(element, "]"))
				{
					break;
				}
				else
				{
					omReader.Expect(element, ",");
				}
			}
		}

		/// <summary>
		///
		/// Parse file like records00401*4010.py. A sample file is 
		/// <code>
		/// recorddefs = {
		/// 'BIG': 
		/// [['BOTSID', 'M', 3, 'AN'], 
		///  ['BIG01', 'M', 8, 'DT'], 
		///  ['ASI01', 'M', 80, 'AN']],
		/// 'BIG_FG':
		/// [['BOTSID', 'M', 3, 'AN'], 
		///  ['BIG01', 'M', 8, 'DT'], 
		///  ['ASI01', 'M', 80, 'AN']]
		/// }
		/// </code>
		/// </summary>
		public static Hashtable LoadRecordDefs(Core.FilePath omInputFolder)
		{
			EdiTokenReader omReader = new EdiTokenReader(new Core.FileInputStream(omInputFolder));
			try
			{
				return ReadRecordDefs(omReader);
			} finally {
				omReader.Close();
			}
		}

		public static Hashtable ReadRecordDefs(EdiTokenReader omReader)
		{
			Hashtable omRecordDefs = new Hashtable();
			String keyword = null;
			// Every token before the recorddefs keyword is skipped; reaching end of input first
			// throws a premature-end error naming recorddefs.
			do
			{
				keyword = omReader.ReadToken();
				omReader.RequireNonEmpty(keyword, "recorddefs");
			} while (!omReader.IsToken(keyword, "recorddefs"));

			omReader.Expect(omReader.ReadToken(), "=");
			omReader.Expect(omReader.ReadToken(), "{");
			while (true)
			{
				RecordDef omSegment = ReadRecordDef(omReader);
				if (omSegment == null)
				{
					break;
				}
				// Records are keyed by their tag, so 'BIG' and 'BIG_FG' in the sample are separate
				// entries.
				HashtableHelper.Put(omRecordDefs, omSegment.GetRecordName(), omSegment);
				// A ',' followed by '}' also ends the loop, because ReadRecordDef returns null on
				// '}'.
				keyword = omReader.ReadExpected(", or }");
				if (omReader.IsToken(keyword, "}"))
				{
					break;
				}
				omReader.Expect(keyword, ",");
			}
			return omRecordDefs;
		}

		public static RecordDef ReadRecordDef(EdiTokenReader omReader)
		{
			//return null for EOF.
			if (omReader.IsEnd())
			{
				return null;
			}

			String keyword = omReader.ReadToken();
			// A missing token (end of input) or '}' ends the dictionary.
			if (Hl7Utilities.IsNullOrEmpty(keyword) || omReader.IsToken(keyword, "}"))
			{
				return null;
			}
			String segmentTag = keyword;
			omReader.Expect(omReader.ReadToken(), ":");

			RecordDef omSegment = new RecordDef(segmentTag);
			// The value starts with '[[': the outer '[' is read without a check, and the second
			// token, the first field's own '[', must be '['.
			keyword = omReader.ReadToken();
			keyword = omReader.ReadToken();
			omReader.Expect(keyword, "[");
			while (true)
			{
				ParseState omElement = ReadElementDef(omReader);
				if (omElement == null) {
					break;
				}
				omSegment.AddField(omElement);
				keyword = omReader.ReadExpected(", or ]");
				if (omReader.IsToken(keyword, "]")) {
					break;
				}
				omReader.Expect(keyword, ",");
			}
			return omSegment;
		}

		/// <summary>
		/// Reads one segment entry of the structure, with its nested levels.
		/// </summary>
		/// <returns>The segment, or null at the end of the list or of the file.</returns>
		public static SegmentDef ReadSegment(EdiTokenReader omReader)
		{
			//return null for EOF.
			if (omReader.IsEnd())
			{
				return null;
			}
			// A segment is a dictionary literal: '{' is skipped so that keyword holds the first
			// key, and a ']' closes the enclosing LEVEL or structure list and yields null.
			String keyword = omReader.ReadToken();
			if (omReader.IsToken(keyword, "{"))
			{
				keyword = omReader.ReadToken();
			}
			else if (omReader.IsToken(keyword, "]"))
			{
				return null;
			}

			SegmentDef omLoop = new SegmentDef();
			while (true)
			{
				String element = keyword;
				omReader.Expect(omReader.ReadToken(), ":");
				// For {'ID': 'BEG', 'MIN': 1, 'MAX': 1, 'LEVEL': []} this gives tag BEG, bounds
				// 1..1 and no children, so HasChildren is false.
				if (StringUtil.AreEqual(element, "ID"))
				{
					omLoop.SetTag(omReader.ReadExpected("segment tag"));
				}
				else if (StringUtil.AreEqual(element, "MIN"))
				{
					omLoop.SetMinOccurs(Hl7Utilities.ParseInt(omReader.ReadExpected("min occurs")));
				}
				else if (StringUtil.AreEqual(element, "MAX"))
				{
					omLoop.SetMaxOccurs(Hl7Utilities.ParseInt(omReader.ReadExpected("max occurs")));
				}
				else if (StringUtil.AreEqual(element, "LEVEL"))
				{
					// Recurses through ReadLevel, so nesting in the file becomes depth in the
					// SegmentDef tree.
					ReadLevel(omReader, omLoop);
				}
				keyword = omReader.ReadToken();
				if (omReader.IsToken(keyword, "}"))
				{
					break;
				}
				omReader.Expect(keyword, ",");
				keyword = omReader.ReadExpected("field name");
			}
			return omLoop;
		}

		private static void ReadLevel(EdiTokenReader omReader, SegmentDef omParentLoop)
		{
			String keyword = null;
			omReader.Expect(omReader.ReadToken(), "[");
			do
			{
				// For an empty list '[]', ReadSegment reads the ']' and returns null, so no
				// children are added.
				SegmentDef omLoop = ReadSegment(omReader);
				if (omLoop == null)
				{
					break;
				}
				omParentLoop.AddChild(omLoop);
				keyword = omReader.ReadExpected(", or ]");
			} while (!omReader.IsToken(keyword, "]"));
		}

		private static MessageContext ParseStructure(EdiTokenReader omReader, Core.FilePath omInputFolder)
		{
			String keyword = null;
			MessageContext omSchema = new MessageContext();

			String sFileName = omInputFolder.GetName();
			// Level, id and description come only from the file name; the body of the file does
			// not set them.
			ParseFileName(omSchema, sFileName);

			//scan the .py file for that line: "from records00401 import recorddefs"
			while (true)
			{
				// Tokens are skipped until 'from' is followed by a name starting with "records",
				// so other imports are passed over. Running out of tokens throws a premature-end
				// error.
				keyword = omReader.ReadExpected("records file name");
				if (omReader.IsToken("from", keyword))
				{
					keyword = omReader.ReadExpected("import file name");
					if (keyword.StartsWith("records", System.StringComparison.Ordinal))
					{
						break;
					}
				}
			}

			// The records file is looked up beside the structure file; "from records00401 import
			// recorddefs" loads records00401.py from the same folder, in full, before the
			// structure is read.
			Core.FilePath omInputFile = new Core.FilePath(omInputFolder.GetParent(), keyword + ".py");
			omSchema.SetIndex(LoadRecordDefs(omInputFile));

			do
			{
				keyword = omReader.ReadToken();
				omReader.RequireNonEmpty(keyword, "structure");
			} while (!omReader.IsToken(keyword, "structure"));

			omReader.Expect(omReader.ReadToken(), "=");
			omReader.Expect(omReader.ReadToken(), "[");
			// Only the first entry of the structure list is kept as the root, and its children
			// come from its LEVEL list. One trailing ',' is accepted before the closing ']'.
			omSchema.SetRootSet(ReadSegment(omReader));
			keyword = omReader.ReadToken();
			if (keyword.Equals(","))
			{
				keyword = omReader.ReadToken();
			}
			omReader.Expect(keyword, "]");
			return omSchema;
		}

		private static void ParseFileName(MessageContext om5010, String sPythonFileName)
		{
			//Try the X12 message file name, like records00401*4010.py.
			lock (X12FileNamePattern) {
				// The static pattern is shared by all callers, so matching runs under a lock on
				// it. For a name of nine digits followed by .py, group 1 is the first three digits
				// and group 2 the next five; the ninth is not captured. A match sets level 0 and
				// returns without trying the EDIFACT form.
				PatternMatch match = X12FileNamePattern.Match(sPythonFileName);
				if (match.IsMatch()) {
					om5010.SetLevel(0);
					om5010.SetId(match.Group(1).ToUpper(System.Globalization.CultureInfo.InvariantCulture));
					om5010.SetDescription(match.Group(2).ToUpper(System.Globalization.CultureInfo.InvariantCulture));
					return;
				}
			}

			//Try the EDIFACT message file style, like iftmbcbc.py.
			lock (EdifactFileNamePattern) {
				// The EDIFACT form is six word characters, four letters or digits, two more word
				// characters and .py. Groups 1 and 2 become id and description, and level is 1. If
				// neither pattern matches, level, id and description keep their prior values.
				PatternMatch match = EdifactFileNamePattern.Match(sPythonFileName);
				if (match.IsMatch()) {
					om5010.SetLevel(1);
					om5010.SetId(match.Group(1).ToUpper(System.Globalization.CultureInfo.InvariantCulture));
					om5010.SetDescription(match.Group(2).ToUpper(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}
	}
}
