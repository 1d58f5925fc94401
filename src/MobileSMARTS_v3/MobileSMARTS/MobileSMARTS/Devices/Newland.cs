/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact.Newland
{
	public class Nq300MobileComputer : MobileComputer
	{
		public Nq300MobileComputer(Context context) : base(context)
		{
		}
	}
}
