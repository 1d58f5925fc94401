/*
 * Declares a mobile computer type that adds nothing to the base and uses its parameterless
 * constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.CSI
{
	public class Z83MobileComputer : MobileComputer
	{
		public Z83MobileComputer() : base()
		{
		}
	}
}
