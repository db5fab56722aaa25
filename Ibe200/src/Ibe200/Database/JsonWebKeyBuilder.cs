/*
 * Builds and reads JSON Web Keys. The key comes either from raw symmetric key bytes or from a
 * certificate. Setters, GetHeaderParameter and ImportJwk fill the shared fields, and ExportJwk and
 * ExportPublicJwk read them. When keyBytes is non-empty, ExportJwk writes an "oct" object itself.
 * Otherwise the values travel as "JWK_<type>_<name>" entries in the certificate's property table,
 * and a CertificateExporter produces the text. ImportJwk reverses both paths, and ExportPublicJwk
 * hashes a canonical member string taken from the exported key. Reset clears most key state, but
 * not keyEncoding, x509Url, chainOption or chainLimit.
 */
using System;
using System.Collections;

namespace Ibe200.Database {
	internal class JsonWebKeyBuilder : ProcessorBase {
		// constants
		const int Zero = 0;
		const int One = 1;
		const int Two = 2;
		/// <summary>
		/// Exclusive upper bound for algorithm numbers; it equals the length of AlgorithmNames,
		/// which FindAlgorithm relies on when it scans the table.
		/// </summary>
		const int MaxAlgorithm = 10;

		// fields
		internal CertificateHandle certificate;
		internal int algorithm;
		/// <summary>
		/// Set to Two for "oct" keys; for certificate keys it is One when _3YA() is 3 and Zero when
		/// it is 1.
		/// </summary>
		internal int keyType;
		internal bool chainOption;
		internal int chainLimit;
		internal IPingEvents events;
		Core.ObjectList parameters = new Core.ObjectList();
		TextBuffer keyId = new TextBuffer();
		TextBuffer keyOperations = new TextBuffer();
		TextBuffer keyUse = new TextBuffer();
		ByteBuffer2 keyBytes = new ByteBuffer2();
		/// <summary>
		/// Zero makes ExportJwk encode the bytes with StringUtil._ohE; any other value writes
		/// keyBytes._kME() instead.
		/// </summary>
		int keyEncoding = 1;
		TextBuffer x509Url = new TextBuffer();
		TextBuffer thumbprintHashAlg = new TextBuffer();

		public JsonWebKeyBuilder(object owner, object config): 
				base(config) {
			if (owner is IPingEvents) {
				this.events = (IPingEvents) owner;
			}
			// Reset runs first, so the defaults set after it are the constructor's alone; a later
			// Reset call does not restore them.
			this.Reset();
			this.keyEncoding = 1;
			this.chainLimit = 16;
			this.chainOption = true;
		}

		public void SetCertificate(CertificateHandle value) {
			this.certificate = value;
		}

		public CertificateHandle GetCertificate() {
			return this.certificate;
		}

		public Core.ObjectList GetParameters() {
			return this.parameters;
		}

		public int GetAlgorithm() {
			return this.algorithm;
		}

		public void SetAlgorithm(int value) {
			// Algorithm numbers run from 1 to MaxAlgorithm - 1. Reset uses 0 to mean "unset", which
			// this setter refuses.
			if (value < One || value >= MaxAlgorithm) {
				throw new EngineException(202, "Invalid algorithm");
			}
			this.algorithm = value;
		}

		public string GetKeyId() {
			return this.keyId._Aac();
		}

		public void SetKeyId(string value) {
			this.keyId._ogD(value);
		}

		public string GetKeyOperations() {
			return this.keyOperations._Aac();
		}

		public void SetKeyOperations(string value) {
			this.keyOperations._ogD(value);
		}

		public string GetKeyUse() {
			return this.keyUse._Aac();
		}

		public void SetKeyUse(string value) {
			this.keyUse._ogD(value);
		}

		public byte[] GetKeyBytes() {
			return this.keyBytes._itc();
		}

		public void SetKeyBytes(byte[] value) {
			this.keyBytes._cqe(value);
		}

		public int GetKeyType() {
			return this.keyType;
		}

