/*
 * Lets a device without a hardware scanner read barcodes through a broadcast receiver that the
 * floating button toggles. Create registers a single receiver for the scan action and hooks the
 * button. Each click flips that receiver between turned-on-and-showing and turned-off-and-hidden.
 * OnReceive forwards the scan extra to the shared reader only while both flags are set.
 */
using Android.Content;
using Android.Widget;
using Alnotor.Barcoding;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Camera
{
	public class Device : BroadcastReceiver
	{
		TextView _preview;

		public static Device Current { get; internal set; }

		public bool IsShowing { get; private set; }
		public bool IsTurnedOn { get; private set; }

		public void TurnOn()
		{
			IsTurnedOn = true;
		}

		public void TurnOff()
		{
			IsTurnedOn = false;
		}

		public void ShowCameraPreviewUI()
		{
			IsShowing = true;
			FormStack.InvokeIfNeeded(() =>
			{
				_preview = new TextView(Common.Context) { Text = LR.Get("Камера: наведите на штрихкод") };
				FormStack.OwnerForm.FormLayout.AddView(_preview);
			});
		}

		public void HideCameraPreviewUI()
		{
			IsShowing = false;
			FormStack.InvokeIfNeeded(() => FormStack.OwnerForm.FormLayout.RemoveView(_preview));
		}

		public override void OnReceive(Context context, Intent intent)
		{
			// Both flags must be true, so a broadcast that arrives after a click has turned the
			// camera off is dropped.
			if (IsShowing && IsTurnedOn)
				CommonDevice.Current.Read(intent.GetStringExtra(MobileComputer.ScanExtra));
		}
	}

	public static class AndroidCameraScanner
	{
		public static void Create()
		{
			// A second call returns at once because Current is already set, and without camera
			// permission nothing is registered or hooked.
			if (Device.Current != null || !FormStack.OwnerForm.CheckHavePermission(Android.Manifest.Permission.Camera))
				return;
			Device.Current = new Device();
			Common.Context.RegisterReceiver(Device.Current, new IntentFilter(MobileComputer.ScanAction));
			FloatingActionButton.Default.FloatingButtonClick += (s, e) => GlobalCameraClick();
		}

		public static void GlobalCameraClick()
		{
			// Requires Create to have set Current first.
			var camera = Device.Current;
			if (camera.IsShowing)
			{
				camera.HideCameraPreviewUI();
				camera.TurnOff();
			}
			else
			{
				camera.TurnOn();
				camera.ShowCameraPreviewUI();
			}
		}
	}
}
