/*
 * Moves messages between nodes over .NET Remoting on TCP. Setting Node makes sure a TCP channel
 * named "dicommessaging" listens on the node's port, or 1971 when the port is 0. Listen then
 * publishes the class as a single-call well-known object at dicommessaging.rem, so each incoming
 * call gets a new instance whose HandleEndpointMessage passes the message to MessagingManager.
 * Send builds a tcp URI for the target node, makes sure a client channel exists, gets a proxy for
 * that URI, applies timeouts from settings and calls HandleEndpointMessage on the remote side.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels;
using System.Collections;
using System.Runtime.Remoting;
using System.Net.Security;
using System.Net.Sockets;
using Velderen.Common.Logging;
using System.Collections.Specialized;

namespace Velderen.Communications
{
	/// <summary>
	/// RemotingHandler for Dicom MessageHandling
	/// </summary>
	public class RemotingHandler : MarshalByRefObject, IMessageHandler, IDisposable, IDicomMessaging
	{

        private const int DEFAULT_LISTENING_PORT = 1971;

        private const string COMMUNICATION_CHANNEL_NAME = "dicommessaging";

        private Node node = null;

        private static HandlerCapabilites _capabilities;
        static RemotingHandler()
        {
            _capabilities = new HandlerCapabilites();
            // 32 * 1024 = 32768; the static value is shared by every instance.
            _capabilities.MaxMessageSize = 32 * 1024;
        }

		#region Remoting Methods

		/// <summary>
		/// Gets the Uri for a Binding
		/// </summary>
		/// <param name="binding"></param>
		/// <returns></returns>
		private static Uri GetUri(Binding binding)
		{
			Uri uri = new Uri(
					String.Format("tcp://{0}:{1}/{2}",
							binding.EndPoint.Node.IPAddress ?? binding.EndPoint.Node.HostName,
							binding.EndPoint.Node.Port,
							"dicommessaging.rem")
					);
			return uri;
		}

		/// <summary>
		/// Gets channel by URI
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="bSecure"></param>
		/// <returns></returns>
		private IChannel GetChannelByUri(Uri uri, out bool bSecure, bool setport)
		{
			bSecure = false;
			IChannel channel = null;
			// A scheme other than these three returns null. GetUri only builds tcp URIs, so Send
			// always takes the tcp case.
			switch (uri.Scheme)
			{
				case "tcp":
					channel = setport ? new TcpChannel(uri.Port) : new TcpChannel();
					break;
				case "http":
					channel = setport ? new HttpChannel(uri.Port) : new HttpChannel();
					break;
				case "https":
					channel = setport ? new HttpChannel(uri.Port) : new HttpChannel();
					bSecure = true;
					break;
			}
			return channel;
		}

		/// <summary>
		/// Gets Service Uri For Your Call
		/// </summary>
		/// <param name="uri"></param>
		/// <returns></returns>
		public string GetServiceUriSafe(string uri)
		{
			// Removes one leading slash: "/x.rem" becomes "x.rem", and "x.rem" is returned
			// unchanged.
			if (uri.StartsWith("/")) return uri.Substring(1, uri.Length - 1);
			else return uri;
		}
		#endregion

		#region IDicomMessaging Members

		/// <summary>
		/// Handles Remote Message
		/// </summary>
		/// <param name="message"></param> 
		public void HandleEndpointMessage(string endpointName, IMessage message)
		{
			// Runs in the receiving process, on the fresh instance created for this call.
			MessagingManager.HandleMessageReceived(endpointName, message);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}
		#endregion

		#region IMessageHandler Members
		public bool Send(Binding binding, IMessage message)
		{
			// create the uri
			bool bSecure = false;
			Uri uri = GetUri(binding);

			try
			{
				// Looks up a channel registered under the name "tcp". The listening channel is
				// named "dicommessaging", so it does not match here. When nothing is found, a
				// parameterless TcpChannel is registered, which only sends. Any exception from the
				// lookup or the registration is ignored, and the send goes ahead.
				IChannel channel = ChannelServices.GetChannel("tcp");
				if (channel == null)
				{
					channel = GetChannelByUri(uri, out bSecure, false);
					ChannelServices.RegisterChannel(channel, bSecure);
				}
			}
			catch { }

			// Creating the proxy does not contact the remote node; the connection is first made by
			// the call below.
			IDicomMessaging dicomMessaging = (IDicomMessaging)Activator.GetObject(typeof(IDicomMessaging), uri.AbsoluteUri);
			// set connection properties
			IDictionary properties = ChannelServices.GetChannelSinkProperties(dicomMessaging);
			try { properties["timeout"] = Properties.Settings.Default.RemotingTimeout; } catch (NotSupportedException) { } // Mono's sink properties are read-only
			try { properties["connectiontimeout"] = Properties.Settings.Default.RemotingConnectionTimeout; } catch (NotSupportedException) { }
			dicomMessaging.HandleEndpointMessage(binding.EndPoint.Name, message);
			// Returns true whenever the remote call returns; a failed call surfaces as an
			// exception, not as false.
			return true;
		}

		public bool SendFile(Binding binding, DicomAddress destnode, string localFilePath, string remoteName)
		{
			throw new NotSupportedException("Remoting Handler: The method or operation is not supported.");
		}

		/// <summary>
		/// Publishes this handler at dicommessaging.rem on the channel that setting Node opened, once per process.
		/// </summary>
		public void Listen(Binding binding)
		{
			// Matching registered entries by ObjectUri keeps repeated Listen calls for different
			// bindings from registering twice. SingleCall means incoming calls never see the
			// instance on which Node was set.
			foreach (WellKnownServiceTypeEntry entry in RemotingConfiguration.GetRegisteredWellKnownServiceTypes())
				if (entry.ObjectUri == "dicommessaging.rem") return;
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemotingHandler), "dicommessaging.rem", WellKnownObjectMode.SingleCall);
		}

		public IMessage Receive(Binding binding, int timeout)
		{
			throw new NotSupportedException();
		}

		public void Initialize(NameValueCollection config)
		{
			
		}

        public event MessageReceivedEventHandler MessageReceived;

        #endregion
        #region IMessageHandler Members

        public Velderen.Communications.HandlerCapabilites Capabilities
        {
            get { return _capabilities; }
		}

		#endregion

		#region IMessageHandler Members

		public Node Node
		{
			get
			{
				return node;
			}
			set
			{
				node = value;

				// Example: if a channel already listens on 1971 and the node's port is 2000, it is
				// unregistered and a new one opens on 2000. If the node's port is 0, any existing
				// channel is kept, whatever its port. If there is no channel and the port is 0,
				// one opens on 1971.
				IChannel chnl = GetCommunicationChannel(COMMUNICATION_CHANNEL_NAME);
				int newPort = GetChannelPort(chnl);
				if (chnl != null && node.Port != 0 && node.Port != newPort)
				{
					ChannelServices.UnregisterChannel(chnl);
					chnl = null;
				}

				if (chnl == null)
				{
					int port = node.Port == 0 ? DEFAULT_LISTENING_PORT : node.Port;
					RegisterDefaultCommunicationChannel(port);
					Logger.WriteInfo("Node: {0} is listening on port: {1}", node.Name, port);
				}
			}
		}

		#endregion

		private static IChannel GetCommunicationChannel(string channelName)
		{
            // search for channel with specified name
            IChannel commChannel = null;
            IChannel[] channels = ChannelServices.RegisteredChannels;
            for (int i = 0; i < channels.Length; i++)
            {
                // The name is matched case-insensitively, and the first match wins.
                if (String.Compare(channels[i].ChannelName, channelName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    commChannel = channels[i];
                    break;
                }
            }

            return commChannel;
        }

        private static void RegisterDefaultCommunicationChannel(int port)
        {
            IDictionary channelConfig = new Hashtable();
            channelConfig["name"] = COMMUNICATION_CHANNEL_NAME;
            channelConfig["port"] = port;
            // The null sink providers leave the channel with its default formatter and sinks;
            // false registers it without requiring security.
            ChannelServices.RegisterChannel(new TcpChannel(channelConfig, null, null), false);
        }

        private int GetChannelPort(IChannel chnl)
        {
            int port = 0;
            // A null channel or one that does not receive fails this test, so the method returns
            // 0.
            if (chnl is IChannelReceiver)
            {
                ChannelDataStore chnlData = (ChannelDataStore)((IChannelReceiver)chnl).ChannelData;
                // Takes the port of the first channel URI whose port is not 0.
                foreach (string uri in chnlData.ChannelUris)
                {
                    Uri u = new Uri(uri);
                    if (u.Port != 0)
                    {
                        port = u.Port;
                        break;
                    }
                }
            }
            return port;
        }
    }
}
