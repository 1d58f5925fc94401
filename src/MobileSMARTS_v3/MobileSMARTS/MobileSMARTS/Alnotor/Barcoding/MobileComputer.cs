/*
 * Receives hardware scanner results as Android broadcasts and passes each barcode to listeners and
 * then to the top form. When IsHardwareScanner is true, the constructor registers a private
 * receiver for the decode action and turns the Scanner on. Each broadcast goes to OnScan, which
 * drops the barcode while the scanner is off; Read then raises PreviewScan and hands the barcode
 * to FormStack.TopForm unless a handler set Handled. Dispose unregisters the receiver. The virtual
 * device properties return defaults that subclasses override, and CommonDevice holds one shared
 * instance.
 */
using System;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.PM;
using Alnotor.CompactForms;

namespace Alnotor.Barcoding
{
	public class ScanEventArgs : EventArgs
	{
		public ScanEventArgs(string barcodeData)
		{
			BarcodeData = barcodeData;
		}

		public string BarcodeData { get; }
		/// <summary>
		/// A PreviewScan handler sets this to stop Read from passing the barcode on to the top
		/// form.
		/// </summary>
		public bool Handled { get; set; }
	}

	public static class BarcodeExtensions
	{
		/// <summary>
		/// Matches text that starts with "WIFI:" and ends with ";;", where the lookahead also
		/// requires an "S:" field with a non-empty value ending in ";". Example:
		/// "WIFI:T:WPA;S:Home;P:x;;" matches, but "WIFI:T:WPA;;" does not because it has no S:
		/// field.
		/// </summary>
		static readonly Regex WiFi = new Regex("^WIFI:(?=(.*;)?S:[^;]+;).*;;$");

		public static bool IsBarcodeWiFiConnection(this string barcode)
		{
			return barcode != null && WiFi.IsMatch(barcode);
		}
	}

	public class Scanner
	{
		public bool IsTurnedOn { get; internal set; }
	}

	public class MobileComputer : IDisposable
	{
		public const string ScanAction = "android.intent.ACTION_DECODE_DATA";
		public const string ScanExtra = "barcode_string";

		class ScanReceiver : BroadcastReceiver
		{
			readonly MobileComputer _owner;

			public ScanReceiver(MobileComputer owner)
			{
				_owner = owner;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				// When the extra is absent the barcode is null, and that null still flows through
				// OnScan and Read.
				_owner.OnScan(intent.GetStringExtra(ScanExtra));
			}
		}

		readonly Context _context;
		ScanReceiver _receiver;

		public MobileComputer() : this(Common.Context)
		{
		}

		public MobileComputer(Context context)
		{
			_context = context;
			Log.Write("Device: " + GetType().Name);
			if (IsHardwareScanner)
			{
				_receiver = new ScanReceiver(this);
				context.RegisterReceiver(_receiver, new IntentFilter(ScanAction));
				// The property initializer creates Scanner before this body runs, so it can be set
				// here. A device without a receiver starts with the scanner off until
				// TurnOnScanner is called.
				Scanner.IsTurnedOn = true;
			}
		}

		public event EventHandler<ScanEventArgs> PreviewScan;

		public Scanner Scanner { get; } = new Scanner();

		public virtual bool IsHardwareScanner
		{
			get { return true; }
		}

		public virtual bool IsConnected
		{
			get { return true; }
		}

		public virtual bool HasArrows
		{
			get { return false; }
		}

		public virtual bool IsPriceChecker
		{
			get { return false; }
		}

		public virtual int? CustomEnterKeyCode
		{
			get { return null; }
		}

		public virtual int? CustomEscapeKeyCode
		{
			get { return null; }
		}

		public virtual ScreenOrientation? PreferredScreenOrientation
		{
			get { return null; }
		}

		public virtual bool? PreferredLeftMenuLandscapeHidden
		{
			get { return null; }
		}

		public virtual bool? PreferredActionBarHidden
		{
			get { return null; }
		}

		public virtual bool? PreferredBottomPanelHidden
		{
			get { return null; }
		}

		public virtual float[] PreferredFontSizes
		{
			get { return null; }
		}

		public void TurnOnScanner()
		{
			Scanner.IsTurnedOn = true;
		}

		public void TurnOffScanner()
		{
			Scanner.IsTurnedOn = false;
		}

		public virtual void EnterLockMode()
		{
			Log.Write("Kiosk lock mode on");
		}

		public virtual void ExitLockMode()
		{
			Log.Write("Kiosk lock mode off");
		}

		public void OnScan(string barcode)
		{
			if (Scanner.IsTurnedOn)
				Read(barcode);
		}

		/// <summary>
		/// Read does not check IsTurnedOn, so a caller can feed in a barcode whatever the scanner
		/// state is.
		/// </summary>
		public void Read(string barcode)
		{
			var e = new ScanEventArgs(barcode);
			PreviewScan?.Invoke(this, e);
			if (!e.Handled && FormStack.TopForm != null)
				FormStack.TopForm.OnScan(barcode);
		}

		public virtual void Dispose()
		{
			if (_receiver != null)
				_context.UnregisterReceiver(_receiver);
			// Clearing the field means a second Dispose does not unregister again.
			_receiver = null;
		}
	}

	public static class CommonDevice
	{
		public static MobileComputer Current { get; set; }

		/// <summary>
		/// Only the current device is disposed, and Current itself stays set.
		/// </summary>
		public static void DisposeAll()
		{
			var current = Current;
			if (current != null)
				current.Dispose();
		}
	}
}
