/*
 * Declares a mobile computer type that adds nothing to the base and uses its parameterless
 * constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Hytera
{
	public class HyteraMobileComputer : MobileComputer
	{
		public HyteraMobileComputer() : base()
		{
		}
	}
}
