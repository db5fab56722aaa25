using System;
using System.Text;
using System.IO;
using Core;

namespace Ibe200.Database
{
  // Sends AS1 messages and receipts through SMTP and reads mail through POP.
  internal class InSituTestSender : As2Sender, IProtocolEventSink, IBaseEvents, IListingEvents
  {
    // *** private members *** //
    string resolvedMdnTo="";

    /// <summary>
    /// Starts as the shared default buffer and is replaced by BuildMessage; Reset puts the default
    /// back.
    /// </summary>
    byte[] messageBody=ProcessorBase._RGA; // actually gets written to message output (as body)
    // *** end private members *** //

    /// <summary>
    /// POP connection
    /// </summary>
    private PopClient popClient;
    private IConnectionEvents connectionEvents;

    // *** Smtp/Pop parameters
    /// <summary>
    /// SMTP Service
    /// </summary>
    private SmtpClient smtpClient;

    /// <summary>
    /// Host used when no dedicated server is configured.
    /// </summary>
    public string defaultHost="";
    /// <summary>
    /// Sender address of the message.
    /// </summary>
    public string senderAddress="";

    /// <summary>
    /// Recipient address of the message.
    /// </summary>
    public string recipientAddress="";

    /// <summary>
    /// POP server DNS name or IP address.
    /// </summary>
    public string popServer="";

    /// <summary>
    /// SMTP server DNS name or IP address.
    /// </summary>
    public string smtpServer="";

    /// <summary>
    /// SMTP Server username to login with.
    /// </summary>
    public string smtpUser="";

    /// <summary>
    /// SMTP Server password to login with.
    /// </summary>
    public string smtpPassword="";

    /// <summary>
    /// POP port
    /// </summary>
    public int popPort=110;

    /// <summary>
    /// SMTP port
    /// </summary>
    public int smtpPort=25;

    // InSitu setup stuff //
    /// <summary>
    /// InSitu email address
    /// </summary>
    private string inSituEmail="";

    /// <summary>
    /// InSitu mail server
    /// </summary>
    private string inSituMailServer="";

    /// <summary>
    /// InSitu cert file
    /// </summary>
    private string inSituCertFile="";

    /// <summary>
    /// Insitu cert subject
    /// </summary>
    private string inSituCertSubject="";

    /// <summary>
    /// InSitu cert password
    /// </summary>
    private string inSituCertPassword="";

    public InSituTestSender(object events, object context) : base(new NullEventSink(),context)
    {
      // The event sink is read after the clients are created, so events fired during setup reach
      // no sink. Only IConnectionEvents objects are kept.
      popClient = new PopClient(this,context);
      smtpClient = new SmtpClient(this,context);
      try 
      {
        // Unlike the receiver, any Exception is swallowed here, not just EngineException.
        popClient._5WA(3);
        smtpClient._5WA(3);
      } 
      catch(Exception) {}
      if (events is IConnectionEvents)
        connectionEvents = (IConnectionEvents)events;
    }
    protected internal override void InitStandardHeaders()
    {
      // The AS2 header names are emptied before the base adds its standard headers, so the AS2
      // From, To and Version headers are left out of mail messages.
      As2FromHeaderName=""; As2ToHeaderName=""; As2VersionHeaderName="";
      base.InitStandardHeaders();
    }
    /// <summary>
    /// Reads the current POP message as the received receipt.
    /// </summary>
    /// <remarks>
    /// <para>Also takes the sender and recipient addresses from its headers.</para>
    /// </remarks>
    public void LoadSenderHeaders()
    {
      popClient._zyD();
      // The current POP message is taken as the receipt that came back. Its sender header becomes
      // recipientAddress, which reverses the direction of the received mail.
      SetReceivedMdn(new MdnMessage(popClient._5kb(), popClient._dkD(),false));
      senderAddress=popClient._oSD();
      recipientAddress=popClient._J5A();
    }

    protected internal override string GetOriginatorId() 
    {
      return senderAddress;
    }
    protected internal override string GetRecipientId()
    {
      return recipientAddress;
    }

