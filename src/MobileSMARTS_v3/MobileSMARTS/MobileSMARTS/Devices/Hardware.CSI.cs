/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Hardware.CSI
{
	public class CSIMobileOneComputer : MobileComputer
	{
		public CSIMobileOneComputer(Context context) : base(context)
		{
		}
	}
}
