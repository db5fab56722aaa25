/*
 * Attaches a SecureMailMessage, held in Core, to an SmtpClient and forwards the signer,
 * certificate, algorithm and MIME-header settings to it. Each operation copies the message bytes
 * and headers into Core, runs one Core operation and writes the output back over the message:
 * VerifyPkcs1 runs Encrypt, VerifyPss runs Sign and DecryptOaep runs EncryptAndSign.
 */
namespace Ibe200.Database
{

	using Core;

	internal class RsaVerificationProvider : SmtpClient
	{
		internal SecureMailMessage Core;
		public RsaVerificationProvider(object owner, object context) : base(owner, context)
		{
			Core = new SecureMailMessage(owner, context);
		}
		/// <summary>
		/// Sets Core's signer certificate, whereas the method of the same name on RsaCryptoProvider
		/// sets the recipient certificate.
		/// </summary>
		public void SetVerifyingKey(CertificateHandle value)
		{
			Core.SetSignerCertificate(value);
		}
		public CertificateHandle GetVerifyingKey()
		{
			return Core.GetSignerCertificate();
		}
		/// <summary>
		/// Hands the bytes to Core.AddEncryptionCertificate; no method in this class replaces or
		/// reads back that list.
		/// </summary>
		public void SetSalt(byte[] value)
		{
			Core.AddEncryptionCertificate(value);
		}
		public void SetIsHashed(bool value)
		{
			Core.SetIncludeSignerCertChain(value);
		}
		public bool IsHashed()
		{
			return Core.GetIncludeSignerCertChain();
		}
		public void SetProviderName(string value)
		{
			Core.SetContentEncryptionAlgorithm(value);
		}
		public string GetProviderName()
		{
			return Core.GetContentEncryptionAlgorithm();
		}
		public void SetHashAlgorithm(string value)
		{
			Core.SetDigestAlgorithm(value);
		}
		public string GetHashAlgorithm()
		{
			return Core.GetDigestAlgorithm();
		}
		public void SetEnabled(bool value)
		{
			Core.SetAddSignerCerts(value);
		}
		public bool IsEnabled()
		{
			return Core.GetAddSignerCerts();
		}
		public void SetIdentifier(string value)
		{
			Core.SetMimeHeaderText(value);
		}
		public string GetIdentifier()
		{
			return Core.GetMimeHeaderText();
		}
		public void VerifyPkcs1()
		{
			Core.SetInputBytes(GetMessageBytes());
			Core.ParseInputContentHeaders(GetMessageHeaders());
			Core.Encrypt();
			SetMessageBytes(Core.GetOutputBytes());
			SetMessageHeaders(Core.GetOutputHeaderText());
		}
		public void VerifyPss()
		{
			Core.SetInputBytes(GetMessageBytes());
			Core.ParseInputContentHeaders(GetMessageHeaders());
			Core.Sign();
			SetMessageBytes(Core.GetOutputBytes());
			SetMessageHeaders(Core.GetOutputHeaderText());
		}
		public void DecryptOaep()
		{
			Core.SetInputBytes(GetMessageBytes());
			Core.ParseInputContentHeaders(GetMessageHeaders());
			Core.EncryptAndSign();
			SetMessageBytes(Core.GetOutputBytes());
			SetMessageHeaders(Core.GetOutputHeaderText());
		}

		protected internal override string GetPropertyCore(ConfigItem item)
		{
			if (!(item.IsQuery()))
			{
				// Setting a security-API switch goes to Core and then to the base, and the base's
				// reply is returned; queries of those switches and every PSS or OAEP setting are
				// answered by Core alone.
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
			return base.GetPropertyCore(item);
		}
	}
}
