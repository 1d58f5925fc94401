/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.CubotT100
{
	public class CubotT100MobileComputer : MobileComputer
	{
		public CubotT100MobileComputer(Context context) : base(context)
		{
		}
	}
}