    /// <summary>
    /// Evaluates the security and receipt settings of the outgoing message.
    /// </summary>
    public void CheckSignedReceipt()
    {
      GetSigningCertificate();
      // The flags computed here are not used; the method only calls the getters.
      bool f=GetEncryptionCerts()._zNE()>0 && !GetEncryptionAlgorithm().Equals("");
      GetCompressionFormat();
      bool l=!MdnTo.Equals("") && (GetMdnOptions().ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("signed-receipt-protocol",StringComparison.Ordinal)!=-1);
    }

    /// <summary>
    /// Unlike the receiver's version, this does not copy the POP password to SMTP.
    /// </summary>
    private void PrepareSmtp()
    {
      if (!smtpServer.Equals(""))
        smtpClient._Vb(smtpServer);
      else
        smtpClient._Vb(defaultHost);

      smtpClient._7mE(smtpPort);

      if (!smtpUser.Equals(""))
        smtpClient._Y3(smtpUser);

      if (!smtpPassword.Equals(""))
        smtpClient._QYd(smtpPassword);
    }

    /// <summary>
    /// Builds the message and sends it over SMTP.
    /// </summary>
    /// <remarks>
    /// During an InSitu test the request and result files are written as well.
    /// </remarks>
    public void SendMessage()
    {
      BuildMessage();
      PrepareSmtp();

      // During a test, the exact headers and body are saved as the request copy before sending, so
      // the saved file matches what was mailed even when the send fails.
      if (CurrentInSitu!=null) 
      {
        ReceivedData=new ByteBuffer();
        ReceivedData._NO(Encoding.ASCII.GetBytes(OutgoingHeaders + _yNb));
        ReceivedData._NO(messageBody);
      }
      SentData=new ByteBuffer();

      // The files are written in finally so that a test always leaves its request files. When
      // sending failed, the error text is also written to the result file before rethrowing.
      EngineException tex=null;
      try 
      {
        smtpClient._CZ();
      } 
      catch (EngineException tex1) 
      {
        tex=tex1;
      } 
      finally 
      {
        if (CurrentInSitu != null) 
        {
          WriteInSituFile("", CurrentInSitu.leftGroup._r9e, false);
          if (CurrentInSitu.leftGroup._0AA!=null) 
            WriteInSituFile("", CurrentInSitu.leftGroup._0AA, false);
        }
        if (tex != null) 
        {
          if (CurrentInSitu != null) 
          {
            string text = tex._WZD();
            WriteInSituFile(text, CurrentInSitu.child, false);
          }
          throw tex;
        }
      }
    }

    /// <summary>
    /// Send message or send response
    /// </summary>
    public void SendData(string data)
    {
      // Builds first so the SMTP client has a full message; PrepareSmtp is not called, so the
      // server and login from the last send are used.
      BuildMessage();
      smtpClient._KpD(data);
    }

    public void SendText(string text)
    {
      PrepareSmtp();
      smtpClient._6AB(text);
    }

    /// <summary>
    /// Initializes the Sender receipt.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      resolvedMdnTo="";
      messageBody=ProcessorBase._RGA;

      defaultHost="";
      senderAddress="";
      recipientAddress="";
      popServer="";
      smtpServer="";
      smtpUser="";
      smtpPassword="";

      popPort=110;
      smtpPort=25;

      // New clients replace the old ones, so SSL, certificate and POP filter settings must be
      // applied again after Reset.
      popClient = new PopClient(this,_Pd);
      smtpClient = new SmtpClient(this,_Pd);
      try 
      {
        popClient._5WA(3);
        smtpClient._5WA(3);
      } 
      catch(Exception) {}
    }
    
