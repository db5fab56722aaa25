/*
 * Signs and verifies JSON Web Signatures over a payload taken from a caller stream, a file or an
 * in-memory byte array, and writes the result to a stream, a file or an in-memory buffer. Sign,
 * Verify and Decode each open the streams, read all input, do their work and close the streams in
 * a finally block. All three share one work state: its header object holds the protected header,
 * keyOpsBuffer holds the payload bytes, and keyIdBuffer holds the signature bytes. The signing
 * input is always the encoded header, a dot and the base64url payload. HandleParameter exposes
 * extra settings by name. Header members found while parsing are reported through the observer.
 */
namespace Ibe200.Database
{
	using System;
	
	///<summary>JSON Web Signature processor.</summary>
	class JwsProcessor : ProcessorBase
	{
	
	// Variables
	bool overwrite = false;
	/// <summary>
	/// Algorithm chosen through SetAlgorithm. Verification compares it with the header's algorithm
	/// in strict mode and for the none algorithm.
	/// </summary>
	int algorithm = 0;
	/// <summary>
	/// Signing certificate or verifying certificate. Parsing an x5c header member replaces it with
	/// the chain's leaf certificate.
	/// </summary>
	CertificateHandle certificate = null;
	
	/// <summary>
	/// Per-run decision, made in OpenStreams, on whether CloseStreams closes the input stream.
	/// </summary>
	bool closeInput = false;
	/// <summary>
	/// Per-run decision on whether CloseStreams closes the output stream. When it is set and the
	/// stream is in memory, the bytes are also copied into outputData.
	/// </summary>
	bool closeOutput = false;
	
	// Streams
	private Core.StreamHelper inputStream = null;
	/// <summary>
	/// Caller-supplied streams are kept across runs. Streams created by OpenStreams are set back to
	/// null on close, so the next run recreates them.
	/// </summary>
	private Core.StreamHelper outputStream = null;

	// ExHandler
	protected internal IAuthEvents Observer;

	// Other
	private JwkWorkState workState = new JwkWorkState();
	/// <summary>
	/// Input bytes, used only when no input stream and no input file name are set.
	/// </summary>
	private TextBuffer inputData = new TextBuffer();
	/// <summary>
	/// Filled only when CloseStreams closes an in-memory output stream.
	/// </summary>
	private TextBuffer outputData = new TextBuffer();
	private TextBuffer inputFile = new TextBuffer();
	private TextBuffer outputFile = new TextBuffer();
	/// <summary>
	/// Comma-separated algorithm names. Strict verification accepts these in addition to the
	/// configured algorithm.
	/// </summary>
	private TextBuffer allowedAlgorithms = new TextBuffer();
	/// <summary>
	/// Configuration values that decide closing for caller-supplied streams only. Streams created
	/// internally are always closed.
	/// </summary>
	private bool closeInputAfterProcess = false;
	private bool closeOutputAfterProcess = false;
	/// <summary>
	/// Passed to Base64Encoder.DecodeKey to turn the stored key into raw HMAC key bytes.
	/// </summary>
	private int keyEncoding = 0;
	private ByteBuffer2 key = new ByteBuffer2();
	/// <summary>
	/// Set by configuration before signing, and overwritten by ParseSerialized with the detected
	/// form when verifying or decoding.
	/// </summary>
	private int serializationType = 0;
	private bool strictValidation = false;
	private bool validateCertChain = false;
	private int sslSecurityFlags = 0;
	/// <summary>
	/// Header entries added through RecordHeader, applied to the header before signing.
	/// ParseProtectedHeader clears this list and refills it with the parsed members.
	/// </summary>
	private Core.ObjectList headers = new Core.ObjectList();

	/// <summary>
	/// The first argument is kept as the observer only if it implements IAuthEvents; otherwise
	/// events are dropped.
	/// </summary>
	public JwsProcessor(Object e, Object o) : base(o) {
		if(e is IAuthEvents) 
			this.Observer = (IAuthEvents)e;

		// ResetState runs first, and the defaults below are set afterwards. ResetState never
		// touches these values, so they survive ResetForNextRun.
		this.ResetState();

		this.serializationType = JwtConstants.SerializationCompact;
		this.keyEncoding = 0;
		this.sslSecurityFlags = 16;
		this.closeInputAfterProcess = true;
		this.closeOutputAfterProcess = true;
		this.strictValidation = false;
		this.validateCertChain = true;
		this.allowedAlgorithms.Clear();
	}

	//=========================================
	// Properties
	//=========================================

	public void SetInputBytes(byte[] e) {  this.inputData.SetBytes(e); }
	public byte[] GetInputBytes() { return this.inputData.GetBytes(); }

	public string GetInputFileName() { return this.inputFile.GetString(); }
	public void SetInputFileName(String e) { this.inputFile.SetString(e); }

	public string GetOutputFileName() { return this.outputFile.GetString(); }
	public void SetOutputFileName(String e) { this.outputFile.SetString(e); }

	public byte[] GetOutputBytes() { return this.outputData.GetBytes(); }
	public String GetOutputText() { return this.outputData.GetString(); }

	/// <summary>
	/// The header accessors below forward to the header object in the work state. Values set here
	/// therefore go into the protected header that gets encoded.
	/// </summary>
	public String GetHeaderJson() { return this.workState.chainLoader.GetJson(); }
	public void SetKeyId(String e) { this.workState.chainLoader.SetKeyId(e); }

