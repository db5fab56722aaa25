/*
 * Encrypts and decrypts JWE content held in a JweParts object, using a content key supplied by the
 * caller. Both directions check the parts and the key length, encode the header, and then use
 * either the GCM path through ReservedPacket or a CBC path with a separate HMAC tag built here.
 * Compression with "DEF" is applied before encryption and undone after decryption. The CBC path
 * splits the key into a MAC half and an encryption half and computes the tag with HashStream,
 * following the JWA AES-CBC-HMAC-SHA2 layout.
 */
using System;
using Ibe200.Database;
using Core;

namespace Ibe200.Database
{
	/// <summary>
	/// These are the pieces of one JWE: the header plus four byte parts. Encrypt fills CipherText
	/// and AuthTag, and it fills Iv when Iv is empty.
	/// </summary>
	internal class JweParts
	{
		public void Reset()
		{
			Algorithm.Reset();
			EncryptedKey._nyB();
			Iv._nyB();
			CipherText._nyB();
			AuthTag._nyB();
		}

		public JweHeader Algorithm = new JweHeader();
		public TextBuffer EncryptedKey = new TextBuffer();
		public TextBuffer Iv = new TextBuffer();
		public TextBuffer CipherText = new TextBuffer();
		public TextBuffer AuthTag = new TextBuffer();
	}

	internal class JweCipher : CloneableBase
	{
		/// The public methods 
		public void Encrypt(byte[] key, byte[] plainText, JweParts parts)
		{
			// Check parameters
			Validate(key, parts, true);

			// Check compression alg
			string zip = parts.Algorithm.GetZip();
			// Compression runs only when the header names a zip algorithm, and it happens before
			// encryption.
			if (!StringUtil._DRA(zip))
			{
				plainText = Compress(zip, plainText);
			}

			// Encode header 
			TextBuffer header = new TextBuffer();
			EncodeHeader(parts.Algorithm, header);
			// The IV is 12 bytes for GCM and 16 otherwise. A supplied IV of any other length is
			// rejected, and an empty one is generated at this size.
			int ivSize = parts.Algorithm.IsGcmEncryption() ? 12 : 16;

			// Check IV.
			if (parts.Iv._MYd() > 0)
			{
				// IV exists
				if (ivSize != parts.Iv._MYd())
				{
					throw new EngineException(117, "Invalid IV.");
				}
			}
			else
			{
				// Does not exist, create it.
				Base64Encoder._1eD(parts.Iv, ivSize);
			}

			// Encrypt
			if (parts.Algorithm.IsGcmEncryption())
			{
				// AES GCM
				ReservedPacket cipher = new ReservedPacket(this, this);
				cipher._0CC(6);
				cipher._d4d(key);
				cipher._BYC(parts.Iv._J3E());
				cipher._PQA(header._J3E());
				cipher._wqd(128);
				cipher._WqA(plainText);
				cipher._1QC();
				parts.CipherText._RGc(cipher._X1B());
				parts.AuthTag._RGc(cipher._zec());
			}
			else if (parts.Algorithm.IsCbcEncryption())
			{
				// AES CBC
				EncryptCbc(key, plainText, header, parts);
			}
			else
			{
				throw new EngineException(103, "Unsupported encryption algorithm.");
			}
		}

		public byte[] Decrypt(byte[] key, JweParts parts)
		{
			byte[] plainText;
			string zip;

			// Validate
			TextBuffer header = new TextBuffer();
			// Validation runs before any decryption, so missing parts or a wrong key length fail
			// with code 101.
			Validate(key, parts, false);
			EncodeHeader(parts.Algorithm, header);

			// Decrypt
			if (parts.Algorithm.IsGcmEncryption())
			{
				// AES GCM
				ReservedPacket cipher = null;
				try
				{
					cipher = new ReservedPacket(this, this);
					cipher._0CC(6);
					cipher._d4d(key);
					cipher._BYC(parts.Iv._J3E());
					cipher._PQA(header._J3E());
					cipher._Eqc(parts.AuthTag._J3E());
					cipher._WqA(parts.CipherText._J3E());
					cipher._5wd();
					plainText = cipher._X1B();
				}
				catch (Exception ex)
				{
					throw new EngineException(115, "Error decrypting: " + EngineException._jNc(ex));
				}
			}
			else if (parts.Algorithm.IsCbcEncryption())
			{
				// AES CBC
				plainText = DecryptCbc(key, parts.Iv._J3E(), parts.CipherText._J3E(), header, parts.AuthTag._J3E());
			}
			else
			{
				throw new EngineException(103, "Unsupported decryption algorithm.");
			}

			// Uncompress 
			zip = parts.Algorithm.GetZip();
			if (zip.Length > 0)
			{
				plainText = Decompress(zip, plainText);
			}
			return plainText;
		}

