using System;
using System.Runtime.Serialization;
using Velderen.Common;
using System.Management.Instrumentation;
using Velderen.Common.Instrumentation;

namespace Velderen.Communications
{
	/// <summary>
	/// Serializable, so IsFatal has to be written and read explicitly; the base exception's
	/// serialization does not include the isFatal field.
	/// </summary>
	[Serializable]
	public class CommunicationException : System.ApplicationException
	{
		bool isFatal;

		public CommunicationException()
		{
			this.isFatal = false;
		}

		public CommunicationException(string message) : this(message, false)
		{
		}

		public CommunicationException(string message, bool isFatal) : base(message)
		{
			this.isFatal = isFatal;
		}

		public CommunicationException(string message, Exception innerException) : this(message, innerException, false)
		{
		}

		public CommunicationException(string message, Exception innerException, bool isFatal) : base(message, innerException)
		{
			this.isFatal = isFatal;
		}

		/// <summary>
		/// Reads the key written by GetObjectData; renaming "IsFatal" on only one side makes
		/// GetBoolean throw a SerializationException on deserialization.
		/// </summary>
		public CommunicationException(SerializationInfo info, StreamingContext context):base(info,context)
		{
			isFatal = info.GetBoolean("IsFatal");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("IsFatal", this.IsFatal);
			base.GetObjectData(info, context);
		}

		public bool IsFatal
		{
			get
			{
				return this.isFatal;
			}
			set
			{
				this.isFatal = value;
			}
		}

        /// <remarks> FOR EVENT
        /// This static method is intended to isolate the creation of 
        /// an instance of CommunicationErrorEvent, so that FireCommErrorEvent(ex.Message, ex.StackTrace)
        /// can be called with just one line of code.  Also, by isolating the instanciation in just
        /// one piece of code, (1)maintenace will be easier, (2)underlying changes with regard
        /// to the implimentation of the CommunicationErrorEvent and its methods can be isolated 
        /// and less prone to errors (3)a single reference to this method can be maintained
        /// through out the application, and if that needs changes, it can be changed just once
        /// </remarks>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void FireWmiEvent(IMessage message, CommunicationException ex)
        {
            // message and message.Recipient are read without checks, so both must be non-null. The
            // direction is always Outbound here.
            CommunicationEvent commEvent = new CommunicationEvent();
            commEvent.CommDirection = CommunicationDirection.Outbound;
            commEvent.Sender = message.Sender;
            commEvent.Recipient = message.Recipient.NodeName;
            commEvent.Endpoint = message.Recipient.EndPoint;
            commEvent.Protocol = message.Recipient.Protocol;
            commEvent.Filename = message.FileName;

            //If it is a REMIC message, then the trasferid correlates the tying transactions
            if (message.Properties["TransferId"] != null)
            {
                commEvent.CorrelatedId = message.Properties["TransferId"];
            }
            else if (message.CorrelatedId != null)
            {
                // Reached only when no TransferId property exists; if both are missing,
                // CorrelatedId stays unset.
                commEvent.CorrelatedId = message.CorrelatedId.ToString();
            }

            // Only the text and stack trace of ex reach the event; IsFatal is not passed on.
            InstrumentationUtils.FireManagementInstrumentation(new CommunicationErrorEvent(commEvent, ex.Message, ex.StackTrace));
        }


    }
}
