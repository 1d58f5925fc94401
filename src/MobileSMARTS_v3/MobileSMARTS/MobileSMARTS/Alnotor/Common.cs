/*
 * Holds process-wide static state: the Android context, the app id and the arrows flag. It also
 * creates the main folder at startup and hands out numeric ids.
 */
using System.IO;
using System.Threading;
using Android.Content;
using Alnotor.Infrastructure;

namespace Alnotor
{
	public static class Common
	{
		/// <summary>
		/// Starting value for ids; the first GetNextId returns this value plus one.
		/// </summary>
		static int _lastId = 0x00100000;

		public static Context Context { get; set; }
		public static string AppBaseId { get; set; }
		public static bool IsArrows { get; set; }

		public static void LinkerDoNotLink()
		{
		}

		public static void RunOnStartup()
		{
			Directory.CreateDirectory(PathConfiguration.MainPath);
		}

		public static int GetNextId()
		{
			// Interlocked.Increment gives concurrent callers distinct ids.
			return Interlocked.Increment(ref _lastId);
		}
	}

	public static class GO
	{
		public static string PadLeft(string text, int totalWidth, string padding = " ")
		{
			// Only the first character of padding is used, so an empty padding string throws.
			return text.PadLeft(totalWidth, padding[0]);
		}
	}
}
