/*
 * Computes a plain digest or an HMAC over data that is either pushed in pieces through
 * TransformData or read from an input by ProcessStream. CreateHasher builds exactly one of Hasher
 * or keyedHasher from the algorithm code and the provider flags, and it sets the state field.
 * TransformData then drives that state: plain hashes move from ready to done, and HMACs move from
 * needs-key to ready to done. A done object is reinitialized on its next call, so one instance can
 * compute many results in a row. FinalizeOutput switches the last result between raw bytes and
 * Base64Encoder form to match the encoding flag.
 */
using System;
using Core;
using System.IO;
using System.Security.Cryptography;

namespace Ibe200.Database
{
	/// <summary>
	/// Implemented version of the Crypto class, inheriting members and overriding
	/// as necessary.
	/// </summary>
	internal class HashStream : ProcessorBase
	{
		/// <summary>
		/// These are the algorithm codes accepted by SetAlgorithm. The SHA-3 codes 17 to 20 are
		/// contiguous, and TransformData relies on that for its range check.
		/// </summary>
		public const int Sha1 = 0, Sha224 = 1, Sha256 = 2, Sha384 = 3, Sha512 = 4,
		Md2 = 5, Md4 = 6, Md5 = 7, RipeMd160 = 8, Md5Sha1 = 9, HmacMd5 = 10, HmacSha1 = 11, HmacSha224 = 12,
		HmacSha256 = 13, HmacSha384 = 14, HmacSha512 = 15, HmacRipeMd160 = 16, Sha3224 = 17, Sha3256 = 18, Sha3384 = 19,
		Sha3512 = 20, Sha512Trunc224 = 21, Sha512Trunc256 = 22;

		/// <summary>
		/// The state values pair each mode with its phase. CreateHasher passes a literal 3, not one
		/// of these provider constants, when the platform hash is chosen.
		/// </summary>
		private const int StateHashReady = 0, StateMacNeedsKey = 1, StateMacReady = 2, StateMacDone = 3, StateHashDone = 4, ProviderDefault = 1, ProviderFips = 2;

		/// <summary>
		/// The crypto class delegates work to the dotnet cryptography classes.
		/// </summary>
		private int algorithm;
		/// <summary>
		/// After a successful CreateHasher, plain-hash codes set only Hasher and HMAC codes set
		/// only keyedHasher. The other field stays null.
		/// </summary>
		protected internal HashAlgorithm Hasher;
		private KeyedHashAlgorithm keyedHasher;
		/// <summary>
		/// This is null unless the constructor's listener implements IProgressReporter2. In that
		/// case progress and messages are dropped.
		/// </summary>
		protected internal IProgressReporter2 Listener;
		protected internal StreamHelper InputSource;

		/// <summary>
		/// Holds one of the State constants. It decides which hasher TransformData feeds and
		/// whether the HMAC key still has to be applied.
		/// </summary>
		private int state;
		/// <summary>
		/// This is the input size found by OpenInput, or -1 when it could not be read.
		/// AddBytesProcessed uses it to compute the percentage.
		/// </summary>
		private long totalBytes;
		private long bytesProcessed;
		private bool encodeOutput, usePlatformHash, closeInput, closeInputAfterProcessing;
		private int sha3Version;
		/// <summary>
		/// When no InputSource is set, a non-empty Password is opened as a file path by OpenInput
		/// and takes precedence over Key.
		/// </summary>
		protected internal TextBuffer Password = new TextBuffer();
		/// <summary>
		/// When no InputSource is set and Password is empty, these bytes are wrapped in a
		/// MemoryReadStream and hashed.
		/// </summary>
		protected internal ByteBuffer2 Key = new ByteBuffer2();
		private TextBuffer output = new TextBuffer();
		private TextBuffer hmacKey = new TextBuffer();

		public HashStream(object listener, object owner) : base(owner)
		{
			if (listener is IProgressReporter2)
			{
				Listener = (IProgressReporter2)listener;
			}
			// ResetState runs before the flags below are set. It builds a SHA-256 hasher using the
			// FIPS and platform flags as they stand at this point.
			ResetState();
			closeInputAfterProcessing = true;
			sha3Version = 1;
		}

		/// <summary>
		/// Gets or sets the input bytes to be read.
		/// </summary>
		public byte[] GetKey()
		{
			return Key._itc();
		}
		public void SetKey(byte[] value)
		{
			Key._cqe(value);
		}

		/// <summary>
		/// Gets or sets the input file to be read.
		/// </summary>
		public string GetPassword()
		{
			return Password._Aac();
		}
		public void SetPassword(string value)
		{
			Password._ogD(value);
		}

