using Android.Content;
using Android.Widget;

namespace Alnotor.Warehouse.Compact.Controls
{
	public class BottomBar : LinearLayout
	{
		readonly TextView _rfid;

		public BottomBar(Context context) : base(context)
		{
			_rfid = new TextView(context);
			AddView(_rfid);
			if (!MainApp.ShowBottomPanel)
				return;
			var back = new Button(context) { Text = LR.Get("Назад") };
			back.Click += (s, e) => ((Android.App.Activity)context).OnBackPressed();
			AddView(back);
		}

		public void ShowRfidPicture(int level)
		{
			_rfid.Text = "RFID " + level;
		}

		public void HideRfidPicture()
		{
			_rfid.Text = null;
		}
	}
}
