using Core;

#pragma warning disable 1591
namespace Ibe200.Database
{
    // this class is a buffered reader over another stream that also
    // allows data to be pushed back in front of the unread data
    internal class ReadAheadStream : StreamHelper
    {
        /// <summary>
        /// This is both the size of each refill from the source and the smallest capacity of the
        /// buffer.
        /// </summary>
        private const int BufferSize = 4096;

        private int _position;
        private int _length;

        private StreamHelper _source;

        private byte[] _buffer = new byte[BufferSize];

        public ReadAheadStream(StreamHelper source)
        {
            _source = source;
        }

        public override int Available() {
            int available = (_length - _position) + _source.Available();

            if (available <= 0)
            {
                return 0;
            }

            return available;
        }

        // pull the next length of data as an entire readable chunk
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;

            while (total < count)
            {
                // refill the buffer if necessary
                if (_position >= _length)
                {
                    FillBuffer();

                    if (_length == 0)
                    {
                        if (total != 0)
                        {
                            // nothing left, return what we have
                            return total;
                        }
                        else
                        {
                            // -1 is returned only when no bytes are left at all. A partial read
                            // returns its count instead.
                            return -1;
                        }
                    }
                }

                int chunk = count - total;

                if ((_length - _position) < chunk)
                {
                    chunk = _length - _position;
                }

                // the chunk to copy
                ArrayCopyHelper.Copy(
                    _buffer, _position, buffer, offset, chunk);

                _position += chunk;
                offset += chunk;
                total += chunk;
            }

            return total;
        }

        public override int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        public override int ReadByte()
        {
            int value;

            if (_position >= _length)
            {
                FillBuffer();

                if (_length == 0)
                {
                    // ReadByte throws at end of data instead of returning -1, so callers must
                    // check Available or use Read.
                    throw new System.IO.IOException(
                        "No more data."
                    );
                }
            }

            value = _buffer[_position++] & 0xFF;

            return value;
        }

        public override void Close()
        {
            // simply close the underlying stream
            _source.Close();
        }

        // inject some data at the current point of the streaming, for
        // holding prefetch data to be processed
        public void Unread(byte[] data)
        {
            // The pushed-back bytes come before the unread remainder. For example, 10 bytes unread
            // with 3 bytes pushed back gives 13 bytes at position 0, in a buffer of at least 4096.
            int newLength = data.Length + _length - _position;

            byte[] newBuffer = new byte[newLength > BufferSize ? newLength : BufferSize];

            ArrayCopyHelper.Copy(data, 0, newBuffer, 0, data.Length);

            ArrayCopyHelper.Copy(
                _buffer, _position, newBuffer, data.Length, _length - _position);

            _buffer = newBuffer;
            _position = 0;
            _length = newLength;
        }

        private void FillBuffer()
        {
            _position = _length = 0;
            // Refills always read into the first BufferSize bytes, even when Unread has made the
            // buffer larger.
            _length = _source.Read(_buffer, _position, BufferSize);

            if (_length < 0)
            {
                _length = 0;
            }
        }
    }
}
