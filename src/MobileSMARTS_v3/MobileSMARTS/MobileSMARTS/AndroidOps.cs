/*
 * Installs APK files by passing a FileProvider URI to the system package installer.
 * DeployFromAsset first copies a bundled asset into an Updates folder under the launch directory
 * and then installs the copy.
 */
using System.IO;
using Android.App;
using Android.Content;

namespace Alnotor.Warehouse.Compact
{
	public static class AndroidOps
	{
		public static void Install(Activity activity, string fileName)
		{
			var intent = new Intent(Intent.ActionView);
			intent.SetDataAndType(Android.Support.V4.Content.FileProvider.GetUriForFile(activity, activity.PackageName + ".fileprovider", new Java.IO.File(fileName)), "application/vnd.android.package-archive");
			// Read permission lets the installer open the provider URI.
			intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
			activity.StartActivity(intent);
		}

		public static void DeployFromAsset(Activity activity, string fileName, string assetsDir)
		{
			var target = Path.Combine(MainApp.LaunchDirectory, "Updates", fileName);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			using (var source = activity.Assets.Open(assetsDir + "/" + fileName))
			using (var file = File.Create(target))
				source.CopyTo(file);
			Install(activity, target);
		}
	}
}
