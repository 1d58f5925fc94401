/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Atol
{
	public class AtolKioskMobileComputer : MobileComputer
	{
		public AtolKioskMobileComputer(Context context) : base(context)
		{
		}
	}
}
