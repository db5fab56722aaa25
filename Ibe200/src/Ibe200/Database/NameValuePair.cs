/*
 * Holds a mutable name and value, both starting as empty strings. Overloads read them when called
 * without an argument and set them when called with one.
 */
using System;

namespace Ibe200.Database {
internal class NameValuePair : CloneableBase {
	private String name = "";
	private String value = "";

	public NameValuePair() {}

	public NameValuePair(String name, String value) {
		this.name = name;
		this.value = value;
	}

	public String Name() {
		return name;
	}

	public String Value() {
		return value;
	}

	public void Name(String name) {
		this.name = name;
	}

	public void Value(String value) {
		this.value = value;
	}
}
}
