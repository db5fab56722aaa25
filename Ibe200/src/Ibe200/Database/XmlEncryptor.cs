/*
 * Rewrites streamed XML so that elements matched by the configured XPaths are encrypted into
 * EncryptedData. Their text goes through a CipherEncryptor that writes Base64 back into this
 * transform. Generate stores the inputs, empties the output lists, zeroes one found flag per XPath
 * entry and runs the parse. ProcessNode then opens EncryptedData on the first matching start tag,
 * encrypts nodes while inside, and closes it once every path of the entry has closed. Each opening
 * picks the symmetric key and, with a recipient certificate, RSA-encrypts it into an EncryptedKey
 * that is embedded or collected with its label. Flush fails if any entry was never fully
 * encrypted.
 */
using Core;
namespace Ibe200.Database
{
	internal class XmlEncryptor : TransformBase
	{
		private TransformBase _output;
		private ObjectList _xpathList;
		private ByteBuffer2 _symmetricKey;
		private CertificateHandle _recipientCert;
		private ColumnRow _encryptedKeys;
		private ColumnRow _keyLabels;
		/// <summary>
		/// Index of the XPath entry being encrypted; it is -1 when the match is not one of the
		/// entries.
		/// </summary>
		private int _currentIndex;
		private bool _inElement;
		/// <summary>
		/// Depth 0 encrypts the whole element including its tags; depth 1 keeps the element's own
		/// tags and encrypts only what lies between them.
		/// </summary>
		private int _currentDepth;
		/// <summary>
		/// One flag per XPath entry, set to 1 when its element is fully encrypted; Flush checks
		/// them.
		/// </summary>
		private ColumnRow _foundFlags = new ColumnRow();
		/// <summary>
		/// Comma-joined paths of matched end tags seen since the current EncryptedData opened.
		/// </summary>
		private TextBuffer _closedPaths = new TextBuffer();
		private CipherEncryptor _encryptor = new CipherEncryptor();
		private EncryptedType _encryptedData = new EncryptedType();
		private TextBuffer _generatedXml = new TextBuffer();
		private TextBuffer _digestAlgorithm = new TextBuffer();
		private TextBuffer _keyDigestAlgorithm = new TextBuffer();
		private TextBuffer _oaepParameters = new TextBuffer();
		public XmlEncryptor() : base(null, new object())
		{
		}
		public void Generate(TransformBase output, ObjectList xpathList, ByteBuffer2 symmetricKey, CertificateHandle recipientCert, ColumnRow encryptedKeys, ColumnRow keyLabels)
		{
			_V5B("Starting to generate EncryptedData content.");
			_V5B(_X5("Output file path: {0}.", _ceB()));
			_output = output;
			_xpathList = xpathList;
			_symmetricKey = symmetricKey;
			_recipientCert = recipientCert;
			_keyLabels = keyLabels;
			_encryptedKeys = encryptedKeys;
			_currentIndex = -1;
			_inElement = false;
			_currentDepth = -1;
			int count = _xpathList._zNE();
			_foundFlags._t8A();
			// encryptedKeys and keyLabels are caller-owned outputs. They are emptied here and
			// filled in parallel, one entry per labeled key.
			keyLabels._t8A();
			encryptedKeys._t8A();
			_foundFlags._RUB(count);
			_closedPaths._nyB();
			_generatedXml._nyB();
			for (int i = 0; i < _foundFlags._qZ(); i++)
			{
				_foundFlags._o7C(i, 0);
			}
			TextBuffer xpaths = new TextBuffer();
			for (int i = 0; i < _xpathList._zNE(); i++)
			{
				XPathEntry entry = (XPathEntry)_xpathList._ikd(i);
				if (xpaths._MYd() > 0)
				{
					xpaths._ENd(",");
				}
				xpaths._ENd(entry.GetElementPath());
			}
			// With no entries "/" is used, so the whole document is the match.
			if (_xpathList._zNE() == 0)
			{
				xpaths._ENd("/");
			}
			_35b(xpaths._Aac());
			_MzE(2);
			_Psd(0, 0);
			_EvE();
			_Psd(100, 0);
			_V5B("EncryptedData content generated.");
			LogGeneratedXml();
		}
		private void LogGeneratedXml()
		{
			_1FA("EncryptedData XML:");
			_1FA(_generatedXml._Aac());
			_generatedXml._nyB();
		}
		private int FindXPathIndex(string path)
		{
			for (int i = 0; i < _xpathList._zNE(); i++)
			{
				XPathEntry entry = (XPathEntry)_xpathList._ikd(i);
				ColumnRow parts = new ColumnRow();
				// An entry's element path may list several comma-separated paths, and a match on
				// any of them returns the entry's index.
				_CRE(entry.GetElementPath(), ",", parts);
				for (int j = 0; j < parts._qZ(); j++)
				{
					if (_NaA(parts._lID(j), path) == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}
		protected internal override void ProcessNode(int nodeType, string xml, string prefix, string localName, string namespaceUri)
		{
			_jqC(StringUtil._XFA(xml).Length, 0);
			NamespaceCollector match = _1Kc();
			int index = -1;
			int depth = 0;
			string path = null;
			bool matches = match != null && match._PMc();
			if (matches)
			{
				path = _CrC();
				index = FindXPathIndex(path);
			}
			if (index != -1)
			{
				depth = ((XPathEntry)_xpathList._ikd(index)).GetDepth();
			}
			bool handled = false;
			if (nodeType == 1)
			{
				if (matches)
				{
					if (!_inElement)
					{
						_inElement = true;
						_currentIndex = index;
						_currentDepth = depth;
						if (_currentDepth == 1)
						{
							// At depth 1 the matched start tag is passed through before the
							// EncryptedData start tag, so EncryptedData ends up inside the
							// element.
							base.ProcessNode(nodeType, xml, prefix, localName, namespaceUri);
							handled = true;
						}
						_V5B(_X5("Current XML element matches encrypted data, XML element: {0}.", path));
						BeginEncryptedData();
					}
					else if (_currentIndex != index)
					{
						// A match for a different entry while one is still open is rejected, so
						// encrypted regions never nest or overlap.
						throw new EngineException(_FrB, "Invalid encrypted data.");
					}
				}
			}
			bool encrypt = false;
			if (_inElement)
			{
				if (_currentDepth == 0)
				{
					encrypt = true;
				}
				else if (_currentDepth == 1)
				{
					// At depth 1, matched start and end tags stay as plain XML and all other nodes
					// are encrypted.
					encrypt = (!matches) || (nodeType != 1 && !(nodeType == 2));
				}
				if (encrypt)
				{
					EncryptContent(xml);
				}
			}
			if (nodeType == 2)
			{
				if (matches)
				{
					if (_closedPaths._MYd() > 0)
					{
						_closedPaths._ENd(",");
					}
					_closedPaths._ENd(path);
					if (IsElementComplete())
					{
						_closedPaths._nyB();
						if (_currentIndex != -1)
						{
							_foundFlags._o7C(_currentIndex, 1);
						}
						// At depth 0 the end tag was already encrypted above. At depth 1,
						// EncryptedData closes here and the element's own end tag is passed to
						// base after it.
						EndEncryptedData();
						_V5B(_X5("XML element \"{0}\" encrypted data generated.", path));
						_currentIndex = -1;
						_inElement = false;
					}
				}
			}
			if (!encrypt && !handled)
			{
				base.ProcessNode(nodeType, xml, prefix, localName, namespaceUri);
			}
		}
		private void GenerateSymmetricKey(string algorithm, ByteBuffer2 key)
		{
			int size = 0;
			// Bit sizes become bytes below: 128 gives 16, 64 gives 8, 192 gives 24, and any
			// unlisted algorithm gets 256, which is 32 random bytes.
			if (SignatureAlgorithmBase._hmE(algorithm, _4Ad) || SignatureAlgorithmBase._hmE(algorithm, _gfe))
			{
				size = 128;
			}
			else if (SignatureAlgorithmBase._hmE(algorithm, _tu))
			{
				size = 64;
			}
			else if (SignatureAlgorithmBase._hmE(algorithm, _n9e))
			{
				size = 192;
			}
			else
			{
				size = 256;
			}
			size /= 8;
			TextBuffer randomBytes = new TextBuffer();
			key._YsA();
			Base64Encoder._1eD(randomBytes, size);
			key._B3d(randomBytes._J3E(), randomBytes._MYd());
		}
		private void BeginEncryptedData()
		{
			XPathEntry entry = null;
			if (_currentIndex != -1)
			{
				entry = (XPathEntry)_xpathList._ikd(_currentIndex);
			}
			string algorithm = _output.GetAlgorithmName();
			TextBuffer encryptedKeyXml = new TextBuffer();
			_encryptedData.Reset();
			if (_currentIndex == -1)
			{
				_encryptedData.Id._ogD("");
			}
			else
			{
				_encryptedData.Id._ogD(entry.GetElementName());
				_encryptedData.MimeType._ogD(entry.GetElementSuffix());
			}
			ByteBuffer2 key = null;
			ByteBuffer2 generatedKey = new ByteBuffer2();
			// A caller-supplied symmetric key wins. A random one is generated only when it is
			// empty and a recipient certificate is set.
			if (_symmetricKey._Xwd() > 0)
			{
				key = _symmetricKey;
			}
			else if (_recipientCert != null)
			{
				_V5B("SymmetricKey is empty, generating SymmetricKey using random bytes.");
				GenerateSymmetricKey(algorithm, generatedKey);
				key = generatedKey;
			}
			TextBuffer startTag;
			if (_recipientCert != null)
			{
				_V5B("Starting to encrypt SymmetricKey using RecipientCert.");
				_V5B(_X5("Algorithm: RSA. Using OAEP: {0}", _output.IsLegacyMode() ? "True" : "False"));
				TextBuffer cipherValue = new TextBuffer();
				AsymmetricSignatureFormatter rsa = new AsymmetricSignatureFormatter(null, new object());
				rsa._CcB(_recipientCert);
				// The flag comes from IsLegacyMode, which the log line above reports as the OAEP
				// setting. The same value also picks the EncryptionAlgorithm URI below.
				rsa._n2d(_output.IsLegacyMode());
				rsa._8DB(key._itc());
				// Empty key digest and digest settings both fall back to SHA1.
				if (_keyDigestAlgorithm._MYd() > 0)
				{
					rsa._e1E(_keyDigestAlgorithm._Aac());
				}
				else
				{
					rsa._e1E("SHA1");
				}
				if (_digestAlgorithm._MYd() > 0)
				{
					rsa._i1b(_oGB(_digestAlgorithm._Aac()));
				}
				else
				{
					rsa._i1b(_oGB("SHA1"));
				}
				if (_oaepParameters._MYd() > 0)
				{
					rsa._sNc(_oaepParameters._Aac());
				}
				rsa._7sC();
				ByteBuffer2 encryptedKeyBytes = new ByteBuffer2();
				encryptedKeyBytes._cqe(rsa._Pff());
				cipherValue._ogD(StringUtil._YEf(StringUtil._TH(encryptedKeyBytes._itc(), false)));
				_V5B("SymmetricKey encrypted.");
				_1FA(_X5("Cipher value: {0}", cipherValue._Aac()));
				EncryptedType encryptedKey = new EncryptedType();
				encryptedKey.IsKey = true;
				if (_FK(_output.GetKeyName()) > 0)
				{
					encryptedKey.KeyInfo._gXb._ogD(_output.GetKeyName());
				}
				if (_currentIndex != -1 && _FK(entry.GetElementName()) > 0)
				{
					encryptedKey.ReferenceList._bpb(entry.GetElementName());
				}
				encryptedKey.EncryptionAlgorithm._ogD(_output.IsLegacyMode() ? _JmC : _zz);
				if (_digestAlgorithm._MYd() > 0)
				{
					TextBuffer digestUri = new TextBuffer();
					_gAf(_digestAlgorithm._Aac(), digestUri);
					encryptedKey.DigestAlgorithm._ogD(digestUri._Aac());
				}
				if (_keyDigestAlgorithm._MYd() > 0)
				{
					TextBuffer mgfUri = new TextBuffer();
					SignatureAlgorithmBase._8Kb(_keyDigestAlgorithm._Aac(), mgfUri);
					encryptedKey.MgfAlgorithm._ogD(mgfUri._Aac());
				}
				if (_oaepParameters._MYd() > 0)
				{
					TextBuffer encodedParams = new TextBuffer();
					Base64Encoder._Cz(_oaepParameters._Aac(), encodedParams);
					encryptedKey.OaepParams._nyB();
					encryptedKey.OaepParams._TAb(encodedParams._J3E(), encodedParams._MYd());
				}
				encryptedKey.CipherValue._ogD(cipherValue._Aac());
				encryptedKey.WriteElement(encryptedKeyXml);
				_V5B("EncryptedKey element generated.");
				_1FA(_X5("EncryptedKey element: {0}", encryptedKeyXml._Aac()));
				// Without a label, the EncryptedKey goes inside EncryptedData's KeyInfo. With a
				// label, it is kept in _encryptedKeys with the label at the same index, and
				// EncryptedData goes out without it.
				if (_FK(_output.GetLabel()) == 0)
				{
					_encryptedData.KeyInfo._Oid._ogD(encryptedKeyXml._Aac());
				}
				else
				{
					_encryptedKeys._bpb(encryptedKeyXml._Aac());
					_keyLabels._bpb(_output.GetLabel());
				}
			}
			else
			{
				// Without a certificate, a non-empty symmetric key is required.
				if (_symmetricKey._Xwd() == 0)
				{
					throw new EngineException(_cib, "SymmetricKey or RecipientCert must be set.");
				}
				key = _symmetricKey;
				if (_FK(_output.GetKeyName()) > 0)
				{
					_encryptedData.KeyInfo._gXb._ogD(_output.GetKeyName());
				}
			}
			_b6B(algorithm, _encryptedData.EncryptionAlgorithm);
			_nYB(_currentDepth, _encryptedData.Type);
			_encryptedData.IsKey = false;
			startTag = new TextBuffer();
			_encryptedData.WriteStartElement(startTag);
			WriteText(0, startTag._Aac());
			// The encryptor is initialized after the start tag is written, with this transform as
			// target, so the Base64 cipher text lands inside EncryptedData via WriteText.
			_encryptor.Initialize(this, key, algorithm);
		}
		private void EncryptContent(string xml)
		{
			_encryptor.EncryptText(xml);
		}
		private void EndEncryptedData()
		{
			TextBuffer endTag = new TextBuffer();
			// Finish flushes the last cipher block before the end tag is written.
			_encryptor.Finish();
			_encryptedData.WriteEndElement(endTag);
			WriteText(0, endTag._Aac());
		}
		private bool IsElementComplete()
		{
			// A closed "/" path, or a match outside the entries, completes at once.
			if (_closedPaths._mZC("/") || _currentIndex == -1)
			{
				return true;
			}
			ColumnRow closed = new ColumnRow();
			ColumnRow expected = new ColumnRow();
			ColumnRow matched = new ColumnRow();
			XPathEntry entry = (XPathEntry)_xpathList._ikd(_currentIndex);
			_CRE(_closedPaths._Aac(), ",", closed);
			_CRE(entry.GetElementPath(), ",", expected);
			// Completion needs each of the entry's comma-separated paths to be closed. For
			// "/a/b,/a/c", a closed list of "/a/b" has a count of 1 against 2 and fails;
			// "/a/b,/a/c" then marks both positions and passes.
			if (expected._qZ() != closed._qZ())
			{
				return false;
			}
			matched._RUB(expected._qZ());
			for (int i = 0; i < matched._qZ(); i++)
			{
				matched._o7C(i, 0);
			}
			for (int i = 0; i < closed._qZ(); i++)
			{
				int position = expected._XMd(closed._lID(i));
				if (position != -1)
				{
					matched._o7C(position, 1);
				}
			}
			for (int i = 0; i < matched._qZ(); i++)
			{
				if (matched._fid(i) == 0)
				{
					return false;
				}
			}
			return true;
		}
		protected internal override void Flush()
		{
			for (int i = 0; i < _foundFlags._qZ(); i++)
			{
				// This runs before base.Flush, so the first entry never encrypted aborts with its
				// path before output is flushed.
				if (_foundFlags._fid(i) == 0)
				{
					XPathEntry entry = (XPathEntry)_xpathList._ikd(i);
					throw new EngineException(_FrB, _X5("Failed to encrypt data: Cannot find XMLElement: \"{0}\".", entry.GetElementPath()));
				}
			}
			base.Flush();
		}
		protected internal override void WriteText(int kind, string text)
		{
			// Generated XML is captured for the log only at log level 3.
			if (_ItA() != null && _ItA().GetLogLevel() == 3)
			{
				_generatedXml._ENd(text);
			}
			base.WriteText(kind, text);
		}
		/// <summary>
		/// An empty value makes BeginEncryptedData use SHA1. A non-empty value also goes into the
		/// EncryptedKey's DigestMethod URI.
		/// </summary>
		public void SetDigestAlgorithm(string value)
		{
			_digestAlgorithm._ogD(value);
		}
		public string GetDigestAlgorithm()
		{
			return _digestAlgorithm._Aac();
		}
		public string GetKeyDigestAlgorithm()
		{
			return _keyDigestAlgorithm._Aac();
		}
		public void SetKeyDigestAlgorithm(string value)
		{
			// A non-empty value also sets the EncryptedKey's MGF URI.
			_keyDigestAlgorithm._ogD(value);
		}
		public string GetOaepParameters()
		{
			return _oaepParameters._Aac();
		}
		/// <summary>
		/// Non-empty parameters go to RSA as they are and into the EncryptedKey Base64-encoded.
		/// </summary>
		public void SetOaepParameters(string value)
		{
			_oaepParameters._ogD(value);
		}
	}
}