    /// <summary>
    /// Builds the outgoing message and fills the SMTP message.
    /// </summary>
    public void BuildMessage()
    {
      try 
      { // fill message data for sending.
        CheckSignedReceipt();
        // The flag is set before PrepareOutgoing builds the stream that the loop below reads.
        _rQA=true;
        MemoryOutputStream bH=new MemoryOutputStream(); 
        StreamHelper mM=PrepareOutgoing();
        try 
        {
          int i=0;
          byte[] b=new byte[4096];
          // Copies in 4096-byte blocks until the read returns 0. An IOException becomes an
          // EngineException with code -1, so callers only handle one exception type.
          while ((i=mM._9Ad(b, 0, b.Length))>0) 
            bH._qZd(b,0,i);
        } 
        catch (IOException ex) 
        {
          throw new EngineException(-1,"Error creating message: "+EngineException._jNc(ex));
        }
        finally 
        {
          // The digest is filled with a default if the build did not set one, even when reading
          // failed, so later receipt checks never see it null.
          if (MicDigest==null)
            MicDigest = Security._bMA();
          try 
          { 
            // A failure to close is ignored so that it cannot hide an error already thrown.
            mM._lH(); 
          } 
          catch (IOException) { }
        }
        messageBody=bH._FsB();
        smtpClient._buC(senderAddress);
        smtpClient._fEE(recipientAddress);
        smtpClient._Zec(GetSubject());

        string to="";
        // "*" means the receipt address is worked out from this object and the sender. The result
        // is kept so GetMessageId can report the real address.
        if (MessageId.Equals("*"))
        {
          to=HeaderUtil._mdf(HeaderUtil._UTE(this),senderAddress);
          resolvedMdnTo=to;
        }
        else to=MessageId;
        smtpClient._l9D(to);

        string header="";
        // A Content-Type line is added only when none was set explicitly and _S6D() gives one;
        // this avoids a duplicate header.
        if (ContentTypeHeader.Equals("") && !_S6D().Equals(""))
          header="Content-Type: "+_S6D()+_yNb;

        header+=OutgoingHeaders;
        smtpClient._qRB(header);
        smtpClient._fcE(messageBody);
        if (IsLogEnabled(StatusLogTag))
        {
          logger._KFE(".log","---BEGIN REQUEST---\r\n");
          logger._KFE(".log","From: "+senderAddress+_yNb);
          logger._KFE(".log","To: "+recipientAddress+_yNb);
          logger._KFE(".log","Subject: "+GetSubject()+_yNb);
          logger._KFE(".log","Message-Id: <"+smtpClient._MfB()+">\r\n");
          logger._KFE(".log","<Note: this is not the complete list of SMTP headers.>");
          logger._KFE(".log","\r\n\r\n");
          logger._lvE(".log",messageBody);
          logger._KFE(".log","\r\n---END REQUEST---\r\n");
        }
      } 
      catch (EngineException ex) 
      {
        // The error is added to DebugInfo and to both logs before being rethrown unchanged.
        DebugInfo=DebugInfo+"[AS1Sender] ERROR: "+ex._WZD()+_yNb;

        if (IsLogEnabled(StatusLogTag))
          logger._KFE(".log","\r\n\r\nFAILURE: "+ex._WZD());

        if (IsLogEnabled(ErrorLogTag))
          logger._KFE(".err","FAILURE: "+ex._WZD());
        throw ex;
      }
    }
    // SMTP methods for sending receipt //
    /// <summary>
    /// Fires error event
    /// </summary>
    /// <param name="code">Integer code for error</param>
    /// <param name="message">Error message</param>
    public override void FireError(int code, string message)
    {
      if (connectionEvents!=null)
        connectionEvents.FireError(code, message);
    }
    // These events are used by both POP and SMTP Senders //
    /// <summary>
    /// Send connection status event information
    /// </summary>
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
      if (connectionEvents!=null)
        connectionEvents.FireConnectionStatus(connectionEvent, statusCode, description);
    }
    void IProtocolEventSink.FireConnectionStatus(string connectionEvent, int statusCode, string description)
    {
      FireConnectionStatus(connectionEvent, statusCode, description);
    }
    void IListingEvents.FireConnectionStatus(string connectionEvent, int statusCode, string description) 
    {
      FireConnectionStatus(connectionEvent, statusCode, description);
    }

    /// <summary>
    /// Sets the sender of an AS1 message.
    /// </summary>
    public void SetSenderAddress(string value) 
    {
      senderAddress=value;
    }

    /// <summary>
    /// Gets the sender of an AS1 message.
    /// </summary>
    public string ReadSenderAddress()
    {
      return senderAddress;
    }

    /// <summary>
    /// Sets the recipient of an AS1 message.
    /// </summary>
    public void SetRecipientAddress(string value)
    {
      recipientAddress=value;
    }

    /// <summary>
    /// Gets the recipient of an AS1 message.
    /// </summary>
    public string ReadRecipientAddress()
    {
      return recipientAddress;
    }
    
    protected internal override string HandleConfigProperty(ConfigItem item)
    {
      if (item._Kxc("AcceptAnyServerCert") || item._Kxc("AcceptAnySSLServerCert"))
      {
        // The getter reads only the POP client; the setter writes the same value to both clients.
        if (item._ahB()) return popClient._XfE()+"";
        popClient._eLE(item._wBB());
        smtpClient._eLE(item._wBB());
      }
      else if (item._Kxc("SMTPPort"))
      {
        if (item._ahB()) return smtpPort+"";
        smtpPort=item._6iD();
      }
      else if (item._Kxc("POPPort"))
      {
        if (item._ahB()) return popPort+"";
        popPort=item._6iD();
      }
      else if (item._Kxc("SMTPServer"))
      {
        if (item._ahB()) return smtpServer+"";
        smtpServer=item._nGB();
      }
      else if (item._Kxc("POPServer"))
      {
        if (item._ahB()) return popServer+"";
        popServer=item._nGB();
      }
      else if (item._Kxc("SMTPUser"))
      {
        if (item._ahB()) return smtpUser+"";
        smtpUser=item._nGB();
      }
      else if (item._Kxc("SMTPPassword"))
      {
        if (item._ahB()) return smtpPassword+"";
        smtpPassword=item._nGB();
      }
      else if (item._Kxc("SMTPAuthMechanism"))
      {
        if (item._ahB()) return smtpClient._udd()+"";
        smtpClient._0h(item._6iD());
      }
      else if (item._Kxc("SMTPSSLStartMode"))
      {
        if (item._ahB()) return smtpClient._LFb()+"";
        smtpClient._5WA(item._6iD());
      }
      else if (item._Kxc("DetachedSignature"))
      {
        // Here DetachedSignature is mapped to ShowHeaders.
        if (item._ahB()) return ShowHeaders+"";
        ShowHeaders=item._wBB();
      }
      else if (item._Kxc("InSitu-Email"))
        inSituEmail=item._nGB();
      else if (item._Kxc("InSitu-MailServer"))
        inSituMailServer=item._nGB();
      else if (item._Kxc("InSitu-Cert"))
        inSituCertFile=item._nGB();
      else if (item._Kxc("InSitu-CertSubject"))
        inSituCertSubject=item._nGB();
      else if (item._Kxc("InSitu-CertPassword"))
        inSituCertPassword=item._nGB();
      else if (item._Kxc("InSitu-File"))
      {
        // Each InSitu-File set builds a fresh InSituInfo from the current directory and InSitu
        // values, then parses the given file into it.
        InSituSettings=new InSituInfo(); 
        InSituSettings._ds(InSituMyId);
        InSituSettings._Zn(DataDirectory);
        InSituSettings._wlB(InSituRequestDir);
        InSituSettings._H4A(InSituPayloadDir);
        InSituSettings._e6B(InSituStatusDir);
        InSituSettings._eTB(InSituArchiveDir);
        InSituSettings._aoE(InSituLogDir);
        InSituSettings._UID(inSituEmail);
        InSituSettings._F8C(inSituMailServer);
        InSituSettings._e8b(inSituCertFile);
        InSituSettings._B0B(inSituCertPassword);
        InSituSettings._YFb(inSituCertSubject);
        InSituSettings._ZVd(item._nGB());
        DebugInfo=DebugInfo+"[AS2Sender, InSitu] -- InSitu log info from parsing test: \r\n"+InSituSettings._QQC;
      }
      else if (item._Kxc("InSitu-Start"))
      {
        // InSitu-Start runs the test right away and returns its result string instead of an empty
        // string; it needs InSitu-File to have been set first.
        DebugInfo+="[AS1Sender, InSitu] Starting InSitu test.";
        if (InSituSettings==null)
          throw new EngineException(0,"InSituInfo is null.");
        return RunInSituTest();
      }
      else
        return base.HandleConfigProperty(item);
      return "";
    }

    // ---Smtp Send and Receive parameters---/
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
    /// UIDL of the current message.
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
    /// The destination address for the AS1 response.
    /// </summary>
    /// <remarks>If set to "*", the address resolved while building the message is returned.
    /// </remarks>
    public override string GetMessageId()
    { 
      // Returns the resolved address only after a build has set it; before that, the literal "*"
      // is returned.
      if (MessageId.Equals("*") && resolvedMdnTo.Length>0)
        return resolvedMdnTo; 

      return MessageId;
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
    public string GetPopPath()
    {
      return popClient._AlD();
    }

    /// <summary>
    /// Connects to the POP server and retrieves the last message, if any.
    /// </summary>
    public void ConnectPop()
    {
      if (!popServer.Equals(""))
        popClient._UAE(popServer);
      else
        popClient._UAE(defaultHost);

      popClient._GEd(popPort);
      popClient._Ixe();

      // POP message numbers start at 1, so i is the newest message. A count of 0 leaves nothing
      // selected.
      int i=popClient._6ke();
      if (i>0)
      {
        popClient._koA(i);
        popClient._EnB();
      }
    }

    /// <summary>
    /// Resets the POP state between messages or after failure.
    /// </summary>
    public void ClearPopState()
    {
      popClient._bTA();
    }

    /// <summary>
    /// True if the POP connection is active.
    /// </summary>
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
      defaultHost=value;
    }
    public override void SetUseSsl(bool value)
    {
      base.SetUseSsl(value);
      // The null checks cover the base constructor calling this virtual method before the clients
      // exist.
      if (popClient!=null) 
        popClient._lEA(value);
      if (smtpClient!=null) 
        smtpClient._lEA(value);
    }

    /// <summary>
    /// Fires on each mail header.
    /// </summary>
    public void FireHeader(string field, string value) 
    {
      if (connectionEvents!=null)
        connectionEvents.FireHeader(field, value);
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

    /// <summary>
    /// Fires protocol messages.
    /// </summary>
    public void FirePITrail(int direction, string message) 
    {
      if (connectionEvents!=null)
        connectionEvents.FirePITrail(direction, message);
    }
    void IProtocolEventSink.FirePITrail(int direction, string message)
    {
      FirePITrail(direction, message);
    }
    void IListingEvents.FirePITrail(int direction, string message)
    {
      FirePITrail(direction, message);
    }
    /// <summary>
    /// Fires at the beginning of a transfer.
    /// </summary>
    public virtual void NotifyStartTransfer()
    {
      if (connectionEvents!=null)
        connectionEvents.FireStartTransfer();
    }

    /// <summary>
    /// Fires during a transfer with the number of bytes transferred.
    /// </summary>
    public void FireTransfer(int direction, long bytesTransferred, int percentDone)
    {
      if (connectionEvents!=null)
        connectionEvents.FireTransfer(bytesTransferred);
    }
    public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] data)
    {
      if (connectionEvents!=null)
        connectionEvents.FireTransfer(bytesTransferred);
    }
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool eol)
    {
      if (connectionEvents!=null)
        connectionEvents.FireTransfer(bytesTransferred);
    }
    
    /// <summary>
    /// Fires at the end of a transfer.
    /// </summary>
    public virtual void NotifyEndTransfer()
    {
      if (connectionEvents!=null)
        connectionEvents.FireEndTransfer();
    }

    // Info relayed from POP3 and SMTP sub-components
    /// <summary>
    /// Fires during SSL connection setup to present status information.
    /// </summary>
    public override void FireSSLStatus(string status)
    {
      if (connectionEvents!=null)
        connectionEvents.FireSSLStatus(status);
    }
    public override void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
    {
      if (connectionEvents!=null)
        connectionEvents.FireSSLServerAuthentication(certEncoded,subject,issuer,status,accept);
    }

    // Start -- Smtp/Pop Configuration stuff.
    public void SetSslSettings(FirewallHandle settings)
    {
      if (popClient!=null) popClient._C6b(settings);
      if (smtpClient!=null) smtpClient._C6b(settings);
    }

    public FirewallHandle GetSslSettings()
    {
      // Only the POP client's settings are returned when it exists; SetSslSettings keeps both
      // equal.
      if (popClient!=null) return popClient._dWc();
      if (smtpClient!=null) return smtpClient._dWc();
      return null;
    }

    public void SetAttachment(CertificateHandle certificate)
    {
      popClient._zZb(certificate);
      smtpClient._zZb(certificate);
    }

    public CertificateHandle GetAttachment()
    {
      return popClient._Fpb();
    }

    public void SetSecondaryAttachment(CertificateHandle certificate)
    {
      smtpClient._bsd(certificate);
      popClient._bsd(certificate);
    }

    public CertificateHandle GetSecondaryAttachment()
    {
      return popClient._m0c();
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

    protected internal override SpecDefinition GetInSituTest()
    {
      return CreateInSituTest(GetPopSenderHeader(),GetPopFromHeader()); 
    }

    // InSitu method.
    /// <summary>
    /// Executes the current InSitu AS1 sender test case.
    /// </summary>
    /// <remarks>
    /// Pulls necessary info from the InSituInfo class,
    /// sets config, and sends the message.
    /// </remarks>
    public string RunInSituTest()
    {
      try
      {
        // Setup errors and send errors are caught on their own and returned as strings starting
        // with "ERROR" text, never thrown; only a full success returns "OK".
        SpecDefinition t=InSituSettings._vSE;
        if (t==null)
          throw new Exception("No test case!");
        // set up payload
        MimePart2 tr=GetOutgoingFile();
        
        // entries[0] is the main payload and references[0] is its content type; entries from index
        // 1 on become attachments. Both lists need at least one item, or the catch returns an
        // error.
        tr.SetContentIdFromText(InSituSettings._XpC+(string)t.entries[0]);
        tr.SetContentType((string)t.references[0]);

        if (t.entries.Count>1)
        {
          for (int i=1;i<t.entries.Count;++i)
          { // add attachments
            MessageContent f=new MessageContent(InSituSettings._XpC+(string)t.entries[i]);
            GetAttachments().Add(f);
          }
        }
        // The test mails from the configured InSitu address to the test case's default address.
        SetSenderAddress(InSituSettings._gPC);
        SetRecipientAddress(t.defaultValue); 
        SetLogPath(InSituSettings._Z6d);
        DebugInfo=DebugInfo+"[InSitu.cs] Performing test. AS1From: "+ReadSenderAddress()+"; AS1To = "+ReadRecipientAddress()+_yNb;
        SetDefaultHost(InSituSettings._A4b);

        if (t.isRepeatable)
          SetCompressionFormat(1);
        
        if (t.isNumeric)
        { // request signing
          // Signing uses a certificate built from the InSitu certificate file, password and
          // subject.
          CertificateHandle rv=new CertificateHandle(2,InSituSettings._7Fc,InSituSettings._AAd,InSituSettings._NzA);
          SetSigningCertificate(rv);
        }
        // When the flag is off, encryption is turned off by emptying the algorithm. Otherwise the
        // encryption certificate list is replaced with the single certificate named by the test
        // case.
        if (!t.isFixed)
          SetEncryptionAlgorithm("");
        else
        {
          Security._nJB().Clear();
          Security._nJB().Add(new CertificateHandle(Path.Combine(InSituSettings._RKb,t.unit)));
        }
        if (t.isHidden)
        { // request mdn
          // The receipt is requested back to this sender's own address. When the receipt is
          // signed, the partner's certificate is loaded to check it.
          SetMdnTo(ReadSenderAddress());
          if (!t.isDeprecated)
            SetMdnOptions("");
          else
            SetSigningCert(new CertificateHandle(Path.Combine(InSituSettings._RKb,t.source)));
        }
        DebugInfo+="[InSitu.cs] Set all InSitu configuration.";
        SetInSituTest(t);
        SetInSituInfo(InSituSettings);
      }
      catch(Exception ex)
      { // setting configs
        return " ERROR: "+ex.Message+"; \r\nDebug Info: "+DebugInfo; 
      }
      try
      { // sends message
        SendMessage();
        DebugInfo+="[InSitu.cs] InSitu test was successful.";
        return "OK";
      }
      catch(Exception ex)
      {
        return "[InSitu.cs] ERROR in InSitu: "+_s5E("debuginfo")+" - "+ex.Message;
      }
    }
  }
}
