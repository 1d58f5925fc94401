/*
 * Manages a stack of full-screen form views inside the main activity's layout, plus a shared
 * session dictionary. Show creates a form by type, hides the old top and adds the new form. Close
 * removes a form and shows the one below it. After either, the options menu and action bar are
 * rebuilt from the new top. All view changes go through Invoke, which runs the action on the UI
 * thread and waits for it. OwnerForm must be set on the UI thread before any form is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Views;
using Android.Widget;

namespace Alnotor.CompactForms
{
	public class SessionDictionary
	{
		/// <summary>
		/// Every access locks this dictionary, so the session can be used from any thread.
		/// </summary>
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public object this[string key]
		{
			get
			{
				object value;
				lock (_values)
					return _values.TryGetValue(key, out value) ? value : null;
			}
			set
			{
				lock (_values)
					_values[key] = value;
			}
		}

		public bool Contains(string key)
		{
			lock (_values)
				return _values.ContainsKey(key) && _values[key] != null;
		}

		public bool GetBoolean(string key)
		{
			var value = this[key];
			// Accepts a stored bool, or a string equal to "true" in any case. Anything else,
			// including null and "1", gives false.
			return value is bool ? (bool)value : string.Equals(value as string, "true", StringComparison.OrdinalIgnoreCase);
		}

		public string GetString(string key)
		{
			var value = this[key];
			return value == null ? null : value.ToString();
		}
	}

	public class Form : LinearLayout
	{
		/// <summary>
		/// Uses FormStack.OwnerForm as the view context, so that activity must be set before a form
		/// is constructed.
		/// </summary>
		public Form() : base(FormStack.OwnerForm)
		{
		}

		public string Text { get; set; }
		/// <summary>
		/// When this is set, the Enter key in MainActivity.DispatchKeyEvent clicks this button.
		/// </summary>
		protected internal Button AcceptButton { get; set; }

		protected internal virtual void OnLoad()
		{
		}

		protected internal virtual void OnScan(string barcode)
		{
		}

		protected internal virtual void OnCreateMenu(IMenu menu)
		{
		}

		protected internal virtual bool OnMenuItemSelected(int itemId)
		{
			return false;
		}

		public virtual void OnBack()
		{
			Close();
		}

		public void Close()
		{
			FormStack.Close(this);
		}

		/// <summary>
		/// The Add helpers append views in call order. Text size comes from FormStyle.CurrentStyle
		/// unless a font is passed.
		/// </summary>
		protected TextView AddLabel(string text, Font font = null)
		{
			var label = new TextView(Context) { Text = text, TextSize = (font ?? FormStyle.CurrentStyle.NormalFont).Size };
			AddView(label);
			return label;
		}

		protected Button AddButton(string text, System.Action click, Font font = null)
		{
			var button = new Button(Context) { Text = text, TextSize = (font ?? FormStyle.CurrentStyle.ListFont).Size };
			button.Click += (s, e) => click();
			AddView(button);
			return button;
		}

		protected EditText AddEdit()
		{
			var edit = new EditText(Context) { TextSize = FormStyle.CurrentStyle.NormalFont.Size };
			AddView(edit);
			return edit;
		}
	}

	public static class FormStack
	{
		static readonly List<Form> Forms = new List<Form>();
		static MainActivity _owner;
		static Thread _uiThread;

		public static event EventHandler Closed;

		public static readonly SessionDictionary Session = new SessionDictionary();

		public static Android.Util.DisplayMetrics DisplayMetrics { get; private set; }

		public static MainActivity OwnerForm
		{
			get { return _owner; }
			set
			{
				_owner = value;
				// The thread that sets the owner is recorded as the UI thread for IsUiThread and
				// Invoke.
				_uiThread = Thread.CurrentThread;
				UpdateDisplayMetricsParams();
			}
		}

		public static int StackCount
		{
			get
			{
				lock (Forms)
					return Forms.Count;
			}
		}

		public static Form TopForm
		{
			get
			{
				lock (Forms)
					return Forms.LastOrDefault();
			}
		}

		public static bool IsUiThread
		{
			get { return Thread.CurrentThread == _uiThread; }
		}

		public static void Show(Type formType, bool visible = true)
		{
			Invoke(() =>
			{
				// formType must derive from Form and have a public parameterless constructor;
				// otherwise creation or the cast throws.
				var form = (Form)Activator.CreateInstance(formType);
				form.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
				var top = TopForm;
				if (top != null)
					top.Visibility = ViewStates.Gone;
				lock (Forms)
					Forms.Add(form);
				OwnerForm.FormLayout.AddView(form, new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
				ApplyTop();
				// OnLoad runs after the form is in the layout and the menu has been rebuilt.
				form.OnLoad();
			});
		}

		internal static void Close(Form form)
		{
			Invoke(() =>
			{
				lock (Forms)
					if (!Forms.Remove(form))
						return;
				OwnerForm.FormLayout.RemoveView(form);
				var top = TopForm;
				if (top != null)
					top.Visibility = ViewStates.Visible;
				ApplyTop();
			});
			// Closed is raised on a thread-pool thread, and it is queued whether or not the form
			// was in the stack. Handlers that touch views must marshal to the UI thread
			// themselves.
			ThreadPool.QueueUserWorkItem(x => Closed?.Invoke(form, EventArgs.Empty));
		}

		static void ApplyTop()
		{
			// Must run on the UI thread; Show and Close ensure this.
			var menu = OwnerForm.Menu;
			var top = TopForm;
			if (menu != null)
			{
				menu.Clear();
				if (top != null)
					top.OnCreateMenu(menu);
			}
			if (OwnerForm.ActionBarManager != null)
				OwnerForm.ActionBarManager.Apply();
		}

		public static void ClearFormStack()
		{
			Invoke(() =>
			{
				lock (Forms)
				{
					// Views are removed only when the layout exists, but the list is cleared
					// either way. Session keeps its values.
					if (OwnerForm != null && OwnerForm.FormLayout != null)
						Forms.ForEach(f => OwnerForm.FormLayout.RemoveView(f));
					Forms.Clear();
				}
			});
		}

		public static void Invoke(System.Action action)
		{
			// Before an owner exists, or when already on the UI thread, the action runs inline, so
			// nested Invoke calls do not wait on themselves.
			if (OwnerForm == null || IsUiThread)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEvent(false))
			{
				OwnerForm.RunOnUiThread(() =>
				{
					try
					{
						action();
					}
					catch (Exception ex)
					{
						error = ex;
					}
					finally
					{
						done.Set();
					}
				});
				done.WaitOne();
			}
			if (error != null)
				throw new InvalidOperationException(error.Message, error);
		}

		public static void InvokeIfNeeded(System.Action action)
		{
			Invoke(action);
		}

		public static void UpdateDisplayMetricsParams()
		{
			DisplayMetrics = OwnerForm == null ? null : OwnerForm.Resources.DisplayMetrics;
		}
	}
}
