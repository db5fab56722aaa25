/*
 * Describes the EDIFACT service segments that wrap interchanges and groups, and handles their
 * delimiters. Reading goes through CreateRecord. A UNA string only updates the shared delimiter
 * buffer. A UNB string sets the syntax version from its syntax-identifier component and is then
 * parsed against the matching UNB definition. Two sets of UNB/UNG/UNE/UNZ definitions are built up
 * front, one for version 3 and one for version 4, and CreateNode chooses between them using the
 * version last read or set. GetSignature and ParseUnaSegment convert between the delimiter buffer
 * and a UNA string. The UNH helpers carry the message version through GetText/SetText.
 */
using System; //Core system functions

#pragma warning disable 0618
namespace Ibe200.Database
{
	class EdifactSyntax : RecordCodecBase
	{
		/// <summary>
		/// ValueIndex and DetailIndex are both 4, so FormatValue and FormatDetail return the same
		/// element.
		/// </summary>
		private const int ValueIndex = 4;
		private const int DetailIndex = 4;
		/// <summary>
		/// Starts at 1 and is overwritten by ReadUnbRecord; any value of 4 or more makes CreateNode
		/// return the version-4 definitions.
		/// </summary>
		private int _syntaxVersion = 1;
		/// <summary>
		/// Written into UNH composite 1, component 3 by WriteAttribute. Reset restores it, but
		/// ResetState does not.
		/// </summary>
		private string _serviceTag = "UN";

		/// <summary>
		/// Besides indexing elements, these constants are used as plain numbers:
		/// ProtectedFourthIndex is the version-4 threshold, and ProtectedFirstIndex is a substring
		/// length and the Tracer level.
		/// </summary>
		protected internal const int ProtectedFirstIndex = 1;
		protected internal const int ProtectedThirdIndex = 3;
		protected internal const int ProtectedFourthIndex = 4;
		private const int ReservedOne = 1;
		private const int ReservedZero = 0;
		private const int TextIndex = 0;
		/// <summary>
		/// Reused for every UNB read; ReadUnbRecord clears it and sets its delimiters before each
		/// parse.
		/// </summary>
		private SchemaParser2 _parser = new SchemaParser2();

		/// <summary>
		/// CreateNode hands out these same instances rather than new ones, so every record given a
		/// definition refers to one of these eight shared nodes.
		/// </summary>
		private SegmentNode _unbSegment = new SegmentNode();
		private SegmentNode _ungSegment = new SegmentNode();
		private SegmentNode _uneSegment = new SegmentNode();
		private SegmentNode _unzSegment = new SegmentNode();

		private SegmentNode _unbSegmentV4 = new SegmentNode();
		private SegmentNode _ungSegmentV4 = new SegmentNode();
		private SegmentNode _uneSegmentV4 = new SegmentNode();
		private SegmentNode _unzSegmentV4 = new SegmentNode();


		/// <summary>
		/// Slots and definitions are built after the parser is initialised. BuildSegmentDefinitions
		/// checks IsActive to decide whether to attach Tracer descriptions.
		/// </summary>
		public EdifactSyntax()
		{
			_parser.Initialize(null);
			InitializeSlots();
			BuildSegmentDefinitions();
		} //EdifactSyntax()

		/// <summary>
		/// Resets only the version and parser state. The service tag survives, unlike in Reset.
		/// </summary>
		public override void ResetState()
		{
			_syntaxVersion = 1;
			base.ResetState();
			_parser.Initialize(null);
		} //ResetState()

		public override int GetDepth()
		{
			return 1;
		} //GetDepth()

		public int GetSyntaxVersion()
		{
			return _syntaxVersion;
		} //GetSyntaxVersion()
		public void SetSyntaxVersion(int version)
		{
			_syntaxVersion = version;
		} //SetSyntaxVersion()

		public string GetServiceTag()
		{
			return _serviceTag;
		} //GetServiceTag()
		public void SetServiceTag(string tag)
		{
			_serviceTag = tag;
		} //SetServiceTag()

