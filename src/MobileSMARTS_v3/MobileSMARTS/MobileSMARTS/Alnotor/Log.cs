/*
 * Appends timestamped, typed lines to a log file under the main folder. Writing starts when
 * Initialize creates the folder and records the path, and stops after Shutdown. Messages sent
 * outside that window are dropped without error. One lock serializes all writes.
 */
using System;
using System.IO;
using Alnotor.Infrastructure;

namespace Alnotor
{
	public static class Log
	{
		public enum LogType
		{
			Basic,
			Error,
			Debug,
		}

		static readonly object Lock = new object();
		static string _file;

		public static string FileName
		{
			get { return Path.Combine(PathConfiguration.MainPath, "Log", "MobileSMARTS.log"); }
		}

		public static void Initialize()
		{
			lock (Lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				_file = FileName;
			}
		}

		public static void Write(string message)
		{
			Write(message, null, LogType.Basic);
		}

		public static void Write(Exception ex)
		{
			// ex must not be null here, because its Message is read.
			Write(ex.Message, ex, LogType.Error);
		}

		public static void Write(string message, Exception ex)
		{
			Write(message, ex, LogType.Error);
		}

		public static void Write(string message, LogType type)
		{
			Write(message, null, type);
		}

		public static void Write(string message, Exception ex, LogType type)
		{
			lock (Lock)
			{
				if (_file == null)
					return;
				// Each line holds local time to the millisecond, the type in brackets and the
				// message. When an exception is given, its full ToString follows after a colon.
				File.AppendAllText(_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + type + "] " + message + (ex == null ? "" : ": " + ex) + "\n");
			}
		}

		public static void Shutdown()
		{
			// This line is written before _file is cleared, so it still reaches the file.
			Write("Shutdown");
			lock (Lock)
				_file = null;
		}
	}
}
