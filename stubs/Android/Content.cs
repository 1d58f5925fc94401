// Stand-in for the Android host: Android.Content, its PM and Res parts, and the shared preferences kept as a file in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content
{
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		NewTask = 0x10000000,
		SingleTop = 0x20000000,
		ClearTop = 0x4000000,
	}

	public class Context : Java.Lang.Object
	{
		public const string StatusBarService = "statusbar";
		public const string AlarmService = "alarm";

		public Context ApplicationContext
		{
			get { return Host.AppContext; }
		}

		public PM.PackageManager PackageManager
		{
			get { return PM.PackageManager.Instance; }
		}

		public string PackageName
		{
			get { return Host.PackageName; }
		}

		public Res.Resources Resources
		{
			get { return Res.Resources.Instance; }
		}

		public Res.Resources.Theme Theme
		{
			get { return Res.Resources.Theme.Instance; }
		}

		public OS.Looper MainLooper
		{
			get { return OS.Looper.MainLooper; }
		}

		public Res.AssetManager Assets
		{
			get { return Res.AssetManager.Instance; }
		}

		public virtual void StartActivity(Intent intent)
		{
			Host.StartActivity(intent);
		}

		public ComponentName StartService(Intent intent)
		{
			Host.Event("start service " + intent);
			return intent.Component;
		}

		/// <summary>
		/// Always returns true, while Android returns whether a running service was actually
		/// stopped.
		/// </summary>
		public bool StopService(Intent intent)
		{
			Host.Event("stop service " + intent);
			return true;
		}

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (Host.Receivers)
				Host.Receivers.Add(Tuple.Create(receiver, filter, this));
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (Host.Receivers)
				if (Host.Receivers.RemoveAll(r => r.Item1 == receiver) == 0)
					throw new Java.Lang.RuntimeException("IllegalArgumentException: Receiver not registered: " + receiver);
		}

		public void SendBroadcast(Intent intent)
		{
			Host.SendBroadcast(intent);
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			// Only the alarm and status bar names give a service here; any other name gives null,
			// unlike Android, which provides many more.
			return name == AlarmService ? App.AlarmManager.Instance : name == StatusBarService ? App.StatusBarManager.Instance : (Java.Lang.Object)null;
		}
	}

	public class ContextWrapper : Context
	{
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraText = "android.intent.extra.TEXT";

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		/// <summary>
		/// ActivityType is not copied, so a copy of a class-targeted intent loses its target,
		/// unlike Android's copy constructor, which keeps the component.
		/// </summary>
		public Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Type = other.Type;
			Component = other.Component;
			if (other.Extras != null)
				foreach (var p in other.Extras.Values)
					Bundle.Values[p.Key] = p.Value;
		}

		/// <summary>
		/// The context is ignored and Component stays null, while Android sets the component to the
		/// given class.
		/// </summary>
		public Intent(Context context, System.Type type)
		{
			ActivityType = type;
		}

		public Intent(Context context, Java.Lang.Class type) : this(context, type.Type)
		{
		}

		internal System.Type ActivityType { get; set; }
		internal readonly OS.Bundle Bundle = new OS.Bundle();

		public string Action { get; set; }
		public Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ComponentName Component { get; private set; }

		internal IEnumerable<Net.Uri> Uris
		{
			get { return new[] { Data }.Concat(Bundle.Values.Values.SelectMany(v => v as IEnumerable<OS.IParcelable> ?? new[] { v as OS.IParcelable })).OfType<Net.Uri>(); }
		}

		public string DataString
		{
			get { return Data == null ? null : Data.ToString(); }
		}

		public OS.Bundle Extras
		{
			get { return Bundle.Values.Count == 0 ? null : Bundle; }
		}

		public bool HasExtra(string name)
		{
			return Bundle.ContainsKey(name);
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			return Bundle.GetBoolean(name, defaultValue);
		}

		public string GetStringExtra(string name)
		{
			return Bundle.GetString(name);
		}

		public Intent PutExtra(string name, string value)
		{
			Bundle.Values[name] = value;
			return this;
		}

		public Intent PutExtra(string name, bool value)
		{
			Bundle.Values[name] = value;
			return this;
		}

		public Intent PutExtra(string name, Net.Uri value)
		{
			Bundle.Values[name] = value;
			return this;
		}

		public Intent PutParcelableArrayListExtra(string name, IList<OS.IParcelable> value)
		{
			Bundle.Values[name] = value;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent SetComponent(ComponentName component)
		{
			Component = component;
			return this;
		}

		public Intent SetDataAndType(Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}

		/// <summary>
		/// Flags are discarded here; Android stores them on the intent.
		/// </summary>
		public Intent AddFlags(ActivityFlags flags)
		{
			return this;
		}

		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null) parts.Add(Action);
			if (Component != null) parts.Add(Component.PackageName + "/" + Component.ClassName);
			if (Data != null) parts.Add(Data.ToString());
			if (Type != null) parts.Add(Type);
			parts.AddRange(Bundle.Values.Select(p => p.Key + "=" + (p.Value is IEnumerable<OS.IParcelable> ? string.Join(",", (IEnumerable<OS.IParcelable>)p.Value) : p.Value)));
			return string.Join(" ", parts);
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		internal string Action { get; }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public string PackageName { get; }
		public string ClassName { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class DialogClickEventArgs : EventArgs
	{
	}

	public interface ISharedPreferences
	{
		bool Contains(string key);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}

	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		internal static readonly SharedPreferences Default = new SharedPreferences();

		string FileName
		{
			get { return Path.Combine(Host.DataDir, "app", "shared_prefs.xml"); }
		}

		Dictionary<string, object> Read()
		{
			if (!File.Exists(FileName))
				return new Dictionary<string, object>();
			return XDocument.Load(FileName).Root.Elements().ToDictionary(e => (string)e.Attribute("name"), e =>
				e.Name == "string" ? e.Value : e.Name == "boolean" ? (object)(bool)e.Attribute("value") : (int)e.Attribute("value"));
		}

		/// <summary>
		/// Each Put or Remove rewrites the file at once, and Commit and Apply do nothing, while an
		/// Android editor buffers changes until Commit or Apply.
		/// </summary>
		ISharedPreferencesEditor Change(string key, object value)
		{
			lock (this)
			{
				var all = Read();
				if (value == null)
					all.Remove(key);
				else
					all[key] = value;
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				new XDocument(new XElement("map", all.Select(p => p.Value is string
					? new XElement("string", new XAttribute("name", p.Key), p.Value)
					: new XElement(p.Value is bool ? "boolean" : "int", new XAttribute("name", p.Key), new XAttribute("value", Convert.ToString(p.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))))).Save(FileName);
				return this;
			}
		}

		/// <summary>
		/// A stored value of another type gives the default here, while Android throws
		/// ClassCastException.
		/// </summary>
		T Get<T>(string key, T defValue)
		{
			object v;
			lock (this)
				return Read().TryGetValue(key, out v) && v is T ? (T)v : defValue;
		}

		public bool Contains(string key)
		{
			lock (this)
				return Read().ContainsKey(key);
		}

		public bool GetBoolean(string key, bool defValue)
		{
			return Get(key, defValue);
		}

		public int GetInt(string key, int defValue)
		{
			return Get(key, defValue);
		}

		public string GetString(string key, string defValue)
		{
			return Get(key, defValue);
		}

		public ISharedPreferencesEditor Edit()
		{
			return this;
		}

		public ISharedPreferencesEditor PutBoolean(string key, bool value)
		{
			return Change(key, value);
		}

		public ISharedPreferencesEditor PutInt(string key, int value)
		{
			return Change(key, value);
		}

		public ISharedPreferencesEditor PutString(string key, string value)
		{
			return Change(key, value);
		}

		public ISharedPreferencesEditor Remove(string key)
		{
			return Change(key, null);
		}

		public bool Commit()
		{
			return true;
		}

		public void Apply()
		{
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Keyboard = 0x10,
		KeyboardHidden = 0x20,
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		User = 2,
		Behind = 3,
		Sensor = 4,
		Nosensor = 5,
		SensorLandscape = 6,
		SensorPortrait = 7,
		ReverseLandscape = 8,
		ReversePortrait = 9,
		FullSensor = 10,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Services = 4,
	}

	public class ServiceInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string Name { get; internal set; }
	}

	public class ResolveInfo : Java.Lang.Object
	{
		public ServiceInfo ServiceInfo { get; internal set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name)
			{
			}
		}

		static IEnumerable<string[]> Apps()
		{
			var file = Path.Combine(Host.DataDir, "apps.txt");
			return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(a => a.Length >= 2) : new string[0][];
		}

		public IList<ResolveInfo> QueryIntentServices(Intent intent, PackageInfoFlags flags)
		{
			// ServiceInfo.Name is set to the intent action here, not to the service class name as
			// on Android.
			return Apps().Where(a => a.Skip(2).Contains(intent.Action))
				.Select(a => new ResolveInfo { ServiceInfo = new ServiceInfo { PackageName = a[0], Name = intent.Action } }).ToList();
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var app = Apps().FirstOrDefault(a => a[0] == packageName);
			if (app == null)
				throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = app[0], VersionName = app[1] };
		}
	}
}

