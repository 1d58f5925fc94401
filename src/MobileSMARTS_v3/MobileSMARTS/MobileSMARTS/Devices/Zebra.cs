/*
 * Declares a family of mobile computer types that add no members of their own, so they differ from
 * the base and from each other only by their type. All but the last pass an Android context
 * unchanged to the base constructor.
 */
using Android.Content;
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Zebra
{
	public class ZebraMobileComputer : MobileComputer
	{
		public ZebraMobileComputer(Context context) : base(context)
		{
		}
	}

	public class MC33MobileComputer : MobileComputer
	{
		public MC33MobileComputer(Context context) : base(context)
		{
		}
	}

	public class TC20MobileComputer : MobileComputer
	{
		public TC20MobileComputer(Context context) : base(context)
		{
		}
	}

	public class TC25MobileComputer : MobileComputer
	{
		public TC25MobileComputer(Context context) : base(context)
		{
		}
	}

	public class TC55MobileComputer : MobileComputer
	{
		public TC55MobileComputer(Context context) : base(context)
		{
		}
	}

	public class TC56MobileComputer : MobileComputer
	{
		public TC56MobileComputer(Context context) : base(context)
		{
		}
	}

	public class TC8000MobileComputer : MobileComputer
	{
		public TC8000MobileComputer(Context context) : base(context)
		{
		}
	}

	public class TC75MobileComputer : MobileComputer
	{
		public TC75MobileComputer(Context context) : base(context)
		{
		}
	}

	public class EC30MobileComputer : MobileComputer
	{
		public EC30MobileComputer(Context context) : base(context)
		{
		}
	}

	public class MC93MobileComputer : MobileComputer
	{
		public MC93MobileComputer(Context context) : base(context)
		{
		}
	}

	public class MC32N0MobileComputer : MobileComputer
	{
		public MC32N0MobileComputer(Context context) : base(context)
		{
		}
	}

	/// <summary>
	/// Unlike the other types here, this one takes no context and uses the parameterless base
	/// constructor.
	/// </summary>
	public class MotorolaMobileComputer : MobileComputer
	{
		public MotorolaMobileComputer() : base()
		{
		}
	}
}
