/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.M3
{
	public class M3MobileComputer : MobileComputer
	{
		public M3MobileComputer(Context context) : base(context)
		{
		}
	}
}