	public int GetAlgorithm() { return this.workState.chainLoader.GetSigAlgorithm(); }

	/// <summary>
	/// Stored both locally and in the header object. The local copy stays as the expected algorithm
	/// after parsing replaces the header's value.
	/// </summary>
	public void  SetAlgorithm(int e) { 	this.algorithm = e; this.workState.chainLoader.SetSigAlgorithm(e); 	}

	public string GetHeaderType() { return this.workState.chainLoader.GetHeaderType(); }
	public void  SetCertificateFormat(int e) { 	this.workState.chainLoader.SetIncludeFlags(e); 	}

	public int GetCertificateFormat() { return this.workState.chainLoader.GetIncludeFlags(); }
	public void  SetIssuerCerts(string e) { 	this.workState.chainLoader.SetCertificateSelector(e); 	}

	public string GetIssuerCerts() { return this.workState.chainLoader.GetCertificateSelector(); }
	public byte[] GetKeyBytes() { return this.key.ToArray(); }
	public void SetKeyBytes(byte[] e) {  this.key.SetBytes(e); }

	public bool GetOverwrite() { return this.overwrite; }
	public void SetOverwrite(bool e) {  this.overwrite = e; }

	public int GetKeyEncoding() { return this.keyEncoding; }
	public void  SetKeyEncoding(int e) { 	this.keyEncoding = e; 	}

	public int GetSslSecurityFlags() { return this.sslSecurityFlags; }
	public void  SetSslSecurityFlags(int e) { 	this.sslSecurityFlags = e; 	}

	public bool GetValidateCertChain() { return this.validateCertChain; }
	public void SetValidateCertChain(bool e) {  this.validateCertChain = e; }

	public Core.ObjectList GetHeaders() { return this.headers; }
	public Core.ObjectList GetJoseHeaders() { return this.workState.chainLoader.GetHeaders(); }
	public void SetJoseHeaders(Core.ObjectList e) {  this.workState.chainLoader.SetHeaders(e); }

	public void AddRootCertificate(string e) {  this.workState.chainLoader.AddRootCertificate(e); }
	public void AddCertificate(string e, int o, string @as, string by) {  this.workState.chainLoader.AddCertificate(e, o, @as, by); }
	public void SetCertificateSpec(CertificateHandle e) {  this.certificate = e; }
	public CertificateHandle GetCertificateSpec() { return this.certificate; }

	//=========================================
	// Methods
	//=========================================

	/// <summary>Clear the parameters.</summary>
	/// <remarks>Clear the parameters.</remarks>
	/// 
	public void ResetForNextRun() {
		// Clears per-run data, the header and the certificate. It keeps attached streams,
		// serialization type, key encoding, validation settings and close-after flags.
		this.ResetState();
	}

	/// <summary>Signs the input.</summary>
	/// <remarks>Signs the input.</remarks>
	/// 
	public void Sign() {
		this.SignInput();
	}

	/// <summary>Verifies the signature in the input.</summary>
	/// <remarks>Verifies the signature in the input.</remarks>
	/// 
	public void Verify() {
		this.VerifyInput();
	}

	/// <summary>Adds a header entry.</summary>
	/// <remarks>Adds a header entry.</remarks>
	/// 
	public void RecordHeader(string e, string o, int @as) {
		// Entries go into the local list and reach the header only when ComputeSignature applies
		// them.
		HeaderHelper.AddHeader(this.headers, e, o, @as);
	}

	public void Decode() {
		// Reads and parses the input and writes the payload without checking the signature.
		this.DecodeInput();
	}
	public void SetInputStream(Core.StreamHelper e) {  this.inputStream = e; }
	public void SetOutputStream(Core.StreamHelper e) {  this.outputStream = e; }
	/// <summary>
	/// A get request returns the current value as text. A set request stores the value and returns
	/// an empty string. Names not matched here go to the base class.
	/// </summary>
	protected internal override String HandleParameter(ConfigItem e) {
		if(e.Is("SerializationType")) {
			if(e.IsGet()) { return this.serializationType + ""; }
			this.serializationType = e.IntValue();
		} 
	else if(e.Is("StrictValidation")) {
			if(e.IsGet()) { return this.strictValidation + ""; }
			this.strictValidation = e.BoolValue();
		} 
	else if(e.Is("AllowedSigningAlgorithms")) {
			if(e.IsGet()) { return this.allowedAlgorithms.GetString(); }
			this.allowedAlgorithms.SetString(e.Value());
		} 
	else if(e.Is("ValidateCertChain")) {
			if(e.IsGet()) { return this.GetValidateCertChain() + ""; }
			this.SetValidateCertChain(e.BoolValue());
		} 
	else if(e.Is("RawHeader") && e.IsGet()) {
			// Only a get is handled. A set of RawHeader matches no branch and goes to the base
			// class.
			return this.workState.chainLoader + "";
		} 
	else if(e.Is("CloseInputStreamAfterProcess")) {
			if(e.IsGet()) { return this.closeInputAfterProcess + ""; }
			this.closeInputAfterProcess = e.BoolValue();
		} 
	else if(e.Is("CloseOutputStreamAfterProcess")) {
			if(e.IsGet()) { return this.closeOutputAfterProcess + ""; }
			this.closeOutputAfterProcess = e.BoolValue();
		}
 
				else if(e.Is("KeyEncoding")) {
			if(e.IsGet()) { return this.keyEncoding + ""; }
			this.keyEncoding = e.IntValue();
		}
		else if(e.Is("SSLSecurityFlags")) {
			if(e.IsGet()) { return this.GetSslSecurityFlags() + ""; }
			this.sslSecurityFlags = e.IntValue();
		}
		else if(!e.IsGet() && e.Is("AddRootCertificate")) {
			this.AddRootCertificate(e.Value());
		}
		else if(e.Is("IssuerCerts")) {
			if(e.IsGet()) { return this.GetIssuerCerts(); } 
		this.SetIssuerCerts(e.Value());
		}
		else if(e.Is("IncludeCertificateFormat")) {
			if(e.IsGet()) { return this.GetCertificateFormat() + ""; }
			this.SetCertificateFormat(e.IntValue());
		} 
	else {
				return base.HandleParameter(e);
		}
		return "";
	}

