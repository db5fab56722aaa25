/*
 * Manages a PGP keyring and a current key for its callers. Public methods pack their arguments
 * into an object array and pass an operation code to Execute. Execute dispatches to a private Do*
 * method, reports any EngineException through ReportError and the listener, then rethrows it. Most
 * operations act on currentKey, which SetCurrentKey keeps non-null and wires back to this editor
 * for user-id and passphrase callbacks. Settings arrive by name through GetOrSetOption and are
 * kept in fields that key creation, hash selection, export and revocation read later. Listings
 * clear a shared output buffer that the Print* callbacks fill with tab-separated rows, and log
 * text is filtered by logLevel before it goes to the listener.
 */
namespace Ibe200.Database
{
	using System;
	using System.Text;
	/// <summary>
	/// Registers itself as the keyring's listener and as each key's user-id monitor and passphrase
	/// provider. Callbacks raised by the keyring and keys therefore land in the override methods
	/// further down, which turn them into log lines, listener events and output rows.
	/// </summary>
	class KeyEditor : PgpOperationBase
	{


		/// <summary>
		/// Operation codes read by Execute's switch. The public wrappers pass either these names or
		/// the same numbers as literals, so changing a value means updating both the wrapper and
		/// the case.
		/// </summary>
		private const int OpListKeys = 0;
		private const int OpSaveKeyring = 1;
		private const int OpImportKey = 2;
		private const int OpDeleteKey = 3;
		private const int OpCreateKey = 4;
		private const int OpAddUserId = 5;
		private const int OpExportSecretKey = 6;
		private const int OpSignUserId = 7;
		private const int OpSetExpiration = 8;
		private const int OpChangePassphrase = 9;
		/// <summary>
		/// Never null once constructed: the constructor and SetCurrentKey both install a fresh
		/// empty PgpKey instead of null.
		/// </summary>
		private PgpKey currentKey;
		private int publicKeyLength;
		private int subKeyLength;
		private int keyUsage;
		private int subkeyUsage;
		/// <summary>
		/// Kept in days and converted to seconds through PgpHelper.DaysToSeconds whenever a key or
		/// subkey is created.
		/// </summary>
		private int keyValidityDays;
		/// <summary>
		/// Gate for the logging callbacks. At 1 OnUserId gets through, 2 adds OnSubkey and the
		/// packet and key descriptions, and 3 adds OnSignerId and the fuller dumps. At 0 nothing is
		/// logged.
		/// </summary>
		private int logLevel;
		private bool importAllKeys;
		private bool autoSelectHash;
		private bool createRsaSubkeyForEncrypt;
		private bool allowEmptyPassword;
		private bool changeSubkeyPassphrase;
		/// <summary>
		/// Only the set side of the RevocationCode option writes this field. DoRevokeKey passes it
		/// on, while reads of the option report the current key's own code instead.
		/// </summary>
		private int revocationCode;
		/// <summary>
		/// Passed unchanged to the certify, revoke and add-revoker calls on the key. The
		/// constructor sets it to 2 after InitDefaults has run.
		/// </summary>
		private int keySelectionMethod;
		/// <summary>
		/// Set only when the owner implements IEditorListener. While it is null, every Notify* call
		/// and WriteLog does nothing.
		/// </summary>
		private IEditorListener listener;
		/// <summary>
		/// Holds the path given to the last LoadKeyringFiles call. Block imports and reset clear
		/// it.
		/// </summary>
		private TextBuffer inputText = new TextBuffer();
		private PgpKeyring keyring = new PgpKeyring();
		/// <summary>
		/// Shared result buffer. Listing operations clear it, WriteRow appends rows to it, and the
		/// listing returns its text.
		/// </summary>
		private TextBuffer output = new TextBuffer();
		/// <summary>
		/// Armored certificate from the most recent DoRevokeKey. It is cleared at the start of each
		/// revoke, so a failed revoke leaves it empty.
		/// </summary>
		private TextBuffer revocationCert = new TextBuffer();
		private TextBuffer signatureHashAlgorithm = new TextBuffer();
		private TextBuffer keyEncryptionAlgorithm = new TextBuffer();
		private TextBuffer publicKeyAlgorithm = new TextBuffer();
		private TextBuffer subKeyAlgorithm = new TextBuffer();
		private TextBuffer curve = new TextBuffer();
		private TextBuffer subkeyCurve = new TextBuffer();
		/// <summary>
		/// File names joined with a directory path when loading, saving and importing keyrings.
		/// Their default values also decide whether LoadKeyringFiles reads anything at all.
		/// </summary>
		private TextBuffer publicKeyringFile = new TextBuffer();
		private TextBuffer secretKeyringFile = new TextBuffer();
		/// <summary>
		/// Set side of the RevocationReason option, read only by DoRevokeKey. Reads of the option
		/// report the current key's reason instead.
		/// </summary>
		private TextBuffer revocationReason = new TextBuffer();

		private const int OpExportPublicKey = 10;
		private const int OpListSignatures = 11;
		private const int OpListSubkeys = 12;
		private const int OpReset = 13;
		private const int OpLoadKeyring = 14;
		private const int OpVerifyPassphrase = 15;
		private const int OpImportKeyData = 16;
		private const int OpRevokeKey = 17;
		private const int OpAddRevoker = 18;
		private const int OpAddSubkey = 19;
		private const int OpImportKeyBlock = 20;

		/// <summary>
		/// Defaults are set before the keyring and the initial empty key are wired up, so both
		/// report back to this instance from the start.
		/// </summary>
		public KeyEditor(object owner, object config) : base(config)
		{
			if (owner is IEditorListener)
				listener = (IEditorListener)owner;
			InitDefaults();
			keyring.SetListener(this);
			currentKey = new PgpKey();
			currentKey.SetUserIdMonitor(this);
			currentKey.SetPassphraseProvider(this);
			keySelectionMethod = 2;
		}
		public PgpKey GetCurrentKey()
		{
			return currentKey;
		}
		/// <summary>
		/// A null key is replaced by an empty PgpKey. The key is then registered so its user-id and
		/// passphrase callbacks reach this editor's logging and OnNotify.
		/// </summary>
		public void SetCurrentKey(PgpKey key)
		{
			currentKey = key != null ? key : new PgpKey();
			currentKey.SetUserIdMonitor(this);
			currentKey.SetPassphraseProvider(this);
		}

		public string GetInputText()
		{
			return inputText.GetString();
		}

		/// <summary>
		/// Always drops the loaded keys first. With an empty path and both file names still at
		/// their defaults, nothing is read and the current key becomes empty. Otherwise both files
		/// are loaded and the key FindKey returns for "*" becomes current. A direct call bypasses
		/// Execute, so a failure here is not reported.
		/// </summary>
		public void LoadKeyringFiles(string path)
		{
			keyring.ClearKeys();
			if (PgpHelper.IsEmptyString(path) && publicKeyringFile.IsEqual("pubring.gpg") && secretKeyringFile.IsEqual("secring.gpg"))
			{
				SetCurrentKey(null);
			}
			else
			{
				keyring.LoadKeyring(path, publicKeyringFile.GetString(), secretKeyringFile.GetString());
				SetCurrentKey(keyring.FindKey("*"));
			}
			// Records the path even when nothing was loaded, so GetInputText reflects the last
			// request.
			inputText.SetText(path);
		}

