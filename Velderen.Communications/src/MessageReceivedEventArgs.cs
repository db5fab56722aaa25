using System;

namespace Velderen.Communications
{
	/// <summary>
	/// Wrapper for messages received when subscribed to a publisher
	/// </summary>
	public class MessageReceivedEventArgs : EventArgs
	{
		private IMessage message;

		/// <summary>
		/// Leaves Message null until the property is assigned.
		/// </summary>
		public MessageReceivedEventArgs()
		{
		}

		public MessageReceivedEventArgs(IMessage message)
		{
			this.message = message;
		}

		/// <summary>
		/// Settable, so any handler can replace the message.
		/// </summary>
		public IMessage Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}
	}

	
}
