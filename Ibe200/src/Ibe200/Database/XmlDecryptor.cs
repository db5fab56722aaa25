/*
 * Strips EncryptedData and EncryptedKey elements from streamed XML and feeds each EncryptedData's
 * cipher text to a symmetric decryptor. Decrypt stores the parsed EncryptedData and EncryptedKey
 * lists plus the key material, resets the tracking flags and indexes, then runs the parse, which
 * calls ProcessNode for each node. On an EncryptedData start tag, BeginEncryptedData pairs the
 * element with its list entry and key, obtains the session key and initializes _decryptor with
 * this transform as target. CipherValue text is then appended to the decryptor, and the
 * EncryptedData end tag finishes it.
 */
using Core;
namespace Ibe200.Database
{
	internal class XmlDecryptor : XmlNodeTransformBase
	{
		private TransformBase _output;
		private ObjectList _encryptedDataList;
		private ObjectList _encryptedKeyList;
		private ByteBuffer2 _symmetricKey;
		private CertificateHandle _certificate;
		/// <summary>
		/// Position of the last list entry handed out. It starts at -1 before the first, so
		/// order-based lookups begin at entry 0.
		/// </summary>
		private int _dataIndex;
		private int _keyIndex;
		private bool _inEncryptedKey;
		private bool _inEncryptedData;
		private bool _inCipherValue;
		private SymmetricDecryptor _decryptor = new SymmetricDecryptor();
		private TextBuffer _decryptedXml = new TextBuffer();
		public XmlDecryptor() : base(null, new object())
		{
		}
		public void Decrypt(TransformBase output, ObjectList encryptedDataList, ObjectList encryptedKeyList, ByteBuffer2 symmetricKey, CertificateHandle certificate)
		{
			_output = output;
			_encryptedDataList = encryptedDataList;
			_encryptedKeyList = encryptedKeyList;
			_symmetricKey = symmetricKey;
			_certificate = certificate;
			_dataIndex = -1;
			_keyIndex = -1;
			_inEncryptedKey = false;
			_inEncryptedData = false;
			_inCipherValue = false;
			_decryptedXml._nyB();
			_V5B("Starting to decrypt EncryptedData content.");
			_EvE();
			_V5B("EncryptedData content decrypted.");
			LogDecryptedXml();
		}
		private void LogDecryptedXml()
		{
			_1FA("Decrypted XML:");
			_1FA(_decryptedXml._Aac());
			_decryptedXml._nyB();
		}
		protected internal override void ProcessNode(int nodeType, string xml, string prefix, string localName, string namespaceUri)
		{
			// Flags for start tags are set before the consumed check and cleared after it. As a
			// result, the EncryptedKey and EncryptedData tags themselves, plus everything between
			// them, are kept out of the output.
			bool consumed = false;
			if (nodeType == 1)
			{
				if (_8GA(localName, "EncryptedKey", _QWc))
				{
					_inEncryptedKey = true;
				}
				if (_8GA(localName, "EncryptedData", _QWc))
				{
					_inEncryptedData = true;
					_V5B("Found EncryptedData element start tag, starting to decrypt.");
					BeginEncryptedData();
				}
				// CipherValue inside an EncryptedKey is skipped, because the key's cipher value
				// comes from the parsed list instead.
				if (_8GA(localName, "CipherValue", _QWc) && _inEncryptedData && !_inEncryptedKey)
				{
					_inCipherValue = true;
				}
			}
			if (nodeType == 0 && _inCipherValue)
			{
				AppendCipherValue(xml);
			}
			if (_inEncryptedKey || _inEncryptedData)
			{
				consumed = true;
			}
			if (nodeType == 2)
			{
				if (_8GA(localName, "EncryptedKey", _QWc))
				{
					_inEncryptedKey = false;
				}
				if (_8GA(localName, "EncryptedData", _QWc))
				{
					_inEncryptedData = false;
					EndEncryptedData();
					_V5B("Found EncryptedData element end tag, decrypt succeeded.");
				}
				if (_8GA(localName, "CipherValue", _QWc) && _inEncryptedData && !_inEncryptedKey)
				{
					_inCipherValue = false;
				}
			}
			if (!consumed)
			{
				base.ProcessNode(nodeType, xml, prefix, localName, namespaceUri);
			}
		}
		private void BeginEncryptedData()
		{
			TextBuffer id = new TextBuffer();
			id._ogD(_Bye("Id"));
			EncryptedType encryptedData = FindEncryptedData(id._Aac());
			EncryptedType encryptedKey = FindEncryptedKey(encryptedData.Id._Aac());
			string algorithm = _Ydf(encryptedData.EncryptionAlgorithm._Aac());
			TextBuffer digestAlgorithm = new TextBuffer();
			if (encryptedKey != null)
			{
				_52D(encryptedKey.DigestAlgorithm._Aac(), digestAlgorithm);
			}
			_V5B(_X5("Algorithm: {0}", algorithm));
			_V5B(_X5("DigestMethod Algorithm: {0}", digestAlgorithm._Aac()));
			_output.HandleText(algorithm);
			if (encryptedKey != null)
			{
				_output.SetKeyName(encryptedKey.KeyInfo._gXb._Aac());
			}
			else if (encryptedData.KeyInfo._gXb._MYd() > 0)
			{
				_output.SetKeyName(encryptedData.KeyInfo._gXb._Aac());
			}
			_output.HandleEvent(encryptedData.Id._Aac(), _tnb(encryptedData.Type._Aac()), encryptedData.MimeType._Aac());
			// Without a matching EncryptedKey, the caller's symmetric key is used as is.
			if (encryptedKey == null)
			{
				_decryptor.Initialize(this, _symmetricKey, algorithm);
				return;
			}
			ByteBuffer2 sessionKey = new ByteBuffer2();
			ByteBuffer2 cipherValue = new ByteBuffer2();
			bool useOaep = false;
			cipherValue._gWD(encryptedKey.CipherValue._Aac());
			cipherValue._Zyd();
			// OAEP is used only when the key's algorithm URI equals _JmC or _33B; any other value
			// decrypts without it.
			if (_NaA(_JmC, encryptedKey.EncryptionAlgorithm._Aac()) == 0 || _NaA(_33B, encryptedKey.EncryptionAlgorithm._Aac()) == 0)
			{
				_V5B("Using OAEP.");
				useOaep = true;
			}
			AsymmetricSignatureFormatter rsa = new AsymmetricSignatureFormatter(null, new object());
			_V5B("Starting to decrypt SymmetricKey using input Cert. Algorithm: RSA.");
			rsa._n2d(useOaep);
			if (useOaep)
			{
				TextBuffer mgfAlgorithm = new TextBuffer();
				_NQe(encryptedKey.MgfAlgorithm._Aac(), mgfAlgorithm);
				// An empty MGF value falls back to _xND.
				if (mgfAlgorithm._MYd() == 0)
				{
					_NQe(_xND, mgfAlgorithm);
				}
				rsa._e1E(mgfAlgorithm._Aac());
				if (encryptedKey.OaepParams._MYd() > 0)
				{
					TextBuffer encodedParams = new TextBuffer();
					TextBuffer decodedParams = new TextBuffer();
					encodedParams._ENd(encryptedKey.OaepParams._Aac());
					encodedParams._fFf();
					Base64Encoder._ZnC(encodedParams._J3E(), encodedParams._MYd(), decodedParams);
					rsa._sNc(decodedParams._Aac());
				}
			}
			rsa._8DB(cipherValue._itc());
			// Without a DigestMethod, the digest defaults to SHA1.
			if (digestAlgorithm._MYd() > 0)
			{
				rsa._i1b(_oGB(digestAlgorithm._Aac()));
			}
			else
			{
				rsa._i1b(_oGB("SHA1"));
			}
			rsa._h7B(_certificate);
			rsa._LRc();
			sessionKey._cqe(rsa._Pff());
			_V5B("SymmetricKey decrypted.");
			_decryptor.Initialize(this, sessionKey, algorithm);
		}
		private void EndEncryptedData()
		{
			_decryptor.FinishDecryption();
		}
		private void AppendCipherValue(string text)
		{
			_decryptor.AppendBase64Input(text);
		}
		private EncryptedType FindEncryptedData(string id)
		{
			for (int i = 0; i < _encryptedDataList._zNE(); i++)
			{
				EncryptedType candidate = (EncryptedType)_encryptedDataList._ikd(i);
				// A non-empty Id selects the entry with an equal Id. An element without an Id, or
				// with an unknown one, takes the entry after the last one used; for example, with
				// _dataIndex at -1 it gets entry 0.
				if (_FK(id) > 0 && _NaA(id, candidate.Id._Aac()) == 0)
				{
					// Recording the match makes later order-based lookups continue after this
					// entry.
					_dataIndex = i;
					return candidate;
				}
			}
			if (_dataIndex + 1 < _encryptedDataList._zNE())
			{
				_dataIndex++;
				return (EncryptedType)_encryptedDataList._ikd(_dataIndex);
			}
			return null;
		}
		private EncryptedType FindEncryptedKey(string dataId)
		{
			// An empty data Id pairs keys by order through _keyIndex, independent of the data
			// index.
			if (_FK(dataId) == 0)
			{
				if (_keyIndex + 1 < _encryptedKeyList._zNE())
				{
					_keyIndex++;
					return (EncryptedType)_encryptedKeyList._ikd(_keyIndex);
				}
				return null;
			}
			for (int i = 0; i < _encryptedKeyList._zNE(); i++)
			{
				EncryptedType candidate = (EncryptedType)_encryptedKeyList._ikd(i);
				// Otherwise the first key whose ReferenceList holds the data Id wins. A null
				// result means no key, so the symmetric key is used.
				if (candidate.ReferenceList._XMd(dataId) != -1)
				{
					return candidate;
				}
			}
			return null;
		}
		protected internal override void Flush()
		{
			base.Flush();
			_output.Flush();
		}
		protected internal override void WriteText(int kind, string text)
		{
			// Decrypted output is captured for the log only at log level 3, and it always goes on
			// to _output.
			if (_ItA() != null && _ItA().GetLogLevel() == 3)
			{
				_decryptedXml._ENd(text);
			}
			_output.WriteText(kind, text);
		}
	}
}
