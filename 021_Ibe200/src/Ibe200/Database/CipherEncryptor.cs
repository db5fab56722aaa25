using Core;
namespace Ibe200.Database
{
	/// <summary>
	/// Encrypts element content with AES (including GCM), DES or a default cipher, and streams the
	/// ciphertext out as base64.
	/// </summary>
	internal class CipherEncryptor : SymmetricAlgorithmBase
	{
		private XmlNodeTransformBase _target;
		private SymmetricSessionKeyPacket _desCipher;
		private ReservedPacket _aesCipher;
		private DefaultCipher _defaultCipher;
		private ByteBuffer2 _pending = new ByteBuffer2();
		private TextBuffer _logBuffer = new TextBuffer();
		private TextBuffer _result = new TextBuffer();
		public CipherEncryptor() : base(null, new object())
		{
		}
		public void Initialize(XmlNodeTransformBase target, ByteBuffer2 key, string algorithm)
		{
			TextBuffer iv = new TextBuffer();
			_target = target;
			AlgorithmUri._ogD(algorithm);
			GenerateIv(algorithm, iv);
			_result._nyB();
			_logBuffer._nyB();
			if (target != null)
			{
				_T7E(target._ItA());
			}
			_V5B("Starting to encrypt data.");
			_V5B(_X5("Algorithm: {0}.", algorithm));
			if (IsAesAlgorithm())
			{
				_aesCipher = new ReservedPacket(null, new object());
				int keySize = 128;
				// Key size defaults to 128 bits and is raised when the algorithm URI names a
				// larger AES variant.
				if (_Am(AlgorithmUri._Aac(), _n9e))
				{
					keySize = 192;
				}
				if (_Am(AlgorithmUri._Aac(), _MGe))
				{
					keySize = 256;
				}
				_aesCipher._UCC(keySize);
				_aesCipher._d4d(key._itc());
				_aesCipher._BYC(iv._J3E());
				if (IsGcmAlgorithm())
				{
					_aesCipher._b3c(true);
					_aesCipher._wqd(128);
					_aesCipher._0CC(6);
				}
			}
			else if (SignatureAlgorithmBase._hmE(AlgorithmUri._Aac(), _tu))
			{
				_desCipher = new SymmetricSessionKeyPacket(null, new object());
				_desCipher._d4d(key._itc());
				_desCipher._BYC(iv._J3E());
			}
			else
			{
				_defaultCipher = new DefaultCipher(null, new object());
				_defaultCipher._d4d(key._itc());
				_defaultCipher._BYC(iv._J3E());
			}
			// The IV is queued ahead of the ciphertext, so it forms the first bytes of the base64
			// output.
			_pending._B3d(iv._J3E(), iv._MYd());
		}
		public void EncryptText(string text)
		{
			ProcessBlock(StringUtil._D3E(text), false);
		}
		public void EncryptBytes(byte[] data)
		{
			ProcessBlock(data, false);
		}
		public void EncryptStream(StreamHelper input, StreamHelper output, bool writeIv)
		{
			if (IsAesAlgorithm())
			{
				if (writeIv)
				{
					output._Pxd(_aesCipher._zFb());
				}
				_aesCipher._nPe(input);
				_aesCipher._Gac(output);
				_aesCipher._1QC();
				return;
			}
			if (SignatureAlgorithmBase._hmE(AlgorithmUri._Aac(), _tu))
			{
				if (writeIv)
				{
					output._Pxd(_desCipher._zFb());
				}
				_desCipher._nPe(input);
				_desCipher._Gac(output);
				_desCipher._1QC();
				return;
			}
			if (writeIv)
			{
				output._Pxd(_defaultCipher._zFb());
			}
			_defaultCipher._nPe(input);
			_defaultCipher._Gac(output);
			_defaultCipher._1QC();
		}
		public void Finish()
		{
			ProcessBlock(ProcessorBase._RGA, true);
			_V5B("Encrypting finished.");
			_1FA(_X5("Encrypt result: {0}", _logBuffer._Aac()));
			_logBuffer._nyB();
		}
		public string GetResult()
		{
			global::Base64Encoder encoder = new global::Base64Encoder(null, _Pd);
			encoder._XL(1);
			encoder._qXC(_result._J3E());
			encoder._xQB();
			encoder._owB();
			_result._RGc(encoder._6Ye());
			return _result._Aac();
		}
		private void ProcessBlock(byte[] data, bool final)
		{
			byte[] encrypted = null;
			if (IsAesAlgorithm())
			{
				encrypted = _aesCipher._fUe(data, final);
			}
			else if (SignatureAlgorithmBase._hmE(AlgorithmUri._Aac(), _tu))
			{
				encrypted = _desCipher._fUe(data, final);
			}
			else
			{
				encrypted = _defaultCipher._fUe(data, final);
			}
			if (encrypted.Length != 0)
			{
				_pending._X0E(encrypted);
				// Only whole 3-byte groups are encoded mid-stream so no base64 padding appears
				// inside the text; for 10 pending bytes, 9 are encoded and 1 is kept.
				int length = _pending._Xwd() / 3 * 3;
				TextBuffer encoded = new TextBuffer();
				ByteBuffer2 chunk = new ByteBuffer2();
				if (final)
				{
					// On the final block every remaining byte is flushed, padding included.
					length = _pending._Xwd();
				}
				chunk._B3d(_pending._itc(), length);
				encoded._ogD(StringUtil._YEf(StringUtil._TH(chunk._itc(), false)));
				_sDE(_pending, length);
				LogOutput(encoded._Aac());
				// With a target the text goes straight into the XML stream; otherwise it collects
				// in _result for GetResult.
				if (_target != null)
				{
					_target.WriteText(0, encoded._Aac());
					return;
				}
				_result._ENd(encoded._Aac());
			}
		}
		private void LogOutput(string text)
		{
			if (_ItA() != null && _ItA().GetLogLevel() == 3)
			{
				_logBuffer._ENd(text);
			}
		}
		private void GenerateIv(string algorithm, TextBuffer iv)
		{
			int size = 0;
			if (IsAesAlgorithm())
			{
				size = 128;
			}
			// IV size is in bits: 128 for AES, 64 for the 64-bit block ciphers, 96 for GCM, then
			// divided by 8 into bytes.
			if (SignatureAlgorithmBase._hmE(algorithm, _tu) || SignatureAlgorithmBase._hmE(algorithm, _4Ad))
			{
				size = 64;
			}
			if (IsGcmAlgorithm())
			{
				size = 96;
			}
			size /= 8;
			iv._nyB();
			Base64Encoder._1eD(iv, size);
		}
	}
}
