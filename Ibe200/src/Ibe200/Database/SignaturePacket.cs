/*
 * Reads, builds, signs and verifies signature packets in two body layouts, version 3 and version
 * 4, and refuses any other version. Getters call ProcessBody before returning a field, and setters
 * call BeginWriting after a change. In version 4, most attributes live in a hashed and an unhashed
 * subpacket list, and FindSubpacket searches both; version 3 keeps the creation time and issuer
 * key id in fields. Signing and verifying both build a digest with ComputeDataHash or
 * ComputeKeyHash. SignHash then stores the first two digest bytes and the signature values, and
 * VerifyHash checks those two bytes before calling PgpHelper.VerifySignature. The hashedLength
 * value recorded by WriteBody or ParseBody decides how much of the encoded body goes into the
 * digest.
 */
using System;
using System.Security.Cryptography;
using Core;
using Ibe200.Database;

namespace Ibe200.Database
{
	internal class SignaturePacket : Packet
	{
		int version;
		int signatureType;
		int publicKeyAlgorithm;
		int hashAlgorithm;
		long creationTime;
		/// <summary>
		/// Position just past the hashed subpacket block. WriteBody sets it from the output
		/// position and ParseBody from the read position; the version 4 digest hashes this many
		/// leading bytes of GetEncoded().
		/// </summary>
		int hashedLength;

		private ObjectList hashedSubpackets = new ObjectList();

		private ObjectList unhashedSubpackets = new ObjectList();

		/// <summary>
		/// First two digest bytes, written just before the signature values. VerifyHash returns
		/// false unless exactly two are stored.
		/// </summary>
		private TextBuffer leftHash = new TextBuffer();

		/// <summary>
		/// Whole signature, or its first half for algorithms 17, 19 and 22 (see SignHash).
		/// WriteBody writes it as an MPI only when it is non-empty.
		/// </summary>
		private TextBuffer signedData1 = new TextBuffer();

		/// <summary>
		/// Second half of a split signature for algorithms 17, 19 and 22; the default branch of
		/// SignHash does not fill it.
		/// </summary>
		private TextBuffer signedData2 = new TextBuffer();

		/// <summary>
		/// Issuer key id for the version 3 layout, which WriteBody writes inline. SetIssuerKeyId
		/// also keeps it in step with the tag 16 subpacket.
		/// </summary>
		private TextBuffer issuerKeyId = new TextBuffer();

		public SignaturePacket()
		{
			SetTag(2);

			// A new packet is version 4, type 0, public-key algorithm 1 and hash algorithm 2,
			// stamped with the current time; Sign and the SignKey methods replace the version.
			version = 4;
			signatureType = 0;
			publicKeyAlgorithm = 1;
			hashAlgorithm = 2;
			hashedLength = 0;
			creationTime = PgpHelper.GetCurrentTimestamp();
		}

		public int GetVersion()
		{
			ProcessBody();
			return version;
		}

		public void SetVersion(int value)
		{
			if (version != value)
			{
				// Rejects anything other than 3 or 4 before assigning, so version always holds a
				// value WriteBody and the hash methods accept.
				CheckVersion(value);
				version = value;
				// Only a change down to version 3 or below touches the format flag; a change back
				// to 4 leaves it as it was.
				if (version <= 3)
				{
					SetNewFormat(false);
				}
				BeginWriting();
			}
		}

		public int GetSignatureType()
		{
			ProcessBody();
			return signatureType;
		}

		public void SetSignatureType(int value)
		{
			if (signatureType != value)
			{
				signatureType = value;
				BeginWriting();
			}
		}

		public int GetPublicKeyAlgorithm()
		{
			ProcessBody();
			return publicKeyAlgorithm;
		}

		public void SetPublicKeyAlgorithm(int value)
		{
			if (publicKeyAlgorithm != value)
			{
				publicKeyAlgorithm = value;
				BeginWriting();
			}
		}

		public int GetHashAlgorithm()
		{
			ProcessBody();
			return hashAlgorithm;
		}

		public void SetHashAlgorithm(int value)
		{
			if (hashAlgorithm != value)
			{
				hashAlgorithm = value;
				BeginWriting();
			}
		}

		public ObjectList HashedSubpackets()
		{
			ProcessBody();
			return hashedSubpackets;
		}

		public ObjectList UnhashedSubpackets()
		{
			ProcessBody();
			return unhashedSubpackets;
		}

		public byte[] GetLeftHash()
		{
			ProcessBody();
			return leftHash._J3E();
		}

		public int GetLeftHashLength()
		{
			ProcessBody();
			return leftHash._MYd();
		}

		public void SetLeftHash(byte[] value, int length)
		{
			leftHash._q3(value, length);
			BeginWriting();
		}

		public byte[] GetSignedData1()
		{
			ProcessBody();
			return signedData1._J3E();
		}

		public int GetSignedData1Length()
		{
			ProcessBody();
			return signedData1._MYd();
		}

		public byte[] GetSignedData2()
		{
			ProcessBody();
			return signedData2._J3E();
		}

		public int GetSignedData2Length()
		{
			ProcessBody();
			return signedData2._MYd();
		}

