/*
 * Sends and receives MLLP-framed blocks over a connection. Each outgoing block is the start block
 * character, the payload from an input stream, file or byte array, then the end block character
 * and EOL. Incoming bytes run through a four-state machine in ProcessIncoming whose state,
 * ackBuffer and output targets carry over between OnDataReceived calls. Under version 2, Send
 * blocks until ProcessIncoming has seen an ACK or NAK frame, and each received block is answered
 * with one. Framing bytes are set through ApplyProperty, and events and log lines reach the owner
 * only when it implements ISocketEvents.
 */
using System;
using Core;


namespace Ibe200.Database {

internal class MllpClient : ConnectionBase
  {
  private const byte DefaultStartBlockChar = 11;
  private const byte DefaultEndBlockChar = 28;
  private const byte DefaultNakChar = 21;
  private StreamHelper outputStream;
  /// <summary>
  /// Opened when a data block starts and OutputFileName is set; closed after the block's last
  /// chunk, on a write failure, on a receive timeout, or on a disconnect mid-block.
  /// </summary>
  private StreamHelper outputFile;
  private StreamHelper inputStream;
  private bool ackReceived;
  private bool nakReceived;
  private int version = 2;
  /// <summary>
  /// Receive state: 0 waiting for a start block character, 1 just after it, 2 inside the payload, 3
  /// after the end block character awaiting EOL.
  /// </summary>
  private int state;
  /// <summary>
  /// Seconds; when above zero, each received chunk pushes receiveDeadline that far ahead, and zero
  /// leaves the deadline untouched.
  /// </summary>
  private int receiveTimeout;
  private byte startBlockChar = 11;
  private byte endBlockChar = 28;
  private byte eolChar = 13;
  private byte ackChar = 6;
  private byte nakChar = 21;
  private ISocketEvents events;
  private string outputFileName = "";
  private ByteBuffer2 outputData = new ByteBuffer2();
  /// <summary>
  /// Holds the start of a frame that arrived in pieces shorter than the four bytes needed for the
  /// ACK/NAK comparison.
  /// </summary>
  private ByteBuffer2 ackBuffer = new ByteBuffer2();
  private string inputFileName = "";
  private byte[] inputData = ProcessorBase.EmptyBytes;
  /// <summary>
  /// Payload bytes of the current incoming block; -1 until a start block character has been seen.
  /// </summary>
  private int transferredBytes = -1;
  /// <summary>
  /// Absolute time in milliseconds after which CheckTimeout abandons the incoming block; -1 means
  /// no deadline.
  /// </summary>
  private long receiveDeadline = -1L;
  /// <summary>
  /// 1 passes only INFO lines, 2 also passes VERBOSE lines, and 0 or less suppresses both.
  /// </summary>
  private int logLevel = 1;
  /// <summary>
  /// Text of each framing byte exactly as last configured, returned on a query instead of
  /// re-rendering the byte.
  /// </summary>
  private string startBlockCharText = "0x0B";
  private string endBlockCharText = "0x1C";
  private string eolCharText = "0x0D";
  private string ackCharText = "0x06";
  private string nakCharText = "0x15";

  public MllpClient(object owner, object context) : base(owner, context) {
  if(owner is ISocketEvents) {
  events = (ISocketEvents)owner;
  }
  }

  public string GetOutputFileName() {
  return outputFileName;
  }

  public void SetOutputFileName(string value) {
  outputFileName = value;
  }

  public StreamHelper GetOutputStream() {
  return outputStream;
  }

  public void SetOutputStream(StreamHelper value) {
  outputStream = value;
  }

  public byte[] GetOutputData() {
  return outputData.ToArray();
  }

  public void SetOutputData(byte[] value) {
  outputData.SetBytes(value);
  }

  public string GetInputFileName() {
  return inputFileName;
  }

  public void SetInputFileName(string value) {
  inputFileName = value;
  }

  public StreamHelper GetInputStream() {
  return inputStream;
  }

  public void SetInputStream(StreamHelper value) {
  inputStream = value;
  }

