/*
 * Checks how the app reacts to launch intents: deep links that register or update a base from a
 * server, and extras that pick a base by Id, keep auto-run or hand a document back to a caller. It
 * also covers failures that fall back to the normal login. The constructor serves two bases from a
 * temp folder through a server process on a free port, and Dispose stops that process and removes
 * the folder. A second free port with nothing listening plays the unreachable host, and the
 * connection string parser is also tested directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Alnotor.Warehouse.Compact.Services;
using Xunit;

namespace MobileSMARTS.Tests
{
	public sealed class IntentTests : IDisposable
	{
		const string View = "android.intent.action.VIEW";
		readonly string _folder = Path.Combine(Path.GetTempPath(), "srv-" + Guid.NewGuid().ToString("N"));
		readonly int _port = Terminal.FreePort();
		/// <summary>
		/// Obtained like _port but never listened on, so connections to it are refused.
		/// </summary>
		readonly int _down = Terminal.FreePort();
		readonly Process _server;

		public IntentTests()
		{
			// Each base gets a description file next to a subfolder that holds its configuration.
			foreach (var b in new[] { "b1", "b2" })
			{
				Directory.CreateDirectory(Path.Combine(_folder, b));
				File.WriteAllText(Path.Combine(_folder, b + ".xml"), "<AppInstanceInfo><Id>" + b + "</Id><Name>Склад " + b + "</Name><AppTypeId>MobileSMARTS.Warehouse</AppTypeId></AppInstanceInfo>");
				File.WriteAllText(Path.Combine(_folder, b, "Configuration.xml"), Configuration("Приёмка " + b));
			}
			_server = Terminal.StartServer(_port, _folder);
		}

		/// <summary>
		/// One user with an empty password in group g. The group's only document type becomes the
		/// menu item that tests wait for as "] name".
		/// </summary>
		internal static string Configuration(string documentType)
		{
			return "<Configuration><Users><User Id=\"1\" Name=\"Оператор\" Password=\"\" Group=\"g\"><WarehouseId>1</WarehouseId></User></Users><Warehouses><Warehouse Id=\"1\" Name=\"Склад\" /></Warehouses><Groups><Group Name=\"g\"><DocumentType Name=\"" + documentType + "\" /></Group></Groups></Configuration>";
		}

		static string Description(Terminal t, string folder)
		{
			return File.ReadAllText(Path.Combine(t.MainPath, "Documents", folder, "AppInstance.xml"));
		}

		[Fact]
		public void DeepLinkRegistersBaseAndOpensIt()
		{
			using (var t = new Terminal(Terminal.NewData(), "-a", View, "-d", "mobilesmarts://127.0.0.1:" + _port + "/b1"))
			{
				t.WaitFor("] Приёмка b1");
				Assert.Contains("<MSServerAddress>127.0.0.1:" + _port + "</MSServerAddress>", Description(t, "b1"));
			}
		}

		[Fact]
		public void IntentOpensBaseByIdWithoutListAndKeepsAutoRun()
		{
			var data = Terminal.NewData();
			Terminal.AddBase(data, "one", "one", Configuration("Приёмка one"));
			Terminal.AddBase(data, "two", "two", Configuration("Приёмка two"));
			// AppId selects base "two" without showing the list, and SetAutoRun=true is kept for
			// later starts.
			using (var first = new Terminal(data, "-a", "com.alnotor.mobilesmarts", "-e", "AppId=two", "-e", "SetAutoRun=true"))
			{
				first.WaitFor("] Приёмка two");
				first.Send("quit");
				first.WaitExit();
				using (var next = new Terminal(data))
				{
					// Without extras the next start opens the same base, and a crash makes the app
					// restart itself.
					next.WaitFor("] Приёмка two");
					next.Send("crash");
					next.WaitFor("(restart");
				}
			}
		}

		[Fact]
		public void IntentDocumentOpensAfterLoginAndGoesBackToCaller()
		{
			const string document = "<Document><Id>d1</Id><DocumentTypeName>Приход</DocumentTypeName></Document>";
			// The new data holds no base, so AppId=demo leads to the demo login form. IntentReply
			// names the activity that gets the document back.
			using (var t = new Terminal(Terminal.NewData(), "-a", "com.alnotor.mobilesmarts", "-e", "AppId=demo", "-e", "IntentDocument=" + document, "-e", "IntentReply=com.example.Reply"))
			{
				t.Type("Пользователь", "Кладовщик");
				t.Tap("Войти");
				t.Tap("Магазин");
				t.WaitFor("Документ «Приход» открыт");
				t.Send("back");
				// Back from the document starts the reply activity. For com.example.Reply the
				// component is package com.example with that class, and the extra carries the
				// document XML.
				t.WaitFor("(start activity com.example/com.example.Reply IntentDocument=" + document + ")");
			}
		}

		[Fact]
		public void DeepLinkToKnownBaseUpdatesItInPlace()
		{
			var data = Terminal.NewData();
			// Folder "old" already holds base Id b1 without a configuration, so the link must
			// update it instead of creating folder b1.
			Terminal.AddBase(data, "old", "b1", null);
			using (var t = new Terminal(data, "-a", View, "-d", "mobilesmarts://127.0.0.1:" + _port + "/b1"))
			{
				t.WaitFor("] Приёмка b1");
				Assert.Contains("<MSServerAddress>127.0.0.1:" + _port + "</MSServerAddress>", Description(t, "old"));
				Assert.False(Directory.Exists(Path.Combine(t.MainPath, "Documents", "b1")));
			}
		}

		[Fact]
		public void AlternativeHostAnswersWhenMainIsDown()
		{
			// The main host is the dead port and the alternative is the live server. The saved
			// address is the one that answered.
			using (var t = new Terminal(Terminal.NewData(), "-a", View, "-d", "mobilesmarts://127.0.0.1:" + _down + ",127.0.0.1:" + _port + "/b2"))
			{
				t.WaitFor("] Приёмка b2");
				Assert.Contains("<MSServerAddress>127.0.0.1:" + _port + "</MSServerAddress>", Description(t, "b2"));
			}
		}

		[Theory]
		[InlineData(true, "b2", "Connection refused")]
		[InlineData(false, "nope", "База с идентификатором nope не найдена")]
		public void UnansweredDeepLinkStartsAsUsualAndLogsWhy(bool down, string id, string why)
		{
			// Either nothing listens, so the connection is refused, or the server lacks the Id.
			// Both cases land on the login form, log the reason and leave no base folder.
			using (var t = new Terminal(Terminal.NewData(), "-a", View, "-d", "mobilesmarts://127.0.0.1:" + (down ? _down : _port) + "/" + id))
			{
				t.WaitFor("## Вход");
				Assert.Contains(why, t.Log);
				Assert.False(Directory.Exists(Path.Combine(t.MainPath, "Documents", id)));
			}
		}

		[Fact]
		public void ConnectionStringListsAlternativeHosts()
		{
			// Hosts after the first comma-separated one are alternatives, and the path after the
			// slash is the base Id.
			var cs = MSConnectionString.Parse("mobilesmarts://a:1,b:2,c:3/id");
			Assert.Equal(new object[] { "mobilesmarts", "a:1", "id", true }, new object[] { cs.UrlScheme, cs.MainHost, cs.BaseIdentifierAsString, cs.HaveAltHosts });
			Assert.Equal(new[] { "b:2", "c:3" }, cs.AltHosts);
		}

		[Theory]
		[InlineData("mobilesmarts://a:1")]
		[InlineData("mobilesmarts://a:1/")]
		[InlineData("mobilesmarts:///id")]
		[InlineData("a:1/id")]
		public void MalformedConnectionStringThrows(string s)
		{
			// Each case lacks a part the parser requires: the Id, a non-empty Id, the host, or the
			// scheme.
			Assert.Throws<FormatException>(() => MSConnectionString.Parse(s));
		}

		public void Dispose()
		{
			_server.Kill();
			_server.WaitForExit();
			Directory.Delete(_folder, true);
		}
	}
}
