/*
 * Holds an optional public and secret key pair (PgpKey2 halves) and runs key inspection, export,
 * signing, certification and revocation work on them. Loading always builds a fresh PgpKeyring,
 * fills it from files or byte arrays, looks up a user id and copies the matching key's halves in.
 * Read accessors go through GetKey, which mostly prefers the secret half, and return "", 0 or
 * nothing when both halves are null. Mutating operations first reset signature states, get the
 * passphrase from CopyPassphraseTo, change the secret half, then either apply the same change to
 * the public half or rebuild it from the secret half. An optional _monitor gets status messages
 * and per-subkey and per-signature reports, and is asked first when a signer key must be found.
 */
namespace Ibe200.Database {
	/// <summary>
	/// Each instance holds at most one public and one secret half; either may be null, and IsEmpty
	/// is true only when both are.
	/// </summary>
	internal class PgpKey : CloneableBase
	{
		/// <summary>
		/// May be null while _secretKey is set; EnsurePublicKey then builds it from the secret half
		/// on first use and keeps it.
		/// </summary>
		private PgpKey2 _publicKey;

		/// <summary>
		/// While this is null, every signing, passphrase, certification and expiration operation
		/// throws error 114.
		/// </summary>
		private PgpKey2 _secretKey;

		/// <summary>
		/// Replaced by CreateKeyring on every load. LookupKey throws 508 while it is null, but
		/// TryGetKey returns null instead.
		/// </summary>
		private PgpKeyring _keyring;

		/// <summary>
		/// When set, SetPassphraseAndLoad hands the user id to it instead of reselecting keys,
		/// NotifyStatus sends text to it, and both Report methods require it.
		/// </summary>
		private PgpOperationBase _monitor;

		/// <summary>
		/// When set, CopyPassphraseTo asks it for the passphrase instead of using the stored
		/// _passphrase text alone.
		/// </summary>
		private PgpNotifyingStream _passphraseProvider;

		/// <summary>
		/// Stored passphrase text; read and written through GetPrimaryUserId and SetPrimaryUserId,
		/// and filled by CreateFromParts.
		/// </summary>
		private TextBuffer _passphrase = new TextBuffer();

		private TextBuffer _userId = new TextBuffer();

		/// <summary>
		/// Scratch buffer reused by Describe; it is cleared at the start of each Describe call and
		/// by Clear.
		/// </summary>
		private TextBuffer _description = new TextBuffer();

		/// <summary>
		/// Leaves every reference null, so IsEmpty is true until a load method or CreateFromParts
		/// fills the halves.
		/// </summary>
		public PgpKey()
		{
			_publicKey = null;
			_secretKey = null;
			_keyring = null;
			_monitor = null;
			_passphraseProvider = null;
		}

		/// <summary>
		/// Reads pubring.gpg and secring.gpg from the directory and selects whatever
		/// PgpKeyring.FindKey returns for the "*" pattern.
		/// </summary>
		public PgpKey(string keyringDir)
			: this(keyringDir, "*")
		{
		}

		/// <summary>
		/// Treats the whole array as keyring data and selects with the "*" pattern; a null array
		/// throws on data.Length.
		/// </summary>
		public PgpKey(byte[] data)
			: this(data, "*")
		{
		}

		public PgpKey(string keyringDir, string userId)
		{
			LoadFromKeyring(keyringDir, "pubring.gpg", "secring.gpg", userId);
		}

		public PgpKey(string keyringDir, string publicRing, string secretRing, string userId)
		{
			LoadFromKeyring(keyringDir, publicRing, secretRing, userId);
		}

		public PgpKey(byte[] data, string userId)
		{
			LoadFromBytes(data, data.Length, userId);
		}

		/// <summary>
		/// A null array is passed on with length 0, so either half of the pair may be left out.
		/// </summary>
		public PgpKey(byte[] publicData, byte[] secretData, string userId)
		{
			int num = ((publicData != null) ? publicData.Length : 0);
			int num2 = ((secretData != null) ? secretData.Length : 0);
			LoadFromBytePair(publicData, num, secretData, num2, userId);
		}

		/// <summary>
		/// CreateKeyring must run before LoadKeyring and LookupKey, which throw 508 without a
		/// keyring. When no key matches, error 114 is thrown after _userId and _keyring have
		/// already changed, but the current halves are kept, because CopyKeysFrom runs only on
		/// success.
		/// </summary>
		public void LoadFromKeyring(string keyringDir, string publicRing, string secretRing, string userId)
		{
			_userId._ogD(userId);
			CreateKeyring();
			LoadKeyring(keyringDir, publicRing, secretRing);
			PgpKey key = LookupKey(userId);
			if (key == null)
			{
				throw new EngineException(114, PgpHelper.GetErrorDescription(114));
			}
			CopyKeysFrom(key);
		}

		/// <summary>
		/// Same order as LoadFromKeyring, but the keyring is filled from the first length bytes of
		/// data.
		/// </summary>
		public void LoadFromBytes(byte[] data, int length, string userId)
		{
			_userId._ogD(userId);
			CreateKeyring();
			LoadKeyringBytes(data, length);
			PgpKey key = LookupKey(userId);
			if (key == null)
			{
				throw new EngineException(114, PgpHelper.GetErrorDescription(114));
			}
			CopyKeysFrom(key);
		}

		/// <summary>
		/// Same order as LoadFromKeyring, with public and secret keyring data supplied as separate
		/// arrays.
		/// </summary>
		public void LoadFromBytePair(byte[] publicData, int publicLength, byte[] secretData, int secretLength, string userId)
		{
			_userId._ogD(userId);
			CreateKeyring();
			LoadKeyringPair(publicData, publicLength, secretData, secretLength);
			PgpKey key = LookupKey(userId);
			if (key == null)
			{
				throw new EngineException(114, PgpHelper.GetErrorDescription(114));
			}
			CopyKeysFrom(key);
		}

