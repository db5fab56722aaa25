/*
 * Obtains the current time from a server using either NTP or the older Time protocol over UDP.
 * QueryTime and SetSystemTime pass a command to DoAction, which marks the instance busy, sends a
 * request to the configured host and port, and pumps events until ProcessResponse fills
 * formattedTime. ProcessResponse reads the server's seconds since 1900, and for NTP also the
 * transmit fraction, and stores UTC and local text. The action, formattedTime and localTimeText
 * fields are shared between the calling thread and the response handler.
 */
namespace Ibe200.Database {
using System;
using Core;

//------------------------------------------------------------------------------
// represents a Time control
internal class NtpClient : UdpClientBase {
	/// <summary>
	/// Thrown by DoAction when another action is still running.
	/// </summary>
	public const int ControlBusyCode = 1000;
//------------------------------------------------------------------------------
//private consts
private const int ActionNone = 0;

private const int CommandQueryTime = 1;

private const int CommandSetSystemTime = 2;
private const int CommandCancel = 0;
private const int ActionSetSystemTime = 2;
/// <summary>
/// Byte offsets of the transmit timestamp's seconds and fraction in the 48-byte NTP packet.
/// </summary>
private const int TransmitSecondsOffset = 40;
private const int TransmitFractionOffset = 44;
private const int PacketLength = 48;
//------------------------------------------------------------------------------
//public consts
protected internal const int ProtocolTime = 0;
protected internal const int ProtocolNtp = 1;
//------------------------------------------------------------------------------
//private fields

private int action;
/// <summary>
/// When set, formattedTime gets a four-digit fraction of a second; read and written through
/// GetConfigValue.
/// </summary>
private bool returnSecondsFraction;
private IRecordReporter reporter;
//------------------------------------------------------------------------------
//public fields
protected internal int protocolKind = 1;
private string formattedTime = "";
private string localTimeText = "";
private int port = 123;
private string serverHost = "pool.ntp.org";
//------------------------------------------------------------------------------
//constructors
public NtpClient(object owner, object context)
		: base(owner, context) {
  if (owner is IRecordReporter) {
    reporter = (IRecordReporter)(owner);
  }
  Initialize();
}

//------------------------------------------------------------------------------
//public methods

public override void ResetState() {
  Initialize();
}

//------------------------------------------------------------------------------
//private methods

private void Initialize() {
  protocolKind = 1;
  action = 0;
  formattedTime = "";
  localTimeText = "";
  port = 123;
  serverHost = "pool.ntp.org";
  returnSecondsFraction = false;
}

//------------------------------------------------------------------------------
// Commands
public void SetSystemTime() {
  StartAction(CommandSetSystemTime);
}

public void QueryTime() {
  StartAction(CommandQueryTime);
}

//helpers
protected internal override string GetConfigValue(ConfigItem item) {
  //override to intercept certain protocol properties 
  if (item.NameIs("ReturnSecondsFraction")) {
    if (item.IsRead()) {
      // Reads return the flag as text; writes fall through and return an empty string.
      return returnSecondsFraction.ToString() ?? "";
    }
    returnSecondsFraction = item.GetBool();
  }
  else {
    return base.GetConfigValue(item);
  }
  return "";
}

public int GetBusyState() {
  return action;
}

internal override void ClearTimes() {
  formattedTime = localTimeText = "";
  base.ClearTimes();
}
//internal interface methods

internal override void CancelAction() {
  lock (SyncRoot) {
    base.CancelAction();
    formattedTime = localTimeText = "";
    HashtableHelper.NotifyAll(SyncRoot);
  }
}
//------------------------------------------------------------------------------
//public methods

public bool IsIdle() {
  return action == ActionNone;
}

public void StartAction(int command) {
  DoAction(command);
}

private void DoAction(int command) {
  // Command 0 cancels instead of starting a request.
  if (command == CommandCancel) {
    CancelAction();
    return;
  }

  ByteBuffer request;

  lock (SyncRoot) {    
    // The busy check and the claim happen under one lock so two callers cannot both start.
    if (action != ActionNone) {
      throw new EngineException(ControlBusyCode, "Control is busy performing current action.");
    }
    ClearTimes();
    action = command;
  }
  SetRemotePort(port);
  SetRemoteHost(serverHost);
  request = new ByteBuffer();
  try {
    if (protocolKind == ProtocolNtp) {
      // Byte 27 (0x1B) sets version 3 and client mode in the NTP header; the other 47 bytes stay
      // zero.
      request.AppendByte(27);
      for (int i = 1; i < PacketLength; i++) {
        request.AppendByte(0);
      }
    }
    else {
      // The Time protocol request carries this fixed text as its payload.
      request.AppendBytes(StringUtil.GetAsciiBytes("time?"));
    }
    SetActive(true);
    SendPacket(request.ToArray());
    lock (SyncRoot) {
      // ProcessResponse ends this loop by setting formattedTime.
      while (formattedTime.Length == 0) {
        DoEvents();
      }
    }
  }
  finally {
    // Reset even on failure so a later call is not rejected as busy.
    action = ActionNone;
    SetActive(false);
  }
}

public string GetLocalTime() {
  return localTimeText;
}

public string GetFormattedTime() {
  return formattedTime;
}

public int GetPort() {
  return port;
}

public void SetPort(int value) {
  port = value;
}

public string GetServerHost() {
  return serverHost;
}

public void SetServerHost(string host) {
  serverHost = host;
}

public int GetProtocol() {
  return protocolKind;
}

public void SetProtocol(int protocol) {
  // Only 0 and 1 are valid; changing the protocol also resets the port to 123 for NTP or 37 for
  // Time, replacing any earlier SetPort.
  if ((protocol < 0) || (protocol > 1)) {
    throw new EngineException(202, "Invalid Protocol.");
  }
  protocolKind = protocol;
  if (protocol == ProtocolNtp) {
    SetPort(123);
  }
  else {
    SetPort(37);
  }
}

public override void HandleError(int code, string message) {
  if (reporter != null) {
    reporter.ReportRecordCode(code, message);
  }
}

public override void ProcessResponse(byte[] data, string host, int remotePort) {
  try {
    SetActive(false);
  }
  catch (EngineException) {
  }
  int secondsOffset = 0;
  // The Time protocol reply carries only seconds at offset 0, so the negative offset keeps the
  // fraction from being read.
  int fractionOffset = -1;

  if (protocolKind == ProtocolNtp) {
    secondsOffset = TransmitSecondsOffset;
    fractionOffset = TransmitFractionOffset;
  }
  // Masked to an unsigned 32-bit count.
  long seconds = 4294967295
      & StringUtil.ReadLong(data, secondsOffset, 4);
  long fraction = 0
    ;
  if ((fractionOffset > 0) && (data.Length >= (fractionOffset + 4))) {
    fraction = 4294967295
        & StringUtil.ReadLong(data, fractionOffset, 4);
    // Scales the 32-bit fraction to ten-thousandths with rounding: 0x80000000 gives 0.5, plus
    // 0.00005, times 10000 is 5000.5, truncated to 5000.
    fraction = (long)(((fraction / (double)(1L << 32)) + 0.00005) * 10000);
  }
  // convert the seconds since Jan 1 1900 to a date
  DateTime utc = new DateTime(1900, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
  utc = utc.AddMilliseconds((double)(seconds * 1000));
  DateTime local = utc.ToLocalTime();

  try {
    // A set-system-time action is reported as an error through FireError, and the received time is
    // still stored below.
    if (action == ActionSetSystemTime) {
      throw new EngineException(GeneralErrorCode, "Operation not supported on this buid");
    }
  }
  catch (Exception ex) {
    string message = "Could not set system time: " + EngineException.GetMessage(ex);

    FireError(new EngineException(GeneralErrorCode, message));
  }
  // Setting formattedTime is what releases the wait loop in DoAction; it holds UTC, while
  // localTimeText holds the local time.
  formattedTime = utc.ToString("MM/dd/yyyy HH:mm:ss");
  if (returnSecondsFraction) {
    // d4 keeps leading zeros, so 500 prints as .0500.
    formattedTime = formattedTime + "." + fraction.ToString("d4");
  }
  localTimeText = local.ToString("MM/dd/yyyy HH:mm:ss");
}
}
}
