/*
 * Exercises login and session start-up: the login form's checks, automatic login of a single user
 * without a password, and handlers run at start, exit, login and group entry. It also covers
 * switching bases and restoring an open document after the process dies. Configurations are built
 * from small XML builders, and handler names must match operation names.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MobileSMARTS.Tests
{
	public class LoginTests
	{
		/// <summary>
		/// Root attributes set handlers for the whole base, and group attributes set handlers per
		/// group. The single user belongs to group G, so group handlers apply after login.
		/// </summary>
		static string Handlers(string attributes, string operations, string group = "")
		{
			return "<Configuration " + attributes + "><Users><User Id=\"1\" Name=\"Оператор\" Group=\"G\"><WarehouseId>1</WarehouseId></User></Users><Warehouses><Warehouse Id=\"1\" Name=\"Склад\" /></Warehouses>"
				+ "<Groups><Group Name=\"G\" " + group + " /></Groups><Operations>" + operations + "</Operations></Configuration>";
		}

		/// <summary>
		/// An operation with one interactive message action, optionally followed by more actions
		/// such as a session change.
		/// </summary>
		static string Say(string name, string text, string more = "")
		{
			return "<Operation Name=\"" + name + "\"><Action Interactive=\"true\" Message=\"" + text + "\" />" + more + "</Operation>";
		}

		[Fact]
		public void LoginFormRefusesEmptyAndWrongThenOpensWarehouseList()
		{
			// Uses the demo base: an empty name and a wrong password are refused, and an empty
			// password logs in.
			using (var t = new Terminal(Terminal.NewData()))
			{
				t.Tap("Войти");
				t.WaitFor("Введите имя пользователя.");
				t.Tap("OK");
				t.Type("Пользователь", "Кладовщик");
				t.Type("Пароль", "123");
				t.Tap("Войти");
				t.WaitFor("Неверное имя пользователя или пароль.");
				t.Tap("OK");
				t.Type("Пароль", "");
				t.Tap("Войти");
				t.Tap("Магазин");
				t.WaitFor("## Магазин");
				// Back from the warehouse form returns to login instead of closing the app.
				t.Send("back");
				t.WaitFor("## Вход");
			}
		}

		[Fact]
		public void SingleUserWithoutPasswordOpensMainFormAtOnce()
		{
			var data = Terminal.NewData();
			Terminal.AddBase(data, "One", "one", BaseTests.OneUser("Склад A"));
			using (var t = new Terminal(data))
				Assert.DoesNotContain("Вход", t.WaitFor("## Склад A"));
		}

		[Fact]
		public void UserWithoutWarehousesEndsApp()
		{
			var data = Terminal.NewData();
			// The user has no WarehouseId, so nothing can be opened after login.
			Terminal.AddBase(data, "None", "none", "<Configuration><Users><User Id=\"1\" Name=\"Оператор\" /></Users></Configuration>");
			using (var t = new Terminal(data))
			{
				t.WaitFor("Для данного пользователя недоступен ни один склад.");
				t.Tap("OK");
				Assert.Equal(0, t.WaitExit());
			}
		}

		[Fact]
		public void StartHandlerThenExitHandlerEndApp()
		{
			var data = Terminal.NewData();
			// Start shows its message and then sets EndApp. That runs the exit handler Bye before
			// the process exits with 0.
			Terminal.AddBase(data, "H", "h", Handlers("OnStartHandler=\"Start\" OnExitHandler=\"Bye\"", Say("Start", "Добро пожаловать", "<Action Session=\"EndApp\" Value=\"true\" />") + Say("Bye", "До свидания")));
			using (var t = new Terminal(data))
			{
				t.WaitFor("Добро пожаловать");
				t.Tap("Далее");
				t.WaitFor("До свидания");
				t.Tap("Далее");
				Assert.Equal(0, t.WaitExit());
			}
		}

		[Fact]
		public void GroupHandlerRunsAfterLoginAndLoginHandlerReplacesForm()
		{
			var data = Terminal.NewData();
			// OnStartHandlerName on the group runs after the single user is logged in and before
			// the main form appears.
			Terminal.AddBase(data, "G", "g", Handlers("", Say("Shift", "Смена начата"), "OnStartHandlerName=\"Shift\""));
			using (var t = new Terminal(data))
			{
				t.WaitFor("Смена начата");
				t.Tap("Далее");
				t.WaitFor("## Склад");
			}
			data = Terminal.NewData();
			// A second user is added so automatic login does not apply and the login handler
			// replaces the form. Back from that handler ends the app.
			Terminal.AddBase(data, "L", "l", Handlers("OnLoginHandler=\"Login\"", Say("Login", "Вход по карте")).Replace("</Users>", "<User Id=\"2\" Name=\"Второй\" /></Users>"));
			using (var t = new Terminal(data))
			{
				t.WaitFor("Вход по карте");
				t.Send("back");
				Assert.Equal(0, t.WaitExit());
			}
		}

		[Fact]
		public void ChangeAppReturnsToBaseChoice()
		{
			var data = Terminal.NewData();
			Terminal.AddBase(data, "A", "a", Handlers("OnExitHandler=\"Bye\"", Say("Bye", "До свидания")));
			Terminal.AddBase(data, "B", "b", IntentTests.Configuration("Приход B"));
			using (var t = new Terminal(data))
			{
				t.Tap("A");
				// Changing base runs A's exit handler before the base list returns.
				t.Tap("Сменить базу");
				t.WaitFor("До свидания");
				t.Tap("Далее");
				t.WaitFor("## Выбор базы");
				t.Tap("B");
				t.Tap("Приход B");
				t.WaitFor("Документ «Приход B» открыт");
				// Back, then a second tap, must open the document again in base B.
				t.Send("back");
				t.Tap("Приход B");
				t.WaitFor("Документ «Приход B» открыт");
			}
		}

		[Fact]
		public void LoginHandlerLogsInScannedUser()
		{
			var data = Terminal.NewData();
			// Session="currentUser" makes the action take the scanned value as a user Id.
			Terminal.AddBase(data, "S", "s", Handlers("OnLoginHandler=\"Badge\"", "<Operation Name=\"Badge\"><Action Interactive=\"true\" Message=\"Отсканируйте бейдж\" Session=\"currentUser\" /></Operation>").Replace("</Users>", "<User Id=\"2\" Name=\"Второй\" /></Users>"));
			using (var t = new Terminal(data, "--manufacturer", "zebra technologies", "--model", "tc20"))
			{
				t.WaitFor("Отсканируйте бейдж");
				// No user has Id 9, so a toast is shown and the handler asks again.
				t.Send("scan 9");
				t.WaitFor("(toast Пользователь не выбран)");
				t.WaitFor("Отсканируйте бейдж");
				t.Send("scan 1");
				t.WaitFor("## Склад");
			}
		}

		[Fact]
		public void OpenDocumentComesBackAfterProcessDeathWithin20Minutes()
		{
			var data = Terminal.NewData();
			using (var t = new Terminal(data))
			{
				t.Type("Пользователь", "Кладовщик");
				t.Tap("Войти");
				t.Tap("Магазин");
				t.Tap("Приход");
				t.WaitFor("Документ «Приход» открыт");
				// kill ends the process without a normal exit, and the saved state stays in
				// app/state.
				t.Send("kill");
				t.WaitExit();
			}
			var state = Path.Combine(data, "app", "state");
			// A copy is kept so it can be written back with an older time after the second run.
			var saved = File.ReadAllText(state);
			using (var t = new Terminal(data))
			{
				t.WaitFor("Документ «Приход» открыт");
				t.Send("back");
				t.WaitFor("## Магазин");
				t.Send("quit");
				t.WaitExit();
			}
			// StateTime is in DateTime ticks. Setting it 21 minutes back puts it past the
			// 20-minute window, so the next start shows login instead of the document.
			File.WriteAllText(state, Regex.Replace(saved, "StateTime=\\d+", "StateTime=" + DateTime.Now.AddMinutes(-21).Ticks));
			using (var t = new Terminal(data))
				t.WaitFor("## Вход");
		}
	}
}