		public int GetHashedLength()
		{
			ProcessBody();
			// hashedLength is assigned only in ParseBody and WriteBody, so the body is processed
			// and encoded first to make the returned value match the current subpackets.
			GetEncoded();
			return hashedLength;
		}

		public void AddDefaultSubpackets(int keyAlgorithm)
		{
			// The creation time subpacket is added for every keyAlgorithm. The preference,
			// features and key-server entries are added only for 16 through 19 inclusive; with
			// keyAlgorithm 1, only the time is added.
			_6MC creationTimeSubpacket = (_6MC)CreateSubpacket(2, false);
			creationTimeSubpacket.SetTimeValue(PgpHelper.GetCurrentTimestamp());
			hashedSubpackets.Add(creationTimeSubpacket);

			if (keyAlgorithm <= 19 && keyAlgorithm >= 16)
			{
				_MgE symmetricPreferences = (_MgE)CreateSubpacket(11, false);
				symmetricPreferences.SetBytesValue(PgpHelper.GetSymmetricPreferences(), PgpHelper.GetSymmetricPreferenceCount());
				hashedSubpackets.Add(symmetricPreferences);

				_Dnb hashPreferences = (_Dnb)CreateSubpacket(21, false);
				hashPreferences.SetBytesValue(PgpHelper.GetHashPreferences(), PgpHelper.GetHashPreferenceCount());
				hashedSubpackets.Add(hashPreferences);

				_hde compressionPreferences = (_hde)CreateSubpacket(22, false);
				compressionPreferences.SetBytesValue(PgpHelper.GetCompressionPreferences(), PgpHelper.GetCompressionPreferenceCount());
				hashedSubpackets.Add(compressionPreferences);

				_ECf features = (_ECf)CreateSubpacket(30, false);
				byte[] value = new byte[1];
				value[0] = 1;
				features.SetBytesValue(value, 1);
				hashedSubpackets.Add(features);

				_dLb keyServerPreferences = (_dLb)CreateSubpacket(23, false);
				value[0] = 128;
				keyServerPreferences.SetBytesValue(value, 1);
				hashedSubpackets.Add(keyServerPreferences);
			}
		}

		/// <summary>
		/// The caller's hash must already hold the signed data; ComputeDataHash only appends this
		/// packet's trailer and finishes it.
		/// </summary>
		public bool VerifyDataSignature(PublicKeyPacket publicKey, HashAlgorithm hash)
		{
			TextBuffer digest = new TextBuffer();
			ComputeDataHash(hash, digest);
			return VerifyHash(publicKey, digest._J3E(), digest._MYd());
		}

		public bool VerifyKeySignature(PublicKeyPacket publicKey, Packet target)
		{
			TextBuffer digest = new TextBuffer();
			ComputeKeyHash(publicKey, target, digest);
			return VerifyHash(publicKey, digest._J3E(), digest._MYd());
		}

		/// <summary>
		/// The digest covers subjectKey and target, but the check uses signerKey, so one key can
		/// certify another.
		/// </summary>
		public bool VerifyCertification(PublicKeyPacket signerKey, PublicKeyPacket subjectKey, Packet target)
		{
			TextBuffer digest = new TextBuffer();
			ComputeKeyHash(subjectKey, target, digest);
			return VerifyHash(signerKey, digest._J3E(), digest._MYd());
		}

		public void Sign(SecretKeyPacket secretKey, string passphrase, bool useVersion3, HashAlgorithm hash)
		{
			TextBuffer digest = new TextBuffer();
			// The version is set before hashing because the digest trailer differs between version
			// 3 and version 4. SetVersion throws if the secret key reports any version other than
			// 3 or 4.
			if (useVersion3)
			{
				SetVersion(3);
			}
			else
			{
				SetVersion(secretKey.GetVersion());
			}

			ComputeDataHash(hash, digest);
			SignHash(secretKey, passphrase, digest._J3E(), digest._MYd());
		}

		public void SignKey(SecretKeyPacket secretKey, string passphrase, Packet target)
		{
			TextBuffer digest = new TextBuffer();
			SetVersion(secretKey.GetVersion());
			ComputeKeyHash(secretKey, target, digest);
			SignHash(secretKey, passphrase, digest._J3E(), digest._MYd());
		}

		public void SignCertification(SecretKeyPacket secretKey, PublicKeyPacket subjectKey, string passphrase, Packet target)
		{
			TextBuffer digest = new TextBuffer();
			SetVersion(secretKey.GetVersion());
			ComputeKeyHash(subjectKey, target, digest);
			SignHash(secretKey, passphrase, digest._J3E(), digest._MYd());
		}

		public byte[] GetIssuerKeyId()
		{
			// Version 3 takes the inline field. Version 4 takes the first tag 16 subpacket from
			// either list, or ReferenceBase._3dD when none exists.
			if (GetVersion() == 3)
			{
				return issuerKeyId._J3E();
			}

			_G4E issuer = (_G4E)FindSubpacket(16);
			if (issuer != null)
			{
				return issuer.GetKeyIdValue();
			}

			return ReferenceBase._3dD;
		}

