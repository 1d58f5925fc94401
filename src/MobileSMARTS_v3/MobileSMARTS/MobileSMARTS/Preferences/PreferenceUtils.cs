/*
 * Reads the externalScannerEnabled flag from the app's default shared preferences through a single
 * shared instance, giving false when the flag was never stored.
 */
namespace Alnotor.Warehouse.Compact.Preferences
{
	public class PreferenceUtils
	{
		public static PreferenceUtils Instance { get; } = new PreferenceUtils();

		public bool ExternalScannerEnabled
		{
			get { return Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Common.Context).GetBoolean("externalScannerEnabled", false); }
		}
	}
}
