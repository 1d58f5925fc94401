/*
 * Declares a mobile computer type that adds nothing to the base and uses its parameterless
 * constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Warehouse.Compact.PiTECH
{
	public class PiTECHMobileComputer : MobileComputer
	{
		public PiTECHMobileComputer() : base()
		{
		}
	}
}
