/*
 * Event argument types for an X12 writer's error, output, warning and asynchronous-completion
 * events. Each exposes read-only public properties over internal fields that code in the same
 * assembly fills in before raising the event. The output arguments keep the raw bytes and decode
 * them to text only when read.
 */
using System;
using Core;

namespace nsoftware.IPWorksEDI
{
    public class X12writerErrorEventArgs : EventArgs
    {
        internal string Charset;
        internal int _ErrorCode;
        public int ErrorCode { get { return _ErrorCode; } }

        internal string _Description;
        public string Description { get { return _Description; } }

    }

    public class X12writerOutputEventArgs : EventArgs
    {
        internal string Charset;
        internal byte[] _OutputDataB;
        public byte[] OutputDataB { get { return _OutputDataB; } }

        /// <summary>
        /// Decodes OutputDataB with the stored Charset through TextConverter on every read, so each
        /// access builds a new string.
        /// </summary>
        public string OutputData { get { return TextConverter.BytesToString(OutputDataB, Charset); } }

    }

    /// <summary>
    /// Pairs the warning text with its location: segment number and tag, element position, and
    /// segment and element error codes.
    /// </summary>
    public class X12writerWarningEventArgs : EventArgs
    {
        internal string Charset;
        internal int _WarnCode;
        public int WarnCode { get { return _WarnCode; } }
        
        internal string _Message;
        public string Message { get { return _Message; } }
        
        internal int _SegmentNumber;
        public int SegmentNumber { get { return _SegmentNumber; } }
        
        internal string _SegmentTag;
        public string SegmentTag { get { return _SegmentTag; } }
        
        internal string _SegmentErrorCode;
        public string SegmentErrorCode { get { return _SegmentErrorCode; } }
        
        internal string _ElementErrorCode;
        public string ElementErrorCode { get { return _ElementErrorCode; } }
        
        internal int _ElementPosition;
        public int ElementPosition { get { return _ElementPosition; } }
    }

    /// <summary>
    /// Unlike the other argument types, this one holds no Charset field.
    /// </summary>
    public class X12writerAsyncCompletedEventArgs : EventArgs
    {
        internal int _ErrorCode;
        public int ErrorCode { get { return _ErrorCode; } }
        
        internal string _Description;
        public string Description { get { return _Description; } }
    }
}
