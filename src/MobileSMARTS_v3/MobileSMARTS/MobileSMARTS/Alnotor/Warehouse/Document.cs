/*
 * Stores documents as XML files in a Docs folder under the current app's documents path, one file
 * per id. Each loaded document is bound to a DocumentType from the current description list.
 * UpdateDescriptions must supply that list before Load or Read can return a document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Android.Views;
using Alnotor.Warehouse.Compact;

namespace Alnotor.Warehouse
{
	public class Document
	{
		/// <summary>
		/// Each new instance gets a fresh 32-hex-digit id without dashes; deserialization replaces
		/// it with the stored id when one is present.
		/// </summary>
		public string Id { get; set; } = Guid.NewGuid().ToString("N");
		public string DocumentTypeName { get; set; }

		/// <summary>
		/// Not written to XML; Read restores it by type name.
		/// </summary>
		[XmlIgnore]
		public DocumentType DocumentType { get; set; }
	}

	public static class DocumentStorage
	{
		static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Document));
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
			File.WriteAllText(FilePath(document.Id), ToXml(document));
		}

		public static string ToXml(Document document)
		{
			var text = new StringBuilder();
			// Leaves out the XML declaration and the default namespace attributes, so the text
			// holds only the Document element.
			using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				Serializer.Serialize(writer, document, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
			return text.ToString();
		}

		public static Document Load(string id, string documentTypeName)
		{
			// Returns null when the file is missing.
			return File.Exists(FilePath(id)) ? Read(File.ReadAllText(FilePath(id)), documentTypeName) : null;
		}

		public static Document Read(string xml, string documentTypeName)
		{
			var document = (Document)Serializer.Deserialize(new StringReader(xml));
			// An explicit type name takes precedence over the one stored in the file.
			document.DocumentType = _descriptions.Find(t => t.Name == (documentTypeName ?? document.DocumentTypeName));
			// A document whose type is not in the descriptions comes back as null.
			return document.DocumentType == null ? null : document;
		}
	}

	public class ActionSession
	{
		public static ActionSession ActiveSession { get; set; }

		public ViewGroup Workspace { get; set; }
		public Document Document { get; set; }
	}
}