		/// The private methods
		private void Validate(byte[] key, JweParts parts, bool encrypting)
		{
			// Validate input
			if (!encrypting)
			{
				// When decrypting, direct-key JWEs must have no encrypted key. ECDH-ES may omit
				// it, and every other algorithm must carry one. The IV, cipher text and tag must
				// all be non-empty.
				if (parts.Algorithm.IsDirectKeyAlgorithm())
				{
					if (parts.EncryptedKey._MYd() > 0)
					{
						throw new EngineException(101, "Error validating JWE parameters. The encrypted key should not be present when using direct encryption.");
					}
				}
				else if (!parts.Algorithm.IsEcdhEsKeyAlgorithm() && parts.EncryptedKey._MYd() <= 0)
				{
					throw new EngineException(101, "Error validating JWE parameters. The encrypted key is not present.");
				}
				if (parts.Iv._MYd() <= 0)
				{
					throw new EngineException(101, "Error validating JWE parameters. The IV is not present.");
				}
				if (parts.CipherText._MYd() <= 0)
				{
					throw new EngineException(101, "Error validating JWE parameters. The cipher text is not present.");
				}
				if (parts.AuthTag._MYd() <= 0)
				{
					throw new EngineException(101, "Error validating JWE parameters. The authentication tag is not present.");
				}
			}
			// In both directions the key must be non-null and exactly as long as the header's key
			// size.
			if (key == null || parts.Algorithm.GetKeySize() != key.Length)
			{
				throw new EngineException(101, "Invalid Content Encryption Key (CEK). The size of the key is incorrect or missing.");
			}
		}

		private static void EncodeHeader(JweHeader header, TextBuffer output)
		{
			// Encode
			header._hkE(output);
		}

		private static void EncryptCbc(byte[] key, byte[] plainText, TextBuffer header, JweParts parts)
		{
			// Only 32, 48 and 64 byte keys are accepted. Each splits into two halves of 16, 24 or
			// 32 bytes.
			int keyLength = key == null ? 0 : key.Length;
			switch (keyLength)
			{
			case 32:
			case 48:
			case 64:
				// Initial vector 
				byte[] iv = parts.Iv._J3E();

				// The number of bits in the additional authentical data 
				byte[] aadBits = new byte[8];
				// The header length in bits is written as 8 big-endian bytes. For example, a
				// 100-byte header gives 800, stored as 00 00 00 00 00 00 03 20.
				PutLong((ulong)header._MYd() * 8, aadBits, 0);

				// Get the MAC and encryption keys from the cek 
				byte[] macKey = GetMacKey(key);   // MAC
				byte[] encKey = GetEncryptionKey(key);    // Encryption key

				// Encrypt the plain text
				ReservedPacket cipher = new ReservedPacket(null, new object());
				cipher._4ve(0);
				cipher._0CC(0);
				cipher._BYC(iv);
				cipher._d4d(encKey);
				cipher._WqA(plainText);
				cipher._1QC();
				byte[] cipherText = cipher._X1B();

				// Compute the tag
				int tagSize = keyLength >> 1;
				byte[] tag = ComputeTag(macKey, header._J3E(), iv, cipherText, aadBits, tagSize);
				// The tag is stored with the same tagSize that DecryptCbc compares against.
				parts.AuthTag._q3(tag, tagSize);
				parts.CipherText._RGc(cipherText);
				break;
			default:
				throw new EngineException(106, "Invalid key size.");
			}
		}

