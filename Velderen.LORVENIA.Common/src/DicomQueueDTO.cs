/*
 * Plain data carrier for one file queued for delivery. It holds the entry and file identifiers,
 * the queue state and retry count, the flow it runs in, the sender and recipient endpoint, the
 * storage location and timestamps, followed by optional file-handling settings. It has no logic of
 * its own, so every value is set and read by other code.
 */
using System;

namespace Velderen.LORVENIA.Common
{
    public class DicomQueueDTO
    {
        public System.Guid EntryId { get; set; }
        public byte[] DateArrived { get; set; }
        public int StateId { get; set; }
        public int Retries { get; set; }
        public Nullable<System.DateTime> QueueTime { get; set; }
        public Nullable<System.Guid> FlowInstanceId { get; set; }
        public Nullable<System.Guid> FlowId { get; set; }
        public System.Guid FileId { get; set; }
        public string LocalPath { get; set; }
        public Nullable<System.DateTime> ArrivedWhen { get; set; }
        public Nullable<System.DateTime> DeliveredWhen { get; set; }
        public Nullable<int> QueueingOrder { get; set; }
        public string FileName { get; set; }
        public Nullable<long> FileSize { get; set; }
        public System.Guid SenderId { get; set; }
        public System.Guid RecipientId { get; set; }
        public string RecipientEndPoint { get; set; }
        public string RecipientProtocol { get; set; }
        public string StorageUri { get; set; }
        public Nullable<System.DateTime> LastRetried { get; set; }


        // not in entity, but need for filehandling od WEBAPI protocol
        public string UploadPath { get; set; }

        /// <summary>
        /// These settings are nullable, so a value that was never assigned stays null instead of
        /// defaulting to false or zero. Consumers can therefore tell an unset option apart from one
        /// explicitly set to false or 0.
        /// </summary>
        public bool? SkipTempExtension { get; set; }
        public bool? PreProcess { get; set; }
        public string FileNamePattern { get; set; }
        public string RenamePattern { get; set; }
        public int? FileAction { get; set; }
        public bool? FileNameTempGuidShort { get; set; }

    }
}
