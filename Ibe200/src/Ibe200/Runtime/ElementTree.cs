using System;
using System.IO;
using System.Text;
using Core;

namespace Ibe200.Database
{
	/// <summary>Receives errors from an engine helper.</summary>
	internal interface IEdiVisitor
	{
		void OnError(int code, string description);
	}

	/// <summary>
	/// Receives the events of an XML document as ElementTree reads it.
	/// </summary>
	internal interface IXmlEventSink : IEdiVisitor
	{
		void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty);
		void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty);
		void OnComment(string text);
		void OnProcessingInstruction(string text);
		void OnDocumentType(string text);
		void OnWhitespace(string text);
		void OnCData(string text);
	}

	/// <summary>
	/// Reads XML and reports each element as it starts and ends, to the owner (an IXmlEventSink)
	/// or to the Handle* overrides of a subclass. Text may arrive in pieces (Parse keeps what is not
	/// complete for the next call), which is how the translators feed it. While reading it can build
	/// a tree of XmlNode; the tree can then be searched with simple paths ("/a/b[@name='x']",
	/// "/[1]") or written out again.
	/// </summary>
	internal partial class ElementTree
	{
		private static readonly byte[] CompiledMarker = { 0x07, 0x02 };
		private readonly object owner;
		private object syncRoot;
		private bool buildTree = true;
		private bool validate;
		private bool strict = true;
		private bool keepWhitespace;
		private bool loaded;
		private XmlNode document;
		private XmlNode current;
		private readonly StringBuilder pending = new StringBuilder();
		/// <summary>All text read since the last reset, and where the markup being read starts and ends in it.</summary>
		private readonly StringBuilder source = new StringBuilder();
		private int sourceBase;
		private int markupStart;
		private int markupEnd;
		private readonly System.Collections.Generic.Stack<XmlNode> open = new System.Collections.Generic.Stack<XmlNode>();
		private readonly System.Collections.Generic.Stack<System.Collections.Generic.Dictionary<string, string>> namespaces = new System.Collections.Generic.Stack<System.Collections.Generic.Dictionary<string, string>>();

		public ElementTree(object owner, object syncRoot)
		{
			this.owner = owner;
			this.syncRoot = syncRoot;
			ResetParser();
		}

		public void SetBuildTree(bool value)
		{
			buildTree = value;
		}

		/// <summary>Kept for the callers: documents are checked for being well formed only.</summary>
		public void SetValidate(bool value)
		{
			validate = value;
		}

		/// <summary>Strict reading wants exactly one document element.</summary>
		public void SetStrict(bool value)
		{
			strict = value;
		}

		public void SetKeepWhitespace(bool value)
		{
			keepWhitespace = value;
		}

		public void SetLoaded(bool value)
		{
			loaded = value;
		}

		/// <summary>The document element.</summary>
		public XmlNode Root
		{
			get { return document.GetFirstChild(); }
		}

		public void SetRoot(XmlNode root)
		{
			ResetParser();
			document.AddChild(root);
			loaded = true;
		}

		/// <summary>Attributes of the element being read, or of the selected node.</summary>
		protected internal ObjectList Attributes
		{
			get { return current != null ? current.Attributes : new ObjectList(); }
		}

		public void ResetParser()
		{
			document = new XmlNode(null, "", "", "", "", null, null, 0, 0);
			current = null;
			pending.Length = 0;
			source.Length = 0;
			sourceBase = 0;
			open.Clear();
			namespaces.Clear();
			namespaces.Push(new System.Collections.Generic.Dictionary<string, string>());
			loaded = false;
		}

		public XmlNode GetCurrentNode()
		{
			return current;
		}

		/// <summary>An attribute of the current node, or "" when it has none of that name.</summary>
		public string GetAttribute(string name)
		{
			return current != null ? current.GetAttribute(name) : "";
		}

		/// <summary>
		/// Takes the current node out of the tree (or only its children), so a long document read
		/// element by element does not stay in memory.
		/// </summary>
		public void ClearCurrent(bool removeNode)
		{
			if (current == null)
			{
				return;
			}
			if (removeNode)
			{
				XmlNode parent = current.GetParent();
				current.Release();
				current = parent;
			}
			else
			{
				current.ClearChildren();
			}
		}

		/// <summary>
		/// Reads XML text. The text may be any part of a document: what is not complete yet is kept
		/// and read with the next call, so a document can be fed piece by piece.
		/// </summary>
		public void Parse(string xml)
		{
			source.Append(xml);
			pending.Append(xml);
			ReadPending();
		}

		public void ParseStream(StreamHelper stream)
		{
			ResetParser();
			Parse(new StreamReader(StreamHelper.ToStream(stream)).ReadToEnd());
			CheckComplete();
		}

		/// <summary>
		/// Reads an XML file. A compiled schema written by SaveToFile starts with the two marker
		/// bytes 0x07 0x02, which are skipped.
		/// </summary>
		public void ParseFile(string path)
		{
			byte[] data = File.ReadAllBytes(path);
			int start = (data.Length >= 2 && data[0] == CompiledMarker[0] && data[1] == CompiledMarker[1]) ? 2 : 0;
			ResetParser();
			Parse(new StreamReader(new MemoryStream(data, start, data.Length - start)).ReadToEnd());
			CheckComplete();
		}

		public virtual void HandleStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (owner is IXmlEventSink)
			{
				((IXmlEventSink)owner).OnStartElement(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}

		public virtual void HandleEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (owner is IXmlEventSink)
			{
				((IXmlEventSink)owner).OnEndElement(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}

		public virtual void HandleText(string text)
		{
		}

		private XmlNode OpenElement()
		{
			return open.Count > 0 ? open.Peek() : document;
		}

		private void CheckComplete()
		{
			if (open.Count > 0 || pending.ToString().Trim().Length > 0)
			{
				Fail("The document ends inside element " + (open.Count > 0 ? open.Peek().GetName() : "markup") + ".");
			}
			if (strict && document.GetChildCount() == 0 && buildTree)
			{
				Fail("The document has no element.");
			}
		}

		private void Fail(string message)
		{
			if (owner is IEdiVisitor)
			{
				((IEdiVisitor)owner).OnError(1000, message);
			}
			throw new EngineException(1000, "Invalid XML: " + message);
		}

		/// <summary>Reads every complete piece of markup and text held in pending.</summary>
		private void ReadPending()
		{
			string text = pending.ToString();
			int position = 0;
			while (position < text.Length)
			{
				int lt = text.IndexOf('<', position);
				if (lt < 0)
				{
					// Text after the last tag may still continue; it is read when the next tag comes.
					break;
				}
				if (lt > position)
				{
					Characters(text.Substring(position, lt - position));
					position = lt;
				}
				int end = FindMarkupEnd(text, lt);
				if (end < 0)
				{
					break;
				}
				markupStart = sourceBase + lt;
				markupEnd = sourceBase + end + 1;
				Markup(text.Substring(lt, end - lt + 1));
				position = end + 1;
			}
			sourceBase += position;
			pending.Remove(0, position);
			loaded = true;
		}

		/// <summary>Index of the last character of the markup starting at lt, or -1 if incomplete.</summary>
		private static int FindMarkupEnd(string text, int lt)
		{
			string terminator = null;
			if (string.CompareOrdinal(text, lt, "<!--", 0, 4) == 0)
			{
				terminator = "-->";
			}
			else if (string.CompareOrdinal(text, lt, "<![CDATA[", 0, 9) == 0)
			{
				terminator = "]]>";
			}
			else if (string.CompareOrdinal(text, lt, "<?", 0, 2) == 0)
			{
				terminator = "?>";
			}
			if (terminator != null)
			{
				int found = text.IndexOf(terminator, lt + 2, StringComparison.Ordinal);
				return found < 0 ? -1 : found + terminator.Length - 1;
			}
			char quote = '\0';
			int depth = 0;
			for (int i = lt + 1; i < text.Length; i++)
			{
				char c = text[i];
				if (quote != '\0')
				{
					if (c == quote)
					{
						quote = '\0';
					}
				}
				else if (c == '"' || c == '\'')
				{
					quote = c;
				}
				else if (c == '[')
				{
					depth++;
				}
				else if (c == ']')
				{
					depth--;
				}
				else if (c == '>' && depth <= 0)
				{
					return i;
				}
			}
			return -1;
		}

		private void Characters(string raw)
		{
			string text = Decode(raw);
			bool whitespace = text.Trim().Length == 0;
			if (whitespace)
			{
				if (keepWhitespace)
				{
					AppendText(OpenElement(), text);
				}
				if (owner is IXmlEventSink)
				{
					((IXmlEventSink)owner).OnWhitespace(text);
				}
				return;
			}
			if (open.Count == 0)
			{
				Fail("Text outside the document element.");
			}
			AppendText(OpenElement(), text);
			HandleText(text);
		}

		private void Markup(string markup)
		{
			if (markup.StartsWith("<!--"))
			{
				if (owner is IXmlEventSink)
				{
					((IXmlEventSink)owner).OnComment(markup.Substring(4, markup.Length - 7));
				}
				return;
			}
			if (markup.StartsWith("<![CDATA["))
			{
				string data = markup.Substring(9, markup.Length - 12);
				AppendText(OpenElement(), data);
				HandleText(data);
				if (owner is IXmlEventSink)
				{
					((IXmlEventSink)owner).OnCData(data);
				}
				return;
			}
			if (markup.StartsWith("<?"))
			{
				if (owner is IXmlEventSink)
				{
					((IXmlEventSink)owner).OnProcessingInstruction(markup.Substring(2, markup.Length - 4));
				}
				return;
			}
			if (markup.StartsWith("<!"))
			{
				if (owner is IXmlEventSink)
				{
					((IXmlEventSink)owner).OnDocumentType(markup.Substring(2, markup.Length - 3));
				}
				return;
			}
			if (markup.StartsWith("</"))
			{
				string name = markup.Substring(2, markup.Length - 3).Trim();
				if (open.Count == 0 || open.Peek().GetName() != name)
				{
					Fail("Unexpected end tag " + name + ".");
				}
				XmlNode closed = open.Pop();
				closed.EndOffset = markupEnd;
				closed.ContentEnd = markupStart;
				current = closed;
				HandleEndElement(closed.GetNamespaceUri(), closed.GetLocalName(), name, false);
				namespaces.Pop();
				current = OpenElement();
				return;
			}
			StartTag(markup);
		}

		private void StartTag(string markup)
		{
			bool isEmpty = markup.EndsWith("/>");
			string body = markup.Substring(1, markup.Length - (isEmpty ? 3 : 2));
			int i = 0;
			while (i < body.Length && !char.IsWhiteSpace(body[i]))
			{
				i++;
			}
			string name = body.Substring(0, i);
			if (name.Length == 0)
			{
				Fail("A tag has no name.");
			}
			if (strict && open.Count == 0 && document.GetChildCount() > 0 && buildTree)
			{
				Fail("A second document element " + name + ".");
			}
			ObjectList attributes = new ObjectList();
			System.Collections.Generic.Dictionary<string, string> scope = new System.Collections.Generic.Dictionary<string, string>(namespaces.Peek());
			while (i < body.Length)
			{
				while (i < body.Length && char.IsWhiteSpace(body[i]))
				{
					i++;
				}
				if (i >= body.Length)
				{
					break;
				}
				int equals = body.IndexOf('=', i);
				if (equals < 0)
				{
					Fail("Attribute without value in " + name + ".");
				}
				string attributeName = body.Substring(i, equals - i).Trim();
				int q = equals + 1;
				while (q < body.Length && char.IsWhiteSpace(body[q]))
				{
					q++;
				}
				if (q >= body.Length || (body[q] != '"' && body[q] != '\''))
				{
					Fail("Attribute " + attributeName + " is not quoted.");
				}
				int close = body.IndexOf(body[q], q + 1);
				if (close < 0)
				{
					Fail("Attribute " + attributeName + " is not closed.");
				}
				string value = Decode(body.Substring(q + 1, close - q - 1));
				i = close + 1;
				if (attributeName == "xmlns")
				{
					scope[""] = value;
				}
				else if (attributeName.StartsWith("xmlns:"))
				{
					scope[attributeName.Substring(6)] = value;
				}
				attributes.Add(new AtomLink(attributeName, Prefix(attributeName), "", value));
			}
			string prefix = Prefix(name);
			string localName = prefix.Length > 0 ? name.Substring(prefix.Length + 1) : name;
			string namespaceUri;
			scope.TryGetValue(prefix, out namespaceUri);
			XmlNode parent = OpenElement();
			XmlNode node = new XmlNode(null, prefix, localName, namespaceUri ?? "", name, attributes, null, markupStart, markupEnd);
			node.ContentStart = node.ContentEnd = markupEnd;
			if (buildTree)
			{
				parent.AddChild(node);
			}
			current = node;
			HandleStartElement(node.GetNamespaceUri(), localName, name, isEmpty);
			if (isEmpty)
			{
				current = node;
				HandleEndElement(node.GetNamespaceUri(), localName, name, true);
				current = OpenElement();
			}
			else
			{
				open.Push(node);
				namespaces.Push(scope);
			}
		}

		private static string Prefix(string name)
		{
			int colon = name.IndexOf(':');
			return colon > 0 ? name.Substring(0, colon) : "";
		}

		/// <summary>Replaces the XML entity and character references in text.</summary>
		private static string Decode(string text)
		{
			if (text.IndexOf('&') < 0)
			{
				return text;
			}
			StringBuilder output = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				int amp = text.IndexOf('&', i);
				int semi = amp < 0 ? -1 : text.IndexOf(';', amp);
				if (amp < 0 || semi < 0)
				{
					output.Append(text, i, text.Length - i);
					break;
				}
				output.Append(text, i, amp - i);
				string entity = text.Substring(amp + 1, semi - amp - 1);
				switch (entity)
				{
				case "lt": output.Append('<'); break;
				case "gt": output.Append('>'); break;
				case "amp": output.Append('&'); break;
				case "quot": output.Append('"'); break;
				case "apos": output.Append('\''); break;
				default:
					if (entity.StartsWith("#x"))
					{
						output.Append(char.ConvertFromUtf32(Convert.ToInt32(entity.Substring(2), 16)));
					}
					else if (entity.StartsWith("#"))
					{
						output.Append(char.ConvertFromUtf32(int.Parse(entity.Substring(1))));
					}
					else
					{
						output.Append('&').Append(entity).Append(';');
					}
					break;
				}
				i = semi + 1;
			}
			return output.ToString();
		}

		private static void AppendText(XmlNode node, string text)
		{
			if (node != null)
			{
				node.Text += text;
			}
		}

		/// <summary>
		/// Finds a node by path: "/" starts at the document ("/[1]" is the document element), a
		/// relative path starts at the current node. Null when nothing matches.
		/// </summary>
		public XmlNode SelectNode(string path)
		{
			XmlNode start = (path.StartsWith("/") || current == null) ? document : current;
			return start.SelectNode(new EdiPathStep(path, "/"));
		}

		/// <summary>Makes the node at the path current; returns false when there is none.</summary>
		public bool TrySelectXPath(string path)
		{
			XmlNode node = SelectNode(path);
			if (node == null)
			{
				return false;
			}
			current = node;
			return true;
		}

		/// <summary>Makes the node at the path current; throws when there is none.</summary>
		public void SelectXPath(string path)
		{
			if (!TrySelectXPath(path))
			{
				throw new EngineException(1012, "Invalid XPath: " + path);
			}
		}

		/// <summary>
		/// Writes the tree to a file as a compiled schema: the marker bytes 0x07 0x02 that the
		/// schema loader looks for, then the XML.
		/// </summary>
		public void SaveToFile(string path)
		{
			StringBuilder output = new StringBuilder();
			for (XmlNode node = document.GetFirstChild(); node != null; node = node.GetNextSibling())
			{
				node.WriteTo(output, 0);
			}
			using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				file.Write(CompiledMarker, 0, CompiledMarker.Length);
				byte[] xml = new UTF8Encoding(false).GetBytes(output.ToString());
				file.Write(xml, 0, xml.Length);
			}
		}
	}
}
