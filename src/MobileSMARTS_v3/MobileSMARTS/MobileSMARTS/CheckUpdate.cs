/*
 * Checks an update server for newer versions of the app and its plugins, and downloads packages.
 * Check fetches an XML array of version descriptions from the configured URL, resolves each file
 * path against that URL, and raises UpdateAvailable, UpdateUnavailable or PluginsUpdateAvailable.
 * Download uses WebClient. DownloadChunked fetches the file in ranged requests on a background
 * thread. Both report through the shared DownloadProgress and DownloadComplete events with a null
 * sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace Alnotor.Warehouse.Compact
{
	public static class CheckUpdate
	{
		public class SoftwareVersionDescription
		{
			public string ProductName;
			public string Version;
			public string FilePath;
		}

		public static event EventHandler UpdateAvailable;

		public static event EventHandler UpdateUnavailable;

		public static event EventHandler PluginsUpdateAvailable;

		public static event DownloadProgressChangedEventHandler DownloadProgress;

		public static event AsyncCompletedEventHandler DownloadComplete;

		public static void Check(bool silent)
		{
			string url = MainApp.Configuration["update"]["url"];
			SoftwareVersionDescription[] list;
			try
			{
				// A missing URL is thrown so that it is logged and reported through the same catch
				// path as a failed download.
				if (String.IsNullOrEmpty(url))
					throw new InvalidOperationException(LR.Get("Не задан адрес обновлений"));
				using (var client = new WebClient { Encoding = Encoding.UTF8 })
					list = (SoftwareVersionDescription[])new XmlSerializer(typeof(SoftwareVersionDescription[])).Deserialize(new StringReader(client.DownloadString(url)));
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка проверки обновлений"), ex);
				if (!silent && UpdateUnavailable != null)
					UpdateUnavailable(null, EventArgs.Empty);
				return;
			}
			var plugins = new List<SoftwareVersionDescription>();
			foreach (var entry in list)
			{
				entry.FilePath = new Uri(new Uri(url), entry.FilePath).ToString();
				if (entry.ProductName == "Mobile SMARTS")
				{
					// In silent mode, a version equal to the stored LastCheckUpdateVersion is not
					// offered again and nothing is raised. A manual check offers any newer
					// version.
					if (new Version(entry.Version) > MainApp.ProgramVersion && !(silent && Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Common.Context).GetString("LastCheckUpdateVersion", null) == entry.Version))
					{
						if (UpdateAvailable != null)
							UpdateAvailable(entry, EventArgs.Empty);
					}
					else if (!silent && UpdateUnavailable != null)
						UpdateUnavailable(null, EventArgs.Empty);
					continue;
				}
				try
				{
					// Entries whose package is not installed or whose versions do not parse are
					// skipped by the empty catch.
					if (new Version(entry.Version) > new Version(Common.Context.PackageManager.GetPackageInfo(entry.ProductName, 0).VersionName))
						plugins.Add(entry);
				}
				catch
				{
				}
			}
			if (plugins.Count > 0 && PluginsUpdateAvailable != null)
				PluginsUpdateAvailable(plugins.ToArray(), EventArgs.Empty);
		}

		public static void Download(string url, string path)
		{
			var client = new WebClient();
			client.DownloadProgressChanged += (s, e) =>
			{
				if (DownloadProgress != null)
					DownloadProgress(null, e);
			};
			client.DownloadFileCompleted += (s, e) =>
			{
				client.Dispose();
				if (DownloadComplete != null)
					DownloadComplete(null, e);
			};
			client.DownloadFileAsync(new Uri(url), path);
		}

		public static void DownloadChunked(string url, string path, CancellationToken token)
		{
			new Thread(() =>
			{
				Exception error = null;
				try
				{
					using (var file = File.Create(path))
					{
						// Starting total at 1 makes the loop run at least once, and the first
						// response supplies the real size.
						long total = 1;
						while (file.Length < total && !token.IsCancellationRequested)
						{
							var request = (HttpWebRequest)WebRequest.Create(url);
							// Each request asks for up to 64 KiB from the current end; at 131072
							// bytes it asks for bytes 131072 to 196607.
							request.AddRange(file.Length, file.Length + 65535);
							using (var response = (HttpWebResponse)request.GetResponse())
							{
								// A header such as "bytes 0-65535/200000" gives a total of 200000,
								// the part after the slash.
								total = long.Parse(response.Headers["Content-Range"].Split('/')[1]);
								response.GetResponseStream().CopyTo(file);
							}
							if (DownloadProgress != null)
								DownloadProgress(null, (DownloadProgressChangedEventArgs)Activator.CreateInstance(typeof(DownloadProgressChangedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { (int)(file.Length * 100 / total), null, file.Length, total }, null));
						}
					}
				}
				catch (Exception ex)
				{
					error = ex;
				}
				if (DownloadComplete != null)
					DownloadComplete(null, new AsyncCompletedEventArgs(error, error == null && token.IsCancellationRequested, null));
			}) { IsBackground = true }.Start();
		}
	}
}
