// Stand-in for the Android host: the launcher. It starts the app's activity for an intent, runs the UI thread's looper,
// prints the screen as text and takes the user's commands from standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Runtime
{
	/// <summary>
	/// Parses the command-line options in pairs into device properties, display metrics and the
	/// starting intent, then hands the app assembly to Host.Run. Host keeps one queue of actions
	/// run by the UI thread, and a background thread feeds it the commands read from standard
	/// input. When no action arrives within 300 ms, the top activity and its dialogs are rendered
	/// and printed if their text changed. Activities, dialogs and receivers live in Host's lists,
	/// and Exit ends the process, restarting it through execv when an alarm intent is set.
	/// </summary>
	public static class Launcher
	{
		public const string ScanAction = "android.intent.ACTION_DECODE_DATA";
		public const string ScanExtra = "barcode_string";

		public static void Main(string[] args)
		{
			var intent = new Intent(Intent.ActionMain);
			var app = Path.Combine(Path.GetDirectoryName(typeof(Launcher).Assembly.Location), "MobileSMARTS.dll");
			var size = "480x800";
			var dpi = 240;
			Host.DataDir = Path.GetFullPath("android-data");
			for (var i = 0; i + 1 < args.Length; i += 2)
			{
				var value = args[i + 1];
				switch (args[i])
				{
					case "--app": app = Path.GetFullPath(value); break;
					case "--data": Host.DataDir = Path.GetFullPath(value); break;
					case "--manufacturer": Build.Manufacturer = value; break;
					case "--model": Build.Model = value; break;
					case "--sdk": Build.VERSION.SdkInt = (BuildVersionCodes)int.Parse(value); break;
					case "--release": Build.VERSION.Release = value; break;
					case "--display": size = value; break;
					case "--density": dpi = int.Parse(value); break;
					case "-a": intent.Action = value; break;
					case "-d": intent.Data = Net.Uri.Parse(value); break;
					case "-e": intent.PutExtra(value.Substring(0, value.IndexOf('=')), value.Substring(value.IndexOf('=') + 1)); break;
					default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
			Host.Args = args;
			var wh = size.Split('x');
			Host.Metrics = new DisplayMetrics { WidthPixels = int.Parse(wh[0]), HeightPixels = int.Parse(wh[1]), DensityDpi = (DisplayMetricsDensity)dpi, Density = dpi / 160f, ScaledDensity = dpi / 160f, Xdpi = dpi, Ydpi = dpi };
			Host.Run(Assembly.LoadFrom(app), intent);
		}
	}

	class Screen
	{
		internal readonly List<string> Lines = new List<string>();
		internal readonly List<Tuple<System.Action, View>> Targets = new List<Tuple<System.Action, View>>();
		internal int Modal;

		internal void Line(string text)
		{
			Lines.Add(text);
		}

		internal void Target(string text, System.Action action, View editable = null)
		{
			Targets.Add(Tuple.Create(action, editable));
			Lines.Add("[" + Targets.Count + "] " + text);
		}
	}

	static class Host
	{
		static readonly BlockingCollection<System.Action> Queue = new BlockingCollection<System.Action>();
		static readonly List<Activity> Activities = new List<Activity>();
		static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
		static readonly List<string> Log = new List<string>();
		static readonly object OutputLock = new object();
		static System.Threading.Thread _uiThread;
		static Screen _shown;
		static string _shownText;
		static Assembly _app;
		static Type _resource;

		internal static readonly List<Tuple<BroadcastReceiver, IntentFilter, Context>> Receivers = new List<Tuple<BroadcastReceiver, IntentFilter, Context>>();
		internal static readonly Context AppContext = new Application();
		internal static string DataDir;
		internal static string AppDir;
		internal static string PackageName;
		internal static string[] Args;
		internal static DisplayMetrics Metrics;
		internal static Intent Alarm;

		internal static bool IsUiThread
		{
			get { return System.Threading.Thread.CurrentThread == _uiThread; }
		}

		internal static Activity Top
		{
			get
			{
				lock (Activities)
					return Activities.LastOrDefault();
			}
		}

		static string StateFile
		{
			get { return Path.Combine(DataDir, "app", "state"); }
		}

		internal static void Run(Assembly app, Intent intent)
		{
			_app = app;
			_uiThread = System.Threading.Thread.CurrentThread;
			AppDir = Path.GetDirectoryName(app.Location);
			_resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
			PackageName = (string)XDocument.Load(Path.Combine(AppDir, "AndroidManifest.xml")).Root.Attribute("package");
			Directory.CreateDirectory(Path.Combine(DataDir, "sdcard"));
			Directory.CreateDirectory(Path.Combine(DataDir, "app"));
			Bundle state = null;
			if (File.Exists(StateFile))
			{
				state = Bundle.Load(StateFile);
				File.Delete(StateFile);
			}
			Post(() => Start(intent, state));
			new System.Threading.Thread(ReadCommands) { IsBackground = true }.Start();
			while (true)
			{
				System.Action action;
				if (Queue.TryTake(out action, 300))
					Execute(action);
				else
					Print(false);
			}
		}

		static void ReadCommands()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				var command = line.Trim();
				if (command.Length > 0)
					Post(() =>
					{
						Command(command);
						Print(true);
					});
			}
			Post(() => Command("quit"));
		}

		static void Execute(System.Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				if (ex is TargetInvocationException)
					ex = ex.InnerException;
				Write("(uncaught) " + ex.GetType().Name + ": " + ex.Message + " " + (ex.StackTrace ?? "").Split('\n').FirstOrDefault()?.Trim());
				var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
				if (handler == null)
					Exit(1);
				handler.UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException(ex));
				Exit(10);
			}
		}

		static void Command(string command)
		{
			var parts = command.Split(new[] { ' ' }, 3);
			var n = 0;
			var target = parts.Length > 1 && int.TryParse(parts[1], out n) && _shown != null && n >= 1 && n <= _shown.Targets.Count ? _shown.Targets[n - 1] : null;
			if (target != null && n <= _shown.Modal && Dialogs.Count > 0)
			{
				Write("(a dialog is open)");
				return;
			}
			Keycode key;
			switch (parts[0])
			{
				case "tap":
					if (target == null)
						Write("(no such item)");
					else
						target.Item1();
					break;
				case "type":
					var edit = target == null ? null : target.Item2 as Widget.TextView;
					if (edit == null)
						Write("(not a text field)");
					else
						edit.Text = parts.Length > 2 ? parts[2] : "";
					break;
				case "back":
					var dialog = Dialogs.LastOrDefault();
					if (dialog != null)
					{
						if (dialog.Cancelable)
							dialog.Cancel();
					}
					else if (Top != null)
						Top.OnBackPressed();
					break;
				case "key":
					if (Dialogs.Count > 0)
						Write("(a dialog is open)");
					else if (parts.Length < 2 || !Enum.TryParse(parts[1], out key))
						Write("(no such key)");
					else
					{
						Top.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, key));
						Top.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, key));
					}
					break;
				case "scan":
					SendBroadcast(new Intent(Launcher.ScanAction).PutExtra(Launcher.ScanExtra, command.Substring(5)));
					break;
				case "rotate":
					if (Landscape(Top.RequestedOrientation) == null)
						Rotate();
					else
						Write("(orientation locked)");
					break;
				case "kill":
					var state = new Bundle();
					foreach (var a in Activities.AsEnumerable().Reverse())
						a.Pause();
					Activities[0].SaveState(state);
					state.Save(StateFile);
					Alarm = null;
					Exit(0);
					break;
				case "crash":
					Post(() => { throw new Java.Lang.RuntimeException("crash"); });
					break;
				case "quit":
					foreach (var a in Activities.AsEnumerable().Reverse().ToArray())
					{
						a.Pause();
						a.Destroy();
					}
					Exit(0);
					break;
				default:
					Write("(commands: tap N, type N TEXT, back, key NAME, scan DATA, rotate, kill, crash, quit)");
					break;
			}
		}

		static bool? Landscape(Content.PM.ScreenOrientation o)
		{
			var name = o.ToString();
			return name.EndsWith("Landscape") ? true : name.EndsWith("Portrait") ? false : (bool?)null;
		}

		internal static void Orient(Activity activity)
		{
			var landscape = Landscape(activity.RequestedOrientation);
			if (landscape != null && landscape != Metrics.WidthPixels > Metrics.HeightPixels)
				OnUi(Rotate);
		}

		static void Rotate()
		{
			var w = Metrics.WidthPixels;
			Metrics.WidthPixels = Metrics.HeightPixels;
			Metrics.HeightPixels = w;
			foreach (var a in Activities.ToArray())
				a.OnConfigurationChanged(a.Resources.Configuration);
		}

		internal static void Post(System.Action action)
		{
			Queue.Add(action);
		}

		internal static void PostDelayed(System.Action action, long delayMillis)
		{
			new System.Threading.Timer(_ => Post(action), null, delayMillis, System.Threading.Timeout.Infinite);
		}

		internal static void OnUi(System.Action action)
		{
			if (IsUiThread)
				action();
			else
				Post(action);
		}

		static void Start(Intent intent, Bundle state)
		{
			var receivers = _app.GetTypes().Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))).ToArray();
			if (receivers.Length == 0)
			{
				StartActivity(intent, state);
				return;
			}
			foreach (var type in receivers)
				((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(AppContext, intent);
			if (Top == null)
				Exit(0);
		}

		internal static void StartActivity(Intent intent, Bundle state = null)
		{
			var type = intent.ActivityType ?? (intent.Component == null ? FindActivity(intent) : null);
			if (type == null)
			{
				var exposed = intent.Uris.FirstOrDefault(u => u.ToString().StartsWith("file://"));
				if (exposed != null && Build.VERSION.SdkInt >= BuildVersionCodes.N)
					throw new Java.Lang.RuntimeException("FileUriExposedException: " + exposed + " exposed beyond app");
				Event("start activity " + intent);
				return;
			}
			OnUi(() =>
			{
				var activity = (Activity)Activator.CreateInstance(type);
				activity.Intent = intent;
				Log.Add("I/ActivityManager: START " + type.Name + " " + intent);
				var previous = Top;
				if (previous != null)
					previous.Pause();
				lock (Activities)
					Activities.Add(activity);
				activity.Create(state);
				if (Top == activity)
					activity.Resume();
			});
		}

		static Type FindActivity(Intent intent)
		{
			var scheme = intent.Data == null ? null : intent.DataString.Split(':')[0];
			return _app.GetTypes().FirstOrDefault(t =>
			{
				var filters = t.GetCustomAttributes<IntentFilterAttribute>().ToList();
				if (intent.Action == Intent.ActionMain && intent.Data == null)
					return t.GetCustomAttributes<ActivityAttribute>().Any(a => a.MainLauncher);
				return filters.Any(f => f.Actions.Any(a => intent.Action != null && intent.Action.StartsWith(a)) && f.DataScheme == scheme);
			});
		}

		internal static void Finish(Activity activity)
		{
			OnUi(() =>
			{
				bool top;
				lock (Activities)
				{
					top = Top == activity;
					if (!Activities.Remove(activity))
						return;
				}
				activity.Pause();
				if (top && Top != null)
					Top.Resume();
				activity.Destroy();
				if (Top == null)
					Exit(0);
			});
		}

		internal static void ShowDialog(AlertDialog dialog)
		{
			OnUi(() =>
			{
				dialog.IsShowing = true;
				Dialogs.Add(dialog);
			});
		}

		internal static void DismissDialog(AlertDialog dialog)
		{
			OnUi(() =>
			{
				dialog.IsShowing = false;
				Dialogs.Remove(dialog);
			});
		}

		internal static void Tap(View view)
		{
			var activity = Top;
			activity.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, view));
			activity.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, view));
		}

		/// <summary>
		/// Receivers are matched only when the filter's action equals the intent's action, while
		/// Android also checks data and categories. Delivery runs on the UI thread over a snapshot
		/// taken under the lock.
		/// </summary>
		internal static void SendBroadcast(Intent intent)
		{
			Tuple<BroadcastReceiver, IntentFilter, Context>[] receivers;
			lock (Receivers)
				receivers = Receivers.Where(r => r.Item2.Action == intent.Action).ToArray();
			OnUi(() =>
			{
				foreach (var r in receivers)
					r.Item1.OnReceive(r.Item3, intent);
			});
		}

		static string PermissionsFile
		{
			get { return Path.Combine(DataDir, "app", "permissions"); }
		}

		internal static bool HasPermission(string permission)
		{
			return File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission);
		}

		/// <summary>
		/// Android shows its own permission dialog, but this one is an app AlertDialog that cannot
		/// be cancelled. Allowed permissions are appended to a file so HasPermission finds them on
		/// later runs. The activity is paused for the dialog and resumed after the answer only if
		/// it is still on top.
		/// </summary>
		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			OnUi(() =>
			{
				activity.Pause();
				var dialog = new AlertDialog.Builder(activity)
					.SetTitle("Allow Mobile SMARTS: " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?")
					.SetCancelable(false);
				System.Action<bool> answer = allow =>
				{
					if (allow)
						File.AppendAllLines(PermissionsFile, permissions);
					activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => allow ? Content.PM.Permission.Granted : Content.PM.Permission.Denied).ToArray());
					if (Top == activity)
						activity.Resume();
				};
				dialog.SetPositiveButton("Allow", (s, e) => answer(true)).SetNegativeButton("Deny", (s, e) => answer(false)).Show();
			});
		}

		internal static string ResourceName(string kind, int id)
		{
			var field = _resource.GetNestedType(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id);
			return field == null ? null : field.Name;
		}

		internal static int ResourceId(string kind, string name)
		{
			return (int)_resource.GetNestedType(kind).GetField(name).GetValue(null);
		}

		internal static string ResourceFile(string kind, int id, string folder, string extension)
		{
			var name = ResourceName(kind, id);
			var file = name == null ? null : Path.Combine(AppDir, "Resources", folder, name + extension);
			return file != null && File.Exists(file) ? file : null;
		}

		internal static Net.Uri ProviderUri(string authority, string path)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var provider = XDocument.Load(Path.Combine(AppDir, "AndroidManifest.xml")).Descendants("provider").FirstOrDefault(p => (string)p.Attribute(android + "authorities") == authority);
			if (provider == null)
				throw new Java.Lang.RuntimeException("IllegalArgumentException: Couldn't find meta-data for provider with authority " + authority);
			var paths = ((string)provider.Element("meta-data").Attribute(android + "resource")).Split('/')[1];
			foreach (var root in XDocument.Load(Path.Combine(AppDir, "Resources", "xml", paths + ".xml")).Root.Elements("external-path"))
			{
				var dir = Path.GetFullPath(Path.Combine(DataDir, "sdcard", (string)root.Attribute("path"))).TrimEnd('/') + "/";
				if (path.StartsWith(dir))
					return Net.Uri.Parse("content://" + authority + "/" + (string)root.Attribute("name") + "/" + path.Substring(dir.Length));
			}
			throw new Java.Lang.RuntimeException("IllegalArgumentException: Failed to find configured root that contains " + path);
		}

		internal static IEnumerable<Tuple<int, string>> MenuItems(int menuId)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var file = ResourceFile("Menu", menuId, "menu", ".xml");
			return XDocument.Load(file).Root.Elements("item").Select(e =>
				Tuple.Create(ResourceId("Id", ((string)e.Attribute(android + "id")).Split('/')[1]), (string)e.Attribute(android + "title")));
		}

		internal static void Event(string text)
		{
			Log.Add("I/ActivityManager: " + text);
			Write("(" + text + ")");
		}

		internal static string Logcat()
		{
			var pid = Process.MyPid();
			var time = DateTime.Now.ToString("MM-dd HH:mm:ss.fff");
			lock (Log)
				return string.Concat(Log.Select(l => "[ " + time + " " + pid + ":" + pid + " " + l.Substring(0, l.IndexOf(':')) + " ]\n" + l.Substring(l.IndexOf(':') + 2) + "\n\n"));
		}

		static void Write(string text)
		{
			lock (OutputLock)
			{
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
		}

		static void Print(bool always)
		{
			var top = Top;
			if (top == null)
				return;
			var screen = new Screen();
			try
			{
				screen.Line("== " + top.GetType().Name + " " + top.RequestedOrientation + " " + Metrics.WidthPixels + "x" + Metrics.HeightPixels);
				if (top.ContentView != null)
					top.ContentView.Render(screen);
				if (Dialogs.Count > 0)
					screen.Modal = screen.Targets.Count;
				foreach (var dialog in Dialogs.ToArray())
					dialog.Render(screen);
			}
			catch (InvalidOperationException)
			{
				return;
			}
			var text = string.Join("\n", screen.Lines);
			if (!always && text == _shownText)
				return;
			_shown = screen;
			_shownText = text;
			Write(text + "\n");
		}

		[DllImport("libc", SetLastError = true)]
		static extern int execv(string path, string[] argv);

		[DllImport("libc")]
		static extern void _exit(int code);

		static int _exiting;

		/// <summary>
		/// Imitates an alarm restart: when Alarm is set, execv replaces the process with a fresh
		/// launcher run. That run keeps the original double-dash options, drops the old -a, -d and
		/// -e, and rebuilds the alarm intent from new -a and -e options. A second call to Exit
		/// blocks forever, so only the first one acts.
		/// </summary>
		internal static void Exit(int code)
		{
			if (System.Threading.Interlocked.Exchange(ref _exiting, 1) == 1)
				System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			Write("(exit " + code + ")");
			if (Alarm != null)
			{
				var args = new List<string> { "mono", typeof(Host).Assembly.Location };
				for (var i = 0; i + 1 < Args.Length; i += 2)
					if (!Args[i].StartsWith("-") || Args[i].StartsWith("--"))
						args.AddRange(new[] { Args[i], Args[i + 1] });
				if (Alarm.Action != null)
					args.AddRange(new[] { "-a", Alarm.Action });
				foreach (var p in Alarm.Bundle.Values)
					args.AddRange(new[] { "-e", p.Key + "=" + (p.Value is bool ? p.Value.ToString().ToLowerInvariant() : p.Value) });
				args.Add(null);
				Write("(restart " + Alarm + ")");
				execv("/proc/self/exe", args.ToArray());
			}
			_exit(code);
		}
	}
}