		public void SetIssuerKeyId(byte[] keyId, int length)
		{
			_G4E existing = (_G4E)FindSubpacket(16);
			if (existing == null)
			{
				_G4E issuer = (_G4E)CreateSubpacket(16, false);
				issuer.SetKeyIdValue(keyId, length);
				UnhashedSubpackets().Add(issuer);
			}
			else
			{
				existing.SetKeyIdValue(keyId, length);
			}

			issuerKeyId._q3(keyId, length);
			BeginWriting();
		}

		public void SetIssuerFingerprint(byte[] fingerprint, int length)
		{
			_YUC existing = (_YUC)FindSubpacket(33);
			if (existing == null)
			{
				// The fingerprint subpacket is added to the hashed list, so it is covered by the
				// digest only if set before signing; the current version is passed to it on both
				// paths.
				_YUC issuer = (_YUC)CreateSubpacket(33, false);
				issuer._4RB(GetVersion());
				issuer._Ef(fingerprint, length);
				HashedSubpackets().Add(issuer);
			}
			else
			{
				existing._4RB(GetVersion());
				existing._Ef(fingerprint, length);
			}

			BeginWriting();
		}

		public void SetEmbeddedSignature(byte[] signature, int length)
		{
			_MPc existing = (_MPc)FindSubpacket(32);
			if (existing == null)
			{
				_MPc embedded = (_MPc)CreateSubpacket(32, false);
				embedded.SetBytesValue(signature, length);
				UnhashedSubpackets().Add(embedded);
			}
			else
			{
				existing.SetBytesValue(signature, length);
			}

			BeginWriting();
		}

		public long GetCreationTime()
		{
			if (GetVersion() == 3)
			{
				return creationTime;
			}

			_6MC subpacket = (_6MC)FindSubpacket(2);
			if (subpacket != null)
			{
				return subpacket.GetTimeValue();
			}

			return 0L;
		}

		public uint GetKeyExpirationTime()
		{
			if (GetVersion() == 3)
			{
				return 0u;
			}

			_qYb subpacket = (_qYb)FindSubpacket(9);
			if (subpacket != null)
			{
				return subpacket.GetTimeSecondsValue();
			}

			return 0u;
		}

		public void SetKeyExpirationTime(uint seconds)
		{
			_qYb existing = (_qYb)FindSubpacket(9);
			// A zero value never creates the subpacket. An existing one is overwritten even with
			// zero, and GetKeyExpirationTime then returns 0, the same as when the subpacket is
			// absent.
			if (existing == null && seconds != 0L)
			{
				_qYb expiration = (_qYb)CreateSubpacket(9, false);
				expiration.SetTimeSecondsValue(seconds);
				HashedSubpackets().Add(expiration);
			}
			else if (existing != null)
			{
				existing.SetTimeSecondsValue(seconds);
			}

			BeginWriting();
		}

		public bool HasKeyFlags()
		{
			if (GetVersion() == 3)
			{
				return false;
			}

			return FindSubpacket(27) != null;
		}

		public int GetKeyFlags()
		{
			if (GetVersion() == 3)
			{
				// Version 3, or a version 4 packet with no tag 27 subpacket, reports 15. Otherwise
				// only the first byte of the subpacket value is returned, as 0 to 255.
				return 15;
			}

			_UNC subpacket = (_UNC)FindSubpacket(27);
			if (subpacket == null)
			{
				return 15;
			}

			return subpacket.GetBytesValue()[0] & 0xFF;
		}

		public int GetFeatures()
		{
			// Unlike the other readers, this does not check for version 3 and searches the lists
			// directly.
			_ECf subpacket = (_ECf)FindSubpacket(30);
			if (subpacket == null)
			{
				return 0;
			}

			return subpacket.GetBytesValue()[0] & 0xFF;
		}

		public void SetKeyFlags(int flags)
		{
			byte[] value = new byte[1];
			value[0] = (byte)(flags & 0xFF);
			_UNC existing = (_UNC)FindSubpacket(27);
			if (existing == null)
			{
				_UNC keyFlags = (_UNC)CreateSubpacket(27, false);
				keyFlags.SetBytesValue(value, 1);
				HashedSubpackets().Add(keyFlags);
			}
			else
			{
				existing.SetBytesValue(value, 1);
			}

			BeginWriting();
		}

		public byte[] GetRevocationKey()
		{
			if (GetVersion() == 3)
			{
				return ReferenceBase._3dD;
			}

			RevocationKeySubpacket subpacket = (RevocationKeySubpacket)FindSubpacket(12);
			if (subpacket != null)
			{
				return subpacket.GetFingerprint();
			}

			return ReferenceBase._3dD;
		}

		public void SetRevocationKey(byte[] fingerprint, int length)
		{
			RevocationKeySubpacket existing = (RevocationKeySubpacket)FindSubpacket(12);
			if (existing == null)
			{
				RevocationKeySubpacket revocationKey = (RevocationKeySubpacket)CreateSubpacket(12, false);
				revocationKey.SetFingerprint(fingerprint, length);
				HashedSubpackets().Add(revocationKey);
			}
			else
			{
				existing.SetFingerprint(fingerprint, length);
			}

			BeginWriting();
		}

