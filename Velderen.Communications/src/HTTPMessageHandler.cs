/*
 * Sends messages to an HTTP address by turning each one into a byte array and uploading it under a
 * file name through FileUpload. Send normalises the file name and then sends a byte[] body as it
 * is, or serializes the message with BinaryFormatter. SendFile reads a local file into a message
 * and reuses Send. Listening and receiving throw.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Velderen.Communications
{
	public class HttpMessageHandler : IMessageHandler, IDisposable
	{
		/// <summary>
		/// Static and mutable, so a change made through Capabilities on one handler is seen by
		/// every handler.
		/// </summary>
		private static HandlerCapabilites _capabilities;
		private Node node = null;
		static HttpMessageHandler()
		{
			_capabilities = new HandlerCapabilites();
			_capabilities.MaxMessageSize = Int64.MaxValue;
			_capabilities.CanSendFiles = true;
		}

		#region IMessageHandler Members

		public bool Send(Binding binding,IMessage message)
		{
			string uri = binding.Address;

			// FileName is reassigned on the caller's message: a missing name becomes a new GUID
			// plus ".bin", and a path is cut to its last component, so in\x.dcm becomes x.dcm.
			if (string.IsNullOrEmpty(message.FileName))
			{
				message.FileName = string.Format("{0}.bin", Guid.NewGuid().ToString());
			}
			else
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(message.FileName);
				message.FileName = fi.Name;
			}

			byte[] bArray = message.Body as byte[];
			if (bArray == null)
			{
				MemoryStream ms = new MemoryStream();
				IFormatter formatter = new BinaryFormatter();
				// WrapMessage decides whether the receiver gets the whole serialized message
				// object or only the serialized body.
				if (binding.WrapMessage)
				{
					formatter.Serialize(ms, message);
				}
				else
				{
					formatter.Serialize(ms, message.Body);
				}
				bArray = ms.ToArray();
			}
			
			FileUpload.UploadBytes(uri, bArray, message.FileName);
			// Returns true whenever UploadBytes does not throw.
			return true;

		}

		public void Listen(Binding binding)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public IMessage Receive(Binding binding, int timeout)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void Initialize(NameValueCollection config)
		{
		}
		public event MessageReceivedEventHandler MessageReceived;
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		public bool SendFile(Binding binding, DicomAddress destnode, string localFilePath, string remoteName)
		{
			DicomMessage<byte[]> message = new DicomMessage<byte[]>(File.ReadAllBytes(localFilePath));
			message.FileName = string.IsNullOrEmpty(remoteName) ? localFilePath : remoteName;
			return Send(binding, message);
		}

		public HandlerCapabilites Capabilities
		{
			get { return _capabilities; }
		}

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
	}
}
