/*
 * Decrypts an incoming mail message. Headers and body are loaded into a RequestContextBase and
 * parsed. If PgpMimeHelper finds PGP data there, WriteMimeMessage rebuilds the message through the
 * shared PgpMessageProcessor, and the result replaces the message data. Decrypt, DecryptToStream
 * and DecryptWithPassphrase all run this same path. The processor is built with this object as its
 * owner. Its address, progress and credential reports reach the owner only when the owner
 * implements IMailboxEvents.
 */
namespace Ibe200.Database
{
using System;

using Core;

class PgpDecryptor : PgpDecryptorBase, IAddressReporter
{
  private PgpMessageProcessor processor = null;
  private RequestContextBase context;
  private bool processAttachments;
  private IMailboxEvents listener;
  private TextBuffer comment = new TextBuffer();

  
  public PgpDecryptor(Object owner, Object settings) : base(owner, settings)
  {
    processor = new PgpMessageProcessor(this, settings);
    if (owner is IMailboxEvents)
      listener = (IMailboxEvents) owner;
    context = new RequestContextBase(owner, settings);
    processAttachments = true;
    comment.Clear();
  }

  /// <summary>
  /// InputName reads and writes the processor's hash algorithm name. The three list getters below
  /// return the processor's secret, recipient and public key lists.
  /// </summary>
  public String GetInputName()
  {
    return processor.GetHashAlgorithmName();
  }

  public void SetInputName(String value)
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

  public ObjectList GetSessionStream()
  {
    return processor.GetPublicKeys();
  }

  public void Decrypt()
  {
    ProcessMessage();
  }

  public void DecryptToStream()
  {
    ProcessMessage();
  }

  public void DecryptWithPassphrase()
  {
    ProcessMessage();
  }

  /// <summary>
  /// Queries return the current value as text, and a successful set falls through to return "".
  /// Comment can only be queried here: a set is accepted but ignored, so comment keeps the empty
  /// text from the constructor.
  /// </summary>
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
    }
    else if (item.Is("LogLevel") || item.Is("RequireValidSignature")
        || item.Is("VersionHeader") || item.Is("SymmetricPassphrase")
        || item.Is("KeySelectionMethod"))
    {
      return processor.HandleSetting(item);
    }
    else
      return base.GetOption(item);
    return "";
  }

  /// <summary>
  /// The context must be parsed before ContainsPgpData can inspect it. A message without PGP data
  /// throws 136 and leaves the message data unchanged.
  /// </summary>
  void ProcessMessage()
  {
    TextBuffer output = new TextBuffer();
    context.SetHeaders(GetMessageHeaders());
    context.SetBody(GetMessageBody());
    context.Parse();
    if (PgpMimeHelper.ContainsPgpData(context))
    {
      PgpMimeHelper.WriteMimeMessage(context, processor, processAttachments, TextEncoding.GetDefaultCharset(), comment, output);
      SetMessageData(output.ToBytes(), false);
    }
    else
    {
      throw new EngineException(
          136,
          "The required message of OpenPGP could not be found.");
    }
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
    if (listener != null)
      listener.ReportPair(first, second);
  }

  public void ReportCredentials(String user, String password, String domain)
  {
    if (listener != null)
      listener.ReportCredentials(user, password, domain);
  }

  public void ReportHostPort(String host, int port)
  {
    if (listener != null)
      listener.ReportPort(host, port);
  }

}
}