	/// <summary>
	/// Clears the data of one run. The input and output stream references and the configuration
	/// fields are left as they are.
	/// </summary>
	private void ResetState() {
		this.inputData.Clear();
		this.outputData.Clear();
		this.inputFile.Clear();
		this.outputFile.Clear();
		this.workState.Reset();
		this.key.Clear();
		this.headers.Clear();
		this.algorithm = 0;
		this.overwrite = false;
		this.closeInput = false;
		this.closeOutput = false;
		this.certificate = null;
	}

	/// <summary>
	/// The overwrite check applies only when writing to a named file without a caller stream. For
	/// example, an existing output file with Overwrite false fails before any stream is opened.
	/// </summary>
	private void OpenStreams() {
		// Open Streams
		if(this.outputStream == null && this.outputFile.Length() > 0 && !this.overwrite && Base64Encoder.FileExists(this.outputFile.GetString())) {
			throw new EngineException(JwtConstants.OutputFileExists,"OutputFile already exists and Overwrite is False.");
		}

		// Both flags are cleared first so that a run never inherits the previous run's closing
		// decision.
		this.closeInput = this.closeOutput = false;

		if(this.inputStream == null) {
			this.closeInput = true;
			if(this.inputFile.Length() > 0) {
				try {
					// Only FileNotFoundException becomes an input-file error; other exceptions
					// from opening the file propagate unchanged.
					this.inputStream = new Core.FileInputStream(this.inputFile.GetString()); 
				}
				catch (System.IO.FileNotFoundException e) {
					throw new EngineException(this.InputFileErrorCode, "An I/O exception has occurred: " + EngineException.GetMessage(e));
				}
			} else {
				// With no file name, the input comes from inputData, which may be empty.
				this.inputStream = new Core.MemoryReadStream(this.inputData.GetBytes());
			}
			
		} else {
			// A caller-supplied stream is closed only if CloseInputStreamAfterProcess is true; the
			// default is true.
			this.closeInput = this.closeInputAfterProcess;
		}

		if(this.outputStream == null) {
			this.closeOutput = true;
			if(this.outputFile.Length() > 0) {
				try {
					this.outputStream = new Core.FileOutputStream(this.outputFile.GetString()); 
				}
				catch (System.IO.FileNotFoundException e) {
					throw new EngineException(this.OutputFileErrorCode, "An I/O exception has occurred: " + EngineException.GetMessage(e));
				}
			} else {
				// Output with neither a stream nor a file name is collected in memory and copied
				// into outputData when the stream is closed.
				this.outputStream = new Core.MemoryOutputStream();
			}
			
		} else {
			this.closeOutput = this.closeOutputAfterProcess;
		}
	}

	private void CloseStreams() {
		try {
			if(this.closeInput && this.inputStream != null) {
				this.inputStream.Close();
				this.inputStream = null;
			}
			if(this.closeOutput && this.outputStream != null) {
				// copy from memory stream if so.
				if(this.outputStream is Core.MemoryOutputStream) {
					// The copy happens before Close, while the memory stream still holds its
					// bytes. This also applies to a caller-supplied MemoryOutputStream when it is
					// being closed.
					this.outputData.SetBytes(((Core.MemoryOutputStream)this.outputStream).ToArray());
				}
				this.outputStream.Close();
				this.outputStream = null;
			}
		} catch (System.IO.IOException e) {
			throw new EngineException(this.WriteErrorCode, "Error writing data.");
		}
	}

	private void SignInput() {
		this.OpenStreams();
		try {
			// The payload buffer is cleared so that reading appends only this run's input.
			this.workState.keyOpsBuffer.Clear();
	
			JweFormatter.ReadAll(this.inputStream, this.workState.keyOpsBuffer);
			// Signing must finish before writing, because WriteSignedOutput reads the signature
			// from keyIdBuffer.
			this.ComputeSignature(this.workState);
			this.WriteSignedOutput(this.workState);
		} finally {
			this.CloseStreams();
		}
	}

	/// <summary>
	/// Order is read, parse, check the signature, then write. A failed check throws before any
	/// payload is written, and the streams are still closed by the finally block.
	/// </summary>
	private void VerifyInput() {
		this.OpenStreams();
		try {
			TextBuffer inData = new TextBuffer();
			JweFormatter.ReadAll(this.inputStream, inData);
			this.ParseSerialized(inData.GetString(), this.workState);
			
			this.VerifySignature(this.workState);
			
			this.WritePayload();
		} finally {
			this.CloseStreams();
		}
	}

	private void DecodeInput() {
		this.OpenStreams();
		try {
			TextBuffer inData = new TextBuffer();
			JweFormatter.ReadAll(this.inputStream, inData);
			this.ParseSerialized(inData.GetString(), this.workState);
						
			this.WritePayload();
		} finally {
			this.CloseStreams();
		}
	}

