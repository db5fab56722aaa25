using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// Navigation over a parsed document, as the profile, certificate exchange and async-MDN code
	/// reads it: load from a file or text, select a node by path ("/Root/Child", "/[1]"), then read
	/// its name, text or children.
	/// </summary>
	internal partial class ElementTree
	{
		private bool ignorePrefixes;

		public void Reset()
		{
			ResetParser();
		}

		/// <summary>Element names are matched without their namespace prefix (XmlNode already allows that).</summary>
		public void SetIgnorePrefixes(bool value)
		{
			ignorePrefixes = value;
		}

		public void SetInputFile(string path)
		{
			ParseFile(path);
			current = null;
		}

		public void SetInputData(string xml)
		{
			ResetParser();
			Parse(xml);
			CheckComplete();
			current = null;
		}

		public void SetXPath(string path)
		{
			SelectXPath(path);
		}

		public bool Exists(string path)
		{
			return SelectNode(path) != null;
		}

		/// <summary>Name of the selected node.</summary>
		public string GetXElement()
		{
			return current == null ? "" : current.GetName();
		}

		/// <summary>Text of the selected node.</summary>
		public string GetXText()
		{
			return current == null ? null : current.GetText();
		}

		/// <summary>The selected node, or the document when none is selected.</summary>
		private XmlNode Selected()
		{
			return current ?? document;
		}

		/// <summary>Child elements of the selected node.</summary>
		public ObjectList GetChildren()
		{
			return Selected().GetChildren();
		}

		public int GetChildCount()
		{
			return Selected().GetChildCount();
		}

		/// <summary>Sets target to the text of the node at path; leaves it as it is when there is none.</summary>
		public void ReadText(string path, TextBuffer target)
		{
			XmlNode node = SelectNode(path);
			if (node != null)
			{
				target.SetValue(node.GetText());
			}
		}

		/// <summary>Sets target to an attribute of the node at path; leaves it as it is when there is none.</summary>
		public void ReadAttribute(string path, string attribute, TextBuffer target)
		{
			XmlNode node = SelectNode(path);
			if (node != null)
			{
				string value = node.GetAttribute(attribute);
				if (value != null)
				{
					target.SetValue(value);
				}
			}
		}

		/// <summary>The document text between two offsets (an element's StartOffset and EndOffset).</summary>
		public string GetSourceText(int start, int end)
		{
			if (start < 0 || end > source.Length || end < start)
			{
				return "";
			}
			return source.ToString(start, end - start);
		}
	}
}
