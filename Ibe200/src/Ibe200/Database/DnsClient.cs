/*
 * Resolves the mail exchange servers for a name or e-mail address over UDP. SendQuery encodes a
 * single MX question for the part after the last '@' and sends it. When Timeout is positive it
 * then blocks on SyncRoot until RaiseResult or HandleError clears pendingId, or the deadline
 * passes. ProcessResponse decodes the reply with ReadName, reports every MX record through
 * RaiseResult to the owner's ISessionEvents2 and keeps the lowest-preference host in mailServer.
 * requestId and pendingId are shared between the sending thread and the response handlers, and
 * zero in pendingId means no query is outstanding.
 */
namespace Ibe200.Database {
using System;
using Core;

//------------------------------------------------------------------------------
// represents a DNS resolver
internal class DnsClient : UdpClientBase {
  /// <summary>
  /// Thrown by SendQuery when an earlier query still has a nonzero pendingId.
  /// </summary>
  public const int BusyErrorCode = 530;
//------------------------------------------------------------------------------
//private const

private const int DefaultPort = 53;

//------------------------------------------------------------------------------
//private fields

private int pendingId;
/// <summary>
/// Receiver of per-record results and errors; stays null when the owner does not implement
/// ISessionEvents2.
/// </summary>
private ISessionEvents2 events;
private string mailServer = "";
private string lastQueryName = "";
/// <summary>
/// Transaction id placed in the next query; kept in 1..32767 so it never equals the idle marker 0
/// used in pendingId.
/// </summary>
protected internal int requestId = 1;
private string errorText = "";

//------------------------------------------------------------------------------
//constructors
public DnsClient(object owner, object context)
		: base(owner, context) {
  if (owner is ISessionEvents2) {
    events = (ISessionEvents2)(owner);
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
  mailServer = "";
  lastQueryName = "";
  requestId = 1;
  pendingId = 0;
  errorText = "";
  // Restores port 53; an EngineException from SetPort is swallowed so construction and ResetState
  // do not fail on it.
  try {
    SetPort(DefaultPort);
  }
  catch (EngineException) {
  }
}

public void SendQuery(string name) {
  byte[] nameBytes;
  int start, labelLength, dot;
  byte[] packet;
  int pos;

  lock (SyncRoot) {
    // A null or empty name acts as cancel: the pending state is dropped and the socket
    // deactivated, which is how CancelAction reaches here.
    if ((name == null) || name.Length == 0) {
      mailServer = "";
      errorText = "";
      pendingId = 0;
      try {
        SetActive(false);
      }
      catch (EngineException) {
      }
      return;
    }
    // Only one query may be in flight per instance.
    if (pendingId != 0) {
      throw new EngineException(BusyErrorCode, "Busy performing current action.");
    }
    // With no positive Timeout pendingId stays 0, so the wait loop below is skipped and the call
    // returns right after sending.
    if (Timeout > 0) {
      pendingId = requestId;
    }
  }
  mailServer = "";
  errorText = "";
  lastQueryName = name;
  nameBytes = StringUtil.GetBytes(name);
  // Only the domain after the last '@' is encoded; with no '@', LastIndexOf gives -1 and start is
  // 0, so the whole name is used.
  start = name.LastIndexOf('@') + 1;
  packet = new byte[13 + name.Length - start + 5];
  pos = 0;
  // encode DNS question header

  // transaction id
  packet[pos++] = (byte)(requestId >> 8);
  packet[pos++] = (byte)(requestId & 255);
  // flags
  packet[pos++] = (byte)(1);
  packet[pos++] = (byte)(0);
  // questions
  packet[pos++] = (byte)(0);
  packet[pos++] = (byte)(1);
  // answers
  packet[pos++] = (byte)(0);
  packet[pos++] = (byte)(0);
  // authorities
  packet[pos++] = (byte)(0);
  packet[pos++] = (byte)(0);
  // other
  packet[pos++] = (byte)(0);
  packet[pos++] = (byte)(0);
  // Splits the domain at dots into length-prefixed labels; "example.com" becomes 7, "example", 3,
  // "com", and the loop ends after the label that has no following dot.
  do {
    // copy the email address into the text
    dot = name.IndexOf('.', start);
    if (dot == -1) {
      labelLength = name.Length - start;
    }
    else {
      labelLength = dot - start;
    }
    packet[pos++] = (byte)(labelLength);
    ArrayCopyHelper.Copy(nameBytes, start, packet, pos, labelLength);
    pos += labelLength;
    start = dot + 1;
  } while (dot != -1);
  packet[pos++] = (byte)(0);
  // query type DNS MX (mail exchange) record
  packet[pos++] = (byte)(0);
  packet[pos++] = (byte)(15);
  // query class internetwork (IN)
  packet[pos++] = (byte)(0);
  packet[pos++] = (byte)(1);
  // Advances the id only after it is written; 32767 wraps through the mask to 0 and is then bumped
  // to 1.
  requestId++;
  requestId &= 32767;
  if (requestId == 0) {
    requestId = requestId + 1;
  }
  try {
    long startTime = ArrayCopyHelper.GetTickMillis();

    if (!IsActive()) {
      SetActive(true);
    }
    SendPacket(packet);
    lock (SyncRoot) {
      // Waits until a matching response or an error clears pendingId, or the socket goes inactive;
      // remaining is the deadline of Timeout * TimeoutUnit after startTime minus the time spent so
      // far.
      while (IsActive() && pendingId != 0) {
        int remaining = (int)(startTime + Timeout * TimeoutUnit - ArrayCopyHelper.GetTickMillis());
        if (remaining <= 0) {
          throw new EngineException(201, "Timeout.");
        }
        WaitForEvents(remaining);
      }
    }
  }
  finally {
    // Cleared on every exit, including the timeout exception, so the next SendQuery is not
    // rejected as busy.
    lock (SyncRoot) {
      pendingId = 0;
    }
  }
}
//internal interface methods

internal override void CancelAction() {
  // An empty query is the cancel path in SendQuery.
  SendQuery(null);
}
//------------------------------------------------------------------------------
//public methods

public int GetStatus() {
  return GetRemotePort();
}

public void SetPort(int port) {
  SetRemotePort((int)(port));
}

public string GetServerHost() {
  return GetRemoteHost();
}

public virtual void SetServerHost(string host) {
  SetRemoteHost((string)(host));
}

public string GetLastQueryName() {
  return lastQueryName;
}

public bool IsIdle() {
  return pendingId == 0;
}

public string GetMailServer() {
  return mailServer;
}

public int GetRequestId() {
  lock (SyncRoot) {
    return requestId;
  }
}

public void SetRequestId(int id) {
  lock (SyncRoot) {
    // Same 1..32767 range that SendQuery keeps when it advances the id.
    if ((id < 1) || (id > 32767)) {
      throw new EngineException(202, "RequestId out of range.");
    }
    requestId = id;
  }
}

public virtual string GetErrorText() {
  return errorText;
}


//------------------------------------------------------------------------------
//private methods

private int ReadName(byte[] data, int pos, TextBuilder text) {
  // Appends a possibly compressed name at pos to text, dot-separated, and returns where the record
  // continues: after the closing zero byte, or two bytes past the first compression pointer
  // followed. A length byte with either top bit set is read as a pointer whose low 14 bits give
  // the new offset; jumps is capped at data.Length so pointer cycles end. Truncated data clamps
  // the result to data.Length or to the position after the first pointer.
  if (pos >= data.Length) {
    return data.Length;
  }
  int next = 0;
  int jumps = 0;

  while ((pos < data.Length) && (data[pos] != 0)) {
    if ((data[pos] & 192) > 0) {
      if ((pos + 1 >= data.Length) || (++jumps > data.Length)) {
        return next > 0 ? next : data.Length;
      }
      // Only the first pointer decides where the caller resumes; later pointers lie inside data
      // already referenced.
      if (next == 0) {
        next = pos + 2;
      }
      pos = (int)(StringUtil.ReadInt(data, pos, 2)) & 16383;
    }
    else {
      int labelLength = data[pos] & (int)(0xff);
      if (pos + 1 + labelLength > data.Length) {
        return next > 0 ? next : data.Length;
      }
      if (text.Length > 0) {
        text.AppendChar('.');
      }
      text.Append(StringUtil.GetString(data, pos + 1, labelLength));
      pos += (labelLength + 1);
    }
  }
  if (next > 0) {
    return next;
  }
  // Skips the closing zero byte but never returns beyond the buffer.
  return Math.Min(pos + 1, data.Length);
}

//protocol overrides

public override void ProcessResponse(byte[] data, string host, int port) {
  TextBuilder queryName = new TextBuilder();

  // Anything shorter than the 12-byte header is ignored, so a waiting SendQuery keeps waiting.
  if (data.Length < 12) {
    return;
  }
  int responseId = StringUtil.ReadInt(data, 0, 2);
  // The response code is the low four bits of the fourth header byte; nonzero codes only set
  // errorText and fall through to the report after the switch.
  int responseCode = data[3] & 15;
  int pos = 12;
  bool flag = false;
  switch (responseCode) {
    case 1:
      errorText = "Format error";
      break;
    case 2:
      errorText = "Server failure";
      break;
    case 3:
      errorText = "Name error";
      break;
    case 4:
      errorText = "Not implemented";
      break;
    case 5:
      errorText = "Refused";
      break;
    default:
      errorText = "Unknown Error";
      break;
    case 0:
      int questionCount = StringUtil.ReadInt(data, 4, 2);
      int answerCount = StringUtil.ReadInt(data, 6, 2);

      // Authority and additional counts are read but not used.
      StringUtil.ReadInt(data, 8, 2);
      StringUtil.ReadInt(data, 10, 2);
      if (answerCount == 0) {
        errorText = "No mail servers were found.";
        // Status 100 marks that no MX records were found.
        RaiseResult(responseId, queryName.GetText(), "", 0, 0, 100, errorText, flag);
        return;
      }
      string bestServer;
      int bestPreference;

      // Skips each question: its name plus four bytes of type and class.
      for (int i = 0; i < questionCount; i++) {
        pos = ReadName(data, pos, queryName) + 4;
      }
      bestServer = "";
      // 65535 is the largest 16-bit preference, so any MX record with a lower one replaces it; on
      // a tie the earlier record is kept.
      bestPreference = 65535;
      bool found = false;
      for (int j = 0; j < answerCount; j++) {
        TextBuilder recordName = new TextBuilder();
        pos = ReadName(data, pos, recordName);
        // Each answer needs ten fixed bytes of type, class, TTL and data length after its name; a
        // truncated record ends the scan.
        if (pos + 10 > data.Length) {
          break;
        }
        int recordType = StringUtil.ReadInt(data, pos, 2);

        pos += 2;
        int recordClass = StringUtil.ReadInt(data, pos, 2);

        pos += 2;
        int ttl = StringUtil.ReadInt(data, pos, 4);
        pos += 4;
        int dataLength = StringUtil.ReadInt(data, pos, 2);

        pos += 2;
        // Only MX records of class IN are used; the exchange name follows the two-byte preference,
        // and every such record goes to RaiseResult, not only the best one.
        if ((recordType == 15) && (recordClass == 1) && (pos + 2 <= data.Length)) {
          int preference = StringUtil.ReadInt(data, pos, 2);

          recordName = new TextBuilder();
          ReadName(data, pos + 2, recordName);
          if (preference < bestPreference) {
            bestPreference = preference;
            bestServer = recordName.GetText();
          }
          RaiseResult(responseId, queryName.GetText(), recordName.GetText(), preference, ttl, responseCode, "OK", flag);
          found = true;
        }
        // Moves past the record data by its declared length, whatever its type.
        pos += dataLength;
      }
      mailServer = bestServer;
      errorText = "OK";
      if (!found) {
        errorText = "No mail servers were found.";
        RaiseResult(responseId, queryName.GetText(), "", 0, 0, 100, errorText, flag);
      }
      return;
  }
  // Error replies still report the question name, read from offset 12.
  ReadName(data, pos, queryName);
  RaiseResult(responseId, queryName.GetText(), "", 0, 0, responseCode, errorText, flag);
}

public virtual int GetRetryCount() {
  return 0;
}

public virtual void RaiseResult(int id, string queryName, string server, int preference, int ttl, int statusCode, string statusText, bool flag) {
  // A matching id clears pendingId and signals SyncRoot so the wait loop in SendQuery can end;
  // results for other ids are still passed on to the events receiver.
  if (id == pendingId) {
    pendingId = 0;
    HashtableHelper.NotifyAll(SyncRoot);
  }
  if (events != null) {
    events.ReportSessionDetail(id, queryName, server, preference, ttl, statusCode, statusText, flag);
  }
}

public override void HandleError(int code, string message) {
  // Clearing pendingId lets a waiting SendQuery return on its next check.
  pendingId = 0;
  if (events != null) {
    events.ReportSessionCode(code, message);
  }
}
}
}
