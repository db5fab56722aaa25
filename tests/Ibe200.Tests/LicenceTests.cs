using System;
using System.Text;
using nsoftware.IPWorksEDI;
using Xunit;

namespace Ibe200.Tests
{
	public class LicenceTests
	{
		[Fact]
		public void RefusedKeyOnlyShowsTheTrialPathAndTheComponentWorks()
		{
			// Well formed, for the right product and not expired, but not signed by the licence key.
			string forged = Convert.ToBase64String(Encoding.UTF8.GetBytes("63;20991231")) + "." + Convert.ToBase64String(new byte[256]);
			Edifactreader reader = new Edifactreader(forged);
			Assert.Equal("Unlicensed: The runtime license key is not valid.", reader.Config("LicenseInfo"));
			Assert.Equal("", new Edifactreader().RuntimeLicense);

			int segments = 0;
			reader.OnSegment += (s, e) => segments++;
			reader.InputData = EdifactTests.Orders;
			reader.Parse();
			Assert.Equal(6, segments);
		}
	}
}