		/// <summary>
		/// Replaces the keyring contents with keys parsed from the given byte ranges. When both
		/// lengths are zero, the keyring stays empty and the current key is reset to an empty one.
		/// </summary>
		public void ImportKeyBlock(byte[] publicData, int publicLength, byte[] secretData, int secretLength)
		{
			keyring.ClearKeys();
			inputText.Clear();
			if (publicLength == 0 && secretLength == 0)
			{
				SetCurrentKey(null);
				return;
			}
			keyring.LoadKeysFromBytes(publicData, publicLength, secretData, secretLength);
			SetCurrentKey(keyring.FindKey("*"));
		}

		public int GetKeySelection()
		{
			return keySelectionMethod;
		}

		public void SetKeySelection(int method)
		{
			keySelectionMethod = method;
		}

		/// <summary>
		/// Backs the read-only CurrentKeyPrimaryKeyUsageFlags option.
		/// </summary>
		public int GetPrimaryKeyUsageFlags()
		{
			return currentKey.GetSecretSubkeyCount();
		}

		/// <summary>
		/// Returns the tab-separated rows that DoListKeys builds, one per key in the keyring.
		/// </summary>
		public string ListKeys()
		{
			return Execute(0,null);
		}

		public void SaveKeyring(string path)
		{
			object[] args = new object[] {path};
			Execute(1,args);
		}

		/// <summary>
		/// Imports from the keyring files at path and makes the key matched by userId current; the
		/// flow is described in DoImportKey.
		/// </summary>
		public void SelectKey(string path, string userId)
		{
			object[] args = new object[] {path, userId};
			Execute(2,args);
		}

		public void ImportPacket(byte[] data, string userId)
		{
			// The whole array is passed as the length, so every byte is parsed.
			int length = data.Length;
			object[] args = new object[] {data, length, userId};
			Execute(OpImportKeyData,args);
		}

		public void DeleteKey(string userId)
		{
			object[] args = new object[] {userId};
			Execute(3,args);
		}

		public void CreateKey(string userId, string passphrase)
		{
			object[] args = new object[] {userId, passphrase};
			Execute(4,args);
		}

		public void AddSubkey()
		{
			Execute(OpAddSubkey,null);
		}

		public void ImportKeyring(string path)
		{
			object[] args = new object[] {path};
			Execute(OpLoadKeyring,args);
		}

		public void ImportKeyBytes(byte[] publicData, byte[] secretData)
		{
			// Each array's full length is passed. Two empty arrays clear the keyring and reset the
			// current key.
			int secretLength = secretData.Length;
			int publicLength = publicData.Length;
			object[] args = new object[] {publicData, publicLength, secretData, secretLength};
			Execute(OpImportKeyBlock,args);
		}

		public void AddUserId(string userId)
		{
			object[] args = new object[] {userId};
			Execute(5,args);
		}

		public void ExportSecretKey(string path, bool useArmor)
		{
			object[] args = new object[] {path, useArmor};
			Execute(6,args);
		}

		public void SignUserId(string userId, string issuer)
		{
			object[] args = new object[] {userId, issuer};
			Execute(7,args);
		}

		public void SetExpiration(int days)
		{
			object[] args = new object[] {days};
			Execute(8,args);
		}

		public void SetPassphrase(string passphrase)
		{
			object[] args = new object[] {passphrase};
			Execute(9,args);
		}

		public void ExportPublicKey(string path, bool useArmor)
		{
			object[] args = new object[] {path, useArmor};
			Execute(10,args);
		}

		public string ListSignatures()
		{
			return Execute(OpListSignatures,null);
		}

		public string ListSubkeys()
		{
			return Execute(OpListSubkeys,null);
		}

		/// <summary>
		/// DoVerifyPassphrase returns "TRUE" on success and "" otherwise, so a non-empty result
		/// means the passphrase unlocked the current key.
		/// </summary>
		public bool VerifyPassphrase(string passphrase)
		{
			object[] args = new object[] {passphrase};
			return Execute(OpVerifyPassphrase,args).Length > 0;
		}

		/// <summary>
		/// Returns the armored revocation certificate. An empty or "*" key id revokes under the
		/// current key's own id.
		/// </summary>
		public string RevokeKey(string keyId)
		{
			object[] args = new object[] {keyId};
			return Execute(OpRevokeKey,args);
		}

		public void AddRevoker(string userId)
		{
			object[] args = new object[] {userId};
			Execute(OpAddRevoker,args);
		}

