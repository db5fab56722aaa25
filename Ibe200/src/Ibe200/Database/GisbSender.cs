/*
 * Sends EDI data as a multipart/form-data HTTP POST and checks the receipt that comes back. Post
 * and PostToFile both start with PrepareForPost. It validates DataFrom, DataTo and the EDI bytes,
 * then calls BuildMultipart, which adds the form fields and lets PreparePayload sign and/or
 * encrypt the payload through the shared PgpMessage before storing the body in PostBody. After the
 * send, Post calls ProcessReceipt, which verifies a PGP-signed receipt when one is present and
 * reads request-status and trans-id from its text. Writes to the .log, .dat, .req, .receipt and
 * .err files are gated by the logOptions string, and events are forwarded to the owner when it
 * implements the matching interfaces.
 */
namespace Ibe200.Database {
	using System;
	using System.ComponentModel;			// designer
	using System.Collections;			// ArrayList
	using Core;
	
	/// <summary>
	///		GISBSender Component
	/// </summary>
	internal class GisbSender : SenderBase, ISignatureVerifier, IAddressReporter {
		// 
		// Public Constructors
		// 
		
		public GisbSender(object owner, object context) : base(owner, context) {	
			// Owner callbacks are optional: when the owner does not implement
			// ISessionLifecycleEvents or IAddressReporter, the field stays null and the matching
			// forwarding calls below are skipped.
			if (owner is ISessionLifecycleEvents) {
				events = (ISessionLifecycleEvents)owner;
			}

			if (owner is IAddressReporter) {
				addressReporter = (IAddressReporter)owner;
			}
			
			// One PgpMessage is created per instance and holds the signing and encryption settings
			// and keys; ClearState does not replace this object.
			pgp = new PgpMessage(this, context);
			_PQB(_kq);
			
			_ugb("SynoVel GISBSender Component - www.edivendor.example");
			LogFile = new LogFileTarget(this);
			// Default log file name template; GetLogFilename, SetLogFilename and the LogFilename
			// config key read and replace it.
			LogFile.SetFileNameTemplate("%Timestamp%-sent");
		}
		
		// 
		// Public Methods
		// 
		
		public override void ClearState() {
			// Resets the message data to defaults: a fresh EdiFile typed X12, empty addresses and
			// receipt fields, Version "1.6", and the default security selection and report type.
			// The config flags, RequestStatus, PostBody and ErrorLog are not touched here, so they
			// keep their last values.
			_tc();
			EdiData = new EdiFile();
			EdiData.SetContentType("X12");
			DataFrom = "";					// DataFrom
			DataTo = "";				// DataTo
			Version = DefaultVersion;				// GISBVersion
			ReceiptTo = "";
		
			SecuritySelection = DefaultSecuritySelection;		// SecuritySelection
			ReceiptReportType = DefaultReceiptReportType;
			Reference = "";
			ResponseBody = new byte[0];				// ResponseData
			ReceiptContentType = "";						// ResponseContentType
			ResponseHeaders = "";						// ResponseHeaders
			Signed = false;
			Encrypted = false;
			TransactionId = "";						// TransactionId
			Subject = "";
			logOptions = "status,errors";

			// The lists are emptied in place, so a list passed in through SetCustomHeaders is
			// cleared as well.
			customHeaders.Clear();
			messageHeaderNames.Clear();
			messageHeaderValues.Clear();
		}
		

