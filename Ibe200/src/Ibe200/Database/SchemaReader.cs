/*
 * Turns a parsed schema document into node trees, one DocumentNode per message, and provides a
 * character-driven parser that splits data into segments by those definitions. SchemaReader walks
 * each message's ordered items, builds loops, segments and elements, then narrows them with column
 * lines, code sets and rules. Its current message, segment and composite fields carry context into
 * code-set matching, and a name table keeps loop and segment names unique within one message.
 * SegmentType, SegmentRef, MessageDefinition, NamedItem and RuleDefinition hold the parsed
 * definitions, Tokenizer and PatternExpander help read schema text, and SegmentNode is the built
 * segment. SchemaParser2 moves between start, segment, element and composite states on each
 * character and hands every finished SegmentGroup to an IStructureEvents handler.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// Builds schema trees from a SefDocument. The current* fields and usedNames are instance state
	/// changed during a build, so one instance builds one document at a time.
	/// </summary>
	internal class SchemaReader : CloneableBase
    {
        /// <summary>
        /// Set by BuildDocument for each message and read by ApplyFieldGroups as the message id
        /// when it matches code-set constraints.
        /// </summary>
        private MessageDefinition currentMessage;
		/// <summary>
		/// Set at the start of each BuildSegment and never cleared, so after a build it still
		/// points at the last segment. ApplyFieldGroups takes the segment name and occurrence from
		/// it.
		/// </summary>
		private SegmentRef currentSegment;
		/// <summary>
		/// Non-null only while BuildComposite is building its members. In that window
		/// ApplyFieldGroups uses the composite's ordinal as the element ordinal and the member's
		/// ordinal as the sub-ordinal.
		/// </summary>
		private ElementUsage currentComposite;
		/// <summary>
		/// Names already given out by GenerateUniqueName to loops and segments. It is cleared for
		/// every message, so names are unique within one message, not across the document.
		/// </summary>
		private Hashtable usedNames = new Hashtable();

        public SchemaReader()
        {
			currentMessage = null;
			currentSegment = null;
			currentComposite = null;
		}

		/// <summary>
		/// Reads the file with a new SefReader. An IOException is wrapped in EngineException, and
		/// any other exception passes through unchanged.
		/// </summary>
		public DocumentNode[] LoadFromFile(string fileName)
		{
			SefDocument document;
			try
			{
				SefReader reader = new SefReader();
				document = reader.ReadFile(fileName);
			}
			catch (IOException ex)
			{
				throw new EngineException(ex);
			}
			return BuildMessages(document);
		}
		
		/// <summary>
		/// Same as LoadFromFile, but reads from an already open stream helper.
		/// </summary>
		public DocumentNode[] LoadFromSource(Core.StreamHelper source)
		{
			SefDocument document = null;
			try
			{
				SefReader reader = new SefReader();
				document = reader.ReadSource(source);
			}
			catch (IOException ex)
			{
				throw new EngineException(ex);
			}
			return BuildMessages(document);
		}
		
		/// <summary>
		/// Builds one DocumentNode per entry in the document's sets, in the hashtable's key order,
		/// so the output order is not tied to file order. The empty check runs after the loop, so a
		/// document with no sets throws error 1044 instead of returning an empty array.
		/// </summary>
		public DocumentNode[] BuildMessages(SefDocument document)
		{
			Hashtable sets = document.GetSets();
			// The array is sized from the count up front, and each enumerated key fills the next
			// slot.
			DocumentNode[] result = new DocumentNode[HashtableHelper.Count(sets)];
			usedNames.Clear();
			int index = 0;
			IEnumerator keys = HashtableHelper.GetKeys(sets);
			while (keys.MoveNext())
			{
				string key = (string)keys.Current;
				MessageDefinition message = (MessageDefinition)HashtableHelper.Get(sets, key);
				result[index++] = BuildDocument(message, document);
			}
			if (result.Length == 0)
			{
				throw new EngineException(1044, "Error while reading schema file.");
			}
			return result;
		}
		
		/// <summary>
		/// Builds the root node of one message. Its name joins spec, version and type, so spec
		/// "X12", version "V1" and type "A" give "X12_V1_A".
		/// </summary>
		private DocumentNode BuildDocument(MessageDefinition message, SefDocument document)
		{
			// Clearing here makes segment and loop names restart their uniqueness for every
			// message.
			usedNames.Clear();
			currentMessage = message;
			DocumentNode node = new DocumentNode();
			node.SetSpecName(GetStandardName(document.GetUsageMode()));
			node.SetDocType(message.GetIdentifier());
			node.SetVersion(document.GetDocumentCode());
			string name = string.Concat(node.GetSpecName(), "_", node.GetVersion(), "_", node.GetDocType());
			node.SetName(name);
			// Items are handled in order, and items that are neither RepeatGroup nor SegmentRef
			// are skipped.
			Core.ObjectList items = message.GetItems();
			for (int i = 0; i < items.Size(); i++)
			{
				object item = items.Get(i);
				if (item is RepeatGroup)
				{
					node.AddChild(BuildLoop((RepeatGroup)item, document));
				}
				else if (item is SegmentRef)
				{
					node.AddChild(BuildSegment((SegmentRef)item, document));
				}
			}
			return node;
		}

        /// <summary>
        /// Builds a loop node recursively. The max comes from the group count, while min, priority
        /// and the ignored flag are copied from the first member's node, so a loop is optional
        /// exactly when its first member is.
        /// </summary>
        private SchemaNode2 BuildLoop(RepeatGroup group, SefDocument document)
		{
			CompositeSpec loop = new CompositeSpec();
			loop.SetMaxOccurs(group.GetGroupCount());
			// A starting value only; the first member overwrites it.
			loop.SetMinOccurs(1);
			Core.ObjectList members = group.GetMembers();
			for (int i = 0; i < members.Size(); i++)
			{
				object member = members.Get(i);
				if (member is RepeatGroup)
				{
					loop.AddChild(BuildLoop((RepeatGroup)member, document));
				}
				else if (member is SegmentRef)
				{
					loop.AddChild(BuildSegment((SegmentRef)member, document));
				}
				// GetChildCount()-1 is the child that the first member just added.
				if (i == 0)
				{
					SchemaNode2 first = loop.GetChild(loop.GetChildCount() - 1);
					loop.SetMinOccurs(first.GetMinOccurs());
					loop.SetPriority(first.GetPriority());
					loop.SetIgnored(first.IsIgnored());
				}
			}
			// The name is set after the children are built, so nested loops and segments claim
			// their unique names first.
			loop.SetName(Hl7Utilities.GenerateUniqueName(usedNames, string.Concat(loop.GetTag(), "Loop"), true));
			return loop;
		}
		
		/// <summary>
		/// Builds a segment node. The raw name is kept as the tag (SetName2), and the unique name
		/// becomes the node name. Occurrence limits, ignored flag and priority come from the
		/// reference, and elements and rules come from the segment type.
		/// </summary>
		private SchemaNode2 BuildSegment(SegmentRef segmentRef, SefDocument document)
		{
			// Must be set before any element is built, because ApplyFieldGroups reads the segment
			// name and occurrence from it.
			currentSegment = segmentRef;
			SegmentNode segment = new SegmentNode();
			segment.SetName2(segmentRef.GetName());
			segment.SetName(Hl7Utilities.GenerateUniqueName(usedNames, segmentRef.GetName(), false));
			SegmentType type = document.FindSegment(segmentRef.GetName());
			if (type == null)
			{
				// A reference to a segment the document doesn't define stops the whole build.
				throw Hl7Utilities.CreateValidationError("Could not find segment " + segmentRef.GetName());
			}
			segment.SetMinOccurs((IsSegmentMandatory(segmentRef, type)) ? 1 : 0);
			segment.SetMaxOccurs(segmentRef.GetLevel());
			segment.SetIgnored(IsIgnoredSegment(segmentRef));
			segment.SetPriority(segmentRef.GetPosition());
			// The reference's repeat value picks a 1-based qualifier line of the segment type. A
			// repeat of 0 selects no line, so no column overrides apply.
			Core.ObjectList columns = GetColumnSpecs(type.GetQualifiers(), segmentRef.GetRepeat());
			Core.ObjectList usages = type.GetElements();
			for (int i = 0; i < usages.Size(); i++)
			{
				ElementUsage usage = (ElementUsage)usages.Get(i);
				ValueRange range = document.FindElement(usage.GetElementId());
				SchemaNode3 element;
				// An element id missing from the element dictionary is treated as a composite, and
				// BuildComposite throws if it is not a composite either.
				if (range == null)
				{
					element = BuildComposite(usage, document);
				}
				else
				{
					// The simple element id is the segment tag plus the 1-based element position,
					// passed through AppendTwoDigits.
					element = BuildElement(Hl7Utilities.AppendTwoDigits(segment.GetTag(), i + 1), range, usage, document);
				}
				// Runs after the element is built, so the column overrides win over the usage and
				// dictionary defaults.
				ApplyColumnSpec(element, usage, columns, i, document);
				segment.AddElement(element);
			}
			// Rule subjects are prefixed with the segment tag, which matches the ids given to the
			// simple elements above.
			Core.ObjectList rules = type.GetRules();
			for (int j = 0; j < rules.Size(); j++)
			{
				RuleDefinition rule = (RuleDefinition)rules.Get(j);
				ElementEventHandler handler = BuildRule(rule, document, segment.GetTag());
				segment.AddRule(handler);
			}
			return segment;
		}
		
		/// <summary>
		/// Applies the column spec at the same position as the element. Positions with no column
		/// are left unchanged. Leading '#' or '-' makes the element optional and '@' makes it
		/// required. The trailing checks come after, so they win: '@' with trailing 'C' ends
		/// optional.
		/// </summary>
		private void ApplyColumnSpec(SchemaNode3 element, ElementUsage usage, Core.ObjectList columns, int index, SefDocument document)
		{
			if (index >= columns.Size())
			{
				return;
			}
			ColumnSpec column = (ColumnSpec)columns.Get(index);
			if (column.GetLeadingChar() == '#' || column.GetLeadingChar() == '-')
			{
				element.SetMinOccurs(0);
			}
			if (column.GetLeadingChar() == '@')
			{
				element.SetMinOccurs(1);
			}
			if (column.GetTrailingChar() == 'M')
			{
				element.SetMinOccurs(1);
			}
			if (column.GetTrailingChar() == 'C' || column.GetTrailingChar() == 'X')
			{
				element.SetMinOccurs(0);
			}
			// Kind 1 is handled as a simple element. Any other kind is cast to CompositeNode.
			if (element.GetElementKind() == 1)
			{
				ElementDefinition simple = (ElementDefinition)element;
				// -2 means the column has no value for that field, so the existing value is kept.
				if (column.GetMinimum() != -2)
				{
					simple.SetMinLength(column.GetMinimum());
				}
				if (column.GetMaximum() != -2)
				{
					simple.SetMaxLength(column.GetMaximum());
				}
				if (column.GetStep() != -2)
				{
					// For simple elements, the column's step value replaces the repeat count from
					// usage.
					simple.SetMaxOccurs(column.GetStep());
					return;
				}
			}
			else
			{
				CompositeNode composite = (CompositeNode)element;
				// For a composite, the column's count selects a line in the composite type's notes
				// that holds the per-component overrides.
				if (column.GetCount() > 0)
				{
					ApplyCompositeColumns(composite, usage, column.GetCount(), document);
				}
			}
		}
		
		/// <summary>
		/// Applies a notes line of the composite type to each child in turn. The index parameter is
		/// the 1-based line number, not a position. Children get a null usage, so any composite
		/// step inside them stops at the first check.
		/// </summary>
		private void ApplyCompositeColumns(CompositeNode composite, ElementUsage usage, int index, SefDocument document)
		{
			if (usage == null)
			{
				return;
			}
			TypeDefinition type = document.FindComposite(usage.GetElementId());
			// A line number out of range gives the shared empty list, so each child call returns
			// at its size check.
			Core.ObjectList columns = GetColumnSpecs(type.GetNotes(), index);
			if (columns != null)
			{
				for (int i = 0; i < composite.GetChildCount(); i++)
				{
					ElementDefinition child = (ElementDefinition)composite.GetChild(i);
					ApplyColumnSpec(child, null, columns, i, document);
				}
			}
		}
		
		/// <summary>
		/// Narrows a code set to the first group whose constraint matches the current message,
		/// segment, occurrence and ordinals. If no group matches, the full list set by BuildElement
		/// stays.
		/// </summary>
		private void ApplyFieldGroups(ElementDefinition element, ElementUsage usage, FieldGroup codes)
		{
			Core.ObjectList groups = codes.GetChildren();
			if (groups.Size() == 0)
			{
				return;
			}
			// A missing context becomes "" or 0, so a build without a current message still
			// matches on the other fields.
			string messageId = (currentMessage == null) ? "" : currentMessage.GetIdentifier();
			string segmentName = (currentSegment == null) ? "" : currentSegment.GetName();
			int occurrence = (currentSegment == null) ? 0 : currentSegment.GetOccurrence();
			for (int i = 0; i < groups.Size(); i++)
			{
				ElementGroup2 group = (ElementGroup2)groups.Get(i);
				// Outside a composite the element's own ordinal is used and the sub-ordinal stays
				// 0.
				int ordinal = usage.GetOrdinal();
				int subOrdinal = 0;
				if (currentComposite != null)
				{
					ordinal = currentComposite.GetOrdinal();
					subOrdinal = usage.GetOrdinal();
				}
				if (group.MatchesConstraint(messageId, segmentName, occurrence, ordinal, subOrdinal))
				{
					element.SetEnumValues(group.ResolveNames());
					return;
				}
			}
		}
		
		/// <summary>
		/// Selects and parses one 1-based line, so index 2 parses lines[1]. An index of 0 or below,
		/// an index past the end, or a null or empty line gives the shared EmptyList. Callers must
		/// not add to that list, because it is static and shared.
		/// </summary>
		private Core.ObjectList GetColumnSpecs(Core.ObjectList lines, int index)
		{
			if (index > 0 && lines.Size() >= index)
			{
				string line = (string)lines.Get(index - 1);
				if (line != null && line.Length > 0)
				{
					return SefLineParser.ParseColumns(line);
				}
			}
			return EmptyList;
		}
		
		/// <summary>
		/// Turns a rule into a handler whose subjects are element ids built like BuildSegment's:
		/// prefix plus the parsed number through AppendTwoDigits.
		/// </summary>
		private ElementEventHandler BuildRule(RuleDefinition rule, SefDocument document, string prefix)
		{
			ElementEventHandler handler = new ElementEventHandler();
			handler.SetType(MapRuleType(rule.GetRuleType()));
			for (int i = 0; i < rule.GetValueCount(); i++)
			{
				string value = rule.GetValue(i);
				if (document.GetUsageMode() == 1)
				{
					// In usage mode 1 (the "EFACT" mode in GetStandardName), only the first two
					// characters are parsed, so "0304" becomes "03", then 3.
					value = StringUtil.Substring(value, 0, 2);
				}
				handler.AddSubject(Hl7Utilities.AppendTwoDigits(prefix, Hl7Utilities.ParseInt(value)));
			}
			return handler;
		}
		
		/// <summary>
		/// Shared empty result of GetColumnSpecs, returned to every caller.
		/// </summary>
		private static Core.ObjectList EmptyList = new Core.ObjectList();
		
		/// <summary>
		/// Codes 1 to 7 pass through unchanged, and any other value becomes 0.
		/// </summary>
		private int MapRuleType(int ruleType)
		{
			switch (ruleType)
			{
				case 1: return 1;
				case 2: return 2;
				case 3: return 3;
				case 4: return 4;
				case 5: return 5;
				case 6: return 6;
				case 7: return 7;
				default: return 0;
			}
		}
		
		/// <summary>
		/// Builds a simple element. Lengths come from the usage's min and max values when they are
		/// non-negative; otherwise the dictionary range's offset and count are used. The repeat
		/// count comes from the usage position, and required-ness from IsElementMandatory.
		/// </summary>
		private SchemaNode3 BuildElement(string id, ValueRange range, ElementUsage usage, SefDocument document)
		{
			ElementDefinition element = new ElementDefinition();
			element.SetId(id);
			element.SetDataType(Hl7Utilities.ParseDataTypeCode(range.GetLabel()));
			if (usage.GetMinOccurs() >= 0)
			{
				element.SetMinLength(usage.GetMinOccurs());
			}
			else
			{
				element.SetMinLength(range.GetOffset());
			}
			if (usage.GetMaxOccurs() >= 0)
			{
				element.SetMaxLength(usage.GetMaxOccurs());
			}
			else
			{
				element.SetMaxLength(range.GetCount());
			}
			element.SetMaxOccurs(usage.GetPosition());
			element.SetMinOccurs((IsElementMandatory(usage, range)) ? 1 : 0);
			FieldGroup codes = document.FindCodeSet(usage.GetElementId());
			// The full expanded code list is set first, and ApplyFieldGroups may then replace it
			// with a narrower group.
			if (codes != null)
			{
				element.SetEnumValues(codes.GetExpandedNames());
				ApplyFieldGroups(element, usage, codes);
			}
			return element;
		}
		
		/// <summary>
		/// Builds a composite and its members. Member ids are the composite id plus the 1-based
		/// member position, and rules come from the type's attributes with the composite id as
		/// prefix.
		/// </summary>
		private SchemaNode3 BuildComposite(ElementUsage usage, SefDocument document)
		{
			// Set before the members are built so that their code-set matching uses the
			// composite's ordinal.
			currentComposite = usage;
			TypeDefinition type = document.FindComposite(usage.GetElementId());
			if (type == null)
			{
				throw Hl7Utilities.CreateValidationError("Could not find composite " + usage.GetElementId());
			}
			CompositeNode composite = new CompositeNode();
			composite.SetId(usage.GetElementId());
			composite.SetMaxOccurs(usage.GetPosition());
			composite.SetMinOccurs((IsCompositeMandatory(usage, type)) ? 1 : 0);
			Core.ObjectList members = type.GetElements();
			for (int i = 0; i < members.Size(); i++)
			{
				ElementUsage member = (ElementUsage)members.Get(i);
				composite.AddChild((ElementDefinition)BuildElement(Hl7Utilities.AppendTwoDigits(composite.GetId(), i + 1), document.FindElement(member.GetElementId()), member, document));
			}
			Core.ObjectList rules = type.GetAttributes();
			for (int j = 0; j < rules.Size(); j++)
			{
				RuleDefinition rule = (RuleDefinition)rules.Get(j);
				ElementEventHandler handler = BuildRule(rule, document, usage.GetElementId());
				composite.AddHandler(handler);
			}
			// Cleared afterwards so that later simple elements in the segment are not matched as
			// composite members.
			currentComposite = null;
			return composite;
		}
		
		/// <summary>
		/// Mode 0 gives "X12" and mode 1 gives "EFACT". Every other mode gives "Unknown", which
		/// then shows up in the document name.
		/// </summary>
		private string GetStandardName(int usageMode)
		{
			if (usageMode != 0)
			{
				if (usageMode == 1)
				{
					return "EFACT";
				}
			}
			else
			{
				return "X12";
			}
			return "Unknown";
		}
		
		/// <summary>
		/// Only reference code 46 marks a segment as ignored.
		/// </summary>
		private static bool IsIgnoredSegment(SegmentRef segmentRef)
		{
			if (segmentRef.GetCode() == 46)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// The decision rests only on the reference's code and marker, through MatchesUsageCode.
		/// </summary>
		public static bool IsSegmentMandatory(SegmentRef segmentRef, SegmentType type)
		{
			int code = segmentRef.GetCode();
			char marker = segmentRef.GetMarker();
			return MatchesUsageCode(code, marker);
		}
		
		/// <summary>
		/// The usage's leading code and qualifier decide this through MatchesUsageCode; the range
		/// is not consulted.
		/// </summary>
		public static bool IsElementMandatory(ElementUsage usage, ValueRange range)
		{
			int code = usage.GetLeadingCode();
			char qualifier = usage.GetQualifier();
			return MatchesUsageCode(code, qualifier);
		}
		
		/// <summary>
		/// Same rule as for simple elements, applied to the composite's usage.
		/// </summary>
		public static bool IsCompositeMandatory(ElementUsage usage, TypeDefinition type)
		{
			int code = usage.GetLeadingCode();
			char qualifier = usage.GetQualifier();
			return MatchesUsageCode(code, qualifier);
		}
		
		/// <summary>
		/// A non-zero code decides alone: only 33 means required. With code 0 the marker decides:
		/// '\0' defaults to 'O', and only 'M' means required. So (0,'M') is true, (0,'\0') is
		/// false, and (12,'M') is false.
		/// </summary>
		public static bool MatchesUsageCode(int code, char marker)
		{
			if (code != 0)
			{
				if (code == 33)
				{
					return true;
				}
				return false;
			}
			else
			{
				if (marker == '\0')
				{
					marker = 'O';
				}
				if (marker == 'M')
				{
					return true;
				}
				return false;
			}
		}
	}
	
	/// <summary>
	/// Definition of one segment type: its element usages in order, its rules, and its qualifier
	/// lines. GetColumnSpecs picks a qualifier line by a 1-based index.
	/// </summary>
	internal class SegmentType : CloneableBase
    {
        private string name = "";
        private Core.ObjectList elements = new Core.ObjectList();
        private Core.ObjectList rules = new Core.ObjectList();
        private Core.ObjectList qualifiers = new Core.ObjectList();

        public SegmentType()
        {
        }

        public SegmentType(string name)
        {
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        public Core.ObjectList GetElements()
        {
            return elements;
        }

        public Core.ObjectList GetRules()
        {
            return rules;
        }

        public Core.ObjectList GetQualifiers()
        {
            return qualifiers;
        }

        public void AddElement(ElementUsage element)
        {
            elements.Add(element);
        }

        public void AddRule(RuleDefinition rule)
        {
            rules.Add(rule);
        }

        public void AddQualifier(string qualifier)
        {
            qualifiers.Add(qualifier);
        }
    }
	
	/// <summary>
	/// One use of a segment inside a message or loop. The code and marker decide required and
	/// ignored, the level becomes maxOccurs, the repeat picks a qualifier line, and the occurrence
	/// feeds code-set matching.
	/// </summary>
	internal class SegmentRef : NamedItem
    {
        private int code;
        private int repeat;
        private int occurrence;
        private char marker;
        private int level;
        private bool mandatory;

        public SegmentRef()
        {
            level = 1;
            repeat = 0;
            occurrence = 0;
            mandatory = false;
        }

        /// <summary>
        /// Unlike the constructor, also clears the code and marker, and resets the position through
        /// ResetDepth(0).
        /// </summary>
        public void Reset()
        {
            level = 1;
            repeat = 0;
            occurrence = 0;
            mandatory = false;
            code = 0;
            marker = '\x0';
            ResetDepth(0);
        }

        public int GetCode()
        {
            return code;
        }

        /// <summary>
        /// The char is stored as its numeric value, and GetCode returns that value as an int.
        /// </summary>
        public void SetCode(char value)
        {
            code = value;
        }

        public char GetMarker()
        {
            return marker;
        }

        public void SetMarker(char value)
        {
            marker = value;
        }

        public int GetRepeat()
        {
            return repeat;
        }

        public void SetRepeat(int value)
        {
            repeat = value;
        }

        public int GetOccurrence()
        {
            return occurrence;
        }

        public void SetOccurrence(int value)
        {
            occurrence = value;
        }

        public int GetLevel()
        {
            return level;
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        public bool IsMandatory()
        {
            return mandatory;
        }

        public void SetMandatory(bool value)
        {
            mandatory = value;
        }
    }
	
	/// <summary>
	/// A message: its identifier and an ordered list that mixes SegmentRef and RepeatGroup items.
	/// </summary>
	internal class MessageDefinition : CloneableBase
    {
        public MessageDefinition()
        {
        }

        public MessageDefinition(string identifier)
        {
            Identifier = identifier;
        }

        public string GetIdentifier()
        {
            return Identifier;
        }

        public void SetIdentifier(string identifier)
        {
            Identifier = identifier;
        }

        public Core.ObjectList GetItems()
        {
            return items;
        }

        public void AddSegment(SegmentRef segment)
        {
            items.Add(segment);
        }

        public void AddLoop(RepeatGroup loop)
        {
            items.Add(loop);
        }

        /// <summary>
        /// Casts without checking, so the caller must know that a segment sits at this index.
        /// </summary>
        public SegmentRef GetSegment(int index)
        {
            return (SegmentRef)items.Get(index);
        }

        public RepeatGroup GetLoop(int index)
        {
            return (RepeatGroup)items.Get(index);
        }

        /// <summary>
        /// Public fields, so code can change them directly as well as through the accessors.
        /// </summary>
        public string Identifier = "";
        public Core.ObjectList items = new Core.ObjectList();
    }
	
	internal class NamedItem : CloneableBase
    {
        private int position;
        private int depth;
        private string name = "";

        public NamedItem()
        {
            position = 0;
            depth = 0;
        }

        /// <summary>
        /// Sets the depth and also sets the position back to 0.
        /// </summary>
        public void ResetDepth(int value)
        {
            position = 0;
            depth = value;
        }

        public int GetDepth()
        {
            return depth;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public int GetPosition()
        {
            return position;
        }

        public void SetPosition(int value)
        {
            position = value;
        }

        public string GetPositionLabel()
        {
            // The position as a three-digit label, through ToThreeDigits.
            return Hl7Utilities.ToThreeDigits(position);
        }
    }
	
	/// <summary>
	/// A rule: its type code and the list of element positions it refers to, filled by ParseRule.
	/// </summary>
	internal class RuleDefinition : CloneableBase
    {
        private int ruleType;
        private Core.ObjectList values = new Core.ObjectList();

        public RuleDefinition()
        {
            ruleType = 0;
        }

        public int GetRuleType()
        {
            return ruleType;
        }

        public void SetRuleType(int value)
        {
            ruleType = value;
        }

        public string GetValue(int index)
        {
            return (string)values.Get(index);
        }

        public int GetValueCount()
        {
            return values.Size();
        }

		/// <summary>
		/// A leading 'D' marks delimited data and the kind moves to the second character. Plain
		/// data is cut into two-character chunks, so "0102" gives "01","02". Delimited data drops
		/// its first character, splits the rest on commas and trims each part, so "x1, 2" gives
		/// "1","2".
		/// </summary>
		public void ParseRule(string rule, string data)
		{
			bool delimited = false;
			char kind = rule[0];
			if (kind == 'D')
			{
				kind = rule[1];
				delimited = true;
			}
			SetRuleType(MapRuleCode(kind));
			// Cleared so that parsing again replaces the values instead of adding to them.
			values.Clear();
			if (!delimited)
			{
				int length = data.Length;
				for (int i = 0; i < length; i = i + 2)
				{
					values.Add(StringUtil.Substring(data, i, i + 2));
				}
				return;
			}
			data = StringUtil.Substring(data, 1, data.Length);
			string[] parts = StringUtil.Split(data, ",");
			for (int j = 0; j < parts.Length; j++)
			{
				values.Add(parts[j].Trim());
			}
		}
		
		/// <summary>
		/// Letters are case-insensitive: R→3, C→5, E→1, L→6, P→2. Digits 1 to 7 map to themselves,
		/// and anything else maps to 0.
		/// </summary>
		private int MapRuleCode(char code)
		{
			switch (code)
			{
				case 'r':
				case 'R': return 3;
				case 'c':
				case 'C': return 5;
				case 'e':
				case 'E': return 1;
				case 'l':
				case 'L': return 6;
				case 'p':
				case 'P': return 2;
				case '1': return 1;
				case '2': return 2;
				case '3': return 3;
				case '4': return 4;
				case '5': return 5;
				case '6': return 6;
				case '7': return 7;
				default: return 0;
			}
		}
	}
	
	/// <summary>
	/// Reads tokens from one line of text. A token is a run of letters and digits, or one other
	/// character, and whitespace separates tokens. The line number is kept only for error messages.
	/// </summary>
	internal class Tokenizer : CloneableBase
    {
        private int position;
        private int lineNumber;
        private string text = "";

        public Tokenizer()
        {
            position = 0;
            lineNumber = 0;
        }

        public Tokenizer(string text)
        {
            this.text = text;
            position = 0;
            lineNumber = 0;
        }

        public Tokenizer(string text, int lineNumber)
        {
            this.text = text;
            position = 0;
            this.lineNumber = lineNumber;
        }

        /// <summary>
        /// Skips whitespace first, so "AB12 +C" reads as "AB12", "+", "C". Text that is empty or
        /// only whitespace gives "".
        /// </summary>
        public string ReadToken()
        {
            string token = "";
            if (IsAtEnd())
            {
                return "";
            }
            SkipWhitespace();
            while (true)
            {
                if (IsAtEnd())
                {
                    break;
                }
                char c = text[position];
                // Any character that is not a letter or digit ends a word token without being
                // used, or becomes a one-character token if nothing has been read yet.
                if (IsTokenChar(c))
                {
                    if (token.Length != 0)
                    {
                        break;
                    }
                    position++;
                    token = token + c;
                    break;
                }
                if (IsSeparator(c))
                {
                    break;
                }
                token = token + c;
                position++;
            }
            return token;
        }

        public char PeekChar()
        {
            if (IsAtEnd())
            {
                return '\x0';
            }
            return text[position];
        }

        public string PeekToken()
        {
            // Saves and restores the position, so peeking never consumes anything.
            int saved = position;
            string token = ReadToken();
            position = saved;
            return token;
        }

        /// <summary>
        /// Consumes the terminator but leaves it out of the result. With no terminator, it returns
        /// everything to the end.
        /// </summary>
        public string ReadUntil(char terminator)
        {
            string result = "";
            if (IsAtEnd())
            {
                return "";
            }
            while (true)
            {
                if (IsAtEnd())
                {
                    break;
                }
                char c = text[position++];
                if (c == terminator)
                {
                    break;
                }
                result = result + c;
            }
            return result;
        }

        /// <summary>
        /// Jumps over skip characters, then reads digits and stops in front of the first non-digit.
        /// For "x123a" with skip 1 it returns "123" and leaves 'a' unread.
        /// </summary>
        public string ReadNumber(int skip)
        {
            string result = "";
            if (IsAtEnd())
            {
                return "";
            }
            position = position + skip;
            while (true)
            {
                if (IsAtEnd())
                {
                    break;
                }
                char c = text[position++];
                if (!Hl7Utilities.IsDigitChar(c))
                {
                    position--;
                    break;
                }
                result = result + c;
            }
            return result;
        }

        public void SkipWhitespace()
        {
            while (!IsAtEnd())
            {
                if (!IsSeparator(text[position]))
                {
                    break;
                }
                position++;
            }
        }

        public bool IsAtEnd()
        {
            return position >= text.Length;
        }

        public bool IsSeparator(char c)
        {
            return Hl7Utilities.IsWhitespaceChar(c);
        }

        /// <summary>
        /// True for every character that is not a letter or digit, whitespace included.
        /// </summary>
        public bool IsTokenChar(char c)
        {
            if (Hl7Utilities.IsLetterChar(c) || Hl7Utilities.IsDigitChar(c))
            {
                return false;
            }
            return true;
        }

        public bool MatchesValue(string token, string expected)
        {
            if (Hl7Utilities.IsNullOrEmpty(token))
            {
                return false;
            }
            return StringUtil.AreEqual(token, expected);
        }

        public bool IsSingleToken(string token)
        {
            if (Hl7Utilities.IsNullOrEmpty(token))
            {
                return false;
            }
            if (token.Length > 1)
            {
                return false;
            }
            return IsTokenChar(token[0]);
        }

        /// <summary>
        /// True for any token longer than one character, or for one letter or digit.
        /// </summary>
        public bool IsMultiToken(string token)
        {
            if (Hl7Utilities.IsNullOrEmpty(token))
            {
                return false;
            }
            if (token.Length > 1)
            {
                return true;
            }
            return !IsTokenChar(token[0]);
        }

        public void RequireNotEmpty(string token, string context)
        {
            if (Hl7Utilities.IsNullOrEmpty(token))
            {
                ThrowPremature(context);
            }
        }

        /// <summary>
        /// An empty token gives a premature-end error; otherwise any mismatch gives an
        /// expected/found error.
        /// </summary>
        public void ExpectValue(string token, string expected)
        {
            if (Hl7Utilities.IsNullOrEmpty(token))
            {
                ThrowPremature(expected);
            }
            if (!StringUtil.AreEqual(token, expected))
            {
                ThrowExpected(expected, token);
            }
        }

        public void ThrowExpected(string expected, string found)
        {
            ThrowError("Expected '" + expected + "' but found '" + found + "'.");
        }

        public void ThrowPremature(string context)
        {
            ThrowError("Premature end of line/file while parsing " + context);
        }

        /// <summary>
        /// The column in the message is the current 0-based index into the text, and the line is
        /// the number given at construction.
        /// </summary>
        public void ThrowError(string message)
        {
            throw Hl7Utilities.CreateValidationError(string.Concat(new object[]
			{
				message,
				" Line ",
				lineNumber,
				", Column ",
				position,
				"."
			}));
        }
    }
	
	/// <summary>
	/// Static helpers that expand a "from:to" pattern into every string between the two ends, where
	/// each character steps within its own class (A-Z, a-z or 0-9).
	/// </summary>
	internal class PatternExpander : CloneableBase
    {
		public static bool ContainsColon(string value)
        {
            // A colon at index 0 is not counted, so ":A" is false.
            return value.IndexOf(':') > 0;
        }
		
		public static bool AdvanceFirstChar(char first, char limit, char[] chars)
		{
			chars[0] = first;
			return IncrementChar(chars, 0, limit);
		}

        /// <summary>
        /// Increments in place only when below the limit, and returns whether it did.
        /// </summary>
        public static bool IncrementChar(char[] chars, int index, char limit)
		{
			if (chars[index] >= limit)
			{
				return false;
			}
			chars[index] = (char)(chars[index] + 1);
			return true;
		}

        /// <summary>
        /// Returns the top of the character's class (uppercase, lowercase or digit). A character
        /// outside these classes is its own limit, so it never increments.
        /// </summary>
        public static char GetRangeMax(char c)
		{
			int code = c;
			if (code >= 65 && code <= 90)
			{
				return 'Z';
			}
			if (code >= 97 && code <= 122)
			{
				return 'z';
			}
			if (code >= 48 && code <= 57)
			{
				return '9';
			}
			return c;
		}

        public static char GetRangeMin(char c)
		{
			int code = c;
			if (code >= 65 && code <= 90)
			{
				return 'A';
			}
			if (code >= 97 && code <= 122)
			{
				return 'a';
			}
			if (code >= 48 && code <= 57)
			{
				return '0';
			}
			return c;
		}

        /// <summary>
        /// Fills values from the pattern "from:to"; ends of different length add nothing. Trace for
        /// "A8:B1": "A8" is added, the last place steps to "A9", then the first place steps to 'B'
        /// and resets the last place to "B0". Because 'B' equals the end character, the last place
        /// is now capped at '1', giving "B1".
        /// </summary>
        public static void ExpandPattern(string pattern, Core.ObjectList values)
		{
			int colon = pattern.IndexOf(':');
			string from = StringUtil.Substring(pattern, 0, colon);
			string to = StringUtil.Substring(pattern, colon + 1);
			if (from.Length != to.Length)
			{
				return;
			}
			char[] fromChars = from.ToCharArray();
			char[] toChars = to.ToCharArray();
			char[] current = new char[fromChars.Length];
			for (int i = 0; i < current.Length; i++)
			{
				current[i] = fromChars[i];
			}
			values.Add(from);
			// Places are worked from right to left. A place is capped by the end pattern's
			// character when it is first, or when the character to its left already equals the end
			// character there; otherwise it runs to the top of its class.
			for (int pos = current.Length - 1; pos >= 0; pos--)
			{
				char limit = GetRangeMax(current[pos]);
				if (pos == 0 || current[pos - 1] == toChars[pos - 1])
				{
					limit = toChars[pos];
				}
				while (IncrementChar(current, pos, limit))
				{
					// After a carry, every place to the right restarts at the bottom of its class.
					for (int next = pos + 1; next < current.Length; next++)
					{
						current[next] = GetRangeMin(current[next]);
					}
					values.Add(new string(current));
					for (int inner = current.Length - 1; inner > pos; inner--)
					{
						char innerLimit = GetRangeMax(current[inner]);
						if (current[inner - 1] == toChars[inner - 1])
						{
							innerLimit = toChars[inner];
						}
						while (IncrementChar(current, inner, innerLimit))
						{
							values.Add(new string(current));
						}
						for (int rest = inner; rest < current.Length; rest++)
						{
							current[rest] = GetRangeMin(current[rest]);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A built segment definition: its element nodes in order and its rule handlers. The tag is the
	/// raw segment name when one was set, and the node name otherwise.
	/// </summary>
	internal class SegmentNode : SchemaNode2
    {
        private string segmentTag = "";
        private Core.ObjectList elements = new Core.ObjectList();
        private Core.ObjectList rules = new Core.ObjectList();

        public SegmentNode()
        {
            Initialize(1);
        }

        public void Reset()
        {
            Initialize(1);
            segmentTag = "";
            elements.Clear();
            rules.Clear();
        }

        /// <summary>
        /// BuildSegment sets both names, so the tag stays the raw name even when GenerateUniqueName
        /// has changed the node name.
        /// </summary>
        public override string GetTag()
        {
            if (segmentTag.Length <= 0)
            {
                return GetName();
            }
            return segmentTag;
        }

        public void SetName2(string value)
        {
            segmentTag = value;
        }

        public int GetElementCount()
        {
            return elements.Size();
        }

        /// <summary>
        /// An index past the end returns null instead of throwing.
        /// </summary>
        public SchemaNode3 GetElement(int index)
        {
            if (index < elements.Size())
            {
                return (SchemaNode3)elements.Get(index);
            }
            return null;
        }

        public ElementDefinition GetSimpleElement(int index)
        {
            return (ElementDefinition)GetElement(index);
        }

        public CompositeNode GetCompositeElement(int index)
        {
            return (CompositeNode)GetElement(index);
        }

        /// <summary>
        /// True only when an element exists at the index and is a composite.
        /// </summary>
        public bool IsElementRequired(int index)
        {
            SchemaNode3 element = GetElement(index);
            return element != null && element.IsComposite();
        }

        public void AddElement(SchemaNode3 element)
        {
            elements.Add(element);
        }

        public void AddSimpleElement(string id, int dataType, int minLength, int maxLength)
        {
            AddSimpleElementFlagged(id, dataType, minLength, maxLength, false);
        }

        /// <summary>
        /// Only the optional flag sets minOccurs to 0; otherwise the ElementDefinition default is
        /// kept.
        /// </summary>
        public void AddSimpleElementFlagged(string id, int dataType, int minLength, int maxLength, bool optional)
        {
            AddSimpleElementFull(id, dataType, minLength, maxLength, optional, "");
        }

        public void AddSimpleElementFull(string id, int dataType, int minLength, int maxLength, bool optional, string description)
        {
            ElementDefinition element = new ElementDefinition();
            element.SetId(id);
            element.SetDataType(dataType);
            element.SetMinLength(minLength);
            element.SetMaxLength(maxLength);
            element.SetDescription(description);
            if (optional)
            {
                element.SetMinOccurs(0);
            }
            AddElement(element);
        }

        public void AddCompositeElement(string id, bool optional)
        {
            AddCompositeElementFull(id, optional, "");
        }

        public void AddCompositeElementFull(string id, bool optional, string description)
        {
            CompositeNode composite = new CompositeNode();
            composite.SetId(id);
            composite.SetDescription(description);
            if (optional)
            {
                composite.SetMinOccurs(0);
            }
            AddElement(composite);
        }

        /// <summary>
        /// Adds up the max lengths of all the segment's elements.
        /// </summary>
        public int GetTotalLength()
        {
            int total = 0;
            for (int i = 0; i < elements.Size(); i++)
            {
                SchemaNode3 element = (SchemaNode3)elements.Get(i);
                total = total + element.GetMaxLength();
            }
            return total;
        }

        public void AddRule(ElementEventHandler rule)
        {
            rules.Add(rule);
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes to it show up here.
        /// </summary>
        public void SetRules(Core.ObjectList value)
        {
            rules = value;
        }

        /// <summary>
        /// Runs every rule in order with the same arguments, and each reports to the sink.
        /// </summary>
        public void ValidateRules(RepeatingElementBase element, int index, string segmentName, int segmentIndex, int line, int column, IRecordSink sink)
        {
            for (int i = 0; i < rules.Size(); i++)
            {
                ((ElementEventHandler)rules.Get(i)).Validate(element, index, segmentName, segmentIndex, line, column, sink);
            }
        }

        /// <summary>
        /// A "seg" node with tag, name and occurrence attributes; element descriptors come first,
        /// then rule descriptors.
        /// </summary>
        public override XmlNode CreateDescriptor()
        {
            Core.ObjectList attributes = new Core.ObjectList();
            attributes.Add(XmlNodeFactory.CreateAttribute("tag", GetTag()));
            attributes.Add(XmlNodeFactory.CreateAttribute("name", GetName()));
            attributes.Add(XmlNodeFactory.CreateIntAttribute("minOccurs", GetMinOccurs()));
            attributes.Add(XmlNodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));
            XmlNode node = XmlNodeFactory.CreateNode("seg", attributes, "");
            for (int i = 0; i < GetElementCount(); i++)
            {
                SchemaNode3 element = GetElement(i);
                node.AddChild(element.ToDescriptor());
            }
            for (int j = 0; j < rules.Size(); j++)
            {
                ElementEventHandler rule = (ElementEventHandler)rules.Get(j);
                node.AddChild(rule.ToDescriptor());
            }
            return node;
        }
    }
	
	/// <summary>
	/// Character-driven state machine: start collects the segment tag, segment collects element
	/// values, element collects components, and composite collects subcomponents. A release
	/// character escapes the next character, and a segment terminator emits the finished group.
	/// </summary>
	internal class SchemaParser2 : CloneableBase
    {
        protected internal const int StateStart = 0;
        protected internal const int StateSegment = 1;
        protected internal const int StateElement = 2;
        protected internal const int StateComposite = 3;
        private int state;
        /// <summary>
        /// The group being filled. It is null between segments, so the element bookkeeping in
        /// ParseChar is skipped then.
        /// </summary>
        private SegmentGroup current;
        private SegmentGroup lastEntry;
        /// <summary>
        /// Set by the release character so that the next character is stored literally. SetState
        /// also clears it.
        /// </summary>
        private bool escaped;
        private SegmentNode currentSegment;
        private IStructureEvents events;
        /// <summary>
        /// Holds the characters of the value being read. Every SetState empties it, so a value must
        /// be stored before the state changes.
        /// </summary>
        private StringBuilder buffer = new StringBuilder();
        private Delimiters delimiters = new Delimiters();

        public SchemaParser2()
        {
            // Reset sets the state through SetState, which also clears the buffer and the escape
            // flag.
            Reset();
            state = 0;
            escaped = false;
            current = null;
            lastEntry = null;
            currentSegment = null;
            events = null;
        }

        /// <summary>
        /// Attaches the event handler. Without it, finished groups are only kept in lastEntry.
        /// </summary>
        public void Initialize(IStructureEvents handler)
        {
            Reset();
            events = handler;
            current = null;
            lastEntry = null;
            currentSegment = null;
        }

        public void SetDelimiters(Delimiters value)
        {
            // Copies the values, so later changes to the caller's object don't affect the parser.
            delimiters.CopyFrom(value);
        }

        public virtual void SetCurrentSegment(SegmentNode segment)
        {
            currentSegment = segment;
        }

        public SegmentGroup GetLastEntry()
        {
            return lastEntry;
        }

        public void ClearCurrent()
        {
            SetState(0);
            current = null;
            currentSegment = null;
        }

        public void Reset()
        {
            ClearCurrent();
        }

        /// <summary>
        /// Emits a group still open at end of input, such as a last segment with no terminator.
        /// </summary>
        public virtual void Flush()
        {
            if (current != null)
            {
                EmitEntry(current);
                ClearCurrent();
            }
        }

        public void ParseText(ParseContext context, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                ParseChar(context, text[i]);
            }
        }

        /// <summary>
        /// Order matters: the escape check runs first, then state dispatch, then element
        /// bookkeeping, then the record-end check. The release character itself is never stored.
        /// </summary>
        public void ParseChar(ParseContext context, char c)
        {
            int previousState = state;
            if (escaped)
            {
                buffer.Append(c);
                escaped = false;
                return;
            }
            if (c == delimiters.ReleaseCharacter())
            {
                escaped = true;
                return;
            }
            if (state == StateStart)
            {
                ParseStart(context, c);
            }
            else if (state == StateSegment)
            {
                ParseSegmentChar(c);
            }
            else if (state == StateElement)
            {
                ParseComponentChar(c);
            }
            else if (state == StateComposite)
            {
                ParseSubComponentChar(c);
            }
            if (current != null)
            {
                // A new repeating element starts when the tag has just been closed, and at every
                // element or effective sub separator. A repetition separator resets the last
                // element instead.
                if (previousState == StateStart && state == StateSegment || c == delimiters.ElementSeparator() || c == delimiters.EffectiveSubSeparator())
                {
                    current.AddSegment(new RepeatingElement(context.Offset, context.Length));
                }
                else if (c == delimiters.RepetitionSeparator())
                {
                    current.ResetLastSegment();
                }
            }
            if (IsRecordEnd(c))
            {
                if (current != null)
                {
                    // A value still buffered in segment state is committed before the group is
                    // emitted.
                    if (state == StateSegment && buffer.Length > 0)
                    {
                        CommitValue(c);
                    }
                    EmitEntry(current);
                }
                ClearCurrent();
            }
        }

        /// <summary>
        /// Collects characters until '&gt;' and hands the text to the builder. A group is emitted
        /// at once, and a null result with error text throws 1099. The buffer is emptied either
        /// way.
        /// </summary>
        public void ParseTagEnd(ParseContext context, char c, EdiDocumentBuilder builder)
        {
            buffer.Append(c);
            if (c == '>')
            {
                string[] error = new string[1];
                SegmentGroup group = builder.ParseLine(buffer.ToString(), error);
                Hl7Utilities.TruncateBuilder(buffer, 0);
                if (group != null)
                {
                    current = group;
                    EmitEntry(current);
                    ClearCurrent();
                    return;
                }
                if (error[0] != null && error[0].Length > 0)
                {
                    throw new EngineException(1099, error[0]);
                }
            }
        }

        /// <summary>
        /// Same as ParseTagEnd, but the text ends at '}' and is handed to the writer.
        /// </summary>
        public void ParseBraceEnd(ParseContext context, char c, EdiWriter2 writer)
        {
            buffer.Append(c);
            if (c == '}')
            {
                string[] error = new string[1];
                SegmentGroup group = writer.ParseNode(buffer.ToString(), error);
                Hl7Utilities.TruncateBuilder(buffer, 0);
                if (group != null)
                {
                    current = group;
                    EmitEntry(current);
                    ClearCurrent();
                    return;
                }
                if (error[0] != null && error[0].Length > 0)
                {
                    throw new EngineException(1099, error[0]);
                }
            }
        }
        
        protected internal virtual bool IsRecordEnd(char c)
        {
            return delimiters.IsSegmentTerminator(c);
        }

        protected internal virtual bool IsFieldEnd(char c)
        {
            return delimiters.IsElementSeparator(c);
        }

        /// <summary>
        /// Skips whitespace unless it is the effective sub separator. The first element separator
        /// closes the tag and starts an entry, and CR or LF with an empty buffer is dropped.
        /// </summary>
        protected internal virtual void ParseStart(ParseContext context, char c)
        {
            if (!Hl7Utilities.IsWhitespaceChar(c) || c == delimiters.EffectiveSubSeparator())
            {
                if (IsFieldEnd(c))
                {
                    StartEntry(context);
                    return;
                }
                if (buffer.Length == 0)
                {
                    if (c == '\r' || c == '\n')
                    {
                        return;
                    }
                }
                buffer.Append(c);
            }
        }

        protected internal virtual void StartEntry(ParseContext context)
        {
            // The group length leaves out the tag and its separator: a context length of 10 with
            // "ABC" buffered gives 6.
            current = new SegmentGroup(context.Offset, context.Length - buffer.Length - 1);
            current.SetDefinitionName(buffer.ToString());
            NotifyText(current.GetDefinitionName());
            if (currentSegment != null)
            {
                current.BindDefinition(currentSegment);
            }
            SetState(StateSegment);
        }

        protected internal virtual void ParseSegmentChar(char c)
        {
            if (delimiters.IsComponentSeparator(c) || delimiters.IsElementSeparator(c))
            {
                CommitValue(c);
                return;
            }
            buffer.Append(c);
        }

        /// <summary>
        /// Decides whether the latest element is composite: a component separator forces it, and
        /// otherwise the bound definition decides, with no definition meaning simple. The state is
        /// assigned directly, not through SetState, so the buffer survives and ParseComponentChar
        /// can store it as the first component.
        /// </summary>
        protected internal void CommitValue(char c)
        {
            bool composite = false;
            SchemaNode3 definition = current.GetDefinitionElement(current.SegmentCount() - 1);
            if (delimiters.IsComponentSeparator(c))
            {
                composite = true;
            }
            else if (definition != null)
            {
                composite = definition.IsComposite();
            }
            RepeatingElement element = current.GetLastSegment();
            element.SetElement(definition);
            if (composite)
            {
                state = StateElement;
                ParseComponentChar(c);
                return;
            }
            element.SetCurrentValue(buffer.ToString());
            SetState(StateSegment);
        }

        protected internal int GetBufferLength()
        {
            return buffer.Length;
        }

        protected internal string GetBufferText()
        {
            return buffer.ToString();
        }

        protected internal int GetState()
        {
            return state;
        }

        protected internal SegmentNode GetCurrentSegment()
        {
            return currentSegment;
        }

        /// <summary>
        /// Binds currentSegment after the callback, so the group gets whichever segment definition
        /// is current once the handler returns.
        /// </summary>
        protected internal void NotifyEvent(RecordCodecBase codec)
        {
            if (events != null)
            {
                events.BeginSchemaSegment(codec, current.GetDefinitionName());
                if (currentSegment != null)
                {
                    current.BindDefinition(currentSegment);
                }
            }
        }

        /// <summary>
        /// Any delimiter ends the component and stores the buffered text. A sub-component separator
        /// hands the same buffer to ParseSubComponentChar and blanks this component. An element
        /// separator formats the element and returns to segment state.
        /// </summary>
        private void ParseComponentChar(char c)
        {
            if (delimiters.IsDelimiter(c))
            {
                EdiElement component = new EdiElement();
                component.SetValue(buffer.ToString());
                current.AppendComponent(component);
                if (delimiters.IsSubComponentSeparator(c))
                {
                    component.SetValue("");
                    ParseSubComponentChar(c);
                    return;
                }
                if (delimiters.IsElementSeparator(c))
                {
                    current.FormatLastSegment(delimiters);
                    SetState(StateSegment);
                    return;
                }
                SetState(StateElement);
                return;
            }
            else
            {
                buffer.Append(c);
            }
        }

        private void ParseSubComponentChar(char c)
        {
            if (delimiters.IsDelimiter(c))
            {
                EdiElement component = new EdiElement();
                component.SetValue(buffer.ToString());
                current.AddSubComponent(component);
                // A delimiter above subcomponent level ends the composite: an element separator
                // goes back to segment state, and any other such delimiter closes the repetition
                // and returns to element state.
                if (delimiters.IsAboveSubComponent(c))
                {
                    if (delimiters.IsElementSeparator(c))
                    {
                        current.FormatLastSegment(delimiters);
                        SetState(StateSegment);
                        return;
                    }
                    current.FormatLastRepetition(delimiters);
                    SetState(StateElement);
                    return;
                }
                else
                {
                    SetState(StateComposite);
                    return;
                }
            }
            else
            {
                buffer.Append(c);
            }
        }

        /// <summary>
        /// Every state change drops the buffer and clears the escape flag.
        /// </summary>
        private void SetState(int value)
        {
            state = value;
            escaped = false;
            Hl7Utilities.TruncateBuilder(buffer, 0);
        }

        /// <summary>
        /// Records the entry first, so lastEntry is set even without a handler. FinishSegment is
        /// called before Accept.
        /// </summary>
        protected internal void EmitEntry(SegmentGroup entry)
        {
            lastEntry = entry;
            if (events != null)
            {
                events.FinishSegment(entry);
                events.Accept(entry);
            }
        }

        protected internal void NotifyText(string text)
        {
            if (events != null)
            {
                events.ProcessServiceString(text);
            }
        }
    }
}
