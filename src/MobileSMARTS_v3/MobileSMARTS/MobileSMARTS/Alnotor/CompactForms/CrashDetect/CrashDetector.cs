/*
 * Detects an abnormal end of the previous run and offers to share its logs. OnApplicationRunning
 * writes an empty marker file in the main path and OnApplicationClosing deletes it, so a marker
 * still present at the next start, or a true "crash" intent extra, counts as a crash. On Yes,
 * AskAndSendCrashLogsIfNeed dumps logcat and shares the app log and the logcat file through one
 * send intent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Alnotor.Infrastructure;

namespace Alnotor.CompactForms.CrashDetect
{
	public static class CrashDetector
	{
		public static event EventHandler CrashLogsSendingCompleteOrCanceled;

		static string Marker
		{
			get { return Path.Combine(PathConfiguration.MainPath, "running"); }
		}

		public static bool IsCrashedPreviously(Activity activity)
		{
			return activity.Intent.GetBooleanExtra("crash", false) || File.Exists(Marker);
		}

		public static void AskAndSendCrashLogsIfNeed(MainActivity activity, Bundle bundle)
		{
			MessageBox.Show(LR.Get("Приложение было завершено аварийно. Отправить журналы разработчикам?"), LR.Get("Ошибка"), MessageBoxButtons.YesNo, null, r =>
			{
				if (r == DialogResult.Yes)
				{
					activity.DumpLogcat();
					var authority = activity.PackageName + ".fileprovider";
					var logcat = Path.Combine(PathConfiguration.MainPath, "logcat.log");
					activity.StartActivity(new Intent(Intent.ActionSendMultiple)
						.SetType("text/plain")
						.AddFlags(ActivityFlags.GrantReadUriPermission)
						.PutParcelableArrayListExtra(Intent.ExtraStream, new List<IParcelable>
						{
							FileProvider.GetUriForFile(activity, authority, new Java.IO.File(Log.FileName)),
							FileProvider.GetUriForFile(activity, authority, new Java.IO.File(logcat))
						})
						.PutExtra(Intent.ExtraText, logcat));
				}
				// Fires after either answer, with the bundle as sender, so startup can continue in
				// both cases.
				CrashLogsSendingCompleteOrCanceled?.Invoke(bundle, EventArgs.Empty);
			});
		}

		public static void OnApplicationRunning()
		{
			File.WriteAllText(Marker, "");
		}

		public static void OnApplicationClosing(Activity activity)
		{
			if (File.Exists(Marker))
				File.Delete(Marker);
		}
	}
}
