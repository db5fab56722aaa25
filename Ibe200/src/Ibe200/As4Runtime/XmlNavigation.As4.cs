using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// A namespace declaration (xmlns or xmlns:prefix) of an element.
	/// </summary>
	internal class NamespaceDecl
	{
		private readonly string prefix;
		private readonly string namespaceUri;

		public NamespaceDecl(string prefix, string namespaceUri)
		{
			this.prefix = prefix ?? "";
			this.namespaceUri = namespaceUri ?? "";
		}

		public string GetPrefix()
		{
			return prefix;
		}

		public string GetNamespaceUri()
		{
			return namespaceUri;
		}

		public bool IsNamespace(string uri)
		{
			return namespaceUri == (uri ?? "");
		}
	}

	partial class AtomLink
	{
		public string GetNamespaceUri()
		{
			return namespaceUri ?? "";
		}
	}

	/// <summary>
	/// What the SOAP and security code reads of an element: its prefix and namespace, where its
	/// content starts and ends in the parsed text, its declarations and its path from the document.
	/// </summary>
	partial class XmlNode
	{
		/// <summary>Offset just after the start tag, and offset of the end tag (both StartOffset's scale).</summary>
		public int ContentStart;
		public int ContentEnd;

		public string GetPrefix()
		{
			return prefix;
		}

		/// <summary>The name matches as written or without its prefix.</summary>
		public bool IsNamed(string other)
		{
			return NameMatches(name, other);
		}

		public ObjectList GetAttributes()
		{
			return Attributes;
		}

		public ObjectList GetChildren()
		{
			ObjectList list = new ObjectList();
			for (XmlNode child = GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				list.Add(child);
			}
			return list;
		}

		/// <summary>The xmlns declarations written on this element.</summary>
		public ObjectList GetNamespaces()
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < Attributes.Size(); i++)
			{
				AtomLink attribute = (AtomLink)Attributes.Get(i);
				string attributeName = attribute.GetName();
				if (attributeName == "xmlns")
				{
					list.Add(new NamespaceDecl("", attribute.GetValue()));
				}
				else if (attributeName.StartsWith("xmlns:"))
				{
					list.Add(new NamespaceDecl(attributeName.Substring(6), attribute.GetValue()));
				}
			}
			return list;
		}

		/// <summary>
		/// Path of local names from the document ("/Envelope/Header/Security[2]"); a position is
		/// added where the parent has more than one child of the name. SelectNode reads it back.
		/// </summary>
		public string GetPath()
		{
			if (parent == null)
			{
				return "/";
			}
			StringBuilder path = new StringBuilder();
			for (XmlNode node = this; node != null && node.parent != null; node = node.parent)
			{
				int position = 0;
				int count = 0;
				for (XmlNode sibling = node.parent.GetFirstChild(); sibling != null; sibling = sibling.GetNextSibling())
				{
					if (sibling.localName == node.localName)
					{
						count++;
						if (sibling == node)
						{
							position = count;
						}
					}
				}
				string step = "/" + node.localName + (count > 1 ? "[" + position + "]" : "");
				path.Insert(0, step);
			}
			return path.ToString();
		}
	}

	partial class ElementTree
	{
		/// <summary>The text of the selected element without its start and end tags (the whole text for the document).</summary>
		public string GetInnerXml()
		{
			XmlNode node = Selected();
			return node == document ? source.ToString() : GetSourceText(node.ContentStart, node.ContentEnd);
		}

		/// <summary>The text of the selected element with its start and end tags (the whole text for the document).</summary>
		public string GetOuterXml()
		{
			XmlNode node = Selected();
			return node == document ? source.ToString() : GetSourceText(node.StartOffset, node.EndOffset);
		}

		public string GetPrefix()
		{
			return Selected().GetPrefix();
		}

		public string GetXPath()
		{
			return Selected().GetPath();
		}

		/// <summary>Declarations written on the selected element.</summary>
		public ObjectList GetNamespaces()
		{
			return Selected().GetNamespaces();
		}

		/// <summary>Declarations in scope at the selected element, nearest first, one per prefix.</summary>
		private ObjectList ScopeNamespaces()
		{
			ObjectList scope = new ObjectList();
			System.Collections.Generic.HashSet<string> seen = new System.Collections.Generic.HashSet<string>();
			for (XmlNode node = Selected(); node != null; node = node.GetParent())
			{
				ObjectList declared = node.GetNamespaces();
				for (int i = 0; i < declared.Size(); i++)
				{
					NamespaceDecl declaration = (NamespaceDecl)declared.Get(i);
					if (seen.Add(declaration.GetPrefix()))
					{
						scope.Add(declaration);
					}
				}
			}
			return scope;
		}

		public int GetNamespaceCount()
		{
			return ScopeNamespaces().Size();
		}

		public NamespaceDecl GetNamespace(int index)
		{
			return (NamespaceDecl)ScopeNamespaces().Get(index);
		}
	}
}
