using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Ibe200.Database;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	/// <summary>
	/// Certificates for the AS2 tests, made with Debian's openssl: a self-signed RSA certificate and
	/// key for each side, as a PFX file (with the PBE the .NET and Mono readers take) and as DER.
	/// </summary>
	public sealed class As2Certificates : IDisposable
	{
		public const string Password = "test";
		public readonly string Directory;

		public As2Certificates()
		{
			Directory = Path.Combine(Path.GetTempPath(), "ibe200-as2-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(Directory);
			Make("sender");
			Make("receiver");
		}

		private void Make(string name)
		{
			OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=" + name + "/O=Velderen -keyout " + name + ".key -out " + name + ".pem");
			Export(name);
		}

		/// <summary>Makes the sides anew: their RSA certificates are issued by one ECDSA authority.</summary>
		public void MakeIssuedByEcdsa(params string[] names)
		{
			OpenSsl("req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 2 -subj /CN=ca/O=Velderen -keyout ca.key -out ca.pem");
			for (int i = 0; i < names.Length; i++)
			{
				OpenSsl("req -new -key " + names[i] + ".key -subj /CN=" + names[i] + "/O=Velderen -out " + names[i] + ".csr");
				OpenSsl("x509 -req -in " + names[i] + ".csr -CA ca.pem -CAkey ca.key -set_serial " + (i + 2) + " -days 2 -out " + names[i] + ".pem");
				Export(names[i]);
			}
		}

		private void Export(string name)
		{
			OpenSsl("pkcs12 -export -in " + name + ".pem -inkey " + name + ".key -out " + name + ".pfx -passout pass:" + Password + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
			OpenSsl("x509 -in " + name + ".pem -outform DER -out " + name + ".cer");
		}

		public void OpenSsl(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = Directory, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			using (Process process = Process.Start(start))
			{
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, "openssl " + arguments + ": " + error);
			}
		}

		/// <summary>The side's certificate with its private key.</summary>
		public Certificate Private(string name)
		{
			return new Certificate(CertStoreTypes.cstPFXFile, Path.Combine(Directory, name + ".pfx"), Password, "*");
		}

		/// <summary>The side's certificate alone, as a partner holds it.</summary>
		public Certificate Public(string name)
		{
			return new Certificate(File.ReadAllBytes(Path.Combine(Directory, name + ".cer")));
		}

		public void Dispose()
		{
			try
			{
				System.IO.Directory.Delete(Directory, true);
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>
	/// An AS2 partner on 127.0.0.1: an HttpListener that hands each request's headers and body to an
	/// As2receiver, lets it parse the message and make the receipt, and answers with that receipt.
	/// </summary>
	public sealed class As2Host : LoopbackHost
	{
		private readonly Func<As2receiver> createReceiver;
		/// <summary>Changes the request body on its way to the receiver (a tampered message).</summary>
		public Func<byte[], byte[]> Tamper = body => body;
		public string LastPayload;

		public As2Host(Func<As2receiver> createReceiver) : base("/as2/")
		{
			this.createReceiver = createReceiver;
		}

		protected override void Handle(HttpListenerContext context)
		{
			As2receiver receiver = createReceiver();
			receiver.RequestHeadersString = HeaderText(context.Request);
			receiver.RequestB = Tamper(Body(context.Request));
			try
			{
				receiver.ParseRequest();
				LastPayload = Encoding.ASCII.GetString(receiver.EDIData.Data);
			}
			catch (Exception ex)
			{
				LastError = ex;
			}
			receiver.CreateMDNReceipt("", "", "");
			MDNReceipt receipt = receiver.MDNReceipt;
			foreach (string line in receipt.Headers.Replace("\r\n", "\n").Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
				{
					string name = line.Substring(0, colon).Trim();
					string value = line.Substring(colon + 1).Trim();
					if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						context.Response.ContentType = value;
					}
					else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
					{
						context.Response.Headers.Add(name, value);
					}
				}
			}
			byte[] content = receipt.ContentB;
			context.Response.ContentLength64 = content.Length;
			context.Response.OutputStream.Write(content, 0, content.Length);
		}
	}

	public class As2Tests
	{
		internal const string Invoice = "ISA*00*          *00*          *ZZ*SENDER         *ZZ*RECEIVER       *200101*1000*U*00401*000000001*0*P*>~GS*IN*SENDER*RECEIVER*20200101*1000*1*X*004010~ST*810*0001~BIG*20200101*INV1~SE*3*0001~GE*1*1~IEA*1*000000001~";

		// RSA certificates issued by an ECDSA authority: the key parameters follow the certificate's key.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SignedAndEncryptedPostGetsAVerifiedSignedReceipt(bool issuedByEcdsa)
		{
			using (As2Certificates certificates = new As2Certificates())
			using (As2Host host = new As2Host(() =>
			{
				As2receiver receiver = new As2receiver();
				receiver.Certificate = certificates.Private("receiver");
				receiver.SignerCert = certificates.Public("sender");
				return receiver;
			}))
			{
				if (issuedByEcdsa)
				{
					certificates.MakeIssuedByEcdsa("sender", "receiver");
				}
				As2sender sender = new As2sender();
				sender.AS2From = "VelderenSender";
				sender.AS2To = "VelderenReceiver";
				sender.URL = host.Url;
				sender.SigningCert = certificates.Private("sender");
				sender.RecipientCerts.Add(certificates.Public("receiver"));
				sender.ReceiptSignerCert = certificates.Public("receiver");
				sender.MDNTo = "as2@velderen.example";
				string file = Path.Combine(certificates.Directory, "invoice.x12");
				File.WriteAllText(file, Invoice);
				sender.EDIData = new EDIData();
				sender.EDIData.Filename = file;

				sender.Post();

				Assert.Null(host.LastError);
				Assert.Equal(Invoice, host.LastPayload);
				Assert.Contains("processed", sender.MDNReceipt.MDN);
				Assert.Contains("multipart/signed", sender.MDNReceipt.Headers);
			}
		}
	
		[Theory]
		[InlineData("")]
		[InlineData("\r\n")]
		public void ReceiverDecryptsAMessageWrappedInCmsMarkers(string trailer)
		{
			using (As2Certificates certificates = new As2Certificates())
			using (As2Host host = new As2Host(() =>
			{
				As2receiver receiver = new As2receiver();
				receiver.Certificate = certificates.Private("receiver");
				return receiver;
			}))
			{
				host.Tamper = body => Encoding.ASCII.GetBytes("-----BEGIN CMS-----\r\n" + Convert.ToBase64String(body, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CMS-----" + trailer);
				As2sender sender = new As2sender();
				sender.AS2From = "VelderenSender";
				sender.AS2To = "VelderenReceiver";
				sender.URL = host.Url;
				sender.RecipientCerts.Add(certificates.Public("receiver"));
				sender.MDNTo = "as2@velderen.example";
				sender.MDNOptions = "";
				sender.EDIData = new EDIData(Encoding.ASCII.GetBytes(Invoice), "application/edi-x12");

				sender.Post();

				Assert.Null(host.LastError);
				Assert.Equal(Invoice, host.LastPayload);
			}
		}

		// openssl streams the signed content in 4096-byte pieces after a 52-byte header, so the
		// payload size sets where the receiver's first 64 KiB read ends: between the end-of-contents
		// markers that close the content, inside the signer certificate's version, or inside its
		// extensions.
		[Theory]
		[InlineData(65381)]
		[InlineData(65363)]
		[InlineData(64886)]
		public void ReceiverVerifiesAnOpaqueSignedMessageReadInBlocks(int size)
		{
			using (As2Certificates certificates = new As2Certificates())
			{
				string payload = Invoice.PadRight(size, 'A');
				File.WriteAllText(Path.Combine(certificates.Directory, "entity.txt"), "Content-Type: application/edi-x12\r\n\r\n" + payload);
				certificates.OpenSsl("cms -sign -nodetach -stream -binary -outform DER -signer sender.pem -inkey sender.key -in entity.txt -out signed.p7m");
				As2receiver receiver = new As2receiver();
				receiver.SignerCert = certificates.Public("sender");
				receiver.RequestHeadersString = "AS2-From: VelderenSender\r\nAS2-To: VelderenReceiver\r\nMessage-ID: <1@velderen.example>\r\nContent-Type: application/pkcs7-mime; smime-type=signed-data\r\n";
				receiver.RequestB = File.ReadAllBytes(Path.Combine(certificates.Directory, "signed.p7m"));

				receiver.ParseRequest();

				Assert.Equal(payload, Encoding.ASCII.GetString(receiver.EDIData.Data));
			}
		}

		[Fact]
		public void UnsignedPostGetsAnUnsignedReceipt()
		{
			using (As2Host host = new As2Host(() => new As2receiver()))
			{
				As2sender sender = new As2sender();
				sender.AS2From = "VelderenSender";
				sender.AS2To = "VelderenReceiver";
				sender.URL = host.Url;
				sender.MDNTo = "as2@velderen.example";
				sender.MDNOptions = "";
				sender.EDIData = new EDIData(Encoding.ASCII.GetBytes(Invoice), "application/edi-x12");

				sender.Post();

				Assert.Null(host.LastError);
				Assert.Equal(Invoice, host.LastPayload);
				Assert.Contains("processed", sender.MDNReceipt.MDN);
				Assert.Contains("multipart/report", sender.MDNReceipt.Headers);
				Assert.DoesNotContain("multipart/signed", sender.MDNReceipt.Headers);
			}
		}

		// Without a built receipt SendResponse fails with the receiver's own error, not while logging the receipt.
		[Fact]
		public void SendResponseWithoutAReceiptReportsIt()
		{
			As2receiver receiver = new As2receiver();
			receiver.RequestHeadersString = "AS2-From: VelderenSender\r\nAS2-To: VelderenReceiver\r\nMessage-ID: <1@velderen>\r\nDisposition-Notification-To: as2@velderen.example\r\nContent-Type: application/edi-x12\r\n";
			receiver.RequestB = Encoding.ASCII.GetBytes(Invoice);
			receiver.ParseRequest();
			Assert.Throws<IPWorksEDIAs2receiverException>(() => receiver.SendResponse());
		}

		// The main part of a multipart/related message that cannot be moved into the incoming directory fails the request.
		[Fact]
		public void MainPartThatCannotBeStoredFailsTheRequest()
		{
			string temp = Path.Combine(Path.GetTempPath(), "ibe200-as2-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			As2receiver receiver = new As2receiver();
			receiver.Config("DecodeTempDirectory=" + temp);
			receiver.IncomingDirectory = Path.Combine(temp, "missing");
			receiver.RequestHeadersString = "AS2-From: VelderenSender\r\nAS2-To: VelderenReceiver\r\nMessage-ID: <2@velderen>\r\nContent-Type: multipart/related; boundary=\"b1\"\r\n";
			receiver.RequestB = Encoding.ASCII.GetBytes("--b1\r\nContent-Type: application/edi-x12\r\nContent-Disposition: attachment; filename=\"inv.edi\"\r\n\r\n" + Invoice + "\r\n--b1--\r\n");
			Assert.Equal(774, Assert.Throws<IPWorksEDIAs2receiverException>(() => receiver.ParseRequest()).Code);
			Directory.Delete(temp, true);
		}

		[Fact]
		public void ReceiverRefusesATamperedMessage()
		{
			using (As2Certificates certificates = new As2Certificates())
			using (As2Host host = new As2Host(() =>
			{
				As2receiver receiver = new As2receiver();
				receiver.Certificate = certificates.Private("receiver");
				receiver.SignerCert = certificates.Public("sender");
				return receiver;
			}))
			{
				host.Tamper = body => Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(body).Replace("INV1", "INV9"));
				As2sender sender = new As2sender();
				sender.AS2From = "VelderenSender";
				sender.AS2To = "VelderenReceiver";
				sender.URL = host.Url;
				sender.SigningCert = certificates.Private("sender");
				sender.ReceiptSignerCert = certificates.Public("receiver");
				sender.MDNTo = "as2@velderen.example";
				sender.EDIData = new EDIData(Encoding.ASCII.GetBytes(Invoice), "application/edi-x12");

				IPWorksEDIAs2senderException refused = Assert.Throws<IPWorksEDIAs2senderException>(() => sender.Post());

				Assert.IsType<IPWorksEDIAs2receiverException>(host.LastError);
				Assert.Contains("integrity", host.LastError.Message);
				Assert.Contains("processed/Error: integrity-check-failed", sender.MDNReceipt.MDN);
				Assert.Contains("integrity", refused.Message);
			}
		}

		[Fact]
		public void ProfileManagerSavesAndLoadsAPartnerProfile()
		{
			string dataDir = Path.Combine(Path.GetTempPath(), "ibe200-profiles-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);
			try
			{
				As2profilemgr manager = new As2profilemgr();
				manager.DataDir = dataDir;
				manager.Organization = "Partner One";
				manager.URL = "http://127.0.0.1:8080/as2";
				manager.Email = "as2@partner.example";
				manager.RequestMDN = true;
				manager.OptionSign = true;
				manager.SaveProfile("Partner One");

				As2profilemgr reader = new As2profilemgr();
				reader.DataDir = dataDir;
				reader.LoadProfile("Partner One");

				Assert.Equal("Partner One", reader.Organization);
				Assert.Equal("http://127.0.0.1:8080/as2", reader.URL);
				Assert.Equal("as2@partner.example", reader.Email);
				Assert.True(reader.RequestMDN);
				Assert.True(reader.OptionSign);
				Assert.False(reader.OptionEncrypt);
			}
			finally
			{
				Directory.Delete(dataDir, true);
			}
		}

		[Fact]
		public void ProfileManagerUpdatesASavedPartnerProfile()
		{
			string dataDir = Path.Combine(Path.GetTempPath(), "ibe200-profiles-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataDir);
			try
			{
				As2profilemgr manager = new As2profilemgr();
				manager.DataDir = dataDir;
				manager.URL = "http://127.0.0.1:8080/as2";
				manager.SaveProfile("Partner One");
				manager.URL = "http://127.0.0.1:8081/as2";
				manager.SaveProfile("Partner One");

				As2profilemgr reader = new As2profilemgr();
				reader.DataDir = dataDir;
				reader.LoadProfile("Partner One");
				Assert.Equal("http://127.0.0.1:8081/as2", reader.URL);
			}
			finally
			{
				Directory.Delete(dataDir, true);
			}
		}
	}
}
