/*
 * Encrypts or signs an outgoing message, and optionally its attachments, through a
 * PgpMessageProcessor on a MailerEngine. Encrypt, Sign and EncryptWithPassphrase call Run with
 * modes 1, 0 and 2. Run turns on armor, adds MIME headers and the comment, and then processes the
 * text alone or the text followed by each attachment. In modes 1 and 2, each attachment's stream
 * is replaced with the processor output and ".pgp" is added to its name. In mode 0, a detached
 * ".sig" entry is appended instead. Address, name and progress reports go to the owner only when
 * it implements ISessionListEvents.
 */
namespace Ibe200.Database
{
using System;

using Core;

class PgpSimpleEncryptor : MailerEngine, IAddressReporter
{
  private PgpMessageProcessor processor = null;
  /// <summary>
  /// processAttachments starts false, so only the text is processed unless it is configured.
  /// clearSignature starts true and is passed to ExecuteProcessStep for the text.
  /// </summary>
  private bool processAttachments;
  private bool clearSignature;
  private ISessionListEvents listener;
  private TextBuffer comment = new TextBuffer();

  
  public PgpSimpleEncryptor(Object owner, Object context) : base(owner, context)
  {
    processor = new PgpMessageProcessor(this, context);
    if (owner is ISessionListEvents)
      listener = (ISessionListEvents) owner;
    processAttachments = false;
    clearSignature = true;
    comment.Clear();
  }

  /// <summary>
  /// InputName maps to the processor's configured compression, OutputName to its configured
  /// encryption, and Passphrase to its hash algorithm name.
  /// </summary>
  public String GetInputName()
  {
    return processor.GetConfiguredCompression();
  }

  public void SetInputName(String value)
  {
    processor.SetConfiguredCompression(value);
  }

  public String GetOutputName()
  {
    return processor.GetConfiguredEncryption();
  }

  public void SetOutputName(String value)
  {
    processor.SetConfiguredEncryption(value);
  }

  public String GetPassphrase()
  {
    return processor.GetHashAlgorithmName();
  }

  public void SetPassphrase(String value)
  {
    processor.SetHashAlgorithm(value);
  }

  public ObjectList GetOutputStream()
  {
    return processor.GetSecretKeys();
  }

  public void Encrypt()
  {
    Run(1);
  }

  public void Sign()
  {
    Run(0);
  }

  public void EncryptWithPassphrase()
  {
    Run(2);
  }

  public ObjectList GetInputStream()
  {
    return processor.GetRecipientKeys();
  }

  protected internal override String GetOption(ConfigItem item)
  {
    if (item.Is("processAttachments"))
    {
      if (item.IsQuery())
        return "" + processAttachments;
      processAttachments = item.GetBool();
    }
    else if (item.Is("Comment"))
    {
      if (item.IsQuery())
        return "" + comment.GetText();
      comment.SetText(item.GetValue());
    }
    else if (item.Is("ClearSignature"))
    {
      if (item.IsQuery())
        return "" + clearSignature;
      clearSignature = item.GetBool();
    }
    else if (item.Is("CompressionLevel") || item.Is("SymmetricPassphrase")
        || item.Is("LogLevel") || item.Is("VersionHeader")
        || item.Is("AutoSelectDSASignatureHashAlgorithm")
        || item.Is("EnsureValidDSASignatureHashAlgorithm")
        || item.Is("KeySelectionMethod"))
    {
      return processor.HandleSetting(item);
    }
    else
      return base.GetOption(item);
    return "";
  }

  protected internal override bool CanRewind()
  {
    return false;
  }

  /// <summary>
  /// Clearing the input stream and temp file makes the processor read the encoded text given to
  /// SetInputMessage. The same buffer then holds the output that replaces the message text.
  /// </summary>
  void ProcessMessage(
    int mode)
  {
    TextBuffer message = new TextBuffer();
    message.Assign(TextEncoding.Encode(GetMessageText()));
    processor.SetInputStream(null);
    processor.SetTempFileName(null);
    processor.SetInputMessage(message.ToBytes());
    PgpMimeHelper.ExecuteProcessStep(processor, mode, clearSignature, message);
    SetMessageText(message.GetText());
  }

