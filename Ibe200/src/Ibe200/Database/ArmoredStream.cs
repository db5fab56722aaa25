/*
 * Converts between binary payloads and PGP-style ASCII armor: a BEGIN line, "Key: value" headers,
 * a blank line, base64 body lines, an "=" line holding a base64 CRC-24 and an END line. Signed
 * messages instead carry dash-escaped clear text followed by a separate signature block.
 * ParseBlock and WriteBlock handle a whole block held in a TextBuffer. The streaming path runs
 * BeginRead then Read/ReadByte, or BeginWrite then Write/WriteByte then FinishWrite. Both paths
 * drive the same ProcessLine state machine and share the _state, buffer, _pending and _crc fields,
 * so an instance serves one operation at a time.
 */
using System;
using Core;
namespace Ibe200.Database
{
    /// <summary>
    /// Header lists, block type, hash header and payload persist until Reset. ParseBlock and
    /// BeginRead call Reset, but BeginWrite does not, so anything set before BeginWrite is what
    /// gets written.
    /// </summary>
    internal class ArmoredStream : CloneableBase, IArmorTransform, IStreamControl
    {
        // entry format types
        public const int BlockMessage = 0;
        public const int BlockPublicKey = 1;
        public const int BlockPrivateKey = 2;
        public const int BlockMessagePartX = 3;
        public const int BlockMessagePartY = 4;
        public const int BlockSignature = 5;
        public const int BlockSignedMessage = 6;
        /// <summary>
        /// Exclusive bound of the name scan in ProcessLine: a BEGIN line is matched against types 0
        /// through 6 in that order, so the order of these values matters.
        /// </summary>
        public const int BlockCount = 7;
        /// <summary>
        /// Lies outside the 0..BlockCount range on purpose; BeginRead selects it for non-armored
        /// input, and the read and write paths then pass bytes through with no armor, headers or
        /// CRC.
        /// </summary>
        public const int BlockRaw = 99;
        private const string Dash = "-";
        private const string Dashes = "-----";
        private const string BeginPrefix = "-----BEGIN ";
        private const string EndPrefix = "-----END ";
        private const string HeaderSeparator = ": ";
        private const string ChecksumPrefix = "=";
        /// <summary>
        /// EscapeLine adds this prefix to clear-text lines that start with "-", and ProcessLine
        /// strips it. An escaped "- -----BEGIN ..." line therefore fails the BeginPrefix test and
        /// stays text.
        /// </summary>
        private const string DashEscape = "- ";
        private const string HashHeaderName = "Hash";
        /// <summary>
        /// Parser states advance Begin, Headers, SignedText (signed messages only), Data, Checksum,
        /// End; a signed message goes SignedText, then back to Headers for the signature block,
        /// then Data.
        /// </summary>
        private const int StateBegin = 0;
        private const int StateHeaders = 1;
        private const int StateSignedText = 2;
        private const int StateData = 3;
        private const int StateChecksum = 4;
        private const int StateEnd = 5;
        private int _blockType;
        private int _state;
        private int _lineWidth;
        /// <summary>
        /// Reset sets this to true and the first clear-text line clears it. ProcessLine uses it to
        /// put a newline before every later line, and at the END line to report the block as a
        /// signed message.
        /// </summary>
        private bool _firstTextLine;
        /// <summary>
        /// Together with _lineWidth (64 after Reset), this controls header wrapping in
        /// WriteBlockHeader; _lineWidth is also the base64 line length FlushBuffers writes.
        /// </summary>
        private bool _wrapLines;
        /// <summary>
        /// When reading, this pair is the cursor and fill count of _dataBuffer; when writing,
        /// _dataLength counts payload bytes waiting to be encoded.
        /// </summary>
        private int _dataPosition;
        private int _dataLength;
        /// <summary>
        /// When reading, this pair is the read-ahead cursor and fill count of raw input in
        /// _lineBuffer; when writing signed text, _lineLength counts clear-text bytes buffered
        /// there.
        /// </summary>
        private int _linePosition;
        private int _lineLength;
        /// <summary>
        /// Running CRC, seeded with 0xB704CE by BeginRead and BeginWrite. It is updated over
        /// decoded bytes when reading and over raw payload bytes before encoding when writing, so
        /// both sides checksum the same data.
        /// </summary>
        private int _crc;
        private StreamHelper _input;
        private StreamHelper _output;
        private ProgressListener _progressListener;
        /// <summary>
        /// Parallel lists: index i of _headerKeys pairs with index i of _headerValues, and
        /// ResizeHeaders keeps their sizes equal.
        /// </summary>
        private ColumnRow _headerKeys = new ColumnRow();
        private ColumnRow _headerValues = new ColumnRow();
        /// <summary>
        /// Decoded body for ParseBlock and WriteBlock; during ParseBlock it holds base64 text until
        /// the checksum line triggers decoding.
        /// </summary>
        private TextBuffer _payload = new TextBuffer();
        // universal headers
        private TextBuffer _hashHeader = new TextBuffer();
        /// <summary>
        /// Clear text of a signed message, lines joined by NewLine with dash escapes removed and no
        /// trailing line break added by the parser.
        /// </summary>
        private TextBuffer _signedText = new TextBuffer();
        /// <summary>
        /// Capacity 1572864 is a multiple of both 3 and 4, so a full buffer of raw bytes encodes
        /// with no padding and a full buffer of base64 text decodes as whole 4-character groups.
        /// </summary>
        private byte[] _dataBuffer = new byte[1572864];
        // state information for when this is an output stream
        private TextBuffer _pending = new TextBuffer();
        /// <summary>
        /// Read-ahead buffer for ReadLine when reading; buffer for unwritten clear text when
        /// writing. _pending above carries characters that did not fit in _dataBuffer, a partial
        /// text line or leftover base64 shorter than a line.
        /// </summary>
        private byte[] _lineBuffer = new byte[1572864];
        /// <summary>
        /// Reset runs first so every default is in place before the Version header is appended.
        /// Reading calls Reset again and drops this header, so it only reaches output from
        /// WriteBlock or BeginWrite.
        /// </summary>
        public ArmoredStream()
        {
            Reset();
            string version = PgpHelper.GetLibraryVersion();
            if (!StringUtil.IsNullOrEmpty(version))
            {
                _headerKeys.Add("Version");
                _headerValues.Add(version);
            }
            // input data
            _dataPosition = 0;
            _dataLength = 0;
            // input state
            _linePosition = 0;
            _lineLength = 0;
            _crc = 0;
            // stream stuff
            _input = null;
            _output = null;
            _progressListener = null;
        }
        public int HeaderCount()
        {
            return _headerKeys.Count();
        }
        /// <summary>
        /// Resizes both lists together so key and value indexes stay paired; ProcessLine grows them
        /// by one to append a new header.
        /// </summary>
        public void ResizeHeaders(int size)
        {
            _headerKeys.SetSize(size);
            _headerValues.SetSize(size);
        }
        public string GetHeaderKey(int index)
        {
            return _headerKeys.Get(index);
        }
        public void SetHeaderKey(int index, string value)
        {
            _headerKeys.Set(index, value);
        }
        public string GetHeaderValue(int index)
        {
            return _headerValues.Get(index);
        }
        public void SetHeaderValue(int index, string value)
        {
            _headerValues.Set(index, value);
        }
        public int GetBlockType()
        {
            return _blockType;
        }
        public void SetBlockType(int blockType)
        {
            _blockType = blockType;
        }
        public int GetLineWidth()
        {
            return _lineWidth;
        }
        public void SetLineWidth(int width)
        {
            _lineWidth = width;
        }
        public bool GetWrapLines()
        {
            return _wrapLines;
        }
        public void SetWrapLines(bool wrap)
        {
            _wrapLines = wrap;
        }
        public string GetSignedText()
        {
            return _signedText.GetText();
        }
        public void SetSignedText(string text)
        {
            _signedText.SetText(text);
        }
        public string GetHashHeader()
        {
            return _hashHeader.GetText();
        }
        public void SetHashHeader(string hash)
        {
            _hashHeader.SetText(hash);
        }
        public byte[] GetPayload()
        {
            return _payload.GetBytes();
        }
        public int GetPayloadLength()
        {
            return _payload.Length();
        }
        /// <summary>
        /// Takes raw bytes, not base64; WriteBlock encodes them and computes the CRC from them.
        /// </summary>
        public void LoadPayload(byte[] data, int length)
        {
            _payload.SetBytes(data, length);
        }
        public int GetDefaultOffset()
        {
            return 0;
        }
        /// <summary>
        /// Splits the text on "\n" and feeds each line to ProcessLine, then routes the decoded
        /// output by the state that line left. Clear text goes to _signedText and base64 to
        /// _payload. When consume is true, the parsed prefix is removed from block, so repeated
        /// calls can walk through several concatenated blocks.
        /// </summary>
        public void ParseBlock(TextBuffer block, bool consume)
        {
            // Empty input fails with error 101 before any state is cleared.
            if (block.Length() <= 0)
            {
                throw new EngineException(101, PgpHelper.GetErrorDescription(101));
            }
            // Clears all headers, including the constructor's Version header, so only headers read
            // from the block remain.
            Reset();
            TextBuffer line = new TextBuffer();
            TextBuffer decoded = new TextBuffer();
            int end = 0;
            int start = 0;
            string text = block.GetText();
            do
            {
                start = end;
                end = text.IndexOf("\n", start, System.StringComparison.Ordinal);
                // A last line without a trailing "\n" ends at the text end; e.g. for "ab\ncd", the
                // second pass has start 3 and end 5.
                end = ((end < 0) ? block.Length() : end);
                line.SetText(StringUtil.Substring(text, start, end));
                PgpHelper.TrimLineEndings(line);
                decoded.Clear();
                ProcessLine(line, decoded);
                // Lines that only change state, such as the blank line ending headers, decode to
                // nothing, so appending them in the new state adds no bytes.
                switch (_state)
                {
                    case StateSignedText:
                        _signedText.AppendBytes(decoded.GetBytes(), decoded.Length());
                        break;
                    case StateData:
                        _payload.AppendBytes(decoded.GetBytes(), decoded.Length());
                        break;
                    // When the line just processed left the parser in Checksum state, the base64
                    // accumulated in _payload is decoded in place. Its CRC is then compared with
                    // the four characters taken from the "=" line; a mismatch is error 103.
                    case StateChecksum:
                        TextBuffer checksum = new TextBuffer();
                        _payload.DecodeBase64();
                        ComputeCrc(_payload, checksum);
                        if (!checksum.EqualsText(decoded.GetText()))
                        {
                            throw new EngineException(103, PgpHelper.GetErrorDescription(103));
                        }
                        break;
                }
                // Steps past the "\n" so the next line starts after it. The loop stops once past
                // the text or when the END line sets StateEnd, leaving any following text unread.
                end++;
            }
            while (((end <= block.Length()) && (_state != StateEnd)));
            // the whole block must have been read
            if (_state != StateEnd)
            {
                // Input holding only blank lines (still in StateBegin) is accepted when consuming;
                // any other block that stops before its END line is error 101.
                if (!(consume && (_state == StateBegin)))
                {
                    throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                }
            }
            if (consume)
            {
                // Removes everything through the newline after the END line. E.g. if the END
                // line's "\n" sits at index 120, end is 121 and 121 characters go, leaving the
                // next block at the front.
                block.RemoveLeading(end);
            }
        }
        /// <summary>
        /// A signed message is written as a cleartext header with only the Hash header, the escaped
        /// clear text and then a signature block. Any other type is a single block: BEGIN, headers,
        /// base64 payload, "=" CRC line and END.
        /// </summary>
        public void WriteBlock(TextBuffer output)
        {
            TextBuffer checksum = new TextBuffer();
            int blockType = _blockType;
            if (blockType == BlockSignedMessage)
            {
                // message headers
                WriteBlockHeader(blockType, output, true);
                // message body
                int end = 0;
                int start = 0;
                do
                {
                    start = end;
                    // Each line gets EscapeLine's dash escaping and a NewLine. Text ending in "\n"
                    // yields one extra empty line; e.g. "a\n" gives "a" then "" because the loop
                    // runs again with end equal to the length.
                    end = _signedText.IndexOf("\n", start);
                    end = ((end < 0) ? _signedText.Length() : end);
                    TextBuffer line = new TextBuffer();
                    line.SetLeft(_signedText.Substring(start), end - start);
                    EscapeLine(line);
                    output.Append(line.GetText());
                    end++;
                }
                while (end <= _signedText.Length());
                // the signature block follows the signed text
                blockType = BlockSignature;
            }
            // write the start of a message block
            WriteBlockHeader(blockType, output, false);
            output.AppendBase64(_payload.GetBytes(), _payload.Length()); // write the encoded data
            // Guarantees the checksum line starts on its own line even if the base64 text did not
            // end with a line break.
            if (output.CharAt(output.Length() - 1) != '\n')
            {
                output.Append(ReferenceBase.NewLine);
            }
            // write the end of a message block
            output.Append("=");
            // ComputeCrc runs over the raw payload from a fresh 0xB704CE seed, which is what
            // ParseBlock recomputes after decoding.
            ComputeCrc(_payload, checksum);
            output.Append(checksum.GetText());
            output.Append(ReferenceBase.NewLine);
            output.Append(EndPrefix);
            output.Append(GetBlockName(blockType));
            output.Append(Dashes);
            output.Append(ReferenceBase.NewLine);
        }
        /// <summary>
        /// Linear search with string.Equals, so matching is ordinal and case-sensitive. Returns the
        /// first matching index, or -1 for an empty key or no match.
        /// </summary>
        public int FindHeaderIndex(string key)
        {
            if (PgpHelper.IsEmptyString(key))
            {
                return -1;
            }
            for (int id = 0; (id < HeaderCount()); id++)
            {
                if (key.Equals(GetHeaderKey((id))))
                {
                    return id;
                }
            }
            return -1;
        }
        public void SetProgressListener(ProgressListener listener)
        {
            _progressListener = listener;
        }
        /// <summary>
        /// Peeks one byte to choose between raw pass-through and armor. For armor, consumes lines
        /// until the body starts, so that headers are parsed and the next Read returns body bytes.
        /// </summary>
        public void BeginRead(StreamHelper input, bool allowEmpty)
        {
            Reset();
            _input = input;
            // Must follow Reset, which zeroes _crc; FillBuffer then folds each decoded chunk into
            // this seed.
            _crc = 0xB704CE;
            byte[] first = new byte[1];
            // read in some raw data
            try
            {
                int count = _input.Read(first, 0, 1);
                if (!allowEmpty)
                {
                    // Without allowEmpty an empty stream is error 141; with it, the stream becomes
                    // raw with an empty buffer, so the first read returns -1.
                    if (count < 1)
                    {
                        throw new EngineException(141, PgpHelper.GetErrorDescription(141));
                    }
                }
                ReportProgress(count);
                // A first byte that fails PgpHelper.IsOneOctetLength marks the input as raw. That
                // byte is kept in _dataBuffer so the first Read still returns it.
                if (((count < 1) || !PgpHelper.IsOneOctetLength((byte)(first[0] & 0xFF))))
                {
                    if (count > 0) _dataBuffer[_dataLength++] = (byte)(first[0] & 0xFF);
                    _blockType = BlockRaw;
                    return;
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new EngineException(115, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
            }
            TextBuffer line = new TextBuffer();
            // The peeked byte starts the first line; ReadLine appends to what line already holds,
            // so the byte is not lost.
            line.SetBytes(first, 1);
            TextBuffer decoded = new TextBuffer();
            // find the entry block header
            do
            {
                // read in a line from the stream
                if (ReadLine(line) < 0)
                {
                    throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                }
                ProcessLine(line, decoded);
                line.Clear();
                // we only want to deal with the headers, so throw away the data
                decoded.Clear();
            }
            while (_state != StateSignedText && _state != StateData && _state != StateChecksum);
        }
        public int Read(byte[] buffer, int count)
        {
            return ReadBytes(buffer, count, false);
        }
        /// <summary>
        /// The first byte goes through ReadByteInternal, so -1 is returned only when nothing at all
        /// is available. Later chunks copy straight from _dataBuffer and refill as needed. E.g.
        /// count 10 with 3 buffered bytes: 1 byte, then 2 copied, a refill, then 7 copied,
        /// returning 10; a refill that yields nothing returns the short count.
        /// </summary>
        public int ReadBytes(byte[] buffer, int count, bool signedText)
        {
            int result = ReadByteInternal(signedText);
            if (result == -1)
            {
                return result;
            }
            buffer[0] = (byte)result;
            result = 1;
            count--;
            int chunk = 0;
            while (count > 0)
            {
                if (_dataPosition >= _dataLength)
                {
                    FillBuffer(signedText);
                    if (_dataLength == 0)
                    {
                        return result;
                    }
                }
                chunk = ((count > (_dataLength - _dataPosition)) ? (_dataLength - _dataPosition) : count);
                // copy the buffered bytes
                PgpHelper.CopyBytes(_dataBuffer, _dataPosition, buffer, result, chunk);
                count -= chunk;
                _dataPosition += chunk;
                result += chunk;
            }
            return result;
        }
        public int ReadByte()
        {
            return ReadByteInternal(false);
        }
        /// <summary>
        /// Returns the next byte as 0 to 255, refilling first when the buffer is used up, or -1
        /// when a refill yields no bytes.
        /// </summary>
        public int ReadByteInternal(bool signedText)
        {
            int result = -1;
            if (_dataPosition >= _dataLength)
            {
                FillBuffer(signedText);
                if (_dataLength == 0)
                {
                    return result;
                }
            }
            result = _dataBuffer[_dataPosition++] & 0xFF;
            return result;
        }
        /// <summary>
        /// Writes the BEGIN line and headers at once; payload bytes are only encoded when buffers
        /// flush. Signed messages start in StateSignedText, so the first full flush emits the
        /// signature header.
        /// </summary>
        public void BeginWrite(StreamHelper output)
        {
            _output = output;
            _pending.Clear();
            // reset the data 'stack' size to be safe
            _dataPosition = _dataLength = 0;
            _linePosition = _lineLength = 0;
            // reset the crc value
            _crc = 0xB704CE;
            if (_blockType == BlockRaw)
            {
                // nothing to do if we are writing raw data
                return;
            }
            // figure out where to write the data based on input type
            _state = ((_blockType == BlockSignedMessage) ? StateSignedText : StateData);
            TextBuffer header = new TextBuffer();
            WriteBlockHeader(_blockType, header, ((_blockType == BlockSignedMessage) ? true : false));
            WriteRaw(header.GetBytes(), 0, header.Length());
        }
        /// <summary>
        /// The final FlushBuffers(false) writes the last text line, switches a signed message to
        /// its signature block and encodes the remaining payload. Leftover base64 shorter than a
        /// line is then written, followed by the "=" CRC line and the END line.
        /// </summary>
        public void FinishWrite(bool closing)
        {
            if (_blockType == BlockRaw)
            {
                return;
            }
            // flush out any remaining data
            FlushBuffers(false);
            if (_pending.Length() > 0)
            {
                _pending.Append(ReferenceBase.NewLine);
                WriteRaw(_pending.GetBytes(), 0, _pending.Length());
                _pending.Clear();
            }
            // write out the crc data
            TextBuffer trailer = new TextBuffer();
            TextBuffer checksum = new TextBuffer();
            trailer.Append("=");
            FormatCrc(_crc, checksum);
            trailer.Append(checksum.GetText());
            trailer.Append(ReferenceBase.NewLine);
            // write out the end header block
            trailer.Append(EndPrefix);
            // A signed message ends with the signature block, so its END line names PGP SIGNATURE,
            // matching what ProcessLine expects when reading.
            trailer.Append(GetBlockName((_blockType == BlockSignedMessage) ? BlockSignature : _blockType));
            trailer.Append(Dashes);
            trailer.Append(ReferenceBase.NewLine);
            WriteRaw(trailer.GetBytes(), 0, trailer.Length());
            _state = StateEnd;
        }
        public void Write(byte[] data, int length)
        {
            WriteBytes(data, length, false);
        }
        /// <summary>
        /// Copies into _dataBuffer for payload or _lineBuffer for clear text and flushes whenever
        /// the target is full. E.g. 2,000,000 payload bytes into an empty buffer: 1572864 copied, a
        /// flush encodes them, then 427136 more stay buffered.
        /// </summary>
        public void WriteBytes(byte[] data, int length, bool signedText)
        {
            if (_blockType == BlockRaw)
            {
                WriteRaw(data, 0, length);
                return;
            }
            int offset = 0;
            while (length > 0)
            {
                int used = ((signedText == false) ? _dataLength : _lineLength);
                if (used >= 1572864)
                {
                    FlushBuffers(signedText);
                    used = ((signedText == false) ? _dataLength : _lineLength);
                }
                int count = PgpHelper.GetMinimum(length, (1572864 - used));
                PgpHelper.CopyBytes(data, offset, ((signedText == false) ? _dataBuffer : _lineBuffer), ((signedText == false) ? _dataLength : _lineLength), count);
                if (signedText == false)
                {
                    _dataLength += count;
                }
                else
                {
                    _lineLength += count;
                }
                offset += count;
                length -= count;
            }
        }
        public void WriteByte(int value)
        {
            WriteByteInternal(value, false);
        }
        /// <summary>
        /// Raw mode writes straight through; otherwise it buffers the byte, flushing first when the
        /// target buffer is at capacity.
        /// </summary>
        public void WriteByteInternal(int value, bool signedText)
        {
            if (_blockType == BlockRaw)
            {
                WriteRawByte(value);
                return;
            }
            if (((signedText == false) ? _dataLength : _lineLength) >= 1572864)
            {
                FlushBuffers(signedText);
            }
            if (signedText == false)
            {
                _dataBuffer[_dataLength++] = (byte)value;
            }
            else
            {
                _lineBuffer[_lineLength++] = (byte)value;
            }
        }
        /// <summary>
        /// The internal buffer is only flushed here when full, so a partially filled buffer stays
        /// pending until a later write fills it or FinishWrite runs; then the underlying stream is
        /// flushed.
        /// </summary>
        public void Flush()
        {
            if (_dataLength >= 1572864)
            {
                FlushBuffers(false);
            }
            try
            {
                _output.Flush();
            }
            catch (System.IO.IOException ex)
            {
                TextBuffer message = new TextBuffer();
                message.SetText("An I/O exception has occurred: ");
                message.Append(EngineException.GetMessage(ex));
                // IOException from the underlying stream is wrapped as error 116, keeping the
                // original exception as the cause.
                throw new EngineException(ex, 116, message.GetText());
            }
        }
        /// <summary>
        /// Restores parse and format defaults, including line width 64, wrapping on and type
        /// BlockMessage. The input, output and listener references and the byte arrays' contents
        /// are left as they are.
        /// </summary>
        private void Reset()
        {
            _headerKeys.Clear();
            _headerValues.Clear();
            _payload.Clear();
            _hashHeader.Clear();
            _signedText.Clear();
            _blockType = BlockMessage;
            _state = StateBegin;
            _lineWidth = 64;
            _firstTextLine = true;
            _wrapLines = true;
            _pending.Clear();
            _dataPosition = _dataLength = 0;
            _linePosition = _lineLength = 0;
            _crc = 0;
        }
        /// <summary>
        /// Raw mode reads a single chunk of at most 101 bytes. Armored mode first restores
        /// characters carried in _pending, then reads lines until the buffer is full or the END
        /// line is seen. For payload it decodes the collected base64 in place and folds it into the
        /// CRC.
        /// </summary>
        private void FillBuffer(bool signedText)
        {
            _dataPosition = 0;
            _dataLength = 0;
            if (_blockType == BlockRaw)
            {
                try
                {
                    _dataLength = _input.Read(_dataBuffer, 0, 101);
                    if (_dataLength < 0)
                    {
                        _dataLength = 0;
                    }
                    ReportProgress(_dataLength);
                }
                catch (System.IO.IOException ex)
                {
                    throw new EngineException(115, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
                }
            }
            else
            {
                if (_input == null)
                {
                    throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                }
                // first put any characters that we had peeked ahead to find the end
                // of the section back on the beginning of the queue
                if (_pending.Length() >= 1572864)
                {
                    // When the carried-over text alone fills the buffer, one buffer's worth is
                    // taken and the rest stays in _pending for the next fill.
                    PgpHelper.CopyBytes(_pending.GetBytes(), 0, _dataBuffer, _dataLength, 1572864);
                    _dataLength += 1572864;
                    _pending.RemoveLeading(_dataLength);
                }
                else
                {
                    if (_pending.Length() > 0)
                    {
                        PgpHelper.CopyBytes(_pending.GetBytes(), 0, _dataBuffer, _dataLength, _pending.Length());
                        _dataLength += _pending.Length();
                        _pending.Clear();
                    }
                }
                TextBuffer line = new TextBuffer();
                TextBuffer decoded = new TextBuffer();
                TextBuffer checksum = new TextBuffer();
                // now we should have a nice buffer to work with
                while ((_state != StateEnd) && (_dataLength < 1572864))
                {
                    // if we are at the top of the stream and this isn't the type of
                    // stream we want then exit so that the user can be notified
                    if (((_state == StateData) || (_state == StateSignedText)))
                    {
                        if (_state != ((signedText == true) ? StateSignedText : StateData))
                        {
                            break;
                        }
                    }
                    // read in a line from the stream
                    line.Clear();
                    decoded.Clear();
                    if (ReadLine(line) < 0)
                    {
                        // Running out of lines is normal only after the END line; otherwise the
                        // input was cut short and error 101 is raised.
                        if (_state == StateEnd)
                        {
                            break;
                        }
                        throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                    }
                    ProcessLine(line, decoded);
                    // check if this is data that we need to save
                    if (_state == StateData || _state == StateSignedText)
                    {
                        // A decoded line that does not fit is split. E.g. 10 free bytes and a
                        // 64-character line: 10 are copied now and the remaining 54 wait in
                        // _pending for the next fill.
                        int space = 1572864 - _dataLength;
                        if (decoded.Length() > space)
                        {
                            _pending.SetBytes(decoded.GetBytesFrom(space), decoded.Length() - space);
                        }
                        else
                        {
                            space = decoded.Length();
                        }
                        PgpHelper.CopyBytes(decoded.GetBytes(), 0, _dataBuffer, _dataLength, space);
                        _dataLength += space;
                    }
                    else if (_state == StateChecksum)
                    {
                        checksum.AppendBuffer(decoded);
                    }
                }
                // calculate the crc value
                if (!signedText)
                {
                    if (_dataLength > 0)
                    {
                        TextBuffer data = new TextBuffer();
                        data.SetBytes(_dataBuffer, _dataLength);
                        data.DecodeBase64();
                        // _crc carries across fills, so the value checked at the "=" line covers
                        // every decoded byte of the body.
                        _crc = UpdateCrcBuffer(data, _crc);
                        PgpHelper.CopyBytes(data.GetBytes(), 0, _dataBuffer, 0, data.Length());
                        _dataLength = data.Length();
                    }
                }
                // if there is a crc then check it
                if (checksum.Length() > 0)
                {
                    TextBuffer expected = new TextBuffer();
                    FormatCrc(_crc, expected);
                    if (!checksum.EqualsText(expected.GetText()))
                    {
                        throw new EngineException(103, PgpHelper.GetErrorDescription(103));
                    }
                }
            }
        }
        /// <summary>
        /// Serves bytes from the _lineBuffer read-ahead, refilling it from _input when exhausted,
        /// and appends to whatever line already holds. Returns the trimmed length of a complete
        /// line, which may be 0 for a blank line. At end of input it returns the length of a
        /// partial line, or -1 when nothing was collected.
        /// </summary>
        private int ReadLine(TextBuffer line)
        {
            int result = -1;
            while (true)
            {
                while (_linePosition < _lineLength)
                {
                    line.AppendByte(_lineBuffer[_linePosition]);
                    if (_lineBuffer[_linePosition] == '\n')
                    {
                        // Leaving on the "\n" keeps _linePosition below _lineLength, which the
                        // check after the loop uses to detect a complete line before stepping past
                        // the newline.
                        break;
                    }
                    _linePosition++;
                }
                if (_linePosition < _lineLength)
                {
                    // found end of line
                    _linePosition++;
                    PgpHelper.TrimLineEndings(line);
                    result = line.Length();
                    break;
                }
                _linePosition = 0;
                // The capacity is only a request size; the value actually read replaces it, and
                // zero or less means end of input.
                _lineLength = 1572864;
                try
                {
                    _lineLength = _input.Read(_lineBuffer, 0, _lineLength);
                    ReportProgress(_lineLength);
                }
                catch (System.IO.IOException ex)
                {
                    throw new EngineException(115, "An I/O exception has occurred: " + EngineException.GetMessage(ex));
                }
                if (_lineLength <= 0)
                {
                    if (line.Length() > 0)
                    {
                        result = line.Length();
                    }
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Advances the parser by one line. Header lines and state changes update fields directly;
        /// body content goes to decoded for the caller to store. Carriage returns are removed
        /// everywhere except clear text, which keeps its bytes.
        /// </summary>
        private void ProcessLine(TextBuffer line, TextBuffer decoded)
        {
            // make sure that we don't have any carriage returns
            if (_state != StateSignedText)
            {
                line.RemoveCarriageReturns();
            }
            switch (_state)
            {
                case StateBegin:
                    // Blank lines before the BEGIN line are skipped; any other non-BEGIN line is
                    // error 101, and an unknown block name is error 102.
                    if (line.Length() > 0)
                    {
                        if (!line.StartsWith(BeginPrefix))
                        {
                            throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                        }
                        line.DeleteChars(PgpHelper.GetStringLengthOrZero(BeginPrefix));
                        _blockType = BlockMessage;
                        while (_blockType < BlockCount)
                        {
                            if (line.StartsWith(GetBlockName(_blockType)) && !(_blockType == BlockMessage && line.StartsWith(GetBlockName(BlockMessagePartX))))
                            {
                                // The message name is a prefix of the part names, so BlockMessage
                                // is skipped when the line starts with the longer part name and
                                // the part types are tried instead.
                                if (_blockType != BlockMessagePartX && _blockType != BlockMessagePartY)
                                {
                                    // found the block type
                                    break;
                                }
                                else
                                {
                                    // The part number decides the type: "PGP MESSAGE, PART 1/3"
                                    // contains "/" and becomes BlockMessagePartX, while "PGP
                                    // MESSAGE, PART 2" becomes BlockMessagePartY.
                                    _blockType = ((line.Find("/") > 0) ? BlockMessagePartX : BlockMessagePartY);
                                    break;
                                }
                            }
                            _blockType++;
                        }
                        if (_blockType >= BlockCount)
                        {
                            throw new EngineException(102, PgpHelper.GetErrorDescription(102));
                        }
                        _state = StateHeaders;
                    }
                    break;
                case StateHeaders:
                    if (line.Length() <= 0)
                    {
                        // a blank line ends the headers
                        _state = ((_blockType == BlockSignedMessage) ? StateSignedText : StateData);
                        break;
                    }
                    // The key is the text before the first ": " and the value starts two
                    // characters after it; a non-blank header line without ": " is error 101.
                    int separator = line.Find(HeaderSeparator);
                    if (separator < 0)
                    {
                        throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                    }
                    TextBuffer key = new TextBuffer();
                    TextBuffer value = new TextBuffer();
                    key.SetLeft(line.GetText(), separator);
                    value.SetText(line.Substring(separator + 2));
                    // A cleartext header may only carry Hash (otherwise error 104); repeated Hash
                    // lines are joined with commas, e.g. "SHA1" and "SHA256" become "SHA1,SHA256".
                    if (_blockType == BlockSignedMessage)
                    {
                        // the only header we should process
                        if (!key.EqualsText(HashHeaderName))
                        {
                            throw new EngineException(104, PgpHelper.GetErrorDescription(104));
                        }
                        if (_hashHeader.Length() > 0)
                        {
                            _hashHeader.Append(",");
                        }
                        _hashHeader.Append(value.GetText());
                    }
                    else
                    {
                        int id = FindHeaderIndex(key.GetText());
                        if (id >= 0)
                        {
                            // this one was before, so add it on to the existing one
                            TextBuffer combined = new TextBuffer();
                            combined.SetText(GetHeaderValue(id));
                            combined.Append(value.GetText());
                            value.SetText(combined.GetText());
                        }
                        else
                        {
                            id = HeaderCount();
                            ResizeHeaders(id + 1);
                        }
                        SetHeaderKey(id, key.GetText());
                        SetHeaderValue(id, value.GetText());
                    }
                    // stay in this state since there may be more headers
                    break;
                case StateSignedText:
                    if (_blockType != BlockSignedMessage)
                    {
                        throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                    }
                    // Any BEGIN line ends the clear text, but it must name the signature block
                    // (otherwise error 104). Parsing then continues with that block's headers.
                    if (line.StartsWith(BeginPrefix))
                    {
                        // this is the last line of the text
                        line.DeleteChars(PgpHelper.GetStringLengthOrZero(BeginPrefix));
                        if (!line.StartsWith(GetBlockName(BlockSignature)))
                        {
                            throw new EngineException(104, PgpHelper.GetErrorDescription(104));
                        }
                        _blockType = BlockSignature;
                        _state = StateHeaders;
                    }
                    else
                    {
                        // strip off the dash escaping
                        if (line.StartsWith(DashEscape))
                        {
                            line.DeleteChars(PgpHelper.GetStringLengthOrZero(DashEscape));
                        }
                        // add back the line break between text lines
                        if (_firstTextLine)
                        {
                            _firstTextLine = false;
                        }
                        else
                        {
                            // Joining lines with NewLine before each line after the first means
                            // the text never gets a trailing line break from the parser.
                            decoded.Append(ReferenceBase.NewLine);
                        }
                        decoded.AppendBytes(line.GetBytes(), line.Length());
                    }
                    break;
                case StateData:
                    // Base64 body lines never start with "=", so an "=" followed by exactly four
                    // characters is taken as the checksum line.
                    if (line.StartsWith(ChecksumPrefix) && line.Length() == 5)
                    {
                        // skip over the '=' char
                        decoded.AppendBytes(line.GetBytesFrom(1), 4);
                        _state = StateChecksum;
                    }
                    else
                    {
                        decoded.AppendBytes(line.GetBytes(), line.Length());
                    }
                    break;
                case StateChecksum:
                    // Blank lines after the checksum are skipped. The END line must name the
                    // current type, which for a signed message is the signature block set when its
                    // BEGIN line was read.
                    if (line.Length() > 0)
                    {
                        if (!line.StartsWith(EndPrefix))
                        {
                            throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                        }
                        line.DeleteChars(PgpHelper.GetStringLengthOrZero(EndPrefix));
                        if (!line.StartsWith(GetBlockName(_blockType)))
                        {
                            throw new EngineException(101, PgpHelper.GetErrorDescription(101));
                        }
                        _state = StateEnd;
                        if (!_firstTextLine)
                        {
                            // signed text was read, so this is a signed message
                            _blockType = BlockSignedMessage;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Writes the BEGIN line, the headers and the blank line that ProcessLine reads as the end
        /// of headers. In clear-text mode only the Hash header is written; otherwise every stored
        /// header is written.
        /// </summary>
        private void WriteBlockHeader(int blockType, TextBuffer output, bool clearText)
        {
            // write the start of the entry block
            output.Append(BeginPrefix);
            output.Append(GetBlockName(blockType));
            output.Append(Dashes);
            output.Append(ReferenceBase.NewLine);
            if (clearText)
            {
                // output universal headers for 'clear' messages
                if (_hashHeader.Length() > 0)
                {
                    output.Append(HashHeaderName);
                    output.Append(HeaderSeparator);
                    output.Append(_hashHeader.GetText());
                    if (output.CharAt(output.Length() - 1) != '\n')
                    {
                        output.Append(ReferenceBase.NewLine);
                    }
                }
            }
            else
            {
                // write out the headers we have set
                for (int i = 0; i < HeaderCount(); i++)
                {
                    TextBuffer key = new TextBuffer();
                    TextBuffer value = new TextBuffer();
                    key.SetText(GetHeaderKey(i));
                    value.SetText(GetHeaderValue(i));
                    // Long values are cut into continuation lines that repeat the key. E.g. width
                    // 64 and key "Comment" leave 64-7-2=55 value characters per line, so a
                    // 120-character value is written as 55, 55, then 10.
                    while (_wrapLines && (value.Length() + key.Length() + PgpHelper.GetStringLengthOrZero(HeaderSeparator)) > _lineWidth)
                    {
                        output.Append(key.GetText());
                        output.Append(HeaderSeparator);
                        output.AppendLeft(value.GetText(), (_lineWidth - key.Length() - PgpHelper.GetStringLengthOrZero(HeaderSeparator)));
                        if (output.CharAt(output.Length() - 1) != '\n')
                        {
                            output.Append(ReferenceBase.NewLine);
                        }
                        value.DeleteChars((_lineWidth - key.Length() - PgpHelper.GetStringLengthOrZero(HeaderSeparator)));
                    }
                    output.Append(key.GetText());
                    output.Append(HeaderSeparator);
                    output.Append(value.GetText());
                    if (output.CharAt(output.Length() - 1) != '\n')
                    {
                        output.Append(ReferenceBase.NewLine);
                    }
                }
            }
            output.Append(ReferenceBase.NewLine);
        }
        private void WriteRaw(byte[] data, int offset, int count)
        {
            try
            {
                // write raw binary data
                _output.Write(data, offset, count);
            }
            catch (System.IO.IOException ex)
            {
                TextBuffer message = new TextBuffer();
                message.SetText("An I/O exception has occurred: ");
                message.Append(EngineException.GetMessage(ex));
                throw new EngineException(ex, 116, message.GetText());
            }
        }
        private void WriteRawByte(int value)
        {
            try
            {
                // write a raw byte
                _output.WriteByte(value);
            }
            catch (System.IO.IOException ex)
            {
                TextBuffer message = new TextBuffer();
                message.SetText("An I/O exception has occurred: ");
                message.Append(EngineException.GetMessage(ex));
                throw new EngineException(ex, 116, message.GetText());
            }
        }
        /// <summary>
        /// Writes buffered clear text line by line with escaping, carrying an unfinished line in
        /// _pending when keepPartialLine is true. A final flush (false) also closes the text and
        /// starts the signature block. Buffered payload is then encoded, and only whole
        /// _lineWidth-character base64 lines are written.
        /// </summary>
        private void FlushBuffers(bool keepPartialLine)
        {
            // make sure that there are no peeked characters
            if (_lineLength > 0)
            {
                TextBuffer line = new TextBuffer();
                line.AppendBuffer(_pending);
                _pending.Clear();
                for (int i = 0; i < _lineLength; i++)
                {
                    line.AppendByte(_lineBuffer[i]);
                    if (_lineBuffer[i] == '\n')
                    {
                        EscapeLine(line); // escape and terminate the line
                        WriteRaw(line.GetBytes(), 0, line.Length());
                        line.Clear();
                    }
                }
                _lineLength = 0;
                if (line.Length() > 0)
                {
                    // A mid-stream flush keeps the unfinished line so it can be completed by later
                    // writes before escaping; the final flush escapes and writes it as the last
                    // line.
                    if (keepPartialLine)
                    {
                        _pending.AppendBuffer(line);
                    }
                    else
                    {
                        EscapeLine(line);
                        WriteRaw(line.GetBytes(), 0, line.Length());
                    }
                }
                else if (!keepPartialLine)
                {
                    // just write a blank line to keep messages readable
                    WriteRaw(ReferenceBase.NewLineBytes, 0, 2);
                }
            }
            if (!keepPartialLine)
            {
                // Changing the state to Data makes this run once, so the signature header follows
                // the clear text exactly once.
                if (_state == StateSignedText)
                {
                    // end the file headers
                    TextBuffer header = new TextBuffer();
                    WriteBlockHeader(BlockSignature, header, false);
                    WriteRaw(header.GetBytes(), 0, header.Length());
                    _state = StateData;
                }
            }
            if (_dataLength > 0)
            {
                // update the checksum
                _crc = UpdateCrc(_dataBuffer, _dataLength, _crc);
                // encode the data and write out full lines
                _pending.AppendRaw(StringUtil.EncodeBase64(_dataBuffer, 0, _dataLength, false));
                _dataLength = 0;
                int offset = 0;
                int remaining = _pending.Length();
                byte[] encoded = _pending.GetBytes();
                // Only complete lines are written here, the rest stays in _pending. E.g. 100 bytes
                // encode to 136 characters: two 64-character lines go out and 8 remain until the
                // next flush or FinishWrite.
                for (; (remaining >= _lineWidth); remaining -= _lineWidth)
                {
                    WriteRaw(encoded, offset, _lineWidth);
                    WriteRaw(ReferenceBase.NewLineBytes, 0, 2);
                    offset += _lineWidth;
                }
                _pending.RemoveLeading(offset);
            }
        }
        /// <summary>
        /// Strips any existing line ending, then prefixes "- " to lines that start with "-" and
        /// appends NewLine. E.g. "-----BEGIN X" becomes "- -----BEGIN X".
        /// </summary>
        private void EscapeLine(TextBuffer line)
        {
            // check for leading dashes
            PgpHelper.TrimLineEndings(line);
            if (line.StartsWith(Dash))
            {
                TextBuffer escaped = new TextBuffer();
                escaped.SetText(DashEscape);
                escaped.Append(line.GetText());
                line.SetText(escaped.GetText());
            }
            line.Append(ReferenceBase.NewLine);
        }
        /// <summary>
        /// Each underlying read reports its count as returned by the stream; nothing is reported
        /// when no listener is set.
        /// </summary>
        private void ReportProgress(long count)
        {
            if (_progressListener != null)
            {
                _progressListener.OnProgress(count);
            }
        }
        /// <summary>
        /// Names matched by ProcessLine and written by the block header and END line code. Both
        /// part types share one prefix, since the part number follows it in the text.
        /// </summary>
        private static string GetBlockName(int blockType)
        {
            switch (blockType)
            {
                case BlockMessage:
                    return "PGP MESSAGE";
                case BlockPublicKey:
                    return "PGP PUBLIC KEY BLOCK";
                case BlockPrivateKey:
                    return "PGP PRIVATE KEY BLOCK";
                case BlockMessagePartX:
                case BlockMessagePartY:
                    return "PGP MESSAGE, PART ";
                case BlockSignature:
                    return "PGP SIGNATURE";
                case BlockSignedMessage:
                    return "PGP SIGNED MESSAGE";
                default:
                    return "";
            }
        }
        private static int UpdateCrcBuffer(TextBuffer data, int crc)
        {
            return UpdateCrc(data.GetBytes(), data.Length(), crc);
        }
        /// <summary>
        /// Table-driven 24-bit CRC: shift the value left by a byte, then XOR in the table entry
        /// indexed by bits 16..23 XOR the next data byte. Bits above 24 accumulate in the int but
        /// never reach the index because of the &amp; 0xFF, and FormatCrc masks them off.
        /// </summary>
        private static int UpdateCrc(byte[] data, int length, int crc)
        {
            int result = crc;
            if (length <= 0)
            {
                return result;
            }
            int i = 0;
            while (i < length)
            {
                result = result << 8 ^ PgpHelper.Crc24Table[(result >> 16 ^ data[i++]) & 0xFF];
            }
            return result;
        }
        /// <summary>
        /// Masks to 24 bits and base64-encodes the three big-endian bytes, giving exactly four
        /// characters. That is the length ProcessLine expects after the "=".
        /// </summary>
        private static void FormatCrc(int crc, TextBuffer output)
        {
            crc &= 0xFFFFFF;
            TextBuffer bytes = new TextBuffer();
            PgpHelper.AppendBigEndianValue(bytes, crc, 3);
            output.Clear();
            output.AppendBase64(bytes.GetBytes(), 3);
        }
        /// <summary>
        /// Computes the CRC of a whole buffer in one pass from the 0xB704CE seed.
        /// </summary>
        private static void ComputeCrc(TextBuffer data, TextBuffer output)
        {
            FormatCrc(UpdateCrcBuffer(data, 0xB704CE), output);
        }
        /// <summary>
        /// One-shot encoder. The new instance carries the constructor's Version header when the
        /// library reports one, so that header appears in the output.
        /// </summary>
        public static void EncodeTo(TextBuffer output, byte[] data, int length, int blockType)
        {
            ArmoredStream stream = new ArmoredStream();
            stream.LoadPayload(data, length);
            stream.SetBlockType(blockType);
            stream.WriteBlock(output);
        }
    }
}
