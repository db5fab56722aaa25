/*
 * Server-side counterpart of the MLLP client for one accepted socket. It frames outgoing blocks
 * and runs the same four-state receive machine, but reads framing bytes, version, receive timeout
 * and logging from its parent BlockServer. Every event is reported through that server, tagged
 * with this connection's id. Receive state, ackBuffer, output targets and input sources are per
 * connection, so each connection tracks its own partial block. OnDataReceived holds SyncRoot while
 * parsing, and Send holds it for the whole transmission, including the version 2 wait for an ACK
 * or NAK.
 */
using System;
using System.Net.Sockets;
using Core;


namespace Ibe200.Database {
internal class MllpServerConnection : MllpConnectionBase
  {
  private StreamHelper outputStream;
  /// <summary>
  /// The parent, kept with its concrete type so framing options can be read and logs and events
  /// routed through it.
  /// </summary>
  private BlockServer server;
  private StreamHelper outputFile;
  /// <summary>
  /// Receive states: 0 before a start character, 1 just after it, 2 in the payload, 3 awaiting EOL.
  /// </summary>
  private int state = 0;
  private StreamHelper inputStream;
  private bool ackReceived;
  private bool nakReceived;
  private string outputFileName = "";
  private ByteBuffer2 outputData = new ByteBuffer2();
  private long receiveDeadline = -1L;
  /// <summary>
  /// Running payload count for the current block; -1 until a start character arrives, and reset to
  /// 0 by each one.
  /// </summary>
  private long transferredBytes = -1L;
  private string inputFileName = "";
  private byte[] inputData = ProcessorBase.EmptyBytes;
  private ByteBuffer2 ackBuffer = new ByteBuffer2();

  internal MllpServerConnection(BlockServer parent, System.Net.Sockets.Socket socket, object context, string connectionId) : base(parent, socket, context, connectionId) {
  server = parent;
  }

  public void Send() {
  if (!IsConnected()) {
  throw new EngineException(ErrorNotConnected, "Action impossible while not connected.");
  }
  // Clearing both flags first keeps an earlier acknowledgement from ending this send's wait.
  ackReceived = nakReceived = false;
  lock (SyncRoot) {
  ackBuffer.Clear();
  server.LogInfo(GetConnectionId(), "Beginning outgoing data transfer.");
  // Framing bytes are fetched from the server on every send, so changes there apply to the next
  // block.
  SendBytes(new byte[] {server.GetStartBlockChar()});
  if (GetInputStream() != null) {
  server.LogVerbose(GetConnectionId(), "Sending data from the input stream.");
  SendStream(GetInputStream());
  } else if (GetInputFileName().Length > 0) {
  server.LogVerbose(GetConnectionId(), "Sending data from the input file \"" + GetInputFileName() + "\".");
  SendFile(GetInputFileName());
  } else {
  server.LogVerbose(GetConnectionId(), "Sending data from InputData (" + inputData.Length + " bytes).");
  SendBytes(GetInputData());
  }
  SendBytes(new byte[] {server.GetEndBlockChar(), server.GetEolChar()});
  if (server.IsVersion2()) {
  server.LogInfo(GetConnectionId(), "MLLP version 2 protocol in use; must wait for a commit acknowledgement.");
  // Ends when ProcessIncoming matches an ACK or NAK frame; a dropped connection throws instead.
  while (!ackReceived && !nakReceived) {
  if (!IsConnected()) {
  throw new EngineException(ErrorConnectionDropped, "Connection dropped by remote host.");
  }
  DoEvents();
  }
  server.LogInfo(GetConnectionId(), ackReceived ? "Received a positive commit acknowledgement (ACK)." : "Received a negative commit acknowledgement (NAK).");
  if (nakReceived) {
  throw new EngineException(670, "Negative commit acknowledgement (NAK) received from client.");
  }
  }
  server.LogInfo(GetConnectionId(), "Sent data successfully.");
  }
  }

