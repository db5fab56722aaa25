/*
 * Applies a PGP step to the raw data of a message on an SmtpClient, with no attachment handling.
 * SignText, SignDetached and SignTextWithPassphrase call Run with modes 1, 0 and 2. Run adds MIME
 * headers and the comment, takes GetMessageData as the processor input, lets
 * PgpMimeHelper.ExecuteProcessStep write into a fresh buffer, and stores that buffer as the new
 * message data. Address, name and progress reports reach the owner only when it implements
 * IMailboxCommands.
 */
namespace Ibe200.Database
{
using System;

using Core;

class PgpTextSigner : SmtpClient, IAddressReporter
{
  private PgpMessageProcessor processor = null;
  private bool clearSignature;
  private IMailboxCommands listener;
  private TextBuffer comment = new TextBuffer();

  
  public PgpTextSigner(Object owner, Object context) : base(owner, context)
  {
    processor = new PgpMessageProcessor(this, context);
    if (owner is IMailboxCommands)
      listener = (IMailboxCommands) owner;
    // Armor is set here and set again at the start of every Run, so each run produces armored
    // output.
    processor.SetArmored(true);
    clearSignature = true;
    comment.Clear();
  }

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

  public void SignText()
  {
    Run(1);
  }

  public void SignDetached()
  {
    Run(0);
  }

  public void SignTextWithPassphrase()
  {
    Run(2);
  }

  /// <summary>
  /// Queries return the current value as text, and sets fall through to return "". Unlike the
  /// encryptors, there is no processAttachments option.
  /// </summary>
  protected internal override String GetOption(ConfigItem item)
  {
    if (item.Is("Comment"))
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

  /// <summary>
  /// Clearing the input stream and temp file makes the processor use the byte array passed to
  /// SetInputMessage.
  /// </summary>
  void Run(int mode)
  {
    TextBuffer output = new TextBuffer();
    byte[] input = null;
    processor.SetArmored(true);
    PgpMimeHelper.AddMimeHeaders(processor, comment.GetText(), GetMessageHeaders());
    processor.SetInputStream(null);
    input = GetMessageData();
    processor.SetTempFileName(null);
    processor.SetInputMessage(input);
    PgpMimeHelper.ExecuteProcessStep(processor, mode, clearSignature, output);
    SetMessageData(output.ToBytes());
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

  /// <summary>
  /// Only position and length are forwarded; flags are dropped and the cancel array is never
  /// written.
  /// </summary>
  public void ReportRange(long position, int length, int flags, bool[] cancel)
  {
    if (listener != null)
      listener.ReportProgress(position, length);
  }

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
