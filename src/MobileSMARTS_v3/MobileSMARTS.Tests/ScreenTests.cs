/*
 * Checks how orientation, side panel, action and bottom bars, fonts and message links follow the
 * configuration file, the stored user preferences and the simulated display. Each test writes
 * those files into a fresh data folder before launching. It then reads the form header line, which
 * carries the form name, orientation and size.
 */
using Xunit;

namespace MobileSMARTS.Tests
{
	public class ScreenTests
	{
		const string Config = "sdcard/MobileSMARTS/MobileSMARTS.config";
		const string Prefs = "app/shared_prefs.xml";

		[Theory]
		[InlineData("Landscape", "", "== BaseForm SensorLandscape 800x480")]
		[InlineData("Landscape", "<boolean name=\"orientationValue21\" value=\"true\" /><int name=\"orientationValue22\" value=\"2\" />", "== BaseForm Portrait 480x800")]
		[InlineData("Auto", "", "== BaseForm Portrait 480x800")]
		public void OrientationFollowsUserPreferenceThenConfiguration(string configured, string preferences, string header)
		{
			// Configured Landscape alone gives SensorLandscape. The two orientation preferences
			// override it with Portrait, and Auto follows the default display as Portrait 480x800.
			var data = Terminal.NewData();
			Terminal.Write(data, Config, "<configuration><style ScreenOrientation=\"" + configured + "\" /></configuration>");
			Terminal.Write(data, Prefs, "<map>" + preferences + "</map>");
			using (var t = new Terminal(data))
				Assert.Contains("## Вход", t.WaitFor(header));
		}

		[Fact]
		public void LandscapeShowsSideMenuUnlessDrawerIsPreferred()
		{
			var data = Terminal.NewData();
			Terminal.Write(data, Config, "<configuration><style ScreenOrientation=\"Landscape\" /></configuration>");
			using (var t = new Terminal(data))
			{
				var screen = t.WaitFor("## Вход");
				// Landscape adds the side panel and a Back item.
				Assert.Contains("| side panel", screen);
				Assert.Contains("] Назад", screen);
			}
			data = Terminal.NewData();
			// The panel preference and the two style flags together remove the side panel, the
			// action bar title and the Back item.
			Terminal.Write(data, Prefs, "<map><int name=\"leftPanelbehavior\" value=\"2\" /></map>");
			Terminal.Write(data, Config, "<configuration><style ScreenOrientation=\"Landscape\" ShowActionBar=\"false\" HideBottomBar=\"true\" /></configuration>");
			using (var t = new Terminal(data))
			{
				var screen = t.WaitFor("] Войти");
				Assert.DoesNotContain("side panel", screen);
				Assert.DoesNotContain("##", screen);
				Assert.DoesNotContain("Назад", screen);
			}
		}

		[Fact]
		public void RotationKeepsFormAndSwitchesLayout()
		{
			// A portrait display of this size starts without a side panel. After rotate, the same
			// login form is laid out in landscape with the panel.
			using (var t = new Terminal(Terminal.NewData(), "--display", "800x1280", "--density", "160"))
			{
				Assert.DoesNotContain("side panel", t.WaitFor("== BaseForm Sensor 800x1280"));
				t.WaitFor("## Вход");
				t.Send("rotate");
				var screen = t.WaitFor("== BaseForm Sensor 1280x800");
				Assert.Contains("| side panel", screen);
				Assert.Contains("## Вход", screen);
			}
		}

		[Fact]
		public void FontsFollowTerminalAndPreferences()
		{
			var data = Terminal.NewData();
			// The list font preference sets the button size, while the 8sp field label is expected
			// for this terminal model.
			Terminal.Write(data, Prefs, "<map><int name=\"list\" value=\"20\" /></map>");
			Terminal.Write(data, Config, "<configuration><android debug=\"true\" /></configuration>");
			using (var t = new Terminal(data, "--manufacturer", "motorola solutions", "--model", "mc32n0", "--sdk", "19"))
			{
				var screen = t.WaitFor("Войти (20sp)");
				Assert.Contains("Пользователь (8sp)", screen);
				Assert.Contains("Model = mc32n0", t.Log);
				Assert.Contains("(hard keyboard on)", t.Output);
			}
		}

		[Fact]
		public void LinkInMessageOpensBrowser()
		{
			var data = Terminal.NewData();
			// The message holds an escaped HTML anchor. Its link text becomes tappable and opens
			// the address through a VIEW activity.
			Terminal.AddBase(data, "Links", "links", "<Configuration OnStartHandler=\"Start\"><Operations><Operation Name=\"Start\"><Action Interactive=\"true\" Message=\"См. &lt;a href=&quot;https://support.example/1&quot;&gt;справку&lt;/a&gt;\" /></Operation></Operations></Configuration>");
			using (var t = new Terminal(data))
			{
				t.Tap("справку");
				t.WaitFor("(start activity android.intent.action.VIEW https://support.example/1)");
			}
		}
	}
}
