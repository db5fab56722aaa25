/*
 * Runs one SFTP channel over an SSH connection. It acts as a client that issues file operations
 * or, when the channel supplies an ICertificateProcessor, as a server that answers them.
 * ProcessIncomingData reassembles channel bytes into packets and queues them. On the server side
 * ProcessServerPackets handles them at once; on the client side DispatchPendingRequests routes
 * each reply by request id to its ClientSession and steps that request's state machine. Public
 * operations create a request with StartRequest and either return its Label for asynchronous use
 * or block in WaitForRequest until the request reaches StateCompleted. OnConnected must run first:
 * it supplies the lock, negotiates the protocol version and resolves the working directory.
 */
using System;
using System.Collections;
using System.Text;
using Core;

namespace Ibe200.Database {
/// <summary>
/// Every outgoing packet passes through SendPacket and every client reply through CheckResponse,
/// and together they fix the layout used throughout. Outgoing buffers keep a 4-byte length at
/// offset 0, the type byte at 4 and the request id at 5. Received packets start at the type byte,
/// so their id sits at 1 and a status code at 5. Session settings live in private fields and reach
/// requests only through InitializeRequest.
/// </summary>
internal class SftpSession : SftpSubsystemBase {
  /// <summary>
  /// These integers serve three roles: packet type numbers, step numbers of the per-request state
  /// machines, and status codes. Several share a value (PacketOpen and StateOpen are both 3,
  /// StatusNoConnection and StateWriting are both 6). Every switch compares only the number, so any
  /// constant with the right value selects a case.
  /// </summary>
  public const int StateNew = 0;
  /// <summary>
  /// The value that WriteBlock, ReadBlock and WaitForRequest poll for. A request set to it has also
  /// been removed from activeRequests by its Process method.
  /// </summary>
  public const int StateCompleted = 99;
  public const int PacketInit = 1;
  public const int PacketVersion = 2;
  public const int PacketOpen = 3;
  public const int StateOpen = 3;
  public const int PacketClose = 4;
  public const int StateClose = 4;

  private bool overwriteExisting;
  private bool windowsPaths;
  /// <summary>
  /// Set by InitializeSftp to the smaller of the server's reply and maxProtocolVersion. Checks of 4
  /// or more decide whether attribute flag words, fsetstat and the newline extension are used.
  /// </summary>
  private int protocolVersion;
  private int defaultPermissions;
  /// <summary>
  /// Set only through SetBufferSize, so it always lies between 4096 and 131072. It is the chunk
  /// size for ReadBlock and WriteBlock and is copied into each request's MaxPacketSize for
  /// whole-file transfers.
  /// </summary>
  private int bufferSize;
  /// <summary>
  /// Reentrancy guard for DispatchPendingRequests, read and set under syncRoot so only one caller
  /// steps the requests at a time.
  /// </summary>
  private bool dispatching;
  /// <summary>
  /// Counter behind SendPacket's request ids. The first numbered client request gets 1; the init
  /// packet is never numbered.
  /// </summary>
  private int lastRequestId;
  /// <summary>
  /// The lock shared with the owning channel or SSH session. Besides guarding the queues it is
  /// waited on in DispatchPendingRequests and pulsed in SendPacket. The first constructor leaves it
  /// unset until OnConnected supplies one.
  /// </summary>
  private object syncRoot;
  /// <summary>
  /// Millisecond time before which CollectExpiredHandles skips its sweep, unless the cache has
  /// grown to MaxCachedHandles.
  /// </summary>
  private long nextCacheExpiry;
  /// <summary>
  /// 0 while the 4-byte length prefix is being collected, 1 while the packet body is being
  /// collected.
  /// </summary>
  private int receiveState;
  private byte[] lengthBuffer;
  private int lengthBytesRead;
  /// <summary>
  /// Body length taken from the length prefix; the prefix itself is not counted.
  /// </summary>
  private int packetLength;
  private byte[] packetBuffer;
  private int packetBytesRead;
  /// <summary>
  /// Guard that keeps ProcessServerPackets from running twice at once when packets arrive while it
  /// is still draining the queue.
  /// </summary>
  private bool processingServerPackets;
  /// <summary>
  /// Version agreed in HandleInit when this object answers requests. It is kept apart from
  /// protocolVersion, which is the version agreed as a client.
  /// </summary>
  private int serverProtocolVersion;
  /// <summary>
  /// Set only by the second constructor, when the channel implements ICertificateProcessor. Its
  /// presence is also what makes isClient false, so the server handlers delegate every operation to
  /// it.
  /// </summary>
  private ICertificateProcessor processor;
  /// <summary>
  /// Receives progress and completion notifications. It comes from the channel in the second
  /// constructor or from the session in OnConnected, and the request methods call it without a null
  /// check.
  /// </summary>
  private ISegmentCallbacks callbacks;

  public const int OpenFlagRead = 1;
  public const int OpenFlagWrite = 2;
  public const int FileTypeRegular = 1;
  public const int FileTypeDirectory = 2;
  public const int FileTypeSymlink = 3;
  public const int FileTypeSpecial = 4;
  public const int StatusEof = 1;
  public const int StatusNoSuchFile = 2;
  public const int StatusPermissionDenied = 3;
  public const int StatusFailure = 4;
  public const int StatusBadMessage = 5;
  public const int StateReadingData = 5;
  public const int PacketRead = 5;
  public const int PacketWrite = 6;
  public const int StateWriting = 6;
  public const int StatusNoConnection = 6;
  public const int PacketLstat = 7;
  public const int PacketFstat = 8;
  public const int PacketSetstat = 9;
  public const int PacketFsetstat = 10;
  public const int StateFailed = 11;
  public const int ProtocolVersion5 = 5;
  /// <summary>
  /// Both the handle-cache size that forces an early sweep and the grace step, in milliseconds,
  /// added on each extra sweep pass.
  /// </summary>
  public const int MaxCachedHandles = 500;
  /// <summary>
  /// Only used as the starting value of cacheRefreshMs, the minimum interval between cache sweeps.
  /// </summary>
  public const int DefaultCacheCapacity = 2000;
  private bool isClient = true;
  /// <summary>
  /// Upper bound offered in the init packet and applied to whatever version the server answers.
  /// </summary>
  private int maxProtocolVersion = 3;
  private byte[] encodingBytes = ProcessorBase.DefaultEncoding;
  private byte[] newlineBytes = ProcessorBase.DefaultNewline;
  /// <summary>
  /// AddRequest inserts at index 0, so the oldest request sits at the end and the dispatcher walks
  /// from the end.
  /// </summary>
  private ObjectList activeRequests = new ObjectList();
  /// <summary>
  /// FIFO of whole packets: ProcessIncomingData appends, and the consumers peek at index 0 and then
  /// remove it.
  /// </summary>
  private ObjectList receivedPackets = new ObjectList();
  /// <summary>
  /// Sliding lifetime in milliseconds of a cached handle; every lookup through GetCachedHandle
  /// pushes the expiry this far ahead again.
  /// </summary>
  private int handleCacheTimeout = 5000;
  /// <summary>
  /// Maps a path key plus "True" or "False" (read or write handle) to a DataChunk whose Data is the
  /// server handle and whose Offset is its expiry time.
  /// </summary>
  private Hashtable handleCache = new Hashtable();
  private string languageTag = "";
  private bool canonicalizePaths = true;
  private bool matchCaseSensitive = true;
  /// <summary>
  /// Copied into each request's Retries. ProcessCanonicalize appends it to the realpath packet only
  /// when it is 2 or 3, so the default of 1 sends none.
  /// </summary>
  private int realpathControl = OpenFlagRead;
  /// <summary>
  /// Copied into ServerVersion, which ProcessUpload uses as the number of seconds to add when it
  /// sets LastSync.
  /// </summary>
  private int parallelRequests = 1;
  /// <summary>
  /// Copied into Timeout, the number of read or write packets a download or upload keeps
  /// outstanding at once.
  /// </summary>
  private int maxPendingRequests = 8;
  private string remoteWorkingDirectory = "";
  private string remoteFileName = "";
  private string localFilePath = "";
  private bool enableReadAhead;
  private bool preserveTimestamps;
  private bool useLstat;
  private long startOffset;
  /// <summary>
  /// Copied into Position. A positive value caps the bytes a download delivers; 0 means no cap.
  /// </summary>
  private long maxDownloadBytes;
  private string fileNameFilter = "";
  private string timeZoneName = "";
  private StreamHelper downloadStream;
  private StreamHelper uploadStream;
  /// <summary>
  /// Filled by ProcessFileSystemInfo from either the statvfs reply or the space-available reply,
  /// and zeroed when a query fails.
  /// </summary>
  private long availableSpace;
  private long totalSpace;
  /// <summary>
  /// Returned by GetAttributes without a server round trip while non-null. SetRemoteFileName and
  /// ClearCachedAttributes reset it.
  /// </summary>
  private ICertificateStore cachedAttributes;
  /// <summary>
  /// Non-null only while OnEnvelope runs for one directory entry, so a callback can fetch that
  /// entry's full attributes through GetCurrentAttributes.
  /// </summary>
  private ICertificateStore currentAttributes;
  /// <summary>
  /// Server handle stored by OpenDirectoryHandle and released by CloseDirectoryHandle.
  /// </summary>
  private byte[] directoryHandle;
  private string execCommand = "";
  private int cacheRefreshMs = DefaultCacheCapacity;
  
  /// <summary>
  /// Standalone client constructor: allocates the framing buffers and defaults the remote working
  /// directory to ".". It leaves syncRoot unset, so OnConnected must run before any locked member
  /// is used.
  /// </summary>
  internal SftpSession(string name): base(name) {
    activeRequests.Clear();
    receivedPackets.Clear();
    handleCache.Clear();
    BinaryMode = true;
    // The length prefix is always 4 bytes; ProcessIncomingData fills this buffer across chunks
    // until all four have arrived.
    lengthBuffer = new byte[4];
    SetBufferSize(32768);

    this.isClient = true;
    this.remoteWorkingDirectory = ".";
  }

  /// <summary>
  /// Channel-backed constructor. It shares the channel's lock and picks up the callback and
  /// processor roles from whichever interfaces the channel implements.
  /// </summary>
  internal SftpSession(ChannelSession channel, string channelType, string channelName): base(channel, channelType, channelName) {
    activeRequests.Clear();
    receivedPackets.Clear();
    handleCache.Clear();
    BinaryMode = true;
    lengthBuffer = new byte[4];
    syncRoot = channel.SyncRoot;
    // A channel that can process requests turns this session into the answering side, so complete
    // packets go straight to ProcessServerPackets.
    isClient = !(channel is ICertificateProcessor);
    if (channel is ISegmentCallbacks)
        callbacks=(ISegmentCallbacks)channel;
    if (channel is ICertificateProcessor)
        processor=(ICertificateProcessor)channel;

  }

  public void SetOverwriteExisting(bool value) {
    overwriteExisting = value;
  }

  public void SetWindowsPaths(bool value) {
    windowsPaths = value;
  }

  public void SetMaxProtocolVersion(int value) {
    maxProtocolVersion = value;
  }

  public void SetDefaultPermissions(int value) {
    defaultPermissions = value;
  }

  /// <summary>
  /// Clamps the chunk size to 4096..131072 and sizes the receive buffer to at least 32768 bytes.
  /// For example, 1000 gives bufferSize 4096 with a 32768-byte buffer, and 200000 gives 131072 with
  /// 131328.
  /// </summary>
  public void SetBufferSize(int size) {
    bufferSize = Math.Max(4096, Math.Min(size, 131072));
    // The extra 256 bytes leave room for packet headers around a full data chunk; larger packets
    // are grown on demand by GrowPacketBuffer.
    int capacity = Math.Max(bufferSize + 256, 32768);
    packetBuffer = new byte[capacity];
  }

  public void SetEncodingBytes(byte[] value) {
    encodingBytes = value;
  }

  public void SetEncodingBytes(string value) {
    encodingBytes = StringUtil.GetBytes(value);
  }

  public void SetNewlineBytes(byte[] value) {
    newlineBytes = value;
  }

  public void SetNewlineBytes(string value) {
    newlineBytes = StringUtil.GetBytes(value);
  }

  public void SetStartOffset(long value) {
    startOffset = value;
  }

  public void SetRemoteWorkingDirectory(string value) {
    remoteWorkingDirectory = value;
  }

  public void SetRemoteFileName(string value) {
    // Attributes cached for the previous file would be wrong for the new one, so the cache is
    // dropped with the name.
    remoteFileName = value;
    cachedAttributes = null;
  }

  public void SetLocalFilePath(string value) {
    localFilePath = value;
  }

  public void SetExecCommand(string value) {
    execCommand = value;
  }

  public void SetEnableReadAhead(bool value) {
    enableReadAhead = value;
  }

  public void SetPreserveTimestamps(bool value) {
    preserveTimestamps = value;
  }

  public void SetUseLstat(bool value) {
    useLstat = value;
  }

  public void SetCanonicalizePaths(bool value) {
    canonicalizePaths = value;
  }

  public void SetMatchCaseSensitive(bool value) {
    matchCaseSensitive = value;
  }

  public void SetFileNameFilter(string value) {
    fileNameFilter = value;
  }

  public void SetTimeZoneName(string value) {
    timeZoneName = value;
  }

  public void SetDownloadStream(StreamHelper value) {
    downloadStream = value;
  }

  public void SetUploadStream(StreamHelper value) {
    uploadStream = value;
  }

  public void SetMaxPendingRequests(int value) {
    maxPendingRequests = value;
  }

  public void SetMaxDownloadBytes(long value) {
    maxDownloadBytes = value;
  }

  public void SetParallelRequests(int value) {
    parallelRequests = value;
  }

  public void SetCacheRefreshMs(int value) {
    cacheRefreshMs = value;
  }


  public bool GetOverwriteExisting() {
    return overwriteExisting;
  }

  public bool GetWindowsPaths() {
    return windowsPaths;
  }

  public long GetStartOffset() {
    return startOffset;
  }

  public string GetRemoteWorkingDirectory() {
    return remoteWorkingDirectory;
  }

  public string GetRemoteFileName() {
    return remoteFileName;
  }

  public string GetLocalFilePath() {
    return localFilePath;
  }

  public long GetNextCacheExpiry() {
    return nextCacheExpiry;
  }

  public bool GetEnableReadAhead() {
    return enableReadAhead;
  }

  public bool GetPreserveTimestamps() {
    return preserveTimestamps;
  }

  public bool GetUseLstat() {
    return useLstat;
  }

  public bool GetCanonicalizePaths() {
    return canonicalizePaths;
  }

  public bool GetMatchCaseSensitive() {
    return matchCaseSensitive;
  }

  public string GetEncodingName() {
    return StringUtil.GetString(encodingBytes);
  }

  public string GetNewlineSequence() {
    return StringUtil.GetString(newlineBytes);
  }

  public string GetFileNameFilter() {
    return fileNameFilter;
  }

