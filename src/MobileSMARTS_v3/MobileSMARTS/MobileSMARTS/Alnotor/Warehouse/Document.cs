using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Android.Views;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse
{
	public class Document
	{
		public string Id { get; set; } = Guid.NewGuid().ToString("N");
		public string DocumentTypeName { get; set; }

		[XmlIgnore]
		public DocumentType DocumentType { get; set; }
	}

	public static class DocumentStorage
	{
		static List<DocumentType> _descriptions = new List<DocumentType>();

		public static List<DocumentType> Descriptions
		{
			get { return _descriptions; }
		}

		static string FilePath(string id)
		{
			return Path.Combine(MainApp.CurrentApp.GetDocumentsPath(), "Docs", id + ".xml");
		}

		public static void UpdateDescriptions(List<DocumentType> descriptions)
		{
			_descriptions = descriptions;
		}

		public static void Persist(Document document)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath(document.Id)));
			using (var stream = File.Create(FilePath(document.Id)))
				new XmlSerializer(typeof(Document)).Serialize(stream, document);
		}

		public static Document Load(string id, string documentTypeName)
		{
			if (!File.Exists(FilePath(id)))
				return null;
			using (var stream = File.OpenRead(FilePath(id)))
			{
				var document = (Document)new XmlSerializer(typeof(Document)).Deserialize(stream);
				document.DocumentType = _descriptions.Find(t => t.Name == documentTypeName);
				return document.DocumentType == null ? null : document;
			}
		}
	}

	public class ActionSession
	{
		public static ActionSession ActiveSession { get; set; }

		public ViewGroup Workspace { get; set; }
		public Document Document { get; set; }
	}
}
