// Stand-in for the Android host: activities and their lifecycle, dialogs, alarms, the manifest attributes and the support library parts the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public string Name { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public bool HardwareAccelerated { get; set; }
		public bool NoHistory { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions)
		{
			Actions = actions;
		}

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class MetaDataAttribute : Attribute
	{
		/// <summary>
		/// This stub drops the name argument, while the Xamarin.Android attribute keeps it as Name.
		/// </summary>
		public MetaDataAttribute(string name)
		{
		}

		public string Value { get; set; }
	}

	public class Application : ContextWrapper
	{
		public static Context Context
		{
			get { return Host.AppContext; }
		}
	}

	public class Activity : ContextWrapper
	{
		public Intent Intent { get; set; }
		ScreenOrientation _requestedOrientation = ScreenOrientation.Unspecified;

		public ScreenOrientation RequestedOrientation
		{
			get { return _requestedOrientation; }
			set
			{
				_requestedOrientation = value;
				Host.Orient(this);
			}
		}

		public Window Window { get; } = new Window();
		public IWindowManager WindowManager { get; } = new WindowManager();
		public Media.Stream VolumeControlStream { get; set; }
		public bool IsFinishing { get; private set; }

		internal View ContentView { get; private set; }
		internal bool Resumed { get; private set; }

		public void SetContentView(View view)
		{
			ContentView = view;
		}

		public void RunOnUiThread(System.Action action)
		{
			Host.OnUi(action);
		}

		public void Finish()
		{
			IsFinishing = true;
			Host.Finish(this);
		}

		public void RequestPermissions(string[] permissions, int requestCode)
		{
			Host.RequestPermissions(this, permissions, requestCode);
		}

		internal void Create(Bundle bundle)
		{
			OnCreate(bundle);
			OnPostCreate(bundle);
		}

		internal void Resume()
		{
			Resumed = true;
			OnResume();
		}

		internal void Pause()
		{
			if (!Resumed)
				return;
			Resumed = false;
			OnPause();
		}

		internal void Destroy()
		{
			OnDestroy();
		}

		internal void SaveState(Bundle bundle)
		{
			OnSaveInstanceState(bundle);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnPostCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnSaveInstanceState(Bundle outState)
		{
		}

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
		{
		}

		public virtual void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
		{
		}

		public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig)
		{
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		/// <summary>
		/// Always returns false without dispatching, while Android's Activity passes the key
		/// through the window to onKeyDown or onKeyUp.
		/// </summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			return false;
		}

		/// <summary>
		/// Marks the event's target as pressed on down, clicks it on up and always returns true,
		/// instead of routing the touch through the view hierarchy as Android does.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent ev)
		{
			ev.Target.Pressed = ev.Action == MotionEventActions.Down;
			if (ev.Action == MotionEventActions.Up)
				ev.Target.PerformClick();
			return true;
		}
	}

	public class AlertDialog : Java.Lang.Object
	{
		internal string Title;
		internal string Message;
		internal View View;
		internal bool Cancelable = true;
		bool _created;
		internal readonly string[] ButtonTexts = new string[3];
		internal readonly EventHandler<DialogClickEventArgs>[] Handlers = new EventHandler<DialogClickEventArgs>[3];

		public event EventHandler CancelEvent;

		public bool IsShowing { get; internal set; }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _dialog = new AlertDialog();

			/// <summary>
			/// The context is ignored here; Android uses it to choose the dialog's theme.
			/// </summary>
			public Builder(Context context)
			{
			}

			public Builder SetTitle(string title)
			{
				_dialog.Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				_dialog.Message = message;
				return this;
			}

			public Builder SetView(View view)
			{
				_dialog.View = view;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				_dialog.Cancelable = cancelable;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				return SetButton(0, text, handler);
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				return SetButton(1, text, handler);
			}

			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				return SetButton(2, text, handler);
			}

			Builder SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.ButtonTexts[which] = text;
				_dialog.Handlers[which] = handler;
				return this;
			}

			/// <summary>
			/// Returns the same dialog on every call, whereas Android's Builder.create builds a new
			/// AlertDialog each time.
			/// </summary>
			public AlertDialog Create()
			{
				return _dialog;
			}

			public AlertDialog Show()
			{
				_dialog.Show();
				return _dialog;
			}
		}

		public void SetMessage(string message)
		{
			if (!_created || Message != null)
				Message = message;
		}

		public void Show()
		{
			_created = true;
			Host.ShowDialog(this);
		}

		public void Dismiss()
		{
			Host.DismissDialog(this);
		}

		internal void Cancel()
		{
			Dismiss();
			CancelEvent?.Invoke(this, EventArgs.Empty);
		}

		internal void Press(int which)
		{
			Dismiss();
			Handlers[which]?.Invoke(this, new DialogClickEventArgs());
		}

		internal void Render(Screen screen)
		{
			screen.Line("<< " + Title + " >>");
			if (!string.IsNullOrEmpty(Message))
				screen.Line(Message);
			if (View != null)
				View.Render(screen);
			for (var i = 0; i < 3; i++)
			{
				var which = i;
				if (ButtonTexts[i] != null)
					screen.Target(ButtonTexts[i], () => Press(which));
			}
		}
	}

	public class StatusBarManager : Java.Lang.Object
	{
		internal static readonly StatusBarManager Instance = new StatusBarManager();

		public class Service : Java.Lang.Object
		{
			bool _hardKeyboard;

			public void setHardKeyboardEnabled(Java.Lang.Boolean enabled)
			{
				if (_hardKeyboard != enabled.Value)
					Host.Event("hard keyboard " + ((_hardKeyboard = enabled.Value) ? "on" : "off"));
			}
		}

		readonly Service _service = new Service();

		public Service getService()
		{
			return _service;
		}
	}

	public enum AlarmType
	{
		Rtc = 1,
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
	}

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent Intent { get; private set; }

		/// <summary>
		/// Ignores the request code and flags and just wraps the intent; Android uses both to match
		/// and update pending intents.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return new PendingIntent { Intent = intent };
		}
	}

	public class AlarmManager : Java.Lang.Object
	{
		internal static readonly AlarmManager Instance = new AlarmManager();

		/// <summary>
		/// Ignores the alarm type and trigger time and keeps only the latest intent, unlike
		/// Android, which schedules the alarm for the given time.
		/// </summary>
		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Host.Alarm = operation.Intent;
		}

		public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Set(type, triggerAtMillis, operation);
		}

		public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			Set(type, triggerAtMillis, operation);
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return SharedPreferences.Default;
		}
	}
}

