/*
 * Holds one trust service from a parsed trust list: its name and the certificates added for it,
 * kept in insertion order and read back by index. Reset, run by the constructor, empties both.
 */
namespace Ibe200.Database
{
	internal class TrustService
	{
		private string serviceName;

		private Core.ObjectList certificates;

		public TrustService()
		{
			this.Reset();
		}

		public void Reset()
		{
			this.serviceName = "";
			this.certificates = new Core.ObjectList();
		}

		public string GetServiceName()
		{
			return this.serviceName;
		}

		public void SetServiceName(string value)
		{
			this.serviceName = value;
		}

		public int GetCertificateCount()
		{
			return this.certificates.Size();
		}

		public CertificateHandle GetCertificate(int index)
		{
			return (CertificateHandle)this.certificates.Get(index);
		}

		public void AddCertificate(CertificateHandle certificate)
		{
			this.certificates.Add(certificate);
		}
	}
}
