/*
 * Keeps an in-memory list of PgpKey entries, filled from one keyring file, from separate public
 * and secret key files, or from byte arrays. Every load clears the list first. ParseKeyData then
 * removes armor when needed and has PgpKey2.ParseKeyRing split the bytes into key rings, and
 * CombineKeys joins rings into PgpKey entries through FindKey. Imports go through
 * MergeImportedKey, which either fills in an entry found by FindKey or appends a new one, and
 * SaveKeyring writes the list back through EncodeKeys. An optional listener receives log text and
 * key-selection notices; with no listener set, those calls do nothing.
 */
using System.Collections.Generic;
using System.Text;

using System.IO;

namespace Ibe200.Database
{
    internal class PgpKeyring : CloneableBase
    {

        /// <summary>
        /// Bit flags for SaveKeysToFile and EncodeKeys; the value 3 sets both bits and selects
        /// public and secret keys together.
        /// </summary>
        private const int PublicKeys = 1;
        private const int SecretKeys = 2;

        /// <summary>
        /// May stay null. LogInfo, LogDetail, NotifyKeySelected and the warning loop in
        /// ParseKeyData each check it before calling it.
        /// </summary>
        private PgpOperationBase listener;

        /// <summary>
        /// Passed to PgpKey2.ParseKeyRing on every parse; it has no other use in this class.
        /// </summary>
        private bool allowPartial;

        private Core.ObjectList keys = new Core.ObjectList();

        /// <summary>
        /// Reused by ToString, which clears it on each call.
        /// </summary>
        private TextBuffer displayBuffer = new TextBuffer();

        internal PgpKeyring()
        {
            listener = null;
            allowPartial = false;
            ClearKeys();
        }

        /// <summary>
        /// PgpHelper.IsEmptyOrRooted picks the layout. When it holds, the public and secret file
        /// names are each resolved against keyringPath. Each file is read only when
        /// IsDirectoryReference is true and IsRootedPath is false; a path failing that test is
        /// logged and skipped rather than treated as an error. Otherwise keyringPath itself is read
        /// as one file.
        /// </summary>
        public void LoadKeyring(string keyringPath, string publicKeyFile, string secretKeyFile)
        {
            TextBuffer path = new TextBuffer();
            TextBuffer content = new TextBuffer();
            TextBuffer message = new TextBuffer();

            message.SetText("Starting to load keys from \"");
            message.Append(keyringPath);
            message.Append("\", secret key file name \"");
            message.Append(secretKeyFile);
            message.Append("\", public key file name \"");
            message.Append(publicKeyFile);
            message.Append("\"");
            LogInfo(message.GetText());
            // Clearing first means a load replaces the list instead of adding to it.
            ClearKeys();

            if (PgpHelper.IsEmptyOrRooted(keyringPath, publicKeyFile, secretKeyFile))
            { // not using keyring file
                PgpHelper.ResolveKeyPath(keyringPath, publicKeyFile, path);

                if (PgpHelper.IsDirectoryReference(path.GetText()) && !PgpHelper.IsRootedPath(path.GetText()))
                {
                    message.SetText("Starting to load all public keys from \"");
                    message.Append(path.GetText());
                    message.Append("\"");
                    LogInfo(message.GetText());

                    PgpHelper.ReadFileContents(path.GetText(), content);
                    ParseKeyData(content);
                }
                else
                {
                    message.SetText("Public keys file \"");
                    message.Append(path.GetText());
                    message.Append("\" not existed");
                    LogInfo(message.GetText());
                }

                PgpHelper.ResolveKeyPath(keyringPath, secretKeyFile, path);
                if (PgpHelper.IsDirectoryReference(path.GetText()) && !PgpHelper.IsRootedPath(path.GetText()))
                {
                    message.SetText("Starting to load all secret keys from \"");
                    message.Append(path.GetText());
                    message.Append("\"");
                    LogInfo(message.GetText());

                    PgpHelper.ReadFileContents(path.GetText(), content);
                    ParseKeyData(content);
                }
                else
                {
                    message.SetText("Secret keys file \"");
                    message.Append(path.GetText());
                    message.Append("\" not existed");
                    LogInfo(message.GetText());
                }
            }
            else
            { // using keyring file
                PgpHelper.ReadFileContents(keyringPath, content);
                ParseKeyData(content);
            }

            // An empty result is only logged, so callers get no exception when nothing was loaded.
            if (keys.GetCount() <= 0)
            {
                LogDetail("No key found in keyring");
            }
        }

