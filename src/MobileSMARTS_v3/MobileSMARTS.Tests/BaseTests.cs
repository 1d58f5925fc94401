/*
 * Drives the launched app through choosing among several bases on the shared storage: which bases
 * are listed, how the choice is remembered, what a broken or unreachable base shows, and how a
 * base's branding files appear. Each test builds its own data folder with the Terminal helpers,
 * starts one or more Terminal processes on it and reads the rendered screens.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace MobileSMARTS.Tests
{
	public class BaseTests
	{
		/// <summary>
		/// Builds a configuration with one user who has no password and is bound to one warehouse.
		/// Opening such a base logs in at once, and the main form header is that warehouse name.
		/// </summary>
		internal static string OneUser(string warehouse)
		{
			return "<Configuration><Users><User Id=\"1\" Name=\"Оператор\"><WarehouseId>1</WarehouseId></User></Users><Warehouses><Warehouse Id=\"1\" Name=\"" + warehouse + "\" /></Warehouses></Configuration>";
		}

		/// <summary>
		/// Adds three bases. The third has a different app type, and the list test expects it to
		/// stay hidden.
		/// </summary>
		static string TwoBases()
		{
			var data = Terminal.NewData();
			Terminal.AddBase(data, "Alpha", "a", OneUser("Склад A"));
			Terminal.AddBase(data, "Beta", "b", OneUser("Склад B"));
			Terminal.AddBase(data, "Other", "c", OneUser("Склад C"), "Other.Product");
			return data;
		}

		[Fact]
		public void ChosenBaseOpensAndIsRememberedForNextStart()
		{
			var data = TwoBases();
			using (var t = new Terminal(data))
			{
				var list = t.WaitFor("## Выбор базы");
				Assert.Contains("] Alpha", t.WaitFor("] Beta"));
				Assert.DoesNotContain("Other", list);
				t.Tap("Beta");
				t.WaitFor("## Склад B");
				t.Send("quit");
				t.WaitExit();
			}
			// A second start on the same data goes straight to the chosen base without the choice
			// screen.
			using (var t = new Terminal(data))
				Assert.DoesNotContain("Выбор базы", t.WaitFor("## Склад B"));
		}

		[Fact]
		public void BackOnBaseListEndsApp()
		{
			using (var t = new Terminal(TwoBases()))
			{
				t.WaitFor("] Beta");
				t.Send("back");
				Assert.Equal(0, t.WaitExit());
			}
		}

		[Fact]
		public void BrokenConfigurationShowsErrorThenList()
		{
			var data = TwoBases();
			// Truncated XML makes Alpha's configuration unreadable.
			File.WriteAllText(Path.Combine(data, "sdcard/MobileSMARTS/Documents/Alpha/Configuration.xml"), "<Configuration><Users>");
			// The listener never sends anything, so opening the remote base stays pending until
			// Stop ends it and the error appears.
			var server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			Terminal.Write(data, "sdcard/MobileSMARTS/Documents/Remote/AppInstance.xml", "<AppInstanceInfo><Id>r</Id><Name>Remote</Name><MSServerAddress>" + server.LocalEndpoint + "</MSServerAddress></AppInstanceInfo>");
			using (var t = new Terminal(data))
			{
				t.Tap("Alpha");
				t.WaitFor("Не удалось открыть базу.");
				t.Tap("Закрыть");
				t.WaitFor("## Выбор базы");
				t.Tap("Remote");
				t.WaitFor("...открытие базы...");
				server.Stop();
				t.WaitFor("Не удалось открыть базу.");
			}
		}

		[Fact]
		public void BrandingOfBaseShowsInActionBarAndSidePanel()
		{
			var data = Terminal.NewData();
			// Landscape is configured so that the side panel, where the side logo is shown,
			// appears.
			Terminal.Write(data, "sdcard/MobileSMARTS/MobileSMARTS.config", "<configuration><style ScreenOrientation=\"Landscape\" /></configuration>");
			var path = Terminal.AddBase(data, "Brand", "brand", OneUser("Склад"));
			Terminal.Write(data, "sdcard/MobileSMARTS/Documents/Brand/Branding/brand.txt", "Склад №1");
			File.WriteAllBytes(Path.Combine(path, "Branding", "logo_side.png"), new byte[] { 0x89, 0x50, 0x4e, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 100, 0, 0, 0, 50 });
			// The expected screen pairs the title from brand.txt in the action bar with the image
			// size the app reports for the side logo.
			using (var t = new Terminal(data))
				Assert.Contains("(image 100x50)", t.WaitFor("## Склад №1"));
		}
	}
}