		/// <summary>
		/// Returns the user id most recently passed to a load or to SetPassphraseAndLoad; Clear
		/// leaves it as it is.
		/// </summary>
		public string GetUserId()
		{
			return _userId._Aac();
		}

		/// <summary>
		/// Returns the fingerprint of the secret half when present, otherwise of the public half,
		/// and "" for an empty key.
		/// </summary>
		public string GetKeyId()
		{
			if (IsEmpty())
			{
				return "";
			}
			return GetKey(preferSecret: true).GetFingerprint();
		}

		/// <summary>
		/// Each Get...Text or Get... string method pairs with a Write... method: it writes into a
		/// new buffer and returns its text, so an empty key yields the buffer's empty content.
		/// </summary>
		public string GetKeyIdText()
		{
			TextBuffer buffer = new TextBuffer();
			WriteKeyId(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// Appends the preferred half's creation time, whatever the method name suggests; an empty
		/// key appends nothing.
		/// </summary>
		public void WriteKeyId(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: true).WriteCreationTime(buffer);
			}
		}

		public string GetPublicDetails()
		{
			TextBuffer buffer = new TextBuffer();
			WritePublicDetails(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// Appends the preferred half's expiration time.
		/// </summary>
		public void WritePublicDetails(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: true).WriteExpirationTime(buffer);
			}
		}

		public string GetSignerInfo()
		{
			TextBuffer buffer = new TextBuffer();
			WriteSignerInfo(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// Appends the preferred half's primary key id. AddRevoker and ReportKeyStatus use this
		/// text to identify signers and revokers.
		/// </summary>
		public void WriteSignerInfo(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: true).WritePrimaryKeyId(buffer);
			}
		}