        /// <summary>
        /// The secret data is parsed before the public data, so entries are created in secret-data
        /// order. A later public ring that FindKey matches to one of those entries is attached to
        /// it by CombineKeys instead of becoming a new entry.
        /// </summary>
        public void LoadKeysFromBytes(byte[] publicKeyData, int publicKeyLength, byte[] secretKeyData, int secretKeyLength)
        {
            TextBuffer data = new TextBuffer();
            LogInfo("Starting to load keys from pubKeyData and secKeyData");
            ClearKeys();

            data.SetBytes(secretKeyData, secretKeyLength);
            ParseKeyData(data);

            data.SetBytes(publicKeyData, publicKeyLength);
            ParseKeyData(data);
        }

        public void LoadKeysFromData(byte[] keyData, int keyLength)
        {
            TextBuffer data = new TextBuffer();
            LogInfo("Starting to load keys from data");
            ClearKeys();

            data.SetBytes(keyData, keyLength);
            ParseKeyData(data);
        }

        /// <summary>
        /// Returns the field itself, so callers that modify the returned list modify this keyring.
        /// </summary>
        public Core.ObjectList GetKeys()
        {
            return keys;
        }

        public void SetListener(PgpOperationBase operation)
        {
            listener = operation;
        }

        public bool IsAllowPartial()
        {
            return allowPartial;
        }

        public void SetAllowPartial(bool value)
        {
            allowPartial = value;
        }

        /// <summary>
        /// Applies the same path tests as LoadKeyring but reads nothing. It throws error 115 only
        /// when both the public and the secret locations are judged missing, so one present file is
        /// enough. With a single keyring file, both flags depend on the one
        /// IsDirectoryReference(keyringPath) test.
        /// </summary>
        public void CheckKeyringFiles(string keyringPath, string publicKeyFile, string secretKeyFile)
        {
            TextBuffer path = new TextBuffer();
            TextBuffer message = new TextBuffer();
            bool publicMissing = false, secretMissing = false;

            message.SetText("Starting to check keyring file \"");
            message.Append(keyringPath);
            message.Append("\", secret key file name \"");
            message.Append(secretKeyFile);
            message.Append("\", public key file name \"");
            message.Append(publicKeyFile);
            message.Append("\"");
            LogInfo(message.GetText());

            if (PgpHelper.IsEmptyOrRooted(keyringPath, publicKeyFile, secretKeyFile))
            { // not using keyring file
                PgpHelper.ResolveKeyPath(keyringPath, publicKeyFile, path);
                if (!PgpHelper.IsDirectoryReference(path.GetText()) || PgpHelper.IsRootedPath(path.GetText()))
                {
                    publicMissing = true;
                }

                message.SetText("Public keys file \"");
                message.Append(path.GetText());
                message.Append("\" ");
                message.Append(publicMissing ? "not existed" : "OK");
                LogDetail(message.GetText());

                PgpHelper.ResolveKeyPath(keyringPath, secretKeyFile, path);
                message.SetText("Secret keys file \"");
                message.Append(path.GetText());
                if (!PgpHelper.IsDirectoryReference(path.GetText()) || PgpHelper.IsRootedPath(path.GetText()))
                {
                    secretMissing = true;
                }

                message.SetText("Secret keys file \"");
                message.Append(path.GetText());
                message.Append("\" ");
                message.Append(secretMissing ? "not existed" : "OK");
                LogDetail(message.GetText());
            }
            else
            { // using keyring file
                if (!PgpHelper.IsDirectoryReference(keyringPath))
                {
                    secretMissing = true;
                    publicMissing = true;
                }
            }
            if (publicMissing && secretMissing)
            {
                throw new EngineException(115, "Invalid Keyring file path");
            }
        }