		public bool IsSensitiveRevocationKey()
		{
			if (GetVersion() == 3)
			{
				return false;
			}

			RevocationKeySubpacket subpacket = (RevocationKeySubpacket)FindSubpacket(12);
			return subpacket != null && subpacket.IsSensitive();
		}

		public void SetSensitiveRevocationKey(bool sensitive)
		{
			RevocationKeySubpacket existing = (RevocationKeySubpacket)FindSubpacket(12);
			if (existing == null)
			{
				RevocationKeySubpacket revocationKey = (RevocationKeySubpacket)CreateSubpacket(12, false);
				revocationKey.SetSensitive(sensitive);
				HashedSubpackets().Add(revocationKey);
			}
			else
			{
				existing.SetSensitive(sensitive);
			}

			BeginWriting();
		}

		public bool IsExportable()
		{
			if (GetVersion() == 3)
			{
				return true;
			}

			_7Ic subpacket = (_7Ic)FindSubpacket(7);
			return subpacket == null || subpacket.GetBoolValue();
		}

		public void SetExportable(bool exportable)
		{
			_7Ic existing = (_7Ic)FindSubpacket(7);
			if (existing == null)
			{
				if (!exportable)
				{
					_7Ic exportableSubpacket = (_7Ic)CreateSubpacket(7, false);
					exportableSubpacket.SetBoolValue(exportable);
					HashedSubpackets().Add(exportableSubpacket);
				}
			}
			else
			{
				existing.SetBoolValue(exportable);
			}

			BeginWriting();
		}

		public int GetReasonCode()
		{
			if (GetVersion() == 3)
			{
				return 0;
			}

			_Ede subpacket = (_Ede)FindSubpacket(29);
			if (subpacket != null)
			{
				return subpacket._jvd();
			}

			return 0;
		}

		public void SetReasonCode(int code)
		{
			// Reason code and reason text share one tag 29 subpacket, so setting either creates it
			// when missing and leaves the other part as the new subpacket holds it.
			_Ede existing = (_Ede)FindSubpacket(29);
			if (existing == null)
			{
				_Ede reason = (_Ede)CreateSubpacket(29, false);
				reason._4WC(code);
				HashedSubpackets().Add(reason);
			}
			else
			{
				existing._4WC(code);
			}

			BeginWriting();
		}

		public string GetReasonText()
		{
			if (GetVersion() == 3)
			{
				return "";
			}

			_Ede subpacket = (_Ede)FindSubpacket(29);
			if (subpacket != null)
			{
				return subpacket._fVE();
			}

			return "";
		}

		public void SetReasonText(string text)
		{
			_Ede existing = (_Ede)FindSubpacket(29);
			if (existing == null)
			{
				_Ede reason = (_Ede)CreateSubpacket(29, false);
				reason._1n(text);
				HashedSubpackets().Add(reason);
			}
			else
			{
				existing._1n(text);
			}

			BeginWriting();
		}

		public void WritePreferredSymmetricAlgorithms(TextBuffer output)
		{
			// Version 3 packets, and version 4 packets without tag 11, fall back to the first 8
			// entries of OpenPgpConstants.SymmetricAlgorithmIds. The hash and compression writers
			// below do the same with 7 and 4 entries.
			if (GetVersion() == 3)
			{
				output._D1C(OpenPgpConstants.SymmetricAlgorithmIds, 8);
				return;
			}

			_MgE subpacket = (_MgE)FindSubpacket(11);
			if (subpacket == null)
			{
				output._D1C(OpenPgpConstants.SymmetricAlgorithmIds, 8);
			}
			else
			{
				output._D1C(subpacket.GetBytesValue(), subpacket.GetBytesLength());
			}
		}

		public void WritePreferredHashAlgorithms(TextBuffer output)
		{
			if (GetVersion() == 3)
			{
				output._D1C(OpenPgpConstants.HashAlgorithmIds, 7);
				return;
			}

			_Dnb subpacket = (_Dnb)FindSubpacket(21);
			if (subpacket == null)
			{
				output._D1C(OpenPgpConstants.HashAlgorithmIds, 7);
			}
			else
			{
				output._D1C(subpacket.GetBytesValue(), subpacket.GetBytesLength());
			}
		}

		public void WritePreferredCompressionAlgorithms(TextBuffer output)
		{
			if (GetVersion() == 3)
			{
				output._D1C(OpenPgpConstants.CompressionAlgorithmIds, 4);
				return;
			}

			_hde subpacket = (_hde)FindSubpacket(22);
			if (subpacket == null)
			{
				output._D1C(OpenPgpConstants.CompressionAlgorithmIds, 4);
			}
			else
			{
				output._D1C(subpacket.GetBytesValue(), subpacket.GetBytesLength());
			}
		}

		private void CheckVersion(int value)
		{
			if (value != 3 && value != 4)
			{
				TextBuffer message = new TextBuffer();
				message._ogD("Do not support version ");
				message._NvB(value);
				message._ENd("  signature packet");
				throw new EngineException(108, message._Aac());
			}
		}

