/*
 * Declares the AzurPOS device as a MobileComputer with no added behavior.
 */
using Alnotor.Barcoding;

namespace Alnotor.Compact.Core.AzurPOS
{
	public class AzurPosMobileComputer : MobileComputer
	{
		public AzurPosMobileComputer() : base()
		{
		}
	}
}
