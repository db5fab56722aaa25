using System.Collections;
using System.IO;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// Small helpers the engine uses for its keyed tables, and for opening text files.
	/// </summary>
	static partial class HashtableHelper
	{
		/// <summary>Adds or replaces the value under the key; a null key or value is ignored.</summary>
		public static void Put(Hashtable table, object key, object value)
		{
			if (key == null || value == null)
			{
				return;
			}
			table[key] = value;
		}

		/// <summary>The value under the key, or null.</summary>
		public static object Get(Hashtable table, object key)
		{
			if (key == null)
			{
				return null;
			}
			return table[key];
		}

		public static int Count(Hashtable table)
		{
			return table.Count;
		}

		public static IEnumerator GetKeys(Hashtable table)
		{
			return new ArrayList(table.Keys).GetEnumerator();
		}

		/// <summary>
		/// A reader for the stream's text in the named encoding (UTF-8 when the name is unknown).
		/// </summary>
		public static TextReader CreateReader(Core.StreamHelper stream, string encoding)
		{
			return new StreamReader(Core.StreamHelper.ToStream(stream), Core.TextConverter.GetEncoding(encoding));
		}
	}
}
