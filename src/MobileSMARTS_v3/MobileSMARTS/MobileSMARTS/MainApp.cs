/*
 * Holds process-wide application state and the start-up, app-selection and shutdown steps.
 * StartupInitializeFirst must run first, because it sets the context and loads the settings file
 * that ApplicationId reads and writes. SelectApp loads a configuration folder, fetching the
 * configuration file from the server when absent, and reports success through its callback.
 * DeinitializeAllDataAndServices clears what app selection and login set.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Alnotor.CompactForms;
using Alnotor.CompactForms.CrashDetect;
using Alnotor.Infrastructure;
using Alnotor.Warehouse.Compact.Config;

namespace Alnotor.Warehouse.Compact
{
	/// <summary>
	/// Dispose only marks the panel disconnected; IsDebug treats any assigned instance as debug
	/// mode, connected or not.
	/// </summary>
	public class DebugPanel : IDisposable
	{
		public bool IsPanelConnected { get; set; }

		public void Dispose()
		{
			IsPanelConnected = false;
		}
	}

	public static class MainApp
	{
		static Warehouse _currentWarehouse;

		public static Context Context { get; set; }
		public static ClientConfiguration Configuration { get; private set; }
		public static AppInstanceInfo CurrentApp { get; set; }
		public static User CurrentUser { get; set; }
		public static bool ChangeAppFlag { get; set; }
		public static bool IsIntentWithDocument { get; set; }
		public static bool ShowBottomPanel { get; set; } = true;
		public static DebugPanel Debugger { get; set; }

		public static bool IsDebug
		{
			get { return Debugger != null; }
		}

		public static Version ProgramVersion
		{
			get { return typeof(MainApp).Assembly.GetName().Version; }
		}

		public static string LaunchDirectory
		{
			get { return PathConfiguration.MainPath; }
		}

		public static string ApplicationId
		{
			get { return Configuration["app"]["ApplicationId"]; }
			set { Configuration["app"]["ApplicationId"] = value; }
		}

		public static Warehouse CurrentWarehouseWithNull
		{
			get { return _currentWarehouse; }
		}

		public static Warehouse CurrentWarehouse
		{
			// Falls back to the user's first warehouse when none was chosen;
			// CurrentWarehouseWithNull returns only the explicit choice.
			get { return _currentWarehouse ?? (CurrentUser != null && CurrentUser.WarehouseIds.Count > 0 ? CurrentUser.GetWarehouse(0) : null); }
			set { _currentWarehouse = value; }
		}

		public static string CurrentWarehouseId
		{
			get { return CurrentWarehouse == null ? null : CurrentWarehouse.Id; }
		}

		public static Group CurrentGroup
		{
			// Matches the group by name and yields null when there is no user or no group has that
			// name.
			get { return CurrentUser == null ? null : Environment.Groups.FirstOrDefault(g => g.Name == CurrentUser.Group); }
		}

		public static void InitLogger(Activity activity)
		{
			// A log that cannot be opened with an IOException is ignored, so start-up continues
			// without logging.
			try
			{
				Log.Initialize();
			}
			catch (IOException)
			{
			}
		}

		public static void StartupInitializeFirst(Activity activity)
		{
			Context = activity;
			InitLogger(activity);
			Configuration = ClientConfiguration.Load(Path.Combine(PathConfiguration.MainPath, "MobileSMARTS.config"));
		}

		public static bool StartupInitialize()
		{
			try
			{
				Directory.CreateDirectory(AppInstanceInfo.DocumentsFolder);
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Ошибка инициализации приложения"), ex);
				return false;
			}
		}

		public static void Pause()
		{
		}

		public static void Resume()
		{
			CrashDetector.OnApplicationRunning();
		}

		public static void RegisterDeviceId()
		{
		}

		public static void UpdateBTScannerStatus()
		{
		}

		public static AppInstanceInfo GetAppInfo()
		{
			// A session AppId overrides the saved one; with neither, the method returns null
			// without searching.
			var id = FormStack.Session.GetString("AppId") ?? ApplicationId;
			if (string.IsNullOrEmpty(id))
				return null;
			return AppInstanceInfo.SearchEarlyConnectedApps(false).FindById(id);
		}

		public static AppInstanceInfo RefreshAppInfo(AppInstanceInfo info)
		{
			try
			{
				// Rereads the description from its configuration path. On failure it logs at debug
				// level and returns the old info unchanged.
				return AppInstanceInfo.Read(info.ConfigurationPath);
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Не удалось обновить описание базы"), ex, Log.LogType.Debug);
				return info;
			}
		}

		public static void SelectApp(AppInstanceInfo info, Action<bool> callback, bool quick)
		{
			var result = false;
			try
			{
				var file = Path.Combine(info.ConfigurationPath, Environment.ConfigurationFileName);
				// Downloads only when the file is missing and a server address is set. The URL is
				// built from that address, the app id and the configuration file name.
				if (!File.Exists(file) && !string.IsNullOrEmpty(info.MSServerAddress))
					using (var client = new System.Net.WebClient())
						client.DownloadFile("http://" + info.MSServerAddress + "/" + info.Id + "/" + Environment.ConfigurationFileName, file);
				Environment.Load(info.ConfigurationPath);
				CurrentApp = info;
				ApplicationId = info.Id;
				result = true;
			}
			catch (UnauthorizedAccessException)
			{
				// Access errors propagate to the caller and skip the callback. Any other failure
				// clears the loaded environment, stores the message plus any inner message as
				// appError for the error form, and reports false.
				throw;
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Не удалось открыть базу ") + info.Id, ex);
				Environment.Clear();
				FormStack.Session["appError"] = ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message;
			}
			// Called exactly once per call that does not throw, with true only if loading and
			// recording the app both succeeded.
			callback(result);
		}

		public static void DeinitializeAllDataAndServices()
		{
			Environment.Clear();
			CurrentUser = null;
			// Runs after CurrentUser is cleared, so the warehouse getter's fallback also yields
			// null.
			CurrentWarehouse = null;
			ChangeAppFlag = false;
		}

		public static void ProcessLogin()
		{
			FormStack.OwnerForm.ProcessLogin();
		}

		/// <summary>
		/// Asks the media scanner to index the file, using the application context when no activity
		/// context has been set.
		/// </summary>
		public static void NotifyFileChanged(string fileName)
		{
			(Context ?? Application.Context).SendBroadcast(new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE", Android.Net.Uri.Parse("file://" + fileName)));
		}

		public static void ReplyToIntent(Document document)
		{
			// Cleared before replying, so MainForm will not treat the document as incoming again.
			IsIntentWithDocument = false;
			var reply = FormStack.Session.GetString("IntentReply");
			// The component package is the reply text up to its last dot, e.g. "a.b.C" gives
			// package "a.b" and class "a.b.C"; with no dot the package is empty.
			if (!string.IsNullOrEmpty(reply))
				Context.StartActivity(new Intent().SetComponent(new ComponentName(reply.Substring(0, Math.Max(0, reply.LastIndexOf('.'))), reply)).PutExtra("IntentDocument", DocumentStorage.ToXml(document)));
		}
	}
}
