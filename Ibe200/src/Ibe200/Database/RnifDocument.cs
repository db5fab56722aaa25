/*
 * Base for RNIF header documents that are either built into XML text from fields or parsed from
 * loaded XML. GetContent caches the built text and calls BuildContent only after a setter marks
 * the document dirty. LoadContent stores the given text, parses it and lets the subclass fill its
 * fields in ParseContent. The ReadField helpers select XPath paths and enforce required fields,
 * and the Write helpers emit tags indented two spaces per level.
 */
using System;
namespace Ibe200.Database {
internal abstract class RnifDocument : ElementTree {
	internal const int VersionUnset = 0;
	internal const int VersionRnif1 = 1;
	internal const int VersionRnif2 = 2;
	internal const int FormatDefault = 0;
	internal const int FormatAlternate = 1;
	internal protected bool dirty;

	internal String content = "";

	private String documentName = "";
	private int version = 1;

	public RnifDocument(Object context, String name) : base(null, context) {
		documentName = name;
	}

	protected internal abstract String BuildContent();

	protected internal virtual void OnBeforeBuild() { }

	/// <summary>
	/// OnBeforeBuild runs on every call, even when the cached content is reused.
	/// </summary>
	public String GetContent() {
		lock (Context) {
			OnBeforeBuild();
			if (dirty) {
				content = BuildContent();
				dirty = false;
			}
			return content;
		}
	}

	public byte[] GetContentBytes() {
		return StringUtil.GetBytes(GetContent());
	}

	internal int RnifVersion() {
		CheckVersion();
		return version;
	}

	/// <summary>
	/// The value is stored before it is checked, so after an invalid value every later
	/// RnifVersion() call, including those in BuildContent and ParseContent, throws error 3004.
	/// </summary>
	public void RnifVersion(int value) {
		version = value;
		CheckVersion();
	}

	/// <summary>
	/// Only 0 and 1 pass; negative values and 2 (VersionRnif2) or higher throw error 3004.
	/// </summary>
	private void CheckVersion() {
		if (version < 0 || version >= VersionRnif2) {
			throw new EngineException(3004, "Invalid RNIF version value.");
		}
	}

	/// <summary>
	/// Clearing dirty after ParseContent makes GetContent return the loaded text verbatim until a
	/// setter changes a field. Passing endUpdate also calls base.Reset.
	/// </summary>
	public void LoadContent(String text, bool endUpdate) {
		lock (Context) {
			ResetParser();
			SetBuildTree(true);
			content = text;
			Parse(text);
			ParseContent();
			if (endUpdate) {
				base.Reset();
			}
			dirty = false;
		}
	}

	protected internal abstract void ParseContent();

	/// <summary>
	/// Selects the path when it exists, so GetXText reads it. A missing optional path returns
	/// false, and a missing required one throws error 3007 with a message such as "Preamble header
	/// is missing the required field ...".
	/// </summary>
	internal bool ReadFieldIfPresent(String path, bool required) {
		bool result;
		lock (Context) {
			if (Exists(path)) {
				SelectXPath(path);
				result = true;
			} else {
				if (!required) {
					result = false;
				} else {
					String message = documentName +
					" header is missing the required field \"" +
					path + "\".";
					throw new EngineException(3007, message);
				}
			}
		}
		return result;
	}

	internal void ReadField(TextBuffer target, String path, bool required) {
		target.SetValue(ReadFieldIfPresent(path, required) ? GetXText() : "");
	}

	/// <summary>
	/// checkPath is always treated as required and is selected last, so it must exist or error 3007
	/// follows.
	/// </summary>
	internal void ReadFieldWithCheck(TextBuffer target, String path, String checkPath, bool required) {
		ReadField(target, path, required);
		ReadFieldIfPresent(checkPath, true);
	}

	internal void ReadFieldToList(Core.ObjectList target, String path, bool required) {
		target.Add(ReadFieldIfPresent(path, required) ? GetXText() : "");
	}

	internal void ReadCheckedFieldToList(Core.ObjectList target, String path, String checkPath, bool required) {
		ReadFieldToList(target, path, required);
		ReadFieldIfPresent(checkPath, true);
	}

	/// <summary>
	/// Indexes are 1-based, and a null slot reads as an empty string.
	/// </summary>
	internal String GetElement(Core.ObjectList list, int index) {
		Object item = list.Get(index - 1);
		if (item == null) {
			return "";
		}
		return (String) item;
	}

