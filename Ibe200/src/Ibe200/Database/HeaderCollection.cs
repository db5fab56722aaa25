/*
 * Stores header values under names lowercased with the invariant culture, so lookups ignore case.
 * Every value added for a name is kept, and the order in which names first appear is recorded.
 */
using System;
using System.Globalization;
using System.Collections;
namespace Ibe200.Database {
internal class HeaderCollection {
	private Core.ObjectList keyOrder = new Core.ObjectList();
	private Hashtable headers = new Hashtable();

	public void Clear() {
		headers.Clear();
		keyOrder.SetSize(0);
	}

	/// <summary>
	/// A repeated name appends to its existing list, so Add("A", "1") then Add("a", "2") yields one
	/// key "a" with values 1 and 2.
	/// </summary>
	public void Add(String name, String value) {
		name = name.ToLower(CultureInfo.InvariantCulture);
		Core.ObjectList values = GetValues(name);
		if (values == null) {
			values = new Core.ObjectList();
			headers[name] = values;
			keyOrder.Add(name);
		}
		values.Add(value);
	}

	public Core.ObjectList GetKeyOrder() {
		return keyOrder;
	}

	public Core.ObjectList GetValues(String name) {
		name = name.ToLower(CultureInfo.InvariantCulture);
		return (Core.ObjectList) headers[name];
	}

	public String GetFirstValue(String name) {
		Core.ObjectList values = GetValues(name);
		if (values == null || values.Size() == 0) {
			return null;
		} else {
			return (String) values.Get(0);
		}
	}

	public override String ToString() {
		Core.TextBuilder output = new Core.TextBuilder();
		// Walks the hashtable keys, not keyOrder, and writes one "name: value" line ending in CR
		// LF for each stored value.
		IEnumerator keys = HashtableHelper.Keys(headers);
		while (keys.MoveNext()) {
			String name = (String) keys.Current;
			Core.ObjectList values = GetValues(name);
			for (int i = 0; i < values.Size(); i++) {
				output.Append(name + ": " + 
				(String) values.Get(i) + "\r\n");
			}
		}
		return output.GetText();
	}
}
}
