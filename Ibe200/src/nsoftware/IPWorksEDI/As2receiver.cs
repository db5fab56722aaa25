/*
 * Wraps an AS2 receiving engine, held in one field, as a designer-friendly component. Every
 * property reads or writes engine state, and every method forwards to one engine call after a
 * one-time license check. Request input goes in through Request, RequestB, SetRequest,
 * SetRequestStream or RequestHeadersString, the work runs through methods such as ReadRequest,
 * ParseRequest, ProcessRequest, CreateMDNReceipt and SendResponse, and results are read back
 * through properties such as EDIData, MDNReceipt and the certificate properties. The public Fire
 * methods build event arguments, raise the matching events, copy handler changes back through
 * one-element arrays and store handler exceptions in the engine. Each Async method runs the same
 * engine call on the thread pool, refuses to start while another is pending, and reports engine
 * failures through its Completed event.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using System.ComponentModel;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    ///   Receives AS2 messages over HTTP, exposes the decrypted and verified EDI data,
    ///   and creates and sends MDN receipts for them.
    /// </summary>
    public class As2receiver : System.ComponentModel.Component, Ibe200.Database.IEdiInfoEvents, Ibe200.Database.IBaseEvents {
        /// <summary>
        /// The engine behind every property and method. It is created only in the string
        /// constructor, which the other two constructors chain to, so each instance owns exactly
        /// one engine. It receives this instance and syncObj, and Dispose releases it.
        /// </summary>
        private Ibe200.Database.As2ReceiverControl obj;
        /// <summary>
        /// Lock object handed to the engine at construction. The SyncRoot property gets and sets
        /// the engine's sync root and never reads this field.
        /// </summary>
        private object syncObj;
        /// <summary>
        /// Runtime license key. When it is null or empty, no key was supplied, and the
        /// RuntimeLicense getter asks LicenseManager and caches the answer here.
        /// </summary>
        private string rtk;
        /// <summary>
        /// Set to true once a license check has run, whether it passed or its LicenseException was
        /// caught. This lets each public method run DoLicenseCheck at most once per instance. It
        /// stays false after the parameterless and context constructors until the first method
        /// call.
        /// </summary>
        private bool rtk_pass;
        /// <summary>
        /// Context given to the context constructor. It is forwarded to the engine as its HTTP
        /// context only when it is non-null.
        /// </summary>
        private Object uiContext;
        private static bool IsAndroid = false;
        private static Assembly UIAssembly;

        /// <summary>
        ///   Creates a new instance of As2receiver.
        /// </summary>
        public As2receiver() : this("") {
        }
        
        /// <summary>
        ///   Creates a new instance of As2receiver with a context object.
        /// </summary>
        public As2receiver(object context) : this("") {
            // This runs after this("") has built the engine, so obj already exists. A null context
            // leaves the engine's HTTP context as the engine set it.
            uiContext = context;
            if (this.uiContext != null) this.obj.SetHttpContext(this.uiContext);
        }

        /// <summary>
        /// Name of the pending Async call, or empty when none is pending. Each Async method throws
        /// InvalidOperationException while this is non-empty, sets it before starting its task and
        /// clears it in the task's finally block.
        /// </summary>
        string asyncMethodName = "";

        /// <summary>
        ///   Creates a new instance of As2receiver with a runtime license.
        /// </summary>
        public As2receiver(string rtk) {
            try {
                this.syncObj = new object();
                this.obj = new Ibe200.Database.As2ReceiverControl(this, this.syncObj);
                
                // The engine starts with empty partner-subject, log-directory, header and log-dir
                // values and PSS off. These back IncomingDirectory, LogDirectory,
                // RequestHeadersString, RestartDirectory and UsePSS, and match their DefaultValue
                // attributes of "" and false.
                Ibe200.Database.As2ReceiverControl w = this.obj;
				w.SetPartnerSubject("");
				w.SetLogDirectory("");
				w.SetHeadersFromText("");
				w.SetLogDir("");
				w.SetUsePss(false);
			}
			catch(Ibe200.Database.EngineException ex) 
			{ 
			   ;
			}

            // A null or empty key defers the check: rtk_pass stays false, so the first later
            // method call runs DoLicenseCheck. For example, new As2receiver("") performs no check
            // until the first call such as ReadRequest. A non-empty key is stored and checked
            // right here.
            if (rtk != null && rtk.Length > 0) {
                this.rtk = rtk;
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
        }

        /// <summary>
        /// Releases the engine. It is called from Dispose(bool) for both values of disposing.
        /// </summary>
        private void MyDispose() {
            obj.Dispose();
        }

        protected override void Dispose(bool disposing) {
            // Engine disposal sits in try so that the base Component disposal in finally still
            // runs if the engine's Dispose throws.
            try {
                MyDispose();
            }
            finally {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Checks rtk through LicenseManager. On LicenseException, the message and a fixed title
        /// are passed to ShowTrialDialog, rtk_pass is set and the exception is not rethrown.
        /// </summary>
        private void DoLicenseCheck() {
            try {
                Ibe200.Database.LicenseManager.CheckLicense(92, typeof(As2receiver), this.rtk);
            } catch (Ibe200.Database.LicenseException ex) {
                string title = "IPWorks EDI 2020 (As2receiver)";
                String err = ex.Message;
                this.ShowTrialDialog(err, title);
                this.rtk_pass = true;
            }
        }

        private void ShowTrialDialog(string error, string title) {
        }

        /// <summary>
        /// 	Runtime license key (derived automatically from the development license).
        /// </summary>
		[DefaultValue("")]
		[Category("AS2Receiver")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
            // Returns the cached key when it is non-empty. Otherwise it asks LicenseManager,
            // stores the answer in rtk even when null, ignores any exception from that call, and
            // maps null to "". Example: rtk is null and GetRuntimeLicense throws, so rtk stays
            // null and the getter returns "".
            get {
                if (rtk != null && rtk.Length > 0) {
                    return rtk;
                }
                try {
                    int r = 0;
                    // r is a ref argument the call requires; its value is not used afterward.
                    rtk = Ibe200.Database.LicenseManager.GetRuntimeLicense( 92, typeof(As2receiver), ref r);
                } catch (System.Exception ex) {        
                }
                if (rtk != null) {
                    return rtk;
                }
                return "";
            }
            // Null and "" leave the key unchanged. "-" first passes the non-empty test and is
            // stored, then is replaced with null, so the next get queries LicenseManager again.
            set {
                if ((value != null) && (value.Length > 0)) {
                    this.rtk = value;
                }
                if (value == "-") this.rtk = null;
            }
        }
        /// <summary>Information about the component. Click to visit the product web page.</summary>
		[DefaultValue("IPWorks EDI 2020 - www.nsoftware.com")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
            // The setter below ignores its value, so this getter always returns the same constant.
            get {
                return "IPWorks EDI 2020 [Build 8162]";
            }
            set {}
        }

        /// <summary>Fired when a Certificate Exchange Messaging (CEM) request is received.</summary>
		[Description("Fired when a Certificate Exchange Messaging (CEM) request is received.")]
		public event OnCEMRequestHandler OnCEMRequest;
        /// <summary>
        /// FireCEMRequest returns at once when nobody subscribes, so no args are built and the
        /// engine charset is not read. Otherwise it fills the args with the engine's current
        /// charset, the request id and the sender id, and raises OnCEMRequest.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireCEMRequest(string requestId, string as2From) {
            if (OnCEMRequest == null) return;
            As2receiverCEMRequestEventArgs e = new As2receiverCEMRequestEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._RequestId = requestId;
            e._As2From = as2From;
            
            try {
                OnCEMRequest(this, e);
            } catch(Exception ex) {
                // A throwing handler is wrapped in an EngineException with code -1 and a message
                // naming the event. It is not rethrown.
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the CEMRequest event handler: " + ex.Message);
				// OnError subscribers hear of the handler failure first, and then the engine
				// stores it through SetEventError.
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>Fired when a Certificate Exchange Messaging (CEM) response is received.</summary>
		[Description("Fired when a Certificate Exchange Messaging (CEM) response is received.")]
		public event OnCEMResponseHandler OnCEMResponse;
        /// <summary>
        /// FireCEMResponse follows the same steps as FireCEMRequest: skip when there are no
        /// subscribers, fill charset, request id and sender, raise the event, and report a handler
        /// exception through OnError and SetEventError.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireCEMResponse(string requestId, string as2From) {
            if (OnCEMResponse == null) return;
            As2receiverCEMResponseEventArgs e = new As2receiverCEMResponseEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._RequestId = requestId;
            e._As2From = as2From;
            
            try {
                OnCEMResponse(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the CEMResponse event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>Fired when processing an incoming message.</summary>
		[Description("Fired when processing an incoming message.")]
		public event OnEDIDataInfoHandler OnEDIDataInfo;
        /// <summary>
        /// duplicate is a one-element array used as an in/out slot. Element 0 seeds e._Duplicate,
        /// the handler may change it, and the value is copied back after the handler runs. The
        /// array must be non-null with at least one element, or the indexing throws before the
        /// handler is called.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireEDIDataInfo(string name, string dataType, bool[] duplicate) {
            // With no subscriber the method returns here, and duplicate[0] keeps the value the
            // caller passed in.
            if (OnEDIDataInfo == null) return;
            As2receiverEDIDataInfoEventArgs e = new As2receiverEDIDataInfoEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._Name = name;
            e._DataType = dataType;
            e._Duplicate = duplicate[0];
            
            try {
                OnEDIDataInfo(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the EDIDataInfo event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
            // This runs after the catch as well, so a change the handler made before it threw
            // still reaches the caller through duplicate[0].
            duplicate[0] = e._Duplicate;
        }

        /// <summary>Information about errors during data delivery.</summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
        /// <summary>
        /// FireError skips ReportEventError in its catch block, because that method raises OnError
        /// itself and would re-enter the handler that just threw. A failing OnError handler is only
        /// stored in the engine through SetEventError.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireError(int errorCode, string description) {
            if (OnError == null) return;
            As2receiverErrorEventArgs e = new As2receiverErrorEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._ErrorCode = errorCode;
            e._Description = description;
            
            try {
                OnError(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>Fired with log information while processing a message.</summary>
		[Description("Fired with log information while processing a message.")]
		public event OnLogHandler OnLog;
        /// <summary>
        /// FireLog fills the args with the log type and the message bytes as passed, along with the
        /// engine charset, then raises OnLog.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireLog(string logType, byte[] logMessage) {
            if (OnLog == null) return;
            As2receiverLogEventArgs e = new As2receiverLogEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._LogType = logType;
            e._LogMessageB = logMessage;
            
            try {
                OnLog(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>Fired for each recipient certificate of the encrypted message.</summary>
		[Description("Fired for each recipient certificate of the encrypted message.")]
		public event OnRecipientInfoHandler OnRecipientInfo;
        /// <summary>
        /// FireRecipientInfo passes the issuer, serial number, subject key identifier and
        /// encryption algorithm strings to OnRecipientInfo unchanged. A handler exception is
        /// reported the same way as in the other Fire methods.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireRecipientInfo(string issuer, string serialNumber, string subjectKeyIdentifier, string encryptionAlgorithm) {
            if (OnRecipientInfo == null) return;
            As2receiverRecipientInfoEventArgs e = new As2receiverRecipientInfoEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._Issuer = issuer;
            e._SerialNumber = serialNumber;
            e._SubjectKeyIdentifier = subjectKeyIdentifier;
            e._EncryptionAlgorithm = encryptionAlgorithm;
            
            try {
                OnRecipientInfo(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the RecipientInfo event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>Fired during verification of the signed message.</summary>
		[Description("Fired during verification of the signed message.")]
		public event OnSignerCertInfoHandler OnSignerCertInfo;
        /// <summary>
        /// FireSignerCertInfo passes the issuer, serial number, subject key identifier and the
        /// encoded certificate bytes to OnSignerCertInfo.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSignerCertInfo(string issuer, string serialNumber, string subjectKeyIdentifier, byte[] certEncoded) {
            if (OnSignerCertInfo == null) return;
            As2receiverSignerCertInfoEventArgs e = new As2receiverSignerCertInfoEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._Issuer = issuer;
            e._SerialNumber = serialNumber;
            e._SubjectKeyIdentifier = subjectKeyIdentifier;
            e._CertEncodedB = certEncoded;
            
            try {
                OnSignerCertInfo(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the SignerCertInfo event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>For asynchronous HTTPS MDNs, fired after the server presents its certificate.</summary>
		[Description("For asynchronous HTTPS MDNs, fired after the server presents its certificate.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
        /// <summary>
        /// accept is a one-element in/out slot, like duplicate in FireEDIDataInfo. Element 0 seeds
        /// e._Accept, the handler can change it, and the result is written back once the handler
        /// returns. The array needs at least one element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
            if (OnSSLServerAuthentication == null) return;
            As2receiverSSLServerAuthenticationEventArgs e = new As2receiverSSLServerAuthenticationEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._CertEncodedB = certEncoded;
            e._CertSubject = certSubject;
            e._CertIssuer = certIssuer;
            e._Status = status;
            e._Accept = accept[0];
            
            try {
                OnSSLServerAuthentication(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
            // The handler's choice is copied back even when the handler threw. When there is no
            // subscriber, accept[0] is left as passed.
            accept[0] = e._Accept;
        }

        /// <summary>Shows the progress of the secure connection.</summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
        /// <summary>
        /// FireSSLStatus passes one status message string to OnSSLStatus, together with the engine
        /// charset.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FireSSLStatus(string message) {
            if (OnSSLStatus == null) return;
            As2receiverSSLStatusEventArgs e = new As2receiverSSLStatusEventArgs();
            Ibe200.Database.As2ReceiverControl w = this.obj;
            e.Charset = w.GetCharset();
            e._Message = message;
            
            try {
                OnSSLStatus(this, e);
            } catch(Exception ex) {
                Ibe200.Database.EngineException ex2 = new Ibe200.Database.EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
				this.ReportEventError(ex2);
                this.obj.SetEventError(ex2);
            }
        }

        /// <summary>
        /// Turns an EngineException into error args carrying its code and description, and raises
        /// OnError directly. It does nothing when OnError has no subscriber.
        /// </summary>
        private void ReportEventError(Ibe200.Database.EngineException ce) {
            if (OnError == null) return;
            As2receiverErrorEventArgs e = new As2receiverErrorEventArgs();
            e._ErrorCode = ce.GetCode();
            e._Description = ce.GetDescription();
            OnError(this, e);
        }

        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnAckRequestCompletedHandler AckRequestCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnCreateMDNReceiptCompletedHandler CreateMDNReceiptCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnParseRequestCompletedHandler ParseRequestCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnProcessRequestCompletedHandler ProcessRequestCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnProcessRestartRequestCompletedHandler ProcessRestartRequestCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnReadRequestCompletedHandler ReadRequestCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnSendAsyncMDNCompletedHandler SendAsyncMDNCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnSendResponseCompletedHandler SendResponseCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnSetRequestStreamCompletedHandler SetRequestStreamCompleted;
        /// <summary>
        ///   Fired when an asynchronous request completes.
        /// </summary>
        public event OnSetTPInfoCompletedHandler SetTPInfoCompleted;

        /// <summary>
        ///   Gets or sets an object that can be used to synchronize access to this component.
        /// </summary>
        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public object SyncRoot {
            // Both get and set go straight to the engine.
            get { return this.obj.GetSyncRoot(); }
            set { this.obj.SetSyncRoot(value); }
        }


        /// <summary>
		///   The AS2 Identifier of the sending system.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The AS2 Identifier of the sending system.")]
		[DefaultValue("")]
		public string AS2From
		{
			// Read-only. As in every property here, an EngineException from the engine is rethrown
			// as IPWorksEDIAs2receiverException, so callers handle a single exception type. Other
			// exception types pass through unchanged.
			get {
				try {
					return this.obj.GetAs2From();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The AS2 Identifier of the receiving system.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The AS2 Identifier of the receiving system.")]
		[DefaultValue("")]
		public string AS2To
		{
			// AS2To is read-only and is taken from the engine's GetAs2To.
			get {
				try {
					return this.obj.GetAs2To();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   Collection of files attached to the current message.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("Collection of files attached to the current message.")]
		public EDIAttachmentList Attachments
		{
			// Each read builds a new EDIAttachmentList over the engine's attachment data, so two
			// reads give two distinct list objects. The second argument here is true, while
			// CEMDetails and RequestHeaders pass false.
			get {
				try {
					return new EDIAttachmentList(this.obj.GetAttachments(),true);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   A collection of Certificate Exchange Messaging (CEM) details.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("A collection of Certificate Exchange Messaging (CEM) details.")]
		public CEMDetailList CEMDetails
		{
			// CEMDetails wraps the engine's GetRecipients collection in a new CEMDetailList on
			// every read.
			get {
				try {
					return new CEMDetailList(this.obj.GetRecipients(), false);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		///   The decryption and receipt signing certificate.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The decryption and receipt signing certificate.")]
		public Certificate Certificate
		{
			// A null handle from the engine reads as null. Any other handle is wrapped in a new
			// Certificate on each read.
			get {
				try {
					Ibe200.Database.CertificateHandle tmp = this.obj.GetSigningCert();
					return tmp == null ? null : new Certificate(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			// Setting null clears the engine's signing certificate. Any other value is unwrapped
			// to its handle before it is handed over.
			set {
				try {
					this.obj.SetSigningCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		/// Following the designer's ShouldSerialize naming convention, Certificate is persisted
		/// only when non-null. The check reads the property and so goes through the engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() { return this.Certificate != null; }
		/// <summary>
		///   The compression format used on the incoming message.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The compression format used on the incoming message.")]
		[DefaultValue(As2receiverCompressionFormats.cfNone)]
		public As2receiverCompressionFormats CompressionFormat
		{
			// The engine's integer is cast to the enum without a range check. An integer that
			// matches no member comes through as a bare numeric enum value.
			get {
				try {
					return (As2receiverCompressionFormats)(this.obj.GetCompressionType());
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The EDI data sent in Request .
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The EDI data sent in Request .")]
		public EDIData EDIData
		{
			get {
				try {
					// EDIData wraps the engine's GetSettingsStore part and is null when the engine
					// has none. It has no setter.
					Ibe200.Database.MimePart2 tmp = this.obj.GetSettingsStore();
					return tmp == null ? null : new EDIData(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		/// Always returns false, so the designer never persists EDIData.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeEDIData() { return false; }
		/// <summary>
		///   A set of properties related to firewall access.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall
		{
			get {
				try {
					// Firewall follows the same null-to-null wrapping as the certificate
					// properties, using the engine's proxy configuration handle.
					Ibe200.Database.FirewallHandle tmp = this.obj.GetProxyConfig();
					return tmp == null ? null : new Firewall(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			// Null clears the engine's proxy configuration. Any other value is unwrapped to its
			// handle.
			set {
				try {
					obj.SetProxyConfig((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }
		/// <summary>
		///   The directory to be used to store incoming messages.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The directory to be used to store incoming messages.")]
		[DefaultValue("")]
		public string IncomingDirectory
		{
			// IncomingDirectory is backed by the engine's PartnerSubject pair, which the
			// constructor set to "".
			get {
				try {
					return this.obj.GetPartnerSubject();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetPartnerSubject(value);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost
		{
			// LocalHost reads and writes through the engine's GetPassword and SetPassword pair.
			get {
				try {
					return this.obj.GetPassword();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetPassword(value);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The path to a directory for logging.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The path to a directory for logging.")]
		[DefaultValue("")]
		public string LogDirectory
		{
			// The getter calls the engine's GetLogFileText, while the setter at 614 calls
			// SetLogDirectory. The two accessors use differently named engine members.
			get {
				try {
					return this.obj.GetLogFileText();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetLogDirectory(value);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The log file written. 
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The log file written.")]
		[DefaultValue("")]
		public string LogFile
		{
			// LogFile is read-only and is taken from the engine's GetLogText.
			get {
				try {
					return this.obj.GetLogText();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The MDN-based receipt generated by the component.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The MDN-based receipt generated by the component.")]
		public MDNReceipt MDNReceipt
		{
			// MDNReceipt uses the same null handling as the certificate properties: a null engine
			// receipt reads as null, and each read wraps the receipt in a new object.
			get {
				try {
					Ibe200.Database.MdnMessage tmp = this.obj.GetReceipt();
					return tmp == null ? null : new MDNReceipt(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			// Setting null clears the engine's receipt. Any other value is unwrapped before it is
			// stored.
			set {
				try {
					this.obj.SetReceipt((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeMDNReceipt() { return this.MDNReceipt != null; }
		/// <summary>
		///   The recipient for the Message Disposition Notification (MDN).
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The recipient for the Message Disposition Notification (MDN).")]
		[DefaultValue("")]
		public string MDNTo
		{
			// MDNTo is read-only and comes from the engine's GetSmtpSubjectPlaceholder.
			get {
				try {
					return this.obj.GetSmtpSubjectPlaceholder();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The message ID of the incoming message.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The message ID of the incoming message.")]
		[DefaultValue("")]
		public string MessageId
		{
			// MessageId is read-only and comes from the engine's GetMessageIdHeader.
			get {
				try {
					return this.obj.GetMessageIdHeader();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   A URL indicating how the receipt is to be delivered.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("A URL indicating how the receipt is to be delivered.")]
		[DefaultValue("")]
		public string ReceiptDeliveryOption
		{
			// ReceiptDeliveryOption is read-only and comes from the engine.
			get {
				try {
					return this.obj.GetReceiptDeliveryOption();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The HTTP request to be processed.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The HTTP request to be processed.")]
		public byte[] RequestB
		{
			// The request bytes live in the engine's response-body slot. RequestB, Request and
			// SetRequest all read or write that same slot, so setting any one of them replaces
			// what the others show.
			get {
				try {
					return this.obj.GetResponseBody();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					// The setter stores a clone, so later edits to the caller's array do not
					// change the stored request. Null is passed through as null.
					this.obj.SetResponseBody((value == null) ? null : (byte[])value.Clone());
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The HTTP request to be processed.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The HTTP request to be processed.")]
		[DefaultValue("")]
		public string Request
		{
			// The string view decodes the stored bytes with the engine's current charset, and the
			// setter at 766 encodes with that same charset. A string round-trips unchanged only if
			// that charset can represent its characters.
			get {
				try {
					return Core.TextConverter.BytesToString(this.obj.GetResponseBody(), obj.GetCharset());
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetResponseBody(Core.TextConverter.StringToBytes(value, obj.GetCharset()));
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		/// SetRequest passes value, offset and length to StringUtil.CopyRange and stores the result
		/// as the request body. Unlike the other methods here, it does not run the license check.
		/// </summary>
		public void SetRequest(byte[] value, int offset, int length) {
			try {
				this.obj.SetResponseBody( Ibe200.Database.StringUtil.CopyRange(value, offset, length) );
			}
			catch (Ibe200.Database.EngineException ex) { 
				throw new IPWorksEDIAs2receiverException(ex); 
			}
		}

		/// <summary>
		///   The HTTP headers in the AS2 request.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The HTTP headers in the AS2 request.")]
		public HeaderList RequestHeaders
		{
			// Each read wraps the engine's headers in a new HeaderList.
			get {
				try {
					return new HeaderList(this.obj.GetHeaders(), false);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The HTTP headers in the AS2 request.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The HTTP headers in the AS2 request.")]
		[DefaultValue("")]
		public string RequestHeadersString
		{
			// RequestHeadersString is the text form of the headers. The getter reads
			// GetHeaderText, and the setter hands the string to SetHeadersFromText, which the
			// constructor seeded with "".
			get {
				try {
					return this.obj.GetHeaderText();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetHeadersFromText(value);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}

		/// <summary>
		///   The directory to log cached files when using AS2 restart functionality.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The directory to log cached files when using AS2 restart functionality.")]
		[DefaultValue("")]
		public string RestartDirectory
		{
			// RestartDirectory is backed by the engine's LogDir pair, which the constructor seeded
			// with "".
			get {
				try {
					return this.obj.GetLogDir();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetLogDir(value);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		///   The rollover decryption and receipt signing certificate.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The rollover decryption and receipt signing certificate.")]
		public Certificate RolloverCertificate
		{
			// RolloverCertificate uses the same wrapping as Certificate, over the engine's
			// rollover certificate handle.
			get {
				try {
					Ibe200.Database.CertificateHandle tmp = this.obj.GetRolloverCert();
					return tmp == null ? null : new Certificate(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			// Null clears the rollover certificate. Any other value is unwrapped to its handle.
			set {
				try {
					this.obj.SetRolloverCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRolloverCertificate() { return this.RolloverCertificate != null; }
		/// <summary>
		///   The result of invoking ParseRequest . 
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The result of invoking ParseRequest .")]
		[DefaultValue(0)]
		public int ScanResult
		{
			// ScanResult is read-only and is the engine's GetProcessingFlags value. Its declared
			// default is 0.
			get {
				try {
					return this.obj.GetProcessingFlags();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		///   Your trading partner's certificate.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("Your trading partner's certificate.")]
		public Certificate SignerCert
		{
			// SignerCert is backed by the engine's GetEncryptionCert and SetEncryptionCert pair,
			// with the same null-to-null wrapping as the other certificate properties.
			get {
				try {
					Ibe200.Database.CertificateHandle tmp = this.obj.GetEncryptionCert();
					return tmp == null ? null : new Certificate(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetEncryptionCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() { return this.SignerCert != null; }
		/// <summary>
		///   For sending HTTPS asynchronous MDNs, a server certificate to unconditionally accept.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("For sending HTTPS asynchronous MDNs, a server certificate to unconditionally accept.")]
		public Certificate SSLAcceptServerCert
		{
			// SSLAcceptServerCert is backed by the engine's trusted-certificate handle.
			get {
				try {
					Ibe200.Database.CertificateHandle tmp = this.obj.GetTrustedCert();
					return tmp == null ? null : new Certificate(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetTrustedCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }
		/// <summary>
		///   The certificate used for client authentication.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("The certificate used for client authentication.")]
		public Certificate SSLCert
		{
			// SSLCert is backed by the engine's SSL certificate handle, with null meaning none in
			// both directions.
			get {
				try {
					Ibe200.Database.CertificateHandle tmp = this.obj.GetSslCert();
					return tmp == null ? null : new Certificate(tmp);
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetSslCert((value == null) ? null : value.Unwrap());
				}
				catch (Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }
		/// <summary>
		///   Whether to use RSA-PSS during signing and verification.
		/// </summary>
		[Category("AS2Receiver")]
		[Description("Whether to use RSA-PSS during signing and verification.")]
		[DefaultValue(false)]
		public bool UsePSS
		{
			// UsePSS is a plain pass-through to the engine's PSS flag. The constructor set this
			// flag to false.
			get {
				try {
					return this.obj.GetUsePss();
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
			set {
				try {
					this.obj.SetUsePss(value);
				}
				catch(Ibe200.Database.EngineException ex) {
					throw new IPWorksEDIAs2receiverException(ex);
				}
			}
		}
		/// <summary>
		///   Acknowledges the request by sending an OK response.
		/// </summary>
		public void AckRequest() {
            // Every public method starts with this lazy check: the first call on an instance that
            // got no constructor key runs DoLicenseCheck, and later calls skip it because rtk_pass
            // is now true.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                // AckRequest sends the engine's OK response synchronously on the caller's thread.
                this.obj.SendOkResponse();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Acknowledges the request by sending an OK response.
        /// </summary>
        public Task AckRequestAsync() {
            // The license check runs on the caller's thread, before the busy test. It therefore
            // happens even when the call is then refused.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            // Example: calling AckRequestAsync while ParseRequestAsync is still running throws
            // with a message naming "ParseRequestAsync". Nothing is queued.
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            // The name is set before the task is created, so a second Async call made right after
            // this one returns sees the instance as busy.
            this.asyncMethodName = "AckRequestAsync";
            // The engine call runs on a thread-pool thread and uses the same engine instance as
            // every other member.
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.SendOkResponse();
                }
                catch(Ibe200.Database.EngineException ex) {
                    // The engine error is kept for the Completed event and not rethrown, so the
                    // returned Task finishes without a fault for engine errors.
                    ex2 = ex;
                }
                finally {
                    // The busy marker is cleared before the Completed event is raised, so a
                    // handler can start the next Async call from inside the event.
                    this.asyncMethodName = "";
                    if (AckRequestCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        // On success, ErrorCode and Description keep the args' default values. On
                        // failure, they carry the engine exception's code and description.
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        AckRequestCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
		///   Configures the component.
		/// </summary>
		public string Config(string configurationString) {
            // A few keys are answered locally, before the license check and without the engine.
            // For example, Config("MajorVersion") returns "20" even on an unchecked instance.
            // "LicenseInfo" passes rtk, which may be null.
            if (configurationString == "NodeID") {
                return Ibe200.Database.NodeIdentity.GetNodeId();
            }
            if (configurationString == "BuildInfo") {
                return "20.0.8162";
            }
            if (configurationString == "MajorVersion") {
                return "20";
            }
            if (configurationString == "LicenseInfo") {
                return Ibe200.Database.LicenseManager.GetLicenseInfo(92, typeof(As2receiver), this.rtk, "");
            }
            // Any other configuration string triggers the license check and then goes to the
            // engine's Config. The engine's return value is returned unchanged.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                return this.obj.Config(configurationString);
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Creates an MDN receipt.
        /// </summary>
        public void CreateMDNReceipt(string headers, string MDN, string message) {
            // CreateMDNReceipt passes headers, MDN and message unchanged to the engine's
            // BuildReceipt.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.BuildReceipt(headers, MDN, message);
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Creates an MDN receipt.
        /// </summary>
        public Task CreateMDNReceiptAsync(string headers, string MDN, string message) {
            // This follows the same guard and completion pattern as AckRequestAsync, around
            // BuildReceipt. The lambda captures the three argument strings, so they are read when
            // the task runs.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "CreateMDNReceiptAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.BuildReceipt(headers, MDN, message);
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (CreateMDNReceiptCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        CreateMDNReceiptCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Parses the request and processes any incoming messages or Certificate Exchange Messages (CEM).
        /// </summary>
        public void ParseRequest() {
            // ParseRequest calls the engine's ProcessRequest, while the public ProcessRequest
            // below calls the engine's Process. The public method names do not match the engine
            // method names one-to-one.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.ProcessRequest();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Parses the request and processes any incoming messages or Certificate Exchange Messages (CEM).
        /// </summary>
        public Task ParseRequestAsync() {
            // This follows the AckRequestAsync pattern. The outcome is reported through
            // ParseRequestCompleted, and the busy marker holds "ParseRequestAsync".
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "ParseRequestAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.ProcessRequest();
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (ParseRequestCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        ParseRequestCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Processes the incoming request.
        /// </summary>
        public void ProcessRequest() {
            // ProcessRequest forwards to the engine's Process on the caller's thread.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.Process();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Processes the incoming request.
        /// </summary>
        public Task ProcessRequestAsync() {
            // This follows the AckRequestAsync pattern around the engine's Process. The result is
            // reported through ProcessRequestCompleted.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "ProcessRequestAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.Process();
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (ProcessRequestCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        ProcessRequestCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Processes a restart request.
        /// </summary>
        public void ProcessRestartRequest() {
            // ProcessRestartRequest forwards to the engine's ProcessRestartRequest.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.ProcessRestartRequest();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Processes a restart request.
        /// </summary>
        public Task ProcessRestartRequestAsync() {
            // This is the same Async pattern, reporting through ProcessRestartRequestCompleted.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "ProcessRestartRequestAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.ProcessRestartRequest();
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (ProcessRestartRequestCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        ProcessRestartRequestCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Reads the incoming HTTP request.
        /// </summary>
        public void ReadRequest() {
            // ReadRequest forwards to the engine's ReadHttpRequest on the caller's thread.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.ReadHttpRequest();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Reads the incoming HTTP request.
        /// </summary>
        public Task ReadRequestAsync() {
            // This is the same Async pattern around ReadHttpRequest, reporting through
            // ReadRequestCompleted.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "ReadRequestAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.ReadHttpRequest();
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (ReadRequestCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        ReadRequestCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Reset the AS2 Component.
        /// </summary>
        public void Reset() {
            // Reset forwards to the engine's ResetState. It has no Async twin and does not touch
            // asyncMethodName.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.ResetState();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Sends an asynchronous MDN receipt with the given headers to the given URL.
        /// </summary>
        public void SendAsyncMDN(string remoteURL, byte[] MDNReceipt, string MDNReceiptHeaders) {
            // Here "Async" describes the kind of MDN being sent, not the call style. This method
            // blocks until the engine's SendAsyncMdn returns, and SendAsyncMDNAsync is the
            // Task-based form. The URL, receipt bytes and header text are passed through
            // unchanged.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.SendAsyncMdn(remoteURL, MDNReceipt, MDNReceiptHeaders);
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Sends an asynchronous MDN receipt with the given headers to the given URL.
        /// </summary>
        public Task SendAsyncMDNAsync(string remoteURL, byte[] MDNReceipt, string MDNReceiptHeaders) {
            // The lambda captures remoteURL, the receipt array and the header text. Any change the
            // caller makes to the array before the task reads it is seen by the engine.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "SendAsyncMDNAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.SendAsyncMdn(remoteURL, MDNReceipt, MDNReceiptHeaders);
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (SendAsyncMDNCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        SendAsyncMDNCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Sends the response to the sending system.
        /// </summary>
        public void SendResponse() {
            // SendResponse forwards to the engine's SendResponse on the caller's thread.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.SendResponse();
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Sends the response to the sending system.
        /// </summary>
        public Task SendResponseAsync() {
            // This is the same Async pattern, reporting through SendResponseCompleted.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "SendResponseAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.SendResponse();
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (SendResponseCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        SendResponseCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Sets the RequestStream of the AS2 component by specifying an arbitrary input stream.
        /// </summary>
        /// <remarks>
        ///   This method sets the internal stream of the component to the input stream parameter.
        /// </remarks>
        public void SetRequestStream(Stream inputStream) {
            // The .NET Stream is wrapped with Core.StreamHelper.Wrap before the engine receives
            // it.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.SetRequestStream(Core.StreamHelper.Wrap(inputStream));
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Sets the RequestStream of the AS2 component by specifying an arbitrary input stream.
        /// </summary>
        public Task SetRequestStreamAsync(Stream inputStream) {
            // In this form, the wrapping and the hand-off both happen on the thread-pool thread,
            // after the busy marker has been set.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "SetRequestStreamAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.SetRequestStream(Core.StreamHelper.Wrap(inputStream));
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (SetRequestStreamCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        SetRequestStreamCompleted(this, e);
                    }
                }
            });
        }

        /// <summary>
        ///   Sets the initial AS2 trading partner information and/or security profile.
        /// </summary>
        public void SetTPInfo(string profile) {
            // SetTPInfo passes the profile string unchanged to the engine's ProcessMessageFile.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            try {
                this.obj.ProcessMessageFile(profile);
            }
            catch(Ibe200.Database.EngineException ex) {
                throw new IPWorksEDIAs2receiverException(ex);
            }
        }

        /// <summary>
        ///   Sets the initial AS2 trading partner information and/or security profile.
        /// </summary>
        public Task SetTPInfoAsync(string profile) {
            // This is the same Async pattern around ProcessMessageFile, reporting through
            // SetTPInfoCompleted.
            if (!this.rtk_pass) {
                this.DoLicenseCheck();
                this.rtk_pass = true;
            }
            if (this.asyncMethodName.Length > 0) {
                throw new InvalidOperationException("The previous call to '" + this.asyncMethodName + "' has not yet completed.");
            }
            this.asyncMethodName = "SetTPInfoAsync";
            return Task.Run(() => {
                Ibe200.Database.EngineException ex2 = null;
                try {
                    this.obj.ProcessMessageFile(profile);
                }
                catch(Ibe200.Database.EngineException ex) {
                    ex2 = ex;
                }
                finally {
                    this.asyncMethodName = "";
                    if (SetTPInfoCompleted != null) {
                        As2receiverAsyncCompletedEventArgs e = new As2receiverAsyncCompletedEventArgs();
                        if (ex2 != null) {
                            e._ErrorCode = ex2.GetCode();
                            e._Description = ex2.GetDescription();
                        }
                        SetTPInfoCompleted(this, e);
                    }
                }
            });
        }

		/// <summary>
		/// These are nested handler types for the events above. Every Completed handler receives
		/// As2receiverAsyncCompletedEventArgs, where a set ErrorCode and Description mean the
		/// engine call failed.
		/// </summary>
		public delegate void OnAckRequestCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnCEMRequestHandler(object sender, As2receiverCEMRequestEventArgs e);
		public delegate void OnCEMResponseHandler(object sender, As2receiverCEMResponseEventArgs e);
		public delegate void OnCreateMDNReceiptCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnEDIDataInfoHandler(object sender, As2receiverEDIDataInfoEventArgs e);
		public delegate void OnErrorHandler(object sender, As2receiverErrorEventArgs e);
		public delegate void OnLogHandler(object sender, As2receiverLogEventArgs e);
		public delegate void OnParseRequestCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnProcessRequestCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnProcessRestartRequestCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnReadRequestCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnRecipientInfoHandler(object sender, As2receiverRecipientInfoEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, As2receiverSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, As2receiverSSLStatusEventArgs e);
		public delegate void OnSendAsyncMDNCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnSendResponseCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnSetRequestStreamCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnSetTPInfoCompletedHandler(object sender, As2receiverAsyncCompletedEventArgs e);
		public delegate void OnSignerCertInfoHandler(object sender, As2receiverSignerCertInfoEventArgs e);
    }
}
