using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using nsoftware.IPWorksEDI;
using nsoftware.SynoVel;
using Xunit;

namespace Ibe200.Tests
{
	/// <summary>
	/// An AS4 partner on 127.0.0.1: an HttpListener that hands each request's headers and body to an
	/// As4server, lets it parse the message (which makes the receipt), and answers with the
	/// response the server writes (responseToString).
	/// </summary>
	public sealed class As4Host : LoopbackHost
	{
		public string LastPayload;
		public string LastFrom;

		public As4Host() : base("/as4/")
		{
		}

		protected override void Handle(HttpListenerContext context)
		{
			As4server server = new As4server();
			server.RequestHeadersString = HeaderText(context.Request);
			server.RequestB = Body(context.Request);
			server.Config("responseToString=true");
			server.ParseRequest();
			LastPayload = Encoding.UTF8.GetString(server.EDIData[0].Data);
			LastFrom = server.AS4From.Id;
			server.SendResponse();
			foreach (string line in server.Config("responseHeaders").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				context.Response.AddHeader(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
			}
			byte[] response = Encoding.UTF8.GetBytes(server.Config("responseBody"));
			context.Response.ContentLength64 = response.Length;
			context.Response.OutputStream.Write(response, 0, response.Length);
		}
	}

	public class As4Tests
	{
		private const string Payload = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *240101*1200*U*00401*000000001*0*T*>~";

		private static As4client NewClient(As4Host host)
		{
			As4client client = new As4client();
			client.URL = host.Url;
			client.AS4From = new EBPartyInfo("org:velderen:sender", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/initiator");
			client.AS4To = new EBPartyInfo("org:velderen:receiver", "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/responder");
			client.AgreementRef = "http://velderen.example/agreement";
			client.EDIData.Add(new EBData(Encoding.UTF8.GetBytes(Payload), "application/edi-x12"));
			return client;
		}

		[Fact]
		public void ClientSendsToServerAndGetsReceipt()
		{
			using (As4Host host = new As4Host())
			{
				As4client client = NewClient(host);
				client.SendFiles();
				Assert.Null(host.LastError);
				Assert.Equal(Payload, host.LastPayload);
				Assert.Equal("org:velderen:sender", host.LastFrom);
				Assert.Equal(client.MessageId, client.Receipt.RefToMessageId);
				Assert.Contains("Receipt", client.Receipt.Content);
			}
		}

		// A SOAP 1.1 security header names its target with actor, the attribute SOAP 1.1 defines (role is SOAP 1.2's).
		[Fact]
		public void Soap11SecurityHeaderNamesItsActor()
		{
			Type builderType = typeof(As4server).Assembly.GetType("Ibe200.Database.WsSecurityMessageBuilder");
			object builder = Activator.CreateInstance(builderType, new object[] { null, new object() });
			builderType.GetMethod("SetSoapVersion").Invoke(builder, new object[] { 1 });
			builderType.GetMethod("SetSecurityActor").Invoke(builder, new object[] { "ebms" });
			builderType.GetMethod("SetUsernameValue").Invoke(builder, new object[] { "sender" });
			builderType.GetMethod("SetUsernamePassword").Invoke(builder, new object[] { "secret" });
			builderType.GetMethod("CreateOutputStream").Invoke(builder, null);
			Assert.Contains(":actor=\"ebms\"", (string)builderType.GetMethod("GetRootSoapText").Invoke(builder, null));
		}

		// An attachment referenced with the Attachment-Complete-Signature-Transform is digested with its MIME headers and a line break before the content.
		[Fact]
		public void CompleteSignatureTransformDigestCoversHeadersAndContent()
		{
			Type partType = typeof(As4server).Assembly.GetType("Ibe200.Database.MimeAttachment");
			object part = Activator.CreateInstance(partType);
			partType.GetMethod("SetContentId").Invoke(part, new object[] { "payload@velderen" });
			partType.GetMethod("SetContentType").Invoke(part, new object[] { "application/edi-x12" });
			partType.GetMethod("Write").Invoke(part, new object[] { Encoding.UTF8.GetBytes(Payload) });
			partType.GetMethod("SetSignatureMode").Invoke(part, new object[] { 1 });
			object digest = Activator.CreateInstance(partType.Assembly.GetType("Ibe200.Database.TextBuffer"));
			Assert.True((bool)partType.GetMethod("ComputeDigests").Invoke(part, new object[] { digest, false, null }));
			byte[] expected = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Content-ID: <payload@velderen>\r\nContent-Type: application/edi-x12\r\n\r\n" + Payload));
			Assert.Equal(expected, (byte[])digest.GetType().GetMethod("GetBytes").Invoke(digest, null));
		}
	}
}
