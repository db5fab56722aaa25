using System.IO;
using Core;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Ibe200.Database
{
	/// <summary>
	/// Block cipher of XML Encryption content: the algorithm is the mode the subclass passes
	/// (0 AES, 3 DES, 4 triple DES). CBC with ISO 10126 padding, or GCM (no padding, the tag after
	/// the cipher text) when authenticated. Data goes through Encrypt/Decrypt piece by piece
	/// (final on the last piece), or from an input to an output stream.
	/// </summary>
	internal abstract class ModeStreamBase : ProcessorBase
	{
		public const int AlgorithmAes = 0;
		public const int AlgorithmDes = 3;
		public const int AlgorithmTripleDes = 4;
		/// <summary>Cipher mode value that selects GCM (SetCipherMode).</summary>
		public const int ModeGcm = 6;

		private readonly int algorithm;
		private int keySize;
		private byte[] key;
		private byte[] iv;
		private bool authenticated;
		private int tagLength = 128;
		private int cipherMode;
		private IBufferedCipher cipher;
		private bool cipherForEncryption;
		private StreamHelper input;
		private StreamHelper output;

		protected ModeStreamBase(object owner, object context, int algorithm) : base(context)
		{
			this.algorithm = algorithm;
		}

		public void SetKeySize(int bits)
		{
			keySize = bits;
		}

		public void SetKey(byte[] value)
		{
			key = value;
			// Changing the key, IV, authentication or mode drops the cached cipher, and the next
			// call initialises a new one.
			cipher = null;
		}

		public void SetIv(byte[] value)
		{
			iv = value;
			cipher = null;
		}

		public byte[] GetIv()
		{
			return iv ?? ProcessorBase.EmptyBytes;
		}

		public void SetAuthenticated(bool value)
		{
			authenticated = value;
			cipher = null;
		}

		public void SetTagLength(int bits)
		{
			tagLength = bits;
		}

		public void SetCipherMode(int value)
		{
			cipherMode = value;
			cipher = null;
		}

		public void SetInputStream(StreamHelper stream)
		{
			input = stream;
		}

		public void SetOutputStream(StreamHelper stream)
		{
			output = stream;
		}

		private Org.BouncyCastle.Crypto.IBlockCipher CreateEngine()
		{
			switch (algorithm)
			{
				case AlgorithmAes:
					// The size is checked only for AES, and only when both the key and keySize are
					// set. A 16-byte key with keySize 256 throws (128 ≠ 256), while keySize 0
					// skips the check.
					if (key != null && keySize > 0 && key.Length * 8 != keySize)
					{
						throw new EngineException(ErrorCodeUnsupported, "The key is " + (key.Length * 8) + " bits, the algorithm needs " + keySize + ".");
					}
					return new AesEngine();
				case AlgorithmDes:
					return new DesEngine();
				case AlgorithmTripleDes:
					return new DesEdeEngine();
			}
			throw new EngineException(ErrorCodeUnsupported, "Unsupported cipher: " + algorithm);
		}

		private IBufferedCipher GetCipher(bool forEncryption)
		{
			// The cached cipher is reused only in the same direction. Switching direction
			// mid-message rebuilds it and loses any buffered state.
			if (cipher != null && cipherForEncryption == forEncryption)
			{
				return cipher;
			}
			if (key == null || iv == null)
			{
				throw new EngineException(ErrorCodeUnsupported, "The cipher has no key or initialization vector.");
			}
			Org.BouncyCastle.Crypto.IBlockCipher engine = CreateEngine();
			// tagLength is in bits: 128 means a 16-byte tag, appended on encryption and checked on
			// decryption by DoFinal.
			if (authenticated || cipherMode == ModeGcm)
			{
				cipher = new BufferedAeadBlockCipher(new GcmBlockCipher(engine));
				cipher.Init(forEncryption, new AeadParameters(new KeyParameter(key), tagLength, iv));
			}
			else
			{
				// ISO 10126 padding always adds at least one byte. 20 bytes under AES (16-byte
				// blocks) give 32, and 16 bytes give 32 as well.
				cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(engine), new ISO10126d2Padding());
				cipher.Init(forEncryption, new ParametersWithIV(new KeyParameter(key), iv));
			}
			cipherForEncryption = forEncryption;
			return cipher;
		}

		private byte[] Process(bool forEncryption, byte[] data, bool final)
		{
			IBufferedCipher current = GetCipher(forEncryption);
			try
			{
				// ProcessBytes returns null when less than a block is buffered. Join and the "??"
				// below therefore treat null as empty.
				byte[] result = data == null || data.Length == 0 ? null : current.ProcessBytes(data);
				if (final)
				{
					byte[] last = current.DoFinal();
					// After DoFinal, the next message starts a fresh cipher from the current key
					// and IV.
					cipher = null;
					result = Join(result, last);
				}
				return result ?? ProcessorBase.EmptyBytes;
			}
			catch (CryptoException ex)
			{
				// A CryptoException, such as bad padding or a failed GCM tag check, discards the
				// cipher so the next call starts clean.
				cipher = null;
				throw new EngineException(ex, ErrorCodeUnsupported, (forEncryption ? "Encryption" : "Decryption") + " failed: " + ex.Message);
			}
		}

		private static byte[] Join(byte[] a, byte[] b)
		{
			if (a == null || a.Length == 0)
			{
				return b;
			}
			if (b == null || b.Length == 0)
			{
				return a;
			}
			byte[] all = new byte[a.Length + b.Length];
			a.CopyTo(all, 0);
			b.CopyTo(all, a.Length);
			return all;
		}

		public byte[] Encrypt(byte[] data, bool final)
		{
			return Process(true, data, final);
		}

		public byte[] Decrypt(byte[] data, bool final)
		{
			return Process(false, data, final);
		}

		private void Run(bool forEncryption)
		{
			byte[] buffer = new byte[4096];
			int n;
			while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				// The buffer is copied because it is reused on the next read.
				byte[] piece = Process(forEncryption, StringUtil.CopyRange(buffer, 0, n), false);
				output.Write(piece, 0, piece.Length);
			}
			// The final call, with no data, emits the padding or the GCM tag and any bytes still
			// buffered.
			byte[] last = Process(forEncryption, null, true);
			output.Write(last, 0, last.Length);
		}

		/// <summary>Encrypts all of the input stream to the output stream.</summary>
		public void EncryptStream()
		{
			Run(true);
		}

		/// <summary>Decrypts all of the input stream to the output stream.</summary>
		public void DecryptStream()
		{
			Run(false);
		}
	}
}
