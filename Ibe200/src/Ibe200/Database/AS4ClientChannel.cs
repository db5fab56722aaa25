/*
 * Sends AS4 messages as a client: it builds a SOAP/MIME message, posts it over HTTP or writes it
 * to a file when PostToFile is set, and then reads and checks the reply. SendRequest, SendPayload
 * and SendReceipt share one flow: BuildSoapRequest, PostMessage, reset the builder, then load the
 * transport's reply data and headers into the inherited input stream and text data for
 * ReadSoapResponse and parsing. ReceiptMessage and ReceiveState carry state between these calls.
 * Transport and security callbacks are passed on to the owner when it implements ISecureEvents.
 */
using System;
using System.IO;
using Core;

namespace Ibe200.Database
{
	internal class AS4ClientChannel : EbmsEdiComponent
	{
		/// <summary>
		/// Set only when the owner given to the constructor implements ISecureEvents, so every
		/// callback checks it for null before firing.
		/// </summary>
		private ISecureEvents events;
		/// <summary>
		/// When non-empty, each post is written to this file instead of sent, and the Send methods
		/// return right after writing without reading a reply.
		/// </summary>
		private string postToFile;
		/// <summary>
		/// Request header text built by the last PostMessage, readable through the MessageHeaders
		/// query.
		/// </summary>
		private string messageHeaders;
		private string responseFile;
		private string message;
		/// <summary>
		/// Passed with postToFile to WriteBytesToFile when a post is written to file.
		/// </summary>
		private bool includeHeaders = true;

		public AS4ClientChannel(Object owner, Object context)
			: base("AS4Client", owner, context)
		{
			if (owner is ISecureEvents)
			{
				events = (ISecureEvents)owner;
			}
		}

		protected internal override IdentifierPair BuildReceiptSignal(ElementTree tree, XmlNode node, int index, int count)
		{
			// Keeps the built receipt in ReceiptMessage so a later SendPayload or SendReceipt can
			// take its qualifier and code.
			ReceiptMessage = base.BuildReceiptSignal(tree, node, index, count);
			return ReceiptMessage;
		}

		public void SendRequest()
		{
			ReportTransportStatus();
			if (StringUtil.IsNullOrEmpty(GetUrl()))
			{
				LogMessage(0, "URL is required.");
				throw new EngineException(1211, "URL is required.");
			}

			// Clears the previous exchange's message id, receipt and receive state so leftovers do
			// not affect the reply checks below.
			OriginalMessageId = "";
			ReceiptMessage.Clear();
			ReceiveState = 0;
			WsSecurityMessageBuilder builder = BuildSoapRequest(RefToMessageId, "", "", false, true);
			try
			{
				PostMessage(builder);
				try
				{
					// The root SOAP text is stored only after a successful post; failure to read
					// it is reported as error 1206.
					SetOriginalSoapMessage(builder.GetRootSoapText());
				}
				catch (System.Exception)
				{
					LogMessage(0, "Could not build user message.");
					throw new EngineException(1206, "Could not build user message.");
				}
			}
			finally
			{
				// Runs even when posting throws, so the builder is reset on every path.
				if (builder != null)
				{
					builder.ResetState();
				}
			}

			// In file mode there is no HTTP reply, so reading and validating are skipped.
			if (IsPostToFile())
			{
				return;
			}
			// The reply body and headers from the transport become the input stream and text data
			// that ReadSoapResponse reads.
			InputStream = new MemoryReadStream(GetTransferredData());
			SetTextData(GetTransferredHeaders());
			ReadSoapResponse();
			// ParseRequest runs only when ReadSoapResponse left ReceiveState at 1; the error check
			// and receipt validation run either way.
			if (ReceiveState == 1)
			{
				ParseRequest();
			}
			ThrowOnReceiveErrors(GetOriginalMessageId());
			ValidateReceipt(SignalResponse);
		}

		public void SendPayload()
		{
			ReportTransportStatus();
			// If the receipt is the same object as the last signal response, it is cleared so that
			// reply's qualifier and code are not put into the request built below.
			if (ReferenceEquals(ReceiptMessage, SignalResponse))
			{
				ReceiptMessage.Clear();
			}
			WsSecurityMessageBuilder builder = BuildSoapRequest("", ReceiptMessage.GetQualifier(), ReceiptMessage.GetCode(), true, false);
			try
			{
				PostMessage(builder);
			}
			finally
			{
				if (builder != null)
				{
					builder.ResetState();
				}
			}
			// Unlike SendRequest, the receive state is reset after posting rather than before.
			ReceiveState = 0;
			if (IsPostToFile())
			{
				return;
			}
			InputStream = new MemoryReadStream(GetTransferredData());
			SetTextData(GetTransferredHeaders());
			ProcessResponse();
		}

