/*
 * Covers launch before the main form: runtime permission prompts on a fresh install, start on boot
 * only when auto-run is stored, and ending when storage access is denied.
 */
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
				// Without the permissions file, each permission gets an explanation confirmed with
				// OK and then a system prompt naming it.
				foreach (var permission in new[] { "WRITE_EXTERNAL_STORAGE", "READ_PHONE_STATE", "CAMERA" })
				{
					t.Tap("OK");
					t.WaitFor(permission);
					t.Tap("Allow");
				}
				t.WaitFor("== Splash");
				t.WaitFor("## Вход");
				Assert.DoesNotContain("hard keyboard", t.Output);
			}
		}

		[Fact]
		public void BootStartsAppOnlyWhenAutoRunIsSet()
		{
			var boot = new[] { "-a", "android.intent.action.BOOT_COMPLETED" };
			using (var t = new Terminal(Terminal.NewData(), boot))
			{
				Assert.Equal(0, t.WaitExit());
				// No form header was printed, so a boot start without auto-run shows nothing.
				Assert.DoesNotContain("== ", t.Output);
			}
			var data = Terminal.NewData();
			using (var t = new Terminal(data, "-e", "SetAutoRun=true"))
			{
				t.WaitFor("## Вход");
				t.Send("quit");
				t.WaitExit();
			}
			using (var t = new Terminal(data, boot))
				t.WaitFor("## Вход");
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
