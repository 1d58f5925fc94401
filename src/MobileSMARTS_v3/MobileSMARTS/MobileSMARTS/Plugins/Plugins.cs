/*
 * Finds plugin services by intent action and starts them. PluginManagerBase asks the package
 * manager whether any service answers an action and remembers each action that has none, so the
 * misses can be listed later. It also checks whether a plugin package ships in the app's Plugins
 * assets. It can download a package from the configured update address and hand it to the
 * installer. PluginBarcodeMobileComputer starts a matching service and wraps the app context as a
 * MobileComputer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact.Plugins
{
	public static class PluginManagerBase
	{
		public const string PluginsAssetsDir = "Plugins";
		/// <summary>
		/// Holds the actions that had no matching service, each stored once, and is read or written
		/// only under a lock on itself.
		/// </summary>
		static readonly List<string> NotFound = new List<string>();

		public static bool FindPlugins(string intentName)
		{
			var found = Common.Context.PackageManager.QueryIntentServices(new Intent(intentName), Android.Content.PM.PackageInfoFlags.Services).Count > 0;
			lock (NotFound)
				if (!found && !NotFound.Contains(intentName))
					NotFound.Add(intentName);
			return found;
		}

		public static List<string> NotFoundPlugins()
		{
			lock (NotFound)
				return NotFound.ToList();
		}

		public static bool IsPluginFileInMainApp(string name)
		{
			return Common.Context.Assets.List(PluginsAssetsDir).Contains(name + ".apk");
		}

		public static bool DeployFromUrl(string fileName, Activity activity)
		{
			try
			{
				var target = Path.Combine(MainApp.LaunchDirectory, "Updates", fileName);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				using (var client = new WebClient())
					client.DownloadFile(new Uri(new Uri(MainApp.Configuration["update"]["url"]), fileName), target);
				AndroidOps.Install(activity, target);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Не удалось скачать плагин ") + fileName, ex);
				return false;
			}
		}
	}

	public class PluginBarcodeMobileComputer : MobileComputer
	{
		PluginBarcodeMobileComputer(Context context) : base(context)
		{
		}

		public static MobileComputer ConnectPluginMobileComputer(string intentName)
		{
			return ConnectPluginMobileComputerByIntent(intentName);
		}

		public static MobileComputer ConnectPluginMobileComputerByIntent(string intentName)
		{
			var services = Common.Context.PackageManager.QueryIntentServices(new Intent(intentName), Android.Content.PM.PackageInfoFlags.Services);
			// Returns null when no service answers the action; when several do, the first one
			// listed is used.
			if (services.Count == 0)
				return null;
			var intent = new Intent(intentName);
			intent.SetComponent(new ComponentName(services[0].ServiceInfo.PackageName, services[0].ServiceInfo.Name));
			Common.Context.StartService(intent);
			return new PluginBarcodeMobileComputer(Common.Context);
		}
	}
}