        /// <summary>
        /// In the separate-file layout, the public file gets only public keys and the secret file
        /// only secret keys. A single keyring file gets both, since 3 is PublicKeys | SecretKeys.
        /// An IOException from either write is rethrown as error 116, so the public file may
        /// already be written when the secret one fails.
        /// </summary>
        public void SaveKeyring(string keyringPath, string publicKeyFile, string secretKeyFile)
        {
            TextBuffer message = new TextBuffer();
            message.SetText("Starting to save current keyring to \"");
            message.Append(keyringPath);
            message.Append("\"");
            LogInfo(message.GetText());

            try
            {
                if (PgpHelper.IsEmptyOrRooted(keyringPath, publicKeyFile, secretKeyFile))
                {
                    TextBuffer path = new TextBuffer();
                    PgpHelper.ResolveKeyPath(keyringPath, publicKeyFile, path);
                    SaveKeysToFile(path.GetText(), PublicKeys);

                    PgpHelper.ResolveKeyPath(keyringPath, secretKeyFile, path);
                    SaveKeysToFile(path.GetText(), SecretKeys);
                }
                else
                {
                    SaveKeysToFile(keyringPath, 3);
                }

                LogInfo("Finished saving current keyring");
            }
            catch (System.IO.IOException e)
            {
                throw new EngineException(116, "Save keyring error: " + EngineException.GetMessage(e));
            }
        }

        /// <summary>
        /// Batch mode applies only when batch is set and keyName is empty or "*". In that case a
        /// separate PgpKeyring is loaded from the given paths and each of its keys is merged here.
        /// keyName also serves as output: on the first key it is cleared and filled with that key's
        /// WriteExpirationInfo text, and later keys leave it unchanged unless that text is empty or
        /// "*". Without batch mode, PgpKey.LoadFromKeyring loads one key by keyName and only that
        /// key is merged.
        /// </summary>
        public void ImportKeyFromFile(string keyringPath, string publicKeyFile, string secretKeyFile, TextBuffer keyName, bool batch)
        {
            TextBuffer message = new TextBuffer();
            message.SetText("Starting to import key \"");
            message.Append(keyName.GetText());
            message.Append("\" from file \"");
            message.Append(keyringPath);
            message.Append("\", secret key file name \"");
            message.Append(secretKeyFile);
            message.Append("\", public key file name \"");
            message.Append(publicKeyFile);
            message.Append("\"");
            LogInfo(message.GetText());

            if (batch && (keyName.GetLength() == 0 || keyName.EqualsText("*")))
            { // batch import
                PgpKeyring batchKeyring = new PgpKeyring();
                // CheckKeyringFiles runs first, so paths where neither file is found fail with
                // error 115 before anything is loaded.
                batchKeyring.CheckKeyringFiles(keyringPath, publicKeyFile, secretKeyFile);
                batchKeyring.LoadKeyring(keyringPath, publicKeyFile, secretKeyFile);
                Core.ObjectList batchKeys = batchKeyring.GetKeys();
                for (int i = 0; i < batchKeys.GetCount(); i++)
                {
                    PgpKey key = (PgpKey)batchKeys.GetAt(i);

                    if (keyName.GetLength() == 0 || keyName.EqualsText("*"))
                    {
                        keyName.Clear();
                        key.WriteExpirationInfo(keyName);
                    }
                    MergeImportedKey(key, keyName);
                }
            }
            else
            {
                PgpKey key = new PgpKey();
                key.LoadFromKeyring(keyringPath, publicKeyFile, secretKeyFile, keyName.GetText());
                MergeImportedKey(key, keyName);
            }
            LogInfo("Finished key importing");
        }

