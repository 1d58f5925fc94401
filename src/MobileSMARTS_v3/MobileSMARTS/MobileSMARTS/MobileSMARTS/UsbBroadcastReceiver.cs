/*
 * Logs at debug level the "connected" boolean extra of each broadcast it receives, or false when
 * the extra is absent.
 */
using Android.Content;
using Alnotor;

namespace MobileSMARTS
{
	public class UsbBroadcastReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			Log.Write("USB connected: " + intent.GetBooleanExtra("connected", false), Log.LogType.Debug);
		}
	}
}
