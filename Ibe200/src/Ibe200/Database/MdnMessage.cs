/*
 * Holds a parsed message disposition notification. The constructor that takes raw headers and a
 * body can inflate a Content-Encoding body, then parses the MIME structure. From that structure it
 * pulls the human-readable text part, the machine-readable disposition part, and that part's
 * Received-Content-MIC and Original-Message-ID values, all exposed through getters. For a
 * multipart/signed message it records the protocol parameter and descends into the first part
 * before searching. The five-argument constructor instead takes pieces that are already split and
 * parses only the header string. Header fields are browsed by setting a selected index and reading
 * that entry's name and value.
 */
using System;
using Core;


namespace Ibe200.Database {

internal class MdnMessage : CloneableBase
  {
  private bool multipartSigned;
  /// <summary>
  /// Index into headerFields read by GetSelectedHeaderName and GetSelectedHeaderValue; it starts at
  /// 0, and any value outside 0..count-1 makes both return an empty string.
  /// </summary>
  private int selectedHeaderIndex;
  private string dispositionMessage = "";
  private string textBody = "";
  private string receivedContentMic = "";
  private string originalMessageId = "";
  private string contentType = "";
  private byte[] data = ReferenceBase.EmptyBytes;
  private string tag = "";
  private string protocol = "";
  /// <summary>
  /// Parsed header entries (KeyValueText items) of contentType, filled by the constructors;
  /// SetContentType does not refresh them.
  /// </summary>
  private ObjectList headerFields = new ObjectList();

  public MdnMessage() {}

  public MdnMessage(string headers, byte[] body) : this(headers, body, true) {}

  /// <summary>
  /// With decode false, or with empty headers, the Content-Encoding step is skipped and the body is
  /// parsed exactly as given.
  /// </summary>
  internal MdnMessage(string headers, byte[] body, bool decode) {
  if(decode && !StringUtil.IsNullOrEmpty(headers)) {
  ObjectList headerList = new ObjectList();
  HeaderEncoder2.ParseHeaders(headerList, headers);
  KeyValueText header;
  header = HeaderEncoder2.FindHeader(headerList, "Content-Encoding");
  if (header != null) {
  MemoryOutputStream decoded = new MemoryOutputStream();
  // Body and headers are replaced only when decompression succeeds; otherwise the encoded body
  // keeps its Content-Encoding header. Content-Length is rewritten to the inflated size, e.g. a
  // 300-byte body inflating to 1200 bytes gets 1200, so the headers match the body they now travel
  // with.
  if (As2Sender.DecompressGzipDeflate(body, header.GetValue(), decoded)) {
  body = decoded.ToByteArray();
  headerList.Remove(header);
  header = HeaderEncoder2.FindHeader(headerList, "Content-Length");
  if (header != null) {
  header.SetValue(string.Concat(body.Length)??"");
  }
  headers = HeaderEncoder2.BuildHeaders(headerList);
  }
  }
  }
  contentType = headers;
  data = body;
  RequestContextBase parser;
  parser = new RequestContextBase(null, new object());
  parser.SetHeaders(contentType);
  parser.SetBody(data);
  parser.Parse();
  contentType = parser.GetHeaders();
  headerFields.Clear();
  headerFields.AddAll(parser.GetHeaderList());
  // Case-insensitive search across the whole header block, not only the Content-Type value.
  multipartSigned = !(contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("multipart/signed", System.StringComparison.Ordinal) == -1);
  if (multipartSigned) {
  protocol = "";
  ObjectList signedHeaders = new ObjectList();
  HeaderEncoder2.ParseHeaders(signedHeaders, contentType);
  string contentTypeValue = SecureMailMessage.FindHeaderValue(signedHeaders, "Content-Type");
  // Parameters start after the first ';' of Content-Type; with no ';' IndexOf gives -1, so the +1
  // makes the whole value parsed. If protocol appears more than once, the last one wins.
  ObjectList facts = Fact.ParseFacts(StringUtil.Substring(contentTypeValue, contentTypeValue.IndexOf(";", System.StringComparison.Ordinal) + 1));
  for (int i = 0; i < facts.Size(); i++) {
  Fact fact = (Fact)facts.Get(i);
  if (fact.KeyMatches("protocol")) {
  protocol = fact.GetValue();
  }
  }
  ContentTypeParser firstPart;
  // The parser is switched to the first part so that the text and disposition searches below look
  // inside the signed report rather than at the signature part.
  firstPart = parser.GetPart(0);
  parser.SetHeaders(firstPart.GetHeaders());
  parser.SetBody(firstPart.GetBody());
  parser.Parse();
  }
  for (int i = 0; i < parser.GetParts().Size(); i++) {
  if (parser.GetPart(i).GetContentType().ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("text/", System.StringComparison.Ordinal)) {
  textBody = StringUtil.BytesToString(parser.GetPart(i).GetBody());
  break;
  }
  }
  for (int i = 0; i < parser.GetParts().Size(); i++) {
  if (parser.GetPart(i).GetContentType().ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("message/disposition-notification")) {
  dispositionMessage = StringUtil.BytesToString(parser.GetPart(i).GetBody());
  break;
  }
  }
  // If no disposition part was found, dispositionMessage stays empty and both values below are
  // looked up in an empty header list.
  ObjectList dispositionFields = new ObjectList();
  HeaderEncoder2.ParseHeaders(dispositionFields, dispositionMessage);
  receivedContentMic = SecureMailMessage.FindHeaderValue(dispositionFields, "Received-Content-MIC");
  string messageId = SecureMailMessage.FindHeaderValue(dispositionFields, "Original-Message-ID");
  int start = 0;
  int end = messageId.Length;
  if (messageId.StartsWith("<", System.StringComparison.Ordinal)) {
  start++;
  }
  if (messageId.StartsWith("<", System.StringComparison.Ordinal)) {
  end--;
  }
  originalMessageId = StringUtil.Substring(messageId, start, end);
  }