		public string GetKeyIdLabel()
		{
			TextBuffer buffer = new TextBuffer();
			WriteKeyIdLabel(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// The key id goes into a separate buffer first so that TrimBufferToLimit shortens only
		/// that text, not whatever the caller's buffer already holds.
		/// </summary>
		public void WriteKeyIdLabel(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				TextBuffer keyId = new TextBuffer();
				GetKey(preferSecret: true).WriteKeyId(keyId);
				PgpHelper.TrimBufferToLimit(keyId);
				buffer._gwd(keyId._Aac(), keyId._MYd());
			}
		}

		/// <summary>
		/// Returns the stored passphrase text in _passphrase; when no provider is set,
		/// CopyPassphraseTo uses exactly this value.
		/// </summary>
		public string GetPrimaryUserId()
		{
			return _passphrase._Aac();
		}

		public void SetPrimaryUserId(string value)
		{
			_passphrase._ogD(value);
		}

		public string GetTrustText()
		{
			TextBuffer buffer = new TextBuffer();
			WriteTrust(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// Appends the preferred half's primary user id.
		/// </summary>
		public void WriteTrust(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: true).WritePrimaryUserId(buffer);
			}
		}

		public string GetAlgorithm()
		{
			if (IsEmpty())
			{
				return "";
			}
			return GetKey(preferSecret: true).GetKeyAlgorithmName();
		}

		public int GetKeyBits()
		{
			if (IsEmpty())
			{
				return 0;
			}
			return GetKey(preferSecret: true).GetKeyBits();
		}

		public int GetKeySize()
		{
			if (IsEmpty())
			{
				return 0;
			}
			return GetKey(preferSecret: true).GetKeySize();
		}

		public bool HasSecretKey()
		{
			return _secretKey != null;
		}

		public bool HasPublicKey()
		{
			return _publicKey != null;
		}

		/// <summary>
		/// Looks only at the public half, so a key that holds only a secret half reports false.
		/// </summary>
		public bool IsRevocationKey()
		{
			if (_publicKey != null)
			{
				return _publicKey.IsRevokedKey();
			}
			return false;
		}

		public string GetKeyUsage()
		{
			TextBuffer buffer = new TextBuffer();
			WriteKeyUsage(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// Formats the numeric flags from GetKeyFlags as text through PgpHelper.AppendKeyFlags.
		/// </summary>
		public void WriteKeyUsage(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				PgpHelper.AppendKeyFlags(GetKeyFlags(), buffer);
			}
		}

		/// <summary>
		/// Returns ComputeKeyFlags(false) of the preferred half, or 0 for an empty key.
		/// </summary>
		public int GetSecretSubkeyCount()
		{
			if (IsEmpty())
			{
				return 0;
			}
			return GetKey(preferSecret: true).ComputeKeyFlags(false);
		}

		public int GetKeyFlags()
		{
			if (IsEmpty())
			{
				return 0;
			}
			return GetKey(preferSecret: true).GetKeyFlags();
		}

		/// <summary>
		/// Unlike most accessors, this one prefers the public half.
		/// </summary>
		public int GetFeatures()
		{
			if (IsEmpty())
			{
				return 0;
			}
			return GetKey(preferSecret: false).GetPrimaryUserIdFeatures();
		}

		public string GetExpirationInfo()
		{
			TextBuffer buffer = new TextBuffer();
			WriteExpirationInfo(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// Appends the preferred half's primary user id name. ReportKeyStatus and CopyPassphraseTo
		/// use this text as the display name.
		/// </summary>
		public void WriteExpirationInfo(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: true).WritePrimaryUserIdName(buffer);
			}
		}

		/// <summary>
		/// When a monitor is set, it only receives the user id through OnFileStart and the halves
		/// do not change. Without a monitor, the existing keyring is searched again without
		/// reloading, and 114 is thrown on no match. With neither a monitor nor a keyring, nothing
		/// happens.
		/// </summary>
		public void SetPassphraseAndLoad(string userId)
		{
			if (_monitor != null)
			{
				_monitor.OnFileStart(userId);
				return;
			}
			if (_keyring != null)
			{
				_userId._ogD(userId);
				PgpKey key = LookupKey(userId);
				if (key == null)
				{
					throw new EngineException(114, PgpHelper.GetErrorDescription(114));
				}
				CopyKeysFrom(key);
			}
		}

		public string GetArmoredPublicKey()
		{
			TextBuffer buffer = new TextBuffer();
			WriteArmoredPublicKey(buffer);
			return buffer._Aac();
		}

		/// <summary>
		/// When only a secret half exists, EnsurePublicKey first derives and keeps a public half,
		/// so this export has that side effect. The armor mode passed is 1, while the secret export
		/// passes 2.
		/// </summary>
		public void WriteArmoredPublicKey(TextBuffer buffer)
		{
			if (HasPublicKey() || HasSecretKey())
			{
				TextBuffer encoded = new TextBuffer();
				PgpKey2.EncodeRevocationCert(EnsurePublicKey(), encoded);
				ArmoredStream.EncodeTo(buffer, encoded._J3E(), encoded._MYd(), 1);
			}
		}

		public string GetArmoredSecretKey()
		{
			TextBuffer buffer = new TextBuffer();
			WriteArmoredSecretKey(buffer);
			return buffer._Aac();
		}

		public void WriteArmoredSecretKey(TextBuffer buffer)
		{
			if (HasSecretKey())
			{
				TextBuffer encoded = new TextBuffer();
				PgpKey2.EncodeRevocationCert(GetSecretKey(), encoded);
				ArmoredStream.EncodeTo(buffer, encoded._J3E(), encoded._MYd(), 2);
			}
		}

		public byte[] GetRawPublicKeys()
		{
			TextBuffer buffer = new TextBuffer();
			WriteRawKeys(buffer);
			return buffer._J3E();
		}

		/// <summary>
		/// Writes the public half, then the secret half, as one encoded sequence, so
		/// GetRawPublicKeys also returns secret material when it is held. Nothing is written when
		/// both halves are null.
		/// </summary>
		public void WriteRawKeys(TextBuffer buffer)
		{
			Core.ObjectList keys = new Core.ObjectList();
			if (HasPublicKey())
			{
				keys.Add(EnsurePublicKey());
			}
			if (HasSecretKey())
			{
				keys.Add(GetSecretKey());
			}
			if (keys._zNE() > 0)
			{
				PgpKey2.EncodeKeyRings(keys, buffer);
			}
		}

		public void LoadFromBuffer(byte[] data)
		{
			LoadFromBufferRange(data, 0, data.Length);
		}

		/// <summary>
		/// Null data or a non-positive length is ignored and the current state stays as it is.
		/// Otherwise this behaves like LoadFromBytes with the "*" pattern, on the bytes
		/// StringUtil._UGD returns for the given range.
		/// </summary>
		public void LoadFromBufferRange(byte[] data, int offset, int length)
		{
			if (data != null && length > 0)
			{
				_userId._ogD("*");
				CreateKeyring();
				LoadKeyringBytes(StringUtil._UGD(data, offset, length), length);
				PgpKey key = LookupKey("*");
				if (key == null)
				{
					throw new EngineException(114, PgpHelper.GetErrorDescription(114));
				}
				CopyKeysFrom(key);
			}
		}

		/// <summary>
		/// There is no IsEmpty guard here or in the next two methods, so on an empty key GetKey
		/// throws 508.
		/// </summary>
		public void WritePreferredSymmetric(TextBuffer buffer)
		{
			GetKey(preferSecret: true).WritePrimaryPreferredSymmetric(buffer);
		}

		public void WritePreferredHashes(TextBuffer buffer)
		{
			GetKey(preferSecret: true).WritePrimaryPreferredHashes(buffer);
		}

		public void WritePreferredCompression(TextBuffer buffer)
		{
			GetKey(preferSecret: true).WritePrimaryPreferredCompression(buffer);
		}

		/// <summary>
		/// Also unguarded; it prefers the public half and throws 508 when both halves are null.
		/// </summary>
		public bool HasRevocationCert()
		{
			return GetKey(preferSecret: false).HasRevocationCert();
		}

		public string GetRevokers()
		{
			TextBuffer buffer = new TextBuffer();
			WriteRevokers(buffer);
			return buffer._Aac();
		}

		public void WriteRevokers(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: false).WriteRevokers(buffer);
			}
		}

		/// <summary>
		/// Prefers the public half; returns 0 for an empty key.
		/// </summary>
		public int GetRevocationCode()
		{
			if (IsEmpty())
			{
				return 0;
			}
			return GetKey(preferSecret: false).GetRevocationReason();
		}

		public string GetRevocationReason()
		{
			TextBuffer buffer = new TextBuffer();
			WriteRevocationReason(buffer);
			return buffer._Aac();
		}

		public void WriteRevocationReason(TextBuffer buffer)
		{
			if (!IsEmpty())
			{
				GetKey(preferSecret: false).WriteRevocationReason(buffer);
			}
		}

		public bool IsEmpty()
		{
			if (_secretKey == null)
			{
				return _publicKey == null;
			}
			return false;
		}

		/// <summary>
		/// Drops both halves, the keyring, the monitor and the provider, and clears the passphrase
		/// and description, but keeps _userId.
		/// </summary>
		public void Clear()
		{
			_publicKey = null;
			_secretKey = null;
			_keyring = null;
			_monitor = null;
			_passphraseProvider = null;
			_passphrase._nyB();
			_description._nyB();
		}

