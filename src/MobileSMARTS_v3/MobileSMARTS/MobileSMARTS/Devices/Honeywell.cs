/*
 * Declares two mobile computer types. The first reports arrow keys only when built with its
 * keyboard flag set; the second keeps every base default.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact.Honeywell
{
	public class HoneywellEDA50MobileComputer : MobileComputer
	{
		readonly bool _hasKeyboard;

		public HoneywellEDA50MobileComputer(Context context, bool hasKeyboard) : base(context)
		{
			_hasKeyboard = hasKeyboard;
		}

		public override bool HasArrows
		{
			get { return _hasKeyboard; }
		}
	}

	public class HoneywellMobileComputer : MobileComputer
	{
		public HoneywellMobileComputer() : base()
		{
		}
	}
}