		public void ResetKeyring()
		{
			Execute(13,null);
		}
		/// <summary>
		/// Tests the option name branch by branch. A read returns the value as text, and a write
		/// stores the parsed value and falls through to return "". Read-only names are tested
		/// together with IsGet, so a write to one of them falls through to the base class, the same
		/// as an unknown name.
		/// </summary>
		protected internal override string GetOrSetOption(ConfigItem option)
		{
			if (option.IsName("PublicKeyLength"))
			{
				// Numbers and booleans are turned into text by string concatenation, so booleans
				// read back as "True" or "False".
				if (option.IsGet())
					return ""+publicKeyLength;
				publicKeyLength = option.GetInt();
			}
			else if (option.IsName("DSAPublicSubKeyLength"))
			{
				if (option.IsGet())
					return ""+subKeyLength;
				subKeyLength = option.GetInt();
			}
			else if (option.IsName("KeyUsage"))
			{
				if (option.IsGet())
					return ""+keyUsage;
				keyUsage = option.GetInt();
			}
			else if (option.IsName("SubkeyUsage"))
			{
				if (option.IsGet())
					return ""+subkeyUsage;
				subkeyUsage = option.GetInt();
			}
			else if (option.IsGet() && option.IsName("CurrentKeyPrimaryKeyUsageFlags"))
			{
				return ""+GetPrimaryKeyUsageFlags();
			}
			else if (option.IsName("PublicKeySignatureHashAlgorithm"))
			{
				if (option.IsGet())
					return signatureHashAlgorithm.GetString();
				signatureHashAlgorithm.SetText(option.GetValue());
			}
			else if (option.IsName("KeyEncryptionAlgorithm"))
			{
				if (option.IsGet())
					return keyEncryptionAlgorithm.GetString();
				keyEncryptionAlgorithm.SetText(option.GetValue());
			}
			else if (option.IsName("PublicKeyAlgorithm"))
			{
				if (option.IsGet())
					return publicKeyAlgorithm.GetString();
				publicKeyAlgorithm.SetText(option.GetValue());
			}
			else if (option.IsName("SubKeyAlgorithm"))
			{
				if (option.IsGet())
					return subKeyAlgorithm.GetString();
				subKeyAlgorithm.SetText(option.GetValue());
			}
			else if (option.IsName("Curve"))
			{
				if (option.IsGet())
					return curve.GetString();
				curve.SetText(option.GetValue());
			}
			else if (option.IsName("SubkeyCurve"))
			{
				if (option.IsGet())
					return subkeyCurve.GetString();
				subkeyCurve.SetText(option.GetValue());
			}
			else if (option.IsName("KeyValidityTime"))
			{
				if (option.IsGet())
					return ""+keyValidityDays;
				keyValidityDays = option.GetInt();
			}
			else if (option.IsName("RawKeyData") && option.IsGet())
			{
				var raw = new TextBuffer();
				WriteRawKeyData(raw);
				return raw.GetString();
			}
			else if (option.IsName("ImportAllKeys"))
			{
				if (option.IsGet())
					return ""+importAllKeys;
				importAllKeys = option.GetBool();
			}
			else if (option.IsName("PublicKeyringFile"))
			{
				if (option.IsGet())
					return publicKeyringFile.GetString();
				publicKeyringFile.SetText(option.GetValue());
			}
			else if (option.IsName("SecretKeyringFile"))
			{
				if (option.IsGet())
					return secretKeyringFile.GetString();
				secretKeyringFile.SetText(option.GetValue());
			}
			else if (option.IsName("VersionHeader"))
			{
				// The version header, key id length, preference lists and FIPS mode live on the
				// static PgpHelper. Setting them here therefore affects every editor in the
				// process, not just this one.
				if (option.IsGet())
					return PgpHelper.GetLibraryVersion();
				PgpHelper.SetLibraryVersion(option.GetValue());
			}
			else if (option.IsName("KeyIdLength"))
			{
				if (option.IsGet())
					return ""+PgpHelper.ScratchBlockCount;
				// Only 8 is kept as given. Any other value, such as 16 or 0, stores 4.
				PgpHelper.ScratchBlockCount = option.GetInt()== 8 ? 8 : 4;
			}
			else if (option.IsName("KeyPreferredSymmetricAlgorithms") && option.IsGet())
			{
				var symmetric = new TextBuffer();
				GetCurrentKey().WritePreferredSymmetric(symmetric);
				return PgpHelper.FormatAlgorithmList(OpListSignatures,symmetric.GetBytes());
			}
			else if (option.IsName("KeyPreferredHashAlgorithms") && option.IsGet())
			{
				var hash = new TextBuffer();
				GetCurrentKey().WritePreferredHashes(hash);
				return PgpHelper.FormatAlgorithmList(21,hash.GetBytes());
			}
			else if (option.IsName("KeyPreferredCompressionAlgorithms") && option.IsGet())
			{
				var compression = new TextBuffer();
				GetCurrentKey().WritePreferredCompression(compression);
				return PgpHelper.FormatAlgorithmList(22,compression.GetBytes());
			}
			else if (option.IsName("LogLevel"))
			{
				if (option.IsGet())
					return ""+logLevel;
				logLevel = option.GetInt();
			}
			else if (option.IsName("PreferredSymmetricAlgorithms"))
			{
				// Reads join PgpHelper's preference bytes into a list. Writes split the text,
				// convert each entry to a byte and hand the whole array to PgpHelper.
				if (option.IsGet())
					return StringUtil.JoinValues(StringUtil.ToIntArray(8,PgpHelper.GetSymmetricPreferences()));
				var symmetricIds = StringUtil.ToByteArray(8,StringUtil.SplitValues(option.GetValue()));
				PgpHelper.AddSymmetricPreferences(symmetricIds,symmetricIds.Length);
			}
			else if (option.IsName("PreferredHashAlgorithms"))
			{
				if (option.IsGet())
					return StringUtil.JoinValues(StringUtil.ToIntArray(8,PgpHelper.GetHashPreferences()));
				var hashIds = StringUtil.ToByteArray(8,StringUtil.SplitValues(option.GetValue()));
				PgpHelper.AddHashPreferences(hashIds,hashIds.Length);
			}
			else if (option.IsName("PreferredCompressionAlgorithms"))
			{
				if (option.IsGet())
					return StringUtil.JoinValues(StringUtil.ToIntArray(8,PgpHelper.GetCompressionPreferences()));
				var compressionIds = StringUtil.ToByteArray(8,StringUtil.SplitValues(option.GetValue()));
				PgpHelper.AddCompressionPreferences(compressionIds,compressionIds.Length);
			}
			else if (option.IsName("AutoSelectDSASignatureHashAlgorithm") || option.IsName("EnsureValidDSASignatureHashAlgorithm"))
			{
				if (option.IsGet())
					return ""+autoSelectHash;
				autoSelectHash = option.GetBool();
			}
			else if (option.IsName("CreateRsaSubkeyForEncrypt"))
			{
				if (option.IsGet())
					return ""+createRsaSubkeyForEncrypt;
				createRsaSubkeyForEncrypt = option.GetBool();
			}
			else if (option.IsName("AllowEmptyPassword"))
			{
				if (option.IsGet())
					return ""+allowEmptyPassword;
				allowEmptyPassword = option.GetBool();
			}
			else if (option.IsName("ChangeSubkeyPassphrase"))
			{
				if (option.IsGet())
					return ""+changeSubkeyPassphrase;
				changeSubkeyPassphrase = option.GetBool();
			}
			else if (option.IsName("Revoker") && option.IsGet())
			{
				return GetCurrentKey().GetRevokers();
			}
			else if (option.IsName("RevocationCode"))
			{
				if (option.IsGet())
					return ""+GetCurrentKey().GetRevocationCode();
				revocationCode = option.GetInt();
			}
			else if (option.IsName("RevocationReason"))
			{
				if (option.IsGet())
					return GetCurrentKey().GetRevocationReason();
				revocationReason.SetText(option.GetValue());
			}
			else if (option.IsName("UseFipsCompliantAlgorithms"))
			{
				if (option.IsGet())
					return ""+PgpHelper.GetFipsMode();
				// Turning FIPS mode on replaces a CAST5 key encryption algorithm, matched
				// case-insensitively, with AES128. Turning it off leaves the algorithm as it is.
				PgpHelper.SetFipsMode(option.GetBool());
				if (PgpHelper.GetFipsMode() && keyEncryptionAlgorithm.IsEqualIgnoreCase("CAST5"))
					keyEncryptionAlgorithm.SetText("AES128");
			}
			else if (option.IsName("ContinueOnInvalidKey"))
			{
				// This setting is stored on the keyring itself rather than in this editor.
				if (option.IsGet())
					return ""+keyring.IsAllowPartial();
				keyring.SetAllowPartial(option.GetBool());
			}
			else if (option.IsName("KeySelectionMethod"))
			{
				if (option.IsGet())
					return ""+GetKeySelection();
				SetKeySelection(option.GetInt());
			}
			else
			{
				return base.GetOrSetOption(option);
			}
			return "";
		}
		/// <summary>
		/// Single dispatch point. The positions in args must match each case's casts, and an
		/// unknown code returns "". An EngineException is logged and sent to the listener through
		/// ReportError, then rethrown. Other exception types, such as a failed cast, pass through
		/// unreported.
		/// </summary>
		private string Execute(int operation,object[] args)
		{
			// Stays empty for operations that produce no text.
			var result = "";
			EngineException error = null;
			try
			{
				switch (operation)
				{
					case OpListKeys:
						result = DoListKeys();
						break;
					case OpSaveKeyring:
						DoSaveKeyring((string) args[0]);
						break;
					case OpLoadKeyring:
						LoadKeyringFiles((string) args[0]);
						break;
					case OpImportKeyBlock:
						ImportKeyBlock((byte[]) args[0], (int) args[1], (byte[]) args[2], (int) args[3]);
						break;
					case OpImportKey:
						DoImportKey((string) args[0], (string) args[1]);
						break;
					case OpImportKeyData:
						DoImportKeyData((byte[]) args[0], (int) args[1], (string) args[2]);
						break;
					case OpDeleteKey:
						DoDeleteKey((string) args[0]);
						break;
					case OpCreateKey:
						DoCreateKey((string) args[0], (string) args[1]);
						break;
					case OpAddSubkey:
						DoAddSubkey();
						break;
					case OpAddUserId:
						DoAddUserId((string) args[0]);
						break;
					case OpExportSecretKey:
						DoExportSecretKey((string) args[0], (bool) args[1]);
						break;
					case OpSignUserId:
						DoSignUserId((string) args[0], (string) args[1]);
						break;
					case OpSetExpiration:
						DoSetExpiration((int) args[0]);
						break;
					case OpChangePassphrase:
						DoChangePassphrase((string) args[0]);
						break;
					case OpExportPublicKey:
						DoExportPublicKey((string) args[0], (bool) args[1]);
						break;
					case OpListSignatures:
						result = DoListSignatures();
						break;
					case OpListSubkeys:
						result = DoListSubkeys();
						break;
					case OpReset:
						DoReset();
						break;
					case OpVerifyPassphrase:
						result = DoVerifyPassphrase((string) args[0]);
						break;
					case OpRevokeKey:
						result = DoRevokeKey((string) args[0]);
						break;
					case OpAddRevoker:
						DoAddRevoker((string) args[0]);
						break;
				}
			}
			catch (EngineException ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					ReportError(error.GetCode(), error.GetErrorMessage());
					throw error;
				}
			}
			return result;
		}
		/// <summary>
		/// Clears output, then handles each key in the keyring in turn. Three scratch buffers are
		/// filled from the key and passed, with the key's other values, to PrintKeyInfo, which logs
		/// the key, notifies the listener and appends one row. The buffers are cleared on every
		/// pass, so no value carries over from the previous key.
		/// </summary>
		private string DoListKeys()
		{
			output.Clear();
			OnUserId("Listing keys from current keyring");
			var userId = new TextBuffer();
			var keyId = new TextBuffer();
			var fingerprint = new TextBuffer();
			var keys = keyring.GetKeys();
			for (int i = 0;i < keys.Count();i++)
			{
				var key = (PgpKey) keys.ItemAt(i);
				userId.Clear();
				keyId.Clear();
				fingerprint.Clear();
				key.WriteExpirationInfo(userId);
				key.WriteKeyIdLabel(keyId);
				key.WriteSignerInfo(fingerprint);
				PrintKeyInfo(userId.GetString(), keyId.GetString(), fingerprint.GetString(), key.HasSecretKey(), key.GetAlgorithm(), key.GetKeyBits(), key.GetKeyId());
				// Adds a description of the key to the log at level 2 or higher.
				OnKeyRingSelected(key, true, true);
			}
			OnUserId("Finished key listing");
			return output.GetString();
		}
		private void DoSaveKeyring(string path)
		{
			keyring.SaveKeyring(path, publicKeyringFile.GetString(), secretKeyringFile.GetString());
		}
		/// <summary>
		/// The user id reaches the keyring inside a buffer that is read back after the import.
		/// Whatever the buffer holds then picks the new current key. importAllKeys is passed
		/// through to the keyring.
		/// </summary>
		private void DoImportKey(string path,string userId)
		{
			var selected = new TextBuffer();
			selected.SetText(userId);
			keyring.ImportKeyFromFile(path, publicKeyringFile.GetString(), secretKeyringFile.GetString(), selected, importAllKeys);
			SetCurrentKey(keyring.FindKey(selected.GetString()));
			if (currentKey != null)
			{
				OnSubkey("Current key:");
				OnKeyRingSelected(currentKey, true, true);
			}
		}
		/// <summary>
		/// Same flow as DoImportKey, except the key data comes from memory instead of keyring
		/// files.
		/// </summary>
		private void DoImportKeyData(byte[] data,int length,string userId)
		{
			var selected = new TextBuffer();
			selected.SetText(userId);
			keyring.ImportKeyFromData(data, length, selected, importAllKeys);
			SetCurrentKey(keyring.FindKey(selected.GetString()));
			if (currentKey != null)
			{
				OnSubkey("Current key:");
				OnKeyRingSelected(currentKey, true, true);
			}
		}
		/// <summary>
		/// Whether the deleted id belongs to the current key is decided before the delete. If it
		/// does, the current key moves to whatever FindKey returns for "*", or to an empty key when
		/// that is null.
		/// </summary>
		private void DoDeleteKey(string userId)
		{
			bool isCurrent = false;
			if (currentKey != null)
			{
				isCurrent = currentKey.ContainsUserId(userId) || currentKey.CanGenerateRevocation(userId);
			}
			keyring.DeleteKey(userId);
			if (isCurrent)
			{
				SetCurrentKey(keyring.FindKey("*"));
			}
		}
		/// <summary>
		/// Picks the signature hash, creates the key through the keyring and makes it current. A
		/// zero subKeyLength makes the subkey use publicKeyLength, and the validity days are
		/// converted to seconds.
		/// </summary>
		private void DoCreateKey(string userId,string passphrase)
		{
			var hashAlgorithm = new TextBuffer();
			OnUserId("Starting to create key");
			hashAlgorithm.CopyFrom(signatureHashAlgorithm);
			if (autoSelectHash)
			{
				// hashBits is the strength hint passed to SelectHashAlgorithm. It is 160 by
				// default, the curve's size for the two algorithm ids that take a curve, and 256
				// for other keys of 2048 bits or more. With the defaults, RSA at 1024 bits, it
				// stays 160; at 3072 bits it becomes 256.
				int hashBits = 160;
				byte algorithmId = PgpHelper.GetPublicKeyAlgorithmId(publicKeyAlgorithm.GetString());
				if (algorithmId == 19 || algorithmId == 22)
				{
					hashBits = PgpHelper.GetEccKeySize(PgpHelper.ValidateCurveForAlgorithm(algorithmId, curve.GetString()));
				}
				else if (publicKeyLength >= 2048)
				{
					hashBits = 256;
				}
				hashAlgorithm.SetText(PgpHelper.GetHashAlgorithmName(PgpHelper.SelectHashAlgorithm(publicKeyAlgorithm.GetString(), hashBits, PgpHelper.GetHashAlgorithmId(hashAlgorithm.GetString()))));
				// A log line is written only when auto-selection moved away from the configured
				// hash. The configured option itself is not changed.
				if (!hashAlgorithm.IsEqualIgnoreCase(signatureHashAlgorithm.GetString()))
				{
					var message = new TextBuffer();
					message.SetText("Auto change signature hash algorithm to \"");
					message.Append(hashAlgorithm.GetString());
					message.Append("\"");
					OnUserId(message.GetString());
				}
			}
			var key = keyring.CreateKey(userId, passphrase, publicKeyLength, subKeyLength > 0 ? subKeyLength : publicKeyLength, keyUsage, hashAlgorithm.GetString(), keyEncryptionAlgorithm.GetString(), publicKeyAlgorithm.GetString(), curve.GetString(), subKeyAlgorithm.GetString(), subkeyCurve.GetString(), subkeyUsage, PgpHelper.DaysToSeconds(keyValidityDays), createRsaSubkeyForEncrypt, allowEmptyPassword);
			SetCurrentKey(key);
		}
		/// <summary>
		/// Needs the secret part of the current key. The subkey settings mirror DoCreateKey,
		/// including the fallback to publicKeyLength when subKeyLength is zero.
		/// </summary>
		private void DoAddSubkey()
		{
			var message = new TextBuffer();
			message.SetText("Adding subkey to current key.");
			OnUserId(message.GetString());
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			// An unsupported hash throws here, before the key is changed.
			byte hashId = SelectSignatureHash(message);
			currentKey.UpdateSelfSignature(subKeyAlgorithm.GetString(), subkeyCurve.GetString(), subKeyLength > 0 ? subKeyLength : publicKeyLength, subkeyUsage, PgpHelper.DaysToSeconds(keyValidityDays), hashId);
		}
		/// <summary>
		/// The hash is chosen, and may fail, before the user id is validated. An unsupported hash
		/// is therefore reported ahead of an invalid user id.
		/// </summary>
		private void DoAddUserId(string userId)
		{
			var message = new TextBuffer();
			message.SetText("Adding user id \"");
			message.Append(userId);
			message.Append("\" to current key");
			OnUserId(message.GetString());
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			byte hashId = SelectSignatureHash(message);
			if (!PgpHelper.IsValidUserId(userId))
			{
				throw new EngineException(121, PgpHelper.GetErrorDescription(121));
			}
			currentKey.ChangeUserIdTrust(userId, hashId);
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			OnUserId("The user id is added to current key");
		}
		/// <summary>
		/// Encodes the secret key into a buffer, optionally armors it and writes the bytes to path.
		/// An IOException comes out of WriteFile as an EngineException.
		/// </summary>
		private void DoExportSecretKey(string path,bool useArmor)
		{
			var message = new TextBuffer();
			message.SetText("Exporting current secret key to \"");
			message.Append(path);
			message.Append("\" ");
			message.Append(useArmor ? "with" : "without");
			message.Append(" ASCII armor");
			OnUserId(message.GetString());
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			var data = new TextBuffer();
			OnSubkey("Exporting current key");
			PgpKey2.EncodeRevocationCert(currentKey.GetSecretKey(), data);
			OnKeyRingSelected(currentKey, true, true);
			if (useArmor)
			{
				var armored = new TextBuffer();
				OnSubkey("Starting ASCII armor encoding");
				// Armor kind 2 is used for secret key export; public export and revocation
				// certificates use 1.
				ArmoredStream.EncodeTo(armored, data.GetBytes(), data.GetLength(), 2);
				// The armored text replaces the raw bytes, so only the armored form is written.
				data.CopyFrom(armored);
				OnSubkey("Finished ASCII armor encoding");
			}
			WriteFile(path, data);
			OnUserId("Finished exporting secret key");
		}
		/// <summary>
		/// Certifies a user id of the current key with the secret key found under issuer. "*" skips
		/// the check that the user id exists. The issuer key is wired to this editor before
		/// CertifyUserId, so its passphrase requests also reach the listener.
		/// </summary>
		private void DoSignUserId(string userId,string issuer)
		{
			var message = new TextBuffer();
			message.SetText("Signing user id \"");
			message.Append(userId);
			message.Append("\" of current key by key \"");
			message.Append(issuer);
			message.Append("\"");
			OnUserId(message.GetString());
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			var target = new TextBuffer();
			byte hashId = SelectSignatureHash(message);
			target.SetText(userId);
			if (!target.IsEqual("*") && !currentKey.ContainsUserId(userId))
			{
				throw new EngineException(114, "The UserId does not exist in the current key.");
			}
			var issuerKey = keyring.FindKey(issuer);
			if (issuerKey == null || !issuerKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the issuer key.");
			}
			OnSubkey("Issuer key:");
			OnKeyRingSelected(issuerKey, true, true);
			issuerKey.SetUserIdMonitor(this);
			issuerKey.SetPassphraseProvider(this);
			currentKey.CertifyUserId(userId, issuerKey, hashId, keySelectionMethod);
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			OnUserId("Finished signing user id");
		}
		/// <summary>
		/// The days are converted to seconds before being applied. The current key must hold its
		/// secret part.
		/// </summary>
		private void DoSetExpiration(int days)
		{
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			currentKey.ChangeExpirationTime(PgpHelper.DaysToSeconds(days));
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
		}
		/// <summary>
		/// An empty passphrase is rejected first, unless allowEmptyPassword is set, and only then
		/// are the key checks made. changeSubkeyPassphrase is passed through to the key.
		/// </summary>
		private void DoChangePassphrase(string passphrase)
		{
			if (!allowEmptyPassword && PgpHelper.IsEmptyString(passphrase))
			{
				throw new EngineException(122, PgpHelper.GetErrorDescription(122));
			}
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			currentKey.ChangePassphrase(passphrase, changeSubkeyPassphrase);
		}
		/// <summary>
		/// Unlike secret export, this accepts a key that holds only a secret part. The value
		/// returned by EnsurePublicKey is what gets encoded.
		/// </summary>
		private void DoExportPublicKey(string path,bool useArmor)
		{
			var message = new TextBuffer();
			message.SetText("Exporting current public key to \"");
			message.Append(path);
			message.Append("\" ");
			message.Append(useArmor ? "with" : "without");
			message.Append(" ASCII armor");
			OnUserId(message.GetString());
			if (currentKey == null || (!currentKey.HasPublicKey() && !currentKey.HasSecretKey()))
			{
				throw new EngineException(114, "The key is empty.");
			}
			var data = new TextBuffer();
			OnSubkey("Exporting current key");
			PgpKey2.EncodeRevocationCert(currentKey.EnsurePublicKey(), data);
			OnKeyRingSelected(currentKey, true, true);
			if (useArmor)
			{
				var armored = new TextBuffer();
				OnSubkey("Starting ASCII armor encoding");
				ArmoredStream.EncodeTo(armored, data.GetBytes(), data.GetLength(), 1);
				data.CopyFrom(armored);
				OnSubkey("Finished ASCII armor encoding");
			}
			WriteFile(path, data);
			OnUserId("Finished exporting public key");
		}

