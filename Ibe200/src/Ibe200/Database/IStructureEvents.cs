/*
 * Internal receiver for structure events during segment processing: opening and closing of
 * transactions and groups, header and trailer starts, text, loop end, acceptance and completion of
 * segment groups, service strings, and schema segment starts through a RecordCodecBase.
 */
using Core;
using System.Security.Cryptography.X509Certificates;

namespace Ibe200.Database
{
    internal interface IStructureEvents
    {
        void NotifyTransactionOpened(SegmentGroup group);
        void NotifyTransactionClosed(SegmentGroup group);
        void NotifyHeaderStarted(SegmentGroup group);
        void NotifyTrailerStarted(SegmentGroup group);
        void NotifyGroupOpened(SegmentGroup group);
        void NotifyGroupClosed(SegmentGroup group);
        void NotifyText(string text);
        void NotifyLoopEnded();
        void Accept(SegmentGroup group);
        void ProcessServiceString(string value);
        void FinishSegment(SegmentGroup group);
        void BeginSchemaSegment(RecordCodecBase codec, string name);
    }
}