  public string GetTimeZoneName() {
    return timeZoneName;
  }

  public string GetExecCommand() {
    return execCommand;
  }

  public StreamHelper GetDownloadStream() {
    return downloadStream;
  }

  public StreamHelper GetUploadStream() {
    return uploadStream;
  }

  public int GetDefaultPermissions() {
    return defaultPermissions;
  }

  public int GetMaxPendingRequests() {
    return maxPendingRequests;
  }

  public long GetMaxDownloadBytes() {
    return maxDownloadBytes;
  }

  public long GetAvailableSpace() {
    return availableSpace;
  }

  public long GetTotalSpace() {
    return totalSpace;
  }

  public int GetParallelRequests() {
    return parallelRequests;
  }

  public int GetBufferSize() {
    return bufferSize;
  }

  public int GetMaxProtocolVersion() {
    return maxProtocolVersion;
  }

  public int GetProtocolVersion() {
    return protocolVersion;
  }

  public ICertificateStore GetCurrentAttributes() {
    return currentAttributes;
  }

  public int GetCacheRefreshMs() {
    return cacheRefreshMs;
  }

  /// <summary>
  /// Throws away any half-received frame and returns to collecting a length prefix, with a fresh
  /// receive buffer of the default size.
  /// </summary>
  public void ResetReceiveState() {
    receiveState = 0;
    lengthBuffer = new byte[4];
    lengthBytesRead = 0;
    packetLength = 0;
    // Nulling first and calling SetBufferSize replaces any buffer GrowPacketBuffer enlarged with a
    // new 32768-byte one.
    packetBuffer = null;
    SetBufferSize(32768);
  }

  public void ClearCachedAttributes() {
    cachedAttributes = null;
  }

  /// <summary>
  /// Appends under syncRoot, the same lock RemoveFirstPacket takes, so producer and consumer don't
  /// alter the list together.
  /// </summary>
  public void QueuePacket(SftpPacket packet) {
    lock(this.syncRoot) {
      receivedPackets.Append(packet);
    }
  }

  /// <summary>
  /// Drops the cached handle for a path and asks the server to close it. The read handle is tried
  /// first, so a path with both kinds loses only the read handle per call.
  /// </summary>
  public void RemoveCachedHandle(string key) {
    if (handleCache.Count == 0) {
      return;
    }
    bool forRead = true;
    byte[] handle = GetCachedHandle(key, forRead);
    if (handle == null) {
      forRead = false;
      handle = GetCachedHandle(key, forRead);
    }
    // Nothing cached for this path under either kind, so there is nothing to close.
    if (handle == null) {
      return;
    }
    // The key is rebuilt with the same suffix used for the lookup that succeeded, so only that
    // entry is removed.
    handleCache.Remove(key + forRead.ToString());
    lock(this.syncRoot) {
      // The close goes out as a background request of kind 19; its reply is checked in
      // DispatchPendingRequests as soon as it arrives.
      QueueHandleClose(handle);
    }
  }

  /// <summary>
  /// Builds the full path the same way the request methods do, then drops and closes any handle
  /// cached under it.
  /// </summary>
  public void InvalidateCachedHandle(string directory, string fileName) {
    string path = fileName;
    // A name that already starts with the separator (backslash or slash, per windowsPaths) counts
    // as absolute and is used unchanged.
    if (!path.StartsWith(ProtocolUtil.NormalizeSeparator(windowsPaths, "\\"), StringComparison.Ordinal)) {
      path = ProtocolUtil.CombineRemotePath(windowsPaths, directory, fileName);
    }
    RemoveCachedHandle(path);
  }

  private void RemoveFirstPacket() {
    lock(this.syncRoot) {
      receivedPackets.RemoveAt(0);
    }
  }

  private SftpPacket PeekPacket() {
    return (SftpPacket)receivedPackets.ElementAt(0);
  }

  private int GetPacketCount() {
    return receivedPackets.Size();
  }

  /// <summary>
  /// Stores a handle that expires handleCacheTimeout ms from now. With the default 5000 ms, a
  /// handle cached at time 10000 expires at 15000 unless used again.
  /// </summary>
  private void CacheHandle(string key, bool forRead, byte[] handle) {
    DataChunk entry = new DataChunk(handle);
    entry.Offset = ArrayCopyHelper.CurrentTimeMillis() + handleCacheTimeout;
    // The key ends in "True" or "False", so "/data/log.txt" yields separate read and write entries
    // such as "/data/log.txtTrue".
    HashtableHelper.Put(handleCache, key + forRead.ToString(), entry);
  }

  /// <summary>
  /// Returns null when nothing is cached. A hit also renews the expiry, so a handle in steady use
  /// never ages out.
  /// </summary>
  private byte[] GetCachedHandle(string key, bool forRead) {
    DataChunk entry = (DataChunk)HashtableHelper.Get(handleCache, key + forRead.ToString());
    if (entry == null) {
      return null;
    }
    entry.Offset = ArrayCopyHelper.CurrentTimeMillis() + handleCacheTimeout;
    return entry.Data;
  }

  /// <summary>
  /// Removes expired handles from the cache and returns them for closing. It returns null without
  /// scanning when the next sweep time hasn't come and the cache holds fewer than MaxCachedHandles
  /// entries.
  /// </summary>
  private ObjectList CollectExpiredHandles() {
    if (ArrayCopyHelper.CurrentTimeMillis() < nextCacheExpiry && handleCache.Count < MaxCachedHandles) {
      return null;
    }
    long grace = 0L;
    ObjectList expired = new ObjectList();
    do {
      System.Collections.IEnumerator keys = HashtableHelper.Keys(handleCache);
      while (keys.MoveNext()) {
        string key = (string)keys.Current;
        DataChunk entry = (DataChunk)HashtableHelper.Get(handleCache, key);
        // grace starts at 0 and grows by 500 ms per extra pass, so an over-full cache drops the
        // entries closest to expiry first. With the clock barely moving, an entry with 1200 ms
        // left survives the passes with grace 0, 500 and 1000 and goes in the pass with grace
        // 1500.
        if (ArrayCopyHelper.CurrentTimeMillis() + grace > entry.Offset) {
          handleCache.Remove(key);
          expired.Add(entry.Data);
        }
      }
      grace += MaxCachedHandles;
    }
    while (handleCache.Count > MaxCachedHandles);
    // After any sweep the next one waits cacheRefreshMs, 2000 ms by default, unless the cache
    // fills up first.
    nextCacheExpiry = ArrayCopyHelper.CurrentTimeMillis() + cacheRefreshMs;
    return expired;
  }

  /// <summary>
  /// Newest first: this ordering is why DispatchPendingRequests and CancelRequest walk the list
  /// from the end.
  /// </summary>
  private void AddRequest(ClientSession request) {
    lock(this.syncRoot) {
      activeRequests.InsertAt(0, request);
    }
  }

  private ClientSession GetRequest(int index) {
    return (ClientSession)activeRequests.ElementAt(index);
  }

  private void RemoveRequest(ClientSession request) {
    lock(this.syncRoot) {
      activeRequests.RemoveItem(request);
    }
  }

  private int GetRequestCount() {
    return activeRequests.Size();
  }

  /// <summary>
  /// Sends a close for every handle the sweep removed; a null result means no sweep ran.
  /// </summary>
  private void CloseExpiredHandles() {
    ObjectList expired = CollectExpiredHandles();
    for (int i = 0; expired != null && i < expired.Size(); i++) {
      QueueHandleClose((byte[])expired.Get(i));
    }
  }

  /// <summary>
  /// Builds a background request of kind 19 for closing a handle. The close is sent immediately, so
  /// the request starts at step 2, waiting for its reply, rather than at StateNew.
  /// </summary>
  private void QueueHandleClose(byte[] handle) {
    ClientSession request = new ClientSession();
    request.Handle = 19;
    SftpPacket packet = ProtocolUtil.CreateRequest(4);
    packet.WriteBinaryString(handle);
    int requestId = SendPacket(packet);
    request.AddId(requestId);
    request.NextRequestId = 2;
    AddRequest(request);
  }

  /// <summary>
  /// Splits the channel byte stream into SFTP packets, keeping partial state across calls. For
  /// example, a 10-byte chunk can supply a 4-byte length of 5, then the 5 body bytes, which queue a
  /// packet, and the last byte begins the next length.
  /// </summary>
  protected internal override void ProcessIncomingData(SftpPacket packet) {
    // The chunk starts with its own byte count; the loop runs until every one of those bytes is
    // consumed.
    int remaining = packet.ReadInt32();
    int count = 0;
    while (remaining > 0) {
      if (receiveState == 0) {
        // Takes only as many bytes as the prefix still lacks, so a length split across chunks is
        // completed by the next call.
        count = Math.Min(remaining, 4 - lengthBytesRead);
        packet.ReadBytes(lengthBuffer, lengthBytesRead, count);
        lengthBytesRead += count;
        remaining -= count;
        if (lengthBytesRead >= 4) {
          packetLength = StringUtil.ReadInt32(lengthBuffer, 0);
          // A negative length can only come from a corrupt stream; it is raised as error 1105
          // rather than used to size reads.
          if (packetLength < 0) {
            throw new EngineException(1105, "Received invalid SFTP packet length: " + packetLength + ".");
          }
          packetBytesRead = 0;
          receiveState = 1;
        }
        continue;
      }
      // Takes no more than the current packet still needs, so bytes of the next packet stay in the
      // chunk for the following loop round.
      count = Math.Min(remaining, packetLength - packetBytesRead);
      // Grows the body buffer only when this chunk would overflow it, keeping the bytes already
      // received.
      if (packetBytesRead + count > packetBuffer.Length) {
        packetBuffer = GrowPacketBuffer(packetBuffer, packetBytesRead, packetBytesRead + count, packetLength);
      }
      packet.ReadBytes(packetBuffer, packetBytesRead, count);
      packetBytesRead += count;
      remaining -= count;
      if (packetBytesRead != packetLength) {
        continue;
      }
      // The packet is complete: wrap its body, skip the type byte so the next read returns the id,
      // and queue it.
      SftpPacket received = new SftpPacket(packetBuffer, 0, packetLength);
      received.ReadByte();
      QueuePacket(received);
      // The answering side handles each packet as soon as it is whole; the client side leaves
      // replies queued for DispatchPendingRequests.
      if (!isClient) {
        ProcessServerPackets();
      }
      // Resetting to state 0 makes any remaining bytes in this chunk be read as the next length
      // prefix.
      lengthBytesRead = 0;
      receiveState = 0;
    }
  }

  /// <summary>
  /// Doubles the buffer or grows it to the required size, whichever is larger, but never past the
  /// packet length. For a 33024-byte buffer needing 40000 bytes of a 100000-byte packet, the result
  /// is 66048 bytes with the used part copied over.
  /// </summary>
  private static byte[] GrowPacketBuffer(byte[] buffer, int used, int required, int limit) {
    long size = Math.Max((long)buffer.Length * 2, (long)required);
    byte[] grown = new byte[(int)Math.Min(size, (long)limit)];
    Array.Copy(buffer, 0, grown, 0, used);
    return grown;
  }

  /// <summary>
  /// Server-side loop: takes each queued request packet in arrival order, hands it to the matching
  /// Handle method, and answers unknown types with an error status.
  /// </summary>
  private void ProcessServerPackets() {
    lock(this.syncRoot) {
      // A second caller returns at once and leaves the queue to the loop already running; the
      // finally block clears the flag even if a handler throws.
      if (processingServerPackets) {
        return;
      }
      processingServerPackets = true;
    }
    try {
      while (GetPacketCount() > 0) {
        SftpPacket packet = PeekPacket();
        RemoveFirstPacket();
        if (processor != null) {
          processor.ApplyProfile(packet, false);
        }
        // Cases match the raw type byte, so constants such as OpenFlagRead and ProtocolVersion5
        // stand here only for their values 1 and 5. Lstat, fstat and stat (7, 8, 17) share
        // HandleStat, and setstat and fsetstat share HandleSetStat.
        switch (GetPacketType(packet)) {
          case OpenFlagRead: 
            HandleInit(packet);
            break;
          case (byte)16: 
            HandleRealPath(packet);
            break;
          case (byte)11: 
            HandleOpenDir(packet);
            break;
          case (byte)12: 
            HandleReadDir(packet);
            break;
          case (byte)PacketClose: 
            HandleClose(packet);
            break;
          case (byte)PacketLstat: 
          case (byte)PacketFstat: 
          case (byte)17: 
            HandleStat(packet);
            break;
          case (byte)13: 
            HandleRemove(packet);
            break;
          case (byte)18: 
            HandleRename(packet);
            break;
          case (byte)15: 
            HandleRemoveDirectory(packet);
            break;
          case (byte)14: 
            HandleMakeDirectory(packet);
            break;
          case (byte)PacketSetstat: 
          case (byte)PacketFsetstat: 
            HandleSetStat(packet);
            break;
          case (byte)PacketOpen: 
            HandleOpen(packet);
            break;
          case (byte)ProtocolVersion5: 
            HandleRead(packet);
            break;
          case (byte)StatusNoConnection: 
            HandleWrite(packet);
            break;
          case (byte)200: 
            HandleExtended(packet);
            break;
          default: 
            // The request id still follows the type byte, so it is read here to address the status
            // 8 reply.
            GetConnection().Log("Received unsupported SFTP packet type: " + GetPacketType(packet) + ".");
            SendStatus(packet.ReadInt32(), 8);
            break;
        }
      }
    }
    finally {
      lock(this.syncRoot) {
        processingServerPackets = false;
      }
    }
  }