	private void ComputeSignature(JwkWorkState e) {
		// Certificate and local header entries are applied to the header object before any signer
		// encodes that header into the signing input.
		e.chainLoader.SetCertificate(this.certificate);
		e.chainLoader.ApplyHeaders(this.headers);

		if(e.chainLoader.IsHmacAlgorithm()) {
			// A missing key and a key that is too short get different error codes. The length
			// check happens later in SignHmac, on the decoded bytes.
			if(this.key.Length() <= 0) {
				throw new EngineException(JwtConstants.KeyRequired,"Key must be specified.");
			}

			ByteBuffer2 passKey = new ByteBuffer2();
			Base64Encoder.DecodeKey(this.key, this.keyEncoding, passKey);

			SignHmac(passKey.ToArray(), e);
		} else if(e.chainLoader.IsEcdsaAlgorithm()) {
			ElGamalKey priKey = LoadKey(this.certificate, false);
			if(priKey.IsPrivateEmpty()) {
				throw new EngineException(JwtConstants.CertificateRequired,"Certificate must be specified.");
			}
			SignEcdsa(priKey, e);
		} else if(e.chainLoader.IsRsaAlgorithm()) {
			// RSA signing needs a certificate that reports a private key. ECDSA instead checks the
			// key extracted by LoadKey.
			if(this.certificate == null || !this.certificate.HasPrivateKey()) {
				throw new EngineException(JwtConstants.CertificateRequired,"Certificate must be specified.");
			}
			SignRsa(this.certificate, e);
		} else if(!e.chainLoader.IsNoneAlgorithm()) {
			throw new EngineException(JwtConstants.UnsupportedAlgorithm,"Unsupported JWS algorithm.");
		}
		return;
	} 

	private void VerifySignature(JwkWorkState e) {
		bool retVal = false;

		// Algorithm
		if(this.strictValidation) {
			bool verified = e.chainLoader.GetSigAlgorithm() == this.algorithm;
			// The allowed list is consulted only when the direct match fails and the list is
			// non-empty. An empty list means only the configured algorithm passes.
			if(!verified && this.allowedAlgorithms.Length() > 0) {
				ColumnRow restrictedAlgos = new ColumnRow();
				string[] strs = StringUtil.Split(this.allowedAlgorithms.GetString(), ",");

				for(int i = 0; i < strs.Length; i++) {
					restrictedAlgos.Add(strs[i]);
				}
				verified = restrictedAlgos.IndexOf(e.chainLoader.GetSigAlgorithmName()) >= 0;
			}
			if(!verified) { throw new EngineException(JwtConstants.SignatureVerificationFailed, "Failed to verify signature: invalid Algorithm."); }
		}

		if(e.chainLoader.IsHmacAlgorithm()) {
			if(this.key.Length() <= 0) {
				throw new EngineException(JwtConstants.KeyRequired,"Key must be specified.");
			}

			ByteBuffer2 passKey = new ByteBuffer2();
			Base64Encoder.DecodeKey(this.key, this.keyEncoding, passKey);

			retVal = VerifyHmac(passKey.ToArray(), e);

		} else if(e.chainLoader.IsEcdsaAlgorithm()) {
			// This checks only that a certificate is set. For x5c headers, that certificate was
			// set during parsing from the header's leaf certificate.
			if(!this.HasCertificate()) {
				throw new EngineException(JwtConstants.CertificateRequired,"Certificate (or SignerCert) must be specified.");
			}

			retVal = VerifyEcdsa(LoadKey(this.certificate, true), e);
		} else if(e.chainLoader.IsRsaAlgorithm()) {
			if(!this.HasCertificate()) {
				throw new EngineException(JwtConstants.CertificateRequired,"Certificate (or SignerCert) must be specified.");
			}

			retVal = VerifyRsa(this.certificate, e);
		} else if(e.chainLoader.IsNoneAlgorithm()) {
			// For none there is no signature to check; the run passes only when the configured
			// algorithm equals the header's algorithm.
			retVal = e.chainLoader.GetSigAlgorithm() == this.algorithm;
		} else {
			throw new EngineException(JwtConstants.UnsupportedAlgorithm,"Unsupported JWS algorithm.");
		}

		// Each verify helper returns false when the header is not verifiable; that case fails here
		// with the same error as a bad signature.
		if(!retVal) { throw new EngineException(JwtConstants.SignatureVerificationFailed, "Failed to verify signature."); }
	} 