		/// <summary>
		/// For each of the three known names, the current value is returned when item._ahB() holds;
		/// otherwise the item's value is stored and the method returns an empty string. Any other
		/// name is passed to the base class.
		/// </summary>
		protected internal override string GetHeaderParameter(ConfigItem item) {
			if (item._Kxc("KeyEncoding")) {
				if (item._ahB()) {
					return "" + this.keyEncoding;
				} else {
					this.keyEncoding = item._6iD();
				}
			} else if (item._Kxc("X509Url")) {
				if (item._ahB()) {
					return this.x509Url._Aac();
				} else {
					this.x509Url._ogD(item._nGB());
				}
			} else if (item._Kxc("ThumbprintHashAlg")) {
				if (item._ahB()) {
					return this.thumbprintHashAlg + "";
				} else {
					this.thumbprintHashAlg._ogD(item._nGB());
				}
			} else {
				return base.GetHeaderParameter(item);
			}
			return "";
		}

		public void Reset() {
			this.certificate = null;
			this.parameters.Clear();
			this.algorithm = 0;
			this.keyId._nyB();
			this.keyOperations._nyB();
			this.keyUse._nyB();
			this.keyBytes._YsA();
			this.keyType = Zero;
			this.thumbprintHashAlg._ogD("SHA256");
		}

		/// <summary>
		/// Names must be unique across parameters, because the loop compares each stored _mOd()
		/// with the new one. ImportJwk's "oct" path adds every member without clearing this list
		/// first, so importing twice without Reset throws here.
		/// </summary>
		public void AddParameter(string name, string value, int type) {
			ParamEntry entry = new ParamEntry();
			entry._GfB(name);
			entry._f1e(value);
			entry._SRc(type);
			for (int i = Zero; i < this.parameters._zNE(); i++) {
				if (((ParamEntry) this.parameters._ikd(i))._mOd().Equals(entry._mOd())) {
					throw new EngineException(202, "The same param has existed.");
				}
			}
			this.parameters.Add(entry);
		}

