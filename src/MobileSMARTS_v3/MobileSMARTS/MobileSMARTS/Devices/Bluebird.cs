/*
 * Declares two mobile computer types that add nothing of their own: one built from an Android
 * context, one without.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Bluebird
{
	public class EF400MobileComputer : MobileComputer
	{
		public EF400MobileComputer(Context context) : base(context)
		{
		}
	}

	public class CK100MobileComputer : MobileComputer
	{
		public CK100MobileComputer() : base()
		{
		}
	}
}