		/// <summary>
		/// Returns the results of the processing.
		/// </summary>
		public byte[] FinalizeOutput()
		{
			// The output is treated as raw only when its length equals the hash size shifted right
			// by 3. For example, a size of 256 expects 32 raw bytes, and any other length counts
			// as already encoded. A second call therefore finds the requested form already in
			// place and changes nothing.
			bool encoded = output._MYd() != GetHashSize() >> 3;
			if (encodeOutput && !encoded)
			{
				// The current bytes are copied out first, because output is cleared before it is
				// refilled in the other form.
				TextBuffer raw = new TextBuffer();
				raw._D1C(output._J3E(), output._MYd());
				output._nyB();
				Base64Encoder._ZnC(raw._J3E(), raw._MYd(), output);
			}
			else if (!encodeOutput && encoded)
			{
				TextBuffer raw = new TextBuffer();
				raw._D1C(output._J3E(), output._MYd());
				output._nyB();
				Base64Encoder._Cz(raw._Aac(), output);
			}
			return output._J3E();
		}

		/// <summary>
		/// Gets or sets the algorithm used for processing.
		/// </summary>
		public void SetAlgorithm(int value)
		{
			// This rebuilds the hasher at once. Any data already fed in is dropped and the state
			// restarts. An unknown code throws 101 and leaves both hashers null.
			algorithm = value;
			CreateHasher();
		}
		public int GetAlgorithm()
		{
			return algorithm;
		}

		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		public void SetHmacKey(byte[] value)
		{
			// The key is read only when TransformData finds the state at needs-key. So it must be
			// set before the first chunk of each HMAC run.
			hmacKey._RGc(value);
		}
		public byte[] GetHmacKey()
		{
			return hmacKey._J3E();
		}

		/// <summary>
		/// Flag indicating whether the output is encoded.
		/// </summary>
		public void SetEncrypting(bool value)
		{
			encodeOutput = value;
		}
		public bool IsEncrypting()
		{
			return encodeOutput;
		}

		/// <summary>
		/// Gets the output size.
		/// </summary>
		public int GetHashSize()
		{
			// Hash states read the size from Hasher. Every HMAC state reads it from keyedHasher.
			if (state == StateHashReady || state == StateHashDone)
			{
				return CipherFactory._rwc(Hasher);
			}
			return CipherFactory._rwc(keyedHasher);
		}

		/// <summary>
		/// Enables the use of standard host functionality.
		/// </summary>
		public void SetUsePlatformHash(bool value)
		{
			// The hasher is rebuilt only when the flag actually changes, so an unchanged call does
			// not drop a digest in progress.
			if (value != usePlatformHash)
			{
				usePlatformHash = value;
				CreateHasher();
			}
		}

		/// <summary>
		/// Processes the alorithm.
		/// </summary>
		public void ProcessStream()
		{
			byte[] buffer = new byte[_fl];
			int count = 0;
			output._nyB();
			OpenInput();
			try
			{
				do
				{
					// Reading stops at the first call that returns zero or less. The buffer length
					// _fl comes from the base class.
					count = InputSource._SKE(buffer);
					if (count > 0)
					{
						TransformData(StringUtil._UGD(buffer, 0, count), false);
					}
					AddBytesProcessed(count);
				} while (count > 0);
				// After the last read, a final call finishes the digest, leaving the result in
				// output for FinalizeOutput.
				TransformData(_RGA, true);
			}
			catch (IOException ex)
			{
				// I/O failures become code 104. The finally block closes the input whether or not
				// reading succeeded.
				throw new EngineException(104, "An I/O exception has occurred: " + EngineException._jNc(ex));
			}
			finally
			{
				CloseInput();
			}
		}