  /// <summary>
  /// Client-side pump, called repeatedly by the blocking methods. It first routes every queued
  /// reply to the request whose outstanding ids include the reply's id. Then, under the lock, it
  /// advances each active request's state machine one step and finally sweeps the handle cache.
  /// </summary>
  public override void DispatchPendingRequests() {
    if (GetConnection() == null) {
      return;
    }
    bool allProcessed;
    lock(this.syncRoot) {
      // Another caller is already dispatching; waiting up to 20 ms on the lock before returning
      // keeps polling loops from spinning while that pass finishes.
      if (dispatching) {
        HashtableHelper.Wait(syncRoot, 20);
        return;
      }
      dispatching = true;
    }
    allProcessed = true;
    try {
      // A reply whose id matches no active request is removed from the queue and dropped.
      while (GetPacketCount() > 0) {
        SftpPacket packet = PeekPacket();
        RemoveFirstPacket();
        // The received packet starts at its type byte, so the request id is the int at offset 1.
        int responseId = packet.GetInt32At(1);
        for (int i = 0; i < GetRequestCount(); i++) {
          ClientSession pending = GetRequest(i);
          if (pending.HasPendingId(responseId)) {
            pending.Enqueue(packet);
            // Background handle closes have no state machine of their own, so their reply is
            // checked and the request retired right here.
            if (pending.Handle == 19) {
              ProcessHandleCloseResponse(pending);
            }
            break;
          }
        }
      }
      lock(this.syncRoot) {
        // Walking from the end visits the oldest request first and lets a Process method remove
        // its own request without skipping the next one.
        for (int j = GetRequestCount() - 1; j >= 0; j--) {
          ClientSession request = GetRequest(j);
          // An error recorded by the base channel is copied onto every request in this pass. The
          // Process methods that check LastError first then fail at their next step.
          if (PendingError != null) {
            request.LastError = PendingError;
          }
          // The numbers are the kinds passed to StartRequest and the block-request creators.
          // Upload accepts both 4 (overwrite) and 5 (append), and kind 19 is absent because its
          // replies are handled during routing.
          switch (request.Handle) {
            case 18: 
              // Block reads and writes report false while they wait for a reply, which makes this
              // pass end with a 20 ms wait.
              if (!ProcessWriteBlock(request)) {
                allProcessed = false;
              }
              continue;
            case 17: 
              if (!ProcessReadBlock(request)) {
                allProcessed = false;
              }
              continue;
            case PacketClose: 
            case (byte)StateReadingData: 
              ProcessUpload(request);
              continue;
            case PacketOpen: 
              ProcessDownload(request);
              continue;
            case 14: 
              ProcessOpenFileHandle(request);
              continue;
            case (byte)StatusNoConnection: 
              ProcessDelete(request);
              continue;
            case (byte)PacketFstat: 
              ProcessListDirectory(request);
              continue;
            case (byte)PacketSetstat: 
              ProcessMakeDirectory(request);
              continue;
            case (byte)PacketFsetstat: 
              ProcessRemoveDirectory(request);
              continue;
            case (byte)PacketLstat: 
              ProcessRename(request);
              continue;
            case 12: 
              ProcessSetAttributes(request);
              continue;
            case (byte)20: 
              ProcessExists(request);
              continue;
            case 13: 
              ProcessGetAttributes(request);
              continue;
            case 21: 
              ProcessReadLink(request);
              continue;
            case 22: 
              ProcessCanonicalize(request);
              continue;
            case 16: 
              ProcessFileSystemInfo(request);
              continue;
            case 23: 
              ProcessOpenDirectoryHandle(request);
              continue;
            case 24: 
              ProcessOpenForReading(request);
              continue;
            case 25: 
              ProcessCloseHandle(request);
              continue;
            default: 
              continue;
          }
        }
        // The pending error has now reached every request, so it is cleared and not applied again.
        PendingError = null;
        CloseExpiredHandles();
      }
    }
    finally {
      // Cleared in finally so an exception from a state machine or a reply check does not leave
      // dispatching blocked for later callers.
      dispatching = false;
    }
    // Some block request is still waiting for a reply; the short wait lets the network side
    // deliver it before the caller loops again.
    if (!allProcessed) {
      lock(this.syncRoot) {
        HashtableHelper.Wait(syncRoot, 20);
      }
    }
  }

  /// <summary>
  /// Writes length bytes of data to the remote file at offset and blocks until every write is
  /// acknowledged. A cached write handle for the same directory and name is reused, so repeated
  /// block writes skip the open.
  /// </summary>
  public void WriteBlock(string directory, string fileName, long offset, int length, byte[] data) {
    ClientSession request = CreateWriteRequest(directory, fileName, offset, length, data);
    try {
      while (request.NextRequestId != (byte)StateCompleted) {
        if (IsClosed()) {
          throw new EngineException("Channel is closed.");
        }
        if (!GetConnection().IsConnected()) {
          throw new EngineException("Connection disconnected.");
        }
        DispatchPendingRequests();
      }
    }
    catch(EngineException ex) {
      // On a failure or disconnect the request is taken off the active list so later dispatch
      // passes don't keep stepping it.
      RemoveRequest(request);
      throw ex;
    }
  }

  /// <summary>
  /// Creates and registers a block-write request without waiting for it. Both offset fields start
  /// at offset: ModifiedTime keeps the start and AccessTime advances with each chunk.
  /// </summary>
  public ClientSession CreateWriteRequest(string directory, string fileName, long offset, int length, byte[] data) {
    ClientSession request = new ClientSession();
    request.Handle = 18;
    request.Username = directory;
    request.Password = fileName;
    request.ModifiedTime = request.AccessTime = offset;
    request.Gid = length;
    request.WriteBuffer = data;
    // A null handle sends ProcessWriteBlock through the open step first. The lookup key is
    // directory and fileName joined with no separator, the same key ProcessWriteBlock caches
    // under.
    request.ReadBuffer = GetCachedHandle(directory + fileName, false);
    request.NextRequestId = 0;
    AddRequest(request);
    return request;
  }

  /// <summary>
  /// Reads up to length bytes from offset into buffer and blocks until done. It returns the byte
  /// count actually received, which is below length when the server reports end of file first.
  /// </summary>
  public int ReadBlock(string directory, string fileName, long offset, int length, byte[] buffer) {
    ClientSession request = CreateReadRequest(directory, fileName, offset, length, buffer);
    try {
      while (request.NextRequestId != (byte)StateCompleted) {
        if (IsClosed()) {
          throw new EngineException("Channel is closed.");
        }
        if (!GetConnection().IsConnected()) {
          throw new EngineException("Connection disconnected.");
        }
        DispatchPendingRequests();
      }
    }
    catch(EngineException ex) {
      RemoveRequest(request);
      throw ex;
    }
    // Uid counts the bytes ProcessReadBlock copied into the buffer.
    return request.Uid;
  }

  /// <summary>
  /// Creates and registers a block-read request. The caller's buffer travels in WriteBuffer and
  /// receives the data, while ReadBuffer holds the server handle if one is cached for reading.
  /// </summary>
  public ClientSession CreateReadRequest(string directory, string fileName, long offset, int length, byte[] buffer) {
    ClientSession request = new ClientSession();
    request.Handle = 17;
    request.Username = directory;
    request.Password = fileName;
    request.ModifiedTime = request.AccessTime = offset;
    request.Gid = length;
    request.WriteBuffer = buffer;
    request.ReadBuffer = GetCachedHandle(directory + fileName, true);
    request.NextRequestId = 0;
    AddRequest(request);
    return request;
  }

  /// <summary>
  /// Resolves path against the current remote directory and stores the result. An empty path means
  /// ".", so with canonicalization on it resolves the current directory itself.
  /// </summary>
  public void ChangeDirectory(string path) {
    if (path == null || path.Length == 0) {
      path = ".";
    }
    if (!StringUtil.IsNullOrEmpty(remoteWorkingDirectory)) {
      path = ProtocolUtil.CombineRemotePath(windowsPaths, remoteWorkingDirectory, path);
    }
    // Canonicalization needs a live connection. While offline the joined path is stored as is, and
    // OnConnected resolves it later.
    if (GetConnection() != null && GetConnection().IsConnected() && canonicalizePaths) {
      // The trailing slash is added before the realpath call; ProcessCanonicalize also makes sure
      // the answer ends in a separator.
      path = CanonicalizePath(AppendSlash(path));
    }
    SetRemoteWorkingDirectory(path);
  }

  /// <summary>
  /// Marks the oldest active request with this label as canceled with error 1040. The request fails
  /// at its next dispatch step; kinds whose Process method does not check LastError first do not
  /// stop.
  /// </summary>
  public void CancelRequest(string label) {
    lock(this.syncRoot) {
      for (int i = GetRequestCount() - 1; i >= 0; i--) {
        ClientSession request = GetRequest(i);
        if (!label.Equals(request.Label)) {
          continue;
        }
        request.LastError = new EngineException(1040, "Operation has been canceled.");
        break;
      }
    }
  }

