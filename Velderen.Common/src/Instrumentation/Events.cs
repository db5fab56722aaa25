using System.Diagnostics;
using System.Management.Instrumentation;

namespace Velderen.Common.Instrumentation
{
    /// <summary>
    /// A step of a task or action. The tag starts as the one of the running task.
    /// </summary>
    public class ActivityEvent : BaseEvent
    {
        public ActivityEvent()
        {
            TraceEventType = TraceEventType.Information;
            ThreadData data = ThreadData.Current;
            if (data != null)
                Tag = data.Tag;
        }

        public string Message { get; set; }
        public string Tag { get; set; }
        public TraceEventType TraceEventType { get; set; }
    }

    public class ActivityErrorEvent : ActivityEvent
    {
        public ActivityErrorEvent(string detail)
        {
            TraceEventType = TraceEventType.Error;
            Detail = detail;
        }

        public string Detail { get; set; }
    }

    /// <summary>
    /// A state change or error of the agent service.
    /// </summary>
    public class ServiceEvent : BaseEvent
    {
        public ServiceEvent()
        {
            TraceEventType = TraceEventType.Information;
        }

        public ServiceEvent(string message) : this()
        {
            Message = message;
        }

        public string Message { get; set; }
        public TraceEventType TraceEventType { get; set; }
    }

    /// <summary>
    /// A file or message sent or received. The correlation id starts as the one of the running
    /// task's flow.
    /// </summary>
    public class CommunicationEvent : BaseEvent
    {
        public CommunicationEvent()
        {
            TraceEventType = TraceEventType.Information;
            ThreadData data = ThreadData.Current;
            if (data != null)
                CorrelatedId = data.CorrelatedId;
        }

        /// <summary>
        /// A copy of another event, for the start, finish and error events of one transfer.
        /// </summary>
        protected CommunicationEvent(CommunicationEvent source)
        {
            CommDirection = source.CommDirection;
            Sender = source.Sender;
            Recipient = source.Recipient;
            Endpoint = source.Endpoint;
            Protocol = source.Protocol;
            Filename = source.Filename;
            CorrelatedId = source.CorrelatedId;
            Message = source.Message;
            TraceEventType = source.TraceEventType;
        }

        public CommunicationDirection CommDirection { get; set; }
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string Endpoint { get; set; }
        public string Protocol { get; set; }
        public string Filename { get; set; }
        public string CorrelatedId { get; set; }
        public string Message { get; set; }
        public TraceEventType TraceEventType { get; set; }
    }

    public class CommunicationStartEvent : CommunicationEvent
    {
        public CommunicationStartEvent(CommunicationEvent source) : base(source)
        {
            TraceEventType = TraceEventType.Start;
        }
    }

    public class CommunicationFinishEvent : CommunicationEvent
    {
        public CommunicationFinishEvent(CommunicationEvent source) : base(source)
        {
            TraceEventType = TraceEventType.Stop;
        }
    }

    public class CommunicationErrorEvent : CommunicationEvent
    {
        public CommunicationErrorEvent(CommunicationEvent source, string message, string detail) : base(source)
        {
            TraceEventType = TraceEventType.Error;
            Message = message;
            Detail = detail;
        }

        public CommunicationErrorEvent(CommunicationDirection direction, string sender, string recipient, string messageId,
            string program, string filename, string correlatedId, string message, string detail)
        {
            TraceEventType = TraceEventType.Error;
            CommDirection = direction;
            Sender = sender;
            Recipient = recipient;
            MessageId = messageId;
            Program = program;
            Filename = filename;
            CorrelatedId = correlatedId;
            Message = message;
            Detail = detail;
        }

        public string MessageId { get; set; }
        public string Program { get; set; }
        public string Detail { get; set; }
    }

    /// <summary>
    /// The reachability of a node after a check.
    /// </summary>
    public class NetworkStatusChangedEvent : BaseEvent
    {
        public string DicomItemId { get; set; }
        public string DicomItemName { get; set; }
        public string MachineName { get; set; }
        public string IpAddress { get; set; }
        public bool PingStatus { get; set; }
        public bool DicomStatus { get; set; }
        public int CustomPort { get; set; }
        public bool CustomPortStatus { get; set; }
    }
}
