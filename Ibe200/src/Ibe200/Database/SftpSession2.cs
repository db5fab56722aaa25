/*
 * Implements an SFTP client over an SSH connection in one of two modes: it either sends SFTP
 * packets itself over one "session" channel, or, when useChannel is set, passes each request to an
 * SftpSession helper built in EnsureSftpSession. In the direct mode, the public Request* methods
 * store a path and call PerformAction, which rejects a new action while another runs and
 * dispatches numbered actions to connect, file, directory, attribute, hash, space and transfer
 * code. Requests leave through SendPacket, which stamps the length and a fresh request id. Replies
 * arrive through OnChannelDataReceived, which reassembles whole packets into receivedPackets for
 * ReceiveResponse to take and check. Transfers run either one request at a time or as per-item
 * state machines with several requests in flight, and progress, errors and listings go to an
 * optional IFtpClientEvents sink. GetSetting reads and writes most tunable fields by name.
 */
namespace Ibe200.Database
{
#pragma warning disable 1591
  /// <summary>
  /// Holds the state that the action code and the reply reader share: the current action, the
  /// request id counter, the send and wait flags, and the reassembly buffers. Both sides coordinate
  /// through the _Pd object. The action code locks it, and OnChannelDataReceived passes it to
  /// HashtableHelper._ZXb after queuing a packet.
  /// </summary>
  internal class SftpSession2 :
    SshClient,
    ISegmentCallbacks
  {
    /// <summary>
    /// maxProtocolVersion starts at the value of ProtocolVersionThree. NegotiatedVersion becomes
    /// the smaller of it and the version the server reports.
    /// </summary>
    public const int ProtocolVersionOne = 1;
    public const int ProtocolVersionTwo = 2;
    public const int ProtocolVersionThree = 3;
    /// <summary>
    /// These are the comma-separated algorithm lists that CheckFileHash offers in its
    /// check-file-handle request. The list without md5 is chosen when ProcessorBase._99b is true.
    /// </summary>
    public const string AllHashAlgorithms = "sha256,sha224,sha384,sha512,sha1,md5";
    public const string HashAlgorithmsWithoutMd5 = "sha256,sha224,sha384,sha512,sha1";
    /// <summary>
    /// Equals the transferMode value at which transfers rewrite line endings between localEol and
    /// serverEol. SetTransferMode accepts only 0 or 1.
    /// </summary>
    public const int TransferModeAscii = 1;
    /// <summary>
    /// The async transfer loops use the same numbers through _nsA and _3ud: 0 start, 2 stat sent, 3
    /// ready to open, 4 open sent, 5 transferring, 6 ready to close, 7 close sent, 8 and 9 for
    /// setting remote times, 10 finished. Items whose _Mwd() is true are set to 1.
    /// </summary>
    private const int StateInitial = 0;
    private const int StateAborted = 1;
    private const int StateStatSent = 2;
    private const int StateOpenPending = 3;
    private const int StateOpenSent = 4;
    private const int StateTransferring = 5;
    private const int StateClosePending = 6;
    private const int StateCloseSent = 7;
    private const int StateSetTimesPending = 8;
    private const int StateSetTimesSent = 9;
    private const int StateFinished = 10;
    /// <summary>
    /// Size of the length field in front of every SFTP packet. lengthBuffer is allocated with four
    /// bytes, and SendPacket writes the body length at offset 0.
    /// </summary>
    private const int LengthPrefixSize = 4;
    /// <summary>
    /// Version agreed in the INIT/VERSION exchange of action 1; it is 0 until then. It gates rename
    /// (refused at 1), readlink (3 and up), and handle-based attribute setting and extension
    /// scanning (4 and up).
    /// </summary>
    public int NegotiatedVersion;
    /// <summary>
    /// Highest version offered in SSH_FXP_INIT. It is set through the ProtocolVersion setting and
    /// reset to 3 by ResetState.
    /// </summary>
    private int maxProtocolVersion = 3;
    /// <summary>
    /// 0 means binary. 1 means chunks are rewritten between localEol and serverEol when the two
    /// differ.
    /// </summary>
    private int transferMode;
    /// <summary>
    /// True while SendPacket is writing a packet; other calls to SendPacket loop on _tPC until it
    /// clears.
    /// </summary>
    private bool sending;
    /// <summary>
    /// True while SendAndReceive or ReceiveResponse waits for a reply; IsBusySending reports it
    /// together with sending.
    /// </summary>
    private bool waiting;
    /// <summary>
    /// Set by CloseSession to stop a running action. Transfer loops then move items to closing or
    /// finished, and CheckInterrupted throws. PerformAction clears it when a new action starts.
    /// </summary>
    private bool interrupted;
    /// <summary>
    /// Status code of the last SSH_FXP_STATUS reply that ReceiveResponse saw. It is reset to 0
    /// before each SendAndReceive. Callers that allow one code, such as 2 in RemotePathExists,
    /// inspect it after the call.
    /// </summary>
    private int lastStatusCode;
    private int lastResponseId;
    /// <summary>
    /// Number of the action PerformAction is running, or 0 when idle. OpenTransferItem and the
    /// transfer loops branch on it, and it is passed to ProtocolUtil.BuildOpenRequest as the open
    /// mode.
    /// </summary>
    private int currentAction;
    /// <summary>
    /// The "session" channel opened by action 1. SendPacket writes to it, and ReceiveResponse polls
    /// it with _XmC before returning.
    /// </summary>
    private SshChannel channel;
    /// <summary>
    /// When true, action 1, action 11 and SetRemotePath resolve paths on the server with
    /// SSH_FXP_REALPATH. The DisableRealPath setting reads and writes the inverse.
    /// </summary>
    private bool canonicalizePath = true;
    /// <summary>
    /// Current remote directory in direct mode; relative names are joined to it. After
    /// CanonicalizePath it ends with PathConstants._RyC.
    /// </summary>
    private string remotePath = "";
    private string remoteFile = "";
    /// <summary>
    /// Argument for the next path action: create, delete, rename target, mkdir, rmdir or change
    /// directory. PerformAction clears it afterwards unless the action was 1.
    /// </summary>
    private string pendingPath = "";
    private string localFile = "";
    private bool ignoreMaskCase = true;
    /// <summary>
    /// Set by SetLocalInputStream. When present, both download paths write into it instead of
    /// opening localFile, and ResetState calls _lH on it and drops it.
    /// </summary>
    private Core.StreamHelper downloadStream;
    /// <summary>
    /// Set by SetLocalUploadStream. When present, the single-transfer upload paths read from it
    /// instead of opening localFile.
    /// </summary>
    private Core.StreamHelper uploadStream;
    /// <summary>
    /// Holds complete incoming packets, without their length field, placed by
    /// ProtocolUtil.InsertSorted in OnChannelDataReceived. ReceiveResponse always takes the one at
    /// index 0.
    /// </summary>
    private Core.ObjectList receivedPackets = new Core.ObjectList();
    /// <summary>
    /// Offset at which the next single transfer starts. DownloadAsync, DownloadSync and UploadSync
    /// reset it to 0 during setup. UploadAsync resets it only when the open reply arrives, because
    /// the OPEN it sends later still reads it.
    /// </summary>
    private long startByte;
    /// <summary>
    /// Byte cap for downloaded data, copied into each item's _uyA. 0 or less means no cap.
    /// </summary>
    private long transferredDataLimit;
    /// <summary>
    /// Bytes asked for in each READ and read from local data for each WRITE. SetMaxFileData keeps
    /// it within 4096..131072.
    /// </summary>
    private int maxFileData;
    /// <summary>
    /// Handle of the directory opened by OpenRemoteDirectory in direct mode. There is one slot, so
    /// a second open replaces the first. CloseRemoteDirectory sets it back to ProcessorBase._RGA.
    /// </summary>
    private byte[] directoryHandle = ProcessorBase._RGA;
    /// <summary>
    /// Reassembly state for OnChannelDataReceived, made of five parts. These are the 4 length bytes
    /// collected so far, their count, the parsed packet length, the body buffer and its fill count.
    /// readState is 0 while reading the length and 1 while reading the body.
    /// </summary>
    private byte[] lengthBuffer;
    private int lengthBytesRead;
    private int packetLength;
    private byte[] packetBuffer;
    private int packetBytesRead;
    private int readState;
    /// <summary>
    /// Id of the last request sent. SendPacket increments it before stamping each non-INIT packet,
    /// and SendAndReceive expects the reply to carry that same id.
    /// </summary>
    private int requestId;
    private string fileTimeFormat = "";
    /// <summary>
    /// Attributes of remoteFile, cached by GetCachedFileAttributes and written by action 12.
    /// SetRemoteFile and a change of GetSymLinkAttrs clear the cache.
    /// </summary>
    private ICertificateStore fileAttributes;
    /// <summary>
    /// Entries accepted by AddDirectoryEntry. It is cleared at the start of each listing and by
    /// action 11.
    /// </summary>
    private Core.ObjectList directoryListing = new Core.ObjectList();
    /// <summary>
    /// Overwrite flag passed to local file creation, BuildOpenRequest and the helper session. It is
    /// written by SetPaused.
    /// </summary>
    private bool overwrite;
    private bool allowBackslash;
    /// <summary>
    /// Chooses the pipelined DownloadAsync/UploadAsync when true, and DownloadSync/UploadSync when
    /// false.
    /// </summary>
    private bool asyncTransfer = true;
    private bool preserveFileTime;
    /// <summary>
    /// Passed to each async TransferItem through _8O._oDC when the item is created.
    /// </summary>
    private int maxOutstandingPackets = 8;
    /// <summary>
    /// Line-ending bytes used in ASCII mode. serverEol is replaced by the data of the server's
    /// "newline" extension when version 4 or later is negotiated.
    /// </summary>
    private byte[] serverEol = ProcessorBase._tM;
    private byte[] localEol = ProcessorBase._2UB;
    private IFtpClientEvents events;
    /// <summary>
    /// With realTimeUpload on, an upload that reads no data keeps waiting until a DateStamper
    /// deadline built from realTimeUploadAgeLimit has passed. The deadline is renewed after each
    /// write.
    /// </summary>
    private bool realTimeUpload;
    /// <summary>
    /// When false, CheckInterrupted returns without looking at interrupted.
    /// </summary>
    private bool checkInterrupt = true;
    private int realTimeUploadAgeLimit = 1;
    /// <summary>
    /// Pending transfers stored as pairs: the remote name at an even index, followed by its local
    /// path, in the order EnqueueTransfer adds them.
    /// </summary>
    private Core.ObjectList queuedTransfers = new Core.ObjectList();
    /// <summary>
    /// Largest number of items the transfer loops keep running while they take pairs from
    /// queuedTransfers.
    /// </summary>
    private int simultaneousTransferLimit = 5;
    /// <summary>
    /// Results of the last space query, in bytes; both are 0 after any failure.
    /// </summary>
    private long freeSpace;
    private long totalSpace;
    /// <summary>
    /// Control byte appended to REALPATH requests, but only when it is 2 or 3; the default of 1
    /// adds nothing.
    /// </summary>
    private int realPathControlFlag = 1;
    /// <summary>
    /// Passed once to SftpSession.SetCacheRefreshMs when EnsureSftpSession creates the helper
    /// session.
    /// </summary>
    private int commandTimeout = 2000;
    /// <summary>
    /// Helper session used when useChannel is true and by the block read/write methods in either
    /// mode. EnsureSftpSession creates it on first need.
    /// </summary>
    private SftpSession sftpSession;
    /// <summary>
    /// When true, PerformAction keeps a failure in lastException instead of rethrowing it.
    /// </summary>
    private bool suppressErrors;
    /// <summary>
    /// Names that AddDirectoryEntry drops. It is set from the comma-separated IgnoreEntries
    /// setting.
    /// </summary>
    private string[] ignoreEntries = new string[0];
    /// <summary>
    /// When non-empty, ListDirectory splits RemoteFile and ExcludeFileMask on it into several
    /// masks.
    /// </summary>
    private string fileMaskDelimiter = "";
    private string excludeFileMask = "";
    /// <summary>
    /// If non-empty, action 1 runs this command with an "exec" request instead of asking for the
    /// "sftp" subsystem.
    /// </summary>
    private string sftpServerExec = "";
    /// <summary>
    /// When true, QueryFileAttributes is called with useLstat, so attribute queries send
    /// SSH_FXP_LSTAT rather than SSH_FXP_STAT.
    /// </summary>
    private bool getSymLinkAttrs;
    private EngineException lastException;
    /// <summary>
    /// When true, an action other than 1, 2, 11 or 26 that starts while _eFA() is false first runs
    /// action 1; otherwise it throws _9Kc.
    /// </summary>
    private bool reconnectOnDisconnect = true;
    /// <summary>
    /// Lets AppendTrailingSlash add "/" before a path is resolved.
    /// </summary>
    private bool normalizeRemotePath = true;
    /// <summary>
    /// When true, attributes come from STAT or LSTAT. When false, QueryFileAttributes scans a
    /// directory listing instead, and the async download items skip their stat step.
    /// </summary>
    private bool useFxpStat = true;
    /// <summary>
    /// True while EnsureSftpSession builds sftpSession. Other callers of EnsureSftpSession loop on
    /// _tPC until it clears, and the block methods go through EnsureSftpSession while it is set.
    /// </summary>
    private bool openingSession;
    /// <summary>
    /// Attributes of the entry ListDirectory is handling. It is non-null only while that entry is
    /// handed to AddDirectoryEntry, so the Attr* settings return values only from inside the
    /// direct-mode directory-list event.
    /// </summary>
    private ICertificateStore currentEntryAttributes;
    /// <summary>
    /// Chooses the mode: true sends requests through sftpSession, false runs PerformAction over
    /// channel.
    /// </summary>
    private bool useChannel;

    /// <summary>
    /// Keeps eventSink as the event target only when it implements IFtpClientEvents; otherwise
    /// every Notify* forwarder does nothing. ResetState then sets the defaults and allocates the
    /// reassembly buffers.
    /// </summary>
    public SftpSession2(
      object eventSink,
      object owner)
      : base(eventSink, owner)
    {
      if (eventSink is IFtpClientEvents)
        events = (IFtpClientEvents) eventSink;
      ResetState();
      _h8b(false);
    }

    /// <summary>
    /// Returns the per-connection state to its defaults and calls _lH on any attached download or
    /// upload stream, ignoring IOException, before dropping it. It also reallocates the reassembly
    /// buffers, so a new connection starts by reading a fresh length field. Fields it does not
    /// touch keep their values across OnReset, for example useChannel, sftpSession, suppressErrors,
    /// commandTimeout, excludeFileMask and sftpServerExec.
    /// </summary>
    private void ResetState()
    {
      NegotiatedVersion = 0;
      maxProtocolVersion = 3;
      transferMode = 0;
      sending = false;
      waiting = false;
      interrupted = false;
      lastStatusCode = 0;
      lastResponseId = 0;
      currentAction = 0;
      channel = null;
      canonicalizePath = true;
      remotePath = "";
      remoteFile = "";
      pendingPath = "";
      localFile = "";
      ignoreMaskCase = true;
      startByte = 0L;
      transferredDataLimit = 0L;
      maxFileData = 0;
      freeSpace = 0L;
      totalSpace = 0L;
      lengthBuffer = null;
      lengthBytesRead = 0;
      packetLength = 0;
      packetBuffer = null;
      packetBytesRead = 0;
      // Any reply still queued from the previous connection is dropped.
      receivedPackets = new Core.ObjectList();
      readState = 0;
      requestId = 0;
      directoryHandle = ProcessorBase._RGA;
      fileAttributes = null;
      fileTimeFormat = "";
      // A new list object is assigned, so a list that a caller got earlier from
      // GetDirectoryListing keeps its entries.
      directoryListing = new Core.ObjectList();
      overwrite = false;
      allowBackslash = false;
      asyncTransfer = true;
      preserveFileTime = false;
      maxOutstandingPackets = 8;
      serverEol = ProcessorBase._tM;
      localEol = ProcessorBase._2UB;
      realTimeUpload = false;
      checkInterrupt = true;
      realTimeUploadAgeLimit = 1;
      queuedTransfers = new Core.ObjectList();
      simultaneousTransferLimit = 5;
      realPathControlFlag = 1;
      ignoreEntries = new string[0];
      fileMaskDelimiter = "";
      if (downloadStream != null)
      {
        try
        {
          downloadStream._lH();
        }
        catch (System.IO.IOException)
        {
        }
        downloadStream = null;
      }
      if (uploadStream != null)
      {
        try
        {
          uploadStream._lH();
        }
        catch (System.IO.IOException)
        {
        }
        uploadStream = null;
      }
      // The buffers are allocated after the null assignments above, lengthBuffer here and
      // packetBuffer through SetMaxFileData. OnChannelDataReceived therefore has both buffers
      // after every reset.
      lengthBuffer = new byte[4];
      _hbe(true);
      _VFB(true);
      SetMaxFileData(32768 /*0x8000*/);
      _Czd("UTF-8");
    }

    /// <summary>
    /// Replaces the event target only when the new sink implements IFtpClientEvents. Otherwise the
    /// previous target stays in events, while the base class still receives the new sink.
    /// </summary>
    public override void SetEvents(
      object eventSink)
    {
      if (eventSink is IFtpClientEvents)
        events = (IFtpClientEvents) eventSink;
      base.SetEvents(eventSink);
    }

    /// <summary>
    /// Public entry to PerformAction, so it goes through the same busy and reconnect checks.
    /// </summary>
    public void RunAction(
      int action)
    {
      PerformAction(action);
    }

    public int GetCurrentAction()
    {
      return currentAction;
    }

    public void SetPendingPath(
      string path)
    {
      pendingPath = path;
    }

    public string GetPendingPath()
    {
      return pendingPath;
    }

    public Core.ObjectList GetDirectoryListing()
    {
      return directoryListing;
    }

    public bool IsIdle()
    {
      return currentAction == 0;
    }

    public void SetIgnoreMaskCase(
      bool value)
    {
      ignoreMaskCase = value;
    }

    public bool GetIgnoreMaskCase()
    {
      return ignoreMaskCase;
    }

    /// <summary>
    /// Clamps the request size to 4096..131072 and sizes packetBuffer to that size plus 256, with a
    /// minimum of 32768 bytes. For example, 1000 becomes 4096 with a 32768-byte buffer, and 200000
    /// becomes 131072 with a 131328-byte buffer.
    /// </summary>
    public void SetMaxFileData(
      int value)
    {
      maxFileData = System.Math.Max(4096 /*0x1000*/, System.Math.Min(value, 131072 /*0x020000*/));
      int count = System.Math.Max(maxFileData + 256, 32768 /*0x8000*/);
      packetBuffer = new byte[count];
    }

    public int GetMaxFileData()
    {
      return maxFileData;
    }

    /// <summary>
    /// Line endings are stored as bytes and converted to and from text by StringUtil, so the
    /// LocalEOL and ServerEOL settings pass through these four methods.
    /// </summary>
    private string GetLocalEol()
    {
      return StringUtil._X1e(localEol);
    }

    private void SetLocalEol(
      string value)
    {
      localEol = StringUtil._D3E(value);
    }

    private string GetServerEol()
    {
      return StringUtil._X1e(serverEol);
    }

    private void SetServerEol(
      string value)
    {
      serverEol = StringUtil._D3E(value);
    }

    /// <summary>
    /// Only 0 and 1 are accepted; any other value throws 202 and leaves the mode unchanged.
    /// </summary>
    public void SetTransferMode(
      int mode)
    {
      if (mode != 0 && mode != 1)
        throw new EngineException(202, "TransferMode must be either tmBinary or tmASCII.");
      transferMode = mode;
    }

    public int GetTransferMode()
    {
      return transferMode;
    }

    /// <summary>
    /// Stores the value in overwrite and forwards it to SetOverwriteExisting when a helper session
    /// exists; a session created later receives it in EnsureSftpSession.
    /// </summary>
    public void SetPaused(
      bool value)
    {
      overwrite = value;
      if (sftpSession == null)
        return;
      sftpSession.SetOverwriteExisting(value);
    }

    public bool IsPaused()
    {
      return overwrite;
    }

    public void SetLocalFile(
      string path)
    {
      localFile = path;
    }

    public string GetLocalFile()
    {
      return localFile;
    }

    /// <summary>
    /// In channel mode the name goes only to sftpSession, so remoteFile keeps its old value for the
    /// direct-mode code. In both modes the cached fileAttributes are dropped.
    /// </summary>
    public void SetRemoteFile(
      string path)
    {
      if (useChannel)
        sftpSession.SetRemoteFileName(path);
      else
        remoteFile = path;
      fileAttributes = null;
    }

    public string GetRemoteFile()
    {
      if (useChannel)
        return sftpSession.GetRemoteFileName();
      return remoteFile;
    }

    public long GetStartByte()
    {
      return startByte;
    }

    public void SetStartByte(
      long value)
    {
      startByte = value;
    }

    public long GetTransferredDataLimit()
    {
      return transferredDataLimit;
    }

    public void SetTransferredDataLimit(
      long value)
    {
      transferredDataLimit = value;
    }

    public bool GetSuppressErrors()
    {
      return suppressErrors;
    }

    public void SetSuppressErrors(
      bool value)
    {
      suppressErrors = value;
    }

    public bool GetReconnectOnDisconnect()
    {
      return reconnectOnDisconnect;
    }

    public void SetReconnectOnDisconnect(
      bool value)
    {
      reconnectOnDisconnect = value;
    }

    public bool IsUsingChannel()
    {
      return useChannel;
    }

    public void SetUseChannel(
      bool value)
    {
      useChannel = value;
    }

    /// <summary>
    /// Unlike ChangeDirectory, the path is taken as given: it is not joined to remotePath and gets
    /// no trailing slash. With canonicalizePath on, it is resolved by REALPATH at once, which sends
    /// a request over channel.
    /// </summary>
    public void SetRemotePath(
      string path)
    {
      if (useChannel)
      {
        sftpSession.ChangeDirectory(path);
      }
      else
      {
        lock (_Pd)
        {
          if (canonicalizePath)
            path = CanonicalizePath(path);
          remotePath = path;
        }
      }
    }

    /// <summary>
    /// Runs action 11 while holding _Pd; the monitor is reentrant, so PerformAction can take it
    /// again. Action 11 skips the disconnected check, so while disconnected the joined path is
    /// stored without REALPATH.
    /// </summary>
    public void ChangeDirectory(
      string path)
    {
      if (useChannel)
      {
        sftpSession.ChangeDirectory(path);
      }
      else
      {
        lock (_Pd)
        {
          SetPendingPath(path);
          PerformAction(11);
        }
      }
    }

    public string GetRemotePath()
    {
      if (useChannel)
      {
        return sftpSession.GetRemoteWorkingDirectory();
      }
      lock (_Pd)
      {
        return remotePath;
      }
    }

    public void SetCanonicalizePath(
      bool value)
    {
      canonicalizePath = value;
    }

    public bool GetCanonicalizePath()
    {
      return canonicalizePath;
    }

    public void SetLastException(
      EngineException exception)
    {
      lastException = exception;
    }

    public EngineException GetLastException()
    {
      return lastException;
    }

    public void SetCommandTimeout(
      int value)
    {
      commandTimeout = value;
    }

    public int GetCommandTimeout()
    {
      return commandTimeout;
    }

    public long GetChannelBufferedBytes()
    {
      if (sftpSession != null)
        return sftpSession.GetNextCacheExpiry();
      return 0L;
    }

    public ICertificateStore GetFileAttributes()
    {
      if (useChannel)
        return sftpSession.GetCurrentAttributes();
      return currentEntryAttributes;
    }

    /// <summary>
    /// After the base reset, ResetState clears the SFTP state, so the next connect negotiates the
    /// version again and request ids start over from 0.
    /// </summary>
    public override void OnReset()
    {
      base.OnReset();
      ResetState();
    }

    /// <summary>
    /// Runs action 2, which skips the disconnected check and has no case of its own in the switch
    /// of PerformAction.
    /// </summary>
    public void RequestReconnect()
    {
      PerformAction(2);
    }

    /// <summary>
    /// Runs action 5. PerformAction hands actions 4 and 5 to UploadAsync or UploadSync, which read
    /// local data and write it to the server. Under action 5, when the remote file exists, the
    /// write offset is set to that file's size.
    /// </summary>
    public void RequestDownload()
    {
      PerformAction(5);
    }

    /// <summary>
    /// In direct mode this runs action 14, which opens the path with mode 14 through
    /// OpenTransferItem and closes the handle straight away.
    /// </summary>
    public void RequestCreateFile(
      string path)
    {
      if (useChannel)
      {
        sftpSession.SetRemoteFileName(path);
        sftpSession.OpenFileHandle(false);
      }
      else
      {
        SetPendingPath(path);
        PerformAction(14);
      }
    }

    /// <summary>
    /// In direct mode this runs action 6, an SSH_FXP_REMOVE of the path; the path is joined to
    /// remotePath when it is relative.
    /// </summary>
    public void RequestDeleteFile(
      string path)
    {
      if (useChannel)
      {
        sftpSession.SetRemoteFileName(path);
        sftpSession.DeleteFile(false);
      }
      else
      {
        SetPendingPath(path);
        PerformAction(6);
      }
    }

    /// <summary>
    /// Runs action 3, which PerformAction hands to DownloadAsync or DownloadSync. Those read
    /// remoteFile from the server and write it to localFile, or to the stream given to
    /// SetLocalInputStream.
    /// </summary>
    public void RequestUpload()
    {
      PerformAction(3);
    }

    /// <summary>
    /// Reads through the helper session in either mode. The session is created first when none
    /// exists or one is being opened; in the second case EnsureSftpSession waits for that open to
    /// finish.
    /// </summary>
    public int ReadRemoteFileChunk(
      string directory,
      string fileName,
      long offset,
      int length,
      byte[] buffer)
    {
      if (sftpSession == null || openingSession)
        EnsureSftpSession();
      return sftpSession.ReadBlock(directory, fileName, offset, length, buffer);
    }

    public void ForgetRemoteFile(
      string path)
    {
      if (sftpSession == null)
        return;
      sftpSession.RemoveCachedHandle(path);
    }

    /// <summary>
    /// Action 0 is handled before the busy check, so it can be issued while another action runs; it
    /// goes straight to CloseSession.
    /// </summary>
    public override void RequestClose()
    {
      PerformAction(0);
    }

    /// <summary>
    /// In direct mode this runs action 8, ListDirectory over remotePath.
    /// </summary>
    public void RequestListDirectory()
    {
      if (useChannel)
        sftpSession.OpenDirectory(false);
      else
        PerformAction(8);
    }

    /// <summary>
    /// In channel mode any earlier helper session is dropped, a new one is created at once, and its
    /// working directory is set through ChangeDirectory(""). In direct mode, action 1 opens the
    /// channel and negotiates the version instead.
    /// </summary>
    protected internal override void OnConnected()
    {
      if (useChannel)
      {
        base.OnConnected();
        _1VE();
        sftpSession = null;
        EnsureSftpSession();
        sftpSession.ChangeDirectory("");
      }
      else
        PerformAction(1);
    }

    /// <summary>
    /// Runs action 26, which skips the disconnected check and calls base.Logoff.
    /// </summary>
    public override void Logoff()
    {
      PerformAction(26);
    }

    /// <summary>
    /// In direct mode this runs action 9, which creates every missing directory along the path,
    /// segment by segment.
    /// </summary>
    public void RequestMakeDirectory(
      string path)
    {
      if (useChannel)
        sftpSession.CreateDirectory(path, false);
      else
      {
        SetPendingPath(path);
        PerformAction(9);
      }
    }

    public void RequestRemoveDirectory(
      string path)
    {
      if (useChannel)
        sftpSession.RemoveDirectory(path, false);
      else
      {
        SetPendingPath(path);
        PerformAction(10);
      }
    }

    /// <summary>
    /// In direct mode the source is remoteFile inside remotePath, and newName becomes the target
    /// (action 7).
    /// </summary>
    public void RequestRenameFile(
      string newName)
    {
      if (useChannel)
        sftpSession.RenameFile(newName, false);
      else
      {
        SetPendingPath(newName);
        PerformAction(7);
      }
    }

    public void SetLocalInputStream(
      Core.StreamHelper stream)
    {
      downloadStream = stream;
    }

    /// <summary>
    /// Runs action 4, which shares the upload paths with action 5. Action 4 opens without a stat,
    /// starts at startByte and counts startByte as already transferred.
    /// </summary>
    public void RequestResumeUpload()
    {
      PerformAction(4);
    }

    public void WriteChannelChunk(
      string directory,
      string fileName,
      long offset,
      int length,
      byte[] buffer)
    {
      if (sftpSession == null || openingSession)
        EnsureSftpSession();
      sftpSession.WriteBlock(directory, fileName, offset, length, buffer);
    }

    public void SetLocalUploadStream(
      Core.StreamHelper stream)
    {
      uploadStream = stream;
    }

    /// <summary>
    /// Requires fileAttributes to be set first, for example through SetCachedFileAttributes. In
    /// direct mode, action 12 throws 1100 when it is null.
    /// </summary>
    public void RequestSetFileProperties()
    {
      if (useChannel)
        sftpSession.SetAttributes(fileAttributes, false);
      else
        RunAction(12);
    }

    /// <summary>
    /// Adds the pair with the remote name first, because the transfer loops take the front two
    /// entries as remote then local. For example, after EnqueueTransfer("C:\\in\\a.txt", "a.txt")
    /// the list ends with "a.txt", "C:\\in\\a.txt".
    /// </summary>
    public void EnqueueTransfer(
      string localPath,
      string remoteName)
    {
      lock (_Pd)
      {
        queuedTransfers.Add((object) remoteName);
        queuedTransfers.Add((object) localPath);
      }
    }

    /// <summary>
    /// Drops only pending pairs; items already taken by a transfer loop keep running.
    /// </summary>
    public void ClearQueuedTransfers()
    {
      lock (_Pd)
        queuedTransfers.Clear();
    }

    /// <summary>
    /// Sends requests the helper session has queued; PerformAction does the same after every
    /// action.
    /// </summary>
    public void FlushChannelOutput()
    {
      if (sftpSession == null)
        return;
      sftpSession.DispatchPendingRequests();
    }

    /// <summary>
    /// Reads and writes named settings through one entry point. _Kxc picks the name; when _ahB() is
    /// true the call is a read and returns the value as text, otherwise the value is stored and ""
    /// returned. Some names only read, such as NegotiatedProtocolVersion, FreeSpace, TotalSpace and
    /// the Attr* names. Some only run a command: ReadLink and SendSFTPPacket on a write,
    /// CheckFileHash and GetSpaceInfo on a read. Unknown names, and known names used in the other
    /// direction, fall through to base.GetSetting.
    /// </summary>
    protected internal override string GetSetting(
      ConfigItem setting)
    {
      if (setting._Kxc("FileTimeFormat"))
      {
        if (setting._ahB())
          return fileTimeFormat;
        fileTimeFormat = setting._eb();
      }
      else if (setting._Kxc("TransferMode"))
      {
        if (setting._ahB())
          return GetTransferMode() + "";
        SetTransferMode(setting._6iD());
      }
      else if (setting._Kxc("DisableRealPath"))
      {
        // DisableRealPath is the inverse of canonicalizePath: reading returns !canonicalizePath,
        // and writing true turns REALPATH resolution off.
        if (setting._ahB())
          return (!GetCanonicalizePath()).ToString() + "";
        SetCanonicalizePath(!setting._wBB());
      }
      else if (setting._Kxc("MaxFileData"))
      {
        if (setting._ahB())
          return GetMaxFileData() + "";
        // Goes through SetMaxFileData, so out-of-range values are clamped and packetBuffer is
        // resized.
        SetMaxFileData(setting._6iD());
      }
      else if (setting._Kxc("ProtocolVersion"))
      {
        if (setting._ahB())
          return maxProtocolVersion + "";
        // Stored without a range check; it takes effect at the next INIT.
        maxProtocolVersion = setting._6iD();
      }
      else if (setting._Kxc("IgnoreFileMaskCasing"))
      {
        if (setting._ahB())
          return GetIgnoreMaskCase().ToString() + "";
        SetIgnoreMaskCase(setting._wBB());
      }
      else if (setting._Kxc("StartByte"))
      {
        if (setting._ahB())
          return GetStartByte() + "";
        SetStartByte(setting._uWd());
      }
      else if (setting._Kxc("TransferredDataLimit"))
      {
        if (setting._ahB())
          return GetTransferredDataLimit() + "";
        SetTransferredDataLimit(setting._uWd());
      }
      else if (setting._Kxc("ResetRemotePath"))
      {
        if (setting._ahB())
          return remotePath;
        // ResetRemotePath stores the value as given, with no REALPATH and no trailing slash.
        ResetRemotePath(setting._eb());
      }
      else if (setting._Kxc("LocalEOL"))
      {
        if (setting._ahB())
          return GetLocalEol() + "";
        SetLocalEol(setting._eb());
      }
      else if (setting._Kxc("ServerEOL"))
      {
        if (setting._ahB())
          return GetServerEol() + "";
        SetServerEol(setting._eb());
      }
      else if (setting._Kxc("RealTimeUpload"))
      {
        if (setting._ahB())
          return realTimeUpload.ToString() + "";
        realTimeUpload = setting._wBB();
      }
      else if (setting._Kxc("CheckInterrupt"))
      {
        if (setting._ahB())
          return checkInterrupt.ToString() + "";
        checkInterrupt = setting._wBB();
      }
      else if (setting._Kxc("RealTimeUploadAgeLimit"))
      {
        if (setting._ahB())
          return realTimeUploadAgeLimit + "";
        realTimeUploadAgeLimit = setting._6iD();
      }
      else if (setting._Kxc("IgnoreEntries"))
      {
        if (setting._ahB())
          return StringUtil._E5c(ignoreEntries, ",");
        // Split on commas; AddDirectoryEntry lowercases each value before comparing.
        ignoreEntries = StringUtil._lqD(setting._eb(), ",", true, false);
      }
      else if (setting._Kxc("SimultaneousTransferLimit"))
      {
        if (setting._ahB())
          return simultaneousTransferLimit + "";
        simultaneousTransferLimit = setting._6iD();
      }
      else
      {
        // A write to this name matches none of the names below and ends in base.GetSetting.
        if (setting._Kxc("NegotiatedProtocolVersion") && setting._ahB())
          return NegotiatedVersion + "";
        if (setting._Kxc("RealPathControlFlag"))
        {
          if (setting._ahB())
            return realPathControlFlag + "";
          realPathControlFlag = setting._6iD();
        }
        else if (setting._Kxc("AllowBackslashInName"))
        {
          if (setting._ahB())
            return allowBackslash.ToString() + "";
          allowBackslash = setting._wBB();
        }
        else
        {
          // For ReadLink and SendSFTPPacket the written value is the input, and the result of the
          // request is returned instead of "".
          if (setting._Kxc("ReadLink") && !setting._ahB())
            return ReadLink(setting._eb());
          if (setting._Kxc("SendSFTPPacket") && !setting._ahB())
            return SendRawPacket(setting._eb());
          if (setting._Kxc("AsyncTransfer"))
          {
            if (setting._ahB())
              return asyncTransfer.ToString() + "";
            asyncTransfer = setting._wBB();
          }
          else if (setting._Kxc("PreserveFileTime"))
          {
            if (setting._ahB())
              return preserveFileTime.ToString() + "";
            preserveFileTime = setting._wBB();
          }
          else if (setting._Kxc("MaxOutstandingPackets"))
          {
            if (setting._ahB())
              return maxOutstandingPackets + "";
            maxOutstandingPackets = setting._6iD();
          }
          else if (setting._Kxc("FileMaskDelimiter"))
          {
            if (setting._ahB())
              return fileMaskDelimiter;
            fileMaskDelimiter = setting._nGB();
          }
          else if (setting._Kxc("ExcludeFileMask"))
          {
            if (setting._ahB())
              return excludeFileMask;
            excludeFileMask = setting._nGB();
          }
          else
          {
            // Reading CheckFileHash runs action 15. A mismatch reaches the caller as an exception
            // from PerformAction, unless suppressErrors is set. In that case "True" is still
            // returned and the error is only in GetLastException.
            if (setting._Kxc("CheckFileHash") && setting._ahB())
            {
              PerformAction(15);
              return "True";
            }
            if (setting._Kxc("FreeSpace") && setting._ahB())
              return freeSpace + "";
            if (setting._Kxc("TotalSpace") && setting._ahB())
              return totalSpace + "";
            // Channel mode copies the values from the helper session; direct mode runs action 16.
            // This read returns "", and the numbers are then read through FreeSpace and
            // TotalSpace.
            if (setting._Kxc("GetSpaceInfo") && setting._ahB())
            {
              if (useChannel)
              {
                sftpSession.GetFileSystemInfo(false);
                freeSpace = sftpSession.GetAvailableSpace();
                totalSpace = sftpSession.GetTotalSpace();
              }
              else
                PerformAction(16);
            }
            else if (setting._Kxc("GetSymLinkAttrs"))
            {
              if (setting._ahB())
                return getSymLinkAttrs.ToString() + "";
              // Changing the flag drops the cached fileAttributes, since the next query switches
              // between STAT and LSTAT.
              if (getSymLinkAttrs != setting._wBB())
              {
                getSymLinkAttrs = setting._wBB();
                fileAttributes = null;
              }
            }
            else if (setting._Kxc("NormalizeRemotePath"))
            {
              if (setting._ahB())
                return normalizeRemotePath.ToString() + "";
              normalizeRemotePath = setting._wBB();
            }
            else
            {
              // The Attr* reads use currentEntryAttributes, so they give values only during the
              // direct-mode directory-list event and return "" or "-1" at other times. Times are
              // formatted with fileTimeFormat and the pattern passed beside it.
              if (setting._Kxc("AttrAccessTime") && setting._ahB())
              {
                if (currentEntryAttributes != null)
                  return ProtocolUtil.FormatTimestamp(currentEntryAttributes._Cje, fileTimeFormat, "MM/dd/yyyy HH:mm:ss");
                return "";
              }
              if (setting._Kxc("AttrCreationTime") && setting._ahB())
              {
                if (currentEntryAttributes != null)
                  return ProtocolUtil.FormatTimestamp(currentEntryAttributes._O1e, fileTimeFormat, "MM/dd/yyyy HH:mm:ss");
                return "";
              }
              if (setting._Kxc("AttrFileType") && setting._ahB())
              {
                if (currentEntryAttributes == null)
                  return "-1";
                return currentEntryAttributes._njB + "";
              }
              if (setting._Kxc("AttrGroupId") && setting._ahB())
              {
                if (currentEntryAttributes != null)
                  return currentEntryAttributes._QRd;
                return "";
              }
              if (setting._Kxc("AttrLinkCount") && setting._ahB())
              {
                if (currentEntryAttributes == null)
                  return "-1";
                return currentEntryAttributes._Oac + "";
              }
              if (setting._Kxc("AttrOwnerId") && setting._ahB())
              {
                if (currentEntryAttributes != null)
                  return currentEntryAttributes._KjD;
                return "";
              }
              if (setting._Kxc("AttrPermission") && setting._ahB())
              {
                if (currentEntryAttributes == null)
                  return "-1";
                return currentEntryAttributes._vmB + "";
              }
              if (setting._Kxc("SftpServerExec"))
              {
                if (setting._ahB())
                  return sftpServerExec;
                sftpServerExec = setting._eb();
              }
              else if (setting._Kxc("UseFxpStat"))
              {
                if (setting._ahB())
                  return useFxpStat.ToString() + "";
                useFxpStat = setting._wBB();
              }
              else
                return base.GetSetting(setting);
            }
          }
        }
      }
      // Every write handled above, and the GetSpaceInfo read, ends here with an empty string.
      return "";
    }

    /// <summary>
    /// Builds one log line, in order: direction, numeric type padded to line up the names, the
    /// SSH_FXP_* name, the request id, the size and, for some types, decoded fields. INIT and
    /// VERSION carry no request id, so none is shown for them. With dumpData it appends a dump of
    /// the bytes after the length field. Outgoing packets still start with the 4-byte length field,
    /// so every read is shifted by offset 4; incoming packets were stored without it.
    /// </summary>
    public static string DescribePacket(
      SftpPacket packet,
      bool outgoing,
      bool dumpData,
      bool dumpTransferData)
    {
      Core.TextBuilder text = new Core.TextBuilder();
      text._hOb("[SFTP] ");
      text._hOb(outgoing ? "Outgoing" : "Incoming");
      text._hOb(" packet type ");
      int offset = outgoing ? 4 : 0;
      string typeName = "------";
      int packetType = packet._W6B(offset) & byte.MaxValue;
      text._hOb("(" + packetType + ")");
      // Padding example: type 5 gives "(5)  : ", type 12 gives "(12) : " and type 101 gives
      // "(101): ".
      text._hOb(packetType >= 100 ? ": " : (packetType >= 10 ? " : " : "  : "));
      switch ((byte) packetType)
      {
        case 1:
          typeName = "SSH_FXP_INIT";
          break;
        case 2:
          typeName = "SSH_FXP_VERSION";
          break;
        case 3:
          typeName = "SSH_FXP_OPEN";
          break;
        case 4:
          typeName = "SSH_FXP_CLOSE";
          break;
        case 5:
          typeName = "SSH_FXP_READ";
          break;
        case 6:
          typeName = "SSH_FXP_WRITE";
          break;
        case 7:
          typeName = "SSH_FXP_LSTAT";
          break;
        case 8:
          typeName = "SSH_FXP_FSTAT";
          break;
        case 9:
          typeName = "SSH_FXP_SETSTAT";
          break;
        case 10:
          typeName = "SSH_FXP_FSETSTAT";
          break;
        case 11:
          typeName = "SSH_FXP_OPENDIR";
          break;
        case 12:
          typeName = "SSH_FXP_READDIR";
          break;
        case 13:
          typeName = "SSH_FXP_REMOVE";
          break;
        case 14:
          typeName = "SSH_FXP_MKDIR";
          break;
        case 15:
          typeName = "SSH_FXP_RMDIR";
          break;
        case 16:
          typeName = "SSH_FXP_REALPATH";
          break;
        case 17:
          typeName = "SSH_FXP_STAT";
          break;
        case 18:
          typeName = "SSH_FXP_RENAME";
          break;
        case 19:
          typeName = "SSH_FXP_READLINK";
          break;
        case 20:
          typeName = "SSH_FXP_SYMLINK";
          break;
        case 101:
          typeName = "SSH_FXP_STATUS";
          break;
        case 102:
          typeName = "SSH_FXP_HANDLE";
          break;
        case 103:
          typeName = "SSH_FXP_DATA";
          break;
        case 104:
          typeName = "SSH_FXP_NAME";
          break;
        case 105:
          typeName = "SSH_FXP_ATTRS";
          break;
        case 200:
          typeName = "SSH_FXP_EXTENDED";
          break;
        case 201:
          typeName = "SSH_FXP_EXTENDED_REPLY";
          break;
      }
      text._hOb(typeName);
      // Fields are decoded from a second SftpPacket built from _HQc(); it is moved past the length
      // field by _WlC(offset), then past type and id by _EXd and _sGA.
      SftpPacket reader = new SftpPacket(packet._HQc());
      reader._WlC(offset);
      if (packet._W6B(offset) != 1 && packet._W6B(offset) != 2)
        text._hOb(", RequestId: " + packet._aqd(offset + 1));
      text._hOb(", Size: " + (packet._Jw() - offset));
      long length = 0L;
      long position = 0L;
      byte[] handle = ProcessorBase._RGA;
      switch (packet._W6B(offset))
      {
        case 5:
          reader._EXd();
          reader._sGA();
          handle = reader._e1D();
          position = reader._d3e();
          // Masking with uint.MaxValue reads the 32-bit length as unsigned, so a raw -1 shows as
          // 4294967295.
          length = reader._sGA() & (long) uint.MaxValue;
          text._hOb(" (Offset=" + position + " Len=" + length + " Handle=" + StringUtil._bIc(handle) + ")");
          break;
        case 6:
          reader._EXd();
          reader._sGA();
          handle = reader._e1D();
          position = reader._d3e();
          length = reader._sGA() & (long) uint.MaxValue;
          text._hOb(" (Offset=" + position + " Len=" + length + " Handle=" + StringUtil._bIc(handle) + ")");
          // WRITE and DATA bodies are dumped only when dumpTransferData is true as well; other
          // types follow dumpData alone.
          if (!dumpTransferData)
            dumpData = false;
          break;
        case 17:
          reader._EXd();
          reader._sGA();
          text._hOb(" (Path=" + reader._bxe("UTF-8") + ")");
          break;
        case 7:
          reader._EXd();
          reader._sGA();
          text._hOb(" (Path=" + reader._bxe("UTF-8") + ")");
          break;
        case 103:
          reader._EXd();
          reader._sGA();
          text._hOb(" (Len=" + reader._sGA() + ")");
          if (!dumpTransferData)
            dumpData = false;
          break;
        case 102:
          reader._EXd();
          reader._sGA();
          handle = reader._e1D();
          text._hOb(" (Handle=" + StringUtil._bIc(handle) + ")");
          break;
        case 3:
          reader._EXd();
          reader._sGA();
          text._hOb(" (Path=" + reader._bxe("UTF-8") + ")");
          break;
      }
      if (dumpData)
      {
        TextBuffer dump = new TextBuffer();
        dump._ENd(_yNb);
        dump._c0E(packet._Hme(offset, packet._Jw() - offset));
        text._hOb(dump._Aac());
      }
      return text._ISB();
    }

    /// <summary>
    /// Logs nothing at level 1 or below. Level 2 logs the summary line, and levels above 2 add the
    /// byte dump.
    /// </summary>
    public void LogPacket(
      SftpPacket packet,
      bool outgoing)
    {
      if (_woA() <= 1)
        return;
      FireLog(_woA(), DescribePacket(packet, outgoing, _woA() > 2, _OYc()), _Df);
    }

    private void ResetRemotePath(
      string path)
    {
      remotePath = path;
    }

    private bool IsBusySending()
    {
      lock (_Pd)
        return sending || waiting;
    }

    /// <summary>
    /// Actions 3, 4 and 8 count as transfers for CloseSession, which then lets the running loop
    /// stop itself rather than closing at once.
    /// </summary>
    private bool IsTransferAction()
    {
      lock (_Pd)
        return currentAction == 3 || currentAction == 4 || currentAction == 8;
    }

    private bool IsActionIdle()
    {
      lock (_Pd)
        return currentAction == 0;
    }

    /// <summary>
    /// Does nothing while _eFA() is false or when interrupted is already set. Outside actions 3, 4
    /// and 8 it closes the connection at once. During those it only sets interrupted, so the
    /// running loop closes its own handles, and then loops on _tPC until currentAction changes. It
    /// skips that wait when HashtableHelper._GxB() equals _J7d().
    /// </summary>
    internal override void CloseSession()
    {
      if (!_eFA())
        return;
      bool closeNow = !IsTransferAction();
      lock (_Pd)
      {
        if (interrupted)
          return;
        interrupted = true;
        HashtableHelper._ZXb(_Pd);
      }
      if (closeNow)
      {
        base.CloseSession();
        _crd(false, false);
      }
      else
      {
        if (HashtableHelper._GxB() == _J7d())
          return;
        int action = currentAction;
        while (currentAction == action)
        {
          _tPC();
        }
      }
    }

    /// <summary>
    /// Creates the helper SftpSession only when none exists. Callers that arrive while another open
    /// is in progress loop on _tPC and then reuse the result. A free channel id is searched from
    /// _WlA upwards, wrapping at _lpb(). For example, with _WlA 3, ids 3 and 4 registered in _wOC
    /// and _lpb() 8, id 5 is chosen. If the search comes back to _WlA, it throws "No channels
    /// available."
    /// </summary>
    private void EnsureSftpSession()
    {
      lock (_Pd)
      {
        while (openingSession)
        {
          _tPC();
        }
        if (sftpSession != null)
          return;
        openingSession = true;
        try
        {
          int channelId = _WlA;
          while (HashtableHelper._trD(_wOC, channelId + "") != null)
          {
            channelId = (channelId + 1) % _lpb();
            if (channelId == _WlA)
              throw new EngineException(_gJB, "No channels available.");
          }
          _WlA = channelId;
          _Vff("Attempting to open \"session\" channel [" + channelId + "].");
          sftpSession = new SftpSession(this, "session", channelId + "");
          sftpSession._VwB(channelId, _2zB(), _TGE());
          HashtableHelper._nhe(_wOC, channelId + "", sftpSession);
          // The current settings are passed to the session once, here; apart from overwrite, which
          // SetPaused forwards, later changes to them are not sent to an existing session.
          sftpSession.SetOverwriteExisting(overwrite);
          sftpSession.SetDefaultPermissions(transferMode);
          sftpSession.SetWindowsPaths(allowBackslash);
          sftpSession.SetBufferSize(maxFileData);
          sftpSession.SetEncodingBytes(localEol);
          sftpSession.SetMaxProtocolVersion(maxProtocolVersion);
          sftpSession.SetCacheRefreshMs(commandTimeout);
          sftpSession.SetExecCommand(sftpServerExec);
          sftpSession.InitializeSftp(this);
        }
        finally
        {
          // Cleared in finally, so callers waiting on openingSession stop waiting even when the
          // open throws.
          openingSession = false;
        }
      }
    }

    /// <summary>
    /// Runs one numbered action. Under _Pd it sends action 0 straight to CloseSession, rejects a
    /// new action with 143 while another runs, reconnects first when disconnected (or throws), and
    /// records the action. The work runs after that lock is released. An EngineException is passed
    /// to OnError and kept in lastException. The finally block restores the previous action number,
    /// clears pendingPath, and rethrows unless suppressErrors is set. The busy and disconnected
    /// errors are thrown before this handling, so they bypass OnError and suppressErrors.
    /// </summary>
    private void PerformAction(
      int action)
    {
      // Read before the lock and restored at the end. A nested RunAction(1) from the reconnect
      // check therefore puts the field back to 0 before this call stores its own number.
      int previousAction = currentAction;
      object lockObject = _Pd;
      bool lockTaken = false;
      try
      {
        System.Threading.Monitor.Enter(lockObject, ref lockTaken);
        if (action == 0)
        {
          CloseSession();
          return;
        }
        if (currentAction != 0)
          throw new EngineException(143, "Busy performing current action.");
        // Actions 1, 2, 11 and 26 may run while disconnected. For the others, the reconnect goes
        // through RunAction(1), which re-enters this method while currentAction is still 0; the
        // monitor is reentrant, so this works.
        if (action != 1 && action != 2 && action != 11 && action != 26 && !_eFA())
        {
          if (reconnectOnDisconnect)
            RunAction(1);
          else
            throw new EngineException(_9Kc, "Connection disconnected.");
        }
        currentAction = action;
        interrupted = false;
      }
      finally
      {
        if (lockTaken)
          System.Threading.Monitor.Exit(lockObject);
      }
      // _1VE before the work and _c1D in finally bracket every action. lastException is cleared so
      // that an earlier failure is not rethrown.
      _1VE();
      lastException = null;
      try
      {
        SftpPacket request = null;
        SftpPacket response = null;
        string path = null;
        switch (action)
        {
          case 1:
            // Action 1 opens the session channel, starts the SFTP server on it, negotiates the
            // version, then resolves the starting directory.
            base.OnConnected();
            _1VE();
            sftpSession = null;
            channel = _nXd("session");
            try
            {
              // A non-empty SftpServerExec runs that command; otherwise the "sftp" subsystem is
              // requested. If that request fails, a "shell" request is tried, and a failure there
              // propagates.
              if (!StringUtil._DRA(sftpServerExec))
              {
                RequestServiceChannel(channel, "exec", sftpServerExec);
              }
              else
              {
                RequestServiceChannel(channel, "subsystem", "sftp");
              }
            }
            catch (EngineException)
            {
              _Vff("Request for sftp subsystem failed; attempting fallback.");
              RequestServiceChannel(channel, "shell", null);
            }
            // INIT carries the highest version this client accepts. SendPacket gives it no request
            // id, and ReceiveResponse skips the id check for the VERSION reply.
            request = ProtocolUtil.CreateRequest(1);
            request._K7b(maxProtocolVersion);
            response = SendAndReceive(request, 2, 0, "FXP initialization");
            int serverVersion = response._sGA();
            // The lower version wins: with maxProtocolVersion 3 and a server at 6, the result is
            // 3; with ProtocolVersion set to 6 and a server at 4, it is 4. Only above 3 are the
            // extension name/data pairs scanned, stopping at the first "newline" extension, whose
            // data replaces serverEol.
            NegotiatedVersion = System.Math.Min(maxProtocolVersion, serverVersion);
            if (NegotiatedVersion > 3)
            {
              while (response._Ht() < response._Jw())
              {
                string extensionName = response._jZb();
                string extensionData = response._jZb();
                if (extensionName.Equals("newline"))
                {
                  serverEol = StringUtil._D3E(extensionData);
                  break;
                }
              }
            }
            _Vff("Negotiated SFTP protocol draft version: " + NegotiatedVersion);
            // An empty remotePath stays empty in AppendTrailingSlash before REALPATH. A failure is
            // rethrown with the same code and the path in the message.
            if (canonicalizePath)
            {
              try
              {
                remotePath = CanonicalizePath(AppendTrailingSlash(remotePath));
              }
              catch (EngineException ex)
              {
                string message = "Could not resolve initial remote path \"" + remotePath + "\": " + ex._WZD();
                throw new EngineException(ex._55A(), message);
              }
            }
            break;
          case 26:
            base.Logoff();
            break;
          // Action 3 reads from the server into the local side, through the pipelined loop or the
          // sequential one.
          case 3:
            if (asyncTransfer)
              DownloadAsync();
            else
              DownloadSync();
            break;
          // Actions 4 and 5 write local data to the server.
          case 4:
          case 5:
            if (asyncTransfer)
              UploadAsync();
            else
              UploadSync();
            break;
          case 14:
            // Names that start with the NormalizeSeparator prefix are used as given; others are
            // joined to remotePath. The delete, rename, stat and exists code use the same rule.
            string createPath = pendingPath.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal) ? pendingPath : ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, pendingPath);
            TransferItem createdItem = null;
            try
            {
              // OpenTransferItem passes currentAction, here 14, to BuildOpenRequest as the open
              // mode. The handle is closed in finally and nothing else is done with it.
              createdItem = OpenTransferItem(createPath, 0L);
            }
            finally
            {
              if (createdItem != null)
                CloseRemoteFile(createdItem._DWB());
            }
            break;
          case 6:
            string deletePath = pendingPath.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal) ? pendingPath : ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, pendingPath);
            request = ProtocolUtil.CreateRequest(13);
            request._6zE(deletePath, _AUc());
            SendAndReceive(request, 101, 0, "File delete");
            break;
          case 7:
            string targetPath = pendingPath;
            if (!pendingPath.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal))
              targetPath = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, targetPath);
            // Rename is refused when version 1 was negotiated. The source is always remoteFile
            // joined to remotePath, and the target is pendingPath, joined only when relative.
            if (NegotiatedVersion == 1)
            {
              string message = "Server does not support renaming (version " + NegotiatedVersion + ").";
              throw new EngineException(1104, message);
            }
            path = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, remoteFile);
            request = ProtocolUtil.CreateRequest(18);
            request._6zE(path, _AUc());
            request._6zE(targetPath, _AUc());
            SendAndReceive(request, 101, 0, "File rename");
            break;
          case 8:
            ListDirectory();
            break;
          case 9:
            // Starts from "/" when pendingPath begins with PathConstants._RyC, otherwise from
            // remotePath. It then adds one segment at a time and sends SSH_FXP_MKDIR only for
            // segments that RemotePathExists reports missing. For example, pendingPath with
            // segments a and b under remotePath checks a, then a/b, and creates whichever is
            // missing.
            string directoryPath = pendingPath.StartsWith(PathConstants._RyC, System.StringComparison.Ordinal) ? "/" : remotePath;
            string[] segments = StringUtil._Dre(pendingPath, PathConstants._RyC);
            for (int index = 0; index < segments.Length; ++index)
            {
              directoryPath = ProtocolUtil.CombineRemotePath(allowBackslash, directoryPath, segments[index]);
              if (!RemotePathExists(directoryPath))
              {
                request = ProtocolUtil.CreateRequest(14);
                request._6zE(directoryPath, _AUc());
                request._K7b(0);
                if (NegotiatedVersion >= 4)
                  request._dm(2);
                SendAndReceive(request, 101, 0, "Make directory");
              }
            }
            break;
          case 10:
            // This action decides whether the path is absolute by PathConstants._RyC, not by the
            // NormalizeSeparator prefix used for files.
            string removePath = pendingPath.StartsWith(PathConstants._RyC, System.StringComparison.Ordinal) ? pendingPath : ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, pendingPath);
            request = ProtocolUtil.CreateRequest(15);
            request._6zE(removePath, _AUc());
            SendAndReceive(request, 101, 0, "Remove directory");
            break;
          case 11:
            // Action 11: an empty path means ".", and any other name is joined to remotePath. When
            // connected with canonicalizePath on, the result goes through AppendTrailingSlash and
            // REALPATH. The listing is cleared afterwards, since it belonged to the previous
            // directory.
            path = pendingPath;
            if (path == null || path.Length == 0)
              path = ".";
            if (remotePath != null && remotePath.Length > 0 && !path.Equals("."))
              path = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, path);
            if (_eFA() && canonicalizePath)
              path = CanonicalizePath(AppendTrailingSlash(path));
            remotePath = path;
            directoryListing.Clear();
            break;
          case 12:
            // Action 12 needs attributes from SetCachedFileAttributes or an earlier query. Any
            // handle the helper session keeps for this file is invalidated before the change.
            if (fileAttributes == null)
            {
              string message = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
              throw new EngineException(1100, message);
            }
            TransferItem attributeItem = null;
            try
            {
              if (sftpSession != null)
                sftpSession.InvalidateCachedHandle(remotePath, remoteFile);
              // From version 4 the file is opened and SSH_FXP_FSETSTAT is sent on its handle;
              // before that, SSH_FXP_SETSTAT is sent by path. fileAttributes._Mrd writes the
              // attributes for the negotiated version.
              if (NegotiatedVersion >= 4)
                attributeItem = OpenTransferItem(remoteFile, startByte);
              if (attributeItem != null)
              {
                request = ProtocolUtil.CreateRequest(10);
                request._OBb(attributeItem._DWB());
              }
              else
              {
                path = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, remoteFile);
                request = ProtocolUtil.CreateRequest(9);
                request._6zE(path, _AUc());
              }
              fileAttributes._Mrd(request, NegotiatedVersion);
              SendAndReceive(request, 101, 0, "Set file properties");
            }
            finally
            {
              // The handle is closed only if it was opened and the connection is still up.
              if (NegotiatedVersion >= 4 && _eFA() && attributeItem != null)
                CloseRemoteFile(attributeItem._DWB());
            }
            // The attributes are read back, so the cache shows what the server holds after the
            // change.
            fileAttributes = QueryFileAttributes(remoteFile, getSymLinkAttrs);
            break;
          case 13:
            // Action 13 fills the cache that GetCachedFileAttributes returns.
            fileAttributes = QueryFileAttributes(remoteFile, getSymLinkAttrs);
            break;
          case 15:
            CheckFileHash();
            break;
          case 16:
            QuerySpaceInfo();
            break;
        }
        return;
      }
      catch (EngineException ex)
      {
        // Errors are reported through OnError and kept; the finally block decides whether to
        // rethrow.
        OnError(ex._55A(), ex._WZD());
        lastException = ex;
        return;
      }
      finally
      {
        // currentAction still holds this action here, so pendingPath survives only action 1.
        _c1D();
        lockObject = _Pd;
        lockTaken = false;
        try
        {
          System.Threading.Monitor.Enter(lockObject, ref lockTaken);
          if (currentAction != 1)
            pendingPath = "";
          currentAction = previousAction;
          // Rethrowing from inside finally skips _uob, and the exception also stays in
          // lastException.
          if (lastException != null && !suppressErrors)
            throw lastException;
          _uob();
        }
        finally
        {
          if (lockTaken)
            System.Threading.Monitor.Exit(lockObject);
        }
        // Runs after the lock is released and sends any requests the helper session queued.
        if (sftpSession != null)
          sftpSession.DispatchPendingRequests();
      }
    }

    /// <summary>
    /// Returns the attributes of path, joined to remotePath when relative. With useFxpStat it sends
    /// STAT, or LSTAT when useLstat, asking for all attributes with flags 65535 from version 4; any
    /// status reply throws. Without it, the directory remotePath is read, and the first entry whose
    /// name equals remoteFile is returned, or null when none does.
    /// </summary>
    private ICertificateStore QueryFileAttributes(
      string path,
      bool useLstat)
    {
      if (!path.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal))
        path = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, path);
      SftpPacket statRequest;
      if (useFxpStat)
      {
        statRequest = ProtocolUtil.CreateRequest(useLstat ? (byte) 7 : (byte) 17);
        statRequest._6zE(path, _AUc());
        if (NegotiatedVersion >= 4)
          statRequest._K7b(65535);
        return new ICertificateStore(SendAndReceive(statRequest, 105, 0, "Get file properties"), NegotiatedVersion);
      }
      OpenRemoteDirectory(remotePath);
      SftpPacket readRequest;
      bool done = false;
      try
      {
        do
        {
          // Each READDIR round checks for an interrupt. A NAME reply is searched entry by entry,
          // and a status reply (EOF is allowed as code 1) ends the scan.
          CheckInterrupted();
          readRequest = ProtocolUtil.CreateRequest(12);
          readRequest._OBb(directoryHandle);
          SftpPacket reply = SendAndReceive(readRequest, 104, 1, "Read remote directory");
          if (SshProtocolBase._6MA(reply) == 104)
          {
            for (int count = reply._sGA(), index = 0; index < count; ++index)
            {
              string fileName = reply._bxe(_AUc());
              // Up to version 3, each name is followed by a long listing string, which is read and
              // discarded.
              if (NegotiatedVersion <= 3)
                reply._bxe(_AUc());
              ICertificateStore attributes = new ICertificateStore(reply, NegotiatedVersion);
              if (fileName.Equals(remoteFile))
                return attributes;
            }
          }
          else if (SshProtocolBase._6MA(reply) == 101)
            done = true;
        }
        while (!done);
      }
      finally
      {
        // The directory handle is closed in finally, including when a match returns early.
        CloseRemoteDirectory();
      }
      return null;
    }

    /// <summary>
    /// Compares remoteFile with localFile using the check-file-handle extension. It opens the
    /// remote file at startByte and sends the algorithm list with start 0, length 0 and block size
    /// 0. It then hashes localFile with the algorithm the server names. A local hashing error is
    /// swallowed and leaves localHash empty, so unless the remote hash is also empty the lengths
    /// differ and 1109 is thrown. The handle is closed in finally.
    /// </summary>
    private void CheckFileHash()
    {
      TransferItem item = null;
      try
      {
        item = OpenTransferItem(remoteFile, startByte);
        SftpPacket request = ProtocolUtil.CreateRequest(200);
        request._KfD("check-file-handle");
        request._OBb(item._DWB());
        request._KfD(ProcessorBase._99b ? HashAlgorithmsWithoutMd5 : AllHashAlgorithms);
        request._kdf(0L);
        request._kdf(0L);
        request._K7b(0);
        SftpPacket reply = SendAndReceive(request, 201, 0, "Check file hash");
        string algorithm = reply._jZb();
        // The bytes after the algorithm name are read as the remote hash.
        byte[] remoteHash = reply._WlC(reply._HBD());
        ByteBuffer localHash = new ByteBuffer();
        try
        {
          long length = new Core.FilePath(localFile)._XaD;
          localHash._NO(ProtocolUtil.ComputeFileHash(localFile, 0L, length, algorithm));
        }
        catch (System.Exception)
        {
        }
        if (localHash._Afe() == remoteHash.Length)
        {
          bool matches = true;
          for (int index = 0; index < remoteHash.Length; ++index)
          {
            if (localHash._JLd(index) != remoteHash[index])
            {
              matches = false;
              break;
            }
          }
          if (matches)
            return;
        }
        throw new EngineException(1109, "Hashes do not match. The remote file is different from the localfile.");
      }
      finally
      {
        if (item != null)
          CloseRemoteFile(item._DWB());
      }
    }

    private void QuerySpaceInfo()
    {
      SftpPacket request = ProtocolUtil.CreateRequest(200);
      request._KfD("statvfs@openssh.com");
      request._KfD(remotePath);
      SftpPacket reply = new SftpPacket();
      try
      {
        reply = SendAndReceive(request, 201, 0, "Statvfs");
        long blockSize = reply._d3e();
        reply._d3e();
        long totalBlocks = reply._d3e();
        long freeBlocks = reply._d3e();
        reply._d3e();
        reply._d3e();
        reply._d3e();
        reply._d3e();
        reply._d3e();
        reply._d3e();
        reply._d3e();
        freeSpace = freeBlocks * blockSize;
        totalSpace = totalBlocks * blockSize;
        return;
      }
      catch (System.Exception ex)
      {
        freeSpace = totalSpace = 0L;
        OnError(ex.GetHashCode(), EngineException._jNc(ex));
      }
      request = ProtocolUtil.CreateRequest(200);
      request._KfD("space-available");
      request._KfD(remotePath);
      reply = new SftpPacket();
      try
      {
        reply = SendAndReceive(request, 201, 0, "Query avaliable space");
      }
      catch (System.Exception ex)
      {
        freeSpace = totalSpace = 0L;
        OnError(ex.GetHashCode(), EngineException._jNc(ex));
        return;
      }
      try
      {
        // The reply holds device values and values available to the user, followed by a 32-bit
        // field that is read and discarded. A parse failure zeroes both results without calling
        // OnError.
        long bytesOnDevice = reply._d3e();
        long unusedBytesOnDevice = reply._d3e();
        long bytesAvailableToUser = reply._d3e();
        long unusedBytesAvailableToUser = reply._d3e();
        reply._sGA();
        // A device value of 0 falls back to the user value. For example, unused-on-device 0 and
        // unused-for-user 5000 give freeSpace 5000.
        freeSpace = unusedBytesOnDevice > 0L ? unusedBytesOnDevice : unusedBytesAvailableToUser;
        totalSpace = bytesOnDevice > 0L ? bytesOnDevice : bytesAvailableToUser;
      }
      catch (System.Exception)
      {
        freeSpace = totalSpace = 0L;
      }
    }

    /// <summary>
    /// Sends one request and waits for its reply. lastStatusCode is reset before sending, so
    /// callers see only this reply's status. SendPacket assigns the next requestId, which is then
    /// the id ReceiveResponse requires. waiting is cleared in finally whether the call returns or
    /// throws.
    /// </summary>
    private SftpPacket SendAndReceive(
      SftpPacket request,
      byte responseType,
      int allowedStatus,
      string operation)
    {
      object lockObject;
      bool lockTaken;
      try
      {
        lockObject = _Pd;
        lockTaken = false;
        try
        {
          System.Threading.Monitor.Enter(lockObject, ref lockTaken);
          waiting = true;
          lastStatusCode = 0;
        }
        finally
        {
          if (lockTaken)
            System.Threading.Monitor.Exit(lockObject);
        }
        SendPacket(request);
        return ReceiveResponse(responseType, allowedStatus, requestId, operation);
      }
      finally
      {
        lockObject = _Pd;
        lockTaken = false;
        try
        {
          System.Threading.Monitor.Enter(lockObject, ref lockTaken);
          waiting = false;
          HashtableHelper._ZXb(_Pd);
        }
        finally
        {
          if (lockTaken)
            System.Threading.Monitor.Exit(lockObject);
        }
      }
    }

    /// <summary>
    /// Sends a packet the caller built, for the SendSFTPPacket setting. _wQ turns the text into the
    /// packet body, and a leading int 0 is the placeholder length field. SendPacket fills in the
    /// length and, unless the type byte is 1, writes a new request id at offset 5. Expected type 0
    /// and allowed status -1 disable the type and status checks, and the whole reply is returned
    /// through _fWb.
    /// </summary>
    private string SendRawPacket(
      string encodedPacket)
    {
      byte[] payload = _wQ(encodedPacket);
      SftpPacket request = new SftpPacket();
      request._K7b(0);
      request._NIb(payload);
      SftpPacket reply = SendAndReceive(request, 0, -1, "");
      return _fWb(reply._HQc());
    }

    /// <summary>
    /// Adds the _h1c flag to the base condition; SendPacket loops on _tPC until this returns true.
    /// </summary>
    protected internal override bool CanSendPacket()
    {
      if (!base.CanSendPacket())
        return false;
      return !_h1c;
    }

    /// <summary>
    /// Lets packets out one at a time. Under _Pd it waits while another send is marked and until
    /// CanSendPacket allows, then sets sending. It writes the body length, the total minus the
    /// 4-byte length field, at offset 0. Except for INIT (type 1 at offset 4), it increments
    /// requestId and writes it at offset 5, after the type byte. The packet is logged and sending
    /// is cleared in finally, also when the channel write throws.
    /// </summary>
    private void SendPacket(
      SftpPacket packet)
    {
      object lockObject = _Pd;
      bool lockTaken = false;
      try
      {
        System.Threading.Monitor.Enter(lockObject, ref lockTaken);
        while (sending)
        {
          _tPC();
        }
        if (!sending)
        {
          while (!CanSendPacket())
          {
            _tPC();
          }
        }
        sending = true;
      }
      finally
      {
        if (lockTaken)
          System.Threading.Monitor.Exit(lockObject);
      }
      try
      {
        packet._HNb(0, packet._Jw() - 4);
        if (packet._W6B(4) != 1)
        {
          // requestId is updated only here, after this call has set sending. Callers read it right
          // after SendPacket returns to learn the id that was used.
          int nextId = requestId + 1;
          requestId = nextId;
          packet._HNb(5, nextId);
        }
        channel._daC(packet._osB(), 0, packet._Jw());
      }
      finally
      {
        LogPacket(packet, true);
        lockObject = _Pd;
        lockTaken = false;
        try
        {
          System.Threading.Monitor.Enter(lockObject, ref lockTaken);
          sending = false;
          HashtableHelper._ZXb(_Pd);
        }
        finally
        {
          if (lockTaken)
            System.Threading.Monitor.Exit(lockObject);
        }
      }
    }

    /// <summary>
    /// Waits until a reply is queued and throws _4yb if the connection drops meanwhile; then it
    /// removes the head of receivedPackets. Except for VERSION, the reply's id must equal
    /// expectedId. With allowedStatus -1 nothing more is checked. Otherwise a STATUS reply passes
    /// only with code 0 or allowedStatus, recorded in lastStatusCode, and any other reply must have
    /// expectedType. After the checks it waits while channel._XmC() is not positive, and the reply
    /// is logged in finally.
    /// </summary>
    protected internal SftpPacket ReceiveResponse(
      int expectedType,
      int allowedStatus,
      int expectedId,
      string operation)
    {
      lock (_Pd)
      {
        waiting = true;
        try
        {
          // The head is taken without looking at its id. The sequential paths check it against
          // expectedId just below, and the pipelined loops compare the head's id with their oldest
          // request before calling here.
          while (receivedPackets._zNE() == 0)
          {
            _tPC();
            if (!_eFA())
            {
              string message = "Encountered error while waiting for packet: server disconnected.";
              throw new EngineException(_4yb, message);
            }
          }
        }
        finally
        {
          waiting = false;
          HashtableHelper._ZXb(_Pd);
        }
      }
      SftpPacket packet = (SftpPacket) receivedPackets._dCD(0);
      receivedPackets._3pd(0);
      int packetType = SshProtocolBase._6MA(packet);
      try
      {
        if (packetType != 2)
        {
          lastResponseId = packet._sGA();
          if (lastResponseId != expectedId)
          {
            string message = operation + " failed: received invalid response from server (expected response id " + expectedId + "; received " + lastResponseId + ").";
            throw new EngineException(_RgC, message);
          }
        }
        if (allowedStatus != -1)
        {
          if (packetType == 101)
          {
            lastStatusCode = packet._sGA();
            // Example: READ with allowedStatus 1 accepts status 1 and returns the status packet,
            // so the caller can end the item. Status 3 throws 1103 with "Read remote file failed
            // [3]" followed by a description. From version 3 the description is the server's
            // message; at versions 1 and 2 it is the text of ProtocolUtil.DescribeStatus.
            if (lastStatusCode != 0 && lastStatusCode != allowedStatus)
            {
              string statusMessage = null;
              if (NegotiatedVersion > 2)
                statusMessage = packet._bxe(_AUc());
              else
                statusMessage = ProtocolUtil.DescribeStatus(lastStatusCode);
              string text = operation + " failed [" + lastStatusCode + "]";
              if (statusMessage != null && statusMessage.Length > 0)
                text = text + ": " + statusMessage;
              if (!text.EndsWith(".", System.StringComparison.Ordinal))
                text += ".";
              throw new EngineException(1103, text);
            }
          }
          else if (packetType != expectedType)
          {
            string message = operation + " failed: received invalid response from server (expected response type " + expectedType + "; received " + packetType + ").";
            throw new EngineException(_RgC, message);
          }
        }
        while (channel._XmC() <= 0L)
        {
          _tPC();
        }
      }
      finally
      {
        LogPacket(packet, false);
      }
      return packet;
    }

    /// <summary>
    /// Sends SSH_FXP_CLOSE unless disconnected or the handle equals ProcessorBase._RGA, the value
    /// directoryHandle holds when no directory is open.
    /// </summary>
    private void CloseHandle(
      byte[] handle)
    {
      if (!_eFA())
        return;
      if (!ByteBuffer._xt(handle, ProcessorBase._RGA))
      {
        SftpPacket request = ProtocolUtil.CreateRequest(4);
        request._OBb(handle);
        SendAndReceive(request, 101, 0, "Close file handle");
      }
    }

    /// <summary>
    /// Called from the finally block of all four transfer methods. Items whose _Mwd() is false get
    /// _vpc(), and every item with a non-empty handle is closed on the server while connected.
    /// Errors from those closes are not caught here.
    /// </summary>
    private void CleanupTransfers(
      Core.ObjectList transfers)
    {
      for (int index = 0; index < transfers._zNE(); ++index)
      {
        TransferItem item = (TransferItem) transfers._ikd(index);
        if (!item._Mwd())
        {
          item._vpc();
        }
        if (item._DWB() != null && item._DWB().Length > 0 && _eFA())
        {
          CloseRemoteFile(item._DWB());
        }
      }
    }

    /// <summary>
    /// Direct mode stores the handle from SSH_FXP_OPENDIR in directoryHandle, replacing any
    /// previous one. Callers pair it with CloseRemoteDirectory in finally.
    /// </summary>
    public void OpenRemoteDirectory(
      string path)
    {
      if (useChannel)
      {
        sftpSession.OpenDirectoryHandle(path);
      }
      else
      {
        SftpPacket request = ProtocolUtil.CreateRequest(11);
        request._6zE(path, _AUc());
        SftpPacket reply = SendAndReceive(request, 102, 0, "Open remote directory");
        directoryHandle = reply._e1D();
      }
    }

    public void CloseRemoteDirectory()
    {
      if (useChannel)
        sftpSession.CloseDirectoryHandle();
      else
      {
        CloseHandle(directoryHandle);
        directoryHandle = ProcessorBase._RGA;
      }
    }

    /// <summary>
    /// Lists remotePath. It reads with SSH_FXP_READDIR until a status reply arrives (EOF allowed),
    /// builds a DirectoryEntry per name, and filters it with the RemoteFile and ExcludeFileMask
    /// masks. Kept entries go to AddDirectoryEntry. Start and end are reported as a direction-1
    /// transfer with an empty local name. An exception skips the end event but still closes the
    /// directory.
    /// </summary>
    private void ListDirectory()
    {
      directoryListing.Clear();
      if (remotePath == null || remotePath.Length <= 0)
      {
        string message = "You must set RemotePath before attempting to list the directory.";
        throw new EngineException(1106, message);
      }
      OpenRemoteDirectory(remotePath);
      bool done = false;
      try
      {
        NotifyStartTransfer(1, "", remotePath);
        do
        {
          CheckInterrupted();
          SftpPacket request = ProtocolUtil.CreateRequest(12);
          request._OBb(directoryHandle);
          SftpPacket reply = SendAndReceive(request, 104, 1, "Read remote directory");
          if (SshProtocolBase._6MA(reply) == 104)
          {
            for (int count = reply._sGA(), index = 0; index < count; ++index)
            {
              string fileName = reply._bxe(_AUc());
              string longName = fileName;
              if (NegotiatedVersion <= 3)
                longName = reply._bxe(_AUc());
              ICertificateStore attributes = new ICertificateStore(reply, NegotiatedVersion);
              currentEntryAttributes = attributes;
              // The modification time is formatted here with fileTimeFormat. From version 4, where
              // no long name is read, the short name is used in its place.
              DirectoryEntry entry = new DirectoryEntry(longName, fileName, attributes._U6, attributes._88d, attributes._WOB, ProtocolUtil.FormatTimestamp(attributes._anb, fileTimeFormat, "MM/dd/yyyy HH:mm:ss"));
              // With neither mask set, every entry is kept. With FileMaskDelimiter set, both masks
              // are lists: an entry is kept if it matches any include mask (or there is none) and
              // no exclude mask. For example, delimiter ",", RemoteFile "*.txt,*.csv" and
              // ExcludeFileMask "tmp*" keep "a.csv" and drop "tmp1.txt" and "a.log". Without a
              // delimiter, each setting is a single mask. Matching follows ignoreMaskCase.
              bool include = StringUtil._DRA(remoteFile) && StringUtil._DRA(excludeFileMask);
              if (!include)
              {
                if (!StringUtil._DRA(fileMaskDelimiter))
                {
                  if (!StringUtil._DRA(remoteFile))
                  {
                    string[] masks = StringUtil._BYB(remoteFile, fileMaskDelimiter, true);
                    for (int maskIndex = 0; maskIndex < masks.Length && !include; ++maskIndex)
                      include = FileMaskMatcher._6dd(fileName, masks[maskIndex], ignoreMaskCase);
                  }
                  else
                    include = true;
                  if (!StringUtil._DRA(excludeFileMask))
                  {
                    string[] excludeMasks = StringUtil._BYB(excludeFileMask, fileMaskDelimiter, true);
                    bool excluded = false;
                    for (int maskIndex = 0; maskIndex < excludeMasks.Length && !excluded; ++maskIndex)
                      excluded = FileMaskMatcher._6dd(fileName, excludeMasks[maskIndex], ignoreMaskCase);
                    if (excluded)
                      include = false;
                  }
                }
                else
                {
                  if (!StringUtil._DRA(remoteFile))
                    include = FileMaskMatcher._6dd(fileName, remoteFile, ignoreMaskCase);
                  else
                    include = true;
                  if (!StringUtil._DRA(excludeFileMask) && FileMaskMatcher._6dd(fileName, excludeFileMask, ignoreMaskCase))
                    include = false;
                }
              }
              if (include)
                AddDirectoryEntry(entry);
              currentEntryAttributes = null;
            }
          }
          else
          {
            if (SshProtocolBase._6MA(reply) == 101)
              done = true;
          }
        }
        while (!done);
      }
      finally
      {
        CloseRemoteDirectory();
      }
      NotifyEndTransfer(1, "", remotePath);
    }

    /// <summary>
    /// Opens the file with mode 4 for writing or 3 for reading, at offset 0, and returns the raw
    /// handle; close it with CloseRemoteFile.
    /// </summary>
    public byte[] OpenRemoteFile(
      string directory,
      string fileName,
      bool forWriting)
    {
      if (useChannel)
        return sftpSession.OpenFileForReading(directory, fileName, forWriting);
      SftpPacket request = ProtocolUtil.BuildOpenRequest(directory, fileName, forWriting ? 4 : 3, 0L, NegotiatedVersion, transferMode, overwrite, allowBackslash, ProcessorBase._CyD, _AUc());
      return SendAndReceive(request, 102, 0, "Open remote file")._e1D();
    }

    /// <summary>
    /// Opens path for the current action and wraps the handle in a TransferItem; an empty path
    /// throws 1107. For action 5 with attributes, the item's offset becomes the remote size;
    /// otherwise it is the given offset. Size and the three times from the attributes are copied to
    /// the item, and the download cap goes into _uyA.
    /// </summary>
    private TransferItem OpenTransferItem(
      string path,
      long offset)
    {
      if (path.Length == 0)
      {
        string message = "You must set RemoteFile before attempting a download or upload.";
        throw new EngineException(1107, message);
      }
      ICertificateStore attributes = null;
      // && binds before ||, so action 3 always stats the file and throws if it is missing. Action
      // 5 calls RemotePathExists first and stats only an existing file.
      if (currentAction == 3 || currentAction == 5 && RemotePathExists(path))
        attributes = QueryFileAttributes(path, false);
      SftpPacket request = ProtocolUtil.BuildOpenRequest(remotePath, path, currentAction, offset, NegotiatedVersion, transferMode, overwrite, allowBackslash, ProcessorBase._CyD, _AUc());
      SftpPacket reply = SendAndReceive(request, 102, 0, "Open remote file");
      TransferItem item = new TransferItem(path, reply._e1D());
      if (currentAction == 5 && attributes != null)
        item._keb(attributes._WOB);
      else
        item._keb(offset);
      item._uyA = transferredDataLimit;
      if (attributes != null)
      {
        item._H6d(attributes._WOB);
        item._m4B(attributes._anb);
        item._hUc(attributes._Cje);
        item._Gvc(attributes._O1e);
      }
      return item;
    }

    public void CloseRemoteFile(
      byte[] handle)
    {
      if (useChannel)
      {
        sftpSession.CloseFileHandle(handle);
      }
      else
        CloseHandle(handle);
    }

    /// <summary>
    /// Used by the sequential paths. It takes pairs from the queue until the queue is empty or
    /// simultaneousTransferLimit items are running. For action 3 it opens the remote file and
    /// creates the local output. Otherwise it opens the local input first, then the remote file,
    /// and calls _lH on the input if the remote open fails. A failing pair is reported with
    /// NotifyError and skipped; a lost connection throws.
    /// </summary>
    private void StartQueuedTransfers(
      Core.ObjectList transfers)
    {
      lock (_Pd)
      {
        while (queuedTransfers._zNE() >= 2 && transfers._zNE() < simultaneousTransferLimit)
        {
          if (!_eFA())
          {
            string message = "Connection closed unexpectedly.";
            throw new EngineException(_9Kc, message);
          }
          string queuedRemote = (string) queuedTransfers._ikd(0);
          string queuedLocal = (string) queuedTransfers._ikd(1);
          queuedTransfers._3pd(0);
          queuedTransfers._3pd(0);
          try
          {
            TransferItem item = null;
            if (currentAction == 3)
            {
              item = OpenTransferItem(queuedRemote, 0L);
              item._CmE(queuedLocal, overwrite);
              NotifyStartTransfer(1, item._3eE(), item._U9c());
            }
            else
            {
              long[] fileSize = new long[1];
              Core.StreamHelper input = null;
              try
              {
                input = TransferItem._HR(queuedLocal, fileSize, 0L);
                item = OpenTransferItem(queuedRemote, 0L);
                item._ZM(queuedLocal, input, true);
                item._H6d(fileSize[0]);
                NotifyStartTransfer(0, item._3eE(), item._U9c());
              }
              catch (EngineException ex)
              {
                if (input != null)
                {
                  try
                  {
                    input._lH();
                  }
                  catch (System.IO.IOException)
                  {
                  }
                }
                throw ex;
              }
            }
            if (item != null)
              transfers.Add((object) item);
          }
          catch (EngineException ex)
          {
            NotifyError(ex._55A(), ex._WZD(), queuedLocal, queuedRemote);
          }
        }
      }
    }

    /// <summary>
    /// Resolves a link with SSH_FXP_READLINK, which needs version 3 or later. Status 5 is accepted
    /// and turned into 1106 with the path in the message; otherwise the first name in the NAME
    /// reply is returned.
    /// </summary>
    private string ReadLink(
      string path)
    {
      if (NegotiatedVersion < 3)
        throw new EngineException(1103, "Not supported for SFTP version " + NegotiatedVersion);
      SftpPacket request = ProtocolUtil.CreateRequest(19);
      request._6zE(path, _AUc());
      SftpPacket reply = SendAndReceive(request, 104, 5, "Read link.");
      if (lastStatusCode == 5)
      {
        string message = "Cannot resolve symbol link \"" + path + "\": link target does not exist.";
        throw new EngineException(1106, message);
      }
      reply._sGA();
      path = reply._bxe(_AUc());
      return path;
    }

    /// <summary>
    /// Pipelined download. Each TransferItem moves through the state values listed with the State
    /// constants: stat, open, read, close. In each pass, every item sends at most one request, and
    /// then one queued reply is handled for the item with the oldest outstanding id. Several items
    /// can run at once, and pairs from the queue fill free slots up to simultaneousTransferLimit. A
    /// single direct transfer throws its failure; queued items report failures one by one and the
    /// loop goes on.
    /// </summary>
    private void DownloadAsync()
    {
      Core.ObjectList transfers = new Core.ObjectList();
      bool singleTransfer = false;
      lock (_Pd)
      {
        // With nothing queued, a single item is built from remoteFile, localFile and startByte.
        // startByte is reset once the item holds it.
        if (queuedTransfers._zNE() <= 0)
        {
          singleTransfer = true;
          TransferItem first = new TransferItem(remoteFile, null);
          first._uyA = transferredDataLimit;
          first._keb(startByte);
          first._W3e(localFile);
          first._8xD(remoteFile);
          first._8O._oDC(maxOutstandingPackets);
          // Without useFxpStat the stat step is skipped, and the item starts ready to open (state
          // 3).
          if (useFxpStat)
            first._8O._nsA(0);
          else
            first._8O._nsA(3);
          try
          {
            // A stream from SetLocalInputStream takes priority over localFile and is attached
            // together with _Nt.
            if (downloadStream != null)
              first._nWd(downloadStream, _Nt);
            else
              first._CmE(localFile, overwrite);
          }
          catch (EngineException ex)
          {
            try
            {
              first._vpc();
            }
            catch (EngineException)
            {
            }
            throw ex;
          }
          transfers.Add((object) first);
          NotifyStartTransfer(1, first._3eE(), first._U9c());
          startByte = 0L;
        }
      }
      if (!_eFA())
      {
        string message = "Connection closed unexpectedly.";
        throw new EngineException(_9Kc, message);
      }
      lock (_Pd)
      {
        try
        {
          while (queuedTransfers._zNE() > 0 || transfers._zNE() > 0)
          {
            if (queuedTransfers._zNE() > 0)
            {
              // Once interrupted, no new pairs start, and the method returns when nothing is
              // running, even if pairs are still queued.
              if (interrupted && transfers._zNE() == 0)
                return;
              while (!interrupted && (queuedTransfers._zNE() >= 2 && transfers._zNE() < simultaneousTransferLimit))
              {
                if (!_eFA())
                {
                  string message = "Connection closed unexpectedly.";
                  throw new EngineException(_9Kc, message);
                }
                string queuedRemote = (string) queuedTransfers._ikd(0);
                string queuedLocal = (string) queuedTransfers._ikd(1);
                queuedTransfers._3pd(0);
                queuedTransfers._3pd(0);
                try
                {
                  TransferItem queued = new TransferItem(queuedRemote, null);
                  queued._W3e(queuedLocal);
                  queued._8xD(queuedRemote);
                  queued._8O._oDC(maxOutstandingPackets);
                  if (useFxpStat)
                    queued._8O._nsA(0);
                  else
                    queued._8O._nsA(3);
                  queued._CmE(queuedLocal, overwrite);
                  NotifyStartTransfer(1, queued._3eE(), queued._U9c());
                  if (queued != null)
                    transfers.Add((object) queued);
                }
                catch (EngineException ex)
                {
                  NotifyError(ex._55A(), ex._WZD(), queuedLocal, queuedRemote);
                }
              }
            }
            for (int index = 0; index < transfers._zNE(); ++index)
            {
              if (!_eFA())
              {
                string message = "Connection closed unexpectedly.";
                throw new EngineException(_9Kc, message);
              }
              TransferItem item = (TransferItem) transfers._ikd(index);
              if (item._Mwd())
                item._8O._nsA(1);
              else
              {
                // On an interrupt, items that are opening or reading (states 4 and 5) go to close,
                // and items not yet opened finish at once.
                if (interrupted && !item._8O._Rac())
                {
                  if (3 < item._8O._3ud() && item._8O._3ud() < 6)
                    item._8O._nsA(6);
                  else if (item._8O._3ud() <= 3)
                    item._8O._nsA(10);
                }
                if (item._8O._3ud() == 0 && !item._8O._Rac())
                {
                  if (item._U9c().Length == 0)
                  {
                    string message = "You must set RemoteFile before attempting a download or upload.";
                    throw new EngineException(1107, message);
                  }
                  string statPath = item._U9c();
                  if (!statPath.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal))
                    statPath = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, item._U9c());
                  SftpPacket statRequest = ProtocolUtil.CreateRequest(17);
                  statRequest._6zE(statPath, _AUc());
                  if (NegotiatedVersion >= 4)
                    statRequest._K7b(65535);
                  SendPacket(statRequest);
                  item._8O._W7A(requestId);
                  item._8O._nsA(2);
                }
                else if (item._8O._3ud() == 3 && !item._8O._Rac())
                {
                  SftpPacket openRequest = ProtocolUtil.BuildOpenRequest(remotePath, item._U9c(), currentAction, startByte, NegotiatedVersion, transferMode, overwrite, allowBackslash, ProcessorBase._CyD, _AUc());
                  SendPacket(openRequest);
                  item._8O._W7A(requestId);
                  item._8O._nsA(4);
                }
                else if (item._8O._3ud() == 5 && !item._8O._Rac())
                {
                  // The next READ offset skips data already requested: with _5MB() 65536, _Kvd() 2
                  // and maxFileData 32768, it is 131072. A read goes out while that offset is
                  // within the known size. When the size is 0 or already passed, one goes out only
                  // if _Kvd() is 0.
                  long offset = item._5MB() + item._8O._Kvd() * maxFileData;
                  if ((item._iSe() == 0L || offset > item._iSe()) && item._8O._Kvd() == 0 || offset <= item._iSe())
                  {
                    SftpPacket readRequest = ProtocolUtil.CreateRequest(5);
                    readRequest._OBb(item._DWB());
                    readRequest._kdf(offset);
                    readRequest._K7b(maxFileData);
                    SendPacket(readRequest);
                    item._8O._W7A(requestId);
                  }
                }
                else if (item._8O._3ud() == 6 && !item._8O._Rac())
                {
                  SftpPacket closeRequest = ProtocolUtil.CreateRequest(4);
                  closeRequest._OBb(item._DWB());
                  SendPacket(closeRequest);
                  item._8O._W7A(requestId);
                  item._8O._nsA(7);
                }
                _tPC();
                EngineException failure = null;
                try
                {
                  if (receivedPackets._zNE() > 0)
                  {
                    // Of all items with _Kvd() above 0, picks the one with the lowest _e2A(). item
                    // is reassigned to it, so the reply handled below can belong to another item
                    // than the one that just sent. If the head packet's id (byte 1, after the
                    // type) is above that id, the reply has not arrived yet and the pass moves on.
                    int oldestId = requestId;
                    for (int other = 0; other < transfers._zNE(); ++other)
                    {
                      TransferItem candidate = (TransferItem) transfers._ikd(other);
                      if (candidate._8O._Kvd() > 0 && candidate._8O._e2A() < oldestId)
                      {
                        item = candidate;
                        oldestId = candidate._8O._e2A();
                      }
                    }
                    if (((SftpPacket) receivedPackets._ikd(0))._aqd(1) > oldestId)
                      continue;
                    if (item._8O._3ud() == 2)
                    {
                      // The ATTRS reply is kept with the item; when the open reply arrives, the
                      // item takes its size and times from it.
                      SftpPacket attributesReply = ReceiveResponse(105, 0, oldestId, "Get file properties");
                      item._8O._OFc = new ICertificateStore(attributesReply, NegotiatedVersion);
                      item._8O._U5d(oldestId);
                      item._8O._nsA(3);
                    }
                    else if (item._8O._3ud() == 4)
                    {
                      SftpPacket handleReply = ReceiveResponse(102, 0, oldestId, "Open remote file");
                      item._pcA(handleReply._e1D());
                      if (item._8O._OFc != null)
                      {
                        item._H6d(item._8O._OFc._WOB);
                        item._m4B(item._8O._OFc._anb);
                        item._hUc(item._8O._OFc._Cje);
                        item._Gvc(item._8O._OFc._O1e);
                      }
                      item._8O._U5d(oldestId);
                      item._8O._nsA(5);
                    }
                    else if (item._8O._3ud() == 5)
                    {
                      // Accepts a DATA reply or an EOF status (allowed status 1); EOF sends the
                      // item to close.
                      SftpPacket dataReply = ReceiveResponse(103, 1, oldestId, "Read remote file");
                      item._8O._U5d(oldestId);
                      if (SshProtocolBase._6MA(dataReply) == 103)
                      {
                        bool limitReached = false;
                        byte[] data = dataReply._e1D();
                        // TransferredDataLimit trims the chunk. With a limit of 100000, 90000
                        // already counted and a 32768-byte chunk, only 10000 bytes are kept and
                        // limitReached is set.
                        if (item._uyA > 0L && data.Length + item._U1d() > item._uyA)
                        {
                          data = StringUtil._UGD(data, 0, (int) (item._uyA - item._U1d()));
                          limitReached = true;
                        }
                        item._keb(item._5MB() + data.Length);
                        item._JcE(data.Length);
                        Core.StreamHelper output = item._slE();
                        if (output != null)
                        {
                          // In ASCII mode with differing line endings, serverEol sequences are
                          // rewritten to localEol as the data is written.
                          if (transferMode == 1 && ProtocolUtil.BytesDiffer(localEol, serverEol))
                            ProtocolUtil.WriteReplaced(output, data, serverEol, localEol);
                          else
                            output._Pxd(data);
                        }
                        // Percent is offset over size: 50000 of 200000 gives 25, and size 0 gives
                        // -1. The offset began at startByte, so a resumed download does not start
                        // at 0%.
                        int percent = item._iSe() != 0L ? (int) ((double) item._5MB() / (double) item._iSe() * 100d) : -1;
                        // cancel starts as limitReached; if it is still true after the handler
                        // returns, the item goes to close.
                        bool[] cancel = new bool[] { limitReached };
                        NotifyTransfer(1, item._3eE(), item._U9c(), item._5MB(), percent, data, cancel);
                        if (cancel[0])
                          item._8O._nsA(6);
                      }
                      else if (SshProtocolBase._6MA(dataReply) == 101 && lastStatusCode == 1)
                        item._8O._nsA(6);
                    }
                    else if (item._8O._3ud() == 7)
                    {
                      // The close reply is a status, and codes 0 and 1 pass. The item finishes
                      // only when _Kvd() has dropped to 0.
                      SftpPacket closeReply = ReceiveResponse(103, 1, oldestId, "Close file handle");
                      item._8O._U5d(oldestId);
                      if (SshProtocolBase._6MA(closeReply) == 101 && item._8O._Kvd() == 0)
                        item._8O._nsA(10);
                    }
                  }
                }
                catch (EngineException ex)
                {
                  failure = ex;
                }
                catch (System.IO.IOException ex)
                {
                  string message = "Cannot write LocalFile: " + EngineException._jNc(ex);
                  failure = new EngineException(_HIA, message);
                }
                bool finished = false;
                // Finished and failed items get _vpc(). For a 1103 failure, which ReceiveResponse
                // raises for server status errors, _Ntb is called on a FilePath for the local
                // name.
                if (item._8O._3ud() == 10 || failure != null)
                {
                  item._vpc();
                  if (failure != null && failure._55A() == 1103)
                  {
                    Core.FilePath partialFile = new Core.FilePath(item._3eE());
                    partialFile._Ntb();
                  }
                  finished = true;
                }
                if (failure != null)
                {
                  // In single-transfer mode the first failure ends the method; CleanupTransfers in
                  // finally then closes any remote handle still open.
                  if (singleTransfer)
                    throw failure;
                  NotifyError(failure._55A(), failure._WZD(), item._3eE(), item._U9c());
                }
                else if (finished)
                {
                  NotifyEndTransfer(1, item._3eE(), item._U9c());
                  if (preserveFileTime)
                    SetLocalFileTimes(item._3eE(), item._UMD(), item._LpB(), item._3bd());
                }
              }
            }
            // Removes items in state 10 or 1, and items whose _Mwd() is true. The outer loop ends
            // when both the queue and the running list are empty.
            for (int index = 0; index < transfers._zNE();)
            {
              TransferItem item = (TransferItem) transfers._ikd(index);
              if (!item._Mwd() && item._8O._3ud() != 10 && item._8O._3ud() != 1)
                ++index;
              else
                transfers._3pd(index);
            }
          }
        }
        finally
        {
          // An interrupted run ends with the "Interrupted." exception from CheckInterrupted.
          CheckInterrupted();
          CleanupTransfers(transfers);
        }
      }
    }

    /// <summary>
    /// Sequential download. Each pass sends one READ per running item at its current offset and
    /// waits for that reply before moving on. EOF (status 1), or a cancel left set by the progress
    /// event, finishes an item, which is then closed on the server. A direct single download opens
    /// remoteFile at startByte. Queued pairs are started by StartQueuedTransfers and refilled after
    /// every pass.
    /// </summary>
    private void DownloadSync()
    {
      Core.ObjectList transfers = new Core.ObjectList();
      bool singleTransfer = false;
      bool directTransfer = false;
      lock (_Pd)
      {
        if (queuedTransfers._zNE() > 0)
          StartQueuedTransfers(transfers);
        else
        {
          directTransfer = true;
          singleTransfer = true;
          TransferItem first = OpenTransferItem(remoteFile, startByte);
          first._uyA = transferredDataLimit;
          try
          {
            if (downloadStream != null)
              first._nWd(downloadStream, _Nt);
            else
              first._CmE(localFile, overwrite);
          }
          catch (EngineException ex)
          {
            try
            {
              first._vpc();
              CloseRemoteFile(first._DWB());
            }
            catch (EngineException)
            {
            }
            throw ex;
          }
          transfers.Add((object) first);
          NotifyStartTransfer(1, first._3eE(), first._U9c());
          startByte = 0L;
        }
      }
      if (!_eFA())
      {
        string message = "Connection closed unexpectedly.";
        throw new EngineException(_9Kc, message);
      }
      lock (_Pd)
      {
        try
        {
          while (true)
          {
            bool finishedAny = false;
            for (int index = 0; index < transfers._zNE(); ++index)
            {
              if (!_eFA())
              {
                string message = "Connection closed unexpectedly.";
                throw new EngineException(_9Kc, message);
              }
              CheckInterrupted();
              _uob();
              TransferItem item = (TransferItem) transfers._ikd(index);
              if (item._Mwd())
                finishedAny = true;
              else
              {
                EngineException failure = null;
                bool finished = false;
                try
                {
                  SftpPacket readRequest = ProtocolUtil.CreateRequest(5);
                  readRequest._OBb(item._DWB());
                  readRequest._kdf(item._5MB());
                  readRequest._K7b(maxFileData);
                  SftpPacket dataReply = SendAndReceive(readRequest, 103, 1, "Read remote file");
                  if (SshProtocolBase._6MA(dataReply) == 103)
                  {
                    bool limitReached = false;
                    byte[] data = dataReply._e1D();
                    if (item._uyA > 0L && data.Length + item._U1d() > item._uyA)
                    {
                      data = StringUtil._UGD(data, 0, (int) (item._uyA - item._U1d()));
                      limitReached = true;
                    }
                    item._keb(item._5MB() + data.Length);
                    item._JcE(data.Length);
                    Core.StreamHelper output = item._slE();
                    if (output != null)
                    {
                      if (transferMode == 1 && ProtocolUtil.BytesDiffer(localEol, serverEol))
                        ProtocolUtil.WriteReplaced(output, data, serverEol, localEol);
                      else
                        output._Pxd(data);
                    }
                    int percent = item._iSe() != 0L ? (int) ((double) item._5MB() / (double) item._iSe() * 100d) : -1;
                    bool[] cancel = new bool[1] { limitReached };
                    NotifyTransfer(1, item._3eE(), item._U9c(), item._5MB(), percent, data, cancel);
                    finished = cancel[0];
                  }
                  else
                  {
                    if (SshProtocolBase._6MA(dataReply) == 101)
                      finished = lastStatusCode == 1;
                  }
                }
                catch (EngineException ex)
                {
                  failure = ex;
                }
                catch (System.IO.IOException ex)
                {
                  string message = "Cannot write LocalFile: " + EngineException._jNc(ex);
                  failure = new EngineException(_HIA, message);
                }
                if (finished || failure != null)
                {
                  finishedAny = true;
                  item._vpc();
                  // The remote close is skipped only for a failure with code 201. A close error
                  // becomes the item's failure if it had none; otherwise it is reported separately
                  // with NotifyError.
                  if (failure == null || failure._55A() != 201)
                  {
                    try
                    {
                      CloseRemoteFile(item._DWB());
                    }
                    catch (EngineException ex)
                    {
                      if (failure == null)
                        failure = ex;
                      else
                        NotifyError(ex._55A(), "Failed to close remote file: " + ex._WZD(), item._3eE(), item._U9c());
                    }
                  }
                }
                if (failure != null)
                {
                  if (singleTransfer)
                    throw failure;
                  NotifyError(failure._55A(), failure._WZD(), item._3eE(), item._U9c());
                }
                else if (finished)
                {
                  NotifyEndTransfer(1, item._3eE(), item._U9c());
                  if (preserveFileTime)
                    SetLocalFileTimes(item._3eE(), item._UMD(), item._LpB(), item._3bd());
                }
              }
            }
            int position = 0;
            while (finishedAny && position < transfers._zNE())
            {
              if (((TransferItem) transfers._ikd(position))._Mwd())
                transfers._3pd(position);
              else
                ++position;
            }
            // Only in queued mode: OnDisconnectedInternal(0) is called and free slots are refilled
            // from the queue.
            if (!directTransfer)
            {
              OnDisconnectedInternal(0);
              StartQueuedTransfers(transfers);
            }
            if (transfers._zNE() <= 0)
              return;
            singleTransfer = singleTransfer && transfers._zNE() <= 1;
          }
        }
        finally
        {
          CleanupTransfers(transfers);
        }
      }
    }

    /// <summary>
    /// Pipelined upload with the same state scheme as DownloadAsync. It adds states 8 and 9, which
    /// set the remote file times after the close when preserveFileTime is on. Action 5 starts each
    /// item with a stat, so the open reply can move the write offset to the remote size; action 4
    /// goes straight to open. A direct single upload reads from uploadStream or from localFile
    /// opened at startByte. Queued pairs open their local files from the start.
    /// </summary>
    private void UploadAsync()
    {
      Core.ObjectList transfers = new Core.ObjectList();
      bool singleTransfer = false;
      bool directTransfer = false;
      byte[] buffer;
      byte[] lastChunk;
      EngineException failure;
      object lockObject = _Pd;
      bool lockTaken = false;
      try
      {
        System.Threading.Monitor.Enter(lockObject, ref lockTaken);
        _1VE();
        if (queuedTransfers._zNE() <= 0)
        {
          singleTransfer = true;
          directTransfer = true;
          long[] fileSize = new long[1];
          Core.StreamHelper input = null;
          try
          {
            if (uploadStream == null)
              input = TransferItem._HR(localFile, fileSize, startByte);
          }
          catch (EngineException ex)
          {
            if (input != null)
            {
              try
              {
                input._lH();
              }
              catch (System.IO.IOException)
              {
              }
            }
            throw ex;
          }
          TransferItem first = new TransferItem(remoteFile, null);
          first._uyA = transferredDataLimit;
          first._keb(startByte);
          first._W3e(localFile);
          first._8xD(remoteFile);
          first._8O._oDC(maxOutstandingPackets);
          // Action 4 skips the stat; action 5 starts at state 0 to learn the remote size.
          if (currentAction == 4)
            first._8O._nsA(3);
          else if (currentAction == 5)
            first._8O._nsA(0);
          try
          {
            if (uploadStream != null)
            {
              try
              {
                // A caller stream is moved past startByte with _Pxc. A failure is reported through
                // OnError, and the upload goes on.
                if (startByte > 0L)
                  uploadStream._Pxc(startByte);
              }
              catch (System.IO.IOException)
              {
                OnError(_6bc, "Failed to skip '" + startByte + "' bytes for upload stream.");
              }
              first._ZM("", uploadStream, _Nt);
              try
              {
                // Size for progress is the stream's _dZe() plus startByte under action 4. For a
                // local file it is fileSize[0] minus startByte, except under action 4, where
                // fileSize[0] is kept. Action 4 also passes startByte to _w6c, as each write later
                // passes its count. For example, with fileSize[0] 1000 and startByte 400 under
                // action 4, the size is 1000 and _w6c already holds 400.
                first._H6d(uploadStream._dZe() + (currentAction == 4 ? startByte : 0L));
              }
              catch (System.Exception)
              {
              }
            }
            else
            {
              first._ZM(localFile, input, true);
              first._H6d(fileSize[0] - (currentAction == 4 ? 0L : startByte));
            }
            if (currentAction == 4)
              first._w6c(startByte);
          }
          catch (EngineException ex)
          {
            try
            {
              first._vpc();
              CloseRemoteFile(first._DWB());
            }
            catch (EngineException)
            {
            }
            throw ex;
          }
          transfers.Add((object) first);
          NotifyStartTransfer(0, first._3eE(), first._U9c());
        }
      }
      finally
      {
        if (lockTaken)
          System.Threading.Monitor.Exit(lockObject);
      }
      if (!_eFA())
      {
        string message = "Connection closed unexpectedly.";
        throw new EngineException(_9Kc, message);
      }
      // One read buffer of maxFileData bytes serves every item. lastChunk keeps a copy of the last
      // data sent for the progress event. failure carries an error from the send step to the
      // finish check further down.
      buffer = new byte[maxFileData];
      lastChunk = null;
      failure = null;
      lockObject = _Pd;
      lockTaken = false;
      try
      {
        System.Threading.Monitor.Enter(lockObject, ref lockTaken);
        try
        {
          while (queuedTransfers._zNE() > 0 || transfers._zNE() > 0)
          {
            if (queuedTransfers._zNE() > 0)
            {
              if (interrupted && transfers._zNE() == 0)
                return;
              while (!interrupted && (queuedTransfers._zNE() >= 2 && transfers._zNE() < simultaneousTransferLimit))
              {
                if (!_eFA())
                {
                  string message = "Connection closed unexpectedly.";
                  throw new EngineException(_9Kc, message);
                }
                string queuedRemote = (string) queuedTransfers._ikd(0);
                string queuedLocal = (string) queuedTransfers._ikd(1);
                queuedTransfers._3pd(0);
                queuedTransfers._3pd(0);
                try
                {
                  TransferItem queued = new TransferItem(queuedRemote, null);
                  queued._W3e(queuedLocal);
                  queued._8xD(queuedRemote);
                  queued._8O._oDC(maxOutstandingPackets);
                  if (currentAction == 4)
                    queued._8O._nsA(3);
                  else if (currentAction == 5)
                    queued._8O._nsA(0);
                  long[] fileSize = new long[1];
                  Core.StreamHelper input = null;
                  try
                  {
                    input = TransferItem._HR(queuedLocal, fileSize, 0L);
                    queued._ZM(queuedLocal, input, true);
                    queued._H6d(fileSize[0]);
                    NotifyStartTransfer(0, queued._3eE(), queued._U9c());
                  }
                  catch (EngineException ex)
                  {
                    if (input != null)
                    {
                      try
                      {
                        input._lH();
                      }
                      catch (System.IO.IOException)
                      {
                      }
                    }
                    throw ex;
                  }
                  if (queued != null)
                    transfers.Add((object) queued);
                }
                catch (EngineException ex)
                {
                  NotifyError(ex._55A(), ex._WZD(), queuedLocal, queuedRemote);
                }
              }
            }
            for (int index = 0; index < transfers._zNE(); ++index)
            {
              if (!_eFA())
              {
                string message = "Connection closed unexpectedly.";
                throw new EngineException(_9Kc, message);
              }
              TransferItem item = (TransferItem) transfers._ikd(index);
              if (item._Mwd())
                item._8O._nsA(1);
              else
              {
                if (interrupted && !item._8O._Rac())
                {
                  if (3 < item._8O._3ud() && item._8O._3ud() < 6)
                    item._8O._nsA(6);
                  else if (item._8O._3ud() <= 3)
                    item._8O._nsA(10);
                }
                if (item._8O._3ud() == 0 && !item._8O._Rac())
                {
                  if (currentAction == 5)
                  {
                    if (item._U9c().Length == 0)
                    {
                      string message = "You must set RemoteFile before attempting a download or upload.";
                      throw new EngineException(1107, message);
                    }
                    string statPath = item._U9c();
                    if (!statPath.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal))
                      statPath = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, item._U9c());
                    SftpPacket statRequest = ProtocolUtil.CreateRequest(17);
                    statRequest._6zE(statPath, _AUc());
                    if (NegotiatedVersion >= 4)
                      statRequest._K7b(65535);
                    SendPacket(statRequest);
                    item._8O._W7A(requestId);
                    item._8O._nsA(2);
                  }
                  else
                  {
                    // Action 4 items skip the stat and go straight to state 3; continue also skips
                    // reply handling for this pass.
                    item._8O._nsA(3);
                    continue;
                  }
                }
                else if (item._8O._3ud() == 3 && !item._8O._Rac())
                {
                  if (item._U9c().Length == 0)
                  {
                    string message = "You must set RemoteFile before attempting a download or upload.";
                    throw new EngineException(1107, message);
                  }
                  SftpPacket openRequest = ProtocolUtil.BuildOpenRequest(remotePath, item._U9c(), currentAction, startByte, NegotiatedVersion, transferMode, overwrite, allowBackslash, ProcessorBase._CyD, _AUc());
                  SendPacket(openRequest);
                  item._8O._W7A(requestId);
                  item._8O._nsA(4);
                }
                else if (item._8O._3ud() == 5 && !item._8O._Rac())
                {
                  // In real-time mode, the first time an item is transferring it gets a
                  // DateStamper deadline built from realTimeUploadAgeLimit.
                  if (realTimeUpload && item._yFD() == null)
                    item._GrB(new DateStamper()._vkD(realTimeUploadAgeLimit));
                  try
                  {
                    int count = item._xH()._9Ad(buffer, 0, buffer.Length);
                    // No data was read. In real-time mode the item waits (continue) while the
                    // deadline's _XaA against the current stamp is positive. Otherwise it goes to
                    // close once _Kvd() is 0.
                    if (count <= 0)
                    {
                      if (realTimeUpload && item._yFD()._XaA(DateStamper._kyD()) > 0)
                        continue;
                      if (item._8O._Kvd() == 0)
                        item._8O._nsA(6);
                    }
                    else
                    {
                      SftpPacket writeRequest = ProtocolUtil.CreateRequest(6);
                      writeRequest._OBb(item._DWB());
                      writeRequest._kdf(item._5MB());
                      // ASCII conversion can change the length. If 10 one-byte line ends become
                      // two-byte ones, 100 bytes become 110, and the size is raised by 10 unless
                      // in real-time mode.
                      if (transferMode == 1 && ProtocolUtil.BytesDiffer(localEol, serverEol))
                      {
                        int originalCount = count;
                        lastChunk = ProtocolUtil.ReplaceBytes(buffer, localEol, serverEol, count);
                        count = lastChunk.Length;
                        writeRequest._KZd(lastChunk, 0, count);
                        if (!realTimeUpload)
                          item._H6d(item._iSe() + (count - originalCount));
                      }
                      else
                      {
                        writeRequest._KZd(buffer, 0, count);
                        lastChunk = new byte[count];
                        Core.ArrayCopyHelper._0de(buffer, 0, lastChunk, 0, count);
                      }
                      SendPacket(writeRequest);
                      item._8O._W7A(requestId);
                      // The write offset and sent count move forward when the WRITE is sent, not
                      // when the server acknowledges it.
                      item._keb(item._5MB() + count);
                      item._w6c(count);
                    }
                  }
                  catch (EngineException ex)
                  {
                    failure = ex;
                  }
                  catch (System.IO.IOException ex)
                  {
                    string message = "Cannot read LocalFile: " + EngineException._jNc(ex);
                    failure = new EngineException(_6bc, message);
                  }
                }
                else if (item._8O._3ud() == 6 && !item._8O._Rac())
                {
                  SftpPacket closeRequest = ProtocolUtil.CreateRequest(4);
                  closeRequest._OBb(item._DWB());
                  SendPacket(closeRequest);
                  item._8O._W7A(requestId);
                  item._8O._nsA(7);
                }
                else if (item._8O._3ud() == 8 && !item._8O._Rac())
                {
                  SftpPacket setTimesRequest = BuildSetTimesPacket(item);
                  SendPacket(setTimesRequest);
                  item._8O._W7A(requestId);
                  item._8O._nsA(9);
                }
                _tPC();
                try
                {
                  if (receivedPackets._zNE() > 0)
                  {
                    int oldestId = requestId;
                    for (int other = 0; other < transfers._zNE(); ++other)
                    {
                      TransferItem candidate = (TransferItem) transfers._ikd(other);
                      if (candidate._8O._Kvd() > 0 && candidate._8O._e2A() < oldestId)
                      {
                        item = candidate;
                        oldestId = candidate._8O._e2A();
                      }
                    }
                    // Replies are matched to the item with the oldest outstanding request, as in
                    // DownloadAsync.
                    if (((SftpPacket) receivedPackets._ikd(0))._aqd(1) > oldestId)
                      continue;
                    if (item._8O._3ud() == 2)
                    {
                      // A failed stat, such as for a missing file, is ignored; the item then opens
                      // without attributes and writes from its own offset.
                      try
                      {
                        SftpPacket attributesReply = ReceiveResponse(105, 0, oldestId, "Get file properties");
                        item._8O._OFc = new ICertificateStore(attributesReply, NegotiatedVersion);
                      }
                      catch (EngineException)
                      {
                      }
                      item._8O._U5d(oldestId);
                      item._8O._nsA(3);
                    }
                    else if (item._8O._3ud() == 4)
                    {
                      SftpPacket handleReply = null;
                      // In a direct transfer an open error ends the loop. For a queued item, _lH
                      // is called on the local input, the item is set to state 10, the error is
                      // reported, and the pass moves on.
                      if (directTransfer)
                      {
                        handleReply = ReceiveResponse(102, 0, oldestId, "Open remote file");
                      }
                      else
                      {
                        try
                        {
                          handleReply = ReceiveResponse(102, 0, oldestId, "Open remote file");
                        }
                        catch (EngineException ex)
                        {
                          if (item._xH() != null)
                          {
                            try
                            {
                              item._xH()._lH();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                          }
                          item._8O._U5d(oldestId);
                          item._8O._nsA(10);
                          NotifyError(ex._55A(), ex._WZD(), item._3eE(), item._U9c());
                          continue;
                        }
                      }
                      if (failure == null)
                      {
                        item._pcA(handleReply._e1D());
                        // Action 5 with attributes continues writing at the remote size. startByte
                        // is cleared only now, because the OPEN sent in state 3 read it.
                        if (currentAction == 5 && item._8O._OFc != null)
                          item._keb(item._8O._OFc._WOB);
                        item._8O._nsA(5);
                      }
                      startByte = 0L;
                      item._8O._U5d(oldestId);
                    }
                    else if (item._8O._3ud() == 5)
                    {
                      try
                      {
                        ReceiveResponse(101, 0, oldestId, "Write remote file");
                      }
                      catch (EngineException ex)
                      {
                        // A WRITE rejected with 1103 while more writes are outstanding is not
                        // thrown yet: _oDC gets the current _Kvd() and the pass continues. The
                        // error is thrown only when it arrives with no other write still
                        // outstanding.
                        if (ex._55A() == 1103)
                        {
                          item._8O._U5d(oldestId);
                          if (item._8O._Kvd() > 0)
                          {
                            item._8O._oDC(item._8O._Kvd());
                            continue;
                          }
                        }
                        throw ex;
                      }
                      item._8O._U5d(oldestId);
                      // Progress is the sent count _v9D() over size. Real-time uploads and a size
                      // of 0 report -1.
                      int percent = item._iSe() != 0L && !realTimeUpload ? (int) ((double) item._v9D() / (double) item._iSe() * 100d) : -1;
                      bool[] cancel = new bool[1];
                      NotifyTransfer(0, item._3eE(), item._U9c(), item._v9D(), percent, lastChunk, cancel);
                      if (cancel[0])
                        item._8O._nsA(6);
                      if (realTimeUpload)
                        item._GrB(new DateStamper()._vkD(realTimeUploadAgeLimit));
                    }
                    else if (item._8O._3ud() == 7)
                    {
                      SftpPacket closeReply = ReceiveResponse(103, 1, oldestId, "Close file handle");
                      item._8O._U5d(oldestId);
                      if (SshProtocolBase._6MA(closeReply) == 101 && item._8O._Kvd() == 0)
                      {
                        // After the close, times are set only when preserveFileTime is on and the
                        // run was not interrupted.
                        if (preserveFileTime && !interrupted)
                          item._8O._nsA(8);
                        else
                          item._8O._nsA(10);
                      }
                    }
                    else if (item._8O._3ud() == 9)
                    {
                      SftpPacket setTimesReply = ReceiveResponse(101, 0, oldestId, "Set file properties");
                      item._8O._U5d(oldestId);
                      if (SshProtocolBase._6MA(setTimesReply) == 101 && item._8O._Kvd() == 0)
                        item._8O._nsA(10);
                    }
                  }
                }
                catch (EngineException ex)
                {
                  failure = ex;
                }
                bool finished = false;
                if (item._8O._3ud() == 10 || failure != null)
                {
                  item._vpc();
                  finished = true;
                }
                if (failure != null)
                {
                  if (singleTransfer)
                    throw failure;
                  NotifyError(failure._55A(), failure._WZD(), item._3eE(), item._U9c());
                  // failure is cleared after reporting, because the same variable serves every
                  // item in the pass.
                  failure = null;
                }
                else if (finished)
                  NotifyEndTransfer(0, item._3eE(), item._U9c());
              }
            }
            for (int index = 0; index < transfers._zNE();)
            {
              TransferItem item = (TransferItem) transfers._ikd(index);
              if (!item._Mwd() && item._8O._3ud() != 10 && item._8O._3ud() != 1)
                ++index;
              else
                transfers._3pd(index);
            }
          }
        }
        finally
        {
          CheckInterrupted();
          CleanupTransfers(transfers);
        }
      }
      finally
      {
        if (lockTaken)
          System.Threading.Monitor.Exit(lockObject);
      }
    }

    /// <summary>
    /// Sequential upload. A direct single upload pipelines its writes: each WRITE is sent without
    /// waiting and its id kept in pendingWrites. Replies that have already arrived are consumed
    /// after each send, and all remaining replies are collected before the remote file is closed.
    /// Queued uploads wait for each WRITE through SendAndReceive. An empty read finishes an item,
    /// unless real-time waiting applies. With preserveFileTime, the file times are set after a
    /// successful close.
    /// </summary>
    private void UploadSync()
    {
      Core.ObjectList transfers = new Core.ObjectList();
      bool singleTransfer = false;
      Core.ObjectList pendingWrites = null;
      lock (_Pd)
      {
        _1VE();
        if (queuedTransfers._zNE() > 0)
          StartQueuedTransfers(transfers);
        else
        {
          pendingWrites = new Core.ObjectList();
          singleTransfer = true;
          long[] fileSize = new long[1];
          Core.StreamHelper input = null;
          try
          {
            if (uploadStream == null)
              input = TransferItem._HR(localFile, fileSize, startByte);
          }
          catch (EngineException ex)
          {
            if (input != null)
            {
              try
              {
                input._lH();
              }
              catch (System.IO.IOException)
              {
              }
            }
            throw ex;
          }
          TransferItem first = null;
          try
          {
            first = OpenTransferItem(remoteFile, startByte);
          }
          catch (EngineException ex)
          {
            if (input != null)
            {
              try
              {
                input._lH();
              }
              catch (System.IO.IOException)
              {
              }
            }
            // When the open fails, _lH is called on the local input, and on a caller's
            // uploadStream only when _Nt is set.
            if (uploadStream != null && _Nt)
            {
              try
              {
                uploadStream._lH();
              }
              catch (System.IO.IOException)
              {
              }
            }
            throw ex;
          }
          try
          {
            if (uploadStream != null)
            {
              try
              {
                if (startByte > 0L)
                  uploadStream._Pxc(startByte);
              }
              catch (System.IO.IOException)
              {
                OnError(_6bc, "Failed to skip '" + startByte + "' bytes for upload stream.");
              }
              first._ZM("", uploadStream, _Nt);
              try
              {
                first._H6d(uploadStream._dZe() + (currentAction == 4 ? startByte : 0L));
              }
              catch (System.IO.IOException)
              {
              }
            }
            else
            {
              first._ZM(localFile, input, true);
              first._H6d(fileSize[0] - (currentAction == 4 ? 0L : startByte));
            }
            if (currentAction == 4)
              first._w6c(startByte);
          }
          catch (EngineException ex)
          {
            try
            {
              first._vpc();
              CloseRemoteFile(first._DWB());
            }
            catch (EngineException)
            {
            }
            throw ex;
          }
          transfers.Add((object) first);
          NotifyStartTransfer(0, first._3eE(), first._U9c());
          startByte = 0L;
        }
      }
      if (!_eFA())
      {
        string message = "Connection closed unexpectedly.";
        throw new EngineException(_9Kc, message);
      }
      lock (_Pd)
      {
        try
        {
          byte[] buffer = new byte[maxFileData];
          while (true)
          {
            bool finishedAny = false;
            for (int index = 0; index < transfers._zNE(); ++index)
            {
              if (!_eFA())
              {
                string message = "Connection closed unexpectedly.";
                throw new EngineException(_9Kc, message);
              }
              CheckInterrupted();
              _uob();
              TransferItem item = (TransferItem) transfers._ikd(index);
              if (item._Mwd())
                finishedAny = true;
              else
              {
                if (realTimeUpload && item._yFD() == null)
                  item._GrB(new DateStamper()._vkD(realTimeUploadAgeLimit));
                EngineException failure = null;
                bool finished = false;
                byte[] chunk = null;
                try
                {
                  int count = item._xH()._9Ad(buffer, 0, buffer.Length);
                  if (count <= 0)
                  {
                    if (realTimeUpload && item._yFD()._XaA(DateStamper._kyD()) > 0)
                      continue;
                    finished = true;
                  }
                  if (!finished)
                  {
                    SftpPacket writeRequest = ProtocolUtil.CreateRequest(6);
                    writeRequest._OBb(item._DWB());
                    writeRequest._kdf(item._5MB());
                    if (transferMode == 1 && ProtocolUtil.BytesDiffer(localEol, serverEol))
                    {
                      int originalCount = count;
                      chunk = ProtocolUtil.ReplaceBytes(buffer, localEol, serverEol, count);
                      count = chunk.Length;
                      writeRequest._KZd(chunk, 0, count);
                      if (!realTimeUpload)
                        item._H6d(item._iSe() + (count - originalCount));
                    }
                    else
                    {
                      writeRequest._KZd(buffer, 0, count);
                      chunk = new byte[count];
                      Core.ArrayCopyHelper._0de(buffer, 0, chunk, 0, count);
                    }
                    lastStatusCode = 0;
                    if (pendingWrites != null)
                    {
                      SendPacket(writeRequest);
                      pendingWrites._DOD(requestId);
                      if (pendingWrites._zNE() > 200)
                        OnDisconnectedInternal(0);
                      // Replies are consumed in send order by taking ids from the front of
                      // pendingWrites. Only the first error is kept, and the id is removed in
                      // finally, also when the reply fails.
                      while (receivedPackets._zNE() > 0)
                      {
                        try
                        {
                          try
                          {
                            ReceiveResponse(101, 0, (int) pendingWrites._dCD(0), "Write remote file");
                          }
                          catch (EngineException ex)
                          {
                            if (failure == null)
                              failure = ex;
                          }
                        }
                        finally
                        {
                          pendingWrites._3pd(0);
                        }
                      }
                    }
                    else
                    {
                      SendAndReceive(writeRequest, 101, 0, "Write remote file");
                    }
                    item._keb(item._5MB() + count);
                    item._w6c(count);
                    int percent = item._iSe() != 0L && !realTimeUpload ? (int) ((double) item._v9D() / (double) item._iSe() * 100d) : -1;
                    bool[] cancel = new bool[1];
                    NotifyTransfer(0, item._3eE(), item._U9c(), item._v9D(), percent, chunk, cancel);
                    finished = cancel[0];
                    if (realTimeUpload)
                    {
                      item._GrB(new DateStamper()._vkD(realTimeUploadAgeLimit));
                    }
                  }
                }
                catch (EngineException ex)
                {
                  failure = ex;
                }
                catch (System.IO.IOException ex)
                {
                  string message = "Cannot read LocalFile: " + EngineException._jNc(ex);
                  failure = new EngineException(_6bc, message);
                }
                SftpPacket setTimesRequest = null;
                if (finished || failure != null)
                {
                  finishedAny = true;
                  // The set-times request is built before the item is closed, and it is sent only
                  // after the remote close succeeds. A failure to set the times goes to OnError
                  // and does not fail the transfer.
                  if (failure == null && finished && preserveFileTime)
                    setTimesRequest = BuildSetTimesPacket(item);
                  item._vpc();
                  try
                  {
                    while (pendingWrites != null && pendingWrites._zNE() > 0)
                    {
                      try
                      {
                        try
                        {
                          ReceiveResponse(101, 0, (int) pendingWrites._dCD(0), "Write remote file");
                        }
                        catch (EngineException ex)
                        {
                          if (failure == null)
                            failure = ex;
                        }
                      }
                      finally
                      {
                        pendingWrites._3pd(0);
                      }
                    }
                    // After the single upload ends, pendingWrites is null, so the refill step
                    // below runs from then on and picks up pairs queued in the meantime.
                    pendingWrites = null;
                    CloseRemoteFile(item._DWB());
                  }
                  catch (EngineException ex)
                  {
                    failure = ex;
                  }
                }
                if (failure != null)
                {
                  if (singleTransfer)
                    throw failure;
                  NotifyError(failure._55A(), failure._WZD(), item._3eE(), item._U9c());
                }
                else if (finished)
                {
                  if (setTimesRequest != null)
                  {
                    try
                    {
                      SendAndReceive(setTimesRequest, 101, 0, "Set file properties");
                    }
                    catch (System.Exception ex)
                    {
                      OnError(1100, "Failed to set remote file times. (" + EngineException._jNc(ex) + ")");
                    }
                  }
                  NotifyEndTransfer(0, item._3eE(), item._U9c());
                }
              }
            }
            int position = 0;
            while (finishedAny && position < transfers._zNE())
            {
              if (((TransferItem) transfers._ikd(position))._Mwd())
                transfers._3pd(position);
              else
                ++position;
            }
            if (pendingWrites == null)
            {
              OnDisconnectedInternal(0);
              StartQueuedTransfers(transfers);
            }
            if (transfers._zNE() <= 0)
              return;
            singleTransfer = singleTransfer && transfers._zNE() <= 1;
          }
        }
        finally
        {
          CleanupTransfers(transfers);
        }
      }
    }

    /// <summary>
    /// Builds, without sending, a request carrying the local file's three times, with attribute
    /// flags 56. From version 4 it is SSH_FXP_FSETSTAT on the item's handle; before that,
    /// SSH_FXP_SETSTAT on remotePath plus the remote name. Any exception is reported through
    /// OnError, and the request built so far, possibly null, is returned.
    /// </summary>
    private SftpPacket BuildSetTimesPacket(TransferItem item)
    {
      SftpPacket request = null;
      try
      {
        Core.FilePath file;
        if (NegotiatedVersion >= 4)
        {
          request = ProtocolUtil.CreateRequest(10);
          request._OBb(item._DWB());
        }
        else
        {
          string path = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, item._U9c());
          request = ProtocolUtil.CreateRequest(9);
          request._6zE(path, _AUc());
        }
        ICertificateStore attributes = new ICertificateStore();
        file = new Core.FilePath(item._3eE());
        attributes._8PE(56);
        attributes._AiD(file._Wae());
        attributes._VMB(file._PJB());
        attributes._ClB(file._z0d());
        attributes._Mrd(request, NegotiatedVersion);
      }
      catch (System.Exception ex)
      {
        OnError(1100, "Failed to set remote file times. (" + EngineException._jNc(ex) + ")");
      }
      return request;
    }

    /// <summary>
    /// Called at each loop step of listings and sequential transfers and in the finally block of
    /// the async transfers. When checkInterrupt is on, it calls HashtableHelper._1we on _Pd. It
    /// then throws _npA "Interrupted." if CloseSession has set the flag.
    /// </summary>
    private void CheckInterrupted()
    {
      if (!checkInterrupt)
        return;
      lock (_Pd)
      {
        HashtableHelper._1we(_Pd, 0);
        if (interrupted)
          throw new EngineException(_npA, "Interrupted.");
      }
    }

    /// <summary>
    /// Adds "/" to a non-empty path when normalizeRemotePath is on: "/home/u" becomes "/home/u/". A
    /// path ending in "/", "." or ".." is left unchanged, and so is every path when
    /// normalizeRemotePath is off.
    /// </summary>
    private string AppendTrailingSlash(
      string path)
    {
      if (!StringUtil._DRA(path) && normalizeRemotePath && !path.EndsWith("/", System.StringComparison.Ordinal) && (!path.EndsWith(".", System.StringComparison.Ordinal) && !path.EndsWith("..", System.StringComparison.Ordinal)))
        return path + "/";
      return path;
    }

    /// <summary>
    /// Resolves path with SSH_FXP_REALPATH, adding realPathControlFlag as a control byte only for
    /// the values 2 and 3. Status 2 is accepted and turned into 1106 "path does not exist".
    /// Otherwise the first name in the NAME reply is returned, with PathConstants._RyC appended if
    /// it is missing.
    /// </summary>
    private string CanonicalizePath(
      string path)
    {
      SftpPacket request = ProtocolUtil.CreateRequest(16);
      request._6zE(path, _AUc());
      if (realPathControlFlag == 2 || realPathControlFlag == 3)
        request._ApD((byte) realPathControlFlag);
      SftpPacket reply = SendAndReceive(request, 104, 2, "Canonicalize path");
      if (lastStatusCode == 2)
      {
        string message = "Cannot resolve path \"" + path + "\": path does not exist.";
        throw new EngineException(1106, message);
      }
      reply._sGA();
      path = reply._bxe(_AUc());
      if (!path.EndsWith(PathConstants._RyC, System.StringComparison.Ordinal))
        path += PathConstants._RyC;
      return path;
    }

    public bool RemoteFileExists()
    {
      return RemotePathExists(remoteFile);
    }

    /// <summary>
    /// Returns false while disconnected, without sending anything. Relative names are joined to
    /// remotePath, and SSH_FXP_STAT is sent, with flags 0 from version 4. Status 2 is allowed, so a
    /// missing file gives false and an ATTRS reply gives true; any other status error throws.
    /// </summary>
    public bool RemotePathExists(
      string path)
    {
      if (!_eFA())
        return false;
      if (!path.StartsWith(ProtocolUtil.NormalizeSeparator(allowBackslash, ProcessorBase._CyD), System.StringComparison.Ordinal))
        path = ProtocolUtil.CombineRemotePath(allowBackslash, remotePath, path);
      SftpPacket request = ProtocolUtil.CreateRequest(17);
      request._6zE(path, _AUc());
      if (NegotiatedVersion >= 4)
        request._K7b(0);
      SftpPacket reply = SendAndReceive(request, 105, 2, "Get file properties");
      if (SshProtocolBase._6MA(reply) == 101)
        return lastStatusCode != 2;
      return SshProtocolBase._6MA(reply) == 105;
    }

    /// <summary>
    /// Loads the attributes on first use: from the helper session in channel mode, otherwise
    /// through action 13, which stores them in fileAttributes. If that action fails while
    /// suppressErrors is on, null is returned.
    /// </summary>
    public ICertificateStore GetCachedFileAttributes()
    {
      if (fileAttributes == null)
      {
        if (useChannel)
          fileAttributes = sftpSession.GetAttributes(false);
        else
          RunAction(13);
      }
      return fileAttributes;
    }

    public void SetCachedFileAttributes(
      ICertificateStore attributes)
    {
      fileAttributes = attributes;
    }

    public string FormatFileTime(
      long time)
    {
      return ProtocolUtil.FormatTimestamp(time, fileTimeFormat, null);
    }

    /// <summary>
    /// Applies each positive time separately. A failure for one is reported with OnError 1100, and
    /// the remaining times are still tried.
    /// </summary>
    private void SetLocalFileTimes(
      string path,
      long modifiedTime,
      long accessedTime,
      long creationTime)
    {
      Core.FilePath file = new Core.FilePath(path);
      if (modifiedTime > 0L)
      {
        try
        {
          file._WYb(modifiedTime);
        }
        catch (System.Exception)
        {
          OnError(1100, "Failed to set last modified time. (file: " + path + ")");
        }
      }
      if (accessedTime > 0L)
      {
        try
        {
          file._Jab(accessedTime);
        }
        catch (System.Exception)
        {
          OnError(1100, "Failed to set last accessed time. (file: " + path + ")");
        }
      }
      if (creationTime <= 0L)
        return;
      try
      {
        file._aSd(creationTime);
      }
      catch (System.Exception)
      {
        OnError(1100, "Failed to set creation time. (file: " + path + ")");
      }
    }

    public override void OnServerDisconnect(
      int code,
      string description)
    {
      if (events == null)
        return;
      events.FireConnected(code, description);
    }

    /// <summary>
    /// Rebuilds SFTP packets from channel data, where one call may hold part of a packet or several
    /// packets. In readState 0, the 4-byte length is collected in lengthBuffer across calls; in
    /// readState 1, the body is copied into packetBuffer. A finished packet is queued in
    /// receivedPackets through InsertSorted and _ZXb is called on _Pd. The loop then goes on with
    /// any bytes left over for the next packet.
    /// </summary>
    protected internal override void OnChannelDataReceived(
      SshChannel sourceChannel,
      SftpPacket data)
    {
      // The first int read from data is taken as the number of bytes to consume.
      int remaining = data._sGA();
      int count = 0;
      while (remaining > 0)
      {
        if (readState == 0)
        {
          count = System.Math.Min(remaining, 4 - lengthBytesRead);
          data._VAb(lengthBuffer, lengthBytesRead, count);
          lengthBytesRead += count;
          remaining -= count;
          if (lengthBytesRead >= 4)
          {
            packetLength = StringUtil._eoA(lengthBuffer, 0);
            // A negative length, meaning the top bit is set, throws. lengthBytesRead is reset
            // first, so later data starts a new length field.
            if (packetLength < 0)
            {
              lengthBytesRead = 0;
              throw new EngineException(_RgC, "Received invalid SFTP packet length: " + packetLength + ".");
            }
            packetBytesRead = 0;
            readState = 1;
          }
        }
        else
        {
          count = System.Math.Min(remaining, packetLength - packetBytesRead);
          // packetBuffer grows by doubling, capped at the packet length. With a 33024-byte buffer
          // and a 70000-byte packet, it grows to 66048, then to 70000.
          if (packetBytesRead + count > packetBuffer.Length)
            System.Array.Resize(ref packetBuffer, (int) System.Math.Min((long) packetLength, System.Math.Max((long) packetBuffer.Length * 2L, (long) packetBytesRead + count)));
          data._VAb(packetBuffer, packetBytesRead, count);
          packetBytesRead += count;
          remaining -= count;
          if (packetBytesRead == packetLength)
          {
            SftpPacket packet = new SftpPacket(packetBuffer, 0, packetLength);
            packet._EXd();
            ProtocolUtil.InsertSorted(packet, receivedPackets);
            lengthBytesRead = 0;
            readState = 0;
            HashtableHelper._ZXb(_Pd);
          }
        }
      }
    }

    public override void OnChannelData(
      string channelId,
      int code,
      string description,
      string extra)
    {
      if (events == null)
        return;
      events.FireConnectionStatus(channelId, code, description);
    }

    protected internal override void OnChannelClose(
      SshChannel closedChannel)
    {
      base.OnChannelClose(closedChannel);
      if (loggingOff)
        return;
      _crd(false, false);
    }

    /// <summary>
    /// Drops an entry whose _fSA() equals an IgnoreEntries value lowercased with the invariant
    /// culture; string Equals here is an exact ordinal comparison. Otherwise the entry is stored
    /// and FireDirList is raised with its fields. ListDirectory and OnEnvelope both add entries
    /// through this method.
    /// </summary>
    public void AddDirectoryEntry(
      DirectoryEntry entry)
    {
      for (int index = 0; index < ignoreEntries.Length; ++index)
      {
        if (entry._fSA().Equals(ignoreEntries[index].ToLower(System.Globalization.CultureInfo.InvariantCulture)))
          return;
      }
      directoryListing._DOD((object) entry);
      if (events == null)
        return;
      events.FireDirList(entry._yV(), entry._fSA(), entry._xb(), entry._B2c(), entry._85d(), entry._XE());
    }

    public override void OnDisconnect(
      int code,
      string description)
    {
      if (events == null)
        return;
      events.FireDisconnected(code, description);
    }

    /// <summary>
    /// The Notify* and On* forwarders below do nothing when no IFtpClientEvents sink was set.
    /// </summary>
    public void NotifyEndTransfer(
      int direction,
      string localName,
      string remoteName)
    {
      if (events == null)
        return;
      events.FireEndTransfer(direction, localName, remoteName);
    }

    public override void OnProtocolError(
      int code,
      string description)
    {
      NotifyError(code, description, "", "");
    }

    public void NotifyError(
      int code,
      string description,
      string localName,
      string remoteName)
    {
      if (events == null)
        return;
      events.FireError(code, description, localName, remoteName);
    }

    public void NotifyStartTransfer(
      int direction,
      string localName,
      string remoteName)
    {
      if (events == null)
        return;
      events.FireStartTransfer(direction, localName, remoteName);
    }

    public void NotifyTransfer(
      int direction,
      string localName,
      string remoteName,
      long bytesTransferred,
      int percentDone,
      byte[] text,
      bool[] cancel)
    {
      if (events == null)
        return;
      events.FireTransfer(direction, localName, remoteName, bytesTransferred, percentDone, text, cancel);
    }

    public string GetCurrentState()
    {
      return "";
    }

    /// <summary>
    /// ISegmentCallbacks members forward to the Notify* methods: open reports an error, data
    /// reports progress, list reports a start and close reports an end. OnEnvelope feeds
    /// AddDirectoryEntry, so IgnoreEntries applies there too.
    /// </summary>
    public void OnSegmentOpen(
      string context,
      int code,
      string description,
      string localName,
      string remoteName)
    {
      NotifyError(code, description, localName, remoteName);
    }

    public void OnSegmentData(
      string context,
      int direction,
      string localName,
      string remoteName,
      string extra,
      long bytesTransferred,
      int percentDone,
      byte[] text,
      bool[] cancel)
    {
      NotifyTransfer(direction, localName, remoteName, bytesTransferred, percentDone, text, cancel);
    }

    public void OnSegmentList(
      string context,
      int direction,
      string localName,
      string remoteName,
      string extra,
      string[] values)
    {
      NotifyStartTransfer(direction, localName, remoteName);
    }

    public void OnSegmentClose(
      string context,
      int direction,
      string localName,
      string remoteName,
      string extra)
    {
      NotifyEndTransfer(direction, localName, remoteName);
    }

    public void OnEnvelope(
      string context,
      DirectoryEntry entry)
    {
      AddDirectoryEntry(entry);
    }

    /// <summary>
    /// The remaining ISegmentCallbacks members have empty bodies.
    /// </summary>
    public void OnTransactionStart(
      string context,
      int code,
      string first,
      string second,
      string third,
      string fourth)
    {
    }

    public void OnTransactionEnd(
      string context,
      int code,
      string first,
      string second,
      string third,
      string fourth)
    {
    }

    public void OnLoopStart(
      string context,
      int code,
      string first,
      string second,
      string third,
      string fourth)
    {
    }

    public void OnLoopEnd(
      string context,
      int code,
      string first,
      string second,
      string third)
    {
    }

    public void OnGroupOpen(
      string context,
      int code,
      string first,
      string second,
      string third)
    {
    }

    public void OnGroupClose(
      string context,
      int code,
      string first,
      string second)
    {
    }

    public void OnInterchangeOpen(
      string context,
      int code,
      string first,
      string second)
    {
    }

    public void OnInterchangeClose(
      string context,
      int code,
      string first,
      string second,
      string third)
    {
    }

    public void OnMessageHeader(
      string context,
      int code,
      string first,
      string second,
      string third,
      string fourth)
    {
    }

    public void OnMessageFooter(
      string context,
      int code,
      string first,
      string second,
      string third)
    {
    }
  }
#pragma warning restore 1591
}