		/// <summary>
		/// Clears output, then runs ReportKeyStatus. Any OnKeyDetails callbacks raised meanwhile
		/// reach PrintSignatureInfo, whose rows make up the returned text.
		/// </summary>
		private string DoListSignatures()
		{
			OnUserId("Listing signatures of current key");
			if (currentKey == null || (!currentKey.HasPublicKey() && !currentKey.HasSecretKey()))
			{
				throw new EngineException(114, "The key is empty.");
			}
			output.Clear();
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			currentKey.ReportKeyStatus();
			OnUserId("Finished signature listing");
			return output.GetString();
		}
		/// <summary>
		/// Clears output, then runs ReportUserIdSets. Any OnKeyInfo callbacks raised meanwhile
		/// reach PrintSubkeyInfo, whose rows make up the returned text.
		/// </summary>
		private string DoListSubkeys()
		{
			OnUserId("Listing subkeys of current key");
			if (currentKey == null || (!currentKey.HasPublicKey() && !currentKey.HasSecretKey()))
			{
				throw new EngineException(114, "The key is empty.");
			}
			output.Clear();
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			currentKey.ReportUserIdSets();
			OnUserId("Finished subkey listing");
			return output.GetString();
		}
		/// <summary>
		/// Returns "TRUE" or an empty string so the result fits Execute's string return;
		/// VerifyPassphrase turns it back into a bool.
		/// </summary>
		private string DoVerifyPassphrase(string passphrase)
		{
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			OnUserId("Starting verify passphrase of current key");
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			string result = currentKey.TryUnlock(passphrase) ? "TRUE" : "";
			OnUserId("Finished verify passphrase");
			return result;
		}
		/// <summary>
		/// The current key, which must hold its secret part, signs the revocation. An empty or "*"
		/// key id is replaced by the current key's own id label. The target is the current key when
		/// it can revoke that id itself, and otherwise the keyring's match. After the
		/// certification, the target's revocation certificate is armored into revocationCert and
		/// returned.
		/// </summary>
		private string DoRevokeKey(string keyId)
		{
			var message = new TextBuffer();
			message.SetText("Revoking key \"");
			message.Append(keyId);
			message.Append("\" by current key");
			OnUserId(message.GetString());
			revocationCert.Clear();
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			var hashId = SelectSignatureHash(message);
			var targetId = new TextBuffer();
			targetId.SetText(keyId);
			if (targetId.GetLength() <= 0 || targetId.IsEqual("*"))
			{
				currentKey.WriteKeyIdLabel(targetId);
				message.SetText("Use key id \"");
				message.Append(targetId.GetString());
				message.Append("\"");
				OnSubkey(message.GetString());
			}
			PgpKey target = null;
			if (currentKey.CanGenerateRevocation(targetId.GetString()))
			{
				target = currentKey;
			}
			else
			{
				target = FindKey(targetId.GetString());
			}
			if (target == null)
			{
				throw new EngineException(114, "Target key is not found.");
			}
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			// revocationCode and revocationReason come from the set side of the options, not from
			// the key.
			target.AddUserIdCertification(currentKey, targetId.GetString(), hashId, revocationCode, revocationReason.GetString(), keySelectionMethod);
			OnSubkey("Revoked key:");
			OnKeyRingSelected(target, true, true);
			OnUserId("The key is revoked");
			var cert = new TextBuffer();
			target.GenerateRevocationCert(targetId.GetString(), cert);
			// Uses armor kind 1, the same as public key export.
			ArmoredStream.EncodeTo(revocationCert, cert.GetBytes(), cert.GetLength(), 1);
			return revocationCert.GetString();
		}
		/// <summary>
		/// Rejects any user id already on the current key, then looks the revoker up in the
		/// keyring. The hash is chosen before the lookup, so an unsupported hash fails first.
		/// </summary>
		private void DoAddRevoker(string userId)
		{
			var message = new TextBuffer();
			message.SetText("Adding revoker \"");
			message.Append(userId);
			message.Append("\" to current key");
			OnUserId(message.GetString());
			if (currentKey == null)
			{
				throw new EngineException(114, "The key is empty.");
			}
			if (!currentKey.HasSecretKey())
			{
				throw new EngineException(114, "The secret key is not available in the current key.");
			}
			if (currentKey.ContainsUserId(userId))
			{
				throw new EngineException(138, "You cannot appoint a key as its own designated revoker.");
			}
			byte hashId = SelectSignatureHash(message);
			PgpKey revoker = FindKey(userId);
			if (revoker == null)
			{
				throw new EngineException(114, "Revoker public key is not found.");
			}
			OnSubkey("Revoker key:");
			OnKeyRingSelected(revoker, true, true);
			currentKey.AddRevoker(revoker, false, hashId, keySelectionMethod);
			OnSubkey("Current key:");
			OnKeyRingSelected(currentKey, true, true);
			OnUserId("The revoker is added to current key");
		}
		/// <summary>
		/// Clears the keys and buffers but not the configuration fields, so settings such as
		/// algorithms and the log level survive a reset.
		/// </summary>
		private void DoReset()
		{
			OnUserId("Resetting");
			SetCurrentKey(null);
			inputText.Clear();
			keyring.ClearKeys();
			output.Clear();
			revocationCert.Clear();
			OnUserId("Finished reset");
		}
		/// <summary>
		/// Called only from the constructor. DoReset does not call it, so configured values are
		/// never restored to these defaults afterwards.
		/// </summary>
		private void InitDefaults()
		{
			signatureHashAlgorithm.SetText("SHA256");
			keyEncryptionAlgorithm.SetText("CAST5");
			publicKeyAlgorithm.SetText("RSA");
			subKeyAlgorithm.Clear();
			curve.Clear();
			inputText.Clear();
			output.Clear();
			revocationCert.Clear();
			publicKeyringFile.SetText("pubring.gpg");
			secretKeyringFile.SetText("secring.gpg");
			// With autoSelectHash on, a 1024-bit length gives DoCreateKey a 160-bit hint. A
			// subKeyLength of 0 means subkeys follow publicKeyLength.
			publicKeyLength = 1024;
			subKeyLength = 0;
			keyUsage = OpVerifyPassphrase;
			subkeyUsage = OpListSubkeys;
			keyValidityDays = 365;
			logLevel = 1;
			importAllKeys = true;
			autoSelectHash = true;
			createRsaSubkeyForEncrypt = true;
			allowEmptyPassword = false;
			changeSubkeyPassphrase = false;
			revocationCode = 0;
			revocationReason.Clear();
		}
		/// <summary>
		/// Starts from the configured hash id and, with autoSelectHash on, lets PgpHelper choose
		/// one suited to the current key's algorithm and size. The caller's message buffer is
		/// overwritten, either to log a change or to build the error text, so callers cannot rely
		/// on its earlier content afterwards. The result is checked against HashAlgorithmIds with a
		/// count of 7, and error 126 is thrown when it is not found.
		/// </summary>
		private byte SelectSignatureHash(TextBuffer message)
		{
			byte hashId = PgpHelper.GetHashAlgorithmId(signatureHashAlgorithm.GetString());
			if (autoSelectHash)
			{
				byte selected = PgpHelper.SelectHashAlgorithm(currentKey.GetAlgorithm(), currentKey.GetKeySize(), hashId);
				if (selected != hashId)
				{
					hashId = selected;
					message.SetText("Auto change signature hash algorithm to \"");
					message.Append(PgpHelper.GetHashAlgorithmName(hashId));
					message.Append("\"");
					OnUserId(message.GetString());
				}
			}
			if (!PgpHelper.ContainsByte(OpenPgpConstants.HashAlgorithmIds, 7, hashId))
			{
				message.SetText("Unsupported hash: ");
				message.Append(PgpHelper.GetHashAlgorithmName(hashId));
				message.Append(".");
				throw new EngineException(126, message.GetString());
			}
			return hashId;
		}
		/// <summary>
		/// Writes a header line before the keyring text and, when there is a current key, a second
		/// header before that key's text.
		/// </summary>
		private void WriteRawKeyData(TextBuffer target)
		{
			target.Append("=Keyring====================\r\n");
			target.Append(keyring.ToString());
			if (currentKey != null)
			{
				target.Append("=Key====================\r\n");
				target.Append(currentKey.ToString());
			}
		}
		/// <summary>
		/// An empty row writes nothing, not even a line end. Otherwise fields are separated by
		/// tabs, with none after the last, and LineEnd closes the row. For example, the items a, b,
		/// c give a, tab, b, tab, c, LineEnd.
		/// </summary>
		private void WriteRow(ColumnRow row)
		{
			if (row.Count() <= 0)
				return;
			for (int i = 0;i < row.Count();i++)
			{
				output.AppendField(row.GetItem(i), row.GetItemFlag(i));
				if (i < row.Count() - 1)
					output.AppendChar('\t');
			}
			output.Append(LineEnd);
		}
		/// <summary>
		/// An IOException while opening or writing becomes an EngineException, which Execute then
		/// reports. A failure while closing is ignored.
		/// </summary>
		private void WriteFile(string path,TextBuffer data)
		{
			Core.FileOutputStream stream = null;
			try
			{
				stream = new Core.FileOutputStream(path);
				stream.Write(data.GetBytes(),0,data.GetLength());
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(ex);
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Looks keys up in this editor's keyring; DoRevokeKey and DoAddRevoker go through it.
		/// </summary>
		public override PgpKey FindKey(string userId)
		{
			return keyring.FindKey(userId);
		}
		/// <summary>
		/// Makes the keyring key matching userId current. When none matches, the error is reported
		/// and thrown, and the current key is left unchanged.
		/// </summary>
		public override void OnFileStart(string userId)
		{
			var message = new TextBuffer();
			message.SetText("Changing current key to \"");
			message.Append(userId);
			message.Append("\"");
			OnUserId(message.GetString());
			PgpKey key = keyring.FindKey(userId);
			if (key == null)
			{
				ReportError(114, PgpHelper.GetErrorDescription(114));
				throw new EngineException(114, PgpHelper.GetErrorDescription(114));
			}
			OnUserId("Finished changing key");
			SetCurrentKey(key);
		}
		/// <summary>
		/// Forwards to TryPassphrase, which hands the passphrase array to the listener.
		/// </summary>
		public override void OnNotify(string userId,string keyId,string[] passphrase)
		{
			TryPassphrase(userId, keyId, passphrase);
		}
		/// <summary>
		/// Each reported subkey becomes a log line, a listener event and an output row through
		/// PrintSubkeyInfo.
		/// </summary>
		public override void OnKeyInfo(string keyId,string fingerprint,string publicKeyAlgorithm,int keyLength,string curve,int keyFlags,string keyUsage,string creationTime,string expirationTime,bool revoked)
		{
			PrintSubkeyInfo(keyId, fingerprint, publicKeyAlgorithm, keyLength, curve, keyFlags, keyUsage, creationTime, expirationTime, revoked);
		}
		/// <summary>
		/// Each reported signature becomes a log line, a listener event and an output row through
		/// PrintSignatureInfo.
		/// </summary>
		public override void OnKeyDetails(string userId,string issuerKeyId,string issuerUserId,string publicKeyAlgorithm,string curve,string hashAlgorithm,string creationTime,int signatureClass,int validityStatus)
		{
			PrintSignatureInfo(userId, issuerKeyId, issuerUserId, publicKeyAlgorithm, curve, hashAlgorithm, creationTime, signatureClass, validityStatus);
		}
		/// <summary>
		/// Level-1 messages: the start and end lines of operations, and errors.
		/// </summary>
		public override void OnUserId(string message)
		{
			if (logLevel >= 1)
				WriteLog(message);
		}
		/// <summary>
		/// Level-2 messages, such as the "Current key:" headers and the descriptions of found
		/// items.
		/// </summary>
		public override void OnSubkey(string message)
		{
			if (logLevel >= 2)
				WriteLog(message);
		}
		public override void OnSignerId(string message)
		{
			if (logLevel >= 3)
				WriteLog(message);
		}
		/// <summary>
		/// Packet dumps appear from level 2, and at level 3 WritePacketDump is asked for the
		/// detailed form.
		/// </summary>
		public override void OnStreamReady(Core.ObjectList packets)
		{
			if (logLevel >= 2)
			{
				var dump = new TextBuffer();
				Packet.WritePacketDump(dump, packets, (logLevel >= 3));
				WriteLog(dump.GetString());
			}
		}
		public override void OnPacketWritten(Packet packet)
		{
			// At level 3 the packet's full ToString text is logged; at level 2 only its short
			// description.
			if (logLevel >= 2)
				WriteLog(logLevel >= 3 ? packet.ToString() : packet.GetDescription3());
		}
		/// <summary>
		/// Called after most key operations to log the key; below level 2 no description is built.
		/// </summary>
		public override void OnKeyRingSelected(PgpKey key,bool showUserIds,bool showSubkeys)
		{
			if (logLevel >= 2)
				WriteLog(key.Describe(logLevel >= 3, showUserIds, showSubkeys));
		}
		/// <summary>
		/// Logs the signature, notifies the listener and appends a nine-column row. Signature
		/// classes 0x10 to 0x13 and validity codes 1 to 3 get names in the log, and any other value
		/// leaves the quotes empty. The row keeps the raw numbers.
		/// </summary>
		protected internal virtual void PrintSignatureInfo(string userId,string issuerKeyId,string issuerUserId,string publicKeyAlgorithm,string curve,string hashAlgorithm,string creationTime,int signatureClass,int validityStatus)
		{
			var keyId = new TextBuffer();
			var row = new ColumnRow();
			var message = new TextBuffer();
			message.SetText("Found signature info. User id is \"");
			message.Append(userId);
			message.Append("\", issuer key id is \"");
			message.Append(issuerKeyId);
			message.Append("\", issuer user id is \"");
			message.Append(issuerUserId);
			message.Append("\", public key algorithm is \"");
			message.Append(publicKeyAlgorithm);
			message.Append("\", curve is \"");
			message.Append(curve);
			message.Append("\", hash algorithm is \"");
			message.Append(hashAlgorithm);
			message.Append("\", creation time is \"");
			message.Append(creationTime);
			message.Append("\", signature class is \"");
			switch(signatureClass)
			{
				case 0x10:
					message.Append("Generic Signature");
					break;
				case 0x11:
					message.Append("Personal Signature");
					break;
				case 0x12:
					message.Append("Casual Signature");
					break;
				case 0x13:
					message.Append("Positive Signature (self-signed)");
					break;
			}
			message.Append("\", validity status is \"");
			switch(validityStatus)
			{
				case 0x1:
					message.Append("Invalid");
					break;
				case 0x2:
					message.Append("Valid");
					break;
				case 0x3:
					message.Append("Unknown (the issuer's public key could not be found)");
					break;
			}
			message.Append("\"");
			OnSubkey(message.GetString());
			// The issuer key id is trimmed by PgpHelper.TrimBufferToLimit for the listener and the
			// row, while the log line above shows it untrimmed.
			keyId.SetText(issuerKeyId);
			PgpHelper.TrimBufferToLimit(keyId);
			NotifySignature(userId, keyId.GetString(), issuerUserId, publicKeyAlgorithm, curve, hashAlgorithm, creationTime, signatureClass, validityStatus);
			row.Add(userId);
			row.Add(keyId.GetString());
			row.Add(issuerUserId);
			row.Add(publicKeyAlgorithm);
			row.Add(curve);
			row.Add(hashAlgorithm);
			row.Add(creationTime);
			row.AddInt(signatureClass);
			row.AddInt(validityStatus);
			WriteRow(row);
		}
		/// <summary>
		/// Logs the key, notifies the listener and appends a seven-column row, with the secret-key
		/// flag written as "True" or "False". The key id is trimmed the same way as in
		/// PrintSignatureInfo.
		/// </summary>
		public virtual void PrintKeyInfo(string userId,string keyId,string fingerprint,bool hasSecretKey,string publicKeyAlgorithm,int keyLength,string curve)
		{
			var shortKeyId = new TextBuffer();
			var row = new ColumnRow();
			var message = new TextBuffer();
			message.SetText("Found a key.  User id is \"");
			message.Append(userId);
			message.Append("\", key id is \"");
			message.Append(keyId);
			message.Append("\", fingerprint is \"");
			message.Append(fingerprint);
			message.Append("\", ");
			message.Append(hasSecretKey ? "has" : "no");
			message.Append(" secret key, public key algorithm is \"");
			message.Append(publicKeyAlgorithm);
			message.Append("\", key length is \"");
			message.AppendInt(keyLength);
			message.Append("\", curve is \"");
			message.Append(curve);
			message.Append("\"");
			OnSubkey(message.GetString());
			shortKeyId.SetText(keyId);
			PgpHelper.TrimBufferToLimit(shortKeyId);
			NotifyKey(userId, shortKeyId.GetString(), fingerprint, hasSecretKey, publicKeyAlgorithm, keyLength, curve);
			row.Add(userId);
			row.Add(shortKeyId.GetString());
			row.Add(fingerprint);
			row.Add(hasSecretKey ? "True" : "False");
			row.Add(publicKeyAlgorithm);
			row.AddInt(keyLength);
			row.Add(curve);
			WriteRow(row);
		}
		/// <summary>
		/// The same passphrase array instance reaches the listener, so any element the listener
		/// stores is visible to the code that raised OnNotify.
		/// </summary>
		public virtual void TryPassphrase(string userId,string keyId,string[] passphrase)
		{
			var shortKeyId = new TextBuffer();
			var message = new TextBuffer();
			message.SetText("Trying passphrase for key(");
			message.Append(userId);
			message.Append(", id=");
			message.Append(keyId);
			message.Append(")");
			OnSubkey(message.GetString());
			shortKeyId.SetText(keyId);
			PgpHelper.TrimBufferToLimit(shortKeyId);
			NotifyPassphrase(userId, shortKeyId.GetString(), passphrase);
		}
		/// <summary>
		/// The listener receives keyUsage, but the nine-column row leaves it out, so the row's
		/// columns do not match the listener's arguments one for one.
		/// </summary>
		public virtual void PrintSubkeyInfo(string keyId,string fingerprint,string publicKeyAlgorithm,int keyLength,string curve,int keyFlags,string keyUsage,string creationTime,string expirationTime,bool revoked)
		{
			var shortKeyId = new TextBuffer();
			var row = new ColumnRow();
			var message = new TextBuffer();
			message.SetText("Found a subkey. Key id is \"");
			message.Append(keyId);
			message.Append("\", fingerprint is \"");
			message.Append(fingerprint);
			message.Append("\", public key algorithm is \"");
			message.Append(publicKeyAlgorithm);
			message.Append("\", key length is \"");
			message.AppendInt(keyLength);
			message.Append("\", curve is \"");
			message.Append(curve);
			message.Append("\", key flags is \"");
			message.AppendInt(keyFlags);
			message.Append("\", key usage is \"");
			message.Append(keyUsage);
			message.Append("\", creation time is \"");
			message.Append(creationTime);
			message.Append("\", expiration time is \"");
			message.Append(expirationTime);
			message.Append("\", revoked is \"");
			message.Append(revoked ? "True" : "False");
			message.Append("\"");
			OnSubkey(message.GetString());
			shortKeyId.SetText(keyId);
			PgpHelper.TrimBufferToLimit(shortKeyId);
			NotifySubkey(shortKeyId.GetString(), fingerprint, publicKeyAlgorithm, keyLength, curve, keyFlags, keyUsage, creationTime, expirationTime, revoked);
			row.Add(shortKeyId.GetString());
			row.Add(fingerprint);
			row.Add(publicKeyAlgorithm);
			row.AddInt(keyLength);
			row.Add(curve);
			row.AddInt(keyFlags);
			row.Add(creationTime);
			row.Add(expirationTime);
			row.Add(revoked ? "True" : "False");
			WriteRow(row);
		}
		/// <summary>
		/// Logs "Error[code]: description" at level 1, then notifies the listener. Execute calls
		/// this before rethrowing.
		/// </summary>
		public virtual void ReportError(int code,string description)
		{
			var message = new TextBuffer();
			message.SetText("Error[");
			message.AppendInt(code);
			message.Append("]: ");
			message.Append(description);
			OnUserId(message.GetString());
			NotifyError(code, description);
		}

		public override void NotifyError(int code,string description)
		{
			if (listener != null)
				listener.OnError(code, description);
		}
		public virtual void NotifySignature(string userId,string issuerKeyId,string issuerUserId,string publicKeyAlgorithm,string curve,string hashAlgorithm,string creationTime,int signatureClass,int validityStatus)
		{
			if (listener != null)
				listener.OnSignature(userId, issuerKeyId, issuerUserId, publicKeyAlgorithm, curve, hashAlgorithm, creationTime, signatureClass, validityStatus);
		}
		public virtual void NotifyKey(string userId,string keyId,string fingerprint,bool hasSecretKey,string publicKeyAlgorithm,int keyLength,string curve)
		{
			if (listener != null)
				listener.OnKey(userId, keyId, fingerprint, hasSecretKey, publicKeyAlgorithm, keyLength, curve);
		}
		public virtual void NotifyPassphrase(string userId,string keyId,string[] passphrase)
		{
			if (listener != null)
				listener.OnPassphrase(userId, keyId, passphrase);
		}
		public virtual void NotifySubkey(string keyId,string fingerprint,string publicKeyAlgorithm,int keyLength,string curve,int keyFlags,string keyUsage,string creationTime,string expirationTime,bool revoked)
		{
			if (listener != null)
				listener.OnSubkey(keyId, fingerprint, publicKeyAlgorithm, keyLength, curve, keyFlags, keyUsage, creationTime, expirationTime, revoked);
		}
		/// <summary>
		/// Log text goes only to the listener; without one it is discarded.
		/// </summary>
		public virtual void WriteLog(string message)
		{
			if (listener != null)
				listener.OnLog(message);
		}
	}
}
