/*
 * Receives a GISB-style EDI post over HTTP, checks its OpenPGP security, and builds a receipt for
 * it. HandleRequest runs ProcessRequest and then BuildResponse. ProcessRequest splits the raw post
 * into header text and body, reads the multipart form fields into the identifier, version, receipt
 * and payload fields, and unwraps signed or encrypted layers in ProcessPgp. BuildResponse fills
 * responseBytes and responseText, and SendResponse then writes them to the HTTP context. One
 * PgpMessage instance handles both the request and the receipt signing. Log output goes to one
 * file target, and each write is gated by keywords in logOptions.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Ibe200.Database
{
  using Core;
  using HttpWrappers;

  /// <summary>
  /// Besides receiving messages, the class acts as a callback target. Its Report methods pass calls
  /// on to the host's IAddressReporter when one was supplied, and ReportHostPair and
  /// ReportCredentials also mark the current message as encrypted or signed.
  /// </summary>
  internal class EdiMessageReceiver : As2Component, ISignatureVerifier, IAddressReporter
  {
    /// <summary>
    /// Each write picks an output by extension: .log for status, .req for the request, .dat for the
    /// payload, .err for errors and .receipt for the response.
    /// </summary>
    protected internal LogFileTarget logger;
    private ILogEvents logEvents;
    private IAddressReporter addressReporter;
    /// <summary>
    /// Verifies and decrypts the request, and also signs the MIME receipt. It holds working data
    /// and a content type between calls, so each use starts with Reset().
    /// </summary>
    private PgpMessage pgp;
    /// <summary>
    /// When true, BuildResponse moves the content-type header into the response body and labels the
    /// response text/plain.
    /// </summary>
    private bool contentTypeInPayload = false;
    private bool requireEncryption = false;
    private bool requireSignature = false;
    /// <summary>
    /// Set by ProcessPgp and by the Report callbacks. ProcessPgp compares it with requireEncryption
    /// after unwrapping.
    /// </summary>
    private bool wasEncrypted = false;
    private bool wasSigned = false;

    public String fromIdentifier = "";
    public String toIdentifier = "";
    public String version = "";
    public String serverId = "";
    public String errorText = "";
    public String receiptTo = "";
    public String receiptSecurity = "";
    public String receiptReportType = "";
    /// <summary>
    /// Written into the receipt's request-status field. It holds an EEDM code on failure or "ok" on
    /// success, and its first character picks the MIME receipt title.
    /// </summary>
    public String requestStatus = "";
    private String traceText = "";
    /// <summary>
    /// ClearMessageState replaces this with a fresh random value each time a message is parsed.
    /// </summary>
    public String transactionId = "";
    private ObjectList headers = new ObjectList();

    /// <summary>
    /// Starts as the raw input-data form part. After ProcessPgp it holds the unwrapped data, even
    /// when an error occurred.
    /// </summary>
    private byte[] inputData = ProcessorBase._RGA;
    public byte[] responseBytes = ProcessorBase._RGA;
    public String responseText = "";
    /// <summary>
    /// True means the header text and body still have to be separated and checked. The setters for
    /// the request set it to true, and ReadRequest and ParseHeaders clear it.
    /// </summary>
    private bool headersPending = true;
    private bool partsPending = true;

    public String auxText = "";
    private byte[] auxData = ProcessorBase._RGA;
    private String inputDataValue = "";
    private String inputDataHeaders = "";
    /// <summary>
    /// The raw receipt-security-selection field. CheckReceiptSecurity turns it into
    /// receiptSecurity.
    /// </summary>
    private String receiptSecuritySelection = "";
    private EdiFile ediPayload = new EdiFile();
    private String contentType = "";
    protected internal String requestText = "";
    protected internal byte[] requestBytes = ProcessorBase._RGA;
    /// <summary>
    /// Format passed to LogFileTarget.FormatTimestamp when the time-c receipt field is built.
    /// </summary>
    private String timeFormat = "yyyyMMddHHmmss";
    private String timeQualifier = "";
    private HttpEnvironment httpEnvironment = HttpEnvironment._vyD;
    /// <summary>
    /// A comma-separated list of keywords. Checks are substring matches, so "all" turns on every
    /// category.
    /// </summary>
    private String logOptions = "status,errors";

    private static String LogAll = "all";
    private static String LogStatus = "status";
    private static String LogErrors = "errors";
    private static String LogRequest = "request";
    private static String LogPayload = "payload";
    private static String LogReceipt = "receipt";

    /// <summary>
    /// intf is optional and can supply ILogEvents, IAddressReporter, both or neither. Interfaces it
    /// does not implement leave their callbacks as no-ops.
    /// </summary>
    public EdiMessageReceiver(Object intf, Object p) : base(p)
    {
      if (intf is ILogEvents)
      {
        logEvents = (ILogEvents)intf;
      }

      if (intf is IAddressReporter)
      {
        addressReporter = (IAddressReporter)intf;
      }

      logger = new LogFileTarget(this);

      pgp = new PgpMessage(this, p);
    }

    public String GetLogOptions()
    {
      return logOptions;
    }

    public void SetLogOptions(String @value)
    {
      logOptions = @value;
    }

    /// <summary>
    /// The match is an ordinal substring search. For example, with "status,errors" the keyword
    /// "request" is off and "status" is on, and any option string that contains "all" turns on
    /// every keyword.
    /// </summary>
    protected internal bool IsLogEnabled(String keyword)
    {
      return logOptions.IndexOf(LogAll, StringComparison.Ordinal) != -1 || logOptions.IndexOf(keyword, StringComparison.Ordinal) != -1;
    }

    public String GetFromIdentifier()
    {
      return fromIdentifier;
    }

    public String GetToIdentifier()
    {
      return toIdentifier;
    }

    public String GetVersion()
    {
      return version;
    }

    public String GetErrorText()
    {
      return errorText;
    }

    public EdiFile GetEdiPayload()
    {
      return ediPayload;
    }

    public String GetLogContent()
    {
      return logger.GetLogFilePath();
    }

    public String GetLogBuffer()
    {
      return logger.GetDirectoryTemplate();
    }

    public void SetLogBuffer(String @value)
    {
      logger.SetDirectoryTemplate(@value);
    }

    public String GetReceiptTo()
    {
      return receiptTo;
    }

    public byte[] GetResponseBytes()
    {
      return responseBytes;
    }

    public String GetResponseText()
    {
      return responseText;
    }

    public void SetResponseText(String @value)
    {
      responseText = @value;
    }

    public String GetReceiptSecurity()
    {
      return receiptSecurity;
    }

    public void SetReceiptSecurity(String @value)
    {
      receiptSecurity = @value;
    }

    public String GetServerId()
    {
      return serverId;
    }

    public void SetServerId(String @value)
    {
      serverId = @value;
    }

    public String GetPgpProvider()
    {
      return pgp.StatusText();
    }

    public void SetPgpProvider(String @value)
    {
      pgp.StatusText(@value);
    }

    public void SetPgpOption(String pwd)
    {
      pgp.SetProviderName(pwd);
    }

    public bool GetRequireEncryption()
    {
      return requireEncryption;
    }

    public void SetRequireEncryption(bool @value)
    {
      requireEncryption = @value;
    }

    public bool GetRequireSignature()
    {
      return requireSignature;
    }

    public void SetRequireSignature(bool @value)
    {
      requireSignature = @value;
    }

    /// <summary>
    /// Callers never get null, even after ClearMessageState-style resets elsewhere set fields to
    /// null.
    /// </summary>
    public byte[] GetRequestBytes()
    {
      if (requestBytes != null)
      {
        return requestBytes;
      }
      else
      {
        return ProcessorBase._RGA;
      }
    }

    public byte[] GetPgpOutput()
    {
      return pgp.Certificate();
    }

    public void SetPgpInput(byte[] @value)
    {
      pgp.Certificate(@value);
    }

    public byte[] GetPgpKeyData()
    {
      return pgp.PrivateKey();
    }

    public void SetPgpKeyData(byte[] @value)
    {
      pgp.PrivateKey(@value);
    }

    /// <summary>
    /// Goes through SetRequestBytes, so the new request is marked for header parsing.
    /// </summary>
    public void SetRequestSegment(byte[] @value, int o, int @as)
    {
      SetRequestBytes(StringUtil._UGD(@value, o, @as));
    }

    /// <summary>
    /// SplitHeaders only splits the bytes when requestText is empty. To supply a raw post with its
    /// headers inline, leave requestText empty.
    /// </summary>
    public void SetRequestBytes(byte[] @value)
    {
      headersPending = true;
      requestBytes = @value;
    }

    public String GetRequestText()
    {
      return requestText;
    }

    /// <summary>
    /// Supplying the header text here means SplitHeaders treats requestBytes as the body only.
    /// </summary>
    public void SetRequestText(String @value)
    {
      headersPending = true;
      requestText = @value;
    }

    public String GetReceiptReportType()
    {
      return receiptReportType;
    }

    public String GetRequestStatus()
    {
      return requestStatus;
    }

    public void SetRequestStatus(String @value)
    {
      requestStatus = @value;
    }

    public String GetTransactionId()
    {
      return transactionId;
    }

    public void SetTransactionId(String @value)
    {
      transactionId = @value;
    }

    public ObjectList GetHeaders()
    {
      return headers;
    }

    public void SetHeaders(ObjectList value)
    {
      headers = value;
    }

    public String GetLogFilename()
    {
      return logger.GetFileNameTemplate();
    }

    public void SetLogFilename(String name)
    {
      logger.SetFileNameTemplate(name);
    }

    public int GetLogLevel()
    {
      return pgp.CompressionLevel();
    }

    public void SetLogLevel(int @value)
    {
      pgp.CompressionLevel(@value);
    }

    /// <summary>
    /// An argument that is not an HttpContext is ignored, and the earlier environment stays in
    /// place.
    /// </summary>
    public void SetHttpContext(Object request)
    {
      if (request != null && request is Microsoft.AspNetCore.Http.HttpContext)
      {
        httpEnvironment = new HttpEnvironment((HttpContext)request);
      }
    }

    /// <summary>
    /// Linear search with a case-sensitive exact match, and the first match wins. ParseMessageParts
    /// stores names in lowercase, so lookups such as "version" must be lowercase too. Returns ""
    /// when the name is absent.
    /// </summary>
    public String GetHeaderValue(String name)
    {
      for (int i = 0; i < headers._zNE(); i++)
      {
        MimeHeaderEntry item = (MimeHeaderEntry)headers._dCD(i);
        if (item.GetName().Equals(name))
        {
          return item.GetValue();
        }
      }

      return "";
    }

    public void SetPgpParameter(String headerName, String headerValue)
    {
      pgp.SetPgpParameter(headerName, headerValue);
    }

    /// <summary>
    /// Returns false for any other name, so the caller can look for the value elsewhere.
    /// </summary>
    public virtual bool TryAddTransactionId(TextBuilder attr, String name)
    {
      if (StringUtil._YKe(name, "TransactionId"))
      {
        attr._hOb(transactionId);
      }
      else
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Status logging wraps the request in BEGIN/END markers in .log, and the request option copies
    /// it into .req. The client IP line is written whenever the environment has connection data,
    /// whatever the options are.
    /// </summary>
    private void WriteRequestLog()
    {
      if (IsLogEnabled(LogStatus))
      {
        logger.WriteString(".log", "\r\n---BEGIN REQUEST---\r\n");
        logger.WriteString(".log", requestText + _yNb);
        logger.WriteBytes(".log", requestBytes);
        logger.WriteString(".log", "\r\n---END REQUEST---\r\n");
      }

      if (IsLogEnabled(LogRequest))
      {
        logger.WriteString(".req", requestText + _yNb);
        logger.WriteBytes(".req", requestBytes);
      }

      if (httpEnvironment?._cSB != null)
      {
        logger.WriteString(".log", "IP: " + httpEnvironment._cSB._Nae + _yNb);
      }
    }

    /// <summary>
    /// Payloads of up to 1,000,000 bytes are logged whole. A larger one, say 2,000,000 bytes, goes
    /// into .log only as its first 10,000 bytes plus a note, while the full data goes to .dat, and
    /// both writes depend on status logging.
    /// </summary>
    private void WritePayloadLog()
    {
      if (IsLogEnabled(LogStatus))
      {
        logger.WriteString(".log", "\r\n---BEGIN EDI DATA---\r\n");
      }

      byte[] pText = ediPayload.GetData();

      if (pText.Length <= 1000000)
      {
        if (IsLogEnabled(LogStatus))
        {
          logger.WriteBytes(".log", pText);
        }

        if (IsLogEnabled(LogPayload))
        {
          logger.WriteBytes(".dat", pText);
        }
      }
      else
      {
        byte[] tmp = new byte[10000];
        ArrayCopyHelper._0de(pText, 0, tmp, 0, tmp.Length);
        if (IsLogEnabled(LogStatus))
        {
          logger.WriteBytes(".log", tmp);
          logger.WriteString(".log", "\r\n\r\nEDI data truncated at " + tmp.Length + " bytes. Full length was " + pText.Length + " bytes. Please see the .dat file for the full data.");
          logger.WriteBytes(".dat", pText);
          logger.WriteString(".log", "\r\n---END EDI DATA---\r\n");
        }
      }
    }

    /// <summary>
    /// The same message can go to both .err and .log, depending on which options are on.
    /// </summary>
    private void WriteErrorLog(String e)
    {
      if (IsLogEnabled(LogErrors))
      {
        logger.WriteString(".err", "\r\nERROR: " + e + _yNb);
      }

      if (IsLogEnabled(LogStatus))
      {
        logger.WriteString(".log", "\r\nERROR: " + e + _yNb);
      }
    }

    private void WriteResponseLog()
    {
      if (IsLogEnabled(LogStatus))
      {
        logger.WriteString(".log", "\r\n---BEGIN RESPONSE---\r\n");
        logger.WriteString(".log", responseText + _yNb);
        logger.WriteBytes(".log", responseBytes);
        logger.WriteString(".log", "\r\n---END RESPONSE---\r\n");
      }

      if (IsLogEnabled(LogReceipt))
      {
        logger.WriteString(".receipt", responseText + _yNb);
        logger.WriteBytes(".receipt", responseBytes);
      }
    }

    /// <summary>
    /// The reader separates the body from the header text itself, so headersPending is cleared and
    /// SplitHeaders will not run on this data.
    /// </summary>
    public void ReadRequest()
    {
      HttpRequestReader reader = new HttpRequestReader(httpEnvironment);
      traceText += "[GISBReceiver] Reading request.\r\n";
      headersPending = false;
      requestBytes = reader.GetBody();
      requestText = reader.GetHeaderText();
      traceText += "[GISBReceiver] Finished reading request.\r\n";
    }

    /// <summary>
    /// Parses requestText into a new header list on every call, then looks up f in it.
    /// </summary>
    private String GetRequestHeader(String f, bool strict)
    {
      ObjectList headerList = new ObjectList();
      HeaderEncoder2._tkE(headerList, requestText);
      return SecureMailMessage.FindHeaderValue(headerList, f);
    }

    /// <summary>
    /// Stores the Content-Type for later use and rejects browser file-upload posts with code 703.
    /// </summary>
    private void CheckContentType(bool strict)
    {
      contentType = GetRequestHeader("Content-Type", strict);

      //We don't want to process posts of content type "multipart/form-data," which get sent by a "file" tag in the markup
      if (contentType.ToLower(CultureInfo.InvariantCulture).Equals("multipart/form-data"))
      {
        throw new EngineException(703, "Post does not appear to be a valid GISB post.");
      }
    }

    /// <summary>
    /// Call this after BuildResponse. The response is logged first. Each header from responseText
    /// is copied over and Content-Length is set from the byte count, for example "512" for a
    /// 512-byte receipt. Any failure is written to the error log, and a non-engine exception is
    /// rethrown as EngineException 771.
    /// </summary>
    public void SendResponse()
    {
      try
      {
        if (httpEnvironment == null)
        {
          throw new EngineException(721, "There is no HTTP environment in which to send a response.");
        }

        var response = httpEnvironment._rCB;

        WriteResponseLog();

        if (responseBytes == null)
        {
          throw new EngineException(705, "There is no response to send.");
        }

        // responseText is parsed so that each of its headers can be copied onto the HTTP response
        // one by one.
        var respHeaders = new HeaderEncoder2();
        respHeaders._tde(responseText);
        respHeaders._8P();

        for (var i = 0; i < respHeaders._DMB(); i++)
        {
          response._hkD(respHeaders._Bib(i), respHeaders._W3C(i));
        }

        response._hkD("Content-Length", (responseBytes.Length) + "");

        response._rJc(responseBytes);
        response._EhB();
        response._iiE();
      }
      catch (Exception ee)
      {
        WriteErrorLog(EngineException._jNc(ee));
        if (ee is EngineException)
        {
          throw (EngineException)ee;
        }

        else
        {
          String newMsg = "Exception: " + EngineException._jNc(ee);
          throw new EngineException(771, newMsg);
        }
      }
    }

    /// <summary>
    /// Does nothing when header text is already present, whether from ReadRequest or
    /// SetRequestText. Otherwise requestBytes is parsed as a complete HTTP message, and the
    /// parser's body replaces it.
    /// </summary>
    private void SplitHeaders()
    {
      if (!requestText.Equals(""))
      {
        return; // have already processed headers
      }

      if (requestBytes == null)
      {
        throw new EngineException(704, "No message to process.");
      }

      try
      {
        // split post into actual message body and headers.
        HttpHeaderParser parser = new HttpHeaderParser(requestBytes);
        requestText = parser.HeaderText;
        requestBytes = parser.Body;
      }
      catch (Exception)
      {
        throw new EngineException(_2kE, "Request does not contain headers, or the headers could not be parsed.");
      }
    }

    /// <summary>
    /// Loads the request if needed. Headers are split and checked only once per request, until a
    /// setter marks them pending again.
    /// </summary>
    public void ParseHeaders()
    {
      EnsureRequest();

      if (headersPending)
      {
        SplitHeaders();
        // process headers, if we need to
        CheckContentType(false);
        headersPending = false;
      }

      traceText += "[GISBReceiver] Finished parsing headers.\r\n";
    }

    /// <summary>
    /// If nothing has been supplied, it falls back to reading the live HTTP request. It throws 704
    /// only if that also produces no bytes.
    /// </summary>
    private void EnsureRequest()
    {
      if (requestBytes == null || requestBytes.Length == 0)
      {
        // try to load request from input stream
        ReadRequest();
      }

      if (requestBytes == null || requestBytes.Length == 0)
      {
        throw new EngineException(704, "No request specified.");
      }
    }

    /// <summary>
    /// Returns the text between the quotes of the first attr="..." in text. For example, with attr
    /// "name" and text form-data; name="from", the value starts 6 characters after the match (4 for
    /// "name" plus 2 for =") and ends at the next quote, giving "from". Returns "" when the
    /// attribute or its closing quote is missing.
    /// </summary>
    private String GetAttribute(String attr, String text)
    {
      int attrStart = text.IndexOf(attr + "=\"", StringComparison.Ordinal);
      if (attrStart == -1)
      {
        //attribute not found
        return "";
      }

      int attrValueStart = attrStart + attr.Length + 2;

      bool endQuoteFound = false;
      int attrValueEnd = 0;

      int searchStart = attrValueStart;
      while (!endQuoteFound)
      {
        attrValueEnd = text.IndexOf("\"", searchStart, StringComparison.Ordinal);
        if (attrValueEnd == -1)
        {
          return "";
        }
        int iLoc = -1;
        if ((iLoc != -1) && (iLoc < attrValueEnd))
        {
          searchStart = attrValueEnd + 1;
        }
        else
        {
          endQuoteFound = true;
        }
      }

      return StringUtil._hyB(text, attrValueStart, attrValueEnd);
    }

    /// <summary>
    /// Restores the per-message fields and the logging settings to their initial values. A new
    /// PgpMessage replaces the old one, so any provider, key or certificate set earlier is lost.
    /// requireEncryption, requireSignature and contentTypeInPayload keep their values.
    /// </summary>
    public void ResetState()
    {
      fromIdentifier = "";
      toIdentifier = "";
      version = "";
      serverId = "";
      errorText = "";
      receiptTo = "";
      receiptSecurity = "";
      receiptReportType = "";
      requestStatus = "";
      traceText = "";
      transactionId = "";
      headers = new ObjectList();
      inputData = ProcessorBase._RGA;
      responseBytes = ProcessorBase._RGA;
      responseText = "";
      headersPending = true;
      partsPending = true;
      auxText = "";
      logger.ResetLogFilePath();
      logger.SetDirectoryTemplate("");
      logger.SetResolvedDirectory("");
      auxData = ProcessorBase._RGA;
      inputDataValue = "";
      inputDataHeaders = "";
      receiptSecuritySelection = "";
      ediPayload = new EdiFile();
      contentType = "";
      requestText = "";
      requestBytes = ProcessorBase._RGA;
      pgp = null;
      timeFormat = "yyyyMMddHHmmss";
      timeQualifier = "";
      wasSigned = false;
      wasEncrypted = false;
      logOptions = "status,errors";
      pgp = new PgpMessage(this, _Pd);
    }

    /// <summary>
    /// Runs at the start of ParseMessageParts. Version defaults to "1.4" until the receipt fields
    /// raise it. responseBytes becomes null, so SendResponse throws 705 until a response is built.
    /// </summary>
    private void ClearMessageState()
    {
      responseBytes = null;
      responseText = "";
      errorText = "";
      fromIdentifier = "";
      toIdentifier = "";
      errorText = "";
      inputData = null;
      receiptSecurity = "";
      headers.Clear();
      version = "1.4";
      transactionId = CreateTransactionId();
      wasSigned = false;
      wasEncrypted = false;
    }

    /// <summary>
    /// An empty selection means no signed receipt was requested. Any value containing
    /// "pgp-signature", in any case, turns on receipt signing. Any other value fails with EEDM113
    /// and code 663.
    /// </summary>
    private void CheckReceiptSecurity()
    {
      if (receiptSecuritySelection.Equals(""))
      {
        return;
      }

      if (receiptSecuritySelection.ToLower(CultureInfo.InvariantCulture).IndexOf("pgp-signature", StringComparison.Ordinal) == -1)
      {
        requestStatus = "EEDM113: Invalid \"receipt-security-selection\"";
        String s = "Did not understand receipt-security-selection in request: " + receiptSecuritySelection;
        throw new EngineException(663, s);
      }

      receiptSecurity = "pgp-signature";
    }

    /// <summary>
    /// The checks run in a fixed order: from, to, input format, data. The first missing field sets
    /// its EEDM status and throws 651.
    /// </summary>
    private void ValidateFields()
    {
      if (fromIdentifier.Equals(""))
      {
        requestStatus = "EEDM100: Missing \"from\" Common Code Identifier code";
        throw new EngineException(651, "From field not specified in message.");
      }

      if (toIdentifier.Equals(""))
      {
        requestStatus = "EEDM101: Missing \"to\" Common Code Identifier";
        throw new EngineException(651, "To field not specified in message.");
      }

      if (ediPayload.GetContentType().Equals(""))
      {
        requestStatus = "EEDM102: Missing input format";
        throw new EngineException(651, "Input format field not specified in message.");
      }

      if (inputData == null || inputData.Length == 0)
      {
        requestStatus = "EEDM103: Missing data file";
        throw new EngineException(651, "Input data field not specified in message.");
      }
    }

    /// <summary>
    /// Parses the body as multipart, using requestText as its headers. Each part's lowercased name
    /// attribute decides which field it fills, and every part except input-data is also added to
    /// the headers list. Because parts are handled in order, a version part sent after
    /// receipt-disposition-to overrides the upgrade to "1.6". In the reverse order, the 1.6 upgrade
    /// wins over a "1.4" sent earlier.
    /// </summary>
    public void ParseMessageParts()
    {
      ParseHeaders();
      ClearMessageState();

      RequestContextBase root = new RequestContextBase(null, new Object());
      root._HvE(requestText);
      root._x5B(requestBytes);
      root._JBd();

      for (int i = 0; i < root._cYe()._zNE(); i++)
      {
        String header = root._ZXe(i)._dRd();
        String val = root._ZXe(i)._BBB();
        String t = GetAttribute("name", header);
        t = t.ToLower(CultureInfo.InvariantCulture);
        byte[] bVal = root._ZXe(i)._aW();

        if (!t.Equals("input-data"))
        {
          headers.Add(new MimeHeaderEntry(t, StringUtil._X1e(bVal)));
        }

        if (t.Equals("from"))
        {
          fromIdentifier = StringUtil._X1e(bVal);
        }

        if (t.Equals("to"))
        {
          toIdentifier = StringUtil._X1e(bVal);
        }

        if (t.Equals("input-format"))
        {
          ediPayload.SetContentType(StringUtil._X1e(bVal));
        }

        if (t.Equals("input-data"))
        {
          inputData = bVal;
          inputDataValue = root._ZXe(i)._BBB();
          inputDataHeaders = root._ZXe(i)._ZG();
          ediPayload.SetFileName(root._ZXe(i)._RPA());
        }

        if (t.Equals("version"))
        {
          version = StringUtil._X1e(bVal);
        }

        if (t.Equals("receipt-disposition-to"))
        {
          if (version.Length == 0 || version.Equals("1.4"))
          {
            version = "1.6";
          }
          receiptTo = StringUtil._X1e(bVal);
        }

        if (t.Equals("receipt-report-type"))
        {
          if (version.Length == 0 || version.Equals("1.4"))
          {
            version = "1.6";
          }
          receiptReportType = StringUtil._X1e(bVal);
        }

        if (t.Equals("receipt-security-selection"))
        {
          receiptSecuritySelection = StringUtil._X1e(bVal);
        }
        // This runs after every part, so an invalid selection fails as soon as its part has been
        // read.
        CheckReceiptSecurity();

        // Throws as soon as this part is met, so no later parts are read and ValidateFields never
        // runs.
        if (t.Equals("receipt-delivery-option"))
        {
          String msg = "An asynchronous receipt was requested. This software only supports the sending of synchronous receipts";
          throw new EngineException(771, msg);
        }
      }

      ValidateFields();
    }

    /// <summary>
    /// Peels security layers in a loop: a multipart/signed layer is verified, a multipart/encrypted
    /// layer is decrypted, and the inner content goes round again. When no multipart layer was
    /// seen, it also handles a bare ASCII-armored message and data whose MIME headers are inlined.
    /// Errors are held back until inputData, errorText and the payload are stored, so a receipt can
    /// still be built.
    /// </summary>
    private void ProcessPgp()
    {
      EngineException error = null;
      pgp.Reset();
      pgp.ContentType(inputDataHeaders);
      pgp.Data(inputData);
      bool processed = false;
      while (true)
      {
        String mime = pgp.ContentType().ToLower(CultureInfo.InvariantCulture);

        if (mime.IndexOf("multipart/signed", StringComparison.Ordinal) != -1)
        {
          processed = true;
          bool ret = true;
          try
          {
            ret = pgp.VerifySignature();
          }
          catch (EngineException)
          {
            ret = false;
          }

          if (!ret)
          {
            requestStatus = ErrorMessages.SignatureNotVerified;
            error = new EngineException(732, "The signature could not be validated.");
            break;
          }

          wasSigned = true;
          continue; // Once the signature is verified, the inner body part needs processed
        }

        if (mime.IndexOf("multipart/encrypted", StringComparison.Ordinal) != -1)
        {
          processed = true;
          try
          {
            pgp.DecryptContent();
          }
          catch (EngineException ex)
          {
            requestStatus = ErrorMessages.DecryptionError;
            error = ex;
            break;
          }
          wasEncrypted = true;
          continue; // Once we've decrypted the innerpart needs processed again.
        }

        // Once any multipart layer has been handled, the first non-multipart content ends the loop
        // without the armor checks below.
        if (processed)
        {
          break;
        }
        try
        {
          // Both armor lines must match exactly, including their CRLFs. Data without the final
          // CRLF is not treated as armored.
          String test = StringUtil._YEf(pgp.Data());
          if (test.StartsWith("-----BEGIN PGP MESSAGE-----\r\n", StringComparison.Ordinal) && test.EndsWith("\r\n-----END PGP MESSAGE-----\r\n", StringComparison.Ordinal))
          {
            //The whole data is encrypted, but not in a multipart.
            pgp.DecryptContent();
            wasEncrypted = true;
            continue;
          }
          else if (test.Contains("\r\n\r\n") && (test.ToLower(CultureInfo.InvariantCulture).Contains("multipart/signed") || test.ToLower(CultureInfo.InvariantCulture).Contains("multipart/encrypted")))
          {
            //it's not properly a multipart document.
            int headerEndLoc = test.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            pgp.ContentType(StringUtil._hyB(test, 0, headerEndLoc));
            pgp.Data(StringUtil._StE(StringUtil._3VA(test, headerEndLoc + 4)));
            continue;
          }
        }
        catch (EngineException ex)
        {
          requestStatus = ErrorMessages.DecryptionError;
          error = ex;
        }
        break;
      }

      // The requirement checks only run when unwrapping succeeded. If both fail, the signature
      // check runs last, so its status and code 667 win.
      if (error == null)
      {
        if (GetRequireEncryption() && !wasEncrypted)
        {
          requestStatus = ErrorMessages.FileNotEncrypted;
          error = new EngineException(666, "The transmission was not encrypted.");
        }

        if (GetRequireSignature() && !wasSigned)
        {
          requestStatus = ErrorMessages.TransmissionNotSigned;
          error = new EngineException(667, "The transmission was not signed.");
        }
      }

      // Taken even when an error is pending, so the payload reflects how far unwrapping got.
      inputData = pgp.Data();

      // An input format of "error" means the data is the partner's error text rather than EDI.
      // When it arrived unprotected, the input-data part headers are put in front of it.
      if (ediPayload.GetContentType().ToLower(CultureInfo.InvariantCulture).Equals("error"))
      {
        errorText = StringUtil._X1e(inputData);
        if (!wasEncrypted && !wasSigned)
        {
          errorText = inputDataHeaders + (inputDataHeaders.EndsWith(_yNb, StringComparison.Ordinal) ? _yNb : "\r\n\r\n") + errorText;
        }
      }
      else
      {
        ediPayload.SetData(inputData);
      }

      if (error != null)
      {
        throw error;
      }

      requestStatus = "ok";
    }

    /// <summary>
    /// A log file is opened only when a directory template is set. A payload with a content sink or
    /// content ID is written there, or to a file named by the ID, and its in-memory data is then
    /// cleared, even when the write fails. Any EngineException is written to the error log before
    /// it is rethrown.
    /// </summary>
    public void ProcessRequest()
    {
      if (!logger.IsDirectoryEmpty())
      {
        logger.CreateLogFile();
      }
      else
      {
        logger.ResetLogFilePath();
      }

      EngineException error = null;
      try
      {
        EnsureRequest();

        if (headersPending)
        {
          ParseHeaders();
        }

        if (partsPending)
        {
          ParseMessageParts();
        }

        WriteRequestLog();

        if (IsLogEnabled(LogStatus))
        {
          logger.WriteString(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
        }

        ProcessPgp();

        if (IsLogEnabled(LogStatus))
        {
          logger.WriteString(".log", "\r\n---END PROCESS OPENPGP---\r\n\r\n");
        }

        WritePayloadLog();

        if (ediPayload.GetContentSink() != null ||
          ediPayload.GetContentId().Length > 0)
        {
          StreamHelper stream = ediPayload.GetContentSink();
          try
          {
            if (stream == null)
            {
              stream = new FileOutputStream(ediPayload.GetContentId());
            }

            stream._Pxd(ediPayload.GetData());
          }
          catch (IOException ioe)
          {
            throw new EngineException(751, EngineException._jNc(ioe));
          }
          finally
          {
            // Errors on close are ignored, so they cannot hide the write result or an earlier
            // exception.
            if (stream != null)
            {
              try
              {
                stream._lH();
              }
              catch (IOException)
              {
              }
            }

            ediPayload.SetData(null);
          }
        }
      }
      catch (EngineException ex)
      {
        WriteErrorLog(EngineException._jNc(ex));
        error = ex;
      }
      if (error != null)
      {
        throw error;
      }
    }

    /// <summary>
    /// Builds a 15-digit string. The first digit is Next(0, 8) + 1, so it falls between 1 and 8.
    /// The other 14 digits each come from Next(0, 9), whose upper bound is exclusive, so each falls
    /// between 0 and 8. A new Random is created for each call.
    /// </summary>
    private String CreateTransactionId()
    {
      String s = "";
      Random random = new Random();
      s += random.Next(0, 8) + 1;
      for (int i = 1; i < 15; i++)
      {
        s += random.Next(0, 9);
      }

      return s;
    }

    private void SetDefaultServerId()
    {
      serverId = "Default Server";
    }

    /// <summary>
    /// Every field is written as name=value followed by "*\r\n". time-c-qualifier appears only when
    /// it is set. An empty serverId is replaced, and stays replaced, with the default. For example,
    /// with status "ok" the lines run time-c, request-status=ok, server-id=Default Server and
    /// trans-id, in that order.
    /// </summary>
    private String BuildReceiptFields()
    {
      if (serverId.Equals(""))
      {
        SetDefaultServerId();
      }

      String v = "";
      v = v + "time-c=" + LogFileTarget.FormatTimestamp(timeFormat) + "*\r\n";
      if (timeQualifier != null && timeQualifier.Length > 0)
      {
        v = v + "time-c-qualifier=" + timeQualifier + "*\r\n";
      }
      v = v + "request-status=" + requestStatus + "*\r\n";
      v = v + "server-id=" + GetServerId() + "*\r\n";
      v = v + "trans-id=" + GetTransactionId() + "*\r\n";
      return v;
    }

    /// <summary>
    /// Only responseBytes is set here. responseText is left as it was, which after
    /// ClearMessageState is empty, so no content type is sent.
    /// </summary>
    public void BuildSimpleReceipt()
    {
      String shdr = "<html>\r\n";
      shdr += BuildReceiptFields();
      shdr += "</html>\r\n";
      responseBytes = StringUtil._D3E(shdr);
    }

    /// <summary>
    /// Builds a multipart/report with a text/html part and a text/plain part that carry the same
    /// receipt fields. When the request asked for pgp-signature, the report is signed and the
    /// signed data and content type become the response. Otherwise the unsigned report is used.
    /// </summary>
    public void BuildMimeReceipt()
    {
      RequestContextBase root = new RequestContextBase(null, this);
      ContentTypeParser part1 = new ContentTypeParser();
      part1._LJe("text/html");
      String html = "<HTML><HEAD><TITLE>Acknowledgement Receipt ";
      // The first status character picks the title: E is an error and W is a warning. An empty
      // status uses the default title.
      switch (requestStatus.Length > 0 ? requestStatus[0] : ' ')
      {
        case 'E':
          html += "Error";
          break;
        case 'W':
          html += "Warning";
          break;
        default:
          html += "Success";
          break;
      }
      html += "</TITLE></HEAD> <BODY><P>\r\n\r\n";

      html += BuildReceiptFields();

      html += "\r\n</P> </BODY></HTML>\r\n";
      part1._mae(StringUtil._D3E(html));
      root._cYe().Clear();
      root._cYe()._DOD(part1);

      ContentTypeParser part2 = new ContentTypeParser();
      part2._LJe("text/plain");
      part2._mae(StringUtil._D3E(BuildReceiptFields()));
      root._cYe()._DOD(part2);
      root._Vnd("multipart/report");
      root._G4A("report-type=gisb-acknowledgement-receipt");
      root._NGB();

      if (receiptSecurity.Equals("pgp-signature"))
      {
        pgp.Reset();
        pgp.Data(root._5BC());
        pgp.ContentType(root._iBA());
        try
        {
          if (IsLogEnabled(LogStatus))
          {
            logger.WriteString(".log", "\r\n---BEGIN PROCESS OPENPGP---\r\n");
          }
          pgp.SignContent(true);
        }
        finally
        {
          if (IsLogEnabled(LogStatus))
          {
            logger.WriteString(".log", "\r\n---END PROCESS OPENPGP---\r\n");
          }
        }

        responseBytes = pgp.Data();
        responseText = pgp.ContentType();
      }
      else
      {
        responseBytes = root._5BC();
        responseText = root._iBA();
      }
    }

    /// <summary>
    /// Sends the MIME receipt only when the version is not "1.4", receiptTo is set and the report
    /// type is exactly gisb-acknowledgement-receipt. For example, version "1.6" with receiptTo set
    /// but report type "x" still gets the simple receipt.
    /// </summary>
    public void BuildResponse()
    {
      if (version.Equals("1.4"))
      {
        BuildSimpleReceipt();
      }
      else if (receiptTo.Equals(""))
      {
        BuildSimpleReceipt();
      }
      else if (!receiptReportType.Equals("gisb-acknowledgement-receipt"))
      {
        BuildSimpleReceipt();
      }
      else
      {
        BuildMimeReceipt();
      }

      // The simple receipt leaves responseText without a content-type header, so this block only
      // changes MIME receipts. Their content-type line is moved to the front of the body and the
      // header is changed to text/plain.
      if (contentTypeInPayload)
      {
        ObjectList headerList = new ObjectList();
        HeaderEncoder2._tkE(headerList, responseText);
        KeyValueText contentTypeHeader = HeaderEncoder2._fze(headerList, "content-type");
        if (contentTypeHeader != null)
        {
          ByteBuffer buffer = new ByteBuffer(contentTypeHeader.GetKey() + ": " + contentTypeHeader.GetValue());
          buffer._NO(ProcessorBase._tM)._NO(ProcessorBase._tM);
          buffer._NO(responseBytes);
          responseBytes = buffer._B6C();
          contentTypeHeader.SetValue("text/plain");
          responseText = HeaderEncoder2._UuE(headerList);
        }
      }
    }

    /// <summary>
    /// BuildResponse runs even when processing fails, so a receipt carrying the failure status is
    /// always prepared. The first error wins, and a non-engine error from building is wrapped as
    /// code 801. The caller can still call SendResponse after catching the exception.
    /// </summary>
    public void HandleRequest()
    {
      EngineException error = null;
      try
      {
        ProcessRequest();
      }
      catch (EngineException ex)
      {
        error = ex;
      }
      finally
      {
        try
        {
          BuildResponse();
        }
        catch (Exception e)
        {
          if (error == null)
          {
            if (e is EngineException)
            {
              error = (EngineException)e;
            }
            else
            {
              error = new EngineException(801, EngineException._jNc(e));
            }
          }
        }
      }

      if (error != null)
      {
        throw error;
      }
    }

    /// <summary>
    /// For each known name, when setting._ahB() is true the current value is returned as text.
    /// Otherwise the setting's value is stored and "" is returned. Names not listed here go to the
    /// base class.
    /// </summary>
    protected internal override String ApplyProperty(ConfigItem setting)
    {
      if (setting._Kxc("TimeCFormat"))
      {
        if (setting._ahB())
        {
          return timeFormat;
        }

        timeFormat = setting._eb();
      }
      else if (setting._Kxc("TimeCQualifier"))
      {
        if (setting._ahB())
        {
          return timeQualifier;
        }

        timeQualifier = setting._eb();
      }
      else if (setting._Kxc("LogFilename"))
      {
        if (setting._ahB())
        {
          return GetLogFilename();
        }

        SetLogFilename(setting._eb());
      }
      else if (setting._Kxc("ContentTypeInPayload"))
      {
        if (setting._ahB())
        {
          return (contentTypeInPayload) + "";
        }

        contentTypeInPayload = setting._wBB();
      }
      else if (setting._Kxc("VerifyHeaders"))
      {
        if (setting._ahB())
        {
          return (pgp.IncludeHeadersInVerify()) + "";
        }

        pgp.IncludeHeadersInVerify(setting._wBB());
      }
      else if (setting._Kxc("PGPProvider"))
      {
        if (setting._ahB())
        {
          return GetPgpProvider();
        }

        SetPgpProvider(setting._nGB());
      }
      else if (setting._Kxc("PGPProviderType"))
      {
        if (setting._ahB())
        {
          return pgp.Engine() + "";
        }

        pgp.Engine(setting._6iD());
      }
      else if (setting._Kxc("ValidatePGPParams"))
      {
        if (setting._ahB())
        {
          return (pgp.StrictParameters()) + "";
        }

        pgp.StrictParameters(setting._wBB());
      }
      else if (setting._Kxc("LogLevel"))
      {
        if (setting._ahB())
        {
          return (GetLogLevel()) + "";
        }

        SetLogLevel(setting._6iD());
      }
      else if (setting._Kxc("RequireEncryption"))
      {
        if (setting._ahB())
        {
          return (GetRequireEncryption()) + "";
        }

        SetRequireEncryption(setting._wBB());
      }
      else if (setting._Kxc("LogOptions"))
      {
        if (setting._ahB())
        {
          return GetLogOptions();
        }

        // Stored in lowercase because IsLogEnabled compares against lowercase keywords with
        // ordinal matching.
        SetLogOptions(setting._nGB().ToLower(CultureInfo.InvariantCulture));
      }
      else if (setting._Kxc("RequireSignature"))
      {
        if (setting._ahB())
        {
          return (GetRequireSignature()) + "";
        }

        SetRequireSignature(setting._wBB());
      }
      else
      {
        return base.ApplyProperty(setting);
      }

      return "";
    }

    /// <summary>
    /// Forwards to the host reporter, if any, and also writes the text to the status log.
    /// </summary>
    public void ReportHost(String rA1)
    {
      if (addressReporter != null)
      {
        addressReporter.ReportHost(rA1);
      }

      if (IsLogEnabled(LogStatus))
      {
        logger.WriteString(".log", rA1 + ProcessorBase._ftA);
      }
    }

    public void ReportAddressList(String rA1, String rA2, String[] rA3)
    {
      if (addressReporter != null)
      {
        addressReporter.ReportAddressList(rA1, rA2, rA3);
      }
    }

    /// <summary>
    /// A call here counts as the message having been encrypted for the RequireEncryption check in
    /// ProcessPgp.
    /// </summary>
    public void ReportHostPair(String rA1, String rA2)
    {
      if (addressReporter != null)
      {
        addressReporter.ReportHostPair(rA1, rA2);
      }

      wasEncrypted = true;
    }

    /// <summary>
    /// A call here counts as the message having been signed for the RequireSignature check in
    /// ProcessPgp.
    /// </summary>
    public void ReportCredentials(String rA1, String rA2, String rA3)
    {
      if (addressReporter != null)
      {
        addressReporter.ReportCredentials(rA1, rA2, rA3);
      }

      wasSigned = true;
    }

    public void ReportHostPort(String rA1, int rI1)
    {
      if (addressReporter != null)
      {
        addressReporter.ReportHostPort(rA1, rI1);
      }
    }

    public void ReportRange(long rL1, int rI1, int rI2, bool[] rBA1)
    {
      if (addressReporter != null)
      {
        addressReporter.ReportRange(rL1, rI1, rI2, rBA1);
      }
    }

    /// <summary>
    /// Passed on as an error event. It is dropped when the constructor got no ILogEvents.
    /// </summary>
    public void ReportAddress(int e, String s)
    {
      if (logEvents != null)
      {
        logEvents.FireError(e, s);
      }
    }

    /// <summary>
    /// Passed on as a log event. It is dropped when the constructor got no ILogEvents.
    /// </summary>
    public void RaiseLog(String ridP, byte[] s)
    {
      if (logEvents != null)
      {
        logEvents.FireLog(ridP, s);
      }
    }
  }

}