		/// <summary>
		/// The hashed list is searched before the unhashed one, so a tag present in both resolves
		/// to the signed copy.
		/// </summary>
		private Packet FindSubpacket(int tag)
		{
			// Going through the accessors runs ProcessBody, so a packet read from bytes has its
			// lists filled before the search. Only the first subpacket with a matching tag is
			// returned, and null when neither list has one.
			ObjectList subpackets = HashedSubpackets();
			for (int i = 0; i < subpackets._zNE(); i++)
			{
				Packet subpacket = (Packet)subpackets._ikd(i);
				if (subpacket.GetTag() == tag)
				{
					return subpacket;
				}
			}

			subpackets = UnhashedSubpackets();
			for (int j = 0; j < subpackets._zNE(); j++)
			{
				Packet subpacket = (Packet)subpackets._ikd(j);
				if (subpacket.GetTag() == tag)
				{
					return subpacket;
				}
			}

			return null;
		}

		private bool VerifyHash(PublicKeyPacket publicKey, byte[] hash, int hashLength)
		{
			CheckVersion(GetVersion());
			// Cheap rejection before any public-key work: the digest needs at least two bytes, and
			// its first two must equal the stored leftHash.
			if (hashLength < 2 || GetLeftHashLength() != 2)
			{
				return false;
			}

			if (hash[0] != GetLeftHash()[0] || hash[1] != GetLeftHash()[1])
			{
				return false;
			}

			// The hash algorithm id stored in this packet selects the name passed to the verifier,
			// so it must match the algorithm that produced the digest.
			return PgpHelper.VerifySignature(publicKey.GetPublicKey(), GetSignedData1(), GetSignedData1Length(), GetSignedData2(), GetSignedData2Length(), hash, hashLength, PgpHelper.GetHashAlgorithmName(GetHashAlgorithm()));
		}

		private void SignHash(SecretKeyPacket secretKey, string passphrase, byte[] hash, int hashLength)
		{
			CheckVersion(GetVersion());
			// The left hash is stored before the key material is fetched, so it is already
			// replaced when a CryptoException becomes EngineException 120.
			SetLeftHash(hash, 2);
			try
			{
				object key = secretKey.GetKeyMaterial(passphrase);
				int algorithm = GetPublicKeyAlgorithm();
				TextBuffer signature = new TextBuffer();
				PgpHelper.ComputeSignature(key, hash, hashLength, PgpHelper.GetHashAlgorithmName(GetHashAlgorithm()), signature);
				switch (algorithm)
				{
					case 17:
					case 19:
					case 22:
						{
							// For algorithms 17, 19 and 22 the signature is split into two values.
							// For example, a 64-byte result gives 32 and 32, and a 41-byte result
							// gives half = 20, so 20 and 21 bytes.
							int half = signature._MYd() / 2;
							signedData1._q3(signature._J3E(), half);
							signedData2._q3(signature._MrE(half), signature._MYd() - half);
							break;
						}
					default:
						signedData1._q3(signature._J3E(), signature._MYd());
						signedData2._nyB();
						break;
				}
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex, 120, PgpHelper.GetErrorDescription(120));
			}

			// The issuer key id is recorded only after signing succeeds.
			TextBuffer keyId = new TextBuffer();
			secretKey.GetKeyId(keyId);
			SetIssuerKeyId(keyId._J3E(), keyId._MYd());
		}