  void ProcessAttachments(
    int mode)
  {
    ProcessMessage(mode);
    // In mode 1, the attachments keep armored, clear-signed output. Modes 0 and 2 switch both off,
    // so their attachment output is binary.
    if (mode == 1)
    {
      processor.SetClearSigned(true);
      processor.SetArmored(true);
    }
    else
    {
      processor.SetArmored(false);
      processor.SetClearSigned(false);
    }
    // The count is fixed before the loop, so ".sig" entries appended in mode 0 are not processed
    // in turn.
    int count = GetAttachmentCount();
    bool shouldCloseInputStream = false;
    long available = 0L;
    for (int i = 0; i < count; i++)
    {
      // A file path makes the processor read that file. Otherwise the attachment stream is used,
      // kept open by CloseInputStreamAfterProcess=false, after recording how many bytes it has
      // available.
      if (GetAttachment(i).GetFilePath().Length > 0)
      {
        shouldCloseInputStream = false;
        processor.SetTempFileName(GetAttachment(i).GetFilePath());
        processor.SetInputStream(null);
      }
      else
      {
        shouldCloseInputStream = true;
        try
        {
          available = GetAttachment(i).GetStream().GetAvailable();
        }
        catch (System.IO.IOException ex)
        {
          throw new EngineException(ex);
        }
        processor.Config("CloseInputStreamAfterProcess=false");
        processor.SetInputStream(GetAttachment(i).GetStream());
        processor.SetTempFileName(null);
      }
      // An empty input message and no output file make the processor read from the file or stream
      // set above and return its result through GetOutputMessage.
      processor.SetInputMessage(ProcessorBase.EmptyBytes);
      processor.SetOutputFileName(null);
      if (mode == 1 || mode == 2)
      {
        if (mode == 1)
          processor.EncryptMessage();
        else
          processor.EncryptAndSign();
        GetAttachment(i).SetStream(new MemoryReadStream(processor.GetOutputMessage()));
        // Only the name gets ".pgp"; the content name is left as it was.
        GetAttachment(i).SetName(GetAttachment(i).GetName() + ".pgp");
      }
      else if (mode == 0)
      {
        processor.SetDetachedSignature(true);
        processor.SignMessage();
        GetAttachmentList().Add(new PgpSignatureEntry(GetAttachment(i).GetName() + ".sig",
            new MemoryReadStream(processor.GetOutputMessage())));
        if (shouldCloseInputStream)
        {
          try
          {
            // Only stream-based attachments are moved back, by the bytes that were available
            // before signing. If 5000 were available, Skip(-5000) returns the stream to its start.
            GetAttachment(i).GetStream().Skip(-available);
          }
          catch (System.IO.IOException ex)
          {
            throw new EngineException(ex);
          }
        }
      }
    }
  }

  void Run(int mode)
  {
    processor.SetArmored(true);
    PgpMimeHelper.AddMimeHeaders(processor, comment.GetText(), GetMessageHeaders());
    if (processAttachments)
      ProcessAttachments(mode);
    else
      ProcessMessage(mode);
  }

  public void ReportAddressList(String name, String value, String[] addresses)
  {
    if (listener != null)
      listener.ReportSessionList(name, value, addresses);
  }

  public void ReportHost(String host)
  {
    if (listener != null)
      listener.ReportSessionName(host);
  }

  public void ReportRange(long position, int length, int flags, bool[] cancel)
  {
    if (listener != null)
      listener.ReportSessionSize(position, length);
  }

  /// <summary>
  /// These three callbacks are accepted and discarded.
  /// </summary>
  public void ReportHostPair(String first, String second)
  {
  }

  public void ReportCredentials(String user, String password, String domain)
  {
  }

  public void ReportHostPort(String host, int port)
  {
  }

}
}
