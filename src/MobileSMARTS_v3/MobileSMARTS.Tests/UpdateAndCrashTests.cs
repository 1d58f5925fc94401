/*
 * Tests the update check against a local server and the offer to send logs after a crash. Each
 * test instance serves its own site folder on a free port. Data writes the version list there, an
 * optional package of a given size, and a fresh data folder whose configuration points at the list
 * and may carry a declined version. The installed version is expected to be 3.0.0.0. The crash
 * tests check restart with auto-run, the log offer after an unclean end, and that quit or a logged
 * crash leaves no offer for the next start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace MobileSMARTS.Tests
{
	public class UpdateAndCrashTests : IDisposable
	{
		/// <summary>
		/// A fresh temp folder without the permissions file, used only as the site root.
		/// </summary>
		readonly string _site = Terminal.NewData(false);
		readonly int _port = Terminal.FreePort();
		readonly Process _server;

		public UpdateAndCrashTests()
		{
			_server = Terminal.StartServer(_port, _site);
		}

		public void Dispose()
		{
			_server.Kill();
			Directory.Delete(_site, true);
		}

		string Data(string version, int apkSize = 0, string declined = null)
		{
			File.WriteAllText(Path.Combine(_site, "update.xml"), "<ArrayOfSoftwareVersionDescription><SoftwareVersionDescription><ProductName>Mobile SMARTS</ProductName><Version>" + version + "</Version><FilePath>app.apk</FilePath></SoftwareVersionDescription></ArrayOfSoftwareVersionDescription>");
			// Zero skips the package, so any download attempt fails.
			if (apkSize > 0)
				File.WriteAllBytes(Path.Combine(_site, "app.apk"), new byte[apkSize]);
			var data = Terminal.NewData();
			Terminal.Write(data, "sdcard/MobileSMARTS/MobileSMARTS.config", "<configuration><update url=\"http://127.0.0.1:" + _port + "/update.xml\" /></configuration>");
			if (declined != null)
				Terminal.Write(data, "app/shared_prefs.xml", "<map><string name=\"LastCheckUpdateVersion\">" + declined + "</string></map>");
			return data;
		}

		/// <summary>
		/// Logs into the demo base and waits for the main menu with the update item.
		/// </summary>
		static void Login(Terminal t)
		{
			t.Type("Пользователь", "Кладовщик");
			t.Tap("Войти");
			t.Tap("Основной склад");
			t.WaitFor("] Проверить обновления");
		}

		static string Prefs(Terminal t)
		{
			return File.ReadAllText(Path.Combine(t.Data, "app", "shared_prefs.xml"));
		}

		[Fact]
		public void StartOffersUpdateThatDownloadsAndInstalls()
		{
			using (var t = new Terminal(Data("3.1.0.0", 300000)))
			{
				Login(t);
				t.WaitFor("Доступно обновление приложения с версии 3.0.0.0 до 3.1.0.0");
				t.Tap("Да");
				// The package is saved as update.apk, whatever its name on the server.
				t.WaitFor("Updates/update.apk application/vnd.android.package-archive)");
				Assert.Equal(300000, new FileInfo(Path.Combine(t.MainPath, "Updates", "update.apk")).Length);
			}
		}

		[Fact]
		public void DownloadShowsProgressAndCancelSaysItStopped()
		{
			// Twenty million bytes keep the download running long enough to press back and cancel.
			using (var t = new Terminal(Data("3.1.0.0", 20000000)))
			{
				Login(t);
				t.Tap("Да");
				t.WaitFor("] Отмена");
				Thread.Sleep(500);
				t.Send("back");
				// After back, a new progress line ending in % must still appear, so only Cancel
				// stops the download.
				t.WaitFor("%\n");
				t.Tap("Отмена");
				t.WaitFor("Обновление приложения прервано.");
			}
		}

		[Fact]
		public void DeclinedVersionKeepsNextStartSilentAndMenuCheckReportsFailedDownload()
		{
			using (var t = new Terminal(Data("3.1.0.0")))
			{
				Login(t);
				t.Tap("Больше не спрашивать");
				t.Send("quit");
				t.WaitExit();
				// The declined version is stored in preferences. It silences the check at start,
				// but not the menu check.
				Assert.Contains("<string name=\"LastCheckUpdateVersion\">3.1.0.0</string>", Prefs(t));
				using (var next = new Terminal(t.Data))
				{
					Login(next);
					Thread.Sleep(2000);
					Assert.DoesNotContain("Доступно обновление", next.Output);
					next.Tap("Проверить обновления");
					next.Tap("Да");
					next.WaitFor("Ошибка при скачивании файла обновления приложения.");
				}
			}
		}

		[Fact]
		public void MenuCheckSaysWhenNothingIsNewer()
		{
			using (var t = new Terminal(Data("3.0.0.0")))
			{
				Login(t);
				t.Tap("Проверить обновления");
				t.WaitFor("Новая версия приложения не обнаружена.");
			}
		}

		[Fact]
		public void CrashWithAutorunRestartsAndOffersLogsFirst()
		{
			using (var t = new Terminal(Terminal.NewData(), "-e", "SetAutoRun=true"))
			{
				Login(t);
				t.Send("crash");
				// With auto-run set, the crash restarts the app, which first offers to send logs.
				t.WaitFor("(restart crash=True)");
				t.WaitFor("Отправить журналы разработчикам?");
				t.Tap("Да");
				t.WaitFor("(start activity android.intent.action.SEND_MULTIPLE text/plain android.intent.extra.STREAM=content://com.alnotor.android.MobileSMARTS.fileprovider/MobileSMARTS/Log/MobileSMARTS.log,content://com.alnotor.android.MobileSMARTS.fileprovider/MobileSMARTS/logcat.log");
				t.WaitFor("## Вход");
				Assert.True(File.Exists(Path.Combine(t.MainPath, "logcat.log")));
				Assert.DoesNotContain("Ошибка создания файла logcat", t.Log);
			}
		}

		[Fact]
		public void ProcessKilledFromOutsideBringsOfferAtNextStart()
		{
			var data = Terminal.NewData();
			using (var t = new Terminal(data))
				Login(t);
			using (var t = new Terminal(data))
			{
				t.WaitFor("Отправить журналы разработчикам?");
				t.Tap("Нет");
				t.WaitFor("## Вход");
			}
		}

		[Theory]
		[InlineData("3.0", null, false)]
		[InlineData("10.0", null, true)]
		[InlineData("3.2", "3.1", true)]
		public void StartOffersOnlyNewerNotDeclinedVersion(string version, string declined, bool offered)
		{
			using (var t = new Terminal(Data(version, 0, declined)))
			{
				Login(t);
				if (offered)
					t.WaitFor("Доступно обновление");
				// Waits two seconds so that a missing offer is not just a late one.
				Thread.Sleep(2000);
				Assert.Equal(offered, t.Output.Contains("Доступно обновление"));
			}
		}

		[Theory]
		[InlineData("quit")]
		[InlineData("crash")]
		public void ClosingClearsCrashMarker(string command)
		{
			using (var t = new Terminal(Terminal.NewData()))
			{
				Login(t);
				t.Send(command);
				t.WaitExit();
				if (command == "crash")
					Assert.Contains("UncaughtException: GUI: Java.Lang.RuntimeException: crash", t.Log);
				using (var next = new Terminal(t.Data))
				{
					next.WaitFor("## ");
					Assert.DoesNotContain("Отправить журналы", next.Output);
				}
			}
		}
	}
}
