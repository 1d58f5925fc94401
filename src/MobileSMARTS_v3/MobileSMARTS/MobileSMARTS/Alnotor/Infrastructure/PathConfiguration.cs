/*
 * Gives the app's root data folder, a "MobileSMARTS" directory under external storage, recomputed
 * on every read.
 */
using System.IO;

namespace Alnotor.Infrastructure
{
	public static class PathConfiguration
	{
		public static string MainPath
		{
			get { return Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "MobileSMARTS"); }
		}
	}
}
