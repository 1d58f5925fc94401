/*
 * Provides one shared XML text serializer and a cleanup step that deletes diagnostic files from
 * the documents folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Alnotor.Warehouse;

namespace Alnotor.Warehouse.Compact
{
	public static class DataExchanging
	{
		public class XmlTextSerializer
		{
			static readonly Type[] Known = { typeof(AppInstanceInfo) };

			public string Serialize(object value)
			{
				using (var writer = new StringWriter())
				{
					new XmlSerializer(value.GetType()).Serialize(writer, value);
					return writer.ToString();
				}
			}

			public object Deserialize(string text)
			{
				using (var reader = XmlReader.Create(new StringReader(text)))
				{
					reader.MoveToContent();
					// Picks the target type by matching the root element name against the known
					// list; an unknown root yields null instead of an exception.
					var type = Array.Find(Known, t => t.Name == reader.LocalName);
					return type == null ? null : new XmlSerializer(type).Deserialize(reader);
				}
			}
		}

		public static XmlTextSerializer Serializer { get; } = new XmlTextSerializer();

		public static void RemoveDiagnocticsFiles()
		{
			if (!Directory.Exists(AppInstanceInfo.DocumentsFolder))
				return;
			// Searches every subfolder, so all .diag files anywhere under the documents folder are
			// removed.
			foreach (var file in Directory.GetFiles(AppInstanceInfo.DocumentsFolder, "*.diag", SearchOption.AllDirectories))
				File.Delete(file);
		}
	}
}