        /// <summary>
        /// Uses the same batch rule and keyName handling as ImportKeyFromFile. The batch keyring is
        /// filled by LoadKeysFromData, and a single key is loaded with PgpKey.LoadFromBytes.
        /// </summary>
        public void ImportKeyFromData(byte[] keyData, int keyLength, TextBuffer keyName, bool batch)
        {
            TextBuffer message = new TextBuffer();
            message.SetText("Starting to import key \"");
            message.Append(keyName.GetText());
            message.Append("\" from data (length = ");
            message.AppendInt(keyLength);
            message.Append(")");
            LogInfo(message.GetText());

            if (batch && (keyName.GetLength() == 0 || keyName.EqualsText("*")))
            { // batch import
                PgpKeyring batchKeyring = new PgpKeyring();
                batchKeyring.LoadKeysFromData(keyData, keyLength);
                Core.ObjectList batchKeys = batchKeyring.GetKeys();
                for (int i = 0; i < batchKeys.GetCount(); i++)
                {
                    PgpKey key = (PgpKey)batchKeys.GetAt(i);
                    if (keyName.GetLength() == 0 || keyName.EqualsText("*"))
                    {
                        keyName.Clear();
                        key.WriteExpirationInfo(keyName);
                    }
                    MergeImportedKey(key, keyName);
                }
            }
            else
            {
                PgpKey key = new PgpKey();
                key.LoadFromBytes(keyData, keyLength, keyName.GetText());
                MergeImportedKey(key, keyName);
            }
            LogInfo("Finished key importing");
        }


        /// <summary>
        /// Goes through FindKey, so an empty name or "*" removes the first key in the list, and no
        /// match throws error 114. The listener is told about the key, as both public and secret,
        /// before it is removed.
        /// </summary>
        public void DeleteKey(string keyName)
        {
            TextBuffer message = new TextBuffer();
            message.SetText("Starting to delete key \"");
            message.Append(keyName);
            message.Append("\"");
            LogInfo(message.GetText());

            PgpKey key = FindKey(keyName);
            if (key == null)
            {
                throw new EngineException(114, PgpHelper.GetErrorDescription(114));
            }

            NotifyKeySelected(key, true, true);
            keys.Remove(key);

            LogInfo("The key is deleted");
        }