  public override void OnDataReceived(byte[] data, bool isLast) {
  lock (SyncRoot) {
  // The base handler runs first under the lock, and any exception from timeout renewal or parsing
  // goes to HandleException instead of propagating.
  base.OnDataReceived(data, isLast);
  try {
  // A positive server timeout renews this connection's deadline with each chunk, so it bounds the
  // gap between chunks.
  if (server.GetReceiveTimeout() > 0) {
  SetReceiveTimeout(server.GetReceiveTimeout());
  }
  ProcessIncoming(data);
  } catch (System.Exception ex) {
  HandleException(ex);
  }
  }
  }

  private void ProcessIncoming(byte[] data) {
  server.LogVerbose(GetConnectionId(), "Receiving " + data.Length + " bytes of data.");
  for (int pos = 0; pos < data.Length; ) {
  int current;
  current = state;
  switch (current) {
  case 0: {
  // start block character is required
  int start;
  start = IndexOfByte(data, server.GetStartBlockChar(), pos);
  // Bytes before the start character are reported through the server and dropped; with no start
  // character at all, the rest of the chunk is dropped.
  if (start != pos) {
  byte[] ignored = start < 0 ? StringUtil.CopyBytes(data, pos, data.Length - pos) : StringUtil.CopyBytes(data, pos, start - pos);
  server.NotifyError(GetConnectionId(), 671, "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringUtil.ToHex(ignored) + ").");
  server.LogInfo(GetConnectionId(), "Data received prior to receiving a start block character; ignoring... (HexEncoded Data: " + StringUtil.ToHex(ignored) + ").");
  if (start < 0) {
  return;
  }
  }
  server.LogVerbose(GetConnectionId(), "Received a start block character.");
  transferredBytes = 0L;
  outputData.Clear();
  // Leaving pos on the start character lets case 1 include it in the four-byte ACK/NAK comparison.
  pos = start;
  state = 1;
  break;
  }
  case 1: {
  // parse out acknowledgment messages
  if (ackBuffer.GetLength() + data.Length - pos < 4) {
  ackBuffer.Append(StringUtil.CopyBytes(data, pos, data.Length - pos));
  pos = data.Length;
  } else {
  if (ackBuffer.GetLength() > 0) {
  ackBuffer.Append(StringUtil.CopyBytes(data, pos, data.Length - pos));
  data = ackBuffer.ToArray();
  ackBuffer.Clear();
  pos = 0;
  }
  byte[] head = StringUtil.CopyBytes(data, pos, 4);
  if (StringUtil.BytesEqual(head, BuildAck())) {
  // positive ACK received
  ackReceived = true;
  state = 0;
  server.NotifyAckIn(GetConnectionId(), true);
  pos += 4;
  } else if (StringUtil.BytesEqual(head, BuildNak())) {
  // negative ACK received
  nakReceived = true;
  state = 0;
  server.NotifyAckIn(GetConnectionId(), false);
  pos += 4;
  } else {
  // regular data received
  server.NotifyStartTransfer(GetConnectionId());
  // The file is opened as soon as a data block starts, before any payload byte is written.
  if (GetOutputFileName().Length > 0) {
  outputFile = new FileOutputStream(GetOutputFileName());
  }
  pos += 1;
  state = 2;
  }
  }
  break;
  }
  case 2: {
  // receiving regular data
  int end;
  end = IndexOfByte(data, server.GetEndBlockChar(), pos);
  int count;
  // Without an end character in this chunk, the rest is payload and state stays 2; e.g. a 10-byte
  // chunk read from pos 1 gives count 9.
  count = end < 0 ? data.Length - pos : end - pos;
  byte[] chunk;
  chunk = StringUtil.CopyBytes(data, pos, count);
  transferredBytes += count;
  server.LogVerbose(GetConnectionId(), "Received " + count + " bytes of data.");
  server.NotifyTransfer(GetConnectionId(), transferredBytes, chunk);
  WriteReceivedData(chunk, (end >= 0));
  if (end >= 0) {
  server.LogVerbose(GetConnectionId(), "Received an end block character.");
  state = 3;
  }
  pos = end >= 0 ? end + 1 : data.Length;
  break;
  }
  case 3: {
  // the only valid data here is the CR
  bool[] accept;
  accept = new bool[] {true};
  // A non-EOL byte is left unconsumed and sets accept to false; the block still ends and the byte
  // is rescanned in state 0.
  if (data[pos] != server.GetEolChar()) {
  server.NotifyError(GetConnectionId(), 671, "An EOL character was not received immediately after the end block character.");
  server.LogInfo(GetConnectionId(), "An EOL character was not received immediately after the end block character.");
  accept = new bool[1];
  } else {
  server.LogVerbose(GetConnectionId(), "Received an EOL character.");
  pos += 1;
  }
  server.NotifyEndTransfer(GetConnectionId());
  if (server.IsVersion2()) {
  // need to send commit acknowledgement
  server.NotifyAckOut(GetConnectionId(), accept);
  if (accept[0]) {
  server.LogInfo(GetConnectionId(), "MLLP version 2 protocol in use; sending positive commit acknowledgement (ACK).");
  SendImmediate(BuildAck());
  } else {
  server.LogInfo(GetConnectionId(), "MLLP version 2 protocol in use; sending negative commit acknowledgement (NAK).");
  SendImmediate(BuildNak());
  }
  }
  server.LogInfo(GetConnectionId(), "Received data successfully.");
  state = 0;
  break;
  }
  }
  }
  // A chunk ending mid-block keeps the deadline, while finishing between blocks disables it.
  if (state == 0) {
  receiveDeadline = -1L;
  }
  }

