/*
 * Loads schema documents from files or streams and finds the one that fits a record. Three lists
 * run side by side: documents, an upper-cased version key per document, and file-name aliases.
 * Each loader appends one version key per document it adds, and LoadFile pads the alias list to
 * match. FindMatchingItem tries version keys first, then a CONTRL fallback, then aliases.
 */
using System;
using System.IO;
using System.Globalization;
using Core;
namespace Ibe200.Database
{
	internal class SchemaLoader : CloneableBase
	{
		private ObjectList versionKeys = new ObjectList();
		/// <summary>
		/// Upper-cased file-name aliases. Only LoadFile adds to this list, and it pads entries for
		/// documents from other loads so that it stays index-aligned with documents.
		/// </summary>
		private ObjectList fileKeys = new ObjectList();
		private ObjectList documents = new ObjectList();
		private string rootTag = "";
		private string segmentTag = "";
		private string prefix = "";
		private string suffix = "";
		private string defaultName = "";
		public SchemaLoader()
		{
			rootTag = "Loop";
		}
		/// <summary>
		/// Clears the lists and restores the tag defaults, but leaves prefix, suffix and default
		/// name as they were.
		/// </summary>
		public void Reset()
		{
			versionKeys.Clear();
			fileKeys.Clear();
			documents.Clear();
			segmentTag = "";
			rootTag = "Loop";
		}
		public string GetRootTag()
		{
			return rootTag;
		}
		public void SetRootTag(string value)
		{
			rootTag = value;
		}
		public void SetSegmentTag(string value)
		{
			segmentTag = value;
		}
		public void SetPrefix(string value)
		{
			prefix = value;
		}
		public void SetSuffix(string value)
		{
			suffix = value;
		}
		public void SetDefaultName(string value)
		{
			defaultName = value;
		}
		public ObjectList GetLoadedItems()
		{
			return documents;
		}
		/// <summary>
		/// Format 0 picks a loader: first by the file's two-byte header, then by extension in this
		/// order, with LoadAllFormats as the fallback. Formats 1 to 6 choose a loader directly, and
		/// any other value throws EngineException 1044. IOException is wrapped in EngineException.
		/// </summary>
		public void LoadFile(string path, int format)
		{
			int start = documents.Size();
			try
			{
				if (format == 0)
				{
					if (IsBinarySchema(path))
					{
						LoadFormat1(path);
					}
					else if (IsXsdFile(path))
					{
						LoadFormat2(path);
					}
					else if (IsPythonFile(path))
					{
						LoadFormat4(path);
					}
					else if (IsConfigFile(path))
					{
						LoadFormat5(path);
					}
					else if (IsJsonFile(path))
					{
						LoadWithDefaultName(path, null, defaultName);
					}
					else
					{
						LoadAllFormats(path);
					}
				}
				else if (format == 1)
				{
					LoadFormat1(path);
				}
				else if (format == 2)
				{
					LoadFormat2(path);
				}
				else if (format == 3)
				{
					LoadAllFormats(path);
				}
				else if (format == 4)
				{
					LoadFormat4(path);
				}
				else if (format == 5)
				{
					LoadFormat5(path);
				}
				else if (format == 6)
				{
					LoadWithDefaultName(path, null, defaultName);
				}
				else
				{
					throw new EngineException(1044, "Invalid schema format.");
				}
				// Aligns aliases with documents. With 2 documents and no aliases, a load adding 3
				// documents pads two "" entries, adds the alias, then repeats it twice so both
				// lists hold 5.
				while (fileKeys.Size() < start)
				{
					fileKeys.Add("");
				}
				RegisterAlias(path);
				while (fileKeys.Size() < documents.Size())
				{
					fileKeys.Add(fileKeys.Get(fileKeys.Size() - 1));
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex);
			}
		}
		/// <summary>
		/// Record text longer than 5 characters produces two keys. Text "ABCDEFG" with type "x"
		/// gives full key "ABCDEFG-X" and short key "ABCDE-X". A version key equal to either
		/// matches.
		/// </summary>
		public DocumentNode FindMatchingItem(RecordCodecBase record, string messageType)
		{
			string key = record.GetText();
			string fullKey = null;
			if (key.Length > 5)
			{
				fullKey = (key + "-" + messageType).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				key = StringUtil.Substring(key, 0, 5);
			}
			key = key + "-" + messageType;
			key = key.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			int count = versionKeys.Size();
			int depth;
			RecordCodecBase child;
			for (int i = 0; i < count; i++)
			{
				if (fullKey != null && fullKey.Equals(versionKeys.Get(i)) || key.Equals(versionKeys.Get(i)))
				{
					return (DocumentNode)documents.Get(i);
				}
			}
			// A child record's depth, when CreateChild returns one, replaces the record's own
			// depth.
			depth = record.GetDepth();
			child = record.CreateChild();
			if (child != null)
			{
				depth = child.GetDepth();
			}
			// At depth 1 a CONTRL message takes the first document whose version key ends in
			// CONTRL.
			if ((depth == 1) && (Hl7Utilities.EqualsNullSafe(messageType, "CONTRL")))
			{
				count = versionKeys.Size();
				for (int j = 0; j < count; j++)
				{
					key = (string)versionKeys.Get(j);
					if (key.EndsWith("CONTRL", StringComparison.Ordinal))
					{
						return (DocumentNode)documents.Get(j);
					}
				}
			}
			// At depth 4 the short key is searched as a substring of each file alias. The result
			// relies on aliases being index-aligned with documents.
			if (depth == 4)
			{
				count = fileKeys.Size();
				for (int i = 0; i < count; i++)
				{
					if (((string)fileKeys.Get(i)).IndexOf(key, StringComparison.Ordinal) >= 0)
					{
						return (DocumentNode)documents.Get(i);
					}
				}
			}
			return null;
		}
		public void LoadFormat1(string path)
		{
			ModelReader reader = new ModelReader();
			DocumentNode document = reader.ReadFromString(path);
			documents.Add(document);
			RegisterVersionKey(document);
		}
		public void LoadFormat2(string path)
		{
			XsdSchemaReader reader = new XsdSchemaReader();
			reader.SetLoopTag(rootTag);
			reader.SetRootElementName(segmentTag);
			DocumentNode document = reader.ReadFromString(path);
			documents.Add(document);
			RegisterVersionKey(document);
		}
		public void LoadFormat4(string path)
		{
			InterchangeConverter converter = new InterchangeConverter();
			DocumentNode document = converter.ConvertInterchange(path);
			documents.Add(document);
			RegisterVersionKey(document);
		}
		public void LoadFormat5(string path)
		{
			EdiSchemaBuilder builder = new EdiSchemaBuilder();
			DocumentNode document = builder.Build(path);
			documents.Add(document);
			RegisterVersionKey(document);
		}
		public void LoadAllFormats(string path)
		{
			SchemaReader reader = new SchemaReader();
			DocumentNode[] loaded = reader.LoadFromFile(path);
			for (int i = 0; i < loaded.Length; i++)
			{
				documents.Add(loaded[i]);
				RegisterVersionKey(loaded[i]);
			}
		}
		/// <summary>
		/// Path or stream may be null; LoadFile passes no stream and LoadFromStream passes no path.
		/// </summary>
		public void LoadWithDefaultName(string path, StreamHelper stream, string name)
		{
			DefaultParser parser = new DefaultParser();
			DocumentNode document = parser.Parse(path, stream, name);
			documents.Add(document);
			RegisterVersionKey(document);
		}
		/// <summary>
		/// Formats 0, 4 and 5 need a file path and are rejected here, as is any unknown format.
		/// </summary>
		public void LoadFromStream(StreamHelper stream, int format)
		{
			if (format == 0)
			{
				throw new EngineException(1044, "Schema format (automatic) cannot be used with input stream.");
			}
			else if (format == 1)
			{
				LoadStreamFormat1(stream);
			}
			else if (format == 2)
			{
				LoadStreamFormat2(stream);
			}
			else if (format == 3)
			{
				LoadStreamAll(stream);
			}
			else if (format == 4)
			{
				throw new EngineException(1044, "Schema format (BOTS) cannot be used with input stream.");
			}
			else if (format == 6)
			{
				LoadWithDefaultName(null, stream, defaultName);
			}
			else if (format == 5)
			{
				throw new EngineException(1044, "Schema format (Altova) cannot be used with input stream.");
			}
			else
			{
				throw new EngineException(1044, "Invalid schema format.");
			}
		}
		public void LoadStreamFormat1(StreamHelper stream)
		{
			ModelReader reader = new ModelReader();
			DocumentNode document = reader.ReadFromStream(stream);
			RegisterVersionKey(document);
			documents.Add(document);
		}
		public void LoadStreamFormat2(StreamHelper stream)
		{
			XsdSchemaReader reader = new XsdSchemaReader();
			reader.SetLoopTag(rootTag);
			reader.SetRootElementName(segmentTag);
			DocumentNode document = reader.ReadFromStream(stream);
			RegisterVersionKey(document);
			documents.Add(document);
		}
		public void LoadStreamAll(StreamHelper stream)
		{
			SchemaReader reader = new SchemaReader();
			DocumentNode[] loaded = reader.LoadFromSource(stream);
			for (int i = 0; i < loaded.Length; i++)
			{
				RegisterVersionKey(loaded[i]);
				documents.Add(loaded[i]);
			}
		}
		/// <summary>
		/// Keeps only the file name, with underscores as dashes and in upper case:
		/// "dir\\my_file.xsd" becomes "MY-FILE.XSD". A path with no slash is used whole.
		/// </summary>
		public void RegisterAlias(string path)
		{
			string alias = path.Replace("\\", "/");
			alias = (StringUtil.Substring(alias, alias.LastIndexOf('/') + 1)).Replace("_", "-").ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			fileKeys.Add(alias);
		}
		/// <summary>
		/// Copies settings, version keys and documents. The alias list is left as it was.
		/// </summary>
		public virtual void CopyFrom(SchemaLoader source)
		{
			base.AssignFrom(source);
			rootTag = source.rootTag;
			segmentTag = source.segmentTag;
			prefix = source.prefix;
			suffix = source.suffix;
			defaultName = source.defaultName;
			versionKeys.Clear();
			int count = source.versionKeys.Size();
			for (int i = 0; i < count; i++)
			{
				versionKeys.Add(source.versionKeys.Get(i));
			}
			documents.Clear();
			for (int j = 0; j < source.documents.Size(); j++)
			{
				documents.Add(source.documents.Get(j));
			}
		}
		/// <summary>
		/// A blank or "-" key is replaced only when both prefix and suffix are set. Prefix
		/// "abcdefg" with suffix "x" gives "ABCDE-X"; otherwise the blank key is stored as is.
		/// </summary>
		private void RegisterVersionKey(DocumentNode document)
		{
			string key = document.GetVersionKey();
			if (key.Length <= 0 || key.Equals("-"))
			{
				if (prefix.Length > 0 && suffix.Length > 0)
				{
					key = prefix;
					if (key.Length > 5)
					{
						key = StringUtil.Substring(key, 0, 5);
					}
					key = key + "-" + suffix;
				}
			}
			key = key.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			versionKeys.Add(key);
		}
		private bool IsXsdFile(string path)
		{
			return Hl7Utilities.ToLowerInvariant(path).EndsWith(".xsd", StringComparison.Ordinal);
		}
		private bool IsPythonFile(string path)
		{
			return Hl7Utilities.ToLowerInvariant(path).EndsWith(".py", StringComparison.Ordinal);
		}
		private bool IsConfigFile(string path)
		{
			return Hl7Utilities.ToLowerInvariant(path).EndsWith(".config", StringComparison.Ordinal);
		}
		private bool IsJsonFile(string path)
		{
			return Hl7Utilities.ToLowerInvariant(path).EndsWith(".json", StringComparison.Ordinal);
		}
		/// <summary>
		/// Throws for the one other recognized header. A file shorter than two bytes leaves zeros
		/// in the buffer and yields false. The stream is closed on every path.
		/// </summary>
		private bool IsBinarySchema(string path)
		{
			StreamHelper stream = null;
			try
			{
				stream = new FileInputStream(path);
				byte[] header = new byte[2];
				stream.Read(header, 0, header.Length);
				if (header[0] == 0x07 && header[1] == 0x02)
				{
					return true;
				}
				if (header[0] == 0x07 && header[1] == 0x01)
				{
					throw new EngineException(1044, "Invalid binary schema format. This binary schema is not compatible with this edition. Please recompile the schema.");
				}
				return false;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}
	}
}
