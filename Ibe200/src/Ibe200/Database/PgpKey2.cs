/*
 * Models one OpenPGP key as parsed packets: a primary key packet plus lists of subkeys, user ids,
 * user attributes and revocation-related signature entries. ParseKeyRing turns a packet stream
 * into PgpKey2 objects with a small state machine, and CollectKeyPackets and EncodeKeyRings write
 * them back in primary, revocation, user id, attribute, subkey order. CreateKey and AddSubkey
 * generate new key material and bind it with self-signatures. Signing, verification, session-key
 * encryption and revocation methods first pick a key through FindSuitableKey and check revocation
 * through CheckNotRevoked. Many accessors read the first user id entry for expiration, flags and
 * preferences, so they expect at least one user id to be present.
 */
using Core;
using System.Security.Cryptography;

namespace Ibe200.Database
{
	internal class PgpKey2 : CloneableBase
	{
		/// <summary>
		/// The seven State constants name the parser states of ParseKeyRing. That method tracks its
		/// state in a local int with the same numeric values: 0 start, 1 after the primary key, 2
		/// expecting a user id, 3 user id signatures, 4 user attributes, 5 subkeys, 6 standalone
		/// revocation.
		/// </summary>
		private const int StateStart = 0;

		private const int StatePrimaryKey = 1;

		private const int StateUserId = 2;

		private const int StateUserIdSignatures = 3;

		private const int StateUserAttribute = 4;

		private const int StateSubkey = 5;

		private const int StateRevocation = 6;

		/// <summary>
		/// Null until ParseKeyRing, CreateKey or CopyTo fills it. A key parsed from a bare
		/// revocation signature keeps it null while _revocations is non-empty, and that is the case
		/// IsRevokedKey detects. It holds a SecretKeyPacket when the key carries secret material.
		/// </summary>
		private PublicKeyPacket _primaryKey;

		private ObjectList _subkeys = new ObjectList();

		private ObjectList _userIds = new ObjectList();

		/// <summary>
		/// Holds both key revocation entries (IsKeyRevocation true) and the designated-revoker
		/// entries added by AddRevokerKey. FindKeyRevocationIndex and WriteRevokers tell the two
		/// kinds apart.
		/// </summary>
		private ObjectList _revocations = new ObjectList();

		private ObjectList _userAttributes = new ObjectList();

		/// <summary>
		/// Cached display text that UpdateUserIdTexts fills lazily; an empty _primaryUserIdText is
		/// what triggers a rebuild.
		/// </summary>
		private TextBuffer _primaryUserIdText = new TextBuffer();

		private TextBuffer _otherUserIdsText = new TextBuffer();

		public PgpKey2()
		{
			_primaryKey = null;
		}

		/// <summary>
		/// Tag 5 is the OpenPGP secret-key packet tag, the same test ParseKeyRing uses. This is
		/// true only when the primary was parsed or created as a SecretKeyPacket.
		/// </summary>
		public bool HasSecretKey()
		{
			return _primaryKey != null && _primaryKey.GetTag() == 5;
		}

		public bool IsEmpty()
		{
			return _primaryKey == null;
		}

		/// <summary>
		/// Timestamps here are milliseconds and expirations are seconds. With creation 1,000,000
		/// and an expiration of 86,400 s, the key is expired once the current timestamp exceeds
		/// 1,000,000 + 86,400,000 = 87,400,000. Version 4 reads the expiration from the first user
		/// id entry, version 3 from the day count in the key packet. Any other version, or an
		/// expiration of 0, counts as never expiring. The primary must be non-null.
		/// </summary>
		public bool IsExpired()
		{
			long num = _primaryKey.GetCreationTime();
			long num2 = 0L;
			switch (_primaryKey.GetVersion())
			{
			case 4:
				num2 = ((UserIdPacket2)_userIds._ikd(0)).GetExpirationSeconds();
				break;
			case 3:
				num2 = PgpHelper.DaysToSeconds(_primaryKey.GetExpireDays());
				break;
			}
			if (num2 == 0L)
			{
				return false;
			}
			return PgpHelper.GetCurrentTimestamp() > num + num2 * 1000;
		}

		/// <summary>
		/// FindKeyIndex returns 0 for the primary, i+1 for subkey i and -1 when nothing matches. An
		/// unknown key id therefore reports not expired rather than failing.
		/// </summary>
		public bool IsExpiredKeyId(string keyId)
		{
			int num = FindKeyIndex(keyId);
			if (num == 0)
			{
				return IsExpired();
			}
			if (num < 0)
			{
				return false;
			}
			return ((SubkeyPacket)_subkeys._ikd(num - 1)).IsExpired();
		}

		/// <summary>
		/// True only for a key object with no primary key packet but with a key revocation entry,
		/// which ParseKeyRing builds from a stream that starts with a signature packet. A loaded
		/// key that carries a revocation still returns false here; HasRevocationCert covers that
		/// case.
		/// </summary>
		public bool IsRevokedKey()
		{
			return _primaryKey == null && !(FindKeyRevocationIndex() < 0);
		}

		/// <summary>
		/// Returns the name PgpHelper.GetCurveName gives for the primary's curve id; AddSubkey
		/// passes this value on to GetSubkeyCurveId.
		/// </summary>
		public string GetFingerprint()
		{
			return PgpHelper.GetCurveName(_primaryKey.GetCurveId());
		}

