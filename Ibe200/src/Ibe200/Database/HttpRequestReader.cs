namespace Ibe200.Database {
	internal class HttpContextWrapper : RequestContextBase {
		/// <summary>
		/// The base constructor receives null for its first argument and the given context for its
		/// second.
		/// </summary>
		public HttpContextWrapper(object context) : base(null, context) {
		}

		protected internal override ContentTypeParser CreateContext()
		{
			return new MessageContent(false, this);
		}
	}
	internal class HttpRequestReader {
		System.Collections.Specialized.NameValueCollection _headers;
		private string _headerText = "";
		private byte[] _body = new byte[0];
		HttpWrappers.HttpEnvironment _environment = HttpWrappers.HttpEnvironment.Current;
		/// <summary>
		/// The constructor calls Load right away, so constructing a reader can throw
		/// EngineException 704 when the environment is null and 703 when reading the request fails.
		/// </summary>
		public HttpRequestReader(HttpWrappers.HttpEnvironment environment) {
			_environment = environment;
			Load();
		}
		public string GetHeaderText() {
			return _headerText;
		}
		public byte[] GetBody() {
			return _body;
		}
		void BuildHeaderText() {
			_headerText = "";
			System.String[] keys = _headers.AllKeys;
			foreach (System.String key in keys) {
				// Each header becomes "Name: value" followed by CRLF, so Host and Accept give two
				// such lines.
				_headerText = _headerText + key + ": " + _headers.Get(key) + "\r\n";
			}
		}
		public void Load() {
			HttpWrappers.HttpEnvironment hctx = _environment;
			if (hctx == null) {
				throw new EngineException(704, "There is not a current HTTP Context.");
			}

			try {
				HttpWrappers.HttpRequestData req = hctx.Request;
				_headers = req.Headers;
				System.IO.Stream stream = req.Body;
				ByteBuffer ms = new ByteBuffer();
				int nb;
				byte[] buf = new byte[4096];
				// The body is read in 4096-byte chunks until Read returns 0.
				while((nb = stream.Read(buf, 0, buf.Length)) > 0)
				{
					ms.Append(buf, 0, nb);
				}
				_body = ms.ToArray();
				BuildHeaderText();
			}
			catch(System.Exception e)
			{
				// EngineExceptions pass through unchanged, and any other exception is wrapped with
				// code 703.
				if (e is EngineException)
					throw (EngineException)e;
				else
					throw new EngineException(703, "System error: " + EngineException.GetMessage(e));
			}
			// Headers are dropped once the header text is built, so only that text and the body
			// remain.
			_headers = null;
		}
	}
	internal class HttpHeaderParser {
		public byte[] Body;
		bool IsWhitespace(byte value) {
			switch (value) {
			case 10:
			case 13:
			case 32:
				return true;
			}

			return false || (9 == value);
		}
		public string HeaderText = "";
		public HttpHeaderParser(byte[] data) {
			int start = 0;
			// Leading CR, LF, space and tab bytes are skipped.
			for (; start < data.Length && IsWhitespace(data[start]); start++) {
			}

			bool found = false;
			int end = start;
			while ((!found)) {
				if (end + 3 >= data.Length) {
					throw new EngineException(703, "System error: the message does not contain a complete header section.");
				}
				// This looks for the CR LF CR LF separator, and the loop throws if fewer than four
				// bytes remain at the scan position.
				if ((13 == data[end] && 13 == data[((end + 2))] && 10 == data[((end + 1))] && 10 == data[((end + 3))])) {
					found = true;
				}

				if ((!found)) {
					end++;
				}
			}

			HeaderText = StringUtil.GetStringRange(data, start, end);
			// The body is whatever follows the separator: for 10 bytes with the separator at index
			// 4, that is 10-4-4=2 bytes.
			Body = new byte[data.Length - end - 4];
			Core.ArrayCopyHelper.Copy(data, end + 4, Body, 0, Body.Length);
		}
	}
}
