/*
 * Declares two mobile computer types that add nothing and use the parameterless base constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Urovo
{
	public class UrovoMobileComputer : MobileComputer
	{
		public UrovoMobileComputer() : base()
		{
		}
	}

	public class UrovoUBXSQ46MobileComputer : MobileComputer
	{
		public UrovoUBXSQ46MobileComputer() : base()
		{
		}
	}
}