	private void WriteSignedOutput(JwkWorkState e) {
		TextBuffer signObj = new TextBuffer();

		// Compact form is header.payload.signature, with payload and signature base64url-encoded.
		// The header text comes from the header object's own encoding.
		if(this.serializationType == JwtConstants.SerializationCompact) {
			e.chainLoader.Encode(signObj);
			signObj.AppendChar('.');
			Base64Encoder.UrlEncode(e.keyOpsBuffer.GetBytes(), 0, e.keyOpsBuffer.Length(), signObj);
			signObj.AppendChar('.');
			Base64Encoder.UrlEncode(e.keyIdBuffer.GetBytes(), 0, e.keyIdBuffer.Length(), signObj); 

		} else if(this.serializationType == 2 || this.serializationType == 1) { 
			// Protected header;
			TextBuffer header = new TextBuffer();
			e.chainLoader.Encode(header);
			
			// Signature;
			TextBuffer signature = new TextBuffer();
			Base64Encoder.UrlEncode(e.keyIdBuffer.GetBytes(), 0, e.keyIdBuffer.Length(), signature);
			
			// Payload;
			TextBuffer payload = new TextBuffer();
			Base64Encoder.UrlEncode(e.keyOpsBuffer.GetBytes(), 0, e.keyOpsBuffer.Length(), payload);

			// create JSon Obj
			Ibe200.Database.JsonParser signJob = new Ibe200.Database.JsonParser(null, new object());
			signJob.StartObject();

			// build json object:
			signJob.PutProperty("payload", payload.GetString(), 2);
			
			if(this.serializationType == 1) {
				Ibe200.Database.JsonParser arObj = new Ibe200.Database.JsonParser(null, new object());
				arObj.StartArray();
				
				arObj.StartObject();
				arObj.PutProperty("protected", header.GetString(), 2);
				arObj.PutProperty("signature", signature.GetString(), 2);
				arObj.EndObject();
				arObj.EndArray();

				// The array is added as already-built JSON text, using a different value type than
				// the string properties.
				signJob.PutProperty("signatures", arObj.GetJson(), 6);
			} else {
				signJob.PutProperty("protected", header.GetString(), 2);
				signJob.PutProperty("signature", signature.GetString(), 2);
			}

			// End the main obj
			signJob.EndObject();

			// copy to signObj!
			signObj.Append(signJob.GetJson());

		} else {
			// Any other serialization type fails here. The finally block in SignInput still closes
			// the streams.
			throw new EngineException(JwtConstants.UnsupportedAlgorithm,"JSON Serialization is not supported.");	
		}

		try {
			this.outputStream.Write(signObj.GetBytes(), 0, signObj.Length());
		} catch (System.IO.IOException ex) {
			throw new EngineException(ex, JwtConstants.WriteError, "Error writing data.");
		}	
	}

	private void ParseSerialized(string e, JwkWorkState o) {
		// Empty input is rejected before any splitting, with the same error code as malformed
		// input.
		if(this.StringLength(e) <= 0) {
			throw new EngineException(JwtConstants.InvalidSerializedValue, "Invalid serialized JWS value.");
		}

		ColumnRow segs = new ColumnRow();
		JweFormatter.SplitSegments(e, segs);

		// Two or three dot-separated segments are treated as compact form. For example, "h.p.s"
		// gives header, payload and signature. With only two segments, keyIdBuffer is not cleared
		// or refilled.
		if(segs.Count() == 2 || segs.Count() == 3) {
			this.serializationType = JwtConstants.SerializationCompact;
			this.ParseProtectedHeader(segs.Get(0), o.chainLoader);
			o.keyOpsBuffer.Clear();
			Base64Encoder.UrlDecode(segs.Get(1), o.keyOpsBuffer);

			if(segs.Count() == 3) {
				o.keyIdBuffer.Clear();
				Base64Encoder.UrlDecode(segs.Get(2), o.keyIdBuffer);
			}

			return;
		}
		
		// Anything else is parsed as JSON. Parser failures are reported as an invalid serialized
		// value rather than passed on as parser errors.
		Ibe200.Database.JsonParser sign_job = new Ibe200.Database.JsonParser(this, this);

		sign_job.Config("StringProcessingOptions=1");
		sign_job.SetBuildDom(true);
		sign_job.SetInputData(e);

		try {
			sign_job.Parse(); } catch (Ibe200.Database.EngineException ex) {
			throw new EngineException(JwtConstants.InvalidSerializedValue, "Invalid serialized JWS value.");
		}
		bool hasSignature = false;
		bool hasSignatures = false;
		

		hasSignature = sign_job.HasPath("/json/signature");
		hasSignatures = sign_job.HasPath("/json/signatures");

		if(hasSignature | hasSignatures) {
			// A top-level signature means type 2; otherwise the "signatures" form gives type 1.
			// Only the first array entry ([1], counted from one) is read.
			this.serializationType = hasSignature ? 2 : 1;

			sign_job.SetPath("/json/payload");
			o.keyOpsBuffer.Clear();
			Base64Encoder.DecodeValue(sign_job.GetValue(), o.keyOpsBuffer);

			sign_job.SetPath(hasSignature ? "/json/signature" : "/json/signatures/[1]/signature");
			o.keyIdBuffer.Clear();
			Base64Encoder.DecodeValue(sign_job.GetValue(), o.keyIdBuffer);

			// The protected header is optional here. When it is absent, the header object and the
			// header list keep their earlier contents.
			if(sign_job.HasPath(hasSignature ? "/json/protected" : "/json/signatures/[1]/protected")) {
				this.ParseProtectedHeader(sign_job.GetValue(), o.chainLoader);
			}
		} else {
			throw new EngineException(JwtConstants.UnsupportedAlgorithm,"JSON deserialize is not supported.");
		}

	}

