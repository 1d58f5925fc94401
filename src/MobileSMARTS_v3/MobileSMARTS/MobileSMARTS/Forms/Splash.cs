/*
 * A splash activity that other threads reach through static members. OnCreate publishes the
 * instance and signals an event, and WaitForInstance blocks up to ten seconds for it. Close clears
 * both before finishing the activity, and it returns null after a timeout.
 */
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace Alnotor.Warehouse.Compact.Forms
{
	[Activity(Theme = "@style/AppTheme.Splash", NoHistory = true)]
	public class Splash : AppCompatActivity
	{
		static readonly ManualResetEvent Created = new ManualResetEvent(false);
		static Splash _instance;
		TextView _message;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var layout = new LinearLayout(this);
			layout.AddView(new TextView(this) { Text = "Mobile SMARTS" });
			_message = new TextView(this);
			layout.AddView(_message);
			SetContentView(layout);
			_instance = this;
			Created.Set();
		}

		public static bool SetMessage(string text)
		{
			var splash = _instance;
			if (splash == null)
				return false;
			// The text is set on the UI thread; a false result means no splash currently exists.
			splash.RunOnUiThread(() => splash._message.Text = text);
			return true;
		}

		public static void Close()
		{
			var splash = _instance;
			_instance = null;
			Created.Reset();
			if (splash != null)
				splash.Finish();
		}

		public static AppCompatActivity WaitForInstance()
		{
			Created.WaitOne(10000);
			return _instance;
		}
	}
}
