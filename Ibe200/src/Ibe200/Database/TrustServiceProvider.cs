/*
 * Holds one trust service provider from a parsed trust list: its name, trade name and electronic
 * address, plus the services added to it, kept in insertion order and read back by index.
 */
namespace Ibe200.Database
{
	internal class TrustServiceProvider
	{
		private string tspName;

		private string tspTradeName;

		private string tspAddress;

		private Core.ObjectList services;

		public TrustServiceProvider()
		{
			this.Reset();
		}

		/// <summary>
		/// Run by the constructor; clears all three text fields and drops every service added so
		/// far.
		/// </summary>
		public void Reset()
		{
			this.tspName = "";
			this.tspTradeName = "";
			this.tspAddress = "";
			this.services = new Core.ObjectList();
		}

		public string GetTspName()
		{
			return this.tspName;
		}

		public void SetTspName(string value)
		{
			this.tspName = value;
		}

		public string GetTspTradeName()
		{
			return this.tspTradeName;
		}

		public void SetTspTradeName(string value)
		{
			this.tspTradeName = value;
		}

		public string GetTspAddress()
		{
			return this.tspAddress;
		}

		public void SetTspAddress(string value)
		{
			this.tspAddress = value;
		}

		public int GetServiceCount()
		{
			return this.services.Size();
		}

		public TrustService GetService(int index)
		{
			return (TrustService)this.services.Get(index);
		}

		public void AddService(TrustService service)
		{
			this.services.Add(service);
		}
	}
}
