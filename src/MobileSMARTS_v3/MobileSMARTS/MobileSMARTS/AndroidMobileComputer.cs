/*
 * A mobile computer type for ordinary devices: it reports no hardware scanner and is built from
 * the shared application context.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact
{
	public class AndroidMobileComputer : MobileComputer
	{
		public AndroidMobileComputer(Context context) : base(context)
		{
		}

		public override bool IsHardwareScanner
		{
			get { return false; }
		}

		public static AndroidMobileComputer CreateAndroidMobile()
		{
			return new AndroidMobileComputer(Common.Context);
		}
	}
}
