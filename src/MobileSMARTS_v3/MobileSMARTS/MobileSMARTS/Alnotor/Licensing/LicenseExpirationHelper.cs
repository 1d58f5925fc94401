/*
 * Reads license entries from Licenses.xml in the main folder and returns those whose support date
 * has passed. A missing file gives an empty list, as does any failure to open or parse, which is
 * also logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Alnotor.Infrastructure;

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
			var file = Path.Combine(PathConfiguration.MainPath, "Licenses.xml");
			try
			{
				if (File.Exists(file))
					using (var stream = File.OpenRead(file))
						return ((List<LicenseInfo>)new XmlSerializer(typeof(List<LicenseInfo>)).Deserialize(stream)).FindAll(l => l.SupportUntilDate < DateTime.Now);
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка чтения лицензий"), ex);
			}
			return new List<LicenseInfo>();
		}
	}
}
