/*
 * Describes one connected application instance, saved as AppInstance.xml in its configuration
 * folder. Read loads one folder and points both path properties at it. SearchEarlyConnectedApps
 * reads every subfolder of Documents in sorted order and logs and skips any it cannot read. Unless
 * all apps are wanted, it then drops those the configuration filters out. FillPathes fills in
 * missing paths from the instance Id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alnotor.Infrastructure;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse
{
	public class AppInstanceInfo
	{
		public const string FileName = "AppInstance.xml";

		public string Id { get; set; }
		public string Name { get; set; }
		public string AppTypeId { get; set; }
		public string MSServerAddress { get; set; }
		public string ConfigurationPath { get; set; }
		public string DocumentsPath { get; set; }

		public static string DocumentsFolder
		{
			get { return Path.Combine(PathConfiguration.MainPath, "Documents"); }
		}

		public string GetDocumentsPath()
		{
			return DocumentsPath;
		}

		public void Save()
		{
			Directory.CreateDirectory(ConfigurationPath);
			File.WriteAllText(Path.Combine(ConfigurationPath, FileName), DataExchanging.Serializer.Serialize(this));
		}

		public static AppInstanceInfo Read(string folder)
		{
			var info = (AppInstanceInfo)DataExchanging.Serializer.Deserialize(File.ReadAllText(Path.Combine(folder, FileName)));
			// The stored paths are overwritten with the folder the file was found in.
			info.ConfigurationPath = info.DocumentsPath = folder;
			return info;
		}

		public static void FillPathes(AppInstanceInfo info)
		{
			if (string.IsNullOrEmpty(info.ConfigurationPath))
				info.ConfigurationPath = Path.Combine(DocumentsFolder, info.Id);
			if (string.IsNullOrEmpty(info.DocumentsPath))
				info.DocumentsPath = info.ConfigurationPath;
		}

		public static AppInstanceInfoList SearchEarlyConnectedApps(bool needAll)
		{
			var list = new AppInstanceInfoList();
			if (!Directory.Exists(DocumentsFolder))
				return list;
			foreach (var folder in Directory.GetDirectories(DocumentsFolder).OrderBy(f => f))
			{
				try
				{
					if (File.Exists(Path.Combine(folder, FileName)))
						list.Add(Read(folder));
				}
				catch (System.Exception ex)
				{
					Log.Write(LR.Get("Не удалось прочитать описание базы ") + folder, ex);
				}
			}
			if (!needAll)
				list.RemoveAll(Compact.Config.Config.Instance.IsAppFiltered);
			return list;
		}
	}

	public class AppInstanceInfoList : List<AppInstanceInfo>
	{
		public AppInstanceInfo FindById(string id)
		{
			// Returns null when no id matches; if ids repeat, the first match wins.
			return Find(a => a.Id == id);
		}
	}
}
