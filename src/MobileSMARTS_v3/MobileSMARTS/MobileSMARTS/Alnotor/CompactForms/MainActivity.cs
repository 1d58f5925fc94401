/*
 * Base activity that hosts the form stack and routes back, Enter/Escape and menu events to
 * FormStack.TopForm. Subclasses supply device and layout details through the abstract members and
 * fill the protected fields. FormStack reads those fields through FormLayout, Menu and
 * ActionBarManager. A permission request stores a pair of callbacks, and the result handler calls
 * one of them.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Alnotor.CompactForms.ActionBar;

namespace Alnotor.CompactForms
{
	public abstract class MainActivity : AppCompatActivity
	{
		/// <summary>
		/// Marks this class's permission requests; results that carry any other code are ignored.
		/// </summary>
		const int PermissionsRequestCode = 1;

		protected View bottomBar;
		protected RelativeLayout _layoutMain;
		/// <summary>
		/// FormStack adds forms to this container, so it must be set before FormStack.Show runs.
		/// </summary>
		protected RelativeLayout _layout;
		protected View contentLayout;
		/// <summary>
		/// FormStack clears and refills this menu from the top form; it is null until the subclass
		/// assigns it.
		/// </summary>
		protected IMenu menu;
		protected bool showQuickActionsMenu;
		protected ActionBarManager _actionBarManager;
		protected NavigationMenuManager _navigationMenuManager;
		protected int _resBatteryRunOut, _resCell, _resError, _resIncoming, _resBarcode, _resRfid, _resMessage;
		protected int _resScan, _resCheckList, _resCamera, _resBtnDefault, _resBtnFocused, _resBtnPressed;
		System.Action _permissionsGranted;
		System.Action _permissionsRefused;

		public int DemoTextShape { get; set; }

		public ActionBarManager ActionBarManager
		{
			get { return _actionBarManager; }
		}

		public RelativeLayout FormLayout
		{
			get { return _layout; }
		}

		public IMenu Menu
		{
			get { return menu; }
		}

		public abstract bool HasCamera { get; }
		public abstract bool IsHardScannerPresent { get; }
		public abstract bool IsTurnedOnScanner { get; }
		public abstract bool IsBluetoothScannerEnabled { get; }
		public abstract ScreenOrientation ScreenOrientationDefault { get; }
		public abstract bool LeftMenuLandscapeShowDefault { get; }
		public abstract bool? ActionBarHidingConfigured { get; }
		public abstract bool ActionBarShowDefault { get; }
		public abstract bool ActionBarHidingHardwareForced { get; }
		public abstract bool? BottomBarHidingConfigured { get; }
		public abstract ViewStates BottomBarVisibility { get; }
		public abstract string CurrentAppId { get; }
		public abstract bool IsDebugging { get; }
		public abstract Drawable FloatingButtonDrawable { get; set; }

		public abstract void GlobalCameraClick();
		public abstract void InitGlobalCameraScannerIfNeed();
		public abstract void TurnOnScanner();
		public abstract void TurnOffScanner();
		public abstract void ShowRfidPicture(int level);
		public abstract void HideRfidPicture();
		public abstract void UpdateScreenOrientation();
		public abstract void UpdateLeftMenuConfig();
		public abstract void ShowFloatingButton();
		public abstract void HideFloatingButton();
		protected abstract void RaiseFloatingButtonClickEvent();
		public abstract bool RaiseFloatingButtonClickIfScannerActive();
		public abstract void RestartApplication(int errorCode = 0, bool crash = false);
		public abstract void FinishApplication(int errorCode = 0);
		public abstract void DumpLogcat();
		public abstract void ProcessLogin();
		public abstract (string intentName, string fileName) GetMobileComputerPluginInfoIfAvailable();
		public abstract object CreateDefaultMobileComputer();

		public virtual void ResetFonts(bool defaults = false)
		{
		}

		public bool CheckHavePermission(string permission)
		{
			return Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, permission) == Permission.Granted;
		}

		public void ShowMessagePermission(Context context, string text, System.Action action)
		{
			new Android.App.AlertDialog.Builder(context)
				.SetTitle(LR.Get("Разрешения"))
				.SetMessage(text)
				.SetCancelable(false)
				.SetPositiveButton(LR.Get("OK"), (s, e) => action())
				.Show();
		}

		public void CheckAndRequestPermissions(string[] permissions, System.Action granted, System.Action refused, bool first = true)
		{
			// Only one request can be pending at a time, because a second call replaces the stored
			// callbacks.
			_permissionsGranted = granted;
			_permissionsRefused = refused;
			RequestPermissions(permissions, PermissionsRequestCode);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			if (requestCode != PermissionsRequestCode)
				return;
			// TrueForAll returns true for an empty array, so an empty result calls the granted
			// callback.
			if (Array.TrueForAll(grantResults, r => r == Permission.Granted))
				_permissionsGranted();
			else
				_permissionsRefused();
		}

		public double GetScreenSize()
		{
			var metrics = Resources.DisplayMetrics;
			// Computes the diagonal in inches from pixel counts and dpi. Example: 720x1280 px at
			// 320 dpi gives 2.25 in and 4 in, and sqrt(5.0625 + 16) is about 4.59.
			return Math.Sqrt(Math.Pow(metrics.WidthPixels / metrics.Xdpi, 2) + Math.Pow(metrics.HeightPixels / metrics.Ydpi, 2));
		}

		public override void OnBackPressed()
		{
			var form = FormStack.TopForm;
			// When a form is on screen, back goes to that form; the activity handles it only when
			// the stack is empty.
			if (form != null)
				form.OnBack();
			else
				base.OnBackPressed();
		}

		public override bool DispatchKeyEvent(KeyEvent e)
		{
			var form = FormStack.TopForm;
			// Keys other than Enter and Escape, and any key when there is no form, go to the
			// default dispatch.
			if (form == null || (e.KeyCode != FormOptions.EnterKey && e.KeyCode != FormOptions.EscapeKey))
				return base.DispatchKeyEvent(e);
			// Both down and up events are consumed, but only key-up acts. Enter clicks
			// AcceptButton if one is set, and Escape calls OnBack.
			if (e.Action == KeyEventActions.Up && e.KeyCode == FormOptions.EnterKey)
				form.AcceptButton?.PerformClick();
			else if (e.Action == KeyEventActions.Up)
				form.OnBack();
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var form = FormStack.TopForm;
			// With no top form, every item is reported as unhandled.
			return form != null && form.OnMenuItemSelected(item.ItemId);
		}
	}
}