		/// <summary>
		/// Turns a space repetition separator into '\0' before the base class processes the buffer,
		/// so "no repetition" is stored as zero.
		/// </summary>
		protected internal override void LoadBuffer(Delimiters delimiters)
		{
			ApplyRepetitionSeparator(delimiters, delimiters.RepetitionSeparator());
			base.LoadBuffer(delimiters);
		} //LoadBuffer()

		/// <summary>
		/// Descriptions are attached to the Tracer only while active, so the definitions are
		/// rebuilt only when the flag actually changes.
		/// </summary>
		public override void SetActive(bool active)
		{
			if (active != IsActive())
			{
				base.SetActive(active);
				BuildSegmentDefinitions();
			}
		} //SetActive()

		/// <summary>
		/// Sets the default delimiters used when no UNA is present: element '+', segment ''',
		/// component ':', repetition '*', release '?'.
		/// </summary>
		public override void ResetBuffer(Delimiters delimiters)
		{
			delimiters.SetElementSeparator('+');
			delimiters.SetSegmentTerminator('\'');
			delimiters.SetSubElementSeparator(':');
			delimiters.SetRepetitionSeparator('*');
			delimiters.SetReleaseCharacter('?');
		} //ResetBuffer()

		public override string FormatValue(SegmentGroup record)
		{
			return record.GetSegmentValue(ValueIndex);
		} //FormatValue()
		public override string FormatDetail(SegmentGroup record)
		{
			return record.GetSegmentValue(DetailIndex);
		} //FormatDetail()

		public override string FormatText(SegmentGroup record)
		{
			return record.GetSegmentValue(TextIndex);
		} //FormatText()

		/// <summary>
		/// Returns the first repetition of element 1 when it has repetitions; otherwise it returns
		/// the element's raw current text.
		/// </summary>
		public override string FormatFirst(SegmentGroup record)
		{
			RepeatingElement element = record.GetSegment(ProtectedFirstIndex);
			if (element.GetRepetitionCount() > 0)
			{
				return element.GetRepetitionAt(0).GetValue();
			}
			return element.GetCurrentRaw();
		} //FormatFirst()

		public override void Reset()
		{
			_syntaxVersion = 1;
			_serviceTag = "UN";
			base.Reset();
			_parser.Reset();
		} //Reset()

		/// <summary>
		/// For UNH only, joins repetition 1 and, if present, repetition 2 of element 1 into the
		/// text. For example, UNH+1+ORDERS:D:96A:UN' has 4 repetitions, so the text becomes "D" +
		/// "96A" = "D96A". With fewer than 2 repetitions, the previous text stays.
		/// </summary>
		public override void ClearRecord(SegmentGroup record)
		{
			if ("UNH".Equals(record.GetDefinitionName()))
			{
				RepeatingElement element = record.GetSegment(ProtectedFirstIndex);
				int count = element.GetRepetitionCount();
				if (count >= 2)
				{
					string version = element.GetRepetitionAt(ProtectedFirstIndex).GetValue();
					if (count >= 3)
					{
						version = version + element.GetRepetitionAt(2).GetValue();
					}
					SetText(version);
				}
			}
		} //ClearRecord()

		/// <summary>
		/// Returns null for any tag other than UNB, UNG, UNE or UNZ, including UNH and UNT.
		/// </summary>
		public override SegmentNode CreateNode(string tag)
		{
			if ("UNB".Equals(tag))
			{
				if (_syntaxVersion >= ProtectedFourthIndex)
				{
					return _unbSegmentV4;
				}
				return _unbSegment;
			}
			if ("UNG".Equals(tag))
			{
				if (_syntaxVersion >= ProtectedFourthIndex)
				{
					return _ungSegmentV4;
				}
				return _ungSegment;
			}
			if ("UNE".Equals(tag))
			{
				if (_syntaxVersion >= ProtectedFourthIndex)
				{
					return _uneSegmentV4;
				}
				return _uneSegment;
			}
			if ("UNZ".Equals(tag))
			{
				if (_syntaxVersion >= ProtectedFourthIndex)
				{
					return _unzSegmentV4;
				}
				return _unzSegment;
			}
			return null;
		} //CreateNode()

