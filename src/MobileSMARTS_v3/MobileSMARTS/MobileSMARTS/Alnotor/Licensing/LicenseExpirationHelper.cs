using System;
using System.Collections.Generic;

namespace Alnotor.Licensing
{
	public class SupportUntilLicensingException : Exception
	{
	}

	public class LicenseInfo
	{
		public DateTime? SupportUntilDate { get; set; }
	}

	public static class LicenseExpirationHelper
	{
		public static List<LicenseInfo> GetOutdatedLicsIfAvailable()
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
