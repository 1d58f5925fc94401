/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact.ZebraMC36
{
	public class ZebraMC36MobileComputer : MobileComputer
	{
		public ZebraMC36MobileComputer(Context context) : base(context)
		{
		}
	}
}
