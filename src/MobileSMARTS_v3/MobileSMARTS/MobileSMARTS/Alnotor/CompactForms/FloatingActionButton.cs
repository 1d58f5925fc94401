/*
 * Wraps an inflated ImageButton used as a floating action button, with two shared instances,
 * Default and NewOp. Create inflates the layout, adds the button to the parent and forwards its
 * clicks to FloatingButtonClick. Show and Hide change its visibility on the UI thread and do
 * nothing before Create.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Alnotor.CompactForms
{
	public class FloatingActionButton
	{
		ImageButton _button;

		public static FloatingActionButton Default { get; } = new FloatingActionButton();
		public static FloatingActionButton NewOp { get; } = new FloatingActionButton();
		public static string DbDirectory { get; set; }

		public event EventHandler FloatingButtonClick;

		public Color CustomBackgroundColor { get; set; }
		public Drawable FloatingButtonDrawable { get; private set; }

		public void Create(Activity activity, RelativeLayout parent, int anchorId, int layoutId, int index)
		{
			_button = (ImageButton)LayoutInflater.From(activity).Inflate(layoutId, null);
			// Index 0 gets "+" as its description, and any other index gets the localized scan
			// label.
			_button.ContentDescription = index == 0 ? "+" : LR.Get("Сканировать");
			_button.Click += (s, e) => RaiseFloatingButtonClickEvent();
			parent.AddView(_button);
		}

		public void SetFloatingButtonResorceImage(int id)
		{
			// Throws if called before Create, because _button is still null then.
			FloatingButtonDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(_button.Context.Resources, id));
		}

		public void SetFloatingButtonDrawable(Drawable drawable)
		{
			FloatingButtonDrawable = drawable;
		}

		public void Show()
		{
			SetVisibility(ViewStates.Visible);
		}

		public void Hide()
		{
			SetVisibility(ViewStates.Gone);
		}

		void SetVisibility(ViewStates state)
		{
			if (_button != null)
				FormStack.InvokeIfNeeded(() => _button.Visibility = state);
		}

		public void RaiseFloatingButtonClickEvent()
		{
			FloatingButtonClick?.Invoke(this, EventArgs.Empty);
		}
	}
}
