/*
 * Encodes and decodes OpenPGP messages. Encoding covers encryption, signing (one-pass, detached
 * and clear-signed), compression and ASCII armor; decoding reverses them and reports recipients
 * and signature results. Every public operation goes through Process, which refuses to start while
 * another runs, opens input and output in PrepareStreams, picks a streaming or an in-memory path
 * from UseMemoryMode, and closes streams in CloseStreams from a finally block. Streaming decode
 * reads packets one at a time with ReadPacketStream, while in-memory decode parses the whole
 * message and rewrites a packet list in ProcessPackets. Options are plain fields read by the next
 * operation; ResetState restores most of them, and log, progress, passphrase and signature events
 * reach the owner only if it implements IAddressReporter.
 */
using Ibe200.Database;
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Core;
using System.Security.Cryptography;

namespace Ibe200.Database
{
   /// <summary>
   /// The processor is handed to other objects as a callback target: ArmoredStream gets it through
   /// SetProgressListener, and keys get it through SetPassphraseProvider before they sign or yield
   /// a session key. Those objects can therefore call back into it while an operation is running.
   /// </summary>
   class PgpMessageProcessor : PgpNotifyingStream, ProgressListener, IStructureSink
   {
      /// <summary>
      /// Operation codes stored in _operation. Process dispatches on them and treats OperationNone
      /// as idle, so any other stored value means an operation is in progress and a second call
      /// fails with error 129.
      /// </summary>
      private const int OperationNone = 0;

      private const int OperationReset = 1;

      private const int OperationEncrypt = 2;

      private const int OperationSign = 3;

      private const int OperationSignAndEncrypt = 4;

      private const int OperationDecrypt = 5;

      private const int OperationVerify = 6;

      private const int OperationDecryptAndVerify = 7;

      /// <summary>
      /// For an encrypted message, the recipients-only mode stops after reporting every recipient
      /// and never decrypts: ReadPacketStream returns at the data packet, and DecryptPacketRange
      /// returns before looking for a session key.
      /// </summary>
      private const int OperationDecryptPackets = 8;
      /// <summary>
      /// Packet-reading states. ReadPacketStream and ProcessPackets use the same numbers as
      /// literals: 1 encrypted, 2 signature first, 3 compressed, 4 literal, 5 one-pass signature.
      /// The value 5 appears only in ReadPacketStream, because ProcessPackets files one-pass
      /// packets under state 2.
      /// </summary>
      private const int StateNone = 0;

      private const int StateEncrypted = 1;

      private const int StateSigned = 2;

      private const int StateCompressed = 3;

      private const int StateLiteral = 4;

      private const int StateOnePassSignature = 5;

      /// <summary>
      /// Signature status values passed to OnSignatureResult, as computed in
      /// VerifySignatureWithHash. Only SignatureValid sets _signatureVerified, which is what
      /// RequireSignature checks after decoding.
      /// </summary>
      private const int SignatureValid = 0;

      private const int SignatureInvalid = 1;

      private const int SignatureKeyNotFound = 2;

      private const int SignatureValidRevokedKey = 3;

      /// <summary>
      /// Direction argument for NotifyProgress: AdvanceProgress passes 0, FillInputFromProgress
      /// passes 1 and ReceiveOutputData passes 2.
      /// </summary>
      private const int ProgressProcessing = 0;

      private const int ProgressReading = 1;

      private const int ProgressWriting = 2;

      /// <summary>
      /// Bits of the AutoSelectFlags value. ApplyAutoSelectFlags splits them into
      /// _autoSelectCompression, _autoSelectEncryption and _autoSelectHash.
      /// </summary>
      private const int AutoSelectCompression = 1;

      private const int AutoSelectEncryption = 2;

      private const int AutoSelectHash = 4;

      /// <summary>
      /// Together with _clearSigned, this picks the signing form in EncodeStream and
      /// EncodeInMemory. Clear signing is tested first, so it wins when both are set.
      /// </summary>
      private bool _detachedSignature;

      private bool _clearSigned;

      /// <summary>
      /// Only encoding reads this flag. Decoding detects armor from the data itself.
      /// </summary>
      private bool _armored;

      /// <summary>
      /// Lets PrepareStreams continue when IsDirectoryReference reports the output file or PGPZip
      /// archive path. It is also handed to the PGPZip sink before packing or extracting.
      /// </summary>
      private bool _overwrite;

      /// <summary>
      /// Decided anew in each PrepareStreams run: true for streams this class opens itself,
      /// otherwise copied from the CloseInput/OutputStreamAfterProcess settings. CloseStreams
      /// closes only streams marked this way.
      /// </summary>
      private bool _closeInput;

      private bool _closeOutput;

      /// <summary>
      /// A caller-supplied or internally opened stream. CloseStreams sets it to null only when it
      /// closes it, so a caller's stream that is left open is used again by the next operation.
      /// </summary>
      private StreamHelper _inputStream;

      private StreamHelper _outputStream;

      /// <summary>
      /// Key lists filled by the caller through the Get*Keys accessors. Secret keys sign and
      /// decrypt, recipient keys receive session keys, and public keys verify signatures.
      /// ResetState empties all three.
      /// </summary>
      private ObjectList _secretKeys = new ObjectList();

      private ObjectList _recipientKeys = new ObjectList();

      private ObjectList _publicKeys = new ObjectList();

      /// <summary>
      /// Armor headers. CopyHeaders copies them into outgoing armor, and decoding clears them and
      /// fills them with the incoming message's headers.
      /// </summary>
      private ObjectList _headers = new ObjectList();

      /// <summary>
      /// Configured algorithm names. AutoSelectAlgorithms copies them into the _selected* buffers,
      /// and the Get*Name accessors prefer those buffers once they are non-empty.
      /// </summary>
      private TextBuffer _hashAlgorithm = new TextBuffer();

      /// <summary>
      /// When non-empty, encryption writes a single passphrase-based session packet in place of
      /// per-recipient packets. Decryption may also derive the key from tag 3 session packets.
      /// </summary>
      private TextBuffer _symmetricPassphrase = new TextBuffer();

      private TextBuffer _encryptionAlgorithm = new TextBuffer();

      private TextBuffer _compressionMethod = new TextBuffer();

      /// <summary>
      /// In-memory input. It also receives the PGPZip archive when no input file is set, and it is
      /// the hand-off buffer that FillInputFromProgress empties after each progress event.
      /// </summary>
      private TextBuffer _inputMessage = new TextBuffer();

      /// <summary>
      /// In-memory output. CloseStreams fills it from a memory output stream, and ReceiveOutputData
      /// collects pushed output in it between progress events.
      /// </summary>
      private TextBuffer _outputMessage = new TextBuffer();

      /// <summary>
      /// Input path, exposed as TempFileName. When encoding with PGPZip it is also where the
      /// archive is written before being read back as input.
      /// </summary>
      private TextBuffer _inputFile = new TextBuffer();

      /// <summary>
      /// Output path. After a decrypt or verify with PGPZipDir set, CloseStreams opens this file as
      /// the archive to extract.
      /// </summary>
      private TextBuffer _outputFile = new TextBuffer();

      /// <summary>
      /// Holds either a signature path or signature bytes, as SetDetachedSignaturePath decides. The
      /// verify paths read it and then clear it, so each value serves one verification.
      /// </summary>
      private TextBuffer _detachedSignatureData = new TextBuffer();

      /// <summary>
      /// Keyring names are only stored and returned through settings in this class. ResetState
      /// restores the default names.
      /// </summary>
      private TextBuffer _publicKeyringFile = new TextBuffer();

      private TextBuffer _secretKeyringFile = new TextBuffer();

      /// <summary>
      /// Filled by AutoSelectAlgorithms for each encode run and cleared by ResetState, so a stale
      /// choice cannot outlive a reset.
      /// </summary>
      private TextBuffer _selectedHashAlgorithm = new TextBuffer();

      private TextBuffer _selectedEncryptionAlgorithm = new TextBuffer();

      private TextBuffer _selectedCompressionMethod = new TextBuffer();

      /// <summary>
      /// PGPZip directory. Before encoding it is packed into the input; after decrypting or
      /// verifying, the output is unpacked into it.
      /// </summary>
      private TextBuffer _pgpZipDir = new TextBuffer();

      /// <summary>
      /// Literal file name. Encoding writes it into the literal packet, and decoding overwrites it
      /// with the name found in the message.
      /// </summary>
      private TextBuffer _fileName = new TextBuffer();

      /// <summary>
      /// These two settings are applied only to caller-supplied streams, and ResetState does not
      /// change them.
      /// </summary>
      private bool _closeInputStreamAfterProcess;

      private bool _closeOutputStreamAfterProcess;

      /// <summary>
      /// 0 silences logging; 1 gives info lines, 2 adds verbose lines and packet summaries, and 3
      /// adds debug lines and full packet dumps.
      /// </summary>
      private int _logLevel;

      /// <summary>
      /// When true, VerifySignatureWithHash throws on a missing signer key (114) or a bad signature
      /// (119) instead of only reporting the status.
      /// </summary>
      private bool _requireValidSignature;

      private int _compressionLevel;

      /// <summary>
      /// Selects EncodeInMemory and DecodeInMemory instead of the streaming paths. ResetState does
      /// not change it.
      /// </summary>
      private bool _useMemoryMode;

      /// <summary>
      /// Input length from GetLength, or -1 when that call throws; UpdatePercent reports -1 percent
      /// whenever this is not positive.
      /// </summary>
      private long _totalBytes;

      private long _processedBytes;

      /// <summary>
      /// Minimum number of bytes FillProgress... collects before firing; see FireProgress. A
      /// threshold of 0 fires on every call.
      /// </summary>
      private int _progressThreshold;

      private long _pendingProgressBytes;

      /// <summary>
      /// When set, a recipient whose key lists no features turns off integrity protection for the
      /// run; see AutoSelectAlgorithms.
      /// </summary>
      private bool _allowOldPacketType;

      /// <summary>
      /// Passed unchanged to SignWithHash for every data signature this class creates.
      /// </summary>
      private bool _forceV3Signature;

      /// <summary>
      /// Chooses the integrity-protected data packet (tag 18) over the plain symmetric one (tag 9)
      /// when encrypting. ResetState sets it back to true.
      /// </summary>
      private bool _useIntegrityProtection;

      /// <summary>
      /// Makes both decryption paths reject tag 9 data with error 146.
      /// </summary>
      private bool _requireIntegrityProtected;

      /// <summary>
      /// When true, each signing key's algorithm and size may change the signature hash through
      /// PgpHelper.SelectHashAlgorithm.
      /// </summary>
      private bool _autoSelectDsaHash;

      private int _autoSelectFlags;

      private bool _autoSelectCompression;

      private bool _autoSelectEncryption;

      private bool _autoSelectHash;

      /// <summary>
      /// Like _requireSignature, checked only after decoding by CheckRequirements, against the
      /// run's _decrypted and _signatureVerified results.
      /// </summary>
      private bool _requireEncryption;

      private bool _requireSignature;

      /// <summary>
      /// Lets CloseStreams delete the output file of a failed run, provided this class opened that
      /// file itself.
      /// </summary>
      private bool _deleteOutputFileOnError;

      /// <summary>
      /// PGPZip archive handler. PrepareStreams uses it to pack _pgpZipDir, and CloseStreams uses
      /// it to unpack into that directory.
      /// </summary>
      private PgpOutputSink _zipSink;

      /// <summary>
      /// Routes input through PullStreamAdapter and output through PushStreamAdapter, so data moves
      /// through progress events instead of streams, files or buffers.
      /// </summary>
      private bool _readFromProgressEvent;

      private bool _writeToProgressEvent;

      /// <summary>
      /// Passed to every key call that signs, adds one-pass data or adds recipient preferences. The
      /// constructor sets it to 2, and ResetState does not change it.
      /// </summary>
      private int _keySelectionMethod;

      /// <summary>
      /// Set once the progress handler signals the end of input. FillInputFromProgress then returns
      /// without filling.
      /// </summary>
      private bool _inputFinished;

      /// <summary>
      /// Without it, empty input fails with error 141 in every encode path and in both decode
      /// paths.
      /// </summary>
      private bool _allowEmptyInput;

      /// <summary>
      /// Passed to SetWrapLines on each outgoing armor writer.
      /// </summary>
      private bool _splitHeaders;

      /// <summary>
      /// When true, literal contents are decoded again as a nested message. _recursiveDecryptMode 1
      /// forces it on, 2 forces it off, and 0 lets the armor headers decide.
      /// </summary>
      private bool _recursiveDecode;

      private int _recursiveDecryptMode;

      /// <summary>
      /// Per-decode results that Process clears before each decode. _signatureVerified becomes true
      /// on a status 0 result, and _decrypted after any successful decryption.
      /// </summary>
      private bool _signatureVerified;

      private bool _decrypted;

      /// <summary>
      /// Current operation code. It is OperationNone between calls and is reset in Process's
      /// finally block.
      /// </summary>
      private int _operation;

      /// <summary>
      /// The owner, cast once in the constructor. Every Notify* method drops its event when this is
      /// null.
      /// </summary>
      private IAddressReporter _reporter;

      /// <summary>
      /// Sets the options that ResetState leaves alone, then lets ResetState assign the per-message
      /// defaults. The PGPZip sink is created with the same owner and context.
      /// </summary>
      public PgpMessageProcessor(object owner, object context) : base(context)
      {
        if (owner is IAddressReporter)
        {
          _reporter = (IAddressReporter)owner;
        }

        _zipSink = new PgpOutputSink(owner, context);
        _useMemoryMode = false;
        _allowOldPacketType = false;
        _forceV3Signature = false;
        _recursiveDecode = false;
        _requireEncryption = false;
        _requireSignature = false;
        _requireIntegrityProtected = false;
        _deleteOutputFileOnError = false;
        _keySelectionMethod = 2;
        _closeInputStreamAfterProcess = true;
        _closeOutputStreamAfterProcess = true;
        _recursiveDecryptMode = 0;
        _progressThreshold = 0;
        _pendingProgressBytes = 0L;
        // ResetState runs last; among other things, it clears _operation and resets the PGPZip
        // sink created above.
        ResetState();
      }

      public bool IsArmored()
      {
        return _armored;
      }

      public void SetArmored(bool value)
      {
        _armored = value;
      }

  public bool IsClearSigned()
      {
        return _clearSigned;
      }

      public void SetClearSigned(bool value)
      {
        _clearSigned = value;
      }

      /// <summary>
      /// Returns the compression chosen by the last AutoSelectAlgorithms run, or the configured
      /// method when nothing was selected. GetEncryptionAlgorithmName and GetSigningAlgorithmName
      /// follow the same rule.
      /// </summary>
      public string GetCompressionName()
      {
        if (_selectedCompressionMethod.Length() > 0)
        {
          return _selectedCompressionMethod.GetString();
        }

        return GetConfiguredCompression();
      }

      public string GetConfiguredCompression()
      {
        return _compressionMethod.GetString();
      }

      public void SetConfiguredCompression(string value)
      {
        _compressionMethod.SetString(value);
      }

      public bool IsDetachedSignature()
      {
        return _detachedSignature;
      }

      public void SetDetachedSignature(bool value)
      {
        _detachedSignature = value;
      }

      public string GetSymmetricPassphrase()
      {
        return _symmetricPassphrase.GetString();
      }

      public void SetSymmetricPassphrase(string value)
      {
        _symmetricPassphrase.SetString(value);
      }

      public string GetEncryptionAlgorithmName()
      {
        if (_selectedEncryptionAlgorithm.Length() > 0)
        {
          return _selectedEncryptionAlgorithm.GetString();
        }

        return GetConfiguredEncryption();
      }

      public string GetConfiguredEncryption()
      {
        return _encryptionAlgorithm.GetString();
      }

      public void SetConfiguredEncryption(string value)
      {
        _encryptionAlgorithm.SetString(value);
      }

      public bool IsOverwriteOutput()
      {
        return _overwrite;
      }

      public void SetOverwriteOutput(bool value)
      {
        _overwrite = value;
      }

      /// <summary>
      /// Storing the flags splits them into the three auto-select booleans straight away.
      /// ResetState clears both the stored value and the booleans.
      /// </summary>
      public void SetAutoSelectFlags(int value)
      {
        _autoSelectFlags = value;
        ApplyAutoSelectFlags(_autoSelectFlags);
      }

      public int GetAutoSelectFlags()
      {
        return _autoSelectFlags;
      }

      public bool IsAllowOldPacketType()
      {
        return _allowOldPacketType;
      }

      public void SetAllowOldPacketType(bool value)
      {
        _allowOldPacketType = value;
      }

      public bool IsForceV3Signature()
      {
        return _forceV3Signature;
      }

      public void SetForceV3Signature(bool value)
      {
        _forceV3Signature = value;
      }

      public bool IsRequireIntegrityProtected()
      {
        return _requireIntegrityProtected;
      }

      public void SetRequireIntegrityProtected(bool value)
      {
        _requireIntegrityProtected = value;
      }

      public bool IsRequireEncryption()
      {
        return _requireEncryption;
      }

      public void SetRequireEncryption(bool value)
      {
        _requireEncryption = value;
      }

      public bool IsRequireSignature()
      {
        return _requireSignature;
      }

      public void SetRequireSignature(bool value)
      {
        _requireSignature = value;
      }