		/// <summary>
		/// Adds the data to be processed to the algorithm. When false is passed as the
		/// final parameter, the data is added without being processed. When a true value
		/// is passed, the data is added and the results are processed and returned.
		/// </summary>
		public byte[] TransformData(byte[] data, bool final)
		{
			// A null array fails here, before any state is touched.
			int length = data.Length;
			// Output is cleared on every call. Only a final call refills it, so intermediate calls
			// return whatever the empty buffer yields.
			output._nyB();
			try
			{
				// Finishing a digest leaves the state done. Starting the next one reinitializes
				// the hasher, and an HMAC returns to needs-key so its key is applied again.
				if (state == StateHashDone)
				{
					Hasher.Initialize();
					state = StateHashReady;
				}
				else if (state == StateMacDone)
				{
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
				}
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
			if (state == StateMacNeedsKey)
			{
				try
				{
					// The HMAC key is applied once per run, on the first call after creation or
					// after a finished result.
					CipherFactory._4OD(keyedHasher, hmacKey._J3E());
				}
				catch (CryptoException ex)
				{
					throw new EngineException(ex);
				}
				state = StateMacReady;
			}
			else if (state == StateHashReady && algorithm <= Sha3512 && algorithm >= Sha3224)
			{
				((ISha3Hash)Hasher)._gID(sha3Version);
			}
			if (final)
			{
				try
				{
					// The final block closes the digest, and _KBC reads its value into output. The
					// state moves to done so the next call starts afresh.
					if (state == StateMacReady)
					{
						keyedHasher.TransformFinalBlock(data, 0, length);
						output._RGc(CipherFactory._KBC(keyedHasher));
						state = StateMacDone;
					}
					else
					{
						Hasher.TransformFinalBlock(data, 0, length);
						output._RGc(CipherFactory._KBC(Hasher));
						state = StateHashDone;
					}
				}
				catch (Exception ex)
				{
					// Any failure while processing is rethrown as EngineException code 0 with the
					// original message.
					throw new EngineException(0, EngineException._jNc(ex));
				}
			}
			else
			{
				try
				{
					if (state == StateMacReady)
					{
						// The output buffer is null because only the running digest matters until
						// the final block.
						keyedHasher.TransformBlock(data, 0, length, null, 0);
					}
					else
					{
						Hasher.TransformBlock(data, 0, length, null, 0);
					}
				}
				catch (Exception ex)
				{
					throw new EngineException(0, EngineException._jNc(ex));
				}
			}
			return output._J3E();
		}

		/// <summary>
		/// Resets all object's properties to their default values.
		/// </summary>
		public void Reset()
		{
			ResetState();
		}

		/// <summary>
		/// Sets the input stream to be read.
		/// </summary>
		public void SetInputSource(StreamHelper source)
		{
			InputSource = source;
		}

		/// <summary>
		/// Each name handled here either returns its current value as text when _ahB is true, or
		/// stores the item's value and returns an empty string. A HashSize item with _ahB false is
		/// not handled as HashSize. It drops through the remaining checks to the base class.
		/// </summary>
		protected internal override string HandleSetting(ConfigItem setting)
		{
			if (setting._Kxc("HashSize") && setting._ahB())
			{
				return GetHashSize() + "";
			}
			if (setting._Kxc("SHA3Version"))
			{
				if (setting._ahB())
				{
					return sha3Version + "";
				}
				sha3Version = setting._6iD();
			}
			else if (setting._Kxc("CloseInputStreamAfterProcessing"))
			{
				if (setting._ahB())
				{
					return closeInputAfterProcessing + "";
				}
				closeInputAfterProcessing = setting._wBB();
			}
			else if (setting._Kxc("UseFIPSCompliantAPI"))
			{
				if (setting._ahB())
				{
					return base.HandleSetting(setting);
				}
				// Only a change from the current _99b value is passed to the base and followed by
				// a rebuild, so the new provider choice applies to the next digest.
				if (_99b != setting._wBB())
				{
					base.HandleSetting(setting);
					CreateHasher();
				}
			}
			else if (setting._Kxc("UsePlatformHash"))
			{
				if (setting._ahB())
				{
					if (!usePlatformHash)
					{
						return "False";
					}
					return "True";
				}
				SetUsePlatformHash(setting._wBB());
			}
			else
			{
				return base.HandleSetting(setting);
			}
			
			return "";
		}

		/// <summary>
		/// Resets all object's properties to their default values.
		/// </summary>
		protected internal virtual void ResetState()
		{
			// Reset restores SHA-256, encoded output, empty keys and buffers, and zero counters.
			// It leaves usePlatformHash, sha3Version and closeInputAfterProcessing as they were.
			algorithm = Sha256;
			CreateHasher();
			hmacKey._nyB();
			Key._YsA();
			Password._nyB();
			output._nyB();
			// CloseInput always clears InputSource, so a source set with SetInputSource does not
			// survive a reset.
			CloseInput();
			totalBytes = 0;
			bytesProcessed = 0;
			state = 0;
			encodeOutput = true;
		}


		/// Configures Crypto to use the current standard settings.
		protected internal virtual void CreateHasher()
		{
			Hasher = null;
			keyedHasher = null;
			// The FIPS flag wins over the platform flag. When neither is set, the default provider
			// is used.
			int provider = ProviderDefault;
			if (_99b)
			{
				provider = ProviderFips;
			}
			else if (usePlatformHash)
			{
				provider = 3;
			}
			try
			{
				switch (algorithm)
				{
				case Sha1:
					Hasher = CipherFactory._srD("sha1", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha224:
					Hasher = CipherFactory._srD("sha224", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha256:
					Hasher = CipherFactory._srD("sha256", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha384:
					Hasher = CipherFactory._srD("sha384", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha512:
					Hasher = CipherFactory._srD("sha512", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha512Trunc224:
					Hasher = CipherFactory._srD("SHA512/224", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha512Trunc256:
					Hasher = CipherFactory._srD("SHA512/256", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Md2:
					Hasher = CipherFactory._srD("md2", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Md4:
					Hasher = CipherFactory._srD("md4", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Md5:
					Hasher = CipherFactory._srD("md5", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case RipeMd160:
					Hasher = CipherFactory._srD("ripemd160", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Md5Sha1:
					Hasher = CipherFactory._srD("md5sha1", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				// The HMAC codes are created through _tOB without a provider, so neither the FIPS
				// nor the platform flag affects them.
				case HmacMd5:
					keyedHasher = CipherFactory._tOB("hmacmd5");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case HmacRipeMd160:
					keyedHasher = CipherFactory._tOB("hmacripemd160");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case HmacSha1:
					keyedHasher = CipherFactory._tOB("hmacsha1");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case HmacSha256:
					keyedHasher = CipherFactory._tOB("hmacsha256");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case HmacSha384:
					keyedHasher = CipherFactory._tOB("hmacsha384");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case HmacSha512:
					keyedHasher = CipherFactory._tOB("hmacsha512");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case HmacSha224:
					keyedHasher = CipherFactory._tOB("hmacsha224");
					keyedHasher.Initialize();
					state = StateMacNeedsKey;
					break;
				
				case Sha3224:
					Hasher = CipherFactory._srD("sha3_224", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha3256:
					Hasher = CipherFactory._srD("sha3_256", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha3384:
					Hasher = CipherFactory._srD("sha3_384", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				case Sha3512:
					Hasher = CipherFactory._srD("sha3_512", provider);
					Hasher.Initialize();
					state = StateHashReady;
					break;
				
				default:
					// The state is set back to hash-ready before throwing. Both hashers remain
					// null, because this EngineException is not caught by the handler below.
					state = StateHashReady;
					throw new EngineException(101, "Unsupported algorithm");
				}
			}
			catch (CryptoException)
			{
				// If a hasher was created but failed during Initialize, the error is reported as
				// an initialization error. If the factory itself failed, the algorithm is reported
				// as unsupported.
				if (Hasher != null || keyedHasher != null)
				{
					throw new EngineException(101, "Initialization error");
				}
				throw new EngineException(101, "Unsupported algorithm");
			}
		}

		/// Initializes the member variables.
		private void OpenInput()
		{
			// Input is chosen in this order: a caller-set InputSource, then a file named by
			// Password, then the bytes in Key.
			totalBytes = bytesProcessed = 0;
			closeInput = false;
			bool fromFile = false;
			if (InputSource == null)
			{
				// Inputs created here are always closed after processing. A caller's source is
				// closed only when closeInputAfterProcessing is true.
				closeInput = true;
				if (Password._MYd() > 0)
				{
					fromFile = true;
					try
					{
						InputSource = new FileInputStream(Password._Aac());
					}
					catch (FileNotFoundException ex)
					{
						throw new EngineException(_6bc, "An I/O exception has occurred: " + EngineException._jNc(ex));
					}
				}
				else
				{
					InputSource = new MemoryReadStream(Key._itc());
				}
			}
			else
			{
				closeInput = closeInputAfterProcessing;
			}
			try
			{
				if (fromFile)
				{
					totalBytes = Base64Encoder._MHD(Password._Aac());
					return;
				}
				totalBytes = InputSource._dZe();
			}
			catch (Exception)
			{
				// Any failure to read the size leaves it at -1, which makes AddBytesProcessed
				// report a percent of -1.
				totalBytes = -1;
			}
		}

		private void CloseInput()
		{
			try
			{
				if (closeInput && InputSource != null)
				{
					InputSource._lH();
				}
			}
			catch (IOException)
			{
				// A failed close is reported as an EngineException with code _HIA.
				throw new EngineException(_HIA, "Error writing data.");
			}
			finally
			{
				// The source reference is dropped even when closing fails, so the next
				// ProcessStream must be given a source again or falls back to Password or Key.
				InputSource = null;
			}
		}

		/// Override for event access.
		public virtual void AddBytesProcessed(long count)
		{
			if (count <= 0)
			{
				return;
			}
			bytesProcessed += count;
			int percent = -1;
			if (totalBytes > 0)
			{
				// For example, 50 bytes out of 200 gives 25. The value is capped at 100 in case
				// more bytes arrive than the size first reported.
				percent = (int)(bytesProcessed * 100 / totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			ReportProgress(bytesProcessed, percent);
		}
		public override void OnMessage(int code, string message)
		{
			if (Listener != null)
			{
				Listener.ReportProgressText(code, message);
			}
		}
		public virtual void ReportProgress(long count, int percent)
		{
			if (Listener != null)
			{
				Listener.ReportProgressCount(count, percent);
			}
		}
	}
}
