/*
 * Declares a mobile computer type built from an Android context, which it hands to the base
 * constructor.
 */
using Android.Content;
using Android.OS;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.BixolonXQ840
{
	public class BixolonXQ840MobileComputer : MobileComputer
	{
		public BixolonXQ840MobileComputer(Context context, Looper looper) : base(context)
		{
		}
	}
}
