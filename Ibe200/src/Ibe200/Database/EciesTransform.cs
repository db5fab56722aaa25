/*
 * Wraps an AsymmetricAdapter with the key sets, input and output sources and option fields needed
 * for curve-based signing, verification, key agreement and block-wise encryption and decryption.
 * Callers set keys and inputs through the accessors or ConfigureProperty, then call Sign, Verify,
 * ComputeKeyAgreement, Encrypt or Decrypt. Each of these loads a key into the adapter first, which
 * also sets the adapter's curve id; that id then decides between message and hash signing and can
 * override the hash name. Input comes from _inputStream, else _inputFileName, else _inputData, and
 * OpenStreams and CloseStreams bracket every pass over it. ResetCore returns per-operation state
 * to its defaults.
 */
using System;
using System.IO;
using System.Security.Cryptography;
namespace Ibe200.Database {
	internal class EciesTransform : ProcessorBase {
		/// <summary>
		/// Hash ids accepted by SetHashAlgorithm. GetHashName maps each of them to a name, and any
		/// other value yields an empty name; ResetCore selects HashSha256.
		/// </summary>
		public const int HashSha1 = 0, HashSha224 = 1, HashSha256 = 2, HashSha384 = 3, HashSha512 = 4, HashMd2 = 5, HashMd4 = 6, HashMd5 = 7, HashMd5Sha1 = 8, HashRipeMd160 = 9;
		/// <summary>
		/// The KDF names are compared in GetKdfIndex, and the curve names are the inputs
		/// GetCurveIdByName accepts. Curve25519Curve and Curve448Curve are only produced by
		/// GetCurveName, for ids 3 or 5 and 4 or 6.
		/// </summary>
		public const string Kdf1Name = "KDF1", Kdf2Name = "KDF2", Secp256r1Curve = "secp256r1", Secp384r1Curve = "secp384r1", Secp521r1Curve = "secp521r1", Secp256k1Curve = "secp256k1", Secp224k1Curve = "secp224k1", Secp192k1Curve = "secp192k1", Secp160k1Curve = "secp160k1", Ed25519Curve = "ed25519", Ed448Curve = "ed448", X25519Curve = "x25519", X448Curve = "x448", Curve25519Curve = "curve25519", Curve448Curve = "curve448";
		/// <summary>
		/// Holds the curve id, the loaded key and the settings for every operation. The
		/// UseFIPSCompliantAPI setting replaces it with a fresh instance, which leaves behind
		/// whatever was loaded into the old one.
		/// </summary>
		private AsymmetricAdapter _adapter;
		/// <summary>
		/// _hashAlgorithm picks the digest in ComputeHash. _encryptionMode selects the derivation
		/// branch in ComputeKeyAgreement, where modes 12 and 13 get their own inputs.
		/// </summary>
		private int _hashAlgorithm, _encryptionMode;
		private bool _armorOutput;
		/// <summary>
		/// These fields are passed unchanged to _adapter.ProcessBlocks. ResetCore restores
		/// processing mode 0, key agreement mode 2 and key format 2. The two key sizes (256 and 0)
		/// are set only by the constructor and ConfigureProperty, so Reset keeps them. Processing
		/// mode 2 also switches ProcessEcies to whole-input handling.
		/// </summary>
		private int _processingMode, _keyAgreementMode, _keyFormat, _encryptionKeySize, _hmacKeySize;
		private bool _overwriteOutput;
		/// <summary>
		/// Stays null when the constructor's events object does not implement IOffsetEvents;
		/// OnStatusMessage and OnProgress then forward nothing.
		/// </summary>
		private IOffsetEvents _events;
		/// <summary>
		/// _privateKeys feeds LoadPrivateKey, _signingKeys the verify path, and _recipientKeys
		/// encryption and key agreement. The setters replace these instances, and the getters hand
		/// out the live objects rather than copies.
		/// </summary>
		private ElGamalKey _privateKeys = new ElGamalKey();
		private ElGamalKey _signingKeys = new ElGamalKey();
		private ElGamalKey _recipientKeys = new ElGamalKey();
		/// <summary>
		/// These are either caller-supplied streams or ones that OpenStreams creates from the file
		/// names or _inputData. CloseStreams sets a stream to null once it closes it, so a supplied
		/// stream that gets closed must be supplied again for the next operation; one left open
		/// stays set.
		/// </summary>
		private Core.StreamHelper _inputStream, _outputStream;
		/// <summary>
		/// ResetCore calls _nyB only on the hash, signature, output, input, file-name and message
		/// buffers. The secret, TLS, concat, HMAC key and info buffers get that call only in the
		/// constructor, so their values survive Reset.
		/// </summary>
		private TextBuffer _hashSignature = new TextBuffer(), _hashValue = new TextBuffer(), _outputData = new TextBuffer(), _messageBuffer = new TextBuffer(), _kdfName = new TextBuffer(), _decryptedOutput = new TextBuffer(), _outputFileName = new TextBuffer(), _inputFileName = new TextBuffer(), _inputData = new TextBuffer(), _prependSecret = new TextBuffer(), _appendSecret = new TextBuffer(), _hmacKey = new TextBuffer(), _tlsLabel = new TextBuffer(), _tlsSeed = new TextBuffer(), _cngKey = new TextBuffer(), _concatAlgorithmId = new TextBuffer(), _concatPartyUInfo = new TextBuffer(), _concatPartyVInfo = new TextBuffer(), _concatSuppPubInfo = new TextBuffer(), _concatSuppPrivInfo = new TextBuffer(), _concatHashAlgorithm = new TextBuffer(), _kdfOptionalInfo = new TextBuffer(), _hmacOptionalInfo = new TextBuffer();
		/// <summary>
		/// OpenStreams decides _closeOutput for each run. It is true for a stream OpenStreams
		/// opened itself and is otherwise copied from _closeOutputAfterProcessing; _closeInput
		/// works the same way.
		/// </summary>
		private bool _closeOutput, _closeOutputAfterProcessing;
		/// <summary>
		/// OpenStreams resets these counters. _totalBytes is -1 when the input size cannot be read,
		/// which makes ReportProgress send -1 as the percentage.
		/// </summary>
		private long _totalBytes, _processedBytes;
		private CertificateHandle _keyCertificate, _peerCertificate;
		/// <summary>
		/// Handed to _adapter.SetRounds before each hash signature. It is set through the
		/// ECDSASignatureFormat setting and is not touched by ResetCore.
		/// </summary>
		private int _signatureFormat;
		/// <summary>
		/// _useOldKeyDerivation is passed as the last argument of ProcessBlocks.
		/// </summary>
		private bool _closeInput, _closeInputAfterProcessing, _useOldKeyDerivation;
		/// <summary>
		/// The adapter is built before ConfigureSecurityApi and ResetCore because both call into
		/// it. The CloseStreams call inside ResetCore closes nothing here, since both close flags
		/// still hold false.
		/// </summary>
		public EciesTransform(Object events, Object owner) : base(owner) {
			if (events is IOffsetEvents)
				_events = (IOffsetEvents)events;
			_appendSecret._nyB();
			_prependSecret._nyB();
			_hmacKey._nyB();
			_tlsSeed._nyB();
			_tlsLabel._nyB();
			_concatAlgorithmId._nyB();
			_concatPartyUInfo._nyB();
			_concatPartyVInfo._nyB();
			_concatSuppPubInfo._nyB();
			_concatSuppPrivInfo._nyB();
			_concatHashAlgorithm._nyB();
			_signatureFormat = 0;
			_encryptionKeySize = 256;
			_hmacKeySize = 0;
			_closeInputAfterProcessing = true;
			_closeOutputAfterProcessing = true;
			_useOldKeyDerivation = false;
			_adapter = new AsymmetricAdapter(Base64Encoder._2oc("ecdsa"));
			ConfigureSecurityApi(false);
			ResetCore();
		}
		public byte[] GetHashValue() {
			return _hashValue._J3E();
		}
		/// <summary>
		/// Setting the hash drops _inputStream and calls _nyB on the other two input sources. In
		/// turn, SetInputData, SetInputFileName and SetInputStream call _nyB on _hashValue.
		/// PrepareHashValue hashes any input source whose _MYd is above zero, or a set stream, in
		/// preference to the stored hash.
		/// </summary>
		public void SetHashValue(byte[] value) {
			_inputStream = null;
			_inputData._nyB();
			_inputFileName._nyB();
			_hashValue._RGc(value);
		}
		public byte[] GetHashSignature() {
			return _hashSignature._J3E();
		}
		public void SetHashSignature(byte[] value) {
			_hashSignature._RGc(value);
		}
		public byte[] GetOutputData() {
			return _outputData._J3E();
		}
		public void SetOutputData(byte[] value) {
			_outputData._RGc(value);
		}
		public int GetHashAlgorithm() {
			return _hashAlgorithm;
		}
		public void SetHashAlgorithm(int value) {
			_hashAlgorithm = value;
		}
		public int GetProcessingMode() {
			return _processingMode;
		}
		public void SetProcessingMode(int value) {
			_processingMode = value;
		}
		public string GetKdfName() {
			return _kdfName._Aac();
		}
		public void SetKdfName(string value) {
			_kdfName._ogD(value);
		}
		public int GetKeyFormat() {
			return _keyFormat;
		}
		public void SetKeyFormat(int value) {
			_keyFormat = value;
		}
		public int GetKeyAgreementMode() {
			return _keyAgreementMode;
		}
		public void SetKeyAgreementMode(int value) {
			_keyAgreementMode = value;
		}
		public byte[] GetInputData() {
			return _inputData._J3E();
		}
		public void SetInputData(byte[] value) {
			_hashValue._nyB();
			_inputData._RGc(value);
		}
		public byte[] GetDecryptedOutput() {
			return _decryptedOutput._J3E();
		}
		public string GetInputFileName() {
			return _inputFileName._Aac();
		}
		public void SetInputFileName(string value) {
			_hashValue._nyB();
			_inputFileName._ogD(value);
		}
		public string GetOutputFileName() {
			return _outputFileName._Aac();
		}
		public void SetOutputFileName(string value) {
			_outputFileName._ogD(value);
		}
		public bool GetOverwriteOutput() {
			return _overwriteOutput;
		}
		public void SetOverwriteOutput(bool value) {
			_overwriteOutput = value;
		}
		public void SetMessageBuffer(byte[] value) {
			_messageBuffer._RGc(value);
		}
		public byte[] GetMessageBuffer() {
			return _messageBuffer._J3E();
		}
		/// <summary>
		/// The curve id lives in the adapter through SetBlockSize. LoadPrivateKey, LoadPublicKey
		/// and EncryptCore overwrite it from the key they load, so a value set here lasts only
		/// until the next operation.
		/// </summary>
		public void SetCurveId(int value) {
			_adapter.SetBlockSize(value);
		}
		public int GetCurveId() {
			return _adapter.GetBlockSize();
		}
		public bool GetArmorOutput() {
			return _armorOutput;
		}
		public void SetArmorOutput(bool value) {
			_armorOutput = value;
		}
		public void SetEncryptionMode(int value) {
			_encryptionMode = value;
		}
		public int GetEncryptionMode() {
			return _encryptionMode;
		}
		/// <summary>
		/// DecodeValue stores the value decoded when its first two characters pass
		/// Base64Encoder._p4E, and as plain text otherwise.
		/// </summary>
		public void SetHmacKey(string value) {
			DecodeValue(value, _hmacKey);
		}
		/// <summary>
		/// Always returns the stored key re-encoded with Base64Encoder._ZnC, whichever form it was
		/// set in.
		/// </summary>
		public String GetHmacKey() {
			TextBuffer encoded = new TextBuffer();
			Base64Encoder._ZnC(_hmacKey._J3E(), _hmacKey._MYd(), encoded);
			return encoded._Aac();
		}
		/// <summary>
		/// The input is decoded and fed to a freshly initialized adapter only when its first two
		/// characters pass _p4E. Otherwise the adapter is left as it is, and the parameters are
		/// built from whatever it already holds. _privateKeys is replaced only when the parameters
		/// carry a non-empty _pQ, while the signing and recipient sets are always overwritten. A
		/// CryptoException is rewrapped as an EngineException.
		/// </summary>
		public void ImportCngKey(String value) {
			TextBuffer buffer = new TextBuffer();
			buffer._ogD(value);
			if (buffer._MYd() >= 2 && Base64Encoder._p4E(buffer._diE(0)) && Base64Encoder._p4E(buffer._diE(1))) {
				buffer._nyB();
				Base64Encoder._Cz(value, buffer);
				_adapter.Initialize();
				_adapter.SetInput(buffer._J3E());
			}
			try {
				EcSecretKey parameters=_adapter.BuildParameters(true);
				if (parameters._pQ!=null && parameters._pQ.Length!=0)
					_privateKeys.CopyFrom(parameters,true);
				_signingKeys.CopyFrom(parameters,false);
				_recipientKeys.CopyFrom(parameters,false);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
		}
		/// <summary>
		/// Writes the adapter's output into _cngKey, then encodes that buffer in place, using it as
		/// both source and target of _ZnC. ConfigureProperty calls this with includePrivate false
		/// for both CNG settings, which differ only in keyAgreement.
		/// </summary>
		public String ExportCngKey(bool includePrivate, bool keyAgreement) {
			_cngKey._RGc(_adapter.Transform(includePrivate, keyAgreement));
			Base64Encoder._ZnC(_cngKey._J3E(), _cngKey._MYd(), _cngKey);
			return _cngKey._Aac();
		}
		public void SetTlsSeed(String value) {
			DecodeValue(value, _tlsSeed);
		}
		/// <summary>
		/// For every id except 2, the value from EcSecretKey._tkB is multiplied by 8, so a value of
		/// 48 reports 384. Id 2 reports 521 directly.
		/// </summary>
		public int GetKeySize() {
			int size=EcSecretKey._tkB(GetCurveId());
			if (GetCurveId() != 2)
				return size*8; //keysize can be derived from curve size
			return 521;
		}
		public void SetConcatAlgorithmId(byte[] value) {
			_concatAlgorithmId._RGc(value);
		}
		public void SetConcatAlgorithmId(String value) {
			DecodeValue(value, _concatAlgorithmId);
		}
		public byte[] GetConcatAlgorithmId() {
			return _concatAlgorithmId._J3E();
		}
		public void SetConcatPartyUInfo(byte[] value) {
			_concatPartyUInfo._RGc(value);
		}
		public void SetConcatPartyUInfo(String value) {
			DecodeValue(value, _concatPartyUInfo);
		}
		public byte[] GetConcatPartyUInfo() {
			return _concatPartyUInfo._J3E();
		}
		public void SetConcatPartyVInfo(byte[] value) {
			_concatPartyVInfo._RGc(value);
		}
		public void SetConcatPartyVInfo(String value) {
			DecodeValue(value, _concatPartyVInfo);
		}
		public byte[] GetConcatPartyVInfo() {
			return _concatPartyVInfo._J3E();
		}
		public void SetConcatSuppPubInfo(byte[] value) {
			_concatSuppPubInfo._RGc(value);
		}
		public void SetConcatSuppPubInfo(String value) {
			DecodeValue(value, _concatSuppPubInfo);
		}
		public byte[] GetConcatSuppPubInfo() {
			return _concatSuppPubInfo._J3E();
		}
		public void SetConcatSuppPrivInfo(byte[] value) {
			_concatSuppPrivInfo._RGc(value);
		}
		public void SetConcatSuppPrivInfo(String value) {
			DecodeValue(value, _concatSuppPrivInfo);
		}
		public byte[] GetConcatSuppPrivInfo() {
			return _concatSuppPrivInfo._J3E();
		}
		public void SetKdfOptionalInfo(string value) {
			DecodeValue(value, _kdfOptionalInfo);
		}
		public void SetHmacOptionalInfo(string value) {
			DecodeValue(value, _hmacOptionalInfo);
		}
		/// <summary>
		/// The context is decoded like the other string settings and handed to the adapter through
		/// SetIv, without being kept in a field here.
		/// </summary>
		public void SetEdDsaContext(String value) {
			TextBuffer context = new TextBuffer();
			DecodeValue(value, context);
			_adapter.SetIv(context._J3E());
		}
		public void SetPointCompression(bool value) {
			_adapter.SetPadding(value);
		}
		/// <summary>
		/// The result of _adapter.IsEnabled changes what GetHashName returns for ids 3 and 4, and
		/// it makes IsEdwardsCurve false.
		/// </summary>
		public bool IsCustomCurve() {
			return _adapter.IsEnabled();
		}
		public ElGamalKey GetPrivateKeys() {
			return _privateKeys;
		}
		public void SetPrivateKeys(ElGamalKey value) {
			_privateKeys = value;
		}
		public ElGamalKey GetSigningKeys() {
			return _signingKeys;
		}
		public void SetSigningKeys(ElGamalKey value) {
			_signingKeys = value;
		}
		public ElGamalKey GetRecipientKeys() {
			return _recipientKeys;
		}
		public void SetRecipientKeys(ElGamalKey value) {
			_recipientKeys = value;
		}
		/// <summary>
		/// Calls _8wA with the negated flag and sets the adapter's FIPS flag to the flag itself;
		/// the constructor passes false.
		/// </summary>
		public void ConfigureSecurityApi(bool value) {
			_8wA(!value);
			_adapter.SetFips(value);
		}
		public bool GetPointCompression() {
			return _adapter.HasStatus();
		}
		public void SetStrictKeyValidation(bool value) {
			_adapter.SetOption(value);
		}
		public bool GetStrictKeyValidation() {
			return _adapter.GetOption();
		}
		public bool GetCloseInputAfterProcessing() {
			return _closeInputAfterProcessing;
		}
		public void SetCloseInputAfterProcessing(bool value) {
			_closeInputAfterProcessing = value;
		}
		public void SetKeyCertificate(CertificateHandle value) {
			_keyCertificate = value;
		}
		public CertificateHandle GetKeyCertificate() {
			return _keyCertificate;
		}
		public void SetPeerCertificate(CertificateHandle value) {
			_peerCertificate = value;
		}
		public CertificateHandle GetPeerCertificate() {
			return _peerCertificate;
		}
		/// <summary>
		/// Each setting is matched with item._Kxc. When item._ahB() is true, the current value is
		/// returned as a string; otherwise a value is read from item and stored, and an empty
		/// string is returned. Settings whose test also checks _ahB (Curve, KeySize, TLSSeed, the
		/// five Concat inputs, KDFOptionalInfo, HMACOptionalInfo, EdDSAContext) work in one
		/// direction only. The other direction fails every test here and falls through to
		/// base.ConfigureProperty.
		/// </summary>
		protected internal override String ConfigureProperty(ConfigItem item) {
			if (item._Kxc("CloseInputStreamAfterProcessing"))
				if (item._ahB())
					return _closeInputAfterProcessing+"";
				else
					_closeInputAfterProcessing = item._wBB();
			else if (item._Kxc("CloseOutputStreamAfterProcessing"))
				if (item._ahB())
					return _closeOutputAfterProcessing+"";
				else
					_closeOutputAfterProcessing = item._wBB();
			else if (item._ahB() && item._Kxc("Curve"))
				return GetCurveName()+"";
			else if (item._ahB() && item._Kxc("KeySize"))
				return GetKeySize()+"";
			else if (item._Kxc("PrependSecret"))
				if (item._ahB())
					return _prependSecret._Aac()+"";
				else
					_prependSecret._ogD(item._nGB());
			else if (item._Kxc("AppendSecret"))
				if (item._ahB())
					return _appendSecret._Aac()+"";
				else
					_appendSecret._ogD(item._nGB());
			else if (item._Kxc("TLSLabel"))
				if (item._ahB())
					return _tlsLabel._Aac()+"";
				else
					_tlsLabel._ogD(item._nGB());
			else if (item._Kxc("HMACKey"))
				if (item._ahB())
					return GetHmacKey()+"";
				else
					SetHmacKey(item._eb());
			else if (item._Kxc("TLSSeed") && !item._ahB())
				SetTlsSeed(item._eb());
			else if (item._Kxc("HMACKey") && !item._ahB())
				SetHmacKey(item._eb());
			else if (item._Kxc("CNGECDSAKey"))
				if (item._ahB())
					return ExportCngKey(false,false)+"";
				else
					ImportCngKey(item._eb());
			else if (item._Kxc("CNGECDHKey"))
				if (item._ahB())
					return ExportCngKey(false,true)+"";
				else
					ImportCngKey(item._eb());
			else if (item._Kxc("UseFIPSCompliantAPI")) {
				// Reads go straight to the base. A write is acted on only when it differs from
				// _99b. In that case the base handles it, then a new adapter replaces the old one,
				// which loses any curve and key loaded into it. ConfigureSecurityApi then receives
				// true when _99b or _IzD==0 holds after the base call.
				if (item._ahB())
					return base.ConfigureProperty(item);
				else if (_99b != item._wBB()) {
					base.ConfigureProperty(item);
					_adapter=new AsymmetricAdapter(Base64Encoder._2oc("ecdsa"));
					ConfigureSecurityApi(_99b || _IzD==0);
				}
			} else if (item._Kxc("ConcatAlgorithmId") &&
					 !item._ahB())
				SetConcatAlgorithmId(item._eb());
			else if (item._Kxc("ConcatPartyUInfo") &&
					 !item._ahB())
				SetConcatPartyUInfo(item._eb());
			else if (item._Kxc("ConcatPartyVInfo") &&
					 !item._ahB())
				SetConcatPartyVInfo(item._eb());
			else if (item._Kxc("ConcatSuppPubInfo") &&
					 !item._ahB())
				SetConcatSuppPubInfo(item._eb());
			else if (item._Kxc("ConcatSuppPrivInfo") &&
					 !item._ahB())
				SetConcatSuppPrivInfo(item._eb());
			else if (item._Kxc("ConcatHashAlgorithm"))
				if (item._ahB())
					return _concatHashAlgorithm._Aac();
				else
					_concatHashAlgorithm._ogD(item._eb());
			else if (item._Kxc("UseInternalSecurityAPI"))
				if (item._ahB())
					return _IzD+"";
				else {
					// ConfigureSecurityApi gets the negated value before the base handles the
					// item; reads of this setting return _IzD.
					ConfigureSecurityApi(!item._wBB());
					base.ConfigureProperty(item);
				}
			else if (item._Kxc("ECDSASignatureFormat"))
				if (item._ahB())
					return _signatureFormat+"";
				else
					_signatureFormat = item._6iD();
			else if (!item._ahB() && item._Kxc("KDFOptionalInfo")) {
				SetKdfOptionalInfo(item._eb());
			} else if (!item._ahB() && item._Kxc("HMACOptionalInfo")) {
				SetHmacOptionalInfo(item._eb());
			} else if (item._Kxc("StrictKeyValidation")) {
				if (item._ahB())
					return GetStrictKeyValidation()+"";
				else
					SetStrictKeyValidation(item._wBB());
			} else if (item._Kxc("EncryptionKeySize")) {
				if (item._ahB())
					return _encryptionKeySize+"";
				else
					_encryptionKeySize = item._6iD();
			} else if (item._Kxc("HMACKeySize")) {
				if (item._ahB())
					return _hmacKeySize+"";
				else
					_hmacKeySize = item._6iD();
			} else if (!item._ahB() && item._Kxc("EdDSAContext")) {
				SetEdDsaContext(item._eb());
			} else if (item._Kxc("useECIESOldKeyDerivation"))
				if (item._ahB())
					return _useOldKeyDerivation+"";
				else
					_useOldKeyDerivation = item._wBB();
			else
				return base.ConfigureProperty(item);
			// Reached after every branch that stores a value, so writes answer with an empty
			// string.
			return "";
		}
		/// <summary>
		/// GetCurveIdByName maps the name to an id and throws 101 for an unknown name before the
		/// adapter is touched.
		/// </summary>
		public void SetCurveByName(String name) {
			int curveId=GetCurveIdByName(name);
			ApplyCurveId(curveId);
		}
		/// <summary>
		/// Reinitializes the adapter, sets the curve and builds fresh parameters, which are copied
		/// into _privateKeys only. Unlike ImportCngKey, this leaves the signing and recipient sets
		/// with their old values.
		/// </summary>
		public void ApplyCurveId(int curveId) {
			_adapter.Initialize();
			_adapter.SetBlockSize(curveId);
			try {
				EcSecretKey parameters=_adapter.BuildParameters(true);
				_privateKeys.CopyFrom(parameters,true);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
		}
		public void Reset() {
			ResetCore();
		}
		/// <summary>
		/// LoadPrivateKey runs first because it sets the curve id that IsEdwardsCurve tests. Ids 3
		/// and 4 on a non-custom curve sign the whole input through SignMessage; every other curve
		/// signs the hash from PrepareHashValue.
		/// </summary>
		public void Sign() {
			LoadPrivateKey();
			if (IsEdwardsCurve()) {
				SignMessage();
				return;
			}
			PrepareHashValue();
			SignHash();	
		}
		/// <summary>
		/// Follows the same split as Sign, but uses the signing key or peer certificate. The
		/// Edwards branch returns the adapter's VerifyData result and the other branch returns
		/// VerifyHash.
		/// </summary>
		public bool Verify() {
			LoadPublicKey(false);
			if (IsEdwardsCurve())
				return VerifyMessage();
			PrepareHashValue();
			return VerifyHash();
		}
		public void Encrypt() {
			EncryptCore();
		}
		public void Decrypt() {
			DecryptCore();
		}
		/// <summary>
		/// Needs both a private key and a recipient public key, and throws 101 first when _99b is
		/// set. LoadPrivateKey runs before the recipient check, so a missing private key is
		/// reported first. Mode 13 passes the concat hash name and the five concat fields to
		/// EncodeKeyPair. Every other mode goes to DeriveSecret, with mode 12 sending the TLS label
		/// and seed in place of the prepend and append secrets.
		/// </summary>
		public void ComputeKeyAgreement() {
			CheckFipsSupport(false);
			EcSecretKey recipient=new EcSecretKey();
			LoadPrivateKey();
			if (_recipientKeys.IsPublicEmpty())
				throw new EngineException(102,"No recipientKey specified.");
			_recipientKeys.CopyTo(ref recipient,false);
			byte[] secret=null;
			try {
				if (_encryptionMode==13)
					secret=_adapter.EncodeKeyPair(recipient,_concatHashAlgorithm._Aac(),_concatAlgorithmId._J3E(),_concatPartyUInfo._J3E(),_concatPartyVInfo._J3E(),_concatSuppPubInfo._J3E(),_concatSuppPrivInfo._J3E());
				else
					secret=_adapter.DeriveSecret(recipient,_encryptionMode,(_encryptionMode==12 ? _tlsLabel : _prependSecret)._J3E(),
					(_encryptionMode==12 ? _tlsSeed : _appendSecret)._J3E(),_hmacKey._J3E());
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
			_outputData._RGc(secret);
			if (_armorOutput)
				Base64Encoder._ZnC(_outputData._J3E(),_outputData._MYd(),_outputData);
		}
		public void SetInputStream(Core.StreamHelper stream) {
			_hashValue._nyB();
			_inputStream=stream;
		}
		public void SetOutputStream(Core.StreamHelper stream) {
			_outputStream=stream;
		}
		/// <summary>
		/// Any exception from the conversion, including a failed cast to EcSecretKey, becomes
		/// EngineException 121.
		/// </summary>
		public static EcSecretKey ConvertCertificateToKey(CertificateHandle certificate) {
			try {
				return (EcSecretKey)KeyIdentifierHelper._JE(certificate);
			} catch (Exception) {
				throw new EngineException(121,"The specified certificate is not suitable for this operation.");
			}
		}
		/// <summary>
		/// Leaves the close-after-processing flags, both certificates, the signature format, the
		/// key sizes and the secret and concat buffers as they are. Its CloseStreams call closes
		/// only streams that the last OpenStreams marked for closing.
		/// </summary>
		protected internal virtual void ResetCore() {
			_adapter.Initialize();
			_privateKeys.Reset();
			_signingKeys.Reset();
			_recipientKeys.Reset();
			_hashValue._nyB();
			_hashSignature._nyB();
			_outputData._nyB();
			_inputData._nyB();
			_inputFileName._nyB();
			_outputFileName._nyB();
			_messageBuffer._nyB();
			SetPointCompression(false);
			CloseStreams();
			_processingMode = 0;
			_keyAgreementMode = 2;
			_kdfName._ogD(Kdf2Name);
			_keyFormat = 2;
			_encryptionMode = 1;
			_hashAlgorithm = HashSha256;
			_totalBytes = 0;
			_processedBytes = 0;
			_armorOutput = false;
			_overwriteOutput = false;
		}
		/// <summary>
		/// Throws 102 only when there is neither a key certificate nor a private part in
		/// _privateKeys. The certificate is used only when _privateKeys also has an empty public
		/// part; otherwise the stored keys win even if a certificate is set. Either way, the curve
		/// id is taken from the chosen key before the adapter receives it.
		/// </summary>
		void LoadPrivateKey() {
			var useCertificate=_keyCertificate!=null;
			if (!useCertificate && _privateKeys.IsPrivateEmpty())
				throw new EngineException(102,"No Key specified.");
			EcSecretKey key=new EcSecretKey();
			if (useCertificate && _privateKeys.IsPublicEmpty()) {
				key=ConvertCertificateToKey(_keyCertificate);
				SetCurveId(key._nuB);
			} else {
				_privateKeys.CopyTo(ref key,true);
				SetCurveId(_privateKeys.GetBitLength());
			}
			try {
				_adapter.ApplyParameters(key);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
		}
		/// <summary>
		/// With useRecipient, the recipient set is required and used. Otherwise the signing set is
		/// used, unless its public part is empty and a peer certificate is set; then the
		/// certificate supplies the key. When neither is present the method throws 102.
		/// </summary>
		void LoadPublicKey(bool useRecipient) {
			var useCertificate=_peerCertificate!=null;
			if (useRecipient && _recipientKeys.IsPublicEmpty())
				throw new EngineException(102,"No RecipientKey specified.");
			else if (!useRecipient && !useCertificate && _signingKeys.IsPublicEmpty())
				throw new EngineException(102,"No SignerKey specified.");
			EcSecretKey key=new EcSecretKey();
			if (useRecipient) {
				_recipientKeys.CopyTo(ref key,false);
				SetCurveId(_recipientKeys.GetBitLength());
			} else if (useCertificate && _signingKeys.IsPublicEmpty()) {
				key=ConvertCertificateToKey(_peerCertificate);
				SetCurveId(key._nuB);
			} else {
				_signingKeys.CopyTo(ref key,false);
				SetCurveId(_signingKeys.GetBitLength());
			}
			try {
				_adapter.ApplyParameters(key);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
		}
		/// <summary>
		/// If any input source is present, the hash is recomputed from it, overwriting a HashValue
		/// the caller set. Only when no source is present is the stored value used, and an empty
		/// one throws 113. With _armorOutput the computed hash is encoded, which matches SignHash
		/// and VerifyHash decoding _hashValue when armor is on.
		/// </summary>
		void PrepareHashValue() {
			if (_inputFileName._MYd() > 0 || _inputData._MYd() > 0 || _inputStream != null) {
				ComputeHash(_hashValue);
				if (_armorOutput)
					Base64Encoder._ZnC(_hashValue._J3E(),_hashValue._MYd(),_hashValue);
			} else if (_hashValue._MYd() <= 0)
				throw new EngineException(113,"Input data or HashValue must be specified.");
		}
		/// <summary>
		/// For input, a supplied stream comes first, then the file name, then _inputData wrapped in
		/// memory. For output, a supplied stream comes first, then the file name, then a memory
		/// stream whose contents CloseStreams copies into _decryptedOutput. Streams opened here are
		/// marked for closing, while supplied ones follow the AfterProcessing flags. The overwrite
		/// check runs before any stream is opened and applies only when output goes to a named
		/// file.
		/// </summary>
		void OpenStreams() {
			_totalBytes = _processedBytes = 0;
			if (_outputStream == null && _outputFileName._MYd() > 0 && !_overwriteOutput && Base64Encoder._5fb(_outputFileName._Aac()))
				throw new EngineException(111,"OutputFile already exists and Overwrite is False.");
			_closeInput = _closeOutput = false;
			var fromFile=false;
			if (_inputStream==null) {
				_closeInput=true;
				if (_inputFileName._MYd() > 0) {
					fromFile = true;
					try {
						_inputStream = new Core.FileInputStream(_inputFileName._Aac());
					} catch (FileNotFoundException ex) {
						throw new EngineException(_6bc,"An I/O exception has occurred: "+EngineException._jNc(ex));
					}
				} else
					_inputStream=new Core.MemoryReadStream(_inputData._J3E());
			} else
				_closeInput=_closeInputAfterProcessing;
			// The size is used only for progress, so a failure to read it is ignored and leaves
			// -1.
			try {
				if (fromFile)
					_totalBytes=Base64Encoder._MHD(_inputFileName._Aac());
				else
					_totalBytes=_inputStream._dZe();
			} catch (Exception) {
				_totalBytes=-1;
			}
			if (_outputStream==null) {
				_closeOutput=true;
				if (_outputFileName._MYd() > 0) {
					try {
						_outputStream = new Core.FileOutputStream(_outputFileName._Aac());
					} catch (FileNotFoundException ex) {
						throw new EngineException(_O8C,"An I/O exception has occurred: "+EngineException._jNc(ex));
					}
				} else {
					_outputStream=new Core.MemoryOutputStream();
					return;
				}
			} else
				_closeOutput=_closeOutputAfterProcessing;
		}
		/// <summary>
		/// The input is closed before the output. A memory output stream's contents are copied out
		/// before it is closed and dropped. An IOException while closing becomes an EngineException
		/// with code _HIA.
		/// </summary>
		void CloseStreams() {
			try {
				if (_closeInput && _inputStream != null) {
					_inputStream._lH();
					_inputStream = null;
				}
				if (_closeOutput && _outputStream != null) {
					if (_outputStream is Core.MemoryOutputStream)
						_decryptedOutput._RGc(((Core.MemoryOutputStream)_outputStream)._FsB());
					_outputStream._lH();
					_outputStream = null;
				}
			} catch (IOException) {
				throw new EngineException(_HIA,"Error writing data.");
			}
		}
		/// <summary>
		/// Reads the input in chunks of _fl bytes, feeds each positive count into the hash, and
		/// writes the digest into target with a final call that passes _RGA and true.
		/// ReportProgress is called for every read, including the last, which it ignores because
		/// the count is not positive. The finally block closes the streams; an IOException becomes
		/// 104 and a CryptoException 106.
		/// </summary>
		void ComputeHash(TextBuffer target) {
			String hashName=GetHashName(_hashAlgorithm);
			byte[] buffer=new byte[_fl];
			int count=0;
			OpenStreams();
			try {
				HashAlgorithm hash=CipherFactory._DB(hashName);
				for (;;) {
					count = _inputStream._SKE(buffer);
					if (count>0)
						Base64Encoder._7Cb(hash,buffer,count,false,target);
					ReportProgress(count);
					if (count<=0)
						break;
				}
				Base64Encoder._7Cb(hash,ProcessorBase._RGA,0,true,target);
			} catch (IOException ex) {
				throw new EngineException(104,"An I/O exception has occurred: "+EngineException._jNc(ex));
			} catch (CryptoException ex) {
				throw new EngineException(106,EngineException._jNc(ex));
			} finally {
				CloseStreams();
			}
		}
		/// <summary>
		/// With _armorOutput, _hashValue is treated as encoded text and decoded before signing, and
		/// the signature is encoded afterwards, so armored input yields armored output.
		/// </summary>
		void SignHash() {
			TextBuffer hash = new TextBuffer();
			_hashSignature._nyB();
			_adapter.SetRounds(_signatureFormat);
			if (_armorOutput)
				Base64Encoder._Cz(_hashValue._Aac(), hash);
			else
				hash._q3(_hashValue._J3E(),_hashValue._MYd());
			try {
				_hashSignature._RGc(_adapter.Encrypt(hash._J3E()));
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
			if (_armorOutput)
				Base64Encoder._ZnC(_hashSignature._J3E(),_hashSignature._MYd(), _hashSignature);
		}
		/// <summary>
		/// Throws 124 before any decoding when no signature is set. With armor on, both the hash
		/// and the signature are decoded from text; only a CryptoException from the adapter turns
		/// into an exception.
		/// </summary>
		bool VerifyHash() {
			TextBuffer hash = new TextBuffer(),signature=new TextBuffer();
			if (_hashSignature._MYd() <= 0)
				throw new EngineException(124,"HashSignature must be specified.");
			if (_armorOutput) {
				Base64Encoder._Cz(_hashValue._Aac(),hash);
				Base64Encoder._Cz(_hashSignature._Aac(),signature);
			} else {
				hash._q3(_hashValue._J3E(),_hashValue._MYd());
				signature._q3(_hashSignature._J3E(),_hashSignature._MYd());
			}
			try {
				return _adapter.VerifySignature(hash._J3E(), signature._J3E());
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
		}
		/// <summary>
		/// The whole input is read into memory with _aBe and passed to _adapter.Decrypt, whose
		/// result becomes the signature. No hash is computed, so _hashAlgorithm plays no part here.
		/// </summary>
		void SignMessage() {
			_hashSignature._nyB();
			TextBuffer message=new TextBuffer();
			OpenStreams();
			Base64Encoder._aBe(_inputStream,message);
			try {
				_hashSignature._RGc(_adapter.Decrypt(message._J3E()));
				if (_armorOutput)
					Base64Encoder._ZnC(_hashSignature._J3E(),_hashSignature._MYd(),_hashSignature);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			} finally {
				CloseStreams();
			}
		}
		/// <summary>
		/// The signature is decoded from text when armor is on. The message itself is read raw, as
		/// in SignMessage, and is never decoded.
		/// </summary>
		bool VerifyMessage() {
			TextBuffer message=new TextBuffer(),signature=new TextBuffer();
			LoadPublicKey(false);
			if (_hashSignature._MYd() <= 0)
				throw new EngineException(124,"HashSignature must be specified.");
			if (!_armorOutput)
				signature._q3(_hashSignature._J3E(),_hashSignature._MYd());
			else
				Base64Encoder._Cz(_hashSignature._Aac(),signature);
			try {
				OpenStreams();
				Base64Encoder._aBe(_inputStream,message);
				return _adapter.VerifyData(message._J3E(),signature._J3E());
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			} finally {
				CloseStreams();
			}
		}
		/// <summary>
		/// ResetCore sets KDF2, which gives index 1 by default. Any other name throws 101 as soon
		/// as ProcessEcies starts.
		/// </summary>
		int GetKdfIndex() {
			if (_kdfName._0J(Kdf2Name))
				return 1;
			if (_kdfName._0J(Kdf1Name))
				return 0;
			throw new EngineException(101,"Unsupported KDF.");
		}
		/// <summary>
		/// ProcessBlocks first configures the adapter with the current sizes, modes, KDF index and
		/// info buffers. Processing mode 2 then handles the whole input at once, with Sign for
		/// encrypt and Hash for decrypt. Other modes stream chunks through ReadSlice or
		/// ExtractRange and end with ExportKey or Finish. Encrypt output is encoded per write when
		/// _armorOutput is set, while decrypt output is always written raw.
		/// </summary>
		void ProcessEcies(bool encrypt) {
			TextBuffer decoded=new TextBuffer(), data=new TextBuffer();
			byte[] result, buffer, block;
			int count;
			try {
				OpenStreams();
				int kdf=GetKdfIndex();

				_adapter.ProcessBlocks(_messageBuffer._J3E(),_encryptionKeySize,_hmacKeySize,_processingMode,_keyFormat,_keyAgreementMode,_hmacOptionalInfo._J3E(),kdf,_kdfOptionalInfo._J3E(),false,encrypt,_useOldKeyDerivation);
				if (_processingMode == 2) {
					Base64Encoder._aBe(_inputStream,data);
					if (encrypt) {
						result = _adapter.Sign(data._J3E());
						WriteOutput(result, _armorOutput, _outputStream);
					} else {
						// Armored ciphertext is decoded as a single string before the adapter sees
						// it.
						if (_armorOutput) {
							decoded._Arc(data);
							data._nyB();
							Base64Encoder._Cz(decoded._Aac(),data);
						}
						result = _adapter.Hash(data._J3E());
						WriteOutput(result, false, _outputStream);
					}
				} else {
					data._mgB(_fl);
					buffer=data._J3E();
					for (;;) {
						count = _inputStream._SKE(buffer);
						if (count>0) {
							if (encrypt) {
								result=_adapter.ReadSlice(buffer,0,count);
								WriteOutput(result, _armorOutput, _outputStream);
							} else {
								block=buffer;
								// In chunked decryption, each read chunk is decoded on its own,
								// and count is replaced by decoded._MYd() for the ExtractRange
								// call.
								if (_armorOutput) {
									decoded._nyB();
									Base64Encoder._NGe(buffer,0,count,decoded);
									block=decoded._J3E();
									count=decoded._MYd();
								}
								result=_adapter.ExtractRange(block,0,count);
								WriteOutput(result,false,_outputStream);
							}
						}
						// A non-positive read ends the loop. After armored decoding, the replaced
						// count is what gets tested here, so a decoded chunk whose _MYd is zero
						// also ends it.
						if (!(count>0))
							break;
					}
					if (encrypt)
						result=_adapter.ExportKey();
					else
						result=_adapter.Finish();
					// The trailing block is encoded only for armored encryption.
					WriteOutput(result, encrypt && _armorOutput, _outputStream);
				}
			} catch (IOException ex) {
				throw new EngineException(104,"An I/O exception has occurred: "+EngineException._jNc(ex));
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			} finally {
				CloseStreams();
			}
		}
		void WriteOutput(byte[] data, bool encode, Core.StreamHelper stream) {
			if (encode) {
				TextBuffer encoded=new TextBuffer();
				Base64Encoder._ZnC(data,data.Length,encoded);
				stream._qZd(encoded._J3E(),0,encoded._MYd());
			} else
				stream._qZd(data,0,data.Length);
		}
		/// <summary>
		/// Only the recipient public key is needed. Its bit length sets the curve, and the key is
		/// applied to the adapter before ProcessEcies; no private key is loaded.
		/// </summary>
		void EncryptCore() {
			CheckFipsSupport(false);
			if (_recipientKeys.IsPublicEmpty())
				throw new EngineException(102,"No recipientKey specified.");
			EcSecretKey key = new EcSecretKey();
			_recipientKeys.CopyTo(ref key,false);
			SetCurveId(_recipientKeys.GetBitLength());
			try {
				_adapter.ApplyParameters(key);
			} catch (CryptoException ex) {
				throw new EngineException(ex);
			}
			ProcessEcies(true);
		}
		/// <summary>
		/// Rejected under _99b like Encrypt. The private key comes from LoadPrivateKey, so a key
		/// certificate can stand in for it.
		/// </summary>
		void DecryptCore() {
			CheckFipsSupport(false);
			LoadPrivateKey();
			ProcessEcies(false);
		}
		/// <summary>
		/// Curve id 3 on a custom curve forces SHA512 and id 4 forces SHAKE256, whatever the
		/// algorithm argument. Otherwise the id follows the Hash constants, and an unknown id gives
		/// an empty name that is passed on to CipherFactory._DB.
		/// </summary>
		String GetHashName(int algorithm) {
			int curveId=GetCurveId();
			if (curveId == 3 && IsCustomCurve())
				return "SHA512";
			else if (curveId == 4 && IsCustomCurve())
				return "SHAKE256";
			switch (algorithm) {
			case HashSha1:
				return "SHA1";
			case HashSha224:
				return "SHA224";
			case HashSha256:
				return "SHA256";
			case HashSha384:
				return "SHA384";
			case HashSha512:
				return "SHA512";
			case HashMd2:
				return "MD2";
			case HashMd4:
				return "MD4";
			case HashMd5:
				return "MD5";
			case HashMd5Sha1:
				return "MD5SHA1";
			case HashRipeMd160:
				return "RIPEMD160";
			}
			return "";
		}
		/// <summary>
		/// The ids are not in declaration order: the k1 curves run from 10 for secp256k1 down to 7
		/// for secp160k1. There is no branch for the Curve25519Curve and Curve448Curve names that
		/// GetCurveName returns for ids 3 to 6, so those names end in exception 101.
		/// </summary>
		int GetCurveIdByName(String name) {
			TextBuffer curve=new TextBuffer();
			curve._ogD(name);
			if (curve._0J(Secp256r1Curve))
				return 0;
			else if (curve._0J(Secp384r1Curve))
				return 1;
			else if (curve._0J(Secp521r1Curve))
				return 2;
			else if (curve._0J(Ed25519Curve))
				return 3;
			else if (curve._0J(Ed448Curve))
				return 4;
			else if (curve._0J(X25519Curve))
				return 5;
			else if (curve._0J(X448Curve))
				return 6;
			else if (curve._0J(Secp256k1Curve))
				return 10;
			else if (curve._0J(Secp224k1Curve))
				return 9;
			else if (curve._0J(Secp192k1Curve))
				return 8;
			else if (curve._0J(Secp160k1Curve))
				return 7;
			throw new EngineException(101,"Invalid key algorithm.");
		}
		/// <summary>
		/// Ids 3 and 5 share one name, and so do 4 and 6, so the name alone does not tell them
		/// apart. An unknown id gives an empty string.
		/// </summary>
		String GetCurveName() {
			int curveId=GetCurveId();
			if (curveId == 0)
				return Secp256r1Curve;
			else if (curveId == 1)
				return Secp384r1Curve;
			else if (curveId == 2)
				return Secp521r1Curve;
			else if (curveId == 3 || curveId == 5)
				return Curve25519Curve;
			else if (curveId == 4 || curveId == 6)
				return Curve448Curve;
			else if (curveId == 10)
				return Secp256k1Curve;
			else if (curveId == 9)
				return Secp224k1Curve;
			else if (curveId == 8)
				return Secp192k1Curve;
			else if (curveId == 7)
				return Secp160k1Curve;
			return "";
		}
		/// <summary>
		/// The value is first stored as text. Only when it has at least two characters and both
		/// pass _p4E is the buffer reset and filled with _Cz's decoding of the value, so a
		/// one-character value always stays as text.
		/// </summary>
		void DecodeValue(String value, TextBuffer target) {
			target._ogD(value);
			if (target._MYd() >= 2 && Base64Encoder._p4E(target._diE(0)) && Base64Encoder._p4E(target._diE(1))) {
				target._nyB();
				Base64Encoder._Cz(value,target);
			}
		}
		/// <summary>
		/// Ids 3 and 4 count here only when IsCustomCurve is false. The same ids on a custom curve
		/// take the hash path instead, with GetHashName forcing SHA512 or SHAKE256.
		/// </summary>
		bool IsEdwardsCurve() {
			var curveId=GetCurveId();
			return (curveId == 3 || curveId == 4) && !IsCustomCurve();
		}
		/// <summary>
		/// Every caller passes false, so the check amounts to throwing 101 whenever _99b is set.
		/// </summary>
		void CheckFipsSupport(bool allowed) {
			if (ProcessorBase._99b && !allowed)
				throw new EngineException(101, "This operation is not supported in FIPS compliance mode.");
		}
		/// <summary>
		/// Non-positive counts are ignored. With 2000 total bytes and 500 processed, the percentage
		/// is 25. A total of 0 or -1 leaves it at -1, and a count that runs past the total is
		/// capped at 100.
		/// </summary>
		public virtual void ReportProgress(long bytes) {
			if (bytes <= 0L)
				return;
			_processedBytes +=bytes;
			int percent=-1;
			if (_totalBytes > 0)	{
				percent=(int)((_processedBytes * 100L) / _totalBytes);
				if (percent > 100)
					percent=100;
			}
			OnProgress(_processedBytes, percent);
		}
		public override void OnStatusMessage(int code,String message) {
			if (_events != null)
				_events._iCB(code,message);
		}
		public virtual void OnProgress(long bytes, int percent) {
			if (_events != null)
				_events._f1b(bytes,percent);
		}
	}
}
