/*
 * Encrypts data with an AES, DES or fallback cipher chosen by algorithm URI, and emits the result
 * as Base64 text. Initialize must run first: it picks and keys the cipher, generates a random IV
 * and queues that IV so the encoded output starts with it. EncryptText and EncryptBytes feed
 * chunks through ProcessBlock. ProcessBlock writes Base64 pieces to the target transform or, with
 * no target, collects them in _result for GetResult. Finish encrypts the final block and flushes
 * the rest. EncryptStream instead hands both streams to the chosen cipher and bypasses the Base64
 * path.
 */
using Core;
namespace Ibe200.Database
{
	internal class CipherEncryptor : SymmetricAlgorithmBase
	{
		private XmlNodeTransformBase _target;
		private SymmetricSessionKeyPacket _desCipher;
		private ReservedPacket _aesCipher;
		private FixedModeStream _defaultCipher;
		/// <summary>
		/// Holds ciphertext bytes not yet encoded. It starts with the IV, and between non-final
		/// blocks it keeps a remainder shorter than 3 bytes.
		/// </summary>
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
			// This is set before GenerateIv because IsAesAlgorithm and IsGcmAlgorithm read
			// AlgorithmUri, not the algorithm argument.
			AlgorithmUri.SetValue(algorithm);
			GenerateIv(algorithm, iv);
			_result.Clear();
			_logBuffer.Clear();
			if (target != null)
			{
				SetStreamState(target.GetStreamState());
			}
			LogDetail("Starting to encrypt data.");
			LogDetail(Format("Algorithm: {0}.", algorithm));
			if (IsAesAlgorithm())
			{
				_aesCipher = new ReservedPacket(null, new object());
				// Only the 192 and 256 CBC URIs raise the key size; every other AES URI keeps 128.
				int keySize = 128;
				if (EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes192CbcUri))
				{
					keySize = 192;
				}
				if (EqualsIgnoreCase(AlgorithmUri.GetValue(), Aes256CbcUri))
				{
					keySize = 256;
				}
				_aesCipher.SetKeySize(keySize);
				_aesCipher.SetKey(key.ToArray());
				_aesCipher.SetIv(iv.GetBytes());
				if (IsGcmAlgorithm())
				{
					_aesCipher.SetAuthenticated(true);
					_aesCipher.SetTagLength(128);
					_aesCipher.SetCipherMode(6);
				}
			}
			else if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
			{
				_desCipher = new SymmetricSessionKeyPacket(null, new object());
				_desCipher.SetKey(key.ToArray());
				_desCipher.SetIv(iv.GetBytes());
			}
			else
			{
				_defaultCipher = new FixedModeStream(null, new object());
				_defaultCipher.SetKey(key.ToArray());
				_defaultCipher.SetIv(iv.GetBytes());
			}
			_pending.Append(iv.GetBytes(), iv.GetLength());
		}
		public void EncryptText(string text)
		{
			ProcessBlock(StringUtil.GetBytes(text), false);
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
					// The IV is written ahead of the ciphertext only on request; with writeIv
					// false the output holds ciphertext only.
					output.Write(_aesCipher.GetIv());
				}
				_aesCipher.SetInputStream(input);
				_aesCipher.SetOutputStream(output);
				_aesCipher.EncryptStream();
				return;
			}
			if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
			{
				if (writeIv)
				{
					output.Write(_desCipher.GetIv());
				}
				_desCipher.SetInputStream(input);
				_desCipher.SetOutputStream(output);
				_desCipher.EncryptStream();
				return;
			}
			if (writeIv)
			{
				output.Write(_defaultCipher.GetIv());
			}
			_defaultCipher.SetInputStream(input);
			_defaultCipher.SetOutputStream(output);
			_defaultCipher.EncryptStream();
		}
		public void Finish()
		{
			// An empty block with final set lets ProcessBlock flush every pending byte whenever
			// the cipher returns output.
			ProcessBlock(ProcessorBase.EmptyBytes, true);
			LogDetail("Encrypting finished.");
			LogDebug(Format("Encrypt result: {0}", _logBuffer.GetValue()));
			_logBuffer.Clear();
		}
		public string GetResult()
		{
			// Re-encodes the bytes of _result and stores the encoded form back in it, so a second
			// call encodes the already encoded text again.
			Base64Encoder encoder = new Base64Encoder(null, syncRoot);
			encoder.SetFormat(1);
			encoder.SetDecodedData(_result.GetBytes());
			encoder.Encode();
			encoder.Flush(true);
			_result.SetBytes(encoder.GetEncodedData());
			return _result.GetValue();
		}
		private void ProcessBlock(byte[] data, bool final)
		{
			byte[] encrypted = null;
			if (IsAesAlgorithm())
			{
				encrypted = _aesCipher.Encrypt(data, final);
			}
			else if (SignatureAlgorithmBase.EqualsIgnoreCase(AlgorithmUri.GetValue(), DesCbcUri))
			{
				encrypted = _desCipher.Encrypt(data, final);
			}
			else
			{
				encrypted = _defaultCipher.Encrypt(data, final);
			}
			if (encrypted.Length != 0)
			{
				_pending.Append(encrypted);
				// Non-final chunks are cut to a multiple of 3 bytes so that each Base64 piece has
				// no padding and the pieces join into one valid string. For example, 20 pending
				// bytes encode 18 of them (24 characters) and keep 2 for the next call.
				int length = _pending.GetLength() / 3 * 3;
				TextBuffer encoded = new TextBuffer();
				ByteBuffer2 chunk = new ByteBuffer2();
				if (final)
				{
					// The last chunk takes everything left, so only it can end in padding.
					length = _pending.GetLength();
				}
				chunk.Append(_pending.ToArray(), length);
				encoded.SetValue(StringUtil.GetString(StringUtil.Base64Encode(chunk.ToArray(), false)));
				RemoveLeading(_pending, length);
				LogOutput(encoded.GetValue());
				// With a target the text goes downstream and _result stays empty.
				if (_target != null)
				{
					_target.WriteText(0, encoded.GetValue());
					return;
				}
				_result.Append(encoded.GetValue());
			}
		}
		private void LogOutput(string text)
		{
			// Encoded output is kept for the Finish log only at log level 3.
			if (GetStreamState() != null && GetStreamState().GetLogLevel() == 3)
			{
				_logBuffer.Append(text);
			}
		}
		private void GenerateIv(string algorithm, TextBuffer iv)
		{
			int size = 0;
			if (IsAesAlgorithm())
			{
				size = 128;
			}
			if (SignatureAlgorithmBase.EqualsIgnoreCase(algorithm, DesCbcUri) || SignatureAlgorithmBase.EqualsIgnoreCase(algorithm, TripleDesCbcUri))
			{
				size = 64;
			}
			// This is checked last so that GCM's 96 bits override the 128 set for AES. After
			// division by 8, GCM gets 12 random bytes, AES-CBC gets 16, and DES and triple DES get
			// 8.
			if (IsGcmAlgorithm())
			{
				size = 96;
			}
			size /= 8;
			iv.Clear();
			Base64Encoder.FillRandom(iv, size);
		}
	}
}
