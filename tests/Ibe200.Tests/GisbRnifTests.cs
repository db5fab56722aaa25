using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	/// <summary>
	/// A web host on 127.0.0.1: an HttpListener that turns each request into an ASP.NET Core
	/// HttpContext (DefaultHttpContext), hands it to a receiver component and sends back what the
	/// receiver wrote to the context's response.
	/// </summary>
	public sealed class ReceiverHost : LoopbackHost
	{
		/// <summary>
		/// Runs once per request, on the listener's thread; it has to write its answer to the
		/// context's response, because that response is all the host sends back.
		/// </summary>
		private readonly Action<HttpContext> handle;

		public ReceiverHost(Action<HttpContext> handle) : base("/edi/")
		{
			this.handle = handle;
		}

		protected override void Handle(HttpListenerContext context)
		{
			// A fresh context per request, so no header, body or status carries over from one
			// request to the next.
			DefaultHttpContext web = new DefaultHttpContext();
			foreach (string name in context.Request.Headers.AllKeys)
			{
				// The listener's collection joins a repeated header into one comma-separated
				// value, so each name is set once here.
				web.Request.Headers[name] = context.Request.Headers[name];
			}
			// The whole request body is buffered before the receiver runs, so it reads a complete,
			// rewindable stream.
			MemoryStream body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			// Rewinds after the copy; otherwise the receiver would start reading at the end and
			// see an empty body.
			body.Position = 0;
			web.Request.Method = context.Request.HttpMethod;
			web.Request.Body = body;
			MemoryStream answer = new MemoryStream();
			// Buffers the answer so its length is known before anything is sent.
			web.Response.Body = answer;
			handle(web);
			// The context's status starts at 200, so a receiver that never sets one still answers
			// OK.
			context.Response.StatusCode = web.Response.StatusCode;
			foreach (var header in web.Response.Headers)
			{
				// Content-Type goes through the listener's property rather than being added to the
				// header collection.
				if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
				{
					context.Response.ContentType = header.Value;
				}
				else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
				{
					context.Response.Headers.Add(header.Key, header.Value);
				}
			}
			// Status and headers are all set before the first write, because the listener sends
			// them with the first body bytes.
			context.Response.ContentLength64 = answer.Length;
			answer.WriteTo(context.Response.OutputStream);
		}
	}

	public class GisbRnifTests
	{
		private const string PurchaseOrder = "<Pip3A4PurchaseOrderRequest><PurchaseOrder><comment>RNIF test order</comment></PurchaseOrder></Pip3A4PurchaseOrderRequest>";

		/// <summary>An RNIF 2.0 business message: preamble, delivery header, service header, service content, one attachment.</summary>
		internal static string RnifMessage(string usage)
		{
			string preamble = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n<Preamble>\r\n  <standardName>\r\n    <GlobalAdministeringAuthorityCode>RosettaNet</GlobalAdministeringAuthorityCode>\r\n  </standardName>\r\n  <standardVersion>\r\n    <VersionIdentifier>V02.00</VersionIdentifier>\r\n  </standardVersion>\r\n</Preamble>";
			string delivery = "<DeliveryHeader>\r\n  <isSecureTransportRequired><AffirmationIndicator>No</AffirmationIndicator></isSecureTransportRequired>\r\n" +
				"  <messageDateTime><DateTimeStamp>20200101T120000.000Z</DateTimeStamp></messageDateTime>\r\n" +
				"  <messageReceiverIdentification><PartnerIdentification><domain><FreeFormText>DUNS</FreeFormText></domain><GlobalBusinessIdentifier>987654321</GlobalBusinessIdentifier></PartnerIdentification></messageReceiverIdentification>\r\n" +
				"  <messageSenderIdentification><PartnerIdentification><domain><FreeFormText>DUNS</FreeFormText></domain><GlobalBusinessIdentifier>123456789</GlobalBusinessIdentifier><locationID><Value>Prague</Value></locationID></PartnerIdentification></messageSenderIdentification>\r\n" +
				"  <messageTrackingID><InstanceIdentifier>MSG-1</InstanceIdentifier></messageTrackingID>\r\n</DeliveryHeader>";
			string service = "<ServiceHeader>\r\n <ProcessControl>\r\n  <ActivityControl>\r\n   <BusinessActivityIdentifier>Request Purchase Order</BusinessActivityIdentifier>\r\n" +
				"   <MessageControl>\r\n    <fromRole><GlobalPartnerRoleClassificationCode>Buyer</GlobalPartnerRoleClassificationCode></fromRole>\r\n" +
				"    <fromService><GlobalBusinessServiceCode>Buyer Service</GlobalBusinessServiceCode></fromService>\r\n" +
				"    <Manifest><numberOfAttachments><CountableAmount>1</CountableAmount></numberOfAttachments><Attachment><description><FreeFormText>terms</FreeFormText></description>" +
				"<GlobalMimeTypeQualifierCode>text/plain</GlobalMimeTypeQualifierCode><UniversalResourceIdentifier>terms@example</UniversalResourceIdentifier></Attachment></Manifest>\r\n" +
				"    <ActionIdentity><GlobalBusinessActionCode>Purchase Order Request Action</GlobalBusinessActionCode><messageStandard><StandardName><GlobalAdministeringAuthorityCode>RosettaNet</GlobalAdministeringAuthorityCode></StandardName></messageStandard><standardVersion><VersionIdentifier>V02.00</VersionIdentifier></standardVersion></ActionIdentity>\r\n" +
				"    <toRole><GlobalPartnerRoleClassificationCode>Seller</GlobalPartnerRoleClassificationCode></toRole>\r\n" +
				"    <toService><GlobalBusinessServiceCode>Seller Service</GlobalBusinessServiceCode></toService>\r\n   </MessageControl>\r\n  </ActivityControl>\r\n" +
				"  <GlobalUsageCode>" + usage + "</GlobalUsageCode>\r\n  <pipCode><GlobalProcessIndicatorCode>3A4</GlobalProcessIndicatorCode></pipCode>\r\n" +
				"  <pipInstanceId><InstanceIdentifier>PIP-42</InstanceIdentifier></pipInstanceId>\r\n  <pipVersion><VersionIdentifier>V02.02</VersionIdentifier></pipVersion>\r\n </ProcessControl>\r\n</ServiceHeader>";
			// An outer multipart whose single part is a multipart/related with five parts. The
			// boundaries "outer" and "inner" must match the request Content-Type and the inner
			// part's own header. The last part's Content-ID matches the manifest's
			// UniversalResourceIdentifier, so it is read as the one attachment.
			return "--outer\r\nContent-Type: multipart/related; type=\"application/xml\"; boundary=\"inner\"\r\n\r\n" +
				"--inner\r\nContent-Type: application/XML\r\nContent-Location: RN-Preamble\r\nContent-ID: <preamble@example>\r\n\r\n" + preamble + "\r\n" +
				"--inner\r\nContent-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\nContent-ID: <delivery@example>\r\n\r\n" + delivery + "\r\n" +
				"--inner\r\nContent-Type: application/XML\r\nContent-Location: RN-Service-Header\r\nContent-ID: <service@example>\r\n\r\n" + service + "\r\n" +
				"--inner\r\nContent-Type: application/XML; charset=utf-8\r\nContent-Location: RN-Service-Content\r\nContent-ID: <content@example>\r\n\r\n" + PurchaseOrder + "\r\n" +
				"--inner\r\nContent-Type: text/plain\r\nContent-ID: <terms@example>\r\n\r\nNet 30 days.\r\n" +
				"--inner--\r\n\r\n--outer--\r\n";
		}

		private static HttpWebResponse PostRnif(string url, string body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			// The boundary must match the "--outer" lines of the message body.
			request.ContentType = "multipart/related; boundary=\"outer\"; type=\"multipart/related\"";
			request.Headers.Add("x-RN-Version", "RosettaNet/V02.00");
			// Asks for a synchronous answer, so the signal comes back in this same HTTP response,
			// where the test reads it.
			request.Headers.Add("x-RN-Response-Type", "sync");
			// The message is all ASCII, so its UTF-8 byte count equals its character count.
			byte[] data = Encoding.UTF8.GetBytes(body);
			// Set before the request stream is opened; the request cannot take a length once
			// writing has begun.
			request.ContentLength = data.Length;
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(data, 0, data.Length);
			}
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				return (HttpWebResponse)ex.Response;
			}
		}

		[Fact]
		public void RnifMessageIsReadAndAnsweredWithASignal()
		{
			string pipCode = null, pipInstance = null, fromRole = null, senderId = null, content = null, attachment = null;
			// Starts at a value other than the expected gucTest, so the assertion fails if the
			// handler never ran.
			RnifreceiverGlobalUsageCodes usage = RnifreceiverGlobalUsageCodes.gucProduction;
			using (ReceiverHost host = new ReceiverHost(context =>
			{
				Rnifreceiver receiver = new Rnifreceiver(context);
				// Reads the request from the context; ParseRequest works on what this has read, so
				// the order matters.
				receiver.ReadRequest();
				receiver.ParseRequest();
				pipCode = receiver.PIPCode;
				pipInstance = receiver.PIPInstanceId;
				fromRole = receiver.FromRole;
				senderId = receiver.MessageSenderId;
				usage = receiver.GlobalUsageCode;
				content = receiver.ServiceContent;
				// Null unless there is exactly one attachment, so a missing or extra attachment
				// fails the assertion.
				attachment = receiver.Attachments.Count == 1 ? receiver.Attachments[0].Description + ":" + Encoding.ASCII.GetString(receiver.Attachments[0].Data) : null;
				// The answer: a receipt signal from the seller back to the buyer.
				receiver.MessageSenderId = "987654321";
				receiver.MessageReceiverId = "123456789";
				receiver.FromRole = "Seller";
				receiver.ToRole = "Buyer";
				receiver.ActionMessage = false;
				receiver.SignalMessage = true;
				receiver.SignalCode = "Receipt Acknowledgment";
				receiver.SignalVersion = "V02.00";
				receiver.ServiceContent = "<ReceiptAcknowledgment/>";
				// Without this, the request's "terms" attachment would go back out with the
				// signal.
				receiver.Attachments.Clear();
				// Writes to the context's response, which the host copies into the HTTP reply.
				receiver.SendResponse();
			}))
			{
				HttpWebResponse response = PostRnif(host.Url, RnifMessage("Test"));
				Assert.Null(host.LastError);
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal("3A4", pipCode);
				Assert.Equal("PIP-42", pipInstance);
				Assert.Equal("Buyer", fromRole);
				Assert.Equal("123456789", senderId);
				Assert.Equal(RnifreceiverGlobalUsageCodes.gucTest, usage);
				Assert.Equal(PurchaseOrder, content);
				Assert.Equal("terms:Net 30 days.", attachment);

				// The answer is an RNIF 2.0 message itself: another receiver reads it.
				MemoryStream answer = new MemoryStream();
				response.GetResponseStream().CopyTo(answer);
				Rnifreceiver reader = new Rnifreceiver();
				// This reader has no HTTP context, so the headers are rebuilt as text. The
				// Content-Type carries the boundary that is needed to split the body.
				reader.RequestHeadersString = "Content-Type: " + response.ContentType + "\r\nx-RN-Version: RosettaNet/V02.00\r\nx-RN-Response-Type: sync\r\n";
				reader.RequestB = answer.ToArray();
				// Headers are parsed before the body, because the body's layout depends on them.
				reader.ParseHeaders();
				reader.ParseRequest();
				Assert.True(reader.SignalMessage);
				Assert.False(reader.ActionMessage);
				Assert.Equal("Receipt Acknowledgment", reader.SignalCode);
				Assert.Equal("Seller", reader.FromRole);
				Assert.Equal("PIP-42", reader.PIPInstanceId);
				Assert.Equal("<ReceiptAcknowledgment/>", reader.ServiceContent);
				// The signal carries the swapped ids, so the sender is now the seller.
				Assert.Equal("987654321", reader.MessageSenderId);
			}
		}

		/// <summary>
		/// An RNIF 1.1 object (version word, content length, MIME text, signature length): the
		/// version comes from the agent content type, the fields from the 1.1 preamble and service
		/// header; a reply is refused for 1.1.
		/// </summary>
		[Fact]
		public void Rnif11ObjectIsReadAndItsReplyRefused()
		{
			string preamble = "<Preamble><DateTimeStamp>20200101T120000.000Z</DateTimeStamp><GlobalAdministeringAuthorityCode>RosettaNet</GlobalAdministeringAuthorityCode>" +
				"<GlobalUsageCode>Production</GlobalUsageCode><VersionIdentifier>1.1</VersionIdentifier></Preamble>";
			string service = "<ServiceHeader><ProcessControl><ProcessIdentity><GlobalProcessIndicatorCode>3A4</GlobalProcessIndicatorCode><InstanceIdentifier>PIP-11</InstanceIdentifier>" +
				"<VersionIdentifier>1.1</VersionIdentifier><GlobalProcessCode>Manage Purchase Order</GlobalProcessCode></ProcessIdentity><TransactionControl><TransactionIdentity>" +
				"<GlobalTransactionCode>Request Purchase Order</GlobalTransactionCode><InstanceIdentifier>TX-7</InstanceIdentifier></TransactionIdentity><ActionControl><ActionIdentity>" +
				"<GlobalBusinessActionCode>Purchase Order Request Action</GlobalBusinessActionCode><InstanceIdentifier>MSG-11</InstanceIdentifier></ActionIdentity></ActionControl>" +
				"<PartnerRoleRoute><fromRole><PartnerRoleDescription><GlobalPartnerRoleClassificationCode>Buyer</GlobalPartnerRoleClassificationCode><PartnerDescription>" +
				"<GlobalPartnerClassificationCode>End User</GlobalPartnerClassificationCode><BusinessDescription><GlobalBusinessIdentifier>123456789</GlobalBusinessIdentifier></BusinessDescription>" +
				"</PartnerDescription></PartnerRoleDescription></fromRole><toRole><PartnerRoleDescription><GlobalPartnerRoleClassificationCode>Seller</GlobalPartnerRoleClassificationCode>" +
				"</PartnerRoleDescription></toRole></PartnerRoleRoute></TransactionControl></ProcessControl></ServiceHeader>";
			string mime = "MIME-Version: 1.0\r\nContent-Type: Multipart/Related; boundary=\"part\"; type=\"Application/x-RosettaNet\"\r\n\r\n" +
				"--part\r\nContent-Type: Application/XML; RNSubType=\"preamble-header\"\r\n\r\n" + preamble + "\r\n" +
				"--part\r\nContent-Type: Application/XML; RNSubType=\"service-header\"\r\n\r\n" + service + "\r\n" +
				"--part\r\nContent-Type: Application/XML; RNSubType=\"service-content\"\r\n\r\n" + PurchaseOrder + "\r\n--part--\r\n";
			byte[] text = Encoding.ASCII.GetBytes(mime);
			MemoryStream rnifObject = new MemoryStream();
			// The version word.
			rnifObject.Write(new byte[] { 0, 1, 1, 0 }, 0, 4);
			// The MIME length is written big-endian in four bytes, but only the low 16 bits are
			// filled, so the text must stay under 65536 bytes. For example, 1000 bytes is written
			// as 0, 0, 3, 232.
			rnifObject.Write(new byte[] { 0, 0, (byte)(text.Length >> 8), (byte)text.Length }, 0, 4);
			rnifObject.Write(text, 0, text.Length);
			// A signature length of zero, so no signature follows.
			rnifObject.Write(new byte[4], 0, 4);

			Rnifreceiver receiver = new Rnifreceiver();
			// Only this content type marks the bytes as a 1.1 object; the version is not taken
			// from the bytes.
			receiver.RequestHeadersString = "Content-Type: application/x-rosettanet-agent\r\n";
			receiver.RequestB = rnifObject.ToArray();
			receiver.ParseHeaders();
			receiver.ParseRequest();
			Assert.Equal(RnifreceiverRNIFVersions.v0, receiver.RNIFVersion);
			Assert.Equal(RnifreceiverGlobalUsageCodes.gucProduction, receiver.GlobalUsageCode);
			Assert.Equal("PIP-11", receiver.PIPInstanceId);
			Assert.Equal("Buyer", receiver.FromRole);
			Assert.Equal("123456789", receiver.MessageSenderId);
			// The tracking id comes from the 1.1 ActionIdentity, not from a delivery header, which
			// 1.1 does not have.
			Assert.Equal("MSG-11", receiver.MessageTrackingId);
			Assert.Equal("Manage Purchase Order", receiver.Config("GlobalProcessCode"));
			Assert.Equal("TX-7", receiver.Config("TransactionId"));
			Assert.Equal(PurchaseOrder, receiver.ServiceContent);
			IPWorksEDIRnifreceiverException refused = Assert.Throws<IPWorksEDIRnifreceiverException>(() => receiver.SendResponse());
			Assert.Contains("1.1", refused.Message);
		}
	}
}
