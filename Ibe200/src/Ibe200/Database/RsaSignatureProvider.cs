/*
 * Attaches a SecureMailMessage, held in Core, to a PopClient. The TryVerify methods load the
 * current message headers into Core and report what kind of content they describe, fetching the
 * headers first when none are held. The other operations pass the message bytes and headers
 * through one Core operation and write the result back over the message. Configuration requests
 * are split between Core, the local-file setting and the base client.
 */
namespace Ibe200.Database
{

	using Core;

	internal class RsaSignatureProvider : PopClient
	{
		internal SecureMailMessage Core;
		public RsaSignatureProvider(object owner, object context) : base(owner, context)
		{
			Core = new SecureMailMessage(owner, context);
		}
		public void SetSigningKey(CertificateHandle value)
		{
			Core.SetSignerCertificate(value);
		}
		public CertificateHandle GetSigningKey()
		{
			return Core.GetSignerCertificate();
		}
		public void SetVerifyingKey(CertificateHandle value)
		{
			Core.SetRecipientCertificate(value);
		}
		public CertificateHandle GetVerifyingKey()
		{
			return Core.GetRecipientCertificate();
		}
		public ObjectList GetParameters()
		{
			return Core.GetVerifiedCertificates();
		}
		public void SetHashAlgorithm(string value)
		{
			Core.SetDigestAlgorithm(value);
		}
		public string GetHashAlgorithm()
		{
			return Core.GetDigestAlgorithm();
		}
		public void SetIdentifier(string value)
		{
			Core.SetMimeHeaderText(value);
		}
		public string GetIdentifier()
		{
			return Core.GetMimeHeaderText();
		}
		/// <summary>
		/// Returns whether Core classifies the headers as enveloped data; an EngineException is
		/// reported through ReportError and turned into false, so false means either not enveloped
		/// or failed.
		/// </summary>
		public bool TryVerifyPkcs1()
		{
			try
			{
				string headers = GetMessageHeaders();
				// An empty header string triggers one RetrieveHeaders call before the headers are
				// read again.
				if (headers.Length == 0)
				{
					RetrieveHeaders();
					headers = GetMessageHeaders();
				}
				Core.SetOutputHeadersFromText(headers);
				return Core.IsOutputEnvelopedData();
			}
			catch (EngineException ex)
			{
				ReportError(ex);
				return false;
			}
		}
		public bool TryVerifyPss()
		{
			try
			{
				string headers = GetMessageHeaders();
				if (headers.Length == 0)
				{
					RetrieveHeaders();
					headers = GetMessageHeaders();
				}
				Core.SetOutputHeadersFromText(headers);
				// Same flow as TryVerifyPkcs1, but tests for signed content.
				return Core.IsOutputSignedContent();
			}
			catch (EngineException ex)
			{
				ReportError(ex);
				return false;
			}
		}
		/// <summary>
		/// Runs Core.Verify and replaces the message bytes and headers with Core's output; SignPss
		/// runs VerifyDetached and EncryptOaep runs Decrypt in the same way.
		/// </summary>
		public void SignPkcs1()
		{
			Core.SetInputBytes(GetMessageBytes());
			Core.ParseInputContentHeaders(GetMessageHeaders());
			Core.Verify();
			SetMessageBytes(Core.GetOutputBytes());
			SetMessageHeaders(Core.GetOutputHeadersText());
		}
		public void SignPss()
		{
			Core.SetInputBytes(GetMessageBytes());
			Core.ParseInputContentHeaders(GetMessageHeaders());
			Core.VerifyDetached();
			SetMessageBytes(Core.GetOutputBytes());
			SetMessageHeaders(Core.GetOutputHeadersText());
		}
		public void EncryptOaep()
		{
			Core.SetInputBytes(GetMessageBytes());
			Core.ParseInputContentHeaders(GetMessageHeaders());
			Core.Decrypt();
			SetMessageBytes(Core.GetOutputBytes());
			SetMessageHeaders(Core.GetOutputHeadersText());
		}

		protected internal override string GetPropertyCore(ConfigItem item)
		{
			if (!(item.IsQuery()))
			{
				if ((item.IsNamed("UseCryptoAPI") || (item.IsNamed("UseInternalSecurityAPI"))))
				{
					Core.GetProperty(item);
					return base.GetPropertyCore(item);
				}
			}
			if ((item.IsNamed("UseCryptoAPI") || (item.IsNamed("UseInternalSecurityAPI") || (item.IsNamed("UsePSS") || (item.IsNamed("UseOAEP") || (item.IsNamed("RequirePSS") || (item.IsNamed("RequireOAEP") || (item.IsNamed("OAEPRSAHashAlgorithm") || (item.IsNamed("OAEPMGF1HashAlgorithm") || item.IsNamed("OAEPParams"))))))))))
			{
				return Core.GetProperty(item);
			}
			// LocalFile is handled here: a query returns the current value, and a set stores the
			// value and returns an empty string.
			if (item.IsNamed("LocalFile"))
			{
				if (item.IsQuery())
				{
					return GetLocalFile();
				}
				SetLocalFile(item.GetValue());
			}
			else
			{
				return base.GetPropertyCore(item);
			}
			return "";
		}
	}
}
