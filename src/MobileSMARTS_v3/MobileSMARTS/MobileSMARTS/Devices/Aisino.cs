/*
 * Declares a mobile computer type that adds nothing to the base and uses its parameterless
 * constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Aisino
{
	public class AisinoMobileComputer : MobileComputer
	{
		public AisinoMobileComputer() : base()
		{
		}
	}
}