	private void ParseProtectedHeader(String e, JwsHeader o) {
		TextBuffer decodedObj = new TextBuffer();
		// The header list and header object are both cleared so that they describe only this
		// parsed header. The raw base64url text is kept before decoding.
		this.headers.Clear();
		o.Reset();
		o.SetRaw(e);

		Base64Encoder.UrlDecode(e, decodedObj);
		
		int i = 1;
		TextBuffer nPath = new TextBuffer();
		bool more2go;
		
		Ibe200.Database.JsonParser sign_job = new Ibe200.Database.JsonParser(null, new object());

		sign_job.SetInputData(decodedObj.GetString());
		sign_job.SetBuildDom(true);
		sign_job.SetStringType(3);
		sign_job.SetKeepOrder(true);
		// Order of members is kept, so headers are listed and reported in the order they appear in
		// the JSON.
		sign_job.Parse();

		nPath.SetString("/json/[1]");
		
		more2go = sign_job.HasPath(nPath.GetString());	

		// Members are visited by one-based position: first "/json/[1]", then "../[2]", "../[3]"
		// and so on, until HasPath finds none. Name and value are read right after HasPath without
		// a SetPath, so the loop depends on HasPath leaving the parser on the member it found.
		while(more2go) {
			TextBuffer path = new TextBuffer();
			path.SetString(sign_job.GetName());

			String val = sign_job.GetValue();
			int type = sign_job.GetValueType();
			
			// Every member is recorded and reported to the observer before its own handling. A
			// member with an unknown alg is therefore still reported before the exception.
			HeaderHelper.AddHeader(this.headers, path.GetString(), val, type);
			this.OnHeaderParsed(path.GetString(), val, type);
			
			if(path.Matches("alg")) {
				o.SetSigAlgorithmName(val);
				
				if(o.IsUnknownSigAlgorithm()) {
					TextBuffer err = new TextBuffer();
					err.Append("Unsupported algorithm ");
					err.Append(val);
				
					throw new EngineException(JwtConstants.UnsupportedAlgorithm, err.GetString());
				}
			} else if(path.Matches("cty")) {
				o.SetContentType(val);
			} else if(path.Matches("crit")) {
				o.SetCritical(val);
			} else if(path.Matches("jwk")) {
				o.SetJwk(val);
			} else if(path.Matches("jku")) {
				o.SetJku(val);
			} else if(path.Matches("kid")) {
				o.SetKeyId(val);
			} else if(path.Matches("typ")) {
				o.SetTyp(val);
			} else if(path.Matches("x5c")) {
				// The chain is loaded with the current chain-validation setting and security
				// flags. The first x5c entry becomes this run's certificate, replacing any
				// certificate set by the caller.
				o.LoadCertificateChain(sign_job, this.validateCertChain, this.sslSecurityFlags);
				o.SetX5c(val);
				
				String leafX5c = o.GetX5cList().Get(0);
				
				if(this.StringLength(leafX5c) > 0) {
					this.certificate = new CertificateHandle(7, leafX5c, "", "*");
				}
			} else if(path.Matches("x5t")) {
				o.SetX5t(val);
			} else if(path.Matches("x5t#S256")) {
				o.SetX5tS256(val);
			} else if(path.Matches("x5u")) {
				o.SetX5u(val);
			} else {
				o.AddOtherHeader(path.GetString(), val, type);
			}

			// The counter moves before the next path is built, so each member is visited once.
			i++;

			nPath.SetString("../[");
			nPath.AppendInt(i);
			nPath.AppendChar(']');
			more2go = sign_job.HasPath(nPath.GetString());
		}
		
		// Runs only after every member has been handled; an exception inside the loop skips it.
		this.OnParsingFinished(o.GetJson(), o.GetSigAlgorithmName());
	}

	/// <summary>
	/// Writes the decoded payload bytes as they are. Verify calls it only after the signature check
	/// succeeds.
	/// </summary>
	private void WritePayload() {
		try {
			this.outputStream.Write(this.workState.keyOpsBuffer.GetBytes(), 0, this.workState.keyOpsBuffer.Length());
		} catch (System.IO.IOException e) {
			throw new EngineException(e, JwtConstants.WriteError, "Error writing data.");
		}	
	}

	private bool HasCertificate() {
		return this.certificate != null;
	}

	/// <summary>
	/// Builds the signing input: the encoded header, a dot, then the base64url-encoded payload.
	/// Every signer and verifier below uses this same text.
	/// </summary>
	private static void BuildSigningInput(JwkWorkState e, TextBuffer o) {
		e.chainLoader.Encode(o);
		o.AppendChar('.');

		Base64Encoder.UrlEncode(e.keyOpsBuffer.GetBytes(), 0, e.keyOpsBuffer.Length(), o);
	}

	private static byte[] ComputeHmac(JwkWorkState e, byte[] o) {
		TextBuffer sigInput = new TextBuffer();
		BuildSigningInput(e, sigInput);
		
		int algVal = e.chainLoader.GetSigAlgorithm();
		
		Ibe200.Database.HashStream hmac = new Ibe200.Database.HashStream(null, new object());

		// Algorithm256 and Algorithm384 select their own hash-stream codes. Any other value,
		// including Algorithm512, gets the third code.
		if(algVal == JwtConstants.Algorithm256) {
			hmac.SetAlgorithm(13);
		} else if(algVal == JwtConstants.Algorithm384) {
			hmac.SetAlgorithm(14);
		} else {
			hmac.SetAlgorithm(15);
		}

		hmac.SetEncrypting(false);
		hmac.SetHmacKey(o);

		return hmac.TransformData(sigInput.GetBytes(), true);
	}

