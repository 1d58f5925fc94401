using System;
using System.Collections.Generic;
using System.Linq;

namespace Alnotor.Warehouse.Compact.Services
{
	public class MSConnectionString
	{
		public string UrlScheme { get; private set; }

		public string MainHost { get; private set; }

		public IList<string> AltHosts { get; private set; }

		public bool HaveAltHosts
		{
			get { return AltHosts.Count > 0; }
		}

		public string BaseIdentifierAsString { get; private set; }

		public static MSConnectionString Parse(string s)
		{
			int scheme = s.IndexOf("://");
			int slash = scheme < 0 ? -1 : s.IndexOf('/', scheme + 3);
			if (slash < 0 || slash == scheme + 3 || slash == s.Length - 1)
				throw new FormatException(LR.Get("Неверный формат строки подключения к серверу Mobile SMARTS"));
			var hosts = s.Substring(scheme + 3, slash - scheme - 3).Split(',');
			return new MSConnectionString
			{
				UrlScheme = s.Substring(0, scheme),
				MainHost = hosts[0],
				AltHosts = hosts.Skip(1).ToList(),
				BaseIdentifierAsString = s.Substring(slash + 1)
			};
		}
	}
}