		private static byte[] DecryptCbc(byte[] key, byte[] iv, byte[] cipherText, TextBuffer header, byte[] authTag)
		{
			int keyLength = key == null ? 0 : key.Length;
			switch (keyLength)
			{
			case 32:
			case 48:
			case 64:
				// Padding failure, wrong tag length and tag mismatch all clear this flag instead
				// of throwing at once. The tag is computed in every case, and every failure ends
				// in the same error 115.
				bool valid = true;

				// Get the MAC and encryption keys from the cek 
				byte[] macKey = GetMacKey(key);   // MAC
				byte[] encKey = GetEncryptionKey(key);    // Encryption key

				// The number of bits in the additional authentical data 
				byte[] aadBits = new byte[8];
				PutLong((ulong)header._MYd() * 8, aadBits, 0);

				// Decrypt the cipher text
				ReservedPacket cipher = new ReservedPacket(null, new object());
				cipher._4ve(0);
				cipher._0CC(0);
				cipher._BYC(iv);
				cipher._d4d(encKey);
				cipher._WqA(cipherText);
				try
				{
					cipher._5wd();
				}
				catch (EngineException)
				{
					valid = false;
				}

				// Compare the tags
				int tagSize = keyLength >> 1;
				if (authTag.Length != tagSize)
				{
					valid = false;
				}
				byte[] tag = ComputeTag(macKey, header._J3E(), iv, cipherText, aadBits, tagSize);
				// The comparison runs over the whole tag without stopping at the first differing
				// byte.
				for (int i = 0; i < tagSize && i < authTag.Length; i++)
				{
					if (tag[i] != authTag[i])
					{
						valid = false;
					}
				}
				if (valid)
				{
					return cipher._X1B();
				}
				else
				{
					throw new EngineException(115, "Error decrypting: Invalid cipher or tag.");
				}
			default:
				throw new EngineException(106, "Invalid key size.");
			}
		}

		/// <summary>
		/// The MAC key is the first half of the content key and the encryption key is the second
		/// half. A 64-byte key gives two 32-byte keys.
		/// </summary>
		private static byte[] GetMacKey(byte[] key)
		{
			byte[] half = new byte[key.Length >> 1];
			ArrayCopyHelper._0de(key, 0, half, 0, half.Length);
			return half;
		}

		private static byte[] GetEncryptionKey(byte[] key)
		{
			byte[] half = new byte[key.Length >> 1];
			ArrayCopyHelper._0de(key, key.Length >> 1, half, 0, half.Length);
			return half;
		}

		private static byte[] ComputeTag(byte[] macKey, byte[] aad, byte[] iv, byte[] cipherText, byte[] aadBits, int tagSize)
		{
			// The HMAC covers the header bytes, the IV, the cipher text and the 8-byte bit length,
			// in that order. Changing the order changes the tag.
			HashStream hasher = new HashStream(null, new object());

			// Set to the proper HMAC algorithm 
			if (tagSize == 16)
			{
				hasher.SetAlgorithm(HashStream.HmacSha256);
			}
			else if (tagSize == 24)
			{
				hasher.SetAlgorithm(HashStream.HmacSha384);
			}
			else 
			{
				// Only tag size 32 reaches this branch, because a 64-byte key gives tagSize 32, so
				// SHA-512 is used.
				hasher.SetAlgorithm(HashStream.HmacSha512);
			}

			// Use raw output and set the parameters
			hasher.SetEncrypting(false);
			hasher.SetHmacKey(macKey);
			// The first call applies the HMAC key, because a freshly created HMAC starts in the
			// needs-key state.
			hasher.TransformData(aad, false);

			// Process the data
			hasher.TransformData(iv, false);
			hasher.TransformData(cipherText, false);
			return hasher.TransformData(aadBits, true);
		}

		private static byte[] Compress(string algorithm, byte[] data)
		{
			// "DEF" is the only compression name accepted. Any other name throws 102 before any
			// data is touched.
			if (!algorithm.Equals("DEF"))
			{
				throw new EngineException(102, "Unsupported compression algorithm.");
			}

			DeflateCompressor compressor = new DeflateCompressor(null, new object());
			compressor._xFC(DeflateCompressor._NAb);
			compressor._p4B(data);
			compressor._brC();
			return compressor._akD();
		}

		private static byte[] Decompress(string algorithm, byte[] data)
		{
			if (!algorithm.Equals("DEF"))
			{
				throw new EngineException(102, "Unsupported compression algorithm.");
			}

			try
			{
				DeflateCompressor compressor = new DeflateCompressor(null, new object());
				compressor._xFC(DeflateCompressor._NAb);
				compressor._p4B(data);
				compressor._cwc();
				return compressor._akD();
			}
			catch (EngineException ex)
			{
				// Decompression failures are rethrown as code 102 with the inner message.
				throw new EngineException(102, "Cannot decompress plain text: " + ex._WZD());
			}
		}

		private static void PutLong(ulong value, byte[] buffer, int offset)
		{
			// The least significant byte is written at offset plus 7, which gives big-endian order
			// across the 8 bytes.
			for (int i = 7; i >= 0; i--)
			{
				buffer[offset + i] = (byte)(value & 255);
				value >>= 8;
			}
		}
	}
}
