using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Alnotor.Barcoding;
using Alnotor.CompactForms;
using Alnotor.CompactForms.ActionBar;
using Alnotor.CompactForms.CrashDetect;
using Alnotor.Infrastructure;
using Alnotor.Licensing;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact.Camera;
using Alnotor.Warehouse.Compact.Config;
using Alnotor.Warehouse.Compact.Controls;
using Alnotor.Warehouse.Compact.Exchanging;
using Alnotor.Warehouse.Compact.Forms;
using Alnotor.Warehouse.Compact.Infrastructure.AppSelection;
using Alnotor.Warehouse.Compact.Newland;
using Alnotor.Warehouse.Compact.Plugins;
using Alnotor.Warehouse.Compact.Services;
using Alnotor.Warehouse.Compact.Preferences;
using Alnotor.Warehouse.Compact.ZebraMC36;
using Alnotor.Warehouse.Compact.Honeywell;
using Alnotor.Compact.Core.M3;
using Alnotor.Compact.Core.CipherLab.RS30;
using Alnotor.Compact.Core.Urovo.i6200s;
using Alnotor.Compact.Core.UrovoV5100;
using Alnotor.Compact.Core.Zebra;
using Alnotor.Compact.Core.Chainway;
using Alnotor.Compact.Core.Atol;
using Alnotor.Warehouse.Compact.PiTECH;
using Android.Support.V7.App;
using Alnotor.Warehouse.Compact.Alps;
using Alnotor.Warehouse.Compact.MobilebaseDS9;
using Alnotor.Compact.Hardware.CSI;
using Alnotor.Compact.Core.AzurPOS;
using Alnotor.Compact.Core.BixolonXQ840;
using Alnotor.Compact.Core.Bluebird;
using Alnotor.Compact.Core.CheckWay;
using Alnotor.Compact.Core.CSI;
using Alnotor.Compact.Core.CubotT100;
using Alnotor.Compact.Core.Hytera;
using Alnotor.Compact.Core.Newland;
using Alnotor.Compact.Core.Aisino;
using Alnotor.Compact.Core.Urovo;
using Android;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Net;

