using System;

namespace Alnotor.Warehouse.Compact.Camera
{
	public class Device
	{
		public static Device Current { get; private set; }

		public bool IsShowing { get; private set; }
		public bool IsTurnedOn { get; private set; }

		public void TurnOn()
		{
			throw new NotImplementedException("issue 6");
		}

		public void TurnOff()
		{
			throw new NotImplementedException("issue 6");
		}

		public void ShowCameraPreviewUI()
		{
			throw new NotImplementedException("issue 6");
		}

		public void HideCameraPreviewUI()
		{
			throw new NotImplementedException("issue 6");
		}
	}

	public static class AndroidCameraScanner
	{
		public static void Create()
		{
			throw new NotImplementedException("issue 6");
		}

		public static void GlobalCameraClick()
		{
			throw new NotImplementedException("issue 6");
		}
	}
}
