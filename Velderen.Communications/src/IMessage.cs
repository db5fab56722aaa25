using System;
using System.Collections.Specialized;

namespace Velderen.Communications
{
    /// <summary>
    /// A message moved between nodes by the message handlers.
    /// </summary>
    public interface IMessage
    {
        object Body { get; set; }
        string FileName { get; set; }
        bool Compressed { get; set; }
        DicomAddress Recipient { get; set; }
        string Sender { get; set; }
        NameValueCollection Properties { get; }
        ChunkInfo ChunkInfo { get; set; }
        Guid MessageId { get; set; }
        Guid? CorrelatedId { get; set; }
    }

    /// <summary>
    /// Where a message stands within a file sent in chunks.
    /// </summary>
    [Serializable]
    public class ChunkInfo
    {
        private bool _isChunk;
        private long _totalSize;
        private long _chunkOffset;
        private Guid _correlationId;

        public bool IsChunk { get { return _isChunk; } set { _isChunk = value; } }
        public long TotalSize { get { return _totalSize; } set { _totalSize = value; } }
        public long ChunkOffset { get { return _chunkOffset; } set { _chunkOffset = value; } }
        public Guid CorrelationId { get { return _correlationId; } set { _correlationId = value; } }
    }
}