      public int GetKeySelectionMethod()
      {
        return _keySelectionMethod;
      }

      public void SetKeySelectionMethod(int value)
      {
        _keySelectionMethod = value;
      }


  /// <summary>
  /// Returns the live list, so callers add keys to it directly. ResetState clears it.
  /// </summary>
  public ObjectList GetSecretKeys()
      {
        return _secretKeys;
      }

      public ObjectList GetMessageHeaders()
      {
        return _headers;
      }

      public ObjectList GetRecipientKeys()
      {
        return _recipientKeys;
      }

      public ObjectList GetPublicKeys()
      {
        return _publicKeys;
      }

      /// <summary>
      /// The byte accessors read and write the in-memory buffers. Output set here is replaced by
      /// CloseStreams for memory output and added to by ReceiveOutputData.
      /// </summary>
      public byte[] GetInputMessage()
      {
        return _inputMessage.GetBytes();
      }

      public void SetInputMessage(byte[] value)
      {
        _inputMessage.SetBytes(value);
      }

      public byte[] GetOutputMessage()
      {
        return _outputMessage.GetBytes();
      }

      public void SetOutputMessage(byte[] value)
      {
        _outputMessage.SetBytes(value);
      }

      /// <summary>
      /// TempFileName maps to _inputFile: the path PrepareStreams reads from, and the archive path
      /// when packing PGPZip input.
      /// </summary>
      public string GetTempFileName()
      {
        return _inputFile.GetString();
      }

      public void SetTempFileName(string value)
      {
        _inputFile.SetString(value);
      }

      public string GetOutputFileName()
      {
        return _outputFile.GetString();
      }

      public void SetOutputFileName(string value)
      {
        _outputFile.SetString(value);
      }

      public string GetHashAlgorithmName()
      {
        return _hashAlgorithm.GetString();
      }

      public void SetHashAlgorithm(string value)
      {
        _hashAlgorithm.SetString(value);
      }

      public string GetSigningAlgorithmName()
      {
        if (_selectedHashAlgorithm.Length() > 0)
        {
          return _selectedHashAlgorithm.GetString();
        }

        return GetHashAlgorithmName();
      }

      /// <summary>
      /// Stores the value as text first, so a path or armored text is kept as it is.
      /// </summary>
      public void SetDetachedSignaturePath(string value)
      {
        _detachedSignatureData.SetString(value);
        // If the value starts with two alphanumeric characters and IsDirectoryReference returns
        // false for it, the text is dropped and PgpHelper.SetHexBytes converts the original value
        // into the buffer instead.
        if (_detachedSignatureData.Length() >= 2 && PgpHelper.IsAlphanumeric(_detachedSignatureData.CharAt(0)) && PgpHelper.IsAlphanumeric(_detachedSignatureData.CharAt(1)) && !PgpHelper.IsDirectoryReference(_detachedSignatureData.GetString()))
        {
          _detachedSignatureData.Clear();
          PgpHelper.SetHexBytes(value, _detachedSignatureData);
        }
      }

      public int GetLogLevel()
      {
        return _logLevel;
      }

      public void SetLogLevel(int value)
      {
        _logLevel = value;
      }

      /// <summary>
      /// Each public operation only passes its code to Process, which does all stream setup,
      /// dispatch, error reporting and cleanup.
      /// </summary>
      public void DecryptMessage()
      {
        Process(OperationDecrypt);
      }

      public void DecryptAndVerifyMessage()
      {
        Process(OperationDecryptAndVerify);
      }

      public void EncryptMessage()
      {
        Process(OperationEncrypt);
      }

      public void DecryptPackets()
      {
        Process(OperationDecryptPackets);
      }

      /// <summary>
      /// Reset also goes through Process, so it fails with error 129 while an operation runs. It
      /// opens no streams.
      /// </summary>
      public void Reset()
      {
        Process(OperationReset);
      }

      /// <summary>
      /// A stream set here is used before files and buffers in PrepareStreams, but progress-event
      /// routing replaces it.
      /// </summary>
      public void SetInputStream(StreamHelper stream)
      {
        _inputStream = stream;
      }

      public void SetOutputStream(StreamHelper stream)
      {
        _outputStream = stream;
      }

      public void SignMessage()
      {
        Process(OperationSign);
      }

      public void EncryptAndSign()
      {
        Process(OperationSignAndEncrypt);
      }

      public void VerifyMessage()
      {
        Process(OperationVerify);
      }

      /// <summary>
      /// Public entry to the setting table in ProcessSetting.
      /// </summary>
      public string HandleSetting(ConfigItem item)
      {
        return ProcessSetting(item);
      }

      /// <summary>
      /// Matches the name against a fixed chain. A query returns the current value as text, a set
      /// returns an empty string, and unmatched names go to the base class. Boolean values come
      /// back as True or False through string concatenation.
      /// </summary>
      protected internal override string ProcessSetting(ConfigItem item)
      {
        // Only a set is handled here. A query for DetachedSignatureData matches no later branch
        // and is answered by the base class.
        if (item.IsNamed("DetachedSignatureData") && !item.IsQuery())
        {
          SetDetachedSignaturePath(item.GetValue());
        }
        else if (item.IsNamed("VersionHeader"))
        {
          if (item.IsQuery())
          {
            return PgpHelper.GetLibraryVersion();
          }

          PgpHelper.SetLibraryVersion(item.GetValue());
        }
        else if (item.IsNamed("KeyIdLength"))
        {
          if (item.IsQuery())
          {
            return "" + PgpHelper.ScratchBlockCount;
          }

          // Only 8 and 4 are ever stored: any value other than 8, such as 16, becomes 4.
          PgpHelper.ScratchBlockCount = ((item.GetInt() == 8) ? 8 : 4);
        }
        else if (item.IsNamed("CloseInputStreamAfterProcess") || item.IsNamed("CloseInputStreamAfterProcessing"))
        {
          if (item.IsQuery())
          {
            return "" + _closeInputStreamAfterProcess;
          }

          _closeInputStreamAfterProcess = item.GetBool();
        }
        else if (item.IsNamed("CloseOutputStreamAfterProcess") || item.IsNamed("CloseOutputStreamAfterProcessing"))
        {
          if (item.IsQuery())
          {
            return "" + _closeOutputStreamAfterProcess;
          }

          _closeOutputStreamAfterProcess = item.GetBool();
        }
        else if (item.IsNamed("RequireValidSignature"))
        {
          if (item.IsQuery())
          {
            return "" + _requireValidSignature;
          }

          _requireValidSignature = item.GetBool();
        }
        else if (item.IsNamed("SymmetricPassphrase"))
        {
          if (item.IsQuery())
          {
            return GetSymmetricPassphrase();
          }

          SetSymmetricPassphrase(item.GetValue());
        }
        else if (item.IsNamed("LogLevel"))
        {
          if (item.IsQuery())
          {
            return "" + _logLevel;
          }

          _logLevel = item.GetInt();
        }
        else if (item.IsNamed("CompressionLevel"))
        {
          if (item.IsQuery())
          {
            return "" + _compressionLevel;
          }

          _compressionLevel = item.GetInt();
        }
        else if (item.IsNamed("UseMemoryMode"))
        {
          if (item.IsQuery())
          {
            return "" + _useMemoryMode;
          }

          _useMemoryMode = item.GetBool();
        }
        else if (item.IsNamed("PublicKeyringFile"))
        {
          if (item.IsQuery())
          {
            return _publicKeyringFile.GetString();
          }

          _publicKeyringFile.SetString(item.GetValue());
        }
        else if (item.IsNamed("SecretKeyringFile"))
        {
          if (item.IsQuery())
          {
            return _secretKeyringFile.GetString();
          }

          _secretKeyringFile.SetString(item.GetValue());
        }
        else if (item.IsNamed("AutoSelectDSASignatureHashAlgorithm") || item.IsNamed("EnsureValidDSASignatureHashAlgorithm"))
        {
          if (item.IsQuery())
          {
            return "" + _autoSelectDsaHash;
          }

          _autoSelectDsaHash = item.GetBool();
        }
        else if (item.IsNamed("PGPZipDir"))
        {
          if (item.IsQuery())
          {
            return _pgpZipDir.GetString();
          }

          _pgpZipDir.SetString(item.GetValue());
        }
        else if (item.IsNamed("ReadFromProgressEvent"))
        {
          if (item.IsQuery())
          {
            return "" + _readFromProgressEvent;
          }

          _readFromProgressEvent = item.GetBool();
        }
        else if (item.IsNamed("WriteToProgressEvent"))
        {
          if (item.IsQuery())
          {
            return "" + _writeToProgressEvent;
          }

          _writeToProgressEvent = item.GetBool();
        }
        else if (item.IsNamed("ProgressEventThreshold"))
        {
          if (item.IsQuery())
          {
            return "" + _progressThreshold;
          }

          _progressThreshold = item.GetInt();
        }
        else if (item.IsNamed("AllowEmptyInput"))
        {
          if (item.IsQuery())
          {
            return "" + _allowEmptyInput;
          }

          _allowEmptyInput = item.GetBool();
        }
        else if (item.IsNamed("UseFipsCompliantAlgorithms"))
        {
          if (item.IsQuery())
          {
            return "" + PgpHelper.GetFipsMode();
          }

          // FIPS mode, the version header, KeyIdLength and UsePlatformAES are kept in PgpHelper
          // rather than in this instance, so ResetState does not touch them.
          PgpHelper.SetFipsMode(item.GetBool());
        }
        else if (item.IsNamed("RecursiveDecryptMode"))
        {
          if (item.IsQuery())
          {
            return "" + _recursiveDecryptMode;
          }

          // 0 lets the decode paths choose from the armor headers, 1 forces recursive decoding and
          // 2 turns it off; Process applies 1 and 2 before each decode.
          _recursiveDecryptMode = item.GetInt();
        }
        else if (item.IsNamed("SplitHeaders"))
        {
          if (item.IsQuery())
          {
            return "" + _splitHeaders;
          }

          _splitHeaders = item.GetBool();
        }
        else if (item.IsNamed("AllowOldPacketType"))
        {
          if (item.IsQuery())
          {
            return "" + IsAllowOldPacketType();
          }

          SetAllowOldPacketType(item.GetBool());
        }
        else if (item.IsNamed("ForceV3Signature"))
        {
          if (item.IsQuery())
          {
            return "" + IsForceV3Signature();
          }

          SetForceV3Signature(item.GetBool());
        }
        else if (item.IsNamed("RequireIntegrityProtectedPacket"))
        {
          if (item.IsQuery())
          {
            return "" + IsRequireIntegrityProtected();
          }

          SetRequireIntegrityProtected(item.GetBool());
        }
        else if (item.IsNamed("DeleteOutputFileOnError"))
        {
          if (item.IsQuery())
          {
            return "" + _deleteOutputFileOnError;
          }

          _deleteOutputFileOnError = item.GetBool();
        }
        else if (item.IsNamed("RequireEncryption"))
        {
          if (item.IsQuery())
          {
            return "" + IsRequireEncryption();
          }

          SetRequireEncryption(item.GetBool());
        }
        else if (item.IsNamed("RequireSignature"))
        {
          if (item.IsQuery())
          {
            return "" + IsRequireSignature();
          }

          SetRequireSignature(item.GetBool());
        }
        else if (item.IsNamed("Filename"))
        {
          if (item.IsQuery())
          {
            return "" + _fileName.GetString();
          }

          // Overrides the literal file name for the next encode. A decode replaces it with the
          // name carried by the message.
          _fileName.SetString(item.GetValue());
        }
        else if (item.IsNamed("KeySelectionMethod"))
        {
          if (item.IsQuery())
          {
            return "" + GetKeySelectionMethod();
          }

          SetKeySelectionMethod(item.GetInt());
        }

        else if (item.IsNamed("UsePlatformAES"))
        {
          if (item.IsQuery())
          {
            return "" + PgpHelper.GetCompatibilityMode();
          }

          PgpHelper.SetCompatibilityMode(item.GetBool());
        }
        else
        {
          return base.ProcessSetting(item);
        }

        return "";
      }

      /// <summary>
      /// Runs one operation from start to finish: it claims _operation, prepares streams for real
      /// operations, dispatches to the encode or decode path, then reports errors, closes streams
      /// and releases _operation in a finally block. A captured EngineException is rethrown only
      /// after that cleanup.
      /// </summary>
      private void Process(int operation)
      {
        // Prevents re-entry, because _operation goes back to OperationNone only in the finally
        // block below.
        if (_operation != OperationNone)
        {
          throw new EngineException(129, PgpHelper.GetErrorDescription(129));
        }

        // EngineException is held instead of propagated so ReportError and stream cleanup happen
        // first. Other exceptions still pass through the finally block, where CloseStreams is told
        // the run did not fail.
        EngineException error = null;
        try
        {
          _operation = operation;
          // Reset and None skip stream setup and so never touch files or caller streams.
          if (_operation != OperationNone && _operation != OperationReset)
          {
            PrepareStreams();
          }

          switch (_operation)
          {
            case OperationNone:
            case OperationReset:
              ResetState();
              break;
            case OperationEncrypt:
            case OperationSign:
            case OperationSignAndEncrypt:
              LogInfo("Starting PGP message encoding");
              // Algorithms are chosen after PrepareStreams, so any PGPZip packing has already
              // produced the input by then.
              AutoSelectAlgorithms();
              if (_useMemoryMode)
              {
                EncodeInMemory();
              }
              else
              {
                EncodeStream();
              }

              LogInfo("Finished PGP message encoding");
              break;
            case OperationDecrypt:
            case OperationVerify:
            case OperationDecryptAndVerify:
            case OperationDecryptPackets:
              LogInfo("Starting PGP message decoding");
              // Mode 2 forces recursion off and mode 1 forces it on. Mode 0 leaves the decision to
              // the header scan in DecodeStream or DecodeInMemory.
              if (_recursiveDecryptMode == 2)
              {
                _recursiveDecode = false;
              }
              else if (_recursiveDecryptMode == 1)
              {
                _recursiveDecode = true;
              }

              // Cleared before decoding so that CheckRequirements judges only this run.
              _signatureVerified = false;
              _decrypted = false;
              if (_useMemoryMode)
              {
                DecodeInMemory();
              }
              else
              {
                DecodeStream();
              }

              // Runs only when decoding returned normally, so a thrown decode error is reported as
              // itself rather than as a missing signature or encryption.
              CheckRequirements(_operation);
              LogInfo("Finished PGP message decoding");
              break;
          }
        }
        catch (EngineException ex)
        {
          error = ex;
        }
        finally
        {
          if (error != null)
          {
            // The owner hears about the error before streams close and before it is rethrown.
            ReportError(error.GetCode(), error.GetMessageText());
          }

          if (_operation != OperationNone && _operation != OperationReset)
          {
            // The failure flag lets CloseStreams delete a partial output file when
            // DeleteOutputFileOnError is on.
            CloseStreams(error != null);
          }

          // Cleared even after a failure, so the next call is accepted.
          _operation = OperationNone;
        }

        if (error != null)
        {
          throw error;
        }
      }

      /// <summary>
      /// Restores per-message defaults: SHA256 hashing, AES128 encryption, zip compression, the
      /// default keyring names, log level 1, compression level 4, required valid signatures,
      /// integrity protection and line wrapping. It leaves alone the stream references, detached
      /// signature data, key selection method, close-after-process settings, recursive mode,
      /// progress threshold, memory mode and the require, allow and force options.
      /// </summary>
      private void ResetState()
      {
        _operation = OperationNone;
        _detachedSignature = false;
        _clearSigned = false;
        _hashAlgorithm.SetString("SHA256");
        _symmetricPassphrase.Clear();
        _encryptionAlgorithm.SetString("AES128");
        _compressionMethod.SetString("zip");
        _inputMessage.Clear();
        _outputMessage.Clear();
        _inputFile.Clear();
        _outputFile.Clear();
        _publicKeyringFile.SetString("pubring.gpg");
        _secretKeyringFile.SetString("secring.gpg");
        _selectedHashAlgorithm.Clear();
        _selectedEncryptionAlgorithm.Clear();
        _selectedCompressionMethod.Clear();
        _pgpZipDir.Clear();
        // The PGPZip sink is reset along with the directory, so no files from an earlier run are
        // carried over.
        _zipSink.ResetOutput();
        _fileName.Clear();
        _armored = false;
        _overwrite = false;
        _recipientKeys.Clear();
        _secretKeys.Clear();
        _publicKeys.Clear();
        _headers.Clear();
        _closeInput = false;
        _closeOutput = false;
        _logLevel = 1;
        _requireValidSignature = true;
        _compressionLevel = 4;
        _totalBytes = 0L;
        _processedBytes = 0L;
        _pendingProgressBytes = 0L;
        _autoSelectDsaHash = true;
        _autoSelectFlags = 0;
        _autoSelectCompression = false;
        _autoSelectEncryption = false;
        _autoSelectHash = false;
        _readFromProgressEvent = false;
        _writeToProgressEvent = false;
        _inputFinished = false;
        _allowEmptyInput = false;
        _splitHeaders = true;
        _useIntegrityProtection = true;
        _signatureVerified = false;
        _decrypted = false;
      }