		/// <summary>
		/// A UNA string produces no record (null) and only changes the delimiters; any other string
		/// must be a UNB, or ReadUnbRecord throws.
		/// </summary>
		public override SegmentGroup CreateRecord(ParseContext context, string text)
		{
			if (text.StartsWith("UNA", System.StringComparison.Ordinal))
			{
				return ReadUnaRecord(context, text);
			}
			return ReadUnbRecord(context, text);
		} //CreateRecord()

		/// <summary>
		/// Builds the UNA string with a fixed '.' as the decimal mark, and writes a space when
		/// there is no repetition separator. With the defaults this gives "UNA:+.?*'". The
		/// terminator is left off when it is zero.
		/// </summary>
		public override string GetSignature()
		{
			Delimiters delimiters = GetWorkBuffer();
			string una =
				"UNA" +
				delimiters.SubElementSeparator() +
				delimiters.ElementSeparator() + 
				"." +
				delimiters.ReleaseCharacter() +
				GetRepetitionOrSpace(delimiters);
			char terminator = delimiters.SegmentTerminator();
			if (terminator != 0)
			{
				una += terminator;
			}
			return una;
		} //GetSignature()

		public override void WriteFooter(SegmentGroup record)
		{
			record.SetDefinition(CreateNode("UNB"));
		} //WriteFooter()

		public override void WriteBody(SegmentGroup record)
		{
			record.SetDefinition(CreateNode("UNG"));
		} //WriteBody()

		/// <summary>
		/// Uses the node's first child as the header definition, or falls back to the name "UNH".
		/// It then fills composite 1 with the message type, the first character of the text, the
		/// text from position 1 (only when the text has at least 4 characters), and the service
		/// tag. This mirrors the joining done in ClearRecord.
		/// </summary>
		public override void WriteAttribute(DocumentNode node, string messageType, SegmentGroup header)
		{
			if (node != null)
			{
				header.SetDefinition(node.GetChildAsElement(0));
			}
			else
			{
				header.SetDefinitionName("UNH");
			}

			header.SetComponentValue(1, 0, messageType);
			string version = GetText();
			if (version != null && version.Length >= 1)
			{
				header.SetComponentValue(1, 1, StringUtil.Substring(version, 0, ProtectedFirstIndex));
			}
			if (version != null && version.Length >= DetailIndex)
			{
				header.SetComponentValue(1, 2, StringUtil.Substring(version, ProtectedFirstIndex, ProtectedFourthIndex));
			}
			header.SetComponentValue(1, 3, GetServiceTag());
		} //WriteAttribute()

		/// <summary>
		/// Definitions that pass the first or second match must have element 4 present, and the
		/// third must have element 0; any other definition is not checked.
		/// </summary>
		public override void FinishRecord(SegmentGroup record)
		{
			if (MatchesFirst(record.GetDefinitionName()))
			{
				if (!record.IsSegmentPresent(ProtectedFourthIndex))
				{
					throw Hl7Utilities.MissingFieldValueError(record.GetName(), "Control Number");
				}
			}
			else if (MatchesSecond(record.GetDefinitionName()))
			{
				if (!record.IsSegmentPresent(ProtectedFourthIndex))
				{
					throw Hl7Utilities.MissingFieldValueError(record.GetName(), "Control Number");
				}
			}
			else if (MatchesThird(record.GetDefinitionName()))
			{
				if (!record.IsSegmentPresent(TextIndex))
				{
					throw Hl7Utilities.MissingFieldValueError(record.GetName(), "Control Number");
				}
			}
		} //FinishRecord()

		/// <summary>
		/// Loads the UNA delimiters into the work buffer so that the UNB read afterwards splits on
		/// them.
		/// </summary>
		private SegmentGroup ReadUnaRecord(ParseContext context, string text)
		{
			Delimiters delimiters = GetWorkBuffer();
			ParseUnaSegment(text, delimiters);
			LoadBuffer(delimiters);

			return null;
		} //ReadUnaRecord()

