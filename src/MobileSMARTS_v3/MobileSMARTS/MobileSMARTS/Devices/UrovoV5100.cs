/*
 * Declares a mobile computer type that adds nothing and passes its Android context to the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.UrovoV5100
{
	public class UrovoV5100MobileComputer : MobileComputer
	{
		public UrovoV5100MobileComputer(Context context) : base(context)
		{
		}
	}
}
