/*
 * A bottom strip of controls for the main activity. It has a text slot for an RFID level and a
 * scanner on/off button, added only when a hardware scanner is present. It also has a back button
 * unless the bottom panel is switched off.
 */
using Android.Content;
using Android.Widget;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Controls
{
	public class BottomBar : LinearLayout
	{
		readonly TextView _rfid;
		readonly Button _scanner;

		public BottomBar(Context context) : base(context)
		{
			var activity = (MainActivity)context;
			_rfid = new TextView(context);
			AddView(_rfid);
			if (activity.IsHardScannerPresent)
			{
				_scanner = new Button(context);
				_scanner.Click += (s, e) =>
				{
					if (activity.IsTurnedOnScanner)
						activity.TurnOffScanner();
					else
						activity.TurnOnScanner();
					// Relabels after toggling so the button text matches the new scanner state.
					ShowScannerState();
				};
				AddView(_scanner);
				// Only reached when the scanner button exists, which ShowScannerState relies on.
				ShowScannerState();
			}
			if (!MainApp.ShowBottomPanel)
				return;
			var back = new Button(context) { Text = LR.Get("Назад") };
			back.Click += (s, e) => activity.OnBackPressed();
			AddView(back);
		}

		void ShowScannerState()
		{
			_scanner.Text = ((MainActivity)Context).IsTurnedOnScanner ? LR.Get("Сканер: вкл") : LR.Get("Сканер: выкл");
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