		/// <summary>
		/// Each recognized key works in two directions. When item._ahB() holds, the current setting
		/// is returned as text, with bools as "True" or "False". Otherwise the new value is taken
		/// from the item and applied, and an empty string is returned. Keys not listed here fall
		/// through to the base class.
		/// </summary>
		protected internal override string ConfigAttribute(ConfigItem item) {
			// The value is copied into the PgpMessage at once, and BuildMultipart later reads it
			// both for the builder and for quoting the boundary in the Content-Type header.
			if (item._Kxc("DontQuoteBoundary")) {
				if (item._ahB()) {
					return dontQuoteBoundary.ToString() ?? "";
				}

				dontQuoteBoundary = item._wBB();
				pgp.SetPlainBoundary(dontQuoteBoundary);

				return "";
			} else if (item._Kxc("AllowBlankLineBeforeHeaders")) {
				if (item._ahB()) {
					return allowBlankLineBeforeHeaders.ToString() ?? "";
				}

				allowBlankLineBeforeHeaders = item._wBB();
				pgp.SetNoPreamble(allowBlankLineBeforeHeaders);

				return "";
			} else if (item._Kxc("DontFoldHeaders")) {
				if (item._ahB()) {
					return dontFoldHeaders.ToString() ?? "";
				}

				dontFoldHeaders = item._wBB();

				return "";
			} else if (item._Kxc("ExtractResponse")) {
				if (item._ahB()) {
					return extractResponse.ToString() ?? "";
				}

				extractResponse = item._wBB();

				return "";
			} else if (item._Kxc("ContentType")) {
				if (item._ahB()) {
					return contentType;
				}

				contentType = item._nGB();

				return "";
			} else if (item._Kxc("EncryptHeaders")) {
				if (item._ahB()) {
					return (pgp.PrependHeaders()).ToString() ?? "";
				}

				pgp.PrependHeaders(item._wBB());

				return "";
			} else if (item._Kxc("AuthScheme")) {
				if (item._ahB()) {
					return string.Concat((object)_FfC()) ?? "";
				}

				_oBD(item._6iD());

				return "";
			} else if (item._Kxc("Password")) {
				if (item._ahB()) {
					return _6cE();
				}

				_Rbc(item._eb());

				return "";
			} else if (item._Kxc("User")) {
				if (item._ahB()) {
					return _ihd();
				}

				_0VB(item._eb());

				return "";
			} else if (item._Kxc("LogFilename")) {
				if (item._ahB()) {
					return GetLogFilename();
				}

				SetLogFilename(item._eb());

				return "";
			} else if (item._Kxc("ContentTypeInReceiptPayload")) {
				if (item._ahB()) {
					return contentTypeInReceiptPayload.ToString() ?? "";
				}

				contentTypeInReceiptPayload = item._wBB();

				return "";
			} else if (item._Kxc("SignHeaders")) {
				if (item._ahB()) {
					return (pgp.IncludeHeadersInSignature()).ToString() ?? "";
				}

				pgp.IncludeHeadersInSignature(item._wBB());

				return "";
			} else if (item._Kxc("VerifyHeaders")) {
				if (item._ahB()) {
					return (pgp.IncludeHeadersInVerify()).ToString() ?? "";
				}

				pgp.IncludeHeadersInVerify(item._wBB());

				return "";
			} else if (item._Kxc("PGPProvider")) {
				if (item._ahB()) {
					return GetPgpProvider();
				}

				SetPgpProvider(item._nGB());

				return "";
			} else if (item._Kxc("PGPProviderType")) {
				if (item._ahB()) {
					return string.Concat((object)pgp.Engine()) ?? "";
				}

				pgp.Engine(item._6iD());

				return "";
			} else if (item._Kxc("PGPCombineSignAndEncrypt")) {
				if (item._ahB()) {
					return combineSignAndEncrypt.ToString() ?? "";
				}

				combineSignAndEncrypt = item._wBB();

				return "";
			} else if (item._Kxc("ValidatePGPParams")) {
				if (item._ahB()) {
					return (pgp.StrictParameters()).ToString() ?? "";
				}

				pgp.StrictParameters(item._wBB());

				return "";
			} else if (item._Kxc("LogLevel")) {
				if (item._ahB()) {
					return string.Concat((object)GetLogLevel()) ?? "";
				}

				SetLogLevel(item._6iD());

				return "";
			} else if (item._Kxc("AllowOldPacketType")) {
				if (item._ahB()) {
					return (pgp.ValidateKeys()).ToString() ?? "";
				}

				pgp.ValidateKeys(item._wBB());

				return "";
			} else if (item._Kxc("ForceV3Signature")) {
				if (item._ahB()) {
					return (pgp.CheckRevocation()).ToString() ?? "";
				}

				pgp.CheckRevocation(item._wBB());

				return "";
			} else if (item._Kxc("PostToFile")) {
				if (item._ahB()) {
					return "";
				}

				PostToFile(item._nGB());

				return "";
			} else if (item._Kxc("LogOptions")) {
				if (item._ahB()) {
					return GetLogOptions();
				}

				// The value is lowercased here because IsLogEnabled uses an ordinal,
				// case-sensitive search; SetLogOptions called directly stores the text unchanged.
				SetLogOptions((item._nGB()).ToLower(System.Globalization.CultureInfo.InvariantCulture));

				return "";
			} else if (item._Kxc("IncludeHeaders")) {
				if (item._ahB()) {
					if (!includeHeaders) {
						return "False";
					}

					return "True";
				}

				includeHeaders = item._wBB();

				return "";
			} else if (item._Kxc("MessageHeaders") && item._ahB()) {
				// Holds the request header text that PostToFile stores when includeHeaders is
				// false.
				return messageHeaders;
			} else if (item._Kxc("ProcessReceiptFile")) {
				if (item._ahB()) {
					return "";
				}

				// Loads a saved receipt into ResponseHeaders and ResponseBody and then runs the
				// same checks that Post applies, so a bad receipt surfaces as an EngineException
				// from this call.
				LoadReceiptFile(item._nGB());
				ProcessReceipt();

				return "";
			} else if (item._Kxc("IncludeMIMEHeadersForPayload")) {
				if (item._ahB()) {
					return (pgp.UseHeaderPart()).ToString() ?? "";
				}

				pgp.UseHeaderPart(item._wBB());

				return "";
			}

			return base.ConfigAttribute(item);
		}

		public string GetLogOptions() {			// LogOptions
			return logOptions;
		}

		public void SetLogOptions(string value) {	// LogOptions
			logOptions = value;
		}

		/// <summary>
		/// Matching is by substring: "all" anywhere in logOptions turns on every option. With the
		/// default "status,errors", only status and errors match, so no .req, .dat or .receipt
		/// files are written.
		/// </summary>
		protected internal bool IsLogEnabled(string option) {
			return logOptions.IndexOf(LogAll, StringComparison.Ordinal) != -1 || logOptions.IndexOf(option, StringComparison.Ordinal) != -1;
		}

		public string GetDataFrom() {			// DataFrom
			return DataFrom;
		}

		public void SetDataFrom(string value) {	// DataFrom
			DataFrom = value;
		}

		public string GetDataTo() {			// DataTo
			return DataTo;
		}

		public void SetDataTo(string value) {	// DataTo
			DataTo = value;
		}

		public string GetPgpProvider() {			// PGPProvider
			return pgp.StatusText();
		}

		public void SetPgpProvider(string value) {	// PGPProvider
			pgp.StatusText(value);
		}

		public void SetPgpKeyFile(string value) {
			pgp.SetProviderName(value);
		}

		public string GetVersion() {			// GISBVersion
			return Version;
		}

		public void SetVersion(string value) {	// GISBVersion
			Version = value;
		}

