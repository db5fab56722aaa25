using System;
using System.ComponentModel;
using SystemPTT = System.Threading.Tasks;

using nsoftware;
using Ibe200.Database;
using Core;

namespace nsoftware.IPWorksEDI {
	/// <summary>
	/// The Pop component allows sending and retrieving POP messages from remote mailboxes.
	/// </summary>
	/// <remarks>
	/// The Pop component implements the client portion of the Post Office Protocol (POP) as detailed in STD 50,
	/// RFC 1939, STD 53, STD 60, and STD 61.  The component may be used to fully control the transactions between a client
	/// and server.  It can be used generically to send any command to the server through the [Command]
	///  property.
	/// </remarks>
	public class Pop : System.ComponentModel.Component
		, IListingEvents
		, IBaseEvents
		{
		private PopClient obj;
		private object syncObj;
		private string rtk;
		private bool rtk_pass;
		private object uiContext;

	    #region Constructors
	    public Pop()
	    : this("")
	    {
	      //default state, no uiContext
	    }

	    public Pop(object context)
	    : this("")
	    {
	      // uiContext is only stored here. The constructor chains through Pop(string) first, so it
	      // is set after the engine is built.
	      uiContext = context;
	    }

		private string asyncMethodName = "";

		/// <summary>
		/// Every other constructor chains here with an empty key. In that case the license check is
		/// deferred until the first method call, guarded by rtk_pass.
		/// </summary>
		public Pop(string rtk)
		{
			try 
			{
				// The same lock object is shared with PopClient, so the engine and this wrapper
				// synchronize on one monitor. SyncRoot can replace it later.
				syncObj = new object();
			obj = new PopClient(this, syncObj);
						// These initial values match the DefaultValue attributes on the matching
						// properties, because the same setters are used by AuthMechanism,
						// IncludeHeaders, LocalFile, MailServer, MaxLines, MessageNumber,
						// Password, SSLStartMode, Timeout and User. Keep both sides in step when
						// changing a default.
						obj._0h(0);
			obj._j6b(false);
			obj._WgB("");
			obj._UAE("");
			obj._LPD(0);
			obj._koA(1);
			obj._gLc("");
			obj._5WA(3);
			obj._X8c(60);
			obj._CAB("");
			}
			catch (EngineException)
			{
			}
			// With a non-empty key, the check runs in the constructor, and rtk_pass is set so that
			// later methods skip it.
			if (!string.IsNullOrEmpty(rtk))
			{
				this.rtk = rtk;
				DoLicenseCheck();
				rtk_pass = true;
			}
		}

		private void MyDispose()
		{
			// obj is created in the constructor and never reassigned, so disposing it here ends
			// the engine for this instance.
			obj.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			try 
			{
				// base.Dispose runs in finally, so Component cleanup still happens if the engine's
				// Dispose throws.
				MyDispose();
			}
			finally 
			{
			  	base.Dispose(disposing);
			}
		}
		
	private void DoLicenseCheck()
	{
			// The product id 24 and typeof(Pop) are passed to every LicenseManager call in this
			// class, so all of them must use the same pair.
			try {LicenseManager._dSB(24, typeof(Pop), rtk);}
			catch (LicenseException sme)
			{
				string title = "IPWorks EDI 2020 (Pop)";
				ShowTrialDialog(sme.Message, title);
				// rtk_pass is set after a failed check as well, so the check and the dialog happen
				// at most once per instance, not on every call.
				rtk_pass = true;
			}
	}

	/// <summary>
	/// This method has no body, so on this platform a failed check produces no visible dialog.
	/// </summary>
	private void ShowTrialDialog(string error, string caption)
	{
	}

	#endregion

		#region Lic and About

		[DefaultValue("")]
		[Browsable(true)]
		[Category("POP")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense
		{
        	get
       		{
				// A key already set in the constructor or the setter is returned as is, without
				// consulting the LicenseManager.
				if (rtk != null && rtk.Length > 0)
				{
				  	return rtk;
				}
            	// Any failure while deriving the key is swallowed, so the getter never throws. It
            	// returns an empty string when no key can be derived.
            	try
            	{
                	int ret_code = 0;
                	rtk = LicenseManager._w1B(24, typeof(Pop), ref ret_code);
            	}
            	catch
            	{
                	//ignored
            	}
            	if(rtk != null)
              		return rtk;
            	return "";
        	}
        	set
        	{
          		// Null or empty assignments are ignored, which keeps a key set by a designer from
          		// being cleared by an empty property grid value. "-" is the only input that clears
          		// the key.
          		if(value != null && value.Length > 0)
              	rtk = value;
				// After this clears rtk to null, the next get tries to derive the key again.
				if (value == "-")
					rtk = null;
        	}
		}

		[DefaultValue("IPWorks EDI 2020 - www.component-vendor.example")]
		[Browsable(true)]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get {
				return "IPWorks EDI 2020 [Build 8162]";
			}
			// The setter is empty on purpose, so designer serialization of About round-trips
			// without effect.
			set { }
		}

		#endregion

		#region Events

		/// <summary>
		///   Fired to indicate changes in connection state.
		/// </summary>
		/// 
		/// <remarks>		
		///   This event is fired to indicate changes in the connection.
		/// </remarks>
		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;
		/// <summary>
		///   Delegate for the ConnectionStatus event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnConnectionStatusHandler(object sender, PopConnectionStatusEventArgs e);

		/// <summary>
		///   Fired when the message completes transferring.
		/// </summary>
		/// 
		/// <remarks>		
		///   This event is fired when the message completes transferring (successfully or otherwise).
		/// </remarks>
		[Description("Fired when the message completes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary>
		///   Delegate for the EndTransfer event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnEndTransferHandler(object sender, PopEndTransferEventArgs e);

		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		/// 
		/// <remarks>		
		///  The event is fired in case of exceptional conditions during data delivery.
		/// </remarks>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		///   Delegate for the Error event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnErrorHandler(object sender, PopErrorEventArgs e);

		/// <summary>
		///   Fired for every message header being retrieved.
		/// </summary>
		/// 
		/// <remarks>		
		///   This event tells the application that a new header is being processed.
		/// </remarks>
		[Description("Fired for every message header being retrieved.")]
		public event OnHeaderHandler OnHeader;
		/// <summary>
		///   Delegate for the Header event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnHeaderHandler(object sender, PopHeaderEventArgs e);

		/// <summary>
		///   Fired for every message listed by ListMessageSizes and/or ListMessageUIDs .
		/// </summary>
		/// 
		/// <remarks>		
		///   This event is fired once for every message in the mailbox
		///   when ListMessageSizes or ListMessageUIDs is called.  It gives information such as the size and UID of the message.
		/// </remarks>
		[Description("Fired for every message listed by ListMessageSizes and/or ListMessageUIDs .")]
		public event OnMessageListHandler OnMessageList;
		/// <summary>
		///   Delegate for the MessageList event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnMessageListHandler(object sender, PopMessageListEventArgs e);

		/// <summary>
		///   Traces the commands sent to the mail server, and the respective replies.
		/// </summary>
		/// 
		/// <remarks>		
		///   The PITrail event allows tracing of the protocol events.  \b Direction indicates whether
		///   the message is outgoing (0) or incoming (1).  Message contains the (unparsed) message.
		/// </remarks>
		[Description("Traces the commands sent to the mail server, and the respective replies.")]
		public event OnPITrailHandler OnPITrail;
		/// <summary>
		///   Delegate for the PITrail event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnPITrailHandler(object sender, PopPITrailEventArgs e);

		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		/// 
		/// <remarks>		
		///   This event is fired after the server presents its certificate to the client.  Several fields of the
		///   certificate are passed as parameters. Certificate contains a byte array representation of the server's certificate,
		///   and StatusInfo provides some additional information about the status of this certificate.
		///   \b Accept must be set to true for the connection to proceed if the certificate is valid.
		/// </remarks>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>
		///   Delegate for the SSLServerAuthentication event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnSSLServerAuthenticationHandler(object sender, PopSSLServerAuthenticationEventArgs e);

		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		/// 
		/// <remarks>		
		///   \e Message is set to a description of the step of the SSL handshake currently in progress.
		/// </remarks>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <summary>
		///   Delegate for the SSLStatus event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnSSLStatusHandler(object sender, PopSSLStatusEventArgs e);

		/// <summary>
		///   Fired when the message starts transferring.
		/// </summary>
		/// 
		/// <remarks>		
		///   This event is fired when the message starts transferring.
		/// </remarks>
		[Description("Fired when the message starts transferring.")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <summary>
		///   Delegate for the StartTransfer event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnStartTransferHandler(object sender, PopStartTransferEventArgs e);

		/// <summary>
		///   Fired while the message gets transferred from MailServer .
		/// </summary>
		/// 
		/// <remarks>		
		///   As data is transferred to and from the component, the Transfer event is fired.
		///   It provides additional information besides the bytes transferred, such as the message being
		///   transferred and an estimate of how close the total transfer is to being complete.  \b Direction indicates
		///   the direction of the data; 0 means the message is being received, 1 that it's being sent.  Text contains the
		///   data being transferred, EOL will be set to true if at the end of a line of text, and PercentDone will indicate
		///   the approximate progress of the total transfer.
		///
		///   Since the amount of transfer data is not always known PercentDone may not provide an accurate estimate
		///   of the progress of the upload/download.
		/// </remarks>
		[Description("Fired while the message gets transferred from MailServer .")]
		public event OnTransferHandler OnTransfer;
		/// <summary>
		///   Delegate for the Transfer event.
		/// </summary>
		/// <param name="sender">The object that raised the event.</param>
		/// <param name="e">The event parameters.</param>
		public delegate void OnTransferHandler(object sender, PopTransferEventArgs e);


/// <summary>
/// Fires the ConnectionStatus event.
/// </summary>
/// <param name="connectionEvent"></param>
/// <param name="statusCode"></param>
/// <param name="description"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
{
// The args are built only when a handler is attached, so an unsubscribed event costs no
// allocation. The same pattern holds in every Fire method below.
if (OnConnectionStatus != null)
{
  PopConnectionStatusEventArgs e = new PopConnectionStatusEventArgs();
  // Charset is taken from the engine on every firing, so string views of byte data in the args
  // follow the engine's current setting.
  e.Charset = this.obj._AUc();
  e._ConnectionEvent = connectionEvent;
  e._StatusCode = statusCode;
  e._Description = description;
  try
  {
    OnConnectionStatus(this, e);
  }
  catch (Exception ex)
  {
    // A handler exception is wrapped with code -1 and handed to the engine through _6iA rather
    // than rethrown here. Raising it on this stack would unwind through the engine's own event
    // dispatch.
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the EndTransfer event.
/// </summary>
/// <param name="direction"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireEndTransfer(int direction)
{
if (OnEndTransfer != null)
{
  PopEndTransferEventArgs e = new PopEndTransferEventArgs();
  e.Charset = this.obj._AUc();
  e._Direction = direction;
  try
  {
    OnEndTransfer(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the Error event.
/// </summary>
/// <param name="errorCode"></param>
/// <param name="description"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireError(int errorCode, string description)
{
if (OnError != null)
{
  PopErrorEventArgs e = new PopErrorEventArgs();
  e.Charset = this.obj._AUc();
  e._ErrorCode = errorCode;
  e._Description = description;
  try
  {
    OnError(this, e);
  }
  catch (Exception ex)
  {
    // An exception thrown by an Error handler is not passed to ReportEventError. That would raise
    // Error again from inside Error, and could recurse without end.
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the Header event.
/// </summary>
/// <param name="field"></param>
/// <param name="value"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireHeader(string field, string value)
{
if (OnHeader != null)
{
  PopHeaderEventArgs e = new PopHeaderEventArgs();
  e.Charset = this.obj._AUc();
  e._Field = field;
  e._Value = value;
  try
  {
    OnHeader(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the MessageList event.
/// </summary>
/// <param name="messageNumber"></param>
/// <param name="messageUID"></param>
/// <param name="messageSize"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireMessageList(int messageNumber, string messageUID, int messageSize)
{
if (OnMessageList != null)
{
  PopMessageListEventArgs e = new PopMessageListEventArgs();
  e.Charset = this.obj._AUc();
  e._MessageNumber = messageNumber;
  e._MessageUID = messageUID;
  e._MessageSize = messageSize;
  try
  {
    OnMessageList(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the MessageList event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the PITrail event.
/// </summary>
/// <param name="direction"></param>
/// <param name="message"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FirePITrail(int direction, string message)
{
if (OnPITrail != null)
{
  PopPITrailEventArgs e = new PopPITrailEventArgs();
  e.Charset = this.obj._AUc();
  e._Direction = direction;
  e._Message = message;
  try
  {
    OnPITrail(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the SSLServerAuthentication event.
/// </summary>
/// <param name="certEncoded"></param>
/// <param name="certSubject"></param>
/// <param name="certIssuer"></param>
/// <param name="status"></param>
/// <param name="accept"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
{
if (OnSSLServerAuthentication != null)
{
  PopSSLServerAuthenticationEventArgs e = new PopSSLServerAuthenticationEventArgs();
  e.Charset = this.obj._AUc();
  e._CertEncodedB = certEncoded;
  e._CertSubject = certSubject;
  e._CertIssuer = certIssuer;
  e._Status = status;
  // The engine's current verdict is seeded into the args first, so a handler that does not touch
  // Accept leaves the outcome unchanged.
  e._Accept = accept[0];
  try
  {
    OnSSLServerAuthentication(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
  // The handler's decision is copied back through the one-element array, because the engine reads
  // accept[0] after this call returns. This copy runs even if the handler threw. In that case the
  // value is whatever the handler had set before the exception.
  accept[0] = e._Accept;
}
}

/// <summary>
/// Fires the SSLStatus event.
/// </summary>
/// <param name="message"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLStatus(string message)
{
if (OnSSLStatus != null)
{
  PopSSLStatusEventArgs e = new PopSSLStatusEventArgs();
  e.Charset = this.obj._AUc();
  e._Message = message;
  try
  {
    OnSSLStatus(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the StartTransfer event.
/// </summary>
/// <param name="direction"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireStartTransfer(int direction)
{
if (OnStartTransfer != null)
{
  PopStartTransferEventArgs e = new PopStartTransferEventArgs();
  e.Charset = this.obj._AUc();
  e._Direction = direction;
  try
  {
    OnStartTransfer(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// Fires the Transfer event.
/// </summary>
/// <param name="direction"></param>
/// <param name="bytesTransferred"></param>
/// <param name="percentDone"></param>
/// <param name="text"></param>
/// <param name="EOL"></param>
/// <remarks>
/// </remarks>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL)
{
if (OnTransfer != null)
{
  PopTransferEventArgs e = new PopTransferEventArgs();
  e.Charset = this.obj._AUc();
  e._Direction = direction;
  e._BytesTransferred = bytesTransferred;
  e._PercentDone = percentDone;
  // Text is passed as the raw byte array, and the args decode it using the Charset set above.
  e._TextB = text;
  e._EOL = EOL;
  try
  {
    OnTransfer(this, e);
  }
  catch (Exception ex)
  {
    EngineException cex = new EngineException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
    ReportEventError(cex);
    this.obj._6iA(cex);
  }
}
}

/// <summary>
/// This raises the Error event to report an exception that came from some other event handler.
/// Unlike the Fire methods, it does not set Charset, and it does not catch exceptions from the
/// Error handler, so those propagate to the caller of the Fire method.
/// </summary>
private void ReportEventError(EngineException ce)
{
  if (OnError != null)
  {
    PopErrorEventArgs e = new PopErrorEventArgs();
    e._ErrorCode = ce._55A();
    e._Description = ce._WZD();
    OnError(this, e);
  }
}
	
		#endregion


		#region Async Methods

		#region Events

		public delegate void OnConnectCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnConnectCompletedHandler ConnectCompleted;

		public delegate void OnDeleteCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnDeleteCompletedHandler DeleteCompleted;

		public delegate void OnDisconnectCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnDisconnectCompletedHandler DisconnectCompleted;

		public delegate void OnListMessageSizesCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnListMessageSizesCompletedHandler ListMessageSizesCompleted;

		public delegate void OnListMessageUIDsCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnListMessageUIDsCompletedHandler ListMessageUIDsCompleted;

		public delegate void OnLocalizeDateCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnLocalizeDateCompletedHandler LocalizeDateCompleted;

		public delegate void OnRetrieveCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnRetrieveCompletedHandler RetrieveCompleted;

		public delegate void OnRetrieveHeadersCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnRetrieveHeadersCompletedHandler RetrieveHeadersCompleted;

		public delegate void OnSetMessageStreamCompletedHandler(object sender, PopAsyncCompletedEventArgs e);
		/// <summary>
		/// This event is fired when the method completes asynchronously.
		/// </summary>
		public event OnSetMessageStreamCompletedHandler SetMessageStreamCompleted;

		#endregion
		#endregion

		#region Properties
        /// <summary>
        /// Gets or sets an object that can be used to synchronize access to this component.
        /// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot
		{
			get 
			{
				// SyncRoot is stored in the engine, not in syncObj. After it is set, this getter
				// returns the new object while the syncObj field still holds the original.
				return obj._eRe();
			}
			set
			{
				obj._JHC(value);
			}
		}

		/// <summary>
		/// The authentication mechanism to be used when connecting to the mail server.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(PopAuthMechanisms.amUserPassword)]
		[Description("The authentication mechanism to be used when connecting to the mail server.")]
		public PopAuthMechanisms AuthMechanism
		{
			get
			{
				try
				{
				    // The engine stores the mechanism as an int, and it is cast to the enum here.
				    // Values outside the enum pass through unchanged.
				    return (PopAuthMechanisms) this.obj._udd();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._0h((int) value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Used to send additional commands directly to the server.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("Used to send additional commands directly to the server.")]
		public string Command
		{
			get
			{
				try
				{
					// The getter always returns an empty string. Commands are write-only and are
					// sent through the setter.
					return "";
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._Tc(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Shows whether the component is connected.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(false)]
		[Description("Shows whether the component is connected.")]
		public bool Connected
		{
			get
			{
				try
				{
				    return this.obj._eFA();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._P0A(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Category("POP")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall
		{
			get
			{
				try
				{
					FirewallHandle retVal = this.obj._dWc();
					// A null engine handle maps to a null wrapper. The same rule applies to the
					// certificate properties below.
					return retVal != null ? new Firewall(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					// The wrapper is unwrapped to its handle before it reaches the engine, and
					// null passes through as null.
					this.obj._C6b(value != null ? value.Unwrap() : null);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}
		/// <summary>
		/// The designer calls this by name through reflection. Firewall is serialized only when the
		/// engine holds one.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return Firewall != null; }

		/// <summary>
		/// The current status of the component.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(true)]
		[Description("The current status of the component.")]
		public bool Idle
		{
			get
			{
				try
				{
				    return this.obj._MUA();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Instructs the component to include the headers in the MessageText and LocalFile.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(false)]
		[Description("Instructs the component to include the headers in the MessageText and LocalFile.")]
		public bool IncludeHeaders
		{
			get
			{
				try
				{
				    return this.obj._H5E();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._j6b(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The last reply from the server.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The last reply from the server.")]
		public string LastReply
		{
			get
			{
				try
				{
				    return this.obj._uqD();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The path to a local file for downloading the message body.  If the file exists, it is overwritten (optional).
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The path to a local file for downloading the message body.  If the file exists, it is overwritten (optional).")]
		public string LocalFile
		{
			get
			{
				try
				{
				    return this.obj._jxd();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._WgB(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost
		{
			get
			{
				try
				{
				    return this.obj._Ozd();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._BDC(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The server port for POP (default 110).
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(110)]
		[Description("The server port for POP (default 110).")]
		public int MailPort
		{
			get
			{
				try
				{
				    return this.obj._LSb();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._GEd(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The name or address of a mail server (internet post office server).
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The name or address of a mail server (internet post office server).")]
		public string MailServer
		{
			get
			{
				try
				{
				    return this.obj._zUE();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._UAE(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The maximum number of message lines besides headers to retrieve.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(0)]
		[Description("The maximum number of message lines besides headers to retrieve.")]
		public int MaxLines
		{
			get
			{
				try
				{
				    return this.obj._j6E();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._LPD(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Provides the raw message content.
		/// </summary>
		[Category("POP")]
		[Description("Provides the raw message content.")]
		public byte[] MessageB
		{
			get
			{
				try
				{
				    return this.obj._dkD();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Provides the raw message content.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("Provides the raw message content.")]
		public string Message
		{
			get
			{
				try
				{
				    // Message decodes the same bytes that MessageB returns, using the engine
				    // charset. Each read decodes again and allocates a new string.
				    return TextConverter._5ZD(this.obj._dkD(), this.obj._AUc());
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The value of the CC header of the last retrieved message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The value of the CC header of the last retrieved message.")]
		public string MessageCc
		{
			get
			{
				try
				{
				    return this.obj._OpE();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The number of messages in the mailbox.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(0)]
		[Description("The number of messages in the mailbox.")]
		public int MessageCount
		{
			get
			{
				try
				{
				    return this.obj._6ke();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The value of the date header of the last retrieved message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The value of the date header of the last retrieved message.")]
		public string MessageDate
		{
			get
			{
				try
				{
				    return this.obj._EBf();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The value of the from header of the last retrieved message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The value of the from header of the last retrieved message.")]
		public string MessageFrom
		{
			get
			{
				try
				{
				    return this.obj._J5A();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Collection of the message headers as retrieved from the server.
		/// </summary>
		[Category("POP")]
		[Description("Collection of the message headers as retrieved from the server.")]
		public HeaderList MessageHeaders
		{
			get
			{
				try
				{
					// A new HeaderList wrapper around the engine's list is built on every read.
					// The second argument marks it as bound to this component.
					return new nsoftware.IPWorksEDI.HeaderList(obj._4tD(), true);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// A string representation of the full headers of the message as retrieved from the server.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("A string representation of the full headers of the message as retrieved from the server.")]
		public string MessageHeadersString
		{
			get
			{
				try
				{
				    return this.obj._5kb();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Current (selected) message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(1)]
		[Description("Current (selected) message.")]
		public int MessageNumber
		{
			get
			{
				try
				{
				    return this.obj._JBD();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._koA(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// A collection of recipients for the current message.
		/// </summary>
		[Category("POP")]
		[Description("A collection of recipients for the current message.")]
		public MessageRecipientList MessageRecipients
		{
			get
			{
				try
				{
					// A new MessageRecipientList wrapper is built on each read, in the same way as
					// MessageHeaders.
					return new nsoftware.IPWorksEDI.MessageRecipientList(obj._On(), true);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The value of the Reply-To header of the last retrieved message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The value of the Reply-To header of the last retrieved message.")]
		public string MessageReplyTo
		{
			get
			{
				try
				{
				    return this.obj._hPA();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The size in bytes of the current message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(0)]
		[Description("The size in bytes of the current message.")]
		public int MessageSize
		{
			get
			{
				try
				{
				    return this.obj._yjb();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The value of the Subject header of the last retrieved message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The value of the Subject header of the last retrieved message.")]
		public string MessageSubject
		{
			get
			{
				try
				{
				    return this.obj._9gD();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The full text of the message as retrieved from the server.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The full text of the message as retrieved from the server.")]
		public string MessageText
		{
			get
			{
				try
				{
				    return this.obj._KR();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The value of the To header of the last retrieved message.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The value of the To header of the last retrieved message.")]
		public string MessageTo
		{
			get
			{
				try
				{
				    return this.obj._oSD();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The unique identifier of the message as specified by the server.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The unique identifier of the message as specified by the server.")]
		public string MessageUID
		{
			get
			{
				try
				{
				    return this.obj._ZTb();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The password for the mailbox user.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The password for the mailbox user.")]
		public string Password
		{
			get
			{
				try
				{
				    return this.obj._AlD();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._gLc(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("POP")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert
		{
			get
			{
				try
				{
					CertificateHandle retVal = this.obj._Fpb();
					return retVal != null ? new Certificate(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._zZb(value != null ? value.Unwrap() : null);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("POP")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert
		{
			get
			{
				try
				{
					CertificateHandle retVal = this.obj._m0c();
					return retVal != null ? new Certificate(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._bsd(value != null ? value.Unwrap() : null);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>
		/// Whether TLS/SSL is enabled.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(false)]
		[Description("Whether TLS/SSL is enabled.")]
		public bool SSLEnabled
		{
			get
			{
				try
				{
				    return this.obj._kLE();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._yUe(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[Category("POP")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert
		{
			get
			{
				try
				{
					CertificateHandle retVal = this.obj._cD();
					return retVal != null ? new Certificate(retVal) : null;
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}
		/// <summary>
		/// SSLServerCert is read-only and comes from the last connection, so it is never
		/// serialized.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		/// Determines how the component starts the SSL negotiation.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(PopSSLStartModes.sslNone)]
		[Description("Determines how the component starts the SSL negotiation.")]
		public PopSSLStartModes SSLStartMode
		{
			get
			{
				try
				{
				    // SSLStartMode is stored as an int in the engine, in the same way as
				    // AuthMechanism.
				    return (PopSSLStartModes) this.obj._LFb();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._5WA((int) value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		public int Timeout
		{
			get
			{
				try
				{
				    return this.obj._SUC();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._X8c(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// Cumulative size in bytes of messages in the mailbox (including headers).
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue(0L)]
		[Description("Cumulative size in bytes of messages in the mailbox (including headers).")]
		public long TotalSize
		{
			get
			{
				try
				{
				    return this.obj._7yd();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}

		/// <summary>
		/// The user identifier for the mailbox.
		/// </summary>
		[Browsable(true)]
		[Category("POP")]
		[DefaultValue("")]
		[Description("The user identifier for the mailbox.")]
		public string User
		{
			get
			{
				try
				{
				    return this.obj._n4();
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
			set
			{
				try
				{
					this.obj._CAB(value);
				}
				catch (EngineException e)
				{
					throw new IPWorksEDIPopException(e);
				}
			}
		}



		#endregion
		#region Methods

		public string Config(string configurationString)
		{
			// These four queries are answered locally, before the license check, so they work even
			// before any check has run.
			if (configurationString == "NodeID")
			{
				return NodeIdentity._9iE();
			}
			if (configurationString == "BuildInfo")
			{
				return "20.0.8162";
			}
			if (configurationString == "MajorVersion")
			{
				return "20";
			}
			if (configurationString == "LicenseInfo")
			{
				// LicenseInfo passes the current rtk, which may be null when no key was supplied.
				return LicenseManager._pKc(24, typeof(Pop), rtk, "");
			}
			if (!rtk_pass)
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// Every other configuration string goes to the engine. Engine errors surface as
				// IPWorksEDIPopException, like every wrapped property and method here.
				return this.obj._s5E(configurationString);
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		/// <summary>
		/// Connects to the POP server.
		/// </summary>
		public void Connect()
		{
			// Each public method runs the deferred license check first. It executes once, because
			// rtk_pass is set right after.
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._Ixe();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task ConnectAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			// Only one asynchronous call may be pending per instance. asyncMethodName holds the
			// name of the call in progress, and an empty name means none is running. The name is
			// cleared in the worker's finally block, so it resets whether the engine call succeeds
			// or fails.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ConnectAsync";
			// The work runs on a thread-pool thread, so the engine call and the Completed event
			// both happen off the caller's thread. The returned task never faults from an engine
			// error. The error is reported only through the Completed event's error code and
			// description.
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._Ixe();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					// The name is cleared before ConnectCompleted is raised, so a handler may
					// start the next asynchronous call from inside the event without hitting the
					// "not yet completed" check.
					asyncMethodName = "";

					if (ConnectCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						// The error code and description are filled in only when the engine threw.
						// A default-constructed args object therefore signals success.
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						ConnectCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Deletes a message from the mail server.
		/// </summary>
		public void Delete()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._Dme();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task DeleteAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DeleteAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._Dme();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (DeleteCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						DeleteCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Disconnects from the mail server.
		/// </summary>
		public void Disconnect()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._bTA();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task DisconnectAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DisconnectAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._bTA();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (DisconnectCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						DisconnectCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Processes events from the internal message queue.
		/// </summary>
		public void DoEvents()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._CDD();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		/// <summary>
		/// Interrupts the current method.
		/// </summary>
		public void Interrupt()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._rvD();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		/// <summary>
		/// Downloads all the message sizes from the mailbox.
		/// </summary>
		public void ListMessageSizes()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._G1d();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task ListMessageSizesAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListMessageSizesAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._G1d();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (ListMessageSizesCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						ListMessageSizesCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Downloads all the message UIDs from the mailbox.
		/// </summary>
		public void ListMessageUIDs()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._Tdd();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task ListMessageUIDsAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ListMessageUIDsAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._Tdd();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (ListMessageUIDsCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						ListMessageUIDsCompleted(this, e);
					}
				}
			});
		}

		/// <summary>
		/// Localizes the supplied date object.
		/// </summary>
		public string LocalizeDate(string dateTime)
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				return this.obj._u5(dateTime);
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task<string> LocalizeDateAsync(string dateTime)
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "LocalizeDateAsync";
			// This is the only asynchronous method that returns a value. The result stays null
			// when the engine throws, so a null result together with a set error code in
			// LocalizeDateCompleted marks failure.
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				string result = null;
				try
				{
					result = this.obj._u5(dateTime);
				}
				catch (EngineException ex)
				{
					exn = ex;
				}
				finally
				{
					asyncMethodName = "";

					if (LocalizeDateCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						LocalizeDateCompleted(this, e);
					}
				}
				// The return sits after the finally block, so LocalizeDateCompleted is raised
				// before the task's result becomes available to an awaiter.
				return result;
			});
		}
		/// <summary>
		/// Resets the current message.
		/// </summary>
		public void Reset()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._IAD();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		/// <summary>
		/// Retrieves the current message.
		/// </summary>
		public void Retrieve()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._zyD();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task RetrieveAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "RetrieveAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._zyD();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (RetrieveCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						RetrieveCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Retrieves the headers of the current message.
		/// </summary>
		public void RetrieveHeaders()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				this.obj._EnB();
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task RetrieveHeadersAsync()
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "RetrieveHeadersAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					this.obj._EnB();
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (RetrieveHeadersCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						RetrieveHeadersCompleted(this, e);
					}
				}
			});
		}
		/// <summary>
		/// Set a read only stream for the message when sending.
		/// </summary>
		public void SetMessageStream(System.IO.Stream messageStream)
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			try
			{
				// The stream is wrapped by StreamHelper before the engine sees it. The caller
				// keeps ownership of messageStream.
				this.obj._MKE(StreamHelper._snb(messageStream));
			}
			catch (EngineException e)
			{
				throw new IPWorksEDIPopException(e);
			}
		}
		public System.Threading.Tasks.Task SetMessageStreamAsync(System.IO.Stream messageStream)
		{
			if (!rtk_pass) 
			{
				DoLicenseCheck();
				rtk_pass = true;
			}
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetMessageStreamAsync";
			return System.Threading.Tasks.Task.Run(() =>
			{
				EngineException exn = null;
				try
				{
					// The stream is wrapped on the worker thread, so it must stay open until
					// SetMessageStreamCompleted fires.
					this.obj._MKE(StreamHelper._snb(messageStream));
					return;
				}
				catch (EngineException ex)
				{
					exn = ex;
					return;
				}
				finally
				{
					asyncMethodName = "";

					if (SetMessageStreamCompleted != null)
					{
						PopAsyncCompletedEventArgs e = new PopAsyncCompletedEventArgs();
						if (exn != null)
						{
							e._ErrorCode = exn._55A();
							e._Description = exn._WZD();
						}
						SetMessageStreamCompleted(this, e);
					}
				}
			});
		}

		#endregion
	}
}
