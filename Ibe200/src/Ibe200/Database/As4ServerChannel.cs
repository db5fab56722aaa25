/*
 * Serves the AS4 exchange as a server: it reads an incoming request from a file, a set stream or
 * the current HTTP context, parses it, and writes either a plain 200 OK or a full SOAP/MIME
 * response. Output goes to a file when responseToFile is set, else into the responseHeaders and
 * responseBody fields when responseToString is set, else to the HTTP response. ReceiveState orders
 * the steps: ReadRequest returns early once it is 1 or more, VerifyReceipt reads and parses when
 * it is below 2, and SendAck does nothing once it is 4 and sets it to 4. Callbacks are passed to
 * the owner when it implements ICertEvents.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Core;
using HttpWrappers;

namespace Ibe200.Database
{
	internal class As4ServerChannel : EbmsEdiComponent
	{
		private bool responseToString;
		private bool updateOriginalSoapMessage;
		private bool closeResponse; // true means close the response when posting, defaults to false
		private ICertEvents events;
		private bool usePrintWriter = true;
		private String responseToFile = ""; // String containing file to store response in
		private String responseHeaders = ""; // save headers of response into this variable
		private String responseBody = ""; // save body (file data) of response into this variable
		private String requestFile = ""; // The field to store the inputfilename
		/// <summary>
		/// Taken from HttpEnvironment.Current at construction and replaced by SetHttpContext; every
		/// use falls back to HttpEnvironment.Current when it is null.
		/// </summary>
		private HttpEnvironment httpEnvironment = HttpEnvironment.Current;

		public As4ServerChannel(Object owner, Object context)
			: base("AS4Server", owner, context)
		{
			if (owner is ICertEvents)
			{
				events = (ICertEvents)owner;
			}
		}

		public void ReadRequest()
		{
			// A request that has already been read is not read again, so calling ReadAndFinish
			// after ReadRequest does not consume the stream twice.
			if (ReceiveState >= 1)
			{
				return;
			}

			ReportTransportStatus();

			LogMessage(1, "Reading request.");

			// Marks whether the stream came from RequestFile; below it decides whether headers are
			// read from the stream or taken from the HTTP request.
			ownsInputStream = false;
			if (!StringUtil.IsNullOrEmpty(requestFile))
			{
				try
				{
					InputStream = new FileInputStream(requestFile);
					ownsInputStream = true;
				}
				catch (System.IO.IOException ex)
				{
					throw new EngineException(751, EngineException.GetMessage(ex));
				}
			}

			// A stream set through SetRequestStream or RequestFile is kept; the HTTP body is used
			// only when none is set.
			if (InputStream == null)
			{
				LogMessage(2, "Getting request stream from HTTP context.");
				HttpEnvironment environment = httpEnvironment;
				if (environment == null)
				{
					environment = HttpEnvironment.Current;
				}
				if (environment == null)
				{
					throw new EngineException(704, "There is not a current HTTP Context.");
				}
				HttpRequestData request = environment.Request;
				if (request == null)
				{
					throw new EngineException(704, "There is no valid HTTP session from which to read a request.");
				}
				LogMessage(1, "IP: " + request.RemoteAddress);
				try
				{
					InputStream = StreamHelper.Wrap(request.Body);
				}
				catch (System.Exception ex)
				{
					throw new EngineException(ex, 703, EngineException.GetMessage(ex));
				}
			}

			// Headers are loaded only when none were given through SetHeaders or SetRequestText.
			if (TextData.Size() <= 0)
			{
				if (ownsInputStream)
				{
					// For a file, headers are the leading lines up to the first empty line, joined
					// with CrLf, and the stream is left at the body.
					StringBuilder builder = new StringBuilder();
					try
					{
						do
						{
							String line = EbmsEdiComponent.ReadLine(InputStream);
							if (line.Length <= 0)
							{
								break;
							}
							builder.Append(line).Append(CrLf);
						} while (InputStream.Available() > 0);
					}
					catch (Exception ex)
					{
						throw new EngineException(ex);
					}
					SetRequestText(builder.ToString());
				}
				else
				{
					try
					{
						LogMessage(2, "Reading request headers from HTTP context.");
						HttpEnvironment environment = httpEnvironment;
						if (environment == null)
						{
							environment = HttpEnvironment.Current;
						}
						if (environment == null)
						{
							throw new EngineException(704, "There is not a current HTTP Context.");
						}
						// Each HTTP request header becomes one key/value entry in TextData.
						NameValueCollection headers = environment.Request.Headers;
						foreach (String key in headers.AllKeys)
						{
							string value = headers.Get(key);
							TextData.Add(new KeyValueText(key, value));
						}
					}
					catch (System.Exception ex)
					{
						throw new EngineException(ex, 703, EngineException.GetMessage(ex));
					}
				}
			}

			// Parses the body using the headers now held in TextData.
			ReadSoapResponse();
			LogMessage(1, "Finished reading request.");
		}

		public void SendAck()
		{
			if (ReceiveState >= 4)
			{
				LogMessage(2, "Request was already acknowledged, no Ack will be sent.");
				return;
			}
			// With ReplyMode 0 nothing is written here; in that mode BuildAndSendResponse adds a
			// non-empty receipt's qualifier and code to the full response.
			if (ReplyMode == 0)
			{
				return;
			}
			if (ReplyMode == 2)
			{
				LogMessage(1, "200 OK returned to client (no receipt requested).");
			}
			else if (ReplyMode == 1)
			{
				LogMessage(1, "200 OK returned to client.\r\nAsynchronous receipt to sender requested.");
			}
			try
			{
				WriteOkResponse();
			}
			finally
			{
				// Runs even if writing fails, so a second SendAck returns early and transport
				// suppression is lifted.
				ReceiveState = 4;
				Transport.SetSuppressed(false);
			}
		}

		public void VerifyReceipt()
		{
			if (ReceiveState < 2)
			{
				ReadAndFinish();
			}
			ValidateReceipt(SignalResponse);
		}
		public void SetRequestStream(StreamHelper stream)
		{
			InputStream = stream;
		}
		public ObjectList GetHeaders()
		{
			return TextData;
		}

		public void SetHeaders(ObjectList headers)
		{
			TextData = headers;
		}

		/// <summary>
		/// Same pattern as the base: a query returns the current value, a set stores it and returns
		/// an empty string, and unknown options go to the base class. Several names here start with
		/// a lowercase letter and are matched as written.
		/// </summary>
		protected internal override String ApplyProperty(ConfigItem option)
		{
			if (option.Is("UsePrintWriter"))
			{
				if (option.IsQuery())
				{
					return usePrintWriter + "";
				}
				usePrintWriter = option.GetBool();
			}
			else if (option.Is("responseToFile"))
			{
				if (option.IsQuery())
				{
					return responseToFile+"";
				}
				responseToFile = option.GetValue();
			}
			else if (option.Is("responseToString"))
			{
				if (option.IsQuery())
				{
					return responseToString+"";
				}
				responseToString = option.GetBool();
				// Turning it on also sets content transfer encoding 2; that value makes the HTTP
				// path of WriteResponse write chunks as text.
				if (responseToString)
				{
					SetContentTransferEncoding(2);
				}
			}
			else if (option.Is("responseHeaders"))
			{
				if (option.IsQuery())
				{
					return responseHeaders+"";
				}
				responseHeaders = option.GetValue();
			}
			else if (option.Is("responseBody"))
			{
				if (option.IsQuery())
				{
					return responseBody+"";
				}
				responseBody = option.GetValue();
			}
			else if (option.Is("RequestFile"))
			{
				if (option.IsQuery())
				{
					return requestFile+"";
				}
				requestFile = option.GetValue();
			}
			else if (option.Is("updateOriginalSoapMessage"))
			{
				if (option.IsQuery())
				{
					return updateOriginalSoapMessage+"";
				}
				updateOriginalSoapMessage = option.GetBool();
			}
			else
			{
				return base.ApplyProperty(option);
			}
			return "";
		}

		private void BuildAndSendResponse()
		{
			OriginalMessageId = ""; //invalidate any previous message string
			// Captured before the reset below, since it decides whether an empty-partition error
			// is added.
			bool wasReceived = ReceiveState == 2;
			ReceiveState = 0;
			bool hasPayload = false;
			// A payload counts as present when any attachment in PartInfos is dirty.
			if (PartInfos != null)
			{
				for (int i = 0; i < PartInfos.Size(); i++)
				{
					if (((MimeAttachment2)PartInfos.Get(i)).IsDirty())
					{
						hasPayload = true;
						break;
					}
				}
			}
			// Only bit 0 of the message flags is tested: flags 3 give 1 & 3 = 1 and the EBMS:0006
			// error is added, flags 2 give 0 and none is added.
			if (wasReceived && !hasPayload &&
			    (1 == (1 & GetMessageFlags())))
			{
				ErrorInfo error = new ErrorInfo("EBMS:0006", 0, "The MPC " + Mpc + " is empty!", "EmptyMessagePartitionChannel");
				error.SetDetail(GetPullMessageId());
				Errors.Add(error);
			}
			String when = "";
			String why = "";
			if (ReplyMode == 0 && ReceiptMessage != null && !ReceiptMessage.IsEmpty())
			{
				when = ReceiptMessage.GetQualifier();
				why = ReceiptMessage.GetCode();
			}
			WsSecurityMessageBuilder builder = BuildSoapRequest(UserMessageId, when, why, false, hasPayload);
			TempBackedBuffer buffer = null;
			try
			{
				TextBuffer headerBuffer = new TextBuffer();
				builder.WriteContentType(headerBuffer);
				buffer = new TempBackedBuffer(TempPath, "");
				builder.SetDestinationStream(buffer.OpenWriteStream());
				// The whole message is buffered so WriteResponse can send an exact Content-Length.
				builder.WriteMimeMessage();
				buffer.Rewind();
				if (ReplyMode == 1)
				{
					SaveReceiptInfo(builder.GetRootSoapText());
				}
				WriteResponse(headerBuffer.ToString(), buffer);
				// The original SOAP message is updated only after the response was written without
				// error.
				if (updateOriginalSoapMessage)
				{
					SetOriginalSoapMessage(builder.GetRootSoapText());
				}
				return;
			}
			catch (System.Exception ex)
			{
				String error = "Could not send response: " + EngineException.GetMessage(ex);
				LogMessage(0, error);
				// Every failure is rethrown as error 1206; the finally block resets the builder
				// and discards the buffer on all paths.
				throw new EngineException(1206, error);
			}
			finally
			{
				if (builder != null)
				{
					builder.ResetState();
				}
				if (buffer != null)
				{
					buffer.Discard();
				}
			}
		}

		protected internal override void ResetReceiveState()
		{
			base.ResetReceiveState();
			// Also clears the pull message id and timestamp, which the base reset does not touch.
			PullMessageId = "";
			PullTimestamp = "";
		}




		public override void WriteLogLine(String logType, String text)
		{
			base.WriteLogLine(logType, text);
			if (events != null)
			{
				events.FireLog(logType, text);
			}
		}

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

		public override void OnError(int errorCode, String description)
		{
			if (events != null)
			{
				events.FireError(errorCode, description);
			}
		}

		public override void OnMessageStatus(String tokenType, String[] values, String user, bool[] accept)
		{
			if (events != null)
			{
				// The accept array is passed through, so values the owner writes into it are seen
				// by the caller.
				events.FireTokenAuthentication(tokenType, values, user, accept);
			}
		}

		public void SetHttpContext(Object context)
		{
			// A null or non-HttpContext argument is ignored and the previous environment stays.
			if (context != null && context is Microsoft.AspNetCore.Http.HttpContext)
			{
				httpEnvironment = new HttpEnvironment((Microsoft.AspNetCore.Http.HttpContext)context);
			}
		}

		public String GetRawText()
		{
			return GetTextData();
		}

		public void SetRequestText(String text)
		{
			SetTextData(text);
		}

		public void SendResponse()
		{
			try
			{
				BuildAndSendResponse();
			}
			finally
			{
				// Transport suppression is lifted even when building or writing the response
				// fails.
				Transport.SetSuppressed(false);
			}
		}

		/// <summary>
		/// Sends headers and body to the first destination that applies: file, then string fields,
		/// then the HTTP response. On the HTTP path the header text is parsed and unfolded, each
		/// header added, Content-Length taken from the buffer, and the body copied in 4096-byte
		/// chunks. Errors there are logged and rethrown after the catch, an EngineException as is
		/// and others as error 771.
		/// </summary>
		protected internal void WriteResponse(String headers, TempBackedBuffer body)
		{
			EngineException failure = null;
			if (!StringUtil.IsNullOrEmpty(responseToFile))
			{
				ByteBuffer bytes = new ByteBuffer();
				try
				{
					body.CopyTo(bytes);
					Hl7Utilities.WriteHttpContent(headers, bytes.ToArray(), responseToFile);
				}
				catch (System.Exception ex)
				{
					throw new EngineException(ex);
				}
				return;
			}
			if (responseToString) // save into private variables
			{
				this.responseHeaders = headers;
				ByteBuffer bytes = new ByteBuffer();
				try
				{
					body.CopyTo(bytes);
					responseBody = StringUtil.GetString(bytes.ToArray());
				}
				catch (System.Exception ex)
				{
					throw new EngineException(ex);
				}
				return;
			}
			HttpEnvironment environment = httpEnvironment;
			if (environment == null)
			{
				environment = HttpEnvironment.Current;
			}
			if (environment == null)
			{
				throw new EngineException(721, "There is no HTTP environment in which to send a response.");
			}
			HttpResponse response = environment.Response;
			if (response == null)
			{
				throw new EngineException(721, "There is no HTTP session in which to send a response.");
			}
			try
			{
				HeaderEncoder2 parser = new HeaderEncoder2();
				parser.SetText(headers); parser.Parse();
				parser.Unfold();
				for (int i = 0; i < parser.GetCount(); i++)
				{
					response.AddHeader(parser.GetName(i), parser.GetValue(i));
				}
				response.AddHeader("Content-Length", body.Length() + "");
				Stream input = StreamHelper.ToStream(body.OpenReadStream());

				byte[] buffer = new byte[4096];
				try
				{
					while (true)
					{
						int read = input.Read(buffer, 0, buffer.Length);
						if (read <= 0)
						{
							break;
						}
						// With encoding 2 each chunk is converted to a string and written as text;
						// otherwise the raw bytes are written.
						if (GetContentTransferEncoding() == 2)
						{
							response.WriteText(StringUtil.GetString(buffer, 0, read));
						}
						else
						{
							response.Body.Write(buffer, 0, read);
						}
					}
				}
				finally
				{
					if (input != null)
					{
						input.Close();
					}
				}

				response.Flush();
				try
				{
					// Closes the response only when closeResponse is set, else flushes through the
					// environment's flusher if present; failures here are only logged.
					if (closeResponse)
					{
						response.Close();
					}
					else if (environment.Flusher != null)
					{
						environment.Flusher.Flush();
					}
				}
				catch (System.Exception ex)
				{
					LogMessage(0, "Error in closing response: " + ex.Message);
				}
			}
			catch (System.Exception ex)
			{
				LogMessage(0, EngineException.GetMessage(ex));
				if (ex is EngineException)
				{
					failure = (EngineException)ex;
				}
				else
				{
					String msg = "Cannot send response: " + EngineException.GetMessage(ex);
					failure = new EngineException(ex, 771, msg);
				}
			}

			if (failure != null)
			{
				throw failure;
			}
		}

		/// <summary>
		/// Writes a fixed "200 OK" body using the same destination order as WriteResponse; the file
		/// form has no headers.
		/// </summary>
		protected internal void WriteOkResponse()
		{
			bool toFile = !StringUtil.IsNullOrEmpty(responseToFile);
			String okText = "200 OK";
			if (toFile)
			{
				Hl7Utilities.WriteHttpContent("", StringUtil.GetBytes(okText), responseToFile);
				return;
			}
			if (responseToString) // save into private variables
			{
				// For the six-character body this gives "Content-Length: 6".
				this.responseHeaders = "Content-Length: " + okText.Length;
				responseBody = okText;
				return;
			}
			HttpEnvironment environment = httpEnvironment;
			if (environment == null)
			{
				environment = HttpEnvironment.Current;
			}
			if (environment == null)
			{
				throw new EngineException(721, "There is no HTTP environment in which to send a response.");
			}
			HttpResponse response = environment.Response;
			if (response == null)
			{
				throw new EngineException(721, "There is no HTTP session in which to send a response.");
			}
			try
			{
				response.StatusCode = 200;
				// With UseStatusCodeOnly only status 200 and a zero Content-Length are sent, with
				// no body.
				if (!UseStatusCodeOnly)
				{
					response.AddHeader("Content-Length", okText.Length.ToString());
					response.WriteText(okText);
				}
				else
				{
					response.AddHeader("Content-Length", "0");
				}
				response.Flush();
				try
				{
					if (closeResponse)
					{
						response.Close();
					}
					else if (environment.Flusher != null)
					{
						environment.Flusher.Flush();
					}
				}
				catch (Exception ex)
				{
					// it is permissible (although not desirable) for this to fail at this point
					LogMessage(0, "Error in closing response: " + ex.Message);
				}
			}
			catch (Exception ex)
			{
				throw new EngineException(771, EngineException.GetMessage(ex));
			}
		}

		/// <summary>
		/// ReadRequest may return early when a request was already read, but ParseRequest runs on
		/// every call.
		/// </summary>
		public void ReadAndFinish()
		{
			ReadRequest();
			ParseRequest();
		}
	}
}
