/*
 * Looks up translations of UI strings in two tab-separated tables, one read from the packaged
 * assets and one from a file in a documents folder. Get checks the documents table first, then the
 * asset table, and otherwise returns its input unchanged.
 */
using System.Collections.Generic;
using System.IO;
using Alnotor.Infrastructure;

namespace Alnotor
{
	public static class LR
	{
		const string FileName = "lang.txt";
		static Dictionary<string, string> _app = new Dictionary<string, string>();
		static Dictionary<string, string> _base = new Dictionary<string, string>();

		public static string Get(string text)
		{
			string translated;
			if (_base.TryGetValue(text, out translated) || _app.TryGetValue(text, out translated))
				return translated;
			return text;
		}

		public static string GetLog(string text)
		{
			return Get(text);
		}

		public static void InitializeAssets()
		{
			_app = Read(Common.Context ?? Android.App.Application.Context, null);
		}

		public static void Initialize(string documentsPath)
		{
			InitializeBaseOnly(documentsPath);
		}

		public static void InitializeBaseOnly(string documentsPath)
		{
			// Replaces the whole table; if the file is missing the table becomes empty.
			_base = Read(null, Path.Combine(documentsPath, FileName));
		}

		/// <summary>
		/// Reads from assets when a context is given, otherwise from the file path. Only lines with
		/// exactly one tab are kept, literal \n sequences become newlines, and a later duplicate
		/// key overwrites an earlier one. On an IOException, the lines read before the error are
		/// returned.
		/// </summary>
		static Dictionary<string, string> Read(Android.Content.Context assets, string file)
		{
			var texts = new Dictionary<string, string>();
			try
			{
				if (assets == null && !File.Exists(file))
					return texts;
				using (var reader = assets == null ? new StreamReader(file) : new StreamReader(assets.Assets.Open(FileName)))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						var parts = line.Split('\t');
						if (parts.Length == 2)
							texts[parts[0].Replace("\\n", "\n")] = parts[1].Replace("\\n", "\n");
					}
				}
			}
			catch (IOException)
			{
			}
			return texts;
		}
	}
}