      /// <summary>
      /// Sets up input and output for one run and records which streams CloseStreams must close.
      /// For encode operations with PGPZipDir set, it first packs the directory into the input file
      /// or InputMessage. Input is then chosen as progress events, a caller stream, the input file,
      /// or InputMessage, in that order; output follows the same order, ending with an internal
      /// memory stream.
      /// </summary>
      private void PrepareStreams()
      {
        TextBuffer message = new TextBuffer();
        // Counters restart so that progress percentages describe this run only.
        _totalBytes = (_processedBytes = 0L);
        _pendingProgressBytes = 0L;
        _inputFinished = false;
        // The existence check applies only to an output file this class would open itself.
        // Progress output and caller streams skip it.
        if (!_writeToProgressEvent && _outputStream == null && _outputFile.Length() > 0 && !_overwrite && PgpHelper.IsDirectoryReference(_outputFile.GetString()))
        {
          throw new EngineException(135, "OutputFile already exists and Overwrite is False.");
        }

        // Packing happens only for encode operations; decrypt and verify use the directory in
        // CloseStreams instead.
        if (_pgpZipDir.Length() > 0)
        {
          if (_operation == OperationEncrypt || _operation == OperationSign || _operation == OperationSignAndEncrypt)
          {
            if (_inputFile.Length() > 0 && !_overwrite && PgpHelper.IsDirectoryReference(_inputFile.GetString()))
            {
              throw new EngineException(135, "PGPZip temp file already exists and Overwrite is False.");
            }

            _zipSink.ResetOutput();
            _zipSink.SetOverwrite(_overwrite);
            message.SetString("Starting to compress PGPZip files \"");
            message.Append(_pgpZipDir.GetString());
            message.Append("\" to ");
            if (_inputFile.Length() > 0)
            {
              _zipSink.SetArchiveFile(_inputFile.GetString());
              message.Append("\"");
              message.Append(_inputFile.GetString());
              message.Append("\"");
            }
            else
            {
              // With no input file, the archive is written into InputMessage, which the input
              // selection below then reads.
              _inputMessage.Clear();
              _zipSink.SetOutputBuffer(_inputMessage);
              message.Append("memory");
            }

            LogInfo(message.GetString());
            _zipSink.AddFiles(_pgpZipDir.GetString());
            _zipSink.Compress();
            LogInfo("Finished compressing PGPZip files");
          }
        }

        // Both close decisions start false and are set for whichever stream is chosen.
        _closeInput = (_closeOutput = false);
        if (_readFromProgressEvent)
        {
          LogVerbose("Starting to read data from Progress event");
          // Progress input replaces any caller stream and is always closed at the end of the run.
          _inputStream = new PullStreamAdapter(this);
          _closeInput = true;
        }
        else if (_inputStream == null)
        {
          if (_inputFile.Length() > 0)
          {
            try
            {
              LogInfo("Starting to read data from \"" + _inputFile.GetString() + "\"");
              _inputStream = new FileInputStream(_inputFile.GetString());
            }
            catch (System.IO.FileNotFoundException ex)
            {
              // A missing input file becomes error 115 with the exception's description.
              throw new EngineException(115, "An I/O exception has occurred: " + EngineException.Describe(ex));
            }
          }
          else
          {
            LogVerbose("Starting to read data from InputMessage property");
            _inputStream = new MemoryReadStream(_inputMessage.GetBytes());
          }

          _closeInput = true;
        }
        else
        {
          LogVerbose("Starting to read data from InputStream property");
          _closeInput = _closeInputStreamAfterProcess;
        }

        try
        {
          // The total length drives UpdatePercent. A value of -1 keeps the percentage at -1 for
          // the whole run.
          _totalBytes = _inputStream.GetLength();
        }
        catch (System.Exception)
        {
          _totalBytes = -1L;
        }

        if (_writeToProgressEvent)
        {
          LogVerbose("Starting to write data to Progress event");
          _outputStream = new PushStreamAdapter(this);
          _closeOutput = true;
          // Returns early so the branches below cannot replace the push adapter.
          return;
        }

        if (_outputStream == null)
        {
          if (_outputFile.Length() > 0)
          {
            try
            {
              LogInfo("Starting to write data to \"" + _outputFile.GetString() + "\"");
              _outputStream = new FileOutputStream(_outputFile.GetString());
            }
            catch (System.IO.FileNotFoundException ex)
            {
              throw new EngineException(116, "An I/O exception has occurred: " + EngineException.Describe(ex));
            }
          }
          else
          {
            LogVerbose("Starting to write data to OutputMessage property");
            // The memory stream's contents are copied into OutputMessage by CloseStreams just
            // before it is closed.
            _outputStream = new MemoryOutputStream();
          }

          _closeOutput = true;
        }
        else
        {
          LogVerbose("Starting to write data to OutputStream property");
          _closeOutput = _closeOutputStreamAfterProcess;
        }
      }

      /// <summary>
      /// Logs completion, closes the streams this run owns, copies memory output into OutputMessage
      /// and, after a decrypt or verify, unpacks PGPZip output. Input is closed before output, and
      /// extraction reads the output only after the output stream is closed.
      /// </summary>
      private void CloseStreams(bool failed)
      {
        TextBuffer message = new TextBuffer();
        if (_inputFile.Length() > 0)
        {
          message.SetString("Finished reading data from file \"");
          message.Append(_inputFile.GetString());
          message.Append("\"");
          LogInfo(message.GetString());
        }
        else
        {
          LogVerbose("Finished reading data");
        }

        if (_outputFile.Length() > 0)
        {
          message.SetString("Finished writing data to file \"");
          message.Append(_outputFile.GetString());
          message.Append("\"");
          LogInfo(message.GetString());
        }
        else
        {
          LogVerbose("Finished writing data");
        }

        try
        {
          if (_closeInput && _inputStream != null)
          {
            LogDebug("Closing input stream");
            _inputStream.Close();
            _inputStream = null;
          }

          if (_closeOutput && _outputStream != null)
          {
            LogDebug("Closing output stream");
            // The bytes are taken before Close, so OutputMessage holds everything that was
            // written.
            if (_outputStream is MemoryOutputStream)
            {
              _outputMessage.SetBytes(((MemoryOutputStream)_outputStream).ToArray());
            }

            _outputStream.Close();

            try
            {
              // A failed run's output file is deleted only when the option is on, output did not
              // go to progress events, this class opened a file stream, and an output path is set.
              // Errors from the delete are ignored.
              if (_deleteOutputFileOnError && failed && !_writeToProgressEvent && _outputStream is FileOutputStream && _outputFile.Length() > 0)
              {
                PgpHelper.DeleteFileIfExists(_outputFile.GetString());
              }
            }
            catch (System.Exception)
            {
            }

            _outputStream = null;
          }
        }
        catch (System.IO.IOException)
        {
          // Failures while closing are reported as error 116.
          throw new EngineException(116, "Error writing data.");
        }

        if (_pgpZipDir.Length() > 0)
        {
          // Extraction follows decrypt and verify operations only; DecryptPackets and encoding
          // never unpack.
          if (_operation == OperationDecrypt || _operation == OperationVerify || _operation == OperationDecryptAndVerify)
          {
            _zipSink.ResetOutput();
            _zipSink.SetOverwrite(_overwrite);
            _zipSink.SetExtractDirectory(_pgpZipDir.GetString());
            message.SetString("Starting to extract PGPZip files from ");
            if (_outputFile.Length() > 0)
            {
              _zipSink.SetArchiveFile(_outputFile.GetString());
              message.Append("\"");
              message.Append(_outputFile.GetString());
              message.Append("\"");
            }
            else
            {
              _zipSink.SetArchiveData(_outputMessage.GetBytes());
              message.Append("memory");
            }

            message.Append(" to \"");
            message.Append(_pgpZipDir.GetString());
            message.Append("\"");
            bool opened = false;

            // If the output cannot be opened as an archive, the error is swallowed, nothing is
            // extracted and the decoded data stays where it was written.
            try
            {
              _zipSink.OpenArchive();
              opened = true;
            }
            catch (EngineException)
            {
            }

            if (opened)
            {
              LogInfo(message.GetString());
              _zipSink.ExtractAll();
              LogInfo("Finished extracting PGPZip files");
            }
          }
        }
      }

      /// <summary>
      /// Before each encode, fills the _selected* buffers: first with the configured names, then,
      /// depending on the auto-select options, with the preferences of signing and recipient keys.
      /// Only keys that hold the needed key material are consulted, and where several keys qualify,
      /// the last one in the list decides. It may also turn off integrity protection for the run.
      /// </summary>
      private void AutoSelectAlgorithms()
      {
        // Selected values start as the configured ones, so any option left off keeps its
        // configured algorithm.
        _selectedHashAlgorithm.CopyFrom(_hashAlgorithm);
        _selectedCompressionMethod.CopyFrom(_compressionMethod);
        _selectedEncryptionAlgorithm.CopyFrom(_encryptionAlgorithm);
        TextBuffer message = new TextBuffer();
        byte compressionId = PgpHelper.GetCompressionAlgorithmId(GetConfiguredCompression());
        bool sign = _operation == OperationSign || _operation == OperationSignAndEncrypt;
        bool encrypt = _operation == OperationEncrypt || _operation == OperationSignAndEncrypt;
        // An encryption name that maps to id 0 means no encryption, so recipient preferences are
        // not consulted.
        if (encrypt && PgpHelper.GetSymmetricAlgorithmId(GetConfiguredEncryption()) == 0)
        {
          encrypt = false;
        }

        if (sign)
        {
          // Signing keys are scanned only when a hash or compression option needs them.
          if (_autoSelectDsaHash || _autoSelectHash || _autoSelectCompression)
          {
            byte hashId = 0;
            bool hasSigningKey = false;
            ObjectList keys = _secretKeys;
            for (int i = 0; i < keys.GetCount(); i++)
            {
              PgpKey key = (PgpKey)keys.GetItem(i);
              if (key.HasSecretKey())
              {
                hasSigningKey = true;
                if (_autoSelectHash)
                {
                  message.Clear();
                  key.WritePreferredHashes(message);
                  // Only the first preferred hash counts, and each secret key overwrites the
                  // previous value, so with two signing keys the second key's preference wins.
                  hashId = ((byte)message.CharAt(0));
                }

                // A signer's compression preference counts only when not encrypting; with
                // encryption, the recipient loop below decides.
                if (!encrypt && _autoSelectCompression)
                {
                  message.Clear();
                  key.WritePreferredCompression(message);
                  compressionId = ((byte)message.CharAt(0));
                }

                if (_autoSelectDsaHash)
                {
                  // hashId is not reset between keys. With only the DSA option, the first key
                  // starts from the configured hash, and each later key starts from the value the
                  // previous key's adjustment produced.
                  if (hashId == 0)
                  {
                    hashId = PgpHelper.GetHashAlgorithmId(GetHashAlgorithmName());
                  }

                  hashId = PgpHelper.SelectHashAlgorithm(key.GetAlgorithm(), key.GetKeySize(), hashId);
                }
              }
            }

            // With no secret key in the list, the configured hash stays selected.
            if ((_autoSelectDsaHash || _autoSelectHash) && hasSigningKey)
            {
              _selectedHashAlgorithm.SetString(PgpHelper.GetHashAlgorithmName(hashId));
              message.SetString("Automatically selected signature hash algorithm: \"");
              message.Append(_selectedHashAlgorithm.GetString());
              message.Append("\"");
              LogInfo(message.GetString());
            }
          }
        }

        if (encrypt)
        {
          byte symmetricId = 0;
          ObjectList keys = _recipientKeys;
          for (int i = 0; i < keys.GetCount(); i++)
          {
            PgpKey key = (PgpKey)keys.GetItem(i);
            if (key.HasPublicKey() || key.HasSecretKey())
            {
              // As with signers, only the first preferred entry of each recipient counts, and the
              // last recipient with a key decides.
              if (_autoSelectEncryption)
              {
                message.Clear();
                key.WritePreferredSymmetric(message);
                symmetricId = ((byte)message.CharAt(0));
              }

              if (_autoSelectCompression)
              {
                message.Clear();
                key.WritePreferredCompression(message);
                compressionId = ((byte)message.CharAt(0));
              }

              // When old packet types are allowed, a recipient whose key lists no features switches
              // this run to the non-integrity-protected data packet. The switch stays in effect
              // until ResetState sets the flag back to true.
              if (_allowOldPacketType && key.GetFeatures() == 0)
              {
                _useIntegrityProtection = false;
              }
            }
          }

          // If no recipient holds a key, symmetricId stays 0 and the name PgpHelper gives for id 0
          // is selected.
          if (_autoSelectEncryption)
          {
            _selectedEncryptionAlgorithm.SetString(PgpHelper.GetSymmetricAlgorithmName(symmetricId));
            message.SetString("Automatically selected encryption algorithm: \"");
            message.Append(_selectedEncryptionAlgorithm.GetString());
            message.Append("\"");
            LogInfo(message.GetString());
          }
        }

        // The compression id comes from the last key consulted, whether signer or recipient, or
        // else from the configured method.
        if (_autoSelectCompression)
        {
          _selectedCompressionMethod.SetString(PgpHelper.GetCompressionAlgorithmName(compressionId));
          message.SetString("Automatically selected compression method: \"");
          message.Append(_selectedCompressionMethod.GetString());
          message.Append("\"");
          LogInfo(message.GetString());
        }
      }

      /// <summary>
      /// Streaming decode. For verify operations with detached signature data, it verifies that
      /// signature against the whole input and reads no packets from the input. Otherwise it opens
      /// an armor reader on the input, collects headers, picks the recursive mode, and hands
      /// clear-signed text to VerifyClearSignedStream. Everything else goes to ReadPacketStream.
      /// </summary>
      private void DecodeStream()
      {
        bool detached = false;
        bool clearSigned = false;
        ArmoredStream armor = new ArmoredStream();
        _headers.Clear();
        // Detached data counts only for verify operations. For a plain decrypt it is neither used
        // nor cleared.
        if (_detachedSignatureData != null && _detachedSignatureData.Length() > 0)
        {
          if (_operation == OperationVerify || _operation == OperationDecryptAndVerify)
          {
            detached = true;
            LogInfo("Detached signature specified.");
            // A value that IsDirectoryReference accepts is read as a file, and the file's contents
            // replace the stored path.
            if (PgpHelper.IsDirectoryReference(_detachedSignatureData.GetString()))
            {
              TextBuffer signatureFile = new TextBuffer();
              signatureFile.SetString("Read deatched signature data from: \"");
              signatureFile.AppendString(_detachedSignatureData.GetString(), _detachedSignatureData.Length());
              signatureFile.Append("\"");
              LogInfo(signatureFile.GetString());
              signatureFile.Clear();
              PgpHelper.ReadFileContents(_detachedSignatureData.GetString(), signatureFile);
              _detachedSignatureData.CopyFrom(signatureFile);
            }

            LogVerbose("Checking if detached signature is ASCII armored or not");
            // The first byte is tested with IsOneOctetLength to tell armored signature data from
            // binary packets.
            if (PgpHelper.IsOneOctetLength(_detachedSignatureData.GetBytes()[0]))
            {
              LogVerbose("Detached signature is ASCII armored, starting to decode");
              armor.ParseBlock(_detachedSignatureData, false);
              LogVerbose("ASCII armored decoding complete");
              // Armored detached data must be block type 5, the type EncodeInMemory writes for
              // detached signatures; anything else is error 119.
              if (armor.GetBlockType() != 5)
              {
                throw new EngineException(119, "Not a signature message.");
              }

              VerifyDetachedSignature(armor.GetPayload(), armor.GetPayloadLength());
            }
            else
            {
              LogVerbose("Detached signature is not ASCII armored");
              VerifyDetachedSignature(_detachedSignatureData.GetBytes(), _detachedSignatureData.Length());
            }

            // Cleared so the signature data is used for one verification only.
            _detachedSignatureData.Clear();
          }
        }

        // With a detached signature, VerifyDetachedSignature has already read the whole input, so
        // no armor read is started.
        if (!detached)
        {
          armor.SetProgressListener(this);
          armor.BeginRead(_inputStream, _allowEmptyInput);
        }

        // 99 is the block type EncodeStream sets for unarmored output. Any other type may carry
        // headers, which are copied into MessageHeaders.
        if (armor.GetBlockType() != 99)
        {
          LogVerbose("Starting to read message headers");
          int count = armor.HeaderCount();
          for (int i = 0; i < count; i++)
          {
            _headers.Add(new KeyValueText(armor.GetHeaderKey(i), armor.GetHeaderValue(i)));
          }

          LogVerbose("Finished reading message headers");
        }

        // Mode 0 turns recursive decoding on only when some header value contains the special
        // version marker text, and off otherwise.
        if (_recursiveDecryptMode == 0)
        {
          _recursiveDecode = false;
          int headerCount = armor.HeaderCount();
          for (int i = 0; i < headerCount; i++)
          {
            TextBuffer headerValue = new TextBuffer();
            headerValue.SetString(armor.GetHeaderValue(i));
            if (headerValue.IndexOf("PGP Command Line") >= 0)
            {
              _recursiveDecode = true;
              LogVerbose("Found special version header, will recursive decode the message.");
              break;
            }
          }
        }

        if (!detached && armor.GetBlockType() != 99)
        {
          LogVerbose("Message is ASCII armored, starting to decode");
          // Block 6 is the clear-signed form written by ClearSignStream. Its text and signature
          // are handled entirely by VerifyClearSignedStream, so no packets are read afterwards.
          if (armor.GetBlockType() == 6)
          {
            clearSigned = true;
            VerifyClearSignedStream(armor);
          }
          else if (armor.GetBlockType() == 5)
          {
            // A signature-only block without a detached signature is just logged, and packet
            // reading still follows.
            LogInfo("Warning: Not a signed message.");
          }
        }

        if (!detached && !clearSigned)
        {
          CounterState state = new CounterState();
          LogInfo("Starting to read packets");
          // The operation becomes three flags: list recipients only, decrypt, and verify.
          ReadPacketStream(armor, _operation == OperationDecryptPackets, _operation == OperationDecrypt || _operation == OperationDecryptAndVerify, ((_operation == OperationVerify) || (_operation == OperationDecryptAndVerify)), state);
          LogInfo("Finished reading packets");
        }
      }

