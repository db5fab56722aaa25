using System;
using System.Collections.Generic;
using Velderen.Communications.DirectoryWS;

namespace Velderen.Communications
{
    /// <summary>
    /// Reachability of a node as checked by the ping task and kept by the directory.
    /// </summary>
    [Serializable]
    public class NodeStatus
    {
        public NodeStatus()
        {
        }

        public NodeStatus(DtoNodeStatus status)
        {
            Id = status.Id;
            LastChecked = status.LastChecked;
            IcmpStatus = status.IcmpStatus;
            IcmpTime = status.IcmpTime;
            DicomStatus = status.DicomStatus;
            CustomPortStatus = status.CustomPortStatus;
            ICMPDownTime = status.ICMPDownTime;
            DicomDownTime = status.DicomDownTime;
            CustomDownTime = status.CustomDownTime;
            NextCheck = status.NextCheck;
            CheckDuration = status.CheckDuration;
        }

        public Guid Id { get; set; }
        public DateTime LastChecked { get; set; }
        public bool? IcmpStatus { get; set; }
        public long IcmpTime { get; set; }
        public bool? DicomStatus { get; set; }
        public bool? CustomPortStatus { get; set; }
        public DateTime? ICMPDownTime { get; set; }
        public DateTime? DicomDownTime { get; set; }
        public DateTime? CustomDownTime { get; set; }
        public DateTime? NextCheck { get; set; }
        public long CheckDuration { get; set; }
    }

    /// <summary>
    /// Nodes by name.
    /// </summary>
    public class NodeIndex : Dictionary<string, Node>
    {
    }

    /// <summary>
    /// Where the AS2 listener of the central server takes files.
    /// </summary>
    [Serializable]
    public class As2Configuration
    {
        public string ListenerUrl { get; set; }
        public string ListenerTo { get; set; }
    }
}
