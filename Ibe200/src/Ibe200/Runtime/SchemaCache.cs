using System.Collections.Generic;

namespace Ibe200.Database
{
	/// <summary>
	/// Schemas read from JSON files, kept by path while caching is on (Config
	/// "CacheJSONSchemas"), so that each file is read once.
	/// </summary>
	static class SchemaCache
	{
		public static bool Enabled = true;
		private static readonly Dictionary<string, DocumentNode> documents = new Dictionary<string, DocumentNode>();

		public static DocumentNode Find(string path)
		{
			lock (documents)
			{
				DocumentNode document;
				return (Enabled && path != null && documents.TryGetValue(path, out document)) ? document : null;
			}
		}

		public static void Add(string path, DocumentNode document)
		{
			lock (documents)
			{
				if (Enabled && path != null)
				{
					documents[path] = document;
				}
			}
		}

		public static void Clear()
		{
			lock (documents)
			{
				documents.Clear();
			}
		}
	}
}
