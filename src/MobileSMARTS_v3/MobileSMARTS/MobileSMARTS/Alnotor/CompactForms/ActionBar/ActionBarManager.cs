/*
 * Keeps the support action bar's title, logo and visibility in step with the top form. The title
 * and logo are cached in fields so that RefreshTitle can apply them again. Every change runs on
 * the UI thread through FormStack.InvokeIfNeeded. InitializeActionBarDrawerToggle builds the
 * drawer toggle only in portrait and then applies the state.
 */
using Android.Graphics.Drawables;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace Alnotor.CompactForms.ActionBar
{
	public enum ActionBarTheme
	{
		Standart,
	}

	public class ActionBarManager
	{
		readonly MainActivity _activity;
		ActionBarDrawerToggle _drawerToggle;
		string _title;
		Drawable _logo;

		public ActionBarManager(MainActivity activity)
		{
			_activity = activity;
		}

		public int SearchSrcText { get; set; }
		public int SearchMagIcon { get; set; }
		public int SearchCloseBtn { get; set; }
		public int IcSearch { get; set; }
		public int OverflowIcon { get; set; }
		public int IcBack { get; set; }
		public int IcMenuSave { get; set; }
		public bool IsInLandscapeMode { get; private set; }

		public void InitializeActionBarDrawerToggle(DrawerLayout drawer, Toolbar toolbar, bool landscapeMode)
		{
			IsInLandscapeMode = landscapeMode;
			// In landscape no toggle is created, so GetActionBarDrawerToggle returns null there
			// and callers must check for it.
			_drawerToggle = landscapeMode ? null : new ActionBarDrawerToggle(_activity, drawer, toolbar, 0, 0);
			Apply();
		}

		public ActionBarDrawerToggle GetActionBarDrawerToggle()
		{
			return _drawerToggle;
		}

		public void SetActionBarVisibility(bool visible)
		{
			FormStack.InvokeIfNeeded(() =>
			{
				var bar = _activity.SupportActionBar;
				if (bar == null)
					return;
				// The bar is shown only when the caller asks for it and the activity's
				// ActionBarShowDefault is true; otherwise it is hidden.
				if (visible && _activity.ActionBarShowDefault)
					bar.Show();
				else
					bar.Hide();
			});
		}

		public void Apply()
		{
			RefreshTitle();
			SetActionBarVisibility(true);
		}

		public void RefreshTitle()
		{
			FormStack.InvokeIfNeeded(() =>
			{
				var form = FormStack.TopForm;
				if (_activity.SupportActionBar == null)
					return;
				// Uses an explicit title first, then the top form's Text, then the fixed name. For
				// example, with no SetTitle and an empty stack the title is "Mobile SMARTS".
				_activity.SupportActionBar.Title = _title ?? (form != null ? form.Text : null) ?? "Mobile SMARTS";
				_activity.SupportActionBar.SetLogo(_logo);
			});
		}

		public void SetTitle(string title)
		{
			_title = title;
			RefreshTitle();
		}

		public void SetLogo(Drawable logo)
		{
			_logo = logo;
			RefreshTitle();
		}

		/// <summary>
		/// Applies the title, logo and visibility again; the theme value does not change the
		/// result.
		/// </summary>
		public void UpdateTheme(ActionBarTheme theme)
		{
			Apply();
		}
	}
}