		private SegmentGroup ReadUnbRecord(ParseContext context, string text)
		{
			if (!text.StartsWith("UNB", System.StringComparison.Ordinal))
			{
				throw new EngineException(1099, "Could not locate UNB segment. Make sure the Encoding set matches the document encoding.");
			}

			// Reads the single character after the first component separator as the version. For
			// example, in "UNB+UNOC:4+..." the ':' is at index 8, so the substring from 9 to 10
			// gives "4". This must happen before CreateNode("UNB") so the right definition set is
			// chosen.
			char separator = GetWorkBuffer().SubElementSeparator();
			int position = text.IndexOf(separator);
			_syntaxVersion = Hl7Utilities.ParseInt(StringUtil.Substring(text, position + ProtectedFirstIndex, position + 2));

			_parser.ClearCurrent();
			_parser.SetDelimiters(GetWorkBuffer());

			_parser.SetCurrentSegment(CreateNode("UNB"));
			_parser.ParseText(context, text);
			_parser.Flush();
			return _parser.GetLastEntry();
		} //ReadUnbRecord()

		/// <summary>
		/// Builds on the common layout. For UNB it appends extra components to composites 0, 1 and
		/// 2 and tightens the date to exactly 8 characters (6 in the common layout); for UNG it
		/// tightens only the date. UNE and UNZ are unchanged.
		/// </summary>
		private void DefineVersion4Segment(string tag, SegmentNode segment)
		{
			DefineCommonSegment(tag, segment);

			CompositeNode composite;
			if ("UNB".Equals(tag))
			{
				composite = segment.GetCompositeElement(0);
				AddComponentElement(composite, 1, 1, 6, true, "Service code list directory version number");
				AddComponentElement(composite, 3, 1, 3, true, "Character encoding, coded");

				composite = segment.GetCompositeElement(1);
				AddComponentElement(composite, 3, 1, 35, true, "Interchange sender internal identification");
				AddComponentElement(composite, 3, 1, 35, true, "Interchange sender internal sub-identification");

				composite = segment.GetCompositeElement(2);
				AddComponentElement(composite, 3, 1, 35, true, "Interchange recipient internal identification");
				AddComponentElement(composite, 3, 1, 35, true, "Interchange recipient internal sub-identification");

				composite = segment.GetCompositeElement(3);
				ElementDefinition date = (ElementDefinition)composite.GetChild(0);
				date.SetMaxLength(8);
				date.SetMinLength(8);
			}
			else if ("UNG".Equals(tag))
			{
				composite = segment.GetCompositeElement(3);
				ElementDefinition date = (ElementDefinition)composite.GetChild(0);
				date.SetMaxLength(8);
				date.SetMinLength(8);
			}
		} //DefineVersion4Segment()

		/// <summary>
		/// The routing-address components are appended after the common ones, so the common
		/// component positions are the same in both versions.
		/// </summary>
		private void DefineVersion3Segment(string tag, SegmentNode segment)
		{
			DefineCommonSegment(tag, segment);

			if ("UNB".Equals(tag))
			{
				CompositeNode composite = segment.GetCompositeElement(1);
				AddComponentElement(composite, 3, 1, 14, true, "Address for reverse routing");

				composite = segment.GetCompositeElement(2);
				AddComponentElement(composite, 3, 1, 14, true, "Routing address");
			}
		} //DefineVersion3Segment()

