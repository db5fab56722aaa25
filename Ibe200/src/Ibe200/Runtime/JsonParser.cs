using System.IO;
using Newtonsoft.Json;

namespace Ibe200.Database
{
	/// <summary>
	/// Writes JSON piece by piece (Newtonsoft.Json underneath); Flush hands back the text written
	/// since the previous Flush, so output can be passed on while a document is still open.
	/// EndObject and EndArray close the innermost container only when it is of their kind, and
	/// do nothing otherwise, so a caller may end a container that a trailer already ended.
	/// </summary>
	internal class JsonParser
	{
		/// <summary>Value kinds for WriteProperty.</summary>
		public const int KindNumber = 1;
		public const int KindString = 2;
		public const int KindBoolean = 3;
		public const int KindNull = 5;

		private readonly object owner;
		private object syncRoot;
		private StringWriter text;
		private JsonTextWriter writer;
		// Open containers, innermost last: true for an object, false for an array.
		private readonly System.Collections.Generic.Stack<bool> open = new System.Collections.Generic.Stack<bool>();

		public JsonParser(object owner, object syncRoot)
		{
			this.owner = owner;
			this.syncRoot = syncRoot;
			Begin();
		}

		/// <summary>Starts a new document; anything not flushed is dropped.</summary>
		public void Begin()
		{
			text = new StringWriter();
			writer = new JsonTextWriter(text);
			writer.Formatting = Formatting.None;
			open.Clear();
		}

		public void StartObject()
		{
			writer.WriteStartObject();
			open.Push(true);
		}

		public void EndObject()
		{
			if (open.Count > 0 && open.Peek())
			{
				open.Pop();
				writer.WriteEndObject();
			}
		}

		public void StartArray()
		{
			writer.WriteStartArray();
			open.Push(false);
		}

		public void EndArray()
		{
			if (open.Count > 0 && !open.Peek())
			{
				open.Pop();
				writer.WriteEndArray();
			}
		}

		public void WriteName(string name)
		{
			writer.WritePropertyName(name);
		}

		/// <summary>
		/// Writes "name": value. Numbers and booleans are written as given, a null value or
		/// KindNull as null, anything else as a string.
		/// </summary>
		public void WriteProperty(string name, string value, int kind)
		{
			writer.WritePropertyName(name);
			if (value == null || kind == KindNull)
			{
				writer.WriteNull();
			}
			else if (kind == KindNumber || kind == KindBoolean)
			{
				writer.WriteRawValue(value);
			}
			else
			{
				writer.WriteValue(value);
			}
		}

		/// <summary>
		/// The text written since the last call. With clear set the text is taken out of the
		/// writer; otherwise it stays and is returned again next time.
		/// </summary>
		public string Flush(bool clear)
		{
			writer.Flush();
			string written = text.ToString();
			if (clear)
			{
				text.GetStringBuilder().Clear();
			}
			return written;
		}
	}
}
