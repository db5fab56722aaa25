/*
 * Turns raw input chunks into inflated output for an IBlockWriter. DecodeChunk optionally strips
 * PEM framing and base64-decodes the input. It then feeds those bytes, together with any tail left
 * unconsumed by the previous call, to a ContentInfo decoder that is given this object as its sink.
 * Write, the sink method, batches the bytes it receives in a 64 KB buffer and inflates each full
 * batch, and Inflate forwards the output as frames or chunks depending on _framed. Finish must
 * come last: it drains the PEM reader, inflates what is still pending with the last flag set, and
 * checks that the decoder reached completion.
 */
using Core;
using System;

#pragma warning disable 1591
namespace Ibe200.Database
{
    // this class allows mime processing and uncompression of the raw data
    internal class DecompressingWriter : IBlockSink
    {
        private IBlockWriter _writer;
        private ContentInfo _contentInfo;
        private int _pendingLength;

        private Base64Decoder _base64;

        private bool _framed;

        /// <summary>
        /// Bytes the decoder did not consume, placed in front of the next chunk.
        /// </summary>
        private byte[] _remainder = new byte[0];

        /// <summary>
        /// Holds bytes passed to Write until a batch of at least 64 KB is ready for Inflate;
        /// _pendingLength counts how much of it is in use.
        /// </summary>
        private byte[] _pending = new byte[65536];

        private Inflater _inflater = new Inflater();
        private PemReader _pemReader = new PemReader();

        internal DecompressingWriter(IBlockWriter writer, string headers, bool framed)
        {
            _writer = writer;

            _framed = framed;

            // create an uncompressor
            _contentInfo = new ContentInfo(this);

            // Headers are lowercased with the invariant culture so the base64 transfer-encoding
            // check ignores case.
            headers = headers.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (headers.Contains(@"content-transfer-encoding: base64"))
            {
                _base64 = new Base64Decoder();
            }
        }

        /// <summary>
        /// Returns how many bytes of the combined buffer the decoder consumed; that buffer is the
        /// earlier remainder plus this chunk after decoding, so the count is not one of the
        /// caller's input bytes.
        /// </summary>
        public int DecodeChunk(byte[] data, int offset, int count)
        {

            try
            {
                // first, we may need to mime decode
                if (_pemReader.ProcessChunk(data, offset, count))
                {
                    data = _pemReader.GetOutputBuffer();
                    offset = _pemReader.GetOutputOffset();
                    count = _pemReader.GetOutputLength();

                    if (count == 0)
                    {
                        // nothing to do here
                        return 0;
                    }

                    // Base64 decoding is switched on the first time the PEM reader reports an end
                    // marker, unless the headers already requested it.
                    if (_base64 == null && _pemReader.HasEndMarker())
                    {
                        _base64 = new Base64Decoder();
                    }
                }

                if (_base64 != null)
                {
                    data = _base64.Decode(data, offset, count);
                    offset = 0;
                    count = data.Length;
                }

                // create the buffer
                byte[] combined = new byte[_remainder.Length + count];

                ArrayCopyHelper.Copy(_remainder, 0, combined, 0, _remainder.Length);
                // Example: with 3 bytes left over and 10 new bytes, Decode sees 13; if it consumes
                // 9, the last 4 become the new remainder.
                ArrayCopyHelper.Copy(data, offset, combined, _remainder.Length, count);

                // and uncompress it
                int consumed = _contentInfo.Decode(combined, 0);

                // make a new buffer
                _remainder = new byte[combined.Length - consumed];

                ArrayCopyHelper.Copy(combined, consumed, _remainder, 0, combined.Length - consumed);

                return consumed;
            }
            catch (Exception ex)
            {
                // see if there is more data
                if (ex is EngineException && ((EngineException)ex).GetCode() == 447)
                {
                    // Code 447 is kept as 447 so callers can tell that input ran short; every
                    // other failure becomes ErrorCode501.
                    throw new DbAccessException(ex, 447, "Missing data.");
                }

                throw new DbAccessException(ex, ErrorCodes.ErrorCode501,
                            "Decompression failed.");
            }
        }

        // pass the uncompressed blocks through to the writer
        public void Write(byte[] data, int offset, int count)
        {
            // Example: with 60000 bytes pending, a 6000-byte write makes 66000, at least 65536, so
            // both parts are inflated together and the buffer resets; a 5000-byte write is only
            // appended. A write landing exactly on 65536 is inflated too, so _pending never fills
            // completely.
            if (_pendingLength + count >= _pending.Length)
            {
                byte[] combined = new byte[_pendingLength + count];

                ArrayCopyHelper.Copy(_pending, 0, combined, 0, _pendingLength);
                ArrayCopyHelper.Copy(data, offset, combined, _pendingLength, count);

                Inflate(combined, 0, combined.Length, false);
                _pendingLength = 0;
            }
            else
            {
                ArrayCopyHelper.Copy(data, offset, _pending, _pendingLength, count);
                _pendingLength += count;
            }
        }

        private void Inflate(byte[] data, int offset, int count, bool last)
        {
            _inflater.SetInput(data, offset, count);

            int length = 0;
            byte[] output = new byte[65536];

            // Drains the inflater in 64 KB pieces until it returns 0; every piece carries the same
            // last flag.
            while ((length = _inflater.Inflate(output, 0, output.Length)) > 0)
            {
                if (_framed)
                {
                    _writer.WriteFrame(output, 0, length, last);
                }
                else
                {
                    _writer.WriteChunk(output, 0, length, last);
                }
            }
        }

        public void Finish()
        {
            // A block the PEM reader has completed but not yet handed out is decoded before the
            // final flush.
            byte[] remaining = _pemReader.TakeCompletedBlock();

            if (remaining != null)
            {
                DecodeChunk(remaining, 0, remaining.Length);
            }

            // clean up the decoders
            if (_pendingLength > 0)
            {
                // Only this final inflate marks its output as last. If nothing is pending, an
                // empty block tells the writer that the last block has arrived.
                Inflate(_pending, 0, _pendingLength, true);
            }
            else if (_framed)
            {
                _writer.WriteFrame(new byte[0], 0, 0, true);
            }
            else
            {
                _writer.WriteChunk(new byte[0], 0, 0, true);
            }

            // The completion check comes after the final write, so the writer has already been
            // sent a last block when this throws; _inflater.End runs only when decoding completed.
            if (!_contentInfo.IsComplete)
            {
                throw new DbAccessException(447, "No more data.");
            }

            _inflater.End();
        }
    }
}