	internal String GetIndexedElement(Core.ObjectList list, int index) {
		if (index < 1 || index > list.Size()) {
			throw new EngineException(202, 
			"Array property index out of bounds.");
		}
		return GetElement(list, index);
	}

	internal void SetElement(Core.ObjectList list, int index, String value) {
		if (index < 1 || index > list.Size()) {
			throw new EngineException(202, 
			"Array property index out of bounds.");
		}
		list.SetAt(value, index - 1);
		dirty = true;
	}

	/// <summary>
	/// Truncates the list to size entries and marks the document for rebuild.
	/// </summary>
	internal void RemoveElement(Core.ObjectList list, int size) {
		list.SetSize(size);
		dirty = true;
	}

	/// <summary>
	/// Only text that EqualsText matches with "Yes" counts as true; empty or any other text is
	/// false, in line with SetBoolean's Yes/No output.
	/// </summary>
	internal bool ParseBoolean(TextBuffer value) {
		if (value.GetLength() == 0) {
			return false;
		}
		return value.EqualsText("Yes");
	}

	internal int ParseInt(TextBuffer value) {
		if (value.GetLength() == 0) {
			return 0;
		}
		return value.ToInt();
	}

	internal void SetText(TextBuffer target, String value) {
		target.SetValue(value);
		dirty = true;
	}

	internal void SetBoolean(TextBuffer target, bool value) {
		SetText(target, value ? "Yes" : "No");
	}

	internal void SetInteger(TextBuffer target, int value) {
		SetText(target, value + "");
	}

	internal void WriteStartTagInline(TextBuffer output, String name, int indent) {
		WriteStartTag(output, name, "", indent, false);
	}

	internal void WriteStartTagWithBreak(TextBuffer output, String name, int indent, bool lineBreak) {
		WriteStartTag(output, name, "", indent, lineBreak);
	}

	internal void WriteStartTag(TextBuffer output, String name, String attributes, int indent, bool lineBreak) {
		for (int i = 0; i < indent; i++) {
			output.Append("  ");
		}
		output.Append("<" + name);
		if (LengthOf(attributes) > 0) {
			output.Append(" " + attributes);
		}
		output.Append(">" + (lineBreak ? NewLine : ""));
	}

	/// <summary>
	/// A line break follows only indented tags, so a top-level end tag such as &lt;/Preamble&gt;
	/// ends the text without one.
	/// </summary>
	internal void WriteEndTag(TextBuffer output, String name, int indent) {
		WriteEndTagWithBreak(output, name, indent, indent > 0);
	}

	internal void WriteEndTagWithBreak(TextBuffer output, String name, int indent, bool lineBreak) {
		for (int i = 0; i < indent; i++) {
			output.Append("  ");
		}
		output.Append("</" + name + ">");
		if (lineBreak) {
			output.Append(NewLine);
		}
	}

	internal void WriteElement(TextBuffer output, String name, TextBuffer value, int indent) {
		WriteElementText(output, name, value.GetText(), indent);
	}

	internal void WriteElementText(TextBuffer output, String name, String value, int indent) {
		WriteElementWithAttribute(output, name, "", value, indent);
	}

	/// <summary>
	/// Writes the element on one line: WriteElementText(out, "A", "x", 1) gives two spaces,
	/// "&lt;A&gt;x&lt;/A&gt;" and NewLine, because the end tag uses indent 0.
	/// </summary>
	internal void WriteElementWithAttribute(TextBuffer output, String name, String attributes, String value, int indent) {
		WriteStartTag(output, name, attributes, indent, false);
		output.Append(value);
		WriteEndTagWithBreak(output, name, 0, true);
	}

	internal void WriteNestedElement(TextBuffer output, String outerName, String innerName, TextBuffer value, int indent) {
		WriteNestedElementWithAttribute(output, outerName, innerName, "", value, indent);
	}

	/// <summary>
	/// The outer tags sit on their own lines at indent, with the inner element one level deeper.
	/// </summary>
	internal void WriteNestedElementWithAttribute(TextBuffer output, String outerName, String innerName, String attributes, TextBuffer value, int indent) {
		WriteStartTagWithBreak(output, outerName, indent, true);
		WriteElementWithAttribute(output, innerName, attributes, value.GetText(), indent + 1);
		WriteEndTag(output, outerName, indent);
	}
}
}
