/*
 * Encrypts or signs an outgoing mail message, and optionally its attachments, through one
 * PgpMessageProcessor. Encrypt, Sign and EncryptWithPassphrase call Run with modes 1, 0 and 2. Run
 * turns on armor and adds the MIME headers and comment, then processes either the message text
 * alone or the text followed by each attachment. In modes 1 and 2, each attachment is replaced by
 * the processor output and gets ".pgp" appended to its name. In mode 0, a detached ".sig" entry is
 * added for it instead. Reports go to the owner only when it implements ISendCommands.
 */
namespace Ibe200.Database
{
using System;

using Core;

class PgpEncryptor : PgpSignerBase, IAddressReporter
{
  private PgpMessageProcessor processor = null;
  /// <summary>
  /// processAttachments starts false, so only the text is processed. clearSignature starts true and
  /// is passed to ExecuteProcessStep for the message text.
  /// </summary>
  private bool processAttachments;
  private bool clearSignature;
  private ISendCommands listener;
  private TextBuffer comment = new TextBuffer();

  
  public PgpEncryptor(Object owner, Object context) : base(owner, context)
  {
    processor = new PgpMessageProcessor(this, context);
    if (owner is ISendCommands)
      listener = (ISendCommands) owner;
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

  public ObjectList GetInputStream()
  {
    return processor.GetRecipientKeys();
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
  /// The input stream and temp file are cleared first so the processor reads the encoded text given
  /// to SetInputMessage. The same buffer then receives the output, which replaces the message text.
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

  /// <summary>
  /// The text is processed first with armor on. Armor is then switched off for the attachments, and
  /// clear signing is enabled only in mode 1.
  /// </summary>
  void ProcessAttachments(
    int mode)
  {
    ProcessMessage(mode);
    processor.SetArmored(false);
    if (mode == 1)
      processor.SetClearSigned(true);
    else
      processor.SetClearSigned(false);
    // The count is fixed before the loop, so ".sig" entries added in mode 0 are never processed
    // themselves.
    int count = GetAttachmentCount();
    bool shouldCloseInputStream = false;
    long available = 0L;
    for (int i = 0; i < count; i++)
    {
      // An attachment with a file path is read from that file. Otherwise its stream is used with
      // CloseInputStreamAfterProcess=false, and the number of available bytes is recorded first so
      // the stream can be moved back later.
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
      // chosen above and keep its result for GetOutputMessage.
      processor.SetInputMessage(ProcessorBase.EmptyBytes);
      processor.SetOutputFileName(null);
      if (mode == 1 || mode == 2)
      {
        if (mode == 1)
          processor.EncryptMessage();
        else
          processor.EncryptAndSign();
        // The name is captured before renaming. The content name changes only when it equaled that
        // name: for example, "a.txt" becomes "a.txt.pgp" for both, while a different content name
        // is kept.
        String originalName = GetAttachment(i).GetName();
        GetAttachment(i).SetStream(new MemoryReadStream(processor.GetOutputMessage()));
        GetAttachment(i).SetName(originalName + ".pgp");
        if (GetAttachment(i).GetContentName().Equals(originalName))
          GetAttachment(i).SetContentName(originalName + ".pgp");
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
            // before signing. If 5000 were available, Skip(-5000) returns the stream to where it
            // started so the original can still be sent.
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
      listener.ReportAddresses(name, value, addresses);
  }

  public void ReportHost(String host)
  {
    if (listener != null)
      listener.ReportName(host);
  }

  public void ReportRange(long position, int length, int flags, bool[] cancel)
  {
    if (listener != null)
      listener.ReportProgress(position, length);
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
