using System;
using Core;

namespace Ibe200.Database
{

  /// <summary>
  /// Internal version of MessageMDN that supports both POP / SMTP parameters.
  /// </summary>
  internal class MdnSender : As2ReceiverControl, IListingEvents, IBaseEvents, IProtocolEventSink
  {
    // **** Start POP specific properties ****
    /// <summary>
    /// POP connection
    /// </summary>
    private PopClient popClient;

    private ITransferEvents2 eventSink;

    /// <summary>
    /// Host used when no dedicated server is configured.
    /// </summary>
    public string defaultHost = "";
    /// <summary>
    /// Recipient address of the receipt.
    /// </summary>
    public string recipientAddress = "";
    /// <summary>
    /// Sender address of the receipt.
    /// </summary>
    public string senderAddress = "";

    // **** Start SMTP specific properties ****
    /// <summary>
    /// SMTP connection
    /// </summary>
    private SmtpClient smtpClient;

    /// <summary>
    /// POP server DNS name or IP address.
    /// </summary>
    public string popServer = "";

    /// <summary>
    /// SMTP server DNS name or IP address.
    /// </summary>
    public string smtpServer = "";

    /// <summary>
    /// SMTP Server username to log in with.
    /// </summary>
    public string smtpUser = "";

    /// <summary>
    /// SMTP Server password to log in with.
    /// </summary>
    public string smtpPassword = "";

    // *** Start port ranges (specific to each protocol) ***
    /// <summary>
    /// POP port
    /// </summary>
    public int popPort = 110;

    /// <summary>
    /// SMTP port
    /// </summary>
    public int smtpPort = 25;

    /// <summary>
    /// Set parameters.
    /// </summary>
    public MdnSender(object events, object context)
        : base(new NullEventSink(), context)
    {
      // Events are kept only when they implement ITransferEvents2; any other object leaves
      // eventSink null, and every Fire method then does nothing.
      if (events is ITransferEvents2)
        eventSink = (ITransferEvents2)events;

      // Both clients get this instance as their event sink, so their errors, status and transfer
      // events come back through the explicit interface methods below.
      popClient = new PopClient(this, context);
      smtpClient = new SmtpClient(this, context);

      // The same value 3 goes to both clients here and in ResetState; SetTimeouts later passes any
      // value through the same call. An EngineException from either call is swallowed, so the
      // object is still built when the setting is rejected.
      try
      {
        popClient._5WA(3);
        smtpClient._5WA(3);
      }
      catch (EngineException) { }

      // The AS2 header values are emptied because this receiver takes its addresses from the mail
      // headers; AsyncMdnFlag is set so the receipt goes back as a separate message.
      As2FromHeader = "";
      As2ToHeader = "";
      As2VersionHeader = "";
      AsyncMdnFlag = true;
    }

    /// <summary>
    /// Sets the object that receives the events.
    /// </summary>
    public override void _7Ob(object events)
    {
      // Caching the sink before calling the base keeps eventSink in step with the events object
      // the base now holds.
      if (events is ITransferEvents2)
        eventSink = (ITransferEvents2)events;
      base._7Ob(events);
    }

    /// <summary>
    /// Reads the current message from the POP connection.
    /// </summary>
    /// <remarks>
    /// <para>Fills the request stream, the headers and the receipt addresses.</para>
    /// </remarks>
    public override void ReadHttpRequest()
    {
      // This call comes first; the data, headers and addresses read after it are taken from the
      // current POP message.
      popClient._zyD();
      this.RequestStream = new MemoryReadStream(popClient._dkD());
      SetHeaders(popClient._4tD());
      // The receipt goes back to the sender of the incoming mail, so that message's sender header
      // becomes recipientAddress and its From header becomes senderAddress.
      recipientAddress = popClient._J5A();
      senderAddress = popClient._oSD();
    }

    /// <summary>
    /// Applies the stored settings just before a send, so changes made through GetSetProperty take
    /// effect on the next send. An empty smtpServer falls back to defaultHost.
    /// </summary>
    private void PrepareSmtp()
    {
      if (!smtpServer.Equals(""))
        smtpClient._Vb(smtpServer);
      else
        smtpClient._Vb(defaultHost);

      smtpClient._7mE(smtpPort);

      // Empty user or password leaves the client's previous value in place instead of clearing it.
      if (!smtpUser.Equals(""))
        smtpClient._Y3(smtpUser);

      if (!smtpPassword.Equals(""))
        smtpClient._QYd(smtpPassword);

      // The POP password is always handed to the SMTP client, even when smtpPassword was set just
      // above.
      smtpClient._BDC(GetPassword());
    }

