// Stand-in for the EvbeDex.Licensing library (not part of this tree). It knows no activation
// string: the constructor refuses every one, so GlobalSettings.Activation never activates.
using System;

namespace EvbeDex.Licensing
{
	public class License
	{
		public string MasterVersion;
		public string LicenseKey;
		public string MasterProductName;
		public string MachineName;
		public int SiteLicenses;
		public int UserLicenses;

		public License(string activation)
		{
			throw new ArgumentException("The activation string is not valid.", "activation");
		}
	}
}
