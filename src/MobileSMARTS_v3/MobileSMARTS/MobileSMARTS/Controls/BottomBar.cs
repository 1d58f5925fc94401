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
