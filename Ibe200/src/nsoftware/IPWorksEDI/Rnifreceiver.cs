using System;
using System.Text;
using System.ComponentModel;
using Ibe200.Database;
using Core;

#if !(NETCF || COMPACT_FRAMEWORK || NET_1_1 || NET_2_0 || NET_3_5 || WindowsCE || NET_4_0)
using System.Threading.Tasks;
#endif
namespace nsoftware.IPWorksEDI {
	/// <summary>
	/// The RNIFReceiver component is used to parse RNIF 2.0 and RNIF 1.1/1.0 messages.
	/// </summary>
	public class Rnifreceiver : System.ComponentModel.Component, Ibe200.Database.IErrorEvents {

		private RosettaNetHandler obj;
		static bool IsAndroid;
		static private System.Reflection.Assembly UIAssembly;

		static Rnifreceiver() {
		}

		/// <summary>
		/// Creates a new Rnifreceiver instance.
		/// </summary>
		public Rnifreceiver() : this("") {
		}

		/// <summary>
		/// Creates a new Rnifreceiver instance.
		/// </summary>
		public Rnifreceiver(object context) : this("") {
			uiContext = context;
			if (uiContext != null) {
				obj.SetHttpContext(uiContext);
			}
		}

		private string asyncMethodName = "";
		/// <summary>
		/// Creates a new Rnifreceiver instance with the specified runtime license.
		/// </summary>
		public Rnifreceiver(string rtk) {
			try {
				syncObj = new object();
				obj = new RosettaNetHandler(this, syncObj);
				obj.SetAction("");
				obj.SetSignatureRequired(false);
				obj.SetComment("");
				obj.SetContentType("");
				obj.SetBusinessActivity("");
				obj.SetTransactionCode("");
				obj.SetSignatureAlgorithm("3DES");
				obj.SetFrom("");
				obj.SetRecipient("");
				obj.SetHttpStatusCode(0);
				obj.SetTransactionId("");
				obj.SetProcessInstanceId("");
				obj.SetDocumentType("");
				obj.SetMessageDigestValue("");
				obj.SetPartnerName("");
				obj.SetStatusMessage("");
				obj.SetFileName("");
				obj.SetAttachmentName("");
				obj.SetNamespace("");
				obj.SetSchemaLocation("");
				obj.SetRequestUri("");
				obj.SetResponseRequired(false);
				obj.SetResponseUri("");
				obj.SetContentHeader("");
				obj.SetDispatchQueue("");
				obj.SetUserAgent("");
				obj.SetSessionToken("");
				obj.SetPayloadText("");
				obj.SetGlobalProcessCode("");
				obj.SetNormalizeCrlf(false);
				obj.SetPayload(new byte[0]);
				obj.SetEnvelopeFromText("");
				obj.SetEncryptionRequired(false);
				obj.SetSenderIdentifier("");
				obj.SetConversationId("");
				obj.SetErrorCode("");
				obj.SetAllowDifferentContentType(false);
				obj.SetTimestamp("");
				obj.SetFromPartnerClassification("");
				obj.SetToPartnerClassification("");
				obj.SetSoftwareVersion("");
				obj.SetDigestAlgorithm("");
			} catch (EngineException) {
			}
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		private string rtk;
		private bool rtk_pass = false;
		#region icImplementation
		/// <summary>
		/// Cleans up the resources.
		/// </summary>
		private void MyDispose() {
			obj.Dispose();
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose(); 
			} finally {
				base.Dispose(disposing); 
			}
		}

		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(90, typeof(Rnifreceiver), rtk);
			}
			catch (LicenseException e) {
				string titleString = "IPWorks EDI 2020 (Rnifreceiver)";
				string errorString = e.Message;
				ShowTrialDialog(errorString, titleString);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
		}


		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int sc = 0;
				    rtk = LicenseManager.GetRuntimeLicense(90, typeof(Rnifreceiver), ref sc);
				} catch (System.Exception) {}
				if (rtk != null) return rtk;
				return "";
			}
			set {
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}


		/// <summary>
		/// Information about the component.
		/// </summary>
		[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
		[System.ComponentModel.DefaultValue("IPWorks EDI 2020 - www.componentvendor.example")]
		public string About {
			get { return "IPWorks EDI 2020 [Build 8162]"; }
			set { }
		}

		#region Events

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		public delegate void OnErrorHandler(object sender, RnifreceiverErrorEventArgs e);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				RnifreceiverErrorEventArgs e = new RnifreceiverErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;e._Description = description;
				try {
					OnError(this, e);
				} catch (System.Exception ex) {
					EngineException ex2 = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetEventError(ex2);
				}
			}
		}

		private void ReportEventError(EngineException ce) {
			if (OnError != null) {
				RnifreceiverErrorEventArgs e = new RnifreceiverErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetDescription();
				OnError(this, e);
			}
		}

		/// <summary>
		/// Fired when ParseHeadersAsync has completed.
		/// </summary>

		public event OnParseHeadersCompletedHandler ParseHeadersCompleted;
		public delegate void OnParseHeadersCompletedHandler(object sender, RnifreceiverAsyncCompletedEventArgs e);

		/// <summary>
		/// Fired when ParseRequestAsync has completed.
		/// </summary>

		public event OnParseRequestCompletedHandler ParseRequestCompleted;
		public delegate void OnParseRequestCompletedHandler(object sender, RnifreceiverAsyncCompletedEventArgs e);

		/// <summary>
		/// Fired when ReadRequestAsync has completed.
		/// </summary>

		public event OnReadRequestCompletedHandler ReadRequestCompleted;
		public delegate void OnReadRequestCompletedHandler(object sender, RnifreceiverAsyncCompletedEventArgs e);

		/// <summary>
		/// Fired when RequestHeaderAsync has completed.
		/// </summary>

		public event OnRequestHeaderCompletedHandler RequestHeaderCompleted;
		public delegate void OnRequestHeaderCompletedHandler(object sender, RnifreceiverAsyncCompletedEventArgs e);

		/// <summary>
		/// Fired when SendResponseAsync has completed.
		/// </summary>

		public event OnSendResponseCompletedHandler SendResponseCompleted;
		public delegate void OnSendResponseCompletedHandler(object sender, RnifreceiverAsyncCompletedEventArgs e);

		/// <summary>
		/// Fired when SetRequestStreamAsync has completed.
		/// </summary>

		public event OnSetRequestStreamCompletedHandler SetRequestStreamCompleted;
		public delegate void OnSetRequestStreamCompletedHandler(object sender, RnifreceiverAsyncCompletedEventArgs e);

		#endregion

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			get { 
				return obj.GetSyncRoot();
			}
			set { 
				obj.SetSyncRoot(value);
			}
		}

		object syncObj;
		object uiContext;

		/// <summary>
		/// The code for this action.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The code for this action.")]
		[System.ComponentModel.DefaultValue("")]
		public string ActionCode {
			get {
				try {
					return obj.GetBusinessActivity();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetAction(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Whether or not this message is an action message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Whether or not this message is an action message.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool ActionMessage {
			get {
				try {
					return obj.IsSignatureRequired();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSignatureRequired(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The name of the standard used to create this action.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The name of the standard used to create this action.")]
		[System.ComponentModel.DefaultValue("")]
		public string ActionMessageStandardName {
			get {
				try {
					return obj.GetAction();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetComment(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The version of the standard used to create this action.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The version of the standard used to create this action.")]
		[System.ComponentModel.DefaultValue("")]
		public string ActionMessageStandardVersion {
			get {
				try {
					return obj.GetComment();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetContentType(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// A collection of files attached to the current RNIF message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("A collection of files attached to the current RNIF message.")]
		public RNIFAttachmentList Attachments {
			get {
				try {
					return new RNIFAttachmentList(obj.GetServiceHeader(), false);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// This property denotes the type of business activity.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("This property denotes the type of business activity.")]
		[System.ComponentModel.DefaultValue("")]
		public string BusinessActivity {
			get {
				try {
					return obj.GetStatusMessage();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetBusinessActivity(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The encryption certificate.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The encryption certificate.")]
		public Certificate Certificate {
			get {
				try {
					CertificateHandle retval = obj.GetReceiverRole();
					return (retval == null) ? null : new Certificate(retval);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetReceiverRole((value == null) ? null : value.Unwrap());
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() { return (this.Certificate!=null); }

		/// <summary>
		/// The complete XML data from the Delivery Header.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The complete XML data from the Delivery Header.")]
		[System.ComponentModel.DefaultValue("")]
		public string DeliveryHeaderXML {
			get {
				try {
					return obj.GetTransactionCode();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetTransactionCode(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The algorithm used to encrypt the EDI data.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The algorithm used to encrypt the EDI data.")]
		[System.ComponentModel.DefaultValue("3DES")]
		public string EncryptionAlgorithm {
			get {
				try {
					return obj.GetReceiverIdentifier();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSignatureAlgorithm(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The encryption type for RNIF 2.0.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The encryption type for RNIF 2.0.")]
		[System.ComponentModel.DefaultValue(RnifreceiverEncryptionTypes.etNoEncryption)]
		public RnifreceiverEncryptionTypes EncryptionType {
			get {
				try {
					return (RnifreceiverEncryptionTypes) obj.GetTransactionSequence();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetTransactionSequence((int) value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The business role of the entity that originated this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The business role of the entity that originated this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string FromRole {
			get {
				try {
					return obj.GetTimestamp();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetFrom(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The service that originated this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The service that originated this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string FromService {
			get {
				try {
					return obj.GetFrom();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetRecipient(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// A universal code describing basic usage for this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("A universal code describing basic usage for this message.")]
		[System.ComponentModel.DefaultValue(RnifreceiverGlobalUsageCodes.gucTest)]
		public RnifreceiverGlobalUsageCodes GlobalUsageCode {
			get {
				try {
					return (RnifreceiverGlobalUsageCodes) obj.GetHttpStatusCode();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetHttpStatusCode((int) value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The time at which this message was sent.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The time at which this message was sent.")]
		[System.ComponentModel.DefaultValue("")]
		public string MessageDateTime {
			get {
				try {
					return obj.GetTransactionId();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetTransactionId(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Identity of the entity receiving this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Identity of the entity receiving this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string MessageReceiverId {
			get {
				try {
					return obj.GetContentId();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetProcessInstanceId(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Location of the entity receiving this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Location of the entity receiving this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string MessageReceiverLocation {
			get {
				try {
					return obj.GetProcessInstanceId();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetDocumentType(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Identity of the entity that sent this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Identity of the entity that sent this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string MessageSenderId {
			get {
				try {
					return obj.GetDocumentVersion();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetMessageDigestValue(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Location of the entity that sent this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Location of the entity that sent this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string MessageSenderLocation {
			get {
				try {
					return obj.GetMessageDigestValue();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetPartnerName(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Unique value that identifies this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Unique value that identifies this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string MessageTrackingId {
			get {
				try {
					return obj.GetPartnerName();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetStatusMessage(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The action code of the original message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The action code of the original message.")]
		[System.ComponentModel.DefaultValue("")]
		public string OriginalActionCode {
			get {
				try {
					return obj.GetFileName();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetFileName(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The name of the standard used to create the original message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The name of the standard used to create the original message.")]
		[System.ComponentModel.DefaultValue("")]
		public string OriginalMessageStandardName {
			get {
				try {
					return obj.GetAttachmentName();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetAttachmentName(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The version of the standard used to create the original message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The version of the standard used to create the original message.")]
		[System.ComponentModel.DefaultValue("")]
		public string OriginalMessageStandardVersion {
			get {
				try {
					return obj.GetNamespace();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetNamespace(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Tracking identifier for the original message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Tracking identifier for the original message.")]
		[System.ComponentModel.DefaultValue("")]
		public string OriginalMessageTrackingId {
			get {
				try {
					return obj.GetSchemaLocation();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSchemaLocation(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Identity of the partner.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Identity of the partner.")]
		[System.ComponentModel.DefaultValue("")]
		public string PartnerId {
			get {
				try {
					return obj.GetRequestUri();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetRequestUri(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Whether or not the partner is known.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Whether or not the partner is known.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool PartnerKnown {
			get {
				try {
					return obj.IsResponseRequired();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetResponseRequired(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Location of the partner.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Location of the partner.")]
		[System.ComponentModel.DefaultValue("")]
		public string PartnerLocation {
			get {
				try {
					return obj.GetResponseUri();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetResponseUri(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The partner-defined PIP payload binding ID.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The partner-defined PIP payload binding ID.")]
		[System.ComponentModel.DefaultValue("")]
		public string PartnerPIPBindingId {
			get {
				try {
					return obj.GetContentHeader();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetContentHeader(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// A URL to which replies must be sent if the partner is unknown.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("A URL to which replies must be sent if the partner is unknown.")]
		[System.ComponentModel.DefaultValue("")]
		public string PartnerURL {
			get {
				try {
					return obj.GetDispatchQueue();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetDispatchQueue(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// RosettaNet PIP code of this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("RosettaNet PIP code of this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string PIPCode {
			get {
				try {
					return obj.GetUserAgent();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetUserAgent(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The Id of this PIP instance.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The Id of this PIP instance.")]
		[System.ComponentModel.DefaultValue("")]
		public string PIPInstanceId {
			get {
				try {
					return obj.GetSessionToken();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSessionToken(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// RosettaNet PIP version of this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("RosettaNet PIP version of this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string PIPVersion {
			get {
				try {
					return obj.GetPayloadText();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetPayloadText(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The complete XML data from the Preamble Header.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The complete XML data from the Preamble Header.")]
		[System.ComponentModel.DefaultValue("")]
		public string PreambleHeaderXML {
			get {
				try {
					return obj.GetGlobalProcessCode();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetGlobalProcessCode(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Specifies quality of service constraints for this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Specifies quality of service constraints for this message.")]
		public QOSSpecificationList QOSSpecifications {
			get {
				try {
					return new QOSSpecificationList(obj.GetResponseEnvelope(), false);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The encryption certificate of the recipient.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The encryption certificate of the recipient.")]
		public Certificate RecipientCert {
			get {
				try {
					CertificateHandle retval = obj.GetDocumentRole();
					return (retval == null) ? null : new Certificate(retval);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetDocumentRole((value == null) ? null : value.Unwrap());
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeRecipientCert() { return (RecipientCert!=null); }

		/// <summary>
		/// Whether or not this message is a reply to another message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Whether or not this message is a reply to another message.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool ReplyMessage {
			get {
				try {
					return obj.IsNormalizeCrlf();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetNormalizeCrlf(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The HTTP request to be processed.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The HTTP request to be processed.")]
		public byte[] RequestB {
			get {
				try {
					return obj.GetPayload();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetPayload((value != null) ? ((byte[])value.Clone()) : null);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The HTTP request to be processed.")]
		[System.ComponentModel.DefaultValue("")]
		public string Request {
			get {
				try {
					return TextConverter.GetString(obj.GetPayload(), obj.GetCharset());
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetPayload(TextConverter.StringToBytes(value, obj.GetCharset()));
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		///  Sets the byte data to be decoded and parsed.
		/// </summary>
		public void SetRequest(byte[] value, int offset, int length) {
			try {
				obj.SetPayload(StringUtil.CopyRange(value, offset, length));
			}
			catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}

		/// <summary>
		/// The HTTP headers in the RNIF request.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The HTTP headers in the RNIF request.")]
		public HeaderList RequestHeaders {
			get {
				try {
					return new HeaderList(obj.GetHttpEnvelope(), false);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The HTTP headers in the RNIF request.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The HTTP headers in the RNIF request.")]
		[System.ComponentModel.DefaultValue("")]
		public string RequestHeadersString {
			get {
				try {
					return obj.GetEnvelopeText();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetEnvelopeFromText(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Requested response type. Available only in RNIF 2.0.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Requested response type. Available only in RNIF 2.0.")]
		[System.ComponentModel.DefaultValue(RnifreceiverResponseTypes.rtSync)]
		public RnifreceiverResponseTypes ResponseType {
			get {
				try {
					return (RnifreceiverResponseTypes) obj.GetResponseType();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The RNIF Standard Version used to generate this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The RNIF Standard Version used to generate this message.")]
		[System.ComponentModel.DefaultValue(RnifreceiverRNIFVersions.v1)]
		public RnifreceiverRNIFVersions RNIFVersion {
			get {
				try {
					return (RnifreceiverRNIFVersions) obj.GetRnifVersion();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Indicates that security is required when forwarding this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Indicates that security is required when forwarding this message.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool SecureTransportRequired {
			get {
				try {
					return obj.IsEncryptionRequired();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetEncryptionRequired(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The PIP message data.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The PIP message data.")]
		[System.ComponentModel.DefaultValue("")]
		public string ServiceContent {
			get {
				try {
					return obj.GetSenderIdentifier();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSenderIdentifier(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The complete XML data from the Service Header.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The complete XML data from the Service Header.")]
		[System.ComponentModel.DefaultValue("")]
		public string ServiceHeaderXML {
			get {
				try {
					return obj.GetConversationId();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetConversationId(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The code for this signal.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The code for this signal.")]
		[System.ComponentModel.DefaultValue("")]
		public string SignalCode {
			get {
				try {
					return obj.GetContentType();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetErrorCode(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Whether or not this message is a signal.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Whether or not this message is a signal.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool SignalMessage {
			get {
				try {
					return obj.IsPrologueIncluded();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetAllowDifferentContentType(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The version of this signal.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The version of this signal.")]
		[System.ComponentModel.DefaultValue("")]
		public string SignalVersion {
			get {
				try {
					return obj.GetErrorCode();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetTimestamp(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// Your trading partner's signing certificate.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("Your trading partner's signing certificate.")]
		public Certificate SignerCert {
			get {
				try {
					CertificateHandle retval = obj.GetSenderRole();
					return (retval == null) ? null : new Certificate(retval);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSenderRole((value == null) ? null : value.Unwrap());
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() { return (SignerCert!=null); }

		/// <summary>
		/// The name of the standard used to create this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The name of the standard used to create this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string StandardName {
			get {
				try {
					return obj.GetFromPartnerClassification();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetFromPartnerClassification(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The version of the standard used to create this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The version of the standard used to create this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string StandardVersion {
			get {
				try {
					return obj.GetToPartnerClassification();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetToPartnerClassification(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The role of the entity receiving this message.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The role of the entity receiving this message.")]
		[System.ComponentModel.DefaultValue("")]
		public string ToRole {
			get {
				try {
					return obj.GetSoftwareVersion();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetSoftwareVersion(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		/// <summary>
		/// The service for which this message is bound.
		/// </summary>
		[System.ComponentModel.Category("RNIFReceiver")]
		[System.ComponentModel.Description("The service for which this message is bound.")]
		[System.ComponentModel.DefaultValue("")]
		public string ToService {
			get {
				try {
					return obj.GetDigestAlgorithm();
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
			set {
				try {
					obj.SetDigestAlgorithm(value);
				} catch(EngineException e) {
					throw new IPWorksEDIRnifreceiverException(e);
				}
			}
		}

		public string Config(string configurationString) {
			if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
			if (configurationString == "BuildInfo") return "20.0.8162";
			if (configurationString == "MajorVersion") return "20";
			if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(90, typeof(Rnifreceiver), rtk, "");
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.Config(configurationString);
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Parses all HTTP headers contained in the RNIF request.
		/// </summary>
		public void ParseHeaders() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ParseRequestHeaders();
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}


		
		public Task ParseHeadersAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			}
			asyncMethodName = "ParseHeadersAsync";

			return Task.Run(() => {
				EngineException error = null;
				try {
					obj.ParseRequestHeaders();
				} catch(EngineException ex) {
					error = ex;
				} finally {
					asyncMethodName = "";
					if (ParseHeadersCompleted != null) {
						RnifreceiverAsyncCompletedEventArgs ea = new RnifreceiverAsyncCompletedEventArgs();
						if (error != null) {
							ea._ErrorCode = error.GetCode();
							ea._Description = error.GetDescription();
						}
						this.ParseHeadersCompleted(this, ea);
					}
				}
			});
		}


		/// <summary>
		/// Begins parsing the RNIF request.
		/// </summary>
		public void ParseRequest() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.LoadRequestDocument();
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}


		
		public Task ParseRequestAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			}
			asyncMethodName = "ParseRequestAsync";

			return Task.Run(() => {
				EngineException error = null;
				try {
					obj.LoadRequestDocument();
				} catch(EngineException ex) {
					error = ex;
				} finally {
					asyncMethodName = "";
					if (ParseRequestCompleted != null) {
						RnifreceiverAsyncCompletedEventArgs ea = new RnifreceiverAsyncCompletedEventArgs();
						if (error != null) {
							ea._ErrorCode = error.GetCode();
							ea._Description = error.GetDescription();
						}
						this.ParseRequestCompleted(this, ea);
					}
				}
			});
		}


		/// <summary>
		/// Begins reading the RNIF request.
		/// </summary>
		public void ReadRequest() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ReadRequest();
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}


		
		public Task ReadRequestAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			}
			asyncMethodName = "ReadRequestAsync";

			return Task.Run(() => {
				EngineException error = null;
				try {
					obj.ReadRequest();
				} catch(EngineException ex) {
					error = ex;
				} finally {
					asyncMethodName = "";
					if (ReadRequestCompleted != null) {
						RnifreceiverAsyncCompletedEventArgs ea = new RnifreceiverAsyncCompletedEventArgs();
						if (error != null) {
							ea._ErrorCode = error.GetCode();
							ea._Description = error.GetDescription();
						}
						this.ReadRequestCompleted(this, ea);
					}
				}
			});
		}


		/// <summary>
		/// Returns the value of an HTTP header.
		/// </summary>
		public string RequestHeader(string header) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return obj.GetHeader(header);
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}


		
		public Task<string> RequestHeaderAsync(string header) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			}
			asyncMethodName = "RequestHeaderAsync";

			return Task.Run(() => {
				EngineException error = null;
				string retVal = null;
				try {
					retVal = obj.GetHeader(header);
					return retVal;
				} catch(EngineException ex) {
					error = ex;
				} finally {
					asyncMethodName = "";
					if (RequestHeaderCompleted != null) {
						RnifreceiverAsyncCompletedEventArgs ea = new RnifreceiverAsyncCompletedEventArgs();
						if (error != null) {
							ea._ErrorCode = error.GetCode();
							ea._Description = error.GetDescription();
						}
						this.RequestHeaderCompleted(this, ea);
					}
				}
				return retVal;
			});
		}


		/// <summary>
		/// Resets the component's state.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.Reset();
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}

		/// <summary>
		/// Sends an RNIF response (to a pip message).
		/// </summary>
		public void SendResponse() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.SendResponse();
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}


		
		public Task SendResponseAsync() {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			}
			asyncMethodName = "SendResponseAsync";

			return Task.Run(() => {
				EngineException error = null;
				try {
					obj.SendResponse();
				} catch(EngineException ex) {
					error = ex;
				} finally {
					asyncMethodName = "";
					if (SendResponseCompleted != null) {
						RnifreceiverAsyncCompletedEventArgs ea = new RnifreceiverAsyncCompletedEventArgs();
						if (error != null) {
							ea._ErrorCode = error.GetCode();
							ea._Description = error.GetDescription();
						}
						this.SendResponseCompleted(this, ea);
					}
				}
			});
		}


		/// <summary>
		/// Sets the stream from which the request is read.
		/// </summary>
		public void SetRequestStream(System.IO.Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				obj.ReadRequestStream(StreamHelper.Wrap(inputStream));
			} catch(EngineException e) {
				throw new IPWorksEDIRnifreceiverException(e);
			}
		}


		
		public Task SetRequestStreamAsync(System.IO.Stream inputStream) {
			if (!rtk_pass) {
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) {
				throw (new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."));
			}
			asyncMethodName = "SetRequestStreamAsync";

			return Task.Run(() => {
				EngineException error = null;
				try {
					obj.ReadRequestStream(StreamHelper.Wrap(inputStream));
				} catch(EngineException ex) {
					error = ex;
				} finally {
					asyncMethodName = "";
					if (SetRequestStreamCompleted != null) {
						RnifreceiverAsyncCompletedEventArgs ea = new RnifreceiverAsyncCompletedEventArgs();
						if (error != null) {
							ea._ErrorCode = error.GetCode();
							ea._Description = error.GetDescription();
						}
						this.SetRequestStreamCompleted(this, ea);
					}
				}
			});
		}

		#endregion

	}
}
