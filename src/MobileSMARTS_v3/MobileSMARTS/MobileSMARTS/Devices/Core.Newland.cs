/*
 * Declares a mobile computer type that adds nothing to the base and uses its parameterless
 * constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Newland
{
	public class NQ1000MobileComputer : MobileComputer
	{
		public NQ1000MobileComputer() : base()
		{
		}
	}
}
