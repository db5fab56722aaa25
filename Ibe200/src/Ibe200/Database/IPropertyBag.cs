/*
 * Declares an internal interface of getters and setters for one object's settings and flags, plus
 * buffer, node and open/close operations. Most values come as Get/Set or Is/Set pairs; the
 * interface alone does not say how they interact.
 */
using System;

namespace Ibe200.Database
{
    interface IPropertyBag
    {
        object GetValue();
        void SetValue(object value);
        String GetText();
        void SetText(String text);
        int GetCount();
        void SetCount(int count);
        String GetLabel();
        void SetLabel(String label);
        int GetIndex();
        void SetIndex(int index);
        bool IsEnabled();
        bool IsVisible();
        void SetEnabled(bool enabled);
        /// <summary>
        /// IsReadOnly has no matching setter, so this interface gives no way to change it.
        /// </summary>
        bool IsReadOnly();
        void SetVisible(bool visible);
        /// <summary>
        /// GetTimeoutTicks returns a long and GetTimeout an int. They are separate members, and
        /// nothing here ties one to the other.
        /// </summary>
        long GetTimeoutTicks();
        void SetTimeoutTicks(long ticks);
        bool IsSecure();
        void SetSecure(bool secure);
        bool IsCompressed();
        void SetCompressed(bool compressed);
        bool IsSigned();
        void SetSigned(bool signed);
        int GetRetryCount();
        void SetRetryCount(int retryCount);
        bool IsPersistent();
        void SetPersistent(bool persistent);
        int GetPriority();
        void SetPriority(int priority);
        bool IsCancelled();
        void SetCancelled(bool cancelled);
        bool IsAcknowledged();
        void SetAcknowledged(bool acknowledged);
        int GetMaxLength();
        void SetMaxLength(int maxLength);
        bool IsStarted();
        void SetStarted(bool started);
        bool IsComplete();
        void SetComplete(bool complete);
        bool IsTrusted();
        void SetTrusted(bool trusted);
        int GetPort();
        void SetPort(int port);
        int GetTimeout();
        void SetTimeout(int timeout);
        int GetMode();
        void SetMode(int mode);
        int GetFlags();
        void SetFlags(int flags);
        byte[] GetPayload();
        void SetPayload(byte[] payload);
        int GetSize();
        void SetSize(int size);
        bool IsHidden();
        void SetHidden(bool hidden);
        bool IsExpired();
        void SetExpired(bool expired);
        bool IsDefault();
        void SetDefault(bool isDefault);
        bool IsPaused();
        void SetPaused(bool paused);
        bool IsAuthenticated();
        void SetAuthenticated(bool authenticated);
        void ResetState();
        /// <summary>
        /// SetBusy, like SetFlagPair, has no getter in this interface.
        /// </summary>
        void SetBusy(bool busy);
        void SetFlagPair(bool first, bool second);
        void SetBuffer(byte[] buffer);
        void WriteBuffer(byte[] buffer, int offset, int count);
        /// <summary>
        /// This takes the same arguments as WriteBuffer plus a position, matching the shape of
        /// IByteStream.WriteBytesAt.
        /// </summary>
        void WriteBufferRange(byte[] buffer, int offset, int count, int position);
        int GetHandle();
        void SetHeader(byte[] header);
        void Close();
        /// <summary>
        /// AttachBuffer and GetBuffer both use IByteStream, so the type set through one is the type
        /// returned by the other.
        /// </summary>
        void AttachBuffer(IByteStream stream);
        IByteStream GetBuffer();
        void Open();
        void AddNode(EngineException node);
        void RemoveNode(EngineException node);
        void AppendChunk(byte[] chunk, bool last);
        void InsertNode(EngineException node);
        void Clear();
        void SetRecord(int index, byte[] record);
    }
}
