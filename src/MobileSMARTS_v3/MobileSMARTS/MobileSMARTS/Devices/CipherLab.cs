/*
 * Declares three mobile computer types with no members of their own. Each takes an Android context
 * and passes it unchanged to the base constructor.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.CipherLab.RS30
{
	public class CipherLab9700MobileComputer : MobileComputer
	{
		public CipherLab9700MobileComputer(Context context) : base(context)
		{
		}
	}

	public class CipherLabRK25MobileComputer : MobileComputer
	{
		public CipherLabRK25MobileComputer(Context context) : base(context)
		{
		}
	}

	public class CipherLabRS50MobileComputer : MobileComputer
	{
		public CipherLabRS50MobileComputer(Context context) : base(context)
		{
		}
	}
}