namespace Alnotor.Warehouse.Compact
{
	/// <summary>
	/// Makes the activity the launcher entry point. It also answers an action named after ExtraKey
	/// and VIEW intents that use the app's own URI scheme, both handled in TryParseIntent. The
	/// ConfigurationChanges list means that rotation and keyboard changes call
	/// OnConfigurationChanged and do not recreate the activity. The class also implements the Java
	/// uncaught-exception interface so InitUnhandledExceptionHandler can register it as the handler
	/// for Java threads.
	/// </summary>
	[IntentFilter(new[] { "android.intent.action.MAIN" }, Categories = new[] { "android.intent.category.EVOTOR", "android.intent.category.DEFAULT", "android.intent.category.LAUNCHER" })]
	[Activity(MainLauncher = true, Label = "Mobile SMARTS",
		Icon = "@drawable/MobileSMARTS",
		Theme = "@style/AppTheme.NoActionBar",
		Name = "alnotor.warehouse.compact.BaseForm",
		ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize | ConfigChanges.Orientation,
		WindowSoftInputMode = SoftInput.AdjustPan, HardwareAccelerated = true)]
	[IntentFilter(new[] { "com.alnotor.mobilesmarts" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	[IntentFilter(new[] { "android.intent.action.VIEW" }, Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" }, DataScheme = "mobilesmarts")]
	[MetaData("ru.evotor.launcher.BACKGROUND_COLOR", Value = "#30541B")]
	public class BaseForm : Alnotor.CompactForms.MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
	{
		// Listens for USB state broadcasts. OnCreate registers it before anything else and
		// OnDestroy unregisters it, so the registration lasts as long as this activity instance.
		MobileSMARTS.UsbBroadcastReceiver _usbCheckState = new MobileSMARTS.UsbBroadcastReceiver();

		// TryParseIntent matches incoming intent actions against this value by prefix, so any
		// action that starts with it is read as a launch from another app carrying session extras.
		public const string ExtraKey = "com.alnotor.mobilesmarts";
		// Built in InitLayout and read later by SetPrimaryColorTextState and UpdateActionBar. It
		// stays null until InitLayout has run on the UI thread, which is why UpdateActionBar
		// checks it for null.
		Android.Support.Design.Widget.NavigationView _navigationView;
		// Holds the result of MainApp.StartupInitialize from InitializeThread. AfterOnLoad reads
		// it to choose between the normal database flow and the error form or exit.
		bool _startupInitialized;
		// InitDefaultFonts and ResetFonts build every default and active font with this typeface
		// name.
		const string FontName = "Tahoma";

		// The progress dialog of the current update download. It is shared by the update handlers,
		// CheckUpdate_DownloadProgress and CheckUpdate_DownloadComplete, and DownloadComplete sets
		// it back to null.
		ProgressMessage progress;
		// The file the current update is being downloaded to. CheckUpdate_DownloadComplete passes
		// it to the installer, so it must be set before CheckUpdate.Download or DownloadChunked
		// starts.
		string updateFilePath;
		// GetMaintViewlayout stores the previous toolbar's menu here before it swaps toolbars.
		// OnCreateOptionsMenu copies the items into the new menu once and then clears this field.
		Android.Views.IMenu oldMenu;

		#region HardScannerSupport
		// Depends on Device.Current, the camera-side device, and not on CommonDevice, so a
		// handheld with a hardware scanner can still report no camera.
		public override bool HasCamera
		{
			get
			{
				return Device.Current != null;
			}
		}

		public override void GlobalCameraClick()
		{
			AndroidCameraScanner.GlobalCameraClick();
		}

		public override void InitGlobalCameraScannerIfNeed()
		{
			AndroidCameraScanner.Create();
		}

		// False until hardware detection has set CommonDevice.Current, and also false when the
		// detected device has no hardware scanner.
		public override bool IsHardScannerPresent
		{
			get
			{
				MobileComputer c = CommonDevice.Current;
				return c != null && c.IsHardwareScanner;
			}
		}

		public override void TurnOnScanner()
		{
			MobileComputer c = CommonDevice.Current;
			if (c != null) c.TurnOnScanner();
		}

		public override void TurnOffScanner()
		{
			MobileComputer c = CommonDevice.Current;
			if (c != null) c.TurnOffScanner();
		}

		// Returns false when there is no device or the device exposes no scanner object, so
		// callers need no null checks of their own.
		public override bool IsTurnedOnScanner
		{
			get
			{
				MobileComputer c = CommonDevice.Current;
				if (c != null)
				{
					var s = c.Scanner;
					if (s != null)
						return s.IsTurnedOn;
				}
				return false;
			}
		}

		public override bool IsBluetoothScannerEnabled
		{
			get
			{
				return PreferenceUtils.Instance.ExternalScannerEnabled;
			}
		}

		// Does nothing until AfterInitHardwareThread has created the BottomBar. Before that, or if
		// bottomBar holds a different type, the RFID picture request is dropped.
		public override void ShowRfidPicture(int level)
		{
			var bar = bottomBar as BottomBar;
			if (bar != null) bar.ShowRfidPicture(level);
		}

		public override void HideRfidPicture()
		{
			var bar = bottomBar as BottomBar;
			if (bar != null) bar.HideRfidPicture();
		}

		// Chooses a default orientation. A recognised "ScreenOrientation" value in the style
		// section of the configuration wins first, then the device's preferred orientation, then
		// Landscape for kiosks. Otherwise the screen size decides: Sensor at 6.5 or more, Portrait
		// below that. For example, an empty config value, no device preference, no kiosk and a
		// screen size of 5 give Portrait, while 8 gives Sensor.
		public override ScreenOrientation ScreenOrientationDefault
		{
			get
			{
				// Ориентацию можно переопределить в прошивке робота для кассовых терминалов
				var screenOrientation = ScreenOrientation.Unspecified;

				// Заданная в файле конфигурации ориентация
				var config_so = MainApp.Configuration["style"]["ScreenOrientation"];

				if (!String.IsNullOrEmpty(config_so))
				{
					if (string.Compare(config_so, "Landscape", StringComparison.OrdinalIgnoreCase) == 0)
						screenOrientation = ScreenOrientation.SensorLandscape;
					else if (string.Compare(config_so, "Portrait", StringComparison.OrdinalIgnoreCase) == 0)
						screenOrientation = ScreenOrientation.Portrait;
					else if (string.Compare(config_so, "Auto", StringComparison.OrdinalIgnoreCase) == 0)
						screenOrientation = ScreenOrientation.Unspecified;
				}

				// Unspecified at this point means the config value was empty, "Auto" or
				// unrecognised, so "Auto" behaves the same as leaving the setting out.
				if (screenOrientation == ScreenOrientation.Unspecified)
				{
					var applyConfigOrientation = true;

					// The device's preference is a nullable value that is cast to
					// ScreenOrientation. When it is present, the kiosk and screen-size rules are
					// skipped entirely.
					if ((CommonDevice.Current != null) && (CommonDevice.Current.PreferredScreenOrientation != null))
					{
						var deviceOrientation = CommonDevice.Current.PreferredScreenOrientation;

						if (deviceOrientation != null)
						{
							applyConfigOrientation = false;
							screenOrientation = (ScreenOrientation)deviceOrientation;
						}
					}

					if (applyConfigOrientation)
					{
						if (FormOptions.Kiosk)
						{
							screenOrientation = ScreenOrientation.Landscape;
						}
						else
						{
							var screensize = GetScreenSize();
							// GetScreenSize comes from the base activity. Only the 6.5 threshold
							// matters here: large screens may rotate freely, while smaller ones
							// are held in portrait.
							screenOrientation = screensize >= 6.5 ? ScreenOrientation.Sensor : ScreenOrientation.Portrait;
						}
					}
				}

				return screenOrientation;
			}
		}

		/// <summary>
		/// Получить из настроек сохранённую преференцию пользователя для из меню настроек программы
		/// Если преференция не установлена, примет значение 0 (Auto).
		/// </summary>
		public int ScreenOrientationPreferenced
		{
			// Reads two keys: a flag saying whether the user has overridden orientation, and the
			// chosen list index. The index is shifted by one so that 0 can mean "no override". For
			// example, flag true and index 1 return 2, which UpdateOrientation maps to
			// SensorLandscape. Flag false returns 0 whatever the stored index is.
			get
			{
				var sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

				if (sharedPreferences.GetBoolean("orientationValue21", false))
					return sharedPreferences.GetInt("orientationValue22", 0) + 1;

				return 0;
			}
		}

		public void UpdateOrientation()
		{
			// По умолчанию используем ориентацию, которая настраивается в параметрах конфигурации, и в параметрах железа
			var service_so = ScreenOrientation.Unspecified;
			// A user value above zero replaces all defaults. Values 2 and 3 map to SensorLandscape
			// and Portrait. A value of 1 matches no case, so the orientation stays Unspecified and
			// ScreenOrientationDefault is not consulted.
			var user_so = ScreenOrientationPreferenced;

			// Если в настоящий момент установлена преференция пользователя, отличная от "Авто", то будем использовать её
			if (user_so > 0)
			{
				switch (user_so)
				{
					case 2: service_so = ScreenOrientation.SensorLandscape; break;
					case 3: service_so = ScreenOrientation.Portrait; break;
				}
			}
			else
				service_so = ScreenOrientationDefault;

			// Orientation is listed in ConfigurationChanges, so a change here arrives in
			// OnConfigurationChanged instead of recreating the activity.
			RequestedOrientation = service_so;
		}

		public override void UpdateScreenOrientation()
		{
			UpdateOrientation();

			// The panel layout depends on whether the screen is landscape, because the side menu
			// only shows in landscape. It is rebuilt after the orientation request and then the
			// theme is reapplied to the new views.
			_panelLayout = GetMaintViewlayout(_layoutMain, _navigationMenuManager, this.IsLandscape());
			UpdateTheme();
		}

		/// <summary>
		/// апдейт параметров показа левой панели приложения на основе конфига устройства или жесткой настройки
		/// </summary>
		public override void UpdateLeftMenuConfig()
		{
			// Sets showQuickActionsMenu from the "leftPanelbehavior" preference: 0 means use
			// LeftMenuLandscapeShowDefault, 1 means show, and any other index means hide. A
			// missing key also falls back to the default. For example, a stored 2 hides the side
			// menu even when the configuration asks for it.
			bool? fShowMenu = null;

			var sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
			if (sharedPreferences.Contains("leftPanelbehavior"))
			{
				var idx = sharedPreferences.GetInt("leftPanelbehavior", 1);
				if (idx == 0)
					fShowMenu = LeftMenuLandscapeShowDefault;
				else
					fShowMenu = (idx == 1);
			}
			else
				fShowMenu = LeftMenuLandscapeShowDefault;

			if (fShowMenu != null)
				showQuickActionsMenu = (bool)fShowMenu;
			else
				showQuickActionsMenu = LeftMenuLandscapeShowDefault;
		}

		/// <summary>
		/// Значение по умолчанию из конфига при настройке отображения левой панели в приложении
		/// </summary>
		public override bool LeftMenuLandscapeShowDefault
		{
			// Kiosks never show the side menu. Otherwise the device's
			// PreferredLeftMenuLandscapeHidden setting wins, inverted. Without it,
			// "ShowQuickActionsMenu" in the style section is parsed as a boolean. An empty or
			// unparsable value leaves the result true.
			get
			{
				bool fShowMenu = true;

				if (FormOptions.Kiosk)
				{
					fShowMenu = false;
				}
				else
				{
					bool applyConfigOrientation = true;

					if ((CommonDevice.Current != null) && (CommonDevice.Current.PreferredLeftMenuLandscapeHidden != null))
					{
						var deviceShowQuickMenuSetting = CommonDevice.Current.PreferredLeftMenuLandscapeHidden;

						if (deviceShowQuickMenuSetting != null)
						{
							applyConfigOrientation = false;
							fShowMenu = !(bool)deviceShowQuickMenuSetting;
						}
					}

					if (applyConfigOrientation)
					{
						var config_ShowQuickActionsMenu = MainApp.Configuration["style"]["ShowQuickActionsMenu"];
						bool b;
						if (!string.IsNullOrEmpty(config_ShowQuickActionsMenu) && bool.TryParse(config_ShowQuickActionsMenu, out b))
							fShowMenu = b;
					}
				}

				return fShowMenu;
			}
		}

		public override bool? ActionBarHidingConfigured
		{
			get
			{
				// ForceHideActionBar overrides everything. Otherwise an empty ShowActionBar
				// returns null, meaning "not configured", and any other value hides the bar unless
				// it equals "true" in any letter case. For example, "TRUE" shows the bar and "yes"
				// hides it.
				if (MainApp.Configuration["style"].GetBoolean("ForceHideActionBar"))
					return true;
				else
				{
					var config_ShowActionBar = MainApp.Configuration["style"]["ShowActionBar"];
					if (string.IsNullOrEmpty(config_ShowActionBar))
						return null;
					else
						return config_ShowActionBar.ToLower() != "true";
				}
			}
		}

		public override bool ActionBarShowDefault
		{
			get
			{
				// The hardware-forced setting comes first. When nothing is configured the action
				// bar is shown.
				if (ActionBarHidingHardwareForced)
					return false;
				else
				{
					bool? configuredActionBarHidden = ActionBarHidingConfigured;
					if (configuredActionBarHidden == null)
						return true;
					else
						return !(bool)configuredActionBarHidden;
				}
			}
		}

		// Kiosks always hide the action bar. With a detected device, only an explicit
		// PreferredActionBarHidden hides it. With no device yet, it is hidden only on low-density
		// displays.
		public override bool ActionBarHidingHardwareForced
		{
			get
			{
				bool actionBarHidden = false;

				if (FormOptions.Kiosk)
				{
					actionBarHidden = true;
				}
				else
				{
					var c = CommonDevice.Current;
					if (c != null)
					{
						if (c.PreferredActionBarHidden != null)
						{
							actionBarHidden = (bool)c.PreferredActionBarHidden;
						}
					}
					else
						actionBarHidden = Resources.DisplayMetrics.DensityDpi == Android.Util.DisplayMetricsDensity.Low;
				}

				return actionBarHidden;
			}
		}

		public override bool? BottomBarHidingConfigured
		{
			get
			{
				// Null means the configuration says nothing. Only the text "true", in any letter
				// case, counts as a request to hide the bottom bar.
				var config_bottomHide = MainApp.Configuration["style"]["HideBottomBar"];
				if (String.IsNullOrEmpty(config_bottomHide))
					return null;
				else
					return config_bottomHide.ToLower() == "true";
			}
		}

		public override ViewStates BottomBarVisibility
		{
			get
			{
				// Gone only for an explicit "true" in the configuration. A null or false value
				// keeps the bar visible.
				return ((BottomBarHidingConfigured != null) && (bool)BottomBarHidingConfigured) ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		public override string CurrentAppId
		{
			get
			{
				return MainApp.ApplicationId;
			}
		}
		#endregion

		public override void ShowFloatingButton()
		{
			FloatingActionButton.Default.Show();
		}

		public override void HideFloatingButton()
		{
			FloatingActionButton.Default.Hide();
		}

		public override Android.Graphics.Drawables.Drawable FloatingButtonDrawable
		{
			get
			{
				return FloatingActionButton.Default.FloatingButtonDrawable;
			}
			set
			{
				FloatingActionButton.Default.SetFloatingButtonDrawable(value);
			}
		}

		// Queued on the thread pool so the handlers subscribed to the floating button do not run
		// on, or block, the thread that raised the click.
		protected override void RaiseFloatingButtonClickEvent()
		{
			System.Threading.ThreadPool.QueueUserWorkItem((x) =>
			{
				FloatingActionButton.Default.RaiseFloatingButtonClickEvent();
			});
		}

		// Returns false straight away on devices with a hardware scanner. Otherwise the
		// floating-button click fires only while the camera preview is showing, and true reports
		// that the click was raised.
		public override bool RaiseFloatingButtonClickIfScannerActive()
		{
			bool? isScannerActive = false;
			if (CommonDevice.Current != null)
			{
				isScannerActive = CommonDevice.Current.IsHardwareScanner;
			}
			if (isScannerActive == true)
			{
				return false;
			}
			if (Device.Current != null && Device.Current.IsShowing)
			{
				CompactForms.FloatingActionButton.Default.RaiseFloatingButtonClickEvent();
				return true;
			}

			return false;
		}

		// Fills in the storage paths for the app, then either saves it as new or, when an app with
		// the same Id is already registered, keeps the old configuration and documents folders
		// through UpdateBase.
		static void RegisterNewApp(AppInstanceInfo selected)
		{
			// Passing true for both arguments lets the list fall back to extracting the demo
			// configuration when no apps are registered, so FindById runs on the fullest list.
			var list = GetCheckedAppList(true, true);

			AppInstanceInfo.FillPathes(selected);

			var old = list.FindById(selected.Id);
			if (old == null)
			{
				selected.Save();
			}
			else
			{
				UpdateBase(selected, old);
			}
		}

		// Copies the existing ConfigurationPath and DocumentsPath onto the new info before saving,
		// so re-registering a database reuses its existing files and does not point at the freshly
		// filled paths.
		static void UpdateBase(AppInstanceInfo info, AppInstanceInfo old)
		{
			info.ConfigurationPath = old.ConfigurationPath;
			info.DocumentsPath = old.DocumentsPath;

			info.Save();
		}

		// Turns a serialized app instance received from the server into a registered app. It
		// returns true only when the text deserializes to an AppInstanceInfo that the
		// configuration filter allows. Any exception is logged and reported as false.
		static bool TryAddAndSelect(string appInstance, string addressPort)
		{
			bool handled = false;
			try
			{
				if (!string.IsNullOrEmpty(appInstance))
				{
					var app = DataExchanging.Serializer.Deserialize(appInstance) as AppInstanceInfo;
					if (app != null)
					{
						if (!Config.Config.Instance.IsAppFiltered(app))
						{
							// The server address stored is the host and port that actually
							// answered, which may be an alternate host and not the main one.
							app.MSServerAddress = addressPort;
							RegisterNewApp(app);

							// QuickRun and AppId tell AfterOnLoad to open this database directly
							// and skip the database selection form.
							FormStack.Session["QuickRun"] = true;
							FormStack.Session["AppId"] = app.Id;

							handled = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка при сканировании штрихкода базы."), ex);
			}

			return handled;
		}

		// Handles a URL in the app's own scheme. It parses it into a connection string, asks the
		// main host for the app instance by base id, then tries each alternate host in order until
		// one answers. Success needs both the instance text and the responding host. For example,
		// with the main host and alternate A failing and alternate B answering, B's AddressPort is
		// stored with the app.
		private bool CaptureScannedBaseString(string url)
		{
			bool handled = false;

			string error = null;

			if (url.StartsWith("mobilesmarts://"))
			{
				try
				{
					MSConnectionString cs = null;
					try
					{
						// Parse errors are only kept in error. A failed parse skips the server
						// lookup, and the method returns false without logging.
						cs = MSConnectionString.Parse(url);
					}
					catch (Exception ex)
					{
						error = ex.Message;
					}

					if (error == null && !String.IsNullOrEmpty(cs.MainHost))
					{
						string protocol = cs.UrlScheme;
						// The app's own scheme is not a transport, so it is replaced by plain
						// http. Other schemes are passed through unchanged.
						if (protocol == "mobilesmarts")
							protocol = "http";

						var srv = ManagerService.GetService(protocol + "://" + cs.MainHost + "/" + cs.BaseIdentifierAsString);

						if (srv != null)
						{
							srv.Timeout = 5000; // чтобы не ожидало 100 секунд !

							bool fError = false;
							string appInstance = null;
							string resolvedHostPort = null;

							try
							{
								appInstance = srv.GetServerAppInstanceById(cs.BaseIdentifierAsString);
								resolvedHostPort = srv.AddressPort;
							}
							catch (Exception)
							{
								fError = true;
							}

							// Alternate hosts are tried only after the main host threw. A main
							// host that answered with an empty instance does not trigger the
							// fallback.
							if (fError && cs.HaveAltHosts)
							{
								foreach (var alt in cs.AltHosts)
								{
									bool fErrorAlt = false;

									try
									{
										srv = ManagerService.GetService(protocol + "://" + alt + "/" + cs.BaseIdentifierAsString);
										if (srv != null)
										{
											srv.Timeout = 5000; // чтобы не ожидало 100 секунд !

											appInstance = srv.GetServerAppInstanceById(cs.BaseIdentifierAsString);
											resolvedHostPort = srv.AddressPort;
										}
									}
									catch (Exception)
									{
										fErrorAlt = true;
									}

									// The loop ends at the first alternate that does not throw. A
									// null service for an alternate also counts as no error and
									// ends the loop, leaving appInstance as it was.
									if (!fErrorAlt) break;
								}
							}

							if (!String.IsNullOrEmpty(appInstance) && !String.IsNullOrEmpty(resolvedHostPort))
							{
								handled = TryAddAndSelect(appInstance, resolvedHostPort);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Log.Write(LR.Get("Ошибка при сканировании штрихкода базы."), ex);
				}
			}

			return handled;
		}

		// Reads the launching intent. A VIEW intent with data goes to CaptureScannedBaseString,
		// and only that branch can return true. An action that starts with ExtraKey copies the
		// AppId, IntentReply and IntentDocument extras into the session and returns false, so the
		// caller still restores the saved bundle afterwards.
		private bool TryParseIntent()
		{
			bool handled = false;

			if (this.Intent.Action == Intent.ActionView && !String.IsNullOrEmpty(this.Intent.DataString))
			{
				handled = CaptureScannedBaseString(this.Intent.DataString);
			}
			else if (!string.IsNullOrEmpty(Intent.Action) && Intent.Action.StartsWith(ExtraKey))
			{
				FormStack.Session["IntentRun"] = true;

				// Clears the current application id so that the AppId passed in the extras, when
				// present, decides which database is opened.
				MainApp.ApplicationId = null;

				// Extras can be null on an intent; an empty string stands for a missing value, so
				// no session key is written.
				string appid = Intent.Extras == null ? "": Intent.Extras.GetString("AppId", "");
				if (!String.IsNullOrEmpty(appid))
					FormStack.Session["AppId"] = appid;

				string intentReplyClass = Intent.Extras==null ? string.Empty : Intent.Extras.GetString("IntentReply", string.Empty);
				if (!string.IsNullOrEmpty(intentReplyClass))
					FormStack.Session["IntentReply"] = intentReplyClass;

				string document = Intent.Extras == null ? string.Empty : Intent.Extras.GetString("IntentDocument", string.Empty);
				if (!string.IsNullOrEmpty(document))
				{
					MainApp.IsIntentWithDocument = true;
					FormStack.Session["IntentDocumentString"] = document;
				}
			}
			return handled;
		}

		private bool TryParseAutorunIntent()
		{
			bool handled = false;

			// When the extra is present and true, the "autoRun" preference is set. The extra only
			// turns the setting on here and never off.
			if (Intent.HasExtra("SetAutoRun"))
			{
				if (Intent.Extras.GetBoolean("SetAutoRun", false))
				{
					var sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

					if (sharedPreferences != null)
					{
						sharedPreferences.Edit()
							.PutBoolean("autoRun", true)
							.Commit();
					}

					handled = true;
				}
			}

			return handled;
		}

		// Runs at most once successfully: the "lockAcquired" preference is set only after a
		// matching helper service was found and called. If none is installed, the next launch
		// tries again. Errors are logged at debug level and do not stop startup.
		private void SetLockTaskAppIfNeed()
		{
			try
			{
				var p = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
				if (p != null && !p.GetBoolean("lockAcquired", false))
				{
					var intentSv = new Intent("alnotor.InstallHelper");
					var list = this.PackageManager.QueryIntentServices(intentSv, PackageInfoFlags.Services);
					if (list != null && list.Count > 0)
					{
						// Only the first service that answers the action is used. It receives this
						// package's name in the "PackageName" extra.
						var n = new ComponentName(list[0].ServiceInfo.PackageName, list[0].ServiceInfo.Name);
						var i = new Intent(intentSv);
						i.SetComponent(n);
						i.PutExtra("PackageName", this.PackageName);

						// The stop, start, stop sequence makes a fresh start command reach the
						// service and leaves it stopped afterwards.
						this.StopService(i);
						this.StartService(i);
						this.StopService(i);

						p.Edit().PutBoolean("lockAcquired", true).Commit();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write("SetLockTaskAppIfNeed", ex, Log.LogType.Debug);
			}
		}

		// The crash flag is read before base.OnCreate. On a normal start the permission chain
		// begins at once. After a crash, logging is started and the user is first asked about
		// sending crash logs, and the handler for that dialog resumes the same chain.
		protected override void OnCreate(Bundle bundle)
		{
			this.RegisterReceiver(_usbCheckState, new IntentFilter("android.hardware.usb.action.USB_STATE"));

			var crashed = CrashDetector.IsCrashedPreviously(this);

			base.OnCreate(bundle);

			// Links tapped in text blocks reach OnUrlDirection, which opens them with an
			// ACTION_VIEW intent.
			CompactForms.TextBlock.OnUrlDirection += OnUrlDirection;

			if (!crashed)
			{
				Alnotor.CompactForms.FormStack.OwnerForm = this;
				Alnotor.LR.InitializeAssets();

				RequestPermissionsAndStart(true, bundle);
			}
			else
			{
				Alnotor.CompactForms.FormStack.OwnerForm = this;
				MainApp.InitLogger(this);
				// While this flag is true, OnConfigurationChanged only calls the base method, so
				// no layout is rebuilt before startup has run.
				IsCrashDetectedAskToSendLogs = true;

				Alnotor.LR.InitializeAssets();
				// Removing the handler before adding it keeps it from being attached twice if
				// OnCreate runs again on the same process.
				CrashDetector.CrashLogsSendingCompleteOrCanceled -= CrashDetector_CrashLogsSendingCompleteOrCanceled;
				CrashDetector.CrashLogsSendingCompleteOrCanceled += CrashDetector_CrashLogsSendingCompleteOrCanceled;
				CrashDetector.AskAndSendCrashLogsIfNeed(this, bundle);
			}
		}

		// Any string that Android can parse as a Uri is passed to ACTION_VIEW. Failures, such as
		// no app handling the Uri, are logged and ignored.
		private void OnUrlDirection(string strDirection, string actionType)
		{
			try
			{
				var uri = Android.Net.Uri.Parse(strDirection);
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);
			}
			catch (Exception ex)
			{
				Alnotor.Log.Write(ex);
			}
		}

		bool IsCrashDetectedAskToSendLogs;

		// Runs once. It removes itself, clears the crash flag and resumes the permission chain.
		private void CrashDetector_CrashLogsSendingCompleteOrCanceled(object sender, EventArgs e)
		{
			IsCrashDetectedAskToSendLogs = false;
			CrashDetector.CrashLogsSendingCompleteOrCanceled -= CrashDetector_CrashLogsSendingCompleteOrCanceled;
			// The saved-state bundle is expected to arrive as the sender, since it was passed to
			// AskAndSendCrashLogsIfNeed. Any other sender gives null, and startup goes on with no
			// saved state.
			Bundle bundle = sender as Bundle;
			RequestPermissionsAndStart(true, bundle);
		}

		// Schedules this activity to launch again one second from now through AlarmManager, then
		// ends the process through FinishApplication. The crash flag is passed as an extra on the
		// new intent.
		public override void RestartApplication(int errorCode = 0, bool crash = false)
		{
			Intent mStartActivity = new Intent(this, Java.Lang.Class.FromType(typeof(BaseForm)));
			if (crash)
				mStartActivity.PutExtra("crash", true);
			mStartActivity.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
			// Request code 999 with OneShot gives a pending intent that fires once. NewTask is
			// needed because the alarm fires from outside any task.
			PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, 999, mStartActivity, PendingIntentFlags.OneShot);
			AlarmManager mgr = (AlarmManager)Android.App.Application.Context.GetSystemService(Android.App.Application.AlarmService);

			// The alarm API is chosen by SDK level. From Marshmallow on, SetExactAndAllowWhileIdle
			// fires even in idle mode. From KitKat on, SetExact keeps the exact time. Older
			// versions use Set, which was exact on those releases.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
					mgr.SetExactAndAllowWhileIdle(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, pendingIntent);
				else
					mgr.SetExact(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, pendingIntent);
			}
			else
			{
				mgr.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 1000, pendingIntent);
			}
			FinishApplication(errorCode);
		}

		// Records an orderly close with CrashDetector, releases all device objects, finishes the
		// activity and then exits the process with errorCode.
		public override void FinishApplication(int errorCode = 0)
		{
			Alnotor.CompactForms.CrashDetect.CrashDetector.OnApplicationClosing(this);
			CommonDevice.DisposeAll();
			this.Finish();
			// Exiting the JVM ends the process immediately, so nothing after this call runs and
			// OnDestroy may not be called.
			Java.Lang.JavaSystem.Exit(errorCode);
		}

		// Last link of the permission chain. The camera permission is optional: both the granted
		// and the denied callback continue to StartAfterRequestPermissions.
		private void CheckAndRequestCameraPermission(Bundle bundle)
		{
			System.Action act = () => StartAfterRequestPermissions(bundle);

			if (CheckHavePermission(Android.Manifest.Permission.Camera))
			{
				StartAfterRequestPermissions(bundle);
			}
			else
			{
				string[] rights = { Android.Manifest.Permission.Camera };
				var s = LR.Get("Для возможности использования камеры устройства для сканирования штрихкодов необходимо получить разрешение на доступ к камере.\n\nИначе вы не сможете воспользоваться удобной функцией приложения.");

				// The explanation message is shown before the system request. Only its
				// confirmation triggers CheckAndRequestPermissions.
				ShowMessagePermission(this, s,
					() => CheckAndRequestPermissions(rights, () => act(), () => act())
				);
			}
		}

		// Second link. A refusal does not stop startup: both callbacks register the device id and
		// move on to the camera step. When the permission is already granted this step goes
		// straight to the camera check.
		private void CheckAndRequestPhoneStatePermission(Bundle bundle)
		{
			System.Action act = () =>
			{
				MainApp.RegisterDeviceId();
				CheckAndRequestCameraPermission(bundle);
			};

			if (CheckHavePermission(Android.Manifest.Permission.ReadPhoneState))
			{
				CheckAndRequestCameraPermission(bundle);
			}
			else
			{
				string[] rights = { Android.Manifest.Permission.ReadPhoneState };
				var s = LR.Get("Для возможности получения серийного номера или IMEI приложению требуется разрешение на доступ к состоянию устройства.\n\nБез этого разрешения у вас возникнут трудности с получением лицензии на программу.");

				ShowMessagePermission(this, s,
					() => CheckAndRequestPermissions(rights, () => act(), () => act())
				);
			}
		}

		// First link, and the only required one. Granting starts the logger and continues.
		// Refusing is checked again, and if the permission is still missing a toast is shown and
		// the app finishes after one second.
		private void CheckAndRequestStoragePermission(bool first, Bundle bundle)
		{
			System.Action act = () =>
			{
				MainApp.InitLogger(this);
				CheckAndRequestPhoneStatePermission(bundle);
			};

			if (CheckHavePermission(Android.Manifest.Permission.WriteExternalStorage))
			{
				CheckAndRequestPhoneStatePermission(bundle);
			}
			else
			{
				string[] rights = { Android.Manifest.Permission.WriteExternalStorage };
				var s = LR.Get("Для работы приложения необходимо получить разрешение на доступ к файлам.\n\nЭто обязательно - без данного разрешения приложение не может работать и будет закрыто.");

				ShowMessagePermission(this, s,
					() => CheckAndRequestPermissions(
						rights,
						() => act(),
						() =>
						{
							// This callback is also reached when the user grants the permission,
							// so the grant is checked directly instead of relying on which
							// callback ran.
							bool start = true;

							if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
							{
								Toast.MakeText(this, LR.Get("Без разрешения на доступ к файлам дальнейшая работа невозможна!"), ToastLength.Long).Show();
								start = false;
							}

							// The one-second delay lets the toast be seen before FinishApplication
							// ends the process.
							new Handler().PostDelayed(() =>
							{
								if (start)
									CheckAndRequestPhoneStatePermission(bundle);
								else
									FinishApplication();
							}, 1000);
						}, first
					)
				);
			}
		}

		// Entry point of the permission chain, used by OnCreate and by the crash-log handler. The
		// order is storage, then phone state, then camera, then StartAfterRequestPermissions.
		private void RequestPermissionsAndStart(bool first, Bundle bundle)
		{
			LR.InitializeAssets();

			CheckAndRequestStoragePermission(first, bundle);
		}

		// The main startup sequence, which runs once the permission chain has finished. It ends by
		// starting the hardware thread, showing the Splash activity and subscribing to form-close
		// events, after which FormStack_Closed drives the flow.
		private void StartAfterRequestPermissions(Bundle bundle)
		{
			// Names the UI thread "GUI". Code elsewhere can then recognise the UI thread by its
			// name.
			if (Thread.CurrentThread.Name != "GUI") Thread.CurrentThread.Name = "GUI";
			InitUnhandledExceptionHandler();
			SetLockTaskAppIfNeed();

			// The return value is not needed here. Only the side effect of storing the auto-run
			// preference matters.
			TryParseAutorunIntent();

			if (MainApp.Context == null)
				MainApp.Context = this;

			Common.Context = this;

			// These calls run in the background with their results thrown away and all exceptions
			// swallowed, so they never delay or break startup.
			Task.Run(() =>
			{
				try
				{
					Common.LinkerDoNotLink();
					Alnotor.GO.PadLeft("1", 0);
					Alnotor.GO.PadLeft("1", 0, " ");
					VolumeControlStream = Android.Media.Stream.Music;
				}
				catch
				{
				}
			});

			Config.Config.LoadAssetsExtentions();

			// A previous instance in the same process may have left forms and workspace views
			// behind. They are removed before OwnerForm is pointed at this activity.
			FormStack.ClearFormStack();
			try
			{
				if (ActionSession.ActiveSession != null)
				{
					if (ActionSession.ActiveSession.Workspace != null)
						ActionSession.ActiveSession.Workspace.RemoveAllViews();
				}
			}
			catch (Exception ex)
			{
				Log.Write("StartAfterRequestPermissions", ex, Log.LogType.Error);
			}

			FormStack.OwnerForm = this;

			Common.RunOnStartup();

			MainApp.StartupInitializeFirst(this);

			FloatingActionButton.DbDirectory = PathConfiguration.MainPath;

			// A recognised VIEW intent has already set QuickRun and AppId, so the saved bundle is
			// only restored when the intent did not set them.
			if (!TryParseIntent())
			{
				LoadStateFromBundle(bundle);
			}

			// Must be set before the hardware thread starts, because the orientation, side-menu
			// and action-bar defaults all read FormOptions.Kiosk.
			FormOptions.Kiosk = IsKiosk();

			// Hardware detection can block, for example while waiting up to ten seconds for a
			// plugin scanner, so it runs off the UI thread while the Splash activity is shown.
			var thInitHardware = new Thread(InitializeThread);
			thInitHardware.Start();

			this.StartActivity(new Intent(this, typeof(Splash)));

			// From here on, closing a form drives the startup flow. See FormStack_Closed.
			FormStack.Closed += FormStack_Closed;

			ExchangeIntentService.CheckStart();
		}

		// Common.Context is null until StartAfterRequestPermissions has run, so pausing during the
		// permission or crash dialogs skips the app-level pause.
		protected override void OnPause()
		{
			base.OnPause();

			if (Common.Context == null)
				return;

			MainApp.Pause();

			// Update events are handled only while the activity is in the foreground. OnResume
			// subscribes them again, which keeps them attached at most once.
			CheckUpdate.UpdateAvailable -= CheckUpdate_UpdateAvailable;
			CheckUpdate.UpdateUnavailable -= CheckUpdate_UpdateUnavailable;
			CheckUpdate.PluginsUpdateAvailable -= CheckUpdate_PluginsUpdateAvailable;
			CrashDetector.OnApplicationClosing(this);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Same early-return rule as OnPause: nothing is resumed before startup has run.
			if (Common.Context == null)
				return;

			MainApp.Resume();

			CheckUpdate.UpdateAvailable += CheckUpdate_UpdateAvailable;
			CheckUpdate.UpdateUnavailable += CheckUpdate_UpdateUnavailable;
			CheckUpdate.PluginsUpdateAvailable += CheckUpdate_PluginsUpdateAvailable;
		}

		// Offers plugin updates one at a time on a pool thread. Each dialog blocks that thread
		// until it is answered, through the ManualResetEvent. The first Yes starts a download and
		// stops further offers, while No moves on to the next entry. For example, with three
		// updates answered No and then Yes, the second is downloaded and the third is never
		// offered.
		private void CheckUpdate_PluginsUpdateAvailable(object sender, EventArgs e)
		{
			try
			{
				System.Threading.ThreadPool.QueueUserWorkItem(x =>
				{
					// The sender is expected to be the array of version descriptions. A different
					// type gives null here.
					var updates = sender as CheckUpdate.SoftwareVersionDescription[];
					bool isBreak = false;
					using (System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent(false))
					{
						foreach (var obj in updates)
						{
							waitEvent.Reset();
							MessageBox.Show(string.Format(LR.Get("Доступно обновление\n {0}\n версия {1}.\n Скачать обновление и обновить сейчас?"),
									obj.ProductName, obj.Version),
								LR.Get("Обновление"), MessageBoxButtons.YesNo, new[] { LR.Get("Да"), LR.Get("Нет") }, result =>
								{
						if (result == DialogResult.Yes)
						{
							progress = new ProgressMessage(
							LR.Get("Скачивание обновления"),
							true, false);

							try
							{
								progress.Show();

								// сохраняем новую версию в папку Updates
								string newupdatesdir = MainApp.LaunchDirectory + "/Updates/";

								if (!Directory.Exists(newupdatesdir))
								{
									Directory.CreateDirectory(newupdatesdir);
								}

								// A new GUID in the name gives every plugin download its own file,
								// so downloads never overwrite each other.
								updateFilePath = newupdatesdir + "update" + System.Guid.NewGuid().ToString() + ".apk";

								CheckUpdate.DownloadProgress += CheckUpdate_DownloadProgress;
								CheckUpdate.DownloadComplete += CheckUpdate_DownloadComplete;

								CheckUpdate.Download(obj.FilePath, updateFilePath);
							}
							catch (Exception ex)
							{
								// A failure while starting the download goes through the normal
								// completion handler, so the progress dialog is hidden and the
								// error is shown in one place.
								CheckUpdate_DownloadComplete(null, new AsyncCompletedEventArgs(ex, false, null));
							}
							finally
							{
								isBreak = true;
							}
						}
						// Set for every answer so that the waiting loop can continue or stop.
						waitEvent.Set();
									});
								waitEvent.WaitOne();
								if (isBreak) break;
							}
					}
				});
			}
			catch (Exception) { }
		}

		// Shown when an update check finds nothing. When licences with an expired update
		// subscription exist, the message also gives the first one's end date.
		private void CheckUpdate_UpdateUnavailable(object sender, EventArgs e)
		{
			var licExs = LicenseExpirationHelper.GetOutdatedLicsIfAvailable();
			if (licExs.Count > 0)
			{
				MessageBox.Show(string.Format(LR.Get("Новая версия приложения не обнаружена.\nВ то же время срок подписки на обновления истек {0}.\nДля возможности обновления требуется продление подписки."),licExs[0].SupportUntilDate.Value.ToShortDateString()), LR.Get("Обновление"));
			}
			else
			{
				MessageBox.Show(LR.Get("Новая версия приложения не обнаружена."), LR.Get("Обновление"));
			}
			return;
		}

		// Yes starts a chunked download to a fixed "update.apk" path with a Cancel button wired to
		// the token. Cancel is the third button of the YesNoCancel dialog and stores the offered
		// version under "LastCheckUpdateVersion". No does nothing.
		private void UpdateMessageResult(DialogResult result, CheckUpdate.SoftwareVersionDescription obj)
		{
			if (result == DialogResult.Yes)
			{
				var cancelTokenSource = new CancellationTokenSource();
				var token = cancelTokenSource.Token;

				progress = new ProgressMessage(
					LR.Get("Скачивание обновления"),
					true, false, LR.Get("Отмена"), () => cancelTokenSource.Cancel());

				try
				{
					progress.Show();

					// сохраняем новую версию в папку Updates
					string newupdatesdir = MainApp.LaunchDirectory + "/Updates/";

					if (!Directory.Exists(newupdatesdir))
					{
						Directory.CreateDirectory(newupdatesdir);
					}

					// The name is fixed, so each application update overwrites the previous
					// download in the Updates folder.
					updateFilePath = newupdatesdir + "update.apk";

					CheckUpdate.DownloadProgress += CheckUpdate_DownloadProgress;
					CheckUpdate.DownloadComplete += CheckUpdate_DownloadComplete;

					CheckUpdate.DownloadChunked(obj.FilePath, updateFilePath, token);
				}
				catch (Exception ex)
				{
					CheckUpdate_DownloadComplete(null, new AsyncCompletedEventArgs(ex, false, null));
				}
			}
			else if (result == DialogResult.Cancel)
			{
				ISharedPreferences sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(FormStack.OwnerForm);

				if (sharedPreferences != null)
				{
					sharedPreferences.Edit().PutString("LastCheckUpdateVersion", obj.Version.ToString()).Commit();
				}
			}
		}

		// Runs on a pool thread. When licences with an expired update subscription exist, the user
		// is only told and nothing is downloaded. Otherwise the user is asked, and the answer goes
		// to UpdateMessageResult. The outer catch only covers queueing the work.
		void CheckUpdate_UpdateAvailable(object sender, EventArgs e)
		{
			try
			{
				System.Threading.ThreadPool.QueueUserWorkItem(x =>
				{
					var obj = sender as CheckUpdate.SoftwareVersionDescription;

					try
					{
						var licExs = LicenseExpirationHelper.GetOutdatedLicsIfAvailable();
						if (licExs.Count > 0)
						{
							MessageBox.Show(string.Format(LR.Get("Доступно обновление приложения с версии {0} до {1}. В то же время {2} истек срок подписки на обновления.\nДля возможности обновления требуется продление подписки."), MainApp.ProgramVersion, obj.Version, licExs[0].SupportUntilDate.Value.ToShortDateString()), LR.Get("Обновление"));
						}
						else
						{
							MessageBox.Show(string.Format(LR.Get("Доступно обновление приложения с версии {0} до {1}. Скачать обновление и обновить сейчас?"), MainApp.ProgramVersion, obj.Version),
								LR.Get("Обновление"), MessageBoxButtons.YesNoCancel, new[] { LR.Get("Да"), LR.Get("Нет"), LR.Get("Больше не спрашивать") }, result => UpdateMessageResult(result, obj));
						}
					}
					catch (SupportUntilLicensingException)
					{
						MessageBox.Show(string.Format(LR.Get("Выпущена новая версия программы {0}, но обновление невозможно, так как истек срок подписки на обновление.\n<a href =\"https://support.example/70236/\">Читать подробнее</a>"), obj.Version), LR.Get("Обновление"));
					}
				});
			}
			catch (Exception) { }
		}

		// Removes both download handlers so the next download subscribes to them exactly once. It
		// then hides and clears the progress dialog, installs the file on success, and otherwise
		// shows a cancel or error message.
		void CheckUpdate_DownloadComplete(object sender, AsyncCompletedEventArgs e)
		{
			CheckUpdate.DownloadProgress -= CheckUpdate_DownloadProgress;
			CheckUpdate.DownloadComplete -= CheckUpdate_DownloadComplete;

			progress.Hide();
			progress = null;

			if (!e.Cancelled && e.Error == null)
			{
				MainApp.NotifyFileChanged(updateFilePath);
				// Notifying first makes the new file visible to other components before the
				// installer opens it.
				AndroidOps.Install(this, updateFilePath);
			}
			else
			{
				if (e.Cancelled)
				{
					MessageBox.Show(LR.Get("Обновление приложения прервано."), LR.Get("Обновление"));
				}
				else if (e.Error != null)
				{
					Log.Write(e.Error.Message, e.Error);
					MessageBox.Show(LR.Get("Ошибка при скачивании файла обновления приложения."), LR.Get("Обновление"));
				}
			}
		}

		void CheckUpdate_DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			try
			{
				if (progress != null)
				{
					progress.Indeterminate = false;
					// When the total size is unknown the bar shows whole megabytes received,
					// clamped to 0 to 100. For example, 37,500,000 bytes shows 37, and anything
					// from 101,000,000 bytes on stays at 100.
					if (e.TotalBytesToReceive == -1)
					{
						progress.ProgressValue = Convert.ToInt32(e.BytesReceived / 1000000);
						if (progress.ProgressValue > 100)
							progress.ProgressValue = 100;
						if (progress.ProgressValue < 0)
							progress.ProgressValue = 0;
					}
					else
					{
						// With a known size, the percentage computed by the event args is used
						// directly.
						progress.ProgressValue = e.ProgressPercentage;
					}
				}
			}
			catch { }
		}

		// Restores the session only when the bundle holds a StateTime written by SaveInstanceState
		// less than 20 minutes ago. For example, a state saved 25 minutes earlier is ignored and
		// the normal selection flow runs.
		private void LoadStateFromBundle(Bundle bundle)
		{
			if (bundle == null || !bundle.ContainsKey("StateTime")) return;

			var storeDate = new DateTime(bundle.GetLong("StateTime"));
			if ((DateTime.Now - storeDate).TotalMinutes > 20) return;

			// QuickRun together with the stored ids lets AfterOnLoad, Login and SelectWarehouse
			// reopen the same database, user and warehouse without asking.
			FormStack.Session["QuickRun"] = true;

			if (bundle.ContainsKey("AppId")) FormStack.Session["AppId"] = bundle.GetString("AppId");
			if (bundle.ContainsKey("UserId")) FormStack.Session["UserId"] = bundle.GetString("UserId");
			if (bundle.ContainsKey("WarehouseId")) FormStack.Session["WarehouseId"] = bundle.GetString("WarehouseId");
			if (bundle.ContainsKey("OpenedDocumentId")) FormStack.Session["OpenedDocumentId"] = bundle.GetString("OpenedDocumentId");
			if (bundle.ContainsKey("OpenedDocumentTypeName")) FormStack.Session["OpenedDocumentTypeName"] = bundle.GetString("OpenedDocumentTypeName");
		}

		// A device counts as a kiosk when the detected device says it is a price checker or the
		// manufacturer and model match one of the fixed kiosk models below. Every comparison uses
		// lowercase strings.
		private bool IsKiosk()
		{
			var isPriceChecker = (CommonDevice.Current != null && CommonDevice.Current.IsPriceChecker);

			return isPriceChecker || IsNewlandKiosk() || IsAtolKiosk() || IsCK100() || IsCSIKiosk() || IsCheckWayKiosk();
		}

		private static bool IsCheckWayKiosk()
		{
			string manufacturer = Android.OS.Build.Manufacturer.ToLower();
			string productmodel = Android.OS.Build.Model.ToLower();

			return manufacturer == "sinovoip" && productmodel == "checkway-id1101";
		}

		private static bool IsNewlandKiosk()
		{
			string manufacturer = Android.OS.Build.Manufacturer.ToLower();
			string productmodel = Android.OS.Build.Model.ToLower();

			// One of the three pairs matches the model by prefix, so any model string starting
			// with that prefix counts.
			return (manufacturer == "zdmid" && productmodel == "nquire1000") ||
				(manufacturer == "rockchip" && productmodel.StartsWith("nq1000")) ||
				(manufacturer == "newland" && productmodel == "nquire 300");
		}

		private static bool IsAtolKiosk()
		{
			string manufacturer = Android.OS.Build.Manufacturer.ToLower();
			string productmodel = Android.OS.Build.Model.ToLower();

			return manufacturer == "allwinner" && productmodel == "quad-core a64 p3";
		}

		private static bool IsCK100()
		{
			string manufacturer = Android.OS.Build.Manufacturer.ToLower();
			string model = Android.OS.Build.Model.ToLower();

			return manufacturer == "rockchip" && model.StartsWith("ck100");
		}

		private static bool IsCSIKiosk()
		{
			string manufacturer = Android.OS.Build.Manufacturer.ToLower();
			string productmodel = Android.OS.Build.Model.ToLower();

			return manufacturer == "poslab" && productmodel == "pchk-z83";
		}

		// Runs once the device is known. That is either directly from InitializeThread or later
		// from the plugin download dialog. Orientation and side-menu settings are applied first
		// because GetMaintViewlayout, reached through InitLayout, reads showQuickActionsMenu and
		// RequestedOrientation.
		private void AfterInitHardwareThread()
		{
			SetHardKeyboard();
			UpdateOrientation();
			UpdateLeftMenuConfig();

			// The action bar manager gets its resource ids here, before InitLayout builds the
			// toolbar it will manage.
			_actionBarManager = new Alnotor.CompactForms.ActionBar.ActionBarManager(this);

			_actionBarManager.SearchSrcText = Resource.Id.search_src_text;
			_actionBarManager.SearchMagIcon = Resource.Id.search_mag_icon;
			_actionBarManager.SearchCloseBtn = Resource.Id.search_close_btn;

			_actionBarManager.IcSearch = Resource.Drawable.ic_search_black_24dp;
			_actionBarManager.OverflowIcon = Resource.Drawable.ic_more_vert_black_24dp;
			_actionBarManager.IcBack = Resource.Drawable.ic_arrow_back_black_24dp;
			_actionBarManager.IcMenuSave = Resource.Drawable.ic_done_black_24dp;

			bottomBar = new BottomBar(this);
			// The bottom bar exists before InitLayout adds it to the layout, so ShowRfidPicture
			// works as soon as the layout appears.
			bottomBar.Visibility = BottomBarVisibility;

			// Layout work must run on the UI thread, while this method is called from background
			// threads.
			RunOnUiThread(InitLayout);

			Alnotor.Warehouse.Compact.Exchanging.MainExchangerSingleton.Current.InitExchangeProgressDisplay(null);

		}

		// Catches Wi-Fi connection barcodes during preview scanning, stores the data in the
		// session for WiFiConnectionForm, opens that form and marks the scan handled. Other
		// barcodes pass through untouched.
		private void MainPreviewScanner_Scan(Object sender, ScanEventArgs e)
		{
			if (e.BarcodeData.IsBarcodeWiFiConnection())
			{
				FormStack.Session["BarcodeData"] = e.BarcodeData;
				FormStack.Show(typeof(WiFiConnectionForm));
				e.Handled = true;
			}
		}

		// Background part of startup. AfterInitHardwareThread is called here only when a device
		// was set. If a plugin download is pending, LoadPlugin's dialog callbacks call it later.
		private void InitializeThread()
		{
			_startupInitialized = MainApp.StartupInitialize();

			// These fields hold drawable ids for the status icons and buttons. Several of them
			// share the same drawable.
			_resBatteryRunOut = Resource.Drawable.ic_battery_black_24dp;
			_resCell = Resource.Drawable.ic_battery_black_24dp;
			_resError = Resource.Drawable.ic_error_black_24dp;
			_resIncoming = Resource.Drawable.ic_error_black_24dp;
			_resBarcode = Resource.Drawable.ic_sd_barcode_white_18dp;
			_resRfid = Resource.Drawable.ic_key_alert_outline_black_24dp;
			_resMessage = Resource.Drawable.ic_error_black_24dp;

			_resScan = Resource.Drawable.ic_barcode_scan;
			_resCheckList = Resource.Drawable.ic_checklist_black_32dp;
			_resCamera = Resource.Drawable.ic_camera_black_32dp;
			_resBtnDefault = Resource.Drawable.ButtonBg;
			_resBtnFocused = Resource.Drawable.ButtonBgPressed;
			_resBtnPressed = Resource.Drawable.ButtonBgPressed;
			DemoTextShape = Resource.Drawable.labelbg;

			WriteAndroidInfoToLog();

			// Fonts are built from GetScreenSize, the model table and CommonDevice.Current. This
			// runs before InitHardware, so the device's preferred sizes are read before detection
			// below.
			InitializeStyle();

			InitHardware();

			if (CommonDevice.Current != null)
				AfterInitHardwareThread();
		}

		/// <summary>
		/// Попытаться выставить в FormStyle шрифты, полученные из нстроек программы
		/// </summary>
		private static bool SetFontSizesFromConfiguration(out float nList, out float nNormalSmall, out float nNormal, out float nLarge)
		{
			// Reads the four font sizes saved in preferences. Zero means the user has not set a
			// size. It returns true only when all four are non-zero, and the out values keep
			// whatever was read. ResetFonts ignores the return value and applies each non-zero
			// size on its own.
			nList = nNormalSmall = nNormal = nLarge = 0;

			Android.Content.ISharedPreferences sharedPreferences = Android.Support.V7.Preferences.PreferenceManager.GetDefaultSharedPreferences(Common.Context);
			if (sharedPreferences == null)
			{
				return false;
			}

			bool fOk = true;

			nNormalSmall = sharedPreferences.GetInt("normalSmall", 0);
			if (nNormalSmall == 0)
			{
				fOk = false;
			}

			nNormal = sharedPreferences.GetInt("normal", 0);
			if (nNormal == 0)
			{
				fOk = false;
			}

			nLarge = sharedPreferences.GetInt("large", 0);
			if (nLarge == 0)
			{
				fOk = false;
			}

			nList = sharedPreferences.GetInt("list", 0);
			if (nList == 0)
			{
				fOk = false;
			}
			return fOk;
		}

		// Creates the style and makes it current before InitDefaultFonts, which writes into
		// FormStyle.CurrentStyle. ResetFonts(false) then lays the user's saved sizes over the
		// defaults.
		private void InitializeStyle()
		{
			FormStyle style = new FormStyle(this.Resources);
			style.BackColor = Color.White;
			style.ForeColor = Color.Black;
			FormStyle.CurrentStyle = style;

			InitDefaultFonts();

			ResetFonts(false);

			//buttons
			{
				style.ButtonBackgroundResId = Resource.Drawable.flat_button_grey_bg;

				style.FlatButtonGreenBackgroundResId = Resource.Drawable.flat_button_green_bg;
				style.FlatButtonBlueBackgroundResId = Resource.Drawable.flat_button_blue_bg;
				style.FlatButtonGreyBackgroundResId = Resource.Drawable.flat_button_grey_bg;
			}

			style.SlideDownAnimationResId = Resource.Animation.slide_down;
			style.SlideUpAnimationResId = Resource.Animation.slide_up;

			style.CheckBoxButtonResId = Resource.Drawable.button_bg_grey_semitransparent;
			style.ListItemSelected = Resource.Drawable.textshape_selected;
			style.ToggleButton = Resource.Drawable.button_toggle_bg_shape;
			style.CollapseExpandResId = Resource.Drawable.ic_expand_more_black_24dp;
		}

		public override bool IsDebugging
		{
			get
			{
				return MainApp.Debugger != null && MainApp.Debugger.IsPanelConnected;
			}
		}

		// Shared by GetMaintViewlayout and OnCreateOptionsMenu so that rebuilding the layout and
		// copying the old menu do not interleave.
		readonly static object _createLockObject = new object();

		// Builds, or reuses, the outer layout around the main content. With the side menu off it
		// is a drawer layout with the navigation view as a sliding drawer. With the side menu on,
		// the navigation view sits permanently on the left. The result becomes the content view,
		// and the toolbar, menu and drawer toggle are reconnected to it.
		private Android.Views.View GetMaintViewlayout(
			Android.Widget.RelativeLayout main, NavigationMenuManager navigationMenuManage, bool land = false)
		{
			// The side menu shows only when it is enabled and the screen is landscape, either by
			// the argument or by the requested orientation. For example, with the menu enabled on
			// a portrait screen but SensorLandscape requested, the side variant is built.
			var showQuickMenu = (showQuickActionsMenu && (land || (RequestedOrientation == ScreenOrientation.SensorLandscape || RequestedOrientation == ScreenOrientation.Landscape || RequestedOrientation == ScreenOrientation.ReverseLandscape)));

			// The cached layout is reused when the action bar manager already uses the same mode,
			// which avoids needless rebuilds on repeated calls.
			if ((FormStack.OwnerForm.ActionBarManager != null) && (showQuickMenu == FormStack.OwnerForm.ActionBarManager.IsInLandscapeMode) && (_panelLayout != null))
				return _panelLayout;

			Android.Views.View retLayout;

			lock (_createLockObject)
			{

				// A view can have only one parent, and adding it to a new parent throws otherwise.
				// So the navigation view and the main content are detached from the old layout
				// first.
				if (navigationMenuManage.NavigationView != null && navigationMenuManage.NavigationView.Parent != null)
					((Android.Views.ViewGroup)navigationMenuManage.NavigationView.Parent).RemoveView(navigationMenuManage.NavigationView);

				if (main != null && main.Parent != null)
					((Android.Views.ViewGroup)main.Parent).RemoveView(main);

				if (!showQuickMenu)
				{
					var inflatedLayout = Android.Views.LayoutInflater.From(this)
						.Inflate(Resource.Layout.panel_layout_default, null);

					var drawerView = (ViewGroup)inflatedLayout.FindViewById(Resource.Id.drawer_layout);

					try
					{
						navigationMenuManage.NavigationView.SetBackgroundColor(Color.White);

						// The header image gets top padding of the status-bar height in drawer
						// mode, and no padding in side mode, where it sits under the toolbar.
						var headerView = navigationMenuManage.NavigationView.GetHeaderView(0).FindViewById(Resource.Id.header_image_view);
						if (headerView != null)
						{
							headerView.SetPadding(0, (int)Resources.GetDimension(Resource.Dimension.statusbar_padding), 0, 0);
							headerView.Invalidate();
						}
					}
					catch (Exception ex)
					{
						Log.Write(LR.Get("Не удалось настроить панель главного меню"), ex);
					}

					var drawerLayoutParams = new Android.Support.V4.Widget.DrawerLayout.LayoutParams(
					   Android.Support.V4.Widget.DrawerLayout.LayoutParams.WrapContent, 
					   Android.Support.V4.Widget.DrawerLayout.LayoutParams.MatchParent, 
					   (int)GravityFlags.Start);

					drawerView.AddView(navigationMenuManage.NavigationView, drawerLayoutParams);

					retLayout = inflatedLayout;
				}
				else
				{
					var inflatedLayout = Android.Views.LayoutInflater.From(this).Inflate(Resource.Layout.panel_layout_show_menu, null);

					var panelShowMenu = (Android.Views.ViewGroup)inflatedLayout;

					navigationMenuManage.NavigationView.Visibility = ViewStates.Visible;
					navigationMenuManage.NavigationView.Background = null;

					try
					{
						var headerView = navigationMenuManage.NavigationView.GetHeaderView(0).FindViewById(Resource.Id.header_image_view);
						if (headerView != null)
						{
							headerView.SetPadding(0, 0, 0, 0);
							headerView.Invalidate();
						}
					}
					catch (Exception ex)
					{
						Log.Write(LR.Get("Не удалось настроить панель главного меню"), ex);
					}

					var metrics = new Android.Util.DisplayMetrics();
					this.WindowManager.DefaultDisplay.GetMetrics(metrics);
					// The side menu is one third of the longer screen side. For example, on a 1280
					// by 720 screen it is (int)(1280 × 0.33) = 422 pixels wide.
					var menuLayoutParams = new Android.Widget.LinearLayout.LayoutParams((int)(Math.Max(metrics.WidthPixels, metrics.HeightPixels) * 0.33), ViewGroup.LayoutParams.MatchParent);

					panelShowMenu.AddView(navigationMenuManage.NavigationView, 0, menuLayoutParams);

					retLayout = inflatedLayout;
				}

				// Captured before SetContentView, which replaces the toolbar, so the visibility it
				// had can be restored afterwards.
				bool haveActionBar = this.SupportActionBar == null || this.SupportActionBar.IsShowing;

				this.SetContentView(retLayout);

				retLayout.ContentDescription = "Panel Layout";
				contentLayout = retLayout;

				var toolbar = (Android.Support.V7.Widget.Toolbar)retLayout.FindViewById(Resource.Id.toolbar);

				// The old toolbar's menu is kept so that OnCreateOptionsMenu can copy its items
				// into the menu of the new toolbar.
				this.oldMenu = menu;
				this.SetSupportActionBar(toolbar);
				menu = toolbar.Menu;

				toolbar.ContentDescription = "Toolbar";

				var drawer = (Android.Support.V4.Widget.DrawerLayout)retLayout.FindViewById(Resource.Id.drawer_layout);

				navigationMenuManage.Drawer = drawer;
				this.ActionBarManager.InitializeActionBarDrawerToggle(drawer, toolbar, showQuickMenu);

				var layoutMain = (Android.Widget.RelativeLayout)retLayout.FindViewById(Resource.Id.content_frame);
				var layoutMainLayout = new Android.Widget.RelativeLayout.LayoutParams(
					Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.MatchParent);
				// The main content, with the bottom bar and forms inside, is moved into the new
				// layout's content frame, so no form state is lost when switching modes.
				layoutMain.AddView(main, layoutMainLayout);

				ThreadPool.QueueUserWorkItem((o)=> 
				{
					// Если показана нижняя панель на устройстве - перерисуем её, чтобы стала видимой иконка RFID и заряда батареи
					if (bottomBar != null)
					{
						// Switching visibility to the opposite value and back forces the action
						// bar and bottom bar to redraw.
						FormStack.OwnerForm.ActionBarManager.SetActionBarVisibility(!haveActionBar);
						FormStack.OwnerForm.ActionBarManager.SetActionBarVisibility(haveActionBar);
					}
				});
			}

			return retLayout;
		}

		// After a layout rebuild, copies the plain items of the old toolbar menu into the new one
		// once, then clears oldMenu. Items with submenus are not copied. Copied items are always
		// shown as actions and keep their visibility.
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			if (this.oldMenu != null)
			{
				lock (_createLockObject)
				{

					for (int i = 0; i < this.oldMenu.Size(); i++)
					{
						var oldMenuItem = this.oldMenu.GetItem(i);
						if (!oldMenuItem.HasSubMenu)
						{
							var newMenuItem = menu.Add(oldMenuItem.GroupId, oldMenuItem.ItemId, oldMenuItem.Order, oldMenuItem.TitleFormatted);
							newMenuItem.SetIcon(oldMenuItem.Icon);
							newMenuItem.SetShowAsAction(ShowAsAction.Always);
							newMenuItem.SetVisible(oldMenuItem.IsVisible);
						}
					}
					this.oldMenu = null;
				}
				// Reapplies the action bar manager's state on the UI thread so the copied items
				// get their handlers and final visibility.
				FormStack.InvokeIfNeeded(() => this.ActionBarManager.Apply());
			}
			return base.OnCreateOptionsMenu(menu);
		}

		// Compares the current display size in pixels. A square display counts as portrait.
		private bool IsLandscape()
		{
			var metrics = new Android.Util.DisplayMetrics();
			this.WindowManager.DefaultDisplay.GetMetrics(metrics);

			var width = metrics.WidthPixels;
			var height = metrics.HeightPixels;

			return width > height;
		}

		// Takes the item text and icon colours of the navigation menu from the theme's primary and
		// secondary text colours. Any failure keeps the navigation view's own colours.
		private void SetPrimaryColorTextState()
		{
			try
			{
				var typedValue = new Android.Util.TypedValue();
				if (this.Theme.ResolveAttribute(Android.Resource.Attribute.TextColorPrimary, typedValue, true))
				{
					var colorStateList = Android.Support.V4.Content.ContextCompat.GetColorStateList(this, typedValue.ResourceId);
					_navigationView.ItemTextColor = colorStateList;
				}

				if (this.Theme.ResolveAttribute(Android.Resource.Attribute.TextColorSecondary, typedValue, true))
				{
					var colorStateList = Android.Support.V4.Content.ContextCompat.GetColorStateList(this, typedValue.ResourceId);
					_navigationView.ItemIconTintList = colorStateList;
				}
			}
			catch { }
		}

		// Runs on the UI thread. It builds the main content: a bottom-bar strip aligned to the
		// bottom, the form area above it, and two floating buttons anchored to the strip. It then
		// starts AfterOnLoad on a new thread so the database flow does not block the UI.
		private void InitLayout()
		{
			_layoutMain = new RelativeLayout(this);
			_layoutMain.ContentDescription = "Layout Main";

			_navigationView = new Android.Support.Design.Widget.NavigationView(this);
			_navigationView.InflateHeaderView(Resource.Layout.panel_header);
			_navigationView.SetFitsSystemWindows(true);
			_navigationMenuManager = new NavigationMenuManager(this, _navigationView, Resource.Menu.navigation_menu);

			SetPrimaryColorTextState();

			// The outer layout is built before the children below are added. The children go into
			// _layoutMain, which the outer layout already contains.
			_panelLayout = GetMaintViewlayout(_layoutMain, _navigationMenuManager, this.IsLandscape());

			var bottomParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
			bottomParams.AddRule(LayoutRules.AlignParentBottom);
			bottomBarLayout = new LinearLayout(this);
			bottomBarLayout.ContentDescription = "BottomBar layout";
			// The strip needs a generated id because the form area and both floating buttons
			// position themselves relative to it.
			bottomBarLayout.Id = Common.GetNextId();
			_layoutMain.AddView(bottomBarLayout, bottomParams);

			var layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			layoutParams.AddRule(LayoutRules.Above, bottomBarLayout.Id);
			_layout = new RelativeLayout(this);
			_layoutMain.AddView(_layout, layoutParams);

			var bottomBarLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
			bottomBar.ContentDescription = "BottomBar";
			bottomBarLayout.AddView(bottomBar, bottomBarLayoutParams);

			// Index 0 is the "add" button with its own background colour. Index 1, created next,
			// is the default button with the scan icon.
			CompactForms.FloatingActionButton.NewOp.Create(this, _layoutMain, bottomBarLayout.Id,
				Resource.Layout.floating_button_add, 0);
			CompactForms.FloatingActionButton.NewOp.SetFloatingButtonResorceImage(Resource.Drawable.ic_add_white_36dp);
			CompactForms.FloatingActionButton.NewOp.CustomBackgroundColor = new Color(255, 127, 35);

			CompactForms.FloatingActionButton.Default.Create(this, _layoutMain, bottomBarLayout.Id, Resource.Layout.floating_button_add, 1);
			CompactForms.FloatingActionButton.Default.SetFloatingButtonResorceImage(Resource.Drawable.ic_barcode_scan);

			Thread thAfterLoad = new Thread(AfterOnLoad);
			thAfterLoad.Start();
		}

		// Skipped until startup has run or while the crash-log question is open. Otherwise it
		// refreshes display metrics, rebuilds the panel layout for the new orientation, updates
		// the drawer toggle and hardware keyboard, and restarts the camera scanner around the base
		// call.
		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			if (IsCrashDetectedAskToSendLogs || Common.Context == null)
			{
				base.OnConfigurationChanged(newConfig);
				return;
			}

			FormStack.UpdateDisplayMetricsParams();

			if (_panelLayout != null)
			{
				// The new orientation comes from newConfig, because IsLandscape could still report
				// the old display size at this point.
				_panelLayout = GetMaintViewlayout(_layoutMain, _navigationMenuManager, newConfig.Orientation == Orientation.Landscape);

				UpdateTheme();
				this.ActionBarManager.RefreshTitle();
			}

			if (this.ActionBarManager != null)
			{
				var drawerToggle = this.ActionBarManager.GetActionBarDrawerToggle();

				if (drawerToggle != null)
				{
					drawerToggle.OnConfigurationChanged(newConfig);
				}
			}

			SetHardKeyboard();

			// при перезапуске активности камеры CameraInitId разный между вызовами ShowCameraPreviewUI()/HideCameraPreviewUI()
			// поэтому выключим сканер перед перезапуском
			var wasScanning = false;
			// Preview and scanner are stopped in the order hide then turn off, and restarted in
			// the reverse order, turn on then show, only when each was active before.
			var wasShowing = false;
			if (Device.Current != null)
			{
				wasShowing = Device.Current.IsShowing;
				wasScanning = Device.Current.IsTurnedOn;
				if (wasShowing)
					Device.Current.HideCameraPreviewUI();
				if (wasScanning)
					Device.Current.TurnOff();
			}
			base.OnConfigurationChanged(newConfig);
			if (Device.Current != null)
			{
				if (wasScanning)
					Device.Current.TurnOn();
				if (wasShowing)
					Device.Current.ShowCameraPreviewUI();
			}
		}

		// The drawer toggle is synced only after startup has set Common.Context and the action bar
		// manager exists.
		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);

			if (Common.Context == null)
				return;

			if (this.ActionBarManager != null)
			{
				var drawerToggle = this.ActionBarManager.GetActionBarDrawerToggle();

				if (drawerToggle != null)
				{
					drawerToggle.SyncState();
				}
			}
		}

		// Closes the splash screen after a form has been shown. In kiosk mode it also puts the
		// device into lock mode, which Exit releases again.
		private void SetFormLayout()
		{
			Splash.Close();

			if (FormOptions.Kiosk)
			{
				CommonDevice.Current.EnterLockMode();
			}
		}

		// Touch events are first dispatched normally and then, when text markup is active, given
		// to it as well. An exception is logged and the event reported as not handled, so one bad
		// handler does not crash the app.
		public override bool DispatchTouchEvent(MotionEvent ev)
		{
			try
			{
				var result = base.DispatchTouchEvent(ev);

				if (TextMarkup.HasMakruper)
				{
					TextMarkup.OnGlobalTouchEvent(ev);
				}

				return result;
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка при обработке DispatchTouchEvent"), ex, Log.LogType.Error);
				return false;
			}
		}

		// Decides the next step each time a form closes. An EndApp request runs the exit handler,
		// or if there is none, changes database or exits. Otherwise the step depends on which form
		// closed. For an ActionForm, the _startOn* flags tell which handler operation just ended.
		private void FormStack_Closed(object sender, EventArgs e)
		{
			if (FormStack.Session["EndApp"] != null)
			{
				// EndApp may be the text "true" or a boolean. The string cast is tried first, and
				// when it throws, the value is read as a bool.
				bool bret = false;
				try
				{
					bret = (string)FormStack.Session["EndApp"] == "true";
				}
				catch (Exception)
				{
					bret = (bool)FormStack.Session["EndApp"];
				}
				// The exit handler check stops a second EndApp from restarting an exit handler
				// that is already running. Its own close is handled by the ActionForm branch
				// below.
				if (bret && !_startOnExitHandler)
				{
					if (!BeginOnExitHandler())
					{
						if (FormStack.Session["ChangeApp"] != null && (bool)FormStack.Session["ChangeApp"])
						{
							SelectApp(false);
						}
						else
						{
							Exit(true);
						}
					}
					return;
				}
			}

			if (sender.GetType() == typeof(BarcodeLoginForm))
			{
				PostLogin();
			}
			else if (sender.GetType() == typeof(AppSelectionForm))
			{
				// Selecting an app can block on disk and server work, so it runs on a new thread.
				Thread thSelectApp = new Thread(PostSelectApp);
				thSelectApp.Start();
			}
			else if (sender.GetType() == typeof(WarehouseSelectionForm))
			{
				// Only reacts once no form is left on the stack. Then Login runs if no warehouse
				// was chosen, otherwise the main form opens.
				if (FormStack.StackCount == 0)
				{
					if (MainApp.CurrentWarehouseWithNull == null)
						Login();
					else
						StartMainForm();
				}
			}
			else if (sender.GetType() == typeof(MainForm))
			{
				// BeginOnExitHandler is evaluated only when ChangeAppFlag is set. Changing
				// database clears CurrentApp and shows the selection without auto-selecting.
				if (MainApp.ChangeAppFlag && !BeginOnExitHandler())
				{
					MainApp.CurrentApp = null;
					SelectApp(false);
				}
				else
					Login();
			}
			else if (sender.GetType() == typeof(ShowErrorForm))
			{
				if (FormStack.StackCount == 0)
					SelectApp(false);
			}
			else if (sender.GetType() == typeof(ActionForm))
			{
				// The login-user handler ran from StartMainForm, so the main form that
				// StartMainForm skipped is shown now.
				if (_startOnLoginHandler)
				{
					_startOnLoginHandler = false;
					FormStack.Show(typeof(MainForm));
					SetFormLayout();
					WaitMessage.Hide(this);
				}
				else if (_startOnStartHandler)
				{
					_startOnStartHandler = false;
					if (FormStack.Session["EndApp"] != null && (bool)FormStack.Session["EndApp"])
					{
						Exit(false);
					}
					else
					{
						Login();
					}
				} 
				else if (_startOnStartLoginHandler)
				{
					ActionForm af = (sender as ActionForm);
					_startOnStartLoginHandler = false;
					// An aborted handler or an EndApp request ends the app. Otherwise, when no
					// user was selected, the login is retried with an error balloon unless
					// BackFinish asks to exit.
					if (af.IsAborted || (FormStack.Session["EndApp"] != null && (bool)FormStack.Session["EndApp"]))
					{
						Exit(false);
					}
					else if (!CheckLogin())
					{
						if (!FormStack.Session.Contains("BackFinish") || !(bool)FormStack.Session["BackFinish"])
						{
							Baloon.ShowErrorAnyway(LR.Get("Пользователь не выбран"), 3000);
							ProcessLogin();
						}
						else
						{
							Exit(false);
						}
					}
				}
				else if (_startOnExitHandler)
				{
					// The exit handler has finished: either switch database, if ChangeApp is set,
					// or exit and save the configuration.
					_startOnExitHandler = false;
					if (FormStack.Session["ChangeApp"] != null && (bool)FormStack.Session["ChangeApp"])
					{
						SelectApp(false);
					}
					else
					{
						Exit(true);
					}
				}
			}
		}

		// Runs after the database selection form closes, on its own thread. With no selection it
		// exits and saves the configuration. Otherwise it clears any forced second authorisation
		// and opens the chosen app.
		private void PostSelectApp()
		{
			var appInfo = FormStack.Session["selectedApp"] as AppInstanceInfo;
			if (appInfo == null)
			{
				this.Exit(true);
				return;
			}

			BarcodeLoginForm.IsForceAuth = false;

			RunApp(appInfo);
		}

		// After a successful selection the start handler runs when there is one, and Login runs
		// otherwise. unAuthAction is passed on to CallSelectApp.
		private void RunApp(AppInstanceInfo appInfo, System.Action unAuthAction = null)
		{
			this.CallSelectApp(appInfo, (fResult) =>
			{
				if (fResult)
				{
					if (!BeginOnStartHandler())
					{
						Login();
					}
				}
			}, false, unAuthAction);
		}

		// Opens a database. Unless quick is set, the app info is refreshed from its source first,
		// then MainApp.SelectApp is called with a callback. On failure the callback shows the
		// error form. Either way it reloads the base's resources, updates the action bar and saves
		// the configuration before calling callback. UnauthorizedAccessException is handled by
		// switching to the forced authorisation login instead.
		private void CallSelectApp(AppInstanceInfo info, Action<bool> callback, bool quick = false, System.Action unAuthAction = null)
		{
			ShowWaitMessage(LR.Get("...обновление информации о базе...") + "\r\n" + LR.Get("...подождите..."));

			try
			{
				// Quick selection skips the refresh. AfterOnLoad uses it when restoring a saved
				// session.
				if (!quick)
					info = MainApp.RefreshAppInfo(info);

				Common.AppBaseId = info.Id;
				// LR is given the database's documents path before it opens, so the messages shown
				// below use that path.
				LR.Initialize(info.GetDocumentsPath());

				WaitMessage.Hide(this);

				ShowWaitMessage(LR.Get("...открытие базы...") + "\r\n" + LR.Get("...подождите..."));
				try
				{
					MainApp.SelectApp(info, fResult =>
					{
						if (!fResult)
						{
							WaitMessage.Hide(this);
							FormStack.Show(typeof(ShowErrorForm));
							this.SetFormLayout();
						}

						LR.InitializeBaseOnly(info.GetDocumentsPath());
						// The action bar is changed on the UI thread because this callback may run
						// on a background thread.
						FormStack.InvokeIfNeeded(() => UpdateActionBar(GetAppFolder(info)));

						try
						{
							MainApp.Configuration.SaveDocument();
						}
						catch (Exception)
						{
							Log.Write(LR.GetLog("Не удалось сохранить config файл клиента"), Log.LogType.Debug);
						}

						if (callback != null)
							callback(fResult);
					}, quick);
				}
				catch (System.UnauthorizedAccessException)
				{
					if (unAuthAction != null)
						unAuthAction();

					// The branding flag is reset and the CSS folder pointed at this database, so
					// that the login screen shows the database's own brand. The title falls back
					// to a plain authorisation caption when no brand name was applied.
					FormStack.InvokeIfNeeded(() =>
					{
						TextMarkup.CssStyleFolderDB = "";
						Rebranding.HasBrandNameApplied = false;
						TextMarkup.CssStyleFolderDB = info.GetDocumentsPath();
						UpdateActionBar(GetAppFolder(info));

						if (!Rebranding.HasBrandNameApplied)
						{
							ActionBarManager.SetTitle(LR.Get("Авторизация"));
						}
					});

					// Forced authorisation makes CheckLogin re-run the app with the credentials
					// entered after this login.
					BarcodeLoginForm.IsForceAuth = true;
					MainApp.ProcessLogin();
					if (callback != null)
						callback(false);
				}
			}
			catch (Exception ex)
			{
				Log.Write("CallSelectApp error", ex, Log.LogType.Error);
			}
			finally
			{
				Log.Write("Select App finally start...", Log.LogType.Debug);
				// SetFormLayout and hiding the wait message run on every path, including errors,
				// so the splash screen never stays up.
				SetFormLayout();
				Log.Write("Select App finally after SetFormLayout...", Log.LogType.Debug);
				WaitMessage.Hide(this);
				Log.Write("Select App finally exit...", Log.LogType.Debug);
			}
		}

		public void ShowWaitMessage(string text)
		{
			// Prefers showing the text on the splash screen while it is open. Otherwise a wait
			// dialog is shown, with the text passed through LR.Get again.
			if (!Splash.SetMessage(text))
				WaitMessage.Show(LR.Get(text), this);
		}

		// Takes the part of ConfigurationPath after "Documents/", which is 10 characters long. For
		// example, "/sd/Documents/base1/cfg" gives "base1/cfg". A path without that part, or one
		// that starts with it (index 0), gives the app Id. A null path throws and also gives the
		// Id.
		private string GetAppFolder(AppInstanceInfo info)
		{
			if (info == null) return "";

			try
			{
				int index = info.ConfigurationPath.IndexOf("Documents/", StringComparison.Ordinal);
				if (index > 0) return info.ConfigurationPath.Substring(index + 10);
			}
			catch
			{
				return info.Id;
			}
			return info.Id;
		}

		// Only the first missing plugin is considered, and it is installed only when its APK is
		// bundled in the app's assets.
		private void AskPlugin()
		{
			var fileName = PluginManagerBase.NotFoundPlugins();
			if (fileName.Any() && PluginManagerBase.IsPluginFileInMainApp(fileName[0]))
			{
				AndroidOps.DeployFromAsset(this, fileName[0] + ".apk", PluginManagerBase.PluginsAssetsDir);
			}
		}

		// Runs on the thread started by InitLayout. It shows any firmware warning, then either
		// reports a failed startup or opens a database. It uses the app given by
		// MainApp.GetAppInfo when there is one, and the selection flow otherwise.
		private void AfterOnLoad()
		{
			AskPlugin();

			if (_incompatibleFirmwareMessage != null)
			{
				MessageBox.Show(FormStack.OwnerForm, _incompatibleFirmwareMessage, LR.Get("Внимание!!!"));
			}

			if (!_startupInitialized)
			{
				// Startup failure ends the app when the session holds startupExit. Otherwise the
				// error form explains the problem.
				if (Convert.ToBoolean(FormStack.Session["startupExit"]))
				{
					Exit(false);
				}
				else
				{
					FormStack.Show(typeof(ShowErrorForm));
					this.SetFormLayout();
				}
			}
			else
			{
				// The preview-scan handler is attached on the UI thread after startup has
				// succeeded, so Wi-Fi barcodes are caught from then on.
				RunOnUiThread(() =>
				{
					// configuration subscription must go before this!
					CommonDevice.Current.PreviewScan += MainPreviewScanner_Scan;

					MainApp.UpdateBTScannerStatus();
				});

				try
				{
					AppInstanceInfo app = MainApp.GetAppInfo();
					if (app != null)
					{
						CallSelectApp(app, (fResult) =>
						{
							// In a quick run Login is called whatever the selection result, and
							// the start handler is skipped, so the saved user and warehouse reopen
							// directly.
							if (FormStack.Session.GetBoolean("QuickRun"))
							{
								Login();
							}
							else {
								if (fResult)
								{
									if (!BeginOnStartHandler())
									{
										Login();
									}
								}
							}

						}, FormStack.Session.GetBoolean("QuickRun"));
						return;
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}

				// Reached when no app was known or opening it threw. Auto-selection applies when
				// exactly one app is available.
				SelectApp(true, (fResult) =>
				{
					if (fResult)
					{
						if (!BeginOnStartHandler())
						{
							Login();
						}
					}
				});
			}
		}

		// Resets all data and services, clears the EndApp and ChangeApp requests and rescans the
		// registered apps. A one-time forceSelectAppId, when it names an unfiltered app, is opened
		// directly. Otherwise a single unfiltered app is auto-selected when allowed, and the
		// selection form is shown in every other case. For example, three apps with two filtered
		// out and autoSelectIfOne set open the remaining one.
		private void SelectApp(bool autoSelectIfOne, Action<bool> callback = null)
		{
			MainApp.CurrentApp = null;

			// app восстанавливается после глухого поворота экрана, когда уже чиста вторая форма в стеке, выключены
			// регистры, сканеры, пусто окно приложения. В этом случае необходимо денинитить приложение и полностью делать выбор базы
			MainApp.DeinitializeAllDataAndServices();

			FormStack.Session["ChangeApp"] = null;
			FormStack.Session["EndApp"] = null;

			// Настройка приложения может содержать файлы конфигурации - остались они или стёрты - неизвестно, поэтому делаем рескан
			DataExchanging.RemoveDiagnocticsFiles();

			// Diagnostics files were removed just before, so the list is rebuilt from disk and not
			// reused.
			var list = GetCheckedAppList(true, true);

			var forcedSelectAppId = FormStack.Session["forceSelectAppId"] as string;
			if (!String.IsNullOrEmpty(forcedSelectAppId))
			{
				// The forced id is cleared before use so it applies to one selection only, even
				// when the app is missing or filtered.
				FormStack.Session["forceSelectAppId"] = null;
				if (list != null)
				{
					var forcedSelectApp = list.FindById(forcedSelectAppId);
					if (forcedSelectApp != null && !Config.Config.Instance.IsAppFiltered(forcedSelectApp))
					{
						CallSelectApp(forcedSelectApp, callback);
						return;
					}			
				}
			}

			if (list == null || list.Count == 0)
			{
				FormStack.InvokeIfNeeded(() => UpdateActionBar(string.Empty));
				FormStack.Show(typeof(AppSelectionForm));
				this.SetFormLayout();
				if (callback != null)
					callback(false);
			}
			else
			{
				if ((list.Count(x => !Config.Config.Instance.IsAppFiltered(x)) == 1) && autoSelectIfOne)
				{
					var item = list.FirstOrDefault(x => !Config.Config.Instance.IsAppFiltered(x));
					if (item != null)
					{
						CallSelectApp(item, callback);
						return;
					}
				}

				FormStack.InvokeIfNeeded(() => UpdateActionBar(string.Empty));
				// The selection form reads the app list from this session key. In the branch with
				// no apps the key is not set.
				FormStack.Session["avaibleApps"] = list;
				FormStack.Show(typeof(AppSelectionForm));
				this.SetFormLayout();
				if (callback != null)
					callback(false);
			}
		}

		// Searches the registered apps. If none are found, extraction is allowed and the
		// configuration names an app type, the demo configuration is extracted when needed and the
		// search runs once more with extraction turned off. This gives at most two searches, and
		// the result may still be empty or null.
		private static AppInstanceInfoList GetCheckedAppList(bool extractDemoIfNotExist, bool needAll)
		{
			// Context нужен только для поиска в памяти устройства
			var arrInfos = AppInstanceInfo.SearchEarlyConnectedApps(needAll);

			if (arrInfos != null && arrInfos.Count != 0)
				return arrInfos;

			if (!extractDemoIfNotExist || string.IsNullOrEmpty(Config.Config.Instance.AppTypeId))
				return arrInfos;

			if (Config.Config.Instance.NeedExtractDemo)
				Config.Config.ExtractDemoConfig();

			return GetCheckedAppList(false, needAll);
		}

#pragma warning disable 0414
		// Each flag is cleared at the start of its Begin method, set when that method shows an
		// ActionForm for a handler operation, and cleared again when FormStack_Closed handles that
		// form's closing.
		bool _startOnStartHandler = false;
		bool _startOnStartLoginHandler = false;
		bool _startOnLoginHandler = false;
		bool _startOnExitHandler = false;
#pragma warning restore 0414

		LinearLayout bottomBarLayout;

		// Cached by GetMaintViewlayout and returned again while the side-menu mode is unchanged.
		View _panelLayout;
		//===========================WAREHOUSE
		private void SelectWarehouse()
		{
			// Needs a current user. A quick run with a saved WarehouseId that still exists opens
			// the main form directly. Otherwise the number of warehouses the user may use decides:
			// none shows a message and exits, one is chosen automatically, and more open the
			// selection form.
			if (MainApp.CurrentUser == null)
				return;

			if (FormStack.Session.GetBoolean("QuickRun"))
			{
				var wid = FormStack.Session.GetString("WarehouseId");
				if (!String.IsNullOrEmpty(wid))
				{
					var suggestedWarehouse = Environment.Warehouses.FindById(wid);
					if (suggestedWarehouse != null)
					{
						MainApp.CurrentWarehouse = suggestedWarehouse;
						StartMainForm();
						return;
					}
				}
			}

			switch (MainApp.CurrentUser.WarehouseIds.Count)
			{
				case 0:
					{
						MessageBox.Show(LR.Get("Для данного пользователя недоступен ни один склад."));
						this.Exit(false);
						break;
					}
				case 1:
					{
						MainApp.CurrentWarehouse = MainApp.CurrentUser.GetWarehouse(0);
						StartMainForm();
						break;
					}
				default:
					{
						FormStack.Show(typeof(WarehouseSelectionForm));
						this.SetFormLayout();

						WaitMessage.Hide(this);
						break;
					}
			}
		}

		private static void  PreloadDocs(bool silent)
		{
			try
			{
				if (MainApp.CurrentGroup != null)
				{
					// The document types of the current group are passed to DocumentStorage,
					// leaving out demo types when the "hideDemoDocumentTypes" app setting is true.
					bool fHideDemoDocumentTypes = MainApp.Configuration.AppSettings.GetBoolean("hideDemoDocumentTypes");
					DocumentStorage.UpdateDescriptions(MainApp.CurrentGroup.GetDocumentTypes(fHideDemoDocumentTypes));
				}
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка в файлах документов."), ex);
				if (!silent) MessageBox.Show(LR.Get("Ошибка в файлах документов. ") + ex.Message);
			}
		}

		// Loads the document descriptions silently, then opens the main form unless the group's
		// login handler was started. In that case FormStack_Closed opens the main form when the
		// handler ends. A quick run skips the handler. The wait message is hidden on every path.
		private void StartMainForm()
		{
			try
			{
				PreloadDocs(true);

				try
				{
					bool quick = false;

					if (!(FormStack.Session.GetBoolean("QuickRun")))
						quick = BeginOnLoginUserHandler();

					if (!quick)
					{
						FormStack.Show(typeof(MainForm));
						this.SetFormLayout();
					}
				}
				catch (Exception ex)
				{
					// A failure here shows the message and ends the app without saving the
					// configuration.
					Log.Write("MainForm.BeginOnLoginUserHandler", ex);
					MessageBox.Show("MainForm.BeginOnLoginUserHandler: " + ex.Message);
					Exit(false);
				}
			}
			finally
			{
				WaitMessage.Hide(this);
			}
		}

		// Starts the environment's start handler in an ActionForm and returns true. It returns
		// false when there is no handler or it has no actions. The splash screen is closed only
		// when an action is interactive, so non-interactive handlers run behind it. An action that
		// throws while being checked counts as interactive.
		private bool BeginOnStartHandler()
		{
			_startOnStartHandler = false;

			Operation op = Environment.OnStartHandler;
			if (op == null || op.Actions == null || op.Actions.Count == 0) return false;

			bool hasInteractiveActions = false;

			foreach (Action action in op.Actions)
			{
				try
				{
					if (action.Interactive)
					{
						hasInteractiveActions = true;
						break;
					}
				}
				catch (Exception ex)
				{
					Log.Write("BeginOnStartHandler", ex);
					hasInteractiveActions = true;
					break;
				}
			}

			op.ParentActivity = null;
			_startOnStartHandler = true;

			WaitMessage.Show(LR.Get("...обработка запуска...") + "\r\n" + LR.Get("...подождите..."), this);
			// ActionForm reads the operation from "editedDocument", so the session value must be
			// set before the form is shown.
			FormStack.Session["editedDocument"] = op; FormStack.Show(typeof(ActionForm), false);
			if (hasInteractiveActions)
				this.SetFormLayout();

			return true;
		}

		// Same pattern as BeginOnStartHandler for the environment's login handler, but the wait
		// message is hidden right after the form is shown. Its own flag lets FormStack_Closed
		// check the login result afterwards.
		private bool BeginOnLoginHandler()
		{
			_startOnStartLoginHandler = false;

			Operation op = Environment.OnLoginHandler;
			if (op == null || op.Actions == null || op.Actions.Count == 0) return false;

			bool hasInteractiveActions = false;

			foreach (Action action in op.Actions)
			{
				try
				{
					if (action.Interactive)
					{
						hasInteractiveActions = true;
						break;
					}
				}
				catch (Exception ex)
				{
					Log.Write("BeginOnStartHandler", ex);
					hasInteractiveActions = true;
					break;
				}
			}

			op.ParentActivity = null;
			_startOnStartLoginHandler = true;

			WaitMessage.Show(LR.Get("...обработка запуска...") + "\r\n" + LR.Get("...подождите..."), this);
			FormStack.Session["editedDocument"] = op; FormStack.Show(typeof(ActionForm), false);
			WaitMessage.Hide(this);
			if (hasInteractiveActions)
				this.SetFormLayout();
			return true;
		}
		//===============================LOGIN

		private void Login()
		{
			// Tries, in order: the saved user in a quick run, a forced second login, a single user
			// with an empty password, and auto-login. Only when all of these fail does it show the
			// login handler or login form. For example, one user whose stored password is empty is
			// logged in without a form.
			if (FormStack.Session.GetBoolean("QuickRun"))
			{
				var uid = FormStack.Session.GetString("UserId");
				if (!String.IsNullOrEmpty(uid))
				{
					var suggestedUser = Environment.Users.FindById(uid);
					if (suggestedUser != null)
					{
						FormStack.Session["currentUser"] = suggestedUser;
						PostLogin();
						return;
					}
				}
			}

			if (BarcodeLoginForm.TryForceAuthSecondLogin())
			{
				PostLogin();
				return;
			}

			if (Environment.Users.Count == 1)
			{
				if (Environment.Users[0].Password == "")
				{
					FormStack.Session["currentUser"] = Environment.Users[0];
					PostLogin();
					return;
				}
				else if (MD5.IsMD5FromEmptyString(Environment.Users[0].Password))
				{
					FormStack.Session["currentUser"] = Environment.Users[0];
					PostLogin();
					return;
				}
			}

			if (BarcodeLoginForm.TryAutologin())
			{
				PostLogin();
				return;
			}

			// The login handler or login form takes over from here. Its closing goes through
			// FormStack_Closed back to PostLogin or CheckLogin.
			MainApp.ProcessLogin();
			this.SetFormLayout();
			WaitMessage.Hide(this);

		}

		private void PostLogin() // Переход с формы на форму
		{
			// A login that produced no user ends the app without saving the configuration.
			bool success = CheckLogin();
			if (!success)
			{
				Exit(false);
			}
		}

		// Returns true and moves on when a user was chosen. With forced authorisation and a
		// password, it re-opens the current app on a pool thread instead, with a balloon when the
		// rights are not enough. Otherwise it sets the user from the session, clears the warehouse
		// and runs SelectWarehouse.
		private bool CheckLogin()
		{
			if (FormStack.Session.Contains("alreadyLogined") && (bool)FormStack.Session["alreadyLogined"] == true)
			{
				// The flag is cleared on each check, so a previous login does not count again.
				FormStack.Session["alreadyLogined"] = false; // не даём вылогинить, если мы не с той формы вернулись, сильно часто объявляем
			}

			if (BarcodeLoginForm.IsForceAuth
				&& !String.IsNullOrEmpty(BarcodeLoginForm.ForceAuthPwd)
				&& (MainApp.CurrentApp != null))
			{
				ThreadPool.QueueUserWorkItem((t) =>
				{
					RunApp(MainApp.CurrentApp, () =>
					{
						Baloon.ShowErrorAnyway(LR.Get("Пользователю недостаточно прав для работы на устройстве"), 3000);
					});
				});
				return true;
			}

			User u = FormStack.Session["currentUser"] as User;
			if (u == null) return false;

			MainApp.CurrentWarehouse = null;
			MainApp.CurrentUser = u;
			SelectWarehouse();
			return true;
		}

		// Looks up the current group's start operation by name among all operations. It returns
		// false when the group, the name or the actions are missing. Otherwise it shows the
		// operation in an ActionForm and sets the flag that FormStack_Closed uses to open the main
		// form afterwards.
		private bool BeginOnLoginUserHandler()
		{
			Operation op;

			_startOnLoginHandler = false;
			if (MainApp.CurrentGroup == null || string.IsNullOrEmpty(MainApp.CurrentGroup.OnStartHandlerName))
				return false;

			op = Environment.Operations.FindByName(MainApp.CurrentGroup.OnStartHandlerName);
			if (op == null || op.Actions == null || op.Actions.Count == 0) return false;

			bool hasInteractiveActions = false;

			foreach (Action action in op.Actions)
			{
				try
				{
					if (action.Interactive)
					{
						hasInteractiveActions = true;
						break;
					}
				}
				catch (Exception ex)
				{
					Log.Write("BeginOnStartHandler", ex);
					hasInteractiveActions = true;
					break;
				}
			}

			op.ParentActivity = null;
			_startOnLoginHandler = true;

			FormStack.Session["editedDocument"] = op;

			WaitMessage.Show(LR.Get("...вход пользователя...") + "\r\n" + LR.Get("...подождите..."), this);
			FormStack.Show(typeof(ActionForm), false);
			if (hasInteractiveActions)
				this.SetFormLayout();

			return true;
		}

		// Runs the environment's login handler when there is one, and the barcode login form
		// otherwise.
		public override void ProcessLogin()
		{
			if (!BeginOnLoginHandler())
			{
				FormStack.Show(typeof(BarcodeLoginForm));
			}
		}

		// Unlike the other Begin methods it does not check for interactive actions or show a wait
		// message. The handler's ActionForm is shown as is.
		private bool BeginOnExitHandler()
		{
			_startOnExitHandler = false;

			Operation op = Environment.OnExitHandler;
			if (op == null || op.Actions == null || op.Actions.Count == 0) return false;

			op.ParentActivity = null;
			_startOnExitHandler = true;

			FormStack.Session["editedDocument"] = op;

			FormStack.Show(typeof(ActionForm), false);


			return true;
		}
		//===================================EXIT

		private void Exit(bool savedoc)
		{
			// Saves the configuration first when asked, then releases devices. Leaving kiosk lock
			// mode, releasing devices again and finishing the app each sit in their own try, so a
			// failure in one still lets the later steps run.
			try
			{
				if (savedoc)
				{
					MainApp.Configuration.SaveDocument();
					MainApp.NotifyFileChanged(MainApp.Configuration.FileName);
				}
				CommonDevice.DisposeAll();
			}
			catch (Exception e)
			{
				Log.Write("Exit", e);
			}
			finally
			{
				try
				{
					if (FormOptions.Kiosk && CommonDevice.Current != null)
					{
						CommonDevice.Current.ExitLockMode();
					}
				}
				catch (Exception ex)
				{
					Log.Write("Ошибка выхода из режима блокировки интерфейса киоска", ex, Log.LogType.Basic);
				}

				try
				{
					CommonDevice.DisposeAll();
				}
				catch (Exception ex)
				{
					Log.Write("Ошибка освобождения ресурсов CommonDevice", ex, Log.LogType.Basic);
				}

				try
				{
					FinishApplication();
				}
				catch (Exception ex)
				{
					Log.Write("Ошибка завершения приложения", ex, Log.LogType.Basic);
				}
			}
		}

		// Runs logcat with -d, which dumps the current log and exits, writing into the main data
		// folder. It waits for the process so the file is complete before it is announced.
		public override void DumpLogcat()
		{
			try
			{
				string filename = Path.Combine(PathConfiguration.MainPath, "logcat.log");

				var process = Java.Lang.Runtime.GetRuntime().Exec("logcat -d -v long -f " + filename);
				process.WaitFor();

				MainApp.NotifyFileChanged(filename);
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка создания файла logcat"), ex, Log.LogType.Error);
			}
		}
		//=================================HARDWARE
		private static void WriteAndroidInfoToLog()
		{
			// Logs every public static property of Build, read through reflection, but only when
			// "debug" in the android section of the configuration parses as true. Missing or
			// unparsable values log nothing.
			if (MainApp.Configuration == null)
				return;

			var s = MainApp.Configuration["android"]["debug"];
			if (String.IsNullOrEmpty(s))
				return;

			bool fDebug;
			Boolean.TryParse(s, out fDebug);
			if (!fDebug)
				return;

			Log.Write("Android.OS.Build:");
			foreach (var prop in typeof(Android.OS.Build).GetProperties(BindingFlags.Static | BindingFlags.Public))
			{
				Log.Write("\t" + prop.Name + " = " + prop.GetValue(null)?.ToString());
			}
		}

		// Registers both a managed and a Java handler. This activity becomes the Java handler for
		// the current thread and the default for every other thread.
		private void InitUnhandledExceptionHandler()
		{
			try
			{
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
				Java.Lang.Thread.CurrentThread().UncaughtExceptionHandler = this;
				Java.Lang.Thread.DefaultUncaughtExceptionHandler = this;
			}
			catch (Exception ex)
			{
				Log.Write("Set unhandled exception handlers failed", ex);
			}
		}

		// Only logs. A non-Exception object is written as text, and null as an empty string.
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (e.ExceptionObject is System.Exception)
				Log.Write("CurrentDomain_UnhandledException", e.ExceptionObject as System.Exception);
			else
				Log.Write("CurrentDomain_UnhandledException: " + (e.ExceptionObject == null ? "" : e.ExceptionObject.ToString()));
		}

		// After logging, the app restarts with code 2 and the crash flag when auto-run is on, and
		// otherwise just ends with code 2.
		public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
		{
			string reason = "UncaughtException";
			if (thread != null && !string.IsNullOrEmpty(thread.Name))
				reason = reason + ": " + thread.Name;
			Log.Write(reason, ex);

			if (StartupReceiver.AutoRunSet)
			{
				RestartApplication(2, true);
			}
			else
			{
				FinishApplication(2);
			}
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			SaveInstanceState(outState);
			base.OnSaveInstanceState(outState);
		}

		// Saves state only while an action session has a document open. Non-virtual documents are
		// persisted and their id and type stored. The app, user and warehouse ids and the current
		// time in ticks are stored too, which LoadStateFromBundle accepts for 20 minutes.
		static private void SaveInstanceState(Bundle outState)
		{
			if (ActionSession.ActiveSession != null && ActionSession.ActiveSession.Document != null)
			{
				Document doc = ActionSession.ActiveSession.Document;
				if (doc != null && doc.DocumentType != null && !doc.DocumentType.Virtual)
				{
					outState.PutString("OpenedDocumentId", doc.Id);
					outState.PutString("OpenedDocumentTypeName", doc.DocumentTypeName);

					// Persisting the document lets a restarted process find it again by the saved
					// id.
					DocumentStorage.Persist(doc);
				}

				if (MainApp.CurrentApp != null)
					outState.PutString("AppId", MainApp.CurrentApp.Id);

				if (MainApp.CurrentUser != null) 
					outState.PutString("UserId", MainApp.CurrentUser.Id);

				if (MainApp.CurrentWarehouse != null) 
					outState.PutString("WarehouseId", MainApp.CurrentWarehouseId);

				outState.PutLong("StateTime", DateTime.Now.Ticks);
			}
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
		}
		public override void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
		{
			base.OnRestoreInstanceState(savedInstanceState, persistentState);
		}

		protected override void OnDestroy()
		{
			// Matches the registration at the start of OnCreate.
			this.UnregisterReceiver(_usbCheckState);

			if (MainApp.IsDebug)
				MainApp.Debugger.Dispose();

			base.OnDestroy();
			Alnotor.Log.Shutdown();

			// When the activity is finishing, the whole process is ended so that no background
			// threads or device objects outlive it.
			if (this.IsFinishing)
			{
				Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
			}
		}

		// Picks the toolbar logo and title for a database folder. The logo comes from the base's
		// own caption image, then the general caption image, then a built-in default. The caption
		// flag is true only for the first two. The side-panel image and the title use the same
		// base-then-general order, and the title is null when no brand name exists.
		void UpdateActionBar(string baseFolder)
		{
			try
			{
				bool caption = false;

				Bitmap logotype = null;

				logotype = Rebranding.GetBaseLogotypeCaption(baseFolder);
				if (logotype == null) logotype = Rebranding.GetLogotypeCaption();

				if (logotype is null)
				{
					var options = new BitmapFactory.Options();
					options.InScaled = false;
					logotype = Rebranding.GetLogotypeCaptionDefault(Resources,
						Resource.Drawable.nav_logo_mono,
						Resource.Drawable.nav_logo_big_m,
						Resource.Drawable.nav_logo_new_big_m1,
						options);
				}
				else
				{
					caption = true;
				}

				if (ActionBarManager != null)
				{
					var dimension = Resources.GetDimensionPixelSize(Android.Resource.Dimension.AppIconSize);
					// The logo is scaled to a square of the system app-icon size. For example, a
					// 48-pixel icon size turns any logo into 48 by 48 pixels, whatever its aspect
					// ratio.
					logotype = Bitmap.CreateScaledBitmap(logotype, dimension, dimension, true);

					ActionBarManager.SetLogo(new Android.Graphics.Drawables.BitmapDrawable(logotype));

					Rebranding.HasLogoCaptionApplied = caption;
				}

				UpdateTheme();

				if (_navigationView != null)
				{
					var navImageBar = _navigationView.GetHeaderView(0).FindViewById(Resource.Id.header_image_view) as ImageView;
					if (navImageBar != null)
					{
						Bitmap navImg = Rebranding.GetBaseLogotypeSide(baseFolder);
						if (navImg == null) navImg = Rebranding.GetBaseLogotypeSide();

						if (navImg != null)
						{
							navImageBar.SetImageBitmap(navImg);
						}
						else
						{
							Bitmap logotypeSide = Rebranding.GetLogotypeSideDefault(Resources, Resource.Drawable.logo_side,
								Resource.Drawable.logo_side_big_m, Resource.Drawable.logo_side_scanner);
							if (logotypeSide != null)
							{
								navImageBar.SetImageBitmap(logotypeSide);
							}
						}
					}
				}

				string title = null;
				bool set = false;

				if (Rebranding.HasBaseBrandName(baseFolder))
				{
					title = Rebranding.GetBaseBrandName(baseFolder);
					set = true;
				}
				else if (Rebranding.HasBrandName)
				{
					title = Rebranding.GetBrandName();
					set = true;
				}

				if (ActionBarManager != null)
				{
					ActionBarManager.SetTitle(title);
				}
					
				// Tells other code, such as CallSelectApp's authorisation branch, whether a brand
				// title replaced the default.
				Rebranding.HasBrandNameApplied = set;
			}
			catch (Exception ex)
			{
				Log.Write("UpdateActionBar", ex);
			}
		}

		// Always runs on the UI thread. Theme failures are only logged.
		public void UpdateTheme()
		{
			FormStack.InvokeIfNeeded(() =>
			{
				try
				{
					ActionBarManager.UpdateTheme(ActionBarTheme.Standart);
					_navigationMenuManager.UpdateTheme();
				}
				catch (Exception ex)
				{
					Log.Write("UpdateTheme", ex);
				}
			});
		}

		string _incompatibleFirmwareMessage; // будет проверяться в .OnLoad(), а мы его уничтожаем

		// When the running SDK is below code, it stores a warning naming the installed and
		// required firmware and returns true. For example, a KitKat requirement on a Jelly Bean
		// device sets the message, which AfterOnLoad shows.
		private bool CheckTC55IncompatibleFirmware(BuildVersionCodes code, string stringCode)
		{
			var returnValue = false;

			if (Android.OS.Build.VERSION.SdkInt < code)
			{
				returnValue = true;
				_incompatibleFirmwareMessage = string.Format(LR.Get("На ТСД установлена прошивка версии {0}. Для корректной работы требуется как минимум версия {1} Рекомендуется обновить версию!"), Android.OS.Build.VERSION.Release, stringCode);
			}

			return returnValue;
		}

		static void WaitUntilPluginScannerConnected(MobileComputer comp)
		{
			if (comp != null)
			{
				// Waits at most ten seconds for a plugin device to connect, checking every 100 ms,
				// which is 100 checks. A device that is already connected, or a null one, returns
				// at once.
				int waitTime = 10 * 1000; // ms
				while (waitTime > 0 && !comp.IsConnected)
				{
					System.Threading.Thread.Sleep(100);
					waitTime -= 100;
				}
			}
		}

		// Set when a needed plugin is not installed and its download is offered. InitHardware then
		// leaves the rest of the hardware setup to LoadPlugin's dialog callbacks.
		private bool _loadPluginRequested = false;

		// Uses a scanner plugin when one is known for this model. A few models get special
		// handling first: adjusted settings, no plugin, a stopped service, or a plugin connected
		// on a background thread. Returns true when a plugin was loaded or its download requested,
		// and InitKnownHardwareInt is then skipped.
		private bool InitPluginIfAvailable()
		{
			bool result = false;

			_loadPluginRequested = false;

			var pluginInfo = GetMobileComputerPluginInfoIfAvailable();
			if (!String.IsNullOrEmpty(pluginInfo.intentName) || !String.IsNullOrEmpty(pluginInfo.fileName))
			{
				string manufacturer = Android.OS.Build.Manufacturer.ToLower();
				string productmodel = Android.OS.Build.Model.ToLower();

				bool canUsePlugin = true;

				if (manufacturer != null)
				{
					switch (manufacturer)
					{
						case "alps":
							if (productmodel != null && (productmodel == "simphone" || productmodel == "n5s"))
								FormOptions.EnterKey = Keycode.DpadCenter;

							break;

						case "bbpos":
							if (productmodel != null && productmodel == "bbpos_wsc10")
							{
								canUsePlugin = false;

								// For this model the plugin is connected on a background thread
								// and the caller waits at most 20 seconds. The result depends only
								// on whether a device object was created, not on whether it
								// connected.
								var mresBbposLoaded = new ManualResetEvent(false);
								new Thread(() =>
								{
									CommonDevice.Current = 
										PluginBarcodeMobileComputer.ConnectPluginMobileComputer("alnotor.com.plugin.bbposwsc10barcodescanner");
									WaitUntilPluginScannerConnected(CommonDevice.Current);
									mresBbposLoaded.Set();
								})
								{ IsBackground = true }.Start();
								mresBbposLoaded.WaitOne(20 * 1000);
								result = CommonDevice.Current != null;
							}

							break;

						case "seuic":
						case "autoid":
							if (productmodel != null && (productmodel == "pdt-60p" || productmodel == "pdt-90p" || productmodel == "pdt-90f" || productmodel == "pdt-d3p"
								|| productmodel == "autoid q7"))
							{
								// With firmware recent enough the plugin is used and the bottom
								// panel hidden. Older firmware skips the plugin, and the firmware
								// check has already stored the warning message.
								if (!CheckTC55IncompatibleFirmware(BuildVersionCodes.LollipopMr1, "5.1.1."))
									MainApp.ShowBottomPanel = false;
								else
									canUsePlugin = false; // для них плагин не нужен.
							}

							break;

						case "i9":
							if (productmodel != null && productmodel == "i9")
							{
								MainApp.ShowBottomPanel = false;
							}
							break;

						case "unknown":
							if (productmodel != null && (productmodel == "pdt-60p" || productmodel == "pdt-90p"))
							{
								if (!CheckTC55IncompatibleFirmware(BuildVersionCodes.LollipopMr1, "5.1.1."))
									MainApp.ShowBottomPanel = false;
								else
									canUsePlugin = false; // для них плагин не нужен.
							}
							break;

						case "supoin":
						case "csi":
							{
								if (productmodel != null && (productmodel == "mcs63" || productmodel == "sht3x-4g" || productmodel == "sht"))
								{
									// The plugin's running service is stopped before LoadPlugin
									// connects to it again.
									StopPlugin(pluginInfo.intentName);
								}
							}
							break;
					}
				}

				if (canUsePlugin)
				{
					// LoadPlugin connects right away when the plugin is installed. Otherwise it
					// only offers the download and returns, and result is still true.
					LoadPlugin(pluginInfo.intentName, pluginInfo.fileName); // синхронная загрузка плагина
					result = true;
				}

			}
			return result;
		}

		// Used when no plugin applies. It creates the device class that matches the lowercase
		// manufacturer and model, and for many models also hides the bottom panel. Unmatched
		// combinations leave CommonDevice.Current null, and AfterInitHardwareInt then picks a
		// fallback.
		private void InitKnownHardwareInt()
		{
			if (!InitPluginIfAvailable())
			{
				string manufacturer = Android.OS.Build.Manufacturer.ToLower();
				string productmodel = Android.OS.Build.Model.ToLower();

				if (manufacturer == null)
					return;

				switch (manufacturer)
				{
					#region newland

					case "newland":
						if (productmodel == "nquire 300")
						{
							CommonDevice.Current = new Nq300MobileComputer(Alnotor.Common.Context);
						}
						break;

					case "bluebird":
						if (productmodel == "ef400")
						{
							CommonDevice.Current = new EF400MobileComputer(Alnotor.Common.Context);
						}
						break;

					case "sinovoip":
						if (productmodel == "checkway-id1101")
						{
							CommonDevice.Current = new CheckWayID1101MobileComputer(ApplicationContext);
						}
						break;

					case "poslab":
						if (productmodel == "pchk-z83")
						{
							CommonDevice.Current = new Z83MobileComputer();
						}
						break;

					case "rockchip":
						if (productmodel.StartsWith("ck100"))
						{
							CommonDevice.Current = new Alnotor.Compact.Core.Bluebird.CK100MobileComputer();
						}
						else if (productmodel.StartsWith("nq1000"))
						{
							CommonDevice.Current = new Alnotor.Compact.Core.Newland.NQ1000MobileComputer();
						}
						break;

					#endregion
					#region m3mobile

					case "m3mobile":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "m3ul20x":
								case "m3ul20w":
								case "m3ul20f":
								case "m3sm15w":
								case "m3sm15n":
								case "m3sm15x":
								case "sl10":
								case "sl10-n":
								case "sl10-w":
								case "sl10k-n":
								case "sl10k-w":
									CommonDevice.Current = new M3MobileComputer(ApplicationContext);
									break;
							}
						}
						break;

					#endregion

					case "vanstone":
						if (productmodel == "a90")
						{
							CommonDevice.Current = new Alnotor.Compact.Core.Aisino.AisinoMobileComputer();
						}
						break;

					case "atol":
						if (productmodel == "atol smart.lite")
						{
							CommonDevice.Current = new Alnotor.Compact.Core.CubotT100.CubotT100MobileComputer(ApplicationContext);
							MainApp.ShowBottomPanel = false;
						}
						break;

					case "hytera":
						if (productmodel == "ptc760")
						{
							CommonDevice.Current = new HyteraMobileComputer();
						}
						break;

					#region zdmid
					case "zdmid":
						if (productmodel == "nquire1000")
						{
							CommonDevice.Current = new Alnotor.Compact.Core.Newland.NQ1000MobileComputer();
						}
						break;
					#endregion
					#region chainway

					case "chainway":
					case "sim":
					case "wtk":
					case "handheld":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "c71":
									CommonDevice.Current = new ChainwayC71MobileComputer(ApplicationContext);
									break;
								case "c72":
								case "c72e":
								case "c70":
								case "c76":
									CommonDevice.Current = new ChainwayC72MobileComputer(ApplicationContext);
									break;
								case "c6000":
									CommonDevice.Current = new ChainwayC6000MobileComputer(ApplicationContext);
									break;
								case "c4000":
									CommonDevice.Current = new ChainwayMobileComputer(ApplicationContext);
									break;
								case "c4050-q4":
								case "c4050":
									CommonDevice.Current = new ChainwayC4050MobileComputer(ApplicationContext);
									break;
							}
						}
						break;

					#endregion

					case "cipherlab":
					case "mobiwire":
					case "coship":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "9700a":
									CommonDevice.Current = new CipherLab9700MobileComputer(ApplicationContext);
									break;
								case "rk25":
								case "rk25wo":
								case "rk95":
									CommonDevice.Current = new CipherLabRK25MobileComputer(ApplicationContext);
									MainApp.ShowBottomPanel = false;
									break;
								case "cipherlab rs30":
								case "mercury":
								case "rs50":
									CommonDevice.Current = new CipherLabRS50MobileComputer(ApplicationContext);
									MainApp.ShowBottomPanel = false;
									break;
							}
						}
						break;

					#region zebra
					case "zebra technologies":
						{
							if (productmodel != null)
							{
								switch (productmodel)
								{
									case "mc36":
										CommonDevice.Current = new ZebraMC36MobileComputer(ApplicationContext);
										MainApp.ShowBottomPanel = false;
										break;
									case "mc33":
										CommonDevice.Current = new MC33MobileComputer(ApplicationContext);
										MainApp.ShowBottomPanel = false;
										break;
									case "tc20":
										CommonDevice.Current = new TC20MobileComputer(ApplicationContext);
										break;
									case "tc25":
										CommonDevice.Current = new TC25MobileComputer(ApplicationContext);
										break;
									case "tc55":
										CommonDevice.Current = new TC55MobileComputer(ApplicationContext);
										CheckTC55IncompatibleFirmware(BuildVersionCodes.Kitkat, "4.4.X.");
										break;
									case "tc51":
										CommonDevice.Current = new TC56MobileComputer(ApplicationContext);
										CheckTC55IncompatibleFirmware(BuildVersionCodes.Kitkat, "4.4.X.");
										break;
									case "tc56":
										CommonDevice.Current = new TC56MobileComputer(ApplicationContext);
										CheckTC55IncompatibleFirmware(BuildVersionCodes.Kitkat, "4.4.X.");
										break;
									case "tc8000":
										CommonDevice.Current = new TC8000MobileComputer(ApplicationContext);
										MainApp.ShowBottomPanel = false;
										break;
									case "tc75":
										CommonDevice.Current = new TC75MobileComputer(ApplicationContext);
										break;
									case "ec30":
										CommonDevice.Current = new EC30MobileComputer(ApplicationContext);
										break;
									case "mc93":
										CommonDevice.Current = new MC93MobileComputer(ApplicationContext);
										break;
									// Any other model of this manufacturer gets the generic class
									// of the same family.
									default:
										CommonDevice.Current = new ZebraMobileComputer(ApplicationContext);
										break;
								}
							}
							else
								CommonDevice.Current = new ZebraMobileComputer(ApplicationContext);
						}
						break;
					#endregion

					#region motorola

					case "motorola solutions":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "mc40n0":
								case "tc55":
								case "et1":
									CommonDevice.Current = new MotorolaMobileComputer();
									break;
								case "mc32n0":
									MainApp.ShowBottomPanel = false;

									// The exact Jelly Bean version gets the older class. Other
									// versions hide the soft keyboard on the UI thread and pass
									// this activity to the model-specific class.
									if (Build.VERSION.SdkInt == BuildVersionCodes.JellyBean)
									{
										CommonDevice.Current = new MotorolaMobileComputer();
									}
									else
									{
										FormStack.Invoke(() =>
										{
											Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
										});

										CommonDevice.Current = new MC32N0MobileComputer(this);
									}
									break;
							}
						}
						break;

					#endregion

					#region HoneyWell
					case "foxconn":
					case "foxconn international holdings limited":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "cn51 nn0":
								case "d75e":
									CommonDevice.Current = new HoneywellEDA50MobileComputer(ApplicationContext, false);
									MainApp.ShowBottomPanel = false;
									break;
								case "dolphin 70e black":
									CommonDevice.Current = new HoneywellMobileComputer();
									MainApp.ShowBottomPanel = false;
									break;
							}
						}
						break;