		public EdiFile GetEdiData() {			// GISBData
			return EdiData;
		}

		public void SetEdiData(EdiFile value) {		// GISBData
			EdiData = value;
		}

		/// <summary>
		/// Copies length bytes starting at offset into a new array before handing it to
		/// EdiData.SetData. A range that runs past the end of data makes Array.Copy throw.
		/// </summary>
		public void AppendEdiData(byte[] data, int offset, int length) {		// GISBData
			byte[] chunk = new byte[length];
			Array.Copy(data, offset, chunk, 0, length);
			EdiData.SetData(chunk);
		}

		public bool GetEncrypted() {	// Encrypt
			return Encrypted;
		}

		public void SetEncrypted(bool value) {	// Encrypt
			Encrypted = value;
		}

		public bool GetSigned() {	// Sign
			return Signed;
		}

		public void SetSigned(bool value) {	// Sign
			Signed = value;
		}

		public string GetLogDirectory() {			// LogDirectory
			return LogFile.GetLogFilePath();
		}

		public string GetLogFilePattern() {			// LogDirectory
			return LogFile.GetDirectoryTemplate();
		}

		public void SetLogFilePattern(string value) {	// LogDirectory
			LogFile.SetDirectoryTemplate(value);
		}

		public string GetReference() {
			return Reference;
		}

		public void SetReference(string value) {
			Reference = value;
		}

		public string GetSecuritySelection() {			// SecuritySelection
			return SecuritySelection;
		}

		public void SetSecuritySelection(string value) {	// SecuritySelection
			SecuritySelection = value;
		}

		public string GetReceiptTo() {			// ReceiptTo
			return ReceiptTo;
		}

		public void SetReceiptTo(string value) {	// ReceiptTo
			ReceiptTo = value;
		}

		public string GetReceiptReportType() {			// ReportType
			return ReceiptReportType;
		}

		public void SetReceiptReportType(string value) {	// ReportType
			ReceiptReportType = value;
		}

		public string GetTransactionId() {			// TransactionId;
			return TransactionId;
		}

		public string GetReceiptContentType() {			// ResponseContentType
			return ReceiptContentType;
		}

		public byte[] GetResponseBody() {			// ResponseData
			return ResponseBody;
		}

		public string GetResponseHeaders() {			// ResponseHeaders
			return ResponseHeaders;
		}

		public string GetRequestStatus() {			// Status
			return RequestStatus;
		}

		public string GetSubject() {
			return Subject;
		}

		public void SetSubject(string value) {
			Subject = value;
		}

		public ObjectList GetCustomHeaders() {			// AdditionalParts
			return customHeaders;
		}

		public void SetCustomHeaders(ObjectList value) {	// AdditionalParts;
			customHeaders = value;
		}

		public string GetLogFilename() {			// LogFilename
			return LogFile.GetFileNameTemplate();
		}

		public void SetLogFilename(string value) {	// LogFilename
			LogFile.SetFileNameTemplate(value);
		}

		public int GetLogLevel() {				// LogLevel
			return pgp.CompressionLevel();
		}

		public void SetLogLevel(int value) {		// LogLevel
			pgp.CompressionLevel(value);
		}

		public byte[] GetPgpEncryptionKey() {			// PGPKey
			return pgp.Certificate();
		}

		public void SetPgpEncryptionKey(byte[] value) {	// PGPKey
			pgp.Certificate(value);
		}

		public byte[] GetPgpSigningKey() {			// PGPSignerKey
			return pgp.PrivateKey();
		}

		public void SetPgpSigningKey(byte[] value) {	// PGPSignerKey
			pgp.PrivateKey(value);
		}

		public void AddPgpKey(string name, string value) {
			pgp.SetPgpParameter(name, value);
		}

		
		public override void OnConnected(int statusCode, string description) {
			if (events != null)
				events.FireConnected(statusCode, description);
		}

		public override void OnDisconnected(int statusCode, string description) {
			if (events != null)
				events.FireDisconnected(statusCode, description);
		}

		public override void ReportAddress(int errorCode, string description) {
			if (events != null)
				events.FireError(errorCode, description);
		}

		public override void OnHeader(string field, string value) {	// Event
			if (events != null)
				events.FireHeader(field, value);
		}
		
		public override void FireSSLStatus(string message) {
			if (events != null)
				events.FireSSLStatus(message);
		}
		
		public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (events != null)
				events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}


		/// <summary>
		/// The base handler runs first. At phase 0, the _5id bytes are written after a BEGIN
		/// REQUEST marker and copied to requestCapture. Write failures are swallowed so that
		/// logging cannot abort the request.
		/// </summary>
		public override void OnRequestPhase(int phase) {
			base.OnRequestPhase(phase);

			if (phase == 0) {
				try {
					if (IsLogEnabled(LogStatus)) {
						LogFile.WriteString(".log", "---BEGIN REQUEST---\r\n");
						LogFile.WriteBytes(".log", _5id);
					}

					if (requestCapture != null) {
						requestCapture._NO(_5id);
					}
				} catch (Exception) {
				}
			}
		}
	
		public override void OnResponsePhase(int phase) {
			// Nothing is logged unless status logging is on.
			if (!IsLogEnabled(LogStatus))
				return;

			try {
				// Phase 0 closes the request section and opens the response section. Any other
				// phase writes the full response only when extractResponse is set, because
				// otherwise OnData has already streamed it.
				if (phase == 0) {
					LogFile.WriteString(".log", "\r\n---END REQUEST---\r\n---BEGIN RESPONSE---\r\n");
				} else if (extractResponse) {
					LogFile.WriteString(".log", _oud());
					LogFile.WriteString(".log", _yNb);
					LogFile.WriteString(".log", _T7d());
					LogFile.WriteString(".log", _yNb);
					LogFile.WriteBytes(".log", _UfA());
				}
			} catch (Exception) {
			}
		}

