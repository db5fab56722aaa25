/*
 * Encrypts and decrypts JWE messages in compact serialization, reading input from a supplied
 * stream, a file or an in-memory payload and writing to a stream, a file or an in-memory buffer.
 * Callers set keys, certificates, algorithms and header values through the accessors and
 * ApplyParameter, then call Encrypt, Decrypt or ReadHeader. Each of those opens the streams, works
 * on the shared _parts (protected header plus binary segments), and closes the streams in a
 * finally block. Key management branches by the header's key algorithm into RSA, direct, AES key
 * wrap or AES-GCM wrap, PBES2 and ECDH-ES paths, and every path ends in JweCipher for the content
 * itself. Header parsing reports each parameter to the optional listener.
 */
using Core;
using System;
using System.IO;

namespace Ibe200.Database
{
	internal class JweProcessor
        : ProcessorBase
    {
		private bool _overwrite;
		/// <summary>
		/// Kept apart from _parts so strict validation can compare against the caller's choice
		/// after parsing has reset the header.
		/// </summary>
		private CertificateHandle _certificate;
		private int _encryptionAlgorithm;
		private int _contentEncryptionAlgorithm;
		/// <summary>
		/// Per-run close flags set by OpenStreams: true for streams this class created, otherwise
		/// copied from the matching *AfterProcess setting.
		/// </summary>
		private bool _closeInput;
		private bool _closeOutput;
		private StreamHelper _inputStream;
		private StreamHelper _outputStream;
		/// <summary>
		/// Receives status and header notifications; stays null when the listener passed to the
		/// constructor does not implement ILabelEvents.
		/// </summary>
		protected internal ILabelEvents progressListener;
		private bool _closeInputAfterProcess;
		private bool _closeOutputAfterProcess;
		private int _keyEncoding;
		private int _serializationMethod = 0;
		private int _pbes2SaltLength;
		private int _pbes2Count;
		private bool _strictValidation;
		private bool _directKeyMode;
		/// <summary>
		/// Shared by the encrypt, decrypt and parse steps: holds the header (Algorithm) and the
		/// encrypted key, IV, ciphertext and tag segments.
		/// </summary>
		private JweParts _parts = new JweParts();
		private TextBuffer _payload = new TextBuffer();
		/// <summary>
		/// Filled by CloseStreams from the in-memory output stream, so it holds the result only
		/// when no output stream or file was given.
		/// </summary>
		private TextBuffer _outputData = new TextBuffer();
		private TextBuffer _inputFileName = new TextBuffer();
		private TextBuffer _outputFileName = new TextBuffer();
		private ByteBuffer2 _key = new ByteBuffer2();
		private TextBuffer _keyPassword = new TextBuffer();
		/// <summary>
		/// Header entries: filled by AddHeader before encrypting and rebuilt by
		/// ParseProtectedHeader on each parse.
		/// </summary>
		private ObjectList _headers = new ObjectList();
		public JweProcessor(object listener, object owner) : base(owner)
		{
			// Any other listener object is ignored, leaving notifications off.
			if (listener is ILabelEvents)
			{
				progressListener = (ILabelEvents)listener;
			}
			// Defaults below are set after ResetState because ResetState leaves these settings
			// alone, so they also survive a later Reset.
			ResetState();
			_closeInputAfterProcess = true;
			_closeOutputAfterProcess = true;
			_serializationMethod = 0;
			_keyEncoding = 0;
			_pbes2SaltLength = 16;
			_pbes2Count = 1000;
			_strictValidation = false;
			_directKeyMode = false;
		}

		public void SetPayload(byte[] value)
		{
			_payload.SetBytes(value);
		}

		public byte[] GetPayload()
		{
			return _payload.GetBytes();
		}

		public string GetInputFileName()
		{
			return _inputFileName.GetString();
		}

		public void SetInputFileName(string value)
		{
			_inputFileName.SetString(value);
		}

		public string GetOutputFileName()
		{
			return _outputFileName.GetString();
		}

		public void SetOutputFileName(string value)
		{
			_outputFileName.SetString(value);
		}

		public byte[] GetHeaderBytes()
		{
			return _outputData.GetBytes();
		}

		public string GetHeaderText()
		{
			return _outputData.GetString();
		}

		/// <summary>
		/// Returns the key ID ("kid") of the current header, whether set by SetKeyId or read from a
		/// parsed message.
		/// </summary>
		public string GetSerializedHeader()
		{
			return _parts.Algorithm.GetKid();
		}

		public void SetKeyId(string value)
		{
			_parts.Algorithm.SetKid(value);
		}

		/// <summary>
		/// Maps the "zip" header name to a number: empty gives 0, "DEF" gives 1, and any other name
		/// throws code 102.
		/// </summary>
		public int GetCompressionAlgorithm()
		{
			string name = _parts.Algorithm.GetZip();
			return CompressionFromName(name);
		}

		public void SetCompressionAlgorithm(int value)
		{
			string name = CompressionToName(value);
			_parts.Algorithm.SetZip(name);
		}

		public byte[] GetPartyVBytes()
		{
			return _parts.Algorithm.GetApvBytes();
		}

		public void SetPartyVBytes(byte[] value)
		{
			_parts.Algorithm.SetApvBytes(value);
		}

		public int GetContentEncryptionAlgorithm()
		{
			return _parts.Algorithm.GetEncAlgorithm();
		}

		/// <summary>
		/// Stored twice: in the header for encryption, and in the field that strict validation
		/// compares against after decryption parses a new header.
		/// </summary>
		public void SetContentEncryptionAlgorithm(int value)
		{
			_contentEncryptionAlgorithm = value;
			_parts.Algorithm.SetEncAlgorithm(value);
		}

		public int GetEncryptionAlgorithm()
		{
			return _parts.Algorithm.GetKeyAlgorithm();
		}

		public void SetEncryptionAlgorithm(int value)
		{
			_encryptionAlgorithm = value;
			_parts.Algorithm.SetKeyAlgorithm(value);
		}

		/// <summary>
		/// Takes bits and stores bytes by integer division, so 256 gives 32 and 100 gives 12.
		/// </summary>
		public void SetKeyLength(int value)
		{
			_parts.Algorithm.SetKeySize(value / 8);
		}

		public string GetKeyPassword()
		{
			return _keyPassword.GetString();
		}

		public void SetKeyPassword(string value)
		{
			_keyPassword.SetString(value);
		}

		/// <summary>
		/// Returns the key bytes as set, before DecodeKey applies _keyEncoding.
		/// </summary>
		public byte[] GetKey()
		{
			return _key.ToArray();
		}

		public void SetKey(byte[] value)
		{
			_key.SetBytes(value);
		}

		public bool IsOverwrite()
		{
			return _overwrite;
		}

		public void SetOverwrite(bool value)
		{
			_overwrite = value;
		}

		public int GetKeyEncoding()
		{
			return _keyEncoding;
		}

		public void SetKeyEncoding(int value)
		{
			_keyEncoding = value;
		}

		public int GetSerializationMethod()
		{
			return _serializationMethod;
		}

		public void SetSerializationMethod(int value)
		{
			_serializationMethod = value;
		}

		/// <summary>
		/// Returns the live list, so changes by the caller reach the next encryption.
		/// </summary>
		public ObjectList GetHeaders()
		{
			return _headers;
		}

		/// <summary>
		/// Sets the ephemeral key in the header; EncryptEcdh replaces it with a new one each time
		/// it runs.
		/// </summary>
		public void SetEphemeralKey(ElGamalKey value)
		{
			_parts.Algorithm.SetEphemeralKey(value);
		}

		public void SetIv(byte[] value)
		{
			_parts.Iv.SetBytes(value);
		}

		public void SetDirectKeyMode(bool value)
		{
			_directKeyMode = value;
		}

		public void SetCertificate(CertificateHandle value)
		{
			_certificate = value;
		}

		public CertificateHandle GetCertificate()
		{
			return _certificate;
		}

		/// <summary>
		/// Clears data, keys, file names, certificate and algorithms, but keeps stream references,
		/// encoding, serialization, PBES2 settings, strict and direct-key flags.
		/// </summary>
		public void Reset()
		{
			ResetState();
		}

		public void Encrypt()
		{
			DoEncrypt();
		}

		public void Decrypt()
		{
			DoDecrypt();
		}

		public void ReadHeader()
		{
			DoReadHeader();
		}

		public void AddHeader(string name, string value, int valueType)
		{
			HeaderHelper.AddHeader(_headers, name, value, valueType);
		}

		public void SetInputStream(StreamHelper stream)
		{
			_inputStream = stream;
		}

		public void SetOutputStream(StreamHelper stream)
		{
			_outputStream = stream;
		}

		/// <summary>
		/// Only derives the ECDH-ES shared key between the two given keys into output; no content
		/// is encrypted. Throws 104 unless the header's key algorithm is ECDH-ES.
		/// </summary>
		public void EncryptWithCertificates(ElGamalKey privateKey, ElGamalKey publicKey, TextBuffer output)
		{
			if (!_parts.Algorithm.IsEcdhEsKeyAlgorithm())
			{
				throw new EngineException(104, "Unsupported EncryptionAlgorithm.");
			}
			DeriveEcdhKey(privateKey, publicKey, _parts, output);
		}

		/// <summary>
		/// Each known name returns its value as text on a get, or stores the new value on a set and
		/// returns an empty string; unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyParameter(ConfigItem item)
		{
			if (item.IsName("SerializationMethod"))
			{
				if (item.IsGet())
				{
					return Convert.ToString(_serializationMethod);
				}
				_serializationMethod = item.GetIntValue();
			}
			else if (item.IsName("PBES2Count"))
			{
				if (item.IsGet())
				{
					return Convert.ToString(_pbes2Count);
				}
				_pbes2Count = item.GetIntValue();
			}
			else if (item.IsName("PBES2SaltLength"))
			{
				if (item.IsGet())
				{
					return Convert.ToString(_pbes2SaltLength);
				}
				_pbes2SaltLength = item.GetIntValue();
			}
			else if (item.IsName("CloseInputStreamAfterProcess"))
			{
				if (item.IsGet())
				{
					return _closeInputAfterProcess.ToString();
				}
				_closeInputAfterProcess = item.GetBoolValue();
			}
			else if (item.IsName("CloseOutputStreamAfterProcess"))
			{
				if (item.IsGet())
				{
					return _closeOutputAfterProcess.ToString();
				}
				_closeOutputAfterProcess = item.GetBoolValue();
			}
			else if (item.IsName("CompressionAlgorithm"))
			{
				if (item.IsGet())
				{
					// Reads and writes through the "zip" mapping, so a set with any value other
					// than 0 or 1 throws 102.
					return Convert.ToString(GetCompressionAlgorithm());
				}
				SetCompressionAlgorithm(item.GetIntValue());
			}
			else if (item.IsName("PartyUInfo"))
			{
				if (item.IsGet())
				{
					return _parts.Algorithm.GetApuText();
				}
				_parts.Algorithm.SetApuText(item.GetValue());
			}
			else if (item.IsName("PartyVInfo"))
			{
				if (item.IsGet())
				{
					return _parts.Algorithm.GetApvText();
				}
				_parts.Algorithm.SetApvText(item.GetValue());
			}
			else if (item.IsName("StrictValidation"))
			{
				if (item.IsGet())
				{
					return _strictValidation.ToString();
				}
				_strictValidation = item.GetBoolValue();
			}
			else if (item.IsName("KeyEncoding"))
			{
				if (item.IsGet())
				{
					return Convert.ToString(_keyEncoding);
				}
				_keyEncoding = item.GetIntValue();
			}
			else
			{
				// RawHeader is read-only here; a set of it falls through to the base class.
				if (item.IsName("RawHeader") && item.IsGet())
				{
					return _parts.Algorithm + "";
				}
				return base.ApplyParameter(item);
			}
			return "";
		}

		/// <summary>
		/// Each member cleared here is repopulated by the setters or by parsing; _parts.Reset drops
		/// every header value, including algorithms and kid.
		/// </summary>
		private void ResetState()
		{
			_parts.Reset();
			_payload.Clear();
			_outputData.Clear();
			_inputFileName.Clear();
			_outputFileName.Clear();
			_key.Clear();
			_keyPassword.Clear();
			_headers.Clear();
			_overwrite = false;
			_closeInput = false;
			_closeOutput = false;
			_certificate = null;
			_contentEncryptionAlgorithm = 0;
			_encryptionAlgorithm = 0;
		}

		private void OpenStreams()
		{
			// The existence check applies only when no output stream was supplied and a file name
			// is set, and it runs before any input is opened.
			if (_outputStream == null && _outputFileName.Length() > 0 && !_overwrite && Base64Encoder.FileExists(_outputFileName.GetString()))
			{
				throw new EngineException(107, "OutputFile already exists and Overwrite is False.");
			}
			// Both flags start false, so a supplied stream is closed only when its *AfterProcess
			// setting allows it.
			_closeInput = (_closeOutput = false);
			// Input precedence: supplied stream, then the input file, then the payload bytes.
			if (_inputStream == null)
			{
				_closeInput = true;
				if (_inputFileName.Length() > 0)
				{
					try
					{
						_inputStream = new FileInputStream(_inputFileName.GetString());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new EngineException(InputFileErrorCode, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
					}
				}
				else
				{
					_inputStream = new MemoryReadStream(_payload.GetBytes());
				}
			}
			else
			{
				_closeInput = _closeInputAfterProcess;
			}
			// Output precedence matches input: supplied stream, then the output file, then an
			// in-memory buffer later copied to _outputData.
			if (_outputStream == null)
			{
				_closeOutput = true;
				if (_outputFileName.Length() > 0)
				{
					try
					{
						_outputStream = new FileOutputStream(_outputFileName.GetString());
					}
					catch (System.IO.FileNotFoundException ex2)
					{
						throw new EngineException(OutputFileErrorCode, "An I/O exception has occurred: " + EngineException.GetMessage(ex2));
					}
				}
				else
				{
					_outputStream = new MemoryOutputStream();
				}
			}
			else
			{
				_closeOutput = _closeOutputAfterProcess;
			}
		}

		private void CloseStreams()
		{
			try
			{
				// A closed stream is set to null so the next run opens a new one; a supplied
				// stream left open stays in place for reuse.
				if (_closeInput && _inputStream != null)
				{
					_inputStream.Close();
					_inputStream = null;
				}
				if (_closeOutput && _outputStream != null)
				{
					// The bytes are captured before Close, which is how the in-memory result
					// reaches GetHeaderBytes and GetHeaderText.
					if (_outputStream is MemoryOutputStream)
					{
						_outputData.SetBytes(((MemoryOutputStream)_outputStream).ToArray());
					}
					_outputStream.Close();
					_outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new EngineException(WriteErrorCode, "Error writing data.");
			}
		}

		/// <summary>
		/// Checks run before OpenStreams, so a missing key, certificate or password fails before
		/// any file is opened or created.
		/// </summary>
		private void DoEncrypt()
		{
			// Direct-key mode needs only the key, whatever key algorithm the header names.
			if (_directKeyMode)
			{
				if (_key.Length() <= 0)
				{
					throw new EngineException(109, "Key must be set.");
				}
			}
			else
			{
				// One algorithm can hit several of these checks; each check that matches must
				// pass.
				if (_parts.Algorithm.IsRsaKeyAlgorithm() || _parts.Algorithm.IsEcdhEsKeyAlgorithm())
				{
					if (!HasCertificate())
					{
						throw new EngineException(110, "Certificate (or RecipientCert) must be set for the selected algorithm.");
					}
				}
				if (_parts.Algorithm.IsDirectKeyAlgorithm() || _parts.Algorithm.IsAesGcmKeyWrap() || _parts.Algorithm.IsAesKeyWrap())
				{
					if (_key.Length() <= 0)
					{
						throw new EngineException(109, "Key must be set for the selected algorithm.");
					}
				}
				if (_parts.Algorithm.IsPbes2KeyAlgorithm() && _keyPassword.Length() <= 0)
				{
					throw new EngineException(108, "KeyPassword must be set for the selected algorithm.");
				}
			}
			OpenStreams();
			try
			{
				EncryptContent(_parts);
				WriteCompact(_parts);
				// Cleared after writing, so a later Encrypt starts with an empty IV unless SetIv
				// is called again.
				_parts.Iv.Clear();
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// The whole input is read into memory and parsed into _parts before any key is used;
		/// decrypted bytes go to the output stream.
		/// </summary>
		private void DoDecrypt()
		{
			OpenStreams();
			try
			{
				TextBuffer input = new TextBuffer();
				JweFormatter.ReadAll(_inputStream, input);
				ParseMessage(input.GetString(), _parts);
				DecryptContent(_parts);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Parses the message into _parts and _headers without decrypting, so header values can be
		/// read before a key is chosen.
		/// </summary>
		private void DoReadHeader()
		{
			OpenStreams();
			try
			{
				TextBuffer input = new TextBuffer();
				JweFormatter.ReadAll(_inputStream, input);
				ParseMessage(input.GetString(), _parts);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Reads all input first, then copies the caller's header entries into the header so they
		/// are written with it.
		/// </summary>
		private void EncryptContent(JweParts parts)
		{
			TextBuffer input = new TextBuffer();
			JweFormatter.ReadAll(_inputStream, input);
			_parts.Algorithm.SetHeaders(_headers);
			// The direct-key flag takes precedence over the algorithm in the header.
			if (_directKeyMode || parts.Algorithm.IsDirectKeyAlgorithm())
			{
				ByteBuffer2 keyBytes = new ByteBuffer2();
				// The key bytes are decoded by _keyEncoding before use; the raw _key is left as
				// set.
				Base64Encoder.DecodeKey(_key, _keyEncoding, keyBytes);
				EncryptDirect(keyBytes.ToArray(), input.GetBytes(), parts);
			}
			else if (parts.Algorithm.IsRsaKeyAlgorithm())
			{
				EncryptRsa(_certificate, input.GetBytes(), parts);
			}
			else if (parts.Algorithm.IsAesKeyWrap() || parts.Algorithm.IsAesGcmKeyWrap())
			{
				ByteBuffer2 keyBytes2 = new ByteBuffer2();
				Base64Encoder.DecodeKey(_key, _keyEncoding, keyBytes2);
				EncryptAesKeyWrap(keyBytes2.ToArray(), input.GetBytes(), parts);
			}
			else if (parts.Algorithm.IsPbes2KeyAlgorithm())
			{
				// The PBES2 iteration count reaches the header here, and EncryptPbes2 reads it
				// back from there.
				parts.Algorithm.SetPbes2Count(_pbes2Count);
				EncryptPbes2(_keyPassword.GetString(), _pbes2SaltLength, input.GetBytes(), parts);
			}
			else
			{
				if (!parts.Algorithm.IsEcdhEsKeyAlgorithm())
				{
					throw new EngineException(104, "Unsupported EncryptionAlgorithm.");
				}
				EncryptEcdh(_certificate, input.GetBytes(), parts);
			}
		}

		private void DecryptContent(JweParts parts)
		{
			byte[] array = null;
			// Compares the parsed header with the values given to SetEncryptionAlgorithm and
			// SetContentEncryptionAlgorithm; after a Reset both are 0, so any other header value
			// fails with 115.
			if (_strictValidation)
			{
				if (parts.Algorithm.GetKeyAlgorithm() != _encryptionAlgorithm)
				{
					throw new EngineException(115, "Error decrypting: Invalid EncryptionAlgorithm.");
				}
				if (parts.Algorithm.GetEncAlgorithm() != _contentEncryptionAlgorithm)
				{
					throw new EngineException(115, "Error decrypting: Invalid ContentEncryptionAlgorithm.");
				}
			}
			if (parts.Algorithm.IsRsaKeyAlgorithm())
			{
				array = DecryptRsa(_certificate, parts);
			}
			else if (parts.Algorithm.IsDirectKeyAlgorithm())
			{
				ByteBuffer2 keyBytes = new ByteBuffer2();
				Base64Encoder.DecodeKey(_key, _keyEncoding, keyBytes);
				array = DecryptDirect(keyBytes.ToArray(), parts);
			}
			else if (parts.Algorithm.IsAesKeyWrap() || parts.Algorithm.IsAesGcmKeyWrap())
			{
				ByteBuffer2 keyBytes2 = new ByteBuffer2();
				Base64Encoder.DecodeKey(_key, _keyEncoding, keyBytes2);
				array = DecryptAesKeyWrap(keyBytes2.ToArray(), parts);
			}
			else if (parts.Algorithm.IsPbes2KeyAlgorithm())
			{
				array = DecryptPbes2(_keyPassword.GetString(), parts);
				// Stores the count read from the "p2c" header, so the PBES2Count parameter then
				// reports the count the message used.
				_pbes2Count = parts.Algorithm.GetPbes2Count();
			}
			else
			{
				if (!parts.Algorithm.IsEcdhEsKeyAlgorithm())
				{
					throw new EngineException(104, "Unsupported EncryptionAlgorithm.");
				}
				array = DecryptEcdh(_certificate, parts);
			}
			try
			{
				// A null result writes nothing and raises no error here.
				if (array != null)
				{
					_outputStream.Write(array, 0, array.Length);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex, 112, "Error writing data.");
			}
		}

		/// <summary>
		/// Builds header.encryptedKey.iv.ciphertext.tag with base64url segments; an empty segment
		/// stays empty, so a message with no encrypted key gives "header..iv.ciphertext.tag".
		/// </summary>
		private void WriteCompact(JweParts parts)
		{
			TextBuffer output = new TextBuffer();
			if (_serializationMethod == 0)
			{
				parts.Algorithm.WriteEncoded(output);
				output.AppendChar('.');
				if (parts.EncryptedKey.Length() > 0)
				{
					Base64Encoder.EncodeUrl(parts.EncryptedKey.GetBytes(), 0, parts.EncryptedKey.Length(), output);
				}
				output.AppendChar('.');
				if (parts.Iv.Length() > 0)
				{
					Base64Encoder.EncodeUrl(parts.Iv.GetBytes(), 0, parts.Iv.Length(), output);
				}
				output.AppendChar('.');
				Base64Encoder.EncodeUrl(parts.CipherText.GetBytes(), 0, parts.CipherText.Length(), output);
				output.AppendChar('.');
				if (parts.AuthTag.Length() > 0)
				{
					Base64Encoder.EncodeUrl(parts.AuthTag.GetBytes(), 0, parts.AuthTag.Length(), output);
				}
			}
			else
			{
				// Only method 0 is written; any other value throws 116 after encryption has
				// already run.
				throw new EngineException(116, "JSON Serialization is not supported.");
			}
			try
			{
				_outputStream.Write(output.GetBytes(), 0, output.Length());
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex, 112, "Error writing data.");
			}
		}

		/// <summary>
		/// Exactly five dot-separated segments are read as compact form; anything else is only
		/// checked as JSON: invalid JSON throws 101, valid JSON sets method 1 and throws 116.
		/// </summary>
		private void ParseMessage(string message, JweParts parts)
		{
			if (TextLength(message) <= 0)
			{
				throw new EngineException(116, "No data to parse.");
			}
			ColumnRow segments = new ColumnRow();
			JweFormatter.SplitParts(message, segments);
			if (segments.Count() == 5)
			{
				_serializationMethod = 0;
				// The header is parsed first because it resets the header object and the header
				// list before the segments are decoded.
				ParseProtectedHeader(segments.Get(0), parts.Algorithm);
				parts.EncryptedKey.Clear();
				Base64Encoder.DecodeUrl(segments.Get(1), parts.EncryptedKey);
				parts.Iv.Clear();
				Base64Encoder.DecodeUrl(segments.Get(2), parts.Iv);
				parts.CipherText.Clear();
				Base64Encoder.DecodeUrl(segments.Get(3), parts.CipherText);
				parts.AuthTag.Clear();
				Base64Encoder.DecodeUrl(segments.Get(4), parts.AuthTag);
			}
			else
			{
				JsonParser parser = new JsonParser(this, this);
				parser.SetInput(message);
				parser.SetValidate(true);
				try
				{
					parser.Parse();
				}
				catch (EngineException)
				{
					throw new EngineException(101, "Invalid JSON serialized JWE value.");
				}
				_serializationMethod = 1;
				throw new EngineException(116, "JSON deserialize is not supported.");
			}
			// Runs after the segments are decoded; if HasCriticalParams returns false, the message
			// is rejected with 111.
			if (!parts.Algorithm.HasCriticalParams())
			{
				throw new EngineException(111, "A header parameter defined as critical is not present.");
			}
		}

		/// <summary>
		/// Decodes the base64url header, builds a JSON DOM and walks its top-level members in
		/// order: "/json/[1]" selects the first and "../[n]" each next sibling until TrySetXPath
		/// fails.
		/// </summary>
		private void ParseProtectedHeader(string encodedHeader, JweHeader header)
		{
			TextBuffer decoded = new TextBuffer();
			// Clearing both first keeps values from an earlier message out of this one.
			_headers.Clear();
			header.Reset();
			header.SetRawHeader(encodedHeader);
			Base64Encoder.DecodeUrl(encodedHeader, decoded);
			int index = 1;
			TextBuffer path = new TextBuffer();
			TextBuffer bytes = new TextBuffer();
			JsonParser parser = new JsonParser(null, new object());
			parser.SetInput(decoded.GetString());
			parser.SetValidate(true);
			parser.SetInputFormat(1);
			parser.SetBuildDom(true);
			parser.Parse();
			path.SetString("/json/[1]");
			bool found = parser.TrySetXPath(path.GetString());
			while (found)
			{
				TextBuffer name = new TextBuffer();
				name.SetString(parser.GetElementName());
				string text = parser.GetElementValue();
				int valueType = parser.GetElementType();
				// Every member is recorded and reported before it is checked, so an unsupported
				// "alg" or "enc" is already in _headers when the exception is thrown.
				HeaderHelper.AddHeader(_headers, name.GetString(), text, valueType);
				NotifyHeaderAdded(name.GetString(), text, valueType);
				if (name.EqualsText("alg"))
				{
					header.SetKeyAlgorithmName(text);
					if (header.IsUnknownKeyAlgorithm())
					{
						TextBuffer error = new TextBuffer();
						error.Append("Unsupported JWE key encryption algorithm ");
						error.Append(text);
						throw new EngineException(104, error.GetString());
					}
				}
				else if (name.EqualsText("enc"))
				{
					header.SetEncAlgorithmName(text);
					if (header.IsUnknownEncryption())
					{
						TextBuffer error2 = new TextBuffer();
						error2.Append("Unsupported JWE ContentEncryptionAlgorithm.");
						error2.Append(text);
						throw new EngineException(103, error2.GetString());
					}
				}
				else if (name.EqualsText("zip"))
				{
					header.SetZip(text);
				}
				else if (name.EqualsText("cty"))
				{
					header.SetContentType(text);
				}
				else if (name.EqualsText("crit"))
				{
					header.SetCrit(text);
				}
				else if (name.EqualsText("jwk"))
				{
					header.SetJwk(text);
				}
				else if (name.EqualsText("jku"))
				{
					header.SetJku(text);
				}
				else if (name.EqualsText("kid"))
				{
					header.SetKid(text);
				}
				else if (name.EqualsText("typ"))
				{
					header.SetTyp(text);
				}
				else if (name.EqualsText("x5c"))
				{
					header.SetX5c(text);
				}
				else if (name.EqualsText("x5t"))
				{
					header.SetX5t(text);
				}
				else if (name.EqualsText("x5t#S256"))
				{
					header.SetX5tS256(text);
				}
				else if (name.EqualsText("x5u"))
				{
					header.SetX5u(text);
				}
				else if (name.EqualsText("p2s"))
				{
					// Binary members are base64url-decoded into a scratch buffer, which is cleared
					// first so earlier values do not remain.
					bytes.Clear();
					Base64Encoder.DecodeUrl(text, bytes);
					header.SetP2s(bytes.GetBytes());
				}
				else if (name.EqualsText("p2c"))
				{
					// int.Parse throws FormatException or OverflowException for text that is not a
					// 32-bit integer.
					header.SetPbes2Count(int.Parse(text));
				}
				else if (name.EqualsText("iv"))
				{
					bytes.Clear();
					Base64Encoder.DecodeUrl(text, bytes);
					header.SetIv(bytes.GetBytes());
				}
				else if (name.EqualsText("tag"))
				{
					bytes.Clear();
					Base64Encoder.DecodeUrl(text, bytes);
					header.SetTag(bytes.GetBytes());
				}
				else if (name.EqualsText("apu"))
				{
					bytes.Clear();
					Base64Encoder.DecodeUrl(text, bytes);
					header.SetApuBytes(bytes.GetBytes());
				}
				else if (name.EqualsText("apv"))
				{
					bytes.Clear();
					Base64Encoder.DecodeUrl(text, bytes);
					header.SetApvBytes(bytes.GetBytes());
				}
				else if (name.EqualsText("epk"))
				{
					// The ephemeral key is read from the parser at its current position.
					header.ReadEphemeralKeyJson(parser);
				}
				else
				{
					// Unrecognized names are kept as custom parameters with the type the parser
					// reported.
					header.AddCustomParam(name.GetString(), text, valueType);
				}
				// Moves from the current member to its next sibling; for example, after the third
				// member the path becomes "../[4]".
				index++;
				path.SetString("../[");
				path.AppendInt(index);
				path.AppendChar(']');
				found = parser.TrySetXPath(path.GetString());
			}
			NotifyHeaderParsed(header.GetKid(), header.GetKeyAlgorithmName());
		}

		/// <summary>
		/// Inverse of CompressionFromName: 0 gives the empty name (no "zip"), 1 gives "DEF", and
		/// any other value throws 102.
		/// </summary>
		private string CompressionToName(int algorithm)
		{
			if (algorithm == 0)
			{
				return "";
			}
			if (algorithm == 1)
			{
				return "DEF";
			}
			throw new EngineException(102, "Unsupported compression algorithm.");
		}

		private int CompressionFromName(string name)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.SetString(name);
			if (buffer.Length() <= 0)
			{
				return 0;
			}
			if (buffer.EqualsText("DEF"))
			{
				return 1;
			}
			throw new EngineException(102, "Unsupported compression algorithm.");
		}

		private bool HasCertificate()
		{
			return _certificate != null;
		}

		/// <summary>
		/// Algorithm 0 turns OAEP off, 1 uses OAEP with SHA1, 2 uses OAEP with SHA256; any other
		/// value throws 104. Raw mode is turned off in all valid cases.
		/// </summary>
		private static void ConfigureRsaPadding(AsymmetricSignatureFormatter formatter, int algorithm)
		{
			if (algorithm == 0)
			{
				formatter.SetUseOaep(false);
			}
			else if (algorithm == 1)
			{
				formatter.SetUseOaep(true);
				formatter.SetHashAlgorithm(0);
				formatter.SetHashName("SHA1");
			}
			else if (algorithm == 2)
			{
				formatter.SetUseOaep(true);
				formatter.SetHashAlgorithm(2);
				formatter.SetHashName("SHA256");
			}
			else
			{
				throw new EngineException(104, "Invalid EncryptionAlgorithm.");
			}
			formatter.SetRawMode(false);
		}

		/// <summary>
		/// Makes a random content key of the header's key size, encrypts it to the recipient
		/// certificate as the encrypted key, then encrypts the content with it.
		/// </summary>
		private static void EncryptRsa(CertificateHandle certificate, byte[] data, JweParts parts)
		{
			TextBuffer contentKey = new TextBuffer();
			Base64Encoder.GenerateRandom(contentKey, parts.Algorithm.GetKeySize());
			AsymmetricSignatureFormatter formatter = new AsymmetricSignatureFormatter(null, new object());
			formatter.SetRecipientCertificate(certificate);
			ConfigureRsaPadding(formatter, parts.Algorithm.GetKeyAlgorithm());
			formatter.SetInputData(contentKey.GetBytes());
			formatter.Encrypt();
			parts.EncryptedKey.SetBytes(formatter.GetOutputData());
			JweCipher cipher = new JweCipher();
			cipher.Encrypt(contentKey.GetBytes(), data, parts);
		}

		private static byte[] DecryptRsa(CertificateHandle certificate, JweParts parts)
		{
			TextBuffer contentKey = new TextBuffer();
			int algorithm = parts.Algorithm.GetKeyAlgorithm();
			AsymmetricSignatureFormatter formatter = new AsymmetricSignatureFormatter(null, new object());
			formatter.SetCertificate(certificate);
			ConfigureRsaPadding(formatter, algorithm);
			formatter.SetInputData(parts.EncryptedKey.GetBytes());
			try
			{
				formatter.Decrypt();
				contentKey.SetBytes(formatter.GetOutputData());
			}
			catch (EngineException ex)
			{
				// With algorithm 0 a failed key decryption is not rethrown; the other RSA
				// algorithms rethrow it.
				if (algorithm != 0)
				{
					throw ex;
				}
			}
			// For algorithm 0, an empty result is replaced by a random key of the header's size,
			// so processing goes on to the content cipher.
			if (algorithm == 0 && contentKey.Length() == 0)
			{
				Base64Encoder.GenerateRandom(contentKey, parts.Algorithm.GetKeySize());
			}
			JweCipher cipher = new JweCipher();
			return cipher.Decrypt(contentKey.GetBytes(), parts);
		}

		/// <summary>
		/// Builds the Concat KDF inputs for JWE ECDH-ES: AlgorithmID, PartyUInfo and PartyVInfo
		/// each as a 4-byte big-endian length plus data, and SuppPubInfo as the key length in bits.
		/// </summary>
		private static void DeriveEcdhKey(ElGamalKey privateKey, ElGamalKey publicKey, JweParts parts, TextBuffer output)
		{
			int keySize = 0;
			TextBuffer algorithmId = new TextBuffer();
			int algorithm = parts.Algorithm.GetKeyAlgorithm();
			// Algorithm 7 takes its size from the header and uses the content-encryption name as
			// AlgorithmID; 8, 9 and 10 use the key-algorithm name with 16, 24 and 32 bytes. Other
			// values leave the size at 0.
			if (algorithm == 7)
			{
				keySize = parts.Algorithm.GetKeySize();
				algorithmId.SetString(parts.Algorithm.GetEncAlgorithmName());
			}
			else
			{
				if (algorithm == 8)
				{
					keySize = 16;
				}
				else if (algorithm == 9)
				{
					keySize = 24;
				}
				else if (algorithm == 10)
				{
					keySize = 32;
				}
				algorithmId.SetString(parts.Algorithm.GetKeyAlgorithmName());
			}
			ByteBuffer2 algorithmInfo = new ByteBuffer2();
			byte[] lengthBytes = new byte[4];
			WriteUInt32BigEndian((uint)algorithmId.Length(), lengthBytes, 0);
			algorithmInfo.Append(lengthBytes);
			algorithmInfo.AppendRange(algorithmId.GetBytes(), algorithmId.Length());
			byte[] apu = parts.Algorithm.GetApuBytes();
			byte[] apv = parts.Algorithm.GetApvBytes();
			ByteBuffer2 partyUInfo = new ByteBuffer2();
			lengthBytes = new byte[4];
			WriteUInt32BigEndian((uint)apu.Length, lengthBytes, 0);
			partyUInfo.Append(lengthBytes);
			partyUInfo.Append(apu);
			ByteBuffer2 partyVInfo = new ByteBuffer2();
			WriteUInt32BigEndian((uint)apv.Length, lengthBytes, 0);
			partyVInfo.Append(lengthBytes);
			partyVInfo.Append(apv);
			byte[] suppPubInfo = new byte[4];
			// Written in bits: a 16-byte key gives 128, stored as 00 00 00 80.
			WriteUInt32BigEndian((uint)(keySize * 8), suppPubInfo, 0);
			EciesTransform transform = new EciesTransform(null, new object());
			transform.SetConcatAlgorithmId(algorithmInfo.ToArray());
			transform.SetConcatPartyUInfo(partyUInfo.ToArray());
			transform.SetConcatPartyVInfo(partyVInfo.ToArray());
			transform.SetConcatSuppPubInfo(suppPubInfo);
			transform.SetConcatSuppPrivInfo(null);
			transform.SetEncryptionMode(13);
			transform.SetPrivateKeys(privateKey);
			transform.SetRecipientKeys(publicKey);
			transform.ComputeKeyAgreement();
			byte[] derived = transform.GetOutputData();
			// Only the first keySize bytes of the agreement output are kept.
			output.SetRange(derived, keySize);
		}

		/// <summary>
		/// Any failure to extract the key becomes error 110; with publicOnly false, a key lacking
		/// its private part is also rejected.
		/// </summary>
		private static ElGamalKey LoadCertificateKey(CertificateHandle certificate, bool publicOnly)
		{
			ElGamalKey key = null;
			try
			{
				key = JweFormatter.ExtractKey(certificate);
			}
			catch (EngineException)
			{
				throw new EngineException(110, "Missing or invalid certificate.");
			}
			if (!publicOnly && key.IsPrivateEmpty())
			{
				throw new EngineException(110, "Certificate must have private key.");
			}
			return key;
		}

		private static void EncryptEcdh(CertificateHandle certificate, byte[] data, JweParts parts)
		{
			ElGamalKey recipientKey = LoadCertificateKey(certificate, true);
			EciesTransform transform = new EciesTransform(null, new object());
			// Creates an ephemeral key pair on a curve chosen from the recipient key's bit length.
			transform.ApplyCurveId(recipientKey.GetBitLength());
			ElGamalKey ephemeralKey = transform.GetPrivateKeys();
			ElGamalKey ephemeralCopy = new ElGamalKey();
			// A copy of the ephemeral key is kept to be written into the header as "epk" after the
			// key is derived.
			ephemeralCopy.CopyFromKey(ephemeralKey);
			TextBuffer sharedKey = new TextBuffer();
			DeriveEcdhKey(ephemeralKey, recipientKey, parts, sharedKey);
			TextBuffer contentKey = new TextBuffer();
			// Algorithm 7 uses the derived key as the content key and leaves the encrypted-key
			// segment empty; the others wrap a random content key with it.
			if (parts.Algorithm.GetKeyAlgorithm() == 7)
			{
				contentKey.CopyFrom(sharedKey);
				parts.EncryptedKey.Clear();
			}
			else
			{
				TextBuffer wrapKey = new TextBuffer();
				Base64Encoder.GenerateRandom(contentKey, parts.Algorithm.GetKeySize());
				wrapKey.CopyFrom(sharedKey);
				AesKeyWrap keyWrap = new AesKeyWrap();
				byte[] wrapped;
				try
				{
					wrapped = keyWrap.Wrap(wrapKey.GetBytes(), contentKey.GetBytes(), 0, contentKey.Length());
				}
				catch (Exception ex)
				{
					throw new EngineException(ex, 114, "Error encrypting: Failed to wrap AES key");
				}
				parts.EncryptedKey.SetBytes(wrapped);
			}
			parts.Algorithm.SetEphemeralKey(ephemeralCopy);
			JweCipher cipher = new JweCipher();
			cipher.Encrypt(contentKey.GetBytes(), data, parts);
		}

		/// <summary>
		/// Derives the same shared key from the recipient's private key and the sender's "epk";
		/// both keys must have the same bit length or 110 is thrown.
		/// </summary>
		private static byte[] DecryptEcdh(CertificateHandle certificate, JweParts parts)
		{
			ElGamalKey ephemeralKey = parts.Algorithm.GetEphemeralKey();
			if (ephemeralKey.IsPublicEmpty())
			{
				throw new EngineException(115, "Error decrypting: The \"epk\" header parameter is not present.");
			}
			TextBuffer sharedKey = new TextBuffer();
			ElGamalKey ownKey = LoadCertificateKey(certificate, false);
			if (ownKey.GetBitLength() != ephemeralKey.GetBitLength())
			{
				throw new EngineException(110, "Invalid certificate.");
			}
			DeriveEcdhKey(ownKey, ephemeralKey, parts, sharedKey);
			TextBuffer contentKey = new TextBuffer();
			// Mirrors EncryptEcdh: algorithm 7 uses the derived key directly, the others unwrap
			// the encrypted key with it.
			if (parts.Algorithm.GetKeyAlgorithm() == 7)
			{
				contentKey.CopyFrom(sharedKey);
			}
			else
			{
				AesKeyWrap keyWrap = new AesKeyWrap();
				try
				{
					contentKey.SetBytes(keyWrap.Unwrap(sharedKey.GetBytes(), parts.EncryptedKey.GetBytes(), 0, parts.EncryptedKey.Length()));
				}
				catch (Exception ex)
				{
					throw new EngineException(ex, 115, "Error decrypting: Failed to unwrap AES key.");
				}
			}
			JweCipher cipher = new JweCipher();
			return cipher.Decrypt(contentKey.GetBytes(), parts);
		}

		/// <summary>
		/// Direct mode: the given key is the content-encryption key and no encrypted key is
		/// produced.
		/// </summary>
		private static void EncryptDirect(byte[] key, byte[] data, JweParts parts)
		{
			JweCipher cipher = new JweCipher();
			cipher.Encrypt(key, data, parts);
		}

		private static byte[] DecryptDirect(byte[] key, JweParts parts)
		{
			JweCipher cipher = new JweCipher();
			return cipher.Decrypt(key, parts);
		}

		/// <summary>
		/// Checks the key-encryption key's length, makes a random content key, wraps it by AES-GCM
		/// or AES key wrap, then encrypts the content.
		/// </summary>
		private static void EncryptAesKeyWrap(byte[] key, byte[] data, JweParts parts)
		{
			TextBuffer contentKey = new TextBuffer();
			CheckKeySize(key, parts);
			Base64Encoder.GenerateRandom(contentKey, parts.Algorithm.GetKeySize());
			if (parts.Algorithm.IsAesGcmKeyWrap())
			{
				// The GCM branch uses a random 12-byte IV, a 128-bit tag and no AAD, and puts the
				// IV and tag in the header as "iv" and "tag".
				TextBuffer iv = new TextBuffer();
				Base64Encoder.GenerateRandom(iv, 12);
				ReservedPacket gcm = new ReservedPacket(null, new object());
				gcm.SetAlgorithm(6);
				gcm.SetKey(key);
				gcm.SetIv(iv.GetBytes());
				gcm.SetAad(null);
				gcm.SetTagLength(128);
				gcm.SetInput(contentKey.GetBytes());
				gcm.Encrypt();
				parts.Algorithm.SetIv(iv.GetBytes());
				parts.Algorithm.SetTag(gcm.GetTag());
				parts.EncryptedKey.SetBytes(gcm.GetOutput());
			}
			else
			{
				AesKeyWrap keyWrap = new AesKeyWrap();
				try
				{
					parts.EncryptedKey.SetBytes(keyWrap.Wrap(key, contentKey.GetBytes(), 0, contentKey.Length()));
				}
				catch (Exception ex)
				{
					throw new EngineException(ex, 114, "Error encrypting: Failed to wrap AES key");
				}
			}
			JweCipher cipher = new JweCipher();
			cipher.Encrypt(contentKey.GetBytes(), data, parts);
		}

		/// <summary>
		/// Unwraps the content key by the method named in the header, then decrypts the content;
		/// the key length is checked the same way as for encryption.
		/// </summary>
		private static byte[] DecryptAesKeyWrap(byte[] key, JweParts parts)
		{
			CheckKeySize(key, parts);
			TextBuffer contentKey = new TextBuffer();
			if (parts.Algorithm.IsAesGcmKeyWrap())
			{
				// GCM unwrapping needs both the "iv" and "tag" header values; either missing or
				// empty gives 105.
				byte[] iv = parts.Algorithm.GetIv();
				if (iv == null || iv.Length == 0)
				{
					throw new EngineException(105, "Error decrypting: The IV header is not present.");
				}
				byte[] tag = parts.Algorithm.GetTag();
				if (tag == null || tag.Length == 0)
				{
					throw new EngineException(105, "Error decrypting: The tag header is not present.");
				}
				ReservedPacket gcm = new ReservedPacket(null, new object());
				gcm.SetAlgorithm(6);
				gcm.SetKey(key);
				gcm.SetIv(iv);
				gcm.SetTag(tag);
				gcm.SetAad(null);
				gcm.SetTagLength(128);
				gcm.SetInput(parts.EncryptedKey.GetBytes());
				try
				{
					gcm.Decrypt();
					contentKey.SetBytes(gcm.GetOutput());
				}
				catch (EngineException ex)
				{
					TextBuffer error = new TextBuffer();
					error.Append("Error decrypting: ");
					error.Append(EngineException.GetMessage(ex));
					throw new EngineException(115, error.GetString());
				}
			}
			else
			{
				AesKeyWrap keyWrap = new AesKeyWrap();
				try
				{
					contentKey.SetBytes(keyWrap.Unwrap(key, parts.EncryptedKey.GetBytes(), 0, parts.EncryptedKey.Length()));
				}
				catch (Exception ex2)
				{
					throw new EngineException(ex2, 115, "Error decrypting: Failed to unwrap AES key.");
				}
			}
			JweCipher cipher = new JweCipher();
			return cipher.Decrypt(contentKey.GetBytes(), parts);
		}

		/// <summary>
		/// Key algorithms 3 and 11 need 16 bytes, 4 and 12 need 24, and all others need 32; for
		/// example, a 24-byte key with algorithm 3 throws 106, as does a null key.
		/// </summary>
		private static void CheckKeySize(byte[] key, JweParts parts)
		{
			int algorithm = parts.Algorithm.GetKeyAlgorithm();
			int bits;
			if (algorithm == 3 || algorithm == 11)
			{
				bits = 128;
			}
			else if (algorithm == 4 || algorithm == 12)
			{
				bits = 192;
			}
			else
			{
				bits = 256;
			}
			if (key == null || key.Length != bits / 8)
			{
				throw new EngineException(106, "Invalid key size.");
			}
		}

		/// <summary>
		/// Derives a wrapping key from the password and a new random salt, stores the salt as
		/// "p2s", and wraps a random content key with AES key wrap.
		/// </summary>
		private static void EncryptPbes2(string password, int saltLength, byte[] data, JweParts parts)
		{
			TextBuffer salt = new TextBuffer();
			TextBuffer derivedKey = new TextBuffer();
			TextBuffer contentKey = new TextBuffer();
			Base64Encoder.GenerateRandom(salt, saltLength);
			// The count is read from the header, where EncryptContent put the PBES2Count setting
			// just before.
			DerivePbes2Key(password, salt.GetBytes(), parts.Algorithm.GetPbes2Count(), parts, derivedKey);
			parts.Algorithm.SetP2s(salt.GetBytes());
			Base64Encoder.GenerateRandom(contentKey, parts.Algorithm.GetKeySize());
			AesKeyWrap keyWrap = new AesKeyWrap();
			try
			{
				parts.EncryptedKey.SetBytes(keyWrap.Wrap(derivedKey.GetBytes(), contentKey.GetBytes(), 0, contentKey.Length()));
			}
			catch (Exception ex)
			{
				throw new EngineException(ex, 114, "Error encrypting: Failed to wrap key with AESKeyWrap.");
			}
			JweCipher cipher = new JweCipher();
			cipher.Encrypt(contentKey.GetBytes(), data, parts);
		}

		/// <summary>
		/// Takes the count and salt only from the parsed "p2c" and "p2s" values; a count of zero or
		/// less, or an empty salt, gives 105 before any derivation.
		/// </summary>
		private static byte[] DecryptPbes2(string password, JweParts parts)
		{
			int count = parts.Algorithm.GetPbes2Count();
			if (count <= 0)
			{
				throw new EngineException(105, "Error decrypting: The p2c header is not present.");
			}
			byte[] salt = parts.Algorithm.GetP2s();
			if (salt == null || salt.Length == 0)
			{
				throw new EngineException(105, "Error decrypting: The p2s header is not present.");
			}
			TextBuffer derivedKey = new TextBuffer();
			DerivePbes2Key(password, salt, count, parts, derivedKey);
			byte[] contentKey;
			AesKeyWrap keyWrap = new AesKeyWrap();
			try
			{
				contentKey = keyWrap.Unwrap(derivedKey.GetBytes(), parts.EncryptedKey.GetBytes(), 0, parts.EncryptedKey.Length());
			}
			catch (Exception ex)
			{
				throw new EngineException(ex, 115, "Error decrypting: Failed to unwrap key with AESKeyWrap");
			}
			JweCipher cipher = new JweCipher();
			return cipher.Decrypt(contentKey, parts);
		}

		/// <summary>
		/// PBKDF2 salt is the key-algorithm name, one zero byte, then the salt: an n-byte name and
		/// a 16-byte salt give n + 17 bytes.
		/// </summary>
		private static void DerivePbes2Key(string password, byte[] salt, int count, JweParts parts, TextBuffer output)
		{
			TextBuffer saltInput = new TextBuffer();
			string algorithmName = parts.Algorithm.GetKeyAlgorithmName();
			saltInput.AppendBytes(StringUtil.GetBytes(algorithmName));
			saltInput.AppendByte(0);
			saltInput.AppendRange(salt, salt.Length);
			int bits;
			int algorithm = parts.Algorithm.GetKeyAlgorithm();
			string hmacName;
			// Algorithm 14 uses HMAC-SHA256 and a 16-byte key, 15 uses HMAC-SHA384 and 24 bytes,
			// and any other uses HMAC-SHA512 and 32 bytes.
			if (algorithm == 14)
			{
				hmacName = "hmacsha256";
				bits = 128;
			}
			else if (algorithm == 15)
			{
				hmacName = "hmacsha384";
				bits = 192;
			}
			else
			{
				hmacName = "hmacsha512";
				bits = 256;
			}
			try
			{
				output.SetBytes(CipherFactory.DeriveKey(count, hmacName, password, saltInput.GetBytes(), bits / 8));
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex, 114, "Error encrypting: Failed to generate password with PBKDF2");
			}
		}

		/// <summary>
		/// Writes the value most significant byte first: 256 becomes 00 00 01 00 at
		/// buffer[offset..offset+3].
		/// </summary>
		private static void WriteUInt32BigEndian(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)((value >> 24) & 0xFF);
			buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 3] = (byte)(value & 0xFF);
		}

		/// <summary>
		/// Status reports reach the listener only when one was registered; otherwise they are
		/// dropped.
		/// </summary>
		public override void ReportStatus(int code, string message)
		{
			if (progressListener != null)
			{
				progressListener.OnStatus(code, message);
			}
		}

		/// <summary>
		/// Called once per parsed header with its "kid" and key-algorithm name, after all members
		/// have been read.
		/// </summary>
		public virtual void NotifyHeaderParsed(string keyId, string algorithm)
		{
			if (progressListener != null)
			{
				progressListener.OnHeaderParsed(keyId, algorithm);
			}
		}

		/// <summary>
		/// Called for each header member as it is read, before its value is checked.
		/// </summary>
		public virtual void NotifyHeaderAdded(string name, string value, int valueType)
		{
			if (progressListener != null)
			{
				progressListener.OnHeaderAdded(name, value, valueType);
			}
		}

	}
}
