namespace Alnotor.Warehouse.Compact
{
	public static class StartupReceiver
	{
		public static bool AutoRunSet
		{
			get { return Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Common.Context).GetBoolean("autoRun", false); }
		}
	}
}