namespace Android.Content.Res
{
	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2,
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; }
	}

	public class ColorStateList : Java.Lang.Object
	{
	}

	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		static string Root
		{
			get { return Path.Combine(Host.AppDir, "Assets"); }
		}

		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(Root, fileName));
		}

		public string[] List(string path)
		{
			var dir = Path.Combine(Root, path);
			return Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).ToArray() : new string[0];
		}
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public class Theme : Java.Lang.Object
		{
			internal static readonly Theme Instance = new Theme();

			/// <summary>
			/// Always returns false, so no theme attribute resolves, unlike Android.
			/// </summary>
			public bool ResolveAttribute(int resid, Util.TypedValue outValue, bool resolveRefs)
			{
				return false;
			}
		}

		public Util.DisplayMetrics DisplayMetrics
		{
			get { return Host.Metrics; }
		}

		public Configuration Configuration
		{
			get { return new Configuration { Orientation = Host.Metrics.WidthPixels > Host.Metrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait }; }
		}

		public float GetDimension(int id)
		{
			if (id == Android.Resource.Dimension.AppIconSize)
				return 48 * Host.Metrics.Density;
			var name = Host.ResourceName("Dimension", id);
			var file = Path.Combine(Host.AppDir, "Resources", "values", "dimens.xml");
			// A name missing from dimens.xml throws InvalidOperationException from First, where
			// Android throws Resources.NotFoundException.
			var text = XDocument.Load(file).Root.Elements("dimen").First(e => (string)e.Attribute("name") == name).Value.Trim();
			var unit = text.TrimStart("0123456789.".ToCharArray());
			var value = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
			return unit == "px" ? value : value * Host.Metrics.Density;
		}

		public int GetDimensionPixelSize(int id)
		{
			return (int)Math.Round(GetDimension(id));
		}
	}
}