		public void WriteCreationTime(TextBuffer output)
		{
			PgpHelper.AppendFormattedTime(_primaryKey.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", output);
		}

		/// <summary>
		/// Uses the same version split as IsExpired, but versions other than 3 and 4 throw error
		/// 508 here instead of being treated as non-expiring.
		/// </summary>
		public void WriteExpirationTime(TextBuffer output)
		{
			switch (_primaryKey.GetVersion())
			{
			case 4:
				PgpHelper.AppendExpirationTime(((UserIdPacket2)_userIds._ikd(0)).GetExpirationSeconds(), _primaryKey.GetCreationTime(), output);
				break;
			case 3:
				PgpHelper.AppendExpirationTime(PgpHelper.DaysToSeconds(_primaryKey.GetExpireDays()), _primaryKey.GetCreationTime(), output);
				break;
			default:
				throw new EngineException(508, "Unknown version, should not happen!");
			}
		}

		/// <summary>
		/// A revocation-only key has no primary packet to fingerprint, so the key id stored in its
		/// revocation is written instead. Otherwise the full fingerprint is computed and formatted.
		/// FindKeyIndex compares caller ids against this output.
		/// </summary>
		public void WritePrimaryKeyId(TextBuffer output)
		{
			TextBuffer fingerprint = new TextBuffer();
			if (IsRevokedKey())
			{
				WriteKeyId(output);
				return;
			}
			_primaryKey.ComputeFingerprint(fingerprint);
			PgpHelper.AppendKeyId(fingerprint._J3E(), fingerprint._MYd(), output);
		}

		/// <summary>
		/// Writes the short key id. In the revocation-only case it writes the same revocation hex
		/// id as WritePrimaryKeyId, so both forms are identical there.
		/// </summary>
		public void WriteKeyId(TextBuffer output)
		{
			TextBuffer keyId = new TextBuffer();
			if (IsRevokedKey())
			{
				KeyRevocationPacket obj = (KeyRevocationPacket)_revocations._ikd(FindKeyRevocationIndex());
				output._ogD(obj.GetKeyIdHex());
			}
			else
			{
				_primaryKey.GetKeyId(keyId);
				PgpHelper.AppendKeyId(keyId._J3E(), keyId._MYd(), output);
			}
		}

		/// <summary>
		/// Builds the cached texts first if needed. This writes _otherUserIdsText, the comma-joined
		/// ids other than the one chosen as primary, which is empty when the key has a single user
		/// id.
		/// </summary>
		public void WritePrimaryUserId(TextBuffer output)
		{
			UpdateUserIdTexts(false);
			output._gwd(_otherUserIdsText._Aac(), _otherUserIdsText._MYd());
		}

		/// <summary>
		/// Version 3 and older keys report the algorithm name for id 255 rather than the stored
		/// algorithm. AddSubkey maps this name back to an id.
		/// </summary>
		public string GetKeyAlgorithmName()
		{
			if (_primaryKey.GetVersion() <= 3)
			{
				return PgpHelper.GetPublicKeyAlgorithmName(255);
			}
			return PgpHelper.GetPublicKeyAlgorithmName(_primaryKey.GetAlgorithm());
		}

		public int GetKeyBits()
		{
			return _primaryKey.GetKeyBits();
		}

		/// <summary>
		/// Algorithms 19 and 22 take their size from the curve id. Others use the subgroup order
		/// length in bytes times 8, so 32 bytes gives 256.
		/// </summary>
		public int GetKeySize()
		{
			if (_primaryKey.GetAlgorithm() == 19 || _primaryKey.GetAlgorithm() == 22)
			{
				return PgpHelper.GetEccKeySize(_primaryKey.GetCurveId());
			}
			return _primaryKey.GetSubgroupOrderLength() * 8;
		}

		public int GetKeyFlags()
		{
			return ComputeKeyFlags(true);
		}

		/// <summary>
		/// Combines the first user id's flags with every subkey's flags by bitwise OR. For example,
		/// 0x03 on the user id and 0x0C on a subkey give 0x0F. Passing false returns the user id's
		/// flags alone.
		/// </summary>
		public int ComputeKeyFlags(bool includeSubkeys)
		{
			int num = ((UserIdPacket2)_userIds._ikd(0)).GetKeyFlags();
			if (includeSubkeys)
			{
				for (int i = 0; i < _subkeys._zNE(); i++)
				{
					SubkeyPacket obj = (SubkeyPacket)_subkeys._ikd(i);
					num |= obj.GetKeyFlags();
				}
			}
			return num;
		}

		public int GetPrimaryUserIdFeatures()
		{
			return ((UserIdPacket2)_userIds._ikd(0)).GetFeatures();
		}

		/// <summary>
		/// Writes the cached primary user id text, the newest id when several exist.
		/// </summary>
		public void WritePrimaryUserIdName(TextBuffer output)
		{
			UpdateUserIdTexts(false);
			output._gwd(_primaryUserIdText._Aac(), _primaryUserIdText._MYd());
		}

		public void WritePrimaryPreferredSymmetric(TextBuffer output)
		{
			((UserIdPacket2)_userIds._ikd(0)).WritePreferredSymmetric(output);
		}

		public void WritePrimaryPreferredHashes(TextBuffer output)
		{
			((UserIdPacket2)_userIds._ikd(0)).WritePreferredHashes(output);
		}

		public void WritePrimaryPreferredCompression(TextBuffer output)
		{
			((UserIdPacket2)_userIds._ikd(0)).WritePreferredCompression(output);
		}

		/// <summary>
		/// Emits only the designated-revoker entries, meaning those that are not key revocations,
		/// each fingerprint trimmed by TrimBufferToLimit. The separator test looks at output's
		/// length, so any text already in output before the call is followed by ", ".
		/// </summary>
		public void WriteRevokers(TextBuffer output)
		{
			TextBuffer fingerprint = new TextBuffer();
			for (int i = 0; i < _revocations._zNE(); i++)
			{
				KeyRevocationPacket obj = (KeyRevocationPacket)_revocations._ikd(i);
				if (!obj.IsKeyRevocation())
				{
					if (output._MYd() > 0)
					{
						output._ENd(", ");
					}
					fingerprint._ogD(obj.GetEncodedKeyFingerprint());
					PgpHelper.TrimBufferToLimit(fingerprint);
					output._ENd(fingerprint._Aac());
				}
			}
		}

		public bool HasRevocationCert()
		{
			return FindKeyRevocationIndex() >= 0;
		}

		/// <summary>
		/// Returns 0 when there is no key revocation. Otherwise it returns what the revocation
		/// packet's GetSignatureVersionNumber gives, which CheckNotRevoked treats as the reason
		/// code; 1 and 3 get time-based handling there.
		/// </summary>
		public int GetRevocationReason()
		{
			if (!HasRevocationCert())
			{
				return 0;
			}
			return ((KeyRevocationPacket)_revocations._ikd(FindKeyRevocationIndex())).GetSignatureVersionNumber();
		}

		/// <summary>
		/// Clears output first, so output is left empty when there is no key revocation.
		/// </summary>
		public void WriteRevocationReason(TextBuffer output)
		{
			output._nyB();
			if (HasRevocationCert())
			{
				((KeyRevocationPacket)_revocations._ikd(FindKeyRevocationIndex())).WriteSignature(output);
			}
		}

		/// <summary>
		/// These getters return the live field lists, so callers that change them change this key;
		/// RefreshSignatureLists relies on that.
		/// </summary>
		public ObjectList GetSubkeyList()
		{
			return _subkeys;
		}

		public ObjectList GetUserIdList()
		{
			return _userIds;
		}

		public ObjectList GetSignatureList()
		{
			return _revocations;
		}

		/// <summary>
		/// Deep-copies into target by rebuilding each packet. The primary becomes a new
		/// PublicKeyPacket filled from its encoded body, subkeys go through SubkeyPacket.CopyTo,
		/// and user ids, revocations and attributes through Clone. Entries are appended, so target
		/// should start empty. A failure during the list copies is rethrown as EngineException
		/// after target's primary is already set. The cached user id texts are not copied; target
		/// rebuilds them on first use.
		/// </summary>
		public void CopyTo(PgpKey2 target)
		{
			target._primaryKey = new PublicKeyPacket();
			target._primaryKey.FillBody(_primaryKey.GetEncoded(), _primaryKey.GetBodyLength());
			try
			{
				for (int i = 0; i < _subkeys._zNE(); i++)
				{
					SubkeyPacket subkey = (SubkeyPacket)_subkeys._ikd(i);
					SubkeyPacket subkeyCopy = new SubkeyPacket();
					subkey.CopyTo(subkeyCopy, true);
					target._subkeys.Add(subkeyCopy);
				}
				for (int i = 0; i < _userIds._zNE(); i++)
				{
					target._userIds.Add(((UserIdPacket2)_userIds._ikd(i)).Clone());
				}
				for (int i = 0; i < _revocations._zNE(); i++)
				{
					target._revocations.Add(((KeyRevocationPacket)_revocations._ikd(i)).Clone());
				}
				for (int i = 0; i < _userAttributes._zNE(); i++)
				{
					target._userAttributes.Add(((UserAttributePacket)_userAttributes._ikd(i)).Clone());
				}
			}
			catch (System.Exception ex)
			{
				throw new EngineException(ex);
			}
		}

		public bool HasUserId(string userId)
		{
			return FindUserIdIndex(userId) > -1;
		}

		/// <summary>
		/// True when keyId names this key's primary or one of its subkeys according to
		/// FindKeyIndex. AddRevoker and GenerateRevocationCert use it to test whether a key id
		/// belongs to this key.
		/// </summary>
		public bool HasRevoker(string keyId)
		{
			return FindKeyIndex(keyId) > -1;
		}

		/// <summary>
		/// Requires a secret primary and throws 508 otherwise. It only decrypts the primary's
		/// secret data with the passphrase; nothing is re-encrypted.
		/// </summary>
		public void SetPrimaryPassphrase(string passphrase)
		{
			if (!HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			((SecretKeyPacket)_primaryKey).DecryptSecretData(passphrase);
		}

		/// <summary>
		/// The primary is decrypted with the old passphrase and re-encrypted with the new one
		/// before any subkey is touched. If a subkey then fails to decrypt, the primary already
		/// uses the new passphrase. Subkeys without secret packets are skipped, and includeSubkeys
		/// false leaves every subkey on the old passphrase.
		/// </summary>
		public void SetPassphraseAll(string oldPassphrase, string newPassphrase, bool includeSubkeys)
		{
			if (!HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			SecretKeyPacket obj = (SecretKeyPacket)_primaryKey;
			obj.DecryptSecretData(oldPassphrase);
			obj.EncryptSecretData(newPassphrase);
			if (!includeSubkeys)
			{
				return;
			}
			for (int i = 0; i < _subkeys._zNE(); i++)
			{
				SubkeyPacket obj2 = (SubkeyPacket)_subkeys._ikd(i);
				if (obj2.IsSecretKeyPacket())
				{
					SecretSubkeyPacket obj3 = (SecretSubkeyPacket)(object)obj2.GetPublicKey();
					obj3.DecryptSecretData(oldPassphrase);
					obj3.EncryptSecretData(newPassphrase);
				}
			}
		}

		/// <summary>
		/// Appends a new user id to this key, self-signed with signer's primary secret key. It uses
		/// the combined flags from GetKeyFlags and the first user id's expiration.
		/// AddSelfSignedUserId throws when flag bit 2 is absent. The forced UpdateUserIdTexts is
		/// needed because the cache would otherwise keep the old text.
		/// </summary>
		public void CertifyUserId(PgpKey2 signer, string passphrase, byte hashAlgorithm, string userId)
		{
			if (signer == null || !signer.HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			UserIdPacket2 obj = (UserIdPacket2)_userIds._ikd(0);
			AddSelfSignedUserId(userId, (SecretKeyPacket)signer._primaryKey, passphrase, GetKeyFlags(), hashAlgorithm, obj.GetExpirationSeconds());
			UpdateUserIdTexts(true);
		}

		/// <summary>
		/// Derives the subkey algorithm from the primary's algorithm name plus the requested name
		/// and flags. Curve ids are looked up only for algorithms 19, 22 and 18; otherwise -1 is
		/// passed. The primary must be a SecretKeyPacket because its symmetric algorithm is reused
		/// to protect the new subkey. A CryptoException during generation becomes error 124
		/// carrying the inner message.
		/// </summary>
		public void AddSubkey(string passphrase, string algorithmName, string curveName, int keySize, int keyFlags, uint expirationTime, byte hashAlgorithm, PgpKey2 copyTarget)
		{
			byte alg = PgpHelper.GetPublicKeyAlgorithmId(GetKeyAlgorithmName());
			byte b = PgpHelper.GetSubkeyAlgorithm(alg, algorithmName, keyFlags);
			int num = -1;
			switch (b)
			{
			case 19:
			case 22:
			case 18:
				num = PgpHelper.GetSubkeyCurveId(alg, GetFingerprint(), algorithmName, curveName);
				break;
			}
			int keyLength = ((SecretKeyPacket)_primaryKey).GetSymmetricAlgorithm();
			SubkeyPacket obj;
			try
			{
				obj = CreateSubkey(passphrase, keyLength, b, num, keySize, expirationTime);
			}
			catch (CryptoException ex)
			{
				TextBuffer message = new TextBuffer();
				message._ogD("Cannot create subkey. ");
				message._ENd(EngineException._jNc(ex));
				throw new EngineException(124, message._Aac());
			}
			// AddSignedSubkey signs the subkey and appends it to _subkeys. copyTarget then
			// receives a separate copy made through SubkeyPacket.CopyTo, so both keys gain the
			// same subkey.
			AddSignedSubkey(obj, (SecretKeyPacket)_primaryKey, passphrase, keyFlags, hashAlgorithm, expirationTime);
			if (copyTarget != null)
			{
				SubkeyPacket subkeyCopy = new SubkeyPacket();
				obj.CopyTo(subkeyCopy, true);
				copyTarget._subkeys.Add(subkeyCopy);
			}
		}

		/// <summary>
		/// Re-signs every user id and every subkey of this key with signer's primary secret key and
		/// the new expiration. Signer is checked for revocation before anything changes, and time 0
		/// means any reason rejects.
		/// </summary>
		public void SetExpiration(PgpKey2 signer, string passphrase, uint expirationTime)
		{
			if (signer == null || !signer.HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			signer.CheckNotRevoked(0L);
			SecretKeyPacket secretKey = (SecretKeyPacket)signer._primaryKey;
			if (secretKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			for (int i = 0; i < _userIds._zNE(); i++)
			{
				((UserIdPacket2)_userIds._ikd(i)).SignUserId(secretKey, passphrase, expirationTime);
			}
			for (int i = 0; i < _subkeys._zNE(); i++)
			{
				((SubkeyPacket)_subkeys._ikd(i)).SignSubkey(secretKey, passphrase, expirationTime);
			}
		}

		/// <summary>
		/// Fills onePass with the hash algorithm, the chosen signing key's algorithm and key id,
		/// and signature type 0. The key comes from FindSuitableKey with forSigning set, so the
		/// expiry rules for usage apply. SignHashed, given the same keyId and usage, selects its
		/// key through the same lookup.
		/// </summary>
		public void ExportSubkeyBinding(byte hashAlgorithm, OnePassSignaturePacket onePass, string keyId, int usage)
		{
			if (!HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			CheckNotRevoked(0L);
			SecretKeyPacket secretKey = (SecretKeyPacket)FindSuitableKey(keyId, false, true, usage);
			if (secretKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			TextBuffer keyIdBuffer = new TextBuffer();
			onePass.SetHashAlgorithm(hashAlgorithm);
			onePass.SetPublicKeyAlgorithm(secretKey.GetAlgorithm());
			onePass.SetSignatureType(0);
			secretKey.GetKeyId(keyIdBuffer);
			onePass.SetKeyId(keyIdBuffer._J3E(), keyIdBuffer._MYd());
		}

		/// <summary>
		/// Makes a type 0 signature with default subpackets over the supplied hash. A key with any
		/// key revocation is refused outright because CheckNotRevoked gets time 0.
		/// </summary>
		public void SignHashed(HashAlgorithm hash, byte hashAlgorithm, string passphrase, SignaturePacket signature, string keyId, int usage, bool signFlag)
		{
			if (!HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			CheckNotRevoked(0L);
			SecretKeyPacket secretKey = (SecretKeyPacket)FindSuitableKey(keyId, false, true, usage);
			if (secretKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			signature.SetSignatureType(0);
			signature.AddDefaultSubpackets(0);
			signature.SetHashAlgorithm(hashAlgorithm);
			signature.SetPublicKeyAlgorithm(secretKey.GetAlgorithm());
			signature.Sign(secretKey, passphrase, signFlag, hash);
		}

		/// <summary>
		/// Passing the signature's creation time lets a key revoked with reason 1 or 3 still verify
		/// signatures made before the revocation. Usage 99 is neither 1 nor 2, so FindSuitableKey
		/// does not reject expired keys here.
		/// </summary>
		public bool VerifySignature(SignaturePacket signature, string keyId, HashAlgorithm hash)
		{
			CheckNotRevoked(signature.GetCreationTime());
			PublicKeyPacket publicKey = FindSuitableKey(keyId, false, true, 99);
			if (publicKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			return signature.VerifyDataSignature(publicKey, hash);
		}

		/// <summary>
		/// Encrypts session's key to this key's chosen encryption key (forEncryption set). For
		/// algorithm 18 the KDF parameters and the key's fingerprint are passed along; for other
		/// algorithms both buffers stay empty. A CryptoException becomes error 123.
		/// </summary>
		public void ExportSecretKey(PublicKeySessionPacket session, string keyId, int usage)
		{
			CheckNotRevoked(0L);
			PublicKeyPacket publicKey = FindSuitableKey(keyId, true, false, usage);
			if (publicKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			TextBuffer keyIdBuffer = new TextBuffer();
			publicKey.GetKeyId(keyIdBuffer);
			session.SetKeyId(keyIdBuffer._J3E(), keyIdBuffer._MYd());
			session.SetAlgorithm(publicKey.GetAlgorithm());
			TextBuffer fingerprint = new TextBuffer();
			TextBuffer kdfParameters = new TextBuffer();
			if (publicKey.GetAlgorithm() == 18)
			{
				kdfParameters._q3(publicKey.GetKdfParameters(), publicKey.GetKdfParametersLength());
				publicKey.ComputeFingerprint(fingerprint);
			}
			try
			{
				object obj = publicKey.GetPublicKey();
				session.EncryptSessionKey(obj, fingerprint, kdfParameters);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex, 123, "Cannot encrypt secret key.");
			}
		}

		/// <summary>
		/// Reads the 8-byte key id from session and formats it so FindSuitableKey can match it
		/// against this key's ids. With an explicit id no expiry check is applied, so an expired
		/// key can still decrypt. The passphrase unlocks only the selected key's material, and
		/// failures become error 130.
		/// </summary>
		public void DecryptSecretKey(PublicKeySessionPacket session, string passphrase)
		{
			if (!HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			TextBuffer keyIdBuffer = new TextBuffer();
			PgpHelper.AppendKeyId(session.GetKeyId(), 8, keyIdBuffer);
			CheckNotRevoked(0L);
			SecretKeyPacket secretKey = (SecretKeyPacket)FindSuitableKey(keyIdBuffer._Aac(), true, false, 99);
			if (secretKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			TextBuffer fingerprint = new TextBuffer();
			TextBuffer kdfParameters = new TextBuffer();
			if (secretKey.GetAlgorithm() == 18)
			{
				kdfParameters._q3(secretKey.GetKdfParameters(), secretKey.GetKdfParametersLength());
				secretKey.ComputeFingerprint(fingerprint);
			}
			try
			{
				object obj = secretKey.GetKeyMaterial(passphrase);
				session.DecryptSessionKey(obj, fingerprint, kdfParameters);
			}
			catch (CryptoException ex)
			{
				throw new EngineException(ex, 130, "Cannot decrypt secret key.");
			}
		}

		/// <summary>
		/// Adds a type 16 certification from signer to one user id, or to every user id in the
		/// _mZC("*") case. With three user ids that range is 0..2; with a named id it is just that
		/// id's index, and an unknown id throws 508. The signer's key is chosen and checked before
		/// the loop, so selection and revocation failures happen before any user id is signed.
		/// </summary>
		public void AddCertifications(PgpKey2 signer, string passphrase, byte hashAlgorithm, string userId, string signerKeyId, int usage)
		{
			if (signer == null || !signer.HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			signer.CheckNotRevoked(0L);
			int num = 0;
			int num2 = 0;
			TextBuffer userIdBuffer = new TextBuffer();
			userIdBuffer._ogD(userId);
			if (!userIdBuffer._mZC("*"))
			{
				num = FindUserIdIndex(userId);
				if (num <= -1)
				{
					throw new EngineException(508, "No user id, should not happen!");
				}
				num2 = num + 1;
			}
			else
			{
				num = 0;
				num2 = _userIds._zNE();
			}
			signer.CheckNotRevoked(0L);
			SecretKeyPacket secretKey = (SecretKeyPacket)signer.FindSuitableKey(signerKeyId, false, true, usage);
			if (secretKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			while (num < num2)
			{
				UserIdPacket2 obj = (UserIdPacket2)_userIds._ikd(num);
				SignaturePacket signature = new SignaturePacket();
				signature.SetSignatureType(16);
				signature.AddDefaultSubpackets(16);
				signature.SetHashAlgorithm(hashAlgorithm);
				signature.SetPublicKeyAlgorithm(secretKey.GetAlgorithm());
				signature.SignCertification(secretKey, _primaryKey, passphrase, obj.GetUserId());
				obj.AddOtherSignature(signature, 2);
				num++;
			}
		}

		/// <summary>
		/// Reports every failure as false instead of throwing. That covers a null signature, a
		/// signer revoked at the signature's time, an issuer key id that differs from signer's
		/// primary key id, and an exception during verification. Only the signer's primary key is
		/// considered, never its subkeys.
		/// </summary>
		public bool VerifyCertification(PgpKey2 signer, SignaturePacket signature, Packet target)
		{
			if (signature == null)
			{
				return false;
			}
			try
			{
				signer.CheckNotRevoked(signature.GetCreationTime());
			}
			catch (System.Exception)
			{
				return false;
			}
			TextBuffer keyIdBuffer = new TextBuffer();
			signer._primaryKey.GetKeyId(keyIdBuffer);
			if (!keyIdBuffer._eUc(signature.GetIssuerKeyId(), keyIdBuffer._MYd()))
			{
				return false;
			}
			try
			{
				return signature.VerifyCertification(signer._primaryKey, _primaryKey, target);
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Re-runs VerifyRevocation, VerifyUserIdSignature and VerifySubkeyBinding on every entry,
		/// in that order, against the current primary key.
		/// </summary>
		public void ResetSignatureStates()
		{
			for (int i = 0; i < _revocations._zNE(); i++)
			{
				((KeyRevocationPacket)_revocations._ikd(i)).VerifyRevocation(_primaryKey);
			}
			for (int i = 0; i < _userIds._zNE(); i++)
			{
				((UserIdPacket2)_userIds._ikd(i)).VerifyUserIdSignature(_primaryKey);
			}
			for (int i = 0; i < _subkeys._zNE(); i++)
			{
				((SubkeyPacket)_subkeys._ikd(i)).VerifySubkeyBinding(_primaryKey);
			}
		}

		/// <summary>
		/// Revokes this key or one of its subkeys. It is refused with 139 if a key revocation
		/// already exists. The revoker is accepted when keyId names one of the revoker's own keys,
		/// or when the revoker's primary key id is registered here as a designated revoker via
		/// HasRevokerKey; otherwise it fails with 140.
		/// </summary>
		public void AddRevoker(PgpKey2 revoker, string passphrase, string keyId, byte hashAlgorithm, int reasonCode, string reasonText, string revokerKeyId, int usage)
		{
			if (FindKeyRevocationIndex() >= 0)
			{
				throw new EngineException(139, "The key is revoked already.");
			}
			if (revoker == null || !revoker.HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			revoker.CheckNotRevoked(0L);
			if (!revoker.HasRevoker(keyId))
			{
				TextBuffer revokerKeyIdBuffer = new TextBuffer();
				revoker.WritePrimaryKeyId(revokerKeyIdBuffer);
				if (!HasRevokerKey(revokerKeyIdBuffer._Aac()))
				{
					throw new EngineException(140, "The secret key is not revoker of target key.");
				}
			}
			SecretKeyPacket obj = (SecretKeyPacket)revoker.FindSuitableKey(revokerKeyId, false, true, usage);
			if (obj == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			SignaturePacket signature = new SignaturePacket();
			// A keyId that matches a subkey (index 1 or more) produces a type 40 subkey revocation
			// stored on that subkey. Index 0, or an unmatched id (-1), produces a type 32 key
			// revocation over the primary, added to _revocations with status 2 and the revoker's
			// primary key.
			int num = FindKeyIndex(keyId);
			bool flag = num >= 1;
			signature.SetSignatureType(flag ? 40 : 32);
			signature.AddDefaultSubpackets(flag ? 40 : 32);
			signature.SetHashAlgorithm(hashAlgorithm);
			signature.SetPublicKeyAlgorithm(obj.GetAlgorithm());
			signature.SetReasonCode(reasonCode);
			signature.SetReasonText(reasonText);
			Packet obj2 = null;
			if (flag)
			{
				obj2 = ((SubkeyPacket)_subkeys._ikd(num - 1)).GetPublicKey();
			}
			else
			{
				obj2 = _primaryKey;
			}
			signature.SignCertification(obj, _primaryKey, passphrase, obj2);
			if (flag)
			{
				((SubkeyPacket)_subkeys._ikd(num - 1)).AddSubkeySignature(signature);
				return;
			}
			KeyRevocationPacket revocation = new KeyRevocationPacket();
			revocation.SetKeyAndSignature(revoker._primaryKey, signature);
			revocation.SetRevocationStatus(2);
			_revocations.Add(revocation);
		}

		/// <summary>
		/// The subkey case requires a revocation signature on that subkey and encodes the whole
		/// key. The primary case requires a key revocation and inspects the last _revocations
		/// entry. If that entry's key id belongs to this key, only its signature packet is written;
		/// otherwise the full packet set is encoded. Unknown ids throw 508.
		/// </summary>
		public void GenerateRevocationCert(string keyId, TextBuffer output)
		{
			int num = FindKeyIndex(keyId);
			bool flag = num >= 1;
			SubkeyPacket subkey = null;
			if (flag)
			{
				subkey = (SubkeyPacket)_subkeys._ikd(num - 1);
			}
			if (num < 0 || (!flag && !HasRevocationCert()) || (flag && !subkey.HasRevocationSignature()))
			{
				throw new EngineException(508, "Cannot generate revocation cert, should not happen!");
			}
			bool flag2 = true;
			if (!flag)
			{
				KeyRevocationPacket revocation = (KeyRevocationPacket)_revocations._ikd(_revocations._zNE() - 1);
				flag2 = !HasRevoker(revocation.GetKeyIdHex());
			}
			if (flag2)
			{
				PgpKey2.EncodeRevocationCert(this, output);
				return;
			}
			KeyRevocationPacket lastRevocation = (KeyRevocationPacket)_revocations._ikd(_revocations._zNE() - 1);
			PacketCodec.WritePackets(new ObjectList
			{
				(object)lastRevocation.GetRevocationSignature()
			}, output);
		}

		/// <summary>
		/// Registers revokerFingerprint as a designated revoker through a non-exportable type 31
		/// signature over the primary, signed by signer's chosen key. The hex fingerprint is
		/// converted to bytes first. Empty or already present fingerprints raise 508 before any
		/// signing.
		/// </summary>
		public void AddRevokerKey(PgpKey2 signer, string passphrase, byte hashAlgorithm, string revokerFingerprint, bool sensitive, string signerKeyId, int usage)
		{
			if (signer == null || !signer.HasSecretKey())
			{
				throw new EngineException(508, "No secret key, should not happen!");
			}
			if (PgpHelper.IsEmptyString(revokerFingerprint))
			{
				throw new EngineException(508, "Revoker is empty, should not happen!");
			}
			if (HasRevokerKey(revokerFingerprint))
			{
				throw new EngineException(508, "Revoker already exist, should not happen!");
			}
			signer.CheckNotRevoked(0L);
			SecretKeyPacket secretKey = (SecretKeyPacket)signer.FindSuitableKey(signerKeyId, false, true, usage);
			if (secretKey == null)
			{
				throw new EngineException(128, PgpHelper.GetErrorDescription(128));
			}
			SignaturePacket signature = new SignaturePacket();
			TextBuffer fingerprint = new TextBuffer();
			PgpHelper.SetHexBytes(revokerFingerprint, fingerprint);
			signature.SetSignatureType(31);
			signature.AddDefaultSubpackets(31);
			signature.SetHashAlgorithm(hashAlgorithm);
			signature.SetPublicKeyAlgorithm(secretKey.GetAlgorithm());
			signature.SetRevocationKey(fingerprint._J3E(), fingerprint._MYd());
			signature.SetSensitiveRevocationKey(sensitive);
			signature.SetExportable(false);
			signature.SignKey(secretKey, passphrase, _primaryKey);
			KeyRevocationPacket revocation = new KeyRevocationPacket();
			revocation.SetKeyAndSignature(_primaryKey, signature);
			revocation.SetRevocationStatus(2);
			_revocations.Add(revocation);
		}

		/// <summary>
		/// Compares the query against each entry's encoded fingerprint with _0J and stops at the
		/// first match. An empty query returns false without scanning.
		/// </summary>
		public bool HasRevokerKey(string fingerprint)
		{
			if (PgpHelper.IsEmptyString(fingerprint))
			{
				return false;
			}
			TextBuffer buffer = new TextBuffer();
			for (int i = 0; i < _revocations._zNE(); i++)
			{
				KeyRevocationPacket revocation = (KeyRevocationPacket)_revocations._ikd(i);
				buffer._ogD(revocation.GetEncodedKeyFingerprint());
				if (buffer._0J(fingerprint))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies source's first key revocation. When this key holds a secret primary, the
		/// revocation is attached to a public-key packet rebuilt from the primary's encoded body
		/// rather than to the secret packet itself. The new entry is appended before it is filled
		/// and is verified against this key's primary at the end.
		/// </summary>
		public void CopyRevocationSignature(PgpKey2 source)
		{
			int num = source.FindKeyRevocationIndex();
			if (num < 0)
			{
				throw new EngineException(508, "Not revocation cert key, should not happen!");
			}
			KeyRevocationPacket sourceRevocation = (KeyRevocationPacket)source._revocations._ikd(num);
			KeyRevocationPacket revocation = new KeyRevocationPacket();
			_revocations.Add(revocation);
			if (HasSecretKey())
			{
				PublicKeyPacket publicKey = new PublicKeyPacket();
				publicKey.FillBody(_primaryKey.GetEncoded(), _primaryKey.GetBodyLength());
				revocation.SetKeyAndSignature(publicKey, sourceRevocation.GetRevocationSignature());
			}
			else
			{
				revocation.SetKeyAndSignature(_primaryKey, sourceRevocation.GetRevocationSignature());
			}
			revocation.VerifyRevocation(_primaryKey);
		}

		/// <summary>
		/// Data moves both ways. Target's revocation list is replaced by this key's entries, while
		/// each of this key's subkeys pulls its signatures from target's subkey at the same index.
		/// Target therefore needs at least as many subkeys, in the same order.
		/// </summary>
		public void RefreshSignatureLists(PgpKey2 target)
		{
			ObjectList targetRevocations = target.GetSignatureList();
			ObjectList revocations = _revocations;
			targetRevocations.Clear();
			for (int i = 0; i < revocations._zNE(); i++)
			{
				targetRevocations.Add((KeyRevocationPacket)revocations._ikd(i));
			}
			ObjectList targetSubkeys = target.GetSubkeyList();
			ObjectList subkeys = _subkeys;
			for (int i = 0; i < subkeys._zNE(); i++)
			{
				((SubkeyPacket)_subkeys._ikd(i)).CopySubkeySignaturesFrom((SubkeyPacket)targetSubkeys._ikd(i));
			}
		}

		/// <summary>
		/// Returns the index of the first key revocation entry, skipping designated-revoker
		/// entries, or -1 when there is none.
		/// </summary>
		private int FindKeyRevocationIndex()
		{
			for (int i = 0; i < _revocations._zNE(); i++)
			{
				if (((KeyRevocationPacket)_revocations._ikd(i)).IsKeyRevocation())
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Checks flag bit 2 before anything else, then that the key is not revoked. Builds a new
		/// user id entry with a type 19 self-certification carrying the flags, expiration and
		/// algorithm, then appends it, so existing ids are never replaced.
		/// </summary>
		private void AddSelfSignedUserId(string userId, SecretKeyPacket secretKey, string passphrase, int keyFlags, byte hashAlgorithm, uint expirationTime)
		{
			if ((keyFlags & 2) == 0)
			{
				throw new EngineException(508, "The key cannot be used to signature, should not happen!");
			}
			CheckNotRevoked(0L);
			UserIdPacket userIdPacket = new UserIdPacket();
			userIdPacket.SetUserId(userId);
			UserIdPacket2 userIdEntry = new UserIdPacket2();
			userIdEntry.SetUserId(userIdPacket);
			SignaturePacket signature = new SignaturePacket();
			signature.SetSignatureType(19);
			signature.AddDefaultSubpackets(19);
			signature.SetKeyFlags(keyFlags);
			signature.SetHashAlgorithm(hashAlgorithm);
			signature.SetKeyExpirationTime(expirationTime);
			signature.SetPublicKeyAlgorithm(secretKey.GetAlgorithm());
			signature.SignKey(secretKey, passphrase, userIdPacket);
			userIdEntry.SetCertification(signature, 2);
			_userIds.Add(userIdEntry);
		}

		/// <summary>
		/// Has two lookup modes. An empty keyId or the _mZC("*") case lets the key pick itself:
		/// usage 1 or 2 reject an expired primary up front with error 128 and expiry details. Usage
		/// 2 then prefers the newest among an unexpired compatible primary and the unrevoked,
		/// compatible, unexpired subkeys. Other usages return the primary at once when signing;
		/// otherwise they return the first compatible subkey, falling back to the primary.
		/// </summary>
		private PublicKeyPacket FindSuitableKey(string keyId, bool forEncryption, bool forSigning, int usage)
		{
			TextBuffer message = new TextBuffer();
			message._ogD(keyId);
			if (message._MYd() <= 0 || message._mZC("*"))
			{
				message._nyB();
				UserIdPacket2 primaryUserId = (UserIdPacket2)_userIds._ikd(0);
				bool flag = usage == 2;
				bool flag2 = flag || usage == 1;
				bool flag3 = IsExpired();
				PublicKeyPacket found = null;
				if (flag2 && flag3)
				{
					message._ogD(PgpHelper.GetErrorDescription(128));
					message._ENd(" The primary key is expired.");
					AppendExpirationDetails(message);
					throw new EngineException(128, message._Aac());
				}
				if (PgpHelper.IsKeyUsageCompatible(_primaryKey.GetAlgorithm(), (!primaryUserId.HasKeyFlags()) ? (-1) : primaryUserId.GetKeyFlags(), forEncryption, forSigning))
				{
					if (flag)
					{
						if (!flag3)
						{
							found = _primaryKey;
						}
					}
					else if (!flag2 || !flag3)
					{
						if (forSigning)
						{
							return _primaryKey;
						}
						found = _primaryKey;
					}
					if (found == null)
					{
						message._ogD("The primary key is suitable but expired.");
						AppendExpirationDetails(message);
					}
				}
				for (int i = 0; i < _subkeys._zNE(); i++)
				{
					SubkeyPacket subkey = (SubkeyPacket)_subkeys._ikd(i);
					if (!subkey.HasRevocationSignature() && PgpHelper.IsKeyUsageCompatible(subkey.GetAlgorithm(), subkey.HasKeyFlags() ? subkey.GetKeyFlags() : (-1), forEncryption, forSigning))
					{
						if (flag2 && subkey.IsExpired())
						{
							message._zMb("The subkey %s is expired.", new object[] { subkey.GetKeyId() });
						}
						else
						{
							if (!flag)
							{
								return subkey.GetPublicKey();
							}
							PublicKeyPacket candidate = subkey.GetPublicKey();
							// For example, with a primary created at 100 and two eligible subkeys
							// created at 200 and 150, usage 2 ends with the subkey created at 200.
							if (found == null || (found != null && found.GetCreationTime() < candidate.GetCreationTime()))
							{
								found = candidate;
							}
						}
					}
				}
				if (found == null)
				{
					throw new EngineException(128, PgpHelper.GetErrorDescription(128) + " " + message._Aac());
				}
				return found;
			}
			// With an explicit id, a matching user id selects the primary; otherwise FindKeyIndex
			// resolves the primary (0) or a subkey (index - 1). The primary is checked with -1
			// where the first branch passes the user id's flags, and no expiry check applies here.
			// Null means no usable key, which callers turn into error 128.
			int num = HasUserId(keyId) ? 0 : (-1);
			if (num <= -1)
			{
				num = FindKeyIndex(keyId);
			}
			if (num == 0)
			{
				if (PgpHelper.IsKeyUsageCompatible(_primaryKey.GetAlgorithm(), -1, forEncryption, forSigning))
				{
					return _primaryKey;
				}
			}
			else if (num > 0)
			{
				SubkeyPacket subkey2 = (SubkeyPacket)_subkeys._ikd(num - 1);
				if (!subkey2.HasRevocationSignature() && PgpHelper.IsKeyUsageCompatible(subkey2.GetAlgorithm(), subkey2.HasKeyFlags() ? subkey2.GetKeyFlags() : (-1), forEncryption, forSigning))
				{
					return subkey2.GetPublicKey();
				}
			}
			return null;
		}

		/// <summary>
		/// Time 0 means any key revocation throws 139. With a non-zero time and reason 1 or 3, the
		/// key counts as revoked only if the revocation was not created after that time. For
		/// example, a signature at 500 and such a revocation at 800 pass, while other reasons
		/// reject regardless of time.
		/// </summary>
		private void CheckNotRevoked(long signatureTime)
		{
			if (!HasRevocationCert())
			{
				return;
			}
			int num = GetRevocationReason();
			bool flag = false;
			if (signatureTime != 0L && (num == 1 || num == 3))
			{
				flag = !((KeyRevocationPacket)_revocations._ikd(FindKeyRevocationIndex())).IsCreatedAfter(signatureTime);
			}
			else
			{
				flag = true;
			}
			if (flag)
			{
				throw new EngineException(139, "The key is revoked.");
			}
		}

		/// <summary>
		/// Builds a type 24 subkey binding signed by the primary secret key, sets it on the subkey
		/// and appends the subkey to _subkeys.
		/// </summary>
		private void AddSignedSubkey(SubkeyPacket subkey, SecretKeyPacket primarySecretKey, string passphrase, int keyFlags, byte hashAlgorithm, uint expirationTime)
		{
			SignaturePacket signature = new SignaturePacket();
			signature.SetSignatureType(24);
			signature.AddDefaultSubpackets(24);
			signature.SetKeyFlags(keyFlags);
			signature.SetHashAlgorithm(hashAlgorithm);
			signature.SetKeyExpirationTime(expirationTime);
			signature.SetPublicKeyAlgorithm(primarySecretKey.GetAlgorithm());
			// With flag 2 or 0x20 the subkey must be a secret subkey (tag 7), otherwise error 128.
			// It signs a type 25 back-signature over the primary, which is embedded in the binding
			// together with issuer fingerprints for both keys.
			if ((keyFlags & 2) != 0 || (keyFlags & 0x20) != 0)
			{
				TextBuffer fingerprint = new TextBuffer();
				PublicKeyPacket subkeyPacket = subkey.GetPublicKey();
				if (subkeyPacket.GetTag() != 7)
				{
					throw new EngineException(128, PgpHelper.GetErrorDescription(128));
				}
				SecretKeyPacket subkeySecret = (SecretKeyPacket)subkeyPacket;
				SignaturePacket backSignature = new SignaturePacket();
				backSignature.SetVersion(subkeySecret.GetVersion());
				backSignature.SetSignatureType(25);
				backSignature.AddDefaultSubpackets(25);
				backSignature.SetPublicKeyAlgorithm(subkeySecret.GetAlgorithm());
				backSignature.SetHashAlgorithm(hashAlgorithm);
				fingerprint._nyB();
				subkey.WriteFingerprint(fingerprint);
				backSignature.SetIssuerFingerprint(fingerprint._J3E(), fingerprint._MYd());
				backSignature.SignCertification(subkeySecret, primarySecretKey, passphrase, subkeySecret);
				signature.SetEmbeddedSignature(backSignature.GetEncoded(), backSignature.GetEncodedLength());
				fingerprint._nyB();
				primarySecretKey.ComputeFingerprint(fingerprint);
				signature.SetIssuerFingerprint(fingerprint._J3E(), fingerprint._MYd());
			}
			signature.SignKey(primarySecretKey, passphrase, subkey.GetPublicKey());
			subkey.SetBindingSignature(signature);
			_subkeys.Add(subkey);
		}

		/// <summary>
		/// Rebuilds the cached texts only when forced or when no primary text is cached yet, so ids
		/// added without force leave the old text in place. With one id, that id becomes the
		/// primary text and the other-ids text stays empty. With several, the remaining ids are
		/// joined with ", " in list order.
		/// </summary>
		private void UpdateUserIdTexts(bool force)
		{
			if (!force && _primaryUserIdText._MYd() > 0)
			{
				return;
			}
			_primaryUserIdText._nyB();
			_otherUserIdsText._nyB();
			if (_userIds._zNE() <= 0)
			{
				return;
			}
			if (_userIds._zNE() == 1)
			{
				UserIdPacket2 onlyUserId = (UserIdPacket2)_userIds._ikd(0);
				_primaryUserIdText._ogD(onlyUserId.GetUserIdText());
				return;
			}
			UserIdPacket2 primaryUserId = null;
			// The scan starts at 0, so every id, index 0 included, is a candidate. The newest
			// one wins.
			for (int i = 0; i < _userIds._zNE(); i++)
			{
				UserIdPacket2 candidate = (UserIdPacket2)_userIds._ikd(i);
				if (primaryUserId == null)
				{
					primaryUserId = candidate;
				}
				else if (candidate.IsNewerThan(primaryUserId))
				{
					primaryUserId = candidate;
				}
			}
			if (primaryUserId == null)
			{
				return;
			}
			_primaryUserIdText._ogD(primaryUserId.GetUserIdText());
			for (int i = 0; i < _userIds._zNE(); i++)
			{
				UserIdPacket2 other = (UserIdPacket2)_userIds._ikd(i);
				if (other != primaryUserId)
				{
					if (_otherUserIdsText._MYd() > 0)
					{
						_otherUserIdsText._ENd(", ");
					}
					_otherUserIdsText._ENd(other.GetUserIdText());
				}
			}
		}

		/// <summary>
		/// Returns the first entry that matches in list order. An entry matches on the _k0B test
		/// against its whole text or, when _XFc("@") on the query is positive, on the _XFc test
		/// with the query wrapped as &lt;query&gt;. An empty query gives -1.
		/// </summary>
		private int FindUserIdIndex(string userId)
		{
			if (PgpHelper.IsEmptyString(userId))
			{
				return -1;
			}
			TextBuffer bracketed = new TextBuffer();
			bracketed._HLb('<');
			bracketed._ENd(userId);
			bracketed._HLb('>');
			TextBuffer buffer = new TextBuffer();
			buffer._ogD(userId);
			bool flag = buffer._XFc("@") > 0;
			for (int i = 0; i < _userIds._zNE(); i++)
			{
				UserIdPacket2 entry = (UserIdPacket2)_userIds._ikd(i);
				buffer._ogD(entry.GetUserIdText());
				if (buffer._k0B(userId))
				{
					return i;
				}
				if (flag && buffer._XFc(bracketed._Aac()) > 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Tests the primary first, then each subkey, each by both its fingerprint form and its
		/// short id form; the earliest match wins. Results are 0 for the primary, i+1 for subkey i,
		/// or -1, and an empty id also gives -1.
		/// </summary>
		private int FindKeyIndex(string keyId)
		{
			if (PgpHelper.IsEmptyString(keyId))
			{
				return -1;
			}
			TextBuffer fingerprint = new TextBuffer();
			WritePrimaryKeyId(fingerprint);
			TextBuffer shortKeyId = new TextBuffer();
			WriteKeyId(shortKeyId);
			if (fingerprint._wN(keyId) || shortKeyId._wN(keyId))
			{
				return 0;
			}
			for (int i = 0; i < _subkeys._zNE(); i++)
			{
				SubkeyPacket subkey = (SubkeyPacket)_subkeys._ikd(i);
				fingerprint._ogD(subkey.GetFingerprint());
				shortKeyId._ogD(subkey.GetKeyId());
				if (fingerprint._wN(keyId) || shortKeyId._wN(keyId))
				{
					return i + 1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Parser helper for types 24, 25, 40 and 32, always applied to the last subkey read; other
		/// types are ignored. Types 24 and 25 replace the binding, while 40 and 32 are added to the
		/// subkey's signatures. It needs a primary and at least one subkey, else 119.
		/// </summary>
		private void AttachSubkeySignature(SignaturePacket signature)
		{
			if (signature.GetSignatureType() != 24 && signature.GetSignatureType() != 25 && signature.GetSignatureType() != 40 && signature.GetSignatureType() != 32)
			{
				return;
			}
			if (_primaryKey == null)
			{
				throw new EngineException(119, "Missing Primary key packet.");
			}
			if (_subkeys._zNE() <= 0)
			{
				throw new EngineException(119, "Missing User Id packet.");
			}
			SubkeyPacket subkey = (SubkeyPacket)_subkeys._ikd(_subkeys._zNE() - 1);
			if (signature.GetSignatureType() == 24 || signature.GetSignatureType() == 25)
			{
				subkey.SetBindingSignature(signature);
			}
			else
			{
				subkey.AddSubkeySignature(signature);
			}
		}

		/// <summary>
		/// Parser helper for certification types 16 to 19, attached to the last user id read. A
		/// signature whose 8-byte issuer id matches the primary's key id becomes that id's own
		/// certification; any other issuer's is added as another signature.
		/// </summary>
		private void AttachUserIdSignature(SignaturePacket signature)
		{
			if (signature.GetSignatureType() < 16 || signature.GetSignatureType() > 19)
			{
				return;
			}
			if (_primaryKey == null)
			{
				throw new EngineException(119, "Missing Primary key packet.");
			}
			if (_userIds._zNE() <= 0)
			{
				throw new EngineException(119, "Missing User Id packet.");
			}
			UserIdPacket2 userId = (UserIdPacket2)_userIds._ikd(_userIds._zNE() - 1);
			TextBuffer keyIdBuffer = new TextBuffer();
			_primaryKey.GetKeyId(keyIdBuffer);
			if (keyIdBuffer._eUc(signature.GetIssuerKeyId(), 8))
			{
				userId.SetCertification(signature, 0);
			}
			else
			{
				userId.AddOtherSignature(signature, 0);
			}
		}

		/// <summary>
		/// Builds the diagnostic text for FindSuitableKey errors. The expiry point is computed as
		/// in IsExpired (creation + seconds * 1000), and version 3 keys also show their day count.
		/// </summary>
		private void AppendExpirationDetails(TextBuffer message)
		{
			message._ENd("\nFingerprint: ");
			WritePrimaryKeyId(message);
			long num = _primaryKey.GetCreationTime();
			message._ENd(", CreationTime: ");
			message._7ke(num);
			long num2 = 0L;
			switch (_primaryKey.GetVersion())
			{
			case 4:
				num2 = ((UserIdPacket2)_userIds._ikd(0)).GetExpirationSeconds();
				break;
			case 3:
			{
				int num3 = _primaryKey.GetExpireDays();
				num2 = PgpHelper.DaysToSeconds(num3);
				message._ENd(", KeyExpireDays: ");
				message._NvB(num3);
				break;
			}
			}
			message._ENd(", KeyExpirationTime: ");
			message._7ke(num2);
			message._ENd(", Now: ");
			message._7ke(PgpHelper.GetCurrentTimestamp());
			message._ENd(", Expired at: ");
			message._7ke(num + num2 * 1000L);
		}

		/// <summary>
		/// Walks all packets with the state number in num. For example, the stream public key, user
		/// id, signature, subkey, signature, public key, user id moves through states 0, 1, 2, 3,
		/// 3, 4, 5, 5, 0, 1, 2, 3. At the second public key the first key is pushed and a new one
		/// starts; the end check then adds the second key. Empty or null data returns without
		/// touching keys.
		/// </summary>
		public static void ParseKeyRing(byte[] data, int length, ObjectList keys, bool tolerant, ColumnRow errors)
		{
			if (data == null || length <= 0)
			{
				return;
			}
			ObjectList packets = new ObjectList();
			PacketCodec.ReadAllPackets(packets, data, length);
			if (packets._zNE() <= 0)
			{
				return;
			}
			int num = 0;
			PgpKey2 key = null;
			TextBuffer errorText = new TextBuffer();
			for (int i = 0; i < packets._zNE(); i++)
			{
				Packet packet = (Packet)packets._ikd(i);
				// Tag 12 packets are skipped in every state.
				if (packet.GetTag() == 12)
				{
					continue;
				}
				try
				{
					switch (num)
					{
					case 0:
						// The previous key is pushed only here, when a new key starts, or by the
						// final check after the loop.
						if (key != null)
						{
							keys.Add(key);
						}
						key = new PgpKey2();
						if (packet.GetTag() == 6 || packet.GetTag() == 5)
						{
							key._primaryKey = ((packet.GetTag() == 6) ? ((PublicKeyPacket)new PublicKeyPacket()) : ((PublicKeyPacket)new SecretKeyPacket()));
							key._primaryKey.FillBody(packet.GetEncoded(), packet.GetEncodedLength());
							num = 1;
						}
						else if (packet.GetTag() == 2)
						{
							// A leading signature packet starts a key with no primary key packet.
							// State 6 stores it as a revocation and then jumps to the subkey
							// state, giving the revocation-only key that IsRevokedKey detects. The
							// i-- makes the same packet be read again in the new state, as at
							// every state change below.
							num = 6;
							i--;
						}
						else
						{
							errorText._ogD("Invalid key data. Unexpected packet type.");
							if (!tolerant)
							{
								throw new EngineException(117, errorText._Aac());
							}
						}
						break;
					case 1:
					case 6:
						if (packet.GetTag() == 2)
						{
							KeyRevocationPacket revocation = new KeyRevocationPacket();
							revocation.SetKeyAndSignature(key._primaryKey, (SignaturePacket)packet);
							key._revocations.Add(revocation);
							if (num == 6)
							{
								num = 5;
							}
						}
						else
						{
							// The first non-signature packet after the primary or revocations
							// moves on to the user id state.
							num = 2;
							i--;
						}
						break;
					case 2:
					case 3:
						if (packet.GetTag() == 13)
						{
							UserIdPacket2 userId = new UserIdPacket2();
							userId.SetUserId((UserIdPacket)packet);
							key._userIds.Add(userId);
							num = 3;
						}
						else if (num != 2 && packet.GetTag() == 2)
						{
							key.AttachUserIdSignature((SignaturePacket)packet);
						}
						else if (num == 2)
						{
							errorText._ogD("Invalid key data. Expected User Id packet.");
							if (!tolerant)
							{
								throw new EngineException(117, errorText._Aac());
							}
						}
						else
						{
							// After user ids and their signatures, any other packet hands over to
							// the attribute state.
							num = 4;
							i--;
						}
						break;
					case 4:
						if (packet.GetTag() == 17)
						{
							UserAttributePacket attribute = new UserAttributePacket();
							attribute.SetUserAttribute((UserAttributePacket2)packet);
							key._userAttributes.Add(attribute);
						}
						else if (packet.GetTag() == 2)
						{
							((UserAttributePacket)key._userAttributes._ikd(key._userAttributes._zNE() - 1)).AddSignature((SignaturePacket)packet);
						}
						else if (packet.GetTag() == 13)
						{
							// A user id after attributes returns to the user id state, so ids and
							// attributes may interleave.
							num = 3;
							i--;
						}
						else
						{
							num = 5;
							i--;
						}
						break;
					case 5:
						if (packet.GetTag() == 14 || packet.GetTag() == 7)
						{
							SubkeyPacket subkey = new SubkeyPacket();
							subkey.SetPublicKey((PublicKeyPacket)packet);
							key._subkeys.Add(subkey);
						}
						else if (packet.GetTag() == 2)
						{
							key.AttachSubkeySignature((SignaturePacket)packet);
						}
						else
						{
							// Anything that is not a subkey or signature ends the current key;
							// state 0 pushes it and starts the next.
							num = 0;
							i--;
						}
						break;
					}
				}
				catch (EngineException ex)
				{
					if (!tolerant)
					{
						throw ex;
					}
					errorText._ENd(ex._WZD());
				}
				// In tolerant mode an error skips ahead to the next primary key packet (tag 6 or
				// 5). The i-- there makes the loop's increment land on that packet.
				if (!tolerant || errorText._MYd() <= 0)
				{
					continue;
				}
				i++;
				for (; i < packets._zNE(); i++)
				{
					packet = (Packet)packets._ikd(i);
					if (packet.GetTag() == 6 || packet.GetTag() == 5)
					{
						i--;
						break;
					}
				}
				// If another key follows, the failed key is reported and dropped so state 0 does
				// not push it. At end of data it is left for the final check, which reports it
				// because num was reset to 0.
				if (i != packets._zNE())
				{
					ReportLoadFailure(key, errorText._Aac(), errors);
					if (key != null)
					{
						key = null;
					}
				}
				num = 0;
				errorText._nyB();
			}
			// A key that never reached the user id state (num < 2), or no key at all, is invalid.
			// Tolerant mode reports it to errors instead of throwing.
			if (key == null || num < 2)
			{
				if (tolerant)
				{
					ReportLoadFailure(key, "Invalid key data.", errors);
					return;
				}
				throw new EngineException(117, "Invalid key data.");
			}
			keys.Add(key);
		}

		/// <summary>
		/// Writes the full packet set of one key in strict mode, not just a signature;
		/// GenerateRevocationCert uses it.
		/// </summary>
		public static void EncodeRevocationCert(PgpKey2 key, TextBuffer output)
		{
			ObjectList packets = new ObjectList();
			CollectKeyPackets(key, true, packets);
			PacketCodec.WritePackets(packets, output);
		}

		/// <summary>
		/// Concatenates every key's packets into one stream; a null or empty list leaves output
		/// untouched.
		/// </summary>
		public static void EncodeKeyRings(ObjectList keys, TextBuffer output)
		{
			if (keys == null || keys._zNE() <= 0)
			{
				return;
			}
			ObjectList packets = new ObjectList();
			for (int i = 0; i < keys._zNE(); i++)
			{
				CollectKeyPackets((PgpKey2)keys._ikd(i), true, packets);
			}
			PacketCodec.WritePackets(packets, output);
		}

		/// <summary>
		/// Appends packets in the order ParseKeyRing reads them: primary, revocation signatures,
		/// each user id then its signatures, each attribute then its signatures, each subkey then
		/// its signatures. With strict, a missing primary or no user ids throws 118. The user id
		/// check runs after the primary and revocations were added, so packets can hold part of a
		/// key when it throws.
		/// </summary>
		public static void CollectKeyPackets(PgpKey2 key, bool strict, ObjectList packets)
		{
			if (strict && key._primaryKey == null)
			{
				throw new EngineException(118, "Invalid key structure. Key must has primary key packet.");
			}
			packets.Add(key._primaryKey);
			for (int i = 0; i < key._revocations._zNE(); i++)
			{
				KeyRevocationPacket revocation = (KeyRevocationPacket)key._revocations._ikd(i);
				packets.Add(revocation.GetRevocationSignature());
			}
			if (strict && key._userIds._zNE() <= 0)
			{
				throw new EngineException(118, "Invalid key structure. Key must has one user id packet at least.");
			}
			for (int i = 0; i < key._userIds._zNE(); i++)
			{
				UserIdPacket2 userId = (UserIdPacket2)key._userIds._ikd(i);
				packets.Add(userId.GetUserId());
				userId.CollectSignatures(packets);
			}
			for (int i = 0; i < key._userAttributes._zNE(); i++)
			{
				UserAttributePacket attribute = (UserAttributePacket)key._userAttributes._ikd(i);
				packets.Add(attribute.GetUserAttribute());
				attribute.CollectSignatures(packets);
			}
			for (int i = 0; i < key._subkeys._zNE(); i++)
			{
				SubkeyPacket subkey = (SubkeyPacket)key._subkeys._ikd(i);
				packets.Add(subkey.GetPublicKey());
				subkey.CollectSubkeySignatures(packets);
			}
		}

		/// <summary>
		/// Generates the primary key pair and stores it as version 3 with an expiry in days when
		/// legacyVersion is set, else as version 4. The curve id is kept for algorithms 19 and 22,
		/// and the secret data is encrypted with the passphrase before any signing.
		/// </summary>
		public static PgpKey2 CreateKey(string userId, string passphrase, int keyFlags, byte hashAlgorithm, byte symmetricAlgorithm, byte publicKeyAlgorithm, int curveId, byte subkeyAlgorithm, int subkeyCurveId, int keySize, int subkeySize, uint expirationTime, bool legacyVersion, bool splitRsa)
		{
			PgpKey2 key = new PgpKey2();
			key._primaryKey = new SecretKeyPacket();
			object obj = null;
			obj = PgpHelper.GenerateKeyPair(publicKeyAlgorithm, keySize, curveId);
			((SecretKeyPacket)key._primaryKey).SetPublicKey(obj);
			((SecretKeyPacket)key._primaryKey).SetSymmetricAlgorithm(symmetricAlgorithm);
			((SecretKeyPacket)key._primaryKey).SetVersion(legacyVersion ? 3 : 4);
			if (legacyVersion)
			{
				((SecretKeyPacket)key._primaryKey).SetExpireDays(PgpHelper.SecondsToDays(expirationTime));
			}
			if (publicKeyAlgorithm == 19 || publicKeyAlgorithm == 22)
			{
				((SecretKeyPacket)key._primaryKey).SetCurveId(curveId);
			}
			((SecretKeyPacket)key._primaryKey).EncryptSecretData(passphrase);
			// Algorithms 17, 19 and 22, and algorithm 1 when splitRsa is set, get a separate
			// subkey, but only if keyFlags has bit 4 or 8. The user id then keeps keyFlags & -13
			// (bits 4 and 8 cleared) and the subkey gets keyFlags & 0xC, so flags 0x0F become 0x03
			// and 0x0C. In either branch bit 2 must be set, or AddSelfSignedUserId throws.
			bool useSubkey;
			switch (publicKeyAlgorithm)
			{
			case 17:
			case 19:
			case 22:
				useSubkey = true;
				break;
			default:
				useSubkey = publicKeyAlgorithm == 1 && splitRsa;
				break;
			}
			if (useSubkey && ((keyFlags & 4) != 0 || (keyFlags & 8) != 0))
			{
				key.AddSelfSignedUserId(userId, (SecretKeyPacket)key._primaryKey, passphrase, keyFlags & -13, hashAlgorithm, expirationTime);
				SubkeyPacket subkey = CreateSubkey(passphrase, symmetricAlgorithm, subkeyAlgorithm, subkeyCurveId, subkeySize, expirationTime);
				key.AddSignedSubkey(subkey, (SecretKeyPacket)key._primaryKey, passphrase, keyFlags & 0xC, hashAlgorithm, expirationTime);
			}
			else
			{
				key.AddSelfSignedUserId(userId, (SecretKeyPacket)key._primaryKey, passphrase, keyFlags, hashAlgorithm, expirationTime);
			}
			return key;
		}

		/// <summary>
		/// Generates a key pair and wraps it in a SecretSubkeyPacket with the given curve id,
		/// algorithm and symmetric algorithm, encrypted under passphrase. expirationTime is passed
		/// to SetExpireDays as an int. The result is not yet bound to or added into any key.
		/// </summary>
		public static SubkeyPacket CreateSubkey(string passphrase, int symmetricAlgorithm, byte algorithm, int curveId, int keySize, uint expirationTime)
		{
			object obj = null;
			SecretSubkeyPacket secretSubkey = new SecretSubkeyPacket();
			SubkeyPacket subkey = new SubkeyPacket();
			obj = PgpHelper.GenerateKeyPair(algorithm, keySize, curveId);
			secretSubkey.SetCurveId(curveId);
			secretSubkey.SetPublicKey(obj);
			secretSubkey.SetAlgorithm(algorithm);
			secretSubkey.SetSymmetricAlgorithm(symmetricAlgorithm);
			secretSubkey.SetExpireDays((int)expirationTime);
			secretSubkey.EncryptSecretData(passphrase);
			subkey.SetPublicKey(secretSubkey);
			return subkey;
		}

		/// <summary>
		/// Errors while writing the key id are swallowed, so a damaged key can still be reported.
		/// The message carries a key id only when one was written; null or empty keys get none.
		/// </summary>
		private static void ReportLoadFailure(PgpKey2 key, string reason, ColumnRow errors)
		{
			TextBuffer keyIdBuffer = new TextBuffer();
			TextBuffer message = new TextBuffer();
			if (key != null && !key.IsEmpty())
			{
				try
				{
					key.WriteKeyId(keyIdBuffer);
				}
				catch (System.Exception)
				{
				}
			}
			message._ogD("Failed to load key. ");
			message._ENd(reason);
			if (keyIdBuffer._MYd() > 0)
			{
				message._ENd(" Key Id: ");
				message._gwd(keyIdBuffer._Aac(), keyIdBuffer._MYd());
			}
			errors._2ob(message._Aac(), message._MYd());
		}
	}
}