      /// <summary>
      /// Reads packets one at a time from source and reacts according to a state chosen by the
      /// first packet it sees. Nested sources (decrypted data, compressed data, recursive literals)
      /// are handled by calling itself. The shared state counts outstanding one-pass packets in
      /// Count and keeps hash ids in Buffer, with the hash for each id at the same index in
      /// Records. pendingSignatures holds signatures that precede their literal until the literal
      /// has been hashed.
      /// </summary>
      private void ReadPacketStream(IArmorTransform source, bool listRecipientsOnly, bool decrypt, bool verify, CounterState state)
      {
        int packetState = 0;
        ObjectList packets = new ObjectList();
        ObjectList pendingSignatures = new ObjectList();
        // Literal data is streamed in 128 KiB chunks.
        byte[] buffer = new byte[131072];
        int previousCount = 0;
        while (true)
        {
          // packets keeps every packet read so far, and the new one sits at index previousCount.
          // DecryptStreamPacket uses this list to find the session packets that came before the
          // data packet.
          previousCount = packets.GetCount();
          LogVerbose("Reading next packet");
          PacketCodec.ReadPacketsFromStream(source, packets);
          // No new packet means the source is exhausted.
          if (packets.GetCount() <= previousCount)
          {
            LogVerbose("No more packets");
            break;
          }

          Packet packet = (Packet)packets.GetItem(previousCount);
          LogPacket(packet);
          // A state is chosen only while idle; afterwards later packets are handled by that
          // state's case. A marker packet (tag 10) leaves the state at 0.
          if (packetState == 0)
          {
            // Tags 1 and 3 are session key packets, and tags 9 and 18 are encrypted data packets.
            if (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18)
            {
              packetState = 1;
              LogInfo("Found encrypted packet");
            }
            else if (packet.GetTag() == 2)
            {
              packetState = 2;
              LogInfo("Found signed packet");
            }
            else if (packet.GetTag() == 4)
            {
              packetState = 5;
              LogInfo("Found one-pass signature packet");
            }
            else if (packet.GetTag() == 8)
            {
              packetState = 3;
              LogInfo("Found compressed packet");
            }
            else if (packet.GetTag() == 11)
            {
              packetState = 4;
              LogInfo("Found literal packet");
            }
            else if (packet.GetTag() == 10)
            {
              LogInfo("Skip marker packet");
            }
            else
            {
              // Any other first tag is rejected with error 123.
              throw new EngineException(123, "Unknown PGP message type");
            }
          }

          switch (packetState)
          {
            case 1:
              TextBuffer recipientKeyId = new TextBuffer();
              // Recipients are reported as their session packets arrive. Tag 3 packets just stay
              // in the list for DecryptStreamPacket.
              if (packet.GetTag() == 1)
              {
                PublicKeySessionPacket session = (PublicKeySessionPacket)packet;
                recipientKeyId.Clear();
                PgpHelper.AppendKeyId(session.GetKeyId(), 8, recipientKeyId);
                OnRecipientFound(recipientKeyId.GetString(), PgpHelper.GetPublicKeyAlgorithmName(session.GetAlgorithm()));
              }
              else if (packet.GetTag() == 9 || packet.GetTag() == 18)
              {
                // DecryptPackets stops at the data packet, after every recipient before it has
                // been reported.
                if (listRecipientsOnly)
                {
                  return;
                }

                // Decryption continues in DecryptStreamPacket, which reads the plaintext packets
                // through a nested call that shares state.
                DecryptStreamPacket(packet, packets, listRecipientsOnly, decrypt, verify, state);
              }
              break;
            case 2:
            // States 2 and 4 share this code: they output literal data and handle signatures
            // before or after it.
            case 4:
              if (packet.GetTag() == 11)
              {
                LogInfo("Starting to output message");
                LiteralDataPacket2 literal = (LiteralDataPacket2)packet;
                // The literal is first tried as a nested message. Any exception rewinds it with
                // ResetReadIndex, and it is then written out as plain data.
                if (_recursiveDecode)
                {
                  try
                  {
                    LogInfo("trying to recursive decode.");
                    CounterState nestedState = new CounterState();
                    ReadPacketStream(literal, listRecipientsOnly, decrypt, verify, nestedState);
                  }
                  catch (System.Exception)
                  {
                    LogInfo("Recursive decode fail, rolling back.");
                    literal.ResetReadIndex();
                  }
                }

                try
                {
                  int count;
                  do
                  {
                    // The loop ends only when Read returns a negative count; a count of zero just
                    // reads again.
                    count = literal.Read(buffer, 131072);
                    if (count > 0)
                    {
                      if (verify)
                      {
                        // No signature told which hash to use yet. The data is therefore hashed
                        // with all seven ids from HashAlgorithmIds, so a signature that
                        // arrives after the literal can still find its hash.
                        if (state.Records.GetCount() <= 0)
                        {
                          for (int i = 0; i < 7; i++)
                          {
                            state.Buffer.AppendByte(OpenPgpConstants.HashAlgorithmIds[i]);
                            System.Security.Cryptography.HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(OpenPgpConstants.HashAlgorithmIds[i]);
                            state.Records.Add(hash);
                          }
                        }

                        try
                        {
                          for (int i = 0; i < state.Records.GetCount(); i++)
                          {
                            PgpHelper.UpdateHashRange((System.Security.Cryptography.HashAlgorithm)state.Records.GetItem(i), buffer, 0, count);
                          }
                        }
                        catch (CryptoException ex)
                        {
                          throw new EngineException(ex);
                        }
                      }

                      // Each chunk is written to the output after it has been hashed.
                      _outputStream.Write(buffer, 0, count);
                    }
                  }
                  while (count >= 0);
                }
                catch (System.IO.IOException ex)
                {
                  throw new EngineException(ex, 116, "Error writing data.");
                }

                // FileName takes the literal packet's file name.
                _fileName.SetString(literal.GetFileName());
                LogInfo("Finished outputting message");
                // Signatures that came before the literal are checked now that its data has been
                // hashed. They are then dropped, so the final structure check does not count them.
                for (int i = 0; i < pendingSignatures.GetCount(); i++)
                {
                  LogInfo("Starting to verify message");
                  SignaturePacket pendingSignature = (SignaturePacket)pendingSignatures.GetItem(i);
                  VerifyWithMatchingHash(pendingSignature, state.Buffer, state.Records);
                  LogInfo("Finished verifying message");
                }

                pendingSignatures.Clear();
              }
              else if (packet.GetTag() == 2)
              {
                if (verify)
                {
                  // With no one-pass packet outstanding, the signature comes before its literal:
                  // its hash is started now and the signature waits in pendingSignatures. For
                  // example, a signature naming hash id 8 adds byte 8 to Buffer and one hash to
                  // Records, so the literal is hashed with that hash alone.
                  if (state.Count <= 0)
                  {
                    int hashId = ((SignaturePacket)packet).GetHashAlgorithm();
                    pendingSignatures.Add(packet);
                    state.Buffer.AppendByte((byte)(hashId & 255));
                    System.Security.Cryptography.HashAlgorithm signatureHash = PgpHelper.CreateHashAlgorithm(hashId);
                    state.Records.Add(signatureHash);
                  }
                  else
                  {
                    // A signature after one-pass packets closes one of them and is checked against
                    // the matching hash already fed with the literal.
                    LogInfo("Starting to verify message");
                    state.Count--;
                    SignaturePacket signature = (SignaturePacket)packet;
                    VerifyWithMatchingHash(signature, state.Buffer, state.Records);
                    LogInfo("Finished verifying message");
                  }
                }
                else
                {
                  // Without verification, a signature is reported as error 119 through
                  // ReportError, and decoding still continues.
                  ReportError(119, "A signature was detected, but not verified.");
                }
              }
              break;
            case 3:
              if (packet.GetTag() == 8)
              {
                LogInfo("Starting to decompress message");
                // Compressed data is read as a nested packet source with the same flags and the
                // same shared state.
                ReadPacketStream((PgpCompressedData)packet, listRecipientsOnly, decrypt, verify, state);
                LogInfo("Finished decompressing message");
              }
              break;
            case 5:
              LogInfo("Found One-pass signature, starting to compute hash");
              if (verify)
              {
                // Each one-pass packet starts a hash for its own hash id and raises Count. The
                // state then returns to 0, so the next packet (another one-pass or the literal) is
                // classified afresh.
                state.Count++;
                OnePassSignaturePacket onePass = (OnePassSignaturePacket)packet;
                state.Buffer.AppendByte((byte)(onePass.GetHashAlgorithm() & 255));
                System.Security.Cryptography.HashAlgorithm onePassHash = PgpHelper.CreateHashAlgorithm(onePass.GetHashAlgorithm());
                state.Records.Add(onePassHash);
              }

              packetState = 0;
              break;
          }
        }

        // Leftover one-pass packets or unchecked leading signatures mean the structure did not
        // match, and error 134 is raised.
        if (state.Count > 0 || pendingSignatures.GetCount() > 0)
        {
          throw new EngineException(134, "Unsupported signature structure.");
        }
      }

      /// <summary>
      /// Finds a session key among the packets read so far, checks the symmetric algorithm, and
      /// decrypts the data packet by reading its plaintext through a nested ReadPacketStream. The
      /// first search tries exact secret-key matches and, when a passphrase is set, symmetric
      /// session packets. A second search runs only if the first finds nothing, and it also accepts
      /// secret keys whose user id contains an asterisk.
      /// </summary>
      private void DecryptStreamPacket(Packet encrypted, ObjectList packets, bool listRecipientsOnly, bool decrypt, bool verify, CounterState state)
      {
        TextBuffer keyId = new TextBuffer();
        TextBuffer sessionKey = new TextBuffer();
        byte algorithm = 0;
        // The loop stops as soon as a session key has been found.
        for (int i = 0; sessionKey.Length() <= 0 && i < packets.GetCount(); i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 1)
          {
            PublicKeySessionPacket session = (PublicKeySessionPacket)packet;
            keyId.Clear();
            PgpHelper.AppendKeyId(session.GetKeyId(), 8, keyId);
            PgpKey key = FindSecretKey(keyId.GetString(), false);
            if (key != null)
            {
              key.SetPassphraseProvider(this);
              key.SetPreferences(session);
              sessionKey.SetBytes(session.GetSessionKey(), session.GetSessionKeyLength());
              algorithm = session.GetSymmetricAlgorithm();
            }
          }
          else if (packet.GetTag() == 3 && !PgpHelper.IsEmptyString(GetSymmetricPassphrase()))
          {
            // The session key is derived from the passphrase, and the packet supplies the
            // symmetric algorithm.
            SymmetricKeyEncSessionPacket symmetricSession = (SymmetricKeyEncSessionPacket)packet;
            symmetricSession.ComputeSessionKey(GetSymmetricPassphrase(), sessionKey);
            algorithm = symmetricSession.GetSymmetricAlgorithm();
          }
        }

        TextBuffer message = new TextBuffer();
        message.SetString("Symmetric algorithm is: ");
        message.Append(PgpHelper.GetSymmetricAlgorithmName(algorithm));
        LogInfo(message.GetString());
        for (int i = 0; sessionKey.Length() <= 0 && i < packets.GetCount(); i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 1)
          {
            PublicKeySessionPacket session = (PublicKeySessionPacket)packet;
            keyId.Clear();
            PgpHelper.AppendKeyId(session.GetKeyId(), 8, keyId);
            PgpKey key = FindSecretKey(keyId.GetString(), true);
            if (key != null)
            {
              key.SetPassphraseProvider(this);
              key.SetPreferences(session);
              sessionKey.SetBytes(session.GetSessionKey(), session.GetSessionKeyLength());
            }
          }
        }
        // Error 130 is raised when neither search produces a session key.
        if (sessionKey.Length() <= 0)
        {
          throw new EngineException(130, "The required decryption key was not specified.");
        }

        // The algorithm must be one of the eight ids in SymmetricAlgorithmIds. Otherwise error 125 is
        // raised before any decryption.
        if (!PgpHelper.ContainsByte(OpenPgpConstants.SymmetricAlgorithmIds, 8, algorithm))
        {
          TextBuffer error = new TextBuffer();
          error.SetString("Unsupported symmetric algorithm: ");
          error.Append(PgpHelper.GetSymmetricAlgorithmName(algorithm));
          error.Append(".");

          throw new EngineException(125, error.GetString());
        }

        LogVerbose("Decrypted packets:");
        if (encrypted.GetTag() == 9)
        {
          // Tag 9 data carries no integrity check, so it is refused when integrity protection is
          // required.
          if (_requireIntegrityProtected)
          {
            throw new EngineException(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
          }

          SymmetricEncDataPacket dataPacket = (SymmetricEncDataPacket)encrypted;
          dataPacket.InitDecryption(sessionKey.GetBytes(), sessionKey.Length(), algorithm);
          ReadPacketStream(dataPacket, listRecipientsOnly, decrypt, verify, state);
        }
        else if (encrypted.GetTag() == 18)
        {
          SymmetricEncIntegrityPacket integrityPacket = (SymmetricEncIntegrityPacket)encrypted;
          integrityPacket.InitDecryption(sessionKey.GetBytes(), sessionKey.Length(), algorithm);
          ReadPacketStream(integrityPacket, listRecipientsOnly, decrypt, verify, state);
          // The integrity check runs only after the nested read has consumed all of the decrypted
          // stream.
          integrityPacket.VerifyIntegrity();
        }

        // Marks the run as decrypted, which RequireEncryption checks afterwards.
        _decrypted = true;
      }

      /// <summary>
      /// Verifies a clear-signed block while streaming the text to the output. Hash names come from
      /// the comma-separated hash header, so "SHA256, SHA1" gives two hashes. With no header, all
      /// seven ids from HashAlgorithmIds are used. hashIds and hashes stay parallel, which
      /// VerifyWithMatchingHash depends on.
      /// </summary>
      private void VerifyClearSignedStream(ArmoredStream armor)
      {
        TextBuffer message = new TextBuffer();
        TextBuffer hashHeader = new TextBuffer();
        hashHeader.SetString(armor.GetHashHeader());
        ObjectList hashes = new ObjectList();
        TextBuffer hashIds = new TextBuffer();

        if (hashHeader.Length() > 0)
        {
          int end = 0;
          int start = 0;
          TextBuffer hashName = new TextBuffer();
          // Trace for "SHA256, SHA1" (length 12): the comma is found at 6, giving "SHA256"; end
          // becomes 7; the next search finds no comma, so end is 12 and " SHA1" is trimmed to
          // "SHA1"; end becomes 13, which is greater than 12, so the loop stops.
          do
          {
            start = end;
            end = hashHeader.IndexOf(",", start);
            end = ((end < 0) ? hashHeader.Length() : end);
            hashName.Assign(hashHeader.Skip(start), end - start);
            hashName.Trim();
            hashIds.AppendByte(PgpHelper.GetHashAlgorithmId(hashName.GetString()));
            HashAlgorithm hashing = PgpHelper.CreateHashAlgorithm(PgpHelper.GetHashAlgorithmId(hashName.GetString()));
            hashes.Add(hashing);
            end++;
          }
          while (end <= hashHeader.Length());
        }
        else
        {
          for (int i = 0; i < 7; i++)
          {
            hashIds.AppendByte(OpenPgpConstants.HashAlgorithmIds[i]);
            HashAlgorithm item = PgpHelper.CreateHashAlgorithm(OpenPgpConstants.HashAlgorithmIds[i]);
            hashes.Add(item);
          }
        }

        byte[] buffer = new byte[131072];
        TextBuffer line = new TextBuffer();
        TextBuffer pending = new TextBuffer();
        int count = 0;
        do
        {
          try
          {
            // The true flag reads the signed-text part of the armor; the later loop passes false
            // to read the signature part.
            count = armor.ReadBytes(buffer, 131072, true);
            if (count > 0)
            {
              line.Clear();
              // Trailing whitespace is trimmed only from the copy that is hashed, and the output
              // gets the bytes unchanged. An unfinished line is kept in pending for the next
              // chunk.
              PgpHelper.TrimLineWhitespaceBytes(buffer, count, false, line, pending);
              for (int i = 0; i < hashes.GetCount(); i++)
              {
                PgpHelper.UpdateHashRange((System.Security.Cryptography.HashAlgorithm)hashes.GetItem(i), line.GetBytes(), 0, line.Length());
              }

              _outputStream.Write(buffer, 0, count);
            }
            else
            {
              // When a read returns no bytes, the held-back partial line is trimmed and hashed.
              TextBuffer trailing = new TextBuffer();
              PgpHelper.TrimLineWhitespace(pending, trailing);
              if (trailing.Length() > 0)
              {
                for (int i = 0; i < hashes.GetCount(); i++)
                {
                  PgpHelper.UpdateHash((System.Security.Cryptography.HashAlgorithm)hashes.GetItem(i), trailing.GetBytes(), trailing.Length());
                }
              }
            }
          }
          catch (System.IO.IOException ex)
          {
            throw new EngineException(ex, 116, "Error writing data.");
          }
          catch (CryptoException ex2)
          {
            throw new EngineException(ex2);
          }
        }
        while (count >= 0);

        TextBuffer signatureData = new TextBuffer();
        do
        {
          count = armor.ReadBytes(buffer, 131072, false);
          if (count > 0)
          {
            signatureData.AppendBytes(buffer, count);
          }
        }
        while (count >= 0);

        // Only signature packets are checked, each with the header hash whose id matches its own.
        ObjectList signaturePackets = new ObjectList();
        PacketCodec.ReadAllPackets(signaturePackets, signatureData.GetBytes(), signatureData.Length());
        message.SetString("Packets in clear signature: count = ");
        message.AppendInt(signaturePackets.GetCount());
        LogVerbose(message.GetString());
        LogPackets(signaturePackets);
        for (int i = 0; i < signaturePackets.GetCount(); i++)
        {
          Packet packet = (Packet)signaturePackets.GetItem(i);
          if (packet.GetTag() == 2)
          {
            SignaturePacket signature = (SignaturePacket)packet;
            VerifyWithMatchingHash(signature, hashIds, hashes);
          }
        }
      }

