using System;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// One attribute of an XmlNode: name, prefix, namespace and value.
	/// </summary>
	internal partial class AtomLink
	{
		private readonly string name;
		private readonly string prefix;
		private readonly string namespaceUri;
		private readonly string value;

		public AtomLink(string name, string prefix, string namespaceUri, string value)
		{
			this.name = name;
			this.prefix = prefix;
			this.namespaceUri = namespaceUri;
			this.value = value;
		}

		public string GetName()
		{
			return name;
		}

		public string GetValue()
		{
			return value;
		}

		/// <summary>Matches the name as written or without its prefix.</summary>
		public bool IsNamed(string other)
		{
			return XmlNode.NameMatches(name, other);
		}
	}

	/// <summary>
	/// An element of the tree that ElementTree builds, or that the schema code builds itself:
	/// name, attributes (AtomLink), child elements, text, and its offsets in the parsed input.
	/// </summary>
	internal partial class XmlNode
	{
		private XmlNode parent;
		private XmlNode nextSibling;
		private readonly string prefix;
		private readonly string localName;
		private readonly string namespaceUri;
		private readonly string name;
		private readonly ObjectList children;

		public ObjectList Attributes;
		public string Text = "";
		public int StartOffset;
		public int EndOffset;

		public XmlNode(XmlNode parent, string prefix, string localName, string namespaceUri, string name, ObjectList attributes, ObjectList children, int startOffset, int endOffset)
		{
			this.prefix = prefix ?? "";
			this.localName = localName ?? "";
			this.namespaceUri = namespaceUri ?? "";
			this.name = name ?? "";
			Attributes = attributes ?? new ObjectList();
			this.children = new ObjectList();
			StartOffset = startOffset;
			EndOffset = endOffset;
			if (children != null)
			{
				for (int i = 0; i < children.Size(); i++)
				{
					AddChild((XmlNode)children.Get(i));
				}
			}
			if (parent != null)
			{
				parent.AddChild(this);
			}
		}

		/// <summary>A step name matches a node name as written or without its prefix.</summary>
		internal static bool NameMatches(string nodeName, string step)
		{
			if (nodeName == step)
			{
				return true;
			}
			int colon = nodeName.IndexOf(':');
			return colon >= 0 && nodeName.Substring(colon + 1) == step;
		}

		public string GetName()
		{
			return name;
		}

		public string GetNamespaceUri()
		{
			return namespaceUri;
		}

		public string GetLocalName()
		{
			return localName;
		}

		public string GetText()
		{
			return Text;
		}

		public XmlNode GetParent()
		{
			return parent;
		}

		public int GetChildCount()
		{
			return children.Size();
		}

		/// <summary>Null for an index outside the children.</summary>
		public XmlNode GetChild(int index)
		{
			if (index < 0 || index >= children.Size())
			{
				return null;
			}
			return (XmlNode)children.Get(index);
		}

		public XmlNode GetFirstChild()
		{
			return GetChild(0);
		}

		public XmlNode GetNextSibling()
		{
			return nextSibling;
		}

		public void AddChild(XmlNode child)
		{
			if (child == null)
			{
				return;
			}
			child.parent = this;
			child.nextSibling = null;
			if (children.Size() > 0)
			{
				((XmlNode)children.LastElement()).nextSibling = child;
			}
			children.Add(child);
		}

		internal void RemoveChild(XmlNode child)
		{
			int index = children.IndexOf(child);
			if (index < 0)
			{
				return;
			}
			if (index > 0)
			{
				((XmlNode)children.Get(index - 1)).nextSibling = child.nextSibling;
			}
			children.RemoveAt(index);
			child.parent = null;
			child.nextSibling = null;
		}

		internal void ClearChildren()
		{
			while (children.Size() > 0)
			{
				RemoveChild((XmlNode)children.LastElement());
			}
		}

		/// <summary>The attribute's value, or "" when the node has no such attribute.</summary>
		public string GetAttribute(string attributeName)
		{
			return FindAttribute(attributeName) ?? "";
		}

		private string FindAttribute(string attributeName)
		{
			for (int i = 0; i < Attributes.Size(); i++)
			{
				AtomLink attribute = (AtomLink)Attributes.Get(i);
				if (attribute.IsNamed(attributeName))
				{
					return attribute.GetValue();
				}
			}
			return null;
		}

		/// <summary>Follows a relative path of child names, such as "complexType/sequence".</summary>
		public XmlNode SelectChild(string path)
		{
			return SelectNode(new EdiPathStep(path, "/"));
		}

		public XmlNode SelectNode(EdiPathStep path)
		{
			XmlNode node = this;
			while (node != null && path.HasMoreTokens())
			{
				node = node.FindChild(path.NextToken());
			}
			return node;
		}

		/// <summary>
		/// The first child matching one path step: a name, "*", and an optional predicate that is
		/// a position ([2]) or an attribute test ([@name='x']).
		/// </summary>
		internal XmlNode FindChild(string step)
		{
			if (step == "..")
			{
				return parent;
			}
			string stepName = step;
			string predicate = null;
			int open = step.IndexOf('[');
			if (open >= 0 && step.EndsWith("]"))
			{
				stepName = step.Substring(0, open);
				predicate = step.Substring(open + 1, step.Length - open - 2).Trim();
			}
			int wanted = 1;
			string attributeName = null;
			string attributeValue = null;
			if (predicate != null)
			{
				if (predicate.StartsWith("@"))
				{
					int equals = predicate.IndexOf('=');
					attributeName = (equals < 0 ? predicate.Substring(1) : predicate.Substring(1, equals - 1)).Trim();
					attributeValue = equals < 0 ? null : predicate.Substring(equals + 1).Trim().Trim('\'', '"');
				}
				else if (!int.TryParse(predicate, out wanted))
				{
					return null;
				}
			}
			int seen = 0;
			for (XmlNode child = GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				if (stepName.Length > 0 && stepName != "*" && !NameMatches(child.GetName(), stepName))
				{
					continue;
				}
				if (attributeName != null)
				{
					string value = child.FindAttribute(attributeName);
					if (value == null || (attributeValue != null && value != attributeValue))
					{
						continue;
					}
					return child;
				}
				seen++;
				if (seen == wanted)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>Detaches the node from its parent and drops its children.</summary>
		public void Release()
		{
			if (parent != null)
			{
				parent.RemoveChild(this);
			}
			ClearChildren();
		}

		/// <summary>The node and its children as XML text.</summary>
		internal void WriteTo(StringBuilder output, int depth)
		{
			output.Append(' ', depth * 2).Append('<').Append(name);
			for (int i = 0; i < Attributes.Size(); i++)
			{
				AtomLink attribute = (AtomLink)Attributes.Get(i);
				output.Append(' ').Append(attribute.GetName()).Append("=\"").Append(System.Security.SecurityElement.Escape(attribute.GetValue() ?? "")).Append('"');
			}
			if (children.Size() == 0 && string.IsNullOrEmpty(Text))
			{
				output.Append("/>\r\n");
				return;
			}
			output.Append('>');
			output.Append(System.Security.SecurityElement.Escape(Text ?? ""));
			if (children.Size() > 0)
			{
				output.Append("\r\n");
				for (XmlNode child = GetFirstChild(); child != null; child = child.GetNextSibling())
				{
					child.WriteTo(output, depth + 1);
				}
				output.Append(' ', depth * 2);
			}
			output.Append("</").Append(name).Append(">\r\n");
		}
	}
}