namespace Android.Support.V7.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return SharedPreferences.Default;
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			return Host.HasPermission(permission) ? Permission.Granted : Permission.Denied;
		}

		/// <summary>
		/// Returns an empty list for any id instead of loading the color state list resource.
		/// </summary>
		public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id)
		{
			return new Android.Content.Res.ColorStateList();
		}
	}

	public class FileProvider : Java.Lang.Object
	{
		/// <summary>
		/// Builds a URI for any path, while the support library throws IllegalArgumentException for
		/// a file outside the provider's configured roots.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			return Host.ProviderUri(authority, file.AbsolutePath);
		}
	}
}

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		public DrawerLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height, int gravity) : base(width, height)
			{
			}
		}

		internal override void Render(Screen screen)
		{
			foreach (var child in Snapshot())
				if (child.Visibility == ViewStates.Visible && !(child is Design.Widget.NavigationView))
					child.Render(screen);
		}
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context)
		{
		}

		public IMenu Menu { get; } = new Views.Menu();
		public string Title { get; set; }
		public Graphics.Drawables.Drawable Logo { get; set; }

		internal override void Render(Screen screen)
		{
			var activity = Host.Top as App.AppCompatActivity;
			if (activity != null && activity.SupportActionBar != null && !activity.SupportActionBar.IsShowing)
				return;
			var logo = Logo as Graphics.Drawables.BitmapDrawable;
			screen.Line("## " + Title + (logo != null && logo.Bitmap != null ? " (logo " + logo.Bitmap.Width + "x" + logo.Bitmap.Height + ")" : ""));
			((Views.Menu)Menu).Render(screen, item => Host.Top.OnOptionsItemSelected(item));
		}
	}
}

namespace Android.Support.V7.App
{
	public class ActionBar : Java.Lang.Object
	{
		readonly Widget.Toolbar _toolbar;

		internal ActionBar(Widget.Toolbar toolbar)
		{
			_toolbar = toolbar;
		}

		public bool IsShowing { get; private set; } = true;

		public string Title
		{
			get { return _toolbar.Title; }
			set { _toolbar.Title = value; }
		}

		public void SetLogo(Graphics.Drawables.Drawable logo)
		{
			_toolbar.Logo = logo;
		}

		public void Show()
		{
			IsShowing = true;
		}

		public void Hide()
		{
			IsShowing = false;
		}
	}

	public class ActionBarDrawerToggle : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing here, so the drawer indicator is never synced or updated as it is on
		/// Android.
		/// </summary>
		public ActionBarDrawerToggle(Android.App.Activity activity, V4.Widget.DrawerLayout drawer, Widget.Toolbar toolbar, int openRes, int closeRes)
		{
		}

		public void SyncState()
		{
		}

		public void OnConfigurationChanged(Content.Res.Configuration newConfig)
		{
		}
	}

	public class AppCompatActivity : Android.App.Activity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Widget.Toolbar toolbar)
		{
			SupportActionBar = new ActionBar(toolbar);
			Host.Post(() => OnCreateOptionsMenu(toolbar.Menu));
		}
	}
}

namespace Android.Support.Design.Widget
{
	public class NavigationItemSelectedEventArgs : EventArgs
	{
		public IMenuItem MenuItem { get; internal set; }
	}

	public class NavigationView : Android.Widget.FrameLayout
	{
		readonly List<View> _headers = new List<View>();

		public NavigationView(Context context) : base(context)
		{
		}

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		public IMenu Menu { get; } = new Views.Menu();
		public Android.Content.Res.ColorStateList ItemTextColor { get; set; }
		public Android.Content.Res.ColorStateList ItemIconTintList { get; set; }

		public View InflateHeaderView(int layoutId)
		{
			var header = LayoutInflater.From(Context).Inflate(layoutId, null);
			_headers.Add(header);
			return header;
		}

		public View GetHeaderView(int index)
		{
			return _headers[index];
		}

		public void InflateMenu(int menuId)
		{
			foreach (var item in Host.MenuItems(menuId))
				Menu.Add(0, item.Item1, 0, item.Item2);
		}

		internal override void Render(Screen screen)
		{
			screen.Line("| side panel");
			_headers.ForEach(h => h.Render(screen));
			((Views.Menu)Menu).Render(screen, item => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs { MenuItem = item }));
		}
	}
}