    /// <summary>
    /// Prepares the receipt and sends it over SMTP.
    /// </summary>
    public override void SendResponse()
    {
      // The error is held back so the status files are written whether the send worked or not, and
      // only then is it rethrown.
      EngineException e = null;
      try
      {
        bool receipt = TrySendDisposition(); // prepare response
        if (receipt)
        {
          // SMTP settings are applied only when a receipt was requested; with no receipt nothing
          // is sent, but status files are still written.
          PrepareSmtp();
          smtpClient._CZ();
        }
      }
      catch (EngineException ex) { e = ex; }
      if (InSituRequest != null) WriteStatusFiles(e);
      if (e != null) throw e;
    }

    /// <summary>
    /// Prepares the receipt and, if one was requested, sends it with the given data.
    /// </summary>
    public void SendData(string data)
    {
      // Unlike SendResponse, this path does not call PrepareSmtp, so the server and login set by
      // an earlier send are used.
      if (TrySendDisposition())
        smtpClient._KpD(data);
    }

    /// <summary>
    /// For sending receipts with the POP3/SMTP servers.
    /// </summary>
    public void SendText(string text)
    {
      // Sends raw text with the current settings; it does not check whether a receipt was
      // requested.
      PrepareSmtp();
      smtpClient._6AB(text);
    }

    /// <summary>
    /// Prepares the receipt message.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Returns false if no receipt was requested, otherwise fills the SMTP message and returns true.
    /// </para></remarks>
    public bool TrySendDisposition()
    {
      // The log files are opened on demand so that the messages below have somewhere to go even
      // when no receipt is sent.
      if (!LogWriter._Y6B() && !LogWriter._qgB()) { LogWriter._gvE(); LogWriter._Ycb(); }
      // An empty Disposition-Notification-To means the partner asked for no receipt. That is a
      // normal outcome that returns false, not an error.
      if (this.DispositionNotificationTo.Equals(""))
      {
        if (LogEnabled(StatusLogLevel))
          LogWriter._KFE(".log", "No response was requested. Finished!");
        return false;
      }
      try
      {
        smtpClient._buC(senderAddress);
        smtpClient._fEE(recipientAddress);
        smtpClient._Zec("Message Disposition Notification for " + GetMessageIdHeader());
        // The literal "*" is passed unchanged; what the client does with it depends on the client.
        smtpClient._l9D("*");
        smtpClient._qRB(Receipt.GetContentType());
        smtpClient._fcE(Receipt.GetData());

        if (LogEnabled(StatusLogLevel))
        {
          LogWriter._KFE(".log", "---BEGIN RESPONSE---\r\n");
          // This log copy holds only From, To and Subject, as the note line below says; the body
          // is written in full.
          LogWriter._KFE(".log", "From: " + senderAddress + _yNb);
          LogWriter._KFE(".log", "To: " + recipientAddress + _yNb);
          LogWriter._KFE(".log", "Subject: Message Disposition Notification for " + GetMessageIdHeader() + _yNb);
          LogWriter._KFE(".log", "<Note: this is not the complete list of SMTP headers.>");
          LogWriter._KFE(".log", "\r\n\r\n");
          LogWriter._lvE(".log", Receipt.GetData());
          LogWriter._KFE(".log", "\r\n---END RESPONSE---\r\n");
        }
        return true;
      }
      catch (EngineException ex)
      {
        // A failure is written to the status log and to the error log, each gated by its own
        // level, and then rethrown to the caller.
        if (LogEnabled(StatusLogLevel))
          LogWriter._KFE(".log", "\r\n\r\nFAILURE: " + ex._WZD());

        if (LogEnabled(ErrorsLogLevel))
          LogWriter._KFE(".err", "FAILURE: " + ex._WZD());

        throw ex;
      }
    }

    protected internal override string GetRecipientAddress()
    {
      return recipientAddress;
    }
    protected internal override string GetSenderAddress()
    {
      return senderAddress;
    }

