// Stand-in for the Android host: Android.OS, Util, Graphics, Media, Net and the framework's Manifest and Resource ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Android
{
	/// <summary>
	/// Imitates the Android host's OS, Util, Graphics, Media and Net types, with build data,
	/// bundles, handlers and bitmaps backed by the launcher's Host class and the local file system.
	/// </summary>
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Attribute
		{
			public const int TextColorPrimary = 0x01010036;
			public const int TextColorSecondary = 0x01010038;
		}

		public static class Dimension
		{
			public const int AppIconSize = 0x01050000;
		}
	}
}

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		JellyBean = 16,
		JellyBeanMr1 = 17,
		JellyBeanMr2 = 18,
		Kitkat = 19,
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
	}

	public static class Build
	{
		public static string Manufacturer { get; internal set; } = "Google";
		public static string Model { get; internal set; } = "Pixel";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; internal set; } = BuildVersionCodes.P;
			public static string Release { get; internal set; } = "9";
		}
	}

	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public bool ContainsKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public string GetString(string key, string defaultValue = null)
		{
			object v;
			return Values.TryGetValue(key, out v) && v != null ? v.ToString() : defaultValue;
		}

		public long GetLong(string key)
		{
			object v;
			return Values.TryGetValue(key, out v) ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : 0;
		}

		public bool GetBoolean(string key, bool defaultValue = false)
		{
			object v;
			return Values.TryGetValue(key, out v) ? Convert.ToBoolean(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public void PutString(string key, string value)
		{
			Values[key] = value;
		}

		public void PutLong(string key, long value)
		{
			Values[key] = value;
		}

		public void PutBoolean(string key, bool value)
		{
			Values[key] = value;
		}

		internal void Save(string file)
		{
			File.WriteAllLines(file, Values.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
		}

		internal static Bundle Load(string file)
		{
			var b = new Bundle();
			foreach (var line in File.ReadAllLines(file))
			{
				var i = line.IndexOf('=');
				if (i > 0)
					b.Values[line.Substring(0, i)] = line.Substring(i + 1);
			}
			return b;
		}
	}

	public interface IParcelable
	{
	}

	public class PersistableBundle : Bundle
	{
	}

	public class Looper : Java.Lang.Object
	{
		public static Looper MainLooper { get; } = new Looper();
	}

	public class Handler : Java.Lang.Object
	{
		public bool Post(System.Action action)
		{
			Host.Post(action);
			return true;
		}

		public bool PostDelayed(System.Action action, long delayMillis)
		{
			Host.PostDelayed(action, delayMillis);
			return true;
		}
	}

	public static class Process
	{
		public static int MyPid()
		{
			return System.Diagnostics.Process.GetCurrentProcess().Id;
		}

		/// <summary>
		/// The pid argument is ignored: this exits the whole host with code 0, where Android kills
		/// the process with the given pid.
		/// </summary>
		public static void KillProcess(int pid)
		{
			Host.Exit(0);
		}
	}

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory
		{
			get { return new Java.IO.File(Path.Combine(Host.DataDir, "sdcard")); }
		}
	}

	public static class SystemProperties
	{
		public static string get(string key)
		{
			return "";
		}
	}
}

namespace Android.Util
{
	public enum DisplayMetricsDensity
	{
		Low = 120,
		Medium = 160,
		High = 240,
		Xhigh = 320,
		Xxhigh = 480,
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public DisplayMetricsDensity DensityDpi { get; set; }
		public float Density { get; set; }
		public float ScaledDensity { get; set; }
		public float Xdpi { get; set; }
		public float Ydpi { get; set; }

		internal void CopyFrom(DisplayMetrics m)
		{
			WidthPixels = m.WidthPixels;
			HeightPixels = m.HeightPixels;
			DensityDpi = m.DensityDpi;
			Density = ScaledDensity = m.Density;
			Xdpi = Ydpi = m.Xdpi;
		}
	}

	public class TypedValue : Java.Lang.Object
	{
		public int ResourceId { get; set; }
	}
}

namespace Android.Graphics
{
	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public struct Color
	{
		public Color(int r, int g, int b, int a = 255)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public byte A { get; }

		public static Color White
		{
			get { return new Color(255, 255, 255); }
		}

		public static Color Black
		{
			get { return new Color(0, 0, 0); }
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }

		/// <summary>
		/// Only the requested size is kept; src and filter are ignored, where Android returns a
		/// bitmap holding the scaled pixels.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap src, int width, int height, bool filter)
		{
			return new Bitmap(width, height);
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InScaled { get; set; } = true;
		}

		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options options = null)
		{
			var file = Host.ResourceFile("Drawable", id, "drawable", ".png");
			return file == null ? null : DecodeFile(file);
		}

		/// <summary>
		/// Reads just the width and height from PNG header bytes 16 to 23. Android decodes other
		/// formats too, but here any non-PNG file gives null, and so does an IOException.
		/// </summary>
		public static Bitmap DecodeFile(string path)
		{
			try
			{
				var b = File.ReadAllBytes(path);
				if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G')
					return null;
				return new Bitmap(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
			}
			catch (IOException)
			{
				return null;
			}
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}
}

namespace Android.Media
{
	public enum Stream
	{
		Music = 3,
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, OS.IParcelable
	{
		readonly string _text;

		Uri(string text)
		{
			_text = text;
		}

		public static Uri Parse(string text)
		{
			return new Uri(text);
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
