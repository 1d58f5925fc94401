/*
 * Checks how the manufacturer, model and firmware passed to the launcher decide terminal
 * behaviour. This covers firmware warnings, camera scanning on a phone, hardware keys, plugin
 * scanners that are connected or downloaded, kiosk locking and scanner toggling. Most tests
 * confirm the choice through the device line in the app log.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MobileSMARTS.Tests
{
	public class TerminalTests
	{
		[Fact]
		public void Tc55OnOldFirmwareIsRecognisedAndWarned()
		{
			using (var t = new Terminal(Terminal.NewData(), "--manufacturer", "zebra technologies", "--model", "tc55", "--sdk", "18", "--release", "4.3"))
			{
				t.WaitFor("прошивка версии 4.3");
				t.Tap("OK");
				t.WaitFor("## Вход");
				Assert.Contains("Device: TC55MobileComputer", t.Log);
			}
		}

		[Fact]
		public void PhoneCameraReadsWiFiBarcodeFromFloatingButton()
		{
			using (var t = new Terminal(Terminal.NewData(), "--manufacturer", "samsung", "--model", "sm-a505f"))
			{
				t.Type("Пользователь", "Кладовщик");
				t.Tap("Войти");
				t.Tap("Основной склад");
				// Without a hardware scanner, the main form offers a Scan button that opens the
				// camera.
				t.Tap("Сканировать");
				t.WaitFor("Камера");
				t.Send("scan WIFI:T:WPA;P:PASS:1;;");
				// A WiFi code without an S field is shown as plain barcode text. With S, the
				// network name is shown instead.
				t.WaitFor("Штрихкод: WIFI:T:WPA;P:PASS:1;;");
				t.Send("scan WIFI:S:cafe;T:WPA;P:pw;;");
				t.WaitFor("Сеть: cafe");
			}
		}

		[Fact]
		public void TerminalEnterKeyLogsInAndEscapeActsAsBack()
		{
			var data = Terminal.NewData();
			// apps.txt lists installed packages as package, version and service name.
			File.WriteAllText(Path.Combine(data, "apps.txt"), "com.alnotor.plugin.newland 1.0 alnotor.com.plugin.newlandn2sbarcodescanner\n");
			using (var t = new Terminal(data, "--manufacturer", "alps", "--model", "simphone"))
			{
				t.WaitFor("] Войти");
				// Enter and DpadCenter act as the login button here, and Escape acts as back.
				t.Send("key Enter");
				t.Type("Пользователь", "Кладовщик");
				t.Send("key DpadCenter");
				t.WaitFor("## Выбор склада");
				t.Send("key Escape");
				t.WaitFor("## Вход");
			}
		}
	}

	public class ModelTableTests
	{
		/// <summary>
		/// Device arguments for a model whose scanner is served by a plugin.
		/// </summary>
		static readonly string[] Datalogic = { "--manufacturer", "datalogic", "--model", "any" };

		[Fact]
		public void PluginModelDownloadsMissingPluginFromServer()
		{
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			var apk = "com.alnotor.android.MobileSMARTS.v3.Datalogic.apk";
			File.WriteAllText(Path.Combine(folder, apk), "apk");
			var port = Terminal.FreePort();
			var server = Terminal.StartServer(port, folder);
			try
			{
				var data = Terminal.NewData();
				// The update address points at the local server, where the plugin package is
				// waiting.
				Terminal.Write(data, "sdcard/MobileSMARTS/MobileSMARTS.config", "<configuration><update url=\"http://127.0.0.1:" + port + "/versions.xml\" /></configuration>");
				using (var t = new Terminal(data, Datalogic))
				{
					t.WaitFor("требуется скачать плагин " + apk);
					t.Tap("Да");
					// After Yes, the package is saved under Updates and handed on with the Android
					// package MIME type.
					t.WaitFor("Updates/" + apk + " application/vnd.android.package-archive");
					t.WaitFor("## Вход");
					Assert.Equal("apk", File.ReadAllText(Path.Combine(t.MainPath, "Updates", apk)));
				}
			}
			finally
			{
				server.Kill();
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void PluginModelConnectsToInstalledPlugin()
		{
			var data = Terminal.NewData();
			File.WriteAllText(Path.Combine(data, "apps.txt"), "com.alnotor.plugin.datalogic 1.0 alnotor.com.plugin.datalogicscanner\n");
			using (var t = new Terminal(data, Datalogic))
			{
				t.WaitFor("(start service alnotor.com.plugin.datalogicscanner");
				t.WaitFor("## Вход");
				Assert.Contains("Device: PluginBarcodeMobileComputer", t.Log);
			}
		}

		[Fact]
		public void KioskLocksAndUnlocksOnExit()
		{
			using (var t = new Terminal(Terminal.NewData(), "--manufacturer", "newland", "--model", "nquire 300"))
			{
				t.WaitFor("] Войти");
				t.Send("back");
				t.WaitExit();
				// (?s) lets .* span lines, so lock on and lock off only need to appear in that
				// order.
				Assert.Matches("(?s)Device: Nq300MobileComputer.*lock mode on.*lock mode off", t.Log);
			}
		}

		[Fact]
		public void UnknownZebraIsHardwareScannerTurnedOnAndOff()
		{
			using (var t = new Terminal(Terminal.NewData(), "--manufacturer", "zebra technologies", "--model", "tc99"))
			{
				t.WaitFor("## Вход");
				// Tapping turns the scanner off, so the scan is ignored and the button label
				// changes.
				t.Tap("Сканер: вкл");
				t.Send("scan Кладовщик");
				Assert.Contains("] Сканер: выкл", t.WaitFor("## Вход"));
				t.Tap("Сканер: выкл");
				t.Send("scan Кладовщик");
				// Once the scanner is on again, the scanned text fills the user name and logs in.
				t.WaitFor("## Выбор склада");
				Assert.Contains("Device: ZebraMobileComputer", t.Log);
			}
		}
	}
}
