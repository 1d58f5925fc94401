// Stand-in for the Android host: views, widgets, menus and layout inflation from the app's Resources/layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	[Flags]
	public enum SoftInput
	{
		StateAlwaysHidden = 3,
		AdjustPan = 0x20,
	}

	public enum Keycode
	{
		Back = 4,
		DpadCenter = 23,
		Enter = 66,
		Escape = 111,
	}

	public enum GravityFlags
	{
		Start = 8388611,
	}

	[Flags]
	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public class MotionEvent : Java.Lang.Object
	{
		internal MotionEvent(MotionEventActions action, View target)
		{
			Action = action;
			Target = target;
		}

		public MotionEventActions Action { get; }
		internal View Target { get; }
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public event EventHandler Click;

		public Context Context { get; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public string ContentDescription { get; set; }
		public ViewGroup Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Drawable Background { get; set; }
		public bool Pressed { get; set; }

		internal bool Clickable
		{
			get { return Click != null; }
		}

		public bool PerformClick()
		{
			var click = Click;
			if (click == null)
				return false;
			click(this, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Ignores its arguments; Android stores the padding and uses it in layout.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public void Invalidate()
		{
		}

		public void SetBackgroundColor(Color color)
		{
		}

		public void SetFitsSystemWindows(bool fit)
		{
		}

		public virtual View FindViewById(int id)
		{
			return Id == id ? this : null;
		}

		public T FindViewById<T>(int id) where T : View
		{
			return FindViewById(id) as T;
		}

		internal virtual void Render(Screen screen)
		{
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public int ChildCount
		{
			get { return Children.Count; }
		}

		public View GetChildAt(int index)
		{
			return Children[index];
		}

		public void AddView(View child)
		{
			// Passes the child's own LayoutParameters even when they are null; Android then
			// generates default layout params for the parent.
			AddView(child, -1, child.LayoutParameters);
		}

		public void AddView(View child, LayoutParams layoutParams)
		{
			AddView(child, -1, layoutParams);
		}

		public void AddView(View child, int index, LayoutParams layoutParams)
		{
			// Android throws IllegalStateException here; this stub throws a RuntimeException whose
			// message names it.
			if (child.Parent != null)
				throw new Java.Lang.RuntimeException("IllegalStateException: The specified child already has a parent.");
			lock (Children)
				Children.Insert(index < 0 ? Children.Count : index, child);
			child.Parent = this;
			child.LayoutParameters = layoutParams;
		}

		public void RemoveView(View child)
		{
			lock (Children)
				Children.Remove(child);
			child.Parent = null;
		}

		public void RemoveAllViews()
		{
			lock (Children)
			{
				Children.ForEach(c => c.Parent = null);
				Children.Clear();
			}
		}

		internal View[] Snapshot()
		{
			lock (Children)
				return Children.ToArray();
		}

		public override View FindViewById(int id)
		{
			return base.FindViewById(id) ?? Snapshot().Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
		}

		internal override void Render(Screen screen)
		{
			foreach (var child in Snapshot())
				if (child.Visibility == ViewStates.Visible)
					child.Render(screen);
		}
	}

	public interface IMenuItem
	{
		int GroupId { get; }
		int ItemId { get; }
		int Order { get; }
		string TitleFormatted { get; }
		Drawable Icon { get; }
		bool HasSubMenu { get; }
		bool IsVisible { get; }
		IMenuItem SetIcon(Drawable icon);
		IMenuItem SetVisible(bool visible);
		void SetShowAsAction(ShowAsAction action);
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem GetItem(int index);
		int Size();
		void Clear();
	}

	class Menu : IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		/// <summary>
		/// Items stay in insertion order and the order value is only stored; an Android menu places
		/// items by their order value.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { GroupId = groupId, ItemId = itemId, Order = order, TitleFormatted = title };
			lock (Items)
				Items.Add(item);
			return item;
		}

		public IMenuItem GetItem(int index)
		{
			return Items[index];
		}

		public int Size()
		{
			return Items.Count;
		}

		public void Clear()
		{
			lock (Items)
				Items.Clear();
		}

		internal void Render(Screen screen, System.Action<IMenuItem> select)
		{
			lock (Items)
				foreach (var item in Items.Where(i => i.IsVisible))
					screen.Target(item.TitleFormatted, () => select(item));
		}
	}

	class MenuItem : IMenuItem
	{
		public int GroupId { get; set; }
		public int ItemId { get; set; }
		public int Order { get; set; }
		public string TitleFormatted { get; set; }
		public Drawable Icon { get; set; }
		public bool HasSubMenu { get; set; }
		public bool IsVisible { get; set; } = true;

		public IMenuItem SetIcon(Drawable icon)
		{
			Icon = icon;
			return this;
		}

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public void SetShowAsAction(ShowAsAction action)
		{
		}
	}

	public class Window : Java.Lang.Object
	{
		public void SetSoftInputMode(SoftInput mode)
		{
		}
	}

	public class Display : Java.Lang.Object
	{
		public void GetMetrics(Util.DisplayMetrics metrics)
		{
			metrics.CopyFrom(Host.Metrics);
		}
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	class WindowManager : IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context _context;

		LayoutInflater(Context context)
		{
			_context = context;
		}

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int layoutId, ViewGroup root)
		{
			var file = Host.ResourceFile("Layout", layoutId, "layout", ".xml");
			var view = Create(XDocument.Load(file).Root);
			// With a root, Android's Inflate attaches the view and returns the root; this stub
			// attaches it but returns the inflated view itself.
			if (root != null)
				root.AddView(view);
			return view;
		}

		View Create(XElement e)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var name = e.Name.LocalName.Split('.').Last();
			var type = typeof(View).Assembly.GetTypes().First(t => t.Name == name && typeof(View).IsAssignableFrom(t));
			var view = (View)Activator.CreateInstance(type, _context);
			// Only id, visibility "gone" and text are read; other attributes, including visibility
			// "invisible", are ignored.
			var id = (string)e.Attribute(android + "id");
			if (id != null)
				view.Id = Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
			if ((string)e.Attribute(android + "visibility") == "gone")
				view.Visibility = ViewStates.Gone;
			var text = (string)e.Attribute(android + "text");
			// The text attribute is used literally, so a @string reference is not resolved as
			// Android would resolve it.
			if (text != null && view is Widget.TextView)
				((Widget.TextView)view).Text = text;
			foreach (var child in e.Elements())
				((ViewGroup)view).AddView(Create(child));
			return view;
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum LayoutRules
	{
		Above = 2,
		AlignParentBottom = 12,
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			internal bool AtBottom { get; private set; }

			public void AddRule(LayoutRules verb, int anchor = -1)
			{
				// Only AlignParentBottom is recorded and the anchor is ignored; Android keeps
				// every rule together with its anchor.
				AtBottom |= verb == LayoutRules.AlignParentBottom;
			}
		}

		internal override void Render(Screen screen)
		{
			foreach (var child in Snapshot().OrderBy(c => c.LayoutParameters is LayoutParams && ((LayoutParams)c.LayoutParameters).AtBottom))
				if (child.Visibility == ViewStates.Visible)
					child.Render(screen);
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		public float TextSize { get; set; }

		internal override void Render(Screen screen)
		{
			if (string.IsNullOrEmpty(Text))
				return;
			var text = TextSize > 0 ? Text + " (" + TextSize + "sp)" : Text;
			if (Clickable)
				screen.Target(text, () => Host.Tap(this));
			else
				screen.Line(text);
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		internal override void Render(Screen screen)
		{
			screen.Target("[" + Text + "]", () => Host.Tap(this), this);
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		internal Bitmap Bitmap { get; private set; }

		public void SetImageBitmap(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		internal override void Render(Screen screen)
		{
			var text = Bitmap == null ? ContentDescription : "image " + Bitmap.Width + "x" + Bitmap.Height;
			if (Clickable)
				screen.Target(text ?? "image", () => Host.Tap(this));
			else if (Bitmap != null)
				screen.Line("(" + text + ")");
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}

	public class Toast : Java.Lang.Object
	{
		readonly string _text;

		Toast(string text)
		{
			_text = text;
		}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			// Context and duration are ignored, and Show only reports the text to the host instead
			// of displaying it.
			return new Toast(text);
		}

		public void Show()
		{
			Host.Event("toast " + _text);
		}
	}
}
