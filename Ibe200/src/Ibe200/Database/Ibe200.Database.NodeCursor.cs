/*
 * Walks a SchemaNode2 tree while matching incoming segment groups. A NodeCursor holds a node, the
 * index of the current child and how many times that child has repeated. Parent cursors form a
 * chain back to the root. EnterChild descends a level, Advance and MoveToNextSibling move along
 * it, and TryMatch decides whether a group fits here, trial-validating candidates through
 * ErrorCounter. ElementDefinition describes one element with data type, length bounds, allowed
 * values and per-value descriptions.
 */
using System.Collections;
using System;
using Core;
namespace Ibe200.Database
{
	internal class NodeCursor : CloneableBase
	{
		private SchemaNode2 node;
		private NodeCursor parent;
		private int index;
		private int repeatCount;
		/// <summary>
		/// Leaves node null. Initialize must set it before any method that reads the child count.
		/// </summary>
		public NodeCursor()
		{
			parent = null;
			node = null;
			index = 0;
			repeatCount = 0;
		}
		public NodeCursor(NodeCursor parentCursor, SchemaNode2 current)
		{
			parent = parentCursor;
			node = current;
			index = 0;
			repeatCount = 0;
		}
		public NodeCursor(NodeCursor parentCursor, SchemaNode2 current, int position)
		{
			parent = parentCursor;
			node = current;
			index = position;
			repeatCount = 0;
		}
		public void Initialize(NodeCursor parentCursor, SchemaNode2 current, int position)
		{
			parent = parentCursor;
			node = current;
			index = position;
			repeatCount = 0;
		}
		/// <summary>
		/// Moving on resets the repeat count. The result is false once the index passes the last
		/// child.
		/// </summary>
		public bool Advance()
		{
			index++;
			repeatCount = 0;
			return (index < node.GetChildCount());
		}
		public bool IsLoop()
		{
			return (node.GetKind() == 2);
		}
		public bool IsSegment()
		{
			return (node.GetKind() == 3);
		}
		/// <summary>
		/// The Current* methods check the index first and return "", 0, -1, null or false when it
		/// is out of range instead of throwing.
		/// </summary>
		public string CurrentTag()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChild(index).GetTag();
			}
			return "";
		}
		public bool CurrentIsIgnored()
		{
			return (index >= 0 && index < node.GetChildCount() && node.GetChild(index).IsIgnored());
		}
		public int CurrentMaxOccurs()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChild(index).GetMaxOccurs();
			}
			return 0;
		}
		public int CurrentMinOccurs()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChild(index).GetMinOccurs();
			}
			return 0;
		}
		public int CurrentPriority()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChild(index).GetPriority();
			}
			return -1;
		}
		public bool IsCurrentTag(string tag)
		{
			return CurrentTag().Equals(tag);
		}
		public string CurrentLoopName()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChildAsLoop(index).GetName();
			}
			return "";
		}
		public string CurrentSegmentName()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChildAsSegment(index).GetName();
			}
			return "";
		}
		public bool CurrentIsLoop()
		{
			return (index >= 0 && index < node.GetChildCount() && node.IsLoopAt(index));
		}
		public bool CurrentIsSegment()
		{
			return (index >= 0 && index < node.GetChildCount() && node.IsSegmentAt(index));
		}
		/// <summary>
		/// Casts the child to SegmentNode, so a child of another class raises InvalidCastException.
		/// GetCurrentItem does the same.
		/// </summary>
		public SegmentNode GetCurrentElement()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChildAsElement(index);
			}
			return null;
		}
		public SegmentNode GetCurrentItem()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return node.GetChildAsElement(index);
			}
			return null;
		}
		public bool IsRequired()
		{
			return (index >= 0 && index < node.GetChildCount() && !node.GetChild(index).AllowsNone());
		}
		public void IncrementRepeat()
		{
			repeatCount++;
		}
		public int GetRepeatCount()
		{
			return repeatCount;
		}
		/// <summary>
		/// Passes the current repeat count to the child, which decides whether too many or too few
		/// occurrences are reported.
		/// </summary>
		public void ValidateCount(IRecordSink sink, int position, string segment, int line, int offset)
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				node.GetChild(index).ReportCount(sink, repeatCount, position, segment, line, offset);
			}
		}
		/// <summary>
		/// A null group reports no segment name, and zero for line and offset.
		/// </summary>
		public void ValidateRequired(IRecordSink sink,int position, SegmentGroup group)
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				SchemaNode2 child = node.GetChild(index);
				// Reports only when the child needs at least one occurrence and none has been
				// counted yet.
				if (!child.AllowsNone() && repeatCount <= 0)
				{
					string segment = (group != null) ? group.GetName() : null;
					int line = (group != null) ? group.GetLineNumber(0) : 0;
					int offset = (group != null) ? group.GetOffset(0) : 0;
					child.ReportMissing(sink, position, segment, line, offset);
				}
			}
		}
		/// <summary>
		/// The new cursor starts at the first child of the current child, with this cursor as its
		/// parent.
		/// </summary>
		public NodeCursor EnterChild()
		{
			if (index >= 0 && index < node.GetChildCount())
			{
				return new NodeCursor(this, node.GetChild(index), 0);
			}
			return null;
		}
		public NodeCursor GetParentCursor()
		{
			return parent;
		}
		/// <summary>
		/// A kind-3 node that has already repeated its child refuses to move. The repeat count is
		/// reset before the range check, so it is cleared even when false is returned.
		/// </summary>
		public bool MoveToNextSibling()
		{
			if (repeatCount > 0 && node.GetKind() == 3)
			{
				return false;
			}
			repeatCount = 0;
			if (index < 0 || index >= node.GetChildCount())
			{
				return false;
			}
			SchemaNode2 child = node.GetChild(index);
			int currentPriority = child.GetPriority();
			for (int i = index + 1; i < node.GetChildCount(); i++)
			{
				child = node.GetChild(i);
				if (child.IsIgnored())
				{
					continue;
				}
				// With no priority (-1) the next non-ignored child is taken. Otherwise only a
				// strictly higher priority qualifies: with priorities [1,1,2] at index 0, index 1
				// is passed over and index 2 is chosen.
				if (currentPriority == -1)
				{
					index = i;
					return true;
				}
				if (child.GetPriority() > currentPriority)
				{
					index = i;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Checks run in order: valid index, no repeat inside a kind-3 node, matching tag, then the
		/// occurrence limit. Prioritized children are then checked against siblings and ancestors.
		/// </summary>
		public bool TryMatch(SegmentGroup group)
		{
			if (index < 0 || index >= node.GetChildCount())
			{
				return false;
			}
			if (repeatCount > 0 && node.GetKind() == 3)
			{
				return false;
			}
			if (!IsCurrentTag(group.GetDefinitionName()))
			{
				return false;
			}
			// The limit applies at the first child of a kind-2 node or at a kind-3 child. With
			// maxOccurs 2 and a repeat count of 2 the group is rejected; maxOccurs of 0 or less
			// sets no limit.
			bool loopStart = (node.GetKind() == 2 && index == 0);
			if (loopStart || CurrentIsSegment())
			{
				if (CurrentMaxOccurs() > 0 && GetRepeatCount() >= CurrentMaxOccurs())
				{
					return false;
				}
			}
			int currentPriority = CurrentPriority();
			if (currentPriority != -1)
			{
				// An error-free candidate among same-priority siblings wins, and the cursor moves
				// to it.
				int matchIndex = FindMatchIndex(this, currentPriority, group);
				if (matchIndex >= 0)
				{
					index = matchIndex;
					return true;
				}
				// If any ancestor has an error-free candidate at its own position, the match is
				// refused here so the caller can hand the group to that level.
				for (NodeCursor cursor = parent; cursor != null; cursor = cursor.parent)
				{
					if (FindMatchIndex(cursor, currentPriority, group) >= 0)
					{
						return false;
					}
				}
				return IsCurrentTag(group.GetDefinitionName());
			}
			return true;
		}
        /// <summary>
        /// Requires the cursor's current tag to match. It tries the current child, then scans
        /// forward and then backward through contiguous non-ignored siblings of the same priority.
        /// A scan stops at the first different priority. Returns the first index with the group's
        /// tag and zero validation errors, or -1.
        /// </summary>
        private static int FindMatchIndex(NodeCursor cursor, int currentPriority, SegmentGroup group)
        {
            if (cursor.index < 0 || cursor.index >= cursor.node.GetChildCount())
            {
                return -1;
            }
            if (!cursor.IsCurrentTag(group.GetDefinitionName()))
            {
                return -1;
            }
            if (cursor.CountErrorsAt(cursor.index, group) == 0)
            {
                return cursor.index;
            }
            int priority = cursor.CurrentPriority();
            for (int i = cursor.index + 1; i < cursor.node.GetChildCount(); i++)
            {
                SchemaNode2 next = cursor.node.GetChild(i);
                if (next.IsIgnored())
                {
                    continue;
                }
                if (next.GetPriority() != priority)
                {
                    break;
                }
                if (next.GetTag().Equals(group.GetDefinitionName()) && cursor.CountErrorsAt(i, group) == 0)
                {
                    return i;
                }
            }
            for (int j = cursor.index - 1; j >= 0; j--)
            {
                SchemaNode2 previous = cursor.node.GetChild(j);
                if (previous.IsIgnored())
                {
                    continue;
                }
                if (previous.GetPriority() != priority)
                {
                    break;
                }
                if (previous.GetTag().Equals(group.GetDefinitionName()) && cursor.CountErrorsAt(j, group) == 0)
                {
                    return j;
                }
            }
            return -1;
        }
		/// <summary>
		/// A kind-2 child is validated through its first child and a kind-1 child directly. Any
		/// other kind returns 10000, so it never counts as error-free.
		/// </summary>
		private int CountErrorsAt(int position, SegmentGroup group)
		{
			SchemaNode2 child = node.GetChild(position);
			ErrorCounter counter = new ErrorCounter();
			SegmentNode segment = null;
			if (child.GetKind() == 2)
			{
				segment = ((CompositeSpec)child).GetChildAsElement(0);
			}
			else if (child.GetKind() == 1)
			{
				segment = (SegmentNode)child;
			}
			if (segment != null)
			{
				group.ValidateAgainstDefinition(segment, counter);
				return counter.GetErrorCount();
			}
			return 10000;
		}
	}
	internal class ElementDefinition : SchemaNode3
	{		
		private int dataType;
		private ObjectList enumValues;
		private System.Collections.Hashtable attributes;
		private int minLength;
		/// <summary>
		/// Starts at -1, and Initialize restores -1.
		/// </summary>
		private int maxLength = -1;
		public ElementDefinition()
		{
		}
		/// <summary>
		/// Resets the base state and scalar fields. It empties the existing enum list and attribute
		/// table instead of replacing them.
		/// </summary>
		public void Initialize(string name)
		{
			Reset();
			SetId(name);
			if (enumValues != null)
			{
				enumValues.Clear();
			}
			dataType = 0;
			minLength = 0;
			maxLength = -1;
			if (attributes != null)
			{
				attributes.Clear();
			}
		}
		public override int GetElementKind()
		{
			return 1;
		}
		public override int GetMaxLength()
		{
			return maxLength;
		}
		public void SetMaxLength(int value)
		{
			maxLength = value;
		}
		public int GetMinLength()
		{
			return minLength;
		}
		public void SetMinLength(int value)
		{
			minLength = value;
		}
		public int GetDataType()
		{
			return dataType;
		}
		public void SetDataType(int value)
		{
			dataType = value;
		}
		public void SetEnumValues(ObjectList values)
		{
			enumValues = values;
		}			
		public void SetAttributes(System.Collections.Hashtable values)
		{
			attributes = values;
		}
		public void AddEnumValue(string value)
		{
			if (enumValues == null)
			{
				enumValues = new ObjectList();
			}
			enumValues.Add(value);
		}
		/// <summary>
		/// Every value is added to the enum list. A description is stored only when it is
		/// non-empty.
		/// </summary>
		public void AddAttribute(string value, string description)
		{
			if (attributes == null)
			{
				attributes = new Hashtable();
			}
			AddEnumValue(value);
			if (description != null && description.Length > 0)
			{
				HashtableHelper.Put(attributes, value, description);
			}
		}
		public string GetAttribute(string value)
		{
			// Returns "" when no descriptions are stored.
			if (attributes == null || HashtableHelper.Count(attributes) <= 0)
			{
				return "";
			}
			return (string) HashtableHelper.Get(attributes, value);
		}
		public string GetEnumValuesJoined()
		{
			return JoinEnumValues(',');
		}
		/// <summary>
		/// A separator follows every value, including the last: ["A","B"] with ',' gives "A,B,". A
		/// null list gives "".
		/// </summary>
		public string JoinEnumValues(char separator)
		{
			if (enumValues != null)
			{
				TextBuilder builder = new TextBuilder();
				for (int i = 0; i < enumValues.Size(); i++)
				{
					builder.Append((string) enumValues.Get(i)).Append(separator);
				}
				return builder.ToText();
			}
			return "";
		}
		public bool HasEnumValues()
		{
			return (enumValues != null && enumValues.Size() > 0);
		}
		/// <summary>
		/// An empty value passes when the element is optional. Any value passes when no enum values
		/// are defined; otherwise the value must be in the list.
		/// </summary>
		public bool IsValidEnumValue(string value)
		{
			if (IsOptional() && Hl7Utilities.IsNullOrEmpty(value))
			{
				return true;
			}
			if (!HasEnumValues())
			{
				return true;
			}
			return (enumValues.IndexOf(value) >= 0);
		}
		/// <summary>
		/// Splits on the same '\0' separator that ToDescriptor writes into the "enum" attribute.
		/// </summary>
		public void ParseEnumValues(string value)
		{
			if (Hl7Utilities.IsNullOrEmpty(value))
			{
				return;
			}
			string[] values = Hl7Utilities.SplitOn(value, '\0');
			int count = values.Length;
			for (int i = 0; i < count; i++)
			{
				AddEnumValue(values[i]);
			}
		}
		/// <summary>
		/// After kind, base and scalar checks, only the number of enum values is compared, so ["A"]
		/// and ["B"] count as the same. A null list counts as zero.
		/// </summary>
		public override bool IsSameAs(SchemaNode3 other)
		{
			if (other.GetElementKind() != 1)
			{
				return false;
			}
			if (!base.IsSameAs(other))
			{
				return false;
			}
			ElementDefinition element = (ElementDefinition)other;
			ObjectList ownValues = enumValues;
			ObjectList otherValues = element.enumValues;
			if (dataType == element.dataType && minLength == element.minLength && maxLength == element.maxLength)
			{
				return (((ownValues != null) ? ownValues.Size() : 0) == ((otherValues != null) ? otherValues.Size() : 0));
			}
			return false;
		}
		public override XmlNode ToDescriptor()
		{
			ObjectList nodes = new ObjectList();
			nodes.Add(XmlNodeFactory.CreateAttribute("name", GetName()));
			nodes.Add(XmlNodeFactory.CreateIntAttribute("type", GetDataType()));
			nodes.Add(XmlNodeFactory.CreateIntAttribute("minLen", GetMinLength()));
			nodes.Add(XmlNodeFactory.CreateIntAttribute("maxLen", GetMaxLength()));
			nodes.Add(XmlNodeFactory.CreateIntAttribute("minOccurs", GetMinOccurs()));
			nodes.Add(XmlNodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));
			nodes.Add(XmlNodeFactory.CreateAttribute("enum", JoinEnumValues('\0')));
			return XmlNodeFactory.CreateNode("sde", nodes, "");
		}
	}
}
