namespace Ibe200.Database {
    internal class ChunkedStreamWriter : Core.StreamHelper {
        private SmimeDecoder _decoder;
        private bool _flushOnClose;

        public ChunkedStreamWriter(SmimeDecoder decoder, bool flushOnClose) {
            _decoder = decoder;
            _flushOnClose = flushOnClose;
        }

        /// <summary>
        /// Routes single bytes through Write as one-element arrays.
        /// </summary>
        public override void WriteByte(int value) {
            Write(new byte[] { (byte)value }, 0, 1);
        }

        /// <summary>
        /// Forwards each write to the decoder with the final flag false, so more input may follow.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) {
            _decoder.ProcessInput(buffer, offset, count, false);
        }

        public override void Close() {
            // An empty buffer with the final flag true marks the end of input; flushing follows
            // only when requested at construction.
            _decoder.ProcessInput(ProcessorBase.EmptyBytes, 0, 0, true);
            if (_flushOnClose) {
                _decoder.FlushOutput();
            }
        }
    }
}