      /// <summary>
      /// Looks up the signer's public key and verifies the signature with the given hash, producing
      /// status 0 (valid), 1 (invalid), 2 (no key) or 3 (valid but revoked). It announces the
      /// signature before the lookup and reports the result afterwards.
      /// </summary>
      private void VerifySignatureWithHash(SignaturePacket signature, System.Security.Cryptography.HashAlgorithm hash)
      {
        TextBuffer keyId = new TextBuffer();
        PgpHelper.AppendKeyId(signature.GetIssuerKeyId(), 8, keyId);
        OnSignatureFound(keyId.GetString(), PgpHelper.GetHashAlgorithmName(signature.GetHashAlgorithm()), PgpHelper.GetPublicKeyAlgorithmName(signature.GetPublicKeyAlgorithm()));
        // The status starts at 2 and changes only when a public key is found.
        int status = 2;
        PgpKey key = null;
        key = FindPublicKey(keyId.GetString());
        if (key != null)
        {
          bool valid = key.VerifySignature(signature, keyId.GetString(), hash);
          status = (valid ? 0 : 1);
          // A valid signature from a key that reports itself revoked for this id gets status 3.
          if (valid && key.EnsurePublicKey().IsRevoked(keyId.GetString()))
          {
            status = 3;
          }
        }

        // Status 3 passes this check. When an exception is thrown here, OnSignatureResult is not
        // raised.
        if (_requireValidSignature)
        {
          if (status == 2)
          {
            throw new EngineException(114, "The required signer key could not be found.");
          }

          if (status == 1)
          {
            throw new EngineException(119, "The signature could not be verified.");
          }
        }

        OnSignatureResult(keyId.GetString(), status);
      }

      /// <summary>
      /// Parses the signature packets and creates one hash per signature packet, in packet order.
      /// It then streams the whole input to the output while feeding every hash. Afterwards each
      /// signature is paired with its hash through hashIndex, which advances only on signature
      /// packets, so the two sequences stay aligned.
      /// </summary>
      private void VerifyDetachedSignature(byte[] data, int length)
      {
        ObjectList packets = new ObjectList();
        TextBuffer message = new TextBuffer();
        PacketCodec.ReadAllPackets(packets, data, length);
        message.SetString("Packets in detached signature: count = ");
        message.AppendInt(packets.GetCount());
        LogVerbose(message.GetString());
        LogPackets(packets);
        ObjectList hashes = new ObjectList();
        for (int i = 0; i < packets.GetCount(); i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 2)
          {
            System.Security.Cryptography.HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(((SignaturePacket)packet).GetHashAlgorithm());
            hashes.Add(hash);
          }
        }

        try
        {
          byte[] buffer = new byte[131072];
          bool hasData = false;
          int count = 0;
          while ((count = _inputStream.Read(buffer)) > 0)
          {
            if (!hasData)
            {
              hasData = true;
            }

            for (int i = 0; i < hashes.GetCount(); i++)
            {
              PgpHelper.UpdateHashRange((System.Security.Cryptography.HashAlgorithm)hashes.GetItem(i), buffer, 0, count);
            }

            _outputStream.Write(buffer, 0, count);
            AdvanceProgress(count);
          }

          // Checked after reading, so empty input fails with error 141 unless AllowEmptyInput is
          // on.
          if (!_allowEmptyInput && !hasData)
          {
            throw new EngineException(141, PgpHelper.GetErrorDescription(141));
          }
        }
        catch (System.IO.IOException ex)
        {
          throw new EngineException(115, "An I/O exception has occurred: " + EngineException.Describe(ex));
        }
        catch (CryptoException ex2)
        {
          throw new EngineException(ex2);
        }

