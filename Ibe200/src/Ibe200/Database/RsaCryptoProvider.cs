/*
 * Adapts a CryptoProviderBase to a SecureMailMessage held in Core, forwarding each key, algorithm
 * and certificate accessor to a differently named Core member. Each operation method follows one
 * pattern: copy the base's input bytes and headers into Core, run one Core operation, then copy
 * Core's output bytes and header text back to the base. Property requests for the security-API,
 * PSS and OAEP settings are routed to Core, and all other settings go to the base.
 */
namespace Ibe200.Database
{
	using Core;

	internal class RsaCryptoProvider : CryptoProviderBase
	{
		internal SecureMailMessage Core;
		public RsaCryptoProvider(object owner, object context) : base(owner, context)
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
		public void SetIsHashed(bool value)
		{
			Core.SetIncludeSignerCertChain(value);
		}
		public bool IsHashed()
		{
			return Core.GetIncludeSignerCertChain();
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
		/// Passes the bytes to Core.AddEncryptionCertificate; SetParameters is the call that
		/// supplies a whole list at once.
		/// </summary>
		public void SetSalt(byte[] value)
		{
			Core.AddEncryptionCertificate(value);
		}
		public ObjectList GetParameters()
		{
			return Core.GetEncryptionCertificates();
		}
		public void SetParameters(ObjectList value)
		{
			Core.SetEncryptionCertificates(value);
		}
		public void SetProviderName(string value)
		{
			Core.SetContentEncryptionAlgorithm(value);
		}
		public string GetProviderName()
		{
			return Core.GetContentEncryptionAlgorithm();
		}
		public void SetEnabled(bool value)
		{
			Core.SetAddSignerCerts(value);
		}
		public bool IsEnabled()
		{
			return Core.GetAddSignerCerts();
		}
		/// <summary>
		/// Runs Core.Verify; the other operations pair as SignPss to VerifyDetached, EncryptOaep to
		/// Decrypt, VerifyPkcs1 to Encrypt, VerifyPss to Sign and DecryptOaep to EncryptAndSign.
		/// </summary>
		public void SignPkcs1()
		{
			// Output is copied back only after the Core operation returns, so an exception from
			// Core leaves the base's output as it was.
			Core.SetInputBytes(GetInputBytes());
			Core.ParseInputContentHeaders(GetInputHeaders());
			Core.Verify();
			SetOutputBytes(Core.GetOutputBytes());
			SetOutputHeaders(Core.GetOutputHeaderText());
		}
		public void SignPss()
		{
			Core.SetInputBytes(GetInputBytes());
			Core.ParseInputContentHeaders(GetInputHeaders());
			Core.VerifyDetached();
			SetOutputBytes(Core.GetOutputBytes());
			SetOutputHeaders(Core.GetOutputHeaderText());
		}
		public void EncryptOaep()
		{
			Core.SetInputBytes(GetInputBytes());
			Core.ParseInputContentHeaders(GetInputHeaders());
			Core.Decrypt();
			SetOutputBytes(Core.GetOutputBytes());
			SetOutputHeaders(Core.GetOutputHeaderText());
		}
		public void VerifyPkcs1()
		{
			Core.SetInputBytes(GetInputBytes());
			Core.ParseInputContentHeaders(GetInputHeaders());
			Core.Encrypt();
			SetOutputBytes(Core.GetOutputBytes());
			SetOutputHeaders(Core.GetOutputHeaderText());
		}
		public void VerifyPss()
		{
			Core.SetInputBytes(GetInputBytes());
			Core.ParseInputContentHeaders(GetInputHeaders());
			Core.Sign();
			SetOutputBytes(Core.GetOutputBytes());
			SetOutputHeaders(Core.GetOutputHeaderText());
		}
		public void DecryptOaep()
		{
			Core.SetInputBytes(GetInputBytes());
			Core.ParseInputContentHeaders(GetInputHeaders());
			Core.EncryptAndSign();
			SetOutputBytes(Core.GetOutputBytes());
			SetOutputHeaders(Core.GetOutputHeaderText());
		}

		protected internal override string GetPropertyCore(ConfigItem item)
		{
			if (!(item.IsQuery()))
			{
				// Setting either security-API switch is applied to Core and then to the base, so
				// both objects receive it; Core's reply is discarded and the base's reply is
				// returned.
				if ((item.IsNamed("UseCryptoAPI") || (item.IsNamed("UseInternalSecurityAPI"))))
				{
					Core.GetProperty(item);
					return base.GetPropertyCore(item);
				}
			}
			// Queries of the security-API switches, and any query or set of the PSS and OAEP
			// settings, are answered by Core alone; for example, setting UsePSS never reaches the
			// base.
			if ((item.IsNamed("UseCryptoAPI") || (item.IsNamed("UseInternalSecurityAPI") || (item.IsNamed("UsePSS") || (item.IsNamed("UseOAEP") || (item.IsNamed("RequirePSS") || (item.IsNamed("RequireOAEP") || (item.IsNamed("OAEPRSAHashAlgorithm") || (item.IsNamed("OAEPMGF1HashAlgorithm") || item.IsNamed("OAEPParams"))))))))))
			{
				return Core.GetProperty(item);
			}
			return base.GetPropertyCore(item);
		}
	}
}