					case "honeywell":
					case "universal global scientific industrial co., ltd.":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "eda60":
								case "eda70":
								case "eda50":
								case "eda51":
								case "scanpal eda50":
									CommonDevice.Current = new HoneywellEDA50MobileComputer(ApplicationContext, false);
									MainApp.ShowBottomPanel = false;
									break;

								case "eda50k":
								case "eda60k":
								case "eda61k":
								case "cx75 bn0":
								case "cx75 an0":
								case "cx75 ac0":
								case "cn80":
								case "ck65":
									CommonDevice.Current = new HoneywellEDA50MobileComputer(ApplicationContext, true);
									MainApp.ShowBottomPanel = false;
									break;
							}
						}
						break;
					#endregion

					#region Pitech

					case "pitech":
						if (productmodel != null && productmodel == "lpt82")
						{
							CommonDevice.Current = new PiTECHMobileComputer();
							MainApp.ShowBottomPanel = false;
						}
						break;
					#endregion

					#region Alps

					case "alps":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "ww808_emmc":
									CommonDevice.Current = new AlpsMobileComputer();
									MainApp.ShowBottomPanel = false;
									break;

								case "magcomm82_slt_cb_kk":
									CommonDevice.Current = new PiTECHMobileComputer();
									MainApp.ShowBottomPanel = false;
									break;

								case "pda":
									CommonDevice.Current = new Alnotor.Compact.Hardware.CSI.CSIMobileOneComputer(ApplicationContext);
									break;
							}
						}
						break;
					#endregion

					#region Mobilebase

					case "daishin":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "ds9":
									CommonDevice.Current = new MobileBaseDS9MobileComputer(ApplicationContext);
									MainApp.ShowBottomPanel = false;
									break;
								case "ds2":
									CommonDevice.Current = new MobileBaseDS9MobileComputer(ApplicationContext, false);
									break;

								case "ds5_ax":
								case "ds5ax":
									CommonDevice.Current = new MobileBaseDS5MobileComputer(ApplicationContext);
									MainApp.ShowBottomPanel = false;
									break;
							}
						}
						break;
					#endregion

					#region Urovo

					case "unknown":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "ks8223":
									CommonDevice.Current = new AzurPosMobileComputer();
									break;
								case "v5000s":
								case "i6200s":
								case "sq41":
								case "sq42":
								case "sq43":
								case "sq44":
								case "sq50":
								case "sq51":
								case "sq60":
									CommonDevice.Current = new UrovoMobileComputer();
									MainApp.ShowBottomPanel = false;
									break;
								case "i6200 series":
									CommonDevice.Current = new UrovoMobileComputer();
									break;
							}
						}
						break;

					case "urovo":
						CommonDevice.Current = new UrovoMobileComputer();
						break;

					case "ubx":
						if (productmodel == "i9000s")
						{
							CommonDevice.Current = new Urovo9000MobileComputer();
						}
						else
						{
							switch (productmodel)
							{
								case "sq46":
								case "u2":
									CommonDevice.Current = new UrovoUBXSQ46MobileComputer();
									break;
								case "sq31q":
									CommonDevice.Current = new UrovoV5100MobileComputer(ApplicationContext);
									break;
								default:
									CommonDevice.Current = new UrovoMobileComputer();
									break;
							}
						}
						break;

					case "qualcomm":
						if (productmodel.ToLower().StartsWith("i6"))
						{
							CommonDevice.Current = new UrovoMobileComputer();
						}
						break;

					#endregion

					#region ATOL

					case "allwinner":
						{
							// Compares the raw model ignoring case, which gives the same result as
							// the lowercase productmodel used elsewhere.
							if ("quad-core a64 p3".Equals(Android.OS.Build.Model, StringComparison.OrdinalIgnoreCase))
							{
								CommonDevice.Current = new AtolKioskMobileComputer(ApplicationContext);
							}
							else if (productmodel.Equals("xq-840") || productmodel.Equals("xq-84x"))
							{
								CommonDevice.Current = new Alnotor.Compact.Core.BixolonXQ840.BixolonXQ840MobileComputer(ApplicationContext, ApplicationContext.MainLooper);
							}
						}
						break;
						#endregion

				}
			}
		}

		// Returns the service intent name and APK file name of the scanner plugin for this
		// manufacturer and model, or two empty strings when none applies. Some cases also depend
		// on firmware, and the firmware checks store the warning message as a side effect.
		public override (string intentName, string fileName) GetMobileComputerPluginInfoIfAvailable()
		{
			string manufacturer = Android.OS.Build.Manufacturer.ToLower();
			string productmodel = Android.OS.Build.Model.ToLower();

			string intentName = string.Empty;
			string fileName = string.Empty;

			if (manufacturer != null)
			{
				switch (manufacturer)
				{
					case "atol":
						if (productmodel != null && productmodel == "smart.pro")
						{
							intentName = "alnotor.com.plugin.AtolSmartProbarcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.AtolSmartPro.apk";
						}
						break;

					case "casio computer co., ltd.":
						if (productmodel != null && productmodel == "it-g400")
						{
							intentName = "alnotor.com.plugin.casioitg400barcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Casio.apk";
						}
						break;

					case "alps":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "atol smart.pro":
									intentName = "alnotor.com.plugin.AtolSmartProbarcodescanner";
									fileName = "com.alnotor.android.MobileSMARTS.v3.AtolSmartPro.apk";
									break;
								case "simphone":
									intentName = "alnotor.com.plugin.newlandn2sbarcodescanner";
									fileName = "com.alnotor.android.MobileSMARTS.v3.Newland.apk";
									break;
								case "n5s":
									intentName = "alnotor.com.plugin.newlandn5sbarcodescanner";
									fileName = "com.alnotor.android.MobileSMARTS.v3.NewlandN5S.apk";
									break;
								case "thimfone":
								case "n7000-ce":
									intentName = "alnotor.com.plugin.newlandn5000barcodescanner";
									fileName = "com.alnotor.android.MobileSMARTS.v3.N5000.apk";
									break;
								case "n7000r":
									intentName = "alnotor.com.plugin.newlandn7000rbarcodescanner";
									fileName = "com.alnotor.android.MobileSMARTS.v3.NewlandN7000R.apk";
									break;
							}
						}
						break;

					case "newland":
					case "droi":
						if (productmodel != null && (productmodel == "nls-mt65w" || productmodel == "nls-mt66" || productmodel == "nls-mt90"))
						{
							intentName = "alnotor.com.plugin.newlandnlsmt65barcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.NLSMT65W.apk";
						}
						break;

					case "jb":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "ht380k":
									{
										// Reads a system property through reflection on the hidden
										// SystemProperties.get method. A version containing "SOFT"
										// selects one plugin, and any other value selects the
										// other.
										var getMethod = Java.Lang.Class.ForName("android.os.SystemProperties")
											.GetDeclaredMethod("get", Java.Lang.Class.FromType(typeof(Java.Lang.String)));
										var version = getMethod.Invoke(null, new Java.Lang.String("ro.jiebao.version")).ToString();

										if (version.Contains("SOFT"))
										{
											intentName = "com.alnotor.barcoding.DT92BarcodeService";
											fileName = "com.alnotor.android.MobileSMARTS.v3.DT92.apk";
										}
										else
										{
											intentName = "alnotor.com.plugin.dt92_3680BarcodeService";
											fileName = "com.alnotor.android.MobileSMARTS.v3.DT_92_3680.apk";
										}
									}
									break;
								case "jb-ht380d":
									intentName = "alnotor.com.plugin.dt94";
									fileName = "com.alnotor.android.MobileSMARTS.v3.dt94.apk";
									break;
							}
						}
						break;

					case "bbpos":
						if (productmodel != null && productmodel == "bbpos_wsc10")
						{
							// This case sets only an intent name and no file, so the plugin cannot
							// be downloaded. InitPluginIfAvailable connects it directly.
							intentName = "alnotor.com.plugin.bbposwsc10barcodescanner";
						}
						break;

					case "seuic":
					case "autoid":
						if (productmodel != null && (productmodel == "pdt-60p" || productmodel == "pdt-90p" || productmodel == "pdt-90f" || productmodel == "pdt-d3p" || productmodel == "autoid q7")
							&& !CheckTC55IncompatibleFirmware(BuildVersionCodes.LollipopMr1, "5.1.1."))
						{
							intentName = "alnotor.com.plugin.seuicpdtbarcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Seuic.apk";
						}
						break;

					case "i9":
						if (productmodel != null && productmodel == "i9")
						{
							intentName = "alnotor.com.plugin.dt990barcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.DT99.apk";
						}
						break;

					case "unknown":
						if (productmodel != null && (productmodel == "pdt-60p" || productmodel == "pdt-90p")
							&& !CheckTC55IncompatibleFirmware(BuildVersionCodes.LollipopMr1, "5.1.1."))
						{
							intentName = "alnotor.com.plugin.seuicpdtbarcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Seuic.apk";
						}
						break;

					case "zdj":
						if (productmodel.StartsWith("ea360"))
						{
							intentName = "alnotor.com.plugin.unitechea360barcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Unitechea360.apk";
						}
						break;

					case "ubx":
						if (productmodel.StartsWith("ea600"))
						{
							intentName = "alnotor.com.plugin.unitechea600barcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Unitechea600.apk";
						}
						break;

					case "portable innovation technology":
						if (productmodel == "st93")
						{
							intentName = "alnotor.com.plugin.TouchDroidbarcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.TouchDroid.apk";
						}
						break;

					case "pointmobile":
					case "point mobile co., ltd.":
						if (productmodel != null && (productmodel == "pm80" || productmodel == "pm66" || productmodel == "pm550"))
						{
							intentName = "alnotor.com.plugin.PointMobilebarcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.PointMobile.apk";
						}
						break;

					case "basewin":
					case "odm":
						if (productmodel.StartsWith("c6000") || productmodel.StartsWith("c5000"))
						{
							intentName = "alnotor.com.plugin.globalposbarcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.GlobalPos.apk";
						}
						break;

					case "bitatek":
						if (productmodel != null && (productmodel == "it4301" || productmodel == "et5001"))
						{
							intentName = "alnotor.com.plugin.bitatekfreyscanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Bitatek.apk";
						}
						break;

					case "supoin":
					case "csi":
						if (productmodel != null && (productmodel == "mcs63" || productmodel == "sht3x-4g" || productmodel == "sht"))
						{
							intentName = "alnotor.com.plugin.supoins63barcodescanner";
							fileName = "com.alnotor.android.MobileSMARTS.v3.Supoin.apk";
						}
						break;

					case "sunmi":
						if (productmodel != null && (productmodel == "l2k" || productmodel == "l2"))
						{
							intentName = "alnotor.com.plugin.Sunmel2barcodescanner";
							fileName = "com.alnotor.MobileSMARTS.SunmeL2.apk";
						}
						break;

					// Every model of this manufacturer gets the plugin.
					case "datalogic":
						intentName = "alnotor.com.plugin.datalogicscanner";
						fileName = "com.alnotor.android.MobileSMARTS.v3.Datalogic.apk";
						break;
				}
			}

			return (intentName, fileName);
		}

		// Stops every installed service that answers intentName. The service's package is combined
		// with intentName as the class name. Failures for a single service are ignored.
		public void StopPlugin(string intentName)
		{
			var packageManager = Common.Context.PackageManager;
			var intent = new Intent(intentName);
			var services = packageManager.QueryIntentServices(intent, PackageInfoFlags.Services);
			if (services.Count > 0)
			{
				foreach (var service in services)
				{
					try
					{
						var component = new ComponentName(service.ServiceInfo.PackageName, intentName);
						var stopIntent = new Intent();
						stopIntent.SetComponent(component);
						this.StopService(stopIntent);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		// Fallback chain for the device: first a plugin found by a general intent, then the
		// generic Android device. Afterwards it waits for a plugin to connect, registers the
		// device id and copies the device's preferences, such as arrow keys, custom Enter and
		// Escape key codes and bottom-panel hiding, into the global options.
		private void AfterInitHardwareInt()
		{
			if (CommonDevice.Current == null)
			{
				CommonDevice.Current = PluginBarcodeMobileComputer.ConnectPluginMobileComputerByIntent("com.alnotor.intent.barcodeSdkDevicePlugin"); // Ищем плагин AndroidAutoBarcodeScanner Firmware
				if (CommonDevice.Current == null)
				{
					CommonDevice.Current = AndroidMobileComputer.CreateAndroidMobile();
				}
			}

			// если плагин присутствует, но пока не подключен к сканеру - ожидаем 10 секунд (100 мс на итерацию)
			WaitUntilPluginScannerConnected(CommonDevice.Current);

			MainApp.RegisterDeviceId();

			var cd = CommonDevice.Current;
			if (cd != null)
			{
				Alnotor.Common.IsArrows = cd.HasArrows;

				if (cd.CustomEnterKeyCode != null)
				{
					// For example, a device that reports its own Enter key code replaces
					// FormOptions.EnterKey, so form navigation reacts to that key.
					FormOptions.EnterKey = (Keycode)cd.CustomEnterKeyCode;
				}

				if (cd.CustomEscapeKeyCode != null)
				{
					FormOptions.EscapeKey = (Keycode)cd.CustomEscapeKeyCode;
				}

				if (cd.PreferredBottomPanelHidden != null)
				{
					MainApp.ShowBottomPanel = !(bool)cd.PreferredBottomPanelHidden;
				}
			}
		}

		// Known-hardware detection runs first. The rest of the setup is skipped only when a plugin
		// download is pending and no device exists yet, because LoadPlugin's dialog callbacks
		// finish the setup then.
		private void InitHardware()
		{
			var manufacturer = Android.OS.Build.Manufacturer.ToLower();
			var model = Android.OS.Build.Model.ToLower();

			Alnotor.Log.Write("Manufacturer: " + manufacturer + " Model: " + model);

			InitKnownHardwareInt();

			// device already initilized somewhere
			if (CommonDevice.Current != null || !_loadPluginRequested)
				AfterInitHardwareInt();

		}

		// An installed plugin is connected right away. Otherwise the flag is set and, on a pool
		// thread, a download offer is shown over the splash screen. Whatever the answer or the
		// download result, AfterInitHardwareInt and AfterInitHardwareThread run afterwards, so
		// startup always continues.
		private void LoadPlugin(string intentName, string fileName)
		{
			if (PluginManagerBase.FindPlugins(intentName))
			{
				CommonDevice.Current = PluginBarcodeMobileComputer.ConnectPluginMobileComputer(intentName);
			}
			else
			{
				_loadPluginRequested = true;

				ThreadPool.QueueUserWorkItem((o) =>
				{
					// The dialog needs the splash activity as its owner, so this thread waits
					// until the splash exists.
					Android.Support.V7.App.AppCompatActivity splashInstance = Splash.WaitForInstance();

					MessageBox.Show(splashInstance, string.Format(LR.Get("Для правильной работы оборудования требуется скачать плагин {0}"), fileName)
						+ "\r\n" + LR.Get("После установки приложение требуется запустить заново. " +
						"В случае отказа работа некоторых функций будет ограничена.")
						+ "\r\n" + LR.Get("Скачать?"),
						LR.Get("Скачивание плагина"), MessageBoxButtons.YesNo, bres =>
						{
							if (bres)
							{
								ThreadPool.QueueUserWorkItem((o1) =>
								{
									if (!(PluginManagerBase.DeployFromUrl(fileName, splashInstance)))
									{
										MessageBox.Show(LR.Get("Скачивание плагина не завершено. Некоторые функции устройства могут работать некорректно."), LR.Get("Скачивание плагина"));
									}

									AfterInitHardwareInt();
									AfterInitHardwareThread();
								});
							}
							else
							{
								AfterInitHardwareInt();
								AfterInitHardwareThread();
							}
						});
				});
			}
		}

		// Computes the default font sizes and stores them as the style's Default fonts, with the
		// large font bold. The order is a screen-size baseline, then the device's preferred sizes,
		// and only without those a per-model table. Some table entries replace all sizes, others
		// shift the baseline.
		private void InitDefaultFonts()
		{
			var screensize = GetScreenSize();

			float nList = 0;
			float nNormalSmall = 0;
			float nNormal = 0;
			float nLarge = 0;

			string manufacturer = Build.Manufacturer.ToLower();
			string productmodel = Build.Model.ToLower();

			// good size for 5-7 inch displays
			if (screensize >= 6)
			{
				// Screens of size 6 or more start at 11, 12, 13 and 15 for list, small normal,
				// normal and large. Smaller screens start at 7.2, 7.2, 8 and 11.
				nList = nList == 0 ? 11 : nList;
				nNormalSmall = nNormalSmall == 0 ? 12 : nNormalSmall;
				nNormal = nNormal == 0 ? 13 : nNormal;
				nLarge = nLarge == 0 ? 15 : nLarge;
			}
			else
			{
				nList = nList == 0 ? 7.2f : nList;
				nNormalSmall = nNormalSmall == 0 ? 7.2f : nNormalSmall;
				nNormal = nNormal == 0 ? 8 : nNormal;
				nLarge = nLarge == 0 ? 11 : nLarge;
			}

			var applyConfigFontSize = true;

			// Device sizes fill list, small normal, normal and large in that order. For example,
			// an array of two values replaces only list and small normal, and the baseline stays
			// for the other two.
			if ((CommonDevice.Current != null) && (CommonDevice.Current.PreferredFontSizes != null) && (CommonDevice.Current.PreferredFontSizes.Length > 0))
			{
				var deviceFontSizes = CommonDevice.Current.PreferredFontSizes;

				if (deviceFontSizes != null && deviceFontSizes.Length > 0)
				{
					applyConfigFontSize = false;
					nList = deviceFontSizes[0];
					if (deviceFontSizes.Length > 1)
					{
						nNormalSmall = deviceFontSizes[1];
						if (deviceFontSizes.Length > 2)
						{
							nNormal = deviceFontSizes[2];
							if (deviceFontSizes.Length > 3)
							{
								nLarge = deviceFontSizes[3];
							}
						}
					}
				}
			}

			// The model table applies only when the device gave no sizes of its own.
			if (applyConfigFontSize && manufacturer != null)
			{
				switch (manufacturer)
				{
					case "zte":
						nList = 14;
						nNormalSmall = 14;
						nNormal = 16;
						nLarge = 18;
						break;

					case "m3mobile":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "m3ul20x":
								case "m3ul20w":
								case "m3ul20f":
									nList = 9.5f;
									nNormalSmall = 11.5f;
									nNormal = 11.5f;
									nLarge = 11.5f;
									break;
								case "m3sm15w":
								case "m3sm15n":
								case "m3sm15x":
									nList = 14;
									nNormalSmall = 15;
									nNormal = 18;
									nLarge = 18;
									break;
								case "sl10k-w":
									nList = 12;
									nNormalSmall = 12;
									nNormal = 14;
									nLarge = 14;
									break;
							}
						}
						break;

					case "vanstone":
						if (productmodel != null && productmodel == "a90")
						{
							nList = 12;
							nNormalSmall = 14;
							nNormal = 16;
							nLarge = 16;
						}
						break;

					case "qualcomm":
						if (productmodel != null && productmodel == "i6310c")
						{
							nList = 14;
							nNormalSmall = 14;
							nNormal = 16;
							nLarge = 18;
						}
						break;

					case "bitatek":
						if (productmodel != null && productmodel == "et5001")
						{
							nList = 17;
							nNormalSmall = 17;
							nNormal = 18;
							nLarge = 20;
						}
						break;

					case "casio computer co., ltd.":
						if (productmodel != null && productmodel == "it-g400")
						{
							nList = 14;
							nNormalSmall = 14;
							nNormal = 17;
							nLarge = 16;
						}
						break;

					case "motorola solutions":
						if (productmodel != null && productmodel == "mc32n0")
						{
							nNormalSmall = 8;
							nNormal = 9;
							nLarge = 10;
							nList = 8;
						}
						break;

					case "autoid":
						if (productmodel != null && (productmodel == "pdt-60p" || productmodel == "pdt-90p"))
						{
							nList = nNormalSmall = 9;
							nNormal = 10;
							nLarge = 12;
						}
						break;

					case "zebra technologies":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "mc92n0":
									nList = 10;
									nNormalSmall = 10;
									nNormal = 11;
									nLarge = 12;
									break;
								case "mc33":
									nList = 12;
									nNormalSmall = 12;
									nNormal = 13;
									nLarge = 14;
									break;
							}
						}
						break;

					case "samsung":
						if (productmodel != null && productmodel == "sm-t360")
						{
							nNormalSmall = 14;
							nNormal = 15;
							nLarge = 17;
						}
						break;

					case "pitech":
						if (productmodel != null && productmodel == "lpt82")
						{
							nList = 7;
							nNormalSmall = 7;
							nNormal = 8;
							nLarge = 10;
						}
						break;

					case "alps":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "fars82_wet_v113_jb5":
								case "ww808_emmc":
									nNormalSmall = nList = 7;
									nNormal = 8;
									nLarge = 10;
									break;
								case "magcomm82_slt_cb_kk":
									nList = 7;
									nNormalSmall = 7;
									nNormal = 8;
									nLarge = 10;
									break;
							}
						}
						break;

					case "daishin":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "ds2":
									nList = 17;
									nNormalSmall = 17;
									nNormal = 19;
									nLarge = 19;
									break;
								case "ds5ax":
									// Below Android P this model keeps the baseline. From P on
									// each size is reduced, for example 11, 12, 13 and 15 become
									// 9, 10, 11 and 12.
									if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.P)
										break;

									nList = nList - 2;
									nNormalSmall = nNormalSmall - 2;
									nNormal = nNormal - 2;
									nLarge = nLarge - 3;
									break;
							}
						}
						break;

					case "unknown":
						{
							if (productmodel != null)
							{
								switch (productmodel)
								{
									case "ks8223":
										nList = 14;
										nNormalSmall = 14;
										nNormal = 16;
										nLarge = 16;
										break;
									case "i6200s":
									case "sq41":
									case "sq42":
									case "sq43":
									case "sq44":
									case "sq50":
									case "sq51":
									case "sq60":
									case "i6200 series":
										nList = 10;
										nNormalSmall = 10;
										nNormal = 12;
										nLarge = 13;
										break;
								}
							}
						}
						break;

					case "urovo":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "v5000s":
									nList = 10;
									nNormalSmall = 10;
									nNormal = 11;
									nLarge = 12;
									break;
								case "sq39q":
									nList = 6;
									nNormalSmall = 6;
									nNormal = 7;
									nLarge = 8;
									break;
								case "i6300":
									nList = 14;
									nNormalSmall = 14;
									nNormal = 16;
									nLarge = 18;
									break;
								case "i6200a":
									nList = 10;
									nNormalSmall = 10;
									nNormal = 11;
									nLarge = 12;
									break;
							}
						}
						break;

					case "ubx":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "i6200s":
									nList = 10;
									nNormalSmall = 10;
									nNormal = 11;
									nLarge = 12;
									break;
								case "dt30":
									nList = 7;
									nNormalSmall = 7;
									nNormal = 8;
									nLarge = 7;
									break;
							}
						}
						break;

					case "honeywell":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "eda70":
								case "eda50":
								case "scanpal eda50":
									nList = 12;
									nNormalSmall = 12;
									nNormal = 13;
									nLarge = 16;
									break;
								case "eda50k":
									nList = 8;
									nNormalSmall = 8;
									nNormal = 9;
									nLarge = 12;
									break;
								case "cn80":
									nList = 6;
									nNormalSmall = 7;
									nNormal = 8;
									nLarge = 7;
									break;
								case "ck65":
									nList = 5.2f;
									nNormalSmall = 5.2f;
									nNormal = 6;
									nLarge = 9;
									break;

							}
						}
						break;
					case "cipherlab":
						if (productmodel != null)
						{
							switch (productmodel)
							{
								case "9700a":
									nList = 9;
									nNormalSmall = 9;
									nNormal = 10;
									nLarge = 13;
									break;
								case "rk95":
									// A relative shift: on a small screen the baseline 7.2, 7.2, 8
									// and 11 becomes 5.2, 5.2, 6 and 8.
									nList = nList - 2;
									nNormalSmall = nNormalSmall - 2;
									nNormal = nNormal - 2;
									nLarge = nLarge - 3;
									break;
								case "rk25":
									if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.P)
										break;

									nList = nList - 2;
									nNormalSmall = nNormalSmall - 2;
									nNormal = nNormal - 2;
									nLarge = nLarge - 3;
									break;
							}
						}

						break;

					case "basewin":
						if (productmodel.StartsWith("c6000"))
						{
							// Both prefix checks add 4 to every size, for example 11, 12, 13 and
							// 15 become 15, 16, 17 and 19.
							nList += 4;
							nNormalSmall += 4;
							nNormal += 4;
							nLarge += 4;
						}

						if (productmodel.StartsWith("c5000"))
						{
							nList += 4;
							nNormalSmall += 4;
							nNormal += 4;
							nLarge += 4;
						}

						break;

					case "rockchip":
						if (productmodel.StartsWith("nq1000"))
						{
							nList -= 3;
							nNormalSmall -= 3;
							nNormal -= 3;
							nLarge -= 3;
						}
						break;
				}
			}

			// nNormalSmall becomes the normal font and nNormal the bigger font. ResetFonts reads
			// these Default fonts back as its starting point.
			FormStyle.CurrentStyle.DefaultListFont = new Alnotor.CompactForms.Font(FontName, nList, TypefaceStyle.Normal);
			FormStyle.CurrentStyle.DefaultNormalFont = new Alnotor.CompactForms.Font(FontName, nNormalSmall, TypefaceStyle.Normal);
			FormStyle.CurrentStyle.DefaultBiggerFont = new Alnotor.CompactForms.Font(FontName, nNormal, TypefaceStyle.Normal);
			FormStyle.CurrentStyle.DefaultLargeFont = new Alnotor.CompactForms.Font(FontName, nLarge, TypefaceStyle.Bold);
		}

		// After the base reset, it starts from the Default fonts and, unless defaults is true,
		// replaces each size that has a non-zero saved preference. For example, a saved "normal"
		// of 14 with the rest unset changes only the bigger font to 14.
		public override void ResetFonts(bool defaults = false)
		{
			base.ResetFonts(defaults);

			float nList = FormStyle.CurrentStyle.DefaultListFont.Size;
			float nNormalSmall = FormStyle.CurrentStyle.DefaultNormalFont.Size;
			float nNormal = FormStyle.CurrentStyle.DefaultBiggerFont.Size;
			float nLarge = FormStyle.CurrentStyle.DefaultLargeFont.Size;

			if (!defaults)
			{
				float nListConfig, nNormalSmallConfig, nNormalConfig, nLargeConfig;

				SetFontSizesFromConfiguration(out nListConfig, out nNormalSmallConfig, out nNormalConfig, out nLargeConfig);

				if (nListConfig != 0)
				{
					nList = nListConfig;
				}
				if (nNormalSmallConfig != 0)
				{
					nNormalSmall = nNormalSmallConfig;
				}
				if (nNormalConfig != 0)
				{
					nNormal = nNormalConfig;
				}
				if (nLargeConfig != 0)
				{
					nLarge = nLargeConfig;
				}

			}

			FormStyle.CurrentStyle.ListFont = new Alnotor.CompactForms.Font(FontName, nList, TypefaceStyle.Normal);
			FormStyle.CurrentStyle.NormalFont = new Alnotor.CompactForms.Font(FontName, nNormalSmall, TypefaceStyle.Normal);
			FormStyle.CurrentStyle.BiggerFont = new Alnotor.CompactForms.Font(FontName, nNormal, TypefaceStyle.Normal);
			FormStyle.CurrentStyle.LargeFont = new Alnotor.CompactForms.Font(FontName, nLarge, TypefaceStyle.Bold);
		}

		// Reuses the current device when it is already the generic Android type. Otherwise it
		// creates a new generic one without assigning it to CommonDevice.Current.
		public override object CreateDefaultMobileComputer()
		{
			if ((CommonDevice.Current != null) && (CommonDevice.Current is AndroidMobileComputer))
			{
				return CommonDevice.Current;
			}

			return AndroidMobileComputer.CreateAndroidMobile();
		}

		// The hardware keyboard is turned on for two specific models only, one of them excluding
		// the Jelly Bean version. Every other device passes false, so the flag is also turned off.
		private void SetHardKeyboard()
		{
			bool hardKeyboard = false;

			string manufacturer = Build.Manufacturer.ToLower();
			string productmodel = Build.Model.ToLower();

			if (manufacturer != null)
				switch (manufacturer)
				{
					case "motorola solutions":

						if ((productmodel != null)
							&& (productmodel == "mc32n0")
							&& (Build.VERSION.SdkInt != BuildVersionCodes.JellyBean))
						{
							hardKeyboard = true;
						}
						break;

					case "alps":
						if ((productmodel != null)
							&& (productmodel == "ww808_emmc"))
						{
							hardKeyboard = true;
						}
						break;
				}

			SetHardKeyboard(hardKeyboard);
		}

		// Uses reflection on the status bar service: it takes the first declared method named
		// "getService", makes it accessible and calls it without arguments, then calls
		// "setHardKeyboardEnabled" on the result when that method exists. Any failure is logged
		// and has no other effect.
		private void SetHardKeyboard(bool fEnable)
		{
			try
			{
				Java.Lang.Object statusBarService = this.GetSystemService(Context.StatusBarService);
				if (statusBarService != null)
				{
					if (statusBarService.Class != null)
					{
						var getServiceMethod = statusBarService.Class.GetDeclaredMethods().Where(method1 => method1.Name == "getService").FirstOrDefault();
						// IN REALITY THERE ARE LOTS OF "getService" methods with various parameters.... for quick'n'dirty purposes we'll use the only one with no parameters
						if (getServiceMethod != null)
						{
							getServiceMethod.Accessible =true;
							Java.Lang.Object statusBar = getServiceMethod.Invoke(statusBarService);
							if (statusBar != null)
							{
								if (statusBar.Class!=null)
								{
									Java.Lang.Boolean hardKeyboardEnabled = new Java.Lang.Boolean(fEnable);
									statusBar.Class.GetMethods().Where(method2 => method2.Name == "setHardKeyboardEnabled")
										.FirstOrDefault()?.Invoke(statusBar, hardKeyboardEnabled);
								}
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Write("SetHardKeyboard", ex);
			}
		}
	}
}