		private void ComputeDataHash(HashAlgorithm hash, TextBuffer result)
		{
			// Hashing needs the caller's hash object, already fed with the signed data; a null
			// hash gives EngineException 508.
			if (hash == null)
			{
				throw new EngineException(508, "hash is null, should not happen!");
			}

			CheckVersion(GetVersion());
			byte[] trailer = new byte[2];
			try
			{
				TextBuffer buffer = new TextBuffer();
				if (GetVersion() == 4)
				{
					// For version 4, the hash covers the first hashedLength bytes of the encoded
					// body, then bytes 4 and 255, then the hashed length as a 4-byte number. With
					// hashedLength 30, those last four bytes are 00 00 00 1E. Version 3 instead
					// ends with the one-byte signature type and the creation time.
					trailer[0] = 4;
					trailer[1] = 255;
					PgpHelper.UpdateHashRange(hash, GetEncoded(), 0, GetHashedLength());
					PgpHelper.UpdateHash(hash, trailer, 2);
					Packet.WriteNumber(buffer, GetHashedLength(), 4);
				}
				else if (GetVersion() == 3)
				{
					Packet.WriteNumber(buffer, GetSignatureType(), 1);
					Packet.WriteTimestamp(buffer, GetCreationTime());
				}

				PgpHelper.FinalizeHash(hash, buffer._J3E(), buffer._MYd());
				PgpHelper.AppendHashResult(hash, result);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		private void ComputeKeyHash(PublicKeyPacket publicKey, Packet target, TextBuffer result)
		{
			CheckVersion(GetVersion());
			Packet packet = target;
			TextBuffer buffer = new TextBuffer();
			try
			{
				int[] allowedTypes = new int[5];
				byte[] header = new byte[2];
				// Unlike ComputeDataHash, this builds its own hash object from the packet's hash
				// algorithm id.
				HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(GetHashAlgorithm());
				// Every target except tag 11 starts with the key: prefix byte 153, the key body
				// length in 2 bytes, then that many body bytes. Only header[0] is hashed here.
				if (packet.GetTag() != 11)
				{
					header[0] = 153;
					PgpHelper.UpdateHash(hash, header, 1);
					buffer._nyB();
					Packet.WriteNumber(buffer, publicKey.GetBodyLength(), 2);
					PgpHelper.UpdateHash(hash, buffer._J3E(), buffer._MYd());
					PgpHelper.UpdateHash(hash, publicKey.GetEncoded(), publicKey.GetBodyLength());
				}

				// Tag 13 targets accept signature types 16 to 19. Version 4 adds prefix byte 180
				// and the target's 4-byte length before the target bytes; version 3 hashes the
				// target bytes alone.
				if (packet.GetTag() == 13)
				{
					allowedTypes[0] = 16;
					allowedTypes[1] = 17;
					allowedTypes[2] = 18;
					allowedTypes[3] = 19;
					header[0] = 180;
					CheckSignatureType(allowedTypes, 4);
					if (GetVersion() == 4)
					{
						PgpHelper.UpdateHash(hash, header, 1);
						buffer._nyB();
						Packet.WriteNumber(buffer, packet.GetEncodedLength(), 4);
						PgpHelper.UpdateHash(hash, buffer._J3E(), buffer._MYd());
					}

					PgpHelper.UpdateHash(hash, packet.GetEncoded(), packet.GetEncodedLength());
				}
				else if (packet.GetTag() == 6 || packet.GetTag() == 14 || packet.GetTag() == 5 || packet.GetTag() == 7)
				{
					allowedTypes[0] = 24;
					allowedTypes[1] = 25;
					allowedTypes[2] = 40;
					allowedTypes[3] = 32;
					allowedTypes[4] = 31;
					CheckSignatureType(allowedTypes, 5);
					// Of the five types accepted for tags 6, 14, 5 and 7, only 24, 25 and 40 add a
					// second key. For them the target must be a PublicKeyPacket, or the cast
					// throws; types 32 and 31 hash the key alone.
					if (GetSignatureType() == 24 || GetSignatureType() == 25 || GetSignatureType() == 40)
					{
						header[0] = 153;
						PublicKeyPacket subkey = (PublicKeyPacket)packet;
						PgpHelper.UpdateHash(hash, header, 1);
						buffer._nyB();
						Packet.WriteNumber(buffer, subkey.GetBodyLength(), 2);
						PgpHelper.UpdateHash(hash, buffer._J3E(), buffer._MYd());
						PgpHelper.UpdateHash(hash, subkey.GetEncoded(), subkey.GetBodyLength());
					}
				}
				else
				{
					if (packet.GetTag() != 11)
					{
						throw new EngineException(112, "Unsupported signature type.");
					}

					// Tag 11 targets accept types 0 and 1 and hash only the literal data, with no
					// key prefix; any other tag is rejected with EngineException 112.
					allowedTypes[0] = 0;
					allowedTypes[1] = 1;
					LiteralDataPacket2 literal = (LiteralDataPacket2)packet;
					CheckSignatureType(allowedTypes, 2);
					PgpHelper.UpdateHash(hash, literal.GetData(), literal.GetDataLength());
				}

				// Same trailer as ComputeDataHash. header[1] is set to 255 here because the
				// earlier branches only ever hashed header[0].
				if (GetVersion() == 4)
				{
					header[0] = 4;
					header[1] = 255;
					PgpHelper.UpdateHash(hash, GetEncoded(), GetHashedLength());
					PgpHelper.UpdateHash(hash, header, 2);
					buffer._nyB();
					Packet.WriteNumber(buffer, GetHashedLength(), 4);
				}
				else if (GetVersion() == 3)
				{
					buffer._nyB();
					Packet.WriteNumber(buffer, GetSignatureType(), 1);
					Packet.WriteTimestamp(buffer, GetCreationTime());
				}

				PgpHelper.FinalizeHash(hash, buffer._J3E(), buffer._MYd());
				PgpHelper.AppendHashResult(hash, result);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex);
			}
		}

		private void CheckSignatureType(int[] allowedTypes, int count)
		{
			// Only the first count entries of allowedTypes are compared; a null array or no match
			// throws EngineException 111.
			if (allowedTypes != null)
			{
				for (int i = 0; i < count; i++)
				{
					if (GetSignatureType() == allowedTypes[i])
					{
						return;
					}
				}
			}
			throw new EngineException(111, "Unexpected signature type.");
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			CheckVersion(version);
			Packet.WriteNumber(output, version, 1);
			// Version 3 layout: version, the fixed byte 5, type, creation time and key id, then
			// the two algorithms. Version 4 layout: version, type, algorithms, then the hashed and
			// unhashed subpacket blocks.
			if (version == 3)
			{
				Packet.WriteNumber(output, 5, 1);
			}

			Packet.WriteNumber(output, signatureType, 1);
			if (version == 3)
			{
				Packet.WriteTimestamp(output, creationTime);
				Packet.WriteKeyId(output, issuerKeyId._J3E(), issuerKeyId._MYd());
			}

			Packet.WriteNumber(output, publicKeyAlgorithm, 1);
			Packet.WriteNumber(output, hashAlgorithm, 1);
			if (version == 4)
			{
				WriteSubpackets(output, hashedSubpackets);
				// Recorded between the two blocks, so the unhashed subpackets fall outside the
				// digest prefix.
				hashedLength = output._MYd();
				WriteSubpackets(output, unhashedSubpackets);
			}

			output._D1C(leftHash._J3E(), leftHash._MYd());
			// Empty signature values are left out, so an unsigned packet ends after the two
			// left-hash bytes.
			if (signedData1._MYd() > 0)
			{
				Packet.WriteMpi(output, signedData1._J3E(), signedData1._MYd());
			}

			if (signedData2._MYd() > 0)
			{
				Packet.WriteMpi(output, signedData2._J3E(), signedData2._MYd());
			}
		}

		protected internal override void ParseBody()
		{
			version = ReadNumber(1);
			CheckVersion(version);
			// A version 3 body must carry byte 5 in its second position; anything else throws
			// EngineException 105.
			if (version == 3 && ReadNumber(1) != 5)
			{
				throw new EngineException(105, "Unexpected data.");
			}

			signatureType = ReadNumber(1);
			if (version == 3)
			{
				creationTime = ReadTimestamp();
				issuerKeyId._nyB();
				AppendKeyId(issuerKeyId);
			}

			publicKeyAlgorithm = ReadNumber(1);
			hashAlgorithm = ReadNumber(1);
			if (version == 4)
			{
				// The lists are cleared before reading, so parsing the same packet again does not
				// duplicate subpackets.
				hashedSubpackets.Clear();
				ReadSubpackets(hashedSubpackets);
				hashedLength = GetReadPosition();
				unhashedSubpackets.Clear();
				ReadSubpackets(unhashedSubpackets);
			}

			leftHash._nyB();
			AppendBytes(leftHash, 2);
			signedData1._nyB();
			// Signature values are optional; each is read only while data remains, so an unsigned
			// packet leaves both empty.
			if (HasMoreData())
			{
				ReadMpiTrimmed(signedData1);
			}

			signedData2._nyB();
			if (HasMoreData())
			{
				ReadMpiTrimmed(signedData2);
			}
		}

		private void ReadSubpackets(ObjectList subpackets)
		{
			EnsureAvailable(2);
			// The block starts with a 2-byte total length, and every subpacket must fit inside it.
			int totalLength = ReadNumber(2);
			if (totalLength > 0)
			{
				EnsureAvailable(totalLength);
				int end = ReadPosition + totalLength;
				while (ReadPosition < end)
				{
					int length = GetEncoded()[ReadPosition++] & 0xFF;
					// First bytes below 192, and also 224 to 254, are used as the length directly.
					// 192 to 223 begins a two-byte length, for example C1 05 gives ((193 - 192) <<
					// 8) + 5 + 192 = 453. 255 is followed by a 4-byte big-endian length.
					if (length >= 192 && length <= 223)
					{
						if (ReadPosition >= end)
						{
							throw new EngineException(105, "Unexpected data.");
						}
						length = (length - 192 << 8) + (GetEncoded()[ReadPosition++] & 0xFF) + 192;
					}
					else if (length == 255)
					{
						if (end - ReadPosition < 4)
						{
							throw new EngineException(105, "Unexpected data.");
						}
						length = PgpHelper.ReadBigEndianValue(GetEncoded(), ReadPosition, 4);
						ReadPosition += 4;
					}

					// The length counts the tag byte too, so it must be at least 1 and must not
					// pass the block end.
					if (length < 1 || length > end - ReadPosition)
					{
						throw new EngineException(105, "Unexpected data.");
					}

					byte tag = GetEncoded()[ReadPosition++];
					// The low 7 bits of the tag byte select the subpacket class, and bit 7 is
					// passed as the critical flag; the body length excludes the tag byte.
					Packet subpacket = CreateSubpacket(tag & 0x7F, PgpHelper.IsBitSet(tag, 7));
					length--;
					subpacket.FillBody(StringUtil._UGD(GetEncoded(), ReadPosition, length), length);
					ReadPosition += length;
					subpackets.Add(subpacket);
				}
			}
		}

		private static void WriteSubpackets(TextBuffer output, ObjectList subpackets)
		{
			TextBuffer encoded = new TextBuffer();
			TextBuffer body = new TextBuffer();

			for (int i = 0; subpackets != null && i < subpackets._zNE(); i++)
			{
				Packet subpacket = (Packet)subpackets._ikd(i);
				// Only entries whose IsSubpacket() is true may be written; any other entry throws
				// EngineException 106.
				if (!subpacket.IsSubpacket())
				{
					throw new EngineException(106, PgpHelper.GetErrorDescription(106));
				}

				body._q3(subpacket.GetEncoded(), subpacket.GetEncodedLength());
				// The encoded length includes the tag byte. Above 8383 the writer uses byte 255
				// and 4 bytes; 192 to 8383 use two bytes; smaller lengths use one. For example,
				// 453 gives offset 261 and bytes 193, 5, and 8383 gives 223, 255, the largest
				// two-byte form ParseBody's reader accepts.
				int length = body._MYd() + 1;
				if (length > 8383)
				{
					encoded._sge(byte.MaxValue);
					PgpHelper.AppendBigEndianValue(encoded, length, 4);
				}
				else if (length >= 192)
				{
					int offset = length - 192;
					encoded._sge((byte)((offset >> 8) + 192));
					encoded._sge((byte)(offset & 0xFF));
				}
				else
				{
					encoded._sge((byte)(length & 0xFF));
				}

				byte tag = (byte)(subpacket.GetTag() & 0xFF);
				if (subpacket.IsCritical())
				{
					tag |= 128;
				}

				encoded._sge(tag);
				encoded._D1C(body._J3E(), body._MYd());
			}

			// The total is written in 2 bytes, so the combined encoded subpackets must fit that
			// field.
			Packet.WriteNumber(output, encoded._MYd(), 2);
			output._D1C(encoded._J3E(), encoded._MYd());
		}

		private static Packet CreateSubpacket(int tag, bool critical)
		{
			// The critical argument is used only for unknown tags, which become a generic Packet;
			// known tags get their class with the constructor's default flag.
			switch (tag)
			{
				case 2:
					return new _6MC();
				case 3:
					return new _qd();
				case 4:
					return new _c3A();
				case 5:
					return new TrustSubpacket();
				case 6:
					return new _e5C();
				case 7:
					return new _7Ic();
				case 9:
					return new _qYb();
				case 10:
					return new _Dde();
				case 11:
					return new _MgE();
				case 12:
					return new RevocationKeySubpacket();
				case 16:
					return new _G4E();
				case 20:
					return new _VzD();
				case 21:
					return new _Dnb();
				case 22:
					return new _hde();
				case 23:
					return new _dLb();
				case 24:
					return new _mPE();
				case 25:
					return new _6Jd();
				case 26:
					return new _45c();
				case 27:
					return new _UNC();
				case 28:
					return new _v2C();
				case 29:
					return new _Ede();
				case 30:
					return new _ECf();
				case 31:
					return new _eRA();
				case 32:
					return new _MPc();
				case 33:
					return new _YUC();
				default:
					{
						Packet packet = new Packet();
						packet.SetSubpacketTag(tag, critical);
						return packet;
					}
			}
		}

		public override string ToString()
		{
			base.ToString();
			DisplayBuffer._ENd("\r\n\tVersion: ");
			DisplayBuffer._NvB(GetVersion());
			DisplayBuffer._ENd("\r\n\tSignature Type: ");
			DisplayBuffer._NvB(GetSignatureType());
			DisplayBuffer._ENd(", ");
			DisplayBuffer._ENd(PgpHelper.GetSignatureTypeDescription(GetSignatureType()));
			DisplayBuffer._ENd("\r\n\tPublic-key Algorithm: ");
			DisplayBuffer._ENd(PgpHelper.GetPublicKeyAlgorithmName(GetPublicKeyAlgorithm()));
			DisplayBuffer._ENd("\r\n\tHash Algorithm: ");
			DisplayBuffer._ENd(PgpHelper.GetHashAlgorithmName(GetHashAlgorithm()));
			// Version 4 lists both subpacket blocks, while version 3 prints its inline creation
			// time and 8-byte issuer key id.
			if (GetVersion() == 4)
			{
				Packet.WriteNamedPackets("Hashed Subpacket", HashedSubpackets(), DisplayBuffer);
				Packet.WriteNamedPackets("Unhashed Subpacket", UnhashedSubpackets(), DisplayBuffer);
			}
			else if (GetVersion() == 3)
			{
				DisplayBuffer._ENd("\r\n\tCreation Time: ");
				PgpHelper.AppendFormattedTime(GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", DisplayBuffer);
				DisplayBuffer._ENd("\r\n\tIssuer KeyId: ");
				PgpHelper.AppendKeyId(GetIssuerKeyId(), 8, DisplayBuffer);
			}

			DisplayBuffer._ENd("\r\n\tLeft 16 bits Hash: ");
			PgpHelper.AppendKeyId(GetLeftHash(), GetLeftHashLength(), DisplayBuffer);
			if (GetSignedData1Length() > 0)
			{
				DisplayBuffer._ENd("\r\n\tSigned Data1: ");
				PgpHelper.AppendKeyId(GetSignedData1(), GetSignedData1Length(), DisplayBuffer);
			}

			if (GetSignedData2Length() > 0)
			{
				DisplayBuffer._ENd("\r\n\tSigned Data2: ");
				PgpHelper.AppendKeyId(GetSignedData2(), GetSignedData2Length(), DisplayBuffer);
			}

			return DisplayBuffer._Aac();
		}
	}
}