        /// <summary>
        /// Validation runs in a fixed order and throws on the first failure: user ID (121),
        /// passphrase unless allowEmptyPassphrase is set (122), key flags (124), hash (126),
        /// symmetric algorithm (125), then public-key algorithm (109). Only after all checks pass
        /// are the curve and subkey IDs worked out and PgpKey.CreateFromParts called. The new key
        /// is then announced to the listener, appended to the list and returned.
        /// </summary>
        public PgpKey CreateKey(string userId, string passphrase, int keyLength, int subKeyLength, int keyFlags, string hashAlgorithm, string symmetricAlgorithm,
            string publicKeyAlgorithm, string curve, string subKeyAlgorithm, string subKeyCurve, int subKeyType, uint validityTime, bool createFlag, bool allowEmptyPassphrase)
        {
            bool legacyRsa = false;
            TextBuffer message = new TextBuffer();
            message.SetText("UserId: ");
            message.Append(userId);
            message.Append(", KeyLength: ");
            message.AppendInt(keyLength);
            message.Append(", SubKeyLength: ");
            message.AppendInt(subKeyLength);
            message.Append(", KeyFlags: ");
            message.AppendInt(keyFlags);
            message.Append(", Signature algorithm: ");
            message.Append(hashAlgorithm);
            message.Append(", Symmetric algorithm: ");
            message.Append(symmetricAlgorithm);
            message.Append(", Public Key algorithm: ");
            message.Append(publicKeyAlgorithm);
            message.AppendInt(keyLength);
            message.Append(", ECC algorithm: ");
            message.Append(curve);
            message.Append(", SubKey algorithm: ");
            message.Append(subKeyAlgorithm);
            message.Append(", SubKey curve: ");
            message.Append(subKeyCurve);
            message.Append(", Validity Time: ");
            message.AppendUInt(validityTime);
            message.Append(" sec");
            LogDetail(message.GetText());

            if (!PgpHelper.IsValidUserId(userId))
            {
                throw new EngineException(121, PgpHelper.GetErrorDescription(121));
            }

            if (!allowEmptyPassphrase && PgpHelper.IsEmptyString(passphrase))
            {
                throw new EngineException(122, PgpHelper.GetErrorDescription(122));
            }

            // Bit 0x02 must be set; for example, keyFlags 0x0C fails here while 0x03 passes.
            if ((keyFlags & 0x02) == 0)
            {
                throw new EngineException(124, "Key must support signing. KeyUsage flag must include 0x02.");
            }

            if (!PgpHelper.ContainsByte(OpenPgpConstants.HashAlgorithmIds, 7, PgpHelper.GetHashAlgorithmId(hashAlgorithm)))
            {
                message.SetText("Unsupported hash: ");
                message.Append(hashAlgorithm);
                message.Append(".");
                throw new EngineException(126, message.GetText());
            }

            if (!PgpHelper.ContainsByte(OpenPgpConstants.SymmetricAlgorithmIds, 8, PgpHelper.GetSymmetricAlgorithmId(symmetricAlgorithm)))
            {
                message.SetText("Unsupported symmetric algorithm: ");
                message.Append(symmetricAlgorithm);
                message.Append(".");
                throw new EngineException(125, message.GetText());
            }

            // The comparison is case-insensitive because message holds an upper-cased copy of the
            // name. For example, "rsa-legacy" becomes "RSA" with legacyRsa set, and that name is
            // then checked below like any other.
            message.SetText(publicKeyAlgorithm);
            message.ToUpperCase();
            if (message.EqualsText("RSA-LEGACY"))
            {
                publicKeyAlgorithm = "RSA";
                legacyRsa = true;
            }

            if (!PgpHelper.ContainsByte(OpenPgpConstants.PublicKeyAlgorithmIds, 5, PgpHelper.GetPublicKeyAlgorithmId(publicKeyAlgorithm)))
            {
                message.SetText("Unsupported public key algorithm: ");
                message.Append(publicKeyAlgorithm);
                message.Append(".");
                throw new EngineException(109, message.GetText());
            }

            byte algorithmId = PgpHelper.GetPublicKeyAlgorithmId(publicKeyAlgorithm);
            byte subKeyAlgorithmId = PgpHelper.GetSubkeyAlgorithm(algorithmId, subKeyAlgorithm, subKeyType);
            // curveId stays 0 unless the primary algorithm ID is 19 or 22. subKeyCurveId stays -1
            // unless the subkey algorithm ID is 19, 22 or 18.
            int curveId = 0;
            int subKeyCurveId = -1;

            if (algorithmId == 19
               || algorithmId == 22
               )
            {
                curveId = PgpHelper.ValidateCurveForAlgorithm(algorithmId, curve);
            }

            switch (subKeyAlgorithmId)
            {
                case 19:
                case 22:
                case 18: subKeyCurveId = PgpHelper.GetSubkeyCurveId(algorithmId, curve, subKeyAlgorithm, subKeyCurve);
                    break;
                default: break;
            }

            try
            {
                PgpKey key = PgpKey.CreateFromParts(userId, passphrase, keyFlags, PgpHelper.GetHashAlgorithmId(hashAlgorithm), PgpHelper.GetSymmetricAlgorithmId(symmetricAlgorithm), algorithmId, curveId, subKeyAlgorithmId, subKeyCurveId, keyLength, subKeyLength, validityTime, legacyRsa, createFlag);
                LogInfo("The key is created");
                NotifyKeySelected(key, true, true);
                keys.Add(key);
                return key;
            }
            catch (CryptoException e)
            {
                throw new EngineException(e, 124, "Cannot create key.");
            }
        }


        public void ClearKeys()
        {
            keys.Clear();
        }