  /// <summary>
  /// Same precedence as the client: output stream, then output file, then outputData. The file
  /// closes after the chunk carrying the end character, and a failed write closes it before
  /// rethrowing.
  /// </summary>
  private void WriteReceivedData(byte[] chunk, bool endOfBlock) {
  if (GetOutputStream() != null) {
  server.LogInfo(GetConnectionId(), "Writing received data to the output stream.");
  GetOutputStream().Write(chunk);
  return;
  }
  if (outputFile != null) {
  try {
  server.LogInfo(GetConnectionId(), "Writing received data to the output file \"" + GetOutputFileName() + "\").");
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
  server.LogInfo(GetConnectionId(), "Writing received data to OutputData.");
  outputData.Append(chunk);
  }

  /// <summary>
  /// Returns to waiting for a start block and closes any open output file; configured sources,
  /// targets and outputData are kept.
  /// </summary>
  public void Reset() {
  receiveDeadline = -1L;
  transferredBytes = -1L;
  state = 0;
  if (outputFile != null) {
  try {
  outputFile.Close();
  } catch (System.Exception) {
  } finally {
  outputFile = null;
  }
  }
  }

  public override void OnDisconnected(int code, string description) {
  base.OnDisconnected(code, description);
  // Only an interrupted block with an open file triggers error 672 and the close.
  if (state != 0 && outputFile != null) {
  server.NotifyError(GetConnectionId(), 672, "A network interruption forced the closure of the file stream.");
  try {
  outputFile.Close();
  } catch (System.Exception) {
  } finally {
  outputFile = null;
  }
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

  public void SetInputDataRange(byte[] buffer, int offset, int length) {
  inputData = StringUtil.CopyBytes(buffer, offset, length);
  }

  public void SetInputData(byte[] value) {
  inputData = value;
  }

  public long GetReceiveDeadline() {
  return receiveDeadline;
  }

  public void SetReceiveTimeout(long seconds) {
  // Seconds become an absolute millisecond deadline, e.g. 10 at time T gives T + 10000.
  receiveDeadline = ArrayCopyHelper.CurrentTimeMillis() + seconds * 1000L;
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
  // Built from the server's current bytes on each call, so comparisons follow any change to them.
  return new byte[] {server.GetStartBlockChar(), server.GetAckChar(), server.GetEndBlockChar(), server.GetEolChar()};
  }

  private byte[] BuildNak() {
  return new byte[] {server.GetStartBlockChar(), server.GetNakChar(), server.GetEndBlockChar(), server.GetEolChar()};
  }

  }
}
