/*
 * Declares two mobile computer types built from an Android context. The first reports arrow keys
 * according to a keyboard flag that defaults to true; the second adds nothing.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact.MobilebaseDS9
{
	public class MobileBaseDS9MobileComputer : MobileComputer
	{
		readonly bool _hasKeyboard;

		public MobileBaseDS9MobileComputer(Context context, bool hasKeyboard = true) : base(context)
		{
			_hasKeyboard = hasKeyboard;
		}

		public override bool HasArrows
		{
			get { return _hasKeyboard; }
		}
	}

	public class MobileBaseDS5MobileComputer : MobileComputer
	{
		public MobileBaseDS5MobileComputer(Context context) : base(context)
		{
		}
	}
}
