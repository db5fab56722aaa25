using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Ibe200.Database
{
	/// <summary>
	/// Reads a schema kept as JSON: the compiled schema's XML (the "ts" tree of loops, segments and
	/// elements) in Json.NET's JSON form of XML, attributes written as "@name". The JSON is turned
	/// back into that XML and read as a compiled schema. Documents read from files are cached by
	/// SchemaCache.
	/// </summary>
	internal class DefaultParser
	{
		/// <summary>
		/// Reads the schema from the stream, or from the file at path when there is no stream.
		/// dictionaryName names a shared element dictionary; this reader keeps every definition
		/// in the schema itself and does not use one.
		/// </summary>
		public DocumentNode Parse(string path, Core.StreamHelper stream, string dictionaryName)
		{
			DocumentNode document = stream == null ? SchemaCache.Find(path) : null;
			if (document != null)
			{
				return document;
			}
			string json;
			if (stream != null)
			{
				json = new StreamReader(Core.StreamHelper.ToStream(stream), Encoding.UTF8).ReadToEnd();
			}
			else
			{
				json = File.ReadAllText(path, Encoding.UTF8);
			}
			System.Xml.XmlDocument xml;
			try
			{
				xml = JsonConvert.DeserializeXmlNode(json);
			}
			catch (JsonException ex)
			{
				throw new EngineException(ex, 1044, "Invalid JSON schema: " + ex.Message);
			}
			document = new ModelReader().ReadFromStream(new Core.MemoryReadStream(Encoding.UTF8.GetBytes(xml.OuterXml)));
			if (stream == null)
			{
				SchemaCache.Add(path, document);
			}
			return document;
		}
	}
}
