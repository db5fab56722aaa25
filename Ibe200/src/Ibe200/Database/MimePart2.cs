/*
 * Holds one MIME body part: either a byte array or a stream source, plus a content type, a content
 * ID, a file name and a description. Setting the content type parses its parameters and remembers
 * the charset, which the GetDescription override returns. The defaults are empty data,
 * "application/edi-x12" and the file name "rfc1767.edi". The path constructors store the path as
 * the content ID and derive the file name from the path's last component.
 */
using System;


namespace Ibe200.Database
{
	class MimePart2 : CloneableBase
	{
		/// <summary>
		/// Null until a content type carrying a charset parameter is set, or until SetCharset is
		/// called.
		/// </summary>
		private string _charset = null;
		
		private Core.StreamHelper _dataSource = null;
		private Core.StreamHelper _contentSink = null;
		
		private byte[] _data = ReferenceBase.EmptyBytes;
		private string _contentType = "application/edi-x12";
		
		private string _contentId = "";
		private string _fileName = "rfc1767.edi";
		private string _description = "";

		public MimePart2() { }

		public MimePart2(byte[] data, string contentType)
		{
			SetData(data);
			SetContentType(contentType);
		}

		public MimePart2(Core.StreamHelper source, string contentType)
		{
			SetDataSource(source);
			SetContentType(contentType);
		}

		public MimePart2(byte[] data, string contentType, string fileName) : this(data, contentType)
		{
			SetFileName(fileName);
		}

		public MimePart2(Core.StreamHelper source, string contentType, string fileName) : this(source, contentType)
		{
			SetFileName(fileName);
		}

		/// <summary>
		/// The path becomes the content ID, and the file name is taken from FilePath.GetName of
		/// that path.
		/// </summary>
		public MimePart2(string path, string contentType)
		{
			SetContentIdFromText(path);
			SetContentType(contentType);
		}

		public MimePart2(string path, string contentType, string fileName) : this(path, contentType)
		{
			SetFileName(fileName);
		}

		public byte[] GetData()
		{
			return _data;
		}

		public void SetData(byte[] data)
		{
			// Null is replaced by the shared empty array, so callers of GetData after
			// SetData(null) get an empty array.
			_data = (data == null ? ReferenceBase.EmptyBytes : data);
		}

		public void SetDataRange(byte[] data, int offset, int count)
		{
			_data = StringUtil.CopyBytes(data, offset, count);
		}

		public string GetContentType()
		{
			return _contentType;
		}

		/// <summary>
		/// The charset changes only when a charset parameter is present, so otherwise the previous
		/// value stays; when several are present, the last one wins.
		/// </summary>
		public void SetContentType(string contentType)
		{
			_contentType = contentType;
			Core.ObjectList facts = Fact.ParseFacts(contentType);
			for(int i = 0; i < facts.Size(); i++)
			{
				Fact fact = (Fact) facts.Get(i);
				if (fact.KeyMatches("charset"))
				{
					_charset = fact.GetValue();
				}
			}
		}

		public string GetContentId()
		{
			return _contentId;
		}

		public void SetContentIdFromText(string path)
		{
			_contentId = path;
			SetFileName(new Core.FilePath(path).GetName());
		}

		public void SetContentIdValue(string contentId)
		{
			_contentId = contentId;
		}

		public string GetDescription8()
		{
			return _description;
		}

		public void SetDescription(string description)
		{
			_description = description;
		}

		public Core.StreamHelper GetDataSource()
		{
			return _dataSource;
		}

		public void SetDataSource(Core.StreamHelper source)
		{
			_dataSource = source;
		}

		public Core.StreamHelper GetContentSink()
		{
			return _contentSink;
		}

		public void SetContentSink(Core.StreamHelper sink)
		{
			_contentSink = sink;
		}

		public string GetFileName()
		{
			return _fileName;
		}

		/// <summary>
		/// Null or empty input is ignored and the previous name is kept. Leading and trailing
		/// double quotes are stripped, so "\"a.edi\"" becomes a.edi. A string made only of quotes
		/// yields an empty name, because end stops at start.
		/// </summary>
		public void SetFileName(string fileName)
		{
			if (fileName != null && !fileName.Equals(""))
			{
				int start = 0;
				int end = fileName.Length;
				while (start < fileName.Length && fileName[start] == '"')
				{
					start++;
				}
				while (end > start && fileName[end - 1] == '"')
				{
					end--;
				}
				_fileName = StringUtil.Substring(fileName, start, end);
			}
		}

		public void SetCharset(string charset)
		{
			_charset = charset;
		}

		public override string GetDescription() => _charset;
	}
}