		public string ExportJwk(bool publicOnly) {
			// A non-empty keyBytes always wins over a certificate. In that case the JSON is
			// written directly, and the certificate checks below are skipped.
			if (this.keyBytes._Xwd() > Zero) {
				this.keyType = Two;
				JsonParser writer = new JsonParser(null, new object());
				ByteBuffer2 encodedKey = new ByteBuffer2();
				TextBuffer keyOps = new TextBuffer();
				writer._0Sc();
				writer._c2d("kty", "oct", Two);
				encodedKey._gWD((this.keyEncoding == Zero) ? StringUtil._ohE(this.keyBytes._itc()) : this.keyBytes._kME());
				writer._c2d("k", encodedKey._kME(), Two);
				if (this.algorithm > Zero) {
					writer._c2d("alg", AlgorithmNames[this.algorithm], Two);
				}
				if (this.keyUse._MYd() > Zero) {
					writer._c2d("use", this.keyUse._Aac(), Two);
				}
				this.BuildKeyOperationsArray(keyOps);
				if (keyOps._MYd() > Zero) {
					// The value is the bracketed array text from BuildKeyOperationsArray, and it
					// is written with type 1 instead of Two.
					writer._c2d("key_ops", keyOps._Aac(), 1);
				}
				if (this.keyId._MYd() > Zero) {
					writer._c2d("kid", this.keyId._Aac(), Two);
				}
				// Stored parameters are written after the fixed members, each with its own
				// recorded type.
				for (int i = Zero; i < this.parameters._zNE(); i++) {
					ParamEntry param = (ParamEntry) this.parameters._ikd(i);
					writer._c2d(param._mOd(), param._wgf(), param._rLB());
				}
				writer._II();
				return writer._OUe();
			} else {
				if (this.certificate == null) {
					throw new EngineException(202, "Certificate property needs to be set.");
				}
				// A full export is refused when _FiB() is false; a publicOnly export goes ahead
				// regardless.
				if (this.certificate._FiB() == false && publicOnly == false) {
					throw new EngineException(202, "the input certificate has no private key.");
				}
				CertificateExporter exporter = new CertificateExporter(null, new object());
				exporter._C8E(this.certificate);
				Hashtable properties = this.certificate._6VC();
				// Only kinds 1 and 3 are accepted, for example _3YA() of 3 gives keyType One.
				if (this.certificate._3YA() == One || this.certificate._3YA() == 3) {
					this.keyType = (this.certificate._3YA() == 3) ? One : Zero;
				} else {
					throw new EngineException(202, "Unsupported key type.");
				}
				if (this.algorithm > Zero) {
					// Values reach the exporter through the certificate's property table; the
					// fixed members use type 2 in their key prefix.
					HashtableHelper._nhe(properties, "JWK_2_alg", AlgorithmNames[this.algorithm]);
				}
				if (this.keyId._MYd() > Zero) {
					HashtableHelper._nhe(properties, "JWK_2_kid", this.keyId._Aac());
				}
				if (this.keyUse._MYd() > Zero) {
					HashtableHelper._nhe(properties, "JWK_2_use", this.keyUse._Aac());
				}
				if (this.x509Url._MYd() > Zero) {
					HashtableHelper._nhe(properties, "JWK_2_x5u", this.x509Url._Aac());
				}
				if (!StringUtil._DRA(this.certificate._SmB())) {
					HashtableHelper._nhe(properties, "JWK_2_x5t", this.certificate._SmB());
				}
				if (!StringUtil._DRA(this.certificate._Z1B())) {
					HashtableHelper._nhe(properties, "JWK_2_x5t#S256", this.certificate._Z1B());
				}
				for (int i = Zero; i < this.parameters._zNE(); i++) {
					ParamEntry param = (ParamEntry) this.parameters._ikd(i);
					TextBuffer name = new TextBuffer();
					// A parameter "foo" with type 5 becomes the property key "JWK_5_foo", the
					// layout ImportJwk parses back.
					name._zMb("JWK_%d_%s", new Object[]{param._rLB(), param._mOd()});
					HashtableHelper._nhe(properties, name._Aac(), param._wgf());
				}
				// publicOnly picks between the two exporter routes and the result property each
				// one fills.
				if (publicOnly) {
					exporter._s5E("CertificateOutputFormat=JWK");
					exporter._3rC("");
					return exporter._s5E("SavedCert");
				} else {
					exporter._s5E("ExportFormat=JWK");
					exporter._7Ee("", "");
					return exporter._s5E("ExportedCert");
				}
			}
		}