		/// <summary>
		/// Signature states are reset before the secret-half check, so even a call that throws
		/// leaves them reset.
		/// </summary>
		public void SignKeyData(byte signatureType, OnePassSignaturePacket packet, int signerMode)
		{
			ResetSignatures();
			if (!HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			GetSecretKey().ExportSubkeyBinding(signatureType, packet, GetSigningUserId(signerMode), signerMode);
		}

		/// <summary>
		/// A null hash returns quietly after the reset, without a secret-half check. Otherwise the
		/// passphrase from CopyPassphraseTo is used for SignHashed.
		/// </summary>
		public void SignWithHash(System.Security.Cryptography.HashAlgorithm hash, byte signatureType, SignaturePacket signature, int signerMode, bool flag)
		{
			ResetSignatures();
			if (hash != null)
			{
				if (!HasSecretKey())
				{
					throw new EngineException(114, "The secret key is not available in the current key.");
				}
				TextBuffer passphrase = new TextBuffer();
				CopyPassphraseTo(passphrase);
				GetSecretKey().SignHashed(hash, signatureType, passphrase._Aac(), signature, GetSigningUserId(signerMode), signerMode, flag);
			}
		}

		/// <summary>
		/// Returns false for a null signature or hash. With only a secret half, verification runs
		/// on a public half derived from it.
		/// </summary>
		public bool VerifySignature(SignaturePacket signature, string userId, System.Security.Cryptography.HashAlgorithm hash)
		{
			ResetSignatures();
			if (signature != null && hash != null)
			{
				if (!HasPublicKey() && !HasSecretKey())
				{
					throw new EngineException(114, "The public key is not available in the current key.");
				}
				return EnsurePublicKey().VerifySignature(signature, userId, hash);
			}
			return false;
		}

		/// <summary>
		/// Looks up without throwing when no keyring has been loaded.
		/// </summary>
		internal PgpKey TryGetKey(string userId)
		{
			if (_keyring == null)
			{
				return null;
			}
			return LookupKey(userId);
		}

		/// <summary>
		/// Uses the secret half and the resolved passphrase on the packet; a null packet does
		/// nothing.
		/// </summary>
		internal void SetPreferences(PublicKeySessionPacket packet)
		{
			ResetSignatures();
			if (packet != null)
			{
				if (!HasSecretKey())
				{
					throw new EngineException(114, "The secret key is not available in the current key.");
				}
				TextBuffer passphrase = new TextBuffer();
				CopyPassphraseTo(passphrase);
				GetSecretKey().DecryptSecretKey(packet, passphrase._Aac());
			}
		}

		/// <summary>
		/// Needs either half; a public half derived from the secret one serves when no public half
		/// exists.
		/// </summary>
		internal void AddPublicKeyPreferences(PublicKeySessionPacket packet, int signerMode)
		{
			ResetSignatures();
			if (packet != null)
			{
				if (!HasPublicKey() && !HasSecretKey())
				{
					throw new EngineException(114, "The public key is not available in the current key.");
				}
				EnsurePublicKey().ExportSecretKey(packet, GetSigningUserId(signerMode), signerMode);
			}
		}

		/// <summary>
		/// The issuer's secret half and passphrase sign, and every half this key holds receives the
		/// certification. When only a secret half exists, the public half is rebuilt from it
		/// afterwards, so it includes the new certification.
		/// </summary>
		internal void CertifyUserId(string userId, PgpKey issuer, byte trust, int signerMode)
		{
			ResetSignatures();
			if (!issuer.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the issuer key.");
			}
			TextBuffer passphrase = new TextBuffer();
			issuer.CopyPassphraseTo(passphrase);
			string text = GetSigningUserId(signerMode);
			if (HasPublicKey())
			{
				EnsurePublicKey().AddCertifications(issuer.GetSecretKey(), passphrase._Aac(), trust, userId, text, signerMode);
			}
			if (HasSecretKey())
			{
				GetSecretKey().AddCertifications(issuer.GetSecretKey(), passphrase._Aac(), trust, userId, text, signerMode);
				if (!HasPublicKey())
				{
					PgpKey2 publicKey = new PgpKey2();
					SetPublicKey(publicKey);
					GetSecretKey().CopyTo(EnsurePublicKey());
				}
			}
		}

		/// <summary>
		/// For each subkey of the preferred half, the three scratch buffers are cleared, then
		/// filled with flag text, creation time in the form dd-MMM-yyyy HH:mm:ss, and expiration
		/// computed from the expiration seconds and that creation time. One OnKeyInfo call follows
		/// per subkey. A missing monitor throws 508.
		/// </summary>
		internal void ReportUserIdSets()
		{
			ResetSignatures();
			if (_monitor == null)
			{
				throw new EngineException(508, "No UserIdSetMonitor, should not happen!");
			}
			TextBuffer creationText = new TextBuffer();
			TextBuffer expirationText = new TextBuffer();
			TextBuffer flagsText = new TextBuffer();
			Core.ObjectList subkeys = GetKey(preferSecret: true).GetSubkeyList();
			for (int i = 0; i < subkeys._zNE(); i++)
			{
				SubkeyPacket subkey = (SubkeyPacket)subkeys._ikd(i);
				long num = subkey.GetKeyCreationTime();
				creationText._nyB();
				expirationText._nyB();
				flagsText._nyB();
				PgpHelper.AppendKeyFlags(subkey.GetKeyFlags(), flagsText);
				PgpHelper.AppendFormattedTime(num, "dd-MMM-yyyy HH:mm:ss", creationText);
				PgpHelper.AppendExpirationTime(subkey.GetKeyExpirationSeconds(), num, expirationText);
				_monitor.OnKeyInfo(subkey.GetKeyId(), subkey.GetFingerprint(), PgpHelper.GetPublicKeyAlgorithmName(subkey.GetAlgorithm()), subkey.GetKeyLength(), subkey.GetCurveName(), subkey.GetKeyFlags(), flagsText._Aac(), creationText._Aac(), expirationText._Aac(), subkey.HasRevocationSignature());
			}
		}

		/// <summary>
		/// Runs two passes over the public-preferred half. The first reports each entry of its
		/// signature list as a KeyRevocationPacket. The second reports each user id's own
		/// certification and then its other signatures. Verification status values written back are
		/// 3 when no signer is found, 2 when verification succeeds, and 1 when it fails.
		/// </summary>
		internal void ReportKeyStatus()
		{
			ResetSignatures();
			if (_monitor == null)
			{
				throw new EngineException(508, "No UserIdSetMonitor, should not happen!");
			}
			TextBuffer timeText = new TextBuffer();
			TextBuffer nameText = new TextBuffer();
			TextBuffer keyIdText = new TextBuffer();
			TextBuffer fingerprintText = new TextBuffer();
			PgpKey2 key = GetKey(preferSecret: false);
			Core.ObjectList revocations = key.GetSignatureList();
			for (int i = 0; i < revocations._zNE(); i++)
			{
				nameText._nyB();
				keyIdText._nyB();
				KeyRevocationPacket revocation = (KeyRevocationPacket)revocations._ikd(i);
				// Signers are looked up through the monitor first and fall back to the loaded
				// keyring only when the monitor returns null.
				PgpKey signer = _monitor.FindKey(revocation.GetKeyIdHex());
				if (signer == null && _keyring != null)
				{
					signer = LookupKey(revocation.GetKeyIdHex());
				}
				if (signer == null)
				{
					keyIdText._ogD(revocation.GetKeyIdHex());
					revocation.SetRevocationStatus(3);
				}
				else
				{
					signer.WriteExpirationInfo(nameText);
					signer.WriteSignerInfo(keyIdText);
					fingerprintText._ogD(signer.GetKeyId());
					// Entries already marked 2 or 4 keep their status and are not verified again.
					if (revocation.GetRevocationStatus() != 2 && revocation.GetRevocationStatus() != 4)
					{
						SignaturePacket signature = revocation.GetRevocationSignature();
						PublicKeyPacket primaryKey = revocation.GetPrimaryKey();
						if (EnsurePublicKey().VerifyCertification(signer.EnsurePublicKey(), signature, primaryKey))
						{
							revocation.SetRevocationStatus(2);
						}
						else
						{
							revocation.SetRevocationStatus(1);
						}
					}
				}
				timeText._nyB();
				PgpHelper.AppendFormattedTime(revocation.GetRevocationCreationTime(), "dd-MMM-yyyy HH:mm:ss", timeText);
				// WriteExpirationInfo appends this key's name after any signer name already
				// written into nameText in this pass.
				WriteExpirationInfo(nameText);
				_monitor.OnKeyDetails(nameText._Aac(), keyIdText._Aac(), nameText._Aac(), PgpHelper.GetPublicKeyAlgorithmName(revocation.GetPublicKeyAlgorithmNumber()), fingerprintText._Aac(), PgpHelper.GetHashAlgorithmName(revocation.GetHashAlgorithmNumber()), timeText._Aac(), revocation.GetSignatureTypeNumber(), revocation.GetRevocationStatus());
			}
			Core.ObjectList userIds = key.GetUserIdList();
			for (int j = 0; j < userIds._zNE(); j++)
			{
				UserIdPacket2 userIdPacket = (UserIdPacket2)userIds._ikd(j);
				string userId = userIdPacket.GetUserIdText();
				// A user id carrying its own certification is reported with this key's label and
				// fingerprint and with the fixed values 19 and 2.
				if (userIdPacket.HasCertification())
				{
					keyIdText._nyB();
					WriteKeyIdLabel(keyIdText);
					nameText._nyB();
					WriteExpirationInfo(nameText);
					timeText._nyB();
					PgpHelper.AppendFormattedTime(userIdPacket.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", timeText);
					_monitor.OnKeyDetails(userId, keyIdText._Aac(), nameText._Aac(), PgpHelper.GetPublicKeyAlgorithmName(userIdPacket.GetHashAlgorithmId()), key.GetFingerprint(), PgpHelper.GetHashAlgorithmName(userIdPacket.GetSignatureVersion()), timeText._Aac(), 19, 2);
				}
				for (int k = 0; k < userIdPacket.GetOtherSignatureCount(); k++)
				{
					// Only signatures whose type byte is 0 are resolved and verified. Others are
					// reported with the byte they already carry.
					if (userIdPacket.GetSignatureTypeByte(k) == 0)
					{
						PgpKey certifier = _monitor.FindKey(userIdPacket.GetOtherSignatureKeyId(k));
						if (certifier == null && _keyring != null)
						{
							certifier = LookupKey(userIdPacket.GetOtherSignatureKeyId(k));
						}
						if (certifier == null)
						{
							// With no certifier found, the byte becomes 3 and the notation name is
							// left unchanged.
							userIdPacket.SetSignatureTypeByte(k, 3);
						}
						else
						{
							SignaturePacket signature2 = userIdPacket.GetOtherSignature(k);
							UserIdPacket packet = userIdPacket.GetUserId();
							if (EnsurePublicKey().VerifyCertification(certifier.EnsurePublicKey(), signature2, packet))
							{
								userIdPacket.SetSignatureTypeByte(k, 2);
							}
							else
							{
								userIdPacket.SetSignatureTypeByte(k, 1);
							}
							fingerprintText._ogD(certifier.GetKeyId());
							nameText._nyB();
							certifier.WriteExpirationInfo(nameText);
							// The certifier's name is stored on the packet, so the report just
							// below reads it back through GetNotationName.
							userIdPacket.SetNotationName(k, nameText._Aac());
						}
					}
					timeText._nyB();
					PgpHelper.AppendFormattedTime(userIdPacket.GetOtherSignatureTime(k), "dd-MMM-yyyy HH:mm:ss", timeText);
					_monitor.OnKeyDetails(userId, userIdPacket.GetOtherSignatureKeyId(k), userIdPacket.GetNotationName(k), PgpHelper.GetPublicKeyAlgorithmName(userIdPacket.GetOtherSignatureHashAlgorithm(k)), fingerprintText._Aac(), PgpHelper.GetHashAlgorithmName(userIdPacket.GetOtherSignatureVersion(k)), timeText._Aac(), userIdPacket.GetOtherSignatureType(k), userIdPacket.GetSignatureTypeByte(k));
				}
			}
		}

		/// <summary>
		/// AddSubkey receives the current _publicKey, which may be null. A missing public half is
		/// then rebuilt from the updated secret half.
		/// </summary>
		internal void UpdateSelfSignature(string userId, string algorithm, int keyBits, int keyFlags, uint expiration, byte signatureType)
		{
			ResetSignatures();
			if (!HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			TextBuffer passphrase = new TextBuffer();
			CopyPassphraseTo(passphrase);
			GetSecretKey().AddSubkey(passphrase._Aac(), userId, algorithm, keyBits, keyFlags, expiration, signatureType, _publicKey);
			if (!HasPublicKey())
			{
				PgpKey2 publicKey = new PgpKey2();
				SetPublicKey(publicKey);
				GetSecretKey().CopyTo(EnsurePublicKey());
			}
		}

		/// <summary>
		/// The first status message is sent before the secret-half check, so a monitor sees it even
		/// when 114 is then thrown.
		/// </summary>
		internal void ChangeExpirationTime(uint seconds)
		{
			TextBuffer message = new TextBuffer();
			ResetSignatures();
			message._ogD("Changing expiration time to \"");
			message._Bm(seconds);
			message._ENd(" sec\"");
			NotifyStatus(message._Aac());
			if (!HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			TextBuffer passphrase = new TextBuffer();
			CopyPassphraseTo(passphrase);
			// The secret half signs its own expiration change. The public half gets the same
			// change signed by the secret half, or is rebuilt from it when absent.
			GetSecretKey().SetExpiration(GetSecretKey(), passphrase._Aac(), seconds);
			if (HasPublicKey())
			{
				EnsurePublicKey().SetExpiration(GetSecretKey(), passphrase._Aac(), seconds);
			}
			else
			{
				PgpKey2 publicKey = new PgpKey2();
				SetPublicKey(publicKey);
				GetSecretKey().CopyTo(EnsurePublicKey());
			}
			NotifyStatus("The expiration time is changed");
		}

		/// <summary>
		/// The secret-half check comes first, so a key without a secret half reports 114 even for
		/// an invalid user id; error 121 comes only from PgpHelper.IsValidUserId.
		/// </summary>
		internal void ChangeUserIdTrust(string userId, byte trust)
		{
			ResetSignatures();
			if (!HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			if (!PgpHelper.IsValidUserId(userId))
			{
				throw new EngineException(121, PgpHelper.GetErrorDescription(121));
			}
			TextBuffer passphrase = new TextBuffer();
			CopyPassphraseTo(passphrase);
			GetSecretKey().CertifyUserId(GetSecretKey(), passphrase._Aac(), trust, userId);
			if (HasPublicKey())
			{
				EnsurePublicKey().CertifyUserId(GetSecretKey(), passphrase._Aac(), trust, userId);
			}
			else
			{
				PgpKey2 publicKey = new PgpKey2();
				SetPublicKey(publicKey);
				GetSecretKey().CopyTo(EnsurePublicKey());
			}
		}

		/// <summary>
		/// The revoker is identified by the text from its WriteSignerInfo. An id already present on
		/// the secret half throws 114 before any passphrase is asked for. The change goes to both
		/// halves, or the public half is rebuilt from the secret one.
		/// </summary>
		internal void AddRevoker(PgpKey revoker, bool sensitive, byte revokerClass, int signerMode)
		{
			TextBuffer revokerKeyId = new TextBuffer();
			ResetSignatures();
			revoker.ResetSignatures();
			revoker.WriteSignerInfo(revokerKeyId);
			if (!HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			if (GetSecretKey().HasRevokerKey(revokerKeyId._Aac()))
			{
				throw new EngineException(114, "This key has already been designated as a revoker");
			}
			TextBuffer passphrase = new TextBuffer();
			string text = GetSigningUserId(signerMode);
			CopyPassphraseTo(passphrase);
			GetSecretKey().AddRevokerKey(GetSecretKey(), passphrase._Aac(), revokerClass, revokerKeyId._Aac(), sensitive, text, signerMode);
			if (HasPublicKey())
			{
				EnsurePublicKey().AddRevokerKey(GetSecretKey(), passphrase._Aac(), revokerClass, revokerKeyId._Aac(), sensitive, text, signerMode);
				return;
			}
			PgpKey2 publicKey = new PgpKey2();
			SetPublicKey(publicKey);
			GetSecretKey().CopyTo(EnsurePublicKey());
		}

		/// <summary>
		/// Copies the revocation signature from the other key's public half into each half this key
		/// holds; with neither half present, nothing changes.
		/// </summary>
		internal void MergeRevocationCert(PgpKey revocationKey)
		{
			if (!revocationKey.IsRevocationKey() || !revocationKey.HasPublicKey())
			{
				throw new EngineException(508, "Not revocation cert key, should not happen!");
			}
			if (HasPublicKey())
			{
				_publicKey.CopyRevocationSignature(revocationKey.EnsurePublicKey());
			}
			if (HasSecretKey())
			{
				_secretKey.CopyRevocationSignature(revocationKey.EnsurePublicKey());
			}
		}

		/// <summary>
		/// The issuer's signature states are reset too, and its secret half and passphrase sign.
		/// PgpKey2.AddRevoker runs on each held half with the user id, trust, level and reason. A
		/// missing public half is then rebuilt from the secret half.
		/// </summary>
		internal void AddUserIdCertification(PgpKey issuer, string userId, byte trust, int level, string reason, int signerMode)
		{
			ResetSignatures();
			issuer.ResetSignatures();
			if (!issuer.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			TextBuffer passphrase = new TextBuffer();
			issuer.CopyPassphraseTo(passphrase);
			string text = GetSigningUserId(signerMode);
			if (HasPublicKey())
			{
				EnsurePublicKey().AddRevoker(issuer.GetSecretKey(), passphrase._Aac(), userId, trust, level, reason, text, signerMode);
			}
			if (HasSecretKey())
			{
				GetSecretKey().AddRevoker(issuer.GetSecretKey(), passphrase._Aac(), userId, trust, level, reason, text, signerMode);
				if (!HasPublicKey())
				{
					PgpKey2 publicKey = new PgpKey2();
					SetPublicKey(publicKey);
					GetSecretKey().CopyTo(EnsurePublicKey());
				}
			}
		}

		/// <summary>
		/// Throws 508 unless one of the halves already has revokerId; the output comes from the
		/// public half, derived from the secret half if needed.
		/// </summary>
		internal void GenerateRevocationCert(string revokerId, TextBuffer output)
		{
			if (!CanGenerateRevocation(revokerId))
			{
				throw new EngineException(508, "Cannot generate revocation cert, should not happen!");
			}
			EnsurePublicKey().GenerateRevocationCert(revokerId, output);
		}

		/// <summary>
		/// The current passphrase from CopyPassphraseTo is required to re-protect the secret half
		/// with newPassphrase.
		/// </summary>
		internal void ChangePassphrase(string newPassphrase, bool flag)
		{
			ResetSignatures();
			NotifyStatus("Changing passphrase");
			if (!HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			TextBuffer passphrase = new TextBuffer();
			CopyPassphraseTo(passphrase);
			GetSecretKey().SetPassphraseAll(passphrase._Aac(), newPassphrase, flag);
			NotifyStatus("The passphrase is changed");
		}

		/// <summary>
		/// With a provider, the stored text is placed in a one-element array, and the provider may
		/// replace element 0. That final value is applied to the secret half and written to the
		/// caller's buffer. Without a provider, the stored text is used directly. Callers check
		/// HasSecretKey before this call.
		/// </summary>
		internal void CopyPassphraseTo(TextBuffer passphrase)
		{
			ResetSignatures();
			if (_passphraseProvider != null)
			{
				passphrase._ogD(GetPrimaryUserId());
				string[] array = new string[1] { passphrase._Aac() };
				TextBuffer expirationInfo = new TextBuffer();
				TextBuffer keyIdLabel = new TextBuffer();
				WriteExpirationInfo(expirationInfo);
				WriteKeyIdLabel(keyIdLabel);
				_passphraseProvider.OnNotify(expirationInfo._Aac(), keyIdLabel._Aac(), array);
				GetSecretKey().SetPrimaryPassphrase(array[0]);
				passphrase._ogD(array[0]);
			}
			else
			{
				GetSecretKey().SetPrimaryPassphrase(GetPrimaryUserId());
				passphrase._ogD(GetPrimaryUserId());
			}
		}

		/// <summary>
		/// Returns false when there is no secret half, or when SetPrimaryPassphrase throws any
		/// exception; the exception itself is discarded.
		/// </summary>
		internal bool TryUnlock(string passphrase)
		{
			ResetSignatures();
			if (GetSecretKey() == null)
			{
				return false;
			}
			try
			{
				GetSecretKey().SetPrimaryPassphrase(passphrase);
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the public half from the secret half only once and keeps it. Returns null only
		/// when both halves are null.
		/// </summary>
		internal PgpKey2 EnsurePublicKey()
		{
			if (_publicKey == null && HasSecretKey())
			{
				_publicKey = new PgpKey2();
				GetSecretKey().CopyTo(_publicKey);
			}
			return _publicKey;
		}

		internal void SetPublicKey(PgpKey2 key)
		{
			_publicKey = key;
		}

		internal PgpKey2 GetSecretKey()
		{
			return _secretKey;
		}

		internal void SetSecretKey(PgpKey2 key)
		{
			_secretKey = key;
		}

		internal void SetUserIdMonitor(PgpOperationBase monitor)
		{
			_monitor = monitor;
		}

		internal void SetPassphraseProvider(PgpNotifyingStream provider)
		{
			_passphraseProvider = provider;
		}

		internal bool ContainsUserId(string userId)
		{
			if (_secretKey != null && _secretKey.HasUserId(userId))
			{
				return true;
			}
			if (_publicKey != null && _publicKey.HasUserId(userId))
			{
				return true;
			}
			return false;
		}

		internal bool CanGenerateRevocation(string revokerId)
		{
			if (_secretKey != null && _secretKey.HasRevoker(revokerId))
			{
				return true;
			}
			if (_publicKey != null && _publicKey.HasRevoker(revokerId))
			{
				return true;
			}
			return false;
		}

		internal void MergeKeys(int direction)
		{
			if (HasPublicKey() && HasSecretKey())
			{
				if (direction == 1)
				{
					_publicKey.RefreshSignatureLists(_secretKey);
				}
				else if (direction == 2)
				{
					_secretKey.RefreshSignatureLists(_publicKey);
				}
			}
		}

		/// <summary>
		/// Order: the secret half when preferred and present, then the public half, then the secret
		/// half. For example, preferSecret false with only a secret half still returns the secret
		/// half. An empty key throws 508.
		/// </summary>
		private PgpKey2 GetKey(bool preferSecret)
		{
			if (preferSecret && _secretKey != null)
			{
				return _secretKey;
			}
			if (_publicKey != null)
			{
				return _publicKey;
			}
			if (_secretKey != null)
			{
				return _secretKey;
			}
			throw new EngineException(508, "No PGPKey, should not happen!");
		}

		/// <summary>
		/// Only signerMode 99 signs with the loaded user id; every other mode passes "*".
		/// </summary>
		private string GetSigningUserId(int signerMode)
		{
			if (signerMode != 99)
			{
				return "*";
			}
			return GetUserId();
		}

		/// <summary>
		/// Takes over the found key's half objects themselves, so that key and this one share the
		/// same PgpKey2 instances.
		/// </summary>
		private void CopyKeysFrom(PgpKey key)
		{
			SetSecretKey(key._secretKey);
			SetPublicKey(key._publicKey);
		}

		/// <summary>
		/// Called at the start of most operations so that they do not depend on signature states
		/// left by an earlier call.
		/// </summary>
		private void ResetSignatures()
		{
			if (_publicKey != null)
			{
				_publicKey.ResetSignatureStates();
			}
			if (_secretKey != null)
			{
				_secretKey.ResetSignatureStates();
			}
		}

		private void NotifyStatus(string message)
		{
			if (_monitor != null)
			{
				_monitor.OnUserId(message);
			}
		}

		/// <summary>
		/// The listener is taken from _monitor at creation, so SetUserIdMonitor must be called
		/// before loading for the keyring to report to it.
		/// </summary>
		internal void CreateKeyring()
		{
			_keyring = new PgpKeyring();
			_keyring.SetListener(_monitor);
		}

		internal void LoadKeyring(string keyringDir, string publicRing, string secretRing)
		{
			if (_keyring == null)
			{
				throw new EngineException(508, "keyring is null, should not happen!");
			}
			// The files are checked before any loading starts.
			_keyring.CheckKeyringFiles(keyringDir, publicRing, secretRing);
			_keyring.LoadKeyring(keyringDir, publicRing, secretRing);
		}

		internal void LoadKeyringBytes(byte[] data, int length)
		{
			if (_keyring == null)
			{
				throw new EngineException(508, "keyring is null, should not happen!");
			}
			_keyring.LoadKeysFromData(data, length);
		}

		internal void LoadKeyringPair(byte[] publicData, int publicLength, byte[] secretData, int secretLength)
		{
			if (_keyring == null)
			{
				throw new EngineException(508, "keyring is null, should not happen!");
			}
			_keyring.LoadKeysFromBytes(publicData, publicLength, secretData, secretLength);
		}

		internal PgpKey LookupKey(string userId)
		{
			if (_keyring == null)
			{
				throw new EngineException(508, "keyring is null, should not happen!");
			}
			return _keyring.FindKey(userId);
		}

		/// <summary>
		/// Writes a key-id header and then dumps of the secret half and the public half, with a
		/// placeholder line for each missing half. Lines end in CRLF, and the result reflects only
		/// the flags passed.
		/// </summary>
		public string Describe(bool verbose, bool includePublic, bool includeSecret)
		{
			_description._nyB();
			_description._ENd("[KeyId: ");
			WriteKeyIdLabel(_description);
			_description._ENd("]\r\n");
			if (includeSecret)
			{
				if (_secretKey != null)
				{
					_description._ENd(">Secret Key:\r\n");
					Core.ObjectList secretPackets = new Core.ObjectList();
					PgpKey2.CollectKeyPackets(_secretKey, false, secretPackets);
					Packet.WritePacketDump(_description, secretPackets, verbose);
				}
				else
				{
					_description._ENd(">No Secret Key\r\n");
				}
			}
			if (includePublic)
			{
				if (_publicKey != null)
				{
					_description._ENd(">Public Key:\r\n");
					Core.ObjectList publicPackets = new Core.ObjectList();
					PgpKey2.CollectKeyPackets(_publicKey, false, publicPackets);
					Packet.WritePacketDump(_description, publicPackets, verbose);
				}
				else
				{
					_description._ENd(">No Public Key\r\n");
				}
			}
			return _description._Aac();
		}

		public override string ToString()
		{
			return Describe(verbose: true, includePublic: true, includeSecret: true);
		}

		/// <summary>
		/// Generates the secret half, copies it into a new public half, and stores the passphrase,
		/// so later CopyPassphraseTo calls without a provider use it.
		/// </summary>
		public static PgpKey CreateFromParts(string userId, string passphrase, int algorithm, byte hashAlgorithm, byte symmetricAlgorithm, byte compressionAlgorithm, int keyBits, byte subkeyAlgorithm, int subkeyBits, int keyFlags, int subkeyFlags, uint expiration, bool firstOption, bool secondOption)
		{
			PgpKey key = new PgpKey();
			key._publicKey = new PgpKey2();
			key._secretKey = PgpKey2.CreateKey(userId, passphrase, algorithm, hashAlgorithm, symmetricAlgorithm, compressionAlgorithm, keyBits, subkeyAlgorithm, subkeyBits, keyFlags, subkeyFlags, expiration, firstOption, secondOption);
			key._passphrase._ogD(passphrase);
			key._secretKey.CopyTo(key._publicKey);
			return key;
		}
	}
}
