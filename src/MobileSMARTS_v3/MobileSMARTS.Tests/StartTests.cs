using Xunit;

namespace MobileSMARTS.Tests
{
	public class StartTests
	{
		[Fact]
		public void FreshStartAsksEachPermissionThenOpensDemoBase()
		{
			using (var t = new Terminal(Terminal.NewData(false)))
			{
				foreach (var permission in new[] { "WRITE_EXTERNAL_STORAGE", "READ_PHONE_STATE", "CAMERA" })
				{
					t.Tap("OK");
					t.WaitFor(permission);
					t.Tap("Allow");
				}
				t.WaitFor("== Splash");
				t.WaitFor("## Вход");
			}
		}

		[Fact]
		public void DeniedStorageEndsApp()
		{
			using (var t = new Terminal(Terminal.NewData(false)))
			{
				t.Tap("OK");
				t.Tap("Deny");
				t.WaitFor("(toast Без разрешения на доступ к файлам дальнейшая работа невозможна!)");
				Assert.Equal(0, t.WaitExit());
			}
		}
	}
}
