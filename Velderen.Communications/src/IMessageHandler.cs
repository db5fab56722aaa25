using System;
using System.Collections.Specialized;

namespace Velderen.Communications
{
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);

    /// <summary>
    /// Receives a message that arrived at the named endpoint.
    /// </summary>
    public delegate void MessageHandler(string endpointName, IMessage message);

    /// <summary>
    /// A transport for messages and files, created by MessageHandlerFactory from a binding's protocol.
    /// </summary>
    public interface IMessageHandler : IDisposable
    {
        bool Send(Binding binding, IMessage message);
        bool SendFile(Binding binding, DicomAddress destnode, string localFilePath, string remoteName);
        void Listen(Binding binding);
        IMessage Receive(Binding binding, int timeout);
        void Initialize(NameValueCollection config);
        event MessageReceivedEventHandler MessageReceived;
        HandlerCapabilites Capabilities { get; }
        Node Node { get; set; }
    }
}
