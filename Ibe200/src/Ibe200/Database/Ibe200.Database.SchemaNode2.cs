/*
 * A schema tree node with a numeric kind, occurrence bounds, an ignored flag, a priority and
 * ordered children that point back to their parent. NodeCursor reads these nodes while walking and
 * calls ReportMissing and ReportCount to send occurrence errors to an IRecordSink. Subclasses
 * supply GetTag and CreateDescriptor; here they return "" and null.
 */
using System;
namespace Ibe200.Database
{
	internal class SchemaNode2 : CloneableBase
	{
		private SchemaNode2 parent;
		private int minOccurs;
		private int maxOccurs;
		private int kind;
		private bool ignored;
		private int priority;
		private System.Collections.Generic.List<SchemaNode2> children = new System.Collections.Generic.List<SchemaNode2>();
		private string name = "";
		private string description = "";
		/// <summary>
		/// Defaults: kind 1, exactly one occurrence, not ignored, and priority -1, which NodeCursor
		/// treats as having no priority.
		/// </summary>
		public SchemaNode2()
		{
			kind = 1;
			parent = null;
			minOccurs = 1;
			maxOccurs = 1;
			ignored = false;
			priority = -1;
		}
		/// <summary>
		/// Resets every field, removes all children and sets the kind, so a node can be reused.
		/// </summary>
		public void Initialize(int nodeKind)
		{
			children.Clear();
			name = "";
			description = "";
			parent = null;
			minOccurs = 1;
			maxOccurs = 1;
			ignored = false;
			priority = -1;
			kind = nodeKind;
		}
		public int GetKind()
		{
			return kind;
		}
		public virtual string GetTag()
		{
			return "";
		}
		public string GetName()
		{
			return name;
		}
		public void SetName(string value)
		{
			name = value;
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
		public bool AllowsNone()
		{
			return (GetMinOccurs() <= 0);
		}
		public bool IsIgnored()
		{
			return ignored;
		}
		public void SetIgnored(bool value)
		{
			ignored = value;
		}
		public int GetPriority()
		{
			return priority;
		}
		public void SetPriority(int value)
		{
			priority = value;
		}		
		public string GetDescription2()
		{
			return description;
		}
		public void SetDescription(string value)
		{
			description = value;
		}
		public SchemaNode2 GetParent()
		{
			return parent;
		}
		protected internal void SetParent(SchemaNode2 value)
		{
			parent = value;
		}
		public int GetChildCount()
		{
			return children.Count;
		}
		public void AddChild(SchemaNode2 child)
		{
			child.SetParent(this);
			children.Add(child);
		}
		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException, so the null checks in the At
		/// methods below only catch null children.
		/// </summary>
		public SchemaNode2 GetChild(int index)
		{
			return children[index];
		}
		public SegmentNode GetChildAsElement(int index)
		{
			return (SegmentNode)GetChild(index);
		}
		public CompositeSpec GetChildAsLoop(int index)
		{
			return (CompositeSpec)GetChild(index);
		}
		public LoopNode GetChildAsSegment(int index)
		{
			return (LoopNode)GetChild(index);
		}
		public bool IsLoopAt(int index)
		{
			SchemaNode2 child = GetChild(index);
			return (child != null && child.GetKind() == 2);
		}
		public bool IsSegmentAt(int index)
		{
			SchemaNode2 child = GetChild(index);
			return (child != null && child.GetKind() == 3);
		}
		public bool HasTagAt(int index, string tag)
		{
			string childTag = "";
			SchemaNode2 child = GetChild(index);
			if (child != null)
			{
				childTag = child.GetTag();
			}
			return childTag.Equals(tag);
		}
		/// <summary>
		/// Nothing is reported without a sink. Kind 1 uses code 30 and kinds other than 1 use code
		/// 31. A non-empty segment name is appended to the message.
		/// </summary>
		public void ReportMissing(IRecordSink sink, int position, string segment, int line, int offset)
		{
			if (sink == null)
			{
				return;
			}
			string message = "The " + (GetKind() == 2 ? "loop" : "segment") + " " + GetName() + " with tag " + GetTag() + " is required, but was not found.";
			if (!Hl7Utilities.IsNullOrEmpty(segment))
			{
				message = message + "(Error processing segment: " + segment + ")";
			}
			if (GetKind() == 1)
			{
				sink.ReportError(30, message, position, segment, "000", "3", "", 0, line, offset);
			}
			else
			{
				sink.ReportError(31, message, position, segment, "000", "I7", "", 0, line, offset);
			}
		}
		public void ReportCount(IRecordSink sink, int count, int position, string segment, int line, int offset)
		{
			if (sink == null)
			{
				return;
			}
			string message = (GetKind() == 2 ? "Loop" : "Segment") + " " + GetName();
			// The upper limit is reported only when count is exactly one over it. With maxOccurs 3
			// the report comes at 4, not at 5. MaxOccurs of 0 or less sets no upper limit.
			if (GetMaxOccurs() > 0 && count == GetMaxOccurs() + 1)
			{
				message = message + " has more occurences that allowed by schema (" + GetMaxOccurs() + ")";
				sink.ReportError(32, message, position, segment, "000", GetKind() == 2 ? "4" : "5", "", 0, line, offset);
			}
			else if (count < GetMinOccurs())
			{
				message = message + " has fewer occurences that allowed by schema (" + GetMinOccurs() + ")";
				sink.ReportError(33, message, position, segment, "000", GetKind() == 2 ? "I7" : "I8", "", 0, line, offset);
			}
		}
		public override string ToString()
		{
			// The base tag is "", so a default node prints "[1,1]".
			return (GetTag() + "[" + GetMinOccurs() + "," + GetMaxOccurs() + "]");
		}
		public virtual XmlNode CreateDescriptor()
		{
			return null;
		}
		/// <summary>
		/// Adds each child's CreateDescriptor result in order; the base class returns null.
		/// </summary>
		protected internal void CollectDescriptors(XmlNode node)
		{
			for (int i = 0; i < GetChildCount(); i++)
			{
				node.AddChild(GetChild(i).CreateDescriptor());
			}
		}
	}
}
