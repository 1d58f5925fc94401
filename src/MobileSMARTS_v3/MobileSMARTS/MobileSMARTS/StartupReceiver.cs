/*
 * On boot completion, opens BaseForm only when the autoRun preference is set. The NewTask flag is
 * required because a receiver's context is not an activity.
 */
using Android.App;
using Android.Content;

namespace Alnotor.Warehouse.Compact
{
	[BroadcastReceiver(Enabled = true)]
	[IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
	public class StartupReceiver : BroadcastReceiver
	{
		public static bool AutoRunSet
		{
			get { return Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetBoolean("autoRun", false); }
		}

		public override void OnReceive(Context context, Intent intent)
		{
			if (AutoRunSet)
				context.StartActivity(new Intent(context, typeof(BaseForm)).AddFlags(ActivityFlags.NewTask));
		}
	}
}