  public byte[] GetInputData() {
  return inputData;
  }

  public void SetInputData(byte[] value) {
  inputData = value;
  }

  public int GetVersion() {
  return version;
  }

  public void SetVersion(int value) {
  // Only 1 and 2 are accepted; anything else throws error 202 and leaves the version unchanged.
  if (value != 1 && value != 2) {
  throw new EngineException(202, "Invalid value for Version; must be 1 (Version 1) or 2 (Version 2).");
  }
  version = value;
  }

  public long GetReceiveDeadline() {
  return receiveDeadline;
  }

  public void SetReceiveTimeout(long seconds) {
  // Converts seconds to an absolute deadline, e.g. 30 seconds at time T ms gives T + 30000.
  receiveDeadline = ArrayCopyHelper.CurrentTimeMillis() + seconds * 1000L;
  }

  /// <summary>
  /// Query items return the stored text, while set items keep only the low byte, so 0x10B becomes
  /// 0x0B even though the text keeps what was given. Unknown names go to the base class, and
  /// handled sets return an empty string.
  /// </summary>
  protected internal override string ApplyProperty(ConfigItem item) {
  if (item.Is("StartBlockChar")) {
  if (item.IsQuery()) {
  return startBlockCharText;
  }
  startBlockChar = (byte)(item.GetIntValue() & 255);
  startBlockCharText = item.GetValue();
  } else if (item.Is("EndBlockChar")) {
  if (item.IsQuery()) {
  return endBlockCharText;
  }
  endBlockChar = (byte)(item.GetIntValue() & 255);
  endBlockCharText = item.GetValue();
  } else if (item.Is("EOLChar")) {
  if (item.IsQuery()) {
  return eolCharText;
  }
  eolChar = (byte)(item.GetIntValue() & 255);
  eolCharText = item.GetValue();
  } else if (item.Is("ACKChar")) {
  if (item.IsQuery()) {
  return ackCharText;
  }
  ackChar = (byte)(item.GetIntValue() & 255);
  ackCharText = item.GetValue();
  } else if (item.Is("NAKChar")) {
  if (item.IsQuery()) {
  return nakCharText;
  }
  nakChar = (byte)(item.GetIntValue() & 255);
  nakCharText = item.GetValue();
  } else if (item.Is("ReceiveTimeout")) {
  if (item.IsQuery()) {
  return string.Concat(receiveTimeout)??"";
  }
  receiveTimeout = item.GetIntValue();
  } else if (item.Is("LogLevel")) {
  if (item.IsQuery()) {
  return string.Concat(logLevel)??"";
  }
  logLevel = item.GetIntValue();
  } else {
  return base.ApplyProperty(item);
  }
  return "";
  }

  /// <summary>
  /// Restores framing bytes, version, timeout, log level, sources and buffers to their initial
  /// values and returns the receive machine to waiting for a start block.
  /// </summary>
  public void Reset() {
  base.Reset();
  inputStream = null;
  inputFileName = "";
  // As with the field's first value, inputData becomes an empty array here; Send with no stream or
  // file then reaches inputData.Length.
  inputData = ProcessorBase.EmptyBytes;
  version = 2;
  startBlockChar = DefaultStartBlockChar;
  endBlockChar = DefaultEndBlockChar;
  eolChar = 13;
  ackChar = 6;
  nakChar = DefaultNakChar;
  ackReceived = false;
  nakReceived = false;
  startBlockCharText = "0x0B";
  endBlockCharText = "0x1C";
  eolCharText = "0x0D";
  ackCharText = "0x06";
  nakCharText = "0x15";
  outputStream = null;
  outputFileName = "";
  outputData.Clear();
  state = 0;
  transferredBytes = -1;
  receiveTimeout = 0;
  receiveDeadline = -1L;
  logLevel = 1;
  }

  public void AttachInputStream(StreamHelper stream) {
  SetInputStream(stream);
  }

  public void AttachOutputStream(StreamHelper stream) {
  SetOutputStream(stream);
  }