		public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (events != null)
				events.FireTransfer(direction, bytesTransferred, percentDone, text);
		}

		/// <summary>
		/// Each chunk goes to responseCapture and, when extractResponse is off and status logging
		/// is on, to .log. In both places, endOfLine appends _IPC() after the chunk. The base
		/// handler always runs last.
		/// </summary>
		public override void OnData(byte[] data, bool endOfLine) {
			if (responseCapture != null) {
				responseCapture._NO(data);
			
				if (endOfLine) {
					responseCapture._NO(_IPC());
				}
			}
			
			if (!extractResponse && IsLogEnabled(LogStatus)) {
				try {
					LogFile.WriteBytes(".log", data);
				
					if (endOfLine) {
						LogFile.WriteBytes(".log", _IPC());
					}
				} catch (Exception) {
				}
			}
			
			base.OnData(data, endOfLine);
		}
	
		/// <summary>
		/// Sent bytes are logged as they come, with no end-of-line handling. Write errors are
		/// swallowed, so the base handler still runs.
		/// </summary>
		public override void OnDataSent(int direction, byte[] data) {
			if (requestCapture != null) {
				requestCapture._NO(data);
			}
			
			if (IsLogEnabled(LogStatus)) {
				try {
					LogFile.WriteBytes(".log", data);
				} catch (Exception) {
				}
			}
			
			base.OnDataSent(direction, data);
		}

		public void RaiseLog(string message, byte[] data) {		// FireLog
			if (events != null) {
				events.FireLog(message, data);
			}
		}

		/// <summary>
		/// Unlike the other Report methods, this one also writes to .log. That write is outside any
		/// try block, so a log failure reaches the caller.
		/// </summary>
		public void ReportHost(string message) {
			if (addressReporter != null)
				addressReporter.ReportHost(message);
			
			if (IsLogEnabled(LogStatus)) {
				LogFile.WriteString(".log", message + ProcessorBase._ftA);
			}
		}
		
		public void ReportAddressList(string name, string value, string[] values) {
			if (addressReporter != null)
				addressReporter.ReportAddressList(name, value, values);
		}
		
		public void ReportHostPair(string name, string value) {
			if (addressReporter != null)
				addressReporter.ReportHostPair(name, value);
		}
		
		public void ReportCredentials(string first, string second, string third) {
			if (addressReporter != null)
				addressReporter.ReportCredentials(first, second, third);
		}
		
		public void ReportHostPort(string host, int port) {
			if (addressReporter != null)
				addressReporter.ReportHostPort(host, port);
		}
		
		public void ReportRange(long position, int offset, int length, bool[] flags) {
			if (addressReporter != null)
				addressReporter.ReportRange(position, offset, length, flags);
		}

		/// <summary>
		/// Linear scan of messageHeaderNames using StringUtil._YKe. It returns the first matching
		/// index, which also indexes messageHeaderValues, or -1 when nothing matches.
		/// </summary>
		public int FindHeaderIndex(string name) {
			for (int index=0; index<messageHeaderNames._zNE(); index++) {
				if (StringUtil._YKe(name, (string)messageHeaderNames._dCD(index)))
					return index;
			}
			return -1;
		}

		// Set appropriate http header fields from MessageHeaders
		private void ApplyMessageHeaders() {
			int index;			
			
			if ((index = FindHeaderIndex("Accept")) != -1)
				_Dqb((string)messageHeaderValues._dCD(index));
			
			if ((index = FindHeaderIndex("From")) != -1)
			  _gC((string)messageHeaderValues._dCD(index));
			
			if ((index = FindHeaderIndex("Referer")) != -1)
				_T1E((string)messageHeaderValues._dCD(index));
			
			if ((index = FindHeaderIndex("Pragma")) != -1)
				_MVd((string)messageHeaderValues._dCD(index));
		}


		/// <summary>
		/// Appends TransactionId and returns true only when name matches "TransactionId" under
		/// StringUtil._YKe. Any other name leaves the builder untouched and returns false, so an
		/// override or the caller can handle it.
		/// </summary>
		public virtual bool TryAddTransactionId(TextBuilder builder, string name) {
			if (StringUtil._YKe(name, "TransactionId")) {
				builder._hOb(TransactionId);
			
			} else {
				return false; 
			}
			
			return true;
		}
		
		private void LogTransmissionInfo() {
			// The target line is written only when _V2D() is non-empty; the originator, recipient,
			// signature and encryption lines are always written.
			if (!_V2D().Equals(""))
				LogFile.WriteString(".log", "OUTGOING TRANSMISSION TO " + _V2D() + _yNb);
				
			LogFile.WriteString(".log", "Originator: " + GetDataFrom() + _yNb);
			LogFile.WriteString(".log", "Recipient: " + GetDataTo() + _yNb);
			LogFile.WriteString(".log", "Signature: " + (Signed ? "on" : "off") + _yNb);
			LogFile.WriteString(".log", "Encryption: " + (Encrypted ? "on" : "off") + _yNb);
			
			if (!ReceiptTo.Equals(""))
				LogFile.WriteString(".log", "Receipt Requested to " + ReceiptTo);
		}
		
		private void LogEdiData() {
			LogFile.WriteString(".log", "\r\n---BEGIN EDI DATA---\r\n");
			byte[] data = EdiData.GetData();
			
			// Up to 1,000,000 bytes are written whole. Larger data is cut to its first 10,000
			// bytes plus a note; for example, 2,500,000 bytes logs 10,000 bytes, then "truncated
			// at 10000 bytes. Full length was 2500000 bytes."
			if (data.Length <= 1000000) {
				LogFile.WriteBytes(".log", data);
				
			} else {
				byte[] head = new byte[10000];
				Array.Copy(data, 0, head, 0, head.Length);
				LogFile.WriteBytes(".log", head);
				LogFile.WriteString(".log",  "\r\n\r\nEDI data truncated at " + head.Length + " bytes. Full length was " + data.Length + " bytes.");
			}

			LogFile.WriteString(".log", "\r\n---END EDI DATA---\r\n\r\n");
		}
		
		private void LogSuccess() {
			if (IsLogEnabled(LogStatus)) {
				LogFile.WriteString(".log", "\r\nTransmission was successful.\r\n");
			}
		}
	
		public void ReadEdiFromStream() {	// Generate data from DataFile or String
			try {
				ByteBuffer buffer = new ByteBuffer();
				byte[] chunk = new byte[4096];
				int read = 0;
				// An attached data source is used first; only when there is none is the file named
				// by GetContentId() opened.
				StreamHelper input = EdiData.GetDataSource();
				
				if (input == null)
					input = new FileInputStream(EdiData.GetContentId());

				// Reads in 4096-byte chunks until _SKE returns zero or less, then hands everything
				// to EdiData in a single SetData call.
				while ((read = input._SKE(chunk)) > 0) {
					buffer._kJb(chunk, 0, read);
				}
				
				EdiData.SetData(buffer._B6C());
				
				// A stream opened here, meaning there was no data source, is always closed; a
				// caller-supplied source is closed only when _Nt is set.
				if (EdiData.GetDataSource() == null || _Nt)
					input._lH();

			} catch (System.IO.IOException ex) {
				// An IOException becomes EngineException 751 carrying EngineException._jNc(ex).
				throw new EngineException(751, EngineException._jNc(ex));
			}
		}
		
		private void AddFormField(string name, string value) {
			formNames.Add(name);
			formValues.Add(value);
		}

		private void PreparePayload() {
			// Content type choice: a non-empty contentType wins, then "application/edi-x12" for
			// X12 data, otherwise application/octet-stream.
			string payloadType = "application/octet-stream";
			
			if (contentType.Length > 0) {
				payloadType = contentType;
			} else if (EdiData.GetContentType().Equals("X12")) {
				payloadType = "application/edi-x12";
			}

			pgp.Data(EdiData.GetData());
			pgp.ContentType("Content-Type: " + payloadType + _yNb);

			// Example: with Version "1.6", both flags set and combineSignAndEncrypt false, the
			// calls are SignContent(true) then EncryptContent(true, false). With Version "1.4" and
			// both flags set, there is a single EncryptContent(false, true) and the method
			// returns.
			if (Signed && Encrypted) {
				if (combineSignAndEncrypt || Version.Equals("1.4")) {
					pgp.EncryptContent(!Version.Equals("1.4"), true);
					return;
				}
			}

			if (Signed) {
				pgp.SignContent(!Version.Equals("1.4"));
			}

			if (Encrypted) {
				pgp.EncryptContent(!Version.Equals("1.4"), false);
			}
		}

		private void BuildMultipart() {  // Do the multipart format and process PGP
			// A fresh builder is made per call; the two boundary and header-folding flags from
			// ConfigAttribute are applied to it before any part is added.
			RequestContextBase builder = new RequestContextBase(null, new object());

			builder._BfE(false);
			builder._2gc(dontQuoteBoundary);
			builder._DdD(dontFoldHeaders);

			formNames = new ObjectList();
			formValues = new ObjectList();
			// Fields that go before the data part: from, to, version (not for "1.4"), the two
			// receipt fields (not for "1.4", and only when ReceiptTo is set), then input-format.
			// With "1.4", only from, to and input-format are sent here.
			AddFormField("from", DataFrom);
			AddFormField("to", DataTo);

			if (!Version.Equals("1.4")) {
				AddFormField("version", Version);
			}

			if (!Version.Equals("1.4") && !ReceiptTo.Equals("")) {
				AddFormField("receipt-disposition-to", ReceiptTo);
				AddFormField("receipt-report-type", ReceiptReportType);
			}

			AddFormField("input-format", EdiData.GetContentType());

			int count = formNames._zNE();

			for (int i=0; i<count; i++) {
				string header = "Content-Disposition: form-data; name=\"" + (string)formNames._ikd(i) + "\"\r\n";
				byte[] value = StringUtil._D3E((string)formValues._ikd(i));
				ContentTypeParser part = new ContentTypeParser(header, 0, value);
				builder._cYe()._DOD(part);
			}

			// The lists are cleared so the second batch below holds only the fields that follow
			// the data part.
			formNames.Clear();
			formValues.Clear();

			// Must run before the data part is built, because that part uses pgp.Data() and
			// pgp.ContentType() as PreparePayload leaves them.
			PreparePayload();

			string fileName = EdiData.GetFileName();
			// An empty EdiData file name is sent as "edi.dat".
			string dataHeader = "Content-Disposition: form-data; name=\"input-data\"; filename=\"" + ((fileName.Length>0) ? fileName : "edi.dat")
				+ "\"\r\n" + (pgp.ContentType());

			byte[] payload = pgp.Data();
			ContentTypeParser dataPart = new ContentTypeParser(dataHeader, 0, payload);
			builder._cYe()._DOD(dataPart);

			// These fields come after input-data in the body. receipt-security-selection is added
			// only when the version is not "1.4", ReceiptTo is set and SecuritySelection is
			// non-empty; each custom header follows in list order.
			if (!Version.Equals("1.4") && !ReceiptTo.Equals("") && SecuritySelection.Length > 0) {
				AddFormField("receipt-security-selection", SecuritySelection);
			}
			
			for (int i=0; i<customHeaders._zNE(); i++) {
				MimeHeaderEntry entry = (MimeHeaderEntry)customHeaders._dCD(i);
				AddFormField(entry.GetName(), entry.GetValue());
			}
			
			count = formNames._zNE();

			for (int i=0; i<count; i++) {
				string header = "Content-Disposition: form-data; name=\"" + (string)formNames._ikd(i) + "\"\r\n";
				byte[] value = StringUtil._D3E((string)formValues._ikd(i));
				ContentTypeParser part = new ContentTypeParser(header, 0, value);
				builder._cYe()._DOD(part);
			}

			// _NGB() is called before the body is read with _5BC(). The boundary from _UQC() then
			// goes into the request Content-Type, quoted unless dontQuoteBoundary is set.
			builder._NGB();
			PostBody = builder._5BC();

			if (dontQuoteBoundary) {		// list as unquoted Content-Type parameter
				_bWb("Content-Type: multipart/form-data; boundary=" + builder._UQC());
			} else {		// list as quoted Content-Type parameter
				_bWb("Content-Type: multipart/form-data; boundary=\"" + builder._UQC() + "\"");
			}
		}

		public void PrepareForPost() {  // Post base
			// A non-empty directory pattern creates the log file for this transmission; otherwise
			// the log path is reset. This runs before validation, so the log is set up even when
			// the checks below throw.
			if (!GetLogFilePattern().Equals("")) {
				LogFile.CreateLogFile();

			} else {
				LogFile.ResetLogFilePath();
			}

			// Both addresses are required; each missing one raises EngineException 651.
			if (DataFrom.Equals("")) {
				throw new EngineException(651, "You must set DataFrom before posting.");
			}

			if (DataTo.Equals("")) {
					throw new EngineException(651, "You must set DataTo before posting.");
			}

			// Empty data is first loaded from the data source or the content-id file, if either is
			// set; the length is then checked again.
			if (EdiData.GetData().Length == 0) {
				if (EdiData.GetDataSource() != null || !EdiData.GetContentId().Equals("")) {
					ReadEdiFromStream();
				}
			}

			if (EdiData.GetData().Length == 0) {
				throw new EngineException(651, "You must set GISBData before posting.");
			}
	
			if (IsLogEnabled(LogPayload) && (EdiData.GetData().Length > 0)) {
				LogFile.WriteBytes(".dat", EdiData.GetData());
			}

			// _Mud is given null here and PostBody only later in Post, so PostToFile never passes
			// the body to it.
			_Mud(null);
			_oyb(0);

			ApplyMessageHeaders();
			
			if (IsLogEnabled(LogStatus)) {
				LogTransmissionInfo();
				LogFile.WriteString(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
			}

			// When status logging is on, the PGP step is bracketed by BEGIN/END markers and then
			// the EDI data is dumped through LogEdiData.
			BuildMultipart();   // Do the multipart format and process PGP

			if (IsLogEnabled(LogStatus)) {
				LogFile.WriteString(".log", "\r\n---END PROCESS OPENPGP---\r\n\r\n");
				LogEdiData();
			}
		} // PrepareForPost
	

		/// <summary>
		/// The key is searched case-insensitively, and the value ends at the next '*'. Example: in
		/// "request-status=ok*trans-id=123*", the name "trans-id" gives start 18 and end 30, so
		/// StringUtil._hyB gets 27 and 30 on the original text. A missing key or a missing '*'
		/// returns "".
		/// </summary>
		private string GetReportValue(string text, string name) {
			string lowerText = text.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			int start = lowerText.IndexOf(name.ToLower(System.Globalization.CultureInfo.InvariantCulture) + "=", StringComparison.Ordinal);

			if (start == -1) {
				return "";
			}

			int end = lowerText.IndexOf("*", start, StringComparison.Ordinal);

			if (end == -1) {
				return "";
			}

			return StringUtil._hyB(text, start + 1 + name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Length, end);
		}

		public void ProcessReceipt() { // check signed receipt
			// The loop stops when the separator is absent or at position 0. A chunk that is not
			// Content-Type is dropped from the front and the scan repeats on the rest. If no
			// Content-Type chunk is found, ResponseBody and ResponseHeaders stay unchanged.
			if (contentTypeInReceiptPayload) {
				ByteBuffer buffer = new ByteBuffer(ResponseBody);
				int separator = buffer._AeD(ProcessorBase._E2b);

				while (separator > 0) {
					string header = buffer._STC(0, separator);
					string name = HeaderEncoder2._71C(header);
					name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);

					if (name.Equals("content-type")) {
						string value = HeaderEncoder2._EFD(HeaderEncoder2._woc(header));
						ObjectList headerList = new ObjectList();

						// ResponseHeaders is parsed into a list so its content-type entry can be
						// replaced, or added when missing, before the list is serialized back.
						HeaderEncoder2._tkE(headerList, ResponseHeaders);

						KeyValueText entry = HeaderEncoder2._fze(headerList, "content-type");

						if (entry != null) {
							entry.SetValue(value);
						} else {
							headerList.Add(new KeyValueText(name, value));
						}

						ResponseHeaders = HeaderEncoder2._UuE(headerList);

						ResponseBody = buffer._lsB(separator + ProcessorBase._E2b.Length);
						break;
					}

					buffer = new ByteBuffer(buffer._lsB(separator + ProcessorBase._E2b.Length));
					separator = buffer._AeD(ProcessorBase._E2b);
				}
			}

			string contentHeaders = ResponseHeaders;
			string lowerHeaders = ResponseHeaders.ToLower(System.Globalization.CultureInfo.InvariantCulture);

			// A multipart/signed receipt must name pgp-signature, or it fails with 733. After a
			// successful verification, the body and headers become what the PgpMessage returns.
			if (lowerHeaders.IndexOf("multipart/signed", StringComparison.Ordinal) != -1) {

				if (lowerHeaders.IndexOf("pgp-signature", StringComparison.Ordinal) == -1) {
					string message = "The receipt was signed with a protocol other than PGP.";
					throw new EngineException(733, message);
				}

				ReceiptContentType = "application/pgp-signature";
				pgp.Data(ResponseBody);
				pgp.ContentType(ResponseHeaders);

				try {
					if (IsLogEnabled(LogStatus)) {
						LogFile.WriteString(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
					}

					if (!pgp.VerifySignature()) {
						throw new EngineException(732, "The signature could not be validated.");
					}
				} finally {
					if (IsLogEnabled(LogStatus)) {
						LogFile.WriteString(".log", "\r\n---END PROCESS OPENPGP---\r\n");
					}
				}

				ResponseBody = pgp.Data();

				lowerHeaders = pgp.ContentType().ToLower(System.Globalization.CultureInfo.InvariantCulture);
				contentHeaders = pgp.ContentType();
			} else if (!ReceiptTo.Equals("") && !SecuritySelection.Equals("")) {	// signed receipt was requested, but none returned
				throw new EngineException(0, "A signed receipt was requested, but not provided.");
			}


			// The text is taken before ResponseBody is rebuilt as the content headers followed by
			// the body, so the status parsing below sees only the body.
			string body = StringUtil._X1e(ResponseBody);
			byte[] fullReceipt = new ByteBuffer()._NO(StringUtil._D3E(contentHeaders))._NO(ResponseBody)._B6C();
			ResponseBody = fullReceipt;
				
			RequestStatus = GetReportValue(body, "request-status");
			TransactionId = GetReportValue(body, "trans-id");

			// A missing request-status leaves RequestStatus empty, which fails too; only "ok", in
			// any case, passes.
			if (!RequestStatus.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("ok")) {
				throw new EngineException(662, "Bad request status reported by server: " + RequestStatus);
			}
		} // ProcessReceipt

		public void Post() { // Post HTTP
			PrepareForPost();

			try {
				// _Mud receives the finished body before _ioD is called with _V2D().
				_Mud(PostBody);

				if (IsLogEnabled(LogRequest)) {
					LogFile.WriteBytes(".req", _GzE("POST"));
					LogFile.WriteBytes(".req", PostBody);
				}

				try {
					_ioD(_V2D());
				} finally {
					// This runs even when the send throws, so a failed request still leaves the
					// response headers and body for the caller and for the .receipt log.
					ResponseHeaders = _T7d();
					ResponseBody = _UfA();
							
					if (!StringUtil._DRA(ResponseHeaders) || (ResponseBody != null && ResponseBody.Length > 0)) {
						if (IsLogEnabled(LogReceipt)) {
							LogFile.WriteString(".receipt", _oud());
							LogFile.WriteString(".receipt", "\r\n\r\n");
							LogFile.WriteString(".receipt", ResponseHeaders);
							LogFile.WriteString(".receipt", _yNb);
							LogFile.WriteBytes(".receipt", ResponseBody);
						}
					}
				}

				if (IsLogEnabled(LogStatus)) {
					LogFile.WriteString(".log", "\r\n---END RESPONSE---\r\n");
				}

				// Runs only after a send that did not throw.
				ProcessReceipt(); // check signed receipt
				LogSuccess();
			} catch (EngineException ex) {
				ErrorLog = ErrorLog + "[GISBSender] ERROR: " + ex._WZD() + _yNb;

				if (IsLogEnabled(LogStatus)) {
					LogFile.WriteString(".log", "\r\n\r\nFAILURE: " + ex._WZD() + _yNb);
				}

				if (IsLogEnabled(LogErrors)) {
					LogFile.WriteString(".err", "FAILURE: " + ex._WZD() + _yNb);
				}

				throw ex;
			}
		} // Post


		private void PostToFile(string fileName) { // HTTP PostToFile
			PrepareForPost();
			FileOutputStream output = null;

			try {
				output = new FileOutputStream(new FilePath(fileName));
				
				// With includeHeaders, the request headers are written to the file ahead of the
				// body; otherwise they are kept in messageHeaders for the MessageHeaders config
				// key.
				if (includeHeaders) {
					output._Pxd(_GzE("POST"));
				} else {
					messageHeaders = _2PA("POST");
				}
				
				output._qZd(PostBody, 0, PostBody.Length);
			} catch (Exception ex) {
				ErrorLog = ErrorLog + "[GISBSender] ERROR: " + EngineException._jNc(ex) + _yNb;

				if (IsLogEnabled(LogStatus)) {
					LogFile.WriteString(".log", "\r\n\r\nFAILURE: " + EngineException._jNc(ex) + _yNb);
				}

				if (IsLogEnabled(LogErrors)) {
					LogFile.WriteString(".err", "FAILURE: " + EngineException._jNc(ex) + _yNb);
				}

				throw new EngineException(1224, EngineException._jNc(ex));
			} finally {
				// An IOException during close is ignored so that it does not hide the result of
				// the write.
				try {
					if (output != null)
						output._lH();
				} catch (System.IO.IOException) {
				}
			}
		} // PostToFile


		private void LoadReceiptFile (string fileName) { // HTTP open Receipt file
			StreamHelper input = null;
			ByteBuffer buffer = new ByteBuffer();
			int separator;

			try {
				input = new FileInputStream(fileName);
				byte[] chunk = new byte[4096];

				int read = input._SKE(chunk);

				while (read > 0) {
					buffer._kJb(chunk, 0, read);
					read = input._SKE(chunk);
				}
			} catch (EngineException ex) {
				throw ex;
			} catch (Exception ex) {
				throw new EngineException(_6bc, "Failed to process Receipt file (" + EngineException._jNc(ex) + ")."); 
			} finally {
				if (input != null) {
					try {
						// close file		
						input._lH();
						input = null;
					} catch (Exception) {}
				}
			}

			// Everything before the first separator becomes ResponseHeaders and everything after
			// it becomes ResponseBody; a separator at position 0 gives empty headers.
			separator = buffer._AeD(ProcessorBase._E2b);

			if (separator >= 0) {
				ResponseHeaders = StringUtil._YEf(buffer._9YE(0, separator));
				ResponseBody = buffer._lsB(separator + ProcessorBase._E2b.Length);
			} else {
				throw new EngineException(_6bc, "Cannot find headers separator(CRLFCRLF) of Receipt file.");
			}
		} // LoadReceiptFile


		// Fields
		private static string LogAll = "all";
		/// <summary>
		/// Option names are matched as substrings of logOptions by IsLogEnabled.
		/// </summary>
		private static string LogStatus = "status";
		private static string LogErrors = "errors";
		private static string LogRequest = "request";
		private static string LogPayload = "payload";
		private static string LogReceipt = "receipt";

		/// <summary>
		/// Being non-empty by default is what lets ProcessReceipt demand a signed receipt whenever
		/// ReceiptTo is set.
		/// </summary>
		public const string DefaultSecuritySelection = "signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5";
		public const string DefaultReceiptReportType = "gisb-acknowledgement-receipt";
		/// <summary>
		/// Any Version other than exactly "1.4" takes the other path: the version and receipt
		/// fields are sent, and the sign and encrypt calls get true as their first argument.
		/// </summary>
		private const string DefaultVersion = "1.6";

		public bool Signed;			// signing
		public bool Encrypted;			// encryption
		protected internal LogFileTarget LogFile;

		private bool dontQuoteBoundary;			// DontQuoteBoundary
		private bool allowBlankLineBeforeHeaders;			// AllowBlankLineBeforeHeaders
		private bool dontFoldHeaders;			// DontFoldHeaders
		/// <summary>
		/// Chooses between streaming the response to .log in OnData and writing it whole in
		/// OnResponsePhase.
		/// </summary>
		private bool extractResponse;
		private PgpMessage pgp;
		private bool contentTypeInReceiptPayload;			// Content-Type in Receipt Payload
		private bool combineSignAndEncrypt; // Encrypt negotiating Signature
		private ISessionLifecycleEvents events;
		private IAddressReporter addressReporter;
		/// <summary>
		/// When non-null, these receive copies of the sent and received bytes; responseCapture also
		/// gets _IPC() after each endOfLine chunk.
		/// </summary>
		private ByteBuffer requestCapture;
		private ByteBuffer responseCapture;

		/// <summary>
		/// Parallel lists: entry i of formNames pairs with entry i of formValues. BuildMultipart
		/// replaces both at its start.
		/// </summary>
		private ObjectList formNames = new ObjectList();
		private ObjectList formValues = new ObjectList();
		/// <summary>
		/// Set by BuildMultipart and then sent by Post or written to a file by PostToFile.
		/// </summary>
		protected internal byte[] PostBody;

		// Properties
		public EdiFile EdiData = new EdiFile(); 	// GISBData
		public string DataFrom = "";			// DataFrom
		public string DataTo = "";			// DataTo
		public string Version = DefaultVersion;		// GISBVersion
		public string ReceiptTo = "";
		public string ReceiptReportType = DefaultReceiptReportType;
		public string SecuritySelection = DefaultSecuritySelection;
		public string Reference = "";
		public string ReceiptContentType = "";			// ResponseContentType
		/// <summary>
		/// After ProcessReceipt, this holds the content headers followed by the receipt body.
		/// </summary>
		public byte[] ResponseBody = ProcessorBase._RGA;	// ResponseData
		public string TransactionId = "";				// TransactionId
		public string RequestStatus = "";				// Status

		// since this class will be inherited
		public string ResponseHeaders = "";			// ResponseHeaders
		private ObjectList customHeaders = new ObjectList();		// AdditionalParts
		private ObjectList messageHeaderNames = new ObjectList();
		/// <summary>
		/// Same index as messageHeaderNames; FindHeaderIndex relies on the two lists staying
		/// aligned.
		/// </summary>
		private ObjectList messageHeaderValues = new ObjectList();		// MessageHeaders
		public string Subject = "";
		/// <summary>
		/// Grows with each failure caught in Post or PostToFile; ClearState leaves it unchanged.
		/// </summary>
		protected internal string ErrorLog = "";		// track errors for inheritors

		private string logOptions = "status,errors";
		private string contentType = "";
		private bool includeHeaders = true;
		/// <summary>
		/// Filled by PostToFile when includeHeaders is false.
		/// </summary>
		private string messageHeaders = "";
	}
}
