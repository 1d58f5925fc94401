/*
 * Declares a mobile computer type that adds nothing to the base and uses its parameterless
 * constructor.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.Urovo.i6200s
{
	public class Urovo9000MobileComputer : MobileComputer
	{
		public Urovo9000MobileComputer() : base()
		{
		}
	}
}