  public void Send() {
  if (!IsConnected()) {
  throw new EngineException(ErrorNotConnected, "Action impossible while not connected.");
  }
  // Both flags are cleared before the frame goes out so that a previous block's acknowledgement
  // cannot end the wait below.
  ackReceived = nakReceived = false;
  lock (SyncRoot) {
  PrepareSend();
  // Discards leftover partial-frame bytes so that the reply is matched from an empty buffer.
  ackBuffer.Clear();
  LogInfo("Beginning outgoing data transfer.");
  SendBytes(new byte[] {startBlockChar});
  // The three sources are exclusive and checked in this order: stream, then file name, then
  // InputData.
  if (GetInputStream() != null) {
  LogVerbose("Sending data from the input stream.");
  SendStream(GetInputStream());
  } else if (GetInputFileName().Length > 0) {
  LogVerbose("Sending data from the input file \"" + GetInputFileName() + "\".");
  SendFile(GetInputFileName());
  } else {
  LogVerbose("Sending data from InputData (" + inputData.Length + " bytes).");
  SendBytes(GetInputData());
  }
  SendBytes(new byte[] {endBlockChar, eolChar});
  if (version == 2) {
  LogInfo("MLLP version 2 protocol in use; must wait for a commit acknowledgement.");
  // Exits only when ProcessIncoming sets one of the flags on a four-byte ACK or NAK frame, or
  // throws once the connection is gone.
  while (!ackReceived && !nakReceived) {
  if (!IsConnected()) {
  throw new EngineException(ErrorConnectionDropped, "Connection dropped by remote host.");
  }
  DoEvents();
  }
  LogInfo(ackReceived ? "Received a positive commit acknowledgement (ACK)." : "Received a negative commit acknowledgement (NAK).");
  if (nakReceived) {
  throw new EngineException(670, "Negative commit acknowledgement (NAK) received from server.");
  }
  }
  LogInfo("Sent data successfully.");
  }
  }

  /// <summary>
  /// Once the receive deadline has passed, reports error 671, drops any open output file and
  /// returns to state 0, so the partial block is abandoned.
  /// </summary>
  internal override void CheckTimeout(int elapsed) {
  base.CheckTimeout(elapsed);
  if (GetReceiveDeadline() > 0L && ArrayCopyHelper.CurrentTimeMillis() > GetReceiveDeadline()) {
  OnError(671, "Receive Timeout. Server failed to send full data block; data received as part of the current incoming transfer may be invalid and will be ignored.");
  if (outputFile != null) {
  try {
  outputFile.Close();
  } catch (System.Exception) {
  } finally {
  outputFile = null;
  }
  }
  state = 0;
  }
  }

  public override void OnDataReceived(byte[] data, bool isLast) {
  try {
  // Every arriving chunk renews the deadline, so the timeout bounds the gap between chunks rather
  // than the whole block.
  if (receiveTimeout > 0) {
  SetReceiveTimeout(receiveTimeout);
  }
  ProcessIncoming(data);
  } catch (System.Exception ex) {
  HandleException(ex);
  }
  }

