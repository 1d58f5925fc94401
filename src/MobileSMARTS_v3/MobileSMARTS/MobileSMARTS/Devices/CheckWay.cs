/*
 * Declares a mobile computer type with no members of its own that passes its Android context to
 * the base.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.CheckWay
{
	public class CheckWayID1101MobileComputer : MobileComputer
	{
		public CheckWayID1101MobileComputer(Context context) : base(context)
		{
		}
	}
}