        /// <summary>
        /// Encodes everything before opening the file, so an exception from EncodeKeys leaves the
        /// target file untouched. An IOException from Write propagates to the caller, while one
        /// from Close is ignored.
        /// </summary>
        private void SaveKeysToFile(string path, int keyTypes)
        {
            TextBuffer data = new TextBuffer();
            TextBuffer message = new TextBuffer();
            message.SetText("Starting to save all ");
            message.Append((keyTypes == SecretKeys) ? "secret" : (keyTypes == PublicKeys) ? "public" : "public and secret");
            message.Append(" keys to \"");
            message.Append(path);
            message.Append("\"");
            LogInfo(message.GetText());

            EncodeKeys(keyTypes, data);
            Core.FileOutputStream fos = null;

            try
            {
                fos = new Core.FileOutputStream(path);
                fos.Write(data.GetBytes());
            }
            finally
            {
                if (fos != null)
                {
                    try
                    {
                        fos.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// For each key, the public part and then the secret part are considered when the matching
        /// bit of keyTypes is set. The listener is notified for each selected part whether or not
        /// the key has it, but only parts that exist are collected. For example, keyTypes 1 gives
        /// only public rings, while 3 gives both for each key, in list order.
        /// </summary>
        private void EncodeKeys(int keyTypes, TextBuffer output)
        {
            Core.ObjectList keyRings = new Core.ObjectList();
            TextBuffer message = new TextBuffer();

            for (int i = 0; i < keys.GetCount(); i++)
            {
                PgpKey key = (PgpKey)keys.GetAt(i);
                message.SetText("Saving key: ");
                key.WriteExpirationInfo(message);
                LogInfo(message.GetText());

                if ((keyTypes & PublicKeys) != 0)
                {
                    NotifyKeySelected(key, true, false);
                    if (key.HasPublicKey())
                    {
                        keyRings.Add(key.EnsurePublicKey());
                    }
                }

                if ((keyTypes & SecretKeys) != 0)
                {
                    NotifyKeySelected(key, false, true);
                    if (key.HasSecretKey())
                    {
                        keyRings.Add(key.GetSecretKey());
                    }
                }
            }

            PgpKey2.EncodeKeyRings(keyRings, output);
        }

        /// <summary>
        /// Null or empty input is ignored. When IsOneOctetLength holds for the first byte, the data
        /// is treated as armored. The loop ends only when ParseBlock has reduced data to length 0,
        /// and the joined payloads of all blocks then replace the contents of the caller's buffer.
        /// </summary>
        private void ParseKeyData(TextBuffer data)
        {
            Core.ObjectList parsed;
            ColumnRow warnings;

            if (data == null || data.GetLength() <= 0)
                return;

            if (PgpHelper.IsOneOctetLength(data.GetBytes()[0]))
            {
                LogDetail("Key file is ASCII armored, starting to decode");
                ArmoredStream armored = new ArmoredStream();
                TextBuffer decoded = new TextBuffer();

                while (data.GetLength() > 0)
                {
                    armored.ParseBlock(data, true);
                    decoded.AppendBytes(armored.GetPayload(), armored.GetPayloadLength());
                }
                data.Assign(decoded);
            }

            parsed = new Core.ObjectList();
            LogDetail("Starting to decode PGP keys");
            warnings = new ColumnRow();
            // Parsed rings are collected in parsed, and warnings receives the text that
            // ParseKeyRing reports.
            PgpKey2.ParseKeyRing(data.GetBytes(), data.GetLength(), parsed, allowPartial, warnings);

            if (warnings.GetCount() > 0)
            {
                for (int i = 0; i < warnings.GetCount(); i++)
                {
                    // The listener is used here only when set, like the Log helpers;
                    // parse warnings are reported with code 117 and do not stop the load.
                    if (listener != null)
                    {
                        listener.OnWarning(117, warnings.GetAt(i));
                    }
                }
            }

            LogDetail("Starting to combine public and secret keys");
            CombineKeys(parsed);
        }

        /// <summary>
        /// Revoked rings always become a new entry holding only a public ring, with no lookup and
        /// no listener notice. Every other ring is looked up by the text of its primary key ID. A
        /// ring with a secret key fills the entry's secret slot and one without fills the public
        /// slot, so when FindKey matches, a public ring and a secret ring share one entry whichever
        /// comes first.
        /// </summary>
        private void CombineKeys(Core.ObjectList parsed)
        {
            if (parsed == null || parsed.GetCount() <= 0)
                return;

            TextBuffer keyId = new TextBuffer();

            for (int i = 0; i < parsed.GetCount(); i++)
            {
                PgpKey2 keyRing = (PgpKey2)parsed.GetAt(i);
                PgpKey key = null;

                if (keyRing.IsRevokedKey())
                {
                    LogDetail("Found a revocation certification");
                    key = new PgpKey();
                    keys.Add(key);
                    key.SetPublicKey(keyRing);
                }
                else
                {
                    keyId.Clear();
                    keyRing.WritePrimaryKeyId(keyId);
                    // If WritePrimaryKeyId leaves keyId empty, FindKey treats the name as "*" and
                    // returns the first entry whenever the list is not empty.
                    key = FindKey(keyId.GetText());

                    if (key == null)
                    {
                        key = new PgpKey();
                        keys.Add(key);
                    }

                    if (keyRing.HasSecretKey())
                    {
                        key.SetSecretKey(keyRing);
                        NotifyKeySelected(key, false, true);
                    }
                    else
                    {
                        key.SetPublicKey(keyRing);
                        NotifyKeySelected(key, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up an existing entry by the key's WriteSignerInfo text. On a match, a revocation
        /// key only merges its certificate; otherwise the key's present parts replace the entry's,
        /// and MergeKeys receives 1 for public and 2 for secret, so a key with both passes 3. With
        /// no match, a revocation key throws error 114 and any other key is appended.
        /// </summary>
        private void MergeImportedKey(PgpKey key, TextBuffer keyName)

        {
            TextBuffer signer = new TextBuffer();
            key.WriteSignerInfo(signer);
            PgpKey existing = FindKey(signer.GetText());

            if (existing != null)
            {
                if (key.IsRevocationKey())
                {
                    existing.MergeRevocationCert(key);
                }
                else
                {
                    int mergeFlags = 0;
                    if (key.HasPublicKey())
                    {
                        mergeFlags |= 1;
                        existing.SetPublicKey(key.EnsurePublicKey());
                    }
                    if (key.HasSecretKey())
                    {
                        mergeFlags |= 2;
                        existing.SetSecretKey(key.GetSecretKey());
                    }
                    existing.MergeKeys(mergeFlags);
                }
            }
            else
            {
                if (key.IsRevocationKey())
                {
                    throw new EngineException(114, "Cannot find the key to revoke.");
                }
                keys.Add(key);
            }
        }


        /// <summary>
        /// Informational text goes to the listener's OnUserId callback, while LogDetail below sends
        /// detail text to OnSubkey.
        /// </summary>
        private void LogInfo(string message)
        {
            if (listener != null)
            {
                listener.OnUserId(message);
            }
        }

        private void LogDetail(string message)
        {
            if (listener != null)
            {
                listener.OnSubkey(message);
            }
        }

        private void NotifyKeySelected(PgpKey key, bool isPublic, bool isSecret)
        {
            if (listener != null)
            {
                listener.OnKeyRingSelected(key, isPublic, isSecret);
            }
        }

        /// <summary>
        /// Returns the first entry in list order that matches, or null when the list is empty or
        /// nothing matches. A name that PgpHelper.IsEmptyString accepts becomes "*", which returns
        /// the first entry. Any other name matches an entry whose CanGenerateRevocation or
        /// ContainsUserId returns true for it.
        /// </summary>
        internal PgpKey FindKey(string keyName)
        {
            TextBuffer message = new TextBuffer();
            message.SetText("Trying find key \"");
            message.Append(keyName);
            message.Append("\"");
            LogInfo(message.GetText());

            if (keys == null || keys.GetCount() <= 0)
            {
                return null;
            }

            if (PgpHelper.IsEmptyString(keyName))
            {
                keyName = "*";
            }

            TextBuffer name = new TextBuffer();
            name.SetText(keyName);

            if (name.EqualsText("*"))
            { // first key in keyring
                return (PgpKey)keys.GetAt(0);
            }

            for (int i = 0; i < keys.GetCount(); i++)
            {
                PgpKey existing = (PgpKey)keys.GetAt(i);
                if (existing.CanGenerateRevocation(keyName) || existing.ContainsUserId(keyName))
                {
                    LogDetail("Key is found");
                    return existing;
                }
            }

            LogDetail("Cannot find specified key");
            return null;
        }
        /// <summary>
        /// Concatenates each key's own ToString output in list order.
        /// </summary>
        public override string ToString()
        {
            displayBuffer.Clear();
            PgpKey key;
            for (int i = 0; i < keys.GetCount(); i++)
            {
                key = (PgpKey)keys.GetAt(i);
                displayBuffer.Append(key.ToString());
            }
            return displayBuffer.GetText();
        }
    }
}