        int hashIndex = 0;
        for (int i = 0; i < packets.GetCount(); i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 2)
          {
            SignaturePacket signature = (SignaturePacket)packet;
            System.Security.Cryptography.HashAlgorithm hash = (System.Security.Cryptography.HashAlgorithm)hashes.GetItem(hashIndex++);
            VerifySignatureWithHash(signature, hash);
          }
        }
      }

      /// <summary>
      /// In-memory decode. It loads either the detached signature or the whole input, removes
      /// armor, routes clear-signed and detached forms to their verifiers, picks the recursive mode
      /// from the headers, and passes the parsed packets to ProcessPackets.
      /// </summary>
      private void DecodeInMemory()
      {
        TextBuffer data = new TextBuffer();
        bool detached = false;
        ObjectList packets;
        if (_detachedSignatureData != null && _detachedSignatureData.Length() > 0)
        {
          if (_operation == OperationVerify || _operation == OperationDecryptAndVerify)
          {
            detached = true;
            LogInfo("Detached signature specified, starting to verify detached signature");
            if (PgpHelper.IsDirectoryReference(_detachedSignatureData.GetString()))
            {
              TextBuffer signatureFile = new TextBuffer();
              signatureFile.SetString("Read deatched signature data from: \"");
              signatureFile.AppendString(_detachedSignatureData.GetString(), _detachedSignatureData.Length());
              signatureFile.Append("\"");
              LogInfo(signatureFile.GetString());
              signatureFile.Clear();
              PgpHelper.ReadFileContents(_detachedSignatureData.GetString(), signatureFile);
              _detachedSignatureData.CopyFrom(signatureFile);
            }

            // For a detached verify, data holds the signature rather than the message.
            // VerifyDetachedSignature later reads the message from the input stream.
            data.CopyFrom(_detachedSignatureData);
            _detachedSignatureData.Clear();
          }
        }

        if (!detached)
        {
          ReadAll(_inputStream, data);
          if (!_allowEmptyInput && data.Length() <= 0)
          {
            throw new EngineException(141, PgpHelper.GetErrorDescription(141));
          }
        }

        // With AllowEmptyInput, an empty message ends the decode here.
        if (data.Length() <= 0)
        {
          return;
        }

        // Headers are cleared only after the detached signature is loaded, and they are refilled
        // only for armored data.
        _headers.Clear();
        if (PgpHelper.IsOneOctetLength(data.GetBytes()[0]))
        {
          ArmoredStream armor = new ArmoredStream();
          LogInfo("Message is ASCII armored, starting to decode ASCII armor");
          armor.ParseBlock(data, false);
          // From here on, data holds the armor payload, which the packet parser below reads.
          data.SetBytes(armor.GetPayload(), armor.GetPayloadLength());
          for (int i = 0; i < armor.HeaderCount(); i++)
          {
            _headers.Add(new KeyValueText(armor.GetHeaderKey(i), armor.GetHeaderValue(i)));
          }

          if (armor.GetBlockType() == 6)
          {
            // Clear-signed data is handled completely by VerifyClearSigned.
            VerifyClearSigned(armor.GetSignedText(), armor.GetPayload(), armor.GetPayloadLength());
            return;
          }

          if (armor.GetBlockType() == 5)
          {
            if (detached)
            {
              VerifyDetachedSignature(armor.GetPayload(), armor.GetPayloadLength());
              return;
            }

            LogInfo("Warning: Not a signed message.");
          }

          if (_recursiveDecryptMode == 0)
          {
            _recursiveDecode = false;
            int headerCount = armor.HeaderCount();
            for (int i = 0; i < headerCount; i++)
            {
              TextBuffer headerValue = new TextBuffer();
              headerValue.SetString(armor.GetHeaderValue(i));
              if (headerValue.IndexOf("PGP Command Line") >= 0)
              {
                _recursiveDecode = true;
                LogVerbose("Found special Version header, will recursive decode the message.");
                break;
              }
            }
          }
        }
        else if (detached)
        {
          // Unlike the armored branch, this path does not return, so the signature packets are
          // also parsed and passed to ProcessPackets below.
          VerifyDetachedSignature(data.GetBytes(), data.Length());
        }

        packets = new ObjectList();
        PacketCodec.ReadAllPackets(packets, data.GetBytes(), data.Length());
        LogInfo("Starting to decode packets");
        LogPackets(packets);
        ProcessPackets(packets, _operation == OperationDecryptPackets, _operation == OperationDecrypt || _operation == OperationDecryptAndVerify, ((_operation == OperationVerify) || (_operation == OperationDecryptAndVerify)));
        LogInfo("Finished decoding packets");
      }

      /// <summary>
      /// Walks a packet list as a state machine and edits it in place. Encrypted runs are replaced
      /// by their decrypted packets, compressed packets by their contents, and signatures are
      /// removed once checked. After each replacement the same position is visited again in state
      /// 0. Literal packets reached in state 4 are written out, or decoded again as a message when
      /// recursive decoding is on.
      /// </summary>
      private void ProcessPackets(ObjectList packets, bool listRecipientsOnly, bool decrypt, bool verify)
      {
        if (packets == null || packets.GetCount() <= 0)
        {
          return;
        }

        int state = 0;
        int start = 0;
        TextBuffer message = new TextBuffer();
        // index runs one past the end, where packet is null, so a run of encrypted packets at the
        // end of the list is still decrypted.
        for (int index = 0; index <= packets.GetCount(); index++)
        {
          Packet packet = ((index < packets.GetCount()) ? ((Packet)packets.GetItem(index)) : null);
          switch (state)
          {
            case 0:
              if (packet == null)
              {
                return;
              }

              if (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18)
              {
                state = 1;
                LogInfo("Found encrypted packet");
              }
              else if (packet.GetTag() == 2 || packet.GetTag() == 4)
              {
                state = 2;
                LogInfo("Found signed packet");
              }
              else if (packet.GetTag() == 8)
              {
                state = 3;
                LogInfo("Found compressed packet");
              }
              else if (packet.GetTag() == 11)
              {
                state = 4;
                LogInfo("Found literal packet");
              }
              else if (packet.GetTag() == 10)
              {
                LogInfo("Skip marker packet");
              }
              else
              {
                throw new EngineException(123, "Unknown PGP message type");
              }

              // On entering a state, the same index is processed again: index-- cancels the loop
              // increment, and start records where the run began.
              if (state != 0)
              {
                start = index;
                index--;
              }
              continue;
            case 1:
              // Session and data packets are gathered until the first other packet or the end of
              // the list.
              if (packet != null && (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18))
              {
                continue;
              }

              // For example, packets [tag 1, tag 18] give start 0, and at index 2 the null end
              // marker triggers decryption of range 0 to 2. Without decrypt or list mode, the
              // encrypted run is left in place and skipped.
              if (listRecipientsOnly || decrypt)
              {
                ObjectList decryptedPackets = new ObjectList();
                LogInfo("Starting to decrypt message");
                DecryptPacketRange(packets, start, index, listRecipientsOnly, decryptedPackets);
                // Removing at start once per packet in the run also brings index back to start,
                // where the decrypted packets are then inserted.
                for (; index > start; index--)
                {
                  packets.RemoveItemAt(start);
                }

                for (int i = 0; i < decryptedPackets.GetCount(); i++)
                {
                  packets.InsertItem(decryptedPackets.GetItem(i), index + i);
                }

                LogInfo("Finished decrypting message");
              }

              // index-- makes the loop visit the same position again in state 0: the first
              // decrypted packet, or the packet that ended the run when nothing was decrypted.
              state = 0;
              index--;
              continue;
            case 2:
              if (packet == null)
              {
                continue;
              }

              LogInfo("Starting to verify message");
              // The one-pass packet is matched to its signature by depth. From index 0 in
              // [one-pass, one-pass, literal, signature, signature], depth goes 1, 2, the literal
              // is noted, then 1 and 0, stopping at position 4. So the first one-pass packet pairs
              // with the last signature.
              if (packet.GetTag() == 4)
              {
                if (verify)
                {
                  LiteralDataPacket2 signedLiteral = null;
                  int depth = 0;
                  int position = index;
                  position = index;
                  while (position < packets.GetCount())
                  {
                    Packet candidate = (Packet)packets.GetItem(position);
                    if (candidate.GetTag() == 4)
                    {
                      depth++;
                    }
                    else if (candidate.GetTag() == 11)
                    {
                      signedLiteral = (LiteralDataPacket2)candidate;
                    }
                    else if (candidate.GetTag() == 2 && --depth == 0)
                    {
                      break;
                    }

                    position++;
                  }

                  if (signedLiteral == null || position >= packets.GetCount())
                  {
                    throw new EngineException(134, "Unsupported signature structure.");
                  }

                  VerifyLiteralSignature((SignaturePacket)packets.GetItem(position), signedLiteral);
                  // The signature is removed before the one-pass packet because it sits later in
                  // the list, so index still points at the right item.
                  packets.RemoveItemAt(position);
                  packets.RemoveItemAt(index);
                  state = 0;
                  // Visiting index again lets the next one-pass packet pair with the next
                  // signature in the same way, until only the literal is left.
                  index--;
                }
              }
              else if (packet.GetTag() == 2)
              {
                // A signature directly followed by a literal is checked against that literal. The
                // signature is then removed, and the literal is written out after being classified
                // as state 4.
                if (verify)
                {
                  if (index + 1 < packets.GetCount())
                  {
                    Packet next = (Packet)packets.GetItem(index + 1);
                    if (next.GetTag() == 11)
                    {
                      LiteralDataPacket2 nextLiteral = (LiteralDataPacket2)next;
                      VerifyLiteralSignature((SignaturePacket)packet, nextLiteral);
                      packets.RemoveItemAt(index);
                      state = 0;
                      index--;
                    }
                  }
                }
                else
                {
                  ReportError(119, "A signature was detected, but not verified.");
                }
              }

              LogInfo("Finished verifying message");
              continue;
            case 3:
              {
                // The compressed packet is replaced by its decompressed packets, which are then
                // classified from this position.
                if (packet == null || packet.GetTag() != 8)
                {
                  continue;
                }

                ObjectList decompressedPackets = new ObjectList();
                TextBuffer decompressed = new TextBuffer();
                LogInfo("Starting to decompress message");
                ((PgpCompressedData)packet).Decompress(decompressed);
                PacketCodec.ReadAllPackets(decompressedPackets, decompressed.GetBytes(), decompressed.Length());
                message.SetString("Decompressed packets: count = ");
                message.AppendInt(decompressedPackets.GetCount());
                LogVerbose(message.GetString());
                LogPackets(decompressedPackets);
                packets.RemoveItemAt(index);
                for (int i = 0; i < decompressedPackets.GetCount(); i++)
                {
                  packets.InsertItem(decompressedPackets.GetItem(i), index + i);
                }

                state = 0;
                index--;
                LogInfo("Finished decompressing message");
                continue;
              }
            case 4:
              break;
            default:
              continue;
          }

          // State 4 writes each literal it reaches and ignores other packets.
          if (packet != null && packet.GetTag() == 11)
          {
            LogInfo("Starting to output message");
            LiteralDataPacket2 literal = (LiteralDataPacket2)packet;
            // If nested decoding completes, the literal is treated as a message and its raw data
            // is not written. Any exception falls back to writing the raw literal.
            if (_recursiveDecode)
            {
              bool decoded = false;
              try
              {
                LogInfo("trying to recursive decode.");
                ObjectList nestedPackets = new ObjectList();
                PacketCodec.ReadAllPackets(nestedPackets, literal.GetData(), literal.GetDataLength());
                LogInfo("Starting to decode packets");
                LogPackets(packets);
                ProcessPackets(nestedPackets, listRecipientsOnly, decrypt, verify);
                decoded = true;
              }
              catch (System.Exception)
              {
                LogInfo("Recursive decode finished.");
              }

              if (decoded)
              {
                continue;
              }
            }

            try
            {
              _outputStream.Write(literal.GetData(), 0, literal.GetDataLength());
            }
            catch (System.IO.IOException ex)
            {
              throw new EngineException(ex, 116, "Error writing data.");
            }

            _fileName.SetString(literal.GetFileName());
            LogInfo("Finished outputing message");
          }
        }
      }

      /// <summary>
      /// Finds the first hash whose id equals the signature's hash id and verifies with it.
      /// Reaching the end of hashIds raises error 119. Example: with ids 2 and 8 and a signature
      /// naming 8, index 1 is used.
      /// </summary>
      private void VerifyWithMatchingHash(SignaturePacket signature, TextBuffer hashIds, ObjectList hashes)
      {
        for (int i = 0; i <= hashIds.Length(); i++)
        {
          if (i >= hashIds.Length())
          {
            throw new EngineException(119, "Cannot find hash value.");
          }

          if (signature.GetHashAlgorithm() == (hashIds.CharAt(i) & 255))
          {
            // The stored hash is passed through UnwrapHashAlgorithm before verification.
            System.Security.Cryptography.HashAlgorithm hashAlgorithm = PgpHelper.UnwrapHashAlgorithm((System.Security.Cryptography.HashAlgorithm)hashes.GetItem(i));
            VerifySignatureWithHash(signature, hashAlgorithm);
            break;
          }
        }
      }

      /// <summary>
      /// Hashes the whole literal data with a new hash of the signature's algorithm, then verifies.
      /// It is used by the in-memory paths, where the literal's data is already fully held.
      /// </summary>
      private void VerifyLiteralSignature(SignaturePacket signature, LiteralDataPacket2 literal)
      {
        System.Security.Cryptography.HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(signature.GetHashAlgorithm());
        try
        {
          PgpHelper.UpdateHash(hash, literal.GetData(), literal.GetDataLength());
        }
        catch (CryptoException ex)
        {
          throw new EngineException(ex);
        }

        VerifySignatureWithHash(signature, hash);
      }

      /// <summary>
      /// Writes clear-signed text to the output, then checks each signature packet against a
      /// literal built from a whitespace-trimmed copy of that text.
      /// </summary>
      private void VerifyClearSigned(string signedText, byte[] signatureData, int signatureLength)
      {
        TextBuffer text = new TextBuffer();
        TextBuffer message = new TextBuffer();
        PgpHelper.AppendStringBytes(text, signedText);
        try
        {
          // The signed text is written before any signature is checked, so the output holds the
          // text even if verification throws.
          _outputStream.Write(text.GetBytes(), 0, text.Length());
        }
        catch (System.IO.IOException ex)
        {
          throw new EngineException(ex, 116, "Error writing data.");
        }

        ObjectList packets = new ObjectList();
        PacketCodec.ReadAllPackets(packets, signatureData, signatureLength);
        message.SetString("Packets in clear signature: count = ");
        message.AppendInt(packets.GetCount());
        LogVerbose(message.GetString());
        LogPackets(packets);
        TextBuffer trimmed = new TextBuffer();
        LiteralDataPacket2 literal = new LiteralDataPacket2();
        // Only the hashed copy is trimmed; the output keeps the text as decoded.
        PgpHelper.TrimLineWhitespace(text, trimmed);
        literal.SetData(trimmed.GetBytes(), trimmed.Length());
        // Format 116 matches the format ClearSignInMemory gives the literal it signs.
        literal.SetFormat(116);
        for (int i = 0; i < packets.GetCount(); i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 2)
          {
            SignaturePacket signature = (SignaturePacket)packet;
            VerifyLiteralSignature(signature, literal);
          }
        }
      }

      /// <summary>
      /// Reports the recipients of a run of session and data packets. Unless listing only, it finds
      /// a session key in two searches as DecryptStreamPacket does, then decrypts each data packet
      /// in the range and parses the plaintext into output.
      /// </summary>
      private void DecryptPacketRange(ObjectList packets, int start, int end, bool listRecipientsOnly, ObjectList output)
      {
        TextBuffer keyId = new TextBuffer();
        for (int i = start; i < end; i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 1)
          {
            PublicKeySessionPacket session = (PublicKeySessionPacket)packet;
            keyId.Clear();
            PgpHelper.AppendKeyId(session.GetKeyId(), 8, keyId);
            OnRecipientFound(keyId.GetString(), PgpHelper.GetPublicKeyAlgorithmName(session.GetAlgorithm()));
          }
        }

        if (listRecipientsOnly)
        {
          return;
        }

        TextBuffer sessionKey = new TextBuffer();
        byte algorithm = 0;
        for (int i = start; sessionKey.Length() <= 0 && i < end; i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 1)
          {
            PublicKeySessionPacket session = (PublicKeySessionPacket)packet;
            keyId.Clear();
            PgpHelper.AppendKeyId(session.GetKeyId(), 8, keyId);
            PgpKey key = null;
            key = FindSecretKey(keyId.GetString(), false);
            if (key != null)
            {
              key.SetPassphraseProvider(this);
              key.SetPreferences(session);
              sessionKey.SetBytes(session.GetSessionKey(), session.GetSessionKeyLength());
              algorithm = session.GetSymmetricAlgorithm();
            }
          }
          else if (packet.GetTag() == 3 && !PgpHelper.IsEmptyString(GetSymmetricPassphrase()))
          {
            SymmetricKeyEncSessionPacket symmetricSession = (SymmetricKeyEncSessionPacket)packet;
            symmetricSession.ComputeSessionKey(GetSymmetricPassphrase(), sessionKey);
            algorithm = symmetricSession.GetSymmetricAlgorithm();
          }
        }

        TextBuffer message = new TextBuffer();
        message.SetString("Symmetric algorithm is: ");
        message.Append(PgpHelper.GetSymmetricAlgorithmName(algorithm));
        LogInfo(message.GetString());
        for (int i = start; sessionKey.Length() <= 0 && i < end; i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          if (packet.GetTag() == 1)
          {
            PublicKeySessionPacket session = (PublicKeySessionPacket)packet;
            keyId.Clear();
            PgpHelper.AppendKeyId(session.GetKeyId(), 8, keyId);
            PgpKey key = null;
            key = FindSecretKey(keyId.GetString(), true);
            if (key != null)
            {
              key.SetPassphraseProvider(this);
              key.SetPreferences(session);
              sessionKey.SetBytes(session.GetSessionKey(), session.GetSessionKeyLength());
            }
          }
        }

        if (sessionKey.Length() <= 0)
        {
          throw new EngineException(130, "The required decryption key was not specified.");
        }

        if (!PgpHelper.ContainsByte(OpenPgpConstants.SymmetricAlgorithmIds, 8, algorithm))
        {
          TextBuffer error = new TextBuffer();
          error.SetString("Unsupported symmetric algorithm: ");
          error.Append(PgpHelper.GetSymmetricAlgorithmName(algorithm));
          error.Append(".");

          throw new EngineException(125, error.GetString());
        }

        LogVerbose("Decrypted packets:");
        TextBuffer decrypted = new TextBuffer();
        // Session packets in the range leave decrypted empty and add nothing; each data packet's
        // plaintext is parsed and appended to output in order.
        for (int i = start; i < end; i++)
        {
          Packet packet = (Packet)packets.GetItem(i);
          decrypted.Clear();
          if (packet.GetTag() == 9)
          {
            if (_requireIntegrityProtected)
            {
              throw new EngineException(146, "Found data that is not encrypted with Symmetrically Encrypted Integrity Protected Data packet.");
            }

            ((SymmetricEncDataPacket)packet).Decrypt(sessionKey.GetBytes(), sessionKey.Length(), algorithm, decrypted);
          }
          else if (packet.GetTag() == 18)
          {
            SymmetricEncIntegrityPacket integrityPacket = (SymmetricEncIntegrityPacket)packet;
            integrityPacket.Decrypt(sessionKey.GetBytes(), sessionKey.Length(), algorithm, decrypted);
            integrityPacket.VerifyIntegrity();
          }

          if (decrypted.Length() > 0)
          {
            PacketCodec.ReadAllPackets(output, decrypted.GetBytes(), decrypted.Length());
          }
        }

        _decrypted = true;
        LogPackets(output);
      }

      /// <summary>
      /// Streaming encode. Clear signing goes to ClearSignStream, and detached signing to the
      /// in-memory path. Otherwise output layers are stacked (armor, then encryption, then
      /// compression), one-pass packets are written, the input is streamed into a literal packet
      /// while being hashed, and trailing signatures follow before the outer layer is finished.
      /// </summary>
      private void EncodeStream()
      {
        bool sign = _operation == OperationSign || _operation == OperationSignAndEncrypt;
        if (sign && _clearSigned)
        {
          LogInfo("Clear signature selected, encryption and compression will be ignored");
          ClearSignStream();
          return;
        }

        // Detached signing runs through EncodeInMemory, which reads the input in full.
        if (sign && _detachedSignature)
        {
          EncodeInMemory();
          return;
        }

        ArmoredStream armor = new ArmoredStream();
        CopyHeaders(armor);
        armor.SetWrapLines(_splitHeaders);
        // 99 marks unarmored output, the same value the decode side treats as having no headers.
        armor.SetBlockType(IsArmored() ? 0 : 99);
        armor.BeginWrite(_outputStream);
        bool compress = PgpHelper.GetCompressionAlgorithmId(GetCompressionName()) != 0;
        bool encrypt = _operation == OperationEncrypt || _operation == OperationSignAndEncrypt;
        if (encrypt && PgpHelper.GetSymmetricAlgorithmId(GetConfiguredEncryption()) == 0)
        {
          encrypt = false;
        }

        // target is the layer that the next stage writes into: armor first, then the encryptor on
        // top of it, then the compressor on top of that. As a result the literal ends up
        // compressed, then encrypted, then armored.
        IStreamControl target = armor;
        TextBuffer message = new TextBuffer();
        SymmetricEncDataPacket dataPacket = new SymmetricEncDataPacket();
        SymmetricEncIntegrityPacket integrityPacket = new SymmetricEncIntegrityPacket();
        PgpCompressedData compressed = new PgpCompressedData();
        if (encrypt)
        {
          message.SetString("Starting to encrypt, encryption algorithm is ");
          message.Append(GetEncryptionAlgorithmName());
          LogInfo(message.GetString());
          if (_useIntegrityProtection)
          {
            integrityPacket.SetOutputStream(target);
            // Session packets go to the layer below the encryptor, so they stay outside the
            // encrypted data.
            WriteSessionPackets(target, integrityPacket);
            target = integrityPacket;
          }
          else
          {
            dataPacket.SetOutputStream(target);
            WriteSessionPackets(target, dataPacket);
            target = dataPacket;
          }
        }

        if (compress)
        {
          message.SetString("Starting to compress, compression algorithm is ");
          message.Append(GetCompressionName());
          LogInfo(message.GetString());
          compressed.SetOutputStream(target);
          compressed.SetLevel(_compressionLevel);
          compressed.SetAlgorithm(PgpHelper.GetCompressionAlgorithmId(GetCompressionName()));
          LogPacket(compressed);
          target = compressed;
        }

        ObjectList keys = _secretKeys;
        System.Security.Cryptography.HashAlgorithm hash = null;
        if (sign)
        {
          message.SetString("Starting one pass signature, signing algorithm is ");
          message.Append(GetSigningAlgorithmName());
          LogInfo(message.GetString());
          // Only the seven ids in HashAlgorithmIds are accepted; any other hash fails with error
          // 126.
          byte hashId = PgpHelper.GetHashAlgorithmId(GetSigningAlgorithmName());
          if (!PgpHelper.ContainsByte(OpenPgpConstants.HashAlgorithmIds, 7, hashId))
          {
            TextBuffer error = new TextBuffer();
            error.SetString("Unsupported signing algorithm: ");
            error.Append(GetSigningAlgorithmName());
            error.Append(".");

            throw new EngineException(126, error.GetString());
          }

          TextBuffer encoded = new TextBuffer();
          ObjectList onePassPackets = new ObjectList();
          hash = PgpHelper.CreateHashAlgorithm(hashId);
          // One-pass packets are written before the literal. The same hash object later produces
          // the trailing signatures.
          CreateSignaturePackets(hash, keys, onePassPackets, true, false);
          LogPackets(onePassPackets);
          PacketCodec.WritePackets(onePassPackets, encoded);
          target.Write(encoded.GetBytes(), encoded.Length());
        }

        LogInfo("Starting to write PGPLiteralDataPacket");
        LiteralDataPacket2 literal = new LiteralDataPacket2();
        // FileName wins. Otherwise the input file's name, without its directory, is used and also
        // stored in FileName.
        if (_fileName.Length() > 0)
        {
          literal.SetFileName(_fileName.GetString());
        }
        else if (_inputFile.Length() > 0)
        {
          PgpHelper.GetFileNameOnly(_inputFile.GetString(), _fileName);
          literal.SetFileName(_fileName.GetString());
        }

        literal.SetOutputStream(target);
        LogPacket(literal);
        int count = 0;
        byte[] buffer = new byte[131072];
        bool hasData = false;
        do
        {
          try
          {
            count = _inputStream.Read(buffer, 0, 131072);
          }
          catch (System.IO.IOException ex)
          {
            throw new EngineException(115, "An I/O exception has occurred: " + EngineException.Describe(ex));
          }

          if (count > 0)
          {
            if (!hasData)
            {
              hasData = true;
            }

            literal.Write(buffer, count);
            if (sign)
            {
              try
              {
                // The raw input bytes are hashed as they go into the literal packet.
                PgpHelper.UpdateHash(hash, buffer, count);
              }
              catch (CryptoException ex2)
              {
                throw new EngineException(ex2);
              }
            }
          }

          AdvanceProgress(count);
        }
        while (count >= 0);
        // This check runs after the loop, when armor, session and one-pass packets may already
        // have been written to the output.
        if (!_allowEmptyInput && !hasData)
        {
          throw new EngineException(141, PgpHelper.GetErrorDescription(141));
        }

        // The literal is finished before trailing signatures are written into the same layer.
        literal.FinishWrite(false);
        LogInfo("Finished writing PGPLiteralDataPacket");
        if (sign)
        {
          message.SetString("Starting signing, signing algorithm is ");
          message.Append(GetSigningAlgorithmName());
          LogInfo(message.GetString());
          TextBuffer encodedSignatures = new TextBuffer();
          ObjectList signaturePackets = new ObjectList();
          CreateSignaturePackets(hash, keys, signaturePackets, false, true);
          LogPackets(signaturePackets);
          PacketCodec.WritePackets(signaturePackets, encodedSignatures);
          target.Write(encodedSignatures.GetBytes(), encodedSignatures.Length());
          LogInfo("Finished signing");
        }

        // FinishWrite is called once, on the outermost layer chosen above.
        target.FinishWrite(true);
        if (compress)
        {
          LogInfo("Finished compressing data");
        }

        if (encrypt)
        {
          LogInfo("Finished encrypting data");
        }
      }

      /// <summary>
      /// Validates the selected symmetric algorithm, writes the session key packets to target, and
      /// starts encryptor with the same session key. With id 0 it writes nothing.
      /// </summary>
      private void WriteSessionPackets(IStreamControl target, BufferedPacketStream encryptor)
      {
        byte algorithm = PgpHelper.GetSymmetricAlgorithmId(GetEncryptionAlgorithmName());
        if (algorithm != 0)
        {
          if (!PgpHelper.ContainsByte(OpenPgpConstants.SymmetricAlgorithmIds, 8, algorithm))
          {
            TextBuffer error = new TextBuffer();
            error.SetString("Unsupported symmetric algorithm: ");
            error.Append(GetEncryptionAlgorithmName());
            error.Append(".");

            throw new EngineException(125, error.GetString());
          }

          TextBuffer sessionKey = new TextBuffer();
          ObjectList sessionPackets = new ObjectList();
          CreateSessionKeyPackets(sessionPackets, sessionKey);
          LogPackets(sessionPackets);
          TextBuffer encoded = new TextBuffer();
          PacketCodec.WritePackets(sessionPackets, encoded);
          target.Write(encoded.GetBytes(), encoded.Length());
          // The cast follows the same flag EncodeStream used when it picked the encryptor type.
          if (_useIntegrityProtection)
          {
            ((SymmetricEncIntegrityPacket)encryptor).InitEncryption(sessionKey.GetBytes(), sessionKey.Length(), algorithm);
          }
          else
          {
            ((SymmetricEncDataPacket)encryptor).InitEncryption(sessionKey.GetBytes(), sessionKey.Length(), algorithm);
          }
        }
      }

      /// <summary>
      /// Streams a clear-signed armor block. The text goes out as read while a CRLF-converted,
      /// whitespace-trimmed copy is hashed. The signatures are then written into the armor's
      /// signature part.
      /// </summary>
      private void ClearSignStream()
      {
        byte hashId = PgpHelper.GetHashAlgorithmId(GetSigningAlgorithmName());
        if (!PgpHelper.ContainsByte(OpenPgpConstants.HashAlgorithmIds, 7, hashId))
        {
          TextBuffer error = new TextBuffer();
          error.SetString("Unsupported signing algorithm: ");
          error.Append(GetSigningAlgorithmName());
          error.Append(".");

          throw new EngineException(126, error.GetString());
        }

        ArmoredStream armor = new ArmoredStream();
        CopyHeaders(armor);
        armor.SetBlockType(6);
        // The hash header names the algorithm, so VerifyClearSignedStream can create the same
        // hash.
        armor.SetHashHeader(GetSigningAlgorithmName());
        System.Security.Cryptography.HashAlgorithm hashAlgorithm = PgpHelper.CreateHashAlgorithm(hashId);
        armor.BeginWrite(_outputStream);
        LogInfo("Starting to write message");
        int count = 0;
        byte[] buffer = new byte[131072];
        bool hasData = false;
        TextBuffer trimmed = new TextBuffer();
        TextBuffer crlfText = new TextBuffer();
        TextBuffer pending = new TextBuffer();
        do
        {
          try
          {
            count = _inputStream.Read(buffer, 0, 131072);
          }
          catch (System.IO.IOException ex)
          {
            throw new EngineException(115, "An I/O exception has occurred: " + EngineException.Describe(ex));
          }

          if (count > 0)
          {
            if (!hasData)
            {
              hasData = true;
            }

            // The raw chunk goes into the clear text. The hashed copy has CRLF line endings and
            // trailing whitespace trimmed, and a partial line is held in pending.
            armor.WriteBytes(buffer, count, true);
            try
            {
              trimmed.Clear();
              crlfText.Clear();
              PgpHelper.ConvertLineEndingsToCrlf(buffer, count, crlfText);
              PgpHelper.TrimLineWhitespaceBytes(crlfText.GetBytes(), crlfText.Length(), false, trimmed, pending);
              PgpHelper.UpdateHash(hashAlgorithm, trimmed.GetBytes(), trimmed.Length());
            }
            catch (CryptoException ex2)
            {
              throw new EngineException(ex2);
            }
          }
          else
          {
            // At a read with no bytes, the held-back partial line is converted, trimmed and
            // hashed.
            TextBuffer trailing = new TextBuffer();
            crlfText.Clear();
            PgpHelper.ConvertLineEndingsToCrlf(pending.GetBytes(), pending.Length(), crlfText);
            PgpHelper.TrimLineWhitespace(crlfText, trailing);
            if (trailing.Length() > 0)
            {
              try
              {
                PgpHelper.UpdateHash(hashAlgorithm, trailing.GetBytes(), trailing.Length());
              }
              catch (CryptoException ex2)
              {
                throw new EngineException(ex2);
              }
            }
          }

          AdvanceProgress(count);
        }
        while (count >= 0);
        if (!_allowEmptyInput && !hasData)
        {
          throw new EngineException(141, PgpHelper.GetErrorDescription(141));
        }

        LogInfo("Finished writing message");
        TextBuffer message = new TextBuffer();
        message.SetString("Starting signing, signing algorithm is ");
        message.Append(GetSigningAlgorithmName());
        LogInfo(message.GetString());
        ObjectList keys = _secretKeys;
        ObjectList signaturePackets = new ObjectList();
        CreateSignaturePackets(hashAlgorithm, keys, signaturePackets, false, true);
        LogInfo("Finished signing");
        TextBuffer encoded = new TextBuffer();
        PacketCodec.WritePackets(signaturePackets, encoded);
        // Signatures are written to the armor after the text, and FinishWrite then completes the
        // block.
        armor.Write(encoded.GetBytes(), encoded.Length());
        armor.FinishWrite(true);
      }

      /// <summary>
      /// Builds either one-pass packets or data signatures, one per key holding a secret key.
      /// Exactly one of the two flags must be set: neither returns without output, both is an
      /// internal error. Error 120 is raised when no key can sign.
      /// </summary>
      private void CreateSignaturePackets(System.Security.Cryptography.HashAlgorithm hash, ObjectList keys, ObjectList output, bool onePass, bool dataSignature)
      {
        if (!onePass && !dataSignature)
        {
          return;
        }

        if (onePass && dataSignature)
        {
          throw new EngineException(InternalErrorCode, "Should not happen!");
        }

        byte hashId = PgpHelper.GetHashAlgorithmId(GetSigningAlgorithmName());
        int signerCount = 0;
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey key = (PgpKey)keys.GetItem(i);
          if (key.HasSecretKey())
          {
            signerCount++;
            if (onePass)
            {
              // Earlier one-pass packets are marked nested before the new one is added, so two
              // keys give [nested one-pass for key 1, one-pass for key 2].
              for (int j = 0; j < output.GetCount(); j++)
              {
                Packet packet = (Packet)output.GetItem(j);
                if (packet.GetTag() == 4)
                {
                  ((OnePassSignaturePacket)packet).SetNested(true);
                }
              }

              OnePassSignaturePacket onePassPacket = new OnePassSignaturePacket();
              key.SignKeyData(hashId, onePassPacket, _keySelectionMethod);
              output.Add(onePassPacket);
            }

            if (dataSignature)
            {
              SignaturePacket signature = new SignaturePacket();
              // Every signer uses the same hash object, passed through UnwrapHashAlgorithm.
              System.Security.Cryptography.HashAlgorithm signatureHash = PgpHelper.UnwrapHashAlgorithm(hash);
              key.SetPassphraseProvider(this);
              key.SignWithHash(signatureHash, hashId, signature, _keySelectionMethod, _forceV3Signature);
              output.Add(signature);
            }
          }
        }

        if (signerCount == 0)
        {
          throw new EngineException(120, "A signing key was not specified.");
        }
      }

      /// <summary>
      /// In-memory encode. Clear signing goes to ClearSignInMemory; detached signing produces only
      /// signature packets. Otherwise a literal is built from the whole input, then optionally
      /// signed, compressed and encrypted as packet lists, and finally serialized, armored if
      /// asked, and written in one call.
      /// </summary>
      private void EncodeInMemory()
      {
        bool sign = _operation == OperationSign || _operation == OperationSignAndEncrypt;
        if (sign && _clearSigned)
        {
          LogInfo("Clear signature selected, encryption and compression will be ignored");
          ClearSignInMemory();
          return;
        }

        ObjectList packets = new ObjectList();
        if (sign && _detachedSignature)
        {
          LogInfo("Detached signature selected, encryption and compression will be ignored");
          CreateDetachedSignature(packets);
        }
        else
        {
          // Compression uses the selected-or-configured name, while the encryption test uses the
          // configured name, as in EncodeStream.
          bool compress = PgpHelper.GetCompressionAlgorithmId(GetCompressionName()) != 0;
          bool encrypt = _operation == OperationEncrypt || _operation == OperationSignAndEncrypt;
          if (encrypt && PgpHelper.GetSymmetricAlgorithmId(GetConfiguredEncryption()) == 0)
          {
            encrypt = false;
          }

          LiteralDataPacket2 literal = new LiteralDataPacket2();
          TextBuffer input = new TextBuffer();
          LogInfo("Starting to build PGPLiteralDataPacket");
          ReadAll(_inputStream, input);
          if (!_allowEmptyInput && input.Length() <= 0)
          {
            throw new EngineException(141, PgpHelper.GetErrorDescription(141));
          }

          if (_fileName.Length() > 0)
          {
            literal.SetFileName(_fileName.GetString());
          }
          else if (_inputFile.Length() > 0)
          {
            PgpHelper.GetFileNameOnly(_inputFile.GetString(), _fileName);
            literal.SetFileName(_fileName.GetString());
          }

          literal.SetData(input.GetBytes(), input.Length());
          LogPacket(literal);
          LogInfo("Finished building PGPLiteralDataPacket");
          TextBuffer message = new TextBuffer();
          if (sign)
          {
            message.SetString("Starting signing, signing algorithm is ");
            message.Append(GetSigningAlgorithmName());
            LogInfo(message.GetString());
            packets.Clear();
            // SignLiteralPacket returns the literal surrounded by one-pass and signature packets.
            SignLiteralPacket(literal, packets);
            LogPackets(packets);
            LogInfo("Finished signing");
          }
          else
          {
            packets.Add(literal);
          }

          if (compress)
          {
            message.SetString("Starting to compress, compression algorithm is ");
            message.Append(GetCompressionName());
            LogInfo(message.GetString());
            PgpCompressedData compressed = new PgpCompressedData();
            TextBuffer encoded = new TextBuffer();
            compressed.SetLevel(_compressionLevel);
            compressed.SetAlgorithm(PgpHelper.GetCompressionAlgorithmId(GetCompressionName()));
            // All packets so far are serialized and compressed into a single compressed packet.
            PacketCodec.WritePackets(packets, encoded);
            compressed.Compress(encoded.GetBytes(), encoded.Length());
            packets.Clear();
            packets.Add(compressed);
            LogPackets(packets);
            LogInfo("Finished compressing data");
          }

          if (encrypt)
          {
            message.SetString("Starting to encrypt, encryption algorithm is ");
            message.Append(GetEncryptionAlgorithmName());
            LogInfo(message.GetString());
            // EncryptPacketList replaces the list with session packets followed by one encrypted
            // packet.
            EncryptPacketList(packets);
            LogPackets(packets);
            LogInfo("Finished encrypting data");
          }
        }

        LogInfo("Starting to write output");
        LogPackets(packets);
        TextBuffer output = new TextBuffer();
        PacketCodec.WritePackets(packets, output);
        packets.Clear();
        if (IsArmored())
        {
          ArmoredStream armor = new ArmoredStream();
          CopyHeaders(armor);
          armor.SetWrapLines(_splitHeaders);
          // Detached output gets block type 5, which both decode paths require for armored
          // detached signatures.
          armor.SetBlockType((sign && _detachedSignature) ? 5 : 0);
          armor.LoadPayload(output.GetBytes(), output.Length());
          output.Clear();
          armor.WriteBlock(output);
        }

        try
        {
          _outputStream.Write(output.GetBytes(), 0, output.Length());
        }
        catch (System.IO.IOException ex)
        {
          TextBuffer error = new TextBuffer();
          error.SetString("An I/O exception has occurred: ");
          error.Append(EngineException.Describe(ex));

          throw new EngineException(116, error.GetString());
        }

        LogInfo("Finished writing output");
      }

      /// <summary>
      /// Adds each stored header whose key is not already in the armor. With two headers under the
      /// same key, only the first is copied.
      /// </summary>
      private void CopyHeaders(ArmoredStream armor)
      {
        for (int i = 0; i < _headers.GetCount(); i++)
        {
          string key = null;
          string value = null;
          KeyValueText header = (KeyValueText)_headers.GetItem(i);
          key = header.GetKey();
          value = header.GetValue();
          if (armor.FindHeaderIndex(key) < 0)
          {
            int count = armor.HeaderCount();
            armor.ResizeHeaders(count + 1);
            armor.SetHeaderKey(count, key);
            armor.SetHeaderValue(count, value);
          }
        }
      }

      /// <summary>
      /// Builds detached signatures. It hashes the whole input once per signing key without writing
      /// it anywhere, then signs each hash with its key.
      /// </summary>
      private void CreateDetachedSignature(ObjectList output)
      {
        byte hashId = PgpHelper.GetHashAlgorithmId(GetSigningAlgorithmName());
        if (!PgpHelper.ContainsByte(OpenPgpConstants.HashAlgorithmIds, 7, hashId))
        {
          TextBuffer error = new TextBuffer();
          error.SetString("Unsupported signing algorithm: ");
          error.Append(GetSigningAlgorithmName());
          error.Append(".");

          throw new EngineException(126, error.GetString());
        }

        ObjectList keys = _secretKeys;
        int signerCount = 0;
        // hashes and usable stay aligned with keys: index i holds a hash and flag 1 for a secret
        // key, or null and flag 0 otherwise. The signing loop can therefore take hash i for key i.
        ObjectList hashes = new ObjectList();
        TextBuffer usable = new TextBuffer();
        for (int i = 0; i < keys.GetCount(); i++)
        {
          if (((PgpKey)keys.GetItem(i)).HasSecretKey())
          {
            System.Security.Cryptography.HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(hashId);
            usable.AppendByte(1);
            hashes.Add(hash);
            signerCount++;
          }
          else
          {
            hashes.Add(null);
            usable.AppendByte(0);
          }
        }

        if (signerCount == 0)
        {
          throw new EngineException(120, "A signing key was not specified.");
        }

        try
        {
          byte[] buffer = new byte[131072];
          bool hasData = false;
          int count = 0;
          // The input is only hashed, never written, so the output carries just the signatures.
          while ((count = _inputStream.Read(buffer)) > 0)
          {
            if (!hasData)
            {
              hasData = true;
            }

            for (int i = 0; i < hashes.GetCount(); i++)
            {
              if (usable.CharAt(i) != 0 && hashes.GetItem(i) != null)
              {
                PgpHelper.UpdateHashRange((System.Security.Cryptography.HashAlgorithm)hashes.GetItem(i), buffer, 0, count);
              }
            }

            AdvanceProgress(count);
          }

          if (!_allowEmptyInput && !hasData)
          {
            throw new EngineException(141, PgpHelper.GetErrorDescription(141));
          }
        }
        catch (System.IO.IOException ex)
        {
          throw new EngineException(115, "An I/O exception has occurred: " + EngineException.Describe(ex));
        }
        catch (CryptoException ex2)
        {
          throw new EngineException(ex2);
        }

        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey key = (PgpKey)keys.GetItem(i);
          if (key.HasSecretKey())
          {
            SignaturePacket signature = new SignaturePacket();
            key.SetPassphraseProvider(this);
            key.SignWithHash((System.Security.Cryptography.HashAlgorithm)hashes.GetItem(i), hashId, signature, _keySelectionMethod, _forceV3Signature);
            output.Add(signature);
          }
        }
      }

      /// <summary>
      /// Clear signs in memory. The whole input is read, a CRLF-converted, whitespace-trimmed copy
      /// is signed, and an armor block holding the original text and the signature packets is
      /// written.
      /// </summary>
      private void ClearSignInMemory()
      {
        TextBuffer input = new TextBuffer();
        TextBuffer text = new TextBuffer();
        TextBuffer crlfText = new TextBuffer();
        LiteralDataPacket2 literal = new LiteralDataPacket2();
        ReadAll(_inputStream, input);
        PgpHelper.ConvertLineEndingsToCrlf(input.GetBytes(), input.Length(), crlfText);
        PgpHelper.TrimLineWhitespace(crlfText, text);
        if (!_allowEmptyInput && text.Length() <= 0)
        {
          throw new EngineException(141, PgpHelper.GetErrorDescription(141));
        }

        literal.SetData(text.GetBytes(), text.Length());
        literal.SetFormat(116);
        ObjectList signatures = new ObjectList();
        ObjectList signedPackets = new ObjectList();
        SignLiteralPacket(literal, signedPackets);
        // Only signature packets are kept; the one-pass and literal packets from SignLiteralPacket
        // are dropped.
        for (int i = 0; i < signedPackets.GetCount(); i++)
        {
          Packet packet = (Packet)signedPackets.GetItem(i);
          if (packet.GetTag() == 2)
          {
            signatures.Add(packet);
          }
        }

        ArmoredStream armor = new ArmoredStream();
        TextBuffer signedText = new TextBuffer();
        TextBuffer output = new TextBuffer();
        CopyHeaders(armor);
        armor.SetBlockType(6);
        // The armored text is the original input, while the signed data is the converted and
        // trimmed copy.
        PgpHelper.AppendEncodedString(signedText, input.GetBytes(), 0, input.Length());
        armor.SetSignedText(signedText.GetString());
        armor.SetHashHeader(GetSigningAlgorithmName());
        crlfText.Clear();
        PacketCodec.WritePackets(signatures, crlfText);
        armor.LoadPayload(crlfText.GetBytes(), crlfText.Length());
        armor.WriteBlock(output);
        try
        {
          _outputStream.Write(output.GetBytes(), 0, output.Length());
        }
        catch (System.IO.IOException ex)
        {
          TextBuffer error = new TextBuffer();
          error.SetString("An I/O exception has occurred: ");
          error.Append(EngineException.Describe(ex));

          throw new EngineException(ex, 116, error.GetString());
        }
      }

      /// <summary>
      /// Wraps the literal in one-pass and signature packets, one pair per secret key, each with
      /// its own hash over the literal data. Two keys turn [literal] into [one-pass 1 (nested),
      /// one-pass 2, literal, signature 2, signature 1], the nesting that ProcessPackets unwinds by
      /// depth. Error 120 is raised when no key can sign.
      /// </summary>
      private void SignLiteralPacket(LiteralDataPacket2 literal, ObjectList output)
      {
        byte hashId = PgpHelper.GetHashAlgorithmId(GetSigningAlgorithmName());
        if (!PgpHelper.ContainsByte(OpenPgpConstants.HashAlgorithmIds, 7, hashId))
        {
          TextBuffer error = new TextBuffer();
          error.SetString("Unsupported signing algorithm: ");
          error.Append(GetSigningAlgorithmName());
          error.Append(".");

          throw new EngineException(126, error.GetString());
        }

        ObjectList keys = _secretKeys;
        int signerCount = 0;
        output.Add(literal);
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey key = (PgpKey)keys.GetItem(i);
          if (key.HasSecretKey())
          {
            OnePassSignaturePacket onePass = new OnePassSignaturePacket();
            key.SignKeyData(hashId, onePass, _keySelectionMethod);
            System.Security.Cryptography.HashAlgorithm hash = PgpHelper.CreateHashAlgorithm(hashId);
            try
            {
              PgpHelper.UpdateHash(hash, literal.GetData(), literal.GetDataLength());
            }
            catch (CryptoException ex)
            {
              throw new EngineException(ex);
            }

            SignaturePacket signature = new SignaturePacket();
            key.SetPassphraseProvider(this);
            key.SignWithHash(hash, hashId, signature, _keySelectionMethod, _forceV3Signature);
            signerCount++;
            for (int j = 0; j < output.GetCount(); j++)
            {
              Packet packet = (Packet)output.GetItem(j);
              if (packet.GetTag() == 4)
              {
                ((OnePassSignaturePacket)packet).SetNested(true);
              }
              else if (packet.GetTag() == 11)
              {
                // The signature is inserted after the literal first, so j still points at the
                // literal when the one-pass packet is inserted before it.
                output.InsertItem(signature, j + 1);
                output.InsertItem(onePass, j);
                break;
              }
            }
          }
        }

        if (signerCount == 0)
        {
          throw new EngineException(120, "A signing key was not specified.");
        }
      }

      /// <summary>
      /// Encrypts a packet list as a whole, replacing it with session packets followed by a single
      /// encrypted packet.
      /// </summary>
      private void EncryptPacketList(ObjectList packets)
      {
        byte algorithm = PgpHelper.GetSymmetricAlgorithmId(GetEncryptionAlgorithmName());
        // Id 0 leaves the packets unencrypted.
        if (algorithm != 0)
        {
          if (!PgpHelper.ContainsByte(OpenPgpConstants.SymmetricAlgorithmIds, 8, algorithm))
          {
            TextBuffer error = new TextBuffer();
            error.SetString("Unsupported symmetric algorithm: ");
            error.Append(GetEncryptionAlgorithmName());
            error.Append(".");

            throw new EngineException(125, error.GetString());
          }

          TextBuffer plain = new TextBuffer();
          PacketCodec.WritePackets(packets, plain);
          // The list is reused for the result: session packets first, then the one encrypted
          // packet.
          packets.Clear();
          TextBuffer sessionKey = new TextBuffer();
          CreateSessionKeyPackets(packets, sessionKey);
          SymmetricEncIntegrityPacket integrityPacket;
          if (_useIntegrityProtection)
          {
            integrityPacket = new SymmetricEncIntegrityPacket();
            integrityPacket.Encrypt(sessionKey.GetBytes(), sessionKey.Length(), algorithm, plain.GetBytes(), plain.Length());
            packets.Add(integrityPacket);
            return;
          }

          SymmetricEncDataPacket dataPacket = new SymmetricEncDataPacket();
          dataPacket.Encrypt(sessionKey.GetBytes(), sessionKey.Length(), algorithm, plain.GetBytes(), plain.Length());
          packets.Add(dataPacket);
        }
      }

      /// <summary>
      /// Creates the session key and the packets that carry it. A passphrase gives a single
      /// symmetric session packet. Otherwise a random key gets one public-key packet per recipient
      /// that holds a key.
      /// </summary>
      private void CreateSessionKeyPackets(ObjectList output, TextBuffer sessionKey)
      {
        byte algorithm = PgpHelper.GetSymmetricAlgorithmId(GetEncryptionAlgorithmName());
        // With a passphrase, recipients are ignored and the key is derived from the passphrase.
        if (!PgpHelper.IsEmptyString(GetSymmetricPassphrase()))
        {
          SymmetricKeyEncSessionPacket symmetricSession = new SymmetricKeyEncSessionPacket();
          symmetricSession.SetSymmetricAlgorithm(algorithm);
          symmetricSession.ComputeSessionKey(GetSymmetricPassphrase(), sessionKey);
          output.Add(symmetricSession);
          return;
        }

        // The key length in bytes is the algorithm's bit size divided by 8; a 256-bit algorithm
        // gets 32 random bytes.
        int keyLength = PgpHelper.GetSymmetricKeySize(algorithm) / 8;
        sessionKey.Clear();
        PgpHelper.AppendRandomBytes(sessionKey, keyLength);
        ObjectList keys = _recipientKeys;
        int recipientCount = 0;
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey key = (PgpKey)keys.GetItem(i);
          if (key.HasPublicKey() || key.HasSecretKey())
          {
            recipientCount++;
            PublicKeySessionPacket session = new PublicKeySessionPacket();
            session.SetSymmetricAlgorithm(algorithm);
            session.SetSessionKey(sessionKey.GetBytes(), sessionKey.Length());
            key.AddPublicKeyPreferences(session, _keySelectionMethod);
            output.Add(session);
          }
        }

        // Error 123 is raised when no recipient holds a usable key.
        if (recipientCount == 0)
        {
          throw new EngineException(123, "An encryption key was not specified.");
        }
      }

      /// <summary>
      /// Returns the first public key for which CanGenerateRevocation(keyId) holds and
      /// EnsurePublicKey is non-null. Failing that, it asks each key whose user id contains an
      /// asterisk for that id through TryGetKey. A null result becomes status 2 in
      /// VerifySignatureWithHash.
      /// </summary>
      private PgpKey FindPublicKey(string keyId)
      {
        ObjectList keys = _publicKeys;
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey key = (PgpKey)keys.GetItem(i);
          if (key.CanGenerateRevocation(keyId) && key.EnsurePublicKey() != null)
          {
            return key;
          }
        }

        TextBuffer userId = new TextBuffer();
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey candidate = (PgpKey)keys.GetItem(i);
          userId.SetString(candidate.GetUserId());
          if (userId.Contains("*"))
          {
            candidate = candidate.TryGetKey(keyId);
            if (candidate != null && candidate.EnsurePublicKey() != null)
            {
              return candidate;
            }
          }
        }

        return null;
      }

      /// <summary>
      /// Same search as FindPublicKey over the secret keys, requiring secret key material. The
      /// asterisk search runs only when allowWildcard is set, which the decrypt paths use only in
      /// their second search.
      /// </summary>
      private PgpKey FindSecretKey(string keyId, bool allowWildcard)
      {
        ObjectList keys = _secretKeys;
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey key = (PgpKey)keys.GetItem(i);
          if (key.CanGenerateRevocation(keyId) && key.HasSecretKey())
          {
            return key;
          }
        }

        if (!allowWildcard)
        {
          return null;
        }

        TextBuffer userId = new TextBuffer();
        for (int i = 0; i < keys.GetCount(); i++)
        {
          PgpKey candidate = (PgpKey)keys.GetItem(i);
          userId.SetString(candidate.GetUserId());
          if (userId.Contains("*"))
          {
            candidate = candidate.TryGetKey(keyId);
            if (candidate != null && candidate.HasSecretKey())
            {
              return candidate;
            }
          }
        }

        return null;
      }

      /// <summary>
      /// LogInfo needs level 1 or more, LogVerbose 2 and LogDebug 3; all of them go through
      /// NotifyLog.
      /// </summary>
      private void LogInfo(string message)
      {
        if (_logLevel >= 1)
        {
          NotifyLog(message);
        }
      }

      private void LogVerbose(string message)
      {
        if (_logLevel >= 2)
        {
          NotifyLog(message);
        }
      }

      private void LogDebug(string message)
      {
        if (_logLevel >= 3)
        {
          NotifyLog(message);
        }
      }

      /// <summary>
      /// Packet dumps need level 2; level 3 asks WritePacketDump for more detail.
      /// </summary>
      private void LogPackets(ObjectList packets)
      {
        if (_logLevel >= 2)
        {
          TextBuffer dump = new TextBuffer();
          Packet.WritePacketDump(dump, packets, _logLevel >= 3);
          NotifyLog(dump.GetString());
        }
      }

      private void LogPacket(Packet packet)
      {
        if (_logLevel >= 2)
        {
          NotifyLog((_logLevel >= 3) ? packet.ToString() : packet.GetDescription3());
        }
      }

      /// <summary>
      /// Adds bytes to the processed count and returns the percentage, capped at 100, or -1 when
      /// the total is unknown. Example: total 2000 and processed 500 give 25.
      /// </summary>
      private int UpdatePercent(long bytes)
      {
        _processedBytes += bytes;
        int percent = -1;
        if (_totalBytes > 0L)
        {
          percent = (int)(_processedBytes * 100 / _totalBytes);
          if (percent > 100)
          {
            percent = 100;
          }
        }

        return percent;
      }

      /// <summary>
      /// Example: flags 5 turn on compression and hash selection but not encryption.
      /// </summary>
      private void ApplyAutoSelectFlags(int flags)
      {
        _autoSelectCompression = (flags & 1) == 1;
        _autoSelectEncryption = (flags & 2) == 2;
        _autoSelectHash = (flags & 4) == 4;
      }

      /// <summary>
      /// Applies RequireEncryption to decrypt operations and RequireSignature to verify operations,
      /// using the results recorded during this decode.
      /// </summary>
      private void CheckRequirements(int operation)
      {
        if ((operation == OperationDecrypt || operation == OperationDecryptAndVerify) && _requireEncryption && !_decrypted)
        {
          throw new EngineException(143, "The message is not encrypted.");
        }

        if ((operation == OperationVerify || operation == OperationDecryptAndVerify) && _requireSignature && !_signatureVerified)
        {
          throw new EngineException(142, "The message is not signed.");
        }
      }

      /// <summary>
      /// Passes notifications from the base class on to OnPassphraseRequested.
      /// </summary>
      public override void OnNotify(string userId, string keyId, string[] values)
      {
        OnPassphraseRequested(userId, keyId, values);
      }

      /// <summary>
      /// Pull side of progress-event input. It raises a reading progress event, records whether the
      /// handler ended the input, and moves whatever InputMessage then holds into buffer.
      /// </summary>
      public void FillInputFromProgress(TextBuffer buffer)
      {
        if (_inputFinished)
        {
          return;
        }

        if (!_readFromProgressEvent)
        {
          throw new EngineException(InternalErrorCode, "ReadFromProgressEvent is false, should not happen");
        }

        // The flag travels in a one-element array so the progress handler can change it, and the
        // value is read back after the call.
        bool[] finished = new bool[]
        {
          _inputFinished
        };
        int percent = UpdatePercent(0L);
        NotifyProgress(_processedBytes, percent, 1, finished);
        _inputFinished = finished[0];
        // InputMessage's contents become the next input chunk and are then cleared for the
        // following event.
        buffer.CopyFrom(_inputMessage);
        _inputMessage.Clear();
      }

      /// <summary>
      /// Push side of progress-event output. Data builds up in OutputMessage until a progress event
      /// fires, which clears it. Example with threshold 100 and 60-byte chunks: the first call adds
      /// 60 pending bytes and fires nothing; the second passes the 120 buffered bytes, reaches 180
      /// and fires. An empty chunk always fires as finished.
      /// </summary>
      public void ReceiveOutputData(TextBuffer data)
      {
        if (!_writeToProgressEvent)
        {
          throw new EngineException(InternalErrorCode, "WriteToProgressEvent is false, should not happen");
        }

        _outputMessage.AppendBytes(data.GetBytes(), data.Length());
        bool[] finished = new bool[]
        {
          data.Length() <= 0
        };
        int percent = UpdatePercent(0L);
        if (FireProgress(_outputMessage.Length(), _processedBytes, percent, 2, finished))
        {
          _outputMessage.Clear();
        }
      }

      /// <summary>
      /// Appends everything from input to output until Read returns zero or less. An IOException
      /// becomes error 115.
      /// </summary>
      private static void ReadAll(StreamHelper input, TextBuffer output)

      {
        int count = 0;
        byte[] buffer = new byte[131072];
        try
        {
          while ((count = input.Read(buffer)) > 0)
          {
            output.AppendBytes(buffer, count);
          }

        }
        catch (System.IO.IOException ex)
        {
          throw new EngineException(115, "An I/O exception has occurred: " + EngineException.Describe(ex));
        }

      }

      /// <summary>
      /// Logs the request with the full key id, then passes a key id shortened by TrimBufferToLimit
      /// on to the owner.
      /// </summary>
      public virtual void OnPassphraseRequested(string userId, string keyId, string[] values)
      {
        TextBuffer trimmedKeyId = new TextBuffer();
        TextBuffer message = new TextBuffer();
        message.SetString("Trying passphrase for key(");
        message.Append(userId);
        message.Append(", id=");
        message.Append(keyId);
        message.Append(")");
        LogVerbose(message.GetString());
        trimmedKeyId.SetString(keyId);
        PgpHelper.TrimBufferToLimit(trimmedKeyId);
        NotifyPassphraseRequested(userId, trimmedKeyId.GetString(), values);

      }

      /// <summary>
      /// The full key id is logged, but the owner receives the shortened one.
      /// </summary>
      public virtual void OnRecipientFound(string keyId, string publicKeyAlgorithm)
      {
        TextBuffer trimmedKeyId = new TextBuffer();
        TextBuffer message = new TextBuffer();
        message.SetString("Found recipient info. Key id is \"");
        message.Append(keyId);
        message.Append("\", public key algorithm is \"");
        message.Append(publicKeyAlgorithm);
        message.Append("\"");
        LogVerbose(message.GetString());
        trimmedKeyId.SetString(keyId);
        PgpHelper.TrimBufferToLimit(trimmedKeyId);
        NotifyRecipientFound(trimmedKeyId.GetString(), publicKeyAlgorithm);
      }

      public virtual void OnSignatureFound(string keyId, string signingAlgorithm, string publicKeyAlgorithm)
      {
        TextBuffer trimmedKeyId = new TextBuffer();
        TextBuffer message = new TextBuffer();
        message.SetString("Found signature info. Key id is \"");
        message.Append(keyId);
        message.Append("\", signing algorithm is \"");
        message.Append(signingAlgorithm);
        message.Append("\", public key algorithm is \"");
        message.Append(publicKeyAlgorithm);
        message.Append("\"");
        LogVerbose(message.GetString());
        trimmedKeyId.SetString(keyId);
        PgpHelper.TrimBufferToLimit(trimmedKeyId);
        NotifySignatureFound(trimmedKeyId.GetString(), signingAlgorithm, publicKeyAlgorithm);
      }

      /// <summary>
      /// Status 0 sets _signatureVerified, the only place where it becomes true. Status 3 adds no
      /// wording but is still passed on.
      /// </summary>
      public virtual void OnSignatureResult(string keyId, int status)
      {
        TextBuffer trimmedKeyId = new TextBuffer();
        TextBuffer message = new TextBuffer();
        message.SetString("The signature of key(id=");
        message.Append(keyId);
        message.Append(") ");
        switch (status)
        {
          case 0:
            message.Append("verification succeeded");
            _signatureVerified = true;
            break;
          case 1:
            message.Append("verification failed");
            break;
          case 2:
            message.Append("required key could not be found");
            break;
        }
        LogVerbose(message.GetString());
        trimmedKeyId.SetString(keyId);
        PgpHelper.TrimBufferToLimit(trimmedKeyId);
        NotifySignatureResult(trimmedKeyId.GetString(), status);
      }

      /// <summary>
      /// Logs at info level and passes the code and text to NotifyError. Process calls it before
      /// rethrowing a captured error.
      /// </summary>
      public virtual void ReportError(int code, string description)
      {
        TextBuffer message = new TextBuffer();
        message.SetString("Error[");
        message.AppendInt(code);
        message.Append("]: ");
        message.Append(description);
        LogInfo(message.GetString());
        NotifyError(code, description);
      }

      /// <summary>
      /// Collects bytes and fires once the threshold is reached, the percentage hits 100, or the
      /// finished flag is set, then starts collecting from zero. With the default threshold of 0,
      /// every call fires.
      /// </summary>
      private bool FireProgress(long bytes, long processed, int percent, int direction, bool[] finished)

      {
        _pendingProgressBytes += bytes;
        if (_pendingProgressBytes >= _progressThreshold || percent >= 100 || finished[0])
        {
          NotifyProgress(processed, percent, direction, finished);
          _pendingProgressBytes = 0L;
          return true;
        }

        return false;
      }

      /// <summary>
      /// Zero and negative counts are ignored, so the end-of-input reads in the encode loops raise
      /// no event.
      /// </summary>
      public virtual void AdvanceProgress(long bytes)
      {
        if (bytes <= 0L)
        {
          return;
        }

        bool[] finished = new bool[1];
        int percent = UpdatePercent(bytes);
        FireProgress(bytes, _processedBytes, percent, 0, finished);
      }

      /// <summary>
      /// Each Notify method forwards to the owner's IAddressReporter when there is one; otherwise
      /// the event is dropped.
      /// </summary>
      public override void NotifyError(int code, string description)
      {
        if (_reporter != null)
        {
          _reporter.ReportAddress(code, description);
        }
      }

      public virtual void NotifyPassphraseRequested(string userId, string keyId, string[] values)
      {
        if (_reporter != null)
        {
          _reporter.ReportAddressList(userId, keyId, values);
        }
      }

      public virtual void NotifyRecipientFound(string keyId, string publicKeyAlgorithm)
      {
        if (_reporter != null)
        {
          _reporter.ReportHostPair(keyId, publicKeyAlgorithm);
        }
      }

      public virtual void NotifySignatureFound(string keyId, string signingAlgorithm, string publicKeyAlgorithm)
      {
        if (_reporter != null)
        {
          _reporter.ReportCredentials(keyId, signingAlgorithm, publicKeyAlgorithm);
        }
      }

      public virtual void NotifySignatureResult(string keyId, int status)
      {
        if (_reporter != null)
        {
          _reporter.ReportHostPort(keyId, status);
        }
      }

      public virtual void NotifyLog(string message)
      {
        if (_reporter != null)
        {
          _reporter.ReportHost(message);
        }
      }

      public virtual void NotifyProgress(long processed, int percent, int direction, bool[] finished)
      {
        if (_reporter != null)
        {
          _reporter.ReportRange(processed, percent, direction, finished);
        }
      }
   }
}
