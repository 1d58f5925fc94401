/*
 * Looks up branding files (logo images and a brand name text) in a Branding folder, either under a
 * per-base folder in the documents folder or under the app's main path. Each image getter returns
 * null when its file is missing, and the base-folder getters also return null for a null or empty
 * folder name. When no file logo is found, callers can fall back to built-in resources, where the
 * first of several resource ids that decodes is used.
 */
using System.IO;
using Android.Content.Res;
using Android.Graphics;
using Alnotor.Infrastructure;
using Alnotor.Warehouse;

namespace Alnotor.Warehouse.Compact
{
	public static class Rebranding
	{
		const string Folder = "Branding";

		public static bool HasBrandNameApplied { get; set; }
		public static bool HasLogoCaptionApplied { get; set; }

		static string BaseFile(string baseFolder, string name)
		{
			// An empty segment is skipped by Path.Combine, so a null baseFolder gives
			// DocumentsFolder/Branding/name.
			return Path.Combine(AppInstanceInfo.DocumentsFolder, baseFolder ?? "", Folder, name);
		}

		static string AppFile(string name)
		{
			return Path.Combine(PathConfiguration.MainPath, Folder, name);
		}

		static Bitmap Decode(string file)
		{
			// Checking existence first makes a missing file give null; DecodeFile itself gives
			// null for a file it cannot decode.
			return File.Exists(file) ? BitmapFactory.DecodeFile(file) : null;
		}

		public static Bitmap GetBaseLogotypeCaption(string baseFolder)
		{
			return string.IsNullOrEmpty(baseFolder) ? null : Decode(BaseFile(baseFolder, "logo_caption.png"));
		}

		public static Bitmap GetLogotypeCaption()
		{
			return Decode(AppFile("logo_caption.png"));
		}

		public static Bitmap GetBaseLogotypeSide(string baseFolder)
		{
			return string.IsNullOrEmpty(baseFolder) ? null : Decode(BaseFile(baseFolder, "logo_side.png"));
		}

		public static Bitmap GetBaseLogotypeSide()
		{
			return Decode(AppFile("logo_side.png"));
		}

		public static Bitmap GetLogotypeCaptionDefault(Resources resources, int mono, int big, int newBig, BitmapFactory.Options options)
		{
			return BitmapFactory.DecodeResource(resources, mono, options) ?? BitmapFactory.DecodeResource(resources, big, options) ?? BitmapFactory.DecodeResource(resources, newBig, options);
		}

		public static Bitmap GetLogotypeSideDefault(Resources resources, int side, int big, int scanner)
		{
			return BitmapFactory.DecodeResource(resources, side) ?? BitmapFactory.DecodeResource(resources, big) ?? BitmapFactory.DecodeResource(resources, scanner);
		}

		public static bool HasBaseBrandName(string baseFolder)
		{
			return !string.IsNullOrEmpty(baseFolder) && File.Exists(BaseFile(baseFolder, "brand.txt"));
		}

		/// <summary>
		/// Throws when brand.txt is absent, so call HasBaseBrandName first; the same holds for
		/// GetBrandName with HasBrandName.
		/// </summary>
		public static string GetBaseBrandName(string baseFolder)
		{
			return File.ReadAllText(BaseFile(baseFolder, "brand.txt")).Trim();
		}

		public static bool HasBrandName
		{
			get { return File.Exists(AppFile("brand.txt")); }
		}

		public static string GetBrandName()
		{
			return File.ReadAllText(AppFile("brand.txt")).Trim();
		}
	}
}