		/// <summary>
		/// Composite indexes count simple elements too. UNB6 is composite 5 because the simple UNB5
		/// takes index 4, and UNG7 is 6 because UNG1, UNG5 and UNG6 are simple. Reordering the
		/// additions would break these GetCompositeElement calls.
		/// </summary>
		private void DefineCommonSegment(string tag, SegmentNode segment)
		{
			segment.SetName(tag);
			segment.SetName2(tag);

			CompositeNode composite;
			if ("UNB".Equals(tag))
			{
				segment.AddCompositeElementFull("UNB1", false, "SYNTAX IDENTIFIER");
				composite = segment.GetCompositeElement(0);
				AddComponentElement(composite, 1, 4, 4, false, "Syntax identifier");
				AddComponentElement(composite, 3, 1, 1, false, "Syntax version number");
				
				segment.AddCompositeElementFull("UNB2", false, "INTERCHANGE SENDER");
				composite = segment.GetCompositeElement(1);
				AddComponentElement(composite, 3, 1, 35, false, "Interchange sender identification");
				AddComponentElement(composite, 3, 1, 4, true, "Identification code qualifier");
				
				segment.AddCompositeElementFull("UNB3", false, "INTERCHANGE RECIPIENT");				
				composite = segment.GetCompositeElement(2);
				AddComponentElement(composite, 3, 1, 35, false, "Interchange recipient identification");
				AddComponentElement(composite, 3, 1, 4, true, "Identification code qualifier");
				
				segment.AddCompositeElementFull("UNB4", false, "DATE AND TIME OF PREPARATION");
				composite = segment.GetCompositeElement(3);
				AddComponentElement(composite, 5, 6, 6, false, "Date");
				AddComponentElement(composite, 6, 4, 4, false, "Time");

				AddSimpleElement(segment, "UNB5", 3, 1, 35, false, "Interchange control reference");

				segment.AddCompositeElementFull("UNB6", true, "RECIPIENT'S REFERENCE/PASSWORD DETAILS");
				composite = segment.GetCompositeElement(5);
				AddComponentElement(composite, 3, 1, 14, true, "Recipient reference/password");
				AddComponentElement(composite, 3, 2, 2, true, "Recipient reference/password qualifier");

				AddSimpleElement(segment, "UNB7", 3, 1, 14, true, "Application reference");
				AddSimpleElement(segment, "UNB8", 3, 0, 1, true, "Processing priority code");
				AddSimpleElement(segment, "UNB9", 4, 0, 1, true, "Acknowledgement request");
				AddSimpleElement(segment, "UNB10", 3, 0, 35, true, "Interchange agreement identifier");
				AddSimpleElement(segment, "UNB11", 4, 0, 1, true, "Test indicator");
			}
			else if ("UNG".Equals(tag))
			{
				AddSimpleElement(segment, "UNG1", 3, 1, 6, false, "Message group identification");

				segment.AddCompositeElementFull("UNG2", false, "APPLICATION SENDER IDENTIFICATION");
				composite = segment.GetCompositeElement(1);
				AddComponentElement(composite, 3, 1, 35, false, "Application sender identification");
				AddComponentElement(composite, 3, 1, 4, true, "Identification code qualifier");

				segment.AddCompositeElementFull("UNG3", false, "APPLICATION RECIPIENT IDENTIFICATION");
				composite = segment.GetCompositeElement(2);
				AddComponentElement(composite, 3, 1, 35, false, "Application recipient identification");
				AddComponentElement(composite, 3, 1, 4, true, "Identification code qualifier");

				segment.AddCompositeElementFull("UNG4", false, "DATE AND TIME OF PREPARATION");
				composite = segment.GetCompositeElement(3);
				AddComponentElement(composite, 5, 6, 6, false, "Date");
				AddComponentElement(composite, 6, 4, 4, false, "Time");

				AddSimpleElement(segment, "UNG5", 3, 1, 14, false, "Group reference number");
				AddSimpleElement(segment, "UNG6", 3, 1, 3, true, "Controlling agency, coded");

				segment.AddCompositeElementFull("UNG7", true, "MESSAGE VERSION");
				composite = segment.GetCompositeElement(6);
				AddComponentElement(composite, 3, 1, 3, false, "Message version number");
				AddComponentElement(composite, 3, 1, 3, false, "Message release number");
				AddComponentElement(composite, 3, 1, 6, true, "Association assigned code");

				AddSimpleElement(segment, "UNG8", 3, 1, 14, true, "Application password");
			}
			else if ("UNE".Equals(tag))
			{
				AddSimpleElement(segment, "UNE1", 4, 1, 6, false, "Group control count");
				AddSimpleElement(segment, "UNE2", 3, 1, 14, false, "Group reference number");
			}
			else if ("UNZ".Equals(tag))
			{
				AddSimpleElement(segment, "UNZ1", 4, 1, 6, false, "Interchange control count");
				AddSimpleElement(segment, "UNZ2", 3, 1, 14, false, "Interchange control reference");
			}
		} //DefineCommonSegment()

