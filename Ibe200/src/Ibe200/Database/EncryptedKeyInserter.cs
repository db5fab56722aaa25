/*
 * Streams XML on to another transform and writes each encrypted key string once the node at its
 * XPath closes. Keys in encryptedKeys are matched to xpaths by position. Every written piece is
 * also kept for logging at log level 3.
 */
namespace Ibe200.Database
{
	internal class EncryptedKeyInserter : XmlNodeTransformBase
	{
		private TransformBase _output;
		private ColumnRow _encryptedKeys;
		private ColumnRow _xpaths;
		private TextBuffer _outputXml = new TextBuffer();
		public EncryptedKeyInserter() : base(null, new object())
		{
		}
		public void InsertEncryptedKeys(TransformBase output, ColumnRow encryptedKeys, ColumnRow xpaths)
		{
			_output = output;
			_encryptedKeys = encryptedKeys;
			_xpaths = xpaths;
			TextBuffer joined = new TextBuffer();
			for (int i = 0; i < _xpaths._qZ(); i++)
			{
				if (joined._MYd() > 0)
				{
					joined._ENd(",");
				}
				joined._ENd(_xpaths._lID(i));
			}
			_35b(joined._Aac());
			_MzE(2);
			_outputXml._nyB();
			_V5B(_X5("Starting to insert EncryptedKeys. XPaths: {0}.", joined._Aac()));
			_Psd(0, 0);
			_EvE();
			_Psd(100, 0);
			_V5B("EncryptedData generated.");
			LogOutputXml();
		}
		private void LogOutputXml()
		{
			_1FA("Encrypted XML with encrypted keys:");
			_1FA(_outputXml._Aac());
			_outputXml._nyB();
		}
		protected internal override void ProcessNode(int nodeType, string xml, string prefix, string localName, string namespaceUri)
		{
			_jqC(StringUtil._XFA(xml).Length, 0);
			base.ProcessNode(nodeType, xml, prefix, localName, namespaceUri);
			// When "/" is listed, only the root key is written and every other XPath is ignored.
			if (_xpaths._XMd("/") != -1)
			{
				if (nodeType == 2 && _95b() == 1)
				{
					string rootKey = _encryptedKeys._lID(_xpaths._XMd("/"));
					_V5B(_X5("Inserting EncryptedKey at XPath \"/\", content: {0}.", rootKey));
					// The key is written after base.ProcessNode, so its text follows the output
					// for the closing node.
					WriteText(0, rootKey);
					return;
				}
			}
			else if (nodeType == 2 && _1Kc()._PMc())
			{
				// The index of the current XPath in _xpaths picks the key at the same index. For
				// example, xpaths [/a, /b] with keys [k0, k1] writes k1 when /b closes.
				string encryptedKey = _encryptedKeys._lID(_xpaths._XMd(_CrC()));
				_V5B(_CMA("Inserting EncryptedKey at XPath \"{0}\", content: {1}.", _CrC(), encryptedKey));
				WriteText(0, encryptedKey);
			}
		}
		protected internal override void Flush()
		{
			base.Flush();
			_output.Flush();
		}
		protected internal override void WriteText(int kind, string text)
		{
			if (_ItA() != null && _ItA().GetLogLevel() == 3)
			{
				_outputXml._ENd(text);
			}
			_output.WriteText(kind, text);
		}
	}
}