  /// <summary>
  /// Stores already separated pieces as given and parses only the header string into headerFields;
  /// originalMessageId, protocol and the signed flag keep their defaults.
  /// </summary>
  public MdnMessage(string headers, byte[] body, string disposition, string text, string mic) {
  contentType = headers;
  data = body;
  dispositionMessage = disposition;
  textBody = text;
  receivedContentMic = mic;
  ParseHeaderFields();
  }

  public string GetContentType() {
  return contentType;
  }

  public void SetContentType(string value) {
  contentType = value;
  }

  public byte[] GetData() {
  return data;
  }

  public void SetData(byte[] value) {
  data = value;
  }

  public void SetDataRange(byte[] buffer, int offset, int length) {
  data = StringUtil.CopyBytes(buffer, offset, length);
  }

  public string GetDispositionMessage() {
  return dispositionMessage;
  }

  public string GetTextBody() {
  return textBody;
  }

  public string GetOriginalMessageId() {
  return originalMessageId;
  }

  public string GetReceivedContentMic() {
  return receivedContentMic;
  }

  public bool IsMultipartSigned() {
  return multipartSigned;
  }

  public string GetProtocol() {
  return protocol;
  }

  public void SetTag(string value) {
  tag = value;
  }

  public string GetTag() {
  return tag;
  }

  public int GetHeaderCount() {
  return headerFields.Size();
  }

  public int GetSelectedHeaderIndex() {
  return selectedHeaderIndex;
  }

  public void SetSelectedHeaderIndex(int value) {
  selectedHeaderIndex = value;
  }

  public string GetSelectedHeaderName() {
  if (selectedHeaderIndex >= 0 && selectedHeaderIndex < headerFields.Size()) {
  return ((KeyValueText)headerFields.Get(selectedHeaderIndex)).GetKey();
  }
  return "";
  }

  public string GetSelectedHeaderValue() {
  if (selectedHeaderIndex >= 0 && selectedHeaderIndex < headerFields.Size()) {
  return ((KeyValueText)headerFields.Get(selectedHeaderIndex)).GetValue();
  }
  return "";
  }

  /// <summary>
  /// Rebuilds headerFields from contentType; a null or empty header string leaves the list empty.
  /// </summary>
  private void ParseHeaderFields() {
  headerFields.Clear();
  if (StringUtil.IsNullOrEmpty(contentType)) {
  return;
  }
  HeaderEncoder2.ParseHeaders(headerFields, contentType);
  }

  }
}
