/*
 * Sends and receives IMessage objects through MSMQ private queues. The binding's host and address
 * are turned into a queue path, with direct format names for remote hosts and open-or-create for
 * local ones. Messages are written with the binary message formatter and read back through
 * MessageBinder's formatter, either by a blocking or timed Receive or by the asynchronous Listen
 * loop, which raises MessageReceived.
 */
using System;
using System.Messaging;
using System.Net;
using System.Collections.Specialized;
using Velderen.Common.Logging;

namespace Velderen.Communications
{
	public class MSMQMessageHandler : IMessageHandler, IDisposable
	{
		private static string queueFormat;
        private Node node = null;
		static MSMQMessageHandler()
		{
			// Host then queue name, for example host "srv1" and address "orders" give
			// "srv1\private$\orders".
			queueFormat = @"{0}\private$\{1}";
            _capabilities = new HandlerCapabilites();
            // The capabilities are shared by all instances; CanSendFiles is not set here.
            _capabilities.MaxMessageSize = 110 * 1000 * 1000;
		}

		#region IMessageHandler Members
		public bool Send(Binding binding, IMessage message)
		{
			try
			{
				MessageQueue mq = GetMessageQueue(binding);

				System.Messaging.Message msmqMessage = new System.Messaging.Message();
				msmqMessage.Formatter = new System.Messaging.BinaryMessageFormatter();
				msmqMessage.Body = message;
				mq.Send(msmqMessage);
			}
			catch (MessageQueueException me)
			{
				Logger.WriteError(me);
				throw;
			}
            
			return true;
		}

		private static MessageQueue GetMessageQueue(Binding binding)
		{
			string host = binding.EndPoint.Node.HostName;
			string path = String.Format(queueFormat, host, binding.Address);
			// A remote queue is addressed by a direct OS format name and is not checked for
			// existence. A local queue is opened if it exists, or created otherwise.
			if (!IsLocalHost(host)) return new System.Messaging.MessageQueue("FormatName:DIRECT=OS:" + path);
			if (MessageQueue.Exists(path)) return new System.Messaging.MessageQueue(path);
			else return MessageQueue.Create(path);
		}

		private static bool IsLocalHost(string host)
		{
			// An empty host, ".", "localhost" or this machine's name, matched case-insensitively,
			// all count as local.
			return String.IsNullOrEmpty(host) || host == "." ||
				String.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
				String.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
		}

		public IMessage Receive(Binding binding, int timeout)
		{
			MessageQueue mq = GetMessageQueue(binding);
			mq.Formatter = new System.Messaging.BinaryMessageFormatter();
			System.Messaging.Message message = null;
			// A timeout is in seconds. A non-negative timeout swallows MessageQueueException,
			// including an expired wait, and returns null. A negative timeout blocks until a
			// message arrives.
			if (timeout >= 0)
			{
				try
				{
					message = mq.Receive(TimeSpan.FromSeconds(timeout));
				}
				catch (MessageQueueException)
				{
				}
			}
			else message = mq.Receive();
			// The body stream is decoded with MessageBinder's formatter, not the queue's
			// formatter. A body that is not an IMessage yields null.
			if (message != null) return MessageBinder.CreateFormatter().Deserialize(message.BodyStream) as IMessage;
			else return null;
		}

		public event MessageReceivedEventHandler MessageReceived;

		public void Listen(Binding binding)
		{
			try
			{
				MessageQueue mq = GetMessageQueue(binding);
				mq.Formatter = new System.Messaging.BinaryMessageFormatter();
				mq.ReceiveCompleted += new ReceiveCompletedEventHandler(mq_ReceiveCompleted);
				// Starts a single asynchronous receive; mq_ReceiveCompleted re-arms it after each
				// completion, so listening continues for the queue's lifetime.
				mq.BeginReceive();
			}
			catch
			{
				throw;
			}
        }

		void mq_ReceiveCompleted(object sender, ReceiveCompletedEventArgs e)
		{
			MessageQueue mq = sender as MessageQueue;
			// A message is only ended, decoded and raised when something is subscribed;
			// BeginReceive runs either way.
			if (MessageReceived != null)
			{
				System.Messaging.Message message = mq.EndReceive(e.AsyncResult);
				IMessage imessage = MessageBinder.CreateFormatter().Deserialize(message.BodyStream) as IMessage;
				MessageReceivedEventArgs args = new MessageReceivedEventArgs(imessage);
				MessageReceived(this, args);
			}
			mq.BeginReceive();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}
		#endregion

        #region IMessageHandler Members


        public void Initialize(NameValueCollection config)
        {
        }

        public bool SendFile(Binding binding, DicomAddress destnode, string localFilePath, string remoteName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IMessageHandler Members

        public Velderen.Communications.HandlerCapabilites Capabilities
        {
            get { return _capabilities; }
        }
        private static HandlerCapabilites _capabilities;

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
            }
        }

        #endregion
    }
}