		/// <summary>
		/// jwk may be a file name or the JWK text itself; source, 18 for a file and 19 otherwise,
		/// is passed on to CertificateHandle.
		/// </summary>
		public void ImportJwk(string jwk) {
			int source = 19;
			TextBuffer text = new TextBuffer();
			text._ogD(jwk);

			Core.FilePath path = new Core.FilePath(jwk);
			if (path._UpC()) {
				source = 18;
				try {
					Core.FileInputStream stream = new Core.FileInputStream(jwk);
					byte[] data = new byte[stream._dZe()];
					stream._SKE(data);
					text._ogD(StringUtil._YEf(data));
				} catch (System.IO.IOException) {
					throw new EngineException(202, "Cannot read data form the input file.");
				}
			}
			JsonParser parser = new JsonParser(null, new object());
			parser._Jvc(One);
			parser._s5E("ShowXTextForComplexElement=true");
			parser._Rrc(true);
			parser._wBe(text._Aac());
			parser._SLb();
			// Without a /json/kty member the input is rejected before any field is changed.
			if (!parser._wZC("/json/kty")) {
				throw new EngineException(202, "Cannot decode the input jwk.");
			}
			if ("oct".Equals(parser._0r())) {
				this.keyType = Two;
				parser._R8e("/json/");
				// Inside the loop parser._87E() is read again on every pass, so the key_ops branch
				// must move back to /json/ or later indexes would refer to the array's children.
				int count = parser._87E()._zNE();
				TextBuffer name = new TextBuffer();
				for (int i = Zero; i < count; i++) {
					JsonNode node = (JsonNode) parser._87E()._ikd(i);
					name._ogD(node._L1d());
					string value = node._FvB();
					if (name._mZC("alg")) {
						// The value is assigned without SetAlgorithm's range check; an unknown
						// name gives Zero, so ExportJwk then omits "alg".
						this.algorithm = this.FindAlgorithm(value);
					}
					if (name._mZC("use")) {
						this.keyUse._ogD(value);
					}
					if (name._mZC("key_ops")) {
						parser._R8e("/json/key_ops");
						value = parser._0r();
						parser._R8e("/json/");
						this.ParseKeyOperations(value, this.keyOperations);
					}
					if (name._mZC("kid")) {
						this.keyId._ogD(value);
					}
					if (name._mZC("k")) {
						this.keyBytes._gWD(value);
					}
					int type = node._pSd();
					// Every member, the known ones included, is also kept as a parameter with its
					// JSON node type.
					this.AddParameter(name._Aac(), value, type);
				}
			} else {
				// The same jwk string (path or text) and source go to CertificateHandle, which
				// does the parsing for RSA and EC keys.
				this.certificate = new CertificateHandle(source, jwk, "", "*");
				Hashtable properties = this.certificate._6VC();
				if (this.certificate._3YA() == One || this.certificate._3YA() == 3) {
					this.keyType = (this.certificate._3YA() == 3) ? One : Zero;
				} else {
					throw new EngineException(202, "Unsupported key type.");
				}
				this.parameters.Clear();
				IEnumerator keys = HashtableHelper._rTB(properties);
				while (keys.MoveNext()) {
					TextBuffer name = new TextBuffer();
					name._ogD((string) keys.Current);
					if (name._k0B("JWK_")) {
						// The 4 and 6 match the positions of the type digit and the name in a key
						// such as "JWK_2_alg".
						int type = (int) StringUtil._pbD(name._diE(4) + "");
						name._xHA(6);
						String value = (String) HashtableHelper._trD(properties, keys.Current);
						if (name._mZC("alg")) {
							this.algorithm = this.FindAlgorithm(value);
						}
						if (name._mZC("use")) {
							this.keyUse._ogD(value);
						}
						if (name._mZC("key_ops")) {
							this.ParseKeyOperations(value, this.keyOperations);
						}
						if (name._mZC("kid")) {
							this.keyId._ogD(value);
						}
						if (name._mZC("x5u")) {
							this.x509Url._ogD(value);
						}
						if (name._mZC("x5c")) {
							JwsHeader header = new JwsHeader();
							header._aNA(parser, this.chainOption, this.chainLimit);
						}
						this.AddParameter(name._Aac(), value, type);
					}
				}
			}
		}

