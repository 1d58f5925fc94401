/*
 * Reads app-type settings from the packaged config.xml asset into a lazily created single
 * instance. It also copies every packaged demo file into a Demo folder under the documents folder.
 */
using System.IO;
using System.Xml.Linq;
using Alnotor.Warehouse;

namespace Alnotor.Warehouse.Compact.Config
{
	public class Config
	{
		const string DemoFolder = "Demo";
		static Config _instance;

		public static Config Instance
		{
			get
			{
				if (_instance == null)
					LoadAssetsExtentions();
				return _instance;
			}
		}

		public string AppTypeId { get; private set; }
		public bool NeedExtractDemo { get; private set; }

		public bool IsAppFiltered(AppInstanceInfo app)
		{
			// A null app is always filtered. Otherwise an app is filtered only when both type ids
			// are non-empty and differ, e.g. config "A" hides an app of type "B" but keeps one
			// with no type.
			return app == null || !string.IsNullOrEmpty(AppTypeId) && !string.IsNullOrEmpty(app.AppTypeId) && app.AppTypeId != AppTypeId;
		}

		public static void LoadAssetsExtentions()
		{
			using (var stream = Common.Context.Assets.Open("config.xml"))
			{
				var root = XDocument.Load(stream).Root;
				// NeedExtractDemo falls back to false when the attribute is missing.
				_instance = new Config { AppTypeId = (string)root.Attribute("AppTypeId"), NeedExtractDemo = (bool?)root.Attribute("NeedExtractDemo") ?? false };
			}
		}

		public static void ExtractDemoConfig()
		{
			var assets = Common.Context.Assets;
			var target = Path.Combine(AppInstanceInfo.DocumentsFolder, DemoFolder);
			Directory.CreateDirectory(target);
			foreach (var name in assets.List(DemoFolder))
				using (var source = assets.Open(DemoFolder + "/" + name))
				using (var file = File.Create(Path.Combine(target, name)))
					source.CopyTo(file);
		}
	}
}