		/// <summary>
		/// Shared by SendPayload and the ResponseFile option: ParseRequest runs unconditionally
		/// here, and errors are checked against the pull message id.
		/// </summary>
		private void ProcessResponse()
		{
			ReadSoapResponse();
			ParseRequest();
			ThrowOnReceiveErrors(GetPullMessageId());
		}

		public void SendReceipt()
		{
			ReportTransportStatus();
			if (ReceiptMessage == null)
			{
				throw new EngineException(705, "There is no receipt to send.");
			}
			WsSecurityMessageBuilder builder = BuildSoapRequest("", ReceiptMessage.GetQualifier(), ReceiptMessage.GetCode(), false, false);
			try
			{
				PostMessage(builder);
			}
			finally
			{
				if (builder != null)
				{
					builder.ResetState();
				}
			}
			ReceiveState = 0;
			if (IsPostToFile())
			{
				return;
			}
			InputStream = new MemoryReadStream(GetTransferredData());
			SetTextData(GetTransferredHeaders());
			ReadSoapResponse();
			if (ReceiveState == 1)
			{
				ParseRequest();
			}
			ThrowOnReceiveErrors(ReceiptMessageId);
		}

		private bool IsPostToFile()
		{
			return !StringUtil.IsNullOrEmpty(postToFile);
		}

		/// <summary>
		/// Puts the builder's content type into extra request headers, builds the POST header text
		/// and lets the builder parse the MIME content type from it. The body is either streamed
		/// straight from the builder or written whole into a temp-backed buffer first. Any failure
		/// is logged with the transferred headers and data and rethrown as error 1212; the temp
		/// buffer is discarded on every path.
		/// </summary>
		private void PostMessage(WsSecurityMessageBuilder builder)
		{
			TextBuffer headerBuffer = new TextBuffer();
			TempBackedBuffer buffer = null;
			try
			{
				builder.WriteContentType(headerBuffer);
				SetOtherHeaders(headerBuffer.GetText());

				messageHeaders = BuildRequestHeaderText("POST");
				builder.ParseMimeContentType(messageHeaders);
				StreamHelper stream = null;
				if (UseDirectStream())
				{
					stream = builder.CreateOutputStream();
				}
				else
				{
					// Buffered path: the full MIME message is written, then the buffer is rewound
					// so the read stream starts at the first byte.
					buffer = new TempBackedBuffer(TempPath, "");
					builder.SetDestinationStream(buffer.OpenWriteStream());
					builder.WriteMimeMessage();
					buffer.Rewind();
					stream = buffer.OpenReadStream();
				}


				if (!IsPostToFile())
				{
					SetPostDataStream(stream);
				}
				else
				{
					// File mode: request headers and body go to postToFile, with includeHeaders
					// deciding whether the headers are written.
					Hl7Utilities.WriteBytesToFile(BuildRequestHeaders("POST"), includeHeaders, stream, GetPostData(), postToFile);
				}

				// With ReplyMode 1 the root SOAP text is saved as receipt info before the message
				// is sent.
				if (ReplyMode == 1)
				{
					SaveReceiptInfo(builder.GetRootSoapText());
				}
				if (!IsPostToFile())
				{
					Post(GetUrl());
				}
			}
			catch (System.Exception ex)
			{
				String error = "Unable to post request: " + EngineException.GetMessage(ex);
				LogMessage(0, error);
				LogMessage(0, GetTransferredHeaders());
				LogMessage(0, StringUtil.GetString(GetTransferredData()));
				throw new EngineException(1212, error);
			}
			finally
			{
				if (buffer != null)
				{
					buffer.Discard();
				}
			}
		}