	private static void SignHmac(byte[] e, JwkWorkState o) {
		int algVal = o.chainLoader.GetSigAlgorithm();
		int minKeyLength;
		byte[] temp_key = null;

		// The minimum key length in bits matches the hash size. For example, a 20-byte key with
		// Algorithm256 fails because 20 < 256/8 = 32, and the message says "at least 256 bits".
		if(algVal == JwtConstants.Algorithm256) {
			minKeyLength = 256;
		} else if(algVal == JwtConstants.Algorithm384) {
			minKeyLength = 384;
		} else {
			minKeyLength = 512;
		}

		// Only signing checks key length; VerifyHmac accepts any non-empty key.
		if(e.Length < minKeyLength / 8) {
			TextBuffer errStr = new TextBuffer();
			errStr.Append("The Key length must be at least ");
			errStr.AppendInt(minKeyLength);
			errStr.Append(" bits.");
			throw new EngineException(JwtConstants.KeyTooShort, errStr.GetString());
		}
		temp_key = ComputeHmac(o, e);
		
		o.keyIdBuffer.SetBytes(temp_key);

	}

	private static bool VerifyHmac(byte[] e, JwkWorkState o) {
		if(!o.chainLoader.IsVerifiable()) {
			return false;
		}
		byte[] calculatedSig = ComputeHmac(o, e);
		// The stored signature must equal the recomputed HMAC byte for byte.
		return o.keyIdBuffer.EqualsBytes(calculatedSig);
	}

	/// <summary>
	/// Codes 3, 4 and 5 select PKCS without PSS, and codes 9, 10 and 11 select PSS. Within each
	/// group the hash setting rises 2, 3, 4. Other codes throw.
	/// </summary>
	private static void ConfigureRsa(AsymmetricSignatureFormatter e, int o) {
		e.SetArmor(false);

		if(o == 3) {
			e.SetUsePss(false);
			e.SetHashAlgorithm(2);
		} else if(o == 4) {
			e.SetUsePss(false);
			e.SetHashAlgorithm(3);
		} else if(o == 5) {
			e.SetUsePss(false);
			e.SetHashAlgorithm(4);
		} else if(o == 9) {
			e.SetUsePss(true);
			e.SetHashAlgorithm(2);
		} else if(o == 10) {
			e.SetUsePss(true);
			e.SetHashAlgorithm(3);
		} else if(o == 11) {
			e.SetUsePss(true);
			e.SetHashAlgorithm(4);
		} else {
			throw new EngineException(Ibe200.Database.JwtConstants.UnsupportedAlgorithm, "Unsupported Algorithm. Should not happen.");
		}
	}

	private static void SignRsa(CertificateHandle e, JwkWorkState o) {
		TextBuffer sigInput = new TextBuffer();
		BuildSigningInput(o, sigInput);

		// The formatter is used as a fresh instance with armor off, so the raw signature bytes go
		// straight into keyIdBuffer.
		Ibe200.Database.AsymmetricSignatureFormatter rs256 = new Ibe200.Database.AsymmetricSignatureFormatter(null, new object());
		
		rs256.SetSigningCertificate(e);

		ConfigureRsa(rs256, o.chainLoader.GetSigAlgorithm());

		rs256.SetInputData(sigInput.GetBytes());

		rs256.Sign();

		o.keyIdBuffer.SetBytes(rs256.GetSignature());
	}

	private static bool VerifyRsa(CertificateHandle e, JwkWorkState o) {
		if(!o.chainLoader.IsVerifiable()) {
			return false;
		}

		TextBuffer sigInput = new TextBuffer();
		BuildSigningInput(o, sigInput);

		Ibe200.Database.AsymmetricSignatureFormatter rs256 = new Ibe200.Database.AsymmetricSignatureFormatter(null, new object());
		
		rs256.SetVerifyingCertificate(e);
		
		ConfigureRsa(rs256, o.chainLoader.GetSigAlgorithm());

		rs256.SetInputData(sigInput.GetBytes());

		rs256.SetSignature(o.keyIdBuffer.GetBytes());

		return rs256.Verify();
	}

	/// <summary>
	/// The flag allows a key without a private part. Verify passes true; signing passes false, and
	/// then an empty private key throws. Extraction failures of the library's own exception type
	/// are reported as a missing or invalid certificate.
	/// </summary>
	private static ElGamalKey LoadKey(CertificateHandle e, bool o) {
		ElGamalKey retVal = null;
		try {
			retVal = JweFormatter.ExtractKey(e); 
		} catch (Ibe200.Database.EngineException ex) {
			throw new EngineException(JwtConstants.CertificateRequired, "Missing or invalid certificate.");
		} 

		if(!o && retVal.IsPrivateEmpty()) {
			throw new EngineException(JwtConstants.CertificateRequired,"Certificate must have private key.");
		}
		return retVal;
	}

	/// <summary>
	/// Codes 6, 7 and 8 pair curve ids 0, 1 and 2 with hash settings 2, 3 and 4. Code 13 uses curve
	/// 10 with hash setting 2, and any other code throws.
	/// </summary>
	private static void ConfigureEcdsa(EciesTransform e, int o) {
		e.SetArmorOutput(false);

		if(o == 6) {
			e.SetCurveId(0);
			e.SetHashAlgorithm(2);
		} else if(o == 7) {
			e.SetCurveId(1);
			e.SetHashAlgorithm(3);
		} else if(o == 8) {
			e.SetCurveId(2);
			e.SetHashAlgorithm(4);
		} else if(o == 13) {
			e.SetCurveId(10);
			e.SetHashAlgorithm(2);
		} else {
			throw new EngineException(JwtConstants.UnsupportedAlgorithm, "Unsupported Algorithm. Should not happen.");
		}
	}

