/*
 * Encrypts, decrypts and signs XML held as text, and moves results between helper objects that
 * share one stream state. EncryptedXmlProcessor runs two fixed pipelines. Encryption reads input,
 * encrypts elements, then inserts the encrypted keys. Decryption reads input, finds and parses the
 * encrypted elements, then decrypts them. Both report progress and messages to an owner that
 * implements IFileSink. SignatureValueCalculator canonicalizes SignedInfo and signs it with RSA,
 * DSA or HMAC, and XmlSignatureElement parses a ds:Signature into fields and rebuilds its XML.
 * SignatureNormalizer and SignatureAppender are node-by-node stream transforms: the first captures
 * each Signature element with its in-scope namespaces, and the second computes a signature and
 * emits it at the element an XPath selects.
 */
namespace Ibe200.Database
{
    /// <summary>
    /// Holds the options, keys and intermediate lists for one encrypt or decrypt run. ResetState
    /// restores defaults between runs, and each pipeline step hands this object to its helper so
    /// the helper can read these settings and report through it.
    /// </summary>
    internal class EncryptedXmlProcessor : TransformBase, IFileSink, IFileBaseSink
    {
        /// <summary>
        /// Calls made through the IFileSink interface reach the OnMessage override further down by
        /// virtual dispatch, so they are forwarded to the owner's sink when one was supplied.
        /// </summary>
        void IFileSink.SetFileName(string p0) {
            ((TransformContext)this).OnMessage(p0);
        }
        /// <summary>
        /// Routed the same way as SetFileName: through OnProgress to the owner's ReportFileChunk,
        /// and dropped when there is no sink.
        /// </summary>
        void IFileSink.ReportFileChunk(long p0, int p1, int p2, bool[] p3) {
            ((TransformContext)this).OnProgress(p0, p1, p2, p3);
        }
        /// <summary>
        /// The session key is passed to XmlEncryptor.Generate during EncryptXml. ResetState does
        /// not clear it, so it persists across runs until replaced.
        /// </summary>
        public void SetSessionKey(CertificateHandle key)
        {
            sessionKey = key;
        }

        public CertificateHandle GetSessionKey()
        {
            return sessionKey;
        }

        /// <summary>
        /// The current key is handed to XmlDecryptor.Decrypt in DecryptElements. ResetState sets it
        /// back to null.
        /// </summary>
        public void SetCurrentKey(CertificateHandle key)
        {
            currentKey = key;
        }

        public CertificateHandle GetCurrentKey()
        {
            return currentKey;
        }

        /// <summary>
        /// The key buffer is shared by both pipelines: encryption passes it to the encryptor and
        /// decryption passes it to the decryptor. ResetState empties it.
        /// </summary>
        public void SetKeyBuffer(byte[] data)
        {
            keyBuffer.SetBytes(data);
        }

        public byte[] GetKeyBuffer()
        {
            return keyBuffer.GetBytes();
        }

        /// <summary>
        /// Text sets the algorithm name, which ResetState restores to DefaultAlgorithm.
        /// </summary>
        public override void HandleText(string text)
        {
            algorithmName.SetText(text);
        }

        public override string GetAlgorithmName()
        {
            return algorithmName.GetText();
        }

        public override void SetUseLegacyMode(bool value)
        {
            useLegacyMode = value;
        }

        public override bool IsLegacyMode()
        {
            return useLegacyMode;
        }

        public override void SetKeyName(string value)
        {
            keyName.SetText(value);
        }

        public override string GetKeyName()
        {
            return keyName.GetText();
        }

        /// <summary>
        /// The label and the EncryptedKeyXPath option read and write the same buffer, so setting
        /// either changes the other.
        /// </summary>
        public override void SetLabel(string value)
        {
            encryptedKeyXPath.SetText(value);
        }

        public override string GetLabel()
        {
            return encryptedKeyXPath.GetText();
        }

        /// <summary>
        /// EncryptElements passes this value to the encryptor's SetDigestAlgorithm. The MGF1 value
        /// below goes to SetKeyDigestAlgorithm, and both default to "SHA1" after ResetState.
        /// </summary>
        public void SetRsaHashAlgorithm(string value)
        {
            rsaHashAlgorithm.SetText(value);
        }

        public string GetRsaHashAlgorithm()
        {
            return rsaHashAlgorithm.GetText();
        }

        public void SetMgf1HashAlgorithm(string value)
        {
            mgf1HashAlgorithm.SetText(value);
        }

        public string GetMgf1HashAlgorithm()
        {
            return mgf1HashAlgorithm.GetText();
        }

        public void SetOaepParams(string value)
        {
            oaepParams.SetText(value);
        }

        public string GetOaepParams()
        {
            return oaepParams.GetText();
        }

        /// <summary>
        /// Returns the live list, not a copy. ResetState clears this same object in place, so a
        /// caller holding it sees it emptied.
        /// </summary>
        public Core.ObjectList GetKeyInfoReferences()
        {
            return keyInfoReferences;
        }

        public Core.ObjectList GetDecryptionKeys()
        {
            return decryptionKeys;
        }

        /// <summary>
        /// Status messages, like the event, message and progress calls below, are silently dropped
        /// when the owner passed to the constructor is not an IFileSink.
        /// </summary>
        public override void ReportStatus(int code, string message)
        {
            if (fileSink != null) {
                fileSink.NotifyStatus(code, message);
            }
        }

        public override void HandleEvent(string name, int code, string text)
        {
            if (fileSink != null) {
                fileSink.HandleEvent(name, code, text);
            }
        }

        public override void OnMessage(string message)
        {
            if (fileSink != null) {
                fileSink.SetFileName(message);
            }
        }

        public override void OnProgress(long total, int start, int end, bool[] cancel)
        {
            if (fileSink != null) {
                fileSink.ReportFileChunk(total, start, end, cancel);
            }
        }

        /// <summary>
        /// The order matters. EncryptElements fills encryptedKeyXml and encryptedKeyPaths, and
        /// AppendEncryptedKeys consumes both lists to place the keys in the working XML.
        /// </summary>
        public void EncryptXml()
        {
            LogStatus("Starting to encrypt XML.");
            LogInputSource();
            try {
                // Loads the whole input text into workingXml, which the encryptor and the key
                // inserter both read.
                ReadInput(workingXml);
                ReportProgress(0, 100, 0, 0);
                EncryptElements();
                AppendEncryptedKeys();
                ReportProgress(0, 100, 100, 0);
            }	 finally {
                LogStatus("Finished encrypting XML.");
                // Because this runs in finally, whatever workingXml holds is written out even when
                // a step throws. Clearing it afterward means the next run starts empty.
                WriteOutput(workingXml.GetText());
                workingXml.Clear();
            }
        }