		/// <summary>
		/// Describes the element just added, found as the last one in the segment, so the Tracer
		/// call must come after the add.
		/// </summary>
		private void AddSimpleElement(SegmentNode segment, string name, int type, int minLength, int maxLength, bool optional, string description)
		{
			segment.AddSimpleElementFull(name, type, minLength, maxLength, optional, description);
			if (IsActive())
			{
				Tracer.Describe(ProtectedFirstIndex, (ElementDefinition)segment.GetElement(segment.GetElementCount() - 1), description);
			}
		} //AddSimpleElement()

		/// <summary>
		/// Like AddSimpleElement, this picks the last child, so it relies on the component having
		/// just been appended.
		/// </summary>
		private void AddComponentElement(CompositeNode composite, int type, int minLength, int maxLength, bool optional, string description)
		{
			composite.AddNamedElement(type, minLength, maxLength, optional, description);
			if (IsActive())
			{
				Tracer.Describe(ProtectedFirstIndex, (ElementDefinition)composite.GetChild(composite.GetChildCount() - 1), description);
			}
		} //AddComponentElement()

		private void InitializeSlots()
		{
			Slots = new string[]
			{
				"UNB",
				"UNG",
				"UNH",
				"UNT",
				"UNE",
				"UNZ"
			};
		} //InitializeSlots()

		/// <summary>
		/// Each node is reset before being defined again, because SetActive calls this on nodes
		/// that are already built.
		/// </summary>
		private void BuildSegmentDefinitions()
		{
			_unbSegment.Reset();
			_ungSegment.Reset();
			_uneSegment.Reset();
			_unzSegment.Reset();
			_unbSegmentV4.Reset();
			_ungSegmentV4.Reset();
			_uneSegmentV4.Reset();
			_unzSegmentV4.Reset();
			DefineVersion3Segment("UNB", _unbSegment);
			DefineVersion3Segment("UNG", _ungSegment);
			DefineVersion3Segment("UNE", _uneSegment);
			DefineVersion3Segment("UNZ", _unzSegment);
			DefineVersion4Segment("UNB", _unbSegmentV4);
			DefineVersion4Segment("UNG", _ungSegmentV4);
			DefineVersion4Segment("UNE", _uneSegmentV4);
			DefineVersion4Segment("UNZ", _unzSegmentV4);
		} //BuildSegmentDefinitions()

		/// <summary>
		/// Reports a missing (zero) repetition separator as a space, the form used in the UNA
		/// string; ApplyRepetitionSeparator reverses this.
		/// </summary>
		private static char GetRepetitionOrSpace(Delimiters delimiters)
		{
			if (delimiters.RepetitionSeparator() != 0)
			{
				return delimiters.RepetitionSeparator();
			}
			return ' ';
		} //GetRepetitionOrSpace()
		private static void ApplyRepetitionSeparator(Delimiters delimiters, char separator)
		{
			if (separator != ' ')
			{
				delimiters.SetRepetitionSeparator(separator);
			}
			else
			{
				delimiters.SetRepetitionSeparator('\0');
			}
		} //ApplyRepetitionSeparator()

		/// <summary>
		/// Reads fixed positions. Index 3 is the component separator, 4 the element separator, 5
		/// the decimal mark (skipped), 6 the release character, 7 the repetition separator, and 8
		/// the optional terminator. The input needs at least 8 characters. A missing, CR or LF
		/// terminator becomes '\0'. For example, "UNA:+.? '" gives a repetition of '\0' and a
		/// terminator of '''.
		/// </summary>
		public static void ParseUnaSegment(string una, Delimiters delimiters)
		{
			int position = 3;
			delimiters.SetSubElementSeparator(una[position++]);
			delimiters.SetElementSeparator(una[position++]);
			position++;
			delimiters.SetReleaseCharacter(una[position++]);
			ApplyRepetitionSeparator(delimiters, una[position++]);
			char terminator = '\0';
			if (una.Length > position)
			{
				terminator = una[position];
				if (terminator == '\r' || terminator == '\n')
				{
					terminator = '\0';
				}
			}
			delimiters.SetSegmentTerminator(terminator);
		} //ParseUnaSegment()
	} //EdifactSyntax
} //Ibe200.Database

#pragma warning restore 0618 //obsolete