  /// <summary>
  /// Opens the remote file and closes it again, reporting only whether both succeeded. An
  /// asynchronous call returns the request's label at once; a blocking call waits and returns an
  /// empty string.
  /// </summary>
  public string OpenFileHandle(bool async) {
    ClientSession request = StartRequest(14);
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  /// <summary>
  /// Shows the pattern every Process method follows. Each case sends a packet and jumps straight to
  /// its wait case, so a reply that is already queued is handled in the same pass. A wait case with
  /// no reply pumps events and leaves the step unchanged for the next pass. Reaching StateFailed
  /// marks the request finished, with or without error.
  /// </summary>
  private void ProcessOpenFileHandle(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          string path = request.Password;
          // The separator is chosen from IsReadOnly, which InitializeRequest copies from
          // windowsPaths. A name already starting with it is treated as absolute; anything else is
          // joined to the directory held in Username.
          if (!request.Password.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            path = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.Password);
          }
          SftpPacket openPacket = ProtocolUtil.BuildOpenRequest(request.Username, path, request.Handle, 0L, this.protocolVersion, request.SessionId, request.UseEncryption, request.IsReadOnly, "\\", GetConnection().GetCharset());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          // No reply yet: pump the connection and break with the step unchanged, so the next
          // dispatch pass retries this case.
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int openResponseId = request.TakeId();
          SftpPacket openResponse = request.Dequeue();
          // Expected status 0 means any status reply fails, and only a handle reply (type 102) is
          // accepted.
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
          // CheckResponse leaves the read position after the id, so the next field is the handle
          // string.
          request.ReadBuffer = openResponse.ReadBinaryString();
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = PacketLstat;
          goto case PacketLstat;
        case PacketLstat: 
          SftpPacket closePacket = ProtocolUtil.CreateRequest(4);
          closePacket.WriteBinaryString(request.ReadBuffer);
          int closeId = SendPacket(closePacket);
          request.AddId(closeId);
          request.NextRequestId = PacketFstat;
          goto case PacketFstat;
        case PacketFstat: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int closeResponseId = request.TakeId();
          SftpPacket closeResponse = request.Dequeue();
          CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          // StateFailed is the finish step for successful requests too; the block after the catch
          // performs the completion for both outcomes.
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      // Every failure, thrown or carried over from LastError, is stored as an EngineException so
      // callers and callbacks see one error type.
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      // Each failure is reported at once with code and message, whether or not the request has a
      // label.
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      // WaitForRequest clears Label, so the labeled completion callback fires only for requests
      // started asynchronously.
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        int code = request.LastError == null ? 0 : request.LastError.GetCode();
        string message = request.LastError == null ? "" : request.LastError.GetMessage();
        this.callbacks.OnLoopEnd(request.Label, code, message, request.Password, request.Username);
      }
      // StateCompleted releases whoever is polling this request, and removal keeps later passes
      // from stepping it again.
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Deletes the remote file named by the session's current directory and file name.
  /// </summary>
  public string DeleteFile(bool async) {
    ClientSession request = StartRequest(StateWriting);
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  private void ProcessDelete(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          string path = request.Password;
          if (!request.Password.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            path = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.Password);
          }
          SftpPacket removePacket = ProtocolUtil.CreateRequest(13);
          removePacket.WriteString(path, GetConnection().GetCharset());
          int removeId = SendPacket(removePacket);
          request.AddId(removeId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          // Only a status 0 reply counts as success; any other status becomes error 1103 carrying
          // the server's message.
          CheckResponse(response, 101, 0, responseId, "File delete");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      int code = request.LastError == null ? 0 : request.LastError.GetCode();
      string message = request.LastError == null ? "" : request.LastError.GetMessage();
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        // Success and failure both end here; code 0 with an empty message means success.
        this.callbacks.OnGroupOpen(request.Label, code, message, request.Password, request.Username);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Renames the current remote file; newName travels in LocalPath and is resolved against the
  /// working directory unless it is absolute.
  /// </summary>
  public string RenameFile(string newName, bool async) {
    ClientSession request = StartRequest(PacketLstat);
    request.LocalPath = newName;
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  private void ProcessRename(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          string newPath = request.LocalPath;
          if (!request.LocalPath.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            newPath = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.LocalPath);
          }
          string oldPath = request.Password;
          if (!request.Password.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            oldPath = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.Password);
          }
          // The packet carries the old path first and then the new one, each in the connection's
          // charset.
          SftpPacket renamePacket = ProtocolUtil.CreateRequest(18);
          renamePacket.WriteString(oldPath, GetConnection().GetCharset());
          renamePacket.WriteString(newPath, GetConnection().GetCharset());
          int renameId = SendPacket(renamePacket);
          request.AddId(renameId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 101, 0, responseId, "File rename");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      int code = request.LastError == null ? 0 : request.LastError.GetCode();
      string message = request.LastError == null ? "" : request.LastError.GetMessage();
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        this.callbacks.OnMessageHeader(request.Label, code, message, request.Password, request.Username, request.LocalPath);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Reports whether the current remote file exists. An asynchronous call returns false at once
  /// because the answer arrives later.
  /// </summary>
  public bool FileExists(bool async) {
    ClientSession request = StartRequest(20);
    if (async) {
      return false;
    }
    WaitForRequest(request);
    return request.IsAuthenticated;
  }

  /// <summary>
  /// Sends a stat for the path and treats "no such file" as an answer rather than an error.
  /// </summary>
  private void ProcessExists(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          string path = request.Password;
          if (!path.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            path = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, path);
          }
          SftpPacket statPacket = ProtocolUtil.CreateRequest(17);
          statPacket.WriteString(path, GetConnection().GetCharset());
          // From version 4 the stat packet carries an attribute flag word; 0 is sent because only
          // existence matters here.
          if (protocolVersion >= 4) {
            statPacket.WriteInt32(0);
          }
          int statId = SendPacket(statPacket);
          request.AddId(statId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          // Status 2 is allowed through along with 0, so a missing file does not throw.
          CheckResponse(response, 105, 2, responseId, "Get file properties");
          // For a status reply the status sits at offset 5, after the type byte and the id. The
          // file exists unless that status is 2, and an attributes reply (type 105) means it
          // exists.
          if (GetPacketType(response) == (byte)101) {
            request.IsAuthenticated = response.GetInt32At(5) != 2;
          }
          else {
            request.IsAuthenticated = GetPacketType(response) == (byte)105;
          }
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Returns the current remote file's attributes. The cached copy is returned without contacting
  /// the server if present; an asynchronous call returns null and the result stays in the request.
  /// </summary>
  public ICertificateStore GetAttributes(bool async) {
    if (cachedAttributes != null) {
      return cachedAttributes;
    }
    ClientSession request = StartRequest(13);
    if (async) {
      return null;
    }
    WaitForRequest(request);
    return request.CurrentInfo;
  }

  /// <summary>
  /// Fetches the attributes of the current remote file and stores them in the request's
  /// CurrentInfo.
  /// </summary>
  private void ProcessGetAttributes(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          string path = request.Password;
          if (!path.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            path = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, path);
          }
          // SupportsSymlinks, copied from useLstat, selects lstat (7), which reports the link
          // itself, instead of stat (17).
          SftpPacket statPacket = ProtocolUtil.CreateRequest(request.SupportsSymlinks ? (byte)7 : (byte)17);
          statPacket.WriteString(path, GetConnection().GetCharset());
          if (protocolVersion >= 4) {
            // From version 4 the flag word asks for attributes; 65535 sets all of its low 16 bits.
            statPacket.WriteInt32(65535);
          }
          int statId = SendPacket(statPacket);
          request.AddId(statId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 105, 0, responseId, "Get file properties");
          request.CurrentInfo = new ICertificateStore(response, protocolVersion);
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Applies the given attributes to the current remote file, through an opened handle from version
  /// 4 on and by path below that.
  /// </summary>
  public string SetAttributes(ICertificateStore attributes, bool async) {
    ClientSession request = StartRequest(12);
    request.CurrentInfo = attributes;
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  /// <summary>
  /// From version 4: open, fsetstat on the handle, close. Below 4: a single setstat on the joined
  /// path.
  /// </summary>
  private void ProcessSetAttributes(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          if (protocolVersion >= 4) {
            request.NextRequestId = PacketOpen;
          }
          else {
            request.NextRequestId = PacketSetstat;
            goto case PacketSetstat;
          }
          goto case PacketOpen;
        case PacketOpen: 
          // The open is built from the session's own fields rather than the request's copies, so
          // it uses the settings in force at this step.
          SftpPacket openPacket = ProtocolUtil.BuildOpenRequest(this.remoteWorkingDirectory, this.remoteFileName, 14, this.startOffset, this.protocolVersion, this.defaultPermissions, this.overwriteExisting, this.windowsPaths, "\\", GetConnection().GetCharset());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketClose;
          goto case PacketClose;
        case PacketClose: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int openResponseId = request.TakeId();
          SftpPacket openResponse = request.Dequeue();
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
          request.ReadBuffer = openResponse.ReadBinaryString();
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = PacketSetstat;
          goto case PacketSetstat;
        case PacketSetstat: 
          SftpPacket setPacket = null;
          // A handle exists only on the version-4 route; without one the attributes are set by
          // path.
          if (request.ReadBuffer != null) {
            setPacket = ProtocolUtil.CreateRequest(PacketFsetstat);
            setPacket.WriteBinaryString(request.ReadBuffer);
          }
          else {
            string path = ProtocolUtil.CombineRemotePath(windowsPaths, remoteWorkingDirectory, remoteFileName);
            setPacket = ProtocolUtil.CreateRequest(9);
            setPacket.WriteString(path, GetEncoding());
          }
          // The attribute block is encoded for the negotiated version, after the handle or path
          // already written.
          request.CurrentInfo.WriteTo(setPacket, protocolVersion);
          int setId = SendPacket(setPacket);
          request.AddId(setId);
          request.NextRequestId = PacketFsetstat;
          goto case PacketFsetstat;
        case PacketFsetstat: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int setResponseId = request.TakeId();
          SftpPacket setResponse = request.Dequeue();
          CheckResponse(setResponse, 101, 0, setResponseId, "Set file properties");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          // Only the handle route has something to close; the path route is finished once setstat
          // succeeds.
          if (request.ReadBuffer != null) {
            request.NextRequestId = PacketLstat;
          }
          else {
            request.NextRequestId = StateFailed;
            break;
          }
          goto case PacketLstat;
        case PacketLstat: 
          SftpPacket closePacket = ProtocolUtil.CreateRequest(PacketClose);
          closePacket.WriteBinaryString(request.ReadBuffer);
          int closeId = SendPacket(closePacket);
          request.AddId(closeId);
          request.NextRequestId = PacketFstat;
          goto case PacketFstat;
        case PacketFstat: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int closeResponseId = request.TakeId();
          SftpPacket closeResponse = request.Dequeue();
          CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      int code = request.LastError == null ? 0 : request.LastError.GetCode();
      string message = request.LastError == null ? "" : request.LastError.GetMessage();
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        this.callbacks.OnMessageFooter(request.Label, code, message, request.Password, request.Username);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Creates a remote directory and any missing parent directories along the given path.
  /// </summary>
  public string CreateDirectory(string path, bool async) {
    ClientSession request = StartRequest(9);
    request.Workgroup = path;
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  /// <summary>
  /// Walks the path one component at a time, stats each partial path, and sends mkdir only where
  /// the stat reports the path missing.
  /// </summary>
  private void ProcessMakeDirectory(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          string basePath = "";
          // An absolute path starts from the root. A relative one starts from the working
          // directory in Username, so "a/b" under "/home/u/" checks "/home/u/a" and then
          // "/home/u/a/b".
          if (request.Workgroup.StartsWith(PathConstants.Separator, StringComparison.Ordinal)) {
            basePath = "/";
          }
          else {
            basePath = request.Username;
          }
          // The remaining components wait in the request's Requests list; Workgroup then
          // accumulates the path built so far.
          string[] parts = StringUtil.Split(request.Workgroup, PathConstants.Separator);
          request.Workgroup = basePath;
          int index;
          for (index = 0; index < parts.Length; index++) {
            request.Requests.Add(parts[index]);
          }
          request.NextRequestId = PacketInit;
          goto case PacketInit;
        case PacketInit: 
          // The list is empty, so every component exists or has been created and the request
          // finishes.
          if (request.Requests.Size() == 0) {
            request.NextRequestId = StateFailed;
            break;
          }
          request.Workgroup = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Workgroup, (string)request.Requests.Get(0));
          request.Requests.RemoveAt(0);
          // The joined path may still be relative when the base was the working directory, so it
          // is joined once more against Username.
          if (!request.Workgroup.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            request.Workgroup = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.Workgroup);
          }
          SftpPacket statPacket = ProtocolUtil.CreateRequest(17);
          statPacket.WriteString(request.Workgroup, GetConnection().GetCharset());
          if (protocolVersion >= 4) {
            statPacket.WriteInt32(0);
          }
          int statId = SendPacket(statPacket);
          request.AddId(statId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int statResponseId = request.TakeId();
          SftpPacket statResponse = request.Dequeue();
          // Status 2 passes the check so a missing component leads to mkdir rather than an error.
          CheckResponse(statResponse, 105, 2, statResponseId, "Get file properties");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          if (GetPacketType(statResponse) == (byte)101) {
            // A status reply other than 2 is treated as "exists" and the walk moves to the next
            // component; only status 2 leads to mkdir.
            if (statResponse.GetInt32At(5) != 2) {
              request.NextRequestId = PacketInit;
              goto case PacketInit;
            }
            request.NextRequestId = StatusBadMessage;
            goto case StatusBadMessage;
          }
          // An attributes reply means the component is already there.
          if (GetPacketType(statResponse) == (byte)105) {
            request.NextRequestId = PacketInit;
            goto case PacketInit;
          }
          request.NextRequestId = StatusBadMessage;
          goto case StatusBadMessage;
        case StatusBadMessage: 
          SftpPacket mkdirPacket = ProtocolUtil.CreateRequest((byte)14);
          mkdirPacket.WriteString(request.Workgroup, GetConnection().GetCharset());
          // An empty attribute flag word, so the server picks the new directory's attributes.
          mkdirPacket.WriteInt32(0);
          // This check uses the configured maximum version, not the negotiated one; when it is 4
          // or more, a file-type byte of 2 (FileTypeDirectory) is added.
          if (maxProtocolVersion >= 4) {
            mkdirPacket.WriteFileType(0x2);
          }
          int mkdirId = SendPacket(mkdirPacket);
          request.AddId(mkdirId);
          request.NextRequestId = StateWriting;
          goto case StateWriting;
        case StateWriting: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int mkdirResponseId = request.TakeId();
          SftpPacket mkdirResponse = request.Dequeue();
          CheckResponse(mkdirResponse, 101, 0, mkdirResponseId, "Make directory");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          // After a successful mkdir the walk continues with the next component.
          request.NextRequestId = PacketInit;
          goto case PacketInit;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      int code = request.LastError == null ? 0 : request.LastError.GetCode();
      string message = request.LastError == null ? "" : request.LastError.GetMessage();
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        this.callbacks.OnInterchangeOpen(request.Label, code, message, request.Username);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Removes one remote directory; it does not remove contents or parents.
  /// </summary>
  public string RemoveDirectory(string path, bool async) {
    ClientSession request = StartRequest(PacketFsetstat);
    request.Workgroup = path;
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  private void ProcessRemoveDirectory(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          string path = "";
          // Only a path starting with the separator counts as absolute; others are joined to the
          // working directory.
          if (request.Workgroup.StartsWith(PathConstants.Separator, StringComparison.Ordinal)) {
            path = request.Workgroup;
          }
          else {
            path = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.Workgroup);
          }
          SftpPacket rmdirPacket = ProtocolUtil.CreateRequest((byte)15);
          rmdirPacket.WriteString(path, GetConnection().GetCharset());
          int rmdirId = SendPacket(rmdirPacket);
          request.AddId(rmdirId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 101, 0, responseId, "Remove directory");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      int code = request.LastError == null ? 0 : request.LastError.GetCode();
      string message = request.LastError == null ? "" : request.LastError.GetMessage();
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        this.callbacks.OnInterchangeClose(request.Label, code, message, request.Workgroup, request.Username);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Lists the current remote directory; entries are delivered through OnEnvelope and not returned.
  /// </summary>
  public string OpenDirectory(bool async) {
    ClientSession request = StartRequest(PacketFstat);
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  /// <summary>
  /// Opens the directory, sends readdir repeatedly and passes each matching entry to OnEnvelope. It
  /// closes the handle once the server answers with a status reply.
  /// </summary>
  private void ProcessListDirectory(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          request.NextRequestId = PacketOpen;
          goto case PacketOpen;
        case PacketOpen: 
          SftpPacket openPacket = ProtocolUtil.CreateRequest((byte)11);
          // The directory listed is Username, the working directory copied when the request
          // started.
          openPacket.WriteString(request.Username, GetConnection().GetCharset());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketClose;
          goto case PacketClose;
        case PacketClose: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int openResponseId = request.TakeId();
          SftpPacket openResponse = request.Dequeue();
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote directory");
          request.ReadBuffer = openResponse.ReadBinaryString();
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          string[] listResult = new string[]{
            ""
          };
          // Announces that the listing has started, before any entries arrive.
          callbacks.OnSegmentList(request.Label, PacketInit, "", request.Password, request.Username, listResult);
          request.NextRequestId = PacketInit;
          goto case PacketInit;
        case PacketInit: 
          SftpPacket readPacket = ProtocolUtil.CreateRequest(12);
          readPacket.WriteBinaryString(request.ReadBuffer);
          int readId = SendPacket(readPacket);
          request.AddId(readId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int readResponseId = request.TakeId();
          SftpPacket readResponse = request.Dequeue();
          // Status 1 (end of file) passes the check and is the normal end of the listing.
          CheckResponse(readResponse, 104, PacketInit, readResponseId, "Read remote directory");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          if (GetPacketType(readResponse) == (byte)104) {
            // A name reply holds a count followed by that many entries, each with a name and
            // attributes.
            int entryCount = readResponse.ReadInt32();
            for (int entryIndex = 0; entryIndex < entryCount; entryIndex++) {
              string fileName = readResponse.ReadString(GetConnection().GetCharset());
              string longName = fileName;
              // Up to version 3 each entry also carries a long display name; later versions carry
              // only the short name, which then stands in both places.
              if (protocolVersion <= PacketOpen) {
                longName = readResponse.ReadString(GetConnection().GetCharset());
              }
              ICertificateStore attributes = new ICertificateStore(readResponse, protocolVersion);
              // Set while OnEnvelope runs, so the callback can read the full attributes of this
              // entry, and cleared after it.
              currentAttributes = attributes;
              // The modified time is formatted with the time zone copied from timeZoneName, in
              // month/day/year order.
              DirectoryEntry entry = new DirectoryEntry(longName, fileName, attributes.FileType, attributes.Permissions, attributes.Size, ProtocolUtil.FormatTimestamp(attributes.ModifiedTime, request.Share, "MM/dd/yyyy HH:mm:ss"));
              // An empty file name in the request means every entry matches.
              bool matches = request.Password == null || request.Password.Length == 0;
              if (!matches) {
                if (!StringUtil.IsNullOrEmpty(request.Host)) {
                  // Host, copied from fileNameFilter, is passed as the splitting argument, so the
                  // file name can hold several masks. An entry matches if any of them matches,
                  // with case sensitivity taken from matchCaseSensitive.
                  string[] masks = StringUtil.SplitTokens(request.Password, request.Host, true);
                  for (int maskIndex = 0; maskIndex < masks.Length && !matches; maskIndex++) {
                    matches = FileMaskMatcher.Matches(fileName, masks[maskIndex], request.Verbose);
                  }
                }
                else {
                  matches = FileMaskMatcher.Matches(fileName, request.Password, request.Verbose);
                }
              }
              if (matches) {
                callbacks.OnEnvelope(request.Label, entry);
              }
              currentAttributes = null;
            }
          }
          else if (GetPacketType(readResponse) == (byte)101) {
            // A status reply ends the listing and sends the close.
            request.NextRequestId = PacketLstat;
            goto case PacketLstat;
          }
          // After a batch of entries another readdir goes out on the same handle.
          request.NextRequestId = PacketInit;
          goto case PacketInit;
        case PacketLstat: 
          SftpPacket closePacket = ProtocolUtil.CreateRequest(PacketClose);
          closePacket.WriteBinaryString(request.ReadBuffer);
          int closeId = SendPacket(closePacket);
          request.AddId(closeId);
          request.NextRequestId = PacketFstat;
          goto case PacketFstat;
        case PacketFstat: 
          // The wait uses an if/else instead of break, but the effect is the same: no reply leaves
          // the step unchanged for the next pass.
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
          }
          else {
            int closeResponseId = request.TakeId();
            SftpPacket closeResponse = request.Dequeue();
            CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");
            request.RemoveFirstId();
            request.RemoveFirstRequest();
            request.NextRequestId = StateFailed;
          }
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      int code = request.LastError == null ? 0 : request.LastError.GetCode();
      string message = request.LastError == null ? "" : request.LastError.GetMessage();
      // Listing end is signalled on every finish; the labeled completion callback follows only for
      // asynchronous calls.
      this.callbacks.OnSegmentClose(request.Label, PacketInit, "", request.Password, request.Username);
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        this.callbacks.OnGroupClose(request.Label, code, message, request.Username);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Returns the target of a symbolic link, or an empty string when called asynchronously.
  /// </summary>
  public string ReadLink(string path, bool async) {
    ClientSession request = StartRequest(21);
    request.Username = path;
    if (async) {
      return "";
    }
    WaitForRequest(request);
    return request.Workgroup;
  }

  private void ProcessReadLink(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          // The readlink request needs protocol version 3 or later; older versions fail with error
          // 1103.
          if (protocolVersion < 3) {
            throw new EngineException(1103, "Not supported for SFTP version " + protocolVersion);
          }
          SftpPacket readlinkPacket = ProtocolUtil.CreateRequest(19);
          readlinkPacket.WriteString(request.Username, GetEncoding());
          int readlinkId = SendPacket(readlinkPacket);
          request.AddId(readlinkId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 104, StatusBadMessage, responseId, "Read link.");
          // A status reply of 5 is passed by the check and then raised as error 1106, naming the
          // link whose target does not exist.
          if (response.GetInt32At(5) == StatusBadMessage) {
            string message = "Cannot resolve symbol link \"" + request.Username + "\": link target does not exist.";
            throw new EngineException(1106, message);
          }
          // Skips the entry count; the link target is the first name in the reply.
          response.ReadInt32();
          request.Workgroup = response.ReadString(GetEncoding());
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Opens a remote directory handle and stores it in directoryHandle until CloseDirectoryHandle
  /// releases it.
  /// </summary>
  public void OpenDirectoryHandle(string path) {
    ClientSession request = StartRequest(23);
    request.Username = path;
    WaitForRequest(request);
  }

  private void ProcessOpenDirectoryHandle(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          // StateFailed equals 11, the opendir packet type, so this builds an opendir request.
          SftpPacket openPacket = ProtocolUtil.CreateRequest(StateFailed);
          openPacket.WriteString(request.Username, GetEncoding());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 102, 0, responseId, "Open remote directory");
          directoryHandle = response.ReadBinaryString();
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Opens a remote file and returns the raw server handle, which the caller must later pass to
  /// CloseFileHandle.
  /// </summary>
  public byte[] OpenFileForReading(string directory, string fileName, bool forWrite) {
    ClientSession request = StartRequest(24);
    request.Username = directory;
    request.Password = fileName;
    request.IsCaseSensitive = forWrite;
    WaitForRequest(request);
    return request.ClientNonce;
  }

  private void ProcessOpenForReading(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          // The flags argument is PacketClose (4) when forWrite is set and PacketOpen (3)
          // otherwise.
          SftpPacket openPacket = ProtocolUtil.BuildOpenRequest(request.Username, request.Password, request.IsCaseSensitive ? PacketClose : PacketOpen, 0L, protocolVersion, request.SessionId, request.UseEncryption, request.IsReadOnly, "\\", GetConnection().GetCharset());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 102, 0, responseId, "Open remote file");
          request.ClientNonce = response.ReadBinaryString();
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Closes the handle opened by OpenDirectoryHandle and forgets it even if the close fails.
  /// </summary>
  public void CloseDirectoryHandle() {
    ClientSession request = StartRequest(25);
    request.ClientNonce = directoryHandle;
    WaitForRequest(request);
    directoryHandle = null;
  }

  /// <summary>
  /// Closes a handle obtained from OpenFileForReading.
  /// </summary>
  public void CloseFileHandle(byte[] handle) {
    ClientSession request = StartRequest(25);
    request.ClientNonce = handle;
    WaitForRequest(request);
  }

  private void ProcessCloseHandle(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          SftpPacket closePacket = ProtocolUtil.CreateRequest(4);
          closePacket.WriteBinaryString(request.ClientNonce);
          int closeId = SendPacket(closePacket);
          request.AddId(closeId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 101, 0, responseId, "Close Handle");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Queries free and total space for the working directory. The results go to GetAvailableSpace
  /// and GetTotalSpace instead of being returned.
  /// </summary>
  public string GetFileSystemInfo(bool async) {
    ClientSession request = StartRequest(16);
    request.Username = remoteWorkingDirectory;
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  /// <summary>
  /// Tries the statvfs extension first and falls back to the space-available extension when statvfs
  /// fails.
  /// </summary>
  private void ProcessFileSystemInfo(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          // Type 200 carries an extension name string followed by that extension's own fields.
          SftpPacket statvfsPacket = ProtocolUtil.CreateRequest(200);
          statvfsPacket.WriteAsciiString("statvfs@openssh.com");
          statvfsPacket.WriteString(request.Username, GetEncoding());
          int statvfsId = SendPacket(statvfsPacket);
          request.AddId(statvfsId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int statvfsResponseId = request.TakeId();
          SftpPacket statvfsResponse = request.Dequeue();
          try {
            CheckResponse(statvfsResponse, 201, 0, statvfsResponseId, "Statvfs");
            long blockSize = 0L;
            long totalBlocks = 0L;
            long freeBlocks = 0L;
            // Of the 11 64-bit fields in the reply only the first, third and fourth are used:
            // block size, total blocks and free blocks.
            blockSize = statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            totalBlocks = statvfsResponse.ReadInt64();
            freeBlocks = statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            statvfsResponse.ReadInt64();
            // For example, block size 4096 with 1,000,000 total and 250,000 free blocks gives
            // 4,096,000,000 bytes in total and 1,024,000,000 available.
            this.availableSpace = freeBlocks * blockSize;
            this.totalSpace = totalBlocks * blockSize;
            request.NextRequestId = StateFailed;
            // On success control jumps straight to the finish step.
            goto case StateFailed;
          }
          catch(EngineException statvfsError) {
            // A failed statvfs zeroes both figures and is reported, but its error stays only until
            // the fallback either succeeds or fails.
            this.totalSpace = this.availableSpace = 0L;
            callbacks.OnProtocolError(statvfsError.GetHashCode(), statvfsError.GetMessage());
            request.LastError = statvfsError;
          }
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          if (request.LastError != null) {
            // The stored error is what triggers the fallback query.
            request.NextRequestId = PacketOpen;
            goto case PacketOpen;
          }
          else {
            request.NextRequestId = StateFailed;
            break;
          }
        case PacketOpen: 
          SftpPacket spacePacket = ProtocolUtil.CreateRequest(200);
          spacePacket.WriteAsciiString("space-available");
          spacePacket.WriteString(request.Username, GetEncoding());
          int spaceId = SendPacket(spacePacket);
          request.AddId(spaceId);
          request.NextRequestId = PacketClose;
          goto case PacketClose;
        case PacketClose: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int spaceResponseId = request.TakeId();
          SftpPacket spaceResponse = request.Dequeue();
          try {
            CheckResponse(spaceResponse, 201, 0, spaceResponseId, "Query avaliable space");
            long bytesOnDevice = 0L;
            long unusedBytesOnDevice = 0L;
            long bytesAvailableToUser = 0L;
            long unusedBytesAvailableToUser = 0L;
            // The reply holds bytes on device, unused bytes on device, bytes available to the user
            // and unused bytes available to the user, followed by a 32-bit field.
            bytesOnDevice = spaceResponse.ReadInt64();
            unusedBytesOnDevice = spaceResponse.ReadInt64();
            bytesAvailableToUser = spaceResponse.ReadInt64();
            unusedBytesAvailableToUser = spaceResponse.ReadInt64();
            spaceResponse.ReadInt32();
            // Device-wide figures win when positive; otherwise the per-user figures are used, so a
            // server that reports 0 for the device still gives a result.
            this.availableSpace = unusedBytesOnDevice > 0L ? unusedBytesOnDevice : unusedBytesAvailableToUser;
            this.totalSpace = bytesOnDevice > 0L ? bytesOnDevice : bytesAvailableToUser;
            // Clearing the statvfs error here makes the request finish as a success.
            request.LastError = null;
          }
          catch(EngineException spaceError) {
            this.totalSpace = this.availableSpace = 0L;
            request.LastError = spaceError;
          }
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          // Only a failure of both queries reaches the catch below and is reported through
          // OnSegmentOpen.
          if (request.LastError != null) {
            throw request.LastError;
          }
          break;
        // Reached directly after a successful statvfs; a leftover error would still fail the
        // request here.
        case StateFailed: 
          if (request.LastError != null) {
            throw request.LastError;
          }
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Downloads the current remote file into the configured download stream or local file.
  /// </summary>
  public string DownloadFile(bool async) {
    ClientSession request = StartRequest(StateOpen);
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  public string UploadFile(bool overwrite, bool async) {
    // Kind 4 writes from startOffset over the remote file; kind 5 first stats the remote file and
    // then writes from its end.
    ClientSession request = StartRequest(overwrite ? PacketClose : ProtocolVersion5);
    if (async) {
      return request.Label;
    }
    WaitForRequest(request);
    return "";
  }

  /// <summary>
  /// Download steps: prepare the local target, stat the remote file for its size, and open it. Then
  /// keep up to Timeout reads in flight, write each data reply out, and close the handle when
  /// everything was requested or the end is reached.
  /// </summary>
  private void ProcessDownload(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          try {
            // AccessTime is the next remote offset to request, starting at the configured start
            // offset.
            request.AccessTime = request.Length;
            if (request.Inbound != null) {
              request.ForceClose = callbacks.IsConnected();
            }
            else if (request.RemotePath.Length > 0) {
              FilePath localFile = new FilePath(request.RemotePath);
              // UseEncryption holds the overwrite setting. Without it, an existing local file is
              // refused when the download starts at offset 0.
              if (!request.UseEncryption && localFile.Exists() && request.Length == 0L) {
                string existsMessage = "Cannot download file: LocalFile exists and Overwrite is set to false.";
                throw new EngineException(1108, existsMessage);
              }
              // Resuming from a positive offset requires the local file to exist already.
              if (request.Length > 0L && !localFile.Exists()) {
                string missingMessage = "Cannot download file: LocalFile does not exist and StartByte > 0";
                throw new EngineException(1107, missingMessage);
              }
              try {
                // The second argument is true unless the download overwrites from offset 0; an
                // IOException while creating the file becomes error 306.
                request.Inbound = new FileOutputStream(request.RemotePath, !request.UseEncryption || request.Length > 0L);
              }
              catch(System.IO.IOException ioError) {
                string createMessage = "Cannot create file: " + EngineException.Describe(ioError);
                throw new EngineException(306, createMessage);
              }
            }
          }
          catch(EngineException setupError) {
            // Releases whatever the request already opened before the setup error propagates; a
            // failure while closing is ignored so the original error wins.
            try {
              request.Close();
            }
            catch(EngineException) {
            }
            throw setupError;
          }
          string[] startResult = new string[]{
            ""
          };
          callbacks.OnSegmentList(request.Label, PacketInit, request.RemotePath, request.Password, request.Username, startResult);
          // The session's start offset is reset, so the next request starts from 0 unless it is
          // set again.
          startOffset = 0L;
          request.NextRequestId = PacketInit;
          goto case PacketInit;
        case PacketInit: 
          string remotePath = request.Password;
          if (!remotePath.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            remotePath = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, remotePath);
          }
          // Lstat is chosen when useLstat was set, matching ProcessGetAttributes.
          SftpPacket statPacket = ProtocolUtil.CreateRequest(request.SupportsSymlinks ? (byte)7 : (byte)17);
          statPacket.WriteString(remotePath, GetConnection().GetCharset());
          if (protocolVersion >= 4) {
            statPacket.WriteInt32(65535);
          }
          int statId = SendPacket(statPacket);
          request.AddId(statId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int statResponseId = request.TakeId();
          SftpPacket statResponse = request.Dequeue();
          CheckResponse(statResponse, 105, 0, statResponseId, "Get file properties");
          request.CurrentInfo = new ICertificateStore(statResponse, protocolVersion);
          if (request.CurrentInfo != null) {
            // CreateTime holds the remote size and is the bound for issuing reads and computing
            // percent.
            request.CreateTime = request.CurrentInfo.Size;
          }
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = PacketOpen;
          goto case PacketOpen;
        case PacketOpen: 
          // The open carries the start offset and the overwrite and path settings copied into the
          // request.
          SftpPacket openPacket = ProtocolUtil.BuildOpenRequest(request.Username, request.Password, PacketOpen, request.Length, protocolVersion, request.SessionId, request.UseEncryption, request.IsReadOnly, "\\", GetConnection().GetCharset());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketClose;
          goto case PacketClose;
        case PacketClose: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int openResponseId = request.TakeId();
          SftpPacket openResponse = request.Dequeue();
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
          request.ReadBuffer = openResponse.ReadBinaryString();
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateReadingData;
          goto case StateReadingData;
        case StateReadingData: 
          // This keeps at most Timeout reads in flight, each no larger than MaxPacketSize. For a
          // 100,000-byte file with 32768-byte packets and Timeout 8, it sends reads at 0, 32768
          // and 65536 for 32768 bytes each, and at 98304 for 1696 bytes. AccessTime then equals
          // the size and issuing stops.
          while (request.IdCount() < request.Timeout && request.AccessTime < request.CreateTime || request.CreateTime == 0L) {
            int readSize = (int)(request.MaxPacketSize < request.CreateTime - request.AccessTime ? request.MaxPacketSize : request.CreateTime - request.AccessTime);
            SftpPacket readPacket = ProtocolUtil.BuildReadRequest(request.ReadBuffer, request.AccessTime, readSize);
            int readId = SendPacket(readPacket);
            request.AccessTime += readSize;
            request.AddId(readId);
            // With an unknown or zero size only one read is issued per pass, so the end of file
            // status decides when to stop.
            if (request.CreateTime == 0L) {
              break;
            }
          }
          request.NextRequestId = StateWriting;
          goto case StateWriting;
        case StateWriting: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int readResponseId = request.TakeId();
          SftpPacket readResponse = request.Dequeue();
          // Status 1 (end of file) passes the check alongside data replies.
          CheckResponse(readResponse, 103, PacketInit, readResponseId, "Read remote file");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          bool[] cancelFlags = null;
          if (GetPacketType(readResponse) == (byte)103) {
            bool limitReached = false;
            int dataLength = readResponse.ReadInt32();
            byte[] data = readResponse.ReadByteArray(dataLength);
            // Position caps the total delivered. With Position 50,000, 40,000 bytes already
            // received and a 32,768-byte chunk, only 10,000 bytes are kept and the limit is
            // flagged.
            if (request.Position > 0L && data.Length + request.Uid > request.Position) {
              data = StringUtil.SubArray(data, 0, (int)(request.Position - request.Uid));
              limitReached = true;
            }
            request.Uid += data.Length;
            StreamHelper output = request.Inbound;
            if (output != null) {
              try {
                // SessionId is copied from defaultPermissions. When it is 1 and the encoding and
                // newline byte sequences differ, WriteReplaced handles the data instead of a plain
                // write.
                if (request.SessionId == PacketInit && ProtocolUtil.BytesDiffer(request.SessionKey, request.ServerNonce)) {
                  ProtocolUtil.WriteReplaced(output, data, request.ServerNonce, request.SessionKey);
                }
                else {
                  output.Write(data);
                }
              }
              catch(System.IO.IOException writeError) {
                throw new EngineException(writeError);
              }
            }
            // Percent of the known size received so far, for example 50,000 of 200,000 gives 25;
            // -1 when the size is unknown.
            int percent = request.CreateTime != 0L ? (int)((double)request.Uid / (double)request.CreateTime * 100d) : -1;
            // The flag starts as the limit result; OnSegmentData may set it to true to stop the
            // download.
            cancelFlags = new bool[]{
              limitReached
            };
            callbacks.OnSegmentData(request.Label, PacketInit, request.RemotePath, request.Password, request.Username, request.Uid, percent, data, cancelFlags);
          }
          else if (GetPacketType(readResponse) == (byte)101 && readResponse.GetInt32At(5) == 1) {
            // An end of file status closes the handle at once, even while other reads are still
            // outstanding.
            request.NextRequestId = PacketLstat;
            goto case PacketLstat;
          }
          // Decisions are taken only after every outstanding read has been answered.
          if (request.IdCount() != 0) {
            break;
          }
          // Stop when the limit was hit, the callback cancelled, or every byte of the known size
          // was requested; otherwise issue the next batch of reads.
          if (cancelFlags[0] || request.AccessTime == request.CreateTime) {
            request.NextRequestId = PacketLstat;
            goto case PacketLstat;
          }
          else {
            request.NextRequestId = StateReadingData;
            goto case StateReadingData;
          }
        case PacketLstat: 
          SftpPacket closePacket = ProtocolUtil.CreateRequest(PacketClose);
          closePacket.WriteBinaryString(request.ReadBuffer);
          int closeId = SendPacket(closePacket);
          request.AddId(closeId);
          request.NextRequestId = PacketFstat;
          goto case PacketFstat;
        case PacketFstat: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int closeResponseId = request.TakeId();
          SftpPacket closeResponse = request.Dequeue();
          CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    // Runs for success and failure alike: closes the local stream, cleans up, notifies, and
    // retires the request.
    if (request.NextRequestId == StateFailed) {
      request.Close();
      // Error 1103 comes from a failed server status. In that case the local file at RemotePath is
      // deleted so no partial copy remains.
      if (request.LastError != null && request.LastError.GetCode() == 1103) {
        FilePath partialFile = new FilePath(request.RemotePath);
        partialFile.Delete();
      }
      callbacks.OnSegmentClose(request.Label, PacketInit, request.RemotePath, request.Password, request.Username);
      // With preserveTimestamps set, the remote times are copied onto the local file whenever the
      // remote attributes were fetched, whether or not the transfer succeeded.
      if (request.SupportsLocking && request.CurrentInfo != null) {
        SetLocalFileTimes(request.RemotePath, request.CurrentInfo.ModifiedTime, request.CurrentInfo.AccessTime, request.CurrentInfo.CreationTime);
      }
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        int code = request.LastError == null ? 0 : request.LastError.GetCode();
        string message = request.LastError == null ? "" : request.LastError.GetMessage();
        callbacks.OnTransactionStart(request.Label, code, message, request.RemotePath, request.Password, request.Username);
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Upload steps: open the source, open the remote file (after a stat when appending), keep up to
  /// Timeout writes in flight, and close. Optionally the local file times are then copied to the
  /// remote file.
  /// </summary>
  private void ProcessUpload(ClientSession request) {
    try {
      if (request.LastError != null) {
        throw request.LastError;
      }
      switch (request.NextRequestId) {
        case StateNew: 
          long[] fileSize = new long[1];
          StreamHelper sourceStream = null;
          try {
            // Without a caller-supplied stream the local file is opened, and its size comes back
            // through fileSize.
            if (request.Outbound == null) {
              sourceStream = TransferItem.OpenInputStream(request.RemotePath, fileSize, request.Length);
            }
          }
          catch(EngineException openError) {
            if (sourceStream != null) {
              try {
                sourceStream.Close();
              }
              catch(System.IO.IOException) {
              }
            }
            throw openError;
          }
          request.AccessTime = request.Length;
          // Overwrite uploads open the remote file straight away; append uploads first stat it to
          // learn where to write.
          if (request.Handle == 4) {
            request.NextRequestId = PacketOpen;
          }
          else if (request.Handle == (byte)StateReadingData) {
            request.NextRequestId = PacketInit;
          }
          try {
            if (request.Outbound != null) {
              try {
                if (request.Length > 0L) {
                  // A caller stream is advanced past the start offset; a failed skip is reported
                  // as error 305 but does not stop the upload.
                  request.Outbound.Skip(request.Length);
                }
              }
              catch(System.IO.IOException) {
                callbacks.OnProtocolError(305, "Failed to skip '" + request.Length + "' bytes for upload stream.");
              }
              request.ForceClose = callbacks.IsConnected();
              try {
                // For a caller stream the expected total is what the stream reports as available,
                // plus the start offset for overwrite uploads. If Available throws, the total
                // stays unset.
                request.CreateTime = request.Outbound.Available() + (request.Handle == 4 ? request.Length : 0L);
              }
              catch(Exception) {
              }
            }
            else {
              request.Outbound = sourceStream;
              request.ForceClose = true;
              // For a local file, an overwrite's total is the full file size, while an append
              // counts only the bytes after the start offset. FileSize counts bytes sent and, for
              // overwrites, starts at the offset, so both totals are compared on the same scale.
              request.CreateTime = fileSize[0] - (request.Handle == 4 ? 0L : request.Length);
            }
            if (request.Handle == 4) {
              request.FileSize = request.Length;
            }
          }
          catch(EngineException setupError) {
            try {
              request.Close();
            }
            catch(EngineException) {
            }
            throw setupError;
          }
          string[] startResult = new string[]{
            ""
          };
          callbacks.OnSegmentList(request.Label, StateNew, request.RemotePath, request.Password, request.Username, startResult);
          // Unlike the other steps this one breaks instead of jumping, so the first packet goes
          // out on the next dispatch pass.
          break;
        case PacketInit: 
          string remotePath = request.Password;
          if (!remotePath.StartsWith(ProtocolUtil.NormalizeSeparator(request.IsReadOnly, "\\"), StringComparison.Ordinal)) {
            remotePath = ProtocolUtil.CombineRemotePath(request.IsReadOnly, request.Username, request.Password);
          }
          SftpPacket statPacket = ProtocolUtil.CreateRequest(17);
          statPacket.WriteString(remotePath, GetConnection().GetCharset());
          if (protocolVersion >= 4) {
            statPacket.WriteInt32(65535);
          }
          int statId = SendPacket(statPacket);
          request.AddId(statId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int statResponseId = request.TakeId();
          SftpPacket statResponse = request.Dequeue();
          try {
            // A stat failure is ignored because the remote file may not exist yet; CurrentInfo
            // then stays null and the write offset stays at the start offset.
            CheckResponse(statResponse, 105, 0, statResponseId, "Get file properties");
            request.CurrentInfo = new ICertificateStore(statResponse, protocolVersion);
          }
          catch(EngineException) {
          }
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = PacketOpen;
          goto case PacketOpen;
        case PacketOpen: 
          SftpPacket openPacket = ProtocolUtil.BuildOpenRequest(request.Username, request.Password, request.Handle, request.Length, protocolVersion, request.SessionId, request.UseEncryption, request.IsReadOnly, "\\", GetConnection().GetCharset());
          int openId = SendPacket(openPacket);
          request.AddId(openId);
          request.NextRequestId = PacketClose;
          goto case PacketClose;
        case PacketClose: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int openResponseId = request.TakeId();
          SftpPacket openResponse = request.Dequeue();
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
          request.ReadBuffer = openResponse.ReadBinaryString();
          // An append writes from the current end of the remote file.
          if (request.Handle == StateReadingData && request.CurrentInfo != null) {
            request.AccessTime = request.CurrentInfo.Size;
          }
          // Reset so the next request starts from 0 unless the offset is set again.
          startOffset = 0L;
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          request.NextRequestId = ProtocolVersion5;
          goto case ProtocolVersion5;
        case ProtocolVersion5: 
          // Keeps up to Timeout writes outstanding, each carrying at most MaxPacketSize bytes read
          // from the source.
          while (request.IdCount() < request.Timeout) {
            // IsConnected is copied from enableReadAhead. With it set, LastSync is a deadline
            // ServerVersion seconds ahead, copied from parallelRequests.
            if (request.IsConnected && request.LastSync == null) {
              request.LastSync = new DateStamper().AddSeconds(request.ServerVersion);
            }
            request.WriteBuffer = new byte[request.MaxPacketSize];
            try {
              // A fresh buffer is used for each chunk, so a packet already built does not share
              // its buffer with the next read.
              int bytesRead = request.Outbound.Read(request.WriteBuffer, 0, request.WriteBuffer.Length);
              if (bytesRead > 0) {
                SftpPacket writePacket = ProtocolUtil.BuildWriteRequest(request.ReadBuffer, request.AccessTime, request.WriteBuffer, 0, bytesRead, request.SessionId, request.SessionKey, request.ServerNonce);
                int writeId = SendPacket(writePacket);
                request.AddId(writeId);
                request.AccessTime += bytesRead;
                request.FileSize += bytesRead;
              }
              else {
                // Source exhausted: with IsConnected set and the deadline not yet passed, the
                // stream is read again for more data.
                if (request.IsConnected && request.LastSync.CompareTo(DateStamper.Now()) > 0) {
                  continue;
                }
                // Closing waits until every outstanding write has been acknowledged; otherwise
                // control goes to the acknowledgement step first.
                if (request.IdCount() == 0) {
                  request.NextRequestId = PacketLstat;
                  goto case PacketLstat;
                }
                request.NextRequestId = StatusNoConnection;
                goto case StatusNoConnection;
              }
            }
            catch(System.IO.IOException readError) {
              throw new EngineException(readError);
            }
          }
          request.NextRequestId = StatusNoConnection;
          goto case StatusNoConnection;
        case StatusNoConnection: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int writeResponseId = request.TakeId();
          SftpPacket writeResponse = request.Dequeue();
          CheckResponse(writeResponse, 101, 0, writeResponseId, "Write remote file");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          // Percent is reported only when the total is known and IsConnected is off; otherwise it
          // is -1.
          int percent = request.CreateTime != 0L && !request.IsConnected ? (int)((double)request.FileSize / (double)request.CreateTime * 100d) : -1;
          bool[] cancelFlags = new bool[1];
          callbacks.OnSegmentData(request.Label, StateNew, request.RemotePath, request.Password, request.Username, request.FileSize, percent, request.WriteBuffer, cancelFlags);
          if (request.IsConnected) {
            request.LastSync = new DateStamper().AddSeconds(request.ServerVersion);
          }
          // Decisions are taken only after all outstanding writes have been answered.
          if (request.IdCount() != 0) {
            break;
          }
          // The upload ends on cancel, or when every expected byte is sent and IsConnected is off;
          // otherwise more data is read.
          if (cancelFlags[0] || request.FileSize == request.CreateTime && !request.IsConnected) {
            request.NextRequestId = PacketLstat;
            goto case PacketLstat;
          }
          else {
            request.NextRequestId = ProtocolVersion5;
            goto case ProtocolVersion5;
          }
        case PacketLstat: 
          SftpPacket closePacket = ProtocolUtil.CreateRequest(PacketClose);
          closePacket.WriteBinaryString(request.ReadBuffer);
          int closeId = SendPacket(closePacket);
          request.AddId(closeId);
          request.NextRequestId = PacketFstat;
          goto case PacketFstat;
        case PacketFstat: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int closeResponseId = request.TakeId();
          SftpPacket closeResponse = request.Dequeue();
          CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          // Only a status reply leads further; CheckResponse has already rejected any other type.
          if (GetPacketType(closeResponse) != (byte)101) {
            break;
          }
          // SupportsLocking carries the preserveTimestamps setting.
          if (request.SupportsLocking) {
            request.NextRequestId = PacketSetstat;
            goto case PacketSetstat;
          }
          else {
            request.NextRequestId = StateFailed;
            break;
          }
        case PacketSetstat: 
          // Sends the local file's times to the remote file after the close.
          SftpPacket timesPacket = BuildSetTimesRequest(request);
          int timesId = SendPacket(timesPacket);
          request.AddId(timesId);
          request.NextRequestId = PacketFsetstat;
          goto case PacketFsetstat;
        case PacketFsetstat: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
          }
          else {
            int timesResponseId = request.TakeId();
            SftpPacket timesResponse = request.Dequeue();
            CheckResponse(timesResponse, 101, 0, timesResponseId, "Set file properties");
            request.RemoveFirstId();
            request.RemoveFirstRequest();
            request.NextRequestId = StateFailed;
          }
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.Close();
      callbacks.OnSegmentClose(request.Label, PacketInit, request.RemotePath, request.Password, request.Username);
      if (!StringUtil.IsNullOrEmpty(request.Label)) {
        int code = request.LastError == null ? 0 : request.LastError.GetCode();
        string message = request.LastError == null ? "" : request.LastError.GetMessage();
        // Append and overwrite uploads report completion through different callbacks.
        if (request.Handle == (byte)StateReadingData) {
          callbacks.OnLoopStart(request.Label, code, message, request.RemotePath, request.Password, request.Username);
        }
        if (request.Handle == 4) {
          callbacks.OnTransactionEnd(request.Label, code, message, request.RemotePath, request.Password, request.Username);
        }
      }
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Received packets have the type at offset 0 because ProcessIncomingData strips the length
  /// prefix.
  /// </summary>
  protected internal byte GetPacketType(SftpPacket packet) {
    return packet.GetByteAt(0);
  }

  /// <summary>
  /// Sends a status reply: the id goes into the header slot at offset 5, followed by the status
  /// code, its description in UTF-8 and the language tag.
  /// </summary>
  private void SendStatus(int requestId, int status) {
    string description = ProtocolUtil.DescribeStatus(status);
    SftpPacket packet = ProtocolUtil.CreateRequest(101);
    packet.SetInt32At(5, requestId);
    packet.WriteInt32(status);
    packet.WriteString(description, "UTF-8");
    packet.WriteAsciiString(languageTag);
    SendPacket(packet);
  }

  /// <summary>
  /// Answers the client's init with a version packet. The version is the client's version capped at
  /// maxProtocolVersion, and a value of 0 or less is treated as 1.
  /// </summary>
  private void HandleInit(SftpPacket packet) {
    int clientVersion = packet.ReadInt32();
    if (clientVersion <= 0) {
      clientVersion = PacketInit;
    }
    // For example, a client offering 6 against a maximum of 3 gets version 3; this version then
    // decides how later packets are parsed.
    serverProtocolVersion = Math.Min(clientVersion, maxProtocolVersion);
    GetConnection().Log("Negotiated SFTP protocol draft version: " + serverProtocolVersion);
    packet = ProtocolUtil.CreateRequest(2);
    packet.WriteInt32(serverProtocolVersion);
    // Only versions above 3 advertise the newline extension, carrying newlineBytes in escaped
    // form.
    if (serverProtocolVersion > 3) {
      packet.WriteAsciiString("newline");
      packet.WriteAsciiString(StringUtil.ToEscapedString(newlineBytes));
    }
    SendPacket(packet);
  }

  private void HandleRealPath(SftpPacket packet) {
  }

  /// <summary>
  /// Asks the processor for a directory handle; status 0 answers with a handle reply and anything
  /// else with a status reply.
  /// </summary>
  private void HandleOpenDir(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    string[] handle = new string[]{
      ""
    };
    int[] status = new int[1];
    if (processor != null) {
      processor.ProcessNames(path, handle, status);
    }
    // The status array starts at 0, so without a processor the request counts as successful.
    if (status[0] == 0) {
      SftpPacket reply = ProtocolUtil.CreateRequest(102);
      reply.SetInt32At(5, requestId);
      reply.WriteAsciiString(handle[0]);
      SendPacket(reply);
      return;
    }
    SendStatus(requestId, status[0]);
  }

  private void HandleReadDir(SftpPacket packet) {
  }

  /// <summary>
  /// Passes the handle to the processor and always answers with a status reply.
  /// </summary>
  private void HandleClose(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string handle = packet.ReadAsciiString();
    int[] status = new int[1];
    if (processor != null) {
      processor.ProcessCodes(handle, status);
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// Serves stat, lstat and fstat, all read with the same layout of id, a string, and, above
  /// version 3, a flag word.
  /// </summary>
  private void HandleStat(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    // Below version 4 there is no flag word in the request, so all low 16 bits are assumed.
    int flags = 65535;
    if (serverProtocolVersion > 3) {
      flags = packet.ReadInt32();
    }
    // Type 8 is fstat; the processor learns this so it can treat the string as a handle instead of
    // a path.
    bool isFstat = GetPacketType(packet) == 8;
    int[] status = new int[1];
    ICertificateStore attributes = new ICertificateStore();
    if (processor != null) {
      processor.ProcessCertificates(path, isFstat, flags, attributes, status);
    }
    if (status[0] == 0) {
      SftpPacket reply = ProtocolUtil.CreateRequest(105);
      reply.SetInt32At(5, requestId);
      attributes.WriteTo(reply, serverProtocolVersion);
      SendPacket(reply);
      return;
    }
    SendStatus(requestId, status[0]);
  }

  private void HandleRemove(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    int[] status = new int[1];
    if (processor != null) {
      processor.ProcessLimits(path, status);
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// Above version 3 the rename request carries a flag word after the two paths; otherwise 0 is
  /// passed to the processor.
  /// </summary>
  private void HandleRename(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string oldPath = packet.ReadString("UTF-8");
    string newPath = packet.ReadString("UTF-8");
    int flags = 0;
    if (serverProtocolVersion > 3) {
      flags = packet.ReadInt32();
    }
    int[] status = new int[1];
    if (processor != null) {
      processor.VerifyBlock(oldPath, newPath, flags, status);
    }
    SendStatus(requestId, status[0]);
  }

  private void HandleRemoveDirectory(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    int[] status = new int[1];
    if (processor != null) {
      processor.ProcessIds(path, status);
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// The request's attribute block is decoded with the version agreed in HandleInit.
  /// </summary>
  private void HandleMakeDirectory(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    ICertificateStore attributes = new ICertificateStore(packet, serverProtocolVersion);
    int[] status = new int[1];
    if (processor != null) {
      processor.ProcessStoreEntries(path, attributes, status);
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// Serves setstat and fsetstat; type 10 (PacketFsetstat) tells the processor the string is a
  /// handle.
  /// </summary>
  private void HandleSetStat(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    bool isFsetstat = GetPacketType(packet) == PacketFsetstat;
    ICertificateStore attributes = new ICertificateStore(packet, serverProtocolVersion);
    int[] status = new int[1];
    if (processor != null) {
      processor.ProcessStore(path, isFsetstat, attributes, status);
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// Reads id, path, the access mask (version 5 and up only), open flags and attributes, then
  /// replies with the processor's handle or a status.
  /// </summary>
  private void HandleOpen(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string path = packet.ReadString("UTF-8");
    int desiredAccess = 0;
    // The access field exists only from version 5, so the read order depends on the agreed
    // version.
    if (serverProtocolVersion >= 5) {
      desiredAccess = packet.ReadInt32();
    }
    int flags = packet.ReadInt32();
    ICertificateStore attributes = new ICertificateStore(packet, serverProtocolVersion);
    int[] status = new int[1];
    string[] handle = new string[]{
      ""
    };
    if (processor != null) {
      processor.ProcessWindow(path, desiredAccess, flags, attributes, handle, status);
    }
    if (status[0] == 0) {
      SftpPacket reply = ProtocolUtil.CreateRequest(102);
      reply.SetInt32At(5, requestId);
      reply.WriteAsciiString(handle[0]);
      SendPacket(reply);
      return;
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// Reads id, handle, offset and length, lets the processor fill a buffer of that length, and
  /// replies with the first count bytes or a status.
  /// </summary>
  private void HandleRead(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string handle = packet.ReadAsciiString();
    long offset = packet.ReadInt64();
    int length = packet.ReadInt32();
    int[] status = new int[1];
    byte[] data = new byte[length];
    // Without a processor the count is 0 and the status stays 0, so an empty data reply is sent.
    int count = processor == null ? 0 : processor.ComputeDigest(handle, offset, length, data, status);
    if (status[0] == 0) {
      SftpPacket reply = ProtocolUtil.CreateRequest(103);
      reply.SetInt32At(5, requestId);
      reply.WriteBinaryData(data, 0, count);
      SendPacket(reply);
      return;
    }
    SendStatus(requestId, status[0]);
  }

  /// <summary>
  /// Passes the written bytes with their handle and offset to the processor and replies with its
  /// status.
  /// </summary>
  private void HandleWrite(SftpPacket packet) {
    int requestId = packet.ReadInt32();
    string handle = packet.ReadAsciiString();
    long offset = packet.ReadInt64();
    byte[] data = packet.ReadBinaryString();
    int[] status = new int[1];
    if (processor != null) {
      processor.SignBlock(handle, data, offset, status);
    }
    SendStatus(requestId, status[0]);
  }

  private void HandleExtended(SftpPacket packet) {
  }

  /// <summary>
  /// One step of a block write per dispatch pass. It returns false when it is waiting for a reply,
  /// so the dispatcher pauses briefly.
  /// </summary>
  private bool ProcessWriteBlock(ClientSession request) {
    bool completed = true;
    switch (request.NextRequestId) {
      // A cached handle skips the open and goes straight to writing.
      case StateNew: 
        if (request.ReadBuffer == null) {
          request.NextRequestId = PacketInit;
          goto case PacketInit;
        }
        request.NextRequestId = PacketOpen;
        goto case PacketOpen;
      case PacketInit: 
        // Unlike the file-level machines this step breaks after sending, so the reply is looked at
        // on the next pass.
        SftpPacket openPacket = ProtocolUtil.BuildOpenRequestFull(request.Username, request.Password, request.Handle, request.AccessTime, protocolVersion, defaultPermissions, PacketVersion, windowsPaths, "\\", GetConnection().GetCharset());
        int openId = SendPacket(openPacket);
        request.AddId(openId);
        request.NextRequestId = PacketVersion;
        break;
      case PacketVersion: 
        if (request.PendingCount() == 0) {
          completed = false;
          break;
        }
        int openResponseId = request.TakeId();
        bool opened = true;
        SftpPacket openResponse = request.Dequeue();
        try {
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
        }
        catch(EngineException openError) {
          opened = false;
          // ReadOffset counts failed opens in a row. Each failure also drops the cached handle for
          // the path before the open is retried.
          request.ReadOffset++;
          InvalidateCachedHandle(request.Username, request.Password);
          // The sixth consecutive failure propagates out of DispatchPendingRequests to the caller;
          // WriteBlock then removes the request.
          if (request.ReadOffset > 5) {
            throw openError;
          }
        }
        if (opened) {
          request.ReadOffset = 0;
          request.ReadBuffer = openResponse.ReadBinaryString();
        }
        request.RemoveFirstId();
        request.RemoveFirstRequest();
        if (opened) {
          request.NextRequestId = PacketOpen;
        }
        else {
          request.NextRequestId = PacketInit;
        }
        if (!opened) {
          break;
        }
        // The new handle is cached under the same directory-plus-name key that CreateWriteRequest
        // looks up.
        CacheHandle(request.Username + request.Password, false, request.ReadBuffer);
        break;
      case PacketOpen: 
        // At most 5 writes are kept in flight. FileSize counts bytes already taken from the
        // caller's data and Gid is the total to write.
        while (request.IdCount() < 5 && request.FileSize < request.Gid) {
          try {
            // Each chunk is the smaller of bufferSize and what remains. For 100,000 bytes with a
            // 32768-byte buffer this gives 32768, 32768, 32768 and 1696.
            int chunkSize = request.Gid - (int)request.FileSize > bufferSize ? bufferSize : request.Gid - (int)request.FileSize;
            SftpPacket writePacket = ProtocolUtil.BuildWriteRequest(request.ReadBuffer, request.AccessTime, request.WriteBuffer, (int)request.FileSize, chunkSize, defaultPermissions, encodingBytes, newlineBytes);
            int writeId = SendPacket(writePacket);
            request.AccessTime += chunkSize;
            request.FileSize += chunkSize;
            request.AddId(writeId);
          }
          catch(System.IO.IOException) {
          }
        }
        request.NextRequestId = PacketClose;
        break;
      case PacketClose: 
        if (request.PendingCount() == 0) {
          completed = false;
          break;
        }
        int writeResponseId = request.TakeId();
        if (writeResponseId < request.Dequeue().GetInt32At(1)) {
          completed = false;
          break;
        }
        SftpPacket writeResponse = request.Dequeue();
        CheckResponse(writeResponse, 101, 0, writeResponseId, "Write remote file");
        request.RemoveFirstId();
        request.RemoveFirstRequest();
        // Once no writes are outstanding, the request completes when all data has been sent;
        // otherwise another batch goes out.
        if (request.IdCount() == 0) {
          if (request.FileSize == request.Gid) {
            request.NextRequestId = StateCompleted;
            RemoveRequest(request);
          }
          else {
            request.NextRequestId = PacketOpen;
          }
        }
        break;
    }
    return completed;
  }

  /// <summary>
  /// One step of a block read per dispatch pass; like ProcessWriteBlock it returns false while
  /// waiting and retries a failed open up to five times.
  /// </summary>
  private bool ProcessReadBlock(ClientSession request) {
    bool completed = true;
    switch (request.NextRequestId) {
      case StateNew: 
        if (request.ReadBuffer == null) {
          request.NextRequestId = PacketInit;
          goto case PacketInit;
        }
        request.NextRequestId = PacketOpen;
        goto case PacketOpen;
      case PacketInit: 
        SftpPacket openPacket = ProtocolUtil.BuildOpenRequest(request.Username, request.Password, request.Handle, request.AccessTime, protocolVersion, defaultPermissions, overwriteExisting, windowsPaths, "\\", GetConnection().GetCharset());
        int openId = SendPacket(openPacket);
        request.AddId(openId);
        request.NextRequestId = PacketVersion;
        break;
      case PacketVersion: 
        if (request.PendingCount() == 0) {
          completed = false;
          break;
        }
        int openResponseId = request.TakeId();
        bool opened = true;
        SftpPacket openResponse = request.Dequeue();
        try {
          CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
        }
        catch(EngineException openError) {
          opened = false;
          InvalidateCachedHandle(request.Username, request.Password);
          request.ReadOffset++;
          if (request.ReadOffset > 5) {
            throw openError;
          }
        }
        if (opened) {
          request.ReadOffset = 0;
          request.ReadBuffer = openResponse.ReadBinaryString();
        }
        request.RemoveFirstId();
        request.RemoveFirstRequest();
        if (opened) {
          request.NextRequestId = PacketOpen;
        }
        else {
          request.NextRequestId = PacketInit;
        }
        if (!opened) {
          break;
        }
        CacheHandle(request.Username + request.Password, true, request.ReadBuffer);
        break;
      case PacketOpen: 
        // ModifiedTime keeps the starting offset and AccessTime the next offset to request, so
        // their difference is what has been requested so far.
        while (request.IdCount() < 5 && request.AccessTime - request.ModifiedTime < request.Gid) {
          // Each read is the smaller of bufferSize and the rest of the block. For offset 1000,
          // length 50,000 and 32768-byte chunks, reads go out at 1000 for 32768 bytes and at 33768
          // for 17232.
          int chunkSize = (int)(bufferSize < request.Gid + request.ModifiedTime - request.AccessTime ? bufferSize : request.Gid + request.ModifiedTime - request.AccessTime);
          SftpPacket readPacket = ProtocolUtil.BuildReadRequest(request.ReadBuffer, request.AccessTime, chunkSize);
          int readId = SendPacket(readPacket);
          request.AccessTime += chunkSize;
          request.AddId(readId);
        }
        request.NextRequestId = PacketClose;
        break;
      case PacketClose: 
        if (request.PendingCount() == 0) {
          completed = false;
          break;
        }
        int readResponseId = request.TakeId();
        if (readResponseId < request.Dequeue().GetInt32At(1)) {
          completed = false;
          break;
        }
        SftpPacket readResponse = request.Dequeue();
        CheckResponse(readResponse, 103, PacketInit, readResponseId, "Read remote file");
        // A data reply is copied into the caller's buffer at Uid; an end of file status adds no
        // bytes.
        if (readResponse.GetByteAt(0) == 103) {
          int dataLength = readResponse.ReadInt32();
          readResponse.ReadBytes(request.WriteBuffer, request.Uid, dataLength);
          request.Uid += dataLength;
        }
        request.RemoveFirstRequest();
        request.RemoveFirstId();
        if (request.IdCount() == 0) {
          // Completes when the full length arrived, or when everything was requested and all
          // replies came back. After an end of file Uid can therefore be short, and ReadBlock
          // returns that short count.
          if (request.Uid == request.Gid || request.AccessTime - request.ModifiedTime == request.Gid) {
            request.NextRequestId = StateCompleted;
            RemoveRequest(request);
          }
          else {
            request.NextRequestId = PacketOpen;
          }
        }
        break;
    }
    return completed;
  }

  /// <summary>
  /// Adds a trailing "/" unless the path is empty or already ends in one: "dir" becomes "dir/".
  /// </summary>
  private string AppendSlash(string path) {
    if (!StringUtil.IsNullOrEmpty(path) && !path.EndsWith("/", StringComparison.Ordinal)) {
      return path + "/";
    }
    return path;
  }

  /// <summary>
  /// Asks the server for the absolute form of path and blocks until it answers; failures propagate
  /// from WaitForRequest.
  /// </summary>
  private string CanonicalizePath(string path) {
    ClientSession request = StartRequest(22);
    request.Username = path;
    WaitForRequest(request);
    return request.Username;
  }

  /// <summary>
  /// Sends realpath and stores the returned absolute path, always ending in a separator, back in
  /// Username.
  /// </summary>
  private void ProcessCanonicalize(ClientSession request) {
    try {
      switch (request.NextRequestId) {
        case StateNew: 
          SftpPacket realpathPacket = ProtocolUtil.CreateRequest((byte)16);
          realpathPacket.WriteString(request.Username, GetConnection().GetCharset());
          // The control byte is appended only for values 2 and 3; realpathControl defaults to 1,
          // so normally it is absent.
          if (request.Retries == OpenFlagWrite || request.Retries == (byte)PacketOpen) {
            realpathPacket.WriteByte((byte)request.Retries);
          }
          int realpathId = SendPacket(realpathPacket);
          request.AddId(realpathId);
          request.NextRequestId = PacketVersion;
          goto case PacketVersion;
        case PacketVersion: 
          if (request.PendingCount() == 0) {
            GetConnection().DoEvents();
            break;
          }
          int responseId = request.TakeId();
          SftpPacket response = request.Dequeue();
          CheckResponse(response, 104, StatusNoSuchFile, responseId, "Canonicalize path");
          request.RemoveFirstId();
          request.RemoveFirstRequest();
          // A status 2 reply passes the check and is then raised as error 1106, naming the path
          // that does not exist.
          if (response.GetInt32At(5) == StatusNoSuchFile) {
            string message = "Cannot resolve path \"" + request.Username + "\": path does not exist.";
            throw new EngineException(1106, message);
          }
          // Skips the entry count; the resolved path is the first name in the reply.
          response.ReadInt32();
          request.Username = response.ReadString(GetConnection().GetCharset());
          // Ensures a trailing separator, so "." might resolve to "/home/user/", and later joins
          // can append names directly.
          if (!request.Username.EndsWith(PathConstants.Separator, StringComparison.Ordinal)) {
            request.Username = request.Username + PathConstants.Separator;
          }
          request.NextRequestId = StateFailed;
          break;
      }
    }
    catch(Exception ex) {
      if (ex is EngineException) {
        request.LastError = (EngineException)ex;
      }
      else {
        request.LastError = new EngineException(ex);
      }
      this.callbacks.OnSegmentOpen(request.Label, request.LastError.GetCode(), request.LastError.GetMessage(), request.RemotePath, request.Password);
      request.NextRequestId = StateFailed;
    }
    if (request.NextRequestId == StateFailed) {
      request.NextRequestId = StateCompleted;
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Retires a background handle close once its reply is queued. A failure status throws out of
  /// DispatchPendingRequests to whoever was pumping it.
  /// </summary>
  private void ProcessHandleCloseResponse(ClientSession request) {
    if (request.NextRequestId == PacketVersion && request.PendingCount() != 0) {
      SftpPacket response = request.Dequeue();
      CheckResponse(response, 101, 0, request.TakeId(), "Close file handle");
      request.RemoveFirstId();
      request.RemoveFirstRequest();
      RemoveRequest(request);
    }
  }

  /// <summary>
  /// Builds the request that copies the local file's times onto the remote file. If reading the
  /// local file fails, the error is reported as 1100 and the packet built so far, possibly null, is
  /// returned.
  /// </summary>
  private SftpPacket BuildSetTimesRequest(ClientSession request) {
    SftpPacket packet = null;
    try {
      // From version 4 the times are set through the handle; below that, setstat is used with the
      // path joined from the working directory and file name.
      if (protocolVersion >= 4) {
        packet = ProtocolUtil.CreateRequest(PacketFsetstat);
        packet.WriteBinaryString(request.ReadBuffer);
      }
      else {
        string path = ProtocolUtil.CombineRemotePath(windowsPaths, remoteWorkingDirectory, request.Password);
        packet = ProtocolUtil.CreateRequest((byte)9);
        packet.WriteString(path, GetConnection().GetCharset());
      }
      ICertificateStore attributes = new ICertificateStore();
      FilePath localFile = new FilePath(request.RemotePath);
      // The flag value 0x38 is written together with the three local times.
      attributes.SetFlags(0x38);
      attributes.SetModifiedTime(localFile.GetLastModified());
      attributes.SetAccessTime(localFile.GetLastAccess());
      attributes.SetCreationTime(localFile.GetCreationTime());
      attributes.WriteTo(packet, protocolVersion);
    }
    catch(Exception ex) {
      callbacks.OnProtocolError(1100, "Failed to set remote file times. (" + EngineException.Describe(ex) + ")");
    }
    return packet;
  }

  /// <summary>
  /// Applies each remote time that is positive to the local file. A failure on one is reported as
  /// 1100 but does not stop the others.
  /// </summary>
  private void SetLocalFileTimes(string path, long modified, long accessed, long created) {
    FilePath localFile = new FilePath(path);
    if (modified > 0L) {
      try {
        localFile.SetLastModified(modified);
      }
      catch(Exception) {
        callbacks.OnProtocolError(1100, "Failed to set last modified time. (file: " + path + ")");
      }
    }
    if (accessed > 0L) {
      try {
        localFile.SetLastAccess(accessed);
      }
      catch(Exception) {
        callbacks.OnProtocolError(1100, "Failed to set last accessed time. (file: " + path + ")");
      }
    }
    if (created > 0L) {
      try {
        localFile.SetCreationTime(created);
      }
      catch(Exception) {
        callbacks.OnProtocolError(1100, "Failed to set creation time. (file: " + path + ")");
      }
    }
  }

  /// <summary>
  /// Fills in the packet's length and, on the client side, its request id, then sends it and
  /// returns the id. Init packets and all server replies return 0.
  /// </summary>
  private int SendPacket(SftpPacket packet) {
    int requestId;
    int result;
    lock(this.syncRoot) {
      // Blocks, pumping events, until the connection can accept another packet.
      while (!GetConnection().CanSendPacket()) {
        if (GetConnection() != null) {
          GetConnection().DoEvents();
        }
      }
    }
    requestId = 0;
    try {
      // The length field excludes its own 4 bytes.
      packet.SetInt32At(0, packet.GetLength() - 4);
      // The init packet (type 1) carries the version where other requests carry an id, so it is
      // not numbered. The answering side keeps the id its replies already copied from the request.
      if (isClient && packet.GetByteAt(4) != 1) {
        this.lastRequestId = this.lastRequestId + 1;
        requestId = this.lastRequestId;
        packet.SetInt32At(5, requestId);
      }
      SendData(packet.GetBuffer(), 0, packet.GetLength());
      result = requestId;
    }
    finally {
      // Runs even when sending fails: the client side logs the packet through its connection, and
      // the answering side passes it to the processor.
      if (isClient) {
        if (GetConnection() is SshSession) {
          ((SshSession)GetConnection()).LogPacket(packet, true);
        }
        else {
          ((SftpSession2)GetConnection()).LogPacket(packet, true);
        }
      }
      else if (processor != null) {
        processor.ApplyProfile(packet, true);
      }
      // Wakes any caller waiting on the lock in DispatchPendingRequests so it can look for new
      // work.
      lock(this.syncRoot) {
        HashtableHelper.NotifyAll(syncRoot);
      }
    }
    return result;
  }

  /// <summary>
  /// Validates a reply and leaves its read position after the type and id, or after the status code
  /// for status replies, so callers can read the payload next. The id must match expectedId. A
  /// status reply may carry only 0 or expectedStatus, and any other reply must have expectedType.
  /// </summary>
  private void CheckResponse(SftpPacket response, int expectedType, int expectedStatus, int expectedId, string operation) {
    response.Reset();
    int type = response.ReadByte();
    try {
      // A version reply (type 2) carries no id, which is why InitializeSftp can check its reply
      // against id 0.
      if (type != 2) {
        int id = response.ReadInt32();
        if (id != expectedId) {
          string idMessage = operation + " failed: received invalid response from server (expected response id " + expectedId + "; received " + id + ").";
          throw new EngineException(1105, idMessage);
        }
      }
      // -1 would skip both the status and the type checks.
      if (expectedStatus != -1) {
        if (type == 101) {
          int status = response.ReadInt32();
          // A failed status becomes error 1103. With a status of 3 and the text "Permission
          // denied", a delete fails with "File delete failed [3]: Permission denied."
          if (status != 0 && status != expectedStatus) {
            string description = null;
            // Servers above version 2 send their own description; for older ones the text comes
            // from DescribeStatus.
            if (protocolVersion > 2) {
              description = response.ReadString(GetConnection().GetCharset());
            }
            else {
              description = ProtocolUtil.DescribeStatus(status);
            }
            string statusMessage = operation + " failed [" + status + "]";
            if (description != null && description.Length > 0) {
              statusMessage = statusMessage + ": " + description;
            }
            // Messages always end with a period, whether or not the server's text had one.
            if (!statusMessage.EndsWith(".", StringComparison.Ordinal)) {
              statusMessage += ".";
            }
            throw new EngineException(1103, statusMessage);
          }
        }
        else if (type != expectedType) {
          // A reply of the wrong kind is a protocol error 1105 and reports both the expected and
          // the received type.
          string typeMessage = operation + " failed: received invalid response from server (expected response type " + expectedType + "; received " + type + ").";
          throw new EngineException(1105, typeMessage);
        }
      }
      // Before returning, waits for the channel's send window to open again, so the caller's next
      // packet has room.
      while (this.GetWindowSize() <= 0L) {
        if (this.GetConnection() != null) {
          this.GetConnection().DoEvents();
        }
      }
    }
    finally {
      if (isClient) {
        if (GetConnection() is SshSession) {
          ((SshSession)GetConnection()).LogPacket(response, false);
        }
        else {
          ((SftpSession2)GetConnection()).LogPacket(response, false);
        }
      }
      else if (processor != null) {
        processor.ApplyProfile(response, false);
      }
    }
  }

  /// <summary>
  /// Takes the connected session as lock owner and callback target. It resets all queues, runs the
  /// protocol handshake and resolves the starting directory.
  /// </summary>
  public override void OnConnected(SshSession session) {
    base.OnConnected(session);
    this.callbacks = session;
    this.syncRoot = session.SyncRoot;
    // Paths in every request are encoded with the charset set here unless it is changed later.
    session.SetCharset("UTF-8");
    activeRequests.Clear();
    receivedPackets.Clear();
    handleCache.Clear();
    // The handshake must finish before CanonicalizePath, which sends numbered requests.
    InitializeSftp(session);
    if (this.canonicalizePaths) {
      try {
        this.remoteWorkingDirectory = CanonicalizePath(AppendSlash(this.remoteWorkingDirectory));
      }
      catch(EngineException ex) {
        // Keeps the original error code but adds which starting path could not be resolved.
        string message = "Could not resolve initial remote path \"" + this.remoteWorkingDirectory + "\": " + ex.GetMessage();
        throw new EngineException(ex.GetCode(), message);
      }
    }
  }

  /// <summary>
  /// Creates a request of the given kind, copies the current settings into it, and makes it visible
  /// to the dispatcher.
  /// </summary>
  public ClientSession StartRequest(int type) {
    ClientSession request = new ClientSession();
    request.Handle = type;
    InitializeRequest(request);
    AddRequest(request);
    return request;
  }

  /// <summary>
  /// Blocks by pumping DispatchPendingRequests until the request completes. It throws if the
  /// channel closes, the connection drops, or the request ended with an error.
  /// </summary>
  public void WaitForRequest(ClientSession request) {
    // Clearing the label tells the Process methods this caller is blocking, so they skip the
    // labeled completion callbacks.
    request.Label = "";
    try {
      while (request.NextRequestId != (byte)StateCompleted) {
        if (IsClosed()) {
          throw new EngineException("Channel is closed.");
        }
        if (!GetConnection().IsConnected()) {
          throw new EngineException("Connection disconnected.");
        }
        DispatchPendingRequests();
      }
    }
    catch(EngineException ex) {
      RemoveRequest(request);
      throw ex;
    }
    // An error stored in the request is thrown only after the state machine has finished.
    if (request.LastError != null) {
      RemoveRequest(request);
      throw request.LastError;
    }
  }

  /// <summary>
  /// Copies settings into fields named for other uses. Username holds the remote directory,
  /// Password the file name and RemotePath the local file path. IsReadOnly holds windowsPaths,
  /// UseEncryption overwriteExisting, SessionId defaultPermissions, Host the file-name filter and
  /// Share the time zone. Settings changed later do not reach requests already started.
  /// </summary>
  public void InitializeRequest(ClientSession request) {
    request.IsConnected = enableReadAhead;
    request.Verbose = matchCaseSensitive;
    request.UseEncryption = overwriteExisting;
    request.SupportsLocking = preserveTimestamps;
    request.IsReadOnly = windowsPaths;
    request.SupportsSymlinks = useLstat;
    request.RetryCount = maxProtocolVersion;
    request.MaxPacketSize = bufferSize;
    request.Timeout = maxPendingRequests;
    request.ServerVersion = parallelRequests;
    request.SessionId = defaultPermissions;
    request.Position = maxDownloadBytes;
    request.Host = fileNameFilter;
    request.Share = timeZoneName;
    request.RemotePath = localFilePath;
    request.Length = startOffset;
    request.Retries = realpathControl;
    request.Username = remoteWorkingDirectory;
    request.Password = remoteFileName;
    request.Inbound = downloadStream;
    request.Outbound = uploadStream;
    request.SessionKey = encodingBytes;
    request.ServerNonce = newlineBytes;
    request.NextRequestId = StateNew;
    // The label is taken from the callbacks' current state and is what the asynchronous methods
    // return to their callers.
    request.Label = this.callbacks.GetCurrentState();
  }

  /// <summary>
  /// Opens the channel and agrees the protocol version with the server. The exec command replaces
  /// the sftp subsystem when set, and a shell is requested if that request fails.
  /// </summary>
  protected internal void InitializeSftp(SshClient client) {
    client.RegisterChannel(this, null);
    try {
      if (!StringUtil.IsNullOrEmpty(execCommand))
      {
        client.RequestServiceChannel(this, "exec", execCommand);
      }
      else
      {
        client.RequestServiceChannel(this, "subsystem", "sftp");
      }
    }
    catch(EngineException) {
      client.Log("Request for sftp subsystem failed; attempting fallback.");
      client.RequestServiceChannel(this, "shell", null);
    }

    // The init packet carries the highest version this session accepts, in the slot where other
    // requests carry an id.
    SftpPacket pack = ProtocolUtil.CreateRequest(OpenFlagRead);
    pack.WriteInt32(maxProtocolVersion);

    int requestId = SendPacket(pack);

    // Waits for the first reply by pumping events; nothing else is sent before the version reply
    // arrives.
    while (GetPacketCount() == 0) {
      client.DoEvents();
    }
    SftpPacket response = PeekPacket();
    RemoveFirstPacket();

    // Only a version reply is accepted, and since it has no id, the 0 returned for the unnumbered
    // init packet is enough.
    CheckResponse(response, 2, 0, requestId, "FXP initialization");

    protocolVersion = response.ReadInt32();
    // The agreed version never exceeds maxProtocolVersion: a server answering 6 against a maximum
    // of 3 gives 3.
    protocolVersion = Math.Min(maxProtocolVersion, protocolVersion);

    // Above version 3 the reply may list extensions as name and value pairs; a "newline" entry
    // replaces newlineBytes and ends the scan.
    if(protocolVersion > 3){
      while(response.GetPosition() < response.GetLength()){
        string key = response.ReadAsciiString();
        string val = response.ReadAsciiString();
        
        if(key.Equals("newline")) {
          newlineBytes = StringUtil.GetBytes(val);
          break;
        }
      }
    }
    client.Log("Negotiated SFTP protocol draft version: " + protocolVersion);
    
    // Marks the handshake done; requests started before this point would be sent against an
    // unknown version.
    Initialized = true;
  }
}
}