        /// <summary>
        /// Input is read only when a source is set or input arrives through progress events.
        /// Otherwise the XML must already have been supplied through SetInputXml before this call.
        /// </summary>
        public void DecryptXml()
        {
            LogStatus("Starting to decrypt XML.");
            LogInputSource();
            try {
                if (inputSource != null || ReadFromProgressEvent) {
                    TextBuffer input = new TextBuffer();
                    ReadInput(input);
                    SetInputXml(input.GetText());
                }
                ReportProgress(0, 100, 0, 0);
                // Parsing must come first, because DecryptElements works from encryptedDataList
                // and encryptedKeyList, which parsing fills.
                ParseEncryptedElements();
                DecryptElements();
                ReportProgress(0, 100, 100, 0);
            }	 finally {
                LogStatus("Finished decrypting XML.");
                WriteOutput(GetOutputXml());
                // Clears the input XML after the output is written, so a later run does not reuse
                // it.
                SetInputXml("");
            }
        }

        /// <summary>
        /// Fields have no initializers, so the first call, made from the constructor, creates every
        /// buffer and list. Later calls reuse and clear the same objects, so references previously
        /// handed out by GetDecryptionKeys or GetKeyInfoReferences remain valid.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            if (encryptedKeyElements == null) {
                encryptedKeyElements = new ColumnRow();
            }
            if (encryptedDataElements == null) {
                encryptedDataElements = new ColumnRow();
            }
            if (decryptionKeys == null) {
                decryptionKeys = new Core.ObjectList();
            }
            if (keyInfoReferences == null) {
                keyInfoReferences = new Core.ObjectList();
            }
            if (encryptedDataList == null) {
                encryptedDataList = new Core.ObjectList();
            }
            if (encryptedKeyList == null) {
                encryptedKeyList = new Core.ObjectList();
            }
            if (keyBuffer == null) {
                keyBuffer = new ByteBuffer2();
            }
            if (keyName == null) {
                keyName = new TextBuffer();
            }
            if (encryptedKeyPaths == null) {
                encryptedKeyPaths = new ColumnRow();
            }
            if (encryptedKeyXml == null) {
                encryptedKeyXml = new ColumnRow();
            }
            if (encryptedKeyXPath == null) {
                encryptedKeyXPath = new TextBuffer();
            }
            if (workingXml == null) {
                workingXml = new TextBuffer();
            }
            if (algorithmName == null) {
                algorithmName = new TextBuffer();
            }
            if (rsaHashAlgorithm == null) {
                rsaHashAlgorithm = new TextBuffer();
            }
            if (mgf1HashAlgorithm == null) {
                mgf1HashAlgorithm = new TextBuffer();
            }
            if (oaepParams == null) {
                oaepParams = new TextBuffer();
            }
            // These are the defaults for a fresh run: no current key, legacy mode off,
            // DefaultAlgorithm, and "SHA1" for both the RSA and MGF1 hashes. The session key is
            // deliberately left untouched.
            currentKey = null;
            useLegacyMode = false;
            algorithmName.SetText(DefaultAlgorithm);
            encryptedKeyElements.Clear();
            encryptedDataElements.Clear();
            encryptedKeyPaths.Clear();
            encryptedKeyXml.Clear();
            rsaHashAlgorithm.SetText("SHA1");
            mgf1HashAlgorithm.SetText("SHA1");
            oaepParams.Clear();
            decryptionKeys.Clear();
            keyInfoReferences.Clear();
            encryptedDataList.Clear();
            encryptedKeyList.Clear();
            keyBuffer.Clear();
            keyName.Clear();
            encryptedKeyXPath.Clear();
            workingXml.Clear();
            SetMode(2);
        }

        /// <summary>
        /// Handles get-or-set options. A query returns the current value; a set stores the value
        /// and returns "". Names not matched here fall through to the base class.
        /// </summary>
        protected internal override string ResolveOption(ConfigItem item)
        {
            if (item.NameIs("KeyName")) {
                if (item.IsQuery()) {
                    return GetKeyName();
                }
                // KeyName and EncryptedKeyXPath store the value as given. The hash and OAEP
                // options below store the trimmed value instead.
                SetKeyName(item.GetValue());
            }
            else if (item.NameIs("EncryptedKeyXPath")) {
                if (item.IsQuery()) {
                    return encryptedKeyXPath.GetText();
                }
                encryptedKeyXPath.SetText(item.GetValue());
            }
            else if ((item.NameIs("RSAHashAlgorithm") || item.NameIs("OAEPRSAHashAlgorithm"))) {
                if (item.IsQuery()) {
                    return GetRsaHashAlgorithm() ?? "";
                }
                SetRsaHashAlgorithm(item.GetTrimmedValue());
            }
            else if ((item.NameIs("MGF1HashAlgorithm") || item.NameIs("OAEPMGF1HashAlgorithm"))) {
                if (item.IsQuery()) {
                    return GetMgf1HashAlgorithm() ?? "";
                }
                SetMgf1HashAlgorithm(item.GetTrimmedValue());
            }
            else if (item.NameIs("OAEPParams")) {
                if (item.IsQuery()) {
                    return GetOaepParams() ?? "";
                }
                SetOaepParams(item.GetTrimmedValue());
            }
            else {
                return base.ResolveOption(item);
            }
            return "";
        }

        /// <summary>
        /// Runs in three phases, each with its own progress window: locating elements (5–20),
        /// parsing EncryptedData (25–40), and parsing EncryptedKey (45–55).
        /// </summary>
        private void ParseEncryptedElements()
        {
            EncryptedElementFinder finder = new EncryptedElementFinder();
            SetProgressRangeStart(5);
            SetProgressRangeEnd(20);
            finder.SetStreamState(GetStreamState());
            finder.SetOwner(this);
            // The finder fills both rows with the text of the matching elements, scanning the
            // input through the shared stream state.
            finder.FindEncryptedElements(encryptedDataElements, encryptedKeyElements);
            // At least one EncryptedData element is required, while zero EncryptedKey elements is
            // accepted. An empty data list therefore stops decryption here.
            if (encryptedDataElements.GetCount() == 0) {
                throw new EngineException(ErrorMissingElement, "Required element \"<EncryptedData>\" is missing.");
            }
            encryptedDataList.Clear();
            encryptedKeyList.Clear();
            SetProgressRangeStart(25);
            SetProgressRangeEnd(40);
            for (int i = 0; i < encryptedDataElements.GetCount(); i++) {
                EncryptedType created = new EncryptedType();
                encryptedDataList.Add(created);
                // Reads back the entry just added, which is the object created above. Parsing then
                // fills it in place inside the list.
                EncryptedType data = (EncryptedType)encryptedDataList.GetAt(encryptedDataList.GetCount() - 1);
                // Integer division splits the 15 units of the 25–40 window evenly. For example,
                // with 3 elements the loop reports 0→5, 5→10 and 10→15.
                int start = 15 * i / encryptedDataElements.GetCount();
                int end = 15 * (i + 1) / encryptedDataElements.GetCount();
                SetProgress(start, 0);
                // Passes false for EncryptedData and true for EncryptedKey at the matching call
                // below, so the parser knows which element kind it is reading.
                data.ParseEncryptedElement(encryptedDataElements.GetItem(i), false);
                SetProgress(end, 0);
            }
            SetProgressRangeStart(45);
            SetProgressRangeEnd(55);
            for (int j = 0; j < encryptedKeyElements.GetCount(); j++) {
                EncryptedType created = new EncryptedType();
                encryptedKeyList.Add(created);
                EncryptedType key = (EncryptedType)encryptedKeyList.GetAt(encryptedKeyList.GetCount() - 1);
                // The same split over the 10-unit 45–55 window. For example, 4 keys give 0→2, 2→5,
                // 5→7 and 7→10.
                int start = 10 * j / encryptedKeyElements.GetCount();
                int end = 10 * (j + 1) / encryptedKeyElements.GetCount();
                SetProgress(start, 0);
                key.ParseEncryptedElement(encryptedKeyElements.GetItem(j), true);
                SetProgress(end, 0);
            }
        }

        /// <summary>
        /// Configures an encryptor from the working XML and the hash and OAEP options, then
        /// generates the encrypted output. The encrypted-key XML and its target paths come back in
        /// two parallel rows.
        /// </summary>
        private void EncryptElements()
        {
            XmlEncryptor encryptor = new XmlEncryptor();
            SetStartPosition(5);
            SetEndPosition(70);
            encryptor.SetStreamState(GetStreamState());
            encryptor.SetOwner(this);
            encryptor.SetSourceXml(workingXml.GetText());
            encryptor.SetKeyDigestAlgorithm(mgf1HashAlgorithm.GetText());
            encryptor.SetDigestAlgorithm(rsaHashAlgorithm.GetText());
            encryptor.SetOaepParameters(oaepParams.GetText());
            encryptor.Generate(this, keyInfoReferences, keyBuffer, sessionKey, encryptedKeyXml, encryptedKeyPaths);
        }

        /// <summary>
        /// Inserts each encrypted-key XML fragment at its matching path. Secure validation is
        /// switched on for this object before the inserter runs.
        /// </summary>
        private void AppendEncryptedKeys()
        {
            EncryptedKeyInserter inserter = new EncryptedKeyInserter();
            SetStartPosition(75);
            SetEndPosition(95);
            SetSecureValidation(true);
            inserter.SetStreamState(GetStreamState());
            inserter.SetEncryptedXml(workingXml.GetText());
            inserter.InsertEncryptedKeys(this, encryptedKeyXml, encryptedKeyPaths);
        }

        /// <summary>
        /// Decrypts using the lists produced by ParseEncryptedElements, together with the shared
        /// key buffer and the current key. The session key is not used here.
        /// </summary>
        private void DecryptElements()
        {
            XmlDecryptor decryptor = new XmlDecryptor();
            SetProgressRangeStart(60);
            SetProgressRangeEnd(95);
            SetSecureValidation(true);
            decryptor.SetStreamState(GetStreamState());
            decryptor.SetOwner(this);
            decryptor.Decrypt(this, encryptedDataList, encryptedKeyList, keyBuffer, currentKey);
        }
        /// <summary>
        /// Both lists are exposed through getters and cleared, but not replaced, by ResetState.
        /// </summary>
        Core.ObjectList decryptionKeys;
        Core.ObjectList keyInfoReferences;
        Core.ObjectList encryptedDataList;
        Core.ObjectList encryptedKeyList;
        /// <summary>
        /// These rows hold the raw element text found by EncryptedElementFinder. The parsed
        /// EncryptedType objects are kept in the two lists above.
        /// </summary>
        ColumnRow encryptedDataElements;
        ColumnRow encryptedKeyElements;
        ByteBuffer2 keyBuffer;
        TextBuffer keyName;
        TextBuffer encryptedKeyXPath;
        /// <summary>
        /// Parallel to encryptedKeyXml: item i is the path where fragment i is inserted.
        /// </summary>
        ColumnRow encryptedKeyPaths;
        ColumnRow encryptedKeyXml;
        TextBuffer workingXml;
        TextBuffer algorithmName;
        TextBuffer rsaHashAlgorithm;
        TextBuffer mgf1HashAlgorithm;
        TextBuffer oaepParams;
        private bool useLegacyMode;
        private bool stateFlag;

        /// <summary>
        /// An owner that implements IFileSink becomes the target of every forwarding method. Any
        /// other owner leaves fileSink null, and those calls do nothing.
        /// </summary>
        public EncryptedXmlProcessor(object owner, object state) : base(owner, state)
        {
            if (owner is IFileSink) {
                fileSink = (IFileSink)owner;
            }
            try {
                stateFlag = false;
                ResetState();
            }
            catch (EngineException ex) {
            }
        }
        private CertificateHandle currentKey;
        private CertificateHandle sessionKey;
        private IFileSink fileSink;
    }

    /// <summary>
    /// A value holder for one path step: element name, path, depth and suffix.
    /// </summary>
    internal class XPathEntry : System.ICloneable
    {
        public XPathEntry(string name, string path, int depth)
        {
            this.depth = depth;
            elementPath.SetText(path);
            elementName.SetText(name);
        }

        public XPathEntry(string name, string path, int depth, string suffix)
        {
            this.depth = depth;
            elementPath.SetText(path);
            elementName.SetText(name);
            elementSuffix.SetText(suffix);
        }

        /// <summary>
        /// Defaults to depth 0 and the root path "/", with empty name and suffix.
        /// </summary>
        public XPathEntry(){
            Reset();
        }

        public void Reset()
        {
            depth = 0;
            elementPath.SetText("/");
            elementName.Clear();
            elementSuffix.Clear();
        }

        public int GetDepth()
        {
            return depth;
        }

        public string GetElementPath()
        {
            return elementPath.GetText();
        }

        public void SetDepth(int value)
        {
            depth = value;
        }

        public void SetElementPath(string value)
        {
            elementPath.SetText(value);
        }

        public string GetElementName()
        {
            return elementName.GetText();
        }

        public void SetElementName(string value)
        {
            elementName.SetText(value);
        }

        public string GetElementSuffix()
        {
            return elementSuffix.GetText();
        }

        public void SetElementSuffix(string value)
        {
            elementSuffix.SetText(value);
        }

        /// <summary>
        /// Each instance owns its own TextBuffer fields, so the clone copies the text and later
        /// edits to either entry do not affect the other.
        /// </summary>
        public object Clone()
        {
            return new XPathEntry(elementName.GetText(), elementPath.GetText(), depth, elementSuffix.GetText());
        }

        private int depth;
        private TextBuffer elementPath = new TextBuffer();
        private TextBuffer elementName = new TextBuffer();
        private TextBuffer elementSuffix = new TextBuffer();
    }

    internal class SignatureValueCalculator : SignatureAlgorithmBase
    {
        private const int MethodNone = -1;
        private const int MethodRsa = 0;
        private const int MethodDsa = 1;
        private const int MethodHmac = 2;

        /// <summary>
        /// Canonicalizes the SignedInfo element found in the XML text, then signs the canonical
        /// bytes with the algorithm named by signatureMethod. The Base64 signature is written to
        /// result. Matching is case-insensitive, and an unknown method throws before anything is
        /// signed.
        /// </summary>
        public void ComputeSignatureValue(string xml, string canonicalizationMethod, bool optionA, bool optionB, string signatureMethod, CertificateHandle certificate, ByteBuffer2 hmacKey, TextBuffer result)
        {
            TextBuffer signedInfo = new TextBuffer();
            AsymmetricSignatureFormatter rsaSigner = new AsymmetricSignatureFormatter(null, new object());
            DsaSigningEngine dsaSigner = new DsaSigningEngine(null, new object());
            HashStream hmac = new HashStream(null, new object());
            SignedInfoWriter writer = new SignedInfoWriter();
            // Starts at -1. The values 0, 1 and 2 used below correspond to MethodRsa, MethodDsa
            // and MethodHmac.
            int method = -1;
            LogDetail("Starting to calculate signature value.");
            LogDetail(Format("Signature method: {0}", signatureMethod));
            writer.SetStreamState(GetStreamState());
            // The SignedInfo element is extracted and canonicalized with the caller's method and
            // options before the algorithm is chosen. The output becomes the data to sign.
            writer.Configure(canonicalizationMethod, "SignedInfo", optionA, optionB, "");
            writer.Process(xml, true);
            signedInfo.SetText(writer.GetOutput());
            // Both RSA method names take the RSA path; they differ only in the hash code given to
            // the signer.
            if (SignatureAlgorithmBase.EqualsIgnoreCase(signatureMethod, AltRsaSignatureMethod)) {
                rsaSigner.SetHashAlgorithm(2);
                method = 0;
            }
            else if (SignatureAlgorithmBase.EqualsIgnoreCase(signatureMethod, DefaultRsaSignatureMethod)) {
                rsaSigner.SetHashAlgorithm(0);
                method = 0;
            }
            else if (SignatureAlgorithmBase.EqualsIgnoreCase(signatureMethod, DsaSignatureMethod)) {
                dsaSigner.SetHashAlgorithmCode(0);
                method = 1;
            }
            else if (SignatureAlgorithmBase.EqualsIgnoreCase(signatureMethod, HmacSignatureMethod)) {
                method = 2;
            }
            else {
                throw new EngineException(ErrorUnsupportedAlgorithm, Format("Signature algorithm '{0}' is not supported.", signatureMethod));
            }
            // The canonical SignedInfo text, converted to bytes, is what every branch signs or
            // MACs.
            byte[] data = StringUtil.GetBytes(signedInfo.GetText());
            if (method == 0) {
                rsaSigner.SetCertificate(certificate);
                rsaSigner.SetHashValue(data);
                rsaSigner.Sign();
                result.SetText(StringUtil.BytesToString(StringUtil.Base64Encode(rsaSigner.GetSignature(), false)));
            }
            else if (method == 1) {
                dsaSigner.SetKeyCertificate(certificate);
                dsaSigner.SetHashValue(data);
                dsaSigner.Sign();
                result.SetText(StringUtil.BytesToString(StringUtil.Base64Encode(dsaSigner.GetSignatureBytes(), false)));
            }
            else if (method == 2) {
                // The HMAC branch passes the SignedInfo bytes through SetKey. The caller's key is
                // applied through SetHmacKey only when it is non-empty.
                hmac.SetEncrypting(false);
                hmac.SetAlgorithm(11);
                hmac.SetKey(data);
                if (hmacKey.Length() > 0) {
                    hmac.SetHmacKey(hmacKey.GetBytes());
                }
                hmac.ProcessStream();
                result.SetText(StringUtil.BytesToString(StringUtil.Base64Encode(hmac.FinalizeOutput(), false)));
            }
            LogDetail(Format("Signature value: {0}", result.GetText()));
        }
    }

    /// <summary>
    /// Holds one ds:Signature as fields. ParseSignature fills them from signatureXml, and
    /// BuildSignatureXml writes them back into signatureXml. SignatureAppender reads and writes the
    /// public buffers directly.
    /// </summary>
    internal class XmlSignatureElement : SignatureAlgorithmBase
    {
        /// <summary>
        /// Scratch buffer shared by GetLocalName and BuildIndexedPath. Each returns a string, so a
        /// caller keeps its result even after the next call overwrites the buffer.
        /// </summary>
        private TextBuffer nameBuffer = new TextBuffer();
        public TextBuffer signatureId = new TextBuffer();
        public TextBuffer canonicalizationMethod = new TextBuffer();
        public TextBuffer signatureMethod = new TextBuffer();
        public TextBuffer signatureValue = new TextBuffer();
        public TextBuffer signatureXml = new TextBuffer();
        public TextBuffer inclusiveNamespaces = new TextBuffer();
        public Core.ObjectList references = new Core.ObjectList();
        public KeyInfoBuilder signatureVerifier = new KeyInfoBuilder();

        public XmlSignatureElement()
        {
            Initialize();
        }

        public override void Initialize()
        {
            ResetSignature(false);
        }

        /// <summary>
        /// Restores the default canonicalization and signature methods and empties everything else.
        /// Passing true keeps the key-info state held by signatureVerifier.
        /// </summary>
        public void ResetSignature(bool keepKeyInfo)
        {
            signatureId.Clear();
            canonicalizationMethod.SetText(DefaultCanonicalizationMethod);
            signatureMethod.SetText(DefaultRsaSignatureMethod);
            signatureValue.Clear();
            signatureXml.Clear();
            references.Clear();
            inclusiveNamespaces.Clear();
            if (!keepKeyInfo) {
                signatureVerifier.Reset();
            }
        }

        /// <summary>
        /// Expects signatureXml to be set first. Prefixes are stripped during parsing so that the
        /// fixed paths such as /Signature/SignedInfo match however the document prefixes them.
        /// </summary>
        public void ParseSignature(TransformContext context, CertificateHandle certificate)
        {
            ElementTree tree = new ElementTree(null, new object());
            LogDetail("Parsing signature element:");
            LogDetail(signatureXml.GetText());
            tree.SetStripPrefixes(true);
            tree.Parse(signatureXml.GetText());
            ReadAttribute(tree, "/Signature", "id", signatureId);
            ReadAttribute(tree, "/Signature/SignedInfo/CanonicalizationMethod", "Algorithm", canonicalizationMethod);
            ReadAttribute(tree, "/Signature/SignedInfo/CanonicalizationMethod/InclusiveNamespaces", "PrefixList", inclusiveNamespaces);
            ReadAttribute(tree, "/Signature/SignedInfo/SignatureMethod", "Algorithm", signatureMethod);
            ReadText(tree, "/Signature/SignatureValue", signatureValue);
            ParseReferences(tree);
            // Normalization runs after reading, so the stored methods are in the form that
            // SignatureValueCalculator and BuildSignatureXml compare against.
            NormalizeCanonicalizationMethod(canonicalizationMethod.GetText(), canonicalizationMethod);
            NormalizeSignatureMethod(signatureMethod.GetText(), signatureMethod);
            LogDetail("Finished parsing signature element:");
            LogDetail(Concat("SignatureId            =", signatureId.GetText()));
            LogDetail(Concat("CanonicalizationMethod =", canonicalizationMethod.GetText()));
            LogDetail(Concat("SignatureMethod        =", signatureMethod.GetText()));
            LogDetail(Concat("SignatureValue         =", signatureValue.GetText()));
            LogReferences();
            // The last argument is false only when the signature method is HMAC.
            signatureVerifier.ParseKeyInfo(context, tree, signatureXml.GetText(), "/Signature", certificate, !SignatureAlgorithmBase.EqualsIgnoreCase(signatureMethod.GetText(), HmacSignatureMethod));
        }

        /// <summary>
        /// Rebuilds the whole ds:Signature element from the fields and replaces signatureXml. Each
        /// reference's comma-separated transforms are turned into transform URIs, along with a
        /// parallel list of inclusive-namespace prefix lists.
        /// </summary>
        public void BuildSignatureXml()
        {
            TextBuffer xml = new TextBuffer();
            TextBuffer idAttribute = new TextBuffer();
            TextBuffer canonicalizationUri = new TextBuffer();
            TextBuffer signatureMethodUri = new TextBuffer();
            TextBuffer keyInfo = new TextBuffer();
            if (signatureId.Length() > 0) {
                idAttribute.SetText(Format("Id=\"{0}\"", signatureId.GetText()));
            }
            GetCanonicalizationUri(canonicalizationMethod.GetText(), canonicalizationUri);
            GetSignatureMethodUri(signatureMethod.GetText(), signatureMethodUri);
            // Tells the key-info writer whether a signature value is already present.
            signatureVerifier.WriteKeyInfo(keyInfo, (signatureValue.Length() > 0));
            xml.Append(FormatPair("<ds:Signature {0}xmlns:ds=\"{1}\">", idAttribute.GetText(), XmlDsigNamespace));
            xml.Append("<ds:SignedInfo>");
            xml.Append(Format("<ds:CanonicalizationMethod Algorithm=\"{0}\"></ds:CanonicalizationMethod>", canonicalizationUri.GetText()));
            xml.Append(Format("<ds:SignatureMethod Algorithm=\"{0}\"></ds:SignatureMethod>", signatureMethodUri.GetText()));
            for (int i = 0; i < references.GetCount(); i++) {
                SignedReference reference = (SignedReference)references.GetAt(i);
                ColumnRow transforms = new ColumnRow();
                ColumnRow prefixLists = new ColumnRow();
                TextBuffer digestUri = new TextBuffer();
                SplitList(reference.GetTransforms(), ",", transforms);
                SplitListKeepEmpty(reference.GetInclusiveNamespaces(), ",", prefixLists);
                for (int j = 0; j < transforms.GetCount(); j++) {
                    TextBuffer transformUri = new TextBuffer();
                    GetTransformUri(transforms.GetItem(j), transformUri);
                    transforms.SetItem(j, transformUri.GetText());
                }
                GetDigestMethodUri(reference.GetDigestAlgorithm(), digestUri);
                // An empty URI produces URI="", the XML-DSig form for the whole document. An
                // external URI is written as is. Any other value is treated as a same-document id
                // and prefixed with "#".
                if (StringLength(reference.GetUri()) > 0) {
                    if (reference.IsExternalUri()) {
                        xml.Append(Format("<ds:Reference URI=\"{0}\">", reference.GetUri()));
                    }
                    else {
                        xml.Append(Format("<ds:Reference URI=\"#{0}\">", reference.GetUri()));
                    }
                }
                else {
                    xml.Append("<ds:Reference URI=\"\">");
                }
                xml.Append("<ds:Transforms>");
                // The enveloped-signature transform is always written first. The loop below skips
                // any listed copy of it, so it appears exactly once.
                xml.Append(Format("<ds:Transform Algorithm=\"{0}\"></ds:Transform>", EnvelopedSignatureTransform));
                for (int k = 0; k < transforms.GetCount(); k++) {
                    if (!SignatureAlgorithmBase.EqualsIgnoreCase(transforms.GetItem(k), EnvelopedSignatureTransform)) {
                        xml.Append(Format("<ds:Transform Algorithm=\"{0}\">", transforms.GetItem(k)));
                        // Prefix lists pair with transforms by index only when both splits give
                        // the same count; otherwise none are written. The check uses the trimmed
                        // entry, but the untrimmed entry is what gets written.
                        if (transforms.GetCount() == prefixLists.GetCount()) {
                            TextBuffer prefixList = new TextBuffer();
                            prefixList.SetText(prefixLists.GetItem(k));
                            prefixList.Trim();
                            if (prefixList.Length() > 0) {
                                xml.Append(Format("<ec:InclusiveNamespaces xmlns:ec=\"http://www.w3.org/2001/10/xml-exc-c14n#\" PrefixList=\"{0}\"/>", prefixLists.GetItem(k)));
                            }
                        }
                        xml.Append("</ds:Transform>");
                    }
                }
                xml.Append("</ds:Transforms>");
                xml.Append(Format("<ds:DigestMethod Algorithm=\"{0}\"></ds:DigestMethod>", digestUri.GetText()));
                xml.Append(Format("<ds:DigestValue>{0}</ds:DigestValue>", reference.GetDigestValue()));
                xml.Append("</ds:Reference>");
            }
            xml.Append("</ds:SignedInfo>");
            // An empty value still writes an empty SignatureValue element, which is the state the
            // XML is in before ComputeSignature fills it.
            xml.Append(Format("<ds:SignatureValue>{0}</ds:SignatureValue>", signatureValue.GetText()));
            xml.Append(keyInfo.GetText());
            xml.Append("</ds:Signature>");
            signatureXml.SetText(xml.GetText());
        }

        public void LogReferences()
        {
            LogDetail(FormatNumber("{0} references in the signature:", references.GetCount()));
            for (int i = 0; i < references.GetCount(); i++) {
                SignedReference reference = (SignedReference)references.GetAt(i);
                LogDetail(FormatNumber("Reference {0}:", i));
                LogDetail(Concat("XMLElement      =", reference.GetXmlElement()));
                LogDetail(Concat("URI             =", reference.GetUri()));
                LogDetail(Concat("DigestAlgorithm =", reference.GetDigestAlgorithm()));
                LogDetail(Concat("DigestValue     =", reference.GetDigestValue()));
                LogDetail(Concat("Transforms      =", reference.GetTransforms()));
            }
        }
        /// <summary>
        /// Collects each Reference child of SignedInfo into a SignedReference. Its transforms and
        /// prefix lists are stored as two comma-joined strings kept position-aligned, so an empty
        /// prefix list still takes its slot.
        /// </summary>
        private void ParseReferences(ElementTree tree)
        {
            string signedInfoPath = "/Signature/SignedInfo";
            if (tree.HasElement(signedInfoPath)) {
                tree.SelectPath(signedInfoPath);
                // The child count is taken once, while SignedInfo is selected.
                for (int childCount = tree.ChildCount(), i = 0; i < childCount; i++) {
                    // GetLocalName reads the children of the currently selected element, and the
                    // reads below change the selection. SignedInfo is therefore re-selected before
                    // every check.
                    tree.SelectPath(signedInfoPath);
                    if (SignatureAlgorithmBase.EqualsIgnoreCase(GetLocalName(tree, i), "Reference")) {
                        SignedReference reference = new SignedReference();
                        TextBuffer referencePath = new TextBuffer();
                        TextBuffer uri = new TextBuffer();
                        TextBuffer digestAlgorithm = new TextBuffer();
                        TextBuffer digestValue = new TextBuffer();
                        TextBuffer transforms = new TextBuffer();
                        TextBuffer prefixLists = new TextBuffer();
                        TextBuffer transformAlgorithm = new TextBuffer();
                        TextBuffer prefixList = new TextBuffer();
                        // Builds one-based paths. For example, i = 0 gives
                        // "/Signature/SignedInfo/[1]".
                        referencePath.SetText(BuildIndexedPath(signedInfoPath, "/", i));
                        ReadAttribute(tree, referencePath.GetText(), "URI", uri);
                        ReadAttribute(tree, Concat(referencePath.GetText(), "/DigestMethod"), "Algorithm", digestAlgorithm);
                        ReadText(tree, Concat(referencePath.GetText(), "/DigestValue"), digestValue);
                        NormalizeDigestMethod(digestAlgorithm.GetText(), digestAlgorithm);
                        string transformsPath = Concat(referencePath.GetText(), "/Transforms");
                        if (tree.HasElement(transformsPath)) {
                            tree.SelectPath(transformsPath);
                            for (int transformCount = tree.ChildCount(), j = 0; j < transformCount; j++) {
                                tree.SelectPath(Concat(referencePath.GetText(), "/Transforms"));
                                if (SignatureAlgorithmBase.EqualsIgnoreCase(GetLocalName(tree, j), "Transform")) {
                                    TextBuffer transformPath = new TextBuffer();
                                    // Likewise one-based under Transforms. For example, j = 1
                                    // gives the reference path followed by "/Transforms/[2]".
                                    transformPath.SetText(BuildIndexedPath(referencePath.GetText(), "/Transforms/", j));
                                    tree.SelectPath(transformPath.GetText());
                                    ReadAttribute(tree, transformPath.GetText(), "Algorithm", transformAlgorithm);
                                    NormalizeTransform(transformAlgorithm.GetText(), transformAlgorithm);
                                    if (j > 0) {
                                        transforms.Append(",");
                                        prefixLists.Append(",");
                                    }
                                    transforms.Append(transformAlgorithm.GetText());
                                    transformPath.Append("/InclusiveNamespaces");
                                    // Cleared first, so a transform without InclusiveNamespaces
                                    // contributes an empty entry rather than the previous one.
                                    prefixList.Clear();
                                    ReadAttribute(tree, transformPath.GetText(), "PrefixList", prefixList);
                                    prefixLists.Append(prefixList.GetText());
                                }
                            }
                        }
                        reference.SetUri(uri.GetText());
                        reference.SetDigestAlgorithm(digestAlgorithm.GetText());
                        reference.SetDigestValue(digestValue.GetText());
                        reference.SetTransforms(transforms.GetText());
                        reference.SetInclusiveNamespaces(prefixLists.GetText());
                        references.Add(reference);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the child's name with any namespace prefix removed. For example, "ds:Reference"
        /// becomes "Reference".
        /// </summary>
        private string GetLocalName(ElementTree tree, int index)
        {
            XmlNode node = (XmlNode)tree.GetChildren().GetAt(index);
            nameBuffer.SetText(node.GetName());
            int colon = nameBuffer.IndexOf(":");
            if (colon >= 0) {
                nameBuffer.DropPrefix(colon + 1);
            }
            return nameBuffer.GetText();
        }

        private string BuildIndexedPath(string basePath, string separator, int index)
        {
            nameBuffer.SetText(basePath);
            nameBuffer.Append(separator);
            nameBuffer.Append("[");
            nameBuffer.AppendNumber(index + 1);
            nameBuffer.Append("]");
            return nameBuffer.GetText();
        }
    }

    /// <summary>
    /// Streams the input and captures the full text of every XML-DSig Signature element. Each
    /// captured start tag is rewritten to declare the namespaces in scope, including those
    /// inherited from ancestors.
    /// </summary>
    internal class SignatureNormalizer : XmlNodeTransformBase
    {
        private bool insideSignature;
        private ColumnRow signatures = new ColumnRow();
        private TextBuffer currentSignature = new TextBuffer();

        public SignatureNormalizer() : base(null, new object())
        {
        }

        /// <summary>
        /// Resets the capture state before parsing, then copies the captured signatures into result
        /// in document order.
        /// </summary>
        public void FindSignatureElements(ColumnRow result)
        {
            LogStatus("Finding all signature elements.");
            currentSignature.Clear();
            signatures.Clear();
            insideSignature = false;
            result.Clear();
            SetProgress(0, 0);
            ParseInput();
            SetProgress(100, 0);
            LogStatus(FormatNumber("{0} signature elements found.", signatures.GetCount()));
            for (int i = 0; i < signatures.GetCount(); i++) {
                result.AddItem(signatures.GetItem(i));
                LogDetail(FormatNumber("Signarue {0}:", i));
                LogDetail(signatures.GetItem(i));
            }
            LogStatus("Finished finding signature elements.");
        }

        /// <summary>
        /// The order of the checks matters. A type-2 Signature node closes and stores the capture.
        /// While capturing, every other node is copied unchanged, including a nested Signature
        /// start. Only outside a capture does a type-1 Signature node start a new one.
        /// </summary>
        protected internal override void ProcessNode(int nodeType, string text, string prefix, string elementName, string namespaceUri)
        {
            // Counts the bytes of every node toward progress, whether or not it is captured.
            AddBytesProcessed(StringUtil.GetBytes(text).Length, 0);
            if (nodeType == 2 && IsElement(elementName, "Signature", XmlDsigNamespace)) {
                insideSignature = false;
                currentSignature.Append(text);
                signatures.AddItem(currentSignature.GetText());
                currentSignature.Clear();
            }
            else if (insideSignature) {
                currentSignature.Append(text);
            }
            else if (nodeType == 1 && IsElement(elementName, "Signature", XmlDsigNamespace)) {
                insideSignature = true;
                TextBuffer startTag = new TextBuffer();
                LogDetail("Found Signature element, starting to normalize");
                // The original start-tag text is not appended. A rebuilt tag with explicit
                // namespace declarations replaces it.
                NormalizeStartTag(elementName, startTag);
                currentSignature.Append(startTag.GetText());
                LogDetail("Normalize succeeded.");
                LogVerbose(Format("Signature value with ancestor namespace: {0}", startTag.GetText()));
            }
        }

        /// <summary>
        /// Writes the tag in a fixed order: the element's own namespace declarations, then ancestor
        /// declarations, then ordinary attributes.
        /// </summary>
        private void NormalizeStartTag(string elementName, TextBuffer output)
        {
            ColumnRow attributeNames = new ColumnRow();
            ColumnRow attributeValues = new ColumnRow();
            ColumnRow namespacePrefixes = new ColumnRow();
            ColumnRow namespaceUris = new ColumnRow();
            ColumnRow ancestorPrefixes = new ColumnRow();
            ColumnRow ancestorUris = new ColumnRow();
            NamespaceCollector collector = GetNamespaceCollector();
            collector.GetAttributeNames(attributeNames);
            collector.GetNamespacePrefixes(namespacePrefixes);
            GetAncestorNamespaces(ancestorPrefixes);
            TextBuffer value;
            for (int i = 0; i < ancestorPrefixes.GetCount(); i++) {
                ancestorUris.AddItem(GetNamespaceUri(ancestorPrefixes.GetItem(i), false));
            }
            value = new TextBuffer();
            for (int j = 0; j < attributeNames.GetCount(); j++) {
                value.Clear();
                // A lookup that fails still adds "", keeping values aligned by index with their
                // names.
                if (collector.TryGetAttribute(attributeNames.GetItem(j), value)) {
                    attributeValues.AddItem(value.GetText());
                    continue;
                }
                attributeValues.AddItem("");
            }
            for (int k = 0; k < namespacePrefixes.GetCount(); k++) {
                value.Clear();
                if (collector.TryGetNamespace(namespacePrefixes.GetItem(k), value)) {
                    namespaceUris.AddItem(value.GetText());
                    continue;
                }
                namespaceUris.AddItem("");
            }
            output.Append("<");
            output.Append(elementName);
            AppendAttributes(namespacePrefixes, namespaceUris, output);
            AppendAttributes(ancestorPrefixes, ancestorUris, output);
            AppendAttributes(attributeNames, attributeValues, output);
            output.Append(">");
        }

        /// <summary>
        /// Names and values are paired by index. An empty name, compared case-insensitively with
        /// "", is skipped.
        /// </summary>
        private void AppendAttributes(ColumnRow names, ColumnRow values, TextBuffer output)
        {
            for (int i = 0; i < names.GetCount(); i++) {
                if (!SignatureAlgorithmBase.EqualsIgnoreCase(names.GetItem(i), "")) {
                    output.Append(" ");
                    output.Append(names.GetItem(i));
                    output.Append("=\"");
                    output.Append(values.GetItem(i));
                    output.Append("\"");
                }
            }
        }
    }

    /// <summary>
    /// Streams a document to a host. At the element selected by an XPath it computes a signature
    /// and inserts the Signature XML before or after that node.
    /// </summary>
    internal class SignatureAppender : XmlNodeTransformBase
    {
        private TextBuffer targetXPath = new TextBuffer();
        private ByteBuffer2 hmacKey = new ByteBuffer2();

        public SignatureAppender(): base(null, new object())
        {
            found = false;
            writerOptionA = false;
            writerOptionB = true;
            hmacKey.Clear();
            insertPosition = 0;
        }

        /// <summary>
        /// Copies the key bytes into its own buffer and stores the settings used later by
        /// ProcessNode. Once the whole input has been streamed, a target that was never matched
        /// throws.
        /// </summary>
        public void AppendSignature(XmlDocumentHost host, string xpath, int position, bool optionA, bool optionB, XmlSignatureElement signatureElement, CertificateHandle signingCertificate, ByteBuffer2 key)
        {
            documentHost = host;
            certificate = signingCertificate;
            signature = signatureElement;
            found = false;
            insertPosition = position;
            writerOptionA = optionA;
            writerOptionB = optionB;
            hmacKey.CopyFrom(key.GetBytes(), key.Length());
            SetXPath(xpath);
            SetMode(2);
            targetXPath.SetText(xpath);
            LogStatus("Starting to append Signature XML element.");
            LogDetail(Format("XPath: {0}", xpath));
            SetProgress(0, 0);
            ParseInput();
            SetProgress(100, 0);
            LogStatus("Append of Signature XML element done.");
            if (!found) {
                throw new EngineException(ErrorInvalidXPath, "Invalid SignatureXPath value.");
            }
        }

        /// <summary>
        /// Acts only on the first match, after which every node passes straight through. An empty
        /// XPath or "/" targets the type-2 node at depth 1, and the signature is emitted just
        /// before it.
        /// </summary>
        protected internal override void ProcessNode(int nodeType, string text, string prefix, string elementName, string namespaceUri)
        {
            AddBytesProcessed(StringUtil.GetBytes(text).Length, 0);
            if (!found) {
                if (targetXPath.Length() == 0 || targetXPath.TextEquals("/")) {
                    if (nodeType == 2 && GetCurrentDepth() == 1) {
                        found = true;
                        LogDetail("XPath found, appending signature element.");
                        ComputeSignature();
                        LogDetail(Format("Signature element: {0}", signature.signatureXml.GetText()));
                        EmitOutput(0, signature.signatureXml.GetText());
                    }
                }
                else if (nodeType == 2 && GetNamespaceCollector().IsMatch()) {
                    found = true;
                    LogDetail("XPath found, appending signature element.");
                    ComputeSignature();
                    LogDetail(Format("Signature element: {0}", signature.signatureXml.GetText()));
                    if (insertPosition == 0) {
                        EmitOutput(0, signature.signatureXml.GetText());
                        base.ProcessNode(nodeType, text, prefix, elementName, namespaceUri);
                        return;
                    }
                    if (insertPosition == 1) {
                        base.ProcessNode(nodeType, text, prefix, elementName, namespaceUri);
                        EmitOutput(0, signature.signatureXml.GetText());
                    }
                    return;
                }
            }
            base.ProcessNode(nodeType, text, prefix, elementName, namespaceUri);
        }

        /// <summary>
        /// Collects the ancestor and current namespace prefixes. When there are any, the signature
        /// XML is wrapped in a &lt;doc&gt; element that declares them, so canonicalization can
        /// resolve prefixes the signature uses. For example, one name N with URI U gives &lt;doc
        /// N="U" &gt; followed by the signature and &lt;/doc&gt;.
        /// </summary>
        private void ComputeSignature()
        {
            ColumnRow prefixes = new ColumnRow();
            TextBuffer signedXml = new TextBuffer();
            NamespaceCollector collector = GetNamespaceCollector();
            SetProgress(40, 0);
            GetAncestorNamespaces(prefixes);
            collector.GetNamespacePrefixes(prefixes);
            if (prefixes.GetCount() > 0) {
                signedXml.Append("<doc ");
                for (int i = 0; i < prefixes.GetCount(); i++) {
                    string name = prefixes.GetItem(i);
                    string uri = GetNamespaceUri(name, true);
                    signedXml.Append(FormatPair("{0}=\"{1}\" ", name, uri));
                }
                signedXml.Append(">");
                signedXml.Append(signature.signatureXml.GetText());
                signedXml.Append("</doc>");
            }
            else {
                signedXml.Append(signature.signatureXml.GetText());
            }
            TextBuffer value = new TextBuffer();
            SignatureValueCalculator calculator = new SignatureValueCalculator();
            IStreamState state = GetStreamState();
            // The stream state's secure-validation setting is saved and switched off for the
            // calculation, then restored after the signature XML is rebuilt.
            bool secureValidation = false;
            if (state != null) {
                secureValidation = state.GetSecureValidation();
                state.SetSecureValidation(false);
            }
            calculator.SetStreamState(state);
            calculator.ComputeSignatureValue(signedXml.GetText(), signature.canonicalizationMethod.GetText(), writerOptionA, writerOptionB, signature.signatureMethod.GetText(), certificate, hmacKey, value);
            // The signed text is the signature XML held before this step. Once the value is known,
            // BuildSignatureXml regenerates signatureXml so that the emitted element carries it.
            signature.signatureValue.SetText(value.GetText());
            signature.BuildSignatureXml();
            SetProgress(80, 0);
            if (state != null) {
                state.SetSecureValidation(secureValidation);
            }
        }

        /// <summary>
        /// Finishes the base transform first, then lets the document host finish.
        /// </summary>
        protected internal override void FinishProcessing()
        {
            base.FinishProcessing();
            documentHost.FinishProcessing();
        }

        /// <summary>
        /// Sends every piece of output to the document host set by AppendSignature.
        /// </summary>
        protected internal override void EmitOutput(int kind, string text)
        {
            documentHost.EmitOutput(kind, text);
        }
        private XmlDocumentHost documentHost;
        private XmlSignatureElement signature;
        private CertificateHandle certificate;
        private bool found;
        /// <summary>
        /// Position 0 inserts before the matched node and 1 after it; the root case always inserts
        /// before.
        /// </summary>
        private int insertPosition;
        private bool writerOptionA;
        private bool writerOptionB;
    }
}
