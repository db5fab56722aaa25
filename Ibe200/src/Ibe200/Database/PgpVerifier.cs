/*
 * Verifies an incoming message on a PopClient. Headers and body are loaded into a
 * RequestContextBase and parsed, and if PGP data is found, PgpMimeHelper.WriteMimeMessage rebuilds
 * the message through the shared PgpMessageProcessor. The rebuilt bytes replace the message data.
 * Verify, VerifyToStream and VerifyWithPassphrase all run this same path. The processor's address,
 * progress and credential reports reach the owner only when it implements IVerifyListener.
 */
namespace Ibe200.Database
{
using System;

using Core;

class PgpVerifier : PopClient, IAddressReporter
{
  private PgpMessageProcessor processor = null;
  private RequestContextBase context;
  private bool processAttachments;
  private IVerifyListener listener;
  private TextBuffer comment = new TextBuffer();

  
  public PgpVerifier(Object owner, Object settings) : base(owner, settings)
  {
    processor = new PgpMessageProcessor(this, settings);
    if (owner is IVerifyListener)
      listener = (IVerifyListener) owner;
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

  public void Verify()
  {
    ProcessMessage();
  }

  public void VerifyToStream()
  {
    ProcessMessage();
  }

  public void VerifyWithPassphrase()
  {
    ProcessMessage();
  }

  /// <summary>
  /// Queries return the current value as text, and a successful set falls through to return "".
  /// Comment can only be queried: a set is ignored, so it keeps the empty text from the
  /// constructor.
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
      SetMessageData(output.ToBytes());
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
  /// Only position and length reach the listener; flags are dropped and the cancel array is never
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