		/// <summary>
		/// Needs the same inputs as ExportJwk(true), because it parses that output.
		/// </summary>
		public string ExportPublicJwk() {
			String jwk = this.ExportJwk(true);
			TextBuffer keyTypeName = new TextBuffer();
			JsonParser parser = new JsonParser(null, new object());
			parser._Jvc(One);
			parser._Rrc(true);
			parser._wBe(jwk);
			parser._SLb();
			parser._R8e("/json/kty");
			keyTypeName._ogD(parser._0r());
			// Only the required members are copied, with no whitespace and in alphabetical order;
			// for example an EC key gives {"crv":"…","kty":"EC","x":"…","y":"…"}. An unrecognised
			// kty leaves just "{}".
			TextBuffer canonical = new TextBuffer();
			canonical._ENd("{");
			if (keyTypeName._mZC("RSA")) {
				parser._R8e("/json/e");
				canonical._vzB("\"e\":\"%s\",", new Object[]{parser._0r()});
				canonical._vzB("\"kty\":\"RSA\",", new Object[Zero]);
				parser._R8e("/json/n");
				canonical._vzB("\"n\":\"%s\"", new Object[]{parser._0r()});
			} else if (keyTypeName._mZC("EC")) {
				parser._R8e("/json/crv");
				canonical._vzB("\"crv\":\"%s\",", new Object[]{parser._0r()});
				canonical._vzB("\"kty\":\"EC\",", new Object[Zero]);
				parser._R8e("/json/x");
				canonical._vzB("\"x\":\"%s\",", new Object[]{parser._0r()});
				parser._R8e("/json/y");
				canonical._vzB("\"y\":\"%s\"", new Object[]{parser._0r()});
			} else if (keyTypeName._mZC("oct")) {
				parser._R8e("/json/k");
				canonical._vzB("\"k\":\"%s\",", new Object[]{parser._0r()});
				canonical._vzB("\"kty\":\"oct\"", new Object[Zero]);
			}
			canonical._ENd("}");
			ByteBuffer2 data = new ByteBuffer2();
			TextBuffer digest = new TextBuffer();
			data._O8c(canonical._Aac());

			try {
				// thumbprintHashAlg selects the digest; it is "SHA256" after Reset and can be
				// changed through GetHeaderParameter.
				Base64Encoder._7Cb(CipherFactory._DB(this.thumbprintHashAlg._Aac()), data._itc(), data._Xwd(), true, digest);
			} catch (CryptoException ex) {
				// Crypto failures are rethrown as EngineException with the code and message taken
				// from the original exception.
				throw new EngineException(EngineException._rqC(ex), EngineException._jNc(ex));
			}
			return StringUtil._ohE(digest._J3E());
		}

		/* private */
		void BuildKeyOperationsArray(TextBuffer output) {
			output._nyB();
			if (this.keyOperations._MYd() > Zero) {
				String[] operations = StringUtil._lqD(this.keyOperations._Aac(), ",", true, false);
				if (operations == null || operations.Length == 0) {
					return;
				}
				output._ENd("[");
				for (int i = Zero; i < operations.Length; i++) {
					output._vzB("\"%s\",", new Object[]{operations[i]});
				}
				// Drops the trailing comma left by the loop before the closing bracket.
				output._z3B(Zero, output._MYd() - 1);
				output._ENd("]");
			}
		}
		
		/// <summary>
		/// Index 0 stands for an unset algorithm and matches an empty name; indexes 1 to 9 are the
		/// values SetAlgorithm accepts, for example 4 is "RS256".
		/// </summary>
		private static string[] AlgorithmNames = new string[]{"", "HS256", "HS384", "HS512", "RS256", "RS384", "RS512", "EC256", "EC384", "EC512"};

		/* private */
		int FindAlgorithm(string name) {
			for (var i = Zero; i < MaxAlgorithm; i++) {
				if (AlgorithmNames[i].Equals(name)) {
					return i;
				}
			}
			return Zero;
		}

		/* private */
		void ParseKeyOperations(string json, TextBuffer output) {
			output._nyB();
			JsonParser parser = new JsonParser(null, new object());
			parser._Jvc(One);
			parser._Rrc(true);
			parser._wBe(json);
			parser._SLb();
			parser._R8e("/json/");
			int count = parser._87E()._zNE();
			if (count == Zero) {
				return;
			}
			for (int i = Zero; i < count; i++) {
				JsonNode node = (JsonNode) parser._87E()._ikd(i);
				output._ENd(node._FvB() + ",");
			}
			output._z3B(Zero, output._MYd() - 1);
		}

		/// <summary>
		/// Errors go to the owner only when it implemented IPingEvents at construction; otherwise
		/// they are dropped.
		/// </summary>
		public override void ReportError(int code, string message) {
			if (this.events != null) {
				this.events._sGD(code, message);
			}
		}
	}

	/// <summary>
	/// Groups a JwsHeader and two text buffers that Reset clears together.
	/// </summary>
	internal class JwkWorkState {
		public void Reset() {
			this.chainLoader._bOD();
			this.keyOpsBuffer._nyB();
			this.keyIdBuffer._nyB();
		}
		public JwsHeader chainLoader = new JwsHeader();
		public TextBuffer keyOpsBuffer = new TextBuffer();
		public TextBuffer keyIdBuffer = new TextBuffer();
	}
}
