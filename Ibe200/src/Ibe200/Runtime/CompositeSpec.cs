using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// A loop in a schema tree (kind 2): a repeating group of segments and nested loops, known by
	/// the tag of its first member.
	/// </summary>
	internal class CompositeSpec : SchemaNode2
	{
		public CompositeSpec()
		{
			Initialize(2);
		}

		public override string GetTag()
		{
			if (GetChildCount() > 0)
			{
				return GetChild(0).GetTag();
			}
			return "";
		}

		public override XmlNode CreateDescriptor()
		{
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