		/// <summary>
		/// Each option handled here returns its current value when queried, or stores the new value
		/// and returns an empty string; unknown options go to the base class. The MessageHeaders
		/// branch matches queries only, so a set of it falls through to the later branches.
		/// </summary>
		protected internal override string ApplyProperty(ConfigItem option)
		{
			if (option.Is("AuthScheme"))
			{
				if (option.IsQuery())
				{
					return GetAuthScheme()+"";
				}
				SetAuthScheme(option.GetInt());
			}
			else if (option.Is("User"))
			{
				if (option.IsQuery())
				{
					return GetUser()+"";
				}
				SetUser(option.GetValue());
			}
			else if (option.Is("Password"))
			{
				if (option.IsQuery())
				{
					return GetPassword()+"";
				}
				SetPassword(option.GetValue());
			}
			else if (option.Is("PostToFile"))
			{
				if (option.IsQuery())
				{
					return postToFile;
				}
				postToFile = option.GetValue();
			}
			else if (option.Is("IncludeHeaders"))
			{
				if (option.IsQuery())
				{
					if (!includeHeaders)
					{
						return "False";
					}
					return "True";
				}
				includeHeaders = option.GetBool();
			}
			else if (option.Is("MessageHeaders") && option.IsQuery())
			{
				return messageHeaders;
			}
			else if (option.Is(MessageOptionName))
			{
				if (option.IsQuery())
				{
					return message;
				}
				message = option.GetValue();
			}
			else if (option.Is("ResponseFile"))
			{
				if (option.IsQuery())
				{
					return responseFile;
				}
				StreamHelper stream = null;
				// Setting ResponseFile processes a saved response as if it had just been received.
				// If no message text is set, the leading lines up to the first empty line are
				// joined with CrLf as headers, and the rest of the stream becomes the input stream
				// for ProcessResponse.
				responseFile = option.GetValue();
				try
				{
					stream = new FileInputStream(responseFile);
					if (StringUtil.IsNullOrEmpty(message))
					{
						message = "";
						do
						{
							String line = EbmsEdiComponent.ReadLine(stream);
							// An empty line ends the header block; the loop also stops once the
							// stream reports no bytes available.
							if (line.Length <= 0)
							{
								break;
							}
							message = message + line + CrLf;
						} while (stream.Available() > 0);
					}
					SetTextData(message);
					InputStream = stream;
					ProcessResponse();
					return "";
				}
				catch (System.Exception ex)
				{
					// Any failure is wrapped in an EngineException; the finally block closes the
					// stream and ignores an IOException from Close.
					throw new EngineException(ex);
				}
				finally
				{
					if (stream != null)
					{
						try
						{
							stream.Close();
						}
						catch (System.IO.IOException)
						{
						}
					}
				}
			}
			else
			{
				return base.ApplyProperty(option);
			}
			return "";
		}

		protected internal override void ResetReceiveState()
		{
			base.ResetReceiveState();
		}

		protected internal override void ResetState()
		{
			base.ResetState();
		}



		/// <summary>
		/// Writes to the base log first, then passes the line to the owner.
		/// </summary>
		public override void WriteLogLine(String logType, String text)
		{
			base.WriteLogLine(logType, text);
			if (events != null)
			{
				events.FireLog(logType, text);
			}
		}

		/// <summary>
		/// The owner is notified before the base handler runs.
		/// </summary>
		public override void OnEncryptionCredentialNeeded(String issuer, String serialNumber, String subjectKeyId, String algorithm)
		{
			if (events != null)
			{
				events.FireRecipientInfo(issuer, serialNumber, subjectKeyId, algorithm);
			}
			base.OnEncryptionCredentialNeeded(issuer, serialNumber, subjectKeyId, algorithm);
		}

		public override void OnVerificationCredentialNeeded(String issuer, String serialNumber, String subjectKeyId, byte[] certEncoded)
		{
			if (events != null)
			{
				events.FireSignerCertInfo(issuer, serialNumber, subjectKeyId, certEncoded);
			}
			base.OnVerificationCredentialNeeded(issuer, serialNumber, subjectKeyId, certEncoded);
		}

		/// <summary>
		/// Connection and transfer events go only to the owner; the base class is not called.
		/// </summary>
		public override void OnConnected(int statusCode, String description)
		{
			if (events != null)
			{
				events.FireConnected(statusCode, description);
			}
		}

		public override void OnDisconnected(int statusCode, String description)
		{
			if (events != null)
			{
				events.FireDisconnected(statusCode, description);
			}
		}

		public override void OnEndTransfer(int direction)
		{
			if (events != null)
			{
				events.FireEndTransfer(direction);
			}
		}

		public override void OnError(int errorCode, String description)
		{
			if (events != null)
			{
				events.FireError(errorCode, description);
			}
		}

		public override void OnHeader(String field, String value)
		{
			if (events != null)
			{
				events.FireHeader(field, value);
			}
		}

		public override void OnSetCookie(String name, String value, String expires, String domain, String path, bool secure)
		{
			if (events != null)
			{
				events.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}

		public override void OnStartTransfer(int direction)
		{
			if (events != null)
			{
				events.FireStartTransfer(direction);
			}
		}

		public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (events != null)
			{
				events.FireTransfer(direction, bytesTransferred, percentDone, text);
			}
		}
	}
}
