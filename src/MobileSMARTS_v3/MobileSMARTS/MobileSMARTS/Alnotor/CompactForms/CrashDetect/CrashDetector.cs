using System;
using Android.App;
using Android.OS;

namespace Alnotor.CompactForms.CrashDetect
{
	public static class CrashDetector
	{
		public static event EventHandler CrashLogsSendingCompleteOrCanceled;

		public static bool IsCrashedPreviously(Activity activity)
		{
			return false;
		}

		public static void AskAndSendCrashLogsIfNeed(MainActivity activity, Bundle bundle)
		{
			throw new NotImplementedException("issue 8");
		}

		public static void OnApplicationClosing(Activity activity)
		{
		}
	}
}