  /// <summary>
  /// One chunk can hold several frames, so the loop switches on state until the chunk is used up,
  /// and state carries over to the next call. With the default bytes, 0B 4D 53 48 1C 0D goes from 0
  /// to 1 at index 0 and from 1 to 2 because it is not an ACK. State 2 copies 4D 53 48 and finds
  /// the end at index 4, then state 3 sees 0D and returns to 0.
  /// </summary>
  private void ProcessIncoming(byte[] data) {
  LogVerbose("Receiving " + data.Length + " bytes of data.");
  for (int pos = 0; pos < data.Length; ) {
  int current;
  current = state;
  switch (current) {
  case 0: {
  int start;
  start = IndexOfByte(data, startBlockChar, pos);
  // Bytes before the start character are reported and dropped; if none appears in the rest of the
  // chunk, the whole remainder is dropped and the state stays 0.
  if (start != pos) {
  byte[] ignored = start < 0 ? StringUtil.CopyBytes(data, pos, data.Length - pos) : StringUtil.CopyBytes(data, pos, start - pos);
  OnError(671, "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringUtil.ToHex(ignored) + ").");
  LogInfo("Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringUtil.ToHex(ignored) + ").");
  if (start < 0) {
  return;
  }
  }
  LogVerbose("Received a start block character.");
  transferredBytes = 0;
  // pos stays on the start character so case 1 can compare it as the first byte of a possible
  // ACK/NAK frame. An incoming ACK or NAK also passes through here, so it empties outputData as
  // well.
  outputData.Clear();
  pos = start;
  state = 1;
  break;
  }
  case 1: {
  // When fewer than four bytes are known, they are stashed until the next chunk; a whole frame
  // shorter than four bytes also waits here. E.g. 0B 06 followed by 1C 0D: the first call buffers
  // two bytes, and the second joins them into 0B 06 1C 0D, which matches ACK.
  if (ackBuffer.GetLength() + data.Length - pos < 4) {
  ackBuffer.Append(StringUtil.CopyBytes(data, pos, data.Length - pos));
  pos = data.Length;
  } else {
  if (ackBuffer.GetLength() > 0) {
  ackBuffer.Append(StringUtil.CopyBytes(data, pos, data.Length - pos));
  // The joined buffer replaces data for the rest of this call, so later states index into it from
  // 0.
  data = ackBuffer.ToArray();
  ackBuffer.Clear();
  pos = 0;
  }
  byte[] head;
  head = StringUtil.CopyBytes(data, pos, 4);
  if (StringUtil.BytesEqual(head, BuildAck())) {
  ackReceived = true;
  state = 0;
  RaiseAckIn(true);
  pos += 4;
  } else if (StringUtil.BytesEqual(head, BuildNak())) {
  nakReceived = true;
  state = 0;
  RaiseAckIn(false);
  pos += 4;
  } else {
  RaiseStartTransfer();
  if (GetOutputFileName().Length > 0) {
  outputFile = new FileOutputStream(GetOutputFileName());
  }
  // Steps past the start character; the payload begins at the next byte.
  pos += 1;
  state = 2;
  }
  }
  break;
  }
  case 2: {
  int end;
  end = IndexOfByte(data, endBlockChar, pos);
  int count;
  // With no end character in this chunk, everything left is payload and state stays 2.
  // transferredBytes is a running total, e.g. chunks of 3 then 5 bytes report 3 then 8.
  count = end < 0 ? data.Length - pos : end - pos;
  byte[] chunk;
  chunk = StringUtil.CopyBytes(data, pos, count);
  transferredBytes += count;
  LogVerbose("Received " + count + " bytes of data.");
  RaiseTransfer(transferredBytes, chunk);
  WriteReceivedData(chunk, (end >= 0));
  if (end >= 0) {
  LogVerbose("Received an end block character.");
  state = 3;
  }
  pos = end >= 0 ? end + 1 : data.Length;
  break;
  }
  case 3: {
  bool[] accept;
  accept = new bool[] {true};
  // A wrong byte here is not consumed: the block still ends with accept set to false, and the byte
  // is examined again in state 0.
  if (data[pos] != eolChar) {
  OnError(671, "An EOL character was not received immediately after the end block character.");
  LogInfo("An EOL character was not received immediately after the end block character.");
  accept = new bool[1];
  } else {
  LogVerbose("Received an EOL character.");
  pos += 1;
  }
  RaiseEndTransfer();
  if (version == 2) {
  // Handlers receive the array and may change accept[0], which then chooses between ACK and NAK.
  RaiseAckOut(accept);
  if (accept[0]) {
  LogInfo("MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
  SendImmediate(new byte[] {startBlockChar, ackChar, endBlockChar, eolChar});
  } else {
  LogInfo("MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
  SendImmediate(new byte[] {startBlockChar, nakChar, endBlockChar, eolChar});
  }
  }
  LogInfo("Received data successfully.");
  state = 0;
  break;
  }
  }
  }
  // Clears the deadline only when the chunk ends between blocks, so a block still in progress
  // keeps its timeout.
  if (state == 0) {
  receiveDeadline = -1L;
  }
  }

  /// <summary>
  /// Destinations in order of precedence are the output stream, then the open output file, then
  /// in-memory outputData. The file is closed in finally after the chunk that holds the end
  /// character. On a write failure the file is closed and cleared before the exception is rethrown.
  /// </summary>
  private void WriteReceivedData(byte[] chunk, bool endOfBlock) {
  if (GetOutputStream() != null) {
  LogInfo("Writing received data to the output stream.");
  GetOutputStream().Write(chunk);
  return;
  }
  if (outputFile != null) {
  try {
  LogInfo("Writing received data to the output file \"" + GetOutputFileName() + "\".");
  outputFile.Write(chunk);
  return;
  } catch (System.Exception ex) {
  try {
  try {
  outputFile.Close();
  } catch (System.Exception) {
  }
  } finally {
  outputFile = null;
  }
  throw ex;
  } finally {
  if (endOfBlock && outputFile != null) {
  try {
  outputFile.Close();
  } catch (System.Exception) {
  } finally {
  outputFile = null;
  }
  }
  }
  }
  LogInfo("Writing received data to OutputData.");
  outputData.Append(chunk);
  }

  public override void OnRemoteConnected(int code, string description) {
  LogInfo("Remote host connected.");
  if (events != null) {
  events.FireConnected(code, description);
  }
  }

  public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
  if (events != null) {
  events.FireConnectionStatus(connectionEvent, statusCode, description);
  }
  }

  public override void OnError(int code, string description) {
  if (events != null) {
  events.FireError(code, description);
  }
  }

  public override void OnDisconnected(int code, string description) {
  base.OnDisconnected(code, description);
  LogInfo("Remote host disconnected.");
  // Closes a file still open for an unfinished block and reports error 672; between blocks nothing
  // is reported.
  if (state != 0 && outputFile != null) {
  OnError(672, "A network interruption forced the closure of the file stream.");
  try {
  outputFile.Close();
  } catch (System.Exception) {
  } finally {
  outputFile = null;
  }
  }
  if (events != null) {
  events.FireDisconnected(code, description);
  }
  }

  public void RaiseLog(int level, string message, string logType) {
  if (events != null) {
  events.FireLog(level, message, logType);
  }
  }

  public void RaiseAckIn(bool accepted) {
  if (events != null) {
  events.FireAckIn(accepted);
  }
  }

  public void RaiseAckOut(bool[] accept) {
  if (events != null) {
  events.FireAckOut(accept);
  }
  }

  public void RaiseStartTransfer() {
  if (events != null) {
  events.FireStartTransfer();
  }
  }

  public void RaiseTransfer(long bytesTransferred, byte[] text) {
  if (events != null) {
  events.FireTransfer(bytesTransferred, text);
  }
  }

  public void RaiseEndTransfer() {
  if (events != null) {
  events.FireEndTransfer();
  }
  }

  private int IndexOfByte(byte[] buffer, byte value, int startIndex) {
  if (buffer == null || buffer.Length == 0 || startIndex >= buffer.Length) {
  return -1;
  }
  for (int i = startIndex; i < buffer.Length; i++) {
  if (buffer[i] == value) {
  return i;
  }
  }
  return -1;
  }

  private byte[] BuildAck() {
  return new byte[] {startBlockChar, ackChar, endBlockChar, eolChar};
  }

  private byte[] BuildNak() {
  return new byte[] {startBlockChar, nakChar, endBlockChar, eolChar};
  }

  private void LogInfo(string message) {
  Log(1, message, "INFO");
  }

  private void LogVerbose(string message) {
  Log(2, message, "VERBOSE");
  }

  private void Log(int level, string message, string logType) {
  // Lines above logLevel are dropped before reaching any handler.
  if (level > logLevel) {
  return;
  }
  RaiseLog(level, message, logType);
  }

  }
}