	private static void SignEcdsa(ElGamalKey e, JwkWorkState o) {
		TextBuffer sigInput = new TextBuffer();
		BuildSigningInput(o, sigInput);

		Ibe200.Database.EciesTransform rsSha256 = new Ibe200.Database.EciesTransform(null, new object());
		ConfigureEcdsa(rsSha256, o.chainLoader.GetSigAlgorithm());
		// Signing loads the key through SetPrivateKeys, while verifying uses SetSigningKeys on the
		// same extracted key.
		rsSha256.SetPrivateKeys(e);
				
		rsSha256.SetInputData(sigInput.GetBytes()); 

		rsSha256.Sign();

		o.keyIdBuffer.SetBytes(rsSha256.GetHashSignature());
	}

	private static bool VerifyEcdsa(ElGamalKey e, JwkWorkState o) {
		if(!o.chainLoader.IsVerifiable()) {
			return false;
		}
		TextBuffer sigInput = new TextBuffer();
		BuildSigningInput(o, sigInput);

		Ibe200.Database.EciesTransform rsSha256 = new Ibe200.Database.EciesTransform(null, new object());
		ConfigureEcdsa(rsSha256, o.chainLoader.GetSigAlgorithm());

		rsSha256.SetSigningKeys(e); 
				
		rsSha256.SetInputData(sigInput.GetBytes()); 

		rsSha256.SetHashSignature(o.keyIdBuffer.GetBytes());

		return rsSha256.Verify();
	}

	/// <summary>
	/// Errors are passed on only when an observer was given to the constructor; otherwise they are
	/// dropped.
	/// </summary>
	public override void OnError(int e,string o) {
		if(this.Observer != null) {
			this.Observer.FireError(e, o);
		}
	}

	/// <summary>
	/// Receives the header object's JSON and algorithm name after a protected header has been fully
	/// parsed.
	/// </summary>
	public virtual void OnParsingFinished(String e, String o) {
		if(this.Observer != null) this.Observer.FireParsingFinished(e, o);
	}

	/// <summary>
	/// Called once for each protected-header member, with its name, value text and parser value
	/// type.
	/// </summary>
	public virtual void OnHeaderParsed(String e, String o, int @as) {
		if(this.Observer != null) this.Observer.FireHeaderParsed(e, o, @as);
	}

}

/// <summary>JSON Web Signature constants.</summary>
class JwtConstants
{

public const int ErrorCode101 = 101;
public const int ErrorCode102 = 102;
public const int ErrorCode103 = 103;
public const int ErrorCode104 = 104;
public const int ErrorCode105 = 105;
public const int ErrorCode106 = 106;
public const int ErrorCode107 = 107;
public const int ErrorCode108 = 108;
public const int ErrorCode109 = 109;
public const int ErrorCode110 = 110;
public const int ErrorCode111 = 111;
public const int ErrorCode112 = 112;
public const int ErrorCode113 = 113;
public const int ErrorCode114 = 114;
public const int ErrorCode115 = 115;
public const int ErrorCode116 = 116;
public const int ErrorCode117 = 117;


	/// <summary>Invalid serialized JWS value</summary>
	/// 
public const int InvalidSerializedValue = 201;
	/// <summary>Failed to Verify Signature</summary>
	/// 
public const int SignatureVerificationFailed = 202;
	/// <summary>Key Must Be Specified</summary>
	/// 
public const int KeyRequired = 203;
	/// <summary>Key Length Too Short</summary>
	/// 
public const int KeyTooShort = 204;
	/// <summary>Certificate Must Be Specified</summary>
	/// 
public const int CertificateRequired = 205;
	/// <summary>Unsupported JWS Algorithm</summary>
	/// 
public const int UnsupportedAlgorithm = 206;
	/// <summary>Specified OutputFile already exists and Overwrite has not been set to True.</summary>
	/// 
public const int OutputFileExists = 207;
	/// <summary>Error Writing Data</summary>
	/// 
public const int WriteError = 208;

	public const int ErrorCode301	= 301;
	public const int ErrorCode302	= 302;
	public const int ErrorCode303		= 303;

public const int ErrorCode401 = 401;

	/// <summary>Compact serialization</summary>
	/// 
public const int SerializationCompact = 0;
public const int SerializationFlattened = 1;

/// <summary>
/// HMAC signing and hashing compare the header algorithm with these values. Anything other than 0
/// or 1 is treated like Algorithm512.
/// </summary>
public const int Algorithm256 = 0;
public const int Algorithm384 = 1;
public const int Algorithm512 = 2;

	public const string DefaultValue	= "DEF";

	/// <summary>Issuer claim name.</summary>
	public const string IssuerClaim		= "iss";
	/// <summary>Subject claim name.</summary>
	public const string SubjectClaim		= "sub";
	/// <summary>Audience claim name.</summary>
	public const string AudienceClaim		= "aud";
	/// <summary>Expiration claim name.</summary>
	public const string ExpirationClaim		= "exp";
	/// <summary>Not Before claim name.</summary>
	public const string NotBeforeClaim				= "nbf";
	/// <summary>Issued At claim name.</summary>
	public const string IssuedAtClaim				= "iat";
	/// <summary>JWT Id claim name.</summary>
	public const string JwtIdClaim					= "jti";

public const int FlagNone = 0;
public const int FlagBit1 = 1;
public const int FlagBit2 = 2;
public const int FlagBit4 = 4;
public const int FlagBit8 = 8;

}

}
