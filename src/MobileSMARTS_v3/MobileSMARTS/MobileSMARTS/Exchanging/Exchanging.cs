/*
 * Holds one process-wide exchanger whose progress display is whatever object was last passed to
 * InitExchangeProgressDisplay.
 */
namespace Alnotor.Warehouse.Compact.Exchanging
{
	public static class ExchangeIntentService
	{
		public static void CheckStart()
		{
		}
	}

	public class MainExchangerSingleton
	{
		public static MainExchangerSingleton Current { get; } = new MainExchangerSingleton();

		public object ProgressDisplay { get; private set; }

		public void InitExchangeProgressDisplay(object display)
		{
			ProgressDisplay = display;
		}
	}
}