    /// <summary>
    /// Sets the error information and fires the Error event.
    /// </summary>
    public void FireError(int code, string message)
    {
      if (eventSink != null)
        eventSink.FireError(code, message);
    }

    void IListingEvents.FireError(int code, string message)
    {
      FireError(code, message);
    }

    void IProtocolEventSink.FireError(int code, string message)
    {
      FireError(code, message);
    }


    /// <summary>
    /// Passes connection status information to the parent Pop or SMTP class.
    /// </summary>
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
      if (eventSink != null)
        eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
    }

    void IListingEvents.FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
      FireConnectionStatus(connectionEvent, statusCode, description);
    }

    void IProtocolEventSink.FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
      FireConnectionStatus(connectionEvent, statusCode, description);
    }

    protected internal override string GetSetProperty(ConfigItem item)
    {
      // Each branch works both ways: when _ahB() is true it returns the current value as a string,
      // otherwise it stores the new value. Either way, reaching the end returns an empty string.
      if (item._Kxc("AcceptAnyServerCert") || item._Kxc("AcceptAnySSLServerCert"))
      {
        // Only the POP client's value is read back; on set, both clients get the same value, so
        // they should agree.
        if (item._ahB())
          return popClient._XfE() + "";
        popClient._eLE(item._wBB());
        smtpClient._eLE(item._wBB());
      }
      else if (item._Kxc("SMTPPort"))
      {
        if (item._ahB())
          return smtpPort + "";
        smtpPort = item._6iD();
      }
      else if (item._Kxc("POPPort"))
      {
        if (item._ahB())
          return popPort + "";
        popPort = item._6iD();
      }
      else if (item._Kxc("SMTPServer"))
      {
        if (item._ahB())
          return smtpServer + "";
        smtpServer = item._nGB();
      }
      else if (item._Kxc("POPServer"))
      {
        if (item._ahB())
          return popServer + "";
        popServer = item._nGB();
      }
      else if (item._Kxc("SMTPUser"))
      {
        if (item._ahB())
          return smtpUser + "";
        smtpUser = item._nGB();
      }
      else if (item._Kxc("SMTPPassword"))
      {
        if (item._ahB())
          return smtpPassword + "";
        smtpPassword = item._nGB();
      }
      else if (item._Kxc("SMTPAuthMechanism"))
      {
        if (item._ahB())
          return smtpClient._udd() + "";
        smtpClient._0h(item._6iD());
      }
      else if (item._Kxc("SMTPSSLStartMode"))
      {
        if (item._ahB())
          return smtpClient._LFb() + "";
        // SMTPSSLStartMode is stored through _5WA, the same call the constructor and SetTimeouts
        // use.
        smtpClient._5WA(item._6iD());
      }
      else if (item._Kxc("DetachedSignature"))
      {
        if (item._ahB())
          return _3d + "";
        _3d = item._wBB();
      }
      else if (item._Kxc("SMTPUseIPv6"))
      {

        if (item._ahB())
          return smtpClient._XCc() + "";
        smtpClient._wvC(item._wBB());
      }
      else if (item._Kxc("POPUseIPv6"))
      {

        if (item._ahB())
          return popClient._XCc() + "";
        popClient._wvC(item._wBB());
      }
      else return base.GetSetProperty(item);
      return "";
    }
    /// <summary>
    /// Sets the password of the POP connection.
    /// </summary>
    public override void SetPassword(string value)
    {
      // This password is also used for SMTP, because PrepareSmtp copies it across.
      popClient._BDC(value);
    }

    /// <summary>
    /// Gets the password of the POP connection.
    /// </summary>
    public override string GetPassword()
    {
      return popClient._Ozd();
    }


    /// <summary>
    /// Sets the Receipt recipient
    /// </summary>
    /// <remarks>
    /// The Receipt recipient e-mail address. This is the Message Disposition
    /// Notification recipient ("To" field in the message header), most likely the originator of the
    /// AS1 message.
    /// </remarks>
    /// <param name="value"></param>
    public void SetRecipientAddress(string value)
    {
      recipientAddress = value;
    }

    /// <summary>
    /// Get the Receipt recipient
    /// </summary>
    public string ReadRecipientAddress()
    {
      return recipientAddress;
    }

    /// <summary>
    /// Specifies the sender of the return Receipt e-mail.
    /// </summary>
    /// <param name="value"></param>
    public void SetSenderAddress(string value)
    {
      senderAddress = value;
    }
    /// <summary>
    /// Gets the sender of the return Receipt e-mail.
    /// </summary>
    public string ReadSenderAddress()
    {
      return senderAddress;
    }



    /// <summary>
    /// Status of the POP connection.
    /// </summary>
    public string GetPopStatus()
    {
      return popClient._OpE();
    }

    /// <summary>
    /// Number of messages in the POP mailbox.
    /// </summary>
    public int GetPopMessageCount()
    {
      return popClient._6ke();
    }

    /// <summary>
    /// Last line received from the POP server.
    /// </summary>
    public string GetPopLastLine()
    {
      return popClient._EBf();
    }

    /// <summary>
    /// Sender header of the current POP message.
    /// </summary>
    public string GetPopSenderHeader()
    {
      return popClient._J5A();
    }

    /// <summary>
    /// Mailbox name of the POP connection.
    /// </summary>
    public string GetPopMailboxName()
    {
      return popClient._5kb();
    }

    /// <summary>
    /// Selects a message and retrieves it when connected.
    /// </summary>
    public void RetrievePopMessage(int index)
    {
      popClient._koA(index);
      if (popClient._eFA())
        popClient._EnB();
    }

    /// <summary>
    /// Size of the current message.
    /// </summary>
    public int GetPopMessageSize()
    {
      return popClient._JBD();
    }

    /// <summary>
    /// UIDL of current message.
    /// </summary>
    public string GetPopMessageUid()
    {
      return popClient._hPA();
    }

    /// <summary>
    /// Octets of the current message.
    /// </summary>
    public int GetPopMessageOctets()
    {
      return popClient._yjb();
    }
    /// <summary>
    /// Identification string of the current message.
    /// </summary>
    public string GetPopMessageId()
    {
      return popClient._9gD();
    }

    /// <summary>
    /// Text of the current message.
    /// </summary>
    public string GetPopMessageText()
    {
      return popClient._KR();
    }

    /// <summary>
    /// From header of the current message.
    /// </summary>
    public string GetPopFromHeader()
    {
      return popClient._oSD();
    }

    /// <summary>
    /// Subject of the current message.
    /// </summary>
    public string GetPopSubject()
    {
      return popClient._ZTb();
    }

    /// <summary>
    /// Sets the POP filter.
    /// </summary>
    public void SetPopFilter(string value)
    {
      popClient._CAB(value);
    }

    /// <summary>
    /// Gets the POP filter.
    /// </summary>
    public string GetPopFilter()
    {
      return popClient._n4();
    }

    /// <summary>
    /// Sets the POP path.
    /// </summary>
    public void SetPopPath(string value)
    {
      popClient._gLc(value);
    }

    /// <summary>
    /// Gets the POP path.
    /// </summary>
    public string GetPopPath()
    {
      return popClient._AlD();
    }

    /// <summary>
    /// Connects to the POP server and retrieves the last message, if any.
    /// </summary>
    public void ConnectPop()
    {
      // An empty popServer falls back to defaultHost, the same rule as PrepareSmtp.
      if (!popServer.Equals(""))
        popClient._UAE(popServer);
      else
        popClient._UAE(defaultHost);

      popClient._GEd(popPort);
      popClient._Ixe();

      // POP message numbers start at 1, so i is the newest message. An empty mailbox (count 0)
      // connects but retrieves nothing.
      int i = popClient._6ke();
      if (i > 0)
      {
        popClient._koA(i);
        popClient._EnB();
      }
    }



    /// <summary>
    /// Initializes the MDN to default values.
    /// </summary>
    public override void ResetState()
    {
      base.ResetState();
      defaultHost = "";
      recipientAddress = "";
      senderAddress = "";
      popServer = "";
      smtpServer = "";
      smtpUser = "";
      smtpPassword = "";
      popPort = 110;
      smtpPort = 25;
      // New clients replace the old ones instead of being reset, so client settings made earlier
      // (SSL, certificates, filter) are lost and must be applied again.
      popClient = new PopClient(this, _Pd);
      smtpClient = new SmtpClient(this, _Pd);
      try
      {
        popClient._5WA(3);
        smtpClient._5WA(3);
      }
      catch (EngineException) { }

      As2FromHeader = "";
      As2ToHeader = "";
      As2VersionHeader = "";
      AsyncMdnFlag = true;
    }

    /// <summary>
    /// Resets the POP state for reuse.
    /// </summary>
    public void ClearPopState()
    {
      popClient._bTA();
    }
    /// <summary>
    /// True if the POP connection is active.
    /// </summary>
    /// <see cref="PopClient"/>
    public bool IsPopConnected()
    {
      return popClient._eFA();
    }

    /// <summary>
    /// Sets a flag of the POP connection.
    /// </summary>
    public void SetPopFlag(bool value)
    {
      popClient._P0A(value);
    }

    /// <summary>
    /// Releases the POP connection.
    /// </summary>
    public void DisposePop()
    {
      popClient._Dme();
    }

    /// <summary>
    /// Host used when no dedicated server is configured.
    /// </summary>
    public string GetDefaultHost()
    {
      return defaultHost;
    }
    /// <summary>
    /// Sets the host used when no dedicated server is configured.
    /// </summary>
    public void SetDefaultHost(string value)
    {
      defaultHost = value;
    }
    public override void SetUseSsl(bool value)
    {
      base.SetUseSsl(value);
      // The null checks are needed because the base constructor may call this virtual method
      // before the clients are created.
      if (popClient != null)
        popClient._lEA(value);
      if (smtpClient != null)
        smtpClient._lEA(value);
    }

    public void FireHeader(string field, string value)
    {
      if (eventSink != null)
        eventSink.FireHeader(field, value);
    }

    // --- rec'ing email //
    public void NotifyProgress(int progress, int total) {}
    public virtual void NotifyStatus(int code, string message) {}

    public void FireMessageList(int something, string somethingElse, int anotherSomethingElse)
    {
    }
    public void FireExpand(string foo)
    {
    }

    public virtual void FirePITrail(int direction, string message)
    {
      if (eventSink != null)
        eventSink.FirePITrail(direction, message);
    }

    void IListingEvents.FirePITrail(int direction, string message)
    {
      FirePITrail(direction, message);
    }

    void IProtocolEventSink.FirePITrail(int direction, string message)
    {
      FirePITrail(direction, message);
    }

    public virtual void NotifyStartTransfer()
    {
      if (this.eventSink != null)
        this.eventSink.FireStartTransfer();
    }
    public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone)
    {
      // Only the byte count is passed on; direction and percentDone are dropped.
      if (eventSink != null)
        eventSink.FireTransfer(bytesTransferred);
    }
    public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool eol)
    {
      if (eventSink != null)
        eventSink.FireTransfer(bytesTransferred);
    }
    public virtual void NotifyEndTransfer()
    {
      if (eventSink != null)
        eventSink.FireEndTransfer();
    }

    public void FireSSLStatus(string status)
    {
      if (eventSink != null)
        eventSink.FireSSLStatus(status);
    }
    public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer,
      string status, bool[] accept)
    {
      if (eventSink != null)
        eventSink.FireSSLServerAuthentication(certEncoded, subject, issuer, status, accept);
    }

    public void SetSslSettings(FirewallHandle settings)
    {
      if (popClient != null) popClient._C6b(settings);
      if (smtpClient != null) smtpClient._C6b(settings);
    }
    public FirewallHandle GetSslSettings()
    {
      // When both clients exist, only the POP client's settings are returned; SetSslSettings keeps
      // the two equal.
      if (popClient != null) return popClient._dWc();
      if (smtpClient != null) return smtpClient._dWc();
      return null;
    }
    public void SetAttachment(CertificateHandle certificate)
    {
      popClient._zZb(certificate);
      smtpClient._zZb(certificate);
    }
    public CertificateHandle GetAttachments2()
    {
      return popClient._Fpb();
    }
    public CertificateHandle GetPrimaryAttachment()
    {
      return popClient._cD();
    }

    public int GetSslStartMode()
    {
      return popClient._LFb();
    }
    public void SetTimeouts(int value)
    {
      popClient._5WA(value);
      smtpClient._5WA(value); 
    }
    protected internal override SpecDefinition CreateTestCase()
    {
      return _cyd(ReadRecipientAddress(), ReadSenderAddress());
    }
  }
}
