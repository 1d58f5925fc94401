using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace MobileSMARTS.Tests
{
	public class UpdateAndCrashTests : IDisposable
	{
		readonly string _site = Terminal.NewData(false);
		readonly Process _server;
		readonly int _port;

		public UpdateAndCrashTests()
		{
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			_port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			_server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileSMARTS.Server.exe") + "\" " + _port + " \"" + _site + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
			Assert.Equal("listening", _server.StandardOutput.ReadLine());
		}

		public void Dispose()
		{
			_server.Kill();
			Directory.Delete(_site, true);
		}

		string Data(string version, int apkSize = 0, string declined = null)
		{
			File.WriteAllText(Path.Combine(_site, "update.xml"), "<ArrayOfSoftwareVersionDescription><SoftwareVersionDescription><ProductName>Mobile SMARTS</ProductName><Version>" + version + "</Version><FilePath>app.apk</FilePath></SoftwareVersionDescription></ArrayOfSoftwareVersionDescription>");
			if (apkSize > 0)
				File.WriteAllBytes(Path.Combine(_site, "app.apk"), new byte[apkSize]);
			var data = Terminal.NewData();
			var main = Directory.CreateDirectory(Path.Combine(data, "sdcard", "MobileSMARTS")).FullName;
			File.WriteAllText(Path.Combine(main, "MobileSMARTS.config"), "<configuration><update url=\"http://127.0.0.1:" + _port + "/update.xml\" /></configuration>");
			if (declined != null)
				File.WriteAllText(Path.Combine(data, "app", "shared_prefs.xml"), "<map><string name=\"LastCheckUpdateVersion\">" + declined + "</string></map>");
			return data;
		}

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
				t.WaitFor("Updates/update.apk application/vnd.android.package-archive)");
				Assert.Equal(300000, new FileInfo(Path.Combine(t.MainPath, "Updates", "update.apk")).Length);
			}
		}

		[Fact]
		public void DownloadShowsProgressAndCancelSaysItStopped()
		{
			using (var t = new Terminal(Data("3.1.0.0", 20000000)))
			{
				Login(t);
				t.Tap("Да");
				t.WaitFor("] Отмена");
				Thread.Sleep(500);
				t.Send("back");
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
				t.WaitFor("(restart crash=True)");
				t.WaitFor("Отправить журналы разработчикам?");
				t.Tap("Да");
				t.WaitFor("(start activity android.intent.action.SEND android.intent.extra.STREAM=file://" + Path.Combine(t.MainPath, "Log", "MobileSMARTS.log"));
				t.WaitFor("## Вход");
				Assert.True(File.Exists(Path.Combine(t.MainPath, "logcat.log")));
			}
		}

		[Fact]
		public void ProcessKilledFromOutsideBringsOfferAtNextStart()
		{
			using (var t = new Terminal(Terminal.NewData()))
			{
				Login(t);
				((Process)typeof(Terminal).GetField("_process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t)).Kill();
				t.WaitExit();
				using (var next = new Terminal(t.Data))
				{
					next.WaitFor("Отправить журналы разработчикам?");
					next.Tap("Нет");
					next.WaitFor("## Вход");
				}
			}
		}

		[Theory]
		[InlineData("2.9", null, false)]
		[InlineData("3.0", null, false)]
		[InlineData("3.0.0.1", null, true)]
		[InlineData("10.0", null, true)]
		[InlineData("3.1", "3.1", false)]
		[InlineData("3.2", "3.1", true)]
		public void StartOffersOnlyNewerNotDeclinedVersion(string version, string declined, bool offered)
		{
			using (var t = new Terminal(Data(version, 0, declined)))
			{
				Login(t);
				if (offered)
					t.WaitFor("Доступно обновление");
				Thread.Sleep(2000);
				Assert.Equal(offered, t.Output.Contains("Доступно обновление"));
			}
		}

		[Theory]
		[InlineData("quit")]
		[InlineData("kill")]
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
