using Core;

namespace Ibe200.Database {
	/// <summary>
	/// Represents a sequence of one or more included segment or composite
	/// data elements, each represented by a segment object.
	/// </summary>
	internal class LoopNode : SchemaNode2 {
		public LoopNode() {
			Initialize(3);
			SetName("*");
		}

		/// <summary>
		/// The loop takes its tag from its first child, reading it as a segment when it is one; an
		/// empty loop has an empty tag.
		/// </summary>
		public override string GetTag() {
			if (IsSegmentAt(0)) {
				return GetChildAsSegment(0).GetTag();
			} else if (GetChildCount() > 0) {
				return GetChild(0).GetTag();
			}

			return "";
		}

		/// <summary>
		/// For example, a loop led by tag N1 with 0 and 200 occurrences prints "{ N1[0,200] }".
		/// </summary>
		public override string ToString() {
			return "{ " + GetTag() + "[" + GetMinOccurs() + "," + GetMaxOccurs() + "] }";
		}

		/// <summary>
		/// Builds a "loop" element with name and occurrence limits, then adds the children's
		/// descriptors under it.
		/// </summary>
		public override XmlNode CreateDescriptor() {
            ObjectList attributes = new ObjectList();
			attributes.Add(XmlNodeFactory.CreateAttribute("name", GetName()));
			attributes.Add(XmlNodeFactory.CreateIntAttribute("minOccurs", GetMinOccurs()));
			attributes.Add(XmlNodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));

			XmlNode node = XmlNodeFactory.CreateNode("loop", attributes, "");

			CollectDescriptors(node);

			return node;
		}
	}
}
