/*
 * Declares five mobile computer types with no members of their own. Each is built from an Android
 * context that goes straight to the base constructor, so they differ from the base and from each
 * other only by type.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Chainway
{
	public class ChainwayMobileComputer : MobileComputer
	{
		public ChainwayMobileComputer(Context context) : base(context)
		{
		}
	}

	public class ChainwayC71MobileComputer : MobileComputer
	{
		public ChainwayC71MobileComputer(Context context) : base(context)
		{
		}
	}

	public class ChainwayC72MobileComputer : MobileComputer
	{
		public ChainwayC72MobileComputer(Context context) : base(context)
		{
		}
	}

	public class ChainwayC6000MobileComputer : MobileComputer
	{
		public ChainwayC6000MobileComputer(Context context) : base(context)
		{
		}
	}

	public class ChainwayC4050MobileComputer : MobileComputer
	{
		public ChainwayC4050MobileComputer(Context context) : base(context)
		{
		}
	}
}
